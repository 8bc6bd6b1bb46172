/*
 * Exposes one shared command instance per action through static read-only fields, so every binding
 * or handler that uses, for example, MiteVelCommands.Settings gets the same object. Routed
 * commands are matched to CommandBindings by that identity.
 */
using System.Windows.Input;

namespace MiteVel.Common.Commands
{
    public class MiteVelCommands
    {
        /// <summary>
        /// These RoutedUICommand objects are created with no name, text, owner type or input
        /// gestures.
        /// </summary>
        static readonly RoutedUICommand _esupport = new RoutedUICommand();
        public static RoutedUICommand ESupport { get { return _esupport; } }

        static readonly RoutedUICommand _settings = new RoutedUICommand();
        public static RoutedUICommand Settings { get { return _settings; } }

        static readonly RoutedUICommand _feedback = new RoutedUICommand();
        public static RoutedUICommand Feedback { get { return _feedback; } }

        static readonly RoutedUICommand _whatsnew = new RoutedUICommand();
        public static RoutedUICommand Whatsnew { get { return _whatsnew; } }

        static readonly RoutedUICommand _about = new RoutedUICommand();
        public static RoutedUICommand About { get { return _about; } }

        /// <summary>
        /// BrowseBack and BrowseForward are plain ICommand objects, not routed commands, so
        /// invoking them calls their own Execute directly instead of routing to a CommandBinding.
        /// </summary>
        static readonly BrowseBackCommand _browseBack = new BrowseBackCommand();
        public static BrowseBackCommand BrowseBack { get { return _browseBack; } }

        static readonly BrowseForwardCommand _browseForward = new BrowseForwardCommand();
        public static BrowseForwardCommand BrowseForward { get { return _browseForward; } }
    }
}

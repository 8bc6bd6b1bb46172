/*
 * ComboBox that adds four bindable values for its own default style. Title and Description both
 * default to an empty string, and the IsFilterEnabled and ShowViewToggler flags both default to
 * false. The class has no logic of its own, because every property is a plain wrapper over
 * GetValue and SetValue. Any behaviour tied to these values therefore lives in the style that the
 * static constructor points WPF to.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    public class SonyFilterControl : ComboBox
    {
        /// <summary>
        /// With the empty-string default, a Title that is never set reads as "" rather than null;
        /// Description behaves the same way.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SonyFilterControl), new PropertyMetadata(""));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SonyFilterControl), new PropertyMetadata(""));
        
        public static readonly DependencyProperty IsFilterEnabledProperty = DependencyProperty.Register("IsFilterEnabled", typeof(bool), typeof(SonyFilterControl), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowViewTogglerProperty = DependencyProperty.Register("ShowViewToggler", typeof(bool), typeof(SonyFilterControl), new PropertyMetadata(false));

        public bool ShowViewToggler
        {
            get { return (bool)GetValue(ShowViewTogglerProperty); }
            set { SetValue(ShowViewTogglerProperty, value); }
        }

        static SonyFilterControl()
        {
            //This OverrideMetadata call tells the system that this element wants to provide
            //a style that is different than its base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SonyFilterControl), 
                new FrameworkPropertyMetadata(typeof(SonyFilterControl)));
        }
        public bool IsFilterEnabled
        {
            get { return (bool)GetValue(IsFilterEnabledProperty); }
            set { SetValue(IsFilterEnabledProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
    }
}

/*
 * Holds four self-heal update flags and raises PropertyChanged whenever either install flag is
 * set, even to an unchanged value; MiteVelUpdates and EnableSelfUpdate raise no event. Setting
 * AutoInstallUpdates also clears AutoInstallOnlyCriticalUpdates.
 */
using System.ComponentModel;

namespace SolveAPI
{
    public class SelfHealConfigSettings : INotifyPropertyChanged
    {
        private bool _autoInstallUpdates;
        private bool _autoInstallOnlyCriticalUpdates;

        public bool AutoInstallUpdates
        {
            get { return _autoInstallUpdates; }
            set
            {
                _autoInstallUpdates = value;

                // Both branches clear the critical-only flag, so its change event is raised before
                // this property's own event.
                if (_autoInstallUpdates)
                {
                    AutoInstallOnlyCriticalUpdates = false;
                }
                else if (!_autoInstallUpdates)
                {
                    AutoInstallOnlyCriticalUpdates = false;
                }

                // Listeners read the new value, because the field is assigned before the event is
                // raised.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AutoInstallUpdates"));
                }
            }
        }
        public bool AutoInstallOnlyCriticalUpdates
        {
            get { return _autoInstallOnlyCriticalUpdates; }
            set
            {
                _autoInstallOnlyCriticalUpdates = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AutoInstallOnlyCriticalUpdates"));
                }
            }
        }
        public bool MiteVelUpdates { get; set; }
        public bool EnableSelfUpdate { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares all four flags by value; it overloads rather than overrides object.Equals, and
        /// a null argument throws NullReferenceException.
        /// </summary>
        public bool Equals(SelfHealConfigSettings settings)
        {
            return ((settings.AutoInstallUpdates == AutoInstallUpdates) && (settings.AutoInstallOnlyCriticalUpdates == AutoInstallOnlyCriticalUpdates) && (settings.MiteVelUpdates == MiteVelUpdates) && (settings.EnableSelfUpdate == EnableSelfUpdate));
        }
    }
}

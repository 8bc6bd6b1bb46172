/*
 * Exposes system details to the pane through a bindable property, and the container-built
 * constructor fetches them once, synchronously, from the injected source.
 */
using System.ComponentModel.Composition;
using System.Threading;
using WelbeLio.APIs;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;

namespace ContactAndSupportPL.ViewModel
{
    [Export]
    public class SystemInfoPaneViewModel : BaseViewModel
    {
        #region Methods and Properties
        private SystemInfomation _sysInfoDetails;
        private Thread _sysInfoInitThread;

        // Interfaces
        private ISystemInfomation _si;

        public SystemInfomation SysInfoDetails
        {
            get { return _sysInfoDetails; }
            // Raising the notification lets bound views refresh whenever the details object is
            // replaced.
            set { _sysInfoDetails = value; OnPropertyChanged("SysInfoDetails"); }
        }
        #endregion

        #region Constructor / Desctructor
        [ImportingConstructor]
        public SystemInfoPaneViewModel(ISystemInfomation si,
            WelbeLio.Localization.ILocalizationService localizationService)
        {

            _si = si; 

            // Assigning through the property rather than the field also raises the change
            // notification.
            SysInfoDetails = _si.GetSystemInformation();
        }

        #endregion
    }
}

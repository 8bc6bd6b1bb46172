/*
 * Builds a MEF-exported view model that starts a background thread in its constructor to fetch
 * system information from the injected service. The result is published through a property that
 * raises change notification, so SysInfoDetails keeps its default value until that call returns.
 */
using System.Threading;
using System.ComponentModel.Composition;
using WelbeLio.APIs;
using WelbeLio.BaseClasses;
using DAL = WelbeLio.DAL;

namespace SystemInfoPanel.ViewModel
{
	[Export]
	public partial class SystemInfoPaneViewModel :
		BaseViewModel
	{
        [ImportingConstructor]
        public SystemInfoPaneViewModel(ISystemInfomation si)
		{
            _si = si;

            Thread initThread = new Thread(InitSysInfoThread);
            // A background thread does not keep the process alive at exit if the fetch is still
            // running.
            initThread.IsBackground = true;
            initThread.Name = "MiteVel System Info Initialization worker";
            initThread.Priority = ThreadPriority.Normal;
            initThread.Start(this);

		}

        public SystemInfomation SysInfoDetails 
        {
            get { return _sysInfoDetails; }
            set
            {
                _sysInfoDetails = value;
                // When set from InitSysInfoThread, this notification is raised on the worker
                // thread.
                this.OnPropertyChanged("SysInfoDetails");
            }
        }

        private void InitSysInfoThread(object sender)
        {
            SysInfoDetails = _si.GetSystemInformationForPanel();
        }
	}
}

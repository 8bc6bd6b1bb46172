using System.ComponentModel.Composition;
using WelbeLio.BaseClasses;

namespace AboutVAIOHubPL.ViewModel
{
    /// <summary>
    /// The system information page; what it shows is gathered by the system information pane it
    /// holds, which has its own view model.
    /// </summary>
    [Export]
    public class SystemInfoViewModel : BaseViewModel
    {
    }
}

using System.ComponentModel.Composition;
using WelbeLio.BaseClasses;

namespace AboutVAIOHubPL.ViewModel
{
    /// <summary>
    /// The safety information page; it shows fixed content and binds no data.
    /// </summary>
    [Export]
    public class SafetyInfoViewModel : BaseViewModel
    {
    }
}

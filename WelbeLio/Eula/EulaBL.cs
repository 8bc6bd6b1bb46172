using System.Threading;
using MiteVel.Utilities.VCUtilities;

namespace WelbeLio.Eula
{
    /// <summary>
    /// The user's answer on the EULA screen.
    /// </summary>
    public enum EULAResult
    {
        None,
        Yes,
        No
    }

    /// <summary>
    /// The EULA state as the EULA screen records it (SEULA\State in the product's ProgramData
    /// folder), and the global event that screen signals once the user has answered.
    /// </summary>
    public class EulaBL
    {
        private const string EulaAcceptedEventName = "Global\\VCEulaAcceptedEvent";

        public static EventWaitHandle _eulaAppceptedGlobalEvent;

        /// <summary>
        /// Creates the event a process waits on while the EULA screen is shown.
        /// </summary>
        public void CreateGloableEvent()
        {
            _eulaAppceptedGlobalEvent = new EventWaitHandle(false, EventResetMode.ManualReset, EulaAcceptedEventName);
        }

        public EULAResult GetSEULAState()
        {
            switch (VCCommonFunc.SEULAState)
            {
                case "Yes":
                    return EULAResult.Yes;
                case "No":
                    return EULAResult.No;
                default:
                    return EULAResult.None;
            }
        }
    }
}

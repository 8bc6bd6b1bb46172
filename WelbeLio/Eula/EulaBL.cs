using System.IO;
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
    /// The licence agreements the EULA screen asks for.
    /// </summary>
    public enum EulaType
    {
        /// <summary>
        /// The product's EULA, shown at its first start (norlalia.exe DISPLAYEULA).
        /// </summary>
        VC,

        /// <summary>
        /// The EULA of the hardware (HDD) diagnostics of the advanced tools.
        /// </summary>
        HardwareDiagForVSC
    }

    /// <summary>
    /// The EULA state as the EULA screen records it (SEULA\State in the product's ProgramData
    /// folder, SEULA\&lt;EulaType&gt; for the other agreements), and the global event that screen
    /// signals once the user has answered the product's EULA.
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
            return ToResult(VCCommonFunc.SEULAState);
        }

        /// <summary>
        /// The recorded answer of an agreement.
        /// </summary>
        public EULAResult GetEulaState(EulaType eulaType)
        {
            if (eulaType == EulaType.VC)
            {
                return this.GetSEULAState();
            }
            string statePath = StatePath(eulaType);
            return ToResult(File.Exists(statePath) ? File.ReadAllText(statePath).Trim() : null);
        }

        /// <summary>
        /// Records the user's answer. Only the EULA screen's Accept and Decline buttons call this.
        /// The answer to the product's EULA wakes the process waiting on the global event.
        /// </summary>
        internal static void RecordAnswer(EulaType eulaType, bool accepted)
        {
            Directory.CreateDirectory(VCCommonFunc.SEULAFolder);
            File.WriteAllText(StatePath(eulaType), accepted ? "Yes" : "No");

            EventWaitHandle waiting;
            if (eulaType == EulaType.VC && EventWaitHandle.TryOpenExisting(EulaAcceptedEventName, out waiting))
            {
                using (waiting)
                {
                    waiting.Set();
                }
            }
        }

        private static string StatePath(EulaType eulaType)
        {
            return VCCommonFunc.SEULAFolder + (eulaType == EulaType.VC ? "State" : eulaType.ToString());
        }

        private static EULAResult ToResult(string state)
        {
            switch (state)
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

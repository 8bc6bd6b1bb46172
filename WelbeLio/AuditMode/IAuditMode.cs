using System.ComponentModel.Composition;

namespace WelbeLio.AuditMode
{
    /// <summary>
    /// Whether Windows runs in its factory audit mode, where the product does not act on its own.
    /// </summary>
    public interface IAuditMode
    {
        bool IsInAuditMode();
    }

    /// <summary>
    /// The audit mode as MiteVel.Utilities reads it.
    /// </summary>
    [Export(typeof(IAuditMode))]
    public class AuditModeService : IAuditMode
    {
        public bool IsInAuditMode()
        {
            return MiteVel.Utilities.VCUtilities.AuditMode.InAudit();
        }
    }
}

using System.ServiceModel;
using WelbeLio.Diagnostic;
using WelbeLio.WcfHelper;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;

namespace SolveBL.SolveWCF
{
    /// <summary>
    /// WCFホスト。
    /// </summary>
    public class SolveAdminHost : AbstractWcfHost<
        SolveBL.SolveWCF.Solve, SolveBL.SolveWCF.ISolveServiceContract>
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public SolveAdminHost()
        {
        }
    }
}

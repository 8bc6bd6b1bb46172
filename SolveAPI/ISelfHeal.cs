/*
 * Declares operations to start self-healing and run an immediate MiteVel update check.
 */
namespace SolveAPI
{
    public interface ISelfHeal
    {
        void LaunchSelfHeal();
        void CheckMiteVelUpdateNow();
    }
}

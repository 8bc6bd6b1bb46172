using System.ComponentModel.Composition;
using System.Security.Principal;

namespace WelbeLio.UserAccountCheck
{
    /// <summary>
    /// The kind of account the user runs the product in.
    /// </summary>
    public interface IUserAccountCheck
    {
        bool IsGuestAccount();
    }

    [Export(typeof(IUserAccountCheck))]
    public class UserAccountService : IUserAccountCheck
    {
        /// <summary>
        /// Whether the current user belongs to the Guests group.
        /// </summary>
        public bool IsGuestAccount()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Guest);
            }
        }
    }
}

using System;
using System.ComponentModel.Composition;
using Microsoft.Win32;

namespace WelbeLio.UserAccessControl
{
    /// <summary>
    /// The User Account Control state of the machine.
    /// </summary>
    [Export]
    public class UserAccessControl
    {
        private const string PolicyKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        /// <summary>
        /// Whether UAC is off: the system policy's EnableLUA is 0.
        /// </summary>
        public bool IsUACDisabled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PolicyKey))
                {
                    object enableLua = key == null ? null : key.GetValue("EnableLUA");
                    return enableLua is int && (int)enableLua == 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

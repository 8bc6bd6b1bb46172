using System;
using Microsoft.Win32;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// The factory (Sysprep) audit mode of Windows.
    /// </summary>
    public static class AuditMode
    {
        /// <summary>
        /// Whether Windows runs in audit mode: AuditInProgress under HKLM\SYSTEM\Setup is 1.
        /// </summary>
        public static bool InAudit()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\Setup"))
                {
                    return key != null && Convert.ToInt32(key.GetValue("AuditInProgress", 0)) == 1;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

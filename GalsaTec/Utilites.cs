/*
 * Looks up physical drive 0 through the Win32_DiskDrive class and hands back its model and a
 * hashed form of its serial number through ref parameters.
 */
using System;
using System.Management;
using VAIOKTToolkit.Utilities;
using Utilities;

namespace GalsaTec
{
    public class Utilites
    {
        /// <summary>
        /// Both outputs are reset to empty first and stay empty if the query cannot be built or no
        /// instance has DeviceID \\.\PHYSICALDRIVE0; enumeration errors are not caught and reach
        /// the caller.
        /// </summary>
        public static void GetDirveName(ref string model, ref string serialNumber)
        {
            model = string.Empty;
            serialNumber = string.Empty;

            ManagementObjectSearcher moSearcherData = null;
            try
            {
                SelectQuery sqSmartData = new SelectQuery("Select DeviceID, Model, SerialNumber From Win32_DiskDrive");
                moSearcherData = new ManagementObjectSearcher(sqSmartData);
            }
            catch
            {
            }
            if (moSearcherData != null)
            {
                string matchRsltLogicalDrive = string.Empty; // result: device id of the drive.
                foreach (ManagementBaseObject mbo in moSearcherData.Get())
                {
                    matchRsltLogicalDrive = mbo.GetPropertyValue("DeviceID").ToString();
                    if (matchRsltLogicalDrive.Equals(@"\\.\PHYSICALDRIVE0"))
                    {
                        model = mbo.GetPropertyValue("Model").ToString();
                        serialNumber = mbo.GetPropertyValue("SerialNumber").ToString();
                        // Convert random serial number
                        string guid = HashSrl.GetVKGUID();
                        // Only the value from HashSrl.GetHashedSerial, keyed with
                        // HashSrl.GetVKGUID, leaves this method, because the raw serial is
                        // overwritten.
                        string hashedSrl = HashSrl.GetHashedSerial(serialNumber, guid);
                        serialNumber = hashedSrl;
                        // Stops at the first matching drive.
                        break;
                    }
                }
            }
        }
    }
}

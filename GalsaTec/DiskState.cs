/*
 * Lists fixed logical drives with their total and free space in megabytes, leaving out drive
 * letters whose partition lies on a physical disk numbered other than 0. GetDiskState takes the
 * fixed drives from DriveInfo.GetDrives and filters them against the letters from
 * GetPortableDiskList. GetPortableDiskList reads the Win32_LogicalDiskToPartition associations and
 * uses GetMatchString to pull the disk number and drive letter out of each reference string. On
 * both sides drive letters are compared as single lowercase characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Management;

namespace GalsaTec
{
    public class DiskState
    {
        /// <summary>
        /// Returns an empty list rather than null; a drive that throws while its name or sizes are
        /// read is skipped.
        /// </summary>
        public List<StateEntity> GetDiskState()
        {
            List<StateEntity> ret = new List<StateEntity>();

            DriveInfo[] drives = DriveInfo.GetDrives();
            List<string> hddList = GetPortableDiskList();
            foreach (var item in drives)
            {
                if (item.DriveType == DriveType.Fixed)
                {
                    try
                    {
                        
                        // Keeps only the first character of a name like "C:\", giving "c" to match
                        // the letters from GetPortableDiskList.
                        string driveName = item.Name.ToLowerInvariant().Remove(1);
                        if (hddList.Count != 0 && hddList.Where(name => name.Equals(driveName)).Any())
                        {
                            continue;
                        }

                        // Integer division floors to whole megabytes: 1,073,741,824 bytes gives
                        // 1024, while 1,000,000 bytes gives 0.
                        ret.Add(new StateEntity()
                        {
                            LogicalDrive = driveName,
                            TotalMByes = item.TotalSize / 1024 / 1024,
                            FreeMBytes = item.TotalFreeSpace / 1024 / 1024
                        });
                    }
                    catch
                    {
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns lowercase drive letters for partitions whose captured disk number is not "0"; if
        /// the query cannot be built the list is empty.
        /// </summary>
        private List<string> GetPortableDiskList()
        {
            // get a collection of objects describing all the usb drives connected
            ManagementObjectSearcher moSearcherData = null;
            List<string> ret = new List<string>();
            try
            {
                SelectQuery sqLogicalDrivePartition = new SelectQuery("Select Dependent, Antecedent From Win32_LogicalDiskToPartition");
                // No scope is given, so the searcher uses the default namespace, root\cimv2,
                // rather than ROOT\WMI.
                moSearcherData = new ManagementObjectSearcher(sqLogicalDrivePartition);
            }
            catch
            {
            }
            if (moSearcherData != null)
            {
                try // get HD list.
                {
                    string strTemp = string.Empty; // check HD number.
                    string matchRsltPartition = string.Empty; // logical partition is external or not.
                    string matchRsltLogicalDrive = string.Empty; // result: logical drive partitioned.
                    foreach (ManagementBaseObject mbo in moSearcherData.Get())
                    {
                        try
                        {
                            strTemp = mbo.GetPropertyValue("Antecedent").ToString();
                            // From an Antecedent ending in DeviceID="Disk #1, Partition #0", the
                            // group captures "1".
                            GetMatchString(strTemp, ".*Disk #(.*), .*", ref matchRsltPartition);
                            // If the pattern fails, GetMatchString leaves the whole Antecedent
                            // text, which is not "0", so that entry is treated like a non-zero
                            // disk.
                            if (!matchRsltPartition.Equals("0")) // only check hdd.
                            {
                                strTemp = mbo.GetPropertyValue("Dependent").ToString();
                                GetMatchString(strTemp, ".*Win32_LogicalDisk.DeviceID=\"(.*)\"", ref matchRsltLogicalDrive);

                                // From Dependent text ending in DeviceID="E:", the capture "E:"
                                // becomes "e".
                                ret.Add(matchRsltLogicalDrive.ToLowerInvariant().Remove(1));
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {
                }
            }

            return ret;
        }

        /// <summary>
        /// Sets output to the first capture group when the pattern matches and to the unchanged
        /// input otherwise; output is assigned before matching, so a regex error also leaves it at
        /// the input.
        /// </summary>
        private void GetMatchString(string input, string pattern, ref string output)
        {
            try
            {
                output = input;
                Match mat = Regex.Match(input, pattern, RegexOptions.CultureInvariant);
                if (mat.Success)
                {
                    output = mat.Groups[1].Value;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}

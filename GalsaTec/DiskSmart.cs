/*
 * Reads SMART data from the ROOT\WMI namespace through System.Management and turns it into
 * SmartEntity records. GetDiskSmartInfo walks the VendorSpecific byte buffer of each
 * MSStorageDriver_ATAPISmartData instance in 12-byte records and returns one entity per record
 * with a non-zero first byte, minus two skipped IDs. GetDiskFailureInfo reads
 * MSStorageDriver_FailurePredictStatus and returns a single entity with Id "pf", or null. The two
 * methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;

namespace GalsaTec
{
    public class DiskSmart
    {

        /// <summary>
        /// Returns an empty list, not null, when the query cannot be built or yields nothing;
        /// records that fail to parse are skipped rather than ending the scan.
        /// </summary>
        public List<SmartEntity> GetDiskSmartInfo()
        {
            List<SmartEntity> ret = new List<SmartEntity>();

            // get attribute data
            ManagementObjectSearcher moSearcherData = null;
            // Building the query, scope and searcher does not yet contact WMI; a failure here
            // leaves moSearcherData null and the method returns the empty list.
            try
            {
              
                SelectQuery sqSmartData = new SelectQuery("Select VendorSpecific From MSStorageDriver_ATAPISmartData");
                ManagementScope msScope = new ManagementScope(@"ROOT\WMI");
                moSearcherData = new ManagementObjectSearcher(msScope, sqSmartData);
            }
            catch
            {
            }

            if (moSearcherData != null)
            {

                // Both buffers are reused for every record and are cleared before each one is
                // filled.
                List<string> rawData = new List<string>();
                StringBuilder sbValue = new StringBuilder();

                foreach (ManagementBaseObject mbo in moSearcherData.Get())
                {
                    byte[] msData;
                    try
                    {
                        // A null or non-byte[] VendorSpecific throws here or at msData.Length and
                        // lands in the outer catch, which stops reading any further instances.
                        msData = (byte[])mbo.GetPropertyValue("VendorSpecific");

                        // these are the raw values from SMART
                        int index = 2;
                        // Records start at offset 2 and lie 12 bytes apart, so a 50-byte buffer is
                        // visited at 2, 14, 26 and 38, and the record at 38 reads up to byte 49.
                        while (index < msData.Length)
                        {
                            try
                            {
                                // Records whose first byte is zero produce no entity but still
                                // advance by 12.
                                if (msData[index] != 0)
                                {
                                    // The explicit step is required because continue jumps past
                                    // the index += 12 at the end of the try block.
                                    if (msData[index] == 0xc2 || msData[index] == 0xbe) // ignore temperature entries.
                                    {
                                        index += 12; // next entry
                                        continue;
                                    }

                                    // Id is the record's first byte as two lowercase hex digits: 9
                                    // becomes "09" and 187 becomes "bb".
                                    string id = String.Format("{0:x2}", msData[index]);
                                    // Value comes from offset 3 and VS1 from offset 4 of the
                                    // record, each in the range 0 to 255.
                                    int value = msData[index + 3];
                                    int vs1 = msData[index + 4];
                                    rawData.Clear();
                                    // Offsets 5 to 11 give seven raw bytes; a record too close to
                                    // the end of the buffer throws IndexOutOfRangeException here
                                    // and is skipped by the inner catch.
                                    for (int i = index + 5; i < index + 12; i++)
                                    {
                                        int val = msData[i];                                  
                                        rawData.Add(String.Format("{0:x2}", val));
                                    }
                                    long vs7 = 0;
                                    sbValue.Clear();
                                    if (rawData.Count != 0)
                                    {
                                        // Reversing makes the last byte the most significant, so
                                        // the bytes are read little-endian: 10 02 00 00 00 00 00
                                        // becomes "00000000000210", which is 0x210 = 528.
                                        rawData.Reverse();
                                        for (int i = 0; i < rawData.Count; i++)
                                        {
                                            sbValue.Append(rawData[i]);
                                        }

                                        if (!string.IsNullOrEmpty(sbValue.ToString()))
                                        {
                                            // Fourteen hex digits hold at most 56 bits, so the
                                            // result always fits a long and stays non-negative.
                                            vs7 = Convert.ToInt64(sbValue.ToString(), 16);
                                        }
                                    }

                                    ret.Add(new SmartEntity()
                                    {
                                        Id = id,
                                        Value = value,
                                        VS1 = vs1,
                                        VS7 = vs7
                                    });
                                }
                                index += 12; // next entry
                            }
                            catch
                            {
                                // Advancing on error keeps the loop moving, so one bad record
                                // cannot stall it.
                                index += 12; // next entry
                            }
                        }
                    }
                    catch 
                    {
                        // Leaves the foreach entirely, so instances after a failing one are not
                        // read.
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the first instance whose Active reads "true", with Value 1 when PredictFailure
        /// reads "true" and 0 otherwise; returns null when no instance is active or the query
        /// cannot be built.
        /// </summary>
        public SmartEntity GetDiskFailureInfo()
        {
            ManagementObjectSearcher moSearcherData = null;
            try
            {
                SelectQuery sqSmartData = new SelectQuery("Select Active, PredictFailure From MSStorageDriver_FailurePredictStatus");
                ManagementScope msScope = new ManagementScope(@"ROOT\WMI");
                moSearcherData = new ManagementObjectSearcher(msScope, sqSmartData);          
            }
            catch
            {
            }
            if (moSearcherData != null)
            {
                // Errors raised while enumerating or reading properties are not caught in this
                // method and propagate to the caller.
                foreach (ManagementBaseObject mbo in moSearcherData.Get())
                {
                    string active = mbo.GetPropertyValue("Active").ToString();
                    string predictFailure = mbo.GetPropertyValue("PredictFailure").ToString();
                    // bool.ToString gives "True", so the lower-cased text is compared with "true".
                    if (active.ToLowerInvariant().Equals("true"))
                    {
                        SmartEntity item = new SmartEntity()
                        {
                            Id = "pf",
                            Value = predictFailure.ToLowerInvariant().Equals("true") ? 1 : 0,
                            VS1 = 0,
                            VS7 = 0
                        };
                        return item;
                    }
                }
            }

            return null;            
        }
    
    }
}

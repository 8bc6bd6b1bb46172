/*
 * Holds one fixed drive's lowercase letter and its total and free space, both floored to whole
 * megabytes by DiskState; the constructor starts every field empty or at zero.
 */
using System.Management;

namespace GalsaTec
{
    public class StateEntity
    {
        public string LogicalDrive
        {   
            get;
            set;
        }
        
        public long TotalMByes
        {
            get;
            set;
        }

        public long FreeMBytes
        {
            get;
            set;
        }

        public StateEntity()
        {
            this.LogicalDrive = string.Empty;
            this.TotalMByes = 0;
            this.FreeMBytes = 0;
        }
    }
}

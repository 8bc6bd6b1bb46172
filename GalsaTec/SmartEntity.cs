/*
 * Holds one SMART record as DiskSmart builds it: Id is two lowercase hex digits or "pf", Value and
 * VS1 are single bytes or a 0/1 flag, and VS7 is a seven-byte little-endian raw value.
 */
using System.Management;

namespace GalsaTec
{
    public class SmartEntity
    {

        public string Id
        {
            get;
            set;
        }

        public int Value
        {
            get;
            set;
        }

        public int VS1
        {
            get;
            set;
        }

        public long VS7
        {
            get;
            set;
        }

        public SmartEntity()
        {
            this.Id = string.Empty;
            this.Value = 0;
            this.VS1 = 0;
            this.VS7 = 0;
        }

    }
}

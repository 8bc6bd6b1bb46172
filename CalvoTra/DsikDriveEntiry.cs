/*
 * Holds four text values describing one disk drive; the constructor sets every one to an empty
 * string, so none starts out null.
 */
using System;

namespace CalvoTra
{
    public class DsikDriveEntiry
    {
        public String ModelName { get; set; }
        public String SerialNumber { get; set; }
        public String DeviceID { get; set; }
        public String PNPDeviceID { get; set; }

        public DsikDriveEntiry()
        {
            this.ModelName = String.Empty ;
            this.SerialNumber = String.Empty;
            this.DeviceID = String.Empty;
            this.PNPDeviceID = String.Empty;
        }
    }
}

/*
 * Holds one USB device record parsed from a single tab-separated raw data line.
 */
namespace BRITETRA
{
    public class USBEntity
    {
        public string VID;
        public string PID;
        public string manufacturer;
        public string product;
        public string HashedSerial;
        public string classes;
        public string services;
    }
}

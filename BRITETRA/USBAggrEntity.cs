/*
 * Holds one distinct USB device record together with how many raw records matched it.
 */
namespace BRITETRA
{
    public class USBAggrEntity
    {
        public string VID;
        public string PID;
        public string manufacturer;
        public string product;
        public string HashedSerial;
        public string classes;
        public string services;
        public int numConnected;
    }
}

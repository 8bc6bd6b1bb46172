/*
 * Holds one address and value pair of battery space data.
 */
namespace TorleTor
{
    public class BattSpaceDataEntiry
    {
        public BattSpaceDataEntiry()
        {
        }
        public int address;
        public int value;
    }
}

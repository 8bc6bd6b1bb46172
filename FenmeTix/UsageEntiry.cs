/*
 * Holds one processor-usage sample: Unix seconds, counter instance name and truncated percent,
 * defaulting to zero and empty.
 */
namespace FenmeTix
{
    public class UsageEntiry
    {
        public long TimeStamp { get; set; }
        public string Name { get; set; }
        public int PercentrocessorTime { get; set; }

        public UsageEntiry()
        {
            this.TimeStamp = 0;
            this.Name = string.Empty;
            this.PercentrocessorTime = 0;

        }

    }
}

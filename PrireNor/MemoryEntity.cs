/*
 * One parsed memory sample: total and available megabytes and committed-bytes percent in use, all
 * defaulting to zero, with TimeStamp left unset by the parser.
 */
namespace PrireNor
{
    public class MemoryEntity
    {
        public long TimeStamp { get; set; }
        public int AvailableMBytes { get; set; }
        public int PercentCommitedBytesInUse { get; set; }
        public int TotalMBytes { get; set; }

        public MemoryEntity()
        {
            TimeStamp = 0;
            AvailableMBytes = 0;
            PercentCommitedBytesInUse = 0;
            TotalMBytes = 0;
        }
    }
}

using System.Collections.Generic;

namespace OneClickCareBL
{
    /// <summary>
    /// A third-party repair the report lists: its names, place and the program that repairs.
    /// </summary>
    public class RepairItem
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public string DefaultName { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
        public string ProgramPath { get; set; }
        public string ProgramArgs { get; set; }
    }

    /// <summary>
    /// The third-party repairs registered with the product and their results. Other makers'
    /// repair programs register here; this product ships none.
    /// </summary>
    public static class RepairEngine
    {
        private static readonly Dictionary<uint, RepairItem> Repairs = new Dictionary<uint, RepairItem>();
        private static readonly Dictionary<uint, int[]> Results = new Dictionary<uint, int[]>();

        public static IEnumerable<uint> ThirdRepairs
        {
            get { return new List<uint>(Repairs.Keys); }
        }

        public static RepairItem GetRepairItembyId(uint id)
        {
            RepairItem item;
            return Repairs.TryGetValue(id, out item) ? item : null;
        }

        /// <summary>
        /// The result codes of the repair's last run; null when it has not run.
        /// </summary>
        public static int[] RetrieveRepairResult(uint id)
        {
            int[] result;
            return Results.TryGetValue(id, out result) ? result : null;
        }
    }
}

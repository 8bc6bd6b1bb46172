// Part of the performance analyzer stand-in (stubs/Analyzer): keeps what an interval collected,
// as day totals in the data folder's summary file, so that later intervals still have it once
// the collector's .dat files are deleted.
using System.IO;
using System.Linq;

namespace Analyzer
{
    public static class Summarize
    {
        /// <param name="append">True adds to the summary kept so far; false replaces it</param>
        public static void saveInterval(Interval interval, string dataFolder, bool append)
        {
            string[] lines = Sample.DayTotals(interval.Samples.Where(s => !s.Summarized)).Select(s => s.ToString()).ToArray();
            Directory.CreateDirectory(dataFolder);
            string file = Path.Combine(dataFolder, Sample.SummaryFileName);
            if (append)
            {
                File.AppendAllLines(file, lines);
            }
            else
            {
                File.WriteAllLines(file, lines);
            }
        }
    }
}

using System;
using System.Collections;
using System.IO;

namespace OneClickCareBL
{
    /// <summary>
    /// Orders report paths by file name, the highest first: ReportNNNNN names are numbered, so
    /// the newest report comes first.
    /// </summary>
    public class CompareFileByName : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare(Path.GetFileName((string)y), Path.GetFileName((string)x), StringComparison.OrdinalIgnoreCase);
        }
    }
}

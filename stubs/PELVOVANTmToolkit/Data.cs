// Stand-in for the monitoring toolkit's data location (PELVOVANTmToolkit.Data): the folder the
// collectors write their daily raw files to.
using System;
using System.IO;

namespace PELVOVANTmToolkit.Data
{
    internal static class DataFolder
    {
        /// <summary>
        /// The VTData folder the KT aggregators read, written with the same text they use, so it is
        /// the same folder on every platform (under Mono, CommonApplicationData is /usr/share).
        /// </summary>
        public static readonly string Path = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\VTData");
    }
}

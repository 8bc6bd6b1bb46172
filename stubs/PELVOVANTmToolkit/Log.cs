// Stand-in for the monitoring toolkit's log (PELVOVANTmToolkit.Log): one line per event on the
// host's console.
using System;
using System.Globalization;

namespace PELVOVANTmToolkit.Log
{
    public static class TmLog
    {
        public static void Write(string message)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message);
        }
    }
}

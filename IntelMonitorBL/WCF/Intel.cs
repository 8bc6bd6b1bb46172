/*
 * Implements the service contract by handing each call to a newly created IntelMonitor.
 */
using System;
using IntelMonitorBL;

namespace IntelMonitorBL.WCF
{
    public class Intel : IIntelMonitorServiceContract
    {
        public void PrepareIntelData(DateTime currentDateTime)
        {
            // No monitor instance is reused across calls.
            IntelMonitor monitor = new IntelMonitor();
            monitor.PrepareIntelData(currentDateTime);
        }
    }
}

/*
 * Pairs a text name with a System.Diagnostics.PerformanceCounter; the counter stays null until a
 * caller assigns one.
 */
using System;
using System.Diagnostics;

namespace CalvoTra
{
    public class CounterEntity
    {
        public String CounterName { get; set; }
        public global::System.Diagnostics.PerformanceCounter Counter { get; set; }

        public CounterEntity()
        {
            this.CounterName = String.Empty;
            this.Counter = null;
        }
    }

}

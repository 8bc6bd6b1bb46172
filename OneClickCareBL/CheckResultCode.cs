/*
 * Defines named integer result codes as public constants; as C# consts, their values are compiled
 * into the code that uses them.
 */
namespace OneClickCareBL
{
    public class CheckResultCode
    {
        public const int GOOD = 0;
        public const int NOTMONITORED = 1;
        public const int POOR = 2;
        public const int SNOOZE = 3;
        public const int NOTMONITOREDINREPORT = 101;
        public const int BackUpRes = 102;
        public const int RecoverPerformance = 104;
        /// <summary>
        /// Exception is 8 even though it is declared after the 100-range codes.
        /// </summary>
        public const int Exception = 8;

    }
}

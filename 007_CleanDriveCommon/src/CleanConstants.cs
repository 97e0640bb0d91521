/*
 * Holds three fixed delay lengths, one in months and two in days, as static read-only integers.
 */
namespace CleanDriveCommon
{
    public static class CleanConstants
    {
        public static readonly int delayAfterCleanMnths = 1;        // 1 month
        public static readonly int delayWithoutActionDays = 14;     // 2 weeks
        public static readonly int delayAfterFirstLaunchDays = 5;   // 5 Days
    }
}

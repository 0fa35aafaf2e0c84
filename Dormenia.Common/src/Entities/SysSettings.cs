/*
 * Groups integer system thresholds whose units follow their names. Each starts at zero and none
 * has a range check.
 */
namespace Dormenia.Common.Entities
{
    public class SysSettings
    {
        public int BlacklistUskTimes { get; set; }
        public int UserKeyExpiredDays { get; set; }
        public int UserKeyUnusedDays { get; set; }
        public int UnlockHours { get; set; }
        public int PasswordExpiredDays { get; set; }
        public int ResendNoticeMinutes { get; set; }
    }
}

using System;

namespace Dormenia.Common
{
    /// <summary>
    /// Uses the obsolete System.TimeZone API, which only knows the machine's current local time
    /// zone.
    /// </summary>
    public class TimezoneHelper
    {
        /// <summary>
        /// The result has the opposite sign to the UTC offset: at UTC+8 with no daylight saving it
        /// returns -8.
        /// </summary>
        public static double GetLocalTimezoneStandardOffset()
        {
            double timezoneOffset = 0;
            //get local timezone object
            TimeZone local = TimeZone.CurrentTimeZone;

            //call the method to determine whether the specified date would 
            //fall into Daylight Saving Time (DST) format 
            bool isDST = local.IsDaylightSavingTime(DateTime.Now);

            // During daylight time GetUtcOffset already includes the year's daylight-saving delta,
            // so it is subtracted to leave the standard offset.
            timezoneOffset = -(local.GetUtcOffset(DateTime.Now) - (isDST ? local.GetDaylightChanges(DateTime.Now.Year).Delta : TimeSpan.Zero)).TotalHours;

            return timezoneOffset;
        }

        /// <summary>
        /// Returns the current offset, daylight saving included, as a sign plus hh:mm, e.g.
        /// "+08:00" or "-05:00".
        /// </summary>
        public static string GetLocalTimezone()
        {
            //get local timezone object
            TimeZone local = TimeZone.CurrentTimeZone;

            //call the method to determine whether the specified date would 
            //fall into Daylight Saving Time (DST) format 
            bool isDST = local.IsDaylightSavingTime(DateTime.Now);

            TimeSpan spTision = local.GetUtcOffset(DateTime.Now);
            string strTimezoneOffset = spTision.ToString();

            if (strTimezoneOffset.StartsWith("-"))
            {
                // TimeSpan.ToString never prints a plus sign, so only the minus sign needs
                // removing before taking the first five characters.
                strTimezoneOffset = "-" + strTimezoneOffset.Replace("-", "").Substring(0, 5);
            }
            else
            {
                strTimezoneOffset = "+" + strTimezoneOffset.Replace("+", "").Substring(0, 5);
            }

            return strTimezoneOffset;
        }
    }
}

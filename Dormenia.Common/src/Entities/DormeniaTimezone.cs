/*
 * Holds a time zone name with its UTC offset and formats that offset as a signed hours:minutes
 * string.
 */
namespace Dormenia.Common.Entities
{
    using System;

    public class DormeniaTimezone
    {
        private string timezoneName;
        private TimeSpan utcOffsetValue;

        public string TimezoneName 
        { 
            get { return this.timezoneName; }
            set { this.timezoneName = value; } 
        }

        public string TimezoneValue
        {
            get
            {
                TimeSpan timezone = this.UtcOffsetValue;
                string userTimezone = string.Empty;

                userTimezone = timezone.ToString();
                // TimeSpan.ToString gives [-]hh:mm:ss; the sign is removed, the first five
                // characters kept and a sign added. For example -05:30:00 gives "-05:30" and
                // 08:00:00 gives "+08:00".
                if (userTimezone.StartsWith("-"))
                {
                    userTimezone = "-" + userTimezone.Replace("-", "").Substring(0, 5);
                }
                else
                {
                    userTimezone = "+" + userTimezone.Replace("+", "").Substring(0, 5);
                }

                return userTimezone;
            }
        }

        public TimeSpan UtcOffsetValue 
        { 
            get { return this.utcOffsetValue; }
            set { this.utcOffsetValue = value; } 
        }
               
    }
}

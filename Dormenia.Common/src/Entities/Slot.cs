/*
 * Holds one time slot and converts its optional start and end DateTimes into "HH:mm" strings
 * shifted by a timezone offset in hours. Only ID, StartTime and EndTime are marked for
 * DataContract and XML serialization, so the slot travels with string times only. The DateTime
 * values, slot type and offset are set by the caller and stay local. Each read of StartTime or
 * EndTime recomputes the string from its DateTime when one is set and stores it back in the string
 * field.
 */
using Dormenia.Common.Enums;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dormenia.Common.Entities
{
    [DataContract]
    public class Slot
    {
        private int id;
        private string startTime;
        private string endTime;
        /// <summary>
        /// When null, the matching string getter returns whatever string was last set or computed.
        /// </summary>
        private DateTime? startDateTime;
        private DateTime? endDateTime;
        private EnumDailySlotType dailySlotType;
        /// <summary>
        /// Read by AddHours, so fractional values such as 5.5 shift by 5 hours 30 minutes.
        /// </summary>
        private double timezoneOffset;

        [DataMember, XmlAttribute(AttributeName = "ID")]
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        [XmlIgnore]
        public EnumDailySlotType DailySlotType
        {
            get { return dailySlotType; }
            set { dailySlotType = value; }
        }

        [DataMember, XmlAttribute("StartTime")]
        public string StartTime
        {
            get
            {
                if (startDateTime != null)
                {

                    // Formatting to "yyyy-MM-dd HH:mm" and parsing back drops the seconds; the
                    // offset is then added and TimeOfDay.ToString() gives "hh:mm:ss", cut to
                    // "hh:mm". Example: 08:30 with offset 2.5 gives "11:00", and 23:00 with offset
                    // 2 gives "01:00", losing the day change. A value set through the setter is
                    // overwritten here while StartDateTime is non-null.
                    startTime = DateTime.Parse(startDateTime.Value.ToString("yyyy-MM-dd HH:mm")).AddHours(TimezoneOffset).TimeOfDay.ToString().Substring(0, 5);
  
                }
                return startTime;
            }
            set { startTime = value; }
        }

        [DataMember, XmlAttribute("EndTime")]
        public string EndTime
        {
            get
            {
                // Checked first because TimeOfDay never exceeds 23:59, so an end-of-day "24:00"
                // would otherwise be replaced by a recomputed value.
                if (endTime != null && endTime.Equals("24:00")) return endTime;

                if (endDateTime != null)
                {
                    endTime = DateTime.Parse(endDateTime.Value.ToString("yyyy-MM-dd HH:mm")).AddHours(TimezoneOffset).TimeOfDay.ToString().Substring(0, 5);   
                }
                return endTime;
            }
            set { endTime = value; }
        }

        [XmlIgnore]
        public DateTime? StartDateTime
        {
            get { return startDateTime; }
            set { startDateTime = value; }
        }

        [XmlIgnore]
        public DateTime? EndDateTime
        {
            get { return endDateTime; }
            set { endDateTime = value; }
        }

        [XmlIgnore]
        public double TimezoneOffset
        {
            get { return timezoneOffset; }
            set { timezoneOffset = value; }
        }

        [XmlIgnore]
        public string Timezone
        {
            get
            {
                // Looked up on every read and never stored or serialized.
                string name = TimezoneHelper.GetLocalTimezone();
                return name;
            }
        }
    }
}

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// The daily time slots of a weekly access right, one list per slot type (every day, weekdays,
    /// weekends, or a single day). Every list starts empty.
    /// </summary>
    [DataContract]
    public class DailySlots
    {
        List<Slot> everyday = new List<Slot>();
        List<Slot> weekdays = new List<Slot>();
        List<Slot> weekends = new List<Slot>();
        List<Slot> monday = new List<Slot>();
        List<Slot> tuesday = new List<Slot>();
        List<Slot> wednesday = new List<Slot>();
        List<Slot> thursday = new List<Slot>();
        List<Slot> friday = new List<Slot>();
        List<Slot> saturday = new List<Slot>();
        List<Slot> sunday = new List<Slot>();

        [DataMember]
        public List<Slot> Everyday
        {
            get { return everyday; }
            set { everyday = value; }
        }
        [DataMember]
        public List<Slot> Weekdays
        {
            get { return weekdays; }
            set { weekdays = value; }
        }
        [DataMember]
        public List<Slot> Weekends
        {
            get { return weekends; }
            set { weekends = value; }
        }
        [DataMember]
        public List<Slot> Monday
        {
            get { return monday; }
            set { monday = value; }
        }
        [DataMember]
        public List<Slot> Tuesday
        {
            get { return tuesday; }
            set { tuesday = value; }
        }
        [DataMember]
        public List<Slot> Wednesday
        {
            get { return wednesday; }
            set { wednesday = value; }
        }
        [DataMember]
        public List<Slot> Thursday
        {
            get { return thursday; }
            set { thursday = value; }
        }
        [DataMember]
        public List<Slot> Friday
        {
            get { return friday; }
            set { friday = value; }
        }
        [DataMember]
        public List<Slot> Saturday
        {
            get { return saturday; }
            set { saturday = value; }
        }
        [DataMember]
        public List<Slot> Sunday
        {
            get { return sunday; }
            set { sunday = value; }
        }
    }
}

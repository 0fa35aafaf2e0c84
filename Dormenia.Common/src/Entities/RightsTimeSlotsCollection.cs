using System.Collections.Generic;
using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Carries a list of access rights and a list of daily slots together. Both lists start empty,
    /// but the setters accept any list, including null, so a reader can't assume non-null after
    /// assignment.
    /// </summary>
    public class RightsTimeSlotsCollection
    {
        public RightsTimeSlotsCollection()
        {
            rights = new List<ListOfAccessRightOfUserKey>();
            timeSlots = new List<ListOfDailySlots>();
        }

        List<ListOfAccessRightOfUserKey> rights;
        public List<ListOfAccessRightOfUserKey> Rights
        {
            get { return rights; }
            set { rights = value; }
        }

        List<ListOfDailySlots> timeSlots;
        public List<ListOfDailySlots> TimeSlots
        {
            get { return timeSlots; }
            set { timeSlots = value; }
        }

    }
}

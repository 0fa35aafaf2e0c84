/*
 * Plain data holder tying a right id to a daily slot type and a start and end time. Times are kept
 * as strings with no parsing and no check that start comes before end, so their format and order
 * depend on the code that sets them.
 */
using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    public class RightSlotMapping
    {
        private int rightId;
        private EnumDailySlotType slotType;
        private string startTime;
        private string endTime;
        public int RightID
        {
            get { return rightId; }
            set { rightId = value; }
        }
        public EnumDailySlotType SlotType
        {
            get { return slotType; }
            set { slotType = value; }
        }
        public string StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        public string EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }
    }
}

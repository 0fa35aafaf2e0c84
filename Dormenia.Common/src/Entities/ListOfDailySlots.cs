namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row: the time slots of one access right on one week day, as "start-end" texts.
    /// </summary>
    public class ListOfDailySlots
    {
        public int ARID { get; set; }
        public string WeekDay { get; set; }
        public string Slot1 { get; set; }
        public string Slot2 { get; set; }
        public string Slot3 { get; set; }
        public string Slot4 { get; set; }
        public string Slot5 { get; set; }
    }
}

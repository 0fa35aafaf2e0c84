namespace Dormenia.Common.Entities
{
    /// <summary>
    /// The new period of a renewed access right.
    /// </summary>
    public class RenewAccessRight
    {
        int accessRightID;
        string startDateTime;
        string endDateTime;

        public int AccessRightID
        {
            get { return accessRightID; }
            set { accessRightID = value; }
        }
        public string StartDateTime
        {
            get { return startDateTime; }
            set { startDateTime = value; }
        }
        public string EndDateTime
        {
            get { return endDateTime; }
            set { endDateTime = value; }
        }
    }
}

namespace Dormenia.Common.Entities.ChecklistTemplate
{
    /// <summary>
    /// One answer of a checklist the mobile app sends.
    /// </summary>
    public class ChecklistTemplateParam
    {
        int clientid;
        int userid;
        string imei;
        int checklistid;
        int checkListItemId;
        string answer;
        int mode;

        public int Clientid
        {
            get { return clientid; }
            set { clientid = value; }
        }
        public int Userid
        {
            get { return userid; }
            set { userid = value; }
        }
        public string IMEI
        {
            get { return imei; }
            set { imei = value; }
        }
        public int Checklistid
        {
            get { return checklistid; }
            set { checklistid = value; }
        }
        public int CheckListItemId
        {
            get { return checkListItemId; }
            set { checkListItemId = value; }
        }
        public string Answer
        {
            get { return answer; }
            set { answer = value; }
        }
        public int Mode
        {
            get { return mode; }
            set { mode = value; }
        }
    }
}

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A programmer (encoder) registered at a station.
    /// </summary>
    public class Programmer
    {
        int id;
        int cUserID;
        string sessionID;
        string nameLang1;
        string nameLang2;
        string descLang1;
        string descLang2;
        int stationId;
        string stationName;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public int CUserID
        {
            get { return cUserID; }
            set { cUserID = value; }
        }
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }
        public string NameLang1
        {
            get { return nameLang1; }
            set { nameLang1 = value; }
        }
        public string NameLang2
        {
            get { return nameLang2; }
            set { nameLang2 = value; }
        }
        public string DescLang1
        {
            get { return descLang1; }
            set { descLang1 = value; }
        }
        public string DescLang2
        {
            get { return descLang2; }
            set { descLang2 = value; }
        }
        public int StationId
        {
            get { return stationId; }
            set { stationId = value; }
        }
        public string StationName
        {
            get { return stationName; }
            set { stationName = value; }
        }
    }
}

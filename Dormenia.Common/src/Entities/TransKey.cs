using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A transfer key; it carries lock setup, deletions and blacklists to the locks.
    /// </summary>
    [DataContract]
    public class TransKey
    {
        int id;
        int cUserID;
        string sessionID;
        string nameLang1;
        string nameLang2;
        string descLang1;
        string descLang2;
        string serialNumber;
        int departmentID;
        string departNameLang1;
        string departNameLang2;
        int programmerID;
        byte[] systemName;
        byte[] systemCode;

        [DataMember]
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        [DataMember]
        public int CUserID
        {
            get { return cUserID; }
            set { cUserID = value; }
        }
        [DataMember]
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }
        [DataMember]
        public string NameLang1
        {
            get { return nameLang1; }
            set { nameLang1 = value; }
        }
        [DataMember]
        public string NameLang2
        {
            get { return nameLang2; }
            set { nameLang2 = value; }
        }
        [DataMember]
        public string DescLang1
        {
            get { return descLang1; }
            set { descLang1 = value; }
        }
        [DataMember]
        public string DescLang2
        {
            get { return descLang2; }
            set { descLang2 = value; }
        }
        [DataMember]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
        [DataMember]
        public int DepartmentID
        {
            get { return departmentID; }
            set { departmentID = value; }
        }
        [DataMember]
        public string DepartNameLang1
        {
            get { return departNameLang1; }
            set { departNameLang1 = value; }
        }
        [DataMember]
        public string DepartNameLang2
        {
            get { return departNameLang2; }
            set { departNameLang2 = value; }
        }
        [DataMember]
        public int ProgrammerID
        {
            get { return programmerID; }
            set { programmerID = value; }
        }
        [DataMember]
        public byte[] SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }
        [DataMember]
        public byte[] SystemCode
        {
            get { return systemCode; }
            set { systemCode = value; }
        }
    }
}

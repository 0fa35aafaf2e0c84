namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A department (organisation unit) in two languages, with its parent and its SMS/NOC contacts.
    /// </summary>
    public class Department
    {
        public int ID { get; set; }
        public int AccountID { get; set; }
        public string SessionID { get; set; }
        public string NameLang1 { get; set; }
        public string NameLang2 { get; set; }
        public string LocLang1 { get; set; }
        public string LocLang2 { get; set; }
        public string DescLang1 { get; set; }
        public string DescLang2 { get; set; }
        public string DepartName { get; set; }
        public int DepartmentLevel { get; set; }
        public int ParentID { get; set; }
        public string ParentNameLang1 { get; set; }
        public string ParentNameLang2 { get; set; }
        public int DirectionKey { get; set; }
        public string DirectionName { get; set; }
        public string SMS_AreaCode { get; set; }
        public string SMS_PhoneNumber { get; set; }
        public string SMS_IP { get; set; }
        public string NOC_Email { get; set; }
    }
}

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row for a deleted or blacklisted user key.
    /// </summary>
    public class ListOfDeletedUserKeys
    {
        string keyName1;
        string keyName2;
        string serialNumber;
        string userName1;
        string userName2;
        string keygroupName1;
        string keygroupName2;
        string departmentName1;
        string departmentName2;
        string descLang1;
        string descLang2;
        string acctNameLang1;
        string acctNameLang2;
        string vendorName;
        string cDate;
        string keyAction;
        int deletedReason;
        string deleteReasonDesc;
        int blacklistedReason;

        public string KeyName1
        {
            get { return keyName1; }
            set { keyName1 = value; }
        }
        public string KeyName2
        {
            get { return keyName2; }
            set { keyName2 = value; }
        }
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
        public string UserName1
        {
            get { return userName1; }
            set { userName1 = value; }
        }
        public string UserName2
        {
            get { return userName2; }
            set { userName2 = value; }
        }
        public string KeygroupName1
        {
            get { return keygroupName1; }
            set { keygroupName1 = value; }
        }
        public string KeygroupName2
        {
            get { return keygroupName2; }
            set { keygroupName2 = value; }
        }
        public string DepartmentName1
        {
            get { return departmentName1; }
            set { departmentName1 = value; }
        }
        public string DepartmentName2
        {
            get { return departmentName2; }
            set { departmentName2 = value; }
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
        public string AcctNameLang1
        {
            get { return acctNameLang1; }
            set { acctNameLang1 = value; }
        }
        public string AcctNameLang2
        {
            get { return acctNameLang2; }
            set { acctNameLang2 = value; }
        }
        public string VendorName
        {
            get { return vendorName; }
            set { vendorName = value; }
        }
        public string CDate
        {
            get { return cDate; }
            set { cDate = value; }
        }
        public string KeyAction
        {
            get { return keyAction; }
            set { keyAction = value; }
        }
        public int DeletedReason
        {
            get { return deletedReason; }
            set { deletedReason = value; }
        }
        public string DeleteReasonDesc
        {
            get { return deleteReasonDesc; }
            set { deleteReasonDesc = value; }
        }
        public int BlacklistedReason
        {
            get { return blacklistedReason; }
            set { blacklistedReason = value; }
        }
    }
}

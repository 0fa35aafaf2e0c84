using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// The person a user key is issued to.
    /// </summary>
    [DataContract]
    public class KeyUser
    {
        int userID;
        int accountID;
        string sessionID;
        string fnameLang1;
        string fnameLang2;
        string lnameLang1;
        string lnameLang2;
        string positionLang1;
        string positionLang2;
        string empID;
        string employer;
        string vendorName;
        string userType;
        int departID;
        string deptName;
        string email;
        string telephone;
        string imei;
        byte[] photo;
        string mgrName;
        string mgrEmail;
        string mgrPhone;
        string password;
        string confirmPassword;
        int isActive;

        [DataMember]
        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }
        [DataMember]
        public int AccountID
        {
            get { return accountID; }
            set { accountID = value; }
        }
        [DataMember]
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }
        [DataMember]
        public string FnameLang1
        {
            get { return fnameLang1; }
            set { fnameLang1 = value; }
        }
        [DataMember]
        public string FnameLang2
        {
            get { return fnameLang2; }
            set { fnameLang2 = value; }
        }
        [DataMember]
        public string LnameLang1
        {
            get { return lnameLang1; }
            set { lnameLang1 = value; }
        }
        [DataMember]
        public string LnameLang2
        {
            get { return lnameLang2; }
            set { lnameLang2 = value; }
        }
        [DataMember]
        public string PositionLang1
        {
            get { return positionLang1; }
            set { positionLang1 = value; }
        }
        [DataMember]
        public string PositionLang2
        {
            get { return positionLang2; }
            set { positionLang2 = value; }
        }
        [DataMember]
        public string EmpID
        {
            get { return empID; }
            set { empID = value; }
        }
        [DataMember]
        public string Employer
        {
            get { return employer; }
            set { employer = value; }
        }
        [DataMember]
        public string VendorName
        {
            get { return vendorName; }
            set { vendorName = value; }
        }
        [DataMember]
        public string UserType
        {
            get { return userType; }
            set { userType = value; }
        }
        [DataMember]
        public int DepartID
        {
            get { return departID; }
            set { departID = value; }
        }
        [DataMember]
        public string DeptName
        {
            get { return deptName; }
            set { deptName = value; }
        }
        [DataMember]
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        [DataMember]
        public string Telephone
        {
            get { return telephone; }
            set { telephone = value; }
        }
        [DataMember]
        public string IMEI
        {
            get { return imei; }
            set { imei = value; }
        }
        [DataMember]
        public byte[] Photo
        {
            get { return photo; }
            set { photo = value; }
        }
        [DataMember]
        public string MgrName
        {
            get { return mgrName; }
            set { mgrName = value; }
        }
        [DataMember]
        public string MgrEmail
        {
            get { return mgrEmail; }
            set { mgrEmail = value; }
        }
        [DataMember]
        public string MgrPhone
        {
            get { return mgrPhone; }
            set { mgrPhone = value; }
        }
        [DataMember]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        [DataMember]
        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { confirmPassword = value; }
        }
        [DataMember]
        public int IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }
    }
}

using System;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A login account of the desktop program, with its department, account type and password state.
    /// </summary>
    public class Account
    {
        int id;
        int accountID;
        string sessionID;
        string login;
        string password;
        string confirmPassword;
        string fName;
        string lName;
        string fnameLang1;
        string fnameLang2;
        string lnameLang1;
        string lnameLang2;
        string jobTitleLang1;
        string jobTitleLang2;
        string email;
        byte[] picture;
        string language;
        DateTime lastLogin;
        int departmentID;
        string departName;
        string departNameLang1;
        string departNameLang2;
        int accountTypeID;
        string accountTypeName;
        int isLocked;
        int isExpired;
        DateTime expiredDate;
        int expiredDays;
        int daysLeftBeforeExpiredDate;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public int AccountID
        {
            get { return accountID; }
            set { accountID = value; }
        }
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }
        public string Login
        {
            get { return login; }
            set { login = value; }
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { confirmPassword = value; }
        }
        public string FName
        {
            get { return fName; }
            set { fName = value; }
        }
        public string LName
        {
            get { return lName; }
            set { lName = value; }
        }
        public string FnameLang1
        {
            get { return fnameLang1; }
            set { fnameLang1 = value; }
        }
        public string FnameLang2
        {
            get { return fnameLang2; }
            set { fnameLang2 = value; }
        }
        public string LnameLang1
        {
            get { return lnameLang1; }
            set { lnameLang1 = value; }
        }
        public string LnameLang2
        {
            get { return lnameLang2; }
            set { lnameLang2 = value; }
        }
        public string JobTitleLang1
        {
            get { return jobTitleLang1; }
            set { jobTitleLang1 = value; }
        }
        public string JobTitleLang2
        {
            get { return jobTitleLang2; }
            set { jobTitleLang2 = value; }
        }
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        public byte[] Picture
        {
            get { return picture; }
            set { picture = value; }
        }
        public string Language
        {
            get { return language; }
            set { language = value; }
        }
        public DateTime LastLogin
        {
            get { return lastLogin; }
            set { lastLogin = value; }
        }
        public int DepartmentID
        {
            get { return departmentID; }
            set { departmentID = value; }
        }
        public string DepartName
        {
            get { return departName; }
            set { departName = value; }
        }
        public string DepartNameLang1
        {
            get { return departNameLang1; }
            set { departNameLang1 = value; }
        }
        public string DepartNameLang2
        {
            get { return departNameLang2; }
            set { departNameLang2 = value; }
        }
        public int AccountTypeID
        {
            get { return accountTypeID; }
            set { accountTypeID = value; }
        }
        public string AccountTypeName
        {
            get { return accountTypeName; }
            set { accountTypeName = value; }
        }
        public int IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }
        public int IsExpired
        {
            get { return isExpired; }
            set { isExpired = value; }
        }
        public DateTime ExpiredDate
        {
            get { return expiredDate; }
            set { expiredDate = value; }
        }
        public int ExpiredDays
        {
            get { return expiredDays; }
            set { expiredDays = value; }
        }
        public int DaysLeftBeforeExpiredDate
        {
            get { return daysLeftBeforeExpiredDate; }
            set { daysLeftBeforeExpiredDate = value; }
        }
    }
}

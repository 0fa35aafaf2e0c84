namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row for a user key not used for a while.
    /// </summary>
    public class ListOfUnusedUserKeys
    {
        int keyId;
        string keySerialNumber;
        int keyUserID;
        string firstName;
        string lastName;
        string department;
        string vendorName;
        string email;
        string telephone;
        string managerName;
        string managerEmail;
        string managerPhone;
        string lastAccessTime;
        string unusedTime;
        int pastDays;
        bool isUnused;

        public int KeyId
        {
            get { return keyId; }
            set { keyId = value; }
        }
        public string KeySerialNumber
        {
            get { return keySerialNumber; }
            set { keySerialNumber = value; }
        }
        public int KeyUserID
        {
            get { return keyUserID; }
            set { keyUserID = value; }
        }
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }
        public string Department
        {
            get { return department; }
            set { department = value; }
        }
        public string VendorName
        {
            get { return vendorName; }
            set { vendorName = value; }
        }
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        public string Telephone
        {
            get { return telephone; }
            set { telephone = value; }
        }
        public string ManagerName
        {
            get { return managerName; }
            set { managerName = value; }
        }
        public string ManagerEmail
        {
            get { return managerEmail; }
            set { managerEmail = value; }
        }
        public string ManagerPhone
        {
            get { return managerPhone; }
            set { managerPhone = value; }
        }
        public string LastAccessTime
        {
            get { return lastAccessTime; }
            set { lastAccessTime = value; }
        }
        public string UnusedTime
        {
            get { return unusedTime; }
            set { unusedTime = value; }
        }
        public int PastDays
        {
            get { return pastDays; }
            set { pastDays = value; }
        }
        public bool IsUnused
        {
            get { return isUnused; }
            set { isUnused = value; }
        }
    }
}

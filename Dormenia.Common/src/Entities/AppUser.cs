namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A user of the mobile app bound to a phone (IMEI), with the key it carries.
    /// </summary>
    public class AppUser
    {
        short userId;
        string userName;
        short userStatus;
        string userIMEI;
        int isWatchable;
        string power;
        string keySerialNumber;
        string keyType;

        public short UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        public short UserStatus
        {
            get { return userStatus; }
            set { userStatus = value; }
        }
        public string UserIMEI
        {
            get { return userIMEI; }
            set { userIMEI = value; }
        }
        public int IsWatchable
        {
            get { return isWatchable; }
            set { isWatchable = value; }
        }
        public string Power
        {
            get { return power; }
            set { power = value; }
        }
        public string KeySerialNumber
        {
            get { return keySerialNumber; }
            set { keySerialNumber = value; }
        }
        public string KeyType
        {
            get { return keyType; }
            set { keyType = value; }
        }
    }
}

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row for a user key with a low battery.
    /// </summary>
    public class ListOfLowBatteryKey
    {
        string keySerialNumber;
        int keyBattery;
        string keyUserFirstName;
        string keyUserLastName;
        string department;
        string email;
        string telephone;

        public string KeySerialNumber
        {
            get { return keySerialNumber; }
            set { keySerialNumber = value; }
        }
        public int KeyBattery
        {
            get { return keyBattery; }
            set { keyBattery = value; }
        }
        public string KeyUserFirstName
        {
            get { return keyUserFirstName; }
            set { keyUserFirstName = value; }
        }
        public string KeyUserLastName
        {
            get { return keyUserLastName; }
            set { keyUserLastName = value; }
        }
        public string Department
        {
            get { return department; }
            set { department = value; }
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
    }
}

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A BLE lock of a site as the mobile app reads or writes it.
    /// </summary>
    public class BLELockGroup
    {
        string imei;
        int lockGroupID;
        string operation;
        int lockId;
        string assetTypeName;
        string pinCode;
        string latitude;
        string longitude;
        int mode;
        int ticketId;
        string power;
        int wayPointId;

        public string IMEI
        {
            get { return imei; }
            set { imei = value; }
        }
        public int LockGroupID
        {
            get { return lockGroupID; }
            set { lockGroupID = value; }
        }
        public string Operation
        {
            get { return operation; }
            set { operation = value; }
        }
        public int LockId
        {
            get { return lockId; }
            set { lockId = value; }
        }
        public string AssetTypeName
        {
            get { return assetTypeName; }
            set { assetTypeName = value; }
        }
        public string PinCode
        {
            get { return pinCode; }
            set { pinCode = value; }
        }
        public string Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }
        public string Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }
        public int Mode
        {
            get { return mode; }
            set { mode = value; }
        }
        public int TicketId
        {
            get { return ticketId; }
            set { ticketId = value; }
        }
        public string Power
        {
            get { return power; }
            set { power = value; }
        }
        public int WayPointId
        {
            get { return wayPointId; }
            set { wayPointId = value; }
        }
    }
}

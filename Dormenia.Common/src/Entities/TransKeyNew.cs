namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A transfer key waiting to be initialised, as the service hands it to the encoder.
    /// </summary>
    public class TransKeyNew
    {
        int transkeyrowid;
        byte[] systemName;
        byte[] systemCode;
        string systemIp;
        string systemPwd;

        public int Transkeyrowid
        {
            get { return transkeyrowid; }
            set { transkeyrowid = value; }
        }
        public byte[] SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }
        public byte[] SystemCode
        {
            get { return systemCode; }
            set { systemCode = value; }
        }
        public string SystemIp
        {
            get { return systemIp; }
            set { systemIp = value; }
        }
        public string SystemPwd
        {
            get { return systemPwd; }
            set { systemPwd = value; }
        }
    }
}

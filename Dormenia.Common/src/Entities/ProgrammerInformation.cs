using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// The encoder (programmer) the program is connected to. DeviceStatusLogID is the id of its
    /// open online record in the device status log.
    /// </summary>
    public class ProgrammerInformation
    {
        int programmerID;
        string programmerName;
        EnumDeviceType programmerType;
        string programmerVersion;
        int deviceStatusLogID;

        public int ProgrammerID
        {
            get { return programmerID; }
            set { programmerID = value; }
        }
        public string ProgrammerName
        {
            get { return programmerName; }
            set { programmerName = value; }
        }
        public EnumDeviceType ProgrammerType
        {
            get { return programmerType; }
            set { programmerType = value; }
        }
        public string ProgrammerVersion
        {
            get { return programmerVersion; }
            set { programmerVersion = value; }
        }
        public int DeviceStatusLogID
        {
            get { return deviceStatusLogID; }
            set { deviceStatusLogID = value; }
        }
    }
}

using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.BusinessHandlers.Managers;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The key and the user behind a phone number that asks for a code.
    /// </summary>
    public class RequesterInfo
    {
        public RequesterInfo()
        {
            KeyInfo = new RequesterKey();
            UserInfo = new RequesterUser();
        }

        public RequesterKey KeyInfo { get; set; }
        public RequesterUser UserInfo { get; set; }

        public class RequesterKey
        {
            public int ID { get; set; }
            public byte[] SystemID { get; set; }
            public byte[] SystemPwd { get; set; }
            public string FirmVersion { get; set; }
            public string Pin { get; set; }
            public int StatusId { get; set; }

            /// <summary>
            /// The key type follows from the firmware version.
            /// </summary>
            public EnumKeyType Type
            {
                get { return CgsCodeMgr.GetKeyTypeByFirmware(FirmVersion); }
            }
        }

        public class RequesterUser
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Phone { get; set; }
            public string Department { get; set; }
            public string UserType { get; set; }
        }
    }
}

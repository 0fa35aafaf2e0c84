using CyvaNex.BusinessHandlers.Enumerators;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The answer to registering a phone against a key.
    /// </summary>
    public class RegisterUserKeyResult
    {
        public EnumRegisterResult RegisterResult { get; set; }
        public string Description { get; set; }
        public int Rand2 { get; set; }
        public byte[] KeySysName { get; set; }
        public byte[] SystemPassword { get; set; }
        public bool IsCheckGPS { get; set; }
    }
}

using System;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The key system data the app loads. ReturnCode 1 is success.
    /// </summary>
    public class TelecomAppLoadSystemInfo
    {
        public int ReturnCode { get; set; }
        public bool IsSuccessful { get; set; }
        public string Description { get; set; }
        public byte[] KeySysName { get; set; }
        public byte[] KeySysCode { get; set; }
        public byte[] SystemPassword { get; set; }
        public DateTime ServerTime { get; set; }
        public int Rand2 { get; set; }
    }
}

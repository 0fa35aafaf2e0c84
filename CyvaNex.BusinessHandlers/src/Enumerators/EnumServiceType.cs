namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// 服务类型
    /// </summary>
    public enum EnumServiceType : byte
    {
        /// <summary>
        /// 软件管理服务
        /// </summary>
        SoftwareManagement = 0x01,

        /// <summary>
        /// SMS网关服务
        /// </summary>
        SMSGateway = 0x02,

        /// <summary>
        /// 手机端软件服务
        /// </summary>
        AndriodApp = 0x03,

        /// <summary>
        /// New service types take the next free byte value, 0x08.
        /// </summary>
        Invendis = 0x04,

        MoPro = 0x05,

        FootPrints = 0x06,

        Calnorio = 0x07
    }
}

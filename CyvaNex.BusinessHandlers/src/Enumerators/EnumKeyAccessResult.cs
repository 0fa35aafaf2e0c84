namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// Byte-sized result codes from 0 to 7. AccessGranted is 0, so a zeroed value reads as granted.
    /// </summary>
    public enum EnumKeyAccessResult : byte
    {
        /// <summary>
        /// 授权成功
        /// </summary>
        AccessGranted = 0x00,

        /// <summary>
        /// 没有权限访问
        /// </summary>
        AccessDenyWithoutRight = 0x01,

        /// <summary>
        /// 访问时间不正确
        /// </summary>
        AccessDenyWrongTime = 0x02,

        /// <summary>
        /// 访问系统不正确
        /// </summary>
        AccessDenyWrongSystem = 0x03,

        /// <summary>
        /// Key没有经过初始化
        /// </summary>
        AccessDenyKeyNotInitialized = 0x04,

        /// <summary>
        /// 拒绝黑名单(Key失效)
        /// </summary>
        AccessDenyBlacklisted = 0x05,

        /// <summary>
        /// 无效数据
        /// </summary>
        AccessDenyInvalidData = 0x06,

        /// <summary>
        /// 拔出
        /// </summary>
        KeyPulledOut = 0x7,
    }
}

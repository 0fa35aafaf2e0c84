namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// Values are not in declaration order: 7 is unused and _InvalidPinCode is 100, so do not
    /// assume the values are contiguous.
    /// </summary>
    public enum EnumCodeType : byte
    {
        /// <summary>
        /// 5分钟
        /// </summary>
        _5M = 1,

        /// <summary>
        /// 8小时
        /// </summary>
        _8H = 2,

        /// <summary>
        /// Unblocked
        /// </summary>
        _Unblocked = 3,

        /// <summary>
        /// 15分钟
        /// </summary>
        _15M = 4,

        /// <summary>
        /// 10分钟
        /// </summary>
        _10M = 5,

        /// <summary>
        /// 10小时
        /// </summary>
        _10H = 6,

        /// <summary>
        /// Invalid Pin
        /// </summary>
        _InvalidPinCode = 100,

        /// <summary>
        /// 12小时
        /// </summary>
        _12H = 8,

        /// <summary>
        /// 30-minute code type. It takes 9, following _12H = 8.
        /// </summary>
        _30M = 9,
    }
}

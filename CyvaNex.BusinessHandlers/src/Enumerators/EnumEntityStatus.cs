namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// Values start at 1, so a default (zero) value is not a valid status.
    /// </summary>
    public enum EnumEntityStatus
    {
        /// <summary>
        /// 初始状态,即插即用
        /// </summary>
        Init = 1,

        /// <summary>
        /// 激活状态
        /// </summary>
        Active = 2,

        /// <summary>
        /// 待生效
        /// </summary>
        Pending = 3,

        /// <summary>
        /// 失效
        /// </summary>
        Deactive = 4
    }
}

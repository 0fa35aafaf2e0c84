namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// Key status as the keys table stores it in statusId. 2 is an active key.
    /// </summary>
    public enum EnumKeyStatus
    {
        /// <summary>
        /// 激活状态
        /// </summary>
        Actived = 2
    }
}

namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// None is -1 so that it stays apart from the two real directions, 0 and 1.
    /// </summary>
    public enum EnumDirectionType
    {
        /// <summary>
        /// Northern
        /// </summary>
        Northern = 0,

        /// <summary>
        /// Southern
        /// </summary>
        Southern = 1,

        /// <summary>
        /// None
        /// </summary>
        None = -1
    }
}

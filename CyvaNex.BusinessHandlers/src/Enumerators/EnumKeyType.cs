namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// Key类型
    /// </summary>
    public enum EnumKeyType : byte
    {
        /// <summary>
        /// 只读key
        /// </summary>
        IKey = 0,

        /// <summary>
        /// 备案记录key
        /// </summary>
        TKey = 1,

        /// <summary>
        /// 可变权限key
        /// </summary>
        VarioKey = 2,

        /// <summary>
        ///  可变时间备案key
        /// </summary>
        VTKey = 3,

        /// <summary>
        ///键盘key
        /// </summary>
        KeyPadKey = 4,

        /// <summary>
        /// CGS Key 4
        /// </summary>
        CGSKey4 = 5,

        /// <summary>
        /// New CGS Key4
        /// </summary>
        NewCGSKey4 = 6,

        /// <summary>
        /// CGS Key 6
        /// </summary>
        CGSKey6 = 7,

        /// <summary>
        /// CGS Plus 6
        /// </summary>
        CGSPlus6 = 8,

        /// <summary>
        /// LCD CGS Key 4
        /// </summary>
        LcdCGSKey4 = 9,

        /// <summary>
        /// LCD CGS Key 6
        /// </summary>
        LcdCGSKey6 = 10

    }
}

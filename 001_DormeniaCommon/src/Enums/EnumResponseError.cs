namespace Dormenia.Common.Enums
{
    /// <summary>
    /// Stored as a byte; values are 0x01 and 0x64 (decimal 100), with no member for zero.
    /// </summary>
    public enum EnumResponseError:byte
    {
        NoEncoder = 0x01,
        UnKnownError = 0x64
    }
}

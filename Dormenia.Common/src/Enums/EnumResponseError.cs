namespace Dormenia.Common.Enums
{
    /// <summary>
    /// Stored as a byte; values are 0x00 (no error), 0x01 and 0x64 (decimal 100).
    /// </summary>
    public enum EnumResponseError:byte
    {
        Success = 0x00,
        NoEncoder = 0x01,
        UnKnownError = 0x64
    }
}

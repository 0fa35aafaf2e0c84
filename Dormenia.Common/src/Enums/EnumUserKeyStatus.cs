/*
 * User key states 1 to 5; the first four match EnumLockStatus numbering.
 */
namespace Dormenia.Common.Enums
{
    public enum EnumUserKeyStatus
    {
        Original = 1,
        Initialized = 2,
        Cancelled = 3,
        Failed = 4,
        AccessRightsFailed = 5
    }
}

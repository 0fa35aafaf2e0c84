/*
 * Lock states numbered from 1, so the default zero matches no member.
 */
namespace Dormenia.Common.Enums
{
    public enum EnumLockStatus
    {
        Original = 1,
        Initialized = 2,
        Cancelled = 3,
        Failed = 4
    }
}

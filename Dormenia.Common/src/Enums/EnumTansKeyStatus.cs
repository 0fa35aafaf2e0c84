/*
 * Status values numbered 1 to 4; zero, the default, matches no member.
 */
namespace Dormenia.Common.Enums
{
    public enum EnumTansKeyStatus
    {
        Original = 1,
        Activated = 2,
        Cancelled = 3,
        Failed = 4
    }
}

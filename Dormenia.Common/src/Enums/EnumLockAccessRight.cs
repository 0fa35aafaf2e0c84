/*
 * Byte-sized outcomes of a lock access check: AccessGranted is 0, and values 1 to 7 name the other
 * results, including invalid data.
 */
namespace Dormenia.Common.Enums
{
    public enum EnumLockAccessRight : byte
    {
                AccessGranted = 0,
                AccessDenyWithoutRight = 1,
                AccessDenyWithRightButWrongTime = 2,
                AccessDenyWrongSystem = 3,
                AccessDenyKeyNotInitialized = 4,
                AccessDenyBlackList = 5,
                InvalidData = 6,
                KeyIsPullOut=7,
    }
}

/*
 * Pending-work categories numbered 1 to 6; zero matches no member, so an unset value stays
 * distinguishable.
 */
namespace Dormenia.Common.Enums
{
    public enum EnumSystemStatus
    {
        PendingBlacklistLocks = 1,
        PendingDeletedLocks = 2,
        PendingDeletedKeys = 3,
        PendingRenewKeys = 4,
        PendingDeletedTransferKeys = 5,
        PendingEditedKeys = 6,
    }
}

/*
 * Numbers the main menu's choices from 0 to 9 in order, with NoMatch at -1 for input that matches
 * none of them.
 */
namespace Dormenia.Common
{
    public enum EnumMainMenuOption
    {
        NoMatch = -1,
        ManageDepartments = 0,
        ManageAccounts = 1,
        ManageTransferKeys = 2,
        ManageProgrammers = 3,
        ManageLockgroups = 4,
        ManageLocks = 5,
        ManageKeygroups = 6,
        ManageKeys = 7,
        ManageUsers = 8,
        ManagementOptions=9,
    }
}

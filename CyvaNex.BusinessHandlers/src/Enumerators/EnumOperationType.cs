/*
 * Defines three operation kinds, add, edit and delete, coded 0x00 to 0x02.
 */
namespace CyvaNex.BusinessHandlers.Enumerators
{
    public enum EnumOperationType
    {
        Add = 0x00,
        Edit = 0x01,
        Delete = 0x02
    }
}

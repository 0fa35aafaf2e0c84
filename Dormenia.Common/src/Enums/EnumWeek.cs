/*
 * Days numbered from 1 (Monday) to 7 (Sunday), unlike System.DayOfWeek, where Sunday is 0.
 */
namespace Dormenia.Common.Enums
{
    public enum EnumWeek
    {
        Monday=1,
        Tuesday=2,
        Wednesday =3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7,
    }
}

/*
 * Settings presets numbered from 0, so EveryDay is the default value.
 */
namespace Dormenia.Common.Enums
{
    public enum EnumSettingsType
    {
        EveryDay = 0,
        WeekDays = 1,
        WeekEnds = 2,
        Customize = 3
    }
}

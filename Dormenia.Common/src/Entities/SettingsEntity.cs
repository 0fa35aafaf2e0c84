/*
 * Holds a schedule setting: a setting type that defaults to EveryDay and a list of chosen weekdays
 * that starts empty.
 */
using System;
using System.Collections.Generic;

using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    public class SettingsEntity
    {
        public SettingsEntity()
        {
            settingType = EnumSettingsType.EveryDay;

            // The 7 is only an initial capacity. The list starts empty, and nothing here stops
            // duplicate days or more than seven entries.
            customDays = new List<DayOfWeek>(7);
        }

        EnumSettingsType settingType;
        public EnumSettingsType SettingType
        {
            get { return settingType; }
            set { settingType = value; }
        }

        List<DayOfWeek> customDays;
        public List<DayOfWeek> CustomDays
        {
            get { return customDays; }
            set { customDays = value; }
        }
    }
}

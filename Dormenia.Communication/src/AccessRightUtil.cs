/*
 * Builds the structure written to a user key from its access rights. GenerateUserKeyStructure and
 * GenerateKeyRenewAccessRights each create a UserKeyStructure and read the server's UTC time once.
 * They turn renewable rights into rights that end with the current cycle, then pass each right to
 * GenerateAccessRightStructure. That method files the right into the temporary, permanent or
 * weekly collection by schedule type, encodes its dates through ProtocolHelper and picks either
 * lock or lock group identifiers. Weekly rights also get per-day time slices from GetWeeklySlices
 * and GetDaySlices, with at most five slices per day.
 */
using System;
using System.Collections.Generic;
using Dormenia.Common.Entities;
using Dormenia.Communication.Protocol;
using Dormenia.Common;
using Dormenia.DataAccess;
using Dormenia.Common.Enums;

namespace Dormenia.Communication
{
    public class AccessRightUtil
    {
        #region Generate AccessRight Structures

        /// <summary>
        /// Adds one right to uKey under its ID, in the collection that matches its ScheduleType. A
        /// right whose schedule type is none of the three checked here adds nothing. StartDate and
        /// EndDate go through DateTime.Parse, so a date string it cannot parse throws before
        /// anything is added.
        /// </summary>
        public static void GenerateAccessRightStructure(ref UserKeyStructure uKey, AccessRight right)
        {
            if (right.ScheduleType == EnumScheduleType.Temporary)
            {
                var accessRightContent = new TemporaryAccessRightContentStructure();
                byte[] startTime = ProtocolHelper.GetDateTimeBytes(DateTime.Parse(right.StartDate));
                // An EndDate of "0" means no end and is written as four 0xFF bytes instead of an
                // encoded date.
                byte[] endTime = right.EndDate == "0" ? new byte[] { 0xFF, 0xFF, 0xFF, 0xFF } : ProtocolHelper.GetDateTimeBytes(DateTime.Parse(right.EndDate));
                // A positive LockID means the right targets a single lock, so the lock's system
                // name and code are used. Otherwise the lock group's name and code identify the
                // target.
                if (right.LockID > 0)
                {
                    accessRightContent.Initialize(right.LockSystemName, right.LockSystemCode, startTime, endTime, right.DST);
                }
                else
                {
                    accessRightContent.Initialize(right.LockGroupSystemName, right.LockGroupSystemCode, startTime, endTime, right.DST);
                }
                uKey.TemporaryRights.Add(right.ID, accessRightContent);
            }
            else if (right.ScheduleType == EnumScheduleType.Permanent)
            {
                var accessRightContent = new PermanentAccessRightContentStructure();
                if (right.LockID > 0)
                {
                    accessRightContent.Initialize(right.LockSystemName, right.LockSystemCode);
                }
                else
                {
                    accessRightContent.Initialize(right.LockGroupSystemName, right.LockGroupSystemCode);
                }
                // Permanent rights carry only the target identifiers, with no start time, end time
                // or DST value.
                uKey.PermanentRights.Add(right.ID, accessRightContent);
            }
            else if (right.ScheduleType == EnumScheduleType.Weekly)
            {
                var accessRightContent = new WeeklyAccessRightContentStructure();
                // The day byte is always 0xFF and the last Initialize argument is always 0x00 for
                // weekly rights built here.
                byte day = 0xFF;
                byte[] startTime = ProtocolHelper.GetDateTimeBytes(DateTime.Parse(right.StartDate));
                // Weekly rights with no end date get the "0" end date and are written with the
                // open-ended 0xFF end bytes. A set end date, including one set by
                // ConvertRenewableAccessRights, is kept.
                if (string.IsNullOrEmpty(right.EndDate)) right.EndDate = "0";
                byte[] endTime = right.EndDate == "0" ? new byte[] { 0xFF, 0xFF, 0xFF, 0xFF } : ProtocolHelper.GetDateTimeBytes(DateTime.Parse(right.EndDate));
                var daySlice = GetWeeklySlices(right);
                if (right.LockID > 0)
                {
                    accessRightContent.Initialize(right.LockSystemName, right.LockSystemCode, startTime, endTime, daySlice, day, 0x00);
                }
                else
                {
                    accessRightContent.Initialize(right.LockGroupSystemName, right.LockGroupSystemCode, startTime, endTime, daySlice, day, 0x00);
                }
                uKey.WeeklyRights.Add(right.ID, accessRightContent);
            }
        }

        /// <summary>
        /// Fills the seven day fields by precedence: Everyday, then Weekdays, then Weekends, then
        /// the individual day lists. Only the first group with any slots is used. For example, a
        /// right with both Weekdays and Saturday slots gets Monday to Friday only, and Saturday
        /// keeps its default. With null DailySlots, every day keeps the default of a new
        /// WeeklyDaySliceStructure.
        /// </summary>
        private static WeeklyDaySliceStructure GetWeeklySlices(AccessRight right)
        {
            var daySlice = new WeeklyDaySliceStructure();
            if (right.DailySlots != null)
            {
                if (right.DailySlots.Everyday.Count > 0)
                {
                    daySlice.SundaySlices = GetDaySlices(right, EnumDailySlotType.Everyday);
                    daySlice.MondaySlices = GetDaySlices(right, EnumDailySlotType.Everyday);
                    daySlice.TeusdaySlices = GetDaySlices(right, EnumDailySlotType.Everyday);
                    daySlice.WednesdaySlices = GetDaySlices(right, EnumDailySlotType.Everyday);
                    daySlice.ThursdaySlices = GetDaySlices(right, EnumDailySlotType.Everyday);
                    daySlice.FridaySlices = GetDaySlices(right, EnumDailySlotType.Everyday);
                    daySlice.SaturdaySlices = GetDaySlices(right, EnumDailySlotType.Everyday);
                }
                else if (right.DailySlots.Weekdays.Count > 0)
                {
                    // Sunday and Saturday are not assigned in this branch and keep their defaults.
                    daySlice.MondaySlices = GetDaySlices(right, EnumDailySlotType.Weekdays);
                    daySlice.TeusdaySlices = GetDaySlices(right, EnumDailySlotType.Weekdays);
                    daySlice.WednesdaySlices = GetDaySlices(right, EnumDailySlotType.Weekdays);
                    daySlice.ThursdaySlices = GetDaySlices(right, EnumDailySlotType.Weekdays);
                    daySlice.FridaySlices = GetDaySlices(right, EnumDailySlotType.Weekdays);
                }
                else if (right.DailySlots.Weekends.Count > 0)
                {
                    daySlice.SundaySlices = GetDaySlices(right, EnumDailySlotType.Weekends);
                    daySlice.SaturdaySlices = GetDaySlices(right, EnumDailySlotType.Weekends);
                }
                else
                {
                    // This branch runs when no grouped list has slots, and each day takes its own
                    // list.
                    daySlice.SundaySlices = GetDaySlices(right, EnumDailySlotType.Sunday);
                    daySlice.MondaySlices = GetDaySlices(right, EnumDailySlotType.Monday);
                    daySlice.TeusdaySlices = GetDaySlices(right, EnumDailySlotType.Tuesday);
                    daySlice.WednesdaySlices = GetDaySlices(right, EnumDailySlotType.Wednesday);
                    daySlice.ThursdaySlices = GetDaySlices(right, EnumDailySlotType.Thursday);
                    daySlice.FridaySlices = GetDaySlices(right, EnumDailySlotType.Friday);
                    daySlice.SaturdaySlices = GetDaySlices(right, EnumDailySlotType.Saturday);
                }
            }
            return daySlice;
        }
        /// <summary>
        /// Encodes up to five slots of the chosen list as start and end bytes through
        /// ProtocolHelper.GetTimeByte. Any slice with no matching slot gets 0 for both times, and
        /// slots after the fifth are dropped. For example, a list of two slots fills Slice1 and
        /// Slice2 and leaves Slice3 to Slice5 at 0.
        /// </summary>
        private static DaySliceStructure GetDaySlices(AccessRight right, EnumDailySlotType slotType)
        {
            var daySlices = new DaySliceStructure();
            // If slotType matches no case, slots stays this empty list, so every slice is 0.
            List<Slot> slots = new List<Slot>();
            switch (slotType)
            {
                case EnumDailySlotType.Monday:
                    slots = right.DailySlots.Monday;
                    break;
                case EnumDailySlotType.Tuesday:
                    slots = right.DailySlots.Tuesday;
                    break;
                case EnumDailySlotType.Wednesday:
                    slots = right.DailySlots.Wednesday;
                    break;
                case EnumDailySlotType.Thursday:
                    slots = right.DailySlots.Thursday;
                    break;
                case EnumDailySlotType.Friday:
                    slots = right.DailySlots.Friday;
                    break;
                case EnumDailySlotType.Saturday:
                    slots = right.DailySlots.Saturday;
                    break;
                case EnumDailySlotType.Sunday:
                    slots = right.DailySlots.Sunday;
                    break;
                case EnumDailySlotType.Everyday:
                    slots = right.DailySlots.Everyday;
                    break;
                case EnumDailySlotType.Weekdays:
                    slots = right.DailySlots.Weekdays;
                    break;
                case EnumDailySlotType.Weekends:
                    slots = right.DailySlots.Weekends;
                    break;
            }
            daySlices.Slice1.StartTime = (slots != null && slots.Count > 0) ? ProtocolHelper.GetTimeByte(slots[0].StartTime) : (byte)0;
            daySlices.Slice1.EndTime = (slots != null && slots.Count > 0) ? ProtocolHelper.GetTimeByte(slots[0].EndTime) : (byte)0;

            daySlices.Slice2.StartTime = (slots != null && slots.Count > 1) ? ProtocolHelper.GetTimeByte(slots[1].StartTime) : (byte)0;
            daySlices.Slice2.EndTime = (slots != null && slots.Count > 1) ? ProtocolHelper.GetTimeByte(slots[1].EndTime) : (byte)0;

            daySlices.Slice3.StartTime = (slots != null && slots.Count > 2) ? ProtocolHelper.GetTimeByte(slots[2].StartTime) : (byte)0;
            daySlices.Slice3.EndTime = (slots != null && slots.Count > 2) ? ProtocolHelper.GetTimeByte(slots[2].EndTime) : (byte)0;

            daySlices.Slice4.StartTime = (slots != null && slots.Count > 3) ? ProtocolHelper.GetTimeByte(slots[3].StartTime) : (byte)0;
            daySlices.Slice4.EndTime = (slots != null && slots.Count > 3) ? ProtocolHelper.GetTimeByte(slots[3].EndTime) : (byte)0;

            daySlices.Slice5.StartTime = (slots != null && slots.Count > 4) ? ProtocolHelper.GetTimeByte(slots[4].StartTime) : (byte)0;
            daySlices.Slice5.EndTime = (slots != null && slots.Count > 4) ? ProtocolHelper.GetTimeByte(slots[4].EndTime) : (byte)0;

            return daySlices;
        }

        #endregion

        #region GenerateUserKeyStructure

        /// <summary>
        /// Builds the full key content from key.AccessRightList in list order.
        /// </summary>
        public static UserKeyStructure GenerateUserKeyStructure(UserKey key, bool isNewKey)
        {
            UserKeyStructure uKey = new UserKeyStructure();
            // Init runs first, so that the key identifiers set afterwards are not reset.
            uKey.Init();
            var rights = key.AccessRightList;
            var keyStructure = new KeyStructure(key.SystemName, key.SystemCode);
            uKey.Key = keyStructure;
            CommandDBEnginee enginee = new CommandDBEnginee();
            // Reading the server time once gives every renewable right in this key the same
            // reference time for its cycle end.
            var serverNow = enginee.GetUTCDateInServer();
            foreach (var right in rights)
            {
                var convertedRight = right;
                // Expired renewable rights skip conversion and are written with their stored dates
                // and schedule type.
                if (right.Renewable && right.EntityStatus != EnumEntityStatus.Expired)
                {
                    ConvertRenewableAccessRights(ref convertedRight, isNewKey, serverNow);
                }
                GenerateAccessRightStructure(ref uKey, convertedRight);
            }
            return uKey;
        }

        /// <summary>
        /// Fixes a renewable right to its current cycle. EndDate becomes the cycle end that
        /// AccessRightHelper computes from serverNow, and Renewable is cleared. isNewKey is not
        /// read here.
        /// </summary>
        private static void ConvertRenewableAccessRights(ref AccessRight right, bool isNewKey, DateTime serverNow)
        {
            string currentCycleEndTime = AccessRightHelper.CalcCurrentCycleEndTime(right, serverNow);
            right.EndDate = currentCycleEndTime;

            //续期完后就不是续期
            right.Renewable = false;
            // A permanent right has no end time in its structure, so it becomes temporary to carry
            // the cycle end. Weekly rights stay weekly and keep the new end date.
            if (right.ScheduleType == EnumScheduleType.Permanent) right.ScheduleType = EnumScheduleType.Temporary;
        }

        #endregion

        #region GenerateKeyRenewAccessRights
        /// <summary>
        /// Builds a key structure for renewal from raw name and password bytes instead of a
        /// UserKey. Unlike GenerateUserKeyStructure, it converts every right it is given, whatever
        /// its Renewable flag or EntityStatus.
        /// </summary>
        public static UserKeyStructure GenerateKeyRenewAccessRights(byte[] keySysName, byte[] keySysCode, List<AccessRight> rights)
        {
            UserKeyStructure uKey = new UserKeyStructure();
            uKey.Init();
            uKey.Key.KeySysName = keySysName;
            uKey.Key.KeyPassword = keySysCode;
            CommandDBEnginee enginee = new CommandDBEnginee();
            var serverNow = enginee.GetUTCDateInServer();
            foreach (var right in rights)
            {
                var convertedRight = right;
                ConvertRenewableAccessRights(ref convertedRight, false, serverNow);
                GenerateAccessRightStructure(ref uKey, convertedRight);
            }
            return uKey;
        }
        #endregion
    }
}

using Dormenia.Common.Entities;
using System;
using Dormenia.Common.Enums;

namespace Dormenia.Common
{
    /// <summary>
    /// Works out when the current renewal cycle of an access right ends, so callers can show or
    /// enforce the next renewal point.
    /// </summary>
    public class AccessRightHelper
    {
        /// <summary>
        /// Returns the last day of the month holding dtDate, keeping the time of day; a month is
        /// added, then the new day-of-month is subtracted.
        /// </summary>
        private static DateTime getLastDayOfMonth(DateTime dtDate)
        {
            DateTime lastDay = dtDate;
            // set return value to the last day of the month
            // for any date passed in to the method

            // create a datetime variable set to the passed in date
            // fast forward to the end of the month, that is what makes it the
            // last day of the month

            // using the AddMonths(1) function you can add a month to the passed
            // in date, then remove the number of days that represents the current
            // day of the month
            // ie: passed in date is 1/15/2008
            // 1/15/2008 + 1 month = 2/15/2008 - 15 days = 1/31/2008, which is the last day
            // of January.

            lastDay = lastDay.AddMonths(1);
            // Subtracting the day from the shifted date lands on the final day of the original
            // month even when AddMonths has itself clamped, e.g. Jan 31 + 1 month = Feb 28, minus
            // 28 days = Jan 31.
            lastDay = lastDay.AddDays(-lastDay.Day);

            // return the value
            return lastDay;
        }

        /// <summary>
        /// Clamps a day of month into the month's length, so a renewal day of 31 lands on the 30th
        /// or the 28th/29th in shorter months.
        /// </summary>
        private static int validateDay(int year, int month, int day)
        {
            // The last day is found from the 1st so that the clamp does not depend on the incoming
            // day.
            DateTime dtLastDay = getLastDayOfMonth(new DateTime(year, month, 1));
            // A negative day, or one past the month's end, falls back to the last day; zero is
            // passed through unchanged, which DateTime rejects.
            if ((day < 0) || (day > dtLastDay.Day))
            {
                return dtLastDay.Day;
            }
            else
            {
                return day;
            }
        }

        /// <summary>
        /// CLient app need to get the server time before call this method
        /// </summary>
        /// <param name="accessRight"></param>
        /// <param name="serverNowTime"></param>
        /// <returns>end dateTime of the currend cycle.</returns>
        public static string CalcCurrentCycleEndTime(AccessRight accessRight, DateTime? serverNowTime = null)
        {
            DateTime now, dtCurCycleEndTime;
            // StartDate and EndDate are strings, and Parse follows the current culture; an EndDate
            // of "0" means the right has no end date.
            DateTime startDate = DateTime.Parse(accessRight.StartDate);
            DateTime? endDate = null;
            if (accessRight.EndDate != "0")
            {
                endDate = DateTime.Parse(accessRight.EndDate);
            }
            // The server time is preferred so that every client computes the same boundary
            // whatever its own clock says.
            if (serverNowTime.HasValue)
            {
                now = serverNowTime.Value;
                dtCurCycleEndTime = serverNowTime.Value;
            }
            else
            {
                now = DateTime.Now;
                dtCurCycleEndTime = DateTime.Now;
            }
            int nowValue = dtCurCycleEndTime.Hour * 60 + dtCurCycleEndTime.Minute;
            // RenewTime is expected as "HH:mm"; every cycle end is stamped with this hour and
            // minute, and a missing colon makes the indexing throw.
            var renewTimeValue = accessRight.RenewableSchedule.RenewTime.Split(':');
            int schedTimeValue = int.Parse(renewTimeValue[0]) * 60 + int.Parse(renewTimeValue[1]);

            int hour = int.Parse(renewTimeValue[0]);
            int min = int.Parse(renewTimeValue[1]);

            int cycleCount;

            TimeSpan t = dtCurCycleEndTime - startDate;
            if (accessRight.Renewable)
            {
                DateTime tmpCycleEndDate;
                switch (accessRight.RenewableSchedule.RenewableType)
                {
                    case EnumRenewableType.Daily:

                        if (dtCurCycleEndTime < startDate)
                        {
                            dtCurCycleEndTime = startDate.AddDays(accessRight.RenewableSchedule.NumberInterval);
                            dtCurCycleEndTime = new DateTime(dtCurCycleEndTime.Year, dtCurCycleEndTime.Month, dtCurCycleEndTime.Day, hour, min, 0);
                        }
                        else
                        {
                            // Jumps to roughly the right cycle before the loop; e.g. with a 3-day
                            // interval and 10 days elapsed, cycleCount = 3 and the guess is start
                            // + 9 days.
                            cycleCount = t.Days / accessRight.RenewableSchedule.NumberInterval;
                            // A count of zero would make the end equal the start date, so at least
                            // one full interval is always added.
                            if (cycleCount == 0)
                                cycleCount++;

                            dtCurCycleEndTime = startDate.AddDays(accessRight.RenewableSchedule.NumberInterval * cycleCount);
                            dtCurCycleEndTime = new DateTime(dtCurCycleEndTime.Year, dtCurCycleEndTime.Month, dtCurCycleEndTime.Day, hour, min, 0);

                            // Steps forward by whole intervals until the end lies strictly after
                            // now, so an end that equals now rolls on to the next cycle.
                            for (; dtCurCycleEndTime <= now; dtCurCycleEndTime = dtCurCycleEndTime.AddDays(accessRight.RenewableSchedule.NumberInterval))
                            {
                                //do nothing
                            }
                        }

                        break;
                    case EnumRenewableType.Weekly:

                        // Sunday is remapped from 0 to 7, making DayNumber 1..7 run
                        // Monday..Sunday.
                        int dw = (int)startDate.DayOfWeek == 0 ? 7 : (int)startDate.DayOfWeek;
                        // When the renewal weekday comes later in the week, the anchor moves
                        // forward to it; otherwise it moves back to that weekday of the start
                        // week.
                        if ((int)startDate.DayOfWeek < accessRight.RenewableSchedule.DayNumber)
                        {
                            tmpCycleEndDate = startDate.AddDays(accessRight.RenewableSchedule.DayNumber - dw);
                            tmpCycleEndDate = new DateTime(tmpCycleEndDate.Year, tmpCycleEndDate.Month, tmpCycleEndDate.Day, hour, min, 0);
                        }
                        else
                        {
                            tmpCycleEndDate = startDate.AddDays(-dw + accessRight.RenewableSchedule.DayNumber);
                            tmpCycleEndDate = new DateTime(tmpCycleEndDate.Year, tmpCycleEndDate.Month, tmpCycleEndDate.Day, hour, min, 0);
                        }

                        // Counts the whole multi-week periods between the weekly anchor and now,
                        // e.g. 20 days with a 2-week interval gives 20 / 14 = 1.
                        cycleCount = (dtCurCycleEndTime - tmpCycleEndDate).Days / (accessRight.RenewableSchedule.NumberInterval * 7);
                        if (cycleCount == 0)
                            cycleCount++;

                        if (dtCurCycleEndTime < startDate)
                        {
                            dtCurCycleEndTime = tmpCycleEndDate.AddDays(accessRight.RenewableSchedule.NumberInterval * 7);
                        }
                        else
                        {
                            dtCurCycleEndTime = tmpCycleEndDate.AddDays(accessRight.RenewableSchedule.NumberInterval * 7 * cycleCount);
                            for (; dtCurCycleEndTime <= now; dtCurCycleEndTime = dtCurCycleEndTime.AddDays(accessRight.RenewableSchedule.NumberInterval * 7))
                            {
                            }
                        }
                        break;
                    case EnumRenewableType.Monthly:
                        // Counts calendar months between start and now, ignoring the day; e.g.
                        // March to July gives 4 months, and with an interval of 3 that is 1 cycle.
                        int m = (dtCurCycleEndTime.Year * 12 + dtCurCycleEndTime.Month) - (startDate.Year * 12 + startDate.Month);
                        cycleCount = m / accessRight.RenewableSchedule.NumberInterval;
                        if (cycleCount == 0)
                            cycleCount++;

                        if (dtCurCycleEndTime < startDate)
                        {
                            dtCurCycleEndTime = startDate.AddMonths(accessRight.RenewableSchedule.NumberInterval);
                            dtCurCycleEndTime = new DateTime(dtCurCycleEndTime.Year, dtCurCycleEndTime.Month,
                                validateDay(dtCurCycleEndTime.Year, dtCurCycleEndTime.Month, accessRight.RenewableSchedule.DayNumber), hour, min, 0);
                        }
                        else
                        {
                            // The day is reset with validateDay after each AddMonths, so a renewal
                            // on the 31st comes back to the 31st in longer months instead of
                            // staying clamped.
                            dtCurCycleEndTime = startDate.AddMonths(accessRight.RenewableSchedule.NumberInterval * cycleCount);
                            dtCurCycleEndTime = new DateTime(dtCurCycleEndTime.Year, dtCurCycleEndTime.Month,
                                validateDay(dtCurCycleEndTime.Year, dtCurCycleEndTime.Month, accessRight.RenewableSchedule.DayNumber), hour, min, 0);

                            while (dtCurCycleEndTime <= now)
                            {
                                dtCurCycleEndTime = dtCurCycleEndTime.AddMonths(accessRight.RenewableSchedule.NumberInterval);
                                dtCurCycleEndTime = new DateTime(dtCurCycleEndTime.Year, dtCurCycleEndTime.Month,
                                    validateDay(dtCurCycleEndTime.Year, dtCurCycleEndTime.Month, accessRight.RenewableSchedule.DayNumber), hour, min, 0);
                            }
                        }

                        break;
                    default:
                        // Any RenewableType other than Daily, Weekly or Monthly is treated as
                        // corrupt data.
                        throw new Exception("Data error, Invalid RenewableType ..");
                }

                // if there is no access right end date, or it is later than the cycle end date, the cycle end date is returned.
                // if access right end date is lower or equal than next cycle end date, access end date becomes cycle end date automatically.
                return ((!endDate.HasValue || endDate > dtCurCycleEndTime) ? dtCurCycleEndTime : endDate.Value).ToString("yyyy-MM-dd HH:mm");
            }
            else
            {
                // A non-renewable right returns EndDate as it is stored, which may be "0" and is
                // not reformatted.
                return accessRight.EndDate; // if no renewable, Cycle end time becoms Access right end time.
            }
        }
    }
}

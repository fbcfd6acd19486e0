using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AdminStudio.Utilities.Helpers
{
    public class ScheduleHelper
    {
        /// <summary>
        /// gets the next date time of the corresponding weeks list
        /// </summary>
        public static DateTime GetNextWeekDate(DateTime startTime, DateTime nextDate, List<DayOfWeek> weeksList)
        {
            // Steps forward one day at a time until the day is in the list and not in the past. An
            // empty list never matches, so it is rejected.
            if (weeksList.Count == 0)
            {
                throw new ArgumentException("At least one weekday is required.", "weeksList");
            }
            if (!(weeksList.Contains(nextDate.DayOfWeek) && ((nextDate - DateTime.Now).TotalMilliseconds >= 0)))
            {
                return GetNextWeekDate(startTime, nextDate.AddDays(1), weeksList);
            }
            return nextDate;
        }

        /// <summary>
        /// Gives the next run on the day of month from onDateTime, at startTime's time of day. The
        /// day is capped at the month's length, so day 31 runs on 30 April or on 28 or 29 February.
        /// </summary>
        public static DateTime GetNextMothDate(DateTime startTime, DateTime onDateTime)
        {
            // This equals DateTime.DaysInMonth itself, because it is the day of the month's last
            // date.
            var daysInMonth = new DateTime(startTime.Year, startTime.Month, DateTime.DaysInMonth(startTime.Year, startTime.Month)).Day;

            startTime = new DateTime(startTime.Year, startTime.Month, onDateTime.Day > daysInMonth ? daysInMonth : onDateTime.Day, startTime.Hour, startTime.Minute, startTime.Second);

            // When the date is already past, moves to the first of the next month and tries again,
            // so the cap is worked out again for that month's length.
            return startTime < DateTime.Now ? GetNextMothDate(new DateTime(startTime.Year, startTime.Month, 1, startTime.Hour, startTime.Minute, startTime.Second).AddMonths(1), onDateTime) : startTime;
        }

        /// <summary>
        /// gets the next time in milliseconds based on given interval
        /// </summary>
        public static double GetNextDailyInterval(DateTime startDate, int recur)
        {
            var currentDate = DateTime.Now;
            // Moves the start forward by whole multiples of recur days until it is not in the past,
            // keeping the start's time of day; a start date in the future is used as it is.
            var totalDays = (currentDate - startDate).TotalDays;
            var interDays = totalDays > 0 ? Math.Ceiling(totalDays / recur) * recur : 0;

            return (startDate.AddDays(interDays) - currentDate).TotalMilliseconds;
        }

        /// <summary>
        /// gets the date given occurance of the month and its weekdayname
        /// </summary>
        public static DateTime GetDateFromWeekday(DateTime startDate, int occurance, DayOfWeek dayName)
        {
            var date = DateTime.Now;
            DateTime firstDay;
            int totalDays;
            if (startDate < date)
            {
                firstDay = new DateTime(date.Year, date.Month, 1);
                totalDays = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month)).Day;
            }
            else
            {
                firstDay = new DateTime(startDate.Year, startDate.Month, 1);
                totalDays = new DateTime(startDate.Year, startDate.Month, DateTime.DaysInMonth(startDate.Year, startDate.Month)).Day;
            }
            // Days from the 1st to the first such weekday, from 0 to 6. Example: the 1st on a
            // Wednesday (3) with dayName Monday (1) gives -2 + 7 = 5, so the first Monday is the
            // 6th.
            var offset = (int)dayName - (int)firstDay.DayOfWeek;
            if (offset < 0)
            {
                offset += 7;
            }
            var occuranceDate = offset + 1 + (7 * (occurance - 1));
            // When the month has no nth such weekday, for example a fifth Monday, it falls back to
            // occurrence n-1, which is the last one.
            if (occuranceDate > totalDays)
            {
                return GetDateFromWeekday(startDate, occurance - 1, dayName);
            }

            var result = startDate < date ? new DateTime(date.Year, date.Month, occuranceDate, startDate.Hour, startDate.Minute, startDate.Second) : new DateTime(startDate.Year, startDate.Month, occuranceDate, startDate.Hour, startDate.Minute, startDate.Second);
            // When the result is already past, moves to the next month and keeps the same
            // occurrence.
            return result < date ? GetDateFromWeekday(new DateTime(date.Year, date.Month, 1, startDate.Hour, startDate.Minute, startDate.Second).AddMonths(1), occurance, dayName) : result;
        }
    }
}

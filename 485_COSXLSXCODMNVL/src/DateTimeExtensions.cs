/*
 * Date helpers that test whether a time falls in an inclusive range and whether a date is its
 * month's last day.
 */
using System;

namespace COSXLSX.CODMNVL
{
    public static class DateTimeExtensions
    {
        public static bool IsInPeriod(this DateTime time, DateTime timeStart, DateTime timeEnd)
            =>  time >= timeStart && time <= timeEnd;

        public static bool IsLastDayOfMonth(this DateTime date) 
        {
            // For example, Jan 31 becomes Feb 1, so the months differ; on DateTime.MaxValue,
            // AddDays throws ArgumentOutOfRangeException.
            var testDate = date.AddDays(1);
            return date.Month != testDate.Month;
        }
    }
}

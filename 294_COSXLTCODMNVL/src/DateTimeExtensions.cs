/*
 * DateTime extensions that test inclusive range membership and whether a date ends its month.
 */
using System;

namespace COSXLT.CODMNVL
{
    public static class DateTimeExtensions
    {
        // check if datetime contains in a period 
        public static bool IsInPeriod(this DateTime time, DateTime timeStart, DateTime timeEnd)
        {
            return time >= timeStart && time <= timeEnd;
        }

        public static bool IsLastDayOfMonth(this DateTime date)
        {
            // For example, Jan 31 plus one day gives Feb 1, a different month.
            return date.Month != date.AddDays(1).Month;
        }
    }
}

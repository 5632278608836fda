/*
 * Maps dates onto a fiscal calendar whose first day comes from the system variable read by
 * StartDate, which in turn goes through the lazily created SysObj. Period numbers count months
 * from the fiscal start month, so StartOfPeriod and EndOfPeriod turn a year and period into dates,
 * and GetYearOfDate and GetPeriodOfDate do the reverse.
 */
using System;
using SysLib;
using System.Diagnostics;

namespace LorlaNor
{
    public class NgayTC
    {
        private static SysObject _sysObj = null;

        public static SysObject SysObj
        {
            get
            {
                // Created on first access and reused after that.
                if (_sysObj == null) RemotingClient.InitClientRemoteObject(ref _sysObj);
                return _sysObj;
            }
        }
        
        private static DateTime _ngay_ct0;
        public static DateTime StartDate 
        {
            get 
            {
                try 
                {                    
                    // Re-read on every access; if the read or cast fails, the last value read is
                    // returned, or DateTime.MinValue if none was ever read.
                    _ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_DN");
                    Debug.WriteLine(_ngay_ct0, "M_NGAY_DN");
                }
                catch (Exception)
                {                    
                }
                return _ngay_ct0;
            }       
        }

        public static DateTime StartOfPeriod(int year, int period)
        {
            DateTime date = StartDate;
            // With an April 1 start, year 2024 and period 1 give January 1, 2024 plus three
            // months, which is April 1, 2024.
            if (date.Month > 1)
                return new DateTime(year, period, date.Day).AddMonths(date.Month - 1);
            else
                return new DateTime(year, period, date.Day);
        }

        public static DateTime EndOfPeriod(int year, int period)
        {
            DateTime date = StartDate;
            // Same April 1 start, period 1: January 1 plus four months is May 1, minus one day is
            // April 30.
            if (date.Month > 1)
                return new DateTime(year, period, date.Day).AddMonths(date.Month).AddDays(-1);
            else
            {
                date = new DateTime(year, period, date.Day).AddMonths(1);
                return date.AddDays(-1);
            }
        }

        public static DateTime GetStartDate(DateTime date)
        {
            // Month-day strings compare in calendar order: with an April 1 start, 2024-02-15 gives
            // "0215" < "0401", so its fiscal year began on 2023-04-01.
            if (date.ToString("MMdd").CompareTo(StartDate.ToString("MMdd")) < 0) return new DateTime(date.Year - 1, StartDate.Month, StartDate.Day);
            return new DateTime(date.Year, StartDate.Month, StartDate.Day);
        }

        public static int GetYearOfDate(DateTime date)
        {
            DateTime startdate = GetStartDate(date);
            // A date before the start day still belongs to the previous period, so it is shifted
            // back one extra month. With an April 15 start, 2024-04-10 becomes 2023-12-10, giving
            // year 2023 and period 12.
            if (date.Day < startdate.Day) return date.AddMonths(-startdate.Month).Year;
            return date.AddMonths(-startdate.Month + 1).Year;
        }

        public static int GetPeriodOfDate(DateTime date)
        {
            DateTime startdate = GetStartDate(date);
            if (date.Day < startdate.Day) return date.AddMonths(-startdate.Month).Month;
            return date.AddMonths(-startdate.Month + 1).Month;
        }

    }
}

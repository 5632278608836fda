using System;
using LorlaNor.SM.FormBrowseDynamic;
using SysLib;
using SmErrorLib;
using JalroTra;


namespace LorlaNor
{
    public class NgayTC
    {
        private static DateTime _ngay_ct0;
        private static SysObject _sysObj = null;
        public static SysObject SysObj
        {
            get
            {
                // The remote system object is created on first use and shared by every caller
                // afterwards.
                if (_sysObj == null)
                {
                    RemotingClient.InitClientRemoteObject(ref _sysObj);
                }

                return _sysObj;
            }
        }

        public static DateTime StartDate
        {
            get
            {
                try
                {
                    // If M_NGAY_DN cannot be read, the last value read is returned; before any
                    // successful read this is DateTime.MinValue.
                    _ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_DN");
                }
                catch (Exception)
                {
                }

                return _ngay_ct0;
            }
        }

        /// <summary>
        /// Trả về ngày bắt đầu của kỳ kế toán
        /// </summary>
        /// <param name="year">Năm kế toán, vd: 2017</param>
        /// <param name="period">Kỳ kế toán, vd: 5</param>
        /// <returns></returns>
        public static DateTime StartOfPeriod(int year, int period)
        {
            // period must be 1 to 12 and the start day must exist in that month, or the DateTime
            // constructor throws.
            DateTime _startDate = StartDate;
            if (_startDate.Month > 1)
            {
                // With a start date of 1 April, year 2017 and period 5 give 1 May 2017 plus 3
                // months, which is 1 August 2017.
                return new DateTime(year, period, StartDate.Day).AddMonths(StartDate.Month - 1);
            }
            else
            {
                return new DateTime(year, period, StartDate.Day);
            }
        }

        /// <summary>
        /// Trả về ngày kết thúc của kỳ kế toán
        /// </summary>
        /// <param name="year">Năm kế toán, vd: 2017</param>
        /// <param name="period">Kỳ kế toán, vd: 5</param>
        /// <returns></returns>
        public static DateTime EndOfPeriod(int year, int period)
        {
            DateTime _startDate = StartDate;
            if (_startDate.Month > 1)
            {
                // With a start date of 1 April, year 2017 and period 5 give 1 May 2017 plus 4
                // months minus one day, which is 31 August 2017.
                return new DateTime(year, period, StartDate.Day).AddMonths(StartDate.Month).AddDays(-1);
            }
            else
            {
                return new DateTime(year, period, StartDate.Day).AddMonths(1).AddDays(-1);
            }
        }

        /// <summary>
        /// Lấy ngày đầu kỳ chứa nó
        /// </summary>
        /// <param name="date">ley ngày bất kỳ</param>
        /// <returns></returns>
        public static DateTime GetStartDate(DateTime date)
        {
            // "MMdd" strings sort in month-then-day order; with a start of 1 April, 15 March 2017
            // returns 1 April 2016.
            if (date.ToString("MMdd").CompareTo(StartDate.ToString("MMdd")) >= 0)
            {
                return new DateTime(date.Year, StartDate.Month, StartDate.Day);
            }
            else
            {
                return new DateTime(date.Year - 1, StartDate.Month, StartDate.Day);
            }
        }

        /// <summary>
        /// Trả về số năm của ngày bất kì
        /// </summary>
        /// <param name="date">ngày bất kỳ</param>
        /// <returns></returns>
        public static int GetYearOfDate(DateTime date)
        {
            DateTime dt = GetStartDate(date);
            if (date.Day >= dt.Day)
            {
                // With a start of 1 April, 15 March 2017 goes back 3 months to December 2016,
                // giving 2016.
                return date.AddMonths(-dt.Month + 1).Year;
            }
            else
            {
                return date.AddMonths(-dt.Month).Year;
            }
        }

        public static int GetPeriodOfDate(DateTime date)
        {
            DateTime dt = GetStartDate(date);
            if (date.Day >= dt.Day)
            {
                // With a start of 1 April, 10 June 2017 goes back 3 months to March, giving 3.
                return date.AddMonths(-dt.Month + 1).Month;
            }
            else
            {
                return date.AddMonths(-dt.Month).Month;
            }
        }
    }
}

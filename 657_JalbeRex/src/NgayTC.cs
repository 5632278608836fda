using System;
using System.Diagnostics;

namespace JalbeRex {
    public class NgayTC {
        static SysLib.SysObject _sysObj = null;
        static DateTime _ngay_ct0;
        public static SysLib.SysObject SysObj {
            get {
                if (_sysObj == null)
                    SysLib.RemotingClient.InitClientRemoteObject(ref _sysObj);
                return _sysObj;
            }
        }

        public static DateTime StartDate {
            get {
                try {
                    _ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_DN");
                    #if(DEBUG)
                        Debug.WriteLine(_ngay_ct0, "M_NGAY_DN");
                    #endif
                }
                catch (Exception) { }
                return _ngay_ct0;
            }
        }

        public static DateTime StartOfPeriod(int year, int period) {
            if (StartDate.Month > 1)
                return new DateTime(year, period, StartDate.Day).AddMonths(StartDate.Month - 1);
            else
                return new DateTime(year, period, StartDate.Day);
        }
        public static DateTime EndOfPeriod(int year, int period) {
            if (StartDate.Month > 1)
                return new DateTime(year, period, StartDate.Day).AddMonths(StartDate.Month).AddDays(-1);
            else
                return new DateTime(year, period, StartDate.Day).AddMonths(1).AddDays(-1);
        }
        public static DateTime GetStartDate(DateTime date) {
            if (date.ToString("MMdd").CompareTo(StartDate.ToString("MMdd")) < 0)
                return new DateTime(date.Year - 1, StartDate.Month, StartDate.Day);
            else
                return new DateTime(date.Year, StartDate.Month, StartDate.Day);
        }

        public static int GetYearOfDate(DateTime date) {
            DateTime tmp = GetStartDate(date);
            if (date.Day < tmp.Day)
                return date.AddMonths(-tmp.Month).Year;
            else
                return date.AddMonths(-tmp.Month + 1).Year;
        }

        public static int GetPeriodOfDate(DateTime date) {
            DateTime tmp = GetStartDate(date);
            if (date.Day < tmp.Day)
                return date.AddMonths(-tmp.Month).Month;
            else
                return date.AddMonths(-tmp.Month + 1).Month;
        }
    }
}

/*
 * Holds shared static report settings: the unit code read at startup and a report date that
 * defaults to today.
 */
using System;
using DalnoLio;

namespace FenveDor
{
    public class DkLoc
    {
        public static string M_Ma_dvcs = DalnoLio.StartupBase.SysObj.M_ma_dvcs.Trim();
        static DateTime _ngay_bc = DateTime.Today;
        public static DateTime Ngay_bc
        {
            get { return _ngay_bc; }
            set { _ngay_bc = value; }
        }
    }
}

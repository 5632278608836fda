/*
 * Holds the change-log filter: date and voucher number ranges, voucher code, unit, editing user
 * and the user-filter flag. FrmLoc fills it in, and the constructor seeds the dates and unit from
 * system settings.
 */
using System;
using DalnoLio;

namespace SmEditVcLog
{
    class DkLoc
    {
        public DateTime Ngay_ct1 { get; set; }

        public DateTime Ngay_ct2 { get; set; }

        public string So_ct1 { get; set; }

        public string So_ct2 { get; set; }

        public string Ma_ct { get; set; }

        public string Ma_dvcs { get; set; }

        public string Loc_theo_Nsd { get; set; }

        public string Nsd { get; set; }

        public DkLoc()
        {
            Ngay_ct1 = Sys.Data.ToDate(Sys.Var["M_Ngay_ct1"]);

            Ngay_ct2 = Sys.Data.ToDate(Sys.Var["M_Ngay_ct2"]);

            Ma_dvcs = StartupBase.SysObj.M_ma_dvcs.Trim();
        }
    }
}

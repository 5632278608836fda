/*
 * Resolves, for each supported voucher code, the name of the stored procedure used to post that
 * voucher. Every property searches the voucher table held in dmct for the row whose ma_ct matches
 * its code and returns that row's proc_post value. If no row matches, or the value is blank, the
 * property returns a fixed bracketed name instead. Nothing is cached, so each read searches the
 * table again.
 */
using System;
using System.Linq;
using JalroTra;
using System.Data;

namespace Pelmetro
{
    /// <summary>
    /// 200217  Added HDA, PXD, PXE, PNF.
    ///         Added HDX, PND, PXF.
    ///
    /// 150621  This is a data class object.
    ///         Store all StoredProcedure that identify by voucher code.
    /// </summary>
    public class PostStore
    {
        /// <summary>
        /// Voucher table that all the properties search. It is read on every property access, so it
        /// must be set before any getter runs.
        /// </summary>
        private DataTable dmct;

        public PostStore()
        {
            // Taken once from the shared system object when the instance is built. If this is
            // null, every getter throws when it calls Select.
            dmct = StartupBase.SysObj.DmctInfo;
        }

        public string HDA
        {
            get
            {
                string defAccountIncome = string.Empty;
                // The ma_ct value is trimmed and compared case-sensitively. If several rows match,
                // only the first one is used; for example, a row with ma_ct "HDA  " matches.
                var res = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("HDA"))
                    .FirstOrDefault();
                // A DBNull proc_post becomes an empty string through ToString, so it takes the
                // fallback below, as a missing row does.
                if (res != null) defAccountIncome = res["proc_post"].ToString().Trim();
                // Whitespace-only values are trimmed to empty above, so they also fall back here.
                if (string.IsNullOrEmpty(defAccountIncome))
                    defAccountIncome = "[SOCTHDA-Post]";
                return defAccountIncome;
            }
        }
        public string PXD
        {
            get
            {
                string defAccountIncome = string.Empty;
                // Same lookup as HDA, keyed on PXD.
                var res = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXD"))
                    .FirstOrDefault();
                if (res != null) defAccountIncome = res["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(defAccountIncome))
                    defAccountIncome = "[INCTPXD-Post]";
                return defAccountIncome;
            }
        }
        public string PXE
        {
            get
            {
                string defAccountIncome = string.Empty;
                // Same lookup, keyed on PXE.
                var res = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXE"))
                    .FirstOrDefault();
                if (res != null) defAccountIncome = res["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(defAccountIncome))
                    defAccountIncome = "[INCTPXE-Post]";
                return defAccountIncome;
            }
        }
        public string PNF
        {
            get
            {
                string defAccountIncome = string.Empty;
                // Same lookup, keyed on PNF.
                var res = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PNF"))
                    .FirstOrDefault();
                if (res != null) defAccountIncome = res["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(defAccountIncome))
                    defAccountIncome = "[SOCTPNF-Post]";
                return defAccountIncome;
            }
        }
        public string HDX
        {
            get
            {
                string defAccountIncome = string.Empty;
                // Same lookup, keyed on HDX; its fallback name is the one set on the next lines.
                var res = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("HDX"))
                    .FirstOrDefault();
                if (res != null) defAccountIncome = res["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(defAccountIncome))
                    defAccountIncome = "[SOCTHDB-Post]";
                return defAccountIncome;
            }
        }
        public string PND
        {
            get
            {
                string defAccountIncome = string.Empty;
                // Same lookup, keyed on PND.
                var res = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PND"))
                    .FirstOrDefault();
                if (res != null) defAccountIncome = res["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(defAccountIncome))
                    defAccountIncome = "[INCTPND-Post]";
                return defAccountIncome;
            }
        }
        public string PXF
        {
            get
            {
                string defAccountIncome = string.Empty;
                // Same lookup, keyed on PXF.
                var res = dmct.Select().Where(x => x["ma_ct"].ToString().Trim().Equals("PXF"))
                    .FirstOrDefault();
                if (res != null) defAccountIncome = res["proc_post"].ToString().Trim();
                if (string.IsNullOrEmpty(defAccountIncome))
                    defAccountIncome = "[POCTPXF-Post]";
                return defAccountIncome;
            }
        }
    }
}

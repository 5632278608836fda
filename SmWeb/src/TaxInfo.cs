using System;
using System.Data;
using System.Linq;

namespace SmWeb.Tracuu
{
    /// <summary>
    /// The registration details of a tax code, as the tax-authority lookup returns them: rows of
    /// key ("ten_dorsarel_ty", "dia_chi", "tinh_trang", "status", ...) and value. When the lookup
    /// fails (no service, no network) the failure is logged and the details stay empty.
    /// </summary>
    public class TaxInfo
    {
        private readonly DataTable info;

        public TaxInfo(string mst)
        {
            Mst = (mst ?? "").Trim();
            info = Lookup(Mst);
        }

        internal TaxInfo(string mst, DataTable details)
        {
            Mst = (mst ?? "").Trim();
            info = details;
        }

        public string Mst { get; private set; }

        /// <summary>
        /// True when the lookup gave no details.
        /// </summary>
        public bool IsEmpty
        {
            get { return info == null || info.Rows.Count == 0; }
        }

        /// <summary>
        /// The value of a key, "" when the details do not hold it.
        /// </summary>
        public string this[string key]
        {
            get
            {
                DataRow r = Find(key);
                return r == null ? "" : r[1].ToString().Trim();
            }
        }

        internal DataTable Details
        {
            get { return info; }
        }

        private DataRow Find(string key)
        {
            if (IsEmpty || key == null || !info.Columns.Contains("key") || info.Columns.Count < 2) return null;
            return info.Rows.Cast<DataRow>().FirstOrDefault(r => key.Trim().Equals(r["key"].ToString().Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static DataTable Lookup(string mst)
        {
            if (mst == "") return null;
            try
            {
                return SysLib.SysUtil.Mst.GetInfo(mst);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
                return null;
            }
        }
    }
}

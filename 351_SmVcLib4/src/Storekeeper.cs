using System.Data;
using System.Data.SqlClient;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// Storekeeper names of the warehouses (the v4 twin of SmVoucherLib.Storekeeper). Single
    /// shared instance; the company defaults are loaded once, from the unit current when the
    /// instance is created.
    /// </summary>
    internal sealed class Storekeeper
    {
        /// <summary>
        /// This runs while the static instance is built, so StartupBase.SysObj must be set before
        /// the class is first used.
        /// </summary>
        private readonly ComInfo cominfo = Sys.RegInfo.LoadReginfo(StartupBase.SysObj.M_ma_dvcs.Trim());
        private static readonly Storekeeper list = new Storekeeper();

        private Storekeeper() { }

        public static Storekeeper List
        {
            get { return list; }
        }

        /// <summary>
        /// Falls back to the company's M_THU_KHO when the code is empty, no row is found or the
        /// stored name is blank.
        /// </summary>
        internal string GetKeeper(string ma_kho)
        {
            if (string.IsNullOrEmpty(ma_kho))
                return cominfo.M_THU_KHO;
            SqlCommand cm = new SqlCommand("SELECT ho_ten_thukho FROM dmkho WHERE ma_kho = @Ma_kho");
            cm.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = ma_kho.Trim();
            DataSet ds = Sql.ExcuteReader(cm);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return cominfo.M_THU_KHO;
            string keeper = ds.Tables[0].Rows[0]["ho_ten_thukho"].ToString().Trim();
            return keeper == "" ? cominfo.M_THU_KHO : keeper;
        }
    }
}

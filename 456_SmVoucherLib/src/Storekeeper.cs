/*
 * Looks up storekeeper names for a warehouse code in table dmkho, falling back to names from the
 * registration info loaded for StartupBase.SysObj.M_ma_dvcs. One shared instance is exposed
 * through List and is built when the class is first used, so the registration info is loaded then.
 * GetKeeper and GetKeeper2 follow the same steps, reading ho_ten_thukho or ho_ten_thukho2 and
 * falling back to M_THU_KHO or M_THU_KHO2.
 */
using System;
using System.Collections.Generic;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using static JalroTra.Sys;
namespace SmVoucherLib
{
    internal sealed class Storekeeper
    {
        #region save the list of storekeeper as dictionary.

        #region constructor
        Dictionary<string, string> keepers = new Dictionary<string, string>();
        /// <summary>
        /// Loaded once, when the instance is constructed; every fallback in both methods reads from
        /// this object.
        /// </summary>
        JalroTra.ComInfo cominfo = RegInfo.LoadReginfo(JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim());
        public Storekeeper() { }
        private static Storekeeper list = new Storekeeper();
        public static Storekeeper List
        {
            get 
            {
                return list;
            }
        }
        #endregion constructor

        #region internal method.
        internal string GetKeeper(string ma_kho)
        {
            // Null or empty codes skip the query, but a whitespace-only code is trimmed to empty
            // and still queried.
            if (string.IsNullOrEmpty(ma_kho))
                return cominfo.M_THU_KHO;
            ma_kho = ma_kho.Trim();
            SqlCommand cm = new SqlCommand("SELECT ho_ten_thukho FROM dmkho WHERE ma_kho = @Ma_kho");
            cm.Parameters.Add("@Ma_kho",SqlDbType.VarChar).Value = ma_kho;
            DataSet ds = Sql.ExcuteReader(cm);
            if (ds == null || ds.Tables.Count == 0)
                return cominfo.M_THU_KHO;
            if (ds.Tables[0].Rows.Count == 0)
                return cominfo.M_THU_KHO;
            string keeper = ds.Tables[0].Rows[0]["ho_ten_thukho"].ToString().Trim();
            // Also falls back when the row exists but its name is blank, e.g. "   " trims to ""
            // and yields M_THU_KHO.
            if (keeper == "")
                keeper = cominfo.M_THU_KHO;
            return keeper;
        }

        internal string GetKeeper2(string ma_kho)
        {
            if (string.IsNullOrEmpty(ma_kho))
                return cominfo.M_THU_KHO2;
            ma_kho = ma_kho.Trim();
            SqlCommand cm = new SqlCommand("SELECT ho_ten_thukho2 FROM dmkho WHERE ma_kho = @Ma_kho");
            cm.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = ma_kho;
            DataSet ds = Sql.ExcuteReader(cm);
            if (ds == null || ds.Tables.Count == 0)
                return cominfo.M_THU_KHO2;
            if (ds.Tables[0].Rows.Count == 0)
                return cominfo.M_THU_KHO2;
            string keeper = ds.Tables[0].Rows[0]["ho_ten_thukho2"].ToString().Trim();
            if (keeper == "")
                return cominfo.M_THU_KHO2;
            return keeper;
        }

        #endregion internal method

        #endregion
    }
}

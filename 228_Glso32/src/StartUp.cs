/*
 * Holds the module's shared static state and the database calls it makes. Run opens the filter
 * window, CallReport runs the report procedure, and UpdateTk_No_Co saves the account lists.
 * FrmFilter reads these properties and writes the edited account lists back. CommandInfo must be
 * set before a report or F3 call, because each of them reads its "store_proc" entry.
 */
using System;
using System.Data;
using System.Linq;
using JalroTra;
using System.Data.SqlClient;
using SmErrorLib;
using SmReport;

namespace Glso32
{
    public class StartUp
    {
        public static string ma_nkc { get; set; }
        /// <summary>
        /// Comma-separated account lists. The filter shows them on load, they are replaced when an
        /// account dialog closes, and UpdateTk_No_Co saves them when the filter closes.
        /// </summary>
        public static string M_TK_NO { get; set; }
        public static string M_TK_CO { get; set; }
        public static CommandInfo CommandInfo { get; set; }
        public static String[,] TableList { get; set; }

        /// <summary>
        /// Shows the filter without waiting for it and returns at once. An exception while building
        /// the window is logged, not rethrown.
        /// </summary>
        public static void Run()
        {
            bool OK = true;
            try
            {
                if (OK)
                {
                    FrmFilter frm = new FrmFilter();
                    frm.Show();
                    
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Builds the procedure name from "store_proc" plus a suffix. On the first load with any
        /// mau_bc except 3 it runs the _CALL variant with the user id, M_MA_CT and the date range.
        /// Otherwise it runs the _FILTER variant with the user id, the dates and mau_bc. For
        /// example, store_proc "X" with isFirstLoad true and mau_bc 1 runs "X_CALL", while mau_bc 3
        /// runs "X_FILTER".
        /// </summary>
        public static void CallReport(bool isFirstLoad, object ngay1, object ngay2, string sql, string sql2, int mau_bc)
        {
            SqlCommand cm;
            string storeProc = CommandInfo["store_proc"].ToString();
            if (isFirstLoad && mau_bc != 3)
            {
                cm = new SqlCommand("Exec @store @user_id, @ma_ct, @ngay_ct1, @ngay_ct2");
                cm.Parameters.Add("@store", SqlDbType.VarChar).Value = storeProc + "_CALL";
                cm.Parameters.Add("@user_id", SqlDbType.Int).Value = StartupBase.SysObj.GetSysVar("M_UID_USER");
                cm.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartupBase.SysObj.GetSysVar("M_MA_CT");
                cm.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay1;
                cm.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay2;
            }
            else
            {
                cm = new SqlCommand("Exec @store @user_id, @ngay_ct1, @ngay_ct2, @mau_bc");
                cm.Parameters.Add("@store", SqlDbType.VarChar).Value = storeProc + "_FILTER";
                cm.Parameters.Add("@user_id", SqlDbType.Int).Value = StartupBase.SysObj.GetSysVar("M_UID_USER");
                cm.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay1;
                cm.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay2;
                cm.Parameters.Add("@mau_bc", SqlDbType.TinyInt).Value = mau_bc;
            }

            StartupBase.SysObj.ExcuteNonQuery(cm);

        }
        

        /// <summary>
        /// Upserts the type_tk '0' row for the current M_MA_CT. All such rows are loaded, keyed by
        /// ma_ct and searched for the system variable, giving an update when the row is found and
        /// an insert when it is not.
        /// </summary>
        public static void UpdateTk_No_Co(string tk_no, string tk_co)
        {
            string strSQL = "select ma_ct, tk_no, tk_co from glso32_tk where type_tk='0' ";
            DataTable dtTmp = StartupBase.SysObj.GetDataTable(strSQL);
            // Setting the key needs ma_ct to be unique among the loaded rows.
            dtTmp.PrimaryKey = new DataColumn[] { dtTmp.Columns["Ma_ct"] };

            DataRow foundRow = dtTmp.Rows.Find(StartupBase.SysObj.GetSysVar("M_MA_CT"));
            if (foundRow != null)
            {
                strSQL = "update glso32_tk set tk_no=@tk, tk_co=@tk2 where ma_ct=@type_id and type_tk='0' ";
                SqlCommand cm = new SqlCommand(strSQL);
                cm.Parameters.Add("@type_id", SqlDbType.VarChar).Value = StartupBase.SysObj.GetSysVar("M_MA_CT");
                cm.Parameters.Add("@tk", SqlDbType.Text).Value = tk_no;
                cm.Parameters.Add("@tk2", SqlDbType.Text).Value = tk_co;
                StartupBase.SysObj.ExcuteNonQuery(cm);
            }
            else
            {
                strSQL = "insert into glso32_tk (ma_ct, tk_no, tk_co, type_tk) values (@type_id, @tk, @tk2, '0') ";
                SqlCommand cm = new SqlCommand(strSQL);
                cm.Parameters.Add("@type_id", SqlDbType.VarChar).Value = StartupBase.SysObj.GetSysVar("M_MA_CT");
                cm.Parameters.Add("@tk", SqlDbType.Text).Value = tk_no;
                cm.Parameters.Add("@tk2", SqlDbType.Text).Value = tk_co;
                StartupBase.SysObj.ExcuteNonQuery(cm);
            }
        }
    }
}

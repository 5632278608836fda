/*
 * Static helpers for the asset forms. They count depreciation rows for an asset card, run the
 * delete procedure, left-pad voucher numbers, and fetch the next ID for an asset card. They also
 * stamp the reduce and stop audit fields of a row and search the visual tree for the first
 * IComAction element. The database helpers build parameterized SqlCommands and run them through
 * Sql.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using FATSCD.Componentes;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using JalroTra;
using static JalroTra.Sys;
using LordeVik;
using SmReport;
using System.Windows.Media;

namespace FATSCD
{
    class Func
    {
        /// <summary>
        /// Counts Ctkhts rows whose so_the_ts matches the value under LIKE, so any SQL wildcard
        /// characters in the argument widen the match. Any exception is logged and 0 is returned.
        /// </summary>
        public static int CheckKHTS(String so_the_ts)
        {
            int count = 0;
            try
            {
                SqlCommand cmd = new SqlCommand(@"Select COUNT(1) FROM Ctkhts WHERE so_the_ts LIKE @so_the_ts");
                cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = so_the_ts;

                count = (int)Sql.ExcuteScalar(cmd);

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return count;
        }

        public static void DeleteVoucher(string so_the_ts, bool isedit)
        {
            // @isDel is sent as 1 for a real delete and as 0 when isedit is true.
            SqlCommand cmd = new SqlCommand(@"exec [FATS-Delete] @so_the_ts, @isDel");
            cmd.Parameters.Add("@so_the_ts", System.Data.SqlDbType.Char, 8).Value = so_the_ts;

            cmd.Parameters.Add("@isDel", System.Data.SqlDbType.Int).Value = 1;
            if (isedit) cmd.Parameters["@isDel"].Value = 0;
            Sql.ExcuteNonQuery(cmd);
        }

        public static string PadLeftSo_ct(object value)
        {
            if (value == null || value == DBNull.Value)
                return "";
            // Trailing blanks are trimmed, then the value is right-aligned to StartUp.So_ctLength.
            // With a length of 5, "12  " becomes "   12". Values already at least that long come
            // back trimmed but unpadded.
            return value.ToString().TrimEnd().PadLeft(StartUp.So_ctLength);
        }

        internal static int GetCtdmtsID(string so_the_ts)
        {
            SqlCommand cmdSo_ct = new SqlCommand("GetCtdmtsID");
            cmdSo_ct.CommandType = CommandType.StoredProcedure;
            cmdSo_ct.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = so_the_ts;

            object o = Sql.ExcuteScalar(cmdSo_ct);
            // A missing or null result gives 1, and anything else is converted with
            // Convert.ToInt32.
            if (o == null || o == DBNull.Value)
                return 1;
            else
            {
                int number = Convert.ToInt32(o);
                return number;
            }
        }


        // cap nhat thong tin giam so voi thoi tren giao dien
        internal static void UpdateThoiGiamInfo(DataRowView r)
        {
            // With no ngay_kh1 value, so_ct and every current and first-time audit field are
            // cleared. Otherwise the current reduce and stop fields get today's date, the time as
            // HH:mm:ss, and the current user.
            if (r["ngay_kh1"] == null || r["ngay_kh1"] == DBNull.Value)
            {
                r["so_ct"] = DBNull.Value;
                r["date_giam0"] = r["time_giam0"] = r["user_id_giam0"] = r["user_name_giam0"] = r["date_thoi0"] = r["time_thoi0"] = r["user_id_thoi0"] = r["user_name_thoi0"] =
                    r["date_giam"] = r["time_giam"] = r["user_id_giam"] = r["user_name_giam"] = r["date_thoi"] = r["time_thoi"] = r["user_id_thoi"] = r["user_name_thoi"] = DBNull.Value;
            }
            else
            {
                r["date_giam"] = r["date_thoi"] = DateTime.Now.Date;
                r["time_giam"] = r["time_thoi"] = DateTime.Now.ToString("HH:mm:ss");
                r["user_id_giam"] = r["user_id_thoi"] = User.M_User_Id;
                r["user_name_giam"] = r["user_name_thoi"] = User.M_User_Name;
            }

            // Each field ending in 0 is filled from its current counterpart only while it is
            // empty, so it keeps the first stamp ever made. After a clear, both stay null.
            if (r["date_giam0"] == null || r["date_giam0"] == DBNull.Value)
                r["date_giam0"] = r["date_giam"];
            if (r["time_giam0"] == null || r["time_giam0"].ToString().Trim() == "")
                r["time_giam0"] = r["time_giam"];
            if (r["user_id_giam0"] == null || Data.ToInt(r["user_id_giam0"]) == 0 )
                r["user_id_giam0"] = r["user_id_giam"];
            if (r["user_name_giam0"] == null || r["user_name_giam0"].ToString().Trim() == "")
                r["user_name_giam0"] = r["user_name_giam"];

            if (r["date_thoi0"] == null || r["date_thoi0"] == DBNull.Value)
                r["date_thoi0"] = r["date_thoi"];
            if (r["time_thoi0"] == null || r["time_thoi0"].ToString().Trim() == "")
                r["time_thoi0"] = r["time_thoi"];
            if (r["user_id_thoi0"] == null || Data.ToInt(r["user_id_thoi0"]) == 0)
                r["user_id_thoi0"] = r["user_id_thoi"];
            if (r["user_name_thoi0"] == null || r["user_name_thoi0"].ToString().Trim() == "")
                r["user_name_thoi0"] = r["user_name_thoi"];


        }
        /// <summary>
        /// Searches depth-first through visual children, and the argument itself counts as a match.
        /// Returns the first IComAction found, or null when the subtree has none.
        /// </summary>
        public static DependencyObject FindComponent(DependencyObject parent)
        {
            if (parent == null)
                return null;
            else if (parent is IComAction)
                return parent;

            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child1 = FindComponent(VisualTreeHelper.GetChild(parent, i));
                if (child1 != null) return child1;
            }

            return null;
        }

    }
}

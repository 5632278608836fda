using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using JalroTra;
using LordeVik;
using LorlaNor;
using SmVoucherLib;

namespace SOCTQL2
{
    /// <summary>
    /// Startup of the invoice issue notice (FrmArcthd1). The voucher code comes from the menu
    /// command; the notices (table 0) and their invoice books (table 1) are loaded into DsTrans
    /// through the dmct's load procedure, as the other voucher modules do.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static string M_Tilte = string.Empty;
        public static SqlCommand TransFilterCmd;

        public override void Run()
        {
            StartupBase.Namespace = "SOCTQL2";
            StartUpTrans.filterId = "SOCTQL2";
            StartUpTrans.CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            if (StartUpTrans.CommandInfo == null)
            {
                ExMessageBox.Show(1190, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            StartUpTrans.Ma_ct = StartUpTrans.CommandInfo["ma_ct"].ToString().Trim();
            StartUpTrans.DmctInfo = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", StartUpTrans.Ma_ct);
            if (StartUpTrans.DmctInfo == null)
            {
                ExMessageBox.Show(1195, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            StartUpTrans.filterView = string.Format("{0};{1}", StartUpTrans.DmctInfo["v_phdbf"].ToString().Trim(), StartUpTrans.DmctInfo["v_ctdbf"].ToString().Trim());
            StartUpTrans.Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            StartUpTrans.M_User_Id = Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            StartUpTrans.Check_Valid_Store = StartUpTrans.DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            StartUpTrans.Process_Store = StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split('|');
            int.TryParse(StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out StartUpTrans.M_sl_ct0);
            M_Tilte = SysFunc.Cat_Dau(StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());

            string proc = StartUpTrans.Process_Store.Length > 0 && StartUpTrans.Process_Store[0].Trim() != "" ? StartUpTrans.Process_Store[0].Trim() : "[LoadVoucher]";
            TransFilterCmd = new SqlCommand(string.Format("exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct", proc));
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = StartUpTrans.Editing_Stt_Rec.Equals(string.Empty)
                ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'"
                : "stt_rec = '" + StartUpTrans.Editing_Stt_Rec.Replace("'", "''") + "'";
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? StartUpTrans.M_sl_ct0 : 1;
            StartUpTrans.DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);

            // A blank header row with an empty stt_rec goes first; the form never navigates to it.
            DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
            newRow["stt_rec"] = string.Empty;
            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow, 0);
            StartUpTrans.tbStatus = StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct);

            FrmArcthd1 mainScreen = new FrmArcthd1();
            SysFunc.LoadIcon(mainScreen);
            mainScreen.Title = M_Tilte;
            mainScreen.StartUpMain = this;
            mainScreen.ShowDialog();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Shows one notice: the header and its books are filtered to stt_rec, the books ordered
        /// by stt_rec0.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            string filter = "stt_rec= '" + stt_rec.Replace("'", "''") + "'";
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = filter;
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = filter;
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT0")
                return StartUpTrans.M_ma_nt0;
            return code;
        }

        /// <summary>
        /// Deletes the notice through the dmct's delete procedure (Process_Store slot 11, else
        /// DeleteVoucher).
        /// </summary>
        public static void DeleteVoucher(string stt_rec)
        {
            string proc = StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 11 && StartUpTrans.Process_Store[11].Trim() != ""
                ? StartUpTrans.Process_Store[11].Trim() : "DeleteVoucher";
            SqlCommand cmd = new SqlCommand(string.Format("exec [dbo].{0} @cMa_ct, @stt_rec;", proc));
            cmd.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// The invoice templates (mau_hd) of the shown notice's books that dmmauhd does not hold;
        /// an empty table when all are there.
        /// </summary>
        public static DataTable CheckDuyet()
        {
            DataTable result = new DataTable();
            result.Columns.Add("mau_hd", typeof(string));
            var maus = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                .Select(r => r["mau_hd"].ToString().Trim()).Distinct();
            foreach (string mau in maus)
            {
                SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM dmmauhd WHERE mau_hd = @mau_hd");
                cmd.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = mau;
                if (Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(cmd)) == 0)
                    result.Rows.Add(mau);
            }
            return result;
        }

        /// <summary>
        /// Writes a saved book's template flag (mau_san), range, start date and printer into its
        /// invoice series (dmqs).
        /// </summary>
        public static void UpdateDMQS(string ma_qs, string mau, int so_tu, int so_den, DateTime ngay, string ten_dn, string mst_dn)
        {
            SqlCommand cmd = new SqlCommand("UPDATE dmqs SET mau_san = @mau, so_ct1 = @so_tu, so_ct2 = @so_den, ngay_qs1 = @ngay, ten_dn_in = @ten_dn, mst_dn_in = @mst_dn WHERE ma_qs = @ma_qs");
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs;
            cmd.Parameters.Add("@mau", SqlDbType.NVarChar).Value = mau;
            cmd.Parameters.Add("@so_tu", SqlDbType.Int).Value = so_tu;
            cmd.Parameters.Add("@so_den", SqlDbType.Int).Value = so_den;
            cmd.Parameters.Add("@ngay", SqlDbType.SmallDateTime).Value = ngay;
            cmd.Parameters.Add("@ten_dn", SqlDbType.NVarChar).Value = ten_dn;
            cmd.Parameters.Add("@mst_dn", SqlDbType.NVarChar).Value = mst_dn;
            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// True when the series already has a loss or cancel notice: the module's procedure
        /// SoCtQL2-CheckTBPH (named like its SoCtQL2-Check/-Duyet/-Post) returns a row for it.
        /// </summary>
        public static bool CheckExistTBPH(string ma_qs)
        {
            if (string.IsNullOrEmpty(ma_qs.Trim())) return false;
            SqlCommand cmd = new SqlCommand("dbo.[SoCtQL2-CheckTBPH]");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_qs", SqlDbType.NVarChar).Value = ma_qs.Trim();
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            return ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0;
        }
    }
}

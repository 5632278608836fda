using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using DalnoLio;
using SmDefine;
using SysObject = SysLib.SysObject;

namespace SmVcLib4
{
    /// <summary>
    /// Invoice series (dmqs), voucher numbers, template options and the voucher log of the voucher
    /// window.
    /// </summary>
    public partial class FormTrans
    {
        private int sttMau = int.MinValue;

        #region Current voucher
        internal bool HasCurrentVoucher()
        {
            return TablePh.DefaultView.Count > 0 && TablePh.DefaultView[0]["stt_rec"].ToString().Trim() != "";
        }

        internal int SavedVoucherCount()
        {
            return TablePh.Rows.Cast<DataRow>().Count(r => r.RowState != DataRowState.Deleted && r["stt_rec"].ToString().Trim() != "");
        }

        private string CurrentSttRec()
        {
            return TablePh.DefaultView.Count > 0 ? TablePh.DefaultView[0]["stt_rec"].ToString().Trim() : "";
        }

        private static string PhTable()
        {
            return StartUpTrans.DmctInfo == null ? "" : StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim();
        }

        /// <summary>
        /// Index of the voucher in the header table once the list is in date then number order;
        /// a window moves the saved header row there so previous and next follow that order.
        /// </summary>
        public int GetiRow(DataTable ph, string stt_rec)
        {
            return VoucherText.ListPosition(ph, stt_rec);
        }

        /// <summary>
        /// Reads the current voucher's header again from the database (after another process,
        /// such as issuing its invoice, changed it).
        /// </summary>
        public void refreshData()
        {
            string stt_rec = CurrentSttRec();
            if (stt_rec == "" || PhTable() == "") return;
            SqlCommand cmd = new SqlCommand(string.Format("SELECT * FROM {0} WHERE stt_rec = @stt_rec", PhTable()));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
            DataRow source = ds.Tables[0].Rows[0];
            DataRow row = TablePh.DefaultView[0].Row;
            foreach (DataColumn c in source.Table.Columns)
                if (row.Table.Columns.Contains(c.ColumnName) && !row.Table.Columns[c.ColumnName].ReadOnly)
                    row[c.ColumnName] = source[c];
            row.AcceptChanges();
        }

        /// <summary>
        /// Takes the rounding digits of amounts and prices again from the system variables.
        /// </summary>
        public void SetRound()
        {
            if (SysO == null) return;
            StartUpTrans.M_ROUND = StartUpTrans.ToInt(SysO.GetSysVar("M_ROUND"), StartUpTrans.M_ROUND);
            StartUpTrans.M_ROUND_NT = StartUpTrans.ToInt(SysO.GetSysVar("M_ROUND_NT"), StartUpTrans.M_ROUND_NT);
            StartUpTrans.M_ROUND_GIA = StartUpTrans.ToInt(SysO.GetSysVar("M_ROUND_GIA"), StartUpTrans.M_ROUND_GIA);
            StartUpTrans.M_ROUND_GIA_NT = StartUpTrans.ToInt(SysO.GetSysVar("M_ROUND_GIA_NT"), StartUpTrans.M_ROUND_GIA_NT);
        }
        #endregion

        #region Invoice series
        /// <summary>
        /// 1 when is_hddt is "1" (e-invoice), else 0.
        /// </summary>
        public static int GetSd_hddt_yn(object is_hddt)
        {
            if (is_hddt == null) return 0;
            return is_hddt.ToString().Trim() == "1" ? 1 : 0;
        }

        /// <summary>
        /// The series a new voucher takes: ma_qs itself when the user may use it for this voucher
        /// code on that date, otherwise the user's series for the code that started last on or
        /// before the date. Empty when there is none.
        /// </summary>
        public string GetDMQS(SysObject sysObj, string ma_ct, DateTime ngay_ct, int user_id, string ma_qs)
        {
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 ma_qs FROM dmqs WHERE ma_cts LIKE @ma_ct AND status = 1 AND ngay_qs1 <= @ngay_ct"
                + " AND ma_qs IN (SELECT ma_qs FROM dmuserqs WHERE [user_id] = @user_id)"
                + " ORDER BY CASE WHEN ma_qs = @ma_qs THEN 0 ELSE 1 END, ngay_qs1 DESC, ma_qs");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "%" + (ma_ct ?? "").Trim() + "%";
            cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = ngay_ct.Date;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = (ma_qs ?? "").Trim();
            object o = (sysObj ?? SysO).ExcuteScalar(cmd);
            return o == null || o == DBNull.Value ? "" : o.ToString().Trim();
        }

        public string GetDMQS(SysObject sysObj, string ma_ct, DateTime ngay_ct, int user_id)
        {
            return GetDMQS(sysObj, ma_ct, ngay_ct, user_id, "");
        }

        /// <summary>
        /// Same for another voucher code (the issue of a receipt, say), with the module's SysObject.
        /// </summary>
        public string GetDMQS(string ma_ct, DateTime ngay_ct, int user_id, string ma_qs)
        {
            return GetDMQS(SysO, ma_ct, ngay_ct, user_id, ma_qs);
        }

        public string GetDMQS(string ma_ct, DateTime ngay_ct, int user_id)
        {
            return GetDMQS(SysO, ma_ct, ngay_ct, user_id, "");
        }

        /// <summary>
        /// Same for the module's own voucher code (StartupBase.Ma_ct).
        /// </summary>
        public string GetDMQS(DateTime ngay_ct, int user_id, string ma_qs)
        {
            return GetDMQS(SysO, StartupBase.Ma_ct, ngay_ct, user_id, ma_qs);
        }

        public string GetDMQS(DateTime ngay_ct, int user_id)
        {
            return GetDMQS(SysO, StartupBase.Ma_ct, ngay_ct, user_id, "");
        }

        /// <summary>
        /// The next number of a series, in the series format and padded to the width of so_ct.
        /// With option M_AUTO_SOCT 1 it follows dmqs.so_ct, otherwise procedure GetNewSoct.
        /// </summary>
        public string GetNewSoct(SysObject sysObj, string ma_qs)
        {
            sysObj = sysObj ?? SysO;
            string sql = sysObj.GetOption("M_AUTO_SOCT").ToString().Trim() == "1"
                ? "SELECT transform, so_ct + 1 as so_ct FROM dmqs WHERE ma_qs = @ma_qs"
                : "EXEC [GetNewSoct] @ma_qs";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = (ma_qs ?? "").Trim();
            DataSet ds = sysObj.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return "";
            DataRow r = ds.Tables[0].Rows[0];
            if (r[1] == null || r[1] == DBNull.Value) return "";
            return VoucherText.FormatSoct(r[0].ToString(), Convert.ToDecimal(r[1]), sysObj.GetDatabaseFieldLength("so_ct"));
        }

        /// <summary>
        /// The last number used in a series (procedure GetLastSoct), or "".
        /// </summary>
        public string GetLastSoct(SysObject sysObj, string ma_qs)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("EXEC GetLastSoct @Ma_qs;");
                cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar, 50).Value = (ma_qs ?? "").Trim();
                DataSet ds = (sysObj ?? SysO).ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0][0] != DBNull.Value)
                    return ds.Tables[0].Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
            return "";
        }

        /// <summary>
        /// True when another voucher of this kind already uses the number in the series.
        /// </summary>
        public bool CheckValidSoct(SysObject sysObj, string ma_qs, string so_ct, string stt_rec)
        {
            if (PhTable() == "") return false;
            SqlCommand cmd = new SqlCommand(string.Format("SELECT COUNT(*) FROM {0} WHERE ma_qs = @ma_qs AND LTRIM(RTRIM(so_ct)) = @so_ct AND stt_rec <> @stt_rec", PhTable()));
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = (ma_qs ?? "").Trim();
            cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = (so_ct ?? "").Trim();
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = (stt_rec ?? "").Trim();
            return StartUpTrans.ToInt((sysObj ?? SysO).ExcuteScalar(cmd), 0) > 0;
        }

        private DateTime VoucherDate()
        {
            if (C_NgayHT != null && C_NgayHT.dValue != DateTime.MinValue) return C_NgayHT.dValue.Date;
            if (TablePh.DefaultView.Count > 0 && TablePh.Columns.Contains("ngay_ct") && TablePh.DefaultView[0]["ngay_ct"] != DBNull.Value)
                return Convert.ToDateTime(TablePh.DefaultView[0]["ngay_ct"]).Date;
            return DateTime.Today;
        }

        /// <summary>
        /// Non-zero when the voucher's invoice has been issued (procedure CheckVoucher_Released).
        /// </summary>
        public static int isReleased(string ma_ct, string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("EXEC CheckVoucher_Released @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? string.Empty;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec ?? string.Empty;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return 0;
            return StartUpTrans.ToInt(ds.Tables[0].Rows[0][0], 0);
        }

        /// <summary>
        /// For voucher codes listed in M_LIST_INPUT_VC: an invoice dated before the first day of
        /// the month M_MONTH_OFD months back is refused (M_AC_MONTH_OFD 2) or taken only when the
        /// user confirms (1). True when the voucher may be saved.
        /// </summary>
        public bool CheckVoucherOutofDate()
        {
            if (!Sys.Var["M_LIST_INPUT_VC"].ToString().Contains(StartUpTrans.Ma_ct)) return true;
            string months = Sys.Option["M_MONTH_OFD"].ToString().Trim();
            if (months == "") return true;
            DateTime now = DateTime.Now;
            DateTime limit = new DateTime(now.Year, now.Month, 1).AddMonths(-StartUpTrans.ToInt(months, 0));
            DateTime ngay_ct = VoucherDate();
            if (TablePh.DefaultView.Count > 0 && TablePh.Columns.Contains("ngay_ct0") && TablePh.DefaultView[0]["ngay_ct0"] != DBNull.Value)
                ngay_ct = Convert.ToDateTime(TablePh.DefaultView[0]["ngay_ct0"]);
            if (limit <= ngay_ct) return true;
            switch (Sys.Option["M_AC_MONTH_OFD"].ToString().Trim())
            {
                case "2":
                    ExMessageBox.Show(8003, "Hóa đơn đã quá hạn [" + months + "] tháng, không import được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                case "1":
                    return ExMessageBox.Show(8004, "Hóa đơn đã quá hạn [" + months + "] tháng, có import không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes;
            }
            return true;
        }

        #endregion

        #region Template, log
        /// <summary>
        /// The user's voucher template (template_user) for this window's LanguageID, when exactly
        /// one is set and it exists in dmtemplate; -1 otherwise.
        /// </summary>
        public int stt_mau_temlate
        {
            get
            {
                if (sttMau != int.MinValue) return sttMau;
                sttMau = -1;
                if (string.IsNullOrEmpty(LanguageID) || SysO == null || SysO.UserInfo == null || SysO.UserInfo.Rows.Count == 0) return sttMau;
                try
                {
                    SqlCommand cmd = new SqlCommand("SELECT a.stt_mau FROM dmtemplate a INNER JOIN dmfile b ON a.path = b.path AND a.file_name = b.file_name WHERE a.languageid LIKE @languageid ORDER BY stt_mau;"
                        + "SELECT * FROM template_user WHERE languageid LIKE @language_id AND user_name LIKE @user_name");
                    cmd.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = LanguageID;
                    cmd.Parameters.Add(new SqlParameter("@language_id", SqlDbType.NVarChar)).Value = LanguageID;
                    cmd.Parameters.Add(new SqlParameter("@user_name", SqlDbType.Char)).Value = SysO.UserInfo.Rows[0]["user_name"].ToString();
                    DataSet ds = SysO.ExcuteReader(cmd);
                    if (ds.Tables[0].Rows.Count > 0 && ds.Tables[1].Rows.Count == 1
                        && ds.Tables[0].Select("stt_mau = " + StartUpTrans.ToInt(ds.Tables[1].Rows[0]["stt_mau"], -1)).Length == 1)
                        sttMau = StartUpTrans.ToInt(ds.Tables[1].Rows[0]["stt_mau"], -1);
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.Write(ex);
                }
                return sttMau;
            }
        }

        /// <summary>
        /// An option as set for the user's template, or its general value.
        /// </summary>
        public string GetTemplateOption(string name)
        {
            return SysO == null ? "" : SysO.GetOption(stt_mau_temlate.ToString(), name).ToString().Trim();
        }

        internal void ShowTemplateOption()
        {
            if (stt_mau_temlate < 0) return;
            new FrmTemplateOption(SysO, stt_mau_temlate).ShowDialog();
        }

        internal void ShowLastSoct()
        {
            if (C_QS == null || C_QS.Text.Trim() == "") return;
            ExMessageBox.Show(390, "Số cuối cùng của ký hiệu [" + C_QS.Text.Trim() + "] là: [" + GetLastSoct(SysO, C_QS.Text).Trim() + "]", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Writes what was done to the current voucher to the program log.
        /// </summary>
        public void WritePhLog(ActionTask action)
        {
            WritePhLog(action, "");
        }

        public void WritePhLog(ActionTask action, string method)
        {
            if (TablePh.DefaultView.Count == 0) return;
            DataRowView r = TablePh.DefaultView[0];
            DateTime ngay_ct = TablePh.Columns.Contains("ngay_ct") && r["ngay_ct"] != DBNull.Value ? Convert.ToDateTime(r["ngay_ct"]) : DateTime.MinValue;
            WritePhLog(action, r["stt_rec"].ToString(), StartUpTrans.Ma_ct, ngay_ct,
                TablePh.Columns.Contains("so_ct") ? r["so_ct"].ToString() : "", TablePh.Columns.Contains("status") ? r["status"].ToString() : "", method);
        }

        public void WritePhLog(ActionTask action, string stt_rec, string ma_ct, DateTime ngay_ct, string so_ct, string status, string method)
        {
            if (SysO == null) return;
            SysO.WriteLog("PhLog", string.Format("{0} {1} stt_rec={2} ma_ct={3} so_ct={4} ngay_ct={5:yyyyMMdd} status={6} user_id={7} ws_id={8}",
                action, method, (stt_rec ?? "").Trim(), (ma_ct ?? "").Trim(), (so_ct ?? "").Trim(), ngay_ct, (status ?? "").Trim(), StartUpTrans.M_User_Id, StartUpTrans.Ws_Id));
        }
        #endregion

        #region Sequence save
        /// <summary>
        /// Saves every loaded voucher again through the window's Cm_Nhan, one after the other with
        /// IsSequenceSave set, then shows the voucher that was on screen.
        /// </summary>
        internal void SaveSequence()
        {
            if (IsEditMode || !HasHandler("Nhan")) return;
            string[] list = TablePh.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)
                .Select(r => r["stt_rec"].ToString().Trim()).Where(s => s != "").ToArray();
            if (list.Length == 0) return;
            if (ExMessageBox.Show(395, "Lưu lại " + list.Length + " chứng từ?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            string current = CurrentSttRec();
            Dictionary<DataTable, string> filters = Tables.Cast<DataTable>().ToDictionary(t => t, t => t.DefaultView.RowFilter);
            IsSequenceSave = true;
            try
            {
                foreach (string stt_rec in list)
                {
                    FilterVoucher(stt_rec);
                    handlers["Nhan"]();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            finally
            {
                IsSequenceSave = false;
                foreach (KeyValuePair<DataTable, string> f in filters)
                    f.Key.DefaultView.RowFilter = f.Value;
                if (current != "") FilterVoucher(current);
            }
            if (EditModeEnded != null) EditModeEnded(this, "V_Nhan", new RoutedEventArgs());
        }

        private void FilterVoucher(string stt_rec)
        {
            string filter = "stt_rec = '" + stt_rec.Replace("'", "''") + "'";
            foreach (DataTable t in Tables)
                if (t.Columns.Contains("stt_rec")) t.DefaultView.RowFilter = filter;
            if (Tables.Count > 1 && Tables[1].Columns.Contains("stt_rec0")) Tables[1].DefaultView.Sort = "stt_rec0";
        }
        #endregion
    }
}

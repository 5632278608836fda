/*
 * Runs a report that fills a browse grid from a stored procedure, with a drill-down to per-row
 * detail and a print preview. Run loads the command row for the menu id and some options, then
 * shows the search form FrmLoc modally. CallGridVouchers builds the SqlCommand and the browse grid
 * when isFirstLoad is true, and later calls reuse both. All state lives in static fields shared by
 * the key handlers: F5 opens a detail browse for the active row, CTRL_R re-runs the query, CTRL_L
 * shows the search form again and F7 previews the report.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SysLib;
using JalroTra;
using SmReport;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using System.Windows.Controls;
using System.Windows;
using Infragistics.Windows.Editors;
using System.Diagnostics;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace ZCCOVVCD3_2
{
    class StartUp : StartupBase
    {
        #region Declare

        /// <summary>
        /// Holds tbTong, tbDetail and tableInfo after each load, and is the data set passed to the
        /// report preview in F7.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Is -1 until CallGridVouchers first runs, then 1 or 2; it picks the browse column sets,
        /// the report style and whether F5 fills the foreign-currency amounts.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string parameter = "";
        /// <summary>
        /// Hides the base member with `new static`; Run sets it from the M_NGAY_KY1 system
        /// variable.
        /// </summary>
        public new static DateTime M_ngay_ct0;
        public new static string M_ma_nt0;
        /// <summary>
        /// Keeps the last filter passed to CallGridVouchers, so CTRL_R and F5 can reuse it.
        /// </summary>
        private static string filter_ = "";
        private static FrmLoc _frmSearch;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataRow CommandInfo;
        /// <summary>
        /// Kept between calls, so a reload only changes the parameter values and runs the same
        /// procedure again.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Format strings for local and foreign-currency amounts, used in the summary rows that F5
        /// builds.
        /// </summary>
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        /// <summary>
        /// Copied into the tableInfo row as column defaults; nothing shown in this class assigns
        /// them.
        /// </summary>
        public static string _ten_tk = "";
        public static string _ten_tk2 = "";
        #endregion

        #region Override Methods

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "ZCCOVVCD3_2";
            try
            {
                // The command row found for the menu id drives the rest of the class through its
                // columns store_proc, Vbrowse/Ebrowse, bar/bar2 and rep_file.
                CommandInfo = SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, JalroTra.StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The process exits only when it runs on its own; inside a process named
                    // "ZalnoVel" the host keeps running after this form is done.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                parameter = CommandInfo["parameter"].ToString();

                M_ma_nt0 = JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                // The cast throws if the system variable is not a DateTime, and the catch below
                // then logs the error.
                M_ngay_ct0 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

                M_IP_TIEN = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();

                _frmSearch = new FrmLoc();
                // Language "V" takes the title from bar, and any other language takes it from
                // bar2.
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the search form closes, so the shutdown check below runs only after
                // that.
                _frmSearch.ShowDialog();

                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so on an exception the Shutdown call above
                // is skipped.
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter, string KindReport)
        {
            try
            {
                filter_ = filter;

                // KindReport "0" maps to style 1, and any other value maps to 2.
                KindStyleReport = KindReport.Equals("0") ? 1 : 2;

                DataTable ds1;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // store_proc holds procedure names separated by '|'. Here the first is used,
                    // and F5 uses the second; for "a|b" this runs "Exec a @TuNgay, @DenNgay,
                    // @filter".
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @TuNgay, @DenNgay, @filter";
                    // Dates are sent as yyyyMMdd strings with no separators, or as an empty string
                    // when the value prints as empty.
                    cmd.Parameters.Add("@TuNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = filter;

                    dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);

                    // The grid binds to a copy of the second result table, so the grid rows and
                    // dsReport's tbDetail are separate DataTable objects.
                    ds1 = dsReport.Tables[1].Copy();
                    // F7 and the report refer to these tables by the names tbTong and tbDetail.
                    dsReport.Tables[0].TableName = "tbTong";
                    dsReport.Tables[1].TableName = "tbDetail";
                    ds1.TableName = "tbDetail";

                    // Adds the one-row tableInfo that carries the search criteria into the report.
                    dsReport.Tables.Add(CreateTableInfo());
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, ds1.DefaultView, GetTableShow(false));
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.F5 += oBrowse_F5;

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.SetRowColorByTag("fsort", "1");
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                }
                else
                {
                    // The reload path needs cmd and oBrowse from an earlier call with isFirstLoad
                    // true.
                    cmd.Parameters["@TuNgay"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@DenNgay"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@filter"].Value = filter;

                    // Removes the old tables before dsReport is replaced by the new result.
                    dsReport.Tables.Clear();

                    dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);

                    ds1 = dsReport.Tables[1].Copy();
                    dsReport.Tables[0].TableName = "tbTong";
                    dsReport.Tables[1].TableName = "tbDetail";
                    ds1.TableName = "tbDetail";

                    dsReport.Tables.Add(CreateTableInfo());
                    string tableShow = GetTableShow(false);
                    // The layouts are rebuilt because KindStyleReport may have changed since the
                    // last load, which gives a different column set.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var fieldLayout = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, (oBrowse.DataGrid as JalroTra.BasicGridView), tableShow, ds1);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, (oBrowse.DataGrid as JalroTra.BasicGridView), tableShow);

                    oBrowse.DataGrid.DataSource = ds1.DefaultView;

                    // The summary definitions are cleared before UpdateSumaryFields, so they are
                    // rebuilt for the new layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                // ShowDialog blocks until the browse window closes, and only then is the search
                // form closed. If CTRL_L has run, its Closing handler cancels that close and only
                // hides the form.
                if (isFirstLoad) { oBrowse.frmBrw.LanguageID = "ZCCOVVCD3_2_1"; oBrowse.ShowDialog(); _frmSearch.Close(); }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Shows the existing search form again instead of creating a new one, marking it as no
            // longer the first load.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            // Turns a close into a hide, so the form and its date and account values stay readable
            // by CTRL_R, F5 and CreateTableInfo.
            _frmSearch.Closing += (ss, ee) => { ee.Cancel = true; _frmSearch.Visibility = Visibility.Hidden; };
        }

        /// <summary>
        /// Returns 0 for null or for text that does not parse; for example, "abc" gives 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal ret = 0;
            if (value != null) decimal.TryParse(value.ToString(), out ret);
            return ret;
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            // Only a data row can be drilled into; summary or group rows, or no active row, do
            // nothing.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

            // Builds a prefix match on the active row's ma_vv and ma_kh, with single quotes
            // doubled. For example, ma_vv "A'1" gives " ma_vv like 'A''1%'".
            string filterNk = " ma_vv like '" + oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim().Replace("'", "''") + "%'";
            filterNk = filterNk + " AND ma_kh like '" + oBrowse.ActiveRecord.Cells["ma_kh"].Value.ToString().Trim().Replace("'", "''") + "%' ";
            SqlCommand cmd = new SqlCommand();
            // Uses the second store_proc name, with the same dates and filter as the main grid
            // plus the row-level filter.
            cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @TuNgay, @DenNgay, @filter, @filter_detail";
            cmd.Parameters.Add("@TuNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(_frmSearch.TxtStartDateTime.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_frmSearch.TxtStartDateTime.Value);
            cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(_frmSearch.TxtEndDateTime.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_frmSearch.TxtEndDateTime.Value);
            cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = filter_;
            cmd.Parameters.Add("@filter_detail", SqlDbType.NVarChar).Value = filterNk;

            DataSet ds1 = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            LorlaNor.SM.FormBrowse.FormBrowse oBrowseDetail = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, ds1.Tables[0].DefaultView, GetTableShow(true));
            oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowseDetail.SetRowColorByTag("ftags", "1");
            oBrowseDetail.Esc += oBrowse_Esc;
            // The Vietnamese title is the default and is replaced only when M_LAN is "E".
            string strTitle = LorlaNor.SysFunc.Cat_Dau("Chi tiet phat sinh cua dự án: " + oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim());
            if (JalroTra.StartupBase.M_LAN.Equals("E"))
            {
                strTitle = LorlaNor.SysFunc.Cat_Dau("Details arise of " + oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim());
            }
            oBrowseDetail.frmBrw.Title = strTitle;

            decimal DuNoDauKy_ = 0, DuNoCuoiKyNt = 0;
            decimal SoDuDauKy_ = 0, SoDuCuoiKy_ = 0, PsNo = 0, PsCo = 0, PsNonT = 0, PsCoNt = 0;
            string strNoDk_ = "", strNoCk_ = "";
            // A balance is debit minus credit, and its sign picks the label and column. For
            // example, no_dk 500 and co_dk 200 give 300 under ps_no, while co_dk 700 gives -200,
            // shown as 200 under ps_co.
            SoDuDauKy_ = (decimal)oBrowse.ActiveRecord.Cells["no_dk"].Value - (decimal)oBrowse.ActiveRecord.Cells["co_dk"].Value;
            SoDuCuoiKy_ = (decimal)oBrowse.ActiveRecord.Cells["no_ck"].Value - (decimal)oBrowse.ActiveRecord.Cells["co_ck"].Value;
            if (JalroTra.StartupBase.M_LAN == "V")
            {
                strNoDk_ = SoDuDauKy_ == 0 ? "Số dư đầu kỳ:" : SoDuDauKy_ > 0 ? "Số dư nợ đầu kỳ:" : "Số dư có đầu kỳ:";
                strNoCk_ = SoDuCuoiKy_ == 0 ? "Số dư cuối kỳ:" : SoDuCuoiKy_ > 0 ? "Số dư nợ cuối kỳ:" : "Số dư có cuối kỳ:";
            }
            else
            {
                strNoDk_ = SoDuDauKy_ == 0 ? "Opening balance:" : SoDuDauKy_ > 0 ? "Debit opening balance:" : "Credit opening balance:";
                strNoCk_ = SoDuCuoiKy_ == 0 ? "Closing balance:" : SoDuCuoiKy_ > 0 ? "Debit closing balance:" : "Credit closing balance:";
            }

            //Phát Sinh
            PsNo = (decimal)oBrowse.ActiveRecord.Cells["ps_no"].Value;
            PsCo = (decimal)oBrowse.ActiveRecord.Cells["ps_co"].Value;
            // Foreign-currency figures are read only for style 2; otherwise they stay 0 in the
            // summary rows.
            if (StartUp.KindStyleReport == 2)
            {
            DuNoDauKy_ = (decimal)oBrowse.ActiveRecord.Cells["no_dk_nt"].Value - (decimal)oBrowse.ActiveRecord.Cells["co_dk_nt"].Value;
            DuNoCuoiKyNt = (decimal)oBrowse.ActiveRecord.Cells["no_ck_nt"].Value - (decimal)oBrowse.ActiveRecord.Cells["co_ck_nt"].Value;
            PsNonT = (decimal)oBrowse.ActiveRecord.Cells["ps_no_nt"].Value;
            PsCoNt = (decimal)oBrowse.ActiveRecord.Cells["ps_co_nt"].Value;
            }
            // Adds three summary rows in this order (opening balance, period totals, closing
            // balance), each with a label under dien_giai and four amounts formatted with
            // M_IP_TIEN or M_IP_TIEN_NT.
            oBrowseDetail.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { strNoDk_, (SoDuDauKy_ > 0 ? SoDuDauKy_ : 0).ToString(M_IP_TIEN), (SoDuDauKy_ < 0 ? Math.Abs(SoDuDauKy_) : 0).ToString(M_IP_TIEN)
                                            , (DuNoDauKy_ > 0 ? DuNoDauKy_ : 0).ToString(M_IP_TIEN_NT),(DuNoDauKy_ < 0 ? Math.Abs(DuNoDauKy_) :0).ToString(M_IP_TIEN_NT)});
            oBrowseDetail.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { JalroTra.StartupBase.M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arise in period:",
                                                                PsNo.ToString(M_IP_TIEN), PsCo.ToString(M_IP_TIEN), PsNonT.ToString(M_IP_TIEN_NT), PsCoNt.ToString(M_IP_TIEN_NT)});
            oBrowseDetail.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { strNoCk_,  (SoDuCuoiKy_ > 0 ? SoDuCuoiKy_ : 0).ToString(M_IP_TIEN), (SoDuCuoiKy_ < 0 ? Math.Abs(SoDuCuoiKy_) : 0 ).ToString(M_IP_TIEN)
                                                                        , (DuNoCuoiKyNt > 0 ? DuNoCuoiKyNt : 0).ToString(M_IP_TIEN_NT), (DuNoCuoiKyNt < 0 ? Math.Abs(DuNoCuoiKyNt) : 0).ToString(M_IP_TIEN_NT)});

            oBrowseDetail.frmBrw.LanguageID = "ZCCOVVCD3_2_2";

            oBrowseDetail.ShowDialog();
        }

        /// <summary>
        /// Closes the window of the FormBrowse that raised Esc, which here is the detail browse.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as LorlaNor.SM.FormBrowse.FormBrowse).frmBrw as Window).Close();
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Takes the current dates and report kind from the search form but reuses the stored
            // filter_.
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filter_, _frmSearch.cbMauBaoCao2.Value.ToString());
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from rep_file, and KindStyleReport picks the layout style.
            ReportManager _rpt = new ReportManager(JalroTra.StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            _rpt.Preview(dsReport);
            // Runs right after Preview, so the DSCopyWithFilter change to tbDetail lasts only for
            // this preview.
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// Language "V" reads Vbrowse1 or Vbrowse2, and any other language reads Ebrowse1 or
        /// Ebrowse2, chosen by KindStyleReport. The value is split on '|', with the first part used
        /// for the main grid and the second for the detail; for "A|B" the main grid gets "A" and
        /// the detail gets "B".
        /// </summary>
        private static string GetTableShow(bool detail)
        {
            string tableShow = string.Empty;
            string[] arrTable = null;
            switch (JalroTra.StartupBase.M_LAN)
            {
                case "V":
                    switch (KindStyleReport)
                    {
                        case 1: arrTable = CommandInfo["Vbrowse1"].ToString().Split('|'); break;
                        case 2: arrTable = CommandInfo["Vbrowse2"].ToString().Split('|'); break;
                    }
                    break;
                default:
                    switch (KindStyleReport)
                    {
                        case 1: arrTable = CommandInfo["Ebrowse1"].ToString().Split('|'); break;
                        case 2: arrTable = CommandInfo["Ebrowse2"].ToString().Split('|'); break;
                    }
                    break;
            }

                if (!detail)
                {
                    tableShow = arrTable[0];
                }
                else
                {
                    tableShow = arrTable[1];
                }
            

            return tableShow;
        }

        /// <summary>
        /// Builds a one-row table of the search criteria. The values are set as column defaults, so
        /// the row created by NewRow takes them up; the date casts need both dates to be filled on
        /// the search form.
        /// </summary>
        public static DataTable CreateTableInfo()
        {
            DataTable ds = new DataTable();
            ds.TableName = "tableInfo";

            DataColumn col = new DataColumn("tu_ngay", typeof(DateTime));
            col.DefaultValue = (DateTime)_frmSearch.TxtStartDateTime.Value;
            ds.Columns.Add(col);

            col = new DataColumn("den_ngay", typeof(DateTime));
            col.DefaultValue = (DateTime)_frmSearch.TxtEndDateTime.Value;
            ds.Columns.Add(col);

            col = new DataColumn("tk", typeof(string));
            col.DefaultValue = _frmSearch.txtTK.Text.Trim();
            ds.Columns.Add(col);


            col = new DataColumn("ten_tk", typeof(string));
            col.DefaultValue = _ten_tk;
            ds.Columns.Add(col);

            col = new DataColumn("ten_tk2", typeof(string));
            col.DefaultValue = _ten_tk2;
            ds.Columns.Add(col);

            DataRow row = ds.NewRow();
            ds.Rows.Add(row);
            return ds;
        }

        #endregion
    }
}

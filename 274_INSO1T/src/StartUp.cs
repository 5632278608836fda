/*
 * Runs a stock report in three stages: Run reads the menu's command info and opens the search form
 * modally, a first CallGridVouchers call runs the list stored procedure and opens a browse grid,
 * and later reload calls refresh that same grid in place. Grid keys drive the rest: F5 opens a
 * detail view for the active row, F7 prints the tagged rows, Ctrl+R reloads with the search form's
 * filter, and Ctrl+L shows the search form again. All of these share static state: CommandInfo,
 * cmd, the saved dates and condition, DataSourceReport, oBrowse and _frmSearch. Run must come
 * first, and the first load must come before any reload, F5 or F7.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using JalroTra;
using System.Windows.Input;

namespace INSO1T
{
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Editors;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Class content information of file assembly.
    /// </summary>
    class StartUp : StartupBase
    {

        /// <summary>
        /// Created in Run and read later by CTRL_R and F7 for its current inputs; CTRL_L hides it
        /// on closing instead of letting it close.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// False while the browse grid is open, and true once its dialog returns; the Closing
        /// handler added in CTRL_L cancels closing only while this is false.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Holds the report tables; a first load adds to the existing set, a reload replaces it,
        /// and F7 reads "Table" and "tbInfo" from it and then clears it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first load sets it to 0 or 1 from KindReport; reloads reuse that
        /// value, so a later KindReport argument does not change the layout.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0 = new DateTime();
        public static String M_ma_nt0;
        private static SqlCommand cmd;
        /// <summary>
        /// Eight-digit year-month-day strings, set only when isFirstLoad is true; reloads and F7
        /// reuse them, so the date arguments of a reload are not read.
        /// </summary>
        private static string startDate, endDate;
        /// <summary>
        /// Filter from the last load; F5 and F7 append to a local copy, so this value stays
        /// unchanged.
        /// </summary>
        private static string condition;
        /// <summary>
        /// Remembers the "Table" that F7 found, so it can be put back after F7 has cleared
        /// DataSourceReport.
        /// </summary>
        private static DataTable daTable;
        /// <summary>
        /// Replaced in Run by the command's "parameter"; "1" versus any other value selects the
        /// shown result table, the layout part and the print path.
        /// </summary>
        public static string Kieu_in = "1";

        /// <summary>
        /// The starting function of the file assembly.
        /// </summary>
        public override void Run()
        {
            Namespace = "INSO1T";
            try
            {
                // CommandInfo must be loaded first, because every later method indexes it; when it
                // is null, no form opens.
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                // The cast throws when the variable is not a DateTime, and the catch below logs
                // that.
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                if (CommandInfo != null)
                {
                    Kieu_in = CommandInfo["parameter"].ToString();
                    _frmSearch = new FrmLoc();
                    browseClosed = false;
                    // Uses "title" when M_LAN is "V", otherwise "title2".
                    _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString());
                    // Blocks here until the search form closes; the first CallGridVouchers call
                    // closes it after the browse dialog returns.
                    _frmSearch.ShowDialog();
                }
             }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// With isFirstLoad true it builds the command, creates oBrowse with its key handlers and
        /// blocks in ShowDialog; with false it reruns the saved command with the new filter and
        /// rebinds the existing grid.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string ma_kho, string ten_kho, object StartDate, object EndDate, string filter, bool KindReport)
        {
            try
            {
                condition = filter;
                DataTable dShow;
                DataSet ds;
                string sTable;
                if (isFirstLoad)
                {
                    // An argument whose text is empty gives ""; otherwise the value must be a
                    // DateTime, which becomes eight digits, year then month then day. A null
                    // argument throws at ToString, and the catch logs it.
                    startDate = string.IsNullOrEmpty(StartDate.ToString()) == true ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    endDate = string.IsNullOrEmpty(EndDate.ToString()) == true ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd = new SqlCommand();
                    // EXEC @Store runs the procedure whose name is held in that variable, with the
                    // four values as positional arguments.
                    cmd.CommandText = "Exec @Store @Kieu_in, @StartDate , @EndDate , @Condition";
                    // store_proc holds procedure names separated by '|': part 0 is the list
                    // procedure used here, and part 1 is used by F5 and F7; for "a|b" this picks
                    // "a".
                    cmd.Parameters.Add("@Store", SqlDbType.VarChar).Value = CommandInfo["store_proc"].ToString().Split('|')[0];
                    cmd.Parameters.Add("@Kieu_in", SqlDbType.VarChar).Value = Kieu_in;
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = startDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = endDate;
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = condition;
                    ds = StartupBase.SysObj.ExcuteReader(cmd);
                    // Naming the first result "Table" is what lets F7 find it in DataSourceReport
                    // on either branch, since Copy keeps the name.
                    ds.Tables[0].TableName = "Table";
                    // For "1" the grid shows the first result, which is also the report table.
                    // Otherwise the grid shows the second result and the first result is stored,
                    // so the procedure must return two tables.
                    if (Kieu_in == "1")
                    {
                        dShow = ds.Tables[0].Copy();
                        // The grid is bound to the view of this same table, so tags set in the
                        // grid land in the table that F7 filters on tag=1.
                        DataSourceReport.Tables.Add(dShow);
                    }
                    else
                    {
                        dShow = ds.Tables[1].Copy();
                        DataSourceReport.Tables.Add(ds.Tables[0].Copy());
                    }
                    // true gives 0 and false gives 1, which GetTableShow uses to pick the browse1
                    // or browse2 column of CommandInfo.
                    KindStyleReport = KindReport ? 0 : 1;
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, dShow.DefaultView, GetTableShow(KindStyleReport, Kieu_in));
                    // Handlers are attached only on the first load, so reloads do not attach them
                    // again.
                    oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);                    
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    // Previewing keys on the window lets Ctrl+A, Ctrl+U and Space change tags
                    // before the grid handles them.
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    if (M_LAN.Equals("V")) oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Thẻ kho: " + (string.IsNullOrEmpty(ma_kho) == false ? " Kho - " + ma_kho : ""));
                    else oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Stock card: " + (string.IsNullOrEmpty(ma_kho) == false ? ten_kho + " - " + ma_kho : ""));

                    // Only the layout other than "1" asks the browse to color rows by the tag
                    // column.
                    if(Kieu_in=="2")
                        oBrowse.SetRowColorByTag("tag", "0", Color.FromRgb(0, 0, 0), true);                    
                }
                else
                {
                    // Reload rebuilds the command from the saved dates; only the filter argument
                    // is new.
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec @Store @Kieu_in, @StartDate , @EndDate , @Condition";
                    cmd.Parameters.Add("@Store", SqlDbType.VarChar).Value = CommandInfo["store_proc"].ToString().Split('|')[0];
                    cmd.Parameters.Add("@Kieu_in", SqlDbType.VarChar).Value = Kieu_in;
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = startDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = endDate;
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = condition;
                    ds = StartupBase.SysObj.ExcuteReader(cmd);
                    // A fresh set drops every table from the previous load before the new results
                    // are added.
                    DataSourceReport = new DataSet();
                    ds.Tables[0].TableName = "Table";
                    if (Kieu_in == "1")
                    {
                        dShow = ds.Tables[0].Copy();
                        DataSourceReport.Tables.Add(dShow);
                    }
                    else
                    {
                        dShow = ds.Tables[1].Copy();
                        DataSourceReport.Tables.Add(ds.Tables[0].Copy());
                    }
                    sTable = GetTableShow(KindStyleReport, Kieu_in);
                    // The layout is rebuilt because dShow is a new table that may have different
                    // columns; summaries are cleared and then recomputed from the new data.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, sTable, dShow);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, sTable);
                    oBrowse.frmBrw.oBrowse.DataSource = dShow.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();

                    if (M_LAN.Equals("V")) oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Thẻ kho: " + (string.IsNullOrEmpty(ma_kho) == false ? " Kho - " + ma_kho : ""));
                    else oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Stock card: " + (string.IsNullOrEmpty(ma_kho) == false ? ten_kho + " - " + ma_kho : ""));
                }

                // Only the first load blocks here. Setting browseClosed afterwards lets the search
                // form close past its Closing handler, which ends the ShowDialog in Run.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INSO1T_2";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal exactly Control, so Ctrl+Shift+A does nothing; Ctrl+A tags all
            // rows and Ctrl+U untags them.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            // Space with no modifier toggles only the active row.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    SelectEntry();
                }
            }
        }

        private static void SelectEntry()
        {
            // Returns without change when there is no active record, or when the active record is
            // not a plain data record, such as a group or summary row.
            if (oBrowse.DataGrid.ActiveRecord == null)
                return;

            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dr == null || dr.RecordType != RecordType.DataRecord)
                return;

            // An empty cell (null or DBNull) becomes true; otherwise the stored bool is flipped,
            // so repeated Space presses alternate.
            Cell newCell = dr.Cells["tag"];
            if (newCell.Value == null || newCell.Value is System.DBNull)
                newCell.Value = true;
            else
                newCell.Value = !(bool)newCell.Value;
        }

        /// <summary>
        /// Sets tag on each record in the grid's Records collection, then ends editing and calls
        /// Update so the value is committed to the bound row.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            DataRecord dr;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                dr = oBrowse.DataGrid.Records[i] as DataRecord;
                dr.Cells["tag"].Value = tag;
                dr.Cells["tag"].EndEditMode();
                dr.Update();
            }
        }       
       
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // A report type of "1" in cbMauBaoCao2 passes false, but KindReport is read only on
            // the first load, so this has no effect on a reload.
            bool isMaxlength = true;
            if (Convert.ToString(_frmSearch.cbMauBaoCao2.Value).Equals("1"))
                isMaxlength = false;
            string filter = _frmSearch.GetFilter();
            // Reloads with isFirstLoad false; the dates passed here are ignored in favour of the
            // saved ones.
            CallGridVouchers(false, _frmSearch.txtKho.Text, _frmSearch.lblTenKho.Text, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filter, isMaxlength);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The search form is still open under Run's ShowDialog, so it is made visible again
            // rather than shown anew.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            SysFunc.GetControl(_frmSearch);
            // Focus is queued at Background priority so it applies after the form becomes visible
            // and lays out.
            _frmSearch.Dispatcher.BeginInvoke(new System.Action(() => { _frmSearch.TxtStartDateTime.Focus(); }), DispatcherPriority.Background, null);

            // While the browse grid is open, closing is cancelled and the form is collapsed, so
            // the same instance can be reused by CTRL_R and F7.
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                SysFunc.SetControl(_frmSearch);
                _frmSearch.Visibility = Visibility.Collapsed;
            };
        }

        /// <summary>
        /// Chi tiết phát sinh của vật tư trong thẻ kho
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            // Adds the active row's ma_vt to a copy of the filter, runs procedure part 1 and shows
            // a detail grid whose summary lines hold opening, receipt, issue and closing values
            // read from the active row.
            string ma_vt = "";
            string ten_vt = "";
            string Condition = condition;
            if (oBrowse.ActiveRecord == null)
                return;

            DataRowView drv = oBrowse.ActiveRecord.DataItem as DataRowView;
            if (oBrowse.ActiveRecord.Cells["ma_vt"].Value != null)
                ma_vt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
            ten_vt = (M_LAN.Equals("V") ? oBrowse.ActiveRecord.Cells["ten_vt"].Value.ToString().Trim() : oBrowse.ActiveRecord.Cells["ten_vt2"].Value.ToString().Trim());
            // Single quotes are doubled for SQL, so A'1 becomes 'A''1'.
            Condition += " AND ma_vt = '" + ma_vt.Replace("'", "''") + "'";
            string sDetail = "";
            try
            {
                // The clone keeps the saved Kieu_in and dates; only @Store and @Condition change.
                SqlCommand sqlcmd = cmd.Clone();
                sqlcmd.Parameters["@Store"].Value = CommandInfo["store_proc"].ToString().Split('|')[1];
                sqlcmd.Parameters["@Condition"].Value = Condition;
                DataSet dsChiTiet = StartupBase.SysObj.ExcuteReader(sqlcmd);
                dsChiTiet.Tables[0].TableName = "tbDetail";
                if (dsChiTiet != null && dsChiTiet.Tables.Count > 0)
                {
                    FormBrowse oBrowseDetail = new FormBrowse(StartupBase.SysObj, dsChiTiet.Tables["tbDetail"].DefaultView, sDetail);
                    oBrowseDetail.frmBrw.EscToClose = true;
                    oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowseDetail.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiet p.sinh cua " : "Details arising of ") + ma_vt + " - " + ten_vt);
                    oBrowseDetail.frmBrw.LanguageID = "INSO1T_3";

                    // Each stage adds a label in dien_giai and then two value rows, one for the
                    // quantity and amount columns and one for the gia_nt, tien_nt_n and tien_nt_x
                    // columns, in the order opening, receipt, issue, closing.
                    oBrowseDetail.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                    {
                        SourceFieldName = "dien_giai",
                        StringFormat = (M_LAN.Equals("V") ? "Tồn đầu kỳ:" : "Opening stock:"),
                        Calculator = new ValueSummaryCalculator()
                    });
                    oBrowseDetail.AddValueSummary(new string[] { "gia", "sl_nhap", "tien_nhap", "sl_xuat", "tien_xuat" },
                        new string[] { drv["gia_dau"].ToString(), drv["ton_dau"].ToString(), drv["du_dau"].ToString(), "0", "0" });
                    oBrowseDetail.AddValueSummary(new string[] { "gia_nt", "tien_nt_n", "tien_nt_x" },
                        new string[] { drv["gia_dau_nt"].ToString(), drv["du_dau_nt"].ToString(), "0" });

                    oBrowseDetail.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                    {
                        SourceFieldName = "dien_giai",
                        StringFormat = (M_LAN.Equals("V") ? "Nhập trong kỳ:" : "Receipt in period:"),
                        Calculator = new ValueSummaryCalculator()
                    });

                    // Average receipt price is amount over quantity, for example tien_nhap 1500
                    // and sl_nhap 10 give 150; a quantity of zero leaves 0 and avoids a division
                    // by zero.
                    decimal gia = 0;
                    decimal gia_nt = 0;
                    if (Convert.ToDecimal(drv["sl_nhap"]) != 0)
                    {
                        gia = Convert.ToDecimal(drv["tien_nhap"]) / Convert.ToDecimal(drv["sl_nhap"]);
                        gia_nt = Convert.ToDecimal(drv["tien_nt_n"]) / Convert.ToDecimal(drv["sl_nhap"]);
                    }
                    // A single space blanks the issue columns on the receipt line.
                    oBrowseDetail.AddValueSummary(new string[] { "gia", "sl_nhap", "tien_nhap", "sl_xuat", "tien_xuat" },
                        new string[] { gia.ToString(), drv["sl_nhap"].ToString(), drv["tien_nhap"].ToString(), " ", " " });
                    oBrowseDetail.AddValueSummary(new string[] { "gia_nt", "tien_nt_n", "tien_nt_x" },
                        new string[] { gia_nt.ToString(), drv["tien_nt_n"].ToString(), " " });

                    oBrowseDetail.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                    {
                        SourceFieldName = "dien_giai",
                        StringFormat = (M_LAN.Equals("V") ? "Xuất trong kỳ:" : "Issue in period:"),
                        Calculator = new ValueSummaryCalculator()
                    });
                    decimal gia_x = 0;
                    decimal gia_ntx = 0;
                    // Same rule for issues: tien_xuat 900 and sl_xuat 6 give 150, and a quantity
                    // of zero leaves 0.
                    if (Convert.ToDecimal(drv["sl_xuat"]) != 0)
                    {
                        gia_x = Convert.ToDecimal(drv["tien_xuat"]) / Convert.ToDecimal(drv["sl_xuat"]);
                        gia_ntx = Convert.ToDecimal(drv["tien_nt_x"]) / Convert.ToDecimal(drv["sl_xuat"]);
                    }
                    oBrowseDetail.AddValueSummary(new string[] { "gia", "sl_nhap", "tien_nhap", "sl_xuat", "tien_xuat" },
                        new string[] { gia_x.ToString(), " ", " ", drv["sl_xuat"].ToString(), drv["tien_xuat"].ToString() });
                    oBrowseDetail.AddValueSummary(new string[] { "gia_nt", "tien_nt_n", "tien_nt_x" },
                        new string[] { gia_ntx.ToString(), " ", drv["tien_nt_x"].ToString() });

                    oBrowseDetail.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                    {
                        SourceFieldName = "dien_giai",
                        StringFormat = (M_LAN.Equals("V") ? "Tồn cuối kỳ:" : "Closing stock:"),
                        Calculator = new ValueSummaryCalculator()
                    });
                    // Closing values are read from the row; the issue and foreign-currency issue
                    // cells get "0".
                    oBrowseDetail.AddValueSummary(new string[] { "gia", "sl_nhap", "tien_nhap", "sl_xuat", "tien_xuat" },
                        new string[] { drv["gia_cuoi"].ToString(), drv["ton_cuoi"].ToString(), drv["du_cuoi"].ToString(), "0", "0" });
                    oBrowseDetail.AddValueSummary(new string[] { "gia_nt", "tien_nt_n", "tien_nt_x" },
                        new string[] { drv["gia_cuoi_nt"].ToString(), drv["du_cuoi_nt"].ToString(), "0" });

                    oBrowseDetail.ShowDialog();
                }
            }
            catch (Exception er)
            {
                ErrorLog.CatchMessage(er);
            }
        }

        /// <summary>
        /// Lấy link table chi tiết
        /// </summary>
        /// <param name="mau_bc">0- báo cáo mẫu dọc, 1- báo cáo mẫu ngang</param>
        private static string GetTableShow(int mau_bc, string kieu_in)
        {
            // Picks Vbrowse1 or Vbrowse2 when M_LAN is "V", otherwise Ebrowse1 or Ebrowse2, for
            // mau_bc 0 or 1. It then splits on '|' and takes part 0 for kieu_in "1" and part 1 for
            // any other value; for "x|y" and "2" it returns "y". Any other mau_bc leaves t_bw
            // null, and the indexing throws.
            string tbShow = string.Empty;
            string[] t_bw = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            t_bw = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            t_bw = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            t_bw = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            t_bw = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }

            if (kieu_in == "1")
                tbShow = t_bw[0];
            else
                tbShow = t_bw[1];

            return tbShow;
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // Pending grid edits are committed first so the last tag change is in the table before
            // filtering.
            if (oBrowse.ActiveRecord != null)
            {
                if (oBrowse.DataGrid.ActiveCell != null)
                    oBrowse.DataGrid.ActiveCell.EndEditMode();
                oBrowse.ActiveRecord.Update();
            }

            DataTable dsFilter = null;
            string Condition = condition;
            if (Kieu_in == "1")
            {
                // The first F7 stores "Table" in daTable; a later F7 finds DataSourceReport
                // cleared and puts the stored table back.
                if (DataSourceReport.Tables.Contains("Table"))
                    daTable = DataSourceReport.Tables["Table"]; //chi tiet
                if (!DataSourceReport.Tables.Contains("Table"))
                    DataSourceReport.Tables.Add(daTable);

                dsFilter = DataSourceReport.Tables["Table"].Copy();
                // The row filter followed by ToTable keeps only rows whose tag is 1.
                dsFilter.DefaultView.RowFilter = "tag=1";
                dsFilter = dsFilter.DefaultView.ToTable();

                // Tags are cleared in the grid after the selection has been copied.
                SelectAll(false);
                if (dsFilter.DefaultView.Count == 0)
                {//Chọn vật tư trước khi in
                    JalroTra.ExMessageBox.Show(2055, StartupBase.SysObj, "Chọn vật tư trước khi in!", "Thong bao", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
                // Builds an IN list; tagged rows A and B give " AND ma_vt in ('A','B')".
                Condition += " AND ma_vt in (";
                for (int i = 0; i < dsFilter.Rows.Count; i++)
                {
                    Condition += "'" + dsFilter.Rows[i]["ma_vt"].ToString().Replace("'", "''") + "'";
                    if (i != dsFilter.Rows.Count - 1) Condition += ",";
                }
                Condition += ")";
            }

            SqlCommand sqlcmd = new SqlCommand();
            // Procedure part 1 is named in the command text and receives three arguments, without
            // Kieu_in.
            sqlcmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate , @EndDate , @Condition";
            sqlcmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = startDate;
            sqlcmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = endDate;
            sqlcmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;

            FrmPrintSocthda frmPrint = new FrmPrintSocthda();
            if (Kieu_in == "1")
            {
                // The command runs twice, and the first and second result tables come from
                // separate runs.
                DataTable tbRpt01 = StartupBase.SysObj.ExcuteReader(sqlcmd).Tables[0].Copy();
                tbRpt01.TableName = "Table";

                DataTable tbRpt0X = StartupBase.SysObj.ExcuteReader(sqlcmd).Tables[1].Copy();
                tbRpt0X.TableName = "Table1";

                dsFilter.TableName = "tbFilter";
                // Clearing drops "Table" from the set, but daTable still holds it for the next F7.
                DataSourceReport.Tables.Clear();
                // A single header row for the printout: dates, warehouse, and the fields from the
                // search form.
                DataTable dt = new DataTable("tbInfo");
                dt.Columns.Add("StartDateTime"); dt.Columns.Add("EndDateTime");
                dt.Columns.Add("ma_kho"); dt.Columns.Add("ten_kho"); dt.Columns.Add("ten_kho2");
                dt.Columns.Add("ma_vt"); dt.Columns.Add("ten_vt"); dt.Columns.Add("ten_vt2");
                dt.Columns.Add("ngay_lap_the"); dt.Columns.Add("to_so"); dt.Columns.Add("ngay_ms");
                dt.Columns.Add("dvt"); dt.Columns.Add("tk_vt");

                // Values follow the column order above. Item fields are left empty, and ten_kho2
                // is read only when a warehouse code was entered and found.
                dt.Rows.Add(new object[]{_frmSearch.TxtStartDateTime.Text,_frmSearch.TxtEndDateTime.Text,
                    _frmSearch.txtKho.Text.Trim(),_frmSearch.lblTenKho.Text.Trim(),((string.IsNullOrEmpty(_frmSearch.txtKho.Text.Trim()) || _frmSearch.txtKho.RowResult == null)?"":
                    _frmSearch.txtKho.RowResult["ten_kho2"].ToString().Trim()),"","","",
                    _frmSearch.TxtNgayLapThe.Text,_frmSearch.TxtToSo.Text,
                    _frmSearch.TxtNgayMS.Text,"","",
                });
                // The set was just cleared, so this always adds tbInfo.
                if (!DataSourceReport.Tables.Contains("tbInfo"))
                    DataSourceReport.Tables.Add(dt);

                // The print set gets tbInfo, Table, Table1 and tbFilter in that order.
                frmPrint.DsPrint.Tables.Add(DataSourceReport.Tables["tbInfo"].Copy());
                frmPrint.DsPrint.Tables.Add(tbRpt01);
                frmPrint.DsPrint.Tables.Add(tbRpt0X);
                frmPrint.DsPrint.Tables.Add(dsFilter);
            }else
            {
                // This path prints every row of "Table", not only tagged ones, and reads tbInfo
                // from DataSourceReport.
                dsFilter = DataSourceReport.Tables["Table"].Copy();
                DataTable tbRpt0X = StartupBase.SysObj.ExcuteReader(sqlcmd).Tables[0].Copy();
                tbRpt0X.TableName = "Table1";

                frmPrint.DsPrint.Tables.Add(DataSourceReport.Tables["tbInfo"].Copy());
                frmPrint.DsPrint.Tables.Add(dsFilter);
                frmPrint.DsPrint.Tables.Add(tbRpt0X);                
              
                System.Data.DataColumn dtc1 = dsFilter.Columns["ma_vt"];
                System.Data.DataColumn dtc2 = tbRpt0X.Columns["ma_vt"];
                String relationName = "ma_vt_Relation";
                // Links ma_vt in the filter table as parent to ma_vt in the detail table as child;
                // false creates no constraints, so child rows without a matching parent are
                // allowed.
                DataRelation oRelation = new DataRelation(relationName, dtc1, dtc2, false);
                frmPrint.DsPrint.Relations.Add(oRelation);
            }

            // Opens the print form modally with the assembled data set.
            frmPrint.ShowDialog();
        }       
    }
}

/*
 * Shows a filter dialog, builds a stored-procedure command from its values, runs it and shows the
 * first result table in a FormBrowse grid. Keys and added toolbar buttons open further windows
 * from the active row: F5 lists the ledger lines for the row's account, Ctrl+F5 totals those lines
 * by tk_du, and F5 inside that window lists the lines for one tk_du. F7 previews a report, F11
 * filters rows, Ctrl+L shows the filter dialog again and Ctrl+R re-runs the query. State is shared
 * through fields: the result set, the command row, the date range, Ma_dvcs, the browse keys in
 * sFieldArrays, and tk, which Ctrl+F5 sets before detail_F5 reads it. Show must run first, because
 * every handler relies on the fields it fills.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using static JalroTra.Sys;
using static DalnoLio.DataExtensions;
using LorlaNor.SM.FormBrowse;
using SmReport;
using LorlaNor;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;

namespace Glcd199
{
    /// <summary>
    /// Entry class; the host calls Run, and Show then stays in modal windows until the process
    /// exits.
    /// </summary>
    public class StartUp : StartupBase
    {
        public StartUp()
        {
        }
        public static string TemplateId = "GLTCB99";
        /// <summary>
        /// Result set of the main query: table 0 feeds the grid, table 1 goes to the F7 report and
        /// GetSum, table 2 is read by GetSum when LoaiSc is not "0", and table 3, when present, is
        /// kept in dtHTKK. Ctrl+R replaces it.
        /// </summary>
        private static DataSet dsGlcd1;
        /// <summary>
        /// Command settings row read once in Show; later code reads its Title/Title2, parameter,
        /// store_proc, Vbrowse/Ebrowse, Bar/Bar2 and rep_file columns.
        /// </summary>
        private static DataRow drCommandInfo;
        private FormBrowse oBrowse;
        /// <summary>
        /// Kept in fields so detail_F5 can read the active row of the window that Ctrl+F5 opened.
        /// </summary>
        private static FormBrowse detailCtrlF5;
        private static DataTable dataDetailCtrlF5;
        /// <summary>
        ///Mẫu quyết định hiện tại
        /// </summary>
        public static string M_MAU_TT_QD = "";
        /// <summary>
        /// Parsed from cbmau_bc; when nonzero, Ctrl+F5 also reads and shows the _nt balance
        /// columns.
        /// </summary>
        private int nMau_bc_nt = 0;
        /// <summary>
        /// One-row header table; F7 puts a copy of it first in the report dataset.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Account of the main row active when Ctrl+F5 ran; detail_F5 filters on it, so it always
        /// refers to the last Ctrl+F5 window opened.
        /// </summary>
        private static string tk = "";
        /// <summary>
        /// Picks the table GetSum reads: "0" reads table 1, any other value reads table 2.
        /// </summary>
        public static string LoaiSc = "0";
        /// <summary>
        /// Unit code text plus "%", so "01" becomes "01%". The queries append a further '%', and
        /// the pattern still matches codes that start with 01; blank text matches every unit.
        /// </summary>
        public static string Ma_dvcs = "%";
        public static string Parameter = "0";
        /// <summary>
        /// Set in GenSql when lblgccdkt is checked. While true, FieldLayoutInitialized leaves the
        /// ma_cdkt, ts_nv and khong_am columns visible.
        /// </summary>
        private static bool iscdkt = false;
        /// <summary>
        /// Rebuilt by each GenSql call and run by Show and by Ctrl+R.
        /// </summary>
        public static SqlCommand cmdQuery;
        /// <summary>
        /// Text of txtluy_ke. "0" hides the lk_ and period columns in the grid, and GenSql parses
        /// it with int.Parse, so non-numeric text throws a FormatException there.
        /// </summary>
        private string luy_ke = "0";
        public static string M_TT_QD = "";
        /// <summary>
        /// Sets the namespace before Show, then opens the screen for the menu id the host supplied.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glcd199";
            Show(StartupBase.Menu_Id);
        }

        /// <summary>
        /// Pipe-split browse setting. Element 0 keys the main grid, element 1 the F5 detail windows
        /// and element 2 the Ctrl+F5 window, so the setting needs at least three parts before
        /// Ctrl+F5 can open.
        /// </summary>
        private static string[] sFieldArrays;
        /// <summary>
        /// Date range taken from the dialog in GenSql; each drill-down query writes it into the SQL
        /// as yyyyMMdd text.
        /// </summary>
        public static DateTime _ngay_ct1;
        public static DateTime _ngay_ct2;
        public static string M_VERSION_HTKK = "";
        public static DataTable dtHTKK;
        /// <summary>
        /// Filter dialog created once in Show and kept open in the background. Ctrl+L shows this
        /// same instance again, and GenSql reads its controls each time.
        /// </summary>
        private Glcd1Loc loc;

        /// <summary>
        /// Builds the header table, runs the dialog and the query, then wires and shows the grid.
        /// The process exits when either the dialog is cancelled or the grid closes.
        /// </summary>
        private void Show(string id)
        {
            // Read first, because titles, the procedure name and the browse keys all come from
            // this row.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            //Khai báo bảng chứa thông tin header
            dtInfo = new DataTable("tblInfo");
            // The header table gets exactly one row. Its dates and signatory names are filled only
            // after the query has run.
            dtInfo.Columns.Add(new DataColumn("tk", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT2"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD2"));
            dtInfo.Rows.Add(dtInfo.NewRow());

            //Thay vào các tham số cào báo cáo
            Parameter = drCommandInfo["parameter"].ToString().Trim();
            // A blank parameter is stored as "0".
            if (Parameter == "") Parameter = "0";
            loc = new Glcd1Loc();
            // Gives the dialog a reference to this instance.
            loc.XuLy = this;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            // When the dialog is closed without confirming, ShowDialog does not return true and
            // the whole process ends.
            if (!(bool)loc.ShowDialog())
                Environment.Exit(0);
            M_VERSION_HTKK = (string)SysObj.GetOption("M_VER_HTKK_NEW");

            luy_ke = loc.txtluy_ke.Text.Trim();
            // GenSql must run after the dialog closes, because it reads the dialog's chosen dates,
            // unit and luy_ke.
            GenSql();
            dsGlcd1 = Sql.ExcuteReader(cmdQuery);
            // A fourth result table, when returned, is kept separately in dtHTKK.
            if (dsGlcd1.Tables.Count > 3)
                dtHTKK = dsGlcd1.Tables[3];
            // An empty result ends the process before the grid is built.
            if (dsGlcd1 == null || dsGlcd1.Tables.Count == 0)
                Environment.Exit(0);

            // Report form chosen in the dialog; 0 selects the *browse1 settings below and any
            // other value selects *browse2.
            nMau_bc_nt = int.Parse(loc.cbmau_bc.Value.ToString());
            dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
            dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;
            dtInfo.Rows[0]["M_TEN_KTT"] = SysObj.GetOption("M_TEN_KTT").ToString();
            dtInfo.Rows[0]["M_TEN_KTT2"] = SysObj.GetOption("M_TEN_KTT2").ToString();
            dtInfo.Rows[0]["M_TEN_GD"] = SysObj.GetOption("M_TEN_GD").ToString();
            dtInfo.Rows[0]["M_TEN_GD2"] = SysObj.GetOption("M_TEN_GD2").ToString();
            // Danh sách các thuộc tinh browser cần so sánh khi truy vấn Ctrl R
            if (M_LAN == "V")
                if (int.Parse(loc.cbmau_bc.Value.ToString()) == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (int.Parse(loc.cbmau_bc.Value.ToString()) == 0)
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            // The first element of the pipe list is the key field of the main browse.
            string key = sFieldArrays[0];

            // The grid is bound to table 0's DefaultView, so F11 and Ctrl+R can change its
            // RowFilter and its data source later.
            oBrowse = new FormBrowse(SysObj, dsGlcd1.Tables[0].DefaultView, key);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.CTRL_F5 += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            // Record fixing and filtering are turned off while the grid builds; DataGrid_Loaded
            // turns them back on once the application is idle.
            oBrowse.DataGrid.FieldLayoutSettings.AllowRecordFixing = AllowRecordFixing.None;
            oBrowse.DataGrid.FieldSettings.AllowRecordFiltering = false;

            // The Ctrl+F5 button goes in only if the toolbar is found by name.
            object btnObj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (btnObj != null)
            {
                ToolBar tbReport = (btnObj as ToolBar);
                ToolBarButton b = new ToolBarButton();
                b.BorderBrush = Brushes.Transparent;
                b.Name = "btnXemct";
                b.Text = M_LAN.Equals("V") ? "Xem tổng phát sinh theo tk đ.ứng" : "Total amount by reference account";
                b.ToolTip = "Ctrl + F5";
                b.ImagePath = @"Images\View.png";
                b.Click += new RoutedEventHandler(newButton_Click);
                // Inserting at 3 shifts later items by one, so index 6 below is the item that was
                // at 5 before. The export button then goes in at 6, which moves that renamed item
                // to 7.
                tbReport.Items.Insert(3, b);
                (tbReport.Items[6] as ToolBarButton).Text = "Lọc";
                (tbReport.Items[6] as ToolBarButton).ImagePath = @"Images\Search.png";
                {
                    ToolBarButton btnExportXml = new ToolBarButton();
                    btnExportXml.BorderBrush = Brushes.Transparent;
                    btnExportXml.Name = "btnF4";
                    btnExportXml.Text = "Xuất XML";
                    btnExportXml.ToolTip = "F4";
                    btnExportXml.ImagePath = @"Images\AddNew.png";
                    btnExportXml.Click += new RoutedEventHandler(exportXml_Click);
                    // Export is disabled when the lblgccdkt option was chosen in the dialog.
                    btnExportXml.IsEnabled = !(loc.lblgccdkt.IsChecked == true);
                    tbReport.Items.Insert(6, btnExportXml);
                }
            }
            // Adds the total label row before the window opens.
            UpdateSummary();
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim()); ;
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Glcd199Browse";
            // Modal; the process exits when the grid window closes.
            oBrowse.ShowDialog();
            Environment.Exit(0);
        }

        public void GenSql()
        {
            // The dates go through ToString and DateTime.Parse, so both steps use the current
            // culture.
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            Ma_dvcs = loc.txtMaDVCS.Text.Trim() + "%";
            luy_ke = loc.txtluy_ke.Text.Trim();
            if (loc.lblgccdkt.IsChecked == true)
            {
                // Switches on the extra columns that FieldLayoutInitialized would otherwise hide.
                iscdkt = true;
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[1]);
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                // Throws if no row is selected in cboChon_mau, because the cast gives null.
                cmdQuery.Parameters.Add("@mau_bc", SqlDbType.VarChar).Value = (loc.cboChon_mau.SelectedItem as DataRowView)["file_maubc"].ToString().Trim();
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text + "%";
                // luy_ke must parse as an integer for either branch.
                cmdQuery.Parameters.Add("@luy_ke", SqlDbType.VarChar).Value = int.Parse(luy_ke);
            }
            else
            {
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[0]);
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text + "%";
                cmdQuery.Parameters.Add("@luy_ke", SqlDbType.Int).Value = int.Parse(luy_ke);
            }
        }

        /// <summary>
        /// Toolbar export button; runs the same path as F4.
        /// </summary>
        void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Opens the Gltcd1F4 window modally, titled from the Bar or Bar2 setting by language.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            Gltcd1F4 frm = new Gltcd1F4();
            if (M_LAN == "V")
                frm.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                frm.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            frm.ShowDialog();
        }

        /// <summary>
        /// Shows the kept filter dialog again instead of creating a new one. Confirming it does not
        /// requery here; Ctrl+R then runs GenSql with the new values.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;

            loc.Visibility = Visibility.Visible;
            // Focus is set at Background priority, so it happens after the window has become
            // visible.
            loc.Dispatcher.BeginInvoke(new Action(() => { loc.txtNgay_ct1.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            // Closing is cancelled and the dialog is hidden, so the same instance and its values
            // stay usable. Each Ctrl+L adds one more handler of this kind.
            loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Puts the total label in ten_tk or ten_tk2, matching the language. Callers clear the
        /// summaries first, so the label is not added twice.
        /// </summary>
        private void UpdateSummary()
        {
            oBrowse.AddValueSummary(
            new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2" },
            new string[] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });
        }

        /// <summary>
        /// Runs once, then removes itself. It sets bold rows and re-enables the grid options
        /// switched off in Show.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            // Weight is set again whenever the visible records change, because only records with a
            // presenter can be styled.
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        // Records without a presenter are skipped; every data row must have a
                        // "bold" column.
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);
                        //HARD CODE : SET BOLD TẠI SỐ DƯ ĐẦU KỲ , . . Khu vực bên trên lưới báo cáo
                        if (recordPresenter != null
                            && record.RecordType == RecordType.DataRecord
                            && (record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            recordPresenter.FontWeight = FontWeights.Bold;
                        else
                            if (recordPresenter != null
                            && record.RecordType == RecordType.DataRecord)
                            recordPresenter.FontWeight = FontWeights.Normal;
                    }
                }
            };
            // At ApplicationIdle the grid has finished loading, so turning fixing and filtering on
            // here undoes the settings made before the first layout.
            grid.Dispatcher.BeginInvoke(new Action(() =>
            {
                oBrowse.DataGrid.FieldLayoutSettings.AllowRecordFixing = AllowRecordFixing.Near;
                oBrowse.DataGrid.FieldSettings.AllowRecordFiltering = true;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            ((FrameworkElement)sender).Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        /// <summary>
        /// Toolbar button inserted in Show; runs the same path as Ctrl+F5.
        /// </summary>
        void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_CTRL_F5(null, null);
        }

        /// <summary>
        /// Totals the ct00 lines for the active row's account, grouped by tk_du. A summary above
        /// the grid shows opening balance, period total and closing balance.
        /// </summary>
        void oBrowse_CTRL_F5(object sender, EventArgs e)
        {
            // Returns when nothing is active; below, the row's tk becomes the account filter and
            // is saved in the field for detail_F5.
            if (oBrowse.ActiveRecord == null) return;
            string key = sFieldArrays[2];
            if (oBrowse.DataGrid.ActiveRecord == null) return;
            DataRow drOld = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            tk = drOld["tk"].ToString().Trim();
            // SELECT INTO with IDENTITY numbers the grouped rows in stt, and the second SELECT
            // returns them. The LIKE filters match prefixes, so tk "111" also takes lines of
            // "1111".
            string sql = @"SELECT IDENTITY(INT,1,1) as stt, c.tk_du, MAX(d.ten_tk) ten_tk,MAX(d.ten_tk2) ten_tk2, 
                                        SUM(c.ps_no) ps_no, SUM(c.ps_no_nt) ps_no_nt, 
                                        SUM(c.ps_co) ps_co, SUM(c.ps_co_nt) ps_co_nt 
                                       INTO #tmp 
                FROM ct00 c LEFT JOIN dmtk d on c.tk_du = d.tk
                WHERE c.ngay_ct BETWEEN '{0}' AND '{1}' 
                AND c.tk LIKE @tk + '%' AND c.ma_dvcs LIKE @ma_dvcs + '%'  "+
            " GROUP BY c.tk_du; SELECT * FROM #tmp;";
            // Only the dates are written into the SQL text, as yyyyMMdd; tk and unit are passed as
            // parameters.
            sql = string.Format(sql, _ngay_ct1.ToString("yyyyMMdd"), _ngay_ct2.ToString("yyyyMMdd"));
            SqlCommand cmdDetail = new SqlCommand(sql);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            dataDetailCtrlF5 = Sql.ExcuteReader(cmdDetail).Tables[0];
            detailCtrlF5 = new FormBrowse(SysObj, dataDetailCtrlF5.DefaultView, key);
            detailCtrlF5.F5 += new FormBrowse.GridKeyUp_F5(detail_F5);

            detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau("Tổng hợp ps theo tài khoản đối ứng của tk " + tk);
            if (M_LAN != "V")
                detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau("Total amount of account " + tk);
            object ObjPs_no, ObjPs_co, ObjPs_no_nt, ObjPs_co_nt;
            // The period totals are computed from the grouped rows on the client, not read from
            // the main row.
            ObjPs_no = dataDetailCtrlF5.Compute("SUM(ps_no)", "");
            ObjPs_co = dataDetailCtrlF5.Compute("SUM(ps_co)", "");
            ObjPs_no_nt = dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "");
            ObjPs_co_nt = dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "");
            // Opening and closing balances come from the active row of the main grid, not from
            // this query.
            decimal no_dk = GetDu("no_dk");
            decimal co_dk = GetDu("co_dk");
            decimal no_ck = GetDu("no_ck");
            decimal co_ck = GetDu("co_ck");
            decimal no_dk_nt = 0, co_dk_nt = 0, no_ck_nt = 0, co_ck_nt = 0;
            if (nMau_bc_nt != 0)
            {
                no_dk_nt = GetDu("no_dk_nt");
                co_dk_nt = GetDu("co_dk_nt");
                no_ck_nt = GetDu("no_ck_nt");
                co_ck_nt = GetDu("co_ck_nt");
            }
            // Debit and credit are netted into one side. Example: no_dk 500 and co_dk 200 give
            // debit 300 and credit 0; no_dk 100 and co_dk 400 give -300, which becomes credit 300
            // and debit 0. Equal values leave both zero.
            no_dk -= co_dk;
            no_ck -= co_ck;
            no_dk_nt -= co_dk_nt;
            no_ck_nt -= co_ck_nt;
            if (no_dk > 0) co_dk = 0;
            else
            {
                co_dk = -no_dk;
                no_dk = 0;
            }
            if (no_ck > 0) co_ck = 0;
            else
            {
                co_ck = -no_ck;
                no_ck = 0;
            }
            if (no_dk_nt > 0) co_dk_nt = 0;
            else
            {
                co_dk_nt = -no_dk_nt;
                no_dk_nt = 0;
            }
            if (no_ck_nt > 0) co_ck_nt = 0;
            else
            {
                co_ck_nt = -no_ck_nt;
                no_ck_nt = 0;
            }
            //Số dư đầu kỳ
            detailCtrlF5.AddValueSummary(
                new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2" },
                new string[] { M_LAN == "V"
                ?
                "Số dư "+ (no_dk > 0 ? "nợ " : co_dk > 0 ? "có " : "")+ "đầu kỳ:"
                : no_dk > 0
                        ? "Opening debit balance" : co_dk > 0
                        ? "Opening credit balance:" : "Opening balance:" }
            );
            //Tổng phát sinh trong kỳ
            detailCtrlF5.AddValueSummary(
                new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2" },
                new string[] { M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" }
            );
            //Số dư cuối kỳ
            detailCtrlF5.AddValueSummary(
                new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2" },
                new string[] { M_LAN == "V" ? "Số dư "
                + (no_ck > 0 ? "nợ " : co_ck > 0 ? "có " : "")
                + "cuối kỳ:" : no_ck > 0
                ? "Closing debit balance"
                : co_ck > 0 ? "Closing credit balance:" : "Closing balance:" }
            );
            // TỔNG HÀNG TẠI TIÊU ĐỀ
            //dòng số dư đầu kỳ
            detailCtrlF5.AddValueSummary(
            new string[] { "ps_no", "ps_co" },
            new string[] { no_dk.ToString(Option.M_IP_TIEN), co_dk.ToString(Option.M_IP_TIEN) });
            //dòng tổng phát sinh trong kỳ
            detailCtrlF5.AddValueSummary(
            new string[] { "ps_no", "ps_co" },
            new string[] { (ObjPs_no.ToDec()).ToString(Option.M_IP_TIEN), (ObjPs_co.ToDec()).ToString(Option.M_IP_TIEN) });
            //dòng số dư cuối kỳ
            detailCtrlF5.AddValueSummary(
            new string[] { "ps_no", "ps_co" },
            new string[] { no_ck.ToString(Option.M_IP_TIEN), co_ck.ToString(Option.M_IP_TIEN) });
            //nguyên tệ
            if (nMau_bc_nt != 0)
            {
                // The _nt rows are added only when the report form is nonzero and use the
                // M_IP_TIEN_NT format; otherwise their values stay zero and are not shown.
                detailCtrlF5.AddValueSummary(
                new string[] { "ps_no_nt", "ps_co_nt" },
                new string[] { no_dk_nt.ToString(Option.M_IP_TIEN_NT), co_dk_nt.ToString(Option.M_IP_TIEN_NT) }
                );

                detailCtrlF5.AddValueSummary(
                new string[] { "ps_no_nt", "ps_co_nt" },
                new string[] { (ObjPs_no_nt.ToDec()).ToString(Option.M_IP_TIEN_NT), (ObjPs_co_nt.ToDec()).ToString(Option.M_IP_TIEN_NT) }
                );

                detailCtrlF5.AddValueSummary(
                new string[] { "ps_no_nt", "ps_co_nt" },
                new string[] { no_ck_nt.ToString(Option.M_IP_TIEN_NT), co_ck_nt.ToString(Option.M_IP_TIEN_NT) }
                );
            }

            // F5 in this window, handled by detail_F5, lists the lines behind its active row.
            detailCtrlF5.frmBrw.LanguageID = "Glcd199CtrlF5";
            detailCtrlF5.ShowDialog();
        }

        /// <summary>
        /// Reads a decimal from a cell of the main grid's active record. It returns 0 when there is
        /// no active record or the cell is null or DBNull; a non-decimal value throws on the cast.
        /// </summary>
        private decimal GetDu(string fieldName)
        {
            if (oBrowse.ActiveRecord == null) return 0;
            object value = oBrowse.ActiveRecord.Cells[fieldName].Value;
            if (value == null || value is System.DBNull) return 0;
            return (decimal)value;
        }

        /// <summary>
        /// Lists the ct00 lines whose tk starts with the saved tk and whose tk_du starts with the
        /// active tk_du of the Ctrl+F5 window. Returns when the active record there is not a data
        /// record.
        /// </summary>
        void detail_F5(object sender, EventArgs e)
        {
            string key = sFieldArrays[1];
            if (!(detailCtrlF5.DataGrid.ActiveRecord is DataRecord)) return;
            string tk_du = ((detailCtrlF5.DataGrid.ActiveRecord as DataRecord).Cells["tk_du"].Value).ToString();
            // The ORDER BY sets the stt numbering: date, document order from dmct, number and
            // line, with debit lines before credit lines.
            string sql = @"SELECT identity(int,1,1) stt, 
                    ct.stt_rec, 
                    ct.stt_rec0,
                    ct.ma_ct, ct.ngay_ct, ct.so_ct,
                    ct.dien_giai, ct.tk, ct.tk_du, ct.ma_kh, ct.ma_vv,
                    ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, 
                    ct.ma_nt, ct.ty_gia,
                    dmct.ma_ct_in AS ma_ct0,                    
                    dmkh.ten_kh, dmkh.ten_kh2, ct.ma_dvcs, ct.ma_qs
                     INTO #tmp
               FROM ct00 ct 
                    LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct 
                    LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh
                WHERE ct.ngay_ct BETWEEN '{0}' AND '{1}' AND ct.tk LIKE @tk + '%' AND ct.tk_du LIKE @tk_du + '%' AND ct.ma_dvcs LIKE @ma_dvcs + '%' "+
                @"ORDER BY ct.ngay_ct, 
                         dmct.stt_ct_nkc, 
                         ct.so_ct, 
                         ct.stt_rec, 
                         ct.stt_rec0,
                         CASE WHEN ps_no > 0 THEN 0 ELSE 1 END, 
                         tk, tk_du, 
                         ma_vv; SELECT * FROM #tmp";
            sql = string.Format(sql, _ngay_ct1.ToString("yyyyMMdd"), _ngay_ct2.ToString("yyyyMMdd"));
            SqlCommand cmdDetail = new SqlCommand(sql);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmdDetail.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = tk_du;
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            DataTable dtDetail = Sql.ExcuteReader(cmdDetail).Tables[0];
            FormBrowse brwDetail = new FormBrowse(SysObj, dtDetail.DefaultView, key);

            brwDetail.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của tài khoản " + tk + " đối ứng với tk " + tk_du);
            if (M_LAN != "V")
                brwDetail.frmBrw.Title = "Details of account " + tk + " reference to account " + tk_du;
            brwDetail.frmBrw.LanguageID = "Glcd199DeatilF5";
            brwDetail.ShowDialog();
        }

        /// <summary>
        /// Hides or shows columns by option. Ctrl+R calls it directly with null args; e is not
        /// read, so that works.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid xamDataGrid = sender as XamDataGrid;
            if (!iscdkt)
            {
                // These fields must exist in the layout, or the indexer throws.
                xamDataGrid.FieldLayouts[0].Fields["ma_cdkt"].Visibility = System.Windows.Visibility.Collapsed;
                xamDataGrid.FieldLayouts[0].Fields["ts_nv"].Visibility = System.Windows.Visibility.Collapsed;
                xamDataGrid.FieldLayouts[0].Fields["khong_am"].Visibility = System.Windows.Visibility.Collapsed;
            }
            // Each prefix is both hidden and shown, so a Ctrl+R that changes luy_ke also updates
            // columns already laid out.
            if (luy_ke == "0")
            {
                for (int i = 0; i < xamDataGrid.FieldLayouts[0].Fields.Count; i++)
                {
                    Field f = xamDataGrid.FieldLayouts[0].Fields[i];
                    if (f.Name.StartsWith("lk_") || f.Name.StartsWith("ps_no1") || f.Name.StartsWith("ps_co1") || f.Name.StartsWith("no_dn") || f.Name.StartsWith("co_dn") || f.Name.StartsWith("ps_no_nt1") || f.Name.StartsWith("ps_co_nt1"))
                    {
                        f.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            else
            {
                for (int i = 0; i < xamDataGrid.FieldLayouts[0].Fields.Count; i++)
                {
                    Field f = xamDataGrid.FieldLayouts[0].Fields[i];
                    if (f.Name.StartsWith("lk_") || f.Name.StartsWith("ps_no1") || f.Name.StartsWith("ps_co1") || f.Name.StartsWith("no_dn") || f.Name.StartsWith("co_dn") || f.Name.StartsWith("ps_no_nt1") || f.Name.StartsWith("ps_co_nt1"))
                    {
                        f.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one field from the first row of table 1 or table 2, picked by LoaiSc; null or
        /// DBNull gives 0. The chosen table must have at least one row.
        /// </summary>
        private decimal GetSum(string fieldName)
        {
            object value = null;
            if (LoaiSc.ToString().Trim().Equals("0"))
            {
                value = dsGlcd1.Tables[1].Rows[0][fieldName];
            }
            else
            {
                value = dsGlcd1.Tables[2].Rows[0][fieldName];
            }

            if (value == null || value is System.DBNull) return 0;
            return (decimal)value;
        }

        /// <summary>
        /// Re-runs the query with the dialog's current values, rebinds the grid and tries to keep
        /// the same record index active.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            GenSql();
            DataSet dsRecord = Sql.ExcuteReader(cmdQuery);

            if (dsGlcd1 == null || dsRecord == null) return;

            DataTable dataTable;
            string filterString = dsGlcd1.Tables[0].DefaultView.RowFilter;

            DataRecord currentRecord = oBrowse.ActiveRecord;

            int activeIndex = 0;
            if (currentRecord != null)
                activeIndex = currentRecord.Index;

            // Tables beyond the new result's count move from the old set into the new one. A
            // DataTable can belong to only one DataSet, so it is removed before it is added.
            // Example: 4 old tables and 2 new: tables 2 and 3 move, i stays 2 as RemoveAt shifts
            // them, and the loop stops at count 2.
            for (int i = dsRecord.Tables.Count; i < dsGlcd1.Tables.Count; )
            {
                dataTable = dsGlcd1.Tables[i];
                dsGlcd1.Tables.RemoveAt(i);
                dsRecord.Tables.Add(dataTable);
            }

            dsGlcd1 = dsRecord;
            oBrowse.DataGrid.DataSource = dsGlcd1.Tables[0].DefaultView;
            // Summaries are cleared and rebuilt, so labels are not duplicated on the new view.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();

            // The old index is restored only if it still exists; otherwise the record chosen by
            // SetActiveRecord stays active.
            if (activeIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[activeIndex];

            UpdateSummary();
            // Applied again because the dialog may have changed luy_ke or lblgccdkt before this
            // query.
            DataGrid_FieldLayoutInitialized(oBrowse.DataGrid, null);
        }
        #region F5
        /// <summary>
        /// Lists the ct00 lines for the active main row's account within the date range and unit,
        /// with opening balance, period total and closing balance from that row.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            string key = sFieldArrays[1];
            DataRecord r = oBrowse.DataGrid.ActiveRecord as DataRecord;
            // Returns when the active record is not a data row.
            if (r == null || r.DataItem == null) return;
            DataRowView row = r.DataItem as DataRowView;
            string sql =
            @"SELECT IDENTITY(INT, 1, 1) as stt, ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct,
			ct.dien_giai, ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia, 
			ct.ma_kh, ct.ma_vv,ct.ps_no, ct.ps_no_nt, ct.ps_co, 
			ct.ps_co_nt, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2, ct.ma_dvcs, ct.ma_qs  INTO #tmp
            FROM ct00 ct  
			LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct  
			LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh
            WHERE ct.ngay_ct BETWEEN '{0}' AND '{1}' AND ct.tk LIKE @tk + '%' AND ct.ma_dvcs LIKE @ma_dvcs + '%' 
            ORDER BY ct.ngay_ct, 
              dmct.stt_ct_nkc, 
              ct.so_ct, 
              ct.stt_rec, 
              ct.stt_rec0,
              CASE WHEN ps_no > 0 THEN 0 ELSE 1 END; SELECT * FROM #tmp order by stt";

            // The dates are written into the text as yyyyMMdd; the account and unit are passed as
            // parameters.
            sql = string.Format(sql, _ngay_ct1.ToString("yyyyMMdd"), _ngay_ct2.ToString("yyyyMMdd"));
            SqlCommand cmdDetail = new SqlCommand(sql);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = row["tk"].ToString().Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            DataTable tblBrowseDate = Sql.ExcuteReader(cmdDetail).Tables[0];
            FormBrowse brwBrowse = new FormBrowse(SysObj, tblBrowseDate.DefaultView, key);


            brwBrowse.frmBrw.Title = SysFunc.Cat_Dau("Sổ chi tiết của tk " + row["tk"].ToString().Trim());
            if (M_LAN != "V")
                brwBrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of account " + row["tk"].ToString().Trim());
            object no_dk, co_dk, no_dk_nt, co_dk_nt, no_ck, co_ck, no_ck_nt, co_ck_nt;
            decimal ps_no, ps_co, ps_no_nt, ps_co_nt;

            // Table 0 must have the no_dk, co_dk, no_ck, co_ck columns and their _nt forms, or
            // these lookups throw.
            no_dk = row["no_dk"];
            decimal t_no_dk = no_dk is DBNull || no_dk == null ? 0 : no_dk.ToDec();
            co_dk = row["co_dk"];
            decimal t_co_dk = co_dk is DBNull || co_dk == null ? 0 : co_dk.ToDec();
            // Nets to one side. Example: debit 700 and credit 200 give 500 and 0; equal values
            // reach the else branch and both become 0.
            if (t_no_dk > t_co_dk) { t_no_dk -= t_co_dk; t_co_dk = 0; }
            else { t_co_dk -= t_no_dk; t_no_dk = 0; }

            no_dk_nt = row["no_dk_nt"];
            decimal t_no_dk_nt = no_dk_nt is DBNull || no_dk_nt == null ? 0 : no_dk_nt.ToDec();
            co_dk_nt = row["co_dk_nt"];
            decimal t_co_dk_nt = co_dk_nt is DBNull || co_dk_nt == null ? 0 : co_dk_nt.ToDec();
            if (t_no_dk_nt > t_co_dk_nt) { t_no_dk_nt -= t_co_dk_nt; t_co_dk_nt = 0; }
            else { t_co_dk_nt -= t_no_dk_nt; t_no_dk_nt = 0; }

            //số dư đầu kỳ
            brwBrowse.AddValueSummary(
            new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
            new string[] { M_LAN == "V"
            ?
            "Số dư " + (t_no_dk > 0 ? "nợ " : t_co_dk > 0 ? "có " : "") +"đầu kỳ:"
            : t_no_dk > 0 ? "Opening debit balance:" : t_co_dk > 0 ? "Opening credit balance:" : "Opening balance:",
            t_no_dk.ToString(Option.M_IP_TIEN), 
            t_co_dk.ToString(Option.M_IP_TIEN),
            t_no_dk_nt.ToString(Option.M_IP_TIEN_NT), 
            t_co_dk_nt.ToString(Option.M_IP_TIEN_NT) }
            );

            //dòng tông phát sinh
            ps_no = ((DataTable)tblBrowseDate).Compute("Sum(ps_no)", "").ToDec();
            ps_co = ((DataTable)tblBrowseDate).Compute("Sum(ps_co)", "").ToDec();
            ps_no_nt = ((DataTable)tblBrowseDate).Compute("Sum(ps_no_nt)", "").ToDec();
            ps_co_nt = ((DataTable)tblBrowseDate).Compute("Sum(ps_co_nt)", "").ToDec();
            brwBrowse.AddValueSummary(
            new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
            new string[] { M_LAN == "V" ? "Số phát sinh trong kỳ:" : "Total arising amount:", ps_no.ToString(Option.M_IP_TIEN), ps_co.ToString(Option.M_IP_TIEN), ps_no_nt.ToString(Option.M_IP_TIEN_NT), ps_co_nt.ToString(Option.M_IP_TIEN_NT) }
            );

            //Số dư cuối kỳ
            no_ck = row["no_ck"];
            decimal t_no_ck = no_ck is DBNull || no_ck == null ? 0 : no_ck.ToDec();
            co_ck = row["co_ck"];
            decimal t_co_ck = co_ck is DBNull || co_ck == null ? 0 : co_ck.ToDec();
            if (t_no_ck > t_co_ck) { t_no_ck -= t_co_ck; t_co_ck = 0; }
            else { t_co_ck -= t_no_ck; t_no_ck = 0; }

            no_ck_nt = row["no_ck_nt"];
            decimal t_no_ck_nt = no_ck_nt is DBNull || no_ck_nt == null ? 0 : no_ck_nt.ToDec();
            co_ck_nt = row["co_ck_nt"];
            decimal t_co_ck_nt = co_ck_nt is DBNull || co_ck_nt == null ? 0 : co_ck_nt.ToDec();
            if (t_no_ck_nt > t_co_ck_nt) { t_no_ck_nt -= t_co_ck_nt; t_co_ck_nt = 0; }
            else { t_co_ck_nt -= t_no_ck_nt; t_no_ck_nt = 0; }
            brwBrowse.AddValueSummary(
            new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
            new string[] { M_LAN == "V" 
                ? "Số dư " + (t_no_ck > 0 ? "nợ " : t_co_ck > 0 ? "có " : "")+"cuối kỳ:" 
                : t_no_ck > 0 ? "Closing debit balance:" : t_co_ck > 0 ? "Closing credit balance:" : "Closing balance:",
            t_no_ck.ToString(Option.M_IP_TIEN), 
            t_co_ck.ToString(Option.M_IP_TIEN), 
            t_no_ck_nt.ToString(Option.M_IP_TIEN_NT), 
            t_co_ck_nt.ToString(Option.M_IP_TIEN_NT) }
            );

            brwBrowse.frmBrw.LanguageID = "Glcd199F5";
            brwBrowse.ShowDialog();
        }
        #endregion
        #region F7
        /// <summary>
        /// Builds the report dataset in a fixed order: header, grid table, table 1. Copies are used
        /// because a table can belong to only one DataSet.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            ReportManager rept = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), 1);

            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());

            ds.Tables.Add(dsGlcd1.Tables[0].Copy());
            ds.Tables.Add(dsGlcd1.Tables[1].Copy());

            // The dataset is passed with the grid by ref to SysFunc.DSCopyWithFilter before the
            // preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds);

            rept.Preview(ds);
        }
        #endregion

        /// <summary>
        /// Runs the same path as F11.
        /// </summary>
        private void filterButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F11(null, null);
        }

        /// <summary>
        /// Sets a RowFilter on the grid's view from the filter dialog's choices, then rebuilds the
        /// summaries.
        /// </summary>
        private void oBrowse_F11(object sender, EventArgs e)
        {
            Glcd1F10 frm = new Glcd1F10();
            if (M_LAN != "V")
                frm.Title = "Filter";
            SysFunc.LoadIcon(frm);
            // Leaves the current filter unchanged when the dialog is cancelled.
            if (frm.ShowDialog() != true)
                return;
            string filter = "";

            //lua chon rdo
            if (frm.rdoSc.IsChecked == true && frm.txtSc.Text.Trim() == "1")
            {
                filter = "tk_sc=" + frm.txtSc.Text;
            }

            if (frm.rdoTk.IsChecked == true)
            {
                filter = "tk LIKE '" + frm.txtTk.Text.Trim() + "%'";
            }
            if (frm.rdoBac.IsChecked == true)
            {
                // Example: rdoBac with text "2" and rdoTkCt checked gives "bac_tk <=2 AND loai_tk
                // = 1".
                filter = "bac_tk <=" + frm.txtBac.Text;
                if (frm.rdoTkCt.IsChecked == true) filter += " AND loai_tk = 1";
            }
            ((DataView)oBrowse.DataGrid.DataSource).RowFilter = filter;
            // When no option applies the filter is empty, and the grid shows all rows.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            UpdateSummary();
        }
    }
}

/*
 * Runs a tax report module from setup to grid. Run reads system settings, builds a one-row
 * parameter table and shows the filter form FrmGLTHUEBK3A modally. CallGridGLTHUEBK3A executes the
 * stored procedure named in commandInfo, names the three result tables, and on first load builds a
 * FormBrowse grid wired to key and toolbar handlers; later calls reuse the same static SqlCommand
 * and rebuild the grid layout. The handlers re-sort and renumber rows, export the tbHTKK table
 * into an Excel template, open an XML export form, preview a report, and check tax codes against a
 * remote API using a cached token. All state sits in static fields, so Run must set commandInfo
 * and the API settings before any grid call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using ErrorLog = SmErrorLib.ErrorLog;
using Newtonsoft.Json;
using SmRestAPI = FA11Einvoice;
using JsonKeyValue = FA11Einvoice.JsonKeyValue;
using System.Text.RegularExpressions;
using System.IO;
using Infragistics.Windows.Editors;
using System.Diagnostics;
using Microsoft.Win32;

namespace Glthuebk3TT119
{
    /// <summary>
    /// Entry class; every member is static, so the filter form, the browse grid and the key
    /// handlers all share one report DataSet, one SqlCommand and one commandInfo row.
    /// </summary>
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Set in Run from the "bar" column, or from "bar2" when the language is not "V"; reused as
        /// the title of the browse and XML forms.
        /// </summary>
        static string title = "";
        /// <summary>
        /// One-row table appended to every report DataSet. The first load adds this instance
        /// itself; reloads add a copy, because a DataTable can belong to only one DataSet at a
        /// time.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Main grid, created only on the first load; the reload branch and the handlers
        /// dereference it, so none of them may run before that first call.
        /// </summary>
        public static FormBrowse oBrowse;

        public override void Run()
        {
            StartupBase.Namespace = "Glthuebk3TT119";
            try
            {
                // The cast throws if the system variable is not a DateTime; the catch below then
                // logs it and no form opens.
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof(string));
                dtInfo.Columns.Add("M_MA_NT0", typeof(string));
                // Placeholder row: default DateTime values and empty strings for the tax and
                // currency codes.
                dtInfo.Rows.Add(new object[] { new DateTime(), new DateTime(), "", "" });

                M_LINK_MST_API = StartupBase.SysObj.GetSysVar("M_LINK_MST_API").ToString();
                RELEASE_MST_API = StartupBase.SysObj.GetSysVar("RELEASE_MST_API").ToString();
                M_LINK_TRACUU_HD = Sys.Option["M_LINK_TRACUU_HD"].ToString().Trim();
                K_XML = StartupBase.SysObj.GetOption("K_XML").ToString();
                commandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                // When no command info exists for the menu id, nothing is shown and Run returns
                // normally.
                if (commandInfo != null)
                {
                    title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    if (StartupBase.M_LAN != "V")
                        title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                    _frmGLTHUEBK3A = new FrmGLTHUEBK3A();
                    _frmGLTHUEBK3A.Title = title;
                    // ShowDialog blocks until the filter form closes; the process then exits with
                    // code 0.
                    _frmGLTHUEBK3A.ShowDialog();
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup is only logged; no window stays open.
                ErrorLog.CatchMessage(ex);
            }
        }

        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first grid call stores the chosen report kind; the F7 preview and
        /// Ctrl+R reload pass it on.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string tableList = "v_GLTHUEBK3A";

        /// <summary>
        /// Shared command: parameters are added by name only on the first load, and reloads just
        /// overwrite their values, so a reload before the first load would fail on the missing
        /// parameter names.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static FrmGLTHUEBK3A _frmGLTHUEBK3A;
        public static DataRow commandInfo;
        public static String K_XML = "";

        public static DateTime M_ngay_ct0;

        /// <summary>
        /// Period bounds, captured only on the first load and not updated by reloads.
        /// </summary>
        public static DateTime ngay_ct1;
        public static DateTime ngay_ct2;

        public static string M_LINK_MST_API;
        public static string RELEASE_MST_API;

        /// <summary>
        /// Set from an option in Run; only the value "1" turns on the link editor in AddLinkStyle.
        /// </summary>
        static string M_LINK_TRACUU_HD = "";

        /// <summary>
        /// Loads report data and shows it. With isFirstLoad true it builds and shows the browse
        /// modally, then exits the process, so that call never returns. With false it refreshes the
        /// existing grid in place. Ma_tc is a comma-separated list of ma_ms values used as a row
        /// filter.
        /// </summary>
        public static void CallGridGLTHUEBK3A(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string Ma_tc, string strCondition, int kindReport, string order)
        {
            kindStyleReport = kindReport;
            // Computed before the branch because both the new grid and the rebuilt layout need the
            // same field list.
            String fields = fieldShow(kindStyleReport);
            if (isFirstLoad)
            {
                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);

                // The procedure name is taken from the command info row and placed directly into
                // the command text; only the six values are passed as parameters.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Nhom_ct, @Ma_tc, @Condition,@Order";
                // Dates go out as eight-digit yyyyMMdd text, year first. An empty ToString() sends
                // an empty string; any other value must be a boxed DateTime or the cast throws.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Nhom_ct", System.Data.SqlDbType.Int).Value = (int)Nhom_ct;
                cmd.Parameters.Add("@Ma_tc", SqlDbType.VarChar, 100).Value = (string)Ma_tc;
                cmd.Parameters.Add("@Condition", System.Data.SqlDbType.NVarChar).Value = (string)strCondition;
                cmd.Parameters.Add("@Order", SqlDbType.Int).Value = (string)order;

                // The procedure must return at least three result sets; the next lines index them
                // by position and would throw with fewer.
                dsReport = Sql.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[2].TableName = "tbHTKK";
                dsReport.Tables.Add(dtInfo);

                // Ma_tc is inserted raw into a DataView expression, e.g. "1,3" gives ma_ms
                // IN(1,3), so it must be valid expression syntax; blank input leaves the view
                // unfiltered.
                if (!string.IsNullOrEmpty(Ma_tc.Trim()))
                    dsReport.Tables[1].DefaultView.RowFilter = "ma_ms IN(" + Ma_tc + ")";

                // The grid binds to the DefaultView of tbDetail, so filters and sorts set on that
                // view show up directly in the grid.
                oBrowse = new FormBrowse(StartupBase.SysObj, dsReport.Tables[1].DefaultView, fields);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += oBrowse_CTRL_L;
                oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);

                oBrowse.F5 += oBrowse_F5;
                oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);

                oBrowse.frmBrw.Title = title;
                oBrowse.SetRowColorByTag2("bold", "1");
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                // Fires when the grid builds its layout, which is when the link_tracuu column can
                // be restyled.
                oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += oBrowse_FieldLayoutInitialized;
                // The toolbar buttons are added only when the "tbReport" toolbar is found; the
                // "btnOption" lookup on the next line has no such check.
                object o = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

                if (o != null)
                {
                    System.Windows.Controls.ToolBar _toolbar = o as System.Windows.Controls.ToolBar;
                    ToolBarButton btn = new ToolBarButton();
                    btn.Name = "btnF4";
                    btn.Text = "Xuất XML";
                    btn.ToolTip = "F4";
                    btn.ImagePath = "Images\\Export.png";
                    btn.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    btn.Click += btnXuatXML_Click;
                    // Placed at position 2 of the report toolbar; Ctrl+F4 behaviour is separate,
                    // through the F4 handler.
                    _toolbar.Items.Insert(2, btn);

                    ToolBarButton btnDetailExcel = _toolbar.FindName("btnDetail") as ToolBarButton;
                    btnDetailExcel.ImagePath = "Images\\Export.png";
                    btnDetailExcel.Text = "Excel-HTKK";

                    ToolBarButton btnOptionSapXep = _toolbar.FindName("btnOption") as ToolBarButton;
                    btnOptionSapXep.Text = "Sắp xếp";

                    ToolBarButton btnMstInfo = new ToolBarButton();
                    btnMstInfo.Name = "btnMstInfo";
                    btnMstInfo.Text = "Kiểm tra tình trạng DN";
                    btnMstInfo.ImagePath = AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png";
                    btnMstInfo.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    btnMstInfo.Click += btnMstInfo_Click;
                    // Shown only when RELEASE_MST_API is "1"; Insert at index 7 requires the
                    // toolbar to already hold at least seven items.
                    if (RELEASE_MST_API.Equals("1"))
                        _toolbar.Items.Insert(7, btnMstInfo);
                }
            }
            else
            {
                // Reload path: same command and same parameter objects, with only their values
                // replaced.
                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Nhom_ct"].Value = (int)Nhom_ct;
                cmd.Parameters["@Ma_tc"].Value = (string)Ma_tc;
                cmd.Parameters["@Condition"].Value = (string)strCondition;
                cmd.Parameters["@Order"].Value = (string)order;

                dsReport = Sql.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[2].TableName = "tbHTKK";
                // Copy is needed because dtInfo still belongs to the DataSet built on the first
                // load.
                dsReport.Tables.Add(dtInfo.Copy());

                if (!string.IsNullOrEmpty(Ma_tc.Trim()))
                    dsReport.Tables[1].DefaultView.RowFilter = "ma_ms IN(" + Ma_tc + ")";

                // Old summaries and layouts are cleared and rebuilt from the field list, so a
                // changed report kind gets its own columns and totals.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.DataGrid.FieldLayouts.Clear();

                FieldLayout Layout1 = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, fields, dsReport.Tables[1]);
                oBrowse.DataGrid.FieldLayouts.Add(Layout1);

                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, fields);

                // Rebinding to the new table's view replaces the data that came from the previous
                // DataSet.
                oBrowse.frmBrw.oBrowse.DataSource = dsReport.Tables[1].DefaultView;

                oBrowse.SetActiveRecord();
            }
            // After the browse closes, the hidden filter form is closed and the process ends.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "Glthuebk3TT28Browse";
                oBrowse.ShowDialog();
                _frmGLTHUEBK3A.Close();
                Environment.Exit(0);
            }
        }

        private static void oBrowse_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var _grid = sender as XamDataGrid;
            AddLinkStyle(_grid);
        }

        /// <summary>
        /// Only when the option is "1" and the layout has a link_tracuu field is that column given
        /// a read-only LinkTextEditor; otherwise it keeps its default editor.
        /// </summary>
        private static void AddLinkStyle(XamDataGrid grid)
        {
            if (M_LINK_TRACUU_HD != "1") return;
            FieldLayout fl = grid.FieldLayouts[0];
            var field = fl.Fields.FirstOrDefault(x => x.Name == "link_tracuu");
            if (field == null) return;

            Style style = new Style(typeof(LinkTextEditor));
            style.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, true));
            field.Settings.EditorStyle = style;
        }

        /// <summary>
        /// Ctrl+L reopens the filter form for a reload. Focus on txtYear2 is deferred at Background
        /// priority so it runs after the form is visible. The Closing handler cancels the close and
        /// hides the form, keeping the instance alive for later Ctrl+R reloads.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmGLTHUEBK3A.isFirstLoad = false;
            _frmGLTHUEBK3A.Visibility = Visibility.Visible;
            _frmGLTHUEBK3A.Dispatcher.BeginInvoke(new Action(() => _frmGLTHUEBK3A.txtYear2.Focus()), System.Windows.Threading.DispatcherPriority.Background, null);
            _frmGLTHUEBK3A.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmGLTHUEBK3A.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_F11(object sender, EventArgs e)
        {
            SapXep();
        }
        /// <summary>
        /// Asks for a sort order, applies it to the grid view and to the tbHTKK view, then
        /// renumbers the stt column in both.
        /// </summary>
        private static void SapXep()
        {
            DataView h = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            FrmGLTHueBK3AOrder fOrder = new FrmGLTHueBK3AOrder();
            fOrder.ShowDialog();
            // Both views always sort by ma_ms or ftag first. Options "1" to "4" add further keys;
            // e.g. "3" gives "ma_ms,thue_suat,ngay_ct0,so_ct0,so_ct". Any other text keeps only
            // the first key.
            string sort = "ma_ms", ftag = "ftag";
            // When the dialog is cancelled, neither sort nor numbering changes.
            if (fOrder.isOk)
            {
                switch (fOrder.txtOrder.Text)
                {
                    case "1":
                        sort += ",ngay_ct0,so_ct0,so_ct";
                        ftag += ",ngay_ct0sort,so_ct0,so_ctsort";
                        break;
                    case "2":
                        sort += ",ngay_ct,so_ct0,so_ct";
                        ftag += ",ngay_ctsort,so_ct0,so_ctsort";
                        break;
                    case "3":
                        sort += ",thue_suat,ngay_ct0,so_ct0,so_ct";
                        ftag += ",thue_suat,ngay_ct0sort,so_ct0,so_ctsort";
                        break;
                    case "4":
                        sort += ",ngay_ct,thue_suat,so_ct0,so_ct";
                        ftag += ",ngay_ctsort,thue_suat,so_ct0,so_ctsort";
                        break;
                }
                h.Sort = sort;
                dsReport.Tables["tbHTKK"].DefaultView.Sort = ftag;

                // Grid numbering restarts at 1 for each new ma_ms in sorted order. Rows with a
                // blank stt are skipped and do not advance the count; e.g. ma_ms A, A, B with stt
                // set on all three gives 1, 2, 1. Writing stt does not reorder the view, because
                // stt is not a sort key.
                string Mkey = "";
                int i = 1;
                for (int j = 0; j < h.Count; j++)
                {
                    if (!String.IsNullOrEmpty(h[j]["stt"].ToString().Trim()))
                    {
                        if (!h[j]["ma_ms"].ToString().Equals(Mkey))
                        {
                            i = 1;
                            Mkey = h[j]["ma_ms"].ToString();
                            h[j]["stt"] = i.ToString();
                        }
                        else
                        {
                            i++;
                            h[j]["stt"] = i.ToString();
                        }
                    }
                }

                // tbHTKK numbering: each row whose stt parses as an integer gets the next number,
                // and a non-numeric stt resets the counter; e.g. "x","5","9","y","2" becomes
                // "x","1","2","y","1".
                i = 0;
                int NUM = -1;
                for (int j = 0; j < dsReport.Tables["tbHTKK"].DefaultView.Count; j++)
                {
                    if (Int32.TryParse(dsReport.Tables["tbHTKK"].DefaultView[j]["stt"].ToString(), out NUM))
                    {
                        i++;
                        dsReport.Tables["tbHTKK"].DefaultView[j]["stt"] = i.ToString();
                    }
                    else
                        i = 0;
                }
            }
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            XuatExcelHTKK();
        }
        /// <summary>
        /// Fills the Excel template with the tbHTKK rows in their current view order and saves the
        /// result where the user chooses.
        /// </summary>
        public static void XuatExcelHTKK()
        {
            try
            {
                // ToTable follows the view, so the sort set by SapXep carries into the file.
                DataTable dt = dsReport.Tables["tbHTKK"].DefaultView.ToTable();
                string appPath = System.AppDomain.CurrentDomain.BaseDirectory;
                appPath += "\\Excel-Mau\\GLTHUEBK3TT119.xls";
                // The template is synchronised into the Excel-Mau folder before it is loaded from
                // the application directory.
                StartupBase.SysObj.SynchroFile(".\\Excel-Mau", "GLTHUEBK3TT119.xls");
                Infragistics.Excel.Workbook Wkhtkk = Infragistics.Excel.Workbook.Load(appPath);
                // Removing this column shifts every later column left by one; the positional
                // indexes below assume the layout after removal.
                if (dt.Columns.Contains("loai_hd_thue"))
                    dt.Columns.Remove("loai_hd_thue");

                Wkhtkk.Worksheets[0].Columns[2].Hidden = true;
                Wkhtkk.Worksheets[0].Columns[3].Hidden = true;

                Wkhtkk.Worksheets[0].Columns[8].Hidden = true;
                Wkhtkk.Worksheets[0].Columns[10].Hidden = true;

                // Data row i is written to worksheet row 16 + i, e.g. the first row to row index
                // 16, filling cells 1 to 12.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[1].Value = dt.Rows[i][0].ToString().Trim();
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[2].Value = dt.Rows[i][1].ToString().Trim();
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[3].Value = dt.Rows[i][2].ToString().Trim();
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[4].Value = dt.Rows[i][3].ToString().Trim();

                    // The fifth column is written as dd/MM/yyyy with literal slashes regardless of
                    // culture; text that does not parse as a date is written unchanged.
                    string dd = dt.Rows[i][4].ToString();
                    try
                    {
                        DateTime d = DateTime.Parse(dd);
                        dd = d.ToString("dd'/'MM'/'yyyy");
                    }
                    catch (Exception) { }

                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[5].Value = dd;

                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[6].Value = dt.Rows[i][5].ToString().Trim();
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[7].Value = dt.Rows[i][6].ToString().Trim();
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[8].Value = dt.Rows[i][7].ToString().Trim();
                    // These three columns are written untrimmed and unconverted, so numeric values
                    // stay numeric in the sheet.
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[9].Value = dt.Rows[i][8];
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[10].Value = dt.Rows[i][9];
                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[11].Value = dt.Rows[i][10];

                    Wkhtkk.Worksheets[0].Rows[16 + i].Cells[12].Value = dt.Rows[i][11].ToString().Trim();
                    // A "1" in column 16 hides that worksheet row; the table must have at least
                    // seventeen columns after the removal above.
                    if (dt.Rows[i][16].ToString().Trim().Equals("1"))
                        Wkhtkk.Worksheets[0].Rows[16 + i].Hidden = true;
                }
                Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                saveDlg.DefaultExt = ".xls";
                saveDlg.Filter = "Excel documents (.xls)|*.xls";

                // Cancelling the dialog saves nothing; after a save the file is opened with its
                // default application.
                if (saveDlg.ShowDialog() == true)
                {
                    String activeDir = saveDlg.FileName;
                    Wkhtkk.Save(activeDir);
                    if (System.IO.File.Exists(activeDir))
                        Process.Start(activeDir);
                }

            }
            catch (Exception)
            {
                // Every failure here, whether loading the template, filling cells or saving, shows
                // this one message.
                ExMessageBox.Show(2730, "File đang mở vui lòng đóng lại!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private static void btnXuatXML_Click(object sender, RoutedEventArgs e)
        {
            XuatXML();
        }
        private static void oBrowse_F4(object sender, EventArgs e)
        {
            XuatXML();
        }
        /// <summary>
        /// Both the toolbar button and F4 open the same modal XML form titled like the report.
        /// </summary>
        private static void XuatXML()
        {
            FrmGLTHUEBK3AF4 frmXML = new FrmGLTHUEBK3AF4();
            frmXML.Title = title;
            SysFunc.LoadIcon(frmXML);
            frmXML.ShowDialog();
        }

        /// <summary>
        /// Posts the serialized credentials to the authenticate endpoint and uses the raw response
        /// as the token; a null response leaves it empty. Token and timestamp are stored in
        /// Sys.Setting either way.
        /// </summary>
        public static string GetToken()
        {
            string token = "";
            string contentType = "application/json; charset=utf-8";
            string method = "POST";
            Authenticate objLogin = new Authenticate();
            objLogin.username = "<API_USERNAME>";
            objLogin.password = "<API_PASSWORD>";
            string jsonLogin = JsonConvert.SerializeObject(objLogin);
            string results = SmRestAPI.CreateRequest.webRequest(string.Format("{0}/api/authenticate", M_LINK_MST_API), jsonLogin, "", method, contentType);
            if (results != null) token = results;

            Sys.Setting["API_MST_Token"] = token;
            // This format must match the one parsed in btnMstInfo_Click, or the cached time is
            // treated as invalid.
            Sys.Setting["API_MST_Token_Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            return token;
        }

        /// <summary>
        /// Sends the distinct tax codes from the current grid view to the API and lists the
        /// companies whose returned status matches an entry in dmtinhtrangmst.
        /// </summary>
        private static void btnMstInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the grid's current view, so only rows passing its filter are checked.
                DataTable dt = (oBrowse.frmBrw.oBrowse.DataSource as DataView).ToTable();

                List<string> lstMs = new List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    string ms = dr["ma_so_thue"].ToString().Trim();
                    // Blank codes and the two fixed codes listed here are never sent.
                    if (ms == "" || ms == "100000001" || ms == "1000000001")
                        continue;

                    lstMs.Add(ms);
                }

                // Codes are deduplicated and joined with ";", e.g. a, b, a gives "a;b".
                string jsonValue = string.Join(";", lstMs.Distinct());
                string contentType = "application/json; charset=utf-8";
                string method = "POST";

                if (string.IsNullOrEmpty(jsonValue))
                {
                    ExMessageBox.Show(2996, "Không có thông tin DN để kiểm tra!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                //TOKEN GENERATING
                var token = Sys.Setting["API_MST_Token"];
                string tokenGet = "";
                // A new token is fetched when none is stored, when no time is stored, or when the
                // stored time parses and is at least one hour old; a token stored at 10:00 is
                // reused at 10:59 and refreshed at 11:00. When the time does not parse, it is
                // reset to now and the cached token is reused.
                if (string.IsNullOrEmpty(token.ToString()))
                {
                    tokenGet = GetToken();
                }
                else
                {
                    var tokenTime = Sys.Setting["API_MST_Token_Time"];
                    if (string.IsNullOrEmpty(tokenTime.ToString()))
                    {
                        tokenGet = GetToken();
                    }
                    else
                    {
                        DateTime tkTime = DateTime.Now;
                        var checkTime = DateTime.TryParseExact(tokenTime.ToString(), "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out tkTime);
                        if (!checkTime) Sys.Setting["API_MST_Token_Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                        if (checkTime && tkTime.AddHours(1) <= DateTime.Now)
                        {
                            tokenGet = GetToken();
                        }
                        else
                        {
                            tokenGet = token.ToString();
                        }
                    }
                }

                // The joined codes are wrapped in a JsonKeyValue, serialized, and posted to the
                // mst endpoint with the token.
                JsonKeyValue jsond = new JsonKeyValue(jsonValue);
                string json = JsonConvert.SerializeObject(jsond);
                var results = SmRestAPI.CreateRequest.webRequest(string.Format("{0}/api/mst", M_LINK_MST_API), json, tokenGet, method, contentType);

                // The response is unescaped and then read as a JSON array into a DataTable, which
                // must include tinhTrang, maSoThue and tenDorsarelTy.
                string decodedString = Regex.Unescape(results);
                DataTable dtResg = (DataTable)JsonConvert.DeserializeObject(decodedString, (typeof(DataTable)));

                // Columns are added only when absent, so stt can be written below whatever the API
                // returns.
                if (!dtResg.Columns.Contains("tinh_trang2"))
                    dtResg.Columns.Add("tinh_trang2", typeof(string));
                if (!dtResg.Columns.Contains("stt"))
                    dtResg.Columns.Add("stt", typeof(int));

                //DATA CONNECTION TO DMTINHTRANGMST
                SqlCommand cmd2 = new SqlCommand("SELECT * FROM dmtinhtrangmst");
                DataTable dts = Sql.ExcuteReader(cmd2).Tables[0];
                string[] arrList = dts.Rows.OfType<DataRow>().Select(k => StartupBase.M_LAN == "V" ? k["tinh_trang"].ToString().Trim() : String.IsNullOrEmpty(k["tinh_trang2"].ToString().Trim()) ? k["tinh_trang"].ToString().Trim() : k["tinh_trang2"].ToString().Trim()).ToArray();

                // Only rows whose tinhTrang equals a tinh_trang in the lookup table are kept,
                // numbered from 1; e.g. three results with two known statuses give stt 1 and 2.
                // For English, the status text becomes the first match's tinh_trang2, or
                // tinh_trang when that is blank.
                DataTable dtMST = dtResg.Clone();
                int index = 0;
                foreach (DataRow dr in dtResg.Rows)
                {
                    if (dts.Rows.Cast<DataRow>().Any(x => x["tinh_trang"].ToString().Trim() == dr["tinhTrang"].ToString().Trim()))
                    {
                        index++;
                        dr["stt"] = index;
                        var rs = dts.AsEnumerable().Where(x => x["tinh_trang"].ToString().Trim() == dr["tinhTrang"].ToString().Trim());
                        if (StartupBase.M_LAN == "E")
                            dr["tinhTrang"] = rs.Select(x => String.IsNullOrEmpty(x["tinh_trang2"].ToString().Trim()) ? x["tinh_trang"].ToString().Trim() : x["tinh_trang2"].ToString().Trim()).ToArray()[0];

                        dtMST.Rows.Add(dr.ItemArray);
                    }
                }
                // Renamed to match the masothue_drill entry in the field specification below.
                dtMST.Columns["maSoThue"].ColumnName = "masothue_drill";

                // Field list entries are separated by ";" and their parts by ":"; the first part
                // is the column name and the "h=" part the header.
                string fields = "stt:45:h=Stt:N:FL;masothue_drill:100:h=Mã số thuế:FL;tenDorsarelTy:250:h=Tên công ty;tinhTrang:250:h=Tình trạng";
                if (StartupBase.M_LAN == "E")
                    fields = "stt:45:h=No.:N:FL;masothue_drill:100:h=Tax code:FL;tenDorsarelTy:250:h=Company name;tinhTrang:250:h=Status";

                // The result browse opens only when some company matched; otherwise a message
                // reports that all are active.
                if (dtMST.Rows.Count > 0)
                    ShowBrowseMST(dtMST, fields, StartupBase.M_LAN == "V" ? "Danh sách các DN đóng cửa, tạm dừng" : "List of customers closed or halted");
                else
                    ExMessageBox.Show(2990, "Các DN đều có tình trạng \"Đang hoạt động\"", MessageBoxButton.OK, MessageBoxImage.Information); //The DNs all have the status “In operation”

            }
            catch (Exception)
            {
                // Network, JSON or database failures all end here with the same message.
                ExMessageBox.Show(1123, "Lỗi, không lấy được thông tin dữ liệu. Vui lòng kiểm tra lại đường truyền mạng hoặc liên hệ Zentrix để hỗ trợ.", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Opens a separate modal browse for the given table; the local oBrowse shadows the static
        /// main grid. The language switch is queued at Background priority so it runs once the
        /// window is up.
        /// </summary>
        public static void ShowBrowseMST(DataTable data, string fields, string title)
        {
            FormBrowse oBrowse = new FormBrowse(StartupBase.SysObj, data.DefaultView, fields);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(title);
            oBrowse.frmBrw.LanguageID = "Glthuebk3TT119_MST";
            oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    oBrowse.frmBrw.ChangeLanguage(StartupBase.M_LAN);
                }
                ));
            oBrowse.ShowDialog();
        }

        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }



        /// <summary>
        /// Previews the report from a copy of the DataSet, so clearing customer names for rows with
        /// a blank ma_ct and filtering on ma_ms &lt;&gt; 0 and ct = 2 leave the grid's data
        /// untouched.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager reportManager = new ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            DataSet dt = dsReport.Copy();

            for (int i = 0; i < dt.Tables["tbDetail"].Rows.Count; i++)
            {
                if (dt.Tables["tbDetail"].Rows[i]["ma_ct"].ToString().Trim().Equals(""))
                {
                    dt.Tables["tbDetail"].Rows[i]["ten_kh"] = "";
                    dt.Tables["tbDetail"].Rows[i]["ten_kh2"] = "";
                }
            }
            dt.Tables["tbDetail"].DefaultView.RowFilter = "ma_ms <> 0 and ct = 2";

            reportManager.Preview(dt);
        }

        /// <summary>
        /// Reloads with the filter form's current values; the order is the selected index plus one
        /// as text, e.g. index 0 gives "1".
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridGLTHUEBK3A(false, _frmGLTHUEBK3A.txtTuNgay.Value, _frmGLTHUEBK3A.txtDenNgay.Value, int.Parse(_frmGLTHUEBK3A.cbNhom_ct.Value.ToString()), _frmGLTHUEBK3A.txtma_tc.Text.ToString().Trim(),
                _frmGLTHUEBK3A.GetCondition(), kindStyleReport, (_frmGLTHUEBK3A.cbOrder.SelectedIndex + 1).ToString());
        }

        /// <summary>
        /// Language "V" reads the Vbrowse columns and any other language reads the Ebrowse columns;
        /// report kind 0 or 1 picks the column, and any other kind yields an empty list.
        /// </summary>
        public static String fieldShow(int kindReport)
        {
            string fieldList = string.Empty;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            fieldList = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            fieldList = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            fieldList = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            fieldList = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return SetInvisbleFields(fieldList);
        }


        /// <summary>
        /// Adds ":IV" to the entries of fields that the options hide. M_DC_THUE_CK "1" hides
        /// ten_vt, "2" hides dia_chi, "3" hides neither, and any other value hides both.
        /// M_MAU_THUE_CK other than "1" hides kh_mau_hd and so_seri0.
        /// </summary>
        public static string SetInvisbleFields(string fieldbrowse)
        {
            string M_DC_THUE_CK = Sys.Option["M_DC_THUE_CK"].ToString().Trim();
            List<string> hiddenFields = new List<string>(); ;

            string M_MAU_THUE_CK = Sys.Option["M_MAU_THUE_CK"].ToString().Trim();
            if (M_DC_THUE_CK != "2" && M_DC_THUE_CK != "3")
            {
                hiddenFields.Add("ten_vt");
            }
            if (M_DC_THUE_CK != "1" && M_DC_THUE_CK != "3")
            {
                hiddenFields.Add("dia_chi");
            }
            
            if (M_MAU_THUE_CK != "1")
            {
                hiddenFields.Add("kh_mau_hd");
                hiddenFields.Add("so_seri0");
            }

            // With nothing to hide, the input is returned as it was.
            if (!hiddenFields.Any()) return fieldbrowse;

            string[] allField = fieldbrowse.Split(';');
            allField = allField.Select(x =>
            {
                // Empty entries, such as one after a trailing ";", are kept so the join restores
                // the original separators.
                if (x == "") return x;
                string[] properties = x.Split(':');
                // Only the name part is compared, e.g. "dia_chi:200:h=X" becomes
                // "dia_chi:200:h=X:IV".
                if (hiddenFields.Any(a=>a==properties[0])) return x + ":IV";
                return x;

            }).ToArray();

            return string.Join(";", allField);


        }
    }
}

/*
 * Runs a tax-listing report from a period filter form and a browse grid. Run builds a one-row info
 * table, reads options and the menu's command row (browse column specs may come from another menu
 * named in menu_copy), then shows the filter form modally and exits the process when it closes.
 * CallGridGlthuebk3TT80 runs the stored procedure named in the command row into the shared static
 * dsReport. On its first call it also creates the browse, wires its keys and toolbar buttons and
 * shows it. Later calls with isFirstLoad false only reassign parameter values and rebuild the grid
 * on the same browse. The key and button handlers all work on dsReport: F7 prints a copy, F11
 * re-sorts and renumbers, Ctrl+L reopens the filter form, Ctrl+R refreshes, and toolbar buttons
 * export tbHTKK into an Excel template or check the listed tax codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using LorlaNor;
using DalnoLio;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Documents.Excel;
using System.Windows.Controls;
using SmErrorLib;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Data;
using SmReport4;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;
using SysLib.SysUtil;
using Microsoft.Win32;
using System.IO;
using ToolBarButton = JalroTra.ToolBarButton;

namespace Glthuebk3TT80
{
    /// <summary>
    /// All state is static, so the filter form, browse, command and data set are shared by every
    /// handler for the life of the process.
    /// </summary>
    public class StartUp : StartupBase
    {

        /// <summary>
        /// Result of the latest procedure run: tables tbTongDorsarel, tbDetail, tbHTKK plus the
        /// info table. It is replaced on every load and refresh, and read by the print, sort,
        /// export and tax-code handlers.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Browse style index: 0 picks column spec set 1 and 1 picks set 2 in fieldShow. It stays
        /// -1 until the first load, and is also passed to ReportManager when printing.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// Shared command. Its parameters are added once on the first load and only reassigned on
        /// refresh, so adding them again would create duplicate names.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        static string title = "";
        /// <summary>
        /// One-row table appended to every result set. The first load adds this instance and
        /// refreshes add a copy, because a DataTable can belong to only one DataSet at a time.
        /// </summary>
        public static DataTable dtInfo;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static PeriodFilterForm _frmGlthuebk3TT80;
        /// <summary>
        /// Becomes true once the main browse dialog returns. Until then the filter form's Closing
        /// handler hides the form instead of letting it close.
        /// </summary>
        private static bool browseClosed;
        public static string tableList = "v_Glthuebk3TT80";
        /// <summary>
        /// Menu row supplying store_proc, rep_file, the bar/bar2 titles and the V/E browse column
        /// specs.
        /// </summary>
        public static DataRow commandInfo;
        public static DateTime ngay_ct1, ngay_ct2;

        public static string K_XML = "";
        /// <summary>
        /// Option value "1" turns on the link editor style and keeps link_tracuu and ma_tracuu
        /// visible. Run reads it again at start.
        /// </summary>
        static string M_LINK_TRACUU_HD = Sys.Option["M_LINK_TRACUU_HD"].ToString().Trim();
        public override void Run()
        {
            Namespace = "Glthuebk3TT80";
            try
            {
                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE");
                dtInfo.Columns.Add("M_MA_NT0");

                // Placeholder row of default DateTime values and empty strings, so the table holds
                // exactly one row when added to the report data.
                dtInfo.Rows.Add(new object[] { new DateTime(), new DateTime(), "", "" });

                M_LINK_TRACUU_HD = Sys.Option["M_LINK_TRACUU_HD"].ToString().Trim();

                K_XML = SysObj.GetOption("K_XML").ToString();

                commandInfo = SysFunc.GetCommandInfo(Menu_Id);
                // When menu_copy is set, only the four browse column specs are taken from that
                // menu's row; the procedure, report file and titles stay from this menu.
                string menuCopy = commandInfo["menu_copy"].ToString().Trim();
                if (!string.IsNullOrEmpty(menuCopy))
                {
                    DataRow copyOfCommandInfo = SysFunc.GetCommandInfo(menuCopy);
                    commandInfo["vbrowse1"] = copyOfCommandInfo["vbrowse1"];
                    commandInfo["vbrowse2"] = copyOfCommandInfo["vbrowse2"];
                    commandInfo["ebrowse1"] = copyOfCommandInfo["ebrowse1"];
                    commandInfo["ebrowse2"] = copyOfCommandInfo["ebrowse2"];
                }

                if (commandInfo != null)
                {
                    // The bar title is used for language "V" and bar2 for any other language code.
                    title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    if (M_LAN != "V")
                        title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                    _frmGlthuebk3TT80 = new PeriodFilterForm();
                    _frmGlthuebk3TT80.Title = title;
                    // Blocks here; loading, browsing and refreshing all happen while this dialog
                    // is open.
                    _frmGlthuebk3TT80.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            // Reached after the dialog closes or after a logged error, so the process ends either
            // way.
            Environment.Exit(0);
        }

        /// <summary>
        /// Dates are sent as yyyyMMdd strings, or as an empty string when the value's text is
        /// empty. isFirstLoad must be true on the first call, because the refresh branch only sets
        /// parameters and uses the browse that this call creates.
        /// </summary>
        public static void CallGridGlthuebk3TT80(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string Ma_tc, string strCondition, int kindReport, string order, string ct_mh, string loai_kk)
        {
            kindStyleReport = kindReport;
            // Computed before branching so both paths use the current style and the current set of
            // hidden fields.
            string strListCol = fieldShow(kindStyleReport);
            if (isFirstLoad)
            {
                #region

                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);
                // Only the procedure name comes from the command row; every filter value is passed
                // as a parameter.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Nhom_ct, @Ma_tc, @Condition,@Order,@Ct_mh,@Loai_kk";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Nhom_ct", SqlDbType.Int).Value = Nhom_ct;
                cmd.Parameters.Add("@Ma_tc", SqlDbType.VarChar, 100).Value = Ma_tc;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                cmd.Parameters.Add("@Order", SqlDbType.Int).Value = order;
                cmd.Parameters.Add("@Ct_mh", SqlDbType.VarChar).Value = ct_mh;
                cmd.Parameters.Add("@Loai_kk", SqlDbType.VarChar).Value = loai_kk;
                // Tables are named by position, so the procedure must return at least three result
                // sets in this order.
                dsReport = Sql.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[2].TableName = "tbHTKK";
                dsReport.Tables.Add(dtInfo);

                // Ma_tc is used as an IN list, so "1,2" limits the detail view to ma_ms 1 or 2.
                // Only the detail view is filtered, not tbHTKK.
                if (!string.IsNullOrEmpty(Ma_tc.Trim()))
                    dsReport.Tables[1].DefaultView.RowFilter = "ma_ms IN(" + Ma_tc + ")";

                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(dsReport.Tables[1].DefaultView, strListCol);
                // Key wiring: F7 prints, Ctrl+R refreshes, Ctrl+L reopens the filter form, and F11
                // sorts.
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F11 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F11(oBrowse_F11);
                oBrowse.frmBrw.Title = title;
                oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += oBrowse_FieldLayoutInitialized;
                var tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Hidden;
                if (tb != null)
                {
                    ToolBar auTb = tb as ToolBar;
                    var btnOption = auTb.FindName("btnOption") as ToolBarButton;
                    btnOption.Text = "Sắp xếp";
                    ToolBarButton btnMstInfo = new ToolBarButton();
                    btnMstInfo.Name = "btnMstInfo";
                    btnMstInfo.Text = "Kiểm tra tình trạng DN";
                    btnMstInfo.ImagePath = AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png";
                    btnMstInfo.BorderBrush = Brushes.Transparent;
                    btnMstInfo.Click += btnMstInfo_Click;

                    ToolBarButton btnExcelHTKK = new ToolBarButton();
                    btnExcelHTKK.Name = "btnExcelHTKK";
                    btnExcelHTKK.Text = "Excel-HTKK";
                    btnExcelHTKK.Text2 = "Excel-HTKK";
                    btnExcelHTKK.ImagePath = @"Images\Export.png";
                    btnExcelHTKK.BorderBrush = Brushes.Transparent;
                    btnExcelHTKK.Click += XuatExcelHTKK_Click;
                    // Inserts at positions 7 and 8, which need tbReport to hold at least seven
                    // items already.
                    auTb.Items.Insert(7, btnExcelHTKK);
                    auTb.Items.Insert(8, btnMstInfo);
                }
            }
            #endregion

            else
            {
                #region

                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Nhom_ct"].Value = Nhom_ct;
                cmd.Parameters["@Ma_tc"].Value = Ma_tc;
                cmd.Parameters["@Condition"].Value = strCondition;
                cmd.Parameters["@Order"].Value = order;
                cmd.Parameters["@Ct_mh"].Value = ct_mh;
                cmd.Parameters["@Loai_kk"].Value = loai_kk;


                dsReport = Sql.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[2].TableName = "tbHTKK";
                dsReport.Tables.Add(dtInfo.Copy());

                if (!string.IsNullOrEmpty(Ma_tc.Trim()))
                    dsReport.Tables[1].DefaultView.RowFilter = "ma_ms IN(" + Ma_tc + ")";

                #region Fix Tái tạo Summary


                // Summaries and layouts are cleared and rebuilt from the new detail table, so
                // columns and sum rows follow the fresh data and the current column spec.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.DataGrid.FieldLayouts.Clear();

                var field = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, strListCol, dsReport.Tables[1]);
                oBrowse.DataGrid.FieldLayouts.Add(field);
                SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, strListCol);


                // Rebinds to the new detail view, then restores an active record on the grid.
                oBrowse.frmBrw.oBrowse.DataSource = dsReport.Tables[1].DefaultView;
                oBrowse.SetActiveRecord();
                #endregion
                #endregion
            }

            // Background priority queues this behind higher-priority dispatcher work such as
            // rendering. It runs on the first load and on every refresh.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                var mst = GetMst4Check();
                Mst.UpdateStatus(mst);
            }), DispatcherPriority.Background);

            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                //Kiểm tra có 1 CT có ct_can_dc = 1 hay ko
                if (dsReport.Tables[1].Rows.Cast<DataRow>().Any(x => x["ct_can_dc"].ToString() == "1"))
                {
                    // Shown at most once per load, whenever at least one detail row has ct_can_dc
                    // equal to "1".
                    ExMessageBox.Show(106, "Một số c.từ có nhiều số c.từ hóa đơn thuế hoặc nhiều mức thuế suất. Cần xuất excel kiểm tra và bổ sung các cột mã t.suất, t.suất, số hóa đơn, ngày hóa đơn; và kiểm tra lại tiền thuế từng mặt hàng.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }), DispatcherPriority.Background);
            oBrowse.SetRowColorByTag2("bold", "1");

            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "Glthuebk3TT80Browse";
                // Modal. browseClosed is set before closing the filter form so its Closing handler
                // lets the close go through.
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmGlthuebk3TT80.Close();
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Puts the filter form into refresh mode and focuses the first period box once pending
            // layout work has run.
            _frmGlthuebk3TT80.isFirstLoad = false;
            _frmGlthuebk3TT80.Visibility = Visibility.Visible;
            _frmGlthuebk3TT80.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmGlthuebk3TT80.txtPeriod1.Focus();
            }), DispatcherPriority.Background);
            // While the browse is open, closing is cancelled and the form only hidden, so the same filter form and its
            // values are reused for the next refresh.
            _frmGlthuebk3TT80.Closing += new CancelEventHandler((ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmGlthuebk3TT80.Visibility = Visibility.Hidden;
            });

        }

        private static void oBrowse_F11(object sender, EventArgs e)
        {
            SapXep();
        }
        /// <summary>
        /// On OK from the order dialog, sorts the browse view by ma_ms and tbHTKK by ftag, each
        /// followed by the key set for codes 1 to 4. Any other code keeps only the first key. Both
        /// views are then renumbered.
        /// </summary>
        private static void SapXep()
        {
            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            FrmGlthuebk3TT80Order frm = new FrmGlthuebk3TT80Order();
            frm.ShowDialog();
            if (frm.isOk)
            {
                // tbHTKK sorts on its *sort columns, with ftag where the detail view uses ma_ms.
                string str = "ma_ms", str1 = "ftag";
                switch (frm.txtOrder.Text)
                {
                    case "1":
                        str += ",ngay_ct0,so_ct0,so_ct";
                        str1 += ",ngay_ct0sort,so_ct0,so_ctsort";
                        break;
                    case "2":
                        str += ",ngay_ct,so_ct0,so_ct";
                        str1 += ",ngay_ctsort,so_ct0,so_ctsort";
                        break;
                    case "3":
                        str += ",thue_suat,ngay_ct0,so_ct0,so_ct";
                        str1 += ",thue_suat,ngay_ct0sort,so_ct0,so_ctsort";
                        break;
                    case "4":
                        str += ",ngay_ct,thue_suat,so_ct0,so_ct";
                        str1 += ",ngay_ctsort,thue_suat,so_ct0,so_ctsort";
                        break;
                }

                dv.Sort = str;
                dsReport.Tables["tbHTKK"].DefaultView.Sort = str1;

                // Restarts stt at 1 for each new ma_ms and skips rows with blank stt. For example,
                // rows A, A, blank, B get 1, 2, blank, 1.
                string ma_ms = "";
                int row = 1;
                for (var i = 0; i < dv.Count; i++)
                {
                    if (!string.IsNullOrEmpty(dv[i]["stt"].ToString().Trim()))
                    {
                        if (!dv[i]["ma_ms"].ToString().Equals(ma_ms))
                        {
                            row = 1;
                            ma_ms = dv[i]["ma_ms"].ToString();
                            dv[i]["stt"] = row.ToString();
                        }
                        else
                        {
                            row++;
                            dv[i]["stt"] = row.ToString();
                        }
                    }
                }

                // Numbers numeric stt values in a run and restarts after any non-numeric one. For
                // example, 5, 7, x, 2 become 1, 2, x, 1.
                row = 0;
                int Number = -1;
                for (int i = 0; i < dsReport.Tables["tbHTKK"].DefaultView.Count; i++)
                {
                    if (int.TryParse(dsReport.Tables["tbHTKK"].DefaultView[i]["stt"].ToString(), out Number))
                    {
                        row++;
                        dsReport.Tables["tbHTKK"].DefaultView[i]["stt"] = row.ToString();
                    }
                    else
                    {
                        row = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Writes the current tbHTKK view order into the template's first sheet and asks where to
        /// save it.
        /// </summary>
        public static void XuatExcelHTKK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ToTable takes the view's sort order, so an F11 sort carries into the file.
                var dt = dsReport.Tables["tbHTKK"].DefaultView.ToTable();
                string pathSource = AppDomain.CurrentDomain.BaseDirectory;
                pathSource += @"\Excel-Mau\GLTHUEBK3TT80.xls";
                // Synchronises the template file before Workbook.Load reads it from the
                // application folder.
                SysObj.SynchroFile("." + @"\Excel-Mau", "GLTHUEBK3TT80.xls");

                Workbook WB = Workbook.Load(pathSource);

                //loai_hd_thue
                if (dt.Columns.Contains("loai_hd_thue"))
                    dt.Columns.Remove("loai_hd_thue");
                //Xuất excel
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    // Row 16 + j is zero-based, so data starts on the 17th sheet row. Table
                    // columns 0 to 3 go into cells 1 to 4.
                    WB.Worksheets[0].Rows[16 + j].Cells[1].Value = dt.Rows[j][0].ToString().Trim();
                    WB.Worksheets[0].Rows[16 + j].Cells[2].Value = dt.Rows[j][1].ToString().Trim();
                    WB.Worksheets[0].Rows[16 + j].Cells[3].Value = dt.Rows[j][2].ToString().Trim();
                    WB.Worksheets[0].Rows[16 + j].Cells[4].Value = dt.Rows[j][3].ToString().Trim();
                    //Fill ngày c.từ
                    string dateax = dt.Rows[j][4].ToString();
                    DateTime result = new DateTime();
                    try
                    {
                        result = DateTime.Parse(dateax);
                        dateax = result.ToString("dd'/'MM'/'yyyy");
                    }
                    catch (Exception aex)
                    {

                    }
                    WB.Worksheets[0].Rows[16 + j].Cells[5].Value = dateax;
                    

                    WB.Worksheets[0].Rows[16 + j].Cells[6].Value = dt.Rows[j][5].ToString().Trim();
                    WB.Worksheets[0].Rows[16 + j].Cells[7].Value = dt.Rows[j][6].ToString().Trim();
                    WB.Worksheets[0].Rows[16 + j].Cells[8].Value = dt.Rows[j][7].ToString().Trim();
                    WB.Worksheets[0].Rows[16 + j].Cells[9].Value = dt.Rows[j][8].ToString().Trim();
                    // Columns 9 to 13 are written as raw values rather than trimmed strings.
                    WB.Worksheets[0].Rows[16 + j].Cells[10].Value = dt.Rows[j][9];
                    WB.Worksheets[0].Rows[16 + j].Cells[11].Value = dt.Rows[j][10];
                    WB.Worksheets[0].Rows[16 + j].Cells[12].Value = dt.Rows[j][11];
                    WB.Worksheets[0].Rows[16 + j].Cells[13].Value = dt.Rows[j][12];
                    WB.Worksheets[0].Rows[16 + j].Cells[14].Value = dt.Rows[j][13];
                    WB.Worksheets[0].Rows[16 + j].Cells[15].Value = dt.Rows[j][14].ToString().Trim();

                    // The row is hidden when column 16 is "1". Column 15 is not written to the
                    // sheet.
                    if (dt.Rows[j][16].ToString().Trim().Equals("1"))
                        WB.Worksheets[0].Rows[16 + j].Hidden = true;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".xls";
                saveFileDialog.Filter = "Excel documents (.xls)|*.xls";
                // Nothing is saved on cancel. After saving, the file is opened with its default
                // application.
                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    string path = saveFileDialog.FileName;
                    WB.Save(path);
                    if (File.Exists(path))
                        Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                // Every failure in the export, including loading the template, shows this same
                // message.
                ExMessageBox.Show(2730, "File đang mở vui lòng đóng lại!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Applies the link editor style, and red text for ten_ct_can_dc and ten_ct_can_dc2, to the
        /// first field layout.
        /// </summary>
        private static void oBrowse_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid oNewGrid = sender as XamDataGrid;
            AddLinkStyle(oNewGrid);
            var fieldList = new[] { "ten_ct_can_dc", "ten_ct_can_dc2" };
            foreach (var field in oNewGrid.FieldLayouts[0].Fields)
            {
                if (fieldList.Any(x => x == field.Name))
                    AddStyleColor(field);
            }

        }
        /// <summary>
        /// Acts only when the option is "1" and a link_tracuu field exists, giving it a read-only
        /// link editor.
        /// </summary>
        static void AddLinkStyle(XamDataGrid grid)
        {
            if (M_LINK_TRACUU_HD != "1")
                return;

            var field = grid.FieldLayouts[0].Fields.FirstOrDefault(x => x.Name == "link_tracuu");
            if (field == null)
                return;



            Style style = new Style(typeof(LinkTextEditor));
            style.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, true));
            field.Settings.EditorStyle = style;
        }

        /// <summary>
        /// Read-only editor whose text turns red when the row's ct_can_dc is "1". The binding walks
        /// up to the CellValuePresenter to reach the record's data item.
        /// </summary>
        static void AddStyleColor(Field field)
        {
            Style style = new Style(typeof(XamTextEditor));
            style.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, true));
            Binding binding = new Binding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1),
                Path = new PropertyPath("Record.DataItem.ct_can_dc")
            };
            Setter setterC = new Setter
            {
                Property = Control.ForegroundProperty,
                Value = Brushes.Red
            };
            DataTrigger dtrigger = new DataTrigger { Binding = binding, Value = "1" };
            dtrigger.Setters.Add(setterC);
            style.Triggers.Add(dtrigger);

            field.Settings.EditorStyle = style;
        }

        /// <summary>
        /// Reads the grid's current view, so any row filter applies. Empty codes and the two fixed
        /// codes are skipped, and duplicates are removed; A, B, A, empty gives "A;B".
        /// </summary>
        static string GetMst4Check()
        {
            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            List<string> listMST = new List<string>();
            foreach (DataRowView drv in dv)
            {
                var mst = drv["ma_so_thue"].ToString().Trim();
                if (mst == "" || mst == "100000001" || mst == "1000000001")
                    continue;
                listMST.Add(mst);
            }
            string _datamstcheck = string.Join(";", listMST.Distinct());
            return _datamstcheck;
        }

        /// <summary>
        /// An empty code list shows a message and stops. Otherwise Mst.CheckStatus is called, and a
        /// non-empty result table opens in its own browse.
        /// </summary>
        static void btnMstInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fl = GetMst4Check();
                if (string.IsNullOrEmpty(fl))
                {
                    ExMessageBox.Show(2996, "Không có thông tin DN để kiểm tra!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                var dt = Mst.CheckStatus(fl);

                // Column spec entries are separated by ';' and read name:width:h=header,
                // optionally followed by more flags.
                string fields = "stt:45:h=Stt:N:FL;mst:100:h=Mã số thuế:FL;ten_cty:250:h=Tên công ty;tinh_trang:250:h=Tình trạng";

                if (M_LAN == "E")
                    fields = "stt:45:h=No.:N:FL;mst:100:h=Tax code:FL;ten_cty:250:h=Company name;tinh_trang:250:h=Status";

                if (dt.Rows.Count > 0)
                    ShowBrowseMST(dt, fields, M_LAN == "V" ? "Danh sách các DN đóng cửa, tạm dừng" : "List of customers closed or halted");
                else
                    ExMessageBox.Show(2990, "Các DN đều có tình trạng \"Đang hoạt động\"", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception)
            {
                // Any failure while checking or showing the result ends up in this message.
                ExMessageBox.Show(1123, "Lỗi, không lấy được thông tin dữ liệu. Vui lòng kiểm tra lại đường truyền mạng hoặc liên hệ Contoso để hỗ trợ.", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Uses a local browse that hides the static oBrowse name. The language is applied at
        /// background priority after the modal dialog starts.
        /// </summary>
        public static void ShowBrowseMST(DataTable data, string fields, string title)
        {

            LorlaNor.SM.FormBrowse.FormBrowse oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(data.DefaultView, fields);
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(title);
            oBrowse.frmBrw.LanguageID = "Glthuebk3TT80_MST";
            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                oBrowse.frmBrw.ChangeLanguage(StartupBase.M_LAN);
            }));
            oBrowse.ShowDialog();


        }

        /// <summary>
        /// Prints from a copy of the data set, so clearing names and filtering do not touch the
        /// grid. ten_kh and ten_kh2 are blanked on rows with an empty ma_ct. The copy's detail view
        /// keeps only rows with ma_ms &lt;&gt; 0 and ct = 2.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpManager = new ReportManager(commandInfo["rep_file"].ToString(), kindStyleReport);
            DataSet dsPrint = dsReport.Copy();

            for (int i = 0; i < dsPrint.Tables["tbDetail"].Rows.Count; i++)
            {
                if (dsPrint.Tables["tbDetail"].Rows[i]["ma_ct"].ToString().Trim().Equals(""))
                {
                    dsPrint.Tables["tbDetail"].Rows[i]["ten_kh"] = "";
                    dsPrint.Tables["tbDetail"].Rows[i]["ten_kh2"] = "";
                }
            }
            dsPrint.Tables["tbDetail"].DefaultView.RowFilter = "ma_ms <> 0 and ct = 2";

            rpManager.Preview(dsPrint);
        }
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The period boxes become whole months: periods 1 to 3 give the first day of month 1
            // through the first day of month 4 minus one day, the last day of month 3.
            DateTime StartDate = new DateTime((int)_frmGlthuebk3TT80.txtYear1.nValue, (int)_frmGlthuebk3TT80.txtPeriod1.nValue, 1);
            DateTime thisMonth = new DateTime((int)_frmGlthuebk3TT80.txtYear2.nValue, (int)_frmGlthuebk3TT80.txtPeriod2.nValue, 1);
            thisMonth = thisMonth.AddMonths(1);
            DateTime EndDate = thisMonth.AddDays(-1);
            string loai_kk = _frmGlthuebk3TT80.cbLoai_kk.GetListValue();
            // Any selected "*" overrides the other choices, so "01,*" becomes "*".
            if (loai_kk.Split(',').Contains("*"))
                loai_kk = "*";

            // The order sent is the selected index plus one as text, so the first item sends "1".
            CallGridGlthuebk3TT80(false, StartDate, EndDate, int.Parse(_frmGlthuebk3TT80.cbNhom_ct.Value.ToString()), _frmGlthuebk3TT80.txtma_tc.Text.ToString().Trim(), _frmGlthuebk3TT80.GetCondition(), kindStyleReport, (_frmGlthuebk3TT80.cbOrder.SelectedIndex + 1).ToString(), _frmGlthuebk3TT80.cbCt_mh.Value.ToString(), loai_kk);
        }


        /// <summary>
        /// Language "V" uses the Vbrowse specs and any other language the Ebrowse specs. A
        /// kindReport other than 0 or 1 yields an empty spec before hidden fields are applied.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string strField = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            strField = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            strField = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;

                default:
                    switch (kindReport)
                    {
                        case 0:
                            strField = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            strField = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return SetInvisbleFields(strField);
        }


        public static string SetInvisbleFields(string fieldbrowse)
        {
            // M_DC_THUE_CK keeps ten_vt for "2" or "3" and dia_chi for "1" or "3". M_MAU_THUE_CK
            // keeps kh_mau_hd and so_seri0 only for "1".
            string M_DC_THUE_CK = Sys.Option["M_DC_THUE_CK"].ToString().Trim();
            string M_MAU_THUE_CK = Sys.Option["M_MAU_THUE_CK"].ToString().Trim();

            List<string> hiddenFields = new List<string>();

            if (M_DC_THUE_CK != "2" && M_DC_THUE_CK != "3")
                hiddenFields.Add("ten_vt");
            if (M_DC_THUE_CK != "1" && M_DC_THUE_CK != "3")
                hiddenFields.Add("dia_chi");
            if (M_MAU_THUE_CK != "1")
            {
                hiddenFields.Add("kh_mau_hd");
                hiddenFields.Add("so_seri0");
            }

            // Reads the filter form, so this must run after Run has created it. A value of "0"
            // hides the quantity and price columns.
            if (_frmGlthuebk3TT80.cbCt_mh.Value.ToString().Trim() == "0")
            {
                hiddenFields.Add("dvt");
                hiddenFields.Add("so_luong");
                hiddenFields.Add("gia_nt");
                hiddenFields.Add("gia");
            }

            if (M_LINK_TRACUU_HD != "1")
            {
                hiddenFields.Add("link_tracuu");
                hiddenFields.Add("ma_tracuu");
            }

            if (!hiddenFields.Any())
                return fieldbrowse;
            // Entries whose name is hidden get ":IV" appended: with ten_vt hidden, "ten_vt:200"
            // becomes "ten_vt:200:IV". Empty entries, such as those from a trailing ';', pass
            // through unchanged.
            string[] xx = fieldbrowse.Split(';').ToArray();
            xx = xx.Select(x =>
            {
                if (x == "")
                    return x;
                string[] properties = x.Split(':');
                if (hiddenFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", xx);
        }
    }
}

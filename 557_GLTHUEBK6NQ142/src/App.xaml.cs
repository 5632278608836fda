/*
 * Runs a tax report screen: a modal filter form collects the period and conditions, then
 * CallGridGLTHUEBK2A runs the stored procedure named in the menu's command info and shows two
 * result tables in a two-grid browse window. All state is static and shared. Run loads options and
 * command info before anything else. The first load creates the SqlCommand parameters, and later
 * refreshes (Ctrl+R) only overwrite their values. Each load rebuilds dsReport, which F7 preview
 * reads. F4 opens the XML export form, and a custom Excel export merges both grids into one
 * workbook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls.Primitives;
using JalroTra;
using SmReport;
using LorlaNor.SM.FormBrowse2;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using System.Windows.Annotations;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using System.Diagnostics;
using LorlaNor;
using SmErrorLib;
using Infragistics.Windows.Editors;
using Infragistics.Excel;
using Thickness = System.Windows.Thickness;
using Style = System.Windows.Style;
using Setter = System.Windows.Setter;
using XmlAttribute = System.Xml.XmlAttribute;
using XmlElement = System.Xml.XmlElement;
using Binding = System.Windows.Data.Binding;
using Window = System.Windows.Window;
using Grid = System.Windows.Controls.Grid;
using RowDefinition = System.Windows.Controls.RowDefinition;
using TextBlock = System.Windows.Controls.TextBlock;
using Button = System.Windows.Controls.Button;
using ToolBar = System.Windows.Controls.ToolBar;
using Control = System.Windows.Controls.Control;
using Microsoft.Win32.SafeHandles;

namespace GLTHUEBK6NQ142
{
    class StartUp : StartupBase
    {

        /// <summary>
        /// Report data handed to ReportManager on F7. It is cleared and refilled on every load, in
        /// this order: tbDetail1, tbDetail2, DlPart3Table, then a copy of tbInfo.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// A single-row info table built in Run with default dates and empty strings. A fresh copy
        /// of it is appended to dsReport on each load, so later edits to this row show up in the
        /// next load.
        /// </summary>
        public static DataTable dtInfo = null;

        /// <summary>
        /// Selects which browse column strings fieldShow reads: 0 gives the *browse1 columns and 1
        /// gives the *browse2 columns. It stays -1 until CallGridGLTHUEBK2A first stores the
        /// caller's value.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string tableList = "v_GLTHUEBK6NQ142;ct70";
        public static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        public static FrmGLTHUEBK2A _frmGLTHUEBK2A;
        /// <summary>
        /// Stays false while the browse window is open and is set true only after it returns. This
        /// lets the filter form's Closing handler tell a real shutdown from a user closing the form
        /// while browsing.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Shared across loads. The first load adds all twelve parameters, and refresh calls look
        /// them up by name. A refresh before any first load would therefore fail on the missing
        /// parameters.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataRow commandInfo;

        public static string K_XML = "";
        /// <summary>
        /// These four values are sent unchanged as stored procedure parameters on every load.
        /// Loai_bc equal to "2" also hides the nh_vt1..nh_vt3 columns in fieldShow.
        /// </summary>
        public static string Pp_tinh_thue = "1";
        public static string Loai_bc = "*", Ma_dvcs = "";
        public static Decimal Thue_suat = 0;
        public static String M_VER_HTKK_NEW = "";
        /// <summary>
        /// Read once when the type initializes and read again in Run. SetInvisbleFields uses it to
        /// decide whether the lookup link columns are shown.
        /// </summary>
        static string M_LINK_TRACUU_HD = Sys.Option["M_LINK_TRACUU_HD"].ToString().Trim();

        /// <summary>
        /// ngay_ct1, ngay_ct2, ngay_lct1 and ngay_lct2 keep the dates of the last load; the Ctrl+R
        /// refresh passes them back in.
        /// </summary>
        public static DateTime M_ngay_ct0, ngay_ct1, ngay_ct2, ngay_lct1, ngay_lct2;
        static string title = "";
        static ToolBar tb = null;
        
        /// <summary>
        /// Entry point. It prepares the shared state, then blocks on the filter form's ShowDialog.
        /// The whole report session, including the browse window, runs inside that modal call.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "GLTHUEBK6NQ142";
            try
            {
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("ngay_lct1", typeof(DateTime));
                dtInfo.Columns.Add("ngay_lct2", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof(string));
                dtInfo.Columns.Add("M_MA_NT0", typeof(string));
                // One placeholder row. Its default(DateTime) values and empty codes sit in the
                // table until some other code fills them in.
                dtInfo.Rows.Add(new object[] { default(DateTime), default(DateTime),default(DateTime), default(DateTime), "", "" });

                K_XML = SysObj.GetOption("K_XML").ToString();
                M_VER_HTKK_NEW = (string)SysObj.GetOption("M_VER_HTKK_NEW");
                M_LINK_TRACUU_HD = Sys.Option["M_LINK_TRACUU_HD"].ToString().Trim();
                // When no command info exists for Menu_Id, nothing is shown and Run simply
                // returns.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    // The Vietnamese caption comes from "bar" and any other language uses "bar2".
                    // Both pass through Cat_Dau before becoming the window title.
                    if (M_LAN == "V")
                        title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    else title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    _frmGLTHUEBK2A = new FrmGLTHUEBK2A();
                    browseClosed = false;
                    _frmGLTHUEBK2A.Title = title;
                    _frmGLTHUEBK2A.ShowDialog();

                    // Reached only after the filter form closes. It ends the whole process rather
                    // than returning to the host.
                    Environment.Exit(0);
                }
            }
            catch (Exception excep)
            {
                // Any failure during setup or inside the modal session is handed to the error log
                // instead of escaping Run.
                ErrorLog.CatchMessage(excep);
            }
        }

        /// <summary>
        /// Runs the report and either builds the browse window (isFirstLoad true) or refreshes the
        /// existing one in place. kindReport selects the column set, and ma_tc, the two conditions
        /// and loai_kk go straight to the stored procedure.
        /// </summary>
        public static void CallGridGLTHUEBK2A(bool isFirstLoad, Object StartDate, Object EndDate, Object _ngay_lct1, Object _ngay_lct2, string ma_tc, string condition_1, string condition_2, int kindReport,string loai_kk)
        {
            kindStyleReport = kindReport;
            string stringBrowse1 = string.Empty;
            string stringBrowse2 = string.Empty;
            // Fills both column definition strings from command info. If kindReport is neither 0
            // nor 1, fieldShow returns false and both strings stay empty.
            fieldShow(kindStyleReport, ref stringBrowse1, ref stringBrowse2);
            DataSet ds;
            ngay_ct1 = Convert.ToDateTime(StartDate);
            ngay_ct2 = Convert.ToDateTime(EndDate);
            ngay_lct1 = Convert.ToDateTime(_ngay_lct1);
            ngay_lct2 = Convert.ToDateTime(_ngay_lct2);

            // The first load builds the command text and parameters, creates the browse window and
            // wires all of its handlers. The else branch only updates values and rebuilds the grid
            // layouts.
            if (isFirstLoad)
            {
                // The procedure name comes from the command info row; the values travel as named
                // parameters in the order that the procedure call text lists them.
                cmd.CommandText = @"Exec " + commandInfo["store_proc"] + @" @StartDate, @EndDate, @ngay_lct1,@ngay_lct2, @Thue_suat, @Pp_tinh_thue, @Loai_bc, @Ma_dvcs,@Condition_in,@Condition_out, @Ma_tc,@Loai_kk";
                // Dates go to the procedure as 8-digit year-month-day strings, such as the
                // yyyyMMdd form of the start date. An empty string is sent only when the value's
                // text form is empty.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@ngay_lct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ngay_lct1.ToString()) ? "" : string.Format("{0:yyyyMMdd}", ngay_lct1);
                cmd.Parameters.Add("@ngay_lct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ngay_lct2.ToString()) ? "" : string.Format("{0:yyyyMMdd}", ngay_lct2);
                cmd.Parameters.Add("@Thue_suat", SqlDbType.Decimal).Value = Thue_suat;
                cmd.Parameters.Add("@Pp_tinh_thue", SqlDbType.VarChar).Value = Pp_tinh_thue;
                cmd.Parameters.Add("@Loai_bc", SqlDbType.VarChar).Value = Loai_bc;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = Ma_dvcs;
                cmd.Parameters.Add("@Condition_in", SqlDbType.NVarChar).Value = condition_1;
                cmd.Parameters.Add("@Condition_out", SqlDbType.NVarChar).Value = condition_2;
                // Ma_tc is the only parameter given an explicit size of 100.
                cmd.Parameters.Add("@Ma_tc", SqlDbType.VarChar, 100).Value = ma_tc;
                cmd.Parameters.Add("@Loai_kk", SqlDbType.VarChar).Value = loai_kk;
                ds = Sql.ExcuteReader(cmd);
                dsReport.Tables.Clear();
                // Result sets 1 and 2 become the two grids' tables. They are copied so they can be
                // renamed and added to dsReport, which is independent of the result DataSet.
                DataTable tbDetail1 = ds.Tables[1].Copy();
                tbDetail1.TableName = "tbDetail1";
                DataTable tbDetail2 = ds.Tables[2].Copy();
                tbDetail2.TableName = "tbDetail2";
                dsReport.Tables.Add(tbDetail1);
                dsReport.Tables.Add(tbDetail2);
                var T_tien_thue_syvario_nt_t70 = 0M;
                var T_tien_thue_syvario_t70 = 0M;
                // Groups the rows of the first table by is_all and sums t_thue_nt and t_thue
                // within each group. Only the first group is kept, which is the group of the value
                // in the first row. With an empty table there are no groups and both totals stay
                // 0.
                var cackhoan = tbDetail1.Rows.Cast<DataRow>().GroupBy(x => x["is_all"]).Select(x => new Decimal[]{
                    x.Sum(y=> Sys.Data.ToDec(y["t_thue_nt"])),
                    x.Sum(y=> Sys.Data.ToDec(y["t_thue"]))
                }).ToArray();
                if (cackhoan.Length > 0)
                {
                    T_tien_thue_syvario_nt_t70 = cackhoan[0][0];
                    T_tien_thue_syvario_t70 = cackhoan[0][1];
                }
                var T_tien_thue_giam_goc_t60 = 0M;
                var T_thue_giam_goc_nt_t60 = 0M;
                // The same grouping applied to the second table, summing thue_giam_nt and
                // thue_giam for the group of its first row's is_all value.
                var cackhoan20 = tbDetail2.Rows.Cast<DataRow>().GroupBy(x => x["is_all"]).Select(x => new Decimal[]{
                    x.Sum(y=> Sys.Data.ToDec(y["thue_giam_nt"])),
                    x.Sum(y=> Sys.Data.ToDec(y["thue_giam"]))
                }).ToArray();
                if (cackhoan20.Length > 0)
                {
                    T_thue_giam_goc_nt_t60 = cackhoan20[0][0];
                    T_tien_thue_giam_goc_t60 = cackhoan20[0][1];
                }
                // Single-row summary for the report. col1 is the reduction total minus the first
                // table's tax total; for example, 500 minus 300 gives 200. col_nt1 is the same
                // difference in the _nt amounts.
                DataTable DlPart3Table = new DataTable();
                DlPart3Table.TableName = "DlPart3Table";
                DlPart3Table.Columns.Add(new DataColumn("col1", typeof(Decimal)));
                DlPart3Table.Columns.Add(new DataColumn("col_nt1", typeof(Decimal)));
                DataRow row = DlPart3Table.NewRow();
                row["col1"] = T_tien_thue_giam_goc_t60 - T_tien_thue_syvario_t70;
                row["col_nt1"] = T_thue_giam_goc_nt_t60 - T_tien_thue_syvario_nt_t70;
                DlPart3Table.Rows.Add(row);
                dsReport.Tables.Add(DlPart3Table);
                dsReport.Tables.Add(dtInfo.Copy());

                // The two grids are bound to the tables' default views and linked by the is_all
                // column. This object stays in oBrowse so later refreshes and handlers can reach
                // the same window.
                oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, tbDetail1.DefaultView, tbDetail2.DefaultView, stringBrowse1, stringBrowse2, "is_all");
                // "1 = 1" is always true, so the detail view starts with no rows filtered out.
                oBrowse.ObrowseViewCt.RowFilter = "1 = 1";
                oBrowse.F7 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.F4 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F4(oBrowse_F4); 
                oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += oBrowse_FieldLayoutInitialized;
                oBrowse.frmBrw.Title = title;
                // Rebinds the second grid directly to the full detail view after the browse is
                // constructed.
                oBrowse.frmBrw.oBrowseCt.DataSource = tbDetail2.DefaultView;

                // Removes any summaries on the first grid's first layout; summary fields are then
                // created only for the second grid.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, stringBrowse2);
                // Each time a row in the first grid becomes active, the handler resets the detail
                // filter so that all detail rows stay visible.
                oBrowse.frmBrw.oBrowse.RecordActivated += GrdBrowse_RecordActivated;
                // Tu edit xu ly xuat excel
                LorlaNor.SM.FormBrowse2.FormBrowse2.CustomizeExportExcelHandler cusExcel = new LorlaNor.SM.FormBrowse2.FormBrowse2.CustomizeExportExcelHandler(CustomizeExportExcel);
                oBrowse.CustomizeExportExcel += cusExcel;
                // btnDetail and btnOption are collapsed whether or not the tbReport toolbar is
                // found, because the next two lines search the browse window's ToolBar directly.
                Object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;
                if (obj != null)
                {
                    tb = obj as ToolBar;
                    ToolBarButton btnExportXML = new ToolBarButton();
                    btnExportXML.Name = "btnF4";
                    btnExportXML.Text = "Xuất XML";
                    btnExportXML.ToolTip = "F4";
                    btnExportXML.ImagePath = "Images\\Export.png";
                    btnExportXML.BorderBrush = Brushes.Transparent;
                    btnExportXML.Click += btnXuatXML_Click;
                    // Inserted at index 2, so the XML export button becomes the third item on the
                    // report toolbar. Both the click and the F4 key open the same XML form.
                    tb.Items.Insert(2, btnExportXML);
                    var btnSort = tb.FindName("btnOption") as ToolBarButton;
                    btnSort.Text = "Sắp xếp";
                }
                //Add group title
                Grid g = oBrowse.frmBrw.oBrowse.Parent as Grid;
                UIElement itemControl = oBrowse.frmBrw.oBrowse;
                if (itemControl != null)
                {
                    // Clearing removes the grid along with any other children of the parent, so
                    // the grid is added back after the caption.
                    g.Children.Clear();

                    RowDefinition newRow1 = new RowDefinition();
                    newRow1.Height = new GridLength(25);
                    g.RowDefinitions.Add(newRow1);

                    RowDefinition newRow2 = new RowDefinition();
                    newRow2.Height = new GridLength(1, GridUnitType.Star);
                    g.RowDefinitions.Add(newRow2);

                    Grid.SetRow(itemControl, 1);

                    var tb = new TextBlock();
                    tb.Text = IsVie ? "I. Hàng hóa, dịch vụ mua vào" : "I. Input VAT invoice list";
                    tb.FontWeight = FontWeights.Bold;
                    tb.Padding = new Thickness(15, 0, 0, 0);
                    g.Children.Add(tb);

                    g.Children.Add(itemControl);
                }

                // The same header layout for the second grid. Its parent is not cleared, so the
                // grid remains a child and only the caption is added.
                g = oBrowse.frmBrw.oBrowseCt.Parent as Grid;
                itemControl = oBrowse.frmBrw.oBrowseCt;
                if (itemControl != null)
                {
                    RowDefinition newRow1 = new RowDefinition();
                    newRow1.Height = new GridLength(25);
                    g.RowDefinitions.Add(newRow1);

                    RowDefinition newRow2 = new RowDefinition();
                    newRow2.Height = new GridLength(1, GridUnitType.Star);
                    g.RowDefinitions.Add(newRow2);

                    Grid.SetRow(itemControl, 1);

                    var tb = new TextBlock();
                    tb.Text = IsVie ? "II. Hàng hóa, dịch vụ bán ra" : "II. VAT reduction under resolution";
                    tb.FontWeight = FontWeights.Bold;
                    tb.Padding = new Thickness(15, 0, 0, 0);
                    g.Children.Add(tb);
                }

                // Record filtering is switched on only for the second grid.
                oBrowse.frmBrw.oBrowseCt.FieldSettings.AllowRecordFiltering = true;
                oBrowse.SetActiveRecord();
            }
            else
            {
                // Refresh path. It relies on the parameters created by an earlier first load and
                // overwrites only their values, keeping the command text unchanged.
                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@ngay_lct1"].Value = string.IsNullOrEmpty(ngay_lct1.ToString()) ? "" : string.Format("{0:yyyyMMdd}", ngay_lct1);
                cmd.Parameters["@ngay_lct2"].Value = string.IsNullOrEmpty(ngay_lct2.ToString()) ? "" : string.Format("{0:yyyyMMdd}", ngay_lct2);
                cmd.Parameters["@Thue_suat"].Value = Thue_suat;
                cmd.Parameters["@Pp_tinh_thue"].Value = Pp_tinh_thue;
                cmd.Parameters["@Loai_bc"].Value = Loai_bc;
                cmd.Parameters["@Ma_dvcs"].Value = Ma_dvcs;
                cmd.Parameters["@Condition_in"].Value = condition_1;
                cmd.Parameters["@Condition_out"].Value = condition_2;
                cmd.Parameters["@Ma_tc"].Value = ma_tc;
                cmd.Parameters["@Loai_kk"].Value = loai_kk;
                
                ds = Sql.ExcuteReader(cmd);
                dsReport.Tables.Clear();
                DataTable tbDetail1 = ds.Tables[1].Copy();
                tbDetail1.TableName = "tbDetail1";
                DataTable tbDetail2 = ds.Tables[2].Copy();
                tbDetail2.TableName = "tbDetail2";
                dsReport.Tables.Add(tbDetail1);
                dsReport.Tables.Add(tbDetail2);
                var T_tien_thue_syvario_nt_t70 = 0M;
                var T_tien_thue_syvario_t70 = 0M;
                var cackhoan = tbDetail1.Rows.Cast<DataRow>().GroupBy(x => x["is_all"]).Select(x => new Decimal[]{
                    x.Sum(y=> Sys.Data.ToDec(y["t_thue_nt"])),
                    x.Sum(y=> Sys.Data.ToDec(y["t_thue"]))
                }).ToArray();
                if (cackhoan.Length > 0)
                {
                    T_tien_thue_syvario_nt_t70 = cackhoan[0][0];
                    T_tien_thue_syvario_t70 = cackhoan[0][1];
                }
                var T_tien_thue_giam_goc_t60 = 0M;
                var T_thue_giam_goc_nt_t60 = 0M;
                var cackhoan20 = tbDetail2.Rows.Cast<DataRow>().GroupBy(x => x["is_all"]).Select(x => new Decimal[]{
                    x.Sum(y=> Sys.Data.ToDec(y["thue_giam_nt"])),
                    x.Sum(y=> Sys.Data.ToDec(y["thue_giam"]))
                }).ToArray();
                if (cackhoan20.Length > 0)
                {
                    T_thue_giam_goc_nt_t60 = cackhoan20[0][0];
                    T_tien_thue_giam_goc_t60 = cackhoan20[0][1];
                }
                DataTable DlPart3Table = new DataTable();
                DlPart3Table.TableName = "DlPart3Table";
                DlPart3Table.Columns.Add(new DataColumn("col1", typeof(Decimal)));
                DlPart3Table.Columns.Add(new DataColumn("col_nt1", typeof(Decimal)));
                DataRow row = DlPart3Table.NewRow();
                row["col1"] = T_tien_thue_giam_goc_t60 - T_tien_thue_syvario_t70;
                row["col_nt1"] = T_thue_giam_goc_nt_t60 - T_tien_thue_syvario_nt_t70;
                DlPart3Table.Rows.Add(row);
                dsReport.Tables.Add(DlPart3Table);
                dsReport.Tables.Add(dtInfo.Copy());

                // The layouts are rebuilt from the freshly copied tables and the current column
                // strings, so a change of kindReport or hidden fields takes effect. Sum fields are
                // recreated for both grids here.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                FieldLayout layout = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, stringBrowse1, tbDetail1);
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(layout);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, stringBrowse1);
                oBrowse.frmBrw.oBrowse.DataSource = tbDetail1.DefaultView;

                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                FieldLayout layoutct = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, stringBrowse2, tbDetail2);
                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(layoutct);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, stringBrowse2);
                oBrowse.frmBrw.oBrowseCt.DataSource = tbDetail2.DefaultView;
                oBrowse.SetActiveRecord();
            }
            // Only the first load opens the browse window, and this call blocks until the user
            // closes it. browseClosed is set before the filter form is closed so that the close is
            // not cancelled.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "GLTHUEBK6NQ142Browse";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmGLTHUEBK2A.Close();
            }
        }

        /// <summary>
        /// Whatever record becomes active, the detail grid's view filter is reset to the
        /// always-true "1 = 1".
        /// </summary>
        static void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataView dv = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            dv.RowFilter = "1 = 1";
        }
        /// <summary>
        /// Replaces the default Excel export. Each grid is exported to its own temporary file, the
        /// two files are merged into the path chosen in the save dialog, and the result is opened.
        /// If either grid is not a BasicGridView, nothing is exported.
        /// </summary>
        public static void CustomizeExportExcel(object sender, CusExcelEventArgs e)
        {
            try
            {
                // The current directory is saved first and restored only after a successful
                // export.
                string currentDirectory = Directory.GetCurrentDirectory();
                BasicGridView grd1 = e.Browse1 as BasicGridView;
                BasicGridView grd2 = e.Browse2 as BasicGridView;
                string relationKey = e.RelationKey;
                SaveFileDialog dlg = e.FileDlg;
                if (grd1 == null || grd2 == null)
                    return;
                /* Begin xuất dòng 1*/
                string fileName1 = Path.Combine(Path.GetTempPath(), "excel1" + Path.GetExtension(dlg.FileName));
                if (File.Exists(fileName1))
                {
                    File.Delete(fileName1);
                }
                GridViewExporter exporter = new GridViewExporter();
                exporter.Export(grd1, fileName1, false, false);
                /* End xuất dòng 1*/

                /* Begin xuất dòng 2*/
                string fileName2 = Path.Combine(Path.GetTempPath(), "excel2" + Path.GetExtension(dlg.FileName));
                if (File.Exists(fileName2))
                {
                    File.Delete(fileName2);
                }
                GridViewExporter exporter2 = new GridViewExporter();
                exporter2.Export(grd2, fileName2, false, false);
                /* End xuất dòng 2*/
                mergedWorkbook(fileName1, fileName2, dlg.FileName);
                if (File.Exists(dlg.FileName))
                {
                    Process.Start(dlg.FileName);
                }
                Directory.SetCurrentDirectory(currentDirectory);
            }
            catch
            {
                // Any failure in exporting, merging or opening shows the same message box, code
                // 5050, and the current directory is not restored on this path.
                ExMessageBox.Show(5050, "Không thể lưu tập tin!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Copies every sheet of the first file, then every sheet of the second, into a new
        /// workbook saved at destinationFileName.
        /// </summary>
        private static void mergedWorkbook(string fileName1, string fileName2, string destinationFileName)
        {
            Workbook wb1 = Workbook.Load(fileName1);
            Workbook wb2 = Workbook.Load(fileName2);
            Workbook destinationWorkbook = new Workbook();
            foreach (Worksheet sourceSheet in wb1.Worksheets)
            {
                //Tạo Worksheet mới trong destinationWorkbook
                string sheetName = "Hàng hóa, dịch vụ mua vào";
                int copyNumber = 1;
                // The first sheet gets the fixed caption. If a later sheet would clash, it is
                // named after its source sheet plus a counter starting at 2. For example, a second
                // source sheet named Sheet2 becomes "Sheet2 2".
                while (destinationWorkbook.Worksheets.Exists(sheetName))
                {
                    copyNumber++;
                    sheetName = sourceSheet.Name + " " + copyNumber;
                }
                Worksheet destinationSheet = destinationWorkbook.Worksheets.Add(sheetName);
                CopyWorksheetContent(sourceSheet, destinationSheet);
            }
            
            foreach (Worksheet sourceSheet in wb2.Worksheets)
            {
                //Tạo Worksheet mới trong destinationWorkbook
                string sheetName = "Hàng hóa, dịch vụ bán ra";
                int copyNumber = 1;
                while (destinationWorkbook.Worksheets.Exists(sheetName))
                {
                    copyNumber++;
                    sheetName = sourceSheet.Name + " " + copyNumber;
                }
                Worksheet destinationSheet = destinationWorkbook.Worksheets.Add(sheetName);
                CopyWorksheetContent(sourceSheet, destinationSheet);
            }
            destinationWorkbook.Save(destinationFileName);
        }

        /// <summary>
        /// Returns true only when the EXCEL_STRICT_MODE environment variable equals "true",
        /// ignoring case. An unset or empty variable gives false.
        /// </summary>
        private static bool ShouldVerifyExcel2007Xml()
        {
            string strictMode = Environment.GetEnvironmentVariable("EXCEL_STRICT_MODE");
            if (!string.IsNullOrEmpty(strictMode) && strictMode.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Copies cells by index, from row 0 and column 0 up to the counts enumerated by the source
        /// Rows and Columns collections. The format of each cell is copied before its value, and
        /// the column widths are copied last.
        /// </summary>
        private static void CopyWorksheetContent(Worksheet sourceSheet, Worksheet destinationSheet)
        {
            // Sao chép dữ liệu từ Worksheet nguồn sang Worksheet đích
            long rowCount = sourceSheet.Rows.LongCount();
            long columnCount = sourceSheet.Columns.LongCount();
            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    WorksheetCell sourceCell = sourceSheet.Rows[row].Cells[column];
                    WorksheetCell destinationCell = destinationSheet.Rows[row].Cells[column];
                    FormatCell(destinationCell, sourceCell);
                    destinationCell.Value = sourceCell.Value;
                }
            }
            for (int column = 0; column < columnCount; column++)
                destinationSheet.Columns[column].Width = sourceSheet.Columns[column].Width;
        }

        /// <summary>
        /// Only alignment, the font's bold, italic, name, height, strikeout and underline, and the
        /// number format string are carried over to the destination cell.
        /// </summary>
        static void FormatCell(WorksheetCell destinationCell, WorksheetCell sourceCell)
        {
            destinationCell.CellFormat.Alignment = sourceCell.CellFormat.Alignment;
            destinationCell.CellFormat.Font.Bold = sourceCell.CellFormat.Font.Bold;
            destinationCell.CellFormat.Font.Italic = sourceCell.CellFormat.Font.Italic;
            destinationCell.CellFormat.Font.Name = sourceCell.CellFormat.Font.Name;
            destinationCell.CellFormat.Font.Height = sourceCell.CellFormat.Font.Height;
            destinationCell.CellFormat.Font.Strikeout = sourceCell.CellFormat.Font.Strikeout;
            destinationCell.CellFormat.Font.UnderlineStyle = sourceCell.CellFormat.Font.UnderlineStyle;
            destinationCell.CellFormat.FormatString = sourceCell.CellFormat.FormatString;
        }
        /// <summary>
        /// Runs when a grid layout is created, and styles only the two name fields listed here in
        /// the first layout.
        /// </summary>
        static void oBrowse_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grd = sender as XamDataGrid;
            string[] lstWarningFields = new string[2] { "ten_ct_can_dc", "ten_ct_can_dc2" };
            foreach (Field field in grd.FieldLayouts[0].Fields)
            {
                if (lstWarningFields.Any(x => x == field.Name))
                    AddStyleColor(field);
            }
        }
        
        /// <summary>
        /// Reopens the hidden filter form for another query, moving focus to the year box once the
        /// dispatcher is idle. The Closing handler it adds hides the form instead of closing it
        /// until browseClosed is true. Each call adds one more such handler.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmGLTHUEBK2A.isFirstLoad = false;
            _frmGLTHUEBK2A.Visibility = Visibility.Visible;
            _frmGLTHUEBK2A.Dispatcher.BeginInvoke((Action)(() =>
            {
                _frmGLTHUEBK2A.txtYear2.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            _frmGLTHUEBK2A.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmGLTHUEBK2A.Visibility = Visibility.Hidden; };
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
        /// Both the toolbar button and F4 come here. The XML form is modal and shares the report
        /// title.
        /// </summary>
        private static void XuatXML()
        {
            FrmGLTHUEBK2AF4 form = new FrmGLTHUEBK2AF4();
            form.Title = title;
            LorlaNor.SysFunc.LoadIcon(form);
            form.ShowDialog();
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // Previews the report file named in command info with the current kind of report,
            // using dsReport as filled by the last load.
            ReportManager rep = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            rep.Preview(dsReport);
        }

        /// <summary>
        /// Refreshes the open browse window using the filter form's current code, conditions and
        /// declaration types, along with the dates stored from the previous load.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DateTime startDate = new DateTime((int)_frmGLTHUEBK2A.txtYear2.nValue, (int)_frmGLTHUEBK2A.txtPeriod1.nValue, 1);
            // The end date is the last day of txtPeriod2's month. For periods 1 to 3, it is the
            // first of month 3, plus one month, minus one day.
            DateTime EndDate = new DateTime((int)_frmGLTHUEBK2A.txtYear2.nValue, (int)_frmGLTHUEBK2A.txtPeriod2.nValue, 1);
            EndDate = EndDate.AddMonths(1);
            EndDate = EndDate.AddDays(-1);
            var loai_kk = _frmGLTHUEBK2A.cbLoai_kk.GetListValue();
            // A multi-select value that contains "*" anywhere is reduced to "*" alone. For
            // example, "1,*,3" becomes "*".
            if (loai_kk.Split(',').Contains("*")) loai_kk = "*";
            CallGridGLTHUEBK2A(false, ngay_ct1, ngay_ct2, ngay_lct1, ngay_lct2, _frmGLTHUEBK2A.txtma_tc.Text.ToString().Trim(), _frmGLTHUEBK2A.GetCondition()[0], _frmGLTHUEBK2A.GetCondition()[1], kindStyleReport, loai_kk);
        }

        /// <summary>
        /// Reads the column definitions for the current language and kindReport. The text before
        /// '|' becomes the first grid's columns and the text after it becomes the second grid's.
        /// Returns false if any step throws, such as a kindReport other than 0 or 1, or a value
        /// with no '|'.
        /// </summary>
        public static bool fieldShow(int kindReport, ref string stringBrowse1, ref string stringBrowse2)
        {
            try
            {
                string[] array = null;
                switch (M_LAN)
                {
                    case "V":
                        switch (kindReport)
                        {
                            case 0:
                                array = commandInfo["Vbrowse1"].ToString().Split('|');
                                break;
                            case 1:
                                array = commandInfo["Vbrowse2"].ToString().Split('|');
                                break;
                                
                        }
                        break;
                    default:
                        switch (kindReport)
                        {
                            case 0:
                                array = commandInfo["Ebrowse1"].ToString().Split('|');
                                break;
                            case 1:
                                array = commandInfo["Ebrowse2"].ToString().Split('|');
                                break;
                        }
                        break;
                }

                // Option-driven hiding applies only to the first grid. The nh_vt columns are
                // hidden in the second grid only when Loai_bc is "2".
                stringBrowse1 = SetInvisbleFields(array[0]);
                stringBrowse2 = array[1];
                if (Loai_bc == "2")
                {
                    stringBrowse2 = SetInvisbleFields(stringBrowse2, new string[] { "nh_vt1", "nh_vt2", "nh_vt3" });
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Marks hidden columns in a definition string made of ';'-separated entries, each of the
        /// form name:...:... Any entry whose first ':' part matches a hidden name gets ":IV"
        /// appended. For example, "nh_vt1:Nhóm:80" becomes "nh_vt1:Nhóm:80:IV". Empty entries are
        /// kept, so the separators stay the same.
        /// </summary>
        public static string SetInvisbleFields( string fieldbrowse, string[] hiddenFields)
        {
            if (!hiddenFields.Any()) return fieldbrowse;

            var pros = fieldbrowse.Split(';').ToArray();
            pros = pros.Select(x =>
            {
                if (x == "")
                    return x;
                var properties = x.Split(':');
                if (hiddenFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();

            return String.Join(";", pros);

        }

        /// <summary>
        /// Builds the hidden list from options. If M_MAU_THUE_CK is not "1", the invoice form and
        /// series columns are hidden; if M_LINK_TRACUU_HD is not "1", the lookup link and code
        /// columns are hidden. Marking then follows the same rule as the other overload.
        /// </summary>
        public static string SetInvisbleFields(string fieldbrowse)
        {
            string M_DC_THUE_CK = Sys.Option["M_DC_THUE_CK"].ToString().Trim();
            string M_MAU_THUE_CK = Sys.Option["M_MAU_THUE_CK"].ToString().Trim();
            var hiddenFields = new List<string>();

            if (M_MAU_THUE_CK != "1")
            {
                hiddenFields.Add("kh_mau_hd");
                hiddenFields.Add("so_seri0");
            }
            if (M_LINK_TRACUU_HD != "1")
            {
                hiddenFields.Add("link_tracuu");
                hiddenFields.Add("ma_tracuu");
            }
            if (!hiddenFields.Any()) return fieldbrowse;
            var pros = fieldbrowse.Split(';').ToArray();
            pros = pros.Select(x =>
            {
                if (x == "")
                    return x;
                var properties = x.Split(':');
                if (hiddenFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();
            return String.Join(";", pros);

        }

        /// <summary>
        /// Makes the field read-only, and its text turns red when the row's ct_can_dc value matches
        /// "1". The binding reaches the row through the nearest CellValuePresenter ancestor and its
        /// Record.DataItem.
        /// </summary>
        private static void AddStyleColor(Field field)
        {
            Style style = new Style(typeof(XamTextEditor));
            style.Setters.Add(new Setter(XamTextEditor.IsReadOnlyProperty, true));
            Binding binding = new Binding();
            binding.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            binding.Path = new PropertyPath(String.Format("Record.DataItem.ct_can_dc"));
            Setter setter = new Setter();
            setter.Property = Control.ForegroundProperty;
            setter.Value = Brushes.Red;
            DataTrigger trigger = new DataTrigger();
            trigger.Binding = binding;
            trigger.Value = "1";
            trigger.Setters.Add(setter);
            style.Triggers.Add(trigger);
            field.Settings.EditorStyle = style;

        }
    }
}

/*
 * Runs a tax listing report. Run reads system options and the command row for the menu id, then
 * shows FrmGLTHUEBK4 modally. CallGridGLTHUEBK3A runs the command's stored procedure into
 * dsReport, and on its first call it opens a FormBrowse grid over the detail table whose key
 * events drive the rest. Ctrl+L brings the form back and Ctrl+R reruns the query into the same
 * grid through a reused SqlCommand. F11 re-sorts and renumbers, F5 fills an Excel template from
 * tbHTKK, and F7 previews a printed report. All state lives in static fields shared by these
 * handlers, and the process exits once Run's form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Win32;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Excel;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using SmErrorLib;
using SmReport;
using SysLib;
using Sql = JalroTra.Sql;

namespace Glthuebk4
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the latest query result: table 0 is tbTongDorsarel, table 1 is tbDetail (bound to
        /// the grid), table 2 is tbHTKK, plus the info table. Each reload replaces it.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first load stores the report kind; fieldShow and the F7 report use it
        /// afterwards.
        /// </summary>
        public static int kindStyleReport = -1;
        public static String tableList = "v_GLTHUEBK3A";
        /// <summary>
        /// One-row info table with empty dates and codes, built in Run and attached to every result
        /// set.
        /// </summary>
        public static DataTable dtInfo;
        public static FormBrowse oBrowse;
        /// <summary>
        /// Shared by every load; parameters are added on the first load and only reassigned by name
        /// afterwards, so a reload depends on a first load having run.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static FrmGLTHUEBK4 _FrmGLTHUEBK4;
        /// <summary>
        /// Decides whether the parameter form may really close: false while the grid is open, true
        /// once the grid's dialog returns.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Command row for Menu_Id; supplies the stored procedure name, the browse column lists and
        /// the report file.
        /// </summary>
        public static DataRow commandInfo;
        public static string K_XML = "";
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        public static DateTime ngay_ct1;
        public static DateTime ngay_ct2;
        public static string M_IP_TIEN_NT, M_IP_TIEN;
        private static string title = "";

        #region Sub Main

        /// <summary>
        /// Reads options and the command row, then shows the form modally; if no command row is
        /// found, nothing is shown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glthuebk4";
            try
            {
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                // The table is added to dsReport on the first load and copied on later loads, so
                // it needs its one row in place before any query runs.
                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof(string));
                dtInfo.Columns.Add("M_MA_NT0", typeof(string));
                dtInfo.Rows.Add(new object[] { default(DateTime), default(DateTime), "", "" });

                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                K_XML = SysObj.GetOption("K_XML").ToString();

                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    // The "bar" caption is used for Vietnamese and "bar2" for any other M_LAN
                    // value; SysFunc.Cat_Dau is applied to either.
                    title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    if (M_LAN != "V") title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                    _FrmGLTHUEBK4 = new FrmGLTHUEBK4();
                    browseClosed = false;
                    _FrmGLTHUEBK4.Title = title;
                    _FrmGLTHUEBK4.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Ends the process whether the form closed normally or an exception was logged.
            Environment.Exit(0);
        }

        #endregion


        #region Events

        /// <summary>
        /// Loads the report. When isFirstLoad is true it builds the command and the grid and blocks
        /// until the grid closes; otherwise it refreshes the open grid in place.
        /// </summary>
        public static void CallGridGLTHUEBK3A(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string Ma_tc, string strCondition, int kindReport, string order)
        {
            if (isFirstLoad)
            {
                // ngay_ct1 and ngay_ct2 are set only here, so they keep the first load's dates
                // after reloads.
                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);

                // Parameters are passed by name to the stored procedure taken from the command
                // row; the text is built only once.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Nhom_ct, @Ma_tc, @Condition,@Order";
                // Dates go as yyyyMMdd text, e.g. 5 March 2014 becomes "20140305"; a value whose
                // ToString is empty sends an empty string. Any other value must be a boxed
                // DateTime for the cast.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (StartDate.ToString() == "") ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (EndDate.ToString() == "") ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Nhom_ct", SqlDbType.Int).Value = Nhom_ct;
                cmd.Parameters.Add("@Ma_tc", SqlDbType.VarChar, 100).Value = Ma_tc;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                cmd.Parameters.Add("@Order", SqlDbType.Int).Value = order;

                dsReport = Sql.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[2].TableName = "tbHTKK";
                // The first load adds dtInfo itself; a DataTable can belong to only one DataSet,
                // so reloads add a copy instead.
                dsReport.Tables.Add(dtInfo);

                if (!String.IsNullOrEmpty(Ma_tc.Trim()))
                {
                    // Ma_tc is pasted into the filter as a list, e.g. "6" gives "ma_ms IN(6)";
                    // blank or whitespace leaves the detail view unfiltered.
                    dsReport.Tables[1].DefaultView.RowFilter = "ma_ms IN(" + Ma_tc + ")";
                }

                kindStyleReport = kindReport;
                // The grid shows the detail table's default view, so the row filter above applies,
                // with columns chosen by fieldShow for the report kind.
                oBrowse = new FormBrowse(SysObj, dsReport.Tables[1].DefaultView, fieldShow(kindStyleReport));
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Ctrl+L is bound through the Ctrl+R delegate type, which it shares in signature.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
                oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                // Drops anything from the first "(" onward. For example, "Report (old)" becomes
                // "Report (TT78/2014) (from - to)", where the dates are the form's text boxes.
                int Pos = title.IndexOf("(");
                oBrowse.frmBrw.Title = (Pos >= 0 ? title.Substring(0, Pos) : title) + (M_LAN == "V" ? "(TT78/2014)" : "(Circular no. 78/2014)") + " (" + _FrmGLTHUEBK4.txtTuNgay.Text.Trim() + " - " + _FrmGLTHUEBK4.txtDenNgay.Text.Trim() + ")";

                // Rows are styled by the "bold" tag with the value "1" through FormBrowse.
                oBrowse.SetRowColorByTag2("bold", "1");
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                var tempEl = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            }
            else
            {
                // Reuses the parameters added on the first load and changes only their values.
                cmd.Parameters["@StartDate"].Value = (StartDate.ToString() == "") ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = (EndDate.ToString() == "") ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Nhom_ct"].Value = Nhom_ct;
                cmd.Parameters["@Ma_tc"].Value = Ma_tc;
                cmd.Parameters["@Condition"].Value = strCondition;
                cmd.Parameters["@Order"].Value = order;

                dsReport = Sql.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[2].TableName = "tbHTKK";
                dsReport.Tables.Add(dtInfo.Copy());

                if (!String.IsNullOrEmpty(Ma_tc.Trim()))
                {
                    dsReport.Tables[1].DefaultView.RowFilter = "ma_ms IN(" + Ma_tc + ")";
                }
                // Rebinding to the new detail view replaces the old rows in the open grid.
                oBrowse.frmBrw.oBrowse.DataSource = dsReport.Tables[1].DefaultView;

                int Pos = title.IndexOf("(");
                oBrowse.frmBrw.Title = (Pos >= 0 ? title.Substring(0, Pos) : title) + (M_LAN == "V" ? "(TT78/2014)" : "(Circular no. 78/2014)") + " (" + _FrmGLTHUEBK4.txtTuNgay.Text.Trim() + " - " + _FrmGLTHUEBK4.txtDenNgay.Text.Trim() + ")";

                // Old summaries are cleared before UpdateSumaryFields rebuilds them for the new
                // data.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

                oBrowse.SetActiveRecord();
            }
            if (isFirstLoad)
            {
                // Load Language
                oBrowse.frmBrw.LanguageID = "Glthuebk4Browse";

                // Blocks until the grid window closes; Ctrl+L and Ctrl+R run while this call
                // waits.
                oBrowse.ShowDialog();

                // Set before closing the form so its Closing handler lets the close go through
                // instead of hiding it.
                browseClosed = true;
                _FrmGLTHUEBK4.Close();
            }
        }

        /// <summary>
        /// Shows the hidden parameter form again with isFirstLoad cleared, so the form's next run
        /// refreshes the grid instead of opening a new one.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _FrmGLTHUEBK4.isFirstLoad = false;
            _FrmGLTHUEBK4.Visibility = Visibility.Visible;

            // Deferred to Background priority so focus is set after the form has become visible.
            _FrmGLTHUEBK4.Dispatcher.BeginInvoke(new Action(() => {

                _FrmGLTHUEBK4.txtYear2.Focus();

            }), System.Windows.Threading.DispatcherPriority.Background, new object[0]);

            // While the grid is open, closing the form is cancelled and the form is hidden, so it
            // can be shown again by the next Ctrl+L. This handler is added each time Ctrl+L is
            // pressed.
            _FrmGLTHUEBK4.Closing += delegate(object ss, CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _FrmGLTHUEBK4.Visibility = Visibility.Hidden;
            };

        }

        /// <summary>
        /// Hides optional columns based on two system options. It runs once, since it unsubscribes
        /// itself after scheduling the work.
        /// </summary>
        static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grd = sender as XamDataGrid;

            // Queued at Background priority so the field changes are made after the layout has
            // finished initializing.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() => {

                String LotchType = SysObj.GetOption("M_DC_THUE_CK").ToString();
                // M_DC_THUE_CK "2" or "3" keeps ten_vt, and "1" or "3" keeps dia_chi. For example,
                // "0" hides both and "3" keeps both.
                if (!(LotchType == "2" || LotchType == "3"))
                {
                    if (grd.FieldLayouts[0].Fields.Any(x=>x.Name == "ten_vt"))
                    {
                        // Each hidden column is both collapsed and set to zero width, and only if
                        // the layout has that field.
                        grd.FieldLayouts[0].Fields["ten_vt"].Visibility = System.Windows.Visibility.Collapsed;
                        grd.FieldLayouts[0].Fields["ten_vt"].Width = new FieldLength(0);
                    }
                }
                if (!(LotchType == "1" || LotchType == "3"))
                {
                    if (grd.FieldLayouts[0].Fields.Any(x => x.Name == "dia_chi"))
                    {
                        grd.FieldLayouts[0].Fields["dia_chi"].Visibility = System.Windows.Visibility.Collapsed;
                        grd.FieldLayouts[0].Fields["dia_chi"].Width = new FieldLength(0);
                    }
                }

                String BillColumn = SysObj.GetOption("M_MAU_THUE_CK").ToString();
                // Only M_MAU_THUE_CK "1" keeps kh_mau_hd and so_seri0 visible.
                if (BillColumn != "1")
                {
                    if (grd.FieldLayouts[0].Fields.Any(x => x.Name == "kh_mau_hd"))
                    {
                        grd.FieldLayouts[0].Fields["kh_mau_hd"].Visibility = System.Windows.Visibility.Collapsed;
                        grd.FieldLayouts[0].Fields["kh_mau_hd"].Width = new FieldLength(0);
                    }

                    if (grd.FieldLayouts[0].Fields.Any(x => x.Name == "so_seri0"))
                    {
                        grd.FieldLayouts[0].Fields["so_seri0"].Visibility = System.Windows.Visibility.Collapsed;
                        grd.FieldLayouts[0].Fields["so_seri0"].Width = new FieldLength(0);
                    }
                }


            }), System.Windows.Threading.DispatcherPriority.Background, new object[0]);

            oBrowse.DataGrid.FieldLayoutInitialized -= new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
        }

        static void oBrowse_F11(object sender, EventArgs e)
        {
            SapXep();
        }

        /// <summary>
        /// Asks for a sort order, sorts the grid view and tbHTKK, then renumbers their stt columns.
        /// Nothing changes if the dialog is not confirmed.
        /// </summary>
        static void SapXep()
        {
            DataView dtv_report = oBrowse.frmBrw.oBrowse.DataSource as DataView;

            FrmGLTHUEBK4Order frm = new FrmGLTHUEBK4Order();
            frm.ShowDialog();

            if (frm.isOk)
            {
                // Both sorts start with the group key; e.g. order "1" gives
                // "ma_ms,ngay_ct0,so_ct0,so_ct" for the grid and
                // "ftag,ngay_ct0sort,so_ct0,so_ctsort" for tbHTKK. Any other text sorts by the
                // group key alone.
                string sortField1 = "ma_ms";
                string sortField2 = "ftag";
                switch (frm.txtOrder.Text)
                {
                    case "1": sortField1 = sortField1 + "" + ",ngay_ct0,so_ct0,so_ct"; sortField2 = sortField2 + "" + ",ngay_ct0sort,so_ct0,so_ctsort"; break;
                    case "2": sortField1 = sortField1 + "" + ",ngay_ct,so_ct0,so_ct"; sortField2 = sortField2 + "" + ",ngay_ctsort,so_ct0,so_ctsort"; break;
                    case "3": sortField1 = sortField1 + "" + ",thue_suat,ngay_ct0,so_ct0,so_ct"; sortField2 = sortField2 + "" + ",thue_suat,ngay_ct0sort,so_ct0,so_ctsort"; break;
                    case "4": sortField1 = sortField1 + "" + ",ngay_ct,thue_suat,so_ct0,so_ct"; sortField2 = sortField2 + "" + ",ngay_ctsort,thue_suat,so_ct0,so_ctsort"; break;
                }
                dtv_report.Sort = sortField1;
                dsReport.Tables["tbHTKK"].DefaultView.Sort = sortField2;
                string ma_kh = "";
                int soHD = 1;
                // Numbers rows with a non-blank stt from 1 within each ma_ms run. For example,
                // ma_ms A, A, B gives 1, 2, 1. stt is not a sort key, so writing it does not move
                // rows while the loop walks them.
                for (int count = 0; count < dtv_report.Count; count++)
                {
                    if (!String.IsNullOrEmpty(dtv_report[count]["stt"].ToString().Trim()))
                    {
                        if (!dtv_report[count]["ma_ms"].ToString().Equals(ma_kh))
                        {
                            soHD = 1;
                            ma_kh = dtv_report[count]["ma_ms"].ToString();
                            dtv_report[count]["stt"] = soHD.ToString();
                        }
                        else
                        {
                            soHD++;
                            dtv_report[count]["stt"] = soHD.ToString();
                        }
                    }
                }

                // In tbHTKK every row whose stt parses as an integer is renumbered in sequence,
                // and a non-numeric stt restarts the count. For example, stt values 3, 5, blank, 7
                // become 1, 2, blank, 1.
                soHD = 0;
                int soHD_TEMP = -1;
                for (int count = 0; count < dsReport.Tables["tbHTKK"].DefaultView.Count; count++)
                {
                    if (Int32.TryParse(dsReport.Tables["tbHTKK"].DefaultView[count]["stt"].ToString(), out soHD_TEMP))
                    {
                        soHD = soHD + 1;
                        dsReport.Tables["tbHTKK"].DefaultView[count]["stt"] = soHD.ToString();
                    }
                    else
                    {
                        soHD = 0;
                    }
                }
            }
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            XuatExcelHTKK();
        }

        /// <summary>
        /// Fills a copy of the Excel template with the sorted and filtered tbHTKK rows and offers
        /// to save and open it. Any failure shows the same fixed message.
        /// </summary>
        public static void XuatExcelHTKK()
        {
            try
            {
                // ToTable takes the view's current sort, so the F11 order is carried into the
                // sheet.
                DataTable dt = dsReport.Tables["tbHTKK"].DefaultView.ToTable();
                string filePath = AppDomain.CurrentDomain.BaseDirectory;

                // The template is requested through SysObj.SynchroFile before it is loaded from
                // the Excel-Mau folder under the program directory.
                filePath = filePath + "\\Excel-Mau\\Glthuebk4.xls";
                SysObj.SynchroFile(@".\Excel-Mau", "Glthuebk4.xls");
                Workbook workbook = Workbook.Load(filePath);

                // The column is removed before reading, so the positional indexes below refer to
                // the remaining columns.
                if (dt.Columns.Contains("loai_hd_thue")) dt.Columns.Remove("loai_hd_thue");

                workbook.Worksheets[0].Columns[2].Hidden = true;
                workbook.Worksheets[0].Columns[3].Hidden = true;
                workbook.Worksheets[0].Columns[8].Hidden = true;
                workbook.Worksheets[0].Columns[10].Hidden = true;

                // Data starts at zero-based worksheet row 16, one sheet row per table row, in
                // cells 1 to 12.
                for (int q = 0; q < dt.Rows.Count; q++)
                {
                    workbook.Worksheets[0].Rows[16 + q].Cells[1].Value = dt.Rows[q][0].ToString().Trim();
                    workbook.Worksheets[0].Rows[16 + q].Cells[2].Value = dt.Rows[q][1].ToString().Trim();
                    workbook.Worksheets[0].Rows[16 + q].Cells[3].Value = dt.Rows[q][2].ToString().Trim();
                    workbook.Worksheets[0].Rows[16 + q].Cells[4].Value = dt.Rows[q][3].ToString().Trim();
                    String strNgay;
                    strNgay = dt.Rows[q][4].ToString();
                    // Column 4 is rewritten as dd/MM/yyyy when it parses as a date; if parsing
                    // fails, the raw text is kept.
                    try
                    {
                        DateTime valDate = DateTime.Parse(strNgay);
                        strNgay = valDate.ToString("dd'/'MM'/'yyyy");
                    }
                    catch (Exception ex) { }
                    workbook.Worksheets[0].Rows[16 + q].Cells[5].Value = strNgay;
                    workbook.Worksheets[0].Rows[16 + q].Cells[6].Value = dt.Rows[q][5].ToString().Trim();
                    workbook.Worksheets[0].Rows[16 + q].Cells[7].Value = dt.Rows[q][6].ToString().Trim();
                    workbook.Worksheets[0].Rows[16 + q].Cells[8].Value = dt.Rows[q][7].ToString().Trim();
                    // Cells 9 to 11 get the raw values rather than trimmed text, so they keep
                    // their original types.
                    workbook.Worksheets[0].Rows[16 + q].Cells[9].Value = dt.Rows[q][8];
                    workbook.Worksheets[0].Rows[16 + q].Cells[10].Value = dt.Rows[q][9];
                    workbook.Worksheets[0].Rows[16 + q].Cells[11].Value = dt.Rows[q][10];
                    workbook.Worksheets[0].Rows[16 + q].Cells[12].Value = dt.Rows[q][11].ToString().Trim();
                    // A row whose column 16 is "1" stays in the sheet but is hidden.
                    if (dt.Rows[q][16].ToString().Trim().Equals("1")) workbook.Worksheets[0].Rows[16 + q].Hidden = true;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.DefaultExt = ".xls";
                saveFileDialog.Filter = "Excel documents (.xls)|*.xls";

                // Nothing is saved if the dialog is cancelled. After saving, the file is opened
                // with its associated program.
                if (saveFileDialog.ShowDialog() == true)
                {
                    string fileName = saveFileDialog.FileName;
                    workbook.Save(fileName);

                    if (File.Exists(fileName))
                        System.Diagnostics.Process.Start(fileName);
                }
            }
            catch (Exception ex)
            {
                ExMessageBox.Show(2730, SysObj, "File đang mở vui lòng đóng lại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        static void btnXuatXML_Click(object sender, RoutedEventArgs e)
        {
            XuatXML();
        }

        static void oBrowse_F4(object sender, EventArgs e)
        {
            XuatXML();
        }

        /// <summary>
        /// Opens FrmGLTHUEBK4F4 modally with the report title and the program icon.
        /// </summary>
        static void XuatXML()
        {
            FrmGLTHUEBK4F4 frm = new FrmGLTHUEBK4F4();
            frm.Title = title;
            SysFunc.LoadIcon(frm);
            frm.ShowDialog();
        }

        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Previews the printed report from a copy of dsReport, so blanking names and filtering
        /// here leave the grid's data unchanged.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            DataSet tmpDsReport = dsReport.Copy();

            // Detail rows with an empty ma_ct get both customer name columns cleared.
            for (int count = 0; count < tmpDsReport.Tables["tbDetail"].Rows.Count; count++)
            {
                if (tmpDsReport.Tables["tbDetail"].Rows[count]["ma_ct"].ToString().Trim().Equals(""))
                {
                    tmpDsReport.Tables["tbDetail"].Rows[count]["ten_kh"] = "";
                    tmpDsReport.Tables["tbDetail"].Rows[count]["ten_kh2"] = "";
                }
            }
            // The report sees only detail rows with ma_ms 6 and ct 2 through this default view
            // filter.
            tmpDsReport.Tables["tbDetail"].DefaultView.RowFilter = "ma_ms = 6 and ct = 2";

            rm.Preview(tmpDsReport);
        }

        /// <summary>
        /// Reloads the open grid with the form's current values. Ma_tc is fixed to "6" and the
        /// order is the combo index plus one, so index 0 sends "1".
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The int.Parse throws if the group combo's value is not an integer.
            CallGridGLTHUEBK3A(false, _FrmGLTHUEBK4.txtTuNgay.Value, _FrmGLTHUEBK4.txtDenNgay.Value, int.Parse(_FrmGLTHUEBK4.cbNhom_ct.Value.ToString()),
                "6",
                _FrmGLTHUEBK4.GetCondition(), kindStyleReport, (_FrmGLTHUEBK4.cbOrder.SelectedIndex + 1).ToString());
        }

        #endregion

        #region Functions

        /// <summary>
        /// Picks the browse column list from the command row: M_LAN "V" (upper-cased) uses the
        /// Vbrowse columns and any other language uses the Ebrowse columns. Report kind 0 or 1
        /// picks column 1 or 2, and any other kind returns an empty string.
        /// </summary>
        public static String fieldShow(int kindReport)
        {
            string fieldShow = string.Empty;
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            fieldShow = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            fieldShow = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            fieldShow = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            fieldShow = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return fieldShow;
        }

        #endregion
    }
}

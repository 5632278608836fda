/*
 * Run reads system options, builds a one-row info table, loads the command settings for the menu,
 * sets the title by language, shows the filter form modally and then ends the process.
 * CallGridGLTHUEBK4A runs the stored procedure named in the command settings, names the first two
 * result tables, attaches the info table and shows the detail rows in a FormBrowse grid with
 * summary rows. Grid keys call back into this class: F5 exports to an Excel template, F7 previews
 * the printed report and Ctrl+R re-runs the query. The handlers share the static command, dataset
 * and browse objects, so the first-load call must come before any refresh, print or export.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Excel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
namespace Glthuebk4TT78
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds a single row that the filter form fills before each run, and is sent with the
        /// report data as tbInfo.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Built on the first load; refresh executes the same command object again.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataSet dsReport = new DataSet();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static string tableList = "v_GLTHUEBK3A";
        /// <summary>
        /// Stays -1 until the first load, then selects the browse columns and the report layout.
        /// </summary>
        public static int kindStyleReport = -1;

        public static FrmGLTHUEBK4A _frmGLTHUEBK4A;
        public static DataRow commandInfo;
        public static String M_ma_nt0;
        public static DateTime M_ngay_ct0;
        public static DateTime ngay_ct2;
      
        /// <summary>
        /// Number formats inserted into the summary format strings.
        /// </summary>
        public static string M_IP_TIEN_NT, M_IP_TIEN;
        public static string K_XML = "";
        public override void Run()
        {
            Namespace = "Glthuebk4TT78";
            try
            {
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof(string));
                dtInfo.Columns.Add("M_MA_NT0", typeof(string));
                // Adds the placeholder row that the filter form later overwrites as row 0.
                dtInfo.Rows.Add(new object[] { new DateTime(), new DateTime(), "", "" });


                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                K_XML = SysObj.GetOption("K_XML").ToString();

                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
               
                // When the menu has no command settings, no form is shown and execution goes
                // straight to the process exit.
                if (commandInfo != null)
                {
                    title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    if (M_LAN != "V")
                    {
                        // Uses bar when the language is V and replaces it with bar2 otherwise.
                        title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    }
                    _frmGLTHUEBK4A = new FrmGLTHUEBK4A();
                    _frmGLTHUEBK4A.Title = title;
                    _frmGLTHUEBK4A.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            // Runs after the filter form's dialog returns or after an exception, so the process
            // ends whether or not a report was shown.
            Environment.Exit(0);
        }
        /// <summary>
        /// Only a first load builds the command, the grid and its key handlers and then blocks in
        /// the grid dialog. Any other call re-executes the existing command and rebinds the grid,
        /// so it needs a completed first load.
        /// </summary>
        public static void CallGridGLTHUEBK4A(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string Ma_tc, string strCondition, int kindReport)
        {
            if (isFirstLoad)
            {
              
                ngay_ct2 = Convert.ToDateTime(EndDate);
                // The procedure name comes from the command settings, and the filter values go in
                // as parameters.
                cmd.CommandText = @"Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Nhom_ct, @Ma_tc, @Condition";
                // Dates are sent as yyyyMMdd strings, and a value whose text is empty is sent as
                // an empty string.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", EndDate);
                cmd.Parameters.Add("@Nhom_ct", SqlDbType.Int).Value = Nhom_ct;
                cmd.Parameters.Add("@Ma_tc", SqlDbType.VarChar, 100).Value = Ma_tc;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                // The procedure must return at least two result sets, because the first two tables
                // are renamed by index.
                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                // A DataTable can belong to only one DataSet at a time, so the first load adds
                // dtInfo itself and refresh adds a copy.
                dsReport.Tables.Add(dtInfo);
                kindStyleReport = kindReport;
                // The grid shows the detail table's default view with the column list from
                // fieldShow.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsReport.Tables["tbDetail"].DefaultView, fieldShow(kindStyleReport));
                oBrowse.Esc += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = title;
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.frmBrw.ToolBar.FindName("tbReport");
            }
            else
            {

                // Re-executes cmd with the parameter values set on the first load, and the dates,
                // group and condition passed to this call are not read on this path.
                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables.Add(dtInfo.Copy());
                oBrowse.frmBrw.oBrowse.DataSource = dsReport.Tables["tbDetail"].DefaultView;
                // The old summary definitions are cleared so that the summaries added below do not
                // stack on top of them.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }

            oBrowse.AddValueSummary(new string[] { "so_ct" }, new string[] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });
            // Foreign-currency totals use M_IP_TIEN_NT and local totals use M_IP_TIEN; for
            // example, an option value of N0 gives the format "{0:N0}".
            oBrowse.AddTotalSummary(new string[] { "t_tien_nt", "t_thue_nt", "t_tt_nt" }, "{0:" + M_IP_TIEN_NT + "}", SummaryCalculator.Sum);
            oBrowse.AddTotalSummary(new string[] { "t_tien", "t_thue", "t_tt" }, "{0:" + M_IP_TIEN + "}", SummaryCalculator.Sum);


            // ShowDialog blocks until the grid closes, then the filter form is closed, which lets
            // Run's own ShowDialog return and the process exit.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "Glthuebk4Browse";
                oBrowse.ShowDialog();
                _frmGLTHUEBK4A.Close();
            }
        }
        private static void oBrowse_F5(object sender, System.EventArgs e)
        {
            XuatExcelHTKK();
        }
        /// <summary>
        /// Needs a table named tbHTKK in dsReport. Any exception while loading, filling or saving
        /// shows the file-in-use message.
        /// </summary>
        public static void XuatExcelHTKK()
        {
            try
            {
                DataTable dtAux = dsReport.Tables["tbHTKK"].Copy();
                string Path = System.AppDomain.CurrentDomain.BaseDirectory;
                // The template is read from the Excel-Mau folder under the application directory.
                Path += @"\Excel-Mau\GLTHUEBK4TT28.xls";

                Workbook wb = Workbook.Load(Path);
                for (int i = 0; i < dtAux.Rows.Count; i++)
                {
                    // Data row i goes to zero-based worksheet row 16 + i, with data columns 0 to
                    // 10 in cells 1 to 11; for example, the third row (i = 2) lands in worksheet
                    // row 18.
                    wb.Worksheets[0].Rows[16 + i].Cells[1].Value = dtAux.Rows[i][0].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[2].Value = dtAux.Rows[i][1].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[3].Value = dtAux.Rows[i][2].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[4].Value = dtAux.Rows[i][3].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[5].Value = dtAux.Rows[i][4].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[6].Value = dtAux.Rows[i][5].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[7].Value = dtAux.Rows[i][6].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[8].Value = dtAux.Rows[i][7].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[9].Value = dtAux.Rows[i][8].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[10].Value = dtAux.Rows[i][9].ToString();
                    wb.Worksheets[0].Rows[16 + i].Cells[11].Value = dtAux.Rows[i][10].ToString();
                }


                SaveFileDialog saveFD = new SaveFileDialog();
                saveFD.DefaultExt = ".xls";
                saveFD.Filter = "Excel documents (.xls)|*.xls";
                // Show save file dialog box
                // Process save file dialog box results
                if (saveFD.ShowDialog() == true)
                {
                    string savefilename = saveFD.FileName;
                    // Save document
                    wb.Save(savefilename);
                }
            }
            catch
            {
                ExMessageBox.Show(2785, SysObj, "File đang mở vui lòng đóng lại!");
            }
                
        }
        private static void btnXuatXML_Click(object sender, RoutedEventArgs e)
        {
            XuatXML();
        }
        private static void oBrowse_F4(object sender, System.EventArgs e)
        {
            XuatXML();
        }
        private static void XuatXML()
        {
            // Opens the FrmGLTHUEBK4AF4 form modally with the report title and icon.
            FrmGLTHUEBK4AF4 frmXemIn = new FrmGLTHUEBK4AF4();
            frmXemIn.Title = title;
            SysFunc.LoadIcon(frmXemIn);
            frmXemIn.ShowDialog();
        }
        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // Uses the report file from the command settings and the template kind chosen on first
            // load.
            ReportManager rm = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            // The grid's current filter is applied to tbDetail before the preview, and ResetFilter
            // is called on it after the preview returns.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rm.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the hidden filter form's current controls and calls the grid method in refresh
            // mode.
            CallGridGLTHUEBK4A(false, _frmGLTHUEBK4A.txtTuNgay.Value, _frmGLTHUEBK4A.txtDenNgay.Value, int.Parse(_frmGLTHUEBK4A.cbNhom_ct.Value.ToString()), "", _frmGLTHUEBK4A.GetCondition(), kindStyleReport);
        }
        /// <summary>
        /// Uses Vbrowse1 or Vbrowse2 when the M_LAN option is V and Ebrowse1 or Ebrowse2 otherwise,
        /// for kinds 0 and 1. Any other kind returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string fieldShow = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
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

        /// <summary>
        /// Set in Run and reused for the grid and the FrmGLTHUEBK4AF4 form.
        /// </summary>
        private static string title = "";
    }
}

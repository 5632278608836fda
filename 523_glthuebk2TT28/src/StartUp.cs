/*
 * Drives one report screen from a parameter dialog to a browsable grid with exports. Run loads
 * system options, builds the one-row tbInfo table and looks up the command record for the current
 * menu id. It then shows FrmGLTHUEBK2A modally. CallGridGLTHUEBK2A, on its first load, runs the
 * command's stored procedure, keeps the result as tbDetail in the shared dsReport and opens a
 * FormBrowse grid that holds the Ctrl+R refresh, F7 preview, F4 XML and F5 Excel handlers. All
 * state lives in static fields, so the first load must run before any refresh or key handler,
 * because those handlers use cmd, oBrowse and commandInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Data;
using System.Windows.Media;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using LorlaNor;
using SmReport;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using Microsoft.Win32;
using Infragistics.Excel;

namespace glthuebk2TT28
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Shared report data. Table 0 is tbInfo and table 1 is tbDetail, and F7 appends tbtong and
        /// masothue after them. oBrowse_F7 reads Tables[0] and Tables[1] by index, so this order
        /// must hold.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Single-row header table. Run adds one placeholder row with default DateTime values and
        /// empty strings, and oBrowse_F7 reads M_MA_THUE from that row.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Stays -1 until the first grid load. It then holds the kindReport passed in, which
        /// selects the column set in fieldShow and is passed to ReportManager on F7.
        /// </summary>
        public static int kindStyleReport = -1; //-1 : no
        public static string tableList = "V_GLTHUEBK2TT28";
        public static FormBrowse oBrowse;
        public static FrmGLTHUEBK2A _frmGLTHUEBK2A;
        public static DataRow commandInfo;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        public static DateTime ngay_ct1, ngay_ct2;
        public static string M_IP_TIEN_NT;
        public static string M_IP_TIEN;
        /// <summary>
        /// Reused across loads. The first load sets its text and parameters, and the refresh branch
        /// re-executes it exactly as configured then.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static string K_XML = "";
        /// <summary>
        /// Localized caption taken from commandInfo. It is reused for the browse window and the XML
        /// form.
        /// </summary>
        private static string title = "";
        public override void Run()
        {
            StartupBase.Namespace = "glthuebk2TT28";
            try
            {
                // The cast throws if the variable is not a DateTime. The catch below logs that
                // error and Run ends without showing the dialog.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof(string));
                dtInfo.Columns.Add("M_MA_NT0", typeof(string));
                // Placeholder row so that row 0 always exists when oBrowse_F7 reads the tax code
                // from it.
                dtInfo.Rows.Add(new object[] { new DateTime(), new DateTime(), "", "" });

                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                K_XML = SysObj.GetOption("K_XML").ToString();
                commandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                // With no command record for the menu id, nothing is shown and Run simply returns.
                if (commandInfo != null)
                {
                    // M_LAN "V" selects the bar column, and any other value selects bar2.
                    if (StartupBase.M_LAN == "V") title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    else title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    _frmGLTHUEBK2A = new FrmGLTHUEBK2A();
                    _frmGLTHUEBK2A.Title = title;
                    // This blocks until the form closes. CallGridGLTHUEBK2A closes it after the
                    // browse window ends on the first load.
                    _frmGLTHUEBK2A.ShowDialog();
                }
            }
            catch (Exception e)
            {
                // Exceptions from Run are logged and not rethrown, so startup continues quietly.
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// On the first load this builds and runs the query, fills dsReport, creates the browse
        /// grid with its handlers and extra buttons, and shows it modally. On a refresh it only
        /// re-queries into a new tbDetail and rebinds the grid. Both paths then re-add the three
        /// summaries.
        /// </summary>
        public static void CallGridGLTHUEBK2A(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string strCondition, int kindReport)
        {
            if (isFirstLoad)
            {
                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);

                // The procedure name comes from the command record and is concatenated into the
                // text. The four values are bound as parameters.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Nhom_ct, @Condition";
                cmd.Parameters.Clear();
                // Dates are sent as eight-digit yyyyMMdd varchar strings. The cast needs StartDate
                // to be a boxed DateTime, and an empty string is sent when its text is empty.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                cmd.Parameters.Add("@Nhom_ct", SqlDbType.Int).Value = Nhom_ct;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                // The first result table is copied and renamed tbDetail, because the other methods
                // look it up by that name.
                DataTable dt_hang = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                dt_hang.TableName = "tbDetail";

                // Clearing first means tbInfo lands at index 0 and tbDetail at index 1 on every
                // first load.
                dsReport.Tables.Clear();
                dsReport.Tables.Add(dtInfo);
                dsReport.Tables.Add(dt_hang);



                kindStyleReport = kindReport;
                // fieldShow returns an empty column list when kindReport is neither 0 nor 1.
                oBrowse = new FormBrowse(SysObj, dt_hang.DefaultView, fieldShow(kindStyleReport));
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = title;
                // The extra buttons are added only when a tbReport toolbar exists. The F4 and F5
                // keys work either way.
                object ob = oBrowse.frmBrw.ToolBar.FindName("tbReport");

                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Hidden;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Hidden;
                if (ob != null)
                {
                    ToolBar tb = ob as ToolBar;

                    ToolBarButton buttonExportXML = new ToolBarButton();
                    buttonExportXML.Name = "btnF4";
                    buttonExportXML.Text = "Xuất XML";
                    buttonExportXML.ToolTip = "F4";
                    buttonExportXML.ImagePath = "Images\\Export.png"; ;
                    buttonExportXML.BorderBrush = Brushes.Transparent;
                    buttonExportXML.Click += new RoutedEventHandler(btnXuatXML_Click);
                    // The buttons are inserted at positions 2 and 3. Insert throws if the toolbar
                    // holds fewer items than the index.
                    tb.Items.Insert(2, buttonExportXML);

                    ToolBarButton buttonExportHTKK = new ToolBarButton();
                    buttonExportHTKK.Name = "btnF5";
                    buttonExportHTKK.Text = "Excel HTKK";
                    buttonExportHTKK.ToolTip = "F5";
                    buttonExportHTKK.ImagePath = "Images\\Export.png"; ;
                    buttonExportHTKK.BorderBrush = Brushes.Transparent;
                    buttonExportHTKK.Click += new RoutedEventHandler(btHTKK_Click);
                    tb.Items.Insert(3, buttonExportHTKK);
                }

            }
            else
            {
                // Drops the tables a previous F7 added, so dsReport is back to tbInfo plus
                // tbDetail before the new detail is added at index 1.
                if (dsReport.Tables.Count > 2)
                {
                    dsReport.Tables.Remove("tbTong");
                    dsReport.Tables.Remove("masothue");
                }

                if (dsReport.Tables.Contains("tbDetail"))
                    dsReport.Tables.Remove("tbDetail");
                // Re-executes cmd with the parameters set on the first load.
                DataTable dt_hang = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                dt_hang.TableName = "tbDetail";
                oBrowse.frmBrw.oBrowse.DataSource = dt_hang.DefaultView;
                dsReport.Tables.Add(dt_hang);

                // Clears the old definitions so the summaries added below are not stacked on those
                // from the previous load.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }

            // Label under the ngay_lct column, chosen by language.
            oBrowse.AddValueSummary(new string[] { "ngay_lct" }, new string[] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });
            // Currency totals use the number formats from the M_IP_TIEN_NT and M_IP_TIEN options,
            // wrapped into a composite format string.
            oBrowse.AddTotalSummary(new string[] { "t_tien_nt2", "t_thue_nt" }, "{0:" + M_IP_TIEN_NT + "}", SummaryCalculator.Sum);
            oBrowse.AddTotalSummary(new string[] { "t_tien2", "t_thue" }, "{0:" + M_IP_TIEN + "}", SummaryCalculator.Sum);


            // Only on the first load: show the grid modally, and when it closes, close the
            // parameter dialog so that Run's ShowDialog returns.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "glthuebk2TT28Browse";
                oBrowse.ShowDialog();
                _frmGLTHUEBK2A.Close();
            }

        }

        private static void btHTKK_Click(object sender, RoutedEventArgs e)
        {
            XuatExcelHTKK();
        }

        /// <summary>
        /// Builds the Excel export rows with twelve columns in a fixed order. XuatExcelHTKK copies
        /// columns 0–9 by index into sheet cells 1–10, so this order must not change.
        /// </summary>
        public static DataTable FilteData()
        {
            DataTable dt_report = new DataTable();

            dt_report.Columns.Add("stt", typeof(int));
            dt_report.Columns.Add("so_seri", typeof(string));
            dt_report.Columns.Add("so_ct", typeof(string));
            dt_report.Columns.Add("ngay_lct", typeof(string));
            dt_report.Columns.Add("ten_kh", typeof(string));
            dt_report.Columns.Add("ma_so_thue", typeof(string));
            dt_report.Columns.Add("ten_vt", typeof(string));
            dt_report.Columns.Add("t_tien2", typeof(double));
            dt_report.Columns.Add("t_thue", typeof(double));
            dt_report.Columns.Add("ghi_chu", typeof(string));
            dt_report.Columns.Add("ma_nh", typeof(string));
            dt_report.Columns.Add("ten_nh", typeof(string));

            foreach (DataRow dr in dsReport.Tables["tbDetail"].Rows)
            {
                // A row with blank so_ct becomes a placeholder: stt 1, a blank date mask and zero
                // amounts. It keeps ma_nh and ten_nh so its group heading is still written.
                if (string.IsNullOrEmpty(dr["so_ct"].ToString().Trim()))
                {
                    dt_report.Rows.Add(new object[]
                    {
                    1,  
                    null,
                    null,
                    "  /  /    ",
                    null,
                    null,
                    null,
                    0,
                    0,
                    null,
                    dr["ma_nh"],
                    dr["ten_nh"]
                    });
                }
                else
                {
                    // Formats the date as dd/MM/yyyy. The cast requires ngay_lct to hold a
                    // DateTime, not DBNull.
                    string Ngay_lct = string.Format("{0}/{1}/{2}", ((DateTime)dr["ngay_lct"]).ToString("dd"), ((DateTime)dr["ngay_lct"]).ToString("MM"), ((DateTime)dr["ngay_lct"]).ToString("yyyy"));
                    dt_report.Rows.Add(new object[]
                    {
                    dr["stt"],
                    dr["so_seri"],
                    dr["so_ct"],
                    Ngay_lct,
                    dr["ten_kh"],
                    dr["ma_so_thue"],
                    dr["ten_vt"],
                    dr["t_tien2"],
                    dr["t_thue"],
                    dr["ghi_chu"],
                    dr["ma_nh"],
                    dr["ten_nh"]
                    });
                }
               
            }

            return dt_report;

        }

        /// <summary>
        /// Fills a copy of the template workbook with grouped rows and writes it to the file the
        /// user picks. Cancelling the dialog writes nothing.
        /// </summary>
        public static void XuatExcelHTKK()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel 2003 (.xls)|*.xls";
            if (saveFileDialog.ShowDialog() == true)
            {
                string fileSave = saveFileDialog.FileName;
                string filepath = AppDomain.CurrentDomain.BaseDirectory;
                // The template is read from the Excel-Mau folder under the application base
                // directory, and Load replaces the empty Workbook.
                filepath += @"Excel-Mau\GLTHUEBK2TT28.xls";
                Workbook book = new Workbook();
                book = Workbook.Load(filepath);
                Worksheet sheet = book.Worksheets.ElementAt(0);
                // Data starts at zero-based sheet row 16.
                int rowExcel = 16;
                int stt = 0;
                bool checkCol1 = false;
                bool checkCol2 = false;
                bool checkCol3 = false;
                bool checkCol4 = false;
                bool checkCol5 = false;

                DataTable dt_Data = new DataTable();
                dt_Data = FilteData();
                decimal decTT = 0;
                decimal decThue = 0;

                // For ma_nh 1–5, the first row of each group first writes a heading "n.<ten_nh>:".
                // For groups 2–5, a "Tổng cộng:" row with the running sums goes before that
                // heading, and then the sums reset. For example, group-1 rows A and B followed by
                // group-2 row C give: row 16 heading 1, rows 17–18 A and B, row 19 total A+B, row
                // 20 heading 2, row 21 C, and row 22 the final total of C. The layout relies on
                // rows arriving grouped by ma_nh, and any other ma_nh value still advances
                // rowExcel, leaving a blank row.
                foreach (DataRow dr in dt_Data.Rows)
                {
                    if (dr["ma_nh"].ToString().Trim() == "1")
                    {
                        if (checkCol1 == false)
                        {
                            checkCol1 = true;
                            sheet.Rows[rowExcel].Cells[1].Value = "1." + dr["ten_nh"].ToString().Trim() + ":";
                            rowExcel++;
                        }

                        for (int i = 1; i < 11; i++)
                        {
                            // Sheet cell i takes data column i-1, from stt to ghi_chu. Cell 0 is
                            // left to the template.
                            sheet.Rows[rowExcel].Cells[i].Value = dr[i - 1];
                        }
                        // Amounts are parsed back from their text to decimal. Placeholder rows add
                        // 0.
                        decTT += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        decThue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    if (dr["ma_nh"].ToString().Trim() == "2")
                    {
                        if (checkCol2 == false)
                        {
                            // If no group-1 rows came first, this writes a total row of zeros.
                            sheet.Rows[rowExcel].Cells[1].Value = "Tổng cộng:";
                            sheet.Rows[rowExcel].Cells[8].Value = decTT;
                            sheet.Rows[rowExcel].Cells[9].Value = decThue;

                            decThue = 0; decTT = 0;

                            rowExcel++;
                            checkCol2 = true;
                            sheet.Rows[rowExcel].Cells[1].Value = "2." + dr["ten_nh"].ToString().Trim() + ":";
                            rowExcel++;
                        }

                        for (int i = 1; i < 11; i++)
                        {
                            sheet.Rows[rowExcel].Cells[i].Value = dr[i - 1];
                        }
                        decTT += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        decThue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    if (dr["ma_nh"].ToString().Trim() == "3")
                    {
                        if (checkCol3 == false)
                        {
                            sheet.Rows[rowExcel].Cells[1].Value = "Tổng cộng:";
                            sheet.Rows[rowExcel].Cells[8].Value = decTT;
                            sheet.Rows[rowExcel].Cells[9].Value = decThue;

                            decThue = 0; decTT = 0;

                            rowExcel++;
                            checkCol3 = true;
                            sheet.Rows[rowExcel].Cells[1].Value = "3." + dr["ten_nh"].ToString().Trim() + ":";
                            rowExcel++;
                        }

                        for (int i = 1; i < 11; i++)
                        {
                            sheet.Rows[rowExcel].Cells[i].Value = dr[i - 1];
                        }
                        decTT += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        decThue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    if (dr["ma_nh"].ToString().Trim() == "4")
                    {
                        if (checkCol4 == false)
                        {
                            sheet.Rows[rowExcel].Cells[1].Value = "Tổng cộng:";
                            sheet.Rows[rowExcel].Cells[8].Value = decTT;
                            sheet.Rows[rowExcel].Cells[9].Value = decThue;

                            decThue = 0; decTT = 0;
                            rowExcel++;
                            checkCol4 = true;
                            sheet.Rows[rowExcel].Cells[1].Value = "4." + dr["ten_nh"].ToString().Trim() + ":";
                            rowExcel++;
                        }

                        for (int i = 1; i < 11; i++)
                        {
                            sheet.Rows[rowExcel].Cells[i].Value = dr[i - 1];
                        }
                        decTT += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        decThue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    if (dr["ma_nh"].ToString().Trim() == "5")
                    {
                        if (checkCol5 == false)
                        {
                            sheet.Rows[rowExcel].Cells[1].Value = "Tổng cộng:";
                            sheet.Rows[rowExcel].Cells[8].Value = decTT;
                            sheet.Rows[rowExcel].Cells[9].Value = decThue;

                            decThue = 0; decTT = 0;
                            rowExcel++;
                            checkCol5 = true;
                            sheet.Rows[rowExcel].Cells[1].Value = "5." + dr["ten_nh"].ToString().Trim() + ":";
                            rowExcel++;
                        }

                        for (int i = 1; i < 11; i++)
                        {
                            sheet.Rows[rowExcel].Cells[i].Value = dr[i - 1];
                        }
                        decTT += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        decThue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    rowExcel++;
                }

                // Total for the last group. With no data, row 16 gets zero totals.
                sheet.Rows[rowExcel].Cells[1].Value = "Tổng cộng:";
                sheet.Rows[rowExcel].Cells[8].Value = decTT;
                sheet.Rows[rowExcel].Cells[9].Value = decThue;
                // Writes the filled workbook to the chosen path.
                book.Save(fileSave);
            }

            return;
        }
        /// <summary>
        /// Returns the row's trimmed ma_nh value.
        /// </summary>
        public static string GetTenNhom(DataRow dt_Row)
        {
            return dt_Row["ma_nh"].ToString().Trim();
        }

        private static void btnXuatXML_Click(object sender, RoutedEventArgs e)
        {
            XuatXML();
        }
        private static void oBrowse_F4(object sender, EventArgs e)
        {
            XuatXML();
        }
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            XuatExcelHTKK();
        }


        /// <summary>
        /// Opens FrmGLTHUEBK2AF4 modally with the browse title and its loaded icon. The toolbar
        /// button and F4 both come here.
        /// </summary>
        private static void XuatXML()
        {
            FrmGLTHUEBK2AF4 frmGLTHUEBK2AF4 = new FrmGLTHUEBK2AF4();
            frmGLTHUEBK2AF4.Title = title;

            LorlaNor.SysFunc.LoadIcon(frmGLTHUEBK2AF4);
            frmGLTHUEBK2AF4.ShowDialog();
        }

        /// <summary>
        /// Empty handler, so Esc triggers nothing beyond what FormBrowse itself does.
        /// </summary>
        public static void oBrowse_Esc(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds a totals table and a one-character-per-column tax-code table, appends both to
        /// dsReport, previews the report file named in commandInfo, and then calls ResetFilter on
        /// tbDetail.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rs = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse,ref dsReport,"tbDetail");
            // Index 1 is tbDetail, per the table order kept in dsReport.
            DataTable tbl = dsReport.Tables[1].Copy();

            double t_tt = 0, t_tt_nt = 0,
                   t_tien = 0, t_thue = 0,
                   t_tien_nt = 0, t_thue_nt = 0;

            // Groups 2–4 feed t_tt, t_tien, t_thue, t_tien_nt and t_thue_nt, while groups 1–4 feed
            // t_tt_nt. For example, a group-1 row with t_tien_nt2 = 100 adds 100 to t_tt_nt only.
            // A group-3 row with t_tien2 = 200 and t_thue = 20 adds 200 to t_tt and t_tien and 20
            // to t_thue. Group 5 adds nothing.
            List<int> manhomTT = new List<int>() { 2, 3, 4 };
            List<int> manhomNT = new List<int>() { 1,2, 3, 4 };

            foreach (DataRow dr in tbl.Rows)
            {
                int ma_nh = 0;
                // An unparsable ma_nh leaves 0, which is in neither list, so the row is skipped.
                int.TryParse(dr["ma_nh"].ToString().Trim(), out ma_nh);

                // Only t_tien2 is checked for blank text, and t_thue is parsed alongside it.
                if (manhomTT.Where(x=> x == ma_nh).Any() && !string.IsNullOrEmpty(dr["t_tien2"].ToString().Trim()))
                {
                    t_tt = t_tt + double.Parse(dr["t_tien2"].ToString().Trim());
                    t_tien = t_tien + double.Parse(dr["t_tien2"].ToString().Trim());
                    t_thue += double.Parse(dr["t_thue"].ToString().Trim());
                }
                if(manhomNT.Where(x => x == ma_nh).Any() && !string.IsNullOrEmpty(dr["t_tien_nt2"].ToString().Trim()))
                {
                    t_tt_nt = t_tt_nt + double.Parse(dr["t_tien_nt2"].ToString().Trim());
                }
                if (manhomTT.Where(x => x == ma_nh).Any() && !string.IsNullOrEmpty(dr["t_tien_nt2"].ToString().Trim()))
                {
                    t_tien_nt = t_tien_nt + double.Parse(dr["t_tien_nt2"].ToString().Trim());
                    t_thue_nt += double.Parse(dr["t_thue_nt"].ToString().Trim());
                }
               

            }

            // Removes the tables left by a previous F7, so each preview carries one totals table
            // and one masothue table.
            if (dsReport.Tables.Count == 4)
            {
                dsReport.Tables.Remove("tbTong");
                dsReport.Tables.Remove("masothue");
            }
            
            DataTable dtl = new DataTable();
            dtl.TableName = "tbtong";
            dtl.Columns.Add("tBanra", typeof(double));
            dtl.Columns.Add("tBanraGTGT", typeof(double));
            dtl.Columns.Add("tTienThue", typeof(double));
            dtl.Columns.Add("tBanra_nt", typeof(double));
            dtl.Columns.Add("tBanraGTGT_nt", typeof(double));
            dtl.Columns.Add("tTienThue_nt", typeof(double));

            // Single totals row. t_tt and t_tien are summed identically, so they are always equal.
            dtl.Rows.Add(new object[]{
                                        t_tt,
                                        t_tien,
                                        t_thue,
                                        t_tt_nt,
                                        t_tien_nt,
                                        t_thue_nt,
            });

            dsReport.Tables.Add(dtl);

            // Strips hyphens and spaces from the tax code, then makes one char column per
            // remaining character. For example, "12-34 5" becomes "12345", stored in columns
            // So0–So4 as '1'…'5'.
            string maST = dsReport.Tables[0].Rows[0]["M_MA_THUE"].ToString();
            DataTable dt_masothue = new DataTable();
            maST = maST.Replace("-", "");
            maST = maST.Replace(" ", "");
            dt_masothue.TableName = "masothue";

            string[] arrST = new string[maST.Length];
            for (int i = 0; i < maST.Length; i++)
            {
                dt_masothue.Columns.Add("So" + i.ToString(), typeof(char));
                arrST[i] = maST[i].ToString();
            }
            dt_masothue.Rows.Add(arrST);
            dsReport.Tables.Add(dt_masothue);

            rs.Preview(dsReport);

            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
           

        /// <summary>
        /// Refreshes the grid from the dialog's current controls. The nhom value must parse as an
        /// int, and isFirstLoad false keeps the existing browse window open.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridGLTHUEBK2A(false, _frmGLTHUEBK2A.txtTuNgay.Value, _frmGLTHUEBK2A.txtDenNgay.Value, int.Parse(_frmGLTHUEBK2A.cbNhom_ct.Value.ToString()),
                _frmGLTHUEBK2A.GetCondition(), kindStyleReport);
        }

        /// <summary>
        /// Chooses the grid column list from commandInfo. The M_LAN option, read here from SysObj
        /// and upper-cased, selects V or E columns, and kindReport 0 or 1 selects browse1 or
        /// browse2. Any other kind gives an empty string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string rs = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            rs = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            rs = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            rs = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            rs = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return rs;
        }
    }
}

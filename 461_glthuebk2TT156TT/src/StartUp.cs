/*
 * Runs the report: it reads system options, shows the filter form, runs the stored procedure named
 * in the menu's command record and shows the result in a browse grid. Static fields hold state
 * that the grid's key and toolbar handlers share across calls: the report DataSet, the reusable
 * SqlCommand, the browse window, the filter form and the chosen layout. CallGridGLTHUEBK2A must
 * run once with isFirstLoad true before any refresh, print or export, because that call builds the
 * command and the grid. The handlers re-sort and renumber rows, refresh with the stored command,
 * print with computed totals, fill an Excel template or open an XML export form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Excel;
using LorlaNor.SM.FormBrowse;
using Excel = Infragistics.Excel;
using System.Data.SqlClient;
using System.IO;
using SmReport;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace glthuebk2TT156TT
{
    class StartUp : StartupBase
    {

        /// <summary>
        /// Holds the single "tbInfo" row. It is always table 0 of dsReport, and oBrowse_F7 reads
        /// M_MA_THUE from it.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Report data shared by the grid and the printer. Table 0 is tbInfo and table 1 is
        /// tbDetail. oBrowse_F7 adds "tbtong" and "masothue", which brings the count to four.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse = null;
        /// <summary>
        /// The filter form stays open while the browse grid is shown. CTRL_R reads its current
        /// field values to refresh the grid.
        /// </summary>
        public static FrmGLTHUEBK2A _frmGLTHUEBK2A = null;
        /// <summary>
        /// Layout index passed to fieldShow and ReportManager. It stays -1 until the first grid
        /// load sets it.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string tableList = "V_GLTHUEBK2TT28";
        public static DataRow commandInfo = null;
        /// <summary>
        /// One command object is reused. The first load sets its text and parameters, and each
        /// refresh executes it again unchanged.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        public static DateTime ngay_ct1;
        public static DateTime ngay_ct2;
        /// <summary>
        /// Numeric format strings from the options. They are placed inside "{0:...}" for the grid
        /// totals.
        /// </summary>
        public static string M_IP_TIEN_NT;
        public static string M_IP_TIEN;
        public static string K_XML = "";
        static string title = "";

        /// <summary>
        /// Builds tbInfo with one default row, loads option values and the command record, then
        /// opens the filter form modally. Any exception is logged instead of being thrown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "glthuebk2TT156TT";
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

                // Seeds the single tbInfo row with default values. The code below only reads row
                // 0, so it must exist before the report is printed.
                dtInfo.Rows.Add(new object[] { default(DateTime), default(DateTime), "", "" });
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                K_XML = StartupBase.SysObj.GetOption("K_XML").ToString();
                commandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                // A menu id with no command record ends the run without opening any window.
                if (commandInfo != null)
                {
                    // The window title comes from "bar" or "bar2" depending on the session
                    // language, after passing through SysFunc.Cat_Dau.
                    if (StartupBase.M_LAN == "V")
                        title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    else
                        title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    
                    _frmGLTHUEBK2A = new FrmGLTHUEBK2A();
                    _frmGLTHUEBK2A.Title = title;
                    // Blocks until the filter form closes. The browse grid is opened from inside
                    // this modal session.
                    _frmGLTHUEBK2A.ShowDialog();
                    
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// With isFirstLoad true, it builds the command and report tables, creates the browse
        /// window and toolbar, and shows the grid modally. With isFirstLoad false, it only
        /// re-executes the stored command and swaps the grid data. Both paths then rebuild the
        /// footer summaries.
        /// </summary>
        public static void CallGridGLTHUEBK2A(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string strCondition, int kindReport)
        {
            if (isFirstLoad)
            {
                // Keeps the chosen period in static fields for later reads.
                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);

                // The procedure name comes from the command record. The four values travel as SQL
                // parameters.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Nhom_ct, @Condition";
                cmd.Parameters.Clear();
                // Dates are sent as eight-character text in year, month, day order. An argument
                // whose text is empty is sent as an empty string instead.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Nhom_ct", SqlDbType.Int).Value = Nhom_ct;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;

                // Copies the first result table so that the grid and dsReport own a detached
                // table.
                DataTable tbBrowse = SysObj.ExcuteReader(cmd).Tables[0].Copy();

                tbBrowse.TableName = "tbDetail";
                

                // Clearing first lets this call rebuild the set as exactly tbInfo followed by
                // tbDetail. That keeps tbDetail at index 1, where oBrowse_F7 expects it.
                dsReport.Tables.Clear();
                dsReport.Tables.Add(dtInfo);
                dsReport.Tables.Add(tbBrowse);

                kindStyleReport = kindReport;

                // The visible columns come from fieldShow, which uses the language and the layout
                // index.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbBrowse.DefaultView, fieldShow(kindStyleReport));
                oBrowse.Esc += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
                // Turns off editing so that only code, such as SapXep's renumbering, changes cell
                // values.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = title;
                object objReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;
                if (objReport != null)
                {
                    ToolBar tbReport = objReport as ToolBar;
                  
                    // Adds the XML and Excel export buttons at positions 2 and 3 of the report
                    // toolbar. Their clicks call the same methods as the F4 and F5 keys.
                    ToolBarButton  btnF4 = new ToolBarButton();
                    btnF4.Name = "btnF4";
                    btnF4.Text = "Xuất XML";
                    btnF4.ToolTip = "F4";
                    btnF4.ImagePath = @"Images\Export.png";
                    btnF4.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    btnF4.Click += new System.Windows.RoutedEventHandler(btnXuatXML_Click);
                    tbReport.Items.Insert(2, btnF4);
                    ToolBarButton btnF5 = new ToolBarButton();
                    btnF5.Name = "btnF5";
                    btnF5.Text = "Excel HTKK";
                    btnF5.ToolTip = "F5";
                    btnF5.ImagePath = @"Images\Export.png";
                    btnF5.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    btnF5.Click += new System.Windows.RoutedEventHandler(btHTKK_Click);
                    tbReport.Items.Insert(3, btnF5);

                    // Relabels the existing option button. This code attaches no handler to it.
                    ToolBarButton btnOrder = tbReport.FindName("btnOption") as ToolBarButton;
                    btnOrder.Text = "Sắp xếp";
                }

            }

            else
            {
                ///remove table update report lai
                if (dsReport.Tables.Count > 2)
                {
                    dsReport.Tables.Remove("tbTong");
                    dsReport.Tables.Remove("masothue");
                }

                if (dsReport.Tables.Contains("tbDetail"))
                    dsReport.Tables.Remove("tbDetail");


                // Executes the same command built on the first load. The dates, group and
                // condition passed to this call are not written into it.
                DataTable tbBrowse = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                tbBrowse.TableName = "tbDetail";
                oBrowse.frmBrw.oBrowse.DataSource = tbBrowse.DefaultView;
                // Re-adding the new tbDetail keeps dsReport in the same table order as after the
                // first load.
                dsReport.Tables.Add(tbBrowse);

                //Clear tong
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                // Existing summaries are cleared before the shared code below adds them again, so
                // a refresh does not stack duplicate footers.
                oBrowse.UpdateSumaryFields();

            }

            // Puts a language-specific total label under the ngay_lct column. The two calls that
            // follow sum the foreign-currency and base-currency amount and tax columns with the
            // option formats.
            oBrowse.AddValueSummary(new string[] { "ngay_lct" },
                                         new string[] { StartupBase.M_LAN == "V" ? "Tổng cộng:" : "Total:" });

            //foreign currency sum
            oBrowse.AddTotalSummary(new string[] { "t_tien_nt2", "t_thue_nt" }, "{0:" + M_IP_TIEN_NT + "}", SummaryCalculator.Sum);

            //VND sum
            oBrowse.AddTotalSummary(new string[] { "t_tien2", "t_thue" }, "{0:" + M_IP_TIEN + "}", SummaryCalculator.Sum);

            // On the first load the browse grid blocks here. After it closes, the filter form is
            // closed as well, which ends Run's ShowDialog.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "glthuebk2TT28Browse";
                oBrowse.ShowDialog();
                _frmGLTHUEBK2A.Close();
                

            }

        }

        static void oBrowse_F11(object sender, EventArgs e)
        {
            SapXep();
        }

        /// <summary>
        /// Asks for a sort order, sorts the grid view, then renumbers stt inside each ma_nh group.
        /// </summary>
        static void SapXep()
        {
            // This view is tbDetail's DefaultView, the same one FilteData reads. The sort set here
            // therefore also orders the Excel export.
            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;

            FrmGLTHueBK2AOrder newFrmSaple = new FrmGLTHueBK2AOrder();
            newFrmSaple.ShowDialog();

            if (newFrmSaple.isOk)
            {

                // Every order sorts by ma_nh first. Code "1" adds so_ct, code "2" adds ngay_lct
                // then so_ct, and any other text keeps ma_nh alone.
                string sort = "ma_nh";


                switch (newFrmSaple.txtOrder.Text)
                {

                    case "1":
                        sort += ",so_ct";
                        break;
                    case "2":
                        sort += ",ngay_lct,so_ct";
                        break;
                }

                dv.Sort = sort;

                // Restarts the count at 1 each time ma_nh changes while walking the sorted view.
                // For example, rows with ma_nh A, A, B get stt 1, 2, 1. Rows whose stt is blank
                // are skipped and leave both the count and the current group unchanged.
                string mathue = "";
                int stt = 1;
                for (int i = 0; i < dv.Count; i++)
                {
                    if (!string.IsNullOrEmpty(dv[i]["stt"].ToString().Trim()))
                    {
                        if (!dv[i]["ma_nh"].ToString().Equals(mathue))
                        {
                            stt = 1;
                            mathue = dv[i]["ma_nh"].ToString();
                            dv[i]["stt"] = stt.ToString();

                        }
                        else
                        {
                            stt++;
                            dv[i]["stt"] = stt.ToString();

                        }
                    }



                }





            }


        }




        static void btHTKK_Click(object sender, RoutedEventArgs e)
        {
            XuatExcelHTKK();
        }

        /// <summary>
        /// Copies tbDetail, in its current view order, into a flat table for the Excel template.
        /// The first ten columns are in sheet order, because XuatExcelHTKK writes columns 0 to 9
        /// into cells 1 to 10. ma_nh and ten_nh ride along only for grouping.
        /// </summary>
        public static System.Data.DataTable FilteData()
        {
            //Filt du lieu
            DataTable dt = new DataTable();
            dt.Columns.Add("stt", typeof(int)); 
            dt.Columns.Add("kh_mau_hd", typeof(string)); 
            dt.Columns.Add("so_seri", typeof(string)); 
            dt.Columns.Add("so_ct", typeof(string)); 
            dt.Columns.Add("ngay_lct", typeof(string));
            dt.Columns.Add("ten_kh", typeof(string));
            dt.Columns.Add("ma_so_thue", typeof(string)); 
            dt.Columns.Add("ten_vt", typeof(string)); 
            dt.Columns.Add("t_tien2", typeof(double)); 
            dt.Columns.Add("ghi_chu", typeof(string)); 
            dt.Columns.Add("ma_nh", typeof(string));
            dt.Columns.Add("ten_nh", typeof(string));



            foreach (DataRowView r in StartUp.dsReport.Tables["tbDetail"].DefaultView)
            {

                // A row with a blank so_ct becomes a placeholder. It gets stt 1, a blank date mask
                // and a zero amount, and it keeps its group fields.
                if (string.IsNullOrEmpty(r["so_ct"].ToString().Trim()))
                {
                    dt.Rows.Add(new object[] { 1, 
                                    null, 
                                    null,
                                    null, 
                                    "  /  /    ", 
                                    null, 
                                    null,
                                    null, 
                                    0, 
                                    null,
                                    r["ma_nh"],
                                    r["ten_nh"]});

                }
                else
                {
                    // Builds day/month/year text from ngay_lct. This cast needs the value to be a
                    // DateTime on every row that has a so_ct.
                    string ngay_lct = string.Format("{0}/{1}/{2}", ((DateTime)r["ngay_lct"]).ToString("dd"), ((DateTime)r["ngay_lct"]).ToString("MM"), ((DateTime)r["ngay_lct"]).ToString("yyyy"));

                    dt.Rows.Add(new object[] { r["stt"], 
                                    r["kh_mau_hd"], 
                                    r["so_seri"],
                                    r["so_ct"], 
                                    ngay_lct, 
                                    r["ten_kh"], 
                                    r["ma_so_thue"],
                                    r["ten_vt"], 
                                    r["t_tien2"], 
                                    r["ghi_chu"],
                                    r["ma_nh"],
                                    r["ten_nh"]});
                }

            }

            return dt;
        }



        /// <summary>
        /// Fills the sheet template from FilteData output and saves it under the name chosen in the
        /// dialog, then opens it. Cancelling the dialog does nothing.
        /// </summary>
        public static void XuatExcelHTKK()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Filter = "Excel 2003 (.xls)|*.xls";
            if (dlg.ShowDialog() == true)
            {

                string filename = dlg.FileName;

                //Doc file o nao
                string filepatch = System.AppDomain.CurrentDomain.BaseDirectory;
                // The template is loaded from the Excel-Mau folder under the application base
                // directory. The SynchroFile call below uses the same folder and file name.
                filepatch += @"Excel-Mau\GLTHUEBK2TT156TT.xls";

                //Kiem tra file ton tai hay ko ton tai
                StartupBase.SysObj.SynchroFile(@".\Excel-Mau", "GLTHUEBK2TT156TT.xls");

                Excel.Workbook w = new Excel.Workbook();
                w = Excel.Workbook.Load(filepatch);
                Excel.Worksheet ws = w.Worksheets.ElementAt(0);

                // Output starts at sheet row 16. dong0 is the next sheet row to write.
                int dong0 = 16;
                int stt = 0;
                Boolean isFirst = false;
                Boolean isFirst2 = false;
                Boolean isFirst3 = false;
                Boolean isFirst4 = false;
                Boolean isFirst5 = false;
                DataTable tbOutput = new DataTable();
                tbOutput = FilteData();
                decimal tongtien = 0;
                decimal tongthue = 0;
                //hien thong tin 
                foreach (DataRow r in tbOutput.Rows)
                {

                    // Each of the ma_nh codes 6 to 10 gets its own numbered section, 1 to 5. The
                    // first row of the section writes a heading. The first row of sections 2 to 5
                    // also writes "Tổng:" and the running total for the rows before it, then
                    // resets that total. Rows whose ma_nh matches none of these codes write
                    // nothing, but they still advance dong0.
                    if (r["ma_nh"].ToString().Trim() == "6")
                    {
                        if (!isFirst)
                        {
                            isFirst = true;

                            ws.Rows[dong0].Cells[1].Value = "1.Hàng hóa, dịch vụ không chịu thuế GTGT hoặc hàng hóa, dịch vụ áp thuế suất 0%:";
                            dong0 ++;
                        }
                        // Cells 1 to 10 receive the row's first ten columns.
                        for (int i = 1; i < 11; i++)
                        {
                            ws.Rows[dong0].Cells[i].Value = r[i - 1];
                        }
                        tongtien += r["t_tien2"] == DBNull.Value ? 0 : Convert.ToDecimal(r["t_tien2"]);
                       
                    }
                    if (r["ma_nh"].ToString().Trim() == "7")
                    {
                        if (!isFirst2)
                        {
                            ws.Rows[dong0].Cells[3].Value = "Tổng:";
                            ws.Rows[dong0].Cells[9].Value = tongtien;
                            tongthue = 0;
                            tongtien = 0;
                            dong0 = dong0 + 1;
                            isFirst2 = true;

                            ws.Rows[dong0].Cells[1].Value = "2." + r["ten_nh"].ToString().Trim() + ":";
                            dong0++;
                        }
                        for (int i = 1; i < 11; i++)
                        {
                            ws.Rows[dong0].Cells[i].Value = r[i - 1];
                        }
                        tongtien += r["t_tien2"] == DBNull.Value ? 0 : Convert.ToDecimal(r["t_tien2"]);
                       
                    }
                    if (r["ma_nh"].ToString().Trim() == "8")
                    {
                        if (!isFirst3)
                        {
                            ws.Rows[dong0].Cells[3].Value = "Tổng:";
                            ws.Rows[dong0].Cells[9].Value = tongtien;
                            tongthue = 0;
                            tongtien = 0;
                            dong0 = dong0 + 1;
                            isFirst3 = true;
                            ws.Rows[dong0].Cells[1].Value = "3." + r["ten_nh"].ToString().Trim() + ":";
                            dong0++;
                        }
                        for (int i = 1; i < 11; i++)
                        {
                            ws.Rows[dong0].Cells[i].Value = r[i - 1];
                        }
                        tongtien += r["t_tien2"] == DBNull.Value ? 0 : Convert.ToDecimal(r["t_tien2"]);
                        
                    }
                    if (r["ma_nh"].ToString().Trim() == "9")
                    {
                        if (!isFirst4)
                        {
                            ws.Rows[dong0].Cells[3].Value = "Tổng:";
                            ws.Rows[dong0].Cells[9].Value = tongtien;
                            tongthue = 0;
                            tongtien = 0;
                            dong0 = dong0 + 1;
                            isFirst4 = true;
                            ws.Rows[dong0].Cells[1].Value = "4." + r["ten_nh"].ToString().Trim() + ":";
                            dong0++;
                        }
                        for (int i = 1; i < 11; i++)
                        {
                            ws.Rows[dong0].Cells[i].Value = r[i - 1];
                        }
                        tongtien += r["t_tien2"] == DBNull.Value ? 0 : Convert.ToDecimal(r["t_tien2"]);
                       
                    }
                    if (r["ma_nh"].ToString().Trim() == "10")
                    {
                        if (!isFirst5)
                        {
                            ws.Rows[dong0].Cells[3].Value = "Tổng:";
                            ws.Rows[dong0].Cells[9].Value = tongtien;
                            tongthue = 0;
                            tongtien = 0;
                            dong0 = dong0 + 1;
                            isFirst5 = true;
                            ws.Rows[dong0].Cells[1].Value = "5." + r["ten_nh"].ToString().Trim() + ":";
                            dong0++;
                        }
                        for (int i = 1; i < 11; i++)
                        {
                            ws.Rows[dong0].Cells[i].Value = r[i - 1];
                        }
                        tongtien += r["t_tien2"] == DBNull.Value ? 0 : Convert.ToDecimal(r["t_tien2"]);
                       
                    }
                    //bat dau 1->5

                    dong0++;
                }



                ws.Rows[dong0].Cells[3].Value = "Tổng:";
                ws.Rows[dong0].Cells[9].Value = tongtien;

                // The file is opened with the shell's default application only if it exists after
                // saving.
                w.Save(filename);
                if (File.Exists(filename))
                    System.Diagnostics.Process.Start(filename);

            }
        }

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
        /// Opens the XML export form modally, using the report's title.
        /// </summary>
        private static void XuatXML()
        {
            FrmGLTHUEBK2AF4 frm = new FrmGLTHUEBK2AF4();
            frm.Title = title;
            SysFunc.LoadIcon(frm);
            frm.ShowDialog();
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Prints through ReportManager. It first adds a one-row totals table and a table that
        /// holds the tax code one character per column, then previews a copy of the whole DataSet.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
           ReportManager rm = new ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);

           // Table 1 is tbDetail, by the order CallGridGLTHUEBK2A keeps.
           DataTable tb = dsReport.Tables[1].Copy();
         
           double tDoanhthu = 0;
           double tDoanhthuNT = 0;
           double tDoanhthuKVAT = 0;
           double tDoanhthuKVATNT = 0;
           double tDoanhthuVAT = 0;
           double tDoanhthuVATNT = 0;
            foreach(DataRow r in tb.Rows)
            {
                // DBNull amounts count as 0. Every row adds to the overall totals. Rows with ma_nh
                // 1, 2 or 6 go to the KVAT sums and all other rows to the VAT sums. For example,
                // ma_nh 1 with 100 and ma_nh 5 with 50 give totals of 150, 100 and 50.
                tDoanhthu += Convert.ToDouble(r["t_tien2"] == DBNull.Value? 0 : r["t_tien2"]);
                tDoanhthuNT += Convert.ToDouble(r["t_tien_nt2"] == DBNull.Value ? 0 : r["t_tien_nt2"]);
                if (r["ma_nh"].ToString().Trim() == "1"|| r["ma_nh"].ToString().Trim() == "2" || r["ma_nh"].ToString().Trim() == "6")
                {
                    tDoanhthuKVAT += Convert.ToDouble(r["t_tien2"] == DBNull.Value ? 0 : r["t_tien2"]);
                    tDoanhthuKVATNT += Convert.ToDouble(r["t_tien_nt2"] == DBNull.Value ? 0 : r["t_tien_nt2"]);
                }
                else
                {
                    tDoanhthuVAT += Convert.ToDouble(r["t_tien2"] == DBNull.Value ? 0 : r["t_tien2"]);
                    tDoanhthuVATNT += Convert.ToDouble(r["t_tien_nt2"] == DBNull.Value ? 0 : r["t_tien_nt2"]);
                }
            }
           //remove table del bm
           if (dsReport.Tables.Count == 4)
           {
               // A count of four means an earlier print already added these tables. Removing them
               // stops a repeated print from failing on duplicate names.
               dsReport.Tables.Remove("tbTong");
               dsReport.Tables.Remove("masothue");
           }

           DataTable tb2 = new DataTable();
           tb2.TableName = "tbtong";
           tb2.Columns.Add("tDoanhthu", typeof(double));
           tb2.Columns.Add("tDoanhthuNT", typeof(double));
           tb2.Columns.Add("tDoanhthuKVAT", typeof(double));
           tb2.Columns.Add("tDoanhthuKVATNT", typeof(double));
           tb2.Columns.Add("tDoanhthuVAT", typeof(double));
           tb2.Columns.Add("tDoanhthuVATNT", typeof(double));
           tb2.Rows.Add(new object[] {tDoanhthu, tDoanhthuNT, tDoanhthuKVAT, tDoanhthuKVATNT, tDoanhthuVAT, tDoanhthuVATNT });
           dsReport.Tables.Add(tb2);

           string mathue = dsReport.Tables[0].Rows[0]["M_MA_THUE"].ToString();
           DataTable tb1 = new DataTable();
           // Dashes and spaces are stripped before splitting. For example, "01-23 4" becomes five
           // columns, So0 to So4, holding 0, 1, 2, 3 and 4. An empty code gives a table with no
           // columns.
           mathue = mathue.Replace("-", "");
           mathue = mathue.Replace(" ", "");
           tb1.TableName = "masothue";
           string[] myCArray = new string[mathue.Length];


           for (int i = 0; i < mathue.Length; i++)
           {
               tb1.Columns.Add("So" + i.ToString(), typeof(char));
               myCArray[i] = mathue[i].ToString();
           }


           tb1.Rows.Add(myCArray);
           dsReport.Tables.Add(tb1);
           // The report gets a copy, so anything the preview does to its data leaves dsReport
           // unchanged.
           DataSet data = dsReport.Copy();
          
           rm.Preview(data);
         
        }


        /// <summary>
        /// Refresh key. It reads the filter form's current values and reruns the grid with
        /// isFirstLoad false. cbNhom_ct's value must parse as an int.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridGLTHUEBK2A(false, _frmGLTHUEBK2A.txtTuNgay.Value,
                                      _frmGLTHUEBK2A.txtDenNgay.Value,
                                      int.Parse(_frmGLTHUEBK2A.cbNhom_ct.Value.ToString()),
                                      _frmGLTHUEBK2A.GetCondition(), kindStyleReport);


        }

        /// <summary>
        /// Picks the browse column list from the command record. Language "V", compared in upper
        /// case, uses the Vbrowse fields, and any other language uses the Ebrowse fields. A layout
        /// other than 0 or 1 returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string str = string.Empty;
            string LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            str = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            str = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            str = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            str = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return str;
        }
    }
}

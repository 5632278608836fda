/*
 * Runs one report command end to end: Run reads the command row and system options, then shows the
 * filter form modally. CallReport with isFirstLoad true executes the command's stored procedure,
 * stores a header table and both result tables in the shared dsglso1 DataSet, and opens a browse
 * grid. Later calls with isFirstLoad false reuse the same command object, browse window and static
 * fields. Key handlers on the browse use that shared state: F5 opens detail rows for the selected
 * row, F7 and Ctrl+P preview the report, Ctrl+R reruns CallReport with the filter form's current
 * values, and Ctrl+L shows the filter form again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace GLTH2TK
{
    /// <summary>
    /// Only Run is an instance member; every other field and method is static, so values set by one
    /// call stay visible to the browse key handlers afterwards.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds up to three tables named tableInfo, tbDetail and tableDetail; report previews pass
        /// it whole, and the F5 handler reads tableDetail from it.
        /// </summary>
        public static DataSet dsglso1 = new DataSet();
        /// <summary>
        /// Set from mau_bc on each CallReport and passed to ReportManager; it stays -1 until
        /// CallReport has run.
        /// </summary>
        private static int KindStyleReport = -1;

        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Trimmed ghi_no_co with "*" replaced by "0"; F7 passes it to ReportManager.
        /// </summary>
        public static string no_co;
        /// <summary>
        /// Keeps the trimmed value with "*" unchanged, so GetTableShow can still match the "*" case
        /// when building detail columns.
        /// </summary>
        public static string _ghi_no_co;

        public static string Title = "";

        public static string TableList = "v_GLTH2";

        private static FormBrowse oBrowse;
        private static FrmFilter _Form;
        /// <summary>
        /// False while the browse window is open; the Closing handler added on Ctrl+L reads it to
        /// choose between hiding and really closing the filter form.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Created once on the first load; refreshes only change its parameter values, so the
        /// parameter names must stay the same in both branches of CallReport.
        /// </summary>
        private static SqlCommand cmd;

        /// <summary>
        /// These three hold the settings of the last CallReport, which Ctrl+R and the F5 detail
        /// view reuse; the defaults apply only before the first call.
        /// </summary>
        private static string loai_bc = "3";
        private static int mau_bc =0;
        private static string condition = "";

        public override void Run()
        {
            StartupBase.Namespace = "GLTH2TK";
            // Catch Command Information
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);

            // A missing command row stops here, before any option is read, because later steps
            // index CommandInfo by column name.
            if (CommandInfo == null)
            {
                ExMessageBox.Show(2535, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The application is shut down only when it runs on its own, not inside ZalnoVel.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            // Load Configuration
            M_ma_nt0 = (StartupBase.SysObj.GetOption("M_MA_NT0")).ToString();
            // The cast requires the M_NGAY_KY1 system variable to hold a DateTime.
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = (StartupBase.SysObj.GetOption("M_IP_TIEN")).ToString();
            M_IP_TIEN_NT = (StartupBase.SysObj.GetOption("M_IP_TIEN_NT")).ToString();

            // FormFilter
            Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
            // Any language code other than "V" uses the title2 column.
            if (StartupBase.M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());

            _Form = new FrmFilter();
            browseClosed = false;
            SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            // ShowDialog blocks Run until the filter form closes; the first-load path of
            // CallReport closes it once its browse window has been closed.
            _Form.ShowDialog();
        }
        /// <summary>
        /// Builds a one-row header table for the printed report. Captions are chosen by loai_bc,
        /// and a value outside "1" to "4" leaves all four captions empty. Dates are formatted as
        /// dd-MM-yyyy, or left empty when the value's string is empty. The from date goes into
        /// ngay_ct1 and the to date into ngay_ct2.
        /// </summary>
        public static DataTable CreateTableInfo(Object tu_ngay, Object den_ngay, string tk, 
            string ten_tk, string ten_tk2, string loai_bc)
        {
            DataTable table = new DataTable("tableInfo");

            table.Columns.Add("tk");
            table.Columns.Add("ten_tk");
            table.Columns.Add("ten_tk2");
            table.Columns.Add("ngay_ct1");
            table.Columns.Add("ngay_ct2");
            table.Columns.Add("CaptionMa");
            table.Columns.Add("CaptionMa2");
            table.Columns.Add("CaptionTen");
            table.Columns.Add("CaptionTen2");
            string CaptionMa = string.Empty, CaptionMa2 = string.Empty, CaptionTen = string.Empty, CaptionTen2 = string.Empty;
            switch (loai_bc)
            {
                case "2":
                    CaptionMa = "TK ĐỐI ỨNG"; CaptionMa2 = "REF. ACCOUNT";
                    CaptionTen = "TÊN TK ĐỐI ỨNG"; CaptionTen2 = "REFERENCE ACCOUNT NAME";
                    break;
                case "1":
                    CaptionMa = "TÀI KHOẢN"; CaptionMa2 = "ACCOUNT";
                    CaptionTen = "TÊN TÀI KHOẢN"; CaptionTen2 = "ACCOUNT NAME";
                    break;
                case "3":
                    CaptionMa = "MÃ KHÁCH"; CaptionMa2 = "CUSTOMER ID";
                    CaptionTen = "TÊN KHÁCH HÀNG"; CaptionTen2 = "CUSTOMER NAME";
                    break;
                case "4":
                    CaptionMa = "MÃ DỰ ÁN"; CaptionMa2 = "PROJECT ID";
                    CaptionTen = "TÊN DỰ ÁN"; CaptionTen2 = "PROJECT NAME";
                    break;
            }
            var DenNgay = string.IsNullOrEmpty(tu_ngay.ToString())? "": string.Format("{0:dd-MM-yyyy}", tu_ngay);
            var TuNgay = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", den_ngay);
            table.Rows.Add(new object[] { tk, ten_tk, ten_tk2, DenNgay, TuNgay, CaptionMa, CaptionMa2, CaptionTen, CaptionTen2});
            return table;
        }

        /// <summary>
        /// Runs the report query and shows or refreshes the browse. On the first load it builds the
        /// command and browse and then blocks in ShowDialog. On a refresh it replaces the three
        /// tables in dsglso1 and rebinds the existing grid, so a first-load call must already have
        /// happened.
        /// </summary>
        public static void CallReport(bool isFirstLoad, Object tu_ngay, Object den_ngay, string tk, string ten_tk, string ten_tk2, string condition, string loai_bc, int mau_bc, string ghi_no_co)
        {
            StartUp.loai_bc = loai_bc;
            StartUp.mau_bc = mau_bc;
            StartUp.condition = condition;
            no_co = ghi_no_co.Trim();
            _ghi_no_co = ghi_no_co.Trim();
            // Only the copy given to ReportManager maps "*" to "0"; _ghi_no_co keeps "*".
            if (no_co == "*") no_co = "0";
            
            DataTable tb, tb1;
            string store = CommandInfo["store_proc"].ToString();
            string ColumnsShow = GetTableShow(mau_bc, loai_bc, false, ghi_no_co);
            // The stored procedure receives dates as yyyyMMdd text, or an empty string when no
            // date was entered.
            string NgayCtu1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", tu_ngay);
            string NgayCtu2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", den_ngay);
            KindStyleReport = mau_bc;

            if (isFirstLoad)
            {
                // In T-SQL, EXEC with a variable runs the procedure whose name the variable holds,
                // so the procedure name from the command row is passed as the @store parameter.
                cmd = new SqlCommand("EXEC @store @loai_bc,@ngay_ct1, @ngay_ct2, @tk, @condition");

                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                cmd.Parameters.Add("@loai_bc", SqlDbType.Char).Value = loai_bc;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = NgayCtu1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = NgayCtu2;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;


                // The result must hold at least two tables: Tables[0] feeds the main grid and
                // Tables[1] holds the detail rows used by F5.
                DataSet result = StartupBase.SysObj.ExcuteReader(cmd);

                // Add Table
                tb = result.Tables[0];
                tb.TableName = "tbDetail";
                tb1 = result.Tables[1];
                tb1.TableName = "tableDetail";

                // Copies are added because a DataTable can belong to only one DataSet at a time.
                // The grid binds to the original tb, while previews read these copies.
                dsglso1.Tables.Clear();
                dsglso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2, loai_bc).Copy());
                dsglso1.Tables.Add(tb.Copy());
                dsglso1.Tables.Add(tb1.Copy());

                oBrowse = new FormBrowse(StartupBase.SysObj, tb.DefaultView, ColumnsShow);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.F5 +=new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Ctrl+L is wired through the GridKeyUp_CTRL_R delegate type, so both keys share
                // one handler signature.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);


                oBrowse.frmBrw.Title = Title + (StartupBase.M_LAN == "V" ? ": Tk " : ": Account ") + tk;
            }
            else
            {
                // Removing a table by name throws if it is absent. tbDetail and tableDetail are
                // removed without a check, so they must still be in dsglso1 from an earlier call;
                // only tableInfo is checked first.
                dsglso1.Tables.Remove("tbDetail");
                dsglso1.Tables.Remove("tableDetail");
                if (dsglso1.Tables.Contains("tableInfo"))  dsglso1.Tables.Remove("tableInfo");

                cmd.Parameters["@store"].Value = store;
                cmd.Parameters["@loai_bc"].Value = loai_bc;
                cmd.Parameters["@ngay_ct1"].Value = NgayCtu1;
                cmd.Parameters["@ngay_ct2"].Value = NgayCtu2;
                cmd.Parameters["@tk"].Value = tk;
                cmd.Parameters["@condition"].Value = condition;

                DataSet result = StartupBase.SysObj.ExcuteReader(cmd);

                // Add Table
                DataTable tb2 = result.Tables[0];
                tb2.TableName = "tbDetail";
                DataTable tb3 = result.Tables[1];
                tb3.TableName = "tableDetail";

                dsglso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2, loai_bc).Copy());
                dsglso1.Tables.Add(tb2.Copy());
                dsglso1.Tables.Add(tb3.Copy());

                // The field layout is rebuilt from ColumnsShow because mau_bc or ghi_no_co may
                // have changed the column set since the last run.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fd = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, ColumnsShow, tb2);
                oBrowse.DataGrid.FieldLayouts.Add(fd);
                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, ColumnsShow);

                oBrowse.DataGrid.DataSource = tb2.DefaultView;

                // Old summary definitions are cleared before UpdateSumaryFields, so the summaries
                // added below are not stacked on top of the earlier ones.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();

                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
                // The detail button is enabled only when the new result has rows.
                if (tb2.Rows.Count > 0)
                    (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).IsEnabled = true;
            }

            oBrowse.frmBrw.Title = Title + (StartupBase.M_LAN == "V" ? ": Tk " : ": Account ") + tk;

            // Runs on both paths. The number format comes from the options: an option value X
            // gives the format string "{0:X}".
            oBrowse.AddValueSummary(new string[] { "ten", "ten2" }, new string[] { "Tổng phát sinh trong kỳ:", "Total arising amount:" });
            oBrowse.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + (StartupBase.SysObj.GetOption("M_IP_TIEN_NT")) + "}", SummaryCalculator.Sum);
            oBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + (StartupBase.SysObj.GetOption("M_IP_TIEN")) + "}", SummaryCalculator.Sum);

            if (isFirstLoad)
            {
                // ShowDialog blocks until the user closes the browse. browseClosed is then set so
                // that the Ctrl+L Closing handler allows _Form.Close to close the form, which ends
                // the ShowDialog in Run.
                oBrowse.frmBrw.LanguageID = "GLTH2TKBrowse";
                oBrowse.ShowDialog();
                browseClosed = true;
                _Form.Close();
            }
        }

        /// <summary>
        /// Opens a detail window for the selected summary row. It only acts on a data record whose
        /// ma cell is not DBNull.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            // Lay ma doi tuong o dong dang chon de xem chi tiet.

            // Filter field detail
            if (oBrowse.ActiveRecord == null
                || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            if (oBrowse.ActiveRecord.Cells["ma"].Value!=DBNull.Value)
            {
                // Single quotes are doubled for the DataTable filter syntax; a ma of A'B gives the
                // expression ma='A''B'.
                DataRow[] filteredRows = dsglso1.Tables["tableDetail"].Select("ma='" + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Replace("'", "''") + "'");

                // Copy the filtered rows into a new table
                DataView view = (filteredRows.Length > 0 ? filteredRows.CopyToDataTable() : dsglso1.Tables["tableDetail"].Clone()).DefaultView;

                // Numbers runs of equal stt_rec in view order. The first row of each run gets the
                // next number and the following rows of that run get DBNull; stt_rec values X, X,
                // Y give 1, empty, 2. The same stt_rec appearing again later, after a different
                // value, gets a new number.
                string _stt_rec = "#";
                int k = 1;
                for (int i = 0; i < view.Count; i++)
                {
                    if (_stt_rec == view[i]["stt_rec"].ToString())
                    {
                        view[i]["stt"] = DBNull.Value;
                    }
                    else
                    {
                        view[i]["stt"] = k++;
                        _stt_rec = view[i]["stt_rec"].ToString();
                    }
                }

                // Detail columns use the stored mau_bc and loai_bc, and _ghi_no_co so that "*" can
                // still match.
                FormBrowse oDetail = new FormBrowse(StartupBase.SysObj, view,
                    GetTableShow(mau_bc, loai_bc, true, _ghi_no_co));

                oDetail.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);

                // The title takes the first two cells of the selected row.
                string MA_DT = oBrowse.ActiveRecord.Cells[0].Value.ToString().Trim();
                string TEN_DT = oBrowse.ActiveRecord.Cells[1].Value.ToString().Trim();
                oDetail.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của " + MA_DT + " - " + TEN_DT);
                if (StartupBase.M_LAN != "V")
                    oDetail.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + MA_DT + " - " + TEN_DT);
                oDetail.AddValueSummary(new string[] { "dien_giai" }, new string[] {(StartupBase.M_LAN == "V"? "Tổng phát sinh trong kỳ:": "Total arising amount:")});
                oDetail.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + (StartupBase.SysObj.GetOption("M_IP_TIEN_NT")) + "}", SummaryCalculator.Sum);
                oDetail.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + (StartupBase.SysObj.GetOption("M_IP_TIEN")) + "}", SummaryCalculator.Sum);
                
                oDetail.frmBrw.LanguageID = "GLTH2TKDetail";
                oDetail.ShowDialog();
            }
        }
        /// <summary>
        /// Reruns the report with the filter form's current dates, account and ghi_no_co, but with
        /// the condition, loai_bc and mau_bc stored by the last CallReport.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, _Form.tblten_tk.Text,
            _Form.txttk.RowResult["ten_tk2"].ToString(), condition, loai_bc, mau_bc, _Form.txtghi_no_co.Text.Trim());
        }
        /// <summary>
        /// Shows the filter form again without reopening it. The handler cancels closing while the
        /// browse is still open, saves the controls through SetControl and hides the form instead.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.txttk.IsFocus = true;
            SysFunc.GetControl(_Form);
            _Form.Closing += (ss, ee) =>
                {
                    if (browseClosed) return;
                    ee.Cancel = true;
                    SysFunc.SetControl(_Form);
                    _Form.Visibility = Visibility.Hidden;
                };
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+P previews all of dsglso1 without the grid's filter, while F7 applies that
            // filter first.
            if (Keyboard.IsKeyDown(Key.P) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                //Grid in 
                ReportManager rpMng = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
                rpMng.Preview(dsglso1);
            }
            // F5 is also caught here from the keyboard state and sent to the same detail handler.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                oBrowse_F5(null, null);
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            // The sender is the detail FormBrowse, so Esc closes only the detail window.
            FormBrowse frmBrw = sender as FormBrowse;
            frmBrw.frmBrw.Close();

        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpMng = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, no_co.Trim());
            // Truyen tham so the filter vao report
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsglso1, "tbDetail");
            rpMng.Preview(dsglso1);
            SysFunc.ResetFilter(ref dsglso1, "tbDetail");
        }

        /// <summary>
        /// Picks a column list from the command's pipe-separated browse field, chosen by language
        /// and mau_bc (0 or 1). For the main grid, ghi_no_co selects a block of four entries ("*"
        /// 0-3, "1" 4-7, "2" 8-11) and loai_bc selects the entry in that block ("2", "1", "3", "4"
        /// in order). For example, ghi_no_co "1" with loai_bc "3" gives index 6. The detail grid
        /// uses entries 12 to 14. Unmatched values return an empty string.
        /// </summary>
        static string GetTableShow(int mau_bc, string loai_bc, bool detail, string ghi_no_co)
        {
            string Colums_show = string.Empty;
            string[] arr_sum = null;

            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            arr_sum = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            arr_sum = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            arr_sum = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            arr_sum = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }

            if (!detail)
            {
                switch (ghi_no_co)
                {
                    case "*":
                        switch (loai_bc)
                        {
                            case "2":
                                Colums_show = arr_sum[0];
                                break;
                            case "1":
                                Colums_show = arr_sum[1];
                                break;
                            case "3":
                                Colums_show = arr_sum[2];
                                break;
                            case "4":
                                Colums_show = arr_sum[3];
                                break;

                        }

                        break;

                    case "1":
                        switch (loai_bc)
                        {
                            case "2":
                                Colums_show = arr_sum[4];
                                break;
                            case "1":
                                Colums_show = arr_sum[5];
                                break;
                            case "3":
                                Colums_show = arr_sum[6];
                                break;
                            case "4":
                                Colums_show = arr_sum[7];
                                break;

                        }

                        break;
                    case "2":
                        switch (loai_bc)
                        {
                            case "2":
                                Colums_show = arr_sum[8];
                                break;
                            case "1":
                                Colums_show = arr_sum[9];
                                break;
                            case "3":
                                Colums_show = arr_sum[10];
                                break;
                            case "4":
                                Colums_show = arr_sum[11];
                                break;


                        }
                        break;

                }

            }
            else// Chi tiet
            {
                switch (ghi_no_co)
                {
                    case "*":
                        Colums_show = arr_sum[12];
                        break;
                    case "1":
                        Colums_show = arr_sum[13];
                        break;
                    case "2":
                        Colums_show = arr_sum[14];
                        break;
                }
            }

            return Colums_show;
        }
        private static double DoubleTryParse(object value)
        {
            double result = 0;
            if (value != null)
                double.TryParse(value.ToString(), out result);
            return result;
        }
    }
}

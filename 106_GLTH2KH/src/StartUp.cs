/*
 * Loads the command row for the menu id and the system options, then shows a filter dialog.
 * CallReport runs the configured stored procedure and fills the shared dsglso1 with a header
 * table, grid rows and detail rows. It then opens a browse grid whose keys drill down (F5),
 * preview reports (F7, Ctrl+P), reopen the filter (Ctrl+L) or refresh it (Ctrl+R). All state is
 * static and shared. Run must set CommandInfo first. The first CallReport call must pass
 * isFirstLoad true, because that call creates cmd and oBrowse, which refreshes then reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;

namespace GLTH2KH
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Report source for every preview, holding the tables named tableInfo, tbDetail and
        /// tableDetail. CallReport refills it.
        /// </summary>
        public static DataSet dsglso1 = new DataSet();
        /// <summary>
        /// Main grid window, created on the first load and kept for refreshes.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static FrmFilter _Form;
        /// <summary>
        /// Becomes true after the main browse dialog returns. The filter form's Closing handler
        /// checks it to decide between hiding and really closing.
        /// </summary>
        private static bool browseClosed;
        private static SqlCommand cmd;
        /// <summary>
        /// Layout index of the latest CallReport, passed to ReportManager; -1 until the first call.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string _TK_DU = "";
        public static string _TK_LTDU = "";
        public static string Title = "";
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;
        public static string TableList = "v_GLTH2";
        public static string[] Parameter = null;
        public static string g_ghi_no_co = "";
        /// <summary>
        /// Trimmed ghi_no_co with "*" mapped to "0". Only the F7 preview passes it on.
        /// </summary>
        public static string no_co;

        public override void Run()
        {
            Namespace = "GLTH2KH";
            // Everything later reads this row (store_proc, title, the browse layouts and
            // rep_file), so a null row ends the run at once.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null)
            {
                ExMessageBox.Show(2535, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The application is shut down only when it is not hosted inside ZalnoVel.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            // The cast assumes the system variable holds a DateTime.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            // Trimmed, then split on semicolons; for example "a;b" gives two entries.
            Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');
            Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
            // The Vietnamese title is built first, and the title2 column replaces it for any other
            // language.
            if(M_LAN !="V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
            _Form = new FrmFilter();
            // Reset before the dialog so the Closing handler hides the form while a browse is
            // open.
            browseClosed = false;
            SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            // Blocks until the filter form closes. After the first browse dialog ends, CallReport
            // closes the form, which lets this call return.
            _Form.ShowDialog();
        }

        /// <summary>
        /// Builds a one-row header table for the report. loai_bc picks the Vietnamese and English
        /// captions for the code and name columns: "1" reference account, "2" account, "3"
        /// customer, "4" project. Any other value leaves all four captions empty. Dates are written
        /// as two-digit day, two-digit month and four-digit year joined by dashes. They are left
        /// empty when their ToString is empty; otherwise they must be DateTime values, and tu_ngay
        /// and den_ngay must not be null.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, string loai_bc)
        {
            DataTable tableInfo = new DataTable("tableInfo");

            tableInfo.Columns.Add("tk");
            tableInfo.Columns.Add("ten_tk");
            tableInfo.Columns.Add("ten_tk2");
            tableInfo.Columns.Add("ngay_ct1");
            tableInfo.Columns.Add("ngay_ct2");
            tableInfo.Columns.Add("CaptionMa");
            tableInfo.Columns.Add("CaptionMa2");
            tableInfo.Columns.Add("CaptionTen");
            tableInfo.Columns.Add("CaptionTen2");
            string m = string.Empty;
            string m2 = string.Empty;
            string mt = string.Empty;
            string mt2 = string.Empty;
            switch (loai_bc)
            {
                case "1":
                    m = "TK ĐỐI ỨNG";
                    m2 = "REF. ACCOUNT";
                    mt = "TÊN TK ĐỐI ỨNG";
                    mt2 = "REFERENCE ACCOUNT NAME";
                    break;
                case "2":
                    m = "TÀI KHOẢN";
                    m2 = "ACCOUNT";
                    mt = "TÊN TÀI KHOẢN";
                    mt2 = "ACCOUNT NAME";
                    break;
                case "3":
                    m = "MÃ KHÁCH";
                    m2 = "CUSTOMER ID";
                    mt = "TÊN KHÁCH HÀNG";
                    mt2 = "CUSTOMER NAME";
                    break;
                case "4":
                    m = "MÃ DỰ ÁN";
                    m2 = "PROJECT ID";
                    mt = "TÊN DỰ ÁN";
                    mt2 = "PROJECT NAME";
                    break;
                default:
                    break;
            }

            string _tu_ngay = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay);
            string _den_ngay = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);

            tableInfo.Rows.Add(tk, ten_tk, ten_tk2, _tu_ngay, _den_ngay, m, m2, mt, mt2);

            return tableInfo;
        }

        /// <summary>
        /// Runs the report procedure with the filter values and shows or refreshes the browse grid.
        /// On the first load it builds the command, the grid and the key handlers, then blocks in
        /// the browse dialog. Later calls reuse cmd and oBrowse: they rebind the grid, rebuild its
        /// layout and summaries, and replace the three tables in dsglso1.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, string condition, string loai_bc, int mau_bc, string ghi_no_co)
        {
            // g_ghi_no_co keeps the raw value. no_co is trimmed, and "*" becomes "0"; for example
            // " * " gives "0" and "1" stays "1".
            g_ghi_no_co = ghi_no_co;
            no_co = ghi_no_co.Trim();
            if (no_co == "*") no_co = "0";
            string store = CommandInfo["store_proc"].ToString();
            // Summary layout (detail false) for the current language, layout index and
            // debit/credit choice.
            string tableShow = GetTableShow(mau_bc, loai_bc, false, ghi_no_co);
            // The procedure receives dates as yyyyMMdd text, or an empty string when no date is
            // given.
            string _tu_ngay = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string _den_ngay = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;
            if (isFirstLoad)
            {
                // T-SQL EXEC accepts a variable holding the procedure name, so the name from
                // store_proc travels as @store, followed by four positional arguments.
                cmd = new SqlCommand("EXEC @store @loai_bc,@ngay_ct1, @ngay_ct2, @tk, @condition");
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                cmd.Parameters.Add("@loai_bc", SqlDbType.Char).Value = loai_bc;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = _tu_ngay;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = _den_ngay;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                // The procedure must return at least two result sets: the first feeds the grid,
                // the second holds the rows F5 filters for drill-down.
                DataSet dsDetail = SysObj.ExcuteReader(cmd);
                DataTable tbDetail = dsDetail.Tables[0];
                tbDetail.TableName = "tbDetail";
                DataTable tableDetail = dsDetail.Tables[1];
                tableDetail.TableName = "tableDetail";

                // Copies are added because a DataTable can belong to only one DataSet, and
                // tbDetail stays bound to the grid. tableInfo is rebuilt on each refresh, so the
                // header follows the current filter.
                dsglso1.Tables.Clear();
                dsglso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk.Trim(), ten_tk, ten_tk2, loai_bc).Copy());
                dsglso1.Tables.Add(tbDetail.Copy());
                dsglso1.Tables.Add(tableDetail.Copy());

                // The grid binds to tbDetail's own view, not the copy in dsglso1, so grid
                // filtering leaves dsglso1 untouched until F7 copies it.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbDetail.DefaultView, tableShow);
                // Handlers are wired only here because oBrowse is reused; the Ctrl+L event uses
                // the CTRL_R delegate type.
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            }
            else
            {
                // Tables are removed by name before the fresh copies go in, since dsglso1 cannot
                // hold two tables with the same name.
                if (dsglso1.Tables.Contains("tableInfo"))
                    dsglso1.Tables.Remove("tableInfo");
                if (dsglso1.Tables.Contains("tbDetail"))
                    dsglso1.Tables.Remove("tbDetail");
                if (dsglso1.Tables.Contains("tableDetail"))
                    dsglso1.Tables.Remove("tableDetail");
                // Only the values change; @store keeps the name set on the first load.
                cmd.Parameters["@loai_bc"].Value = loai_bc;
                cmd.Parameters["@ngay_ct1"].Value = _tu_ngay;
                cmd.Parameters["@ngay_ct2"].Value = _den_ngay;
                cmd.Parameters["@tk"].Value = tk;
                cmd.Parameters["@condition"].Value = condition;
                DataSet dsDetail = SysObj.ExcuteReader(cmd);
                DataTable tbDetail = dsDetail.Tables[0];
                tbDetail.TableName = "tbDetail";
                DataTable tableDetail = dsDetail.Tables[1];
                tableDetail.TableName = "tableDetail";
                // The field layout is rebuilt from tableShow because a refresh can switch layouts,
                // for example from mau_bc 0 to 1.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, tbDetail);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                dsglso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk.Trim(), ten_tk, ten_tk2, loai_bc).Copy());
                
                dsglso1.Tables.Add(tbDetail.Copy());
                dsglso1.Tables.Add(tableDetail.Copy());

                // Old summary definitions are cleared before UpdateSumaryFields, so summaries
                // match the new layout.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // Appends the account filter as passed, untrimmed, after a language-specific label.
            oBrowse.frmBrw.Title = Title + (M_LAN =="V"? ": Tk " : ": Account ") + tk;
            // ShowDialog blocks until the user closes the grid. browseClosed is then set before
            // _Form.Close, so the Closing handler lets the form close instead of hiding it.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "GLTH2KHBrowse";
                oBrowse.ShowDialog();
                browseClosed = true;
                _Form.Close();
            }
        }

        /// <summary>
        /// Opens a detail window for the active grid row. It skips a missing active record, any
        /// record that is not a data record (such as a summary row) and a null ma.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;
            if (!(oBrowse.ActiveRecord.Cells["ma"].Value == DBNull.Value))
            {
                // Single quotes are doubled for the DataTable.Select filter syntax.
                DataRow[] filteredRows = dsglso1.Tables["tableDetail"].Select("ma='" + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Replace("'", "''") + "'");

                // CopyToDataTable throws on an empty row set, so no match gives an empty clone
                // with the same columns.
                DataTable filteredResultsTable = filteredRows.Length > 0 ? filteredRows.CopyToDataTable() : dsglso1.Tables["tableDetail"].Clone();

                // Detail layout (detail true) using the layout index and debit/credit choice
                // currently on the filter form.
                LorlaNor.SM.FormBrowse.FormBrowse fbrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, filteredResultsTable.DefaultView, GetTableShow(Convert.ToInt16(_Form.cbmau_bc.Value), "3", true, _Form.txtghi_no_co.Text.Trim()));
                fbrowse.Esc += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                // The title wording follows the ma column's label. Vietnamese titles use the ten
                // column and English titles use ten2.
                if (M_LAN == "V")
                {
                    if (oBrowse.ActiveRecord.Cells["ma"].Field.Label.Equals("Mã khách"))
                        fbrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của khách hàng: "
                            + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim()
                            + " - " + oBrowse.ActiveRecord.Cells["ten"].Value.ToString().Trim());
                    else if (oBrowse.ActiveRecord.Cells["ma"].Field.Label.Equals("Tk"))
                        fbrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của tài khoản: "
                            + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim()
                            + " - " + oBrowse.ActiveRecord.Cells["ten"].Value.ToString().Trim());
                    else
                        fbrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của "
                            + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim()
                            + " - " + oBrowse.ActiveRecord.Cells["ten"].Value.ToString().Trim());
                }
                else
                {
                    if (oBrowse.ActiveRecord.Cells["ma"].Field.Label.Equals("Customer code"))
                        fbrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of customer: "
                            + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim()
                            + " - " + oBrowse.ActiveRecord.Cells["ten2"].Value.ToString().Trim());
                    else if (oBrowse.ActiveRecord.Cells["ma"].Field.Label.Equals("Account"))
                        fbrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: "
                            + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim()
                            + " - " + oBrowse.ActiveRecord.Cells["ten2"].Value.ToString().Trim());
                    else
                        fbrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of "
                            + oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim()
                            + " - " + oBrowse.ActiveRecord.Cells["ten2"].Value.ToString().Trim());
                }
                fbrowse.frmBrw.LanguageID = "GLTH2KHDetail";
                fbrowse.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the filter form again over the browse, marked as not the first load so it does not
        /// open a new grid.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Background priority defers the focus until pending layout and rendering work has
            // run, so the now visible box can take it.
            _Form.Dispatcher.BeginInvoke(new Action(delegate()
            {
                _Form.txttk.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing only hides the form so Ctrl+L can show it again;
            // once browseClosed is set, the close goes through.
            _Form.Closing += new System.ComponentModel.CancelEventHandler(delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            });

        }

        /// <summary>
        /// Refreshes the open grid from the filter form's current values with loai_bc fixed at "3".
        /// ten_tk2 comes from the row picked in txttk, so that box must hold a selected row.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string _loai_bc = "3";
            int _mau_bc = Convert.ToInt16(_Form.cbmau_bc.Value);
            string condition = _Form.GetStringCondition();
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, _Form.tblten_tk.Text, _Form.txttk.RowResult["ten_tk2"].ToString(), condition, _loai_bc, _mau_bc, 
                _Form.txtghi_no_co.Text.Trim());
        }

        /// <summary>
        /// Ctrl+P previews dsglso1 as filled by CallReport, using the three-argument ReportManager
        /// without no_co. Modifiers must be exactly Control, so Ctrl+Shift+P does not match.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.P) &&
                System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                SmReport.ReportManager sm = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
                sm.Preview(dsglso1);
            }

            // Plain F5 on the window runs the same drill-down with no sender or arguments.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) &&
                System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                oBrowse_F5(null,null);
        }

        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            // Closes whichever detail browse raised Esc, so one handler serves every detail
            // window.
            LorlaNor.SM.FormBrowse.FormBrowse fb = (LorlaNor.SM.FormBrowse.FormBrowse)sender;
            fb.frmBrw.Close();
        }

        /// <summary>
        /// Previews with no_co passed as an extra argument. DSCopyWithFilter gets the grid and
        /// dsglso1 by ref for tbDetail before Preview, and ResetFilter runs on the same table after
        /// it.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager sm = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport,no_co.Trim());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsglso1, "tbDetail");
            sm.Preview(dsglso1);
            LorlaNor.SysFunc.ResetFilter(ref dsglso1, "tbDetail");
        }

        /// <summary>
        /// Picks a grid layout from CommandInfo. The column depends on language ("V" uses Vbrowse,
        /// any other uses Ebrowse) and mau_bc (0 gives 1, 1 gives 2). The text is split on '|':
        /// entries 0–2 are summary layouts for "*", "1" and "2", and entries 3–5 are detail
        /// layouts. For example, English, mau_bc 1, detail, "2" gives Ebrowse2 entry 5. Any other
        /// ghi_no_co returns an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc, string loai_bc, bool detail, string ghi_no_co)
        {
            string tableShow = string.Empty;
            string[] arr = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            {
                                arr = CommandInfo["Vbrowse1"].ToString().Split('|');
                                break;
                            }

                        case 1:
                            {
                                arr = CommandInfo["Vbrowse2"].ToString().Split('|');
                                break;
                            }

                    }
                    break;

                default:
                    switch (mau_bc)
                    {
                        case 0:
                            {
                                arr = CommandInfo["Ebrowse1"].ToString().Split('|');
                                break;
                            }

                        case 1:
                            {
                                arr = CommandInfo["Ebrowse2"].ToString().Split('|');
                                break;
                            }

                    }
                    break;
            }
            if (!detail)
            {
                switch (ghi_no_co)
                {
                    case "*": tableShow = arr[0]; break;
                    case "1": tableShow = arr[1]; break;
                    case "2": tableShow = arr[2]; break;
                }
            }
            else
            {
                switch (ghi_no_co)
                {
                    case "*": tableShow = arr[3]; break;
                    case "1": tableShow = arr[4]; break;
                    case "2": tableShow = arr[5]; break;
                }
            }

            return tableShow;
        }

        /// <summary>
        /// Returns 0 for null or text that does not parse as a number, for example "abc"; otherwise
        /// returns the parsed value under the current culture.
        /// </summary>
        private static double DoubleTryParse(object value)
        {
            double result = 0;
            if (value != null)
            {
                double.TryParse(value.ToString(), out result);
            }
            return result;
        }
    }
}

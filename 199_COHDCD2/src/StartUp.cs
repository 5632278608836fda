/*
 * Shows a filter dialog, runs a stored procedure for an account and date ranges, and displays the
 * results in a browse grid with summary rows and print previews. Run reads the command record and
 * system options and opens FrmFilter. CallReport with isFirstLoad true builds the SQL command and
 * browse window and blocks in ShowDialog; later calls with false reuse that command and window to
 * refresh. The filter arguments are kept in static fields so the key handlers can reuse them: F5
 * opens per-row detail, Ctrl+R refreshes, Ctrl+L reopens the filter, and F7 and Ctrl+P preview the
 * report from dsglso1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using System.Data;
using System.Data.SqlClient;
using SmReport4;
using SmErrorLib;
using System.ComponentModel;

namespace COHDCD2
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Data passed to report previews. CallReport fills it with the tables tableInfo, tbDetail
        /// and tableDetail; refreshes remove and re-add them by those names.
        /// </summary>
        public static DataSet dsglso1 = new DataSet();
        /// <summary>
        /// Report layout passed to ReportManager on Ctrl+P. It stays -1 until CallReport stores
        /// mau_bc here; the F7 preview does not pass it.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string Title = "";
        public static string TableList = "v_COHDCD2";

        /// <summary>
        /// Selects the browse layout: GetTableShow only handles 0 and 1. Ctrl+R sets it from the
        /// filter's cbmau_bc before refreshing.
        /// </summary>
        public static int mau_bc = 0;

        public static string hdTuNgay_ = "  -  -  ";
        public static string hdDenNgay_ = "  -  -  ";
        public static string ctTuNgay_ = "  -  -  ";
        public static string ctDenNgay_ = "  -  -  ";

        /// <summary>
        /// Command record loaded in Run. Other code reads store_proc, rep_file, bar/bar2 and the
        /// V/E browse definitions from it, so Run must execute before CallReport.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_MA_NT0;
        /// <summary>
        /// Created on the first CallReport and reused by every refresh and key handler afterwards.
        /// </summary>
        private static FormBrowse oBrowse;
        private static FrmFilter _Form;
        /// <summary>
        /// Set true only after the main browse closes, so the Closing handler attached in
        /// oBrowse_CTRL_L lets the filter form really close.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Main report command, built once on first load; refreshes clear and refill its
        /// parameters.
        /// </summary>
        private static SqlCommand cmd;
        public static string condition;

        public static string strBrowse;
        public static string tk;
        public static string ma_qs;

        /// <summary>
        /// Date arguments of the latest CallReport, kept so the F5 detail query and Ctrl+R refresh
        /// reuse the same date ranges.
        /// </summary>
        public static object g_hdTuNg;
        public static object g_hdDenNg;
        public static object g_ctTuNg;
        public static object g_ctDenNg;

        /// <summary>
        /// The order matters: CommandInfo must be loaded before Title is built from it, and
        /// ShowDialog blocks until the filter form closes.
        /// </summary>
        public override void Run()
        {
            Namespace = this.GetType().Namespace.ToString();
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = (SysObj.GetOption("M_IP_TIEN")).ToString();
            M_IP_TIEN_NT = (SysObj.GetOption("M_IP_TIEN_NT")).ToString();

            // Uses the bar column when M_LAN is "V" and bar2 for any other language.
            Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            _Form = new FrmFilter();
            browseClosed = false;
            SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            _Form.ShowDialog();
        }

        /// <summary>
        /// Builds the one-row header table for printing. tk comes from the argument, but both
        /// account names are read from FrmFilter's static fields. An argument whose text is empty,
        /// such as an empty string or DBNull, becomes an empty date. Any other value must be a
        /// DateTime and is written day-month-year with dashes.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk)
        {
            DataTable R = new DataTable("tableInfo");
            R.Columns.Add("tk");
            R.Columns.Add("ten_tk");
            R.Columns.Add("ten_tk2");
            R.Columns.Add("ngay_ct1");
            R.Columns.Add("ngay_ct2");

            var from = string.IsNullOrEmpty(tu_ngay.ToString()) ? ""
                : string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay);
            var to = string.IsNullOrEmpty(den_ngay.ToString()) ? ""
                : string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);

            R.Rows.Add(tk, FrmFilter.ten_tk, FrmFilter.ten_tk2, from, to);
            return R;
        }

        /// <summary>
        /// Loads or refreshes the main report. The arguments are stored in static fields first, so
        /// that handlers attached on the first load see the newest filter values after a refresh.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object hdTuNg, object hdDenNg, object ctTuNg, object ctDenNg, string tk, string _ma_qs, string ten_tk, string condition, int mau_bc)
        {
            try
            {
                g_hdTuNg = hdTuNg;
                g_hdDenNg = hdDenNg;
                g_ctTuNg = ctTuNg;
                g_ctDenNg = ctDenNg;
                // The browse definition depends on the new mau_bc, so it is recomputed before the
                // grid is built or rebuilt.
                strBrowse = GetTableShow(mau_bc, false);
                StartUp.condition = condition;
                StartUp.tk = tk;
                ma_qs = _ma_qs;
                KindStyleReport = mau_bc;
                StartUp.mau_bc = mau_bc;

                if (isFirstLoad)
                {
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Each date is sent as VarChar text in yyyyMMdd form, or as an empty string
                    // when its text is empty. A non-empty value that is not a DateTime makes the
                    // cast throw, and the catch below logs it.
                    cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(hdTuNg.ToString()) ? ""
                : string.Format("{0:yyyyMMdd}", (DateTime)hdTuNg);
                    cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(hdDenNg.ToString()) ? ""
                : string.Format("{0:yyyyMMdd}", (DateTime)hdDenNg);
                    cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? ""
                : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                    cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? ""
                : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = _ma_qs;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    // The procedure is expected to return two result sets: the first feeds the
                    // grid and the tbDetail print table, and the second feeds tableDetail.
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    DataTable dtMaster = ds.Tables[0];
                    dtMaster.TableName = "tbDetail";
                    DataTable dtDetail = ds.Tables[1];
                    dtDetail.TableName = "tableDetail";

                    // tham số in
                    dsglso1.Tables.Clear();
                    // Tables are added as copies, so the print dataset does not share tables with
                    // the grid's data source.
                    dsglso1.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, tk, ten_tk).Copy());
                    dsglso1.Tables.Add(dtMaster.Copy());
                    dsglso1.Tables.Add(dtDetail.Copy());

                    oBrowse = new FormBrowse(SysObj, dtMaster.DefaultView, strBrowse);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    // F5 opens the detail of the active row. Group or summary records, and rows
                    // whose ma_hd is DBNull, are ignored.
                    oBrowse.F5 += (sender, e) =>
                    {
                        // Record is null or  type record is Data
                        if (oBrowse.ActiveRecord != null && ((Record)oBrowse.ActiveRecord).RecordType == RecordType.DataRecord)
                        {
                            if (oBrowse.ActiveRecord.Cells["ma_hd"].Value != DBNull.Value)
                            {
                                // Takes the DataRow behind the active grid record, so the balances
                                // below can be read by column name.
                                DataRow dr = (((oBrowse.DataGrid as DataPresenterBase).ActiveRecord as DataRecord).DataItem as DataRowView).Row;
                                // This procedure name is fixed in code, not taken from
                                // CommandInfo. Its parameters come from the static fields, so they
                                // follow the latest refresh.
                                SqlCommand cmdDetail = new SqlCommand("Cohdcd2_detail");
                                cmdDetail.CommandType = CommandType.StoredProcedure;
                                cmdDetail.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(g_hdTuNg.ToString()) ? ""
                                : string.Format("{0:yyyyMMdd}", (DateTime)g_hdTuNg);
                                cmdDetail.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(g_hdDenNg.ToString()) ? ""
                                : string.Format("{0:yyyyMMdd}", (DateTime)g_hdDenNg);
                                cmdDetail.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(g_ctTuNg.ToString()) ? ""
                                : string.Format("{0:yyyyMMdd}", (DateTime)g_ctTuNg);
                                cmdDetail.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(g_ctDenNg.ToString()) ? ""
                                : string.Format("{0:yyyyMMdd}", (DateTime)g_ctDenNg);
                                cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = StartUp.tk;
                                cmdDetail.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = dr["ma_hd"].ToString().Trim();
                                cmdDetail.Parameters.Add("@condition", SqlDbType.NVarChar).Value = StartUp.condition;
                                DataSet dsDetail = SysObj.ExcuteReader(cmdDetail);
                                DataTable tblDetail = dsDetail.Tables[0];
                                if (tblDetail.Rows.Count == 0)
                                    tblDetail.Clear();

                                // The detail layout uses StartUp.mau_bc, which CallReport sets
                                // from its mau_bc argument.
                                FormBrowse _form = new FormBrowse(SysObj, tblDetail.DefaultView, GetTableShow(StartUp.mau_bc, true));
                                (_form.frmBrw as JalroTra.Form).EscToClose = true;
                                SysFunc.LoadIcon(_form.frmBrw);
                                string NameTitle = "Chi tiet phat sinh cua don hang: ";
                                if (M_LAN == "E")
                                    NameTitle = "Details of the contract arising: ";
                                // The title is completed with the third cell of the active record.
                                _form.frmBrw.Title = SysFunc.Cat_Dau(NameTitle + (oBrowse.ActiveRecord.Cells[2].Value).ToString().Trim());

                                // These unboxing casts require every balance column to hold a
                                // non-null decimal.
                                decimal no_dk = (decimal)dr["no_dk"];
                                decimal co_dk = (decimal)dr["co_dk"];
                                decimal ps_no = (decimal)dr["ps_no"];
                                decimal ps_co = (decimal)dr["ps_co"];
                                decimal no_ck = (decimal)dr["no_ck"];
                                decimal co_ck = (decimal)dr["co_ck"];

                                decimal no_dk_nt = (decimal)dr["no_dk_nt"];
                                decimal co_dk_nt = (decimal)dr["co_dk_nt"];
                                decimal ps_no_nt = (decimal)dr["ps_no_nt"];
                                decimal ps_co_nt = (decimal)dr["ps_co_nt"];
                                decimal no_ck_nt = (decimal)dr["no_ck_nt"];
                                decimal co_ck_nt = (decimal)dr["co_ck_nt"];

                                string temp1, temp2;
                                string TitleND = "Số dư nợ đầu kỳ:";
                                string TitleNC = "Số dư có đầu kỳ:";
                                string TitleND2 = "Số dư đầu kỳ:";
                                string TitleNC2 = "Số dư nợ cuối kỳ:";
                                string TitlePC2 = "Số dư có cuối kỳ:";
                                string TitlePND2 = "Số dư cuối kỳ:";
                                string TitlePTST = "Tổng phát sinh trong kỳ:";
                                if (M_LAN == "E")
                                {
                                    TitleND = "Opening debit balance:";
                                    TitleNC = "Opening credit balance:";
                                    TitleND2 = "Opening balance:";
                                    TitleNC2 = "Closing debit balance:";
                                    TitlePC2 = "Closing credit balance:";
                                    TitlePND2 = "Closing balance:";
                                    TitlePTST = "Total arising amount:";
                                }

                                // Chooses the opening and closing labels by sign. For example,
                                // no_dk 100 gives the debit label, no_dk 0 with co_dk 50 gives the
                                // credit label, and both 0 give the neutral label.
                                temp1 = no_dk > 0 ? TitleND : co_dk > 0 ? TitleNC : TitleND2;
                                temp2 = no_ck > 0 ? TitleNC2 : co_ck > 0 ? TitlePC2 : TitlePND2;

                                // The summaries run in this order: an opening-balance row, a
                                // total-arising row with column sums, then a closing-balance row.
                                // Amounts use the M_IP_TIEN and M_IP_TIEN_NT format strings.
                                _form.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { temp1, no_dk.ToString(M_IP_TIEN), co_dk.ToString(M_IP_TIEN), no_dk_nt.ToString(M_IP_TIEN_NT), co_dk_nt.ToString(M_IP_TIEN_NT) });
                                _form.AddValueSummary(new string[] { "dien_giai" }, new string[] { TitlePTST });
                                _form.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                                _form.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                                _form.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { temp2, no_ck.ToString(M_IP_TIEN), co_ck.ToString(M_IP_TIEN), no_ck_nt.ToString(M_IP_TIEN_NT), co_ck_nt.ToString(M_IP_TIEN_NT) });

                                // The detail window uses the suffix "_1"; the main browse uses
                                // "_2".
                                _form.frmBrw.LanguageID = Namespace + "_1";

                                _form.ShowDialog();
                            }
                        }
                    };
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    // Hides the toolbar's btnOption button in the main browse.
                    var btn = (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button);
                    btn.Visibility = Visibility.Collapsed;

                    oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                }
                else
                {
                    // The refresh path relies on a previous first load: the dataset tables, cmd
                    // and oBrowse must already exist. The old tables are removed by name before
                    // the new copies are added.
                    dsglso1.Tables.Remove("tbDetail");
                    dsglso1.Tables.Remove("tableDetail");
                    // Parameters are cleared before being added again, because adding the same
                    // names again would leave duplicate parameters on the reused command.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(hdTuNg.ToString()) ? ""
                : string.Format("{0:yyyyMMdd}", (DateTime)hdTuNg);
                    cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(hdDenNg.ToString()) ? ""
                : string.Format("{0:yyyyMMdd}", (DateTime)hdDenNg);
                    cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? ""
                : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                    cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? ""
                : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = _ma_qs;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    DataTable tbl = ds.Tables[0];
                    tbl.TableName = "tbDetail";
                    DataTable tbl1 = ds.Tables[1];
                    tbl1.TableName = "tableDetail";

                    // The field layout is rebuilt from strBrowse, because the refresh may have
                    // switched mau_bc and so the set of columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var fLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, strBrowse, tbl);
                    oBrowse.DataGrid.FieldLayouts.Add(fLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, strBrowse);

                    oBrowse.frmBrw.oBrowse.DataSource = tbl.DefaultView;

                    // tham số in
                    dsglso1.Tables.Remove("tableInfo");
                    dsglso1.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, tk, ten_tk).Copy());
                    dsglso1.Tables.Add(tbl.Copy());
                    dsglso1.Tables.Add(tbl1.Copy());

                    // Existing summaries are cleared, so the summaries added after this branch are
                    // not added a second time.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                }

                // These summaries run after both branches, so a refreshed grid gets the same total
                // rows as the first load.
                string temp = "Tổng cộng:";
                if (M_LAN == "E")
                    temp = "Total:";
                oBrowse.AddValueSummary(new string[] { "ma_kh" }, new string[] { temp });

                oBrowse.AddTotalSummary(new string[] { "no_dk_nt", "co_dk_nt", "ps_no_nt", "ps_co_nt", "no_ck_nt", "co_ck_nt"}, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "no_dk", "co_dk", "ps_no", "ps_co", "no_ck", "co_ck" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);

                // Only the first load shows the browse. ShowDialog blocks until the user closes
                // it, then browseClosed lets the filter form close for real.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = Namespace + "_2";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so static fields set before the failure keep
                // their new values.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ctrl+L shows the filter form again as a refresh. Focus is set at Background priority so
        /// it applies after the form becomes visible. Closing is turned into hiding while the
        /// browse is still open.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txttk.IsFocus = true;
                _Form.txttk.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            _Form.Closing += new System.ComponentModel.CancelEventHandler(
           (ss, ee) =>
           {
               if (browseClosed) return;
               ee.Cancel = true;
               _Form.Visibility = Visibility.Hidden;
           });
        }

        /// <summary>
        /// Ctrl+R reads the layout, account, code, account name and condition from the filter form,
        /// but reuses the stored dates rather than reading them from the form.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            mau_bc = Convert.ToInt16(_Form.cbmau_bc.Value);
            var cond = _Form.GetStringCondition();
            CallReport(false, g_hdTuNg, g_hdDenNg, g_ctTuNg, g_ctDenNg, _Form.txttk.Text, _Form.txtMa_qs.Text, _Form.tblten_tk.Text, cond, mau_bc);
        }

        /// <summary>
        /// Ctrl+P previews the report file from CommandInfo with the current dsglso1 and layout.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.P) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ReportManager oRep = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
                oRep.Preview(dsglso1);
            }
        }

        /// <summary>
        /// Closes the window of the FormBrowse passed as the sender.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as FormBrowse).frmBrw as JalroTra.Form).Close();
        }

        /// <summary>
        /// F7 copies the grid's filtered rows into tbDetail, previews them, and then resets
        /// tbDetail so later previews use the full data.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oRep = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsglso1, "tbDetail");
            oRep.Preview(dsglso1);
            SysFunc.ResetFilter(ref dsglso1, "tbDetail");
        }

        /// <summary>
        /// Picks Vbrowse* when M_LAN is "V", otherwise Ebrowse*, with suffix 1 or 2 for mau_bc 0 or
        /// 1. The text is split on '|': part 0 is the main grid and part 1 the detail, so "A|B"
        /// gives A or B. Any other mau_bc leaves temp null, so indexing it throws.
        /// </summary>
        static string GetTableShow(int mau_bc, bool detail)
        {
            string output = string.Empty;
            string[] temp = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            temp = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            temp = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            temp = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            temp = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }

            if (!detail)
                output = temp[0];
            else
                output = temp[1];
            return output;
        }

        /// <summary>
        /// Returns 0 for null or for text that double.TryParse cannot parse with the current
        /// culture.
        /// </summary>
        private static double DoubleTryParse(object value)
        {
            double R = 0;
            if (value != null) double.TryParse(value.ToString(), out R);
            return R;
        }
    }
}

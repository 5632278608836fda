/*
 * Builds and shows a two-level balance report for an account. Run reads system options and the
 * menu's command row, then shows FrmFilter modally. CallReport runs the stored procedure named in
 * that row, shows the rows in a browse grid with footer sums, and keeps copies of the results in
 * dsglso1 for printing. Once the grid is open, Ctrl+R reruns CallReport with isFirstLoad false,
 * Ctrl+L brings back the filter form, F5 opens the detail lines of the chosen row, and F7 and
 * Ctrl+P preview the report. The handlers share the static filter values, cmd, oBrowse and
 * dsglso1, so a first-load call must come before any reload, because that call creates cmd and
 * oBrowse.
 */
using DalnoLio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace COHDMCD2
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu command row. This class reads its bar/bar2, store_proc, rep_file and Vbrowse1/2 or
        /// Ebrowse1/2 columns.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Report dataset holding tableInfo, tbDetail and tableDetail. F7 and Ctrl+P pass it to the
        /// report previewer.
        /// </summary>
        public static DataSet dsglso1 = new DataSet();
        /// <summary>
        /// Set to the sample number by CallReport and passed to the Ctrl+P report manager. It stays
        /// -1 until the first call.
        /// </summary>
        static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        public static String M_IP_TIEN;
        public static String M_IP_TIEN_NT;
        public static String M_MA_NT0;
        public static String Title = "";
        public static String TableList = "v_COHDMCD2";
        /// <summary>
        /// Main grid window. It is created on the first load and reused by every reload.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static int mau_bc = 0;
        public static string hdTuNgay_= "  -  -  ";
        public static string hdDenNgay_ = "  -  -  ";
        public static string ctTuNgay_ = "  -  -  ";
        public static string ctDenNgay_ = "  -  -  ";

        static FrmFilter _Form;
        /// <summary>
        /// False while the main grid is open. The Closing handler added on Ctrl+L checks it to
        /// choose between hiding the filter form and letting it close.
        /// </summary>
        static bool browseClosed;
        /// <summary>
        /// Created on the first load. Reloads clear and refill only its parameters, so the
        /// procedure name and command type are kept.
        /// </summary>
        static SqlCommand cmd;

        public static string condition;
        public static string strBrowse;
        public static string tk;
        public static string ma_qs;
        /// <summary>
        /// Last date filters used by CallReport, read again by the F5 detail query and by Ctrl+R.
        /// </summary>
        public static object g_hdTuNg;
        public static object g_hdDenNg;
        public static object g_ctTuNg;
        public static object g_ctDenNg;

        public override void Run()
        {
            Namespace = "COHDMCD2";
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            // Uses the bar column when M_LAN is "V" and bar2 for any other language, passed
            // through Cat_Dau.
            Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            _Form = new FrmFilter();
            // Reset before the dialog opens, so a Ctrl+L Closing handler hides the form rather
            // than letting it close.
            browseClosed = false;
            LorlaNor.SysFunc.LoadIcon(_Form);
            _Form.Title = Title;
            // Blocks until the filter form really closes, which happens only after the main grid
            // has closed.
            _Form.ShowDialog();
        }

        /// <summary>
        /// Builds the one-row header table used by the report: account, the two account names taken
        /// from FrmFilter, and the date range as dd-MM-yyyy text.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk)
        {
            DataTable table = new DataTable("tableInfo");

            table.Columns.Add("tk");
            table.Columns.Add("ten_tk");
            table.Columns.Add("ten_tk2");
            table.Columns.Add("ngay_ct1");
            table.Columns.Add("ngay_ct2");

            // Both date arguments must be non-null. A value whose text is empty gives an empty
            // column; any other value is cast to DateTime.
            string ngay_ct1 = String.IsNullOrEmpty(tu_ngay.ToString()) ? "" : String.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay);
            string ngay_ct2 = String.IsNullOrEmpty(den_ngay.ToString()) ? "" : String.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);

            table.Rows.Add(new object[] { tk, FrmFilter.ten_tk, FrmFilter.ten_tk2, ngay_ct1, ngay_ct2 });

            return table;
        }

        public static void CallReport(bool isFirstLoad, object hdTuNg, object hdDenNg, object ctTuNg, object ctDenNg, string tk, string _ma_qs, string ten_tk, string condition, int mau_bc)
        {
            try
            {
                // Saved in statics so that the F5 detail query and a later Ctrl+R use the same
                // date filters as this run.
                g_hdTuNg = hdTuNg;
                g_hdDenNg = hdDenNg;
                g_ctTuNg = ctTuNg;
                g_ctDenNg = ctDenNg;

                // Picks the grid layout for the sample before querying. For the main grid it takes
                // the first '|' segment of the browse column.
                strBrowse = GetTableShow(mau_bc, false);
                StartUp.tk = tk;
                ma_qs = _ma_qs;
                StartUp.condition = condition;
                KindStyleReport = mau_bc;

                DataTable tbDetail, tableDetail;

                // The first load builds the command and the grid and hooks the keys. Later calls
                // reuse both and only rebind the data.
                if (isFirstLoad)
                {
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Dates go to the procedure as yyyyMMdd text, or as an empty string when the
                    // value's text is empty.
                    cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(hdTuNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)hdTuNg);
                    cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(hdDenNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)hdDenNg);
                    cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(ctTuNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                    cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(ctDenNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = _ma_qs;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;

                    // The procedure must return at least two result sets. Set 0 feeds the grid and
                    // set 1 goes only into the print dataset.
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0];
                    tbDetail.TableName = "tbDetail";

                    tableDetail = ds.Tables[1];
                    tableDetail.TableName = "tableDetail";

                    // Independent copies go into dsglso1 under the names tableInfo, tbDetail and
                    // tableDetail, the same names the reload branch removes.
                    dsglso1.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, tk, ten_tk).Copy());
                    dsglso1.Tables.Add(tbDetail.Copy());
                    dsglso1.Tables.Add(tableDetail.Copy());


                    // The grid is bound to the uncopied tbDetail view, so filtering the grid
                    // leaves dsglso1 unchanged until F7 copies the filtered rows.
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbDetail.DefaultView, strBrowse);

                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    // F5 drill-down. It does nothing unless the active record is a data row whose
                    // ma_hdm is not DBNull.
                    oBrowse.F5 += delegate
                    {

                        if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
                        if (oBrowse.ActiveRecord.Cells["ma_hdm"].Value != DBNull.Value)
                        {
                            DataRow r = ((oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView).Row;

                            // Takes its filters from the statics, not from the captured
                            // parameters, so after a Ctrl+R reload the detail follows the latest
                            // account and condition.
                            SqlCommand cmd = new SqlCommand("Cohdmcd2_detail");
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(g_hdTuNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)g_hdTuNg);
                            cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(g_hdDenNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)g_hdDenNg);
                            cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(g_ctTuNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)g_ctTuNg);
                            cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(g_ctDenNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)g_ctDenNg);
                            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = StartUp.tk;
                            cmd.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = r["ma_hdm"].ToString().Trim();
                            cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = StartUp.condition;

                            var dsDetail = SysObj.ExcuteReader(cmd);

                            var table = dsDetail.Tables[0];

                            if (table.Rows.Count == 0) table.Clear();

                            // Detail grid uses the second '|' segment of the same sample's browse
                            // column.
                            LorlaNor.SM.FormBrowse.FormBrowse _oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, table.DefaultView,
                                GetTableShow(StartUp.mau_bc,true));

                            _oBrowse.Esc += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_Esc(oBrowse_Esc);


                            string str = "Chi tiet phat sinh cua don hang: ";
                            if (StartupBase.M_LAN == "E") str = "Details of the contract arising: ";

                            // The window title adds the text of the active record's second cell.
                            _oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(str + oBrowse.ActiveRecord.Cells[1].Value.ToString().Trim());


                            decimal no_dk, co_dk, ps_no, ps_co, no_ck, co_ck;
                            // The opening, movement and closing amounts come from the selected
                            // main row, so each of these twelve columns must hold a decimal.
                            no_dk = (decimal)r["no_dk"]; co_dk = (decimal)r["co_dk"]; ps_no = (decimal)r["ps_no"]; ps_co = (decimal)r["ps_co"]; no_ck = (decimal)r["no_ck"]; co_ck = (decimal)r["co_ck"];

                            decimal no_dk_nt, co_dk_nt, ps_no_nt, ps_co_nt, no_ck_nt, co_ck_nt;
                            no_dk_nt = (decimal)r["no_dk_nt"]; co_dk_nt = (decimal)r["co_dk_nt"]; ps_no_nt = (decimal)r["ps_no_nt"]; ps_co_nt = (decimal)r["ps_co_nt"]; no_ck_nt = (decimal)r["no_ck_nt"]; co_ck_nt = (decimal)r["co_ck_nt"];


                            string f_dien_giai1, f_dien_giai2;

                            string sd_no_dk = "Số dư nợ đầu kỳ:", sd_co_dk = "Số dư có đầu kỳ:", sd_dk = "Số dư đầu kỳ:";
                            string sd_no_ck = "Số dư nợ cuối kỳ:", sd_co_ck = "Số dư có cuối kỳ:", sd_ck = "Số dư cuối kỳ:";
                            string ps_ky = "Tổng phát sinh trong kỳ:";

                            if (StartupBase.M_LAN == "E") { sd_no_dk = "Opening debit balance:"; sd_co_dk = "Opening credit balance:"; sd_dk = "Opening balance:"; sd_no_ck = "Closing debit balance:"; sd_co_ck = "Closing credit balance:"; sd_ck = "Closing balance:"; ps_ky = "Total arising amount:"; }


                            // Chooses a label from the sign of the amounts. For example, no_dk 0
                            // and co_dk 150 give the credit label; when neither is above zero, the
                            // plain balance label is used.
                            f_dien_giai1 = no_dk > 0 ? sd_no_dk : co_dk > 0 ? sd_co_dk : sd_dk;
                            f_dien_giai2 = no_ck > 0 ? sd_no_ck : co_ck > 0 ? sd_co_ck : sd_ck;



                            // Opening values are written as fixed text formatted with the money
                            // masks, not summed from the detail rows.
                            _oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }
                                , new string[] { f_dien_giai1, no_dk.ToString(M_IP_TIEN), co_dk.ToString(M_IP_TIEN),no_dk_nt.ToString(M_IP_TIEN_NT), co_dk_nt.ToString(M_IP_TIEN_NT)});

                            _oBrowse.AddValueSummary(new string[] { "dien_giai"}
                                , new string[] { ps_ky});

                            // Format strings are built as "{0:" + mask + "}". ps_no/ps_co use the
                            // base-currency mask and the _nt columns use the foreign-currency
                            // mask.
                            _oBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" },
                                "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                                Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);

                            _oBrowse.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                                "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                                Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);


                            // Closing balances come from the master row the same way as the
                            // opening ones.
                            _oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }
                                ,new string[] {f_dien_giai2, no_ck.ToString(M_IP_TIEN), co_ck.ToString(M_IP_TIEN), no_ck_nt.ToString(M_IP_TIEN_NT), co_ck_nt.ToString(M_IP_TIEN_NT)});


                            _oBrowse.frmBrw.LanguageID = "COHDMCD2_1";
                            _oBrowse.ShowDialog();
                        }
                    };

                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.Title = Title + (StartupBase.M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                }
                else
                {
                    // Reload path. It drops the previous result tables from dsglso1 before adding
                    // the new ones, and it needs a first load to have run.
                    dsglso1.Tables.Remove("tbDetail");
                    dsglso1.Tables.Remove("tableDetail");

                    cmd.Parameters.Clear();

                    cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(hdTuNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)hdTuNg);
                    cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(hdDenNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)hdDenNg);
                    cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(ctTuNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                    cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = String.IsNullOrEmpty(ctDenNg.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = _ma_qs;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;

                    DataSet ds = SysObj.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0];
                    tbDetail.TableName = "tbDetail";

                    tableDetail = ds.Tables[1];
                    tableDetail.TableName = "tableDetail";


                    // Rebuilds the field layout from strBrowse because Ctrl+R may have switched
                    // the sample, and with it the columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    Infragistics.Windows.DataPresenter.FieldLayout fieldLayout;

                    fieldLayout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as DalnoLio.BasicGridView,
                        strBrowse, tbDetail);

                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as DalnoLio.BasicGridView, strBrowse);

                    oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;


                    // Rebuilt because the date range or account may have changed.
                    dsglso1.Tables.Remove("tableInfo");
                    dsglso1.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, tk, ten_tk).Copy());

                    dsglso1.Tables.Add(tbDetail.Copy());
                    dsglso1.Tables.Add(tableDetail.Copy());


                    // Clears the old summary definitions so the footer sums added below replace
                    // the previous run's sums rather than adding to them.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    oBrowse.frmBrw.Title = Title + (StartupBase.M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                }


                // Hides the option button on the report toolbar when that toolbar exists.
                object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");

                if (tb != null)
                {
                    System.Windows.Controls.ToolBar t = tb as System.Windows.Controls.ToolBar;

                    (t.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                }


                string foot_tt = "Tổng cộng: ";
                if (StartupBase.M_LAN == "E") foot_tt = "Total: ";

                // Footer label goes under the ma_kh column.
                oBrowse.AddValueSummary(new string[] { "ma_kh" },
                    new string[] { foot_tt });

                // Foreign-currency columns use the M_IP_TIEN_NT mask and base-currency columns the
                // M_IP_TIEN mask.
                oBrowse.AddTotalSummary(new string[] { "no_dk_nt", "co_dk_nt", "ps_no_nt", "ps_co_nt", "no_ck_nt", "co_ck_nt" },
                    "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                    Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);


                oBrowse.AddTotalSummary(new string[] { "no_dk", "co_dk", "ps_no", "ps_co", "no_ck", "co_ck" },
                    "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                    Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);

                // Only the first load opens the grid. Reloads run while this modal call is still
                // open and just refresh it.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COHDMCD2_2";
                    oBrowse.ShowDialog();
                    // Set before closing the filter form, so the Ctrl+L Closing handler lets the
                    // close go through.
                    browseClosed = true;

                    // browseClosed lets this close through even after Ctrl+L has attached its
                    // Closing handler.
                    _Form.Close();
                }

            }
            catch (Exception ex)
            {
                // Any exception in building or loading the grid is logged and not rethrown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Ctrl+L shows the filter form again in reload mode. Focus on the account box is queued at
        /// Background priority so it is set after the form becomes visible.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;

            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txttk.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Every press adds another Closing handler. All of them act the same way, based on
            // browseClosed.
            _Form.Closing += (ss, ee) =>
            {
                // While the grid is open, closing the filter form only hides it, so it can be
                // shown again.
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Ctrl+R reruns the report with the account, analysis code, name, condition and sample
        /// from the filter form, but keeps the dates saved from the last run.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            mau_bc = Convert.ToInt16(_Form.cbmau_bc.Value);

            string con = _Form.GetStringCondition();

            CallReport(false, g_hdTuNg, g_hdDenNg, g_ctTuNg, g_ctDenNg, _Form.txttk.Text, _Form.txtMa_qs.Text, _Form.tblten_tk.Text, con, mau_bc);
        }

        /// <summary>
        /// Ctrl+P previews dsglso1 with the current sample. The modifiers must be exactly Control,
        /// so Ctrl+Shift+P does not trigger it.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.P) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                SmReport4.ReportManager _rp = new SmReport4.ReportManager(StartUp.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

                _rp.Preview(dsglso1);
            }
        }
        /// <summary>
        /// Esc closes only the detail window that raised it.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as LorlaNor.SM.FormBrowse.FormBrowse).frmBrw as JalroTra.Form).Close();
        }

        /// <summary>
        /// F7 copies the grid's filtered rows into tbDetail, previews the report, then resets
        /// tbDetail so later previews start from the full data.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport4.ReportManager _rp = new SmReport4.ReportManager(StartUp.SysObj, CommandInfo["rep_file"].ToString());

            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsglso1, "tbDetail");
            _rp.Preview(dsglso1);

            LorlaNor.SysFunc.ResetFilter(ref dsglso1, "tbDetail");
        }

        /// <summary>
        /// Reads the browse column for the language and sample. "V" uses Vbrowse, any other
        /// language uses Ebrowse, and sample 0 maps to column 1 and sample 1 to column 2. The text
        /// is split on '|'; for example "A|B" gives A for the main grid and B for the detail grid.
        /// </summary>
        static string GetTableShow(int mau_bc, bool detail)
        {
            string str = string.Empty;
            string[] tbScript = null;


            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            tbScript = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;

                        case 1:
                            tbScript = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;

                default:

                    switch (mau_bc)
                    {
                        case 0:
                            tbScript = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;

                        case 1:
                            tbScript = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }

            if (!detail)
                str = tbScript[0];
            else
                str = tbScript[1];


            return str;
        }

        private static double DoubleTryParse(object value)
        {
            double result = 0.0;
            if (value != null)
                double.TryParse(value.ToString(), out result);
            return result;
        }
    }
}

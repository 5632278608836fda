/*
 * Runs a voucher report: it reads system options, shows a filter dialog, runs the stored procedure
 * named in the menu's command record, and shows the results in an Infragistics-based browse with a
 * drill-down, row tagging and printing. QueryData with isFirstLoad true goes through CallReport,
 * which builds the dataset and opens the main browse. Later refreshes run the same query again and
 * rebind the grid that is already open. All state is held in static fields. dsGlgsso2 holds the
 * result tables, renamed tbBrowse, tbDetailF5, tbReport and tbListnhom, plus a locally built
 * TbInfo, and every key handler reads or writes it. Run must set CommandInfo first, because every
 * later step reads the procedure name, the parameter list and the grid layouts from it.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GLGSSO2B
{
    public class StartUp : JalroTra.StartupBase
    {
        #region Khai bao cac bien
        public static string M_FAST_VER = "";
        /// <summary>
        /// Set from the report template index on each query. A value of 1 makes Detail show the
        /// foreign-currency columns ahead of the base-currency ones.
        /// </summary>
        public static int loaiBC = 0; // loai bao cao
        /// <summary>
        /// Replaced with a new DataSet on every query, so handlers must read it through this field
        /// rather than keep an older reference.
        /// </summary>
        public static System.Data.DataSet dsGlgsso2 = new System.Data.DataSet();
        /// <summary>
        /// Command row for Menu_Id. Its store_proc, parameter, title, title2 and browse layout
        /// columns drive the whole report.
        /// </summary>
        public static DataRow CommandInfo;
        static SqlCommand cmd;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;
        public static int M_THANG1, M_THANG2;
        /// <summary>
        /// The filter dialog is kept so Ctrl+L can show it again and its current inputs can be read
        /// on refresh.
        /// </summary>
        private static FrmFilter _Form;
        /// <summary>
        /// oBrowse is the main voucher grid; oBrowseDetail is the grid opened by Detail for one
        /// voucher.
        /// </summary>
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse = null, oBrowseDetail = null;
        /// <summary>
        /// Set by Detail from the active browse row and reused in the detail window titles.
        /// </summary>
        private static string _so_lo;
        public static string TableList = "v_GLGSSO2B";
        public static string Title = "";
        /// <summary>
        /// Selects the browse layout set: 0 reads Vbrowse1/Ebrowse1, any other value reads
        /// Vbrowse2/Ebrowse2.
        /// </summary>
        public static byte ReportKindStyle = 0;
        /// <summary>
        /// Comma-separated values that CallReport and QueryData turn into a c.no_co IN (...)
        /// condition. Empty means no such condition.
        /// </summary>
        public static string Parameter = "";
        #endregion

        /// <summary>
        /// Loads options, then shows the filter dialog modally. If no command row is found, no
        /// window is shown and the process simply exits.
        /// </summary>
        public override void Run()
        {
            Namespace = "GLGSSO2B";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_FAST_VER = SysObj.GetSysVar("M_FAST_VER").ToString();
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            // An empty system variable falls back to the current calendar month; otherwise the
            // stored value is converted to a number.
            M_THANG1 = SysObj.GetSysVar("M_THANG1").ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(SysObj.GetSysVar("M_THANG1"));
            M_THANG2 = SysObj.GetSysVar("M_THANG2").ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(SysObj.GetSysVar("M_THANG2"));
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            
            if (CommandInfo != null)
            {
                Parameter = CommandInfo["parameter"].ToString().Trim();
                Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // Any language code other than "V" uses the second title column.
                if (M_LAN != "V") Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                LorlaNor.SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Blocks until the filter dialog closes. Environment.Exit then ends the whole
                // process.
                _Form.ShowDialog();
            }
            Environment.Exit(0);
        }

        #region Goi Report
        /// <summary>
        /// Builds the filter, runs the procedure, names the returned tables, adds TbInfo and opens
        /// the main browse modally. Later refreshes go through QueryData instead, which reuses this
        /// browse.
        /// </summary>
        public static void CallReport(object tu_ngay, object den_ngay, string so_ct1, string so_ct2, string ma_dvcs, int _LoaiBC)
        {
            string StoreName = CommandInfo["store_proc"].ToString();
            string strTablishow = GetTableShow(0);
            string AdvanceFilter = "";
            loaiBC = _LoaiBC;
            DataTable tb = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, "ct00");
            // The so_lo width of table ct00 is used to left-pad the range bounds, so the text
            // comparison works on equal-length strings. With a width of 8, "9" becomes seven
            // spaces then "9", and "12" becomes six spaces then "12". The padded "9" then sorts
            // before the padded "12", as the numbers do.
            int LengthFieldSoLo = LordeVik.ListFunc.GetLengthColumn(tb, "so_lo");
            if (!string.IsNullOrEmpty(so_ct1.Trim()))
            {
                // Single quotes are doubled before the value is placed inside the quoted SQL
                // literal.
                AdvanceFilter = AdvanceFilter + "c.so_lo >= '" + so_ct1.Replace("'", "''").Trim().PadLeft(LengthFieldSoLo) + "'";
            }
            if (!string.IsNullOrEmpty(so_ct2.Trim()))
            {
                // " AND " is added only when an earlier condition exists, so the filter never
                // starts with a connector.
                if (!string.IsNullOrEmpty(AdvanceFilter.Trim())) AdvanceFilter += " AND ";
                AdvanceFilter = AdvanceFilter + "c.so_lo <= '" + so_ct2.Replace("'", "''").Trim().PadLeft(LengthFieldSoLo) + "'";
            }
            if (Parameter != "")
            {
                if (!string.IsNullOrEmpty(AdvanceFilter.Trim())) AdvanceFilter += " AND ";
                // A Parameter of "1,2" becomes c.no_co IN ('1','2').
                AdvanceFilter = AdvanceFilter + "c.no_co IN ('" + Parameter.Replace(",", "','") + "')";
            }

            // EXEC with a variable runs the procedure whose name the variable holds, so the name
            // comes from store_proc.
            cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @Ma_dvcs,@Advance");
            cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = StoreName;
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
            // The unit code gets a trailing "%", so an empty code becomes "%" alone.
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = AdvanceFilter;
            dsGlgsso2 = SysObj.ExcuteReader(cmd);
            // The procedure must return at least two result sets, or these index lookups throw.
            dsGlgsso2.Tables[0].TableName = "tbBrowse";
            dsGlgsso2.Tables[1].TableName = "tbDetailF5";
            // tbReport and tbListnhom are named only when more than two tables come back.
            if (dsGlgsso2.Tables.Count > 2)
            {
                dsGlgsso2.Tables[2].TableName = "tbReport";
                dsGlgsso2.Tables[3].TableName = "tbListnhom";
                // The first cell of tbListnhom is a semicolon list of column names. It is
                // re-sorted so bracketed names come first; for example "C111;[T_N];N131" becomes
                // "[T_N];C111;N131".
                string[] listnhom1 = dsGlgsso2.Tables[3].Rows[0][0].ToString().Split(';');
                System.Array.Sort(listnhom1, new StringBrowseCompare());
                dsGlgsso2.Tables[3].Rows[0][0] = string.Join(";", listnhom1);
            }


            // A one-row table of format options and the date range for the print form. ngay_lo is
            // DBNull, the text columns are blank, and any trailing column not given a value stays
            // null.
            DataTable tbInfo = new DataTable("TbInfo");
            tbInfo.Columns.Add("M_IP_TIEN_NT0", typeof(string));
            tbInfo.Columns.Add("M_IP_TIEN_NT", typeof(string));
            tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
            tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
            tbInfo.Columns.Add("ngay_lo", typeof(DateTime));
            tbInfo.Columns.Add("title", typeof(string));
            tbInfo.Columns.Add("title2", typeof(string));
            tbInfo.Columns.Add("so_lo", typeof(string));
            tbInfo.Columns.Add("no_co", typeof(string));
            tbInfo.Columns.Add("tk", typeof(string));
            tbInfo.Columns.Add("ten_tk", typeof(string));
            tbInfo.Columns.Add("ten_tk2", typeof(string));
            tbInfo.Columns.Add("label_tk", typeof(string));
            tbInfo.Columns.Add("label_tk2", typeof(string));
            tbInfo.Columns.Add("label_tk_du", typeof(string));
            tbInfo.Columns.Add("label_tk_du2", typeof(string));
            tbInfo.Columns.Add("page", typeof(string));
            tbInfo.Rows.Add(M_IP_TIEN, M_IP_TIEN_NT, tu_ngay, den_ngay, DBNull.Value, "", "", "", "", "", "", "", "", "", "", "");
            dsGlgsso2.Tables.Add(tbInfo);

            // Fills no_co_browse with a readable label: "1" is debit, "2" is credit, and any other
            // value, including empty, is both. The procedure must return the no_co_browse column.
            foreach (DataRowView data in dsGlgsso2.Tables["tbBrowse"].DefaultView)
            {
                switch (data["no_co"].ToString().Trim())
                {
                    case "1":
                        data["no_co_browse"] = M_LAN == "V" ? "Nợ" : "Debit";
                        break;
                    case "2":
                        data["no_co_browse"] = M_LAN == "V" ? "Có" : "Credit";
                        break;
                    default:
                        data["no_co_browse"] = M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                        break;
                }
            }
            // The main grid uses the first layout segment from GetTableShow.
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsGlgsso2.Tables["tbBrowse"].DefaultView, strTablishow);
            oBrowse.F7 += oBrowse_F7;
            oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

            // Space toggles tags on the inner grid, while the window handler processes the Ctrl
            // shortcuts and F5.
            oBrowse.frmBrw.oBrowse.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(oBrowse_PreviewKeyDown);
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.Title = Title;
            oBrowse.frmBrw.LanguageID = "GLGSSO2BBrowse";
            // Blocks until the browse closes. The filter form is then closed for good.
            oBrowse.ShowDialog();
            _Form.Close();
            // Inside the ZalnoVel host only this report's windows close. Standalone, the WPF
            // application shuts down.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Clears isFirstLoad and shows the filter form again, so its next query refreshes the
        /// existing browse instead of opening a new one.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Focus is queued at Background priority, so it runs after the form becomes visible.
            _Form.Dispatcher.BeginInvoke((Action)(() =>
            {
                _Form.txtngay_ct1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Closing is cancelled and the form is only hidden, so its inputs survive for the next
            // Ctrl+L or Ctrl+R.
            _Form.Closing += (ss, ee) =>
                {
                    ee.Cancel = true;
                    _Form.Visibility = Visibility.Hidden;

                };
        }
        /// <summary>
        /// On the first load this delegates to CallReport. Otherwise it reruns the same procedure
        /// and keeps the earlier TbInfo with updated dates. Any exception is passed to
        /// ErrorLog.CatchMessage rather than propagated.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object tu_ngay, object den_ngay, string so_ct1, string so_ct2, string ma_dvcs, int _LoaiBC)
        {

            try
            {
                if (isFirstLoad)
                {
                    CallReport(tu_ngay, den_ngay, so_ct1, so_ct2, ma_dvcs, _LoaiBC);
                }
                else
                {
                    string StoreName = CommandInfo["store_proc"].ToString();
                    loaiBC = _LoaiBC;
                    string AdvanceFilter = "";
                    DataTable tb = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, "ct00");
                    int LengthFieldSoLo = LordeVik.ListFunc.GetLengthColumn(tb, "so_lo");
                    if (!string.IsNullOrEmpty(so_ct1.Trim()))
                    {
                        AdvanceFilter = AdvanceFilter + "c.so_lo >= '" + so_ct1.Replace("'", "''").Trim().PadLeft(LengthFieldSoLo) + "'";
                    }
                    if (!string.IsNullOrEmpty(so_ct2.Trim()))
                    {
                        if (!string.IsNullOrEmpty(AdvanceFilter.Trim())) AdvanceFilter += " AND ";
                        AdvanceFilter = AdvanceFilter + "c.so_lo <= '" + so_ct2.Replace("'", "''").Trim().PadLeft(LengthFieldSoLo) + "'";
                    }
                    if (Parameter != "")
                    {
                        if (!string.IsNullOrEmpty(AdvanceFilter.Trim())) AdvanceFilter += " AND ";
                        AdvanceFilter = AdvanceFilter + "c.no_co IN ('" + Parameter.Replace(",", "','") + "')";
                    }
                    cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @Ma_dvcs,@Advance");
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = StoreName;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
                    cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = AdvanceFilter;
                    // The copy is taken before dsGlgsso2 is replaced, because the new result has
                    // no TbInfo. A DataTable can belong to only one DataSet, so the copy is what
                    // can be added to the new one.
                    DataTable TbInfo = dsGlgsso2.Tables["TbInfo"].Copy();
                    dsGlgsso2 = SysObj.ExcuteReader(cmd);
                    dsGlgsso2.Tables[0].TableName = "tbBrowse";
                    dsGlgsso2.Tables[1].TableName = "tbDetailF5";
                    if (dsGlgsso2.Tables.Count > 2)
                    {
                        dsGlgsso2.Tables[2].TableName = "tbReport";
                        dsGlgsso2.Tables[3].TableName = "tbListnhom";
                    }

                    // Only the dates are refreshed; the other TbInfo values stay as CallReport set
                    // them.
                    TbInfo.Rows[0]["ngay_ct1"] = tu_ngay;
                    TbInfo.Rows[0]["ngay_ct2"] = den_ngay;
                    dsGlgsso2.Tables.Add(TbInfo);

                    foreach (DataRowView data in dsGlgsso2.Tables["tbBrowse"].DefaultView)
                    {
                        switch (data["no_co"].ToString().Trim())
                        {
                            case "1":
                                data["no_co_browse"] = M_LAN == "V" ? "Nợ" : "Debit";
                                break;
                            case "2":
                                data["no_co_browse"] = M_LAN == "V" ? "Có" : "Credit";
                                break;
                            default:
                                data["no_co_browse"] = M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                                break;
                        }
                    }
                    // The grid is rebound to the new table. Old summaries are cleared first, then
                    // rebuilt by UpdateSumaryFields.
                    oBrowse.frmBrw.oBrowse.DataSource = dsGlgsso2.Tables[0].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception exx)
            {
                SmErrorLib.ErrorLog.CatchMessage(exx);
            }
        }
        /// <summary>
        /// Refreshes using the filter form's current values. The template combo's SelectedIndex
        /// becomes loaiBC.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false, _Form.ngay_ct1, _Form.ngay_ct2, _Form.txtTu_so_CTGS.Text.Trim(), _Form.txtDen_so_CTGS.Text.Trim(), _Form.txtMaDVCS.Text.Trim(), _Form.cbmau_bc.SelectedIndex);
        }

        /// <summary>
        /// Space flips the active row's tag between 0 and 1. The record's DataItemIndex is used as
        /// the row position in the first table.
        /// </summary>
        static void oBrowse_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space))
            {
                if (oBrowse.ActiveRecord == null) return;
                int rowindex = oBrowse.ActiveRecord.DataItemIndex;
                if (rowindex != -1)
                    dsGlgsso2.Tables[0].Rows[rowindex]["tag"] = Convert.ToInt16(dsGlgsso2.Tables[0].Rows[rowindex]["tag"]) == 0 ? 1 : 0;
            }
        }
        #endregion

        #region Ham goi man hinh chi tiet f5
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }
        /// <summary>
        /// Opens a modal grid of the tbReport rows for the active voucher, identified by stt_ctgs.
        /// An amount column is added for each tbListnhom column whose total for that voucher is not
        /// zero.
        /// </summary>
        private static void Detail()
        {
            if (oBrowse.ActiveRecord == null) return;
            int rowindex = oBrowse.ActiveRecord.DataItemIndex;
            string id = dsGlgsso2.Tables["tbBrowse"].Rows[rowindex]["stt_ctgs"].ToString().Trim();
            string no_co = dsGlgsso2.Tables["tbBrowse"].Rows[rowindex]["no_co"].ToString().Trim();
            _so_lo = dsGlgsso2.Tables["tbBrowse"].Rows[rowindex]["so_lo"].ToString().Trim();
            // ngay_lo must convert to a date, or this throws before the empty-id check.
            string ngay_lo = Convert.ToDateTime(dsGlgsso2.Tables["tbBrowse"].Rows[rowindex]["ngay_lo"]).ToString("dd-MM-yyyy");
            // A blank stt_ctgs leaves without opening anything.
            if (id.Length == 0) return;
            string[] listnhom = dsGlgsso2.Tables["tbListnhom"].Rows[0][0].ToString().Split(';');
            string listaccounts_ = dsGlgsso2.Tables["tbListnhom"].Rows[0][1].ToString();
            string[] listaccounts = listaccounts_.Split(';');
            // The shared tbReport view is filtered to this voucher. Print later clears the filter
            // again.
            dsGlgsso2.Tables[2].DefaultView.Sort = "stt_ctgs,ngay_ct,so_ct";
            dsGlgsso2.Tables[2].DefaultView.RowFilter = "stt_ctgs = '" + id + "'";

            string strTablishow = GetTableShow(1);
            string cols = "";
            string cols_nt = "";
            string colshas = "";
            string colshas_nt = "";
            string label_du = no_co == "1" ? "Nợ" : "Có";
            string label_du_en = no_co == "1" ? "Debit" : "Credit";
            string tmp_col_field = "";
            for (int i = 0; i < listnhom.Length; i++)
            {
                colshas = colshas_nt = "";
                tmp_col_field = "";
                // Brackets are stripped in place. Occurrences of "WZJWZ" become spaces only in the
                // header text; the field name keeps them.
                listnhom[i] = listnhom[i].Replace("[", "").Replace("]", "").Trim();
                tmp_col_field = listnhom[i];
                string tmp_col = tmp_col_field.Replace("WZJWZ", " ");
                // Compute sums the column over the voucher's rows. The result is cast to decimal,
                // so columns where every amount is zero are skipped.
                if (((decimal)dsGlgsso2.Tables[2].Compute("sum(" + tmp_col_field + ")", "stt_ctgs = '" + id + "'")) != 0)
                {
                    // Header text follows the name prefix. T_N, T_N_nt, T_C and T_C_nt are totals.
                    // Names starting with C_nt or N_nt are foreign-currency accounts, with the
                    // first 4 characters dropped. Other names starting with C are credit accounts;
                    // all remaining names are debit accounts, with the first character dropped.
                    // For example "C111" gets the header "Credit account 111".
                    switch (tmp_col_field)
                    {
                        case "T_N": colshas = M_LAN == "V" ? "Tổng tiền " : "Debit Total "; break;
                        case "T_N_nt": colshas_nt = M_LAN == "V" ? "Tổng tiền n.tệ " : "FC Debit Total "; break;
                        case "T_C": colshas = M_LAN == "V" ? "Tổng tiền " : "Creadit Total "; break;
                        case "T_C_nt": colshas_nt = M_LAN == "V" ? "Tổng tiền n.tệ " : "FC Creadit Total "; break;
                        default:
                            if (tmp_col_field.StartsWith("C"))
                            {
                                if (tmp_col_field.StartsWith("C_nt"))
                                    colshas_nt = (M_LAN == "V" ? "Có tk n.tệ " : "FC Credit account ") + tmp_col.Substring(4);
                                else
                                    colshas = (M_LAN == "V" ? "Có tk " : "Credit account ") + tmp_col.Substring(1);
                            }
                            else
                            {
                                if (tmp_col_field.StartsWith("N_nt"))
                                    colshas_nt = (M_LAN == "V" ? "Nợ tk n.tệ " : "FC Debit account ") + tmp_col.Substring(4);
                                else
                                    colshas = (M_LAN == "V" ? "Nợ tk " : "Debit account ") + tmp_col.Substring(1);
                            }
                            break;
                    }
                    // Each column adds a spec such as ";C111:100:N0:I0:S:H=Credit account 111".
                    // The leading ";" separates it from the layout it is appended to.
                    if (colshas != "") cols = cols + ";" + tmp_col_field + ":100:N0:I0:S:H=" + colshas;
                    if (colshas_nt != "") cols_nt = cols_nt + ";" + tmp_col_field + ":100:N0:I0:S:H=" + colshas_nt;
                }

            }

            // Template 1 shows the foreign-currency columns before the base ones; every other
            // template shows only the base-currency columns.
            if (loaiBC == 1)
            {
                strTablishow += cols_nt.TrimEnd(';') + cols.TrimEnd(';');
            }
            else
            {
                strTablishow += cols.TrimEnd(';');
            }
            // stt is renumbered from 1 in the filtered order sorted by stt_ctgs, ngay_ct and
            // so_ct.
            int j = 1;
            foreach (DataRowView row in dsGlgsso2.Tables[2].DefaultView)
            {
                row["stt"] = j++;
            }
            oBrowseDetail = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsGlgsso2.Tables[2].DefaultView, strTablishow);//tbReport
            oBrowseDetail.frmBrw.EscToClose = true;
            oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowseDetail.frmBrw.Title = "Bang tong hop chung tu goc cua CTGS so " + _so_lo;
            if (M_LAN != "V") oBrowseDetail.frmBrw.Title = "Detail of " + _so_lo;
            oBrowseDetail.frmBrw.LanguageID = "GLGSSO2BDetail";
            oBrowseDetail.ShowDialog();
        }

        /// <summary>
        /// Shows one tbDetailF5 row in its own grid. The detail grid's record Index is used to
        /// index the tbDetailF5 default view.
        /// </summary>
        private static void oBrowseDetail_F5(object sender, EventArgs e)
        {
            if (oBrowseDetail.ActiveRecord == null) return;
            int rowindex = oBrowseDetail.ActiveRecord.Index;
            string tk_no = dsGlgsso2.Tables[1].DefaultView[rowindex]["tk_no"].ToString().Trim();
            string tk_co = dsGlgsso2.Tables[1].DefaultView[rowindex]["tk_co"].ToString().Trim();
            string strTablishow = GetTableShow(2);

            // Clone copies only the schema; the selected row's values are then added as the single
            // row.
            DataTable tbDetailF5 = dsGlgsso2.Tables[1].Clone();
            tbDetailF5.Rows.Add(dsGlgsso2.Tables[1].DefaultView[rowindex].Row.ItemArray);

            LorlaNor.SM.FormBrowse.FormBrowse oBrw = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbDetailF5.DefaultView, strTablishow);
            oBrw.frmBrw.EscToClose = true;
            oBrw.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

            oBrw.frmBrw.Title = "Bang tong hop chung tu goc cua CTGS so " + _so_lo + ", Tk no/co = " + tk_no + "/" + tk_co;
            if (M_LAN != "V")
                oBrw.frmBrw.Title = "Detail of " + _so_lo + ", Account = " + tk_no + "/" + tk_co;
            oBrw.frmBrw.LanguageID = "GLGSSO2BDetailF5";
            oBrw.ShowDialog();
        }
        /// <summary>
        /// Turns the tag column into an editable check box, while the rest of the grid stays
        /// read-only.
        /// </summary>
        private static void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            Field headField = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];

            headField.Settings.EditAsType = typeof(bool);
            headField.Settings.EditorType = typeof(XamCheckEditor);
            headField.Settings.AllowEdit = true;

        }

        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+P prints and a plain F5 opens the detail grid. Ctrl+A sets every tag to 1, and
            // Ctrl+U sets every tag to 0.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.P) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                Print();
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                Detail();
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (dsGlgsso2.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsGlgsso2.Tables[0].Rows.Count; i++)
                    {
                        dsGlgsso2.Tables[0].Rows[i]["tag"] = 1;
                    }
                    // AcceptChanges commits the bulk tag change, leaving no pending row changes.
                    dsGlgsso2.Tables[0].AcceptChanges();
                }
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.U) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (dsGlgsso2.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsGlgsso2.Tables[0].Rows.Count; i++)
                    {
                        dsGlgsso2.Tables[0].Rows[i]["tag"] = 0;
                    }
                    dsGlgsso2.Tables[0].AcceptChanges();
                }
            }
        }
        #endregion

        #region Ham In
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Prints only when at least one row is tagged. It copies the browse data and the
        /// unfiltered tbReport into the print form's DataSet, along with empty header, column and
        /// sum tables.
        /// </summary>
        private static void Print()
        {
            if ((oBrowse.DataGrid.ActiveRecord != null) && (oBrowse.DataGrid.ActiveRecord.RecordType == RecordType.DataRecord))
            {
                if ((oBrowse.DataGrid.ActiveRecord as DataRecord).Cells.Count > 2)
                    oBrowse.DataGrid.ActiveCell = (oBrowse.DataGrid.ActiveRecord as DataRecord).Cells[1];
            }

            // Rows tagged 1 are counted; with none, message 1240 is shown and nothing is printed.
            var dtFalse = dsGlgsso2.Tables[0].AsEnumerable().Where(tb => Convert.ToInt16(tb["tag"]) == 1).Select(tb => tb["tag"]);
            if (dtFalse.Count() == 0)
                ExMessageBox.Show(1240, SysObj, "Phải đánh dấu trước khi in!", "", MessageBoxButton.OK
                                                         , MessageBoxImage.Asterisk);
            else
            {
                dsGlgsso2.Tables[2].DefaultView.Sort = "stt_ctgs,ngay_ct,so_ct";
                // The filter left by Detail is cleared, so the print receives every tbReport row
                // in voucher order.
                dsGlgsso2.Tables[2].DefaultView.RowFilter = "";
                FrmPrint oReport = new FrmPrint();
                DataTable TbInfo = dsGlgsso2.Tables["tbInfo"].Copy();
                DataTable TbListnhom = dsGlgsso2.Tables["tbListnhom"].Copy();

                // Copies are added, because a DataTable can belong to only one DataSet.
                oReport.DsPrint.Tables.Add(dsGlgsso2.Tables["tbBrowse"].Copy());
                oReport.DsPrint.Tables.Add(dsGlgsso2.Tables["tbReport"].DefaultView.ToTable());
                oReport.DsPrint.Tables.Add(TbListnhom);
                oReport.DsPrint.Tables.Add(TbInfo);

                DataTable df1 = new DataTable("tbHeader");
                df1.Columns.Add("header1");
                df1.Columns.Add("header2");
                df1.Columns.Add("header3");
                df1.Columns.Add("header4");
                df1.Columns.Add("header5");
                df1.Columns.Add("header6");
                oReport.DsPrint.Tables.Add(df1);


                DataTable df2 = new DataTable("tbColumn");
                df2.Columns.Add("stt", typeof(int));
                df2.Columns.Add("ngay_lo", typeof(DateTime));
                df2.Columns.Add("ngay_ct", typeof(DateTime));
                df2.Columns.Add("so_ct", typeof(string));
                df2.Columns.Add("dien_giai", typeof(string));
                df2.Columns.Add("Column1", typeof(decimal));
                df2.Columns.Add("Column2", typeof(decimal));
                df2.Columns.Add("Column3", typeof(decimal));
                df2.Columns.Add("Column4", typeof(decimal));
                df2.Columns.Add("Column5", typeof(decimal));
                df2.Columns.Add("Column6", typeof(decimal));
                oReport.DsPrint.Tables.Add(df2);

                DataTable df3 = new DataTable("tbSum");
                df3.Columns.Add("sum1");
                df3.Columns.Add("sum2");
                df3.Columns.Add("sum3");
                df3.Columns.Add("sum4");
                df3.Columns.Add("sum5");
                df3.Columns.Add("sum6");
                oReport.DsPrint.Tables.Add(df3);

                LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref oReport.DsPrint, "tbDetail");
                LorlaNor.SysFunc.ResetFilter(ref oReport.DsPrint, "tbDetail");

                oReport.ShowDialog();
                // Called directly after the modal print form returns, so all tags are reset once
                // printing ends.
                oReport_Closed(oReport, null);
            }
        }
        /// <summary>
        /// Sets every tag back to 0 and commits the change.
        /// </summary>
        static void oReport_Closed(object sender, EventArgs e)
        {
            if (dsGlgsso2.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < dsGlgsso2.Tables[0].Rows.Count; i++)
                {
                    dsGlgsso2.Tables[0].Rows[i]["tag"] = 0;
                }
                dsGlgsso2.Tables[0].AcceptChanges();
            }
        }
        #endregion

        #region Get chuoi columns cho cac  browse
        /// <summary>
        /// Picks the layout string for the language ("V", or else the E columns) and for
        /// ReportKindStyle, then splits it on "|". BrowseType 0, 1 or 2 returns that segment; for
        /// "A|B|C" and type 1 it returns "B". Any other BrowseType returns an empty string.
        /// </summary>
        private static string GetTableShow(int BrowseType)
        {

            string strtablishow = "";
            string[] strArrayTableShow = null;
            string strLan = M_LAN;
            if (strLan != null && strLan == "V")
            {
                strArrayTableShow = (ReportKindStyle == 0 ? CommandInfo["Vbrowse1"] : CommandInfo["Vbrowse2"]).ToString().Split(new char[] { '|' });
            }
            else
            {
                strArrayTableShow = (ReportKindStyle == 0 ? CommandInfo["Ebrowse1"] : CommandInfo["Ebrowse2"]).ToString().Split(new char[] { '|' });
            }
            switch (BrowseType)
            {
                case 0: strtablishow = strArrayTableShow[0];
                    break;
                case 1: strtablishow = strArrayTableShow[1];
                    break;
                case 2: strtablishow = strArrayTableShow[2];
                    break;
            }
            return strtablishow;
        }
        public static string ReOrderFields(string fields)
        {
            string strFields = "";

            return strFields;
        }
        #endregion

        /// <summary>
        /// Sort order for the tbListnhom list. Bracketed names come before unbracketed ones, and
        /// each group is ordered by string.CompareTo after trimming. For example "[T_C]" sorts
        /// before "C111", and "C111" sorts before "N131".
        /// </summary>
        class StringBrowseCompare : IComparer
        {
            public int Compare(object x, object y)
            {
                string str1 = x.ToString().Trim();
                string str2 = y.ToString().Trim();
                if (str1.StartsWith("[") || str2.StartsWith("["))
                {
                    if (str1.StartsWith("[") && str2.StartsWith("["))
                        return str1.CompareTo(str2);
                    else
                        if (str1.StartsWith("["))
                            return -1;
                        else return 1;
                }
                else return str1.CompareTo(str2);
            }
        }
    } // StartUp
}

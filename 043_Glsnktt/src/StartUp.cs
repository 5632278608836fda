/*
 * Runs a report screen over static state. Run loads options, the NKT account pair and the
 * extra-account list, then shows a filter dialog. CallReport runs the stored procedure named in
 * the command info and shows the rows in a browse grid. The grid's CTRL_L event reopens the
 * filter, CTRL_R reruns the query into the open grid, and F7 fills running totals and previews the
 * report from dsGlsnktt. DtTk_du drives the numbered columnName fields in both the grid layout and
 * the totals. Closing the filter form writes the account pair back.
 */
using System;
using System.Data;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Linq;
using SmReport;
using JalroTra;
using System.Collections.Generic;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;

namespace Glsnktt
{    
    /// <summary>
    /// All members are static, so the filter form and grid handlers share one report session; Run
    /// must come first because CallReport, GetTableShow and F7 read CommandInfo and DtTk_du.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Data set handed to the report preview; first load adds tableInfo, tableDetail and
        /// tabletk_du, and refreshes replace only tableInfo and tableDetail.
        /// </summary>
        public static DataSet dsGlsnktt = new DataSet();
        /// <summary>
        /// Form number from the last CallReport, reused by the CTRL_R refresh; -1 until a report
        /// has run.
        /// </summary>
        static int KindStyleReport = -1;
        public static string Title = "", TableList = "v_GLSNKTT";
        /// <summary>
        /// One command reused across runs; the refresh path clears its parameters before adding the
        /// same names again.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Latest stored-procedure result; its first table's default view is the grid's data
        /// source.
        /// </summary>
        static DataSet dstmp = new DataSet();
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0, M_RFONTNAME;
        static FrmFilter _Form;
        static FormBrowse oBrowse;
        /// <summary>
        /// Set once the browse dialog returns; until then the Closing handler added on CTRL_L
        /// cancels closing and only hides the filter form.
        /// </summary>
        static bool browseClosed = false;

        public static string TableTk_du = "dmtkdusnkt";
        /// <summary>
        /// One row per extra account; row j-1 maps to the fields columnName{j} and columnName{j}_nt
        /// in the grid and report.
        /// </summary>
        public static DataTable DtTk_du;
        static string columnName = "columnName";
        /// <summary>
        /// Read from the dmnkc row whose ma_nkc is NKT at start, and written back to that row when
        /// the filter form closes; M_TK_NO also goes into tableInfo as tks_no.
        /// </summary>
        public static string M_TK_NO, M_TK_CO;
        public static DateTime M_NGAY_MS;

        public override void Run()
        {
            StartupBase.Namespace = "Glsnktt";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            // M_NGAY_MS is set only when the variable exists and is not blank; otherwise it keeps
            // default(DateTime).
            if (SysObj.GetSysVar("M_NGAY_MS") != null && SysObj.GetSysVar("M_NGAY_MS").ToString().Trim() != "")
                M_NGAY_MS = (DateTime)SysObj.GetSysVar("M_NGAY_MS");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_RFONTNAME = SysObj.GetOption("M_RFONTNAME").ToString();
            
            // Both account lookups run before the filter shows, since the grid layout and report
            // tables are built from them.
            DataRow drTk_No_Co = GetTk_No_Co();
            M_TK_NO = drTk_No_Co["tk_no"].ToString();
            M_TK_CO = drTk_No_Co["tk_co"].ToString();
            DtTk_du = GetTks_du();

            // When no command info is found for the menu id, no form is shown and Run simply
            // returns.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);

            if (CommandInfo != null)
            {
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // Any language other than V uses the second title column instead.
                if (StartupBase.M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // The handler is attached before ShowDialog, so whatever M_TK_NO and M_TK_CO hold
                // when the dialog closes is saved.
                _Form.Closed += new EventHandler(_Form_Closed);
                _Form.ShowDialog();
            }
        }

        void _Form_Closed(object sender, EventArgs e)
        {
            UpdateTk_No_Co(M_TK_NO, M_TK_CO);
        }

        #region CreateTable
        /// <summary>
        /// Builds a one-row header table: every value is set as a column default, so the single
        /// NewRow at the end picks them all up.
        /// </summary>
        public static DataTable CreateTableInfo( object tu_ngay, object den_ngay, object ngay_ms)
        {
            DataTable table = new DataTable();
            table.TableName = "tableInfo";

            DataColumn col = new DataColumn("M_ma_nt0", typeof(string));
            col.DefaultValue = M_ma_nt0;
            table.Columns.Add(col);

            col = new DataColumn("M_IP_TIEN", typeof(string));
            col.DefaultValue = M_IP_TIEN;
            table.Columns.Add(col);

            col = new DataColumn("M_IP_TIEN_NT", typeof(string));
            col.DefaultValue = M_IP_TIEN_NT;
            table.Columns.Add(col);

            col = new DataColumn("FontNameReport", typeof(string));
            // M_RFONTNAME must hold name and size separated by ';', e.g. 'Name;10' gives Name and
            // 10; a value without ';' makes the [1] index throw.
            col.DefaultValue = M_RFONTNAME.Trim().Split(';')[0].ToString();
            table.Columns.Add(col);

            col = new DataColumn("FontSizeReport", typeof(int));
            col.DefaultValue = Convert.ToInt16(M_RFONTNAME.Trim().Split(';')[1]);
            table.Columns.Add(col);

            col = new DataColumn("ngay_ct1", typeof(DateTime));
            col.DefaultValue = tu_ngay;
            table.Columns.Add(col);

            col = new DataColumn("ngay_ct2", typeof(DateTime));
            col.DefaultValue = den_ngay;
            table.Columns.Add(col);

            col = new DataColumn("tks_no", typeof(string));
            col.DefaultValue = M_TK_NO;
            table.Columns.Add(col);

            col = new DataColumn("ngay_ms", typeof(DateTime));
            col.DefaultValue = ngay_ms;
            table.Columns.Add(col);

            col = new DataColumn("DateOpened", typeof(string));
            // A null or DBNull opening date leaves DateOpened with no default, so that cell stays
            // null.
            if (ngay_ms != null && ngay_ms != System.DBNull.Value)
                col.DefaultValue = ((DateTime)ngay_ms).ToString("dd-MM-yyyy");
            table.Columns.Add(col);

            DataRow myRow = table.NewRow();
            table.Rows.Add(myRow);
            return table;
        }
        /// <summary>
        /// Copies DtTk_du into a report table of print names and trimmed account codes, keeping row
        /// order so row j still matches columnName{j+1}.
        /// </summary>
        public static DataTable CreateTableTk_du()
        {
            DataTable tabletk_du = new DataTable();
            tabletk_du.TableName = "tabletk_du";

            DataColumn col = new DataColumn("ten_in", typeof(string));
            tabletk_du.Columns.Add(col);

            col = new DataColumn("ten_in2", typeof(string));
            tabletk_du.Columns.Add(col);

            col = new DataColumn("tk_du", typeof(string));
            tabletk_du.Columns.Add(col);

            DataRow row = null;
            for (int j = 0; j < DtTk_du.Rows.Count; j++)
            {
                row = tabletk_du.NewRow();
                row["ten_in"] = DtTk_du.Rows[j]["ten_in"].ToString();
                row["ten_in2"] = DtTk_du.Rows[j]["ten_in2"].ToString();
                row["tk_du"] = DtTk_du.Rows[j]["tk_du"].ToString().Trim();
                tabletk_du.Rows.Add(row);
            }
            return tabletk_du;
        }
        
        #endregion

        /// <summary>
        /// Runs the stored procedure with yyyyMMdd dates, the condition, unit code and a fixed
        /// amount column name, numbers the dated rows, then either opens the browse grid (first
        /// load) or swaps the new rows into the open grid and the report data set. Exceptions are
        /// logged, not rethrown.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string condition, string madvcs, int mau_bc, object ngay_ms)
        {
            string sql = CommandInfo["store_proc"].ToString();

            // chuẩn bị đổ note xuống view
            string tableShow = GetTableShow(mau_bc);

            // An empty date value is sent as an empty string; otherwise the object must unbox as
            // DateTime or the cast throws.
            string formatted_ngay_ct = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string formatted_ngay_ct2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;

            int stt = 1;

            try
            {
                #region Create output
                if (isFirstLoad)
                {
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @condition, @ma_dvcs, @amount_debit";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = sql;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = formatted_ngay_ct;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = formatted_ngay_ct2;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcs.Trim();
                    cmd.Parameters.Add("@amount_debit", SqlDbType.VarChar).Value = "ps_no";
                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        // Numbering follows the default view's order and skips rows with null
                        // ngay, e.g. dated, undated, dated rows get stt1 1, nothing, 2.
                        foreach (DataRowView row in dstmp.Tables["tableDetail"].DefaultView)
                        {
                            if (row["ngay"] == DBNull.Value) continue;
                            row["stt1"] = (stt++);
                        }

                        // Copies are added because a DataTable can belong to only one DataSet, and
                        // dstmp's table is already in dstmp.
                        dsGlsnktt.Tables.Add(CreateTableInfo( tu_ngay, den_ngay, ngay_ms).Copy());
                        dsGlsnktt.Tables.Add(dstmp.Tables[0].Copy());
                        dsGlsnktt.Tables.Add(StartUp.CreateTableTk_du().Copy());

                        // The grid is bound to dstmp's view, so a refresh can re-point DataSource
                        // to the next result.
                        oBrowse = new FormBrowse(SysObj, (DataView)dstmp.Tables[0].DefaultView, tableShow);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = (Infragistics.Windows.DataPresenter.LabelClickAction)1;
                        oBrowse.frmBrw.Title = Title;
                        // Rows whose tag is 0 are marked by colour; F7 likewise leaves those rows
                        // out of the i_ghi_no_co totals.
                        oBrowse.SetRowColorByTag("tag", "0");
                    }

                }
                else
                {
                    // Refresh path: it needs results from a first load, otherwise it returns
                    // without querying.
                    if (dsGlsnktt == null || dstmp == null) return;

                    dstmp.Tables.Remove("tableDetail");

                    // Clearing is required because the command still holds the previous run's
                    // parameters under the same names.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @condition, @ma_dvcs, @amount_debit";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = sql;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = formatted_ngay_ct;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = formatted_ngay_ct2;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcs.Trim();
                    cmd.Parameters.Add("@amount_debit", SqlDbType.VarChar).Value = "ps_no";

                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        // Both tables must exist from the first load, as removing a missing name
                        // throws; tabletk_du is kept, so the report keeps the account list read at
                        // start.
                        dsGlsnktt.Tables.Remove("tableDetail");
                        dsGlsnktt.Tables.Remove("tableInfo");
                        foreach (DataRowView row in dstmp.Tables["tableDetail"].DefaultView)
                        {
                            if (row["ngay"] == DBNull.Value) continue;
                            row["stt1"] = (stt++);
                        }

                        dsGlsnktt.Tables.Add(CreateTableInfo( tu_ngay, den_ngay, ngay_ms).Copy());
                        dsGlsnktt.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        // Summaries are cleared and rebuilt so the totals cover the new rows, not
                        // the old ones.
                        oBrowse.frmBrw.oBrowse.DataSource = dstmp.Tables[0].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }

                // Total labels under so_ct and ngay_lct are added on both paths, in the user's
                // language.
                if (JalroTra.StartupBase.M_LAN == "V")
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ngay_lct" }, new string[] { "Tổng cộng:", "Tổng cộng:" });
                else
                    oBrowse.AddValueSummary(new string[] { "so_ct", "ngay_lct" }, new string[] { "Total:", "Total:" });
                // ShowDialog blocks until the grid closes; browseClosed is set before closing the
                // filter so the Closing handler from CTRL_L lets it close.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GlsnkttBrowse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reshows the hidden filter form for a new filter and marks later runs as refreshes; focus
        /// is queued at background priority so it lands after the form becomes visible.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            // if call default filter form
            _Form.Visibility = Visibility.Visible;
            _Form.Dispatcher.BeginInvoke(new Action(() => { _Form.txtngay_ct1.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            // While the grid is open, closing the filter is cancelled and the form is hidden
            // instead, so its values stay available to CTRL_R.
            _Form.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _Form.Visibility = Visibility.Hidden; };
        }
        /// <summary>
        /// Reruns as a refresh with the filter form's current dates, condition and unit, plus the
        /// form number from the last run.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, ((ValueEditor)_Form.txtngay_ct1).Value, ((ValueEditor)_Form.txtngay_ct2).Value, _Form.GetCondition(), _Form.txtMaDVCS.Text.Trim(), KindStyleReport, ((ValueEditor)_Form.txtngay_ms).Value);
        }
        /// <summary>
        /// Prints the grid's filtered rows: copies them into tableDetail, appends an empty total
        /// row, fills running totals, previews, then resets the filtered copy.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager rpm = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlsnktt, "tableDetail");

            DataRow emptyRow = dsGlsnktt.Tables["tableDetail"].NewRow();
            // The appended row ends up holding the grand totals, because each row i receives sums
            // built from rows 0 to i-1.
            dsGlsnktt.Tables["tableDetail"].Rows.InsertAt(emptyRow, dsGlsnktt.Tables["tableDetail"].Rows.Count); // ghi tổng cộng


            decimal ghi_no = 0, ghi_no_nt = 0, their_no_i = 0, ghi_no_nt_i = 0;
            // Starts at 1: row 0's i_ values seed the i_tien and per-account totals, so they must
            // not be null or the decimal cast throws; the appended last row is never read as a
            // previous row.
            for (int i = 1; i < dsGlsnktt.Tables["tableDetail"].Rows.Count; i++)
            {
                #region SumChange
                // Rows tagged 0 add nothing; others add ghi_no_co, blank as 0. E.g. 10 (tag 1), 20
                // (tag 0), 5 (tag 1) and the total row give 10, 10, 15 in rows 1 to 3.
                if (dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["tag"].ToString().Trim() == "0") 
                {
                    ghi_no = 0;
                    ghi_no_nt = 0;
                }
                else 
                {
                    ghi_no = string.IsNullOrEmpty(dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["ghi_no_co"].ToString()) ? 0 :
                        (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["ghi_no_co"];
                    ghi_no_nt = string.IsNullOrEmpty(dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["ghi_no_co_nt"].ToString()) ? 0 :
                        (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["ghi_no_co_nt"];
                }
                // Unlike i_tien, these totals start from 0 in the accumulators rather than from
                // row 0's own i_ value.
                dsGlsnktt.Tables["tableDetail"].Rows[i]["i_ghi_no_co"] = their_no_i + ghi_no; // ghi có
                dsGlsnktt.Tables["tableDetail"].Rows[i]["i_ghi_no_co_nt"] = ghi_no_nt_i+ ghi_no_nt;
                their_no_i += ghi_no;
                ghi_no_nt_i += ghi_no_nt;
                #endregion

                // Each row's i_tien is the previous row's i_tien plus its tien, blank as 0; e.g.
                // seed 0, tien 100 then 50 gives 100 in row 1 and 150 in the total row.
                dsGlsnktt.Tables["tableDetail"].Rows[i]["i_tien"] = (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["i_tien"] + (dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["tien"].ToString().Equals("") ? 0 : (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["tien"]);
                dsGlsnktt.Tables["tableDetail"].Rows[i]["i_tien_nt"] = (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["i_tien_nt"] + (dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["tien_nt"].ToString().Equals("") ? 0 : (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["tien_nt"]);
                // Repeats the sum for each DtTk_du row; with 2 accounts it fills i_columnName1,
                // i_columnName1_nt, i_columnName2 and i_columnName2_nt, which the result set must
                // contain or indexing throws.
                for (int j = 1; j <= DtTk_du.Rows.Count; j++)
                {
                   
                    string columnNameX = columnName + j.ToString();
                    string columnNameXX = columnName + j.ToString() + "_nt";
                    dsGlsnktt.Tables["tableDetail"].Rows[i]["i_" + columnNameX] = (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["i_" + columnNameX] + (dsGlsnktt.Tables["tableDetail"].Rows[i - 1][columnNameX].ToString().Equals("") ? 0 : (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1][columnNameX]);
                    dsGlsnktt.Tables["tableDetail"].Rows[i]["i_" + columnNameXX] = (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1]["i_" + columnNameXX] + (dsGlsnktt.Tables["tableDetail"].Rows[i - 1][columnNameXX].ToString().Equals("") ? 0 : (decimal)dsGlsnktt.Tables["tableDetail"].Rows[i - 1][columnNameXX]);
                }

            }
            rpm.Preview(dsGlsnktt);
            // The filtered copy is reset after preview, so the next F7 starts from the grid again.
            SysFunc.ResetFilter(ref dsGlsnktt, "tableDetail");
        }
        /// <summary>
        /// Picks Vbrowse1/2 for language V or Ebrowse1/2 otherwise, by form number, and puts the
        /// generated account fields into that layout's {0} slot.
        /// </summary>
        static string GetTableShow(int mau_bc)
        {
            string rs = string.Empty;
            switch (JalroTra.StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0: 
                            rs = CommandInfo["Vbrowse1"].ToString();
                            // Strips the ':0' after the placeholder before formatting, e.g.
                            // 'a;{0}:0;b' becomes 'a;{0};b', then 'a;<account fields>;b'.
                            rs = rs.Replace("{0}:0", "{0}");
                            rs = string.Format(rs, GetStringBrowseTks_du().Rows[0]["vbrowse1"].ToString());
                            break;
                        case 1:
                            rs = CommandInfo["Vbrowse2"].ToString();
                            rs = rs.Replace("{0}:0", "{0}");
                            rs = string.Format(rs, GetStringBrowseTks_du().Rows[0]["vbrowse2"].ToString());
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            var t1 = CommandInfo["Ebrowse1"].ToString();
                            t1 = t1.Replace("{0}:0", "{0}");
                            rs = string.Format(t1, GetStringBrowseTks_du().Rows[0]["vbrowse1"].ToString());
                            break;
                        case 1:
                            var t2 = CommandInfo["Ebrowse2"].ToString();
                            t2 = t2.Replace("{0}:0", "{0}");
                            rs = string.Format(t2, GetStringBrowseTks_du().Rows[0]["vbrowse2"].ToString());
                            break;
                    }
                    break;
            }
            return rs;
        }
        /// <summary>
        /// Reads every row of dmtkdusnkt; a SqlException is logged and null is returned.
        /// </summary>
        static DataTable GetTks_du()
        {
            DataTable dt = null;

            try
            {
                SqlCommand cmd = new SqlCommand("select * from " + TableTk_du);

                dt = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }
        /// <summary>
        /// Joins the trimmed tk_du codes with ', ', e.g. codes 111 and 112 give '111, 112'; an
        /// empty table gives ''.
        /// </summary>
        static string GetStringTks_du()
        {
            string s = "";
            if (DtTk_du.Rows.Count > 0)
            {
                s += DtTk_du.Rows[0]["tk_du"].ToString().Trim();
                for (int i = 1; i < DtTk_du.Rows.Count; i++)
                { s += ", " + DtTk_du.Rows[i]["tk_du"].ToString().Trim(); }
            }
            return s;
        }
        /// <summary>
        /// Builds a one-row table whose vbrowse1 and vbrowse2 defaults are ';'-separated grid field
        /// specs, one per DtTk_du row: field name, a fixed spec string and a label plus print name.
        /// With English and accounts A and B, vbrowse1 is 'columnName1:s:n0:130:h=Credit account
        /// A;columnName2:s:n0:130:h=Credit account B'.
        /// </summary>
        static DataTable GetStringBrowseTks_du()
        {
            DataTable dt = new DataTable();
            DataColumn col = new DataColumn("vbrowse1");

            DataColumn col1 = new DataColumn("vbrowse2");
            string vbrowse1 = "", vbrowse2 = "";
            string fgu_ghi_no = ":s:n0:130:h=", fgu_ghi_no_nt = ":s:n1:130:h=";
            // With no accounts both strings stay empty, so the layout's slot is filled with
            // nothing.
            if (DtTk_du.Rows.Count > 0)
            {
                vbrowse1 +=  columnName + "1";
                vbrowse1 += fgu_ghi_no;
                vbrowse1 += JalroTra.StartupBase.M_LAN == "V" ? "Ghi có tk " : "Credit account ";
                vbrowse1 += DtTk_du.Rows[0]["ten_in"].ToString().Trim();


                vbrowse2 += columnName + "1_nt";
                vbrowse2 += fgu_ghi_no_nt;
                vbrowse2 += JalroTra.StartupBase.M_LAN == "V" ? "Ghi có n.tệ tk " : "FC credit account ";
                vbrowse2 += DtTk_du.Rows[0]["ten_in"].ToString().Trim();
                for (int i = 1; i < DtTk_du.Rows.Count; i++)
                { 
                    
                    vbrowse1 += ";" + columnName + (i+1).ToString();
                    vbrowse1 += fgu_ghi_no;
                    vbrowse1 += JalroTra.StartupBase.M_LAN == "V" ? "Ghi có tk " : "Credit account ";
                    vbrowse1 += DtTk_du.Rows[i]["ten_in"].ToString().Trim();

                    vbrowse2 += ";" + columnName + (i + 1).ToString() + "_nt";
                    vbrowse2 += fgu_ghi_no_nt;
                    vbrowse2 += JalroTra.StartupBase.M_LAN == "V" ? "Ghi có n.tệ tk " : "FC credit account ";
                    vbrowse2 += DtTk_du.Rows[i]["ten_in"].ToString().Trim();

                }
            }
            col.DefaultValue = vbrowse1;
            col1.DefaultValue = vbrowse2;

            dt.Columns.Add(col);
            dt.Columns.Add(col1);

            DataRow row = dt.NewRow();
            dt.Rows.Add(row);

            return dt;
        }

        /// <summary>
        /// Reads tk_no and tk_co from the NKT row of dmnkc; only SqlException is caught (logged,
        /// null returned), so a missing row throws out of here.
        /// </summary>
        static DataRow GetTk_No_Co()
        {
            DataRow row = null;

            try
            {
                SqlCommand cmd = new SqlCommand("select tk_no, tk_co from dmnkc where ma_nkc=@ma_nkc");
                cmd.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKT";

                row = SysObj.ExcuteReader(cmd).Tables[0].Rows[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return row;
        }
        

        /// <summary>
        /// Writes the pair back to the same NKT row; a SqlException is logged and the update is
        /// lost.
        /// </summary>
        static void UpdateTk_No_Co(string Tks_no, string Tks_co)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("update dmnkc set tk_no=@tk_no, tk_co=@tk_co where ma_nkc=@ma_nkc");
                cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = Tks_no;
                cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = Tks_co;
                cmd.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKT";
                SysObj.ExcuteNonQuery(cmd);

            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Queries dmtkdusnkt fresh and joins trimmed tk_du codes with ', ', returning '' for no
        /// rows; exceptions are not caught here.
        /// </summary>
        public static string GetTk_du()
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmtkdusnkt");
            DataSet ds = SysObj.ExcuteReader(cmd);
            
            if (ds.Tables[0].Rows.Count == 0)
                return "";
            else
            {
                string Str = String.Join(", ", ds.Tables[0].Rows.Cast<DataRow>().Select(x => x["tk_du"].ToString().Trim()).ToArray());
                return Str;
            }
        }

    }
}

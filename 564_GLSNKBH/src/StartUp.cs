/*
 * Runs a ledger-style report over a stored procedure, with one extra amount column per contra
 * account. Run reads options and system variables into static fields, loads the default debit and
 * credit accounts (dmnkc, code "NKB") and the contra-account list (dmtkdusnkbh), picks the command
 * row and shows the filter dialog modally. QueryData with isFirstLoad true goes through
 * CallReport, which runs the procedure, numbers the rows, fills dsglso1 and opens a read-only
 * browse. In the browse, Ctrl+L shows the filter form again, Ctrl+R re-queries into the same
 * browse, and F7 previews the report with running totals. When the browse closes, the filter form
 * closes too, and its Closed handler writes the default accounts back to dmnkc.
 */
using System;
using System.Linq;
using System.Windows;
using Ex = JalroTra;
using System.Data.SqlClient;
using System.Data;
using SmErrorLib;
using LorlaNor;

namespace GLSNKBH
{
    /// <summary>
    /// All state lives in static fields, so the filter form, the browse key handlers and the query
    /// methods share one set of data per process.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Loaded in Run from dmnkc and written back by _Form_Closed; M_TK_NO also becomes the
        /// tks_no value in tableInfo.
        /// </summary>
        public static string M_TK_NO = "";
        public static string M_TK_CO = "";
        /// <summary>
        /// M_RFONTNAME must hold "name;size": CreateTableInfo splits it on ';' and reads parts 0
        /// and 1.
        /// </summary>
        public static string M_ma_nt0, M_RFONTNAME;
        /// <summary>
        /// Keeps the DateTime default unless the M_NGAY_MS system variable is present and
        /// non-blank.
        /// </summary>
        public static DateTime M_NGAY_MS = new DateTime();
        /// <summary>
        /// Row order here sets the numbering column1..columnN (and columnK_nt) used by the browse
        /// layout, tabletk_du and the F7 running totals.
        /// </summary>
        public static DataTable DtTk_du;

        /// <summary>
        /// Holds tableInfo at index 0, a copy of tableDetail at 1 and tabletk_du at 2; F7 reads
        /// indexes 0 and 2 by position.
        /// </summary>
        public static DataSet dsglso1 = new DataSet();
        private static SqlCommand cmd;
        private static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// CommandInfo0 is the menu's own row; CommandInfo is the row whose store_proc, browse
        /// layouts and rep_file are used.
        /// </summary>
        public static DataRow CommandInfo = null;
        public static DataRow CommandInfo0 = null;
        public static string M_IP_TIEN, M_IP_TIEN_NT;
        public static string Title = "";
        public static string TableList = "v_GLSNKBH";
        public static string TableTk_du = "dmtkdusnkbh";
        /// <summary>
        /// Prefix for the generated amount column names, giving column1, column2, ... and
        /// column1_nt, ...
        /// </summary>
        private static string columnname = "column";


        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static FrmFilter _Form;
        /// <summary>
        /// False until the browse dialog returns; while false, the Closing handler added on Ctrl+L
        /// hides the filter form instead of closing it.
        /// </summary>
        private static bool browseClosed;
        public override void Run()
        {
            Ex.StartupBase.Namespace = "GLSNKBH";

            // GetOption and GetSysVar results are converted directly, so each option must be
            // present.
            M_ma_nt0 = Ex.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)Ex.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            // The variable is read twice and the cast happens only when it is non-null and its
            // text is non-blank.
            if (Ex.StartupBase.SysObj.GetSysVar("M_NGAY_MS") != null && Ex.StartupBase.SysObj.GetSysVar("M_NGAY_MS").ToString().Trim() != "")
                M_NGAY_MS = (DateTime)Ex.StartupBase.SysObj.GetSysVar("M_NGAY_MS");
            M_IP_TIEN = Ex.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();    // default 2
            M_IP_TIEN_NT = Ex.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();    // default 2

            M_RFONTNAME = Ex.StartupBase.SysObj.GetOption("M_RFONTNAME").ToString();

            // Needs the dmnkc row for code "NKB"; GetTk_No_Co returns null when its query raises a
            // SqlException.
            DataRow drTk_No_Co = GetTk_No_Co();
            M_TK_NO = drTk_No_Co["tk_no"].ToString();
            M_TK_CO = drTk_No_Co["tk_co"].ToString();
            DtTk_du = GetTks_du();

            // Both fields point to the same row at first; the parameter lookup below may change
            // CommandInfo.
            CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(Ex.StartupBase.SysObj, Ex.StartupBase.Menu_Id);

            // A non-blank "parameter" names another command whose settings are used. Its four
            // caption fields are overwritten with the menu row's bar, bar2, title and title2, so
            // the window keeps the menu's caption. If the lookup finds nothing, the menu row is
            // used.
            string filter = CommandInfo0["parameter"].ToString().Trim();
            if (filter != "")
            {
                CommandInfo = SysFunc.GetCommandInfo(Ex.StartupBase.SysObj, filter);
                if (CommandInfo == null)
                    CommandInfo = CommandInfo0;
                else
                {
                    CommandInfo["bar"] = CommandInfo0["bar"];
                    CommandInfo["bar2"] = CommandInfo0["bar2"];
                    CommandInfo["title"] = CommandInfo0["title"];
                    CommandInfo["title2"] = CommandInfo0["title2"];
                }
            }
            // The Vietnamese caption comes from bar; any other language value uses bar2.
            Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (Ex.StartupBase.M_LAN != "V")
                Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

            if (CommandInfo != null)
            {
                // ShowDialog blocks until the filter form closes. Closed is hooked first, so the
                // default accounts are saved however the dialog ends.
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.Closed += _Form_Closed;

                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Writes the current static M_TK_NO and M_TK_CO back to dmnkc when the filter dialog
        /// closes.
        /// </summary>
        void _Form_Closed(object sender, System.EventArgs e)
        {
            UpdateTk_No_Co(M_TK_NO, M_TK_CO);
        }

        /// <summary>
        /// Builds a one-row header table. Every value is set as a column DefaultValue, so the
        /// single NewRow added at the end picks them all up. Example: M_RFONTNAME "Arial;10" gives
        /// FontNameReport "Arial" and FontSizeReport 10.
        /// </summary>
        public static DataTable CreateTableInfo(Object tu_ngay, Object den_ngay, Object ngay_ms)
        {
            DataTable tbtableInfo = new DataTable();
            tbtableInfo.TableName = "tableInfo";
            // Khai bao cac cot
            DataColumn newCol = new DataColumn("M_ma_nt0", typeof(string));
            newCol.DefaultValue = M_ma_nt0;
            tbtableInfo.Columns.Add(newCol);

            newCol = new DataColumn("M_IP_TIEN", typeof(string));
            newCol.DefaultValue = M_IP_TIEN;
            tbtableInfo.Columns.Add(newCol);

            newCol = new DataColumn("M_IP_TIEN_NT", typeof(string));
            newCol.DefaultValue = M_IP_TIEN_NT;
            tbtableInfo.Columns.Add(newCol);

            newCol = new DataColumn("FontNameReport", typeof(string));
            newCol.DefaultValue = M_RFONTNAME.Trim().Split(';')[0].ToString();
            tbtableInfo.Columns.Add(newCol);

            newCol = new DataColumn("FontSizeReport", typeof(int));
            // Convert.ToInt16 throws if the second ';' part is not a whole number.
            newCol.DefaultValue = Convert.ToInt16(M_RFONTNAME.Trim().Split(';')[1]);
            tbtableInfo.Columns.Add(newCol);

            newCol = new DataColumn("ngay_ct1", typeof(DateTime));
            newCol.DefaultValue = tu_ngay;
            tbtableInfo.Columns.Add(newCol);

            newCol = new DataColumn("ngay_ct2", typeof(DateTime));
            newCol.DefaultValue = den_ngay;
            tbtableInfo.Columns.Add(newCol);

            newCol = new DataColumn("tks_no", typeof(string));
            newCol.DefaultValue = M_TK_NO;
            tbtableInfo.Columns.Add(newCol);

            newCol = new DataColumn("ngay_ms", typeof(DateTime));
            newCol.DefaultValue = ngay_ms;
            tbtableInfo.Columns.Add(newCol);

            // DateOpened stays DBNull when ngay_ms is null or DBNull; otherwise ngay_ms must be a
            // boxed DateTime and is formatted dd-MM-yyyy.
            newCol = new DataColumn("DateOpened", typeof(string));
            if (ngay_ms != null && ngay_ms != DBNull.Value)
                newCol.DefaultValue = ((DateTime)ngay_ms).ToString("dd-MM-yyyy");

            tbtableInfo.Columns.Add(newCol);

            DataRow row = tbtableInfo.NewRow();
            tbtableInfo.Rows.Add(row);

            return tbtableInfo;
        }

        /// <summary>
        /// One caption row per contra account, in DtTk_du order. The foreign-currency captions add
        /// " N.TỆ" after the Vietnamese name and put "FC " before the English one, so "Cash"
        /// becomes "FC Cash".
        /// </summary>
        public static DataTable CreateTableTk_du()
        {
            DataTable dt = new DataTable();
            dt.TableName = "tabletk_du";
            DataColumn newCol;
            newCol = new DataColumn("ten_in", typeof(string));
            dt.Columns.Add(newCol);
            newCol = new DataColumn("ten_in_nt", typeof(string));
            dt.Columns.Add(newCol);
            newCol = new DataColumn("ten_in2", typeof(string));
            dt.Columns.Add(newCol);
            newCol = new DataColumn("ten_in2_nt", typeof(string));
            dt.Columns.Add(newCol);

            DataRow row = null;
            for (int i = 0; i < DtTk_du.Rows.Count; i++)
            {
                row = dt.NewRow();
                row["ten_in"] = DtTk_du.Rows[i]["ten_in"].ToString();
                row["ten_in_nt"] = DtTk_du.Rows[i]["ten_in"].ToString() + " N.TỆ";
                row["ten_in2"] = DtTk_du.Rows[i]["ten_in2"].ToString();
                row["ten_in2_nt"] = "FC " + DtTk_du.Rows[i]["ten_in2"].ToString();
                dt.Rows.Add(row);
            }

            return dt;
        }

        private static DataTable RefixTable;
        /// <summary>
        /// Rows with a customer code get dien_giai replaced by the customer name in the current
        /// language. A DBNull ma_kh prints as "", so the row keeps its own text.
        /// </summary>
        private static void UpdateDienGiai()
        {
            foreach (DataRow r in RefixTable.Rows)
            {
                if (!string.IsNullOrEmpty(r["ma_kh"].ToString()))
                {
                    r["dien_giai"] = Ex.StartupBase.M_LAN.Equals("V") ? r["ten_kh"] : r["ten_kh2"];
                }
            }
        }

        /// <summary>
        /// Runs the report for the first time and opens the browse. The call blocks until the
        /// browse closes, then closes the filter form. The query steps are repeated in QueryData's
        /// reload path, so the two must be changed together.
        /// </summary>
        public static void CallReport(Object tu_ngay, Object den_ngay, string condition, string condition2, string madvcs, int mau_bc, Object ngay_ms)
        {
            string store = CommandInfo["store_proc"].ToString();
            string showTable = GetTableShow(mau_bc);

            // A null-like date (DBNull prints as "") is sent as an empty string; any other value
            // must be a DateTime and becomes an 8-character yyyyMMdd string.
            string p2 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string p3 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;
            // T-SQL EXEC with a variable runs the procedure whose name the variable holds, so the
            // procedure name and all arguments travel as parameters.
            cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @condition, @condition2, @ma_dvcs");
            cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = p2;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = p3;
            cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
            cmd.Parameters.Add("@condition2", SqlDbType.VarChar).Value = condition2;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcs.Trim();
            RefixTable = Ex.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

            RefixTable.TableName = "tableDetail";
            UpdateDienGiai();

            // Numbers only the rows that have a date, in DefaultView order. Rows with ngay, null,
            // ngay get stt1 values 1, blank, 2. Writing through the DataRowView changes the
            // underlying RefixTable row.
            int stt = 1;
            foreach (DataRowView row in RefixTable.DefaultView)
            {
                if (row["ngay"] != DBNull.Value)
                    row["stt1"] = stt++;
            }

            // Tables are added to dsglso1 as it stands, so this path expects it to be empty; the
            // reload path in QueryData replaces it with a new DataSet.
            dsglso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, ngay_ms).Copy());
            dsglso1.Tables.Add(RefixTable.Copy());
            dsglso1.Tables.Add(CreateTableTk_du().Copy());

            // The grid is bound to the live RefixTable view, not to the copy in dsglso1. F7 and
            // the reload path work from RefixTable.
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(Ex.StartupBase.SysObj, RefixTable.DefaultView, showTable);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            // Grid cells are read-only, the group-by area is hidden and clicking a column header
            // does nothing.
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.oBrowse.GroupByAreaLocation = Infragistics.Windows.DataPresenter.GroupByAreaLocation.None;
            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.Nothing;

            if (Ex.StartupBase.M_LAN == "V")
            {
                // Puts the "Tổng cộng:" or "Total:" label in the so_ct and ngay_lct summary cells.
                oBrowse.AddValueSummary(new string[] { "so_ct", "ngay_lct" }, new string[] { "Tổng cộng:", "Tổng cộng:" });
            }
            else
            {
                oBrowse.AddValueSummary(new string[] { "so_ct", "ngay_lct" }, new string[] { "Total:", "Total:" });
            }

            oBrowse.frmBrw.Title = Title;
            oBrowse.SetRowColorByTag("tag", "0");
            oBrowse.frmBrw.LanguageID = "GLSNKBHBrowse";
            // After the modal browse returns, browseClosed is set first so the Closing handler
            // lets _Form.Close() go through. That close raises Closed, which saves the default
            // accounts.
            oBrowse.ShowDialog();
            browseClosed = true;
            _Form.Close();
        }

        /// <summary>
        /// With isFirstLoad true the work goes to CallReport. Otherwise the query is run again and
        /// the existing browse is rebound. Any exception on either path goes to
        /// ErrorLog.CatchMessage and is not rethrown.
        /// </summary>
        public static void QueryData(bool isFirstLoad, Object tu_ngay, Object den_ngay, string condition, string condition2, string madvcs, int mau_bc, Object ngay_ms)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallReport(tu_ngay, den_ngay, condition, condition2, madvcs, mau_bc, ngay_ms);
                }
                else
                {
                    string store = CommandInfo["store_proc"].ToString();
                    string showTable = GetTableShow(mau_bc);

                    string p2 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
                    string p3 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
                    KindStyleReport = mau_bc;
                    cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @condition, @condition2, @ma_dvcs");
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = p2;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = p3;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@condition2", SqlDbType.VarChar).Value = condition2;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcs.Trim();
                    RefixTable = Ex.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                    RefixTable.TableName = "tableDetail";
                    UpdateDienGiai();

                    int stt = 1;
                    foreach (DataRowView row in RefixTable.DefaultView)
                    {
                        if (row["ngay"] != DBNull.Value)
                            row["stt1"] = stt++;
                    }

                    // A new DataSet is used so the three tables can be added again without
                    // clashing with the names already in the old one.
                    dsglso1 = new DataSet();
                    dsglso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, ngay_ms).Copy());
                    dsglso1.Tables.Add(RefixTable.Copy());
                    dsglso1.Tables.Add(CreateTableTk_du().Copy());

                    oBrowse.frmBrw.oBrowse.DataSource = RefixTable.DefaultView;
                    // The first field layout's summary definitions are cleared before summaries
                    // are rebuilt, and the total labels are added again as in CallReport.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                    if (Ex.StartupBase.M_LAN == "V")
                    {
                        oBrowse.AddValueSummary(new string[] { "so_ct", "ngay_lct" }, new string[] { "Tổng cộng:", "Tổng cộng:" });
                    }
                    else
                    {
                        oBrowse.AddValueSummary(new string[] { "so_ct", "ngay_lct" }, new string[] { "Total:", "Total:" });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Shows the hidden filter form again and marks it as not the first load.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Background priority delays the focus call until the dispatcher has handled the
            // visibility change and higher-priority work.
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txtngay_ct1.Focus();

            }), System.Windows.Threading.DispatcherPriority.Background);

            // While the browse is open, closing is cancelled and the form is hidden so the same
            // instance can be shown again with its last filter values.
            _Form.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Re-runs the query with the filter form's current values, whether or not it is shown; the
        /// browse stays open.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.condition, _Form.condition2, _Form.txtMaDVCS.Text, _Form.mau_bc, _Form.txtngay_ms.Value);
        }

        /// <summary>
        /// Builds the print dataset from tableInfo, the live detail rows and the account captions.
        /// It then fills running totals and previews the report with the file named in rep_file.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager obj = new SmReport.ReportManager(Ex.StartupBase.SysObj, CommandInfo["rep_file"].ToString());

            DataSet dsReport = new DataSet();
            dsReport.Tables.Add(dsglso1.Tables[0].Copy());
            dsReport.Tables.Add(RefixTable.Copy());
            dsReport.Tables.Add(dsglso1.Tables[2].Copy());

            // The grid and the dataset are passed to DSCopyWithFilter for tableDetail; ResetFilter
            // is called on the same table after the preview.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tableDetail");

            // A blank row is added at the end so the running-total loop writes the grand totals
            // into it.
            DataRow newrow1 = dsReport.Tables["tableDetail"].NewRow();
            dsReport.Tables["tableDetail"].Rows.InsertAt(newrow1, dsReport.Tables["tableDetail"].Rows.Count);
            decimal sum_so_tien = new decimal(0);
            decimal sum_so_tien_nt = new decimal(0);
            decimal sum_so_tien1 = new decimal(0);
            decimal sum_so_tien_nt1 = new decimal(0);
            decimal sum_so_tien2 = new decimal(0);
            decimal sum_so_tien_nt2 = new decimal(0);
            decimal sum_so_tien_ghi = new decimal(0);
            decimal sum_so_tien_ghi_nt = new decimal(0);

            // Each row i gets its previous row's running total plus the previous row's amount, so
            // a row's i_ value covers all rows before it. Example: tien 100 and 50 on rows 0 and
            // 1, with i_tien 0 on row 0, give i_tien 100 on row 1 and 150 on the blank row. Row
            // 0's i_ columns must already hold decimals, because they are cast.
            for (int i = 1; i < dsReport.Tables["tableDetail"].Rows.Count; i++)
            {
                // After a tag "0" row, the amount added is zero. Otherwise the previous row's
                // ghi_no_co values are used when non-empty; when empty, the value carried from an
                // earlier row is kept.
                if (dsReport.Tables["tableDetail"].Rows[i - 1]["tag"].ToString().Trim() == "0")
                {
                    sum_so_tien1 = new decimal(0);
                    sum_so_tien_nt1 = new decimal(0);
                }
                else
                {
                    if (!string.IsNullOrEmpty(dsReport.Tables["tableDetail"].Rows[i - 1]["ghi_no_co"].ToString()))
                        sum_so_tien1 = (decimal)dsReport.Tables["tableDetail"].Rows[i - 1]["ghi_no_co"];
                    if (!string.IsNullOrEmpty(dsReport.Tables["tableDetail"].Rows[i - 1]["ghi_no_co_nt"].ToString()))
                        sum_so_tien_nt1 = (decimal)dsReport.Tables["tableDetail"].Rows[i - 1]["ghi_no_co_nt"];
                }
                dsReport.Tables["tableDetail"].Rows[i]["i_ghi_no_co"] = sum_so_tien_ghi + sum_so_tien1;
                dsReport.Tables["tableDetail"].Rows[i]["i_ghi_no_co_nt"] = sum_so_tien_ghi_nt + sum_so_tien_nt1;
                sum_so_tien_ghi += sum_so_tien1;
                sum_so_tien_ghi_nt += sum_so_tien_nt1;

                dsReport.Tables["tableDetail"].Rows[i]["i_tien"] = (decimal)dsReport.Tables["tableDetail"].Rows[i - 1]["i_tien"] +
                        (dsReport.Tables["tableDetail"].Rows[i - 1]["tien"].ToString().Equals("") ? new decimal(0) :
                        (decimal)dsReport.Tables["tableDetail"].Rows[i - 1]["tien"]);
                dsReport.Tables["tableDetail"].Rows[i]["i_tien_nt"] = (decimal)dsReport.Tables["tableDetail"].Rows[i - 1]["i_tien_nt"] +
                        (dsReport.Tables["tableDetail"].Rows[i - 1]["tien_nt"].ToString().Equals("") ? new decimal(0) :
                        (decimal)dsReport.Tables["tableDetail"].Rows[i - 1]["tien_nt"]);

                // Walks column1..columnN and their _nt pairs, one per contra account. The
                // procedure's result must have each pair and its i_ column as decimals.
                for (int j = 1; j <= DtTk_du.Rows.Count; j++)
                {
                    string colname = "column" + j.ToString();
                    string colname_nt = "column" + j.ToString() + "_nt";
                    dsReport.Tables["tableDetail"].Rows[i]["i_" + colname] = (decimal)dsReport.Tables["tableDetail"].Rows[i - 1]["i_" + colname] +
                            (dsReport.Tables["tableDetail"].Rows[i - 1][colname].ToString().Equals("") ? new decimal(0) :
                            (decimal)dsReport.Tables["tableDetail"].Rows[i - 1][colname]);
                    dsReport.Tables["tableDetail"].Rows[i]["i_" + colname_nt] = (decimal)dsReport.Tables["tableDetail"].Rows[i - 1]["i_" + colname_nt] +
                            (dsReport.Tables["tableDetail"].Rows[i - 1][colname_nt].ToString().Equals("") ? new decimal(0) :
                            (decimal)dsReport.Tables["tableDetail"].Rows[i - 1][colname_nt]);
                }
            }

            obj.Preview(dsReport);
            LorlaNor.SysFunc.ResetFilter(ref dsReport, "tableDetail");
        }

        #region Private method
        /// <summary>
        /// Lay hinh thuc bao cao co the xem
        /// </summary>
        /// <param name="mau_bc"></param>
        /// <returns></returns>
        private static string GetTableShow(int mau_bc)
        {
            // Vietnamese uses the Vbrowse1/Vbrowse2 templates; any other language uses
            // Ebrowse1/Ebrowse2. mau_bc 0 inserts the local-currency column list and 1 the _nt
            // list; any other value returns an empty string. The "{0}:0" token becomes "{0}"
            // before string.Format, so any other braces in a template are read as format items.
            string showTable = string.Empty;
            switch (Ex.StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            showTable = CommandInfo["Vbrowse1"].ToString();
                            showTable = showTable.Replace("{0}:0", "{0}");
                            showTable = string.Format(showTable, GetStringBrowseTks_du().Rows[0]["vbrowse1"].ToString());
                            break;
                        case 1:
                            showTable = CommandInfo["Vbrowse2"].ToString();
                            showTable = showTable.Replace("{0}:0", "{0}");
                            showTable = string.Format(showTable, GetStringBrowseTks_du().Rows[0]["vbrowse2"].ToString());
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            showTable = CommandInfo["Ebrowse1"].ToString();
                            showTable = showTable.Replace("{0}:0", "{0}");
                            showTable = string.Format(showTable, GetStringBrowseTks_du().Rows[0]["vbrowse1"].ToString());
                            break;
                        case 1:
                            showTable = CommandInfo["Ebrowse2"].ToString();
                            showTable = showTable.Replace("{0}:0", "{0}");
                            showTable = string.Format(showTable, GetStringBrowseTks_du().Rows[0]["vbrowse2"].ToString());
                            break;
                    }
                    break;
            }

            return showTable;
        }

        /// <summary>
        /// Returns 0 for null and for text that decimal.TryParse cannot read with the current
        /// culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal decValue = new decimal(0);

            if (value != null)
                decimal.TryParse(value.ToString(), out decValue);

            return decValue;
        }

        /// <summary>
        /// Thiet lap tai khoan no&amp;có mặc định
        /// </summary>
        /// <param name="Tks_no"></param>
        /// <param name="Tks_co"></param>
        private static void UpdateTk_No_Co(string Tks_no, string Tks_co)
        {
            // Only SqlException is caught and logged; other exceptions reach the caller.
            try
            {
                // Updates the same dmnkc row (code "NKB") that GetTk_No_Co reads in Run.
                SqlCommand cmd = new SqlCommand("update dmnkc set tk_no=@tk_no, tk_co=@tk_co where ma_nkc=@ma_nkc");
                cmd.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = Tks_no;
                cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = Tks_co;
                cmd.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKB";
                Ex.StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Lay tai khoan no&amp;có mặc định
        /// </summary>
        /// <returns></returns>
        private static DataRow GetTk_No_Co()
        {
            // Returns the first matching row, or null after a logged SqlException. An empty result
            // throws IndexOutOfRangeException, which is not caught here.
            DataRow dr = null;
            try
            {
                SqlCommand cmd = new SqlCommand("select tk_no, tk_co from dmnkc where ma_nkc=@ma_nkc");
                cmd.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKB";

                dr = Ex.StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Rows[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return dr;
        }

        private static DataTable GetTks_du()
        {
            DataTable dt = null;
            try
            {
                // The table name comes from the static TableTk_du field. With no ORDER BY, the row
                // order, and so the column numbering, is the order SQL Server returns.
                SqlCommand cmd = new SqlCommand("select * from " + TableTk_du);

                dt = Ex.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return dt;
        }

        /// <summary>
        /// Lay chuoi cac tk_du duoc noi boi dau ", "
        /// </summary>
        /// <returns></returns>
        private static string GetStringTks_du()
        {
            // Returns "" when there are no accounts; each code is trimmed. Codes A and B give "A,
            // B".
            string tks_du = "";
            if (DtTk_du.Rows.Count > 0)
            {
                tks_du += DtTk_du.Rows[0]["tk_du"].ToString().Trim();
                for (int i = 1; i < DtTk_du.Rows.Count; i++)
                {
                    tks_du += ", " + DtTk_du.Rows[i]["tk_du"].ToString().Trim();
                }
            }
            return tks_du;
        }

        /// <summary>
        /// Returns a one-row table whose vbrowse1 and vbrowse2 values hold the browse column lists
        /// for the contra accounts. Both are empty strings when there are no accounts.
        /// </summary>
        private static DataTable GetStringBrowseTks_du()
        {
            DataTable dt = new DataTable();
            DataColumn newCol = new DataColumn("vbrowse1");
            DataColumn newCol1 = new DataColumn("vbrowse2");

            string vbrowse1 = "", vbrowse2 = "";
            // Each entry is built as name, then this suffix, then the caption, with ';' between
            // entries. For Vietnamese captions A and B, vbrowse1 is
            // "column1:N0:130:h=A;column2:N0:130:h=B". vbrowse2 is "column1_nt:N1:130:h=A
            // n.tệ;column2_nt:N1:130:h=B n.tệ".
            string strvbrowse11 = ":N0:130:h=", strvbrowse21 = ":N1:130:h=";

            if (DtTk_du.Rows.Count > 0)
            {
                vbrowse1 += columnname + "1";
                vbrowse1 += strvbrowse11;
                vbrowse1 += DtTk_du.Rows[0][Ex.StartupBase.M_LAN.Equals("V") ? "ten_in" : "ten_in2"].ToString().Trim();

                vbrowse2 += columnname + "1_nt";
                vbrowse2 += strvbrowse21;
                // Foreign-currency captions add " n.tệ" in Vietnamese and "FC " in front of the
                // English name.
                vbrowse2 += Ex.StartupBase.M_LAN.Equals("V") ? DtTk_du.Rows[0]["ten_in"].ToString().Trim() + " n.tệ" :
                    "FC " + DtTk_du.Rows[0]["ten_in2"].ToString().Trim();

                for (int i = 1; i < DtTk_du.Rows.Count; i++)
                {
                    vbrowse1 += ";" + columnname + (i + 1).ToString();
                    vbrowse1 += strvbrowse11;
                    vbrowse1 += DtTk_du.Rows[i][Ex.StartupBase.M_LAN.Equals("V") ? "ten_in" : "ten_in2"].ToString().Trim();

                    vbrowse2 += ";" + columnname + (i + 1).ToString() + "_nt";
                    vbrowse2 += strvbrowse21;
                    vbrowse2 += Ex.StartupBase.M_LAN.Equals("V") ? DtTk_du.Rows[i]["ten_in"].ToString().Trim() + " n.tệ" :
                        "FC " + DtTk_du.Rows[i]["ten_in2"].ToString().Trim();
                }
            }

            newCol.DefaultValue = vbrowse1;
            newCol1.DefaultValue = vbrowse2;
            dt.Columns.Add(newCol);
            dt.Columns.Add(newCol1);

            var newrow = dt.NewRow();
            dt.Rows.Add(newrow);

            return dt;
        }

        /// <summary>
        /// Dinh dang bang su dung cho bao cao: bien hien thi dong phat sinh thanh dong tong hop
        /// </summary>
        /// <param name="tbSource"></param>
        /// <returns></returns>
        private static DataTable RefixDetailTable(DataTable tbSource)
        {
            // Reduces each tag "0" header and the tag "1" rows right after it to the header plus
            // one summary row, or drops the group when its column totals sum to zero. Example:
            // tags 0,1,1,0,1 with non-zero totals give header, summary, header, summary. The loop
            // stops one row before the end, so a final lone row is not examined, and tag "1" rows
            // with no header before them are skipped.
            DataTable tbetmp = tbSource.Clone();
            int count = tbSource.Rows.Count;
            int countTkDu = DtTk_du.Rows.Count;
            int newRowIndex = 0;
            for (int i = 0; i < count - 1; i++)
            {
                DataRow currentRow = tbSource.Rows[i];
                DataRow NextRow = tbSource.Rows[i + 1];
                DataTable subTbTmp = tbSource.Clone();
                DataTable subTbFilter = tbSource.Clone();
                if (currentRow["tag"].ToString().Trim().Equals("0"))
                {
                    tbetmp.Rows.Add(currentRow.ItemArray);
                    newRowIndex++;

                    // Consumes the following tag "1" rows by advancing i. The break stops at the
                    // last row so NextRow never reads past the table.
                    while (NextRow != null && NextRow["tag"].ToString().Trim().Equals("1"))
                    {
                        subTbTmp.Rows.Add(NextRow.ItemArray);
                        if (!string.IsNullOrEmpty(NextRow["tien"].ToString()))
                        {
                            subTbFilter.Rows.Add(NextRow.ItemArray);
                        }
                        i++;
                        if (i + 1 > count - 1)
                        {
                            break;
                        }
                        NextRow = tbSource.Rows[i + 1];
                    }

                    decimal[] totalKU = new decimal[countTkDu];
                    decimal[] totalKUNT = new decimal[countTkDu];
                    decimal[] totalGhi = new decimal[countTkDu];
                    decimal[] totalGhiNT = new decimal[countTkDu];
                    for (int j = 0; j < countTkDu; j++)
                    {
                        // Compute returns DBNull for an empty group, which is counted as 0. An
                        // empty group therefore sums to zero and its header is removed.
                        object tmp = subTbTmp.Compute("Sum (column" + (j + 1) + ")", "1=1");
                        totalKU[j] = tmp == DBNull.Value ? 0 : decimal.Parse(tmp.ToString());

                        object tmpNT = subTbTmp.Compute("Sum (column" + (j + 1) + "_nt)", "1=1");
                        totalKUNT[j] = tmpNT == DBNull.Value ? 0 : decimal.Parse(tmpNT.ToString());

                        // ghi_no_co totals do not depend on j, so every slot of totalGhi gets the
                        // same sum.
                        object grtmp = subTbTmp.Compute("Sum (ghi_no_co)", "1=1");
                        totalGhi[j] = grtmp == DBNull.Value ? 0 : decimal.Parse(grtmp.ToString());

                        object grtmpNT = subTbTmp.Compute("Sum (ghi_no_co_nt)", "1=1");
                        totalGhiNT[j] = grtmpNT == DBNull.Value ? 0 : decimal.Parse(grtmpNT.ToString());
                    }

                    // Neu so tien deu bang 0 thi khong hien thi CT trên báo cáo tổng hợp.
                    if (totalKU.Sum() != 0)
                    {
                        // The summary row starts as a copy of the group's first tag "1" row. Its
                        // tien, tien_nt and tk_du are cleared, and the per-account totals are
                        // written into it.
                        tbetmp.Rows.Add(subTbTmp.Rows[0].ItemArray);
                        tbetmp.Rows[newRowIndex]["tien"] = DBNull.Value;
                        tbetmp.Rows[newRowIndex]["tien_nt"] = DBNull.Value;
                        tbetmp.Rows[newRowIndex]["tk_du"] = DBNull.Value;
                        for (int j = 0; j < countTkDu; j++)
                        {
                            tbetmp.Rows[newRowIndex]["column" + (j + 1)] = totalKU[j];
                            tbetmp.Rows[newRowIndex]["column" + (j + 1) + "_nt"] = totalKUNT[j];
                            tbetmp.Rows[newRowIndex]["ghi_no_co"] = totalGhi[j];
                            tbetmp.Rows[newRowIndex]["ghi_no_co_nt"] = totalGhiNT[j];
                        }
                        newRowIndex++;
                    }
                    else
                    {
                        // Removes the header added at the start of this group; newRowIndex - 1 is
                        // its position.
                        tbetmp.Rows.RemoveAt(newRowIndex - 1);
                        newRowIndex--;
                    }
                }
            }
            return tbetmp;
        }
        #endregion

        /// <summary>
        /// Queries dmtkdusnkbh again rather than using the loaded DtTk_du. It returns the trimmed
        /// tk_du codes joined by ", ", or "" when the table is empty.
        /// </summary>
        public static string GetTk_du()
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmtkdusnkbh");
            DataSet ds = Ex.StartupBase.SysObj.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0)
                return "";

            string TksDu = string.Join(", ",
                    ds.Tables[0].Rows.Cast<DataRow>()
                   .Select(x => x["tk_du"].ToString().Trim())
                   .ToArray());

            return TksDu;
        }
    }
}

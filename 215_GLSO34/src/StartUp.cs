/*
 * Drives a report screen built on shared static state. Run reads system options and the default
 * accounts, then shows the FrmFilter dialog titled from the menu's command info. QueryData is the
 * query entry point: on a first load it calls CallReport, which runs the configured stored
 * procedure, fills dsglso1 and opens a FormBrowse grid with totals; later loads reuse that command
 * and grid. Grid keys act on the same state: Ctrl+R re-queries with the filter form's current
 * values, Ctrl+L shows the form again, F11 narrows rows through a code dialog, and F7 previews a
 * printed report. CallReport must therefore run before any refresh or key handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SysLib;
using SmDefine;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SmErrorLib;
using SmReport;
using JalroTra;
using SmErrorLib;
using Infragistics.Windows.Editors;
using Infragistics;
using System.Windows.Media.Animation;

namespace GLSO34
{
    class StartUp : StartupBase
    {
        #region Variables
        public static string sqlTableView = "v_GLSO34";
        public static string SqlTableObjectName = "ten_kh";
        public static DataTable dt = new DataTable();
        public static ActionTask currActionTask = ActionTask.None; // form hiện hành, đúc đừng delete
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;
        public static string ma_tk = "";
        public static DateTime ngayKy1;

        /// <summary>
        /// This is the row returned for Menu_Id. It supplies store_proc, rep_file and the browse
        /// layout columns read later. When it is null, Run opens no dialog.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Holds an unfiltered copy of the last query's detail rows. F11 filters from this copy, so
        /// successive filters do not compound.
        /// </summary>
        private static DataTable tbDetailOriginal;
        public static DateTime M_ngay_ct1, M_ngay_ct2, M_ngay_ct0;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;
        public static string preFilter = "1=1 ";
        /// <summary>
        /// These hold the code lists last entered in the F11 dialog.
        /// </summary>
        public static string ma_cts="", ma_nts="";
        public static string M_TK_NO = "", M_TK_CO = "";

        private static FrmFilter _Form;
        private static FormBrowse oBrowse;
        /// <summary>
        /// CallReport creates this command; the refresh path in QueryData only resets its parameter
        /// values.
        /// </summary>
        private static SqlCommand cmd;
        public static string TableList = "v_GLSO34";
        public static string Title = "";
        /// <summary>
        /// This data set is handed to the report preview. It holds tables named tableInfo,
        /// tablePs_tk and tableDetail.
        /// </summary>
        public static DataSet dsglso1 = new DataSet();
        private static int KindStyleReport = -1;
        #endregion

        #region StartUp
        public override void Run()
        {
            StartupBase.Namespace = "GLSO34";
            // These options are later used as the number format strings for the totals and are
            // copied into tableInfo.
            M_ma_nt0 = (SysObj.GetOption("M_MA_NT0")).ToString();
            M_ngay_ct0 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));
            M_IP_TIEN = (SysObj.GetOption("M_IP_TIEN")).ToString();
            M_IP_TIEN_NT = (SysObj.GetOption("M_IP_TIEN_NT")).ToString();

            // When no NKM row exists, GetTk_No_Co returns a blank new row, so both values become
            // empty strings.
            DataRow tk_macdinh = GetTk_No_Co();
            M_TK_NO = tk_macdinh["tk_no"].ToString();
            M_TK_CO = tk_macdinh["tk_co"].ToString();

            SqlCommand myCommand = new SqlCommand("select * from dmstt");
            // Reads the first row of dmstt and parses ngay_ky1 through its string form, using the
            // current culture.
            ngayKy1 = DateTime.Parse(SysObj.ExcuteReader(myCommand).Tables[0].Rows[0]["ngay_ky1"].ToString());

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);


            if (CommandInfo != null)
            {
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // Any language other than V uses the title2 column.
                if (M_LAN != "V")
                    Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Run waits here until the filter dialog is closed.
                _Form.ShowDialog();
            }
            // Outside the ZalnoVel host, the application ends when the filter dialog returns.
            // Inside the host it is left running.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs the report query for the first load and opens the browse grid, wiring the key
        /// handlers that use the shared static fields.
        /// </summary>
        public static void CallReport(object tu_ngay, object den_ngay, string condition, string condition2, int mau_bc)
        {
            string storeName = CommandInfo["store_proc"].ToString();
            string indexNameAndText = GetTableShow(mau_bc);
            // Only the text before the first '|' is used as the grid layout; for example "a|b"
            // gives "a".
            string tableShow = indexNameAndText.Split('|')[0];
            // An empty date value becomes an empty string; otherwise the value must be a DateTime
            // and becomes eight-digit yyyyMMdd text.
            string sngay_ct1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string sngay_ct2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;
            // EXEC with a variable runs the procedure whose name @store holds, so the name is sent
            // as a parameter rather than joined into the SQL text.
            cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @condition, @condition2, @amount_debit");
            cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = storeName;
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sngay_ct1;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = sngay_ct2;
            cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
            cmd.Parameters.Add("@condition2", SqlDbType.VarChar).Value = condition2;
            cmd.Parameters.Add("@amount_debit", SqlDbType.VarChar).Value = "ps_no";
            // The procedure is expected to return two result sets: detail rows first, then a
            // totals row.
            DataSet ds = SysObj.ExcuteReader(cmd);
            DataTable tb = ds.Tables[0];
            DataTable tbPs_tk = ds.Tables[1];
            tb.TableName = "tableDetail";
            tbPs_tk.TableName = "tablePs_tk";
            // The preview looks up these tables by name, so the order they are added in does not
            // matter.
            dsglso1.Tables.Add(StartUp.CreateTableInfo(tu_ngay, den_ngay).Copy());
            dsglso1.Tables.Add(tbPs_tk.Copy());
            dsglso1.Tables.Add(tb.Copy());
            // This copy keeps the untouched rows for F11, since the grid's own table is cleared
            // and refilled there.
            tbDetailOriginal = tb.Copy();
            oBrowse = new FormBrowse(SysObj, tb.DefaultView, tableShow);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            // Ctrl+L reuses the Ctrl+R delegate type.
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.oBrowse.GroupByAreaLocation = Infragistics.Windows.DataPresenter.GroupByAreaLocation.AboveDataArea;
            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.Nothing;
            oBrowse.frmBrw.Title = Title;
            oBrowse.SetRowColorByTag("tag", "0");

            string s_tong_dorsarel = "Tổng cộng:";
            if (M_LAN != "V") s_tong_dorsarel = "Total:";
            decimal tien, tien_nt;
            // Totals come from the first row of the second result set, not from summing the grid.
            // Layout 0 shows only tien, any other layout also shows tien_nt, and with no totals
            // row only the label appears.
            if (tbPs_tk.Rows.Count > 0)
            {
                tien = DecimalTryParse(tbPs_tk.Rows[0]["tien"]);
                tien_nt = DecimalTryParse(tbPs_tk.Rows[0]["tien_nt"]);
                if (mau_bc == 0)
                    oBrowse.AddValueSummary(new string[] { "so_ct","tien"}, new string[] { s_tong_dorsarel, tien.ToString(M_IP_TIEN)});
                else
                    oBrowse.AddValueSummary(new string[] { "so_ct", "tien", "tien_nt" }, new string[] { s_tong_dorsarel, tien.ToString(M_IP_TIEN), tien_nt.ToString(M_IP_TIEN_NT) });
            }
            else
                oBrowse.AddValueSummary(new string[] { "so_ct" }, new string[] { s_tong_dorsarel });
            oBrowse.frmBrw.LanguageID = "GLSO34Browse";
            oBrowse.ShowDialog();
            // After the grid closes, the filter form is closed as well.
            _Form.Close();
        }

        /// <summary>
        /// Re-filters the grid by the codes entered in the GLSO34F10 dialog. A row passes when its
        /// code occurs anywhere in the entered text, and an empty field disables that test. For
        /// example, with ma_cts "PC1,PT1", a row whose ma_ct is "PC1" passes and so does one with
        /// "PC".
        /// </summary>
        static void oBrowse_F11(object sender, EventArgs e)
        {
            GLSO34F10 a = new GLSO34F10(null);
            if (a.ShowDialog())
            {
                ma_cts = a.txtMa_ct.Text.Trim();
                ma_nts = a.txtMa_nt.Text.Trim();

                DataView dataSource = oBrowse.DataGrid.DataSource as DataView;

                var query = from x in tbDetailOriginal.Rows.Cast<DataRow>()
                            where (ma_cts == "" || ma_cts.Contains(x["ma_ct"].ToString()))
                              && (ma_nts == "" || ma_nts.Contains(x["ma_nt"].ToString()))
                            select x; //x là đối tượng đang xét, select đưa ra giá trị

                // The table bound to the grid is cleared and refilled in place, so the grid keeps
                // its DataView. The count check matters because CopyToDataTable throws on an empty
                // sequence.
                dataSource.Table.Clear();
                if (query.Count() > 0)
                    dataSource.Table.Merge(query.CopyToDataTable());
            }
        }

        /// <summary>
        /// On a first load, delegates to CallReport. Otherwise it reruns the stored command with
        /// new parameters, rebuilds dsglso1, rebinds the grid and rewrites the totals. Any
        /// exception is logged rather than rethrown.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object tu_ngay, object den_ngay, string condition, string condition2, int mau_bc)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallReport(tu_ngay, den_ngay, condition, condition2, mau_bc);
                }
                else
                {
                    string storeName = CommandInfo["store_proc"].ToString();
                    string indexNameAndText = GetTableShow(mau_bc);
                    string tableShow = indexNameAndText.Split('|')[0];
                    string sngay_ct1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
                    string sngay_ct2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
                    KindStyleReport = mau_bc;
                    cmd.Parameters["@store"].Value = storeName;
                    cmd.Parameters["@ngay_ct1"].Value = sngay_ct1;
                    cmd.Parameters["@ngay_ct2"].Value = sngay_ct2;
                    cmd.Parameters["@condition"].Value = condition;
                    cmd.Parameters["@condition2"].Value = condition2;
                    cmd.Parameters["@amount_debit"].Value = "ps_no";
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    DataTable tb = ds.Tables[0];
                    DataTable tbPs_tk = ds.Tables[1];
                    tb.TableName = "tableDetail";
                    tbPs_tk.TableName = "tablePs_tk";
                    // A fresh data set is created here, so repeated refreshes never add a second
                    // table with the same name.
                    dsglso1 = new DataSet();
                    dsglso1.Tables.Add(tbPs_tk.Copy());
                    dsglso1.Tables.Add(tb.Copy());
                    dsglso1.Tables.Add(StartUp.CreateTableInfo(tu_ngay, den_ngay).Copy());
                    tbDetailOriginal = tb.Copy();

                    oBrowse.frmBrw.oBrowse.DataSource = tb.DefaultView;
                    // Old summary definitions are cleared before the new totals are added, so
                    // previous figures do not remain.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    string s_tong_dorsarel = "Tổng cộng:";
                    if (M_LAN != "V") s_tong_dorsarel = "Total:";
                    decimal tien, tien_nt;
                    if (tbPs_tk.Rows.Count > 0)
                    {
                        tien = DecimalTryParse(tbPs_tk.Rows[0]["tien"]);
                        tien_nt = DecimalTryParse(tbPs_tk.Rows[0]["tien_nt"]);
                        if (mau_bc == 0)
                            oBrowse.AddValueSummary(new string[] { "so_ct", "tien" }, new string[] { s_tong_dorsarel, tien.ToString(M_IP_TIEN) });
                        else
                            oBrowse.AddValueSummary(new string[] { "so_ct", "tien", "tien_nt" }, new string[] { s_tong_dorsarel, tien.ToString(M_IP_TIEN), tien_nt.ToString(M_IP_TIEN_NT) });
                    }
                    else
                        oBrowse.AddValueSummary(new string[] { "so_ct" }, new string[] { s_tong_dorsarel });
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Re-runs the query as a refresh, taking dates, conditions and layout from the filter
            // form's current state.
            QueryData(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.condition, _Form.condition2, _Form.mau_bc);
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Shows the hidden filter form again with its isFirstLoad flag set to false.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.txtngay_ct1.Focus();
            // Closing is cancelled and the form is only hidden, so later Ctrl+L presses can show
            // it again.
            _Form.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };       
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // The report needs an Int32 pageIndex column on tableDetail; it is added once and kept
            // on later previews.
            if (!(dsglso1.Tables["tableDetail"]).Columns.Contains("pageIndex"))
                (dsglso1.Tables["tableDetail"]).Columns.Add("pageIndex", System.Type.GetType("System.Int32"));

            rm.Preview(dsglso1);
            // After the preview, the filter on tableDetail is reset through SysFunc.ResetFilter.
            SysFunc.ResetFilter(ref dsglso1, "tableDetail");
        }

        /// <summary>
        /// Joins the trimmed values of the ';'-separated key columns of a grid record with ';',
        /// skipping DBNull columns. For example, keys "ma_ct;so_ct" with values "PC " and "001"
        /// give "PC;001". A null record or data item gives an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(Infragistics.Windows.DataPresenter.DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] sqlKeyArray;
                string settingListKeyValueString = string.Empty;
                sqlKeyArray = SqlTableKey.Split(';');
                for (int i = 0; i < sqlKeyArray.Length; i++)
                {
                    string key = sqlKeyArray[i];
                    if (!((DataRowView)r.DataItem)[sqlKeyArray[i]].Equals(DBNull.Value))
                        settingListKeyValueString += ((DataRowView)r.DataItem)[sqlKeyArray[i]].ToString().Trim() + ";";
                }
                // The trailing ';' is removed only when the text is longer than two characters, so
                // a single one-character value such as "A;" keeps it.
                if (settingListKeyValueString.Length > 2)
                    settingListKeyValueString = settingListKeyValueString.Substring(0, settingListKeyValueString.Length - 1);
                return settingListKeyValueString;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Builds an AND-joined equality filter, doubling single quotes in the values. The value
        /// list must split into at least as many parts as the key list. For example, keys "a;b"
        /// with values "x;o'k" give " a = 'x' and b = 'o''k' ": removing the last three characters
        /// drops the final "and" but leaves its leading space.
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] sqlKeyArray = _listSqlKey.Split(';');
            string[] sqlKeyValueArray = _listSQlKeyValue.Split(';');
            string sqlfilter = "";
            for (int i = 0; i < sqlKeyArray.Length; i++)
                sqlfilter = sqlfilter + " " + sqlKeyArray[i] + " = '" + sqlKeyValueArray[i].Replace("'", "''") + "' and";
            if (sqlfilter.Length > 3)
            {
                sqlfilter = sqlfilter.Substring(0, sqlfilter.Length - 3);
                return sqlfilter;
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes both account values to the dmnkc row whose ma_nkc is NKM. If no such row exists,
        /// nothing changes. SQL errors are logged, not rethrown.
        /// </summary>
        public static void UpdateTk_No_Co(string Tks_no, string Tks_co)
        {
            try
            {
                SqlCommand myCommand = new SqlCommand("update dmnkc set tk_no=@tk_no, tk_co=@tk_co where ma_nkc=@ma_nkc");
                myCommand.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = Tks_no;
                myCommand.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = Tks_co;
                myCommand.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKM";
                SysObj.ExcuteNonQuery(myCommand);
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Returns the first NKM row of dmnkc. When there is none, it returns a new row that is not
        /// added to any table, with every field DBNull. It returns null only after a logged
        /// SqlException.
        /// </summary>
        private static DataRow GetTk_No_Co()
        {
            DataRow dr = null;
            try
            {
                SqlCommand myDTCommand = new SqlCommand("select tk_no, tk_co from dmnkc where ma_nkc=@ma_nkc");
                myDTCommand.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKM";
                DataTable tbl = SysObj.ExcuteReader(myDTCommand).Tables[0];
                if (tbl.Rows.Count > 0)
                    dr = tbl.Rows[0];
                else
                    dr = tbl.NewRow();
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                ErrorLog.CatchMessage(e);
            }
            return dr;
        }

        void showWindow()
        {
        }

        void window_Closed(object sender, EventArgs e)
        {
            // Resets the current action to None when the window closes.
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Picks the grid layout column by language (V or otherwise) and by report layout. Any
        /// mau_bc other than 0 or 1 yields an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc)
        {
            string t = string.Empty;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            t = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            t = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            t = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            t = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return t;
        }
        /// <summary>
        /// Builds a one-row tableInfo for the report. The row is added without assigned values, so
        /// each field takes its column default; for example, ngay_ct1 holds tu_ngay.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable tbl = new DataTable();
            tbl.TableName = "tableInfo";
            DataColumn col;
            col = new DataColumn("M_ma_nt0", System.Type.GetType("System.String"));
            col.DefaultValue = M_ma_nt0;
            tbl.Columns.Add(col);
            col = new DataColumn("M_IP_TIEN", System.Type.GetType("System.String"));
            col.DefaultValue = M_IP_TIEN;
            tbl.Columns.Add(col);
            col = new DataColumn("M_IP_TIEN_NT", System.Type.GetType("System.String"));
            col.DefaultValue = M_IP_TIEN_NT;
            tbl.Columns.Add(col);
            col = new DataColumn("ngay_ct1", System.Type.GetType("System.DateTime"));
            col.DefaultValue = tu_ngay;
            tbl.Columns.Add(col);
            col = new DataColumn("ngay_ct2", System.Type.GetType("System.DateTime"));
            col.DefaultValue = den_ngay;
            tbl.Columns.Add(col);

            DataRow dr = tbl.NewRow();
            tbl.Rows.Add(dr);
            return tbl;
        }

        /// <summary>
        /// Returns 0 for null or for text that does not parse under the current culture; DBNull
        /// gives an empty string and therefore 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal t = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out t);
            return t;
        }
        #endregion
    }
}

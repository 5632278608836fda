/*
 * Runs a general-ledger style account report: it loads the menu's command settings, shows a filter
 * form, runs a stored procedure and shows the result in a browse grid with opening, period and
 * closing summary rows. Run opens FrmFilter modally, and CallReport is then called with the chosen
 * account, unit, dates and template. CallReport fills the shared dsGlso1x with three tables
 * (tableInfo, tabledk_tk_ck, tableDetail) and creates or refreshes the static oBrowse. Hotkeys on
 * the browse lead back into this class: F7 prints from dsGlso1x, Ctrl+R re-runs CallReport with
 * the current filter values, and Ctrl+L shows the filter form again. The static fields _Form,
 * oBrowse, cmd and dstmp hold the state that these calls share, so a refresh or print depends on a
 * first-load CallReport having created them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using Infragistics.Windows.Editors;
using SmReport;
using Infragistics.Windows.Controls;

namespace Glso1x
{
    /// <summary>
    /// Static entry point and shared state for the report; all members are static, so one report
    /// session's filter form, browse and data are shared by every handler.
    /// </summary>
    public class StartUp : StartupBase
    {
        #region Public Attribute
        /// <summary>
        /// Dataset passed to the report preview; CallReport keeps it to exactly three tables, named
        /// tableInfo, tabledk_tk_ck and tableDetail.
        /// </summary>
        public static DataSet dsGlso1x = new DataSet();
        /// <summary>
        /// Report template index (mau_bc) from the last CallReport. It stays -1 until then, and
        /// Ctrl+R and F7 reuse it.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// Command row actually used for the procedure, report file and browse definitions. It may
        /// come from the menu named in CommandInfo0's parameter column.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Command row of the menu that launched the report; its bar and title columns are always
        /// the ones shown.
        /// </summary>
        public static DataRow CommandInfo0;
        /// <summary>
        /// Format string for home-currency amounts, used directly as the format part of
        /// String.Format placeholders.
        /// </summary>
        public static string M_IP_TIEN;
        /// <summary>
        /// Format string for foreign-currency (_nt) amounts, used the same way as M_IP_TIEN.
        /// </summary>
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static string TableList = "v_Glso1x";
        #endregion

        #region private Attribute
        /// <summary>
        /// Filter form opened by Run; CreateTableInfo and the Ctrl+R and Ctrl+L handlers read its
        /// controls directly.
        /// </summary>
        private static FrmFilter _Form;
        /// <summary>
        /// Set to true only after the first-load browse dialog returns. It lets the Closing handler
        /// added in oBrowse_CTRL_L let a real close through.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Browse window created on first load; refreshes rebind this same instance instead of
        /// creating a new one.
        /// </summary>
        private static FormBrowse oBrowse;
        private static string _parameter;
        public static string Title = "";
        public static string Parameter
        {
            get { return StartUp._parameter; }
            set { StartUp._parameter = value; }
        }
        /// <summary>
        /// Reused for every CallReport; its parameters are cleared and added again on each run.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Latest raw result of the procedure. Its first table is the grid's data source, and its
        /// second table is read for the balance summary rows.
        /// </summary>
        static DataSet dstmp = new DataSet();
        #endregion

        #region Event
        /// <summary>
        /// Loads options and command settings, works out the title, then blocks on the modal filter
        /// form until it closes.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Glso1x";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            // Both fields start as the same row; CommandInfo is replaced only when a redirect
            // parameter finds a row.
            CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // A non-empty parameter is a menu_id whose command row supplies the working settings.
            string parameter = CommandInfo0["parameter"].ToString().Trim();
            if(parameter != "")
            {
                string sql = "SELECT * FROM command WHERE menu_id = @menu_id";
                SqlCommand cmdCommand = new SqlCommand(sql);
                cmdCommand.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = parameter;
                DataSet ds = SysObj.ExcuteReader(cmdCommand);
                // When no row matches, CommandInfo keeps the launching row set on the line above.
                if (ds.Tables[0].Rows.Count > 0) CommandInfo = ds.Tables[0].Rows[0];
                if(CommandInfo == null) CommandInfo = CommandInfo0;
                else {
                    // The redirected row still shows the launching menu's bar and title texts, in
                    // both the title and title2 languages.
                    CommandInfo["bar"] = CommandInfo0["bar"];
                    CommandInfo["bar2"] = CommandInfo0["bar2"];
                    CommandInfo["title"] = CommandInfo0["title"];
                    CommandInfo["title2"] = CommandInfo0["title2"];
                }
            }
            // The title column is used for language "V", and title2 for any other language.
            Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
            if (M_LAN != "V")
                Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
            if (CommandInfo != null)
            {
                _Form = new FrmFilter();
                browseClosed = false;
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a one-row header table for the printed report. Each value is set as a column
        /// DefaultValue, so the single NewRow picks them all up without being assigned.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, object ngay_ms)
        {
            DataTable tableInfo = new DataTable();
            tableInfo.TableName = "tableInfo";
            DataColumn col = new DataColumn("M_ma_nt0", typeof(System.String));
            col.DefaultValue = M_ma_nt0;
            tableInfo.Columns.Add(col);
            col = new DataColumn("M_IP_TIEN", typeof(System.String));
            col.DefaultValue = M_IP_TIEN;
            tableInfo.Columns.Add(col);
            col = new DataColumn("M_IP_TIEN_NT", typeof(System.String));
            col.DefaultValue = M_IP_TIEN_NT;
            tableInfo.Columns.Add(col);
            col = new DataColumn("ngay_ct1", typeof(System.DateTime));
            col.DefaultValue = tu_ngay;
            tableInfo.Columns.Add(col);
            col = new DataColumn("ngay_ct2", typeof(System.DateTime));
            col.DefaultValue = den_ngay;
            tableInfo.Columns.Add(col);
            col = new DataColumn("tk", typeof(System.String));
            col.DefaultValue = tk;
            tableInfo.Columns.Add(col);
            col = new DataColumn("ten_tk", typeof(System.String));
            // The account names come from the selected row of the filter form's account lookup,
            // not from the ten_tk argument. That selected row must exist when this runs.
            col.DefaultValue = _Form.txttk.RowResult["ten_tk"].ToString().Trim();
            tableInfo.Columns.Add(col);
            col = new DataColumn("ten_tk2", typeof(System.String));
            col.DefaultValue = _Form.txttk.RowResult["ten_tk2"].ToString().Trim();
            tableInfo.Columns.Add(col);
            col = new DataColumn("ngay_ms", typeof(System.DateTime));
            col.DefaultValue = ngay_ms;
            tableInfo.Columns.Add(col);
            // The row is added after all columns exist, so it takes every default set above.
            DataRow tmp = tableInfo.NewRow();
            tableInfo.Rows.Add(tmp);
            return tableInfo;
        }

        /// <summary>
        /// Runs the report procedure and shows or refreshes the browse. When isFirstLoad is true it
        /// builds the browse and blocks on it. When it is false it rebinds the existing browse and
        /// returns at once. The summary rows are added in both cases. Any exception is logged by
        /// ErrorLog.CatchMessage and not rethrown.
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ma_dvcs, string ten_tk, object tu_ngay, object den_ngay, int mau_bc, object gop_tk, object ngay_ms, int isAddColNgay_sohd)
        {
            string store = CommandInfo["store_proc"].ToString();
            // The column list depends on language, template and the invoice-column flag, so it is
            // computed again on every call.
            string tabledetail = GetTableShow(mau_bc, isAddColNgay_sohd);
            // Stored so that the Ctrl+R refresh and F7 print reuse the template chosen here.
            KindStyleReport = mau_bc;
            try
            {
                if (isFirstLoad)
                {
                    // In T-SQL, EXEC with a variable runs the procedure whose name the variable
                    // holds, and the six values are passed by position in this order.
                    cmd.CommandText =
                        @"EXEC @store @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs, @add_sohd_ngay_hd";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    // A date is sent as an eight-digit yyyyMMdd string. A value whose ToString is
                    // empty, such as DBNull, is sent as an empty string.
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(tu_ngay.ToString()) ?
                        "" : string.Format("{0:yyyyMMdd}", tu_ngay));
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(den_ngay.ToString()) ?
                        "" : string.Format("{0:yyyyMMdd}", den_ngay));
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@add_sohd_ngay_hd", SqlDbType.Int).Value = isAddColNgay_sohd;
                    dstmp = Sql.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        // The procedure must return at least two result sets: the detail lines
                        // first and the balance row second. The rest of this method relies on
                        // these names.
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";
                        dsGlso1x.Tables.Clear();
                        // Copies are added because a DataTable can belong to only one DataSet. The
                        // copies also keep dsGlso1x apart from later changes to dstmp.
                        dsGlso1x.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ngay_ms).Copy());
                        dsGlso1x.Tables.Add(dstmp.Tables["tabledk_tk_ck"].Copy());
                        dsGlso1x.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        // The grid is bound to the first table's view in dstmp, not to the copy in
                        // dsGlso1x; Print later copies the grid's rows back into dsGlso1x.
                        oBrowse = new FormBrowse(SysObj, dstmp.Tables[0].DefaultView, tabledetail);
                        // F7 prints, Ctrl+R refreshes with the current filter values, and Ctrl+L
                        // shows the filter form again over the browse.
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ?": Tk " : ": Account ") + tk + " - " + ten_tk;
                    }
                }
                else
                {
                    // A refresh needs the data and browse that a first load built.
                    if (dsGlso1x == null || dstmp == null) return;
                    cmd.CommandText =
                        @"EXEC @store @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs, @add_sohd_ngay_hd";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(tu_ngay.ToString()) ?
                        "" : string.Format("{0:yyyyMMdd}", tu_ngay));
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(den_ngay.ToString()) ?
                        "" : string.Format("{0:yyyyMMdd}", den_ngay));
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@add_sohd_ngay_hd", SqlDbType.Int).Value = isAddColNgay_sohd;
                    if (dstmp.Tables.Contains("tableDetail"))
                        dstmp.Tables.Remove("tableDetail");
                    if (dstmp.Tables.Contains("tabledk_tk_ck"))
                        dstmp.Tables.Remove("tabledk_tk_ck");
                    dstmp = Sql.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";
                        // The three tables are removed and added again in the same order as on
                        // first load, so dsGlso1x keeps the same table set.
                        dsGlso1x.Tables.Remove("tableDetail");
                        dsGlso1x.Tables.Remove("tabledk_tk_ck");
                        dsGlso1x.Tables.Remove("tableInfo");
                        dsGlso1x.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ngay_ms).Copy());
                        dsGlso1x.Tables.Add(dstmp.Tables["tabledk_tk_ck"].Copy());
                        dsGlso1x.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        // The field layout is rebuilt from the new column list, because the so_ct0
                        // and ngay_ct0 columns come or go with the invoice-column flag.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        FieldLayout f = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tabledetail, dstmp.Tables[0]);
                        oBrowse.DataGrid.FieldLayouts.Add(f);
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tabledetail);
                        oBrowse.DataGrid.DataSource = dstmp.Tables[0].DefaultView;
                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ?": Tk " : ": Account ") + tk + " - " + ten_tk;
                        // The old summary definitions are cleared before the sums are rebuilt, and
                        // then the three summary rows below are added again for the new data.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        
                        oBrowse.SetActiveRecord();                       
                    }
                }
                // Them tong
                string dk_title = (M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:");
                string ps_title = (M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:");
                string ck_title = (M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:");
                // The balance row in the second result set drives three summary rows below the
                // grid, in this order: opening balance, period totals, closing balance.
                if (dstmp.Tables[1].Rows.Count > 0)
                {
                    DataRow row = dstmp.Tables[1].Rows[0];
                    decimal no_dk = SysFunc.Parsedecimal(row["no_dk"], 0);
                    decimal co_dk = SysFunc.Parsedecimal(row["co_dk"], 0);
                    decimal no_dk_nt = SysFunc.Parsedecimal(row["no_dk_nt"], 0);
                    decimal co_dk_nt = SysFunc.Parsedecimal(row["co_dk_nt"], 0);
                    // The label depends on the sign of the home-currency amounts only. For
                    // example, no_dk 0 and co_dk 500 give the credit label; both at 0 keep the
                    // generic label.
                    if (no_dk > 0) dk_title = (M_LAN == "V" ? "Số dư nợ đầu kỳ:" : "Opening debit balance:");
                    else if (co_dk > 0) dk_title = (M_LAN == "V" ? "Số dư có đầu kỳ:" : "Opening credit balance:");
                    decimal no_ck = SysFunc.Parsedecimal(row["no_ck"], 0);
                    decimal co_ck = SysFunc.Parsedecimal(row["co_ck"], 0);
                    decimal no_ck_nt = SysFunc.Parsedecimal(row["no_ck_nt"], 0);
                    decimal co_ck_nt = SysFunc.Parsedecimal(row["co_ck_nt"], 0);
                    if (no_ck > 0) ck_title = (M_LAN == "V" ? "Số dư nợ cuối kỳ:" : "Closing debit balance:");
                    else if (co_ck > 0) ck_title = (M_LAN == "V" ? "Số dư có cuối kỳ:" : "Closing credit balance:");
                    decimal ps_no = SysFunc.Parsedecimal(row["ps_no"], 0);
                    decimal ps_co = SysFunc.Parsedecimal(row["ps_co"], 0);
                    decimal ps_no_nt = SysFunc.Parsedecimal(row["ps_no_nt"], 0);
                    decimal ps_co_nt = SysFunc.Parsedecimal(row["ps_co_nt"], 0);
                    // Each label and amount is placed under the grid column named at the same
                    // index in the first array.
                    oBrowse.AddValueSummary
                    (
                        new string[]
                        { 
                            "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" 
                        },
                        new string[]
                        { 
                            dk_title, String.Format("{0:" + M_IP_TIEN + "}", no_dk), 
                            String.Format("{0:" + M_IP_TIEN + "}", co_dk), 
                            String.Format("{0:" + M_IP_TIEN_NT + "}", no_dk_nt), 
                            String.Format("{0:" + M_IP_TIEN_NT + "}", co_dk_nt) 
                        }
                    );

                    // Each first-array item pairs a column with that column again, then the
                    // Vietnamese and English label. Each second-array item pairs a summed column
                    // with the option name whose format it uses.
                    SysFunc.oBrowseAddSummary(oBrowse, new string[] { "dien_giai;dien_giai", "Tổng phát sinh trong kỳ:;Total arising amount:" }, new string[] { "ps_no;M_IP_TIEN", "ps_co;M_IP_TIEN", "ps_no_nt;M_IP_TIEN_NT", "ps_co_nt;M_IP_TIEN_NT" });
                    oBrowse.AddValueSummary
                    (
                        new string[]
                        { 
                            "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" 
                        },
                        new string[]
                        { 
                            ck_title, String.Format("{0:" + M_IP_TIEN + "}", no_ck), 
                            String.Format("{0:" + M_IP_TIEN + "}", co_ck), 
                            String.Format("{0:" + M_IP_TIEN_NT + "}", no_ck_nt), 
                            String.Format("{0:" + M_IP_TIEN_NT + "}", co_ck_nt) 
                        }
                    );
                }
                else
                {
                    // With no balance row, the three summary rows carry only their generic labels
                    // and no amounts.
                    oBrowse.AddValueSummary
                    (
                        new string[] { "dien_giai" },
                        new string[] { dk_title }
                    );
                    oBrowse.AddValueSummary
                    (
                        new string[] { "dien_giai" },
                        new string[] { ps_title }
                    );
                    oBrowse.AddValueSummary
                    (
                        new string[] { "dien_giai" },
                        new string[] { ck_title }
                    );
                }
                // On first load this blocks until the browse closes. The filter form is then
                // closed, and browseClosed being true stops the Closing handler from cancelling
                // that close.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Glso1xBrowse";
                   
                    oBrowse.ShowDialog();                    
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Refreshes in place from the filter form's current values, keeping the last template.
        /// ngay_ms is passed as DBNull, so the refreshed tableInfo has no value for that date.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int isAddColNgay_sohd = 0;
            // A null (indeterminate) check state counts as unchecked, which gives 0.
            if (_Form.chk_addngay_sohd.IsChecked ?? false) isAddColNgay_sohd = 1;
            CallReport(false, 
                _Form.txttk.Text.Trim(), 
                _Form.txtMaDVCS.Text, 
                _Form.tblten_tk.Text.Trim(), 
                _Form.txtngay_ct1.Value, 
                _Form.txtngay_ct2.Value, 
                KindStyleReport, 
                _Form.txtLoaibc.Value,
                DBNull.Value,
                isAddColNgay_sohd);
        }
        /// <summary>
        /// Shows the filter form again in refresh mode while the browse stays open.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            SysFunc.GetControl(_Form);
            // Focus is set at Background priority, so it runs after the newly visible form has
            // been laid out.
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txttk.IsFocus = true;
            })
            , System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing is cancelled and the form is only hidden, so the
            // same filter instance and its values survive for the next reopen.
            _Form.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                // Once the first-load browse has closed, the close goes ahead normally.
                if (browseClosed) return;
                ee.Cancel = true;
                // SetControl is called before hiding, pairing with the GetControl call made when
                // the form was shown.
                SysFunc.SetControl(_Form);
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        #endregion
        #region public Funcs
        /// <summary>
        /// Fills running-total columns in tableDetail and previews the report file from the command
        /// row with the current template.
        /// </summary>
        private static void Print()
        {
            ReportManager frm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // Tao phat sinh luy ke

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlso1x, "tableDetail");
            // An extra blank row is added at the end. After the loop below, its running totals are
            // the sums over all real rows.
            DataRow row = dsGlso1x.Tables["tableDetail"].NewRow();
            dsGlso1x.Tables["tableDetail"].Rows.Add(row);

            decimal no_dk = 0; decimal co_dk = 0;

            for (int i = 0; i < dsGlso1x.Tables["tableDetail"].Rows.Count; i++)
            {
                // Each idu_ column holds the sum of the matching ps_ column over all earlier rows,
                // not counting the row itself. For example, ps_no values 100 and 250 followed by
                // the blank row give idu_no values 0, 100 and 350.
                if (i == 0)
                {
                    dsGlso1x.Tables["tableDetail"].Rows[i]["idu_no"] = 0;
                    dsGlso1x.Tables["tableDetail"].Rows[i]["idu_co"] = 0;
                    dsGlso1x.Tables["tableDetail"].Rows[i]["idu_no_nt"] = 0;
                    dsGlso1x.Tables["tableDetail"].Rows[i]["idu_co_nt"] = 0;
                }
                else
                {
                    // The casts need decimal, non-null ps_ and idu_ values in every row except the
                    // last. The first row's idu_ values are set to 0 above.
                    dsGlso1x.Tables["tableDetail"].Rows[i]["idu_no"] =
                        (decimal)dsGlso1x.Tables["tableDetail"].Rows[i - 1]["idu_no"] +
                        (decimal)dsGlso1x.Tables["tableDetail"].Rows[i - 1]["ps_no"];
                    dsGlso1x.Tables["tableDetail"].Rows[i]["idu_co"] =
                        (decimal)dsGlso1x.Tables["tableDetail"].Rows[i - 1]["idu_co"] +
                        (decimal)dsGlso1x.Tables["tableDetail"].Rows[i - 1]["ps_co"];

                    dsGlso1x.Tables["tableDetail"].Rows[i]["idu_no_nt"] =
                        (decimal)dsGlso1x.Tables["tableDetail"].Rows[i - 1]["idu_no_nt"] +
                        (decimal)dsGlso1x.Tables["tableDetail"].Rows[i - 1]["ps_no_nt"];
                    dsGlso1x.Tables["tableDetail"].Rows[i]["idu_co_nt"] =
                        (decimal)dsGlso1x.Tables["tableDetail"].Rows[i - 1]["idu_co_nt"] +
                        (decimal)dsGlso1x.Tables["tableDetail"].Rows[i - 1]["ps_co_nt"];
                    
                }
                
            }

            frm.Preview(dsGlso1x);
            // After the preview, the filter on tableDetail is reset by SysFunc.ResetFilter.
            SysFunc.ResetFilter(ref dsGlso1x, "tableDetail");
        }

        /// <summary>
        /// Returns the semicolon-separated column definition for the grid. Each entry begins with
        /// its field name before a colon.
        /// </summary>
        private static string GetTableShow(int mau_bc, int isAddColNgay_sohd)
        {
            string tableDetail = String.Empty;
            // Vietnamese uses the Vbrowse columns and every other language uses the Ebrowse
            // columns. Templates 0 and 1 pick column 1 and column 2; any other template leaves the
            // string empty.
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            tableDetail = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            tableDetail = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            tableDetail = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            tableDetail = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            // When the flag is 0, the so_ct0 and ngay_ct0 entries are dropped and the rest keep
            // their order. For example, "a:x;so_ct0:y;b:z" becomes "a:x;b:z".
            if (isAddColNgay_sohd.Equals(0))
            {
                string[] lstField = tableDetail.Split(';');
                string newColTable = string.Empty;
                foreach (string per in lstField)
                {
                    string[] pInfor = per.Split(':');
                    if (!pInfor[0].Equals("so_ct0") && !pInfor[0].Equals("ngay_ct0"))
                    {
                        // A separator is added only between kept entries, so the result has no
                        // leading semicolon.
                        newColTable += (string.IsNullOrEmpty(newColTable) ? string.Empty : ";") + per;
                    }
                }
                tableDetail = newColTable;
            }
            return tableDetail;
        }
        #endregion
    }
}

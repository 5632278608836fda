/*
 * Runs a per-account balance report with a drill-down by loan contract. Run loads the command
 * configuration and options into static fields and shows the FormLoc filter dialog, and the public
 * CallReport runs the summary stored procedure and shows the result in a browse grid. Run must
 * load CommandInfo before CallReport, GetTableShow or Detail can read it. The criteria that
 * CallReport stores in Ngay_ct1, Ngay_ct2, tk, advance and KindStyleReport are reused by the
 * Ctrl+R refresh, the F5 detail view and F7 printing.
 */
using System;
using System.Windows;
using LorlaNor;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

namespace CAKUTVH
{
    class StartUp : StartupBase
    {
        
        public static string Title = "";
        /// <summary>
        /// This command is shared by every CallReport call. The refresh path clears its parameters
        /// first because those from the previous run are still attached.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        
        /// <summary>
        /// Rebuilt on each CallReport: table 0 is the one-row info table and table 1 is the stored
        /// procedure result, renamed tbDetail.
        /// </summary>
        public static DataSet dsCAKUTVH = new DataSet();
        public static string sqlTableView = "v_dmku";
        public static string M_IP_TIEN, M_IP_TIEN_NT;
        public static string M_ma_nt0;
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        static FormLoc _frmLoc;
        /// <summary>
        /// Set only after the first-load browse dialog returns; until then the Closing handler
        /// added by oBrowse_CTRL_L cancels closing of the filter form and hides the form instead.
        /// </summary>
        static bool browseClosed;
        static int KindStyleReport = -1;// 0 VND 1 NT
        
        public static DateTime Ngay_ct1 = new DateTime();
        public static DateTime Ngay_ct2 = new DateTime();
        public static string advance = string.Empty;
        public static string tk = string.Empty;
        public static DataTable dtInfo;
        public static DateTime ngayKy1;

        #region Command Startup config
        static DataRow CommandInfo;
        #endregion
        public override void Run()
        {
            Namespace = "CAKUTVH";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, JalroTra.StartupBase.Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                ngayKy1 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // The account prefix is the first comma-separated item of the command parameter,
                // trimmed, so "131, x" gives "131".
                tk = CommandInfo["parameter"].ToString().Split(',')[0].Trim();
                dtInfo = new DataTable("TbInfo");
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");


                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    browseClosed = false;
                    _frmLoc.BindingSysObj = SysObj;
                    SysFunc.LoadIcon(_frmLoc);
                    // Language "V" takes the caption from bar; any other language takes it from
                    // bar2.
                    Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;
                    DateTime d = DateTime.Now;

                    // Blocks until the filter form closes. CallReport closes the form itself after
                    // its first-load browse dialog returns.
                    _frmLoc.ShowDialog();

                   
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #region Process Data
        /// <summary>
        /// Prepare table info
        /// </summary>
        /// <param name="tk">Account</param>
        /// <param name="tentk">Account name</param>
        /// <param name="tentk2">Account name (second language)</param>
        /// <param name="ngay_ct1">start date</param>
        /// <param name="ngay_ct2">End date</param>
        /// <returns></returns>
        public static DataTable CreateTableInfo(string tk, string tentk, string tentk2, object ngay_ct1, object ngay_ct2)
        {

            // ngay_ct1 and ngay_ct2 must hold DateTime values because they are unboxed by cast,
            // and the three strings must be non-null for Trim. The dates are stored as
            // day/month/four-digit-year text.
            return new DataTable("tbInfo")
            {
                Columns = { "tk", "tentk", "tentk2", "ngay_ct1", "ngay_ct2" },
                Rows = { { tk.Trim(), tentk.Trim(),tentk2.Trim(),((DateTime)ngay_ct1).ToString("dd/MM/yyyy"), ((DateTime)ngay_ct2).ToString("dd/MM/yyyy") } }
            };
        }
        static string strstore;
        public static void CallReport(bool isFirstLoad, object ngay_ct1, object ngay_ct2, string _tk, string _advance, int mau_bc)
        {
            // store_proc holds two procedure names separated by '|': the first is the summary used
            // here and the second is the detail used by Detail.
            strstore = CommandInfo["store_proc"].ToString().Split('|')[0];
            dsCAKUTVH.Tables.Clear();
            // Copy gives dsCAKUTVH its own table. The info table goes in first so that the
            // procedure result lands at index 1.
            dsCAKUTVH.Tables.Add(CreateTableInfo(_tk, FormLoc.tentk,FormLoc.tentk2, ngay_ct1, ngay_ct2).Copy());
            string tbBrowse = GetTableShow(mau_bc, false);
            Ngay_ct1 = (DateTime)ngay_ct1;
            Ngay_ct2 = (DateTime)ngay_ct2;
            tk = _tk;
            advance = _advance;
            // These fields keep the criteria that oBrowse_CTRL_R replays and that Detail and Print
            // read.
            KindStyleReport = mau_bc;


            try
            {
                if (isFirstLoad)
                {
                    // The procedure name is passed as a parameter and run through EXEC @store; the
                    // dates are sent as yyyyMMdd text.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                   
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ((DateTime)ngay_ct1).ToString("yyyyMMdd");

                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ((DateTime)ngay_ct2).ToString("yyyyMMdd");
                    // An account-prefix condition is appended to the filter text with quotes
                    // doubled: tk "131" adds " AND tk like '131%'", and O'B would become O''B.
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance + " AND tk like '" + tk.Trim().Replace("'", "''") + "%'";

                    DataSet ds = Sql.ExcuteReader(cmd);
                    DataTable dt = ds.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is removed from the
                    // reader's set before it is added to dsCAKUTVH.
                    ds.Tables.Remove(dt);
                    dsCAKUTVH.Tables.Add(dt);
                    if (dsCAKUTVH != null && dsCAKUTVH.Tables.Count > 0)
                    {

                        dsCAKUTVH.Tables[1].TableName = "tbDetail";
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsCAKUTVH.Tables["tbDetail"].DefaultView, tbBrowse);

                        // Ctrl+R refreshes with the stored criteria, Ctrl+L reopens the filter
                        // form, F5 opens the detail for the selected row and F7 prints. The Ctrl+L
                        // handler uses the Ctrl+R delegate type.
                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);

                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title + ((M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk);
                    }
                }
                else
                {
                    if (dsCAKUTVH == null)
                        return;

                    // The refresh path uses the existing oBrowse, so a first-load call must have
                    // created it. It replaces the field layout with one built from tbBrowse for
                    // the new table, rebuilds the sum fields and rebinds the grid.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ((DateTime)ngay_ct1).ToString("yyyyMMdd");

                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ((DateTime)ngay_ct2).ToString("yyyyMMdd");
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance + " AND tk like '" + tk.Trim().Replace("'", "''") + "%'";
                    DataSet ds = Sql.ExcuteReader(cmd);
                    DataTable dt = ds.Tables[0];
                    ds.Tables.Remove(dt);
                    dsCAKUTVH.Tables.Add(dt);

                    oBrowse.frmBrw.Title = Title + ((M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk);
                    dsCAKUTVH.Tables[1].TableName = "tbDetail";
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    Infragistics.Windows.DataPresenter.FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, tbBrowse, dsCAKUTVH.Tables[1]);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, tbBrowse);

                    oBrowse.DataGrid.DataSource = dsCAKUTVH.Tables[1].DefaultView;
                }

                // Both paths clear the first layout's summary definitions, recompute the summaries
                // and then reselect an active record.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
                if (isFirstLoad)
                {

                    oBrowse.SetRowColorByTag("ftag", "0");
                    oBrowse.frmBrw.LanguageID = "CAKUTVH_1";
                    // Blocks until the user closes the browse. browseClosed then lets the filter
                    // form's Closing handler allow the close, so Run's ShowDialog can return.
                    oBrowse.ShowDialog();
                    browseClosed = true;

                    _frmLoc.Close();
                }
               
               
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }
        /// <summary>
        /// Opens a drill-down for the selected row. It reads the account, contract and balances
        /// from the row, runs the second stored procedure, and adds opening, total and closing
        /// lines built from the selected row's figures, not from the detail rows.
        /// </summary>
        static void Detail()
        {

            string tbBrwDetail = GetTableShow(KindStyleReport, true);
            string s_advance = _frmLoc.GetStringAdvance();
            string tk = "";
            string ma_ku = "";
            string tkhoan_ku = "";
            
            string store_br_detail = string.Empty;

            decimal du_dau = 0;
            decimal du_cuoi = 0;
            decimal ps_no = 0;
            decimal ps_co = 0;
            decimal du_dau_nt = 0;
            decimal du_cuoi_nt = 0;
            decimal ps_no_nt = 0;
            decimal ps_co_nt = 0;


            // Only a data record is handled; records of any other type end the call.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;
            // If tkhoan_ku is null the locals stay empty or zero, and the query below still runs
            // with those values.
            if (oBrowse.ActiveRecord.Cells["tkhoan_ku"].Value != null)
            {
                tk = (oBrowse.ActiveRecord.DataItem as DataRowView)["tk"].ToString().Trim();
                ma_ku = oBrowse.ActiveRecord.Cells["ma_ku"].Value.ToString().Trim();
                tkhoan_ku = oBrowse.ActiveRecord.Cells["tkhoan_ku"].Value.ToString().Trim();
                du_dau = DecimalTryCast(oBrowse.ActiveRecord.Cells["du_dau"].Value);
                du_cuoi = DecimalTryCast(oBrowse.ActiveRecord.Cells["du_cuoi"].Value);
                ps_co = DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_co"].Value);
                ps_no = DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_no"].Value); 
                // Only layout 1 reads the _nt columns; for any other layout those amounts stay
                // zero.
                if (KindStyleReport == 1)
                {
                    du_dau_nt = DecimalTryCast(oBrowse.ActiveRecord.Cells["du_dau_nt"].Value);
                    du_cuoi_nt = DecimalTryCast(oBrowse.ActiveRecord.Cells["du_cuoi_nt"].Value); 
                    ps_co_nt = DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_co_nt"].Value);
                    ps_no_nt = DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_no_nt"].Value);
                }
               
            }

            try
            {
                store_br_detail = CommandInfo["store_proc"].ToString().Split('|')[1];

                // A local command is used, so the static command shared with CallReport keeps its
                // parameters.
                SqlCommand cmd = new SqlCommand();

                cmd.CommandText = "Exec @store_detail @ngay_ct1, @ngay_ct2, @advance, @tk_ku";
                cmd.Parameters.Add("@store_detail", System.Data.SqlDbType.VarChar).Value = store_br_detail;
                cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.Char).Value = Ngay_ct1.ToString("yyyyMMdd");

                cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.Char).Value = Ngay_ct2.ToString("yyyyMMdd");

                // Unlike CallReport, this reads the filter text fresh from the form and matches
                // the account exactly, with quotes doubled.
                cmd.Parameters.Add("@advance", System.Data.SqlDbType.NVarChar).Value = s_advance + " AND tk = '" + tk.Replace("'", "''") + "'";
                cmd.Parameters.Add("@tk_ku", System.Data.SqlDbType.NVarChar).Value = ma_ku;

                DataSet ds = SysObj.ExcuteReader(cmd);

                if (ds != null && ds.Tables.Count > 0)
                {

                    LorlaNor.SM.FormBrowse.FormBrowse oBrowseDetail = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, ds.Tables[0].DefaultView, tbBrwDetail);
                    oBrowseDetail.frmBrw.EscToClose = true;
                    oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    string infokhe_uoc = M_LAN.Equals("V") ? "Phat sinh khe uoc {0}, tai khoan {1} " : "Loan contract {0}, Account {1} ";
                    oBrowseDetail.frmBrw.Title = string.Format(infokhe_uoc, ma_ku, tk);
                    // The opening line puts the balances into the credit columns ps_co_nt and
                    // ps_co and zeros into the debit columns. Its label uses the credit-balance
                    // wording when du_dau + du_dau_nt is non-zero, so 0 and 0 give the plain
                    // opening label. M_IP_TIEN and M_IP_TIEN_NT act as numeric format strings for
                    // local and foreign amounts.
                    oBrowseDetail.AddValueSummary(
                     new string[] {

                    M_LAN.Equals("V")?"ten_kh":"ten_kh2",
                    "ps_co_nt",
                     "ps_co",
                    "ps_no",
                    "ps_no_nt"}, 
                    new string[] { 
                        
                        M_LAN.Equals("V")? (du_dau + du_dau_nt !=0 ?"Số dư có đầu kỳ:":"Số dư đầu kỳ:"):(du_dau + du_dau_nt !=0 ?"Credit balance:":"Opening balance:"),
                        du_dau_nt.ToString(M_IP_TIEN_NT),
                        du_dau.ToString(M_IP_TIEN),
                        0.ToString(M_IP_TIEN),
                        0.ToString(M_IP_TIEN_NT)
                    }

                    );
                    // The total line places each debit and credit figure in its own column.
                    oBrowseDetail.AddValueSummary(
                    new string[] {

                    M_LAN.Equals("V")?"ten_kh":"ten_kh2",
                    "ps_no_nt",
                     "ps_co_nt",
                    "ps_no",
                    "ps_co"}, 
                    new string[] { 
                        M_LAN.Equals("V")?"Tổng phát sinh trong kỳ:":"Total arising:",
                        ps_no_nt.ToString(M_IP_TIEN_NT),
                        ps_co_nt.ToString(M_IP_TIEN_NT),
                        ps_no.ToString(M_IP_TIEN),
                        ps_co.ToString(M_IP_TIEN)
                    }
                    
                    );
                    // The closing line mirrors the opening line, using du_cuoi and du_cuoi_nt.
                    oBrowseDetail.AddValueSummary(
                      new string[] {

                    M_LAN.Equals("V")?"ten_kh":"ten_kh2",
                    "ps_co_nt",
                     "ps_co",
                    "ps_no",
                    "ps_no_nt"}, 
                    new string[] { 

                        M_LAN.Equals("V")? (du_cuoi + du_cuoi_nt !=0?"Số dư có cuối kỳ:":"Số dư cuối kỳ"):(du_cuoi + du_cuoi_nt !=0?"Credit balance:":"Closing balance:"),
                        du_cuoi_nt.ToString(M_IP_TIEN_NT),
                        du_cuoi.ToString(M_IP_TIEN),
                        0.ToString(M_IP_TIEN),
                        0.ToString(M_IP_TIEN_NT)
                    }

                    );

                    oBrowseDetail.frmBrw.LanguageID = "CAKUTVH_2";
                    oBrowseDetail.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Returns 0 for null, for values whose text is empty, and for text that decimal.TryParse
        /// rejects, since TryParse leaves 0 on failure; parsing uses the current culture. A cell
        /// holding "abc" yields 0.
        /// </summary>
        public static decimal DecimalTryCast(object value)
        {
            if (value == null)
                return 0;
            if (string.IsNullOrEmpty(value.ToString()))
                return 0;
            decimal du = 0;
            decimal.TryParse(value.ToString(), out du);
            return du;
        }
        
        /// <summary>
        /// M_LAN "V" reads the Vbrowse columns and any other language reads the Ebrowse ones;
        /// mau_bc 0 picks browse1 and 1 picks browse2. Each column holds two layout names split by
        /// '|', summary first and detail second, so "A|B" with isDetail true gives "B". Only mau_bc
        /// 0 or 1 selects a column.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string tbBrw = string.Empty;
            string[] arlbangbrowse = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0: arlbangbrowse = CommandInfo["Vbrowse1"].ToString().Split('|'); break;
                        case 1: arlbangbrowse = CommandInfo["Vbrowse2"].ToString().Split('|'); break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0: arlbangbrowse = CommandInfo["Ebrowse1"].ToString().Split('|'); break;
                        case 1: arlbangbrowse = CommandInfo["Ebrowse2"].ToString().Split('|'); break;
                    }
                    break;
            }
            if (!isDetail)
                tbBrw = arlbangbrowse[0];
            else
                tbBrw = arlbangbrowse[1];
            return tbBrw;
        }
        #endregion

        #region Event Browse
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            
            // Replays the last criteria without the first-load setup, reusing the open browse
            // window.
            CallReport(false, Ngay_ct1, Ngay_ct2, tk, advance, KindStyleReport);

        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {


            // The focus change is queued at Background priority, so it runs after the form has
            // been shown and laid out.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;

            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtTk.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);

            // While the browse is open, closing the filter form only hides it, so the next Ctrl+L
            // can show it again.
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;


            };

        }
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            // The application shuts down unless the current process has the name checked here.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        static SmReport.ReportManager rpManager;
        static void Print()
        {
            // The report file comes from rep_file and the layout choice from KindStyleReport.
            // DSCopyWithFilter runs on tbDetail before Preview and ResetFilter runs after it, so
            // these three calls must stay in this order.
            rpManager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsCAKUTVH, "tbDetail");
            rpManager.Preview(StartUp.dsCAKUTVH);
            SysFunc.ResetFilter(ref dsCAKUTVH, "tbDetail");
        }
        #endregion

        #region DecimalTryParse
        /// <summary>
        /// Returns 0 for null or unparsable values. Unlike DecimalTryCast it does not test for
        /// empty text first, though TryParse also gives 0 for empty text.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal du = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out du);
            return du; 
        }
        #endregion
    }
}

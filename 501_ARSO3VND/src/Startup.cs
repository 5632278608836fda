/*
 * Runs a settlement detail report for one account and customer, shown in a grid with printable
 * output. Run reads system options and the menu's command row, then opens the filter form FrmLoc
 * as a modal dialog. CallGridReport, a public entry point taking the filter values, executes the
 * menu's stored procedure, keeps the totals row in table 0 of dsReport, and shows a copy of the
 * detail table in a FormBrowse grid with three summary lines. The grid's F7, CTRL_R and CTRL_L
 * events then preview the report, rerun the query with the saved g_ arguments, or reopen the
 * filter form. All state is static, so a first load must run before any refresh, since only that
 * path builds oBrowse and sets the command text.
 */
using System;
using LorlaNor;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using System.Data.SqlClient;
using System.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.SMFormBrowse;

namespace ARSO3VND
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Grid window built on the first load and reused by every refresh and key handler.
        /// </summary>
        public static FormBrowse oBrowse;
        public static FormBrowse oBrowse_ct;
        #region KhaiBao
        /// <summary>
        /// Last query result: table 0 "tbtong" with one totals row, table 1 "tbDetail", and the
        /// "tableInfo" table added by CreateTableInfo; F7 hands this whole set to the report.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        /// <summary>
        /// Shared command whose text is set only on the first load; refreshes reuse that text and
        /// only replace the parameters.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        static SqlCommand cmd_detail = new SqlCommand();

        #region Loc
        /// <summary>
        /// Filter window created by Run; its static fields feed CreateTableInfo, and its cbMau_bc
        /// value picks the layout on refresh.
        /// </summary>
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set false before the filter dialog opens and true once the grid dialog returns, so the
        /// Closing handler attached in oBrowse_CTRL_L lets the final close go through.
        /// </summary>
        private static bool browseClosed;
        #endregion 
        #region Grid
        /// <summary>
        /// 1 or 2 once a report has loaded, choosing both the browse field set and the report
        /// layout; -1 before that.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// The g_ fields keep the last query arguments so oBrowse_CTRL_R can rerun the same query
        /// without reading the filter form.
        /// </summary>
        public static string g_ma_tk = string.Empty;
        public static string g_ma_kh = string.Empty;
        public static string g_ten_kh = string.Empty;
        public static string g_ma_dvcs = string.Empty;
        public static DateTime g_ctTuNg;
        public static DateTime g_ctDenNg;
        public static DateTime g_NgayMS;
        public static string g_strFilter = string.Empty;
        #endregion
        #region Variables
        /// <summary>
        /// Menu row supplying store_proc, bar, bar2, rep_file and the browse field lists; when it
        /// is null, Run shows no form at all.
        /// </summary>
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_CT1;
        public static string title_loc;
        /// <summary>
        /// Numeric format strings for base-currency and foreign-currency amounts in the summary
        /// lines.
        /// </summary>
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        #endregion
        #endregion
        /// <summary>
        /// Loads options and system variables, then opens the filter dialog modally; any exception
        /// is passed to ErrorLog.CatchMessage and not rethrown.
        /// </summary>
        public override void Run()
        {
            Namespace = "ARSO3VND";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

                // Direct casts: a missing or non-date system variable throws and ends in the catch
                // below.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_CT1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");

                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // Fallback title, replaced by the menu caption when commandInfo is found; M_LAN
                // "V" selects the Vietnamese text, anything else English.
                title_loc = M_LAN.Equals("V") ? "Sổ chi tiết t.toán với người mua (người bán)" : "Settlement detail book";
                if (commandInfo != null)
                {
                    title_loc = M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    _frmLoc.Title = SysFunc.Cat_Dau(title_loc);
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Runs the report query and fills the grid. With isFirstLoad true it builds oBrowse, wires
        /// its key events and shows it modally; with false it reuses the existing grid and only
        /// rebinds data, fields and summaries. ctTuNg and ctDenNg must hold DateTime values, as
        /// they are cast directly. kindReport true selects layout 1, false layout 2.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, string tk, string ma_kh, string ten_kh, object ctTuNg, object ctDenNg, object NgayMS, string ma_dvcs, string filter, bool kindReport)
        {
            StartUp.g_ma_tk = tk;
            StartUp.g_ma_kh = ma_kh;
            StartUp.g_ten_kh = ten_kh;
            StartUp.g_ctTuNg = (DateTime)ctTuNg;
            StartUp.g_ctDenNg = (DateTime)ctDenNg;
            // A non-DateTime NgayMS is stored as default(DateTime), which a refresh passes on as null.
            StartUp.g_NgayMS = NgayMS is DateTime ? (DateTime)NgayMS : default(DateTime);
            StartUp.g_ma_dvcs = ma_dvcs;
            StartUp.g_strFilter = filter;
            if (isFirstLoad)
            {
                // The procedure name comes from the menu row; all user values go in as parameters.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @tk, @ma_kh, @tu_ngay, @den_ngay, @ma_dvcs, @filter";
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                // Dates are sent as eight-digit text, year then zero-padded month and day; an
                // empty ToString sends an empty string instead.
                cmd.Parameters.Add("@tu_ngay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@den_ngay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                // The procedure must return at least two tables, totals first and details second.
                dsReport = SysObj.ExcuteReader(cmd);
                // The grid gets its own copy of the details, separate from dsReport.Tables[1],
                // which the report uses.
                DataTable dt_detail1 = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dt_detail1.TableName = "tbDetail";
                // them cac table 
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, NgayMS).Copy());
                // Tao fields show
                StartUp.kindStyleReport = kindReport ? 1 : 2;
                // fieldShow receives the layout number set on the previous line, so that
                // assignment must come first.
                oBrowse = new FormBrowse(SysObj, dt_detail1.DefaultView, fieldShow(kindStyleReport));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                // The grid is view-only; cell editing is switched off.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                #region Loi giaithich

                if (M_LAN.Equals("V"))
                {
                    // g_ten_kh was set from ten_kh at the top, so both language branches show the
                    // same customer name.
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar"].ToString()) + ": Tk " + tk + ", Khach hang " + ma_kh + " - " + g_ten_kh;
                }
                else
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString()) + ": Account " + tk + ", Customer " + ma_kh + " - " + ten_kh;
                }
                #endregion Loi giai thich

                // Rows whose ftag column equals "1" get a distinct row color.
                oBrowse.SetRowColorByTag("ftag", "1");
            }
            else
            {
                // Refresh path: relies on oBrowse and the command text left by an earlier first
                // load.
                dsReport.Tables.Clear();
                #region loc query
                // Old parameters are cleared so the same names can be added again without a
                // duplicate-name error.
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = ma_kh;
                cmd.Parameters.Add("@tu_ngay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@den_ngay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                dsReport = SysObj.ExcuteReader(cmd);
                DataTable dt_detail2 = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dt_detail2.TableName = "tbDetail";
                #endregion
                #region Loi giaithich

                if (M_LAN.Equals("V"))
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar"].ToString()) + ": Tk " + tk + ", Khach hang " + ma_kh + " - " + g_ten_kh;
                }
                else
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString()) + ": Account " + tk + ", Customer " + ma_kh + " - " + ten_kh;
                }
                #endregion Loi giai thich

                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, NgayMS).Copy());
                StartUp.kindStyleReport = kindReport ? 1 : 2;
                oBrowse.BrowseFields = fieldShow(kindStyleReport);
                // Layouts are rebuilt from the new field list and the fresh detail copy before
                // rebinding; summaries are then cleared and recalculated, and an active record is
                // set again.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, oBrowse.BrowseFields, dt_detail2));
                oBrowse.frmBrw.oBrowse.DataSource = dt_detail2.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // Row 0 of the totals table must hold non-null decimals in all twelve columns, as each
            // direct cast throws otherwise.
            decimal du_no_dau_ky = (decimal)dsReport.Tables[0].Rows[0]["du_no_dau_ky"];
            decimal du_co_dau_ky = (decimal)dsReport.Tables[0].Rows[0]["du_co_dau_ky"];
            decimal ps_no = (decimal)dsReport.Tables[0].Rows[0]["ps_no"];
            decimal ps_co = (decimal)dsReport.Tables[0].Rows[0]["ps_co"];
            decimal du_no_cuoi_ky = (decimal)dsReport.Tables[0].Rows[0]["du_no_cuoi_ky"];
            decimal du_co_cuoi_ky = (decimal)dsReport.Tables[0].Rows[0]["du_co_cuoi_ky"];

            decimal du_no_dau_ky_nt = (decimal)dsReport.Tables[0].Rows[0]["du_no_dau_ky_nt"];
            decimal du_co_dau_ky_nt = (decimal)dsReport.Tables[0].Rows[0]["du_co_dau_ky_nt"];
            decimal ps_no_nt = (decimal)dsReport.Tables[0].Rows[0]["ps_no_nt"];
            decimal ps_co_nt = (decimal)dsReport.Tables[0].Rows[0]["ps_co_nt"];
            decimal du_no_cuoi_ky_nt = (decimal)dsReport.Tables[0].Rows[0]["du_no_cuoi_ky_nt"];
            decimal du_co_cuoi_ky_nt = (decimal)dsReport.Tables[0].Rows[0]["du_co_cuoi_ky_nt"];

            // The label names debit when the debit balance is positive, else credit when that is
            // positive, else neither; for example debit 0 and credit 150 gives the credit label,
            // and both 0 gives the plain one.
            string duDauKy = du_no_dau_ky > 0 ? (M_LAN.Equals("V") ? "Số dư nợ đầu kỳ:" : "Opening debit balance:") : (du_co_dau_ky > 0 ? (M_LAN.Equals("V") ? "Số dư có đầu kỳ:" : "Opening credit balance:") : (M_LAN.Equals("V") ? "Số dư đầu kỳ:" : "Opening balance:"));
            string duCuoiKy = du_no_cuoi_ky > 0 ? (M_LAN.Equals("V") ? "Số dư nợ cuối kỳ:" : "Closing debit balance:") : (du_co_cuoi_ky > 0 ? (M_LAN.Equals("V") ? "Số dư có cuối kỳ:" : "Closing credit balance:") : (M_LAN.Equals("V") ? "Số dư cuối kỳ:" : "Closing balance:"));
            #region add value of Summary
            // so du dau ky
            oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { duDauKy, du_no_dau_ky.ToString(M_IP_TIEN), du_co_dau_ky.ToString(M_IP_TIEN), du_no_dau_ky_nt.ToString(M_IP_TIEN_NT), du_co_dau_ky_nt.ToString(M_IP_TIEN_NT) });
            // tong phat sinh
            oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount:", ps_no.ToString(M_IP_TIEN), ps_co.ToString(M_IP_TIEN), ps_no_nt.ToString(M_IP_TIEN_NT), ps_co_nt.ToString(M_IP_TIEN_NT) });
            // so du cuoi ky
            oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { duCuoiKy, du_no_cuoi_ky.ToString(M_IP_TIEN), du_co_cuoi_ky.ToString(M_IP_TIEN), du_no_cuoi_ky_nt.ToString(M_IP_TIEN_NT), du_co_cuoi_ky_nt.ToString(M_IP_TIEN_NT) });
            #endregion
            // The finished title goes through SysFunc.Cat_Dau once more, as the captions did.
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
            // Only the first load shows the grid; ShowDialog blocks until it closes, then
            // browseClosed is set before closing the filter form so its Closing handler no longer
            // cancels.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "ARSO3VND_1";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }
        private static decimal DecimalTryParse(object value)
        {
            decimal re = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out re);
            return re;
        }
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Builds the report from rep_file and the current layout number, applies the grid's
        /// filtering to tbDetail through SysFunc.DSCopyWithFilter, previews, then calls
        /// SysFunc.ResetFilter so later previews start unfiltered.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager RP = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            RP.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        /// <summary>
        /// Shows the filter form again in refresh mode, with isFirstLoad false.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            // Focus is queued at background priority so it is applied after the form has become
            // visible and laid out.
            _frmLoc.Dispatcher.BeginInvoke(new System.Action(() => _frmLoc.txtTk.IsFocus = true), DispatcherPriority.Background, new object[] { });
            // While the browse is open, closing is cancelled and the form hidden, so _frmLoc and
            // its static fields stay usable by later refreshes and CreateTableInfo.
            _frmLoc.Closing += (ss, ee) =>
            {
                // Once the grid has closed, the close is allowed to proceed.
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reruns the query with the saved arguments; only the layout choice is read fresh from
        /// cbMau_bc, whose value text must parse as a bool or bool.Parse throws.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            // A stored default NgayMS is passed back as null, so CreateTableInfo gives that column
            // no default.
            CallGridReport(false, StartUp.g_ma_tk,
                StartUp.g_ma_kh, StartUp.g_ten_kh, StartUp.g_ctTuNg,
                StartUp.g_ctDenNg, StartUp.g_NgayMS == default(DateTime) ? null : (object)StartUp.g_NgayMS, StartUp.g_ma_dvcs, StartUp.g_strFilter, kindReport);

        }
        /// <summary>
        /// Picks a browse field list from commandInfo by language option and layout: "V" in any
        /// case with 1 gives Vbrowse1, any other language with 2 gives Ebrowse2. A kind other than
        /// 1 or 2 returns an empty string. The language here comes from the M_LAN option read
        /// directly, not from the M_LAN field used elsewhere.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string field_temp = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            field_temp = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            field_temp = commandInfo["Vbrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            field_temp = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            field_temp = commandInfo["Ebrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return field_temp;
        }
        /// <summary>
        /// Builds the one-row header table for the printed report. Every value is set as a column
        /// default, so the single new row picks them all up. It reads row 0 of dsReport.Tables[0],
        /// so the current query result must already be loaded.
        /// </summary>
        public static DataTable CreateTableInfo(object ctTuNg, object ctDenNg, object NgayMS)
        {
            decimal du_no_dau_ky = (decimal)dsReport.Tables[0].Rows[0]["du_no_dau_ky"];
            decimal du_co_dau_ky = (decimal)dsReport.Tables[0].Rows[0]["du_co_dau_ky"];
            decimal du_no_cuoi_ky = (decimal)dsReport.Tables[0].Rows[0]["du_no_cuoi_ky"];
            decimal du_co_cuoi_ky = (decimal)dsReport.Tables[0].Rows[0]["du_co_cuoi_ky"];
            // Same debit-first label rule as the grid summary, but in upper case, with the
            // Vietnamese and English labels stored in separate columns.
            string duDauKy = du_no_dau_ky > 0 ? "SỐ DƯ NỢ ĐẦU KỲ:" : (du_co_dau_ky > 0 ? "SỐ DƯ CÓ ĐẦU KỲ:" : "SỐ DƯ ĐẦU KỲ:");
            string duCuoiKy = du_no_cuoi_ky > 0 ? "SỐ DƯ NỢ CUỐI KỲ:" : (du_co_cuoi_ky > 0 ? "SỐ DƯ CÓ CUỐI KỲ:" : "SỐ DƯ CUỐI KỲ:");

            string duDauKy_nt = du_no_dau_ky > 0 ? "OPENING DEBIT BALANCE:" : (du_co_dau_ky > 0 ? "OPENING CREDIT BALANCE:" : "OPENING BALANCE:");
            string duCuoiKy_nt = du_no_cuoi_ky > 0 ? "CLOSING DEBIT BALANCE:" : (du_co_cuoi_ky > 0 ? "CLOSING CREDIT BALANCE:" : "CLOSING BALANCE:");
            DataTable dt_Info = new DataTable();
            dt_Info.TableName = "tableInfo";
            // Direct casts: both period dates must be DateTime values.
            DateTime ngay_t1 = (DateTime)ctTuNg;
            DateTime ngay_dn = (DateTime)ctDenNg;
            DataColumn dtColumn = new DataColumn("ngay_ct1", typeof(DateTime));
            dtColumn.DefaultValue = ngay_t1;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ngay_ct2", typeof(DateTime));
            dtColumn.DefaultValue = ngay_dn;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("NgayMS", typeof(DateTime));
            // A null or DBNull NgayMS leaves the column without a default, so the row holds DBNull
            // there.
            if (NgayMS != null && NgayMS != DBNull.Value)
                dtColumn.DefaultValue = (DateTime)NgayMS;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("tk", typeof(string));
            // Account and customer values come from static fields on FrmLoc, not from this
            // method's arguments.
            dtColumn.DefaultValue = FrmLoc.tk;
            dt_Info.Columns.Add(dtColumn);      
            dtColumn = new DataColumn("ten_tk", typeof(string));
            dtColumn.DefaultValue = FrmLoc.ten_tk;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ten_tk2", typeof(string));
            dtColumn.DefaultValue = FrmLoc.ten_tk2;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("kh", typeof(string));
            dtColumn.DefaultValue = FrmLoc.kh;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ten_kh", typeof(string));
            dtColumn.DefaultValue = FrmLoc.ten_kh;
            dt_Info.Columns.Add(dtColumn);           
            dtColumn = new DataColumn("ten_kh2", typeof(string));
            dtColumn.DefaultValue = FrmLoc.ten_kh2;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ma_nt0", typeof(string));
            // The base currency code comes from the M_MA_NT0 option read in Run.
            dtColumn.DefaultValue = M_ma_nt0;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ma_nt", typeof(string));
            dtColumn.DefaultValue = FrmLoc.ma_nt_;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ten_so_du_dk", typeof(string));
            dtColumn.DefaultValue = duDauKy;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ten_so_du_dk2", typeof(string));
            dtColumn.DefaultValue = duDauKy_nt;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ndu_dau_ky", typeof(decimal));
            // One balance amount is kept, the larger of debit and credit; for example debit 0 and
            // credit 150 gives 150, and a tie keeps the debit value.
            dtColumn.DefaultValue = du_no_dau_ky >= du_co_dau_ky ? du_no_dau_ky : du_co_dau_ky;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ten_so_du_ck", typeof(string));
            dtColumn.DefaultValue = duCuoiKy;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ten_so_du_ck2", typeof(string));
            dtColumn.DefaultValue = duCuoiKy_nt;
            dt_Info.Columns.Add(dtColumn);
            dtColumn = new DataColumn("ndu_cuoi_ky", typeof(decimal));
            dtColumn.DefaultValue = du_no_cuoi_ky >= du_co_cuoi_ky ? du_no_cuoi_ky : du_co_cuoi_ky;
            dt_Info.Columns.Add(dtColumn);
            // Adding the new row fills every column from its default.
            DataRow dr_Info = dt_Info.NewRow();
            dt_Info.Rows.Add(dr_Info);
            return dt_Info;
        }
    }
}

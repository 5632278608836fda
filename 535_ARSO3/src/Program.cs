/*
 * Runs an account/customer report. Run reads the amount formats and system dates, then looks up
 * the command row for Menu_Id and opens the FrmLoc filter dialog. CallGridReport runs the stored
 * procedure named in that row. It treats the first result table as a one-row totals table and the
 * second as detail rows, shows a copy of the details in a FormBrowse grid with three summary
 * lines, and appends a one-row tableInfo table for printing. All state is static: the last
 * parameters, dsReport and kindStyleReport are reused by the F7, CTRL+R and CTRL+L handlers. The
 * first call must pass isFirstLoad true, because only that path sets the command text and creates
 * oBrowse, and the refresh path reuses both.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;

namespace ARSO3
{
    /// <summary>
    /// Run is the only instance member. Every field and handler is static, so the grid, the filter
    /// window and the handlers all share one set of values.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Shared by every load. The first load sets CommandText and adds the parameters; a refresh
        /// clears and re-adds the parameters but keeps the CommandText from the first load.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        static SqlCommand cmd_detail = new SqlCommand();
        /// <summary>
        /// Replaced on every load by the procedure result. Tables[0] is renamed tbtong and read as
        /// one totals row, Tables[1] becomes tbDetail, and a tableInfo table is appended as the
        /// third table for the F7 preview.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();
        /// <summary>
        /// Stays -1 until CallGridReport first runs.
        /// </summary>
        public static int kindStyleReport = -1;
        // bien toan cuc
        public static FormBrowse oBrowse, oBrowse_ct;
        /// <summary>
        /// The last query parameters, kept so CTRL+R can run the same query again without reading
        /// the filter window fields.
        /// </summary>
        public static string g_ma_tk = string.Empty, g_ma_kh = string.Empty, g_ten_kh = string.Empty, g_ma_nt = string.Empty, g_chitiet = string.Empty, g_ma_dvcs = string.Empty, g_strFilter = string.Empty;
        public static FrmLoc _frmLoc;
        /// <summary>
        /// False while the grid dialog is open. The Closing handler added in oBrowse_CTRL_L cancels
        /// a close only while this is false.
        /// </summary>
        private static bool browseClosed;
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1, M_NGAY_CT1;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;
        /// <summary>
        /// Unboxed from the object date arguments of CallGridReport; both casts require real
        /// DateTime values.
        /// </summary>
        public static DateTime g_ctTuNg, g_ctDenNg;
        public override void Run()
        {
            Namespace = "ARSO3";
            try
            {
                // The two M_IP_TIEN options are later used as ToString format strings for base and
                // foreign-currency amounts in the summary lines.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // Direct casts throw if the system variable is not a DateTime; the catch below
                // logs that and Run ends without showing the filter window.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_CT1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");

                // When no command row is found for Menu_Id, nothing is shown.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // The title uses the bar column when M_LAN is "V" and bar2 otherwise, the same
                    // choice the grid title makes later.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    // Modal: Run does not return until the filter window is closed.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the option reads, the command lookup or the dialog is logged here
                // rather than propagated.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Load kết quả đưa vào DataGrid
        /// </summary>
        /// <param name="isFirstLoad">true : load lần đầu tiên ; false : update lại grid</param>
        /// <param name="ma_tk"></param>
        /// <param name="ma_nt"></param>
        /// <param name="ma_kh"></param>
        /// <param name="ten_kh"></param>
        /// <param name="ctTuNg"></param>
        /// <param name="ctDenNg"></param>
        /// <param name="ma_dvcs"></param>
        /// <param name="filter"></param>
        /// <param name="kindReport"></param>
        public static void CallGridReport(bool isFirstLoad, string ma_tk, string ma_nt, string ma_kh, string ten_kh, Object ctTuNg, Object ctDenNg, string ma_dvcs, string filter, bool kindReport, Object ngay_ms)
        {
            // Every argument is stored before the query runs, so a later CTRL+R replays exactly
            // these values.
            g_ma_tk = ma_tk;
            g_ma_kh = ma_kh;
            g_ten_kh = ten_kh;
            g_ma_nt = ma_nt;
            g_ctTuNg = (DateTime)ctTuNg;
            g_ctDenNg = (DateTime)ctDenNg;
            g_ma_dvcs = ma_dvcs;
            g_strFilter = filter;
            string strdk, strtk, strck;
            DataTable dtTongPS;
            if (isFirstLoad)
            {

                // Only the procedure name comes from the command row; the six arguments are passed
                // as SQL parameters in this fixed order.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @ma_tk, @ma_kh, @ctTuNg, @ctDenNg, @ma_dvcs, @filter";
                cmd.Parameters.Add("@ma_tk", SqlDbType.Char).Value = ma_tk.Trim();
                cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = ma_kh.Trim();
                // Dates are sent as eight-character strings (four-digit year, two-digit month,
                // two-digit day, no separators).
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);

                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar).Value = filter;
                // The code that follows expects at least two result tables, and a first table with
                // at least one row.
                dsReport = SysObj.ExcuteReader(cmd);
                // The grid is bound to this detached copy, not to dsReport.Tables[1]. The F7
                // handler and the table rebuilds can then change dsReport without touching the
                // grid's rows. The copy is in no DataSet, so reusing the name tbDetail causes no
                // clash.
                dtTongPS = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";// tổng phat sinh
                dsReport.Tables[1].TableName = "tbDetail";// chi tiết
                dtTongPS.TableName = "tbDetail"; //tổng phat sinh
                // Overwrites the procedure's ma_nt in the totals row with the value passed in, so
                // later reads of that row see the caller's currency.
                dsReport.Tables[0].Rows[0]["ma_nt"] = g_ma_nt;
                // This is set on every load. fieldShow and the F7 report both read it,
                // with 1 for the posting-date layout and 2 for the arising-date layout.
                kindStyleReport = kindReport ? 1 : 2;
                //gen ra tu dong cac cot tu database
                oBrowse = new FormBrowse(SysObj, dtTongPS.DefaultView, fieldShow(kindStyleReport));
                // Key handlers are attached only here; refreshes reuse this same oBrowse, so they
                // are not attached twice.
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // The CTRL_L event uses the GridKeyUp_CTRL_R delegate type.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                if (M_LAN.Equals("V"))
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar"].ToString() + ": Tk " + ma_tk + ", Khach hang " + ma_kh + " - " + g_ten_kh);
                }
                else
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString() + ": Account " + ma_tk + ", Customer " + ma_kh + " - " + g_ten_kh);
                }

                // Rows are coloured by tag, using the ftag column and the value "1".
                oBrowse.SetRowColorByTag("ftag", "1");

            }
            else
            {
                // Refresh path: the old tables are dropped before the new result replaces
                // dsReport.
                dsReport.Tables.Clear();
                // Without this clear, adding the same six parameter names again would leave
                // duplicates on the reused command.
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@ma_tk", SqlDbType.Char).Value = ma_tk.Trim();
                cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = ma_kh.Trim();
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);

                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar).Value = filter;
                dsReport = SysObj.ExcuteReader(cmd);
                dtTongPS = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";// tổng phat sinh
                dsReport.Tables[1].TableName = "tbDetail";// chi tiết        
                dtTongPS.TableName = "tbDetail"; //tổng phat sinh
                dsReport.Tables[0].Rows[0]["ma_nt"] = g_ma_nt;
                if (M_LAN.Equals("V"))
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar"].ToString() + ": Tk " + ma_tk + ", Khach hang " + ma_kh + " - " + g_ten_kh);
                }
                else
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString() + ": Account " + ma_tk + ", Customer " + ma_kh + " - " + g_ten_kh);
                }
                kindStyleReport = kindReport ? 1 : 2;
                // The layout string can change when the report kind changes between refreshes. So
                // the field layouts are rebuilt from it and the new table, the source is rebound,
                // and the old summary definitions are removed before UpdateSumaryFields. The three
                // summary lines are then added again below.
                oBrowse.BrowseFields = fieldShow(kindStyleReport);
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, oBrowse.BrowseFields, dtTongPS));
                oBrowse.frmBrw.oBrowse.DataSource = dtTongPS.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // them dong tong số phat sinh
            strdk = M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:";
            strtk = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:";
            strck = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";
            if (dsReport.Tables[0].Rows.Count > 0)
            {
                decimal _du_no_dau_ky = DecimalTryParse(dsReport.Tables[0].Rows[0]["du_no_dau_ky"]);
                decimal _du_co_dau_ky = DecimalTryParse(dsReport.Tables[0].Rows[0]["du_co_dau_ky"]);
                decimal _du_no_dau_ky_nt = DecimalTryParse(dsReport.Tables[0].Rows[0]["du_no_dau_ky_nt"]);
                decimal _du_co_dau_ky_nt = DecimalTryParse(dsReport.Tables[0].Rows[0]["du_co_dau_ky_nt"]);
                // Debit wording when the debit balance is positive; credit wording when the debit
                // is negative or the credit is positive. Example: debit 0 and credit 500 give
                // "Opening credit balance:"; debit -200 also gives the credit wording.
                if (_du_no_dau_ky > 0) strdk = M_LAN == "V" ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                else if (_du_no_dau_ky < 0 || _du_co_dau_ky > 0) strdk = M_LAN == "V" ? "Số dư có đầu kỳ:" : "Opening credit balance:";

                decimal _du_no_cuoi_ky = DecimalTryParse(dsReport.Tables[0].Rows[0]["du_no_cuoi_ky"]);
                decimal _du_co_cuoi_ky = DecimalTryParse(dsReport.Tables[0].Rows[0]["du_co_cuoi_ky"]);
                decimal _du_no_cuoi_ky_nt = DecimalTryParse(dsReport.Tables[0].Rows[0]["du_no_cuoi_ky_nt"]);
                decimal _du_co_cuoi_ky_nt = DecimalTryParse(dsReport.Tables[0].Rows[0]["du_co_cuoi_ky_nt"]);
                // Same rule for the closing balance, using the closing debit and credit values.
                if (_du_no_cuoi_ky > 0) strck = M_LAN == "V" ? "Số dư nợ cuối kỳ:" : "Closing debit balance:";
                else if (_du_no_cuoi_ky < 0 || _du_co_cuoi_ky > 0) strck = M_LAN == "V" ? "Số dư có cuối kỳ:" : "Closing credit balance:";

                // Period totals for the middle summary line, read through DecimalTryParse so null
                // or unparseable values count as 0.
                decimal _ps_no = DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]);
                decimal _ps_co = DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]);
                decimal _ps_no_nt = DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]);
                decimal _ps_co_nt = DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]);

                // sô dư dau ky
                oBrowse.AddValueSummary(
                    new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                    new string[] { strdk, _du_no_dau_ky.ToString(M_IP_TIEN), _du_co_dau_ky.ToString(M_IP_TIEN), _du_no_dau_ky_nt.ToString(M_IP_TIEN_NT), _du_co_dau_ky_nt.ToString(M_IP_TIEN_NT) });
                // tong phat sinh
                oBrowse.AddValueSummary(
                    new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                    new string[] { strtk, _ps_no.ToString(M_IP_TIEN), _ps_co.ToString(M_IP_TIEN), _ps_no_nt.ToString(M_IP_TIEN_NT), _ps_co_nt.ToString(M_IP_TIEN_NT) });

                // so du cuoi ky
                oBrowse.AddValueSummary(
                new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                new string[] { strck, _du_no_cuoi_ky.ToString(M_IP_TIEN), _du_co_cuoi_ky.ToString(M_IP_TIEN), _du_no_cuoi_ky_nt.ToString(M_IP_TIEN_NT), _du_co_cuoi_ky_nt.ToString(M_IP_TIEN_NT) });
            }
            else
            {
                // With no totals row, the three summary lines carry only their labels and no
                // amounts.
                oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strdk });
                oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strtk });
                oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strck });
            }

            // The tableInfo copy becomes the third table of dsReport for the printed report. It is
            // built again on every load because dsReport was replaced.
            dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg, strdk, strtk, strck, ngay_ms).Copy());
            if (isFirstLoad)
            {
                // Set before ShowDialog so the grid window uses the ARSO3_1 language entry.
                oBrowse.frmBrw.LanguageID = "ARSO3_1";
                // Blocks while the grid is open; F7, CTRL+R and CTRL+L all run inside this call.
                oBrowse.ShowDialog();
                // Must come before the Close below, or the Closing handler added by CTRL+L would
                // cancel it and only hide the filter window.
                browseClosed = true;

                // tat man hinh loc
                _frmLoc.Close();
            }
        }
        /// <summary>
        /// gia trị decimal cua object, null thi tra ve 0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static decimal DecimalTryParse(Object value)
        {
            // TryParse sets ret to 0 when parsing fails. So null, DBNull (empty text) and text
            // such as "abc" all give 0, while "12.5" gives 12.5 under the current culture.
            decimal ret = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out ret);
            return ret;
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // kindStyleReport is passed so the printed layout matches the layout the grid shows.
            ReportManager oReport = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            // Tables[0] here is tbtong; its rows are removed before the grid and the tbDetail
            // table are passed to DSCopyWithFilter.
            dsReport.Tables[0].Clear();
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            oReport.Preview(dsReport);
            // ResetFilter is paired with the DSCopyWithFilter call on tbDetail around the preview.
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Reopens the filter window over the grid instead of creating a new one, so the values
            // entered earlier are still there.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // The focus is set at Background priority, so it runs after the window has become
            // visible and its layout has been processed.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtTk.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // While the grid window is open, closing is cancelled and the window is hidden
            // instead. The filter window and its values stay alive for the next refresh.
            _frmLoc.Closing += (ss, ee) =>
            {
                // After the grid dialog returns, closing goes ahead normally.
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }
        /// <summary>
        /// Thuc hien report lan 2
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Read from the check box: a value text of "True" gives layout 1 and "False" gives
            // layout 2. bool.Parse throws on any other text.
            bool kindReport = true;
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            // Reruns with the stored parameters. Only the report kind and ngay_ms come fresh from
            // the filter window.
            CallGridReport(false, g_ma_tk, g_ma_nt, g_ma_kh, g_ten_kh, g_ctTuNg, g_ctDenNg, g_ma_dvcs, g_strFilter, kindReport, _frmLoc.txtngay_ms.Value);
        }
        /// <summary>
        /// dua vo mau bao cao, kindReport = 1 : Bao cao theo ngay hach toan , 2: Bao cao ngay phat sinh
        /// </summary>
        /// <param name="kindReport">mau bao cao</param>
        /// <returns></returns>
        public static string fieldShow(int kindReport)
        {
            // Stays empty for any kind other than 1 or 2.
            string field = string.Empty;
            string[] arr = new string[2];
            // This local reads the option again and upper-cases it, and within this method it
            // hides the M_LAN used elsewhere in the class.
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                // "V" selects the V-prefixed layout columns; any other language value selects the
                // E-prefixed ones.
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            // Only the text before the first '|' is used: "X|Y" gives "X", and a
                            // value with no '|' is used whole.
                            arr = commandInfo["Vbrowse1"].ToString().Split('|');
                            field = arr[0];
                            break;
                        case 2:
                            arr = commandInfo["Vbrowse2"].ToString().Split('|');
                            field = arr[0];
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            arr = commandInfo["Ebrowse1"].ToString().Split('|');
                            field = arr[0];
                            break;
                        case 2:
                            arr = commandInfo["Ebrowse2"].ToString().Split('|');
                            field = arr[0];
                            break;
                    }
                    break;
            }
            return field;
        }
        /// <summary>
        /// Create Table Infomation
        /// </summary>
        /// <param name="ctTuNg">ngay tu</param>
        /// <param name="ctDenNg">ngay den</param>
        /// <param name="strdk">so du dau ky</param>
        /// <param name="strtk">tong ps</param>
        /// <param name="strck">so du cuoi ky</param>
        /// <param name="ngay_ms">ngay man so</param>
        /// <returns></returns>
        public static DataTable CreateTableInfo(Object ctTuNg, Object ctDenNg, string strdk, string strtk, string strck, Object ngay_ms)
        {
            // Every value in this one-row table is set as a column DefaultValue. The row added at
            // the end picks all of them up.
            DataTable dt = new DataTable();
            dt.TableName = "tableInfo";

            // Heading text for the report, with both dates in dd-MM-yyyy form.
            string ctNgDenNg = "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg) + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            DataColumn dtCol = new DataColumn("ctNgDenNg", typeof(string));
            dtCol.DefaultValue = ctNgDenNg;
            dt.Columns.Add(dtCol);
            dtCol = new DataColumn("ngay_ct1", typeof(DateTime));
            dtCol.DefaultValue = (DateTime)ctTuNg;
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ngay_ct2", typeof(DateTime));
            dtCol.DefaultValue = (DateTime)ctDenNg;
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ma_kh", typeof(string));
            // These values come from static fields of FrmLoc, not from the CallGridReport
            // arguments.
            dtCol.DefaultValue = FrmLoc.ma_kh.Trim();
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ten_kh", typeof(string));
            dtCol.DefaultValue = FrmLoc.ten_kh ;
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ten_kh2", typeof(string));
            dtCol.DefaultValue = FrmLoc.ten_kh2 ;
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("tk", typeof(string));
            dtCol.DefaultValue = FrmLoc.tk.Trim();
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ten_tk", typeof(string));
            dtCol.DefaultValue = FrmLoc.ten_tk ;
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ten_tk2", typeof(string));
            dtCol.DefaultValue = FrmLoc.ten_tk2 ;
            dt.Columns.Add(dtCol);

            // The ngay_ms object is used directly as the default of a DateTime column.
            dtCol = new DataColumn("ngay_ms", typeof(DateTime));
            dtCol.DefaultValue = ngay_ms;
            dt.Columns.Add(dtCol);

            // The ma_nt column takes FrmLoc.ma_nt0, while ma_nt0 takes the system option read in
            // Run.
            dtCol = new DataColumn("ma_nt", typeof(string));
            dtCol.DefaultValue = FrmLoc.ma_nt0;
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ma_nt0", typeof(string));
            dtCol.DefaultValue = M_ma_nt0;
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ten_so_du_dau_ky", typeof(string));
            // Checks credit first: credit above 0 gives the credit label, otherwise debit above 0
            // gives the debit label, otherwise the plain label. The direct casts need the column
            // to hold decimals.
            dtCol.DefaultValue = (decimal)dsReport.Tables[0].Rows[0]["du_co_dau_ky"] > 0 ? "SỐ DƯ CÓ ĐẦU KỲ:" : (decimal)dsReport.Tables[0].Rows[0]["du_no_dau_ky"] > 0 ? "SỐ DƯ NỢ ĐẦU KỲ:" : "SỐ DƯ ĐẦU KỲ:";
            dt.Columns.Add(dtCol);
            dtCol = new DataColumn("ten_so_du_dau_ky2", typeof(string));
            dtCol.DefaultValue = (decimal)dsReport.Tables[0].Rows[0]["du_co_dau_ky"] > 0 ? "Opening Credit balance:".ToUpper() : (decimal)dsReport.Tables[0].Rows[0]["du_no_dau_ky"] > 0 ? "Opening Debit balance:".ToUpper() : "Opening balance:".ToUpper();
            dt.Columns.Add(dtCol);
            dtCol = new DataColumn("ndu_dau_ky", typeof(decimal));
            // Absolute value of debit plus credit. Debit 0 and credit 500 give 500, and debit -200
            // with credit 0 gives 200.
            dtCol.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["du_no_dau_ky"]) + DecimalTryParse(dsReport.Tables[0].Rows[0]["du_co_dau_ky"]));
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ndu_dau_ky_nt", typeof(decimal));
            dtCol.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["du_no_dau_ky_nt"]) + DecimalTryParse(dsReport.Tables[0].Rows[0]["du_co_dau_ky_nt"]));
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ten_so_du_cuoi_ky", typeof(string));
            // Same credit-first rule for the closing label.
            dtCol.DefaultValue = (decimal)dsReport.Tables[0].Rows[0]["du_co_cuoi_ky"] > 0 ? "SỐ DƯ CÓ CUỐI KỲ:" : (decimal)dsReport.Tables[0].Rows[0]["du_no_cuoi_ky"] > 0 ? "SỐ DƯ NỢ CUỐI KỲ:" : "SỐ DƯ CUỐI KỲ:";
            dt.Columns.Add(dtCol);
            dtCol = new DataColumn("ten_so_du_cuoi_ky2", typeof(string));
            dtCol.DefaultValue = (decimal)dsReport.Tables[0].Rows[0]["du_co_cuoi_ky"] > 0 ? "Closing Credit balance:".ToUpper() : (decimal)dsReport.Tables[0].Rows[0]["du_no_cuoi_ky"] > 0 ? "Closing Debit balance:".ToUpper() : "Closing balance:".ToUpper();
            dt.Columns.Add(dtCol);
            dtCol = new DataColumn("ndu_cuoi_ky", typeof(decimal));
            // Same absolute sum as the opening amount, using the closing debit and credit.
            dtCol.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["du_no_cuoi_ky"]) + DecimalTryParse(dsReport.Tables[0].Rows[0]["du_co_cuoi_ky"]));
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("ndu_cuoi_ky_nt", typeof(decimal));
            dtCol.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["du_no_cuoi_ky_nt"]) + DecimalTryParse(dsReport.Tables[0].Rows[0]["du_co_cuoi_ky_nt"]));
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("tong_ps_no", typeof(decimal));
            // Totals are stored as absolute values, so a negative total from the procedure prints
            // as positive.
            dtCol.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]));
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("tong_ps_co", typeof(decimal));
            dtCol.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]));
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("tong_ps_no_nt", typeof(decimal));
            dtCol.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]));
            dt.Columns.Add(dtCol);

            dtCol = new DataColumn("tong_ps_co_nt", typeof(decimal));
            dtCol.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]));
            dt.Columns.Add(dtCol);

            // NewRow fills each column with its DefaultValue, so adding it gives the single row
            // the report reads.
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }
    }
}

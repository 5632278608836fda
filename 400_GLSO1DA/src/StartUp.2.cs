/*
 * Runs an account report in two steps. Run reads the number formats and the menu's command row,
 * then shows the filter form FrmLoc as a modal dialog. CallGridReport executes the command row's
 * stored procedure and stores its totals table and detail table in the shared dsReport. It shows
 * the detail rows in a FormBrowse grid with three summary lines built from the totals. The grid's
 * F7, CTRL_R and CTRL_L events come back to this class to preview the printed report, rerun the
 * query with the saved parameters, or show the hidden filter form again. All state is passed
 * through static fields, so the refresh path depends on one earlier call with isFirstLoad true.
 */
using System;
using System.Data;
using System.Windows;

using JalroTra;

using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

using SmErrorLib;
using System.ComponentModel;
using System.Windows.Controls;

namespace GLSO1DA
{
    internal class StartUp : StartupBase
    {
        #region -- Biến trong hệ thống --
        public static String tableList = "v_GLSO1DA";
        public static string M_ma_nt0;

        /// <summary>
        /// oBrowse is created once, on the first load; every later refresh rebinds this same grid
        /// instead of building a new one.
        /// </summary>
        public static FormBrowse oBrowse = null, oBrowse_ct = null;
        /// <summary>
        /// Replaced by each query. After CallGridReport it holds tbtong (with its rows emptied),
        /// tbDetail and tableInfo, and oBrowse_F7 passes it to the report.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set to true only after the grid's modal dialog returns. The Closing handler attached in
        /// oBrowse_CTRL_L reads it to decide whether the filter form may really close.
        /// </summary>
        private static bool browseClosed;

        /// <summary>
        /// One command shared across calls. The refresh branch of CallGridReport reuses the
        /// parameters that the first-load branch added to it.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
        #endregion
        #region -- Biến trong form -------
        public static string tk;        //Chứa Tk từ menu bên trái
        /// <summary>
        /// commandInfo is the menu's command row and supplies the procedure name, browse layouts,
        /// titles and report file. cmdcopy is non-null only when that row names a copy menu.
        /// </summary>
        public static DataRow commandInfo, cmdcopy;
        /// <summary>
        /// Stays -1 until the first load assigns it. It chooses the summary layout in
        /// CallGridReport and is passed to ReportManager in oBrowse_F7.
        /// </summary>
        public static int kindStyleReport = -1;

        public static DateTime M_NGAY_KY1;
        public static String M_IP_TIEN;
        public static String M_IP_SL;
        public static String M_IP_TIEN_NT;
        /// <summary>
        /// The g_ fields keep the parameters of the last CallGridReport call so that oBrowse_CTRL_R
        /// and CreateTableInfo can reuse them.
        /// </summary>
        public static String g_tk = string.Empty;
        public static String g_ten_tk = string.Empty;
        public static String g_ten_tk2 = string.Empty;
        public static DateTime g_ctTuNg, g_ctDenNg;
        public static String g_ngMoSo;
        public static string g_chiphi;
        public static String g_ma_dvcs = string.Empty;
        #endregion
       
        /// <summary>
        /// Exceptions from option lookup, command lookup or the modal filter form are caught and
        /// logged below, so a failure ends Run without rethrowing.
        /// </summary>
        public override void Run()
        {
            Namespace = "GLSO1DA";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // When menu_copy is filled, the four browse layouts come from that other menu's
                // command row. fieldShow reads them later under capitalised names, which still
                // match because DataRow name lookup ignores case.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                string cmenu_copy = commandInfo["menu_copy"].ToString().Trim();
                cmdcopy = null;
                if (cmenu_copy != "")
                {
                    cmdcopy = SysFunc.GetCommandInfo(SysObj, cmenu_copy);

                    commandInfo["vbrowse1"] = cmdcopy["vbrowse1"];
                    commandInfo["vbrowse2"] = cmdcopy["vbrowse2"];
                    commandInfo["ebrowse1"] = cmdcopy["ebrowse1"];
                    commandInfo["ebrowse2"] = cmdcopy["ebrowse2"];
                }
                tk = commandInfo["parameter"].ToString();
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // The Vietnamese title (Bar) is used when M_LAN is "V"; any other language
                    // uses Bar2.
                    _frmLoc.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")) ? commandInfo["Bar"].ToString() : commandInfo["Bar2"].ToString());
                    // Blocks until the filter form is closed. On the first load, CallGridReport
                    // closes it itself after the grid dialog ends.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #region -- Hàm trợ giúp --
        /// <summary>
        /// Builds or refreshes the grid. With isFirstLoad true it creates the command, the grid and
        /// its key handlers and shows the grid modally. With false it requeries and rebinds the
        /// existing grid. Both paths expect the procedure to return totals as table 0 with at least
        /// three rows, and detail as table 1.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, object nam, object ctTuNg, object ctDenNg, string ngMoSo, string tk, string ten_tk, string ma_dvcs, int kindReport)
        {
            // From here on, Menu_Id holds the copy menu's id instead of the menu that was opened.
            if (cmdcopy != null)
                Menu_Id = cmdcopy["menu_id"].ToString().Trim(); 
            // The unboxing casts throw unless both dates are non-null DateTime values. For that
            // reason the empty-string branches below never produce "".
            g_ctTuNg = (DateTime)ctTuNg;
            g_ctDenNg = (DateTime)ctDenNg;
            g_tk = tk;
            g_ten_tk = ten_tk;
            g_ma_dvcs = ma_dvcs;

            g_ngMoSo = ngMoSo;
            if (isFirstLoad)
            {
                // The procedure name is joined into the text from the command row. The four values
                // travel as parameters. Dates are sent as eight-digit yyyyMMdd strings.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @ctTuNg, @ctDenNg, @tk, @ma_dvcs";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(ctTuNg.ToString())) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(ctDenNg.ToString())) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@tk", SqlDbType.Char).Value = tk;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
                dsReport = SysObj.ExcuteReader(cmd);

                // The grid gets a copy of the detail table. dsReport keeps its own tbDetail, which
                // the report reads and the F7 filter rewrites.
                var detail = dsReport.Tables[1].Copy();
                var tong = dsReport.Tables[0].Copy();

                // The report and SysFunc's filter helpers find these tables by name, so the names
                // must be set on every query.
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";

                detail.TableName = "tbDetail";
                tong.TableName = "tbtong";

                // CreateTableInfo reads dsReport.Tables[0], so this call must come after dsReport
                // is assigned and before tbtong is cleared further down.
                dsReport.Tables.Add(CreateTableInfo(nam, ctTuNg, ctDenNg, tong).Copy());

                kindStyleReport = kindReport;
                // fieldShow(kind, 0) returns the part of the browse layout string before the '|'.
                oBrowse = new FormBrowse(SysObj, detail.DefaultView, fieldShow(kindStyleReport, 0));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")) ? commandInfo["Bar"].ToString() + ": Tk " + g_tk + " - " + ten_tk : commandInfo["Bar2"].ToString() + ": Account " + g_tk + " - " + ten_tk);
            }
            else
            {
                // The refresh branch relies on the parameters made in the first-load branch.
                // Looking up "@ctTuNg" on a command that never ran the first load would fail.
                dsReport.Tables.Clear();
                cmd.Parameters["@ctTuNg"].Value = (string.IsNullOrEmpty(ctTuNg.ToString())) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters["@ctDenNg"].Value = (string.IsNullOrEmpty(ctDenNg.ToString())) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters["@tk"].Value = tk;
                cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;

                dsReport = SysObj.ExcuteReader(cmd);

                var detail = dsReport.Tables[1].Copy();
                var tong = dsReport.Tables[0].Copy();

                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[0].TableName = "tbtong";

                detail.TableName = "tbDetail";
                tong.TableName = "tbtong";

                dsReport.Tables.Add(CreateTableInfo(nam, ctTuNg, ctDenNg, tong).Copy());

                // Rebinds the existing grid. The first field layout's summary definitions are
                // cleared before UpdateSumaryFields and the AddValueSummary calls below add them
                // again.
                oBrowse.frmBrw.oBrowse.DataSource = detail.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")) ? commandInfo["Bar"].ToString() + ": Tk " + g_tk + " - " + ten_tk : commandInfo["Bar2"].ToString() + ": Account " + g_tk + " - " + ten_tk);
                oBrowse.SetActiveRecord();
            }
            // Only the first-load branch assigns kindStyleReport, so on refresh this layout choice
            // keeps its first value. Layout 1 shows only the base-currency columns; any other
            // value also shows the _nt columns, formatted with M_IP_TIEN_NT.
            if (kindStyleReport == 1)
            {
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { (M_LAN.Equals("V")) ? dsReport.Tables[0].Rows[0]["dien_giai_V"].ToString() : dsReport.Tables[0].Rows[0]["dien_giai_E"].ToString(), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN) });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { (M_LAN.Equals("V")) ? dsReport.Tables[0].Rows[1]["dien_giai_V"].ToString() : dsReport.Tables[0].Rows[1]["dien_giai_E"].ToString(), DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co"]).ToString(M_IP_TIEN) });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { (M_LAN.Equals("V")) ? dsReport.Tables[0].Rows[2]["dien_giai_V"].ToString() : dsReport.Tables[0].Rows[2]["dien_giai_E"].ToString(), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]).ToString(M_IP_TIEN) });
            }
            //Nguyen Te
            else
            {
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { (M_LAN.Equals("V")) ? dsReport.Tables[0].Rows[0]["dien_giai_V"].ToString() : dsReport.Tables[0].Rows[0]["dien_giai_E"].ToString(), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]).ToString(M_IP_TIEN_NT), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]).ToString(M_IP_TIEN_NT) });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { (M_LAN.Equals("V")) ? dsReport.Tables[0].Rows[1]["dien_giai_V"].ToString() : dsReport.Tables[0].Rows[1]["dien_giai_E"].ToString(), DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no_nt"]).ToString(M_IP_TIEN_NT), DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co_nt"]).ToString(M_IP_TIEN_NT) });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { (M_LAN.Equals("V")) ? dsReport.Tables[0].Rows[2]["dien_giai_V"].ToString() : dsReport.Tables[0].Rows[2]["dien_giai_E"].ToString(), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no_nt"]).ToString(M_IP_TIEN_NT), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co_nt"]).ToString(M_IP_TIEN_NT) });
            }
            // Clear removes all rows from tbtong. After this line the totals reach the report only
            // through tableInfo and the grid's summary lines.
            dsReport.Tables["tbtong"].Clear();
           
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "GLSO1DA_1";
                // Modal call. When it returns, browseClosed is set before _frmLoc.Close(), so the
                // Closing handler from oBrowse_CTRL_L lets the form close.
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }

        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Gives 0 for null, for DBNull (whose text is empty) and for any text that does not parse
        /// in the current culture. For example, a DBNull ps_co counts as 0 in the sums in
        /// CreateTableInfo.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal decimalValue = 0;
            if (value != null)
                Decimal.TryParse(value.ToString(), out decimalValue);
            return decimalValue;
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            //Filter dataset start
            ReportManager m_oReport;
            // The report file name comes from the command row. kindStyleReport tells ReportManager
            // which layout is active.
            m_oReport = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            // tbDetail in dsReport is rewritten to match the grid's current filter before the
            // preview. After the preview, ResetFilter restores it, so the next preview starts from
            // the unfiltered rows.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            m_oReport.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Only the report kind and the year are read from the filter form. The dates, tk, its
            // name and ma_dvcs come from the values saved by the last CallGridReport call.
            int kindReport = Convert.ToInt16(_frmLoc.cbmau_bc.Value);
            CallGridReport(false, _frmLoc.txtYear2.Value, g_ctTuNg, g_ctDenNg, g_ngMoSo, g_tk, g_ten_tk, g_ma_dvcs, kindReport);
        }

        /// <summary>
        /// Shows the same filter form again instead of creating a new one. While the grid is open,
        /// its Closing is cancelled and the form is hidden, so the instance and its field values
        /// survive for the next refresh.
        /// </summary>
        public static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.IsFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtTaiKhoan.IsFocus = true;
            _frmLoc.Closing += (ss, ee) =>
            {
                // Every press of CTRL_L attaches one more handler. All of them do the same check,
                // so while the grid is open each close attempt only hides the form.
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// The layout column is chosen by language and kindReport, split on '|', and one part is
        /// returned: part 0 when isDetail is 0, otherwise part 1. For example, "a,b|c,d" gives
        /// "a,b" for 0 and "c,d" for 1. A kindReport other than 0 or 1 returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string returnValue = string.Empty;
            string[] fieldArray = new string[2];
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            string vbrowse1Value = commandInfo["Vbrowse1"].ToString();
                            fieldArray = vbrowse1Value.Split(new char[] { '|' });
                            if (isDetail == 0)
                            {
                                returnValue = fieldArray[0];
                            }
                            else
                            {
                                // A layout string with no '|' makes this index throw.
                                returnValue = fieldArray[1];
                            }
                            break;
                        case 1:
                            string vbrowse2Value = commandInfo["Vbrowse2"].ToString();
                            fieldArray = vbrowse2Value.Split(new char[] { '|' });
                            if (isDetail == 0)
                            {
                                returnValue = fieldArray[0];
                            }
                            else
                            {
                                returnValue = fieldArray[1];
                            }
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            string ebrowse1Value = commandInfo["Ebrowse1"].ToString();
                            fieldArray = ebrowse1Value.Split(new char[] { '|' });
                            if (isDetail == 0)
                            {
                                returnValue = fieldArray[0];
                            }
                            else
                            {
                                returnValue = fieldArray[1];
                            }
                            break;
                        case 1:
                            string ebrowse2Value = commandInfo["Ebrowse2"].ToString();
                            fieldArray = ebrowse2Value.Split(new char[] { '|' });
                            if (isDetail == 0)
                            {
                                returnValue = fieldArray[0];
                            }
                            else
                            {
                                returnValue = fieldArray[1];
                            }
                            break;
                    }
                    break;
            }
            return returnValue;
        }
        /// <summary>
        /// Builds a one-row table named tableInfo that carries the header and total values for the
        /// printed report. Every value is set as a column DefaultValue, and the NewRow at the end
        /// picks all of them up.
        /// </summary>
        public static DataTable CreateTableInfo(object nam, object ctTuNg_, object ctDenNg_, DataTable tong_)
        {
            DataTable table = new DataTable();
            table.TableName = "tableInfo";
            DataColumn column;

            column = new DataColumn("ngay_ct1", typeof(DateTime));
            // ctTuNg_ and ctDenNg_ must be boxed DateTime values, and nam must convert to a 16-bit
            // integer; otherwise these lines throw.
            column.DefaultValue = (DateTime)ctTuNg_;
            table.Columns.Add(column);

            column = new DataColumn("nam", typeof(int));
            column.DefaultValue = Convert.ToInt16(nam);
            table.Columns.Add(column);

            column = new DataColumn("ngay_ct2", typeof(DateTime));
            column.DefaultValue = (DateTime)ctDenNg_;
            table.Columns.Add(column);

            column = new DataColumn("tk", typeof(string));
            column.DefaultValue = g_tk;
            table.Columns.Add(column);

            column = new DataColumn("ten_tk", typeof(string));
            column.DefaultValue = g_ten_tk;
            table.Columns.Add(column);

            column = new DataColumn("ten_tk2", typeof(string));
            column.DefaultValue = g_ten_tk2;
            table.Columns.Add(column);

            column = new DataColumn("NgMoSo", typeof(string));
            column.DefaultValue = g_ngMoSo;
            table.Columns.Add(column);

            column = new DataColumn("title_du_dau_ky", typeof(string));
            // Titles come from the copied totals table tong_. Amounts come from
            // dsReport.Tables[0]. Both must still have rows 0, 1 and 2 at this point.
            column.DefaultValue = tong_.Rows[0]["dien_giai_V"].ToString().Trim().ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("title_du_dau_ky2", typeof(string));
            column.DefaultValue = tong_.Rows[0]["dien_giai_E"].ToString().Trim().ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("tien_du_dau_ky", typeof(decimal));
            // The balance is the sum of the debit and credit cells of row 0. For example, ps_no 0
            // and ps_co 1500 give 1500.
            column.DefaultValue = DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]) + DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]);
            table.Columns.Add(column);

            column = new DataColumn("tien_du_dau_ky_nt", typeof(decimal));
            column.DefaultValue = DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]) + DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]);
            table.Columns.Add(column);

            column = new DataColumn("title_trong_ky_no", typeof(string));
            column.DefaultValue = "Tổng phát sinh nợ:".ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("title_trong_ky_no2", typeof(string));
            column.DefaultValue = "Total debt incurred:".ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("tien_trong_ky_no", typeof(decimal));
            // Row 1 of the totals supplies both period amounts: ps_no for the debit side and ps_co
            // for the credit side, each with its _nt counterpart.
            column.DefaultValue = DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no"]);
            table.Columns.Add(column);

            column = new DataColumn("tien_trong_ky_no_nt", typeof(decimal));
            column.DefaultValue = DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no_nt"]);
            table.Columns.Add(column);

            column = new DataColumn("title_trong_ky_co", typeof(string));
            column.DefaultValue = "Tổng phát sinh có:".ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("title_trong_ky_co2", typeof(string));
            column.DefaultValue = "General arising:".ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("tien_trong_ky_co", typeof(decimal));
            column.DefaultValue = DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co"]);
            table.Columns.Add(column);

            column = new DataColumn("tien_trong_ky_co_nt", typeof(decimal));
            column.DefaultValue = DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co_nt"]);
            table.Columns.Add(column);

            column = new DataColumn("title_du_cuoi_ky", typeof(string));
            // Row 2 of the totals supplies the closing title and its summed amounts, in the same
            // way that row 0 does.
            column.DefaultValue = tong_.Rows[2]["dien_giai_V"].ToString().Trim().ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("title_du_cuoi_ky2", typeof(string));
            column.DefaultValue = tong_.Rows[2]["dien_giai_E"].ToString().Trim().ToUpper();
            table.Columns.Add(column);

            column = new DataColumn("tien_du_cuoi_ky", typeof(decimal));
            column.DefaultValue = DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]) + DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]);
            table.Columns.Add(column);

            column = new DataColumn("tien_du_cuoi_ky_nt", typeof(decimal));
            column.DefaultValue = DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no_nt"]) + DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co_nt"]);
            table.Columns.Add(column);


            // The new row is filled from the DefaultValue set on each column, so this single row
            // carries every value assigned above.
            DataRow row = table.NewRow();
            table.Rows.Add(row);

            return table;
        }
        #endregion
    }
}

/*
 * Runs one report screen. Run reads number formats and period values through SysObj, looks up the
 * command row for Menu_Id and opens the FrmLoc filter dialog. CallGridReport executes that
 * command's stored procedure. It keeps the first result table as three summary rows, shows a copy
 * of the second in a FormBrowse grid, and appends a one-row tableInfo table for printing. Static
 * fields carry state between calls: the g_ fields let Ctrl+R rerun the query, F7 previews the
 * report from dsReport, and Ctrl+L shows the hidden filter dialog again. CallGridReport must run
 * once with isFirstLoad true before any grid key handler fires, since they all use oBrowse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.Data;

using LorlaNor.SM.FormBrowse;


namespace ARSO1B
{
    /// <summary>
    /// All state is static, so every method below reads and writes the same fields; Run is the only
    /// instance member.
    /// </summary>
    internal class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Grid window created on first load and reused by every later refresh and key handler;
        /// null until then.
        /// </summary>
        public static FormBrowse oBrowse;
        public static FormBrowse oBrowse_ct;

        /// <summary>
        /// The filter dialog opened by Run; kept after the grid opens so Ctrl+L and Ctrl+R can
        /// reuse it.
        /// </summary>
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set true only after the grid's modal dialog returns, which lets the Closing handler
        /// added by Ctrl+L stop cancelling and lets _frmLoc really close.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Command-table row for Menu_Id, supplying store_proc, rep_file, titles and browse column
        /// lists; stays null when no row matches, and then Run opens nothing.
        /// </summary>
        public static DataRow commandInfo;

        public static System.DateTime M_NGAY_KY1;
        public static System.DateTime M_NGAY_CT1;
        /// <summary>
        /// Format strings passed to decimal.ToString for the summary amounts; M_IP_TIEN_NT is used
        /// for the _nt columns.
        /// </summary>
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static System.DateTime g_ctTuNg;
        public static System.DateTime g_ctDenNg;

        /// <summary>
        /// After a load this holds the procedure's results renamed tbtong and tbDetail, plus
        /// tableInfo as the third table; F7 hands this whole set to the report.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataSet dsReport_Ct = new DataSet();


        /// <summary>
        /// Shared across calls, which is why the refresh path clears its parameters before adding
        /// them again.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        static SqlCommand cmd_detail = new SqlCommand();
        public static int kindStyleReport = -1; // 1: Bao gio xuong dong, 2: Chi dung 1 dong

        /// <summary>
        /// Last values passed to CallGridReport, kept so Ctrl+R can rerun the query without
        /// reopening the filter.
        /// </summary>
        public static string g_ma_tk = string.Empty;
        public static string g_ma_kh = string.Empty;
        public static string g_chitiet = string.Empty;
        public static int g_goptk = 0;
        public static string g_ma_dvcs = string.Empty;
        public static string g_strFilter = string.Empty;
        public override void Run()
        {
            Namespace = "ARSO1B";

            try
            {
                // Read before the dialog opens because CallGridReport formats every summary amount
                // with these strings.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (System.DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));
                M_NGAY_CT1 = (System.DateTime)(SysObj.GetSysVar("M_NGAY_CT1"));

                // A null row means the menu id has no command entry; nothing is shown and no error
                // is raised.
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    M_LAN = SysObj.GetOption("M_LAN").ToString();
                    
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // M_LAN "V" picks the bar column, any other value bar2; the text goes through
                    // Cat_Dau before becoming the title.
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    // Modal: Run returns only after _frmLoc closes.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure reading options, the command row or showing the dialog is logged
                // here, and Run then returns normally.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Runs the report query and shows or refreshes the grid. With isFirstLoad true it builds
        /// the grid, wires F7, Ctrl+R and Ctrl+L, and shows it modally; with false it rebinds the
        /// existing oBrowse. ctTuNg and ctDenNg must be DateTime values and chitiet must parse as
        /// an int, or the casts and int.Parse throw. kindReport true selects style 1, false style
        /// 2.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, string ma_tk, string ma_kh, object ctTuNg, object ctDenNg, string chitiet,int gop_tk, string ma_dvcs, string filter, bool kindReport)
        {
            g_ma_tk = ma_tk;
            g_ma_kh = ma_kh;
            g_ctTuNg = (DateTime)ctTuNg;
            g_ctDenNg = (DateTime)ctDenNg;
            g_chitiet = chitiet;
            g_goptk = gop_tk;
            g_ma_dvcs = ma_dvcs;
            g_strFilter = filter;
            if (isFirstLoad)
            {
                // The procedure name comes from commandInfo; the eight arguments are bound as
                // named parameters in the order listed.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @ma_tk, @ma_kh, @ctTuNg, @ctDenNg, @chitiet, @Gop_tk, @ma_dvcs, @filter";
                cmd.Parameters.Add("@ma_tk", SqlDbType.Char).Value = ma_tk;
                cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = ma_kh;
                // Dates are sent as yyyyMMdd text; an empty string is sent only when the object's
                // ToString is empty.
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)ctDenNg);
                cmd.Parameters.Add("@chitiet", SqlDbType.Char,5).Value = chitiet;
                cmd.Parameters.Add("@Gop_tk", SqlDbType.Char,5).Value = gop_tk;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char, 5).Value = ma_dvcs;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                // The procedure must return at least two tables: the first with at least three
                // summary rows, the second with the detail rows.
                dsReport = SysObj.ExcuteReader(cmd);

                // The grid binds to this copy, so dsReport's tbDetail stays a separate table for
                // the printed report.
                DataTable _dtCt = dsReport.Tables[1].Copy();

                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";

                _dtCt.TableName = "tbDetail";
                // tableInfo reads dsReport.Tables[0], so it can only be built after the fetch; it
                // becomes the third table.
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());

                // fieldShow and the summary block below branch on this value.
                kindStyleReport = kindReport ? 1 : 2;

                // The column list depends on the style and on whether chitiet parses to 0; e.g.
                // style 1 with chitiet "0" takes the first part of Vbrowse1 or Ebrowse1.
                oBrowse = new FormBrowse(SysObj, _dtCt.DefaultView,fieldShow(kindStyleReport, int.Parse(chitiet)));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Ctrl+L is wired through the Ctrl+R delegate type but to its own handler.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // The grid is read-only; its data changes only when the query is rerun.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                if (M_LAN.Equals("V"))
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString()) + ": Tk " + ma_tk + ", Khach hang " + ma_kh;
                else
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString()) + ": Tk " + ma_tk + ", Customer " + ma_kh;

                oBrowse.SetRowColorByTag("ftag", "1");
            }
            else
            {
                // cmd is static and still holds the previous call's parameters; clearing avoids
                // adding each name a second time.
                cmd.Parameters.Clear();
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @ma_tk, @ma_kh, @ctTuNg, @ctDenNg, @chitiet, @Gop_tk, @ma_dvcs, @filter";
                cmd.Parameters.Add("@ma_tk", SqlDbType.Char).Value = ma_tk;
                cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = ma_kh;
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)ctDenNg);
                cmd.Parameters.Add("@chitiet", SqlDbType.Char, 5).Value = chitiet;
                cmd.Parameters.Add("@Gop_tk", SqlDbType.Char, 5).Value = gop_tk;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char, 5).Value = ma_dvcs;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                dsReport.Tables.Clear();
                 dsReport = SysObj.ExcuteReader(cmd);

                DataTable _dtCt = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                _dtCt.TableName = "tbDetail";

                
                // Queued at Background priority, so it runs only after this call returns to the
                // dispatcher and sees the rebound records; the count check skips an empty result.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if(oBrowse.DataGrid.Records.Count>0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                  
                    
                }), System.Windows.Threading.DispatcherPriority.Background);
                


                if (M_LAN.Equals("V"))
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString()) + ": Tk " + ma_tk + ", Khach hang " + ma_kh;
                else
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString()) + ": Tk " + ma_tk + ", Customer " + ma_kh;

                kindStyleReport = kindReport ? 1 : 2;
                string _strFieldShow = fieldShow(kindStyleReport, int.Parse(chitiet));

                // Rebuilt from the new summary rows and added after dsReport was replaced, giving
                // the same three-table layout as the first load.
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());

                // The layout is rebuilt because the style or chitiet may differ from the last run,
                // which changes the column list.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout oField = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, _strFieldShow, _dtCt);
                oBrowse.DataGrid.FieldLayouts.Add(oField);
                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, _strFieldShow);
                oBrowse.DataGrid.DataSource = _dtCt.DefaultView;
                // Old summary definitions are dropped before UpdateSumaryFields so the sums follow
                // the new layout.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

          
 
            //Tong
            if (kindStyleReport == 1)
            {
                // Rows 0, 1 and 2 of tbtong become three summary lines, so tbtong needs at least
                // three rows. Style 1 fills dien_giai, ps_no and ps_co; style 2 also fills the _nt
                // pair with M_IP_TIEN_NT. M_LAN "V" takes dien_giai, other values dien_giai2. A
                // null or unparsable amount shows as 0 in the given format.
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" },
                         new string[] { dsReport.Tables[0].Rows[0][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(),
                                                DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN)
                                            });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" },
                         new string[] { dsReport.Tables[0].Rows[1][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(),
                                                DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co"]).ToString(M_IP_TIEN)
                                            });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" },
                         new string[] { dsReport.Tables[0].Rows[2][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(),
                                                DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]).ToString(M_IP_TIEN)
                                            });
            }
            else
            {
                //Tong
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                         new string[] { dsReport.Tables[0].Rows[0][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(),
                                                DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]).ToString(M_IP_TIEN_NT),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]).ToString(M_IP_TIEN_NT)
                                            });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                         new string[] { dsReport.Tables[0].Rows[1][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(),
                                                DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no_nt"]).ToString(M_IP_TIEN_NT),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co_nt"]).ToString(M_IP_TIEN_NT)
                                            });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt"  },
                         new string[] { dsReport.Tables[0].Rows[2][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(),
                                                DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]).ToString(M_IP_TIEN),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no_nt"]).ToString(M_IP_TIEN_NT),
                                                 DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co_nt"]).ToString(M_IP_TIEN_NT)
                                            });
            }
          
            // Only the first load shows the grid; a refresh returns straight after rebinding.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "ARSO1B_1";
                // Blocks until the grid window closes.
                oBrowse.ShowDialog();
                // Must be set before _frmLoc.Close(), otherwise a Closing handler added by Ctrl+L
                // cancels the close and only hides the dialog.
                browseClosed = true;
                _frmLoc.Close();
            }
        }

        /// <summary>
        /// Returns 0 for null, for DBNull (its text is empty) and for any text that does not parse;
        /// otherwise the value parsed with the current culture, e.g. "1500.25" gives 1500.25 where
        /// the culture uses a dot separator.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal result = new decimal(0);
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }  
        



        public static void oBrowse_Esc(object sender,EventArgs e) {

        }

        /// <summary>
        /// Previews the printed report from dsReport, using commandInfo's rep_file, the current
        /// style and the last chitiet.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {

            SmReport.ReportManager _report;
                _report = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport, g_chitiet);
            // Empties the rows of table 0 (tbtong). tbDetail is then passed with the grid to
            // DSCopyWithFilter, and ResetFilter is called on the same table once the preview
            // returns.
            dsReport.Tables[0].Clear();
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            _report.Preview(dsReport);
            LorlaNor.SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        /// <summary>
        /// This reopens the same filter dialog as a re-filter rather than a first load. While the
        /// grid is open, closing is cancelled and the window is hidden instead. This keeps _frmLoc alive for later Ctrl+L
        /// presses and for Ctrl+R reading cbMau_bc.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e) {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;

            // Focus is set at Background priority, so it is applied after the window has become
            // visible.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtTk.IsFocus = true;

            }), System.Windows.Threading.DispatcherPriority.Background);

            // browseClosed is read when the window closes, not when the handler is added, so the
            // same handler lets the final close through after the grid returns.
            _frmLoc.Closing += new CancelEventHandler((ss, ee) =>
                {
                    if (browseClosed) return;
                    ee.Cancel = true;
                    _frmLoc.Visibility = Visibility.Hidden;
                });
        }
        /// <summary>
        /// Reruns the query with the stored g_ values and takes only the style afresh from
        /// cbMau_bc. Its Value text must read as "True" or "False" in any case, or bool.Parse
        /// throws.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e) {
            
            bool kindReport =true;
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            CallGridReport(false, g_ma_tk, g_ma_kh, g_ctTuNg, g_ctDenNg, g_chitiet, g_goptk, g_ma_dvcs, g_strFilter, kindReport);
        }
       
        /// <summary>
        /// Returns the grid column list for a style (1 or 2) and a detail flag. The column is
        /// chosen by language, Vbrowse for "V" and Ebrowse otherwise, then split on '|'. isDetail 0
        /// takes part 0 and any other value takes part 1; e.g. "a,b|a,b,c" with isDetail 1 gives
        /// "a,b,c". A style other than 1 or 2 returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport,int isDetail) {
            string result = string.Empty;
            string[] _data = new string[2];
            // Read afresh and upper-cased here, so "v" also counts as "V", unlike the
            // case-sensitive M_LAN checks elsewhere.
            string _stLAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            DataRow _dtother = commandInfo;
            //Doi voi truong hop combine cac Mau tk khac nhau thi dua vao Parameter
            if (!string.IsNullOrEmpty(commandInfo["parameter"].ToString().Trim()))
            {
                // A non-empty parameter names another menu_id whose command row supplies the
                // column lists; if no such row exists, commandInfo is kept.
                SqlCommand _cmdOthers = new SqlCommand("SELECT * FROM command WHERE menu_id = @menu_id");
                _cmdOthers.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = commandInfo["parameter"].ToString().Trim();
                DataSet _dsOthers = SysObj.ExcuteReader(_cmdOthers);
                if (_dsOthers.Tables[0].Rows.Count > 0)
                    _dtother = _dsOthers.Tables[0].Rows[0];
            }
            switch (_stLAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            // The text must contain a '|' when isDetail is not 0, otherwise
                            // _data[1] is out of range.
                            _data = _dtother["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = _data[0];
                            }
                            else
                            {
                                result = _data[1];
                            }
                            break;
                        case 2:
                            _data = _dtother["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = _data[0];
                            }
                            else
                            {
                                result = _data[1];
                            }
                            break;
                    }

                    break;

                default:

                    switch (kindReport)
                    {
                        case 1:
                            _data = _dtother["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = _data[0];
                            }
                            else
                            {
                                result = _data[1];
                            }
                            break;
                        case 2:
                            _data = _dtother["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                result = _data[0];
                            }
                            else
                            {
                                result = _data[1];
                            }
                            break;
                    }
                    break;

            }
            return result;
        }



        /// <summary>
        /// Builds a one-row table of header and balance values for the printed report. Every value
        /// is set as a column DefaultValue, so the single row added at the end picks them all up.
        /// It reads FrmLoc's static fields and dsReport.Tables[0], so the summary rows must already
        /// be loaded.
        /// </summary>
        public static DataTable CreateTableInfo(object ctTuNg, object ctDenNg) {
            DataTable _dtMaster = new DataTable();
            _dtMaster.TableName = "tableInfo";

            // Heading text with both dates formatted as dd-MM-yyyy.
            var _ctNgDenNg = "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg) + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            DataColumn _new;
            _new = new DataColumn("ctNgDenNg", typeof(string));
            _new.DefaultValue = _ctNgDenNg;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ngay_ct1", typeof(DateTime));
            _new.DefaultValue = (DateTime)ctTuNg;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ngay_ct2", typeof(DateTime));
            _new.DefaultValue = (DateTime)ctDenNg;
            _dtMaster.Columns.Add(_new);
            _new = new DataColumn("tk", typeof(string));
            _new.DefaultValue = FrmLoc.tk;
            _dtMaster.Columns.Add(_new);

            
            _new = new DataColumn("kh", typeof(string));
            _new.DefaultValue = FrmLoc.kh;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ten_tk", typeof(string));
            _new.DefaultValue = FrmLoc.ten_tk;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ten_tk2", typeof(string));
            _new.DefaultValue = FrmLoc.ten_tk2;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ten_kh", typeof(string));
            _new.DefaultValue = FrmLoc.ten_kh;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ten_kh2", typeof(string));
            _new.DefaultValue = FrmLoc.ten_kh2;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("titlekhachhang", typeof(string));
            _new.DefaultValue = FrmLoc.title_khachhang;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("titletaikhoan", typeof(string));
            _new.DefaultValue = FrmLoc.title_taikhoan;
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ten_so_du_dk", typeof(string));
            _new.DefaultValue = dsReport.Tables[0].Rows[0]["dien_giai"].ToString().Trim().ToUpper();
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ten_so_du_dk2", typeof(string));
            _new.DefaultValue = dsReport.Tables[0].Rows[0]["dien_giai2"].ToString().Trim().ToUpper();
            _dtMaster.Columns.Add(_new);

            // Amounts are stored as absolute values, e.g. a ps_no of -1500 becomes 1500. Row 0
            // fills the ndu_dau_ky columns, row 2 the ndu_cuoi_ky columns and row 1 the tong_ps
            // columns.
            _new = new DataColumn("ndu_dau_ky_no", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ndu_dau_ky_co", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ndu_dau_ky_no_nt", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ndu_dau_ky_co_nt", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ten_so_du_ck", typeof(string));
            _new.DefaultValue = dsReport.Tables[0].Rows[2]["dien_giai"].ToString().Trim().ToUpper();
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ten_so_du_ck2", typeof(string));
            _new.DefaultValue = dsReport.Tables[0].Rows[2]["dien_giai2"].ToString().Trim().ToUpper();
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ndu_cuoi_ky_no", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ndu_cuoi_ky_co", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ndu_cuoi_ky_no_nt", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no_nt"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("ndu_cuoi_ky_co_nt", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co_nt"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("tong_ps_no", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("tong_ps_co", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("tong_ps_no_nt", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no_nt"]));
            _dtMaster.Columns.Add(_new);

            _new = new DataColumn("tong_ps_co_nt", typeof(decimal));
            _new.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co_nt"]));
            _dtMaster.Columns.Add(_new);
            
            
            // NewRow takes each column's DefaultValue, which is how every value above reaches the
            // row.
            DataRow _row = _dtMaster.NewRow();
            _dtMaster.Rows.Add(_row);
            return _dtMaster;
        }
    }
}

/*
 * Runs a general-ledger style report in WPF and its drill-down windows. Show reads command
 * metadata and system options, shows FilterWindow over a one-row filter table, and has GenSql
 * build a stored-procedure command from the dialog. It runs that command into dsGlcd1dv and opens
 * a FormBrowse grid on its first table, with totals taken from its second table. Key and toolbar
 * handlers open further FormBrowse windows from ad-hoc SQL over ct00, keyed on the active row's tk
 * and ma_dvcs. Most state is static and shared between handlers, so GenSql must run before any
 * drill-down or refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Diagnostics;

namespace Glcd1dv
{
    /// <summary>
    /// Entry class started through StartupBase. Run is the only entry shown. Almost every field is
    /// static, so the filter values, the current query and the last drilled account stay visible to
    /// every handler for the life of the process.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Single-row table used as the FilterWindow DataContext, so the dialog edits row 0 in
        /// place. Show adds its columns. Because the table is static, a second Show in the same
        /// process would add the same column names again and throw. After the query runs it is
        /// appended to dsGlcd1dv, and oBrowse_CTRL_R moves it on to each new result set.
        /// </summary>
        static private readonly DataTable dtFilter = new DataTable("Filter");

        /// <summary>
        /// Result of cmdQuery. Tables[0] feeds the main grid. Tables[1] holds the rows that GetSum,
        /// UpdateSummary and the F7 totals row sum per ma_dvcs. dtFilter is appended after them.
        /// oBrowse_CTRL_R replaces the whole set.
        /// </summary>
        static private DataSet dsGlcd1dv;
        /// <summary>
        /// Command metadata row. The code reads Title/Title2, Vbrowse1/2 and Ebrowse1/2
        /// (pipe-separated browse names), store_proc (two procedure names split on '|') and
        /// rep_file.
        /// </summary>
        static private DataRow drCommandInfo;
        private FormBrowse oBrowse = null;
        /// <summary>
        /// Kept in fields rather than locals so that detail_F5 and dv_F5 can read the active record
        /// of the window that raised them.
        /// </summary>
        static private FormBrowse detailCtrlF5 = null;
        static private FormBrowse detailShiftF5 = null;
        /// <summary>
        /// Default that Show overwrites from option M_MA_NT0 before any caption reads it.
        /// </summary>
        static public string BaseCurrencyCode = "VND";
        /// <summary>
        /// Result table shared by oBrowse_CTRL_F5 and OnShiftF5. Whichever ran last owns it.
        /// </summary>
        static private DataTable dataDetailCtrlF5 = null;
        static private DataTable dtInfo = null;
        static public string LoaiSc = "0";
        /// <summary>
        /// Account of the row last drilled with Ctrl+F5 or OnShiftF5. detail_F5 and dv_F5 reuse it,
        /// so they must run after one of those.
        /// </summary>
        static private string tk = "";
        static private string madvcsCtrlF5 = "";
        /// <summary>
        /// Starts as "%". GenSql replaces it with the trimmed filter text, which Show checks for a
        /// comma to decide whether to select the total row.
        /// </summary>
        static public string Ma_dvcs = "%";
        /// <summary>
        /// Built by GenSql and executed again, unchanged, by oBrowse_CTRL_R, so a refresh repeats
        /// the last filter values.
        /// </summary>
        static private SqlCommand cmdQuery;
        private FilterWindow loc;
        /// <summary>
        /// Browse names from drCommandInfo split on '|'. Index 0 is the main grid, 1 the F5 detail
        /// windows, 2 the Ctrl+F5 window, 3 dv_F5 and 4 OnShiftF5, so the metadata must supply at
        /// least five parts for every window to open.
        /// </summary>
        static string[] sFieldArrays;
        /// <summary>
        /// .NET numeric format strings from system options, passed to ToString and embedded in
        /// "{0:...}" summary formats.
        /// </summary>
        static private string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl;
        static private string sNum_separator;
        /// <summary>
        /// Seeded from system variables in Show, then overwritten by GenSql from the filter window.
        /// Every drill-down query embeds them as yyyyMMdd literals.
        /// </summary>
        static private DateTime _ngay_ct1, _ngay_ct2;
        static private bool iscdkt = false;

        /// <summary>
        /// Zero picks Vbrowse1/Ebrowse1 and leaves out the *_nt summary rows. Non-zero picks the
        /// "2" browse names and adds them. Show resets it to 0 after each query.
        /// </summary>
        int nMau_bc_nt = 0;

        /// <summary>
        /// Sets the namespace on the base class before Show, then opens the menu item identified by
        /// StartupBase.Menu_Id.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Glcd1dv";
            Show(JalroTra.StartupBase.Menu_Id);
        }

        /// <summary>
        /// This and the caption properties below return Vietnamese text when M_LAN is "V" and
        /// English for any other value, read at the moment the caption is requested.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Ngoại tệ";
                else
                    return "Fc";
            }
        }

        /// <summary>
        /// Built on each read, so it shows the BaseCurrencyCode that Show loaded, or "VND" before
        /// that.
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Mẫu " + BaseCurrencyCode + "/Ngoại tệ";
                else
                    return "Report form " + BaseCurrencyCode + "/FC";
            }
        }

        public static string Bu_truct0
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Tính theo từng mã khách (có thể dư 2 vế)";
                else
                    return "According to each customer code (can balance two sides)";
            }
        }

        public static string Bu_truct1
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Tính theo cả tài khoản (dư 1 vế)";
                else
                    return "According to the account (balance 1 sides)";
            }
        }

        public static string OffsetSubAccountsByCustomer
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Cộng và bù trừ theo mã khách của các tk cấp dưới";
                else
                    return "Public and clearing customer account code of subordinates";
            }
        }

        public static string AggregateSubAccounts
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Cộng theo tk cấp dưới (không bù trừ theo mã khách)";
                else
                    return "Account aggregation subodinates (not clearing upon client code)";
            }
        }

        public static string OffsetSubAccounts
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Bù trừ theo tk cấp dưới (dư 1 vế)";
                else
                    return "Offset by account lower level (balance 1 sides)";
            }
        }

        /// <summary>
        /// Filled from system variable M_NGAY_KY1 as the last read of the try block in Show. If any
        /// earlier read throws, it keeps default(DateTime).
        /// </summary>
        public static DateTime M_ngay_ct0;
        #region Events
        
        /// <summary>
        /// Drives the whole report: load metadata, build dtInfo and dtFilter, show the filter
        /// dialog, run cmdQuery, then configure and show the main grid modally. Each failure point
        /// returns before the grid is built.
        /// </summary>
        private void Show(string id)
        {
            // The metadata row is needed by every later step (titles, browse names, procedure
            // names), so nothing runs without it.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, id);
            BaseCurrencyCode = (string)JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0");
            // When hosted inside ZalnoVel the report returns control to the host; otherwise it
            // closes the application. The same pattern is used after every early exit.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    System.Windows.Application.Current.Shutdown();
                }

                return;
            }

            // One-row header table later copied into the F7 report DataSet. The row is added empty
            // here so that code after the query can write Rows[0] directly.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("tk", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT2"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD2"));
            dtInfo.Rows.Add(dtInfo.NewRow());

            // Any failing cast or read stops the block at that point and is swallowed. The fields
            // after it keep their previous values (null strings, default dates), and the
            // formatting calls that use them later inherit those values.
            try
            {
                _ngay_ct1 = (DateTime) JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_CT1");
                _ngay_ct2 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_CT2");
                sNum_separator = (string)JalroTra.StartupBase.SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_SL");
                M_ngay_ct0 = (DateTime) JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            }
            catch { }

            // Columns must stay in this order, because the Rows.Add call below passes values by
            // position: ngay_ct1, ngay_ct2, bu_truct, bu_tru, mau_bc.
            dtFilter.Columns.AddRange(new[]
                {
                    new DataColumn("ngay_ct1", typeof (DateTime)),
                    new DataColumn("ngay_ct2", typeof(DateTime))
                });

            dtFilter.Columns.AddRange(new[]
                {
                    new DataColumn("bu_truct", typeof (int))
                });
            
            dtFilter.Columns.AddRange(new[]
                {
                    new DataColumn("bu_tru", typeof (int))
                });

            dtFilter.Columns.AddRange(new[]
                {
                    new DataColumn("mau_bc", typeof (int))
                });

            // Seeds the dialog with the system date range, 0 for both bu_* options and 1 for
            // mau_bc.
            dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, 0, 0, 1);

            // The dialog gets this instance through Xuly, edits dtFilter through DataContext, and
            // is kept in loc so that GenSql and Ctrl+L can reach its controls afterwards.
            loc = new FilterWindow();
            loc.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            loc.Xuly = this;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = JalroTra.StartupBase.SysObj;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (JalroTra.StartupBase.M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            SysFunc.LoadIcon(loc);

            // ShowDialog returns bool?, and the cast treats false as a cancel. A null result would
            // make the cast throw rather than return.
            if (!(bool)loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    System.Windows.Application.Current.Shutdown();
                }

                return;
            }

            // Must follow the dialog, because GenSql reads the dialog's dates, unit text and
            // checkbox.
            GenSql();

            dsGlcd1dv = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);

            if (dsGlcd1dv == null || dsGlcd1dv.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    System.Windows.Application.Current.Shutdown();
                }

                return;
            }

            // Reset on every run, so the browse-name choice and UpdateSummary use the
            // base-currency layout.
            nMau_bc_nt = 0;

            // A DataTable belongs to at most one DataSet, so from here on the static dtFilter
            // lives inside dsGlcd1dv.
            dsGlcd1dv.Tables.Add(dtFilter);

            dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
            dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;
            dtInfo.Rows[0]["M_TEN_KTT"] = JalroTra.StartupBase.SysObj.GetOption("M_TEN_KTT").ToString();
            dtInfo.Rows[0]["M_TEN_KTT2"] = JalroTra.StartupBase.SysObj.GetOption("M_TEN_KTT2").ToString();
            dtInfo.Rows[0]["M_TEN_GD"] = JalroTra.StartupBase.SysObj.GetOption("M_TEN_GD").ToString();
            dtInfo.Rows[0]["M_TEN_GD2"] = JalroTra.StartupBase.SysObj.GetOption("M_TEN_GD2").ToString();

            // Picks the browse name list by language and report type. For example, "a|b|c|d|e"
            // splits into five entries, where "a" opens the main grid.
            if (JalroTra.StartupBase.M_LAN == "V")
            {
                if(nMau_bc_nt == 0) {
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                }
                else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else {
                if (nMau_bc_nt == 0) {
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                }
                else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }

            var fileRp = sFieldArrays[0];
            oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, dsGlcd1dv.Tables[0].DefaultView, fileRp);
            // F5 is also caught by frmBrw_PreviewKeyDown. _browser_F5 ignores calls with a
            // non-null sender, so only the key-down path opens the detail.
            oBrowse.F5 += _browser_F5;
            oBrowse.CTRL_F5 += oBrowse_CTRL_F5;
            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            oBrowse.frmBrw.PreviewKeyUp += frmBrw_PreviewKeyUp;

            oBrowse.F7 += _browser_F7;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.CTRL_L += oBrowse_CTRL_L;
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.DataGrid.RecordFilterChanged += DataGrid_RecordFilterChanged;

            // Adds a button that runs the same handler as Ctrl+F5. Insert at index 3 needs the
            // toolbar to already hold at least three items.
            var item = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (item != null)
            {
                var bar = item as System.Windows.Controls.ToolBar;
                ToolBarButton cmdXemct = new ToolBarButton();
                cmdXemct.BorderBrush = Brushes.Transparent;
                cmdXemct.Name = "btnXemct";
                cmdXemct.Text = "Ps theo tk đối ứng";
                cmdXemct.ToolTip = "Ctrl + F5";
                cmdXemct.ImagePath = "Images\\View.png";
                cmdXemct.Click += newButton_Click;
                bar.Items.Insert(3, cmdXemct);
            }

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (JalroTra.StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            //Them tong
            oBrowse.DataGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Ma_dvcs.IndexOf(',') > 0)
                {
                    try
                    {
                        oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals,
                            JalroTra.StartupBase.M_LAN == "V" ? "TỔNG" : "TOTAL"));
                        UpdateSummary(JalroTra.StartupBase.M_LAN == "V" ? "TỔNG" : "TOTAL");
                    }
                    catch (Exception) { }
                }
                else if (dsGlcd1dv.Tables[1].Rows.Count > 0)
                {
                    UpdateSummary(dsGlcd1dv.Tables[1].Rows[0]["ma_dvcs"].ToString());
                }

            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            oBrowse.frmBrw.LanguageID = "Glcd1dvBrowse";
            // Blocks until the grid closes. Only then does the process shut down when it is not
            // hosted.
            oBrowse.ShowDialog();

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Turns the dialog state into cmdQuery and refreshes the static dates and Ma_dvcs that the
        /// drill-down queries reuse. It must run after the filter dialog has closed with OK.
        /// </summary>
        public void GenSql()
        {
            // Round-trips the dialog values through their string form, so they must format as
            // parseable dates in the current culture.
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            Ma_dvcs = loc.txtMaDVCS.Text.Trim();

            var bu_tru = dtFilter.Rows[0]["bu_tru"];
            var bu_truct = dtFilter.Rows[0]["bu_truct"];

            bool? lblgccdkt = loc.lblgccdkt.IsChecked;
            // A checked box selects the second procedure name and adds @mau_bc. That branch passes
            // the untrimmed unit text, while the other passes the trimmed Ma_dvcs.
            if (lblgccdkt ?? false)
            {
                iscdkt = true;
                // store_proc must contain at least one '|' for index 1 to exist. For example,
                // "p1|p2" runs p2 here and p1 in the other branch.
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split(new char[] { '|' })[1]);
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text;
                // report type
                cmdQuery.Parameters.Add("@mau_bc", SqlDbType.VarChar).Value = (loc.cboChon_mau.SelectedItem as DataRowView)["file_maubc"].ToString().Trim();
                cmdQuery.Parameters.Add("@Lang", SqlDbType.VarChar).Value = JalroTra.StartupBase.M_LAN;
            }
            else
            {
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split(new char[] {'|'})[0]);
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
                cmdQuery.Parameters.Add("@Lang", SqlDbType.VarChar).Value = JalroTra.StartupBase.M_LAN;
            }
        }

        /// <summary>
        /// Reopens the filter window without creating a new one, so it keeps its earlier values.
        /// Focus is queued at Background priority so it lands after the window has become visible.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txtNgay_ct1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Uses only the first condition of the ma_dvcs column filter. When the user clears the
        /// filter, an empty string is passed, and UpdateSummary totals all rows.
        /// </summary>
        void DataGrid_RecordFilterChanged(object sender, RecordFilterChangedEventArgs e)
        {
            string ma_dvcs = "";
            if(oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions.Count > 0)
            {
                ma_dvcs = (oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions[0] as ComparisonCondition).Value.ToString();
            }
            
            UpdateSummary(ma_dvcs);
        }

        /// <summary>
        /// Builds a RowFilter for the grid's DataView from the dialog. The checks run in order and
        /// each one replaces the previous text, so rdoBac wins over rdoTk, which wins over rdoSc.
        /// For example, rdoBac with "2" and rdoTkCt gives "bac_tk &lt;=2 AND loai_tk = 1". An empty
        /// result clears the filter.
        /// </summary>
        void oBrowse_F11(object sender, EventArgs e)
        {
            var frm = new AccountFilterDialog();
            if (JalroTra.StartupBase.M_LAN != "V") frm.Title = "Filter";
            SysFunc.LoadIcon(frm);

            if (!(bool)frm.ShowDialog())
            {
                return;
            }

            string filterKC = "";
            if ((bool)frm.rdoSc.IsChecked && frm.txtSc.Text.Trim() == "1")
            {
                filterKC = "tk_sc=" + frm.txtSc.Text;
            }
            if ((bool)frm.rdoTk.IsChecked)
            {
                filterKC = "tk LIKE '" + frm.txtTk.Text.Trim() + "%'";
            }
            if ((bool)frm.rdoBac.IsChecked)
            {
                filterKC = "bac_tk <=" + frm.txtBac.Text;
                if ((bool)frm.rdoTkCt.IsChecked)
                    filterKC += " AND loai_tk = 1";
            }
            (oBrowse.DataGrid.DataSource as DataView).RowFilter = filterKC;   
        }

        /// <summary>
        /// Runs the F5 detail only for an unmodified F5. The null sender is what lets _browser_F5
        /// through its guard.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F5)
            {
                this._browser_F5(null, null);
            }
        }

        void dvButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnShiftF5();
        }

        void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                Key key = e.Key;
            }
        }

        /// <summary>
        /// Sets the RowFilter on Tables[1] first, because GetSum sums that view. It then rebuilds
        /// every summary row. For example, with ma_dvcs "A", each pair is the sum over the
        /// Tables[1] rows whose ma_dvcs is 'A', and an empty value sums all rows.
        /// </summary>
        private void UpdateSummary(string ma_dvcs)
        {
            if (string.IsNullOrEmpty(ma_dvcs))
            {
                dsGlcd1dv.Tables[1].DefaultView.RowFilter = "";
            }
            else
            {
                dsGlcd1dv.Tables[1].DefaultView.RowFilter = string.Format("ma_dvcs = '{0}'", ma_dvcs);
            }

            // Cleared first, so repeated calls from filter changes or refresh replace the totals
            // instead of stacking new rows under the old ones.
            oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.AddValueSummary(new[] { "ma_dvcs" },
                                    new[]
                                        {
                                            JalroTra.StartupBase.M_LAN == "V"
                                                ? "Tổng cộng:"
                                                : "Total:"
                                        });

            oBrowse.AddValueSummary(new[] { "no_dk", "co_dk" },
                                    new[]
                                        {
                                            GetSum("no_dk").ToString(sIp_tien),
                                            GetSum("co_dk").ToString(sIp_tien)
                                        });

            oBrowse.AddValueSummary(new[] { "ps_no", "ps_co" },
                                    new[]
                                        {
                                            GetSum("ps_no").ToString(sIp_tien),
                                            GetSum("ps_co").ToString(sIp_tien)
                                        });

            oBrowse.AddValueSummary(new[] { "no_ck", "co_ck" },
                                    new[]
                                        {
                                            GetSum("no_ck").ToString(sIp_tien),
                                            GetSum("co_ck").ToString(sIp_tien)
                                        });

            oBrowse.AddValueSummary(new[] { "no_dn", "co_dn" },
                                    new[]
                                        {
                                            GetSum("no_dn").ToString(sIp_tien),
                                            GetSum("co_dn").ToString(sIp_tien)
                                        });

            oBrowse.AddValueSummary(new[] { "ps_no1", "ps_co1" },
                                    new[]
                                        {
                                            GetSum("ps_no1").ToString(sIp_tien),
                                            GetSum("ps_co1").ToString(sIp_tien)
                                        });

            oBrowse.AddValueSummary(new[] { "lk_no", "lk_co" },
                                    new[]
                                        {
                                            GetSum("lk_no").ToString(sIp_tien),
                                            GetSum("lk_co").ToString(sIp_tien)
                                        });

            // The *_nt pairs appear only for a non-zero nMau_bc_nt and use the same sIp_tien
            // format as the base amounts.
            if (nMau_bc_nt != 0)
            {
                oBrowse.AddValueSummary(new[] { "no_dk_nt", "co_dk_nt" },
                                        new[]
                                            {
                                                 GetSum("no_dk_nt").ToString(sIp_tien),
                                                 GetSum("co_dk_nt").ToString(sIp_tien)
                                            });

                oBrowse.AddValueSummary(new[] { "ps_no_nt", "ps_co_nt" },
                                        new[]
                                            {
                                                 GetSum("ps_no_nt").ToString(sIp_tien),
                                                 GetSum("ps_co_nt").ToString(sIp_tien)
                                            });

                oBrowse.AddValueSummary(new[] { "no_ck_nt", "co_ck_nt" },
                                        new[]
                                            {
                                                 GetSum("no_ck_nt").ToString(sIp_tien),
                                                 GetSum("co_ck_nt").ToString(sIp_tien)
                                            });

                oBrowse.AddValueSummary(new[] { "no_dn_nt", "co_dn_nt" },
                                        new[]
                                            {
                                                 GetSum("no_dn_nt").ToString(sIp_tien),
                                                 GetSum("co_dn_nt").ToString(sIp_tien)
                                            });

                oBrowse.AddValueSummary(new[] { "ps_no_nt1", "ps_co_nt1" },
                                        new[]
                                            {
                                                 GetSum("ps_no_nt1").ToString(sIp_tien),
                                                 GetSum("ps_co_nt1").ToString(sIp_tien)
                                            });

                oBrowse.AddValueSummary(new[] { "lk_no_nt", "lk_co_nt" },
                                        new[]
                                            {
                                                 GetSum("lk_no_nt").ToString(sIp_tien),
                                                 GetSum("lk_co_nt").ToString(sIp_tien)
                                            });
            }
        }

        /// <summary>
        /// Hooks RecordsInViewChanged once and then unsubscribes from Loaded, so reloading the grid
        /// does not add a second handler. On each change it walks every top-level record and sets
        /// bold when the row's "bold" column reads "1", resetting it otherwise. Records without a
        /// presenter (not realized) are skipped.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = sender as BasicGridView;
            grid.RecordsInViewChanged += delegate(object s, RecordsInViewChangedEventArgs args)
                {
                    for (int i = 0; i < grid.Records.Count; ++i)
                    {
                        DataRecord record = grid.Records[i] as DataRecord;
                        if (record != null)
                        {
                            RecordPresenter presenter = RecordPresenter.FromRecord(record);
                            if (presenter != null)
                            {
                                if (record.RecordType == RecordType.DataRecord)
                                {
                                    if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                    {
                                        presenter.FontWeight = FontWeights.Bold;
                                    }
                                    else
                                    {
                                        presenter.FontWeight = FontWeights.Normal;
                                    }
                                }
                            }
                        }
                    }
                };
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Toolbar entry point, sharing the Ctrl+F5 path with null arguments.
        /// </summary>
        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_CTRL_F5(null, null);
        }

        /// <summary>
        /// Opens activity for the active main-grid row grouped by tk_du, with opening and closing
        /// balances taken from that row. Group and summary rows are skipped by the guard. It stores
        /// tk and madvcsCtrlF5 for detail_F5.
        /// </summary>
        private void oBrowse_CTRL_F5(object sender, EventArgs e)
        {
            var strFileName = sFieldArrays[2];

            if (oBrowse.DataGrid.ActiveRecord == null || oBrowse.DataGrid.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            DataRow row = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            tk = row["tk"].ToString().Trim();

            var madvcs = row["ma_dvcs"].ToString().Trim();
            // The total row carries a label instead of a unit, so the filter's Ma_dvcs is used.
            // Both language labels are checked here.
            if (madvcs == "TỔNG" || madvcs == "TOTAL") madvcs = Ma_dvcs;
            madvcsCtrlF5 = madvcs;

            // Sums ct00 per tk_du for accounts starting with @tk, through #tmp so that IDENTITY
            // can number the rows as stt. Dates go into the text as yyyyMMdd literals, while tk
            // and ma_dvcs go as parameters, with @ma_dvcs and ',' passed to dbo.InList.
            var strSql = "SELECT IDENTITY(INT,1,1) as stt, c.tk_du, MAX(d.ten_tk) ten_tk," +
                "MAX(d.ten_tk2) ten_tk2,  SUM(c.ps_no) ps_no, SUM(c.ps_no_nt) ps_no_nt, "
                + " SUM(c.ps_co) ps_co, SUM(c.ps_co_nt) ps_co_nt "
                + "INTO #tmp FROM ct00 c LEFT JOIN dmtk d on c.tk_du = d.tk "
                + "WHERE c.ngay_ct BETWEEN '{0}' AND '{1}' AND c.tk LIKE @tk + '%' AND dbo.InList(ma_dvcs, @ma_dvcs, ',') = 1 "
                + "  GROUP BY c.tk_du; SELECT * FROM #tmp";
            strSql = string.Format(strSql,
                _ngay_ct1.ToString("yyyyMMdd"),
                _ngay_ct2.ToString("yyyyMMdd"));

            var cmdDetail = new SqlCommand(strSql);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcs;

            dataDetailCtrlF5 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];
            detailCtrlF5 = new FormBrowse(JalroTra.StartupBase.SysObj, dataDetailCtrlF5.DefaultView, strFileName);
            detailCtrlF5.F5 += detail_F5;

            detailCtrlF5.frmBrw.EscToClose = true;
            detailCtrlF5.frmBrw.ShowInTaskbar = false;
            SysFunc.LoadIcon(detailCtrlF5.frmBrw);
            detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau("Tổng hợp ps theo tài khoản đối ứng của tk " + tk);
            if (JalroTra.StartupBase.M_LAN != "V") detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau("Detail of Ref. account " + tk);

            // DataTable.Compute returns DBNull when the table has no rows. These objects go into
            // the summaries unchanged.
            var nPs_no = dataDetailCtrlF5.Compute("SUM(ps_no)", "");
            var nPs_co = dataDetailCtrlF5.Compute("SUM(ps_co)", "");
            var nPs_no_nt = dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "");
            var nPs_co_nt = dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "");

            // Balances come from oBrowse's active record through GetDu, so they describe the row
            // that was active when the window opened.
            decimal nNo_dk = GetDu("no_dk"), nCo_dk = GetDu("co_dk"), nNo_ck = GetDu("no_ck"), nCo_ck = GetDu("co_ck");
            decimal nNo_dk_nt = 0, nCo_dk_nt = 0, nNo_ck_nt = 0, nCo_ck_nt = 0;
            if (nMau_bc_nt != 0)
            {
                nNo_dk_nt = GetDu("no_dk_nt");
                nCo_dk_nt = GetDu("co_dk_nt");
                nNo_ck_nt = GetDu("no_ck_nt");
                nCo_ck_nt = GetDu("co_ck_nt");
            }

            // Nets each pair onto one side. For example, no_dk 500 and co_dk 200 give nNo_dk 300
            // and nCo_dk 0, while no_dk 100 and co_dk 400 give -300, which becomes nCo_dk 300 and
            // nNo_dk 0. A zero net leaves both at 0, and the caption then names neither side.
            nNo_dk -= nCo_dk;
            nNo_ck -= nCo_ck;
            nNo_dk_nt -= nCo_dk_nt;
            nNo_ck_nt -= nCo_ck_nt;

            if (nNo_dk > 0)
            {
                nCo_dk = 0;
            }
            else
            {
                nCo_dk = -nNo_dk;
                nNo_dk = 0;
            }

            if (nNo_ck > 0)
            {
                nCo_ck = 0;
            }
            else
            {
                nCo_ck = -nNo_ck;
                nNo_ck = 0;
            }

            if (nNo_dk_nt > 0)
            {
                nCo_dk_nt = 0;
            }
            else
            {
                nCo_dk_nt = -nNo_dk_nt;
                nNo_dk_nt = 0;
            }

            if (nNo_ck_nt > 0)
            {
                nCo_ck_nt = 0;
            }
            else
            {
                nCo_ck_nt = -nNo_ck_nt;
                nNo_ck_nt = 0;
            }

            // The first three definitions put text captions under the name column, and the rest
            // put amounts under ps_no/ps_co (or the *_nt pair). Each Key must be unique within the
            // layout.
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = (JalroTra.StartupBase.M_LAN == "V" ? "Số dư " + (nNo_dk > 0 ? "nợ " : (nCo_dk > 0 ? "có " : "")) + "đầu kỳ:" : (nNo_dk > 0 ? "Opening debit balance" : (nCo_dk > 0 ? "Opening credit balance:" : "Opening balance:"))) },
                Key = "tcDu_dk",
                StringFormat = "{0}",
                SourceFieldName = JalroTra.StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = (JalroTra.StartupBase.M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:") },
                Key = "tcTong_ps",
                StringFormat = "{0}",
                SourceFieldName = JalroTra.StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = (JalroTra.StartupBase.M_LAN == "V" ? "Số dư " + (nNo_ck > 0 ? "nợ " : (nCo_ck > 0 ? "có " : "")) + "cuối kỳ:" : (nNo_ck > 0 ? "Closing debit balance" : (nCo_ck > 0 ? "Closing credit balance:" : "Closing balance:"))) },
                Key = "tcDu_ck",
                StringFormat = "{0}",
                SourceFieldName = JalroTra.StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = nNo_dk },
                Key = "tcNo_dk",
                StringFormat = "{0:" + sIp_tien + "}",
                SourceFieldName = "ps_no"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = nCo_dk },
                Key = "tcCo_dk",
                StringFormat = "{0:" + sIp_tien + "}",
                SourceFieldName = "ps_co"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = nPs_no },
                Key = "tcPs_no",
                StringFormat = "{0:" + sIp_tien + "}",
                SourceFieldName = "ps_no"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = nPs_co },
                Key = "tcPs_co",
                StringFormat = "{0:" + sIp_tien + "}",
                SourceFieldName = "ps_co"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = nNo_ck },
                Key = "tcNo_ck",
                StringFormat = "{0:" + sIp_tien + "}",
                SourceFieldName = "ps_no"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = nCo_ck },
                Key = "tcCo_ck",
                StringFormat = "{0:" + sIp_tien + "}",
                SourceFieldName = "ps_co"
            });

            if (nMau_bc_nt != 0)
            {
                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator { Value = nNo_dk_nt },
                    Key = "tcNo_dk_nt",
                    StringFormat = "{0:" + sIp_tien_nt + "}",
                    SourceFieldName = "ps_no_nt"
                });

                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator { Value = nCo_dk_nt },
                    Key = "tcCo_dk_nt",
                    StringFormat = "{0:" + sIp_tien_nt + "}",
                    SourceFieldName = "ps_co_nt"
                });

                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator { Value = nPs_no_nt },
                    Key = "tcPs_no_nt",
                    StringFormat = "{0:" + sIp_tien_nt + "}",
                    SourceFieldName = "ps_no_nt"
                });

                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator { Value = nPs_co_nt },
                    Key = "tcPs_co_nt",
                    StringFormat = "{0:" + sIp_tien_nt + "}",
                    SourceFieldName = "ps_co_nt"
                });

                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator { Value = nNo_ck_nt },
                    Key = "tcNo_ck_nt",
                    StringFormat = "{0:" + sIp_tien_nt + "}",
                    SourceFieldName = "ps_no_nt"
                });

                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator { Value = nCo_ck_nt },
                    Key = "tcCo_ck_nt",
                    StringFormat = "{0:" + sIp_tien_nt + "}",
                    SourceFieldName = "ps_co_nt"
                });
            }

            // Stays modal, so the user returns to the main grid only after this window closes.
            // detail_F5 meanwhile reads its active record.
            detailCtrlF5.frmBrw.LanguageID = "Glcd1dv_2";
            detailCtrlF5.ShowDialog();
        }

        /// <summary>
        /// Groups activity for the active row's account by ma_dvcs, using the filter's Ma_dvcs as a
        /// LIKE prefix instead of dbo.InList. The active record is cast to DataRecord without a
        /// type check. The result table replaces dataDetailCtrlF5.
        /// </summary>
        private void OnShiftF5()
        {
            var strFileName = sFieldArrays[4];

            if (oBrowse.DataGrid.ActiveRecord == null)
                return;

            var row = (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView;
            tk = row["tk"].ToString().Trim();

            var strSql = "SELECT c.ma_dvcs, MAX(d.ten_dvcs) ten_dvcs,MAX(d.ten_dvcs2) ten_dvcs2,"
                + " SUM(c.ps_no) ps_no, SUM(c.ps_no_nt) ps_no_nt, "
                + " SUM(c.ps_co) ps_co, SUM(c.ps_co_nt) ps_co_nt "
                + "FROM ct00 c LEFT JOIN dmdvcs d on c.ma_dvcs = d.ma_dvcs "
                + "WHERE c.ngay_ct BETWEEN '{0}' AND '{1}' AND c.tk LIKE @tk + '%' AND c.ma_dvcs LIKE @ma_dvcs + '%' "
                + "  GROUP BY c.ma_dvcs";
            strSql = string.Format(strSql,
                _ngay_ct1.ToString("yyyyMMdd"),
                _ngay_ct2.ToString("yyyyMMdd"));

            var cmdDetail = new SqlCommand(strSql);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            dataDetailCtrlF5 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];
            detailShiftF5 = new FormBrowse(JalroTra.StartupBase.SysObj, dataDetailCtrlF5.DefaultView, strFileName);
            detailShiftF5.F5 += dv_F5;

            detailShiftF5.frmBrw.EscToClose = true;
            detailShiftF5.frmBrw.ShowInTaskbar = false;
            SysFunc.LoadIcon(detailShiftF5.frmBrw);
            // Only the fixed text goes through Cat_Dau. Ma_dvcs is appended afterwards unchanged.
            detailShiftF5.frmBrw.Title = SysFunc.Cat_Dau("Tong hop ps theo dvcs ") + Ma_dvcs;

            if (JalroTra.StartupBase.M_LAN != "V") detailShiftF5.frmBrw.Title = SysFunc.Cat_Dau("Detail of unit ") + Ma_dvcs;

            // Compute yields DBNull on an empty table, and DBNull's ToString is "", so that case
            // becomes 0. For example, no rows gives nPs_no 0, while rows summing to 1200 give
            // 1200.
            decimal nPs_no = dataDetailCtrlF5.Compute("SUM(ps_no)", "").ToString().Equals("") ? 0 : (decimal)dataDetailCtrlF5.Compute("SUM(ps_no)", "");
            decimal nPs_co = dataDetailCtrlF5.Compute("SUM(ps_co)", "").ToString().Equals("") ? 0 : (decimal)dataDetailCtrlF5.Compute("SUM(ps_co)", "");
            decimal nPs_no_nt = dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "").ToString().Equals("") ? 0 : (decimal)dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "");
            decimal nPs_co_nt = dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "").ToString().Equals("") ? 0 : (decimal)dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "");

            decimal nNo_dk = GetDu("no_dk"), nCo_dk = GetDu("co_dk"), nNo_ck = GetDu("no_ck"), nCo_ck = GetDu("co_ck");
            decimal nNo_dk_nt = 0, nCo_dk_nt = 0, nNo_ck_nt = 0, nCo_ck_nt = 0;
            if (nMau_bc_nt != 0)
            {
                nNo_dk_nt = GetDu("no_dk_nt");
                nCo_dk_nt = GetDu("co_dk_nt");
                nNo_ck_nt = GetDu("no_ck_nt");
                nCo_ck_nt = GetDu("co_ck_nt");
            }

            nNo_dk -= nCo_dk;
            nNo_ck -= nCo_ck;
            nNo_dk_nt -= nCo_dk_nt;
            nNo_ck_nt -= nCo_ck_nt;

            if (nNo_dk > 0)
            {
                nCo_dk = 0;
            }
            else
            {
                nCo_dk = -nNo_dk;
                nNo_dk = 0;
            }

            if (nNo_ck > 0)
            {
                nCo_ck = 0;
            }
            else
            {
                nCo_ck = -nNo_ck;
                nNo_ck = 0;
            }

            if (nNo_dk_nt > 0)
            {
                nCo_dk_nt = 0;
            }
            else
            {
                nCo_dk_nt = -nNo_dk_nt;
                nNo_dk_nt = 0;
            }

            if (nNo_ck_nt > 0)
            {
                nCo_ck_nt = 0;
            }
            else
            {
                nCo_ck_nt = -nNo_ck_nt;
                nNo_ck_nt = 0;
            }

            // Each AddValueSummary call adds one labelled row. The three caption rows sit under
            // the name column for the language, and the three amount rows that follow line up
            // under ps_no/ps_co in the same order: opening, period, closing.
            detailShiftF5.AddValueSummary(new[] { JalroTra.StartupBase.M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2" },
                                    new[]
                                        {
                                            JalroTra.StartupBase.M_LAN == "V" ? "Số dư " + (nNo_dk > 0 ? "nợ " : (nCo_dk > 0 ? "có " : "")) + "đầu kỳ:" 
                                            : (nNo_dk > 0 ? "Opening debit balance" : (nCo_dk > 0 ? "Opening credit balance:" : "Opening balance:"))
                                        });

            detailShiftF5.AddValueSummary(new[] { JalroTra.StartupBase.M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2" },
                                    new[]
                                        {
                                            JalroTra.StartupBase.M_LAN == "V"
                                                ? "Tổng phát sinh trong kỳ:"
                                                : "Total arising amount:"
                                        });

            detailShiftF5.AddValueSummary(new[] { JalroTra.StartupBase.M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2" },
                                    new[]
                                        {
                                            JalroTra.StartupBase.M_LAN == "V" ? "Số dư " + (nNo_ck > 0 ? "nợ " : (nCo_ck > 0 ? "có " : "")) + "cuối kỳ:" 
                                            : (nNo_ck > 0 ? "Closing debit balance" : (nCo_ck > 0 ? "Closing credit balance:" : "Closing balance:"))
                                        });

            detailShiftF5.AddValueSummary(new[] { "ps_no", "ps_co" },
                                    new[]
                                        {
                                            nNo_dk.ToString(sIp_tien),
                                            nCo_dk.ToString(sIp_tien)
                                        });

            detailShiftF5.AddValueSummary(new[] { "ps_no", "ps_co" },
                                    new[]
                                        {
                                            nPs_no.ToString(sIp_tien),
                                            nPs_co.ToString(sIp_tien)
                                        });

            detailShiftF5.AddValueSummary(new[] { "ps_no", "ps_co" },
                                    new[]
                                        {
                                            nNo_ck.ToString(sIp_tien),
                                            nCo_ck.ToString(sIp_tien)
                                        });

            if (nMau_bc_nt != 0)
            {
                detailShiftF5.AddValueSummary(new[] { "ps_no_nt", "ps_co_nt" },
                                        new[]
                                            {
                                                 nNo_dk_nt.ToString(sIp_tien_nt),
                                                 nCo_dk_nt.ToString(sIp_tien_nt)
                                            });

                detailShiftF5.AddValueSummary(new[] { "ps_no_nt", "ps_co_nt" },
                                        new[]
                                            {
                                                 nPs_no_nt.ToString(sIp_tien_nt),
                                                 nPs_co_nt.ToString(sIp_tien_nt)
                                            });

                detailShiftF5.AddValueSummary(new[] { "ps_no_nt", "ps_co_nt" },
                                        new[]
                                            {
                                                 nNo_ck_nt.ToString(sIp_tien_nt),
                                                 nCo_ck_nt.ToString(sIp_tien_nt)
                                            });
            }

            detailShiftF5.frmBrw.LanguageID = "Glcd1dv_4";
            detailShiftF5.ShowDialog();
        }

        /// <summary>
        /// Returns 0 when oBrowse has no active record or the cell is null or DBNull. Any other
        /// value must be a boxed decimal, or the cast throws.
        /// </summary>
        private decimal GetDu(string fieldName)
        {
            if (oBrowse.ActiveRecord == null)
                return 0;
            var value = oBrowse.ActiveRecord.Cells[fieldName].Value;
            if (value == null || value is DBNull)
            {
                return 0;
            }

            return (decimal)value;
        }

        /// <summary>
        /// Drills from the Ctrl+F5 window into the individual ct00 lines for the stored tk and the
        /// active row's tk_du. Non-data records are ignored. Lines are ordered by date, document
        /// order, number and line, with lines that have ps_no above zero before the others.
        /// </summary>
        private void detail_F5(object sender, EventArgs e)
        {
            var strFileName = sFieldArrays[1];

            if (!(detailCtrlF5.DataGrid.ActiveRecord is DataRecord))
                return;

            var tk_du = (((detailCtrlF5.DataGrid.ActiveRecord as DataRecord)).Cells["tk_du"].Value).ToString();

            string strSql = "SELECT IDENTITY(INT,1,1) stt, ct.ma_qs, ct.stt_rec, ct.stt_rec0,"
                + "ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai, ct.tk, ct.tk_du, ct.ma_kh, "
                + "ct.ma_vv,ct.ma_dvcs, ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, "
                + " ct.ma_nt, ct.ty_gia, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 "
                + "INTO #tmp "
                + " FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct "
                + " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh "
                + "WHERE ct.ngay_ct BETWEEN '{0}' AND '{1}' AND ct.tk LIKE @tk + '%' AND ct.tk_du LIKE @tk_du + '%' AND dbo.InList(ct.ma_dvcs, @ma_dvcs, ',') = 1 "
                + "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec0, CASE WHEN ct.ps_no > 0 THEN 0 ELSE 1 END, tk, tk_du, ma_vv;"
                + " SELECT * FROM #tmp";

            strSql = string.Format(strSql,
                _ngay_ct1.ToString("yyyyMMdd"),
                _ngay_ct2.ToString("yyyyMMdd"));

            var cmdDetail = new SqlCommand(strSql);
            // tk and madvcsCtrlF5 were set by the oBrowse_CTRL_F5 call that opened the window
            // raising this event.
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk.Trim();
            cmdDetail.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = tk_du.Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcsCtrlF5.Trim();

            DataTable dataTable = JalroTra.StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];
            Checker.Verify(dataTable, strFileName);
            var detail = new FormBrowse(JalroTra.StartupBase.SysObj, dataTable.DefaultView, strFileName);

            detail.frmBrw.EscToClose = true;
            detail.frmBrw.ShowInTaskbar = false;
            detail.frmBrw.Title = JalroTra.StartupBase.M_LAN.Equals("V")
                                      ? SysFunc.Cat_Dau("Chi tiết ps của tài khoản " + tk + ", đối ứng với tk " + tk_du)
                                      : SysFunc.Cat_Dau("Details of account " + tk + ", reference to account " + tk_du);

            detail.frmBrw.LanguageID = "Glcd1dv_3";
            detail.ShowDialog();
        }

        /// <summary>
        /// Drills from the OnShiftF5 window into ct00 lines for the stored tk and the active row's
        /// ma_dvcs, used as a LIKE prefix. No IDENTITY column is built here, so the rows carry no
        /// stt.
        /// </summary>
        private void dv_F5(object sender, EventArgs e)
        {
            var strFileName = sFieldArrays[3];

            if (detailShiftF5.DataGrid.ActiveRecord == null)
                return;

            var ma_dvcs = (((detailShiftF5.DataGrid.ActiveRecord as DataRecord)).Cells["ma_dvcs"].Value).ToString();

            string strSql = "SELECT ct.stt_rec, ct.stt_rec0,"
                + " ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai, ct.tk, ct.tk_du, ct.ma_kh, "
                + "ct.ma_vv, ct.ma_dvcs,ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, "
                + " ct.ma_nt, ct.ty_gia, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 "
                + " FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct "
                + " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh "
                + "WHERE ct.ngay_ct BETWEEN '{0}' AND '{1}' AND ct.tk LIKE @tk + '%' AND ct.ma_dvcs LIKE @ma_dvcs + '%' "
                + "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec0, CASE WHEN ct.ps_no > 0 THEN 0 ELSE 1 END, tk, tk_du, ma_vv";

            strSql = string.Format(strSql,
                _ngay_ct1.ToString("yyyyMMdd"),
                _ngay_ct2.ToString("yyyyMMdd"));

            var cmdDetail = new SqlCommand(strSql);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

            DataTable dataTable = JalroTra.StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];

            Checker.Verify(dataTable, strFileName);

            var detail = new FormBrowse(JalroTra.StartupBase.SysObj, dataTable.DefaultView, strFileName);
            detail.frmBrw.EscToClose = true;
            detail.frmBrw.ShowInTaskbar = false;
            // The caption ends with the reference-account phrase and no account is appended.
            detail.frmBrw.Title = JalroTra.StartupBase.M_LAN.Equals("V")
                                      ? SysFunc.Cat_Dau("Chi tiết ps của tài khoản " + tk + ", đối ứng với tk ")
                                      : SysFunc.Cat_Dau("Details of account " + tk + ", reference to account ");

            detail.frmBrw.LanguageID = "Glcd1dv_5";

            detail.ShowDialog();
        }

        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
        }
        #endregion


        /// <summary>
        /// Sums the field over the currently filtered Tables[1] view and returns 0 for an empty
        /// view. Every visible row must hold a decimal in that field, because a DBNull makes the
        /// cast throw.
        /// </summary>
        decimal GetSum(string fieldName)
        {
            if (dsGlcd1dv.Tables[1].DefaultView.Count == 0)
                return 0;

            object value = (from x in dsGlcd1dv.Tables[1].DefaultView.Cast<DataRowView>()
                            select (decimal)x[fieldName]).Sum();

            if (value == null || value is DBNull)
            {
                return 0;

            }

            return (decimal)value;
        }
        /// <summary>
        /// Runs cmdQuery again and swaps in the new DataSet while keeping the position. The active
        /// row index is remembered, the grid is rebound, and summaries are rebuilt. The row is
        /// restored only if that index still exists, and the ma_dvcs totals are then reapplied.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);

            if (dsGlcd1dv == null || ds == null)
                return;

            var filterExpression = dsGlcd1dv.Tables[0].DefaultView.RowFilter;
            DataTable otable;
            var record = oBrowse.ActiveRecord;
            int nActiveIndex = 0;
            if (record != null)
            {
                nActiveIndex = record.Index;
            }

            // Moves the extra tables (dtFilter) from the old set into the new one. There is no
            // increment because RemoveAt shifts the next table into slot i. For example, with 2
            // new tables and 3 old ones, the loop moves old[2] once and stops. Removing first is
            // required, since a table cannot sit in two DataSets.
            for (int i = ds.Tables.Count; i < dsGlcd1dv.Tables.Count; )
            {
                otable = dsGlcd1dv.Tables[i];
                dsGlcd1dv.Tables.RemoveAt(i);
                ds.Tables.Add(otable);
            }

            dsGlcd1dv = ds;
            oBrowse.DataGrid.DataSource = dsGlcd1dv.Tables[0].DefaultView;

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            if (nActiveIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[nActiveIndex];
            }

            string ma_dvcs = "";
            if (oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions.Count > 0)
            {
                ma_dvcs = (oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions[0] as ComparisonCondition).Value.ToString();
            }
            UpdateSummary(ma_dvcs);
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// Detail ledger for the active main-grid row. It acts only when called with a null sender,
        /// that is, from frmBrw_PreviewKeyDown. The total row maps to Ma_dvcs only when its label
        /// matches the current language.
        /// </summary>
        void _browser_F5(object sender, EventArgs e)
        {
            if (sender != null)
                return;

            var strFileName = sFieldArrays[1];

            if (oBrowse.DataGrid.ActiveRecord == null || (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem == null)
                return;

            DataRow row = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            var madvcs = row["ma_dvcs"].ToString().Trim();
            if (madvcs == (JalroTra.StartupBase.M_LAN == "V" ? "TỔNG" : "TOTAL")) madvcs = Ma_dvcs;

            // Lists ct00 lines for accounts starting with @tk within the date range, numbered
            // through #tmp and ordered by date, document order, number and line, with ps_no lines
            // first.
            string strSql = "SELECT IDENTITY(INT,1,1) as stt, ct.ma_dvcs, ct.ma_qs, ct.stt_rec, ct.stt_rec0,"
            + "ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai, ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia, "
            + " ct.ma_kh, ct.ma_vv,ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, "
            + "dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 "
            + "INTO #tmp "
            + " FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct "
            + " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh "
            + "WHERE ct.ngay_ct BETWEEN '{0}' AND '{1}' AND ct.tk LIKE @tk + '%' AND dbo.InList(ct.ma_dvcs, @ma_dvcs, ',') = 1 "
            + "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec0, CASE WHEN ct.ps_no > 0 THEN 0 ELSE 1 END; SELECT * FROM #tmp";

            strSql = string.Format(strSql,
                _ngay_ct1.ToString("yyyyMMdd"),
                _ngay_ct2.ToString("yyyyMMdd"));

            var cmdDetail = new SqlCommand(strSql);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = row["tk"].ToString().Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = madvcs;

            DataTable dataTable = JalroTra.StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];
            Checker.Verify(dataTable, strFileName);

            var detail = new FormBrowse(JalroTra.StartupBase.SysObj, dataTable.DefaultView, strFileName);

            detail.frmBrw.EscToClose = true;
            detail.frmBrw.ShowInTaskbar = false;
            SysFunc.LoadIcon(detail.frmBrw);
            detail.frmBrw.Title = SysFunc.Cat_Dau(string.Format("So chi tiet cua tk {0}, DVCS: {1}", row["tk"].ToString().Trim(), madvcs));
            if (JalroTra.StartupBase.M_LAN != "V") detail.frmBrw.Title = SysFunc.Cat_Dau(string.Format("Detail of account {0}, DVCS: {1}", row["tk"].ToString().Trim(), madvcs));

            // Opening balance from the main row, netted onto the larger side. For example, no_dk
            // 500 and co_dk 200 give 300 and 0. Equal values take the else branch and give 0 and
            // 0.
            object value = row["no_dk"];
            decimal nNo_dk;
            decimal nCo_dk;
            decimal nNo_dk_nt;
            decimal nCo_dk_nt;
            if (value is DBNull || value == null)
            {
                nNo_dk = 0;
            }
            else
            {
                nNo_dk = (decimal)value;
            }
            value = row["co_dk"];
            if (value is DBNull || value == null)
            {
                nCo_dk = 0;
            }
            else
            {
                nCo_dk = (decimal)value;
            }

            if (nNo_dk > nCo_dk)
            {
                nNo_dk -= nCo_dk;
                nCo_dk = 0;
            }
            else
            {
                nCo_dk -= nNo_dk;
                nNo_dk = 0;
            }

            value = row["no_dk_nt"];
            if (value is DBNull || value == null)
            {
                nNo_dk_nt = 0;
            }
            else
            {
                nNo_dk_nt = (decimal)value;
            }
            value = row["co_dk_nt"];
            if (value is DBNull || value == null)
            {
                nCo_dk_nt = 0;
            }
            else
            {
                nCo_dk_nt = (decimal)value;
            }

            if (nNo_dk_nt > nCo_dk_nt)
            {
                nNo_dk_nt -= nCo_dk_nt;
                nCo_dk_nt = 0;
            }
            else
            {
                nCo_dk_nt -= nNo_dk_nt;
                nNo_dk_nt = 0;
            }

            // One summary row spans the caption column and four amount columns. The *_nt values
            // are shown whatever the value of nMau_bc_nt.
            detail.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                  new[]
                                       {
                                           JalroTra.StartupBase.M_LAN == "V" ? "Số dư " + (nNo_dk > 0 ? "nợ " : (nCo_dk > 0 ? "có " : "")) + "đầu kỳ:" :
                                           (nNo_dk > 0 ? "Opening debit balance:" : (nCo_dk > 0 ? "Opening credit balance:" : "Opening balance:")), 
                                           nNo_dk.ToString(sIp_tien), nCo_dk.ToString(sIp_tien), nNo_dk_nt.ToString(sIp_tien_nt), nCo_dk_nt.ToString(sIp_tien_nt)
                                       });

            // The same variables are reused for the period totals. An empty result sets them to 0
            // instead of calling Compute.
            if (dataTable.Rows.Count == 0)
            {
                nCo_dk_nt = nNo_dk_nt = nCo_dk = nNo_dk = 0;
            }
            else
            {
                nNo_dk = Convert.ToDecimal(dataTable.Compute("Sum(ps_no)", ""));
                nCo_dk = Convert.ToDecimal(dataTable.Compute("Sum(ps_co)", ""));
                nNo_dk_nt = Convert.ToDecimal(dataTable.Compute("Sum(ps_no_nt)", ""));
                nCo_dk_nt = Convert.ToDecimal(dataTable.Compute("Sum(ps_co_nt)", ""));
            }

            detail.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                   new[]
                                       {
                                              JalroTra.StartupBase.M_LAN == "V"
                                                   ?"Số phát sinh trong kỳ:"
                                                   : "Total arising amount:",
                                                   nNo_dk.ToString(sIp_tien), nCo_dk.ToString(sIp_tien), nNo_dk_nt.ToString(sIp_tien_nt), nCo_dk_nt.ToString(sIp_tien_nt)
                                                   
                                       });

            // The closing balance reuses the *_dk variables, read from no_ck/co_ck and netted the
            // same way. Convert.ToDecimal accepts any convertible numeric type here, where the
            // opening block casts directly.
            value = row["no_ck"];
            if (value is DBNull || value == null)
            {
                nNo_dk = 0;
            }
            else
            {
                nNo_dk = Convert.ToDecimal(value);
            }
            value = row["co_ck"];
            if (value is DBNull || value == null)
            {
                nCo_dk = 0;
            }
            else
            {
                nCo_dk = Convert.ToDecimal(value);
            }

            if (nNo_dk > nCo_dk)
            {
                nNo_dk -= nCo_dk;
                nCo_dk = 0;
            }
            else
            {
                nCo_dk -= nNo_dk;
                nNo_dk = 0;
            }

            value = row["no_ck_nt"];
            if (value is DBNull || value == null)
            {
                nNo_dk_nt = 0;
            }
            else
            {
                nNo_dk_nt = Convert.ToDecimal(value);
            }
            value = row["co_ck_nt"];
            if (value is DBNull || value == null)
            {
                nCo_dk_nt = 0;
            }
            else
            {
                nCo_dk_nt = Convert.ToDecimal(value);
            }

            if (nNo_dk_nt > nCo_dk_nt)
            {
                nNo_dk_nt -= nCo_dk_nt;
                nCo_dk_nt = 0;
            }
            else
            {
                nCo_dk_nt -= nNo_dk_nt;
                nNo_dk_nt = 0;
            }

            detail.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                   new[]
                                       {
                                           JalroTra.StartupBase.M_LAN == "V" ? "Số dư " + (nNo_dk > 0 ? "nợ " : (nCo_dk > 0 ? "có " : "")) + "cuối kỳ:" :
                                           (nNo_dk > 0 ? "Closing debit balance:" : (nCo_dk > 0 ? "Closing credit balance:" : "Closing balance:")), 
                                           nNo_dk.ToString(sIp_tien), 
                                           nCo_dk.ToString(sIp_tien),
                                           nNo_dk_nt.ToString(sIp_tien_nt), 
                                           nCo_dk_nt.ToString(sIp_tien_nt)
                                       });

            detail.frmBrw.LanguageID = "Glcd1dv_4";
            detail.ShowDialog();
        }

        /// <summary>
        /// Builds the print DataSet in this order: the dtInfo header copy, a copy of the grid
        /// table, whatever DSCopyWithFilter adds, then a one-row totals table named "Table1". When
        /// the grid is filtered on ma_dvcs, the totals repeat that filter as a Compute expression.
        /// Otherwise the empty filter sums every row.
        /// </summary>
        void _browser_F7(object sender, EventArgs e)
        {
            var rpt = new SmReport.ReportManager(JalroTra.StartupBase.SysObj, drCommandInfo["rep_file"].ToString());
            var ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(dsGlcd1dv.Tables[0].Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds);

            string ma_dvcs = "";
            if (oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions.Count > 0)
            {
                ma_dvcs = (oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions[0] as ComparisonCondition).Value.ToString();
                ma_dvcs = string.Format("ma_dvcs = '{0}'", ma_dvcs);
            }
            DataTable dtGlcd1dv = dsGlcd1dv.Tables[1];
            // Clone copies only the schema. Each decimal column of the single new row is then
            // filled with its filtered SUM, and every other column stays DBNull.
            DataTable dtGlcd1dvTong = dsGlcd1dv.Tables[1].Clone();
            dtGlcd1dvTong.Rows.Add(dtGlcd1dvTong.NewRow());

            foreach (DataColumn column in dtGlcd1dvTong.Columns)
            {
                if (column.DataType == typeof(decimal))
                {
                    dtGlcd1dvTong.Rows[0][column.ColumnName] = dtGlcd1dv.Compute(string.Format("SUM({0})", column.ColumnName), ma_dvcs);
                }
            }
            dtGlcd1dvTong.TableName = "Table1";

            ds.Tables.Add(dtGlcd1dvTong);

            rpt.Preview(ds);
        }

        #region Nested type: SumIfSummaryCalculator
        /// <summary>
        /// Summary calculator that adds a record's value only when that record's tk_sc cell is
        /// above zero. For example, rows (tk_sc 1, 100), (tk_sc 0, 50) and (tk_sc DBNull, 30) give
        /// 100. The running total lives in nSum between BeginCalculation and EndCalculation.
        /// </summary>
        class SumIfSummaryCalculator : SummaryCalculator
        {
            decimal nSum = 0;

            public override string Description
            {
                get { return "Sum"; }
            }

            public override string DisplayName
            {
                get { return "Sum"; }
            }

            public override string Name
            {
                get { return "Sum"; }
            }

            public override void Aggregate(object dataValue,
                                  SummaryResult summaryResult, Record record)
            {
                decimal nTk_sc = 0;
                // The record must be a DataRecord with a tk_sc cell holding a decimal or DBNull.
                // Any other non-null type makes the cast throw.
                var value0 = (record as DataRecord).Cells["tk_sc"].Value;
                if (!(value0 is DBNull))
                {
                    nTk_sc = (decimal)value0;
                }

                decimal newValue;
                if (ToDecimal(dataValue, out newValue, summaryResult, record))
                {
                    if (nTk_sc > 0)
                        nSum += newValue;
                }
            }

            /// <summary>
            /// Resets the running total so that each calculation starts from zero rather than from
            /// the previous result.
            /// </summary>
            public override void BeginCalculation(SummaryResult summaryResult)
            {
                nSum = 0;
            }

            /// <summary>
            /// Accepts nullable numeric types by checking their underlying type.
            /// </summary>
            public override bool CanProcessDataType(Type dataType)
            {
                Type type = CoreUtilities.GetUnderlyingType(dataType);
                return Infragistics.Windows.Utilities.IsNumericType(type);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                return nSum;
            }

            /// <summary>
            /// Treats null, DBNull and the empty string as no value, so they are skipped instead of
            /// converted.
            /// </summary>
            public bool IsNullOrEmpty(object value)
            {
                if (value == null || DBNull.Value == value)
                {
                    return true;
                }

                string str = value as string;
                if ((str != null) && (str.Length == 0))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Converts a cell value to decimal for summing. Empty values, NaN and infinite double
            /// or float values return false and are left out. Other non-decimal values go through
            /// ConvertDataValue, and a result that is still not a decimal also returns false.
            /// </summary>
            private bool ToDecimal(object val, out decimal number,
                                   SummaryResult summaryResult, Record record)
            {
                number = 0;

                if (IsNullOrEmpty(val))
                    return false;

                if (!(val is decimal))
                {
                    if (val is double)
                    {
                        if (double.IsNaN((double)val) || double.IsInfinity((double)val))
                            return false;
                    }
                    else if (val is float)
                    {
                        if (float.IsNaN((float)val) || float.IsInfinity((float)val))
                            return false;
                    }

                    val = CoreUtilities.ConvertDataValue(val, typeof(decimal), null, null);
                }

                if (val is decimal)
                {
                    number = (decimal)val;
                    return true;
                }

                return false;
            }
        }
        #endregion Nested type: SumIfSummaryCalculator
    }
}

/*
 * Runs a ledger-style report. It reads system variables and formatting options, shows the
 * Covvso1Loc filter dialog bound to a one-row filter table, builds a stored-procedure command from
 * the chosen filters, and shows result table 0 in a FormBrowse grid with opening-balance,
 * period-total and closing-balance summary rows. The balances come from result tables 1 and 2, and
 * printing also copies tables 3 and 4. Static fields carry the dataset, command and filter state
 * from Show to the key handlers: Ctrl+R re-runs the command and rebuilds the grid, Ctrl+L reopens
 * the filter dialog, and F7 hands copies of the data to the report previewer. GenSql must run
 * before any ExcuteReader call, because it is what creates cmdQuery.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Diagnostics;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;

using JalroTra;

using LorlaNor.SM.FormBrowse;
using SmReport;
using LorlaNor;
using SmErrorLib;

namespace Covvso1
{
    /// <summary>
    /// Most state is static, so Show, GenSql and the grid key handlers all work on the same
    /// dataset, command and filter tables.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Stored-procedure result. Table 0 feeds the grid, the first rows of tables 1 and 2 hold
        /// opening and closing balances, and tables 3 and 4 are copied when printing.
        /// </summary>
        private static DataSet dsCovvso1;
        /// <summary>
        /// Command metadata row that supplies Title, Title2, the browse field lists, the store_proc
        /// name and rep_file.
        /// </summary>
        private static DataRow drCommandInfo;        
        private FormBrowse oBrowse;
        private static DataTable dtInfo;
        /// <summary>
        /// Replaced in Show by a fresh table. Its single row is the dialog's DataContext and is
        /// read back for ma_vv when titles are built.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// One-row table of balance captions and amounts, rebuilt by every UpdateDescriptionField
        /// call.
        /// </summary>
        private static DataTable dtSodu = new DataTable("Sodu");
        /// <summary>
        /// Built by GenSql and reused unchanged by Ctrl+R, so a refresh runs with the parameters of
        /// the last GenSql call.
        /// </summary>
        private static SqlCommand cmdQuery;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Show overwrites this default with the M_MA_NT0 option.
        /// </summary>
        public static string M_ma_nt0 = "VND";
        /// <summary>
        /// Pipe-split browse definition. Only element 0 is used, as the grid field list.
        /// </summary>
        private static string[] sFieldArrays;
        private static string sIp_gia;
        private static string sIp_gia_nt;
        /// <summary>
        /// sIp_tien and sIp_tien_nt are inserted into "{0:...}" format strings for the base and
        /// foreign amount summaries.
        /// </summary>
        private static string sIp_tien;
        private static string sIp_tien_nt;
        private static string sIp_sl;
        private static string sNum_separator;
        /// <summary>
        /// Copied from cbmau_bc in GenSql. Zero selects the browse1 layouts and leaves out the
        /// foreign-currency summaries; any other value selects browse2 and adds them.
        /// </summary>
        private static int nMau = 0;

        //*********************************Thong so de gen sql *************
        public static string _ma_vv = "";
        /// <summary>
        /// GenSql appends "%" to each of these, so an empty value is sent as a bare "%".
        /// </summary>
        public static string _tk = "";
        public static string _ma_kh = "";
        /// <summary>
        /// Seeded from system variables in Show, then overwritten in GenSql with the dialog's
        /// dates.
        /// </summary>
        private static DateTime _ngay_ct1;
        private static DateTime _ngay_ct2;
        // *******************************************************************
        Covvso1Loc loc;

        public override void Run()
        {
            Namespace = "Covvso1";
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            // Because && binds tighter than ||, a null row triggers shutdown in any process, while
            // an empty row triggers it only outside the host process named in the check.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0&&!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();

            // One-row table holding the chosen dates and language. GenSql fills it, and F7 prints
            // a copy of it as the third table.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("M_LAN", typeof(string)));
            dtInfo.Rows.Add(dtInfo.NewRow());

            // Any exception here is swallowed, so every variable after the one that failed keeps
            // its previous value. A ma_vv value starting with "SPACE" is treated as no code.
            try
            {
                _ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
                _ngay_ct2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");
                _ma_vv = SysObj.GetSysVar("M_MA_VV").ToString();
                if (_ma_vv.StartsWith("SPACE")) _ma_vv = "";
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
            }
            catch (Exception e)
            {

            }

            // Rows.Add below fills the columns by position, so its argument order must match this
            // column order.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { 
                new DataColumn("ngay_ct1", typeof(DateTime)),
                new DataColumn("ngay_ct2", typeof(DateTime)) });

            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("tk") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kh") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_vv") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(System.Int32)) });

            // Account and customer start empty, the job code starts from the system variable, and
            // mau_bc starts at 1.
            dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, "", "", _ma_vv, 1);

            // The dialog edits dtFilter directly and keeps a reference back to this object through
            // Xuly.
            loc = new Covvso1Loc();

            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.Xuly = this;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if(M_LAN!="V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            
            SysFunc.LoadIcon(loc);

            // Cancelling the dialog ends the application, except when running inside the host
            // process, where only this report returns.
            if (loc.ShowDialog() != true)
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                    Application.Current.Shutdown();
                return;
            }

            // Reads the dialog's dates, template and unit filter into a new cmdQuery.
            GenSql();

            dsCovvso1 = SysObj.ExcuteReader(cmdQuery);

            // No result or no tables: stop here. Later steps index tables 0 to 2 unconditionally.
            if (dsCovvso1 == null || dsCovvso1.Tables.Count == 0)
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == true)
                    return;
                Application.Current.Shutdown();
                return;
            }
            // Must run before the grid is built, because UpdateSummaryField reads dtSodu.
            UpdateDescriptionField();
            
            // Example: a Vbrowse1 value "a:100;b:80|x" gives sFieldArrays[0] = "a:100;b:80", which
            // becomes the field list.
            if (M_LAN.Equals("V")) 
                sFieldArrays = (nMau==0)?drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()):drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else 
                sFieldArrays = (nMau == 0) ? drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            string sFieldList = sFieldArrays[0];
            // Only writes debug output for unknown columns; it never stops the report.
            Verify(dsCovvso1.Tables[0], sFieldList);
            
            oBrowse = new FormBrowse(SysObj, dsCovvso1.Tables[0].DefaultView, sFieldList);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            // Ctrl+L reuses the GridKeyUp_CTRL_R delegate type for its handler.
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.DataGrid.FieldSettings.SummaryDisplayArea = SummaryDisplayAreas.BottomFixed;            
            
            // Runs after FormBrowse is created, because it adds to
            // oBrowse.DataGrid.FieldLayouts[0].
            UpdateSummaryField();
            
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.EscToClose = true;
            // Example: Title "T", ma_vv "VV01", name "X" and _tk "131" give "T: VV01-X. Tk 131".
            // Non-"V" languages use Title2 and "Account" instead.
            oBrowse.frmBrw.Title=drCommandInfo["Title"].ToString().Trim()+": " + dtFilter.Rows[0]["ma_vv"].ToString().Trim()+"-"+loc.txtTen_vv.Text.Trim()+". Tk "+_tk;            
            if(M_LAN!="V") 
            oBrowse.frmBrw.Title = drCommandInfo["Title2"].ToString().Trim() + ": " + dtFilter.Rows[0]["ma_vv"].ToString().Trim() + "-" + loc.txtTen_vv.Text.Trim() + ". Account " + _tk;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
            oBrowse.frmBrw.LanguageID = "Covvso1Browse";
            
            // Modal. Once the grid closes, the application shuts down unless it runs in the host
            // process.
            oBrowse.ShowDialog();

            if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Ctrl+L shows the existing filter dialog again instead of creating a new one. Focus is
        /// queued at Background priority so it runs after the window becomes visible. The Closing
        /// handler cancels the close and hides the window, so the same dialog instance and its
        /// values stay available to GenSql and Ctrl+R.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    loc.txtNgay_ct1.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            loc.Closing += (s, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
            } 
        /// <summary>
        /// Fills one dtSodu row with four caption/amount pairs: opening and closing, each in base
        /// and foreign currency. For each pair, a positive debit wins, then a positive credit,
        /// otherwise a neutral caption with 0. Example: du_no00 = 0 and du_co00 = 500 give "Opening
        /// credit balance:" with 500. The (decimal) casts throw if a column holds DBNull or another
        /// type.
        /// </summary>
        private void UpdateDescriptionField()
        {

            // A new table on every call, so summary captions take their values from whichever
            // instance exists when the summary is defined.
            dtSodu = new DataTable();
            decimal du_no_dk00 = (decimal)dsCovvso1.Tables[1].Rows[0]["du_no00"];
            decimal du_no_nt_dk00 = (decimal)dsCovvso1.Tables[1].Rows[0]["du_no_nt00"];
            decimal du_co_dk00 = (decimal)dsCovvso1.Tables[1].Rows[0]["du_co00"];
            decimal du_co_nt_dk00 = (decimal)dsCovvso1.Tables[1].Rows[0]["du_co_nt00"];
            decimal du_no_ck00 = (decimal)dsCovvso1.Tables[2].Rows[0]["du_no00"];
            decimal du_no_nt_ck00 = (decimal)dsCovvso1.Tables[2].Rows[0]["du_no_nt00"];
            decimal du_co_ck00 = (decimal)dsCovvso1.Tables[2].Rows[0]["du_co00"];
            decimal du_co_nt_ck00 = (decimal)dsCovvso1.Tables[2].Rows[0]["du_co_nt00"];
            
            dtSodu.Columns.Add("ten_dk");
            dtSodu.Columns.Add("ten_dk_eng");
            dtSodu.Columns.Add("du_dk", typeof(decimal));
            dtSodu.Columns.Add("ten_ck");
            dtSodu.Columns.Add("ten_ck_eng");            
            dtSodu.Columns.Add("du_ck", typeof(decimal));
            dtSodu.Columns.Add("ten_dk_nt");
            dtSodu.Columns.Add("ten_dk_nt_eng");
            dtSodu.Columns.Add("du_dk_nt", typeof(decimal));
            dtSodu.Columns.Add("ten_ck_nt");
            dtSodu.Columns.Add("ten_ck_nt_eng");
            dtSodu.Columns.Add("du_ck_nt", typeof(decimal));

            dtSodu.Rows.Add(dtSodu.NewRow());

            // If both debit and credit are positive, the debit is the one shown.
            if (du_no_dk00 > 0)
            {
                dtSodu.Rows[0]["ten_dk"] = "Số dư nợ đầu kỳ:";
                dtSodu.Rows[0]["ten_dk_eng"] = "Opening debit balance:";
                dtSodu.Rows[0]["du_dk"] = du_no_dk00;
            }
            else if (du_co_dk00 > 0)
            {
                dtSodu.Rows[0]["ten_dk"] = "Số dư có đầu kỳ:";
                dtSodu.Rows[0]["ten_dk_eng"] = "Opening credit balance:";
                dtSodu.Rows[0]["du_dk"] = du_co_dk00;
            }
            else
            {
                dtSodu.Rows[0]["ten_dk"] = "Số dư đầu kỳ:";
                dtSodu.Rows[0]["ten_dk_eng"] = "Opening balance:";
                dtSodu.Rows[0]["du_dk"] = 0;
            }

            if (du_no_nt_dk00 > 0)
            {
                dtSodu.Rows[0]["ten_dk_nt"] = "Số dư nợ đầu kỳ:";
                dtSodu.Rows[0]["ten_dk_nt_eng"] = "Opening debit balance:";
                dtSodu.Rows[0]["du_dk_nt"] = du_no_nt_dk00;
            }
            else if (du_co_nt_dk00 > 0)
            {
                dtSodu.Rows[0]["ten_dk_nt"] = "Số dư có đầu kỳ:";
                dtSodu.Rows[0]["ten_dk_nt_eng"] = "Opening credit balance:";
                dtSodu.Rows[0]["du_dk_nt"] = du_co_nt_dk00;
            }
            else
            {
                dtSodu.Rows[0]["ten_dk_nt"] = "Số dư đầu kỳ:";
                dtSodu.Rows[0]["ten_dk_nt_eng"] = "Opening balance:";
                dtSodu.Rows[0]["du_dk_nt"] = 0;
            }

            if (du_no_ck00 > 0)
            {
                dtSodu.Rows[0]["ten_ck"] = "Số dư nợ cuối kỳ:";
                dtSodu.Rows[0]["ten_ck_eng"] = "Closing debit balance:";
                dtSodu.Rows[0]["du_ck"] = du_no_ck00;
            }
            else if (du_co_ck00 > 0)
            {
                dtSodu.Rows[0]["ten_ck"] = "Số dư có cuối kỳ:";
                dtSodu.Rows[0]["ten_ck_eng"] = "Closing credit balance:";
                dtSodu.Rows[0]["du_ck"] = du_co_ck00;
            }
            else
            {
                dtSodu.Rows[0]["ten_ck"] = "Số dư cuối kỳ:";
                dtSodu.Rows[0]["ten_ck_eng"] = "Closing balance:";
                dtSodu.Rows[0]["du_ck"] = 0;
            }

            if (du_no_nt_ck00 > 0)
            {
                dtSodu.Rows[0]["ten_ck_nt"] = "Số dư nợ cuối kỳ:";
                dtSodu.Rows[0]["ten_ck_nt_eng"] = "Closing debit balance:";
                dtSodu.Rows[0]["du_ck_nt"] = du_no_nt_ck00;
            }
            else if (du_co_nt_ck00 > 0)
            {
                dtSodu.Rows[0]["ten_ck_nt"] = "Số dư có cuối kỳ:";
                dtSodu.Rows[0]["ten_ck_nt_eng"] = "Closing credit balance:";
                dtSodu.Rows[0]["du_ck_nt"] = du_co_nt_ck00;
            }
            else
            {
                dtSodu.Rows[0]["ten_ck_nt"] = "Số dư cuối kỳ:";
                dtSodu.Rows[0]["ten_ck_nt_eng"] = "Closing balance:";
                dtSodu.Rows[0]["du_ck_nt"] = 0;
            }
            
        }

        /// <summary>
        /// Appends summary rows to the first field layout. Caption rows sit under dien_giai, and
        /// under ps_no and ps_co sit the opening value, the column sum and the closing value. The
        /// four foreign-currency rows are added only when nMau is nonzero. It refreshes dtSodu
        /// itself before reading captions. Any exception is passed to ErrorLog.CatchMessage, so
        /// definitions added before the failure stay in place. Ctrl+R clears the definitions first
        /// so they do not pile up.
        /// </summary>
        private void UpdateSummaryField()
        {
            try
            {
                decimal du_no_dk00 = (decimal)dsCovvso1.Tables[1].Rows[0]["du_no00"];
                decimal du_no_nt_dk00 = (decimal)dsCovvso1.Tables[1].Rows[0]["du_no_nt00"];
                decimal du_co_dk00 = (decimal)dsCovvso1.Tables[1].Rows[0]["du_co00"];
                decimal du_co_nt_dk00 = (decimal)dsCovvso1.Tables[1].Rows[0]["du_co_nt00"];
                decimal du_no_ck00 = (decimal)dsCovvso1.Tables[2].Rows[0]["du_no00"];
                decimal du_no_nt_ck00 = (decimal)dsCovvso1.Tables[2].Rows[0]["du_no_nt00"];
                decimal du_co_ck00 = (decimal)dsCovvso1.Tables[2].Rows[0]["du_co00"];
                decimal du_co_nt_ck00 = (decimal)dsCovvso1.Tables[2].Rows[0]["du_co_nt00"];
                UpdateDescriptionField();
                Infragistics.Windows.DataPresenter.SummaryDefinitionCollection summaryCollection = oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions;

                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator() { Value = M_LAN.Equals("V")?dtSodu.Rows[0]["ten_dk"]:dtSodu.Rows[0]["ten_dk_eng"] },
                    Key = M_LAN.Equals("V")?"ten_dk" :"ten_dk_eng",
                    StringFormat = "{0}",
                    SourceFieldName = "dien_giai"
                });
                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator() { Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" },
                    Key = "tcTotal",
                    StringFormat = "{0}",
                    SourceFieldName = "dien_giai"
                });
                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator() { Value = M_LAN.Equals("V")?dtSodu.Rows[0]["ten_ck"]:dtSodu.Rows[0]["ten_ck_eng"] },
                    Key = M_LAN.Equals("V")?"ten_ck":"ten_ck_eng",
                    StringFormat = "{0}",
                    SourceFieldName = "dien_giai"
                });

                // ValueSummaryCalculator shows the fixed value given here, while
                // SumSummaryCalculator below totals the column over the records.
                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator() { Value = du_no_dk00 },
                    Key = "no_dk",
                    StringFormat = "{0:" + sIp_tien + "}",
                    SourceFieldName = "ps_no"
                });
                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new Infragistics.Windows.DataPresenter.SumSummaryCalculator(),
                    Key = "tcPs_no",
                    StringFormat = "{0:" + sIp_tien + "}",
                    SourceFieldName = "ps_no"
                });
                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator() { Value = du_no_ck00 },
                    Key = "no_ck",
                    StringFormat = "{0:" + sIp_tien + "}",
                    SourceFieldName = "ps_no"
                });
                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator() { Value = du_co_dk00 },
                    Key = "co_dk",
                    StringFormat = "{0:" + sIp_tien + "}",
                    SourceFieldName = "ps_co"
                });
                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new Infragistics.Windows.DataPresenter.SumSummaryCalculator(),
                    Key = "tcPs_co",
                    StringFormat = "{0:" + sIp_tien + "}",
                    SourceFieldName = "ps_co"
                });
                summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator() { Value = du_co_ck00 },
                    Key = "co_ck",
                    StringFormat = "{0:" + sIp_tien + "}",
                    SourceFieldName = "ps_co"
                });

                // Uses the nMau set by the last GenSql call, not the combo's current value.
                if (nMau != 0)
                {
                    summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                    {
                        Calculator = new JalroTra.ValueSummaryCalculator() { Value = du_no_nt_dk00 },
                        Key = "tcNo_dk_nt",
                        StringFormat = "{0:" + sIp_tien_nt + "}",
                        SourceFieldName = "ps_no_nt"
                    });

                    summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                    {
                        Calculator = new JalroTra.ValueSummaryCalculator() { Value = du_co_nt_dk00 },
                        Key = "tcCo_dk_nt",
                        StringFormat = "{0:" + sIp_tien_nt + "}",
                        SourceFieldName = "ps_co_nt"
                    });

                    summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                    {
                        Calculator = new Infragistics.Windows.DataPresenter.SumSummaryCalculator(),
                        Key = "tcPs_no_nt",
                        StringFormat = "{0:" + sIp_tien_nt + "}",
                        SourceFieldName = "ps_no_nt"
                    });
                    summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                    {
                        Calculator = new Infragistics.Windows.DataPresenter.SumSummaryCalculator(),
                        Key = "tcPs_co_nt",
                        StringFormat = "{0:" + sIp_tien_nt + "}",
                        SourceFieldName = "ps_co_nt"
                    });
                    summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                    {
                        Calculator = new JalroTra.ValueSummaryCalculator() { Value = du_no_nt_ck00 },
                        Key = "tcNo_ck_nt",
                        StringFormat = "{0:" + sIp_tien_nt + "}",
                        SourceFieldName = "ps_no_nt"
                    });

                    summaryCollection.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                    {
                        Calculator = new JalroTra.ValueSummaryCalculator() { Value = du_co_nt_ck00 },
                        Key = "tcCo_ck_nt",
                        StringFormat = "{0:" + sIp_tien_nt + "}",
                        SourceFieldName = "ps_co_nt"
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Refreshes the grid by re-running cmdQuery as it stands. Tables that the old dataset has
        /// beyond the new result's count are moved into the new dataset. The index is never
        /// incremented because RemoveAt shifts later tables down. Example: old 5 tables and new 3
        /// means i stays 3 and moves old tables 3 then 4. The active record index is saved so the
        /// selection can be restored.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet dsCovvso11 = SysObj.ExcuteReader(cmdQuery);

            if (dsCovvso1 == null || dsCovvso11 == null) return;
            string currentFilter = dsCovvso1.Tables[0].DefaultView.RowFilter;
            Infragistics.Windows.DataPresenter.DataRecord record = oBrowse.ActiveRecord;

            int aindex = 0;

            if (record!=null) aindex = record.Index;

            for (int i = dsCovvso11.Tables.Count; i < dsCovvso1.Tables.Count; )
            {
                DataTable table = dsCovvso1.Tables[i];
                dsCovvso1.Tables.RemoveAt(i);                
                dsCovvso11.Tables.Add(table); 
            }

            dsCovvso1 = dsCovvso11;


            // Reads the template straight from the combo, while UpdateSummaryField below still
            // uses nMau.
            if (M_LAN == "V")
                sFieldArrays = (Convert.ToInt16(loc.cbmau_bc.Value) == 0) ? drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = (Convert.ToInt16(loc.cbmau_bc.Value) == 0) ? drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            _ma_vv = dtFilter.Rows[0]["ma_vv"].ToString();
            string sFieldList = sFieldArrays[0];

            oBrowse.frmBrw.Title = drCommandInfo["Title"].ToString().Trim() + ": " + dtFilter.Rows[0]["ma_vv"].ToString().Trim() + "-" + loc.txtTen_vv.Text.Trim() + ". Tk " + _tk;
            if (M_LAN != "V") 
            oBrowse.frmBrw.Title = drCommandInfo["Title2"].ToString().Trim() + ": " + dtFilter.Rows[0]["ma_vv"].ToString().Trim() + "-" + loc.txtTen_vv.Text.Trim() + ". Account " + _tk;
                // The grid is rebuilt in this order: clear layouts, build a new layout from the
                // field list, add sum fields, rebind, then clear summaries before
                // UpdateSummaryField adds them again.
                oBrowse.DataGrid.FieldLayouts.Clear();

            FieldLayout targetLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sFieldList, dsCovvso1.Tables[0]);
            oBrowse.DataGrid.FieldLayouts.Add(targetLayout);            
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sFieldList);
            oBrowse.DataGrid.DataSource = dsCovvso1.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
           
            UpdateSummaryField();
           
            UpdateDescriptionField();
            oBrowse.SetActiveRecord();
            // Restores the earlier selection only if it is still in range. Example: row 7 before a
            // refresh that returns 5 rows leaves whatever SetActiveRecord chose.
            if (aindex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[aindex];
        }

        /// <summary>
        /// Builds a new stored-procedure command named by store_proc. A "%" is appended to the
        /// account, customer and job codes, and both dates are sent as eight-digit yyyyMMdd text.
        /// It also records the template in nMau and writes the dates and language into dtInfo for
        /// printing.
        /// </summary>
        public void GenSql()
        {
            _ngay_ct1 = (DateTime)loc.M_NGAY_CT1;
            _ngay_ct2 = (DateTime)loc.M_NGAY_CT2;

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;

            cmdQuery.Parameters.Add("@Tk", SqlDbType.VarChar).Value = _tk + "%";
            cmdQuery.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = _ma_kh + "%";
            cmdQuery.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = _ma_vv + "%";

            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", _ngay_ct1);
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", _ngay_ct2);
            string AdvanceFilter = "";
            // A dialog filter is used only if it is non-empty and not "1=1". The unit condition is
            // always appended, with single quotes doubled. Example: filter "x=1" with unit "A'B"
            // sends "x=1 AND ma_dvcs like 'A''B%'"; without a filter it sends "ma_dvcs like
            // 'A''B%'".
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter != "1=1") AdvanceFilter = loc.AdvanceFilter;
            string maDvcs = (loc.txtMaDVCS.Text ?? "").Replace("'", "''");
            if (AdvanceFilter.Length > 0) cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = AdvanceFilter + " AND ma_dvcs like '" + maDvcs + "%'";
            else cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = "ma_dvcs like '" + maDvcs + "%'";
            nMau = Convert.ToInt16(loc.cbmau_bc.Value);
            dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
            dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;
            dtInfo.Rows[0]["M_LAN"] = M_LAN.ToString();

        }

        /// <summary>
        /// F7 builds the print dataset in a fixed order: 0 is a copy of the grid data, 1 is a copy
        /// of dtSodu with upper-cased captions, 2 is dtInfo, 3 is dmtk and 4 is dmvv, both copied
        /// from result tables 3 and 4. The renames at indexes 3 and 4 depend on this add order.
        /// Working on copies keeps the upper-casing off the captions shown on screen.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            ReportManager reportProcessor = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet dsPrint = new DataSet();
            dsPrint.Tables.Add(dsCovvso1.Tables[0].Copy());
            DataTable dtPrint = dtSodu.Copy();
            dtPrint.Rows[0]["ten_dk"] = dtPrint.Rows[0]["ten_dk"].ToString().ToUpper();
            dtPrint.Rows[0]["ten_dk_nt"] = dtPrint.Rows[0]["ten_dk_nt"].ToString().ToUpper();
            dtPrint.Rows[0]["ten_ck"] = dtPrint.Rows[0]["ten_ck"].ToString().ToUpper();
            dtPrint.Rows[0]["ten_ck_nt"] = dtPrint.Rows[0]["ten_ck_nt"].ToString().ToUpper();
            dtPrint.Rows[0]["ten_dk_eng"] = dtPrint.Rows[0]["ten_dk_eng"].ToString().ToUpper();
            dtPrint.Rows[0]["ten_dk_nt_eng"] = dtPrint.Rows[0]["ten_dk_nt_eng"].ToString().ToUpper();
            dtPrint.Rows[0]["ten_ck_eng"] = dtPrint.Rows[0]["ten_ck_eng"].ToString().ToUpper();
            dtPrint.Rows[0]["ten_ck_nt_eng"] = dtPrint.Rows[0]["ten_ck_nt_eng"].ToString().ToUpper();
            dsPrint.Tables.Add(dtPrint);
            dsPrint.Tables.Add(dtInfo.Copy());
            dsPrint.Tables.Add(dsCovvso1.Tables[3].Copy());
            dsPrint.Tables[3].TableName = "dmtk";
            dsPrint.Tables.Add(dsCovvso1.Tables[4].Copy());
            dsPrint.Tables[4].TableName = "dmvv";
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsPrint, "Table");
            reportProcessor.Preview(dsPrint);
        }

        

        /// <summary>
        /// Splits the field list on ';' and takes the name before ':' in each entry. It writes a
        /// debug line for every name missing from the table and throws nothing. Example:
        /// "ngay_ct:100;xx:80" on a table without xx writes "Column xx is invalid."
        /// </summary>
        private void Verify(DataTable data, string fieldList)
        {
            // Nothing to check against without columns or a field list.
            if (data == null || data.Columns.Count == 0) return;

            if (fieldList == null || fieldList.Length == 0) return;

            DataColumnCollection columns = data.Columns;
            string[] sFields = fieldList.Split(";".ToCharArray());
            foreach (string sField in sFields)
            {
                string[] sElements = sField.Split(":".ToCharArray());
                if (!columns.Contains(sElements[0]))
                    Debug.WriteLine(String.Format("Column {0} is invalid.", sElements[0]));
            }
        }
    }
}

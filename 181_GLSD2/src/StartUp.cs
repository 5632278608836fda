/*
 * Drives a one-account report. Run reads the command row for Menu_Id and opens FrmLoc modally, and
 * FrmLoc's OK calls QueryData. The first query builds the SqlCommand, runs the stored procedure
 * and shows a FormBrowse grid modally. Static fields hold the shared state: CTRL_R re-queries with
 * the same account, CTRL_L brings back the hidden search form so its next OK re-queries in place,
 * and F7 previews the last DataSet. CommandInfo, _frmSearch, cmd, tbInfo and oBrowse must be set
 * by Run and the first query before any re-query or key handler runs.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Threading;
using System.Data.SqlClient;
using System.Data.Sql;
using System.ComponentModel;
using SmErrorLib;
using LorlaNor;
using JalroTra;

namespace GLSD2
{
    internal class StartUp : JalroTra.StartupBase
    {
        #region Declarations
        /// <summary>
        /// Holds tbDetail and tbTongDorsarel from the stored procedure plus tbInfo. F7 previews it,
        /// and QueryData reads the totals from its second table.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        private static FrmLoc _frmSearch;
        private static bool browseClosed;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

        /// <summary>
        /// Row returned by GetCommandInfo for Menu_Id. Its parameter, bar, bar2, store_proc,
        /// rep_file and browse columns configure everything below.
        /// </summary>
        private static DataRow CommandInfo;

        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;

        public static string Tk = String.Empty;
        private static string Tk_du = String.Empty;
        private static string Tk_KoGT = String.Empty;
        private static string StartDate = String.Empty;
        private static string EndDate = String.Empty;

        /// <summary>
        /// Built once by CallGridVouchers. Re-queries keep its CommandText and replace only the
        /// parameters.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Set from KindReport: true gives 1 and false gives 2. It picks the browse column set and
        /// the report style used by F7.
        /// </summary>
        private static int KindStyleReport = -1;
        private static DataTable tbInfo;
        private static int NoCo = 1;
        public static string M_IP_TIEN_NT = string.Empty;
        public static string M_IP_TIEN = string.Empty;

        #endregion
        #region Progress
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "GLSD2";

            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // Nothing else can run without a command row. The process is shut down only when
                // it is not running inside ZalnoVel.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1700, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Seeds the account box in FrmLoc.Form_Loaded.
                Tk = CommandInfo["parameter"].ToString().Trim();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // Any language other than V uses the bar2 caption.
                if (JalroTra.StartupBase.M_LAN != "V") _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                // Blocks until the search form closes, which QueryData does after the first browse
                // window closes.
                _frmSearch.ShowDialog();
            }
            catch (Exception m)
            {
                SmErrorLib.ErrorLog.CatchMessage(m);
            }
        }
        #endregion

        #region Main Function
        /// <summary>
        /// Called by QueryData on the first query. StartDate must be a boxed DateTime, which FrmLoc
        /// checks before calling. tk must contain '%' for the title Substring below, and FrmLoc
        /// appends one.
        /// </summary>
        public static void CallGridVouchers(string tk, string ten_tk, Object StartDate, Object ma_dvcs, bool KindReport)
        {
            try
            {

                Tk = tk;
                KindStyleReport = KindReport ? 1 : 2;

                //Takes query information to $tbInfo
                tbInfo = new DataTable("tbInfo");
                // One-row table of the search inputs, added as the third table so the report can
                // show them.
                tbInfo.Columns.Add("StartDateTime");
                tbInfo.Columns.Add("tk");
                tbInfo.Columns.Add("ten_tk");
                tbInfo.Rows.Add(new Object[] { string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate), tk, ten_tk });


                //Parameters
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate);

                // Kept in the static field so re-queries reuse the procedure name. Only the part
                // of store_proc before the first '|' is used, e.g. 'a|b' executes a.
                cmd = new SqlCommand();

                //Stored Procedure
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@Ma_dvcs,@Tk";

                // The date goes to the procedure as yyyyMMdd text, while tbInfo shows it as
                // dd-MM-yyyy. All three parameters are sent as VarChar.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;


                //All information data
                DataSourceReport = StartupBase.SysObj.ExcuteReader(cmd);
                // The procedure must return at least two result sets: the detail rows and a totals
                // table whose first row QueryData reads.
                DataSourceReport.Tables[0].TableName = "tbDetail";
                DataSourceReport.Tables[1].TableName = "tbTongDorsarel";
                // tbInfo now belongs to this DataSet, so QueryData later adds a copy, because a
                // DataTable can belong to only one DataSet.
                DataSourceReport.Tables.Add(tbInfo);

                //oBrowse
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, DataSourceReport.Tables[0].DefaultView, GetTableShow(KindStyleReport));
                // CTRL_L is attached with the CTRL_R delegate type. These handlers stay attached
                // for the life of this browse window.
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // Rows are styled from the grid's Loaded event, after the grid is displayed.
                oBrowse.DataGrid.Loaded += DataGrid_Loaded;
                // The title shows the account without the pattern, e.g. tk '131%' gives 'Tk 131'.
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) + ": Tk " + tk.Substring(0, tk.IndexOf("%"));
                if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()) + ": Tk " + tk.Substring(0, tk.IndexOf("%"));


            }
            catch (Exception r)
            {
                SmErrorLib.ErrorLog.CatchMessage(r);
            }
        }

        /// <summary>
        /// Attaches a RecordsInViewChanged handler and then detaches itself from Loaded, so a
        /// repeated Loaded does not stack handlers.
        /// </summary>
        private static void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            JalroTra.BasicGridView grid = (JalroTra.BasicGridView)sender;
            grid.RecordsInViewChanged += delegate(object s, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args)
            {
                // On each change every record is restyled, and records with no presenter are
                // skipped. Detail rows need a 'bold' column, where '1' gives bold and any other
                // value gives normal.
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    Infragistics.Windows.DataPresenter.DataRecord record =
                                  grid.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                    if (record != null)
                    {
                        Infragistics.Windows.DataPresenter.RecordPresenter recordPresenter = Infragistics.Windows.DataPresenter.RecordPresenter.FromRecord(record);
                        if (recordPresenter != null && record.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                recordPresenter.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                recordPresenter.FontWeight = FontWeights.Normal;
                            }
                        }
                    }
                }
            };
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Single entry point for FrmLoc's OK and for CTRL_R. On first load it delegates to
        /// CallGridVouchers and then shows the browse window modally. Otherwise it re-runs the
        /// saved cmd and rebinds the grid that is already open.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, string ten_tk, Object StartDate, Object ma_dvcs, bool KindReport)
        {
            try
            {
                if (isFirstLoad)
                    CallGridVouchers(tk, ten_tk, StartDate, ma_dvcs, KindReport);
                else
                {
                    KindStyleReport = KindReport ? 1 : 2;

                    string TableShow = GetTableShow(KindStyleReport);
                    // A re-query takes the date from the search form, not from the StartDate
                    // argument, and the cast needs a DateTime value.
                    DateTime NgayBD = (DateTime)_frmSearch.TxtStartDateTime.Value;
                    //Parameters
                    StartUp.StartDate = string.IsNullOrEmpty(NgayBD.ToString()) ? "" : string.Format("{0:yyyyMMdd}", NgayBD);


                    Tk = tk;
                    // Cleared first because the same parameter names are added again.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                    //Take data again
                    DataSourceReport = StartupBase.SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    DataSourceReport.Tables[1].TableName = "tbTongDorsarel";
                    // tbInfo's single row is overwritten in place. A copy is added because the
                    // original still belongs to the previous DataSet.
                    tbInfo.Rows[0].ItemArray = new Object[] { string.Format("{0:dd-MM-yyyy}", NgayBD), tk, ten_tk };
                    DataSourceReport.Tables.Add(tbInfo.Copy());

                    // The grid gets a copy of tbDetail, so the grid and DataSourceReport (used by
                    // F7) no longer share rows.
                    DataTable dt = DataSourceReport.Tables[0].Copy();

                    // Layouts and sum fields are rebuilt because KindReport may have switched the
                    // column set.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    //Binding FieldLayout
                    Infragistics.Windows.DataPresenter.FieldLayout _fl = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, TableShow, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(_fl);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, TableShow);

                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // Old summary definitions are cleared before UpdateSumaryFields rebuilds them.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) + ": Tk " + tk.Substring(0, tk.IndexOf("%"));
                    if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()) + ": Tk " + tk.Substring(0, tk.IndexOf("%"));
                    oBrowse.SetActiveRecord();

                }

                // Totals come from the first row of tbTongDorsarel; a null or non-numeric value counts
                // as 0.
                Decimal TongNo_Nt = DecimalTryParse(DataSourceReport.Tables[1].Rows[0]["du_no_nt"]);
                Decimal TongNo = DecimalTryParse(DataSourceReport.Tables[1].Rows[0]["du_no"]);

                // Adds the totals row: the label goes in ten_tk or ten_tk2 by language, and the
                // amounts are formatted with the M_IP_TIEN_NT and M_IP_TIEN option strings read in
                // Run.
                oBrowse.AddValueSummary(new string[] { StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2", "du_no_nt", "du_no" }, new string[] {StartupBase.M_LAN == "V"?"Tổng cộng:":"Total:", DecimalTryParse(TongNo_Nt).ToString(M_IP_TIEN_NT), DecimalTryParse(TongNo).ToString(M_IP_TIEN) });

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLSD2Browse";
                    // Blocks until the browse window closes. browseClosed must be true before
                    // _frmSearch.Close so the Closing handler from CTRL_L lets it close, which in
                    // turn lets Run's ShowDialog return.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception r)
            {
                SmErrorLib.ErrorLog.CatchMessage(r);
            }
        }

        /// <summary>
        /// Re-queries with the saved Tk and the search form's current inputs. A cbmau_bc value of
        /// 1, or any non-numeric value, gives KindReport false (style 2); any other number gives
        /// true (style 1).
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            int cb_value;
            if (!int.TryParse(_frmSearch.cbmau_bc.Value.ToString(), out cb_value)) cb_value = 1;

            if (cb_value == 1) KindReport = false;
            QueryData(false, Tk, _frmSearch.lblNameAccount.Text, _frmSearch.TxtStartDateTime.Value,
                 _frmSearch.txtMaDVCS.Text, KindReport);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The next OK on the search form then re-queries in place instead of opening a second
            // browse window.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Focus is set at Background priority so it runs after the window has become visible.
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            { _frmSearch.txtAccount.IsFocus = true; }),
            DispatcherPriority.Background);
            // While the browse window is open, closing the search form only hides it. Each CTRL_L
            // adds another such handler.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
                {
                    if (browseClosed) return;
                    ee.Cancel = true;
                    _frmSearch.Visibility = Visibility.Hidden;
                });
        }

        /// <summary>
        /// Closes the window of the FormBrowse that raised the event.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as LorlaNor.SM.FormBrowse.FormBrowse).frmBrw.Close();
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The preview gets the whole DataSet (tbDetail, tbTongDorsarel and tbInfo) in the style of
            // the last query.
            SmReport.ReportManager r = new SmReport.ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // The report file is named by rep_file in the command row.
            r.Preview(DataSourceReport);
        }

        #endregion

        #region Support Function
        /// <summary>
        /// Returns the browse column spec for a report style: the part before the first '|' of
        /// Vbrowse1 or Vbrowse2 when the M_LAN option is V, else of Ebrowse1 or Ebrowse2. For
        /// example, 'cols|x' gives 'cols'. Styles other than 1 and 2 return an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string TableShow = string.Empty;
            // Reads the option directly, unlike GetTable4DetailShow, which uses StartupBase.M_LAN.
            string m_lang = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            string[] aData;
            switch (m_lang)
            {
                case "V":
                    {
                        switch (KindReport)
                        {
                            case 1:
                                aData = CommandInfo["Vbrowse1"].ToString().Split('|');
                                if (aData.Length > 0) TableShow = aData[0];
                                break;
                            case 2:
                                aData = CommandInfo["Vbrowse2"].ToString().Split('|');
                                if (aData.Length > 0) TableShow = aData[0];
                                break;
                        }
                    } break;
                default:
                    {
                        switch (KindReport)
                        {
                            case 1:
                                aData = CommandInfo["Ebrowse1"].ToString().Split('|');
                                if (aData.Length > 0) TableShow = aData[0];
                                break;
                            case 2:
                                aData = CommandInfo["Ebrowse2"].ToString().Split('|');
                                if (aData.Length > 0) TableShow = aData[0];
                                break;
                        }
                    } break;
            }
            return TableShow;
        }

        /// <summary>
        /// Like GetTableShow but takes a later '|' part: NoCo 1 gives the second part and any other
        /// NoCo the fourth, so 'a|b|c|d' gives b or d. With only two or three parts and NoCo other
        /// than 1, the index is out of range.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int NoCo)
        {
            string TableShow = string.Empty;
            string m_lang = StartupBase.M_LAN.ToUpper();
            string[] aData;
            switch (m_lang)
            {
                case "V":
                    {
                        switch (KindReport)
                        {
                            case 1:
                                aData = CommandInfo["Vbrowse1"].ToString().Split('|');
                                if (aData.Length > 1)
                                    if (NoCo == 1)
                                        TableShow = aData[1];
                                    else TableShow = aData[3];
                                break;
                            case 2:
                                aData = CommandInfo["Vbrowse2"].ToString().Split('|');
                                if (aData.Length > 1)
                                    if (NoCo == 1)
                                        TableShow = aData[1];
                                    else TableShow = aData[3];
                                break;
                        }
                    } break;
                default:
                    {
                        switch (KindReport)
                        {
                            case 1:
                                aData = CommandInfo["Ebrowse1"].ToString().Split('|');
                                if (aData.Length > 1)
                                    if (NoCo == 1)
                                        TableShow = aData[1];
                                    else TableShow = aData[3];
                                break;
                            case 2:
                                aData = CommandInfo["Ebrowse2"].ToString().Split('|');
                                if (aData.Length > 1)
                                    if (NoCo == 1)
                                        TableShow = aData[1];
                                    else TableShow = aData[3];
                                break;
                        }
                    } break;
            }
            return TableShow;
        }

        /// <summary>
        /// Parses the ToString text. Null, DBNull (empty text) or unparsable text yield 0, because
        /// TryParse leaves 0 on failure.
        /// </summary>
        private static Decimal DecimalTryParse(Object value)
        {
            Decimal NewValue = default(Decimal);
            if (value != null) Decimal.TryParse(value.ToString(), out NewValue);
            return NewValue;
        }
        #endregion
    }
}

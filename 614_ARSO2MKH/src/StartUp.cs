/*
 * Runs a customer balance report. Run shows the FrmLoc search dialog, and CallGridVouchers runs
 * the stored procedure named in CommandInfo. That procedure's detail and totals tables go into the
 * shared DataSourceReport, which a FormBrowse grid then shows. The first call builds the static
 * command and browse and blocks in ShowDialog. Later calls from Ctrl+R reuse both, replacing the
 * tables and grid layouts. Keys on the browse tag rows (Space, Ctrl+A, Ctrl+U), open a
 * per-customer detail browse (F5), reshow the search form (Ctrl+L) and pass tagged records to
 * Arso1t2In (F7).
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Infragistics.Windows.DataPresenter;

using DalnoLio;

using SmErrorLib;

using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace ARSO2MKH
{
    public class StartUp : StartupBase
    {
        #region Varibles

        /// <summary>
        /// Search form, kept for the whole run; Ctrl+L reshows it and Ctrl+R reads its fields.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Set once the totals browse closes; until then the Closing handlers added by Ctrl+L
        /// cancel the search form's close and hide it instead.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Totals browse, created only when isFirstLoad is true; every refresh and key handler
        /// assumes it exists.
        /// </summary>
        private static FormBrowse oBrowse;
        /// <summary>
        /// Created on first load and reused, with its parameters cleared, on each refresh.
        /// </summary>
        private static SqlCommand cmd;

        /// <summary>
        /// Holds tbDetail and tbTotalBalance for the current query.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataRow CommandInfo;

        /// <summary>
        /// -1 until CallGridVouchers sets it to 1 or 2, the value that GetTableShow switches on.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string Kieu_in = "1";
        /// <summary>
        /// "1" turns on removal of zero-movement rows and renumbering of stt; an empty parameter
        /// falls back to "2".
        /// </summary>
        public static string Loai_bc = "2";
        #endregion Varibles

        #region Start App

        /// <summary>
        /// Ends the process with Environment.Exit after the search dialog closes or an error is
        /// logged, so nothing runs after it.
        /// </summary>
        public override void Run()
        {
            Namespace = "ARSO2MKH";
            try
            {
                #region ---- Get Info ----

                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                // With no command info for this menu, returns before the search form is shown,
                // then the process still exits.
                if (CommandInfo == null) return;
                Loai_bc = CommandInfo["parameter"].ToString().Trim();
                if (Loai_bc == "") Loai_bc = "2";
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
                #endregion Variable List

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            Environment.Exit(0);

        }

        #endregion Start App

        #region Function

        /// <summary>
        /// Last account filter, reused in the Vietnamese title of the F5 detail browse.
        /// </summary>
        private static string g_tk_cn = "";

        /// <summary>
        /// Builds a filter condition, runs the report procedure and loads its two tables. On first
        /// load it also creates and shows the browse; otherwise it refreshes the existing one.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string tk_cn, string ma_kh, string ten_kh,string ma_dvcs, object StartDate, object EndDate, bool KindReport)
        {
            try
            {
                g_tk_cn = tk_cn;
                // KindReport true gives 1, false gives 2; this picks the browse1 or browse2 column
                // spec.
                KindStyleReport = KindReport ? 1 : 2;
                string ConditionMa_kh = string.Empty;
                // Quotes are doubled before being embedded, so a value like O'N becomes O''N
                // inside the literal.
                if (!string.IsNullOrEmpty(ma_kh))
                    ConditionMa_kh = "ma_kh LIKE '" + ma_kh.Replace("'", "''") + "'";
                else
                    ConditionMa_kh =  "1=1";

                
                // Account is a prefix match: tk_cn "131" adds "AND tk LIKE '131%'"; a null tk_cn
                // becomes "tk LIKE '%'". With no ma_kh the result starts "1=1 AND tk LIKE ...".
                ConditionMa_kh = ConditionMa_kh + " AND tk LIKE '" + (tk_cn ?? "").Replace("'", "''") + "%'";

                // The unit filter is appended only when ma_dvcs is non-blank, also as a prefix
                // match.
                if (!string.IsNullOrEmpty(ma_dvcs.ToString().Trim()))
                {
                    ConditionMa_kh = ConditionMa_kh + " and ma_dvcs like '" + ma_dvcs.Replace("'", "''") + "%'";
                }
                if (isFirstLoad)
                {
                    #region Query 

                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @tungay, @denngay, @condition";
                    // Dates are sent as eight-digit yyyyMMdd text; a value whose ToString is empty
                    // sends "".
                    cmd.Parameters.Add("@tungay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@denngay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = ConditionMa_kh;

                    DataSet result = Sql.ExcuteReader(cmd);
                    // The procedure is expected to return detail rows first and per-customer
                    // totals second.
                    DataTable dtCusBalances = result.Tables[0];
                    DataTable dtCus = result.Tables[1];
                    // A DataTable can belong to only one DataSet, so both are detached from result
                    // before DataSourceReport.Tables.Add.
                    result.Tables.Remove(dtCus);
                    result.Tables.Remove(dtCusBalances);

                    dtCusBalances.TableName = "tbDetail";
                    dtCus.TableName = "tbTotalBalance";

                     if (Loai_bc == "1")
                    {

                        // ToArray takes a snapshot so rows can be deleted without changing the
                        // view being enumerated. In effect a row is removed whenever ps_no and
                        // ps_co are both zero, whatever KindReport is.
                        var lstRemove = (from DataRowView x in dtCus.DefaultView
                                         where (KindReport == true &&
                                                 Dec(x["ps_no_nt"]) == 0 && Dec(x["ps_co_nt"]) == 0 && Dec(x["ps_no"]) == 0 && Dec(x["ps_co"]) == 0)
                                                 || ((Dec(x["ps_no"]) == 0 && Dec(x["ps_co"]) == 0))
                                         select x).ToArray();

                        foreach (DataRowView item in lstRemove)
                            item.Delete();

                        // Deleted rows drop out of the default view, so surviving rows get stt 1,
                        // 2, 3 in view order.
                        int i = 1;
                        foreach (DataRowView item in dtCus.DefaultView)
                        {
                            item["stt"] = i++;
                        }
                    }

                    #endregion Query

                    #region Process

                    DataSourceReport.Tables.Add(dtCusBalances);
                    DataSourceReport.Tables.Add(dtCus);
                    // Part 0 of the column spec lays out the totals grid.
                    oBrowse = new FormBrowse(DataSourceReport.Tables["tbTotalBalance"].DefaultView, GetTableShow(KindStyleReport, false));
                    // F7 first commits any pending edit so a just-toggled tag is counted. It then
                    // requires at least one record whose tag reads "True", otherwise showing
                    // message 2140 and stopping. The whole record set, not only the tagged ones,
                    // goes to Arso1t2In.
                    oBrowse.F7 += delegate(object s, EventArgs e)
                                  {
                                      if (oBrowse.ActiveRecord != null)
                                      {
                                          if (oBrowse.DataGrid.ActiveCell != null && oBrowse.DataGrid.ActiveCell.IsInEditMode) oBrowse.DataGrid.ActiveCell.EndEditMode();
                                          oBrowse.ActiveRecord.Update();
                                      }

                                      if (!oBrowse.DataGrid.Records.Any(x => ((x as DataRecord).Cells["tag"].Value).ToString() == "True"))
                                      {
                                          ExMessageBox.Show(2140, "Phải đánh dấu trước khi in!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                          return;
                                      }

                                      Arso1t2In _frmArso1T2 = new Arso1t2In();
                                      _frmArso1T2.Records = oBrowse.DataGrid.Records;
                                      _frmArso1T2.Show();
                                  };
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.frmBrw.PreviewKeyDown += PreviewKeyDown;
                    // Grid editing is off; tags change only through the Space and Ctrl+A/Ctrl+U
                    // handlers.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    #endregion Process
                }
                else
                {
                    #region Process

                    // Refresh path: needs cmd and oBrowse from an earlier first-load call.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @tungay, @denngay, @condition";
                    cmd.Parameters.Add("@tungay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@denngay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = ConditionMa_kh;
                    // The old tables are removed by name first; adding a second table with the
                    // same name would throw.
                    if (DataSourceReport.Tables.Contains("tbTotalBalance"))
                    {
                        DataSourceReport.Tables.Remove("tbTotalBalance");
                    }
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                    {
                        DataSourceReport.Tables.Remove("tbDetail");
                    }

                    DataSet result = Sql.ExcuteReader(cmd);
                    DataTable dtCusBalances = result.Tables[0];
                    DataTable dtCus = result.Tables[1];
                    result.Tables.Remove(dtCus);
                    result.Tables.Remove(dtCusBalances);

                    dtCusBalances.TableName = "tbDetail";
                    dtCus.TableName = "tbTotalBalance";
                                        if (Loai_bc == "1")
                    {

                        var lstRemove = (from DataRowView x in dtCus.DefaultView
                                         where (KindReport == true &&
                                                 Dec(x["ps_no_nt"]) == 0 && Dec(x["ps_co_nt"]) == 0 && Dec(x["ps_no"]) == 0 && Dec(x["ps_co"]) == 0)
                                                 || ((Dec(x["ps_no"]) == 0 && Dec(x["ps_co"]) == 0))
                                         select x).ToArray();

                        foreach (DataRowView item in lstRemove)
                            item.Delete();

                        int i = 1;
                        foreach (DataRowView item in dtCus.DefaultView)
                        {
                            item["stt"] = i++;
                        }
                    }
                    // The spec is fetched again because Ctrl+R may have switched KindStyleReport.
                    var XX = GetTableShow(KindStyleReport, false);

                    DataSourceReport.Tables.Add(dtCusBalances);
                    DataSourceReport.Tables.Add(dtCus);
                    #endregion Process
                    #region ---- Browse_1 ----
                    // Layouts are rebuilt from the new spec and table, since columns can differ
                    // between report kinds.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout oFieldLayout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, XX, DataSourceReport.Tables["tbTotalBalance"]);
                    oBrowse.DataGrid.FieldLayouts.Add(oFieldLayout);

                    SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, XX);

                    oBrowse.DataGrid.DataSource = DataSourceReport.Tables["tbTotalBalance"].DefaultView;

                    if (oBrowse.DataGrid.Records.Count > 0)
                    {
                        // Activation is queued at Background priority so it runs after the grid
                        // has generated records from the new source.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(
                              (Action)(() => { oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0]; })
                              , DispatcherPriority.Background);
                    }

                    // Existing summaries are cleared before oBrowse.UpdateSumaryFields is called
                    // for the new layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    #endregion End Browse 1
                }

                if (M_LAN.Equals("V"))
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString() + ": Tk " + tk_cn.Trim() + " - " + _frmSearch.lblNameAccount.Text);
                }
                else
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString() + ": Account " + tk_cn.Trim() + " - " + _frmSearch.lblNameAccount.Text);
                }

                // ShowDialog blocks until the browse closes. browseClosed is then set before
                // _frmSearch.Close so the Ctrl+L Closing handlers let the close through.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ARSO2MKH_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ignored while the filter row is active, so typing a filter is not taken as a command.
        /// </summary>
        private static void PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord is FilterRecord) return;

            // F5 is read from the live keyboard state and only without modifiers.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }

            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Space:
                        e.Handled = true;
                        SelectEntry();
                        break;
                }
            }

            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.A:
                        SelectAll(true);
                        break;
                    case System.Windows.Input.Key.U:
                        SelectAll(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Toggles the tag of the active data row: true becomes false, false becomes true, and null
        /// or DBNull becomes false.
        /// </summary>
        private static void SelectEntry()
        {
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;

            // Clearing the active cell takes the grid out of cell editing before the value is set
            // in code.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell = null;

            Cell oCell = record.Cells["tag"];
            if (oCell.Value == null || oCell.Value is DBNull)
                oCell.Value = false;
            else
                oCell.Value = !(bool)oCell.Value;

            // Commits the change so the underlying DataRowView holds it before F7 checks tags.
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
        }

        /// <summary>
        /// Ctrl+A passes true and Ctrl+U false; only DataRecord items are touched and the change is
        /// committed at the end.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell = null;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord record = oBrowse.DataGrid.Records[i] as DataRecord;
                if (record != null) record.Cells["tag"].Value = tag;
            }
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
        }

        /// <summary>
        /// Shows the detail rows of the active customer in a second modal browse, laid out by part
        /// 1 of the column spec.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            CellCollection oCell = oBrowse.ActiveRecord.Cells;

            DataRowView drv = (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView;

            string ma_kh = oCell["ma_kh"].Value.ToString().Trim();
            // The filter stays on tbDetail's shared default view until the next F5 or until a
            // refresh replaces the table.
            DataSourceReport.Tables["tbDetail"].DefaultView.RowFilter = "ma_kh = '" + ma_kh + "'";

            var _frmArso1t = new FormBrowse(DataSourceReport.Tables["tbDetail"].DefaultView, GetTableShow(KindStyleReport, true));
            _frmArso1t.frmBrw.LanguageID = "ARSO2MKH_2";
            if (M_LAN.Equals("V"))
            {
                // The Vietnamese title uses the stored g_tk_cn and ten_kh; the English one reads
                // txtAccount and ten_kh2.
                _frmArso1t.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString() + ": Tk " + g_tk_cn + ", khách hàng " + ma_kh + " - " + oCell["ten_kh"].Value.ToString().Trim());
            }
            else
            {
                _frmArso1t.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString() + ": Account " + _frmSearch.txtAccount.Text.Trim() + ", Customer " + ma_kh + " - " + oCell["ten_kh2"].Value.ToString().Trim());
            }
            _frmArso1t.ShowDialog();
        }


        /// <summary>
        /// Reshows the hidden search form for new criteria, with focus queued to the account box.
        /// Each press adds another Closing handler; all of them only cancel and hide while
        /// browseClosed is false.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(
                       (Action)(() => { _frmSearch.txtAccount.IsFocus = true; }),
                       DispatcherPriority.Background);

            _frmSearch.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
                                  {
                                      if (browseClosed) return;
                                      ee.Cancel = true;
                                      _frmSearch.Visibility = Visibility.Hidden;
                                  };
        }

        /// <summary>
        /// Reruns the query from the search form's current values. cbMauBaoCao2 "1" gives
        /// KindReport false, so KindStyleReport 2; any other value gives 1.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool _KindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                _KindReport = false;
            CallGridVouchers(false, _frmSearch.txtAccount.Text.Trim() ,
                                   _frmSearch.txtCustomer.Text.Trim(),
                                   _frmSearch.lblNameCustomer.Text.Trim(),
                                   _frmSearch.txtma_dvcs.Text.Trim(),
                                   _frmSearch.TxtStartDateTime.Value,
                                   _frmSearch.TxtEndDateTime.Value,
                                   _KindReport);

        }

        #endregion Function

        #region Common Function

        /// <summary>
        /// Picks the Vbrowse or Ebrowse column by language (M_LAN "V" or anything else) and by
        /// KindReport 1 or 2. It then splits that text on '|'. For "a|b", isDetail true returns "b"
        /// and false returns "a".
        /// </summary>
        public static string GetTableShow(int KindReport, bool isDetail)
        {
            string table = string.Empty;

            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            table = CommandInfo["Vbrowse1"].ToString();
                            break;

                        case 2:
                            table = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;

                default:
                    switch (KindReport)
                    {
                        case 1:
                            table = CommandInfo["Ebrowse1"].ToString();
                            break;

                        case 2:
                            table = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            if (isDetail)
                return table.Split('|')[1];
            return table.Split('|')[0];
        }

        /// <summary>
        /// Null and blank values give 0; DBNull.Value's text is empty, so it also gives 0. Anything
        /// else goes through Convert.ToDecimal.
        /// </summary>
        public static decimal Dec(object value)
        {
            if (value == null) return 0;
            if (value.ToString().Trim() == "") return 0;
            return Convert.ToDecimal(value);
        }

        #endregion Common Function
    }
}

/*
 * Drives a voucher browse report in three stages: a filter form, a grid of stored-procedure
 * results, and a report preview. Run loads the command row for Menu_Id and shows the filter form
 * FrmLoc modally. CallGridVouchers with isFirstLoad true builds the SqlCommand and
 * FormBrowseDynamic once, caches them in static fields and shows the browse modally. Later calls
 * with false, including the one made by the Ctrl+R handler, reuse that cached command and grid to
 * refresh the data. All of this state is static and shared, so Run must set CommandInfo before any
 * grid call, and a first-load call must come before any refresh.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using POBK3VVX.Properties;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport;

namespace POBK3VVX
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command definition row for the current menu. It supplies titles, the stored procedure
        /// name, browse field lists and the report file.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        static FrmLoc _frmSearch;
        /// <summary>
        /// Set to true only after the browse dialog returns, so that the filter form's Closing
        /// handlers stop cancelling its close.
        /// </summary>
        static bool browseClosed;
        /// <summary>
        /// Stored-procedure command built on first load and reused, with only its parameter values
        /// changed, by every refresh and template reload.
        /// </summary>
        static SqlCommand cmd;
        static FormBrowseDynamic oBrowse;
        /// <summary>
        /// Report style passed to ReportManager on F7.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// Summary column names chosen by GetTableShow for the selected report kind and type.
        /// </summary>
        static string[] sumFields;
        public static string LoaiBaoCao;
        public override void Run()
        {
            // Namespace and the menu id are inherited StartupBase state.
            Namespace = Assembly.GetExecutingAssembly().GetName().Name;
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // The cast throws if the system variable is not a DateTime. This read happens before
            // the CommandInfo null check.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

            if (CommandInfo == null)
            {
                ExMessageBox.Show(255, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK,
                                MessageBoxImage.Information);
                // When running inside the ZalnoVel host, the host process is left running; only a
                // standalone run shuts the application down.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            else
            {
                // The title comes from "bar", and the next lines replace it with "bar2" whenever
                // the language option M_LAN is not "V".
                _frmSearch = new FrmLoc
                {
                    Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString()),
                };
                browseClosed = false;
                if (M_LAN != "V") _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                _frmSearch.TxtStartDateTime.Focus();
                // ShowDialog blocks Run until the filter form is finally closed.
                _frmSearch.ShowDialog();
            }
        }

        /// <summary>
        /// Loads stored-procedure results into the browse grid. With isFirstLoad true, it creates
        /// the command and window, wires the handlers and shows the grid modally; with false, it
        /// only refreshes the existing grid. Any exception is passed to ErrorLog.CatchMessage
        /// instead of propagating.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter)
        {
            try
            {
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowseDynamic(SysObj, Assembly.GetExecutingAssembly().GetName().Name + ".exe", "v_ct70");
                    //define store proc
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;

                    // A date whose ToString is empty is sent as an empty string; otherwise it is
                    // cast to DateTime and sent as eight digits in yyyyMMdd order. A null date
                    // throws here and ends in the catch block.
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@sKey", SqlDbType.VarChar).Value = filter;

                    DataSet source = SysObj.ExcuteReader(cmd);
                    DataTable table = source.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is detached first. The
                    // name "tbDetail" is also the name F7 uses when copying grid rows for the
                    // report.
                    source.Tables.Remove(table);
                    table.TableName = "tbDetail";

                    // Field lists from the command row are used only when the browse object has
                    // not already filled BrowseFields: VBrowse1 for "V", EBrowse1 otherwise.
                    if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Trim();
                        }
                        else
                        {
                            oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Trim();
                        }
                    }
                    oBrowse.ObrowseView = table.DefaultView;

                    // The sort setting is queued at Background priority from Loaded, so it runs
                    // after the grid's pending higher-priority loading work.
                    oBrowse.frmBrw.Loaded += (s, e) => oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        (oBrowse.frmBrw.oBrowse).FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;
                    }));

                    #region event handlers
                    // Handlers are attached only in the first-load branch, so refresh calls never
                    // add duplicates.
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.LoadTemplate += oBrowse_LoadTemplate;
                    #endregion

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    // The filter button is added only if the toolbar holds an element named
                    // "tbReport" that is a ToolBar.
                    ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    if (tb != null)
                    {
                        ToolBarButton tbtnFilter = new ToolBarButton
                        {
                            Text = M_LAN.Equals("V") ? "Màn hình lọc" : "Filter Windows",
                            Name = "btnSelect",
                            ImagePath = @"Images\Search.png",
                            BorderBrush = null
                        };
                        // While the browse is open, closing is cancelled and the window is only
                        // hidden. The same filter instance and its values then survive for the
                        // next reopen and for Ctrl+R.
                        tbtnFilter.Click += (s, e) =>
                        {
                            _frmSearch.isFirstLoad = false;
                            _frmSearch.Visibility = Visibility.Visible;
                            _frmSearch.TxtStartDateTime.Focus();
                            _frmSearch.Closing += (ss, ee) =>
                            {
                                // After the browse has closed, the close is allowed, so the final
                                // _frmSearch.Close() really closes the form.
                                if (browseClosed) return;
                                ee.Cancel = true;
                                _frmSearch.Visibility = Visibility.Hidden;
                            };
                        };
                    }
                }
                else
                {
                    // Refresh path. It depends on cmd and oBrowse from an earlier first-load call;
                    // without one, this throws and the error is logged by the catch block.
                    cmd.Parameters["@ngay_ct1"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@ngay_ct2"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@sKey"].Value = filter;

                    DataSet source = SysObj.ExcuteReader(cmd);
                    DataTable table = source.Tables[0];
                    source.Tables.Remove(table);
                    table.TableName = "tbDetail";
                    // Records[0] is read inside the queued action, after the DataSource swap below
                    // has run. This makes the first record of the new data active, and only when
                    // both the old grid and the new table have rows.
                    if (oBrowse.DataGrid.Records.Count > 0 && table.Rows.Count > 0)
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                       {
                           oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                       }), DispatcherPriority.Background);
                    }

                    oBrowse.frmBrw.oBrowse.DataSource = table.DefaultView;
                    // Summaries are cleared and then rebuilt by UpdateSumaryFields for the new
                    // data source.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    //asign sumfield
                    oBrowse.UpdateSumaryFields();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "POBK3VVXBrowse";
                    // Blocks until the browse window closes.
                    oBrowse.ShowDialog();
                    // browseClosed must be set before Close; otherwise the Closing handlers would
                    // cancel the close and only hide the form.
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Ctrl+L reopens the hidden filter form, in the same way as the toolbar filter button.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reruns the cached command with its last parameter values and rebuilds the grid layout
        /// from the vbrowse field list. It relies on a prior first-load call, since it uses cmd and
        /// oBrowse directly.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            DataSet source = SysObj.ExcuteReader(cmd);
            DataTable table = source.Tables[0];
            source.Tables.Remove(table);
            // Layouts are cleared before the new one is added, so that it sits at index 0, the
            // index used for SummaryDefinitions below.
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, table);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
            oBrowse.frmBrw.oBrowse.DataSource = table.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Refreshes with the filter form's current date values and advanced filter string,
            // without reopening the form.
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.GetStringAdvance());
        }

        /// <summary>
        /// Picks a browse field list and its summary columns. Language selects the Vbrowse or
        /// Ebrowse column, KindReport selects suffix 1 or 2, and LoaiBc selects the segment of that
        /// column split on '|'. For example, "V", 2 and 3 return segment index 2 of Vbrowse2 and
        /// set eleven summary fields. Other KindReport or LoaiBc values return an empty string and
        /// leave sumFields unchanged, and a column with too few segments throws.
        /// </summary>
        public static string GetTableShow(int KindReport, int LoaiBc)
        {
            string filter = string.Empty;
            // This local M_LAN hides the inherited field and is upper-cased, so an option value of
            // "v" also matches case "V".
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            switch (LoaiBc)
                            {
                                case 1:
                                    sumFields = new string[] { "so_luong", "tien" };
                                    filter = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                                    break;
                                case 2:
                                    sumFields = new string[] { "so_luong", "tien0", "cp", "tien", "thue" };
                                    filter = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                                    break;
                                case 3:
                                    sumFields = new string[] { "so_luong", "tien0", "cp", "nk", "tien", "thue" };
                                    filter = CommandInfo["Vbrowse1"].ToString().Split('|')[2];                                    
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case 2:
                            switch (LoaiBc)
                            {
                                case 1:
                                    sumFields = new string[] { "so_luong", "tien_nt", "tien" };
                                    filter = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                                    break;
                                case 2:
                                    sumFields = new string[] { "so_luong", "tien_nt0", "cp_nt", "tien_nt", "thue_nt", "tien0", "cp", "tien", "thue" };
                                    filter = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                                    break;
                                case 3:
                                    sumFields = new string[] { "so_luong", "tien_nt0", "cp_nt", "nk_nt", "tien_nt", "thue_nt", "tien0", "cp", "nk", "tien", "thue" };
                                    filter = CommandInfo["Vbrowse2"].ToString().Split('|')[2];                                    
                                    break;
                                default:
                                    break;
                            }
                            break;
                    }
                    break;
                // Every language other than "V" uses the Ebrowse columns.
                default:
                    switch (KindReport)
                    {
                        case 1:
                            switch (LoaiBc)
                            {
                                case 1:
                                    sumFields = new string[] { "so_luong", "tien" };
                                    filter = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                                    break;
                                case 2:
                                    sumFields = new string[] { "so_luong", "tien_nt0", "cp_nt", "tien_nt", "thue_nt", "tien0", "cp", "tien", "thue" };
                                    filter = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                                    break;
                                case 3:
                                    sumFields = new string[] { "so_luong", "tien_nt0", "cp_nt", "nk_nt", "tien_nt", "thue_nt", "tien0", "cp", "nk", "tien", "thue" };
                                    filter = CommandInfo["Ebrowse1"].ToString().Split('|')[2];                                    
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case 2:
                            switch (LoaiBc)
                            {
                                case 1:
                                    sumFields = new string[] { "so_luong", "tien_nt", "tien" };
                                    filter = CommandInfo["Ebrowse2"].ToString().Split('|')[0];                                    
                                    break;
                                case 2:
                                    sumFields = new string[] { "so_luong", "tien_nt0", "cp_nt", "tien_nt", "thue_nt", "tien0", "cp", "tien", "thue" };
                                    filter = CommandInfo["Ebrowse2"].ToString().Split('|')[1];                                    
                                    break;
                                case 3:
                                    sumFields = new string[] { "so_luong", "tien_nt0", "cp_nt", "nk_nt", "tien_nt", "thue_nt", "tien0", "cp", "nk", "tien", "thue" };
                                    filter = CommandInfo["Ebrowse2"].ToString().Split('|')[2];                                    
                                    break;
                                default:
                                    break;
                            }
                            break;
                    }
                    break;
            }
            return filter;
        }

        /// <summary>
        /// F7 copies the grid's rows into a new DataSet as "tbDetail", applying the grid filter. It
        /// previews them with the command's report file and then resets the filter on that DataSet.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            DataSet ds = new DataSet();
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "tbDetail");
            rm.Preview(ds);
            SysFunc.ResetFilter(ref ds, "tbDetail");
        }

        /// <summary>
        /// Sums a column over the rows whose fTag is 1 and formats the total with a format string
        /// option: M_IP_TIEN_NT for names ending in "_nt", M_IP_TIEN otherwise. For example,
        /// "tien_nt" uses M_IP_TIEN_NT. A null table returns an empty string.
        /// </summary>
        public static string TinhTong(string colName, DataTable table)
        {
            if (table == null) return "";
            string Ip = "";
            if (colName.EndsWith("_nt")) Ip = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            else Ip = SysObj.GetOption("M_IP_TIEN").ToString();
            decimal Total = new decimal();
            // Compute returns DBNull when no rows match; the total then stays 0 and is still
            // formatted. A non-DBNull result must be a decimal, or the cast throws.
            object obj = table.Compute("SUM(" + colName + ")", "fTag = 1");
            if (!(obj is DBNull) && obj != null)
                Total = (decimal)obj;
            return Total.ToString(Ip);
        }

    }
}

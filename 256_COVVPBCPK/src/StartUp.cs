/*
 * Runs an allocation workflow for a chosen range of periods. It reads command settings and system
 * options, then shows the filter dialog `loc`. After that it calls stored procedures named in the
 * pipe-separated `store_proc` field: segment 0 reads the data, 1 aggregates, 2 allocates and 3
 * posts. `Show` builds the shared read command `cmd` and the `oBrowse` master/detail form. The F4,
 * F5 and F6 handlers, and the toolbar buttons that call them, each run one procedure and then
 * re-execute `cmd` to reload both grids. When a `he_so` cell is edited in the detail grid, the
 * value is written straight to `covvpbct`. Every handler depends on `loc`, `cmd` and
 * `drCommandInfo` having been set by `Show`.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Diagnostics;

namespace COVVPBCPK
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Default currency code. `Show` replaces it with the `M_MA_NT0` option before any
        /// procedure runs.
        /// </summary>
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Filled from the first row of `UserInfo` through `Convert.ToInt16`, so a `user_id` above
        /// 32767 would overflow there.
        /// </summary>
        public static int M_User_Id = 0;
        public static string KeyFilter = "";
        /// <summary>
        /// Read from the `M_ROUND` system variable as a 16-bit value.
        /// </summary>
        public static int m_round = 0;

        /// <summary>
        /// Window message codes sent through `SendMessage` to the host's waiting-window handle.
        /// `RF_PROCESSWAITINGSHOW` goes out before the initial read and `RF_PROCESSWAITING` after
        /// it.
        /// </summary>
        private const int RF_PROCESSMESSAGE = 0xA123;
        private const int RF_PROCESSWAITINGSHOW = 0xA126;
        private const int RF_PROCESSWAITING = 0xA125;
        int nYear = DateTime.Now.Year - 1;

        /// <summary>
        /// `SendMessage` is synchronous, so each call returns only after the waiting window has
        /// handled the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Int32 SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] Int32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The read procedure with the filter values captured when `Show` ran. The F4, F5 and F6
        /// handlers execute it again unchanged to refresh the grids, so those handlers must only
        /// run after `Show` has built it.
        /// </summary>
        SqlCommand cmd = null;

        /// <summary>
        /// The two-grid browse form. `frmBrw.oBrowse` is the master grid bound to `Tables[0]`, and
        /// `frmBrw.oBrowseCt` is the detail grid bound to `Tables[1]`.
        /// </summary>
        private LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;

        /// <summary>
        /// Settings row for the menu command. Its `store_proc`, `Ebrowse1`/`Vbrowse1`, `Title`,
        /// `bar` and `bar2` columns drive every procedure name and grid layout used here.
        /// </summary>
        public static DataRow drCommandInfo;

        public static DateTime M_ngay_ct0, M_NGAY_DONG_SO;

        /// <summary>
        /// The filter dialog. Its controls are read again by every handler to supply the year, the
        /// period range, `stt`, `ma_dvcs`, `ma_qs` and `so_ct` parameters.
        /// </summary>
        public static PBCPK_tbLoc loc = null;

        /// <summary>
        /// `Namespace` has to be set before `Show`, because `Show` immediately uses the base class
        /// services.
        /// </summary>
        public override void Run()
        {
            Namespace = "COVVPBCPK";

            // Display Menu.
            Show(Menu_Id);
        }


        #region Display Screen
        private void Show(String id)
        {
            // `Application.Shutdown` only asks the application to end and does not stop this
            // method. The null check a few lines below is what actually leaves `Show` when no
            // command row is found.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            if (drCommandInfo == null) Application.Current.Shutdown();

            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            m_round = System.Convert.ToInt16(SysObj.GetSysVar("M_ROUND"));

            // Also leaves when the row exists but carries no columns, before any system variable
            // is cast.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            // Parsed through `ToString` and `ToInt16`. A non-numeric `user_id` throws here, before
            // the dialog is shown.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
            loc = new PBCPK_tbLoc();
            // `Cat_Dau` transforms the `Title` text before it becomes the dialog caption.
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());

            // Blocks until the dialog closes. If `isOk` is false, nothing is queried and control
            // goes straight to closing `loc`.
            loc.ShowDialog();
            if (loc.isOk)
            {
              
                //Sql Exec
                cmd = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[0]);
                // The same seven parameters are repeated for the aggregate, allocate and post
                // procedures, and those three also get `@user_id`. The `@stt` value is the text of
                // `txtstt`, which the provider converts to `Int` at execution, so non-numeric text
                // fails at that point.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = loc.txtYear1.Value;
                cmd.Parameters.Add("@thang1", SqlDbType.Int).Value = loc.txtPeriod1.Value;
                cmd.Parameters.Add("@thang2", SqlDbType.Int).Value = loc.txtPeriod2.Value;
                cmd.Parameters.Add("@stt", SqlDbType.Int).Value = loc.txtstt.Text;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMa_dvcs.Text;
                cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = loc.txtma_qs.Text;
                cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = loc.txtso_ct.Text;
                // Sent before the read and possible aggregation so the host shows its waiting
                // indicator during the database work.
                SendMessage(SysObj.HandleWaiting, RF_PROCESSWAITINGSHOW, IntPtr.Zero, new IntPtr(49));
                DataSet dsData = new DataSet();
                // The result must contain at least two tables. The rest of the code treats
                // `Tables[0]` as master rows and `Tables[1]` as detail rows.
                dsData = Sql.ExcuteReader(cmd);
                // No master rows means nothing is aggregated yet for this filter. The aggregate
                // procedure runs once and `cmd` is re-executed. If it still returns nothing, the
                // browse opens empty.
                if (dsData.Tables[0].DefaultView.Count == 0)
                {
                    // Takes the second pipe segment: a `store_proc` of `read|agg|alloc|post` gives
                    // `agg` here. Segment 2 is used by F6 and segment 3 by F4.
                    SqlCommand cmdAggregate = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[1]);
                    cmdAggregate.CommandType = CommandType.StoredProcedure;
                    cmdAggregate.Parameters.Add("@nam", SqlDbType.Int).Value = loc.txtYear1.Value;
                    cmdAggregate.Parameters.Add("@thang1", SqlDbType.Int).Value = loc.txtPeriod1.Value;
                    cmdAggregate.Parameters.Add("@thang2", SqlDbType.Int).Value = loc.txtPeriod2.Value;
                    cmdAggregate.Parameters.Add("@stt", SqlDbType.Int).Value = loc.txtstt.Text;
                    cmdAggregate.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMa_dvcs.Text;
                    cmdAggregate.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = loc.txtma_qs.Text;
                    cmdAggregate.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = loc.txtso_ct.Text;
                    cmdAggregate.Parameters.Add("@user_id", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_id"].ToString();
                    Sql.ExcuteNonQuery(cmdAggregate);
                    dsData = Sql.ExcuteReader(cmd);
                }
                SendMessage(SysObj.HandleWaiting, RF_PROCESSWAITING, IntPtr.Zero, new IntPtr(49));

                string[] val;

                // Any `M_LAN` value other than `V` uses the `Ebrowse1` layout.
                if (SysObj.GetOption("M_LAN").ToString() != "V")
                {
                    val = drCommandInfo["Ebrowse1"].ToString().Split('|');
                }
                else
                {
                    val = drCommandInfo["Vbrowse1"].ToString().Split('|');
                }
                // The layout string needs at least two pipe segments. Segment 0 is the master grid
                // spec and segment 1 is the detail grid spec.
                string sFilter = val[0];
                string sFilter1 = val[1];

                // When the chosen `stt` row has `cach_pb` equal to `1`, the detail spec gets
                // `he_so:E`. `Replace` changes every occurrence, so `ma_vv;he_so` becomes
                // `ma_vv;he_so:E`, and a name such as `he_so2` would change too.
                if (loc.txtstt.RowResult["cach_pb"].ToString() == "1")
                {
                    sFilter1 = sFilter1.Replace("he_so","he_so:E");
                }
                // `ma_vv_me;tk_co` is passed as the column list. These are the same two master
                // columns that `oBrowseCt_EditModeEnded` uses to find the `covvpbct` row.
                oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, dsData.Tables[0].DefaultView, dsData.Tables[1].DefaultView, sFilter, sFilter1, "ma_vv_me;tk_co");

                // `{1:00}` pads the start period to two digits, so period 3 shows as `03`. The end
                // period is not shown in the title.
                oBrowse.frmBrw.Title = SysObj.GetOption("M_LAN").ToString() == "V" ? string.Format("{0}: ky {1:00}/{2}", SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()), loc.txtPeriod1.Value, loc.txtYear1.Value)
                  : string.Format("{0}: period {1:00}/{2}", drCommandInfo["bar2"].ToString(), loc.txtPeriod1.Value, loc.txtYear1.Value);

                // The toolbar buttons added below call these same handlers, so the keys and the
                // buttons behave identically.
                oBrowse.F5 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F6 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F4 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F7 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                // Saves each finished detail-cell edit immediately. This is why the F4, F5 and F6
                // handlers end edit mode first.
                oBrowse.frmBrw.oBrowseCt.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(oBrowseCt_EditModeEnded);
                // If `tbReport` is not found, no buttons are added, but the function keys still
                // work.
                ToolBar tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                if (tbReport != null)
                {
                    (tbReport.Items[0] as ToolBarButton).Visibility = Visibility.Collapsed;
                    (tbReport.Items[1] as ToolBarButton).Visibility = Visibility.Collapsed;
                    (tbReport.Items[2] as ToolBarButton).Visibility = Visibility.Collapsed;
                    (tbReport.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;

                    // Each button's `ToolTip` names the function key whose handler its `Click`
                    // calls.
                    ToolBarButton AggregateBtn = new ToolBarButton()
                    {
                        Text = M_LAN.Equals("V") ? "Tập hợp" : "Aggregate",
                        Name = "btnAggregate",
                        ToolTip = "F5",
                        ImagePath = @"Images\Calculator.png",
                        BorderBrush = null,
                    };
                    // Passes null arguments. The handlers never read `sender` or `e`, so this is
                    // equivalent to pressing the key.
                    AggregateBtn.Click += delegate(object s, RoutedEventArgs e) { oBrowse_F5(null, null); };

                    ToolBarButton PostBtn = new ToolBarButton()
                    {
                        Text = M_LAN.Equals("V") ? "Phân bổ" : "Allocate",
                        Name = "btnAllocate",
                        ToolTip = "F6",
                        ImagePath = @"Images\Preview.png",
                        BorderBrush = null,
                    };
                    PostBtn.Click += delegate(object s, RoutedEventArgs e) { oBrowse_F6(null, null); };

                    ToolBarButton GlBtn = new ToolBarButton()
                    {
                        Text = M_LAN.Equals("V") ? "Chuyển sổ cái" : "Post GL",
                        Name = "btnPost",
                        ToolTip = "F4",
                        ImagePath = @"Images\Edit.png",
                        BorderBrush = null,
                    };
                    GlBtn.Click += delegate(object s, RoutedEventArgs e) { oBrowse_F4(null, null); };

                    // Inserting at 1, 2 and 3 places the new buttons right after the first
                    // collapsed item. The other three hidden items are pushed behind them.
                    tbReport.Items.Insert(1, AggregateBtn);
                    tbReport.Items.Insert(2, PostBtn);
                    tbReport.Items.Insert(3, GlBtn);
                    // Gives the master grid focus so the function keys reach the browse as soon as
                    // it opens.
                    oBrowse.frmBrw.oBrowse.Focus();
                }
                oBrowse.frmBrw.LanguageID = "COVVPBCPK_1";
                // Blocks until the browse closes. All handler work happens inside this call.
                oBrowse.ShowDialog();
            }

            // Runs for both outcomes of the dialog, including cancellation.
            loc.Close();
            // The process ends only when it is not running inside ZalnoVel. When hosted, the host
            // keeps running after the browse closes.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        /// <summary>
        /// Treats master rows with a non-blank `stt_rec` as already posted. If none exist, it shows
        /// a message and stops; otherwise it hands only those rows to `FrmIn`. The `DataSource`
        /// must be a `DataView`, or the cast leaves `data` null.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            DataView data = (oBrowse.DataGrid.DataSource as DataView);
            if (data.Cast<DataRowView>().Where(x=> !String.IsNullOrEmpty(x["stt_rec"].ToString().Trim())).ToArray().Length == 0)
            {
                ExMessageBox.Show(16, SysObj, "Chưa chuyển sổ cái!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return; 
            }

            (new FrmIn() { Rows = data.Cast<DataRowView>().Where(x => !String.IsNullOrEmpty(x["stt_rec"].ToString().Trim())).ToArray() }).ShowDialog();
            
        }

        /// <summary>
        /// Allocation through procedure segment 2. Ending the edit and calling `Update` first makes
        /// a pending `he_so` edit reach `covvpbct` through `oBrowseCt_EditModeEnded` before the
        /// procedure reads it. Nothing happens when the master grid has no records.
        /// </summary>
        void oBrowse_F6(object sender, EventArgs e)
        {
            if (oBrowse.frmBrw.oBrowseCt.ActiveCell != null) oBrowse.frmBrw.oBrowseCt.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null) (oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Update();
            if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
            {
                // Only the first master record decides the warning. A non-blank `stt_rec` there
                // selects the stronger "already posted" confirmation, and either prompt defaults
                // to No.
                if (String.IsNullOrEmpty(((oBrowse.frmBrw.oBrowse.Records[0] as DataRecord).DataItem as DataRowView)["stt_rec"].ToString().Trim()))
                {
                    if (ExMessageBox.Show(4046, SysObj, "Có chắc chắn phân bổ lại không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                else
                {
                    if (ExMessageBox.Show(4050, SysObj, "Đã chuyển sổ cái, có chắc chắn phân bổ lại không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                SqlCommand cmdAllocate = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[2]);
                cmdAllocate.CommandType = CommandType.StoredProcedure;
                cmdAllocate.Parameters.Add("@nam", SqlDbType.Int).Value = loc.txtYear1.Value;
                cmdAllocate.Parameters.Add("@thang1", SqlDbType.Int).Value = loc.txtPeriod1.Value;
                cmdAllocate.Parameters.Add("@thang2", SqlDbType.Int).Value = loc.txtPeriod2.Value;
                cmdAllocate.Parameters.Add("@stt", SqlDbType.Int).Value = loc.txtstt.Text;
                cmdAllocate.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMa_dvcs.Text;
                cmdAllocate.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = loc.txtma_qs.Text;
                cmdAllocate.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = loc.txtso_ct.Text;
                cmdAllocate.Parameters.Add("@user_id", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_id"].ToString();
                Sql.ExcuteNonQuery(cmdAllocate);

                ExMessageBox.Show(2350, SysObj, "Chương trình đã thực hiện xong!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

                DataSet dsData;
                // Re-executes the shared read command so both grids show what the procedure wrote.
                dsData = Sql.ExcuteReader(cmd);
                int _index = -1;
                // Remembers the active master position so it can be restored after rebinding. If
                // record 4 was active and only 3 come back, the first record is selected instead.
                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null) _index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                oBrowse.ObrowseView = dsData.Tables[0].DefaultView;
                oBrowse.ObrowseViewCt = dsData.Tables[1].DefaultView;
                oBrowse.frmBrw.oBrowse.DataSource = dsData.Tables[0].DefaultView;
                if (dsData.Tables[0].DefaultView.Count >= 0)
                {
                    // Deferred at `Input` priority so the grid has built its new `Records` from
                    // the rebound source before the active record is set.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
                    {
                        if (_index >= 0 && oBrowse.frmBrw.oBrowse.Records.Count > _index) oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[_index];
                        else if (oBrowse.frmBrw.oBrowse.Records.Count > 0) oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                    })); 
                }   
                // The detail grid is rebound last, after the master source and views are replaced.
                oBrowse.frmBrw.oBrowseCt.DataSource = dsData.Tables[1].DefaultView;

            }
        }
        /// <summary>
        /// Aggregation through procedure segment 1. Unlike F6 and F4, it runs even when the master
        /// grid is empty. It always asks for confirmation, with the stricter prompt when the first
        /// master record has a non-blank `stt_rec`.
        /// </summary>
        void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.frmBrw.oBrowseCt.ActiveCell != null) oBrowse.frmBrw.oBrowseCt.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null) (oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Update();
            if (oBrowse.frmBrw.oBrowse.Records.Count > 0 && !String.IsNullOrEmpty(((oBrowse.frmBrw.oBrowse.Records[0] as DataRecord).DataItem as DataRowView)["stt_rec"].ToString().Trim())) 
            {
                if (ExMessageBox.Show(4051, SysObj, "Đã chuyển sổ cái, có chắc chắn tập hợp lại không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }              
            }
            else {
                if (ExMessageBox.Show(4047, SysObj, "Có chắc chắn tập hợp lại không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }
            }   
             

                SqlCommand cmdAggregate = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[1]);
                cmdAggregate.CommandType = CommandType.StoredProcedure;
                cmdAggregate.Parameters.Add("@nam", SqlDbType.Int).Value = loc.txtYear1.Value;
                cmdAggregate.Parameters.Add("@thang1", SqlDbType.Int).Value = loc.txtPeriod1.Value;
                cmdAggregate.Parameters.Add("@thang2", SqlDbType.Int).Value = loc.txtPeriod2.Value;
                cmdAggregate.Parameters.Add("@stt", SqlDbType.Int).Value = loc.txtstt.Text;
                cmdAggregate.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMa_dvcs.Text;
                cmdAggregate.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = loc.txtma_qs.Text;
                cmdAggregate.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = loc.txtso_ct.Text;
                cmdAggregate.Parameters.Add("@user_id", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_id"].ToString();
                Sql.ExcuteNonQuery(cmdAggregate);

                ExMessageBox.Show(2350, SysObj, "Chương trình đã thực hiện xong!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // Reloads with `cmd`. Unlike the other two handlers, the selection moves to the
                // first record rather than back to the previous position.
                DataSet dsData = Sql.ExcuteReader(cmd);
                oBrowse.ObrowseView = dsData.Tables[0].DefaultView;
                oBrowse.ObrowseViewCt = dsData.Tables[1].DefaultView;
                oBrowse.frmBrw.oBrowse.DataSource = dsData.Tables[0].DefaultView;
                if (dsData.Tables[0].DefaultView.Count >= 0)
                {
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
                    {
                        if (oBrowse.frmBrw.oBrowse.Records.Count > 0) oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                    }));
                    
                }
                oBrowse.frmBrw.oBrowseCt.DataSource = dsData.Tables[1].DefaultView;
        }
        #endregion

        /// <summary>
        /// Only `he_so` edits are persisted, and each edit is saved at once. The row key combines
        /// the active master record's `ma_vv_me` and `tk_co`, the edited detail row's `ma_vv`, and
        /// the filter's year, unit and `stt`. Only the end period `thang2` is matched, not the
        /// start period.
        /// </summary>
        void oBrowseCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            switch (e.Cell.Field.Name)
            {
                case "he_so":
                    // The master record is read when the edit ends. The detail rows being edited
                    // must therefore belong to the currently active master record for the key to
                    // match.
                    DataRecord record = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord);
                    string _sql = @"UPDATE covvpbct SET he_so = @he_so WHERE thang = @thang2 and nam = @nam AND [ma_dvcs] = @ma_dvcs AND [stt_pb] = @stt AND [ma_vv_me] = @ma_vv_me AND tk_co = @tk_co AND [ma_vv] = @ma_vv";
                    SqlCommand cmd = new SqlCommand(_sql);
                    cmd.Parameters.Add("@he_so", SqlDbType.Decimal).Value = e.Cell.Record.Cells["he_so"].Value;
                    cmd.Parameters.Add("@thang2", SqlDbType.Int).Value = loc.txtPeriod2.Value;
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = loc.txtYear1.Value;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMa_dvcs.Text;
                    cmd.Parameters.Add("@stt", SqlDbType.VarChar).Value = loc.txtstt.Text;
                    cmd.Parameters.Add("@ma_vv_me", SqlDbType.VarChar).Value = record.Cells["ma_vv_me"].Value;
                    cmd.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = record.Cells["tk_co"].Value;
                    cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = e.Cell.Record.Cells["ma_vv"].Value;
                    Sql.ExcuteNonQuery(cmd);
                    break;
             
            }
        }

        /// <summary>
        /// Posting through procedure segment 3. It needs at least one master record and a Yes
        /// answer. It then reloads through `cmd` and restores the previously active master
        /// position, the same way F6 does.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            if (oBrowse.frmBrw.oBrowseCt.ActiveCell != null) oBrowse.frmBrw.oBrowseCt.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null) (oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Update();
            if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
            {
                if (ExMessageBox.Show(4049, SysObj, "Có chắc chắn chuyển sổ cái không?", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }
                SqlCommand cmdPost = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[3]);
                cmdPost.CommandType = CommandType.StoredProcedure;
                cmdPost.Parameters.Add("@nam", SqlDbType.Int).Value = loc.txtYear1.Value;
                cmdPost.Parameters.Add("@thang1", SqlDbType.Int).Value = loc.txtPeriod1.Value;
                cmdPost.Parameters.Add("@thang2", SqlDbType.Int).Value = loc.txtPeriod2.Value;
                cmdPost.Parameters.Add("@stt", SqlDbType.Int).Value = loc.txtstt.Text;
                cmdPost.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMa_dvcs.Text;
                cmdPost.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = loc.txtma_qs.Text;
                cmdPost.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = loc.txtso_ct.Text;
                cmdPost.Parameters.Add("@user_id", SqlDbType.VarChar).Value = SysObj.UserInfo.Rows[0]["user_id"].ToString();
                // Runs with the filter values from `loc`, not with the selected rows, so every row
                // matching the filter is posted.
                Sql.ExcuteNonQuery(cmdPost);

                ExMessageBox.Show(2350, SysObj, "Chương trình đã thực hiện xong!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

                DataSet dsData;
                dsData = Sql.ExcuteReader(cmd);
                int _index = -1;
                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null) _index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                oBrowse.ObrowseView = dsData.Tables[0].DefaultView;
                oBrowse.ObrowseViewCt = dsData.Tables[1].DefaultView;
                oBrowse.frmBrw.oBrowse.DataSource = dsData.Tables[0].DefaultView;
                if (dsData.Tables[0].DefaultView.Count >= 0)
                {
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
                    {
                        if (_index >= 0 && oBrowse.frmBrw.oBrowse.Records.Count > _index) oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[_index];
                        else if (oBrowse.frmBrw.oBrowse.Records.Count > 0) oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                    })); 
                }
                // Bound after the master grid, so the detail view matches the reloaded master
                // data.
                oBrowse.frmBrw.oBrowseCt.DataSource = dsData.Tables[1].DefaultView;

            }
        }
    }
}

/*
 * Opens a filter dialog, then shows the selected year and unit's records in a master/detail browse
 * grid where they can be viewed, added, edited or deleted. `Run` loads the system dates and the
 * command row for `Menu_Id`, then shows `FrmLoc` modally. `CallGridVouchers(true)` builds the
 * stored procedure command from `ngay_FrmLoc` and `ma_dvcs_FrmLoc`, fills `DataSourceReport`,
 * creates the browse window and wires keys and toolbar buttons. Keys, buttons and
 * `CallGridVouchers(false)` reloads all share static state: `CommandInfo`, `oBrowse`,
 * `DataSourceReport` and the saved `cmd`. Add, edit and delete are refused while `ngay_FrmLoc` is
 * on or before the lock date `M_ngay_ks`.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using System.Data;
using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using System.Data.SqlClient;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using SmDefine;
using SmErrorLib;
using JalroTra;
using System.Collections.Specialized;

namespace COXLLKNVL
{

    /// <summary>
    /// All members are static, so this state lives for the whole process and is shared by every
    /// browse window this class opens.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command row found for `Menu_Id`. It supplies the `bar`/`bar2` titles, the `store_proc`
        /// name and the `VBrowse1`/`EBrowse1` grid layouts.
        /// </summary>
        static DataRow CommandInfo;
        /// <summary>
        /// Created only on a first load; every later reload and every key or button handler works
        /// on this same instance.
        /// </summary>
        static FormBrowse2 oBrowse;
        /// <summary>
        /// After a load, index 0 holds `tbMain`, index 1 holds `tbDetail`, and the two are joined
        /// by `tag_Relation`. The view, edit, add and delete methods read the tables by these
        /// indexes.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        /// <summary>
        /// Built on a first load and reused unchanged by each reload, so a reload repeats the same
        /// year and unit parameters.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();

        public static bool isreadonly = false;
        /// <summary>
        /// Read only when the command is built on a first load. Changing it later has no effect on
        /// reloads, which reuse the saved `cmd`.
        /// </summary>
        public static string ma_dvcs_FrmLoc = "";

        public static bool isNew = true;

        public static int M_ROUND = 0;
        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ks;
        /// <summary>
        /// `M_ngay_ks` is the lock date compared against `ngay_FrmLoc` by every add, edit and
        /// delete path.
        /// </summary>
        public static DateTime M_ngay_dn;

        public static DateTime ngay_FrmLoc;

        public static FrmLoc _frmLoc = null;

        /// <summary>
        /// If `CommandInfo` is null, no dialog opens and the method simply returns. Any exception
        /// is logged, and nothing is shown.
        /// </summary>
        public override void Run()
        {
            Namespace = "COXLLKNVL";
            try
            {
                  // These casts throw if a system variable is not a `DateTime`. The catch below
                  // then logs the error, and no dialog is shown.
                  M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                  M_ngay_ks = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo != null)
                {
                    // This local `cmd` hides the static field, so this query does not replace the
                    // saved load command.
                    SqlCommand cmd = new SqlCommand("Select ngay_dn FROM dmstt");
                    // A null or `DBNull` result cannot be cast to `DateTime`; the resulting
                    // exception goes to the catch block.
                    M_ngay_dn = (DateTime)SysObj.ExcuteScalar(cmd);
                    _frmLoc = new FrmLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                   
                   // Any language code other than `"V"` takes the title from `bar2` instead of
                   // `bar`.
                   if (M_LAN != "V")
                        _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    // Blocks until the filter dialog closes.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// With `isFirstLoad` true, this builds the data, the window and the toolbar, then blocks
        /// in `ShowDialog`. With false, it re-runs the saved command and swaps fresh tables into
        /// the existing grids. Errors are logged, not rethrown.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad)
        {
            try
            {
                string VBrowse1 = "";
                string VBrowse2 = "";
                if (isFirstLoad)
                {
                    string[] arr;
                    string[] store_proc = CommandInfo["store_proc"].ToString().Split('|');
                    // The whole `store_proc` text is used as the procedure name.
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                    cmd.CommandType = CommandType.StoredProcedure;
                    // `@nam` is the year of the filter date, not the full date.
                    cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = NgayTC.GetYearOfDate(ngay_FrmLoc);
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs_FrmLoc;
                    // The procedure must return at least two result sets: the main rows first,
                    // then the detail rows.
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                   
                    DataTable table = DataSourceReport.Tables[0];
                    DataTable dtd = DataSourceReport.Tables[1];
                    table.TableName = "tbMain";
                    dtd.TableName = "tbDetail";

                    DataColumn parentColumn = table.Columns["tag"];
                    DataColumn childColumn = dtd.Columns["tag"];
                    string relationName = "tag_Relation";

                    // Passing false creates no constraints, so detail rows whose `tag` has no
                    // matching main row do not raise errors.
                    DataRelation relation = new DataRelation(relationName,
                        parentColumn, childColumn, false);
                    DataSourceReport.Relations.Add(relation);

                    // The layout text must have at least two parts separated by `|`. Part 0 lays
                    // out the main grid and part 1 the detail grid; fewer parts make `arr[1]`
                    // throw, and the error is logged.
                    arr = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                     if (M_LAN != "V")
                        arr = CommandInfo["EBrowse1"].ToString().Trim().Split('|');

                    VBrowse1 = arr[0];
                    VBrowse2 = arr[1];

                    // `"tag"` is the column the browse uses to link main rows to their detail
                    // rows.
                    oBrowse = new FormBrowse2(SysObj, table.DefaultView, dtd.DefaultView, VBrowse1, VBrowse2, "tag");

                    oBrowse.Esc += new FormBrowse2.GridKeyUp_Esc(oBrowse_Esc);
                    oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.F2 += new FormBrowse2.GridKeyUp_F2(oBrowse_F2);
                    oBrowse.F3 += new FormBrowse2.GridKeyUp_F3(oBrowse_F3);
                    oBrowse.F4 += new FormBrowse2.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F8 += new FormBrowse2.GridKeyUp_F8(oBrowse_F8);
                    // The detail grid gets its own key handler so that F3, F4 and F8 still work
                    // when it has focus.
                    oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += new KeyEventHandler(oBrowseCt_PreviewKeyDown);
                    // Each change in the main grid's record list re-evaluates which toolbar
                    // buttons are enabled.
                    oBrowse.frmBrw.oBrowse.Records.CollectionChanged += new NotifyCollectionChangedEventHandler(Records_CollectionChanged);
                    
                    // Cells cannot be edited in place; all changes go through `FrmCapNhat`.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    //an nút chức năng đi lắp lại 
                    (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                    (oBrowse.frmBrw.ToolBar.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

                    // Each tooltip names the key wired to the same `V_` method, so clicking the
                    // button and pressing the key behave alike.
                    ToolBarButton btnMoi = new ToolBarButton();
                    btnMoi.Text = "Mới";
                    btnMoi.Name = "btnMoi";
                    btnMoi.ToolTip = "F4";
                    btnMoi.ImagePath = "Images\\AddNew.png";
                    btnMoi.BorderBrush = null;
                    btnMoi.Click += new RoutedEventHandler(btnMoi_Click);

                    ToolBarButton btnSua = new ToolBarButton();
                    btnSua.Text = "Sửa";
                    btnSua.Name = "btnSua";
                    btnSua.ToolTip = "F3";
                    btnSua.ImagePath = "Images\\Edit.png";
                    btnSua.BorderBrush = null;
                    btnSua.Click += new RoutedEventHandler(btnSua_Click);

                    ToolBarButton btnXem = new ToolBarButton();
                    btnXem.Text = "Xem";
                    btnXem.Name = "btnXem";
                    btnXem.ToolTip = "F2";
                    btnXem.ImagePath = "Images\\View.png";
                    btnXem.BorderBrush = null;
                    btnXem.Click += new RoutedEventHandler(btnXem_Click);

                    ToolBarButton btnXoa = new ToolBarButton();
                    btnXoa.Text = "Xóa";
                    btnXoa.Name = "btnXoa";
                    btnXoa.ToolTip = "F8";
                    btnXoa.ImagePath = "Images\\Delete.png";
                    btnXoa.BorderBrush = null;
                    btnXoa.Click += new RoutedEventHandler(btnXoa_Click);


                    // If `tbReport` is not found, the four buttons are never added.
                    ToolBar tool = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    if (tool != null)
                    {
                        tool.Items.Add(btnMoi);
                        tool.Items.Add(btnSua);
                        tool.Items.Add(btnXem);
                        tool.Items.Add(btnXoa);
                    }
                }
                else
                {
                    // The relation must be removed before the tables, because `DataSet` refuses to
                    // remove a table that still takes part in a relation.
                    if (DataSourceReport.Relations.Contains("tag_Relation"))
                        DataSourceReport.Relations.Remove("tag_Relation");
                    if (DataSourceReport.Tables.Contains("tbMain"))
                        DataSourceReport.Tables.Remove("tbMain");
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    // `Copy()` gives a table that belongs to no other `DataSet`, which
                    // `Tables.Add` requires. The saved command is executed once here and again for
                    // the detail table.
                    DataTable table = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    table.TableName = "tbMain";
                    // Both the grid's `DataSource` and the browse's own stored view are pointed at
                    // the new table.
                    oBrowse.frmBrw.oBrowse.DataSource = table.DefaultView;
                    oBrowse.ObrowseView = table.DefaultView;
                    // Adding main before detail puts them back at indexes 0 and 1, which the view,
                    // edit, add and delete methods depend on.
                    DataSourceReport.Tables.Add(table);

                    DataTable dtd = SysObj.ExcuteReader(cmd).Tables[1].Copy();
                    dtd.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowseCt.DataSource = dtd.DefaultView;
                    oBrowse.ObrowseViewCt = dtd.DefaultView;
                    DataSourceReport.Tables.Add(dtd);

                    DataColumn parentColumn = table.Columns["tag"];
                    DataColumn childColumn = dtd.Columns["tag"];
                    string relationName = "tag_Relation";

                    DataRelation relation = new DataRelation(relationName,
                        parentColumn, childColumn, false);
                    // The relation is rebuilt because the old one was removed along with the old
                    // tables.
                    DataSourceReport.Relations.Add(relation);
                }

                // Called directly with null arguments to set the button state right after loading;
                // the handler does not use its arguments.
                Records_CollectionChanged(null, null);
                if (isFirstLoad)
                {

                    // Focus is queued at `Background` priority so it runs once the modal window
                    // below has been shown.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        oBrowse.frmBrw.oBrowse.Focus();
                    }));
                    oBrowse.frmBrw.LanguageID = "COXLLKNVLBrowse";
                    oBrowse.ShowDialog();

                    // ShowDialog blocks until the browse window closes; outside the ZalnoVel host
                    // the application then shuts down.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// With at least one record, every button except `btnMoi` is enabled; with none, they are
        /// all disabled. `btnMoi` is never touched, so adding is always possible. The work is
        /// deferred to `Background` priority. Any exception inside, including a toolbar item that
        /// cannot be cast to `ToolBarButton`, ends the update silently.
        /// </summary>
        static void Records_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ToolBar tool = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            tool.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    if (oBrowse.DataGrid.Records.Count > 0)
                    {
                        foreach (ToolBarButton item in tool.Items)
                            if (item != null)
                                if (item.Name != "btnMoi")
                                    item.IsEnabled = true;
                    }
                    else
                    {
                        foreach (ToolBarButton item in tool.Items)
                            if (item != null)
                                if (item.Name != "btnMoi")
                                    item.IsEnabled = false;
                    }
                }
                catch (Exception)
                {
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

		//------------------------------------------- Các hàm sự kiện khi phím tắt-------------------
        #region Phím t?t
        static void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs a selected record; otherwise the key does nothing.
            if (oBrowse.ActiveRecord == null)
                return;
            V_Xem();
        }

        static void btnXem_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            V_Xem();
        }

        /// <summary>
        /// Builds the detail key as `ma_dvcs + ma_vv`, for example `"A1"` and `"DA01"` give
        /// `"A1DA01"`. Detail rows whose `tag` equals that string are copied into a table with the
        /// same schema, and `FrmCapNhat` opens read-only on that copy. Summary or group rows are
        /// ignored because only `RecordType.DataRecord` proceeds.
        /// </summary>
        public static void V_Xem()
        {
            var item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            var itemLoc = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            string ma_vt = "";

            string ma_vv = string.Empty;
            string ma_dvcs = string.Empty;
            if (item != null)
            {
                if (item.RecordType == RecordType.DataRecord)
                {
                    int index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                    ma_vv = item.Cells["ma_vv"].Value.ToString().Trim();
                    ma_dvcs = item.Cells["ma_dvcs"].Value.ToString().Trim();
                    ma_vt = ma_dvcs + ma_vv;
                    DataTable tableCt = new DataTable();
                    // `Clone` copies only the schema. `ImportRow` then copies the matching rows,
                    // so the form never holds rows of the shared detail table.
                    tableCt = DataSourceReport.Tables[1].Clone();

                    foreach (DataRow row in DataSourceReport.Tables[1].Rows)
                    {
                        if (row["tag"].ToString() == ma_vt)
                        {
                            tableCt.ImportRow(row);
                        }
                    }

                    FrmCapNhat _FrmView = new FrmCapNhat(ma_vv, ma_dvcs, tableCt);
                    _FrmView.FormAction = ActionTask.View;
                    _FrmView.Title = "Xem so phat sinh luy ke vat tu cua cac du an";
                    if (M_LAN != "V")
                        _FrmView.Title = "View";
                    _FrmView.FormInEditMode.IsEditMode = false;
                    _FrmView.GridOkCancel.ButtonType = 1; // was ButtonTypes.Close
                    _FrmView.ShowDialog();
                }
            }
        }

        static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            V_Sua();
        }

        /// <summary>
        /// Builds the same filtered detail copy as `V_Xem`, but opens the form for editing. After
        /// the form closes, it reselects the record matching the form's project and unit fields.
        /// The lock check runs only when a data record is selected.
        /// </summary>
        public static void V_Sua()
        {
            var item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            var itemLoc = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            string ma_vv = string.Empty;
            string ma_dvcs = string.Empty;
            string ma_vt = "";

            if (item != null)
            {
                if (item.RecordType == RecordType.DataRecord)
                {
                    //kiem tra khoa so
                    if (ngay_FrmLoc <= M_ngay_ks)
                    {
                        // A filter date equal to the lock date is already refused, because the
                        // test is `<=`.
                        JalroTra.ExMessageBox.Show(4346, SysObj, "Số liệu đã khóa sổ", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    int index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                    ma_vv = item.Cells["ma_vv"].Value.ToString().Trim();
                    ma_dvcs = item.Cells["ma_dvcs"].Value.ToString().Trim();
                    ma_vt = ma_dvcs + ma_vv;

                    DataTable tableCt = new DataTable();
                    tableCt = DataSourceReport.Tables[1].Clone();

                    foreach (DataRow row in DataSourceReport.Tables[1].Rows)
                    {
                        if (row["tag"].ToString() == ma_vt)
                        {
                            tableCt.ImportRow(row);
                        }
                    }

                    FrmCapNhat _FrmView = new FrmCapNhat(ma_vv, ma_dvcs, tableCt);
                    _FrmView.FormAction = ActionTask.Edit;
                    _FrmView.Title = "Sua so phat sinh luy ke vat tu cua cac du an";
                    if (M_LAN != "V")
                        _FrmView.Title = "Edit";
                    _FrmView.FormInEditMode.IsEditMode = true;
                    _FrmView.ShowDialog();

                    // If no row matches the form's fields, `index` stays 0 and the first record is
                    // selected. The selection is queued at `Send` priority so it runs ahead of
                    // normal dispatcher work.
                    index = 0;
                    if (DataSourceReport.Tables[0].DefaultView.Count > 0)
                    {
                        for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                        {
                            if (_FrmView.txtMaDuAn.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_vv"].ToString().Trim()) && _FrmView.txtMaDVCS.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_dvcs"].ToString().Trim()))
                            {
                                index = i;
                                break;
                            }
                        }
                        oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;
                        }));
                    }
                }
            }
        }

        static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
        }
        /// <summary>
        /// Unlike edit, the lock check comes first, whatever is selected. When a data record is
        /// selected, its `ma_vv` pre-fills the form without trimming. The unit always comes from
        /// `SysObj.M_ma_dvcs`. The detail copy starts with one blank row for input.
        /// </summary>
        public static void V_Moi()
        {
            // kiem tra khoa so
            if (ngay_FrmLoc <= M_ngay_ks)
            {
                JalroTra.ExMessageBox.Show(4347, SysObj, "Số liệu đã khóa sổ", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            var itemLoc = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            string ma_vv = string.Empty;
            string ma_dvcs = string.Empty;
            int index = 0;
            if (item != null && item.RecordType == RecordType.DataRecord)
            {
                index = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;
                ma_vv = item.Cells["ma_vv"].Value.ToString();
                ma_dvcs = SysObj.M_ma_dvcs;
            }
            else ma_dvcs = SysObj.M_ma_dvcs;

            DataTable tableCt = new DataTable();
            tableCt = DataSourceReport.Tables[1].Clone();
            tableCt.Rows.Add(tableCt.NewRow());

            FrmCapNhat _FrmView = new FrmCapNhat(ma_vv, ma_dvcs, tableCt);
            _FrmView.Title = "Them so phat sinh luy ke vat tu cua cac du an";
            
             if (M_LAN != "V")
                        _FrmView.Title = "New";
            
            _FrmView.FormAction = ActionTask.Add;
            _FrmView.FormInEditMode.IsEditMode = true;
            _FrmView.ShowDialog();

            index = 0;
            // After the dialog closes, this uses the same reselect-by-project-and-unit search as
            // `V_Sua`, falling back to the first record.
            if (DataSourceReport.Tables[0].DefaultView.Count > 0)
            {
                for (int i = 0; i < DataSourceReport.Tables[0].DefaultView.Count; i++)
                {
                    if (_FrmView.txtMaDuAn.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_vv"].ToString().Trim()) && _FrmView.txtMaDVCS.Text.Trim().ToString().Equals(DataSourceReport.Tables[0].DefaultView[i]["ma_dvcs"].ToString().Trim()))
                    {
                        index = i;
                        break;
                    }
                }

                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;
                }));
            }
        }

        /// <summary>
        /// The lock date is checked before the selection, so the lock message shows even when
        /// nothing is selected.
        /// </summary>
        static void btnXoa_Click(object sender, RoutedEventArgs e)
        {

            if (ngay_FrmLoc <= M_ngay_ks)
            {
                JalroTra.ExMessageBox.Show(4348, SysObj, "Số liệu đã khóa sổ", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (oBrowse.ActiveRecord == null)
                return;
            V_Xoa();
        }
        /// <summary>
        /// After a Yes answer (No is the default), this deletes all rows for the filter year and
        /// the selected unit and project, then reloads. It keeps the selection near the deleted
        /// row. For example, deleting visible row 3 of 6 leaves 5 records, so row 2 (the one above)
        /// becomes active.
        /// </summary>
        public static void V_Xoa()
        {
            var item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item != null)
            {
                if (item.RecordType == RecordType.DataRecord)
                {
                    
                    if (JalroTra.ExMessageBox.Show(4345, SysObj, "Có chắc chắn xóa không?", "Fast Accounting 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandText = "DELETE FROM lkvtsxxl WHERE nam = @nam AND ma_dvcs = @ma_dvcs AND ma_vv = @ma_vv";
                        cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = NgayTC.GetYearOfDate(ngay_FrmLoc);
                        cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = item.Cells["ma_dvcs"].Value.ToString().Trim();
                        cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = item.Cells["ma_vv"].Value.ToString().Trim();
                        SysObj.ExcuteNonQuery(cmd);
                        // The visible position is captured before the reload, which rebuilds the
                        // records.
                        int visibleIndex = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;

                        CallGridVouchers(false);
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                            {
                                oBrowse.frmBrw.oBrowse.ActiveRecord = (Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex > 0 ? visibleIndex - 1 : 0);
                            }
                            else
                            {
                                // When the old position is past the end, the last remaining record
                                // is chosen. A second deferred pass reselects it if it has not yet
                                // been given a visible position (-1).
                                oBrowse.frmBrw.oBrowse.ActiveRecord = (Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                                {
                                    if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                        oBrowse.frmBrw.oBrowse.ActiveRecord = (Record)oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                }));
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the main grid's F3, F4 and F8 for the detail grid. There is no F2 here, and the
        /// key is not marked handled.
        /// </summary>
        static void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                V_Sua();
            }
            else if (e.Key == Key.F4)
            {
                V_Moi();
            }
            else if (e.Key == Key.F8)
            {
                oBrowse_F8(sender, e);
            }
        }

        /// <summary>
        /// Checks the lock date and then calls `V_Xoa`, which itself returns when no data record is
        /// selected.
        /// </summary>
        static void oBrowse_F8(object sender, EventArgs e)
        {
            if (ngay_FrmLoc <= M_ngay_ks)
            {
                JalroTra.ExMessageBox.Show(4348, SysObj, "Số liệu đã khóa sổ", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            V_Xoa();
        }
        /// <summary>
        /// `V_Sua` returns on its own when no data record is selected.
        /// </summary>
        static void oBrowse_F3(object sender, EventArgs e)
        {
            V_Sua();
        }
        /// <summary>
        /// `V_Moi` also works with no selection; it then pre-fills only the unit.
        /// </summary>
        static void oBrowse_F4(object sender, EventArgs e)
        {
            V_Moi();
        }
        /// <summary>
        /// Escape is subscribed but does nothing here.
        /// </summary>
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ctrl+R reloads with the saved command, so the year and unit stay those of the first
        /// load.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false);
        }
        #endregion
    }
}

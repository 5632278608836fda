/*
 * Runs an allocation-entry browse screen. Run reads system settings and shows a filter dialog,
 * then Show loads a header table and a detail table from the first configured stored procedure and
 * opens them as a linked master/detail browse with added toolbar and button strip. Users tick
 * header rows in the "tag" column and then create, delete or print the generated entries through
 * the other configured procedures; add, edit, view and delete of the entries themselves go through
 * copied rows edited in FrmCapNhat. Static fields hold the shared state between these handlers:
 * the browse form, the filter values, the procedure list and the hseditmode flag that makes the
 * detail he_so column editable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using JalroTra;
using LorlaNor;
using LorlaNor.SM;
using static JalroTra.Sys;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor.SM.FormBrowse2;
using SmDefine;
using System.Windows.Input;
using System.Windows.Threading;
using SmErrorLib;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using SmReport;

namespace Glbtpb
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Shared command object; Show and ReloadData replace it with a new command each time they
        /// load data.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Set by V_Sua to the key of the header row being edited, before the edit dialog opens.
        /// </summary>
        public static string stt_rec = "";

        /// <summary>
        /// V_Moi sets this to true and V_Sua sets it to false before each opens FrmCapNhat.
        /// </summary>
        public static bool isNew = true;
        /// <summary>
        /// Records which dialog action is running (Add, Edit or View); each of V_Moi, V_Sua and
        /// V_Xem sets it before opening FrmCapNhat.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static DataRow CommandInfo;
        public static FormBrowse2 oBrowse;
        public static string Ws_id = "A";
        /// <summary>
        /// Compared with M_NGAY_DONG_SO in btnTaobt_Click and btnXoabt_Click; a value before the
        /// closing date blocks both actions.
        /// </summary>
        public static DateTime Ngay_ct1;
        /// <summary>
        /// Used as the default "ngay_ct" of a row created by V_Moi.
        /// </summary>
        public static DateTime Ngay_ct2;
        public static int Nam, Ky;
        public static string Ma_dvcs;
        /// <summary>
        /// Appended as a copy to every data set that GetData_Inbt returns.
        /// </summary>
        public static DataTable tbinfo = new DataTable();
        /// <summary>
        /// Shared flag bound by the he_so editor style; it is true only when the current header row
        /// has cach_hs "1" and an empty stt_pb.
        /// </summary>
        public static EditModeBindingObject hseditmode = new EditModeBindingObject();

        public static bool IsCopy;
        /// <summary>
        /// Static so OBrowse_Loaded can focus it; Show replaces this instance with a new button.
        /// </summary>
        static ToolBarButton btnMoi = new ToolBarButton();
        static ToolBarButton btnSua;
        static ToolBarButton btnXoa;
        static ToolBarButton btnXem;
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Pipe-separated procedure names from the command's "store_proc" value: index 0 loads
        /// data, 1 creates entries, 2 returns print data, 3 deletes entries.
        /// </summary>
        public static string[] Procedures;
        /// <summary>
        /// Pipe-separated browse field lists; index 0 is used for the header grid and index 1 for
        /// the detail grid.
        /// </summary>
        public static string[] arrFields;
        /// <summary>
        /// Closing date; actions whose Ngay_ct1 falls before it are refused.
        /// </summary>
        public static DateTime M_NGAY_DONG_SO;

        public override void Run()
        {
            Namespace = "Glbtpb";
            try
            {
                // Overwrites the default "A" with the workstation option, which GetStt_rec puts in
                // front of each new key.
                Ws_id = SysObj.GetOption("M_WS_ID").ToString().Trim();
                M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
                // A null result means no command row for this menu, and the screen silently does
                // nothing.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                if (CommandInfo != null)
                {

                    _frmLoc = new FrmLoc();
                    // Vietnamese or English title is chosen by IsVie; Cat_Dau is applied to the
                    // text before it is used as the title.
                    _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());
                    _frmLoc.ShowDialog();

                    // Cancelling the filter dialog ends the command without loading anything.
                    if (!_frmLoc.IsOK)
                    {
                        _frmLoc.Close();
                        return;
                    }
                    Procedures = CommandInfo["store_proc"].ToString().Split('|');

                    // Field lists are chosen by language, the same way as the title.
                    arrFields = CommandInfo[IsVie ? "VBrowse1" : "EBrowse1"].ToString().Trim().Split('|');
                    // Show blocks until the browse closes, so the filter dialog is only closed
                    // afterwards; it stays available to oBrowse_CTRL_L while the browse is open.
                    Show();
                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged through ErrorLog instead of being thrown to
                // the caller.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Loads data, builds the browse form, wires its events, rearranges its toolbar and layout,
        /// then shows it modally.
        /// </summary>
        void Show()
        {
            cmd = new SqlCommand(Procedures[0]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = Ky;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@IsCopy", SqlDbType.Bit).Value = IsCopy;
            // The user id comes from the first row of SysObj.UserInfo, so that table must have at
            // least one row.
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];

            DataSet ds = Sql.ExcuteReader(cmd);
            // The procedure must return at least two result sets: headers first, then details.
            DataTable table = ds.Tables[0];
            DataTable tableCt = ds.Tables[1];

            string arrFields0 = arrFields[0];
            string arrFields1 = arrFields[1];

            // Headers are shown in "stt" order and details by stt_rec then stt_rec0, the same key
            // order Tinh_Taobt uses for FindRows.
            table.DefaultView.Sort = "stt";
            tableCt.DefaultView.Sort = "stt_rec,stt_rec0";

            // The last argument "stt_rec" is passed as the field that links detail rows to their
            // header.
            oBrowse = new FormBrowse2(SysObj, table.DefaultView, tableCt.DefaultView,
                arrFields0, arrFields1, "stt_rec");
            oBrowse.frmBrw.oBrowseCt.FieldLayoutInitialized += oBrowseCt_FieldLayoutInitialized;
            oBrowse.frmBrw.oBrowse.RecordActivated += oBrowse_RecordActivated;
            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            oBrowse.CTRL_L += oBrowse_CTRL_L;           
            oBrowse.frmBrw.oBrowse.Loaded += OBrowse_Loaded;
            oBrowse.frmBrw.oBrowseCt.EditModeEnded += oBrowseCt_EditModeEnded;

            // Header cells are read-only; ticks and edits go through the key handlers and the
            // update dialog instead.
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            btnMoi = new ToolBarButton();
            btnMoi.Text = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
            btnMoi.Name = "btnMoi";
            btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = "Images\\AddNew.png";
            btnMoi.BorderBrush = null;
            btnMoi.Click += btnMoi_Click;

            btnSua = new ToolBarButton();
            btnSua.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Text2 = M_LAN.Equals("V") ? "Sửa" : "Edit";
            btnSua.Name = "btnSua";
            btnSua.ToolTip = "F3";
            btnSua.ImagePath = "Images\\Edit.png";
            btnSua.BorderBrush = null;
            // With no header rows, edit, view and delete start disabled; V_Moi and V_Xoa re-enable
            // or disable them later.
            if (table.Rows.Count == 0) btnSua.IsEnabled = false;

            btnSua.Click += btnSua_Click;

            btnXem = new ToolBarButton();
            btnXem.Text = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
            btnXem.Name = "btnView";
            btnXem.ToolTip = "F2";
            btnXem.ImagePath = "Images\\View.png";
            btnXem.BorderBrush = null;
            if (table.Rows.Count == 0) btnXem.IsEnabled = false;
            btnXem.Click += btnXem_Click;

            btnXoa = new ToolBarButton();
            btnXoa.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Text2 = M_LAN.Equals("V") ? "Xóa" : "Delete";
            btnXoa.Name = "btnXoa";
            btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = "Images\\Delete.png";
            btnXoa.BorderBrush = null;
            if (table.Rows.Count == 0) btnXoa.IsEnabled = false;
            btnXoa.Click += btnXoa_Click;
            ToolBar toolbar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (toolbar != null)
            {
                // This foreach casts every toolbar item to Button, so the toolbar is expected to
                // hold only buttons.
                foreach (Button item in toolbar.Items)
                {
                    if (item == null) continue;
                    string name = item.Name;
                    // Hides built-in buttons that this screen replaces or does not use; the
                    // matching buttons stay in the toolbar, only collapsed.
                    if (name == "btnRefresh" || name == "btnEdit" || name == "btnDetail" || name == "btnPrint" || name == "btnOption" || name == "btnCalculator") item.Visibility = Visibility.Collapsed; ;



                }

                // The four new buttons take the first positions, so the remaining built-in buttons
                // move to index 4 and later.
                toolbar.Items.Insert(0, btnMoi);
                toolbar.Items.Insert(1, btnSua);
                toolbar.Items.Insert(2, btnXem);
                toolbar.Items.Insert(3, btnXoa);


                var btnExport = oBrowse.frmBrw.ToolBar.FindName("btnExport") as Button;
                // Export is removed and inserted again so that it sits at index 4, right after the
                // new buttons.
                toolbar.Items.Remove(btnExport);
                toolbar.Items.Insert(4, btnExport);
            }
            // Focusing at Background priority runs after the window has laid out, when the grid
            // can take focus.
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                oBrowse.frmBrw.oBrowse.Focus();
            }));

            // Walks three parents up from the detail grid to reach the Grid that holds the detail
            // panel.
            Grid grid = ((oBrowse.frmBrw.oBrowseCt.Parent as Panel).Parent as Panel).Parent as Grid;
            var panel = grid.Children.Cast<UIElement>().FirstOrDefault(x => x is DragDropBasicGridView);

            if (panel != null)
            {
                // Adds a 49-pixel top row and a star row to the grid; the detail panel moves into
                // the star row and the new button strip stays in row 0 by default.
                var row = new RowDefinition();
                row.Height = new GridLength(49);
                grid.RowDefinitions.Add(row);
                var row1 = new RowDefinition();
                row1.Height = new GridLength(1, GridUnitType.Star);
                grid.RowDefinitions.Add(row1);


                Grid.SetRow(panel, 1);
                var toolTaobt = new StackPanel() { HorizontalAlignment = HorizontalAlignment.Left, Orientation = Orientation.Horizontal };
                grid.Children.Add(toolTaobt);

                Button btnTaobt = new Button();
                btnTaobt.Height = 23;
                // Ctrl+F4 in frmBrw_PreviewKeyDown calls the same handler as this button.
                btnTaobt.Content = "Tạo bt";
                btnTaobt.Width = 100;
                btnTaobt.Margin = new Thickness(12, 0, 0, 0);
                btnTaobt.Click += btnTaobt_Click;
                btnTaobt.Name = "btnTaobt";
                btnTaobt.ToolTip = "Ctrl+F4";
                toolTaobt.Children.Add(btnTaobt);

                Button btnInbt = new Button();
                btnInbt.Height = 23;
                btnInbt.Content = M_LAN == "V" ? "Xem, in PKT" : "View, print";
                btnInbt.Width = 100;
                btnInbt.Margin = new Thickness(12, 0, 0, 0);
                btnInbt.Click += btnInbt_Click;
                btnInbt.Name = "btnInbt";
                btnInbt.ToolTip = "Ctrl+P";
                toolTaobt.Children.Add(btnInbt);

                Button btnXoabt = new Button();
                btnXoabt.Height = 23;
                btnXoabt.Content = "Xóa bt";
                btnXoabt.Width = 100;
                btnXoabt.Margin = new Thickness(12, 0, 0, 0);
                btnXoabt.Click += btnXoabt_Click;
                btnXoabt.ToolTip = "Ctrl+F8";
                btnXoabt.Name = "btnXoabt";
                toolTaobt.Children.Add(btnXoabt);
            }
            // LanguageID is set on the browse form before it is shown.
            oBrowse.frmBrw.LanguageID = "GlbtpbBrowse";

            oBrowse.ShowDialog();
        }

        /// <summary>
        /// With no header records, focus goes to the New button, again deferred until layout has
        /// finished.
        /// </summary>
        private static void OBrowse_Loaded(object sender, RoutedEventArgs e)
        {

            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (oBrowse.DataGrid.Records.Count == 0)
                    btnMoi.Focus();
            }));
        }

        /// <summary>
        /// Makes the filter dialog visible again without a modal wait; its Closing handler cancels
        /// the close and hides it, so the same instance can be reopened.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtYear.Focus();
            }), DispatcherPriority.Background);
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Re-runs the load procedure with the current filter values and rebinds both grids in
        /// place of rebuilding the browse form. Unlike Show, it takes the user id from
        /// User.M_User_Id.
        /// </summary>
        public static void ReloadData()
        {
            cmd = new SqlCommand(Procedures[0]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = Ky;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@IsCopy", SqlDbType.Bit).Value = IsCopy;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = User.M_User_Id;

            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable table = ds.Tables[0];
            DataTable tableCt = ds.Tables[1];

            string arrFields0 = arrFields[0];
            string arrFields1 = arrFields[1];

            table.DefaultView.Sort = "stt";
            tableCt.DefaultView.Sort = "stt_rec,stt_rec0";

            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.oBrowse.DataSource = table.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = tableCt.DefaultView;
            // Restores an active record after the data sources are replaced.
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// Writes an edited detail he_so straight to dmpbct, keyed by stt_rec and stt_rec0, as soon
        /// as the cell leaves edit mode.
        /// </summary>
        private void oBrowseCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // Cells left without a change cause no database write.
            if (!e.Cell.IsDataChanged) return;
            try
            {
                var gr = sender as Infragistics.Windows.DataPresenter.XamDataGrid;
                DataView dataView = gr.DataSource as DataView;
                DataTable table = dataView.Table;
                // Writing is skipped when there is no active cell or when the detail table holds
                // rows marked as deleted.
                if (gr.ActiveCell != null && table.GetChanges(DataRowState.Deleted) == null)
                {
                    DataRowView row = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.DataItem as DataRowView;
                    switch (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Field.Name)
                    {
                        // Only the he_so field is written here; other fields pass through without
                        // a write.
                        case "he_so":
                            string sql = "UPDATE dmpbct SET he_so = @Value WHERE stt_rec = @stt_rec AND stt_rec0 = @stt_rec0";
                            SqlCommand cmd = new SqlCommand(sql);
                            cmd.Parameters.Add("@Value", SqlDbType.Decimal).Value = e.Editor.Value;
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = row["stt_rec"];
                            cmd.Parameters.Add("@stt_rec0", SqlDbType.VarChar).Value = row["stt_rec0"];
                            Sql.ExcuteNonQuery(cmd);
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Handles keys with exactly Ctrl held, or with no modifier at all; other combinations such
        /// as Ctrl+Shift fall through both branches.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.F4:
                        btnTaobt_Click(null, null);
                        break;
                    case Key.P:
                        btnInbt_Click(null, null);
                        break;
                    case Key.F8:
                        btnXoabt_Click(null, null);
                        break;
                    case Key.A:   //' CTRL_A(): chon tat ca
                        SelectAll(true);
                        break;
                    case Key.U:   //' CTRL_U(): bo chon tat ca
                        SelectAll(false);
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {

                    case Key.F4:
                        V_Moi();
                        break;
                    case Key.F3:
                        V_Sua();
                        break;
                    case Key.F2:
                        V_Xem();
                        break;
                    case Key.F7:
                        btnInbt_Click(null, null);
                        break;
                    case Key.F8:
                        V_Xoa();
                        break;
                    // Space toggles the tick on the active header row; Handled stops the grid from
                    // also acting on the key.
                    case Key.Space:
                        DataRecord row = oBrowse.ActiveRecord;
                        if (!(row is FilterRecord))
                        {
                            SelectOne();
                            e.Handled = true;
                        }
                        break;
                    // F5 and F6 are caught but do nothing.
                    case Key.F5:
                        break;
                    case Key.F6:
                        break;

                }
            }
        }
        /// <summary>
        /// Sets "tag" on every row exposed by the header view, then also writes the active record's
        /// cell, so the value shown in that cell matches its row.
        /// </summary>
        void SelectAll(bool tag)
        {
            DataView dtview = oBrowse.frmBrw.oBrowse.DataSource as DataView;

            foreach (DataRowView row in dtview)
                row["tag"] = tag;
            DataRecord activeRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is null) return;
            Cell cell = activeRecord.Cells["tag"];
            cell.Value = tag;
            activeRecord.Cells["tag"].EndEditMode();
            // Update commits the cell value to the underlying DataRowView.
            activeRecord.Update();
        }
        /// <summary>
        /// Flips the tick on the active header row. An empty tag (null or DBNull) becomes false,
        /// not true, so an unset row needs two presses to be ticked: DBNull to false, then false to
        /// true.
        /// </summary>
        void SelectOne()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is null) return;
            DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataRowView dataRow = row.DataItem as DataRowView;
            Cell cell = row.Cells["tag"];

            if (cell.Value is null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
            row.Cells["tag"].EndEditMode();
            row.Update();
        }

        /// <summary>
        /// Recomputes the he_so edit flag for the newly active header row; filter rows are ignored.
        /// </summary>
        void oBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            if (e.Record is Infragistics.Windows.DataPresenter.FilterRecord) return;
            DataRowView dtw = (e.Record as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
            // Example: cach_hs "1" with stt_pb "" gives true; once entries are created and stt_pb
            // holds a key, the flag turns false and he_so becomes read-only.
            hseditmode.IsEditMode = dtw["cach_hs"].ToString().Trim() == "1" && dtw["stt_pb"].ToString().Trim() == "";

        }

        /// <summary>
        /// Applies a style to the detail he_so editor, with the numeric mask, current culture,
        /// space prompt and read-only by default.
        /// </summary>
        void oBrowseCt_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {


            string mask = "{double:-16.5}";

            var stlye = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
            Setter setter0 = new Setter(XamMaskedEditor.MaskProperty, mask);
            Setter setter1 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter setter2 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            Setter setter3 = new Setter(ValueEditor.IsReadOnlyProperty, true);


            stlye.Setters.Add(setter0);
            stlye.Setters.Add(setter1);
            stlye.Setters.Add(setter2);

            stlye.Setters.Add(setter3);


            // The trigger is bound to the static hseditmode object, so every he_so editor follows
            // the one flag; while IsEditMode equals true the trigger sets IsReadOnly to false.
            DataTrigger ThemeTrigger = new DataTrigger();
            Binding b = new Binding();
            b.Source = hseditmode;
            b.Path = new PropertyPath("IsEditMode");
            Setter s0 = new Setter();
            s0.Property = Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty;
            s0.Value = false;

            ThemeTrigger.Binding = b;
            ThemeTrigger.Value = true;
            ThemeTrigger.Setters.Add(s0);

            stlye.Triggers.Add(ThemeTrigger);
            var delGrid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;
            // Assumes the detail grid has at least one field layout that holds a "he_so" field.
            delGrid.FieldLayouts[0].Fields["he_so"].Settings.EditorStyle = stlye;
        }
        /// <summary>
        /// Creates allocation entries for every ticked header row, after checking the closing date,
        /// that something is ticked, and that each ticked row has ma_qs and so_ct.
        /// </summary>
        void btnTaobt_Click(object sender, RoutedEventArgs e)
        {
            if (Ngay_ct1 < M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(320, "Số liệu đã được khoá sổ không thể phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            DataRecord activeRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (activeRecord != null)
            {
                // Ends any pending cell edit and commits it, so a tick just typed into the grid
                // counts in the filter below.
                activeRecord.Cells["tag"].EndEditMode();
                activeRecord.Update();
            }

            DataView dtview = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            // A tag that is not a bool (such as DBNull) counts as not ticked.
            var arr = dtview.Cast<DataRowView>().Where(x => (x["tag"] as bool?) == true).ToArray();
            if (arr.Length == 0)
            {
                ExMessageBox.Show(50, "Chưa chọn bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Rows that already have entries (non-empty stt_pb) ask for confirmation first, with
            // No as the default; any answer other than Yes stops the run for all ticked rows.
            if (arr.Any(x => x["stt_pb"].ToString().Trim() != ""))
            {
                if (ExMessageBox.Show(820, "Các bút toán phân bổ như vậy đã có. Có tạo lại không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return;
            }
            // An empty ma_qs or so_ct on any ticked row stops the run before any row is processed.
            if (arr.Any(x => x["ma_qs"].ToString().Trim() == ""))
            {
                ExMessageBox.Show(825, "Chưa nhập mã quyển cho bút toán", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (arr.Any(x => x["so_ct"].ToString().Trim() == ""))
            {
                ExMessageBox.Show(825, "Chưa nhập số chứng từ cho bút toán", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Rows are processed one by one; rows done before a failure keep their new values.
            foreach (var item in arr)
            {
                Tinh_Taobt(item);
            }
            // Clears all ticks after the run.
            SelectAll(false);
            ExMessageBox.Show(2014, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Finds the generated entries for the active header row through VcAuto_List and opens them
        /// in the voucher editor.
        /// </summary>
        void btnInbt_Click(object sender, RoutedEventArgs e)
        {
            DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (row is null || row is FilterRecord) return;

            DataRowView dtwFilter = row.DataItem as DataRowView;
            var rectt = dtwFilter["stt_rec"].ToString();
            var cmd = new SqlCommand("EXEC [dbo].[VcAuto_List] @Ma_ct, @Year, @Month1, @Month2,  @stt_rec");
            // "PK4" is the voucher code that Tinh_Taobt stamps into ma_ct; Ky is sent as both
            // month bounds, so only the current period is searched.
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "PK4";
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Month1", SqlDbType.Int).Value = Ky;
            cmd.Parameters.Add("@Month2", SqlDbType.Int).Value = Ky;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = rectt;

            var ds = Sql.ExcuteReader(cmd);
            // If no entries are found, nothing opens.
            if (ds.Tables[0].Rows.Count == 0) return;
            DataRow dtw = ds.Tables[0].Rows[0];
            var lststt_rec = ds.Tables[0].Rows.Cast<DataRow>().Select(x => string.Format("{0}", x["stt_rec"])).ToArray();

            // Every returned stt_rec is joined with ";" into one argument, so several entries can
            // open together.
            SysFunc.EditVoucherFromBrowse("PK4", string.Join(";", lststt_rec.ToArray()), "ZalnoVel");

        }

        /// <summary>
        /// Deletes generated entries for every ticked row after the closing-date check and a
        /// confirmation whose default is No.
        /// </summary>
        void btnXoabt_Click(object sender, RoutedEventArgs e)
        {
            if (Ngay_ct1 < M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(322, "Số liệu đã được khoá sổ không thể xóa phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            DataRecord activeRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (activeRecord != null)
            {
                activeRecord.Cells["tag"].EndEditMode();
                activeRecord.Update();
            }

            DataView dtview = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var arr = dtview.Cast<DataRowView>().Where(x => (x["tag"] as bool?) == true).ToArray();
            if (arr.Length == 0)
            {
                ExMessageBox.Show(50, "Chưa chọn bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (ExMessageBox.Show(1530, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            foreach (var item in arr)
            {
                // Each row gets its own delete call through Tinh_Xoabt.
                Tinh_Xoabt(item);
            }
            SelectAll(false);
            ExMessageBox.Show(2014, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            V_Sua();

        }

        static void btnXem_Click(object sender, RoutedEventArgs e)
        {
            V_Xem();

        }

        static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();

        }
        static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            V_Xoa();
        }

        /// <summary>
        /// Builds a new header row in a schema copy of the header table, so cancelling the dialog
        /// leaves the grid untouched.
        /// </summary>
        public static void V_Moi()
        {
            DataView tblfilter = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            // Clone copies only the columns, giving empty tables that the dialog can fill.
            var tblfilter0 = tblfilter.Table.Clone();
            DataRowView row = tblfilter0.DefaultView.AddNew();

            DataView tblfilterCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            var tblfilterCt0 = tblfilterCt.Table.Clone();
            currActionTask = ActionTask.Add;
            isNew = true;

            FrmCapNhat frm = new FrmCapNhat();
            frm.Title = M_LAN.Equals("V") ? "Them but toan" : "Add new entry";
            decimal stt = 0;
            // New stt is the highest existing stt plus one; for stt values 1, 2 and 5 the new row
            // gets 6, and an empty grid gives 1. ToDec turns null or DBNull stt into 0.
            if (tblfilter.Count > 0)
                stt = tblfilter.Table.Rows.Cast<DataRow>().Max(a => ToDec(a["stt"]));
            // Default codes for a new row: status "1", allocation, coefficient and allocation-type
            // methods "1", doi_tuong "0".
            row["trang_thai"] = "1";
            row["cach_pb"] = "1";
            row["cach_hs"] = "1";
            row["loai_pb"] = "1";
            row["doi_tuong"] = "0";
            row["ma_dvcs"] = Ma_dvcs;
            row["stt"] = stt + 1;
            row["ngay_ct"] = Ngay_ct2;

            frm.DataContext = row;
            frm.GrdCt.DataSource = tblfilterCt0.DefaultView;
            frm.EnableEditMode(true);
            frm.ShowDialog();
            if (!frm.IsOk) return;
            hseditmode.IsEditMode = row["cach_hs"].ToString().Trim() == "1" && row["stt_pb"].ToString().Trim() == "";
            // On OK, the values are copied into a fresh row of the real table through ItemArray,
            // because the edited row belongs to the clone.
            tblfilter.Table.Rows.Add(row.Row.ItemArray);

            tblfilter.Table.AcceptChanges();
            // Detail rows entered in the dialog are merged into the real detail table, with
            // preserveChanges false.
            tblfilterCt.Table.Merge(tblfilterCt0, false);
            // Button states are updated at Background priority, after the grid has picked up the
            // added row.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    btnSua.IsEnabled = true;
                    btnXem.IsEnabled = true;
                    btnXoa.IsEnabled = true;
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Edits the active header row through a copy and its detail rows through a separate table;
        /// the grid changes only when the dialog returns OK.
        /// </summary>
        public static void V_Sua()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is null) return;

            DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            if (row is null || row.RecordType != RecordType.DataRecord) return;
            if (row is FilterRecord || row.DataItem is null) return;

            DataView tblfilter = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var oldValue = row.DataItem as DataRowView;
            var tblfilter0 = tblfilter.Table.Clone();
            DataRowView row0 = tblfilter0.DefaultView.AddNew();
            row0.Row.ItemArray = oldValue.Row.ItemArray;

            // Rows that already have generated entries cannot be edited until those entries are
            // deleted.
            if (oldValue["stt_pb"].ToString().Trim() != "")
            {
                ExMessageBox.Show(3022, "Đã có phát sinh phải xóa bút toán trước!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            stt_rec = oldValue["stt_rec"].ToString();
            DataView tblfilterCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            DataRow[] results = tblfilterCt.Table.Select(string.Format("stt_rec = '{0}'", row0["stt_rec"]));
            DataTable tblfilterCt0 = null;
            // An empty match gets a schema clone, since CopyToDataTable on an empty set throws.
            if (results.Length == 0)
                tblfilterCt0 = tblfilterCt.Table.Clone();
            else
                tblfilterCt0 = results.CopyToDataTable();

            currActionTask = ActionTask.Edit;
            FrmCapNhat frm = new FrmCapNhat();
            frm.Title = M_LAN.Equals("V") ? "Sua but toan" : "Edit new entry";

            frm.DataContext = row0;
            frm.GrdCt.DataSource = tblfilterCt0.DefaultView;
            frm.EnableEditMode(true);
            isNew = false;
            frm.ShowDialog();
            if (!frm.IsOk) return;
            hseditmode.IsEditMode = row0["cach_hs"].ToString().Trim() == "1" && row0["stt_pb"].ToString().Trim() == "";
            // Writes the edited values back into the original row through ItemArray.
            oldValue.Row.ItemArray = row0.Row.ItemArray;

            // Old detail rows of this header are removed, then the dialog's copy is merged in,
            // replacing the set.
            foreach (var rowdel in results)
            {
                tblfilterCt.Table.Rows.Remove(rowdel);
            }
            tblfilterCt.Table.Merge(tblfilterCt0, false);
        }
        /// <summary>
        /// Opens the active header row and its detail rows read-only, using copies like V_Sua; the
        /// dialog result has no effect.
        /// </summary>
        public static void V_Xem()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is null) return;

            DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            if (row is null || row.RecordType != RecordType.DataRecord) return;
            if (row is FilterRecord || row.DataItem is null) return;

            DataView tblfilter = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var oldValue = row.DataItem as DataRowView;
            var tblfilter0 = tblfilter.Table.Clone();
            DataRowView row0 = tblfilter0.DefaultView.AddNew();
            row0.Row.ItemArray = oldValue.Row.ItemArray;

            DataView tblfilterCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            DataRow[] results = tblfilterCt.Table.Select(string.Format("stt_rec = '{0}'", row0["stt_rec"]));
            DataTable tblfilterCt0 = results.Length == 0 ? tblfilterCt.Table.Clone() : results.CopyToDataTable();

            currActionTask = ActionTask.View;
            FrmCapNhat frm = new FrmCapNhat();
            frm.Title = M_LAN.Equals("V") ? "Xem but toan" : "View new entry";

            frm.DataContext = row0;
            frm.GrdCt.DataSource = tblfilterCt0.DefaultView;
            frm.EnableEditMode(false);
            frm.ShowDialog();
            if (!frm.IsOk) { }
        }
        /// <summary>
        /// Deletes every ticked header row, not only the active one; the active record only has to
        /// exist and be a data record.
        /// </summary>
        public static void V_Xoa()
        {
            DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (row is null || row is FilterRecord || row.DataItem is null) return;
            DataRecord activeRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (activeRecord != null)
            {
                activeRecord.Cells["tag"].EndEditMode();
                activeRecord.Update();
            }

            DataView dtview = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var arr = dtview.Cast<DataRowView>().Where(x => (x["tag"] as bool?) == true).ToArray();
            if (arr.Length == 0)
            {
                ExMessageBox.Show(50, "Chưa chọn bút toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The whole delete is refused if any ticked row still has generated entries (non-empty
            // stt_pb).
            if (arr.Any(x => x["stt_pb"].ToString().Trim() != ""))
            {
                ExMessageBox.Show(520, "Xóa bút toán đã tạo trước!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
                        

            if (ExMessageBox.Show(1530, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;


            // For each row: remove it from the header table, remove its detail rows, then delete
            // it from dmpbph and dmpbct in one batch.
            foreach (var itemdel in arr)
            {
                string stt_rec1 = itemdel["stt_rec"].ToString();
                dtview.Table.Rows.Remove(itemdel.Row);

                DataView tblfilterCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
                DataRow[] results = tblfilterCt.Table.Select(string.Format("stt_rec = '{0}'", stt_rec1));
                foreach (var rowdel in results)
                    tblfilterCt.Table.Rows.Remove(rowdel);

                var cmd = new SqlCommand("DELETE dmpbph WHERE stt_rec = @stt_rec; DELETE dmpbct WHERE stt_rec = @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec1;
                Sql.ExcuteNonQuery(cmd);
            }
            // Edit, view and delete are enabled only while header records remain; deferred so the
            // grid count reflects the removals.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                var actionAllow = oBrowse.frmBrw.oBrowse.Records.Count > 0;

                btnSua.IsEnabled = actionAllow;
                btnXem.IsEnabled = actionAllow;
                btnXoa.IsEnabled = actionAllow;
            }), DispatcherPriority.Background);

        }

        /// <summary>
        /// Deletes only the active header row, with the same stt_pb check and confirmation as
        /// V_Xoa, from the grid and from dmpbph and dmpbct.
        /// </summary>
        public static void V_Xoa_bo()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is null) return;

            DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;

            if (row is null || row.RecordType != RecordType.DataRecord) return;

            DataView tblfilter = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var oldValue = row.DataItem as DataRowView;

            if (oldValue["stt_pb"].ToString().Trim() != "")
            {
                ExMessageBox.Show(3022, "Đã có phát sinh phải xóa bút toán trước!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (ExMessageBox.Show(1530, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            string stt_rec1 = oldValue["stt_rec"].ToString();
            tblfilter.Table.Rows.Remove(oldValue.Row);

            DataView tblfilterCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            DataRow[] results = tblfilterCt.Table.Select(string.Format("stt_rec = '{0}'", stt_rec1));
            foreach (var rowdel in results)
            {
                tblfilterCt.Table.Rows.Remove(rowdel);
            }
            var cmd = new SqlCommand("DELETE dmpbph WHERE stt_rec = @stt_rec; DELETE dmpbct WHERE stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec1;
            Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Runs the create procedure for one header row, then copies its results into the grid rows
        /// without reloading.
        /// </summary>
        static void Tinh_Taobt(DataRowView item)
        {
            var stt_rec = item["stt_rec"].ToString();
            var cmd = new SqlCommand(Procedures[1]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];

            DataSet ds = Sql.ExcuteReader(cmd);
            // Status and action texts come from the cached PK4 post row whose ma_post is "2"; they
            // are set even when the procedure returns no rows.
            DataRow dt = Dmpost.Rows.Cast<DataRow>().FirstOrDefault(x => x["ma_post"].ToString().Trim() == "2");
            item["status"] = dt["ma_post"];
            item["ten_post"] = dt["ten_post"];
            item["ten_post2"] = dt["ten_post2"];
            item["ten_act"] = dt["ten_act"];
            item["ten_act2"] = dt["ten_act2"];
            // With no result rows the method stops here, leaving tien_pb, stt_pb and ma_ct
            // unchanged.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;

            // The header amount comes from tien_pb_ph of the first result row, and stt_pb takes
            // the row's own key to mark entries as created.
            item["tien_pb"] = ds.Tables[0].Rows[0]["tien_pb_ph"];
            item["stt_pb"] = item["stt_rec"];
            item["ma_ct"] = "PK4";

            DataView tblfilterCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;

            // A separate view over the detail table with its own sort, because FindRows needs the
            // view sorted on the search key columns.
            DataView dataview = new DataView(tblfilterCt.Table);
            dataview.Sort = "stt_rec,stt_rec0";

            foreach (DataRow rowdata in ds.Tables[0].Rows)
            {


                // Each result row matches detail rows by this header's stt_rec plus its own
                // stt_rec0; result rows with no match are skipped.
                DataRowView[] foundRows = dataview.FindRows(new object[] { stt_rec, rowdata["stt_rec0"].ToString() });

                if (foundRows.Length == 0) continue;

                foreach (var row in foundRows)
                {
                    row["tien_pb"] = rowdata["tien_pb"];
                    row["he_so"] = rowdata["he_so"];
                }
            }
            // Accepting the detail changes keeps these values from showing as pending edits.
            dataview.Table.AcceptChanges();
            // stt_pb is now filled, so the edit flag turns false and he_so becomes read-only.
            hseditmode.IsEditMode = item["cach_hs"].ToString().Trim() == "1" && item["stt_pb"].ToString().Trim() == "";
            item["date"] = User.Date;
            item["time"] = User.Time;
            item["user_id"] = User.M_User_Id;
            item["user_name"] = User.M_User_Name;
        }

        /// <summary>
        /// Returns print data for one header row, with a copy of tbinfo appended as the last table;
        /// a null row sends an empty key.
        /// </summary>
        public static DataSet GetData_Inbt(DataRowView item)
        {
            string stt_rec1 = "";
            if (item != null) stt_rec1 = item["stt_rec"].ToString();

            var cmd = new SqlCommand(Procedures[2]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec1;
            DataSet ds = Sql.ExcuteReader(cmd);
            // A copy is added because a DataTable can belong to only one DataSet at a time.
            ds.Tables.Add(tbinfo.Copy());
            return ds;

        }

        /// <summary>
        /// Runs the delete procedure for one header row and resets the grid values that Tinh_Taobt
        /// set.
        /// </summary>
        static void Tinh_Xoabt(DataRowView item)
        {

            var stt_rec = item["stt_rec"].ToString();
            var cmd = new SqlCommand(Procedures[3]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

            Sql.ExcuteNonQuery(cmd);

            item["stt_pb"] = "";
            item["ma_ct"] = "";
            // tien_pb is zeroed only when cach_pb is "1"; other methods keep their amount.
            if (item["cach_pb"].ToString().Trim() == "1")
                item["tien_pb"] = 0;
            // Status texts come from the post row with ma_post "0".
            DataRow dt = Dmpost.Rows.Cast<DataRow>().FirstOrDefault(x => x["ma_post"].ToString().Trim() == "0");
            item["status"] = dt["ma_post"];
            item["ten_post"] = dt["ten_post"];
            item["ten_post2"] = dt["ten_post2"];
            item["ten_act"] = dt["ten_act"];
            item["ten_act2"] = dt["ten_act2"];

            DataView tblfilterCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            DataRow[] results = tblfilterCt.Table.Select(string.Format("stt_rec = '{0}'", item["stt_rec"]));
            // With no detail rows the method returns before recomputing the edit flag.
            if (results.Length == 0) return;
            foreach (DataRow rowupdate in results)
                rowupdate["tien_pb"] = 0;
            hseditmode.IsEditMode = item["cach_hs"].ToString().Trim() == "1" && item["stt_pb"].ToString().Trim() == "";
        }
        /// <summary>
        /// Treats null and DBNull as 0 and converts anything else with Convert.ToDecimal.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value is null || value == DBNull.Value) return 0;

            return Convert.ToDecimal(value);
        }

        /// <summary>
        /// Builds the next header key as workstation id, "PK4" and a seven-digit counter.
        /// </summary>
        public static string GetStt_rec()
        {
            string s = "";
            int i = 0;

            // The query drops the first character of each key and takes the maximum of the rest as
            // text.
            var cmd = new SqlCommand("SELECT MAX(SUBSTRING(stt_rec, 2,LEN(stt_rec) - 1)) FROM dmpbph where isnull(stt_rec, '') <> ''");
            var obj = Sql.ExcuteScalar(cmd);
            // No existing keys give counter 1; with Ws_id "A" the result is "APK40000001".
            if (obj is null || obj == DBNull.Value) return string.Format("{0}PK4{1:0000000}", Ws_id, i + 1);

            s = obj.ToString();
            // Example: key "APK40000012" comes back as "PK40000012"; Substring(4) gives "000012",
            // so i is 12 and the new key is "APK40000013".
            s = s.Substring(4);
            int.TryParse(s, out i);
            s = string.Format("{0}PK4{1:0000000}", Ws_id, i + 1);
            return s;

        }
        /// <summary>
        /// Post-status rows for voucher code PK4, read once from SysObj.DmPostInfo and then cached;
        /// setting _dmpost to null makes the next read load them again.
        /// </summary>
        public static DataTable Dmpost
        {
            get
            {
                if (_dmpost != null) return _dmpost;
                else
                {
                    _dmpost = SysObj.DmPostInfo.Select("ma_ct = 'PK4'").CopyToDataTable();
                    return _dmpost;
                }
            }
        }
        public static DataTable _dmpost = null;

        /// <summary>
        /// Lazily loaded copy of dmcachhs, cached in _dmCachhs after the first read.
        /// </summary>
        public static DataTable DmCachhs
        {
            get
            {
                if (_dmCachhs != null) return _dmCachhs;
                else
                {
                    _dmCachhs = Sql.ExcuteReader(new SqlCommand("SELECT * FROM dmcachhs")).Tables[0];
                    return _dmCachhs;
                }
            }
        }
        public static DataTable _dmCachhs = null;
        /// <summary>
        /// Lazily loaded copy of dmcachpb, cached in _dmCachpb after the first read.
        /// </summary>
        public static DataTable DmCachpb
        {
            get
            {
                if (_dmCachpb != null) return _dmCachpb;
                else
                {
                    _dmCachpb = Sql.ExcuteReader(new SqlCommand("SELECT * FROM dmcachpb")).Tables[0];
                    return _dmCachpb;
                }
            }
        }
        public static DataTable _dmCachpb = null;
        /// <summary>
        /// Lazily loaded copy of dmdtpb, cached in _dmdtpb after the first read.
        /// </summary>
        public static DataTable Dmdtpb
        {
            get
            {
                if (_dmdtpb != null) return _dmdtpb;
                else
                {
                    _dmdtpb = Sql.ExcuteReader(new SqlCommand("SELECT * FROM dmdtpb")).Tables[0];
                    return _dmdtpb;
                }
            }
        }
        public static DataTable _dmdtpb = null;


    }

}

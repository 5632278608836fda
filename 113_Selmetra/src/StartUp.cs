/*
 * Shows a filtered browse grid of rows returned by the menu's stored procedure, and lets the user
 * add, copy, edit, view and delete those rows. Run reads the menu's command row and shows the
 * FrmLoc filter dialog, then QueryData runs the stored procedure with the static filter fields and
 * binds the first result table to a FormBrowse window. The static fields are state shared by every
 * query and handler. Loai also picks the browse layout id, the edit form and the table a delete
 * runs against. The first query builds the window and toolbar and blocks in ShowDialog. Later
 * queries rebuild the grid in place, and each change to the data ends by renumbering "stt" and
 * resetting the toolbar on a background dispatcher pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmDefine;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmcbnvLib;
using ToolBarButton = JalroTra.ToolBarButton;

namespace Selmetra
{
    /// <summary>
    /// Entry point for the menu command; all of its state is static, so it serves one browse window
    /// per process.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Set once in Run from the command row and reused as the filter dialog's title when the
        /// filter is reopened.
        /// </summary>
        internal static string title = "";
        /// <summary>
        /// Created by the first QueryData call; every handler and later refresh dereferences it, so
        /// all of them need that first load to have run.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static NotifyList lstnv = null;
        private static DataRow CommandInfo;
        /// <summary>
        /// One-based selector kept as a string: "1", "2" and "3" pick the browse id, the edit form
        /// and the delete table.
        /// </summary>
        internal static string Loai = "1";
        internal static string Ma_dvcs = "";
        /// <summary>
        /// This and the next three filter fields are sent with "%" appended, so a value "AB"
        /// reaches the procedure as "AB%".
        /// </summary>
        internal static string Tk = "";
        internal static string Ma_kh = "";
        internal static string Ma_vt = "";
        internal static string Ma_lot = "";

        /// <summary>
        /// Any exception from setup or the query ends up in a message box, not in the caller.
        /// </summary>
        public override void Run()
        {
            Namespace = "Selmetra";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                // With no command row for Menu_Id the command does nothing at all.
                if (CommandInfo == null) return;
                // IsVie picks the Vietnamese ("bar") or English ("bar2") caption column.
                title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());

                FrmLoc oLoc = new FrmLoc { Title = title };
                if (oLoc.ShowDialog() != true) return;

                // Only returns if the first load fails, because a successful first load exits the
                // process after the browse window closes.
                QueryData(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// isFirstLoad true builds and shows the window; false reuses oBrowse and swaps its layout
        /// and data.
        /// </summary>
        public static void QueryData(bool isFirstLoad)
        {
            try
            {
                // Re-read on every call, since QueryData is also reached from the filter and
                // refresh handlers.
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                // The browse column holds one layout id per Loai, separated by '|'. With "A|B|C"
                // and Loai "2", lt is 1 and the id is "B".
                string[] br = CommandInfo[IsVie ? "VBrowse1" : "EBrowse1"].ToString().Split('|');
                int lt = Sys.Data.TryToInt(Loai) - 1;
                string vBrowseId = br[lt];

                SqlCommand sqlCommand = new SqlCommand(CommandInfo["store_proc"].ToString());
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.Add("@Loai", SqlDbType.VarChar).Value = Loai;
                sqlCommand.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
                sqlCommand.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk + "%";
                sqlCommand.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = Ma_kh + "%";
                sqlCommand.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = Ma_vt + "%";
                sqlCommand.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = Ma_lot + "%";
                // Only the first table of the result set is shown.
                DataSet tbData = Sql.ExcuteReader(sqlCommand);
                DataTable tbDetail = tbData.Tables[0];
                // Numbers rows before the first bind so "stt" is filled when the grid first
                // appears.
                UpdateStt(tbDetail.DefaultView);

                if (isFirstLoad)
                {
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(tbDetail.DefaultView, vBrowseId) { VisibleMaNt0 = true };
                    oBrowse.CTRL_L += OBrowse_CTRL_L;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    InitToolbar();
                    oBrowse.frmBrw.LanguageID = "SelmetraBrw";
                    oBrowse.ShowDialog();
                    // Closing the browse window ends the whole process.
                    Environment.Exit(0);
                }
                else
                {
                    // The layout is rebuilt because Loai may have changed, and with it vBrowseId
                    // and the result's columns. The layout and summary fields are set up before
                    // the new DataSource is assigned.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout oFieldLayout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, vBrowseId, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(oFieldLayout);

                    SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, vBrowseId);

                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;

                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    // Deferred to Background priority so it runs after the grid has taken the new
                    // view, then renumbers and re-enables buttons against it.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UpdateToolbar(tbDetail.DefaultView);
                        UpdateStt(tbDetail.DefaultView);
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ctrl+L style filter: reopening the dialog and cancelling it leaves the current grid
        /// untouched.
        /// </summary>
        private static void OBrowse_CTRL_L(object sender, EventArgs e)
        {
            FrmLoc oLoc = new FrmLoc { Title = title };
            if (oLoc.ShowDialog() != true) return;

            QueryData(false);
        }

        /// <summary>
        /// Reruns the query with the filter values as they stand.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false);
        }

        /// <summary>
        /// Only unmodified F2/F3/F4/F8 and Ctrl+F4 are handled. Plain F4 means New, while Ctrl+F4
        /// means Copy. Keys work even when buttons are disabled, which relies on ShowForm and
        /// btnXoa returning when no record is active.
        /// </summary>
        private static void FrmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F2:
                        btnView_Click(null, null);
                        break;
                    case Key.F3:
                        btnSua_Click(null, null);
                        break;
                    case Key.F4:
                        btnMoi_Click(null, null);
                        break;
                    case Key.F8:
                        btnXoa_Click(null, null);
                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.F4:
                        btnCopy_Click(null, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Hides four stock report buttons and puts the five record buttons first, followed by
        /// Refresh and Filter.
        /// </summary>
        private static void InitToolbar()
        {
            ToolBar toolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (toolBar == null) return;

            ToolBarButton btnRefresh = null;
            ToolBarButton btnFilter = null;
            foreach (Button item in toolBar.Items)
            {
                switch (item.Name)
                {
                    case "btnDetail":
                    case "btnOption":
                    case "btnEdit":
                    case "btnPrint":
                        item.Visibility = Visibility.Collapsed;
                        break;
                    case "btnFilter":
                        btnFilter = item as ToolBarButton;
                        break;
                    case "btnRefresh":
                        btnRefresh = item as ToolBarButton;
                        break;
                }
            }

            // New is always enabled. The other four buttons are enabled only when the view has
            // rows, and UpdateToolbar keeps them that way later.
            ToolBarButton btnMoi = new ToolBarButton
            {
                Text = "Mới",
                Text2 = "New",
                Name = "btnMoi",
                ToolTip = "F4",
                ImagePath = @"Images\AddNew.png",
                BorderBrush = null
            };
            btnMoi.Click += btnMoi_Click;

            ToolBarButton btnSua = new ToolBarButton
            {
                Text = "Sửa",
                Text2 = "Edit",
                Name = "btnSua",
                ToolTip = "F3",
                ImagePath = @"Images\Edit.png",
                BorderBrush = null,
                IsEnabled = oBrowse.ObrowseView.Count > 0
            };
            btnSua.Click += btnSua_Click;

            ToolBarButton btnCopy = new ToolBarButton
            {
                Text = "Copy",
                Text2 = "Copy",
                Name = "btnCopy",
                ToolTip = "Ctrl+F4",
                ImagePath = @"Images\Copy.png",
                BorderBrush = null,
                IsEnabled = oBrowse.ObrowseView.Count > 0
            };
            btnCopy.Click += btnCopy_Click;

            ToolBarButton btnView = new ToolBarButton
            {
                Text = "Xem",
                Text2 = "View",
                Name = "btnView",
                ToolTip = "F2",
                ImagePath = @"Images\View.png",
                BorderBrush = null,
                IsEnabled = oBrowse.ObrowseView.Count > 0
            };
            btnView.Click += btnView_Click;

            ToolBarButton btnXoa = new ToolBarButton
            {
                Text = "Xóa",
                Text2 = "Delete",
                Name = "btnXoa",
                ToolTip = "F8",
                ImagePath = @"Images\Delete.png",
                BorderBrush = null,
                IsEnabled = oBrowse.ObrowseView.Count > 0
            };
            btnXoa.Click += btnXoa_Click;

            toolBar.Items.Insert(0, btnMoi);
            toolBar.Items.Insert(1, btnSua);
            toolBar.Items.Insert(2, btnCopy);
            toolBar.Items.Insert(3, btnView);
            toolBar.Items.Insert(4, btnXoa);

            // Refresh is removed and reinserted so it lands right after the five new buttons at
            // index 5, and Filter follows at 6.
            if (btnRefresh != null)
            {
                toolBar.Items.Remove(btnRefresh);
                toolBar.Items.Insert(5, btnRefresh);
            }

            if (btnFilter != null)
            {
                toolBar.Items.Remove(btnFilter);
                toolBar.Items.Insert(6, btnFilter);
            }
        }

        /// <summary>
        /// Called after every data change so the four record buttons follow whether the view still
        /// has rows. Other buttons are left alone.
        /// </summary>
        private static void UpdateToolbar(DataView dv)
        {
            var toolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (toolBar == null) return;

            foreach (Button item in toolBar.Items)
            {
                switch (item.Name)
                {
                    case "btnSua":
                    case "btnCopy":
                    case "btnView":
                    case "btnXoa":
                        item.IsEnabled = dv.Count > 0;
                        break;
                    default:
                        break;
                }
            }
        }

        private static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            ShowForm(ActionTask.Add);
        }

        private static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            ShowForm(ActionTask.Edit);
        }

        private static void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            ShowForm(ActionTask.Copy);
        }

        private static void btnView_Click(object sender, RoutedEventArgs e)
        {
            ShowForm(ActionTask.View);
        }

        /// <summary>
        /// Needs an active record backed by a DataRowView, then asks for confirmation with No as
        /// the default answer.
        /// </summary>
        private static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveRecord == null) return;

            var activeRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            var activeRow = activeRecord.DataItem as DataRowView;
            if (activeRow == null) return;

            if (ExMessageBox.Show(200, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No) return;

            // The delete target table follows Loai, and the row is matched by its "id" value.
            switch (Loai)
            {
                case "1":
                    Sql.ExcuteNonQuery(
                    string.Format(@"DELETE ctbocb20 WHERE id = {0}", Sys.Data.ToInt(activeRow["id"])));
                    break;
                case "2":
                    Sql.ExcuteNonQuery(
                    string.Format(@"DELETE ctbocb30 WHERE id = {0}", Sys.Data.ToInt(activeRow["id"])));
                    break;
                case "3":
                    Sql.ExcuteNonQuery(
                    string.Format(@"DELETE ctbocbhhvt WHERE id = {0}", Sys.Data.ToInt(activeRow["id"])));
                    break;
            }

            // Delete marks the row deleted, and a DataView with the default row-state filter then
            // hides it, so the grid drops it without a requery.
            activeRow.Delete();

            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateToolbar(oBrowse.DataGrid.DataSource as DataView);
                UpdateStt(oBrowse.DataGrid.DataSource as DataView);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The dialog edits a one-row copy of the table, so cancelling or a failed save never
        /// touches the grid's rows.
        /// </summary>
        private static void ShowForm(ActionTask mode)
        {
            var activeRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            DataRowView activeRow = null;
            // Every mode except Add needs an active record with a data item.
            if (mode != ActionTask.Add && (activeRecord == null || activeRecord.DataItem == null))
                return;

            var dv = oBrowse.DataGrid.DataSource as DataView;
            // Clone copies the schema only, giving a single row with the same columns: either the
            // active row's values or a blank new row for Add.
            var tb = dv.Table.Clone();
            if (mode != ActionTask.Add)
            {
                activeRow = activeRecord.DataItem as DataRowView;
                tb.Rows.Add(activeRow.Row.ItemArray);
            }
            else
                tb.Rows.Add(tb.NewRow());

            Window oForm = null;
            // The form class follows Loai, matching the delete table chosen in btnXoa.
            switch (Loai)
            {
                case "1":
                    oForm = new newFormAr(mode);
                    break;
                case "2":
                    oForm = new newFormAp(mode);
                    break;
                case "3":
                    oForm = new newFormIn(mode);
                    break;
            }
            oForm.DataContext = tb.DefaultView[0];

            if (oForm.ShowDialog() != true) return;

            var result = oForm.DataContext as DataRowView;
            var structId = Sys.Data.ToInt(result["id"]);
            // A result whose id converts to 0 or less is not merged into the grid.
            if (structId <= 0) return;
            // Add and Copy append the returned row. Edit copies each column back into the active
            // row. View changes nothing.
            switch (mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    dv.Table.Rows.Add(result.Row.ItemArray);
                    break;
                case ActionTask.Edit:
                    foreach (DataColumn col in tb.Columns)
                        activeRow[col.ColumnName] = result[col.ColumnName];
                    break;
                default:
                    break;
            }
            // Commits the merged changes so the table holds no pending row states afterwards.
            dv.Table.AcceptChanges();

            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateToolbar(oBrowse.DataGrid.DataSource as DataView);
                UpdateStt(oBrowse.DataGrid.DataSource as DataView);
                // Finds the row by its id after the grid refreshes so the added, copied or edited
                // row becomes the active record.
                var rec = oBrowse.DataGrid.Records.Cast<DataRecord>().FirstOrDefault(x =>
                {
                    if (x == null) return false;
                    var rowview = x.DataItem as DataRowView;
                    if (rowview == null) return false;
                    return Sys.Data.ToInt(rowview["id"]) == structId;
                });
                if (rec == null) return;
                oBrowse.DataGrid.ActiveRecord = rec;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Inclusive range: GetList(3, 5) gives [3, 4, 5], and a start greater than end gives an
        /// empty array.
        /// </summary>
        internal static int[] GetList(int start, int end)
        {
            List<int> list = new List<int>();
            for (int i = start; i <= end; i++)
                list.Add(i);
            return list.ToArray();
        }

        /// <summary>
        /// Writes 1..n into "stt" in the view's current order. Deleted rows are hidden by the view,
        /// so numbering closes the gap they leave.
        /// </summary>
        private static void UpdateStt(DataView dv)
        {
            int stt = 1;
            foreach (DataRowView rowView in dv)
                rowView["stt"] = stt++;
        }
    }
}

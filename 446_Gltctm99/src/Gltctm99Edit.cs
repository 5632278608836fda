/*
 * Opens a modal browse of the rows for the page named in a menu row and ties its keys and toolbar
 * buttons to per-row actions. Edit reads the page, sort field, title, layout and four action names
 * from the row, then loads the rows into a FormBrowse. The F-key handlers and the buttons take the
 * active record and go through the static Call. Call runs the named action, rebinds the grid and,
 * for the F4 path, afterwards stamps host_name on the new row.
 */
using System;
using System.Data;
using System.Windows;
using SmDefine;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using JalroTra;

namespace Gltctm99
{
    public class Gltctm99Edit
    {
        public DataSet ds = null;
        /// <summary>
        /// Holds the page key from the menu row. It is both the stored-procedure argument and the
        /// LIKE pattern used when Ctrl+F3 saves a layout.
        /// </summary>
        public string tableName = "";
        public string order = "";
        /// <summary>
        /// Holds the layout string given to FormBrowse and offered for editing under Ctrl+F3.
        /// </summary>
        public string strBrowse = "";
        public string title = "";

        public void Edit(DataRowView item)
        {
            tableName = item["page"].ToString().Trim();
            order = item["order"].ToString().Trim();
            // Language "V" reads title and field; any other value reads title2 and field2. Ctrl+F3
            // writes back to the matching column.
            if (JalroTra.StartupBase.M_LAN == "V")
                title = item["title"].ToString().Trim();
            else
                title = item["title2"].ToString().Trim();
            // These are the action names Call invokes for F2, F3, F4 and F8; Ctrl+F4 reuses F4Pro.
            F2Pro = item["f2"].ToString();
            F3Pro = item["f3"].ToString();
            F4Pro = item["f4"].ToString();
            F8Pro = item["f8"].ToString();

            DataSet ds = JalroTra.Sql.ExcuteReader(
                string.Format("EXEC dbo.TT99gltctmGetMau '{0}', '{1}'", "", tableName));

            if (ds == null || ds.Tables.Count == 0)
                return;

            if (JalroTra.StartupBase.M_LAN == "V")
                strBrowse = item["field"].ToString();
            else
                strBrowse = item["field2"].ToString();

            // The grid's source is the first result table's default view, so every handler gets
            // DataRowView items from it.
            oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, ds.Tables[0].DefaultView, strBrowse);
            oBrowse.F2 += new FormBrowse.GridKeyUp_F2(oBrowse_F2);
            oBrowse.frmBrw.KeyDown += new KeyEventHandler(frmBrw_KeyDown);
            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F8 += new FormBrowse.GridKeyUp_F8(oBrowse_F8);
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;

            object toolbar = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (toolbar == null == false)
            {
                // The report toolbar needs at least six items to start with. Take a0…a5: a0, a2,
                // a3 and a5 are hidden. After the five inserts the order is F4, a0, F3, a1, F2,
                // Ctrl+F4, F8, a2…, so the final hide of index 3 also hides a1.
                ToolBar bar = toolbar as ToolBar;
                (bar.Items[0] as ToolBarButton).Visibility = System.Windows.Visibility.Hidden;
                (bar.Items[2] as ToolBarButton).Visibility = System.Windows.Visibility.Hidden;
                (bar.Items[3] as ToolBarButton).Visibility = System.Windows.Visibility.Hidden;
                (bar.Items[5] as ToolBarButton).Visibility = System.Windows.Visibility.Hidden;

                ToolBarButton btnF4 = new ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF4",
                    Text = "Mới",
                    ToolTip = "F4",
                    ImagePath = "Images\\AddNew.png"
                };
                btnF4.Click += this.f4Button_Click;
                bar.Items.Insert(0, btnF4);

                ToolBarButton btnF3 = new ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF3",
                    Text = "Sửa",
                    ToolTip = "F3",
                    ImagePath = "Images\\Edit.png"
                };
                btnF3.Click += this.f3Button_Click;
                bar.Items.Insert(2, btnF3);

                ToolBarButton btnF2 = new ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF2",
                    Text = "Xem",
                    ToolTip = "F2",
                    ImagePath = "Images\\View.png"
                };
                btnF2.Click += this.f2Button_Click;
                bar.Items.Insert(4, btnF2);

                ToolBarButton btnctrlF4 = new ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnctrlF4",
                    Text = "Sao chép",
                    ToolTip = "Ctrl + F4",
                    ImagePath = "Images\\Copy.png"
                };
                btnctrlF4.Click += this.ctrf4Button_Click;
                bar.Items.Insert(5, btnctrlF4);

                ToolBarButton btnF8 = new ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF8",
                    Text = "Xoá",
                    ToolTip = "F8",
                    ImagePath = "Images\\Delete.png"
                };
                btnF8.Click += this.f8Button_Click;
                bar.Items.Insert(6, btnF8);
                
                (bar.Items[3] as ToolBarButton).Visibility = System.Windows.Visibility.Hidden;
            }

            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(title);
            oBrowse.frmBrw.LanguageID = "Gltctm99Edit";
            // ShowDialog blocks until the browse closes, and all of the key and button handlers
            // run while it is open.
            oBrowse.ShowDialog();
        }

        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            // Posting at Background priority lets the grid finish building FieldLayouts[0] before
            // the ascending sort on order is added.
            grid.Dispatcher.BeginInvoke(
            new Action(delegate ()
            {
                grid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(order, System.ComponentModel.ListSortDirection.Ascending, false));
            }), DispatcherPriority.Background);
        }
        #region Keyboard F2 F4 F8 F3

        void frmBrw_KeyDown(object sender, KeyEventArgs e)
        {
            // The code reads keyboard state rather than e.Key, so Ctrl must be the only modifier
            // held. The two checks are independent of each other.
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.ctrf4Button_Click(null, null);
            }
            if (Keyboard.IsKeyDown(Key.F3) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // On OK the edited layout is saved against the rows whose page matches tableName.
                // strBrowse and the open browse keep the old layout.
                FrmStrBrowse2 frm = new FrmStrBrowse2(strBrowse, JalroTra.StartupBase.SysObj.M_ConnectString, JalroTra.StartupBase.M_LAN);
                frm.ShowDialog();
                if (frm.isOk)
                {
                    string sql = "";
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        sql = "UPDATE TT99Gltctm SET field = @field WHERE page LIKE @page";
                    }
                    else
                    {
                        sql = "UPDATE TT99Gltctm SET field2 = @field WHERE page LIKE @page";
                    }
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.AddWithValue("@field", frm.txtStrBrowse.Text ?? "");
                    cmd.Parameters.AddWithValue("@page", tableName ?? "");
                    JalroTra.Sql.ExcuteNonQuery(cmd);
                }
            }
        }

        /// <summary>
        /// Ctrl+F4 adds a row to the same view carrying every column value of the active row and
        /// passes it to F4Pro in Add mode. The host_name follow-up in Call does not run for this
        /// mode.
        /// </summary>
        private void ctrf4Button_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is Infragistics.Windows.DataPresenter.FilterRecord)
                return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;
            DataRowView newItem = item.DataView.AddNew();
            newItem.Row.ItemArray = item.Row.ItemArray;

            Call(ActionTask.Add, newItem, F4Pro);
        }

        /// <summary>
        /// Each toolbar button passes null sender and args, which the F-key handlers never read.
        /// </summary>
        private void f2Button_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F2(null, null);
        }

        private void f3Button_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F3(null, null);
        }

        private void f4Button_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        private void f8Button_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F8(null, null);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            // Every F-key handler ignores a missing active record and the filter row.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is Infragistics.Windows.DataPresenter.FilterRecord)
                return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;
            Call(ActionTask.Delete, item, F8Pro);
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is Infragistics.Windows.DataPresenter.FilterRecord)
                return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;
            // F4 seeds the new row with only mau and page and uses Copy mode, the only mode that
            // Call follows with a host_name stamp.
            DataRowView newItem = item.DataView.AddNew();
            newItem["mau"] = item["mau"];
            newItem["page"] = item["page"];
            
            Call(ActionTask.Copy, newItem, F4Pro);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is Infragistics.Windows.DataPresenter.FilterRecord)
                return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;

            // The values are captured before the action so that changes made by F3Pro can be
            // detected afterwards.
            object[] orginalItem = item.Row.ItemArray;

            Call(ActionTask.Edit, item, F3Pro);

            object[] newItem = item.Row.ItemArray;
            for (int i = 0; i < orginalItem.Length; i++)
            {
                // Columns are compared as text, so DBNull and an empty string count as equal. Any
                // column that differs writes host_name.
                if (orginalItem[i].ToString() != newItem[i].ToString())
                {
                    // The key values are read after the action, so if mau, page, ma_so or stt
                    // changed, the new values pick the table row.
                    SqlCommand cmd = new SqlCommand(
                                "UPDATE TT99gltctmMau SET host_name = @host_name WHERE mau=@mau AND page=@page AND ma_so=@ma_so AND stt = @stt");
                    cmd.Parameters.AddWithValue("@host_name", StartUp.host_name ?? "");
                    cmd.Parameters.AddWithValue("@mau", item["mau"].ToString());
                    cmd.Parameters.AddWithValue("@page", item["page"].ToString());
                    cmd.Parameters.AddWithValue("@ma_so", item["ma_so"].ToString());
                    cmd.Parameters.AddWithValue("@stt", item["stt"].ToString());
                    JalroTra.Sql.ExcuteNonQuery(cmd);
                    item["host_name"] = StartUp.host_name;
                }
            }
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is Infragistics.Windows.DataPresenter.FilterRecord)
                return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;
            Call(ActionTask.View, item, F2Pro);
        }

        /// <summary>
        /// This field is shared across instances and replaced by each Edit. Call and every handler
        /// use whichever browse it holds.
        /// </summary>
        public static FormBrowse oBrowse = null;

        /// <summary>
        /// A null item does nothing. Otherwise mode and item go to the action named by proItem.
        /// Afterwards the grid is rebound, and the previous active index is restored if it still
        /// exists.
        /// </summary>
        public static void Call(ActionTask mode, DataRowView item, string proItem)
        {
            if (item == null)
                return;
            try
            {
                Models.Caller.Invoke(proItem, mode, item);
                // The index is read after the action. Clearing and then resetting DataSource makes
                // the grid rebuild its records from the view.
                int index = oBrowse.ActiveRecord.Index;
                DataView source = oBrowse.DataGrid.DataSource as DataView;
                oBrowse.DataGrid.DataSource = null;
                oBrowse.DataGrid.DataSource = source;
                // Example: with active index 7 and a view left with 7 rows after a delete, 7 < 7
                // is false, so no record is reactivated.
                if (index < source.Count)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            }
            catch (Exception)
            {
                // Any exception from the action or the rebind ends Call here and skips the Copy
                // follow-up.
                return;
            }

            if (oBrowse == null)
                return;
            // This runs at Background priority so that the lookup happens after the rebind has
            // produced the new records.
            Application.Current.MainWindow.Dispatcher.BeginInvoke(
            new Action(delegate ()
            {
                if (mode == ActionTask.Copy)
                {
                    if (item == null || item.Row.RowState == DataRowState.Deleted)
                        return;

                    // The record is matched by DataRowView instance. If the passed row is no
                    // longer in the grid, nothing further happens.
                    Record record = oBrowse.DataGrid.Records.FirstOrDefault(x => (x as DataRecord).DataItem == item);
                   
                    if (record == null)
                        return;
                    oBrowse.DataGrid.ActiveRecord = record;
                    DataRowView newItem = (record as DataRecord).DataItem as DataRowView;
                    // Unlike the F3 stamp, this also matches table rows whose ma_so or stt is
                    // NULL. An unfilled key column arrives as "" and still finds the row.
                    SqlCommand cmd = new SqlCommand(
                                "UPDATE TT99gltctmMau SET host_name = @host_name WHERE mau=@mau AND page=@page AND (ma_so=@ma_so OR ma_so IS NULL) AND (stt=@stt OR stt IS NULL)");
                    cmd.Parameters.AddWithValue("@host_name", StartUp.host_name ?? "");
                    cmd.Parameters.AddWithValue("@mau", newItem["mau"].ToString());
                    cmd.Parameters.AddWithValue("@page", newItem["page"].ToString());
                    cmd.Parameters.AddWithValue("@ma_so", newItem["ma_so"].ToString());
                    cmd.Parameters.AddWithValue("@stt", newItem["stt"].ToString());
                    JalroTra.Sql.ExcuteNonQuery(cmd);
                    newItem["host_name"] = StartUp.host_name;
                }
            }), DispatcherPriority.Background);
        }

        #endregion

        public string F2Pro;
        public string F3Pro;
        public string F4Pro;
        public string F8Pro;
    }
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SmDefine;
using LorlaNor;

namespace Gltctm15
{
    /// <summary>
    /// Opens a browse grid over the template lines of one report page and passes view, edit, new,
    /// copy and delete to plugin methods named in the page row. Works on QD15gltctmMau (name
    /// assumed after TT200gltctmMau/TT133gltctmMau) and
    /// QD15Gltctm, written after 314_Gltctm200's Gltctm15Edit.
    /// </summary>
    public class Gltctm15Edit
    {
        // thủ tục gọi F2,F3,F4,F8
        public string F2Pro = "";
        public string F3Pro = "";
        public string F4Pro = "";
        public string F8Pro = "";

        public DataSet ds = null;
        public string tableName = "";
        public string order = "";
        public string strBrowse = "";
        public string title = "";
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse = null;

        /// <summary>
        /// item is a page row. It must carry page, order, title/title2, field/field2 and f2, f3,
        /// f4, f8. Each f-column holds "dll;type;method" for Call.
        /// </summary>
        public void Edit(DataRowView item)
        {
            tableName = item["page"].ToString().Trim();
            order = item["order"].ToString().Trim();
            if (JalroTra.StartupBase.M_LAN == "V")
                title = item["title"].ToString().Trim();
            else
                title = item["title2"].ToString().Trim();

            F2Pro = item["f2"].ToString();
            F3Pro = item["f3"].ToString();
            F4Pro = item["f4"].ToString();
            F8Pro = item["f8"].ToString();

            // A column name cannot be a SQL parameter, so order is bracketed and each "]" doubled
            // to keep it inside the identifier: a]b becomes [a]]b].
            string strSqlSelect = string.Format("SELECT * FROM QD15gltctmMau WHERE mau = @mau AND page = @page ORDER BY [{0}]",
                    order.Replace("]", "]]"));
            SqlCommand cmdSelect = new SqlCommand(strSqlSelect);
            cmdSelect.Parameters.AddWithValue("@mau", "");
            cmdSelect.Parameters.AddWithValue("@page", tableName);
            DataSet ds1 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdSelect);
            // If the query fails or returns no table, the grid is never shown.
            if (ds1 == null || ds1.Tables.Count == 0) return;

            if (JalroTra.StartupBase.M_LAN == "V")
                strBrowse = item["field"].ToString();
            else
                strBrowse = item["field2"].ToString();
            // The field is static because the static Call refreshes this grid after a plugin runs.
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, ds1.Tables[0].DefaultView, strBrowse);
            oBrowse.F2 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F2(oBrowse_F2);
            oBrowse.frmBrw.KeyDown += new KeyEventHandler(frmBrw_KeyDown);
            oBrowse.F3 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F8 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F8(oBrowse_F8);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb != null)
            {
                // These indices point at the stock toolbar items, taken before any button below is
                // inserted.
                ToolBar toolBar = tb as ToolBar;
                (toolBar.Items[0] as ToolBarButton).Visibility = Visibility.Collapsed;
                (toolBar.Items[2] as ToolBarButton).Visibility = Visibility.Collapsed;
                (toolBar.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
                (toolBar.Items[5] as ToolBarButton).Visibility = Visibility.Collapsed;

                ToolBarButton btnF4 = new ToolBarButton();
                btnF4.BorderBrush = Brushes.Transparent;
                btnF4.Name = "btnF4";
                btnF4.Text = "Mới";
                btnF4.ToolTip = "F4";
                btnF4.ImagePath = "Images\\AddNew.png";
                btnF4.Click += new RoutedEventHandler(f4Button_Click);
                // Each insert shifts later items, so the buttons must be inserted in this order to
                // interleave with the stock items.
                toolBar.Items.Insert(0, btnF4);

                ToolBarButton btnF3 = new ToolBarButton();
                btnF3.BorderBrush = Brushes.Transparent;
                btnF3.Name = "btnF3";
                btnF3.Text = "Sửa";
                btnF3.ToolTip = "F3";
                btnF3.ImagePath = "Images\\Edit.png";
                btnF3.Click += new RoutedEventHandler(f3Button_Click);
                toolBar.Items.Insert(2, btnF3);

                ToolBarButton btnF2 = new ToolBarButton();
                btnF2.BorderBrush = Brushes.Transparent;
                btnF2.Name = "btnF2";
                btnF2.Text = "Xem";
                btnF2.ToolTip = "F2";
                btnF2.ImagePath = "Images\\View.png";
                btnF2.Click += new RoutedEventHandler(f2Button_Click);
                toolBar.Items.Insert(4, btnF2);

                ToolBarButton btnctrlF4 = new ToolBarButton();
                btnctrlF4.BorderBrush = Brushes.Transparent;
                btnctrlF4.Name = "btnctrlF4";
                btnctrlF4.Text = "Sao chép";
                btnctrlF4.ToolTip = "Ctrl + F4";
                btnctrlF4.ImagePath = "Images\\Copy.png";
                btnctrlF4.Click += new RoutedEventHandler(ctrf4Button_Click);
                toolBar.Items.Insert(5, btnctrlF4);

                ToolBarButton btnF8 = new ToolBarButton();
                btnF8.BorderBrush = Brushes.Transparent;
                btnF8.Name = "btnF8";
                btnF8.Text = "Xoá";
                btnF8.ToolTip = "F8";
                btnF8.ImagePath = "Images\\Delete.png";
                btnF8.Click += new RoutedEventHandler(f8Button_Click);
                // After the five inserts, index 3 holds the stock item that started at index 1,
                // and the next line hides it.
                toolBar.Items.Insert(6, btnF8);

                (toolBar.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
            }
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(title);
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.LanguageID = "Gltctm15Edit";
            oBrowse.ShowDialog();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            // FieldLayouts[0] must exist when the sort is added, so this is deferred to Background
            // priority. The SQL orders only the first load. This sort keeps the same column as the
            // display order.
            grid.Dispatcher.BeginInvoke(
                new Action(delegate()
                {
                    grid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription(order, System.ComponentModel.ListSortDirection.Ascending, false));
                }), DispatcherPriority.Background);
        }

        private void frmBrw_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F4 and Ctrl+F3 are found from live keyboard state rather than e.Key.
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ctrf4Button_Click(null, null);
            }
            if (Keyboard.IsKeyDown(Key.F3) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Ctrl+F3 edits the column layout string and saves it to the page row in the
                // column for the current language. strBrowse and the open grid are not updated, so
                // the new layout appears on the next Edit.
                Gltctm200.FrmStrBrowse2 frmStrBrowse = new Gltctm200.FrmStrBrowse2(strBrowse, JalroTra.StartupBase.SysObj.M_ConnectString, JalroTra.StartupBase.M_LAN);
                frmStrBrowse.ShowDialog();
                if (frmStrBrowse.isOk)
                {
                    string strSql = "";
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        strSql = "UPDATE QD15Gltctm SET field = @field WHERE page LIKE @page";
                    }
                    else
                    {
                        strSql = "UPDATE QD15Gltctm SET field2 = @field WHERE page LIKE @page";
                    }
                    SqlCommand cmd = new SqlCommand(strSql);
                    // txtStrBrowse is internal to Gltctm200, so it is reached through the window's name scope.
                    cmd.Parameters.AddWithValue("@field", ((TextBox)frmStrBrowse.FindName("txtStrBrowse")).Text);
                    cmd.Parameters.AddWithValue("@page", tableName);
                    JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
                }
            }
        }
        private void ctrf4Button_Click(object sender, RoutedEventArgs e)
        {
            // The filter row of the grid is not a data row, so it is skipped.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;
            DataRowView item1 = item.DataView.AddNew();
            // Every column is copied, key columns included. The plugin receives the full copy in
            // Insert mode.
            item1.Row.ItemArray = item.Row.ItemArray;

            Call(ActionTask.Add, item1, F4Pro);
        }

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

        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;
            Call(ActionTask.Delete, item, F8Pro);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;

            DataRowView item1 = item.DataView.AddNew();
            // The new row carries only mau and page, so it belongs to the current page.
            item1["mau"] = item["mau"];
            item1["page"] = item["page"];

            Call(ActionTask.Input, item1, F4Pro);
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;
            // Snapshot taken before the plugin edits the row in place. Afterwards any changed
            // column stamps host_name in the database and in memory. Values are compared as text,
            // so DBNull against "" counts as unchanged.
            object[] row = item.Row.ItemArray;
            Call(ActionTask.Edit, item, F3Pro);
            object[] row1 = item.Row.ItemArray;
            for (int i = 0; i < row.Length; i++)
                if (row[i].ToString() != row1[i].ToString())
                {
                    string strUp = "UPDATE QD15gltctmMau SET host_name = @host_name WHERE mau=@mau AND page=@page AND ma_so=@ma_so AND stt = @stt";
                    SqlCommand cmdUp = new SqlCommand(strUp);
                    cmdUp.Parameters.AddWithValue("@host_name", "" + StartUp.host_name);
                    cmdUp.Parameters.AddWithValue("@mau", item["mau"].ToString());
                    cmdUp.Parameters.AddWithValue("@page", item["page"].ToString());
                    cmdUp.Parameters.AddWithValue("@ma_so", item["ma_so"].ToString());
                    cmdUp.Parameters.AddWithValue("@stt", item["stt"].ToString());
                    JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmdUp);
                    item["host_name"] = StartUp.host_name;
                }
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;

            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;
            Call(ActionTask.View, item, F2Pro);
        }

        /// <summary>
        /// proItem needs at least three ';' parts, and extra parts are ignored. The method must be
        /// public static and take (SysObj, ActionTask, DataRowView). objName must be the
        /// namespace-qualified type name. Any failure, plugin exceptions included, is swallowed,
        /// and the refresh below is then skipped.
        /// </summary>
        public static void Call(ActionTask mode, DataRowView item, string proItem)
        {
            if (item == null) return;

            string[] items = proItem.Split(';');
            if (items.Length < 3) return;

            string dllName = items[0].Trim();
            string objName = items[1].Trim();
            string metName = items[2].Trim();

            string path = JalroTra.StartupBase.SysObj.M_StartUp_Path;
            // The existence check runs after SynchroFile, so it sees the file as that call left
            // it.
            JalroTra.StartupBase.SysObj.SynchroFile(".", dllName);
            try
            {
                // The path is joined by plain concatenation, so M_StartUp_Path must end with a
                // separator.
                if (!File.Exists(path + dllName))
                { 
                    ExMessageBox.Show(1001, JalroTra.StartupBase.SysObj, string.Format("Không tìm thấy tập tin [{0}].", path + dllName), "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    return;
                }

                // LoadFrom returns an assembly already loaded from this path, so a replaced DLL
                // takes effect only in a new process.
                Assembly assem = System.Reflection.Assembly.LoadFrom(path + dllName);

                Type _type = assem.GetType(objName);
                MethodInfo method = _type.GetMethod(metName);
                method.Invoke(null, new object[] { JalroTra.StartupBase.SysObj, mode, item });

                // Rebinding makes the grid rebuild its records and pick up added or removed rows.
                // The active row is restored by position. With 10 rows, deleting index 9 leaves
                // Count 9, so no record is activated.
                int index = oBrowse.ActiveRecord.Index;
                DataView oldDataView = oBrowse.DataGrid.DataSource as DataView;
                oBrowse.DataGrid.DataSource = null;
                oBrowse.DataGrid.DataSource = oldDataView;
                if(index < oldDataView.Count) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            }
            catch (Exception)
            {
                return;
            }
            if (oBrowse == null) return;
            // Deferred until the grid has rebuilt its records after the rebind. Only Input stamps
            // host_name here; Update is stamped in oBrowse_F3.
            Application.Current.MainWindow.Dispatcher.BeginInvoke(
                new Action(delegate()
                {
                        switch (mode)
                        {
                            case ActionTask.Input:
                                // A new row that was dropped has no record, so the search below
                                // returns null.
                                if (item == null || item.Row.RowState == DataRowState.Deleted) return;
                                Record record = (from x in oBrowse.DataGrid.Records where (x as DataRecord).DataItem == item select x).FirstOrDefault();
                                if (record == null) return;
                                oBrowse.DataGrid.ActiveRecord = record;
                                DataRowView item1 = (record as DataRecord).DataItem as DataRowView;
                                // A NULL column becomes "" through ToString, so a new row whose
                                // ma_so or stt is still NULL matches only through IS NULL.
                                string strUp = "UPDATE QD15gltctmMau SET host_name = @host_name WHERE mau=@mau AND page=@page AND (ma_so=@ma_so OR ma_so IS NULL) AND (stt=@stt OR stt IS NULL)";
                                SqlCommand cmdUp = new SqlCommand(strUp);
                                cmdUp.Parameters.AddWithValue("@host_name", "" + StartUp.host_name);
                                cmdUp.Parameters.AddWithValue("@mau", item1["mau"].ToString());
                                cmdUp.Parameters.AddWithValue("@page", item1["page"].ToString());
                                cmdUp.Parameters.AddWithValue("@ma_so", item1["ma_so"].ToString());
                                cmdUp.Parameters.AddWithValue("@stt", item1["stt"].ToString());
                                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmdUp);
                                item1["host_name"] = StartUp.host_name;
                                break;
                        }
                }), DispatcherPriority.Background);
        }
    }
}

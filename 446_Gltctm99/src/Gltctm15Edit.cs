/*
 * Shows a browse window over the rows that dbo.TT99gltctmGetMau returns for one page. A selected
 * configuration row supplies the page, the sort order, the title, the browse field list and the
 * handler names for view, edit, new/copy and delete. Edit loads the data, wires keys and toolbar
 * buttons, then opens the browser modally. Each action takes the active record and passes it with
 * an ActionTask to Call, which invokes the named handler, rebinds the grid and restores the
 * position. After an edit or a save, the machine's host_name is written back to TT99gltctmMau for
 * that row.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using SmLib4;
using SmReport4;

namespace Gltctm99
{
    public class Gltctm15Edit
    {
        public DataSet ds = null;
        /// <summary>
        /// Page key from the configuration row. It is the procedure argument and the WHERE value
        /// when the field list is saved.
        /// </summary>
        public string tableName = "";
        public string order = "";
        /// <summary>
        /// Browse field list in the current language. It is given to the browser and can be edited
        /// with Ctrl+F3.
        /// </summary>
        public string strBrowse = "";
        public string title = "";
        /// <summary>
        /// Static so that the static Call can reach the grid. Call always acts on the browser that
        /// Edit created most recently.
        /// </summary>
        public static SmLib4.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Handler names passed to Models.Caller.Invoke: F2 views, F3 edits, F4 serves both new and
        /// copy, and F8 deletes.
        /// </summary>
        public string F2Pro = "";
        public string F3Pro = "";
        public string F4Pro = "";
        public string F8Pro = "";

        public void Edit(DataRowView item)
        {
            tableName = item["page"].ToString().Trim();
            order = item["order"].ToString().Trim();
            // M_LAN "V" selects the title/field columns, and any other language selects
            // title2/field2.
            if (StartupBase.M_LAN == "V")
                title = item["title"].ToString().Trim();
            else
                title = item["title2"].ToString().Trim();

            F2Pro = item["f2"].ToString();
            F3Pro = item["f3"].ToString();
            F4Pro = item["f4"].ToString();
            F8Pro = item["f8"].ToString();

            // Single quotes in tableName are doubled because the value is spliced into the EXEC
            // text. The first procedure argument is always an empty string.
            DataSet ds = Sql.ExcuteReader(string.Format("EXEC dbo.TT99gltctmGetMau '{0}', '{1}'", "", tableName.Replace("'", "''")));

            // With no result the method returns without showing anything.
            if (ds == null || ds.Tables.Count == 0) return;

            if (StartupBase.M_LAN == "V")
                strBrowse = item["field"].ToString();
            else
                strBrowse = item["field2"].ToString();

            // The sort is set before the browser is built, so the grid opens already ordered.
            ds.Tables[0].DefaultView.Sort = order;

            oBrowse = new SmLib4.SM.FormBrowse.FormBrowse(ds.Tables[0].DefaultView, strBrowse);
            oBrowse.F2 += OBrowse_F2;
            oBrowse.frmBrw.KeyDown += FrmBrw_KeyDown;
            oBrowse.F3 += OBrowse_F3;
            oBrowse.F4 += OBrowse_F4;
            oBrowse.F8 += OBrowse_F8;
            oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += OBrowse_FieldLayoutInitialized;
            //Button Event
            object o = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (o != null)
            {
                ToolBar tbReport = o as ToolBar;

                // These indices refer to the toolbar's own items before any inserts, so the
                // original items 0, 2, 3 and 5 are hidden.
                ToolBarButton btn = tbReport.Items[0] as ToolBarButton;
                btn.Visibility = Visibility.Collapsed;
                btn = tbReport.Items[2] as ToolBarButton;
                btn.Visibility = Visibility.Collapsed;
                btn = tbReport.Items[3] as ToolBarButton;
                btn.Visibility = Visibility.Collapsed;
                btn = tbReport.Items[5] as ToolBarButton;
                btn.Visibility = Visibility.Collapsed;

                // Each Insert index counts the buttons already inserted. With original items
                // O0..O5 the final order is F4, O0, F3, O1, F2, Ctrl+F4, F8, O2, O3, O4, O5.
                ToolBarButton btnF4 = new ToolBarButton();
                btnF4.BorderBrush = Brushes.Transparent;
                btnF4.Name = "btnF4";
                btnF4.Text = "Mới";
                btnF4.ToolTip = "F4";
                btnF4.ImagePath = "Images\\AddNew.png";
                btnF4.Click += f4Button_Click;
                tbReport.Items.Insert(0, btnF4);

                ToolBarButton btnF3 = new ToolBarButton();
                btnF3.BorderBrush = Brushes.Transparent;
                btnF3.Name = "btnF3";
                btnF3.Text = "Sửa";
                btnF3.ToolTip = "F3";
                btnF3.ImagePath = "Images\\Edit.png";
                btnF3.Click += f3Button_Click;
                tbReport.Items.Insert(2, btnF3);

                ToolBarButton btnF2 = new ToolBarButton();
                btnF2.BorderBrush = Brushes.Transparent;
                btnF2.Name = "btnF2";
                btnF2.Text = "Xem";
                btnF2.ToolTip = "F2";
                btnF2.ImagePath = "Images\\View.png";
                btnF2.Click += f2Button_Click;
                tbReport.Items.Insert(4, btnF2);

                ToolBarButton btnctrlF4 = new ToolBarButton();
                btnctrlF4.BorderBrush = Brushes.Transparent;
                btnctrlF4.Name = "btnctrlF4";
                btnctrlF4.Text = "Sao chép";
                btnctrlF4.ToolTip = "Ctrl + F4";
                btnctrlF4.ImagePath = "Images\\Copy.png";
                btnctrlF4.Click += ctrf4Button_Click;
                tbReport.Items.Insert(5, btnctrlF4);

                ToolBarButton btnF8 = new ToolBarButton();
                btnF8.BorderBrush = Brushes.Transparent;
                btnF8.Name = "btnF8";
                btnF8.Text = "Xoá";
                btnF8.ToolTip = "F8";
                btnF8.ImagePath = "Images\\Delete.png";
                btnF8.Click += f8Button_Click;
                tbReport.Items.Insert(6, btnF8);
                // After the inserts, index 3 holds original item O1, so it is hidden too. Of
                // O0..O5, only O4 stays visible.
                btn = tbReport.Items[3] as ToolBarButton;
                btn.Visibility = Visibility.Collapsed;
            }
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(title);
            oBrowse.frmBrw.LanguageID = "Gltctm99Edit";
            // Blocks until the browser closes. All actions run through the handlers wired above
            // while it is open.
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Styles the first field layout. The name fields turn red per row, and the account fields
        /// become read-only links.
        /// </summary>
        private static void OBrowse_FieldLayoutInitialized(object sender,
            Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid dg = sender as XamDataGrid;

            //account fields shown as links and not editable
            string[] formatCheckFields = new[]
            {
                "tk",
                "tk_du",
                "tk_01",
                "tk_du_01",
                "tk_02",
                "tk_du_02",
                "tk_03",
                "tk_du_03",
                "tk_04",
                "tk_du_04",
                "tk_05",
                "tk_du_05",
                "tk_06",
                "tk_du_06",
                "tk_07",
                "tk_du_07",
                "tk_giam_tru"
            };

            //ten tai khoan
            string[] lstNameFields = new[] { "kind_name", "kind_name2" };

            foreach (Field field in dg.FieldLayouts[0].Fields)
            {
                if (lstNameFields.Any(x => x == field.Name))
                    AddStyleColor(field);

                if (formatCheckFields.Any(x => x == field.Name))
                {
                    // A field in both lists would end with the link style, because this assignment
                    // comes last.
                    field.Settings.EditorStyle = LinkEditor.LinkCellStyle;
                    field.Settings.AllowEdit = false;
                }
            }
        }

        /// <summary>
        /// Builds a read-only text editor style. A DataTrigger bound to the row's color column,
        /// found through the nearest CellValuePresenter, paints the text red when the value equals
        /// "Red". Other values keep the default foreground. The style replaces any editor style
        /// already on the field.
        /// </summary>
        private static void AddStyleColor(Field field)
        {
            Style style = new Style(typeof(XamTextEditor));
            style.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, true));
            DataTrigger trigger = new DataTrigger();
            Binding binding = new Binding();
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                typeof(CellValuePresenter), 1);
            binding.Path = new PropertyPath("Record.DataItem.color");
            Setter setter = new Setter();
            setter.Property = XamTextEditor.ForegroundProperty;
            setter.Value = Brushes.Red;
            trigger.Binding = binding;
            trigger.Value = "Red";
            trigger.Setters.Add(setter);
            style.Triggers.Add(trigger);
            field.Settings.EditorStyle = style;
        }

        private void FrmBrw_KeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state rather than e.Key, so the chord counts only while F4
            // is held together with Ctrl alone.
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Control)
                ctrf4Button_Click(null, null);
            if (Keyboard.IsKeyDown(Key.F3) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Ctrl+F3 edits the field list. On OK the text is stored in field or field2 for
                // this page, and the open grid keeps its current columns.
                FrmStrBrowse2 frm = new FrmStrBrowse2(strBrowse);
                frm.ShowDialog();
                if (frm.isOk)
                {
                    string sqlCmd = "";
                    if (StartupBase.M_LAN.Equals("V"))
                        sqlCmd = "UPDATE TT99Gltctm SET field = @field WHERE page LIKE @page";
                    else
                        sqlCmd = "UPDATE TT99Gltctm SET field2 = @field WHERE page LIKE @page";
                    SqlCommand command = new System.Data.SqlClient.SqlCommand(sqlCmd);
                    // A null text is sent as an empty string instead of a missing parameter.
                    command.Parameters.AddWithValue("@field", (object)frm.txtStrBrowse.Text ?? "");
                    command.Parameters.AddWithValue("@page", tableName);
                    Sql.ExcuteNonQuery(command);
                }
            }
        }

        //sao chép
        private void ctrf4Button_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;
            DataRowView itemVcb = oBrowse.ActiveRecord.DataItem as DataRowView;
            // AddNew puts the row into the view still pending; what happens to it afterwards is up
            // to the handler.
            DataRowView item = itemVcb.DataView.AddNew();
            item.Row.ItemArray = itemVcb.Row.ItemArray;

            Call(ActionTask.Copy, item, this.F4Pro);
        }

        /// <summary>
        /// The toolbar buttons reuse the key handlers with null arguments, because those handlers
        /// ignore sender and args.
        /// </summary>
        private void f2Button_Click(object sender, RoutedEventArgs e)
        {
            OBrowse_F2(null, null);
        }

        private void f3Button_Click(object sender, RoutedEventArgs e)
        {
            OBrowse_F3(null, null);
        }

        private void f4Button_Click(object sender, RoutedEventArgs e)
        {
            OBrowse_F4(null, null);
        }

        private void f8Button_Click(object sender, RoutedEventArgs e)
        {
            OBrowse_F8(null, null);
        }

        private void OBrowse_F8(object sender, EventArgs e)
        {
            // Nothing happens when no row is active or the filter row is active. The same guard
            // opens every action handler.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;
            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;

            Call(ActionTask.Delete, item, this.F8Pro);
        }

        private void OBrowse_F4(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;
            DataRowView itemVcb = oBrowse.ActiveRecord.DataItem as DataRowView;
            // A new row starts with only mau and page taken from the active row. It is passed in
            // Save mode, so Call stamps host_name once the handler returns.
            DataRowView item = itemVcb.DataView.AddNew();
            item["mau"] = itemVcb["mau"];
            item["page"] = itemVcb["page"];

            Call(ActionTask.Save, item, this.F4Pro);
        }

        private void OBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;
            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;

            // ItemArray returns a fresh array, so this snapshot is unchanged by whatever the
            // handler does to the row.
            object[] oldValues = item.Row.ItemArray;

            Call(ActionTask.Edit, item, this.F3Pro); //gọi Call

            object[] newValues = item.Row.ItemArray;
            // Comparison is element by element with Equals. Only a real change to some column
            // writes host_name, keyed by mau, page, ma_so and stt.
            if (!newValues.SequenceEqual(oldValues))
            {
                string cmd =
                    "UPDATE TT99gltctmMau SET host_name = @host_name WHERE mau=@mau AND page=@page AND ma_so=@ma_so AND stt = @stt";
                SqlCommand command = new SqlCommand(cmd);
                command.Parameters.AddWithValue("@mau", item["mau"].ToString());
                command.Parameters.AddWithValue("@page", item["page"].ToString());
                command.Parameters.AddWithValue("@ma_so", item["ma_so"].ToString());
                command.Parameters.AddWithValue("@stt", Sys.Data.ToInt(item["stt"]));
                command.Parameters.AddWithValue("@host_name", (object)StartUp.host_name ?? "");
                Sql.ExcuteNonQuery(command);

                // The row is updated locally as well, so the grid shows the new host_name without
                // a reload.
                item["host_name"] = StartUp.host_name;
            }

        }

        //Xem
        private void OBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord is FilterRecord) return;
            DataRowView item = oBrowse.ActiveRecord.DataItem as DataRowView;

            Call(ActionTask.View, item, this.F2Pro);
        }

        /// <summary>
        /// Runs the named handler, then rebuilds the grid binding. On success it queues follow-up
        /// work that, for Save only, reselects the saved row and stamps host_name.
        /// </summary>
        public static void Call(ActionTask mode, DataRowView item, string proItem)
        {
            // A null row returns before the handler is invoked.
            if (item == null) return;
            try
            {
                Models.Caller.Invoke(proItem, new object[] { mode, item });

                if (oBrowse != null && oBrowse.ActiveRecord != null)
                {
                    int index = oBrowse.ActiveRecord.Index;

                    DataView dv = oBrowse.DataGrid.DataSource as DataView;
                    // Clearing and resetting DataSource forces the grid to rebuild its records
                    // from the view after the handler changed it.
                    oBrowse.DataGrid.DataSource = null;
                    oBrowse.DataGrid.DataSource = dv;

                    // Restores the previous position only if it still exists. For example,
                    // deleting the last of 5 rows at index 4 leaves dv.Count at 4, so no row is
                    // reselected.
                    if (index < dv.Count)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
                }
            }
            catch (Exception exc)
            {
                // Any failure in the handler or the rebind is shown in a message box, and the
                // follow-up step is skipped.
                MessageBox.Show("Edit - Call: " + exc.Message);
                return;
            }

            if (oBrowse == null) return;
            // Background priority lets the follow-up run after the grid has finished creating
            // records for the new binding.
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (mode)
                {
                    case ActionTask.Save:
                        // A row the handler deleted, or left cancelled, is not stamped.
                        if (item == null || item.Row.RowState == DataRowState.Deleted)
                            return;
                        // Records are matched by object identity with the saved DataRowView, not
                        // by key values.
                        var record = oBrowse.DataGrid.Records.FirstOrDefault(x => (x as DataRecord).DataItem == (object)item);

                        if (record == null) return;

                        oBrowse.DataGrid.ActiveRecord = record;
                        var itemTableUpdate = (record as DataRecord).DataItem as DataRowView;
                        string sqlCmd =
                            "UPDATE TT99gltctmMau SET host_name = @host_name WHERE mau=@mau AND page=@page AND (ma_so=@ma_so OR ma_so IS NULL) AND (stt=@stt OR stt IS NULL)";
                        SqlCommand command = new System.Data.SqlClient.SqlCommand(sqlCmd);
                        command.Parameters.AddWithValue("@mau", itemTableUpdate["mau"].ToString());
                        command.Parameters.AddWithValue("@page", itemTableUpdate["page"].ToString());
                        command.Parameters.AddWithValue("@ma_so", itemTableUpdate["ma_so"].ToString());
                        command.Parameters.AddWithValue("@stt", Sys.Data.ToInt(itemTableUpdate["stt"]));
                        command.Parameters.AddWithValue("@host_name", (object)StartUp.host_name ?? "");
                        Sql.ExcuteNonQuery(command);

                        itemTableUpdate["host_name"] = StartUp.host_name;
                        break;
                    default:
                        break;
                }

            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}

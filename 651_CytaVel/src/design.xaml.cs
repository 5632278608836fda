/*
 * Lets the user arrange and edit business-center chart definitions from table dmbusinesscenter in
 * two lists: lbxInput holds every row with status 1, ordered by vitri1, and lbxOutput holds the
 * rows that have a vitri value, to which the add actions allow no more than four. Window_Loaded
 * fills both lists from one query into the shared dstmp set. Each ListBoxItem carries its DataRow
 * as DataContext and its id in its Name as "id" plus the id. Selecting any item calls ShowChart,
 * which fills the edit panel and keeps the row in dtRowEdit for btLuuChiTiet_Click to save. The
 * move, copy and delete buttons change the lists in memory, and btLuu_Click and btLuu1_Click write
 * the list order back as vitri and vitri1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using JalroTra;
using SmReport;
using OpenSourceControls;
using LorlaNor;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for design.xaml
    /// </summary>
    public partial class Design : FormFilter
    {
        /// <summary>
        /// Rows of dmbusinesscenter loaded by Window_Loaded, with rows added by btCopy1_Click. The
        /// DataRows used as item DataContext are rows of Tables[0], so ShowChart always reads from
        /// this table.
        /// </summary>
        public static DataSet dstmp = new DataSet();
        /// <summary>
        /// Row being edited, set by ShowChart. It comes from a filtered ToTable copy, so it is not
        /// the same object as any item's DataContext.
        /// </summary>
        public static DataRow dtRowEdit;
        /// <summary>
        /// Copy of vi_tri taken at the start of Window_Loaded; Reload reads this copy, not the live
        /// vi_tri.
        /// </summary>
        private String vitri_;
        public Boolean flag = false;
        /// <summary>
        /// Last selected position, written as "Out" or "Int" followed by the list index, for
        /// example "Out2" for the third output item.
        /// </summary>
        public String vi_tri = "";
        /// <summary>
        /// ShowChart reuses the same two picker instances and only re-adds them to the panels, so
        /// the chosen colours can be read back when saving.
        /// </summary>
        private ComboColorPicker cbcolor1 = new ComboColorPicker();
        private ComboColorPicker cbcolor2 = new ComboColorPicker();
        /// <summary>
        /// List that most recently lost focus; bttDown_Click and bttUp_Click act on it, and
        /// Window_Loaded defaults it to lbxInput.
        /// </summary>
        private ListBox lastListFocused = null;
        /// <summary>
        /// Item whose Selected event last fired; it receives focus after a reload or a detail save.
        /// </summary>
        private ListBoxItem currentEditItem = null;

        public Design()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        /// <summary>
        /// Reapplies the position saved in vitri_. "Out3" selects index 3 in lbxOutput and "Int1"
        /// selects index 1 in lbxInput. With nothing saved, the first output item is selected, and
        /// the input list falls back to index 0 when it has no selection.
        /// </summary>
        public void Reload()
        {
            if (!string.IsNullOrEmpty(vitri_))
            {
                // The first three characters give the list and the rest is parsed as the index.
                if (vitri_.Substring(0, 3) == "Out") lbxOutput.SelectedIndex = int.Parse(vitri_.Substring(3));
                if (vitri_.Substring(0, 3) == "Int") lbxInput.SelectedIndex = int.Parse(vitri_.Substring(3));
            }
            else
                lbxOutput.SelectedIndex = 0;

            if (lbxInput.SelectedIndex < 0)
                lbxInput.SelectedIndex = 0;
        }

        /// <summary>
        /// Reloads both lists from the database on each call, and keeps the previous selection
        /// indices when they are still in range after the reload.
        /// </summary>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlCommand sql = new SqlCommand();
            sql.CommandText = "select * from dmbusinesscenter WHERE status = 1 order by vitri1";
            // The same DataRow instances become DataContext in both lists, so a row shown in both
            // lists is one shared object; button1_Click and btLuuChiTiet_Click rely on this.
            dstmp = StartupBase.SysObj.ExcuteReader(sql);
            int i1 = 0, i2 = 0;
            vitri_ = vi_tri;
            // The indices are read before Items.Clear, which resets them.
            int oldIIdx = lbxInput.SelectedIndex;
            int oldOIdx = lbxOutput.SelectedIndex;

            lbxInput.Items.Clear();
            lbxOutput.Items.Clear();

            foreach (DataRow row in dstmp.Tables[0].Rows)
            {
                i2 += 1;
                var tmp = new ListBoxItem();
                tmp.Selected += temp_Selected;
                // The "id" prefix makes a valid element Name; temp_Selected, btLuu_Click and
                // btLuu1_Click strip it with Substring(2).
                tmp.Name = "id" + row["id"].ToString().Trim();
                // M_LAN "V" shows the ten column, and any other language shows ten2.
                tmp.Content = StartupBase.M_LAN.Equals("V") ? (string)row["ten"].ToString().Trim() : (string)row["ten2"].ToString().Trim();
                tmp.DataContext = row;
                lbxInput.Items.Add(tmp);
            }

            // Only rows with a non-blank vitri are output items, ordered by that stored position.
            foreach (var row in dstmp.Tables[0].Rows.Cast<DataRow>().Where(x => x["vitri"].ToString().Trim() != "").OrderBy(y => y["vitri"]))
            {
                i1 += 1;
                var tmp = new ListBoxItem();
                tmp.Selected += temp_Selected;
                tmp.Name = "id" + row["id"].ToString().Trim();
                tmp.Content = StartupBase.M_LAN.Equals("V") ? (string)row["ten"].ToString().Trim() : (string)row["ten2"].ToString().Trim();
                tmp.DataContext = row;
                lbxOutput.Items.Add(tmp);
            }
            
            if (lastListFocused == null)
                lastListFocused = lbxInput;

            // Out-of-range indices, including -1 when nothing was selected, fall back to the first
            // item.
            if (oldIIdx < 0 || oldIIdx >= lbxInput.Items.Count)
                lbxInput.SelectedIndex = 0;
            else
                lbxInput.SelectedIndex = oldIIdx;

            if (oldOIdx < 0 || oldOIdx >= lbxOutput.Items.Count)
                lbxOutput.SelectedIndex = 0;
            else
                lbxOutput.SelectedIndex = oldOIdx;

            // Focus goes back to the item last edited when there is one, otherwise to the last
            // focused list.
            if (currentEditItem == null)
                lastListFocused.Focus();
            else
                currentEditItem.Focus();
        }

        /// <summary>
        /// Runs for items in either list and for items added later, since every item created in
        /// this class subscribes to it.
        /// </summary>
        private void temp_Selected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)e.Source;
            // Name "id42" gives id 42 after the two-character prefix is removed.
            int id = int.Parse(item.Name.ToString().Substring(2));
            currentEditItem = item;

            ShowChart(id);
        }

        /// <summary>
        /// Copies the first selected input item that is not already in the output list.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // A count above 3 means four items are already shown, so this is the fifth add and it
            // is refused.
            if (lbxOutput.Items.Count > 3)
            {
                ExMessageBox.Show(5, StartupBase.SysObj, "Số báo cáo hiện thị không được lớn hơn 4!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                
                return;
            }

            foreach (ListBoxItem listItem in lbxInput.Items)
            {
                if (listItem.IsSelected)
                {
                    // Duplicates are detected by DataRow reference, which works because both lists
                    // share the rows of dstmp. Unlike the double-click handler, a selected item
                    // that is already shown does not stop the loop.
                    if (lbxOutput.Items.Count <= 0 || !lbxOutput.Items.Cast<ListBoxItem>().Any(x => x.DataContext == listItem.DataContext))
                    {
                        DataRow row = listItem.DataContext as DataRow;
                        ListBoxItem tmp = new ListBoxItem();
                        tmp.DataContext = row;
                        tmp.Selected += temp_Selected;
                        tmp.Name = "id" + row["id"].ToString().Trim();
                        tmp.Content = StartupBase.M_LAN.Equals("V") ? (string)row["ten"].ToString().Trim() : (string)row["ten2"].ToString().Trim();
                        lbxOutput.Items.Add(tmp);

                        // The loop exits right after Items.Add, before the enumeration continues
                        // over the changed collection.
                        break;
                    }
                }
            }
        }

        private void luaChon(ListBoxItem lbItem)
        {
        }

        /// <summary>
        /// Removes the first selected output item. The break exits the loop before it goes on
        /// enumerating the collection it has just changed.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in lbxOutput.Items)
            {
                if (item.IsSelected)
                {
                    lbxOutput.Items.Remove(item);
                    break;
                }
            }
        }

        private void lbxInput_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbxOutput.Items.Count > 3)
            {
                ExMessageBox.Show(105, StartupBase.SysObj, "Số báo cáo hiện thị không được lớn hơn 4!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return;
            }

            foreach (ListBoxItem item in lbxInput.Items)
            {
                if (item.IsSelected == true)
                {
                    // A new item is added to lbxOutput, because a ListBoxItem cannot have two
                    // logical parents. A chart that is already shown is not added again.
                    if (!lbxOutput.Items.Cast<ListBoxItem>().Any(x => x.DataContext == item.DataContext))
                    {
                        DataRow row = item.DataContext as DataRow;
                        ListBoxItem tmp = new ListBoxItem();
                        tmp.DataContext = row;
                        tmp.Selected += temp_Selected;
                        tmp.Name = "id" + row["id"].ToString().Trim();
                        tmp.Content = StartupBase.M_LAN.Equals("V") ? (string)row["ten"].ToString().Trim() : (string)row["ten2"].ToString().Trim();
                        lbxOutput.Items.Add(tmp);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Double-clicking the output list removes its selected item, in the same way as
        /// button3_Click.
        /// </summary>
        private void lbxOutput_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            foreach (ListBoxItem item in lbxOutput.Items)
            {
                if (item.IsSelected == true)
                {
                    lbxOutput.Items.Remove(item);
                    break;
                }
            }
        }

        private void lbxOutput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            vi_tri = "Out" + lbxOutput.SelectedIndex.ToString();
        }

        /// <summary>
        /// Fills the edit panel for the row with this id and sets dtRowEdit. The panel and controls
        /// it enables depend on loai_bao_cao and loai_tk.
        /// </summary>
        private void ShowChart(int id)
        {
            DataTable dt = new DataTable();
            // The table is copied so that the RowFilter does not change the default view of the
            // shared dstmp table.
            dt = dstmp.Tables[0].Copy();
            dt.DefaultView.RowFilter = string.Format("id = {0}", id);
            DataRow info = dt.DefaultView.ToTable().Rows[0];
            dtRowEdit = info;
            // The panel is bound to the copy, whose default view is filtered down to this id.
            girdEdit.DataContext = dt;

            // The panels are cleared first so a picker is never added twice when another item is
            // selected.
            colorcbb1.Children.Clear();
            colorcbb2.Children.Clear();

            // For report type "1", the value-display option and the two column-colour pickers are
            // shown and filled from mo_ta_bd, and the browse text boxes are disabled. Other types
            // hide these controls and enable the browse boxes.
            if (info["loai_bao_cao"].ToString().Trim() == "1")
            {
                txtEbrowse.IsEnabled = false;
                txtVbrowse.IsEnabled = false;
                
                cbHienSoLieu.IsEnabled = true;
                tblHienSoLieu.Visibility = Visibility.Visible;
                tblmaucot1.Visibility = Visibility.Visible;
                tblmaucot2.Visibility = Visibility.Visible;
                cbHienSoLieu.Visibility = Visibility.Visible;

                cbHienSoLieu.IsChecked = StartUp.Get_HienThiSoLuong(info);
                colorcbb1.Children.Add(cbcolor1);
                cbcolor1.SelectedItem = Get_MauCot(info, 1);
                colorcbb2.Children.Add(cbcolor2);
                cbcolor2.SelectedItem = Get_MauCot(info, 2);
            }
            else
            {
                txtEbrowse.IsEnabled = true;
                txtVbrowse.IsEnabled = true;

                cbHienSoLieu.Visibility = Visibility.Collapsed;
                tblHienSoLieu.Visibility = Visibility.Collapsed;
                tblmaucot1.Visibility = Visibility.Collapsed;
                tblmaucot2.Visibility = Visibility.Collapsed;
            }

            LoadReportTemplate(info["ma_maubc"].ToString(), info["file_maubc"].ToString());

            cbHide_yn.IsChecked = (info["hide_yn"].ToString().Trim() == "1");

            // loai_tk "0" disables both account and debit/credit pairs, "3" enables both, and any
            // other value enables only the first pair. For example, "2" enables txtTk1 and
            // txtNoCo1 only.
            string loai_tk = info["loai_tk"].ToString().Trim();
            txtTk1.IsEnabled = (loai_tk != "0");
            txtTk2.IsEnabled = (loai_tk == "3");
            txtNoCo1.IsEnabled = (loai_tk != "0");
            txtNoCo2.IsEnabled = (loai_tk == "3");
        }

        /// <summary>
        /// Fills the template combo with the rows of dmmaubc for the code, ordered by [order], and
        /// selects the row whose file_maubc matches. If none matches, the first row stays selected,
        /// and an empty code disables the combo.
        /// </summary>
        private void LoadReportTemplate(string ma_maubc, string file_maubc)
        {
            if (string.IsNullOrEmpty(ma_maubc))
            {
                cboChon_mau.IsEnabled = false;
                cboChon_mau.ItemsSource = null;
                cboChon_mau.SelectedItem = null;
            }
            else
            {
                cboChon_mau.IsEnabled = true;
                string sql = string.Format("SELECT file_maubc, file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = @ma_maubc ORDER BY [order]", "dmmaubc");
                SqlCommand command = new SqlCommand(sql);
                command.Parameters.AddWithValue("@ma_maubc", ma_maubc);
                DataSet ds = StartupBase.SysObj.ExcuteReader(command);
                if (ds.Tables.Count == 0)
                {
                    cboChon_mau.ItemsSource = null;
                }
                else
                {
                    // The selection is cleared before ItemsSource is replaced, then set to the
                    // first row as the default.
                    cboChon_mau.SelectedIndex = -1;
                    cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
                    cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
                    cboChon_mau.SelectedIndex = 0;
                    // The default view has no sort or filter, so view index i matches Rows[i].
                    for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                        if (ds.Tables[0].Rows[i]["file_maubc"].ToString().Trim() == file_maubc) cboChon_mau.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Reads a colour number from mo_ta_bd, stored as "SL:1;M:5:12". Splitting on ';' gives
        /// "M:5:12", and splitting that on ':' gives "M", "5" and "12", so column 1 returns 5 and
        /// column 2 returns 12.
        /// </summary>
        private int Get_MauCot(DataRow RowInfo, int column)
        {
            string mo_ta_bd = RowInfo["mo_ta_bd"].ToString().Trim();
            string[] Temp;
            string[] TempSub;
            Temp = RowInfo["mo_ta_bd"].ToString().Trim().Split(new Char[] { ';' });
            string color = Temp[1].ToString();
            TempSub = color.Split(':');
            int mau = int.Parse(TempSub[column].Trim());
            return mau;
        }

        /// <summary>
        /// Saves the output list order. All vitri values are first set to NULL, then each output
        /// item gets 1, 2, 3 and so on in list order, which Window_Loaded later uses to rebuild
        /// lbxOutput.
        /// </summary>
        private void btLuu_Click(object sender, RoutedEventArgs e)
        {
            SqlCommand sql = new SqlCommand();
            sql.CommandText = "Update dmbusinesscenter Set vitri = NULL ";
            StartupBase.SysObj.ExcuteScalar(sql);
            int i = 1;
            foreach (ListBoxItem row in lbxOutput.Items)
            {
                sql.CommandText = "Update dmbusinesscenter Set vitri = " + i.ToString() + " where id = @id";
                // The one command object is reused, so parameters are cleared before @id is added
                // again.
                sql.Parameters.Clear();
                sql.Parameters.AddWithValue("@id", row.Name.Trim().Substring(2));
                StartupBase.SysObj.ExcuteScalar(sql);
                i += 1;
            }
        }

        private void lbxInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            vi_tri = "Int" + lbxInput.SelectedIndex.ToString();
        }

        private void lbxOutput_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            vi_tri = "Out" + lbxOutput.SelectedIndex.ToString();
        }

        /// <summary>
        /// Enter is turned into a synthetic Tab key-down, posted through the Dispatcher so it runs
        /// after the current key is handled, which moves focus to the next control; Escape closes
        /// the window.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    var ke = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
                    ke.RoutedEvent = Keyboard.KeyDownEvent;
                    InputManager.Current.ProcessInput(ke);
                }));

                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Moves the selected item of lastListFocused one place earlier by swapping it with the
        /// previous item, which temp holds. The first item (i = 0) is left where it is.
        /// SelectedIndex becomes chang - 1, the item's new position, or -1 when nothing moved.
        /// </summary>
        private void bttDown_Click(object sender, RoutedEventArgs e)
        {
            // The array is rebuilt in the new order and then added back after Items.Clear, since
            // items cannot be swapped in place while the loop is enumerating.
            ListBoxItem[] arr = new ListBoxItem[lastListFocused.Items.Count];
            int chang = 0;
            if (lastListFocused.Items.Count <= 1)
                return;

            int i = 0;
            ListBoxItem temp = new ListBoxItem();

            foreach (ListBoxItem item in lastListFocused.Items)
            {
                if (item.IsSelected == true && i != 0)
                {
                    arr[i - 1] = item;
                    arr[i] = temp;
                    chang = i;
                }
                else
                {
                    arr[i] = item;
                }
                temp = item;
                i += 1;
            }

            lastListFocused.Items.Clear();
            foreach (ListBoxItem item in arr)
            {
                lastListFocused.Items.Add(item);
            }

            lastListFocused.SelectedIndex = chang - 1;
            lastListFocused.Focus();
        }

        /// <summary>
        /// Moves the selected item of lastListFocused one place later. It goes to arr[i + 1], and
        /// on the next pass chang sends the following item back to slot i. For example, with A, B,
        /// C and B selected, arr becomes A, C, B and SelectedIndex becomes 2. The last item is not
        /// moved.
        /// </summary>
        private void bttUp_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem[] arr = new ListBoxItem[lastListFocused.Items.Count];
            int chang = -1;
            // The new selection index is taken before Items.Clear resets SelectedIndex.
            int chang2 = lastListFocused.SelectedIndex + 1;

            if (lastListFocused.SelectedIndex == -1)
                chang2 = -1;

            if (lastListFocused.Items.Count <= 1)
                return;

            int i = 0;
            ListBoxItem temp = new ListBoxItem();

            foreach (ListBoxItem item in lastListFocused.Items)
            {
                if (chang != -1)
                {
                    arr[chang] = item;
                    chang = -1;
                    i += 1;
                    continue;
                }

                if (item.IsSelected == true && i != lastListFocused.Items.Count - 1)
                {
                    arr[i + 1] = item;
                    chang = i;
                }
                else
                {
                    arr[i] = item;
                }
                i += 1;
            }
            lastListFocused.Items.Clear();
            foreach (ListBoxItem item in arr)
            {
                lastListFocused.Items.Add(item);
            }

            lastListFocused.SelectedIndex = chang2;
            lastListFocused.Focus();
        }

        /// <summary>
        /// Saves the edit panel into the dmbusinesscenter row of dtRowEdit and then refreshes the
        /// matching items in both lists from the database.
        /// </summary>
        private void btLuuChiTiet_Click(object sender, RoutedEventArgs e)
        {
            if (dtRowEdit == null) return;

            string loai_tk = dtRowEdit["loai_tk"].ToString().Trim();
            // With both account pairs active, the two entries must be on different sides. Equal
            // values are rejected, with the message naming debit when the value is "1" and credit
            // otherwise.
            if (loai_tk == "3" && txtNoCo1.Text == txtNoCo2.Text)
            {
                if (txtNoCo2.Text == "1")
                    ExMessageBox.Show(880, StartupBase.SysObj, "Không thể khai báo 2 tk nợ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    ExMessageBox.Show(881, StartupBase.SysObj, "Không thể khai báo 2 tk có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            SqlCommand sql = new SqlCommand();

            string cmd;
            // Written in the format Get_MauCot parses. With values shown and colours 5 and 12,
            // this gives "SL:1;M:5:12". Only type "1" sets the colour pickers; other types keep
            // their stored value.
            string temp = "SL:" + (cbHienSoLieu.IsChecked.Equals(true) ? "1" : "0") + ";";
            if (dtRowEdit["loai_bao_cao"].ToString().Trim() == "1")
                temp += "M:" + cbcolor1.SelectedItem.ToString() + ":" + cbcolor2.SelectedItem.ToString();
            else
                temp = dtRowEdit["mo_ta_bd"].ToString();

            string ma_maubc = "";
            string file_maubc = "";
            // Without a selected template, ma_maubc and file_maubc are saved as empty strings.
            if (cboChon_mau.SelectedItem != null)
            {
                ma_maubc = ((System.Data.DataRowView)cboChon_mau.SelectedItem).Row["ma_maubc"].ToString();
                file_maubc = ((System.Data.DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
            }

            // The hidden boxes collect the debit and credit account lists. no_co "1" is debit and
            // anything else is credit.
            txtTkno.Text = txtTkco.Text = "";
            if (txtNoCo1.IsEnabled)
            {
                if (txtNoCo1.Text == "1")
                    txtTkno.Text = txtTk1.Text.Trim();
                else
                    txtTkco.Text = txtTk1.Text.Trim();
            }

            // The second pair is handled after the first. Only loai_tk "3" enables it, and the
            // check above keeps the two pairs on different sides, so it does not overwrite the
            // first pair's box.
            if (txtNoCo2.IsEnabled)
            {
                if (txtNoCo2.Text == "1")
                    txtTkno.Text = txtTk2.Text.Trim();
                else
                    txtTkco.Text = txtTk2.Text.Trim();
            }

            cmd = "";
            // With an empty unit combo the donvitinh column is left out of the UPDATE, so its
            // stored value is kept.
            if (!string.IsNullOrEmpty(cbbDonvitinh.Text.Trim()))
            {
                cmd = "Update dmbusinesscenter Set ten = @ten, ten2 = @ten2, vbrowse1 = @vbrowse1, ebrowse1 = @ebrowse1, danh_sach_tk_no = @danh_sach_tk_no, danh_sach_tk_co = @danh_sach_tk_co, donvitinh = @donvitinh, mo_ta_bd = @mo_ta_bd, hide_yn = @hide_yn, tk1 = @tk1, no_co1 = @no_co1, tk2 = @tk2, no_co2 = @no_co2, ma_maubc = @ma_maubc, file_maubc = @file_maubc where id = @id";
                sql.Parameters.AddWithValue("@donvitinh", int.Parse(cbbDonvitinh.Value.ToString()));
            }
            else
            {
                cmd = "Update dmbusinesscenter Set ten = @ten, ten2 = @ten2, vbrowse1 = @vbrowse1, ebrowse1 = @ebrowse1, danh_sach_tk_no = @danh_sach_tk_no, danh_sach_tk_co = @danh_sach_tk_co, mo_ta_bd = @mo_ta_bd, hide_yn = @hide_yn, tk1 = @tk1, no_co1 = @no_co1, tk2 = @tk2, no_co2 = @no_co2, ma_maubc = @ma_maubc, file_maubc = @file_maubc  where id = @id";
            }
            sql.Parameters.AddWithValue("@ten", txtTen.Text.Trim());
            sql.Parameters.AddWithValue("@ten2", txtTen2.Text.Trim());
            sql.Parameters.AddWithValue("@vbrowse1", txtVbrowse.Text.Trim());
            sql.Parameters.AddWithValue("@ebrowse1", txtEbrowse.Text.Trim());
            sql.Parameters.AddWithValue("@danh_sach_tk_no", txtTkno.Text.Trim());
            sql.Parameters.AddWithValue("@danh_sach_tk_co", txtTkco.Text.Trim());
            sql.Parameters.AddWithValue("@mo_ta_bd", temp);
            // hide_yn is 1 only when the check box is checked, and 0 when it is unchecked or
            // indeterminate.
            sql.Parameters.AddWithValue("@hide_yn", (cbHide_yn.IsChecked.GetValueOrDefault() && cbHide_yn.IsChecked.HasValue) ? 1 : 0);
            sql.Parameters.AddWithValue("@tk1", txtTk1.Text.Trim());
            sql.Parameters.AddWithValue("@no_co1", txtNoCo1.Text.Trim());
            sql.Parameters.AddWithValue("@tk2", txtTk2.Text.Trim());
            sql.Parameters.AddWithValue("@no_co2", txtNoCo2.Text.Trim());
            sql.Parameters.AddWithValue("@ma_maubc", ma_maubc);
            sql.Parameters.AddWithValue("@file_maubc", file_maubc);
            sql.Parameters.AddWithValue("@id", dtRowEdit["id"]);
            sql.CommandText = cmd;
            StartupBase.SysObj.ExcuteScalar(sql);

            if (currentEditItem != null)
            {
                string id = dtRowEdit["id"].ToString().Trim();
                string viewName = StartupBase.M_LAN.Equals("V") ? txtTen.Text.Trim() : txtTen2.Text.Trim();
                // The row is re-read after the update, and its values are copied into the shared
                // DataRows. This way later ShowChart calls, which read dstmp, show the saved data.
                DataRow info = StartUp.GetBusinessCenterInfo(id);

                foreach (object maugoc in lbxInput.Items)
                {
                    var mg = (ListBoxItem)maugoc;
                    if (mg.Name.Substring(2) == id && info != null)
                    {
                        mg.Content = viewName;
                        (mg.DataContext as DataRow).ItemArray = info.ItemArray;
                    }
                }

                foreach (object maugoc in lbxOutput.Items)
                {
                    var mg = (ListBoxItem)maugoc;
                    if (mg.Name.Substring(2) == id && info != null)
                    {
                        mg.Content = viewName;
                        (mg.DataContext as DataRow).ItemArray = info.ItemArray;
                    }
                }

                currentEditItem.Focus();
            }
        }

        /// <summary>
        /// Closes the window without saving any unsaved list order or details.
        /// </summary>
        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds the three unit choices with Value 0, 1 and 2, which btLuuChiTiet_Click stores as
        /// donvitinh. For VND the labels are fixed Vietnamese words; for any other base currency
        /// its code is used, with "Nghìn" or "Triệu" in front. DisplayText2 holds the English
        /// labels.
        /// </summary>
        private void cbbDonvitinh_Loaded(object sender, RoutedEventArgs e)
        {
            cbbDonvitinh.ItemsProvider.Items.Clear();
            if (StartUp.M_MA_NT0.Trim().ToUpper() == "VND")
            {
                ExComboBoxDataItem Line1 = new ExComboBoxDataItem();
                Line1.DisplayText = "Đồng"; Line1.DisplayText2 = "VND"; Line1.Value = 0;
                ExComboBoxDataItem Line2 = new ExComboBoxDataItem();
                Line2.DisplayText = "Nghìn đồng"; Line2.DisplayText2 = "Thousand VND"; Line2.Value = 1;
                ExComboBoxDataItem Line3 = new ExComboBoxDataItem();
                Line3.DisplayText = "Triệu đồng"; Line3.DisplayText2 = "Million VND"; Line3.Value = 2;
                cbbDonvitinh.ItemsProvider.Items.Add(Line1);
                cbbDonvitinh.ItemsProvider.Items.Add(Line2);
                cbbDonvitinh.ItemsProvider.Items.Add(Line3);
            }
            else
            {
                ExComboBoxDataItem Line1 = new ExComboBoxDataItem();
                Line1.DisplayText = StartUp.M_MA_NT0; Line1.DisplayText2 = StartUp.M_MA_NT0; Line1.Value = 0;
                ExComboBoxDataItem Line2 = new ExComboBoxDataItem();
                Line2.DisplayText = "Nghìn " + StartUp.M_MA_NT0; Line2.DisplayText2 = "Thousand " + StartUp.M_MA_NT0; Line2.Value = 1;
                ExComboBoxDataItem Line3 = new ExComboBoxDataItem();
                Line3.DisplayText = "Triệu " + StartUp.M_MA_NT0; Line3.DisplayText2 = "Million " + StartUp.M_MA_NT0; Line3.Value = 2;
                cbbDonvitinh.ItemsProvider.Items.Add(Line1);
                cbbDonvitinh.ItemsProvider.Items.Add(Line2);
                cbbDonvitinh.ItemsProvider.Items.Add(Line3);
            }
        }

        /// <summary>
        /// Same earlier-by-one swap as bttDown_Click, but always on lbxInput and without moving
        /// focus.
        /// </summary>
        private void bttDown1_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem[] arr = new ListBoxItem[lbxInput.Items.Count];
            int chang = 0;
            if (lbxInput.Items.Count <= 1)
                return;

            int i = 0;
            ListBoxItem temp = new ListBoxItem();

            foreach (ListBoxItem item in lbxInput.Items)
            {
                if (item.IsSelected == true && i != 0)
                {
                    arr[i - 1] = item;
                    arr[i] = temp;
                    chang = i;
                }
                else
                {
                    arr[i] = item;
                }
                temp = item;
                i += 1;
            }

            lbxInput.Items.Clear();

            foreach (ListBoxItem item in arr)
            {
                lbxInput.Items.Add(item);
            }

            lbxInput.SelectedIndex = chang - 1;
        }

        /// <summary>
        /// Same later-by-one move as bttUp_Click, but always on lbxInput and without moving focus.
        /// </summary>
        private void bttUp1_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem[] arr = new ListBoxItem[lbxInput.Items.Count];
            int chang = -1;
            int chang2 = lbxInput.SelectedIndex + 1;

            if (lbxInput.SelectedIndex == -1)
                chang2 = -1;

            if (lbxInput.Items.Count <= 1)
                return;

            int i = 0;
            ListBoxItem temp = new ListBoxItem();

            foreach (ListBoxItem item in lbxInput.Items)
            {
                if (chang != -1)
                {
                    arr[chang] = item;
                    chang = -1;
                    i += 1;
                    continue;
                }

                if (item.IsSelected == true && i != lbxInput.Items.Count - 1)
                {
                    arr[i + 1] = item;
                    chang = i;
                }
                else
                {
                    arr[i] = item;
                }
                i += 1;
            }
            lbxInput.Items.Clear();
            foreach (ListBoxItem item in arr)
            {
                lbxInput.Items.Add(item);
            }

            lbxInput.SelectedIndex = chang2;
        }

        /// <summary>
        /// Saves the input list order as vitri1, numbered from 1, which is the ORDER BY column that
        /// Window_Loaded uses for lbxInput.
        /// </summary>
        private void btLuu1_Click(object sender, RoutedEventArgs e)
        {
            SqlCommand sql = new SqlCommand();
            sql.CommandText = "Update dmbusinesscenter Set vitri1 = NULL  ";
            StartupBase.SysObj.ExcuteScalar(sql);
            int i = 1;
            foreach (ListBoxItem row in lbxInput.Items)
            {
                sql.CommandText = "Update dmbusinesscenter Set vitri1 = " + i.ToString() + " where id = @id";
                sql.Parameters.Clear();
                sql.Parameters.AddWithValue("@id", row.Name.Trim().Substring(2));
                StartupBase.SysObj.ExcuteScalar(sql);
                i += 1;
            }
        }

        /// <summary>
        /// Runs the Copybusinesscenter procedure for the selected row and appends each returned row
        /// both to dstmp and to lbxInput.
        /// </summary>
        private void btCopy1_Click(object sender, RoutedEventArgs e)
        {
            if (lbxInput.SelectedItem == null) return;
            DataRow info = (lbxInput.SelectedItem as ListBoxItem).DataContext as DataRow;

            SqlCommand sql = new SqlCommand();
            sql.CommandText = "EXEC Copybusinesscenter @Id";
            sql.Parameters.Add("@Id", SqlDbType.VarChar).Value = info["id"].ToString().Trim();

            DataSet ds = StartupBase.SysObj.ExcuteReader(sql);
            foreach (DataRow tmp in ds.Tables[0].Rows)
            {
                var relt = dstmp.Tables[0].NewRow();
                relt.ItemArray = tmp.ItemArray;
                // The row is added to dstmp so that ShowChart, which filters that table by id, can
                // find the new row.
                dstmp.Tables[0].Rows.Add(relt);

                var item = new ListBoxItem();
                item.Selected += temp_Selected;
                item.Name = "id" + relt["id"].ToString().Trim();
                item.Content = StartupBase.M_LAN.Equals("V") ? (string)relt["ten"].ToString().Trim() : (string)relt["ten2"].ToString().Trim();
                item.DataContext = relt;
                lbxInput.Items.Add(item);
                // Selecting the new item raises its Selected event, so ShowChart opens the copy
                // for editing.
                lbxInput.SelectedItem = item;
            }
        }

        /// <summary>
        /// Deletes the selected input row unless chuan is "1". The selection stays at the same
        /// index, or moves back one when the last item was removed. If the row was also shown, it
        /// is removed from lbxOutput and the output order is saved again.
        /// </summary>
        private void btXoa1_Click(object sender, RoutedEventArgs e)
        {
            if (lbxInput.SelectedItem == null) return;
            DataRow info = (lbxInput.SelectedItem as ListBoxItem).DataContext as DataRow;

            if (info["chuan"].ToString().Trim() == "1")
            {
                ExMessageBox.Show(15, StartupBase.SysObj, "Không được xóa mẫu chuẩn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                int currIdx = lbxInput.SelectedIndex;
                string delId = info["id"].ToString().Trim();

                SqlCommand sql = new SqlCommand();
                sql.CommandText = "DELETE dmbusinesscenter WHERE id = @Id";
                sql.Parameters.Add("@Id", SqlDbType.VarChar).Value = info["id"].ToString().Trim();

                // The database delete runs before the list is updated; the DataRow stays in dstmp.
                StartupBase.SysObj.ExcuteNonQuery(sql);

                lbxInput.Items.Remove(lbxInput.SelectedItem);
                if (currIdx < lbxInput.Items.Count)
                    lbxInput.SelectedIndex = currIdx;
                else 
                {
                    if (currIdx > 0)
                        lbxInput.SelectedIndex = currIdx - 1;
                }

                bool needSave = false;
                foreach (ListBoxItem li in lbxOutput.Items)
                {
                    info = li.DataContext as DataRow;
                    if (delId == info["id"].ToString().Trim())
                    {
                        lbxOutput.Items.Remove(li);
                        needSave = true;
                        break;
                    }
                }

                // Calling btLuu_Click renumbers vitri for the remaining output items.
                if (needSave)
                    btLuu_Click(btLuu, null);
            }
        }

        /// <summary>
        /// Attached to both lists, so the move buttons act on whichever list the user left last.
        /// </summary>
        private void listbox_LostFocus(object sender, RoutedEventArgs e)
        {
            lastListFocused = sender as ListBox;
        }
    }
}

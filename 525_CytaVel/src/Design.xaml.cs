/*
 * Lets the current user pick which business-center reports to show, in what order, and edit one
 * report's settings, all stored in the dmbusinesscenter table. Window_Loaded reads the user's rows
 * into the shared dstmp. Rows with a vitri value go to lbxOutput (shown) and the rest to lbxInput.
 * Selecting any item runs ShowChart, which sets dtRowEdit and fills the detail grid. btLuu writes
 * the lbxOutput order back as vitri, and btLuuChiTiet saves dtRowEdit's details and reloads. The
 * vi_tri string, set by the SelectionChanged handlers and read back by Reload, keeps the same item
 * selected across that reload.
 */
using JalroTra;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for Design.xaml
    /// </summary>
    public partial class Design : FormFilter
    {
        /// <summary>
        /// Holds the user's rows from the last Window_Loaded; ShowChart copies and filters its
        /// first table on every selection.
        /// </summary>
        public static DataSet dstmp = new DataSet();
        /// <summary>
        /// The row last shown by ShowChart; btLuuChiTiet updates the database row with this id and
        /// does nothing while it is null.
        /// </summary>
        public static DataRow dtRowEdit;
        /// <summary>
        /// Copy of vi_tri taken at load time, which Reload decodes to restore the selection.
        /// </summary>
        private string vitri_;

        /// <summary>
        /// Report codes (ma_bao_cao) for which ShowChart enables the debit account list box; the
        /// next array does the same for the credit box.
        /// </summary>
        public static string[] khai_bao_tk_no = { "DoanhThuChiPhi", "SoSanhChiPhi", "ChiPhiYeuTo", "DorsarelNoPhaiThu", "DorsarelNoPhaiThuQuaHan" };
        public static string[] khai_bao_tk_co = { "DoanhThuChiPhi", "SoSanhDoanhThu", "DoanhThuKhoanMuc", "DorsarelNoPhaiTra", "DorsarelNoPhaiTraQuaHan" };

        public Design()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }
        public bool flag = false;
        /// <summary>
        /// Selection marker: "Out" or "Int" followed by the selected index in lbxOutput or
        /// lbxInput, e.g. "Out2".
        /// </summary>
        public string vi_tri = "";
        /// <summary>
        /// Decodes vitri_: "Out2" selects index 2 of lbxOutput and "Int0" index 0 of lbxInput, and
        /// "Out-1" parses to -1 and selects nothing. Without a saved marker it selects the first
        /// output item. Either way the item's Selected event runs ShowChart.
        /// </summary>
        public void Reload()
        {
            if (!String.IsNullOrEmpty(vitri_))
            {
                if (vitri_.Substring(0, 3) == "Out")
                    lbxOutput.SelectedIndex = Int32.Parse(vitri_.Substring(3));

                if (vitri_.Substring(0, 3) == "Int")
                    lbxInput.SelectedIndex = Int32.Parse(vitri_.Substring(3));
            }
            else
                lbxOutput.SelectedIndex = 0;
        }
        /// <summary>
        /// Rebuilds both lists from the database; btLuuChiTiet also calls it with null arguments to
        /// refresh after a save.
        /// </summary>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlCommand SqlCom = new SqlCommand();
            // Ordering by vitri makes lbxOutput follow the positions btLuu saved, 1, 2, 3 and so
            // on.
            SqlCom.CommandText = "select * from dmbusinesscenter where [user_id] = @user_id order by vitri";
            SqlCom.Parameters.AddWithValue("@user_id", StartUp.M_User_Id);
            dstmp = StartupBase.SysObj.ExcuteReader(SqlCom);
            int countTemp1 = 0;
            int countTemp2 = 0;
            // Taken before the lists are cleared, since clearing can change the selection and the
            // SelectionChanged handlers would overwrite vi_tri.
            vitri_ = vi_tri;
            lbxInput.Items.Clear();
            lbxOutput.Items.Clear();
            foreach (DataRow dr in dstmp.Tables[0].Rows)
            {
                // A NULL vitri reads as an empty string here, so reports that btLuu cleared land
                // in lbxInput.
                if (!String.IsNullOrEmpty(dr["vitri"].ToString().Trim()))
                {
                    countTemp1++;
                    ListBoxItem temp = new ListBoxItem();
                    temp.Selected += new RoutedEventHandler(temp_Selected);
                    // The "id" prefix gives a valid element name; temp_Selected and btLuu strip
                    // the first two characters to get the numeric id back.
                    temp.Name = "id" + dr["id"].ToString().Trim();
                    temp.Content = StartupBase.M_LAN.Equals("V") ? dr["ten"].ToString().Trim() : dr["ten2"].ToString().Trim();
                    lbxOutput.Items.Add(temp);
                }
                else
                {
                    countTemp2++;
                    ListBoxItem temp = new ListBoxItem();
                    temp.Selected += new RoutedEventHandler(temp_Selected);
                    temp.Name = "id" + dr["id"].ToString().Trim();
                    temp.Content = StartupBase.M_LAN.Equals("V") ? dr["ten"].ToString().Trim() : dr["ten2"].ToString().Trim();
                    lbxInput.Items.Add(temp);
                }
            }
            // Runs after both lists are filled, so the saved index points into the new items.
            Reload();
        }

        private void temp_Selected(object sender, RoutedEventArgs e)
        {
            ListBoxItem d = (ListBoxItem)e.Source;
            // For an item named "id17", Substring(2) gives "17", which is passed to ShowChart.
            Int32 Id = Convert.ToInt32(d.Name.ToString().Substring(2));
            ShowChart(Id);
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Refuses the move once lbxOutput already holds four or more items.
            if (lbxOutput.Items.Count > 3)
            {
                ExMessageBox.Show(5, StartupBase.SysObj,"Số báo cáo hiện thị không được lớn hơn 4!","",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                return;
            }
            foreach (ListBoxItem item in lbxInput.Items)
            {
                if (item.IsSelected)
                {
                    // Returns right after moving the first selected item, so the loop never goes
                    // on over the collection it has just changed.
                    lbxInput.Items.Remove(item);
                    lbxOutput.Items.Add(item);
                    return;
                }
            }
        }
        private void luaChon(ListBoxItem lbItem)
        {

        }
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem item in lbxOutput.Items)
            {
                if (item.IsSelected)
                {
                    lbxOutput.Items.Remove(item);
                    lbxInput.Items.Add(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Same move as button1_Click, triggered by double-clicking in the available list.
        /// </summary>
        private void lbxInput_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        { 
            if (lbxOutput.Items.Count > 3)
            {
                ExMessageBox.Show(105, StartupBase.SysObj, "Số báo cáo hiện thị không được lớn hơn 4!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            foreach (ListBoxItem item in lbxInput.Items)
            {
                if (item.IsSelected)
                {
                    lbxInput.Items.Remove(item);
                    lbxOutput.Items.Add(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Double-clicking a shown report moves it back to the available list. No limit applies in
        /// this direction.
        /// </summary>
        private void lbxOutput_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            foreach (ListBoxItem item in lbxOutput.Items)
            {
                if (item.IsSelected)
                {
                    lbxOutput.Items.Remove(item);
                    lbxInput.Items.Add(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Records the output selection so a later reload can restore it.
        /// </summary>
        private void lbxOutput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            vi_tri = "Out" + lbxOutput.SelectedIndex.ToString();
        }

        private void ShowChart(int id)
        {
            DataTable tbl = new DataTable();
            // Works on a copy so the filter below leaves dstmp's own view unfiltered.
            tbl = dstmp.Tables[0].Copy();
            tbl.DefaultView.RowFilter = String.Format("id = {0}", id);
            // Takes the single row whose id matches; the items come from dstmp, so the id is
            // expected to exist.
            DataRow row = tbl.DefaultView.ToTable().Rows[0];
            dtRowEdit = row;
            // Bindings on a DataTable go through its DefaultView, which the filter above narrows
            // to the chosen row.
            girdEdit.DataContext = tbl;

            colorcbb1.Children.Clear();
            colorcbb2.Children.Clear();

            // Type "1" reports get the show-figures checkbox and two column-colour pickers, read
            // from mo_ta_bd. Other types instead get the browse text boxes enabled.
            if (row["loai_bao_cao"].ToString().Trim() == "1")
            {
                txtEbrowse.IsEnabled = false;
                txtVbrowse.IsEnabled = false;
                cbHienSoLieu.IsEnabled = true;
                tblHienSoLieu.Visibility = System.Windows.Visibility.Visible;
                tblmaucot1.Visibility = System.Windows.Visibility.Visible;
                tblmaucot2.Visibility = System.Windows.Visibility.Visible;
                cbHienSoLieu.Visibility = System.Windows.Visibility.Visible;
                cbHienSoLieu.IsChecked = StartUp.Get_HienThiSoLuong(row);

                // The panels are cleared first because a control can have only one parent.
                // Re-adding each picker puts it back exactly once, and skipping the add (other
                // report types) leaves it out of view.
                colorcbb1.Children.Add(cbcolor1);
                cbcolor1.SelectedItem = Get_MauCot(row, 1);

                colorcbb2.Children.Add(cbcolor2);
                cbcolor2.SelectedItem = Get_MauCot(row, 2);
            }
            else
            {
                txtEbrowse.IsEnabled = true;
                txtVbrowse.IsEnabled = true;
                cbHienSoLieu.Visibility = System.Windows.Visibility.Hidden;
                tblHienSoLieu.Visibility = System.Windows.Visibility.Hidden;
                tblmaucot1.Visibility = System.Windows.Visibility.Hidden;
                tblmaucot2.Visibility = System.Windows.Visibility.Hidden;
            }


            // Both account boxes start disabled and are enabled only when ma_bao_cao is one of the
            // listed codes.
            txtTkco.IsEnabled = false;
            txtTkno.IsEnabled = false;

            foreach (string rowId in khai_bao_tk_no)
            {
                if (row["ma_bao_cao"].ToString().Trim() == rowId.Trim())
                {
                    txtTkno.IsEnabled = true;
                }
            }

            foreach (string rowId in khai_bao_tk_co)
            {
                if (row["ma_bao_cao"].ToString().Trim() == rowId.Trim())
                {
                    txtTkco.IsEnabled = true;
                }
            }
        }

        private OpenSourceControls.ComboColorPicker cbcolor1 = new OpenSourceControls.ComboColorPicker();
        private OpenSourceControls.ComboColorPicker cbcolor2 = new OpenSourceControls.ComboColorPicker();
        /// <summary>
        /// Reads a colour number from mo_ta_bd, stored as "SL:x;M:c1:c2". For "SL:1;M:5:12",
        /// splitting on ';' gives "M:5:12", and splitting that on ':' gives ["M","5","12"]. So
        /// column 1 returns 5 and column 2 returns 12.
        /// </summary>
        private int Get_MauCot(DataRow RowInfo, int column)
        {
            string No = RowInfo["mo_ta_bd"].ToString().Trim();
            string Co = RowInfo["mo_ta_bd"].ToString().Trim();
            string t = Co;
            char[] a = new char[] { ';' };
            string[] arrtmp = t.Split(a);
            // Needs a ';' and two ':'-separated values after it, otherwise indexing or parsing
            // throws.
            string[] arrCo = arrtmp[1].ToString().Split(':');
            return int.Parse(arrCo[column].Trim());
        }
        private void btLuu_Click(object sender, RoutedEventArgs e)
        {
            SqlCommand cmd = new SqlCommand();

            // Clears every position for the user first, so reports left in lbxInput end up with
            // NULL vitri.
            cmd.CommandText = "Update dmbusinesscenter Set vitri = NULL where [user_id] = @user_id";
            cmd.Parameters.AddWithValue("@user_id", StartUp.M_User_Id);
            StartupBase.SysObj.ExcuteScalar(cmd);
            int i = 1;
            // Numbers the shown reports from 1 in list order; Window_Loaded's "order by vitri"
            // restores this order.
            foreach (ListBoxItem item in lbxOutput.Items)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = "Update dmbusinesscenter Set vitri = @vitri where id = @id";
                cmd.Parameters.AddWithValue("@vitri", i);
                cmd.Parameters.AddWithValue("@id", item.Name.Trim().Substring(2));
                StartupBase.SysObj.ExcuteScalar(cmd);
                i++;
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

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter is turned into a Tab key-down, moving focus to the next control. It is
                // queued with BeginInvoke so it runs after the current key event has finished.
                Dispatcher.BeginInvoke((System.Threading.ThreadStart)(() =>
                {
                    KeyEventArgs newArgs = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
                    newArgs.RoutedEvent = Keyboard.KeyDownEvent;
                    InputManager.Current.ProcessInput(newArgs);
                }));
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
                Close();
        }

        private void bttDown_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selected item one place toward the top. With A, B, C and B selected, B is
            // written to slot 0 and the previous item A to slot 1, giving B, A, C. A selected
            // first item stays where it is.
            ListBoxItem[] mytemp = new ListBoxItem[lbxOutput.Items.Count];
            int temp = 0;
            if (lbxOutput.Items.Count > 1)
            {
                int dem = 0;
                // Tracks the item seen on the previous pass, which is swapped into the selected
                // item's old slot.
                ListBoxItem itemDocle = new ListBoxItem();
                foreach (ListBoxItem item in lbxOutput.Items)
                {
                    if (item.IsSelected && dem != 0)
                    {
                        mytemp[dem - 1] = item;
                        mytemp[dem] = itemDocle;
                        temp = dem;
                    }
                    else
                    {
                        mytemp[dem] = item;
                    }
                    itemDocle = item;
                    dem++;
                }
                lbxOutput.Items.Clear();
                foreach (ListBoxItem item in mytemp)
                {
                    lbxOutput.Items.Add(item);
                }
                // Reselects the moved item at its new index (0 in the example). When the first
                // item or nothing was selected, temp stays 0 and this sets -1, clearing the
                // selection.
                lbxOutput.SelectedIndex = temp - 1;
            }
        }

        /// <summary>
        /// Moves the selected item one place toward the bottom. With A, B, C and B selected, B is
        /// written to slot 2 and temp is set to 1. The next item C then fills slot 1, giving A, C,
        /// B.
        /// </summary>
        private void bttUp_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem[] mytemp = new ListBoxItem[lbxOutput.Items.Count];
            int temp = -1;
            // The moved item's new index, one past its current one, or -1 when nothing is
            // selected.
            int after = lbxOutput.SelectedIndex + 1;
            if (lbxOutput.SelectedIndex == -1)
                after = -1;
            if (lbxOutput.Items.Count > 1)
            {
                int dem = 0;
                ListBoxItem itemDocle = new ListBoxItem();
                foreach (ListBoxItem item in lbxOutput.Items)
                {
                    if (temp != -1)
                    {
                        mytemp[temp] = item;
                        temp = -1;
                    }
                    else
                    {
                        // The last item is never shifted, since there is no slot after it.
                        if (item.IsSelected && dem != (lbxOutput.Items.Count - 1))
                        {
                            mytemp[dem + 1] = item;
                            temp = dem;
                        }
                        else
                        {
                            mytemp[dem] = item;
                        }
                    }
                    dem++;
                }
                lbxOutput.Items.Clear();
                foreach (ListBoxItem item in mytemp)
                {
                    lbxOutput.Items.Add(item);
                }
                lbxOutput.SelectedIndex = after;
            }
        }

        private void btLuuChiTiet_Click(object sender, RoutedEventArgs e)
        {
            if (dtRowEdit == null) return;

            SqlCommand cmd = new SqlCommand();
            // Builds mo_ta_bd in the "SL:x;M:c1:c2" form that Get_MauCot parses. Only chart
            // reports set the colour pickers; other reports keep their stored value.
            string mt_bd = "SL:" + (cbHienSoLieu.IsChecked.Equals(true) ? "1" : "0") + ";";
            string displayformattrend = "";
            // Only chart reports (type "1") get a new colour part from the pickers.
            if (dtRowEdit["loai_bao_cao"].ToString().Trim() == "1")
                mt_bd += "M:" + cbcolor1.SelectedItem.ToString() + ":" + cbcolor2.SelectedItem.ToString();
            else
                mt_bd = dtRowEdit["mo_ta_bd"].ToString();
            string cmdQuery = "";
            cmd.Parameters.AddWithValue("@ten", txtTen.Text.Trim());
            cmd.Parameters.AddWithValue("@ten2", txtTen2.Text.Trim());
            cmd.Parameters.AddWithValue("@vbrowse1", txtVbrowse.Text.Trim());
            cmd.Parameters.AddWithValue("@ebrowse1", txtEbrowse.Text.Trim());
            cmd.Parameters.AddWithValue("@danh_sach_tk_no", txtTkno.Text.Trim());
            cmd.Parameters.AddWithValue("@danh_sach_tk_co", txtTkco.Text.Trim());
            cmd.Parameters.AddWithValue("@mo_ta_bd", mt_bd);
            cmd.Parameters.AddWithValue("@id", dtRowEdit["id"]);
            // The unit column is written only when a unit is chosen. Its value is 0, 1 or 2, as
            // set up in cbbDonvitinh_Loaded.
            if (!String.IsNullOrEmpty(cbbDonvitinh.Text.Trim()))
            {
                cmdQuery = "Update dmbusinesscenter Set ten = @ten, ten2 = @ten2, vbrowse1 = @vbrowse1, ebrowse1 = @ebrowse1, danh_sach_tk_no = @danh_sach_tk_no, danh_sach_tk_co = @danh_sach_tk_co, donvitinh = @donvitinh, mo_ta_bd = @mo_ta_bd where id = @id";
                cmd.Parameters.AddWithValue("@donvitinh", Int32.Parse(cbbDonvitinh.Value.ToString()));
            }
            else
            {
                cmdQuery = "Update dmbusinesscenter Set ten = @ten, ten2 = @ten2, vbrowse1 = @vbrowse1, ebrowse1 = @ebrowse1, danh_sach_tk_no = @danh_sach_tk_no, danh_sach_tk_co = @danh_sach_tk_co, mo_ta_bd = @mo_ta_bd where id = @id";
            }
            cmd.CommandText = cmdQuery;
            StartupBase.SysObj.ExcuteScalar(cmd);

            // Reloads both lists so edited names appear. Reload then uses vi_tri to reselect the
            // same item, which runs ShowChart on the fresh data.
            Window_Loaded(null, null);
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills the unit choices in the base currency: value 0 is the plain unit, 1 thousands and
        /// 2 millions. For VND the labels are Vietnamese words, otherwise the currency code is
        /// used.
        /// </summary>
        private void cbbDonvitinh_Loaded(object sender, RoutedEventArgs e)
        {
            // Cleared first so the three entries are not added twice if the control loads again.
            cbbDonvitinh.ItemsProvider.Items.Clear();
            if (StartUp.M_MA_NT0.Trim().ToUpper() == "VND")
            {
                ExComboBoxDataItem it3 = new ExComboBoxDataItem();
                it3.DisplayText = "Đồng";
                it3.DisplayText2 = "VND";
                it3.Value = 0;

                ExComboBoxDataItem it4 = new ExComboBoxDataItem();
                it4.DisplayText = "Nghìn đồng";
                it4.DisplayText2 = "Thousand VND";
                it4.Value = 1;

                ExComboBoxDataItem it5 = new ExComboBoxDataItem();
                it5.DisplayText = "Triệu đồng";
                it5.DisplayText2 = "Million VND";
                it5.Value = 2;

                cbbDonvitinh.ItemsProvider.Items.Add(it3);
                cbbDonvitinh.ItemsProvider.Items.Add(it4);
                cbbDonvitinh.ItemsProvider.Items.Add(it5);
            }
            else
            {
                ExComboBoxDataItem it3 = new ExComboBoxDataItem();
                it3.DisplayText = StartUp.M_MA_NT0;
                it3.DisplayText2 = StartUp.M_MA_NT0;
                it3.Value = 0;

                ExComboBoxDataItem it4 = new ExComboBoxDataItem();
                it4.DisplayText = "Nghìn " + StartUp.M_MA_NT0;
                it4.DisplayText2 = "Thousand " + StartUp.M_MA_NT0;
                it4.Value = 1;

                ExComboBoxDataItem it5 = new ExComboBoxDataItem();
                it5.DisplayText = "Triệu " + StartUp.M_MA_NT0;
                it5.DisplayText2 = "Million " + StartUp.M_MA_NT0;
                it5.Value = 2;

                cbbDonvitinh.ItemsProvider.Items.Add(it3);
                cbbDonvitinh.ItemsProvider.Items.Add(it4);
                cbbDonvitinh.ItemsProvider.Items.Add(it5);
            }
        }

    }
}

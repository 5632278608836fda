/*
 * Filter dialog that gathers a date range, a group choice and code filters, then passes them to
 * StartUp.CallGridVouchers. The constructor seeds the nx code list from the startup parameter. The
 * Loaded handler prepares the lookup boxes and their name labels, and the LostFocus handlers keep
 * each label in step as its code changes. On OK, CheckValid must pass first. The group combo's
 * checked items are then split into a selected list and an unselected list, and GetStringAdvance
 * builds the SQL condition text from the other boxes plus the search grid's filter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace COVVTH2X
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            // The parameter may hold two '|'-separated lists. The second is used only when the
            // first ';'-segment of option M_MAU_TT_QD is "TT133". For example, "A|B" with
            // "TT133;X" yields "B", while "A" alone always yields "A".
            string[] strCmd = StartUp.CommandInfo["parameter"].ToString().Split('|');
            string[] strTT = JalroTra.Sys.Option["M_MAU_TT_QD"].ToString().Split(';');
            string parameter = strCmd[0];
            if (strCmd.Length > 1)
            {
                if (strTT[0] == "TT133") parameter = strCmd[1];
            }
            txtDsManx.Text = parameter;
        }
        /// <summary>
        /// Passed unchanged to CallGridVouchers on every OK; nothing in this form ever sets it to
        /// false.
        /// </summary>
        public bool isFirstLoad = true;

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Focus();
            GridSearch.tableList = "v_ct70";

            txtMaVT.SearchInit();
            txtMaKhach.SearchInit();
            txtMaKho.SearchInit();

            // A label is blank when its lookup has no row. Otherwise the name comes from the plain
            // column when option M_LAN is "V", and from the "2" column in every other case.
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Builds the grid's filter and then commits any pending cell edit.
                // GetStringAdvance calls _GenerateSQLString again after this commit.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                Hide();
                string indexSelect = txtNhom.GetListIndex();
                string[] arrListSelect = indexSelect.Split(',');
                string s_nhom_nhom = "";
                string nhomSelect = "";
                // Array Contains matches whole entries, so the index "1" does not match "11". When
                // item 0 is checked, only its value is sent and the unselected list stays empty.
                if (arrListSelect.Contains("0"))
                {
                    nhomSelect = (((Infragistics.Windows.Editors.ComboBoxDataItem)(txtNhom.Items[0] as JalroTra.ExComboBoxDataItem)).Value as object).ToString();

                }
                else
                {
                    // For items 1 and up, checked values go into nhomSelect and unchecked values
                    // go into s_nhom_nhom. With items 0–3 and the selection "1,3", nhomSelect
                    // becomes "v1,v3" and s_nhom_nhom becomes "v2".
                    for (int i = 1; i < txtNhom.Items.Count; i++)
                    {
                        if (arrListSelect.Contains(i.ToString()))
                        {
                            nhomSelect = nhomSelect + (((Infragistics.Windows.Editors.ComboBoxDataItem)(txtNhom.Items[i] as JalroTra.ExComboBoxDataItem)).Value as object).ToString() + ",";
                        }
                        else
                        {
                            s_nhom_nhom = s_nhom_nhom + (((Infragistics.Windows.Editors.ComboBoxDataItem)(txtNhom.Items[i] as JalroTra.ExComboBoxDataItem)).Value as object).ToString() + ",";
                        }
                    }
                    // This drops the trailing comma left by the loop. An empty list stays empty.
                    if (!string.IsNullOrEmpty(nhomSelect))
                        nhomSelect = nhomSelect.Substring(0, nhomSelect.Length - 1);
                    if (!string.IsNullOrEmpty(s_nhom_nhom))
                        s_nhom_nhom = s_nhom_nhom.Substring(0, s_nhom_nhom.Length - 1);
                }
                // The dialog is already hidden at this point, so the voucher call runs after the
                // filter window has left the screen.
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, s_nhom_nhom, nhomSelect, GetStringAdvance());
            }
        }

        /// <summary>
        /// Returns a condition that starts with " nxt = 2" and adds " and ..." clauses only for
        /// non-blank boxes. Each single quote in user text is doubled so the value stays inside its
        /// SQL literal.
        /// </summary>
        public string GetStringAdvance()
        {
            int iLength = JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string sAddStrinSQL = " nxt = 2";
            if (txtMaKhach.Text.Trim() != "")
                sAddStrinSQL += " and ma_kh LIKE '" + txtMaKhach.Text.Trim().Replace("'", "''") + "'";
            if (txtDsManx.Text.Trim() != "")
                sAddStrinSQL += " and dbo.[InList](ma_nx,'" + txtDsManx.Text.Trim().Replace("'", "''") + "',',') = 1";
            if (txtMaVT.Text.Trim() != "")
                sAddStrinSQL += " and ma_vt LIKE '" + txtMaVT.Text.Trim().Replace("'", "''") + "'";
            if (txtMaKho.Text.Trim() != "")
                sAddStrinSQL += " and ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "'";
            if (txtMavv.Text.Trim() != "")
                sAddStrinSQL += " and ma_vv like '" + txtMavv.Text.Trim().Replace("'", "''") + "'";
            // With "0", only rows with an empty or null ma_vv are kept. With "1", only rows with a
            // non-empty ma_vv are kept. Any other value adds no clause.
            switch (txtps.Value.ToString())
            {
                case "0":
                    {
                        sAddStrinSQL += " and ISNULL(ma_vv,'') like ''";
                        break;
                    }
                case "1":
                    {
                        sAddStrinSQL += " and ISNULL(ma_vv,'') not like ''";
                        break;
                    }
            }

            if (txtTkNo.Text.Trim() != "")
                sAddStrinSQL += " and tk_vt like '" + txtTkNo.Text.Trim().Replace("'", "''") + "%'";
            // Unlike the boxes above, this text is tested and used without Trim.
            if (!string.IsNullOrEmpty(txtma_dvcs.Text))
                sAddStrinSQL += " and ma_dvcs LIKE '" + txtma_dvcs.Text.Replace("'", "''") + "'";

            GridSearch._GenerateSQLString();
            // Only the first element of the grid's filter array is appended, and only when it is
            // non-empty.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    sAddStrinSQL += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return sAddStrinSQL;
        }

        /// <summary>
        /// The group check stands apart from the chain below, so its message can appear together
        /// with one of the later messages. The date checks run only when the nx list is filled, and
        /// only the first date problem found is reported.
        /// </summary>
        private bool CheckValid()
        {
            bool bValid = true;
            string indexSelect = txtNhom.GetListIndex();
            if (string.IsNullOrEmpty(indexSelect))
            {
                JalroTra.ExMessageBox.Show(37, "Chưa chọn đối tượng nhóm theo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bValid = false;
                txtNhom.Focus();
                txtNhom.IsDropDownOpen = true;
            }
            if (string.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(9, "Chưa vào danh sách mã nx (tài khoản nợ)!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bValid = false;
                txtDsManx.Focus();
            }
            else
            if (!TxtStartDateTime.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                bValid = false;
            }
            else
            if (!TxtEndDateTime.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(15, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                bValid = false;
            }
            else
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                JalroTra.ExMessageBox.Show(20, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                bValid = false;
            }
            else if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                JalroTra.ExMessageBox.Show(25, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                bValid = false;
            }
            else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                JalroTra.ExMessageBox.Show(35, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                bValid = false;
            }
            return bValid;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // This clears the label when no row matches. The item, warehouse, account and vv
            // handlers below keep the old label when text is present but no row was found.
            if (txtMaKhach.RowResult != null)
                lblTenKhach.Text = JalroTra.StartupBase.M_LAN == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else
                lblTenKhach.Text = "";
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN == "V")
                        lblTenVT.Text = txtMaVT.RowResult["ten_vt"].ToString();
                    else
                        lblTenVT.Text = txtMaVT.RowResult["ten_vt2"].ToString();
                }
            }
            else
            {
                lblTenVT.Text = string.Empty;
            }
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN == "V")
                        lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString();
                    else
                        lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
                }
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }

        private void txtTkNo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTkNo.Text))
            {
                if (txtTkNo.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN == "V")
                        lblTenTK.Text = txtTkNo.RowResult["ten_tk"].ToString();
                    else
                        lblTenTK.Text = txtTkNo.RowResult["ten_tk2"].ToString();
                }
            }
            else
            {
                lblTenTK.Text = string.Empty;
            }
        }

        private void txtMavv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMavv.Text))
            {
                if (txtMavv.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN == "V")
                        lblTenVV.Text = txtMavv.RowResult["ten_vv"].ToString();
                    else
                        lblTenVV.Text = txtMavv.RowResult["ten_vv2"].ToString();
                }
            }
            else
            {
                lblTenVV.Text = string.Empty;
            }
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box falls back to "1", which GetStringAdvance turns into a non-empty ma_vv
            // filter.
            if (string.IsNullOrEmpty(txtps.Text))
                txtps.Value = "1";
        }

        private void CheckCombobox_OnValueChanged(object sender, RoutedEventArgs e)
        {
            // Item 0 and the other items exclude each other. Checking the box tagged "0" unchecks
            // items 1 and up, and checking any other box unchecks item 0.
            if ((sender as System.Windows.Controls.CheckBox).Tag.ToString() == "0")
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                {
                    JalroTra.ExComboBoxDataItem itemSelect = txtNhom.Items[i] as JalroTra.ExComboBoxDataItem;
                    itemSelect.IsChecked = false;
                }
            }
            else
            {
                JalroTra.ExComboBoxDataItem itemSelect = txtNhom.Items[0] as JalroTra.ExComboBoxDataItem;
                itemSelect.IsChecked = false;
            }
        }
    }
}

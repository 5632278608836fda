using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;

namespace INBK1X_3
{
    /// <summary>
    /// Filter window of the issue listing grouped by the chosen objects: the period, "nhóm theo"
    /// (txtNhom), customer, warehouse, item, unit and the search grid. OK hides the window and
    /// hands the values to StartUp.QueryData; Cancel and Esc close it.
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            SysFunc.LoadIcon(this);
            TxtStartDateTime.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            TxtEndDateTime.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));
            txtMaKhach.SearchInit();
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();
            txtMaKhach_LostFocus(null, null);
            txtMaKho_LostFocus(null, null);
            txtMaVT_LostFocus(null, null);
            TxtStartDateTime.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            string listIndex = txtNhom.GetListIndex();
            if (string.IsNullOrEmpty(listIndex))
            {
                ExMessageBox.Show(37, StartupBase.SysObj, "Chưa chọn đối tượng nhóm theo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhom.Focus();
                txtNhom.IsDropDownOpen = true;
                return;
            }

            string where = GetFilter();
            // Item 0 stands alone: checked, only its value is sent as the group. Otherwise the
            // checked items form the in-group list and the unchecked ones the out-group list.
            string[] indexes = listIndex.Split(',');
            string outgroups = "", ingroups = "";
            if (indexes.Contains("0"))
                ingroups = ((txtNhom.Items[0] as ExComboBoxDataItem).Value).ToString();
            else
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                {
                    if (indexes.Contains(i.ToString()))
                        ingroups += ((txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString() + ",";
                    else
                        outgroups += ((txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString() + ",";
                }
                if (!string.IsNullOrEmpty(ingroups)) ingroups = ingroups.Substring(0, ingroups.Length - 1);
                if (!string.IsNullOrEmpty(outgroups)) outgroups = outgroups.Substring(0, outgroups.Length - 1);
            }

            // The report header takes the period as typed.
            StartUp.dtInfo.Rows.Clear();
            StartUp.dtInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text);
            // Hide, not Close: CTRL_L shows the same window again.
            Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, where, outgroups, ingroups, txtMaVT.Text.Trim());
        }

        /// <summary>
        /// " and 1=1 " plus a prefix match for each filled code (quotes doubled) and the search
        /// grid's first clause.
        /// </summary>
        public string GetFilter()
        {
            string where = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                where += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                where += " and ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
                where += " and ma_vt like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                where += " and ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                where += " and " + GridSearch.arrStrFilter[0];
            return where;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[StartupBase.M_LAN == "V" ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN == "V" ? "ten_kho" : "ten_kho2"].ToString();
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN == "V" ? "ten_vt" : "ten_vt2"].ToString();
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }

        /// <summary>
        /// Keeps item 0 exclusive: ticking it clears items 1..n, ticking any other clears item 0.
        /// </summary>
        private void CheckCombobox_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).Tag.ToString() == "0")
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                    (txtNhom.Items[i] as ExComboBoxDataItem).IsChecked = false;
            }
            else
                (txtNhom.Items[0] as ExComboBoxDataItem).IsChecked = false;
        }
    }
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;

namespace SOTH1N
{
    /// <summary>
    /// Filter of the sales summary: dates, grouping (txtNhom), customer, warehouse, item, unit and
    /// the search grid on StartUp.sqlTableView. OK splits the grouping into the checked and the
    /// other items and hands everything to StartUp.QueryData; Ctrl+L in the browse shows the form
    /// again with isFirstLoad off. Written after the purchase twin Poth12's FormLoc, whose
    /// StartUp has the same QueryData contract.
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
            TxtStartDateTime.Focus();
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            SysFunc.LoadIcon(this);
            txtMaVT.SearchInit();
            txtMaKhach.SearchInit();
            txtMaKho.SearchInit();
            txtMaKhach_LostFocus(null, null);
            txtMaKho_LostFocus(null, null);
            txtMaVT_LostFocus(null, null);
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

            // The checked indexes come back comma-separated; an empty result means no grouping was
            // chosen (as its twin 454_Poth12's FormLoc).
            if (string.IsNullOrEmpty(txtNhom.GetListIndex()))
            {
                ExMessageBox.Show(37, StartupBase.SysObj, "Chưa chọn đối tượng nhóm theo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhom.Focus();
                txtNhom.IsDropDownOpen = true;
                return;
            }
            string where = GetFilter();
            string[] listIndex = txtNhom.GetListIndex().Split(',');
            string outgroup = "";
            string ingroup = "";
            string ma_vt = txtMaVT.Text.Trim();

            // Item 0 stands alone: when it is checked only its value goes in. Otherwise the
            // checked items go to ingroup and the others to outgroup, as Ctrl+R does in StartUp.
            if (txtNhom.Items.Count > 0 && listIndex.Contains("0"))
                ingroup = (txtNhom.Items[0] as ExComboBoxDataItem).Value.ToString();
            else
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                {
                    if (listIndex.Contains(i.ToString()))
                        ingroup += (txtNhom.Items[i] as ExComboBoxDataItem).Value.ToString() + ",";
                    else
                        outgroup += (txtNhom.Items[i] as ExComboBoxDataItem).Value.ToString() + ",";
                }
                if (ingroup.Length > 0) ingroup = ingroup.Substring(0, ingroup.Length - 1);
                if (outgroup.Length > 0) outgroup = outgroup.Substring(0, outgroup.Length - 1);
            }

            StartUp.dtInfo.Rows.Clear();
            StartUp.dtInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text);
            Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, where, outgroup, ingroup, ma_vt);
        }

        /// <summary>
        /// The "@Condition": starts with " and 1=1 "; customer, warehouse and unit are prefix
        /// matches (the item goes separately as @ma_vt); the search grid's condition is appended.
        /// </summary>
        public string GetFilter()
        {
            string where = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                where += " and ma_kh LIKE '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                where += " and ma_kho LIKE '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                where += " and ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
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
        /// Keeps item 0 exclusive: checking it clears items 1..n, checking any other clears it.
        /// </summary>
        private void CheckCombobox_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).Tag.ToString() == "0")
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                    (txtNhom.Items[i] as ExComboBoxDataItem).IsChecked = false;
            }
            else if (txtNhom.Items.Count > 0)
                (txtNhom.Items[0] as ExComboBoxDataItem).IsChecked = false;
        }
    }
}

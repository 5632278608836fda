/*
 * Filter form for a report: it collects a date range, lookup codes, a grouping choice and extra
 * grid conditions, checks them, and on OK turns them into a SQL condition passed to
 * StartUp.CallGridVouchers. The Loaded handler sets up the lookup fields and name labels and
 * pre-fills txtDsManx. The LostFocus handlers keep each name label in step with its code field, in
 * the language picked by M_LAN. CheckCombobox_OnValueChanged keeps item 0 of txtNhom exclusive of
 * the other items, which ConfirmGridView_OnOk relies on when it splits the choice into two lists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using LorlaNor;
using System.Data.SqlTypes;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using Infragistics.Windows.Editors;

namespace COVVTH2
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Passed unchanged to StartUp.CallGridVouchers; nothing in this class sets it to false.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            // Set before Loaded runs, because the Loaded handler hands it to GridSearch and
            // GetStringAdvance reads field lengths from it.
            this.BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
           
        }
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Pre-fills the list of codes from the command's "parameter" entry; CheckValid rejects
            // the form if this ends up empty.
            this.txtDsManx.Text = StartUp.CommandInfo["parameter"].ToString();
            this.TxtStartDateTime.Focus();
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.tableList = "v_ct70";
            SysFunc.LoadIcon(this);
            this.txtMaVT.SearchInit();
            this.txtMaKhach.SearchInit();
            this.txtMaKho.SearchInit();
            // With no matched row the label is blanked; otherwise option M_LAN equal to "V" picks
            // the plain name column and any other value picks the "2" column.
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();

        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Builds the grid's SQL and commits any pending grid edit before the form is
                // hidden.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                // Hide keeps this window instance and its field values alive rather than closing
                // it.
                this.Hide();
                // The checked positions come back as a comma-separated string, e.g. "1,3";
                // Contains below compares whole strings, so "1" does not match "11".
                string index = this.txtNhom.GetListIndex();
                string[] arr_index = index.Split(',');
                string arr_value = "";
                string arr_index_ct = "";
                // If item 0 is checked, only its value is sent as the selected list and the
                // unselected list stays empty. Otherwise items 1 and up are split: with values
                // A,B,C,D at positions 0 to 3 and index "1,3", arr_index_ct becomes "B,D" and
                // arr_value becomes "C".
                if (arr_index.Contains("0"))
                {
                    arr_index_ct = ((this.txtNhom.Items[0] as ExComboBoxDataItem).Value).ToString();
                }
                else
                {
                    for (int j = 1; j < this.txtNhom.Items.Count; j++)
                    {
                        if (arr_index.Contains(j.ToString()))
                        {
                            arr_index_ct = arr_index_ct + ((this.txtNhom.Items[j] as ExComboBoxDataItem).Value).ToString() + ",";
                        }
                        else
                        {
                            arr_value = arr_value + ((this.txtNhom.Items[j] as ExComboBoxDataItem).Value).ToString() + ",";
                        }
                    }
                    // Drops the trailing comma left by the loop; an empty list stays empty.
                    if (!string.IsNullOrEmpty(arr_index_ct)) arr_index_ct = arr_index_ct.Substring(0, arr_index_ct.Length - 1);
                    if (!string.IsNullOrEmpty(arr_value)) arr_value = arr_value.Substring(0, arr_value.Length - 1);
                }
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, arr_value, arr_index_ct, GetStringAdvance());
            }
        }
        /// <summary>
        /// Doubles single quotes so the text stays inside a quoted SQL literal, e.g. O'Neil becomes
        /// O''Neil; null gives an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        /// <summary>
        /// Returns a WHERE-style condition that always starts with " nxt = 1" and gets one " and
        /// ..." clause for each filled field, followed by the grid's own filter.
        /// </summary>
        public string GetStringAdvance()
        {
            int so_ctLength = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string stringAdvance = " nxt = 1";
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
            {
                // No wildcard is added, so this is an exact match unless the user types % or _;
                // SqlText changes only quotes, so typed wildcards pass through.
                stringAdvance = stringAdvance + " and ma_kh LIKE '" + SqlText(txtMaKhach.Text.Trim()) + "'";
            }
            if (!string.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
                // The row passes only when dbo.[InList] returns 1 for ma_nx against the whole
                // typed list, with ',' given as the separator.
                stringAdvance = stringAdvance + " and dbo.[InList](ma_nx,'" + SqlText(txtDsManx.Text.Trim()) + "',',') = 1";
            }

            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                stringAdvance = stringAdvance + " and ma_vt LIKE '" + SqlText(txtMaVT.Text.Trim()) + "'";
            }
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
            {
                stringAdvance = stringAdvance + " and ma_kho like '" + SqlText(txtMaKho.Text.Trim()) + "'";
            }
            if (!string.IsNullOrEmpty(txtMavv.Text.Trim()))
            {
                stringAdvance = stringAdvance + " and ma_vv like '" + SqlText(txtMavv.Text.Trim()) + "'";
            }
            // "0" keeps rows whose ma_vv is null or empty, "1" keeps rows where it has a value,
            // and any other value adds no clause.
            switch(txtps.Value.ToString())
            {
                case "0":
                    stringAdvance=stringAdvance+" and ISNULL(ma_vv,'') like ''";
                    break;
                case "1":
                    stringAdvance=stringAdvance+" and ISNULL(ma_vv,'') not like ''";
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(txtTkNo.Text.Trim()))
            {
                // A % is appended, so this is a prefix match: "156" also matches "1561".
                stringAdvance = stringAdvance + " and tk_vt like '" + SqlText(txtTkNo.Text.Trim()) + "%'";
            }
            // Unlike the other fields, this text is not trimmed before the check or the clause.
            if (!string.IsNullOrEmpty(txtma_dvcs.Text))
            {
                stringAdvance = stringAdvance + " and ma_dvcs LIKE '" + SqlText(txtma_dvcs.Text)+"'";
            }
            // Rebuilt here so arrStrFilter reflects the grid at call time; only its first entry is
            // appended.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    stringAdvance = stringAdvance + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return stringAdvance;
        }

        /// <summary>
        /// The grouping check and the code-list check each run and can each show a message. The
        /// date checks run only when the code list is filled, and they stop at the first failure.
        /// </summary>
        private bool CheckValid()
        {
            bool flag = true;
            string index = this.txtNhom.GetListIndex();
            if (string.IsNullOrEmpty(index))
            {
                ExMessageBox.Show(37, StartupBase.SysObj, "Chưa chọn đối tượng nhóm theo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                this.txtNhom.Focus();
                this.txtNhom.IsDropDownOpen = true;
            }
            if (string.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
                ExMessageBox.Show(9, StartupBase.SysObj, "Chưa vào danh sách mã nx (tài khoản có)!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtDsManx.Focus();
            }
            else
            {
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(10, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtStartDateTime.Focus();
                    flag = false;
                }
                else if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtEndDateTime.Focus();
                    flag = false;
                }
                else if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtStartDateTime.Focus();
                    flag = false;
                }
                else if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(25, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtEndDateTime.Focus();
                    flag = false;
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)this.TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.TxtEndDateTime.Focus();
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// Blanks the label whenever no row matched, even if text was typed, unlike the handlers
        /// below, which leave the label as it was in that case.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
            {
                lblTenKhach.Text = StartupBase.M_LAN=="V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            else {
                lblTenKhach.Text = "";
            }
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text clears the label; text with no matched row leaves the previous name
            // showing.
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                {
                   if( StartupBase.M_LAN=="V") this.lblTenVT.Text = this.txtMaVT.RowResult["ten_vt"].ToString(); else  this.lblTenVT.Text = this.txtMaVT.RowResult["ten_vt2"].ToString();
                }
            }
            else
            {
                this.lblTenVT.Text = string.Empty;
            }

        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V") this.lblTenKho.Text = this.txtMaKho.RowResult["ten_kho"].ToString(); else this.lblTenKho.Text = this.txtMaKho.RowResult["ten_kho2"].ToString();
                }
            }
            else
            {
                this.lblTenKho.Text = string.Empty;
            }

        }
        private void txtTkNo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTkNo.Text))
            {
                if (txtTkNo.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V") this.lblTenTK.Text = this.txtTkNo.RowResult["ten_tk"].ToString(); else this.lblTenTK.Text = this.txtTkNo.RowResult["ten_tk2"].ToString();
                }
            }
            else
            {
                this.lblTenTK.Text = string.Empty;
            }

        }
        private void txtMavv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMavv.Text))
            {
                if (txtMavv.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V") this.lblTenVV.Text = this.txtMavv.RowResult["ten_vv"].ToString(); else this.lblTenVV.Text = this.txtMavv.RowResult["ten_vv2"].ToString();
                }
            }
            else
            {
                this.lblTenVV.Text = string.Empty;
            }

        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied field falls back to "1", which GetStringAdvance turns into the non-empty
            // ma_vv condition.
            if (string.IsNullOrEmpty(txtps.Text))
                txtps.Value = "1";
        }

        private void CheckCombobox_OnValueChanged(object sender, RoutedEventArgs e)
        {
                // The handler does not read the checked state, so it runs on both check and
                // uncheck. The checkbox tagged "0" clears items 1 and up, and any other checkbox
                // clears item 0, so item 0 is never checked together with the others.
                if ((sender as CheckBox).Tag.ToString() == "0")
                {
                    for (int i = 1; i < this.txtNhom.Items.Count; i++)
                    {
                        ExComboBoxDataItem item = this.txtNhom.Items[i] as ExComboBoxDataItem;
                        item.IsChecked = false;
                    }
                }
                else
                {
                    ExComboBoxDataItem item = this.txtNhom.Items[0] as ExComboBoxDataItem;
                    item.IsChecked = false;
                }
        }


    }
}

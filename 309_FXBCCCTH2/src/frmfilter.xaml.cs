/*
 * Filter window for a report that collects a year, a period, an opening/closing selector, a unit
 * code, a group selection and grid-search conditions, checks them, then hides itself and hands
 * everything to StartUp.CallReport. Loading connects the grid search to the shared SysObj and
 * table list and fills defaults. Item 0 of the group combo is an "all" entry that excludes the
 * other items; txtNhom_OnValueChanged keeps that rule and the OK handler relies on it.
 * GetStringCondition builds the SQL condition and moves any ma_bpcc filter out of the grid
 * conditions into txtBpTS before the report is called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DalnoLio;
using LorlaNor;
using SmReport4;
using SysLib;
using Infragistics.Windows.Editors;

namespace FXBCCCTH2
{
    public partial class FrmFilter
    {
        #region --- Variable ---

        /// <summary>
        /// Passed to StartUp.CallReport on each OK; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the grid search the system object and table list it uses when
            // GetStringCondition generates its SQL.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            // The period and opening/closing handlers are called directly to fill an empty period
            // with the current month, show its date range and keep the selector's default.
            txtDaukyCuoiky.Text = "2";
            txtKy_LostFocus(null, null);
            txtDaukyCuoiky_LostFocus(null, null);
            txtNam.Focus();
        }

        #endregion
        
        #region --- Ok, Cancel ---

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Checked indexes come back comma-separated; an empty string means nothing is
                // checked, so the dropdown is reopened for the user.
                var checkList = txtNhom.GetListIndex();
                if (string.IsNullOrEmpty(checkList))
                {
                    ExMessageBox.Show(37, StartupBase.SysObj, "Chưa chọn đối tượng nhóm theo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNhom.Focus();
                    txtNhom.IsDropDownOpen = true;
                    return;
                }

                string[] arr = checkList.Split(',');
                string nhom = "", tt = "";
                // Index 0 is the "all" entry, so when it is checked tt holds only that item's
                // value.
                if (arr.Contains("0"))
                {
                    tt = ((ExComboBoxDataItem)txtNhom.Items[0]).Value.ToString();
                }
                else
                {
                    // Otherwise tt gathers the values of checked items 1..n; with items 1 and 3
                    // checked and values A, B, C, tt becomes "A,C" once the trailing comma is
                    // trimmed.
                    for (int i = 1; i < txtNhom.Items.Count; i++)
                    {
                        if (arr.Contains(i.ToString()))
                        {
                            tt = tt + ((ExComboBoxDataItem)txtNhom.Items[i]).Value.ToString() + ",";
                        }
                        else
                        {
                            nhom = nhom + ((ExComboBoxDataItem)txtNhom.Items[i]).Value.ToString() + ",";
                        }
                    }
                    if (!string.IsNullOrEmpty(tt)) tt = tt.Substring(0, tt.Length - 1);
                    if (!string.IsNullOrEmpty(nhom)) nhom = nhom.Substring(0, nhom.Length - 1);
                }

                var chooseType = Convert.ToInt16(cbmau_bc.Value);
                Hide();
                // The condition must be built here, before CallReport's arguments are read,
                // because GetStringCondition writes the department code into txtBpTS that is
                // passed below.
                var condition = GetStringCondition();

                // Year and period are also stored in the report's properties as M_NAM and M_KY.
                Report.Properties["M_NAM"] = txtNam.Value;
                Report.Properties["M_KY"] = txtKy.Value;

                StartUp.CallReport(isFirstLoad,
                    txtNam.Value,
                    txtKy.Value,
                    txtDaukyCuoiky.Value,
                    txtBpTS.Text.Trim(),
                    tt,
                    condition,
                    chooseType);
            }
        }

        public string GetStringCondition()
        {
            // Starting from " 1=1 " lets every later part be appended with " and ".
            string condition = " 1=1 ";

            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                // Quotes are doubled and a prefix match is used, so "A'B" becomes ma_dvcs Like
                // 'A''B%'.
                condition = condition + " and ma_dvcs Like '" + txtMa_dvcs.Text.Replace("'", "''") + "%'";
            }
            // _GenerateSQLString fills arrStrFilter; only element 0 is used here.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                string str = GridSearch.arrStrFilter[0];
                // The split is case-sensitive on " AND", so parts joined with lowercase "and" stay
                // together.
                string[] strArr = str.Split(new string[] { " AND" }, StringSplitOptions.None);
                for (int i = 0; i < strArr.Length; i++)
                {
                    string s = strArr[i];
                    // For a part such as " ma_bpcc like 'BP01%'", the text after the first quote
                    // up to the last two characters gives BP01; the part then becomes 1=1 so the
                    // department reaches the report through txtBpTS instead.
                    if (s.Contains("ma_bpcc "))
                    {
                        //lấy mã bp trong điều kiện
                        var ma_bpcc = s.Substring(s.IndexOf("'") + 1, s.Length - s.IndexOf("'") - 3);
                        //gán vào biến tìm kiếm
                        txtBpTS.Text = ma_bpcc;
                        //loại bỏ điều kiện tìm kiếm mã bộ phận
                        strArr[i] = "1=1";

                    }
                }

                // The remaining parts are joined back with " AND ".
                condition = condition + " and " + string.Join(" AND ", strArr);
            }
            return condition;
        }



        /// <summary>
        /// Checks stop at the first failure, each showing a message, focusing the field and
        /// sometimes resetting it. A year of "0" is rejected; a blank year or one outside 1900–2079
        /// is reset to the current year; a period outside 1–12 is reset to the current month. A
        /// year of 2079 passes the second check but is rejected by the last one.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;

            if (txtNam.Text.Trim() == "0" && isValid)
            {
                ExMessageBox.Show(245, StartupBase.SysObj, "Chưa vào năm báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtNam.Focus();
            }
            else if (string.IsNullOrWhiteSpace(Convert.ToString(txtNam.Value)) || Convert.ToInt16(txtNam.Value) < 1900 || Convert.ToInt16(txtNam.Value) > 2079)
            {
                ExMessageBox.Show(250, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Text = DateTime.Now.Year.ToString();
                isValid = false;
                txtNam.Focus();
            }
            else if (Convert.ToInt16(txtKy.Value) < 1 || Convert.ToInt16(txtKy.Value) > 12)
            {
                ExMessageBox.Show(260, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Text = DateTime.Now.Month.ToString();
                isValid = false;
                txtKy.Focus();
            }
            else if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(265, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                isValid = false;
                return isValid;
            }
            return isValid;
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty period becomes the current month; for 1–12 the label shows the period's
            // start and end dates from NgayTC, using the year text.
            if (string.IsNullOrEmpty(txtKy.Text.Trim().ToString()))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
            if (int.Parse(txtKy.Text.Trim()) > 0 && int.Parse(txtKy.Text.Trim()) < 13)
            {
                var begDate = NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtKy.Text.Trim()));
                var endDate = NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtKy.Text.Trim()));
                lblKyDes.Text = string.Format("{0} -> {1}", begDate.ToShortDateString(), endDate.ToShortDateString());
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            // The year is reset to the current year when it is DBNull, "0", below 1900 or above
            // 2079.
            if (!(txtNam.Value != DBNull.Value && txtNam.Value.ToString() != "0" && Convert.ToInt32(txtNam.Value) >= 1900) || Convert.ToInt32(txtNam.Value) > 2079)
            {
                txtNam.Text = DateTime.Now.Year.ToString();
            }
        }

        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape in the year field closes the window without running the report.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtDaukyCuoiky_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty opening/closing selector goes back to its default of "2".
            if (string.IsNullOrEmpty(txtDaukyCuoiky.Text.Trim())) txtDaukyCuoiky.Text = "2";
        }

        private void txtDaukyCuoiky_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDaukyCuoiky.SelectAll();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtBpTS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The department name is taken from ten_bpts when the language is "V", otherwise from
            // ten_bpts2, and is cleared when no row was found.
            if (txtBpTS.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts"].ToString();
                else
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts2"].ToString();
            }
            else
                txtten_Bpts.Text = "";
        }

        #endregion

        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {
            // A change on the checkbox tagged "0" clears items 1..n, and a change on any other
            // item clears item 0, so "all" and specific groups are never checked together.
            if ((sender as System.Windows.Controls.CheckBox).Tag.ToString() == "0")
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                {
                    ExComboBoxDataItem item = txtNhom.Items[i] as ExComboBoxDataItem;
                    item.IsChecked = false;
                }
            }
            else
            {
                ExComboBoxDataItem item = txtNhom.Items[0] as ExComboBoxDataItem;
                item.IsChecked = false;
            }
        }
    }
}

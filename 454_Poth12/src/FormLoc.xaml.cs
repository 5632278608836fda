/*
 * Filter dialog that collects a date range, code filters and grouping choices, then passes them to
 * StartUp.QueryData. On load it copies StartUp.CommandInfo["parameter"] into txtDsManx, points
 * GridSearch at the shared system object, and fills the name labels for any preset codes in the
 * language picked by M_LAN. Confirming checks the input in a fixed order and builds a SQL where
 * fragment through GetFilter. It then splits the txtNhom items into checked and unchecked value
 * lists, records the dates in StartUp.dtInfo, hides the form and runs the query. The checkbox
 * handler keeps item 0 of txtNhom exclusive of the other items.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using SmReport4;

namespace Poth1_2
{
    public partial class FormLoc : FormFilter
    {
        /// <summary>
        /// Passed unchanged to StartUp.QueryData; this class only sets it to true.
        /// </summary>
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            // BindingSysObj is set here, before Loaded runs, because the Loaded handler hands it
            // to GridSearch and GetFilter reads field lengths from it.
            BindingSysObj = StartupBase.SysObj;
        }
        #region Properties
        public bool MaDVCS
        {
            get => (bool)GetValue(MaDVCSProperty);
            set => SetValue(MaDVCSProperty, value);
        }
        public static readonly DependencyProperty MaDVCSProperty =
            DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));
        #endregion
        /// <summary>
        /// SearchInit runs on each lookup box before its RowResult is read, so labels show names
        /// for codes already present; "V" selects the ten_* columns, any other language the ten_*2
        /// columns, and a null RowResult leaves the label empty.
        /// </summary>
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtDsManx.Text = StartUp.CommandInfo["parameter"].ToString();
            TxtStartDateTime.Focus();
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_ct70";
            SysFunc.LoadIcon(this);
            txtMaVT.SearchInit();
            txtMaKhach.SearchInit();
            txtMaKho.SearchInit();
            // Load ten khach
            this.lblTenKhach.Text = txtMaKhach.RowResult != null
                ? (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                    ? txtMaKhach.RowResult["ten_kh"].ToString()
                    : txtMaKhach.RowResult["ten_kh2"].ToString())
                : "";
            this.lblTenKho.Text = txtMaKho.RowResult != null
                ? (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                    ? txtMaKho.RowResult["ten_kho"].ToString()
                    : txtMaKho.RowResult["ten_kho2"].ToString())
                : "";
            lblTenVT.Text = txtMaVT.RowResult != null
                ? (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V"
                    ? txtMaVT.RowResult["ten_vt"].ToString()
                    : txtMaVT.RowResult["ten_vt2"].ToString())
                : "";
        }

        /// <summary>
        /// Close ends the dialog without querying, whereas confirming only hides it.
        /// </summary>
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Each check below shows its own message id, focuses the bad field and returns, so the
        /// first failing check stops the query.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // If an autocomplete box still has focus, its parent's lost-focus check runs first, so
            // a code that fails that check blocks confirmation before the other checks run.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                var focusControl = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (focusControl.ParentControl != null)
                    if (!focusControl.ParentControl.CheckLostFocus())
                        return;
            }
            if (string.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
                ExMessageBox.Show(9, StartupBase.SysObj, "Chưa vào danh sách mã nx (tài khoản có)!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDsManx.Focus();
                return;
            }
            if (TxtStartDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (TxtEndDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            // IsValueValid alone does not reject an empty editor, so null and DBNull are checked
            // separately before the DateTime casts further down.
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(25, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            // Only a start later than the end is rejected; equal dates pass.
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            // GetListIndex yields the checked item indices as a comma-separated string such as
            // "1,3"; empty means nothing is checked.
            var listIndex = txtNhom.GetListIndex();
            if (string.IsNullOrEmpty(listIndex))
            {
                ExMessageBox.Show(37, StartupBase.SysObj, "Chưa chọn đối tượng nhóm theo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhom.Focus();
                txtNhom.IsDropDownOpen = true;
                return;
            }
            string where = GetFilter();
            var _listIndex = listIndex.Split(',');
            string group = "";
            string masonhomtacdong = "";
            var ma_vt = "";
            if (!string.IsNullOrEmpty(txtMaVT.Text))
                ma_vt = txtMaVT.Text.ToString();

            // Index 0 overrides everything else: masonhomtacdong becomes item 0's value and group
            // stays empty. Otherwise, with item values A,B,C,D and listIndex "1,3", the loop gives
            // masonhomtacdong "B,D" and group "C".
            if (_listIndex.Contains("0"))
                masonhomtacdong = ((txtNhom.Items[0] as ExComboBoxDataItem).Value).ToString();
            else
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                {
                    if (_listIndex.Contains(i.ToString()))
                        masonhomtacdong += ((txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString() + ",";
                    else
                        group += ((txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString() + ",";
                }
                // Each list is built with a trailing comma, which is removed here.
                if (!string.IsNullOrEmpty(masonhomtacdong))
                    masonhomtacdong = masonhomtacdong.Substring(0, (masonhomtacdong.Length - 1));
                if (!string.IsNullOrEmpty(group))
                    group = group.Substring(0, (group.Length - 1));
            }
            // The dates are stored as displayed text before the form is hidden; Hide keeps the
            // window instance, unlike Close.
            StartUp.dtInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text);
            Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, where, group, masonhomtacdong, ma_vt);
        }

        /// <summary>
        /// Starts from " and 1=1 " so each condition can be appended with " and ", and the result
        /// always begins with " and ", ready to append to an existing where clause. Code fields use
        /// LIKE '%text%', so partial codes match, and single quotes are doubled before being
        /// embedded.
        /// </summary>
        public string GetFilter()
        {
            int masolength = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string where = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
                where += " and ma_kh LIKE '%" + txtMaKhach.Text.Replace("'", "''") + "%'";
            // The trimmed nx list is passed to dbo.[InList] with ',' as the separator, and only
            // rows where it returns 1 are kept.
            if (!string.IsNullOrEmpty(txtDsManx.Text.Trim()))
                where += " and dbo.[InList](ma_nx,'" + txtDsManx.Text.Trim().Replace("'", "''") + "',',') = 1";
            if (!string.IsNullOrEmpty(txtMaVT.Text))
                where += " and ma_vt LIKE '%" + txtMaVT.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaKho.Text))
                where += " and ma_kho like '%" + txtMaKho.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtTkNo.Text.Trim()))
                where += " and tk_vt like '%" + txtTkNo.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text))
                where += " and ma_dvcs LIKE '%" + txtma_dvcs.Text.Replace("'", "''") + "%'";
            // _GenerateSQLString is called to refresh arrStrFilter; only its first element is
            // used, and only when it is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    where += " and " + GridSearch.arrStrFilter[0];
            return where;
        }
        /// <summary>
        /// Wraps every value in single quotes. A string has its apostrophes doubled (a'b becomes
        /// 'a''b'), a DateTime becomes year, month and day digits with no separators, and any other
        /// type uses its ToString. A null value with type String throws at Replace.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string sReturn = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    sReturn = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    sReturn = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    sReturn = string.Format("'{0}'", value);
                    break;
            }
            return sReturn;
        }
        #region AutoCompleteControl LostFocus

        /// <summary>
        /// Unlike the material and warehouse handlers, this one clears the label whenever RowResult
        /// is null, even if text remains.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
                lblTenKhach.Text = StartupBase.M_LAN == "V"
                    ? txtMaKhach.RowResult["ten_kh"].ToString()
                    : txtMaKhach.RowResult["ten_kh2"].ToString();
            else
                lblTenKhach.Text = "";
        }
        #endregion
        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Check ESC key and close form
            if (e.Key.Equals(Key.Escape))
                Close();
        }
        /// <summary>
        /// The label is cleared only when the box is empty; text with no RowResult leaves the
        /// previous name in place.
        /// </summary>
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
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
        /// <summary>
        /// Same pattern as txtMaVT, using the ten_kho columns.
        /// </summary>
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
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

        /// <summary>
        /// Same pattern, using the ten_tk columns; lblTenTK is not filled on load.
        /// </summary>
        private void txtTkNo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTkNo.Text))
            {
                if (txtTkNo.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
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

        /// <summary>
        /// The Tag holds the item index. Checking item "0" unchecks every other item, and any other
        /// item unchecks item 0, which keeps index 0 exclusive in the way btnNhan_Click reads it.
        /// </summary>
        private void CheckCombobox_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).Tag.ToString() == "0")
            {
                for (int i =1; i< txtNhom.Items.Count; i++)
                {
                    ExComboBoxDataItem oItem = txtNhom.Items[i] as ExComboBoxDataItem;
                    oItem.IsChecked = false;
                }
            }
            else
            {
                ExComboBoxDataItem _Item = txtNhom.Items[0] as ExComboBoxDataItem;
                _Item.IsChecked = false;
            }
        }
    }
}

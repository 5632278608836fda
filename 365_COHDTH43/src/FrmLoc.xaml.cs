// Written for 365_COHDTH43 from the first-commit filter window of its sibling 057_COHDTH42 (frmLoc.xaml.cs), with the
// "nhóm theo" groups (InGroup/OutGroup) and the string ps_ck this StartUp.CallGridReport takes.
#region Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor;
using SmReport;
using Microsoft.Win32;
using System.Security.Policy;
using System.Security.Permissions;
using System.Linq;
using JalroTra;

#endregion

namespace COHDTH43
{
    public partial class FrmLoc
    {
        #region Constructor

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        #endregion
        
        private void frmLoc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            
           
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            txtMaKho.SearchInit();
            // The handler ignores its arguments, so calling it with nulls fills the warehouse name
            // from any row SearchInit left selected.
            txtMaKho_PreviewLostFocus(null, null);
            txtHDTuNgay.Focus();
        }

        #region Validation
        /// <summary>
        /// Checks the contract range first, then the document range; empty fields pass. A lone date
        /// is rejected only above year 2078; with both filled, the from date must not exceed the to
        /// date and must fall within 1900–2078.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()) && ((DateTime)txtHDDenNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(785, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDDenNgay.Focus(); ;
                    return false;
                }
            }
            if (string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()) && ((DateTime)txtHDTuNgay.Value).Year > 2078)
            {
                ExMessageBox.Show(800, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtHDTuNgay.Focus();
                return false;
            }
            if (!string.IsNullOrEmpty(txtHDDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtHDTuNgay.Text.Trim()))
            {
                // The order check runs before the year check, so a reversed range reports the
                // order message first.
                if ((DateTime)txtHDTuNgay.Value > (DateTime)txtHDDenNgay.Value)
                {
                    ExMessageBox.Show(810, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDTuNgay.Focus();
                    txtHDTuNgay.SelectAll();
                    return false;
                }
                else if (((DateTime)txtHDTuNgay.Value).Year < 1900 || ((DateTime)txtHDTuNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(815, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtHDTuNgay.Focus();
                    return false;
                }
              
            }
            if (string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()) && ((DateTime)txtCTDenNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(820, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCTDenNgay.Focus();
                    return false;
                }
            }
            if (string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()) && ((DateTime)txtCTTuNgay.Value).Year > 2078)
            {
                ExMessageBox.Show(835, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }
            if (!string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
            {
                if ((DateTime)txtCTTuNgay.Value > (DateTime)txtCTDenNgay.Value)
                {
                    ExMessageBox.Show(845, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCTTuNgay.Focus();
                    txtCTTuNgay.SelectAll();
                    return false;
                }
                else if (((DateTime)txtCTTuNgay.Value).Year < 1900 || ((DateTime)txtCTTuNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(850, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCTTuNgay.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each filled box adds a prefix match with single quotes doubled; the " 1=1 " base lets
        /// every clause begin with "and". Customer O'Ha gives " 1=1  and ma_kh like 'O''Ha%'".
        /// </summary>
        public string getCondition()
        {
            string filterStr = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                filterStr += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtSoHopDong.Text.Trim()))
                filterStr += " and ma_hd like '" + txtSoHopDong.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim()))
                filterStr += " and ma_dvcs like '" + txtMDVCS.Text.Trim().Replace("'", "''") + "%'";  
            return filterStr;
        }

        public string getFilter()
        {
            string filterStr = " 1=1 ";
            // This must run before arrStrFilter is read; only element 0 is used.
            GridSearch._GenerateSQLString();

            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filterStr += " and " + GridSearch.arrStrFilter[0];
                }
                // The warehouse clause is appended only inside the arrStrFilter null check.
                if (!string.IsNullOrEmpty(txtMaKho.Text))
                {
                    filterStr += " and ma_kho Like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
                }
            }
           
            return filterStr;
        }

        /// <summary>
        /// Dispatches on the type's full name. Strings have quotes doubled, dates become 'yyyyMMdd'
        /// with no separators, and any other type uses its ToString inside quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string str = "";
            switch (ValueType.ToString())
            {
                case "System.String": str = string.Format("'{0}'", (value as string).Replace("'", "''")); break;
                case "System.DateTime": str = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd")); break;
                default: str = string.Format("'{0}'", value); break;
            }
            return str;
        }
        #endregion
        #region Event

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    string cond = getFilter();
                    string condition = getCondition();
                    // Both filter strings are built before the form is hidden; it is hidden rather
                    // than closed, so its field values remain.
                    Hide();
                    // Ngay hop dong
                    if (!string.IsNullOrEmpty(txtHDTuNgay.Text))
                        StartUp.hdTuNgay_ = string.Format("{0:dd-MM-yyyy}", txtHDTuNgay.Value);
                    if (!string.IsNullOrEmpty(txtHDDenNgay.Text))
                        StartUp.hdDenNgay_ = string.Format("{0:dd-MM-yyyy}", (System.DateTime)txtHDDenNgay.Value);

                    if (!string.IsNullOrEmpty(txtCTTuNgay.Text))
                        StartUp.ctTuNgay_ = string.Format("{0:dd-MM-yyyy}", (System.DateTime)txtCTTuNgay.Value);
                    if (!string.IsNullOrEmpty(txtCTDenNgay.Text))
                        StartUp.ctDenNgay_ = string.Format("{0:dd-MM-yyyy}", (System.DateTime)txtCTDenNgay.Value);


                    // Empty dates go through as "" rather than null. The template value text
                    // "True" or "False" becomes a bool, and non-numeric txtps_ck text throws
                    // before the call.
                    StartUp.CallGridReport(isFirstLoad,
                                        string.IsNullOrEmpty(txtHDTuNgay.Text) ? "" : txtHDTuNgay.Value,
                                        string.IsNullOrEmpty(txtHDDenNgay.Text) ? "" : txtHDDenNgay.Value,
                                        string.IsNullOrEmpty(txtCTTuNgay.Text) ? "" : txtCTTuNgay.Value,
                                        string.IsNullOrEmpty(txtCTDenNgay.Text) ? "" : txtCTDenNgay.Value,
                                        condition,cond, Convert.ToBoolean(cbMau_bc.Value.ToString()),txtps_ck.Text.Trim(), InGroup, OutGroup);

                }
             }
            catch (Exception ex)
            {
                // Any exception is logged here and not rethrown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        private void gridMain_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The values of the ticked "nhóm theo" items, comma separated. Item 0 stands alone: when
        /// it is ticked only its value is returned.
        /// </summary>
        public string InGroup
        {
            get
            {
                string[] indexes = txtNhom.GetListIndex().Split(',');
                if (indexes.Contains("0") && txtNhom.Items.Count > 0)
                    return ((txtNhom.Items[0] as ExComboBoxDataItem).Value).ToString();
                string result = "";
                for (int i = 1; i < txtNhom.Items.Count; i++)
                    if (indexes.Contains(i.ToString()))
                        result += (result == "" ? "" : ",") + ((txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString();
                return result;
            }
        }

        /// <summary>
        /// The values of the unticked items 1..n, comma separated; empty when item 0 is ticked.
        /// </summary>
        public string OutGroup
        {
            get
            {
                string[] indexes = txtNhom.GetListIndex().Split(',');
                if (indexes.Contains("0")) return "";
                string result = "";
                for (int i = 1; i < txtNhom.Items.Count; i++)
                    if (!indexes.Contains(i.ToString()))
                        result += (result == "" ? "" : ",") + ((txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString();
                return result;
            }
        }

        /// <summary>
        /// Keeps item 0 exclusive: ticking it clears items 1..n, ticking any other clears item 0.
        /// </summary>
        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).Tag.ToString() == "0")
            {
                for (int i = 1; i < txtNhom.Items.Count; i++)
                    (txtNhom.Items[i] as ExComboBoxDataItem).IsChecked = false;
            }
            else if (txtNhom.Items.Count > 0)
                (txtNhom.Items[0] as ExComboBoxDataItem).IsChecked = false;
        }

        /// <summary>False once CTRL_L in the browse has shown the window again; OK then refreshes the open browse.</summary>
        public bool isFirstLoad = true;

        public string dau_cuoi = "0";
        /// <summary>
        /// Keeps the box to a single 0 or 1. Non-numeric input removes the characters from the
        /// first change only. Any other number, such as "15" after typing 5 beside 1, falls back to
        /// the last accepted value in dau_cuoi, which starts at "0".
        /// </summary>
        private void txtTinhChiPhi_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            int checkDiscount = -1;
            textBox.SelectAll();
            if (!int.TryParse(textBox.Text, out checkDiscount))
            {
                var record = e.Changes.ElementAt(0);
                int addedLength = record.AddedLength;
                int offset = record.Offset;
                textBox.Text = textBox.Text.Remove(offset, addedLength);
            }
            else
            {
                if (checkDiscount == 0 || checkDiscount == 1)
                    textBox.Text = checkDiscount.ToString();
                else
                    textBox.Text = dau_cuoi;

                dau_cuoi = textBox.Text;
            }

        }

        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A null RowResult clears the label; M_LAN "V" selects ten_kh, otherwise ten_kh2.
            if (txtMaKhach.RowResult == null) lblTenKhach.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V")
                    lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString().Trim();
                else lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
            }
        }

        private void txtSoHopDong_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtSoHopDong.RowResult == null) tblTen_Hd.Text = "";
            else tblTen_Hd.Text = txtSoHopDong.RowResult["dien_giai"].ToString().Trim();
        }

        private void txtMaKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaKho.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString();
                else
                    lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else lblTenKho.Text = string.Empty;
        }

        private void txtps_ck_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // A blank box is reset to "1", matching the XAML default, so the Int32 conversion on
            // OK gets a number.
            if (string.IsNullOrEmpty(txtps_ck.Text.Trim()))
            {
                txtps_ck.Text = "1";
            }
        }
    }
}

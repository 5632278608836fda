/*
 * Collects an account, customer, unit and other codes, an end date and a report-type choice, turns
 * them into SQL WHERE fragments and passes them to StartUp.CallGridCOVVSD1CK. On load, the lookup
 * boxes are initialized and the names found for them are shown in the language chosen by M_LAN.
 * The LostFocus handlers refresh those names after each edit. On OK, validation must pass and any
 * focused auto-complete box must accept its value before the account names are captured, the
 * filters are built and the form is hidden rather than closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SmErrorLib;
using LorlaNor;
using JalroTra;

namespace Covvsd1ck
{
    /// <summary>
    /// Interaction logic for FrmCOVVSD1CK.xaml
    /// </summary>
    public partial class FrmCOVVSD1CK
    {
        /// <summary>
        /// Filled from the account lookup row on OK; they keep their earlier values when no row was
        /// found.
        /// </summary>
        public string ten_tk = String.Empty;
        public string ten_tk2 = String.Empty;
        /// <summary>
        /// Passed unchanged to CallGridCOVVSD1CK; nothing in this form changes it.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmCOVVSD1CK()
        {
            InitializeComponent();
            // Binds the form to the shared StartupBase.SysObj, so bindings resolve against the
            // program-wide system object.
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        #region Method

        void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // SearchInit runs before the labels are filled because the labels read RowResult, and
            // a null row yields an empty label.
            txtMaKhach.SearchInit();
            txtTaiKhoan.SearchInit();
            tblTen_kh.Text = txtMaKhach.RowResult==null?"":StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            tblTen_tk.Text = txtTaiKhoan.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtTaiKhoan.RowResult["ten_tk"].ToString() : txtTaiKhoan.RowResult["ten_tk2"].ToString();
            txtTaiKhoan.IsFocus = true;

            // GridSearch needs SysObj and tableList set here before getFilter calls
            // _GenerateSQLString.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing its numbered message and
        /// moving focus to the box at fault. The order is an empty account, then an end date whose
        /// Value prints as empty, then a date the control reports as invalid.
        /// </summary>
        public bool validateInput()
        {
            if (String.IsNullOrEmpty(txtTaiKhoan.Text.Trim().ToString()))
            {
                ExMessageBox.Show(4075, StartupBase.SysObj, "Chưa vào tài khoản!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTaiKhoan.IsFocus = true;
                return false;
            }
            else if (String.IsNullOrEmpty(txtDenNgay.Value.ToString()))
            {
                ExMessageBox.Show(4080, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            else if (!txtDenNgay.IsValueValid)
            {
                ExMessageBox.Show(4085, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            return true;
        }


        /// <summary>
        /// Starting from " 1=1 " lets any clause be appended with " and ". Only the first entry of
        /// arrStrFilter is used, and a null array or an empty first entry leaves just " 1=1 ".
        /// </summary>
        public string getFilter()
        {
            string strCondition = " 1=1 ";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strCondition += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return strCondition;
        }


        /// <summary>
        /// Each non-empty box adds a prefix match with single quotes doubled. For example, account
        /// 131 and customer O'K give " 1=1  and tk like '131%' and ma_kh like 'O''K%'". Emptiness
        /// is tested before trimming, so a box holding only spaces still adds a pattern of just
        /// '%'.
        /// </summary>
        public string getCondition()
        {
            string strCondition = " 1=1 ";
            if (!String.IsNullOrEmpty(txtTaiKhoan.Text.ToString()))
            {
                strCondition += " and tk like '"+txtTaiKhoan.Text.ToString().Trim().Replace("'", "''")+"%'";
            }
            if (!String.IsNullOrEmpty(txtMaKhach.Text.ToString()))
            {
                strCondition += " and ma_kh like '" + txtMaKhach.Text.ToString().Trim().Replace("'", "''") + "%'";
            }
            if (!String.IsNullOrEmpty(txtMaVV.Text.ToString()))
            {
                strCondition += " and ma_vv like '" + txtMaVV.Text.ToString().Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text)) strCondition += " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            return strCondition;
        }

        /// <summary>
        /// Strings are quoted with their single quotes doubled, a DateTime becomes its yyyyMMdd
        /// digits in quotes, and any other value uses its default ToString inside quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string returnStr = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    returnStr = string.Format("'{0}'", ((string)value).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    returnStr = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    returnStr = string.Format("'{0}'", value);
                    break;
            }

            return returnStr;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    // When focus is in an auto-complete box, its parent control must pass
                    // CheckLostFocus. Otherwise OK returns with the form still open, so a
                    // half-typed lookup code is not submitted.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        var tbFocus = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if ((tbFocus != null) && (tbFocus.ParentControl != null))
                        {
                            if (!tbFocus.ParentControl.CheckLostFocus())
                            {
                                return;
                            }
                        }
                    }

                    if (txtTaiKhoan.RowResult != null)
                    {
                        ten_tk = txtTaiKhoan.RowResult["ten_tk"].ToString();
                        ten_tk2 = txtTaiKhoan.RowResult["ten_tk2"].ToString();
                    }
                    // Both filters are built before Hide, while the controls still hold the user's
                    // input.
                    string strFilter = getFilter();
                    string strCondition = getCondition();
                    this.Hide();
                    // The third argument is always 1. Any exception here, including from
                    // Boolean.Parse on cbMau_bc.Value, goes to ErrorLog.CatchMessage.
                    StartUp.CallGridCOVVSD1CK(isFirstLoad, txtLoai.Text.Trim(), 1, txtDenNgay.Value, strFilter, strCondition, Boolean.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        /// <summary>
        /// A null lookup row clears the label; otherwise an M_LAN of "V" shows ten_tk and any other
        /// value shows ten_tk2.
        /// </summary>
        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTaiKhoan.RowResult == null)
            {
                tblTen_tk.Text = "";
            }
            else
                if (StartupBase.M_LAN == "V") tblTen_tk.Text = txtTaiKhoan.RowResult["ten_tk"].ToString();
                else tblTen_tk.Text = txtTaiKhoan.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// Same pattern as the account handler, using ten_kh or ten_kh2 for the customer label.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult == null)
            {
                tblTen_kh.Text = "";
            }
            else
                if (StartupBase.M_LAN == "V") tblTen_kh.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                else tblTen_kh.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
        }

        /// <summary>
        /// Same pattern again, filling tblTen_vv from ten_vv or ten_vv2.
        /// </summary>
        private void txtMaVV_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaVV.RowResult == null)
            {
                tblTen_vv.Text = "";
            }
            else
                if (StartupBase.M_LAN == "V") tblTen_vv.Text = txtMaVV.RowResult["ten_vv"].ToString();
                else tblTen_vv.Text = txtMaVV.RowResult["ten_vv2"].ToString();
        }




    }
}

/*
 * A report filter dialog. On load it fills the unit field from SysObj, hands GridSearch the system
 * object and table list, and looks up names for any prefilled account or customer code. On OK,
 * CheckValid checks the dates and the account. If they pass, the chosen template, formatted date
 * strings and a SQL condition from GetStringCondition go to StartUp.CallReport. The static ten_tk
 * and ten_tk2 keep both name columns of the last account that was resolved.
 */
using System;
using SmReport4;
using LorlaNor;
using DalnoLio;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace COHDCD2 {
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter {
        public static string ten_tk;
        public static string ten_tk2;
        /// <summary>
        /// Passed as the first argument of StartUp.CallReport; this class never changes it from
        /// true.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmFilter() {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            this.Loaded += FrmFilter_Loaded;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e) {
            this.txtma_dvcs.Text = StartupBase.SysObj.M_ma_dvcs;
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            this.txttk.Focus();
            this.txttk.IsFocus = true;
            // Only a prefilled code is looked up, and RowResult is read after SearchInit. M_LAN
            // "V" shows ten_tk and any other value shows ten_tk2, while both statics get both
            // columns. With no match, the statics and the label are cleared.
            if (!string.IsNullOrEmpty(this.txttk.Text.Trim())) {
                this.txttk.SearchInit();
                if (this.txttk.RowResult != null) {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V")) {
                        this.tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
                    } else {
                        this.tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
                    }
                    ten_tk = txttk.RowResult["ten_tk"].ToString();
                    ten_tk2 = txttk.RowResult["ten_tk2"].ToString();
                }
                else 
                    ten_tk = ten_tk2 = tblten_tk.Text = "";
            }

            // Unlike the account, a customer with no match leaves tblTen_kh unchanged here.
            if (!string.IsNullOrEmpty(this.txtKh.Text.Trim())) {
                this.txtKh.SearchInit();
                if (this.txtKh.RowResult != null)
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        tblTen_kh.Text = txtKh.RowResult["ten_kh"].ToString();
                    else
                        tblTen_kh.Text = txtKh.RowResult["ten_kh2"].ToString();
            }
        }



        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {

            if (CheckValid()) {
                // Convert.ToInt16 gives 0 for a null combo value and throws on non-numeric text.
                StartUp.mau_bc = Convert.ToInt16(cbmau_bc.Value);

                // Hide keeps the window and its field values.
                Hide();
                string condition = GetStringCondition();

                // The format gives a two-digit day and month and the year, joined by dashes. A
                // static whose field is empty keeps its earlier value.
                if (!string.IsNullOrEmpty(txtngay_dh1.Text))
                    StartUp.hdTuNgay_ = string.Format("{0:dd-MM-yyyy}", txtngay_dh1.Value);

                if (!string.IsNullOrEmpty(txtngay_dh2.Text))
                    StartUp.hdDenNgay_ = string.Format("{0:dd-MM-yyyy}", (DateTime)txtngay_dh2.Value);

                if (!string.IsNullOrEmpty(txtngay_ct1.Text))
                    StartUp.ctTuNgay_ = string.Format("{0:dd-MM-yyyy}", (DateTime)txtngay_ct1.Value);

                if (!string.IsNullOrEmpty(txtngay_ct2.Text))
                    StartUp.ctDenNgay_ = string.Format("{0:dd-MM-yyyy}", (DateTime)txtngay_ct2.Value);

                // Empty date fields are passed as "" rather than a date.
                StartUp.CallReport(isFirstLoad, string.IsNullOrEmpty(txtngay_dh1.Text) ? "" : txtngay_dh1.Value, string.IsNullOrEmpty(txtngay_dh2.Text) ? "" : txtngay_dh2.Value,
                    string.IsNullOrEmpty(txtngay_ct1.Text) ? "" : txtngay_ct1.Value, string.IsNullOrEmpty(txtngay_ct2.Text) ? "" : txtngay_ct2.Value,
                    txttk.Text,
                    txtMa_qs.Text, tblten_tk.Text, condition, StartUp.mau_bc);
            }
        }

        /// <summary>
        /// Starting from "1=1" lets every filter be appended as " and …". Single quotes in typed
        /// text are doubled.
        /// </summary>
        public string GetStringCondition() {

            // The width used to pad contract codes on both sides of the comparison.
            int contract_length = StartupBase.SysObj.GetDatabaseFieldLength("Ma_hd");

            string conditions = "1=1";

            if (!string.IsNullOrEmpty(this.txtma_dvcs.Text.Trim().ToString()))
                conditions += " and ma_dvcs like '" + this.txtma_dvcs.Text.ToString().Replace("'", "''") + "%'";

            // Padding both sides makes shorter codes sort first. With width 8, "99" becomes six
            // spaces plus 99 and "100" five spaces plus 100. A space sorts before '1', so 99 <
            // 100. Input longer than the width is left unpadded.
            if (!string.IsNullOrEmpty(txtSo_dh1.Text))
                conditions += " and dbo.PadL(RTRIM(ma_hd), " + contract_length + ", ' ') >= '" + txtSo_dh1.Text.Trim().Replace("'", "''").PadLeft(contract_length, ' ') + "'";

            if (!string.IsNullOrEmpty(txtSo_dh2.Text))
                conditions += " and dbo.PadL(RTRIM(ma_hd), " + contract_length + ", ' ') <= '" + txtSo_dh2.Text.Trim().Replace("'", "''").PadLeft(contract_length, ' ') + "'";

            if (!string.IsNullOrEmpty(txtKh.Text.Trim()))
                conditions += " and ma_kh like '" + txtKh.Text.Replace("'", "''") + "%'";

            // The grid filter must be generated before arrStrFilter[0] is read; an empty entry
            // adds nothing.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) {
                conditions += " and " + GridSearch.arrStrFilter[0];
            }

            return conditions;
        }

        /// <summary>
        /// The document-date pair (ct) is required, and the first three checks are exclusive, so at
        /// most one of their messages appears. The order-date (dh) checks run even after an earlier
        /// failure, so several messages can appear. The account is checked only if everything
        /// before passed.
        /// </summary>
        bool CheckValid() {
            bool temp = true;
            if (!txtngay_ct1.IsValueValid) {
                ExMessageBox.Show(25, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                temp = false;
            }

            else if (!txtngay_ct2.IsValueValid) {
                ExMessageBox.Show(30, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                temp = false;
            }

            else if ((txtngay_ct1.dValue == new DateTime() || txtngay_ct2.dValue == new DateTime()) && temp == true) {
                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                temp = false;
            }





            // The ordering is checked only when both dates are set and nothing has failed yet.
            if (txtngay_ct1.dValue != new DateTime() && txtngay_ct2.dValue != new DateTime() && temp == true) {

                if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value) {
                    ExMessageBox.Show(45, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                              MessageBoxButton.OK,
                              MessageBoxImage.Asterisk);

                    temp = false;
                    txtngay_ct1.Focus();
                }
            }


            // Order dates are optional; only text that was typed in is validated.
            if (!string.IsNullOrEmpty(txtngay_dh1.Text.Trim()) && !txtngay_dh1.IsValueValid) {
                ExMessageBox.Show(250, StartupBase.SysObj, "Ngày lọc đh không hợp lệ!", "",
                              MessageBoxButton.OK,
                              MessageBoxImage.Asterisk);
                txtngay_dh1.Focus();
                temp = false;
            }

            if (!string.IsNullOrEmpty(txtngay_dh2.Text.Trim()) && !txtngay_dh2.IsValueValid) {
                ExMessageBox.Show(300, StartupBase.SysObj, "Ngày lọc đh không hợp lệ!", "",
                              MessageBoxButton.OK,
                              MessageBoxImage.Asterisk);
                txtngay_dh2.Focus();
                temp = false;
            }

            if (txtngay_dh1.dValue != new DateTime() && txtngay_dh2.dValue != new DateTime() && temp == true) {

                if ((DateTime)txtngay_dh1.Value > (DateTime)txtngay_dh2.Value) {
                    ExMessageBox.Show(450, StartupBase.SysObj, "Ngày lọc đh không hợp lệ!", "",
                              MessageBoxButton.OK,
                              MessageBoxImage.Asterisk);

                    temp = false;
                    txtngay_dh1.Focus();
                }
            }

            // Shows the message and returns focus to the account field.
            if (!txttk.CheckLostFocus() && temp) {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào tài khoản!", "",
                   MessageBoxButton.OK,
                   MessageBoxImage.Asterisk);
                temp = false;
                txttk.IsFocus = true;
            }

            return temp;
        }

        /// <summary>
        /// Here M_LAN is compared with "V" exactly, without trimming or upper-casing.
        /// </summary>
        private void txtKh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if (this.txtKh.RowResult != null) {
                if (StartupBase.M_LAN == "V")
                    tblTen_kh.Text = txtKh.RowResult["ten_kh"].ToString();
                else
                    tblTen_kh.Text = txtKh.RowResult["ten_kh2"].ToString();
            } else
                tblTen_kh.Text = "";
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // With no match only the label is cleared; ten_tk and ten_tk2 keep their earlier
            // values, unlike on load.
            if (this.txttk.RowResult == null)
                tblten_tk.Text = "";
            else {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V")) {
                    this.tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
                }
                else {
                    this.tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
                }
                ten_tk = txttk.RowResult["ten_tk"].ToString();
                ten_tk2 = txttk.RowResult["ten_tk2"].ToString();
            }

        }
    }
}

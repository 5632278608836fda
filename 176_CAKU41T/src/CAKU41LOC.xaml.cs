/*
 * Collects and checks the filter inputs for the report: an agreement code prefix, a unit code
 * prefix, an account, a from/to date range and an opening date. ShowDialog returns true only after
 * OK passes CheckValid. GetCondition builds an SQL fragment from the two prefix boxes, and
 * AdvanceFilter returns the grid's generated filter text. On load the grid is pointed at its
 * filter id and view, and the name labels are filled in the language set by M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Diagnostics;

using JalroTra;
using Infragistics.Windows.Editors;

namespace CAKU41T
{
    /// <summary>
    /// Interaction logic for CAKU41LOC.xaml
    /// </summary>
    public partial class Arso1t2Loc : SmReport.FormFilter
    {
        /// <summary>
        /// Outcome returned by ShowDialog; it stays false unless OK is pressed and every check
        /// passes.
        /// </summary>
        bool bResult = false;
        public Arso1t2Loc()
        {
            InitializeComponent();
        }
        public string AdvanceFilter
        {
            get
            {
                // Regenerating first makes the returned text reflect the grid's current entries;
                // only element 0 of arrStrFilter is exposed.
                GridSearch._GenerateSQLString();

                return GridSearch.arrStrFilter[0];
            }
        }
        public string GetCondition()
        {
            // Each clause begins with " AND " so the result can be appended after an existing
            // condition.
            string sReturn = "";
            if (!string.IsNullOrEmpty(txtMaKu.Text))
            {
                // Quotes are doubled and '_' is bracketed so it matches literally; the trailing %
                // makes a prefix match, e.g. code A_1 gives ma_ku LIKE 'A[_]1%'.
                sReturn += " AND ma_ku LIKE '" + txtMaKu.Text.Trim().Replace("'", "''").Replace("_", "[_]") + "%'";
            }
            // This clause is added even when the box is blank; a blank unit gives LIKE '%', which
            // matches any non-null ma_dvcs.
            sReturn += " AND ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''").Replace("_", "[_]") + "%'";
            return sReturn;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                bResult = true;
                // Hide ends the modal ShowDialog with bResult already set, and the controls stay
                // readable afterwards.
                this.Hide();
            }
        }
        private bool CheckValid()
        {
            // Checks run in a fixed order, and every check after the account starts with (bOk ==
            // false) ||, so once one fails the rest pass silently and only the first error is
            // shown and focused.
            bool bOk = true;
            // This local bResult shadows the field and only carries each check's result.
            bool bResult = !string.IsNullOrEmpty(txtTk.Text.Trim().ToString()) && txtTk.CheckLostFocus();
            if (!bResult)
            {
                ExMessageBox.Show(2100, StartupBase.SysObj, "Chưa vào tài khoản!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                bOk = false;
            }
            DateTime dMinDate;
            dMinDate = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));

            bResult = (bOk==false) || (txtNgay_ct1.Value != null && !(txtNgay_ct1.Value == null || txtNgay_ct1.Value.ToString() == ""));
            if (!bResult)
            {
                ExMessageBox.Show(2105, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtNgay_ct1.Focus();
            }
            bResult = (bOk == false) || txtNgay_ct1.IsValueValid;
            if (!bResult)
            {
                ExMessageBox.Show(2110, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }

            bResult = (bOk == false) || (txtNgay_ct2.Value != null && !(txtNgay_ct2.Value == null || txtNgay_ct2.Value.ToString() == ""));
            if (!bResult)
            {
                ExMessageBox.Show(2120, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtNgay_ct2.Focus();
            }
            bResult = (bOk == false) || txtNgay_ct2.IsValueValid;
            if (!bResult)
            {
                ExMessageBox.Show(2125, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtNgay_ct2.SelectAll();
                txtNgay_ct2.Focus();
            }

            // Equal dates pass; only a from-date later than the to-date fails.
            bResult = (bOk == false) || !(Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value));
            if (!bResult)
            {
                ExMessageBox.Show(2135, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }
            bResult = (bOk == false) || txtNgay_ms.IsValueValid;
            if (!bResult)
            {
                ExMessageBox.Show(6135, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtNgay_ms.Focus();
                txtNgay_ms.SelectAll();
            }
            return bOk;
        }
        /// <summary>
        /// Returns the OK outcome held in bResult instead of the base dialog's result.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmCaKu41Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "CAKU41T";
            GridSearch.tableList = "v_Arso1t2";
            txtMaKu.SearchInit();
            txtTk.SearchInit();

            // bResult is true when M_LAN is not V in any case; that branch shows the
            // ten_ku2/ten_tk2 columns, while V shows ten_ku/ten_tk.
            bool bResult = !StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V");
            if (bResult==false)
            {
                bResult = (txtMaKu.RowResult != null);
                if (bResult) lblTenKu.Text = txtMaKu.RowResult["ten_ku"].ToString();

                bResult = (txtTk.RowResult != null);
                if (bResult) txtTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
            }
            else
            {
                bResult = (txtMaKu.RowResult != null);
                if (bResult) lblTenKu.Text = txtMaKu.RowResult["ten_ku2"].ToString();

                bResult = (txtTk.RowResult != null);
                if (bResult) txtTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString();
            }

            // The opening date starts equal to the from-date.
            txtNgay_ms.dValue = txtNgay_ct1.dValue;

            txtNgay_ct1.Focus();
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // XamComboEditor controls are always treated as passing Enter on; other controls
            // follow the base rule.
            return (sender is XamComboEditor) ? true : base.IsEnterToPassObject(sender);
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox oAsk = sender as AutoCompleteTextBox;
            if (oAsk.RowResult == null)
            {
                txtTen_tk.Text = "";
            }
            else
            {
                try
                {
                    // Unlike the Loaded handler, this compares StartupBase.M_LAN with V
                    // case-sensitively; a failed column lookup is only written to debug output and
                    // leaves the name unchanged.
                    txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ? oAsk.RowResult["ten_tk"].ToString() : oAsk.RowResult["ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // The name label is cleared when the typed code matched no row.
            if (txtMaKu.RowResult != null)
                lblTenKu.Text = StartupBase.M_LAN.Equals("V") ? txtMaKu.RowResult["ten_ku"].ToString() : txtMaKu.RowResult["ten_ku2"].ToString();
            else
                lblTenKu.Text = "";
        }
    }
}

/*
 * A filter dialog that collects a document date range, a debit/credit selector, account, fee, unit
 * and department codes, and grid search conditions, then passes them to StartUp.CallReport. When
 * OK is pressed, CheckValid runs first. Only if it passes does the handler commit the grid's
 * pending edit, call _GenerateSQLString, hide the form and call the report. GetStringAdvance turns
 * the fields into a SQL condition, and it reads GridSearch.arrStrFilter[0] only after
 * _GenerateSQLString has run.
 */
namespace Cophibk1
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Infragistics.Windows.DataPresenter;
    
    using SmErrorLib;
    using LorlaNor;
    using JalroTra;
    using SmReport;

    public partial class FrmFilter
    {
        /// <summary>
        /// Starts true and is never changed in this class; it is only passed on to
        /// StartUp.CallReport.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.tableList = StartUp.TableList;
            // The default selector "1" limits rows to those with a nonzero ps_no.
            txtGhi_no_co.Text = "1";
            txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Commits any cell still being edited, so the last typed value is included when
                // the SQL string is generated.
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                GridSearch._GenerateSQLString();
                this.Hide();
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, GetStringAdvance(), txtGhi_no_co.Text, cbMau_bc.SelectedIndex);
            }
        }

        public string GetStringAdvance()
        {
            // Starting from "1=1" lets every later condition be appended with " AND ", even when
            // it is the first one.
            string _advance = "1=1";

            // "1" requires ps_no <> 0 and "2" requires ps_co <> 0; any other text adds nothing.
            // For example, "2" with account "111,112" gives "1=1 AND (ps_co <> 0) AND
            // dbo.InList(tk,'111,112',',') = 1" before the fee clause.
            if (txtGhi_no_co.Text.Trim().Equals("1"))
                _advance += " AND (ps_no <> 0)";
            else if (txtGhi_no_co.Text.Trim().Equals("2"))
                _advance += " AND (ps_co <> 0)";

            if (!string.IsNullOrEmpty(txtTk.Text.Trim()))
                _advance += " AND dbo.InList(tk,'" + txtTk.Text.Trim().Replace("'", "''") + "',',') = 1";

            // When checked, rows with a matching fee code or an empty one pass, and with no code
            // typed no fee condition is added. When unchecked, only matching codes pass, or, with
            // no code typed, only rows whose fee code is non-empty.
            if (chkFeeCode.IsChecked.GetValueOrDefault() && chkFeeCode.IsChecked != null)
            {
                if (!string.IsNullOrEmpty(txtMa_phi.Text.Trim()))
                    _advance += " AND (ma_phi like '" + txtMa_phi.Text.Replace("'", "''") + "' OR ISNULL(ma_phi,'') LIKE '')";
            }
            else
            {
                if (!string.IsNullOrEmpty(txtMa_phi.Text.Trim()))
                    _advance += " AND (ma_phi like '" + txtMa_phi.Text.Replace("'", "''") + "')";
                else
                    _advance += " AND (ISNULL(ma_phi,'') NOT LIKE '')";
            }

            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                _advance += " AND ma_dvcs = '" + txtMaDVCS.Text.Replace("'", "''") + "'";

            if (!string.IsNullOrEmpty(txtMa_bpht.Text.Trim()))
                _advance += " AND ma_bpht like '" + txtMa_bpht.Text.Replace("'", "''") + "'";

            // The grid's condition is appended exactly as it is.
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                _advance += " AND " + GridSearch.arrStrFilter[0];

            return _advance;
        }

        /// <summary>
        /// The _valid guard stops the checks at the first failure, so only one message is shown and
        /// one field focused. The DateTime casts in the last check rely on the earlier checks
        /// having passed.
        /// </summary>
        private bool CheckValid()
        {
            bool _valid = true;
            if (_valid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1155, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                _valid = false;
                txtngay_ct1.Focus();
            }

            if (_valid && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1160, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                _valid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            if (_valid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1170, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                _valid = false;
                txtngay_ct2.Focus();
            }

            if (_valid && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1175, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                _valid = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }

            if (_valid && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1180, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                _valid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            return _valid;
        }

        private void txtGhi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank selector goes back to "1", so GetStringAdvance filters on ps_no.
            if (txtGhi_no_co.Text.Trim() == "") txtGhi_no_co.Text = "1";
        }

        private void txtMa_phi_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_phi when M_LAN is "V" and ten_phi2 otherwise, and clears the label when
            // the lookup found no row.
            if (this.txtMa_phi.RowResult == null) this.tblTen_phi.Text = "";
            else this.tblTen_phi.Text = StartupBase.M_LAN == "V" ? this.txtMa_phi.RowResult["ten_phi"].ToString().Trim() : this.txtMa_phi.RowResult["ten_phi2"].ToString().Trim();
        }

        private void txtMa_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_bpht.RowResult == null) this.tblTen_bpht.Text = "";
            else this.tblTen_bpht.Text = StartupBase.M_LAN == "V" ? this.txtMa_bpht.RowResult["ten_bpht"].ToString().Trim() : this.txtMa_bpht.RowResult["ten_bpht2"].ToString().Trim();
        }
    }
}

/*
 * A WPF edit dialog for one data row, which it reads as a DataRowView from DataContext. On load it
 * trims ma_so and runs Refresh, which clears columns and enables or disables editors based on the
 * kind code in txtKind and related fields. The change handlers rerun Refresh so the enabled state
 * follows edits. The OK handler checks the code and the fields the kind requires, then sets
 * bResult before closing, and ShowDialog returns that flag. Two buttons open the DsTk picker to
 * edit the account lists.
 */
using DsTk = TT133gltctmTSCDTTT.DsTk;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using JalroTra;
using SmDefine;
using LorlaNor;
using Infragistics.Windows.Editors;
using Gltctm99.Models;
using SmReport;

namespace Gltctm99.Dialogs
{
    /// <summary>
    /// Interaction logic for FrmGltctm2.xaml
    /// </summary>
    public partial class FrmGltctm2 : Form
    {
        // KO SỬA TÊN BIẾN
        internal delegate bool ValidateCode(string ma_so);
        /// <summary>
        /// bResult stays false unless the OK checks pass, so closing the dialog any other way makes
        /// ShowDialog return false.
        /// </summary>
        private bool bResult = false;

        private ActionTask _mode;
        public ActionTask Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        private DataTable _reportDataTemplate;
        public DataTable ReportDataTemplate
        {
            get { return _reportDataTemplate; }
            set { _reportDataTemplate = value; }
        }
        public FrmGltctm2()
        {
            InitializeComponent();
        }

        private void FrmGltctm2_Loaded(object sender, RoutedEventArgs e)
        {
            // Assumes DataContext is a DataRowView; dv is not null-checked, so any other
            // DataContext fails at the indexer.
            var dv = DataContext as DataRowView;

            dv["ma_so"] = dv["ma_so"].ToString().Trim();
            Refresh();

            txtMa_so.Focus();
            // In read-only mode both account pickers are disabled and the button row shows only
            // OK.
            btndstk.IsEnabled = !IsReadOnly;
            btndstkdu.IsEnabled = !IsReadOnly;

            if (IsReadOnly)//1:Read Only 
            {
                grdMain.ButtonType = JalroTra.ConfirmButtonType.Ok;

                // Focus is queued at Background priority so it runs after pending higher-priority
                // work such as layout has finished.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => grdMain.pnlButton.btnOk.Focus()));
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // KT trùng

            if (Gltctm2.IsExitsma_so(txtMa_so.Text.Trim()))
            {
                
                ExMessageBox.Show(15002, "Mã số trống hoặc bị trùng, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                
                return;
            }

            // Only kinds 1, 2 and 5 use an account, so any other kind saves with txtTk cleared;
            // for example, kind 3 is stored without an account.
            if (!(txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5"))
                txtTk.Text = "";

            // Only kind 3 keeps a formula in txtCach_tinh.
            if (txtKind.Text != "3")
                txtCach_tinh.Text = "";

            // For example, kind 2 with a blank or whitespace-only account shows message 2215 and
            // leaves the dialog open, while kind 3 with a blank formula shows 2220 instead.
            if ((txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5") && txtTk.Text.Trim() == "")
            {
                
                ExMessageBox.Show(2215, "Chưa khai báo tài khoản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                
                return;
            }
            else
            {
                if (txtKind.Text == "3")
                {
                    if (txtCach_tinh.Text.Trim() == "")
                    {
                        
                        ExMessageBox.Show(2220, "Chưa khai báo công thức!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        
                        return;
                    }
                }
            }


            bResult = true;

            Close();
        }

        public bool ShowDialog()
        {
            // Blocks until the dialog closes, then returns the OK validation flag instead of the
            // base result.
            base.ShowDialog();

            return bResult;
        }

        private void Refresh()
        {
            DataRowView dv = this.DataContext as DataRowView;
            // Kinds 3 and 4 set the account and detail columns of the bound row to DBNull, so
            // switching to either kind discards those values.
            if (txtKind.Text.Trim() == "3" || txtKind.Text.Trim() == "4")
            {
                dv["no_co"] = DBNull.Value;
                dv["cach_sd"] = DBNull.Value;
                dv["dau_cuoi"] = DBNull.Value;
                dv["tang_giam"] = DBNull.Value;
                dv["lay_am"] = DBNull.Value;
                dv["tk"] = DBNull.Value;
                dv["tk_du"] = DBNull.Value;
                dv["tk_giam_tru"] = DBNull.Value;
                dv["chi_tiet"] = DBNull.Value;
                dv["hien_chi_tiet"] = DBNull.Value;
                dv["chi_tiet_tren_tong_tu"] = DBNull.Value;
                dv["chi_tiet_tren_tong_den"] = DBNull.Value;
            }
            // Enablement is worked out again from the current text of txtKind, txtcach_sd and
            // txtChi_tiet on every call. For example, kind 1 with cach_sd 2 enables dau_cuoi,
            // while kind 1 with cach_sd 1 enables hien_tang_giam instead.
            txtno_co.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5") ? true : false;

            txtdau_cuoi.IsEnabled = (txtKind.Text == "1" && txtcach_sd.Text == "2") || (txtKind.Text == "5") ? true : false;

            txtcach_sd.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "5") ? true : false;
            txtkhong_am.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5") ? true : false;

            txthien_tang_giam.IsEnabled = (txtKind.Text == "1" && txtcach_sd.Text == "1") || txtKind.Text == "3" ? true : false;

            txtChi_tiet.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5") ? true : false;
            // The detail-display and range editors need a detail value other than "0" as well as
            // kind 1, 2 or 5.
            txthien_chi_tiet.IsEnabled = (txtChi_tiet.Text != "0") && (txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5") ? true : false;

            Numericchi_tiet_tren_tong_tu.IsEnabled = (txtChi_tiet.Text != "0") && (txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5") ? true : false;

            Numericchi_tiet_tren_tong_den.IsEnabled = (txtChi_tiet.Text != "0" && (txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5")) ? true : false;

            txtTkgiamtru.IsEnabled = (txtKind.Text == "2") ? true : false;

            txtChi_tiet.IsEnabled = (txtKind.Text == "1" || txtKind.Text == "2" || txtKind.Text == "5") ? true : false;
            txtCach_tinh.IsEnabled = (txtKind.Text == "3") ? true : false;
        }

        private void btndstk_Click(object sender, RoutedEventArgs e)
        {
            // The picker starts from the trimmed current list, and its strAccounts is written back
            // after it closes, however it was closed.
            DsTk frm = new DsTk();
            frm.strAccounts = txtTk.Text.Trim();
            frm.ShowDialog();
            this.txtTk.Text = frm.strAccounts;
        }

        private void btndstkdu_Click(object sender, RoutedEventArgs e)
        {
            DsTk frm = new DsTk();
            frm.strAccounts = txtTkdu.Text.Trim();
            frm.ShowDialog();
            this.txtTkdu.Text = frm.strAccounts;
        }

        private void txtChi_tiet_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both change handlers rerun Refresh so the enabled state tracks edits to the detail
            // and masked fields.
            Refresh();
        }

        private void txtMasked_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Refresh();
        }
    }
}

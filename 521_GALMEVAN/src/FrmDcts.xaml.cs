using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using JalroTra;
using static JalroTra.Sys;
using SmDefine;
using System.Windows.Threading;
using System.Data.SqlClient;

namespace GALMEVAN
{
    /// <summary>
    /// Transfer of the asset (dieu chuyen, ctbpts line): the caller hands a one-row view
    /// (DataContext) and, after OK, saves the row and StartUp.ngay_kh.
    /// </summary>
    public partial class FrmDcts : Form
    {
        private EditModeBindingObject FormInEditMode;
        public FrmDcts()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }


        /// <summary>
        /// The date is copied to StartUp.ngay_kh before any check, so a rejected or view-mode
        /// confirm still overwrites it.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.ngay_kh = txtngay_kh.Value;
            // View mode skips all validation and closes with false.
            if (Mode == ActionTask.View)
            {
                IsCancel = false;
                DialogResult = false;
            }
            else if (txtma_bpts.CheckLostFocus() == false)
            {
                // Checks run in this order and stop at the first failure, leaving the dialog open
                // with focus on the offending field.
                ExMessageBox.Show(1225, "Chưa vào bộ phận sử dụng tài sản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpts.IsFocus = true;
            }
            else if (txtngay_kh.Value == null || txtngay_kh.Value == DBNull.Value)
            {
                ExMessageBox.Show(280, "Chưa vào ngày tính phân bổ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_kh.Focus();
            }
            else if (((DateTime)txtngay_kh.Value).CompareTo((DateTime)SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_mua"]) < 0)
            {
                // Only a date earlier than the purchase date is rejected; an equal date passes.
                // The purchase date is read from the asset card (the first row of the voucher's
                // table 0).
                ExMessageBox.Show(285, "Ngày tính phân bổ phải sau ngày mua!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_kh.Focus();
            }
            else
            {
                // This is the only path that returns true; clearing IsCancel marks the close as
                // confirmed.
                IsCancel = false;
                DialogResult = true;
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        public ActionTask Mode { get; set; }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            FormInEditMode.IsEditMode = (Mode != ActionTask.View);

            txtma_bpts.SearchInit();
            // The handlers are called with null arguments to fill the name labels from values
            // already present. They never read the event arguments.
            txtma_bpts_PreviewLostFocus(txtma_bpts, null);

            txttk_cp.SearchInit();
            txttk_cp_PreviewLostFocus(txttk_cp, null);

            txtbpht.SearchInit();
            txtbpht_PreviewLostFocus(txtbpht, null);

            txtma_vv.SearchInit();
            txtma_vv_PreviewLostFocus(txtma_vv, null);

            // In edit modes IsCancel stays true until OK succeeds.
            IsCancel = (Mode != ActionTask.View);
            // Focus is deferred to Background priority so it runs after loading finishes and is
            // not overridden.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Mode == ActionTask.View)
                {
                    grdOk.ButtonType = 1;
                    grdOk.pnlButton.btnOk.Focus();
                }
                else txtma_bpts.SetFocus();

            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Shows the Vietnamese name when IsVie is set, otherwise the column with the "2" suffix.
        /// The label is empty when no row resolved.
        /// </summary>
        private void txtma_bpts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblten_bpts.Text = txtma_bpts.RowResult == null ? "" : StartupBase.IsVie ? txtma_bpts.RowResult["ten_bpts"].ToString() : txtma_bpts.RowResult["ten_bpts2"].ToString();
        }

        private void txttk_cp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblten_tk_cp.Text = txttk_cp.RowResult == null ? "" : StartupBase.IsVie ? txttk_cp.RowResult["ten_tk"].ToString() : txttk_cp.RowResult["ten_tk2"].ToString();
        }

        private void txtbpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

           tblten_bpht.Text = txtbpht.RowResult == null ? "" : StartupBase.IsVie ? txtbpht.RowResult["ten_bpht"].ToString() : txtbpht.RowResult["ten_bpht2"].ToString();
        }

        private void txtma_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblten_vv.Text = txtma_vv.RowResult == null ? "" : StartupBase.IsVie ? txtma_vv.RowResult["ten_vv"].ToString() : txtma_vv.RowResult["ten_vv2"].ToString();
        }
    }
}

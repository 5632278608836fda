using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;

namespace INSocthda.Components
{
    /// <summary>
    /// Voucher box of the invoice: dates, series, number, currency and rate, status.
    /// </summary>
    public partial class InvoiceVoucherBox : GroupBox
    {
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject IsInEInvoice;
        CodeValueBindingObject M_Ngay_lct;
        public CodeValueBindingObject Voucher_Ma_nt0;
        private FrmINSocthda _owner = null;

        public InvoiceVoucherBox()
        {
            this.InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            this.IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            this.IsInEInvoice = (CodeValueBindingObject)this.FindResource("IsInEInvoice");
            this.M_Ngay_lct = (CodeValueBindingObject)this.FindResource("M_Ngay_lct");
            this.Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");

            this.M_Ngay_lct.Value = StartUpTrans.M_ngay_lct.Equals("1");
        }

        private FrmINSocthda Owner
        {
            get
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                    return null;
                return this._owner ?? (this._owner = (FrmINSocthda)Window.GetWindow(this));
            }
        }

        /// <summary>
        /// A new number is fetched when a series is set and the number is blank or the series
        /// was changed; moving to a toolbar button does not renumber.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.IsInEditMode.Value) return;
            DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                if (e != null && e.NewFocus != null && e.NewFocus.GetType().Equals(typeof(ToolBarButton))) return;
                if (!string.IsNullOrEmpty(dr["ma_qs"].ToString().Trim()))
                    if (string.IsNullOrEmpty(dr["so_ct"].ToString().Trim()) || this.txtMa_qs.IsDataChanged)
                        this.txtSo_ct.Text = this.Owner.GetNewSoct(StartupBase.SysObj, this.txtMa_qs.Text).Trim();
            }));
        }

        /// <summary>
        /// The base currency takes rate 1, another currency the rate of the voucher date; the
        /// owner then updates the currency columns and recalculates the amounts.
        /// </summary>
        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.IsInEditMode.Value || Owner == null) return;
            if (this.txtMa_nt.RowResult != null)
            {
                string ma_nt = this.txtMa_nt.RowResult["ma_nt"].ToString().Trim();
                if (ma_nt.Equals(JalroTra.Sys.Option.M_MA_NT0.Trim()))
                    this.txtTy_gia.Value = 1;
                else
                    this.txtTy_gia.Value = StartUp.GetRates(ma_nt, Convert.ToDateTime(this.txtNgay_ct.Value).Date);
            }
            Owner.IsVisibilityFieldsXamDataGridByMa_NT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            Owner.Ty_gia_ValueChanged(true);
        }

        /// <summary>
        /// Recalculates only when the rate actually changed.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.IsInEditMode.Value || Owner == null) return;
            if (this.txtTy_gia.OldValue != this.txtTy_gia.nValue)
                Owner.Ty_gia_ValueChanged(false);
        }

        private void txtFocus_GotFocus(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Win32.SendKey(ModifierKeys.None, Key.Tab);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}

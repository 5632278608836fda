/*
 * A WPF group box for the issue voucher header that fills in the voucher number from the chosen
 * series code and sizes and pads that number field. Outside design mode, the constructor takes
 * shared binding objects from the control's resources. The focus handlers read the first row of
 * the first table in SmVoucherLib.StartUpTrans.DsTrans and call back into the owning FrmInsoctpng
 * window, which is found on first use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;
using LordeVik;
using SmReport;
using System.Data;
using LorlaNor;
using Infragistics.Windows.DataPresenter;

namespace Insoctpng.Components
{
    /// <summary>
    /// Interaction logic for IssueVoucherBox.xaml
    /// </summary>
    public partial class IssueVoucherBox : GroupBox
    {
        private FrmInsoctpng _owner = null;
        private FrmInsoctpng Owner
        {
            get
            {
                // The designer has no host window, so null is returned instead of casting.
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return null;
                // The window is cached after the first lookup, and the cast throws if the host
                // window is not a FrmInsoctpng.
                if (_owner == null) _owner = (FrmInsoctpng)Window.GetWindow(this);
                return _owner;
            }
        }

        public CodeValueBindingObject IsInEditMode;

        public IssueVoucherBox()
        {
            InitializeComponent();
            // In the designer the constructor stops here, which leaves every binding object null.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            this.IsInEditMode = (CodeValueBindingObject)FindResource("IsInEditMode");
            M_Ngay_lct = (CodeValueBindingObject)FindResource("M_Ngay_lct");
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
            // M_Ngay_lct becomes true only when the start-up setting equals "1".
            this.M_Ngay_lct.Value = (SmVoucherLib.StartUpTrans.M_ngay_lct.Equals("1"));
        }

        private CodeValueBindingObject M_Ngay_lct;
        public CodeValueBindingObject Voucher_Ma_nt0;

        private void txtMa_qs_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The work runs later at background priority, and e is read only when it runs.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                DataRowView dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                DataRow row = txtMa_qs_px.RowResult;
                // A number is generated only in edit mode, on a row that is neither deleted nor
                // detached, when focus is not moving to a toolbar button, and when ma_qs_px is
                // filled.
                if (IsInEditMode.Value && dr.Row.RowState != DataRowState.Deleted && dr.Row.RowState != DataRowState.Detached)
                    if (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(JalroTra.ToolBarButton)))
                        if (!string.IsNullOrEmpty(dr["ma_qs_px"].ToString()))
                        {
                            // An existing number is kept unless it is blank or the series code was
                            // changed.
                            if (string.IsNullOrEmpty(dr["so_ct_px"].ToString().Trim()) ||
                                txtMa_qs_px.IsDataChanged)
                                txtSo_ct_px.Text = Owner.GetNewSoct(StartupBase.SysObj, txtMa_qs_px.Text).Trim();
                        }
            }));
        }

        

        private void txtSo_ct_px_GotFocus(object sender, RoutedEventArgs e)
        {

            DataTable ltbl = null;
            ltbl = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "v_PH77");
            // The length limit comes from the so_ct_px column of v_PH77 and is looked up again on
            // every focus.
            txtSo_ct_px.MaxLength = ListFunc.GetLengthColumn(ltbl, "so_ct_px");
        }

        private void txtSo_ct_px_LostFocus(object sender, RoutedEventArgs e)
        {
            // Example: with MaxLength 12, " 45 " becomes "45" padded on the left with 10 spaces,
            // and text already 12 or more characters long is only trimmed.
            txtSo_ct_px.Text = txtSo_ct_px.Text.Trim().PadLeft(txtSo_ct_px.MaxLength);
        }

        private void txtFocus_px_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is handed straight on to the owner's detail grid once the current focus change
            // finishes.
            this.Dispatcher.BeginInvoke(new Action(() => { Owner.GrdCt.Focus(); }), DispatcherPriority.Background);
        }
    }
}

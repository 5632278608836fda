/*
 * A group box on the issue voucher that binds to shared flags from its resources. When the
 * ma_qs_px field loses focus during editing, it fills in a new so_ct_px number through the owning
 * form. A hidden focus target passes focus on with a simulated Tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;

namespace INSocthda.Components
{
    /// <summary>
    /// Interaction logic for IssueVoucherBox.xaml
    /// </summary>
    public partial class IssueVoucherBox : GroupBox
    {
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject IsInEInvoice;
        CodeValueBindingObject M_Ngay_lct;
        public CodeValueBindingObject Voucher_Ma_nt0;
        public CodeValueBindingObject Gdhd;
        private FrmINSocthda _owner = null;
        public IssueVoucherBox()
        {
            this.InitializeComponent();
            // The resources are read right after InitializeComponent, so the XAML resources
            // already exist. In the designer this is skipped.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            //init binding objects
            this.IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            this.IsInEInvoice = (CodeValueBindingObject)this.FindResource("IsInEInvoice");
            this.M_Ngay_lct = (CodeValueBindingObject)this.FindResource("M_Ngay_lct");
            this.Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            this.Gdhd = (CodeValueBindingObject)this.FindResource("Gdhd");

            // Value is true only when the startup M_ngay_lct setting is "1".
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

        private void txtMa_qs_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Reads the first row of the master table's default view, which is the voucher header
            // being edited.
            var dassdt = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var sRow = txtMa_qs_px.RowResult;
            // Outside edit mode, leaving the field changes nothing.
            if (!this.IsInEditMode.Value) return;
            // The work is queued at Background priority, so it runs after the focus change has
            // finished.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                // The number is left alone when focus moves to a toolbar button.
                if (e.NewFocus == null || !e.NewFocus.GetType().Equals(typeof(ToolBarButton)))
                {
                    // A new number is fetched only when ma_qs_px has a value and either so_ct_px
                    // is blank or the user changed the ma_qs_px code.
                    if (!string.IsNullOrEmpty(dassdt["ma_qs_px"].ToString()))
                        if (string.IsNullOrEmpty(dassdt["so_ct_px"].ToString().Trim()) ||
                            this.txtMa_qs_px.IsDataChanged)
                            this.txtSo_ct_px.Text = this.Owner.GetNewSoct(StartupBase.SysObj, this.txtMa_qs_px.Text).Trim();
                }
            }));
        }

        private void txtFocus_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sends a Tab at Background priority once the focus change completes, so focus passes
            // straight on to the next control.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Win32.SendKey(ModifierKeys.None, Key.Tab);
            }),System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}

/*
 * A grid layout component that, on Loaded, takes shared binding objects from its resources and
 * sets the language and two-unit option flags from startup settings. Owner finds the hosting
 * FrmINSocthda window and caches it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmVoucherLib;

namespace INSocthda.Components
{
    /// <summary>
    /// Interaction logic for CTThongKe.xaml
    /// </summary>
    public partial class CTThongKe : GridLayout
    {
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject IsInEInvoice;
        public CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Lan0, Sd2Dvt;
        private FrmINSocthda _owner = null;
        public CTThongKe()
        {
            this.InitializeComponent();
        }

        private void GridLayout_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            //init binding objects
            this.IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            this.IsInEInvoice = (CodeValueBindingObject)this.FindResource("IsInEInvoice");
            this.Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource("Voucher_Ma_nt0");
            this.Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            this.Sd2Dvt = (CodeValueBindingObject)this.FindResource("sd2dvt");
            // True only when the startup language code is "V".
            this.Voucher_Lan0.Value = StartUpTrans.M_LAN.Equals("V");
            this.Sd2Dvt.Text = JalroTra.Sys.Option.M_2DVT_CK;
            // Text holds the raw option value, while Value is true only when that value is "1".
            this.Sd2Dvt.Value = JalroTra.Sys.Option.M_2DVT_CK == "1";
        }

        private FrmINSocthda Owner
        {
            get
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                    return null;
                // While GetWindow returns null, nothing is cached and the lookup runs again on the
                // next read.
                if (this._owner == null)
                    this._owner = (FrmINSocthda)Window.GetWindow(this);
                return this._owner;
            }
        }
    }
}

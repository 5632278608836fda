/*
 * A grid layout for the issue part of a voucher that copies header fields from the invoice part
 * into the issue fields, based on ma_gd_hd. It keeps ong_ba_px in step with ong_ba unless
 * ChkSua_ong_ba is ticked. It also fills ten_gd from the chosen ma_gd_px entry in the current
 * language, and on a ma_gd_hd change it asks the owning form to reinitialise the issue section.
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
    /// Interaction logic for IssueVoucherLayout.xaml
    /// </summary>
    public partial class IssueVoucherLayout : GridLayout
    {
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject IsInEInvoice;

        private FrmINSocthda _owner = null;
        public IssueVoucherLayout()
        {
            this.InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            //init binding objects
            this.IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            this.IsInEInvoice = (CodeValueBindingObject)this.FindResource("IsInEInvoice");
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

        public void UpdateDataFromInvoice()
        {
            // Works on the first row of the master table's default view, which is the voucher
            // header.
            var dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var mGdhd = dr["ma_gd_hd"].ToString().Trim();
            var sHt = dr["ma_qs_px"].ToString().Trim();
            // For "1", ma_qs_px is taken from ma_qs only when it is empty. For "2", both ma_qs_px
            // and so_ct_px are always overwritten from the invoice. Any other code leaves them
            // unchanged.
            switch (mGdhd)
            {
                case "1":
                    if (sHt == "")
                        dr["ma_qs_px"] = dr["ma_qs"];
                    break;
                case "2":
                    dr["ma_qs_px"] = dr["ma_qs"];
                    dr["so_ct_px"] = dr["so_ct"];
                    break;
            }
            // IsChecked.Value throws if the checkbox is ever in its null third state.
            if (!ChkSua_ong_ba.IsChecked.Value)
                dr["ong_ba_px"] = dr["ong_ba"];
            this.txtMa_gd_px.SearchInit();
            // The handler is called directly with null arguments; it does not read them.
            this.txtMa_gd_px_PreviewLostFocus(null, null);
        }

        private void ChkSua_ong_ba_Click(object sender, RoutedEventArgs e)
        {
            var dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            // Unticking the box restores the copy from ong_ba, which discards any separate value
            // typed in.
            if (!ChkSua_ong_ba.IsChecked.Value) dr["ong_ba_px"] = dr["ong_ba"];
            this.txtOng_ba_px.Focus();
        }

        private void txtMa_gd_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.IsInEditMode.Value) return;
            // Nothing is written unless a lookup row was chosen and the field text is not blank.
            if (this.txtMa_gd_px.RowResult == null || string.IsNullOrEmpty(this.txtMa_gd_px.Text.Trim())) return;
            // Language "V" takes ten_gd from the lookup row, and any other language takes ten_gd2.
            if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_gd"] = this.txtMa_gd_px.RowResult["ten_gd"].ToString().Trim();
            else
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_gd"] = this.txtMa_gd_px.RowResult["ten_gd2"].ToString().Trim();
        }

        public void OnMa_gd_hd_changed(string ma_gd_hd)
        {
            // Owner is null in the designer or before the control sits in a window, and then
            // nothing happens.
            if (Owner == null)
                return;
            Owner.InitVcIssue();
        }

        internal void OnNew()
        {
        }

        internal void OnCopy()
        {

        }

        internal void OnEdit()
        {
        }
    }
}

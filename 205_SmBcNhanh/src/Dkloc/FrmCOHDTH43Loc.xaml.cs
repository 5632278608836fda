namespace SmBcNhanh.Dkloc
{
    using Infragistics.Windows.Editors;
    using DalnoLio;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Filter dialog with two date ranges, txtNgay_ct1/2 and txtNgay_px1/2, plus customer,
    /// department, item, warehouse, group, business unit and template fields. Every field is null
    /// until Connect assigns it during InitializeComponent.
    /// </summary>
    public partial class FrmCOHDTH43Loc : SmReport4.FormFilter
    {
        public FrmCOHDTH43Loc()
        {
            this.InitializeComponent();
            // The dialog starts flagged as cancelled, and this class never clears the flag, the OK
            // handler included.
            base.IsCancel = true;
            // This depends on grdMain, which Connect assigns for id 2, so it must stay after
            // InitializeComponent.
            this.grdMain.ButtonType = 1;
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtNgay_ct1.Value = this.txtNgay_ct1.Value;
            this.txtNgay_ct2.Value = this.txtNgay_ct2.Value;
            // TxtHan_gd starts at the end date of the first range. It is copied once at load, so
            // changing txtNgay_ct2 afterwards leaves it unchanged. Keep this line after the
            // txtNgay_ct2 line above so the copy sees that value.
            this.TxtHan_gd.Value = this.txtNgay_ct2.Value;
            // SearchInit must run for each lookup box before its RowResult is read a few lines
            // below. Otherwise the labels would be built from a row that was never looked up for
            // the current code.
            this.txtMa_kh.SearchInit();
            this.txtMa_kho.SearchInit();
            this.txtMa_vt.SearchInit();
            // A null RowResult clears the label. IsVie picks the name column: ten_kh, ten_kho or
            // ten_vt, or the same name ending in 2.
            this.lblTenKhach.Text = (this.txtMa_kh.RowResult == null) ? "" : this.txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            this.lblTenKho.Text = (this.txtMa_kho.RowResult == null) ? "" : this.txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            this.lblTenvt.Text = (this.txtMa_vt.RowResult == null) ? "" : this.txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
            // Focus opens on the first date so the range can be typed straight away.
            this.txtNgay_ct1.Focus();
            // GridSearch is made read-only on every load.
            this.GridSearch.SetReadonly(true);
        }

        /// <summary>
        /// Closes the window without touching IsCancel.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}

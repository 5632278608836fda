namespace SmBcNhanh.Dkloc
{
    using Infragistics.Windows.Editors;
    using DalnoLio;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Filter dialog for the sales-contract report. Its fields are assigned in
    /// IComponentConnector.Connect while InitializeComponent loads the XAML, and they are null
    /// before that.
    /// </summary>
    public partial class FrmSOHD11Loc : SmReport4.FormFilter
    {
        public FrmSOHD11Loc()
        {
            this.InitializeComponent();
            // The dialog starts flagged as cancelled, and nothing in this class clears the flag,
            // including the OK handler.
            base.IsCancel = true;
            // This comes after InitializeComponent because grdMain is assigned only when Connect
            // handles id 2.
            this.grdMain.ButtonType = 1;
        }

        /// <summary>
        /// Runs once the window raises Loaded, which is hooked through connection id 1.
        /// </summary>
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // Each lookup box has SearchInit called before its RowResult is read below. Reversing
            // that order would read the row before the search has been set up for the current
            // code.
            this.txtMa_kh.SearchInit();
            this.txtMa_kho.SearchInit();
            this.txtMa_vt.SearchInit();
            // A null RowResult gives an empty name instead of throwing. IsVie chooses between the
            // ten_kh, ten_kho and ten_vt columns and their "2" counterparts.
            this.lblTenKhach.Text = (this.txtMa_kh.RowResult == null) ? "" : this.txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            this.lblTenKho.Text = (this.txtMa_kho.RowResult == null) ? "" : this.txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            this.lblTenVT.Text = (this.txtMa_vt.RowResult == null) ? "" : this.txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
            // Focus starts on the first date of the range.
            this.txtNgay_ct1.Focus();
            this.GridSearch.SetReadonly(true);
        }

        /// <summary>
        /// Despite its name, this handles grdMain.OnOk, as wired in Connect, and not a button
        /// click. It only closes the window and leaves IsCancel as it was.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}

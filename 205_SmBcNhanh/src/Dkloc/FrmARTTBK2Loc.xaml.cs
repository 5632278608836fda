namespace SmBcNhanh.Dkloc
{
    using Infragistics.Windows.Editors;
    using DalnoLio;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Filter dialog for the receivables payment statement. Its fields are created from XAML and
    /// assigned in IComponentConnector.Connect, so none of them exist before InitializeComponent
    /// returns.
    /// </summary>
    public partial class FrmARTTBK2Loc : SmReport4.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmARTTBK2Loc()
        {
            this.InitializeComponent();
            // The dialog starts flagged as cancelled, and nothing in this class clears the flag,
            // not even the OK handler.
            base.IsCancel = true;
            // This has to follow InitializeComponent, because grdMain stays null until Connect
            // assigns it for connection id 2.
            this.grdMain.ButtonType = 1;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // SearchInit runs before RowResult is read, so the label shows the row for the code
            // already in the box. A null RowResult sets the label to empty instead of keeping old
            // text. IsVie picks ten_kh or ten_kh2.
            this.txtMa_kh.SearchInit();
            this.lblNameCustomer.Text = (this.txtMa_kh.RowResult == null) ? "" : this.txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            // Reset to "0" on every load, so whatever this box held before is not kept.
            this.txtInHDdatattoan.Value = "0";
            // The report date starts equal to the end of the date range. It is copied only here,
            // so later edits to the end date do not move it.
            this.txtNgay_bc.Value = this.txtNgay_ct2.dValue;
            this.txtKieuXem.Focus();
            this.GridSearch.SetReadonly(true);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}

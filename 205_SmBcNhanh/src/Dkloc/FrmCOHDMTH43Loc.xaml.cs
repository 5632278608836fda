/*
 * Filter dialog with an order-date range, a deadline date and a second date range. On load it
 * copies the order dates into the other date fields and prepares the customer, warehouse and item
 * lookups. It then fills the three matching name labels, focuses the first order date and makes
 * GridSearch read-only. Both the OK and the cancel handlers just close the window.
 */
using System.Windows;
using LorlaNor;
using SmReport4;
using DalnoLio;
using SmErrorLib;


namespace SmBcNhanh.Dkloc
{
    /// <summary>
    /// Interaction logic for FrmCOHDMTH43Loc.xaml
    /// </summary>
    public partial class FrmCOHDMTH43Loc : FormFilter
    {
        public FrmCOHDMTH43Loc()
        {
            InitializeComponent();
            IsCancel = true;
            grdMain.ButtonType = 1; // was ConfirmGridView.ButType.Ok (one button)
        }

        #region Register events
        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The deadline and txtNgay_px2 take the end of the order range, and txtNgay_px1 takes
            // its start. This is a one-time copy on load, so later edits to the order dates do not
            // carry over.
            TxtHan_gd.Value = txtNgay_dh2.Value;
            txtNgay_px1.Value = txtNgay_dh1.Value;
            txtNgay_px2.Value = txtNgay_dh2.Value;
            txtMa_kh.SearchInit();
            txtMa_kho.SearchInit();
            txtMa_vt.SearchInit();
            // Each label reads its lookup's RowResult after SearchInit and stays blank when no row
            // was resolved. IsVie picks the primary column or the one suffixed 2.
            lblTenKhach.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            lblTenKho.Text = txtMa_kho.RowResult == null ? "" : txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            lblTenvt.Text = txtMa_vt.RowResult == null ? "" : txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
            txtNgay_dh1.Focus();

            #region Tra cứu

            GridSearch.SetReadonly(true);
            #endregion Tra cứu
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancel runs the same Close as OK, so nothing in this file tells the two paths apart.
        /// </summary>
        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }


        #endregion

    }
}

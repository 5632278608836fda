/*
 * Filter dialog for one report: on load it focuses the start date, initializes three lookup fields
 * and shows each looked-up name by language, and sets the grid to read-only. The OK button only
 * closes the window.
 */
using System.Windows;
using DalnoLio;
using SmErrorLib;
using SmReport4;

namespace SmBcNhanh.Dkloc
{
    public partial class FrmINBK1XLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmINBK1XLoc()
        {
            InitializeComponent();
            // IsCancel starts as true, and the OK handler shown here does not change it.
            IsCancel = true;
            grdMain.ButtonType = 1;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct1.Focus();
            txtMa_vt.SearchInit();
            txtMa_kh.SearchInit();
            txtMa_kho.SearchInit();
            // Each name label is empty when its lookup found no row; otherwise it shows the
            // Vietnamese or second-language name column.
            lblTenKhach.Text =
                txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            lblTenKho.Text = txtMa_kho.RowResult == null
                ? ""
                : txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            lblTenVT.Text = txtMa_vt.RowResult == null ? "" : txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
            GridSearch.SetReadonly(true);
        }


        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

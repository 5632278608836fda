/*
 * Filter dialog: on load it sets TxtHan_gd to M_NGAY_CT2, focuses txtNgay_ct1 and initialises the
 * customer, warehouse and item lookups. It then fills their name labels and makes GridSearch
 * read-only; btnNhan only closes the window.
 */
using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;

using System.Windows;
using System.Windows.Controls;

namespace SmBcNhanh.Dkloc
{
    /// <summary>
    /// Interaction logic for FrmPOBKHDMLoc.xaml
    /// </summary>
    public partial class FrmPOBKHDMLoc 
    {
        public bool isFirstLoad = true;

        public FrmPOBKHDMLoc()
        {
            InitializeComponent();
            IsCancel = true;
            grdMain.ButtonType = 1;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            TxtHan_gd.Value = M_NGAY_CT2;
            txtNgay_ct1.Focus();
           
            // These lookups are initialised before the labels below read their RowResult.
            txtMa_kh.SearchInit();
            txtMa_kho.SearchInit();
            txtMa_vt.SearchInit();
            // If no row was found, the label stays empty; when IsVie is true the name column
            // without a suffix is used, otherwise the one ending in 2.
            lblTenKhach.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            lblTenKho.Text = txtMa_kho.RowResult == null ? "" : txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            lblTenVT.Text = txtMa_vt.RowResult == null ? "" : txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();

            GridSearch.SetReadonly(true);

        }

        // Khi nhấn Button Nhận (Đồng ý)
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

}

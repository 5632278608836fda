/*
 * Filter dialog: on load it presets the txtMa_nx code from DataHelper.POBK1_DSTK and initialises
 * the item, customer and warehouse lookups. It then fills each name label from its lookup and
 * makes GridSearch read-only; btnNhan only closes the window.
 */
using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;

using System.Windows;
using System.Windows.Controls;

namespace SmBcNhanh.Dkloc
{
    /// <summary>
    /// Interaction logic for FrmPobk1Loc.xaml
    /// </summary>
    public partial class FrmPOBK1Loc 
    {
        public FrmPOBK1Loc()
        {
            InitializeComponent();
            IsCancel = true;
            grdMain.ButtonType = 1;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_nx.Text = DataHelper.POBK1_DSTK;
            txtMa_nx.Focus();
           
            // The three SearchInit calls run before the labels below read each lookup's RowResult.
            txtMa_vt.SearchInit();
            txtMa_kh.SearchInit();
            txtMa_kho.SearchInit();
            // A lookup with no row gives an empty label; otherwise IsVie picks the name column
            // without the 2 suffix when true, or with it when false.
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

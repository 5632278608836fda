/*
 * Filter dialog whose load handler focuses the first date field and prepares the item, customer
 * and warehouse lookups. It shows each resolved name in its label and makes GridSearch read-only.
 * btnNhan_Click closes the window.
 */
using System.Windows;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using DalnoLio;

namespace SmBcNhanh.Dkloc
{
    /// <summary>
    /// Interaction logic for FrmINBK1NLoc.xaml
    /// </summary>
    public partial class FrmINBK1NLoc : FormFilter
    {
        public FrmINBK1NLoc()
        {
            InitializeComponent();
            IsCancel = true;
            grdMain.ButtonType = 1; // was ConfirmGridView.ButType.Ok (one button)
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct1.Focus();

            #region INIt DataBinding

            // These SearchInit calls must come before the label lines below, which read each
            // lookup's RowResult.
            txtMa_vt.SearchInit();
            txtMa_kh.SearchInit();
            txtMa_kho.SearchInit();

            // A null RowResult gives an empty label. Otherwise IsVie chooses between the ten_kh
            // and ten_kh2 columns, and likewise for warehouse and item.
            lblTenKhach.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            lblTenKho.Text = txtMa_kho.RowResult == null ? "" : txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            lblTenVT.Text = txtMa_vt.RowResult == null ? "" : txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();

            #endregion INIt DataBinding

            #region Tra cứu

            GridSearch.SetReadonly(true);
            #endregion Tra cứu
        }

        /// <summary>
        /// Closing is the only action here.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}

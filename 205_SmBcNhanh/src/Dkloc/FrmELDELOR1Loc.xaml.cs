/*
 * Filter form that, on load, prepares the customer, warehouse and item lookups, shows each one's
 * name for the current language, focuses the start date and makes GridSearch read-only; the OK
 * button only closes it.
 */
using System.Windows;
using DalnoLio;
using SmReport4;

namespace SmBcNhanh.Dkloc
{
    public partial class FrmELDELOR1Loc : FormFilter
    {
        public FrmELDELOR1Loc()
        {
            InitializeComponent();
            IsCancel = true;
            grdMain.ButtonType = 0; // was ButtonTypes.QueryCancel (OK + Cancel)
        }

        void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kh.SearchInit();
            txtMa_kho.SearchInit();
            txtMa_vt.SearchInit();
            // Each label is blank when its lookup has no RowResult; otherwise IsVie selects the
            // plain name column over the one ending in 2.
            lblTenKhach.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            lblTenKho.Text = txtMa_kho.RowResult == null ? "" : txtMa_kho.RowResult[IsVie ? "ten_kho" : "ten_kho2"].ToString();
            lblTenVT.Text = txtMa_vt.RowResult == null ? "" : txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
            txtNgay_ct1.Focus();
            GridSearch.SetReadonly(true);
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}

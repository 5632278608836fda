/*
 * Filter dialog: on load it copies txtNgay_ct2's date into txtNgay_bc, initialises the customer
 * lookup and shows the customer's name; OK only closes the window.
 */
using System.Windows;

using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;

namespace SmBcNhanh.Dkloc
{
    public partial class FrmAPTTBK2Loc
    {
        public FrmAPTTBK2Loc()
        {
            InitializeComponent();
            IsCancel = true;
            grdMain.ButtonType = 1;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
  
            txtNgay_bc.Value = txtNgay_ct2.dValue;
            txtKieuXem.Focus();

            txtMa_kh.SearchInit();

            // If the lookup found no row, the label is empty; otherwise it shows the ten_kh column
            // when IsVie is true, else ten_kh2.
            lblNameCustomer.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
           
            GridSearch.SetReadonly(true);
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

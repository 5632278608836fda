/*
 * Filter form for a report: on load it sets both date fields to today, prepares the customer
 * lookup and shows its name, then focuses the report date; OK just closes it.
 */
using System;
using System.Windows;
using DalnoLio;
using SmReport4;

namespace SmBcNhanh.Dkloc
{
    public partial class FrmARTTBK1Loc : FormFilter
    {
        public FrmARTTBK1Loc()
        {
            InitializeComponent();
            IsCancel = true;
            grdMain.ButtonType = 0; // was ButtonTypes.QueryCancel (OK + Cancel)
        }

        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_bc.Value = txtNgay_ct2.Value = DateTime.Today;
            txtMa_kh.SearchInit();
            // The name comes from the ten_kh column when IsVie is true and from ten_kh2 otherwise,
            // and stays blank when the lookup has no row.
            lblNameCustomer.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            txtNgay_bc.Focus();
            GridSearch.SetReadonly(true);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
                Close();
        }

    }
}

/*
 * Filter dialog for a report. On load it sets the report date and the second date field to today,
 * prepares the customer-code lookup and shows that customer's name, then focuses the report date
 * and locks GridSearch as read-only. The OK handler only closes the window.
 */
using System;
using System.Windows;
using SmReport4;
using SmErrorLib;
using DalnoLio;

namespace SmBcNhanh.Dkloc
{
    /// <summary>
    /// Interaction logic for FrmAPTTBK1Loc.xaml
    /// </summary>
    public partial class FrmAPTTBK1Loc : FormFilter
    {
        public FrmAPTTBK1Loc()
        {
            InitializeComponent();
            IsCancel = true;
            grdMain.ButtonType = 1; // was ConfirmGridView.ButType.Ok (one button)
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The chained assignment gives both date fields today's date each time the window
            // loads, replacing any earlier value.
            txtNgay_bc.Value = txtNgay_ct2.Value = DateTime.Today;
            txtMa_kh.SearchInit();
            // RowResult is read after SearchInit, so the label shows the row that lookup resolved.
            // A null row leaves the label blank. When IsVie is true the ten_kh column is used,
            // otherwise ten_kh2.
            lblNameCustomer.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            txtNgay_bc.Focus();
            #region Tra cứu

            GridSearch.SetReadonly(true);
            #endregion Tra cứu
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Filter dialog that collects a date range, unit code, tax code and data-source choice before the
 * report loads. Form_Loaded fills the fields from StartUp's static values. ConfirmGridView_OnOk
 * checks the dates and closes the dialog with DialogResult true. StartUp then reads the controls
 * back after ShowDialog returns.
 */
using Infragistics.Windows.Editors;
using JalroTra;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace POBKDNRuiRo
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        #region Contructor

        public FrmLoc()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtMaSoThue.Text = StartUp.So_ct1;
            this.txtLayDuLieu.Text = StartUp.So_ct2;
            this.txtMa_dvcs.Text = StartUp.Ma_dvcs;
            this.txtMa_dvcs.SearchInit();
            // The handler is called directly with null arguments, which it never reads, so the
            // unit name label is filled as soon as the form loads.
            this.txtMa_dvcs_LostFocus(null, null);
            // This runs at Background priority, after the rest of the load work. The text set here
            // replaces the So_ct2 value assigned above, and the mask matches the two choices
            // StartUp recognizes.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                this.txtNgay_ct1.Focus();
                this.txtLayDuLieu.Text = StartUp.HOA_DON_DAU_VAO;
                this.txtLayDuLieu.InputMask = "1,2";
            }), DispatcherPriority.Background);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A blank choice falls back to HOA_DON_DAU_VAO, so StartUp is never handed an empty
            // source.
            if (this.txtLayDuLieu.Text.Trim() == "") this.txtLayDuLieu.Text = StartUp.HOA_DON_DAU_VAO;
            if (!this.txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!"
                   , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct1.Focus();

                return;
            }

            if (!this.txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(830, 
                    "Ngày kết thúc không hợp lệ!"
                  , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct2.Focus();

                return;
            }
            // If both dates are valid but out of order, for example 31 Jan to 1 Jan, the dialog
            // stays open with the end date selected.
            if (this.txtNgay_ct1.dValue > this.txtNgay_ct2.dValue)
            {
                ExMessageBox.Show(835, 
                    "Ngày lọc chứng từ không hợp lệ!"
                   , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct2.Focus();
                this.txtNgay_ct2.SelectAll();
                return;
            }

            this.DialogResult = true;
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            // RowResult is the row found for the unit code. Language "V" shows ten_dvcs, any other
            // language shows ten_dvcs2, and no row clears the label.
            if (this.txtMa_dvcs.RowResult != null)
                this.lblTen_dvcs.Text = JalroTra.StartupBase.M_LAN.
                    Equals("V") ? this.txtMa_dvcs.RowResult["ten_dvcs"].ToString() : this.txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            else this.lblTen_dvcs.Text = "";
        }
        #endregion
    }
}

/*
 * Dialog for entering depreciation amounts. On load it focuses the straight amount box, selects
 * its text and gives all three amount boxes one shared format. It also fills the asset and
 * department names from their lookups. Leaving the straight amount box recomputes the remaining
 * amount from the bound row, and OK closes the dialog with IsCancel cleared.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Input;

using DalnoLio;
using static DalnoLio.Sys;
using SmReport4;
using SysLib;
using LorlaNor;

namespace AccountingPeriodFilters
{
    /// <summary>
    /// Interaction logic for DepreciationFilter.xaml
    /// </summary>
    public partial class DepreciationFilter : FormFilter
    {
        public DepreciationFilter()
        {
            InitializeComponent(); 
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // IsCancel is cleared before DialogResult is set, because setting DialogResult closes
            // the dialog.
            IsCancel = false;
            DialogResult = true;
        }

        private void FrmFaXoakhF3_Loaded(object sender, RoutedEventArgs e)
        {
            straightAmountBox.Focus();
            // Selection is queued at background priority so it runs after the pending focus and
            // layout work.
            periodAmountBox.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { straightAmountBox.SelectAll(); }));

            var format = straightAmountBox.Format = remainingAmountBox.Format = periodAmountBox.Format = Option.M_IP_TIEN;

            txtSo_the_ts.SearchInit();
            // The handlers are called directly with null arguments so the name boxes are filled
            // for values already present when the form opens.
            txtSo_the_ts_LostFocus(txtSo_the_ts, null);
            txtMa_bpsd.SearchInit();
            txtMa_bpsd_PreviewLostFocus(txtMa_bpsd, null);
        }
        private void txtSo_the_ts_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var t = sender as AutoCompleteTextBox;
            if (t.RowResult != null) txtTen_ts.Text = t.RowResult[IsVie ? "ten_ts" : "ten_ts2"].ToString();
            else txtTen_ts.Text = "";
        }
        private void txtMa_bpsd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var t = sender as AutoCompleteTextBox;
            if (t.RowResult != null) txtTen_bpsd.Text = t.RowResult[IsVie ? "ten_bpts" : "ten_bpts2"].ToString();
            else txtTen_bpsd.Text = "";
        }
        private void txtgt_kh_dc_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The remaining amount is gt_cl0 from the first row of the bound DataView, minus
            // straight, plus period. For example, 1000 - 300 + 50 gives 750. Nothing is recomputed
            // while the straight box is empty.
            if (straightAmountBox.Value != System.DBNull.Value) remainingAmountBox.Value = Convert.ToDecimal((DataContext as System.Data.DataView)[0]["gt_cl0"]) - straightAmountBox.nValue + periodAmountBox.nValue;
        }
    }
}

/*
 * Enters one pause period, a from date and a to date, and checks it against the existing periods
 * in TamdungSource. OK first requires both dates and an order in which the from date is not after
 * the to date. It then tests the period against every other non-deleted row, with ActiveRow naming
 * the row being edited, or null for a new one. Only when all checks pass does it return a true
 * dialog result, and Cancel closes with false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Data;


using System.Windows.Threading;


 
using System.Data.SqlClient;
 
 
using SmDefine;

namespace FATSCD
{
    /// <summary>
    /// Interaction logic for frmTamdung.xaml
    /// </summary>
    public partial class FrmTamdung : Form
    {
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Existing periods to check against; rows marked deleted are ignored.
        /// </summary>
        internal DataView TamdungSource { get; set; }
        /// <summary>
        /// The row being edited, or null when adding a period; the edited row is left out of the
        /// overlap checks.
        /// </summary>
        public DataRowView ActiveRow { get; set; }

        public FrmTamdung()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }

       

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtngay_thoi_kh1.Value == null || txtngay_thoi_kh1.Value == DBNull.Value)
            {
                ExMessageBox.Show(340, "Chưa vào từ ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh1.Focus();
            }
            else if (txtngay_thoi_kh2.Value == null || txtngay_thoi_kh2.Value == DBNull.Value)
            {
                ExMessageBox.Show(342, "Chưa vào đến ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh2.Focus();
            }
            else if (txtngay_thoi_kh1.dValue > txtngay_thoi_kh2.dValue)
            {
                ExMessageBox.Show(3456, "Từ ngày đến ngày không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh2.Focus();
            }
            else
            {
                // A lazy query, evaluated again by each Any below.
                var rows = TamdungSource.Cast<DataRowView>().Where(
                    r => r.Row.RowState != DataRowState.Deleted &&
                    (ActiveRow == null || ActiveRow != r));
                // A new period must start after every existing period ends: if a period ends on 10
                // Jan, a new start of 10 Jan is rejected and 11 Jan passes.
                if (ActiveRow == null && TamdungSource.Count > 0 &&
                    rows.Any(x => ((DateTime)x["ngay_thoi_kh2"] >= txtngay_thoi_kh1.dValue)))
                {
                    ExMessageBox.Show(3057, "Từ ngày đến ngày không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_thoi_kh1.Focus();
                }
                else if (ActiveRow != null && TamdungSource.Count > 0 &&
                (rows.Where(r => int.Parse(r["id"].ToString()) < int.Parse(ActiveRow["id"].ToString())).Any(x => ((DateTime)x["ngay_thoi_kh2"] >= txtngay_thoi_kh1.dValue)) ||
                 rows.Where(r => int.Parse(r["id"].ToString()) > int.Parse(ActiveRow["id"].ToString())).Any(x => ((DateTime)x["ngay_thoi_kh1"] <= txtngay_thoi_kh2.dValue))))
                {
                    ExMessageBox.Show(3057, "Từ ngày đến ngày không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_thoi_kh1.Focus();
                }
                else
                {
                    IsCancel = false;
                    DialogResult = true;
                 }
            }
        }
       
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Closes with a false result and skips all validation.
            DialogResult = false;
            Close();
        }
        public ActionTask Mode { get; set; }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtngay_thoi_kh1.Focus();
            FormInEditMode.IsEditMode = Mode != SmDefine.ActionTask.View;
            IsCancel = Mode != SmDefine.ActionTask.View;
            // The button change and the focus are both queued at Background priority so they run
            // after the pending load work.
            if (Mode == ActionTask.View)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = 1; // ButtonType.CancelOnly
                    grdOk.pnlButton.btnOk.Focus();
                }), DispatcherPriority.Background);
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using SmDefine;
using Infragistics.Windows.Editors;

namespace GALMEVAN
{
    /// <summary>
    /// Decrease of the asset (giam tai san): the caller hands a copy of the card (DataContext, a
    /// DataTable) and reads ma_giam_ts, ngay_giam, ngay_kh1, so_ct and ly_do_giam back after OK.
    /// </summary>
    public partial class FrmGiamts : Form
    {
        private EditModeBindingObject FormInEditMode;
        public FrmGiamts()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            txtma_giam_ts.SetFocus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View mode skips validation, so Ok then closes with a true result.
            if (Mode != ActionTask.View && !CheckValid()) return;

            IsCancel = false;
            DialogResult = true;
        }

        /// <summary>
        /// Requires DataContext to be a DataTable with at least one row; only the first row is read
        /// and written.
        /// </summary>
        private DataRow Data
        {
            get
            {
                var dt = DataContext as DataTable;
                return dt.Rows[0];
            }
        }

       

        public ActionTask Mode { get; set; }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            FormInEditMode.IsEditMode = Mode != SmDefine.ActionTask.View;
            IsCancel = Mode != SmDefine.ActionTask.View;

            // Calling the handler directly fills the name for the code loaded from the data; it
            // ignores both arguments.
            txtma_giam_ts.SearchInit();
            txtma_giam_ts_PreviewLostFocus(null, null);

            txtso_ct.Text = txtso_ct.Text.Trim();
            if (Mode == ActionTask.View)
            {
                grdOk.ButtonType = 1; // ButtonType.CancelOnly
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Mode == SmDefine.ActionTask.View) grdOk.pnlButton.btnOk.Focus();
                }), DispatcherPriority.Background);
            }
            else
                txtma_giam_ts.SetFocus();
        }

        private void txtma_giam_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty name is shown when the code matches nothing, so no stale name is left
            // showing.
            tblten_giam_ts.Text = (txtma_giam_ts.RowResult == null) ? "" : JalroTra.StartupBase.IsVie ? txtma_giam_ts.RowResult["ten_tg_ts"].ToString() : txtma_giam_ts.RowResult["ten_tg_ts2"].ToString();
        }

        private void txtngay_giam_LostFocus(object sender, RoutedEventArgs e)
        {
            // Fills only an empty end date, so a date the user typed is never overwritten.
            if (txtngay_kh1.Value == null && txtngay_giam.Value != null && txtngay_giam.IsValueValid)
                txtngay_kh1.Value = txtngay_giam.Value;
        }

       

         
        private bool CheckValid()
        {
            if (txtngay_giam.Value == null || txtngay_giam.Value == DBNull.Value || !txtngay_giam.IsValueValid)
            {
                ExMessageBox.Show(495, "Ngày giảm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_giam.Focus();
                return false;
            }
            if (txtngay_kh1.Value == null || txtngay_kh1.Value == DBNull.Value || !txtngay_kh1.IsValueValid)
            {
                ExMessageBox.Show(495, "Ngày kết thúc khấu hao không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_kh1.Focus();
                return false;
            }
            DateTime dttk = txtngay_giam.dValue;
            // ngay_mua must hold a DateTime; a DBNull there fails the cast.
            DateTime dt = (DateTime)Data["ngay_mua"];
            // A reduction on the purchase day itself passes.
            if (dttk.CompareTo(dt) < 0)
            {
                ExMessageBox.Show(485, "Ngày giảm tài sản phải sau ngày mua!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtngay_giam.Focus();
                return false;
            }
            // Year*13+Month gives each year-month its own number because Month never exceeds 12.
            // For example, March 2024 is 26315 and April 2024 is 26316. Only the month must match,
            // so the end date may fall before the reduction day.
            if (txtngay_kh1.dValue.Year * 13 + txtngay_kh1.dValue.Month != txtngay_giam.dValue.Year * 13 + txtngay_giam.dValue.Month)
            {
                ExMessageBox.Show(495, "Ngày kết thúc khấu hao phải thuộc tháng giảm!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_kh1.Focus();
                return false;
            }
            return true;
        }
    }
}

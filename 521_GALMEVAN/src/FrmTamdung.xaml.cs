/*
 * Dialog for entering one range from txtngay_thoi_kh1 to txtngay_thoi_kh2, which must not collide
 * with the other rows of table 4 in StartUpTrans.DsTrans before OK succeeds. The caller sets
 * ActiveRow to null for a new range or to the row being edited, and this chooses which overlap
 * rule ConfirmGridView_OnOk applies. Form_Loaded sets edit state and IsCancel from Mode, so Mode
 * must be set before the form loads.
 */
using System;
using System.Data;
using System.Linq;
using LorlaNor;
using SmVoucherLib;
using System.Windows;
using JalroTra;
using SmDefine;

namespace GALMEVAN
{
    /// <summary>
    /// Interaction logic for FrmTamdung.xaml
    /// </summary>
    public partial class FrmTamdung : Form
    {
        private EditModeBindingObject FormInEditMode;
        public FrmTamdung()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }

        /// <summary>
        /// The edited row is left out of the comparison rows, and its id splits the remaining rows
        /// into earlier and later ones.
        /// </summary>
        public DataRowView ActiveRow { get; set; }
        /// <summary>
        /// Checks run in order and stop at the first failure, each showing a message and focusing
        /// the box to correct. Only a complete, ordered range that fits between its neighbours
        /// clears IsCancel and sets DialogResult true.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtngay_thoi_kh1.Value == null || txtngay_thoi_kh1.Value == DBNull.Value)
            {
                ExMessageBox.Show(340, StartupBase.SysObj, "Chưa vào từ ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh1.Focus();
            }
            else if (txtngay_thoi_kh2.Value == null || txtngay_thoi_kh2.Value == DBNull.Value)
            {
                ExMessageBox.Show(342, StartupBase.SysObj, "Chưa vào đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh2.Focus();
            }
            else if (txtngay_thoi_kh1.dValue > txtngay_thoi_kh2.dValue)
            {
                // Reached only when the from date is after the to date; equal dates pass.
                ExMessageBox.Show(3456, StartupBase.SysObj, "Từ ngày đến ngày không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh2.Focus();
            }
            else
            {
                var dtlist = StartUpTrans.DsTrans.Tables[4];
                // Deferred query, re-evaluated by each Any below: all non-deleted rows other than
                // ActiveRow's.
                var rows = from DataRow r in dtlist.Rows where r.RowState != DataRowState.Deleted && (ActiveRow == null || ActiveRow.Row != r) select r;
                
                // A new range must start after every other range ends. E.g. a row ending on day 10
                // rejects a new from day of 10 or earlier and accepts 11.
                if (ActiveRow == null && dtlist.Rows.Count > 0 && rows.Any(x => (DateTime)x["ngay_thoi_kh2"] >= txtngay_thoi_kh1.dValue))
                {
                    ExMessageBox.Show(3057, StartupBase.SysObj, "Từ ngày đến ngày không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_thoi_kh1.Focus();
                }
                else if (ActiveRow != null && dtlist.Rows.Count > 0 && ((rows.Where(r=>int.Parse(r["id"].ToString())<int.Parse(ActiveRow["id"].ToString()))).Any(x => (DateTime)x["ngay_thoi_kh2"] >= txtngay_thoi_kh1.dValue) || (rows.Where(r=>int.Parse(r["id"].ToString())>int.Parse(ActiveRow["id"].ToString()))).Any(x => (DateTime)x["ngay_thoi_kh1"] <= txtngay_thoi_kh2.dValue)))
                {
                    // An edited range must start after rows with a smaller id end and finish
                    // before rows with a larger id start, with ids parsed from text. E.g. editing
                    // id 2 between id 1 (days 1-10) and id 3 (days 20-30) accepts only days 11-19.
                    ExMessageBox.Show(3057, StartupBase.SysObj, "Từ ngày đến ngày không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_thoi_kh1.Focus();
                }
                else
                {
                    IsCancel = false;
                    DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Closes with DialogResult false and leaves IsCancel as Form_Loaded set it.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public ActionTask Mode { get; set; }
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtngay_thoi_kh1.Focus();
            FormInEditMode.IsEditMode = (Mode != ActionTask.View);
            IsCancel = (Mode != ActionTask.View);

            // In View mode, OK is reconfigured and focused at Background priority, after work
            // queued during loading; other modes keep the focus requested on txtngay_thoi_kh1.
            if (Mode == ActionTask.View)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = 0;
                    grdOk.pnlButton.btnOk.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background, new object[0]);
            }
        }
    }
}

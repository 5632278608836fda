using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using SmDefine;

namespace FXCC
{
    /// <summary>
    /// The pause (tạm dừng phân bổ) of a tool, opened from StartUp.BrowseCommands.cs with Source (the tool's
    /// pause rows) and, for an edit, ActiveRow. The caller reads the dates and the reason from the
    /// boxes; OK first checks that both dates are given, in order, and do not overlap another pause.
    /// </summary>
    public partial class FrmTamdung : Form
    {
        private EditModeBindingObject FormInEditMode;
        public DataTable Source { get; set; }
        public DataRowView ActiveRow { get; set; }
        public ActionTask Mode { get; set; }

        public FrmTamdung()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Mode == ActionTask.View)
            {
                DialogResult = true;
                return;
            }
            if (txtngay_thoi_kh1.Value == null || txtngay_thoi_kh1.Value == DBNull.Value)
            {
                ExMessageBox.Show(340, "Chưa vào từ ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh1.Focus();
                return;
            }
            if (txtngay_thoi_kh2.Value == null || txtngay_thoi_kh2.Value == DBNull.Value)
            {
                ExMessageBox.Show(342, "Chưa vào đến ngày!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh2.Focus();
                return;
            }
            if (txtngay_thoi_kh1.dValue > txtngay_thoi_kh2.dValue)
            {
                ExMessageBox.Show(3456, "Từ ngày đến ngày không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_thoi_kh2.Focus();
                return;
            }
            if (Source != null)
            {
                // Another pause of the tool (not the row being edited) may not share a day with this one.
                var others = Source.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted &&
                    (ActiveRow == null || r != ActiveRow.Row) &&
                    r["ngay_thoi_kh1"] != DBNull.Value && r["ngay_thoi_kh2"] != DBNull.Value);
                if (others.Any(r => (DateTime)r["ngay_thoi_kh1"] <= txtngay_thoi_kh2.dValue &&
                                    (DateTime)r["ngay_thoi_kh2"] >= txtngay_thoi_kh1.dValue))
                {
                    ExMessageBox.Show(3057, "Từ ngày đến ngày không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_thoi_kh1.Focus();
                    return;
                }
            }
            IsCancel = false;
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtngay_thoi_kh1.Focus();
            FormInEditMode.IsEditMode = Mode != ActionTask.View;
            IsCancel = Mode != ActionTask.View;
            if (Mode == ActionTask.View)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = ConfirmButtonType.Ok;
                    grdOk.pnlButton.btnOk.Focus();
                }), DispatcherPriority.Background);
        }
    }
}

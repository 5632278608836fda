/*
 * A filter dialog for a warning-type report. The constructor fills the type, account, customer,
 * item and lot fields from StartUp's static values. The OK handler checks the type and unit code,
 * then writes the trimmed field values back to StartUp and closes with DialogResult true. Each
 * LostFocus handler copies the looked-up row's name into a label, using the Vietnamese or the
 * secondary column according to IsVie. The lot lookup is limited to the item code entered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using SmReport4;

namespace Selmetra
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport4.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            // StartUp.Loai holds a 1-based number, so a Loai of "2" selects index 1.
            cbLoai.SelectedIndex = Sys.Data.TryToInt(StartUp.Loai) - 1;
            txtTk.Text = StartUp.Tk;
            txtMa_kh.Text = StartUp.Ma_kh;
            txtMa_vt.Text = StartUp.Ma_vt;
            txtMa_lot.Text = StartUp.Ma_lot;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is called directly, with null arguments, so the unit name label is
            // filled before the user touches the field.
            txtMa_dvcs_LostFocus(null, null);
            cbLoai.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An index of -1 means no warning type is chosen.
            if(cbLoai.SelectedIndex < 0)
            {
                ExMessageBox.Show(100, "Chưa chọn loại cảnh báo.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbLoai.Focus();
            }
            else if (txtMa_dvcs.Text.Trim() == "" || !txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(102, "Mã đơn vị cơ sở không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_dvcs.SetFocus();
            } else
            {
                // Loai is written back from the combo's Value and not from its index. The two need
                // to match the 1-based numbering used in the constructor.
                StartUp.Loai = cbLoai.Value.ToString();
                StartUp.Ma_dvcs = txtMa_dvcs.Text.Trim();
                StartUp.Tk = txtTk.Text.Trim();
                StartUp.Ma_kh = txtMa_kh.Text.Trim();
                StartUp.Ma_vt = txtMa_vt.Text.Trim();
                StartUp.Ma_lot = txtMa_lot.Text.Trim();
                // Setting DialogResult closes the dialog and reports success to the caller.
                this.DialogResult = true;
            }
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk.RowResult == null) lbTen_tk.Text = "";
            else
            {
                // With IsVie true the label shows ten_tk, and otherwise ten_tk2. The same pattern
                // holds in the other LostFocus handlers.
                lbTen_tk.Text = txtTk.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
            }
        }

        /// <summary>
        /// When no row has been looked up, for example for an empty or unknown code, the label is
        /// cleared.
        /// </summary>
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_dvcs.RowResult == null) lbTen_dvcs.Text = "";
            else
            {
                lbTen_dvcs.Text = txtMa_dvcs.RowResult[IsVie ? "ten_dvcs" : "ten_dvcs2"].ToString();
            }
        }

        private void txtMa_lot_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_lot.RowResult == null) lbTen_lot.Text = "";
            else
            {
                lbTen_lot.Text = txtMa_lot.RowResult[IsVie ? "ten_lot" : "ten_lot2"].ToString();
            }
        }

        private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_vt.RowResult == null) lbTen_vt.Text = "";
            else
            {
                lbTen_vt.Text = txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
            }
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_kh.RowResult == null) lbTen_kh.Text = "";
            else
            {
                lbTen_kh.Text = txtMa_kh.RowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
            }
        }

        private void txtMa_lot_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty item code removes the lot filter. Otherwise single quotes are doubled for
            // the filter expression, so the item A'B gives ma_vt = 'A''B'.
            if (txtMa_vt.Text.Trim() == "") txtMa_lot.FilterAdd = "";
            else txtMa_lot.FilterAdd = $"ma_vt = '{txtMa_vt.Text.Trim().Replace("'", "''")}'";
        }
    }
}

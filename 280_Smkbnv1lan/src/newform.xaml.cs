/*
 * An edit dialog for one reminder row, bound as a DataRowView through DataContext. The mode given
 * to the constructor sets editability, the Cancel button and the OK button layout. The Loaded
 * handler then sets the title and focus, and for Add or Copy it fills default columns. The module
 * and menu lookups copy names and sequence numbers into the row. They clear those columns when
 * there is no match. The menu lookup is filtered by the chosen module. OK validates and returns
 * true, except in View mode, which returns false.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using DalnoLio;
using SmDefine;
using SmDialogs;
using SysLib;

namespace Smkbnv1lan
{
    /// <summary>
    /// Interaction logic for newform.xaml
    /// </summary>
    public partial class newForm
    {
        public ActionTask Mode { get; set; }
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Stays null until Loaded runs. The lookup handlers return early while it is null, so they
        /// don't write to the row too soon.
        /// </summary>
        private DataRowView r = null;

        public newForm(ActionTask mode)
        {
            InitializeComponent();
            Mode = mode;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            FormInEditMode.IsEditMode = !(Mode == ActionTask.View);
            IsCancel = (Mode != ActionTask.View);
            if (Mode == ActionTask.View) ConfirmGV.ButtonType = 1;
            cboCount.ItemsSource = StartUp.GetList(1, 31);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            r = DataContext as DataRowView;
            switch (Mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    // Add and Copy share the same defaults: id -1, type "1LAN", the reminder flag
                    // set to 1, and the trimmed current unit code.
                    Title = IsVie ? "Them nhac viec" : "Add reminder";
                    r["id"] = -1;
                    r["loai"] = "1LAN";
                    r["co_nhac_viec"] = 1;
                    r["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs.Trim();
                    txtNhac_viec.Focus();
                    break;
                case ActionTask.Edit:
                    Title = IsVie ? "Sua nhac viec" : "Edit reminder";
                    // In Edit mode, focus goes to the reminder text only for "1LAN" rows. Other
                    // types start on the txtGc_nhac_viec field.
                    if (r["loai"].ToString() == "1LAN") txtNhac_viec.Focus();
                    else txtGc_nhac_viec.Focus();
                    break;
                case ActionTask.View:
                    Title = IsVie ? "Xem nhac viec" : "View reminder";
                    ConfirmGV.pnlButton.btnOk.Focus(); 
                    break;
            }
            txtMenu.SearchInit();
            txtMenu_PreviewLostFocus(null, null);
            txtPhan_he.SearchInit();
            // Resetting the changed flag before calling the handler stops it from treating the
            // loaded module as a new choice. Otherwise it would clear the saved menu id.
            txtPhan_he.IsDataChanged = false;
            txtPhan_he_PreviewLostFocus(null, null);
        }

        private bool CheckValid()
        {
            if (txtNhac_viec.Text.Trim() == "")
            {
                ExMessageBox.Show(10, "Chưa vào nội dung nhắc việc.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhac_viec.Focus();
                return false;
            }
            if (!txtNgay_nv.IsValueValid)
            {
                ExMessageBox.Show(11,"Ngày nhắc việc không hợp lệ.",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                txtNgay_nv.Focus();
                return false;
            }
            // A date can be valid yet blank, so a missing date is rejected as a separate case.
            if (txtNgay_nv.Value == null || txtNgay_nv.Value == DBNull.Value)
            {
                ExMessageBox.Show(12, "Chưa vào ngày nhắc việc.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_nv.Focus();
                return false;
            }

            // A menu id is required only when a module is filled in. Both fields may be left
            // blank.
            if (txtPhan_he.Text.Trim() != "" && txtMenu.Text.Trim() == "")
            {
                ExMessageBox.Show(13,"Chưa vào menu id!",MessageBoxButton.OK,MessageBoxImage.Asterisk,MessageBoxResult.OK);
                txtMenu.SetFocus();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In View mode OK closes with DialogResult false, so the caller sees the same result
            // as Cancel.
            if (Mode == ActionTask.View)
            {
                IsCancel = false;
                DialogResult = false;
            }
            else
            {
                if (!CheckValid()) return;
                IsCancel = false;
                DialogResult = true;
            }
        }

        private void txtMenu_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMenu.RowResult == null)
            {
                // With no menu match, the row's menu names are cleared and stt_menu is reset to 0.
                // The label is cleared only once the row exists.
                if (r == null) return;
                tblTen_menu.Text = "";
                r["bar"] = "";
                r["bar2"] = "";
                r["stt_menu"] = 0;
            }
            else
            {
                // The label follows the language and shows bar or bar2. The row always receives
                // both columns.
                tblTen_menu.Text = txtMenu.RowResult[IsVie ? "bar" : "bar2"].ToString();
                if (r == null) return;
                r["bar"] = txtMenu.RowResult["bar"];
                r["bar2"] = txtMenu.RowResult["bar2"];
                r["stt_menu"] = txtMenu.RowResult["stt"];
            }
        }

        private void btnusers_Click(object sender, RoutedEventArgs e)
        {
            txtUser.Text = Func.GetUserNames(txtUser.Text.Trim());
        }

        private void txtNgay_nv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_nv.Value == null || txtNgay_nv.Value == DBNull.Value) return;
            // Once a date is entered, the count defaults to the first item if none is chosen yet.
            if (cboCount.SelectedIndex < 0) cboCount.SelectedIndex = 0;
        }

        private void txtPhan_he_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtPhan_he.RowResult == null)
            {
                if (r == null) return;
                txtMenu.Text = "";
                tblTen_ph.Text = "";
                r["stt_ph"] = 0;
                r["ten_ph"] = "";
                r["ten_ph2"] = "";
            }
            else
            {
                tblTen_ph.Text = txtPhan_he.RowResult[IsVie? "ten_ph":"ten_ph2"].ToString();
                if (r == null) return;
                // Choosing a different module clears the menu id, because the old menu may not
                // belong to the new module's filtered list.
                if (txtPhan_he.IsDataChanged) txtMenu.Text = "";
                r["ten_ph"] = txtPhan_he.RowResult["ten_ph"];
                r["ten_ph2"] = txtPhan_he.RowResult["ten_ph2"];
                r["stt_ph"] = txtPhan_he.RowResult["stt"];
            }
        }

        private void txtMenu_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            string s = txtPhan_he.Text.Trim();
            // The menu lookup is limited to the typed module, with single quotes doubled for the
            // filter literal. For example, A'B becomes ma_phan_he = 'A''B'. A blank module removes
            // the filter.
            if (s == "") txtMenu.FilterAdd = "";
            else txtMenu.FilterAdd = string.Format("ma_phan_he = '{0}'", s.Replace("'", "''"));
        }
    }
}

/*
 * A dialog for adding, copying, editing or viewing one reminder stored in a DataRowView given as
 * DataContext. The row's four repeat flags pick one of four mutually exclusive repeat checkboxes.
 * Each checkbox has its own group of day/count/month combos, and Check and UnSelected keep only
 * that group's selections. The two lookup boxes for module and menu copy their lookup results into
 * the row when focus leaves them. The menu lookup is also filtered by the chosen module. On OK,
 * CheckValid gates the save, then GetNgay turns the active group's combos into the three numeric
 * row fields.
 */
using DalnoLio;
using static DalnoLio.Sys;
using SmDefine;
using SmDialogs;
using TalraLix;
using SysLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;

namespace Smkbnvdk
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {
        /// <summary>
        /// Resource object whose IsEditMode is true in every mode except View.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        public ActionTask Mode { get; set; }
        /// <summary>
        /// The bound reminder row, set in newForm_Loaded; handlers that run before then see null
        /// and skip writing to it.
        /// </summary>
        DataRowView r = null;
        /// <summary>
        /// The four repeat-type checkboxes, in the order Tuan, Thang, Quy, Nam, which is also the
        /// order that decides a tie in newForm_Loaded.
        /// </summary>
        CheckBox[] lstBox = null;
        /// <summary>
        /// All ten repeat combos across the four groups; UnSelected clears each one not in the
        /// active group.
        /// </summary>
        XamComboEditor[] combos = null;
        public newForm(ActionTask mode)
        {
            InitializeComponent();
            this.Mode = mode;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            FormInEditMode.IsEditMode = !(Mode == ActionTask.View);

            // IsCancel starts true for editable modes and is cleared only when OK closes the
            // dialog.
            IsCancel = !(Mode == ActionTask.View);
            if (Mode == ActionTask.View) ConfirmGV.ButtonType = 1; // was ConfirmGridView.Button_Type.Ok (one button)
            lstBox = new CheckBox[] { chkTuan, chkThang, chkQuy, chkNam };
            combos = new XamComboEditor[] { cboThungayTuan, cboSongayTuan, cboThungayThang, cboSongayThang, cboThungayQuy, cboSongayQuy,
                cboThungayNam, cboSongayNam , cboThangQuy ,cboThangNam};

            // Lists are built for 1–6 here, days 1–31 and months 1–12 below; Check maps a stored
            // value v to index v - 1.
            cboSongayTuan.ItemsSource = StartUp.GetList(1, 6);
            cboThungayThang.ItemsSource = StartUp.GetList(1, 31);
            cboSongayThang.ItemsSource = StartUp.GetList(1, 31);
            cboThungayQuy.ItemsSource = StartUp.GetList(1, 31);
            cboSongayQuy.ItemsSource = StartUp.GetList(1, 31);
            cboThangQuy.ItemsSource = StartUp.GetList(1, 12);
            cboThungayNam.ItemsSource = StartUp.GetList(1, 31);
            cboSongayNam.ItemsSource = StartUp.GetList(1, 31);
            cboThangNam.ItemsSource = StartUp.GetList(1, 12);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Add and Copy both get id -1 and the current unit code; only Add resets the numbers
            // and the reminder flag, so Copy keeps the values copied from the source row.
            r = this.DataContext as DataRowView;
            switch (Mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    {
                        this.Title = IsVie ? "Them nhac viec" : "Add reminder";
                        r["id"] = -1;
                        r["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs.Trim();
                        if (Mode == ActionTask.Add)
                        {
                            r["thu_ngay"] =  r["so_ngay"]  =  1;
                            r["co_nhac_viec"] = 1;
                        }
                        txtNhac_viec.Focus();
                    }
                    break;
                case ActionTask.Edit:
                    {
                        this.Title = IsVie ? "Sua nhac viec" : "Edit reminder";
                        txtNhac_viec.Focus();
                    }
                    break;
                case ActionTask.View:
                    {
                        this.Title = IsVie ? "Xem nhac viec" : "View reminder";
                        ConfirmGV.pnlButton.btnCancel.Focus();
                    }
                    break;
            }

            bool theo_tuan   = Sys.Data.ToBool(r["theo_tuan"]);
            bool theo_thang  = Sys.Data.ToBool(r["theo_thang"]);
            bool theo_quy    = Sys.Data.ToBool(r["theo_quy"]);
            bool theo_nam    = Sys.Data.ToBool(r["theo_nam"]);

            // With no repeat flag set, Check(null) just unchecks every box. With several set, each
            // later Check clears the earlier ones, so the last in Tuan, Thang, Quy, Nam order
            // wins.
            if (!theo_tuan && !theo_thang && !theo_quy && !theo_nam) Check(null);
            if (theo_tuan) Check(chkTuan); if (theo_thang) Check(chkThang);
            if (theo_quy) Check(chkQuy); if (theo_nam) Check(chkNam);

            // The lost-focus handlers are called directly with null arguments so the name labels
            // and row fields are filled from codes already loaded.
            txtMenu.SearchInit();
            txtMenu_PreviewLostFocus(null, null);

            txtPhan_he.SearchInit();
            // Clearing IsDataChanged first stops txtPhan_he_PreviewLostFocus from blanking the
            // menu code that was just loaded.
            txtPhan_he.IsDataChanged = false;
            txtPhan_he_PreviewLostFocus(null, null);
        }

        /// <summary>
        /// Checks only chk and unchecks the other boxes, which makes the boxes act as a single
        /// choice. It then shows the row's values in chk's combo group and clears every other
        /// group.
        /// </summary>
        void Check(CheckBox chk)
        {
            if (r == null) return;
            foreach (var box in lstBox) box.IsChecked = box == chk;
            if (chk == null) return;
            // Out-of-range values are reset to 1 in the row itself. For example, thu_ngay 0
            // becomes 1 and selects index 0; so_ngay 3 selects index 2.
            int thu_ngay = Sys.Data.ToInt(r["thu_ngay"]); if (thu_ngay <= 0 || thu_ngay > 31) r["thu_ngay"] = thu_ngay = 1;
            int so_ngay = Sys.Data.ToInt(r["so_ngay"]); if (so_ngay <= 0 || so_ngay > 31) r["so_ngay"] = so_ngay = 1;
            int trong_thang = Sys.Data.ToInt(r["trong_thang"]); if (trong_thang <= 0 || trong_thang > 12) r["trong_thang"] = trong_thang = 1;
            switch (chk.Name)
            {
                case "chkTuan": cboThungayTuan.SelectedIndex = thu_ngay - 1; cboSongayTuan.SelectedIndex = so_ngay - 1; UnSelected(cboThungayTuan, cboSongayTuan); break;
                case "chkThang": cboThungayThang.SelectedIndex = thu_ngay - 1; cboSongayThang.SelectedIndex = so_ngay - 1; UnSelected(cboThungayThang, cboSongayThang); break;
                case "chkQuy": cboThungayQuy.SelectedIndex = thu_ngay - 1; cboSongayQuy.SelectedIndex = so_ngay - 1; cboThangQuy.SelectedIndex = trong_thang - 1; UnSelected(cboThungayQuy, cboSongayQuy, cboThangQuy); break;
                case "chkNam": cboThungayNam.SelectedIndex = thu_ngay - 1; cboSongayNam.SelectedIndex = so_ngay - 1; cboThangNam.SelectedIndex = trong_thang - 1; UnSelected(cboThungayNam, cboSongayNam, cboThangNam); break;
            }
        }

        /// <summary>
        /// Combos are compared by reference; an explicit null array leaves every combo untouched.
        /// </summary>
        private void UnSelected(params XamComboEditor[] notthese)
        {
            if (notthese == null) return;
            foreach (var box in combos)
            {
                if (notthese.Contains(box)) continue;
                box.SelectedIndex = -1;
            }
        }
     

        /// <summary>
        /// Runs the checks in order and stops at the first failure: content text, valid module
        /// code, a menu when a module is given, a chosen repeat type, then a positive thu_ngay from
        /// the row. It shows one message and returns false.
        /// </summary>
        bool CheckValid()
        {
            bool ok = true;

            if (txtNhac_viec.Text.Trim() == "")
            {
                ExMessageBox.Show(1000, "Chưa vào nội dung nhắc việc!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                txtNhac_viec.Focus();
                return false;
            }
            if (txtPhan_he.Text.Trim() != "" && !txtPhan_he.CheckLostFocus())
            {
                ExMessageBox.Show(1100, "Mã phân hệ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                txtPhan_he.SetFocus();
                return false;
            }
            if (txtPhan_he.Text.Trim() != "" && txtMenu.Text.Trim() == "")
            {
                ExMessageBox.Show(1201, "Chưa vào menu id!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                txtMenu.SetFocus();
                return false;
            }

            if (!lstBox.Any(x => x.IsChecked.GetValueOrDefault()))
            {
                ExMessageBox.Show(0012, "Chưa khai báo lặp lại theo tuần/tháng/quý/năm!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return false;
            }
            int thu_ngay = Sys.Data.ToInt(r["thu_ngay"]);
            if (thu_ngay <= 0)
            {
                // Only the first checked box decides the message, since each case returns.
                foreach (var box in lstBox)
                {
                    if (!box.IsChecked.GetValueOrDefault()) continue;
                    switch (box.Name)
                    {
                        case "chkTuan": ExMessageBox.Show(0021, "Chưa khai báo thứ trong tuần lặp lại!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK); return false;
                        case "chkThang": ExMessageBox.Show(0022, "Chưa khai báo ngày của tháng lặp lại!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK); return false;
                        case "chkQuy": ExMessageBox.Show(0023, "Chưa khai báo quý lặp lại!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK); return false;
                        case "chkNam": ExMessageBox.Show(0024, "Chưa khai báo ngày của năm lặp lại!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK); return false;
                    }
                }
            }
            return ok;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In View mode OK just closes the dialog with a false result and saves nothing.
            if (Mode == ActionTask.View) { IsCancel = false; this.DialogResult = false; return; }

            // Row fields are written only after validation passes, so a failed check leaves the
            // row as it was.
            if (!CheckValid()) return;

            (int ngay1, int ngay2, int ngay3) = GetNgay();
            r["content"] = GenContent();
            r["thu_ngay"] =  ngay1;            // ngay1: thứ mấy trong tuần hoac ngay mấy trong tháng/năm/quý
            r["so_ngay"]  = ngay2;             // ngay2: số ngày lặp lại theo tháng/năm/quý
            r["trong_thang"]  = ngay3;             // ngay3: số thứ tự tháng trong quý hoặc lặp trong/những tháng nào của năm

            // IsCancel is cleared before DialogResult is set, because setting DialogResult closes
            // the window.
            IsCancel = false;
            this.DialogResult = true;
        }

        (int,int,int) GetNgay()
        {
            if (chkTuan.IsChecked.GetValueOrDefault()) return (Sys.Data.TryToInt(cboThungayTuan.Value), cboSongayTuan.SelectedIndex + 1,0);
            if (chkThang.IsChecked.GetValueOrDefault()) return (Sys.Data.TryToInt(cboThungayThang.Value), cboSongayThang.SelectedIndex + 1,0);
            if (chkQuy.IsChecked.GetValueOrDefault()) return (Sys.Data.TryToInt(cboThungayQuy.Value), cboSongayQuy.SelectedIndex + 1, cboThangQuy.SelectedIndex + 1);
            if (chkNam.IsChecked.GetValueOrDefault())return (Sys.Data.TryToInt(cboThungayNam.Value), cboSongayNam.SelectedIndex + 1,cboThangNam.SelectedIndex + 1);
            return (1,1,1);
        }

        /// <summary>
        /// With a lookup hit, the label shows bar or bar2 depending on the language, while the row
        /// stores both names and the menu's stt. With no hit, all three are cleared.
        /// </summary>
        private void txtMenu_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMenu.RowResult == null)
            {
                if (r == null) return;
                tblTen_menu.Text = "";
                r["bar"] = "";
                r["bar2"] = "";
                r["stt_menu"] = 0;
            }
            else
            {
                tblTen_menu.Text = txtMenu.RowResult[IsVie ? "bar" : "bar2"].ToString();
                if (r == null) return;
                r["bar"] = txtMenu.RowResult["bar"];
                r["bar2"] = txtMenu.RowResult["bar2"];
                r["stt_menu"] = txtMenu.RowResult["stt"];
            }
        }

        private void txtPhan_he_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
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
                tblTen_ph.Text = txtPhan_he.RowResult[IsVie ? "ten_ph" : "ten_ph2"].ToString();
                if (r == null) return;
                // A changed module clears the menu code, because menu lookups are filtered by
                // module.
                if (txtPhan_he.IsDataChanged) txtMenu.Text = "";
                r["ten_ph"] = txtPhan_he.RowResult["ten_ph"];
                r["ten_ph2"] = txtPhan_he.RowResult["ten_ph2"];
                r["stt_ph"] = txtPhan_he.RowResult["stt"];
            }
        }

        string GenContent()
        {
            string content= "" ;
            return content;
        }

        private void box_Checked(object sender, RoutedEventArgs e)
        {
            Check(sender as CheckBox);
        }

        private void btnusers_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the user list with whatever the picker returns for the current trimmed
            // text.
            txtUser.Text = SmDialogs.Func.GetUserNames(txtUser.Text.Trim());
        }

        private void txtMenu_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Limits the menu lookup to the entered module. Single quotes are doubled for the
            // filter literal, so O'K becomes 'O''K'; an empty module removes the filter.
            var tren = txtPhan_he.Text.Trim();
            if ( tren == "") txtMenu.FilterAdd = "";
            else txtMenu.FilterAdd = string.Format("ma_phan_he = '{0}'", tren.Replace("'", "''")); 
        }

        
    }
}

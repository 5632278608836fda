      /*
       * Shows the account rows of a DetailModel table in an Infragistics grid and lets the user
       * add, edit, delete, choose an account, set a new password or import account details from a
       * protected file. On load the model fills its table, the grid binds to the table's default
       * view, and a background-priority dispatcher call then activates the record flagged IS_CHON
       * = "1". Add and edit open a DetailDialog that shares this same model. Deleting, choosing
       * and importing each work on the shared table through model.Save or DatabaseSetup calls.
       */
      using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Windows.Threading;

using Sm;
using JalroTra;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for UserWindow.xaml
    /// </summary>
    public partial class UserWindow : Form
    {
        /// <summary>
        /// Replaced with a new dialog on each add or edit.
        /// </summary>
        DetailDialog detailDialog;

        /// <summary>
        /// Shared with every DetailDialog this window opens, so their changes land in the same
        /// table the grid shows.
        /// </summary>
        private DetailModel model = new DetailModel();

        public UserWindow()
        {
            InitializeComponent();
        }

        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            model.Load();

            UserGrid.DataContext = model.Data.DefaultView;

            // Background priority runs this after higher-priority dispatcher work, such as the
            // grid building its records from the new DataContext.
            DispatcherOperation Temp = this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
            {
                foreach (Infragistics.Windows.DataPresenter.DataRecord Record in UserGrid.Records)
                {
                    // Every record is checked, so if several rows hold "1", the last one in grid
                    // order stays active.
                    if (Record.Cells["IS_CHON"].Value.ToString().Trim() == "1")
                    {
                        UserGrid.ActiveRecord = Record;
                    }
                }
            }));
        }

        void EditUser()
        {
            // Form sửa thông tin
            detailDialog = new DetailDialog();
            detailDialog.Model = model;
            detailDialog.CurrentStatus = SmDefine.ActionTask.Edit;

            // The DataItem is the grid's DataRowView, so the dialog edits the live row in place.
            detailDialog.DetailGrid.DataContext = (UserGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem;

            detailDialog.ShowDialog();
        }

        void AddUser()
        {
            // Form thêm thong tin
            detailDialog = new DetailDialog();
            detailDialog.Model = model;
            detailDialog.CurrentStatus = SmDefine.ActionTask.Add;

            detailDialog.DetailGrid.DataContext = (UserGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem;
            detailDialog.ShowDialog(); 

            // Rebinding after the modal dialog closes makes the grid show the model's current
            // default view.
            UserGrid.DataContext = model.Data.DefaultView;
        }

        void DeleteUser()
        {
            // The active record's own row is deleted, whatever order the grid shows.
            ((UserGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView).Delete();
            // Delete only marks the row in the table; model.Save stores the change.
            model.Save();
        }

        private void GrdDataSource_KeyUp(object sender, KeyEventArgs e)
        {
            // F3 edits, F4 adds and F8 deletes, but only while the grid has an active data item.
            if (UserGrid.ActiveDataItem == null) return;

            switch (e.Key)
            {
                case Key.F3:
                    EditUser();
                    break;
                case Key.F4:
                    AddUser();
                    break;
                case Key.F8:
                    // Going through the button handler keeps its last-row guard for the keyboard
                    // path too.
                    BtnXoa_Click(null, null);
                    break;
            }
        }

        private void BtnThem_Click(object sender, RoutedEventArgs e)
        {
            if (UserGrid.ActiveRecord == null) return;

            AddUser();
        }

        private void BtnSua_Click(object sender, RoutedEventArgs e)
        {
            if (UserGrid.ActiveRecord == null) return;

            EditUser();
        }

        private void BtnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (UserGrid.ActiveRecord == null) return;

            // Deletion needs at least two visible rows, so the table never becomes empty through
            // this window.
            if (model.Data.DefaultView.Count > 1)
                DeleteUser();
            else
                Sm.SmMessageBox.Show(60, "Không thể xóa tài khoản được. ", "", MessageBoxButton.OK, MessageBoxImage.Information);  
        }

        private void BtnChon_Click(object sender, RoutedEventArgs e)
        {
            if (UserGrid.ActiveRecord == null) return;

            // Only rows whose ID_KHOA_PHONG is 'TQ' are cleared, while the active row gets "1"
            // whatever its ID_KHOA_PHONG; e.g. with A(TQ,"1") and active B(TQ,"0"), A becomes "0"
            // and B becomes "1".
            foreach (DataRow Rw in model.Data.Select("ID_KHOA_PHONG = 'TQ'"))
            {
                Rw["IS_CHON"] = "0";
            }

            ((UserGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["IS_CHON"] = "1";

            // The new choice is saved before LoadConfiguration runs and the window closes.
            model.Save();  
            StartupApplication.LoadConfiguration();
            this.Close();
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();                
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F6:
                    // Only Ctrl+Alt+F6 opens the password change; base is still called so the key
                    // keeps routing.
                    if (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
                        this.BtnDoiMK_Click(null, null);
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        private void BtnDoiMK_Click(object sender, RoutedEventArgs e)
        {
            var MyRecord = UserGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;

            // With no active record, the first grid record is used instead.
            if (MyRecord == null && UserGrid.Records.Count > 0)
            {
                MyRecord = UserGrid.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
            }

            if (MyRecord == null)
            {
                return;
            }

            var MyRow = MyRecord.DataItem as DataRowView;

            if (MyRow == null) return;

            string _MaDonVi = MyRow["ID_KHOA_PHONG"].ToString();
            string _NguoiDung = MyRow["LOGIN"].ToString();
            var fChangePass = new ChangeSqlPasswordForm();
            fChangePass.ServerTextBox.Value = _MaDonVi;
            fChangePass.DatabaseTextBox.Value = _NguoiDung;

            // ShowDialog returns a nullable bool; a false or null result leaves the table
            // untouched.
            if (fChangePass.ShowDialog() != true) return;

            string _PasswordNew = DataCipher.EncryptString(fChangePass.NewPassBox.Text, StartupApplication.DefaultFormat, 1);

            // Every row in the view that matches both ID_KHOA_PHONG and LOGIN gets the encrypted
            // password; this method itself does not call model.Save.
            foreach (DataRowView MyRowView in MyRow.DataView)
            {
                if (MyRowView["ID_KHOA_PHONG"].ToString() != _MaDonVi) continue;
                if (MyRowView["LOGIN"].ToString() != _NguoiDung) continue;

                MyRowView["PASS_NEW"] = _PasswordNew;

            }
        }

        private void BtnUpdatePass_Click(object sender, RoutedEventArgs e)
        {
            string _Temp;
            string[] _Temp3;

            string _FileName = DatabaseSetup.BrowseOpenFile();
            _Temp = DatabaseSetup.LoadProtectedValue(_FileName);

            // A cancelled browse or unreadable file yields an empty or null value and ends here.
            if (string.IsNullOrEmpty(_Temp)) return;

            _Temp3 = _Temp.Split('\n');  // spit mảng theo ký tự xuống dòng

            // At least six lines are needed, though only lines one to three (zero-based) are read,
            // as unit ID, login and password.
            if (_Temp3.Length < 6) return;

            var _ID_KHOA_PHONG = _Temp3[1];
            var _LOGIN = _Temp3[2];
            var _PASSWORD = _Temp3[3];

            DatabaseSetup.ApplyConnectionSettings(_ID_KHOA_PHONG, _LOGIN, _PASSWORD, model);

            Sm.SmMessageBox.Show(visibleTime: 1234, message: "Copy thông tin tài khoản của tổ chức hoàn tất", button: MessageBoxButton.OK, icon: MessageBoxImage.Information);
        }
    }
}

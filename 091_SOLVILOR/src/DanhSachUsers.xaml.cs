using JalroTra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SOLVILOR
{
    /// <summary>
    /// Pick list of users for a voucher series, in the manner of DanhSachMaCT: strusername holds
    /// the ticked user names joined by ';' (set by the caller to pre-tick them), struserid the
    /// matching user ids, both rebuilt whenever the window closes.
    /// </summary>
    public partial class DanhSachUsers : FormList
    {
        private List<UserModel> Users;
        public string strusername = string.Empty;
        public string struserid = string.Empty;

        public DanhSachUsers()
        {
            InitializeComponent();
            LoadData();
        }

        private void DanhSachUsers_Loaded(object sender, RoutedEventArgs e)
        {
            if (strusername.Trim() != String.Empty)
            {
                foreach (string name in strusername.Trim().Split(';'))
                {
                    UserModel user = Users.FirstOrDefault(u => u.user_name.Trim() == name.Trim());
                    if (user != null) user.IsChecked = true;
                }
            }

            if (GrdDsUser.Records.Count > 0)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                        (Action)(() =>
                        {
                            GrdDsUser.ActiveRecord = GrdDsUser.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                            GrdDsUser.Focus();
                        }));
            }
        }

        private void LoadData()
        {
            try
            {
                DataTable o = Sql.ExcuteReader(new SqlCommand("SELECT user_id, user_name FROM userinfo ORDER BY user_name")).Tables[0];
                Users = o.AsEnumerable().Select(u => new UserModel
                {
                    user_id = u["user_id"].ToString().Trim(),
                    user_name = u["user_name"].ToString().Trim(),
                }).ToList();

                GrdDsUser.DataContext = new UserCommunityViewModel(Users);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void DanhSachUsers_Closing(object sender, CancelEventArgs e)
        {
            strusername = string.Join(";", Users.Where(u => u.IsChecked).Select(u => u.user_name));
            struserid = string.Join(";", Users.Where(u => u.IsChecked).Select(u => u.user_id));
        }

        private void GrdDsUser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Space) && GrdDsUser.ActiveRecord != null)
            {
                int index = GrdDsUser.ActiveRecord.Index;
                Users[index].IsChecked = !Users[index].IsChecked;
            }
        }

        /// <summary>
        /// Ctrl+A ticks every user, Ctrl+U unticks every user, Esc closes.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
                foreach (var item in Users) item.IsChecked = true;
            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
                foreach (var item in Users) item.IsChecked = false;
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
                Close();
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

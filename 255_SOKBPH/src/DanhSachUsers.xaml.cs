using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;

namespace SOKBPH
{
    /// <summary>
    /// Picks the users allowed to use a voucher book. The caller sets strusername to the names
    /// already chosen (';'-separated) and, after a true result, reads back the ticked users'
    /// names in strusername and their ids in struserid.
    /// </summary>
    public partial class DanhSachUsers : FormList
    {
        private List<UserModel> Users = null;
        public string strusername = string.Empty;
        public string struserid = string.Empty;

        public DanhSachUsers()
        {
            InitializeComponent();
            this.DisplayLanguage = StartupBase.M_LAN;
            LorlaNor.SysFunc.LoadIcon(this);
            if (!StartupBase.M_LAN.Equals("V"))
                Title = "Users";
            LoadData();
        }

        private void DanhSachUsers_Loaded(object sender, RoutedEventArgs e)
        {
            // The users named in strusername start ticked; names not in the list are ignored.
            if (Users != null && !strusername.Trim().Equals(string.Empty))
            {
                foreach (string name in strusername.Trim().Split(';'))
                {
                    UserModel user = Users.FirstOrDefault(u => u.user_name.Trim() == name.Trim());
                    if (user != null)
                        user.IsChecked = true;
                }
            }
            if (GrdDsUsers.Records.Count > 0)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
                {
                    GrdDsUsers.ActiveRecord = GrdDsUsers.Records[0] as DataRecord;
                    GrdDsUsers.Focus();
                }));
            }
        }

        private void LoadData()
        {
            try
            {
                SqlCommand cmd = new SqlCommand("SELECT user_id, user_name FROM userinfo ORDER BY user_name");
                DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                Users = dt.AsEnumerable().Select(r => new UserModel
                {
                    user_id = r["user_id"].ToString().Trim(),
                    user_name = r["user_name"].ToString().Trim()
                }).ToList();
                GrdDsUsers.DataContext = new UserCommunityViewModel(Users);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void DanhSachUsers_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only an OK close hands the ticks back; Escape leaves the caller's values alone.
            if (DialogResult != true || Users == null)
                return;
            strusername = string.Join(";", Users.Where(u => u.IsChecked).Select(u => u.user_name).ToArray());
            struserid = string.Join(";", Users.Where(u => u.IsChecked).Select(u => u.user_id).ToArray());
        }

        private void GrdDsUsers_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Space) && GrdDsUsers.ActiveRecord != null)
            {
                int i = GrdDsUsers.ActiveRecord.Index;
                Users[i].IsChecked = !Users[i].IsChecked;
            }
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Users != null && e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
                Users.ForEach(u => u.IsChecked = true);
            if (Users != null && e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
                Users.ForEach(u => u.IsChecked = false);
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
                this.Close();
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}

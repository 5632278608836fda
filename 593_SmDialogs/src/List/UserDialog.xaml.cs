/*
 * Lets the user tick users from the userinfo table in a grid and returns the choice as ';'-joined
 * strings. The constructor loads all rows into Users and binds them to the grid before the Loaded
 * handler ticks the names already in UserNames, so callers set UserNames after construction and
 * before ShowDialog. On closing, UserNames and UserIds are rebuilt from the checked items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using SmDialogs.Models;

namespace SmDialogs.List
{
    /// <summary>
    /// Interaction logic for UserDialog.xaml
    /// </summary>
    public partial class UserDialog : DalnoLio.FormList
    {
        ModelDataCollection Users = new ModelDataCollection();
        /// <summary>
        /// Serves as both input and output: it is read at load to pre-tick rows, then overwritten
        /// with the checked User_name values joined by ';'.
        /// </summary>
        public string UserNames = string.Empty;
        public string UserIds = string.Empty;

        public UserDialog()
        {
            InitializeComponent();
            LoadData();
            if (!IsVie)
            {
                this.Title = "User list";
                GrdCT.FieldLayouts[0].Fields["User_name"].Label = "User id";
                GrdCT.FieldLayouts[0].Fields["Comment"].Label = "User name";
            }
                

        }

        /// <summary>
        /// Splitting on ';' keeps spaces, so "ann; bob" gives "ann" and " bob"; the loop trims each
        /// part before comparing.
        /// </summary>
        string[] arrVoucher = null;
        private void UserDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (UserNames.Trim() != string.Empty)
            {
                arrVoucher = UserNames.Trim().Split(';');
                bool find;
                for (int i = 0; i < arrVoucher.Count(); i++)
                {
                    find = false;
                    // Stops at the first user whose trimmed User_name matches; names with no match
                    // are skipped without notice.
                    for (int j = 0; j < Users.Count && !find; j++)
                    {
                        if (Users[j]["User_name"].Trim() == arrVoucher[i].Trim())
                        {
                            Users[j].IsChecked = true;
                            find = true;
                        }
                    }
                }
            }
            if (GrdCT.Records.Count > 0)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                }));
            }
        }

        private void LoadData()
        {
            try
            {
                DataTable tbl = new DataTable();
                SqlCommand cmd = new SqlCommand("SELECT * FROM userinfo ORDER BY user_name");
                tbl = DalnoLio.Sql.ExcuteReader(cmd).Tables[0];
                foreach (DataRow row in tbl.Rows)
                    Users.Add(new UserModel(Users, row["user_id"].ToString(), row["user_name"].ToString(), row["comment"].ToString()));
                GrdCT.DataContext = Users;
            }
            catch (Exception ex)
            {
                // On failure the message is shown and the grid gets no data context, leaving Users
                // with whatever rows were added before the error.
                MessageBox.Show(ex.Message);
            }
        }

        private void UserDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Nothing here checks DialogResult, so the strings reflect the check marks at close
            // whether OK or Escape ended the dialog.
            UserNames = Users.GetCheckedList("User_name");
            UserIds = Users.GetCheckedList("User_id");
        }

        private void GrdCT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Space))
            {
                if (GrdCT.ActiveRecord == null) return;
                // Uses the grid record index as a position in Users, which holds only while the
                // grid shows the items in collection order.
                var t = GrdCT.ActiveRecord.Index;
                Users[t].IsChecked = !Users[t].IsChecked;
            }
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (var item in Users)
                    item.IsChecked = true;
            }
            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (var item in Users)
                    item.IsChecked = false;
            }
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
                this.Close();
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }


    }
}

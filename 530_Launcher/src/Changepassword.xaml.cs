/*
 * Edits one row of a model's DataTable in a dialog. In Add mode, loading copies the row bound to
 * DetailGrid into a new row, appends it to Model.Table and rebinds the grid to it. OK saves the
 * model and closes; Cancel deletes that added row before closing. Password edits are written into
 * the bound row only in encrypted form, and a button lets the user pick a server whose name
 * becomes the button's text.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using JalroTra;
using SmDefine;
using System.Data;
using Sm;

namespace Launcher
{
    public partial class DetailDialog : JalroTra.Form
    {
        public DetailModel Model;

        /// <summary>
        /// Row created in Add mode; Cancel deletes it, and it is only assigned when the Add branch
        /// runs on load.
        /// </summary>
        private DataRowView dr;
        public ActionTask CurrentStatus { get; set; }

        public DetailDialog()
        {
            InitializeComponent();
            this.CurrentStatus = default(ActionTask);
        }

        #region Initialize window

        private void FDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // CurrentStatus and Model are read here, so callers set both before the window is
            // shown.
            if (this.CurrentStatus == ActionTask.Add)
            {
                dr = this.Model.Table.DefaultView.AddNew();
                DataRowView drMain = this.DetailGrid.DataContext as DataRowView;

                // Copies every column value from the currently bound row, so the new row starts as
                // a duplicate of it.
                dr.Row.ItemArray = drMain.Row.ItemArray;
                this.Model.Table.Rows.Add(dr.Row);

                this.DetailGrid.DataContext = dr;
            }
        }

        #region Main button(OK/Cancel button)

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.Model.Save();
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            if (this.CurrentStatus == ActionTask.Add)
            {
                this.dr.Delete();
            }
            this.Close();
        }

        #endregion

        #endregion

        #region Events / Methods
        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            DataRowView drMain = this.DetailGrid.DataContext as DataRowView;

            // Runs on each password change and keeps only the encrypted text in the PassWord
            // column of the bound row.
            drMain["PassWord"] = DataCipher.EncryptString((this.PasswordInput as PasswordBox).Password, StartupApplication.DefaultFormat, 1);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ServerDialog serverDialog = new ServerDialog();

            // A null dialog result is treated the same as false, leaving the button text
            // unchanged.
            if (serverDialog.ShowDialog() != true) return;

            if (serverDialog.ServerList.SelectedIndex >= 0)
            {
                (sender as Button).Content = serverDialog.ServerList.SelectedItem.ToString();
            }

        }
        #endregion
    }
}

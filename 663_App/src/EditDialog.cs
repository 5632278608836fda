/*
 * Edits one row of a shared XmlTableStore table in a dialog. The caller sets Model, CurrentStatus
 * and layoutGrid.DataContext before showing it, because the Loaded handler reads all three. In Add
 * mode that handler copies the bound row into a new table row and binds the form to the copy. OK
 * saves the whole table through the model, and Cancel in Add mode deletes the added row.
 */
using System.Data;
using System.Windows.Controls;

namespace App
{
    public partial class EditDialog : JalroTra.Form
    {
        public XmlTableStore Model;
        /// <summary>
        /// Set only in Add mode by FDetail_Loaded; the cancel handler deletes this row.
        /// </summary>
        private DataRowView newRow = null;

        public EditDialog()
        {
            InitializeComponent();
            this.CurrentStatus = SmDefine.ActionTask.Idle;
        }
        private SmDefine.ActionTask currentStatus=SmDefine.ActionTask.Idle;
        public SmDefine.ActionTask CurrentStatus {
            get { return currentStatus; }
            set { currentStatus= value; }
        }
        private void FDetail_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.CurrentStatus == SmDefine.ActionTask.Add) {
                // Copying ItemArray fills every column of the new row with the values of the row
                // the caller bound, so the user starts from a copy of it. The row is then added to
                // the table and becomes the form's binding.
                newRow = this.Model.Table.DefaultView.AddNew();
                DataRowView selectedRow = this.layoutGrid.DataContext as DataRowView;
                newRow.Row.ItemArray = selectedRow.Row.ItemArray;
                this.Model.Table.Rows.Add(newRow.Row);
                this.layoutGrid.DataContext = newRow;
            }
        }
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            Model.SaveTable();

            // close window
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            // delete new row if add mode
            if (this.CurrentStatus == SmDefine.ActionTask.Add)
                newRow.Delete();

            // close window
            this.Close();
        }

        private void txtPassword_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            DataRowView currentRow=this.layoutGrid.DataContext as DataRowView;
            // Each change rewrites the bound row's password column with the Codec.ShiftChars
            // result of the whole box text, so the column holds the shifted value rather than the
            // typed text.
            currentRow["password"] = Codec.ShiftChars(this.passwordBox.Password, MainApplication.HelpUrl, 1);
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ServerSelectionDialog serverDialog = new ServerSelectionDialog();
            // Only a confirmed dialog with a selected server changes anything, and then the chosen
            // item's text is shown on the clicked button.
            if (serverDialog.ShowDialog() != true) return;
            int selectedIndex = serverDialog.ServerList.SelectedIndex;
            if (selectedIndex >= 0) {
                Button btnSender = sender as Button;
                btnSender.Content = serverDialog.ServerList.SelectedItem.ToString();
            }
        }
    }
}

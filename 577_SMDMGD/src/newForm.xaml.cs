/*
 * Dialog that views or edits one transaction-code record, taking its mode, key and title from
 * StartUp's static fields. On load it reads the row from the view through StartUp.GetRow and binds
 * it to gridMain. On OK in edit mode it checks that the name is filled in, stamps audit columns
 * and writes the row back by key, using the copy taken at load as the old values. It then puts the
 * edited table in StartUp.LastEditTable. Cancel and Escape clear that result.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using Infragistics.Windows.Controls;
using LordeVik;
using System.Windows.Input;
using SmDefine;
using SmErrorLib;

namespace SMDMGD
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Binding resource read by the XAML; it must be fetched in the constructor because
        /// showWindow calls EnableEditMode right after construction.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the row as loaded; it stays null if no row was found, and then saveCustomer
        /// writes nothing.
        /// </summary>
        DataTable OldRow = null;
        public newForm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // Editing starts as cancelled, so closing without OK counts as a cancel; View starts
            // as not cancelled.
            base.IsCancel = (StartUp.currActionTask != ActionTask.View);
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1; // 1: the close-only button
        }

        private void LoadForm()
        {
            DataTable FieldList = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            // Text box limits follow the column lengths in the table's field list.
            txtten_gd.MaxLength = ListFunc.GetLengthColumn(FieldList, "ten_gd");
            txtten_gd2.MaxLength = ListFunc.GetLengthColumn(FieldList, "ten_gd2");
            this.Title = StartUp.titleWindow;
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            switch (StartUp.currActionTask)
            {
                case ActionTask.Edit://Edit
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // The copy is taken before binding, so it keeps the database values that
                        // are passed as the old row on save.
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                        txtten_gd.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Modes other than Edit and View bind the empty table created with the form.
            gridMain.DataContext = newDataTable;
        }

        private void saveCustomer()
        {
            // Cleared first so every early return leaves no stale result.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            // Commits the edits made through the bindings. The update then gets OldRow's first row
            // as the old values and the edited first row as the new ones.
            newDataTable.AcceptChanges();
            // int.Parse throws if the user id is not numeric.
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // Only Edit with a loaded row is saved; other modes store nothing here.
            if (StartUp.currActionTask == ActionTask.Edit && OldRow != null)
            {
                newDataTable.Rows[0]["date"] = System.DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                if (OldRow != null)
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                StartUp.LastEditTable = newDataTable;
            }
        }
        private bool CheckValid()
        {
            bool fIsValid = true;
            // The only rule is a non-blank name; the first tab is selected so the field is visible
            // when it gets focus.
            if (txtten_gd.Text.Trim() == string.Empty && fIsValid)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(300, StartupBase.SysObj, "Chưa vào tên giao dịch!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_gd.Focus();
                fIsValid = false;
            }
            return fIsValid;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                base.IsCancel = false;
                this.Close();
            }
            else
            {
                if (CheckValid())
                {
                    saveCustomer();
                    // Reset before closing so the browse accepts new commands.
                    StartUp.currActionTask = ActionTask.None;
                    base.IsCancel = false;
                    this.Close();
                }
            }
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank status is stored as 0.
            if (txtstatus.Text.Trim() == "") txtstatus.Value = 0;
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            //Nhan Esc.
            if ((Keyboard.Modifiers == ModifierKeys.None) && (e.Key == Key.Escape))
            {
                // Escape clears the result, as Cancel does, so showWindow skips the reload.
                StartUp.LastEditTable = null;
            }
        }
    }
}

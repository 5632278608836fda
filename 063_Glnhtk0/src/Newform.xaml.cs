/*
 * Edit and view dialog for one record of the table named in StartUp. On load it fetches the
 * selected row through StartUp.GetRow, binds it to the main grid and keeps a copy as the original
 * values. OK validates both name fields, stamps date, time and user, writes the row back by key
 * and hands it to StartUp through LastEditRow. Cancel and Escape leave LastEditRow null, so the
 * browse list is not reloaded. StartUp must set currActionTask, currSqlTableKey and titleWindow
 * before the form is created, because the constructor and the Loaded handler read them.
 */
#region Using Derective

using System;
using System.Data;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SysLib;
using SmErrorLib;
using LorlaNor;
using SmDefine;
using LordeVik;

using JalroTra;

#endregion

namespace Glnhtk0
{
    public partial class newForm : FormList
    {
        #region Variables

        /// <summary>
        /// Resource object declared as IsInEditMode; EnableEditMode changes it after construction,
        /// so anything bound to it follows the mode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        #endregion

        #region Public Variables

        /// <summary>
        /// Working copy of the loaded row, bound to gridMain; when it has no rows, saveNewForm
        /// writes nothing.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the row as loaded, passed as the old values to the update by key; it stays
        /// null when the query returned no row.
        /// </summary>
        private DataTable OldRow = null;
        /// <summary>
        /// Column list of the table, read once here so LoadForm can cap text lengths to the column
        /// sizes.
        /// </summary>
        private DataTable TableFields = null;

        #endregion

        public newForm()
        {
            InitializeComponent();
            this.BindingSysObj = StartUp.SysObj;
            this.DisplayLanguage = StartUp.M_LAN;
            SysFunc.LoadIcon(this);

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;

            TableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        #region EVENTS

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();

            // Reads from the view rather than the table, using the key held in
            // StartUp.currSqlTableKey.
            newDataTable = StartUp.GetRow(StartUp.sqlTableView);

            if (newDataTable.Rows.Count > 0)
            {
                // A copy, not a reference, so later edits to newDataTable leave the original
                // values intact.
                OldRow = newDataTable.Copy();
            }
            
            txtten_nh.SelectAll();
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.pnlButton.btnOk.Focus();
            else txtten_nh.Focus();

            // Set last, after the row is fetched, so the bindings see the loaded row rather than
            // the empty initial table.
            this.gridMain.DataContext = newDataTable;
        }

        /// <summary>
        /// Nạp dữ liệu vào form
        /// </summary>
        private void LoadForm()
        {
            txtten_nh.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_nh");
            txtten_nh2.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_nh2");

            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        #endregion

        #region ConfirmGridView

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                saveNewForm();
                // Setting this back to None lets the browse accept F2 and F3 again.
                StartUp.currActionTask = ActionTask.None;
                this.Close();
            }
        }

        /// <summary>
        /// Stamps the edit date, the time as HH:mm:ss and the user name, then updates by key.
        /// LastEditRow stays null when no row was loaded.
        /// </summary>
        private void saveNewForm()
        {
            StartUp.LastEditRow = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            if (newDataTable.Rows.Count == 0) return;

            // Marks the loaded values as unchanged before the stamps below are written.
            newDataTable.AcceptChanges();
          
            newDataTable.Rows[0]["date"] = DateTime.Now.Date;
            newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
            newDataTable.Rows[0]["user_name"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();

            // The search column is filled only when the table has one.
            if (newDataTable.Columns.Contains("search")) SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref newDataTable);

            //Ghi lai du lieu
            if (OldRow!=null) ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);

            //Tra lai dong du lieu
            StartUp.LastEditRow = newDataTable.Select()[0];
        }

        #endregion

        #region PHUONG THUC CHUC NANG

        private bool CheckValid()
        {
            bool result = true;

            // The && result test limits each click to one message: only the first empty field is
            // reported and focused.
            if (txtten_nh.Text.Trim() == string.Empty && result)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1420, 
                    StartupBase.SysObj,
                    "Chưa vào tên!",
                    "Xac nhan nhap lieu",
                    MessageBoxButton.OK, 
                    MessageBoxImage.Asterisk);

                txtten_nh.Focus();
                result = false;
            }

            if (txtten_nh2.Text.Trim() == string.Empty && result)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1425, 
                    StartupBase.SysObj,
                    "Chưa vào tên 2!", 
                    "Xac nhan nhap lieu",
                    MessageBoxButton.OK, 
                    MessageBoxImage.Asterisk);

                txtten_nh2.Focus();
                result = false;
            }

            return result;
        }
        #endregion

        #region FORM

        /// <summary>
        /// Runs on every close path, so the action state is reset even when the window closes
        /// without OK or Cancel.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // A null LastEditRow tells StartUp.showWindow not to reload the browse list.
            StartUp.LastEditRow = null;

            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape closes the form; when a modifier key is held, the key is ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditRow = null;

                this.Close();
            }
        }

        #endregion
    }
}

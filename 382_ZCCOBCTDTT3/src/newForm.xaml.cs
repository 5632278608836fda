/*
 * Edits one row of the table named in FrmLoc, driven by FrmLoc's static state. On load it caps the
 * three text fields at their column lengths. Depending on currActionTask, it builds a new row
 * (with a generated key when the catalogue info asks for one), loads the existing row for Edit
 * (keeping a copy as old values) or loads it read-only for View. The result is bound to gridMain.
 * OK saves by update or insert and publishes the table as FrmLoc.LastEditTable; Cancel and Escape
 * clear it, and every close resets currActionTask to None.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using LordeVik;
using LorlaNor;
using DalnoLio;
using SmErrorLib;
using System.Diagnostics;
using System.Windows.Controls;
using SmDefine;

namespace ZCCOBCTDTT3
{
    public partial class newForm : FormList
    {
        #region --Public parameter--
        /// <summary>
        /// Resource object whose flag FrmLoc.showWindow sets through EnableEditMode before calling
        /// ShowDialog.
        /// </summary>
        private EditModeBindingObject FormInEditMode = null;
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the Edit row as loaded, passed as the old values for the update; stays null for
        /// AddNew and View.
        /// </summary>
        private DataTable OldRow = null;
        #endregion

        #region --Form--

        /// <summary>
        /// Constructor
        /// </summary>
        public newForm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
            LorlaNor.SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            if(FrmLoc.currActionTask==SmDefine.ActionTask.View)
                ConfirmGV.ButtonType = 1; // only the Close button (ConfirmGridView.ButtonType 1)
        }
        /// <summary>
        /// Each text box's MaxLength comes from its column's length in the view table, so typed
        /// values fit the column.
        /// </summary>
        private void LoadForm()
        {

            DataTable sqlTableType = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, FrmLoc.sqlTableView);
            txtTen.MaxLength = ListFunc.GetLengthColumn(sqlTableType, "ten");
            txttkNo.MaxLength = ListFunc.GetLengthColumn(sqlTableType, "tk_no");
            txtTkCo.MaxLength = ListFunc.GetLengthColumn(sqlTableType, "tk_co");
            this.Title = LorlaNor.SysFunc.Cat_Dau(FrmLoc.titleWindow);
        }
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {

            LoadForm();
            // The key's text box is found by the name "txt" plus the key column name.
            TextBox firstTextBox = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + FrmLoc.SqlTableKey);
            if (firstTextBox != null)
            {
                firstTextBox.SelectAll();
                firstTextBox.Focus();
            }
            else
            {
                System.Diagnostics.Debug.Write("Findchild not found");
            }
            switch (FrmLoc.currActionTask)
            {
                case ActionTask.AddNew:
                    try
                    {
                        int countRecord = StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + FrmLoc.sqlTableName + "' and  increase_type = 2").Length;
                        DataTable dmdm = StartupBase.SysObj.DmdmInfo;
                        newDataTable = FrmLoc.GetRow(FrmLoc.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();
                        // increase_type 1 or 2 in the catalogue info means this table's key is
                        // generated. With type 2, IncreaseCode derives the next code, kept only if
                        // non-empty and no longer than txtTen's MaxLength. If the key is still
                        // blank, GetNewMadm supplies one.
                        if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + FrmLoc.sqlTableName + "' and  (increase_type = 2 or increase_type = 1)").Length != 0)
                        {
                            if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + FrmLoc.sqlTableName + "' and  increase_type = 2").Length != 0)
                            {
                                string newMadm = LorlaNor.SysFunc.IncreaseCode(StartupBase.SysObj, FrmLoc.currSqlTableKey, FrmLoc.SqlTableKey, FrmLoc.sqlTableUpdateName);
                                if (!string.IsNullOrEmpty(newMadm) && newMadm.Length <= txtTen.MaxLength)
                                    newRow[FrmLoc.SqlTableKey] = newMadm;
                            }
                            if (string.IsNullOrEmpty(newRow[FrmLoc.SqlTableKey].ToString().Trim()))
                                newRow[FrmLoc.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(StartupBase.SysObj, FrmLoc.sqlTableName);
                        }
                        // New rows start with status "1".
                        newRow["status"] = "1";
                        newDataTable.Rows.Add(newRow);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.Edit:
                    try
                    {
                        newDataTable = FrmLoc.GetRow(FrmLoc.sqlTableView);
                        // The account columns are trimmed before the copy, so OldRow and the
                        // edited row start from the same trimmed values.
                        if (newDataTable.Rows.Count > 0)
                        {
                            newDataTable.Rows[0]["tk_no"] = newDataTable.Rows[0]["tk_no"].ToString().Trim();
                            newDataTable.Rows[0]["tk_co"] = newDataTable.Rows[0]["tk_co"].ToString().Trim();
                            OldRow = newDataTable.Copy();
                        }
                        // In Edit the key fields are read-only, since the update locates the row
                        // by key.
                        txtTen.IsReadOnly = true;
                        firstTextBox.IsReadOnly = true;
                        txttkNo.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.View:
                    try
                    {
                        newDataTable = FrmLoc.GetRow(FrmLoc.sqlTableView);
                        ConfirmGV.ButtonType = 1; // only the Close button (ConfirmGridView.ButtonType 1)
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // The grid is bound to whatever table the chosen branch produced; for any other action
            // it stays the empty table created with the field.
            gridMain.DataContext = newDataTable;
            
        }
        /// <summary>
        /// Clears LastEditTable first, so it is set again only after an Edit or AddNew write.
        /// AcceptChanges commits the bound edits into the rows before they are written. Edit
        /// updates by key using OldRow and writes nothing when OldRow is null; any other action
        /// inserts row 0.
        /// </summary>
        private void saveCustomer()
        {
            FrmLoc.LastEditTable = null;

            if (FrmLoc.currActionTask == ActionTask.View) return;

            newDataTable.AcceptChanges();
            int userId = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // The search string is recomputed only when the table has a "search" column.
            if (newDataTable.Columns.Contains("search"))
                LorlaNor.SysFunc.SetStrSearch(StartupBase.SysObj, "dmkh", ref newDataTable);
            if (FrmLoc.currActionTask==ActionTask.Edit)
            {
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(FrmLoc.sqlTableUpdateName, FrmLoc.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
            {
                ListFunc.inserRowInDataBase(FrmLoc.sqlTableUpdateName, newDataTable.Rows[0], StartupBase.SysObj);
            }
            FrmLoc.LastEditTable = newDataTable;
        }

        private bool CheckValid()
        {
            return true;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// View just closes; otherwise the row is saved and the action reset before closing.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (FrmLoc.currActionTask == ActionTask.View)
            {
                this.Close();
                return;
            }
            if (!CheckValid())
                return;
            saveCustomer();
            FrmLoc.currActionTask = ActionTask.None;
            this.Close();
        }

        /// <summary>
        /// Runs on every close path, including the window's own close button, so FrmLoc can start a
        /// new action afterward.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            FrmLoc.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Clearing LastEditTable stops FrmLoc.showWindow from reloading the browse after a cancel.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            FrmLoc.LastEditTable = null;
            this.Close();
        }

        /// <summary>
        /// Escape without modifiers behaves like Cancel.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
            {
                FrmLoc.LastEditTable = null;
                this.Close();
            }
        }
        private void txtTen_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}

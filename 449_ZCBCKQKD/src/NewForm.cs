/*
 * Shows a dialog for adding, editing or viewing one record, with its behaviour set by
 * FrmLoc.currActionTask. The constructor binds the shared system object and language and gets the
 * edit-mode resource. On Loaded, the text boxes take their maximum lengths from the view table's
 * column widths. Saving writes row 0 of newDataTable as an update (Edit) or an insert (any other
 * non-view action), then passes the table back through FrmLoc.LastEditTable. Cancel and a bare
 * Escape clear LastEditTable before closing, and every close resets the action to None.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmDefine;
using LordeVik;

namespace ZCBCKQKD
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Its IsEditMode flag is set by EnableEditMode; it is looked up in the constructor, so it
        /// is null until then.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Holds the record being saved; only its row 0 is written to the database.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// The record as it was before editing; its row 0 goes to the update helper with the new
        /// row, and the update is skipped while this is null.
        /// </summary>
        DataTable OldRow = null; 
        public newForm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            //thêm EditMode cho form, chú ý cái này phải nằm sau initcomponent và gán bindingsysobj
            FormInEditMode = FindResource("IsInEditMode") as EditModeBindingObject;
            // In view mode the confirm bar gets ButtonType 1, and Loaded sets it again.
            if (FrmLoc.currActionTask == SmDefine.ActionTask.View)                
                ConfirmGV.ButtonType = 1;            
        }

        private void LoadForm()
        {
             // The view table's column list gives each text box a MaxLength equal to the width of
             // its 'ten' or 'loai' column.
             DataTable fieldsInfo = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, FrmLoc.sqlTableView);
             txtTen.MaxLength = ListFunc.GetLengthColumn(fieldsInfo, "ten");
             txtLoai.MaxLength = ListFunc.GetLengthColumn(fieldsInfo, "loai");
             BindingSysObj = StartupBase.SysObj;
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
           LoadForm();
           // The first field gets focus only when the form is not in view mode.
           if (FrmLoc.currActionTask == SmDefine.ActionTask.View)
                ConfirmGV.ButtonType = 1;
           else
                txtStt.Focus();
        }

        /// <summary>
        /// LastEditTable is cleared first and set only at the end, so a view or an exception
        /// leaves the caller with null.
        /// </summary>
        void saveCustomer()
        {
            FrmLoc.LastEditTable = null;

            if (FrmLoc.currActionTask == SmDefine.ActionTask.View)
                return;

            // AcceptChanges commits pending edits, so every row is Unchanged before it goes to the
            // insert or update helper.
            newDataTable.AcceptChanges();

            // Row 0 of UserInfo must exist, and int.Parse throws if user_id is not an integer; an
            // exception here leaves LastEditTable null.
            int userID = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            // SetStrSearch receives the table by ref, so it may replace newDataTable; it runs only
            // when the table has a search column.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, "dmkh", ref newDataTable);

            // View has already returned, so every other action ends in the insert branch.
            if (FrmLoc.currActionTask == SmDefine.ActionTask.Edit)
            {
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(FrmLoc.sqlTableUpdateName, FrmLoc.SqlTableKey, OldRow.Rows[0],
                     newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
            {
                ListFunc.inserRowInDataBase(FrmLoc.sqlTableUpdateName, newDataTable.Rows[0], StartupBase.SysObj);

            }

            // This runs only after the database call returns without throwing.
            FrmLoc.LastEditTable = newDataTable;
        }
 
        private bool CheckValid()
        {
            return true;
        }

        #region EditMode
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion

        /// <summary>
        /// A view closes without a DialogResult. Otherwise the action is reset to None, and
        /// setting DialogResult to true closes the dialog.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (FrmLoc.currActionTask == SmDefine.ActionTask.View)
            {
                this.Close();
                return;
            }
            if (CheckValid())
            {
                FrmLoc.currActionTask = ActionTask.None;
                this.DialogResult = true;
            }
              
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // The OK, Cancel and Escape paths all end here, so the shared action is None after any
            // close.
            FrmLoc.currActionTask = SmDefine.ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            FrmLoc.LastEditTable = null; 
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Escape with no modifier keys closes the form; like Cancel, it clears
            // LastEditTable first.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                FrmLoc.LastEditTable = null;
                this.Close();
                return;
            }
        }

        private void txtTen_GotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}

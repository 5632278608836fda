/*
 * Runs the dialog for one tax record, driven by StartUp's static mode and key. On load it fetches
 * the row from the view or builds a new one, then binds it to gridMain. OK validates the code and
 * group, inserts or updates the write table, stores the saved row in StartUp.LastEditRow and
 * closes with IsCancel false. StartUp.showWindow calls EnableEditMode before ShowDialog.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DalnoLio;
using ZalsaNex;
using SmDefine;
using SmErrorLib;
using System.Data.SqlClient;
using LorlaNor;

namespace Sothue
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>

    public partial class newForm : FormList
    {
        /// <summary>
        /// Binding resource from the XAML that switches fields between read-only and editable; it
        /// is fetched in the constructor.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Single-row table bound to gridMain and written back on save.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the row as loaded for editing, passed to the update as the old values.
        /// </summary>
        DataTable OldRow = null;
        /// <summary>
        /// Column info of the write table, used for maximum input lengths.
        /// </summary>
        DataTable TableFields = null;

        public newForm()
        {
            InitializeComponent();

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // Non-view dialogs start cancelled and only a successful OK clears this, so closing
            // any other way reports a cancel; View starts not cancelled.
            IsCancel = StartUp.currActionTask != ActionTask.View;

            if (StartUp.currActionTask == ActionTask.View)
            {
                // Deferred to Background priority so it applies after the dispatcher's pending
                // higher-priority work.
                Dispatcher.BeginInvoke(new Action(() => { grdMain.ButtonType = 1; }), DispatcherPriority.Background);
            }
            TableFields = ListFunc.GetSqlTableFieldList(StartUp.sqlTableName);
        }

        void LoadForm()
        {
            // Limits group input to the column's defined length.
            txtNhom_thue.MaxLength = ListFunc.GetLengthColumn(TableFields, "nhom_thue");

            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();

            // Focuses the key box, which is named "txt" plus the key column, giving txtma_thue.
            TextBox Wnd = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (Wnd != null) { Wnd.SelectAll(); Wnd.Focus(); }

            switch (StartUp.currActionTask)
            {
                // Add: GetRow returns an empty table with the view's columns, and a new row is
                // added with id -1 and status "1".
                case ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();
                        newDataTable.Rows.Add(newRow);
                        newDataTable.Rows[0]["id"] = -1;
                        newDataTable.Rows[0]["status"] = "1";
                    }
                    catch (Exception ex) { ErrorLog.CatchMessage(ex); }
                    break;
                case ActionTask.AddOrDelete:
                    try
                    {
                        // Edit: the loaded row is copied for the update; if the key matched
                        // nothing, OldRow stays null and saving writes nothing.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                    }
                    catch (Exception ex) { ErrorLog.CatchMessage(ex); }
                    break;
                case ActionTask.View:
                    try
                    {
                        // Clears any earlier save so that a view never triggers a reload.
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                    }
                    catch (Exception ex) { ErrorLog.CatchMessage(ex); }
                    break;
                case ActionTask.Copy:
                    try
                    {
                        // Copy keeps the source row's values but gets id -1 and status "1"; an
                        // empty result throws here and the exception is logged.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        newDataTable.Rows[0]["id"] = -1;
                        newDataTable.Rows[0]["status"] = "1";
                    }
                    catch (Exception ex) { ErrorLog.CatchMessage(ex); }
                    break;
            }
            gridMain.DataContext = newDataTable;
            // After loading, focus moves to the code box except in view mode.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (StartUp.currActionTask != ActionTask.View) txtma_thue.SetFocus();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Must run after the constructor, which fetches FormInEditMode.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// View just closes. Other modes close only once CheckValid passes, and setting the mode to
        /// None lets StartUp.showWindow's reload test pass.
        /// </summary>
        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
            }
            else
            {
                if (CheckValid())
                {
                    saveNewForm();
                    StartUp.currActionTask = ActionTask.None;
                    IsCancel = false;
                    Close();
                }
            }
        }
        /// <summary>
        /// AddOrDelete updates the existing record from OldRow to the new values, and the other
        /// modes (add, copy) insert. Both stamp the date, the time as HH:mm:ss (such as 14:05:09)
        /// and the user from the first row of SysObj.UserInfo. Inserts also stamp date0, time0,
        /// user_id0 and user_name0.
        /// </summary>
        private void saveNewForm()
        {
            StartUp.LastEditRow = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            if (newDataTable.Rows.Count == 0) return;

            // Commits the bound edits in memory before the values are written.
            newDataTable.AcceptChanges();
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            if (StartUp.currActionTask == ActionTask.AddOrDelete)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                if (OldRow != null) ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], "id");
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;

                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], "id");
            }
            // Publishes the saved row so StartUp can reload the grid or return it to its caller.
            StartUp.LastEditRow = newDataTable.Select()[0];
        }
        /// <summary>
        /// Checks in order that a code is entered, the group is not blank, the code is unique and
        /// the group is unique; the first failure shows its message, focuses that field and returns
        /// false.
        /// </summary>
        private bool CheckValid()
        {
            if (txtma_thue.CheckLostFocus() == false)
            {
                ExMessageBox.Show(1000, "Chưa vào mã [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_thue.Focus();
                return false;
            }
            else if (txtNhom_thue.Text.Trim() == String.Empty)
            {
                ExMessageBox.Show(1002, "Chưa vào nhóm thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhom_thue.Focus();
                return false;
            }
            else if (CheckMa_thue(txtma_thue.Text.Trim()))
            {
                ExMessageBox.Show(1033, "Mã thuế đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_thue.Focus();
                return false;
            }
            else if (CheckNhom_thue(txtNhom_thue.Text.Trim()))
            {
                ExMessageBox.Show(1034, "Nhóm thuế đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhom_thue.Focus();
                return false;
            }
            else return true;
        }

        /// <summary>
        /// True when another row of dmthue93 already has this code. When editing, the row's own id
        /// is excluded so that keeping its code passes; adding and copying use id -1.
        /// </summary>
        private bool CheckMa_thue(string ma_thue)
        {
            int id = -1;
            if (StartUp.currActionTask == ActionTask.AddOrDelete && newDataTable.Rows.Count > 0) { id = (int)newDataTable.Rows[0]["id"]; }
            SqlCommand sqlCommand = new SqlCommand("SELECT 1 FROM dmthue93 WHERE id != @Id AND ma_thue = @Ma_thue");
            sqlCommand.Parameters.Add("@Ma_thue", SqlDbType.VarChar).Value = ma_thue;
            sqlCommand.Parameters.Add("@Id", SqlDbType.Int).Value = id;

            var rstScalar = Sql.ExcuteScalar(sqlCommand);
            return rstScalar != null && rstScalar != System.DBNull.Value;
        }

        /// <summary>
        /// The same uniqueness test for the group column.
        /// </summary>
        private bool CheckNhom_thue(string nhom_thue)
        {
            int id = -1;
            if (StartUp.currActionTask == ActionTask.AddOrDelete && newDataTable.Rows.Count > 0) { id = (int)newDataTable.Rows[0]["id"]; }
            SqlCommand sqlCommand = new SqlCommand("SELECT 1 FROM dmthue93 WHERE id != @Id AND nhom_thue = @Nhom_thue");
            sqlCommand.Parameters.Add("@Nhom_thue", SqlDbType.VarChar).Value = nhom_thue;
            sqlCommand.Parameters.Add("@Id", SqlDbType.Int).Value = id;

            var rstScalar = Sql.ExcuteScalar(sqlCommand);
            return rstScalar != null && rstScalar != System.DBNull.Value;
        }
        /// <summary>
        /// Trims the text and selects it all, so typing replaces it.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtTemp = sender as TextBox;
            txtTemp.Text = txtTemp.Text.Trim();
            txtTemp.SelectAll();
        }

        /// <summary>
        /// Shows the lookup's name for the entered code in the current language, or clears it when
        /// the lookup found nothing.
        /// </summary>
        private void txtMa_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_thue.RowResult == null) txtTen_thue.Text = "";
            else txtTen_thue.Text = StartupBase.M_LAN.Equals("V") ? txtma_thue.RowResult["ten_thue"].ToString() : txtma_thue.RowResult["ten_thue2"].ToString();
        }

        /// <summary>
        /// An emptied status box stores 0 in the bound row.
        /// </summary>
        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtstatus.Text == "") newDataTable.Rows[0]["status"] = 0;
        }
    }
}

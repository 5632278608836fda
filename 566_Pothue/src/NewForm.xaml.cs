/*
 * Dialog that edits a single tax-group record bound from one DataTable row; its mode, record key
 * and title all come from static fields on StartUp that are set before it is shown. On Loaded it
 * fetches the row through StartUp.GetRow, prepares it for the mode and binds it to gridMain.
 * Pressing OK validates the code and group against dmthue90, stamps audit columns, then updates or
 * inserts the row and publishes it in StartUp.LastEditRow so the caller can reload its browse.
 * IsCancel tells the caller whether the dialog ended through OK.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pothue
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : JalroTra.FormList
    {
        /// <summary>
        /// Resource object whose IsEditMode flag is set by EnableEditMode before the dialog is
        /// shown; StartUp.showWindow sets it true for Add, Edit and Copy and false for View.
        /// </summary>
        private JalroTra.EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Holds the single record the form binds to; every mode reads and writes only Rows[0].
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the table as loaded in Edit mode, passed to the update call as the before-image;
        /// it stays null in other modes and when no row was found, and then an Edit save skips the
        /// database update.
        /// </summary>
        private DataTable OldRow = null;
        /// <summary>
        /// Column metadata of dmthue90, read once in the constructor and used by LoadForm to size
        /// input limits.
        /// </summary>
        private DataTable TableFields = null;

        public newForm()
        {
            InitializeComponent();
            FormInEditMode = (JalroTra.EditModeBindingObject)this.FindResource("IsInEditMode");
            // Starts as cancelled in every editable mode, so closing the window any way other than
            // OK reports cancel; grdMain_OnOk clears it.
            this.IsCancel = !(StartUp.currActionTask == SmDefine.ActionTask.View);

            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdMain.ButtonType = 1; // was ButtonTypeTable.OnlyOkButtonVisible: one button
                }), System.Windows.Threading.DispatcherPriority.Background);

            TableFields = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
        }

        private void LoadForm()
        {
            // Caps the group text box at the column's defined length in the table.
            txtNhom_thue.MaxLength = LordeVik.ListFunc.GetLengthColumn(TableFields, "nhom_thue");
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();

            // With SqlTableKey "ma_thue" this looks for a TextBox named "txtma_thue"; if none
            // matches, nothing gets focus here.
            TextBox fistControl = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (fistControl != null)
            {
                fistControl.SelectAll();
                fistControl.Focus();
            }

            switch (StartUp.currActionTask)
            {
                // In Add mode GetRow queries with 1=0, so it returns an empty table with only the
                // column schema; one new row is added and given id -1 and status "1".
                case SmDefine.ActionTask.Add://Them
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow row = newDataTable.NewRow();
                        newDataTable.Rows.Add(row);
                        newDataTable.Rows[0]["id"] = -1;
                        newDataTable.Rows[0]["status"] = "1";
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.Edit://Sua
                    try
                    {
                        // The copy is taken before the table is bound, so it keeps the values as
                        // read from the database.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                            OldRow = newDataTable.Copy();
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.View://Xem
                    try
                    {
                        // Clearing LastEditRow means a View never hands a row back to
                        // StartUp.Extend_oBrowse_Command.
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }

                    break;
                // Copy loads the source record and resets id to -1 and status to "1"; since the
                // mode stays Copy, saveNewForm takes its insert branch and a new record is created
                // from these values.
                case SmDefine.ActionTask.Copy://Copy
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        newDataTable.Rows[0]["id"] = -1; 
                        newDataTable.Rows[0]["status"] = "1";
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            this.gridMain.DataContext = newDataTable;

            // Queued at Background priority so it runs after the window has finished loading; View
            // leaves focus where it is.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (StartUp.currActionTask != SmDefine.ActionTask.View)
                    txtma_thue.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // In View nothing is saved; OK just closes and reports not cancelled.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
                return;
            }

            // A failed check keeps the dialog open with focus on the offending field.
            if (!CheckValid()) return;

            saveNewForm();

            // Returns the shared mode to None, so when showWindow tests currActionTask after
            // ShowDialog it sees a saved action, not View.
            StartUp.currActionTask = SmDefine.ActionTask.None;

            this.IsCancel = false;
            this.Close();
        }

        private void saveNewForm()
        {
            StartUp.LastEditRow = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            newDataTable.AcceptChanges();

            // User id and name come from the first row of the session's UserInfo table; int.Parse
            // throws if user_id is not an integer.
            int userId = int.Parse(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                string userName = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            // Edit stamps only the date, time and user columns; the else branch, reached by Add
            // and Copy, also fills the same columns suffixed 0 and then inserts.
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;

                // Without OldRow the update is skipped, but LastEditRow is still set below.
                if (OldRow != null)
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], JalroTra.StartupBase.SysObj, "id");

            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;

                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["user_name0"] = userName;

                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], JalroTra.StartupBase.SysObj, "id");

            }
            
            // Select() with no filter returns the rows in table order, so this is the first row;
            // StartUp.showWindow reloads the browse at it.
            StartUp.LastEditRow = newDataTable.Select()[0];
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each showing its own message and
        /// focusing its field: code entered, group not empty, code not used by another row, group
        /// not used by another row.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtma_thue.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(1000, "Chưa vào mã [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_thue.Focus();
                return false;
            }

            if (txtNhom_thue.Text.Trim() == string.Empty)
            {
                JalroTra.ExMessageBox.Show(1002, "Chưa vào nhóm thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhom_thue.Focus();
                return false;
            }

            if (CheckMa_thue(txtma_thue.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(1033, "Mã thuế đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_thue.Focus();
                return false;
            }

            if (CheckNhom_thue(txtNhom_thue.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(1034, "Nhóm thuế đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhom_thue.Focus();
                return false;
            }
            return true;
        }

        bool CheckMa_thue(string ma_thue)
        {
            // In Add and Copy id stays -1, so the id != @Id filter excludes only a row whose id is
            // -1; in Edit it excludes the record being edited, so keeping its own code passes.
            int id = -1;
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit) id = (int)newDataTable.Rows[0]["id"];

            SqlCommand cmd = new SqlCommand("SELECT 1 FROM dmthue90 WHERE id != @Id AND ma_thue = @Ma_thue");

            cmd.Parameters.Add("@Ma_thue", SqlDbType.VarChar).Value = ma_thue;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = id;

            object obj = JalroTra.Sql.ExcuteScalar(cmd);

            // SELECT 1 yields a value only when a matching row exists, so true means the code is
            // already taken.
            return !(obj == null || obj == DBNull.Value);
        }

        bool CheckNhom_thue(string nhom_thue)
        {
            // Same id rule as CheckMa_thue: only Edit excludes the current record from the
            // duplicate search.
            int id = -1;
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit) id = (int)newDataTable.Rows[0]["id"];

            SqlCommand cmd = new SqlCommand("SELECT 1 FROM dmthue90 WHERE id != @Id AND nhom_thue = @Nhom_thue");

            cmd.Parameters.Add("@Nhom_thue", SqlDbType.VarChar).Value = nhom_thue;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = id;

            object obj = JalroTra.Sql.ExcuteScalar(cmd);

            return !(obj == null || obj == DBNull.Value);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shared GotFocus handler; trims leading and trailing spaces and selects the text so
            // typing replaces it.
            var txt = sender as TextBox;
            txt.Text = txt.Text.Trim();
            txt.SelectAll();
        }

        private void txtMa_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Fills the name from the lookup row chosen for the code, from ten_thue when M_LAN is
            // "V" and from ten_thue2 otherwise; with no lookup row the name is cleared.
            if (txtma_thue.RowResult == null)
                txtTen_thue.Text = "";
            else
                txtTen_thue.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtma_thue.RowResult["ten_thue"].ToString() : txtma_thue.RowResult["ten_thue2"].ToString();
        }


        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied status box writes 0 straight into the bound row.
            if (txtstatus.Text == "") newDataTable.Rows[0]["status"] = 0;
        }
    }
}

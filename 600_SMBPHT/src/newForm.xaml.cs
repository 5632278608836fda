/*
 * Edits one record of the table named by StartUp.sqlTableName, with the mode set by
 * StartUp.currActionTask (Add, Edit, View or Copy). On load it caps text box lengths from the
 * table's column sizes. It then fills newDataTable through StartUp.GetRow, generating a key where
 * auto-numbering applies, and binds the table to gridMain. OK runs CheckValid and then
 * saveCustomer, which inserts or updates the row and hands the table back through
 * StartUp.LastEditTable. A successful save sets currActionTask to None before closing. Any other
 * close reaches FormList_Closed with the task still set, so SysFunc.RollbackMadm runs there.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;

namespace SMBPHT
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {
        /// <summary>
        /// Single-row table bound to gridMain, replaced during Loaded. Both validation and save
        /// read Rows[0], so they require the row to exist.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Holds a copy of the row as it was loaded, set only in Edit mode. It supplies the
        /// original key for the update and detects key changes in CheckValid.
        /// </summary>
        private DataTable OldRow = null;
        private DataTable _ctbpht;
        /// <summary>
        /// Resource object whose IsEditMode is switched by EnableEditMode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Resource whose Value tracks whether status2 is "1"; txtstatus2_TextChanged keeps it
        /// current.
        /// </summary>
        private CodeValueBindingObject Isbptt;
        public newForm()
        {
            InitializeComponent();
            // The resources are looked up after InitializeComponent because they come from the
            // XAML resources it loads.
            FormInEditMode = (EditModeBindingObject) this.FindResource("IsInEditMode");
            Isbptt = (CodeValueBindingObject) this.FindResource("Isbptt");
            // In view mode the form starts with IsCancel false and offers only the close
            // button.
            IsCancel = (StartUp.currActionTask != ActionTask.View);
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1; // 1: the one-button style
        }   
        #region Helper Method

        /// <summary>
        /// Sets each text box's MaxLength from the column lengths of the table schema, so typed
        /// values cannot exceed the database field width.
        /// </summary>
        private void LoadForm()
        {
            DataTable dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txtma_bpht.MaxLength = ListFunc.GetLengthColumn(dt, "ma_bpht");
            txtten_bpht.MaxLength = ListFunc.GetLengthColumn(dt, "ten_bpht");
            txtten_bpht2.MaxLength = ListFunc.GetLengthColumn(dt, "ten_bpht2");
            txtma_tra_cuu.MaxLength = ListFunc.GetLengthColumn(dt, "ma_tra_cuu");
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
            
        }

        #endregion
        #region Event Handlers

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key text box is found by naming convention, "txt" followed by the key column
            // name. It may be null, so each use is guarded.
            TextBox txtBox = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtBox != null)
            {
                txtBox.SelectAll();
                txtBox.Focus();
            }

            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow row = newDataTable.NewRow();
                        
                        // Auto-numbering applies only when option M_AUTO_LIST_NUM is "1". A key
                        // from SysFunc.IncreaseCode is tried first, but only when a current key
                        // exists and DmdmInfo has a row for this table with increase_type 2. That
                        // key is kept only if it fits txtma_bpht.MaxLength. Example: MaxLength 8
                        // with a 9-character result leaves the key blank, so SysFunc.GetNewMadm
                        // supplies one instead.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey)
                                && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName +
                                                                      "' and  increase_type = 2").Length > 0)
                            {
                                //lay ma hien thoi tu bang dmdm

                                string newkey = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey,
                                                                     StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(newkey) && newkey.Length <= txtma_bpht.MaxLength)
                                    row[StartUp.SqlTableKey] = newkey;
                            }
                            // A fresh NewRow has DBNull in the key column, and its ToString is
                            // empty, so this fallback runs whenever IncreaseCode was skipped or
                            // rejected.
                            if (string.IsNullOrEmpty(row[StartUp.SqlTableKey].ToString().Trim()))
                                row[StartUp.SqlTableKey] =
                                    SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                        row["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                        // Deferred at Background priority, the lookup runs after this handler has
                        // finished and gridMain.DataContext is set. At that point txtma_dvcs
                        // already shows the ma_dvcs value assigned here, and its name label can be
                        // filled.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background
                                                    , (Action) (() =>
                                                                    { 
                                                                        txtma_dvcs.SearchInit();
                                                                        txtma_dvcs_PreviewLostFocus(null, null);
                                                                    }));

                        // New records start with status2 "0". In that state Isbptt is false and
                        // CheckValid does not require txttk_dd.
                        row["status"] = "1";
                        row["status2"] = "0";
                   
                        
                        // The row is added only after all defaults are set. If anything above
                        // throws, the error is logged and the table may have no row, yet it is
                        // still bound below.
                        newDataTable.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }

                    break;

                case ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // The copy keeps the original values, including the key, because the
                        // user's edits go straight into the bound row.
                        if (newDataTable.Rows.Count > 0)
                            OldRow = newDataTable.Copy();

                        // Asks the stored procedure for a count for this table and key. When the
                        // count is zero or less, the key box becomes read-only and focus moves to
                        // the name box. Otherwise the key stays editable.
                        SqlCommand sqlCommand = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        sqlCommand.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        sqlCommand.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int rowCount = (int)StartupBase.SysObj.ExcuteScalar(sqlCommand);
                        if (rowCount <= 0)
                        {
                            if (txtBox != null)
                                txtBox.IsReadOnly = true;

                            TextBox txtBox2 = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                            if (txtBox2 != null)
                            {
                                txtBox2.SelectAll();
                                txtBox2.Focus();
                            }
                        }
                        else txtBox.Focus();


                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.View:
                    try
                    {
                        // A view never saves here, so LastEditTable stays null for this mode.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1; // 1: the one-button style
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.Copy:
                    try
                    {
                        // Copy starts from the selected row. A non-blank ma_dvcs is replaced with
                        // the current one, and the key is regenerated under the same rules as Add.
                        // Rows[0] must exist; if it does not, the exception is logged.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows[0]["ma_dvcs"].ToString().Trim() != "")
                            newDataTable.Rows[0]["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;

                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey)
                                && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName +
                                                                      "' and  increase_type = 2").Length > 0)
                            {
                                //lay ma hien thoi tu bang dmdm

                                string newkey = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey,
                                                                     StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(newkey) && newkey.Length <= txtma_bpht.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = newkey;
                            }
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] =
                                    SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Binding happens in every mode, even after a logged exception, so the form always has
            // a DataContext.
            gridMain.DataContext = newDataTable;
        }

        /// <summary>
        /// Writes the row with user and time stamps; view mode writes nothing. LastEditTable is
        /// cleared first and set only after the database call returns, so an exception leaves it
        /// null.
        /// </summary>
        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;
            // Commits the bound edits in the table before the stamp columns are written.
            newDataTable.AcceptChanges();

            // user_id must parse as an integer, or Int32.Parse throws and nothing is saved.
            int user_id = Int32.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // The search column is filled only when the table has one.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            // Edit updates only the modification stamps and keys the update on OldRow's values, so
            // a changed key still finds its original record. With no OldRow, nothing is written.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = System.DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                if (OldRow != null)
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0],
                                                     newDataTable.Rows[0], StartupBase.SysObj);
            }


            else
            {
                // Every non-Edit task that reaches here (Add, Copy) inserts with the creation
                // stamps (suffix 0) equal to the modification stamps. Example: date gets today at
                // midnight and time a string such as "14:05:09".
                newDataTable.Rows[0]["date"] = System.DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = System.DateTime.Now.Date;
                newDataTable.Rows[0]["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;

                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }

            // Set only after the insert or update returns, so the caller sees the saved table only
            // on success.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, because each step is guarded by
        /// result. Each failure selects the first tab, shows a numbered message and focuses the
        /// offending control. The checks are: key present, key free of invalid characters, key
        /// neither duplicated nor nested, name present, and txttk_dd valid when status2 is "1".
        /// </summary>
        private bool CheckValid()
        {
            bool result = true;
            string value;
            if (result && txtma_bpht.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!",
                                "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpht.Focus();

                result = false;
            }

            if (result && txtma_bpht.Text.Trim() != "")
            {
                // CheckInValidCode returns the offending characters, and an empty string means the
                // key is acceptable.
                value = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_bpht.Text.Trim());
                if (value != "")
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(55, StartupBase.SysObj, "Mã không được chứa các ký tự [" + value + "]!",
                                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_bpht.SelectAll();
                    txtma_bpht.Focus();
                    result = false;
                }

                if (result)
                {
                    try
                    {
                        bool checkCode = true;
                        // In Edit mode the database checks matter only when the key changed.
                        // Example: original "A01" and current "A01" give checkCode false, so both
                        // checks are skipped; "A02" turns them on.
                        if (StartUp.currActionTask == ActionTask.Edit && result)
                        {
                            checkCode = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() !=
                                newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                checkCode = true;
                        }
                        SqlCommand sqlCommand = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        sqlCommand.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        sqlCommand.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value =
                            txtma_bpht.Text.Trim();
                        // The count query runs even when checkCode is false, but its result is
                        // then ignored.
                        int rowCount = (int)StartupBase.SysObj.ExcuteScalar(sqlCommand);
                        if (rowCount > 0 && checkCode)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(60, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!",
                                            "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_bpht.SelectAll();
                            txtma_bpht.Focus();
                            result = false;
                        }
                        if (result && checkCode)
                        {
                            // In Edit mode the old key is passed along so the record's own current
                            // code is not reported as a clash.
                            string oldCode = "";
                            if (StartUp.currActionTask == ActionTask.Edit)
                                oldCode = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName,
                                                           StartUp.SqlTableKey, txtma_bpht.Text.Trim(), oldCode))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(65, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!",
                                                "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_bpht.SelectAll();
                                txtma_bpht.Focus();
                                result = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        result = false;
                    }
                }
            }

            if (result && txtten_bpht.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(70, StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_bpht.Focus();
                result = false;
            }

           
            // txttk_dd is required only when status2 is "1". The text must be non-empty and pass
            // the control's own CheckLostFocus after SearchInit.
            if (result &&  txtstatus2.Text.Trim() == "1")
            {
                txttk_dd.SearchInit();
                if ((txttk_dd.Text.Trim() == "" || !txttk_dd.CheckLostFocus()) )
                {

                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(710, StartupBase.SysObj, "Chưa vào tk cpdd!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txttk_dd.IsFocus = true;
                    result = false;
                }
               
            }
            return result;

        }

        /// <summary>
        /// Turn En/Dis Able edit mode for current Form
        /// </summary>
        /// <param name="isEditMode">True : edit or false : not </param>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion

        
        /// <summary>
        /// In view mode OK only closes with IsCancel false and saves nothing here. Otherwise it
        /// saves only after validation passes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
            }

            else if (CheckValid())
            {
                saveCustomer();
                // Resetting the task before Close keeps FormList_Closed from rolling back the code
                // that has just been saved.
                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                this.Close();
            }

        }
        /// <summary>
        /// Alt+Enter in the note box inserts a line break at the caret instead of ending the entry.
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                var txt = (sender as TextBox);
                txt.SelectedText = Environment.NewLine;
                // Moves the caret past the inserted break and collapses the selection, so further
                // typing continues after it.
                txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                txt.SelectionLength = 0;
            }
        }


        /// <summary>
        /// Returns false for Alt held in txtghi_chu, which leaves Alt+Enter there to
        /// txtghi_chu_PreviewKeyDown. Every other case defers to the base class.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {

            if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu" && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                
                return false;
            }
            return base.IsEnterToPassObject(sender);
        }

        private void txtma_tra_cuu_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims the text on focus so SelectAll covers only the visible code, without trailing
            // padding.
            txtma_tra_cuu.Text = txtma_tra_cuu.Text.Trim();
            txtma_tra_cuu.SelectAll();
        }

        /// <summary>
        /// Reaching here with a task still set means no save completed, so the generated code is
        /// rolled back. The reset means a later open starts from None.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != ActionTask.None)
                SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // The rollback runs here, and Close then triggers FormList_Closed, which rolls back
            // again if the task is not None.
            SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifiers closes without saving. Rollback is left to FormList_Closed.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtma_bpht_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_bpht.Text = txtma_bpht.Text.Trim();
            txtma_bpht.SelectAll();
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            // A cleared status box stores 0 in the row instead of leaving the column empty.
            if (txtstatus.Text == "") newDataTable.Rows[0]["status"] = 0;
        }

      
        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_dvcs when option M_LAN is "V", otherwise ten_dvcs2, or a blank when the
            // lookup has no row. Loaded calls this with null arguments, which is possible because
            // they are never read.
            tblten_ma_dvcs.Text = txtma_dvcs.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
        }

        private void txtstatus2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtstatus2.Text == "") newDataTable.Rows[0]["status2"] = 0;
            // Any status2 other than "1" empties txttk_dd, matching CheckValid, which requires
            // that field only for "1".
            if (txtstatus2.Text.Trim() != "1")
                txttk_dd.Text = "";

        }

        private void txttk_dd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Mirrors the ma_dvcs label, but reads the language from StartupBase.M_LAN instead of
            // the option table.
            if (txttk_dd.RowResult == null)
            {
                tblTentk_dd.Text = "";
            }
            else if (StartupBase.M_LAN == "V") tblTentk_dd.Text = txttk_dd.RowResult["ten_tk"].ToString();
            else
                tblTentk_dd.Text = txttk_dd.RowResult["ten_tk2"].ToString();
        }

        private void btnDsDvcs_Click(object sender, RoutedEventArgs e)
        {
            // The field is replaced with whatever SysFunc.GetUnits returns for its current text.
            txtma_dvcs.Text = SysFunc.GetUnits(txtma_dvcs.Text);
        }

        private void txtstatus2_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Example: "1" gives true; "0", "" or any other text gives false.
            Isbptt.Value = txtstatus2.Text.Trim() == "1";
        }
    }
}

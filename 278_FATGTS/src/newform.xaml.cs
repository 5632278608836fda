/*
 * Edits one record of the table named by StartUp.sqlTableName in the Add, Edit, View or Copy mode
 * given by StartUp.currActionTask. On load it fetches the record with StartUp.GetRow, prepares row
 * 0 for the mode and binds gridMain to that DataTable. OK runs CheckValid and then save, which
 * stamps user and time fields, inserts or updates through ListFunc, publishes the table in
 * StartUp.LastEditTable, and sets currActionTask to None before closing. Any close while
 * currActionTask is still not None calls SysFunc.RollbackMadm, so leaving without a successful
 * save rolls back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using JalroTra;
using LordeVik;
using SmDefine;
using LorlaNor;

namespace FATGTS
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {
        /// <summary>
        /// Table bound to gridMain. Row 0 is the record being edited, and save reads and writes
        /// only row 0.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the fetched table, taken in Edit mode only when a row came back. CheckValid
        /// and save treat its row 0 as the record's original values, including the original key.
        /// </summary>
        private DataTable OldRow = null;
        public newForm()
        {
            InitializeComponent();
            // Takes the system object and language from StartupBase statics, so these must be set
            // before the form is built.
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            //EditMode binding
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // Change to Close button
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;
        }

        private void LoadForm()
        {
            // Column list of the target table, used only to size the text boxes below.
            DataTable dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txtloai_tg_ts.Text = "1";
            // Each MaxLength comes from the database column. newForm_Loaded calls LoadForm before
            // its switch because Add and Copy compare a generated key against
            // txtma_tg_ts.MaxLength.
            txtma_tg_ts.MaxLength = ListFunc.GetLengthColumn(dt, "ma_tg_ts");
            txtten_tg_ts.MaxLength = ListFunc.GetLengthColumn(dt, "ten_tg_ts");
            txtten_tg_ts2.MaxLength = ListFunc.GetLengthColumn(dt, "ten_tg_ts2");
           // Title show
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key box is found by the name "txt" + SqlTableKey. If no control has that name,
            // this is null and Edit mode cannot lock the key.
            TextBox textbox = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
           
            txtloai_tg_ts.SelectAll();
            txtloai_tg_ts.Focus();
            // Load Record
            switch (StartUp.currActionTask)
            {
                // Add new record
                case ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        DataRow newRow = newDataTable.NewRow();
                        // The same default of 1 that LoadForm puts into txtloai_tg_ts.
                        newRow["loai_tg_ts"] = 1;
                        // Get new Index
                        if (((object)StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM")).ToString().Equals("1"))
                        {
                            // A code is generated only when option M_AUTO_LIST_NUM is "1",
                            // currSqlTableKey is not empty, and DmdmInfo has a row for this table
                            // with increase_type 2. If any of these fails, the key stays blank for
                            // the user to type.
                            if (!(string.IsNullOrEmpty(StartUp.currSqlTableKey) || StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length <= 0))
                            {
                                string code = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                // A generated code is dropped if it is empty or too long. For
                                // example, a 12-character code with MaxLength 10 leaves the key
                                // blank.
                                if (!(string.IsNullOrEmpty(code) || code.Length > txtma_tg_ts.MaxLength))
                                    newRow[StartUp.SqlTableKey] = code;
                            }
                        }
                        // The row is added last, so an exception in code generation leaves the
                        // table without the new row, and the grid binds to whatever GetRow
                        // returned.
                        newDataTable.Rows.Add(newRow);
                    }
                    catch (Exception ex)
                    {
                       ErrorLog.CatchMessage(ex);
                    }
                    break;
                // Edit record
                case ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        if (newDataTable.Rows.Count > 0)
                        { 
                            // If GetRow returns no rows, OldRow stays null. save then skips the
                            // update, and CheckValid's key comparison reads OldRow.Rows[0].
                            OldRow = newDataTable.Copy();
                        }

                        // Not allow to EDIT [ma_tg_ts] if it's referenced in 'Other TABS'
                        SqlCommand check = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        check.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        check.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        // CheckDeleteListId is asked about the key of the selected record,
                        // currSqlTableKey. A result of zero or less locks both the key and
                        // txtloai_tg_ts, and moves focus to the box named "txt" +
                        // SqlTableObjectName.
                        int canDelete = (int)StartupBase.SysObj.ExcuteScalar(check);
                        if (canDelete <= 0)
                        {
                            // The lock depends on the key box having been found at load time.
                            if (textbox != null)
                            {
                                textbox.IsReadOnly = true;
                                txtloai_tg_ts.IsReadOnly = true;
                                TextBox textbox1 = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                                if (textbox1 != null)
                                {
                                    textbox1.SelectAll();
                                    textbox1.Focus();
                                 }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                       ErrorLog.CatchMessage(ex);
                    }
                    break;
                // View record
                case ActionTask.View:
                    try
                    {
                        // View clears LastEditTable, so nothing from a viewed record is handed
                        // back.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);

              // Repeats the button switch made in the constructor for View.
              ConfirmGV.ButtonType = 1;                    }
                    catch (Exception ex)
                    {
                       ErrorLog.CatchMessage(ex);
                    }
                    break;
                // Copy record
                case ActionTask.Copy:
                    try
                    {
                        // Copy reuses the fetched row itself as the new record. Unless a code is
                        // generated below, row 0 keeps the key it was fetched with. If GetRow
                        // returns no rows, Rows[0] throws and the exception is only logged.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        // Get new Index
                        if (((object)StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM")).ToString().Equals("1"))
                        {
                            if (!(string.IsNullOrEmpty(StartUp.currSqlTableKey) || StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length <= 0))
                            {
                                string code = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!(string.IsNullOrEmpty(code) || code.Length > txtma_tg_ts.MaxLength))
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = code;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                       ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Set DataContext
            gridMain.DataContext = newDataTable;
        }
        
        /// <summary>
        /// Save data
        /// </summary>
        private void save()
        {
            // Cleared first, so View or a failure part-way through leaves it null. It is set
            // again only after the insert or update returns.
            StartUp.LastEditTable = null;
            // View
            if (StartUp.currActionTask == ActionTask.View)
            {
                // View writes nothing in this form. OK only closes it.
                return;
            }
            // Edits coming from binding are accepted first, so the stamps written below remain
            // pending changes on row 0. user_id must parse as an int, or int.Parse throws, and
            // nothing here catches it.
            newDataTable.AcceptChanges();
            // Get User infor
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // Get strSearch before save
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            // Save table for Edit
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                // Edit stamps only the modification fields date, time, user_id and user_name. The
                // creation fields keep their stored values.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                // The update call receives both the snapshot row and the edited row. With no
                // snapshot, Edit writes nothing, yet LastEditTable is still set below.
                if (OldRow != null)
                {
                    // Edit
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            // Save table for ADD or COPY
            else
            {
                // Add and Copy stamp the modification fields and the creation fields (date0,
                // time0, user_id0, user_name0) with the same moment and user.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
                
            }
            // Reached only when the insert or update call returns without throwing.
            StartUp.LastEditTable = newDataTable;
        }

        // Check data

        private bool CheckValid()
        {
            // Every check runs only while checkValid is still true, so at most one message
            // appears. The order is: type empty, key empty, invalid characters, key already
            // exists, key nesting, name empty. Focus and the first tab go to the field that
            // failed.
            bool checkValid = true;
            // loai_tg_ts
            if (txtloai_tg_ts.Text.Trim() == string.Empty && checkValid == true)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1015, StartupBase.SysObj, "Chưa vào loại lý do tăng/giảm TSCĐ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_tg_ts.Focus();
                checkValid = false;
            }
            // ma_tg_ts
            if (txtma_tg_ts.Text.Trim() == string.Empty && checkValid == true)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1020, StartupBase.SysObj, "Chưa nhập mã tăng/giảm tài sản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_tg_ts.Focus();
                checkValid = false;
            }
            // Check Invalid            
            if (txtma_tg_ts.Text.Trim() != "" && checkValid == true)
            {
                // CheckInValidCode returns the offending characters, or an empty string when the
                // key passes. The characters are shown inside the message.
                string check = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_tg_ts.Text.Trim());
                if (check != "" && checkValid == true)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1025, StartupBase.SysObj, "Mã không được chứa các ký tự ["+check+"]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_tg_ts.SelectAll();
                    txtma_tg_ts.Focus();
                    checkValid = false;
                }
                if (checkValid == true)
                {
                    try
                    {
                        // check2 says whether the key must be checked for uniqueness. In Add and
                        // Copy it is always true. In Edit it is true only when the trimmed bound
                        // key differs from the snapshot's, so editing "A01" into "A01 " skips both
                        // database checks.
                        bool check2 = true;
                        if (StartUp.currActionTask == ActionTask.Edit && checkValid == true)
                        {
                            check2 = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                check2 = true;
                        }
                        // Check for exist
                        SqlCommand check1 = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        check1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        check1.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_tg_ts.Text.Trim();
                        // The existence query runs even when check2 is false, but its result then
                        // has no effect.
                        int _result = (int)StartupBase.SysObj.ExcuteScalar(check1);
                        // Exit
                        if (_result > 0 && check2 == true)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(1030, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_tg_ts.SelectAll();
                            txtma_tg_ts.Focus();
                            checkValid = false;
                        }
                        if (checkValid == true && check2 == true)
                        {
                            // In Edit, the original key is passed to CheckStringContain. In Add
                            // and Copy an empty string is passed.
                            string current_ma = "";
                            if (StartUp.currActionTask == ActionTask.Edit)
                                current_ma = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_tg_ts.Text.Trim(), current_ma) == true)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(1035, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_tg_ts.SelectAll();
                                txtma_tg_ts.Focus();
                                checkValid = false;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing database check is logged and counts as invalid, so the form
                        // stays open.
                        ErrorLog.CatchMessage(ex);
                        checkValid = false;
                    }
                }
            }
            // ten_tg_ts
            if (checkValid == true && txtten_tg_ts.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1040, StartupBase.SysObj, "Chưa nhập tên tăng/giảm tài sản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_tg_ts.Focus();
                checkValid = false;
            }            
            return checkValid;
        }
        
        private void txtma_tg_ts_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims the key as it gains focus, so stray spaces are visible before the validation
            // trims it again.
            txtma_tg_ts.Text = txtma_tg_ts.Text.Trim();
            txtma_tg_ts.SelectAll();
        }

        //Test Binding
        EditModeBindingObject FormInEditMode;
        public void EnableEditMode(bool isEditMode)
        {
            // Sets the flag on the IsInEditMode resource fetched in the constructor, so anything
            // bound to that resource follows it.
            FormInEditMode.IsEditMode = isEditMode;
        }
        // Exit sequence
       
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View closes without validating or saving. In other modes an invalid form stays open
            // with the message from CheckValid.
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.Close();
                return;
            }
            else if (CheckValid() == true)
            {
                save();
                // Clearing the task before Close stops FormList_Closed from rolling back a record
                // that was just saved.
                StartUp.currActionTask = ActionTask.None;
                this.Close();
            }
        }
        
        // Exit without save
        private void FormList_Closed(object sender, EventArgs e)
        {
            // Closing by any path other than a successful OK, such as the window's close button,
            // leaves the task set and triggers the rollback.
            if (StartUp.currActionTask != ActionTask.None) SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName); 
            StartUp.currActionTask = ActionTask.None;        
        }
         private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel rolls back at once. The Close below then raises Closed, which calls
            // RollbackMadm again while currActionTask is not None.
            SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }
        
         // Exit when press ESC
        // Exit without save the changes
        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape with no modifier only clears LastEditTable. This handler does not close the
            // form itself.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    StartUp.LastEditTable = null;
                }
            }
        }

  private void txtloai_tg_ts_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied type box goes back to "1", the same default that LoadForm and a new row
            // use.
            if (string.IsNullOrEmpty(txtloai_tg_ts.Text.Trim().ToString()))
                txtloai_tg_ts.Text = "1";
        }

        private void txtloai_tg_ts_GotFocus(object sender, RoutedEventArgs e)
        {
            txtloai_tg_ts.SelectAll();
        }


    }
}

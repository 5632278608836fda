/*
 * Adds, copies, edits or views one group record keyed by the pair loai_nh and ma_nh, working on a
 * DataTable bound to gridMain. On load it reads the record through StartUp.GetRow and the old key
 * pair from StartUp.currSqlTableKey, then sets up the inputs for StartUp.currActionTask. OK runs
 * validateInput and then saveItem, which stamps the audit fields, writes the first row through
 * ListFunc and leaves the table in StartUp.LastEditTable for the caller. Cancel and Escape clear
 * that table instead. State is shared through static StartUp fields, so the task, table names and
 * key string must be set before the window loads.
 */
namespace FXNHCC
{
    using System;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Data;
    using System.Text.RegularExpressions;

    
    using JalroTra;
    using SmDefine;
    using LorlaNor;
    using Infragistics.Windows.Controls;
    using SmErrorLib;
    using Infragistics.Windows.Editors;
    using LordeVik;
    
    /// <summary>
    /// Interaction logic for FrmNhcc.xaml
    /// </summary>
    public partial class FrmNhCc : FormList
    {
        /// <summary>
        /// Taken from the IsInEditMode resource; EnableEditMode only flips its IsEditMode flag.
        /// </summary>
        EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Replaced in FrmNhcc_Loaded by splitting StartUp.currSqlTableKey on ';'. Index 0 is read
        /// as loai_nh and index 1 as ma_nh, so "1;A" gives ["1","A"].
        /// </summary>
        string[] OldKeyValue = new string[2];
        string[] OldKeyCol = new string[2];

        /// <summary>
        /// Old key values, compared after trimming in validateInput to tell whether an edit changed
        /// the key; they stay empty in Add.
        /// </summary>
        string strOldLoai_nh = string.Empty;
        string strOldMa_nh = string.Empty; 
        /// <summary>
        /// Bound to gridMain; saveItem reads and writes only its first row.
        /// </summary>
        DataTable tempDatatable = new DataTable();
        /// <summary>
        /// Snapshot of the loaded record, used as the old values for the keyed update. It stays
        /// null when the lookup returned no rows, and then an edit save skips the database update.
        /// </summary>
        DataTable OldRow = null;

        public bool isExiscc = false;

        public FrmNhCc()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmNhcc_Loaded);
            // FindResource throws if IsInEditMode is not among the window's resources.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // In VIEW mode, IsCancel starts false and the confirm bar shows its one Close
            // button.
            this.IsCancel = (StartUp.currActionTask == ActionTask.View) ? false : true;
            // For Add, Copy and Edit, IsCancel starts true, so any close counts as cancelled until
            // ConfirmGridView_OnOk sets it false.
            if (StartUp.currActionTask == ActionTask.View)
                this.ConfirmGV.ButtonType = ConfirmButtonType.Ok; // the one Close button
        }

        /// <summary>
        /// Changes only the shared flag; it does not touch the read-only state set in
        /// FrmNhcc_Loaded.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        //____________________________________________________________________________________________

        private void FrmNhcc_Loaded(object sender, RoutedEventArgs e)
        {


            // Limits typing to the column widths of StartUp.SqlTableName. validateInput checks the
            // lengths again, against the sqlTableView schema.
            DataTable SchemasTable = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.SqlTableName);
            txtma_nh.MaxLength = ListFunc.GetLengthColumn(SchemasTable, "ma_nh");
            txtten_nh.MaxLength = ListFunc.GetLengthColumn(SchemasTable, "ten_nh");
            txtten_nh2.MaxLength = ListFunc.GetLengthColumn(SchemasTable, "ten_nh2");
            DisplayLanguage = StartupBase.M_LAN;
            // Edit, View and Copy read indexes 0 and 1. A key string without ';' makes index 1
            // throw inside each case's try, where the catch logs it.
            OldKeyCol = StartUp.SqlTableKey.Split(';');
            OldKeyValue = StartUp.currSqlTableKey.Split(';');
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Add appends an empty row to the table returned for sqlTableView, and
                        // that table is what the grid edits.
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = tempDatatable.NewRow();
                        tempDatatable.Rows.Add(newRow);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        if (tempDatatable.Rows.Count > 0)
                        {
                            // The copy is taken before binding, so edits made in the grid do not
                            // alter the old values passed to the keyed update.
                            OldRow = tempDatatable.Copy();
                        }
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];

                        // int.Parse throws on a non-numeric old loai_nh, and the catch logs it
                        // without setting focus. When the check returns true, both key boxes
                        // become read-only, so this edit cannot change the key pair.
                        if (StartUp.CheckExisccMaNhCc(int.Parse(OldKeyValue[0]), OldKeyValue[1]))
                        {
                            txtloai_nh.IsReadOnly = txtma_nh.IsReadOnly = true;
                            txtten_nh.Focus();
                        }
                        else txtloai_nh.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // In VIEW mode, LastEditTable is cleared on load.
                        StartUp.LastEditTable = null;
                        // View sets no focus and takes no snapshot, since saveItem writes nothing
                        // in this mode.
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Copy:
                    try
                    {
                        // Copy keeps the source row's values, including its key, so an unchanged
                        // key pair goes through the same duplicate lookup as a new entry.
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Runs even when a case failed. The grid then shows whatever tempDatatable held, which
            // is the empty table from its initializer if GetRow threw.
            gridMain.DataContext = tempDatatable; 
            if (StartUp.currActionTask != ActionTask.View && StartUp.currActionTask != ActionTask.Edit)
            {
                // Background priority runs this after binding and layout at higher priorities have
                // finished. This way the loai_nh preset from StartUp.loai_nh and the focus are
                // applied to the newly bound row. This applies to ADD and COPY only.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    txtloai_nh.Text = StartUp.loai_nh;
                    txtma_nh.Focus();
                }));
            }     


        } 

        //____________________________________________________________________________________________
        public bool validateInput()
        {
            DataTable SchemasTable = null;
            SchemasTable = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableView);

            // Matches digits only, checked after trimming: " 12 " passes, while "1a", "-1" and "1
            // 2" fail.
            string textValue = @"^\d+$";
            Regex regex = new Regex(textValue);


            

            // The checks run in order and stop at the first failure, which shows one message and
            // focuses the offending box.
            if (txtloai_nh.Text.Trim() == string.Empty)
            {
                ExMessageBox.Show(101, StartupBase.SysObj, "Chưa vào loại nhóm!", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_nh.Focus();
                return false;
            }
            else if (!regex.IsMatch(txtloai_nh.Text.Trim().ToString()))
            {
                ExMessageBox.Show(103, StartupBase.SysObj, "Loại nhóm phải là số!", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_nh.Focus();
                return false;
            }
            else if (txtma_nh.Text.Trim().ToString() == string.Empty)
            {
                ExMessageBox.Show(106, StartupBase.SysObj, "Chưa vào mã nhóm!", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                return false;
            }
            else if (txtten_nh.Text.Trim().ToString() == string.Empty)
            {
                ExMessageBox.Show(107, StartupBase.SysObj, "Chưa vào tên nhóm!", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_nh.Focus();
                return false;
            }

            // For example, with a column width of 3, "1234" fails with message 109 and the first
            // tab is selected.
            int maxLength = ListFunc.GetLengthColumn(SchemasTable, "loai_nh");
            if (txtloai_nh.Text.Trim().Length > maxLength)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(109, StartupBase.SysObj, "Chiều dài loại nhóm không được lớn hơn [" + maxLength + "] ký tự!", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_nh.SelectAll();
                txtloai_nh.Focus();
                return false;
            }
            maxLength = ListFunc.GetLengthColumn(SchemasTable, "ma_nh");
            if (txtma_nh.Text.Trim().Length > maxLength)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(111, StartupBase.SysObj, "Chiều dài mã nhóm không được lớn hơn [" + maxLength + "] ký tự!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.SelectAll();
                txtma_nh.Focus();
                return false;
            }

            // Returns the disallowed characters found in the code, or an empty string when there
            // are none.
            String strignore = LorlaNor.SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_nh.Text.Trim());
            if (strignore != "")
            {
                ExMessageBox.Show(113, StartupBase.SysObj, "Mã không được chứa các ký tự [" + strignore + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                txtma_nh.SelectAll();
                return false;
            }

            // VIEW skips the duplicate lookup.
            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy || StartUp.currActionTask == ActionTask.Edit)
            {
                try
                {
                    // An edit that keeps its key, for example old "1"/"A" and typed "1 "/"A",
                    // returns true without querying, since the record would only match itself.
                    if (txtloai_nh.Text.Trim().ToString() == strOldLoai_nh.Trim() && txtma_nh.Text.Trim().ToString() == strOldMa_nh.Trim() && StartUp.currActionTask == ActionTask.Edit)
                    {
                        return true;
                    }
                    SqlCommand sqlComm = new SqlCommand("Select * From " + StartUp.SqlTableName + " where ma_nh=@ma_nh and loai_nh=@loai_nh");
                    // The regex guarantees digits only, but a value beyond int range such as
                    // "99999999999" makes int.Parse throw. The catch logs it and validation fails.
                    sqlComm.Parameters.Add("@loai_nh", SqlDbType.Int).Value = int.Parse(txtloai_nh.Text.Trim().ToString());
                    // The typed values go in as parameters; only the table name is concatenated
                    // into the SQL.
                    sqlComm.Parameters.Add("@ma_nh", SqlDbType.Char).Value = txtma_nh.Text.Trim().ToString();
                    DataTable dtTamp = StartupBase.SysObj.ExcuteReader(sqlComm).Tables[0];
                    // Any row with the same pair counts as a duplicate.
                    if (dtTamp.Rows.Count > 0)
                    {
                        ExMessageBox.Show(117, StartupBase.SysObj, "Mã đã có hoặc lồng nhau!", "Ledger Desk 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtloai_nh.Focus();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    SmErrorLib.ErrorLog.CatchMessage(e);
                    return false;
                }
            }
            return true;
        }


        //____________________________________________________________________________________________
        public void saveItem()
        {
            

            // Cleared first, so View, or an exception while writing, leaves the caller with no
            // edited table.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
            {

                
            }
            else
            {
                // The user id and name come from the first UserInfo row and are cached on StartUp;
                // int.Parse throws if user_id is not numeric.
                StartUp.M_User_Id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                StartUp.M_User_Name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                // Rebuilds the search column only when the table has one. The table is passed by
                // ref, so the helper may replace tempDatatable.
                if (tempDatatable.Columns.Contains("search"))
                    LorlaNor.SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.SqlTableName, ref tempDatatable);
                if (StartUp.currActionTask == ActionTask.Edit)
                {
                    // Edit stamps only the modification fields: date holds today's date with no
                    // time, and time holds a string such as "14:05:09".
                    tempDatatable.Rows[0]["date"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                    tempDatatable.Rows[0].SetField("user_id", StartUp.M_User_Id);
                    tempDatatable.Rows[0].SetField("user_name", StartUp.M_User_Name);
                    if (OldRow != null)
                    {
                        // The record is found by SqlTableKey using the old row's values, so a
                        // changed key pair still updates the original record.
                        ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], tempDatatable.Rows[0], StartupBase.SysObj);
                    }
                    StartUp.LastEditTable = tempDatatable;
                }
                else
                {
                    tempDatatable.Rows[0]["date"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                    tempDatatable.Rows[0].SetField("user_id", StartUp.M_User_Id);
                    tempDatatable.Rows[0].SetField("user_name", StartUp.M_User_Name);

                    // Add and Copy also fill the creation fields ending in 0 with the same stamp,
                    // then insert Rows[0] as a new record.
                    tempDatatable.Rows[0]["date0"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField("time0", DateTime.Now.ToString("HH:mm:ss"));
                    tempDatatable.Rows[0].SetField("user_id0", StartUp.M_User_Id);
                    tempDatatable.Rows[0].SetField("user_name0", StartUp.M_User_Name);
                    ListFunc.inserRowInDataBase(StartUp.SqlTableName, tempDatatable.Rows[0], StartupBase.SysObj);
                    StartUp.LastEditTable = tempDatatable;
                }
            }
        }
        //____________________________________________________________________________________________

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // validateInput shows its own message and sets focus, so a failure only needs to
            // return here.
            if (!validateInput())
                return;
            saveItem();
            // The task is reset to None, and IsCancel is set to false so the close counts as
            // confirmed.
            StartUp.currActionTask = ActionTask.None;
            this.IsCancel = false;
            this.Close();
        }

        //____________________________________________________________________________________________

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Clearing LastEditTable tells the caller nothing was saved. IsCancel keeps the value
            // set in the constructor.
            StartUp.LastEditTable = null;
            this.Close();
        }
        //____________________________________________________________________________________________

        private void txtma_nh_GotFocus(object sender, RoutedEventArgs e)
        {
            // Removes leading and trailing spaces, such as padding in a loaded value, each time
            // the box gains focus.
            txtma_nh.Text = txtma_nh.Text.Trim().ToString();
        }
        //____________________________________________________________________________________________

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape closes the window, clearing LastEditTable as Cancel does; Escape
            // with Shift or Ctrl does nothing here.
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (e.Key == Key.Escape)
                {
                    StartUp.LastEditTable = null;
                    this.Close();
                }
        }
        //____________________________________________________________________________________________


        private void txtma_nh_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Upper-cases the code as focus leaves the box, so "ab1" becomes "AB1" before
            // validation and save whenever focus has moved away before OK.
            txtma_nh.Text = txtma_nh.Text.ToUpper().ToString();
        }
        
    }
}

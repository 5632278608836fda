/*
 * Edits one record of the list table named by StartUp.sqlTableName in a WPF window, with the mode
 * chosen by StartUp.currActionTask: Append, Edit, FixItem or Duplicate. The Loaded handler fills
 * newDataTable so that its row 0 is the record, fills in an automatic code where the option
 * allows, and binds that row to gridMain. OK runs CheckValid, which stops at the first failed
 * rule, then SaveNewForm, which inserts or updates through ListFunc and publishes the saved row in
 * StartUp.LastEditRow. Cancel, Escape and FixItem leave LastEditRow null, and closing resets
 * currActionTask to None.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalroTra;
using LordeVik;
using SmDefine;
using LorlaNor;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;

namespace Inkho
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Snapshot of the table as first loaded in Edit mode. It is only set in Edit when rows
        /// exist; it supplies the original key for the update and the old code compared in
        /// CheckValid.
        /// </summary>
        private DataTable OldRow;
        /// <summary>
        /// Holds the record being edited in Rows[0]. The Loaded handler replaces it with the table
        /// from StartUp.GetRow, and all later handlers read or write row 0.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Flag object taken from the window resources in the constructor; EnableEditMode sets its
        /// IsEditMode from outside.
        /// </summary>
        EditModeBindingObject FormInEditMode = null;

        public newForm()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            SysFunc.LoadIcon(this);
            // The resource key must exist in the window's resources, or FindResource throws while
            // the window is being built.
            FormInEditMode = (EditModeBindingObject) this.FindResource("IsInEditMode");
            // FixItem is view-only, so the confirm bar shows a single Ok button; the Loaded
            // handler sets this again after binding.
            if (StartUp.currActionTask == ActionTask.FixItem)
            {
                this.ConfirmGV.ButtonType = ConfirmGridView.ButtonTypes.Ok;
            }
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied status box stores 0 in the bound row instead of leaving the field blank.
            if (this.txtstatus.Text == "")
            {
                this.newDataTable.Rows[0]["status"] = 0;
            }
        }

        private void LoadForm()
        {
            // Reads the column definitions of the table to get text limits. This must run before
            // the Append and Duplicate branches, which compare generated codes against
            // txtma_kho.MaxLength.
            DataTable tbl = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
            txtma_kho.MaxLength = ListFunc.GetLengthColumn(tbl, "ma_kho");
            txtten_kho.MaxLength = ListFunc.GetLengthColumn(tbl, "ten_kho");
            txtten_kho2.MaxLength = ListFunc.GetLengthColumn(tbl, "ten_kho2");
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newCustomerForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key textbox is found by naming convention, for example SqlTableKey "ma_kho"
            // gives txtma_kho; a null result skips the select-and-focus.
            TextBox tb = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);

            if (tb != null)
            {
                tb.SelectAll();
                tb.Focus();
            }
            switch (StartUp.currActionTask)
            {
                case ActionTask.Append:

                    try
                    {
                        // GetRow gives the table shape; a fresh row is built, filled, and added
                        // only after its defaults are set.
                        this.newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        DataRow row = this.newDataTable.NewRow();
                        // Automatic numbering runs only when option M_AUTO_LIST_NUM reads "1".
                        // First, if a current key exists and DmdmInfo marks this table with
                        // increase_type = 2, IncreaseCode derives the next code from it; that code
                        // is kept only if it is non-empty and fits MaxLength.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            //Neu table hien hanh hien tai la table co auto tu tang nextcode
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && JalroTra.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string ma = SysFunc.IncreaseCode(JalroTra.StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);

                                if (!string.IsNullOrEmpty(ma) && ma.Length <= txtma_kho.MaxLength)
                                {
                                    row[StartUp.SqlTableKey] = ma;
                                }
                            }


                            //Neu ma rong thi tu tang ma cua ma_dm
                            if (string.IsNullOrEmpty(row[StartUp.SqlTableKey].ToString().Trim()))
                            {
                                // Fallback when the first step left the key blank: the next code
                                // for the whole table comes from GetNewMadm.
                                row[StartUp.SqlTableKey] = SysFunc.GetNewMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
                            }
                        }
                        // New records start with status "1".
                        row["status"] = "1";
                        this.newDataTable.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the switch still breaks normally, so the code
                        // after it still runs.
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
                    try
                    {
                        // The copy is taken before binding, so OldRow keeps the values as loaded
                        // even after the user edits the bound row.
                        this.newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        if (this.newDataTable.Rows.Count > 0)
                        {
                            this.OldRow = this.newDataTable.Copy();
                        }

                        //Kiem tra xem ma vao co duoc phep sua hay ko
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        //Luu tru so row tra ve
                        int count = (int)JalroTra.StartupBase.SysObj.ExcuteScalar(cmd);
                        if (count <= 0)
                        {
                            if (tb != null)
                            {
                                tb.IsReadOnly = true;
                            }

                            txtten_kho.SelectAll();
                            txtten_kho.Focus();
                        }
                        else
                        {
                            txtma_kho.Focus();
                        }
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.FixItem:
                    try
                    {
                        // FixItem only displays the row; LastEditRow is cleared because nothing
                        // will be saved.
                        StartUp.LastEditRow = null;
                        this.newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Duplicate:
                    try
                    {
                        // Duplicate reads from sqlTableView instead of sqlTableName and reuses the
                        // fetched row 0 in place. Its key is replaced only by the automatic
                        // numbering below; otherwise the copied code stays.
                        this.newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (JalroTra.StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && JalroTra.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string ma = SysFunc.IncreaseCode(JalroTra.StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);

                                if (!string.IsNullOrEmpty(ma) && ma.Length <= txtma_kho.MaxLength)
                                {
                                    this.newDataTable.Rows[0][StartUp.SqlTableKey] = ma;
                                }
                            }

                            //Neu ma rong thi tu tang ma cua ma_dm
                            if (string.IsNullOrEmpty(this.newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                            {
                                this.newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
                            }
                        }
                        // The copy is marked active whatever status the source row had.
                        this.newDataTable.Rows[0]["status"] = "1";  
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
            }

          

            

            // The check box is derived from data: it is ticked exactly when tk_dl holds non-blank
            // text.
            if (this.newDataTable.Rows[0]["tk_dl"].ToString().Trim() == string.Empty)
            {
                this.chkkho_dl.IsChecked = false;
            }
            else
            {
                this.chkkho_dl.IsChecked = true;
            }

            //-- Thuc hien cat khoang trang truoc khi bind
            this.newDataTable.Rows[0]["ma_kho"] = this.newDataTable.Rows[0]["ma_kho"].ToString().Trim();
          
            this.gridMain.DataContext = this.newDataTable;
            // Queued at Background priority so it runs after binding and layout. It initialises
            // the tk_dl lookup and then fills its name box through the lost-focus handler, which
            // ignores its null arguments.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                this.txttk_dl.SearchInit();
                txttk_dl_PreviewLostFocus(null, null);

                if (StartUp.currActionTask == ActionTask.FixItem)
                {
                    this.ConfirmGV.ButtonType = ConfirmGridView.ButtonTypes.Ok;
                }
            }));


        }

        /// <summary>
        /// Writes row 0 to the database. FixItem returns at once, leaving LastEditRow null.
        /// </summary>
        private void SaveNewForm()
        {
            StartUp.LastEditRow = null;
            if ((StartUp.currActionTask == ActionTask.FixItem))
            {
                return;
            }
            // AcceptChanges marks the row unchanged. The write does not depend on DataRow state,
            // because ListFunc is called explicitly with the row.
            this.newDataTable.AcceptChanges();
            // user_id must parse as an int; nothing in this method catches a failure, so it
            // reaches the OK handler.
            int user_id = int.Parse(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // The search column is only refreshed when the table has one; SetStrSearch takes the
            // table by ref.
            if (this.newDataTable.Columns.Contains("search"))
            {
                SysFunc.SetStrSearch(JalroTra.StartupBase.SysObj, StartUp.sqlTableName, ref this.newDataTable);
            }
            if ((StartUp.currActionTask == ActionTask.Edit))
            {
                // Edit stamps only the last-modified fields; the creator fields keep their stored
                // values.
                this.newDataTable.Rows[0]["date"] = DateTime.Now;
                this.newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                this.newDataTable.Rows[0]["user_id"] = user_id;
                this.newDataTable.Rows[0]["user_name"] = user_name;

                if (this.OldRow != null)
                {
                    // The update is matched by the key in OldRow, so a record whose code was
                    // changed is still found under its old code. Without OldRow no update is sent,
                    // but LastEditRow is still set below.
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, this.OldRow.Rows[0], this.newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
                }
            }
            else
            {
                // Append and Duplicate also set the unit from BindingSysObj and fill the creator
                // fields (date0, time0, user_id0, user_name0) with the same values as the modified
                // fields.
                this.newDataTable.Rows[0]["ma_dvcs"] = BindingSysObj.M_ma_dvcs;
                this.newDataTable.Rows[0]["date"] = DateTime.Now;
                this.newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                this.newDataTable.Rows[0]["user_id"] = user_id;
                this.newDataTable.Rows[0]["user_name"] = user_name;
                this.newDataTable.Rows[0]["date0"] = DateTime.Now;
                this.newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                this.newDataTable.Rows[0]["user_id0"] = user_id;
                this.newDataTable.Rows[0]["user_name0"] = user_name;
                //Luu record moi o day
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, this.newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
            }

            // Select() returns the rows in table order, so [0] is the saved record; callers read
            // LastEditRow to learn what was saved.
            StartUp.LastEditRow = this.newDataTable.Select()[0];
        }

        /// <summary>
        /// Each rule runs only while isBreak is still true, so only the first failure is reported.
        /// A failure selects tab 0, shows a numbered message and moves focus. The order is: empty
        /// code, forbidden characters, existing code, nested code, empty name, then the tk_dl
        /// account.
        /// </summary>
        private bool CheckValid()
        {
            bool isBreak = true;
            TextBox tbCode = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            // The name box is found by the same convention, using SqlTableObjectName.
            TextBox tb = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
            if (tbCode != null)
            {
                //Code for empty
                if (tbCode.Text.Trim() == "")
                {
                    if (isBreak)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(1585, JalroTra.StartupBase.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        tbCode.Focus();
                        isBreak = false;
                    }
                }
                // The character, existence and nesting checks read txtma_kho directly, even when
                // the key box found above has another name.
                if (this.txtma_kho.Text.Trim() != string.Empty)
                {
                    //Check Ma nhap co phu hop voi quy dinh hien tai hay ko
                    if (isBreak)
                    {
                        // Returns the forbidden characters found in the code, or an empty string
                        // when there are none.
                        string inValidCode = SysFunc.CheckInValidCode(JalroTra.StartupBase.SysObj, this.txtma_kho.Text.Trim());
                        if (inValidCode != "")
                        {
                            if (isBreak)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(1590, JalroTra.StartupBase.SysObj, "Mã không được chứa các ký tự [" + inValidCode + "] !", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                this.txtma_kho.SelectAll();
                                this.txtma_kho.Focus();
                                isBreak = false;
                            }
                        }

                        if (isBreak)
                        {
                            //Kiem tra ma co ton tai hay lon nho rong
                            try
                            {
                                //Kiem tra xem ma da ton tai hay chua
                                bool isCheckExist = true;
                                //Kiem tra xem ma nhap vao co giong ma cu hay ko?
                                //Neu ma giong ma cu cho phep luu
                                if (StartUp.currActionTask == ActionTask.Edit)
                                {
                                    if (isBreak)
                                    {
                                        //La edit va ma nhap vao giong ma cu nen ko kiem tra check exist
                                        isCheckExist = false;

                                        //Nhung neu code khac code cu thi van kiem tra van de check exist
                                        if (this.OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != this.newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                        {
                                            isCheckExist = true;
                                        }
                                    }
                                }
                                SqlCommand cmdTinh = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                                cmdTinh.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                                cmdTinh.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = this.txtma_kho.Text.Trim();
                                // The stored procedure's count is 0 when the code is free and
                                // greater than 0 when a row already uses it.
                                int count = (int)JalroTra.StartupBase.SysObj.ExcuteScalar(cmdTinh);
                                //Neu 0 la tra ve empty hoac ok
                                //Neu lon hon 0 la tra ve co row 

                                if (count > 0)
                                {
                                    if (isCheckExist)
                                    {
                                        TabInfor.SelectedIndex = 0;
                                        ExMessageBox.Show(1595, JalroTra.StartupBase.SysObj, "Mã [" + StartUp.TableName + "] đã có hoặc lồng nhau!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                        this.txtma_kho.SelectAll();
                                        this.txtma_kho.Focus();
                                        isBreak = false;
                                    }
                                }

                                if (isBreak)
                                {
                                    if (isCheckExist)
                                    {
                                        //Ten bang, Ma Tri, oldcode,

                                        string oldcode = "";
                                        if ((StartUp.currActionTask == ActionTask.Edit))
                                        {
                                            oldcode = this.OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                                        }

                                        // CheckStringContain receives the old code in Edit mode
                                        // and "" otherwise. A true result fails with the same
                                        // message as the existence check.
                                        if (SysFunc.CheckStringContain(JalroTra.StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, this.txtma_kho.Text.Trim(), oldcode))
                                        {
                                            TabInfor.SelectedIndex = 0;
                                            ExMessageBox.Show(1600, JalroTra.StartupBase.SysObj, "Mã [" + StartUp.TableName + "] đã có hoặc lồng nhau!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                            this.txtma_kho.SelectAll();
                                            this.txtma_kho.Focus();
                                            isBreak = false;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {

                                // Any error during the database checks is logged and fails
                                // validation, so no save is attempted.
                                SmErrorLib.ErrorLog.CatchMessage(e);
                                isBreak = false;
                            }
                        }
                    }
                }
            }


            if (tb != null)
            {
                // The name is only checked if all code checks passed.
                if (isBreak && tb.Text.Trim() == string.Empty)
                {
                    if (isBreak)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(1605, JalroTra.StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        tb.Focus();
                        isBreak = false;
                    }
                }
            }
            if (isBreak)
            {
                // The tk_dl lookup reports whether its current value is acceptable. Focus goes
                // through its IsFocus property rather than Focus().
                if (!this.txttk_dl.CheckLostFocus())
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1610, JalroTra.StartupBase.SysObj, "Chưa vào tài khoản hàng tồn kho tại đại lý!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    this.txttk_dl.IsFocus = true;
                    isBreak = false;
                }
            }
            return isBreak;
        }

        private void txttk_dl_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A blank box or an unmatched lookup clears the shown account name.
            if (string.IsNullOrEmpty(this.txttk_dl.Text.Trim()) || this.txttk_dl.RowResult == null)
            {
                txtten_tk_dl.Text = "";
                return;
            }
            // The name column follows the language setting: ten_tk when M_LAN is "V", ten_tk2
            // otherwise.
            txtten_tk_dl.Text = StartupBase.M_LAN.Equals("V") ? txttk_dl.RowResult["ten_tk"].ToString() : txttk_dl.RowResult["ten_tk2"].ToString();
        }

        public void EnableEditMode(bool isEditMode)
        {
            // Only sets the flag object taken from resources in the constructor.
            FormInEditMode.IsEditMode = isEditMode;
        }
        

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In FixItem mode OK just closes, without validating or saving.
            if (StartUp.currActionTask == ActionTask.FixItem)
            {
                Close();
                return;
            }
            // The window stays open when validation fails, so the user can correct the field that
            // was focused.
            if (CheckValid())
            {
                SaveNewForm();
                Close();
            }
        }

        private void chkkho_dl_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unticking clears the stored account and its shown name. Ticking again does not
            // restore them.
            newDataTable.Rows[0]["tk_dl"] = "";
            txtten_tk_dl.Text = "";
        }

        
        private void txtma_kho_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims the code each time it gets focus, then selects it so typing replaces it.
            this.txtma_kho.Text = this.txtma_kho.Text.Trim();
            this.txtma_kho.SelectAll();
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Resets the shared mode so StartUp does not keep this window's task after it closes.
            StartUp.currActionTask = ActionTask.None;
            // Clearing the bindings detaches the controls from newDataTable.
            BindingOperations.ClearAllBindings(txtma_kho);
            BindingOperations.ClearAllBindings(txtten_kho);
            BindingOperations.ClearAllBindings(txtten_kho2);
            BindingOperations.ClearAllBindings(chkkho_dl);
            BindingOperations.ClearAllBindings(txttk_dl);
            BindingOperations.ClearAllBindings(txtten_tk_dl);
            
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancelling reports that nothing was saved.
            StartUp.LastEditRow = null;
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifier keys acts like Cancel. Because this is a key-up handler, it
            // runs when the key is released.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    StartUp.LastEditRow = null;
                    Close();
                }
            }
        }
        
    }
}

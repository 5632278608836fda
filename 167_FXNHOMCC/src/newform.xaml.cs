/*
 * Edits one row of the table named by StartUp.sqlTableName, in Add, Edit, Copy or View mode as set
 * by StartUp.currActionTask. The Loaded handler fetches the row through StartUp.GetRow, prepares
 * its key and binds it to gridMain. OK runs CheckValid and then saveCustomer, which writes the row
 * and hands it back through StartUp.LastEditTable. Cancel, Escape or closing without a successful
 * OK clears LastEditTable. In those paths the key reserved by SysFunc is released with
 * RollbackMadm.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Data;

using SysLib;
using LorlaNor;
using LordeVik;
using SmDefine;
using SmErrorLib;
using System.Data.SqlClient;
using System.Diagnostics;
using JalroTra;

namespace FXNHOMCC
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Resource object from the XAML; EnableEditMode sets its IsEditMode flag.
        /// </summary>
        EditModeBindingObject FormInEditMode;

        
        
        /// <summary>
        /// Table bound to gridMain; saving and validation always read row 0 of it.
        /// </summary>
        DataTable newDataTable = new DataTable();

        /// <summary>
        /// Copy of the row taken before editing, in Edit mode only; it supplies the old values for
        /// the update and the old key for the duplicate checks.
        /// </summary>
        DataTable OldRow = null;

        /// <summary>
        /// Becomes true only after a successful save, so FormList_Closed can tell a saved close
        /// from an abandoned one.
        /// </summary>
        bool isok = false;

        public newForm()
        {
            InitializeComponent();

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // IsCancel stays true until OK succeeds; a view-only form starts with it false, since
            // there is nothing to cancel.
            IsCancel = !(StartUp.currActionTask == ActionTask.View);

            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = JalroTra.ConfirmButtonType.Ok;
        }
        /// <summary>
        /// Caps each text box at its column width, read from the table's SQL field list, so typed
        /// values cannot be longer than the column.
        /// </summary>
        private void LoadForm()
        {
            DataTable tblTableInfo = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txtnh_cc.MaxLength = ListFunc.GetLengthColumn(tblTableInfo, "nh_cc");
            txtten_nh_cc.MaxLength = ListFunc.GetLengthColumn(tblTableInfo, "ten_nh_cc");
			txtten_nh_cc2.MaxLength = ListFunc.GetLengthColumn(tblTableInfo, "ten_nh_cc2");
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();

           // The key box is found by name as "txt" plus the key column; for example, key "nh_cc"
           // gives txtnh_cc.
           TextBox f = (TextBox)SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);

            if (f != null)
            {
                f.SelectAll();
                f.Focus();
            }
            else
            {
                // A missing box is only written to debug output, and loading continues.
                Debug.Write("Findchild not found");
            }

            switch (StartUp.currActionTask)
            {
                // A new empty row is made; its key is filled in only when option M_AUTO_LIST_NUM
                // is "1" and a current key exists.
                case ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        DataRow newRow = newDataTable.NewRow();
                        // tao moi
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey))
                            {
                                // The code is built from the current key by IncreaseCode only if
                                // this table's DmdmInfo entry has increase_type 2. It is kept only
                                // when it is non-empty and fits txtnh_cc.MaxLength.
                                if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    string val = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);

                                    if (!string.IsNullOrEmpty(val))
                                        if (val.Length <= txtnh_cc.MaxLength)
                                            newRow[StartUp.SqlTableKey] = val;
                                }
                                // If the key is still blank, because no code was built or it was
                                // too long, GetNewMadm supplies one.
                                if (string.IsNullOrEmpty(newRow[StartUp.SqlTableKey].ToString().Trim()))
                                    newRow[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                            }
                        }

                        // The row is added only after its key is set; an exception earlier is
                        // logged, and the table stays without the new row.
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
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);

                        if (newDataTable.Rows.Count > 0)
                        {
                            // The copy is taken before binding, so later edits to newDataTable do
                            // not reach OldRow.
                            OldRow = newDataTable.Copy();
                        }

                        // CheckDeleteListId is run for the current key. A result above zero leaves
                        // the key box editable. Otherwise the key box becomes read-only and focus
                        // moves to the box for SqlTableObjectName.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);

                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int val = (int)StartupBase.SysObj.ExcuteScalar(cmd);

                        if (val > 0)
                        {
                            f.SelectAll();
                            f.Focus();
                        }
                        else
                        {
                            f.IsReadOnly = true;
                            TextBox c = (TextBox)SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);

                            c.SelectAll();
                            c.Focus();

                        }


                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }

                    break;

                case ActionTask.View:

                    try
                    {
                        // Viewing reports nothing back, so LastEditTable is cleared.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        ConfirmGV.ButtonType = JalroTra.ConfirmButtonType.Ok;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Copy:

                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        // Uses the same key rules as Add, but they overwrite the key of the
                        // fetched row in place. When the option is off, the copied key is kept.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey))
                            {
                                if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    string val = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);

                                    if (!string.IsNullOrEmpty(val))
                                        if (val.Length <= txtnh_cc.MaxLength)
                                            newDataTable.Rows[0][StartUp.SqlTableKey] = val;
                                }
                                if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }

                    break;
                default:
                    break;
            }

            // Binding comes after the switch, so every mode binds whatever newDataTable holds,
            // even when its branch failed.
            gridMain.DataContext = newDataTable;
        }

        /// <summary>
        /// Stamps audit fields on row 0 and writes it, inserting for Add and Copy and updating for
        /// Edit. Exceptions are not caught here.
        /// </summary>
        void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
            {
                return;
            }
            // Pending edits in the bound table are accepted before the audit fields are written.
            newDataTable.AcceptChanges();

            // User id and name come from the first row of UserInfo; int.Parse throws if user_id is
            // not an integer.
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

            // The search text is rebuilt only for tables that have a search column.
            if (newDataTable.Columns.Contains("search"))
            {
                LorlaNor.SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            }

            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                // Time is stored as text in HH:mm:ss form, for example "14:05:09".
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                if (OldRow != null)
                {
                    // OldRow's row is passed as the old values next to the edited row. Without
                    // OldRow no update is sent.
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                // New rows also get the date0, time0, user_id0 and user_name0 fields, which Edit
                // never touches.
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);

            }

                // LastEditTable is set only when the write path ends without an exception, and
                // View returns before reaching it.
                StartUp.LastEditTable = newDataTable;
           

        }

        /// <summary>
        /// Checks run in order, and each one is guarded by valid, so only the first failure is
        /// shown. The first tab is selected and the offending box focused.
        /// </summary>
        private bool CheckValid()
        {
            bool valid = true;

           
            if (txtnh_cc.Text.Trim() == string.Empty && valid)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(815, StartupBase.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtnh_cc.Focus();
                valid = false;
            }

            if (txtnh_cc.Text.Trim() != "" && valid)
            {
                // A non-empty result names the characters that are not allowed in the key.
                string invalidCharMessage = SysFunc.CheckInValidCode(StartupBase.SysObj, txtnh_cc.Text.Trim());

                if (invalidCharMessage != "" && valid)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(820, StartupBase.SysObj, "Mã không được chứa các ký tự [" + invalidCharMessage + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtnh_cc.SelectAll();
                    txtnh_cc.Focus();
                    valid = false;
                }

                if (valid)
                {
                    try
                    {
                        // In Add and Copy the duplicate checks always run. In Edit they run only
                        // if the key differs from OldRow's: keeping "A01" skips them, changing it
                        // to "A02" runs them.
                        bool checkNested = true;

                        if (StartUp.currActionTask == ActionTask.Edit && valid)
                        {
                            checkNested = false;

                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                checkNested = true;

                        }

                        SqlCommand sqlCmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        sqlCmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        sqlCmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtnh_cc.Text.Trim();
                        // A count above zero from CheckExistListId blocks the save when
                        // checkNested is true.
                        int val = (int)StartupBase.SysObj.ExcuteScalar(sqlCmd);
                        if (val > 0 && checkNested)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(825, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtnh_cc.SelectAll();
                            txtnh_cc.Focus();
                            valid = false;
                        }

                        if (valid && checkNested)
                        {
                            // In Edit the old key is passed to CheckStringContain as the code to
                            // ignore; in Add and Copy it is empty.
                            string ignoreCode = "";
                            if (StartUp.currActionTask == ActionTask.Edit)
                                ignoreCode = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();

                            if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtnh_cc.Text.Trim(), ignoreCode))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(830, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!" , "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                                txtnh_cc.SelectAll();
                                txtnh_cc.Focus();
                                valid = false;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception during the checks is logged and counts as invalid input.
                        ErrorLog.CatchMessage(ex);
                        valid = false;
                    }

                }

            }


            // The name is checked only after the key has passed.
            if (valid && txtten_nh_cc.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(835, StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtten_nh_cc.Focus();
                valid = false;
            }




            return valid;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {          

            //Thoát
            if (StartUp.currActionTask == ActionTask.View)
                {
                    IsCancel = false;
                    Close();
                }
            else
            {
                if (CheckValid()) // kiểm tra nhập hợp lệ
                {
                    saveCustomer(); //Lưu


                    // Resetting the task and setting isok before Close keeps FormList_Closed from
                    // rolling the reserved key back.
                    StartUp.currActionTask = ActionTask.None;
                    IsCancel = false;
                    isok = true;
                    Close();
                }
            }
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Any close without a successful OK, including the Escape path, releases the reserved
            // key and resets the shared task.
            if (!isok)
            {
                SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
                StartUp.LastEditTable = null;
                StartUp.currActionTask = ActionTask.None;
            }
        }

		private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
		{
            // Releases the reserved key before closing; Close then raises FormList_Closed, which
            // runs its own rollback because isok is false.
            SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
			Close();			
		}

		private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
		{
            // The key text is trimmed on every key release; only a bare Escape, with no modifier
            // keys, closes the form.
            txtnh_cc.Text = txtnh_cc.Text.Trim();
			if (Keyboard.Modifiers != ModifierKeys.None || e.Key != Key.Escape)
				return;

			StartUp.LastEditTable = null;
			Close();			
		}


		private void txtma_loai_GotFocus(object sender, RoutedEventArgs e)
		{
            // Entering the key box trims its text and selects all of it, so typing replaces the
            // value.
            txtnh_cc.Text = txtnh_cc.Text.Trim();
			txtnh_cc.SelectAll();
		}

		private void txtma_loai_TextChanged(object sender, TextChangedEventArgs e)
		{

		}
    }
}

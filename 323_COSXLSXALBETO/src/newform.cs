/*
 * A WPF dialog for adding, copying, editing or viewing one row of a list table. The table name,
 * key column and action all come from static StartUp state. On load it caps the text boxes at the
 * column lengths, fetches or creates the row for StartUp.currActionTask, and binds it to gridMain.
 * OK runs CheckValid, then saveCustomer writes the row through ListFunc and publishes it in
 * StartUp.LastEditTable; Cancel and Escape clear that field instead. StartUp.currActionTask is
 * read in the constructor and reset to None after a save and on close, so callers must set it
 * before creating the form.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using LorlaNor;
using JalroTra;
using System.Windows.Input;
using SmErrorLib;
using SmDefine;
using LordeVik;
using TextBox = System.Windows.Controls.TextBox;


namespace COSXLSX.ALBETO
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {

        /// <summary>
        /// Holds the row being worked on as Rows[0]. It becomes gridMain's DataContext; CheckValid
        /// reads the key back from it and saveCustomer writes it out.
        /// </summary>
        private DataTable newDataTable = new DataTable();

        /// <summary>
        /// Set only in Edit mode when a row was loaded, as a copy taken before binding, so it keeps
        /// the original values. saveCustomer passes its first row to the keyed update, and
        /// CheckValid compares its key with the current one.
        /// </summary>
        private DataTable OldRow = null;
        /// <summary>
        /// The "IsInEditMode" resource object, fetched once in the constructor; EnableEditMode only
        /// sets its IsEditMode.
        /// </summary>
        EditModeBindingObject FormInEditMode;


        public newForm()
        {
            

            this.InitializeComponent();

            // FindResource needs the XAML resources, so it must come after InitializeComponent.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // Starts as cancelled for every action except View; the OK handler clears it only
            // after a successful save or in View.
            this.IsCancel = (StartUp.currActionTask != ActionTask.View);
            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = 1; // was ButtonsType.Cancel: one button

        }



        void LoadForm()
        {

            // The column list is requested with square brackets stripped from the table name, so
            // "[abc]" is looked up as "abc".
            DataTable sqlSchemaFieldInfo = LordeVik.ListFunc.GetSqlTableFieldList(StartUp.SysObj, StartUp.sqlTableName.Replace("[", "").Replace("]", ""));

            // Each text box's MaxLength comes from its column's length, so typed values fit the
            // columns; Add and Copy also use txtnhom.MaxLength to reject generated codes that are
            // too long.
            txtnhom.MaxLength = LordeVik.ListFunc.GetLengthColumn(sqlSchemaFieldInfo, "nhom");
            txtten_nhom.MaxLength = LordeVik.ListFunc.GetLengthColumn(sqlSchemaFieldInfo, "ten_nhom");
            
            txtten_nhom2.MaxLength = LordeVik.ListFunc.GetLengthColumn(sqlSchemaFieldInfo, "ten_nhom2");
    
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);

        }


        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();

            // Finds the key box by the naming rule "txt" + key column; with key "nhom" this is
            // txtnhom.
            TextBox txtDefault = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);

            if (txtDefault != null)
            {
                txtDefault.SelectAll();
                txtDefault.Focus();
            }
            else
            {
                // With no key box found, only a debug message is written; the Edit branch then
                // cannot lock it.
                System.Diagnostics.Debug.Write("Findchild not found");
            }


            #region Select Action

            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    {
                        try
                        {
                            // The fetched table supplies the columns; a new row is built from it
                            // and appended below.
                            newDataTable = StartUp.GetRow(StartUp.sqlTableName);

                            DataRow rowNew = newDataTable.NewRow();

                            // Auto-numbering runs only when option M_AUTO_LIST_NUM is "1".
                            // IncreaseCode is tried first, from the current key, when the DmdmInfo
                            // entry for sqlMaDM has increase_type 2; GetNewMadm is the fallback.
                            if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                            {
                                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey))
                                {
                                    if (StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlMaDM + "' and  increase_type = 2").Length > 0)
                                    {
                                        String sTemp = SysFunc.IncreaseCode(StartUp.SysObj,
                                                                        StartUp.currSqlTableKey,
                                                                        StartUp.SqlTableKey,
                                                                        StartUp.sqlTableName);
                                        // A generated code is kept only if it is non-empty and
                                        // fits the box; with MaxLength 8, a 9-character result is
                                        // dropped and the fallback below runs.
                                        if ((!string.IsNullOrEmpty(sTemp)) && (sTemp.Length <= txtnhom.MaxLength))
                                            rowNew[StartUp.SqlTableKey] = sTemp;
                                    }
                                }

                                // A fresh row's key is DBNull unless the column has a default, and
                                // DBNull.ToString() is empty, so the fallback fires whenever
                                // IncreaseCode was skipped or rejected.
                                if (string.IsNullOrEmpty(rowNew[StartUp.SqlTableKey].ToString().Trim()))
                                    rowNew[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlMaDM);
                            }

                            // The row is appended only after its key is set; an exception before
                            // this leaves the new row out of the table.
                            newDataTable.Rows.Add(rowNew);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    }

                case ActionTask.Edit:
                    {
                        try
                        {
                            newDataTable = StartUp.GetRow(StartUp.sqlTableName);

                            if (newDataTable.Rows.Count > 0)
                            {
                                // The copy is taken before binding, so later edits in the form do
                                // not reach OldRow.
                                OldRow = newDataTable.Copy();
                            }


                            // Calls CheckDeleteListId with the list id and the current key; a
                            // result of 0 or less makes the key box read-only and moves focus to
                            // the "txt" + SqlTableObjectName box.
                            SqlCommand checkCmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                            checkCmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlMaDM;
                            checkCmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value =
                                                    StartUp.currSqlTableKey;
                            int iResult = (int)(StartUp.SysObj.ExcuteScalar(checkCmd));

                            if (iResult <= 0)
                            {
                                if (txtDefault != null)
                                    txtDefault.IsReadOnly = true;

                                TextBox txtOjb = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);

                                if (txtOjb != null)
                                {
                                    txtOjb.SelectAll();
                                    txtOjb.Focus();

                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }

                        break;
                    }

                case ActionTask.View:
                    {
                        try
                        {
                            // Cleared so a caller sees no edited table after viewing; OK in View
                            // closes without saving.
                            StartUp.LastEditTable = null;
                            newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                            ConfirmGV.ButtonType = 1; // was ButtonsType.Cancel: one button
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    }


                case ActionTask.Copy:
                    {
                        try
                        {
                            // Copy loads from sqlTableView, not sqlTableName, and rewrites the key
                            // of that loaded Rows[0] in place, so the other copied values stay as
                            // loaded.
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                            if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                            {
                                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey))
                                {
                                    if (StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlMaDM + "' and  increase_type = 2").Length > 0)
                                    {
                                        String sTemp = SysFunc.IncreaseCode(StartUp.SysObj,
                                                                        StartUp.currSqlTableKey,
                                                                        StartUp.SqlTableKey,
                                                                        StartUp.sqlTableName);
                                        if ((!string.IsNullOrEmpty(sTemp)) && (sTemp.Length <= txtnhom.MaxLength))
                                            newDataTable.Rows[0][StartUp.SqlTableKey] = sTemp;
                                    }
                                }

                                if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName.Replace("[", "").Replace("]", ""));
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    }
            }
            #endregion

            // Runs only when a row was loaded. Strips surrounding spaces from the code before
            // binding, so the text box shows "A01" rather than "A01   ".
            if (newDataTable != null && newDataTable.Rows.Count > 0)
                newDataTable.Rows[0][StartUp.SqlTableKey.Trim()] = newDataTable.Rows[0][StartUp.SqlTableKey.Trim()].ToString().Trim();            
            // Binding is done after every branch, so the controls show the final, trimmed key.
            gridMain.DataContext = newDataTable;
        }



        /// <summary>
        /// Writes Rows[0] as an insert (Add, Copy) or a keyed update (Edit) and sets LastEditTable
        /// afterwards. It has no try block, so an exception reaches the OK handler before the form
        /// closes.
        /// </summary>
        void saveCustomer()
        {

            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;

            // Commits pending edits on the bound row before the audit columns are stamped and the
            // row is passed to ListFunc.
            newDataTable.AcceptChanges();
            
            // User id and name come from the first UserInfo row; Int32.Parse throws if user_id is
            // not numeric.
            int user_id = Int32.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            String user_name = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // The search column is refreshed only when the table has one; the table is passed by
            // ref to SetStrSearch.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref newDataTable);

            // Edit stamps only the *2 columns and updates by key using OldRow's values; with
            // OldRow null no update is sent.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date2"] = DateTime.Now;
                newDataTable.Rows[0]["time2"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id2"] = user_id;
                newDataTable.Rows[0]["user_name2"] = user_name;


                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);

                }

            }
            else
            {
                // Add and Copy stamp both the *0 and *2 columns with the same moment and user
                // before inserting.
                newDataTable.Rows[0]["date2"] = DateTime.Now;
                newDataTable.Rows[0]["time2"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id2"] = user_id;
                newDataTable.Rows[0]["user_name2"] = user_name;

                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;


                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartUp.SysObj);
            }



            // Set only after the write returns, so an exception above leaves LastEditTable null.
            StartUp.LastEditTable = newDataTable;

        }


        /// <summary>
        /// A chain of checks, each guarded by bStatus, so only the first failure shows a message.
        /// The order is: code present, allowed characters, not already present, not nested, name
        /// present. Each failure selects tab 0 and focuses the box at fault.
        /// </summary>
        bool CheckValid()
        {
            bool bStatus = true;

            if (txtnhom.Text.Trim() == string.Empty && bStatus)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1960, StartUp.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!", "Xac nhan nhap lieu",
                                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtnhom.Focus();
                bStatus = false;
            }

            if (txtnhom.Text.Trim() != "" && bStatus)
            {
                String sChInvalid = SysFunc.CheckInValidCode(StartUp.SysObj, txtnhom.Text.Trim());

                if (sChInvalid != "" && bStatus)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1965, StartUp.SysObj, "Mã không được chứa các ký tự [" + sChInvalid + "]!",
                                      "Xac nhan nhap lieu",
                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtnhom.SelectAll();
                    txtnhom.Focus();

                    bStatus = false;
                }

                if (bStatus)
                {
                    try
                    {
                        bool mneedcheck = true;

                        // In Edit, the existence checks count only if the code changed. Keeping
                        // "A01" as "A01" makes CheckExistListId return a positive count, but
                        // mneedcheck stays false, so it passes.
                        if ((StartUp.currActionTask == ActionTask.Edit) && (bStatus))
                        {
                            mneedcheck = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                mneedcheck = true;
                        }



                        SqlCommand checkCmd;
                        // The query still runs when mneedcheck is false; its result is then
                        // ignored.
                        checkCmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        checkCmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlMaDM;
                        checkCmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value =
                            txtnhom.Text.Trim();

                        int iResult = (int)(StartUp.SysObj.ExcuteScalar(checkCmd));

                        if ((iResult > 0) && (mneedcheck))
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(1970, StartUp.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu",
                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtnhom.SelectAll();
                            txtnhom.Focus();

                            bStatus = false;
                        }

                        if ((bStatus) && (mneedcheck))
                        {
                            // Empty for Add and Copy; in Edit it passes the original code to
                            // CheckStringContain.
                            String sOldrowkey = "";

                            if (StartUp.currActionTask == ActionTask.Edit)
                                sOldrowkey = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();

                            if (SysFunc.CheckStringContain(StartUp.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtnhom.Text.Trim(), sOldrowkey))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(1975, StartUp.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu",
                                                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtnhom.SelectAll();
                                txtnhom.Focus();

                                bStatus = false;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failing check is logged and fails validation, so the code is never
                        // saved unchecked.
                        ErrorLog.CatchMessage(ex);
                        bStatus = false;
                    }

                }

            }

            // Runs only after every code check passed, so an empty name is reported only for a
            // valid code.
            if (bStatus && txtten_nhom.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1980, StartUp.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_nhom.Focus();
                bStatus = false;
            }
        


            

            return bStatus;
        }


        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;
         }



        /// <summary>
        /// View closes without validating; otherwise the form stays open until CheckValid passes.
        /// After a save the action task is reset.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
            }
            else
                if (CheckValid())
                {
                    saveCustomer();
                    StartUp.currActionTask = ActionTask.None;
                    this.IsCancel = false;
                    this.Close();
                }

        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter in txtghi_chu replaces the selection with a line break and puts the caret
            // just after it.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox txtBox = sender as TextBox;
                
                txtBox.SelectedText = Environment.NewLine;
                txtBox.SelectionStart = txtBox.SelectionStart + Environment.NewLine.Length;
                txtBox.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Returning false here keeps Alt+Enter in txtghi_chu from moving focus, so the key
            // handler above can insert the line break; every other case uses the base handling.
            if ((sender is TextBox && (sender as TextBox).Name == "txtghi_chu") && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                return false;
            }
            else
            {
                return base.IsEnterToPassObject(sender);
            }
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Resets the shared action task however the window closes, including Cancel and
            // Escape.
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel drops any published table so the caller sees nothing saved.
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape closes; with any modifier held, the form stays open.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

   


        private void txtnhom_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims on focus so trailing padding in a loaded code is removed, and SelectAll makes
            // typing replace the whole code.
            txtnhom.Text = txtnhom.Text.Trim();
            txtnhom.SelectAll();
        }



    }
}

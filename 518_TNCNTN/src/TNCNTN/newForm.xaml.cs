/*
 * Provides the dialog for adding, editing, copying or viewing one record of the table named by
 * StartUp.sqlTableName. On load it calls LoadForm to set field limits, then uses
 * StartUp.currActionTask to fetch the row into newDataTable and binds that table to gridMain. Add
 * and Copy can fill in a new key, and Edit keeps a snapshot of the row in OldRow. OK runs
 * CheckValid and then saveincome, which inserts or updates the row and puts it in
 * StartUp.LastEditTable. Cancel and Esc clear LastEditTable, and closing calls RollbackMadm unless
 * a save has reset currActionTask to None.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using JalroTra;
using Infragistics.Windows.Controls;

using SysLib;
using SmErrorLib;
using LorlaNor;
using LordeVik;

namespace TNCNTN
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {       
        /// <summary>
        /// Set from the "IsInEditMode" resource in the constructor, so FindResource must run after
        /// InitializeComponent; EnableEditMode writes its IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        
        /// <summary>
        /// Holds the single row being worked on; every read and write in this class goes through
        /// Rows[0].
        /// </summary>
        private DataTable newDataTable = new DataTable();
        #region phuong thuc khoi tao
        /// <summary>
        /// Copy of the row as loaded in Edit mode, after its key is trimmed. CheckValid uses it to
        /// see whether the key changed, and saveincome passes it as the original row for the
        /// update. It stays null for Add, Copy and Confirm.
        /// </summary>
        private DataTable OldRow = null;
        public newForm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // IsCancel starts true for every mode except Confirm, and OK sets it to false just
            // before closing.
            this.IsCancel = !(StartUp.currActionTask == SmDefine.ActionTask.Confirm);
            if (StartUp.currActionTask == SmDefine.ActionTask.Confirm)
                //Sau khi OK form sẽ tự đóng lại
                ConfirmGV.ButtonType = JalroTra.ConfirmButtonType.Ok;

        }
        #endregion

        #region phuong thuc xu ly      
        /// <summary>
        /// Reads the column list of StartUp.sqlTableName to cap each text box at its column length.
        /// newForm_Loaded calls this first so that txtma_tn.MaxLength is set before new key codes
        /// are checked against it.
        /// </summary>
        private void LoadForm()
        {
            DataTable Schema = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
            txtma_tn.MaxLength = ListFunc.GetLengthColumn(Schema, "ma_tn");
            txtten_tn.MaxLength = ListFunc.GetLengthColumn(Schema, "ten_tn");
            txtten_tn2.MaxLength = ListFunc.GetLengthColumn(Schema, "ten_tn2");
            txttien_gt.Format = StartUp.M_IP_TIEN;
            txttien_gt_nt.Format = StartUp.M_IP_TIEN_NT;
            txtghi_chu.MaxLength = ListFunc.GetLengthColumn(Schema, "ghi_chu");
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
            }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            
            LoadForm();
            
            // The key box is found by the name "txt" plus the key column name; if no such box
            // exists, nothing gets focus.
            TextBox txtchecktext = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtchecktext != null)
            {
                txtchecktext.SelectAll();
                txtchecktext.Focus();
            }
            else
                System.Diagnostics.Debug.Write("Findchild not found");
            // Each mode loads the row from StartUp.sqlTableView through GetRow; for any other
            // action newDataTable stays the empty table created at construction.
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        DataRow newDataRow = newDataTable.NewRow();
                        // A new row starts with luy_tien and status set to "1".
                        newDataRow["luy_tien"] = "1";
                        newDataRow["status"] = "1";

                        // Automatic keys are used only when option M_AUTO_LIST_NUM is "1". If
                        // there is a current key and the DmdmInfo entry for this table has
                        // increase_type 2, IncreaseCode derives the next code from it. A result
                        // that is empty or longer than txtma_tn.MaxLength is dropped; for example,
                        // a 9-character code with a MaxLength of 8 is not used.
                        if (((object)JalroTra.StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM")).ToString().Equals("1"))
                        {
                            if (!(string.IsNullOrEmpty(StartUp.currSqlTableKey)) && JalroTra.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string newKeyCode = (LorlaNor.SysFunc.IncreaseCode(JalroTra.StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName));
                                if ((!string.IsNullOrEmpty(newKeyCode)) && newKeyCode.Length <= txtma_tn.MaxLength)
                                    newDataRow[StartUp.SqlTableKey] = newKeyCode;
                            }
                            // If IncreaseCode gave no usable code, the key is still empty here, so
                            // GetNewMadm supplies one.
                            if (string.IsNullOrEmpty(newDataRow[StartUp.SqlTableKey].ToString().Trim()))
                                newDataRow[StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
                        }

                        // The row is added only after its key is filled; if an exception occurs
                        // before this point, the row is never added.
                        newDataTable.Rows.Add(newDataRow);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    
                    break;
                case SmDefine.ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // The key is trimmed before OldRow is copied, so later comparisons with
                        // the trimmed text box value match.
                        newDataTable.Rows[0][StartUp.SqlTableKey] = newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                        if (newDataTable.Rows.Count > 0)
                        {
                            OldRow = newDataTable.Copy();
                        }

                        // The CheckDeleteListId parameter is named after the key column. When the
                        // procedure returns 0 or less, the key box becomes read-only and focus
                        // moves to the box named after SqlTableObjectName.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int i = (int)JalroTra.StartupBase.SysObj.ExcuteScalar(cmd);
                        if (i <= 0)
                        {
                            if (txtchecktext != null)
                                txtchecktext.IsReadOnly = true;
                            TextBox txtchecktext1 = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                            if (txtchecktext1 != null)
                            {
                                txtchecktext1.SelectAll();
                                txtchecktext1.Focus();
                            }
                        }
                   }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    
                    break;
                case SmDefine.ActionTask.Confirm:
                    try
                    {
                        // View-only mode never reports an edit, so LastEditTable is cleared here,
                        // and OK simply closes the form.
                        StartUp.LastEditTable = null;

                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        //set buttontype
                        ConfirmGV.ButtonType = JalroTra.ConfirmButtonType.Ok;                       
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                // Copy loads the source row and, when auto-numbering applies, overwrites its key
                // in place. OldRow stays null, so saveincome takes the insert path.
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (((object)JalroTra.StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM")).ToString().Equals("1"))
                        {
                            if (!(string.IsNullOrEmpty(StartUp.currSqlTableKey)) && JalroTra.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string newKeyCode = (LorlaNor.SysFunc.IncreaseCode(JalroTra.StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName));
                                if ((!string.IsNullOrEmpty(newKeyCode)) && newKeyCode.Length <= txtma_tn.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = newKeyCode;
                            }
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Binding happens after the switch, so the fields show the row prepared for the
            // current mode.
            gridMain.DataContext = newDataTable;

            // BeginInvoke runs after binding has filled the editors; money fields left empty are
            // then shown as 0.
            this.Dispatcher.BeginInvoke((Action)delegate()
            {
                if (txttien_gt.Value == null) txttien_gt.Value = 0;
                if (txttien_gt_nt.Value == null) txttien_gt_nt.Value = 0;
            });
        }


        // hàm lưu vào dữ liệu
        private void saveincome()
        {
            // Clearing this first means an early return, or an exception during the save, leaves
            // no row reported as saved.
            StartUp.LastEditTable = null;
            
            // Confirm mode only views the row, so nothing is written.
            if (StartUp.currActionTask == SmDefine.ActionTask.Confirm)
                return;

            // AcceptChanges marks the row's edits as accepted before its values are read for the
            // save.
            newDataTable.AcceptChanges();

            // The user id and name come from the first row of UserInfo; a user_id that isn't
            // numeric makes Int32.Parse throw, and nothing in this method catches it.
            int userid = Int32.Parse(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string username = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            object tmp;
            // Empty money values are stored as 0 rather than DBNull.
            tmp = newDataTable.Rows[0]["tien_gt"];
            if (tmp == null || tmp == DBNull.Value)
                newDataTable.Rows[0]["tien_gt"] = 0;
            tmp = newDataTable.Rows[0]["tien_gt_nt"];
            if (tmp == null || tmp == DBNull.Value)
                newDataTable.Rows[0]["tien_gt_nt"] = 0;
            // The search column is filled by SetStrSearch only when the table has one.
            if (newDataTable.Columns.Contains("search"))
                LorlaNor.SysFunc.SetStrSearch(JalroTra.StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            // An edit stamps only the last-change date, time and user, then updates by key with
            // OldRow as the original row; if OldRow is null, nothing is written. Inserts also
            // stamp the date0, time0, user_id0 and user_name0 creation fields.
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userid;
                newDataTable.Rows[0]["user_name"] = username;
                if (OldRow != null)
                {
                   LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
                }
                
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userid;
                newDataTable.Rows[0]["user_name"] = username;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userid;
                newDataTable.Rows[0]["user_name0"] = username;
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
            }

            // The saved row is published only after the update or insert call returns.
            StartUp.LastEditTable = newDataTable;
        }
        #endregion

        #region event control
        //Check trước khi Save

        bool CheckValid()
        {
            // The checks run in order: empty key, invalid characters, existing code
            // (CheckExistListId), contained code (CheckStringContain), empty name. Each check
            // requires f_Check to still be true, so only the first failure is shown, on tab 0,
            // with focus on the field to fix.
            bool f_Check = true;
            if (txtma_tn.Text.Trim() == string.Empty && f_Check)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1745, JalroTra.StartupBase.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtma_tn.Focus();
                f_Check = false;
            }


            if (txtma_tn.Text.Trim() != "" && f_Check)
            {
                //kiểm tra ký tự bắt đầu của mã có hợp lệ hay không                       
                string invalidChars = LorlaNor.SysFunc.CheckInValidCode(JalroTra.StartupBase.SysObj, txtma_tn.Text.Trim());
                if (invalidChars != "" && f_Check)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1750, JalroTra.StartupBase.SysObj, "Mã không được chứa các ký tự [" + invalidChars + "]!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_tn.SelectAll();
                    txtma_tn.Focus();
                    f_Check = false;
                }

                if (f_Check)
                {
                    try
                    {
                        //kiểm tra xem phải mã cập nhật hay không
                        bool isEditOp = true;
                        // isEditOp stays true for Add and Copy. In Edit it becomes true only when
                        // the key changed, so an unchanged key is not reported as a duplicate of
                        // itself. For example, OldRow "A01" with text "A01" skips both checks,
                        // while text "A02" runs them.
                        if ((StartUp.currActionTask == SmDefine.ActionTask.Edit) && f_Check)
                        {
                            isEditOp = false;

                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                isEditOp = true;

                        }

                        //check trùng mã

                        SqlCommand cmd1 = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd1.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd1.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = txtma_tn.Text.Trim();
                        // A count above 0 means the code already exists.
                        int i = (int)JalroTra.StartupBase.SysObj.ExcuteScalar(cmd1);
                        if (i > 0 && isEditOp)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(1755, JalroTra.StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!",
                            "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_tn.SelectAll();
                            txtma_tn.Focus();
                            f_Check = false;
                        }
                        if (f_Check && isEditOp)
                        {
                            // In Edit the old key is passed to CheckStringContain as the current
                            // key; other modes pass an empty string.
                            string currSqlTableKey = "";
                            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                                currSqlTableKey = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            if (LorlaNor.SysFunc.CheckStringContain(JalroTra.StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_tn.Text.Trim(), currSqlTableKey))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(1760, JalroTra.StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!",
                                "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_tn.SelectAll();
                                txtma_tn.Focus();
                                f_Check = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        // Any exception from the database checks blocks the save.
                        f_Check = false;
                    }
                }
            }

            if (f_Check && txtten_tn.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1765, JalroTra.StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!",
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_tn.Focus();
                f_Check = false;
            }

            return f_Check;
        }

        #endregion // event

        /// <summary>
        /// Changes the flag on the shared IsInEditMode resource, which the XAML can bind to.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        // Click OK
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In Confirm mode OK only closes. Otherwise the row is saved only after CheckValid
            // passes, and currActionTask is set to None before Close, so FormList_Closed does not
            // call RollbackMadm after a save.
            if (StartUp.currActionTask == SmDefine.ActionTask.Confirm)
            {
                this.IsCancel = false;
                this.Close();

            }
            else
            {
                if (CheckValid())
                {
                    this.saveincome();
                    StartUp.currActionTask = SmDefine.ActionTask.None;    

                    this.IsCancel = false;
                    this.Close();

                }
            }
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter inserts a line break at the caret and moves the caret past it.
            // IsEnterToPassObject returns false for this box when Alt is held, so the base class's
            // Enter navigation does not move focus away.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox textBox = sender as TextBox;

                textBox.SelectedText = Environment.NewLine;
                textBox.SelectionStart = textBox.SelectionStart + Environment.NewLine.Length;
                textBox.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Every other control, or Enter without Alt, keeps the base behaviour.
            if ((sender is TextBox && (sender as TextBox).Name == "txtghi_chu") && Keyboard.Modifiers == ModifierKeys.Alt)
                return false;
            else
                return base.IsEnterToPassObject(sender);

        }

        private void txtma_tn_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trimming on focus removes padding from the loaded key before the user edits it.
            txtma_tn.Text = txtma_tn.Text.Trim();
            txtma_tn.SelectAll();
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Any close that does not follow a successful OK leaves currActionTask set, so
            // RollbackMadm runs for this table; the action is then reset to None.
            if (StartUp.currActionTask != SmDefine.ActionTask.None)
                LorlaNor.SysFunc.RollbackMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);            
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {            
            // Cancel calls RollbackMadm and clears LastEditTable before closing, so no row is
            // reported as saved.
            LorlaNor.SysFunc.RollbackMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Esc with no modifier closes without saving; any rollback is left to FormList_Closed.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape) //esc
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtty_le_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }
    }
}

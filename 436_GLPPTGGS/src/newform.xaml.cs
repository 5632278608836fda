/*
 * A WPF dialog for adding, editing, viewing or copying one row of a list table, driven by shared
 * StartUp state: the current action, table name, key column and view. On load it fetches the row
 * into newDataTable, binds it to gridMain, and in Edit mode keeps a copy as OldRow. OK validates
 * the name and status fields, stamps date, time and user, then updates by key (Edit) or inserts
 * (Add, Copy) and publishes the table in StartUp.LastEditTable. Cancel and Escape clear that
 * field, and FormList_Closed resets the current action to None.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LordeVik;
using SmDefine;
using LorlaNor;
using SmErrorLib;

namespace GLPPTGGS
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : FormList
    {
        /// <summary>
        /// Last accepted status text, used by txtTrangThai_TextChanged to revert input other than
        /// "0" or "1".
        /// </summary>
        public string _status = string.Empty;
        DataTable newDataTable = new DataTable();
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Pre-edit snapshot passed as the old row to the key-based update; if the loaded table is
        /// empty it stays null, and an Edit save then writes nothing to the database.
        /// </summary>
        DataTable OldRow = null;
        public newForm()
        {
            InitializeComponent();
            // Shared binding object looked up from this window's resources; EnableEditMode flips
            // its flag.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // IsCancel stays true for Add, Edit and Copy unless the OK path clears it before
            // closing.
            IsCancel = StartUp.currActionTask != ActionTask.View;
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = ConfirmButtonType.Ok;
        }

        private void LoadForm()
        {
            // Field lengths come from the table's column list, so the text boxes cannot hold more
            // than the columns allow.
            DataTable table = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txtloai_cl.MaxLength = ListFunc.GetLengthColumn(table, "loai_cl");
            txtten_pp.MaxLength = ListFunc.GetLengthColumn(table, "ten_loai");
            txtten_pp2.MaxLength = ListFunc.GetLengthColumn(table, "ten_loai2");
            this.Title = StartUp.titleWindow;
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key text box is found by name convention, e.g. key column "loai_cl" gives
            // "txtloai_cl".
            TextBox firstControl = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (firstControl != null)
            {
                firstControl.SelectAll();
                firstControl.Focus();
            }
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add: 
                    {
                        
                        try
                        {
                            this.newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            DataRow newRowItem = newDataTable.NewRow();
                            // With option M_AUTO_LIST_NUM equal to "1", a new key is generated for
                            // the blank row instead of being typed.
                            if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                                newRowItem[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                            // The added row is part of the bound table and is the row saveCustomer
                            // reads as Rows[0] when the fetched table has no rows before it.
                            newDataTable.Rows.Add(newRowItem);
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.CatchMessage(ex1);
                        }
                    }
                    break;
                case ActionTask.Edit:
                    {
                        try
                        {
                             this.newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                                if (newDataTable.Rows.Count > 0)
                                   OldRow = newDataTable.Copy();
                            if (firstControl != null)
                            {
                                // The key is locked in Edit mode so the record being updated keeps
                                // its identity.
                                firstControl.IsReadOnly = true;
                            }
                            txtten_pp.Focus();
                        }
                        catch (Exception ex2)
                        {
                            ErrorLog.CatchMessage(ex2);
                        }
                    }
                    break;
                case ActionTask.View:
                    {                  
                        try
                        {
                            this.newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            ConfirmGV.ButtonType = ConfirmButtonType.Ok;
                        }
                        catch (Exception ex3)
                        {
                            ErrorLog.CatchMessage(ex3);
                        }
                    }
                    break;
                case ActionTask.Copy:
                    {                        
                        try
                        {
                            this.newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            // Copy keeps the fetched values but, with auto-numbering on, replaces
                            // the key; saving then inserts it as a new row.
                            if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                            
                        }
                        catch (Exception ex4)
                        {
                            ErrorLog.CatchMessage(ex4);
                        }
                    }
                    break;
            }
            // Bound in every case; if GetRow threw, the grid shows whatever newDataTable held
            // before.
            gridMain.DataContext = newDataTable;
        }

        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            // Audit fields: today's date, time as text such as "14:05:09", and the current user's
            // id and name.
            newDataTable.Rows[0].SetField("date", DateTime.Now.Date);
            newDataTable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
            newDataTable.Rows[0]["user_id"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            newDataTable.Rows[0]["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
            newDataTable.AcceptChanges(); 
            int userid = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());           
            // Only Edit updates by key; Add and Copy fall to the insert branch.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                if (OldRow != null) 
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0],
                      newDataTable.Rows[0],StartupBase.SysObj);
                }
            }
            else 
            {
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }
            // Set only after the database call returns, so callers see the saved table; it stays
            // null if the write throws.
            StartUp.LastEditTable = newDataTable;
        }
        
        private bool CheckValid()
        {
            bool valid = true;
            // Checks stop at the first failure: it switches to the first tab, shows the numbered
            // message and focuses the empty field.
            if (valid && txtten_pp.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1460, StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_pp.Focus();
                valid = false;
            }
            if (valid && string.IsNullOrEmpty(txtTrangThai.Text))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1463, StartupBase.SysObj, "Chưa vào trạng thái sử dụng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTrangThai.Focus();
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
            // View has nothing to save, so OK just closes with IsCancel cleared.
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                this.Close();
                return;
            }
            if (CheckValid())
            {
                saveCustomer();
                // Action is reset before closing so later code does not see a stale Add or Edit.
                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                this.Close();
            }
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter in the notes box replaces the selection with a line break and moves the
            // caret just past it.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox tb = sender as TextBox;
                tb.SelectedText = Environment.NewLine;
                tb.SelectionStart += Environment.NewLine.Length;
                tb.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Returning false for Alt+Enter in txtghi_chu keeps the base Enter handling from
            // acting, leaving the key to the newline handler above.
            if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu" && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                return false;
            }
            return base.IsEnterToPassObject(sender);
        }

        private void txtma_tra_cuu_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_tra_cuu.Text = txtma_tra_cuu.Text.Trim();
            txtma_tra_cuu.SelectAll();
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifier closes the form like Cancel and clears LastEditTable.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtTrangThai_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.SelectAll();
            // Only exactly "0" or "1" is kept; input such as "2", "01" or an emptied box is
            // replaced by the last accepted value in _status.
            if (!(tb.Text == "0"
                | tb.Text == "1"
               ))
            {
                tb.Text = _status;
            }
            else 
            {
                _status = txtTrangThai.Text.Trim();
            }
        }

        private void txtTrangThai_GotFocus(object sender, RoutedEventArgs e)
        {
             // Records the value on entry so the first invalid keystroke has a value to revert to.
             _status = txtTrangThai.Text.Trim();
        }
    }
}

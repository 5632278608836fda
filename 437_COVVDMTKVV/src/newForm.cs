/*
 * Modal dialog that adds, copies, edits or views one row, driven by StartUp's static state. On
 * load it reads StartUp.currActionTask, fetches the row through StartUp.GetRow and binds it to
 * gridMain. For an add it binds an empty template with one blank row. It then fills the account
 * name columns from the account lookup control. OK validates the account code: it must be present,
 * use allowed characters, be unused and not nested. It then inserts or updates by key and
 * publishes the table in StartUp.LastEditTable. Cancel and Escape clear LastEditTable, and every
 * close returns StartUp.currActionTask to None.
 */
using System;
using System.Data.SqlTypes;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using JalroTra;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;


namespace COVVDMTKVV
{
    // Code Behind
    public partial class newForm : FormList
    {

        /// <summary>
        /// Resource from the form's XAML. EnableEditMode sets its IsEditMode, so showWindow must
        /// call it after construction.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        System.Data.DataTable newDataTable = new System.Data.DataTable();
        /// <summary>
        /// Snapshot of the loaded row in Edit mode. It supplies the original key for the update and
        /// for the key-changed test in CheckValid, and stays null in other modes.
        /// </summary>
        private System.Data.DataTable OldRow = null;

        public newForm() : base()
        {
            InitializeComponent();
            // StartUp.SysObj and M_LAN must be set before construction. Extend_oBrowse_Command
            // assigns SysObj before it calls showWindow.
            BindingSysObj = StartUp.SysObj;
            DisplayLanguage = StartUp.M_LAN;
            LorlaNor.SysFunc.LoadIcon(this);
            FormInEditMode = this.FindResource("IsInEditMode") as EditModeBindingObject;
			
        }

        /// <summary>
        /// Hàm này sẽ được gọi đầu tiên
        /// </summary>
        private void LoadForm()
        {
            DataTable infoField = LordeVik.ListFunc.GetSqlTableFieldList(StartUp.SysObj, StartUp.sqlTableName);
            
			this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);

        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.AddNew:
                    try
                    {  
                        // In AddNew mode GetRow returns only the columns. The blank row added next
                        // gives the bindings a row to edit.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // If GetRow returned null after a SQL error, this line throws and the
                        // catch below logs it.
                        DataRow r = newDataTable.NewRow();
                       
                        newDataTable.Rows.Add(r);        // Mot dong rong
                        
                        txttk_lkvv.IsFocus = true;
                       
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.Edit:
                    try
                    {
                        
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Copy taken before any edits, so that saveCustomer can locate the
                            // stored row by its original key. If no row is found it stays null,
                            // and no update is sent.
                            OldRow = newDataTable.Copy();
                            
                        }
                        txttk_lkvv.IsFocus = true;
						
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.View:
                    try
                    {
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1; // was SmDefine.ConfirmType.ButtonCancel: one button
                        if (StartUp.currActionTask == SmDefine.ActionTask.View)
                        {
                            // Focus is deferred to Background priority so it runs after the form
                            // has rendered.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ConfirmGV.Focus();
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        // The source row is bound as is. Because saveCustomer treats every mode
                        // except Edit as an insert, saving creates a new row.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        txttk_lkvv.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;

              
            }
            // Bound after the switch, so every mode binds whatever table it loaded.
            gridMain.DataContext = newDataTable;

            // Deferred until the control is ready. Calling the LostFocus handler copies the
            // lookup's names for the loaded account into the row.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txttk_lkvv.SearchInit();
                txttk_lkvv_LostFocus(txttk_lkvv, null);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Only Edit updates an existing row. Every other editable mode inserts and also stamps the
        /// creation columns date0, time0 and user_id0. The user id is parsed from the first row of
        /// UserInfo.
        /// </summary>
        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask != SmDefine.ActionTask.View)
            {
                newDataTable.AcceptChanges();
                int user_id = int.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                // The search column is recomputed only when the table has one.
                if (newDataTable.Columns.Contains("search"))
                    LorlaNor.SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref newDataTable);
                if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                {
                    newDataTable.Rows[0]["date"] = DateTime.Now;
                    newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id"] = user_id;
                    // With no snapshot the update is skipped, but LastEditTable is still set
                    // below.
                    if (OldRow != null)
                    {

                        LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);
                    }
                }
                else
                {
                    newDataTable.Rows[0]["date"] = DateTime.Now;
                    newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id"] = user_id;

                    newDataTable.Rows[0]["date0"] = DateTime.Now;
                    newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id0"] = user_id;
                    LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartUp.SysObj);
                }
            }

            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Each failed check switches to the first tab, shows a message and focuses the account
        /// field. Once ok is false the remaining checks are skipped.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;
            if (txttk_lkvv.Text.Trim() == string.Empty && ok)
            {
                TabInfor.SelectedIndex = 0; // Đưa TabIndex về tab chính
                ExMessageBox.Show(3815, StartUp.SysObj, "Chưa vào tài khoản lũy kế dự án!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk_lkvv.IsFocus = true;
                ok = false;
            }
            if (txttk_lkvv.Text.Trim() != "" && ok)
            {
                string invalid = LorlaNor.SysFunc.CheckInValidCode(StartUp.SysObj, txttk_lkvv.Text.Trim());
                if (invalid != "" && ok)
                {
                    TabInfor.SelectedIndex = 0; // Đưa TabIndex về tab chính
                    ExMessageBox.Show(3820, StartUp.SysObj, "Tài khoản không được chứa các ký tự [" + invalid + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txttk_lkvv.IsFocus = true;
                    ok = false;
                }
                if (ok)
                {
                    // Kiểm tra trùng mã
                    try
                    {
                        // For Edit, the duplicate and nesting checks run only when the key
                        // changed; otherwise the row's own stored key would count as a duplicate.
                        // Add and Copy always check.
                        bool checkOld = true;
                        if (StartUp.currActionTask == SmDefine.ActionTask.Edit && ok)
                        {
                            checkOld = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                checkOld = true;
                        }

                        #region Start
                        SqlCommand sql = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        sql.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txttk_lkvv.Text.Trim();
                        // The procedure receives the table name and the new key, and a positive
                        // result means the key is taken.
                        int i = (int)StartUp.SysObj.ExcuteScalar(sql);
                        if (i > 0 && checkOld)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(3825, StartUp.SysObj, "Tài khoản đã có!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txttk_lkvv.IsFocus = true;
                            ok = false;
                        }
                        #endregion

                        if (ok && checkOld)
                        {
                            string id = "";
                            // When editing, the old key is passed to the nesting check; for add
                            // and copy an empty id is passed.
                            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                                id = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            if (LorlaNor.SysFunc.CheckStringContain(StartUp.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txttk_lkvv.Text.Trim(), id))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(3830, StartUp.SysObj, "Tài khoản không được lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txttk_lkvv.IsFocus = true;
                                ok = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure during these database checks logs the error and blocks the
                        // save.
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                        ok = false;
                    }
                }
            }
            return ok;
        }


        #region Các phương thức

        /// <summary>
        /// Quyết định nhập liệu hoặc không
        /// </summary>
        /// <param name="isEditMode">*</param>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        #endregion

		
		/// <summary>
		/// A view just closes. Otherwise the dialog stays open until CheckValid passes, and then it
		/// saves, returns to idle and closes.
		/// </summary>
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                Close();
                return;
            }
            else
            {
               
                if (CheckValid())
                {
                    saveCustomer();
                    StartUp.currActionTask = SmDefine.ActionTask.None;
                    Close();
                }
            }
        }
      
        
        public string no_co = "1";
     
        /// <summary>
        /// Alt+Enter in the notes box inserts a line break at the caret and moves the caret past
        /// it.
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox txtNote = sender as TextBox;
                txtNote.SelectedText = Environment.NewLine;
                txtNote.SelectionStart = txtNote.SelectionStart + Environment.NewLine.Length;
                txtNote.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // With Alt held in txtghi_chu, Enter does not move focus to the next field, so the
            // line break above is kept.
            if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu" && Keyboard.Modifiers == ModifierKeys.Alt)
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
            
            // Runs on every close, including after a save, so the browse window can start its next
            // action.
            StartUp.currActionTask = SmDefine.ActionTask.None;            
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // A null LastEditTable tells showWindow and Extend_oBrowse_Command that nothing was
            // saved.
            StartUp.LastEditTable = null;
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifier behaves like cancel.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }
        
		
		
		private void txttk_lkvv_LostFocus(object sender, RoutedEventArgs e)
        {
            #region Banner 
            // With no lookup match only the banner text is cleared. The row's ten_tk and ten_tk2
            // keep their old values.
            if (txttk_lkvv.RowResult == null) tblten_tk.Text = "";
            else
            {
                newDataTable.Rows[0]["ten_tk"] = txttk_lkvv.RowResult["ten_tk"].ToString().Trim();
                newDataTable.Rows[0]["ten_tk2"] = txttk_lkvv.RowResult["ten_tk2"].ToString().Trim();
          
            }
            // Accepts the name changes so the row carries no pending changes.
            newDataTable.AcceptChanges();
            #endregion
        }
    }

}

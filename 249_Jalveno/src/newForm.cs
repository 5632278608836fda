/*
 * Adds, edits, views or copies one customer record (name, address, tax code, email, bank details)
 * held in a one-row DataTable that two grids bind to. The load handler branches on the static
 * StartUp.currActionTask to build or fetch that row. OK runs CheckValid and then saveData, which
 * inserts or updates the row and publishes it through StartUp.LastEditTable. A close or cancel
 * that leaves the task set calls SysFunc.RollbackMadm. StartUp's static fields (task, table names,
 * key) must be set before the window is built, because both the constructor and the load handler
 * read them.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LordeVik;
using SmErrorLib;
using SmDefine;
using System.Data;
using System.Data.SqlClient;

namespace Jalveno
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm
    {
        /// <summary>
        /// Resource object that EnableEditMode toggles; it is looked up after InitializeComponent,
        /// so it is only available once the constructor has run.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Static so the caller can read it after the window closes; each constructor resets it,
        /// and only a successful OK sets it to true.
        /// </summary>
        public static bool isChange = false;
        
        /// <summary>
        /// Row source for every bound control; all save and validation paths index Rows[0], so the
        /// table must hold at least one row by then.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot taken in Edit only when the loaded table has rows; saveData passes its first
        /// row with the edited row to updateRowInDatabaseByKey, and skips the update while it is
        /// null.
        /// </summary>
        private DataTable OldRow = null;
        public newForm()
        {
            InitializeComponent();
            isChange = false;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // Every task except View starts as a cancel, so closing without OK counts as
            // cancelled; the OK handler clears it.
            IsCancel = !(StartUp.currActionTask == SmDefine.ActionTask.View);
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                this.ConfirmGV.ButtonType = 1; // 1: the close-only button
        }
        #region Private Methods
        private void LoadForm()
        {
            // Each text box is capped at its column's length from the view's field list; the tax
            // code box instead gets a fixed limit of 14.
            var itemList = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableView);
            this.txtten_kh.MaxLength = ListFunc.GetLengthColumn(itemList, "ten_kh");
            this.txtdia_chi.MaxLength = ListFunc.GetLengthColumn(itemList, "dia_chi");
            this.txtma_so_thue.MaxLength = 14;
            this.txtdien_thoai.MaxLength = ListFunc.GetLengthColumn(itemList, "dien_thoai");
            this.txtfax.MaxLength = ListFunc.GetLengthColumn(itemList, "fax");
            this.txtemail.MaxLength = ListFunc.GetLengthColumn(itemList, "e_mail");
            this.txtso_tk_nh.MaxLength = ListFunc.GetLengthColumn(itemList, "so_tk_nh");
            this.txtngan_hang.MaxLength = ListFunc.GetLengthColumn(itemList, "ngan_hang");
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

       
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key column's box is found by naming convention: for key ma_kh it looks for a
            // TextBox named txtma_kh.
            TextBox tblForcus = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (tblForcus != null)
            {
                tblForcus.SelectAll();
                tblForcus.Focus();
            }

            // For every task other than Edit, the else branch writes its debug line whether or not
            // the lookup found the box.
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                this.txtten_kh.Focus();
            else 
            {
                Debug.Write("Findchild not found");
            }


           
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.Add:
                    try
                    {
                        // Posted at Background priority, so the focus change runs after the work
                        // already queued at higher priority, including layout.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                        {
                            this.txtma_kh.IsFocus = true;
                        }));

                        // Add builds a new row with defaults: status "0", customer type "1" (own
                        // code), and the session's unit code.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();
                        newRow["status"] = "0";
                        newRow["loai_kh"] = "1";
                        newRow["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs.ToString();
                        newDataTable.Rows.Add(newRow);


                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.Edit:
                    try
                    {
                        this.txtma_kh.IsReadOnly = true;
                        // The copy is taken before the table is bound, so it keeps the values as
                        // loaded and not the user's edits.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            OldRow = newDataTable.Copy();
                        }
                        // The parameter name is built from the key column (for example @ma_kh);
                        // the procedure gets the list name and the current key value.
                        SqlCommand command = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        command.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
                        command.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        // A result of zero or less locks the key box and moves focus to the
                        // object-name box; a non-int scalar makes the cast throw, and the catch
                        // below logs it.
                        int rescheck = (int)StartupBase.SysObj.ExcuteScalar(command);
                        if (rescheck <= 0)
                        {
                            if (tblForcus != null)
                                tblForcus.IsReadOnly = true;
                            TextBox tbltblForcus = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                            if (tbltblForcus != null)
                            {
                                tbltblForcus.SelectAll();
                                tbltblForcus.Focus();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.View:
                    try
                    {
                        // View clears LastEditTable so the caller sees no edited row.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        this.ConfirmGV.ButtonType = 1; // 1: the close-only button
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        this.txtma_kh.IsFocus = true;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // Only when option M_AUTO_LIST_NUM is "1" does a copied row whose key is
                        // blank get a code from GetNewMadm.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string MA_KH_NEW = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableUpdateName);
                            }

                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);

                        }
                        // The copy is reset to status 0 and moved to the session's unit; an empty
                        // table makes Rows[0] throw, and that is logged.
                        newDataTable.Rows[0]["status"] = "0";
                        newDataTable.Rows[0]["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs.ToString();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

            }

            // Both grids share the same table, so edits on either tab land in the same row.
            gridMain.DataContext = gridMainB.DataContext = newDataTable;
            // Deferred until binding is done: the unit-name box is filled by calling the LostFocus
            // handler directly, which reads only its sender, so null args are safe. Edit's focus
            // ends on the email box, and when the language is not "V" the type note is replaced
            // with English text.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                txtMa_dvcs.SearchInit();
                txtMa_dvcs_LostFocus(txtMa_dvcs, null);
                if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                    txtemail.Focus();
                if (!StartupBase.M_LAN.Equals("V"))
                {
                    txtLoaiKH_ghi_chu.Text = "0 - Customers do not have their own code. Guests share one guest code. Leave the tax code blank\n" +
                                        "1 - Customers have their own code. If no tax code, enter tax code = \"-\"";
                }
            }),System.Windows.Threading.DispatcherPriority.Background);
        }
        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied status box writes 0 back into the row.
            if (txtstatus.Text == "") newDataTable.Rows[0]["status"] = 0;
        }

        /// <summary>
        /// Writes the bound row to the table named by sqlTableUpdateName. LastEditTable is cleared
        /// first and set again only after the write returns, so a throw leaves it null.
        /// </summary>
        private void saveData()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            // The customer type is copied from the editor by hand before the audit fields are
            // stamped.
            newDataTable.Rows[0]["loai_kh"] = txtloai_kh.Value.ToString();
            newDataTable.AcceptChanges();
            // The user comes from the first row of the session's UserInfo; a user_id that is not a
            // number makes int.Parse throw.
            int userId = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableUpdateName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }

            }
            else
            {
                // A new or copied row gets both the change stamp and the creation stamp (date0,
                // time0, user_id0, user_name0), all with the same user and time.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["user_name0"] = userName;
                ListFunc.inserRowInDataBase(StartUp.sqlTableUpdateName, newDataTable.Rows[0], StartupBase.SysObj);

            }
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Checks run in order; the first failure switches to tab 0, shows a message, focuses the
        /// field and returns false, so the user sees one error at a time.
        /// </summary>
        private bool CheckValid()
        {


            bool blnIsValid = true;
            if (txtma_kh.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(1745, StartupBase.SysObj, "Chưa vào mã khách sử dụng hóa đơn điện tử!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_kh.Focus();
                blnIsValid = false;
                return false;

            }
            if (txtma_kh.Text.Trim() != string.Empty)
            {
                // The table name is concatenated into the SQL, while the code is passed as a
                // parameter.
                SqlCommand cmd1 = new SqlCommand("select * from " + StartUp.sqlTableUpdateName + " where ma_kh = @ma_kh");
                cmd1.Parameters.Add("@ma_kh", System.Data.SqlDbType.Char).Value = txtma_kh.Text.Trim();
                DataTable toppulieu = StartupBase.SysObj.ExcuteReader(cmd1).Tables[0];
                // In Add or Copy any existing row with this code is a duplicate. In Edit the
                // record matches itself, so only a second row counts: one match passes and two
                // fail.
                if ((StartUp.currActionTask != ActionTask.Edit && toppulieu.Rows.Count > 0) || (StartUp.currActionTask == ActionTask.Edit && toppulieu.Rows.Count > 1))
                {
                    TabInfor.SelectedIndex = 0;
                    JalroTra.ExMessageBox.Show(3030, StartupBase.SysObj, "Mã khách hàng này đã có!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_kh.IsFocus = true;
                    blnIsValid = false;
                    return false;
                }
            }

            if(txtloai_kh.Value.ToString().Trim().Equals(""))
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(4001, StartupBase.SysObj, "Chưa vào loại khách hàng!", "",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_kh.Focus();
                blnIsValid=false;   
                return false ; 
            }
            // Type "1" customers must have an email address.
            if (blnIsValid && txtemail.Text.Trim()=="" && (txtloai_kh.Value.ToString().Trim().Equals("1")))
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3010, StartupBase.SysObj, "Chưa vào thư điện tử!", "Xac nhan nhap lieu",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtemail.Focus();
                blnIsValid = false;
                return false;
            }
            if (blnIsValid && txtemail.Text.Trim() != "")
            {
                try
                {
                    string[] listemail = txtemail.Text.Trim().Split(',');
                    foreach (string item in listemail)
                    {
                         MailAddress Email = new MailAddress(item);

                    }

                }
                catch
                {
                    TabInfor.SelectedIndex = 0;
                    JalroTra.ExMessageBox.Show(3040, StartupBase.SysObj, "Thư điện tử không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtemail.Focus();
                    blnIsValid = false;
                    return false;
                }
            }
            // Type "1" also requires a tax code. This last check sets the flag without returning
            // early and falls through to the shared return.
            if (txtma_so_thue.Text.Trim() == string.Empty && txtloai_kh.Value.ToString().Trim().Equals("1") && blnIsValid)
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3085, StartupBase.SysObj, "Chưa vào mã số thuế!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_kh.Focus();
                blnIsValid = false;
            }

            return blnIsValid;
        }

        /// <summary>
        /// Hàm bật, tắt chế độ chỉnh sửa
        /// </summary>
        /// <param name="isEditMode"></param>
        public void EnableEditMode(bool isEditMode)
        {
            // Flips the flag on the shared resource so that bindings to it can react.
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion

        #region event

        /// <summary>
        /// View just closes. Other tasks close only after a successful check and save, and the task
        /// is set to None before Close so the Closed handler skips the rollback.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                this.Close();
            }
            else
            {
                if (CheckValid())//Kiểm tra dữ liệu có hợp lệ hay không
                {
                    saveData();
                    StartUp.currActionTask = SmDefine.ActionTask.None;
                    isChange = true;
                    IsCancel = false;
                    this.Close();
                }
            }
        }
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Alt+Enter in the notes box puts a line break at the caret: SelectedText replaces any
            // selection, then the caret moves past the inserted break.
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
            {
                // Returning false here keeps Alt+Enter in the notes box from being treated as a
                // move to the next field, so the newline handler above takes effect.
                if (sender is TextBox
                && (sender as TextBox).Name == "txtghi_chu" && Keyboard.Modifiers == ModifierKeys.Alt)
                {
                    return false;
                }

                return base.IsEnterToPassObject(sender);
            }
        }
        private void txtma_kh_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The task is still set only when the window closes without a successful OK, and that case
        /// triggers the rollback before the task is reset.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != ActionTask.None)
                SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }


        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {

            // Rolls back whether or not a save happened. Close then raises Closed, which rolls
            // back again if the task is still set.
            SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape closes; with modifiers held the key is ignored. LastEditTable is
            // cleared so the caller sees no edit.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    StartUp.LastEditTable = null;
                    this.Close();
                }
            }
        }

        #endregion event


        /// <summary>
        /// Shows the unit name for the selected unit code, using ten_dvcs for language "V" and
        /// ten_dvcs2 otherwise; no match clears it, and a missing column is only logged.
        /// </summary>
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox tb = sender as AutoCompleteTextBox;
            if (tb.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    if (StartupBase.M_LAN == "V")
                        txtTen_dvcs.Text = tb.RowResult["ten_dvcs"].ToString();
                    else
                        txtTen_dvcs.Text = tb.RowResult["ten_dvcs2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// If the lookup has no match, the typed code is cleared. A match in Add or Copy fills the
        /// other fields from the found row, and an empty tax code there sets the customer type to
        /// 0.
        /// </summary>
        private void txtma_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox tb = sender as AutoCompleteTextBox;
            if (tb.RowResult == null)
            {
                txtma_kh.Text = "";
            }
            else
            {
                try
                {
                    if (StartUp.currActionTask == SmDefine.ActionTask.Add || StartUp.currActionTask == SmDefine.ActionTask.Copy)
                    {
                        txtten_kh.Text = tb.RowResult["ten_kh"].ToString();
                        txtma_so_thue.Text = tb.RowResult["ma_so_thue"].ToString();
                        txtdia_chi.Text = tb.RowResult["dia_chi"].ToString();
                        txtemail.Text = tb.RowResult["e_mail"].ToString();
                        txtso_tk_nh.Text = tb.RowResult["tk_nh"].ToString();
                        txtngan_hang.Text = tb.RowResult["ten_nh"].ToString();
                        txtdien_thoai.Text = tb.RowResult["dien_thoai"].ToString();
                        txtfax.Text = tb.RowResult["fax"].ToString();
                        if (txtma_so_thue.Text == string.Empty) txtloai_kh.Value = 0;
                    }
                }
                catch { }
                StartUp._valrec = txtma_kh.Text.Trim();
            }
        }

        /// <summary>
        /// The type follows the tax code: a blank code gives 0 and any text gives 1, matching the
        /// note beside the type box.
        /// </summary>
        private void txtma_so_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_so_thue.Text == string.Empty) 
                txtloai_kh.Value = 0; 
            else 
                txtloai_kh.Value = 1;
        }
    }
}

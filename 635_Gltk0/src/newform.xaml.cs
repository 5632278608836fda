/*
 * Edits one record of the table named by StartUp.sqlTableName, keyed by tk0, in Add, Edit, Copy or
 * Delete mode chosen by StartUp.currActionTask. On Loaded, the row is fetched into the static
 * newDataTable, a starting key is proposed for Add and Copy, and the grid is bound to that table.
 * The PreviewLostFocus handlers of the lookup boxes copy names and flags from each lookup's
 * RowResult into Rows[0]. OK runs CheckValid, then saveAccount, UpdateBacTk_TkCn and
 * StartUp.UpdateAll in that order, and closes with isOk set. The static fields newDataTable,
 * OldRow and ma_cu, plus StartUp.LastEditRow, are the state shared between these steps and with
 * the caller.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data;
using SmDefine;
using SmErrorLib;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Windows.Controls;
using LordeVik;
using LorlaNor;
using System.Windows.Threading;
using JalroTra;
using System.Security;

namespace Gltk0
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    /// 
    public partial class newForm : FormList
    {
        /// <summary>
        /// Set to true only when the form closes through OK, either by confirming a delete or after
        /// a save that passed validation; Cancel and Escape leave it false.
        /// </summary>
        public bool isOk = false;

        /// <summary>
        /// The XAML resource "IsInEditMode", fetched in the constructor; EnableEditMode writes its
        /// IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Column list of StartUp.sqlTableName, read in the constructor and used by LoadForm to
        /// size the text boxes.
        /// </summary>
        DataTable TableFields;
        /// <summary>
        /// Starts at 1 for Add and Copy. Edit replaces it with the stored bac_tk, and saveAccount
        /// replaces it with the parent's bac_tk plus one whenever tk_me is filled in.
        /// </summary>
        private int bac_tk = 1;

        /// <summary>
        /// Static, so every instance shares it; all handlers read and write only Rows[0], and
        /// newForm_Loaded reassigns it each time the form opens.
        /// </summary>
        public static DataTable newDataTable = new DataTable();
        /// <summary>
        /// A copy of the Edit row, taken after trimming on load. It is assigned only in the Edit
        /// branch of newForm_Loaded, and CheckValid, saveAccount and UpdateBacTk_TkCn read it.
        /// </summary>
        public static DataTable OldRow = null;
        /// <summary>
        /// Trimmed key value before editing; it is cleared on every load, so Add and Copy pass an
        /// empty old value to CheckTKContain.
        /// </summary>
        public static string ma_cu = "";
        
        public newForm()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);

            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // In Delete mode, OK and Cancel are shown, and focus on OK is queued at Background
            // priority so it runs after the window's controls are loaded.
            if (StartUp.currActionTask == ActionTask.Delete)
            {
                ConfirmGV.ButtonType = ButtonsTypeEnum.OkAndCancel;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { ConfirmGV.pnlButton.btnOk.Focus(); }));

            }
            // Must be loaded here, because LoadForm reads TableFields from the Loaded handler.
            TableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            // When product_code is "FK", or row 18 of StartUp.dtRegInfo has content "FK", the px,
            // bpht and phi inputs and their yn check boxes, plus Chkma_vv_yn, are disabled.
            if (StartupBase.SysObj.VersionInfo.Rows[0]["product_code"].ToString().Equals("FK") || (StartUp.dtRegInfo != null && StartUp.dtRegInfo.Rows[18]["content"].ToString().Trim().Equals("FK")))
            {
                txtma_px.IsEnabled = false;
                txtma_bpht.IsEnabled = false;
                txtma_phi.IsEnabled = false;
                Chkma_bpht_yn.IsEnabled = false;
                Chkma_phi_yn.IsEnabled = false;
                Chkma_px_yn.IsEnabled = false;
                Chkma_vv_yn.IsEnabled = false;
            }
        }
        /// <summary>
        /// Returns true for any CustomTextBox, so Enter on those boxes is handled as a pass-on key;
        /// other senders fall back to the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox)
                return true;
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// MaxLength comes from each column's length in TableFields, so typed text cannot exceed
        /// what the column holds.
        /// </summary>
        private void LoadForm()
        {
            txttk0.MaxLength = ListFunc.GetLengthColumn(TableFields, "tk0");
            txtten_tk0.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_tk0");
            txtten_tk02.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_tk02");
            txtten_ngan.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_ngan");
            txtten_ngan2.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_ngan2");
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);

        }
        /// <summary>
        /// Resets ma_cu, sizes the boxes and focuses the key box "txt" + SqlTableKey. It then fills
        /// newDataTable for the current action and binds it to gridMain last.
        /// </summary>
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            ma_cu = "";
            LoadForm();
            TextBox txtData = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtData != null)
            {
                txtData.SelectAll();
                txtData.Focus();
            }

            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Add: when GetRow returns no rows, a blank row is added so that Rows[0]
                        // exists; tk_cn and tk_sc start at 0.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count == 0)
                        {
                            newDataTable.Rows.Add(newDataTable.NewRow());
                        }
                        DataRow row = newDataTable.Rows[0];
                        row["tk_cn"] = 0;
                        row["tk_sc"] = 0;                        
                        // Proposes the next key from the browse's active record. "112" parses
                        // whole and becomes "113". For "13X9" the last char '9' is a digit, giving
                        // "13X" + "10" = "13X10". For "131A" the char itself is incremented,
                        // giving "131B".
                        if (StartUp.oBrowse.ActiveRecord != null)
                        {
                            string str = StartUp.oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString().Trim();
                            int v = -1;
                            if (int.TryParse(str, out v))
                            {
                                v++;
                                row[StartUp.SqlTableKey] = v.ToString();
                            }
                            else
                            {
                                char c = str[str.Length - 1];
                                if (int.TryParse(c.ToString(), out v))
                                {
                                    v++;
                                    row[StartUp.SqlTableKey] = new string(str.ToCharArray(0, str.Length - 1)) + v.ToString();
                                }
                                else
                                {
                                    c++;
                                    row[StartUp.SqlTableKey] = new string(str.ToCharArray(0, str.Length - 1)) + c.ToString();
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged; the form still binds whatever newDataTable holds
                        // at that point.
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:

                    try
                    {
                        // Edit: ten_ngan and ten_ngan2 are trimmed before OldRow is copied, so the
                        // trimming alone never shows as a difference against OldRow.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);                        
                        if(newDataTable.Rows.Count > 0)
                        {
                            newDataTable.Rows[0]["ten_ngan"] = newDataTable.Rows[0]["ten_ngan"].ToString().Trim();
                            newDataTable.Rows[0]["ten_ngan2"] = newDataTable.Rows[0]["ten_ngan2"].ToString().Trim();
                            OldRow = newDataTable.Copy();
                            ma_cu = OldRow.Rows[0]["tk0"].ToString().Trim();
                            // int.TryParse writes 0 into bac_tk when the stored value is not an
                            // integer.
                            int.TryParse(newDataTable.Rows[0]["bac_tk"].ToString(), out bac_tk);
                            // Fills tk_me_cn from the parent account named in tk_me; an empty
                            // tk_me leaves it as loaded.
                            RefreshTk_cn(newDataTable.Rows[0], newDataTable.Rows[0]["tk_me"].ToString());
                        }
                        // A result of 0 or less makes the key box read-only and moves focus to the
                        // name box "txt" + SqlTableObjectName; a positive result keeps the key
                        // editable and focused.
                        int check = StartUp.CheckDeleteListIdDmtk(StartUp.sqlTableName, StartUp.currSqlTableKey);
                        if (check <= 0)
                        {

                            if (txtData != null)
                            {
                                txtData.IsReadOnly = true;
                            }
                            TextBox txtDataname = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);                                                                                  
                            if (txtDataname != null)
                            {
                                txtDataname.SelectAll();
                                txtDataname.Focus();
                            }
                        }
                        else
                        {
                            txtData.SelectAll();
                            txtData.Focus();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Delete:
                    try
                    {
                        // Delete: the row is only loaded for display. ConfirmGridView_OnOk closes
                        // without validating or saving, and LastEditRow stays null.
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);                        
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Copy:
                    try
                    {
                        // Copy keeps every value of the loaded row except the key, which is
                        // proposed the same way as in Add. There is no blank-row fallback, so
                        // Rows[0] must exist.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        newDataTable.Rows[0]["ten_ngan"] = newDataTable.Rows[0]["ten_ngan"].ToString().Trim();
                        newDataTable.Rows[0]["ten_ngan2"] = newDataTable.Rows[0]["ten_ngan2"].ToString().Trim();
                        if (StartUp.oBrowse.ActiveRecord != null)
                        {
                            string str = StartUp.oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString().Trim();
                            int v = -1;
                            if (int.TryParse(str, out v))
                            {
                                v++;
                                newDataTable.Rows[0][StartUp.SqlTableKey] = v.ToString();
                            }
                            else
                            {
                                char c = str[str.Length - 1];
                                if (int.TryParse(c.ToString(), out v))
                                {
                                    v++;
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = new string(str.ToCharArray(0, str.Length - 1)) + v.ToString();
                                }
                                else
                                {
                                    c++;
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = new string(str.ToCharArray(0, str.Length - 1)) + c.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Set after the switch so the bindings pick up the table chosen for the action.
            gridMain.DataContext = newDataTable;
        }

        /// <summary>
        /// Writes Rows[0] to the database for Add, Copy and Edit, and sets StartUp.LastEditRow to
        /// the saved row. Delete returns at once, with LastEditRow left null.
        /// </summary>
        private void saveAccount()
        {
            StartUp.LastEditRow = null;
            if (StartUp.currActionTask == ActionTask.Delete) return;
            newDataTable.AcceptChanges();
            // int.Parse throws if user_id in UserInfo is not numeric; the caller does not catch
            // it.
            int userId = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // SearchInit refreshes the lookup so RowResult matches the typed parent. Example: a
            // parent with bac_tk 2 gives this account 3. With no parent, the field value is kept.
            if (txttk_me.Text.Trim() != "")
            {
                txttk_me.SearchInit();
                bac_tk = Convert.ToInt16(txttk_me.RowResult["bac_tk"]) + 1;
            }
            newDataTable.Rows[0]["bac_tk"] = bac_tk;
            newDataTable.Rows[0]["date"] = DateTime.Now.Date;
            newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
            newDataTable.Rows[0]["user_id"] = userId;
            // loai_tk becomes 1 when CheckIsTkMe returns 0 for this key, and 0 otherwise.
            newDataTable.Rows[0]["loai_tk"] = StartUp.CheckIsTkMe(txttk0.Text.Trim()) == 0 ? 1 : 0;
            newDataTable.Rows[0]["user_name0"] = userName;
            // The search column is rebuilt only when the table actually has it.
            if (newDataTable.Columns.Contains("search"))
            {
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            }
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                // When the parent changed, UpdateLoaiTk runs with the key, the old and new parents
                // and action 'e' before the row itself is updated.
                if (OldRow.Rows[0]["tk_me"].ToString().Trim() != newDataTable.Rows[0]["tk_me"].ToString().Trim())
                {
                    SqlCommand cmd = new SqlCommand("exec UpdateLoaiTk @tk, @tk_me_old, @tk_me_new, @action");
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txttk0.Text.Trim();
                    cmd.Parameters.Add("@tk_me_old", SqlDbType.VarChar).Value = OldRow.Rows[0]["tk_me"].ToString().Trim();
                    cmd.Parameters.Add("@tk_me_new", SqlDbType.VarChar).Value = newDataTable.Rows[0]["tk_me"].ToString().Trim();
                    cmd.Parameters.Add("@action", SqlDbType.Char).Value = "e";
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                }
                if (OldRow != null)
                {
                    // The update uses OldRow as the original row and the edited row as the new
                    // one, located by SqlTableKey.
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                    // Hands the saved row to the caller through LastEditRow.
                    StartUp.LastEditRow = newDataTable.Select()[0];
                }
            }
            else
            {
                // Add or Copy: UpdateLoaiTk runs with empty key and old-parent arguments, the new
                // parent and action 'n'. The creation stamps (date0, time0, user_id0, user_name0)
                // are set along with the modification stamps before the insert.
                SqlCommand cmd = new SqlCommand("exec UpdateLoaiTk '', '', @tk_me_new, @action");
                cmd.Parameters.Add("@tk_me_new", SqlDbType.VarChar).Value = newDataTable.Rows[0]["tk_me"].ToString().Trim();
                cmd.Parameters.Add("@action", SqlDbType.Char).Value = "n";
                StartupBase.SysObj.ExcuteNonQuery(cmd);
                newDataTable.Rows[0]["date0"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                newDataTable.Rows[0]["user_name0"] = userName;
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
                StartUp.LastEditRow = newDataTable.Select()[0];
            }
        }
        /// <summary>
        /// Runs the checks in a fixed order, each guarded by retVal, so only the first failure
        /// shows its message, selects tab 0 and focuses its control. The check on the focused
        /// autocomplete box is the exception: it runs regardless of retVal and returns false with
        /// no message.
        /// </summary>
        private bool CheckValid()
        {
            bool retVal = true;

            #region ====truong bat buoc nhap lieu=====
            if (retVal && txttk0.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3155, StartupBase.SysObj, "Chưa vào số [" + (StartupBase.M_LAN.Equals("V") == true ? StartUp.TableName : StartUp.TableName2) + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txttk0.Focus();
                retVal = false;
            }
            if (retVal && txttk0.Text.Trim() != string.Empty)
            {
                if (retVal)
                {
                    try
                    {
                        // Decides whether an existing key counts as a duplicate: always for Add
                        // and Copy, but for Edit only when the key differs from OldRow. Example:
                        // editing "1111" without changing it ignores its own match; changing it to
                        // an existing "1112" is rejected.
                        bool check = true;
                        if (StartUp.currActionTask == ActionTask.Edit)
                        {
                            if (retVal)
                            {
                                check = false;
                                if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                    check = true;
                            }
                        }
                        // The parameter name is built from SqlTableKey, so it must match the
                        // procedure's parameter name.
                        SqlCommand cmdCheck = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmdCheck.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmdCheck.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txttk0.Text.Trim();
                        // The scalar is cast straight to int. Any exception from the call or the
                        // cast is logged and fails validation.
                        int count = (int)StartupBase.SysObj.ExcuteScalar(cmdCheck);
                        if (count > 0)
                        {
                            if (check)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(3165, StartupBase.SysObj, "Số [" + (StartupBase.M_LAN.Equals("V") == true ? StartUp.TableName : StartUp.TableName2) + "] đã có!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                                txttk0.SelectAll();
                                txttk0.Focus();
                                retVal = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        retVal = false;
                    }
                }
                if (retVal)
                {
                    // Rejects the pair when StartUp.CheckStringContain returns false for the key
                    // and the parent text.
                    if (!StartUp.CheckStringContain(txttk0.Text.Trim(), txttk_me.Text.Trim()))
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(3170, StartupBase.SysObj, "Tài khoản lồng nhau hay khai báo không đúng tài khoản mẹ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txttk_me.IsFocus = true;
                        retVal = false;
                    }
                    if (retVal)
                    {
                        // Any row returned by CheckTKContain for the new key, parent and old key
                        // ma_cu rejects the entry with the same message.
                        SqlCommand cmdCheck = new SqlCommand("exec dbo.CheckTKContain @table_name, @new_value, @tk_me, @old_value");
                        cmdCheck.Parameters.Add("@table_name", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmdCheck.Parameters.Add("@new_value", SqlDbType.Char).Value = txttk0.Text.Trim();
                        cmdCheck.Parameters.Add("@tk_me", SqlDbType.Char).Value = txttk_me.Text.Trim();
                        cmdCheck.Parameters.Add("@old_value", SqlDbType.Char).Value = ma_cu;
                        if (StartupBase.SysObj.ExcuteReader(cmdCheck).Tables[0].Rows.Count > 0)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(3172, StartupBase.SysObj, "Tài khoản lồng nhau hay khai báo không đúng tài khoản mẹ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            txttk_me.IsFocus = true;
                            retVal = false;
                        }
                    }
                }
            }
            // Keys shorter than three characters after trimming are rejected: "11" fails, "111"
            // passes.
            if (retVal && txttk0.Text.Trim().Length < 3)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3175, StartupBase.SysObj, "Số tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txttk0.SelectAll();
                txttk0.Focus();
                retVal = false;
            }
            if (retVal && txtten_tk0.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3180, StartupBase.SysObj, "Chưa vào tên [" + (StartupBase.M_LAN.Equals("V") == true ? StartUp.TableName : StartUp.TableName2) + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtten_tk0.Focus();
                retVal = false;

            }
            // Currency is required, and it must also pass its lookup check.
            if (retVal && txtma_nt.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3185, StartupBase.SysObj, "Chưa vào mã ngoại tệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_nt.IsFocus = true;
                retVal = false;
            }
            if (retVal && !txtma_nt.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3190, StartupBase.SysObj, "Mã ngoại tệ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_nt.IsFocus = true;
                retVal = false;
            }
            // The parent is optional; when filled in, it must pass its lookup check and differ
            // from the account's own key.
            if (retVal && txttk_me.Text.Trim() != "")
            {
                if (!txttk_me.CheckLostFocus())
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3195, StartupBase.SysObj, "Tài khoản mẹ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txttk_me.IsFocus = true;
                    retVal = false;
                }
                if (retVal && txttk_me.Text.Trim() == txttk0.Text.Trim())
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3200, StartupBase.SysObj, "Kiểm tra tài khoản mẹ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txttk_me.IsFocus = true;
                    retVal = false;
                }
                if (retVal)
                {
                    // For Add and Copy only, a positive Checktkme count asks Yes/No. No stops
                    // validation and Yes continues.
                    if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
                    {
                        int count = StartUp.Checktkme(txttk_me.Text.Trim());
                        if (count > 0 && ExMessageBox.Show(3205, StartupBase.SysObj, "Đã có phát sinh cho tài khoản mẹ, có tiếp tục không?", "", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                        {
                            retVal = false;
                            TabInfor.SelectedIndex = 0;
                        }
                    }
                }
            }
            if (retVal)
            {
                // Compares the tk_cn flag with the CheckValidTk_Cn result: a flag of 1 needs a
                // non-zero result, and 0 needs zero. Example: flag 1 with result 0 is rejected.
                int is_tk_cn = Convert.ToInt16(txttk_cn.Value.ToString());
                SqlCommand cmdCheck1 = new SqlCommand("exec dbo.CheckValidTk_Cn @tk");
                cmdCheck1.Parameters.Add("@tk", SqlDbType.VarChar).Value = txttk0.Text.Trim();
                int tkchild = (int)StartupBase.SysObj.ExcuteScalar(cmdCheck1);
                if ((is_tk_cn == 1 && tkchild == 0) || (is_tk_cn == 0 && tkchild != 0))
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3210, StartupBase.SysObj, "Kiểm tra lại khai báo về tk công nợ của tk này!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txttk_cn.SelectAll();
                    txttk_cn.Focus();
                    retVal = false;
                }
            }
            // The nh_tk0 code is required and must pass its lookup check.
            if (retVal && txtnh_tk0.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3215, StartupBase.SysObj, "Chưa vào loại [" + (StartupBase.M_LAN.Equals("V") == true ? StartUp.TableName : StartUp.TableName2) + "]!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtnh_tk0.IsFocus = true;
                retVal = false;
            }
            if (retVal && !txtnh_tk0.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3220, StartupBase.SysObj, "Loại tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtnh_tk0.IsFocus = true;
                retVal = false;
            }
            // Matches only when the focused element's exact type is TextBoxAutoComplete. Its
            // ParentControl is rechecked, and a failure returns false even when earlier checks
            // passed.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete txtData = (TextBoxAutoComplete)Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txtData.ParentControl != null && !txtData.ParentControl.CheckLostFocus())
                {
                    return false;
                }
            }
            if (retVal && !txtma_phi.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3225, StartupBase.SysObj, "Mã phí không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_phi.IsFocus = true;
                retVal = false;
            }
            // For a currency other than M_Ma_nt0, when product_code is "FA" or row 18 content is
            // not "FK", at least one of loai_cl_co and loai_cl_no must differ from "0".
            if (retVal && txtma_nt.Text.Trim() != StartUp.M_Ma_nt0)
            {
                if (StartupBase.SysObj.VersionInfo.Rows[0]["product_code"].ToString().Equals("FA") || (StartUp.dtRegInfo != null && !StartUp.dtRegInfo.Rows[18]["content"].ToString().Trim().Equals("FK")))
                {
                    if (txtLoai_cl_co.Text.Trim().Equals("0") && txtLoai_cl_no.Text.Trim().Equals("0"))
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(3230, StartupBase.SysObj, "Chưa vào loại chênh lệch!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtLoai_cl_co.IsFocus = true;
                        txtLoai_cl_co.SelectAllOnFocus = true;
                        retVal = false;
                    }
                }
            }
            #endregion
            return retVal;
        }
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The two loai_cl boxes are normalized before CheckValid so its last check compares
            // against "0". For the base currency both are forced to "0"; otherwise only blank
            // boxes become "0".
            if (txtma_nt.Text == StartUp.M_Ma_nt0)
            {
                txtLoai_cl_no.Text = txtLoai_cl_co.Text = "0";
            }
            else
            {
                if (txtLoai_cl_no.Text.Trim() == "")
                {
                    txtLoai_cl_no.Text = "0";
                }
                if (txtLoai_cl_co.Text.Trim() == "")
                {
                    txtLoai_cl_co.Text = "0";
                }
            }
            // Delete closes with isOk set, skipping validation and saving.
            if (StartUp.currActionTask == ActionTask.Delete)
            {
                isOk = true;
                this.Close();
                return;
            }
            // Order matters: UpdateBacTk_TkCn and StartUp.UpdateAll run on the row saveAccount has
            // just written. currActionTask is reset before closing.
            if (CheckValid())
            {
                saveAccount();
                UpdateBacTk_TkCn();
                StartUp.UpdateAll();
                isOk = true;
                StartUp.currActionTask = ActionTask.None;
                this.Close();
            }
        }

        /// <summary>
        /// Shows the currency name in the display language, or clears it with no match. For the
        /// base currency from GetOption("M_MA_NT0"), both loai_cl columns are zeroed and their
        /// lookups refreshed through the handlers below, which ignore their null arguments.
        /// </summary>
        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(txtma_nt.RowResult == null)
            {
                txtten_nt.Text = "";
            } else if (StartupBase.M_LAN == "V")
            {
                txtten_nt.Text = txtma_nt.RowResult["ten_nt"].ToString();
            } else
            {
                txtten_nt.Text = txtma_nt.RowResult["ten_nt2"].ToString();
            }
            if(txtma_nt.Text.Trim() == StartupBase.SysObj.GetOption("M_MA_NT0").ToString())
            {
                newDataTable.Rows[0]["loai_cl_no"] = 0;
                txtLoai_cl_no.SearchInit();
                txtLoai_cl_no_PreviewLostFocus(null, null);
                newDataTable.Rows[0]["loai_cl_co"] = 0;
                txtLoai_cl_co.SearchInit();
                txtLoai_cl_co_PreviewLostFocus(null, null);
            }
        }
        
        /// <summary>
        /// With no parent match, the parent name is cleared, tk_me_cn becomes 0 and focus moves to
        /// txttk_cn after the current focus change. With a match, the account inherits the parent's
        /// tk_cn, tk_me_cn is refreshed and tk_sc is reset to 0.
        /// </summary>
        private void txttk_me_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(txttk_me.RowResult == null)
            {
                txtten_tk_me.Text = "";
                newDataTable.Rows[0]["tk_me_cn"] = 0;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txttk_cn.Focus(); }));
            } else
            {
                if(StartupBase.M_LAN == "V")
                {
                    newDataTable.Rows[0]["ten_tk_me"] = txttk_me.RowResult["ten_tk0"].ToString();
                } else
                {
                    newDataTable.Rows[0]["ten_tk_me2"] = txttk_me.RowResult["ten_tk02"].ToString();
                }
                newDataTable.Rows[0]["tk_cn"] = txttk_me.RowResult["tk_cn"].ToString();
                RefreshTk_cn(newDataTable.Rows[0], txttk_me.Text.Trim());
                newDataTable.Rows[0]["tk_sc"] = 0;
                
            }
            // Commits the edits on newDataTable.
            newDataTable.AcceptChanges();
        }

        /// <summary>
        /// With no match, the stored nh_tk0 name is left unchanged; otherwise the name column for
        /// the current language is filled in.
        /// </summary>
        private void txtnh_tk0_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtnh_tk0.RowResult == null)
                return;
            if (StartupBase.M_LAN == "V")
            {
                newDataTable.Rows[0]["ten_nh_tk0"] = txtnh_tk0.RowResult["ten_nh"].ToString();
            } else
            {
                newDataTable.Rows[0]["ten_nh_tk02"] = txtnh_tk0.RowResult["ten_nh2"].ToString();
            }
            newDataTable.AcceptChanges();
        }

        /// <summary>
        /// With no match, only the displayed name is cleared; otherwise the name column for the
        /// current language is written to the row.
        /// </summary>
        private void txtma_phi_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_phi.RowResult == null)
            {
                txtten_phi.Text = "";
                return;
            }
            if(StartupBase.M_LAN == "V")
            {
                newDataTable.Rows[0]["ten_phi"] = txtma_phi.RowResult["ten_phi"].ToString();
            } else
            {
                newDataTable.Rows[0]["ten_phi2"] = txtma_phi.RowResult["ten_phi2"].ToString();
            }
            newDataTable.AcceptChanges();
        }

        /// <summary>
        /// The two loai_cl codes exclude each other. Choosing a non-"0" debit type sets the credit
        /// type to "0" and runs its handler, which returns at its own "0" check, so the calls stop
        /// after one step.
        /// </summary>
        private void txtLoai_cl_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(txtLoai_cl_no.RowResult == null)
            {
                txtTen_cl_no.Text = "";
            } else if (StartupBase.M_LAN == "V")
            {
                txtTen_cl_no.Text = txtLoai_cl_no.RowResult["ten_loai"].ToString();
            } else
            {
                txtTen_cl_no.Text = txtLoai_cl_no.RowResult["ten_loai2"].ToString();
            }
            if (txtLoai_cl_no.Text == "0")
                return;
            txtLoai_cl_co.Text = "0";
            txtLoai_cl_co.SearchInit();
            txtLoai_cl_co_PreviewLostFocus(null, null);
        }

        /// <summary>
        /// Mirror of the debit handler: a non-"0" credit type forces the debit type to "0" and
        /// refreshes its name.
        /// </summary>
        private void txtLoai_cl_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(txtLoai_cl_co.RowResult == null)
            {
                txtTen_cl_co.Text = "";
            } else if (StartupBase.M_LAN == "V")
            {
                txtTen_cl_co.Text = txtLoai_cl_co.RowResult["ten_loai"].ToString();
            } else
            {
                txtTen_cl_co.Text = txtLoai_cl_co.RowResult["ten_loai2"].ToString();
            }
            if (txtLoai_cl_co.Text == "0")
                return;
            txtLoai_cl_no.Text = "0";
            txtLoai_cl_no.SearchInit();
            txtLoai_cl_no_PreviewLostFocus(null, null);
        }

        /// <summary>
        /// A cleared box stores 0 in tk_cn.
        /// </summary>
        private void txttk_cn_LostFocus(object sender, RoutedEventArgs e)
        {
            if(txttk_cn.Text.Trim() == "")
            {
                newDataTable.Rows[0]["tk_cn"] = 0;
            }
        }

        /// <summary>
        /// A cleared box stores 0 in tk_sc.
        /// </summary>
        private void txttk_sc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txttk_sc.Text.Trim() == "")
            {
                newDataTable.Rows[0]["tk_sc"] = 0;
            }
        }
        
        /// <summary>
        /// Trims the key text on focus, then selects it for overtyping.
        /// </summary>
        private void txttk0_GotFocus(object sender, RoutedEventArgs e)
        {
            txttk0.Text = txttk0.Text.Trim();
            txttk0.SelectAll();
        }

        /// <summary>
        /// Resets the action however the window closes, whether by OK, Cancel or Escape.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Runs only when OldRow is set and CheckIsTkMe reports this key as a parent. It calls
        /// UpdateBacTk for the key, and UpdateTkCn too when the tk_cn flag is "1". Only
        /// SqlException is caught and logged; other exceptions reach ConfirmGridView_OnOk.
        /// </summary>
        private void UpdateBacTk_TkCn()
        {
            if (OldRow != null)
            {
                string tk0 = newDataTable.Rows[0]["tk0"].ToString().Trim();
                if (StartUp.CheckIsTkMe(tk0) != 0)
                {
                    try
                    {
                        SqlCommand cmd1 = new SqlCommand("exec UpdateBacTk @tk_me");
                        cmd1.Parameters.Add("@tk_me", SqlDbType.VarChar).Value = tk0;
                        StartupBase.SysObj.ExcuteNonQuery(cmd1);
                        if (txttk_cn.Value.ToString() == "1")
                        {
                            SqlCommand cmd2 = new SqlCommand("exec UpdateTkCn @tk_me, @is_tk_cn");
                            cmd2.Parameters.Add("@tk_me", SqlDbType.VarChar).Value = tk0;
                            cmd2.Parameters.Add("@is_tk_cn", SqlDbType.Int).Value = txttk_cn.Value;
                            StartupBase.SysObj.ExcuteNonQuery(cmd2);
                        }
                    }
                    catch (SqlException ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the parent's tk_cn from dmtk0 into tk_me_cn, or 0 when no row matches; an empty
        /// parent leaves the row unchanged. A SqlException is logged and leaves tk_me_cn as it was.
        /// </summary>
        private void RefreshTk_cn(DataRow _row, string _tk_me)
        {
            if (_tk_me == "") return;
            try
            {
                SqlCommand cmd = new SqlCommand("select Top 1 tk_cn from dmtk0 where tk0 = @tk0");
                cmd.Parameters.Add("@tk0", SqlDbType.VarChar).Value = _tk_me;
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                object val = 0 ;
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    val = ds.Tables[0].Rows[0]["tk_cn"];
                }
                _row["tk_me_cn"] = val;
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Clears LastEditRow so the caller sees no edited row, then closes with isOk still false.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditRow = null;
            this.Close();
        }

        /// <summary>
        /// Escape with no modifier behaves like Cancel. The check runs on key release in the
        /// preview phase, before the focused control handles the key.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if(Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditRow = null;
                this.Close();
            }
        }


        /// <summary>
        /// With no match, only the displayed name is cleared; otherwise the px name column for the
        /// current language is written to the row.
        /// </summary>
        private void txtma_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(txtma_px.RowResult == null)
            {
                txtten_px.Text = "";
                return;
            }
            if (StartupBase.M_LAN == "V")
            {
                newDataTable.Rows[0]["ten_px"] = txtma_px.RowResult["ten_px"].ToString();
            }
            else
            {
                newDataTable.Rows[0]["ten_px2"] = txtma_px.RowResult["ten_px2"].ToString();
            }
            newDataTable.AcceptChanges();
        }

        /// <summary>
        /// Same pattern as the px handler, using the bpht lookup and its name columns.
        /// </summary>
        private void txtma_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_bpht.RowResult == null)
            {
                txtten_bpht.Text = "";
                return;
            }
            if (StartupBase.M_LAN == "V")
            {
                newDataTable.Rows[0]["ten_bpht"] = txtma_bpht.RowResult["ten_bpht"].ToString();
            }
            else
            {
                newDataTable.Rows[0]["ten_bpht2"] = txtma_bpht.RowResult["ten_bpht2"].ToString();
            }
            newDataTable.AcceptChanges();
        }

        /// <summary>
        /// Selects all text on focus only in editable boxes, so a read-only key box keeps its
        /// caret.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtData = sender as TextBox;
            if (!txtData.IsReadOnly)
                txtData.SelectAll();
        }

        /// <summary>
        /// Same behavior as txt_GotFocus, wired to the account name box.
        /// </summary>
        private void txtten_tk0_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtData = sender as TextBox;
            if (!txtData.IsReadOnly)
                txtData.SelectAll();
        }
    }
}

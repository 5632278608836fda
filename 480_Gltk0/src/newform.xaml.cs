/*
 * Drives a WPF dialog that edits one record of the table named by StartUp.sqlTableName, with its
 * key typed into txttk0. The constructor and newForm_Loaded prepare a one-row DataTable for
 * StartUp.currActionTask (Add, Edit, View or Copy), keep an untouched copy in Edit, and bind the
 * row to gridMain. Lookup handlers then fill name and flag columns as the user leaves each field.
 * On OK, CheckValid runs a chain of local and server-side checks, saveAccount writes the row
 * through stored procedures and the list helpers, and UpdateBacTk_TkCn and StartUp.UpdateAll
 * follow. The static newDataTable, OldRow and ma_cu are shared by every instance of the form.
 */
#pragma warning disable 1591

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Gltk0 {
    
    
    /// <summary>
    /// newForm
    /// </summary>
    public partial class newForm : JalroTra.FormList, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Taken from the "IsInEditMode" resource in the constructor. EnableEditMode writes its
        /// IsEditMode, so anything bound to that resource follows the value the caller passes.
        /// </summary>
        private JalroTra.EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Set true only in ConfirmGridView_OnOk, after a View confirmation or a save that passed
        /// CheckValid. Cancel and Escape leave it false.
        /// </summary>
        public bool isOk = false;
        /// <summary>
        /// Level written to the bac_tk column on save. It starts at 1, is replaced by the loaded
        /// row's value in Edit, and becomes the tk_me row's bac_tk plus one whenever txttk_me has
        /// text.
        /// </summary>
        private int bac_tk = 1;
        /// <summary>
        /// Column list of the table, read once in the constructor. LoadForm takes each text box's
        /// MaxLength from it.
        /// </summary>
        private DataTable TableFields = null;

        /// <summary>
        /// Static, so all instances share it. Rows[0] is the record being edited. Each load for
        /// Add, Edit, View or Copy replaces the table, and it becomes the DataContext of gridMain.
        /// </summary>
        public static DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot taken only in Edit, before the user changes anything. saveAccount compares
        /// tk_me against it and passes its row to updateRowInDatabaseByKey next to the edited row.
        /// </summary>
        public static DataTable OldRow = null;
        /// <summary>
        /// Static like newDataTable. It is emptied at the top of newForm_Loaded, so a value from an
        /// earlier Edit does not carry into Add or Copy.
        /// </summary>
        public static string ma_cu = "";
        
        #region Constructors
        /// <summary>
        /// newForm
        /// </summary>
        public newForm() {
            // Must run first, because FindResource, ConfirmGV and the text boxes used below come
            // from the XAML it loads.
            this.InitializeComponent();

            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            this.DisplayLanguage = (JalroTra.StartupBase.M_LAN);
            LorlaNor.SysFunc.LoadIcon(this);

            // The direct cast means a missing resource, or one of another type, throws here in the
            // constructor rather than later in EnableEditMode.
            this.FormInEditMode = (JalroTra.EditModeBindingObject)this.FindResource("IsInEditMode");
            // In View the confirm panel switches to ButtonType 1 and the OK button takes focus.
            // The focus call is queued at Background priority, below loading, so it runs after the
            // window has loaded and after the key box was focused in newForm_Loaded.
            if (StartUp.currActionTask == SmDefine.ActionTask.View) {
                this.ConfirmGV.ButtonType = 1;

                this.Dispatcher.BeginInvoke(
                    new Action(() => { this.ConfirmGV.pnlButton.btnOk.Focus(); }),
                    System.Windows.Threading.DispatcherPriority.Background,
                    null);
            }

            // Read here, before the Loaded event, because LoadForm relies on it being set when
            // newForm_Loaded runs.
            TableFields = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);

            // When the VersionInfo product code is "FK", or row 18 of dtRegInfo has "FK" in
            // content, the ma_px, ma_bpht and ma_phi inputs and four yes/no check boxes are
            // disabled. dtRegInfo is null-checked before its row is read.
            if (JalroTra.StartupBase.SysObj.VersionInfo.Rows[0]["product_code"].ToString().Equals("FK") ||
                  (StartUp.dtRegInfo != null && StartUp.dtRegInfo.Rows[18]["content"].ToString().Trim().Equals("FK")))
            {
                txtma_px.IsEnabled  = false;
                txtma_bpht.IsEnabled = false;
                txtma_phi.IsEnabled = false;

                Chkma_bpht_yn.IsEnabled = false;
                Chkma_phi_yn.IsEnabled = false;
                Chkma_px_yn.IsEnabled = false;
                Chkma_vv_yn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true for any CustomTextBox sender. Any other sender gets the base class's
        /// answer.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }
        #endregion

        /// <summary>
        /// Caps each key and name box at the length GetLengthColumn reports for its column in
        /// TableFields, then sets the window title from titleWindow through Cat_Dau.
        /// </summary>
        private void LoadForm()
        {
            txttk0.MaxLength = LordeVik.ListFunc.GetLengthColumn(TableFields, "tk0");
            txtten_tk0.MaxLength = LordeVik.ListFunc.GetLengthColumn(TableFields, "ten_tk0");
            txtten_tk02.MaxLength = LordeVik.ListFunc.GetLengthColumn(TableFields, "ten_tk02");
            txtten_ngan.MaxLength = LordeVik.ListFunc.GetLengthColumn(TableFields, "ten_ngan");
            txtten_ngan2.MaxLength = LordeVik.ListFunc.GetLengthColumn(TableFields, "ten_ngan2");
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        #region Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void newForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Limit fields by table FIeld

            // Initialize while the Form is Loaded
            ma_cu = "";
            // Runs before the key box is focused and the row is bound, so the length limits apply
            // from the first keystroke.
            LoadForm();

            // The key box is found by name as "txt" plus SqlTableKey. For example, a key of tk0
            // finds txttk0. If no box matches, only a debug line is written and focus is left
            // alone.
            TextBox txtTemp = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtTemp != null)
            {
                txtTemp.SelectAll();
                txtTemp.Focus();
            }
            else
            {
                System.Diagnostics.Debug.Write("Findchild not found");
            }

            // Every task loads the row with StartUp.GetRow(sqlTableView). A failure in any branch
            // is logged, and the form still binds whatever newDataTable then holds.
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        // An empty result gets one blank row, so the Rows[0] accesses below have a
                        // row to work on.
                        if (newDataTable.Rows.Count == 0)
                            newDataTable.Rows.Add(newDataTable.NewRow());

                        DataRow Row = newDataTable.Rows[0];
                        // A new row starts with tk_cn and tk_sc at 0.
                        Row["tk_cn"] = 0;
                        Row["tk_sc"] = 0;

                        // When a record is active in the browse grid, a key is proposed from its
                        // key. A fully numeric key is incremented, so "1001" becomes "1002".
                        // Otherwise only the last character changes. A digit becomes that digit
                        // plus one, so "TK9" becomes "TK10". Any other character steps to the next
                        // character code, so "TKA" becomes "TKB".
                        if (StartUp.oBrowse.ActiveRecord != null)
                        {
                            string strKey = StartUp.oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString().Trim();

                            int in1 = -1;
                            if (int.TryParse(strKey, out in1))
                            {
                                in1++;
                                Row[StartUp.SqlTableKey] = in1.ToString();
                            }
                            else
                            {
                                // Needs at least one character. An empty key makes this index
                                // throw, and the catch below logs it.
                                char c1 = strKey[strKey.Length - 1];
                                if (int.TryParse(c1.ToString(), out in1))
                                {
                                    in1++;
                                    // ToCharArray(0, Length - 1) keeps all characters but the
                                    // last. The incremented digit is appended as a string, so "9"
                                    // turning into "10" lengthens the key by one.
                                    Row[StartUp.SqlTableKey] = (new string(strKey.ToCharArray(0, strKey.Length - 1)) + in1.ToString());
                                }
                                else
                                {
                                    c1++;
                                    Row[StartUp.SqlTableKey] = new string(strKey.ToCharArray(0, strKey.Length - 1)) + c1.ToString();
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                // The two short-name columns are trimmed before the copy, so OldRow and the bound
                // row start from the same trimmed values.
                case SmDefine.ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            newDataTable.Rows[0]["ten_ngan"] = newDataTable.Rows[0]["ten_ngan"].ToString().Trim();
                            newDataTable.Rows[0]["ten_ngan2"] = newDataTable.Rows[0]["ten_ngan2"].ToString().Trim();
                            // DataTable.Copy copies structure and data, so later edits to
                            // newDataTable leave OldRow as it was loaded.
                            OldRow = newDataTable.Copy();
                            ma_cu = OldRow.Rows[0]["tk0"].ToString().Trim();
                            // If bac_tk is not an integer, TryParse sets the field to 0.
                            int.TryParse(newDataTable.Rows[0]["bac_tk"].ToString(), out bac_tk);
                            // Fills tk_me_cn from the tk_me record's own tk_cn. Nothing happens
                            // when tk_me is empty.
                            RefreshTk_cn(newDataTable.Rows[0], newDataTable.Rows[0]["tk_me"].ToString());

                        }
                        //Check danh mục không cho phép sửa/xóa
                        int count = StartUp.CheckDeleteListIdDmtk(StartUp.sqlTableName, StartUp.currSqlTableKey);
                        // A result of zero or less makes the key box read-only and moves focus to
                        // the name box, found as "txt" plus SqlTableObjectName. Otherwise the key
                        // box keeps focus and stays editable.
                        if (count <= 0)
                        {
                            if (txtTemp != null)
                                txtTemp.IsReadOnly = true;

                            TextBox txttmp = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                            if (txttmp != null)
                            {
                                txttmp.SelectAll();
                                txttmp.Focus();
                            }
                        }
                        else
                        {
                            txtTemp.SelectAll();
                            txtTemp.Focus();
                        }

                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.View:
                    try
                    {
                        // View only loads the row. LastEditRow is cleared because nothing will be
                        // written.
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                // Copy keeps the loaded row's values, trims the short names as Edit does, and
                // proposes a new key by the same rule as Add. It sets neither OldRow nor ma_cu,
                // and saveAccount treats it as an insert.
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        newDataTable.Rows[0]["ten_ngan"] = newDataTable.Rows[0]["ten_ngan"].ToString().Trim();
                        newDataTable.Rows[0]["ten_ngan2"] = newDataTable.Rows[0]["ten_ngan2"].ToString().Trim();


                        if (StartUp.oBrowse.ActiveRecord != null)
                        {
                            string strKey = StartUp.oBrowse.ActiveRecord.Cells[StartUp.SqlTableKey].Value.ToString().Trim();

                            int in1 = -1;
                            if (int.TryParse(strKey, out in1))
                            {
                                in1++;
                                newDataTable.Rows[0][StartUp.SqlTableKey] = in1.ToString();
                            }
                            else
                            {
                                char c1 = strKey[strKey.Length - 1];
                                if (int.TryParse(c1.ToString(), out in1))
                                {
                                    in1++;
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = (new string(strKey.ToCharArray(0, strKey.Length - 1)) + in1.ToString());
                                }
                                else
                                {
                                    c1++;
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = new string(strKey.ToCharArray(0, strKey.Length - 1)) + c1.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                default:
                    break;
            }

            // Bound after the switch, so the controls show the row as the chosen branch left it.
            gridMain.DataContext = newDataTable;
        }

        /// <summary>
        /// Writes the bound row. View returns at once, Edit updates against OldRow, and any other
        /// task inserts. Audit columns are stamped first, and LastEditRow is set to the saved row.
        /// </summary>
        private void saveAccount()
        {
            StartUp.LastEditRow = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;

            // Marks the row unchanged before the stamps below. The values reach the database
            // through the row passed to the list helpers, not through the change state.
            newDataTable.AcceptChanges();
            // user_id and user_name come from the first UserInfo row. int.Parse throws if user_id
            // is not an integer.
            int userId = int.Parse(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            //Update bậc tk theo tài khoản mẹ
            if (txttk_me.Text.Trim() != "")
            {
                // RowResult is read right after SearchInit on the current text. bac_tk becomes
                // that row's bac_tk plus one, so a tk_me at level 2 gives 3. With txttk_me empty,
                // the field keeps its value.
                txttk_me.SearchInit();
                bac_tk = Convert.ToInt16(txttk_me.RowResult["bac_tk"]) + 1;
            }            
            newDataTable.Rows[0]["bac_tk"] = bac_tk;
            newDataTable.Rows[0]["date"] = DateTime.Now.Date;
            newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
            newDataTable.Rows[0]["user_id"] = userId;
            // loai_tk is 1 when CheckIsTkMe returns 0 for the entered tk0, and 0 for any other
            // result.
            newDataTable.Rows[0]["loai_tk"] = (StartUp.CheckIsTkMe(Convert.ToString(txttk0.Text.Trim())) == 0) ? 1 : 0;
            newDataTable.Rows[0]["user_name0"] = userName;

            // The search column is filled only when the table has one. SetStrSearch receives
            // newDataTable by ref.
            if (newDataTable.Columns.Contains("search"))
                LorlaNor.SysFunc.SetStrSearch(JalroTra.StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            // Edit stamps the modification columns again and sets user_name. It leaves date0,
            // time0 and user_id0 as loaded.
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;

                //Update lại loại tk trên các tk lồng nhau
                if (OldRow.Rows[0]["tk_me"].ToString().Trim() != newDataTable.Rows[0]["tk_me"].ToString().Trim())
                {
                    SqlCommand cmd = new SqlCommand("exec UpdateLoaiTk @tk, @tk_me_old, @tk_me_new, @action");
                    cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = txttk0.Text.Trim();
                    cmd.Parameters.Add("@tk_me_old", System.Data.SqlDbType.VarChar).Value = OldRow.Rows[0]["tk_me"].ToString().Trim();
                    cmd.Parameters.Add("@tk_me_new", System.Data.SqlDbType.VarChar).Value = newDataTable.Rows[0]["tk_me"].ToString().Trim();
                    cmd.Parameters.Add("@action", System.Data.SqlDbType.Char).Value = "e";
                    JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
                }

                if (OldRow != null)
                {
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
                    // LastEditRow is the first row returned by Select(), which is the edited row.
                    StartUp.LastEditRow = newDataTable.Select()[0];
                }
            }
            else
            {
                //Update tk mẹ trước khi thêm vào bảng dmtk0
                SqlCommand cmd = new SqlCommand("exec UpdateLoaiTk '', '', @tk_me_new, @action");
                // tk and tk_me_old are empty literals in the command text. Only tk_me_new and
                // action "n" are parameters, and the procedure runs before the insert.
                cmd.Parameters.Add("@tk_me_new", System.Data.SqlDbType.VarChar).Value = newDataTable.Rows[0]["tk_me"].ToString().Trim();
                cmd.Parameters.Add("@action", System.Data.SqlDbType.Char).Value = "n";
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);

                //Update thêm mới vào bảng
                newDataTable.Rows[0]["date0"] = DateTime.Now.Date;
                // An insert sets the creation columns (date0, time0, user_id0, user_name0) and the
                // modification columns to the current date, time and user.
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                newDataTable.Rows[0]["user_name0"] = userName;
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
                StartUp.LastEditRow = newDataTable.Select()[0];
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order, and only the first failure shows a message. Every
        /// later check is guarded by check, and each failure selects the first tab, shows a
        /// numbered message and focuses the failing field. The one unguarded step is the focused
        /// auto-complete test, which can return false with no message.
        /// </summary>
        private bool CheckValid()
        {
            bool check = true;
            // An empty tk0 fails first and skips all the server checks below.
            if (check && txttk0.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3155, //Xác nhận nhập liệu
                    JalroTra.StartupBase.SysObj,
                    "Chưa vào số [" + (JalroTra.StartupBase.M_LAN.Equals("V") ? StartUp.TableName : StartUp.TableName2) + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txttk0.Focus();
                check = false;
            }

            if (check && txttk0.Text.Trim() != string.Empty)
            {
                if (check)
                {
                    try
                    {
                        // In Add and Copy a number that already exists is always rejected. In
                        // Edit it counts only when the number differs from the loaded one, because
                        // the loaded record itself always exists.
                        bool checkDupKey = true;
                        if (StartUp.currActionTask == SmDefine.ActionTask.Edit && check)
                        {
                            checkDupKey = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                checkDupKey = true;
                        }

                        // The parameter name is built from SqlTableKey, for example "@tk0".
                        // CheckExistListId gets the table name and the entered tk0, and its scalar
                        // is read as a count.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = txttk0.Text.Trim();

                        int count = (int)JalroTra.StartupBase.SysObj.ExcuteScalar(cmd);
                        if (count > 0 && checkDupKey)
                        {
                            TabInfor.SelectedIndex = 0;
                            JalroTra.ExMessageBox.Show(3165,//Xac nhan nhap lieu
                                JalroTra.StartupBase.SysObj,
                                "Số [" + (JalroTra.StartupBase.M_LAN.Equals("V") ? StartUp.TableName : StartUp.TableName2) + "] đã có!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            txttk0.SelectAll();
                            txttk0.Focus();
                            check = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the duplicate check is logged and fails validation, so the
                        // number is never saved unchecked.
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                        check = false;
                    }
                }

                if (check)
                {
                    // CheckStringContain gets tk0 and tk_me. A false result fails with message
                    // 3170 before the server-side CheckTKContain runs.
                    if (StartUp.CheckStringContain(txttk0.Text.Trim(), txttk_me.Text.Trim()) == false)
                    {
                        TabInfor.SelectedIndex = 0;
                        JalroTra.ExMessageBox.Show(3170,
                            JalroTra.StartupBase.SysObj,
                            "Tài khoản lồng nhau hay khai báo không đúng tài khoản mẹ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        txttk_me.IsFocus = true;
                        check = false;
                    }

                    if (check)
                    {
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckTKContain @table_name, @new_value, @tk_me, @old_value");
                        cmd.Parameters.Add("@table_name", System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@new_value", System.Data.SqlDbType.Char).Value = txttk0.Text.Trim();
                        cmd.Parameters.Add("@tk_me", System.Data.SqlDbType.Char).Value = txttk_me.Text.Trim();
                        // ma_cu holds the number as it was loaded. The server check can then tell
                        // the record being edited apart from other accounts. It stays empty in
                        // Add, Copy and View.
                        cmd.Parameters.Add("@old_value", System.Data.SqlDbType.Char).Value = ma_cu;

                        // Any row returned by CheckTKContain fails with message 3172.
                        if (JalroTra.StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Rows.Count > 0)
                        {
                            TabInfor.SelectedIndex = 0;
                            JalroTra.ExMessageBox.Show(3172, //Xac nhan nhap lieu
                                JalroTra.StartupBase.SysObj,
                                "Tài khoản lồng nhau hay khai báo không đúng tài khoản mẹ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            txttk_me.IsFocus = true;
                            check = false;
                        }                                
                    }                        
                }
            }

            // The length test runs after the server checks. For example, "12" fails with message
            // 3175, while "111" passes this test.
            if (check && txttk0.Text.Trim().Length < 3)
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3175, //Xác nhận nhập liệu
                    JalroTra.StartupBase.SysObj,
                    "Số tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txttk0.SelectAll();
                txttk0.Focus();
                check = false;
            }

            if (check && txtten_tk0.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3180, //Xac nhan nhap lieu
                    JalroTra.StartupBase.SysObj,
                    "Chưa vào tên [" + (JalroTra.StartupBase.M_LAN.Equals("V") ? StartUp.TableName : StartUp.TableName2) + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtten_tk0.Focus();
                check = false;
            }

            // ma_nt must be filled, and it must then pass its own CheckLostFocus, which fails with
            // message 3190.
            if (check && txtma_nt.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3185, //Xác nhận nhập liệu
                    JalroTra.StartupBase.SysObj,
                    "Chưa vào mã ngoại tệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtma_nt.IsFocus = true;
                check = false;
            }
            if (check && !txtma_nt.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3190, //Xac nhan nhap lieu
                    JalroTra.StartupBase.SysObj,
                                    "Mã ngoại tệ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtma_nt.IsFocus = true;
                check = false;
            }

            // The tk_me checks run only when txttk_me has text. The text must pass CheckLostFocus
            // and must not equal tk0.
            if (check && txttk_me.Text.Trim() != "")
            {
                if (!txttk_me.CheckLostFocus())
                {
                    TabInfor.SelectedIndex = 0;
                    JalroTra.ExMessageBox.Show(3195, //Xac nhan nhap lieu
                        JalroTra.StartupBase.SysObj,
                        "Tài khoản mẹ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    txttk_me.IsFocus = true;
                    check = false;
                }

                if (check && txttk_me.Text.Trim() == txttk0.Text.Trim())
                {
                    TabInfor.SelectedIndex = 0;
                    JalroTra.ExMessageBox.Show(3200, //Xac nhan nhap lieu
                        JalroTra.StartupBase.SysObj,
                        "Kiểm tra tài khoản mẹ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    txttk_me.IsFocus = true;
                    check = false;
                }
                // Only in Add and Copy: if the parent already has entries the user is asked, and
                // No stops the save.
                if(check && (StartUp.currActionTask == SmDefine.ActionTask.Add || StartUp.currActionTask == SmDefine.ActionTask.Copy))
                {
                    // Checktkme is asked about the tk_me text. A count above zero prompts Yes/No,
                    // and Yes lets validation go on.
                    int count = StartUp.Checktkme(txttk_me.Text.Trim());
                    if(count > 0)
                    {
                        if(JalroTra.ExMessageBox.Show(3205, //Xac nhan nhap lieu
                            JalroTra.StartupBase.SysObj,
                            "Đã có phát sinh cho tài khoản mẹ, có tiếp tục không?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                        {
                            check = false;
                            TabInfor.SelectedIndex = 0;
                        }
                    }                    
                }
            }

            //Check công nợ trùng
            if (check)
            {
                // The tk_cn value must agree with CheckValidTk_Cn for tk0. tk_cn 1 needs a
                // non-zero count, and tk_cn 0 needs zero, so tk_cn 0 with count 2 fails with
                // message 3210. Any other tk_cn value passes. Convert.ToInt16 requires the value
                // to parse as a short.
                int tk_cn = Convert.ToInt16(txttk_cn.Value.ToString());
                SqlCommand cmd = new SqlCommand("exec dbo.CheckValidTk_Cn @tk");
                cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = txttk0.Text.Trim();
                int count = (int)JalroTra.StartupBase.SysObj.ExcuteScalar(cmd);
                if ((tk_cn == 1 && count == 0) || (tk_cn == 0 && count != 0))
                {
                    TabInfor.SelectedIndex = 0;
                    JalroTra.ExMessageBox.Show(3210, //Xac nhan nhap lieu
                    JalroTra.StartupBase.SysObj,
                    "Kiểm tra lại khai báo về tk công nợ của tk này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    txttk_cn.SelectAll();
                    txttk_cn.Focus();
                    check = false;
                }
            }

            // nh_tk0 must be filled, and it must then pass CheckLostFocus.
            if (check && txtnh_tk0.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3215, //Xac nhan nhap lieu
                    JalroTra.StartupBase.SysObj,
                    "Chưa vào loại [" + (JalroTra.StartupBase.M_LAN.Equals("V") ? StartUp.TableName : StartUp.TableName2) + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtnh_tk0.IsFocus = true;
                check = false;
            }
            if (check && !txtnh_tk0.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3220, //Xac nhan nhap lieu
                    JalroTra.StartupBase.SysObj,
                    "Loại tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtnh_tk0.IsFocus = true;
                check = false;
            }

            // Runs whatever check holds. When focus is in a TextBoxAutoComplete whose
            // ParentControl fails CheckLostFocus, validation returns false at once and skips the
            // checks below.
            if (System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
            {
                JalroTra.TextBoxAutoComplete tAuto = System.Windows.Input.Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                if (tAuto.ParentControl != null)
                {
                    if (!tAuto.ParentControl.CheckLostFocus())
                    {
                        return false;
                    }
                }
            }
            // ma_phi is tested only through CheckLostFocus, so an empty ma_phi is left to that
            // method.
            if (check && !txtma_phi.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                JalroTra.ExMessageBox.Show(3225, //Xac nhan nhap lieu
                JalroTra.StartupBase.SysObj,
                                    "Mã phí không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtma_phi.IsFocus = true;
                check = false;
            }

            // When ma_nt differs from M_Ma_nt0 and the product code is "FA" or dtRegInfo row 18 is
            // not "FK", having both loai_cl_co and loai_cl_no at "0" fails with message 3230.
            // ConfirmGridView_OnOk has already turned blanks into "0".
            if(check && txtma_nt.Text.Trim() != StartUp.M_Ma_nt0)
            {
                if(JalroTra.StartupBase.SysObj.VersionInfo.Rows[0]["product_code"].ToString().Equals("FA") ||
                 (StartUp.dtRegInfo != null && StartUp.dtRegInfo.Rows[18]["content"].ToString().Trim() != "FK"))
                {
                    if(txtLoai_cl_co.Text.Trim().Equals("0") && txtLoai_cl_no.Text.Trim().Equals("0"))
                    {
                        TabInfor.SelectedIndex = 0;
                        JalroTra.ExMessageBox.Show(3230, //Xac nhan nhap lieu
                        JalroTra.StartupBase.SysObj,
                                            "Chưa vào loại chênh lệch!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        txtLoai_cl_co.IsFocus = true;
                        txtLoai_cl_co.SelectAllOnFocus = true;
                        check = false;
                    }                    
                }
            }

            // True only when every step above passed.
            return check;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="isEditMode"></param>
        public void EnableEditMode(bool isEditMode)
        {
            // Passes the value straight to the IsEditMode of the shared resource.
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // Normalises the two loai_cl fields before validation. When ma_nt equals M_Ma_nt0,
            // both become "0". Otherwise only blanks become "0", which feeds the 3230 test in
            // CheckValid.
            if(txtma_nt.Text == StartUp.M_Ma_nt0)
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

            // View has nothing to save, so isOk is set and the form closes.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                isOk = true;
                this.Close();
                return;
            }

            // After a passing check, the row is written first, then UpdateBacTk_TkCn and
            // StartUp.UpdateAll run, then the task resets to None and the form closes. A failed
            // check leaves the form open, with focus on the failing field.
            if (CheckValid())
            {
                saveAccount();

                UpdateBacTk_TkCn();
                StartUp.UpdateAll();

                isOk = true;
                StartUp.currActionTask = SmDefine.ActionTask.None;
                this.Close();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtma_nt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Shows the ma_nt name for the display language: ten_nt when M_LAN is "V", ten_nt2
            // otherwise. No match clears it.
            if (txtma_nt.RowResult == null) txtten_nt.Text = "";
            else
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    txtten_nt.Text = txtma_nt.RowResult["ten_nt"].ToString();
                else
                    txtten_nt.Text = txtma_nt.RowResult["ten_nt2"].ToString();
            }
            //Cắt chênh lệch nếu ma_nt trùng
            if (txtma_nt.Text.Trim() == ((object)JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0")).ToString())
            {
                // When ma_nt equals the M_MA_NT0 option, both loai_cl columns are set to 0 in the
                // row. Each lookup is then refreshed and its name handler run, so the shown names
                // follow the new value.
                newDataTable.Rows[0]["loai_cl_no"] = 0;
                txtLoai_cl_no.SearchInit();
                txtLoai_cl_no_PreviewLostFocus(null, null);

                newDataTable.Rows[0]["loai_cl_co"] = 0;
                txtLoai_cl_co.SearchInit();
                txtLoai_cl_co_PreviewLostFocus(null, null);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txttk_me_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // No match clears the name and sets tk_me_cn to 0. Focus to txttk_cn is queued at
            // Background priority, so it applies after the current focus change finishes.
            if (txttk_me.RowResult == null)
            {
                txtten_tk_me.Text = "";
                newDataTable.Rows[0]["tk_me_cn"] = 0;
                this.Dispatcher.BeginInvoke((Action)(() => { txttk_cn.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                // Only one name column is written: ten_tk_me for "V", ten_tk_me2 otherwise. tk_cn
                // is copied from the tk_me row, tk_me_cn is re-read through RefreshTk_cn, and
                // tk_sc returns to 0.
                if (JalroTra.StartupBase.M_LAN == "V")
                    newDataTable.Rows[0]["ten_tk_me"] = txttk_me.RowResult["ten_tk0"].ToString();
                else
                    newDataTable.Rows[0]["ten_tk_me2"] = txttk_me.RowResult["ten_tk02"].ToString();

                newDataTable.Rows[0]["tk_cn"] = txttk_me.RowResult["tk_cn"].ToString();
                RefreshTk_cn(newDataTable.Rows[0], txttk_me.Text.Trim());
                newDataTable.Rows[0]["tk_sc"] = 0;
            }
            // Runs in both branches, so the lookup writes leave the row in the unchanged state.
            newDataTable.AcceptChanges();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtnh_tk0_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // No match leaves both name columns as they were.
            if (txtnh_tk0.RowResult == null)
                return;

            if (JalroTra.StartupBase.M_LAN == "V")
                newDataTable.Rows[0]["ten_nh_tk0"] = txtnh_tk0.RowResult["ten_nh"].ToString();
            else
                newDataTable.Rows[0]["ten_nh_tk02"] = txtnh_tk0.RowResult["ten_nh2"].ToString();

            newDataTable.AcceptChanges();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtma_phi_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // No match clears the ten_phi box. A match writes the name column for the display
            // language and accepts the change.
            if (txtma_phi.RowResult == null) txtten_phi.Text = "";
            else
            {
                if (JalroTra.StartupBase.M_LAN == "V") newDataTable.Rows[0]["ten_phi"] = txtma_phi.RowResult["ten_phi"].ToString();
                else newDataTable.Rows[0]["ten_phi2"] = txtma_phi.RowResult["ten_phi2"].ToString();
                newDataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// The two loai_cl fields exclude each other. A non-"0" value here sets loai_cl_co to "0",
        /// refreshes it and runs its handler. That handler sees "0" and returns, so the chain stops
        /// after one call. The null sender and args are harmless because neither handler reads
        /// them.
        /// </summary>
        private void txtLoai_cl_no_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtLoai_cl_no.RowResult == null) txtTen_cl_no.Text = "";
            else
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    txtTen_cl_no.Text = txtLoai_cl_no.RowResult["ten_loai"].ToString();
                else
                    txtTen_cl_no.Text = txtLoai_cl_no.RowResult["ten_loai2"].ToString();
            }

            if (txtLoai_cl_no.Text == "0")
                return;

            txtLoai_cl_co.Text = "0";
            txtLoai_cl_co.SearchInit();
            txtLoai_cl_co_PreviewLostFocus(null, null);

        }


        /// <summary>
        /// Mirror of txtLoai_cl_no_PreviewLostFocus: a non-"0" value here resets loai_cl_no to "0"
        /// and refreshes its name.
        /// </summary>
        private void txtLoai_cl_co_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtLoai_cl_co.RowResult == null) txtTen_cl_co.Text = "";
            else
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    txtTen_cl_co.Text = txtLoai_cl_co.RowResult["ten_loai"].ToString();
                else
                    txtTen_cl_co.Text = txtLoai_cl_co.RowResult["ten_loai2"].ToString();
            }

            if (txtLoai_cl_co.Text == "0")
                return;

            txtLoai_cl_no.Text = "0";
            txtLoai_cl_no.SearchInit();
            txtLoai_cl_no_PreviewLostFocus(null, null);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txttk_cn_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // A blank box stores 0 in tk_cn.
            if (txttk_cn.Text.Trim() == "") newDataTable.Rows[0]["tk_cn"] = 0;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txttk_sc_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // A blank box stores 0 in tk_sc.
            if (txttk_sc.Text.Trim() == "") newDataTable.Rows[0]["tk_sc"] = 0;
        }

        private void txttk0_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Trims on entry, so "112  " becomes "112" before the text is selected.
            txttk0.Text = txttk0.Text.Trim();
            txttk0.SelectAll();
        }

        #endregion

        private void FormList_Closed(object sender, EventArgs e)
        {
            // As the close handler, resets the shared task to None however the window was closed.
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// Runs only when OldRow is set, which the Edit load does. If CheckIsTkMe is non-zero for
        /// the saved tk0, UpdateBacTk runs for it, and UpdateTkCn follows when the txttk_cn value
        /// is "1". Only SqlException is caught and logged.
        /// </summary>
        private void UpdateBacTk_TkCn()
        {
            if (OldRow != null)
            {
                string tk_me = newDataTable.Rows[0]["tk0"].ToString().Trim();
                if (StartUp.CheckIsTkMe(tk_me) != 0)
                {
                    try
                    {
                        SqlCommand cmd = new SqlCommand("exec UpdateBacTk @tk_me");
                        cmd.Parameters.Add("@tk_me", System.Data.SqlDbType.VarChar).Value = tk_me;
                        JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);

                        if (txttk_cn.Value.ToString() == "1")
                        {
                            cmd = new SqlCommand("exec UpdateTkCn @tk_me, @is_tk_cn");
                            cmd.Parameters.Add("@tk_me", System.Data.SqlDbType.VarChar).Value = tk_me;
                            cmd.Parameters.Add("@is_tk_cn", System.Data.SqlDbType.Int).Value = txttk_cn.Value;
                            JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
                        }                        
                    }
                    catch (SqlException ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                }                
            }
        }
        /// <summary>
        /// Reads the tk_cn of the _tk_me record in dmtk0 (TOP 1) and writes it to tk_me_cn on the
        /// given row, or writes 0 when no record is found. An empty _tk_me returns without touching
        /// the row.
        /// </summary>
        private void RefreshTk_cn(DataRow _row, string _tk_me)
        {
            if (_tk_me == "")
                return;
            else
            {
                try
                {
                    SqlCommand cmd = new SqlCommand("select Top 1 tk_cn from dmtk0 where tk0 = @tk0");
                    cmd.Parameters.Add("@tk0", System.Data.SqlDbType.VarChar).Value = _tk_me;
                    DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
                    object o_tk_cn = 0;
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        o_tk_cn = ds.Tables[0].Rows[0]["tk_cn"];
                    _row["tk_me_cn"] = o_tk_cn;
                }
                catch (SqlException ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
            }
        }

        /// <summary>
        /// Clears LastEditRow before closing, so it holds no row from this form.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditRow = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape with no modifier keys closes like cancel. Escape with any modifier held is
            // ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditRow = null;
                this.Close();
            }
        }

        /// <summary>
        /// Same pattern as txtma_phi_PreviewLostFocus, applied to ma_px and its two name columns.
        /// </summary>
        private void txtma_px_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_px.RowResult == null) txtten_px.Text = "";
            else
            {
                if (JalroTra.StartupBase.M_LAN == "V") newDataTable.Rows[0]["ten_px"] = txtma_px.RowResult["ten_px"].ToString();
                else newDataTable.Rows[0]["ten_px2"] = txtma_px.RowResult["ten_px2"].ToString();
                newDataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Same pattern as txtma_phi_PreviewLostFocus, applied to ma_bpht and its two name columns.
        /// </summary>
        private void txtma_bpht_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_bpht.RowResult == null) txtten_bpht.Text = "";
            else
            {
                if (JalroTra.StartupBase.M_LAN == "V") newDataTable.Rows[0]["ten_bpht"] = txtma_bpht.RowResult["ten_bpht"].ToString();
                else newDataTable.Rows[0]["ten_bpht2"] = txtma_bpht.RowResult["ten_bpht2"].ToString();
                newDataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Selects text on focus only in editable boxes, so the read-only key box in Edit is not
        /// highlighted.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtTemp = sender as TextBox;
            if (!txtTemp.IsReadOnly)
                txtTemp.SelectAll();
        }

        /// <summary>
        /// Same rule as txt_GotFocus, used by the ten_tk0 box.
        /// </summary>
        private void txtten_tk0_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtTemp = sender as TextBox;
            if (!txtTemp.IsReadOnly)
                txtTemp.SelectAll();
           
        }

        private void btnChonMa_kh_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}

#pragma warning restore 1591

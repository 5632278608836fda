/*
 * Drives a WPF dialog that adds, edits, views or copies one record of the table named by
 * StartUp.sqlTableName, choosing its behaviour from StartUp.currActionTask. On Loaded it caps
 * field lengths, fetches or builds a single-row DataTable and sets it as gridMain's DataContext.
 * OK runs CheckValid, which stops at the first failed rule, and then save, which stamps the audit
 * columns and either updates by key against the OldRow snapshot or inserts the row. save publishes
 * its table through StartUp.LastEditTable, and the cancel and close handlers call
 * SysFunc.RollbackMadm unless a successful OK has already reset currActionTask to None.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LordeVik;
using LorlaNor;

namespace FXTGCC
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Holds the record being worked on; newForm_Loaded replaces it with the table from
        /// StartUp.GetRow, and save and CheckValid always read Rows[0].
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the table as loaded, taken only in Edit when a row exists; save passes it as the
        /// old values for the keyed update and CheckValid reads its key. It stays null for Add,
        /// View and Copy.
        /// </summary>
        DataTable OldRow = null;
        /// <summary>
        /// Resource object fetched in the constructor; EnableEditMode sets its IsEditMode flag.
        /// </summary>
        EditModeBindingObject FormInEditMode;
       
        #region Cac ham nen tang
        public newForm()
        {
            InitializeComponent();
            // FindResource throws if no IsInEditMode resource can be found, so that resource must
            // exist by the time the constructor runs.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // Every task except View starts as cancelled. Only a successful OK clears
            // IsCancel.
            if (StartUp.currActionTask == ActionTask.View) IsCancel = false;
            else IsCancel = true;

            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;
        }


        private void LoadForm()
        {
            DataTable dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);

            // Default shown in the box; the Add branch also puts 1 in loai_tg_cc of the new row,
            // and the LostFocus handler restores 1 whenever the box is left blank.
            txtloai_tg_cc.Text = "1";
            // Each MaxLength comes from ListFunc.GetLengthColumn on the column list read above, so
            // typing is limited to the length reported for the matching column.
            this.txtma_tg_cc.MaxLength = ListFunc.GetLengthColumn(dt, "ma_tg_cc");
            this.txtten_tg_cc.MaxLength = ListFunc.GetLengthColumn(dt, "ten_tg_cc");
            this.txtten_tg_cc2.MaxLength = ListFunc.GetLengthColumn(dt, "ten_tg_cc2");

            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
            
        }

        void newForm_Loaded(object sender, RoutedEventArgs e)
        {

            LoadForm();  // Nap du lieu vao cac Lookup neu co

            // The key box is found by naming convention, txt plus the key column name; it is null
            // when no control has that name, and the Edit branch then skips all locking.
            TextBox txt = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);

            // Xu ly phan US (highlight gia tri , focus control)
            txtloai_tg_cc.SelectAll();
            // Focus starts on txtloai_tg_cc; the Edit branch may move it to the name box
            // afterwards.
            txtloai_tg_cc.Focus();

            // Every branch logs its own exceptions through ErrorLog.CatchMessage, so after a
            // failure the grid is still bound to whatever newDataTable holds at that point.
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);

                        // Add builds a fresh row from the fetched table's schema; when option
                        // M_AUTO_LIST_NUM is 1 the key is prefilled with a code from
                        // SysFunc.GetNewMadm.
                        DataRow dr = newDataTable.NewRow();

                        dr["loai_tg_cc"] = 1;
                        //Neu la sinh ma tu dong
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            dr[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                        // Them row
                        newDataTable.Rows.Add(dr);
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
                            // Keeps the values from before any edit, so save can hand old and new
                            // rows to updateRowInDatabaseByKey and CheckValid can tell whether the
                            // key changed.
                            OldRow = newDataTable.Copy();
                        }

                        //Kiem tra xem ma nay da phat sinh hay chua
                        SqlCommand sql = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        sql.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        // CheckDeleteListId gets the table name and current key; a result of zero
                        // or less makes the key box and txtloai_tg_cc read-only and moves focus to
                        // the box named txt plus SqlTableObjectName. Both locks sit inside the
                        // null check on the key box, so neither applies if that box was not found.
                        int cnt = (int)StartupBase.SysObj.ExcuteScalar(sql);

                        if (cnt <= 0)
                        {
                            if (txt != null)
                            {
                                txt.IsReadOnly = true;
                                txtloai_tg_cc.IsReadOnly = true;
                                TextBox txtName = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                                if (txtName != null)
                                {
                                    txtName.SelectAll();
                                    txtName.Focus();
                                }
                            }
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
                        // View saves nothing. OK just closes, and save() also returns early
                        // for this task.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                        ConfirmGV.ButtonType = 1;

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
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            // Copy reuses the fetched row and, when M_AUTO_LIST_NUM is 1, gives it
                            // a generated key; OldRow stays null and save takes the insert path.
                            newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }

            // Bound last so that the table chosen by whichever branch ran becomes the data source.
            gridMain.DataContext = newDataTable;

        }
        #endregion

        #region Cac ham chuc nang
        /// <summary>
        /// Ghi du lieu xuong database
        /// </summary>
        void save()
        {
            // Cleared first and set again only on the last line, so LastEditTable holds a table
            // only when the database write returned normally.
            StartUp.LastEditTable = null;

            if (StartUp.currActionTask == ActionTask.View) return;

            //Cap nhap
            newDataTable.AcceptChanges();

            //Lay ra thong tin nguoi login
            int userId = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // Both values come from the first row of UserInfo; int.Parse throws if user_id does
            // not hold an integer string.
            string userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

            //them tim kiem
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            // Edit stamps only the modification columns date, time, user_id and user_name; time is
            // stored as text such as 14:05:09. The update is skipped when OldRow is null.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;

                if (OldRow != null)
                {                   
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName,StartUp.SqlTableKey,
                        OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
            {
                // Add and Copy stamp both the modification columns and the creation columns ending
                // in 0 with the same user and the current time, then insert Rows[0] as a new
                // record.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;

                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["user_name0"] = userName;


                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }

            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Tests run in a fixed order and each is guarded by rc, so only the first failure is
        /// reported: it selects tab 0, shows its numbered message, focuses the offending box and
        /// returns false. The code is checked for forbidden characters, then against existing codes
        /// with CheckExistListId, then for nesting with SysFunc.CheckStringContain; the name is
        /// checked last. An exception in the database checks is logged and counts as invalid.
        /// </summary>
        bool CheckValid()
        {
            bool rc = true;
            if (txtloai_tg_cc.Text.Trim() == string.Empty && rc)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1150, StartupBase.SysObj, "Chưa vào loại lý do tăng/giảm CCDC!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_tg_cc.Focus();
                rc = false;
            }
            if (txtma_tg_cc.Text.Trim() == string.Empty && rc)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1155, StartupBase.SysObj, "Chưa nhập mã tăng/giảm công cụ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_tg_cc.Focus();
                rc = false;
            }
            if (txtma_tg_cc.Text.Trim() != "" && rc)
            {
                string inValidCode = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_tg_cc.Text.Trim());
                if (inValidCode != "" && rc)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1160, StartupBase.SysObj, "Mã không được chứa các ký tự [" + inValidCode + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_tg_cc.SelectAll();
                    txtma_tg_cc.Focus();
                    rc = false;
                }
                if (rc)
                {
                    try
                    {
                        bool tmp = true;

                        // neu dang o action edit va ma nhap giong ma hien tai thi cho phep
                        if (StartUp.currActionTask == ActionTask.Edit && rc)
                        {
                            // tmp decides whether the existing-code and nesting checks apply: it
                            // is true outside Edit, and in Edit only when the trimmed keys of
                            // OldRow and the bound row differ. The parameters are sent as SQL
                            // char, a type that pads values with spaces, so for example CC01 with
                            // trailing spaces and CC01 compare equal after Trim and an unchanged
                            // code is not rejected.
                            tmp = false;
                            // trim() khong biet sao phai them
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                tmp = true;
                        }

                        SqlCommand cms = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        cms.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cms.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_tg_cc.Text.Trim();

                        // A positive count blocks the save only when tmp is true.
                        int cnt = (int)StartupBase.SysObj.ExcuteScalar(cms);

                        //Truong hop mã đã có
                        if (cnt > 0 && tmp == true)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(1165, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_tg_cc.SelectAll();
                            txtma_tg_cc.Focus();
                            rc = false;
                        }

                        if (rc && tmp == true)
                        {
                            // Empty outside Edit; in Edit the old key is passed to
                            // CheckStringContain alongside the new code.
                            string maOld = "";
                            if (StartUp.currActionTask == ActionTask.Edit)
                                maOld = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();

                            //Truong hop ma phat sinh bi long nhau
                            if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_tg_cc.Text.Trim(), maOld))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(1170, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_tg_cc.SelectAll();
                                txtma_tg_cc.Focus();
                                rc = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        // A failed lookup blocks the save rather than letting an unchecked code
                        // through.
                        rc = false;
                    }
                }
            }
            // The name is only checked once every code check has passed.
            if (rc && txtten_tg_cc.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1175, StartupBase.SysObj, "Chưa nhập tên tăng/giảm công cụ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_tg_cc.Focus();
                rc = false;
            }

            return rc;

        }
        #endregion

        #region cac hanh vi lien quan den GUI

        /// <summary>
        /// Trims leading and trailing spaces from the loaded code before selecting it.
        /// </summary>
        private void txtma_tg_cc_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_tg_cc.Text = txtma_tg_cc.Text.Trim();
            txtma_tg_cc.SelectAll();
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        #endregion

        /// <summary>
        /// In View, OK only closes. Otherwise an invalid form stays open; on success save runs,
        /// then currActionTask is set to None before Close so FormList_Closed skips the rollback.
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
                if (CheckValid())
                {
                    save();
                    StartUp.currActionTask = ActionTask.None;
                    IsCancel = false;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Runs however the window closes; RollbackMadm is called only while currActionTask is not
        /// None, which holds after Cancel, Escape and View's OK. After Cancel this means
        /// RollbackMadm runs twice, once in ConfirmGV_OnCancel and once here. Resetting to None
        /// leaves StartUp ready for the next task.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            //Rollback cac id tam thoi
            if (StartUp.currActionTask != ActionTask.None)
                SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);

            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Cancel leaves IsCancel as the constructor set it and clears LastEditTable so the caller
        /// gets no result.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            //Rollback cac id tam thoi
            SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);

            StartUp.LastEditTable = null;
            this.Close();
        }

        /// <summary>
        /// Only Escape pressed with no modifier keys closes the form; the rollback then happens in
        /// FormList_Closed.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!(Keyboard.Modifiers == ModifierKeys.None) || e.Key != Key.Escape) return;
            StartUp.LastEditTable = null;
            this.Close();
        }

        /// <summary>
        /// Putting back 1 when the user leaves the box blank keeps the field from staying empty.
        /// </summary>
        private void txtloai_tg_cc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtloai_tg_cc.Text.Trim().ToString()))
                txtloai_tg_cc.Text = "1";
        }

        private void txtloai_tg_cc_GotFocus(object sender, RoutedEventArgs e)
        {
                txtloai_tg_cc.SelectAll();
        }
    }
}

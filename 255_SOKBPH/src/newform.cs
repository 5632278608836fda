/*
 * Runs the add, edit, view and copy dialog for one record of the table named by
 * StartUp.sqlTableName, whose key is ma_qs. On load it caps the input lengths, then fills
 * newDataTable with a single row according to StartUp.currActionTask and binds that table to
 * gridMain. Pressing OK runs CheckValid and then SaveNewForm. In Edit, the save updates the record
 * by key against the OldRow snapshot; in every other task it inserts a new record, and afterwards
 * stored procedures refresh the book and user-permission data. StartUp.LastEditRow holds the saved
 * row after a save and is cleared on cancel, Escape or view, and closing the form sets
 * StartUp.currActionTask back to None.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmDefine;
using LorlaNor;
using LordeVik;
using SmErrorLib;
using DanhSachUsers = SOLVILOR.DanhSachUsers;
 
namespace SOKBPH
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Edit-mode flag object taken from the form's XAML resources, switched by EnableEditMode.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Holds the single row bound to gridMain; every read and write in this class goes through
        /// Rows[0].
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// In Edit, a copy of the table as it was fetched. It supplies the original values for
        /// update-by-key and for spotting a key change, and it stays null in the other tasks.
        /// </summary>
        DataTable OldRow = null;

        /// <summary>
        /// The action task must already be set in StartUp before construction, because the View
        /// check below reads it here.
        /// </summary>
        public newForm()
        {
            InitializeComponent();

            DisplayLanguage = StartupBase.M_LAN;

            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // In View only an Ok button is offered. The change is queued at Background priority so
            // it runs after work of higher priority, such as the control's own setup.
            if (StartUp.currActionTask == ActionTask.View)
                this.Dispatcher.BeginInvoke(new Action(() => ConfirmGV.ButtonType = ConfirmButtonType.Ok), System.Windows.Threading.DispatcherPriority.Background);

        }

        /// <summary>
        /// Caps the input lengths at the SQL column widths. The Add and Copy branches compare a
        /// generated code against txtma_qs.MaxLength, so this must run before them.
        /// </summary>
        private void LoadForm()
        {

            // Field metadata of the target table, from which each text box's maximum length is
            // read by column name.
            DataTable TableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);

            txtma_qs.MaxLength = ListFunc.GetLengthColumn(TableFields, "ma_qs");
            txtten_qs.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_qs");
            txtten_qs2.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_qs2");
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {


            LoadForm();
            //set autoselect for first control

            TextBox txtPrimarykey = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            // The key box is found by name as "txt" plus the key column. With key ma_qs this
            // resolves to txtma_qs.
            if (txtPrimarykey != null)
            {
                txtPrimarykey.SelectAll();
                txtPrimarykey.Focus();
            }
            else
            {
                Debug.Write("Findchild not found");
            }

            switch (StartUp.currActionTask)
            {

                // Add builds a fresh row with fixed defaults on the schema of the fetched view.
                case ActionTask.Add:
                    try
                    {
                        //get data with default values
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // NewRow only takes the table's schema; the row joins the table at the
                        // Rows.Add call further down.
                        DataRow newRow = newDataTable.NewRow();
                        newRow["status"] = 1;
                        newRow["is_hddt"] = 1;
                        newRow["append_zero"] = 0;
                        newRow["chkso_ct"] = 0;
                        newRow["so_seri"] = string.Empty;
                        newRow["transform"] = "{0}";

                        // A key is only generated when the option M_AUTO_LIST_NUM is "1";
                        // otherwise the key starts blank for the user to type.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            // IncreaseCode is tried only when a current key exists and DmdmInfo
                            // marks this table with increase_type 2. Its result is kept only if it
                            // is non-empty and fits the key box. For example, a 9-character code
                            // is dropped when MaxLength is 8.
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                String newRefNum = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(newRefNum) && newRefNum.Length <= txtma_qs.MaxLength)
                                    newRow[StartUp.SqlTableKey] = newRefNum;
                            }
                            // Falls back to GetNewMadm whenever the key is still blank, including
                            // when the IncreaseCode result was dropped.
                            if (string.IsNullOrEmpty(newRow[StartUp.SqlTableKey].ToString().Trim()))
                                newRow[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                        // If any earlier step throws, the catch logs the error and the table is
                        // bound as it stands.
                        newDataTable.Rows.Add(newRow);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.CatchMessage(exc);
                    }

                    break;

                // Edit first calls CheckDeleteListId for the current key with 'cthhd' to decide
                // which field is editable and gets focus.
                case ActionTask.Edit:

                    try
                    {
                        //check if this is in use
                        SqlCommand check = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey + ", 'cthhd'");
                        check.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        check.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int result = (int)StartupBase.SysObj.ExcuteScalar(check);
                        TextBox txtPrimaryobject = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);

                        // When the procedure returns more than 0, the key box stays editable and
                        // gets focus. Otherwise the key box is made read-only and focus moves to
                        // the object-name box.
                        if (result > 0)
                        {

                            // Deferred so the focus and trimming happen after loading finishes
                            // rather than being overridden by the first-control focus above.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                txtma_qs_GotFocus(txtma_qs, null);
                                txtma_qs.Focus();
                            }), System.Windows.Threading.DispatcherPriority.Background);

                        }
                        else
                        {
                            if (txtPrimarykey != null)
                                txtPrimarykey.IsReadOnly = true;

                            if (txtPrimaryobject != null)
                            {
                                txtPrimaryobject.SelectAll();
                                txtPrimaryobject.Focus();
                            }
                        }

                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // The snapshot is taken before any binding edits, so OldRow keeps the
                            // stored values.
                            OldRow = newDataTable.Copy();

                        }
                        // SaveNewForm writes txtMa_dvcs back into ma_dvcs, so the box must start
                        // with the stored value.
                        txtMa_dvcs.Text = newDataTable.DefaultView[0]["ma_dvcs"].ToString();
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.CatchMessage(exc);
                    }

                    break;

                // View only shows the fetched row: LastEditRow is cleared and the user picker is
                // disabled.
                case ActionTask.View:

                    try
                    {
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        txtMa_dvcs.Text = newDataTable.DefaultView[0]["ma_dvcs"].ToString();
                        btnusers.IsEnabled = false;
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.CatchMessage(exc);
                    }

                    break;

                // Copy starts from the fetched row instead of a blank one.
                case ActionTask.Copy:
                    try
                    {

                        //get data with default values
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // A copy keeps the fetched values but resets so_ct and the serial. The key
                        // is regenerated by the same rules as Add. Because the task is not
                        // Edit, the copy is saved as an insert.
                        newDataTable.Rows[0]["so_ct"] = 0;
                        newDataTable.Rows[0]["so_seri"] = string.Empty;

                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                String newRefNum = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(newRefNum) && newRefNum.Length <= txtma_qs.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = newRefNum;
                            }
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                    }
                    catch (Exception exc)
                    {
                        ErrorLog.CatchMessage(exc);
                    }

                    break;
            }

            // load control && refresh data
            gridMain.DataContext = newDataTable;
        }

        /// <summary>
        /// Writes the bound row to the database and then refreshes the related book and user data.
        /// Call it only after CheckValid has passed.
        /// </summary>
        private void SaveNewForm()
        {
            // Cleared first and set again only at the end, so LastEditRow stays null if a write
            // throws.
            StartUp.LastEditRow = null;

            if (StartUp.currActionTask == ActionTask.View) return;

            // The unit code is taken from its box rather than from the binding. AcceptChanges then
            // marks the row unchanged, and the ListFunc calls below take the row values directly.
            newDataTable.Rows[0]["ma_dvcs"] = txtMa_dvcs.Text.Trim();
            newDataTable.AcceptChanges();

            // int.Parse throws if the logged-in user's id is not numeric.
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

            // A blank transform is restored to "{0}", the same default that Add sets.
            if (newDataTable.Rows[0]["transform"].ToString().Trim() == "") newDataTable.Rows[0]["transform"] = "{0}";

            // The search text is only computed when the view has a search column.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            //////////////////////////////////////////////////////////////////////override save data

            if (StartUp.currActionTask == ActionTask.Edit)
            {
                // Edit stamps only the last-modified fields; the creation fields date0, time0,
                // user_id0 and user_name0 are written only on insert.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                if (OldRow != null)
                {
                    // OldRow supplies the original key that locates the record, so a changed ma_qs
                    // is still written to the correct row.
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                    StartUp.UpdateDmuserqs(newDataTable.Rows[0]["ma_qs"].ToString(), OldRow.Rows[0]["ma_qs"].ToString());


                }
                // Both codes are trimmed before comparing, so a difference in padding alone does
                // not count as a rename.
                string ma_qs_      = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                string ma_qs_old_  = OldRow.Rows[0]["ma_qs"].ToString().Trim();

                if (ma_qs_ != ma_qs_old_)
                    CreateUpdatePermissionQS(ma_qs_, ma_qs_old_);
            }
            else
            {
                // Add and Copy stamp both the creation and the last-modified fields with the same
                // user and moment.
                newDataTable.Rows[0]["date"]     = DateTime.Now;
                newDataTable.Rows[0]["time"]     = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"]  = user_id;
                newDataTable.Rows[0]["user_name"]= StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                newDataTable.Rows[0]["date0"]    = DateTime.Now;
                newDataTable.Rows[0]["time0"]    = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"]= StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);

                // Posts the number range for the new book. @so_ct1 is the smaller of so_ct1 and
                // so_ct. For example, so_ct1 = 5 and so_ct = 3 give 3 and 3, while 1 and 50 give 1
                // and 50. Convert.ToInt32 throws on a null field.
                SqlCommand exSQL = new SqlCommand("exec [SMQSPOSTCTHHD] @ma_qs, @so_ct1, @so_ct2");
                exSQL.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                exSQL.Parameters.Add("@so_ct1", SqlDbType.Int).Value = Math.Min(Convert.ToInt32(newDataTable.Rows[0]["so_ct1"]), Convert.ToInt32(newDataTable.Rows[0]["so_ct"]));
                exSQL.Parameters.Add("@so_ct2", SqlDbType.Int).Value = newDataTable.Rows[0]["so_ct"];
                StartupBase.SysObj.ExcuteNonQuery(exSQL);

                // An empty old code tells the procedure that this is a new book rather than a
                // rename.
                CreateUpdatePermissionQS(newDataTable.Rows[0]["ma_qs"].ToString(), "");

            }


            // Runs for every task except View. It sends the user ids that btnusers_Click stored in
            // user_id_qs, or whatever the fetched row already held.
            SqlCommand exSQL1 = new SqlCommand("exec [SMQSPOSTDMUSERQS] @user_ids, @ma_qs");
            exSQL1.Parameters.Add("@user_ids", SqlDbType.VarChar).Value = newDataTable.Rows[0]["user_id_qs"].ToString().Trim();
            exSQL1.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
            StartupBase.SysObj.ExcuteNonQuery(exSQL1);

            // Hands the saved row to the caller through StartUp.LastEditRow.
            StartUp.LastEditRow = newDataTable.Select()[0];
        }
        /// <summary>
        /// Calls Update_Insert_dmuserqs with the new and old book codes. SaveNewForm passes an
        /// empty old code for an insert.
        /// </summary>
        private void CreateUpdatePermissionQS(string  ma_qs_,string ma_qs_old_)
        {

            SqlCommand exsql = new SqlCommand();

            exsql.CommandText = "Exec [Update_Insert_dmuserqs] @ma_qs, @ma_qs_old";
            exsql.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs_;
            exsql.Parameters.Add("@ma_qs_old", SqlDbType.VarChar).Value = ma_qs_old_;

            StartupBase.SysObj.ExcuteNonQuery(exsql);

        }
        /// <summary>
        /// Runs the checks in a fixed order, and the flat flag stops each later check once one has
        /// failed. Every failure selects the first tab, shows a numbered message, focuses the
        /// offending field and makes the method return false.
        /// </summary>
        private bool CheckValid()
        {
            bool flat = true;

            // check empty
            if (txtma_qs.Text.Trim() == string.Empty && flat)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(701, StartupBase.SysObj, "Chưa vào mã quyển c.từ!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtma_qs.Focus();
                flat = false;
            }

            if (txtma_qs.Text.Trim() != string.Empty && flat)
            {
                //kiểm tra xem có ký tự phép thì bá khí ra
                string m_return = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_qs.Text.Trim());
                // CheckInValidCode returns the disallowed characters found in the code, or "" when
                // there are none.
                if (m_return != "" && flat)
                {
                    TabInfor.SelectedIndex = 0;

                    ExMessageBox.Show(705, StartupBase.SysObj, "Mã không được chứa các ký tự [" + m_return + "] !",
                        "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    txtma_qs.SelectAll();
                    txtma_qs.Focus();
                    flat = false;
                }

                //check for duplicate keys
                if (flat)
                {
                    try
                    {
                        // In Add and Copy the duplicate checks always run. In Edit they run only
                        // when the key changed, so an unchanged key is not reported as clashing
                        // with its own record.
                        bool check = true;
                        if (StartUp.currActionTask == ActionTask.Edit && flat)
                        {
                            check = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                check = true;
                        }


                        // CheckExistListId returns a count, and any value above 0 means the code
                        // already exists in the table.
                        SqlCommand check1 = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        check1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        check1.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_qs.Text.Trim();
                        int result2 = (int)StartupBase.SysObj.ExcuteScalar(check1);


                        if (result2 > 0 && check)
                        {
                            TabInfor.SelectedIndex = 0;

                            ExMessageBox.Show(710, StartupBase.SysObj, "Mã quyển c.từ đã có hoặc lồng nhau!",
                        "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            txtma_qs.SelectAll();
                            txtma_qs.Focus();
                            flat = false;

                        }

                        if (flat && check)
                        {
                            // In Edit the old key is passed as the exception, so
                            // CheckStringContain does not compare the record against itself.
                            string ExceptCode = "";
                            if (StartUp.currActionTask == ActionTask.Edit)
                            {
                                ExceptCode = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            }

                            if (LorlaNor.SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_qs.Text.Trim(), ExceptCode))
                            {
                                TabInfor.SelectedIndex = 0;

                                ExMessageBox.Show(715, StartupBase.SysObj, "Mã quyển c.từ đã có hoặc lồng nhau!",
                        "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                txtma_qs.SelectAll();
                                txtma_qs.Focus();
                                flat = false;

                            }

                        }
                    }
                    catch (Exception x)
                    {
                        // Any error during the duplicate checks is logged and fails validation, so
                        // nothing is saved.
                        ErrorLog.CatchMessage(x);
                        flat = false;
                    }



                }
            }

            if (txtten_qs.Text.Trim() == string.Empty && flat)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(720, StartupBase.SysObj, "Chưa vào tên quyển c.từ!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtten_qs.Focus();
                flat = false;
            }
            if (txtkh_mau_hd.Text.Trim() == string.Empty && flat)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(725, StartupBase.SysObj, "Chưa vào mẫu số!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtkh_mau_hd.Focus();
                flat = false;
            }
            if (txtso_seri.Text.Trim() == string.Empty && flat)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(730, StartupBase.SysObj, "Chưa vào ký hiệu!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtso_seri.Focus();
                flat = false;
            }

            // This box is focused through IsFocus rather than Focus(), unlike the plain text boxes
            // above.
            if (txtMa_dvcs.Text.Trim() == string.Empty && flat)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(735, StartupBase.SysObj, "Chưa vào mã ĐVCS!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtMa_dvcs.IsFocus = true;
                flat = false;
            }

            // Even when not empty, the unit code must also pass the control's own CheckLostFocus
            // test.
            if (flat && !txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(740, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!",
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                flat = false;
                txtMa_dvcs.IsFocus = true;
            }

            return flat;
        }

        /// <summary>
        /// Sets the edit-mode flag on the FormInEditMode resource object.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// View closes without validating or saving. Otherwise the dialog stays open until
        /// CheckValid passes, and then it saves, resets the task and closes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                StartUp.IsCancel = false;
                Close();
                return;
            }
            if (CheckValid())
            {
                StartUp.IsCancel = false;
                SaveNewForm();
                StartUp.currActionTask = ActionTask.None;
                Close();
            }
        }

        /// <summary>
        /// A blank status box is reset to 1, the same default that Add sets.
        /// </summary>
        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtstatus.Text.Trim() == "")
                txtstatus.Value = 1;
        }

        /// <summary>
        /// Surrounding spaces are trimmed before selecting the text. The Edit branch of
        /// newForm_Loaded also calls this directly, with a null event.
        /// </summary>
        private void txtma_qs_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_qs.Text = txtma_qs.Text.Trim();
            txtma_qs.SelectAll();
        }

        /// <summary>
        /// Resetting here covers every way the form can close, including cancel and Escape.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        private void txtstatus_GotFocus(object sender, RoutedEventArgs e)
        {
            txtstatus.SelectAll();
        }

        /// <summary>
        /// Cancel clears LastEditRow so the caller sees that nothing was saved.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditRow = null;
            Close();
        }

        /// <summary>
        /// Escape with no modifier key acts like Cancel.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditRow = null;
                Close();
            }
        }

        /// <summary>
        /// Replaces the old ma_qs with the new one in every row of the table named by
        /// StartUp.sqlTableName. Only SqlException is caught and logged; other exceptions
        /// propagate.
        /// </summary>
        private void UpdateDmUserQs(string ma_qs_new, string ma_qs_old)
        {
            try
            {
                SqlCommand remove = new SqlCommand("UPDATE " + StartUp.sqlTableName + " SET ma_qs = @ma_qs_new WHERE ma_qs = @ma_qs_old");
                remove.Parameters.Add("@ma_qs_new", SqlDbType.VarChar).Value = ma_qs_new;
                remove.Parameters.Add("@ma_qs_old", SqlDbType.VarChar).Value = ma_qs_old;
                StartupBase.SysObj.ExcuteNonQuery(remove);
            }

            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }


        }

        /// <summary>
        /// Opens the user list dialog prefilled with the current names. Only a true dialog result
        /// writes back, setting the box, user_qs and the user_id_qs value that SaveNewForm later
        /// posts.
        /// </summary>
        private void btnusers_Click(object sender, RoutedEventArgs e)
        {
            DanhSachUsers frm = null;
            frm = new DanhSachUsers();
            frm.strusername = txtusers.Text;
            if (frm.ShowDialog()==true)
            {
                txtusers.Text = frm.strusername;
                newDataTable.Rows[0].SetField("user_qs", frm.strusername);
                newDataTable.Rows[0].SetField("user_id_qs", frm.struserid);
            }
        }
    }
}

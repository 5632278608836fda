/*
 * Edits one row of the list table named by StartUp.sqlTableName, whose key column is
 * StartUp.SqlTableKey (entered in txtma_qs), in the Add, Edit, View or Copy mode held in
 * StartUp.currActionTask. On Loaded, the row is read into newDataTable and bound to gridMain; Add
 * and Copy seed defaults, and Edit keeps a snapshot in OldRow. The value of txtQuyenHDDT ("0" to
 * "3") decides which invoice fields are editable and how GenTransform builds the number pattern.
 * On OK, CheckValid runs its checks in order and stops at the first failure, and SaveNewForm then
 * writes through ListFunc and several stored procedures. The form and its callers share state
 * through static StartUp fields such as currActionTask, LastEditRow and IsCancel.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using SmReport;
using JalroTra;
using System.Text.RegularExpressions;

using SmDefine;
using LorlaNor;
using SmErrorLib;
using LordeVik;

using SysFunc = LorlaNor.SysFunc;
using Sql = JalroTra.Sql;
using ExMessageBox = JalroTra.ExMessageBox;

namespace SOLVILOR
{
    public partial class newForm 
    {
        #region Declaration
        /// <summary>
        /// InitializeComponent must run first, because FindResource and the named controls used in
        /// later steps only exist once the XAML has been loaded.
        /// </summary>
        public newForm()
        {
            this.InitializeComponent();
            // The "IsInEditMode" resource object is kept here because txtQuyenHDDT_LostFocus and
            // txtQuyenHDDT_TextChanged return at once while its IsEditMode is false.
            // EnableEditMode flips it.
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // IsCancel starts as true in every mode except View. Only the OK path sets it back to
            // false, so closing by Cancel, Escape or the window frame leaves it true.
            this.IsCancel = !(StartUp.currActionTask == ActionTask.View);

            // In View mode ConfirmGV.ButtonType is set through the dispatcher at Background
            // priority. The assignment therefore runs after the pending higher-priority work, such
            // as loading and layout, has been processed.
            if (StartUp.currActionTask == ActionTask.View)
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                {
                    ConfirmGV.ButtonType = 1;
                }));
        }

        #endregion


        #region Event


        #endregion

        #region Method

        #endregion


        #region DataTable
        /// <summary>
        /// Holds the single row being edited and is bound to gridMain at the end of newForm_Loaded.
        /// Every handler and SaveNewForm read and write Rows[0], so the table must hold a row
        /// before any of them runs.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        #endregion


        #region New

        /// <summary>
        /// Sizes the inputs from the column definitions of StartUp.sqlTableName. newForm_Loaded
        /// calls it first, because the Add and Copy branches compare a generated key against
        /// txtma_qs.MaxLength.
        /// </summary>
        private void LoadForm()
        {
            DataTable tblFieldList = ListFunc.GetSqlTableFieldList(StartUp.SysObj, StartUp.sqlTableName);
            txtma_qs.MaxLength = ListFunc.GetLengthColumn(tblFieldList, "ma_qs");
            txtten_qs.MaxLength = ListFunc.GetLengthColumn(tblFieldList, "ten_qs");
            txtten_qs2.MaxLength = ListFunc.GetLengthColumn(tblFieldList, "ten_qs2");

            // The numeric masks take the form "{double:N.0}", where N is the column length. For
            // example, a column length of 10 gives "{double:10.0}". txtQuyenHDDT_LostFocus later
            // replaces the masks of txtso_ct1 and txtso_ct2 with fixed widths of 16, 8 or 7.
            txtso_ct1.Mask = "{double:" + ListFunc.GetLengthColumn(tblFieldList, "so_ct1") + ".0}";
            txtso_ct2.Mask = "{double:" + ListFunc.GetLengthColumn(tblFieldList, "so_ct2") + ".0}";
            txtso_ct.Mask = "{double:" + ListFunc.GetLengthColumn(tblFieldList, "so_ct") + ".0}";
            // txtso_ctEx has no column of its own, so it takes the length of so_ct2. It holds the
            // sample number used for the pattern preview.
            txtso_ctEx.Mask = "{double:" + ListFunc.GetLengthColumn(tblFieldList, "so_ct2") + ".0}";

            // The window title comes from StartUp.titleWindow after it passes through
            // SysFunc.Cat_Dau.
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        /// <summary>
        /// Runs once the window is loaded. It sizes the inputs, focuses the key box, prepares the
        /// row for the current mode, binds it, and then queues a Background pass that applies the
        /// field-dependent UI state once the bindings have filled the controls.
        /// </summary>
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key text box is looked up by the name "txt" plus the key column name. The Edit
            // branch uses the same reference later to make the key read-only.
            TextBox oTextBox = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (oTextBox != null)
            {
                oTextBox.SelectAll();
                oTextBox.Focus();
            }
            // M_TT_AD_HDDT is read from the system option only once and then cached on StartUp.
            // Many later checks call Equals on it, so it must be set from here on.
            if (StartUp.M_TT_AD_HDDT == null)
            {
                StartUp.M_TT_AD_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString();
            }
            // When the option is "2", the invoice-type lookup only offers rows that match the
            // filter "tt68=1".
            if (StartUp.M_TT_AD_HDDT.Equals("2"))
            {
                this.txtloai_hd_thue.Filter = "tt68=1";
            }
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    {
                        try
                        {
                            // In Add mode, GetRow supplies a table with the view's columns. A new
                            // row is then created and filled with defaults before it is added.
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            DataRow newRow = newDataTable.NewRow();
                            // The defaults are: status 1, from_dmqs 1, append_zero 1, is_hddt 0,
                            // chkso_ct 1, an empty so_seri, and transform "{0}", which formats the
                            // bare number.
                            newRow["status"] = 1;
                            newRow["from_dmqs"] = 1;
                            newRow["append_zero"] = 1;
                            newRow["is_hddt"] = 0;
                            newRow["chkso_ct"] = 1;
                            newRow["so_seri"] = string.Empty;
                            newRow["transform"] = "{0}";
                            // Automatic key numbering only happens when the M_AUTO_LIST_NUM option
                            // is "1". Otherwise the key stays empty for the user to type.
                            if (JalroTra.StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                            {
                                // A key based on the current one is generated only when a current
                                // key exists and DmdmInfo marks this table with increase_type = 2.
                                // The generated value is kept only if it is non-empty and fits
                                // within txtma_qs.MaxLength.
                                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey)
                                    && StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    string str = SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                    if (!string.IsNullOrEmpty(str) && str.Length <= txtma_qs.MaxLength)
                                        newRow[StartUp.SqlTableKey] = str;
                                }

                                // If the key is still blank, GetNewMadm supplies one. The column
                                // holds DBNull at this point, and DBNull.ToString() returns an
                                // empty string, so the blank test also catches it.
                                if (string.IsNullOrEmpty(newRow[StartUp.SqlTableKey].ToString().Trim()))
                                    newRow[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                            }

                            // The row is added only after all defaults are set, so the bound table
                            // ends up with exactly one row.
                            newDataTable.Rows.Add(newRow);
                        }

                        catch (Exception exx)
                        {
                            // Errors are logged and the form stays open. The table may then have
                            // no row, and later handlers that read Rows[0] depend on one.
                            ErrorLog.CatchMessage(exx);
                        }
                        break;
                    }
                case ActionTask.Edit:
                    {
                        try
                        {
                            // CheckDeleteListId is called with the table name, the current key and
                            // 'cthhd' as parameters, and it returns a count. The key parameter is
                            // named after the key column, so the name and the value both follow
                            // StartUp.SqlTableKey.
                            SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey + ", 'cthhd'");

                            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                            cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                            // The scalar is cast straight to int. A null or non-int result throws,
                            // and the catch below only logs it.
                            int countCheckRef = (int)Sql.ExcuteScalar(cmd);

                            TextBox oTextBoxObject = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);

                            // A count of zero or less makes the key box read-only and moves focus
                            // to the object-name box. A positive count leaves the key editable and
                            // queues a focus on it.
                            if (countCheckRef <= 0)
                            {
                                if (oTextBox != null)
                                {
                                    oTextBox.IsReadOnly = true;
                                }

                                if (oTextBoxObject != null)
                                {
                                    oTextBoxObject.SelectAll();
                                    oTextBoxObject.Focus();
                                }
                            }
                            else
                            {
                                // The focus step is queued at Background priority so it runs after
                                // the bindings set later in this method have filled txtma_qs. The
                                // quyen setup runs first, and then the key is trimmed and
                                // selected.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                                 {
                                     txtQuyenHDDT_LostFocus(null, null);
                                     txtma_qs_GotFocus(txtma_qs, null);
                                     txtma_qs.Focus();
                                 }));
                            }
                            // The quyen-based setup is queued again whatever the count was, so the
                            // read-only flags match the loaded row.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
                             {
                                 txtQuyenHDDT_LostFocus(null, null);
                             }));

                            // The table is reloaded from the view. The earlier queued work runs
                            // only after this method returns, so it sees this reloaded row.
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            if (StartUp.M_TT_AD_HDDT.Equals("2"))
                            {
                                // With option "2", so_seri is trimmed so that its text matches the
                                // symbol checks, which compare lengths and character positions.
                                newDataTable.Rows[0]["so_seri"] = newDataTable.Rows[0]["so_seri"].ToString().Trim();
                            }
                            // OldRow is a detached copy of the loaded row. SaveNewForm uses it as
                            // the old key for the update and to detect so_ct and key changes.
                            // CheckValid uses it to decide whether the key changed, and the
                            // invoice-type handler uses it to compare types.
                            if (newDataTable.Rows.Count > 0)
                                OldRow = newDataTable.Copy();

                            if (newDataTable.Rows.Count > 0)
                            {
                                DataRow newRow = newDataTable.Rows[0];
                                // When append_zero is already "1", the zero-padding box is locked.
                                if (newRow["append_zero"].ToString().Trim().Equals("1"))
                                {
                                    txtAppendZero.IsReadOnly = true;
                                }
                                // A blank is_hddt is stored as 0, so later comparisons with "1"
                                // see a definite value.
                                if (newRow["is_hddt"].ToString().Trim() == "")
                                {
                                    newRow["is_hddt"] = 0;
                                }
                            }
                        }
                        catch (Exception exx)
                        {
                            ErrorLog.CatchMessage(exx);
                        }
                        break;
                    }
                case ActionTask.View:
                    {
                        try
                        {
                            // View clears LastEditRow, because nothing will be saved. The
                            // code-list and user-list buttons are disabled, so those dialogs
                            // cannot change the row.
                            StartUp.LastEditRow = null;
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                            btnma_cts.IsEnabled = false;
                            btnusers.IsEnabled = false;
                        }

                        catch (Exception exx)
                        {
                            ErrorLog.CatchMessage(exx);
                        }
                        break;
                    }
                case ActionTask.Copy:
                    {
                        try
                        {
                            // Copy keeps the loaded row as the new record but resets so_ct to 0
                            // and from_dmqs to 1. Because currActionTask is not Edit, SaveNewForm
                            // inserts it as a new row, and OldRow stays null.
                            newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                            DataRow newRow = newDataTable.Rows[0];
                            newRow["so_ct"] = 0;
                            newRow["from_dmqs"] = 1;
                            // This uses the same automatic key rule as Add, but writes into the
                            // existing Rows[0] rather than a new row.
                            if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                            {
                                if (!string.IsNullOrEmpty(StartUp.currSqlTableKey)
                                    && StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    string str = SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                    if (!string.IsNullOrEmpty(str) && str.Length <= txtma_qs.MaxLength)
                                        newDataTable.Rows[0][StartUp.SqlTableKey] = str;
                                }

                                if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                            }
                            if (newRow["is_hddt"].ToString().Trim() == "")
                            {
                                newRow["is_hddt"] = 0;
                            }
                            // When copying a row whose is_hddt is "1", so_seri is cleared,
                            // chkso_ct is forced to "2", and the prefix and suffix boxes are
                            // emptied and locked.
                            if (newRow["is_hddt"].ToString().Trim().Equals("1"))
                            {
                                newRow["so_seri"] = string.Empty;
                                txtChkSoCt.Text = "2";
                                txtChkSoCt.IsReadOnly = true;
                                txtExpr1.Text = "";
                                txtExpr1.IsReadOnly = true;
                                txtExpr2.Text = "";
                                txtExpr2.IsReadOnly = true;
                            }

                        }

                        catch (Exception exx)
                        {
                            ErrorLog.CatchMessage(exx);
                        }
                        break;
                    }

            }
            // This runs at Background priority, after the DataContext assignment below has filled
            // the controls. It builds the pattern preview, applies the access flags, initialises
            // the lookup, fills the invoice-type name and template, and runs the quyen setup. The
            // flags are applied a final time, so the last state comes from
            // txtQuyenHDDT_TextChanged.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
            {
                txtso_ctEx_LostFocus(null, null);
                txtma_cts_TextChanged(null, null);
                txtloai_hd_thue.SearchInit();
                txtloai_hd_thue_PreviewLostFocus(null, null);
                txtQuyenHDDT_LostFocus(null, null);
                txtma_cts_TextChanged(null, null);
            }));
            // A blank cach_tang_so is defaulted to "1" before binding, but only when the view has
            // that column.
            if (newDataTable.Columns.Contains("cach_tang_so"))
            {
                string temp = newDataTable.Rows[0]["cach_tang_so"].ToString().Trim();
                if (temp == "")
                {
                    newDataTable.Rows[0]["cach_tang_so"] = "1";
                }
            }

            // Assign data context;
            gridMain.DataContext = newDataTable;
        }

        /// <summary>
        /// Writes the edited row. Edit updates the row by its old key, while Add and Copy insert a
        /// new row. Both paths then call the stored procedures that maintain related records, and
        /// LastEditRow is set to the saved row at the end.
        /// </summary>
        private void SaveNewForm()
        {
            StartUp.LastEditRow = null;
            // View makes no writes, and LastEditRow stays null.
            if (StartUp.currActionTask == ActionTask.View)
                return;
            // Commits pending edits in the bound table before the row is handed to the ListFunc
            // update or insert.
            newDataTable.AcceptChanges();
            // The user id comes from the first row of UserInfo. int.Parse throws if that value is
            // not numeric.
            int user_id = int.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());

            // Empty number boxes are stored as 0. The SMQSPOSTCTHHD calls below convert so_ct1 and
            // so_ct, so they need numeric values.
            if (txtso_ct.Text.Trim() == "")
            {
                newDataTable.Rows[0]["so_ct"] = 0;
            }
            if (txtso_ct1.Text.Trim() == "")
            {
                newDataTable.Rows[0]["so_ct1"] = 0;
            }
            if (txtso_ct2.Text.Trim() == "")
            {
                newDataTable.Rows[0]["so_ct2"] = 0;
            }
            // A blank pattern falls back to "{0}", the same default that Add uses.
            if (newDataTable.Rows[0]["transform"].ToString().Trim() == "")
            {
                newDataTable.Rows[0]["transform"] = "{0}";
            }

            // from_dmqs is forced to "1" when it is blank, or when the quyen value is "3" whatever
            // it held before.
            string quyen_hddt = txtQuyenHDDT.Text.Trim();
            if (newDataTable.Rows[0]["from_dmqs"].ToString().Trim() == ""
                || quyen_hddt == "3")
            {
                newDataTable.Rows[0]["from_dmqs"] = "1";
            }
            // When the table has a search column, SetStrSearch refills it from the row through the
            // ref parameter.
            if (newDataTable.Columns.Contains("search"))
            {
                SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref newDataTable);
            }
            // Edit stamps only the last-change audit fields. The creation fields with the 0 suffix
            // are left as they were.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                if (OldRow != null)
                {
                    // The update locates the record through OldRow's key, so a renamed key still
                    // updates the original record. UpdateDmuserqs then receives the new and old
                    // codes.
                    ListFunc.updateRowInDatabaseByKey(
                        StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);
                    StartUp.UpdateDmuserqs(newDataTable.Rows[0]["ma_qs"].ToString(), OldRow.Rows[0]["ma_qs"].ToString());


                    // SMQSPOSTCTHHD is called again only when so_ct changed or chkap_so_ct is
                    // ticked. The range starts at the smaller of so_ct1 and so_ct. For example,
                    // so_ct1 = 1 and so_ct = 50 gives 1..50, while so_ct1 = 60 and so_ct = 50
                    // gives 50..50.
                    if (OldRow.Rows[0]["so_ct"].ToString().Trim().Equals(newDataTable.Rows[0]["so_ct"].ToString().Trim()) == false
                        || chkap_so_ct.IsChecked == true)
                    {
                        SqlCommand cmd_ = new SqlCommand("exec [SMQSPOSTCTHHD] @ma_qs, @so_ct1, @so_ct2");
                        cmd_.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                        cmd_.Parameters.Add("@so_ct1", SqlDbType.Int).Value = Math.Min(Convert.ToInt32(newDataTable.Rows[0]["so_ct1"]), Convert.ToInt32(newDataTable.Rows[0]["so_ct"]));
                        cmd_.Parameters.Add("@so_ct2", SqlDbType.Int).Value = newDataTable.Rows[0]["so_ct"];
                        Sql.ExcuteNonQuery(cmd_);
                    }
                }
                // This step reads OldRow outside the null test above. A key change calls
                // Update_Insert_dmuserqs with the new and old codes.
                string ma_qs = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                string ma_qs_old = OldRow.Rows[0]["ma_qs"].ToString().Trim();
                if (ma_qs != ma_qs_old)
                {
                    CreateUpdatePermissionQS(ma_qs, ma_qs_old);
                }
                // Update_cthhd_allqs runs on every Edit save, whether or not anything changed.
                SqlCommand cmd = new SqlCommand("EXEC [dbo].[Update_cthhd_allqs] @ma_qs");
                cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                Sql.ExcuteNonQuery(cmd);
            }
            else
            {
                // Insert stamps both the last-change fields and the creation fields (the ones with
                // the 0 suffix) with the current time and user.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartUp.SysObj);
                // After the insert, SMQSPOSTCTHHD receives the same min(so_ct1, so_ct)..so_ct
                // range as in Edit, but here with Decimal parameters where Edit uses Int.
                // Update_Insert_dmuserqs then gets the code with an empty old code.
                SqlCommand cmd = new SqlCommand("exec [SMQSPOSTCTHHD] @ma_qs, @so_ct1, @so_ct2");
                cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                cmd.Parameters.Add("@so_ct1", SqlDbType.Decimal).Value = Math.Min(Convert.ToDecimal(newDataTable.Rows[0]["so_ct1"]), Convert.ToDecimal(newDataTable.Rows[0]["so_ct"]));
                cmd.Parameters.Add("@so_ct2", SqlDbType.Decimal).Value = newDataTable.Rows[0]["so_ct"];
                Sql.ExcuteNonQuery(cmd);
                CreateUpdatePermissionQS(newDataTable.Rows[0]["ma_qs"].ToString(), "");

                DataRow newRow = newDataTable.Rows[0];
                // Only quyen "1" or "2" inserts into dmmauhd. mau_tu_in is "2" by default, and
                // quyen "2" replaces it with StartUp.M_QS_MAU_TU_IN.
                string mau_tu_in = "2";
                if (quyen_hddt == "1" || quyen_hddt == "2")
                {
                    if (quyen_hddt == "2")
                    {
                        mau_tu_in = StartUp.M_QS_MAU_TU_IN;
                    }
                    // The IF NOT EXISTS guard skips the insert when a dmmauhd row with this mau_hd
                    // already exists. The existing template is left unchanged.
                    SqlCommand cmdIns = new SqlCommand("IF NOT EXISTS(SELECT 1 FROM dmmauhd WHERE mau_hd = @mau_hd)" +
                        "INSERT INTO dmmauhd(loai_hd_thue, mau_hd, stt_mau_hd, ky_hieu_mau_hd, mau_tu_in, so_lien_hd, [status], ma_file) " +
                        "VALUES(@loai_hd_thue,@mau_hd, @stt_mau_hd, @ky_hieu_mau_hd, @mau_tu_in, @so_lien_hd, @status, @ma_file)");
                    cmdIns.Parameters.Add("@loai_hd_thue", SqlDbType.Char).Value = newRow["loai_hd_thue"].ToString().Trim();
                    // mau_hd is split at '/'. With option "1", the part after the slash becomes
                    // stt_mau_hd; for example, "AB0/001" gives "001". Other option values use
                    // "001". A mau_hd without a slash makes the index [1] throw under option "1".
                    string[] arrMauKyhieu = newRow["mau_hd"].ToString().Trim().Split('/');
                    cmdIns.Parameters.Add("@mau_hd", SqlDbType.Char).Value = newRow["mau_hd"].ToString().Trim();
                    cmdIns.Parameters.Add("@stt_mau_hd", SqlDbType.Char).Value = StartUp.M_TT_AD_HDDT.Equals("1") ? arrMauKyhieu[1] : "001";
                    cmdIns.Parameters.Add("@ky_hieu_mau_hd", SqlDbType.Char).Value = newRow["so_seri"].ToString().Trim();
                    cmdIns.Parameters.Add("@mau_tu_in", SqlDbType.Char).Value = mau_tu_in;
                    cmdIns.Parameters.Add("@so_lien_hd", SqlDbType.Char).Value = "0";
                    cmdIns.Parameters.Add("@status", SqlDbType.Char).Value = "2";
                    // The same file code and stt value are passed to InsertDmbcFromDmmauhd, so
                    // both records use matching identifiers.
                    var ma_file = CreateMaFile();
                    cmdIns.Parameters.Add("@ma_file", SqlDbType.Char).Value = ma_file;
                    Sql.ExcuteNonQuery(cmdIns);
                    StartUp.InsertDmbcFromDmmauhd(ma_file, StartUp.M_TT_AD_HDDT.Equals("1") ? arrMauKyhieu[1] : "001");
                }
            }
            // Chen user_id vao dmuserqs 
            SqlCommand cmdQs = new SqlCommand("exec [SMQSPOSTDMUSERQS] @user_ids, @ma_qs");
            // Each save that gets this far calls SMQSPOSTDMUSERQS with the user-id list chosen
            // through btnusers (user_id_qs) and the current code.
            cmdQs.Parameters.Add("@user_ids", SqlDbType.VarChar).Value = newDataTable.Rows[0]["user_id_qs"].ToString().Trim();
            cmdQs.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
            Sql.ExcuteNonQuery(cmdQs);

            // The saved row is exposed through StartUp.LastEditRow. The Cancel, Escape and View
            // paths set it to null instead.
            StartUp.LastEditRow = newDataTable.Select()[0];
        }
        /// <summary>
        /// Builds the file code from three characters of the lookup's ma_file starting at index 4,
        /// then the invoice-type text, then "0", then the stt value. For example, ma_file
        /// "ABCDEFGH" with type "X" and stt "001" gives "EFGX0001". The lookup's ma_file must have
        /// at least seven characters, or Substring throws.
        /// </summary>
        private string CreateMaFile()
        {
            string ma_file = "";
            string ma_file_from_loai_hd_thue = txtloai_hd_thue.RowResult["ma_file"].ToString().Trim();
            ma_file = ma_file_from_loai_hd_thue.Substring(4, 3);
            ma_file = ma_file + txtloai_hd_thue.Text.Trim();
            ma_file = ma_file + "0";

            string[] arrMauKyhieu = newDataTable.Rows[0]["mau_hd"].ToString().Trim().Split('/');
            ma_file = ma_file + (StartUp.M_TT_AD_HDDT.Equals("1") ? arrMauKyhieu[1] : "001");

            return ma_file;
        }
        /// <summary>
        /// Calls Update_Insert_dmuserqs with the new code and the old code. The insert path passes
        /// an empty old code; the edit path passes the previous key.
        /// </summary>
        private void CreateUpdatePermissionQS(string ma_qs_, string ma_qs_old_)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Exec [Update_Insert_dmuserqs] @ma_qs, @ma_qs_old";
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs_;
            cmd.Parameters.Add("@ma_qs_old", SqlDbType.VarChar).Value = ma_qs_old_;
            Sql.ExcuteNonQuery(cmd);
        }
        /// <summary>
        /// Checks the form in a fixed order. Each check switches to the first tab, shows a numbered
        /// message, and focuses the field in question. A single returnValue flag makes later checks
        /// skip once one has failed, and the result decides whether ConfirmGridView_OnOk saves.
        /// </summary>
        private bool CheckValid()
        {
            bool returnValue = true;
            // An empty key fails at once, and the checks that follow are gated on returnValue.
            if (txtma_qs.Text.Trim() == string.Empty)
            {
                if (returnValue == true)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(700, "Chưa vào mã [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_qs.Focus();
                    returnValue = false;
                }
            }
            if (txtma_qs.Text.Trim() != string.Empty)
            {
                if (returnValue == true)
                {
                    // CheckInValidCode returns the disallowed characters found in the key, or an
                    // empty string. Any returned characters are shown in the message.
                    string invalidCode = SysFunc.CheckInValidCode(StartUp.SysObj, txtma_qs.Text.Trim());
                    if (invalidCode != "")
                    {
                        if (returnValue == true)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(705, "Mã không được chứa các ký tự [" + invalidCode + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_qs.SelectAll();
                            txtma_qs.Focus();
                            returnValue = false;
                        }
                    }

                    if (returnValue == true)
                    {
                        try
                        {
                            // kiemtra decides whether the duplicate checks apply. They always
                            // apply outside Edit. In Edit they apply only when the key differs
                            // from OldRow's, so re-saving an unchanged key does not match itself.
                            bool kiemtra = true;
                            if (StartUp.currActionTask == ActionTask.Edit)
                            {
                                if (returnValue == true)
                                {
                                    kiemtra = false;
                                    if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                    {
                                        kiemtra = true;
                                    }
                                }
                            }

                            // CheckExistListId counts the rows that already use this key. A count
                            // above 0 fails, but only when kiemtra is set.
                            SqlCommand cmd_q = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);

                            cmd_q.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                            cmd_q.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_qs.Text.Trim();
                            int countrecord = (int)Sql.ExcuteScalar(cmd_q);

                            if (countrecord > 0)
                            {
                                if (kiemtra == true)
                                {
                                    TabInfor.SelectedIndex = 0;
                                    ExMessageBox.Show(710, "Mã [" + StartUp.TableName + "] đã có hoặc lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtma_qs.SelectAll();
                                    txtma_qs.Focus();
                                    returnValue = false;
                                }
                            }

                            if (returnValue == true)
                            {
                                if (kiemtra == true)
                                {
                                    // CheckStringContain gets the old key in Edit and an empty
                                    // string otherwise. A true result is rejected with the same
                                    // "exists or nested" text, but under message number 715.
                                    string old_ma_dm = "";
                                    if (StartUp.currActionTask == ActionTask.Edit)
                                    {
                                        old_ma_dm = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                                    }
                                    if (LorlaNor.SysFunc.CheckStringContain(StartUp.SysObj,
                                    StartUp.sqlTableName,
                                    StartUp.SqlTableKey,
                                    txtma_qs.Text.Trim(),
                                    old_ma_dm))
                                    {
                                        TabInfor.SelectedIndex = 0;
                                        ExMessageBox.Show(715, "Mã [" + StartUp.TableName + "] đã có hoặc lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        txtma_qs.SelectAll();
                                        txtma_qs.Focus();
                                        returnValue = false;
                                    }
                                }
                            }
                        }
                        catch (Exception exx)
                        {
                            // Any exception during the key checks, such as a non-int scalar, logs
                            // the error and fails validation.
                            ErrorLog.CatchMessage(exx);
                            returnValue = false;
                        }
                    }
                }
            }
            // The name must not be empty. This check runs after the key checks, so at most one
            // message is shown for these fields.
            if (txtten_qs.Text.Trim() == string.Empty)
            {
                if (returnValue == true)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(720, "Chưa vào tên [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtten_qs.Focus();
                    returnValue = false;
                }
            }

            // The invoice checks below apply only when quyen is "1". Quyen "2" takes the shorter
            // check in CheckValid_mau_tu_in, and other values skip both.
            string quyen_hddt = txtQuyenHDDT.Text.Trim();
            if (quyen_hddt == "1" && returnValue == true)
            {

                // check loại hóa đơn
                if (txtloai_hd_thue.CheckLostFocus() == false)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(510, "Loại hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtloai_hd_thue.IsFocus = true;
                    returnValue = false;
                }

                // check mẫu số hóa đơn
                if (String.IsNullOrEmpty(txtmau_so_hd.Text.Trim()))
                {
                    if (returnValue == true)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(5103, "Chưa vào mẫu số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtmau_so_hd.Focus();
                        returnValue = false;
                    }
                }
                // Check ký hiệu mẫu hóa đơn
                if (returnValue == true)
                {
                    // Option "1" checks the symbol in the AA/XYZ form through CheckKHHD. CheckKHHD
                    // shows its own message, so this branch only moves focus.
                    if (StartUp.M_TT_AD_HDDT.Equals("1"))
                    {
                        string mau_tu_in = "2";
                        if (quyen_hddt == "2")
                        {

                            mau_tu_in = StartUp.M_QS_MAU_TU_IN;
                        }
                        if (CheckKHHD(txtky_hieu_mau_hd.Text.Trim(), mau_tu_in) == false)

                        {

                            txtky_hieu_mau_hd.Focus();

                            returnValue = false;
                        }
                        // check mẫu hóa đơn
                        string mau_hd = txtmau_so_hd.Text.Trim();
                        // mau_hd is checked on Add and Copy, and on Edit only when it differs from
                        // OldRow's, so unchanged templates are not checked for range conflicts
                        // again.
                        if ((StartUp.currActionTask == ActionTask.Copy
                            || StartUp.currActionTask == ActionTask.Add
                            || (StartUp.currActionTask == ActionTask.Edit && !OldRow.Rows[0]["mau_hd"].ToString().Trim().Equals(txtmau_so_hd.Text.Trim())))
                            && CheckMauHD(mau_hd) == false)
                        {
                            txtmau_so_hd.Focus();
                            returnValue = false;
                        }
                    }
                    else
                    {
                        // Other option values expect a 6-character symbol. Its first character
                        // must be C or K, characters 2 and 3 must be the two-digit year of the
                        // start date, and its 4th character must fit the template number.
                        string temp = txtky_hieu_mau_hd.Text.Trim();
                        if (temp.Length != 6)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(6801, "Ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtky_hieu_mau_hd.Focus();
                            returnValue = false;
                        }
                        if (returnValue == true)
                        {
                            string ky_tu_dau = temp.Substring(0, 1);
                            if (!ky_tu_dau.Equals("C") && !ky_tu_dau.Equals("K"))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(6802, "Ký tự đầu tiên chỉ được nhập 1 trong 2 ký tự C hoặc K!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtky_hieu_mau_hd.Focus();
                                returnValue = false;
                            }
                        }

                        if (returnValue == true)
                        {

                            if (txtngay_qs1.Value == null)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(6803, "Chưa vào ngày bắt đầu sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtngay_qs1.Focus();
                                returnValue = false;
                            }
                            else
                            {
                                DateTime dt1 = (DateTime)txtngay_qs1.Value;
                                // Characters 2 and 3 of the symbol are compared with the start
                                // date formatted as "yy". A start date whose two-digit year is yy
                                // only accepts symbols of the form C or K, then yy, then two more
                                // characters.
                                string cat = temp.Substring(1, 2);
                                if (!cat.Equals(dt1.ToString("yy")))
                                {
                                    TabInfor.SelectedIndex = 0;
                                    ExMessageBox.Show(6804, "Năm của ký hiệu hóa đơn khác với năm bắt đầu sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtky_hieu_mau_hd.Focus();
                                    returnValue = false;
                                }
                            }
                        }
                        if (returnValue == true)
                        {
                            // For this kind of quyen an end date is required, and it must fall in
                            // the same year as the start date.
                            if (txtngay_qs2.Value == null || txtngay_qs2.Text == "")
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(9000, "Quyển chứng từ là quyển hđđt. Chưa vào ngày kết thúc sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtngay_qs2.Focus();
                                returnValue = false;
                            }
                        }
                        if (returnValue == true && (txtngay_qs2.Text != "" && txtngay_qs2.IsValueValid))
                        {
                            DateTime dt1 = txtngay_qs2.dValue;
                            if (dt1.Year != txtngay_qs1.dValue.Year)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(9010, "Năm của ký hiệu hóa đơn khác với năm kết thúc sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtngay_qs2.Focus();
                                returnValue = false;
                            }
                        }
                        if (returnValue == true)
                        {
                            string mauso = txtmau_so_hd.Text.Trim();
                            // The 4th character allowed depends on the template number. Templates
                            // 1 to 4 take T, D, L or M, template 5 takes G or H, and template 6
                            // takes N or B. Any other template number skips this check.
                            string kyso = temp.Substring(3, 1);
                            switch (mauso)
                            {
                                case "1":
                                case "2":
                                case "3":
                                case "4":
                                    {
                                        string[] arr = { "T", "D", "L", "M" };
                                        if (arr.Contains(kyso) == false)
                                        {
                                            TabInfor.SelectedIndex = 0;
                                            ExMessageBox.Show(9805, "Ký tự thứ 4 chỉ được nhập 1 trong 4 ký tự T, D, L, M!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            txtky_hieu_mau_hd.Focus();
                                            returnValue = false;
                                        }
                                        break;
                                    }
                                case "5":
                                    {
                                        string[] arr = { "G", "H" };
                                        if (arr.Contains(kyso) == false)
                                        {
                                            TabInfor.SelectedIndex = 0;
                                            ExMessageBox.Show(9806, "Ký tự thứ 4 chỉ được nhập 1 trong 2 ký tự G, H!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            txtky_hieu_mau_hd.Focus();
                                            returnValue = false;
                                        }
                                        break;
                                    }
                                case "6":
                                    {
                                        string[] arr = { "N", "B" };
                                        if (arr.Contains(kyso) == false)
                                        {
                                            TabInfor.SelectedIndex = 0;
                                            ExMessageBox.Show(9807, "Ký tự thứ 4 chỉ được nhập 1 trong 2 ký tự N, B!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            txtky_hieu_mau_hd.Focus();
                                            returnValue = false;
                                        }
                                        break;
                                    }
                            }
                        }

                    }
                }

                // check mã chứng từ
                if (returnValue == true)
                {
                    // CheckMacts returns the listed voucher codes whose dmct row does not have
                    // sd_hddt_yn = 1. A non-empty result fails validation and names those codes.
                    var macts = CheckMacts();
                    if (!string.IsNullOrEmpty(macts))
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(5234, string.Format("Mã chứng từ [{0}] chưa được khai báo sử dụng hóa đơn điện tử!", macts), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        returnValue = false;
                    }
                }

            }
            else
            {
                // Quyen "2" only checks the invoice type and the symbol, through
                // CheckValid_mau_tu_in.
                if (quyen_hddt == "2" && returnValue == true)
                {
                    returnValue = CheckValid_mau_tu_in();
                }
            }
            if (returnValue == true)
            {
                // The start date is checked for validity whenever it is null or has text, so a
                // null start date also gets the validity check.
                if (txtngay_qs1.Value == null || (txtngay_qs1.Value != null && txtngay_qs1.Value.ToString() != ""))
                {
                    if (txtngay_qs1.IsValueValid == false)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(725, "Ngày mở sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        returnValue = false;
                        txtngay_qs1.Focus();
                        txtngay_qs1.SelectAll();
                    }
                }
            }

            // A filled-in end date must be valid and must not fall before the start date.
            if (returnValue == true && txtngay_qs2.Value != null && txtngay_qs2.Text != "")
            {
                if (txtngay_qs2.IsValueValid == false || txtngay_qs1.dValue > txtngay_qs2.dValue)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(6863, "Ngày kết thúc sử dụng không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    returnValue = false;
                    txtngay_qs2.Focus();
                    txtngay_qs2.SelectAll();
                }
            }
            // An empty voucher list returns at once. Focus on the list button is queued at
            // Background priority so it runs after the message box closes.
            if (returnValue && string.IsNullOrEmpty(txtma_cts.Text))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(5299, "Chưa chọn danh sách c.từ!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                {
                    btnma_cts.Focus();
                }));
                return false;
            }
            // The preview text (prefix, formatted sample number and suffix) must fit the database
            // length of so_ct. For example, a preview "AB0000001" needs a length of at least 9.
            if (returnValue && tblTransformEx.Text.ToString().Trim().Length > StartUp.SysObj.GetDatabaseFieldLength("so_ct"))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(765, "Độ dài số chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                returnValue = false;
                txtso_ctEx.Focus();
                txtso_ctEx.SelectAll();
            }
            return returnValue;
        }

        /// <summary>
        /// Used for quyen "2". It checks the invoice-type lookup and then the symbol, using the
        /// print type in StartUp.M_QS_MAU_TU_IN. The untrimmed text is passed, and CheckKHHD trims
        /// it.
        /// </summary>
        private bool CheckValid_mau_tu_in()
        {
            // check loại hóa đơn
            if (txtloai_hd_thue.CheckLostFocus() == false)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(510, "Loại hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_hd_thue.IsFocus = true;
                return false;
            }
            // Check ký hiệu mẫu hóa đơn
            string quyen_hddt = txtQuyenHDDT.Text.Trim();
            string mau_tu_in = "2";
            if (quyen_hddt == "2")
            {
                mau_tu_in = StartUp.M_QS_MAU_TU_IN;
            }
            if (CheckKHHD(txtky_hieu_mau_hd.Text, mau_tu_in) == false)
            {
                txtky_hieu_mau_hd.Focus();
                return false;
            }
            return true;
        }
        public string CheckMacts()
        {
            //* Trả về mã của chứng từ khi chưa khai báo hóa đơn điện tử
            string[] listMaCT = txtma_cts.Text.Trim().Split(';');
            SqlCommand cmd = new SqlCommand();
            List<string> paramNames = new List<string>();
            for (int i = 0; i < listMaCT.Length; i++)
            {
                string paramName = "@ma_ct" + i;
                paramNames.Add(paramName);
                cmd.Parameters.Add(paramName, SqlDbType.VarChar).Value = listMaCT[i];
            }
            cmd.CommandText = string.Format("SELECT ma_ct FROM dmct WHERE ma_ct IN ({0}) AND sd_hddt_yn != 1", string.Join(",", paramNames.ToArray()));
            DataSet data = Sql.ExcuteReader(cmd);
            return string.Join(",", data.Tables[0].Rows.Cast<DataRow>().Select(x => x["ma_ct"].ToString()).ToArray());
        }
        /// <summary>
        /// Accepts only a 6-character symbol after trimming. Print types "0" and "1" need two
        /// letters from the allowed set, '/', a digit from 1 to 9, any digit, and T or P, as in
        /// "AB/10T". Type "2" needs E as the last character. Any other type passes on length alone.
        /// Failures show their own message.
        /// </summary>
        public bool CheckKHHD(string strkh_hd, string mau_tu_in)
        {
            strkh_hd = strkh_hd.Trim();
            if (strkh_hd.Length == 6)
            {
                string sRegex = "";
                switch (mau_tu_in)
                {
                    case "0":
                    case "1":
                        sRegex = @"(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\/[1-9]{1}[0-9]{1}[t|T|p|P]{1}$)";
                        Regex re = new Regex(sRegex);
                        if (!re.IsMatch(strkh_hd))
                        {
                            ExMessageBox.Show(5401, "Ký hiệu hoá đơn có dạng AA/XYZ\nTrong đó:\nAA là 2 ký tự thuộc ABCDEGHKLMNPQRSTUVXY\nX là chữ số từ 1 đến 9\nY là chữ số từ 0 đến 9\nZ là T (tự in) hoặc P (in sẵn)", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                        break;
                    case "2":
                        sRegex = @"(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\/[1-9]{1}[0-9]{1}[e|E]{1}$)";
                        re = new Regex(sRegex);
                        if (!re.IsMatch(strkh_hd))
                        {
                            ExMessageBox.Show(5411, "Ký hiệu hoá đơn có dạng AA/XYZ\nTrong đó:\nAA là 2 ký tự thuộc ABCDEGHKLMNPQRSTUVXY\nX là chữ số từ 1 đến 9\nY là chữ số từ 0 đến 9\nZ là E", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                        break;
                }

                return true;
            }
            else
            {
                ExMessageBox.Show(5451, "Ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
        }
        /// <summary>
        /// mau_hd must contain exactly one '/', and the part after it must have 3 characters that
        /// parse to a non-zero number. For example, "AB0/001" passes, while "AB0/000" and "AB0/0A1"
        /// fail. The stored procedure then checks the range for clashes.
        /// </summary>
        public bool CheckMauHD(string mau_hd)
        {
            string[] strTemp = mau_hd.Split('/');
            if (strTemp.Length != 2)
            {
                ExMessageBox.Show(5201, "Stt mẫu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            string tm = strTemp[1];
            if (tm.Length != 3 || tm == "000")
            {
                ExMessageBox.Show(5201, "Stt mẫu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            int tm2 = 0;
            // TryParse leaves tm2 at 0 on failure, so non-numeric text is rejected by the same
            // zero test.
            int.TryParse(tm, out tm2);
            if (tm2 == 0)
            {
                ExMessageBox.Show(5201, "Stt mẫu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (CheckValidStt_mau_hd() == true)
            {
                ExMessageBox.Show(1975, string.Format("Kiểm tra lại từ số, đến số của ký hiệu hóa đơn [{0}], số chứng từ khai báo bị trùng!", txtky_hieu_mau_hd.Text), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs CheckValid_QSHDDT with the template, the symbol and the starting number. A result
        /// of 1 means the range clashes with an existing one. txtso_ct1.Value must be set, because
        /// it is parsed with int.Parse.
        /// </summary>
        private bool CheckValidStt_mau_hd()
        {
            SqlCommand cmd = new SqlCommand("dbo.[CheckValid_QSHDDT]");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = txtmau_so_hd.Text;
            cmd.Parameters.Add("@so_seri", SqlDbType.NVarChar).Value = txtky_hieu_mau_hd.Text;
            cmd.Parameters.Add("@so_ct1", SqlDbType.Int).Value = int.Parse(txtso_ct1.Value.ToString());
            int bl = (int)Sql.ExcuteScalar(cmd);
            if (bl == 1)
                return true;
            return false;
        }

        #endregion

        #region Others
        /// <summary>
        /// Snapshot of the row as loaded. It is set only in Edit and stays null in the other modes.
        /// </summary>
        private DataTable OldRow;
        private string struserid = string.Empty;

        #endregion

        #region Edit Form In Design Mode
        /// <summary>
        /// Bound object from the window resources. EnableEditMode changes its IsEditMode, and the
        /// quyen handlers return early while it is false.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion


        #region Button Event

        /// <summary>
        /// Opens the voucher-code picker with the current quyen, which is 0 when blank or
        /// unparsable, and the current key, seeded with the current list. A false or null dialog
        /// result keeps the old list. Otherwise both the text box and ma_cts in the row are
        /// updated.
        /// </summary>
        private void btnma_cts_Click(object sender, RoutedEventArgs e)
        {
            DanhSachMaCT ma_ct = null;
            int quyenHDDT = 0;
            if (txtQuyenHDDT.Value != null)
            {
                int.TryParse(txtQuyenHDDT.Value.ToString(), out quyenHDDT);
            }

            ma_ct = new DanhSachMaCT(quyenHDDT, txtma_qs.Text);
            ma_ct.strVouchers = txtma_cts.Text;
            bool? result = ma_ct.ShowDialog();
            if (result == false || result == null)
                return;
            txtma_cts.Text = ma_ct.strVouchers;
            newDataTable.Rows[0].SetField<string>("ma_cts", ma_ct.strVouchers);

            txtngay_qs1.Focus();
        }

        #endregion

        /// <summary>
        /// View closes without validating and marks the form as not cancelled. Other modes save
        /// only when CheckValid passes, then reset currActionTask to None and close. A failed check
        /// leaves the form open with focus on the field in question.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                StartUp.IsCancel = this.IsCancel = false;
                this.Close();
                return;
            }
            if (CheckValid())
            {
                SaveNewForm();

                StartUp.currActionTask = ActionTask.None;
                StartUp.IsCancel = this.IsCancel = false;
                this.Close();
            }
        }



        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank status is replaced by 1 when the box loses focus, the same value Add uses as
            // its default.
            if (txtstatus.Text.Trim() == "")
            {
                txtstatus.Value = 1;
            }
        }



        private void txtma_qs_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims the key before selecting it, so padding from the stored value is not carried
            // into edits.
            txtma_qs.Text = txtma_qs.Text.Trim();
            txtma_qs.SelectAll();
        }



        private void FormList_Closed(object sender, EventArgs e)
        {
            // The action is reset to None on every close, including Cancel and Escape, so StartUp
            // never keeps a stale mode.
            StartUp.currActionTask = ActionTask.None;
        }



        private void txtstatus_GotFocus(object sender, RoutedEventArgs e)
        {
            txtstatus.SelectAll();
        }



        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel clears LastEditRow so no row is reported as saved. IsCancel keeps its value
            // from the constructor.
            StartUp.LastEditRow = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape without modifier keys behaves like Cancel.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditRow = null;
                this.Close();
            }
        }

        /// <summary>
        /// Renames ma_qs from the old code to the new one in StartUp.sqlTableName through a
        /// parameterised UPDATE. Only SqlException is caught and logged.
        /// </summary>
        private void UpdateDmUserQs(string ma_qs_new, string ma_qs_old)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("UPDATE " + StartUp.sqlTableName + " SET ma_qs = @ma_qs_new WHERE ma_qs = @ma_qs_old");
                cmd.Parameters.Add("@ma_qs_new", SqlDbType.VarChar).Value = ma_qs_new;
                cmd.Parameters.Add("@ma_qs_old", SqlDbType.VarChar).Value = ma_qs_old;

                Sql.ExcuteNonQuery(cmd);
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }




        private void txtAppendZero_LostFocus(object sender, RoutedEventArgs e)
        {

            // A blank zero-padding flag becomes "1" before the pattern is rebuilt.
            if (string.IsNullOrEmpty(txtAppendZero.Text.Trim()))
            {
                txtAppendZero.Text = "1";
            }
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        /// <summary>
        /// Builds the number pattern stored in the transform column and writes a preview to
        /// tblTransformEx using the txtso_ctEx sample. It does nothing while txtQuyenHDDT has no
        /// value. The prefix and suffix text become part of a format string, so a brace in them
        /// makes string.Format throw.
        /// </summary>
        public void GenTransform(string strExpr1, string strExpr2, string append_zero, decimal so_ct2)
        {
            string strTransform = string.Empty;

            if (txtQuyenHDDT.Value != null)
            {
                if (!txtQuyenHDDT.Value.ToString().Equals("1"))
                {
                    // For quyen other than "1", padding uses one zero per digit of so_ct2. For
                    // example, so_ct2 = 500 gives "{0:000}", and with prefix "AB" and sample 7 the
                    // preview is "AB007". Without padding, "{0:#}" gives "AB7".
                    strTransform = "{0:#}";
                    if (append_zero == "1")
                    {
                        strTransform = "{0:";
                        for (int i = 0; i < so_ct2.ToString().Trim().Length; i++)
                        {
                            strTransform += "0";
                        }
                        strTransform += "}";
                    }
                    // Quyen "2" always uses seven zeros, which matches the 7-digit masks set for
                    // it in txtQuyenHDDT_LostFocus.
                    if (txtQuyenHDDT.Value.ToString().Equals("2"))
                    {
                        strTransform = "{0:0000000}";
                    }
                    newDataTable.Rows[0]["transform"] = strExpr1.Trim() + strTransform + strExpr2.Trim();
                    tblTransformEx.Text = strExpr1.Trim() + string.Format(strTransform, txtso_ctEx.nValue) + strExpr2.Trim();
                    return;
                }
                // Quyen "1" ignores the prefix and suffix. It pads to seven digits unless
                // append_zero is "0", so sample 7 gives "0000007", or "7" without padding.
                strTransform = "{0:0000000}";
                if (append_zero.Equals("0"))
                {
                    strTransform = "{0:#}";
                }
                newDataTable.Rows[0]["transform"] = strTransform;
                tblTransformEx.Text = string.Format(strTransform, txtso_ctEx.nValue);
            }
        }

        private void txtExpr1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Changing the prefix rebuilds the pattern from the current values of all inputs.
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        private void txtExpr2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Changing the suffix rebuilds the pattern as well.
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        private void txtso_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            // so_ct2 sets the number of padding zeros, so changing it rebuilds the pattern.
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);

        }

        private void txtso_ctEx_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank sample number becomes "1", so the preview always formats a value.
            if (string.IsNullOrEmpty(txtso_ctEx.Text.Trim()))
            {
                txtso_ctEx.Text = "1";
            }
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        private void btnusers_Click(object sender, RoutedEventArgs e)
        {
            // Opens the user picker seeded with the current names. On OK, both user_qs and
            // user_id_qs are written to the row. SaveNewForm later passes user_id_qs to
            // SMQSPOSTDMUSERQS.
            DanhSachUsers users = null;
            users = new DanhSachUsers();
            users.strusername = txtusers.Text;
            bool? result = users.ShowDialog();
            if (result == false || result == null)
                return;
            txtusers.Text = users.strusername;
            newDataTable.Rows[0].SetField<string>("user_qs", users.strusername);
            newDataTable.Rows[0].SetField<string>("user_id_qs", users.struserid);

        }

        private void txtma_cts_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The LSX rule in txtQuyenHDDT_TextChanged depends on the voucher list, so a change to
            // the list applies the access flags again.
            txtQuyenHDDT_TextChanged(null, null);
        }


        private void txtQuyenHDDT_LostFocus(object sender, RoutedEventArgs e)
        {
            // Sets the invoice fields, default values and number masks for the chosen quyen. Blank
            // is treated as 0. Values outside "0" to "3" only rebuild the pattern and apply the
            // flags.
            if (!FormInEditMode.IsEditMode)
                return;
            if (txtQuyenHDDT.Text.Trim() == "")
            {
                txtQuyenHDDT.Value = 0;
            }
            string quyen_hddt = txtQuyenHDDT.Text.Trim();

            switch (quyen_hddt)
            {
                case "0":
                    {
                        // Quyen "0" clears and locks the invoice fields, unlocks zero padding, and
                        // allows 16-digit numbers.
                        txtloai_hd_thue.IsReadOnly = true;
                        txtmau_so_hd.IsReadOnly = true;
                        txtky_hieu_mau_hd.IsReadOnly = true;
                        txtAppendZero.IsReadOnly = false;
                        txtloai_hd_thue.Text = string.Empty;
                        txtmau_so_hd.Text = string.Empty;
                        txtky_hieu_mau_hd.Text = string.Empty;
                        txtma_qs_hddt.Text = string.Empty;
                        txtma_qs_hddt.IsReadOnly = true;

                        txtso_ct1.Mask = "{double:16.0}";
                        txtso_ct2.Mask = "{double:16.0}";
                    }
                    break;
                case "1":
                    {


                        bool IsCheckDelete = true;

                        //Kiem tra xem co ton tai trong co so du lieu hay chua
                        // Nếu đã tồn tại thì chỉ cho sửa quyen_hddt dạng text
                        string str = "SELECT 1 FROM cthhd WHERE ma_qs = @ma_qs AND ISNULL(ma_ct,'') != ''";
                        SqlCommand cmd = new SqlCommand(str);
                        cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                        System.Data.DataTable tbl = Sql.ExcuteReader(cmd).Tables[0];
                        if (tbl.Rows.Count > 0)
                        {
                            IsCheckDelete = false;
                        }
                        // End
                        txtloai_hd_thue.IsReadOnly = false;
                        txtmau_so_hd.IsReadOnly = false;
                        txtky_hieu_mau_hd.IsReadOnly = false;
                        // An empty ma_qs_hddt takes the value of the key, and an existing value is
                        // kept.
                        txtma_qs_hddt.Text = string.IsNullOrEmpty(txtma_qs_hddt.Text.Trim()) ?
                            txtma_qs.Text.Trim() : txtma_qs_hddt.Text;
                        // Quyen "1" forces chkso_ct to 2 and padding to 1, and clears the prefix
                        // and suffix, which GenTransform ignores for this quyen anyway.
                        txtChkSoCt.Value = 2;
                        txtAppendZero.Value = 1;
                        txtAppendZero.IsReadOnly = true;
                        txtExpr1.Text = "";
                        txtExpr2.Text = "";


                        // With option "2", padding is set to 0 and the pattern is rebuilt at once,
                        // which gives "{0:#}". Numbers are limited to 8 digits.
                        if (StartUp.M_TT_AD_HDDT.Equals("2"))
                        {
                            txtAppendZero.Value = 0;
                            txtAppendZero.IsReadOnly = true;
                            txtAppendZero_LostFocus(null, null);
                            txtso_ct1.Mask = "{double:8.0}";
                            txtso_ct2.Mask = "{double:8.0}";
                        }
                        if (!IsCheckDelete)
                        {
                            txtQuyenHDDT.IsReadOnly = true;
                            txtloai_hd_thue.IsReadOnly = true;
                            txtmau_so_hd.IsReadOnly = true;
                            txtky_hieu_mau_hd.IsReadOnly = true;
                            txtma_qs_hddt.IsReadOnly = true;
                        }
                    }
                    break;
                case "2":
                    {
                        bool IsCheckDelete = true;

                        //Kiem tra xem co ton tai trong co so du lieu hay chua
                        // Nếu đã tồn tại thì chỉ cho sửa quyen_hddt dạng text
                        string str = "SELECT 1 FROM cthhd WHERE ma_qs = @ma_qs AND ISNULL(ma_ct,'') != ''";
                        SqlCommand cmd = new SqlCommand(str);
                        cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                        System.Data.DataTable tbl = Sql.ExcuteReader(cmd).Tables[0];
                        if (tbl.Rows.Count > 0)
                        {
                            IsCheckDelete = false;
                        }

                        // End
                        txtloai_hd_thue.IsReadOnly = false;
                        txtmau_so_hd.IsReadOnly = false;
                        txtky_hieu_mau_hd.IsReadOnly = false;
                        // Quyen "2" empties ma_qs_hddt and uses the same forced values as "1", but
                        // with 7-digit masks to match its seven-zero pattern.
                        txtma_qs_hddt.Text = "";
                        txtChkSoCt.Value = 2;
                        txtAppendZero.Value = 1;
                        txtAppendZero.IsReadOnly = true;
                        txtExpr1.Text = "";
                        txtExpr2.Text = "";
                        txtso_ct1.Mask = "{double:7.0}";
                        txtso_ct2.Mask = "{double:7.0}";
                        if (!IsCheckDelete)
                        {
                            txtQuyenHDDT.IsReadOnly = true;
                            txtloai_hd_thue.IsReadOnly = true;
                            txtmau_so_hd.IsReadOnly = true;
                            txtky_hieu_mau_hd.IsReadOnly = true;
                            txtma_qs_hddt.IsReadOnly = true;
                        }
                    }
                    break;
                case "3":
                    {
                        // Quyen "3" unlocks the invoice fields and zero padding and allows
                        // 16-digit numbers, but keeps the prefix and suffix values.
                        txtloai_hd_thue.IsReadOnly = false;
                        txtmau_so_hd.IsReadOnly = false;
                        txtky_hieu_mau_hd.IsReadOnly = false;
                        txtma_qs_hddt.Text = "";
                        txtAppendZero.IsReadOnly = false;

                        txtso_ct1.Mask = "{double:16.0}";
                        txtso_ct2.Mask = "{double:16.0}";
                    }
                    break;
            }
            // The pattern preview and the access flags are refreshed for the new quyen.
            txtso_ctEx_LostFocus(null,null);
            txtQuyenHDDT_TextChanged(null, null);
        }

        private void txtQuyenHDDT_GotFocus(object sender, RoutedEventArgs e)
        {
            txtQuyenHDDT.SelectAll();
        }

        private void txtloai_hd_thue_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // With no lookup row selected, the type name is cleared and mau_hd and so_seri stay as
            // they are.
            if (txtloai_hd_thue.RowResult == null)
            {
                tblten_loai_hd_thue.Text = "";
                return;
            }
            // The name shown comes from ten_loai_hd_thue when M_LAN is "V", and from
            // ten_loai_hd_thue2 otherwise.
            tblten_loai_hd_thue.Text = StartUp.M_LAN.Equals("V") ? txtloai_hd_thue.RowResult["ten_loai_hd_thue"].ToString() : txtloai_hd_thue.RowResult["ten_loai_hd_thue2"].ToString();
            string loai_hd_thue = newDataTable.Rows[0]["loai_hd_thue"].ToString().Trim();

            string loai_hd_thue_old = string.Empty;

            // The old type exists only in Edit. In the other modes it stays empty, so any chosen
            // type counts as changed.
            if (OldRow != null)
            {
                loai_hd_thue_old = OldRow.Rows[0]["loai_hd_thue"].ToString().Trim();
            }

            if (StartUp.M_TT_AD_HDDT.Equals("1"))
            {

                // Option "1" rebuilds mau_hd as the type text plus "0/001" on Add and Copy, when
                // the type changed, or when the template is empty. For example, type "AB" gives
                // "AB0/001". View never writes.
                if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy ||
                !loai_hd_thue.Equals(loai_hd_thue_old) || string.IsNullOrEmpty(txtmau_so_hd.Text.Trim()))
                {
                    if (StartUp.currActionTask != ActionTask.View)
                    {
                        newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + "0/001";
                    }
                }
            }
            else
            {
                // Other option values take mau_hd from the lookup row and reset so_seri to "K",
                // the two-digit current year, "T" and "YY". The result is a 6-character symbol
                // that matches the length CheckValid expects.
                if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy ||
                (!loai_hd_thue.Equals(loai_hd_thue_old)||string.IsNullOrEmpty(txtmau_so_hd.Text.Trim())))
                {
                    if (StartUp.currActionTask != ActionTask.View)
                    {
                        newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.RowResult["loai_hd_thue"];
                        newDataTable.Rows[0]["so_seri"] = string.Format("{0}{1}{2}{3}",
                            "K",
                            DateTime.Now.ToString("yy"),
                            "T",
                            "YY");
                        
                    }
                }
                // The template is then locked, and the symbol is limited to 6 characters to match
                // the checks.
                txtmau_so_hd.IsReadOnly = true;
                txtky_hieu_mau_hd.MaxLength = 6;
            }
        }

        private void txtmau_so_hd_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtky_hieu_mau_hd_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtloai_hd_thue_PreviewGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Entering the type lookup first applies the quyen setup, so the lookup's read-only
            // state matches the current quyen.
            txtQuyenHDDT_LostFocus(null, null);
        }

        private void txtma_qs_hddt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims and selects ma_qs_hddt, the same way as the key box.
            txtma_qs_hddt.Text = txtma_qs_hddt.Text.Trim();
            txtma_qs_hddt.SelectAll();
        }

        /// <summary>
        /// Mỗi mã chứng từ được ngăn cách nhau bởi dấu ";". 
        /// Nếu trong mã chứng từ có LSX thì ChkSoCt set là 2
        /// </summary>
        private void txtQuyenHDDT_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Sets editability and tab stops in pairs for each quyen. Values "0" and "3" unlock
            // the prefix, suffix, padding and chkso_ct, while "1" and "2" lock them. ma_qs_hddt is
            // editable only for "1". An empty type is allowed only for "0" and "3". Other values
            // change nothing.
            if (!FormInEditMode.IsEditMode)
                return;
            string[] listMaCT = txtma_cts.Text.Trim().Split(';');
            string quyen_hddt = this.txtQuyenHDDT.Text.Trim();
            switch (quyen_hddt)
            {
                case "0":
                    {
                        txtma_qs_hddt.IsReadOnly = true;
                        txtma_qs_hddt.IsTabStop = false;

                        txtloai_hd_thue.IsReadOnly = true;
                        txtloai_hd_thue.IsTabStop = false;
                        txtloai_hd_thue.AllowEmty = true;

                        txtmau_so_hd.IsReadOnly = true;
                        txtmau_so_hd.IsTabStop = false;

                        txtky_hieu_mau_hd.IsReadOnly = true;
                        txtky_hieu_mau_hd.IsTabStop = false;

                        txtExpr1.IsReadOnly = false;
                        txtExpr1.IsTabStop = true;

                        txtExpr2.IsReadOnly = false;
                        txtExpr2.IsTabStop = true;

                        txtAppendZero.IsReadOnly = false;
                        txtAppendZero.IsTabStop = true;

                        txtChkSoCt.IsReadOnly = false;
                        txtChkSoCt.IsTabStop = true;

                        // The LSX rule applies only in "0" and "3", because "1" and "2" already
                        // lock chkso_ct. A code counts only when it equals LSX exactly after
                        // splitting.
                        if (listMaCT.Any(x => x == "LSX"))
                        {

                            txtChkSoCt.Text = "2";
                            txtChkSoCt.IsReadOnly = true;
                        }
                    }
                    break;
                case "1":
                    {
                        txtma_qs_hddt.IsReadOnly = false;
                        txtma_qs_hddt.IsTabStop = true;

                        txtloai_hd_thue.IsReadOnly = false;
                        txtloai_hd_thue.IsTabStop = true;
                        txtloai_hd_thue.AllowEmty = false;

                        txtmau_so_hd.IsReadOnly = false;
                        txtmau_so_hd.IsTabStop = true;

                        txtky_hieu_mau_hd.IsReadOnly = false;
                        txtky_hieu_mau_hd.IsTabStop = true;

                        txtExpr1.IsReadOnly = true;
                        txtExpr1.IsTabStop = false;

                        txtExpr2.IsReadOnly = true;
                        txtExpr2.IsTabStop = false;

                        txtAppendZero.IsReadOnly = true;
                        txtAppendZero.IsTabStop = false;

                        txtChkSoCt.IsReadOnly = true;
                        txtChkSoCt.IsTabStop = false;
                    }
                    break;
                case "2":
                    {
                        txtma_qs_hddt.IsReadOnly = true;
                        txtma_qs_hddt.IsTabStop = false;

                        txtloai_hd_thue.IsReadOnly = false;
                        txtloai_hd_thue.IsTabStop = true;
                        txtloai_hd_thue.AllowEmty = false;

                        txtmau_so_hd.IsReadOnly = false;
                        txtmau_so_hd.IsTabStop = true;

                        txtky_hieu_mau_hd.IsReadOnly = false;
                        txtky_hieu_mau_hd.IsTabStop = true;

                        txtExpr1.IsReadOnly = true;
                        txtExpr1.IsTabStop = false;

                        txtExpr2.IsReadOnly = true;
                        txtExpr2.IsTabStop = false;

                        txtAppendZero.IsReadOnly = true;
                        txtAppendZero.IsTabStop = false;

                        txtChkSoCt.IsReadOnly = true;
                        txtChkSoCt.IsTabStop = false;
                    }
                    break;
                case "3":
                    {
                        txtma_qs_hddt.IsReadOnly = true;
                        txtma_qs_hddt.IsTabStop = false;

                        txtloai_hd_thue.IsReadOnly = false;
                        txtloai_hd_thue.IsTabStop = true;
                        txtloai_hd_thue.AllowEmty = true;

                        txtmau_so_hd.IsReadOnly = false;
                        txtmau_so_hd.IsTabStop = true;

                        txtky_hieu_mau_hd.IsReadOnly = false;
                        txtky_hieu_mau_hd.IsTabStop = true;

                        txtExpr1.IsReadOnly = false;
                        txtExpr1.IsTabStop = true;

                        txtExpr2.IsReadOnly = false;
                        txtExpr2.IsTabStop = true;

                        txtAppendZero.IsReadOnly = false;
                        txtAppendZero.IsTabStop = true;

                        txtChkSoCt.IsReadOnly = false;
                        txtChkSoCt.IsTabStop = true;

                        // Quyen "3" uses the same LSX rule as "0", forcing chkso_ct to "2" and
                        // locking it.
                        if (listMaCT.Any(x => x == "LSX"))
                        {
                            txtChkSoCt.Text = "2";
                            txtChkSoCt.IsReadOnly = true;
                        }
                    }
                    break;
            }
        }
    }
}

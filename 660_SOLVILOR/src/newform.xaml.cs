/*
 * Edits one record of the list table named by StartUp.sqlTableName, keyed by StartUp.SqlTableKey,
 * through a one-row DataTable bound to gridMain. On load, StartUp.currActionTask (Add, Edit, View
 * or Copy) decides how that row is built: defaults and a generated key for Add, the fetched row
 * plus a snapshot in OldRow for Edit, the fetched row with reset numbering for Copy. Handlers on
 * txtQuyenHDDT, the expression boxes and the number boxes keep read-only flags, masks and the
 * "transform" format string in step with the chosen txtQuyenHDDT value ("0" to "3"). On OK,
 * CheckValid runs checks that stop at the first failure, then SaveNewForm writes the row, calls
 * the numbering and permission procedures and publishes the row in StartUp.LastEditRow. Several
 * handlers are called directly with null arguments from Background-priority dispatcher callbacks,
 * so they run after the row is bound.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using SmErrorLib;
using System.Text.RegularExpressions;
using LordeVik;
using System.Windows.Threading;
using JalroTra;

namespace SOLVILOR
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm : JalroTra.FormList
    {
        #region Properties
        /// <summary>
        /// Resource object whose IsEditMode flag gates txtQuyenHDDT_LostFocus and
        /// txtQuyenHDDT_TextChanged; both return at once while it is false. EnableEditMode is the
        /// setter.
        /// </summary>
        JalroTra.EditModeBindingObject FormInEditMode;
        #endregion
        #region contract
        /// <summary>
        /// Holds the single record being edited; it is the DataContext of gridMain, so every bound
        /// control reads and writes its first row. The `new` modifier hides an inherited member
        /// with the same name. Most handlers index Rows[0] directly, so they rely on newForm_Loaded
        /// having filled the table.
        /// </summary>
        private new DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the table as loaded in Edit mode; it stays null in the other modes. It supplies
        /// the original key, ma_qs, mau_hd, so_ct and loai_hd_thue for change checks, and the
        /// original row for the keyed update in SaveNewForm.
        /// </summary>
        private DataTable OldRow = null;
        string struserid = string.Empty;
        #endregion
        public newForm()
        {
            this.InitializeComponent();
            FormInEditMode = (JalroTra.EditModeBindingObject)FindResource("IsInEditMode");
            // IsCancel starts true in every mode except View, so closing the window without a
            // successful OK is reported as a cancel. ConfirmGridView_OnOk clears it after saving.
            this.IsCancel = !(StartUp.currActionTask == SmDefine.ActionTask.View);
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                // Queued at Background priority so the button type of the confirm bar is set after
                // the window has finished its pending higher-priority work.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, ((Action)(delegate
                {
                    this.ConfirmGV.ButtonType = JalroTra.ConfirmGridView.ConfirmGVEnum.Insert;
                })));
            }
        }

        private void LoadForm()
        {
            // The column schema of the table sets the input limits. Each numeric mask is built as
            // "{double:N.0}" from the column length, so a length of 10 gives "{double:10.0}".
            // txtQuyenHDDT_LostFocus may later replace the masks of txtso_ct1 and txtso_ct2 with
            // fixed lengths of 7, 8 or 16.
            DataTable scm = LordeVik.ListFunc.GetSqlTableFieldList(StartUp.SysObj, StartUp.sqlTableName);
            txtma_qs.MaxLength = LordeVik.ListFunc.GetLengthColumn(scm, "ma_qs");
            txtten_qs.MaxLength = LordeVik.ListFunc.GetLengthColumn(scm, "ten_qs");
            txtten_qs2.MaxLength = LordeVik.ListFunc.GetLengthColumn(scm, "ten_qs2");
            txtso_ct1.Mask = "{double:" + LordeVik.ListFunc.GetLengthColumn(scm, "so_ct1") + ".0}";
            txtso_ct2.Mask = "{double:" + LordeVik.ListFunc.GetLengthColumn(scm, "so_ct2") + ".0}";
            txtso_ct.Mask = "{double:" + LordeVik.ListFunc.GetLengthColumn(scm, "so_ct") + ".0}";
            // The preview number box takes the length of so_ct2, so it accepts as many digits as
            // the end number.
            txtso_ctEx.Mask = "{double:" + LordeVik.ListFunc.GetLengthColumn(scm, "so_ct2") + ".0}";
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        /// <summary>
        /// Must call LoadForm first: the Add and Copy branches compare a generated key with
        /// txtma_qs.MaxLength, which is only set there. The row is built per action, the deferred
        /// refresh is queued, and the table is bound last.
        /// </summary>
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key box is found by name as "txt" plus the key column, so a key column "ma_qs"
            // resolves to txtma_qs. It gets focus first, and the Edit branch may make it
            // read-only.
            System.Windows.Controls.TextBox firstctrl = LorlaNor.SysFunc.FindChild<System.Windows.Controls.TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (firstctrl != null)
            {
                firstctrl.SelectAll();
                firstctrl.Focus();
            }
            // The option is read once and cached in StartUp. Later code compares it with "1" and
            // "2" to choose between two rule sets for the template number and the symbol.
            if (StartUp.M_TT_AD_HDDT == null)
                StartUp.M_TT_AD_HDDT = StartUp.SysObj.GetOption("M_TT_AD_HDDT").ToString();
            // When the option is "2", the invoice-type lookup only offers rows that match the
            // filter tt68=1.
            if (StartUp.M_TT_AD_HDDT.Equals("2"))
                txtloai_hd_thue.Filter = "tt68=1";

            switch (StartUp.currActionTask)
            {
                //INSERTed products
                case SmDefine.ActionTask.Add:
                    try
                    {
                        // GetRow supplies the column structure. A new row is filled with defaults
                        // and appended, so Rows[0] exists for every later handler.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);//get column structer of datatable
                        DataRow newrow = newDataTable.NewRow();
                        #region Data init new line
                        newrow["status"] = 1;
                        newrow["from_dmqs"] = 1;
                        newrow["append_zero"] = 1;
                        newrow["is_hddt"] = 0;
                        newrow["chkso_ct"] = 1;
                        newrow["so_seri"] = string.Empty;
                        // "{0}" is a composite format that shows the plain number with no prefix
                        // or suffix. GenTransform replaces it once the type and expressions are
                        // known.
                        newrow["transform"] = "{0}";
                        // Automatic coding applies only when option M_AUTO_LIST_NUM is "1".
                        // IncreaseCode derives a code from the current key when DmdmInfo marks
                        // this table with increase_type = 2. A result longer than
                        // txtma_qs.MaxLength is ignored, and GetNewMadm fills the key if it is
                        // still blank.
                        if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey))
                            {
                                if (StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    string madm = LorlaNor.SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey
                                        , StartUp.SqlTableKey, StartUp.sqlTableName);
                                    if ((!string.IsNullOrEmpty(madm)) && madm.Length <= txtma_qs.MaxLength)
                                        newrow[StartUp.SqlTableKey] = madm;
                                }
                            }
                            if (string.IsNullOrEmpty(newrow[StartUp.SqlTableKey].ToString().Trim()))
                                newrow[StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                        }
                        // The row is appended only after its values are set. An exception before
                        // this point is only logged, and the table is left without a row.
                        newDataTable.Rows.Add(newrow);
                        #endregion
                    }
                    catch (Exception ex)
                    { SmErrorLib.ErrorLog.CatchMessage(ex); }
                    break;
                //EDIT product
                case SmDefine.ActionTask.Edit:
                    try
                    {
                        // CheckDeleteListId is asked about the current key together with 'cthhd'.
                        // When it returns zero or less, the key box becomes read-only and focus
                        // moves to the name box, found as "txt" plus SqlTableObjectName. Otherwise
                        // the key stays editable and a queued callback refreshes the type state
                        // and puts focus on txtma_qs.
                        SqlCommand scm3 = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey + ", 'cthhd'");
                        scm3.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        scm3.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        // The scalar result is cast to int, so a null or non-integer result throws
                        // and ends up in the catch below.
                        int ret3 = (int)StartUp.SysObj.ExcuteScalar(scm3);
                        System.Windows.Controls.TextBox secondctrl = LorlaNor.SysFunc.FindChild<System.Windows.Controls.TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                        if (ret3 <= 0)
                        {
                            if (firstctrl != null) firstctrl.IsReadOnly = true;
                            if (secondctrl != null)
                            {
                                secondctrl.SelectAll();
                                secondctrl.Focus();
                            }
                        }
                        else
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, ((Action)(delegate ()
                            {
                                txtQuyenHDDT_LostFocus(null,null);
                                txtma_qs_GotFocus(txtma_qs, null);
                                txtma_qs.Focus();
                            })));
                        }
                        // This refresh is queued before the row is fetched and bound. It runs only
                        // after newForm_Loaded returns, so it sees the bound row.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, ((Action)(delegate ()
                        {
                            txtQuyenHDDT_LostFocus(null, null);
                        })));
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        if (StartUp.M_TT_AD_HDDT.Equals("2"))
                            newDataTable.Rows[0]["so_seri"] = newDataTable.Rows[0]["so_seri"].ToString().Trim();
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Snapshot taken before any user input, so later comparisons see the
                            // values as loaded.
                            OldRow = newDataTable.Copy();
                        }
                        if (newDataTable.Rows.Count > 0)
                        {
                            DataRow x = newDataTable.Rows[0];
                            // A stored append_zero of "1" locks txtAppendZero. A blank is_hddt is
                            // normalised to 0 so later string comparisons have a value.
                            if (x["append_zero"].ToString().Trim().Equals("1"))
                                txtAppendZero.IsReadOnly = true;
                            if (x["is_hddt"].ToString().Trim() == "") x["is_hddt"] = 0;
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
                        // View mode saves nothing, so LastEditRow is cleared and the two picker
                        // buttons are disabled.
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        btnma_cts.IsEnabled = false;
                        btnusers.IsEnabled = false;
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                //COPY
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        // Copy keeps the fetched values but restarts so_ct at 0 and sets from_dmqs
                        // to 1. A new key is generated under the same rules as Add. newrow and
                        // Rows[0] are the same row, so writes through either name land in one
                        // place.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        #region Data init new line
                        DataRow newrow = newDataTable.Rows[0];
                        newrow["so_ct"] = 0;
                        newrow["from_dmqs"] = 1;
                        if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey))
                            {
                                if (StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                                {
                                    string madm = LorlaNor.SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey
                                        , StartUp.SqlTableKey, StartUp.sqlTableName);
                                    if ((!string.IsNullOrEmpty(madm)) && madm.Length <= txtma_qs.MaxLength)
                                        newDataTable.Rows[0][StartUp.SqlTableKey] = madm;
                                }
                            }
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                        }
                        if (newrow["is_hddt"].ToString().Trim() == "") newrow["is_hddt"] = 0;
                        // A copied record with is_hddt "1" loses its so_seri. txtChkSoCt is forced
                        // to "2", and both expressions are cleared and locked.
                        if (newrow["is_hddt"].ToString().Trim().Equals("1"))
                        {
                            newrow["so_seri"] = string.Empty;
                            txtChkSoCt.Text = "2";
                            txtChkSoCt.IsReadOnly = true;
                            txtExpr1.Text = "";
                            txtExpr1.IsReadOnly = true;
                            txtExpr2.Text = "";
                            txtExpr2.IsReadOnly = true;
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Runs after the DataContext assignment below, so the handlers see the bound values.
            // The transform preview is rebuilt, the type-based states are applied
            // (txtma_cts_TextChanged only forwards to txtQuyenHDDT_TextChanged), the lookup is
            // initialised and its name shown, and the states are applied again.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                txtso_ctEx_LostFocus(null, null);
                txtma_cts_TextChanged(null, null);
                txtloai_hd_thue.SearchInit();
                txtloai_hd_thue_PreviewLostFocus(null, null);
                txtQuyenHDDT_LostFocus(null, null);
                txtma_cts_TextChanged(null, null);
            }));
            #region Bind control
            // From here on, every bound control reads and writes newDataTable's single row.
            gridMain.DataContext = newDataTable;
            #endregion
        }

        /// <summary>
        /// Writes the record. It clears LastEditRow, returns at once in View mode, normalises blank
        /// fields, then updates (Edit) or inserts (Add and Copy). After that it grants user
        /// permissions and sets LastEditRow last, so any exception or early return leaves
        /// LastEditRow null.
        /// </summary>
        private void SaveNewForm()
        {
            StartUp.LastEditRow = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            // Ends any pending edit on the bound row and marks it unchanged before its values are
            // read.
            newDataTable.AcceptChanges();
            // The numeric user id comes from the first row of UserInfo; a value that is not an
            // integer makes int.Parse throw.
            int userid = int.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // Empty number boxes are stored as 0, and an empty transform falls back to "{0}", so
            // the numbering procedure and later formatting always get a value.
            if (txtso_ct.Text.Trim() == "") newDataTable.Rows[0]["so_ct"] = 0;
            if (txtso_ct1.Text.Trim() == "") newDataTable.Rows[0]["so_ct1"] = 0;
            if (txtso_ct2.Text.Trim() == "") newDataTable.Rows[0]["so_ct2"] = 0;
            if (newDataTable.Rows[0]["transform"].ToString().Trim() == "")
                newDataTable.Rows[0]["transform"] = "{0}";
            string strloai_hddt = txtQuyenHDDT.Text.Trim();
            // from_dmqs is forced to "1" when it is blank or when the type is "3".
            if (newDataTable.Rows[0]["from_dmqs"].ToString().Trim() == "" || strloai_hddt == "3")
                newDataTable.Rows[0]["from_dmqs"] = "1";
            // The search column is filled only if the table has one.
            if (newDataTable.Columns.Contains("search"))
                LorlaNor.SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref newDataTable);

            // Edit stamps the modification date, time and user, then updates by key with OldRow's
            // first row as the original values. When OldRow is null the whole database block is
            // skipped.
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                //set value to odd columns
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userid;
                newDataTable.Rows[0]["user_name"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                // Thực hiện lệnh cập nhật dữ liệu vào database
                if (OldRow != null)
                {
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);
                    // The dmuser link is passed both the new and the old ma_qs, so a renamed code
                    // can be carried over.
                    StartUp.UpdateDmuserqs(newDataTable.Rows[0]["ma_qs"].ToString(), OldRow.Rows[0]["ma_qs"].ToString());
                    #region Check so_ct ton tai > update lai so_ct1
                    // If so_ct is unchanged and chkap_so_ct is not checked, the method returns
                    // here. That also skips the permission calls below and the LastEditRow
                    // assignment.
                    if (OldRow.Rows[0]["so_ct"].ToString().Trim().Equals(newDataTable.Rows[0]["so_ct"].ToString().Trim())
                        && (chkap_so_ct.IsChecked == false))
                        return;
                    #region Proc update so_ct
                    // The numbering procedure receives a range. The start is the smaller of so_ct1
                    // and so_ct, and the end is so_ct. For example, so_ct1 = 50 and so_ct = 30
                    // give 30 and 30, while so_ct1 = 10 and so_ct = 30 give 10 and 30.
                    SqlCommand scm = new SqlCommand(@"exec [SMQSPOSTCTHHD] @ma_qs, @so_ct1, @so_ct2");
                    scm.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                    scm.Parameters.Add("@so_ct1", SqlDbType.Int).Value = Math.Min(Convert.ToInt32(newDataTable.Rows[0]["so_ct1"]), Convert.ToInt32(newDataTable.Rows[0]["so_ct"]));
                    scm.Parameters.Add("@so_ct2", SqlDbType.Int).Value = newDataTable.Rows[0]["so_ct"];
                    StartUp.SysObj.ExcuteNonQuery(scm);
                    #endregion
                    #endregion
                }
                #region Kiem tra ma su goc dmuserqs
                // Update_Insert_dmuserqs runs only when the trimmed code changed, and it is passed
                // both the new and the old code.
                string ma_qs_new = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                string ma_qs_old = OldRow.Rows[0]["ma_qs"].ToString().Trim();
                if (ma_qs_new != ma_qs_old)
                    CreateUpdatePermissionQS(ma_qs_new, ma_qs_old);
                #endregion
            }
            else
            {
                //set value to odd columns
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userid;
                newDataTable.Rows[0]["user_name0"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                // Thực hiện lệnh cập nhật dữ liệu vào database
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartUp.SysObj);
                #region Proc update so_ct
                // Same range as the Edit branch (start = min(so_ct1, so_ct), end = so_ct), but
                // passed as Decimal instead of Int.
                SqlCommand scm = new SqlCommand(@"exec [SMQSPOSTCTHHD] @ma_qs, @so_ct1, @so_ct2");
                scm.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                scm.Parameters.Add("@so_ct1", SqlDbType.Decimal).Value = Math.Min(Convert.ToDecimal(newDataTable.Rows[0]["so_ct1"]), Convert.ToDecimal(newDataTable.Rows[0]["so_ct"]));
                scm.Parameters.Add("@so_ct2", SqlDbType.Decimal).Value = newDataTable.Rows[0]["so_ct"];
                StartUp.SysObj.ExcuteNonQuery(scm);

                //Thêm phân quyền cho hóa đơn mới
                CreateUpdatePermissionQS(newDataTable.Rows[0]["ma_qs"].ToString(), "");
                #endregion

                #region Append diclist
                // Types "1" and "2" also register the template in dmmauhd if mau_hd is not there
                // yet. mau_tu_in is "2" for type "1" and StartUp.M_QS_MAU_TU_IN for type "2".
                if (strloai_hddt.Equals("1") || strloai_hddt.Equals("2"))
                {
                    DataRow rowqs = newDataTable.Rows[0];
                    string mautuin = "2";
                    if (strloai_hddt.Equals("2"))
                        mautuin = StartUp.M_QS_MAU_TU_IN;
                    #region Append dmmauhd
                    SqlCommand scm_append_dmmauhd = new SqlCommand(
                        @"IF NOT EXISTS(SELECT 1 FROM dmmauhd WHERE mau_hd = @mau_hd)
                                                INSERT INTO dmmauhd(loai_hd_thue, mau_hd, stt_mau_hd, ky_hieu_mau_hd, mau_tu_in, so_lien_hd, [status], ma_file) 
                                                VALUES(@loai_hd_thue,@mau_hd, @stt_mau_hd, @ky_hieu_mau_hd, @mau_tu_in, @so_lien_hd, @status, @ma_file)"
                        );
                    scm_append_dmmauhd.Parameters.Add("@loai_hd_thue", SqlDbType.Char).Value = rowqs["loai_hd_thue"].ToString().Trim();
                    // Under option "1", the part after '/' becomes stt_mau_hd, so "AB0/003" gives
                    // "003". Under the other option the value is always "001". Index 1 needs a
                    // slash; for Add and Copy under option "1", CheckMauHD has already required
                    // exactly one.
                    string[] mau_hd = rowqs["mau_hd"].ToString().Trim().Split('/');
                    scm_append_dmmauhd.Parameters.Add("@mau_hd", SqlDbType.Char).Value = rowqs["mau_hd"].ToString().Trim();
                    scm_append_dmmauhd.Parameters.Add("@stt_mau_hd", SqlDbType.Char).Value = StartUp.M_TT_AD_HDDT.Equals("1") ? mau_hd[1] : "001";
                    scm_append_dmmauhd.Parameters.Add("@ky_hieu_mau_hd", SqlDbType.Char).Value = rowqs["so_seri"].ToString().Trim();
                    scm_append_dmmauhd.Parameters.Add("@mau_tu_in", SqlDbType.Char).Value = mautuin;
                    scm_append_dmmauhd.Parameters.Add("@so_lien_hd", SqlDbType.Char).Value = "0";
                    scm_append_dmmauhd.Parameters.Add("@status", SqlDbType.Char).Value = "2";
                    // The same ma_file and stt values go into dmmauhd and into
                    // InsertDmbcFromDmmauhd, so both entries refer to one file code.
                    string val_ma_file = CreateMaFile();
                    scm_append_dmmauhd.Parameters.Add("@ma_file", SqlDbType.Char).Value = val_ma_file;
                    StartUp.SysObj.ExcuteNonQuery(scm_append_dmmauhd);

                    #region UpdateDmbc if qs đăng ký thành công
                    StartUp.InsertDmbcFromDmmauhd(val_ma_file, StartUp.M_TT_AD_HDDT.Equals("1")?mau_hd[1]:"001");
                    #endregion
                    #endregion
                }
                #endregion
            }
            #region create permission for user qs that belongs to new qs
            // Runs for Edit and for Add/Copy. The user ids come from user_id_qs, which
            // btnusers_Click fills from the user picker.
            SqlCommand scm2 = new SqlCommand(@"exec [SMQSPOSTDMUSERQS] @user_ids, @ma_qs");
            scm2.Parameters.Add("@user_ids", SqlDbType.VarChar).Value = newDataTable.Rows[0]["user_id_qs"].ToString().Trim();
            scm2.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
            StartUp.SysObj.ExcuteNonQuery(scm2);
            #endregion
            // The caller reads the saved row from here. Select() returns the rows of the table,
            // and the first is the record.
            StartUp.LastEditRow = newDataTable.Select()[0];
        }

        /// <summary>
        /// Concatenates characters 5 to 7 of the lookup row's ma_file, the invoice type code, "0"
        /// and the stt part of mau_hd. For example, ma_file "ABCDEFGH", type "01" and mau_hd
        /// "010/002" under option "1" give "EFG" + "01" + "0" + "002" = "EFG010002". It needs a
        /// selected lookup row and a ma_file of at least seven characters.
        /// </summary>
        private string CreateMaFile()
        {
            string val_ky_hieu_hd = "";
            string ma_file_loai_hd = txtloai_hd_thue.RowResult["ma_file"].ToString().Trim();
            val_ky_hieu_hd = ma_file_loai_hd.Substring(4, 3);
            val_ky_hieu_hd += txtloai_hd_thue.Text.Trim();
            val_ky_hieu_hd += "0";
            string[] mau_hd = newDataTable.Rows[0]["mau_hd"].ToString().Trim().Split('/');
            val_ky_hieu_hd += StartUp.M_TT_AD_HDDT.Equals("1") ? mau_hd[1] : "001";
            return val_ky_hieu_hd;
        }

        /// <summary>
        /// Calls Update_Insert_dmuserqs with the new code and the old one. An empty old code is
        /// used for a new record.
        /// </summary>
        private void CreateUpdatePermissionQS(string ma_qs_, string ma_qs_old_)
        {
            SqlCommand scm = new SqlCommand();
            scm.CommandText = "Exec [Update_Insert_dmuserqs] @ma_qs, @ma_qs_old";
            scm.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs_;
            scm.Parameters.Add("@ma_qs_old", SqlDbType.VarChar).Value = ma_qs_old_;
            StartUp.SysObj.ExcuteNonQuery(scm);
        }

        /// <summary>
        /// Each check runs only while result is still true, so the user sees just the first
        /// failure. A failing check switches to the first tab and focuses the control at fault. The
        /// order is: key present, key characters, key unique and not nested, name present,
        /// type-specific rules, start date, and length of the formatted number.
        /// </summary>
        private bool CheckValid()
        {
            bool result = true;
            #region Check validate

            #region Check empty ma_qs
            if (txtma_qs.Text.Trim() == string.Empty && result == true)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(700, StartUp.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!", "Xac nhan nhap lieu",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_qs.Focus();
                result = false;
            }
            #endregion

            #region Check invalid code ma_qs has ' or double quote
            if (txtma_qs.Text.Trim() != string.Empty && result == true)
            {
                // CheckInValidCode returns the characters of the code that are not allowed; any
                // non-empty answer fails the check.
                string charList = LorlaNor.SysFunc.CheckInValidCode(StartUp.SysObj, txtma_qs.Text.Trim());
                if (charList != "" && result == true)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(705, StartUp.SysObj, "Mã không được chứa các ký tự [" + charList + "] !", "Xac nhan nhap lieu",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_qs.SelectAll();
                    txtma_qs.Focus();
                    result = false;
                }
            }
            #endregion

            #region Check Validate code ma_qs has matching or not
            if (txtma_qs.Text.Trim() != string.Empty && result == true)
            {
                try
                {
                    // In Add and Copy the key is always checked against the table. In Edit it is
                    // checked only if it differs from OldRow's key, so saving an unchanged key
                    // does not collide with the record itself.
                    bool isValidKey = true;
                    if (StartUp.currActionTask == SmDefine.ActionTask.Edit && result == true)
                    {
                        isValidKey = false;
                        if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][
                            StartUp.SqlTableKey].ToString().Trim())
                            isValidKey = true;
                    }
                    // CheckExistListId counts existing uses of the typed key. Any positive count
                    // fails when isValidKey is true.
                    SqlCommand scm = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                    scm.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                    scm.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_qs.Text.Trim();
                    int ret = (int)StartUp.SysObj.ExcuteScalar(scm);
                    if (ret > 0 && isValidKey == true)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(710, StartUp.SysObj, "Mã [" + StartUp.TableName + "] đã có hoặc lồng nhau!", "Xac nhan nhap lieu",
                                          MessageBoxButton.OK, MessageBoxImage.Information);
                        txtma_qs.SelectAll();
                        txtma_qs.Focus();
                        result = false;
                    } // not Existing Code
                    if (result == true && isValidKey == true)
                    {
                        // CheckStringContain is given the old key in Edit mode, so the record's
                        // own key is left out of the overlap test. Both failure paths show the
                        // same message text under different ids.
                        string ex_key_id3 = "";
                        if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                            ex_key_id3 = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                        if (LorlaNor.SysFunc.CheckStringContain(StartUp.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_qs.Text.Trim(), ex_key_id3))
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(715, StartUp.SysObj, "Mã [" + StartUp.TableName + "] đã có hoặc lồng nhau!", "Xac nhan nhap lieu",
                                              MessageBoxButton.OK, MessageBoxImage.Information);
                            txtma_qs.SelectAll();
                            txtma_qs.Focus();
                            result = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during the key checks is logged and treated as a failure, so
                    // the record is not saved.
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    result = false;
                }
            }
            #endregion

            #region Check empty ten_qs
            if (txtten_qs.Text.Trim() == string.Empty && result == true)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(720, StartUp.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "Xac nhan nhap lieu",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                txtten_qs.Focus();
                result = false;
            }
            #endregion
            #region Check validate so_seri

            // The template, symbol and voucher-code rules apply only to type "1". Type "2" has its
            // own check below, and types "0" and "3" skip this block.
            string loai_hddt = txtQuyenHDDT.Text.Trim();

            if (result && loai_hddt == "1")
            {
                if (!txtloai_hd_thue.CheckLostFocus())
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(510, StartUp.SysObj, "Loại hóa đơn không hợp lệ!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
                    txtloai_hd_thue.IsFocus = true;
                    result = false;
                }

                if (string.IsNullOrEmpty(txtmau_so_hd.Text.Trim()) && result == true)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(5103, StartUp.SysObj, "Chưa vào mẫu số hóa đơn!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
                    txtmau_so_hd.Focus();
                    result = false;
                }

                if (result)
                {
                    #region Kiểm tra ký hiệu chung
                    // Under option "1", CheckKHHD tests the symbol pattern. CheckMauHD tests the
                    // template for Add and Copy, or in Edit only when mau_hd differs from OldRow.
                    if (StartUp.M_TT_AD_HDDT.Equals("1"))
                    {
                        string tu_in = "2";
                        if (loai_hddt == "2")
                            tu_in = StartUp.M_QS_MAU_TU_IN;
                        if (!CheckKHHD(txtky_hieu_mau_hd.Text.Trim(), tu_in))
                        {
                            txtky_hieu_mau_hd.Focus();
                            result = false;
                        }

                        string strmau_hd = txtmau_so_hd.Text.Trim();
                        if (StartUp.currActionTask == SmDefine.ActionTask.Copy || StartUp.currActionTask == SmDefine.ActionTask.Add
                        || (StartUp.currActionTask == SmDefine.ActionTask.Edit && !OldRow.Rows[0]["mau_hd"].ToString().Trim().Equals(txtmau_so_hd.Text.Trim())))
                            if (!CheckMauHD(strmau_hd))
                            {
                                txtmau_so_hd.Focus();
                                result = false;
                            }
                    }
                    else//Nghi dinh 68
                    {
                        // Under the other option the symbol has exactly six characters. Its first
                        // character must be C or K, characters 2 and 3 must equal the two-digit
                        // year of txtngay_qs1, and character 4 must be T, D, M or L. The last two
                        // characters are not tested here.
                        string ky_hieu = txtky_hieu_mau_hd.Text.Trim();
                        if (ky_hieu.Length != 6)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(6801, StartUp.SysObj, "Ký hiệu hóa đơn không hợp lệ!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
                            txtky_hieu_mau_hd.Focus();
                            result = false;
                        }

                        if (result)
                        {
                            string first_char = ky_hieu.Substring(0, 1);
                            if (!first_char.Equals("C") && !first_char.Equals("K"))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(6802, StartUp.SysObj, "Ký tự đầu tiên chỉ được nhập 1 trong 2 ký tự C hoặc K!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
                                txtky_hieu_mau_hd.Focus();
                                result = false;
                            }
                        }

                        if (result)
                        {
                            if (txtngay_qs1.Value == null)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(6803, StartUp.SysObj, "Chưa vào ngày bắt đầu sử dụng!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
                                txtngay_qs1.Focus();
                                result = false;
                            }
                            else
                            {
                                DateTime ngay_qs = (DateTime)txtngay_qs1.Value;
                                // Characters 2 and 3 are compared with the start date formatted as
                                // "yy", so a symbol starting "K" followed by the two-digit year of
                                // txtngay_qs1 passes this step.
                                string year_full = ky_hieu.Substring(1, 2);
                                if (!year_full.Equals(ngay_qs.ToString("yy")))
                                {
                                    TabInfor.SelectedIndex = 0;
                                    ExMessageBox.Show(6804, StartUp.SysObj, "Năm của ký hiệu hóa đơn khác với năm bắt đầu sử dụng!", "",
                                       MessageBoxButton.OK, MessageBoxImage.Information);
                                    txtky_hieu_mau_hd.Focus();
                                    result = false;
                                }
                            }
                        }

                        if (result)
                        {
                            string ky_tu = ky_hieu.Substring(3, 1);
                            string[] arr_ky_tu = { "T", "D", "M", "L" };
                            if (!arr_ky_tu.Contains(ky_tu))
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(6805, StartUp.SysObj, "Ký tự thứ 3 chỉ được nhập 1 trong 4 ký tự T hoặc D hoặc M hoặc L!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
                                txtky_hieu_mau_hd.Focus();
                                result = false;
                            }
                        }
                    }
                    #endregion
                }
                if (result)
                {
                    // A list of voucher codes comes back non-empty when any code in txtma_cts is
                    // not flagged for electronic invoices in dmct; the list is shown in the
                    // message.
                    string ma_ct_invalid = CheckMacts();
                    if (!string.IsNullOrEmpty(ma_ct_invalid))
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(5234, StartUp.SysObj, string.Format("Mã chứng từ [{0}] chưa được khai báo sử dụng hóa đơn điện tử!", ma_ct_invalid), "",
                                      MessageBoxButton.OK, MessageBoxImage.Information);
                        result = false;
                    }
                }
            }

            if (result && loai_hddt == "2")
                result = CheckValid_mau_tu_in();
            #endregion

            #region Check valid date qs
            // Fires when the date is null or has a non-empty text, and the control also reports
            // IsValueValid false.
            if (result
                && (txtngay_qs1.Value == null || (txtngay_qs1.Value != null && txtngay_qs1.Value.ToString() != ""))
                && txtngay_qs1.IsValueValid == false)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(725, StartUp.SysObj, "Ngày mở sổ không hợp lệ!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                result = false;
                txtngay_qs1.Focus();
                txtngay_qs1.SelectAll();
            }
            #endregion
            #region Check valid so_ct
            // The preview text, prefix and padding included, must fit the database length of
            // so_ct. For example, prefix "AB" with padded number "0000123" is nine characters.
            if (result && tblTransformEx.Text.ToString().Trim().Length > StartUp.SysObj.GetDatabaseFieldLength("so_ct"))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(765, StartUp.SysObj, "Độ dài số chứng từ không hợp lệ!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                result = false;
                txtso_ctEx.Focus();
                txtso_ctEx.SelectAll();
            }
            #endregion
            #endregion
            return result;
        }

        /// <summary>
        /// Checks the type "2" template. The invoice-type lookup must be valid. When called from
        /// CheckValid the type is "2", so the symbol is checked against the pattern chosen by
        /// StartUp.M_QS_MAU_TU_IN.
        /// </summary>
        private bool CheckValid_mau_tu_in()
        {
            if (!txtloai_hd_thue.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(510, StartUp.SysObj, "Loại hóa đơn không hợp lệ!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                txtloai_hd_thue.IsFocus = true;
                return false;
            }
            string strloai_hddt = txtQuyenHDDT.Text.Trim();
            string tu_in = "2";
            if (strloai_hddt == "2")
                tu_in = StartUp.M_QS_MAU_TU_IN;
            if (!CheckKHHD(txtky_hieu_mau_hd.Text, tu_in))
            {
                txtky_hieu_mau_hd.Focus();
                return false;
            }
            return true;
        }

        public string CheckMacts()
        {
            string[] ma_cts = txtma_cts.Text.Trim().Split(';');
            SqlCommand scm1 = new SqlCommand();
            string[] param_names = new string[ma_cts.Length];
            for (int i = 0; i < ma_cts.Length; i++)
            {
                param_names[i] = "@ma_ct" + i;
                scm1.Parameters.Add(param_names[i], SqlDbType.VarChar).Value = ma_cts[i];
            }
            scm1.CommandText = string.Format(@"SELECT ma_ct FROM dmct WHERE ma_ct IN ({0}) AND sd_hddt_yn != 1", string.Join(",", param_names));
            DataSet sds1 = StartUp.SysObj.ExcuteReader(scm1);
            return string.Join(",", sds1.Tables[0].Rows.Cast<DataRow>().Select(x => x["ma_ct"].ToString()).ToArray());
        }

        /// <summary>
        /// The trimmed symbol must have exactly six characters. Kinds "0" and "1" need two letters
        /// from the listed set, '/', a digit 1-9, a digit 0-9 and T or P; "AB/12T" passes and
        /// "AF/12T" fails, because F is absent. Kind "2" needs E as the last character. Any other
        /// kind passes on length alone.
        /// </summary>
        public bool CheckKHHD(string strkh_hd, string mau_tu_in)
        {
            strkh_hd = strkh_hd.Trim();
            if (strkh_hd.Length == 6)
            {
                string regularExp = "";
                switch (mau_tu_in)
                {
                    case "0"://Vat tu in                            
                    case "1":
                        regularExp = @"(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\/[1-9]{1}[0-9]{1}[t|T|p|P]{1}$)";
                        Regex vat_tu_in = new Regex(regularExp);
                        if (!vat_tu_in.IsMatch(strkh_hd))
                        {
                            ExMessageBox.Show(5401, StartUp.SysObj, "Ký hiệu hoá đơn có dạng AA/XYZ\nTrong đó:\nAA là 2 ký tự thuộc ABCDEGHKLMNPQRSTUVXY\nX là chữ số từ 1 đến 9\nY là chữ số từ 0 đến 9\nZ là T (tự in) hoặc P (in sẵn)", "Accounting Book 11.NET",
                                                          MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                        break;
                    case "2"://May tinh tien
                        regularExp = @"(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\/[1-9]{1}[0-9]{1}[e|E]{1}$)";
                        Regex may_tinh_tien = new Regex(regularExp);
                        if (!may_tinh_tien.IsMatch(strkh_hd))
                        {
                            ExMessageBox.Show(5411, StartUp.SysObj, "Ký hiệu hoá đơn có dạng AA/XYZ\nTrong đó:\nAA là 2 ký tự thuộc ABCDEGHKLMNPQRSTUVXY\nX là chữ số từ 1 đến 9\nY là chữ số từ 0 đến 9\nZ là E", "Accounting Book 11.NET",
                                                          MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(5451, StartUp.SysObj, "Ký hiệu hóa đơn không hợp lệ!", "Accounting Book 11.NET",
                                          MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The template must contain exactly one '/', and the part after it must be three
        /// characters other than "000" that parse to a non-zero integer. "XX0/001" passes, while
        /// "XX0/01" and "XX0/00A" fail. Last, the database must not report an overlapping number
        /// range.
        /// </summary>
        public bool CheckMauHD(string mau_hd)
        {
            string[] stt_mau_hd = mau_hd.Split('/');
            if (stt_mau_hd.Length != 2)
            {
                ExMessageBox.Show(5201, StartUp.SysObj, "Stt mẫu hóa đơn không hợp lệ!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            string stt = stt_mau_hd[1];
            if (stt.Length != 3 || stt == "000")
            {
                ExMessageBox.Show(5201, StartUp.SysObj, "Stt mẫu hóa đơn không hợp lệ!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            int i_stt_mau_hd = 0;
            int.TryParse(stt, out i_stt_mau_hd);
            if (i_stt_mau_hd == 0)
            {
                ExMessageBox.Show(5201, StartUp.SysObj, "Stt mẫu hóa đơn không hợp lệ!", "",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            if (CheckValidStt_mau_hd())
            {
                ExMessageBox.Show(1975, StartUp.SysObj, string.Format("Kiểm tra lại từ số, đến số của ký hiệu hóa đơn [{0}], số chứng từ khai báo bị trùng!", txtky_hieu_mau_hd.Text), "Accounting Book 11 .NET",
                              MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True means CheckValid_QSHDDT returned 1 for this template, symbol and start number,
        /// which CheckMauHD treats as a clash. txtso_ct1.Value must parse as an int, or int.Parse
        /// throws.
        /// </summary>
        private bool CheckValidStt_mau_hd()
        {
            SqlCommand scm = new SqlCommand("dbo.[CheckValid_QSHDDT]");
            scm.CommandType = CommandType.StoredProcedure;
            scm.Parameters.Add("@mau_hd", SqlDbType.NVarChar).Value = txtmau_so_hd.Text;
            scm.Parameters.Add("@so_seri", SqlDbType.NVarChar).Value = txtky_hieu_mau_hd.Text;
            scm.Parameters.Add("@so_ct1", SqlDbType.Int).Value = int.Parse(txtso_ct1.Value.ToString());

            int ret = (int)StartUp.SysObj.ExcuteScalar(scm);
            if (ret == 1)
            {
                return true;
            }
            return false;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Opens the voucher picker with the numeric type (0 when empty or not numeric) and the
        /// current key. On OK the chosen list is written to the text box and straight into ma_cts,
        /// and focus moves to the start date.
        /// </summary>
        private void btnma_cts_Click(object sender, RoutedEventArgs e)
        {
            DanhSachMaCT formdm = null;
            int loai_hddt = 0;
            if (txtQuyenHDDT.Value != null)
                int.TryParse(txtQuyenHDDT.Value.ToString(), out loai_hddt);
            formdm = new DanhSachMaCT(loai_hddt, this.txtma_qs.Text);
            formdm.strVouchers = txtma_cts.Text;
            if (formdm.ShowDialog() == true)
            {
                txtma_cts.Text = formdm.strVouchers;
                //set gia tri trong datarow
                newDataTable.Rows[0].SetField<string>("ma_cts", formdm.strVouchers);
                txtngay_qs1.Focus();
            }
        }

        /// <summary>
        /// In View mode OK only closes, with IsCancel false. Otherwise a failed CheckValid leaves
        /// the window open. After a save, currActionTask is reset and the window closes reporting
        /// success.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bool kiemtra;
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                this.IsCancel = kiemtra = false;
                StartUp.IsCancel = kiemtra;
                this.Close();
            }
            else
                if (CheckValid() == true)
                {
                    SaveNewForm();
                    StartUp.currActionTask = SmDefine.ActionTask.None;
                    this.IsCancel = kiemtra = false;
                    StartUp.IsCancel = kiemtra;
                    this.Close();
                }
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank status is restored to 1, the default used for new records.
            if (txtstatus.Text.Trim() == "") txtstatus.Value = 1;
        }

        private void txtma_qs_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_qs.Text = txtma_qs.Text.Trim();
            txtma_qs.SelectAll();
        }

        /// <summary>
        /// Every way of closing the window resets the shared action, so the next form opens from a
        /// clean state.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        private void txtstatus_GotFocus(object sender, RoutedEventArgs e)
        {
            txtstatus.SelectAll();
        }

        /// <summary>
        /// Cancel clears LastEditRow, so the caller sees no saved row.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditRow = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape with no modifier keys acts like Cancel.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditRow = null;
                Close();
            }
        }

        private void UpdateDmUserQs(string ma_qs_new, string ma_qs_old)
        {
            try
            {
                // Renames ma_qs in the table named by StartUp.sqlTableName from the old code to
                // the new one. SQL errors are logged, not thrown.
                SqlCommand scm = new SqlCommand("UPDATE " + StartUp.sqlTableName + " SET ma_qs = @ma_qs_new WHERE ma_qs = @ma_qs_old");
                scm.Parameters.Add("@ma_qs_new", SqlDbType.VarChar).Value = ma_qs_new;
                scm.Parameters.Add("@ma_qs_old", SqlDbType.VarChar).Value = ma_qs_old;
                StartUp.SysObj.ExcuteNonQuery(scm);
            }
            catch (SqlException msg)
            {
                SmErrorLib.ErrorLog.CatchMessage(msg);
            }
        }

        private void txtAppendZero_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty append-zero value falls back to "1" before the transform is rebuilt.
            if (string.IsNullOrEmpty(txtAppendZero.Text.Trim()))
                txtAppendZero.Text = "1";
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        /// <summary>
        /// Builds the "transform" format stored in the row and shows a sample in tblTransformEx
        /// using txtso_ctEx.nValue. Types other than "1" use prefix + "{0:#}" + suffix, pad with
        /// zeros to the digit count of so_ct2 when append_zero is "1", and always use seven zeros
        /// for type "2". For example, so_ct2 5000, prefix "AB", suffix "X" and sample 12 give
        /// "AB0012X". Type "1" drops prefix and suffix and gives "0000012". With no type value,
        /// nothing changes.
        /// </summary>
        public void GenTransform(string strExpr1, string strExpr2, string append_zero, decimal so_ct2)
        {
            string strExpr3 = string.Empty;
            if (txtQuyenHDDT.Value != null)
                if (!txtQuyenHDDT.Value.ToString().Equals("1"))
                {
                    // "{0:#}" prints the number without padding; a value of 0 prints as an empty
                    // string with this format.
                    strExpr3 = "{0:#}";
                    if (append_zero == "1")
                    {
                        strExpr3 = "{0:";
                        // One zero per character of so_ct2's text, so 5000 gives "{0:0000}".
                        for (int i = 0; i < so_ct2.ToString().Trim().Length; i++)
                            strExpr3 += "0";
                        strExpr3 += "}";
                    }
                    if (txtQuyenHDDT.Value.ToString().Equals("2"))
                        strExpr3 = "{0:0000000}";
                    newDataTable.Rows[0]["transform"] = strExpr1.Trim() + strExpr3 + strExpr2.Trim();
                    tblTransformEx.Text = (strExpr1.Trim() + string.Format(strExpr3, txtso_ctEx.nValue) + strExpr2.Trim());
                }
                else
                {// Hoa don ve 7 so
                    strExpr3 = "{0:0000000}";
                    if (append_zero.Equals("0"))
                        strExpr3 = "{0:#}";
                    newDataTable.Rows[0]["transform"] = strExpr3;
                    tblTransformEx.Text = string.Format(strExpr3, txtso_ctEx.nValue);
                }
        }

        private void txtExpr1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Each expression or number box rebuilds the format when it loses focus, so the stored
            // transform and its preview always follow the latest values.
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        private void txtExpr2_LostFocus(object sender, RoutedEventArgs e)
        {
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        private void txtso_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        private void txtso_ctEx_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty sample number falls back to "1" so the preview has something to format.
            if (string.IsNullOrEmpty(txtso_ctEx.Text.Trim()))
                txtso_ctEx.Text = "1";
            GenTransform(txtExpr1.Text, txtExpr2.Text, txtAppendZero.Text.Trim(), txtso_ct2.nValue);
        }

        /// <summary>
        /// On OK the picker's names go into txtusers and user_qs, and its ids into user_id_qs,
        /// which SaveNewForm later passes to SMQSPOSTDMUSERQS.
        /// </summary>
        private void btnusers_Click(object sender, RoutedEventArgs e)
        {
            DanhSachUsers formdm = null;
            formdm = new DanhSachUsers();
            formdm.strusername = txtusers.Text;
            if (formdm.ShowDialog() == true)
            {
                txtusers.Text = formdm.strusername;
                newDataTable.Rows[0].SetField<string>("user_qs", formdm.strusername);
                newDataTable.Rows[0].SetField<string>("user_id_qs", formdm.struserid);
            }
        }
        private void txtma_cts_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Forwards to the type handler so the LSX rule there reacts when the voucher list
            // changes.
            txtQuyenHDDT_TextChanged(null, null);
        }
        /// <summary>
        /// Applies the field state for the chosen type and clears or sets dependent values; a blank
        /// type becomes 0. Types "1" and "2" lock the type and invoice fields once cthhd has a row
        /// for this ma_qs with a non-empty ma_ct. Other values match no case. Every call ends by
        /// rebuilding the transform and reapplying the tab and read-only states.
        /// </summary>
        private void txtQuyenHDDT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!FormInEditMode.IsEditMode)
                return;
            if (txtQuyenHDDT.Text.Trim() == "") txtQuyenHDDT.Value = 0;
            string strloai_hddt = txtQuyenHDDT.Text.Trim();
            #region change Quyen hoa don dien tu
            switch (strloai_hddt)
            {
                case "0":
                    txtloai_hd_thue.IsReadOnly = true;
                    txtmau_so_hd.IsReadOnly = true;
                    txtky_hieu_mau_hd.IsReadOnly = true;
                    txtAppendZero.IsReadOnly = false;
                    txtloai_hd_thue.Text = string.Empty;
                    txtmau_so_hd.Text = string.Empty;
                    txtky_hieu_mau_hd.Text = string.Empty;
                    txtma_qs_hddt.Text = string.Empty;
                    txtma_qs_hddt.IsReadOnly = true;
                    // Types "0" and "3" allow up to 16 digits in the number boxes, replacing the
                    // column-based masks set in LoadForm.
                    txtso_ct1.Mask = "{double:16.0}";
                    txtso_ct2.Mask = "{double:16.0}";
                    break;
                case "1":
                    {
                        bool comqs = true;
                        SqlCommand scm = new SqlCommand("SELECT 1 FROM cthhd WHERE ma_qs = @ma_qs AND ISNULL(ma_ct,'') != ''");
                        scm.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                        DataTable dt = StartUp.SysObj.ExcuteReader(scm).Tables[0];
                        if (dt.Rows.Count > 0) comqs = false;
                        txtloai_hd_thue.IsReadOnly = false;
                        txtmau_so_hd.IsReadOnly = false;
                        txtky_hieu_mau_hd.IsReadOnly = false;
                        // Type "1" fills txtma_qs_hddt from the record key only when it is empty,
                        // so a value already entered is kept.
                        txtma_qs_hddt.Text = string.IsNullOrEmpty(txtma_qs_hddt.Text.Trim()) ? txtma_qs.Text.Trim() : txtma_qs_hddt.Text;
                        txtChkSoCt.Value = 2;
                        txtAppendZero.Value = 1;
                        txtAppendZero.IsReadOnly = true;
                        txtExpr1.Text = "";
                        txtExpr2.Text = "";
                        // Under option "2", type "1" turns off zero padding and rebuilds the
                        // transform at once, with 8-digit number boxes.
                        if (StartUp.M_TT_AD_HDDT.Equals("2"))
                        {
                            txtAppendZero.Value = 0;
                            txtAppendZero.IsReadOnly = true;
                            txtAppendZero_LostFocus(null, null);
                            txtso_ct1.Mask = "{double:8.0}";
                            txtso_ct2.Mask = "{double:8.0}";
                        }
                        if (!comqs)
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
                        bool comqs = true;
                        SqlCommand scm = new SqlCommand("SELECT 1 FROM cthhd WHERE ma_qs = @ma_qs AND ISNULL(ma_ct,'') != ''");
                        scm.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
                        DataTable dt = StartUp.SysObj.ExcuteReader(scm).Tables[0];
                        if (dt.Rows.Count > 0) comqs = false;

                        txtloai_hd_thue.IsReadOnly = false;
                        txtmau_so_hd.IsReadOnly = false;
                        txtky_hieu_mau_hd.IsReadOnly = false;
                        txtma_qs_hddt.Text = "";
                        txtChkSoCt.Value = 2;
                        txtAppendZero.Value = 1;
                        txtAppendZero.IsReadOnly = true;
                        txtExpr1.Text = "";
                        txtExpr2.Text = "";
                        // Type "2" limits the number boxes to 7 digits, matching the seven-zero
                        // format GenTransform uses for this type.
                        txtso_ct1.Mask = "{double:7.0}";
                        txtso_ct2.Mask = "{double:7.0}";
                        if (!comqs)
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
                    txtloai_hd_thue.IsReadOnly = false;
                    txtmau_so_hd.IsReadOnly = false;
                    txtky_hieu_mau_hd.IsReadOnly = false;
                    txtma_qs_hddt.Text = "";
                    txtAppendZero.IsReadOnly = false;
                    txtso_ct1.Mask = "{double:16.0}";
                    txtso_ct2.Mask = "{double:16.0}";
                    break;
            }
            #endregion
            txtso_ctEx_LostFocus(null, null);
            txtQuyenHDDT_TextChanged(null, null);
        }

        private void txtQuyenHDDT_GotFocus(object sender, RoutedEventArgs e)
        {
            txtQuyenHDDT.SelectAll();
        }
        /// <summary>
        /// Shows the lookup name in ten_loai_hd_thue when M_LAN is "V", otherwise in
        /// ten_loai_hd_thue2. Outside View mode, mau_hd is regenerated for Add, Copy, a changed
        /// type or an empty template. Under option "1" type "AB" gives "AB0/001", which passes
        /// CheckMauHD's format rules. Under the other option mau_hd takes the lookup code and
        /// so_seri gets a default, the template box is locked and the symbol is limited to six
        /// characters.
        /// </summary>
        private void txtloai_hd_thue_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtloai_hd_thue.RowResult == null) tblten_loai_hd_thue.Text = ""; else
            {
                tblten_loai_hd_thue.Text = StartUp.M_LAN.Equals("V") ? txtloai_hd_thue.RowResult["ten_loai_hd_thue"].ToString() : txtloai_hd_thue.RowResult["ten_loai_hd_thue2"].ToString();
                string strloai_hd = newDataTable.Rows[0]["loai_hd_thue"].ToString().Trim();
                string strold_loai_hd = string.Empty;
                if (OldRow != null)
                    strold_loai_hd = OldRow.Rows[0]["loai_hd_thue"].ToString().Trim();
                if (StartUp.M_TT_AD_HDDT.Equals("1"))
                {
                    if (StartUp.currActionTask == SmDefine.ActionTask.Add
                       || StartUp.currActionTask == SmDefine.ActionTask.Copy
                       || !strloai_hd.Equals(strold_loai_hd)
                       || string.IsNullOrEmpty(txtmau_so_hd.Text.Trim()))
                    {
                        if (StartUp.currActionTask != SmDefine.ActionTask.View)
                            newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + "0/001";
                    }
                }
                else
                {
                    if (StartUp.currActionTask == SmDefine.ActionTask.Add
                            || StartUp.currActionTask == SmDefine.ActionTask.Copy
                            || !strloai_hd.Equals(strold_loai_hd)
                            || string.IsNullOrEmpty(txtmau_so_hd.Text.Trim()))
                    {
                        if (StartUp.currActionTask != SmDefine.ActionTask.View)
                        {
                            newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.RowResult["loai_hd_thue"];
                            // The default symbol is "K", the current two-digit year, "T" and "YY".
                            // That is six characters and passes the length, first-character and
                            // fourth-character checks in CheckValid.
                            newDataTable.Rows[0]["so_seri"] = string.Format("{0}{1}{2}{3}", "K", DateTime.Now.ToString("yy"), "T", "YY");
                        }
                    }
                    txtmau_so_hd.IsReadOnly = true;
                    txtky_hieu_mau_hd.MaxLength = 6;
                }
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
            // The type state is reapplied before the user edits the invoice type, so the lookup's
            // read-only flag is current.
            txtQuyenHDDT_LostFocus(null, null);
        }

        private void txtma_qs_hddt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_qs_hddt.Text = txtma_qs_hddt.Text.Trim();
            txtma_qs_hddt.SelectAll();
        }

        /// <summary>
        /// Sets read-only, tab stop and AllowEmty per type without changing values, apart from
        /// txtChkSoCt. Types "0" and "3" free the expression, append-zero and txtChkSoCt boxes,
        /// while "1" and "2" lock them. Only "1" unlocks txtma_qs_hddt. Values outside "0" to "3"
        /// change nothing.
        /// </summary>
        private void txtQuyenHDDT_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (!FormInEditMode.IsEditMode)
                return;
            #region change Quyen hoa don dien tu       
            string[] strMacts = txtma_cts.Text.Trim().Split(';');
            string strloai_hddt = txtQuyenHDDT.Text.Trim();
            switch (strloai_hddt)
            {
                /*Quyen nhieu */
                case "0":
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
                    // A voucher list that contains the code "LSX" forces txtChkSoCt to "2" and
                    // locks it, even though this type otherwise leaves it editable.
                    if (strMacts.Any(x => x == "LSX"))
                    {
                        txtChkSoCt.Text = "2";
                        txtChkSoCt.IsReadOnly = true;
                    }
                    break;
                /*Quyen HDDT*/
                case "1":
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
                    break;
                case "2":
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
                    break;
                case "3":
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
                    if (strMacts.Any(x => x == "LSX"))
                    {
                        txtChkSoCt.Text = "2";
                        txtChkSoCt.IsReadOnly = true;
                    }
                    break;
            }
            #endregion
        }
    }
}

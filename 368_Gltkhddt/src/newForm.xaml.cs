/*
 * Edits one record of an e-invoice connection table in a window whose behaviour is driven by the
 * static StartUp.currActionTask (AddNew, Edit, View or Copy). On load it sizes the text boxes from
 * column metadata and fills the service combo from StartUp.tbncc. It then builds a one-row
 * DataTable for the task and binds both grids to it. OK runs CheckValid and then SaveData, which
 * encodes the three password boxes by service code, stamps audit columns, updates or inserts the
 * row, and publishes the table through StartUp.LastEditTable. Resetting currActionTask to None
 * after a save is what stops FormList_Closed from rolling back a generated code.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;

namespace Gltk_hddt
{
    public partial class newForm
    {
        /// <summary>
        ///     The edit mode binding object
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        ///     The new data table
        /// </summary>
        private DataTable newDataTable = new DataTable();

        /// <summary>
        ///     The old row
        /// </summary>
        private DataTable OldRow = null;

        /// <summary>
        ///     Initializes a new instance of the <see cref="newForm" /> class.
        /// </summary>
        public newForm()
        {
            // Must run before the lines below, which reach named controls such as ConfirmGV and
            // resources that the markup creates.
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            // Kept so EnableEditMode can flip the same shared resource object later.
            FormInEditMode = (EditModeBindingObject) FindResource("IsInEditMode");
            // View mode gets a single confirm button; newForm_Loaded sets this again in its View
            // branch.
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1; // was DefineEnum.EConfirmButtonType.OkEx (one button)
        }

        /// <summary>
        ///     Loads the form.
        /// </summary>
        private void LoadForm()
        {
            // Column metadata of the view, so each text box's MaxLength matches its column width
            // and typed text fits the column.
            var dtMetadata = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableView);

            txtma_kn.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtMetadata, "ma_kn");
            txtten_kn.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtMetadata, "ten_kn");
            txtten_kn2.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtMetadata, "ten_kn2");
            txtten_tk.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtMetadata, "ten_tk");
            txturl_hddt1.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtMetadata, "url_hddt1");
            txturl_hddt2.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtMetadata, "url_hddt2");
            txtten_tk_hddt.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtMetadata, "ten_tk_hddt");
            txtuser_hddt.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtMetadata, "user_hddt");
            // These three boxes take a fixed limit instead of a metadata length, since what is
            // stored is their encoded form.
            txtmk_tk.MaxLength = txtmk_tk_hddt.MaxLength = txtpass_hddt.MaxLength = 48;

            // Each provider row becomes a combo item whose value is ma_ncc; SaveData later copies
            // the selected value into dich_vu_hddt.
            foreach (DataRow row in StartUp.tbncc.Rows)
            {
                var x = new ExComboBoxDataItem();
                // Language "V" shows ten_ncc; any other language shows ten_ncc2.
                x.DisplayText = StartupBase.M_LAN.Equals("V") ? row["ten_ncc"].ToString() : row["ten_ncc2"].ToString();
                x.Value = row["ma_ncc"].ToString();
                txtdich_vu_hddt.ItemsProvider.Items.Add(x);
            }
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        /// <summary>
        ///     Handles the Loaded event of the newForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs first so txtma_kn.MaxLength is already set when the AddNew and Copy branches
            // compare a generated code's length against it.
            LoadForm();

            // Finds the key box by name; for example, a key column ma_kn gives the control name
            // txtma_kn.
            var firstControl = SysFunc.FindChild<System.Windows.Controls.TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (firstControl != null)
            {
                firstControl.SelectAll();
                firstControl.Focus();
            }
            else
            {
                System.Diagnostics.Debug.Write("Findchild not found");
            }

            switch (StartUp.currActionTask)
            {
                case ActionTask.AddNew:
                    try
                    {
                        // Queued at Background priority, so it runs after this handler finishes
                        // and overrides the focus set above.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            txtma_kn.Focus();
                        }));

                        int checkMADM = StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "'" + " and  increase_type = " + 2).Length;
                        DataTable dtMADMInfo = StartupBase.SysObj.DmdmInfo;

                        // GetRow supplies a table with the view's columns, so NewRow gets every
                        // column the bindings and SaveData use.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow row = newDataTable.NewRow();

                        // With M_AUTO_LIST_NUM set to "1", a key is generated. IncreaseCode is
                        // tried first when this table has an increase_type 2 entry, and GetNewMadm
                        // is the fallback. For example, a 12-character IncreaseCode result with a
                        // MaxLength of 10 is discarded and GetNewMadm is used instead.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "'" + " and  increase_type = " + 2).Length > 0)
                            {
                                string madm = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableUpdateName);
                                if (!string.IsNullOrEmpty(madm) && madm.Length <= txtma_kn.MaxLength)
                                    row[StartUp.SqlTableKey] = madm;
                            }

                            // In a new row the key column is DBNull, whose ToString is empty, so
                            // the fallback runs unless IncreaseCode filled the key.
                            if (string.IsNullOrEmpty(row[StartUp.SqlTableKey].ToString().Trim()))
                                row[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                        // Gán thông tin
                        row["status"] = "1";
                        // ma_dvcs is filled from the current unit only when StartUp.Parameter is
                        // "1".
                        if (StartUp.Parameter == "1")
                            row["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs.ToString();

                        // Queued, so it runs after DataContext is assigned at the end of this
                        // handler and the binding does not overwrite the default selection.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // Mặc định chọn ComboBox Dịch vụ FAST
                            txtdich_vu_hddt.SelectedIndex = 0;
                        }));

                        // The row is added only after its defaults are set, so the grids bind to a
                        // complete row.
                        newDataTable.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged, and the handler still binds whatever newDataTable
                        // holds at that point.
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
                    try
                    {
                        // The key cannot be changed while editing an existing record.
                        txtma_kn.IsReadOnly = true;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => txtten_kn.Focus()));

                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // A copy of the original values, passed to updateRowInDatabaseByKey in
                            // SaveData. If the view returned no rows, OldRow stays null and
                            // SaveData skips the update.
                            OldRow = newDataTable.Copy();
                        }

                        // The key parameter is named after the key column, so the stored procedure
                        // receives both the table code and the current key value.
                        var cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        // The cast assumes the procedure returns an integer scalar.
                        var numUsed = (int) StartupBase.SysObj.ExcuteScalar(cmd);

                        // When the count is zero or less, the key box becomes read-only and focus
                        // moves to the box named "txt" plus SqlTableObjectName.
                        if (numUsed <= 0)
                        {
                            if (firstControl != null) firstControl.IsReadOnly = true;
                            var leftDataBox = SysFunc.FindChild<System.Windows.Controls.TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                            if (leftDataBox != null)
                            {
                                leftDataBox.SelectAll();
                                leftDataBox.Focus();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // In view mode the password boxes are disabled, so stored values cannot be
                        // edited.
                        txtpass_hddt.IsEnabled = false;
                        txtmk_tk.IsEnabled = false;
                        txtmk_tk_hddt.IsEnabled = false;

                        // Cleared so a view session never leaves an edited table behind.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1; // was DefineEnum.EConfirmButtonType.OkEx (one button)
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Copy:
                    try
                    {

                        // The copied source row is reused as the new record; Rows[0] requires
                        // GetRow to return at least one row.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            // IncreaseCode is called here only when a current key exists. If
                            // auto-numbering is off, the copied key is kept, and CheckValid's
                            // duplicate check rejects it until the user changes it.
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "'" + " and  increase_type = " + 2).Length > 0)
                            {
                                string madm = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableUpdateName);
                                if (!string.IsNullOrEmpty(madm) && madm.Length <= txtma_kn.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = madm;
                            }

                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                        // Gán thông tin
                        newDataTable.Rows[0]["status"] = "1";
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
            }

            // Binding
            gridMain.DataContext = gridMainB.DataContext = newDataTable;
        }

        /// <summary>
        ///     Saves the data.
        /// </summary>
        private void SaveData()
        {
            // Cleared first, so the early return for View leaves no table published.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;

            // Commits the binding edits into the row; the values written below are the row's
            // current values.
            newDataTable.AcceptChanges();

            // Get User Info
            var userCreated = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            var useNameCreated = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            // Lấy option Hóa đơn điện tử
            var M_SD_HDDT = (string) StartupBase.SysObj.GetOption("M_SD_HDDT");

            // Set data string
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, "tkhddt", ref newDataTable);

            // Data từ app encrypt riêng.
            if (newDataTable.Rows[0]["dich_vu_hddt"].ToString().Equals("2") ||
                newDataTable.Rows[0]["dich_vu_hddt"].ToString().Equals("3") ||
               (newDataTable.Rows[0]["dich_vu_hddt"].ToString().Equals("1") && StartUp.M_SD_TOKEN.Equals("0") && StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2")) ||
                newDataTable.Rows[0]["dich_vu_hddt"].ToString().Equals("7") || newDataTable.Rows[0]["dich_vu_hddt"].ToString().Equals("5") ||
                StartUp.M_SD_TOKEN.Equals("1"))
            {
                newDataTable.Rows[0]["mk_tk"] = FA11Einvoice.InvoiceFunc.Encrypt(txtmk_tk.Password);
                newDataTable.Rows[0]["mk_tk_hddt"] = FA11Einvoice.InvoiceFunc.Encrypt(txtmk_tk_hddt.Password);
                newDataTable.Rows[0]["pass_hddt"] = FA11Einvoice.InvoiceFunc.Encrypt(txtpass_hddt.Password);
            }

            // Data từ app FAST
            if (newDataTable.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
            {
                newDataTable.Rows[0]["mk_tk"] = FA11Einvoice.InvoiceFunc.EncodeFastPassword(txtmk_tk.Password);
                newDataTable.Rows[0]["mk_tk_hddt"] = FA11Einvoice.InvoiceFunc.EncodeFastPassword(txtmk_tk_hddt.Password);
                newDataTable.Rows[0]["pass_hddt"] = FA11Einvoice.InvoiceFunc.EncodeFastPassword(txtpass_hddt.Password);
            }

            switch (StartUp.currActionTask)
            {
                // Edit refreshes only the last-change stamps, and the database is updated only
                // when OldRow was captured on load.
                case ActionTask.Edit:
                    newDataTable.Rows[0]["date"] = DateTime.Now;
                    newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id"] = userCreated;
                    newDataTable.Rows[0]["user_name"] = useNameCreated;

                    if (OldRow != null)
                    {
                        LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableUpdateName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                    }

                    break;
                // AddNew and Copy stamp both the last-change and the creation columns, then insert
                // a new row.
                default:
                    newDataTable.Rows[0]["date"] = DateTime.Now;
                    newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id"] = userCreated;
                    newDataTable.Rows[0]["user_name"] = useNameCreated;

                    newDataTable.Rows[0]["date0"] = DateTime.Now;
                    newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                    newDataTable.Rows[0]["user_id0"] = userCreated;
                    newDataTable.Rows[0]["user_name0"] = useNameCreated;
                    // The combo's value overrides whatever the binding stored. With the default
                    // index 0, this is the first tbncc row's ma_ncc.
                    newDataTable.Rows[0]["dich_vu_hddt"] = txtdich_vu_hddt.Value.ToString();

                    LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableUpdateName, newDataTable.Rows[0], StartupBase.SysObj);
                    break;
            }

            // Gọi hàm khai Token
            if (txtmk_tk.Password.Trim() != string.Empty && txtmk_tk_hddt.Password.Trim() != string.Empty && txtpass_hddt.Password.Trim() != string.Empty)
            {
                if (newDataTable.Rows[0]["dich_vu_hddt"].ToString().Equals("1"))
                {
                    if (StartUp.M_SD_TOKEN.Equals("0") && StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                    {
                        var dataInfo = FA11Einvoice.EInvoice.Info(txtma_kn.Text.Trim(), txtmk_tk.Password.Trim(), txtmk_tk_hddt.Password.Trim(), txtpass_hddt.Password.Trim());
                        StartupBase.SysObj.ExcuteNonQuery(dataInfo);
                    }
                }
            }

            // Published only after a completed save, so callers see a table only on success.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        ///     Checks the valid.
        /// </summary>
        /// <returns></returns>
        private bool CheckValid()
        {
            // Each field check returns false at the first failure, after switching to the first
            // tab, showing a message and focusing the field. Only the final usage check goes
            // through flag.
            var flag = true;

            if (txtma_kn.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3020, StartupBase.SysObj, "Chưa vào mã kết nối!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_kn.Focus();
                return false;
            }

            // AddNew and Copy reject any existing row with this code. Edit allows one match, the
            // record itself. For example, an edit that finds one row passes, and an edit that
            // finds two rows fails.
            if (txtma_kn.Text.Trim() != string.Empty)
            {
                var cmd = new SqlCommand("select * from " + StartUp.sqlTableUpdateName + " where ma_kn = @ma_kn");
                cmd.Parameters.Add("@ma_kn", SqlDbType.Char).Value = txtma_kn.Text.Trim();
                DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                if ((StartUp.currActionTask != ActionTask.Edit && dt.Rows.Count > 0) || (StartUp.currActionTask == ActionTask.Edit && dt.Rows.Count > 1))
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3030, StartupBase.SysObj, "Mã kết nối này đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_kn.Focus();
                    return false;
                }
            }

            if (txtten_kn.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3021, StartupBase.SysObj, "Chưa vào tên kết nối!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_kn.Focus();
                return false;
            }

            // If all eight connection fields are empty, the group is skipped. txturl_hddt3 is not
            // among them, so it is checked only when another field is filled.
            if(txtten_tk.Text.Trim() == string.Empty && txtmk_tk.Password.Trim() == string.Empty && txturl_hddt1.Text.Trim() == string.Empty
               && txturl_hddt2.Text.Trim() == string.Empty && txtten_tk_hddt.Text.Trim() == string.Empty
               && txtmk_tk_hddt.Password.Trim() == string.Empty && txtuser_hddt.Text.Trim() == string.Empty
               && txtpass_hddt.Password.Trim() == string.Empty)
            {
                flag = true;
            }
            else
            {
                if (txtten_tk.Text.Trim() == string.Empty)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3000, StartupBase.SysObj, "Chưa vào tài khoản dịch vụ FAST!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtten_tk.Focus();
                    return false;
                }

                // An empty mk_tk is accepted only when both mk_tk_hddt and pass_hddt are filled.
                // For example, mk_tk empty with pass_hddt empty fails here.
                if (txtmk_tk.Password.Trim() == string.Empty)
                {
                    if (txtmk_tk_hddt.Password.Trim() == string.Empty || txtpass_hddt.Password.Trim() == string.Empty)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(3010, StartupBase.SysObj, "Chưa vào khóa bảo mật!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtmk_tk.Focus();
                        return false;
                    }
                }

                if (txturl_hddt1.Text.Trim() == string.Empty)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3011, StartupBase.SysObj, "Chưa vào liên kết dịch vụ HĐĐT 1!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txturl_hddt1.Focus();
                    return false;
                }

                if (txturl_hddt2.Text.Trim() == string.Empty)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3012, StartupBase.SysObj, "Chưa vào liên kết dịch vụ HĐĐT 2!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txturl_hddt2.Focus();
                    return false;
                }

                if (txturl_hddt3.Text.Trim() == string.Empty)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3033, StartupBase.SysObj, "Chưa vào liên kết dịch vụ HĐĐT 3!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txturl_hddt3.Focus();
                    return false;
                }

                if (txtten_tk_hddt.Text.Trim() == string.Empty)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3013, StartupBase.SysObj, "Chưa vào tài khoản dịch vụ HĐĐT!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtten_tk_hddt.Focus();
                    return false;
                }

                // An empty mk_tk_hddt is accepted only when both mk_tk and pass_hddt are filled.
                if (txtmk_tk_hddt.Password.Trim() == string.Empty)
                {
                    if (txtmk_tk.Password.Trim() == string.Empty || txtpass_hddt.Password.Trim() == string.Empty)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(3014, StartupBase.SysObj, "Chưa vào mật khẩu dịch vụ HĐĐT!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtmk_tk_hddt.Focus();
                        return false;
                    }
                }

                if (txtuser_hddt.Text.Trim() == string.Empty)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3015, StartupBase.SysObj, "Chưa vào tài khoản người dùng HĐĐT!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtuser_hddt.Focus();
                    return false;
                }

                if (txtpass_hddt.Password.Trim() == string.Empty)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3016, StartupBase.SysObj, "Chưa vào mật khẩu người dùng HĐĐT!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtpass_hddt.Focus();
                    return false;
                }
            }

            // An edit is refused when tkhddtdv already has rows for the current key. This runs
            // only after every field check has passed, and a SqlException also yields false.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                try
                {
                    var cmd1 = new SqlCommand(string.Format("SELECT * FROM {0} WHERE {1} = @{1}", "tkhddtdv", StartUp.SqlTableKey));
                    cmd1.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                    DataTable dt1 = StartupBase.SysObj.ExcuteReader(cmd1).Tables[0];
                    if (dt1.Rows.Count != 0)
                    {
                        ExMessageBox.Show(4000, StartupBase.SysObj, "Đã có phát sinh không được sửa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                    }
                }
                catch (SqlException ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        ///     Enables the edit mode.
        /// </summary>
        /// <param name="isEditMode">if set to <c>true</c> [is edit mode].</param>
        public void EnableEditMode(bool isEditMode)
        {
            // Public entry that toggles the shared IsInEditMode object fetched in the constructor.
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// Handles the OnOk event of the ConfirmGridView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View closes without validation or saving.
            if (StartUp.currActionTask == ActionTask.View)
            {
                Close();
                return;
            }

            if (CheckValid())
            {
                SaveData();
                // Reset before Close, so FormList_Closed does not roll back the generated code for
                // a saved record.
                StartUp.currActionTask = ActionTask.None;
                Close();
            }
        }

        /// <summary>
        /// Handles the Closed event of the FormList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void FormList_Closed(object sender, EventArgs e)
        {
            // Any close while a task is still set, such as Escape, the window's close button or OK
            // in view mode, rolls back the code reserved for this table.
            if (StartUp.currActionTask != ActionTask.None)
            {
                SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);
            }
            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Handles the OnCancel event of the ConfirmGV control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel releases the reserved code and clears LastEditTable, so no edited table is
            // published.
            SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            Close();
        }

        /// <summary>
        /// Handles the PreviewKeyUp event of the FormList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape closes the window; with any modifier held, the key is ignored
            // here.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }
    }
}

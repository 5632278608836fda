/*
 * Edits one group record through a dialog bound to a one-row DataTable. On load the row is fetched
 * according to StartUp.currActionTask: Add appends a blank row, Edit keeps a pre-edit copy, and
 * Copy, Delete and View load the stored row, while the old type and code come from the split key.
 * OK runs validateInput and then saveCustomer, which stamps audit fields, updates by the old key
 * or inserts, and publishes the table in StartUp.LastEditTable. Cancel and Escape clear that table
 * and close. All shared state is held in static StartUp and StartupBase members, so these must be
 * set before the form loads.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JalroTra;
using LordeVik;
using SmDefine;
using LorlaNor;
using SmErrorLib;

namespace Covvnhvv
{
    /// <summary>
    /// Interaction logic for frmNhvv.xaml
    /// </summary>
    public partial class FrmNhvv : FormList
    {
        /// <summary>
        /// Looked up by the key "IsInEditMode" in the constructor; EnableEditMode sets its flag.
        /// </summary>
        EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Filled on load by splitting StartUp's ';'-separated key strings; index 0 is the type and
        /// index 1 the code, so a key "2;AB" gives "2" and "AB".
        /// </summary>
        string[] OldKeyValue = new string[2];
        string[] OldKeyCol = new string[2];

        /// <summary>
        /// Type and code as loaded, compared in validateInput to tell whether an Edit changed the
        /// key; both stay empty in Add.
        /// </summary>
        string strOldLoai_nh = string.Empty;
        string strOldMa_nh = string.Empty;


        /// <summary>
        /// Table the grid binds to; saveCustomer reads and writes only its first row.
        /// </summary>
        DataTable tempDatatable = new DataTable();
        /// <summary>
        /// Pre-edit copy of the row. The update is keyed by it, so a changed type or code still
        /// finds the stored row. If it stays null, an Edit writes nothing.
        /// </summary>
        DataTable OldRow = null;
        public FrmNhvv()
        {
            InitializeComponent();

            BindingSysObj = JalroTra.StartupBase.SysObj;
            Loaded += FrmNhvv_Loaded;

            // FindResource throws when the key is not found, so the form's resources must define
            // IsInEditMode.
            FormInEditMode = (EditModeBindingObject) FindResource("IsInEditMode");

            SysFunc.LoadIcon(this);
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;

        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void FrmNhvv_Loaded(object sender, RoutedEventArgs e)
        {
            // Limits typing in the three boxes to the column lengths of StartUp.SqlTableName.
            DataTable tbl = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.SqlTableName);
            txtma_nh.MaxLength = ListFunc.GetLengthColumn(tbl, "ma_nh");
            txtten_nh.MaxLength = ListFunc.GetLengthColumn(tbl, "ten_nh");
            txtten_nh2.MaxLength = ListFunc.GetLengthColumn(tbl, "ten_nh2");

            DisplayLanguage = JalroTra.StartupBase.M_LAN;

            // Edit, Copy, Delete and View read index 1, so the current key needs two parts;
            // otherwise the access throws inside their try blocks and is only logged.
            OldKeyCol = StartUp.SqlTableKey.Split(';');
            OldKeyValue = StartUp.currSqlTableKey.Split(';');
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);

            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // The fetched table supplies the columns; a new row is appended and its
                        // type preset from StartUp.loai_nh.
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow templocalRow = tempDatatable.NewRow();
                        tempDatatable.Rows.Add(templocalRow);
                        templocalRow["loai_nh"] = StartUp.loai_nh;
                    }
                    catch (Exception exception)
                    {
                        ErrorLog.CatchMessage(exception);
                    }

                    SetElementFocus(txtma_nh);
                    break;

                case ActionTask.Edit:
                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        if (tempDatatable.Rows.Count > 0)
                        {
                            // Copied only when a row came back, so an empty fetch leaves OldRow
                            // null.
                            OldRow = tempDatatable.Copy();
                        }
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                        // int.Parse throws on a non-numeric old type, which is caught and logged.
                        // When the check reports true for the old key, type and code become
                        // read-only and focus goes to the name; otherwise the code box takes
                        // focus.
                        if (StartUp.CheckExisVVMaNHVV(int.Parse(OldKeyValue[0]), OldKeyValue[1]))
                        {
                            txtloai_nh.IsReadOnly = true;
                            txtma_nh.IsReadOnly = true;
                            SetElementFocus(txtten_nh);
                        }
                        else
                            SetElementFocus(txtma_nh);
                    }
                    catch (Exception exception)
                    {
                        ErrorLog.CatchMessage(exception);
                    }
                    break;

                case ActionTask.Copy:
                case ActionTask.Delete:
                case ActionTask.View:
                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        // The loaded type is overwritten with StartUp.loai_nh; an empty table
                        // throws at Rows[0] and is only logged.
                        tempDatatable.Rows[0]["loai_nh"] = StartUp.loai_nh;
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                    }
                    catch (Exception exception)
                    {
                        ErrorLog.CatchMessage(exception);
                    }

                    if (StartUp.currActionTask == ActionTask.Copy)
                        SetElementFocus(txtma_nh);
                    break;

            }
            // Bound after the switch, so a failed load still binds the grid to whatever table was
            // fetched, or to the initial empty one.
            gridMain.DataContext = tempDatatable;
        }

        private void SetElementFocus(UIElement element)
        {
            // A separate thread waits half a second and posts Focus back to the UI thread at
            // Background priority, so focus is applied after Loaded has finished and the
            // DataContext is bound. Focus has to run through the Dispatcher because WPF elements
            // belong to their own thread.
            var focusthread = new System.Threading.Thread(x =>
            {
                System.Threading.Thread.Sleep(500);
                Dispatcher.BeginInvoke(new Action(() => { ((UIElement)x).Focus(); }), DispatcherPriority.Background);
            });

            focusthread.Start(element);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each showing a message and focusing
        /// the field: empty type, type not all digits, empty code, empty name, type or code longer
        /// than its sqlTableView column, code containing characters reported by CheckInValidCode,
        /// and finally a duplicate lookup for Add, Copy and Edit only.
        /// </summary>
        public bool validateInput()
        {
            DataTable tbl = null;
            tbl = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableView);
            // The whole trimmed text must be one or more digits: "12" passes, while "1a" and "-1"
            // fail.
            const string pattern = "^\\d+$";
            var reg1 = new System.Text.RegularExpressions.Regex(pattern);

            if (txtloai_nh.Text.Trim() == string.Empty)
            {
                ExMessageBox.Show(3925, StartupBase.SysObj, "Loại nhóm không được rỗng!",
                    "Ledgerly 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
               txtloai_nh.Focus();
                return false;
            }

            if (!reg1.IsMatch(txtloai_nh.Text.Trim().ToString()))
            {
                ExMessageBox.Show(3930, StartupBase.SysObj, "Loại nhóm phải là số!",
                    "Ledgerly 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_nh.Focus();
                return false;
            }

            if (txtma_nh.Text.Trim().ToString() == string.Empty)
            {
                ExMessageBox.Show(3935, StartupBase.SysObj, "Mã nhóm không được rỗng!",
                    "Ledgerly 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                return false;
            }

            if (txtten_nh.Text.Trim().ToString() == string.Empty)
            {
                ExMessageBox.Show(3940, StartupBase.SysObj, "Tên nhóm không được rỗng!",
                    "Ledgerly 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_nh.Focus();
                return false;
            }

            // Compares the trimmed text length with the column length: if the length is 3, "1234"
            // fails and "123" passes.
            int phanle = ListFunc.GetLengthColumn(tbl, "loai_nh");
            if (txtloai_nh.Text.Trim().Length > phanle)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(3945, StartupBase.SysObj, "Chiều dài loại nhóm không được lớn hơn [" + phanle + "] ký tự!",
                    "Ledgerly 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtloai_nh.SelectAll();
                txtloai_nh.Focus();
                return false;
            }
            int phanma = ListFunc.GetLengthColumn(tbl, "ma_nh");
            if (txtma_nh.Text.Trim().Length > phanma)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(3950, StartupBase.SysObj, "Chiều dài mã nhóm không được lớn hơn [" + phanma + "] ký tự!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.SelectAll();
                txtma_nh.Focus();
                return false;
            }

            string chuoiky_tukbiet = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_nh.Text.Trim());
            // A non-empty result lists the characters that are not allowed, and that list is shown
            // in the message.
            if (chuoiky_tukbiet != "")
            {
                ExMessageBox.Show(3952, StartupBase.SysObj, "Mã không được chứa các ký tự [" + chuoiky_tukbiet + "]!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                txtma_nh.SelectAll();
                return false;
            }

            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy || StartUp.currActionTask == ActionTask.Edit)
            {
                try
                {
                    // An Edit that keeps its type and code would match its own row, so the
                    // lookup is skipped.
                    if (txtloai_nh.Text.Trim().ToString() == strOldLoai_nh.Trim()
                        && txtma_nh.Text.Trim().ToString() == strOldMa_nh.Trim()
                        && StartUp.currActionTask == ActionTask.Edit)
                    {
                        return true;
                    }

                    SqlCommand sql1;
                    // The match needs both code and type, so the same code under another type is
                    // not a duplicate. The table name is concatenated; both values are passed as
                    // parameters.
                    sql1 = new SqlCommand("Select * From " + StartUp.SqlTableName + " where ma_nh=@ma_nh and loai_nh=@loai_nh");
                    // A digit string too large for int throws here; the catch below logs it and
                    // returns false.
                    sql1.Parameters.Add("@loai_nh", SqlDbType.Int).Value = int.Parse(txtloai_nh.Text.Trim().ToString());
                    sql1.Parameters.Add("@ma_nh", SqlDbType.Char).Value = txtma_nh.Text.Trim().ToString();
                    DataTable tblData = StartupBase.SysObj.ExcuteReader(sql1).Tables[0];
                    if (tblData.Rows.Count > 0)
                    {
                        ExMessageBox.Show(3955, StartupBase.SysObj, "Mã nhóm đã có!",
                            "Ledgerly 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtloai_nh.Focus();
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    ErrorLog.CatchMessage(exception);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Edit stamps the modification date, time and user on row 0 and updates the stored row
        /// matched by the pre-edit copy. All other actions also stamp the creation fields ending in
        /// 0 and insert row 0 as a new record.
        /// </summary>
        public void saveCustomer()
        {
            // Cleared first, so View, or an exception before the end, leaves it null for the
            // caller.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            DataTable lastEditObjectTable = null;
            // Throws if UserInfo has no rows, and this happens before anything is written.
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // The search column is recomputed from the current values only when the table has one.
            if (tempDatatable.Columns.Contains("search")) SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.SqlTableName, ref tempDatatable);
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                tempDatatable.Rows[0].SetField("date", DateTime.Now.Date);
                // Time is stored as a 24-hour "HH:mm:ss" string, for example "14:05:09", and the
                // date as today at midnight.
                tempDatatable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                tempDatatable.Rows[0].SetField("user_id", StartUp.M_User_Id);
                tempDatatable.Rows[0]["user_name"] = user_name;
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], tempDatatable.Rows[0], StartupBase.SysObj);
                }
                lastEditObjectTable = tempDatatable;

            }
            else
            {
                tempDatatable.Rows[0].SetField("date", DateTime.Now.Date);
                tempDatatable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                tempDatatable.Rows[0].SetField("user_id", StartUp.M_User_Id);
                tempDatatable.Rows[0]["user_name"] = user_name;

                tempDatatable.Rows[0].SetField("date0", DateTime.Now.Date);
                tempDatatable.Rows[0].SetField("time0", DateTime.Now.ToString("HH:mm:ss"));
                tempDatatable.Rows[0].SetField("user_id0", StartUp.M_User_Id);
                tempDatatable.Rows[0]["user_name0"] = user_name;

                ListFunc.inserRowInDataBase(StartUp.SqlTableName, tempDatatable.Rows[0], StartupBase.SysObj);
                lastEditObjectTable = tempDatatable;

            }
            // Set only after a successful write path; a throw above leaves it null.
            StartUp.LastEditTable = lastEditObjectTable;
        }

        /// <summary>
        /// On a failed validation the form stays open. After a save, currActionTask is reset to
        /// None before the window closes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (validateInput())
            {
                saveCustomer();
                StartUp.currActionTask = ActionTask.None;
                Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Clears the result, so a cancelled form leaves nothing in LastEditTable.
            StartUp.LastEditTable = null;
            Close();
        }

        private void txtma_nh_GotFocus(object sender, RoutedEventArgs e)
        {
            // The code is trimmed when the box gains focus and upper-cased when it loses focus, so
            // "ab" typed and left becomes "AB" before validation and the duplicate lookup.
            txtma_nh.Text = txtma_nh.Text.Trim().ToString();
        }

        private void txtma_nh_LostFocus(object sender, RoutedEventArgs e)
        {
            txtma_nh.Text = txtma_nh.Text.ToUpper().ToString();
        }

        #region Event Handlers
        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a bare Escape closes; any held modifier key makes the handler ignore it.
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None) return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    StartUp.LastEditTable = null;
                    Close();
                    break;
            }
        }
        #endregion

    }
}

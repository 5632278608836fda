/*
 * Edit window for one record holding a currency code, year, period and exchange rate, opened in
 * the mode held by StartUp.currActionTask. On load it fills a one-row DataTable from
 * StartUp.GetRow, adding a blank row for Add and keeping an old copy and old key parts for Edit,
 * and binds it to gridMain. OK runs validateInput, then saveCustomer. saveCustomer stamps audit
 * columns and either updates by key (Edit) or inserts (Add and Copy). StartUp.LastEditTable
 * carries the saved table back to the caller and is cleared on cancel, Escape, View or failure.
 * Closing resets currActionTask to None.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using LorlaNor;
using SmDefine;
using SmErrorLib;
using LordeVik;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;

namespace CATGNTCL
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Resource object whose IsEditMode flag is shared through the window's resources, so
        /// flipping it through EnableEditMode reaches every binding that uses it.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        public newForm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            SysFunc.LoadIcon(this);
            // In View mode the confirm bar offers only a Close button (ButtonType 1).
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;
            // The rate editor's display format comes from the system option M_IP_TY_GIA.
            txtty_gia.Format = BindingSysObj.GetOption("M_IP_TY_GIA").ToString();
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private string[] OldKeyValue = new string[2];
        private string[] OldKeyCol = new string[2];
        /// <summary>
        /// Old currency code, year and period from currSqlTableKey, set in Edit and Copy;
        /// validateInput compares them with the typed values.
        /// </summary>
        string strOldMant = string.Empty;
        string strOldNam = string.Empty;
        string strOldKy = string.Empty;

        /// <summary>
        /// The bound record. saveCustomer reads and writes only Rows[0], so that row is the one
        /// saved.
        /// </summary>
        DataTable tempDatatable = new DataTable();
        /// <summary>
        /// Snapshot of the row before editing; it stays null unless Edit loaded at least one row,
        /// and then the update is skipped.
        /// </summary>
        DataTable OldRow = null;

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable sqlTable = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.SqlTableName);
            DisplayLanguage = StartupBase.M_LAN;

            OldKeyCol = StartUp.SqlTableKey.Split(new Char[] { ';' });
            // Key values arrive as one ';'-separated string. Edit and Copy read three parts, so
            // fewer than three throws IndexOutOfRangeException, which lands in that case's catch.
            OldKeyValue = StartUp.currSqlTableKey.Split(new Char[] { ';' });

            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:

                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);

                        // Add starts from the table's columns with an empty new row for the user
                        // to fill.
                        DataRow row = tempDatatable.NewRow();

                        tempDatatable.Rows.Add(row);
                        txtma_nt.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;


                case ActionTask.Edit:
                    try
                    {

                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);

                        // Copy of the loaded data, taken before any binding can change
                        // tempDatatable.
                        if (tempDatatable.Rows.Count > 0)
                        {
                            //save old data
                            OldRow = tempDatatable.Copy();
                        }

                        strOldMant = OldKeyValue[0];
                        strOldNam = OldKeyValue[1];
                        strOldKy = OldKeyValue[2];
                        //focus
                        txtma_nt.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;


                case ActionTask.View:

                    // View mode is read-only; clearing this means nothing is reported back as
                    // edited.
                    StartUp.LastEditTable = null;

                    tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                    ConfirmGV.ButtonType = 1;
                    break;

                // Copy keeps the loaded row as it is; because currActionTask is not Edit,
                // saveCustomer later inserts it as a new record.
                case ActionTask.Copy:
                    try
                    {

                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        strOldMant = OldKeyValue[0];
                        strOldNam = OldKeyValue[1];
                        strOldKy = OldKeyValue[2];
                        //focus
                        txtma_nt.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                default:
                    break;
            }
            // Controls bind through this table in every mode, including when a case's catch left
            // it unfilled.
            gridMain.DataContext = tempDatatable;
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        /// <summary>
        /// Checks run in order, and the okFormData guard makes the first failure the only one
        /// reported. Each failure selects the first tab, shows its message and focuses the field.
        /// An empty code returns at once.
        /// </summary>
        public bool validateInput()
        {

            bool okFormData = true;

            if (txtma_nt.Text.Trim() == string.Empty && okFormData)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(1150, StartupBase.SysObj, "Mã ngoại tệ không hợp lệ!",
                   "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nt.IsFocus = true;
                return false;
            }

            if (okFormData && !txtma_nt.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(1155, StartupBase.SysObj, "Mã ngoại tệ không hợp lệ!",
                   "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nt.IsFocus = true;
                okFormData = false;
            }

            //nam
            if (okFormData && string.IsNullOrEmpty(TxtYear.Text))
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(1160, StartupBase.SysObj, "Năm không hợp lệ!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtYear.Focus();
                okFormData = false;
            }

            //ky
            if (okFormData && string.IsNullOrEmpty(txtMonth.Text))
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(1165, StartupBase.SysObj, "Kỳ không hợp lệ!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMonth.Focus();
                okFormData = false;
            }

            //ty_gia
            if (txtty_gia.Text.Trim() == string.Empty && okFormData)
            {
                TabInfor.SelectedIndex = 0;

                ExMessageBox.Show(1170, StartupBase.SysObj, "Tỷ giá không hợp lệ!",
                   "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtty_gia.Focus();
                okFormData = false;
            }

            //existed
            if (okFormData)
            {
                // In Edit, the duplicate query is skipped when code, year and period all equal the
                // old key parts. Changing only the rate leaves all three equal, so no query runs.
                // Any key change, or any Add or Copy, queries dmtgntcl.
                bool ReSearch = true;
                if (StartUp.currActionTask == ActionTask.Edit)
                {
                    if (strOldMant.Trim().Equals(txtma_nt.Text.Trim()) && strOldNam.Equals(TxtYear.Text.Trim()) && strOldKy.Equals(txtMonth.Text.Trim()))
                    {
                        ReSearch = false;
                    }
                }

                if (ReSearch)
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "select count(1) from dmtgntcl Where ma_nt = @ma_nt and nam = @nam and ky = @ky";
                    cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = txtma_nt.Text.Trim();
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = TxtYear.Value;
                    cmd.Parameters.Add("@ky", SqlDbType.Int).Value = txtMonth.Value;
                    // The scalar count is parsed back to an int; one or more matching rows means
                    // the key is already taken.
                    int total = int.Parse(StartupBase.SysObj.ExcuteScalar(cmd).ToString());
                    if (total > 0)
                    {
                        ExMessageBox.Show(1175, StartupBase.SysObj, "Mã đã có!", "",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        okFormData = false;
                    }
                }
            }

            return okFormData;
        }

        public void saveCustomer()
        {
            try
            {
                // 24-hour time text, for example 14:05:09, written to the time columns.
                string ttime = (string.Format("{0:HH:mm:ss}", DateTime.Now));
                // Cleared first, so an early return or an exception leaves the caller seeing no
                // edited table.
                StartUp.LastEditTable = null;

                if (StartUp.currActionTask == ActionTask.View)
                {
                    return;
                }

                // The search column, when the table has one, is filled by SysFunc.SetStrSearch
                // before saving.
                if (tempDatatable.Columns.Contains("search")) SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.SqlTableName, ref tempDatatable);
                // Year is copied from the editor's Value straight into the row.
                tempDatatable.Rows[0]["nam"] = TxtYear.Value;
                
                if (StartUp.currActionTask == ActionTask.Edit)
                {
                    tempDatatable.Rows[0]["date"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField<string>("time", ttime);
                    tempDatatable.Rows[0].SetField<int>("user_id", StartUp.M_User_Id);
                    tempDatatable.Rows[0].SetField<string>("user_name", StartUp.M_User_Name);

                    // The update receives both the saved snapshot and the edited row.
                    if (OldRow != null)
                    {
                        ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey, OldRow.Rows[0],
                        tempDatatable.Rows[0],StartupBase.SysObj);
                    } 
                    StartUp.LastEditTable = tempDatatable;
                }
                else//insert
                {
                    tempDatatable.Rows[0]["date"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField<string>("time", ttime);
                    tempDatatable.Rows[0].SetField<int>("user_id", StartUp.M_User_Id);
                    tempDatatable.Rows[0].SetField<string>("user_name", StartUp.M_User_Name);

                    // Only inserts set the *0 columns, so these creation stamps are written once.
                    tempDatatable.Rows[0]["date0"] = DateTime.Now.Date;
                    tempDatatable.Rows[0].SetField<string>("time0", ttime);
                    tempDatatable.Rows[0].SetField<int>("user_id0", StartUp.M_User_Id);
                    tempDatatable.Rows[0].SetField<string>("user_name0", StartUp.M_User_Name);
                   
                    ListFunc.inserRowInDataBase(StartUp.SqlTableName, tempDatatable.Rows[0], StartupBase.SysObj);
                    StartUp.LastEditTable = tempDatatable;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller still closes the window
                // after a failed save, with LastEditTable left null.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.Close();
                return;
            }

            // Invalid input keeps the window open so the user can correct the flagged field.
            if (validateInput())
            {
                saveCustomer();
                StartUp.currActionTask = ActionTask.None;
                this.Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // RowResult holds the lookup row for the typed code; without it, the name and rate are
            // left unchanged.
            if (txtma_nt.RowResult == null) return;
            txtten_nt.Text = StartupBase.M_LAN.Equals("V") ? txtma_nt.RowResult["ten_nt"].ToString() : txtma_nt.RowResult["ten_nt2"].ToString();

            // In View mode only the name is filled in; the rate is not touched.
            if (StartUp.currActionTask == ActionTask.View) return;
            // When the code equals the base currency M_MA_NT0, the rate is forced to 1 and locked.
            // Any other code unlocks it.
            if (txtma_nt.Text.Equals(StartupBase.M_MA_NT0))  {  txtty_gia.Value = 1;  txtty_gia.IsReadOnly = true; }
            else txtty_gia.IsReadOnly = false;
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a plain Escape cancels; modified Escape presses are ignored.
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None
                && e.Key == System.Windows.Input.Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Reset on every close path, including the title-bar button.
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowDay();
        }

        private void ShowDay()
        {
            // Both year and period must have a value and not be "0" before EndOfPeriod computes
            // the period's end date for txtBlockPeriod.
            if (TxtYear.Value != null && TxtYear.Text != "0")
                if (txtMonth.Value != null && txtMonth.Text != "0")
                {
                    int nam = Convert.ToInt32(TxtYear.Text);
                    int ky = Convert.ToInt32(txtMonth.Text);
                    DateTime d = NgayTC.EndOfPeriod(nam, ky);
                    txtBlockPeriod.Value = d;
                }
        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority so the select-all runs after pending higher-priority
            // dispatcher work, including the editor's own focus handling.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                XamMaskedEditor txt = sender as XamMaskedEditor;

                txt.SelectionStart = 0;
                txt.SelectionLength = txt.Text.Length + 1;

            }));
        }

    }
}

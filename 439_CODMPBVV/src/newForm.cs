/*
 * Edits one header code entered in txtma_vv together with a grid of detail rows, each holding
 * ma_vv and a validity range ngay_hl1 to ngay_hl2, driven by the static StartUp state
 * (currActionTask, Nam, Ky, table names) that must be set before the form opens. On load the
 * branch for the current task fills newDataTable, which is bound to gridMain, and the detail table
 * _ctbpht, whose DefaultView feeds GrdCt. OK runs CheckValid and then saveCustomer, which deletes
 * the stored dmvvvv rows for the code that cover the period's last day and inserts one row per
 * grid record with a non-empty ma_vv. A successful save hands newDataTable to the caller through
 * StartUp.LastEditTable, while Cancel, Escape and OK in View close with it null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using JalroTra;
using JalroTra.ControlLib;

namespace CODMPBVV
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Detail rows for the current key, loaded on form load; GrdCt shows its DefaultView, so
        /// rows added or removed here appear in the grid directly.
        /// </summary>
        private DataTable _ctbpht = null;
        /// <summary>
        /// Header table; its row 0 is bound to gridMain, receives the looked-up names from
        /// txtma_vv, and is handed to the caller after a save.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        private DataTable OldRow = null;
        /// <summary>
        /// XAML resource whose flag gates NewRowCt, so no blank detail row is added while the form
        /// is not in edit mode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// XAML resource set on load to true only when the display language is "V".
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;
        public newForm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            // FindResource only sees the XAML resources after InitializeComponent has run, so this
            // lookup must stay below it.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // The button type is set here and again after load, so the View layout shows OK and
            // Cancel from the start.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                ConfirmGV.ButtonType = 0; // was ConfirmGridView.ButtonTypes.OkCancel
        }

        void LoadForm()
        {

            // The window title is the configured title passed through SysFunc.Cat_Dau.
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // The key field's text box is found by name, "txt" plus the table key, so a key of
            // ma_vv_gt would find txtma_vv_gt; if none matches, only a debug message is written.
            var firstControl = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (firstControl != null)
            {
                firstControl.SelectAll();
                firstControl.Focus();
            }
            else
            {
                System.Diagnostics.Debug.Write("Findchild not found");
            }
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // Trim makes " V " count as well; any other value sets false.
            Voucher_Lan0.Value = StartupBase.M_LAN.Trim().Equals("V");
            #region load source
            // Each branch loads the header through StartUp.GetRow and logs any exception instead
            // of rethrowing, so a failed load still opens the form with whatever newDataTable held
            // before.
            switch (StartUp.currActionTask)
            {
                case SmDefine.ActionTask.AddNew:
                    #region AddNew
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // A blank row is appended so the bindings and txtma_vv_PreviewLostFocus
                        // have a Rows[0] to write into.
                        var r = newDataTable.NewRow();
                        newDataTable.Rows.Add(r);
                        txtma_vv.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    #endregion
                    break;
                case SmDefine.ActionTask.Edit:
                    #region Edit
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        if (newDataTable.Rows.Count > 0)
                        {
                            // The snapshot of the header is taken only when the query returned a
                            // row.
                            OldRow = newDataTable.Copy();
                        }
                        // In Edit the header code cannot change, which is why CheckValid skips the
                        // duplicate-code check for this task.
                        txtma_vv.IsReadOnly = true;
                        // Focusing at Background priority runs after the pending load and layout
                        // work, so the grid is ready when it takes focus.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() => { GrdCt.Focus(); }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    #endregion
                    break;
                case SmDefine.ActionTask.View:
                    #region View
                    try
                    {
                        // Clearing LastEditTable means the caller sees nothing saved for a View,
                        // and OK simply closes the form.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                               new System.Action(() =>
                                               {
                                                   ConfirmGV.ButtonType = 0; // was ConfirmGridView.ButtonTypes.OkCancel
                                                   ConfirmGV.pnlButton.btnOk.Focus();
                                               }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    #endregion
                    break;
                case SmDefine.ActionTask.Copy:
                    #region History
                    try
                    {
                        // Copy loads the source header but leaves txtma_vv editable, so a new code
                        // is typed and then checked for duplicates like AddNew.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        txtma_vv.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    #endregion
                    break;
                default:
                    break;
            }
            gridMain.DataContext = newDataTable;

            // The detail table is loaded after the switch for every task; in Edit an empty detail
            // gets one blank row so typing can start at once, provided the edit-mode flag is set.
            _ctbpht = StartUp.Getbphtct(StartUp.currSqlTableKey);
            GrdCt.DataSource = _ctbpht.DefaultView;
            if (_ctbpht.DefaultView.Count == 0 && StartUp.currActionTask == SmDefine.ActionTask.Edit)
                NewRowCt();
            #endregion
        }
        void saveCustomer()
        {
            // LastEditTable stays null until every row is written, so a View task or a failure
            // partway leaves the caller with no edited table.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            // The user id is parsed from the first UserInfo row; a non-numeric value throws here,
            // before anything is deleted.
            int u = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            DateTime dateTic;
            string timeTic, userIDTic;
            // An empty clone has the detail table's columns, so NewRow yields rows of matching
            // schema; these rows are never added to vTable, only passed to the insert.
            var vTable = ((DataView)GrdCt.DataSource).Table.Clone();
           
            var sqlmCom = new SqlCommand();
            string sqlm = "Delete from dmvvvv where ma_vv_gt = @ma_vv_gt";
            sqlmCom.Parameters.Add("@ma_vv_gt", SqlDbType.VarChar).Value = txtma_vv.Text.Trim();
            // The cut-off day is built as a yyyyMMdd string: year from StartUp.Nam, two-digit
            // month of the period end, then that month's last calendar day. A period ending in
            // month 3 gives the year followed by "0331".
            DateTime lastDayInKy = LorlaNor.NgayTC.EndOfPeriod(StartUp.Nam, StartUp.Ky);
            string strKy = StartUp.Ky.ToString();
            strKy = lastDayInKy.Month.ToString();
            if (strKy.Length < 2)
                strKy = "0" + strKy;
            string sngayKy = StartUp.Nam.ToString() + strKy + DateTime.DaysInMonth(StartUp.Nam, lastDayInKy.Month).ToString();
            // Only rows for this header code whose range contains the cut-off day are deleted,
            // with a null ngay_hl2 counted as open-ended; rows for the code that end before that
            // day stay in the table.
            sqlm = sqlm + " AND (ngay_hl1 <= '" + sngayKy + "')";
            sqlm = sqlm + " AND (ngay_hl2 >= '" + sngayKy + "' OR ngay_hl2 IS NULL)";
            sqlmCom.CommandText = sqlm;
            // The delete runs before any insert, so the grid rows replace the covering rows rather
            // than adding to them.
            StartupBase.SysObj.ExcuteScalar(sqlmCom);

            // Save từng dòng vào bảng

            for (int i = 0; i < GrdCt.Records.Count; i++)
            {
                var dr = GrdCt.Records[i] as DataRecord;
                string ma_vv = dr.Cells["ma_vv"].Value.ToString();
                // Grid records with an empty ma_vv are skipped, so blank rows added with F4 are
                // not saved.
                if (!string.IsNullOrEmpty(ma_vv))
                {
                    var newRow = vTable.NewRow();
                    newRow["ngay_hl1"] = dr.Cells["ngay_hl1"].Value;
                    newRow["ngay_hl2"] = dr.Cells["ngay_hl2"].Value;
                    newRow["ma_vv"] = ma_vv;
                    newRow["ma_vv_gt"] = txtma_vv.Text;
                    newRow["date"] = DateTime.Now;
                    newRow["time"] = DateTime.Now.ToString("HH:mm:ss");
                    newRow["user_id"] = u;

                    // In Edit the original creation stamp is carried over from date0, time0 and
                    // user_id0 of the view row at the same index; a row with blank date0, such as
                    // one added during this edit, gets the current time and user instead.
                    if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                    {
                        //Thời gian ghi nhận tạo ban đầu
                        if (((DataView)GrdCt.DataSource)[i]["date0"].ToString().Trim() != string.Empty)
                        {
                            dateTic = Convert.ToDateTime(((DataView)GrdCt.DataSource)[i]["date0"]);
                            timeTic = ((DataView)GrdCt.DataSource)[i]["time0"].ToString();
                            userIDTic = ((DataView)GrdCt.DataSource)[i]["user_id0"].ToString();
                        }
                        else
                        {
                            dateTic = DateTime.Now;
                            timeTic = DateTime.Now.ToString("HH:mm:ss");
                            userIDTic = u.ToString();
                        }
                        newRow["date0"] = dateTic;
                        newRow["time0"] = timeTic;
                        newRow["user_id0"] = userIDTic;
                    }
                    else
                    {
                        //Thời gian ghi nhận tạo ban đầu
                        newRow["date0"] = DateTime.Now;
                        newRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                        newRow["user_id0"] = u;
                    }
                    // Each kept row is inserted on its own into StartUp.sqlTableName.
                    ListFunc.inserRowInDataBase(StartUp.sqlTableName, newRow, StartupBase.SysObj, "id");
                }
            }
            StartUp.LastEditTable = newDataTable;
        }
        /// <summary>
        /// Runs the checks in order and stops at the first failure, which shows a message, usually
        /// moves focus to the offending control or cell, and returns false.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtma_vv.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào mã dự án gián tiếp!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_vv.IsFocus = true;
                return false;
            }

            // At least one detail row must pass the filter ma_vv NOT LIKE '', so a grid of only
            // blank codes is rejected.
            if (((DataView)GrdCt.DataSource).ToTable().Select("ma_vv NOT LIKE ''").Count() == 0)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(55, StartupBase.SysObj, "Chưa vào chi tiết!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                GrdCt.Focus();
                return false;
            }

            // Only new codes (AddNew and Copy) are checked; any row returned by CODMPBVV_check for
            // this year, period and code rejects the save.
            if (StartUp.currActionTask == SmDefine.ActionTask.AddNew || StartUp.currActionTask == SmDefine.ActionTask.Copy)
            {
                var com = new SqlCommand();
                com.CommandText = "EXEC [CODMPBVV_check] @Nam, @Ky, @ma_vv_gt";
                com.Parameters.Add("@Nam", SqlDbType.Int).Value = StartUp.Nam;
                com.Parameters.Add("@Ky", SqlDbType.Int).Value = StartUp.Ky;
                com.Parameters.Add("@ma_vv_gt", SqlDbType.VarChar).Value = txtma_vv.Text.Trim().ToString();
                var v = StartupBase.SysObj.ExcuteReader(com).Tables[0];
                if (v.Rows.Count > 0)
                {
                    ExMessageBox.Show(1675, StartupBase.SysObj, "Mã dự án gián tiếp đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_vv.IsFocus = true;
                    return false;
                }
            }

            // Sắp xếp Ngày hết hạn theo thứ tự tăng dần
            DataTable checkTable = ((DataView)GrdCt.DataSource).Table.Copy();
            // The copy keeps the grid's row filter, so it checks the same rows the grid shows;
            // sorting by code and then dates puts rows of the same ma_vv next to each other.
            checkTable.DefaultView.RowFilter = ((DataView)GrdCt.DataSource).RowFilter;
            checkTable.DefaultView.Sort = "ma_vv,ngay_hl1,ngay_hl2";

            string strMa_Vv1, strMa_Vv2;
            DateTime dtTu_ngay_1 = DateTime.MinValue;
            DateTime dtTu_ngay_2 = DateTime.MinValue;
            DateTime dtDen_ngay_1 = DateTime.MinValue;
            DateTime dtDen_ngay_2 = DateTime.MinValue;

            // Each adjacent pair is compared. dtDen_ngay_1 is reset for every pair, so a blank
            // ngay_hl2 on the earlier row reads as open-ended, while the other three dates keep
            // the last value read when a cell is blank.
            for (int i = 0; i < checkTable.DefaultView.Count - 1; i++)
            {
                strMa_Vv1 = checkTable.DefaultView[i]["ma_vv"].ToString().Trim();
                strMa_Vv2 = checkTable.DefaultView[i + 1]["ma_vv"].ToString().Trim();

                if (checkTable.DefaultView[i]["ngay_hl1"] != System.DBNull.Value)
                    dtTu_ngay_1 = Convert.ToDateTime(checkTable.DefaultView[i]["ngay_hl1"]);
                if (checkTable.DefaultView[i + 1]["ngay_hl1"] != System.DBNull.Value)
                    dtTu_ngay_2 = Convert.ToDateTime(checkTable.DefaultView[i + 1]["ngay_hl1"]);
                // MinValue here means no start date has been read yet for this position.
                if (dtTu_ngay_1 == DateTime.MinValue)
                {
                    ExMessageBox.Show(1505, StartupBase.SysObj, "Chưa nhập hiệu lực từ ngày!",
                                       "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ngay_hl1"];
                    GrdCt.Focus();
                    return false;
                }
                if (dtTu_ngay_2 == DateTime.MinValue)
                {
                    ExMessageBox.Show(1505, StartupBase.SysObj, "Chưa nhập hiệu lực từ ngày!",
                                       "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i + 1]).Cells["ngay_hl1"];
                    GrdCt.Focus();
                    return false;
                }

                dtDen_ngay_1 = DateTime.MinValue;
                if (checkTable.DefaultView[i]["ngay_hl2"] != System.DBNull.Value)
                    dtDen_ngay_1 = Convert.ToDateTime(checkTable.DefaultView[i]["ngay_hl2"]);
                if (checkTable.DefaultView[i + 1]["ngay_hl2"] != System.DBNull.Value)
                    dtDen_ngay_2 = Convert.ToDateTime(checkTable.DefaultView[i + 1]["ngay_hl2"]);

                // Two rows with the same code overlap when the earlier one is open-ended or the
                // later one starts on or before the earlier one's end. An earlier row ending on
                // day 31 of month 3 accepts a next start of day 1 of month 4 but rejects day 31 of
                // month 3.
                if (strMa_Vv1.Equals(strMa_Vv2))
                {
                    if ((dtDen_ngay_1 == DateTime.MinValue) || (dtTu_ngay_2 <= dtDen_ngay_1))
                    {
                        ExMessageBox.Show(1500, StartupBase.SysObj, "Vào trùng chi tiết!",
                                          "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }

            }
            string firstday = string.Empty;
            string lastday = string.Empty;

            // Second pass: each row on its own is checked for a filled start, period-boundary
            // dates and a range that fits the current period.
            for (int i = 0; i < checkTable.DefaultView.Count; i++)
            {
                firstday = checkTable.DefaultView[i]["ngay_hl1"].ToString();
                lastday = checkTable.DefaultView[i]["ngay_hl2"].ToString();
                if (firstday == "")
                {
                    ExMessageBox.Show(1505, StartupBase.SysObj, "Chưa nhập hiệu lực từ ngày!",
                                      "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ngay_hl1"];
                    GrdCt.Focus();
                    return false;
                }
                // Check firstday và endday chọn không chuẩn 

                DateTime chkFromDate = DateTime.Parse(firstday);
                // Only the day numbers are compared, so the start passes when its day equals the
                // day of the date GetStartDate returns for it.
                if (LorlaNor.NgayTC.GetStartDate(chkFromDate).Day != chkFromDate.Day)
                {
                    ExMessageBox.Show(20, StartupBase.SysObj, "Hiệu lực từ ngày phải là ngày đầu kỳ!",
                                      "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ngay_hl1"];
                    GrdCt.Focus();
                    return false;
                }
                DateTime chkLastday = LorlaNor.NgayTC.EndOfPeriod(StartUp.Nam, StartUp.Ky);
                // The start may not fall in a later year, or in year Nam after the month in which
                // period Ky ends; with the period ending in month 6, a start in month 7 of Nam is
                // rejected and one in month 6 passes.
                if ((chkFromDate.Year == StartUp.Nam && chkFromDate.Month > chkLastday.Month) || (chkFromDate.Year > StartUp.Nam))
                {
                    ExMessageBox.Show(201, StartupBase.SysObj, "Ngày hiệu lực không hợp lệ!",
                                      "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ngay_hl1"];
                    GrdCt.Focus();
                    return false;
                }
                DateTime chkNgayMoso = LorlaNor.NgayTC.StartDate;
                // No start may fall before NgayTC.StartDate.
                if (chkFromDate < chkNgayMoso)
                {
                    ExMessageBox.Show(2012, StartupBase.SysObj, "Ngày hiệu lực phải lớn hơn hoặc bằng ngày mở sổ!",
                                      "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ngay_hl1"];
                    GrdCt.Focus();
                    return false;
                }

                if (lastday != "")
                {
                    DateTime chkToDate = DateTime.Parse(lastday);
                    int iToDateYear = chkToDate.Year, iToDateMonth = chkToDate.Month;
                    DateTime chkEndday = NgayTC.StartDate;
                    // The expected end is the day before the StartDate day-of-month in the month
                    // after the end date's month. With a StartDate on day 1 and an end in month 4,
                    // this gives month 5 day 1 minus one day, the last day of month 4, and any
                    // other end date is rejected.
                    chkEndday = new DateTime(iToDateYear, iToDateMonth, chkEndday.Day);
                    chkEndday = chkEndday.AddMonths(1);
                    var dtEndday = chkEndday.AddDays(-1);
                    if (dtEndday != chkToDate)
                    {
                        ExMessageBox.Show(24, StartupBase.SysObj, "Hiệu lực đến ngày phải là ngày cuối kỳ!",
                                          "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ngay_hl2"];
                        GrdCt.Focus();
                        return false;
                    }
                    if (chkFromDate > chkToDate)
                    {
                        ExMessageBox.Show(1515, StartupBase.SysObj, "Hiệu lực đến ngày phải lớn hơn hoặc bằng hiệu lực từ ngày!",
                                          "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ngay_hl2"];
                        GrdCt.Focus();
                        return false;
                    }

                    // The end may not come before month Ky of year Nam; this compares with
                    // StartUp.Ky itself, so with Ky 5 an end in month 4 of Nam is rejected.
                    if ((chkToDate.Year == StartUp.Nam && chkToDate.Month < StartUp.Ky) || (chkToDate.Year < StartUp.Nam))
                    {
                        ExMessageBox.Show(241, StartupBase.SysObj, "Hiệu lực đến ngày không hợp lệ!",
                                          "Ledgerly Accountting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[i]).Cells["ngay_hl2"];
                        GrdCt.Focus();
                        return false;
                    }
                }
            }
            return true;
        }
        public void EnableEditMode(bool isEditMode)
        {
            // Sets the flag NewRowCt reads, so it decides whether F4, the grid's add-new event and
            // the Edit load may add detail rows.
            FormInEditMode.IsEditMode = isEditMode;
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View closes without validating or saving; otherwise a failed check leaves the form
            // open with the fields as entered.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                Close();
            }
            else
            {
                if (CheckValid())
                {
                    saveCustomer();
                    // The task is reset before Close, and FormList_Closed resets it again on every
                    // close path.
                    StartUp.currActionTask = SmDefine.ActionTask.None;
                    Close();
                }
                else
                {
                    return;
                }
            }

        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Runs on every close, including Cancel and Escape, so the next open must set
            // currActionTask again.
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Clearing LastEditTable tells the caller nothing was saved; any rows deleted or
            // inserted in an earlier save are not undone.
            StartUp.LastEditTable = null;
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape only counts with no modifier keys held, and it acts on key up.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }
        private void NewRowCt()
        {
            // When the form is not in edit mode the call does nothing; add failures are logged,
            // not rethrown.
            if (!FormInEditMode.IsEditMode)
                return;
            try
            {
                var row = _ctbpht.NewRow();
                _ctbpht.Rows.Add(row);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }
        public void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F4:
                    // F4 then activates the last record's ma_vv cell; if NewRowCt added nothing,
                    // that is the existing last record.
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.ActiveRecord).Cells["ma_vv"];
                    break;
                case Key.F8:
                    // The confirmation defaults to No, so pressing Enter on the dialog keeps the
                    // row.
                    if (ExMessageBox.Show(2830, StartupBase.SysObj, "Có chắc chắn xóa không?", "Ledgerly Accounting 11 .NET",
                                          MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        break;
                    var activeRow = GrdCt.ActiveRecord as DataRecord;
                    if (activeRow != null)
                    {
                        int intRowToEdit = 0;
                        int iCol = 0;
                        Cell acceptCell = GrdCt.ActiveCell;

                        if (activeRow.Index == 0)
                        {
                        }
                        else if (activeRow.Index == GrdCt.Records.Count - 1)
                        {
                            intRowToEdit = activeRow.Index - 1;
                        }

                        iCol = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // The cell edit in progress is discarded before the row is removed, so a
                        // half-typed value is not committed into the row being deleted.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (iCol >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the view's
                            // order.
                            _ctbpht.Rows.Remove((activeRow.DataItem as DataRowView).Row);
                            // AcceptChanges sets every remaining row to Unchanged; saveCustomer
                            // reads cell values rather than row states, so this does not change
                            // what gets saved.
                            _ctbpht.AcceptChanges();
                            if (GrdCt.Records.Count > 0)
                            {
                                #region ActiveCell

                                // After a delete the last remaining record becomes active,
                                // whatever position the deleted row had.
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];

                                #endregion
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // Returning true after NewRowCt reports the new record as handled; the row itself
            // comes from NewRowCt, so it depends on edit mode.
            NewRowCt();
            return true;
        }

        private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            string actvCell = e.Cell.Field.Name;
            switch (actvCell)
            {
                // When a ma_vv edit ends, both name cells are cleared first and then filled from
                // the lookup's matched row, so an unmatched or cleared code leaves them blank
                // instead of keeping the previous names.
                case "ma_vv":
                    var txt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                    e.Cell.Record.Cells["ten_vv_2"].Value = "";
                    e.Cell.Record.Cells["ten_vv_22"].Value = "";
                    if (txt.RowResult != null)
                    {
                        e.Cell.Record.Cells["ten_vv_2"].Value = txt.RowResult["ten_vv"];
                        e.Cell.Record.Cells["ten_vv_22"].Value = txt.RowResult["ten_vv2"];
                    }
                    break;
                default:
                    break;
            }
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // After records are deleted, focus moves to the OK button.
            ConfirmGV.pnlButton.btnOk.Focus();
        }

        private void txtma_vv_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The header's ten_vv and ten_vv2 follow the code's lookup result each time txtma_vv
            // loses focus: a match copies both names, no match blanks them. Row 0 must exist,
            // which the AddNew blank row and the loaded header provide.
            if (txtma_vv.RowResult != null)
            {
                newDataTable.Rows[0]["ten_vv"] = txtma_vv.RowResult["ten_vv"].ToString();
                newDataTable.Rows[0]["ten_vv2"] = txtma_vv.RowResult["ten_vv2"].ToString();
            }
            else
            {
                newDataTable.Rows[0]["ten_vv"] = "";
                newDataTable.Rows[0]["ten_vv2"] = "";
            }
        }
        
    }
}

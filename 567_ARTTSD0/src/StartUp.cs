/*
 * Lists invoice rows from the ARSD0_HD0 stored procedure in a modal browse grid and sends its keys
 * and toolbar buttons to view, add, edit and delete handlers. Run copies system variables and
 * options into static fields, loads _commandInfo and opens StartFrm. CallGridVoucher reads
 * _commandInfo, so Run must have set it first; it then fills the shared dt table, builds oBrowse
 * over dt's default view and wires the handlers. The handlers share state through the static
 * currActionTask, and window_Closed sets it back to None when the detail form closes. Edit and
 * delete first reject rows that have a linked payment in cttt20 or a date before the closing date
 * M_NGAY_KS.
 */
using System;
using SysLib;
using System.Windows;
using LorlaNor;
using SmDefine;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor.SM.FormBrowse1;
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;
using SmErrorLib;
using LordeVik;
using System.Linq;
using Infragistics.Windows.Editors;
namespace ARTTSD0
{
    /// <summary>
    /// All state is static, so every handler and every call into this class shares one copy of the
    /// table, the grid and the current mode. SysObj, Menu_Id and M_LAN come from StartupBase.
    /// </summary>
    class StartUp : StartupBase
    {
        #region Khai bao bien

        public static string sqlTableName = "CTTT30";
        public static string sqlTableView = "CTTT30";
        /// <summary>
        /// Semicolon-separated column list. GetCurrKeyValueToString reads these columns in this
        /// order (ma_kh, then tk, then so_ct) to build currSqlTableKeyValue.
        /// </summary>
        public static string SqlTableKey = "ma_kh;tk;so_ct";
        public static string SqlTableObjectName = "ten_kh";
        static string strBrowse = "";

        //Edit ID
        public static string TableName = "cdkh";
        /// <summary>
        /// Run replaces this initial value with the Vietnamese or English text and passes it
        /// through SysFunc.Cat_Dau. The result is appended to every detail-form title.
        /// </summary>
        public static string TableName_CatDau = "số dư ban đầu của hóa đơn";
        /// <summary>
        /// Rows behind the browse grid. CallGridVoucher and Extend_oBrowse_Command replace the
        /// whole table, and the delete handler removes single rows from it by stt_rec.
        /// </summary>
        public static DataTable dt = new DataTable();

        /// <summary>
        /// Created in CallGridVoucher. The key handlers dereference it without a check, while
        /// showWindow tests it for null before focusing it.
        /// </summary>
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        /// <summary>
        /// Mode of the detail form. It is reset to None after a delete, on denied permission and in
        /// window_Closed. oBrowse_F4 and the delete path do nothing while it is not None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKeyValue = string.Empty;
        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;
        public static string M_MA_NT0 = "";
        public static int M_User_Id = 0;

        //- bien ngay thang
        public static DateTime m_ngay_ct;
        public static DateTime M_NGAY_CT_1, M_NGAY_CT_2;
        /// <summary>
        /// _tu_ngay keeps the start date last passed to CallGridVoucher. M_NGAY_KS is the closing
        /// date that KiemTraNgayChungTu compares against.
        /// </summary>
        public static DateTime M_NGAY_KY1, _tu_ngay, M_NGAY_KS;
        public static string M_TK_TK_VT = "";
        public static string M_MA_CT = "HD0", M_SO_CT = "";
        public static string M_MA_KH = "", M_TK = "", M_MA_NT = "";
        public static int M_ROUND = 0;
        public static string M_IP_TIEN_NT = "", M_IP_TIEN = "";
        public static string M_MA_DVCS = "";
        public static string filterParameter = "";

        /// <summary>
        /// Command row from SysFunc.GetCommandInfo. Its bar/bar2 columns give window titles and its
        /// VBrowse1/EBrowse1 columns the browse layout, chosen by M_LAN.
        /// </summary>
        static private DataRow _commandInfo;
        #endregion

        #region StartupBase Members

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "ARTTSD0";
            // M_LAN equal to "V" selects the Vietnamese text and any other value selects English;
            // every title in this class follows the same rule.
            TableName_CatDau = M_LAN.Equals("V") ? "số dư ban đầu của hóa đơn" : "Opening balance of the invoice";
            TableName_CatDau = SysFunc.Cat_Dau(TableName_CatDau);
            _commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_TK_TK_VT = (SysObj.GetOption("M_TK_TK_VT") as object).ToString();

            // M_MA_DVCS stays empty when the unit table has no rows.
            if (SysObj.DmdvcsInfo.Rows.Count > 0) M_MA_DVCS = SysObj.M_ma_dvcs;
            M_MA_KH = (SysObj.GetSysVar("M_MA_KH") as object).ToString();
            M_TK = (SysObj.GetSysVar("M_TK") as object).ToString();
            M_MA_NT = (SysObj.GetSysVar("M_MA_NT") as object).ToString();
            // The direct casts throw if the variable is missing or not of the cast type.
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // Only the first user row is read, and Convert.ToInt16 throws OverflowException for an
            // id above 32767.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_ROUND = (int)SysObj.GetSysVar("M_ROUND");

            // These assign the field, so the result equals the option on every run.
            M_IP_TIEN = (SysObj.GetOption("M_IP_TIEN") as object).ToString();
            M_IP_TIEN_NT = (SysObj.GetOption("M_IP_TIEN_NT") as object).ToString();
            M_MA_NT0 = (SysObj.GetOption("M_MA_NT0") as object).ToString();
            StartFrm startFrm = new StartFrm();
            startFrm.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? _commandInfo["bar"].ToString() : _commandInfo["bar2"].ToString()));
            // ShowDialog blocks, so Run returns only after StartFrm closes.
            startFrm.ShowDialog();
        }

        #endregion

        #region Thiết lập giao diện
        /// <summary>
        /// Closing the browse window ends the oBrowse.ShowDialog call inside CallGridVoucher.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        /// <summary>
        /// Toolbar entry point. It passes nulls because oBrowse_F3 never reads sender or e.
        /// </summary>
        static void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        /// <summary>
        /// Edit flow: take the active data record, refuse it if CheckEditInvoice finds a payment
        /// link, refuse it if its date is before the closing date, and otherwise open the form in
        /// Edit mode.
        /// </summary>
        static void oBrowse_F3(object sender, EventArgs e)
        {
            string stt_rec = string.Empty;
            DataRecord r = oBrowse.ActiveRecord;
            // Group or summary rows are not data records, so the handler exits without acting.
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                stt_rec = r.Cells["stt_rec"].Value.ToString();
            }
            else return;

            // The payment check runs before the date check, so a paid invoice always gets the paid
            // message, even when its date is also locked.
            if (CheckEditInvoice(stt_rec))
            {
                if (KiemTraNgayChungTu(Convert.ToDateTime(r.Cells["ngay_ct"].Value)))
                {
                    currActionTask = ActionTask.Edit;
                    // Key values of the active row, for example "KH01;131;5", kept for the detail
                    // form to locate the record.
                    currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                    titleWindow = M_LAN.Equals("V") ? "Sửa " + TableName_CatDau : "Edit " + TableName_CatDau;
                    showWindow();

                }
            }
            else
            {
                ExMessageBox.Show(2740, SysObj, "Không được sửa hóa đơn đã được thanh toán!", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        static void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Add flow. It needs no selected row and opens the form in Add mode.
        /// </summary>
        static void oBrowse_F4(object sender, EventArgs e)
        {
            // Returns while another action is open, so a repeated F4 cannot open a second form.
            if (currActionTask != ActionTask.None) return;

            // Passing null skips the closing-date check, because a new record has no date yet.
            if (KiemTraNgayChungTu(null))
            {
                currActionTask = ActionTask.Add;
                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName_CatDau : "Add " + TableName_CatDau;
                showWindow();
            }
        }

        static void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Delete flow: payment check, date check and a Yes/No confirmation (default No). After
        /// that come the mode check, the permission check and the CTHD0_F8 procedure.
        /// </summary>
        static void oBrowse_F8(object sender, EventArgs e)
        {
            string stt_rec = string.Empty;
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                stt_rec = r.Cells["stt_rec"].Value.ToString();
            }
            else return;
            if (CheckEditInvoice(stt_rec))
            {
                if (KiemTraNgayChungTu(Convert.ToDateTime(r.Cells["ngay_ct"].Value)))
                {
                    if (ExMessageBox.Show(2710, SysObj, "Có chắc chắn xóa không?", SysObj.GetSysVar("M_FAST_VER").ToString(),
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // Checked only after the user confirms. Nothing is deleted if an action is
                        // already open.
                        if (currActionTask != ActionTask.None) return;
                        currSqlTableKeyValue = GetCurrKeyValueToString(r, SqlTableKey);
                        currActionTask = ActionTask.Delete;
                        if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                        {
                            string key = r.Cells["stt_rec"].Value.ToString();
                            // CTHD0_F8 receives the row's stt_rec, t_tt_nt0, ma_kh and ma_nt.
                            // mua_ban is fixed to "B", the same value CallGridVoucher sends to
                            // ARSD0_HD0.
                            string sqlDel = "CTHD0_F8";
                            SqlCommand cmd = new SqlCommand(sqlDel);
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = key;
                            // decimal.Parse uses the current culture and throws FormatException
                            // when the cell is empty or DBNull.
                            cmd.Parameters.Add("@t_tt_nt0", SqlDbType.Decimal).Value = decimal.Parse(r.Cells["t_tt_nt0"].Value.ToString());
                            cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = r.Cells["ma_kh"].Value.ToString();
                            cmd.Parameters.Add("@ma_nt", SqlDbType.Char).Value = r.Cells["ma_nt"].Value.ToString();
                            cmd.Parameters.Add("@mua_ban", SqlDbType.Char).Value = "B";

                            // The local table changes only when the procedure reports affected
                            // rows; otherwise the row stays in the grid.
                            if (SysObj.ExcuteNonQuery(cmd) > 0)
                            {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                    if (dt.Rows[i]["stt_rec"].ToString() == key)
                                    {
                                        dt.Rows.RemoveAt(i);
                                        // Setting i to Count ends the loop after the first match.
                                        // If two rows share stt_rec "A1", only the first one is
                                        // removed.
                                        i = dt.Rows.Count;
                                    }


                            }
                            // Reset only on this path; the permission-denied branch below resets
                            // it separately.
                            currActionTask = ActionTask.None;
                        }
                        else
                        {
                            ExMessageBox.Show(2715, SysObj, "Không có quyền xóa [" + TableName + "]",
                                SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            currActionTask = ActionTask.None;
                        }

                    }
                }
            }
            else
            {
                ExMessageBox.Show(2741, SysObj, "Không được xóa hóa đơn đã được thanh toán!", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion

        #region Add Xoa Sua

        /// <summary>
        /// Joins the trimmed values of the listed columns with ";". For keys "ma_kh;tk;so_ct" and
        /// values "KH01 ", "131", "5", the loop builds "KH01;131;5;" and the trim gives
        /// "KH01;131;5". A null record or one without a DataItem yields an empty string.
        /// </summary>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            if (r != null && r.DataItem != null)
            {
                string[] listSqlKey = SqlTableKey.Split(';');
                string key = string.Empty;

                for (int i = 0; i < listSqlKey.Length; i++)
                {
                    // DBNull columns are skipped, so the result then has fewer parts than the key
                    // list.
                    if ((r.DataItem as DataRowView)[listSqlKey[i]] != DBNull.Value)
                        key += (r.DataItem as DataRowView)[listSqlKey[i]].ToString().Trim() + ";";
                }
                // Drops the trailing separator, but only when the string is longer than two
                // characters.
                if (key.Length > 2) key = key.Substring(0, key.Length - 1);
                return key;
            }
            return string.Empty;

        }

        /// <summary>
        /// Builds a WHERE fragment from parallel key and value lists. For "ma_kh;tk" and "K'1;131",
        /// the result is " ma_kh = 'K''1' and tk = '131' ".
        /// </summary>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            string[] listSqlKey = _listSqlKey.Split(';');
            string[] listSQlKeyValue = _listSQlKeyValue.Split(';');
            string filter = "";
            for (int i = 0; i < listSqlKey.Length; i++)
            {
                // Single quotes in values are doubled so they stay inside the literal. The value
                // list needs at least as many parts as the key list, or indexing throws.
                filter += " " + listSqlKey[i] + " = '" + listSQlKeyValue[i].Replace("'", "''") + "' and";
            }
            if (filter.Length > 3)
            {
                // Cuts "and" off the final clause and leaves its leading space.
                filter = filter.Substring(0, filter.Length - 3);
                return filter;
            }
            return string.Empty;

        }

        /// <summary>
        /// Entry point for opening the detail form directly with a given mode. Only Add and Edit
        /// open a window; any other permitted mode sets state and returns. IsLoadFromLookUp is set
        /// to true here and never reset in this class.
        /// </summary>
        public void Extend_oBrowse_Command(SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {

                    #region ActionTask.Add
                    case SmDefine.ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            // "where 1=0" returns no rows but the full column schema of CTTT30, so
                            // the form gets an empty table to add into.
                            dt = SysObj.ExcuteReader(new SqlCommand("select * from " + sqlTableView + " where 1=0")).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName_CatDau : "Add " + TableName_CatDau;
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;

                    #endregion

                    #region ActionTask.Edit
                    case SmDefine.ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;
                            // Loads every CTTT30 row for the given ma_kh, which is also stored as
                            // the current key value.
                            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(cmd).Tables[0];
                            titleWindow = M_LAN.Equals("V") ? "Sửa " + TableName_CatDau : "Edit " + TableName_CatDau;
                            // showWindow blocks until the form closes. The reset afterwards also
                            // covers the case where showWindow denied permission.
                            showWindow();
                            currActionTask = ActionTask.None;

                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    #endregion

                    default:
                        break;
                }
            }
            else
            {
                // Only Add and Edit have denial messages; other modes are refused silently.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(2720, SysObj, "Không có quyền thêm mới [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(2725, SysObj, "Không có quyền sửa thông tin [" + TableName + "]", SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    default:
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Deletes the active grid row through ListFunc.deleteRowInDatabaseByKey. On success it
        /// removes the row from dt and moves the selection to a nearby row.
        /// </summary>
        void deleteRowByKey(string tableName, string strKey, string key, DataTable dt, SysObject SysObj)
        {

            if (oBrowse.ActiveRecord != null)
            {
                // DataItemIndex indexes the row in dt, while VisibleIndex is the row's position in
                // the displayed grid and is used to pick the next selection.
                int curData = oBrowse.ActiveRecord.DataItemIndex;

                int visibleIndex = oBrowse.ActiveRecord.VisibleIndex;
                int result = LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, strKey, dt.Rows[curData], SysObj);


                if (result >= 1)
                {
                    // AcceptChanges right after Delete removes the row from dt outright instead of
                    // leaving it in the Deleted state.
                    dt.Rows[curData].Delete(); // Delete luôn trên dt, khx cần bắn ProcessDataTable nữa
                    dt.AcceptChanges();
                    // Rebinding makes the grid rebuild its records from the changed table.
                    oBrowse.DataGrid.DataSource = dt.DefaultView;

                    // Deferred at Background priority so the grid has rebuilt its records first.
                    // For visibleIndex 5 with more than 5 filtered rows left, the record at list
                    // position 4 is selected; otherwise the last record is selected.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(visibleIndex - 1);
                            else oBrowse.frmBrw.oBrowse.ActiveRecord
= oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();

                            // A second deferred pass: if the chosen record ended up hidden
                            // (VisibleIndex -1), the selection falls back to the last filtered
                            // record.
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    if (oBrowse.frmBrw.oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                }));
                        }));

                }
            }
        }

        /// <summary>
        /// Opens NewFrm modally for currActionTask after a permission check; on denial it shows a
        /// message and resets the mode. It focuses the browse grid afterwards if one exists.
        /// </summary>
        static void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm newFrm = new NewFrm();
                newFrm.Title = LorlaNor.SysFunc.Cat_Dau(titleWindow);
                switch (currActionTask)
                {

                    case ActionTask.View:
                        // View opens read-only. Edit, Lock and Add open editable, and any other
                        // mode keeps the form's default.
                        newFrm.EnableEditMode(false);
                        break;

                    case ActionTask.Edit:
                        newFrm.EnableEditMode(true);
                        break;

                    case ActionTask.Lock:
                        newFrm.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        newFrm.EnableEditMode(true);
                        break;
                    default:
                        break;
                }
                // Subscribed before ShowDialog, so closing the form resets currActionTask.
                newFrm.Closed += new EventHandler(window_Closed);
                newFrm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(2730, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            // The null check lets this run before any grid exists, for example through
            // Extend_oBrowse_Command.
            if (oBrowse != null)
                oBrowse.frmBrw.Focus();

        }
        static void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
        #endregion

        #region Kiem Tra Ngay Chung Tu
        /// <summary>
        /// Kiểm tra ngày chứng từ không nhỏ hơn ngày khóa sổ.
        /// </summary>
        public static bool KiemTraNgayChungTu(DateTime? ngay_ct)
        {
            // Null means no date to check, which the add path relies on.
            if (ngay_ct == null) return true;

            //Ngày phải lớn hơn hoặc bằng ngày khóa sổ.
            if (M_NGAY_KS > (DateTime)ngay_ct)
            {
                // A voucher dated one day before M_NGAY_KS is rejected. One dated on M_NGAY_KS
                // passes, because equality is not rejected.
                ExMessageBox.Show(2735, SysObj, "Số liệu đã khóa sổ!", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Returns false when any cttt20 row with this stt_rec has a non-blank stt_rec_tt after
        /// trimming; otherwise it returns true.
        /// </summary>
        public static bool CheckEditInvoice(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Select count(1) From cttt20 Where stt_rec = @stt_rec and isnull(ltrim(rtrim(stt_rec_tt)), '') <> ''";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.CommandType = CommandType.Text;
            // Any such linked row makes the count positive.
            int i = Convert.ToInt16(SysObj.ExcuteScalar(cmd));
            if (i > 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns every ma_nt/ten_nt row of dmnt as a new table, in no defined order.
        /// </summary>
        public static DataTable LoadDanhMucNgoaiTe()
        {
            string sql = "SELECT ma_nt, ten_nt FROM dmnt";
            return StartupBase.SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];
        }

        /// <summary>
        /// Loads the rows for the given filters into dt, builds the browse grid with its layout and
        /// title, wires the handlers and shows the grid modally. Exceptions propagate to the caller
        /// unchanged.
        /// </summary>
        public static void CallGridVoucher(string maCT, DateTime ngayCT1, DateTime ngayCT2, string maKH, string maDVCS)
        {
            _tu_ngay = ngayCT1;

            SqlCommand cmd = new SqlCommand("ARSD0_HD0");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@mua_ban", SqlDbType.Char).Value = "B";
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = maCT;
            // DateTime.MinValue and DateTime.MaxValue mean "no bound" and are sent as DBNull.
            if (ngayCT1 == DateTime.MinValue)
                cmd.Parameters.Add("@ngay_ct_1", SqlDbType.SmallDateTime).Value = DBNull.Value;
            else cmd.Parameters.Add("@ngay_ct_1", SqlDbType.SmallDateTime).Value = ngayCT1;

            if (ngayCT2 == DateTime.MaxValue)
                cmd.Parameters.Add("@ngay_ct_2", SqlDbType.SmallDateTime).Value = DBNull.Value;
            else cmd.Parameters.Add("@ngay_ct_2", SqlDbType.SmallDateTime).Value = ngayCT2;

            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = maKH;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = maDVCS;
            cmd.Parameters.Add("@m_tk_tk_vt", SqlDbType.VarChar).Value = M_TK_TK_VT;
            try
            {
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                // Replaces the shared table; a previously built grid is not rebound to it.
                dt = ds.Tables[0];

                strBrowse = M_LAN.Equals("V") ? _commandInfo["VBrowse1"].ToString().Trim() : _commandInfo["EBrowse1"].ToString().Trim();

                oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? _commandInfo["bar"].ToString() : _commandInfo["bar2"].ToString()));

                // F2 views, F3 and the Edit button edit, F4 and the New button add, F8 and the
                // Delete button delete, and Esc closes.
                oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);

                oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);

                oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
                oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

                // The grid sorts by ngay_ct, then ma_kh.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_ct", ListSortDirection.Ascending, false));
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ma_kh", ListSortDirection.Ascending, false));
                // The view's Sort string uses the same two columns as the grid sort, so the view
                // and the display show rows in the same order.
                oBrowse.ObrowseView.Sort = "ngay_ct,ma_kh";

                oBrowse.frmBrw.LanguageID = "ARTTSD0_2";

                // Blocks until the browse window closes. The application then shuts down unless it
                // runs in a process named ZalnoVel.
                oBrowse.ShowDialog();

                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();

            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// View flow: it needs only a data record. There are no payment or closing-date checks, and
        /// currActionTask is not checked before it is overwritten.
        /// </summary>
        static void oBrowse_F2(object sender, EventArgs e)
        {
            string stt_rec = string.Empty;
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null && r.RecordType == RecordType.DataRecord)
            {
                stt_rec = r.Cells["stt_rec"].Value.ToString();
            }
            else return;
            currActionTask = ActionTask.View;
            // Same key string as the edit path, so the form locates the record the same way.
            currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
            titleWindow = M_LAN.Equals("V") ? "Xem " + TableName_CatDau : "View " + TableName_CatDau;
            showWindow();
        }
    }
}

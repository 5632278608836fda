/*
 * Runs a modal browse screen over the invoice-template table dmmauhd, keyed by the pair mau_hd and
 * ky_hieu_mau_hd. Run builds the browse and routes function keys and toolbar commands to view,
 * edit, add, copy, change-code, print and delete handlers. The handlers share static state:
 * currActionTask, currSqlTableKey (both key values joined by ';'), titleWindow and LastEditRow.
 * showWindow, GetRow and CheckStatusMauHD read that state, so each handler sets it before calling
 * them. Edit and delete are refused once CheckStatusMauHD finds the template on an approved
 * document. Static helpers read one row by the composite key and insert or rename the related dmbc
 * entries.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using SmDefine;
using LorlaNor;
using SysLib;
using SmReport;
using System.IO;
using System.Windows;
using JalroTra;
using SmErrorLib;
using LordeVik;
using Infragistics.Windows.DataPresenter;

namespace ZalriNix
{
    /// <summary>
    /// The browse handlers are instance methods, but all state is static, so other code can read
    /// the current action and key through the type.
    /// </summary>
    public class StartUp : SmVoucherLib.StartUpTrans
    {


        #region Declare Public


        // Bảng dữ liệu
        public static string sqlTableName = "dmmauhd";
        /// <summary>
        /// The view is read for the Ctrl+F3 lookup and for printing, while edits and deletes go
        /// against sqlTableName.
        /// </summary>
        public static string sqlTableView = "v_dmmauhd";
        /// <summary>
        /// First key column: the first part of currSqlTableKey and the column GetAdvance filters
        /// print rows by.
        /// </summary>
        public static string SqlTableKey = "mau_hd";
        /// <summary>
        /// Second key column, always placed after SqlTableKey in currSqlTableKey so its parts line
        /// up with SqlTableKey3.
        /// </summary>
        public static string SqlTableKey2 = "ky_hieu_mau_hd";
        /// <summary>
        /// Both key columns joined by ';', for library calls that take a key list. GetRow also
        /// splits it to filter by both columns.
        /// </summary>
        public static string SqlTableKey3 = "mau_hd;ky_hieu_mau_hd";

        // Tên bảng
        public static string TableName = "mẫu hóa đơn";

        // Xác định hành động
        public static ActionTask currActionTask = ActionTask.None;

        // Khóa chính
        public static string currSqlTableKey = string.Empty;
        /// <summary>
        /// Holds the second key value while Sua and Xoa build currSqlTableKey.
        /// </summary>
        public static string ky_hieu = string.Empty;


        // Tiêu đề cửa sổ
        public static string titleWindow = string.Empty;

        // Xác định có phải đang làm tham chiếu
        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Filled by the Ctrl+F3 handler with the selected row as table 0 and a blank table as
        /// table 1. In declares a local of the same name and does not touch this field.
        /// </summary>
        public static System.Data.DataSet dsSource;

        // Thông tin lưu lại
        public static System.Data.DataRow LastEditRow = null;
        // Bộ duyệt
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        /// <summary>
        /// Set to true before each form or delete starts.
        /// </summary>
        public static bool IsCancel = true;

        #endregion



        #region RUN
        //***************************************************************
        // Kích hoạt làm việc ban đầu
        //***************************************************************
        public override void Run()
        {
            // Set first, before any library call in the try block.
            StartupBase.Namespace = "ZalriNix";

            try
            {
                // The language option: "V" picks the Vietnamese titles throughout this class, and
                // any other value picks English.
                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();

                // CommandInfo is the menu command's row; later code reads its "bar", "bar2" and
                // "rep_file" fields.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(
                               StartupBase.SysObj,
                               StartupBase.Menu_Id);

                // Khởi tạo một bộ duyệt
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(StartupBase.SysObj,
                                                          sqlTableName);
                // For example, M_LAN "V" takes the title from "bar", and anything else takes it
                // from "bar2". The choice is passed through Cat_Dau before display.
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);

                // Thêm phím nóng cho bộ duyệt
                #region ADD shortkey
                oBrowse.frmBrw.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyUp);
                // Key map: F2 view, F3 edit, F4 add, Ctrl+F4 copy, F6 change code, F7 print, F8
                // delete. Ctrl+F3 has no browse event and is caught by the window's PreviewKeyUp
                // instead.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                #endregion

                // Gán sự kiện cho thanh công cụ
                #region BINDDING function to ToolBar
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                // Toolbar commands reach the same methods as the keys, so the guards on
                // currActionTask apply whichever way an action starts.
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);
                #endregion

                // Tag for the browse window's text lookup.
                oBrowse.frmBrw.LanguageID = "ZalriNix_2";
                // Làm cho bộ duyệt xuất hiện

                oBrowse.ShowDialog();

            }
            catch (Exception ex)
            {
                // Covers setup and the whole modal session, because ShowDialog blocks inside this
                // try. An error is logged and Run returns.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion


        #region ToolBar Event

        /// <summary>
        /// Window-level key handler that reacts only to Ctrl+F3. It loads the selected template,
        /// then opens FrmIn with a match pattern built from the template's file code.
        /// </summary>
        private void frmBrw_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

            // Nothing happens while another action is open or when no row is selected.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            // Non-data records, such as group rows, have no key cells to read.
            if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
            if (e.Key == System.Windows.Input.Key.F3 && (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
            {
                dsSource = new System.Data.DataSet();
                // Key format "M1;K1": mau_hd first, then ky_hieu_mau_hd, in the same order as
                // SqlTableKey3.
                currSqlTableKey = String.Format("{0};{1}", oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString(), oBrowse.ActiveRecord.Cells[SqlTableKey2].Value.ToString());
                // currActionTask is None here, so GetRow filters by both key parts instead of
                // returning the empty layout used for Add.
                System.Data.DataTable dtDmmauhd = GetRow(sqlTableView);
                dsSource.Tables.Add(dtDmmauhd.Copy());

                DataTable dt = new System.Data.DataTable();
                // The added table has no columns, so the ten rows added below are all blank.
                dsSource.Tables.Add(dt.Copy());

                // Tạo một bảng trống làm Table 1 bởi report bắt buộc phải có 2 bảng dữ liệu gửi vào
                for (int i = 0; i < 10; i++)
                {
                    DataRow newRow = dsSource.Tables[1].NewRow();
                    dsSource.Tables[1].Rows.Add(newRow);
                }

                // The first found row's ma_file_dmloaihdthue is trimmed and given a trailing '%'.
                // For example, "HD01 " becomes "HD01%". dsSource is kept in the static field
                // rather than passed to the form.
                FrmIn oFrmIn = new FrmIn(dsSource.Tables[0].Rows[0]["ma_file_dmloaihdthue"].ToString().Trim() + "%");
                oFrmIn.ShowDialog();
            }
        }

        //***************************************************************
        // Đổi mã, xem, sửa, thêm, [xóa, in]
        //***************************************************************

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        /// <summary>
        /// Copy shares the Add window title but stores the source row's key, so the form and GetRow
        /// can see which row it started from.
        /// </summary>
        private void Copy()
        {
            // Unlike view and edit, this guard does not test RecordType.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = String.Format("{0};{1}", oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString(), oBrowse.ActiveRecord.Cells[SqlTableKey2].Value.ToString());
            titleWindow = M_LAN.Equals("V") ? "Them mau hoa don" : "Add new invoice";
            showWindow();
            // Once the modal form closes, the browse is reloaded around LastEditRow when one is
            // set.
            if (LastEditRow != null)
            {
                oBrowse.frmBrw.ReloadData(LastEditRow);
            }
        }

        void ToolBar_Cm_DoiMa()
        {
            DoiMa();
        }

        void ToolBar_Cm_In()
        {
            In();
        }

        void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        void ToolBar_Cm_Sua()
        {
            Sua();
        }

        void ToolBar_Cm_Moi()
        {
            Them();
        }

        //***************************************************************
        // Xem
        //***************************************************************

        void oBrowse_F2(object sender, EventArgs e)
        {
            // Same guards as the Ctrl+F3 handler: no open action, a selected record, and a data
            // record.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

            IsCancel = true;
            // View opens the form read-only, and showWindow skips the reload for this action.
            currActionTask = ActionTask.View;
            currSqlTableKey = String.Format("{0};{1}", oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString(), oBrowse.ActiveRecord.Cells[SqlTableKey2].Value.ToString());
            titleWindow = M_LAN.Equals("V") ? "Xem thong tin mau hoa don" : "View information of invoice";
            showWindow();
        }

        //***************************************************************
        // Sửa
        //***************************************************************

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
            // The composite key is built here before the issued check, because CheckStatusMauHD
            // reads it from currSqlTableKey.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            ky_hieu = oBrowse.ActiveRecord.Cells["ky_hieu_mau_hd"].Value.ToString();
            currSqlTableKey = currSqlTableKey + ";" + ky_hieu;

            // The check runs before currActionTask is set, so a refused edit leaves the state at
            // None.
            if (CheckStatusMauHD())
            {
                ExMessageBox.Show(555, StartupBase.SysObj, "Mẫu hóa đơn này đã phát hành, không được sửa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            IsCancel = true;
            currActionTask = ActionTask.Edit;
            titleWindow = M_LAN.Equals("V") ? "Sua thong tin mau hoa don" : "Modify information of invoice";
            showWindow();
        }

        #region Hàm , check mẫu đã phát hành hay chưa ?
        /// <summary>
        /// Returns true when an approved header in ph89 (ngay_duyet not null) has a ct89 line with
        /// this mau_hd and kh_hd, and either kh_hd ends in 'T' or the template has mau_tu_in = 2.
        /// Precondition: currSqlTableKey must contain ';', because part [1] is read.
        /// </summary>
        private bool CheckStatusMauHD()
        {
            System.Data.SqlClient.SqlCommand oSqlCommand = new System.Data.SqlClient.SqlCommand("SELECT 1 " +
                    "FROM ph89 a " +
                    "WHERE EXISTS (SELECT 1 FROM ct89 b WHERE mau_hd = @mau_hd AND kh_hd = @kh_hd AND a.stt_rec = b.stt_rec and " +
                    "((kh_hd LIKE '%T') OR " +
                    "EXISTS ( SELECT 1 FROM dmmauhd WHERE mau_hd = @mau_hd AND mau_tu_in = 2))) AND " +
                    "ngay_duyet IS NOT NULL");
            // For example, "01GTKT;AA/20T" gives @mau_hd "01GTKT" and @kh_hd "AA/20T", and that
            // kh_hd matches the LIKE '%T' branch.
            oSqlCommand.Parameters.Add("@mau_hd", System.Data.SqlDbType.VarChar).Value = currSqlTableKey.Split(';')[0];
            oSqlCommand.Parameters.Add("@kh_hd", System.Data.SqlDbType.VarChar).Value = currSqlTableKey.Split(';')[1];

            DataSet ds = StartupBase.SysObj.ExcuteReader(oSqlCommand);

            // A null result, no tables or no rows all count as not issued.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return true;
            else
                return false;
        }
        #endregion

        //***************************************************************
        // Thêm
        //***************************************************************

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Add does not need a selected record. GetRow returns an empty layout for this action
        /// through the "1=0" filter.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None) return;

            IsCancel = true;
            currActionTask = ActionTask.Add;
            titleWindow = M_LAN.Equals("V") ? "Them mau hoa don" : "Add new invoice";
            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        //***************************************************************
        // Đổi mã
        //***************************************************************

        private void DoiMa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            // This check reads the grid's status cell rather than querying the database. A value
            // of "1" blocks the change.
            if (oBrowse.ActiveRecord.Cells["status"].Value.ToString() == "1")
            {
                ExMessageBox.Show(560, StartupBase.SysObj, "Mẫu hóa đơn này đã phát hành, không được đổi mã!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Both key columns are passed, so the rename works on the composite key.
            LorlaNor.SysFunc.ChangeListID(StartupBase.SysObj, sqlTableName, oBrowse, SqlTableKey3);
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        //***************************************************************
        // In
        //***************************************************************
        private void In()
        {
            // Selects the browse's configured fields from the view. The result gives
            // DSCopyWithFilter a dataset to fill.
            SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select " + LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);

            // Đọc dữ liệu từ SQL
            DataSet dsSource = StartupBase.SysObj.ExcuteReader(cmd);

            // rep_file may list several report files separated by ';', and only the first is used.
            // For example, "a;b" gives "a".
            ReportManager oReportManager = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString().Split(';')[0]);

            // Trường hợp chạy in báo cáo
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dsSource, "Table");

            // The same command object is reused with new text. It had no parameters before, so
            // @advance is its only one.
            cmd.CommandText = "exec ZalriNix_In @advance";
            cmd.Parameters.Add("@advance", System.Data.SqlDbType.NVarChar).Value = GetAdvance(dsSource);

            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            // A null result or an empty dataset ends printing without a message.
            if (ds == null || ds.Tables.Count == 0) return;

            oReportManager.Preview(ds);
        }

        /// <summary>
        /// Builds a where clause that lists every mau_hd in table 0. For rows "A1" and "B'2" it
        /// returns "where 1=1 and (mau_hd = 'A1' or mau_hd = 'B''2')". With no rows it returns
        /// "where 1=1", which places no limit on mau_hd. Each value is trimmed and its quotes are
        /// doubled.
        /// </summary>
        private String GetAdvance(DataSet dsPrint)
        {
            string fic = "mau_hd";
            string advance = "where 1=1";
            if (dsPrint != null && dsPrint.Tables.Count > 0 && dsPrint.Tables[0].Rows.Count > 0)
            {
                advance += " and (" + fic + " = '" + dsPrint.Tables[0].Rows[0][fic].ToString().Trim().Replace("'", "''") + "'";
                for (int i = 1; i < dsPrint.Tables[0].Rows.Count; i++)
                {
                    advance += " or " + fic + " = '" + dsPrint.Tables[0].Rows[i][fic].ToString().Trim().Replace("'", "''") + "'";
                }
                advance += ")";
            }

            return advance;
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        //***************************************************************
        // Xóa
        //***************************************************************

        private void Xoa()
        {
            // Same guards as edit: no open action and a selected data record.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            ky_hieu = oBrowse.ActiveRecord.Cells["ky_hieu_mau_hd"].Value.ToString();
            currSqlTableKey = currSqlTableKey + ";" + ky_hieu;

            // Issued templates are refused before any permission or dependency check runs.
            if (CheckStatusMauHD())
            {
                ExMessageBox.Show(565, StartupBase.SysObj, "Mẫu hóa đơn này đã phát hành, không được xóa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            IsCancel = true;

            bool IsRefresh = false;

            // currActionTask is set to Delete before CheckPermission because permission is checked
            // per action. Every path through the if/else below reaches the reset to None.
            currActionTask = ActionTask.Delete;

            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    // The parameter is named after SqlTableKey (@mau_hd), but it carries the
                    // combined "mau;kyhieu" value.
                    SqlCommand oSqlCommand = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                    oSqlCommand.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = sqlTableName;
                    oSqlCommand.Parameters.Add("@" + SqlTableKey, System.Data.SqlDbType.Char).Value = currSqlTableKey;

                    int code = (int)StartupBase.SysObj.ExcuteScalar(oSqlCommand);

                    // A result greater than zero allows the delete. Zero or less means the
                    // template is already in use.
                    if (code > 0)
                    {
                        // The confirmation defaults to No, so only an explicit Yes deletes the
                        // row.
                        if (ExMessageBox.Show(570, StartupBase.SysObj, "Có thật sự muốn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            IsRefresh = true;
                            deleteRowByKey(sqlTableName);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(575, StartupBase.SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here.
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(580, StartupBase.SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            currActionTask = ActionTask.None;
            // The browse is reloaded only when the user confirmed a delete.
            if (IsRefresh) oBrowse.frmBrw.ReloadData();
        }



        /// <summary>
        /// Re-reads the row from the base table by currSqlTableKey, since currActionTask is Delete
        /// and not Add. It passes the first row and both key columns to the library delete, and
        /// does nothing when no row comes back.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            System.Data.DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0) LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey3, dt.Rows[0], StartupBase.SysObj);
        }

        //***************************************************************
        // Kích hoạt từ các nút của form
        //***************************************************************
        public void Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Mau_hd)
        {
            // Entry point for other screens, such as lookups. It sets the action from Mode before
            // the permission check, and each handled case replaces StartupBase.SysObj with the
            // caller's object.
            currActionTask = Mode;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                // Marks that the form is being opened from outside the browse.
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;

                            titleWindow = M_LAN.Equals("V") ? "Them mau hoa don" : "Add new invoice";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            // Current_Mau_hd must be in "mau;kyhieu" form, because
                            // CheckStatusMauHD splits it and reads part [1].
                            currSqlTableKey = Current_Mau_hd;
                            if (CheckStatusMauHD())
                            {
                                ExMessageBox.Show(585, StartupBase.SysObj, "Mẫu hóa đơn này đã phát hành, không được sửa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                // Resets the action so a later call is not blocked by a leftover
                                // Edit.
                                currActionTask = ActionTask.None;
                                return;
                            }
                            titleWindow = M_LAN.Equals("V") ? "Sua thong tin mau hoa don" : "Modify information of invoice";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Mau_hd;
                            titleWindow = M_LAN.Equals("V") ? "Xem thong tin mau hoa don" : "View information of invoice";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                        break;
                }
            }
            else
            {
                // titleWindow holds whatever title was set last, because this path does not assign
                // it.
                ExMessageBox.Show(590, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }
        /// <summary>
        /// Checks permission again for currActionTask, then opens the form modally, editable for
        /// every action except View. When the form closes, the browse is reloaded around
        /// LastEditRow. The oBrowse null check covers calls through Extend_oBrowse_Command when no
        /// browse was built.
        /// </summary>
        private void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                newForm oNewForm = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        oNewForm.EnableEditMode(false);

                        break;
                    case ActionTask.Edit:
                        oNewForm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        oNewForm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        oNewForm.EnableEditMode(true);
                        break;
                }
                oNewForm.ShowDialog();

                // View changes nothing, so no reload is needed.
                if (currActionTask == ActionTask.View) return;
                if (LastEditRow != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditRow);
            }
            else
            {
                ExMessageBox.Show(595, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // On refusal the action is cleared so the next command can run.
                currActionTask = ActionTask.None;
            }
        }
        #endregion


        #region Code Other
        //***************************************************************
        // Lấy thông tin về một dòng dữ liệu
        //***************************************************************
        public static System.Data.DataTable GetRow(string sqlTableName)
        {
            // Returns the rows matching currSqlTableKey, or none with their column layout when the
            // action is Add. Returns null if a SqlException occurs.
            System.Data.DataTable dt = null;
            System.Data.SqlClient.SqlCommand oSqlCommand = new System.Data.SqlClient.SqlCommand();

            try
            {
                string code = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    // "1=0" returns the table's columns with no rows, which gives a new record a
                    // layout to use.
                    code += "1=0";
                }
                else
                {
                    System.Data.DataTable dtField = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    string[] arrCode = currSqlTableKey.Split(';');
                    string[] arrKey = SqlTableKey3.Split(';');
                    // One condition per field named in SqlTableKey3, paired by position with the
                    // parts of currSqlTableKey. For example, key "M1;K1" gives
                    // "where mau_hd=@mau_hd and ky_hieu_mau_hd=@ky_hieu_mau_hd"; a key with only
                    // "M1" filters by mau_hd alone. Each parameter takes its SQL
                    // type from the column's datatype.
                    for (int i = 0; i < arrKey.Count() && i < arrCode.Length; i++)
                    {
                        if (i > 0) code += " and";
                        // The column's row from the field list gives its datatype, which decides
                        // the parameter's SqlDbType.
                        DataRow[] foundRows = dtField.Select("name='" + arrKey[i] + "'");
                        code += " " + arrKey[i] + "=@" + arrKey[i];
                        oSqlCommand.Parameters.Add("@" + arrKey[i], LordeVik.ListFunc.GetSqlDBType(foundRows[0]["datatype"].ToString())).Value = arrCode[i];
                    }
                }
                oSqlCommand.CommandText = code;
                // Only the first result table is returned.
                dt = StartupBase.SysObj.ExcuteReader(oSqlCommand).Tables[0];
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            return dt;
        }

        /// <summary>
        /// Runs the stored procedure that creates a dmbc entry for a template. Both arguments are
        /// trimmed and sent as varchar of size 64 and 128. Returns the procedure's result set, or
        /// null after a logged error.
        /// </summary>
        public static System.Data.DataSet InsertDmbcFromDmmauhd(string ma_file, string stt_mau_hd)
        {
            System.Data.DataSet ds = null;
            try
            {
                System.Data.SqlClient.SqlCommand oSqlCommand = new System.Data.SqlClient.SqlCommand();
                oSqlCommand.CommandText = @"exec [Proc_InsertDmbc_FromDmmauhd] @ma_file, @stt_mau_hd";

                oSqlCommand.Parameters.Add("@ma_file", System.Data.SqlDbType.VarChar, 64).Value = ma_file.Trim();
                oSqlCommand.Parameters.Add("@stt_mau_hd", System.Data.SqlDbType.VarChar, 128).Value = stt_mau_hd.Trim();

                ds = StartupBase.SysObj.ExcuteReader(oSqlCommand);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return ds;
        }
        /// <summary>
        /// Renames dmbc.ma_file from old to new. The old value is matched with LIKE, so '%' or '_'
        /// in it act as wildcards; for example, "HD01%" renames every file code starting with
        /// "HD01". Returns null after a logged error.
        /// </summary>
        public static System.Data.DataSet UpdateDmbcFromDmmauhd(string ma_file_old, string ma_file_new, string stt_mau_hd)
        {
            System.Data.DataSet ds = null;
            try
            {
                System.Data.SqlClient.SqlCommand oSqlCommand = new System.Data.SqlClient.SqlCommand();
                oSqlCommand.CommandText = @"UPDATE dmbc SET ma_file = @ma_file_new WHERE ma_file LIKE @ma_file_old;";

                oSqlCommand.Parameters.Add("@ma_file_old", System.Data.SqlDbType.VarChar, 48).Value = ma_file_old;
                oSqlCommand.Parameters.Add("@ma_file_new", System.Data.SqlDbType.VarChar, 48).Value = ma_file_new;

                ds = StartupBase.SysObj.ExcuteReader(oSqlCommand);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return ds;
        }
        /// <summary>
        /// Reads a whole file into a byte array. On any error it shows the message in a box and
        /// returns null.
        /// </summary>
        private static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            byte[] FileByte = null;

            try
            {
                FileStream fs = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                // The file length is cast to int, so this read is limited to files under 2 GB.
                FileByte = br.ReadBytes((int)fs.Length);
                br.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return FileByte;
        }
        #endregion

    }
}

/*
 * Run sets up the cdhd maintenance list. It reads options and system variables into static fields,
 * asks StartFrm for the period date and unit, loads rows through the command's stored procedure,
 * and shows them in FormBrowse1. Grid keys and toolbar buttons call handlers that set the shared
 * currActionTask, and usually currSqlTableKeyValue, before showWindow opens NewFrm. The key
 * handlers act only while currActionTask is None, and window_Closed puts it back to None. Deletes
 * run straight against CDHD and then drop the matching row from the static dt behind the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using COHDSD0;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using DalnoLio;
using SmDefine;
using ZalsaNex;
using SysObject = SysLib.SysObject;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using MessageBox = System.Windows.MessageBox;
using System.Diagnostics;

namespace COHDSD0
{
    class StartUp : StartupBase
    {
        #region Khai bao bien can thiet cua chuong trinh
        public static string sqlTableName = "cdhd";
        public static string sqlTableView = "cdhd";
        /// <summary>
        /// Key columns are separated by semicolons, and GetCurrKeyValueToString reads them in this
        /// order, so key strings are built as tk first, then ma_hd.
        /// </summary>
        public static string SqlTableKey = "tk;ma_hd";
        public static string TableName = "cdhd";
        /// <summary>
        /// The list is built on this table's DefaultView. Run fills it from the stored procedure,
        /// the delete handler removes rows from it, and Extend_oBrowse_Command replaces it with its
        /// own query result.
        /// </summary>
        public static DataTable dt = new DataTable();
        public static ActionTask currActionTask = ActionTask.None; // None is the idle state the comments call Display
        /// <summary>
        /// Set from the active record before a view, edit or delete, as trimmed values joined by
        /// semicolons.
        /// </summary>
        public static string currSqlTableKeyValue = string.Empty;
        /// <summary>
        /// Read by showWindow when it builds the no-permission message.
        /// </summary>
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Set to true only by Extend_oBrowse_Command and never reset in the code shown.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        public static int M_User_Id = 0;

        public static string M_MA_NT0 = "";
        public static string M_ROUND = "";
        public static string M_ROUND_NT = "";
        public static string M_IP_TIEN_NT = "";
        public static string M_IP_TIEN = "";
        public static string M_MA_DVCS = "";
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        /// <summary>
        /// Starts as a system variable and may be replaced in StartFrm. It is passed to the stored
        /// procedure, compared with M_NGAY_KS by KiemTraNgayChungTu, and supplies the year used in
        /// deletes.
        /// </summary>
        public static System.DateTime M_NGAY_KY1;
        public static System.DateTime M_NGAY_KS;
        /// <summary>
        /// Run reads the bar/bar2, store_proc and VBrowse1/EBrowse1 columns from this row.
        /// </summary>
        static DataRow CommandInfo;
        private string strBrowse = "";
        #endregion

        #region Process Event of Start Up
        public override void Run()
        {
            #region Khoi tao bang
            // Nhung cot trong bang du lieu phai co ten trung voi ten khai bao
            //-------------------------------------------------------------
            Namespace = GetType().Namespace;
            // This must be loaded before the dialog and the list, because the title, procedure
            // name and browse layout below all come from it.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
            // The default unit is the first DmdvcsInfo row; with no rows, M_MA_DVCS keeps its
            // previous value.
            if (SysObj.DmdvcsInfo.Rows.Count > 0)
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            M_ROUND = SysObj.GetSysVar("M_ROUND").ToString();
            M_ROUND_NT = SysObj.GetSysVar("M_ROUND_NT").ToString();
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            // These are direct casts, so both system variables must hold DateTime values or an
            // InvalidCastException is thrown.
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // user_id goes through Convert.ToInt16, so it must be a whole number within Int16
            // range or the conversion throws.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // ------------------------------------------------------------------
            // Lay trinh tu cac form khai bao
            //
            StartFrm frmStart = new StartFrm();
            frmStart.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            // Run waits here until StartFrm is hidden by OK or closed.
            frmStart.ShowDialog();

            // Cancel or any close of the dialog ends Run before the list is loaded.
            if (frmStart.isClose)
                return;
            #endregion

            #region Tai danh sach chinh
            //Khoi tao cac ham
            string sqlGetDataString = SysFunc.Cat_Dau(CommandInfo["store_proc"].ToString());
            // The procedure name comes from CommandInfo, and the procedure receives the unit and
            // period date just chosen in StartFrm.
            SqlCommand cmd = new SqlCommand(sqlGetDataString);
            // thiet lap tat ca cac thong so dau vao
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = M_MA_DVCS;
            cmd.Parameters.Add("@ngay_ky1", System.Data.SqlDbType.SmallDateTime).Value = M_NGAY_KY1;

            // Only the first result set is used.
            dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            #endregion

            #region Khoi tao frmBrows
            string titleName = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            // When M_LAN is "V" the VBrowse1 layout is used; otherwise EBrowse1 is used.
            if (StartupBase.M_LAN.Equals("V"))
                strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            else strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
            
            //
            oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(StartupBase.SysObj
                , dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = titleName;
            //
            var _frmBrw = oBrowse as FormBrowse1;
            // F3 and the edit button both end in oBrowse_F3, F4 and the new button end in
            // oBrowse_F4, and F8 and the delete button end in oBrowse_F8.
            _frmBrw.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            _frmBrw.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            _frmBrw.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua); //toolbar
            _frmBrw.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            _frmBrw.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them); //tool bar
            _frmBrw.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            _frmBrw.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa); //tool bar

            _frmBrw.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

            // The sort uses the same columns as SqlTableKey.
            oBrowse.ObrowseView.Sort = "tk,ma_hd";

            oBrowse.frmBrw.LanguageID = "COHDSD0_2";

            // Blocks until the list is closed, for example by oBrowse_Esc.
            _frmBrw.ShowDialog();
            #endregion
            // Ends the application once the list closes, unless it runs inside ZalnoVel, matching
            // StartFrm.Form_Closed.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        // su kien keyup F2
        void oBrowse_F2(object sender, EventArgs e)
        {
            //Xem chi tiet
            DataRecord dr = oBrowse.ActiveRecord;
            // Viewing skips KiemTraNgayChungTu, so records stay viewable after the period is
            // locked, unlike edit, add and delete.
            if (dr != null)
            {
                // Another action is still open, so this key press is ignored.
                if (currActionTask != ActionTask.None)
                    return;
                // Set before showWindow, which uses currActionTask both for the permission check
                // and to choose the form mode.
                currActionTask = ActionTask.View;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem hoa don dau ky" : "Fixed monthly invoices";
                showWindow();
            }
        }
        
        /// <summary>
        /// Closing frmBrw ends the ShowDialog call at the end of Run.
        /// </summary>
        void oBrowse_Esc(object sender, EventArgs e)
        {
            (oBrowse as FormBrowse1).frmBrw.Close();
        }

        /// <summary>
        /// The toolbar edit button reuses the F3 handler; that handler never reads its null sender
        /// or arguments.
        /// </summary>
        void v_Sua() //sua
        {
            oBrowse_F3(null, null);
        }

        // su kien keyup F3
        void oBrowse_F3(object sender, EventArgs e)
        {
            // A locked period stops editing before any record is read or any state is changed.
            if(!KiemTraNgayChungTu())
            {
                return;
            };
            DataRecord dr = oBrowse.ActiveRecord;
            if (dr != null)
            {
                if (currActionTask != ActionTask.None)
                    return;

                currActionTask = ActionTask.Edit;
                currSqlTableKeyValue = GetCurrKeyValueToString(oBrowse.ActiveRecord, SqlTableKey);
                titleWindow = StartupBase.M_LAN.Equals("V") ? "Sua hoa don dau ky" : "Fixed monthly invoices";
                showWindow();
            }
        }

        void v_Them() //them moi
        {
            oBrowse_F4(null, null);
        }

        // su kien add F4
        void oBrowse_F4(object sender, EventArgs e)
        {
            // Adding needs no active record, and currSqlTableKeyValue keeps whatever value it last
            // had.
            if (!KiemTraNgayChungTu())
            {
                return;
            };
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.Add;
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm hóa đơn đầu kỳ " : "Add the first month bill";
            showWindow();
        }

        void v_Xoa() //xoa
        {
            oBrowse_F8(null, null);
        }
        
        // su kien xoa F8
        void oBrowse_F8(object sender, EventArgs e)
        {
            // A locked period blocks deletion before the confirmation prompt appears.
            if (!KiemTraNgayChungTu())
            {
                return;
            };
            DataRecord dr = oBrowse.ActiveRecord;
            if (dr != null)
            {
                // Only records whose RecordType is DataRecord can be deleted; any other record
                // type is ignored.
                if (dr.RecordType == RecordType.DataRecord)
                {
                    // The prompt defaults to No, and declining leaves currActionTask untouched.
                    if (ExMessageBox.Show(595, StartupBase.SysObj, "Có chắc chắn xóa không?", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(),
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                        == MessageBoxResult.Yes)
                    {
                        // The busy check runs only after the user confirms; if another action is
                        // open, nothing is deleted.
                        if (currActionTask != ActionTask.None)
                            return;
                        currSqlTableKeyValue = GetCurrKeyValueToString(dr, SqlTableKey);
                        // Delete is set before the permission check, because CheckPermission is
                        // asked about currActionTask.
                        currActionTask = ActionTask.Delete;

                        if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
                        {
                            // Values are trimmed so they compare equal to the RTrim'd columns in
                            // the statement below.
                            var tk = dr.Cells["tk"].Value.ToString().Trim();
                            var ma_hd = dr.Cells["ma_hd"].Value.ToString().Trim();
                            var ma_dvcs = dr.Cells["ma_dvcs"].Value.ToString().Trim();
                            var ma_kh = dr.Cells["ma_kh"].Value.ToString().Trim();

                            // The row is matched column by column: year, unit, account, contract
                            // and customer, each trimmed.
                            var key = (NgayTC.GetYearOfDate(M_NGAY_KY1)).ToString();

                            // @key is the year that NgayTC.GetYearOfDate returns for M_NGAY_KY1,
                            // as text, compared with the nam column formatted by str(nam,4) and
                            // right-trimmed.
                            var sqlKey = "DELETE FROM CDHD WHERE RTrim(str(nam,4)) = @key AND RTrim(ma_dvcs) = @ma_dvcs AND RTrim(tk) = @tk AND RTrim(ma_hd) = @ma_hd AND RTrim(ma_kh) = @ma_kh";

                            var cmd = new SqlCommand(sqlKey);
                            cmd.Parameters.Add("@key", System.Data.SqlDbType.VarChar).Value = key;
                            cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;
                            cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk;
                            cmd.Parameters.Add("@ma_hd", System.Data.SqlDbType.VarChar).Value = ma_hd;
                            cmd.Parameters.Add("@ma_kh", System.Data.SqlDbType.VarChar).Value = ma_kh;

                            // The local row is removed only when the database reports at least one
                            // affected row. The loop compares tk, ma_dvcs, ma_hd and ma_kh (not
                            // the year), removes the first match, then sets i to Count to end the
                            // loop.
                            if (StartupBase.SysObj.ExcuteNonQuery(cmd) > 0)
                            {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                    if (dt.Rows[i]["tk"].ToString().Trim() == tk
                                        && dt.Rows[i]["ma_dvcs"].ToString().Trim() == ma_dvcs
                                        && dt.Rows[i]["ma_hd"].ToString().Trim() == ma_hd
                                        && dt.Rows[i]["ma_kh"].ToString().Trim() == ma_kh)
                                        {
                                            dt.Rows.RemoveAt(i);
                                            i = dt.Rows.Count;
                                        }

                            }

                                // Reset whether or not a row was removed, so the handlers accept
                                // the next action.
                                currActionTask = ActionTask.None;
                        }
                        else
                        {
                            // Permission was refused, so nothing is sent to the database and the
                            // task is released.
                            ExMessageBox.Show(510, StartupBase.SysObj, "Không có quyền xóa [" + StartUp.TableName + "]",
                                StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            currActionTask = ActionTask.None;
                        }
                    }
                }

            }
        }

        #endregion
        #region Khai bao cac ham co ban cua List form
        /// <summary>
        /// Can le trai gia tri theo do dai
        /// neu value = null thi tra ve string.Empty
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        internal static string PadLeft(object str, int length)
        {
            // DBNull is treated like null and also gives an empty string.
            if (str == null || str == DBNull.Value)
                return "";

            // Example: PadLeft(" 12 ", 5) trims to "12" and pads to "   12"; a trimmed value
            // already as long as length is returned unchanged.
            return str.ToString().Trim().PadLeft(length,' ');
        }

        /// <summary>
        /// lay danh sach cac key tu datarecord
        /// </summary>
        /// <param name="r"></param>
        /// <param name="SqlTableKey"></param>
        /// <returns></returns>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            // A null record or a record without a data item gives an empty string.
            if (r != null && r.DataItem != null)
            {
                string[] keys = SqlTableKey.Split(';');
                string rs = string.Empty;
                for (int i = 0; i < keys.Length; i++)
                {
                    string key = keys[i];
                    // A DBNull key column adds nothing to the result, not even a separator.
                    if (!(r.DataItem as System.Data.DataRowView)[keys[i]].Equals(DBNull.Value))
                        rs += (r.DataItem as System.Data.DataRowView)[keys[i]].ToString().Trim() + ";";
                }
                // This drops the trailing semicolon, so tk "131" and ma_hd "HD01" first build
                // "131;HD01;" and then return "131;HD01".
                if (rs.Length > 2)
                    rs = rs.Substring(0, rs.Length - 1);
                return rs;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Tra ve noi dung duoc loc tu truong key
        ///  voi 2 tham so la danh sach cot key va danh sach gia du lieu key
        /// </summary>
        /// <param name="_listSqlKey">ma_kh</param>
        /// <param name="_listSQlKeyValue">ma_kh</param>
        /// <returns></returns>
        public static string CreateSqlfilter(string _listSqlKey, string _listSQlKeyValue)
        {
            // Keys and values are paired by position, so the value list must have at least as many
            // entries as the key list.
            string[] keys = _listSqlKey.Split(';');
            string[] keyValues = _listSQlKeyValue.Split(';');
            string result = "";
            for (int i=0;i<keys.Length;i++)
            {
                // Example: keys "tk;ma_hd" with values "131;HD01" build " tk = '131' and ma_hd =
                // 'HD01' and".
                result = result + " " + keys[i] + " = '" + keyValues[i] + "' and";
            }
            if (result.Length > 3)
            {
                // Cutting the last three characters removes the final "and" but keeps the space
                // before it, giving " tk = '131' and ma_hd = 'HD01' ".
                result = result.Substring(0, result.Length - 3);

                return result;
            }
            else
                return string.Empty;

        }
        #endregion
        #region define command #2
        /// <summary>
        /// Mo form nhap lieu
        /// Neu kieu Add se tu khoi tao bang rong
        /// Neu kieu Edit se lay du lieu tu sqlTableView
        /// </summary>
        /// <param name="Mode"></param>
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // Unlike the key handlers, this overwrites currActionTask without checking that it is
            // None. The new value then drives both the permission check and the switch below.
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            DalnoLio.StartupBase.SysObj = SysObj;
                            // "where 1=0" returns no rows but keeps the table's columns, giving an
                            // empty dt with the right schema for a new record.
                            SqlCommand cmdInsert = new SqlCommand("select * from " + sqlTableView + " where 1=0");
                            dt = SysObj.ExcuteReader(cmdInsert).Tables[0];
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "thêm mới " : "Add new";
                            showWindow();
                            // Reset after the modal NewFrm returns; window_Closed has already set
                            // it on close as well.
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            DalnoLio.StartupBase.SysObj = SysObj;
                            currSqlTableKeyValue = Current_Ma_kh;
                            // This path filters by ma_kh only, not by SqlTableKey, and
                            // Current_Ma_kh also becomes currSqlTableKeyValue.
                            SqlCommand cmd = new SqlCommand("select * from " + sqlTableView + " where ma_kh=@ma_kh");
                            cmd.Parameters.Add("@ma_kh", System.Data.SqlDbType.Char).Value = Current_Ma_kh;
                            dt = SysObj.ExcuteReader(cmd).Tables[0];
                            //
                            titleWindow = StartupBase.M_LAN.Equals("V") ? "sửa thông tin" : "edit ";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                // Only Add and Edit show a refusal message; for any other mode the task is reset
                // without a message.
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        ExMessageBox.Show(515, SysObj,
                            "Không có quyền thêm mới [" + TableName + "]"
                            , SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                    case ActionTask.Edit:
                        ExMessageBox.Show(520, SysObj,
                            "Không có quyền sửa thông tin [" + TableName + "]"
                            , SysObj.GetOption("M_FAST_VER").ToString());
                        break;
                }
                currActionTask = ActionTask.None;
            }
        }
        #endregion
        #region Hàm mở form nhập dữ liệu
        private void showWindow()
        {
            // Permission is checked again here for currActionTask, so every route to NewFrm goes
            // through this check. In both branches, focus then returns to the list window.
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                NewFrm newFrm = new NewFrm();
                // Only View opens a read-only form. Edit, Save and Add enable editing, and any
                // other task opens NewFrm with its default title and mode.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        newFrm.Title = StartupBase.M_LAN.Equals("V") ? "Xem so du don hang" : "View the balance of the contract";
                        newFrm.EnableEditMode(false);
                        newFrm._confirmGridview.ButtonType = 1; // was ButtonType.Ok: one button
                        break;
                    case ActionTask.Edit:
                        newFrm.Title = StartupBase.M_LAN.Equals("V") ? "Sua so du don hang" : "Edit the balance of the contract";
                        newFrm.EnableEditMode(true);
                        break;
                    case ActionTask.Save:
                        newFrm.Title = StartupBase.M_LAN.Equals("V") ? "Them so du don hang" : "Add the balance of the contract";
                        newFrm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        newFrm.Title = StartupBase.M_LAN.Equals("V") ? "Them so du don hang" : "Add the balance of the contract";
                        newFrm.EnableEditMode(true);
                        break;
                }
                // Subscribed before ShowDialog, so closing NewFrm always puts currActionTask back
                // to None.
                newFrm.Closed += new EventHandler(window_Closed);
                newFrm.ShowDialog();
            }
            else
            {
                // The refusal text uses titleWindow, which each caller sets before calling
                // showWindow.
                ExMessageBox.Show(525, StartupBase.SysObj,
                        "Không có quyền [" + titleWindow.ToLower() + "]"
                        , StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            (oBrowse.frmBrw as JalroTra.Form).Focus();
        }

        /// <summary>
        /// Releases the action lock, which lets the F2, F3, F4 and F8 handlers accept input again.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }
        #endregion

        /// <summary>
        /// Kiem tra ky ke toan hien hanh chua bi khoa so
        /// </summary>
        /// <returns></returns>
        public static Boolean KiemTraNgayChungTu()
        {

            //Neu ngay dau ky khong lon hon ngay khoa so thi khong cho phep nhap
            if (M_NGAY_KY1 <= M_NGAY_KS)
            {
                // A period start equal to the lock date already counts as locked; only a start
                // strictly after M_NGAY_KS passes. The caption is fixed text rather than
                // M_FAST_VER.
                ExMessageBox.Show(530, StartupBase.SysObj,
                    "Số liệu đã khóa sổ!"
                    , "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Every caller returns immediately on false, so a locked period blocks edit, add
                // and delete.
                return false;
            }
            return true;
        }

        #region Lấy danh sách ngoại tệ
        /// <summary>
        /// Lấy danh mục ngoại tệ từ database
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable LoadDanhMucNgoaiTe()
        {
            // Returns every row of dmnt with only the ma_nt and ten_nt columns, taken from the
            // first result set.
            string sqlDanhMucNgoaiTe = "SELECT ma_nt, ten_nt FROM dmnt";
            System.Data.DataTable _dt = DalnoLio.StartupBase.SysObj.ExcuteReader(new SqlCommand(sqlDanhMucNgoaiTe)).Tables[0];
            return _dt;
        }

        #endregion
        public static void HuyHoaDonDauKy()
        {
        }
    }
}

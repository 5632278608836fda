/*
 * Runs the periodic allocation definition list. Run first shows StartFrm and stops if it was
 * cancelled. Otherwise it loads rows from v_dmpbdk filtered by preFilter into dt and opens a
 * FormBrowse1 on dt.DefaultView. Function keys and toolbar buttons route to View, Add, Copy, Edit
 * and Delete handlers. The static currActionTask acts as a one-action-at-a-time guard: each
 * handler leaves at once unless it is None. It is reset when NewFrm closes or when the delete path
 * ends. The class also caches the dmloaipbdk lookup table and offers name helpers for allocation
 * types and status values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DalnoLio;
using ZalsaNex;
using SmDefine;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows;

namespace Gldmpbdk
{
    class StartUp : StartupBase
    {
        //Khai báo biến
        /// <summary>       
        /// Tên table chính
        /// </summary>
        /// 
        public static string sqlTableName = "dmpbdk";
        public static string sqlTableView = "v_dmpbdk";
        public static string TableName = "dmpbdk";
        /// <summary>
        /// Filled in Run and bound to the browse grid through its DefaultView; deletions go through
        /// that view so the grid stays in step without a reload.
        /// </summary>
        public static DataTable dt = new DataTable();//data view

        //enum
        /// <summary>       
        /// biến thao tác lưu: Xem,Thêm,Xóa,Sửa
        /// </summary>
        /// 
        public static ActionTask currActionTask = ActionTask.None;

        /// <summary>       
        /// Tên form
        /// </summary>
        /// 
        public static string titleWindow = string.Empty;

        /// <summary>       
        /// Có load từ lookup hay không: true
        /// </summary>
        /// 
        public static bool IsLoadFromLookUp = false;

        /// <summary>       
        /// Biến user_id hiện dùng
        /// </summary>
        /// 
        public static int M_User_Id = 0;

        /// <summary>
        /// Created in Run; every action handler reads the selected row from its ActiveRecord.
        /// </summary>
        public static FormBrowse1 oBrowse;

        /// <summary>
        /// Overwritten by StartFrm's OK handler before Run builds its query.
        /// </summary>
        public static string preFilter = "1=1 ";

        public static SqlCommand cmd;
        
        private static DataRow CommandInfo;

        //***************************************
        public static int Nam, Ky;
        public static string M_MA_DVCS = "";

        /// <summary>
        /// Run looks this voucher code up in dmct, and M_MA_CT_DMCT keeps "VND" only when no row is
        /// found.
        /// </summary>
        public static string Ma_ct = "PK2";
        public static string M_MA_CT_DMCT = "VND";

        public override void Run()
        {

            Namespace = "Gldmpbdk";
            // CommandInfo supplies the captions ("bar"/"bar2") and the browse layout names
            // ("VBrowse1"/"EBrowse1") picked by M_LAN.
            CommandInfo = SysFunc.GetCommandInfo(Menu_Id);

            StartFrm sfrm = new StartFrm();
            sfrm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            sfrm.ShowDialog();
            // isClose still true means the filter dialog was not confirmed, so nothing is queried.
            if (sfrm.isClose == true) return;

            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_MA_DVCS = sfrm.txtma_dvcs.Text.Trim();
            Nam = Convert.ToInt32(sfrm.TxtYear.Text);
            Ky = Convert.ToInt32(sfrm.txtMonth.Text);
            // preFilter is joined into the SQL text, so the quote doubling done in StartFrm is
            // what keeps the unit code inside its literal.
            cmd = new SqlCommand("SELECT * FROM " + sqlTableView + " WHERE " + preFilter);
            
            dt = DalnoLio.Sql.ExcuteReader(cmd).Tables[0];
            String bwForm = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
            // xet ma_nt 0 => rong de chay khi check voi dmct khi nhap ngoai te
            foreach (DataRowView r1 in dt.DefaultView) { if (r1["ma_nt"].ToString().Trim() == M_MA_NT0) r1["ma_nt"] = ""; }
            DataRow r = DataLoader.GetSqlFieldValue("dmct", "ma_ct", Ma_ct);
            if (r != null) M_MA_CT_DMCT = r["ma_nt"].ToString().Trim();

            oBrowse = new FormBrowse1(dt.DefaultView, bwForm);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            //***************************************************
            // Form Browse
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            // Each action is wired twice, to a function key and to a toolbar button; the toolbar
            // handlers just call the key handlers with null arguments.
            oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(v_Sua);
            //sự kiện thêm 
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(v_Them);

            //sự kiện copy 
            oBrowse.Ctrl_F4 += new FormBrowse1.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
            oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(v_Copy);

            //sự kiện xóa 
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(v_Xoa);

            //sự kiện xem 
            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.frmBrw.ToolBar.Cm_Xem += new ListToolBar.Execute(ToolBar_Cm_Xem);

            //***************************************************
            //sort
            oBrowse.ObrowseView.Sort = "ma_dvcs,stt,ma_bt";
            //rememberLayout la key dung luu layout grid
            oBrowse.frmBrw.LanguageID = "Gldmpbdk_brw";
            // Blocks until the browse closes; all viewing and editing happens through the handlers
            // during this call.
            oBrowse.ShowDialog();

        }

        //Xem
        private void ToolBar_Cm_Xem()
        {
            oBrowse_F2(null, null);
        }
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // View and Edit need a selected record, while Add and Copy open the form without one.
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                // A non-None task means another action is in progress, so this request is ignored;
                // window_Closed sets it back to None.
                if (currActionTask != ActionTask.None) return; //neu loi thoat ra nhe
                currActionTask = ActionTask.View;
                showWindow();
            }
        }

        //Copy
        private void v_Copy()
        {
            oBrowse_Ctrl_F4(null, null);
        }
        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return; //neu loi thoat ra nhe 
            currActionTask = ActionTask.Copy;
            showWindow();
        }
        //Sửa
        private void v_Sua()
        {
            oBrowse_F3(null, null);
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r != null)
            {
                if (currActionTask != ActionTask.None) return; //neu loi thoat ra nhe 
                currActionTask = ActionTask.Edit;
                showWindow();
            }
        }
        //Thêm
        private void v_Them()
        {
            oBrowse_F4(null, null);
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return; //neu loi thoat ra nhe           
            currActionTask = ActionTask.Add;
            showWindow();
        }

        //Xóa
        private void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return; //neu loi thoat ra nhe
            // Index -1 is rejected as well as null, so deletion needs a real data row.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.Index == -1) return;
            DataRecord dr = oBrowse.ActiveRecord;
            DataRowView drv = dr.DataItem as DataRowView;
            string ma_ct_bt = drv["stt_rec_bt"].ToString().Trim();
            // Any ctpbdk row carrying the same stt_rec_bt counts as usage, and deletion is then
            // refused.
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 stt_rec_bt FROM ctpbdk WHERE stt_rec_bt = @stt_rec_bt");
            cmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = ma_ct_bt;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                ExMessageBox.Show(1926,"Đã có phát sinh, không được xóa!", MessageBoxButton.OK, MessageBoxImage.Warning);
                currActionTask = ActionTask.None;
                return;
            }

            // No is the default answer; on No, currActionTask stays None as it was on entry.
            if (ExMessageBox.Show(20, "Có chắc chắn xóa không ?", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // Set to Delete only after confirmation, because CheckPermission is asked about
                // the current task.
                currActionTask = ActionTask.Delete;
                if (SysFunc.CheckPermission(currActionTask, Menu_Id))//kiem tra lai trong file DataLib
                {
                    //delete master
                    cmd = new SqlCommand("DELETE dmpbdk WHERE stt_rec_bt = @stt_rec_bt");
                    cmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = ma_ct_bt;
                    // The database row goes first and the view row second, so the grid changes
                    // only after the DELETE has been sent.
                    Sql.ExcuteNonQuery(cmd);
                    //xóa trong dataview
                    drv.Delete();
                    currActionTask = ActionTask.None;

                }
                else
                {
                    ExMessageBox.Show(1925,"Không có quyền xóa [" + TableName + "]", MessageBoxButton.OK, MessageBoxImage.Warning);
                    currActionTask = ActionTask.None;
                }
            }
        }

        /// <summary>
        /// Trả về chuỗi key hiện tại được nối với ; (sử dụng cho thuận tiện)
        /// </summary>
        /// <returns>Key được nối với nhau</returns>
        public static string GetCurrKeyValueToString(DataRecord r, string SqlTableKey)
        {
            // Splits the key names on ';', appends each non-null trimmed value followed by ';',
            // then drops the trailing ';' when the text is longer than two characters: keys
            // "ma_dvcs;stt" with A1 and 3 give "A1;3", while a single value 5 stays "5;". Null
            // values are skipped, so the result can have fewer parts than keys.
            if (r != null && r.DataItem != null)
            {
                string[] getKeyName;
                getKeyName = SqlTableKey.Split(new char[] { ';' });
                string keyParam = string.Empty;
                for (int i = 0; i < getKeyName.Length; i++)
                {
                    string key = getKeyName[i];
                    if ((r.DataItem as DataRowView)[getKeyName[i]] != System.DBNull.Value)
                        keyParam += (r.DataItem as DataRowView)[getKeyName[i]].ToString().Trim() + ";";
                }

                if (keyParam.Length > 2)
                    keyParam = keyParam.Substring(0, keyParam.Length - 1);
                return keyParam;
            }
            else
                return string.Empty;
        }

        //Thao tác form
        private void showWindow()
        {
            // Permission is checked against the task set by the caller; when it is denied, the
            // task is cleared here because no window will close to clear it.
            if (SysFunc.CheckPermission(currActionTask, Menu_Id))
            {
                NewFrm sFrm = new NewFrm();
                // Copy and Add share a title, View opens read-only, and other tasks keep the
                // form's default title.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        sFrm.Title = M_LAN.Equals("V") ? "Xem but toan phan bo dinh ky" : "View periodic allocation transaction definition"; sFrm.EnableEditMode(false); break;
                    case ActionTask.Edit:
                        sFrm.Title = M_LAN.Equals("V") ? "Sua but toan phan bo dinh ky" : "Edit periodic allocation transaction definition"; sFrm.EnableEditMode(true); break;
                    case ActionTask.Copy:
                        sFrm.Title = M_LAN.Equals("V") ? "Them but toan phan bo dinh ky" : "Add periodic allocation transaction definition"; sFrm.EnableEditMode(true); break;
                    case ActionTask.Add:
                        sFrm.Title = M_LAN.Equals("V") ? "Them but toan phan bo dinh ky" : "Add periodic allocation transaction definition"; sFrm.EnableEditMode(true); break;

                }

                // Subscribed before the modal ShowDialog so that closing the form frees
                // currActionTask for the next action.
                sFrm.Closed += new EventHandler(window_Closed);
                sFrm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1945,"Không có quyền [" + titleWindow.ToLower() + "]");
                currActionTask = ActionTask.None;
            }
            // Runs in both branches, returning focus to the browse after the form or the denial
            // message.
            oBrowse.frmBrw.Focus();//set lai focus cho form browse sau khi tac dung voi form Newform
        }

        private void window_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

        //rule cửa vào
        public static int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            // The scalar count is parsed through its string form into an int.
            int count = int.Parse(Sql.ExcuteScalar(cmd).ToString());
            return count;
        }

        /// <summary>
        /// Lấy giá trị dữ liệu bảng "dmloaipbdk" (chỉ lần đầu tiên mới truy vấn, sao đó lưu bộ nhớ)
        /// </summary>
        /// <returns>Bảng dữ liệu dmloaipbdk</returns>
        private static DataTable _tbldmloaipbdk = null;
        public static DataTable Dmloaipbdk
        {
            get
            {
                // Loaded once per process and kept in a static field, so later changes to
                // dmloaipbdk are not seen; sorting on "loai" lets FindRows search by that column.
                if (_tbldmloaipbdk != null) return _tbldmloaipbdk;
                else
                {
                    DataSet ds = Sql.ExcuteReader(new SqlCommand("SELECT * FROM dmloaipbdk"));
                    _tbldmloaipbdk = ds.Tables[0];
                    _tbldmloaipbdk.DefaultView.Sort = "loai";
                    return _tbldmloaipbdk;
                }
            }
        }

        /// <summary>
        /// Trả về tên của loại phân bổ định kỳ
        /// </summary>
        /// <param name="loai">Loại phân bổ</param>
        /// <returns></returns>
        public static string GetTen_loai_pb(string loai)
        {
            // An unknown type code is returned as is, e.g. "X" with no matching row gives "X";
            // otherwise the Vietnamese name of the first match is returned.
            DataRowView[] r = Dmloaipbdk.DefaultView.FindRows(loai);
            if (r == null || r.Length == 0) return loai;
            else return r[0]["ten_loai"].ToString().Trim();
        }
        /// <summary>
        /// Same lookup as GetTen_loai_pb but returns the English name column.
        /// </summary>
        public static string GetTen_loai_pb2(string loai)
        {
            DataRowView[] r = Dmloaipbdk.DefaultView.FindRows(loai);
            if (r == null || r.Length == 0) return loai;
            else return r[0]["ten_loai2"].ToString().Trim();
        }


        /// <summary>
        /// Update lại trường tên trạng thái của 1 dòng dữ liệu.
        /// </summary>
        /// <param name="r">Dòng dữ liệu</param>
        public static void UpdateName(DataRow r)
        {
            // Only status2 "0" maps to the not-in-use labels; any other value, including empty,
            // gets the in-use labels.
            if (r["status2"].ToString() == "0")
            {
                r["ten_status"] = "0 - Không còn sử dụng";
                r["ten_status2"] = "0 - None";
            }
            else
            {
                r["ten_status"] = "1 - Còn sử dụng";
                r["ten_status2"] = "1 - Using";
            }
        }
    }
}

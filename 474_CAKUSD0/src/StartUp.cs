using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SmDefine;

namespace CAKUSD0
{
    /// <summary>
    /// Opening balances of loan contracts (số dư đầu kỳ khế ước). Run loads the balances of the
    /// year of M_NGAY_KY1 through the command's procedure and shows them in a browse: F2 views,
    /// F3 edits, F4 adds (each in NewFrm), F8 deletes. Edits are refused once the books are closed
    /// (M_NGAY_KS not before M_NGAY_KY1).
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// The balance table NewFrm reads, updates and inserts into (cd + object, as the other
        /// opening-balance modules name theirs).
        /// </summary>
        public static string sqlTableName = "cdku";
        public static string TableName = "cdku";
        public static DataTable dt = new DataTable();
        public static FormBrowse1 oBrowse;

        /// <summary>
        /// One command at a time: the handlers do nothing unless this is None; it returns to None
        /// when NewFrm closes, after a delete, or when permission is refused.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string titleWindow = string.Empty;

        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static int M_User_Id = 0;
        public static string M_MA_DVCS = string.Empty;
        public static string TenDVCS = string.Empty;

        private static DataRow CommandInfo;

        public override void Run()
        {
            StartupBase.Namespace = "CAKUSD0";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }
            titleWindow = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // The user's unit is the one new balances are entered for.
            M_MA_DVCS = SysObj.M_ma_dvcs.Trim();
            if (SysObj.DmdvcsInfo != null)
                foreach (DataRow r in SysObj.DmdvcsInfo.Rows)
                    if (r["ma_dvcs"].ToString().Trim() == M_MA_DVCS)
                        TenDVCS = r[M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString().Trim();

            SqlCommand cmd = new SqlCommand(CommandInfo["store_proc"].ToString().Trim());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = M_MA_DVCS;
            cmd.Parameters.Add("@ngay_ky1", SqlDbType.SmallDateTime).Value = M_NGAY_KY1;
            dt = SysObj.ExcuteReader(cmd).Tables[0];

            string strBrowse = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = titleWindow;

            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

            oBrowse.frmBrw.LanguageID = "CAKUSD0_4";
            oBrowse.ShowDialog();

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.View;
            showWindow();
        }

        void v_Sua()
        {
            oBrowse_F3(null, null);
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            if (!KiemTraKhoaSo()) return;
            if (oBrowse.ActiveRecord == null || currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Edit;
            showWindow();
        }

        void v_Them()
        {
            oBrowse_F4(null, null);
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            if (!KiemTraKhoaSo()) return;
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            showWindow();
        }

        void v_Xoa()
        {
            oBrowse_F8(null, null);
        }

        /// <summary>
        /// Deletes the active balance, matched on the key NewFrm writes (year, unit, contract,
        /// account), then removes it from the browse.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)
        {
            if (!KiemTraKhoaSo()) return;
            DataRecord r = oBrowse.ActiveRecord;
            if (r == null || r.RecordType != RecordType.DataRecord || currActionTask != ActionTask.None) return;
            if (ExMessageBox.Show(1225, SysObj, "Có chắc chắn xóa không?", SysObj.GetSysVar("M_FAST_VER").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                DataRowView row = r.DataItem as DataRowView;
                SqlCommand cmd = new SqlCommand("DELETE FROM " + sqlTableName +
                    " WHERE nam = @nam AND ma_dvcs = @ma_dvcs AND ma_ku = @ma_ku AND tk = @tk");
                cmd.Parameters.Add("@nam", SqlDbType.Char).Value = NgayTC.GetYearOfDate(M_NGAY_KY1).ToString();
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = row["ma_dvcs"].ToString().Trim();
                cmd.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = row["ma_ku"].ToString().Trim();
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = row["tk"].ToString().Trim();
                if (SysObj.ExcuteNonQuery(cmd) > 0)
                    row.Row.Delete();
                dt.AcceptChanges();
            }
            else
            {
                ExMessageBox.Show(130, SysObj, "Không có quyền xóa [" + TableName + "]", SysObj.GetSysVar("M_FAST_VER").ToString(),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Balances may change only while the books are open: the closing date must come before the
        /// period start.
        /// </summary>
        bool KiemTraKhoaSo()
        {
            if (M_NGAY_KS < M_NGAY_KY1) return true;
            ExMessageBox.Show(1740, SysObj, "Số liệu đã khóa sổ!", SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return false;
        }

        /// <summary>
        /// Opens NewFrm for the current task after the permission check; the task returns to None
        /// when it closes.
        /// </summary>
        void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm frm = new NewFrm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.Title = M_LAN.Equals("V") ? "Xem số dư đầu kỳ khế ước" : "View contract opening balance";
                        frm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frm.Title = M_LAN.Equals("V") ? "Sửa số dư đầu kỳ khế ước" : "Edit contract opening balance";
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frm.Title = M_LAN.Equals("V") ? "Thêm số dư đầu kỳ khế ước" : "Add contract opening balance";
                        frm.EnableEditMode(true);
                        break;
                }
                frm.Title = SysFunc.Cat_Dau(frm.Title);
                frm.Closed += delegate { currActionTask = ActionTask.None; };
                frm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1775, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            oBrowse.frmBrw.Focus();
        }
    }
}

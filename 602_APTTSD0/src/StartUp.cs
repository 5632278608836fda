using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SmDefine;

namespace APTTSD0
{
    /// <summary>
    /// Opening invoices of suppliers (mua_ban "M"): StartFrm asks for the date range, supplier and
    /// unit, CallGridVoucher lists the invoices through the command's procedure, and the browse keys
    /// F2 (view), F3 (edit), F4 (add) and F8 (delete) work on them, through NewFrm for the first
    /// three. currActionTask marks the one action in progress; None means idle.
    /// </summary>
    class StartUp : StartupBase
    {
        public static string TableName_CatDau = "số dư ban đầu của hóa đơn";
        public static DataTable dt = new DataTable();
        public static FormBrowse1 oBrowse;
        public static ActionTask currActionTask = ActionTask.None;
        public static string titleWindow = string.Empty;

        public static string M_MA_NT0 = "";
        public static int M_User_Id = 0;
        public static string M_User_Name = "";
        public static DateTime m_ngay_ct;
        public static DateTime ngayCT1, ngayCT2;
        public static DateTime M_NGAY_KY1, M_NGAY_KS;
        public static string M_TK_TK_VT = "";
        public static string M_MA_CT = "HD0";
        public static int M_ROUND = 0;
        public static string M_IP_TIEN = "";
        public static string M_MA_DVCS = "";

        private static DataRow _commandInfo;

        public override void Run()
        {
            Namespace = "APTTSD0";
            try
            {
                TableName_CatDau = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "số dư ban đầu của hóa đơn" : "Opening balance of the invoice");
                _commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (_commandInfo == null)
                {
                    ExMessageBox.Show(2560, SysObj, "Chưa khai báo command hoặc command ngầm định sai!");
                    return;
                }

                M_TK_TK_VT = SysObj.GetOption("M_TK_TK_VT").ToString();
                if (SysObj.DmdvcsInfo.Rows.Count > 0) M_MA_DVCS = SysObj.M_ma_dvcs;
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                M_ROUND = Convert.ToInt32(SysObj.GetSysVar("M_ROUND"));
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();

                StartFrm startFrm = new StartFrm();
                startFrm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? _commandInfo["bar"].ToString() : _commandInfo["bar2"].ToString());
                startFrm.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Lists the opening invoices through the command's procedure and shows the browse (modal).
        /// DateTime.MinValue / MaxValue mean an open end and go as NULL.
        /// </summary>
        public static void CallGridVoucher(DateTime ngay1, DateTime ngay2, string maKH, string maDVCS)
        {
            ngayCT1 = ngay1;
            ngayCT2 = ngay2;

            SqlCommand cmd = new SqlCommand(_commandInfo["store_proc"].ToString().Trim());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@mua_ban", SqlDbType.Char).Value = "M";
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = M_MA_CT;
            cmd.Parameters.Add("@ngay_ct_1", SqlDbType.SmallDateTime).Value = ngay1 == DateTime.MinValue ? (object)DBNull.Value : ngay1;
            cmd.Parameters.Add("@ngay_ct_2", SqlDbType.SmallDateTime).Value = ngay2 == DateTime.MaxValue ? (object)DBNull.Value : ngay2;
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = maKH;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = maDVCS;
            cmd.Parameters.Add("@m_tk_tk_vt", SqlDbType.VarChar).Value = M_TK_TK_VT;

            dt = SysObj.ExcuteReader(cmd).Tables[0];

            string strBrowse = M_LAN.Equals("V") ? _commandInfo["VBrowse1"].ToString().Trim() : _commandInfo["EBrowse1"].ToString().Trim();
            oBrowse = new FormBrowse1(SysObj, dt.DefaultView, strBrowse);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? _commandInfo["bar"].ToString() : _commandInfo["bar2"].ToString());

            oBrowse.F2 += new FormBrowse1.GridKeyUp_F2(oBrowse_F2);
            oBrowse.F3 += new FormBrowse1.GridKeyUp_F3(oBrowse_F3);
            oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(v_Sua);
            oBrowse.F4 += new FormBrowse1.GridKeyUp_F4(oBrowse_F4);
            oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(v_Them);
            oBrowse.F8 += new FormBrowse1.GridKeyUp_F8(oBrowse_F8);
            oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(v_Xoa);
            oBrowse.Esc += new FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_ct", ListSortDirection.Ascending, false));
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ma_kh", ListSortDirection.Ascending, false));
            oBrowse.ObrowseView.Sort = "ngay_ct,ma_kh";

            oBrowse.frmBrw.LanguageID = "APTTSD0_2";
            oBrowse.ShowDialog();
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
        }

        static void v_Sua() { oBrowse_F3(null, null); }
        static void v_Them() { oBrowse_F4(null, null); }
        static void v_Xoa() { oBrowse_F8(null, null); }

        static void oBrowse_F2(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r == null || r.RecordType != RecordType.DataRecord) return;
            currActionTask = ActionTask.View;
            titleWindow = (M_LAN.Equals("V") ? "Xem " : "View ") + TableName_CatDau;
            showWindow();
        }

        static void oBrowse_F3(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r == null || r.RecordType != RecordType.DataRecord) return;
            if (!CheckEditInvoice(r.Cells["stt_rec"].Value.ToString()))
            {
                ExMessageBox.Show(2740, SysObj, "Không được sửa hóa đơn đã được thanh toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!KiemTraNgayChungTu(Convert.ToDateTime(r.Cells["ngay_ct"].Value))) return;
            currActionTask = ActionTask.Edit;
            titleWindow = (M_LAN.Equals("V") ? "Sửa " : "Edit ") + TableName_CatDau;
            showWindow();
        }

        static void oBrowse_F4(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + TableName_CatDau;
            showWindow();
        }

        static void oBrowse_F8(object sender, EventArgs e)
        {
            DataRecord r = oBrowse.ActiveRecord;
            if (r == null || r.RecordType != RecordType.DataRecord) return;
            string key = r.Cells["stt_rec"].Value.ToString();
            if (!CheckEditInvoice(key))
            {
                ExMessageBox.Show(2741, SysObj, "Không được xóa hóa đơn đã được thanh toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!KiemTraNgayChungTu(Convert.ToDateTime(r.Cells["ngay_ct"].Value))) return;
            if (ExMessageBox.Show(2710, SysObj, "Có chắc chắn xóa không?", SysObj.GetSysVar("M_FAST_VER").ToString(),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) return;
            if (currActionTask != ActionTask.None) return;

            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                SqlCommand cmd = new SqlCommand("CTHD0_F8");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = key;
                cmd.Parameters.Add("@t_tt_nt0", SqlDbType.Decimal).Value = decimal.Parse(r.Cells["t_tt_nt0"].Value.ToString());
                cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = r.Cells["ma_kh"].Value.ToString();
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char).Value = r.Cells["ma_nt"].Value.ToString();
                cmd.Parameters.Add("@mua_ban", SqlDbType.Char).Value = "M";
                if (SysObj.ExcuteNonQuery(cmd) > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                        if (dt.Rows[i]["stt_rec"].ToString() == key)
                        {
                            dt.Rows.RemoveAt(i);
                            break;
                        }
                }
            }
            else
            {
                ExMessageBox.Show(2715, SysObj, "Không có quyền xóa [" + TableName_CatDau + "]",
                    SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            currActionTask = ActionTask.None;
        }

        static void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                NewFrm newFrm = new NewFrm();
                newFrm.Title = SysFunc.Cat_Dau(titleWindow);
                newFrm.EnableEditMode(currActionTask != ActionTask.View);
                newFrm.Closed += (s, e) => currActionTask = ActionTask.None;
                newFrm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(2730, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", SysObj.GetSysVar("M_FAST_VER").ToString());
                currActionTask = ActionTask.None;
            }
            oBrowse.frmBrw.Focus();
        }

        /// <summary>
        /// A voucher date before the closing date (M_NGAY_KS) may not be changed.
        /// </summary>
        public static bool KiemTraNgayChungTu(DateTime ngay_ct)
        {
            if (M_NGAY_KS > ngay_ct)
            {
                ExMessageBox.Show(2735, SysObj, "Số liệu đã khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// False when a payment (cttt20 row with a payment voucher) already settles the invoice.
        /// </summary>
        public static bool CheckEditInvoice(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("Select count(1) From cttt20 Where stt_rec = @stt_rec and isnull(ltrim(rtrim(stt_rec_tt)), '') <> ''");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            return Convert.ToInt32(SysObj.ExcuteScalar(cmd)) == 0;
        }
    }
}

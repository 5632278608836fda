/*
 * Runs one menu command end to end. Run loads the command's settings row and system variables,
 * then shows StartFrm modally to collect nam, ky and ma_px into the static fields. If the form
 * came back hidden, Run executes the command's stored procedure and browses its first result
 * table. The browse window's F4 key and New button create entries through a second procedure. F8
 * and the Delete button remove ct00 rows with ma_ct "CO2" for the chosen period. The handlers
 * depend on the static fields that Run and StartFrm set, so they only work after both have run.
 */
using System;
using System.Linq;
using JalroTra;
using System.Windows;
using System.Data;
using System.Data.SqlClient;

namespace COSXLT.COBTKCGT
{
    class StartUp : StartupBase
    {
        public static LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        /// <summary>
        /// The first result table. Its row count gates both F4 and F8, which refuse to act when it
        /// is empty.
        /// </summary>
        public static DataTable dt = new DataTable();
        public static DataSet ds = new DataSet();
        public static DataTable dt_tong = new DataTable();
        public static string titleWindow = string.Empty;
        public static int M_User_Id = 0;
        public static string M_MA_DVCS = "";
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static SqlCommand cmd = new SqlCommand();

        private static DataRow CommandInfo;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        /// <summary>
        /// nam, ky and ma_px are written by StartFrm's OK handler and read by Run and both key
        /// handlers.
        /// </summary>
        public static decimal nam;
        public static decimal ky;
        public static string ma_px;
        private string strBrowse = "";

        public override void Run()
        {

            Namespace = "COSXLT.COBTKCGT";
            // This row supplies the title ("bar"), the procedure name ("store_proc") and the
            // browse layouts ("VBrowse1", "EBrowse1").
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            titleWindow = LorlaNor.SysFunc.Cat_Dau((CommandInfo["bar"].ToString()));

            // Lay thong tin cac bien cua he thong
            M_MA_DVCS = SysObj.M_ma_dvcs.ToString();
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            // Convert.ToInt16 throws OverflowException for a user_id outside the Int16 range.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            // Nhap ngay ky
            StartFrm frm_start = new StartFrm();
            frm_start.Title = titleWindow;
            frm_start.ShowDialog();

            //Thoat khoi chuong trinh neu nhan nut Cancel
            if (frm_start.Visibility == Visibility.Hidden)
            {
                // Thuc hien trich sp
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @Nam, @ky, @ma_px";
                // Parameters are bound in the same order as the placeholders written into the Exec
                // text above.
                cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
                cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
                cmd.Parameters.Add("@ma_px", SqlDbType.Char).Value = ma_px;

                // thuc thi command
                ds = SysObj.ExcuteReader(cmd);
                // The procedure must return at least two tables, otherwise Tables[1] throws.
                dt = ds.Tables[0];
                dt_tong = ds.Tables[1];
                strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
                // An M_LAN of "E" switches to the EBrowse1 layout. Any other value keeps VBrowse1.
                if (M_LAN == "E") strBrowse = CommandInfo["EBrowse1"].ToString().Trim();
                oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dt.DefaultView, strBrowse);                
                oBrowse.frmBrw.Title = titleWindow;
                // Each keyboard shortcut is paired with a toolbar command: F4 and New share the
                // create path, and F8 and Delete share the delete path.
                oBrowse.F4 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F4(oBrowse_F4);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(v_Them);
                object btnReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");

                (((LorlaNor.ListToolBar)oBrowse.frmBrw.ToolBar).FindName("btnNew") as JalroTra.ToolBarButton).Text = "Tạo bút toán";
                (((LorlaNor.ListToolBar)oBrowse.frmBrw.ToolBar).FindName("btnDelete") as JalroTra.ToolBarButton).Text = "Xóa bút toán";

                oBrowse.F8 += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(v_Xoa);
                oBrowse.Esc += new LorlaNor.SM.FormBrowse1.FormBrowse1.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.frmBrw.LanguageID = "COSXLT.COBTKCGT_1";
               
                oBrowse.ShowDialog();
                // nếu chạy trực tiếp Dos, Đóng Application
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    // When not hosted by ZalnoVel, closing the browse ends the application.
                    Application.Current.Shutdown();
                }
            }
        }

        void oBrowse_Esc(object sender, EventArgs e) // Close from
        {
            oBrowse.frmBrw.Close();
        }

        void v_Them()
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Checks run in a fixed order: no data, then the closed-books date, then existing CO2
        /// entries. Only after all three pass does the create procedure run.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e) // Them
        {

            if (dt.Rows.Count == 0)
            {
                ExMessageBox.Show(2755, SysObj, "Không có số liệu để kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // kiem tra khoa so
            int m_thang_khoa = M_NGAY_KS.Month;
            int m_nam_khoa = M_NGAY_KS.Year;
            DateTime currentDate = LorlaNor.NgayTC.StartOfPeriod((int)nam, (int)ky);

            // The period's start as returned by StartOfPeriod must fall after M_NGAY_KS. Otherwise
            // the period counts as closed and nothing is created.
            if (currentDate <= M_NGAY_KS)
            {
                ExMessageBox.Show(2760, SysObj, "Số liệu đã khóa sổ không kết chuyển được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Kiem tra đã kết chuyển chưa
            SqlCommand cmd1 = new SqlCommand();
            // These bounds use calendar months, so ky must be 1..12, which CheckValidNam_Ky
            // guarantees. For example, nam 2024 and ky 2 give 2024-02-01 to 2024-02-29.
            DateTime tu_ngay = new DateTime((int)nam, (int)ky, 1);
            DateTime den_ngay = new DateTime((int)nam, (int)ky, DateTime.DaysInMonth((int)nam, (int)ky));

            cmd1.CommandText = "select distinct dbo.GetPeriodOfDate2(ngay_ct) from ct00 where(ngay_ct between @ngay_ct1 and @ngay_ct2) " +
                               "and (LTRIM(RTRIM(ma_ct)) = @ma_ct)";
            cmd1.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = tu_ngay;
            cmd1.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = den_ngay;
            cmd1.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "CO2";
            DataTable dt1 = SysObj.ExcuteReader(cmd1).Tables[0];

            if (dt1.Rows.Count > 0)
            {
                // Only the first distinct period found is shown, padded to two digits, so 3
                // displays as 03.
                string ky_kct = string.Format("{0:00}", dt1.Rows[0][0]);
                // No is the default answer, and choosing it leaves the existing entries untouched.
                if (ExMessageBox.Show(2765, SysObj, "Các bút toán như vậy của kỳ [" + ky_kct + "] đã có. Có kết chuyển lại không?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                    return;
            }

            SqlCommand cmd2 = new SqlCommand();
            cmd2.CommandText = "Exec [COSXLT-COBTKCGT_F4]  @Nam, @ky, @ma_px, @user_id";
            cmd2.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd2.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd2.Parameters.Add("@ma_px", SqlDbType.Char).Value = ma_px;
            cmd2.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;

            // thuc thi command
            if (SysObj.ExcuteNonQuery(cmd2) > 0)
                ExMessageBox.Show(2770, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        void v_Xoa()
        {
            oBrowse_F8(null, null);
        }
        void oBrowse_F8(object sender, EventArgs e) // Xoa
        {
            if (dt.Rows.Count == 0)
            {
                ExMessageBox.Show(2775, SysObj, "Không có số liệu kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // kiem tra khoa so
            int m_thang_khoa = M_NGAY_KS.Month;
            int m_nam_khoa = M_NGAY_KS.Year;

            // Periods are compared as year*12 + month. For example, with M_NGAY_KS in March 2024,
            // nam 2024 and ky 3 give 24291 <= 24291 and are blocked, while ky 4 gives 24292 and
            // may be deleted.
            if ((nam * 12) + ky <= (m_nam_khoa * 12) + m_thang_khoa)
            {
                ExMessageBox.Show(2780, SysObj, "Số liệu đã khóa sổ không xóa được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            //Hỏi xóa
            if (ExMessageBox.Show(2785, SysObj, "Xóa bút toán kết chuyển kỳ [" + string.Format("{0:00}", ky) + "]?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                return;

            // thuc hien xoa
            DateTime tu_ngay = LorlaNor.NgayTC.StartOfPeriod((int)nam, (int)ky);
            DateTime den_ngay = LorlaNor.NgayTC.EndOfPeriod((int)nam, (int)ky);

            SqlCommand cmd_xoa = new SqlCommand();
            cmd_xoa.CommandText = "delete from ct00 where(ngay_ct between @ngay_ct1 and @ngay_ct2) " +
                                  "and (LTRIM(RTRIM(ma_ct)) = @ma_ct) " +
                                  "AND (@ma_px = '' OR ma_px = @ma_px)";
            cmd_xoa.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = tu_ngay;
            cmd_xoa.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = den_ngay;
            cmd_xoa.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "CO2";
            cmd_xoa.Parameters.Add("@ma_px", SqlDbType.Char).Value = ma_px;

            // The message also appears when zero rows were deleted, since any count of zero or
            // more passes.
            if (SysObj.ExcuteNonQuery(cmd_xoa) >= 0)
            {
                ExMessageBox.Show(2790, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Returns 0 for null or for text that decimal.TryParse rejects. Otherwise it returns the
        /// parsed value, so "12.5" gives 12.5 under a culture that uses '.' as the decimal
        /// separator.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal ret = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out ret);
            return ret;
        }

    }
}

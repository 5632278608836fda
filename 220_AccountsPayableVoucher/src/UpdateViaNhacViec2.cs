using System;
using System.Data;
using System.Data.SqlClient;
using DalnoLio;

namespace AccountsPayableVoucher
{
    /// <summary>
    /// Cập nhật nhắc việc sau khi ghi chứng từ. V_Nhan sets _stt_rec1 to the saved voucher (after
    /// comNhacviec.Save has written its reminder) and runs UpdateNhacViec12 on its own thread.
    /// </summary>
    public class UpdateViaNhacViec2
    {
        public string _stt_rec1 = string.Empty;

        /// <summary>
        /// Rebuilds the reminder list of the current unit and user, as the reminder screens do
        /// before they read it (Smtlcbnv_PrepareNotify), so the saved voucher's reminder shows up.
        /// It runs on a thread nobody joins, so an error is only logged.
        /// </summary>
        public void UpdateNhacViec12()
        {
            if (string.IsNullOrEmpty(_stt_rec1)) return;
            try
            {
                SqlCommand cmd = new SqlCommand("EXEC Smtlcbnv_PrepareNotify @Ma_dvcs, @User");
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();
                cmd.Parameters.Add("@User", SqlDbType.VarChar).Value = Sys.User.M_User_Name;
                Sql.ExcuteNonQuery(cmd, true);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
        }
    }
}

using System.Data;
using System.Data.SqlClient;
using SysLib;

namespace LordeVik
{
    public class InVtLib
    {
        /// <summary>
        /// Returns 0 when no row comes back; only SqlException is caught, so other errors reach the
        /// caller.
        /// </summary>
        public static int SoDuVt13(SysObject SysObj, string ma_kho, string ma_vt)
        {
            // Tra ve ton kho
            int s = 0;
            // Khai báo các đối tượng
            SqlCommand cmd = new SqlCommand("exec GetTon13 @ma_kho, @ma_vt");
            // Both values go in as parameters rather than being joined into the SQL text.
            cmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = ma_kho;
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
            DataTable dt = new DataTable();
            // Hàm chính viết trong khối Try...Catch...
            try
            {
                // Đọc dữ liệu. Kết quả trả về một DataSet
                dt = SysObj.ExcuteReader(cmd).Tables[0];

                // Kiểm tra nếu có số lượng bản ghi trả về > 0
                if (dt.Rows.Count > 0)
                {
                    // If ton13 is not a whole number (for example "12.5" or DBNull), TryParse
                    // fails and sets s to 0, so fractional or missing stock reads as zero.
                    int.TryParse(dt.Rows[0]["ton13"].ToString(), out s);
                }
            }
            // Bắt lỗi nếu có
            catch (SqlException er)
            {
                // Ghi lại lỗi
                SmErrorLib.ErrorLog.CatchMessage(er);
            }
            // Trả về tồn kho
            return s;
        }
    }
}

/*
 * Runs the pricing command for the current menu id. Run loads the command row and the opening and
 * closing dates. It then shows StartFrm modally and, unless the form was cancelled, runs the
 * stored procedure named in store_proc with the chosen period and filters. The waiting window is
 * signalled before and after the procedure runs. Extend_oBrowse_Command is a second entry point:
 * it takes year, period and unit from a dictionary, applies the same date checks and returns a
 * message instead of showing dialogs. Both paths share StartDate, EndDate and M_NGAY_DONG_SO as
 * static state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using SmErrorLib;
using LorlaNor;

namespace COSXLSX.COAP_GT {
  class StartUp : JalroTra.StartupBase {
    #region	Biến cục bộ
    /// <summary>
    /// Starts as a condition that is always true, so each clause StartFrm adds can begin with " and
    /// ".
    /// </summary>
    public static string filter = " 1 = 1 ";
    /// <summary>
    /// Run loads these two dates before showing StartFrm, which reads M_NGAY_DONG_SO for its
    /// closed-period check.
    /// </summary>
    public static DateTime M_NGAY_KY1;
    public static DateTime M_NGAY_DONG_SO;
    /// <summary>
    /// Written by StartFrm on OK or by Extend_oBrowse_Command, then passed to ExecStore.
    /// </summary>
    public static DateTime StartDate;
    public static DateTime EndDate;
    // Khai báo biến cmd
    public static SqlCommand cmd;
    /// <summary>
    /// The menu's command row; the code reads its bar, bar2 and store_proc columns.
    /// </summary>
    static DataRow CommandInfo;
    #endregion

    private const int RF_PROCESSMESSAGE = 41251;
    /// <summary>
    /// Message ids sent to SysObj.HandleWaiting: the SHOW one before the procedure and the WAITING
    /// one after it.
    /// </summary>
    private const int RF_PROCESSWAITINGSHOW = 41254;
    private const int RF_PROCESSWAITING = 41253;

    /// <summary>
    /// Win32 SendMessage, which waits until the target window has handled the message.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
    public static extern int SendMessage(IntPtr hwnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]int Msg, IntPtr wParam, IntPtr lParam);

    public override void Run() {
      JalroTra.StartupBase.Namespace = this.GetType().Namespace;
      try {
        
        // Lấy giá trị thuộc tính của biểu mẫu lần đầu load lên
        CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
        // GetSysVar returns an object; if it is not a DateTime, the cast throws and the error is
        // logged below.
        M_NGAY_KY1 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
        M_NGAY_DONG_SO = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO");
        // Tạo đối tượng StartForm
        StartFrm frmFil = new StartFrm();
        // The window title comes from bar for language "V" and from bar2 otherwise.
        frmFil.Title = LorlaNor.SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
        // Hiện Frm lọc điều kiện
        frmFil.ShowDialog();
        // Nếu đóng Form lọc thì thoát khỏi thủ tục
        if (frmFil.isClose) {
          // Returning inside the try skips the shutdown below; StartFrm's Closed handler has
          // already covered that case.
          return;
        }
        SendMessage(JalroTra.StartupBase.SysObj.HandleWaiting, StartUp.RF_PROCESSWAITINGSHOW, IntPtr.Zero, new IntPtr(49));
        // Thực hiện thủ tục lưu trữ
        this.ExecStore(CommandInfo["store_proc"].ToString().Trim(), StartDate, EndDate, frmFil.txtLenhSX.Text.Trim(), frmFil.txtma_bpht.Text.Trim(), frmFil.txtMaSP.Text.Trim(), frmFil.txtMa_dvcs.Text.Trim());
        // If ExecStore throws, this message is not sent and control goes straight to the catch.
        SendMessage(JalroTra.StartupBase.SysObj.HandleWaiting, StartUp.RF_PROCESSWAITING, IntPtr.Zero, new IntPtr(49));
        // Xuất thông báo
        JalroTra.ExMessageBox.Show(1575, JalroTra.StartupBase.SysObj, "Chương trình đã thực hiện xong!");
      }
      catch (Exception ex) {
        ErrorLog.CatchMessage(ex);
      }
      // The same host-process check as in StartFrm decides whether the application ends here.
      if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
        Application.Current.Shutdown(); // se thoat phiên làm việc Ứng dụng
    }

    /// <summary>
    /// Thực hiện lưu trữ
    /// </summary>
    /// <param name="store"> Tên Proc</param>
    private void ExecStore(String store, DateTime StartDate, DateTime EndDate, string so_lsx, string ma_bpht, string ma_sp, string ma_dvcs) 
    {      
      SqlCommand command = new SqlCommand();
      // The procedure name is joined into the text, and the six values follow in this fixed order,
      // which must match the procedure's parameters.
      command.CommandText = "Exec " + store + " @StartDate , @EndDate, @So_lsx, @Ma_bpht, @Ma_sp, @Ma_dvcs";
      // Dates are sent as yyyyMMdd text, so 1 March 2024 becomes "20240301".
      command.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate);
      command.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", EndDate);
      command.Parameters.Add("@So_lsx", System.Data.SqlDbType.VarChar).Value = so_lsx;
      command.Parameters.Add("@Ma_bpht", System.Data.SqlDbType.VarChar).Value = ma_bpht;
      command.Parameters.Add("@Ma_sp", System.Data.SqlDbType.VarChar).Value = ma_sp;
      command.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;
      JalroTra.Sql.ExcuteNonQuery(command);
    }

    /// <summary>
    /// Returns an empty string on success, or a checking or exception message in the session
    /// language. Keys are matched case-insensitively and unknown keys are ignored; year and period
    /// default to today's.
    /// </summary>
    public string Extend_oBrowse_Command(Dictionary<String, Object> dic) {
      try {
        // Cập nhật menuId cho extern
        JalroTra.StartupBase.Menu_Id = "12.12.06";
        
        // Gán mặc định
        Int32 nam = DateTime.Now.Year;
        Int32 ky = DateTime.Now.Month;
        String ma_dvcs = String.Empty;

        // Duyệt qua tham số
        foreach (KeyValuePair<String, Object> kp in dic) {
          switch (kp.Key.ToLower()) {
            case "nam":
              // A failed TryParse sets the value to 0, so a bad year fails the year check below.
              Int32.TryParse(kp.Value.ToString(), out nam);
              break;
            case "ky":
              Int32.TryParse(kp.Value.ToString(), out ky);
              break;
            case "ma_dvcs":
              // A null value throws at ToString, and the message is returned by the catch.
              ma_dvcs = kp.Value.ToString().Trim();
              break;
            default:
              break;
          }
        }

        // The shared dates are updated before the checks, so they change even when a check then
        // fails.
        StartDate = NgayTC.StartOfPeriod(nam, ky);
        EndDate = NgayTC.EndOfPeriod(nam, ky);
        DateTime ngay_ky1 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
        
        if (nam < NgayTC.GetYearOfDate(ngay_ky1)) {
          return JalroTra.StartupBase.M_LAN.Equals("V") ? "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!" : "Year must be greater than or equal to year of opening period!";
        }
        else {
          M_NGAY_DONG_SO = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO");
          // This is the same year*12+period test as in StartFrm: a closing date in period 12 of
          // 2023 blocks 2023/12 (24288) and allows 2024/1 (24289).
          if (nam * 12 + ky <= NgayTC.GetYearOfDate(M_NGAY_DONG_SO) * 12 + NgayTC.GetPeriodOfDate(M_NGAY_DONG_SO)) {
            return JalroTra.StartupBase.M_LAN.Equals("V") ? "Không thể áp giá các chứng từ vào kỳ đã khóa sổ!" : "Documents cannot be priced during the closing period!";
          }
        }

        // Thực hiện thủ tục lưu trữ
        String store = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id)["store_proc"].ToString().Trim();
        // Only the unit filter is passed; production order, department and product are sent as
        // empty strings.
        ExecStore(store, StartDate, EndDate, "", "", "", ma_dvcs);
      }
      catch (Exception ex) {
        return ex.Message;
      }
      return String.Empty;
    }
  }
}

namespace JalroTra
{
    /// <summary>
    /// Bộ điều khiển cho control ở chế độ hệ thống
    /// </summary>
    public sealed class SystemModeWindowsController
    {
        /// <summary>
        /// Dọn dẹp hàm xác nhận/ thực hiện
        /// </summary>
        public static void ClearMessage()
        {
            // Removes only the handlers registered under the empty id; other ids remain.
            SysMsg.RemoveCanDoIt("");
            SysMsg.RemoveDoIt("");
        }
    }
}

using System;
using System.IO;
using System.Text;

namespace SmErrorLib
{
    /// <summary>
    /// The error log of every module: each caught exception is written to ErrorLog.txt beside the
    /// program, then shown to the user.
    /// </summary>
    public static class ErrorLog
    {
        public static string LogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt"); }
        }

        /// <summary>
        /// Writes the exception to the log and shows its message.
        /// </summary>
        public static void CatchMessage(Exception ex)
        {
            Write(ex);
            Global.viewMessage(ex);
        }

        /// <summary>
        /// Writes the exception, with its inner exceptions and stack, to the log without showing it.
        /// </summary>
        public static void Write(Exception ex)
        {
            if (ex == null) return;
            AddMsg(new ErrorInformation(ex, false).ToString(), ex.GetType().FullName);
        }

        /// <summary>
        /// Appends one entry: the time, the title in brackets and the message.
        /// </summary>
        public static void AddMsg(string msg, string title)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append(" [").Append(title).Append("] ").Append(msg);
            clsErrLog.LogFile_Write(sb.ToString());
        }
    }
}

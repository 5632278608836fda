using System;
using System.IO;

namespace SmErrorLib
{
    /// <summary>
    /// Shows an exception to the user.
    /// </summary>
    public static class Global
    {
        public static void viewMessage(Exception ex)
        {
            System.Windows.MessageBox.Show(new ErrorInformation(ex, false).Message, "Error",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Writes a plain line to the log file.
    /// </summary>
    public static class clsErrLog
    {
        private static readonly object writing = new object();

        public static void LogFile_Write(string text)
        {
            lock (writing) File.AppendAllText(ErrorLog.LogFile, text + Environment.NewLine);
        }
    }
}

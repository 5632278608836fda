using System;
using System.Windows;
using SmErrorLib;

namespace SysReport
{
    /// <summary>The message helpers that ClsReport.cs calls, written from those calls.</summary>
    internal static class Consts
    {
        internal static void Show(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>Shows the error over owner (or alone when null), writing it to the error log first when log is set.</summary>
        internal static void ShowMessagePopup(Exception ex, Window owner, bool log)
        {
            if (log) ErrorLog.Write(ex);
            if (owner != null) MessageBox.Show(owner, ex.Message);
            else MessageBox.Show(ex.Message);
        }
    }
}

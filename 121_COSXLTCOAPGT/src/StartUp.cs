/*
 * Drives the module by loading the menu entry's command info and the period dates, then asking for
 * parameters in StartFrm. It then builds a call to the entry's stored procedure and lets
 * FrmWaiting run the statements that call returns. The dialog's choices arrive through the static
 * StartDate, EndDate and filter fields. Errors are logged, and the application shuts down at the
 * end unless it runs inside the ZalnoVel process.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using JalroTra;//ErrorBase, StartupBase, ExMessageBox
using System.Data;
using System.Diagnostics;
using System.Windows.Controls;
using LorlaNor;
using SmErrorLib;

namespace COSXLT.COAP_GT
{
    class StartUp : StartupBase
    {
        [System.Runtime.InteropServices.DllImport("User32", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int SendMessage(IntPtr hwnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);
        private const int RF_PROCESSMESSAGE = 0xA123;
        private const int RF_PROCESSWAITINGSHOW = (RF_PROCESSMESSAGE + 3);
        private const int RF_PROCESSWAITING = (RF_PROCESSMESSAGE + 2);

        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        public static DateTime StartDate;
        public static DateTime EndDate;
        public static SqlCommand cmd;
        static System.Data.DataRow CommandInfo;
        public static string filter = " 1 = 1 ";

        public override void Run()
        {
            StartupBase.Namespace = "COSXLT.COAP_GT";

            try
            {
                // Relies on Menu_Id being set before Run. The row supplies the title columns bar
                // and bar2 and the procedure name store_proc.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KS");

                StartFrm startfrm_ = new StartFrm();
                startfrm_.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                startfrm_.ShowDialog();

                // On cancel the method returns before the final shutdown check; Form_Closed has
                // already made that check.
                if (startfrm_.isClose)
                {
                    return;
                }

                cmd = new SqlCommand();
                // Dates are passed as 8-digit yyyyMMdd strings and the filter as a SQL fragment.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate, @Filter";
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate);
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", EndDate);
                cmd.Parameters.Add("@Filter", System.Data.SqlDbType.VarChar).Value = filter;

                FrmWaiting FrmWaitingExecute_ = new FrmWaiting();
                // Blocks until every statement has run and the waiting window has closed.
                FrmWaitingExecute_.Action(cmd);

                ExMessageBox.Show(2715, StartupBase.SysObj, "Chương trình đã thực hiện xong!",
                "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
    }
}

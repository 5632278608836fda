/*
 * Runs one period's tax calculation for a menu command. It loads the command row and system
 * variables, shows the TncnTinhLoc dialog bound to a one-row date table, and reads back the chosen
 * year, period and unit. It then checks ctcn30 for rows of that period and asks before
 * recomputing. Finally it executes the stored procedure named in the command row. The dialog is
 * hidden, not closed, on OK, so its properties stay readable until the final Close.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using DalnoLio;
using LorlaNor;

namespace TncnTinh
{
    public class StartUp : StartupBase
    {
        private DataRow drCommandInfo;
        public static string parameter = string.Empty;
		private DataTable dtFilter = new DataTable("Filter");
        public static DateTime M_NGAY_DONG_SO;

        private int nMonth = DateTime.Now.Month;
		
		private DateTime ngay_ct1;
        private DateTime ngay_ct2;
        public override void Run()
        {
            Namespace = "TncnTinh";
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            // With no command row, return when hosted in ZalnoVel; otherwise shut the application
            // down.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    return;
                Application.Current.Shutdown();
            }
            parameter = drCommandInfo["parameter"].ToString();
            M_NGAY_DONG_SO = (DateTime) SysObj.GetSysVar("M_NGAY_DONG_SO");
            nMonth = int.Parse(SysObj.GetSysVar("M_THANG1").ToString());

            ngay_ct1 = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Last day of the current month via DaysInMonth, e.g. the 30th for a 30-day month or
            // the 29th for February of a leap year.
            ngay_ct2 = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month));
            

            dtFilter.Columns.Add("ngay_ct1", typeof (DateTime));
            dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            dtFilter.Rows.Add(new object[] { ngay_ct1, ngay_ct2 });

            var wndFilter = new TncnTinhLoc();
            wndFilter.DataContext = dtFilter;
            wndFilter.BindingSysObj = SysObj;
            wndFilter.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN.Equals("V")?"bar":"bar2"].ToString());
            SysFunc.LoadIcon(wndFilter);
            // False unless the dialog's OK handler passed all its checks, so cancelling exits
            // before any database call.
            if (!wndFilter.ShowDialog()) return;

            ngay_ct1 = new DateTime(wndFilter.Year, wndFilter.Ky, 1);
            // Rebuilt from the dialog's Year and Ky; the dialog has already checked that they form
            // a valid date.
            ngay_ct2 = new DateTime(wndFilter.Year, wndFilter.Ky, System.DateTime.DaysInMonth(wndFilter.Year, wndFilter.Ky));

            string ma_ct = drCommandInfo["store_proc"].ToString();
            var command = new SqlCommand("SELECT 1 FROM ctcn30 WHERE nam = " + ngay_ct1.Year + " AND thang = " +
                                     ngay_ct2.Month + " AND ma_dvcs = @ma_dvcs_check");
            command.Parameters.Add("@ma_dvcs_check", SqlDbType.VarChar).Value = wndFilter.M_MA_DVCS.ToString().Trim();
            Debug.WriteLine(command.CommandText, "Check command");
            DataSet ds = SysObj.ExcuteReader(command);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (
                    ExMessageBox.Show(370, SysObj, "Kỳ ["+wndFilter.Ky+"] năm ["+wndFilter.Year+"] đã có. Có tính lại không?", "", MessageBoxButton.YesNo,
                                      MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }


            command.CommandText = ma_ct;
            command.CommandType = CommandType.StoredProcedure;
            // Cleared so the check's @ma_dvcs_check parameter is not sent to the procedure that
            // reuses this command.
            command.Parameters.Clear();
            command.Parameters.Add("@Nam", SqlDbType.Int).Value = wndFilter.Year;
            command.Parameters.Add("@Ky", SqlDbType.Int).Value = wndFilter.Ky;
            command.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = wndFilter.M_MA_DVCS.ToString().Trim() + "%";
            // parameter must hold at least two ';'-separated fields: for "A;B", @Ma_tn_GT gets "A"
            // and @Ma_tn_ps gets "B". Fewer fields throw here, outside the try.
            command.Parameters.Add("@Ma_tn_GT", SqlDbType.NVarChar).Value = parameter.Split(';')[0].ToString();
            command.Parameters.Add("@Ma_tn_ps", SqlDbType.NVarChar).Value = parameter.Split(';')[1].ToString();
            try
            {
                SysObj.ExcuteReader(command);
            }
            catch (Exception ex)
            {
                // A failure is only reported here, and the completion message below is still
                // shown.
                MessageBox.Show(ex.Message.ToString());
            }
            ExMessageBox.Show(375, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
            wndFilter.Close();
        }
    }
}

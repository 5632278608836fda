/*
 * Entry logic for the menu command. It loads the command's settings and exits if they are missing
 * or belong to another module. It then builds a one-row filter table holding a period (from
 * M_THANG1, falling back to a month) and the current year, and shows PBCPK_tbLoc on it. After a
 * confirmed OK, it runs the command's stored procedure with @nam and @thang while signalling a
 * waiting window, and shows the last result table in FormBrowse. The form is then closed, and the
 * application shuts down unless the process is named ZalnoVel.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace Cosxlt.PBCPK
{
    public class StartUp : StartupBase
    {
        #region Ham khai báo
        #region SyvarioDoiInTrongLoc
        /// <summary>
        /// Win32 SendMessage, used to post progress messages to the window behind
        /// SysObj.HandleWaiting.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

        private const int RF_PROCESSMESSAGE = 41251;
        /// <summary>
        /// Sent before the procedure runs; RF_PROCESSWAITING is sent after it returns.
        /// </summary>
        private const int RF_PROCESSWAITINGSHOW = 41254;
        private const int RF_PROCESSWAITING = 41253;
        #endregion
        #endregion

        /// <summary>
        /// Shared with the filter form, which reads "bar" and "bar2" from it for its title.
        /// </summary>
        public static DataRow drCommandInfo;
        public static string Ma_nt0 = "VND";
        public static string KeyFilter = "";
        public static DateTime M_ngay_ct0;            // Ngay chung tu dau tien
        /// <summary>
        /// Read by the filter form's OK handler to reject periods that start before this date.
        /// </summary>
        public static DateTime M_ngay_ks;             // Ngay khoa so
        private int nYear = System.DateTime.Now.Year - 1;
        private DateTime _ngay_ct1, _ngay_ct2, _ngay_gia_px;

        public override void Run()
        {
            Namespace = "Cosxlt.PBCPK";	// Ghi tên namespace 
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            Ma_nt0    = (string)SysObj.GetOption("M_MA_NT0");

            // Returns without showing anything and without reaching the shutdown at the end.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;

            if ( !drCommandInfo["ma_phan_he"].ToString().Trim().Equals("COSXLT") )
            {
                Application.Current.Shutdown();   // kết thúc
                return;
            }

            // Direct casts, so both system variables must hold DateTime values.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");    // Ngay chung tu dau tien
            M_ngay_ks = (DateTime)SysObj.GetSysVar("M_NGAY_KS");      // Ngay khoa so
            

            // On parse failure the date stays DateTime.MinValue, so the month used as a fallback
            // below becomes 1.
            DateTime.TryParse(SysObj.GetSysVar("M_NGAY_CT1").ToString(), out _ngay_ct1);
            DateTime.TryParse(SysObj.GetSysVar("M_NGAY_CT2").ToString(), out _ngay_ct2);

            object o = (object)SysObj.GetOption("M_NGAY_GIA_PX");            
            if (DateTime.TryParse(o.ToString(), out _ngay_gia_px))
            {
                o = _ngay_gia_px;
            }
            else
            {
                o = null;
            }

            DataTable ls_Filter = new DataTable("Filter");
            ls_Filter.Columns.Add("ky1", typeof(Int32));
            ls_Filter.Columns.Add("nam1", typeof(Int32));
            ls_Filter.Columns.Add("so_the_ts");

            // The year defaults to the current calendar year; kyt is reused only for this.
            int kyt = DateTime.Today.Year;
            int namt = kyt;
            int kyt1 = _ngay_ct1.Month;
            int kyt2 = _ngay_ct2.Month;


            DateTime ngayDauKy = new DateTime( DateTime.Now.Year, DateTime.Now.Month, 1);

            try
            {
                o = SysObj.GetSysVar("M_THANG1");
                // An empty M_THANG1 gives the current month. If conversion throws, kyt1 keeps the
                // month of M_NGAY_CT1. A converted value outside 1–12 is already stored in kyt1
                // before the DateTime constructor throws.
                kyt1 = o.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(o);
                ngayDauKy = new DateTime(DateTime.Now.Year,kyt1,1);
            }
            catch { }
            // Values follow the column order: period, year, empty so_the_ts.
            ls_Filter.Rows.Add(kyt1,  namt, "");

            PBCPK_tbLoc frm = new PBCPK_tbLoc();
            frm.ShowInTaskbar = true;
            frm.DisplayLanguage = M_LAN;
            // Must be set before ShowDialog, since the form's Loaded handler reads Rows[0].
            frm.DataContext = ls_Filter;
            frm.BindingSysObj = SysObj;

            frm.Procedure = drCommandInfo["store_proc"].ToString();
            frm.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
            SysFunc.LoadIcon(frm);

            if (frm.ShowDialog())
            {
                // Reads back the values the dialog's bindings wrote into the row.
                kyt1 = (int) ls_Filter.Rows[0]["ky1"];
                int namt1 = (int)ls_Filter.Rows[0]["nam1"];
                string so_the = ls_Filter.Rows[0]["so_the_ts"].ToString();

                // Only @nam and @thang are passed to the procedure named by the command settings.
                SqlCommand cmd = new SqlCommand(drCommandInfo["store_proc"].ToString());

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@nam",      SqlDbType.Int).Value = namt1;
                cmd.Parameters.Add("@thang",    SqlDbType.Int).Value = kyt1;


                SendMessage(SysObj.HandleWaiting, RF_PROCESSWAITINGSHOW, IntPtr.Zero, (IntPtr)49);	// hien thanh dang thuc hien
                DataSet ds = new DataSet();

                ds = SysObj.ExcuteReader(cmd);
                SendMessage(SysObj.HandleWaiting, RF_PROCESSWAITING, IntPtr.Zero, (IntPtr)49);

                // Uses the text before the first '|' in the browse setting for the active
                // language.
                string Ministring = (SysObj.GetOption("M_LAN")).ToString() == "V"
                    ? drCommandInfo["Vbrowse1"].ToString().Split('|')[0]
                    : drCommandInfo["Ebrowse1"].ToString().Split('|')[0];
                // Only the last table of the returned DataSet is shown.
                FormBrowse frmBrw = new FormBrowse(SysObj, ds.Tables[ds.Tables.Count - 1].DefaultView, Ministring);

                // For example, kyt1 = 3 and namt1 = 2024 give "... : Period 03/2024" in English
                // mode.
                frmBrw.frmBrw.Title = (SysObj.GetOption("M_LAN")).ToString() == "V" ? string.Format("{0} : Ky {1:00}/{2}", SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()), kyt1, namt1) : string.Format("{0} : Period {1:00}/{2}", drCommandInfo["bar2"], kyt1, namt1);
                frmBrw.frmBrw.LanguageID = "Cosxlt.PBCPK_1";	// phai la duy nhat trong moi chuong trinh
                frmBrw.ShowDialog();
            }
            // Runs after both OK and cancel, since the dialog was only hidden.
            frm.Close();

            // When running inside ZalnoVel the host process is left running.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
            {
                Application.Current.Shutdown();   // kết thúc
            }
        }
    }

    [ValueConversion(typeof (Int32), typeof (Int32))]
    class YearConverter : IValueConverter    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)        {
            return (Int32) value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)        {
            Int32 result;
            if (Int32.TryParse(value.ToString(), out result))
            {
                return result - 1;
            }
            else 
            {
                return value;
            }
        }    
    }
}

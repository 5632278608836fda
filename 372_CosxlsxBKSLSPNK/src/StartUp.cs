/*
 * Drives the report: reads the command info for the menu id, loads the period and lock-date
 * sysvars, and shows the filter window with a one-row table. On OK it builds a stored-procedure
 * command from year, month and unit code, runs it behind the waiting form, and shows the last
 * result table in a FormBrowse grid. The loc window and the cmd field are shared with the grid's
 * keys. Ctrl+L shows the filter again, and its OK calls GenSql then oBrowse_CTRL_R. Ctrl+R reruns
 * the current cmd. When the browse grid closes, the filter window is closed.
 */
using System;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using LorlaNor;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Data;

namespace Cosxlsx.BKSLSPNK
{
    public class StartUp : StartupBase
    {
        #region "const force close menu"

        private const int
             RF_PROCESSMESSAGE = 0xA123, /*vùng nhớ chung để thực hiện message và hiển thị*/
             RF_PROCESSWAITINGSHOW = 0xA126, /*yêu cầu hiển thị waiting form*/
             RF_PROCESSWAITING = 0xA125; /*yêu cầu đóng waiting form*/

        /// <summary>
        /// Sends the waiting-form messages to SysObj.HandleWaiting; SendMessage blocks until that
        /// window has handled the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true,
                  CallingConvention = CallingConvention.StdCall)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

        #endregion
        /// <summary>
        /// Static so the filter window can read the bar and bar2 title columns from it.
        /// </summary>
        public static DataRow drCommandInfo;
        /// <summary>
        /// The default is replaced from the M_MA_NT0 option in Show.
        /// </summary>
        public static string Ma_nt0 = "VND";

        private int nYear = DateTime.Now.Year - 1;

        DateTime _ngay_ct1;
        DateTime _ngay_ct2;
        DateTime _ngay_gia_lsx;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Read by the filter's OK handler to refuse periods before the closing date.
        /// </summary>
        public static DateTime M_NGAY_DONG_SO;

        int _ky1;
        int _ky2;
        int _nam1;
        int _nam2;

        /// <summary>
        /// Kept as a field so Ctrl+L can reshow the same window and GenSql can read its controls.
        /// </summary>
        private PBCPK_tbLoc loc;

        /// <summary>
        /// Shared state: built in Show and GenSql, executed by oBrowse_CTRL_R.
        /// </summary>
        private SqlCommand cmd;

        FormBrowse oBrowse;

        public StartUp()
        {
        }

        public override void Run()
        {
            Namespace = "Cosxlsx.BKSLSPNK";
            Show(Menu_Id);
        }

        void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            if (drCommandInfo == null) Application.Current.Shutdown();
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            // This check is what stops the method on a null or empty row; Shutdown above only asks
            // the application to end.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            // Direct casts: these throw if the sysvars do not hold DateTime values.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");

            // If parsing fails, the field is left at DateTime.MinValue, so _ky1 and _ky2 below
            // would be 1.
            DateTime.TryParse((SysObj.GetSysVar("M_NGAY_CT1")).ToString(), out _ngay_ct1);
            DateTime.TryParse((SysObj.GetSysVar("M_NGAY_CT2")).ToString(), out _ngay_ct2);
            object objNgay = SysObj.GetOption("M_NGAY_GIA_PX");
            if (DateTime.TryParse(objNgay.ToString(), out _ngay_gia_lsx))
                objNgay = _ngay_gia_lsx;
            else
                objNgay = null;

            Debug.WriteLine(objNgay, "Ngay");
            Debug.WriteLine(_ngay_gia_lsx, "ngay gia");

            // The filter window reads row 0 of this table, including so_the_ts, so the table must
            // keep exactly this single row.
            DataTable m_datatable = new DataTable("Filter");
            m_datatable.Columns.Add("ky1", typeof(int));
            m_datatable.Columns.Add("nam1", typeof(int));
            m_datatable.Columns.Add("so_the_ts");

            _ky1 = _ngay_ct1.Month;
            _ky2 = _ngay_ct2.Month;

            DateTime dt1;
            DateTime dt2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

            try
            {
                object value;

                value = SysObj.GetSysVar("M_THANG1");
                // A blank M_THANG1 falls back to the current month. A conversion error is only
                // logged, and _ky1 keeps the month from M_NGAY_CT1.
                _ky1 = (value.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(value));
                dt1 = new DateTime(DateTime.Now.Year,_ky1,1);
            }
            catch (Exception err)
            {
                Debug.WriteLine(err.Message);
            }

            m_datatable.Rows.Add(_ky1, _nam1, "");

            loc = new PBCPK_tbLoc();
            loc.ShowInTaskbar = true;
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = m_datatable;
            loc.BindingSysObj = SysObj;
            loc.XuLy = this;
            loc.Procedure = drCommandInfo["store_proc"].ToString();

            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            SysFunc.LoadIcon(loc);
            // True only after the filter's OK passed validation. A cancelled dialog skips straight
            // to loc.Close.
            if (loc.ShowDialog())
            {
                // The window is hidden, not closed, so its controls still hold the chosen values.
                _ky1 = (int)loc.txtPeriod1.nValue;
                _nam1 = (int)loc.txtYear1.nValue;

                string so_the_ts = m_datatable.Rows[0]["so_the_ts"].ToString();

                cmd = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = _nam1;
                cmd.Parameters.Add("@thang", SqlDbType.Int).Value = _ky1;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtma_dvcs.Text.Trim();

                // The waiting form is shown before the synchronous ExcuteReader and closed after
                // it returns.
                SendMessage(SysObj.HandleWaiting, RF_PROCESSWAITINGSHOW, IntPtr.Zero, new IntPtr(0x31));
                DataSet m_DataSet = new DataSet();
                m_DataSet = SysObj.ExcuteReader(cmd);

                SendMessage(SysObj.HandleWaiting, RF_PROCESSWAITING, IntPtr.Zero, new IntPtr(0x31));

                string tb_browse;

                // The browse table name is the part before the first '|'. For example, "abc|def"
                // gives "abc".
                if ((SysObj.GetOption("M_LAN")).ToString() == "V")
                    tb_browse = (drCommandInfo["Vbrowse1"].ToString()).Split('|')[0];
                else
                    tb_browse = (drCommandInfo["Ebrowse1"].ToString()).Split('|')[0];
                string tb_name = tb_browse;

                // Only the last table of the result set is shown.
                oBrowse = new FormBrowse(SysObj, m_DataSet.Tables[m_DataSet.Tables.Count - 1].DefaultView, tb_name);
                // Ctrl+R reruns the query with the current cmd; Ctrl+L reopens the filter window.
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R); ;
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.Title = (SysObj.GetOption("M_LAN")).ToString() == "V" ?
                    String.Format("{0}", SysFunc.Cat_Dau(drCommandInfo["bar"].ToString())) :
                    String.Format("{0}", drCommandInfo["bar2"].ToString());

                oBrowse.frmBrw.LanguageID = "Cosxlsx.BKSLSPNK_1";

                // Blocks until the browse grid closes.
                oBrowse.ShowDialog();

            }
            loc.Close();

            // When hosted by ZalnoVel the host keeps running; as a separate program the
            // application ends here.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Reopens the filter from the grid. Setting isFirstLoad to false makes its OK refresh the
        /// grid.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;

            loc.Visibility = Visibility.Visible;
            // The focus is queued at Background priority so it runs after the window has been laid
            // out and shown.
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txtYear1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Cancelling the close and hiding instead keeps the window alive for the next Ctrl+L.
            loc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Rebuilds cmd from the filter's current controls with the same parameters as Show. It
        /// must run before oBrowse_CTRL_R for the new values to take effect.
        /// </summary>
        public void GenSql()
        {
            _ky1 = (int)loc.txtPeriod1.nValue;
            _nam1 = (int)loc.txtYear1.nValue;

            cmd = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@nam", SqlDbType.Int).Value = _nam1;
            cmd.Parameters.Add("@thang", SqlDbType.Int).Value = _ky1;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtma_dvcs.Text.Trim();
        }

        /// <summary>
        /// Re-executes cmd without the waiting form, rebinds the grid to the last result table,
        /// then restores the active record.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet m_DataSet = new DataSet();
            m_DataSet = SysObj.ExcuteReader(cmd);
            oBrowse.DataGrid.DataSource = m_DataSet.Tables[m_DataSet.Tables.Count - 1].DefaultView;
            oBrowse.SetActiveRecord();
        }
        /// <summary>
        /// Cleared by the filter's OK handler.
        /// </summary>
        public static string KeyFilter = "";
    }

    /// <summary>
    /// Shows a value one higher than the bound one, and subtracts one on the way back. For example,
    /// 2023 displays as 2024, and "2024" is stored as 2023. Text that does not parse is returned
    /// unchanged.
    /// </summary>
    [ValueConversion(typeof(Int32), typeof(Int32))]
    class YearConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int result = (int)value + 1;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int result;
            if (int.TryParse(value.ToString(), out result))
            {
                return result - 1;
            }
            return value;
        }
    }
}

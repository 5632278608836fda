/*
 * Runs the module: Run sets the namespace and calls Show with the menu id. Show loads command
 * info, options and system date variables into static fields, builds a one-row Filter DataTable
 * and opens one of three filter dialogs, chosen by the first field of the command's parameter
 * string. The dialogs share state with this class through the static date fields and IsOK, and
 * through the DataTable set as their DataContext. When IsOK is set, Show reads the row back, saves
 * the period to M_THANG1 and runs the command's stored procedure through a FrmWaiting dialog.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows;
using System.Data.SqlClient;
using System.Diagnostics;
using JalroTra;
using LorlaNor;
using SmReport;

namespace Cacntg
{
    public class StartUp : StartupBase
    {
        #region ***** Hằng số *****

        private const int RF_PROCESSMESSAGE = 0xa123;
        private const int RF_PROCESSWAITINGSHOW = 0xa126;
        private const int RF_PROCESSWAITING = 0xa125;
        #endregion

        #region ***** khai báo *****

        private DataRow drCommandInfo;
        /// <summary>
        /// Start and end of the chosen period; they are loaded from system variables and then
        /// overwritten by the filter dialog before the stored procedure is called.
        /// </summary>
        public static DateTime Ngay_ct1;
        public static DateTime Ngay_ct2;
        public static string Ma_nt0 = "VND";
        public static string Language = "V";
        private int nYear = (DateTime.Now.Year - 1);
        public static DateTime _ngay_gia_px;
        /// <summary>
        /// Set by CacntgLoc3's OK handler; Show reads it after ShowDialog returns.
        /// </summary>
        public static bool IsOK = false;

        /// <summary>
        /// M_ngay_ct0 and M_ngay_ks are the bounds the dialog checks the period start against; Show
        /// fills them from system variables.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ks;

        #endregion

        #region ***** import hàm *****

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

        #endregion

        public override void Run()
        {
            Namespace = "Cacntg";
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            Language = SysObj.GetOption("M_LAN").ToString();
            
            // Without command info nothing is shown; the options above are still read first.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_ngay_ks = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            Ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            Ngay_ct2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");

            // The option is parsed into _ngay_gia_px when its text is a date; ngay itself only
            // feeds the debug output.
            var ngay = SysObj.GetOption("M_NGAY_GIA_PX");
            if (DateTime.TryParse(ngay.ToString(), out _ngay_gia_px))
                ngay = _ngay_gia_px;
            else
                ngay = null;
            Debug.WriteLine(ngay, "Ngay");
            Debug.WriteLine(_ngay_gia_px, "ngay gia");

            DataTable dt = new DataTable("Filter");
            dt.Columns.Add("ky", typeof(int));
            dt.Columns.Add("nam", typeof(int));
            dt.Columns.Add("tk", typeof(string));
            dt.Columns.Add("ma_dvcs", typeof(string));
            dt.Columns.Add("ty_gia", typeof(decimal));
            dt.Columns.Add("ap_tg_gd", typeof(int));
            dt.Columns.Add("kieu_tg_gs", typeof(int));
            dt.Columns.Add("loai_cl", typeof(string));

            int nPeriod = System.DateTime.Today.Year;
            nPeriod = Ngay_ct1.Month;
            int nYear = System.DateTime.Today.Year;
            DateTime np = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime nd = np;
            try
            {
                var period = SysObj.GetSysVar("M_THANG1");
                // A blank M_THANG1 falls back to the current month; if the conversion throws, the
                // exception is only logged and nPeriod keeps the month of Ngay_ct1.
                nPeriod = (period.ToString() == "") ? DateTime.Now.Month : Convert.ToInt16(period);
                np = new DateTime(DateTime.Now.Year, nPeriod, 1);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            // The parameter field is split on ';'. The first item picks the dialog, the second is
            // the default account, and for type 1 the third gives loai_cl; e.g. "1;x;2" opens
            // CacntgLoc1 with an empty account and loai_cl 2.
            string[] _Arr = drCommandInfo["parameter"].ToString().Split(';');

            int nApTgGs = 0;
            int nKieu_tg_gs = 0;
            string cLoai_CL = "0";
            string Tk = _Arr[1];

            FormFilter frmparent = null;

            // Type 1 sets kieu_tg_gs to 1 and clears the account, type 2 sets kieu_tg_gs to 2, and
            // type 3 sets ap_tg_gd to 1.
            switch (_Arr[0])
            {
                case "1":
                    nKieu_tg_gs = 1;
                    Tk = "";
                    cLoai_CL = _Arr[2];
                    frmparent = new CacntgLoc1();
                    break;
                case "2":
                    nKieu_tg_gs = 2;
                    frmparent = new CacntgLoc2();
                    break;
                case "3":
                    nApTgGs = 1;
                    frmparent = new CacntgLoc3();
                    break;
            }

            // Values follow the column order above: ky, nam, tk, ma_dvcs, ty_gia, ap_tg_gd,
            // kieu_tg_gs, loai_cl.
            dt.Rows.Add(new object[]{
                nPeriod, nYear, Tk, "", 0m, nApTgGs, nKieu_tg_gs, cLoai_CL 
            });
            frmparent.ShowInTaskbar = true;
            frmparent.DisplayLanguage = Language;
            frmparent.DataContext = dt;
            frmparent.BindingSysObj = SysObj;
            frmparent.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (StartUp.M_LAN != "V")
                frmparent.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            SysFunc.LoadIcon(frmparent);
            // Blocks until the dialog ends; IsOK then tells whether the user confirmed.
            frmparent.ShowDialog();

            if(IsOK)
            {
                nPeriod = (int)dt.Rows[0]["ky"];
                nYear = (int)dt.Rows[0]["nam"];
                SysObj.SetSysvar("M_THANG1", nPeriod);
                Tk = dt.Rows[0]["tk"].ToString();
                // The unit code comes from the form's M_MA_DVCS, not from the row's ma_dvcs
                // column.
                string Madvcs = frmparent.M_MA_DVCS.ToString().Trim();
                nApTgGs = (int)dt.Rows[0]["ap_tg_gd"];
                decimal Ty_Gia = 0;
                
                // A DBNull ty_gia leaves the rate at 0.
                if (dt.Rows[0]["ty_gia"] != null && dt.Rows[0]["ty_gia"] != DBNull.Value)
                    Ty_Gia = (decimal)dt.Rows[0]["ty_gia"];
                nKieu_tg_gs = (int)dt.Rows[0]["kieu_tg_gs"];
                cLoai_CL = dt.Rows[0]["loai_cl"].ToString().Trim();
                Tk = Tk.Trim() ?? "";
                Madvcs = Madvcs.Trim() ?? "";

                // The procedure name comes from the command info, and the date parameters use the
                // Ngay_ct1 and Ngay_ct2 values the dialog computed.
                var cmd = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Madvcs;

                cmd.Parameters.Add("@Ap_tg_gd", SqlDbType.Int).Value = nApTgGs;
                cmd.Parameters.Add("@Ty_gia", SqlDbType.Decimal).Value = Ty_Gia;
                cmd.Parameters.Add("@Kieu_tg_gs", SqlDbType.Char).Value = nKieu_tg_gs;
                cmd.Parameters.Add("@Loai_cl", SqlDbType.Int).Value = cLoai_CL;

                
                
                var frmWaiting = new FrmWaiting(1)
                {
                    Command = cmd,
                    Ma_dvcs = Madvcs,
                    Ngay_ct1 = Ngay_ct1,
                    Ngay_ct2 = Ngay_ct2
                };
                frmWaiting.ShowDialog();
            }
        }

    }
}

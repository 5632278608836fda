/*
 * Entry point of the Apttpb module, holding the static state PhanBo reads: the procedure list,
 * currency, voucher key and display options. Run calls Show, which reads the menu's command info,
 * splits its store_proc text into Procedure, asks for a filter in ApttpbLoc and hands it to Pb_tt.
 * Pb_hd reaches Pb_tt directly with the default list and a wrapped LocPhanbo. Pb_tt loads two
 * tables through Procedure[0] and shows ApttpbView modally. PhItem and PhItemComparer give a
 * four-key equality for voucher items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

using Infragistics.Windows.DataPresenter;

using JalroTra;
using LorlaNor;
using SysLib;

namespace Apttpb
{
    public class StartUp : StartupBase
    {
        DataRow drCommandInfo;

        public static SqlCommand CmdQuery;

        public static string M_Ma_nt0 = "VND";

        public static string[] Procedure;

        public static string Title = "";

        public static string M_IP_TIEN_NT = "#,0.00";
        public static string M_IP_TIEN = "#,0";
        public static string M_IP_TY_GIA = "#,0";


        public static string Ma_nt = "";

        public static string Stt_rec = "";

        /// <summary>
        /// When true, PhanBo's Auto and Delete run without their information and confirmation
        /// boxes.
        /// </summary>
        public static bool IsPhanboCheckChon = false;

        public override void Run()
        {
            StartupBase.Namespace = "Apttpb";
            Show(Menu_Id);
        }

        private ApttpbView view = null;

        public static string M_PB_DVCS_CK = null;
        /// <summary>
        /// Reads the M_PB_DVCS_CK option once and caches it in the public field; setting that field
        /// to null makes the next read fetch it again.
        /// </summary>
        public static string Pb_dvcs_ck
        {
            get
            {
                if (M_PB_DVCS_CK != null)
                    return M_PB_DVCS_CK;

                M_PB_DVCS_CK = ((object)SysObj.GetOption("M_PB_DVCS_CK")).ToString();
                return M_PB_DVCS_CK;
            }
        }

        /// <summary>
        /// Initializes SysObj through RemotingClient and reads the number formats and base
        /// currency. Any exception is swallowed, so an option that fails, and every option after
        /// it, keeps its default such as "#,0.00".
        /// </summary>
        static StartUp()
        {
			try
			{
                SysLib.RemotingClient.InitClientRemoteObject(ref SysObj);
				M_IP_TIEN_NT = ((object)SysObj.GetOption("M_IP_TIEN_NT")).ToString() ?? "";
				M_IP_TIEN = ((object)SysObj.GetOption("M_IP_TIEN")).ToString() ?? "";
				M_IP_TY_GIA = ((object)SysObj.GetOption("M_IP_TY_GIA")).ToString() ?? "";
				M_Ma_nt0 = ((object)SysObj.GetOption("M_MA_NT0")).ToString();
				Ma_nt=""; 
			}
			catch (Exception)
			{
			}
        }

        /// <summary>
        /// If the filter dialog is cancelled, no view opens. Otherwise the chosen currency goes
        /// into Ma_nt and Pb_tt runs with an empty stt_rec, which makes it read Tk_tt from the
        /// ApttpbLoc form.
        /// </summary>
        void Show(string id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            M_Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            // With no command info the application shuts down, unless it is running inside the
            // ZalnoVel host process.
            if ((drCommandInfo == null) || (drCommandInfo.ItemArray.Length == 0))
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            else
            {
                // PhanBo indexes entries 1 and 5 of this array, so those paths need at least six
                // ';'-separated names.
                Procedure = drCommandInfo["store_proc"].ToString().Split(';');
                Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());

                view = new ApttpbView();

                ApttpbLoc loc = new ApttpbLoc();
                loc.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString()));

                if (loc.ShowDialog() == false)
                    return;

                Ma_nt = loc.txtMa_nt.Text;

                Pb_tt("", loc);
            }
        }

        /// <summary>
        /// The allocation procedures (load, check, F3, F8, auto, delete) that a caller giving no
        /// list of its own uses; 441_Inctpng and 506_Poctpn3 set the same list.
        /// </summary>
        private static readonly string[] DefaultProcedure = "Apttpb;ApttpbModify;ApttpbF3;ApttpbF8;ApttpbAuto;ApttpbDel".Split(';');

        /// <summary>
        /// Allocates one saved voucher to the invoices, for the modules that name the voucher by
        /// Arttpb's LocPhanbo (its stt_rec, unit, supplier, account, currency and date range) and
        /// set no procedure list: the standard list is used, the currency is the voucher's, and the
        /// view opens as a dialog as for Pb_tt.
        /// </summary>
        public static void Pb_hd(Arttpb.LocPhanbo loc)
        {
            // Procedure is static, so this list stays in force for later calls too.
            Procedure = DefaultProcedure;
            Ma_nt = loc.Ma_nt ?? "";
            // A fresh StartUp has no view yet, so Pb_tt creates one.
            new StartUp().Pb_tt(loc.Stt_rec, new LocInfo(loc));
        }

        /// <summary>
        /// A LocPhanbo read as the IPhanbo filter of Pb_tt.
        /// </summary>
        private sealed class LocInfo : IPhanbo
        {
            private readonly Arttpb.LocPhanbo loc;
            public LocInfo(Arttpb.LocPhanbo loc) { this.loc = loc; }
            /// <summary>
            /// The setters cast to DateTime, so assigning any other type throws
            /// InvalidCastException.
            /// </summary>
            public object M_NGAY_CT1 { get { return loc.Ngay_ct1; } set { loc.Ngay_ct1 = (DateTime)value; } }
            public object M_NGAY_CT2 { get { return loc.Ngay_ct2; } set { loc.Ngay_ct2 = (DateTime)value; } }
            public object M_TK { get { return loc.Tk; } set { loc.Tk = value; } }
            public string Ma_kh { get { return loc.Ma_kh; } set { loc.Ma_kh = value; } }
            public string Ma_Dvcs { get { return loc.Ma_dvcs; } set { loc.Ma_dvcs = value; } }
            public string TitleView { get { return loc.TitleView; } set { loc.TitleView = value; } }
        }

        /// <summary>
        /// Dates are sent as yyyyMMdd text, and customer, account and unit each get a trailing %,
        /// so an empty filter is sent as just %.
        /// </summary>
        public void Pb_tt(string stt_rec, IPhanbo loc)
        {
            string tk_tt = "";
            // Only an empty stt_rec reads Tk_tt, and then loc has to be an ApttpbLoc. With a
            // voucher key, Tk_tt stays empty.
            if(stt_rec=="") tk_tt= (loc as ApttpbLoc).p_txtTk_tt.Text.Trim();

            CmdQuery = new SqlCommand(Procedure[0]);
            CmdQuery.CommandType = CommandType.StoredProcedure;
            CmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = ((DateTime)loc.M_NGAY_CT1).ToString("yyyyMMdd");
            CmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = ((DateTime)loc.M_NGAY_CT2).ToString("yyyyMMdd");
            CmdQuery.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = loc.Ma_kh.Trim() + "%";
            CmdQuery.Parameters.Add("@Tk", SqlDbType.VarChar).Value = loc.M_TK.ToString().Trim() + "%";
            CmdQuery.Parameters.Add("@Tk_tt", SqlDbType.VarChar).Value = tk_tt;
            CmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.Ma_Dvcs.Trim() + "%";
            CmdQuery.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            CmdQuery.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = Ma_nt;

            DataSet ds = SysObj.ExcuteReader(CmdQuery);
            // Fewer than two tables ends the call without a view and before Stt_rec is updated.
            if (ds == null || ds.Tables.Count < 2)
                return;
            Stt_rec = stt_rec;
            // When one voucher is requested, the currency comes from the first returned row
            // instead of the filter.
            if (stt_rec != "" && ds.Tables[0].Rows.Count > 0)
                Ma_nt = ds.Tables[0].Rows[0]["ma_nt"].ToString().Trim();
            if (view == null)
                view = new ApttpbView();
            view.Title = loc.TitleView;
            view.SetSource(ds.Tables[0], ds.Tables[1]);
            // Callers other than the filter form get the view off the taskbar and a fixed title in
            // the M_LAN language, replacing TitleView.
            if (!(loc is ApttpbLoc))
            {
                view.ShowInTaskbar = false;
                view.Title = M_LAN.Equals("V") ? "Phan bo so tien thanh toan cho cac hoa don" : "Allocation of payment for bills";
            }
            // SysFunc.Ma_ct_pn is swapped for this module's document codes only while the dialog
            // is open, and put back after it closes.
            string[] m = LorlaNor.SysFunc.Ma_ct_pn;
            LorlaNor.SysFunc.Ma_ct_pn = new string[] { "PNA", "PNB", "PNC", "PNG", "PN1", "PK1" };            
            view.ShowDialog();
            LorlaNor.SysFunc.Ma_ct_pn = m;
        }
    }

    public class PhItem
    {
        public string Stt_rec { get; set; }
        public string Ma_dvcs { get; set; }
        public string Ma_kh { get; set; }
        public string Tk { get; set; }

        public PhItem(string stt_rec, string ma_dvcs, string ma_kh, string tk)
        {
            Stt_rec = stt_rec;
            Ma_dvcs = ma_dvcs;
            Ma_kh = ma_kh;
            Tk = tk;
        }
    }

    public class PhItemComparer : IEqualityComparer<PhItem>
    {
        /// <summary>
        /// Two items are equal when all four strings match exactly. GetHashCode joins the same four
        /// fields, so equal items always hash alike.
        /// </summary>
        public bool Equals(PhItem x, PhItem y)
        {
            return  (x.Stt_rec == y.Stt_rec)
                    &&
                    (x.Ma_dvcs == y.Ma_dvcs)
                    &&
                    (x.Ma_kh == y.Ma_kh)
                    &&
                    (x.Tk == y.Tk)
                    ;
        }

        public int GetHashCode(PhItem obj)
        {
            string fake = string.Format("{0}-{1}-{2}-{3}", obj.Stt_rec, obj.Ma_dvcs, obj.Ma_kh, obj.Tk);
            return fake.GetHashCode();
        }
    }
}

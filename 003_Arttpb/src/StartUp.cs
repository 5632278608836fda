/*
 * Entry point of the allocation module. Run records the namespace and calls Show, which loads
 * number formats and the home currency from system options and reads the command's
 * semicolon-separated procedure list. Show then opens the ArttpbLoc filter dialog, and Pb_tt loads
 * vouchers and invoices. Pb_tt runs the first listed procedure with the filter values and shows
 * ArttpbView with the first two result tables. Static fields such as Procedure, the formats,
 * M_Ma_nt0, Ma_nt and IsPhanboCheckChon are shared across the module. Show or the static Pb_tt
 * must fill Procedure before any allocation call indexes it.
 */
using System;
using System.Data;
using LorlaNor;
using System.Diagnostics;
using JalroTra;
using System.Data.SqlClient;
using SysLib;
using System.Windows;

namespace Arttpb
{
	public class StartUp : StartupBase
	{
		private DataRow drCommandInfo;
		/// <summary>
		/// Replaced on every Pb_tt call; holds the most recent load query with its parameters.
		/// </summary>
		public static SqlCommand CmdQuery;
		
		public static string M_Ma_nt0 = "VND";
		/// <summary>
		/// Null until Show or the static Pb_tt fills it. Index 0 loads data, index 1 is the check
		/// in PhanBo.CanModify, and index 5 is run by PhanBo.DeleteOnServer.
		/// </summary>
		public static string[] Procedure = null;
		public static string Title = "";

        public static string M_IP_TIEN_NT = "#,0.00";
        public static string M_IP_TIEN = "#,0";
        public static string M_IP_TY_GIA = "-#,0.00";
      
        public static string M_PB_DVCS_CK = "0";
		public static string Ma_nt = "";
		
		public static string Stt_rec = "";

        /// <summary>
        /// When true, PhanBo's Auto, Delete and Phan_bo skip their message boxes, and Delete skips
        /// its confirmation.
        /// </summary>
        public static bool IsPhanboCheckChon = false;
        
        public override void Run()//function Main
		{
			StartupBase.Namespace = GetType().Namespace;
			Show(StartupBase.Menu_Id);
		}

        /// <summary>
        /// Any exception here is swallowed. Fields assigned before the failure keep their new
        /// values, and the rest keep the literal defaults above.
        /// </summary>
        static StartUp()
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
                M_IP_TY_GIA = SysObj.GetOption("M_IP_TY_GIA").ToString() ?? "";

                M_Ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                Ma_nt = "";
            }
            catch (Exception)
            {
            }
        }

		private void Show(string id)
		{
			drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            // Options are read again on each Show, overriding what the static constructor set.
            M_Ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            M_IP_TY_GIA = SysObj.GetOption("M_IP_TY_GIA").ToString() ?? "";

            M_PB_DVCS_CK = SysObj.GetOption("M_PB_DVCS_CK").ToString();

			// Without command info there is no procedure list; shutdown is skipped when hosted in
			// ZalnoVel so the host stays alive.
			if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
			{
				if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
				return;
			}
			
			// The split keeps the order, and the rest of the module picks procedures by index.
			Procedure = drCommandInfo["store_proc"].ToString().Split(';');
			
			Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            view = new ArttpbView();
            ArttpbLoc loc = new ArttpbLoc();
            loc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            // Cancelling the filter ends the module the same way as missing command info.
            if (loc.ShowDialog() == false)
            {
				if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
				return;
			}

            Ma_nt = loc.txtMa_nt.Text;
            loc.TitleView = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());

            // An empty stt_rec makes Pb_tt take the payment account from the filter dialog and
            // load every matching voucher.
            Pb_tt("", loc);
		}

        /// <summary>
        /// The allocation procedures (load, check, F3, F8, auto, delete) that a caller giving no
        /// list of its own uses; 398_INSocthda sets the same list.
        /// </summary>
        private static readonly string[] DefaultProcedure = "Arttpb;ArttpbModify;ArttpbF3;ArttpbF8;ArttpbAuto;ArttpbDel".Split(';');

        /// <summary>
        /// Allocates the payment of one saved voucher, for the modules that name the voucher by a
        /// LocPhanbo (its stt_rec, unit, customer, account, currency and date range) and set no
        /// procedure list: the standard list is used, the currency is the voucher's, and the view
        /// opens as a dialog as for the instance Pb_tt.
        /// </summary>
        public static void Pb_tt(LocPhanbo loc)
        {
            // A fresh StartUp instance starts with a null view, so a new ArttpbView is created for
            // this call.
            Procedure = DefaultProcedure;
            Ma_nt = loc.Ma_nt ?? "";
            new StartUp().Pb_tt(loc.Stt_rec, loc);
        }

        private ArttpbView view = null;
        /// <summary>
        /// Only an empty stt_rec casts loc to ArttpbLoc to read the payment account. With a voucher
        /// number, any IPhanbo works and tk_tt stays empty.
        /// </summary>
        public void Pb_tt(string stt_rec, IPhanbo loc)
        {
            string tk_tt = "";

            if (stt_rec == "")
                tk_tt = ((ArttpbLoc)loc).txtTk_tt.Text.Trim();

            CmdQuery = new SqlCommand(Procedure[0]);
            CmdQuery.CommandType = CommandType.StoredProcedure;

            // Both date bounds must hold DateTime values, or the casts throw. They are sent as
            // yyyyMMdd strings, and the account and unit get a trailing '%'.
            CmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = ((DateTime)loc.M_NGAY_CT1).ToString("yyyyMMdd");
            CmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = ((DateTime)loc.M_NGAY_CT2).ToString("yyyyMMdd");
            CmdQuery.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = loc.Ma_kh.Trim();
            CmdQuery.Parameters.Add("@Tk", SqlDbType.VarChar).Value = loc.M_TK.ToString().Trim() + "%";
            CmdQuery.Parameters.Add("@Tk_tt", SqlDbType.VarChar).Value = tk_tt;
            CmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.Ma_Dvcs.Trim() + "%";
            CmdQuery.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            CmdQuery.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = Ma_nt;

            DataSet result = StartupBase.SysObj.ExcuteReader(CmdQuery);
            // Fewer than two tables means nothing is shown and Stt_rec keeps its previous value.
            if (result == null || result.Tables.Count < 2)
                return;

            Stt_rec = stt_rec;
            // For a single voucher, the ma_nt of the first returned row replaces the currency
            // chosen earlier.
            if (stt_rec != "" && result.Tables[0].Rows.Count > 0)
            {
                Ma_nt = result.Tables[0].Rows[0]["ma_nt"].ToString().Trim();
            }

            if (view == null)
                view = new ArttpbView();

            
            view.Title = loc.TitleView;
            view.SetSource(result.Tables[0], result.Tables[1]);
            // Callers other than ArttpbLoc get a fixed title chosen by M_LAN and no taskbar entry.
            if (!(loc is ArttpbLoc))
            {
                view.ShowInTaskbar = false;
                view.Title = M_LAN.Equals("V") ? "Phan bo so tien thanh toan cho cac hoa don" : "Allocation of payment for bills";
            }

            // Modal: control returns only after the view closes.
            view.ShowDialog();
        }
    }
}

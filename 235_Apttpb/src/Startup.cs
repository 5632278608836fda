/*
 * Starts the module: the static constructor connects the remote system object and loads number
 * formats, and Run calls Show with the menu id. Show loads the command row, splits its procedure
 * list, builds titles and shows the ApttpbLoc filter. On acceptance, Pb_tt calls the first
 * procedure with the filter values and shows ApttpbView over the first two result tables. Static
 * fields such as Ma_nt, Stt_rec, Procedure and CmdQuery carry state between these steps.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using LorlaNor;
using SysLib;

namespace Apttpb
{
    public class StartUp : StartupBase
    {
        public static SqlCommand CmdQuery = null;

        private DataRow drCommandInfo;
        public static string M_Ma_nt0 = "VND";
        private ApttpbView view;

        #region Property

        public static string M_PB_DVCS_CK;

        /// <summary>
        /// Loaded from option M_PB_DVCS_CK on first read and cached after that; a null field means
        /// it is not yet loaded.
        /// </summary>
        public static string Pb_dvcs_ck
        {
            get
            {
                if (M_PB_DVCS_CK != null) return M_PB_DVCS_CK;
                M_PB_DVCS_CK = StartupBase.SysObj.GetOption("M_PB_DVCS_CK").ToString();
                return M_PB_DVCS_CK;
            }
        }

        #endregion

        public static string[] Procedure;
        public static string Title = "", M_IP_TIEN_NT = "#,0.00", M_IP_TIEN = "#,0", M_IP_TY_GIA = "#,0";
        public static string Ma_nt= "",Stt_rec="";
        public override void Run()
        {
            Namespace = "Apttpb";
            Show(Menu_Id);
        }


        /// <summary>
        /// If any step throws, the exception is swallowed, and fields not yet assigned keep their
        /// initial values, such as "#,0" and "VND".
        /// </summary>
        static StartUp()
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref SysObj);
                M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
                M_IP_TY_GIA = StartupBase.SysObj.GetOption("M_IP_TY_GIA").ToString() ?? "";
                M_Ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                Ma_nt = "";
            }
            catch (Exception error)
            {
            }

        }
        private void Show(string id)
        {

            this.drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            M_Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            // Without command info, the application shuts down, except when it runs inside a
            // process named ZalnoVel.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }
                return;
            }

            // Pb_tt uses only Procedure[0]; for example, "a;b" yields two names.
            Procedure = drCommandInfo["store_proc"].ToString().Split(';');
            Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());

            view = new ApttpbView();
            ApttpbLoc loc = new ApttpbLoc();
            loc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            // A null dialog result counts as acceptance; false skips the query.
            if (loc.ShowDialog() ?? true)
            {
                Ma_nt = loc.txtMa_nt.Text;
                Pb_tt("", loc);
            }
        }

		#region CheckPhanbo
		public static bool IsPhanboCheckChon = false;
		#endregion
		/// <summary>
		/// An empty stt_rec means filter mode, which reads the tk_tt box and so requires loc to be
		/// an ApttpbLoc. A non-empty key sends an empty tk_tt and takes Ma_nt from the first
		/// returned row.
		/// </summary>
		public void Pb_tt(string stt_rec, IPhanbo loc)
        {
            string tk_ = "";
            if (stt_rec == "")
            {
                tk_ = ((ApttpbLoc)loc).p_txtTk_tt.Text.Trim();
            }
            CmdQuery = new SqlCommand(Procedure[0])
            {
                CommandType = CommandType.StoredProcedure
            };
            // Dates go to the procedure as eight-digit yyyyMMdd text rather than as date
            // parameters.
            CmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = ((DateTime)loc.M_NGAY_CT1).ToString("yyyyMMdd");
            CmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = ((DateTime)loc.M_NGAY_CT2).ToString("yyyyMMdd");
            CmdQuery.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = loc.Ma_kh.Trim() + "%";
            CmdQuery.Parameters.Add("@Tk", SqlDbType.VarChar).Value = loc.M_TK.ToString().Trim() + "%";
            CmdQuery.Parameters.Add("@Tk_tt", SqlDbType.VarChar).Value = tk_;
            CmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.Ma_Dvcs.Trim() + "%";
            CmdQuery.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            CmdQuery.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = Ma_nt;
            DataSet result = Sql.ExcuteReader(CmdQuery);
            // Fewer than two tables ends the call silently, before Stt_rec or the view change.
            if (result == null || result.Tables.Count < 2) return;
            Stt_rec = stt_rec;
            if (stt_rec != "" && result.Tables[0].Rows.Count > 0)
                Ma_nt = result.Tables[0].Rows[0]["ma_nt"].ToString().Trim();
            if (view==null) view = new ApttpbView();
            view.Title = loc.TitleView;
            view.SetSource(result.Tables[0], result.Tables[1]);
            // Callers that pass another IPhanbo get a fixed, language-dependent title and no
            // taskbar button.
            if (!(loc is ApttpbLoc))
            {
                view.ShowInTaskbar = false;
                view.Title = M_LAN.Equals("V") ? "Phan bo so tien thanh toan cho cac hoa don" : "Allocation of payment for bills";
            }
			#region Checkphanbo
			// SysFunc.Ma_ct_pn is replaced only while the modal view is open and is restored after
			// ShowDialog returns.
			string[] Ma_ct_pn_old = SysFunc.Ma_ct_pn;
			SysFunc.Ma_ct_pn = new string[] { "PNA", "PNB", "PNC", "PNG", "PN1", "PK1", "PN3" };
			view.ShowDialog();
			SysFunc.Ma_ct_pn = Ma_ct_pn_old;
			#endregion
		}


    }
}

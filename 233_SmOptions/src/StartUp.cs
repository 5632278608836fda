using System;
using System.Collections.Generic;
using System.Data;
using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace SmOptions
{
    /// <summary>
    /// Entry of the options module: shows the options of every subsystem (FrmOptions), where a
    /// value is edited or put back to its default through OptionManager.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static DataRow CommandInfo;

        /// <summary>
        /// The scale options whose change OptionManager.UpdateRound carries to the Sysvar rounding
        /// digit (RoundName) and to the options display format (IpName) the modules read.
        /// The M_SCALE_* names are assumed: no other code names them, and OptionManager.UpdateRound
        /// (658) only requires the M_SCALE prefix; the M_IP_* and M_ROUND* names are the ones the
        /// modules read (and UpdateRound names M_ROUND_GIA_NT).
        /// </summary>
        public static List<RoundItem> DicRound = new List<RoundItem>
        {
            new RoundItem("M_SCALE_TIEN", "M_IP_TIEN", "M_ROUND"),
            new RoundItem("M_SCALE_TIEN_NT", "M_IP_TIEN_NT", "M_ROUND_NT"),
            new RoundItem("M_SCALE_GIA", "M_IP_GIA", "M_ROUND_GIA"),
            new RoundItem("M_SCALE_GIA_NT", "M_IP_GIA_NT", "M_ROUND_GIA_NT"),
            new RoundItem("M_SCALE_SL", "M_IP_SL", "M_ROUND_SL"),
            new RoundItem("M_SCALE_TY_GIA", "M_IP_TY_GIA", "M_ROUND_TY_GIA")
        };

        public override void Run()
        {
            Namespace = "SmOptions";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                FrmOptions frm = new FrmOptions();
                if (CommandInfo != null)
                    frm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                SysFunc.LoadIcon(frm);
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}

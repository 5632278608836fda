/*
 * Fills static report settings from the current user row and from system options. Call Reset
 * before reading these properties, because they are empty until then.
 */
using DalnoLio;

namespace SysReport
{
    internal class Res
    {
        internal static string M_PAGE_F_REP { get; set; }
        internal static string NGUOI_LAP_BIEU { get; set; }
        internal static string M_RSFONT { get; set; }
        internal static string M_RTFONT { get; set; }

        internal static void Reset()
        {
            // If UserInfo has no rows, NGUOI_LAP_BIEU keeps its previous value.
            if (StartupBase.SysObj.UserInfo.Rows.Count > 0)
                NGUOI_LAP_BIEU = StartupBase.SysObj.UserInfo.Rows[0]["comment"].ToString().Trim();
            // A non-empty M_PAGE_F_REP_INFO variable takes precedence over the M_PAGE_F_REP
            // option.
            if ((Sys.Var["M_PAGE_F_REP_INFO"]).ToString() == "")
                M_PAGE_F_REP = (Sys.Option["M_PAGE_F_REP"]).ToString();
            else M_PAGE_F_REP = (Sys.Var["M_PAGE_F_REP_INFO"]).ToString();
            M_RSFONT = (Sys.Option["M_RSFONT"]).ToString();
            M_RTFONT = (Sys.Option["M_RTFONT"]).ToString();          
        }
    }
}

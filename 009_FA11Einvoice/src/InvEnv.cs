/*
 * Lazily reads the SOBKSDHD_MA_CTS system variable and caches it as a string.
 */
using JalroTra;

namespace FA11Einvoice
{
    public class InvEnv
    {
        public static string DS_MA_CT_SDHD
        {
            get
            {
                // An empty value is not cached, so it is fetched again on the next read.
                if (_ds_ma_ct_sdhd == "")
                {
                    _ds_ma_ct_sdhd = (StartupBase.SysObj.GetSysVar("SOBKSDHD_MA_CTS")).ToString();
                }
                return _ds_ma_ct_sdhd;
            }
        }

        private static string _ds_ma_ct_sdhd = "";
    }
}

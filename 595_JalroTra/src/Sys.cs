/*
 * Holds process-wide state for the client: the logged-in user's row, sysvar and option values read
 * through StartupBase.SysObj, a per-connection settings file in the temp folder, WPF application
 * properties, and helpers for conversion, hashing, SQL literals and small cached lookups. Most
 * values are fetched lazily on first read and kept in static or singleton fields, each guarded by
 * a marker value meaning "not yet loaded". Sys.Reset puts those markers back, so values loaded
 * before SysObj changes stay in force until Reset is called. Account and menu lookups go to SQL
 * through the Sql helper and are remembered in static dictionaries, while Env.Culture and the
 * Dmprocess list are not cleared by Sys.Reset.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Linq;
using System.Windows;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Reflection;
using JalroTra.ControlLib;
using SysLib;

namespace JalroTra
{
    /// <summary>
    /// Global system class
    /// </summary>
    public sealed partial class Sys
    {
        /// <summary>
        /// Single instance reached through Sys.User; Sys.Reset clears its cached fields instead of
        /// replacing the object, so references held elsewhere stay valid.
        /// </summary>
        private static UserInfo _userinfo = new UserInfo();
        /// <summary>
        /// Current user information
        /// </summary>
        public static UserInfo User
        {
            get { return _userinfo;  }
        }
        private static Sysvar _sysvar = new Sysvar();
        /// <summary>
        /// User options
        /// </summary>
        public static Sysvar Var
        {
            get { return _sysvar; }
        }        
        private static UserOption _option = new UserOption();
        /// <summary>
        /// User options
        /// </summary>
        public static UserOption Option
        {
            get { return _option; }
        }        
        /// <summary>
        /// Built without a file name, so the settings file name is derived later from the
        /// connection string in SettingFileName.
        /// </summary>
        private static LocalSetting setting = new LocalSetting();
        /// <summary>
        /// User options (saved in RAM or local disk)
        /// </summary>
        public static LocalSetting Setting
        {
            get { return Sys.setting; }
        }
        /// <summary>
        /// Reset all values
        /// </summary>
        public static void Reset()
        {
            // Clears the caches in order: user, sysvar, options, local settings, account cache,
            // then passes StartupBase.M_LAN to SqlErrMsg.SetLan. An exception at any step is
            // swallowed, and the steps after it are skipped.
            try
            {
                User.Reset();
                Var.Reset();
                Option.Reset();
                Setting.Reset();
                Data.Dmtk.Reset();
                SqlErrMsg.SetLan(StartupBase.M_LAN);
            }
            catch (Exception ex) { }
        }        

        /// <summary>
        /// Current user information
        /// </summary>
        public class UserInfo
        {            
            /// <summary>
            /// null means not read yet; the other UserInfo caches use null, "#NONAME" or "#UNSET"
            /// in the same way.
            /// </summary>
            private int? _is_admin = null;

            internal UserInfo()
            {
            }

            /// <summary>
            /// Puts each cached field back to its not-loaded marker, so the next read goes to the
            /// first row of StartupBase.SysObj.UserInfo again.
            /// </summary>
            internal void Reset()
            {
                _user_id = null;
                _user_name = "#NONAME";
                _is_admin = null;
                _user_dvcs = "#UNSET";
            }

            /// <summary>
            /// Is administrator (0: no, -1: yes)
            /// </summary>
            public int Is_admin
            {
                get
                {
                    // Cached after the first read. A null or DBNull column gives 1. Otherwise the
                    // text is parsed, and because int.TryParse writes 0 to c when it fails,
                    // unparseable text gives 0 rather than 1.
                    if (_is_admin.HasValue) return _is_admin.Value;
                    // Every UserInfo getter reads row 0 of SysObj.UserInfo, so that table needs at
                    // least one row before any of them is used.
                    object value = StartupBase.SysObj.UserInfo.Rows[0]["is_admin"];
                    if (value == null || value == DBNull.Value) _is_admin = 1;
                    else
                    {
                        int c = 1;
                        int.TryParse(value.ToString(),out c);
                        _is_admin = c;
                    }
                    return _is_admin.Value;
                }
            }

            private int? _user_id = null;
            /// <summary>
            /// User Id
            /// </summary>
            public int M_User_Id
            {
                get
                {
                    if (_user_id.HasValue) return _user_id.Value;
                    // Convert.ToInt16 needs whole-number text within the Int16 range; otherwise it
                    // throws and nothing is cached.
                    _user_id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    return _user_id.Value;
                }                
            }
            private string _user_name = "#NONAME";
            /// <summary>
            /// User name
            /// </summary>
            public string M_User_Name
            {
                get
                {                    
                    // A stored name that equals the marker "#NONAME" cannot be told apart from it
                    // and is read again on every call.
                    if (_user_name!="#NONAME") return _user_name;
                    _user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    return _user_name;
                }
            }
            private string _user_dvcs = "#UNSET";
            /// <summary>
            /// Current system date
            /// </summary>
            public DateTime Date
            {
                // Uses the local machine clock with the time of day dropped.
                get { return DateTime.Now.Date; }
            }
            /// <summary>
            /// Current system time (hh:mm:ss)
            /// </summary>
            public string Time
            {
                // 24-hour format, e.g. a quarter past two in the afternoon gives "14:15:00".
                get { return DateTime.Now.ToString("HH:mm:ss"); }
            }            
            /// <summary>
            /// Current branch identification
            /// </summary>
            public string Ma_dvcs
            {
                get
                {
                    // The branch code is trimmed before it is cached.
                    if (_user_dvcs != "#UNSET") return _user_dvcs;
                    _user_dvcs = StartupBase.SysObj.UserInfo.Rows[0]["ma_dvcs"].ToString().Trim();
                    return _user_dvcs;
                }
            }
            /// <summary>
            /// Whether the user signs vouchers as their preparer (user column la_nguoi_lap_phieu = 1;
            /// false where the column is absent or empty).
            /// </summary>
            public bool La_nguoi_lap_phieu
            {
                get
                {
                    // Read fresh on every call. A missing column, null, DBNull, or any text that
                    // does not parse to exactly 1 gives false.
                    if (!StartupBase.SysObj.UserInfo.Columns.Contains("la_nguoi_lap_phieu")) return false;
                    object value = StartupBase.SysObj.UserInfo.Rows[0]["la_nguoi_lap_phieu"];
                    if (value == null || value == DBNull.Value) return false;
                    int flag = 0;
                    int.TryParse(value.ToString(), out flag);
                    return flag == 1;
                }
            }
            /// <summary>
            /// The user's comment (user column comment), the name printed as the preparer.
            /// </summary>
            public string Comment
            {
                // Not cached, so changes to the UserInfo row show up at once; the text is trimmed.
                get { return StartupBase.SysObj.UserInfo.Rows[0]["comment"].ToString().Trim(); }
            }
        }

        /// <summary>
        /// Global system variables (sysvar)
        /// </summary>
        public partial class Sysvar
        {
            internal Sysvar()
            {
            }

            /// <summary>
            /// -1 means not loaded; any value of zero or more is kept.
            /// </summary>
            private int _sqlcmd_timeout = -1;
            /// <summary>
            /// Get or set SQL timeout value (indicated in M_SQL_CMD_TIMEOUT of table sysvar)
            /// </summary>
            internal int M_SQL_CMD_TIMEOUT
            {
                get
                {
                    if (_sqlcmd_timeout >= 0) return _sqlcmd_timeout;
                    // Without SysObj the field stays -1 and -1 is returned. Otherwise TryToInt
                    // turns empty or non-numeric text into 0, and that 0 is cached.
                    if (StartupBase.SysObj != null) _sqlcmd_timeout = Sys.Data.TryToInt(this["M_SQL_CMD_TIMEOUT"]);
                    return _sqlcmd_timeout;
                }
                set
                {
                    // Updates the cache and writes the value back through the indexer as text,
                    // e.g. 120 is stored as "120".
                    _sqlcmd_timeout = value;
                    this["M_SQL_CMD_TIMEOUT"] = _sqlcmd_timeout.ToString();
                }
            }
            /// <summary>
            /// "NONE" is the not-loaded marker for this and several other sysvar strings, so a
            /// stored value that is literally "NONE" is fetched on every read.
            /// </summary>
            private string _copy_num_type = "NONE";
            /// <summary>
            /// Copy to digit separator (indicated in M_COPY_NUM_TYPE of table sysvar)
            /// </summary>
            public string M_COPY_NUM_TYPE
            {
                get
                {
                    if (_copy_num_type != "NONE") return _copy_num_type;                    
                    // Empty text becomes "1" and is cached. Without SysObj the marker "NONE"
                    // itself is returned and nothing is cached.
                    if (StartupBase.SysObj != null) _copy_num_type = this["M_COPY_NUM_TYPE"].ToString();
                    if (_copy_num_type == "") _copy_num_type = "1";
                    return _copy_num_type;
                }
            }
            private string _search = "NONE";
            /// <summary>
            /// Converted character (indicated by field M_SEARCH of table sysvar)
            /// </summary>
            public string M_SEARCH
            {
                get
                {
                    if (_search != "NONE") return _search;
                    // Returns "" without caching while SysObj is missing, so a read after SysObj
                    // is set loads the real value.
                    if (StartupBase.SysObj == null) return "";
                    _search = this["M_SEARCH"].ToString();
                    return _search;
                }
            }
            private string _helproot = "NONE";
            /// <summary>
            /// Auxiliary file directory (indicated by field M_HELP_ROOT of table sysvar)
            /// </summary>
            public string HelpRoot
            {
                get
                {
                    if (_helproot != "NONE") return _helproot;
                    if (StartupBase.SysObj == null) return "";
                    // The help folder text is kept as stored, with no trimming.
                    _helproot = this["M_HELP_ROOT"].ToString();
                    return _helproot;
                }
            }
            private string _m_confirm_cancel = "NONE";
            /// <summary>
            /// Confirmation of voucher cancellation se039
            /// </summary>
            public string M_CONFIRM_CANCEL
            {
                get
                {
                    if (_m_confirm_cancel != "NONE") return _m_confirm_cancel;
                    // There is no SysObj check here. The indexer already returns "" when SysObj is
                    // null, and because "" differs from "NONE" that empty value is cached until
                    // Reset.
                    _m_confirm_cancel = this["M_CONFIRM_CANCEL"].ToString().Trim();
                    return _m_confirm_cancel;
                }
            }            
            private string _enable_userlog = "NONE";
            /// <summary>
            /// Save user log sy021
            /// </summary>
            public string M_ENABLE_USERLOG
            {
                get
                {
                    if (_enable_userlog != "NONE") return _enable_userlog;
                    _enable_userlog = this["M_ENABLE_USERLOG"].ToString().Trim();
                    return _enable_userlog;
                }
            }            
            /// <summary>
            /// These fields use "" as the marker, so an empty sysvar value is looked up again on
            /// every read.
            /// </summary>
            private string _m_fast_ver = "";
            /// <summary>
            /// Software version se039
            /// </summary>
            public string M_FAST_VER
            {
                get
                {
                    if (_m_fast_ver != "") return _m_fast_ver;
                    _m_fast_ver = this["M_FAST_VER"].ToString().Trim();
                    // An empty sysvar value is replaced by a fixed default name, which is then
                    // cached.
                    if (_m_fast_ver == "") _m_fast_ver = "Ledgerline 11";
                    return _m_fast_ver;
                }
            }            
            private string _format_stt_rec0 = "";
            /// <summary>
            /// Số chứng từ hạch toán se039
            /// </summary>
            public string M_FORMAT_STT_REC0
            {
                get
                {
                    if (_format_stt_rec0 != "") return _format_stt_rec0;
                    _format_stt_rec0 = this["M_FORMAT_STT_REC0"].ToString().Trim();
                    return _format_stt_rec0;
                }
            }            
            private string _check_voucher = "";
            /// <summary>
            /// Check voucher existance before save
            /// </summary>
            public string M_CHECK_VOUCHER
            {
                get
                {
                    if (_check_voucher != "") return _check_voucher;
                    _check_voucher = this["M_CHECK_VOUCHER"].ToString().Trim();
                    return _check_voucher;
                }
            }
            private string _ten_cty = "";
            /// <summary>
            /// Tên công ty
            /// </summary>
            public string M_TEN_CTY
            {
                get
                {
                    if (_ten_cty != "") return _ten_cty;
                    _ten_cty = this["M_TEN_CTY"].ToString().Trim();
                    return _ten_cty;
                }
            }                  
          
            private string _dia_chi = "";
            /// <summary>
            /// Địa chỉ
            /// </summary>
            public string M_DIA_CHI
            {
                get
                {
                    if (_dia_chi != "") return _dia_chi;
                    _dia_chi = this["M_DIA_CHI"].ToString().Trim();
                    return _dia_chi;
                }
            }  

            private DateTime? _ngay_ky1 = null;
            /// <summary>
            /// Ngày 1
            /// </summary>
            public DateTime M_NGAY_KY1
            {
                get
                {
                    if (_ngay_ky1.HasValue) return _ngay_ky1.Value;
                    // The stored value must already be a boxed DateTime. The cast throws for
                    // anything else, including the "" the indexer returns without SysObj.
                    _ngay_ky1 = (DateTime)this["M_NGAY_KY1"];
                    return _ngay_ky1.Value;
                }
            }   


            private int? _thang1 = null;
            /// <summary>
            /// Tháng ky1 lưu trong sysvar
            /// </summary>
            public int M_THANG1
            {
                get
                {
                    if (_thang1.HasValue) return _thang1.Value;
                    object scheck = this["M_THANG1"];
                    // Empty text falls back to the current month, which is then cached. Otherwise
                    // Convert.ToInt16 parses the value, e.g. "7" gives 7.
                    _thang1 = scheck.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(scheck);                    
                    return _thang1.Value;
                }
                set
                {
                    // Caches the value and writes it through the indexer in one step; the indexer
                    // receives the boxed int.
                    this["M_THANG1"] = (_thang1=value);
                }
            }  
            private int? _thang2 = null;
            /// <summary>
            /// Tháng ky2 lưu trong sysvar
            /// </summary>
            public int M_THANG2
            {
                get
                {
                    if (_thang2.HasValue) return _thang2.Value;
                    object scheck = this["M_THANG2"];
                    _thang2 = scheck.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(scheck);
                    return _thang2.Value;
                }
                set
                {
                    this["M_THANG2"] = (_thang2 = value);
                }
            }  

            private string _custommsgbox = "NONE";
            /// <summary>
            /// Display message box in original Visual style, indicated by field M_CUSTOM_MSG_BOX (Y/N) of table sysvar
            /// </summary>
            public string CustomMsgBox
            {
                get
                {
                    if (_custommsgbox != "NONE") return _custommsgbox;
                    if (StartupBase.SysObj == null) return "";
                    // The key read here is M_CUSTOM_MSGBOX, and the text is not trimmed.
                    _custommsgbox = this["M_CUSTOM_MSGBOX"].ToString();
                    return _custommsgbox;
                }
            }
            private int? _round_ty_gia = null;
            /// <summary>
            /// Exchange rate input
            /// </summary>
            public int M_ROUND_TY_GIA
            {
                get
                {
                    if (_round_ty_gia.HasValue) return _round_ty_gia.Value;
                    // Goes through the shared Sys.Var indexer. Convert.ToInt32 throws for text
                    // that is not a whole number, including "", so a missing value raises an
                    // exception instead of defaulting.
                    _round_ty_gia = Convert.ToInt32(Sys.Var["M_ROUND_TY_GIA"]);
                    return _round_ty_gia.Value;
                }
                set
                {
                    this["M_ROUND_TY_GIA"] = (_round_ty_gia=value);
                }
            }

            private int? _round_ty_giaf = null;
            /// <summary>
            /// Exchange rate of foreign voucher
            /// </summary>
            public int M_ROUND_TY_GIAF
            {
                get
                {
                    if (_round_ty_giaf.HasValue) return _round_ty_giaf.Value;
                    _round_ty_giaf = Convert.ToInt32(Sys.Var["M_ROUND_TY_GIAF"]);
                    return _round_ty_giaf.Value;
                }
                set
                {
                    this["M_ROUND_TY_GIAF"] = (_round_ty_giaf=value);
                }
            }
            private int? _round_sl = null;
            /// <summary>
            /// Quantity input
            /// </summary>
            public int M_ROUND_SL
            {
                get
                {
                    if (_round_sl.HasValue) return _round_sl.Value;
                    // Same pattern as the other rounding settings: cached after the first
                    // successful conversion, and the setter both caches and writes back.
                    _round_sl = Convert.ToInt32(Sys.Var["M_ROUND_SL"]);
                    return _round_sl.Value;
                }
                set
                {
                    this["M_ROUND_SL"] = (_round_sl=value);
                }
            }
            private int? _round_nt = null;
            /// <summary>
            /// Money foreign voucher
            /// </summary>
            public int M_ROUND_NT
            {
                get
                {
                    if (_round_nt.HasValue) return _round_nt.Value;
                    _round_nt = Convert.ToInt32(Sys.Var["M_ROUND_NT"]);
                    return _round_nt.Value;
                }
                set
                {
                    this["M_ROUND_NT"] = (_round_nt=value);
                }
            }
            private int? _round = null;
            /// <summary>
            /// Money foreign voucher
            /// </summary>
            public int M_ROUND
            {
                get
                {
                    if (_round.HasValue) return _round.Value;
                    // The number of decimal places, read once and kept until Reset or the setter
                    // changes it.
                    _round = Convert.ToInt32(Sys.Var["M_ROUND"]);
                    return _round.Value;
                }
                set
                {
                    this["M_ROUND"] = (_round=value);
                }
            }

            private int? _round_gia = null;
            /// <summary>
            /// Round amount input
            /// </summary>
            public int M_ROUND_GIA
            {
                get
                {
                    if (_round_gia.HasValue) return _round_gia.Value;
                    _round_gia = Convert.ToInt32(Sys.Var["M_ROUND_GIA"]);
                    return _round_gia.Value;
                }
                set
                {
                    this["M_ROUND_GIA"] = (_round_gia=value);
                }
            }
            private int? _round_gia_nt = null;
            /// <summary>
            /// Round foregin currency amount
            /// </summary>
            public int M_ROUND_GIA_NT
            {
                get
                {
                    if (_round_gia_nt.HasValue) return _round_gia_nt.Value;
                    _round_gia_nt = Convert.ToInt32(Sys.Var["M_ROUND_GIA_NT"]);
                    return _round_gia_nt.Value;
                }
                set
                {
                    this["M_ROUND_GIA_NT"] = (_round_gia_nt=value);
                }
            }
            /// <summary>
            /// Get value from sysvar2 table
            /// </summary>
            /// <param name="name">name</param>
            /// <returns>value</returns>
            public object GetSysVar2(string name)
            {
                // Calls SysObj directly with no null check, unlike the indexer below, so SysObj
                // must already be set.
                return StartupBase.SysObj.GetSysVar2(name);
            }
            /// <summary>
            /// Set value to sysvar2 table
            /// </summary>
            /// <param name="name">name</param>
            /// <param name="value">value</param>
            public void SetSysVar2(string name, object value)
            {
                StartupBase.SysObj.SetSysvar2(name, value);
            }

            /// <summary>
            /// Get or set values from sysvar using name as key
            /// </summary>
            /// <param name="name">name as key</param>
            /// <returns>Value of name</returns>
            public object this[string name]
            {
                get
                {
                    // Every sysvar property ends here. Without SysObj, reads give "" and writes
                    // are dropped silently.
                    if (StartupBase.SysObj == null) return "";
                    return StartupBase.SysObj.GetSysVar(name);
                }
                set
                {
                    if (StartupBase.SysObj == null) return;
                    StartupBase.SysObj.SetSysvar(name, value);
                }
            }
            /// <summary>
            /// Returns each cached sysvar field to its own marker (null, -1, "NONE" or ""), so each
            /// getter reloads on its next read.
            /// </summary>
            internal void Reset()
            {
                _ngay_ky1 = null;
                _thang1 = null;
                _thang2 = null;
                _custommsgbox = "NONE";
                _copy_num_type = "NONE";
                _round_ty_gia = null;
                _round_ty_giaf = null;
                _round_gia = null;
                _round_gia_nt = null;
                _round = null;
                _round_nt = null;
                _round_sl = null;
                _sqlcmd_timeout = -1;
                _ten_cty = "";
                _dia_chi = "";
                _search = "NONE";
                _helproot = "NONE";
                _m_confirm_cancel = "NONE";
                _m_fast_ver = "";
                _format_stt_rec0 = "";
                _check_voucher = "";
                _enable_userlog = "NONE";
            }
            
        }

        /// <summary>
        /// User options
        /// </summary>
        public class UserOption
        {
            internal UserOption()
            {
            }

            /// <summary>
            /// Get or set values from sysvar using name as key
            /// </summary>
            /// <param name="name">name as key</param>
            /// <returns>Value of name</returns>
            public object this[string name]
            {
                get
                {
                    // Option reads give "" and writes are ignored while SysObj is null.
                    if (StartupBase.SysObj == null) return "";
                    return StartupBase.SysObj.GetOption(name);
                }
                set
                {
                    if (StartupBase.SysObj == null) return;
                    StartupBase.SysObj.SetOption(name, value);
                }
            }

            /// <summary>
            /// String options go back to "", M_CUC_THUE and M_NGAY_GIA_PX go back to null, and the
            /// three integer options go back to -1.
            /// </summary>
            internal void Reset()
            {
                _ql_theo_lo = "";
                _lookup_type = "";
                _ma_nt0 = "";
                _2dvt_ck = "";
                _mst_check = "";
                _ton_kho13_2dvt = "";
                _ton_kho13 = "";
                _muti_tax_hddt = "";
                _talbemex_cl_ck = "";
                _ap_px = "";
                _ap_px_ct = "";
                _sd_token = "";
                _sd_hddt = "";
                _gia_tb_nt = "";
                _ma_thue = "";
                _chk_ton_vt = "";
                _tt_ad_hddt = "";
                _mau_tt_qd = "";
                _kieu_so_am = "";
                _auto_list_num = "";
                _in_hoi_ck = "";
                _ws_id = "";
                _chk_dau_phay = "";
                _read_num_4 = "";
                _ip_ty_gia = "";
                _ip_gia = "";
                _ip_gia_nt = "";
                _ip_tien = "";
                _ip_sl = "";
                _tk_tk_vt = "";
                _ngay_gia_px = null;
                _m_form_bg = -1;
                _m_op_da_form = -1;
                _mytheme = -1;
                _cuc_thue = null;
                _cdkh13 = "";
                _ip_tien_nt = "";
                _dd_link_ck = "";
                _brw_maximize = "";
                _chk_date_yn = "";
                _read_num = "";
                _visible_group = "";
                _chk_ton_min = "";
                _phone = "";
                _tk_nh = "";
            }

            /// <summary>
            /// gfop50   se039
            /// </summary>
            private int _m_form_bg = -1;
            /// <summary>
            /// Color schemes
            /// </summary>
            public int M_FORM_BG
            {
                get
                {
                    // Without SysObj, 0 is returned and not cached. With SysObj, text that does
                    // not parse gives 0, and that 0 is cached.
                    if (_m_form_bg != -1) return _m_form_bg;
                    if (StartupBase.SysObj == null) return 0;
                    int value = 0;
                    int.TryParse(this["M_FORM_BG"].ToString(), out value);
                    _m_form_bg = value;
                    return _m_form_bg;
                }
            }

            /// <summary>
            /// giop50   se039
            /// </summary>
            private string _ql_theo_lo="";
            /// <summary>
            /// Quản lý theo lô GDHS
            /// </summary>
            public string M_QL_LOT_CK
            {
                get
                {
                    if (_ql_theo_lo != "") return _ql_theo_lo;
                    // Trimmed; an empty result is not cached and is fetched again next time.
                    _ql_theo_lo = this["M_QL_LOT_CK"].ToString().Trim();
                    return _ql_theo_lo;
                }
            }

            /// <summary>
            /// gfop50   se039
            /// </summary>
            private int _m_op_da_form = -1;
            /// <summary>
            /// Open last form
            /// </summary>
            public int M_OP_DA_FORM
            {
                get
                {
                    if (_m_op_da_form != -1) return _m_op_da_form;
                    if (StartupBase.SysObj == null) return 0;
                    int value = 0;
                    // Same rules as M_FORM_BG: unparseable text becomes a cached 0.
                    int.TryParse(this["M_OP_DA_FORM"].ToString(), out value);
                    _m_op_da_form = value;
                    return _m_op_da_form;
                }
            }

            private int _mytheme = -1;
            /// <summary>
            /// Color schemes se039
            /// </summary>
            public int M_STYLE
            {
                get
                {
                    if (_mytheme != -1) return _mytheme;
                    if (StartupBase.SysObj == null) return 0;
                    int value = 0;
                    int.TryParse(this["M_STYLE"].ToString(), out value);
                    _mytheme = value;
                    return _mytheme;
                }
            }
            private string _lookup_type = "";
            /// <summary>
            /// Define search method o036
            /// </summary>
            public string M_LOOKUP_TYPE
            {
                get
                {
                    if (_lookup_type != "") return _lookup_type;
                    // "2" here makes GetLookupFilter pass the search key through
                    // ControlFunction.Cat_Dau first.
                    _lookup_type = Sys.Option["M_LOOKUP_TYPE"].ToString();
                    return _lookup_type;
                }
            }
            private string _ma_nt0 = "";
            private string _cuc_thue = null;
            /// <summary>
            /// Cục thuế
            /// </summary>
            public string M_CUC_THUE
            {
                get
                {
                    // null is the marker, so even an empty value is cached. The result is trimmed
                    // and upper-cased, e.g. " abc " becomes "ABC".
                    if (_cuc_thue != null) return _cuc_thue;
                    _cuc_thue = Sys.Option["M_CUC_THUE"].ToString().Trim().ToUpper();
                    return _cuc_thue;
                }
            }
            /// <summary>
            /// Main currency use se039
            /// </summary>
            public string M_MA_NT0
            {
                get
                {
                    if (_ma_nt0 != "") return _ma_nt0;
                    // Trimmed and upper-cased before caching, so comparisons with currency codes
                    // see the upper-case form.
                    _ma_nt0 = Sys.Option["M_MA_NT0"].ToString().Trim().ToUpper();
                    return _ma_nt0;
                }
            }
            private string _tk_nh = "";
            /// <summary>
            /// Ngầm định TK NH có mặc định
            /// </summary>
            public string M_TK_NH
            {
                get
                {
                    if (_tk_nh != "") return _tk_nh;
                    // Trimmed; unlike the currency code, the case is kept.
                    _tk_nh = Sys.Option["M_TK_NH"].ToString().Trim();
                    return _tk_nh;
                }
            }
            private string _2dvt_ck = "";
            /// <summary>
            /// 2DVT_CK
            /// </summary>
            public string M_2DVT_CK
            {
                get
                {
                    if (_2dvt_ck != "") return _2dvt_ck;
                    _2dvt_ck = Sys.Option["M_2DVT_CK"].ToString();
                    return _2dvt_ck;
                }
            }            
            private string _cdkh13 = "";
            /// <summary>
            /// Ngầm định TK kho có số dư
            /// </summary>
            public string M_CDKH13
            {
                get
                {
                    if (_cdkh13 != "") return _cdkh13;
                    _cdkh13 = Sys.Option["M_CDKH13"].ToString();
                    return _cdkh13;
                }
            }         
            private string _ip_sl = "";
            /// <summary>
            /// Quantity can be change
            /// </summary>
            public string M_IP_SL
            {
                get
                {
                    if (_ip_sl != "") return _ip_sl;
                    // The input-permission options below keep the raw option text without
                    // trimming, and an empty value is fetched again on each read.
                    _ip_sl = Sys.Option["M_IP_SL"].ToString();
                    return _ip_sl;
                }
            }
            private string _ip_tien_nt = "";
            /// <summary>
            /// Exchange rate can be changed
            /// </summary>
            public string M_IP_TIEN_NT
            {
                get
                {
                    if (_ip_tien_nt != "") return _ip_tien_nt;
                    _ip_tien_nt = Sys.Option["M_IP_TIEN_NT"].ToString();
                    return _ip_tien_nt;
                }
            }
            private string _ip_tien = "";
            /// <summary>
            /// Money can be changed
            /// </summary>
            public string M_IP_TIEN
            {
                get
                {
                    if (_ip_tien != "") return _ip_tien;
                    _ip_tien = Sys.Option["M_IP_TIEN"].ToString();
                    return _ip_tien;
                }
            }
            private string _ip_gia_nt = "";
            /// <summary>
            /// Exchange rate can be changed
            /// </summary>
            public string M_IP_GIA_NT
            {
                get
                {
                    if (_ip_gia_nt != "") return _ip_gia_nt;
                    _ip_gia_nt = Sys.Option["M_IP_GIA_NT"].ToString();
                    return _ip_gia_nt;
                }
            }
            private string _ip_gia = "";
            /// <summary>
            /// unit price can be changed
            /// </summary>
            public string M_IP_GIA
            {
                get
                {
                    if (_ip_gia != "") return _ip_gia;
                    _ip_gia = Sys.Option["M_IP_GIA"].ToString();
                    return _ip_gia;
                }
            }
            private string _ip_ty_gia = "";
            /// <summary>
            /// Exchange rate can be changed
            /// </summary>
            public string M_IP_TY_GIA
            {
                get
                {
                    if (_ip_ty_gia != "") return _ip_ty_gia;
                    _ip_ty_gia = Sys.Option["M_IP_TY_GIA"].ToString();
                    return _ip_ty_gia;
                }
            }
            private string _read_num_4 = "";
            /// <summary>
            /// Read number in Foregin currency sy023
            /// </summary>
            public string M_READ_NUM_4
            {
                get
                {
                    if (_read_num_4 != "") return _read_num_4;
                    _read_num_4 = Sys.Option["M_READ_NUM_4"].ToString();
                    return _read_num_4;
                }
            }
            private string _chk_dau_phay = "";
            /// <summary>
            /// Check comma when save se023
            /// </summary>
            public string M_CHK_DAU_PHAY
            {
                get
                {
                    if (_chk_dau_phay != "") return _chk_dau_phay;
                    _chk_dau_phay = Sys.Option["M_CHK_DAU_PHAY"].ToString();
                    return _chk_dau_phay;
                }
            }
            private string _dd_link_ck = "";
            /// <summary>
            /// Default link discount sy023
            /// </summary>
            public string M_DD_LINK_CK
            {
                get
                {
                    if (_dd_link_ck != "") return _dd_link_ck;
                    _dd_link_ck = Sys.Option["M_DD_LINK_CK"].ToString();
                    return _dd_link_ck;
                }
            }
            private string _brw_maximize = "";
            /// <summary>
            /// Default maximum Brower sy023
            /// </summary>
            public string M_BRW_MAXIMIZE
            {
                get
                {
                    if (_brw_maximize != "") return _brw_maximize;
                    _brw_maximize = Sys.Option["M_BRW_MAXIMIZE"].ToString();
                    return _brw_maximize;
                }
            }
            private string _chk_date_yn = "";
            /// <summary>
            /// Check date when save sy023
            /// </summary>
            public string M_CHK_DATE_YN
            {
                get
                {
                    if (_chk_date_yn != "") return _chk_date_yn;
                    _chk_date_yn = Sys.Option["M_CHK_DATE_YN"].ToString();
                    return _chk_date_yn;
                }
            }
            private string _read_num = "";
            /// <summary>
            /// Convert to digit sy023
            /// </summary>
            public string M_READ_NUM
            {
                get
                {
                    if (_read_num != "") return _read_num;
                    _read_num = Sys.Option["M_READ_NUM"].ToString();
                    return _read_num;
                }
            }
            private string _ws_id = "";
            /// <summary>
            /// Microsoft windows Id sy023
            /// </summary>
            public string M_WS_ID
            {
                get
                {
                    if (_ws_id != "") return _ws_id;
                    _ws_id = Sys.Option["M_WS_ID"].ToString();
                    return _ws_id;
                }
            }
            private string _in_hoi_ck = "";
            /// <summary>
            /// Print after output sy023
            /// </summary>
            public string M_IN_HOI_CK
            {
                get
                {
                    if (_in_hoi_ck != "") return _in_hoi_ck;
                    _in_hoi_ck = Sys.Option["M_IN_HOI_CK"].ToString();
                    return _in_hoi_ck;
                }
            }
            private string _auto_list_num = "";
            /// <summary>
            /// Automatic list sy023
            /// </summary>
            public string M_AUTO_LIST_NUM
            {
                get
                {
                    if (_auto_list_num != "") return _auto_list_num;
                    _auto_list_num = Sys.Option["M_AUTO_LIST_NUM"].ToString();
                    return _auto_list_num;
                }
            }
            private string _kieu_so_am = "";
            /// <summary>
            /// sy023  1:cap binh den 2: om trong ngoac
            /// </summary>
            public string M_KIEU_SO_AM
            {
                get
                {
                    if (_kieu_so_am != "") return _kieu_so_am;
                    _kieu_so_am = Sys.Option["M_KIEU_SO_AM"].ToString();
                    return _kieu_so_am;
                }
            }
            private string _visible_group = "";
            /// <summary>
            /// Show QLNB sy023
            /// </summary>
            public string M_VISIBLE_GROUP
            {
                get
                {
                    if (_visible_group != "") return _visible_group;
                    _visible_group = Sys.Option["M_VISIBLE_GROUP"].ToString();
                    return _visible_group;
                }
            }
            private string _mau_tt_qd = "";
            /// <summary>
            /// Show QLNB sy023
            /// </summary>
            public string M_MAU_TT_QD
            {
                get
                {
                    if (_mau_tt_qd != "") return _mau_tt_qd;
                    _mau_tt_qd = Sys.Option["M_MAU_TT_QD"].ToString();
                    return _mau_tt_qd;
                }
            }
            private string _tt_ad_hddt = "";
            /// <summary>
            /// Show QLNB sy023
            /// </summary>
            public string M_TT_AD_HDDT
            {
                get
                {
                    if (_tt_ad_hddt != "") return _tt_ad_hddt;
                    _tt_ad_hddt = Sys.Option["M_TT_AD_HDDT"].ToString();
                    return _tt_ad_hddt;
                }
            }
            private string _chk_ton_vt = "";
            /// <summary>
            /// Ngầm định TK kho có số dư
            /// </summary>
            public string M_CHK_TON_VT
            {
                get
                {
                    if (_chk_ton_vt != "") return _chk_ton_vt;
                    _chk_ton_vt = Sys.Option["M_CHK_TON_VT"].ToString();
                    return _chk_ton_vt;
                }
            }            
            private string _chk_ton_min = "";
            public string M_CHK_TON_MIN
            {
                get
                {
                    if (_chk_ton_min != "") return _chk_ton_min;
                    _chk_ton_min = Sys.Option["M_CHK_TON_MIN"].ToString();
                    return _chk_ton_min;
                }
            }
            private string _ma_thue = "";
            public string M_MA_THUE
            {
                get
                {
                    if (_ma_thue != "") return _ma_thue;
                    _ma_thue = Sys.Option["M_MA_THUE"].ToString();
                    return _ma_thue;
                }
            }
            private string _phone = "";
            public string M_PHONE
            {
                get
                {
                    if (_phone != "") return _phone;
                    _phone = Sys.Option["M_PHONE"].ToString();
                    return _phone;
                }
            }
            private string _gia_tb_nt = "";
            public string M_GIA_TB_NT
            {
                get
                {
                    if (_gia_tb_nt != "") return _gia_tb_nt;
                    _gia_tb_nt = Sys.Option["M_GIA_TB_NT"].ToString();
                    return _gia_tb_nt;
                }
            }
            private string _sd_hddt = "";
            public string M_SD_HDDT
            {
                get
                {
                    if (_sd_hddt != "") return _sd_hddt;
                    _sd_hddt = Sys.Option["M_SD_HDDT"].ToString();
                    // Empty text becomes "0", which is then cached, so this getter does not return
                    // an empty string.
                    if (_sd_hddt.Equals(string.Empty)) _sd_hddt = "0";
                    return _sd_hddt;
                }
            }
            private string _sd_token = "";
            public string M_SD_TOKEN
            {
                get
                {
                    if (_sd_token != "") return _sd_token;
                    _sd_token = Sys.Option["M_SD_TOKEN"].ToString();
                    // Same rule as M_SD_HDDT: empty text becomes a cached "0".
                    if (_sd_token.Equals(string.Empty)) _sd_token = "0";
                    return _sd_token;
                }
            }
            private string _ap_px_ct = "";
            /// <summary>
            /// Ap gia PX_CT
            /// </summary>
            public string M_AP_PX_CT
            {
                get
                {
                    if (_ap_px_ct != "") return _ap_px_ct;
                    _ap_px_ct = Sys.Option["M_AP_PX_CT"].ToString();
                    return _ap_px_ct;
                }
            }
            private string _ap_px = "";
            public string M_AP_PX
            {
                get
                {
                    _ip_tien_nt = "";
                    if (_ap_px != "") return _ap_px;
                    _ap_px = Sys.Option["M_AP_PX"].ToString();
                    return _ap_px;
                }
            }

            private string _talbemex_cl_ck = "";
            /// <summary>
            /// M_TALBEMEX_CL_CK
            /// </summary>
            public string M_TALBEMEX_CL_CK
            {
                get
                {
                    if (_talbemex_cl_ck != "") return _talbemex_cl_ck;
                    _talbemex_cl_ck = Sys.Option["M_TALBEMEX_CL_CK"].ToString();
                    return _talbemex_cl_ck;
                }
            }
            private string _muti_tax_hddt = "";
            /// <summary>
            /// M_MUTI_TAX_HDDT
            /// </summary>
            public string M_MUTI_TAX_HDDT
            {
                get
                {
                    if (_muti_tax_hddt != "") return _muti_tax_hddt;
                    _muti_tax_hddt = Sys.Option["M_MUTI_TAX_HDDT"].ToString();
                    return _muti_tax_hddt;
                }
            }
            private string _tk_tk_vt = "";
            /// <summary>
            /// M_TK_TK_VT
            /// </summary>
            public string M_TK_TK_VT
            {
                get
                {
                    if (_tk_tk_vt != "") return _tk_tk_vt;
                    _tk_tk_vt = Sys.Option["M_TK_TK_VT"].ToString();
                    return _tk_tk_vt;
                }
            }
            private string _ton_kho13 = "";
            public string M_TON_KHO13
            {
                get
                {
                    if (_ton_kho13 != "") return _ton_kho13;
                    _ton_kho13 = Sys.Option["M_TON_KHO13"].ToString();
                    return _ton_kho13;
                }
            }

            private string _ton_kho13_2dvt = "";
            public string M_TON_KHO13_2DVT
            {
                get
                {
                    if (_ton_kho13_2dvt != "") return _ton_kho13_2dvt;
                    _ton_kho13_2dvt = Sys.Option["M_TON_KHO13_2DVT"].ToString();
                    return _ton_kho13_2dvt;
                }
            }
            private string _mst_check = "";
            /// <summary>
            /// M_MST_CHECK
            /// </summary>
            public string M_MST_CHECK
            {
                get
                {
                    if (_mst_check != "") return _mst_check;
                    _mst_check = Sys.Option["M_MST_CHECK"].ToString();
                    return _mst_check;
                }
            }
            private DateTime? _ngay_gia_px = null;
            /// <summary>
            /// M_NGAY_GIA_PX
            /// </summary>
            public DateTime M_NGAY_GIA_PX
            {
                get
                {
                    // null means not loaded or not parseable yet.
                    if (_ngay_gia_px != null) return (DateTime)_ngay_gia_px;
                    try
                    {
                        // DateTime.Parse uses the current culture. If it fails, the exception is
                        // ignored, the field stays null, DateTime.MinValue is returned, and
                        // parsing is retried on the next read.
                        _ngay_gia_px = (DateTime)(DateTime.Parse(Sys.Option["M_NGAY_GIA_PX"].ToString()));
                    }
                    catch (Exception ex)
                    {
                    }
                    return _ngay_gia_px.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// Define function and procedures for global access
        /// </summary>
        public sealed class Func
        {
            /// <summary>
            /// Get filter string in Lookup function
            /// </summary>
            /// <param name="searchtype">Search type</param>
            /// <param name="searchkey">Key word to search</param>
            /// <param name="searchfields">Array of fields</param>  
            /// <returns>Filter string</returns>
            public static string GetLookupFilter(string searchtype, string searchkey, string[] searchfields)
            {                
                string[] searchkeywords;
                // A null or empty key gives the always-true filter "1=1", so no rows are excluded.
                if (string.IsNullOrEmpty(searchkey)) return "1=1";
                // Single quotes are doubled because the key is placed inside N'...' string
                // literals below.
                searchkey = searchkey.Replace("'", "''");
                if (Sys.Option.M_LOOKUP_TYPE.Equals("2"))
                    searchkey = ControlFunction.Cat_Dau(searchkey);        

                // Each character listed in sysvar M_SEARCH, after spaces are removed from that
                // list, is replaced by a space in the key, so it works as a word separator for
                // types 3 and 4.
                string m_search = Sys.Var.M_SEARCH;
                m_search = m_search.Replace(" ","");
                for (int i = 0; i < m_search.Length; i++)
                {
                    searchkey = searchkey.Replace(m_search[i].ToString().Trim(), " ");
                }
                string result = "";
                searchkeywords = new string[0];
                // Types 3 and 4 split the key on single spaces into keywords; every other type
                // keeps it as one keyword.
                switch (searchtype)
                {
                    case "3":
                    case "4":
                        searchkeywords = searchkey.Split(' ');
                        break;
                    default:
                        searchkeywords = new[] { searchkey };
                        break;
                }
                // Builds one clause per field and joins the fields with OR. Type 1: the field
                // starts with the key or has a word that starts with it. Type 2: the field
                // contains the key. Types 3 and 4 apply those tests to each keyword and AND the
                // keywords within a field. Any other type: the field starts with the key.
                switch (searchtype)
                {
                    case "1":
                        // Example with type "1", key "ab" and fields {code, name}: (code LIKE
                        // N'ab%' OR code LIKE N'% ab%') OR (name LIKE N'ab%' OR name LIKE N'%
                        // ab%').
                        result = string.Join(" OR ", searchfields.Select(a => string.Format("({0} LIKE N'{1}%' OR {0} LIKE N'% {1}%')", a, searchkey)).ToArray());
                        break;
                    case "2":
                        result = string.Join(" OR ", searchfields.Select(a => string.Format("{0} LIKE N'%{1}%'", a, searchkey)).ToArray());
                        break;
                    case "3":
                        result = string.Join(" OR ", searchfields.Select(a => string.Join(" AND ", searchkeywords.Select(b => string.Format("({0} LIKE N'{1}%' OR {0} LIKE N'% {1}%')", a, b)).ToArray())).ToArray());
                        break;
                    case "4":
                        result = string.Join(" OR ", searchfields.Select(a => string.Join(" AND ", searchkeywords.Select(b => string.Format("{0} LIKE N'%{1}%'", a, b)).ToArray())).ToArray());
                        break;
                    default:
                        result = string.Join(" OR ", searchfields.Select(a => string.Format("{0} LIKE N'{1}%'", a, searchkey)).ToArray());
                        break;
                }
                // The outer parentheses keep the OR chain together when a caller ANDs it with
                // other conditions.
                result = "(" + result + ")";
                return result;
            }
            /// <summary>
            /// Get MST info
            /// </summary>
            /// <param name="mst">Search key</param>
            /// <returns>Information table</returns>
            public static DataTable GetMstInfo(string mst)
            {
                // Delegates to SysLib.SysUtil.Mst.GetInfo and returns its table unchanged.
                return SysLib.SysUtil.Mst.GetInfo(mst);
            }
            public static void UploadCapt(string svg, string value)
            {
            }
        }

        /// <summary>
        /// Appliaction properties
        /// </summary>
        public sealed class App
        {
            private static AppProperties properties;
            /// <summary>
            /// Properties of application
            /// </summary>
            public static AppProperties Properties
            {
                get { return properties; }
                set { properties = value; }
            }
            /// <summary>
            /// The static constructor creates the single AppProperties instance before App is first
            /// used.
            /// </summary>
            static App()
            {
                Properties = new AppProperties();
            }
            /// <summary>
            /// Application properties
            /// </summary>
            public sealed class AppProperties
            {
                /// <summary>
                /// Get or set value at run-time
                /// </summary>
                /// <param name="name">name as key</param>
                /// <returns>Value as object type</returns>
                public object this[string name]
                {
                    get
                    {
                        // Backed by the WPF Application.Current.Properties dictionary. With no
                        // running Application, reads give null and writes are dropped.
                        if (Application.Current == null) return null;
                        return Application.Current.Properties[name];
                    }
                    set
                    {
                        if (Application.Current == null) return;
                        Application.Current.Properties[name] = value;
                    }
                }
                /// <summary>
                /// Get string value at run-time
                /// </summary>
                /// <param name="name">name as key</param>
                /// <returns>String value</returns>
                public string GetString(string name)
                {
                    object value = this[name];
                    // A missing key or no Application gives "".
                    if (value == null) return "";
                    return value.ToString();
                }
                /// <summary>
                /// Set string value at run-time
                /// </summary>
                /// <param name="name">name as key</param>
                /// <param name="value">String value</param>
                public void SetString(string name, string value)
                {
                    this[name] = value;
                }
                /// <summary>
                /// Get logical value at run-time
                /// </summary>
                /// <param name="name">name as key</param>
                /// <returns>Bool value</returns>
                public bool GetBoolean(string name)
                {
                    object value = this[name];
                    if (value == null) return false;
                    // null gives false. Other values go through Convert.ToBoolean, which accepts
                    // bools, numbers (non-zero is true) and the text "True" or "False", and throws
                    // for other text.
                    return System.Convert.ToBoolean(value);
                }
                /// <summary>
                /// Set logical value at run-time
                /// </summary>
                /// <param name="name">name as key</param>
                /// <param name="value">Bool value</param>
                public void SetBoolean(string name, bool value)
                {
                    this[name] = value;
                }
                /// <summary>
                /// Get int value at run-time
                /// </summary>
                /// <param name="name">name as key</param>
                /// <returns>int value</returns>
                public int GetInt(string name)
                {
                    object value = this[name];
                    if (value == null) return 0;
                    // null gives 0; Convert.ToInt32 throws for values it cannot convert.
                    return System.Convert.ToInt32(value);
                }
                /// <summary>
                /// Set int value at run-time
                /// </summary>
                /// <param name="name">name as key</param>
                /// <param name="value">int value</param>
                public void SetBoolean(string name, int value)
                {
                    // This overload stores an int under the key, which GetInt reads back.
                    this[name] = value;
                }
            }
        }
                
        /// <summary>
        /// Define Local setting for this machine
        /// </summary>
        public class LocalSetting
        {
            //Lam sach khi sysvar reset - Chi nhan ket noi moi
            public void Reset()
            {
                // Clearing both makes the next access rebuild the file name from the current
                // connection string and reload the table from that file.
                _filename = "";
                tblData = null;
            }
            public LocalSetting(string filename)
            {
                // With an explicit file name, the temp-folder name derived from the connection
                // string is not used until Reset clears it.
                _filename = filename;
            }
            internal LocalSetting()
            {

            }
            private string _filename = "";
            private string SettingFileName
            {
                get
                {
                    // One file per connection string: the name is the MD5 hex of
                    // SysObj.M_ConnectString plus ".fls", in the user's temp folder. Without
                    // SysObj, "" is returned and not cached, so OpenTable returns null.
                    if (_filename != "") return _filename;
                    if (StartupBase.SysObj == null) return "";
                    _filename = Sys.Data.GetMd5Hash(StartupBase.SysObj.M_ConnectString);
                    _filename = Path.Combine(Path.GetTempPath(), string.Format("{0}.fls", _filename));
                    return _filename;
                }
            }
            private DataTable tblData = null;
            /// <summary>
            /// Get or set value from XML save file corresponding by name key
            /// </summary>
            /// <param name="name">name as key</param>
            /// <returns>Value of name</returns>
            public string this[string name]
            {
                get
                {
                    // Reads and writes both work on the in-memory table; only SetValue writes the
                    // file.
                    return GetValue(name);
                }
                set
                {
                    SetValue(name, value);
                }
            }
            private string GetValue(string name)
            {
                try
                {
                    // A missing name gets a new row with an empty value in memory only, which
                    // reaches disk with the next SetValue. Any failure returns "".
                    DataTable table = OpenTable();
                    if (table == null) return "";
                    // FindRows searches on the view's sort column, Name, which OpenTable sets. If
                    // a name appears twice, the first row in sort order is used.
                    DataRowView[] rows = table.DefaultView.FindRows(name);
                    if (rows.Length > 0)
                        return rows[0]["Value"].ToString();
                    //Create new row if name not existed
                    table.Rows.Add(name, "");
                }
                catch (Exception ex) { }
                return "";
            }
            private void SetValue(string name, string value)
            {
                try
                {
                    DataTable table = OpenTable();
                    if (table == null) return;
                    DataRowView[] rows = table.DefaultView.FindRows(name);
                    if (rows.Length > 0)
                        rows[0]["Value"] = value;
                    else
                        table.Rows.Add(name, value);
                    // The whole DataSet that holds the table is rewritten to the file on every
                    // set.
                    DataSet ds = table.DataSet;
                    ds.WriteXml(SettingFileName);
                }
                catch (Exception ex) { }
            }
            private DataTable OpenTable()
            {
                // Loaded once and kept until Reset.
                if (tblData != null) return tblData;
                if (SettingFileName == "") return null;
                try
                {
                    if (File.Exists(SettingFileName))
                    {
                        // An existing file is read with ReadXml, and its first table is used.
                        DataSet ds1 = new DataSet("Setting");
                        ds1.ReadXml(SettingFileName);
                        if (ds1.Tables.Count > 0) tblData = ds1.Tables[0];
                    }
                    // If there was no file, or the file held no table, a fresh table with Name and
                    // Value columns is created and written at once so the file exists.
                    if (tblData == null)
                    {
                        DataSet ds = new DataSet("Setting");
                        tblData = new DataTable("tbl");
                        ds.Tables.Add(tblData);
                        tblData.Columns.Add("Name");
                        tblData.Columns.Add("Value");
                        ds.WriteXml(SettingFileName);
                    }
                    // Sorting by Name is required for DefaultView.FindRows in GetValue and
                    // SetValue.
                    tblData.DefaultView.Sort = "Name";
                    return tblData;
                }
                catch (Exception ex)
                {
                    // Any read or write error leaves no table, so callers get null and the load is
                    // tried again next time.
                    tblData = null;
                }
                return null;
            }
        }
        /// <summary>
        /// Define data conversion and encoding
        /// </summary>
        public partial class Data
        {
            public static bool IsNullOrEmpty(object value)
            {
                // null and DBNull count as empty. A decimal counts as empty only when it is zero;
                // any other type is judged by its trimmed text. So 0m is empty, but int 0 is not,
                // since its text is "0".
                if (value == null || value == DBNull.Value) return true;
                var t = value.GetType();
                if (t == typeof(decimal))
                    return (decimal) value == 0;
                else
                    return value.ToString().Trim() == "";
            }
            public static string GetMd5Hash(string str)
            {
                // MD5 of the UTF-8 bytes as 32 lowercase hex digits with no separators;
                // LocalSetting and Env use it to build names.
                MD5 md5Hash = MD5.Create();
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sb.Append(data[i].ToString("x2"));
                }
                return sb.ToString();
            }
            public static string GetPasswordMd5Hash(string password)
            {
                return GetPasswordMd5Hash(password, false);
            }
            public static string GetPasswordMd5Hash(string password, bool strongpassword)
            {
                // Unless strongpassword is true, the text is lower-cased first, so letter case
                // does not change the hash.
                if (!strongpassword) password = password.ToLower();
                UnicodeEncoding encoding = new UnicodeEncoding();
                // Hashes the UTF-16 little-endian bytes rather than UTF-8. BitConverter.ToString
                // gives uppercase hex pairs joined by hyphens (47 characters), so the result does
                // not match GetMd5Hash output for the same text.
                byte[] bytes = encoding.GetBytes(password);
                byte[] hash = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(bytes);
                return BitConverter.ToString(hash);
            }
            public static string GetMD5HashFromFile(string fileName)
            {
                // Hashes the file contents and returns lowercase hex, the same format as
                // GetMd5Hash.
                FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            public static byte[] ReadAllBytes(string filename)
            {
                byte[] retVal = null;
                try
                {
                    FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(fs);
                    // Reads the whole file in one call, with its length cast to int. On any error
                    // a message box shows the exception text and null is returned.
                    retVal = br.ReadBytes((int)fs.Length);
                    br.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                return retVal;
            }
            public static bool ToBool(object value)
            {
                if (value == null || value == DBNull.Value) return false;
                // Convert.ToBoolean throws for text other than "True" or "False".
                return System.Convert.ToBoolean(value);
            }
            public static int ToInt(object value)
            {
                return ToInt(value, 0);
            }
            public static int ToInt(object value, int defval)
            {
                // Values that are not IConvertible give defval. Convertible ones go through
                // Convert.ToInt32, which rounds doubles to even (2.5 gives 2) and throws for
                // non-numeric text.
                if (value == null || value == DBNull.Value) return defval;
                if (value is IConvertible) return System.Convert.ToInt32(value);
                return defval;
            }

            public static int TryToInt(object value)
            {
                return TryToInt(value, 0);
            }
            public static int TryToInt(object value, int defval)
            {
                if (value == null || value == DBNull.Value) return defval;
                // The text is trimmed and must parse as a whole number: " 42 " gives 42, while
                // "4.5" or "abc" give defval.
                string s = value.ToString().Trim();
                if (s == "") return defval;
                int result = 0;
                if (int.TryParse(s, out result)) return result;
                return defval;
            }
            public static decimal TryToDec(object value)
            {
                return TryToDec(value, 0);
            }
            public static decimal TryToDec(object value, decimal defval)
            {
                if (value == null || value == DBNull.Value) return defval;
                string s = value.ToString().Trim();
                if (s == "") return defval;
                try
                {
                    // Converts the original value, not the trimmed text, using the current
                    // culture; any conversion error returns defval.
                    return System.Convert.ToDecimal(value);
                }
                catch (Exception ex) { }
                return defval;
            }
            public static decimal ToDec(object value)
            {
                if (value == null || value == DBNull.Value) return 0;
                // Works like ToInt but for decimal, with 0 as the fallback; Convert.ToDecimal
                // throws for non-numeric text.
                if (value is IConvertible) return System.Convert.ToDecimal(value);
                return 0;
            }
            public static DateTime ToDate(object value)
            {
                // null and DBNull give today's date; anything that is not a boxed DateTime throws
                // on the cast.
                if (value == null || value is DBNull) return DateTime.Today;
                return (DateTime)value;
            }
            /// <summary>
            /// Syvario doi kieu du lieu thanh dang DA-TA so - Su dung cho cac cau Insert cap nhat co dieu kien (SET var=N'DOI TUONG', var1='INFOR')
            /// </summary>
            public static string ConvertDataToSql(object value, Type ValueType)
            {
                string result = "";
                // Picks the literal form from the full type name in ValueType, not from the
                // runtime type of value.
                string stype = ValueType.ToString();
                switch (stype)
                {
                    case "System.String":
                        // Strings become Unicode literals with quotes doubled, e.g. it's becomes
                        // N'it''s'.
                        result = string.Format("N'{0}'", (value as string).Replace("'", "''"));
                        break;
                    case "System.DateTime":
                        // Dates keep only the day, written as an eight-digit yyyyMMdd literal with
                        // no time part.
                        result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                        break;
                    default:
                        // Other values use ToString in the current culture inside single quotes,
                        // e.g. 12 becomes '12'.
                        result = string.Format("'{0}'", value);
                        break;
                }
                return result;
            }
            /// <summary>
            /// Tham so he thong dmtk
            /// </summary>
            public sealed class Dmtk
            {
                private Dmtk() { }
                /// <summary>
                /// Remembers, per trimmed account code, whether CheckIsTkMe reported it as a mother
                /// account. It lives for the process and is emptied by Reset or ResetTkMe.
                /// </summary>
                private static Dictionary<string, bool> _dmtkmelist = new Dictionary<string, bool>();

                public static void Reset()
                {
                    ResetTkMe();
                }
                public static void ResetTkMe()
                {
                    _dmtkmelist.Clear();
                }
                /// <summary>
                /// Check an account is mother account or not (dmtk_me)
                /// </summary>                
                public static bool IsTkMe(string tk)
                {
                    // A null or empty code counts as a mother account and is neither looked up nor
                    // cached.
                    if (string.IsNullOrEmpty(tk == null ? "" : tk)) return true;
                    tk = tk.Trim();

                    //Remember old value
                    KeyValuePair<string, bool> x = _dmtkmelist.FirstOrDefault(k => k.Key == tk);
                    // FirstOrDefault yields a pair with a null Key when the code is absent, and
                    // that cannot equal the non-empty tk, so only cached codes return here.
                    if (tk == x.Key) return x.Value;

                    //Get from SQL
                    bool b = GetIsTkMe(tk);

                    //Remember new value
                    _dmtkmelist.Add(tk, b);

                    return b;
                }
                private static bool GetIsTkMe(string tk)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(tk == null ? "" : tk)) return true;
                        SqlCommand cmd = new SqlCommand("exec CheckIsTkMe @tk");
                        cmd.Parameters.Add("@tk", SqlDbType.Char).Value = tk.Trim();
                        // The procedure's scalar must be an int, and any value above 0 means a
                        // mother account. A SqlException counts as true, and IsTkMe caches that
                        // true; other exceptions reach the caller.
                        return (int)Sql.ExcuteScalar(cmd) > 0;
                    }
                    catch (SqlException ex)
                    {
                        return true;
                    }
                }
            }

            public sealed class Dmnt
            {
                private Dmnt() { }
                public static decimal GetRate(string ma_nt, decimal rate)
                {
                    //Get mode, calculate according to mode
                    SqlCommand cmd = new SqlCommand("SELECT loai_tg FROM dmnt WHERE ma_nt = @ma_nt");
                    // Looks up loai_tg for the currency; no row or a null value returns rate
                    // unchanged.
                    cmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = ma_nt;
                    object o = Sql.ExcuteScalar(cmd);
                    if (o == null || o == DBNull.Value) return rate;
                    return GetRate(rate, Sys.Data.ToInt(o));
                }
                public static decimal GetRate(decimal value, int kind)
                {
                    //Khi = 1 thi giu nguyen
                    if (kind == 1) return value;
                    // kind 1 keeps the rate. The values 0 and 1 are also returned unchanged, which
                    // avoids dividing by zero.
                    if (value == 0 || value == 1) return value;
                    int m_round_ty_gia = Sys.Var.M_ROUND_TY_GIA;
                    // Otherwise the reciprocal is rounded to M_ROUND_TY_GIA places, with halves
                    // away from zero. For example, rate 4 with 2 places gives 0.25, and rate 3
                    // with 4 places gives 0.3333.
                    decimal ty_gia2 = Math.Round(1 / value, m_round_ty_gia, MidpointRounding.AwayFromZero);
                return ty_gia2;
                }
            }
            /// <summary>
            /// Dang ky thu tuc goi in theo tung Menu
            /// </summary>
            public sealed class Dmprocess
            {
                private Dmprocess() { }
                /// <summary>
                /// Maps menu_id to procedure name. It is filled from dmprocess on the first call
                /// that finds it empty and cleared only by Reset here, which Sys.Reset does not
                /// call.
                /// </summary>
                private static Dictionary<string, string> _dmprocesslist = new Dictionary<string, string>();
                public static void Reset()
                {
                    _dmprocesslist.Clear();
                }
                /// <summary>
                /// Lay thu tuc goi in theo tung Menu
                /// </summary>
                /// <param name="menu_id"></param>
                public static string GetProcedure(string menu_id)
                {
                    try
                    {
                        if (!_dmprocesslist.Any())
                        {
                            // Loads the whole table once. If the table has no rows, "" is returned
                            // and the load is tried again on the next call.
                            var ds = Sql.ExcuteReader("SELECT DISTINCT menu_id, [procedure] FROM dmprocess");
                            if (ds.Tables[0].Rows.Count == 0) return "";
                            // Keys and values are trimmed. A menu_id that appears twice makes Add
                            // throw; the catch then returns "", and the entries added so far stay
                            // cached.
                            foreach (DataRow row in ds.Tables[0].Rows)
                                _dmprocesslist.Add(row["menu_id"].ToString().Trim(),
                                                   row["procedure"].ToString().Trim());
                        }
                        //Remember old value
                        var c = _dmprocesslist.FirstOrDefault(x => x.Key == menu_id);
                        // For a menu_id that is not in the table, FirstOrDefault returns a default
                        // pair, so the result is null rather than "".
                        return c.Value; 
                    }
                    catch (Exception ex) { }
                    return "";
                }                
            }
        }
		/// <summary>
        /// Environment class
        /// </summary>
        public sealed class Env
        {
            public static string AppPath { get; private set; }
            public static string ZalnoVelName { get; private set; }
            public static string ZalnoVel86Name { get; private set; }
            static Env()
            {
                // AppPath is the folder of the executing assembly, cut after the last backslash so
                // it keeps a trailing separator.
                Sys.Env.AppPath = Assembly.GetExecutingAssembly().Location;
                Sys.Env.AppPath = Sys.Env.AppPath.Substring(0, Sys.Env.AppPath.LastIndexOf(@"\") + 1);
                // These names are the MD5 hex of the full path text, not of the file contents, so
                // they change when the install folder changes.
                ZalnoVelName = Data.GetMd5Hash(AppPath + "ZalnoVel.exe");
                ZalnoVel86Name = Data.GetMd5Hash(AppPath + "ZalnoVel86.exe");
            }

            /// <summary>
            /// Hddv mode of the current system
            /// </summary>
            public static bool UseHddv
            {
                // Not cached; asks SysObj on every read, so SysObj must be set.
                get { return StartupBase.SysObj.GetHddv(); }
            }

            private static System.Globalization.CultureInfo _culture = null;
            /// <summary>
            /// Global culture information
            /// </summary>
            public static System.Globalization.CultureInfo Culture
            {
                get
                {
                    // Built once from an en-US copy, with the decimal and group separators taken
                    // from options M_NUM_POINT and M_NUM_SEPARATOR. Sys.Reset does not clear it,
                    // so later option changes do not reach it.
                    if (_culture != null) return _culture;
                    _culture = new System.Globalization.CultureInfo("en-US", false);
                    string decimalseparator = Sys.Option["M_NUM_POINT"].ToString().Trim();
                    string groupseparator = Sys.Option["M_NUM_SEPARATOR"].ToString().Trim();
                    _culture.NumberFormat.NumberDecimalSeparator = decimalseparator;
                    _culture.NumberFormat.NumberGroupSeparator = groupseparator;
                    return _culture;
                }
            }

            private static int _months = -1;
            /// <summary>
            /// Kiểm tra số tháng đã sử dụng xem có hết hạn hay không
            /// </summary>
            public static bool IsOutOfDate
            {
                get
                {
                    // Counted once per process. More than 3 distinct months means out of date: 4
                    // months of documents gives true, 3 gives false.
                    if (_months < 0) _months = CalUsedMonths();
                    return _months > 3;
                }
            }
            private static int CalUsedMonths()
            {
                try
                {
                    // TOP 5 is enough because only whether the count exceeds 3 matters. CONVERT
                    // style 120 cut to 7 characters gives yyyy-MM, so there is one row per month
                    // of ngay_ct0.
                    var cmd = new SqlCommand("SELECT DISTINCT TOP 5 CONVERT(varchar(7), ngay_ct0, 120) FROM ph92");
                    var ds = Sql.ExcuteReader(cmd, true);
                    if (ds != null) return ds.Tables[0].Rows.Count;
                }
                catch (Exception ex) { }
                // A failed query or a null result gives int.MaxValue, which IsOutOfDate treats as
                // out of date.
                return int.MaxValue;
            }
        }
    }
}

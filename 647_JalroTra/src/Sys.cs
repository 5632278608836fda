/*
 * Gives the program one static place to reach the current user's identity, the system variables
 * and the user options, most of them read from StartupBase.SysObj on first use and cached in a
 * field. Each cached property checks its field against a marker value ("#NONAME", "NONE", the
 * empty string, -1 or null). It calls the backing store only while that marker is still there, so
 * a stored value equal to the marker is fetched again on every read. Sys.Reset puts a chosen set
 * of caches back to their markers so later reads fetch again. Func builds a text filter for lookup
 * searches from a search key, using the cached lookup type and separator characters.
 */
using System;
using System.Linq;
using Britevex.Windows.Data;
using JalroTra.ControlLib;

namespace JalroTra
{
    /// <summary>
    /// Static holder for the three nested objects. They are created by the static field
    /// initialisers, and the properties always return those same instances, so every caller shares
    /// one set of caches.
    /// </summary>
    public sealed class Sys
    {
        /// <summary>
        /// The nested constructors are internal, so code outside this assembly reaches these
        /// objects only through the static properties.
        /// </summary>
        private static UserInfo _userinfo = new UserInfo();
        public static UserInfo User { get { return _userinfo; } }

        private static Sysvar _sysvar = new Sysvar();
        public static Sysvar Var { get { return _sysvar; } }

        private static UserOption _option = new UserOption();
        public static UserOption Option { get { return _option; } }

        /// <summary>
        /// Resets the user, system-variable and option caches in that order. Any exception is
        /// caught and discarded, so if an earlier reset throws, the later ones do not run and the
        /// caller is not told.
        /// </summary>
        public static void Reset()
        {
            try
            {
                User.Reset();
                Var.Reset();
                Option.Reset();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reads identity columns from the first row of StartupBase.SysObj.UserInfo on first access
        /// and keeps them until Reset. That table must hold at least one row, or Rows[0] throws.
        /// </summary>
        public class UserInfo
        {

            #region ======== VARIABLES =============

            /// <summary>
            /// null and "#NONAME" mean not yet loaded; Reset writes the same markers back.
            /// </summary>
            private int? _is_admin = null;
            private int? _user_id = null;
            private string _user_name = "#NONAME";

            #endregion

            #region ======== FUNCTIONS =============

            /// <summary>
            /// The admin, id and name caches are cleared here.
            /// </summary>
            internal void Reset()
            {
                _is_admin = null;
                _user_id = null;
                _user_name = "#NONAME";
            }
            #endregion

            #region ===== CONSTRUCTORS & INIT FUNCTIONS ===============

            internal UserInfo() { /* Just for setting scope */ }

            #endregion

            #region ===== PROPERTIES ============

            /// <summary>
            /// The column text is parsed with Convert.ToInt16. An empty value (DBNull's text is
            /// empty) or a non-numeric one throws FormatException, and one outside -32768..32767
            /// throws OverflowException. In both cases nothing is cached, so the next read tries
            /// again. Column text "1" caches and returns 1.
            /// </summary>
            public int Is_admin
            {
                get
                {
                    if (_is_admin.HasValue) return _is_admin.Value;
                    _is_admin = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["is_admin"].ToString());
                    return _is_admin.Value;
                }
            }
            /// <summary>
            /// Same load-once rule as Is_admin, reading the user_id column; an id above 32767
            /// overflows the Int16 parse.
            /// </summary>
            public int M_User_Id
            {
                get
                {
                    if (_user_id.HasValue) return _user_id.Value;
                    _user_id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    return _user_id.Value;
                }
            }

            public string M_User_Name
            {
                get
                {
                    // A stored name that is exactly "#NONAME" cannot be told apart from the
                    // marker, so it is read from the table again on every access.
                    if (_user_name != "#NONAME") return _user_name;
                    _user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    return _user_name;
                }
            }

            /// <summary>
            /// Not cached: each read takes the clock afresh and drops the time part.
            /// </summary>
            public DateTime Date { get { return DateTime.Now.Date; } }

            /// <summary>
            /// Not cached. The custom format gives 24-hour hours, minutes and seconds, and its ':'
            /// is the current culture's time separator, e.g. 14:15:00 where that separator is a
            /// colon.
            /// </summary>
            public string Time { get { return DateTime.Now.ToString("HH:mm:ss"); } }

            #endregion
        }

        /// <summary>
        /// System variables behind a string indexer that forwards every get and set straight to
        /// StartupBase.SysObj. The named properties add a per-field cache on top of that indexer.
        /// </summary>
        public class Sysvar
        {

            #region ======== Variables =============

            /// <summary>
            /// The first three fields use "NONE" as the not-loaded marker and the other strings use
            /// the empty string, so for those an empty setting is looked up again on every read.
            /// </summary>
            private string _search = "NONE";
            private string _helproot = "NONE";
            private string _m_confirm_cancel = "NONE";
            private string _m_fast_ver = "";
            private string _format_stt_rec0 = "";
            private string _check_voucher = "";
            private string _ten_cty = "";
            private string _dia_chi = "";

            private DateTime? _ngay_ky1 = null;
            private int? _thang1 = null;
            private int? _thang2 = null;
            #endregion

            #region ===== CONSTRUCTORS & INIT FUNCTIONS ===============

            internal Sysvar() { }

            #endregion

            #region ====== Indexer =============

            /// <summary>
            /// Uncached pass-through. Writing a value here does not update any cached field below,
            /// so a property that has already cached the old value keeps returning it until Reset
            /// clears that cache; only M_THANG1 and M_THANG2 have setters that update both.
            /// </summary>
            public object this[string name]
            {
                get { return StartupBase.SysObj.GetSysVar(name); }
                set { StartupBase.SysObj.SetSysvar(name, value); }
            }

            #endregion

            #region ======== FUNCTIONS =============

            /// <summary>
            /// Clears only the date and month caches, so they are read again afterwards. The string
            /// caches keep their values through a reset.
            /// </summary>
            internal void Reset()
            {
                _ngay_ky1 = null;
                _thang1 = null;
                _thang2 = null;
            }
            /// <summary>
            /// Forwards to the store's second variable getter; nothing read here is cached in this
            /// class.
            /// </summary>
            public object GetSysVar2(string name)
            {
                return StartupBase.SysObj.GetSysVar2(name);
            }
            public void SetSysVar2(string name, object value)
            {
                StartupBase.SysObj.SetSysvar2(name, value);
            }
            #endregion

            #region ====== PROPERTIES ========

            /// <summary>
            /// Returns an empty string without caching while SysObj is null, so a read made before
            /// SysObj is set does not lock in a blank. Once SysObj is set, the value is cached with
            /// its spaces kept.
            /// </summary>
            public string M_SEARCH
            {
                get
                {
                    if (_search != "NONE")
                        return _search;
                    else
                    {
                        if (StartupBase.SysObj == null)
                            return "";
                        _search = this["M_SEARCH"].ToString();
                        return _search;
                    }
                }
            }

            /// <summary>
            /// Same null guard and caching as M_SEARCH, but it reads the variable M_HELP_ROOT,
            /// whose name differs from the property's.
            /// </summary>
            public string HelpRoot
            {
                get
                {
                    if (_helproot != "NONE")
                        return _helproot;
                    else
                    {
                        if (StartupBase.SysObj == null)
                            return "";
                        _helproot = this["M_HELP_ROOT"].ToString();
                        return _helproot;
                    }
                }
            }
            /// <summary>
            /// No SysObj guard here, so reading while SysObj is null fails inside the indexer
            /// instead of returning a blank. The value is trimmed before caching.
            /// </summary>
            public string M_CONFIRM_CANCEL
            {
                get
                {
                    if (_m_confirm_cancel != "NONE")
                        return _m_confirm_cancel;
                    else
                    {
                        _m_confirm_cancel = this["M_CONFIRM_CANCEL"].ToString().Trim();
                        return _m_confirm_cancel;
                    }
                }
            }
            /// <summary>
            /// Trimmed. When the stored value is empty, a fixed default name is cached instead, so
            /// after the first read this getter never returns an empty string and never goes back
            /// to the store.
            /// </summary>
            public string M_FAST_VER
            {
                get
                {
                    if (_m_fast_ver != "")
                        return _m_fast_ver;
                    else
                    {

                        _m_fast_ver = this["M_FAST_VER"].ToString().Trim(); ;
                        if (_m_fast_ver == "")
                            _m_fast_ver = "Fast Accounting 11";
                        return _m_fast_ver;
                    }
                }
            }
            /// <summary>
            /// Trimmed and cached. An empty setting is fetched again on each read, because the
            /// empty string is also the marker.
            /// </summary>
            public string M_FORMAT_STT_REC0
            {
                get
                {
                    if (_format_stt_rec0 != "")
                        return _format_stt_rec0;
                    else
                    {
                        _format_stt_rec0 = this["M_FORMAT_STT_REC0"].ToString().Trim();

                        return _format_stt_rec0;
                    }
                }
            }

            /// <summary>
            /// Same trimmed load-once pattern, reading M_CHECK_VOUCHER.
            /// </summary>
            public string M_CHECK_VOUCHER
            {
                get
                {
                    if (_check_voucher != "")
                        return _check_voucher;
                    else
                    {
                        _check_voucher = this["M_CHECK_VOUCHER"].ToString().Trim();
                        return _check_voucher;
                    }
                }
            }

            /// <summary>
            /// M_TEN_CTY and M_DIA_CHI below use the same trimmed caching with an empty marker, so
            /// a value made only of spaces trims to empty and is never kept.
            /// </summary>
            public string M_TEN_CTY
            {
                get
                {
                    if (_ten_cty != "")
                        return _ten_cty;
                    else
                    {
                        _ten_cty = this["M_TEN_CTY"].ToString().Trim();
                        return _ten_cty;
                    }
                }
            }

            public string M_DIA_CHI
            {
                get
                {
                    if (_dia_chi != "")
                        return _dia_chi;
                    else
                    {
                        _dia_chi = this["M_DIA_CHI"].ToString().Trim();
                        return _dia_chi;
                    }
                }
            }

            /// <summary>
            /// Converted with Convert.ToDateTime from whatever object the store returns. A value
            /// that cannot be converted throws and leaves the cache null, so the next read tries
            /// again; Reset also clears it.
            /// </summary>
            public DateTime M_NGAY_KY1
            {
                get
                {
                    if (_ngay_ky1 != null)
                        return _ngay_ky1.Value;
                    else
                    {
                        _ngay_ky1 = Convert.ToDateTime(this["M_NGAY_KY1"]);
                        return _ngay_ky1.Value;
                    }
                }
            }
            /// <summary>
            /// Tháng 1 ở ngày chứng 
            /// </summary>
            public int M_THANG1
            {
                // The assignment expression stores value in the cache and then passes the same int
                // to the indexer, so the cache and the store change together and the next get
                // needs no lookup.
                set { this["M_THANG1"] = (_thang1 = value); }
                get
                {
                    if (_thang1 != null)
                        return _thang1.Value;
                    else
                    {
                        // An empty stored value falls back to the current month: with nothing
                        // stored, a read in March caches 3. That default is cached but not written
                        // back to the store. Non-empty values go through Convert.ToInt16, so text
                        // that is not a number throws and nothing is cached.
                        var val = this["M_THANG1"];
                        _thang1 = val.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(val);
                        return _thang1.Value;
                    }
                }
            }

            /// <summary>
            /// Same read and write rules as M_THANG1, using the variable M_THANG2; both caches are
            /// cleared by Reset.
            /// </summary>
            public int M_THANG2
            {
                set { this["M_THANG2"] = (_thang2 = value); }
                get
                {
                    if (_thang2 != null)
                        return _thang2.Value;
                    else
                    {
                        var val = this["M_THANG2"];
                        _thang2 = val.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(val);
                        return _thang2.Value;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Cached user options read through StartupBase.SysObj.GetOption. Most getters reach the
        /// indexer through Sys.Option rather than this, but any instance's indexer reads from the
        /// same store.
        /// </summary>
        public class UserOption
        {

            #region ======== Variables =============

            /// <summary>
            /// _cuc_thue uses null as its marker, so an empty option is cached after one read. The
            /// int fields use -1 and the other strings use the empty string.
            /// </summary>
            private string _cuc_thue;
            private int _m_form_bg = -1;

            private string _ql_theo_lo = "";
            private int _m_op_da_form = -1;
            private int _mytheme = -1;
            private string _lookup_type = "";
            private string _ma_nt0 = "";
            private string _tk_nh = "";
            private string _2dvt_ck = "";
            private string _cdkh13 = "";
            private string _ip_sl = "";
            private string _ip_tien_nt = "";
            private string _ip_tien = "";
            private string _ip_gia_nt = "";
            private string _ip_gia = "";
            private string _ip_ty_gia = "";
            private string _read_num_4 = "";
            private string _chk_dau_phay = "";
            private string _dd_link_ck = "";
            private string _brw_maximize = "";
            private string _chk_date_yn = "";
            private string _read_num = "";
            private string _ws_id = "";
            private string _in_hoi_ck = "";
            private string _auto_list_num = "";
            private string _kieu_so_am = "";
            private string _visible_group = "";
            private string _mau_tt_qd = "";
            private string _tt_ad_hddt = "";
            private string _chk_ton_vt = "";
            private string _chk_ton_min = "";
            private string _ma_thue = "";
            private string _phone = "";
            private string _gia_tb_nt = "";
            private string _sd_hddt = "";
            private string _sd_token = "";
            private string _ap_px_ct = "";
            private string _ap_px = "";
            private string _talbemex_cl_ck = "";
            private string _muti_tax_hddt = "";
            private string _tk_tk_vt = "";
            private string _ton_kho13 = "";
            private string _ton_kho13_2dvt = "";
            private string _mst_check = "";
            private DateTime? _ngay_gia_px = null;
            #endregion

            #region ===== CONSTRUCTORS & INIT FUNCTIONS ===============

            internal UserOption() { }

            #endregion

            #region ====== Indexer =============

            /// <summary>
            /// Uncached pass-through to the option store. Setting a value here does not refresh a
            /// property that has already cached it.
            /// </summary>
            public object this[string name]
            {
                get { return StartupBase.SysObj.GetOption(name); }
                set { StartupBase.SysObj.SetOption(name, value); }
            }

            #endregion

            #region ======== FUNCTIONS =============

            /// <summary>
            /// Returns a chosen set of caches to their markers. _cuc_thue, _m_form_bg,
            /// _m_op_da_form, _mytheme, _tk_nh, _cdkh13, _ip_tien_nt, _dd_link_ck, _brw_maximize,
            /// _chk_date_yn, _read_num, _visible_group, _chk_ton_min and _phone are not touched and
            /// keep their values through a reset.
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
            }

            #endregion

            #region ===== PROPERTIES ============

            /// <summary>
            /// -1 means not loaded. While SysObj is null the getter returns 0 without caching.
            /// After that, a non-numeric option leaves TryParse's result at 0, which is cached:
            /// "abc" gives 0 and "2" gives 2. A stored -1 matches the marker and is fetched again
            /// on every read.
            /// </summary>
            public int M_FORM_BG
            {
                get
                {
                    if (_m_form_bg != -1)
                        return _m_form_bg;
                    else
                    {
                        if (StartupBase.SysObj == null) return 0;

                        int val = 0;
                        int.TryParse(this["M_FORM_BG"].ToString(), out val);
                        _m_form_bg = val;
                        return _m_form_bg;
                    }
                }
            }

            /// <summary>
            /// Cached in _ql_theo_lo, a field whose name differs from the option's; trimmed before
            /// caching.
            /// </summary>
            public string M_QL_LOT_CK
            {
                get
                {
                    if (_ql_theo_lo != "")
                        return _ql_theo_lo;
                    else
                    {
                        _ql_theo_lo = this["M_QL_LOT_CK"].ToString().Trim();
                        return _ql_theo_lo;
                    }
                }
            }

            /// <summary>
            /// Same int rules as M_FORM_BG: 0 while SysObj is null, and 0 for text that does not
            /// parse.
            /// </summary>
            public int M_OP_DA_FORM
            {
                get
                {
                    if (_m_op_da_form != -1)
                        return _m_op_da_form;
                    else
                    {
                        if (StartupBase.SysObj == null) return 0;

                        int val = 0;
                        int.TryParse(this["M_OP_DA_FORM"].ToString(), out val);
                        _m_op_da_form = val;
                        return _m_op_da_form;
                    }
                }
            }

            /// <summary>
            /// Same int rules, cached in _mytheme. Like the other two int options, it survives
            /// Reset.
            /// </summary>
            public int M_STYLE
            {
                get
                {
                    if (_mytheme != -1)
                        return _mytheme;
                    else
                    {
                        if (StartupBase.SysObj == null) return 0;
                        int val = 0;
                        int.TryParse(this["M_STYLE"].ToString(), out val);
                        _mytheme = val;
                        return _mytheme;
                    }
                }
            }

            /// <summary>
            /// Not trimmed, so GetLookupFilter's comparison with "2" matches only an option stored
            /// exactly as "2", with no surrounding spaces.
            /// </summary>
            public string M_LOOKUP_TYPE
            {
                get
                {
                    if (_lookup_type != "")
                        return _lookup_type;
                    else
                    {
                        _lookup_type = Sys.Option["M_LOOKUP_TYPE"].ToString();
                        return _lookup_type;
                    }
                }
            }

            /// <summary>
            /// Trimmed and upper-cased before caching, so " vnd " becomes "VND" and callers can
            /// compare against upper-case codes directly.
            /// </summary>
            public string M_MA_NT0 // Ma NT goc
            {
                get
                {
                    if (_ma_nt0 != "")
                        return _ma_nt0;
                    else
                    {
                        _ma_nt0 = Sys.Option["M_MA_NT0"].ToString().Trim().ToUpper();
                        return _ma_nt0;
                    }
                }
            }

            /// <summary>
            /// Normalised the same way as M_MA_NT0. With a null marker, even an empty result is
            /// cached after one read, and Reset does not clear it, so it stays for the life of this
            /// object.
            /// </summary>
            public string M_CUC_THUE // cuc thue
            {
                get
                {
                    if (_cuc_thue != null)
                        return _cuc_thue;
                    else
                    {
                        _cuc_thue = Sys.Option["M_CUC_THUE"].ToString().Trim().ToUpper();
                        return _cuc_thue;
                    }
                }
            }

            /// <summary>
            /// Trimmed; this cache survives Reset.
            /// </summary>
            public string M_TK_NH
            {
                get
                {
                    if (_tk_nh != "")
                        return _tk_nh;
                    else
                    {
                        _tk_nh = Sys.Option["M_TK_NH"].ToString().Trim();
                        return _tk_nh;
                    }
                }
            }
            /// <summary>
            /// Untrimmed: surrounding spaces are kept, and a value made only of spaces counts as
            /// loaded.
            /// </summary>
            public string M_2DVT_CK
            {
                get
                {
                    if (_2dvt_ck != "")
                        return _2dvt_ck;
                    else
                    {
                        _2dvt_ck = Sys.Option["M_2DVT_CK"].ToString();
                        return _2dvt_ck;
                    }
                }
            }
            /// <summary>
            /// Raw option text, cached until the object is discarded because Reset does not clear
            /// _cdkh13.
            /// </summary>
            public string M_CDKH13
            {
                get
                {
                    if (_cdkh13 != "")
                        return _cdkh13;
                    else
                    {
                        _cdkh13 = Sys.Option["M_CDKH13"].ToString();
                        return _cdkh13;
                    }
                }
            }
            /// <summary>
            /// M_IP_SL and the other M_IP_* getters that follow return the raw option text
            /// untrimmed, each with its own cache. All of them except M_IP_TIEN_NT are cleared by
            /// Reset.
            /// </summary>
            public string M_IP_SL
            {
                get
                {
                    if (_ip_sl != "")
                        return _ip_sl;
                    else
                    {
                        _ip_sl = Sys.Option["M_IP_SL"].ToString();
                        return _ip_sl;
                    }
                }
            }
            public string M_IP_TIEN_NT
            {
                get
                {
                    if (_ip_tien_nt != "")
                        return _ip_tien_nt;
                    else
                    {
                        _ip_tien_nt = Sys.Option["M_IP_TIEN_NT"].ToString();
                        return _ip_tien_nt;
                    }
                }
            }

            public string M_IP_TIEN
            {
                get
                {
                    if (_ip_tien != "")
                        return _ip_tien;
                    else
                    {
                        _ip_tien = Sys.Option["M_IP_TIEN"].ToString();
                        return _ip_tien;
                    }
                }
            }

            public string M_IP_GIA_NT
            {
                get
                {
                    if (_ip_gia_nt != "")
                        return _ip_gia_nt;
                    else
                    {
                        _ip_gia_nt = Sys.Option["M_IP_GIA_NT"].ToString();
                        return _ip_gia_nt;
                    }
                }
            }

            public string M_IP_GIA
            {
                get
                {
                    if (_ip_gia != "")
                        return _ip_gia;
                    else
                    {
                        _ip_gia = Sys.Option["M_IP_GIA"].ToString();
                        return _ip_gia;
                    }
                }
            }

            public string M_IP_TY_GIA
            {
                get
                {
                    if (_ip_ty_gia != "")
                        return _ip_ty_gia;
                    else
                    {
                        _ip_ty_gia = Sys.Option["M_IP_TY_GIA"].ToString();
                        return _ip_ty_gia;
                    }
                }
            }

            /// <summary>
            /// M_READ_NUM_4 is cleared by Reset, while M_READ_NUM further down is not.
            /// </summary>
            public string M_READ_NUM_4
            {
                get
                {
                    if (_read_num_4 != "")
                        return _read_num_4;
                    else
                    {
                        _read_num_4 = Sys.Option["M_READ_NUM_4"].ToString();
                        return _read_num_4;
                    }
                }
            }

            /// <summary>
            /// Untrimmed and cleared by Reset; an empty option is looked up again on each read.
            /// </summary>
            public string M_CHK_DAU_PHAY
            {
                get
                {
                    if (_chk_dau_phay != "")
                        return _chk_dau_phay;
                    else
                    {
                        _chk_dau_phay = Sys.Option["M_CHK_DAU_PHAY"].ToString();
                        return _chk_dau_phay;
                    }
                }
            }

            /// <summary>
            /// M_DD_LINK_CK, M_BRW_MAXIMIZE and M_CHK_DATE_YN keep their cached text through Reset.
            /// </summary>
            public string M_DD_LINK_CK
            {
                get
                {
                    if (_dd_link_ck != "")
                        return _dd_link_ck;
                    else
                    {
                        _dd_link_ck = Sys.Option["M_DD_LINK_CK"].ToString();
                        return _dd_link_ck;
                    }
                }
            }

            public string M_BRW_MAXIMIZE // phóng to browser
            {
                get
                {
                    if (_brw_maximize != "")
                        return _brw_maximize;
                    else
                    {
                        _brw_maximize = Sys.Option["M_BRW_MAXIMIZE"].ToString();
                        return _brw_maximize;
                    }
                }
            }

            public string M_CHK_DATE_YN
            {
                get
                {
                    if (_chk_date_yn != "")
                        return _chk_date_yn;
                    else
                    {
                        _chk_date_yn = Sys.Option["M_CHK_DATE_YN"].ToString();
                        return _chk_date_yn;
                    }
                }
            }

            public string M_READ_NUM
            {
                get
                {
                    if (_read_num != "")
                        return _read_num;
                    else
                    {
                        _read_num = Sys.Option["M_READ_NUM"].ToString();
                        return _read_num;
                    }
                }
            }

            /// <summary>
            /// Read through Sys.Option and cleared by Reset, so it is fetched again after a reset.
            /// </summary>
            public string M_WS_ID // ws_id
            {
                get
                {
                    if (_ws_id != "")
                        return _ws_id;
                    else
                    {
                        _ws_id = Sys.Option["M_WS_ID"].ToString();
                        return _ws_id;
                    }
                }
            }

            public string M_IN_HOI_CK
            {
                get
                {
                    if (_in_hoi_ck != "")
                        return _in_hoi_ck;
                    else
                    {
                        _in_hoi_ck = Sys.Option["M_IN_HOI_CK"].ToString();
                        return _in_hoi_ck;
                    }
                }
            }
            /// <summary>
            /// M_AUTO_LIST_NUM and M_KIEU_SO_AM are untrimmed and both cleared by Reset.
            /// </summary>
            public string M_AUTO_LIST_NUM
            {
                get
                {
                    if (_auto_list_num != "")
                        return _auto_list_num;
                    else
                    {
                        _auto_list_num = Sys.Option["M_AUTO_LIST_NUM"].ToString();
                        return _auto_list_num;
                    }
                }
            }
            public string M_KIEU_SO_AM
            {
                get
                {
                    if (_kieu_so_am != "")
                        return _kieu_so_am;
                    else
                    {
                        _kieu_so_am = Sys.Option["M_KIEU_SO_AM"].ToString();
                        return _kieu_so_am;
                    }
                }
            }
            /// <summary>
            /// Raw, untrimmed text; this cache is kept through Reset.
            /// </summary>
            public string M_VISIBLE_GROUP
            // CÓ hay không hiện dòng chi tiết tổng hợp theo nhóm vt?
            {
                get
                {
                    if (_visible_group != "")
                        return _visible_group;
                    else
                    {
                        _visible_group = Sys.Option["M_VISIBLE_GROUP"].ToString();
                        return _visible_group;
                    }
                }
            }
            public string M_MAU_TT_QD
            // Mau Thong tu
            {
                get
                {
                    if (_mau_tt_qd != "")
                        return _mau_tt_qd;
                    else
                    {
                        _mau_tt_qd = Sys.Option["M_MAU_TT_QD"].ToString();
                        return _mau_tt_qd;
                    }
                }
            }

            /// <summary>
            /// M_TT_AD_HDDT and M_CHK_TON_VT are cleared by Reset; M_CHK_TON_MIN below is not.
            /// </summary>
            public string M_TT_AD_HDDT
            {
                get
                {
                    if (_tt_ad_hddt != "")
                        return _tt_ad_hddt;
                    else
                    {
                        _tt_ad_hddt = Sys.Option["M_TT_AD_HDDT"].ToString();
                        return _tt_ad_hddt;
                    }
                }
            }
            public string M_CHK_TON_VT
            {
                get
                {
                    if (_chk_ton_vt != "")
                        return _chk_ton_vt;
                    else
                    {
                        _chk_ton_vt = Sys.Option["M_CHK_TON_VT"].ToString();
                        return _chk_ton_vt;
                    }
                }
            }

            public string M_CHK_TON_MIN
            {
                get
                {
                    if (_chk_ton_min != "")
                        return _chk_ton_min;
                    else
                    {
                        _chk_ton_min = Sys.Option["M_CHK_TON_MIN"].ToString();
                        return _chk_ton_min;
                    }
                }
            }

            /// <summary>
            /// Untrimmed, unlike M_MA_NT0 and M_CUC_THUE; cleared by Reset.
            /// </summary>
            public string M_MA_THUE
            {
                get
                {
                    if (_ma_thue != "")
                        return _ma_thue;
                    else
                    {
                        _ma_thue = Sys.Option["M_MA_THUE"].ToString();
                        return _ma_thue;
                    }
                }
            }

            /// <summary>
            /// _phone keeps its cached value through Reset.
            /// </summary>
            public string M_PHONE
            {
                get
                {
                    if (_phone != "")
                        return _phone;
                    else
                    {
                        _phone = Sys.Option["M_PHONE"].ToString();
                        return _phone;
                    }
                }
            }

            /// <summary>
            /// Untrimmed and cleared by Reset; an empty option is fetched again on each read.
            /// </summary>
            public string M_GIA_TB_NT // tính giá trung bình
            {
                get
                {
                    if (_gia_tb_nt != "")
                        return _gia_tb_nt;
                    else
                    {
                        _gia_tb_nt = Sys.Option["M_GIA_TB_NT"].ToString();
                        return _gia_tb_nt;

                    }
                }
            }

            /// <summary>
            /// An empty option is cached as "0", so after one read this getter never returns empty
            /// and does not call the store again until Reset. With nothing stored it gives "0", and
            /// "1" gives "1".
            /// </summary>
            public string M_SD_HDDT
            {
                get
                {
                    if (_sd_hddt != "")
                        return _sd_hddt;
                    else
                    {
                        _sd_hddt = Sys.Option["M_SD_HDDT"].ToString();
                        if (_sd_hddt.Equals(string.Empty)) _sd_hddt = "0";
                        return _sd_hddt;

                    }
                }
            }

            /// <summary>
            /// Same empty-to-"0" default as M_SD_HDDT, with its own cache, also cleared by Reset.
            /// </summary>
            public string M_SD_TOKEN
            {
                get
                {
                    if (_sd_token != "")
                        return _sd_token;
                    else
                    {
                        _sd_token = Sys.Option["M_SD_TOKEN"].ToString();
                        if (_sd_token.Equals(string.Empty)) _sd_token = "0";
                        return _sd_token;
                    }
                }
            }

            /// <summary>
            /// From here on, the string options are untrimmed and each is cleared by Reset, so
            /// their values are fetched again after a reset.
            /// </summary>
            public string M_AP_PX_CT
            {
                get
                {
                    if (_ap_px_ct != "")
                        return _ap_px_ct;
                    else
                    {
                        _ap_px_ct = Sys.Option["M_AP_PX_CT"].ToString();
                        return _ap_px_ct;
                    }
                }
            }

            public string M_AP_PX
            {
                get
                {
                    _ip_tien_nt = "";
                    if (_ap_px != "")
                        return _ap_px;
                    else
                    {
                        _ap_px = Sys.Option["M_AP_PX"].ToString();
                        return _ap_px;
                    }
                }
            }

            public string M_TALBEMEX_CL_CK
            {
                get
                {
                    if (_talbemex_cl_ck != "")
                        return _talbemex_cl_ck;
                    else
                    {
                        _talbemex_cl_ck = Sys.Option["M_TALBEMEX_CL_CK"].ToString();
                        return _talbemex_cl_ck;
                    }
                }
            }

            public string M_MUTI_TAX_HDDT
            {
                get
                {
                    if (_muti_tax_hddt != "")
                        return _muti_tax_hddt;
                    else
                    {
                        _muti_tax_hddt = Sys.Option["M_MUTI_TAX_HDDT"].ToString();
                        return _muti_tax_hddt;
                    }
                }
            }

            public string M_TK_TK_VT		// tk tinh gia ton
            {
                get
                {
                    if (_tk_tk_vt != "")
                        return _tk_tk_vt;
                    else
                    {
                        _tk_tk_vt = Sys.Option["M_TK_TK_VT"].ToString();
                        return _tk_tk_vt;
                    }
                }
            }

            /// <summary>
            /// M_TON_KHO13 and M_TON_KHO13_2DVT read different options and keep separate caches.
            /// </summary>
            public string M_TON_KHO13
            {
                get
                {
                    if (_ton_kho13 != "")
                        return _ton_kho13;
                    else
                    {
                        _ton_kho13 = Sys.Option["M_TON_KHO13"].ToString();
                        return _ton_kho13;
                    }
                }
            }
            public string M_TON_KHO13_2DVT
            {
                get
                {
                    if (_ton_kho13_2dvt != "")
                        return _ton_kho13_2dvt;
                    else
                    {
                        _ton_kho13_2dvt = Sys.Option["M_TON_KHO13_2DVT"].ToString();
                        return _ton_kho13_2dvt;
                    }
                }
            }

            public string M_MST_CHECK
            {
                get
                {
                    if (_mst_check != "")
                        return _mst_check;
                    else
                    {
                        _mst_check = Sys.Option["M_MST_CHECK"].ToString();
                        return _mst_check;
                    }
                }
            }
            /// <summary>
            /// Parsed with DateTime.Parse under the current culture. If reading or parsing fails,
            /// the exception is discarded, the cache stays null and default(DateTime), i.e.
            /// DateTime.MinValue, is returned, so the parse is tried again on every later read.
            /// </summary>
            public DateTime M_NGAY_GIA_PX
            {
                get
                {
                    if (_ngay_gia_px != null)
                        return _ngay_gia_px.Value;
                    else
                    {
                        try
                        {
                            _ngay_gia_px = DateTime.Parse(Sys.Option["M_NGAY_GIA_PX"].ToString());
                        }
                        catch (Exception ex)
                        {
                        }
                        return _ngay_gia_px.GetValueOrDefault();
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Stateless helper; its only inputs besides the arguments are the cached
        /// Sys.Option.M_LOOKUP_TYPE and Sys.Var.M_SEARCH.
        /// </summary>
        public sealed class Func
        {
            /// <summary>
            /// Returns a parenthesised SQL-style condition made of LIKE tests on searchfields, with
            /// searchtype choosing the match mode. Field names are inserted exactly as given, and
            /// the key is embedded in N'...' Unicode literals.
            /// </summary>
            public static string GetLookupFilter(string searchtype, string searchkey, string[] searchfields)
            {
                // A null or empty key gives 1=1, which is true for every row, so nothing is
                // filtered out. This check runs before separators are replaced, so a key made only
                // of separators is not treated as empty.
                if (string.IsNullOrEmpty(searchkey)) return "1=1";
                // Doubling single quotes keeps the key inside the N'...' literal: it's becomes
                // it''s.
                searchkey = searchkey.Replace("'", "''");
                if (Sys.Option.M_LOOKUP_TYPE.Equals("2"))
                {
                    // When the lookup type is exactly "2", the key passes through
                    // ControlFunction.Cat_Dau before matching.
                    searchkey = ControlLib.ControlFunction.Cat_Dau(searchkey);
                }
                // Every non-space character of M_SEARCH is a separator and becomes a space in the
                // key. With M_SEARCH ",;" the key "ab,cd;e" becomes "ab cd e". While SysObj is
                // null, M_SEARCH is empty and nothing is replaced.
                string search = Sys.Var.M_SEARCH;
                search = search.Replace(" ", "");
                for (int i = 0; i < search.Length; i++)
                    searchkey = searchkey.Replace(search[i].ToString().Trim(), " ");

                string filter = "";
                string[] searchkeywords = new string[] { };
                // Modes 3 and 4 split the key on single spaces. Two separators in a row give an
                // empty keyword, which still produces a LIKE test. Other modes keep the whole key
                // as one keyword.
                switch (searchtype)
                {
                    case "3":
                    case "4":
                        searchkeywords = searchkey.Split(' ');
                        break;
                    default:
                        searchkeywords = new string[] { searchkey };
                        break;
                }
                switch (searchtype)
                {
                    // Mode 1: the key starts the field or starts any word after a space in it, and
                    // the fields are ORed. For fields ma and ten with key abc: (ma LIKE N'abc%' OR
                    // ma LIKE N'% abc%') OR (ten LIKE N'abc%' OR ten LIKE N'% abc%').
                    case "1":
                        filter = String.Join(" OR ", searchfields.Select(a => String.Format(@"({0} LIKE N'{1}%' OR {0} LIKE N'% {1}%')", a, searchkey)).ToArray());
                        break;
                    // Mode 2: the whole key may appear anywhere in any field, e.g. ma LIKE
                    // N'%abc%'.
                    case "2":
                        filter = String.Join(" OR ", searchfields.Select(a => String.Format(@"{0} LIKE N'%{1}%'", a, searchkey)).ToArray());
                        break;
                    // Mode 3: within one field, every keyword must start the field or a word in it
                    // (AND), and a match in any one field is enough (OR). Key "ab cd" on ten gives
                    // (ten LIKE N'ab%' OR ten LIKE N'% ab%') AND (ten LIKE N'cd%' OR ten LIKE N'%
                    // cd%').
                    case "3":
                        filter = String.Join(" OR ", searchfields.Select(a => String.Join(" AND ", searchkeywords.Select(b => String.Format(@"({0} LIKE N'{1}%' OR {0} LIKE N'% {1}%')", a, b)).ToArray())).ToArray());
                        break;
                    // Mode 4: every keyword must appear somewhere in the same field, in any order.
                    case "4":
                        filter = String.Join(" OR ", searchfields.Select(a => String.Join(" AND ", searchkeywords.Select(b => String.Format(@"{0} LIKE N'%{1}%'", a, b)).ToArray())).ToArray());
                        break;
                    // Any other searchtype, including null, is a plain prefix match of the whole
                    // key on any field.
                    default:
                        filter = String.Join(" OR ", searchfields.Select(a => String.Join(" OR ", searchkeywords.Select(b => String.Format(@"{0} LIKE N'{1}%'", a, b)).ToArray())).ToArray());
                        break;
                }
                // The outer parentheses keep the ORs grouped when the caller joins this with other
                // conditions. An empty searchfields array gives "()".
                filter = "(" + filter + ")";
                return filter;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using SysLib;

namespace JalroTra
{
    /// <summary>
    /// The company's registration (Sys.Reg, RegInfo.LoadReginfo) and the copy/paste setting, the
    /// v5 twins of DalnoLio.Sys.RegInfo and DalnoLio.Sys.Sysvar.M_COPY_PASTE.
    /// </summary>
    public sealed partial class Sys
    {
        private static RegInfo _reg = new RegInfo();

        /// <summary>
        /// The registered company details, read from StartupBase.SysObj.
        /// </summary>
        public static RegInfo Reg
        {
            get { return _reg; }
        }

        public partial class Sysvar
        {
            /// <summary>
            /// Copy and paste of grid cells (M_COPY_PASTE of sysvar): "0" off, "1" copy only,
            /// "2" (the default when blank) copy and paste.
            /// </summary>
            public string M_COPY_PASTE
            {
                get
                {
                    if (StartupBase.SysObj == null) return "2";
                    string value = Convert.ToString(this["M_COPY_PASTE"]).Trim();
                    return value == "" ? "2" : value;
                }
            }
        }

        /// <summary>
        /// The registration table of the program and of each unit. Rows are read by position: row 0
        /// the company name, 2 its English name, 4 and 6 the addresses, 12 "true" when registered.
        /// Values are kept until the module is given another SysObject.
        /// </summary>
        public sealed class RegInfo
        {
            private readonly Dictionary<string, DataTable> list = new Dictionary<string, DataTable>();
            private object _owner;
            private string _ten_cty = "";
            private string _ten_cty2 = "";
            private string _dia_chi = "";
            private string _dia_chi2 = "";
            private bool? _demo;

            internal RegInfo()
            {
            }

            internal void Reset()
            {
                _ten_cty = "";
                _ten_cty2 = "";
                _dia_chi = "";
                _dia_chi2 = "";
                _demo = null;
                list.Clear();
            }

            /// <summary>
            /// The registration table, or null when there is no SysObject. A new SysObject drops what
            /// was read from the last one.
            /// </summary>
            private DataTable Info()
            {
                SysObject sysObj = StartupBase.SysObj;
                if (!ReferenceEquals(sysObj, _owner))
                {
                    Reset();
                    _owner = sysObj;
                }
                return sysObj == null ? null : sysObj.GetRegInfo();
            }

            private static bool IsRegistered(DataTable info)
            {
                return info != null && info.Rows.Count > 12 && info.Rows[12]["content"].ToString().ToUpper().Equals("TRUE");
            }

            private string Read(ref string cache, int row, string unregistered)
            {
                if (cache != "" && ReferenceEquals(StartupBase.SysObj, _owner)) return cache;
                DataTable info = Info();
                if (StartupBase.SysObj == null) return "";
                if (!IsRegistered(info)) return unregistered;
                cache = info.Rows[row]["content"].ToString().Trim();
                return cache;
            }

            public string M_TEN_CTY
            {
                get { return Read(ref _ten_cty, 0, "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN"); }
            }

            public string M_TEN_CTY2
            {
                get { return Read(ref _ten_cty2, 2, "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN"); }
            }

            public string M_DIA_CHI
            {
                get { return Read(ref _dia_chi, 4, "LIÊN HỆ VỚI ORBIS ĐỂ BIẾT THÊM CHI TIẾT"); }
            }

            public string M_DIA_CHI2
            {
                get { return Read(ref _dia_chi2, 6, "LIÊN HỆ VỚI ORBIS ĐỂ BIẾT THÊM CHI TIẾT"); }
            }

            /// <summary>
            /// True unless the registration table says the program is registered (also true with no
            /// SysObject).
            /// </summary>
            public bool IsDemo
            {
                get
                {
                    if (_demo != null && ReferenceEquals(StartupBase.SysObj, _owner)) return _demo.Value;
                    DataTable info = Info();
                    if (StartupBase.SysObj == null || !IsRegistered(info)) return true;
                    _demo = false;
                    return false;
                }
            }

            /// <summary>
            /// The registration table of a unit (cached by upper-case code); null for an empty code,
            /// with no SysObject, or when the unit has none.
            /// </summary>
            public DataTable GetRegInfoOf(string ma_dvcs)
            {
                if (string.IsNullOrEmpty(ma_dvcs)) return null;
                Info();
                if (StartupBase.SysObj == null) return null;
                ma_dvcs = ma_dvcs.ToUpper();
                DataTable info;
                if (list.TryGetValue(ma_dvcs, out info)) return info;
                info = StartupBase.SysObj.GetRegInfoOf(ma_dvcs);
                if (info == null) return null;
                list.Add(ma_dvcs, info);
                return info;
            }

            /// <summary>
            /// Whether the licence is held by unit (licence state 1); false on any error.
            /// </summary>
            public bool IsLicByUnit()
            {
                try
                {
                    return StartupBase.SysObj.GetLicState() == 1;
                }
                catch (Exception) { }
                return false;
            }

            /// <summary>
            /// The company details for documents of a unit: the program's registration when the
            /// licence is not by unit or no unit is given; otherwise the unit's registration table
            /// (the unregistered notice when it has none or it is not registered), with the unit's own
            /// phone, bank, e-mail, web and signatory names where dmdvcs holds them.
            /// </summary>
            public static ComInfo LoadReginfo(string ma_dvcs)
            {
                if (!Sys.Reg.IsLicByUnit())
                    return ComInfo.FromDef();
                if (string.IsNullOrEmpty(ma_dvcs))
                    return ComInfo.FromDef();
                DataTable table = Sys.Reg.GetRegInfoOf(ma_dvcs);
                if (table == null) return ComInfo.FromNone();
                return ComInfo.FromTable(table, ma_dvcs);
            }
        }
    }
}

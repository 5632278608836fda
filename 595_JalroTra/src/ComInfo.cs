using System;
using System.Data;

namespace JalroTra
{
    /// <summary>
    /// The company details printed on documents (names, addresses, tax code, bank, signatories),
    /// the v5 twin of DalnoLio.ComInfo. A value type whose fields only the factories below set;
    /// Sys.RegInfo.LoadReginfo chooses among them.
    /// </summary>
    public struct ComInfo
    {
        public string M_TEN_CTY { get; private set; }
        public string M_TEN_CTY2 { get; private set; }
        public string M_DIA_CHI { get; private set; }
        public string M_DIA_CHI2 { get; private set; }
        public string M_MA_THUE { get; private set; }
        public string M_TK_NH { get; private set; }
        public string M_NH { get; private set; }
        public string M_PHONE { get; private set; }
        public string M_EMAIL { get; private set; }
        public string M_WEB { get; private set; }
        public string M_TEN_KTT { get; private set; }
        public string M_TEN_KTT2 { get; private set; }
        public string M_TEN_GD { get; private set; }
        public string M_TEN_GD2 { get; private set; }
        public string M_THU_QUY { get; private set; }
        public string M_THU_QUY2 { get; private set; }
        public string M_THU_KHO { get; private set; }
        public string M_THU_KHO2 { get; private set; }
        public bool IsDemo { get; private set; }

        private static string Opt(string name)
        {
            return Convert.ToString(Sys.Option[name]);
        }

        /// <summary>
        /// The program's registration and the user options.
        /// </summary>
        internal static ComInfo FromDef()
        {
            return new ComInfo
            {
                M_TEN_CTY = Sys.Reg.M_TEN_CTY,
                M_TEN_CTY2 = Sys.Reg.M_TEN_CTY2,
                M_DIA_CHI = Sys.Reg.M_DIA_CHI,
                M_DIA_CHI2 = Sys.Reg.M_DIA_CHI2,
                M_MA_THUE = Sys.Option.M_MA_THUE,
                M_PHONE = Sys.Option.M_PHONE,
                M_TK_NH = Sys.Option.M_TK_NH,
                M_NH = Opt("M_NH"),
                M_EMAIL = Opt("M_EMAIL"),
                M_WEB = Opt("M_WEB"),
                M_TEN_KTT = Opt("M_TEN_KTT"),
                M_TEN_KTT2 = Opt("M_TEN_KTT2"),
                M_TEN_GD = Opt("M_TEN_GD"),
                M_TEN_GD2 = Opt("M_TEN_GD2"),
                M_THU_QUY = Opt("M_THU_QUY"),
                M_THU_QUY2 = Opt("M_THU_QUY2"),
                M_THU_KHO = Opt("M_THU_KHO"),
                M_THU_KHO2 = Opt("M_THU_KHO2"),
                IsDemo = Sys.Reg.IsDemo
            };
        }

        /// <summary>
        /// The unregistered notice in place of the company names and addresses; always demo.
        /// </summary>
        internal static ComInfo FromNone()
        {
            ComInfo obj = FromDef();
            obj.M_TEN_CTY = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN";
            obj.M_TEN_CTY2 = "UNREGISTERED VERSION";
            obj.M_DIA_CHI = "Liên hệ với Northwind để biết thêm chi tiết";
            obj.M_DIA_CHI2 = "Liên hệ với Northwind để biết thêm chi tiết";
            obj.M_MA_THUE = Sys.Option.M_MA_THUE;
            obj.IsDemo = true;
            return obj;
        }

        private static string Content(DataTable tbl, int row)
        {
            return row < tbl.Rows.Count ? tbl.Rows[row]["content"].ToString().Trim() : "";
        }

        /// <summary>
        /// A unit's registration table, read by row position: 0 and 2 the names, 4 and 6 the
        /// addresses, 12 "true" when registered (else the unregistered notice), 22 the tax code, 26
        /// a link whose "[NOMST]" marker leaves the tax code blank. The unit's own details (dmdvcs)
        /// then override phone, bank, e-mail, web and signatories.
        /// </summary>
        internal static ComInfo FromTable(DataTable tbl, string ma_dvcs)
        {
            if (tbl == null || !Content(tbl, 12).ToUpper().Equals("TRUE"))
                return FromNone();

            ComInfo obj = FromDef();
            obj.M_TEN_CTY = Content(tbl, 0);
            obj.M_TEN_CTY2 = Content(tbl, 2);
            obj.M_DIA_CHI = Content(tbl, 4);
            obj.M_DIA_CHI2 = Content(tbl, 6);
            obj.M_MA_THUE = Content(tbl, 22);
            if (Content(tbl, 26).Contains("[NOMST]"))
                obj.M_MA_THUE = "";
            obj.IsDemo = false;
            return LoadInfoByUnit(obj, ma_dvcs);
        }

        /// <summary>
        /// Only phone, bank, e-mail, web and signatory names are taken from the unit, where it has
        /// them; with no row for the unit the details are returned unchanged.
        /// </summary>
        private static ComInfo LoadInfoByUnit(ComInfo reg, string ma_dvcs)
        {
            try
            {
                DataTable inf = StartupBase.SysObj.GetInfoByUnit(ma_dvcs);
                if (inf == null || inf.Rows.Count == 0)
                    return reg;
                DataRow r = inf.Rows[0];
                reg.M_PHONE = GetStr(r, "dien_thoai", reg.M_PHONE);
                reg.M_TK_NH = GetStr(r, "tk_nh", reg.M_TK_NH);
                reg.M_NH = GetStr(r, "ten_nh", reg.M_NH);
                reg.M_EMAIL = GetStr(r, "e_mail", reg.M_EMAIL);
                reg.M_WEB = GetStr(r, "web_site", reg.M_WEB);
                reg.M_TEN_KTT = GetStr(r, "ho_ten_ktt", reg.M_TEN_KTT);
                reg.M_TEN_KTT2 = GetStr(r, "ho_ten_ktt2", reg.M_TEN_KTT2);
                reg.M_TEN_GD = GetStr(r, "ho_ten_giamdoc", reg.M_TEN_GD);
                reg.M_TEN_GD2 = GetStr(r, "ho_ten_giamdoc2", reg.M_TEN_GD2);
                reg.M_THU_QUY = GetStr(r, "ho_ten_thuquy", reg.M_THU_QUY);
                reg.M_THU_QUY2 = GetStr(r, "ho_ten_thuquy2", reg.M_THU_QUY2);
                reg.M_THU_KHO = GetStr(r, "ho_ten_thukho", reg.M_THU_KHO);
                reg.M_THU_KHO2 = GetStr(r, "ho_ten_thukho2", reg.M_THU_KHO2);
            }
            catch (Exception) { }
            return reg;
        }

        /// <summary>
        /// A missing column or a blank value falls back to defval.
        /// </summary>
        private static string GetStr(DataRow r, string colname, string defval)
        {
            if (!r.Table.Columns.Contains(colname)) return defval;
            string str = r[colname].ToString().Trim();
            return str != "" ? str : defval;
        }
    }
}

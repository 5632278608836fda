/*
 * Assembles a snapshot of company text fields, starting from defaults read from Sys.Reg and
 * Sys.Option. FromTable checks a flag row in a supplied table. If the table is null or the flag is
 * not set, it falls back to FromNone, which keeps the defaults but puts fixed unregistered-version
 * text in the name and address fields and marks the result as demo. Otherwise, chosen table rows
 * overwrite the name, address and tax fields, and per-unit values for ma_dvcs are layered on top.
 * Each of those fields keeps its previous value when the unit data has nothing for it.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;

namespace DalnoLio
{
    /// <summary>
    /// Because this is a struct, each factory returns a copy, so a helper that changes fields must
    /// return the changed value, as LoadInfoByUnit does.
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
        /// <summary>
        /// FromDef copies this from Sys.Reg.IsDemo, FromNone forces it to true and FromTable sets
        /// it to false.
        /// </summary>
        public bool IsDemo { get; private set; }

        /// <summary>
        /// This is the base layer for the other factories; each field comes straight from Sys.Reg
        /// or Sys.Option, with no trimming or fallback.
        /// </summary>
        static internal ComInfo FromDef()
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
                M_NH = Sys.Option["M_NH"].ToString(),
                M_EMAIL = Sys.Option["M_EMAIL"].ToString(),
                M_WEB = Sys.Option["M_WEB"].ToString(),
                M_TEN_KTT = Sys.Option["M_TEN_KTT"].ToString(),
                M_TEN_KTT2 = Sys.Option["M_TEN_KTT2"].ToString(),
                M_TEN_GD = Sys.Option["M_TEN_GD"].ToString(),
                M_TEN_GD2 = Sys.Option["M_TEN_GD2"].ToString(),
                M_THU_QUY = Sys.Option["M_THU_QUY"].ToString(),
                M_THU_QUY2 = Sys.Option["M_THU_QUY2"].ToString(),
                M_THU_KHO = Sys.Option["M_THU_KHO"].ToString(),
                M_THU_KHO2 = Sys.Option["M_THU_KHO2"].ToString(),
                IsDemo = Sys.Reg.IsDemo
            };
        }

        static internal ComInfo FromNone()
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

        static internal ComInfo FromTable(DataTable tbl, string ma_dvcs)
        {
            // The flag is compared case-insensitively, so "true" also passes, while any other text
            // yields the unregistered result. The rows are read by fixed position, so the table
            // needs at least 13 rows for this check and 27 for the reads below.
            if (tbl == null ||
                !tbl.Rows[12]["content"].ToString().ToUpper().Equals("TRUE")
                )
                return FromNone();

            ComInfo obj = FromDef();
            obj.M_TEN_CTY = tbl.Rows[0]["content"].ToString().Trim()  ;
            obj.M_TEN_CTY2 = tbl.Rows[2]["content"].ToString().Trim();
            obj.M_DIA_CHI = tbl.Rows[4]["content"].ToString().Trim();
            obj.M_DIA_CHI2 = tbl.Rows[6]["content"].ToString().Trim();
            obj.M_MA_THUE = tbl.Rows[22]["content"].ToString().Trim();
            string v_link = tbl.Rows[26]["content"].ToString().Trim();

            // A marker in row 26 suppresses the tax field. For example, "x[NOMST]" empties
            // M_MA_THUE even when row 22 held a value; the match is case-sensitive.
            if (v_link.Contains("[NOMST]"))
                obj.M_MA_THUE = "";
       
            obj.IsDemo = false;

            // Unit values are applied last, so they override the Sys.Option defaults, but they
            // never touch the name, address or tax fields taken from the table.
            return LoadInfoByUnit(obj, ma_dvcs);
        }

        private static ComInfo LoadInfoByUnit(ComInfo reg, string ma_dvcs)
        {
            try
            {
                DataTable _inf = StartupBase.SysObj.GetInfoByUnit(ma_dvcs);

                // Only the first row of the unit table is used; a null or empty result returns reg
                // unchanged.
                if (_inf == null || _inf.Rows.Count == 0)
                    return reg;

                DataRow r = _inf.Rows[0];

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
            catch { }
            // If any step throws, the empty catch swallows it, and fields assigned before the
            // failure stay in reg, so the result can be partly updated.
            return reg;
        }

        /// <summary>
        /// Returns the trimmed column value, or defval when the value is blank or reading the
        /// column throws, as for a missing column. For example, "  0901 " gives "0901", while "   "
        /// gives defval.
        /// </summary>
        private static string GetStr(DataRow r, string colname, string defval)
        {
            try
            {
                string str = "";

                str = r[colname].ToString().Trim();

                if (str != "")
                    return str;

            }
            catch { }
            return defval;
        }
    }
}

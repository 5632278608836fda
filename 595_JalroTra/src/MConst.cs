namespace JalroTra
{
    /// <summary>
    /// Names a voucher window reads by constant: the voucher tables' columns, the option keys and
    /// the language code (the same names its siblings write out as literals: "stt_rec", "ma_nt",
    /// Option["M_VIEW_CK"], M_LAN == "V" ...).
    /// </summary>
    public static class MConst
    {
        public const string FIELD_STT_REC = "stt_rec";
        public const string FIELD_MA_CT = "ma_ct";
        public const string FIELD_MA_GD = "ma_gd";
        public const string FIELD_MA_NT = "ma_nt";
        public const string FIELD_MA_QS = "ma_qs";
        public const string FIELD_NGAY_CT = "ngay_ct";
        public const string FIELD_NGAY_LCT = "ngay_lct";
        public const string FIELD_STT_REC0 = "stt_rec0";
        public const string FIELD_SO_CT = "so_ct";
        public const string FIELD_SO_CTTMP = "so_cttmp";
        public const string FIELD_TIEN = "tien";
        public const string FIELD_TIEN_NT = "tien_nt";
        public const string FIELD_TY_GIA = "ty_gia";

        public const string M_LAN = "M_LAN";
        public const string M_VIEW_CK = "M_VIEW_CK";

        /// <summary>The code of the Vietnamese language in M_LAN.</summary>
        public const string VIETNAMESE_CODE = "V";

        /// <summary>
        /// Which grid of a voucher the free-code fields are set up for
        /// (FreeCodeFieldLib.InitFreeCodeField's last argument): 1 the voucher's detail grid.
        /// </summary>
        public enum ObjectType
        {
            Vc = 1
        }
    }
}

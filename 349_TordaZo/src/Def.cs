namespace TordaZo
{
    /// <summary>
    /// The voucher column names ImexDV reads and writes, as constants: col_X is the column "X"
    /// (the other Imex classes and SeldaVia, the v4 twin of TordaZo, write the same names as
    /// literals).
    /// </summary>
    internal static class Def
    {
        public const string col_ck = "ck";
        public const string col_ck_nt = "ck_nt";
        public const string col_dia_chi_t = "dia_chi_t";
        public const string col_dien_giaii = "dien_giaii";
        public const string col_dvt = "dvt";
        public const string col_dvt_inv = "dvt_inv";
        public const string col_gia = "gia";
        public const string col_gia0 = "gia0";
        public const string col_gia_nt = "gia_nt";
        public const string col_han_tt = "han_tt";
        public const string col_hash_inv = "hash_inv";
        public const string col_is_tlphi = "is_tlphi";
        public const string col_kh_mau_hd = "kh_mau_hd";
        public const string col_loai_hd = "loai_hd";
        public const string col_ma_ct = "ma_ct";
        public const string col_ma_kh = "ma_kh";
        public const string col_ma_kh_t = "ma_kh_t";
        public const string col_ma_ms = "ma_ms";
        public const string col_ma_nt = "ma_nt";
        public const string col_ma_nx = "ma_nx";
        public const string col_ma_so_thue = "ma_so_thue";
        public const string col_ma_thck = "ma_thck";
        public const string col_ma_thue_i = "ma_thue_i";
        public const string col_mst_inv = "mst_inv";
        public const string col_mst_t = "mst_t";
        public const string col_ngay_ct = "ngay_ct";
        public const string col_ngay_ct0 = "ngay_ct0";
        public const string col_ngay_lct = "ngay_lct";
        public const string col_so_ct0 = "so_ct0";
        public const string col_so_luong = "so_luong";
        public const string col_so_seri0 = "so_seri0";
        public const string col_stt_rec = "stt_rec";
        public const string col_stt_rec0 = "stt_rec0";
        public const string col_t_ck = "t_ck";
        public const string col_t_ck_nt = "t_ck_nt";
        public const string col_t_thue = "t_thue";
        public const string col_t_thue_nt = "t_thue_nt";
        public const string col_t_tien = "t_tien";
        public const string col_t_tien_nt = "t_tien_nt";
        public const string col_tchat = "tchat";
        public const string col_ten_kh_inv = "ten_kh_inv";
        public const string col_ten_kh_t = "ten_kh_t";
        public const string col_ten_vt_inv = "ten_vt_inv";
        public const string col_ten_vt_t = "ten_vt_t";
        public const string col_thu_ho = "thu_ho";
        public const string col_thu_ho_nt = "thu_ho_nt";
        public const string col_thue = "thue";
        public const string col_thue_nt = "thue_nt";
        public const string col_thue_suat = "thue_suat";
        public const string col_thue_suati = "thue_suati";
        public const string col_tien = "tien";
        public const string col_tien_nt = "tien_nt";
        public const string col_tien_sau_ck = "tien_sau_ck";
        public const string col_tien_sau_ck_nt = "tien_sau_ck_nt";
        public const string col_tien_truoc_ck = "tien_truoc_ck";
        public const string col_tk_du = "tk_du";
        public const string col_tk_thue_i = "tk_thue_i";
        public const string col_tt = "tt";
        public const string col_tt_nt = "tt_nt";
        public const string col_ty_gia = "ty_gia";
        public const string col_ty_giaf = "ty_giaf";
    }

    /// <summary>
    /// The tables of a voucher data set by index: the master (header) table, the detail lines and
    /// the tax lines (present when the set has more than two tables). SeldaVia's ImexPNF/ImexHD5
    /// use the same tables as Tables[0], [1] and [2].
    /// </summary>
    internal enum Table
    {
        Master = 0,
        Dmvt = 1,
        Thue = 2
    }

    /// <summary>
    /// Message numbers shown through Ult.Msg. XuLyChuaXong is message 21, "Dữ liệu mẫu không hợp
    /// lệ!", which the other Imex classes (and SeldaVia's) show by its number.
    /// </summary>
    internal static class MsgProvider
    {
        public const int XuLyChuaXong = 21;
    }
}

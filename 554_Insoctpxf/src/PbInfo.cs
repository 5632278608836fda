namespace Insoctpxf
{
    /// <summary>
    /// The allocation filter handed to Apttpb.StartUp.Pb_tt (FrmInsoctpxf.KeyHandlers.cs btnSoHD_Click): the
    /// date range, account, customer and unit of the voucher being allocated, and the view title
    /// (after ARCTHD4's PbInfo).
    /// </summary>
    public class PbInfo : Apttpb.IPhanbo
    {
        public object M_NGAY_CT1 { get; set; }
        public object M_NGAY_CT2 { get; set; }
        public object M_TK { get; set; }
        public string Ma_kh { get; set; }
        public string Ma_Dvcs { get; set; }
        public string TitleView { get; set; }

        public PbInfo(object ngay_ct1, object ngay_ct2, object tk, string ma_kh, string ma_dvcs)
        {
            M_NGAY_CT1 = ngay_ct1;
            M_NGAY_CT2 = ngay_ct2;
            M_TK = tk;
            Ma_kh = ma_kh;
            Ma_Dvcs = ma_dvcs;
        }
    }
}

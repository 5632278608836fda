namespace Apttpb
{
    /// <summary>
    /// Allocation basis: by invoice (0) or by payment due date (1). HoaDon and ThanhToan, the
    /// names ApttpbView uses, are the same two values.
    /// </summary>
    public enum LoaiPb { Hoa_don = 0, Han_tt = 1, HoaDon = Hoa_don, ThanhToan = Han_tt }
    /// <summary>
    /// Filter values a caller reads from the dialog once it closes.
    /// </summary>
    public interface IPhanbo
    {
        object M_NGAY_CT1 { get; set; }
        object M_NGAY_CT2 { get; set; }
        object M_TK { get; set; }
        string Ma_kh { get; set; }
        string Ma_Dvcs { get; set; }
        string TitleView { get; set; }
    }
}

using SysLib;

namespace ArapLib
{
    /// <summary>
    /// Voucher header contract: rounding digits and exchange-rate settings first, then header
    /// fields. Stt_rec, Ma_ct and Ma_gd share their names with the IsTt arguments.
    /// </summary>
    public interface IPhValue
    {
        #region Khoi tao

        /// <summary>
        ///     Đối tượng SysObj hiện tại
        /// </summary>
        SysObject SysObj { get; }

        /// <summary>
        ///     Số lẻ hạch toán
        /// </summary>
        int M_Round { get; }

        /// <summary>
        ///     Số lẻ ngoại tệ
        /// </summary>
        int M_Round_nt { get; }

        /// <summary>
        ///     Làm tròn số lẻ tỗ giá
        /// </summary>
        int M_ROUND_TY_GIA { get; }

        /// <summary>
        ///      Kiểm tra nhập tyGia âm
        /// </summary>
        decimal Sua_tien { get; set; }

        /// <summary>
        ///      Kiểm tra nhập tỷ giá giá vốn
        /// </summary>
        decimal Sua_tggs { get; set; }

        /// <summary>
        ///      Tỷ giá hạch toán
        /// </summary>
        decimal Ty_gia { get; set; }

        /// <summary>
        ///      Tỷ giá giá vốn
        /// </summary>
        decimal Ty_gia_ht { get; set; }

        /// <summary>
        ///      Tỷ giá để fix lỗi lưu giá trị mặc định lấy theo tỷ giá ngoại tệ thì tỷ giá hạch toán bắt buộc phải bằng 1
        /// </summary>
        decimal Ty_giaf { get; set; }

        /// <summary>
        ///      Tỷ giá giá vốn để fix lỗi
        /// </summary>
        decimal Ty_gia_htf { get; set; }

        /// <summary>
        ///      Thể loại tỷ giá
        /// </summary>
        decimal mLoai_tg { get; set; }

        /// <summary>
        ///      Ngoại tệ hạch toán
        /// </summary>
        string M_Ma_nt0 { get; }

        #endregion

        System.DateTime Ngay_ct { get; set; }

        string Stt_rec { get; set; }
        string Ma_ct { get; set; }
        string Ma_gd { get; set; }
        string Ma_nt { get; set; }
        string Ma_kh { get; set; }
        string Ma_dvcs { get; set; }
        string Tk { get; set; }
        string So_ct { get; set; }

        /// <summary>
        /// Values come back as object. FDate.ToDate and FNum.ToDec turn null or DBNull into today's
        /// date or zero.
        /// </summary>
        object GetPhValue(string columnName);
        void SetPhValue(string columnName, object value);
        void UpdateChanged();
    }
}

/*
 * Two plain data holders with only string auto-properties and no logic: TaxInfo carries twelve
 * fields, from tenDorsarelTy to ngayCapNhap, and Authenticate carries username and password.
 */
namespace SmVoucherLib
{
    public class TaxInfo
    {
        public string tenDorsarelTy { get; set; }
        public string tenQuocTe { get; set; }
        public string tenVietTat { get; set; }
        public string maSoThue { get; set; }
        public string diaChi { get; set; }
        public string nguoiDaiDien { get; set; }
        public string dienThoai { get; set; }
        public string ngayHoatDong { get; set; }
        public string quanLyBoi { get; set; }
        public string loaiHinhDN { get; set; }
        public string tinhTrang { get; set; }
        public string ngayCapNhap { get; set; }
    }

    public class Authenticate
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}

/*
 * Plain data classes with no logic: one holds twelve string properties, the other a username and
 * password pair, all with public getters and setters and no validation.
 */
namespace LorlaNor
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

    /// <summary>
    /// Both values are held as ordinary strings, so nothing in this class hashes, masks or clears
    /// the password.
    /// </summary>
    public class Authenticate
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}

namespace SOCTQL1
{
    /// <summary>
    /// One invoice type offered by FrmArcthd1's invoice-type combo: its code (ma_hd, copied into
    /// kyhieu_hd) and its Vietnamese (ten_hd) and English (ten_hd2) names, shown through
    /// DisplayMemberPath = FrmArcthd1.Field_ten_hd. Written from those callers; no part holds it.
    /// </summary>
    public class HoaDon
    {
        public HoaDon(string ma_hd, string ten_hd, string ten_hd2)
        {
            this.ma_hd = ma_hd;
            this.ten_hd = ten_hd;
            this.ten_hd2 = ten_hd2;
        }

        public string ma_hd { get; private set; }
        public string ten_hd { get; private set; }
        public string ten_hd2 { get; private set; }
    }
}

namespace CALMEVIA
{
    /// <summary>
    /// E-invoice partners that CALMEVIA tests FA11Einvoice.EInfo.Partner against by name. Misa is
    /// partner 4 (enumNhaCungCap.BPhongDulieu): the twin library EVROTRO makes the same tests as
    /// EInfo.Partner == 4 (DieuchinhThueLoai4, UpdateDestroyInfo, CapnhatSttTinhchat4), and
    /// DestroyInfo keeps its record only for partner 4.
    /// </summary>
    internal static class Partner
    {
        public const int Misa = (int)FA11Einvoice.enumNhaCungCap.BPhongDulieu;
    }
}

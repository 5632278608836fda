namespace FA11Einvoice
{
    // E-invoice providers, by the code stored in dich_vu_hddt (EInfo.Partner). The numbers are
    // those of the provider switches in EInvoice: 1 VNPT, 2 ThaiSon, 3 the MInvoice class,
    // 4 FInvoice, 5 MInvoice2, 6 ThaiSon2, 7 SInvoice.
    public enum enumNhaCungCap
    {
        VNpt = 1,
        ThaiSon = 2,
        Bkav = 3,
        BPhongDulieu = 4,
        Minvoice = 5,
        ThaiSon2 = 6,
        ShihmaiTech = 7
    }
}

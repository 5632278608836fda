/*
 * Defines data-holding classes with only public auto-properties and no behaviour. They cover login
 * credentials and a returned token, invoice headers with nested line items, a result wrapper,
 * cancellation input and a wrapper around a single string payload. MInvData and MInvData2 carry
 * arrays of Datum, and each Datum carries Detail entries that in turn hold Datum1 lines. MInvData3
 * reaches Datum1 lines one level sooner, through Datum3. Nothing validates values, so null arrays,
 * null strings and zero numbers pass through unchanged.
 */
namespace FA11Einvoice
{
    public class LoginInfo
    {
        public string username { get; set; }
        public string password { get; set; }
        public string ma_dvcs { get; set; }
    }
    public class LoginResult
    {
        public string token { get; set; }
    }
    /// <summary>
    /// MInvData differs from MInvData2 only by the extra int editmode, which stays 0 when never
    /// set.
    /// </summary>
    public class MInvData { public int editmode { get; set; } public Datum[] data { get; set; } }
    public class MInvData2 { public Datum[] data { get; set; } }
    public class MInvData3 { public Datum3[] data { get; set; } }
    /// <summary>
    /// Amounts here are decimal, so they keep exact base-ten values. No code here checks that
    /// header totals match the sums of the line items.
    /// </summary>
    public class Datum
    {
        public string so_benh_an { get; set; }
        public string inv_originalId { get; set; }
        public string ngayvb { get; set; }
        public string inv_invoiceIssuedDate { get; set; }
        public string inv_invoiceSeries { get; set; }
        public string inv_invoiceNumber { get; set; }
        public string inv_currencyCode { get; set; }
        public decimal inv_exchangeRate { get; set; }
        public string inv_paymentMethodName { get; set; }
        public string inv_buyerDisplayName { get; set; }
        public string inv_buyerLegalName { get; set; }
        public string inv_buyerTaxCode { get; set; }
        public string inv_buyerAddressLine { get; set; }
        public string inv_buyerEmail { get; set; }
        public string inv_buyerBankAccount { get; set; }
        public string inv_buyerBankName { get; set; }
        public string amount_to_word { get; set; }
        public decimal inv_TotalAmount { get; set; }
        public decimal inv_discountAmount { get; set; }
        public decimal inv_vatAmount { get; set; }
        public decimal inv_TotalAmountWithoutVat { get; set; }
        public string lddnbo { get; set; }
        public string tnvchuyen { get; set; }
        public string ptvchuyen { get; set; }
        public string dckhoxuat { get; set; }
        public string dckhonhap { get; set; }
        public string sohopdong { get; set; }
        public string hvtnxhang { get; set; }
        public string ma_dt { get; set; }
        /// <summary>
        /// Each Detail wraps its own Datum1 array, so lines sit two arrays deep, as in
        /// data[i].details[j].data[k]; any of these arrays may be null.
        /// </summary>
        public Detail[] details { get; set; }
    }
    public class Datum3
    {
        public string inv_InvoiceAuth_id { get; set; }
        public string inv_invoiceIssuedDate { get; set; }
        public Datum1[] data { get; set; }
    }
    public class Detail
    {
        public Datum1[] data { get; set; }
    }
    public class Datum1
    {
        public string tchat { get; set; }
        public string stt_rec0 { get; set; }
        public string inv_itemCode { get; set; }
        public string inv_itemName { get; set; }
        public string inv_unitCode { get; set; }
        public decimal inv_quantity { get; set; }//số lượng
        public decimal inv_unitPrice { get; set; }//đơn giá
        public decimal inv_discountPercentage { get; set; }//tỷ lệ chiết khấu
        public decimal inv_discountAmount { get; set; }
        public decimal inv_TotalAmountWithoutVat { get; set; }
        /// <summary>
        /// ma_thue is typed decimal rather than string, so only a numeric value fits.
        /// </summary>
        public decimal ma_thue { get; set; }
        public decimal inv_vatAmount { get; set; }
        public decimal inv_TotalAmount { get; set; }
    }
    public class InvoiceInfo
    {
        public string code { get; set; }
        /// <summary>
        /// message is typed object, so it may hold any value, not only text.
        /// </summary>
        public object message { get; set; }
        public Data data { get; set; }
        public bool ok { get; set; }
    }
    public class Data
    {
        public string id { get; set; }
        public float shdon { get; set; }
        public string khieu { get; set; }
        public int is_tthdon { get; set; }
    }
    public class CancelInvoiceObj
    {
        public string inv_InvoiceAuth_id { get; set; }
        public string ngayvb { get; set; }
        public string ghi_chu { get; set; }
    }
    public class XMLInvoice
    {
        /// <summary>
        /// Same code and message shape as InvoiceInfo, but without the ok flag, and its payload is
        /// XMLData holding one string.
        /// </summary>
        public string code { get; set; }
        public object message { get; set; }
        public XMLData data { get; set; }
    }
    public class XMLData
    {
        public string data { get; set; }
    }
}

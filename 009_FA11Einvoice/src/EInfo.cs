using System.Data;

namespace FA11Einvoice
{
    /// <summary>
    /// The e-invoice account of the current unit. Callers set urlFastService, proxyServer and Unit,
    /// then Load the row returned by "EXEC inforConnectService @ma_dvcs"; the EInvoice actions take
    /// their arguments from these fields.
    /// </summary>
    public static class EInfo
    {
        public static int Partner = 0;
        public static string proxyServer = "";
        public static string urlService = "";
        public static string urlVNPT_Business = "";
        public static string urlPortalService = "";
        public static string urlFastService = "";
        public static string serviceUser = "";
        public static string servicePass = "";
        public static string username = "";
        public static string password = "";
        public static string CustomerID = "";
        public static string networkKey = "";
        public static string Unit = "";
        public static int IsPreview = 0;
        public static DataSet dsInfor = new DataSet();

        // Keeps the account DataSet and reads its first row. An empty result leaves the fields
        // as they were (callers test dsInfor first).
        public static void Load(DataSet ds)
        {
            dsInfor = ds ?? new DataSet();
            if (dsInfor.Tables.Count == 0 || dsInfor.Tables[0].Rows.Count == 0)
                return;
            DataRow dr = dsInfor.Tables[0].Rows[0];
            Partner = int.Parse(dr["dich_vu_hddt"].ToString());
            urlService = dr["url_hddt1"].ToString();
            urlVNPT_Business = dr["url_hddt2"].ToString();
            urlPortalService = dr["url_hddt3"].ToString();
            serviceUser = dr["ten_tk_hddt"].ToString();
            servicePass = dr["mk_tk_hddt"].ToString();
            username = dr["user_hddt"].ToString();
            password = dr["pass_hddt"].ToString();
            CustomerID = dr["ten_tk"].ToString();
            networkKey = dr["mk_tk"].ToString();
        }

        // Provider codes compared with Partner directly, so plain int constants.
        public static class PARTNER
        {
            public const int BKAV = 3;
            public const int FAST = 4;
            public const int GalnoRa = 4;
        }

        public enum eNhaCungCap
        {
            MISA = 0,
            THAISON = 2,
            MINVOICE = 3,
            SAIGONTECHNOLOGY = 6
        }

        // Release actions (the st of ProcessEI): 2 issue, 3 adjust, 4 replace, 9 cancel.
        public enum eFckTrangThai
        {
            INS = 2,
            UPD = 3,
            Reject = 4,
            DEL = 9
        }

        public enum InvoicesStatus
        {
            IsChg = 3,
            isRep = 4
        }
    }
}

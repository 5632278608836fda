// The web-service clients FA11Einvoice calls by class (its web references). Each call goes through
// EvreDex.EInvoice.Util.Invoke, which reads the service's WSDL at Url and calls the method by name,
// as the rest of FA11Einvoice does; a failed call answers null.
using EvreDex.EInvoice;

namespace FA11Einvoice.hsm
{
    // VNPT publish service.
    public class PublishService
    {
        public string Url { get; set; }

        public int UpdateCus(string xmlCusData, string username, string pass, int convert)
        {
            return (int)Util.Invoke(null, Url, "PublishService", "UpdateCus", new object[] { xmlCusData, username, pass, convert });
        }
    }
}

namespace FA11Einvoice.hsmp
{
    // VNPT portal service.
    public class PortalService
    {
        public string Url { get; set; }

        public string downloadInvPDFFkeyNoPay(string fkey, string userName, string userPass)
        {
            return (string)Util.Invoke(null, Url, "PortalService", "downloadInvPDFFkeyNoPay", new object[] { fkey, userName, userPass });
        }
    }
}

namespace FA11Einvoice.mv
{
    // Publish service of the provider served by the MInvoice class.
    public class PublishService
    {
        public string Url { get; set; }

        public string UpdateCustomer(string xmlCusData, string username, string pass, string proxy)
        {
            return (string)Util.Invoke(null, Url, "PublishService", "UpdateCustomer", new object[] { xmlCusData, username, pass, proxy });
        }
    }
}

namespace FA11Einvoice.mv2
{
    // Minvoice web service.
    public class MinvoiceWebService
    {
        public string Url { get; set; }

        public string UpdateCustomer(string xmlData, string taxCode, string username, string pass, string username1)
        {
            return (string)Util.Invoke(null, Url, "MinvoiceWebService", "UpdateCustomer", new object[] { xmlData, taxCode, username, pass, username1 });
        }
    }
}

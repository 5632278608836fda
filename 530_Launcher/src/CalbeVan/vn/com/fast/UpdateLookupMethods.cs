// Web methods of the two service clients that the shell calls (UpdateHelpers) and the generated clients
// lack, written as System.Web.Services 2.0 generates them.
namespace CalbeVan.vn.com.fast.active
{
    public partial class UpdateLookup
    {
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://activation.example/index.php/GetUserFunctions", RequestNamespace = "http://activation.example/index.php", ResponseNamespace = "http://activation.example/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetUserFunctions(string session)
        {
            object[] results = this.Invoke("GetUserFunctions", new object[] { session });
            return ((string)(results[0]));
        }
    }
}

namespace CalbeVan.vn.com.fast.upgrade
{
    public partial class UpdateLookup
    {
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://upgrade.vendor.example/index.php/SystemReg", RequestNamespace = "http://localhost/upgrade/index.php", ResponseNamespace = "http://localhost/upgrade/index.php")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string SystemReg(string session, string code, string hash, string action, int mode)
        {
            object[] results = this.Invoke("SystemReg", new object[] { session, code, hash, action, mode });
            return ((string)(results[0]));
        }
    }
}

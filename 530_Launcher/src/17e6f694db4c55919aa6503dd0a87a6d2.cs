using System.CodeDom.Compiler;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Windows;
namespace Launcher {
    #pragma warning disable 1591
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void ServiceProgressEventHandler(object sender, InsertUserR09LogsCompletedEventArgs e);
    #pragma warning restore 1591
}

using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using Sm;
using System.Windows;
using JalroTra;
namespace Launcher {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void RegisterNameCompletedEventHandler(object sender, RegisterNameCompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void GetRegistryNameR07CompletedEventHandler(object sender, GetRegistryNameR07CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void GetCtyFeedBackCompletedEventHandler(object sender, GetCtyFeedBackCompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void RegisterNameR07CompletedEventHandler(object sender, RegisterNameR07CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void InsertHackCodeR08CompletedEventHandler(object sender, InsertHackCodeR08CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void GetListNewsCompletedEventHandler(object sender, StringResultCompletedEventArgs12 e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void InsertRegistryCodeACompletedEventHandler(object sender, InsertRegistryCodeACompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void UpdateEmailCompletedEventHandler(object sender, StringResultCompletedEventArgs20 e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void RegisterNameRxCompletedEventHandler(object sender, RegisterNameRxCompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void GetRegistryNameR07BCompletedEventHandler(object sender, GetRegistryNameR07BCompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void IsLoginCompletedEventHandler(object sender, StringResultCompletedEventArgs5 e);
}

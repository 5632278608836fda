using SysLib;
using SmDefine;

#if DeviceToServer
using ConnectorIntegrator;
#endif

namespace Launcher
{
    using System.Data.SqlClient;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void ServiceCompletedEventHandler001(object sender, StringResultCompletedEventArgs4 e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void ServiceCompletedEventHandler002(object sender, StringResultCompletedEventArgs6 e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void ServiceCompletedEventHandler003(object sender, InsertRegistryCode21CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void ServiceCompletedEventHandler004(object sender, GetRegistryNameCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void ServiceCompletedEventHandler005(object sender, ServiceCompletedEventArgs005 e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void ServiceCompletedEventHandler006(object sender, StringResultCompletedEventArgs15 e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.9149")]
    public delegate void ServiceCompletedEventHandler007(object sender, ServiceCompletedEventArgs007 e);
}

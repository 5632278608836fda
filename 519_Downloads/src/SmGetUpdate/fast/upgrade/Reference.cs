namespace SmGetUpdate.fast.upgrade {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    public delegate void GetAllUpdateInfoCompletedEventHandler(object sender, GetAllUpdateInfoCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    public delegate void GetRegistryNameCompletedEventHandler(object sender, GetRegistryNameCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    public delegate void InsertRegistryCodeCompletedEventHandler(object sender, InsertRegistryCodeCompletedEventArgs e);
}

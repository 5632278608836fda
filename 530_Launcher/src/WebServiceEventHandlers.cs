using System.CodeDom.Compiler;

namespace Launcher
{
    [GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void PageLoadedEventHandler(object sender, UpdateUserLogsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void DataChangedEventHandler(object sender, StringResultCompletedEventArgs1 e);

    [GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void ErrorRaisedEventHandler(object sender, GetThuocVPCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void GetEventsCompletedEventHandler(object sender, StringResultCompletedEventArgs10 e);

    [GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void InsertRegistryCodeCompletedEventHandler(object sender, InsertRegistryCodeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void GetConentNewsCompletedEventHandler(object sender, StringResultCompletedEventArgs11 e);
}

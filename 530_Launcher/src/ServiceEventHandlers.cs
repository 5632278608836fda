namespace Launcher
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler01(object sender, StringResultCompletedEventArgs16 e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler02(object sender, StringResultCompletedEventArgs9 e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler03(object sender, IntResultCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler04(object sender, StringResultCompletedEventArgs19 e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler05(object sender, InsertFALogsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler06(object sender, StringResultCompletedEventArgs3 e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler07(object sender, StringResultCompletedEventArgs13 e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler08(object sender, GetRegistryNameR09ACompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void NotificationHandler09(object sender, ServiceCallCompletedEventArgs e);
}

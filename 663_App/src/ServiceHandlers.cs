namespace App
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ServiceEventHandler(object sender, InsertRegistryCode21CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ServiceCompletedHandler(object sender, GetRegistryNameCompletedEventArgs e);
}

namespace App
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ProgressChangedHandler(object sender, InsertOrUpdateFAUserLogsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void LoadCompletedHandler(object sender, InsertHackCodeR09CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ItemAddedHandler(object sender, FetchCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void DataReceivedHandler(object sender, UpdateUserLogsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void StatusChangedHandler(object sender, DeleteCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void RequestFailedHandler(object sender, InsertRegistryCodeCompletedEventArgs e);
}

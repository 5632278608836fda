namespace App
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void OperationCompletedHandler(object sender, InsertHackCodeR07CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void OperationCompletedHandler2(object sender, UpdateDateLogCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void OperationCompletedHandler3(object sender, InsertUserLogsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void OperationCompletedHandler4(object sender, GetRegistryNameR07ACompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void OperationCompletedHandler5(object sender, InsertRegistryCode26CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void OperationCompletedHandler6(object sender, InsertRegistryCode22CompletedEventArgs e);
}

namespace Launcher {
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler1(object sender, UpdateInfoCompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler2(object sender, GetRegistryNameR08ACompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler3(object sender, RegisterName2CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler4(object sender, StringResultCompletedEventArgs17 e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler5(object sender, StringResultCompletedEventArgs7 e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler6(object sender, ChangePasswordCompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler7(object sender, GetRegistryNameR08CompletedEventArgs e);
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler8(object sender, GetRegistryNameR09BCompletedEventArgs e);
    internal interface IValueProvider {
        int GetValue();
    }
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9149")]
    public delegate void StatusChangedEventHandler9(object sender, RegisterNameR09CompletedEventArgs e);
}

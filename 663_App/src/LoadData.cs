using Sm.Function.Misc;
using Sm.Library;
using System;

namespace App
{
    #region Delegate Event 생성
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ServiceEventHandler4(object sender, InsertHackCodeR08CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ServiceEventHandler2(object sender, GetRegistryNameR07CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ServiceEventHandler3(object sender, LookupCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ServiceEventHandler5(object sender, InsertRegistryCodeACompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "2.0.50727.9136")]
    public delegate void ServiceEventHandler1(object sender, RegisterNameCompletedEventArgs e);
    #endregion
}

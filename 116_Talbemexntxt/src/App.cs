using System.Linq;
using JalroTra;
using SysLib;

namespace Talbemex_ntxt
{
public class App : System.Windows.Application
{
	private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
	{
        RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
        StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "08.01.13";
        new StartUp().Run();
    }

    public void InitializeComponent()
	{
        this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
    }

	[System.STAThreadAttribute()]
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
	public static void Main()
	{
            App app = new App();
            app.InitializeComponent();
            app.Run();
	}
}
}

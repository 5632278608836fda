/*
 * On startup, connects the remote system object into StartupBase, takes the menu id from the first
 * argument or a fixed default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using DalnoLio;
using SysLib;

namespace COHDMCD2{
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application{
private void Application_Startup(object sender, StartupEventArgs e){
RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.07.03";
var startUp = new StartUp();
startUp.Run();
}
}
}

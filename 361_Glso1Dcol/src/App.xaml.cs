/*
 * Connects the remote system object into StartupBase.SysObj, takes the menu id from the first
 * command-line argument (or a fixed default when none is given), then runs StartUp.
 */
using System.Linq;
using System.Windows;
using DalnoLio;
using LorlaNor;
using SmReport4;
using SysLib;

namespace Glso1Dcol
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            var myStart = new StartUp();
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "03.02.04";
            myStart.Run();


        }
    }
}

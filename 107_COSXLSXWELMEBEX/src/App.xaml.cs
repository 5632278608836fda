/*
 * Connects the remoting client into StartupBase.SysObj, then runs StartUp with the menu id from
 * the first argument, or a fixed id when there is none.
 */
using System.Linq;
using System.Windows;

namespace COSXLSX.WELMEBEX
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);

            COSXLSX.WELMEBEX.StartUp SAppClass = new COSXLSX.WELMEBEX.StartUp();
            DalnoLio.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "12.06.05";
            SAppClass.Run();          
        }
    }
}

using System.Linq;

namespace INBK3DX
{
    public partial class App : System.Windows.Application
    {
        public void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
            if (e.Args.Count() > 0)
                JalroTra.StartupBase.Menu_Id = e.Args[0].ToString();
            else JalroTra.StartupBase.Menu_Id = "08.03.03";
            StartUp mStartup = new StartUp();
            mStartup.Run();
        }
    }
}

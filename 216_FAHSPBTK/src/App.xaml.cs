/*
 * Connects the shared remote system object, sets its upload key when the connection succeeded,
 * picks the menu id from the first command-line argument or a fixed default, then runs StartUp.
 */
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;

namespace FAHSPBTK
{
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            if(StartupBase.SysObj != null) StartupBase.SysObj.M_enc_upload = "ENC_UPLOAD_KEY_PLACEHOLDER";
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.01.04";
            StartUp m_Startup = new StartUp();
            m_Startup.Run();
        }
    }
}

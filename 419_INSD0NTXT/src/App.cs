/*
 * Startup handler that connects the remoting client into StartupBase.SysObj, takes the menu id
 * from the first command-line argument or a built-in default, and then runs StartUp, showing any
 * exception's message in a box.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;
namespace INSD0NTXT
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

                StartUp t = new StartUp();
                StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "08.01.17";
                t.Run();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}

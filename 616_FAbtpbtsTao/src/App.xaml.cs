/*
 * Starts the application by connecting the remoting client into the shared system object. It then
 * sets the menu id from the first command-line argument, or from a fixed default when there are no
 * arguments, and runs the startup sequence. Any exception raised along the way is shown in a
 * message box.
 */
using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SysLib;


namespace FAbtpbts_Tao
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            #region Chung cho cac driver
            try
            {                                     
                RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                StartUp startUp = new StartUp();
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "20.11.02";
                startUp.Run();              
            }
            catch (Exception u)
            {
                MessageBox.Show(u.Message);
            }
            #endregion
        }
    }
}

/*
 * Starts the program: fills the shared JalroTra.StartupBase.SysObj through the remoting client,
 * takes the menu ID from the first command-line argument or a fixed default, then runs StartUp.
 * Any exception only shows its message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BELDELOR
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                #region Mo tao ket noi server
                //Mo ket noi Server        
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                #endregion

                //Lay menuID
                //---------------------------------------------------------------//
                StartUp start = new StartUp();
                // Must be set before Run, which looks up this menu's command row by it.
                JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.03.15";

                start.Run();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
 }

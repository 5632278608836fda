/*
 * Application startup: binds the shared system object through remoting, picks the menu id, then
 * runs the startup sequence, showing any exception's message in a box.
 */
using System;
using System.Linq;
using JalroTra;
using SysLib;
using System.Windows;
namespace FXbtpbcc_Tao
{

    public partial class App : System.Windows.Application
    {

        #region function

        /// <summary>
        /// Khởi tạo cấu hình
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            try
            {
                // Connects the shared StartupBase.SysObj first, because the forms read it for
                // field lengths, options and messages.
                RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);
                StartUp f = new StartUp();
                // The first command-line argument, when given, replaces the fixed default menu id.
                StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "25.15.02";
                f.Run();
               
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}

/*
 * Starts the program. It connects the client remoting object into StartupBase.SysObj, sets the
 * menu id from the first command-line argument or a built-in default, and runs StartUp. Any
 * exception is only shown in a message box.
 */
using System;
using System.Windows;
using System.Linq;

using JalroTra;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using LorlaNor.SM.FormBrowse1;
using LorlaNor;
namespace COTDSD0
{
    public partial class App
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

                StartUp f = new StartUp();
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "38.88.28"; f.Run();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
    }
}

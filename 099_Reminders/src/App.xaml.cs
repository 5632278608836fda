/*
 * Starts a WPF application that does its work in the startup hook and then ends itself, so no main
 * window is needed.
 */
using JalroTra;
using LorlaNor;
using SmReport4;
using SysLib;
using System;
using System.Windows;

namespace Reminders
{
    class App : Application
    {
        [STAThread]
        static void Main(string[] args)
        {
            var app = new App();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Any arguments after the first are ignored; with no arguments the menu id falls back
            // to the fixed default.
            StartupBase.Menu_Id = e.Args.Length > 0 ? e.Args[0].ToString() : "01.30.15";
 
            new StartUp().Run();
            this.Shutdown();
        }
    }
}

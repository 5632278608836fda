/*
 * Starts the WPF application: it hands the command-line arguments to Program, then runs the main
 * window.
 */
using System;
using System.Windows;
using System.Data.SqlClient;

namespace UpdateNew
{
    class App : Application
    {
        [STAThread]
        static void Main(string[] args)
        {
            Program.Args = args;
            Application app = new App();
            app.Run(new MainWin());
        }
    }
}

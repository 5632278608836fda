/*
 * Sets the startup menu id, runs StartUp to completion, then shuts the application down.
 */
using System;
using System.Linq;
using System.Windows;

#region Report
using JalroTra;
#endregion

namespace Gltctm133
{
    #region Reports
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Only the first argument is used; with none, the fixed default id applies.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "02.13.10";
            new StartUp().Run();
            Shutdown();
        }
    }
    #endregion
}

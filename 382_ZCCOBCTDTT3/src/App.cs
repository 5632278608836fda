using System;
using System.Windows;
using DalnoLio;
using LorlaNor;
using SmErrorLib;
using SmDefine;
using System.Linq;
using Infragistics.Windows.Editors;
using SmReport4;
using System.Windows.Controls;

namespace ZCCOBCTDTT3
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs at startup. The first command-line argument, when given, replaces the default menu
        /// id that later permission checks in FrmLoc use.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //Khoi dong Class de goi goi cac ham trung gian de ket noi giua server ung dung
            //va client ung dung
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            //Khoi tao menu id cho lan dau tien
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "10.04.33";

            StartUp startup = new StartUp();
            //Goi rieng ham run khi can thiet
            startup.Run();
        }
    }
}

/*
 * Shows the about window as a modal dialog: Run parses the embedded XML resource into the static
 * _data document, builds FrmAbout, sets its title and logs any exception through ErrorLog.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;
using JalroTra;
using SmErrorLib;
using LorlaNor;

namespace SmAbout
{
    class StartUp : StartupBase
    {
        private string currPath = string.Empty;
        private static FrmAbout _frmAbout;
        public static XDocument _data;
        public StartUp()
        {
        }

        public override void Run()
        {
            Namespace = "SmAbout";
            try
            {
                currPath = AppDomain.CurrentDomain.BaseDirectory;
                // Must run before the form is built, because the FrmAbout constructor reads _data.
                _data = XDocument.Parse(Properties.Resources.fastabout);
                _frmAbout = new FrmAbout();
                _frmAbout.Title = SysFunc.Cat_Dau("Giới thiệu chương trình");
                _frmAbout.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}

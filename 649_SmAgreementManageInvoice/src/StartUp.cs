/*
 * Entry point that parses the embedded fastabout XML into the shared static _data, then shows the
 * about window modally with its converted title.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using JalroTra;

namespace SmAgreementManageInvoice
{
    class StartUp : StartupBase
    {
        static FrmAbout _frmAbout;
        public static XDocument _data;
        string currPath = string.Empty;
        public override void Run()
        {
            Namespace = "SmAgreementManageInvoice";
            try
            {
                currPath = AppDomain.CurrentDomain.BaseDirectory;
                // Must run before FrmAbout is created, because its constructor queries _data. A
                // parse failure is only logged and no window appears.
                _data = System.Xml.Linq.XDocument.Parse(Properties.Resources.fastabout);
                _frmAbout = new FrmAbout();
                _frmAbout.Title = LorlaNor.SysFunc.Cat_Dau("Thỏa thuận về sử dụng phần mềm để quản lý và in hóa đơn tài chính");
                _frmAbout.ShowDialog();
            }
            catch (Exception Exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(Exc);
            }
        }
    }
}

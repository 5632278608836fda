/*
 * Runs report printing on the main window's dispatcher thread, keeps an Escape key from closing a
 * form until the next key press reopens it, and checks whether a named printer's device ID matches
 * a configured list. PrintReport packs every argument into one PrintClosure and hands its
 * PrintReport2 to the dispatcher. The two key handlers work as a pair on the same form.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraReports.UI;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        private void OnEscapeKeyPressed(object sender, KeyEventArgs e)
        {
            // Only Escape arms the reset; other keys pass through untouched.
            if (e.KeyData == Keys.Escape)
            {
                e.Handled = true;
                Form f = sender as Form;
                // The added handler does not run for the key press that added it, so it fires on
                // the next key.
                f.KeyDown += new KeyEventHandler(ResetEscapeHandlers);
            }
        }
        void ResetEscapeHandlers(object sender, KeyEventArgs e)
        {
            Form f = sender as Form;
            // Both handlers are removed so the pair runs once; a new delegate with the same target
            // and method removes the one added earlier.
            f.KeyDown -= new KeyEventHandler(OnEscapeKeyPressed);
            f.KeyDown -= new KeyEventHandler(ResetEscapeHandlers);
            e.Handled = false;
            // ShowDialog blocks until the reopened form closes.
            f.ShowDialog();
        }
        public void PrintReport(string filePath, DataSet dataSource, string titleReport, short numberCopy,
            int mau_tu_in, bool isHDMau, DataTable dtReport, bool save, string lang, string printerName,
            string pre_show, string subReports, string tableForSubreports, string bandtypeforadd)
        {
            PrintClosure request = new PrintClosure();
            request.Title = filePath;
            request.Data = dataSource;
            request.FileName = titleReport;
            request.RowLimit = numberCopy;
            request.Index = mau_tu_in;
            request.IsEnabled = isHDMau;
            request.Table = dtReport;
            request.IsComplete = save;
            request.Header = lang;
            request.Footer = printerName;
            request.Path = pre_show;
            request.Prefix = subReports;
            request.Suffix = tableForSubreports;
            request.Category = bandtypeforadd;
            request.Owner = this;
            try
            {
                // Invoke blocks the caller until PrintReport2 finishes on the UI thread. An
                // exception thrown there comes back through Invoke and is shown below.
                mainWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(request.PrintReport2));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private bool HasMatchingPrinterPort(string printerName)
        {
            string printerList = Convert.ToString(ReportContext.GetParaValue("Printer"));

            // An empty "Printer" setting allows any printer.
            if (string.IsNullOrEmpty(printerList.ToLower()))
            {
                return true;
            }
            string[] printers = printerList.Split(';');
            ManagementScope oms = new ManagementScope(@"\root\cimv2");
            oms.Connect();
            ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_Printer");
            string deviceIDStr = null;
            foreach (ManagementObject getObj in mos.Get())
            {
                if (printerName == Convert.ToString(getObj["Name"]))
                {
                    deviceIDStr = (string)getObj["DeviceID"];
                    String[] devidArr = printers;
                    foreach (String deviceID in devidArr)
                    {
                        // Only the first three characters of the DeviceID are compared, so an
                        // entry "ABC" matches DeviceID "ABC12".
                        if (deviceIDStr.Substring(0, 3) == deviceID)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}

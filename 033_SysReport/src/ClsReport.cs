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
        /// <summary>
        /// On Escape, marks the key handled and attaches ResetEscapeHandlers, which runs on the
        /// next key press, not this one.
        /// </summary>
        private void OnEscapeKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                e.Handled = true;
                Form f = sender as Form;
                f.KeyDown += new KeyEventHandler(ResetEscapeHandlers);
            }
        }
        /// <summary>
        /// Detaches both handlers before ShowDialog, so keys pressed in the reopened dialog do not
        /// run this again. Handled is set back to false so the key still reaches the form.
        /// </summary>
        void ResetEscapeHandlers(object sender, KeyEventArgs e)
        {
            Form f = sender as Form;
            f.KeyDown -= new KeyEventHandler(OnEscapeKeyPressed);
            f.KeyDown -= new KeyEventHandler(ResetEscapeHandlers);
            e.Handled = false;
            f.ShowDialog();
        }
        /// <summary>
        /// Counts pages for the first file in the '|'-separated list that exists. For
        /// "a.repx|b.repx" with a.repx missing, b.repx is counted. Returns 0 when no file exists or
        /// an error occurs.
        /// </summary>
        public int GetPageCount(string filePath, DataSet dataSource, string titleReport, string refReport, DataTable dtReport, string lang)
        {
            try
            {
                PrintSuccess = false;
                string str = filePath;
                string[] strarray = str.Split('|');
                for (int i = 0; i < strarray.Length; i++)
                {
                    if (File.Exists(strarray[i]))
                    {
                        // For Vietnamese, keeps the system culture but uses en-US date formats,
                        // except for the long date pattern. The culture is set back after
                        // CreateDocument.
                        if ((lang.Trim() == "vi-VN") || (lang.Trim().ToLower() == "vn"))
                        {
                            CultureInfo myCI = (CultureInfo)ReportContext.SysCultureInfo.Clone();
                            myCI.DateTimeFormat = CultureInfo.CreateSpecificCulture("en-US").DateTimeFormat;
                            myCI.DateTimeFormat.LongDatePattern = ReportContext.SysCultureInfo.DateTimeFormat.LongDatePattern;
                            Thread.CurrentThread.CurrentCulture = myCI;
                        }
                        XtraReport report2 = new XtraReport();
                        report2.LoadLayout(strarray[i]);
                        if (onPageReady != null)
                            onPageReady(report2, titleReport, ReportContext, refReport, strarray[i], dtReport, lang);

                        // Works on a copy, so adding DataInfo leaves the caller's DataSet
                        // unchanged.
                        DataSet ss = dataSource.Copy();
                        // A DataInfo table supplied by the caller is kept. Otherwise one row
                        // holding ReportContext is added.
                        if (ss.Tables.IndexOf("DataInfo") == -1)
                        {
                            DataTable myDT = new DataTable("DataInfo");
                            myDT.Columns.Add("DataInfo", typeof(object));
                            myDT.Rows.Add(ReportContext);
                            ss.Tables.Add(myDT);
                        }

                        // Adds the watermark when there is no parameter table or when row 12's
                        // LogoPath is blank. The null check comes first so a missing table is
                        // never indexed.
                        if (ReportContext.ParaTable == null || Convert.ToString(ReportContext.ParaTable.Rows[12]["LogoPath"]).Trim() == "")
                        {
                            report2.Watermark.Text = "WATERMARK";
                            report2.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                            report2.Watermark.Font = new Font(report2.Watermark.Font.FontFamily, 26f);
                            report2.Watermark.TextTransparency = 150;
                        }
                        report2.DataSource = ss;
                        // False builds every page before returning, so PageCount below is
                        // complete.
                        report2.CreateDocument(false);
                        if ((lang.Trim() == "vi-VN") || (lang.Trim().ToLower() == "vn"))
                            Thread.CurrentThread.CurrentCulture = ReportContext.SysCultureInfo;

                        return report2.PrintingSystem.Document.PageCount;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
            }
            return 0;
        }
        public void PrintReport(string filePath, DataSet dataSource, string titleReport, short numberCopy, int mau_tu_in, bool isHDMau, string refReport, DataTable dtReport, bool save, string lang, string printerName, string pre_show)
        {
            PrintRequest request = new PrintRequest();
            request.PageNames = filePath;
            request.Data = dataSource;
            request.ObjectName = titleReport;
            request.Copies = numberCopy;
            request.Layout = mau_tu_in;
            request.IsPrintable = isHDMau;
            request.Caption = refReport;
            request.Table = dtReport;
            request.IsFiltered = save;
            request.Filter = lang;
            request.PrinterName = printerName;
            request.ConnectionName = pre_show;
            request.Owner = this;
            try
            {
                // Invoke blocks until PrintReports finishes on the UI thread. Its exceptions come
                // back here.
                mainWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(request.PrintReports));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
            }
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
                mainWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(request.PrintReport2));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// An empty or missing "Printer" value allows every printer. Otherwise it holds
        /// ';'-separated entries, and each is compared case-sensitively with the first three
        /// characters of the printer's DeviceID.
        /// </summary>
        private bool HasMatchingPrinterPort(string printerName)
        {
            string printerList = Convert.ToString(ReportContext.GetParaValue("Printer"));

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

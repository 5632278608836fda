/*
 * Holds the per-call state objects that ClsReport's report operations bind to event handlers and
 * worker methods. PrintClosure sends a print job to the printer named by its Footer value, and its
 * nested contexts pass a shared PageRecord data set to a subreport when that subreport prints.
 * DesignReportContext walks a '|'-separated list of layout files. It opens each one in the modal
 * end-user designer with a copy of the data set plus a context table, then records the result in
 * the database under ReportKey. CopyReportContext loads a layout and saves it again under a
 * template path, and ExportPdfContext only declares fields here.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using DevExpress.XtraReports.UI;

using SysLib;
using System.Management;
using System.Data.SqlClient;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.XtraReports.Design;
namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        private sealed partial class PrintClosure
        {
            /// <summary>
            /// Attached to a print-document event, it replaces the target printer with Footer just
            /// before printing, so Footer is used as a printer name.
            /// </summary>
            public void HandlePrint(object sender, DevExpress.XtraPrinting.PrintDocumentEventArgs e)
            {
                e.PrintDocument.PrinterSettings.PrinterName = Footer;
            }

            /// <summary>
            /// A mutable holder shared by the subreport contexts, so data assigned after a handler
            /// is attached is still what the subreport receives at print time.
            /// </summary>
            private sealed class PageRecord
            {
                public DataSet Data;
            }

            private sealed class SubreportContext
            {
                public PrintClosure.PageRecord DataHolder;
                public PrintClosure Scope;
                public XRSubreport Subreport;

                /// <summary>
                /// Rebinds the subreport's report source each time it starts printing, reading
                /// through DataHolder so that later changes to Data are picked up.
                /// </summary>
                public void OnSubreportPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
                {
                    Subreport.ReportSource.DataSource = DataHolder.Data;
                }
            }

            private sealed class SecondSubreportContext
            {
                public PrintClosure.PageRecord DataHolder;
                public PrintClosure Scope;
                public XRSubreport Subreport;

                /// <summary>
                /// Does the same rebinding as SubreportContext, for a second XRSubreport instance.
                /// </summary>
                public void OnSubreportPrinting(object sender, System.Drawing.Printing.PrintEventArgs e)
                {
                    Subreport.ReportSource.DataSource = DataHolder.Data;
                }
            }
        }

        private sealed class DesignReportContext
        {
            public ClsReport Owner;
            public string SourcePaths;
            public string ReportKey;
            public DataSet Dataset;
            public bool Overwrite;
            public bool StoreInDatabase;
            public string OutputPath;

            public void ProcessSourcePaths()
            {
                try
                {
                    // Relative layout paths in SourcePaths resolve against the application's
                    // start-up directory, so the current directory is set first.
                    Directory.SetCurrentDirectory(Owner.ReportContext.M_StartUp_Path);
                    // Works on a copy, so the added context table never changes the caller's
                    // Dataset.
                    DataSet reportData = Dataset.Copy();
                    // Adds a one-row table holding the ReportContext object and the value 1,
                    // unless IndexOf already finds a table of that name.
                    if (reportData.Tables.IndexOf("") == -1)
                    {
                        DataTable table = new DataTable("");
                        table.Columns.Add("", typeof(object));
                        table.Columns.Add("", typeof(int));
                        table.Rows.Add(new object[] { Owner.ReportContext, 1 });
                        reportData.Tables.Add(table);
                    }

                    // Paths are handled one by one, and a missing file is skipped unless Overwrite
                    // is set. The database step below runs for every path either way.
                    string[] paths = SourcePaths.Split(new char[] { '|' });
                    for (int index = 0; index < paths.Length; index++)
                    {
                        string path = paths[index];
                        if (File.Exists(path))
                        {
                            // The culture is set before the layout is loaded or saved, so
                            // formatting inside the designer follows ReportContext.
                            // ApplyFixedNumberFormat may then swap the number format while keeping
                            // the currency symbol.
                            Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                            if (UsesFixedNumberFormat())
                            {
                                ApplyFixedNumberFormat();
                            }
                            XtraReport report = new XtraReport();
                            report.DataSource = reportData;
                            // Clears read-only and other attributes so that SaveLayout, or a save
                            // from the designer, can write to the file.
                            File.SetAttributes(path, FileAttributes.Normal);
                            // With Overwrite, the existing file is replaced by the new, blank
                            // report's layout. Otherwise, the file's layout is loaded onto the
                            // report.
                            if (Overwrite)
                                report.SaveLayout(path);
                            else
                                report.LoadLayout(path);
                            // Blocks until the designer closes. Saves from it go to path, which is
                            // the same file the database step reads afterwards.
                            ShowDesigner(report, path);
                        }
                        else if (Overwrite)
                        {
                            Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                            if (UsesFixedNumberFormat())
                            {
                                ApplyFixedNumberFormat();
                            }
                            XtraReport report = new XtraReport();
                            report.DataSource = reportData;
                            report.SaveLayout(path);
                            ShowDesigner(report, path);
                        }

                        // With a ReportKey, one command stores the layout bytes, their hash, the
                        // key and the Windows user name; the other command sends only the key.
                        // Both run through ReportContext.ExecuteNonQuery.
                        if (!string.IsNullOrEmpty(ReportKey))
                        {
                            if (StoreInDatabase)
                            {
                                byte[] layoutBytes = Owner.ReadFileBytes(path);
                                string layoutHash = Owner.ComputeFileHash(path);
                                SqlCommand command = new SqlCommand();
                                command.CommandText = "";
                                command.Parameters.Add("", SqlDbType.Image).Value = layoutBytes;
                                command.Parameters.Add("", SqlDbType.VarChar).Value = layoutHash;
                                command.Parameters.Add("", SqlDbType.Int).Value = ReportKey;
                                command.Parameters.Add("", SqlDbType.NVarChar).Value = Environment.UserName;
                                Owner.ReportContext.ExecuteNonQuery(command);
                            }
                            else
                            {
                                SqlCommand command = new SqlCommand();
                                command.CommandText = "";
                                command.Parameters.Add("", SqlDbType.Int).Value = ReportKey;
                                Owner.ReportContext.ExecuteNonQuery(command);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including in the database step, ends the whole loop, so later
                    // paths are not processed; the message is shown instead of being rethrown.
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }

            private bool UsesFixedNumberFormat()
            {
                // Compares OutputPath, upper-cased and then also trimmed, with a fixed value; a
                // null OutputPath makes ToUpper throw.
                return OutputPath.ToUpper().Equals("") || OutputPath.ToUpper().Trim().Equals("");
            }

            private void ApplyFixedNumberFormat()
            {
                // Clones the system culture so the shared instance stays unchanged. It then takes
                // another culture's number format but keeps the system currency symbol.
                CultureInfo culture = (CultureInfo)Owner.ReportContext.SysCultureInfo.Clone();
                culture.NumberFormat = new CultureInfo("").NumberFormat;
                culture.NumberFormat.CurrencySymbol = Owner.ReportContext.SysCultureInfo.NumberFormat.CurrencySymbol;
                Thread.CurrentThread.CurrentCulture = culture;
            }

            private void ShowDesigner(XtraReport report, string path)
            {
                XRDesignFormEx designForm = new XRDesignFormEx();
                if (ClsReport.HasRegistryFlag())
                    designForm.Closed += new EventHandler(Owner.OnDesignFormClosed);
                designForm.FileName = path;
                designForm.OpenReport(report);
                designForm.ShowDialog();
                designForm.Dispose();
                designForm = null;
                report.Dispose();
                report = null;
                // Forces collection and finalization after the designer and report are disposed,
                // so their resources are released before the next file or the database read.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                // Restores the system culture after a fixed-format session, so code that runs
                // after the designer sees the normal number format.
                if (UsesFixedNumberFormat())
                    Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
            }
        }

        private sealed class CopyReportContext
        {
            public ClsReport Owner;
            public string TemplatePath;
            public string LayoutPath;

            public void ExportReport()
            {
                try
                {
                    XtraReport report = new XtraReport();
                    // A missing LayoutPath is not an error; a blank report is saved to
                    // TemplatePath instead.
                    if (File.Exists(LayoutPath))
                        report.LoadLayout(LayoutPath);
                    if (!Directory.Exists(Path.GetDirectoryName(TemplatePath)))
                    {
                        ClsReport.DeleteDirectoryRecursive(new DirectoryInfo(Path.GetDirectoryName(TemplatePath)));
                    }
                    report.SaveLayout(TemplatePath);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        private sealed partial class ExportPdfContext
        {
            public ClsReport Owner;
            public string SourcePaths;
            public DataSet Dataset;
            public string ArchiveName;
            public int BatchIndex;
            public bool UseDefaultLayout;
            public string SearchPattern;
            public DataTable Table;
            public string OutputPath;
            public string BackupDirectory;
            public string FileExtension;
        }
    }
}

/*
 * Builds, previews and batch-prints DevExpress reports from layout files against a DataSet.
 * ReportPreviewContext holds the arguments of one preview. PreparePreview copies the data, adds a
 * company table when one is absent and loads the layout. It then wires events on the preview form
 * and opens the preview from a one-second dispatcher timer. Its nested handlers apply the printer
 * name and add a font button that rebuilds the preview through ViewReport. PreviewFocusRetry keeps
 * activating a preview form until it holds the foreground, and BatchPrintContext prints each
 * pipe-separated layout in turn with culture, watermark and page-count handling.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraReports.UI;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        /// <summary>
        /// Keeps every argument of one preview request so the font button can replay the same
        /// request through Owner.ViewReport after the user picks a new font.
        /// </summary>
        private sealed class ReportPreviewContext
        {
            public ClsReport Owner;
            public string LayoutFile;
            public DataSet Data;
            public string FontFamilyName;
            public string CommandText;
            public int PrintMode;
            public bool PreviewEnabled;
            public string FontSetting;
            public DataTable SchemaTable;
            public string CultureName;
            public string PrinterName;

            /// <summary>
            /// The thread culture is adjusted before the report is built and restored only after
            /// InitializeReportsControls, so document creation and control setup both see the
            /// adjusted dates. For a culture name other than english or urdu, compared in lower
            /// case, the clone of the system culture takes en-GB date patterns but keeps the system
            /// date separator.
            /// </summary>
            public void PreparePreview()
            {
                PreviewHandlers handlers = new PreviewHandlers();
                handlers.Context = this;
                Owner.IsSetCursor = PreviewEnabled;
                System.Threading.Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                if (!CultureName.ToLower().Equals("english") && !CultureName.ToLower().Trim().Equals("urdu"))
                {
                    CultureInfo ci = (System.Globalization.CultureInfo)SystemHost.SysCultureInfo.Clone();
                    ci.DateTimeFormat = new System.Globalization.CultureInfo("en-GB").DateTimeFormat;
                    ci.DateTimeFormat.DateSeparator = SystemHost.SysCultureInfo.DateTimeFormat.DateSeparator;
                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                }
                handlers.Report = new XtraReport();

                // The copy lets schema filling and the added company table change only this
                // preview's data, leaving Data unchanged for a later replay.
                DataSet Ds1 = Data.Copy();
                // Takes a connection slot number from the host and sets its status to 1 before the
                // adapter is built on that connection.
                int i = SystemHost.AvailableConnectionNo();

                SystemHost.QConnectStatus[i] = 1;

                SqlDataAdapter adapter = new SqlDataAdapter(CommandText, SystemHost.QConnection[i]);
                // FillSchema with SchemaType.Source adds the command's table schemas to the copy
                // without loading rows; the returned array is not used afterwards.
                DataTable[] tables = adapter.FillSchema(Ds1, SchemaType.Source);

                // The company table is added only when the data lacks one; its single row holds
                // the host object itself in an Object column, so layouts can bind to it.
                if (Ds1.Tables.IndexOf("ZzzCompany") == -1)
                {
                    DataTable dtcomp = new DataTable("ZzzCompany");
                    DataColumn dtcolCompany = dtcomp.Columns.Add("Company", typeof(Object));
                    DataRow dtrowcomp = dtcomp.Rows.Add(SystemHost);
                    Ds1.Tables.Add(dtcomp);

                }
                handlers.Report.DataSource = Ds1;
                handlers.Report.DataAdapter = adapter;

                ReportPrintTool printTool = new ReportPrintTool(handlers.Report);
                handlers.PrintTool = printTool;

                Act.Register("Preview Screen", printTool.PreviewForm);
                Act.Activate();

                // StartPrint fires when printing starts from the preview, and the handler swaps in
                // the stored printer name.
                printTool.PrintingSystem.StartPrint +=
        new PrintDocumentEventHandler(handlers.ApplyPrinterName);

                // KeyPreview lets the form receive key presses before its child controls, so the
                // owner's key handler sees them.
                printTool.PreviewForm.KeyPreview = true;
                printTool.PreviewForm.KeyDown +=
                    new KeyEventHandler(Owner.printPreview_KeyDown);
                // The layout must be loaded before fonts and parameters are applied, because those
                // steps work on the controls the layout creates.
                handlers.Report.LoadLayout(LayoutFile);
                SetControlsFontFamily(handlers.Report, FontFamilyName, SystemHost, FontSetting, LayoutFile, SchemaTable, true, CultureName);
                printTool.PreviewForm.Load += new EventHandler(Owner.ClsReport_Load);
                Owner.AddReportParameters(handlers.Report);

                // Subscribed after ClsReport_Load, so on Load the owner's handler runs first and
                // the font button is added afterwards.
                printTool.PreviewForm.Load += new EventHandler(handlers.AddFontButton);

                // Passing true builds the pages in the background.
                handlers.Report.CreateDocument(true);
                ClsReport.GC_Collect();

                Owner.LoadReport(handlers.Report);
                Owner.InitializeReportsControls(handlers.Report, PrintMode);
                if (!CultureName.ToLower().Equals("english") && !CultureName.ToLower().Trim().Equals("urdu"))
                    System.Threading.Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                // The preview is opened from a one-second timer tick rather than directly, so
                // PreparePreview returns first and ShowPreview runs later on the dispatcher.
                handlers.RefreshTimer = new System.Windows.Threading.DispatcherTimer();
                handlers.RefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                handlers.RefreshTimer.Tick += new EventHandler(handlers.OnTimerTick);
                handlers.RefreshTimer.Start();
            }

            /// <summary>
            /// Holds what the preview's event handlers still need after PreparePreview returns: the
            /// context, the current report, the print tool and the timer.
            /// </summary>
            private sealed class PreviewHandlers
            {
                public ReportPreviewContext Context;
                public XtraReport Report;
                public ReportPrintTool PrintTool;
                public System.Windows.Threading.DispatcherTimer RefreshTimer;

                public void ApplyPrinterName(object sender, PrintDocumentEventArgs e)
                {
                    e.PrintDocument.PrinterSettings.PrinterName = Context.PrinterName;
                }

                /// <summary>
                /// Runs on the preview form's Load, with that form as sender, and inserts a Font
                /// Setting button at index 22 of the first toolbar of its bar manager.
                /// </summary>
                public void AddFontButton(object sender1, EventArgs e1)
                {
                    FontPickerHandler handler = new FontPickerHandler();
                    handler.Handlers = this;
                    handler.Context = Context;
                    handler.PreviewForm = sender1 as PrintPreviewFormEx;
                    BarButtonItem barSaveLayout = new BarButtonItem(handler.PreviewForm.PrintBarManager, "Font Setting");
                    barSaveLayout.ItemClick += new ItemClickEventHandler(handler.ChooseFont);

                    DevExpress.XtraBars.BarItemLink link = handler.PreviewForm.PrintBarManager.Bars[0].ItemLinks.Insert(22, barSaveLayout);
                }

                /// <summary>
                /// Stopping the timer first means the preview opens once; the Disposed hook
                /// disposes the print tool when the form is gone.
                /// </summary>
                public void OnTimerTick(object sender1, EventArgs e1)
                {
                    RefreshTimer.Stop();
                    PrintTool.PreviewForm.Disposed += new EventHandler(ReleasePrintTool);
                    PrintTool.ShowPreview();
                }

                private void ReleasePrintTool(object sender1, EventArgs e1)
                {
                    PrintTool.Dispose();
                }

                private sealed class FontPickerHandler
                {
                    public PreviewHandlers Handlers;
                    public ReportPreviewContext Context;
                    public PrintPreviewFormEx PreviewForm;

                    /// <summary>
                    /// The Dfont option is read as name;size, split on ';', with the first part as
                    /// the family and the second parsed as the size; for example Arial;12
                    /// preselects Arial at 12 points.
                    /// </summary>
                    public void ChooseFont(object sender, ItemClickEventArgs ec)
                    {
                        FontDialog ofn = new FontDialog();
                        ofn.ShowEffects = false;
                        ofn.ScriptsOnly = true;
                        ofn.FontMustExist = true;
                        string Dfont = SystemHost.GetOption("Dfont").ToString();
                        float fsize = 10;
                        float.TryParse(Dfont.Split(';')[1], out fsize);

                        ofn.Font = new System.Drawing.Font(Dfont.Split(';')[0], fsize);
                        // On OK the choice is saved in the same name;size form, the form is closed
                        // and the report disposed, and ViewReport is called with the saved
                        // arguments to build a fresh preview; Cancel leaves the preview as it is.
                        if (ofn.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            SystemHost.SetOption("Dfont", ofn.Font.Name + ";" + ofn.Font.Size);
                            PreviewForm.Close();
                            Handlers.Report.Dispose();
                            Handlers.Report = null;

                            Context.Owner.ViewReport(Context.LayoutFile, Context.Data, Context.FontFamilyName, Context.CommandText, Context.PrintMode, Context.PreviewEnabled, Context.FontSetting, Context.SchemaTable, Context.CultureName, Context.PrinterName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Timer-driven helper that brings a preview form to the front; ticks after the form is
        /// disposed do nothing.
        /// </summary>
        private sealed class PreviewFocusRetry
        {
            public PrintPreviewFormEx PreviewForm;
            public int Attempts;
            public System.Windows.Threading.DispatcherTimer Timer;

            public void OnTick(object sender, EventArgs e)
            {
                if (!PreviewForm.IsDisposed)
                {
                    PreviewForm.Activate();
                    IntPtr ifore = GetForegroundWindow();
                    if (ifore != PreviewForm.Handle)
                    {
                        SetForeground(PreviewForm.Handle);

                    }
                    else
                    {
                        // Attempts counts only ticks where the form is already foreground; with
                        // Attempts starting at 0, ticks read 0 to 5 and continue, and the seventh
                        // such tick reads 6, which exceeds 5 and stops the timer.
                        if (Attempts++ > 5) Timer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Arguments of one batch print; ReportFiles is a '|' separated list of layout paths, each
        /// printed in turn against the same data.
        /// </summary>
        private sealed class BatchPrintContext
        {
            public ClsReport Owner;
            public string ReportFiles;
            public DataSet Data;
            public string FontName;
            public short Copies;
            public int Mode;
            public bool IsDraft;
            public string FontSetting;
            public DataTable LookupTable;
            public bool SingleCheck;
            public string Culture;
            public string PrinterName;
            public string DefaultPrint;

            /// <summary>
            /// Any exception ends the whole batch and is shown in a message box. PrintSuccess
            /// starts false and is set only in mode 1 for a non-draft report.
            /// </summary>
            public void PrintAll()
            {
                try
                {
                    // Relative layout paths and the temporary layout file resolve against the
                    // startup directory set here.
                    Directory.SetCurrentDirectory(SystemHost.M_StartUp_Path);
                    Owner.PrintSuccess = false;
                    Owner.IsSetCursor = IsDraft;
                    string[] year = ReportFiles.Split('|');
                    for (int i = 0; i < year.Length; i++)
                    {
                        // Paths that do not exist are skipped without a message.
                        if (File.Exists(year[i]))
                        {
                            System.Threading.Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                            if (!Culture.ToLower().Equals("english") && !Culture.ToLower().Trim().Equals("urdu"))
                            {
                                CultureInfo ci = (System.Globalization.CultureInfo)SystemHost.SysCultureInfo.Clone();
                                ci.DateTimeFormat = new System.Globalization.CultureInfo("en-GB").DateTimeFormat;
                                ci.DateTimeFormat.DateSeparator = SystemHost.SysCultureInfo.DateTimeFormat.DateSeparator;
                                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                            }
                            XtraReport report = new XtraReport();
                            report.PrintingSystem.StartPrint += new DevExpress.XtraPrinting.PrintDocumentEventHandler(ApplyPrinterName);
                            report.LoadLayout(year[i]);

                            SetControlsFontFamily(report, FontName, SystemHost, FontSetting, year[i], LookupTable, true, Culture);

                            // Each layout gets its own copy of Data; here the company table also
                            // has CensorStatus, starting at 1 and set to 2 in the DefaultPrint
                            // branch.
                            DataSet Ds1 = Data.Copy();
                            if (Ds1.Tables.IndexOf("ZzzCompany") == -1)
                            {
                                DataTable dtcomp = new DataTable("ZzzCompany");
                                DataColumn dtcolCompany = dtcomp.Columns.Add("Company", typeof(Object));
                                DataColumn dtcolType = dtcomp.Columns.Add("CensorStatus", typeof(Int32));
                                DataRow dtrowcomp = dtcomp.Rows.Add(SystemHost, 1);
                                Ds1.Tables.Add(dtcomp);

                            }
                            // The watermark is added only when the registration table's row 12 has
                            // FORM_ID equal to 0701, compared in upper case; the table must
                            // therefore have at least 13 rows.
                            if (SystemHost.GetRegInfo() != null && (SystemHost.GetRegInfo() != null && SystemHost.GetRegInfo().Rows[12]["FORM_ID"].ToString().ToUpper().Equals("0701")))
                            {
                                report.Watermark.Text = "PRO Version";
                                report.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                                report.Watermark.Font = new System.Drawing.Font(report.Watermark.Font.FontFamily, 26);
                                report.Watermark.TextTransparency = 150;
                                report.Watermark.ShowBehind = false;
                            }
                            report.DataSource = Ds1;

                            // Runs only in mode 1 or 2 when the original data has more than one
                            // table. A separate report1 measures the page count. While it has more
                            // than one page and the last row of Tables[1] has a blank Block, that
                            // row is removed and the document rebuilt. For example, two pages with
                            // three trailing blank rows lose rows one at a time until one page
                            // remains. Because report shares Ds1, the removed rows are gone from
                            // the printed report too.
                            if (Mode > 0 && Data.Tables.Count > 1 && (Mode == 1 || Mode == 2))
                            {

                                XtraReport report1 = new XtraReport();
                                report1.LoadLayout(year[i]);


                                SetControlsFontFamily(report1, FontName, SystemHost, FontSetting, year[i], LookupTable, true, Culture);
                                report1.DataSource = Ds1;
                                report1.CreateDocument(false);
                                Boolean Flag3 = true;
                                do
                                {
                                    if (report1.PrintingSystem.Pages.Count > 1 && Ds1.Tables[1].Rows.Count > 0 && Ds1.Tables[1].Rows[Ds1.Tables[1].Rows.Count - 1]["Block"].ToString().Trim().Equals(""))
                                    {
                                        Ds1.Tables[1].Rows.RemoveAt(Ds1.Tables[1].Rows.Count - 1);
                                        Ds1.Tables[1].AcceptChanges();
                                        report1.CreateDocument(false);
                                        if (report1.PrintingSystem.Pages.Count == 1) Flag3 = false;

                                    }
                                    else
                                    {
                                        Flag3 = false;
                                    }
                                    // If the trimming ends with more than one page, because a
                                    // non-blank row or an empty table was reached, a message is
                                    // shown and the method returns. That skips any remaining files
                                    // and the final collection, after restoring the culture.
                                    if (!Flag3 && report1.PrintingSystem.Pages.Count > 1)
                                    {
                                        // The message wording depends on whether the PrintConfig
                                        // option equals M.
                                        if (SystemHost.GetOption("PrintConfig").ToString().Equals("M"))
                                            System.Windows.MessageBox.Show("Check Detail must be help with Network.\nIf Printing started with multiple pages. You must check further detail. Check to ");
                                        else
                                        {

                                            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show("Check Detail Printing with default printer. Check further detail.");

                                        }
                                        report.Dispose();
                                        System.Threading.Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                                        return;
                                    }

                                } while (Flag3);




                            }


                            // IsSetCursor was set from IsDraft, so drafts are watermarked
                            // Unapproved and skip the mode 1 machine check.
                            if (Owner.IsSetCursor)
                            {
                                report.Watermark.Text = "Unapproved";
                                report.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                                report.Watermark.Font = new System.Drawing.Font(report.Watermark.Font.FontFamily, 26);

                                report.Watermark.TextTransparency = 150;
                                report.Watermark.ShowBehind = false;
                            }
                            else if (Mode == 1)
                            {
                                // In mode 1 a non-draft report is saved as PDF through
                                // SavePdfToDatabase when IsMachineAllowed returns true for the
                                // printer name; otherwise it gets a Printed watermark.
                                Owner.PrintSuccess = Owner.IsMachineAllowed(PrinterName);
                                if (Owner.PrintSuccess)
                                    Owner.SavePdfToDatabase(SystemHost, report, Ds1.Tables[0], SingleCheck);
                                else
                                {
                                    report.Watermark.Text = "Printed";
                                    report.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                                    report.Watermark.Font = new System.Drawing.Font(report.Watermark.Font.FontFamily, 26);

                                    report.Watermark.TextTransparency = 150;
                                }
                            }
                            // With DefaultPrint Y, the layout is round-tripped through a temporary
                            // file into a second report bound to the same data. Its document is
                            // built and its preview shown and closed, then the file is deleted.
                            // CensorStatus is then set to 2 in the shared data, so documents built
                            // from Ds1 later see 2.
                            if (DefaultPrint.Equals("Y"))
                            {
                                report.SaveLayout("temp11111.repx");
                                XtraReport report1 = new XtraReport();
                                report1.DataSource = Ds1;
                                report1.LoadLayout("temp11111.repx");

                                report1.CreateDocument(false);
                                report1.ShowPreview();
                                report1.ClosePreview();
                                File.Delete("temp11111.repx");
                                Ds1.Tables["ZzzCompany"].Rows[0]["CensorStatus"] = 2;
                            }
                            // Prints Copies times, so zero or negative prints nothing; only mode 0
                            // rebuilds the document here before each copy.
                            for (int k = 0; k < Copies; k++)
                            {
                                if (Mode == 0) report.CreateDocument(false);
                                report.Print();
                            }

                            // Each report is disposed and collection forced before the next file;
                            // the culture is restored only where it was changed above.
                            report.Dispose();
                            report = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                            if (!Culture.ToLower().Equals("english") && !Culture.ToLower().Trim().Equals("urdu"))
                                System.Threading.Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                        }
                    }
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }

            }

            /// <summary>
            /// Attached as StartPrint on every report in the batch, so all of them go to the single
            /// PrinterName.
            /// </summary>
            public void ApplyPrinterName(object sender, PrintDocumentEventArgs e)
            {
                e.PrintDocument.PrinterSettings.PrinterName = PrinterName;
            }
        }
    }
}

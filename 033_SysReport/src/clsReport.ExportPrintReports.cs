/*
 * Builds a DevExpress report for each layout path in a pipe-separated list, with every report
 * bound to one decrypted DataSet. For each path, a PreviewState holds the report and its print
 * tool. Handlers are attached to the preview form and the printing system before the layout is
 * loaded. The document is then generated, may have blank trailing detail rows trimmed, and is
 * formatted and given print options. It is then either previewed or handed to a one-second
 * DispatcherTimer. Any exception stops the remaining paths and is written to the error log.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Windows.Threading;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using System.Threading;
using SysLib;
using System.Globalization;
using System.IO;
using DevExpress.XtraBars;
namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        private sealed partial class ExportContext
        {
            public void PrintReports()
            {

                try
                {
                    ClsCrypt.SetRs_Path(Owner.ReportContext.M_StartUp_Path);
                    Owner.m_bShowUI = IsSilent;
                    DataSet ds = ClsCrypt.DecryptDataSet(ReportData);
                    // Adds the RtpMxTable table when it is missing, so a layout bound to it always
                    // finds one row: UserName holds Owner.ReportContext and UserID starts at 1.
                    if (ds.Tables.IndexOf(RtpMxTable) == -1)
                    {
                        DataTable dt = new DataTable(RtpMxTable);
                        dt.Columns.Add("UserName", typeof(object));
                        dt.Columns.Add("UserID", typeof(int));
                        DataRow dr = dt.Rows.Add(Owner.ReportContext, 1);
                        ds.Tables.Add(dt);
                    }
                    string[] m_arrPath = PageList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 0; i < m_arrPath.Length; i++)
                    {
                        if (m_arrPath[i] != "")
                        {
                            PreviewState state = new PreviewState();
                            state.Host = this;
                            // Resets the UI culture for every path, so an override set for an
                            // earlier page does not carry over.
                            System.Threading.Thread.CurrentThread.CurrentUICulture = Owner.ReportContext.SysCultureInfo;
                            if (PrinterName2.ToUpper() == "=" || PrinterName2.ToUpper().Trim() == ":")
                            {
                                // Takes the culture named by RtpStr but keeps the system number
                                // format and calendar, so only the language changes.
                                CultureInfo curr = new CultureInfo(RtpStr);
                                curr.NumberFormat = Owner.ReportContext.SysCultureInfo.NumberFormat;
                                curr.DateTimeFormat.Calendar = Owner.ReportContext.SysCultureInfo.DateTimeFormat.Calendar;
                                System.Threading.Thread.CurrentThread.CurrentUICulture = curr;
                            }

                            state.Report = new XtraReport();
                            state.Report.DataSource = ds;

                            state.PrintTool = new ReportPrintTool(state.Report);
                            // These handlers are attached before LoadLayout and CreateDocument, so
                            // they are in place when the form and the print job run.
                            state.PrintTool.PreviewForm.FormClosed += state.OnFormClosed;
                            state.PrintTool.PreviewForm.Shown += MaximizeForm;
                            // Just before printing, ExportPrintDocument points the print job at
                            // DisplayName.
                            state.PrintTool.PrintingSystem.StartPrint += ExportPrintDocument;

                            state.PrintTool.PreviewForm.KeyPreview = true;
                            state.PrintTool.PreviewForm.KeyDown += Owner.OnEscapeKeyPressed;

                            state.Report.LoadLayout(m_arrPath[i]);
                            // The onPageReady callback sees the report after its layout is loaded
                            // and before InitReport and document generation.
                            if (Owner.onPageReady != null)
                                Owner.onPageReady.Invoke(state.Report, ExportTitle, Owner.ReportContext, ReportTitle, PageList, ParameterTable, PrinterName2);

                            state.PrintTool.PrintingSystem.AddCommandHandler(new ExportCommandHandler(ExportTitle, state.Report, ds, Owner.ReportContext, m_arrPath[i]));
                            state.PrintTool.PreviewForm.Load += Owner.OnPreviewFormLoad;
                            Owner.InitReport(state.Report);
                            state.PrintTool.PreviewForm.Load += AddExportButton;
                            // The document must exist here because the trimming loop below reads
                            // the page count.
                            state.Report.CreateDocument(false);

                            // With Copies of 1 or 3 and a second table, blank rows are dropped
                            // from the end of table 1 one at a time, and the document is rebuilt
                            // after each. For example, with three trailing blank rows across two
                            // pages, trimming stops as soon as the page count reaches 1, when the
                            // last row is not blank, or when the table is empty.
                            if (Copies > 0 && ds.Tables.Count > 1 && Copies != 2)
                            {
                                bool trimRows = true;
                                while (trimRows)
                                {
                                    DataTable detail = ds.Tables[1];
                                    if (detail.Rows.Count > 0 && detail.Rows[detail.Rows.Count - 1]["EMPTY_CHECK_COLUMN"].ToString().Trim() == "")
                                    {
                                        detail.Rows.RemoveAt(detail.Rows.Count - 1);
                                        detail.AcceptChanges();
                                        state.Report.CreateDocument(false);
                                        if (state.Report.PrintingSystem.Pages.Count == 1)
                                            trimRows = false;
                                    }
                                    else
                                        trimRows = false;
                                }
                            }

                            ClsReport.ReleaseResources();
                            Owner.ApplyReportFormat(state.Report);
                            Owner.ApplyPrintOption(state.Report, Copies);
                            state.Report.ExportOptions.Xlsx.ExportMode = XlsxExportMode.SingleFile;

                            // Prints one copy from a fresh report built from the saved layout. It
                            // then sets UserID to 2 and rebuilds the main document, so the print
                            // and the later output are generated with UserID 1 and 2 in turn.
                            if (PrinterName == "COPY_PRINT_MODE")
                            {
                                // The layout file name is relative, so the file is written to and
                                // deleted from the current working directory.
                                state.Report.SaveLayout("TEMP_LAYOUT_FILE");
                                XtraReport copyReport = new XtraReport();
                                copyReport.DataSource = ds;
                                copyReport.LoadLayout("TEMP_LAYOUT_FILE");
                                copyReport.CreateDocument(false);
                                copyReport.Print();
                                copyReport.Dispose();
                                File.Delete("TEMP_LAYOUT_FILE");
                                ds.Tables[RtpMxTable].Rows[0]["UserID"] = 2;
                                state.Report.CreateDocument(false);
                            }

                            // A preview is shown when IsPreview is set or when more than one path
                            // is given. Otherwise the state is kept alive by a timer that ticks
                            // every 1000 ms.
                            if (IsPreview || m_arrPath.Length > 1)
                            {
                                state.Report.ShowPreview();
                                // Restores the system culture after the preview, but only on this
                                // branch; the timer branch leaves the override in place.
                                if (PrinterName2.ToUpper() == "=" || PrinterName2.ToUpper().Trim() == ":")
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = Owner.ReportContext.SysCultureInfo;
                            }
                            else
                            {
                                TimerState timerState = new TimerState();
                                timerState.Cleanup = state;
                                timerState.Host = this;
                                timerState.PollTimer = new DispatcherTimer();
                                timerState.PollTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                                timerState.PollTimer.Tick += timerState.OnTimerTick;
                                timerState.PollTimer.Start();
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // The exception is logged and not rethrown, so the caller sees no failure.
                    SmErrorLib.clsErrLog.LogFile_Write("ERRORS: In Class  names clsReport, Method name  ShowReport()  - Message: " + exp.Message + " StackTrace: " + exp.StackTrace);
                }
            }

            /// <summary>
            /// Shown handler: forces the preview form into the taskbar and maximizes it. It assumes
            /// the sender is a Form.
            /// </summary>
            private static void MaximizeForm(object sender, EventArgs e)
            {
                Form f = sender as Form;
                if (!f.ShowInTaskbar)
                    f.ShowInTaskbar = true;

                f.WindowState = FormWindowState.Maximized;
            }

            /// <summary>
            /// StartPrint handler: sets the printer name on the outgoing print document.
            /// </summary>
            public void ExportPrintDocument(object sender, PrintDocumentEventArgs e)
            {
                e.PrintDocument.PrinterSettings.PrinterName = DisplayName;
            }

            /// <summary>
            /// Load handler: adds a button to the first bar of the preview form, inserted at link
            /// index 22. The button's click is routed to a FontChangeHandler that holds this
            /// context and the form.
            /// </summary>
            public void AddExportButton(object sender, EventArgs e)
            {
                BarButtonItem button;
                FontChangeHandler handler = new FontChangeHandler();
                handler.Host = this;
                handler.PreviewForm = sender as PrintPreviewFormEx;
                button = new BarButtonItem(handler.PreviewForm.PrintBarManager, "BUTTON_CAPTION");
                button.ItemClick += handler.OnFontItemClick;
                handler.PreviewForm.PrintBarManager.Bars[0].ItemLinks.Insert(22, button);
            }

            private sealed partial class PreviewState
            {
                /// <summary>
                /// Bundles one page's report, print tool and owning context, so the form-closed and
                /// timer handlers can reach them after the loop moves on.
                /// </summary>
                public ExportContext Host;
                public XtraReport Report;
                public ReportPrintTool PrintTool;
            }
        }
    }
}

/*
 * Builds and shows DevExpress previews for one or more report layout files, all bound to a private
 * copy of the caller's DataSet. First it adds a one-row helper table if the copy lacks it. It then
 * loops over the '|'-separated paths in Title. For each existing file it loads the layout, lets
 * the onPageReady callback adjust it, and adds one subreport per Language entry to a chosen band.
 * It renders the report and may trim trailing blank rows. The preview then opens as a blocking
 * dialog or through a one-second DispatcherTimer. Culture is switched per report and restored only
 * after a dialog closes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;

using App.Holders;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        private sealed partial class PreviewWorker
        {
            public void BuildPreview()
            {
                try
                {
                    // One data context is shared by every report path and every handler below, so
                    // changes made for one report, such as trimmed rows or OPID, stay visible to
                    // the reports that follow.
                    ReportDataContext loDataContext = new ReportDataContext();
                    // Relative paths used later, such as the layout paths taken from Title,
                    // resolve against the startup folder from here on.
                    Directory.SetCurrentDirectory(Owner.ReportContext.M_StartUp_Path);
                    Owner.IsPrintEnabled = AllowPrint;
                    // DataSet.Copy duplicates both structure and rows, so the row trimming and
                    // OPID update below never touch the caller's DataSource.
                    loDataContext.ReportDataSet = DataSource.Copy();

                    // The helper table is created only when missing, with one row: AreaID holds
                    // the ReportContext object and OPID starts at 1.
                    if (loDataContext.ReportDataSet.Tables.IndexOf(StringTable.Get(125)) == -1)
                    {
                        DataTable loTable = new DataTable(StringTable.Get(125));
                        loTable.Columns.Add("AreaID", typeof(object));
                        loTable.Columns.Add("OPID", typeof(int));
                        loTable.Rows.Add(Owner.ReportContext, 1);
                        loDataContext.ReportDataSet.Tables.Add(loTable);
                    }

                    // Paths that do not exist are skipped silently, and having more than one path
                    // forces dialog mode below.
                    string[] loReportPaths = Title.Split('|');
                    for (int i = 0; i < loReportPaths.Length; i++)
                    {
                        if (File.Exists(loReportPaths[i]))
                        {
                            // Each report gets its own close handler, which holds the document and
                            // print tool that later handlers reach through it.
                            PreviewCloseHandler loCloseHandler = new PreviewCloseHandler();
                            loCloseHandler.DataHolder = loDataContext;
                            loCloseHandler.Parent = this;

                            // The culture is reset to the system culture for every report, then
                            // replaced for the two ReportFile values. That replacement keeps the
                            // system number format and short date pattern but takes everything
                            // else from StringTable entry 114.
                            Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                            if (ReportFile.ToLower().Equals(StringTable.Get(86)) || ReportFile.ToLower().Trim().Equals(StringTable.Get(93)))
                            {
                                CultureInfo loCulture = new CultureInfo(StringTable.Get(114));
                                loCulture.NumberFormat = Owner.ReportContext.SysCultureInfo.NumberFormat;
                                loCulture.DateTimeFormat.ShortDatePattern = Owner.ReportContext.SysCultureInfo.DateTimeFormat.ShortDatePattern;
                                Thread.CurrentThread.CurrentCulture = loCulture;
                            }

                            loCloseHandler.ReportDocument = new XtraReport();
                            loCloseHandler.ReportDocument.DataSource = loDataContext.ReportDataSet;
                            loCloseHandler.PrintTool = new ReportPrintTool(loCloseHandler.ReportDocument);
                            loCloseHandler.PrintTool.PreviewForm.FormClosed += new FormClosedEventHandler(loCloseHandler.OnPreviewClosed);
                            loCloseHandler.PrintTool.PreviewForm.Shown += new EventHandler(MaximizeForm);
                            loCloseHandler.PrintTool.PrintingSystem.StartPrint += new PrintDocumentEventHandler(HandlePrintDocument);
                            // KeyPreview lets the form see key presses before its child controls,
                            // so OnEscapeKeyPressed receives them even when a control has focus.
                            loCloseHandler.PrintTool.PreviewForm.KeyPreview = true;
                            loCloseHandler.PrintTool.PreviewForm.KeyDown += new KeyEventHandler(Owner.OnEscapeKeyPressed);
                            loCloseHandler.ReportDocument.LoadLayout(loReportPaths[i]);

                            // Each Language entry has the form name or name:offset. The name picks
                            // a subreport file, and the offset is a float added to later vertical
                            // positions.
                            string[] loParameterNames = Language.Split('|');
                            //赋值报表参数
                            if (Owner.onPageReady != null)
                            {
                                // The callback receives only the name parts, joined with
                                // StringTable entry 2558; for "A:10|B" the joined names are A and
                                // B.
                                string[] loParameters = new string[loParameterNames.Length];
                                loParameterNames.CopyTo(loParameters, 0);
                                for (int j = 0; j < loParameters.Length; j++)
                                {
                                    loParameters[j] = loParameters[j].Split(':')[0];
                                }
                                Owner.onPageReady.Invoke(loCloseHandler.ReportDocument, Caption, Owner.ReportContext, string.Join(StringTable.Get(2558), loParameters), Title, ResultTable, ReportFile);
                            }

                            // Load handlers run in subscription order, so OnPreviewFormLoad runs
                            // before AddPrintButton, with PrepareReport called between the two
                            // subscriptions.
                            loCloseHandler.PrintTool.PreviewForm.Load += new EventHandler(Owner.OnPreviewFormLoad);
                            Owner.PrepareReport(loCloseHandler.ReportDocument);
                            loCloseHandler.PrintTool.PreviewForm.Load += new EventHandler(AddPrintButton);

                            Band loTargetBand = null;
                            // Only the first band whose BandKind text equals ExportPath is used;
                            // if none matches, no subreports are added and a null band goes to the
                            // export handler.
                            foreach (Band loBand in loCloseHandler.ReportDocument.Bands)
                            {
                                if (loBand.BandKind.ToString().Equals(ExportPath))
                                {
                                    loTargetBand = loBand;
                                    break;
                                }
                            }

                            if (loTargetBand != null)
                            {
                                string loReportFolder = Path.GetDirectoryName(loReportPaths[i]);
                                float loOffsetY = 0f;
                                float loSubreportHeight = 40f;
                                // Vertical position is 40 times the entry index plus the running
                                // sum of offsets from entries whose files exist. For "A:10|B|C:5"
                                // the positions are 10, 50 and 95. A missing file still uses up
                                // its index, so it leaves a 40-unit gap.
                                for (int j = 0; j < loParameterNames.Length; j++)
                                {
                                    SubreportHandler loSubreportHandler = new SubreportHandler();
                                    loSubreportHandler.PreviewState = loCloseHandler;
                                    loSubreportHandler.DataHolder = loDataContext;
                                    loSubreportHandler.Parent = this;

                                    string[] loParameterParts = loParameterNames[j].Split(':');
                                    loSubreportHandler.Subreport = new XRSubreport();
                                    loSubreportHandler.Subreport.Name = StringTable.Get(2561) + j.ToString();

                                    // The subreport path is the layout's folder, StringTable entry
                                    // 1222, the name part, and StringTable entry 2584.
                                    string loSubreportPath = loReportFolder + StringTable.Get(1222) + loParameterParts[0] + StringTable.Get(2584);
                                    if (File.Exists(loSubreportPath))
                                    {
                                        loSubreportHandler.Subreport.ReportSourceUrl = loSubreportPath;
                                        loSubreportHandler.Subreport.BeforePrint += new System.Drawing.Printing.PrintEventHandler(loSubreportHandler.PrintSubreport);
                                        loSubreportHandler.Subreport.HeightF = loSubreportHeight;
                                        if (loParameterParts.Length > 1)
                                        {
                                            // Convert.ToSingle parses with the thread culture set
                                            // above, so the decimal separator in the offset must
                                            // match that culture.
                                            loOffsetY += Convert.ToSingle(loParameterParts[1]);
                                        }
                                        loSubreportHandler.Subreport.LocationF = new PointF(0f, loSubreportHeight * j + loOffsetY);
                                        loTargetBand.Controls.Add(loSubreportHandler.Subreport);
                                    }
                                }
                            }

                            loCloseHandler.PrintTool.PrintingSystem.AddCommandHandler(new ExportCommandHandler(Caption, loCloseHandler.ReportDocument, loDataContext.ReportDataSet, Owner.ReportContext, loReportPaths[i], loTargetBand));
                            // This first render is needed because the trimming loop below compares
                            // page counts against it.
                            loCloseHandler.ReportDocument.CreateDocument(false);

                            // Trimming runs only when PageCount is positive but not 2 and the data
                            // has a second table. Each pass drops the last row of Tables[1] while
                            // its column from entry 2300 is blank, then re-renders. The loop stops
                            // at one page, at a non-blank last row, or when the table is empty.
                            if (PageCount > 0 && loDataContext.ReportDataSet.Tables.Count > 1 && PageCount != 2)
                            {
                                bool lbTrimming = true;
                                while (lbTrimming)
                                {
                                    DataRowCollection loRows = loDataContext.ReportDataSet.Tables[1].Rows;
                                    if (loRows.Count > 0 && loRows[loRows.Count - 1][StringTable.Get(2300)].ToString().Trim().Equals(""))
                                    {
                                        loRows.RemoveAt(loRows.Count - 1);
                                        // AcceptChanges commits the removal so the re-render sees
                                        // only the remaining rows.
                                        loDataContext.ReportDataSet.Tables[1].AcceptChanges();
                                        loCloseHandler.ReportDocument.CreateDocument(false);
                                        if (loCloseHandler.ReportDocument.PrintingSystem.Pages.Count == 1) lbTrimming = false;
                                    }
                                    else
                                    {
                                        lbTrimming = false;
                                    }
                                }
                            }

                            ClsReport.PrePrintReport_Finish();
                            Owner.ApplyPageSettings(loCloseHandler.ReportDocument);
                            // PageCount is passed on as the print-copy setting after the page
                            // settings are applied.
                            Owner.SetPrintCopies(loCloseHandler.ReportDocument, PageCount);
                            loCloseHandler.ReportDocument.ExportOptions.Xlsx.ExportMode = XlsxExportMode.SingleFile;

                            // For the user name in entry 1605, the preview layout is saved to a
                            // file and reloaded into a second report. That report is printed
                            // directly while OPID is still 1. The file is then deleted, OPID
                            // becomes 2, and the preview is rendered again so it shows the new
                            // value.
                            if (UserName.Equals(StringTable.Get(1605)))
                            {
                                loCloseHandler.ReportDocument.SaveLayout(StringTable.Get(1459));
                                XtraReport loCopyReport = new XtraReport();
                                loCopyReport.DataSource = loDataContext.ReportDataSet;
                                loCopyReport.LoadLayout(StringTable.Get(1459));
                                loCopyReport.CreateDocument(false);
                                loCopyReport.Print();
                                loCopyReport.Dispose();
                                File.Delete(StringTable.Get(1459));
                                loDataContext.ReportDataSet.Tables[StringTable.Get(125)].Rows[0]["OPID"] = 2;
                                loCloseHandler.ReportDocument.CreateDocument(false);
                            }

                            // ShowPreviewDialog blocks until the preview closes, and only then is
                            // the system culture restored for the special report files.
                            if (IsModal || loReportPaths.Length > 1)
                            {
                                loCloseHandler.ReportDocument.ShowPreviewDialog();
                                if (ReportFile.ToLower().Equals(StringTable.Get(86)) || ReportFile.ToLower().Trim().Equals(StringTable.Get(93)))
                                {
                                    Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                                }
                            }
                            else
                            {
                                // The non-modal path shows nothing directly: a DispatcherTimer
                                // ticks every 1000 ms with the shared state. It ticks only while
                                // the dispatcher of the thread that created it is running.
                                PreviewTimerState loTimerState = new PreviewTimerState();
                                loTimerState.PreviewState = loCloseHandler;
                                loTimerState.DataHolder = loDataContext;
                                loTimerState.Parent = this;
                                loTimerState.RefreshTimer = new DispatcherTimer();
                                loTimerState.RefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                                loTimerState.RefreshTimer.Tick += new EventHandler(loTimerState.OnTimerTick);
                                loTimerState.RefreshTimer.Start();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception at any step ends the whole loop, so later report paths are not
                    // shown, and the full exception text appears in a WPF message box.
                    System.Windows.MessageBoxResult mesResult = System.Windows.MessageBox.Show(ex.ToString());
                }
            }
        }
    }
}

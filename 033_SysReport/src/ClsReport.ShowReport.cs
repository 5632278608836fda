/*
 * Builds and shows a report preview: ShowReport copies the request data, adds the schema of the
 * ReportCategory query read through a pooled connection, attaches the print tool and preview-form
 * events, and shows the preview one second later from a DispatcherTimer tick. PreviewState holds
 * the document, print tool and timer that those handlers still need after ShowReport returns. On
 * preview load an extra bar button is added that lets the user pick the header/footer font, saves
 * it, closes the form, disposes the document and calls ViewReport again to rebuild it.
 * PreviewPoller brings a preview form to the front on each timer tick, and PrintRequest only
 * carries print parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Threading;

using DevExpress.XtraReports.UserDesigner;
using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Design;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraBars;

using GlobalUsings;
using SysLib;

namespace SysReport
{
    public partial class ClsReport:MarshalByRefObject 
    {
        private sealed partial class ReportParameters
        {
            /// <summary>
            /// The order of steps matters: the culture is set before the document is built and laid
            /// out, then restored, and the preview is opened only from the timer tick after every
            /// handler is attached.
            /// </summary>
            public void ShowReport()
            {
                System.Globalization.CultureInfo ConstNewCulture;
                DataSet dsReport;
                int SysO_Index;
                SqlDataAdapter daTmp;
                DataTable TbFillError;
                ReportPrintTool printTool;
                PreviewState state = new PreviewState();
                state.Parent = this;
                Owner.IsPreviewMode = IsPreview;
                System.Threading.Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                // For these two language codes the number format is taken from the culture named
                // by Str723.FRFRNUM, but the context's own decimal separator is kept; the thread
                // culture goes back to the context culture once the layout is applied.
                if (LanguageCode.ToUpper() == Str548.MYBASE ||
                    LanguageCode.ToUpper().Trim() == Str548.LOADREPORT)
                {
                    ConstNewCulture = (System.Globalization.CultureInfo)Owner.ReportContext.SysCultureInfo.Clone();
                    ConstNewCulture.NumberFormat = new System.Globalization.CultureInfo(GlobalUsings.Str723.FRFRNUM).NumberFormat;
                    ConstNewCulture.NumberFormat.NumberDecimalSeparator = Owner.ReportContext.SysCultureInfo.NumberFormat.NumberDecimalSeparator;
                    System.Threading.Thread.CurrentThread.CurrentCulture = ConstNewCulture;
                }

                state.Document = new XtraReport();
                // A copy is used, so the schema fill and the added FILLERROR table leave Data
                // untouched; OnChooseFont later passes that same Data to ViewReport.
                dsReport = Data.Copy();
                SysO_Index = Owner.ReportContext.GetIndex();
                // The slot returned by GetIndex picks both the status entry and the connection
                // used by the adapter below.
                Owner.ReportContext.QConnectStatus[SysO_Index] = 1;

                //---open by Connection string
                daTmp = new SqlDataAdapter(ReportCategory, Owner.ReportContext.QConnection[SysO_Index]);
                // SchemaType.Source adds the query's tables and columns as the source defines
                // them, but no rows.
                daTmp.FillSchema(dsReport, SchemaType.Source);

                // The FILLERROR table is added only when the data has no table of that name; it
                // holds one row whose single column is the ReportContext object.
                if (dsReport.Tables.IndexOf(Str548.FILLERROR) == -1)
                {
                    TbFillError = new DataTable(Str548.FILLERROR);
                    TbFillError.Columns.Add(Str548.SYSOBJ, typeof(System.Object));
                    TbFillError.Rows.Add(new object[] { Owner.ReportContext });

                    dsReport.Tables.Add(TbFillError);
                }

                state.Document.DataSource = dsReport;
                state.Document.DataAdapter = daTmp;

                printTool = new ReportPrintTool(state.Document);
                state.PrintTool = printTool;
                printTool.PrintingSystem.StartPrint += new DevExpress.XtraPrinting.PrintDocumentEventHandler(state.OnPrintDocument);
                // KeyPreview lets the form see key presses before its controls do, so the Escape
                // handler runs whichever control has focus.
                printTool.PreviewForm.KeyPreview = true;
                printTool.PreviewForm.KeyDown += new KeyEventHandler(Owner.OnEscapeKeyPressed);
                state.Document.Name = ReportTitle;

                // The cast to object makes this a plain null check on the delegate; the callback
                // is skipped when nothing is subscribed.
                if ((object)Owner.onPageReady != null)
                    Owner.onPageReady(state.Document, ObjectName, Owner.ReportContext, Caption, ReportTitle, ReportTable, LanguageCode);

                // Load handlers run in the order they were added, so OnPreviewFormLoad runs before
                // OnPreviewShown adds the font button.
                printTool.PreviewForm.Load += new EventHandler(Owner.OnPreviewFormLoad);
                Owner.ConfigureReport(state.Document);
                printTool.PreviewForm.Load += new EventHandler(state.OnPreviewShown);
                // CreateDocument(true) builds the pages in the background, while settings and
                // layout are applied below.
                state.Document.CreateDocument(true);
                ClsReport.BeforeShowReport();
                Owner.ApplyReportSettings(state.Document);
                Owner.ApplyLayout(state.Document, Layout);

                if (LanguageCode.ToUpper() == Str548.MYBASE ||
                    LanguageCode.ToUpper().Trim() == Str548.LOADREPORT)
                    System.Threading.Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;

                // The tick calls ShowPreview and then stops the timer, so the preview opens once,
                // about 1000 ms after ShowReport returns.
                state.RefreshTimer = new System.Windows.Threading.DispatcherTimer();
                state.RefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                state.RefreshTimer.Tick += new EventHandler(state.OnTimerTick);
                state.RefreshTimer.Start();
            }

            /// <summary>
            /// Keeps the objects the print, load and tick handlers share, because ShowReport's
            /// locals are gone by the time those events fire.
            /// </summary>
            private sealed class PreviewState
            {
                public ReportParameters Parent;
                public XtraReport Document;
                public DispatcherTimer RefreshTimer;
                public ReportPrintTool PrintTool;

                public void OnPrintDocument(object sender, DevExpress.XtraPrinting.PrintDocumentEventArgs e)
                {
                    // ReportPathName is used as the printer name for every print started from this
                    // preview.
                    e.PrintDocument.PrinterSettings.PrinterName = Parent.ReportPathName;
                }

                public void OnPreviewShown(object sender, EventArgs e)
                {
                    DevExpress.XtraBars.BarButtonItem barButtonItem1;
                    PreviewFormState formState = new PreviewFormState();
                    formState.Parent = this;
                    formState.Owner = Parent;
                    // The cast uses "as", so PreviewForm is null if the sender is not a
                    // PrintPreviewFormEx.
                    formState.PreviewForm = sender as DevExpress.XtraPrinting.Preview.PrintPreviewFormEx;

                    // The "Open" button is inserted at position 22 of the first bar's links, so
                    // that bar must already hold at least 22 links.
                    barButtonItem1 = new DevExpress.XtraBars.BarButtonItem(formState.PreviewForm.PrintBarManager, "Open");
                    barButtonItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(formState.OnChooseFont);
                    DevExpress.XtraBars.BarItemLink barItemThin =
                        formState.PreviewForm.PrintBarManager.Bars[0].ItemLinks.Insert(22, barButtonItem1);
                }

                public void OnTimerTick(object sender, EventArgs e)
                {
                    PrintTool.ShowPreview();
                    RefreshTimer.Stop();
                }

                /// <summary>
                /// Links the preview form to the state and the parameters, so the font handler can
                /// rebuild the report with the same inputs.
                /// </summary>
                private sealed class PreviewFormState
                {
                    public PreviewState Parent;
                    public ReportParameters Owner;
                    public DevExpress.XtraPrinting.Preview.PrintPreviewFormEx PreviewForm;

                    public void OnChooseFont(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
                    {
                        System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog();
                        fontDialog.AllowVerticalFonts = false;
                        fontDialog.FontMustExist = true;
                        fontDialog.AllowVectorFonts = true;
                        // The preference holds "family;size". For "Arial;12" the dialog opens with
                        // Arial at 12; if the size does not parse, 10 is used. A value with no ';'
                        // makes Split(';')[1] throw.
                        string headerFooterFont = Owner.Owner.ReportContext.GetPreferences(SysObj.Constants.SysReport_HeaderFooter_Font).ToString();
                        float size = 10;
                        float parsedSize;
                        if (float.TryParse(headerFooterFont.Split(';')[1], out parsedSize))
                            size = parsedSize;
                        var _font = new System.Drawing.Font(headerFooterFont.Split(';')[0], size);
                        fontDialog.Font = _font;
                        if (fontDialog.ShowDialog() == DialogResult.OK)
                        {
                            // The choice is saved in the same "family;size" form, with the float
                            // size written in the current culture.
                            Owner.Owner.ReportContext.SetPreferences(SysObj.Constants.SysReport_HeaderFooter_Font, fontDialog.Font.FontFamily.Name + ';' + fontDialog.Font.Size);
                            // The form is closed and the document disposed before ViewReport runs
                            // again with every original parameter, so the report is rebuilt with
                            // the new font.
                            PreviewForm.Close();
                            Parent.Document.Dispose();
                            Parent.Document = null;
                            Owner.Owner.ViewReport(Owner.ReportTitle, Owner.Data, Owner.ObjectName, Owner.ReportCategory, Owner.Layout, Owner.IsPreview, Owner.Caption, Owner.ReportTable, Owner.LanguageCode, Owner.ReportPathName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls a preview form from a timer until it has been confirmed in the foreground several
        /// times.
        /// </summary>
        private sealed class PreviewPoller
        {
            public DevExpress.XtraPrinting.Preview.PrintPreviewFormEx PreviewForm;
            public int RetryCount;
            public DispatcherTimer RefreshTimer;

            public void PollPreview(object sender, EventArgs e)
            {
                IntPtr foregroundWindow;
                if (!PreviewForm.IsDisposed)
                {
                    PreviewForm.Activate();
                    // While the form is not the foreground window it is pushed to the front on
                    // each tick, and RetryCount is left unchanged.
                    foregroundWindow = ClsReport.GetForegroundWindowHandle();
                    if (foregroundWindow != PreviewForm.Handle)
                    {
                        ClsReport.BringWindowToFront(PreviewForm.Handle);
                    }
                    else if (RetryCount++ > 5)
                    {
                        RefreshTimer.Stop();
                    }
                }
            }
        }

        private sealed partial class PrintRequest
        {
            /// <summary>
            /// Print settings held together for one print call; the members have no logic of their
            /// own.
            /// </summary>
            public ClsReport Owner;
            public string PageNames;
            public DataSet Data;
            public string ObjectName;
            public short Copies;
            public int Layout;
            public bool IsPrintable;
            public string Caption;
            public DataTable Table;
            public bool IsFiltered;
            public string Filter;
            public string PrinterName;
            public string ConnectionName;
        }
    }
}

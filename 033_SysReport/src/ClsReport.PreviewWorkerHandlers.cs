/*
 * Event handlers and small state holders that drive a report preview window. The preview form is
 * maximized as an MDI container. Printing is routed to the printer named by the worker's report
 * code, and a font button is added to the preview toolbar. Choosing a font saves it to the font
 * parameter, closes the preview and re-runs ViewReport with the worker's stored arguments. Handler
 * objects carry references to the worker and to a shared ReportDataContext, so the close,
 * subreport and timer callbacks all work on the same report, print tool and dataset.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

using DevExpress.XtraBars;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraReports.UI;

using SysLib;


namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        private sealed partial class PreviewWorker
        {
            private static void MaximizeForm(object sender, EventArgs e)
            {
                Form DlgPreview = sender as Form;
                // The form is made an MDI container, if it is not one already, before it is
                // maximized.
                if (!DlgPreview.IsMdiContainer) DlgPreview.IsMdiContainer = true;

                DlgPreview.WindowState = FormWindowState.Maximized;
            }

            public void HandlePrintDocument(object sender, PrintDocumentEventArgs e)
            {
                // The printer name is set from ReportCode, so each report code maps to a printer
                // with that name.
                e.PrintDocument.PrinterSettings.PrinterName = this.ReportCode;
            }

            public void AddPrintButton(object sender, EventArgs e)
            {
                BarButtonItem DynamicItem;
                // A separate handler object carries the worker and the preview form into the
                // ItemClick callback, which has no other way to reach them.
                PrintButtonHandler Handler = new PrintButtonHandler();
                Handler.Parent = this;
                Handler.PreviewForm = sender as PrintPreviewFormEx;

                // The button caption is looked up as a language message, so it follows the current
                // language.
                DynamicItem = new BarButtonItem(Handler.PreviewForm.PrintBarManager, this.Owner.ReportContext.CUtil.GetSmLanguageMessage((int)SysConstant.Language.FONT_CHANGE));
                DynamicItem.ItemClick += new ItemClickEventHandler(Handler.ChooseFont);
                // The button is placed at index 22 of the first bar's links.
                Handler.PreviewForm.PrintBarManager.Bars[0].ItemLinks.Insert(22, DynamicItem);
            }

            /// <summary>
            /// A single instance is passed to several handlers, so assigning ReportDataSet once is
            /// seen by all of them.
            /// </summary>
            private sealed class ReportDataContext
            {
                public DataSet ReportDataSet;
            }

            private sealed class PreviewCloseHandler
            {
                public ReportDataContext DataHolder;
                public PreviewWorker Parent;
                public XtraReport ReportDocument;
                public ReportPrintTool PrintTool;

                public void OnPreviewClosed(object sender, FormClosedEventArgs e)
                {
                    Form DlgPreview = sender as Form;
                    // The owner's key and load handlers are removed before disposal, so the owner
                    // keeps no references to the closed form.
                    DlgPreview.KeyDown -= new KeyEventHandler(this.Parent.Owner.OnEscapeKeyPressed);
                    DlgPreview.Load -= new EventHandler(this.Parent.Owner.OnPreviewLoad);
                    DlgPreview.Dispose();
                    PrintTool.Dispose();
                    PrintTool = null;
                    ReportDocument.Dispose();
                    ReportDocument = null;
                    // The second collection reclaims objects whose finalizers ran during
                    // WaitForPendingFinalizers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }

            private sealed class PrintButtonHandler
            {
                public PreviewWorker Parent;
                public PrintPreviewFormEx PreviewForm;

                public void ChooseFont(object sender, ItemClickEventArgs e)
                {
                    FontDialog FontDlg = new FontDialog();
                    FontDlg.AllowVerticalFonts = false;
                    FontDlg.ShowColor = true;
                    FontDlg.ShowEffects = true;

                    // The font parameter must have the form "name;size", for example "Arial;12",
                    // which gives family Arial and size 12. Without a semicolon, index 1 throws.
                    string FontInfo = Convert.ToString(this.Parent.Owner.ReportContext.Parameter(SysConstant.Language.FONT));
                    float FontSize = 10;
                    float.TryParse(FontInfo.Split(new char[] { ';' })[1], out FontSize);
                    Font OPhotoGraph = new System.Drawing.Font(FontInfo.Split(new char[] { ';' })[0], FontSize);
                    FontDlg.Font = OPhotoGraph;

                    if (FontDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (Convert.ToString((object)FontDlg.Font.Style) == "")
                        {
                            // The font is saved back in the same "name;size" form that the dialog
                            // reads when it next opens.
                            this.Parent.Owner.ReportContext.Parameter(SysConstant.Language.FONT, FontDlg.Font.Name + SysConstant.Symbols.SEMICOLON + FontDlg.Font.Size);
                            // The current preview is closed first, which runs its close handler
                            // and disposes it. The report is then rebuilt with the worker's
                            // original arguments and the new font.
                            this.PreviewForm.Close();
                            this.Parent.Owner.ViewReport(
                                this.Parent.Title, this.Parent.DataSource, this.Parent.Caption, this.Parent.IsModal, this.Parent.PageCount, this.Parent.AllowPrint, this.Parent.ResultTable,
                                this.Parent.ReportFile, this.Parent.ReportCode, this.Parent.UserName, this.Parent.Language, this.Parent.ThemeName, this.Parent.ExportPath
                            );
                        }
                        else
                        {
                            System.Windows.MessageBoxResult MsgResult = System.Windows.MessageBox.Show("");
                        }
                    }
                }
            }

            private sealed class SubreportHandler
            {
                public PreviewCloseHandler PreviewState;
                public ReportDataContext DataHolder;
                public PreviewWorker Parent;
                public XRSubreport Subreport;

                public void PrintSubreport(object sender, System.Drawing.Printing.PrintEventArgs e)
                {
                    // The subreport is rebound to the shared dataset each time it prints, so it
                    // reads the dataset held at print time.
                    Subreport.ReportSource.DataSource = DataHolder.ReportDataSet;
                }
            }

            private sealed class PreviewTimerState
            {
                public PreviewCloseHandler PreviewState;
                public ReportDataContext DataHolder;
                public PreviewWorker Parent;
                public DispatcherTimer RefreshTimer;

                /// <summary>
                /// Builds the document once and then stops the timer, so the timer acts as a
                /// one-shot deferred call.
                /// </summary>
                public void OnTimerTick(object sender, EventArgs e)
                {
                    PreviewState.ReportDocument.CreateDocument();
                    if (Path.GetExtension(Parent.ReportFile) == "" || Path.GetExtension(Parent.ReportFile).ToLower() == "")
                        Thread.CurrentThread.CurrentCulture = Parent.Owner.ReportContext.SysCultureInfo;
                    RefreshTimer.Stop();
                }
            }
        }

        private sealed partial class ReportParameters
        {
            /// <summary>
            /// Holds the arguments of one report run as plain public fields, with Owner pointing
            /// back to the ClsReport instance.
            /// </summary>
            public ClsReport Owner;
            public string ReportTitle;
            public DataSet Data;
            public string ObjectName;
            public string ReportCategory;
            public int Layout;
            public bool IsPreview;
            public string Caption;
            public DataTable ReportTable;
            public string LanguageCode;
            public string ReportPathName;
        }
    }
}

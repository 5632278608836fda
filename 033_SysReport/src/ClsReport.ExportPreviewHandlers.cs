/*
 * Handlers nested in ClsReport respond to the report preview form closing, to a font menu item
 * click and to a dispatcher timer tick, while PreviewWorker only carries report parameters. The
 * handler classes hold references to an ExportContext host, and the timer handler also holds a
 * PreviewState. PreviewState's close handler clears its PrintTool and Report fields, and the timer
 * handler reads Report from that same shared PreviewState. The font handler stores the chosen font
 * as a setting on the owner's ReportContext, then calls ViewReport again with the host's stored
 * arguments.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using SysOperations;
using System.Windows.Forms;


using System.Xml.Schema;


using analysis = SysAnalysis;
using Error = SmErrorLib.clsErrorHandler;
using AppReport = SysReport.AppReport;

using CustomReports;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraBars;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraEditors;

using Forms = System.Windows.Forms;

using App.Holders;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        private sealed partial class ExportContext
        {
            private sealed partial class PreviewState
            {
                /// <summary>
                /// The form comes from sender and is null if sender is not a Form. PrintTool and
                /// Report are each passed to a holder call before their field is set to null.
                /// </summary>
                public void OnFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs args)
                {
                    System.Windows.Forms.Form form = sender as System.Windows.Forms.Form;
                    InstanceHolder03.Invoke(form, new System.Windows.Forms.KeyEventHandler(Host.Owner.OnEscapeKeyPressed));
                    InstanceHolder117.Invoke(form, new System.EventHandler(Host.Owner.OnPreviewFormEvent));
                    SingletonHolder155.Invoke(form);
                    InstanceHolder047.Invoke(PrintTool);
                    PrintTool = null;
                    SingletonHolder155.Invoke(Report);
                    Report = null;
                    InstanceHolder093.InvokeStatic();
                    CallHolderA.InvokeStatic();
                    InstanceHolder093.InvokeStatic();
                }
            }

            /// <summary>
            /// Host and PreviewForm must be assigned before OnFontItemClick runs, since it
            /// dereferences Host and passes PreviewForm on.
            /// </summary>
            private sealed class FontChangeHandler
            {
                public ExportContext Host;
                public DevExpress.XtraPrinting.Preview.PrintPreviewFormEx PreviewForm;
                public FontChangeHandler()
                {
                }
                public void OnFontItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs args)
                {
                    System.Windows.Forms.FontDialog dialog = SingletonHolder097.InvokeStatic();
                    SingletonHolder049.Invoke(dialog, false);
                    SingletonHolder036.Invoke(dialog, true);
                    SingletonHolder103.Invoke(dialog, true);
                    // The setting is read under the key from StringResources.Get(2436) and written
                    // back under that same key.
                    string setting = InstanceHolder037.Invoke(InstanceHolder034.Invoke(Host.Owner.ReportContext, StringResources.Get(2436)));
                    // 10 is the fallback size, passed by ref to the parser. The setting must
                    // contain at least one ';' so that index 1 exists: for "Name;12" the first
                    // part names the font and the second gives 12.
                    float size = 10f;
                    System.Drawing.Font font;
                    char[] separators = new char[]{';'};
                    CallHolderB.InvokeStatic(SingletonHolder017.Invoke(setting, separators)[1], ref size);
                    separators = new char[]{';'};
                    font = InstanceHolder068.InvokeStatic(SingletonHolder017.Invoke(setting, separators)[0], size);
                    SingletonHolder093.Invoke(dialog, font);
                    // Nothing is changed when the dialog closes with any result other than OK.
                    if (InstanceHolder009.Invoke(dialog) == System.Windows.Forms.DialogResult.OK)
                    {
                        // When the check of the chosen font against resource 2459 fails, only a
                        // message from resource 2474 is passed on and the stored setting stays as
                        // it was.
                        bool isAllowed = SingletonHolder094.Invoke(InstanceHolder037.Invoke(InstanceHolder145.Invoke(CallHolderC.Invoke(dialog))), StringResources.Get(2459));
                        if (!isAllowed)
                        {
                            InstanceHolder21.InvokeStatic(StringResources.Get(2474));
                        }
                        else
                        {
                            InstanceHolder093.ToString();
                            // The new setting joins two values taken from the chosen font with the
                            // separator from resource 2555. It is stored before PreviewForm is
                            // handed to CallHolderE and before ViewReport runs again.
                            InstanceHolder119.Invoke(Host.Owner.ReportContext, StringResources.Get(2436), InstanceHolder024.InvokeStatic(CallHolderD.Invoke(CallHolderC.Invoke(dialog)), StringResources.Get(2555), SingletonHolder070.Invoke(CallHolderC.Invoke(dialog))));
                            CallHolderE.Invoke(PreviewForm);
                            Host.Owner.ViewReport(Host.PageList, Host.ReportData, Host.ExportTitle, Host.IsPreview, Host.Copies, Host.IsSilent, Host.ReportTitle, Host.ParameterTable, Host.PrinterName2, Host.DisplayName, Host.PrinterName);
                        }
                    }
                }
            }

            private sealed class TimerState
            {
                public ExportContext.PreviewState Cleanup;
                public ExportContext Host;
                public System.Windows.Threading.DispatcherTimer PollTimer;
                public TimerState()
                {
                }
                /// <summary>
                /// Report comes from the shared PreviewState, which OnFormClosed sets to null once
                /// the form closes. The culture step runs only when a value derived from
                /// PrinterName2 matches resource 86 or 93. PollTimer is passed to its holder on
                /// every tick.
                /// </summary>
                public void OnTimerTick(object sender, System.EventArgs args)
                {
                    InstanceHolder090.Invoke(Cleanup.Report);
                    if (SingletonHolder094.Invoke(SingletonHolder096.Invoke(Host.PrinterName2), StringResources.Get(86)) || SingletonHolder094.Invoke(InstanceHolder099.Invoke(SingletonHolder096.Invoke(Host.PrinterName2)), StringResources.Get(93)))
                        InstanceHolder102.Invoke(InstanceHolder130.InvokeStatic(), Host.Owner.ReportContext.SysCultureInfo);
                    SingletonHolder054.Invoke(PollTimer);
                }
            }

        }

        private sealed partial class PreviewWorker
        {
            /// <summary>
            /// The constructor sets nothing, so each field keeps its default (null, false or 0)
            /// until the caller assigns it.
            /// </summary>
            public ClsReport Owner;
            public string Title;
            public System.Data.DataSet DataSource;
            public string Caption;
            public bool IsModal;
            public int PageCount;
            public bool AllowPrint;
            public System.Data.DataTable ResultTable;
            public string ReportFile;
            public string ReportCode;
            public string UserName;
            public string Language;
            public string ThemeName;
            public string ExportPath;
            private static System.EventHandler sharedEventHandler;
            public PreviewWorker()
            {
            }
        }
    }
}

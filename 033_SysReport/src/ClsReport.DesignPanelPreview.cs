/*
 * Customizes the property grid of a report designer and prints a saved report layout through a
 * preview form that stays hidden. ConfigureDesignPanel finds the design panel inside the designer
 * form with a recursive search. It then registers lookup editors for BorderSide and TextAlignment
 * and hooks a per-row callback that uses IsNameAllowed to give matching rows a plain text editor.
 * PreviewLauncher moves onto the owner's main window dispatcher, loads a layout file if it exists,
 * keeps the preview form hidden and prints. The remaining helpers read a registry value, set a
 * diagonal watermark on a report passed as sender, and hold per-report settings.
 */
using System;
using System.Windows.Threading;
using SysLib;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.XtraReports.UserDesigner.Native;
using System.Management;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.IO;
using DevExpress.XtraPrinting.Preview;

namespace SysReport
{
    public partial class ClsReport : System.MarshalByRefObject
    {
        /// <summary>
        /// Precondition: d must contain an XRDesignPanel that offers PropertyGridService, or an
        /// as-cast yields null and the next member access throws; each call also subscribes one
        /// more CustomRecordCellEdit handler.
        /// </summary>
        private void ConfigureDesignPanel(XRDesignFormEx d)
        {
            object obj = this.FindDesignPanel(d);
            XRDesignPanel xrdesignPanel = obj as XRDesignPanel;
            PropertyGridService propertyGridService = xrdesignPanel.GetService(typeof(PropertyGridService)) as PropertyGridService;
            PropertyGridControl propertyGrid = propertyGridService.PropertyGrid;
            RepositoryItemLookUpEdit repositoryItemLookUpEdit = new RepositoryItemLookUpEdit();
            // The 16 entries are None, All, the four single sides, the six pairs and the four
            // triples, so a flags value outside these combinations is not among the lookup
            // choices.
            BindingList<BorderSide> bindingList = new BindingList<BorderSide>();
            bindingList.Add(BorderSide.None);
            bindingList.Add(BorderSide.All);
            bindingList.Add(BorderSide.Left);
            bindingList.Add(BorderSide.Top);
            bindingList.Add(BorderSide.Right);
            bindingList.Add(BorderSide.Bottom);
            bindingList.Add(BorderSide.Left | BorderSide.Top);
            bindingList.Add(BorderSide.Left | BorderSide.Right);
            bindingList.Add(BorderSide.Left | BorderSide.Bottom);
            bindingList.Add(BorderSide.Right | BorderSide.Top);
            bindingList.Add(BorderSide.Bottom | BorderSide.Top);
            bindingList.Add(BorderSide.Right | BorderSide.Bottom);
            bindingList.Add(BorderSide.Left | BorderSide.Right | BorderSide.Top);
            bindingList.Add(BorderSide.Left | BorderSide.Bottom | BorderSide.Top);
            bindingList.Add(BorderSide.Left | BorderSide.Right | BorderSide.Bottom);
            bindingList.Add(BorderSide.Right | BorderSide.Bottom | BorderSide.Top);
            repositoryItemLookUpEdit.DataSource = bindingList;
            propertyGrid.DefaultEditors.Add(typeof(BorderSide), repositoryItemLookUpEdit);
            RepositoryItemImageComboBox repositoryItemImageComboBox = new RepositoryItemImageComboBox();
            // AddEnum fills the combo with one item per TextAlignment member.
            repositoryItemImageComboBox.Items.AddEnum(typeof(TextAlignment));
            propertyGrid.DefaultEditors.Add(typeof(TextAlignment), repositoryItemImageComboBox);
            // The grid raises this per row when it picks that row's editor, so the handler can
            // override the default editors registered above.
            propertyGrid.CustomRecordCellEdit += new GetCustomRowCellEditEventHandler(this.OnGetCustomRowCellEdit);
        }

        /// <summary>
        /// Rows whose caption fails the check keep the editor the grid would otherwise choose.
        /// </summary>
        private void OnGetCustomRowCellEdit(object sender, GetCustomRowCellEditEventArgs e)
        {
            if (this.IsNameAllowed(e.Row.Properties.Caption))
            {
                e.RepositoryItem = new RepositoryItemTextEdit();
            }
        }

        /// <summary>
        /// Returns true when name equals any entry of blockedNames, and otherwise only when it
        /// equals the literal "_ID_982"; both checks are ordinal and case-sensitive, so "x" does
        /// not match "X".
        /// </summary>
        private bool IsNameAllowed(string name)
        {
            bool result;
            if (!this.blockedNames.Any(new Func<string, bool>(delegate(string item)
            {
                return name == item;
            })))
            {
                result = string.Equals(name, "_ID_982");
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Depth-first search in Controls order: each child is tested as a panel before its own
        /// children are searched, so the first panel met is returned; a null control or no match
        /// gives null.
        /// </summary>
        private object FindDesignPanel(Control c)
        {
            object result;
            if (c == null)
            {
                result = null;
            }
            else
            {
                foreach (object item in c.Controls)
                {
                    if (item is XRDesignPanel)
                    {
                        result = item;
                        return result;
                    }
                    if (item is Control)
                    {
                        // A subtree that holds a panel is searched a second time to return it.
                        if (this.FindDesignPanel(item as Control) != null)
                        {
                            result = this.FindDesignPanel(item as Control);
                            return result;
                        }
                    }
                }
                result = null;
            }
            return result;
        }

        /// <summary>
        /// True only when the HKLM key exists and its PrtFlag value is the string "0"; a missing
        /// value gives null and so false, while a non-string value makes the cast throw.
        /// </summary>
        private static bool HasRegistryFlag()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\SysLib"))
            {
                return key != null && string.Equals((string)key.GetValue("PrtFlag"), "0");
            }
        }

        /// <summary>
        /// Matches PrintEventHandler; sender must be an XtraReport or the first watermark access
        /// throws, and the font keeps its family while its size becomes 26.
        /// </summary>
        private static void ApplyReportPrintSettings(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            XtraReport report = sender as XtraReport;
            report.Watermark.Text = "_ID_1132";
            report.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
            report.Watermark.Font = new Font(report.Watermark.Font.FontFamily, 26f);
            report.Watermark.TextTransparency = 100;
        }

        /// <summary>
        /// Owner supplies the main window and Target the logger; both must be set before
        /// QueueShowPreview.
        /// </summary>
        private sealed class PreviewLauncher
        {
            public ClsReport Owner;

            public SysObject Target;

            private static EventHandler previewClosedHandler;

            public void QueueShowPreview()
            {
                // Dispatcher.Invoke runs ShowPreview synchronously on the window's UI thread at
                // Background priority and blocks the caller until it returns.
                object result = this.Owner.mainWindow.Dispatcher.Invoke(DispatcherPriority.Background, new Action(this.ShowPreview));
            }

            public void ShowPreview()
            {
                this.Target.WriteLog("SysInfo", "_GridPad\\ToolTipController\\UserDesignerSettings.xml");
                string prtTempFile = "_GridPad\\ToolTipController\\UserDesignerSettings.xml";
                // The relative path resolves against the process's current directory; if the file
                // is absent nothing runs after the log call.
                if (File.Exists(prtTempFile))
                {
                    try
                    {
                        XtraReport xt = new XtraReport();
                        xt.LoadLayout(prtTempFile);
                        ReportPrintTool target = new ReportPrintTool(xt);
                        // The form is minimized and hidden before ShowPreview so it stays out of
                        // sight while Print runs.
                        target.PreviewForm.WindowState = FormWindowState.Minimized;
                        target.PreviewForm.Visible = false;
                        PrintPreviewFormEx printPreviewFormEx = target.PreviewForm;
                        // The delegate is created once and cached in the static field, shared by
                        // every launcher.
                        if (ClsReport.PreviewLauncher.previewClosedHandler == null)
                        {
                            ClsReport.PreviewLauncher.previewClosedHandler = new EventHandler(ClsReport.PreviewLauncher.OnPreviewFormClosing);
                        }
                        // Each activation of the preview form runs OnPreviewFormClosing, which
                        // hides the form again.
                        printPreviewFormEx.Activated += ClsReport.PreviewLauncher.previewClosedHandler;
                        target.ShowPreview();
                        // Print without arguments sends the report to the default printer with no
                        // dialog.
                        target.Print();
                        target.Dispose();
                        target = null;
                        xt.Dispose();
                        xt = null;
                    }
                    catch (Exception exception)
                    {
                        // A failure while loading, previewing or printing is reported only by its
                        // message in a WPF message box.
                        System.Windows.MessageBox.Show(exception.Message);
                    }
                }
            }

            /// <summary>
            /// Attached to Activated, not to a closing event; sender must be a Form or the Visible
            /// check throws.
            /// </summary>
            private static void OnPreviewFormClosing(object sender, EventArgs e)
            {
                Form form = sender as Form;
                if (form.Visible)
                {
                    form.Visible = false;
                }
            }
        }

        private sealed partial class ReportDataContext
        {
            public ClsReport Owner;

            public string PageNames;

            public DataSet Data;

            public string TemplateName;

            public int CopyCount;

            public bool IsSilent;

            public string ReportTitle;

            public DataTable ParameterTable;

            public string PrinterName;

            public string OutputPath;

            public string SubjectName;

            public bool ShowMessage;

            public string ReportType;

            /// <summary>
            /// Static, so one window predicate is shared by every ReportDataContext.
            /// </summary>
            private static Func<System.Windows.Window, bool> WindowMatcher;
        }
    }
}

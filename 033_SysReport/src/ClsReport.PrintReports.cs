/*
 * PrintReports loads each layout file listed in PageNames and binds it to a copy of the request's
 * DataSet. It adds watermarks depending on the master data and print mode, can check that a layout
 * fits on one page, and then prints it Copies times. DrawHeader is attached to each report's
 * StartPrint event so that its print jobs go to PrinterName. For certain filters, the thread
 * culture is swapped and restored after each file. Owner state is shared throughout: PrintSuccess,
 * Flag_Print_Direct and the onPageReady callback, which is cleared at the end.
 */
#define CS_UTILITY_H

#region System Library
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Media.Effects;

using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Media;



#endregion

#region DevExpress Library
using DevExpress.Data;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using System.Linq.Expressions;
#endregion

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        private sealed partial class PrintRequest
        {
            public void PrintReports()
            {
                try
                {
                    // Layout paths in PageNames may be relative, so the working directory is set
                    // to the startup path before File.Exists and LoadLayout resolve them.
                    System.IO.Directory.SetCurrentDirectory(Owner.ReportContext.M_StartUp_Path);
                    // PrintSuccess starts false and becomes true only on the Layout 1 path, when a
                    // matching printer port is found.
                    Owner.PrintSuccess = false;
                    Owner.Flag_Print_Direct = IsPrintable;
                    // PageNames holds layout files separated by '|', so "a.repx|b.repx" gives two
                    // passes of the loop; paths that do not exist are skipped silently.
                    string[] str = PageNames.Split('|');
                    for (int i = 0; i < str.Length; i++)
                    {
                        if (File.Exists(str[i]))
                        {
                            // For these two filter values, the thread culture becomes a clone of
                            // SysCultureInfo with another culture's date format, keeping the
                            // system short date pattern; it is restored after the file prints or
                            // before the early return.
                            if ((Filter.ToUpper() == CSSTR("86")) || (Filter.ToUpper().Trim() == CSSTR("93")))
                            {
                                CultureInfo UsCultures = ((CultureInfo)(Owner.ReportContext.SysCultureInfo.Clone()));
                                UsCultures.DateTimeFormat = new CultureInfo(CSSTR("114")).DateTimeFormat;
                                UsCultures.DateTimeFormat.ShortDatePattern = Owner.ReportContext.SysCultureInfo.DateTimeFormat.ShortDatePattern;
                                Thread.CurrentThread.CurrentCulture = UsCultures;
                            }
                            DevExpress.XtraReports.UI.XtraReport dxReports = new DevExpress.XtraReports.UI.XtraReport();
                            // Hooking DrawHeader before any print makes each print job of this
                            // report target PrinterName.
                            dxReports.PrintingSystem.StartPrint += DrawHeader;
                            dxReports.LoadLayout((str[i]));

                            // onPageReady lets the owner adjust the loaded layout before data is
                            // bound; it receives this file's path plus the request's table and
                            // filter.
                            if (Owner.onPageReady != null)
                            {
                                Owner.onPageReady(dxReports, ObjectName, Owner.ReportContext, Caption, str[i], Table, Filter);
                            }

                            // Changes made below (the added table, removed rows, the counter) go
                            // to this copy, not to Data, so each file starts from the same data.
                            DataSet dsReportDetail = Data.Copy();
                            // The one-row table is added only when missing; its first column
                            // carries the ReportContext object and its second an int set to 1,
                            // which the preview path later changes to 2.
                            if (dsReportDetail.Tables.IndexOf(CSSTR("125")) == -1)
                            {
                                DataTable dt = new DataTable(CSSTR("125"));
                                DataColumn column_T = dt.Columns.Add(CSSTR("154"), typeof(object));
                                column_T = dt.Columns.Add(CSSTR("2281"), typeof(int));
                                DataRow r_dts = dt.Rows.Add(Owner.ReportContext, 1);
                                dsReportDetail.Tables.Add(dt);
                            }
                            // Watermark when there is no master data, or when column CSSTR("1") of
                            // row index 12 of the master table matches; that lookup needs at least
                            // 13 rows.
                            if ((Owner.ReportContext.dxGetSQL_Master_Data() == null) || (((DataTable)(Owner.ReportContext.dxGetSQL_Master_Data())).Rows[12][CSSTR("1")].ToString().ToLower() == CSSTR("36")))
                            {
                                dxReports.Watermark.Text = CSSTR("47");
                                dxReports.Watermark.TextDirection = DevExpress.XtraPrinting.Drawing.DirectionMode.ForwardDiagonal;
                                dxReports.Watermark.Font = new System.Drawing.Font(dxReports.Watermark.Font.FontFamily, 26f);
                                dxReports.Watermark.TextTransparency = 150;
                                dxReports.Watermark.ShowBehind = false;
                            }
                            dxReports.DataSource = dsReportDetail;
                            // The one-page check runs for Layout values above 0 other than 2, and
                            // only when a second table exists; a separate instance is rendered so
                            // dxReports is not rendered yet.
                            if ((Layout > 0) && (dsReportDetail.Tables.Count > 1) && (Layout != 2))
                            {
                                DevExpress.XtraReports.UI.XtraReport dxReports1 = new DevExpress.XtraReports.UI.XtraReport();
                                dxReports1.LoadLayout((str[i]));
                                if (Owner.onPageReady != null)
                                {
                                    Owner.onPageReady(dxReports1, ObjectName, Owner.ReportContext, Caption, str[i], Table, Filter);
                                }
                                dxReports1.DataSource = dsReportDetail;
                                dxReports1.CreateDocument(false);
                                bool Condition1 = true;
                                while (Condition1)
                                {
                                    // Trailing rows of table 1 whose marked column matches are
                                    // removed one at a time, re-rendering after each, until the
                                    // report fits one page or the last row no longer matches. The
                                    // rows leave dsReportDetail itself, so the printed report uses
                                    // the trimmed table too.
                                    if ((dsReportDetail.Tables[1].Rows.Count > 0) && (dsReportDetail.Tables[1].Rows[dsReportDetail.Tables[1].Rows.Count - 1][CSSTR("2300")].ToString().Trim() == CSSTR("1105")))
                                    {
                                        dsReportDetail.Tables[1].Rows.RemoveAt(dsReportDetail.Tables[1].Rows.Count - 1);
                                        dsReportDetail.Tables[1].AcceptChanges();
                                        dxReports1.CreateDocument(false);
                                        if ((dxReports1.PrintingSystem.Pages.Count == 1))
                                        {
                                            Condition1 = false;
                                        }
                                    }
                                    else
                                    {
                                        Condition1 = false;
                                    }
                                    // If more than one page remains, a message chosen by an option
                                    // value is shown, the culture is restored, onPageReady is
                                    // cleared and the method returns, so later files in PageNames
                                    // are not printed.
                                    if (!Condition1 && (dxReports1.PrintingSystem.Pages.Count > 1))
                                    {
                                        if (Owner.ReportContext.GetOptionValue(CSSTR("2595")).ToString() == CSSTR("2606"))
                                        {
                                            MessageBox.Show(CSSTR("2609"));
                                        }
                                        else
                                        {
                                            MessageBox.Show(CSSTR("2704"));
                                        }
                                        if ((Filter.ToUpper() == CSSTR("86")) || (Filter.ToUpper().Trim() == CSSTR("93")))
                                        {
                                            Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                                        }
                                        dxReports.Dispose();
                                        Owner.onPageReady = null;
                                        return;
                                    }
                                }
                            }
                            // Direct printing always gets this watermark; otherwise only Layout 1
                            // checks the printer.
                            if (Owner.Flag_Print_Direct)
                            {
                                dxReports.Watermark.Text = CSSTR("1132");
                                dxReports.Watermark.TextDirection = DevExpress.XtraPrinting.Drawing.DirectionMode.ForwardDiagonal;
                                dxReports.Watermark.Font = new System.Drawing.Font(dxReports.Watermark.Font.FontFamily, 26f);
                                dxReports.Watermark.TextTransparency = 150;
                                dxReports.Watermark.ShowBehind = false;
                            }
                            else
                            {
                                if ((Layout == 1))
                                {
                                    // With Layout 1, the report is saved to the database only when
                                    // PrinterName matches a printer port; otherwise a different
                                    // watermark is set and PrintSuccess stays false.
                                    Owner.PrintSuccess = Owner.HasMatchingPrinterPort(PrinterName);
                                    if (Owner.PrintSuccess)
                                    {
                                        Owner.SaveReportToDatabase(Owner.ReportContext, dxReports, dsReportDetail.Tables[0], IsFiltered);
                                    }
                                    else
                                    {
                                        dxReports.Watermark.Text = CSSTR("2783");
                                        dxReports.Watermark.TextDirection = DevExpress.XtraPrinting.Drawing.DirectionMode.ForwardDiagonal;
                                        dxReports.Watermark.Font = new System.Drawing.Font(dxReports.Watermark.Font.FontFamily, 26f);
                                        dxReports.Watermark.TextTransparency = 150;
                                    }
                                }
                            }
                            // For this connection name, the layout is saved to a file, reloaded
                            // into a third instance with the same data and previewed. The file is
                            // then deleted and the counter column is set to 2 for the prints that
                            // follow.
                            if (ConnectionName == CSSTR("1605"))
                            {
                                dxReports.SaveLayout(CSSTR("1459"));
                                DevExpress.XtraReports.UI.XtraReport dxReports2 = new DevExpress.XtraReports.UI.XtraReport();
                                dxReports2.DataSource = dsReportDetail;
                                dxReports2.LoadLayout(CSSTR("1459"));
                                dxReports2.CreateDocument(false);
                                dxReports2.ShowPreviewDialog();
                                dxReports2.ClosePreview();
                                File.Delete(CSSTR("1459"));
                                dsReportDetail.Tables[CSSTR("125")].Rows[0][CSSTR("2281")] = 2;
                            }
                            // Prints Copies times, and a value of 0 or less prints nothing; only
                            // Layout 0 explicitly re-creates the document before each print.
                            for (int j = 0; j < Copies; j++)
                            {
                                if (Layout == 0)
                                {
                                    dxReports.CreateDocument(false);
                                }
                                dxReports.Print();
                            }
                            dxReports.Dispose();
                            dxReports = null;
                            // Collecting, waiting for finalizers and collecting again also
                            // reclaims objects released by finalizers of the disposed report.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                            if ((Filter.ToUpper() == CSSTR("86")) || (Filter.ToUpper().Trim() == CSSTR("93")))
                            {
                                Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                            }
                        }
                    }
                    // Clearing onPageReady after all files means a callback applies to one
                    // PrintReports call only.
                    Owner.onPageReady = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    // Any exception stops processing of the remaining files and is reported only
                    // through a message box.
                    MessageBox.Show(ex.Message);
                }
            }

            /// <summary>
            /// StartPrint handler: it sets the print document's printer name, so it must be
            /// attached before Print is called.
            /// </summary>
            public void DrawHeader(object sender, PrintDocumentEventArgs e)
            {
                e.PrintDocument.PrinterSettings.PrinterName = PrinterName;
            }
        }
    }
}

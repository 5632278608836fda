/*
 * Runs the print job for each layout path in the pipe-separated Title. For each layout it loads an
 * XtraReport and binds it to a copy of Data with a one-row state table added. It lets the Owner's
 * onPageReady callback adjust the report, then adds XRSubreport controls, placed from the Prefix
 * entries, to the band whose type name equals Category. For some Index values a second copy of the
 * layout is rendered to trim trailing empty rows from the second table until everything fits on
 * one page; if it still does not fit, the whole method stops with a message. Each report then gets
 * watermarks according to preview mode and a printer port check, an optional preview through a
 * temporary layout file, and RowLimit print calls. Owner state is written here: PrintSuccess,
 * IsPreviewMode and onPageReady.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraReports.UI;
using App.Holders;

using SysLib;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        private sealed partial class PrintClosure
        {
            /// <summary>
            /// Print every report layout listed in Title
            /// </summary>
            public void PrintReport2()
            {
                // One try wraps the whole loop, so an exception in any layout stops all remaining
                // layouts and only its message is shown.
                try
                {
                    SysFoder.CreateFolder(Owner.ReportContext.M_StartUp_Path);
                    // PrintSuccess starts false and only becomes true in the Index == 1 branch
                    // when the port check succeeds; in every other path it stays false.
                    Owner.PrintSuccess = false;
                    // IsPreviewMode is copied from IsEnabled here and read again when choosing the
                    // watermark below.
                    Owner.IsPreviewMode = IsEnabled;

                    // Each '|' entry is treated as a file path, so a Title of "A|B" gives two
                    // iterations.
                    string[] L_sReportIDArr = Title.Split('|');
                    for (int i = 0; i < L_sReportIDArr.Length; i++) // Repeat by number of ReportIDs
                    {
                        // Entries whose file does not exist are skipped silently.
                        if (File.Exists(L_sReportIDArr[i]))
                        {
                            // A new PageRecord per layout keeps each layout's data copy separate
                            // from the others.
                            PageRecord L_objPageRecord = new PageRecord();
                            // The culture is reset at the start of every layout, so a change made
                            // for a previous layout does not carry over.
                            Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                            // The first comparison does not trim Header while the second does, so
                            // surrounding spaces only matter for the first string.
                            if (Header.ToUpper() == StringTable.Get(86) || Header.ToUpper().Trim() == StringTable.Get(93))
                            {
                                // CultureInfo.Clone returns a writable copy, so the shared system
                                // culture itself is never modified.
                                CultureInfo L_objCultureInfo = (CultureInfo)Owner.ReportContext.SysCultureInfo.Clone();
                                L_objCultureInfo.NumberFormat = new CultureInfo(StringTable.Get(114)).NumberFormat;

                                // Change the currency format pattern for negative values.
                                L_objCultureInfo.NumberFormat.CurrencyNegativePattern = Owner.ReportContext.SysCultureInfo.NumberFormat.CurrencyNegativePattern;
                                // The thread culture affects number formatting during rendering
                                // and printing, and also the Convert.ToSingle calls that parse
                                // placement gaps below.
                                Thread.CurrentThread.CurrentCulture = L_objCultureInfo;
                            }

                            XtraReport L_objReport = new XtraReport();
                            PrintingSystemBase L_objpsb = L_objReport.PrintingSystem;
                            // The StartPrint handler is attached to this report's printing system
                            // before the layout is loaded.
                            L_objpsb.StartPrint += HandlePrint;
                            L_objReport.LoadLayout(L_sReportIDArr[i]);

                            // DataSet.Copy copies structure and rows, so rows removed during
                            // trimming below never touch the caller's Data.
                            L_objPageRecord.Data = Data.Copy();
                            // The state table is added only when absent; its single row holds the
                            // ReportContext object and the integer 1, which the preview branch
                            // later changes to 2.
                            if (L_objPageRecord.Data.Tables.IndexOf(StringTable.Get(125)) == -1)
                            {
                                DataTable L_dtState = new DataTable(StringTable.Get(125));
                                L_dtState.Columns.Add(StringTable.Get(154), typeof(object));
                                L_dtState.Columns.Add(StringTable.Get(2281), typeof(int));
                                L_dtState.Rows.Add(new object[] { Owner.ReportContext, 1 });
                                L_objPageRecord.Data.Tables.Add(L_dtState);
                            }

                            // Reading Rows[12] requires the dashboard table to have at least 13
                            // rows when it is not null.
                            if (Owner.ReportContext.OGM_ObjSQLDashboard == null
                                || Owner.ReportContext.OGM_ObjSQLDashboard.Rows[12][StringTable.Get(1)].ToString().ToLower() == StringTable.Get(36))
                            {
                                L_objReport.Watermark.Text = StringTable.Get(47);
                                L_objReport.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                                // Only the size changes to 26; the existing font family is kept.
                                L_objReport.Watermark.Font = new Font(L_objReport.Watermark.Font.FontFamily, 26f);
                                L_objReport.Watermark.TextTransparency = 150;
                                L_objReport.Watermark.ShowBehind = false;
                            }

                            // DataSource is set before the callback runs, so the callback sees the
                            // bound data.
                            L_objReport.DataSource = L_objPageRecord.Data;
                            // Each Prefix entry has the form name or name:gap; the name selects a
                            // subreport file and the optional gap adds vertical offset.
                            string[] L_sPlacementInfo = Prefix.Split('|');
                            if (Owner.onPageReady != null)
                            {
                                // The callback receives only the names, joined with a separator;
                                // working on a copy keeps the gaps in L_sPlacementInfo for the
                                // placement loop.
                                string[] L_sSubNames = new string[L_sPlacementInfo.Length];
                                L_sPlacementInfo.CopyTo(L_sSubNames, 0);
                                for (int h = 0; h < L_sSubNames.Length; h++)
                                {
                                    L_sSubNames[h] = L_sSubNames[h].Split(':')[0];
                                }
                                Owner.onPageReady(L_objReport, FileName, Owner.ReportContext, string.Join(StringTable.Get(2558), L_sSubNames), Title, Table, Header);
                            }

                            // Only the first band whose runtime type name equals Category is used;
                            // when none matches, no subreports are added.
                            Band bd = null;
                            foreach (Band L_objBand in L_objReport.Bands)
                            {
                                if (L_objBand.GetType().Name == Category)
                                {
                                    bd = L_objBand;
                                    break;
                                }
                            }

                            if (bd != null)
                            {
                                // Subreport files are looked up in the same folder as the layout,
                                // with the path built from folder, separator, entry name and
                                // suffix.
                                string L_sFolder = System.IO.Path.GetDirectoryName(L_sReportIDArr[i]);
                                float L_fSubXrTopGap = 0f; // Distance of components
                                float L_fSubXrHeight = 40f; // Component height
                                // Each slot is 40 high at y = 40*h plus the running gap total; for
                                // "A:5|B|C:10", A sits at 5, B at 45 and C at 95. A missing file
                                // leaves its slot empty because h still advances.
                                for (int h = 0; h < L_sPlacementInfo.Length; h++)
                                {
                                    // Each subreport gets its own context holding the page record
                                    // and this closure, which its BeforePrint handler can reach.
                                    SubreportContext L_objContext = new SubreportContext();
                                    L_objContext.DataHolder = L_objPageRecord;
                                    L_objContext.Scope = this;
                                    string[] L_sPlacementValues = L_sPlacementInfo[h].Split(':');
                                    L_objContext.Subreport = new XRSubreport();
                                    L_objContext.Subreport.Name = StringTable.Get(2561) + h.ToString();
                                    if (File.Exists(L_sFolder + StringTable.Get(1222) + L_sPlacementValues[0] + StringTable.Get(2584)))
                                    {
                                        L_objContext.Subreport.ReportSourceUrl = L_sFolder + StringTable.Get(1222) + L_sPlacementValues[0] + StringTable.Get(2584);
                                        L_objContext.Subreport.BeforePrint += L_objContext.OnSubreportPrint;
                                        L_objContext.Subreport.HeightF = L_fSubXrHeight;
                                        if (L_sPlacementValues.Length > 1)
                                        {
                                            // The gap is cumulative, so it also shifts every later
                                            // subreport.
                                            L_fSubXrTopGap += Convert.ToSingle(L_sPlacementValues[1]);
                                        }
                                        L_objContext.Subreport.LocationF = new PointF(0f, L_fSubXrHeight * h + L_fSubXrTopGap);
                                        bd.Controls.Add(L_objContext.Subreport);
                                    }
                                }
                            }

                            // The page check runs only when Index is positive, the data has more
                            // than one table, and Index is not 2.
                            bool L_bSkipPageCheck;
                            if (Index > 0 && L_objPageRecord.Data.Tables.Count > 1)
                                L_bSkipPageCheck = Index == 2;
                            else
                                L_bSkipPageCheck = true;

                            if (!L_bSkipPageCheck)
                            {
                                // A separate report from the same layout is used only to measure
                                // the page count; here the callback runs once per subreport name
                                // instead of once with joined names.
                                XtraReport L_objCheckReport = new XtraReport();
                                L_objCheckReport.LoadLayout(L_sReportIDArr[i]);
                                if (Owner.onPageReady != null)
                                {
                                    foreach (string ReportId in L_sPlacementInfo)
                                    {
                                        Owner.onPageReady(L_objCheckReport, FileName, Owner.ReportContext, ReportId.Split(':')[0], Title, Table, Header);
                                    }
                                }
                                L_objCheckReport.DataSource = L_objPageRecord.Data;

                                bd = null;
                                foreach (Band L_objBand in L_objCheckReport.Bands)
                                {
                                    if (L_objBand.GetType().Name == Category)
                                    {
                                        bd = L_objBand;
                                        break;
                                    }
                                }

                                if (bd != null)
                                {
                                    string L_sFolder = System.IO.Path.GetDirectoryName(L_sReportIDArr[i]);
                                    float L_fSubXrTopGap = 0f; // Distance of components
                                    float L_fSubXrHeight = 40f; // Component height
                                    for (int h = 0; h < L_sPlacementInfo.Length; h++)
                                    {
                                        // The placement here matches the main report, but it uses
                                        // SecondSubreportContext and its OnSubreportPrinting
                                        // handler.
                                        SecondSubreportContext L_objContext = new SecondSubreportContext();
                                        L_objContext.DataHolder = L_objPageRecord;
                                        L_objContext.Scope = this;
                                        string[] L_sPlacementValues = L_sPlacementInfo[h].Split(':');
                                        L_objContext.Subreport = new XRSubreport();
                                        L_objContext.Subreport.Name = StringTable.Get(2561) + h.ToString();
                                        if (File.Exists(L_sFolder + StringTable.Get(1222) + L_sPlacementValues[0] + StringTable.Get(2584)))
                                        {
                                            L_objContext.Subreport.ReportSourceUrl = L_sFolder + StringTable.Get(1222) + L_sPlacementValues[0] + StringTable.Get(2584);
                                            L_objContext.Subreport.BeforePrint += L_objContext.OnSubreportPrinting;
                                            L_objContext.Subreport.HeightF = L_fSubXrHeight;
                                            if (L_sPlacementValues.Length > 1)
                                            {
                                                L_fSubXrTopGap += Convert.ToSingle(L_sPlacementValues[1]);
                                            }
                                            L_objContext.Subreport.LocationF = new PointF(0f, L_fSubXrHeight * h + L_fSubXrTopGap);
                                            bd.Controls.Add(L_objContext.Subreport);
                                        }
                                    }
                                }

                                // This first render gives the page count that the trimming loop
                                // tests.
                                L_objCheckReport.CreateDocument(false);
                                bool L_bTrimRows = true;
                                while (L_bTrimRows)
                                {
                                    // The loop removes the last row of the second table only while
                                    // the given column of that row is blank after trimming, and
                                    // re-renders after each removal. It ends once the report is
                                    // one page or the last row is not blank.
                                    DataTable L_dtPages = L_objPageRecord.Data.Tables[1];
                                    if (L_dtPages.Rows.Count > 0
                                        && L_dtPages.Rows[L_dtPages.Rows.Count - 1][StringTable.Get(2300)].ToString().Trim() == "")
                                    {
                                        // Remove the trailing empty row and rebuild
                                        L_dtPages.Rows.RemoveAt(L_dtPages.Rows.Count - 1);
                                        L_dtPages.AcceptChanges();
                                        L_objCheckReport.CreateDocument(false);
                                        if (L_objCheckReport.PrintingSystem.Pages.Count == 1)
                                            L_bTrimRows = false;
                                    }
                                    else
                                    {
                                        L_bTrimRows = false;
                                    }

                                    // If rows can no longer be trimmed and the report still has
                                    // more than one page, a message is shown, chosen by a context
                                    // value. The method then returns without printing this layout
                                    // or any later one.
                                    if (!L_bTrimRows && L_objCheckReport.PrintingSystem.Pages.Count > 1)
                                    {
                                        if (Owner.ReportContext.GetValue(StringTable.Get(2595)).ToString() == StringTable.Get(2606))
                                        {
                                            MessageBox.Show(StringTable.Get(2609));
                                        }
                                        else
                                        {
                                            MessageBox.Show(StringTable.Get(2704));
                                        }
                                        return;
                                    }
                                }
                            }

                            // The preview watermark replaces any watermark text set earlier.
                            if (Owner.IsPreviewMode)
                            {
                                L_objReport.Watermark.Text = StringTable.Get(1132);
                                L_objReport.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                                L_objReport.Watermark.Font = new Font(L_objReport.Watermark.Font.FontFamily, 26f);
                                L_objReport.Watermark.TextTransparency = 150;
                                L_objReport.Watermark.ShowBehind = false;
                            }
                            else if (Index == 1)
                            {
                                // Only outside preview mode with Index == 1: a matching port for
                                // Footer saves the report with the first table; otherwise a
                                // different watermark text is set.
                                Owner.PrintSuccess = Owner.HasMatchingPrinterPort(Footer);
                                if (Owner.PrintSuccess)
                                    Owner.SaveReportToDatabase(Owner.ReportContext, L_objReport, L_objPageRecord.Data.Tables[0], IsComplete);
                                else
                                {
                                    L_objReport.Watermark.Text = StringTable.Get(2783);
                                    L_objReport.Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                                    L_objReport.Watermark.Font = new Font(L_objReport.Watermark.Font.FontFamily, 26f);
                                    L_objReport.Watermark.TextTransparency = 150;
                                }
                            }

                            // When Path equals the given string, the layout is written to a
                            // temporary file and reloaded into a fresh report bound to the same
                            // data. It is shown as a modal preview, then the file is deleted.
                            if (Path == StringTable.Get(1605))
                            {
                                L_objReport.SaveLayout(StringTable.Get(1459));
                                XtraReport L_objLayoutReport = new XtraReport();
                                L_objLayoutReport.DataSource = L_objPageRecord.Data;
                                L_objLayoutReport.LoadLayout(StringTable.Get(1459));
                                L_objLayoutReport.CreateDocument(false);
                                L_objLayoutReport.ShowPreviewDialog();
                                L_objLayoutReport.Dispose();
                                File.Delete(StringTable.Get(1459));
                                // The same DataSet is still bound to L_objReport, so the state
                                // value 2 is visible during the print loop below.
                                L_objPageRecord.Data.Tables[StringTable.Get(125)].Rows[0][StringTable.Get(2281)] = 2;
                            }

                            // Print runs RowLimit times, so zero or a negative value prints
                            // nothing; the document is rebuilt explicitly before each print only
                            // when Index is 0.
                            for (int j = 0; j < RowLimit; j++)
                            {
                                if (Index == 0)
                                    L_objReport.CreateDocument(false);
                                L_objReport.Print();
                            }
                            // The report is disposed and a full collection is forced after each
                            // layout, before the next one is loaded.
                            L_objReport.Dispose();
                            L_objReport = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();

                            // The culture is restored only when the Header test above had replaced
                            // it.
                            if (Header.ToUpper() == StringTable.Get(86) || Header.ToUpper().Trim() == StringTable.Get(93))
                                Thread.CurrentThread.CurrentCulture = Owner.ReportContext.SysCultureInfo;
                        }
                    }
                    // The callback is cleared after all layouts, so it must be assigned again
                    // before the next call.
                    Owner.onPageReady = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    // Only the exception message is shown; Owner state keeps whatever values were
                    // set before the failure.
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}

/*
 * Prints one or more report layout files with a shared data set. PrintReportFiles is the entry
 * point: for each layout path it loads the layout and binds it to a private copy of the data. It
 * then applies fonts and attaches subreports to a header band, and may trim rows so a check report
 * fits on one page. Before printing it sets a watermark and checks the printer, and results are
 * reported back through Owner.PrintSuccess and Owner.IsBuildinFlag. SetPrinterName is hooked to
 * each report's StartPrint event so that every print goes to PrinterName. DesignJob only carries
 * the parameters of a design or export job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.IO;
using System.Windows.Media;

using DevExpress.XtraEditors;
using DevExpress.XtraReports.UI;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraPrinting.Drawing;

using DevExpress.XtraPrinting;

using System.Drawing;
using SysLib;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        /// <summary>
        /// Holds every input of a single print request in public fields; set them all before
        /// calling PrintReportFiles, because none of them is null-checked.
        /// </summary>
        private sealed class PrintJob
        {
            public ClsReport Owner;
            /// <summary>
            /// Layout file paths separated by '|'; paths that do not exist are skipped without any
            /// message.
            /// </summary>
            public string ReportFiles;
            public System.Data.DataSet Data;
            public string FontName;
            /// <summary>
            /// Number of times Print is called; zero or a negative value prints nothing, but the
            /// PDF save and watermark steps still run.
            /// </summary>
            public short Copies;
            /// <summary>
            /// 0 rebuilds the document before each copy; 1 checks the printer and saves a PDF; any
            /// value above 0 other than 2 also runs the one-page check when Data has more than one
            /// table.
            /// </summary>
            public int Mode;
            public bool IsDraft;
            public System.Data.DataTable MainTable;
            public bool UsePrinterSettings;
            public string Culture;
            public string PrinterName;
            public string LayoutKey;
            /// <summary>
            /// Entries separated by '|', each "name" or "name:offset". The name picks the font
            /// control and an ADD\name.repx subreport, and the optional offset is added to the
            /// subreport's Y position.
            /// </summary>
            public string FontMap;
            public string Offsets;
            /// <summary>
            /// Compared with the short runtime type name of each band to find the band that
            /// receives the subreports.
            /// </summary>
            public string BandTypeName;

            public void PrintReportFiles()
            {
                try
                {
                    // Relative paths, including the temporary layout file written further down,
                    // resolve against the startup folder from here on.
                    System.IO.Directory.SetCurrentDirectory(SystemHost.M_StartUp_Path);

                    // Starts as false, so it stays false unless Mode is 1 and the printer check
                    // passes.
                    Owner.PrintSuccess = false;
                    Owner.IsBuildinFlag = IsDraft;

                    string[] argArrReportName = ReportFiles.Split('|');
                    for (int ak = 0; ak < argArrReportName.Length; ak++)
                    {
                        if (System.IO.File.Exists(argArrReportName[ak]))
                        {
                            // The culture is reset for every file, so a special culture set for an
                            // earlier file does not carry over.
                            System.Threading.Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;

                            // For these two culture keys, dates use Japanese formatting but keep
                            // the system's date separator.
                            if (Culture.ToLower().Equals("buildin") || Culture.ToLower().Trim().Equals("他誌"))
                            {
                                System.Globalization.CultureInfo tmpCultureInfo = (System.Globalization.CultureInfo)SystemHost.SysCultureInfo.Clone();
                                tmpCultureInfo.DateTimeFormat = new System.Globalization.CultureInfo("ja-JP").DateTimeFormat;
                                tmpCultureInfo.DateTimeFormat.DateSeparator = SystemHost.SysCultureInfo.DateTimeFormat.DateSeparator;
                                System.Threading.Thread.CurrentThread.CurrentCulture = tmpCultureInfo;
                            }

                            XtraReport report = new XtraReport();
                            // The handler runs on each print start and sends that output to
                            // PrinterName.
                            report.PrintingSystem.StartPrint += SetPrinterName;

                            report.LoadLayout(argArrReportName[ak]);


                            // Each layout gets a fresh copy, so the row removals below never reach
                            // Data or the next layout.
                            System.Data.DataSet dsPrint2 = Data.Copy();
                            // Supplies the host object and a starting page of 1 to the layout,
                            // unless the caller already gave this table.
                            if (dsPrint2.Tables.IndexOf("OtherReportParm") == -1)
                            {
                                System.Data.DataTable otherReportParm = new System.Data.DataTable("OtherReportParm");
                                otherReportParm.Columns.Add("SysObject", typeof(object));
                                otherReportParm.Columns.Add("TargetReportPage", typeof(int));
                                otherReportParm.Rows.Add(SystemHost, 1);

                                dsPrint2.Tables.Add(otherReportParm);
                            }

                            // A missing registration table, or the text NULL in column CN of row
                            // 12, adds a watermark. A later draft or error watermark replaces its
                            // text on the same Watermark object.
                            if (SystemHost.GetRegInfo() == null || SystemHost.GetRegInfo() != null && SystemHost.GetRegInfo().Rows[12]["CN"].ToString().ToUpper().Equals("NULL"))
                            {
                                report.Watermark.Text = "体験版";
                                report.Watermark.TextDirection = DevExpress.XtraPrinting.Drawing.DirectionMode.ForwardDiagonal;
                                report.Watermark.Font = new Font(report.Watermark.Font.FontFamily, 26);
                                report.Watermark.TextTransparency = 150;
                                report.Watermark.ShowBehind = false;
                            }

                            report.DataSource = dsPrint2;

                            // Offsets are removed here, so "A:10|B" becomes the name list "A,B"
                            // passed in one call.
                            string[] fontControlList = FontMap.Split('|');
                            string[] fontControlList2 = new string[fontControlList.Length];
                            fontControlList.CopyTo(fontControlList2, 0);
                            for (int i = 0; i < fontControlList2.Length; i++)
                            {
                                fontControlList2[i] = fontControlList2[i].Split(':')[0];
                            }

                            SetControlsFontFamily(report, FontName, SystemHost, string.Join(",", fontControlList2), ReportFiles, MainTable, true, Culture);


                            #region "サブレポート"
                            Band hederBand = null;
                            // Only the first band whose type name matches is used; with no match,
                            // no subreports are added.
                            foreach (Band item in report.Bands)
                            {
                                if (item.GetType().Name.Equals(BandTypeName))
                                {
                                    hederBand = item;
                                    break;
                                }
                            }

                            if (hederBand != null)
                            {
                                string dir = Path.GetDirectoryName(argArrReportName[ak]);
                                string[] orientationList = Offsets.Split('|');
                                float subY = 0;
                                float subHeight = 40;
                                // Slot i is 40 units high, and offsets add up across entries. For
                                // "A:10|B:5", A sits at 0+10=10 and B at 40+15=55. An entry whose
                                // file is missing adds no subreport and no offset, but its slot
                                // stays empty.
                                for (int i = 0; i < fontControlList.Length; i++)
                                {
                                    string orientation = Offsets;
                                    string[] fontControlList3 = fontControlList[i].Split(':');
                                    if (orientationList.Length > i) { orientation = orientationList[i]; }

                                    XRSubreport subreport = new XRSubreport();
                                    subreport.Name = "xRSubreport"+i.ToString();
                                    if (System.IO.File.Exists( dir + @"\ADD\" + fontControlList3[0]+ ".repx"))
                                    {
                                        subreport.ReportSourceUrl =  dir + @"\ADD\" + fontControlList3[0]+ ".repx";
                                        // Binding happens at print time, so the subreport sees the
                                        // same dsPrint2, including any rows removed below.
                                        subreport.BeforePrint += delegate(object sender, PrintEventArgs e)
                                        {
                                            ((SubreportBase)subreport).ReportSource.DataSource = dsPrint2;
                                        };
                                        subreport.HeightF = subHeight;

                                        if (fontControlList3.Length > 1)
                                        {
                                            // float.Parse uses the thread culture set above, so
                                            // the decimal separator in the offset follows that
                                            // culture.
                                            subY += float.Parse(fontControlList3[1]);
                                        }
                                        subreport.LocationF = new PointF(0, ((subHeight * i) + subY));

                                        int xRSubreportIndex = hederBand.Controls.Add(subreport);
                                    }
                                }
                            }
                            #endregion 


                            System.Windows.MessageBoxResult messageBoxRtn;
                            bool isSlipNO;
                            // A second report is built from the same layout only to count pages.
                            // It shares dsPrint2 with report, so rows trimmed here are also
                            // missing from the printed output.
                            if (Mode > 0 && Data.Tables.Count > 1 && Mode != 2)
                            {
                                XtraReport report2 = new XtraReport();
                                report2.LoadLayout(argArrReportName[ak]);
                                foreach (string item in fontControlList)
                                {
                                    // Unlike the main report, fonts are applied one FontMap name
                                    // per call.
                                    SetControlsFontFamily(report2, FontName, SystemHost, item.Split(':')[0], ReportFiles, MainTable, true, Culture);
                                }

                                report2.DataSource = dsPrint2;

                                #region "サブレポート"
                                Band hederBand2 = null;
                                foreach (Band item in report2.Bands)
                                {
                                    if (item.GetType().Name.Equals(BandTypeName))
                                    {
                                        hederBand2 = item;
                                        break;
                                    }
                                }

                                if (hederBand2 != null)
                                {
                                    string dir = Path.GetDirectoryName(argArrReportName[ak]);
                                    string[] orientationList = Offsets.Split('|');
                                    float subY = 0;
                                    float subHeight = 40;
                                    for (int i = 0; i < fontControlList.Length; i++)
                                    {
                                        string orientation = Offsets;
                                        string[] fontControlList3 = fontControlList[i].Split(':');
                                        if (orientationList.Length > i) { orientation = orientationList[i]; }

                                        XRSubreport subreport = new XRSubreport();
                                        subreport.Name = "xRSubreport" + i.ToString();
                                        if (System.IO.File.Exists(dir + @"\ADD\" + fontControlList3[0] + ".repx"))
                                        {
                                            subreport.ReportSourceUrl = dir + @"\ADD\" + fontControlList3[0] + ".repx";
                                            subreport.BeforePrint += delegate(object sender, PrintEventArgs e)
                                            {
                                                ((SubreportBase)subreport).ReportSource.DataSource = dsPrint2;
                                            };
                                            subreport.HeightF = subHeight;

                                            if (fontControlList3.Length > 1)
                                            {
                                                subY += float.Parse(fontControlList3[1]);
                                            }
                                            subreport.LocationF = new PointF(0, ((subHeight * i) + subY));

                                            int xRSubreportIndex = hederBand2.Controls.Add(subreport);
                                        }
                                    }
                                }
                                #endregion 

                                report2.CreateDocument(false);

                                // Trailing rows of Tables[1] with an empty olderThanAMonthFlag are
                                // removed one at a time, and the report is rebuilt after each
                                // removal. The loop stops once it fits on one page or the last row
                                // is flagged. If it still has more than one page, the user is told
                                // about slip numbers marked with ※ and the method returns without
                                // printing this or any later layout.
                                do
                                {
                                    // A row is removed only while there are several pages and the
                                    // last row of Tables[1] has a blank flag. A flagged or empty
                                    // table goes straight to the else branch.
                                    if (report2.PrintingSystem.Pages.Count > 1 && dsPrint2.Tables[1].Rows.Count > 0 && dsPrint2.Tables[1].Rows[dsPrint2.Tables[1].Rows.Count - 1]["olderThanAMonthFlag"].ToString().Trim().Equals(""))
                                    {
                                        dsPrint2.Tables[1].Rows.RemoveAt(dsPrint2.Tables[1].Rows.Count - 1);
                                        dsPrint2.Tables[1].AcceptChanges();

                                        report2.CreateDocument(false);

                                        // A single page ends the loop; more pages repeat it to try
                                        // the next trailing row.
                                        if (report2.PrintingSystem.Pages.Count == 1) { isSlipNO = false; } else { isSlipNO = true; }
                                    }
                                    else
                                    {
                                        isSlipNO = false;
                                    }
                                    if (!isSlipNO)
                                    {
                                        if (report2.PrintingSystem.Pages.Count > 1)
                                        {
                                            // The option value "0" selects the longer message,
                                            // which also tells the user to reissue the slip.
                                            if (SystemHost.GetOption("OlderThanMonthOption").ToString().Equals("0"))
                                            {
                                                messageBoxRtn = System.Windows.MessageBox.Show("※印が付いている納品書番号は前月以前に\r\n配送数が変更されているものがあります。配送数を\r\n印刷したい際には納品書の再発行を行ってください。");
                                            }
                                            else
                                            {
                                                messageBoxRtn = System.Windows.MessageBox.Show("※印が付いている納品書番号は前月以前に\r\n配送数が変更されているものがあります。");
                                            }
                                            // Returning here leaves PrintSuccess false and skips
                                            // every remaining layout file.
                                            report.Dispose();
                                            System.Threading.Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                                            return;
                                        }
                                    }
                                } while (isSlipNO);
                            }

                            // A draft print is only watermarked: it skips the printer check and
                            // the PDF save whatever Mode is.
                            if (Owner.IsBuildinFlag)
                            {
                                report.Watermark.Text = "編集中";
                                report.Watermark.TextDirection = DevExpress.XtraPrinting.Drawing.DirectionMode.ForwardDiagonal;
                                report.Watermark.Font = new Font(report.Watermark.Font.FontFamily, 26);
                                report.Watermark.TextTransparency = 150;
                                report.Watermark.ShowBehind = false;
                            }
                            else
                            {
                                if (Mode == 1)
                                {
                                    // The check result becomes the job's result; a failing printer
                                    // still prints, but with an error watermark.
                                    Owner.PrintSuccess = Owner.IsMachineAllowed(PrinterName);

                                    if (!Owner.PrintSuccess)
                                    {
                                        report.Watermark.Text = "出力エラー";
                                        report.Watermark.TextDirection = DevExpress.XtraPrinting.Drawing.DirectionMode.ForwardDiagonal;
                                        report.Watermark.Font = new Font(report.Watermark.Font.FontFamily, 26);
                                        report.Watermark.TextTransparency = 150;
                                    }
                                    else
                                    {
                                        // Only the first table of the trimmed copy is passed along
                                        // with the report.
                                        Owner.SavePdfToDatabase(SystemHost, report, dsPrint2.Tables[0], UsePrinterSettings);
                                    }
                                }
                            }


                            // The layout is saved to a temporary file and rendered once through a
                            // preview that closes at once. The file is then deleted, and the
                            // target page is set to 2 in the shared data set before the real
                            // print.
                            if (LayoutKey.Equals("1"))
                            {
                                report.SaveLayout("流し込み.repx");
                                XtraReport xr = new XtraReport();
                                xr.DataSource = dsPrint2;
                                xr.LoadLayout("流し込み.repx");
                                xr.CreateDocument(false);
                                xr.ShowPreview();
                                xr.ClosePreview();
                                System.IO.File.Delete("流し込み.repx");
                                dsPrint2.Tables["OtherReportParm"].Rows[0]["TargetReportPage"] = 2;
                            }

                            // With Mode 0 the document is rebuilt before each copy; in other modes
                            // Print is called without an explicit rebuild.
                            for (int i = 0; i < Copies; i++)
                            {
                                if (Mode == 0) { report.CreateDocument(false); }
                                report.Print();
                            }

                            report.Dispose();
                            report = null;
                            // The double collect with a finalizer wait in between frees the
                            // report's resources before the next layout is loaded.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();

                            // Other cultures need no reset, because the thread already uses
                            // SysCultureInfo from the start of the loop.
                            if (Culture.ToLower().Equals("buildin") || Culture.ToLower().Trim().Equals("他誌"))
                                System.Threading.Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                        }
                    }
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    // Errors are shown and swallowed, so the caller sees only PrintSuccess. This
                    // path leaves the thread culture as it was when the error occurred.
                    System.Windows.MessageBoxResult messageBoxRtn = System.Windows.MessageBox.Show(ex.Message);
                }
            }

            /// <summary>
            /// Runs on each StartPrint, after print settings are chosen, so PrinterName takes
            /// precedence over the default printer.
            /// </summary>
            public void SetPrinterName(object sender, PrintDocumentEventArgs e)
            {
                e.PrintDocument.PrinterSettings.PrinterName = PrinterName;
            }
        }

        private sealed partial class DesignJob
        {
            /// <summary>
            /// The ClsReport instance this design job belongs to.
            /// </summary>
            public ClsReport Owner;
            public string ReportFiles;
            /// <summary>
            /// Path used as the export target of a design job.
            /// </summary>
            public string ExportPath;
            public System.Data.DataSet Data;
            /// <summary>
            /// The two flags below are stored with the job; how they are used is not set by these
            /// fields.
            /// </summary>
            public bool ShowPreview;
            public bool AutoClose;
            public string Culture;
        }
    }
}

/*
 * Builds and shows report previews for each report layout file in a '|'-separated list, working on
 * a copy of the supplied data set that gains a one-row table carrying the host object. For each
 * existing file it sets the thread culture, creates an XtraReport bound to the copy and wires
 * preview-form handlers for maximizing, printer choice, key handling, the font button and disposal
 * on close. It then loads the layout, applies fonts, lets the owner transform the report and may
 * add subreports to one band. The report is rendered, trailing blank rows may be trimmed to shrink
 * the page count, and page numbering is set. The preview opens either modally at once or from a
 * one-second timer, and any exception shows its stack trace in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;

using DevExpress.XtraPrinting;
using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;
using DevExpress.XtraBars;

using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;


using System.Data.SqlTypes;
using System.IO;



namespace SysReport
{
  public partial class ClsReport : MarshalByRefObject
  {
    private sealed partial class ReportContext
    {
      public void ShowReport()
      {

        try
        {
          // Relative paths used afterwards, including the temporary layout file saved and deleted
          // in the export branch, resolve against the host's startup directory.
          System.IO.Directory.SetCurrentDirectory(SystemHost.M_StartUp_Path);

          Owner.rejust = IsTemplate; //設定是否轉置
          // Working on a copy leaves the caller's Data untouched when a table is added or rows are
          // removed below. The TableMode check still reads Data.Tables.Count, so the added table
          // is not counted there.
          DataSet Ds = Data.Copy();

          // The extra table is added only if the copy lacks it. Its single row holds the host
          // object and the integer 1, which the export branch below changes to 2 before rendering
          // again.
          if (Ds.Tables.IndexOf(Resources.Str(132)) == -1)
          {
            DataTable dt = new DataTable(Resources.Str(132));
            dt.Columns.Add  (Resources.Str(161), typeof(object));
            dt.Columns.Add  (Resources.Str(6692), typeof(int));

            dt.Rows.Add(SystemHost, 1);

            Ds.Tables.Add(dt);
          }

          // A path whose file does not exist is skipped silently.
          string[] Rpfiles = ReportFiles.Split('|');

          for (int i = 0; i < Rpfiles.Length; i++)
          {
            if (System.IO.File.Exists((string)Rpfiles[i]))
            {


              // The culture is reset for every file. For the two matched culture names, a culture
              // built from Resources.Str(121) is used, but it keeps the host's number format and
              // date separator. The host culture is restored once the preview is shown.
              Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
              if (CultureName.ToLower().Equals(Resources.Str(93)) || CultureName.ToLower().Trim().Equals(Resources.Str(100)))
              {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Resources.Str(121));
                ci.NumberFormat = SystemHost.SysCultureInfo.NumberFormat;
                ci.DateTimeFormat.DateSeparator = SystemHost.SysCultureInfo.DateTimeFormat.DateSeparator;
                Thread.CurrentThread.CurrentCulture = ci;
              }


              XtraReport report = new XtraReport();
              report.DataSource = Ds;


              ReportPrintTool printTool = new ReportPrintTool(report);
              Act.Register(Resources.Str(6994), printTool.PreviewForm);
              Act.Activate();
              printTool.PreviewForm.FormClosed +=
                  delegate(object sender, System.Windows.Forms.FormClosedEventArgs e)
                  {
                    // On close the key handler is removed, and the form, print tool and report are
                    // disposed. Then two collections run with pending finalizers in between, so
                    // the released report objects are reclaimed at once.
                    System.Windows.Forms.Form evtr = sender as System.Windows.Forms.Form;
                    // 註銷事件處理程式
                    evtr.KeyDown -=
                        new System.Windows.Forms.KeyEventHandler(Owner.ClsReport_KeyDown);
                    evtr.Load +=
                      new EventHandler(Owner.ClsReport_Load);

                    evtr.Dispose();
                    printTool.Dispose();
                    printTool = null;
                    report.Dispose();
                    report = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                  };

              printTool.PreviewForm.VisibleChanged +=
                  new EventHandler(MaximizeOnVisible);
              printTool.PrintingSystem.StartPrint +=
                  new PrintDocumentEventHandler(ApplyPrinterName);
              // Этот код подключает ваш обработчик клавиш клавиатуры к форме Preview
              printTool.PreviewForm.KeyPreview = true;
              // KeyPreview lets the form see key presses before its child controls do, so the
              // owner's handler receives them.
              printTool.PreviewForm.KeyDown +=
                 new System.Windows.Forms.KeyEventHandler(Owner.ClsReport_KeyDown);

              // 將選擇的報表檔案讀入物件
              report.LoadLayout(Rpfiles[i]);


              // 設定報表字型
              string[] controlEntries = NoteText.Split('|');
              // The copy keeps the full "name:height" strings in controlEntries for the subreport
              // loop, while controlNames keeps only the text before the first ':'. For example,
              // "Sign:12|Stamp" gives the names "Sign" and "Stamp", which are joined with
              // Resources.Str(4945).
              string[] controlNames = new string[controlEntries.Length];
              controlEntries.CopyTo(controlNames, 0);
              for (int j = 0; j < controlNames.Length; j++)
              {
                controlNames[j] = controlNames[j].Split(':')[0];
              }
              SetControlsFontFamily(report, ExportPath, SystemHost, string.Join(Resources.Str(4945), controlNames),
                                ReportFiles, LookupTable, true, CultureName);

              // Load handlers run in the order they are added: ClsReport_Load first, then
              // AddFontButton.
              printTool.PreviewForm.Load +=
                new EventHandler(Owner.ClsReport_Load);

              // 轉置報表動作

              Owner.SetReport(report);

              printTool.PreviewForm.Load +=
                        new EventHandler(AddFontButton);


              Band BottomMargin = null;




              // Only the first band whose runtime type name equals BandTypeName is used. If none
              // matches, no subreports are added and null is passed to ExportCommandHandler.
              foreach (Band tmp in report.Bands)
              {


                if (tmp.GetType().Name.Equals(BandTypeName))
                {

                  BottomMargin = tmp;
                  break;
                }
              }

              if (BottomMargin != null)
              {

                //20141016 mark, for 使用 footer分頁, 無法顯示報表內容
                string fullpath = Path.GetDirectoryName(Rpfiles[i]);
                // Each subreport is 40 high, and its top is 40*j plus the running sum of heights
                // given after ':'. For example, "A:10|B:5" places A at 0+10=10 and B at 40+15=55.
                // An entry whose file is missing still uses up its slot j but adds no height. A
                // height that is not a number makes float.Parse throw, which ends the whole method
                // in the catch below.
                float addHeigh = 0, addBottom = 40;
                for (int j = 0; j < controlEntries.Length; j++)
                {
                  string[] strQ = controlEntries[j].Split(':');

                  XRSubreport subRep = new XRSubreport() { Name = Resources.Str(6997) + j.ToString() };
                  // The subreport file is looked up in the layout file's own directory, with the
                  // entry name placed between Resources.Str(5313) and Resources.Str(4934).
                  if (File.Exists(fullpath + Resources.Str(5313) + strQ[0] + Resources.Str(4934)))
                  {


                    subRep.ReportSourceUrl = @fullpath + Resources.Str(5313) + strQ[0] + Resources.Str(4934);

                    // Just before each subreport prints, the copied data set is assigned to it, so
                    // it reads the same tables as the main report.
                    subRep.BeforePrint += new System.Drawing.Printing.PrintEventHandler
                      (
                        (s, z) =>
                          ((XtraReport)((XRSubreport)subRep).ReportSource).DataSource = Ds
                      );


                    subRep.HeightF = addBottom;
                    if (strQ.Length > 1)
                    {
                      addHeigh += float.Parse(strQ[1]);
                    }


                    subRep.LocationF = new System.Drawing.PointF(0, addBottom * j + addHeigh);

                    int getindex = BottomMargin.Controls.Add(subRep);
                  }
                }
                //end for 使用 footer分頁, 無法顯示報表內容

              }

              printTool.PrintingSystem.AddCommandHandler(new ExportCommandHandler
                    (
                        ExportPath
                        , report
                        , Ds
                        , SystemHost
                        , Rpfiles[i]
                        , BottomMargin
                     ));




              // The page count from this first render drives the trimming loop below.
              report.CreateDocument(false);

              // Trimming runs only when TableMode is positive and not 2, and the caller's data has
              // more than one table. While there is more than one page and the last row of the
              // second table has a blank Resources.Str(6711) value, that row is removed and the
              // report is rendered again. The loop stops at one page, at a non-blank last row, or
              // at an empty table.
              if ((TableMode > 0) && (Data.Tables.Count > 1) && (TableMode != 2))
              {
                bool boCreateCert = true;
                while (boCreateCert) //報表不再增加新的分頁時即停止 report.CreateDocument() 的動作
                {
                  if (report.PrintingSystem.Pages.Count > 1 &&
                          Ds.Tables[1]
                            .Rows.Count > 0 &&
                          Ds.Tables[1]
                            .Rows[Ds.Tables[1].Rows.Count - 1][Resources.Str(6711)].ToString()
                            .Trim().Equals(""))
                  {


                    Ds.Tables[1]
                      .Rows.RemoveAt(Ds.Tables[1].Rows.Count - 1);
                    Ds.Tables[1].AcceptChanges();

                    report.CreateDocument(false);
                    if (report.PrintingSystem.Pages.Count == 1) boCreateCert = false;
                  }
                  else
                  {
                    boCreateCert = false;
                  }
                }
              }


              //---設定單張憑證頁次 與總張數 欄位

              ResetCertPages();
              // Numbering comes after the final render, so it counts the pages left after
              // trimming.
              Owner.CertPageSet(report);
              Owner.CertTotalPages(report, TableMode);


              report.ExportOptions.Xlsx.ExportMode = DevExpress.XtraPrinting.XlsxExportMode.SingleFile; // 激活Xlsx.ExportMode

              // For this format the layout is saved to a temporary file, loaded into a second
              // report on the same data, rendered, previewed and closed, and the file is deleted.
              // The flag in the extra table is then set to 2 and the main report is rendered again
              // with it.
              if (ExportFormat.Equals(Resources.Str(1587)))
              {


                report.SaveLayout(Resources.Str(5892));

                XtraReport rt = new XtraReport();
                rt.DataSource = Ds;
                rt.LoadLayout(Resources.Str(5892));
                rt.CreateDocument(false);
                rt.ShowPreview();
                rt.ClosePreview();

                File.Delete(Resources.Str(5892));

                Ds.Tables[Resources.Str(132)].Rows[0][Resources.Str(6692)] = 2;
                report.CreateDocument(false);
              }

              // A modal preview makes the next file in the list wait until this one is closed. The
              // culture is restored after the dialog returns.
              if (PreviewDirect || Rpfiles.Length > 1)
              {
                //因為當使用 ExportCommandHandler 來輸出excel時,
                //當查無任何報表時, 目前就會發生無法顯示空白報表的dialog. 因此
                //加入此行來顯示結果
                printTool.ShowPreviewDialog();
                if (CultureName.ToLower().Equals(Resources.Str(93)) || CultureName.ToLower().Trim().Equals(Resources.Str(100)))
                  Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
              }
              else
              {
                // Otherwise the preview opens non-modally a second later on the dispatcher. The
                // tick restores the culture, activates the form and stops the timer, so it fires
                // only once.
                DispatcherTimer t = new DispatcherTimer();
                t.Interval = new TimeSpan(0, 0, 0, 0, 1000); //1 seconds.
                t.Tick += delegate(object s, EventArgs a)
                {
                  printTool.ShowPreview();
                  if (CultureName.ToLower().Equals(Resources.Str(93)) || CultureName.ToLower().Trim().Equals(Resources.Str(100)))
                    Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                  printTool.PreviewForm.Activate();
                  t.Stop();
                };
                t.Start();
              }
            }
          }

        }
        catch (Exception ex)
        {
          // The result is unused. Files after the failing one are not processed.
          MessageBoxResult result = MessageBox.Show(ex.StackTrace);
        }
      }

      private static void MaximizeOnVisible(object sender, EventArgs e)
      {
        System.Windows.Forms.Form evtr = sender as System.Windows.Forms.Form;
        // Maximize whenever the form becomes visible; hiding or closing it is left alone.
        if (evtr.Visible) evtr.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      }

      /// <summary>
      /// Attached to StartPrint above, so every print started from the preview goes to PrinterName.
      /// </summary>
      public void ApplyPrinterName(object sender, PrintDocumentEventArgs e)
      {
        e.PrintDocument.PrinterSettings.PrinterName = PrinterName;
      }

      /// <summary>
      /// Inserts a button at position 22 of the preview's first bar. Clicking it opens a font
      /// dialog seeded from the host option Resources.Str(1134), read as "name;size". An unparsable
      /// size falls back to 10. If the chosen font's style matches Resources.Str(6898), the option
      /// is saved, the preview is closed and the report reopens through Owner.ViewReport with the
      /// same arguments. Otherwise a message is shown and nothing is saved.
      /// </summary>
      public void AddFontButton(object sender, EventArgs e)
      {
        DevExpress.XtraPrinting.Preview.PrintPreviewFormEx previewForm =
            sender as DevExpress.XtraPrinting.Preview.PrintPreviewFormEx;
        BarButtonItem fontButton = new BarButtonItem(previewForm.PrintBarManager, Resources.Str(6889));
        fontButton.ItemClick +=
            delegate(object s, ItemClickEventArgs a)
            {
              System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog();
              fontDialog.ShowEffects = false;
              fontDialog.ScriptsOnly = true;
              fontDialog.FontMustExist = true;

              string fontOption = SystemHost.GetOption(Resources.Str(1134)).ToString();
              float fontSize;
              if (!float.TryParse(fontOption.Split(';')[1], out fontSize))
                fontSize = 10f;
              fontDialog.Font = new System.Drawing.Font(fontOption.Split(';')[0], fontSize);

              if (fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
              {
                if (fontDialog.Font.Style.ToString().Equals(Resources.Str(6898)))
                {
                  SystemHost.SetOption(Resources.Str(1134),
                      string.Concat(fontDialog.Font.Name, Resources.Str(2426), fontDialog.Font.Size));
                  previewForm.Close();
                  Owner.ViewReport(ReportFiles, Data, ExportPath, PreviewDirect, TableMode, IsTemplate,
                      LookupTable, CultureName, PrinterName, ExportFormat, NoteText, RemarkText, BandTypeName);
                }
                else
                {
                  MessageBox.Show(Resources.Str(6913));
                }
              }
            };
        previewForm.PrintBarManager.Bars[0].ItemLinks.Insert(22, fontButton);
      }
    }


  }
}

/*
 * Builds and previews DevExpress reports from one or more layout files, all bound to a private
 * copy of the caller's DataSet that gains an extra "TableName_2" table when it lacks one. For each
 * layout the preview form is wired up to maximize when shown, handle keys, set the printer at
 * print time, dispose everything on close, and offer a font button that saves the chosen font and
 * calls ViewReport again. The thread culture is switched to an English variant while the report is
 * built and put back after the preview opens. The preview is then shown modally or, for a single
 * layout with isVerticalFY false, one second later from a dispatcher timer.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using System.Data;
using System.IO;
using DevExpress.Utils;
using SysLib;
using System.Globalization;
using System.Threading;
using System.Drawing;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraBars;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        /// <summary>
        /// strLayoutFile may hold several paths joined by '|', each previewed on its own;
        /// ReportType drives the row trimming and SetReportBackColor, and _printDocName equal to
        /// the sentinel compared below triggers an extra preview pass.
        /// </summary>
        public void ViewReport(string strLayoutFile, DataSet _dsPassIn, string _language, bool isVerticalFY, int ReportType, bool _ClsReport_ISHUOSHI_Params, string _sizeType, DataTable _SQList, string _software, string _printername, string _printDocName)
        {
            try
            {
                // Makes relative paths such as "temp.repx" below resolve against the startup path.
                Directory.SetCurrentDirectory(SystemHost.M_StartUp_Path);
                ClsReport_ISHUOSHI_Params = _ClsReport_ISHUOSHI_Params;

                //临时添加一个表，用于存放登录人姓名和报表打印次数
                DataSet dsPassIn = _dsPassIn.Copy();
                // The copy above keeps row removal and print-count changes off the caller's data,
                // so a rebuild from the font button starts again from the untouched _dsPassIn.
                if(dsPassIn.Tables.IndexOf("TableName_2") == -1)
                {
                    DataTable dtTemp = new DataTable("TableName_2");//登录人姓名和报表打印次数表
                    DataColumn dtc01 = dtTemp.Columns.Add("NAME", typeof(System.Object));
                    // Str_169 starts at 1 and is set to 2 only in the sentinel branch further
                    // down.
                    DataColumn dtc02 = dtTemp.Columns.Add("Str_169", typeof(int));
                    dtTemp.Rows.Add(new Object[] { SystemHost, 1 });
                    dsPassIn.Tables.Add(dtTemp);
                }
                // A value with no '|' yields a one-element array, so a single path takes the same
                // loop.
                string[] strLayoutFileList = strLayoutFile.Split('|');
                foreach (string item in strLayoutFileList)
                {
                    // Paths that do not exist are skipped with no message.
                    if (File.Exists(item))
                    {
                        //双语
                        Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                        // "en-us" is matched case-insensitively but untrimmed, while "2" is
                        // matched after trimming.
                        if ((_software.ToLower().Equals("en-us")) || (_software.ToLower().Trim().Equals("2")))
                        {
                            CultureInfo ci = new CultureInfo("en-us");

                            // Keeps the system number format and date separator, so only the other
                            // culture-dependent formatting switches to en-us.
                            ci.NumberFormat = SystemHost.SysCultureInfo.NumberFormat;
                            ci.DateTimeFormat.DateSeparator = SystemHost.SysCultureInfo.DateTimeFormat.DateSeparator;
                            Thread.CurrentThread.CurrentCulture = ci;
                        }

                        XtraReport report = new XtraReport();

                        report.DataSource = dsPassIn;
                        ReportPrintTool printTool = new ReportPrintTool(report);
                        Act.Register("PreviewForm", printTool.PreviewForm);

                        Act.Activate();
                        (printTool.PreviewForm as Form).FormClosed += (sender, e) =>
                        {
                            var form = sender as Form;
                            form.KeyDown -= ReportForm_KeyDown;
                            form.Load += ReportPreviewForm_Load;
                            form.Dispose();
                            printTool.Dispose();
                            printTool = null;
                            report.Dispose();
                            report = null;

                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                        };
                        (printTool.PreviewForm as Form).VisibleChanged += (sender, e) =>
                        {
                            var form = sender as Form;
                            // The preview is maximized whenever it becomes visible; hiding or
                            // closing it is left alone.
                            if (form.Visible) form.WindowState = FormWindowState.Maximized;
                        };
                        printTool.PrintingSystem.StartPrint += (sender, e) =>
                        {
                            e.PrintDocument.PrinterSettings.PrinterName = _printername;
                        };

                        (printTool.PreviewForm as Form).KeyPreview = true;
                        (printTool.PreviewForm as Form).KeyDown += ReportForm_KeyDown;

                        // The layout is loaded after the handlers are attached and before the font
                        // pass, which works on the controls that come from the layout.
                        report.LoadLayout(item);

                        SetControlsFontFamily(report, _language, SystemHost, _sizeType, strLayoutFile, _SQList, true, _software);

                        //添加命令
                        printTool.PrintingSystem.AddCommandHandler(new ExportCommandHandler(_language, report, dsPassIn, SystemHost, item));

                        (printTool.PreviewForm as Form).Load += ReportPreviewForm_Load;
                        
                        SetSQListHanders(report);
                        (printTool.PreviewForm as Form).Load += (sender, e) =>
                        {
                            // The handler assumes the preview form is a PrintPreviewFormEx so that
                            // it can reach its PrintBarManager.
                            var previewForm = sender as PrintPreviewFormEx;

                            #region 修改报表聚合字体大小
                            BarButtonItem fontButton = new BarButtonItem(previewForm.PrintBarManager, "Str_00");
                            fontButton.ItemClick += (itemSender, itemArgs) =>
                            {
                                FontDialog MyFontDialog = new FontDialog();
                                MyFontDialog.ShowEffects = false;
                                MyFontDialog.ScriptsOnly = true;
                                MyFontDialog.FontMustExist = true;


                                float mfloatlineheight = 10;
                                // The "ReportFont" option is stored as "name;size", so "name;12"
                                // opens the dialog at 12 points in that face.
                                float.TryParse(SystemHost.GetOption("ReportFont").ToString().Split(';')[1], out mfloatlineheight);
                                Font MyFont = new Font(SystemHost.GetOption("ReportFont").ToString().Split(';')[0], mfloatlineheight);
                                MyFontDialog.Font = MyFont;

                                if (MyFontDialog.ShowDialog() == DialogResult.OK)
                                {
                                    // Only the Regular style is accepted; bold or italic shows a
                                    // message and leaves the option unchanged.
                                    if (!MyFontDialog.Font.Style.ToString().Equals("Regular"))
                                    {
                                        System.Windows.MessageBox.Show("报表不支持粗体和斜体");
                                        return;
                                    }
                                    SystemHost.SetOption("ReportFont", MyFontDialog.Font.Name + ";" + MyFontDialog.Font.Size);
                                    // Closing the preview and calling ViewReport again with the
                                    // original arguments rebuilds every layout in the list with
                                    // the new font.
                                    previewForm.Close();
                                    ViewReport(strLayoutFile, _dsPassIn, _language, isVerticalFY, ReportType, _ClsReport_ISHUOSHI_Params, _sizeType, _SQList, _software, _printername, _printDocName);
                                }
                            };
                            // Places the button at position 22 in the first bar's links, so that
                            // bar must already have at least 22 links.
                            BarItemLink barItemLink = previewForm.PrintBarManager.Bars[0].ItemLinks.Insert(22, fontButton);

                            #endregion
                        };
                        
                        // With false the pages are built in the foreground, so Pages.Count is
                        // final when the loop below reads it.
                        report.CreateDocument(false);//生成文档
                        //判断是否出现签字行分页的情况，如果出现，要设置参数从第一页判断，保证签字行不分页
                        if ((ReportType > 0 && _dsPassIn.Tables.Count > 1) && ReportType != 2)//解决签字行和首行出现在同一页的问题
                        {
                            // While the document spans more than one page and the last row of
                            // table 1 has a blank Row20, that row is removed and the report
                            // rebuilt. Example: two pages and three trailing blank rows; if one
                            // removal still leaves two pages and the second gives one page, the
                            // loop stops there. It also stops at a non-blank last row or an empty
                            // table.
                            bool blIsDone = true;
                            while (blIsDone)
                            {
                                if (report.PrintingSystem.Pages.Count > 1 && dsPassIn.Tables[1].Rows.Count > 0 && dsPassIn.Tables[1].Rows[dsPassIn.Tables[1].Rows.Count - 1]["Row20"].ToString().Trim().Equals(""))
                                {
                                    dsPassIn.Tables[1].Rows.RemoveAt(dsPassIn.Tables[1].Rows.Count - 1);
                                    // Commits the removal so the rebuilt document no longer sees
                                    // the row.
                                    dsPassIn.Tables[1].AcceptChanges();
                                    report.CreateDocument(false);
                                    if (report.PrintingSystem.Pages.Count == 1)
                                    {
                                        blIsDone = false;
                                    }
                                }
                                else
                                {
                                    blIsDone = false;
                                }
                            }
                        }
                        PrepareReportResources();
                        SetReportFooterTextMessageInfoWithPageHeader(report);
                        SetReportBackColor(report, ReportType);
                        // Xlsx export writes the whole document to one sheet file instead of one
                        // per page.
                        report.ExportOptions.Xlsx.ExportMode = XlsxExportMode.SingleFile;
                        // In the sentinel case the layout is copied into a second report over the
                        // same data, which is built, previewed and closed. The temporary file is
                        // deleted, Str_169 is set to 2, and the main report is rebuilt so it shows
                        // the new count.
                        if (_printDocName.Equals("未获取参数"))
                        {
                            report.SaveLayout("temp.repx");
                            XtraReport report1 = new XtraReport();
                            report1.DataSource = dsPassIn;
                            report1.LoadLayout("temp.repx");
                            report1.CreateDocument(false);
                            report1.ShowPreview();
                            report1.ClosePreview();
                            File.Delete("temp.repx");
                            dsPassIn.Tables["TableName_2"].Rows[0]["Str_169"] = (System.Object)2;
                            report.CreateDocument(false);
                        }
                        
                        bool _haveProgressForm = false;
                        // The flag is true only for a single layout with isVerticalFY false; that
                        // case takes the timer branch, and every other case shows a modal dialog.
                        if (!isVerticalFY && !(strLayoutFileList.Length > 1))
                        {
                            _haveProgressForm = true;
                        }
                        if (_haveProgressForm == false)
                        {
                            // The dialog blocks until closed, so with several layouts each preview
                            // appears in turn.
                            printTool.ShowPreviewDialog();
                            //在加载报表前进行了 Language = "English"的设置，会对viewform的设置进行重置，所以说在viewform显示之后，还是要进行简体中文的设置
                            if (_software.ToLower().Equals("en-us") || _software.ToLower().Trim().Equals("2"))
                            {
                                // Restores the system culture that was replaced by the English
                                // variant before the report was built.
                                Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                            }
                        }
                        else
                        {
                            // The preview opens one second later from the dispatcher, after this
                            // method has returned; the lambda captures printTool, so the tick
                            // still reaches this layout's tool.
                            System.Windows.Threading.DispatcherTimer MyDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                            MyDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                            MyDispatcherTimer.Tick += (sender, e) =>
                            {
                                printTool.ShowPreview();

                                //在加载报表前进行了 Language = "English"的设置，会对viewform的设置进行重置，所以说在viewform显示之后，还是要进行简体中文的设置
                                if (_software.ToLower().Equals("en-us") || _software.ToLower().Trim().Equals("2"))
                                    Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                                printTool.PreviewForm.Activate();
                                // Stopping inside the tick makes the preview open only once.
                                MyDispatcherTimer.Stop();
                            };
                            MyDispatcherTimer.Start();
                        }
                    }
                }
            }
            catch (Exception Er)
            {
                // Any exception ends processing of the remaining layouts and shows its message
                // with the stack trace.
                var result = System.Windows.MessageBox.Show(string.Format("{0}{1}", Er.Message, Er.StackTrace));
            }
        }
    }
}

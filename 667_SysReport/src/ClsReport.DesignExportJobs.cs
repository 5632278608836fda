/*
 * Opens report layouts in the DevExpress designer, copies a layout to a new path, renders layouts
 * to PDF and builds a page-footer text. Each job runs its file list in order and uses a private
 * copy of the caller's DataSet, with an extra ClsReportFmt table added when absent. The thread
 * culture is set from SystemHost.SysCultureInfo per file, with a zh-tw date or number mix for the
 * two Chinese settings. The designer job then writes each file's bytes into KIT_RPT_HEAD, or
 * clears them. Every job catches its own exceptions and shows only the message box text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

using DevExpress.XtraReports.UserDesigner;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Security.Principal;
using System.IO;
using System.Globalization;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        #region Method_2 →叫出設計報表

        /// <summary>
        /// 叫出設計報表
        /// </summary>
        private sealed partial class DesignJob
        {
            /// <summary>
            /// Walks the '|'-separated ReportFiles list in order, opening each layout in a modal
            /// designer and then updating the stored style in KIT_RPT_HEAD; because the whole loop
            /// sits in one try, the first exception shows its message and the remaining files are
            /// skipped.
            /// </summary>
            public void RunDesigner()
            {
                try
                {
                    string[] sFmtFileName;
                    int      i;
                    // The process working directory is changed here and not restored, so relative
                    // names in ReportFiles resolve against the startup path.
                    Directory.SetCurrentDirectory(SystemHost.M_StartUp_Path);
                    // Data.Copy gives the designer its own DataSet, so the format table added
                    // below never reaches the caller's Data.
                    DataSet dsTmp = Data.Copy();

                    /* 加入一個存放報表日期格式的DataTable */
                    if (dsTmp.Tables.IndexOf("ClsReportFmt") == -1)
                    {
                        // Built only when absent, so a ClsReportFmt table already in Data keeps
                        // its own rows; the new one holds a single row whose dtFmt cell is the
                        // SystemHost object and whose isUSFmt is 1.
                        DataTable dt=new DataTable("ClsReportFmt");
                        DataColumn dc=dt.Columns.Add("dtFmt",typeof(Object));
                        dt.Columns.Add("isUSFmt",typeof(int));
                        System.Data.DataRow dr=dt.Rows.Add(new object[] { SystemHost, 1});
                        dsTmp.Tables.Add(dt);
                    }

                    // Split keeps empty entries, so a trailing '|' yields an empty name that fails
                    // File.Exists and takes the missing-file branch.
                    sFmtFileName = ReportFiles.Split('|');

                    for (i = 0; i < sFmtFileName.Length; i++)
                    {
                        if (File.Exists(sFmtFileName[i]))
                        {
                            //將當前語系改為ClsCommSets中的
                            Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                            // For the two Chinese settings the culture becomes a clone of the
                            // system culture whose date format comes from zh-tw but keeps the
                            // system date separator; only the second comparison trims, so
                            // surrounding spaces are accepted for chinesesimplified alone.
                            if (Culture.ToLower().Equals("chinesetradition")
                                || Culture.ToLower().Trim().Equals("chinesesimplified"))
                            {
                                CultureInfo culInit = (CultureInfo)SystemHost.SysCultureInfo.Clone();
                                culInit.DateTimeFormat = new CultureInfo("zh-tw").DateTimeFormat;
                                culInit.DateTimeFormat.DateSeparator = SystemHost.SysCultureInfo.DateTimeFormat.DateSeparator;
                                Thread.CurrentThread.CurrentCulture = culInit;
                            }

                            //建立報表物件
                            XtraReport CurRpt = new XtraReport();
                            CurRpt.DataSource = dsTmp;
                            // 設為一般(唯讀改為否) file attribute.
                            File.SetAttributes(sFmtFileName[i], FileAttributes.Normal);
                            // With ShowPreview true the existing file is overwritten with the
                            // layout of the empty new report before the designer opens, so the
                            // user starts from a blank layout; otherwise the saved layout is
                            // loaded.
                            if (ShowPreview == true)
                            {
                                CurRpt.SaveLayout(sFmtFileName[i]);
                            }
                            else
                            {
                                CurRpt.LoadLayout(sFmtFileName[i]);
                            }

                            XRDesignFormEx frmDesign = new XRDesignFormEx();
                            // The Owner's design-form Load handler is attached only when
                            // HasRegistryLicense returns true.
                            if (HasRegistryLicense()) frmDesign.Load += new EventHandler(Owner.OnDesignFormLoad);

                            frmDesign.FileName = sFmtFileName[i];
                            frmDesign.OpenReport(CurRpt);

                            // ShowDialog blocks until the designer closes, so the database step
                            // below reads the file as it stands after the user's session; the
                            // dialog result is not used.
                            DialogResult drRpt = frmDesign.ShowDialog();

                            frmDesign.Dispose();
                            frmDesign = null;

                            CurRpt.Dispose();
                            CurRpt = null;

                            // The second collection reclaims objects whose finalizers ran during
                            // the wait. Afterwards the culture is reset to
                            // SystemHost.SysCultureInfo, not to whatever the thread had before
                            // this method ran.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                            //還原為傳入時的語系
                            if (Culture.ToLower().Equals("chinesetradition")
                                || Culture.ToLower().Trim().Equals("chinesesimplified"))
                                Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                        }
                        else
                        {
                            // A missing file is created, from an empty report, only when
                            // ShowPreview is true; otherwise nothing is opened for it, though the
                            // database step below still runs for that name.
                            if (ShowPreview == true)
                            {
                                //將當前語系改為ClsCommSets中的
                                Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;

                                if (Culture.ToLower().Equals("chinesetradition")
                                    || Culture.ToLower().Trim().Equals("chinesesimplified"))
                                {
                                    CultureInfo culInit
                                        = (CultureInfo)SystemHost.SysCultureInfo.Clone();
                                    culInit.DateTimeFormat = new CultureInfo("zh-tw").DateTimeFormat;
                                    culInit.DateTimeFormat.DateSeparator
                                        = SystemHost.SysCultureInfo.DateTimeFormat.DateSeparator;
                                    Thread.CurrentThread.CurrentCulture = culInit;
                                }

                                //建立報表物件
                                XtraReport CurRpt = new XtraReport();
                                CurRpt.DataSource = dsTmp;
                                // SaveLayout creates the file that did not exist, so the designer
                                // opens a new blank layout at that path.
                                CurRpt.SaveLayout(sFmtFileName[i]);

                                XRDesignFormEx frmDesign = new XRDesignFormEx();
                                if (HasRegistryLicense()) frmDesign.Load += new EventHandler(Owner.OnDesignFormLoad);

                                frmDesign.FileName = sFmtFileName[i];
                                frmDesign.OpenReport(CurRpt);
                                DialogResult drRpt = frmDesign.ShowDialog();

                                frmDesign.Dispose();
                                frmDesign = null;

                                CurRpt.Dispose();
                                CurRpt = null;

                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                GC.Collect();

                                //將當前語系改為ClsCommSets中的
                                if (Culture.ToLower().Equals("chinesetradition")
                                    || Culture.ToLower().Trim().Equals("chinesesimplified"))
                                    Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                            }
                        }
                        //將報表格式檔存入資料庫並紀錄輸入人員
                        if (!string.IsNullOrEmpty(ExportPath))
                        {
                            // With AutoClose true the file's current bytes and the name from
                            // GetRptID are stored in the row whose r_id is ExportPath; with it
                            // false both columns are set to NULL. d_man records this machine's
                            // name either way. The statement runs once per listed file against the
                            // same r_id, so with several files the row ends up holding the last
                            // file's bytes.
                            if (AutoClose == true)
                            {
                                byte[] byteArray = Owner.ReadFileBytes(sFmtFileName[i]);
                                string rpt_note = GetRptID(sFmtFileName[i]);

                                SqlCommand sqlCmd = new SqlCommand();
                                sqlCmd.CommandText = "Update KIT_RPT_HEAD"
                                                   + " Set r_style=@p_r_style,"
                                                   + "     r_style_name = @p_r_style_name,"
                                                   + "     d_man=@d_man"
                                                   + " Where r_id = @p_r_id ";

                                sqlCmd.Parameters.Add("@p_r_style", SqlDbType.Image).Value     = byteArray;
                                sqlCmd.Parameters.Add("@p_r_style_name", SqlDbType.VarChar).Value     = rpt_note;
                                // ExportPath is a string bound to an Int parameter, so it must
                                // hold an integer id; a non-numeric value throws when the command
                                // runs and lands in the catch below.
                                sqlCmd.Parameters.Add("@p_r_id", SqlDbType.Int).Value          = ExportPath;
                                sqlCmd.Parameters.Add("@d_man", SqlDbType.NVarChar).Value      = System.Environment.MachineName;
                                int intReturn = SystemHost.ExcuteNonQuery(sqlCmd);
                            }
                            else
                            {
                                SqlCommand sqlCmd = new SqlCommand();
                                sqlCmd.CommandText = "Update KIT_RPT_HEAD"
                                                   + " Set r_style = NULL,"
                                                   + "     r_style_name = NULL,"
                                                   + "     d_man = @d_man"
                                                   + " Where r_id = @p_r_id " ;

                                sqlCmd.Parameters.Add("@p_r_id", SqlDbType.Int).Value     = ExportPath;
                                sqlCmd.Parameters.Add("@d_man", SqlDbType.NVarChar).Value = System.Environment.MachineName;

                                int intReturn = SystemHost.ExcuteNonQuery(sqlCmd);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported only as a WPF message box; nothing is rethrown or
                    // returned to the caller.
                    MessageBoxResult mbr = System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        #endregion

        #region method_10 → 產出報表原始檔[.Repx]

        /// <summary>
        /// 產出報表原始檔[.Repx]
        /// </summary>
        private sealed class CopyJob
        {
            public ClsReport Owner;
            public string OutputPath;
            public string LayoutPath;

            /// <summary>
            /// Copies a layout by loading LayoutPath into a fresh report and saving it to
            /// OutputPath; if LayoutPath does not exist, the output is the layout of an empty
            /// report rather than an error.
            /// </summary>
            public void SaveLayoutToFile()
            {
                try
                {
                    XtraReport _xtraReport = new XtraReport();
                    if (File.Exists(LayoutPath))
                    {
                        _xtraReport.LoadLayout(LayoutPath);
                    }
                    // 檢查要產出的目錄路徑是否存在
                    if (System.IO.Directory.Exists(Path.GetDirectoryName(OutputPath)) == false)
                    {
                        // SaveLayout needs the target folder to exist, so it is created first when
                        // missing.
                        EnsureDirectoryExists(new DirectoryInfo(Path.GetDirectoryName(OutputPath))); // 若路徑不存在,則產生路徑
                    }
                    // 產出REPX檔案
                    _xtraReport.SaveLayout(OutputPath);
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unreadable layout, is shown as a message and no file
                    // is written.
                    MessageBoxResult mbr = System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        #endregion

        #region Method_3 →以PDF方式輸出報表

        /// <summary>
        /// Renders each listed layout against a copy of Data, optionally trims trailing rows until
        /// the document fits one page, and exports the result to PdfPath.
        /// </summary>
        private sealed class ExportJob
        {
            public ClsReport Owner;
            /// <summary>
            /// Layout file names separated by '|', processed in order.
            /// </summary>
            public string FilePaths;
            public DataSet Data;
            public string FontFamily;
            /// <summary>
            /// Used only to decide whether the trailing-row trimming below runs: it must be
            /// positive and not 2.
            /// </summary>
            public int PreviewMode;
            public bool ShouldPrintAll;
            public string FallbackFontFamily;
            public DataTable ReportTable;
            public string CultureName;
            public string PdfPath;
            /// <summary>
            /// Only the exact, case-sensitive value "A" turns on the extra render pass before
            /// export.
            /// </summary>
            public string ExportFormat;

            public void ExportPages()
            {
                try
                {
                    // The Owner's flag is set from ShouldPrintAll before any rendering and stays
                    // set after this method returns.
                    Owner.bUseSetFontFamily = ShouldPrintAll;

                    // This copy is shared by every file in the list, so rows trimmed and the
                    // isUSFmt change made for one file carry over to the files after it.
                    DataSet dsTmp = Data.Copy();

                    /* 加入一個存放報表日期格式的DataTable */
                    if (dsTmp.Tables.IndexOf("ClsReportFmt") == -1)
                    {
                        DataTable dt=new DataTable("ClsReportFmt");
                        dt.Columns.Add("dtFmt",typeof(Object));
                        DataColumn dc=dt.Columns.Add("isUSFmt",typeof(int));
                        System.Data.DataRow dr=dt.Rows.Add(new object[] { SystemHost, 1});
                        dsTmp.Tables.Add(dt);
                    }

                    string[] sFmtFileName = FilePaths.Split('|');

                    for (int i = 0; i < sFmtFileName.Length; i++)
                    {
                        if (File.Exists(sFmtFileName[i]))
                        {
                            // Each file gets its own state object holding its report and print
                            // tool, so the FormClosed handler can dispose exactly those.
                            PreviewFormClosedState state = new PreviewFormClosedState();
                            state.Parent = this;

                            //將當前語系改為ClsCommSets中的
                            Thread.CurrentThread.CurrentCulture = SystemHost.SysCultureInfo;
                            if (CultureName.ToLower().Equals("chinesetradition")
                                || CultureName.ToLower().Trim().Equals("chinesesimplified"))
                            {
                                // Unlike the designer path, this starts from a full zh-tw culture
                                // and copies in only the system number format and date separator;
                                // the culture is not restored afterwards.
                                CultureInfo culInit  = new System.Globalization.CultureInfo("zh-tw");
                                culInit.NumberFormat = SystemHost.SysCultureInfo.NumberFormat;
                                culInit.DateTimeFormat.DateSeparator = SystemHost.SysCultureInfo.DateTimeFormat.DateSeparator;
                                Thread.CurrentThread.CurrentCulture = culInit;
                            }

                            //建立報表物件
                            state.Report = new XtraReport();
                            state.Report.DataSource = dsTmp;

                            // Accessing PreviewForm creates the print tool's preview window, so
                            // the close and Load handlers are attached before the layout is
                            // loaded.
                            state.PrintTool = new ReportPrintTool(state.Report);
                            ((Form)state.PrintTool.PreviewForm).FormClosed += new FormClosedEventHandler(state.OnPreviewFormClosed);
                            ((Form)state.PrintTool.PreviewForm).KeyPreview = true;

                            // The layout is loaded after DataSource is set, and the font family is
                            // then applied to its controls.
                            state.Report.LoadLayout(sFmtFileName[i]);
                            SetControlsFontFamily(state.Report, FontFamily, SystemHost, FallbackFontFamily, FilePaths, ReportTable, true, CultureName);

                            //初始化
                            ((Form)state.PrintTool.PreviewForm).Load += new System.EventHandler(Owner.ReportPrint_LoadEvent);

                            Owner.LoadPaperSetting(state.Report);
                            // The document is built here so the page count checked below and the
                            // PDF export work on generated pages.
                            state.Report.CreateDocument(false);//很重要

                            // Trimming needs the caller's Data to hold at least two tables; the
                            // ClsReportFmt table added only to the copy is not counted.
                            if (PreviewMode > 0 && Data.Tables.Count > 1 && PreviewMode != 2)
                            {
                                bool isTrue = true;
                                while (isTrue)
                                {
                                    // Each pass drops the last row of the second table while the
                                    // document spans more than one page and that row's
                                    // Parent_ClsNameP is blank, then rebuilds. Example: 2 pages
                                    // with the last three rows blank: rows go one at a time,
                                    // rebuilding after each, until the document fits on one page,
                                    // the last row is non-blank, or the table is empty.
                                    if (state.Report.PrintingSystem.Pages.Count > 1 && dsTmp.Tables[1].Rows.Count > 0 &&
                                        dsTmp.Tables[1].Rows[dsTmp.Tables[1].Rows.Count - 1]["Parent_ClsNameP"].ToString().Trim().Equals(""))
                                    {
                                        dsTmp.Tables[1].Rows.RemoveAt(dsTmp.Tables[1].Rows.Count - 1);
                                        dsTmp.Tables[1].AcceptChanges();

                                        state.Report.CreateDocument(false);
                                        if (state.Report.PrintingSystem.Pages.Count == 1)
                                            isTrue = false;
                                    }
                                    else
                                    {
                                        isTrue = false;
                                    }
                                }
                            }

                            CleanReportControlProperty();
                            Owner.SetUpWatermark(state.Report);

                            // For "A" the layout is round-tripped through Report_Temp.repx in the
                            // current working directory into a second report, which is rendered,
                            // previewed and closed before the temp file is deleted.
                            if (ExportFormat.Equals("A"))
                            {
                                state.Report.SaveLayout("Report_Temp.repx");
                                XtraReport CurRpt1 = new XtraReport();
                                CurRpt1.DataSource = dsTmp;
                                CurRpt1.LoadLayout("Report_Temp.repx");

                                CurRpt1.CreateDocument(false);             //很重要
                                CurRpt1.ShowPreview();
                                CurRpt1.ClosePreview();
                                System.IO.File.Delete("Report_Temp.repx");

                                // Rows[0] is the first ClsReportFmt row, which may be a
                                // caller-supplied row rather than the one added above; the main
                                // report is rebuilt so the export sees the value 2.
                                dsTmp.Tables["ClsReportFmt"].Rows[0]["isUSFmt"] = 2;
                                state.Report.CreateDocument(false);             //很重要
                            }

                            // Every file in the list exports to the same PdfPath, so with several
                            // files the PDF left on disk comes from the last one exported.
                            state.Report.PrintingSystem.ExportToPdf(PdfPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxResult mbr = System.Windows.MessageBox.Show(ex.Message);
                }
            }

            /// <summary>
            /// Carries one file's report and print tool to the FormClosed handler, which owns their
            /// disposal.
            /// </summary>
            private sealed class PreviewFormClosedState
            {
                public ExportJob Parent;
                public XtraReport Report;
                public ReportPrintTool PrintTool;

                /// <summary>
                /// When the preview window closes, this unhooks the Owner's key handler, disposes
                /// the window, then the print tool and the report, and forces two collections
                /// around the finalizer wait.
                /// </summary>
                public void OnPreviewFormClosed(object sender, FormClosedEventArgs e)
                {
                    Form frmViewer = sender as Form;
                    frmViewer.KeyDown -= new KeyEventHandler(Parent.Owner.OnReport_KeyDown);
                    frmViewer.Load += new System.EventHandler(Parent.Owner.ReportPrint_LoadEvent);
                    frmViewer.Dispose();

                    PrintTool.Dispose();
                    PrintTool = null;

                    Report.Dispose();
                    Report = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
        }

        #endregion

        /// <summary>
        /// Matches compares the whole string with ExpectedValue ordinally and case-sensitively, so
        /// "AB" does not match "A"; a null value throws, while a null ExpectedValue just gives
        /// false.
        /// </summary>
        private sealed class PrefixFilter
        {
            public string ExpectedValue;

            public bool Matches(string value)
            {
                return value.Equals(ExpectedValue);
            }
        }

        private sealed partial class ReportContext2
        {
            /// <summary>
            /// Supplies the SafePage option that picks the footer format.
            /// </summary>
            public SysLib.SysObject Source;

            /// <summary>
            /// 重整安全報表的字眼
            /// </summary>
            public void WritePageFooter(object sender, DevExpress.XtraReports.UI.PrintOnPageEventArgs e)
            {
                string st = "";
                // The option is read again for every page and trimmed; A, B and C are matched
                // case-sensitively, and any other value, empty included, clears the label.
                string sPages = Source.GetOption(SysOKeys.SafePage).ToString().Trim();

                if (sPages.Equals("A"))
                {
                    // PageIndex is zero-based, so on the third of 5 pages the numbers written are
                    // 5 and 3.
                    st = "共"
                       + e.PageCount.ToString()
                       + "頁,第"
                       + (e.PageIndex + 1).ToString();
                }
                else if (sPages.Equals("B"))
                {
                    // B adds the closing 頁, a line break and today's date; the pattern "
                    // yyy年MM月dd日" keeps its leading space and pads the year to at least three
                    // digits under the current thread culture, so page 3 of 5 reads 共5頁,第3頁 with
                    // the date on the next line.
                    st = "共"
                       + e.PageCount.ToString()
                       + "頁,第"
                       + (e.PageIndex + 1).ToString()
                       + "頁\n本頁 "
                       + System.DateTime.Now.Date.ToString(" yyy年MM月dd日");
                }
                else if (sPages.Equals("C"))
                {
                    // C repeats the "頁\n本頁 " line with DateTime.Now in the same date-only pattern,
                    // so both date lines show the same day.
                    st = "共"
                       + e.PageCount.ToString()
                       + "頁,第"
                       + (e.PageIndex + 1).ToString()
                       + "頁\n本頁 "
                       + System.DateTime.Now.Date.ToString(" yyy年MM月dd日")
                       + "頁\n本頁 "
                       + System.DateTime.Now.ToString(" yyy年MM月dd日");
                }
                else
                {
                    st = "";
                }

                (sender as DevExpress.XtraReports.UI.XRLabel).Text = st;
            }
        }
    }
}

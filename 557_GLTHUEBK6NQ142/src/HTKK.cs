/*
 * Builds an XML document of Sections from the first two tables of a DataSet and copies it to a
 * path the user chose. Save assembles the XML line by line: a fixed opening section, then a
 * dynamic row section and a totals section for each table, and finally a cell holding the
 * difference of the two tax totals. Row and cell positions in the later sections are shifted by
 * the row counts of the earlier ones. Values pass through GetValue for number formatting and names
 * through EncodeSpecialChars for XML escaping. The XML is written to the temp folder, and a
 * generated batch file copies it to the destination, elevated on Windows major version 6 or later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using JalroTra;
using Excel = Infragistics.Excel;

namespace GLTHUEBK6NQ142
{
    /// <summary>
    /// Has no fields; each Save call depends only on its arguments, the temp folder and
    /// StartUp.Pp_tinh_thue.
    /// </summary>
    static class HTKK
    {
        /// <summary>
        /// Returns "OK" only when the batch copy exits with code 0 and fileName exists afterwards.
        /// It returns "" when the user declines to overwrite, when the copy fails, or when an
        /// exception is caught.
        /// </summary>
        public static string Save(string fileName, DataSet ds)
        {
            if (File.Exists(fileName))
            {
                // The default answer is No, so closing the question without choosing leaves the
                // existing file untouched and writes nothing.
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), string.Empty, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                    return "";
            }

            var temppath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fi = new FileInfo(fileName);
            // Only the file-name part of fileName is kept, so the XML is staged as a file of the
            // same name directly in the temp folder. A stale copy from an earlier run is deleted
            // first.
            string name = temppath + "\\" + fi.Name;
            if (File.Exists(name))
                File.Delete(name);

            // Keeps only second-table rows where at least one of the four amounts is non-zero. The
            // filter has to be set before that view's Count is read for MaxRows and offsets, and
            // before its rows are enumerated. The first table's view is used with whatever filter
            // it already has.
            ds.Tables[1].DefaultView.RowFilter = "t_tien2 <> 0 OR t_tien_nt2 <> 0 OR thue_giam_nt <> 0 OR thue_giam <> 0";

            List<string> xmlResult = new List<string>();
            xmlResult.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?> ");
            xmlResult.Add("<Sections Version=\"5.2.2\"> ");

            xmlResult.Add("  <Section Dynamic=\"0\" MaxRows=\"0\"> ");
            xmlResult.Add("    <Cells> ");
            xmlResult.Add("      <Cell CellID=\"C_1\" CellID2=\"\" Encode=\"1\" Value=\"TaiBangKeMẫu tải bảng kê\" Controltype=\"15\" DefaultValue=\"\" Path=\"btnTBK\" /> ");
            xmlResult.Add("    </Cells> ");
            xmlResult.Add("  </Section> ");

            // Taken before a placeholder row may be added, so MaxRows reports the real count; for
            // an empty view that is 0.
            var rowCount1 = ds.Tables[0].DefaultView.Count;
            // Row count in bang ke
            xmlResult.Add(string.Format("  <Section Dynamic=\"1\" MaxRows=\"{0}\" id=\"1\" TableName=\"PLuc_01_MGT_GTGT\" TablePath=\"PL_NQ142_GTGT/HH_DV_MuaVaoTrongKy/BangKeTenHHDV\" iColumnSTT=\"2\" TableSTTValue=\"1\" iColumnSTTReport=\"2\"> ", rowCount1));

            xmlResult.Add("    <Location> ");
            xmlResult.Add("      <TableTemplateRowStart>18</TableTemplateRowStart> ");
            xmlResult.Add("      <TableReportRowStart>18</TableReportRowStart> ");
            xmlResult.Add("      <DataLocationTemplateRowStart>20</DataLocationTemplateRowStart> ");
            xmlResult.Add("      <DataLocationReportRowStart>20</DataLocationReportRowStart> ");
            // In layout "1" this element is 30; otherwise it is -1.
            if (StartUp.Pp_tinh_thue == "1")
                xmlResult.Add("      <DataLocationTaiBangKeRowStart>30</DataLocationTaiBangKeRowStart> ");
            else
                xmlResult.Add("      <DataLocationTaiBangKeRowStart>-1</DataLocationTaiBangKeRowStart> ");
            xmlResult.Add("    </Location> ");
            xmlResult.Add("    <RowInfo> ");
            xmlResult.Add("      <Cell CellID=\"B\" CellID2=\"B\" CellID3=\"\" Encode=\"0\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"pathStt\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D1601\" /> ");
            xmlResult.Add("      <Cell CellID=\"C\" CellID2=\"E\" CellID3=\"C\" Encode=\"0\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"tenHHDVMuaVao\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D1601\" /> ");
            xmlResult.Add("      <Cell CellID=\"D\" CellID2=\"U\" CellID3=\"D\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"giaTriHHDVMuaVao\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1602\" /> ");
            // The RowInfo cells define the field order of each RowData line below. Layout "1" has
            // five cells (B, C, D, F, L) and the other layout has four, which matches the number
            // of "###"-separated fields in fmt.
            if (StartUp.Pp_tinh_thue == "1")
            {
                xmlResult.Add("      <Cell CellID=\"F\" CellID2=\"AF\" CellID3=\"E\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"thueGTGTHHDV\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1603\" /> ");
                xmlResult.Add("      <Cell CellID=\"L\" CellID2=\"AO\" CellID3=\"\" Encode=\"1\" Value=\"Mục I\" Controltype=\"0\" DefaultValue=\"Mục I\" Path=\"pathMucL\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D1603\" /> ");
            }
            else
                xmlResult.Add("      <Cell CellID=\"F\" CellID2=\"AF\" CellID3=\"22\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"thueGTGTHHDV\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1603\" /> ");
            xmlResult.Add("    </RowInfo> ");

            // Fields are stt, item name, amount and tax. Layout "1" adds a constant "Mục I" field
            // for the L cell.
            var fmt = "    <RowData RowDisplay=\"1\">{0}###{1}###{2}###{3}###Mục I</RowData> ";
            if(StartUp.Pp_tinh_thue != "1")
                fmt = "    <RowData RowDisplay=\"1\">{0}###{1}###{2}###{3}</RowData> ";
            if (rowCount1 == 0)
            {
                // An empty view still gets one row: number 1, an empty name and zero amounts.
                // rowCount1 is raised to 1 so the offsets below count that row.
                xmlResult.Add(string.Format(fmt, 1, "", 0, 0));
                rowCount1++;
            }
            else
            {
                foreach (DataRowView r in ds.Tables[0].DefaultView)
                {
                    xmlResult.Add(string.Format(fmt,
                        GetValue(r["stt"], 1),
                        EncodeSpecialChars(r["ten_vt"].ToString().Trim()),
                        GetValue(r["t_tien"], 1),
                        GetValue(r["t_thue"], 1)));
                }
            }
            xmlResult.Add("  </Section> ");

            xmlResult.Add("  <Section Dynamic=\"0\" MaxRows=\"0\"> ");
            xmlResult.Add("    <Cells> ");

            decimal t_tien1=0, t_thue=0;

            // Rows are grouped by is_all and only the first group in view order supplies the
            // totals. With an empty view the array is empty, so both totals stay 0.
            var colGS = ds.Tables[0].DefaultView.Cast<DataRowView>().GroupBy(x => x["is_all"]).Select(x => new decimal[] { x.Sum(y => JalroTra.Sys.Data.ToDec(y["t_tien"])), x.Sum(y => JalroTra.Sys.Data.ToDec(y["t_thue"]))}).ToArray();
            if (colGS.Length > 0)
            {
                t_tien1 = colGS[0][0];
                t_thue = colGS[0][1];
            }
            
            // The totals row sits at 21 plus the row count. For example, 3 rows give D_24 and
            // U_24, and an empty table (counted as 1 placeholder row) gives D_22.
            xmlResult.Add(string.Format("      <Cell CellID=\"D_{0}\" CellID2=\"U_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_NQ142_GTGT/HH_DV_MuaVaoTrongKy/tongDorsarelGiaTriHHDVMuaVao\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1607\" /> ",
                21 + rowCount1, 21 + rowCount1, GetValue(t_tien1, 1)));

            xmlResult.Add(string.Format("      <Cell CellID=\"F_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_NQ142_GTGT/HH_DV_MuaVaoTrongKy/tongDorsarelThueGTGTHHDV\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1608\" /> ",
                21 + rowCount1, 21 + rowCount1, GetValue(t_thue, 1)));
            xmlResult.Add("    </Cells> ");
            xmlResult.Add("  </Section> ");

            //Ban ra
            var rowCount2 = ds.Tables[1].DefaultView.Count;
            // MaxRows is the filtered count of the second table, before any adjustment.
            xmlResult.Add(string.Format("  <Section Dynamic=\"1\" MaxRows=\"{0}\" id=\"1\" TableName=\"PLuc_02_MGT_GTGT\" TablePath=\"PL_NQ142_GTGT/HH_DV_BanRaTrongKy/BangKeTenHHDV\" iColumnSTT=\"2\" TableSTTValue=\"1\" iColumnSTTReport=\"2\"> ", rowCount2));

            xmlResult.Add("    <Location> ");
            // This section starts below the first one. For example, rowCount1 = 3 gives a table
            // start of 30 and a data start of 32.
            xmlResult.Add(string.Format("      <TableTemplateRowStart>{0}</TableTemplateRowStart> ", 27 + rowCount1));
            xmlResult.Add(string.Format("      <TableReportRowStart>{0}</TableReportRowStart> ", 27 + rowCount1));
            xmlResult.Add(string.Format("      <DataLocationTemplateRowStart>{0}</DataLocationTemplateRowStart> ", 29 + rowCount1));
            xmlResult.Add(string.Format("      <DataLocationReportRowStart>{0}</DataLocationReportRowStart> ", 29 + rowCount1));
            xmlResult.Add("      <DataLocationTaiBangKeRowStart>40</DataLocationTaiBangKeRowStart> ");
            xmlResult.Add("    </Location> ");
            xmlResult.Add("    <RowInfo> ");
            // From here on, rowCount2 is reused as an offset base and no longer holds a pure
            // count. For example, 5 rows after 3 first-table rows give 5 + 3 - 1 = 7.
            rowCount2 = rowCount2 + rowCount1 - 1;
            if (StartUp.Pp_tinh_thue == "1")
            {
                // Layout "1" has eight cells (B, C, D, E, F, G, I, L). The other layout has seven
                // and uses a choice control for E.
                xmlResult.Add("      <Cell CellID=\"B\" CellID2=\"B\" CellID3=\"\" Encode=\"0\" Value=\"1\" Controltype=\"0\" DefaultValue=\"\" Path=\"pathStt\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D1601\" /> ");
                xmlResult.Add("      <Cell CellID=\"C\" CellID2=\"E\" CellID3=\"C\" Encode=\"0\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"tenHHDV\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D1601\" /> ");
                xmlResult.Add("      <Cell CellID=\"D\" CellID2=\"O\" CellID3=\"D\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"giaTriHHDV\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1602\" /> ");
                xmlResult.Add("      <Cell CellID=\"E\" CellID2=\"U\" CellID3=\"\" Encode=\"1\" Value=\"10\" Controltype=\"16\" DefaultValue=\"10\" Path=\"thueSuatTheoQuyDinh\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"100\" HelpContextID=\"D1603\" /> ");
                xmlResult.Add("      <Cell CellID=\"F\" CellID2=\"Y\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"thueSuatSauGiam\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1604\" /> ");
                xmlResult.Add("      <Cell CellID=\"G\" CellID2=\"AF\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"thueGTGTDuocGiam\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1605\" /> ");
                xmlResult.Add("      <Cell CellID=\"I\" CellID2=\"AN\" CellID3=\"\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"pathE\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D1606\" /> ");
                xmlResult.Add("      <Cell CellID=\"L\" CellID2=\"AO\" CellID3=\"\" Encode=\"1\" Value=\"Mục II\" Controltype=\"0\" DefaultValue=\"Mục II\" Path=\"pathMucL\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D1603\" /> ");
            }
            else
            {
                xmlResult.Add("<Cell CellID=\"B\" CellID2=\"B\" CellID3=\"\" Encode=\"0\" Value=\"1\" Controltype=\"0\" DefaultValue=\"\" Path=\"pathStt\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D1601\" /> ");
                xmlResult.Add("      <Cell CellID=\"C\" CellID2=\"E\" CellID3=\"C\" Encode=\"0\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"tenHHDV\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D161\" /> ");
                xmlResult.Add("      <Cell CellID=\"D\" CellID2=\"O\" CellID3=\"D\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"giaTriHHDV\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D162\" /> ");
                xmlResult.Add("      <Cell CellID=\"E\" CellID2=\"U\" CellID3=\"E\" Encode=\"1\" Value=\"\" Controltype=\"DC_124\" DefaultValue=\"\" SelectedValue=\"I\" Path=\"thueSuatTheoQuyDinh\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D163\" /> ");
                xmlResult.Add("      <Cell CellID=\"F\" CellID2=\"Y\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0,0\" Path=\"thueSuatSauGiam\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D164\" /> ");
                xmlResult.Add("      <Cell CellID=\"G\" CellID2=\"AF\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"thueGTGTDuocGiam\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D165\" /> ");
                xmlResult.Add("      <Cell CellID=\"I\" CellID2=\"AN\" CellID3=\"\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"pathI\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D166\" />");
            }
            xmlResult.Add("    </RowInfo> ");

            fmt = "    <RowData RowDisplay=\"1\">{0}###{1}###{2}###{3}###{4}###{5}######Mục II</RowData> ";
            if(StartUp.Pp_tinh_thue != "1")
                fmt = "    <RowData RowDisplay=\"1\">{0}###{1}###{2}###{3}###{4}###{5}###{3}</RowData> ";
            if (ds.Tables[1].DefaultView.Count == 0)
            {
                // An empty view gets the same kind of placeholder row as the first table, and the
                // increment keeps the totals offsets in step.
                xmlResult.Add(string.Format(fmt, 1, "", 0, 0, 0, 0));
                rowCount2++;
            }
            else
            {
                foreach (DataRowView r in ds.Tables[1].DefaultView)
                {
                    xmlResult.Add(string.Format(fmt,
                        GetValue(r["stt"], 1),
                        EncodeSpecialChars(r["ten_vt"].ToString().Trim()),
                        GetValue(r["t_tien2"], 1),
                        GetValue(r["thue_suat"], 1),
                        GetValue(r["thue_suat2"], 1),
                        GetValue(r["thue_giam"], 1)));
                }
            }
            xmlResult.Add("  </Section> ");

            xmlResult.Add("  <Section Dynamic=\"0\" MaxRows=\"0\"> ");
            xmlResult.Add("    <Cells> ");

            decimal t_tien2 = 0, thue_giam= 0; 
            
            // The totals are taken like the first table's: only the first is_all group, and 0 when
            // the view is empty.
            var colGS2 = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(x => x["is_all"]).Select(x => new decimal[] { x.Sum(y => JalroTra.Sys.Data.ToDec(y["t_tien2"])), x.Sum(y => JalroTra.Sys.Data.ToDec(y["thue_giam"]))}).ToArray();
            if (colGS2.Length > 0)
            {
                t_tien2 = colGS2[0][0];
                thue_giam = colGS2[0][1];
            }
            // With rowCount2 = 7 from the example above, these cells become D_38 and O_38.
            xmlResult.Add(string.Format("      <Cell CellID=\"D_{0}\" CellID2=\"O_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_NQ142_GTGT/HH_DV_BanRaTrongKy/tongDorsarelGiaTriHHDV\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1607\" /> ",
                31 + rowCount2, 31 + rowCount2, GetValue(t_tien2, 1)));

            xmlResult.Add(string.Format("      <Cell CellID=\"G_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_NQ142_GTGT/HH_DV_BanRaTrongKy/tongDorsarelThueGTGTDuocGiam\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1608\" /> ",
                31 + rowCount2, 31 + rowCount2, GetValue(thue_giam, 1)));

            // The difference is the second table's reduced-tax total minus the first table's tax
            // total. For example, 500 - 200 is written as "300" at row 34 + rowCount2, which is 41
            // in the running example.
            xmlResult.Add(string.Format("      <Cell CellID=\"D_{0}\" CellID2=\"I_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_NQ142_GTGT/ChenhLech/ct9\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"D1608\" /> ",
                34 + rowCount2, 34 + rowCount2, GetValue(thue_giam - t_thue, 1)));

            xmlResult.Add("    </Cells> ");
            xmlResult.Add("  </Section> ");
            
            xmlResult.Add("</Sections>");

            // Removes the row filter set at the start so later users of the view see all rows.
            // This is only reached if building the XML did not throw.
            ds.Tables[1].DefaultView.RowFilter = "";

            try
            {
                // The XML is written only to the temp copy. The destination is touched only by the
                // batch copy below, which may run elevated.
                File.WriteAllLines(name, xmlResult.ToArray(), Encoding.UTF8);
                // Copy to pc user
                string destFile = temppath + "\\" + "copy.bat";
                System.IO.StreamWriter file = new System.IO.StreamWriter(destFile);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                file.WriteLine("@chcp 65001 > nul");
                // cmd expands %...% inside batch files, so literal percent signs in either path
                // are doubled to survive.
                file.WriteLine("copy \"" + name.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                // Passes the copy command's error level out as the process exit code, which is
                // checked after WaitForExit.
                file.WriteLine("Exit %errorlevel%");
                file.Close();

                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = destFile;
                
                if (IsWinVistaOrHigher())
                {
                    // The "runas" verb asks Windows for elevation. If the user cancels that
                    // prompt, Process.Start throws and the catch below returns "".
                    p.StartInfo.Verb = "runas";
                }
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.Start();
                // Waiting is required before ExitCode can be read and before the destination is
                // checked for existence.
                p.WaitForExit();

                // Success needs a zero batch exit code and the destination file existing.
                if (!File.Exists(fileName) || p.ExitCode != 0)
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", string.Empty, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return "";
                }
                return "OK";
            }
            catch (Exception ex)
            {
                // Any exception from writing, creating the batch file or starting the process is
                // logged and reported as "".
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return "";
            }
        }

        /// <summary>
        /// "&amp;" is replaced first so the ampersands in the entities added afterwards are not
        /// escaped again. For example, "A&amp;B&lt;C" becomes "A&amp;amp;B&amp;lt;C".
        /// </summary>
        static string EncodeSpecialChars(string input)
        {
            StringBuilder str = new StringBuilder(input);
            str.Replace("&", "&amp;");
            str.Replace("<", "&lt;");
            str.Replace(">", "&gt;");
            str.Replace("\"", "&quot;");
            str.Replace("'", "&#39;");
            return str.ToString();
        }

        /// <summary>
        /// Windows Vista and later report major version 6 or higher. Earlier versions skip the
        /// elevation verb.
        /// </summary>
        static bool IsWinVistaOrHigher()
        {
            OperatingSystem OS = Environment.OSVersion;
            return (OS.Version.Major >= 6);
        }

        /// <summary>
        /// Every call in this document passes type 1. Any other type, or a null, DBNull or non-"1"
        /// type, yields "". Null, DBNull and blank values become "0". A decimal is formatted with
        /// no fractional digits, so 1234.6 becomes "1235". Any other value is returned unchanged.
        /// The Debug.WriteLine call is compiled only in DEBUG builds.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            System.Diagnostics.Debug.WriteLine(String.Format("Type: {0}, Value: {1}", type, value));
            
            // return empty value or Ignore if null cell
            if (type is DBNull || type == null || type.ToString().Trim() != "1")
                return "";

            else if (value is DBNull || value == null || value.ToString().Trim() == "")
                return "0";

            else if (value is Decimal)
                return ((decimal)value).ToString("0");
            
            return value;
        }
    }
}

/*
 * Exports tax report tables held in DataTables to XML files laid out for an import template, with
 * one static method per report layout. Every Save method takes the same path. It asks before
 * overwriting an existing target, builds the document line by line in a List<string>, writes it to
 * a file of the same name in the Temp directory, copies that over the target and checks that the
 * target exists. The layout is chosen from shared values read on each call: StartUp.M_VERSION_HTKK
 * ("2" or "3" versus anything else), the first five characters of StartUp.ListParameter[0],
 * StartupBase.Menu_Id and the period bounds StartUp.tungay and StartUp.denngay. Several methods
 * copy header and footer lines from database tables read in row_id order and fill row counts into
 * their placeholders, while ParseDecimal and EscapeHtml turn cell values into whole-number text
 * and markup-safe text.
 */
using JalroTra;
using SmErrorLib;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TNCNBK05_TT80
{
    /// <summary>
    /// Holds only static methods and no fields, so each export depends only on its arguments, the
    /// StartUp and StartupBase values it reads and the template tables it queries at the moment of
    /// the call.
    /// </summary>
    internal static class HTKK
    {
        /// <summary>
        /// Writes one ###-separated RowData line per dependant row in data, with no ftag filter,
        /// after header lines taken from table TNA03_TT80_HTKK558. For each row the relationship
        /// text is mapped to a two-digit code and the deduction months are clipped to
        /// StartUp.tungay..StartUp.denngay. Returns true only when the copy to fileName succeeded
        /// and the file exists afterwards. Returns false when the user declines to overwrite, when
        /// the final check fails or when writing or copying throws.
        /// </summary>
        public static bool Save_TNC02_558(string fileName, DataTable data)
        {
            // The && short-circuits, so the dialog (message id 3105, default button No) appears
            // only when fileName already exists. It asks whether to overwrite that file, and
            // choosing No returns before anything is written, so the existing file stays as it
            // was.
            if (File.Exists(fileName) && ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }
            // The staging path is the Temp environment variable plus the target's bare file name.
            // Two exports to different folders with the same file name therefore share one staging
            // file.
            string path = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo info = new FileInfo(fileName);
            string temp_file = path + "\\" + info.Name;
            // Clears any staging file left by an earlier export before the new content is written.
            if (File.Exists(temp_file))
            {
                File.Delete(temp_file);
            }
            // Fixed opening lines: a comment line, a DOCTYPE pointing at a relative schema path,
            // and the Sections root with Version 340.
            List<string> LineXML = new List<string>();
            LineXML.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            LineXML.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            LineXML.Add("<Sections Version=\"340\">");
            // Versions other than "2" and "3" open one dynamic Section here. Versions "2" and "3"
            // take their Section markup from elsewhere.
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
            {
                LineXML.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            }
            // Counts the rows that are reported. When data has no ftag column every row counts;
            // otherwise only rows whose trimmed ftag is "1" count. Example: ftag values "1", "0",
            // "1 " give 2.
            int NumOfRows = data.AsEnumerable().Where(x => !data.Columns.Contains("ftag") || x["ftag"].ToString().Trim() == "1").Count();
            // Template lines are read in row_id order, and column index 1 of each row holds the
            // line text. The loop below needs at least 34 rows; fewer make Rows[i] throw before
            // the try block, so the exception reaches the caller.
            string cmdText = "select * from TNA03_TT80_HTKK558 order by row_id";
            DataTable dataTable = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand(cmdText)).Tables[0];
            // Starts a new list, so the header lines added above are not written. From here on the
            // document opens with template rows 0 to 33.
            LineXML = new List<string>();
            for (int i = 0; i <= 33; i++)
            {
                // Template row 7 is used as a format string whose {0} receives NumOfRows. Any
                // literal brace in that row would have to be doubled. Every other row is copied
                // after trimming, so braces there are written as they are.
                if (i == 7)
                {
                    LineXML.Add(string.Format(dataTable.Rows[i][1].ToString().Trim(), NumOfRows));
                }
                else
                {
                    LineXML.Add(dataTable.Rows[i][1].ToString().Trim());
                }
            }
            // Numbers the RowData lines from 1. It is incremented once per row inside the format
            // arguments and ends up in the first field.
            int count = 1;
            foreach (DataRow row in data.Rows)
            {
                // Relationship code from the trimmed, lower-cased npt_qh: "con" gives 01,
                // "vợ/chồng" gives 02, "cha/mẹ" gives 03, and anything else, including an empty
                // value, gives 04. The original text is still written as its own field through
                // npt_qh.
                string npt_qh_id = "04";
                String npt_qh = row["npt_qh"].ToString().Trim();
                if (row["npt_qh"].ToString().Trim().ToLower() == "con")
                {
                    npt_qh_id = "01";
                }
                else if (row["npt_qh"].ToString().Trim().ToLower() == "vợ/chồng")
                {
                    npt_qh_id = "02";
                }
                else if (row["npt_qh"].ToString().Trim().ToLower() == "cha/mẹ")
                {
                    npt_qh_id = "03";
                }
                // ngay_pt1 must hold a date that parses in the current culture. An empty or
                // malformed value throws here, outside the try block, so the whole export stops
                // with that exception.
                DateTime ngay_pt1 = DateTime.Parse(row["ngay_pt1"].ToString().Trim());
                // An empty ngay_pt2 becomes 1 January 2078. For any period ending before that
                // date, this value is on or after denngay and is cut to denngay by the end-date
                // step below.
                DateTime ngay_pt2 = string.IsNullOrEmpty(row["ngay_pt2"].ToString().Trim()) ? new DateTime(2078, 1, 1) : Convert.ToDateTime(row["ngay_pt2"].ToString().Trim());
                DateTime NPT1 = new DateTime(2078, 1, 1);
                // Start-date clipping: a start on or before tungay becomes tungay, a start inside
                // the period keeps its own date, and a start after denngay becomes 1 January 2078.
                // Example with a 2023 calendar period: 10 May 2022 becomes 1 Jan 2023, while 15
                // Mar 2023 stays as it is.
                if (ngay_pt1 <= StartUp.tungay)
                {
                    NPT1 = StartUp.tungay;
                }
                else if (ngay_pt1 > StartUp.tungay && ngay_pt1 <= StartUp.denngay)
                {
                    NPT1 = ngay_pt1;
                }
                else
                {
                    NPT1 = new DateTime(2078, 1, 1);
                }
                DateTime NPT2 = new DateTime(2078, 01, 01);
                if (string.IsNullOrEmpty(ngay_pt2.ToString().Trim()))
                {
                    NPT2 = StartUp.denngay;
                }
                else
                {
                    // End-date clipping: an end on or after denngay is cut to denngay, and an
                    // earlier end is kept.
                    if (ngay_pt2 >= StartUp.denngay)
                    {
                        NPT2 = StartUp.denngay;
                    }
                    else
                    {
                        NPT2 = ngay_pt2;
                    }
                }
                // When the clipped end falls before the clipped start, the end moves to 1 January
                // 2078. If the start was also set to that date because it lay after the period,
                // the month count below is 1. If the start lies in March 2023, the count is 659.
                if (NPT2 < NPT1)
                {
                    NPT2 = new DateTime(2078, 1, 1);
                }
                // Inclusive count of calendar months between NPT1 and NPT2, built from
                // year*12+month so days are ignored. Example: NPT1 1 Jan 2023 and NPT2 31 Dec 2023
                // give 12 + 24276 - 1 - 24276 + 1 = 12.
                int mon = NPT2.Month + (NPT2.Year * 12) - NPT1.Month - (NPT1.Year * 12) + 1;
                // Fields are joined by ###, and the running count {11} is placed first. Both names
                // pass through EscapeHtml. The birth date is written as ddMMyyyy and the start and
                // end months as MMyyyy, each left empty when its source column is empty. The month
                // count {10} is the last field. count++ returns the old value, so the first row is
                // numbered 1.
                LineXML.Add(string.Format("<RowData RowDisplay=\"1\">{11}###{0}###{1}###{2}###{3}###{4}###False###Thẻ CCCD/Số định danh cá nhân###{5}###{6}###{7}###{8}###03###{9}###1###1###{10}</RowData>",
                     new object[] {
                                    EscapeHtml(row["nnt_ht"].ToString().Trim()),
                                    row["nnt_mst"].ToString().Trim(),
                                    EscapeHtml(row["npt_hoten"].ToString().Trim()),
                                    row["npt_ngaysinh"].ToString().Trim() !=""? DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("ddMMyyyy") : "",
                                    row["npt_mst"].ToString().Trim(),
                                    row["npt_cmnd"].ToString().Trim(),
                                    npt_qh,
                                    row["ngay_pt1"].ToString().Trim() != ""? NPT1.ToString("MMyyyy"):"",
                                    row["ngay_pt2"].ToString().Trim() != ""? NPT2.ToString("MMyyyy"):"",
                                    npt_qh_id,
                                    mon,
                                    count ++
                     }));
            }
            // Closes Section and Sections. Because the list was restarted, the matching opening
            // tags can only come from template rows 0 to 33.
            LineXML.Add("</Section>");
            LineXML.Add("</Sections>");
            // The full text goes to the staging file first and is then copied over fileName with
            // overwrite enabled. A failure during writing therefore never reaches the target.
            try
            {
                File.WriteAllLines(temp_file, LineXML.ToArray());
                File.Copy(temp_file, fileName, true);
                // After the copy, a missing target shows message 3110 (the file path does not
                // exist) and the method reports failure.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Exceptions from writing, copying or the existence check are logged through
                // ErrorLog.CatchMessage and turned into false. Exceptions thrown earlier in the
                // method, such as date parsing or template reads, are not caught here.
                ErrorLog.CatchMessage(e);
                return false;
            }
        }

        /// <summary>
        /// Writes settlement rows as RowData lines between header rows 0 to 32 and footer rows 33
        /// to 43 of table TNA02_TT80_HTKK558, skipping rows whose ftag is "0". It does not look at
        /// ListParameter, so the same line layout is produced for any list parameter.
        /// M_VERSION_HTKK still decides whether a dynamic Section and per-row Cells wrappers are
        /// added. Returns true or false under the same rules as the other Save methods.
        /// </summary>
        public static bool Save_TNA02_558(string fileName, DataTable data)
        {
            // Same overwrite prompt as the other exporters: an existing file is only replaced
            // after the user answers Yes.
            if (File.Exists(fileName) && ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }
            // Builds the staging path from the Temp variable and the target's bare file name,
            // removing any leftover staging file with that name.
            string path = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo info = new FileInfo(fileName);
            string temp_file = path + "\\" + info.Name;
            if (File.Exists(temp_file))
            {
                File.Delete(temp_file);
            }
            List<string> LineXML = new List<string>();
            LineXML.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            LineXML.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            LineXML.Add("<Sections Version=\"340\">");
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
            {
                LineXML.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            }
            // Holds the escaped ten_ns of the row being written and is overwritten for each row
            // that passes the ftag filter.
            string tenns = string.Empty;
            string cmdText = "select * from TNA02_TT80_HTKK558 order by row_id";
            DataTable dataTable = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand(cmdText)).Tables[0];
            int NumOfRows = 0;
            // lay so nguoi 
            if (StartupBase.Menu_Id != "60.04.13")
            {
                // Outside menu 60.04.13, this counts rows whose trimmed ftag is "1". Unlike
                // Save_TNC02_558 it does not check that the column exists, so data must have an
                // ftag column or the lambda throws. Under that menu NumOfRows stays 0.
                NumOfRows = data.AsEnumerable().Where(x => x["ftag"].ToString().Trim() == "1").Count();
            }
            // Restarts the list, so the header lines above are not written and the template rows
            // open the document.
            LineXML = new List<string>();
            // Copies template rows 0 to 32. Row 7 is formatted with NumOfRows in {0}, and every
            // other row is copied after trimming.
            for (int i = 0; i <= 32; i++)
            {
                if (i == 7)
                {
                    LineXML.Add(string.Format(dataTable.Rows[i][1].ToString().Trim(), NumOfRows));
                }
                else if (i < 33)
                {
                    LineXML.Add(dataTable.Rows[i][1].ToString().Trim());
                }
            }
            int count = 1;
            foreach (DataRow row in data.Rows)
            {
                // Rows are skipped only when ftag is exactly "0", with no trimming. NumOfRows
                // counts trimmed "1" values, so the count in row 7 matches the rows written only
                // when every ftag is "0" or "1".
                if (row["ftag"].ToString().Equals("0"))
                {
                    continue;
                }
                string j = string.Empty;
                tenns = EscapeHtml(row["ten_ns"].ToString().Trim());
                // Only versions other than "2" and "3" wrap each row in a Cells element. The
                // matching close is added after the RowData line.
                if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    LineXML.Add("<Cells>");
                }
                // Only a trimmed, case-sensitive "X" in ctru_ck gives True; a lower-case "x", an
                // empty value or anything else gives False.
                if (row["ctru_ck"].ToString().Trim().Equals("X"))
                {
                    j = "True";
                }
                else
                {
                    j = "False";
                }
                // The placeholders are out of argument order. After the count, name, tax code, the
                // fixed CMND label and the ID come the ctru_ck flag, tien, bh_kbb, tien_hd,
                // tien_hddk, thue_not_uq and thue_bh_kbb, then an empty field and 0. Amounts go
                // through ParseDecimal and ToString("0"), so 1234.5 is written as 1235 and text
                // that does not parse is written as 0.
                LineXML.Add(string.Format("<RowData RowDisplay=\"1\">{0}###False###{1}###{2}###False###CMND###{3}###{4}###{5}###{7}###{8}###{9}###{6}###{10}######0</RowData>",
                new object[] { count++,
                     tenns,
                     row["ma_so_thue"].ToString().Trim(),
                     row["cmnd"].ToString().Trim(),
                     j,
                     ParseDecimal(row["tien"],0).ToString("0").Trim(),
                     ParseDecimal(row["thue_not_uq"],0).ToString("0").Trim(),
                    ParseDecimal(row["bh_kbb"],0).ToString("0").Trim(),
                    ParseDecimal(row["tien_hd"],0).ToString("0").Trim(),
                    ParseDecimal(row["tien_hddk"],0).ToString("0").Trim(),
                    ParseDecimal(row["thue_bh_kbb"],0).ToString("0").Trim()
                }));
                if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    LineXML.Add("</Cells>");
                }
            }
            // Footer rows 33 to 43 are format strings that receive {0} = 25 + NumOfRows and {1} =
            // 34 + NumOfRows. With 4 counted rows they become 29 and 38. The template table must
            // therefore hold at least 44 rows.
            for (int i = 33; i <= 43; i++)
            {
                LineXML.Add(string.Format(dataTable.Rows[i][1].ToString().Trim(), 25 + NumOfRows, 34 + NumOfRows));
            }
            LineXML.Add("</Section>");
            LineXML.Add("</Sections>");
            try
            {
                // Write to the staging file, then copy over the target, exactly as in the other
                // exporters.
                File.WriteAllLines(temp_file, LineXML.ToArray());
                File.Copy(temp_file, fileName, true);
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Logs the exception and reports failure, leaving the decision to retry with the
                // caller.
                ErrorLog.CatchMessage(e);
                return false;
            }
        }

        /// <summary>
        /// Writes rows for list parameters starting with TNA01, using a header built from literals
        /// instead of a template table. For versions "2" and "3" it writes a static button section,
        /// a dynamic table section with fixed Location and RowInfo blocks, the RowData rows, and a
        /// static totals section whose cell addresses shift with the number of counted rows. For
        /// other versions it opens one dynamic Section and wraps each written row in Cells. When
        /// the parameter does not start with TNA01, no RowData line is written.
        /// </summary>
        public static bool Save_TNA01_558(string fileName, DataTable data)
        {
            // Asks before replacing an existing file; answering No returns false without writing
            // anything.
            if (File.Exists(fileName) && ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }
            // Staging path in the Temp directory, named after the target file; an old copy there
            // is removed first.
            string path = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo info = new FileInfo(fileName);
            string temp_file = path + "\\" + info.Name;
            if (File.Exists(temp_file))
            {
                File.Delete(temp_file);
            }
            List<string> LineXML = new List<string>();
            // Unlike the other exporters, the header here is an XML declaration with UTF-8
            // encoding and a Sections root with Version 5.6.0; no template table is queried.
            LineXML.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            LineXML.Add("<Sections Version=\"5.6.0\">");
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
            {
                LineXML.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            }
            // ListParameter[0] must have at least five characters after trimming, or Substring
            // throws. Only the TNA01 prefix with version "2" or "3" gets the table definition
            // below.
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // A static section holding a single button cell, closed straight away, so the
                    // table section that follows is a sibling and not nested.
                    LineXML.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    LineXML.Add("<Cells>");
                    LineXML.Add("<Cell CellID=\"D_3\" CellID2=\"\" Encode=\"1\" Value=\"TaiBangKeMẫu tải bảng kê\" Controltype=\"15\" DefaultValue=\"\" Path=\"btnTBK\" />");
                    LineXML.Add("</Cells>");
                    LineXML.Add("</Section>");
                    // MaxRows is the number of rows with trimmed ftag "1", computed here without
                    // regard to Menu_Id. The later NumOfRows uses the same count but is 0 under
                    // menu 60.04.13.
                    LineXML.Add(string.Format("<Section Dynamic=\"1\" MaxRows=\"{0}\" id=\"1\" TableName=\"PLuc_05_1_BK_QTT\" TablePath=\"PLuc_05_1_BK_QTT/BKeCTietCNhan\" iColumnSTT=\"2\" TableSTTValue=\"1\" iColumnSTTReport=\"2\">", data.AsEnumerable().Where(x => x["ftag"].ToString().Trim() == "1").Count()));
                    // Location and the RowInfo cell list are fixed literals, written the same for
                    // every export; only MaxRows above depends on data.
                    LineXML.Add("<Location>");
                    LineXML.Add("<TableTemplateRowStart>22</TableTemplateRowStart>");
                    LineXML.Add("<TableReportRowStart>31</TableReportRowStart>");
                    LineXML.Add("<DataLocationTemplateRowStart>24</DataLocationTemplateRowStart>");
                    LineXML.Add("<DataLocationReportRowStart>33</DataLocationReportRowStart>");
                    LineXML.Add("<DataLocationTaiBangKeRowStart>6</DataLocationTaiBangKeRowStart>");
                    LineXML.Add("</Location>");
                    LineXML.Add("<RowInfo>");
                    LineXML.Add("<Cell CellID=\"B\" CellID2=\"B\" CellID3=\"B\" Encode=\"1\" Value=\"1\" Controltype=\"0\" DefaultValue=\"1\" Path=\"path_1\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9206\" />");
                    LineXML.Add("<Cell CellID=\"C\" CellID2=\"AQ\" CellID3=\"\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"coDieuChinhSoLieu\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B920\" />");
                    LineXML.Add("<Cell CellID=\"D\" CellID2=\"C\" CellID3=\"C\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"ct07\" MaxLen=\"100\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9207\" />");
                    LineXML.Add("<Cell CellID=\"E\" CellID2=\"F\" CellID3=\"D\" Encode=\"1\" Value=\"\" Controltype=\"26\" DefaultValue=\"\" Path=\"ct08\" MaxLen=\"12\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9208\" />");
                    LineXML.Add("<Cell CellID=\"F\" CellID2=\"AJ\" CellID3=\"Z\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"nguoiVNSongNN_NguoiNN\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\"/>");
                    LineXML.Add("<Cell CellID=\"G\" CellID2=\"AO\" CellID3=\"E\" Encode=\"1\" Value=\"\" Controltype=\"DC_128\" DefaultValue=\"\" Path=\"ct09a_ten\" SelectedValue=\"BE\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9209a\" />");
                    LineXML.Add("<Cell CellID=\"H\" CellID2=\"I\" CellID3=\"F\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"ct09\" MaxLen=\"30\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9209\" />");
                    LineXML.Add("<Cell CellID=\"I\" CellID2=\"L\" CellID3=\"G\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"ct10\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9210\" />");
                    LineXML.Add("<Cell CellID=\"K\" CellID2=\"N\" CellID3=\"H\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"ct11\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9211\" />");
                    LineXML.Add("<Cell CellID=\"M\" CellID2=\"P\" CellID3=\"I\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct12\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9212\" />");
                    LineXML.Add("<Cell CellID=\"O\" CellID2=\"R\" CellID3=\"J\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct13\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9213\" />");
                    LineXML.Add("<Cell CellID=\"Q\" CellID2=\"T\" CellID3=\"K\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct14\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9214\" />");
                    LineXML.Add("<Cell CellID=\"S\" CellID2=\"V\" CellID3=\"L\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct15\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9215\" />");
                    LineXML.Add("<Cell CellID=\"U\" CellID2=\"X\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct16\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9216\" />");
                    LineXML.Add("<Cell CellID=\"W\" CellID2=\"Z\" CellID3=\"O\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct17\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9217\" />");
                    LineXML.Add("<Cell CellID=\"Y\" CellID2=\"AA\" CellID3=\"P\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct18\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9218\" />");
                    LineXML.Add("<Cell CellID=\"AA\" CellID2=\"AB\" CellID3=\"Q\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct19\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9219\" />");
                    LineXML.Add("<Cell CellID=\"AC\" CellID2=\"AC\" CellID3=\"R\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct20\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9220\" />");
                    LineXML.Add("<Cell CellID=\"AE\" CellID2=\"AD\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct21\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9221\" />");
                    LineXML.Add("<Cell CellID=\"AG\" CellID2=\"AE\" CellID3=\"S\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct22\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9222\" />");
                    LineXML.Add("<Cell CellID=\"AI\" CellID2=\"AF\" CellID3=\"U\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct23\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B9223\" />");
                    LineXML.Add("<Cell CellID=\"AK\" CellID2=\"AG\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct24\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B9224\" />");
                    LineXML.Add("<Cell CellID=\"AM\" CellID2=\"AH\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct25\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B9225\" />");
                    LineXML.Add("<Cell CellID=\"AO\" CellID2=\"AI\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct26\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B9226\" />");
                    LineXML.Add("<Cell CellID=\"AQ\" CellID2=\"AJ\" CellID3=\"Y\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"ct27\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9227\" />");
                    LineXML.Add("<Cell CellID=\"BE\" CellID2=\"AP\" CellID3=\"Z\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"ct09a_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B920\" />");
                    LineXML.Add("<Cell CellID=\"BF\" CellID2=\"AQ\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"path_26\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B920\" />");
                    LineXML.Add("<Cell CellID=\"T\" CellID2=\"W\" CellID3=\"M\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct15.1\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B920\"/>");
                    LineXML.Add("</RowInfo>");
                }
            }
            // Numbers written rows from 1 and advances only for rows that pass the filter below.
            int count = 1;
            foreach (DataRow row in data.Rows)
            {
                // Rows are written only outside menu 60.04.13 and only when ftag is not exactly
                // "0". Under that menu this method writes no rows at all.
                if (StartupBase.Menu_Id != "60.04.13" && !row["ftag"].ToString().Equals("0"))
                {
                    if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        LineXML.Add("<Cells>");
                    }
                    // The RowData line is produced only for TNA01 parameters. For any other
                    // prefix, versions other than "2" and "3" still produce an empty Cells pair
                    // per row.
                    if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                    {
                        string start1 = string.Empty;
                        // uq_qt is trimmed and upper-cased, so "x" counts as well as "X", and
                        // selects the variant whose eighth field is True. The two format strings
                        // differ only in that field.
                        if (row["uq_qt"].ToString().Trim().ToUpper().Equals("X"))
                        {
                            // After the ID come the uq_qt flag, False, tien, 0, tien_hdlt,
                            // tien_hddklt, npt, gt_gc, gt_khac, gt_bb, gt_khac again, tien_tt,
                            // thue_kt, 0, thue_tt_qt, ctieu_23, ctieu_24, then False, an empty
                            // field, 0 and 0. npt is written as trimmed text, without
                            // ParseDecimal.
                            start1 = string.Format("<RowData RowDisplay=\"1\">{0}###False###{1}###{2}###False###CMND###{3}###True###False###{4}###0###{15}###{16}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###{12}###{13}###{14}###False######0###0</RowData>",
                            new object[] { count++,
                         EscapeHtml(row["ten_ns"].ToString().Trim()),
                         row["ma_so_thue"].ToString().Trim(),
                         row["cmnd"].ToString().Trim(),
                         ParseDecimal(row["tien"],0).ToString("0").Trim(),
                         row["npt"].ToString().Trim(),
                         ParseDecimal(row["gt_gc"],0).ToString("0").Trim(),
                         ParseDecimal(row["gt_khac"],0).ToString("0").Trim(),
                         ParseDecimal(row["gt_bb"],0).ToString("0").Trim(),
                         ParseDecimal(row["gt_khac"],0).ToString("0").Trim(),
                         ParseDecimal(row["tien_tt"],0).ToString("0").Trim(),
                         ParseDecimal(row["thue_kt"],0).ToString("0").Trim(),
                         ParseDecimal(row["thue_tt_qt"],0).ToString("0").Trim(),
                         ParseDecimal(row["ctieu_23"],0).ToString("0").Trim(),
                         ParseDecimal(row["ctieu_24"],0).ToString("0").Trim(),
                         ParseDecimal(row["tien_hdlt"],0).ToString("0").Trim(),
                         ParseDecimal(row["tien_hddklt"],0).ToString("0").Trim()
                            });
                        }
                        else
                        {
                            start1 = string.Format("<RowData RowDisplay=\"1\">{0}###False###{1}###{2}###False###CMND###{3}###False###False###{4}###0###{15}###{16}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###{12}###{13}###{14}###False######0###0</RowData>",
                            new object[] { count++,
                         EscapeHtml(row["ten_ns"].ToString().Trim()),
                         row["ma_so_thue"].ToString().Trim(),
                         row["cmnd"].ToString().Trim(),
                         ParseDecimal(row["tien"],0).ToString("0").Trim(),
                         row["npt"].ToString().Trim(),
                         ParseDecimal(row["gt_gc"],0).ToString("0").Trim(),
                         ParseDecimal(row["gt_khac"],0).ToString("0").Trim(),
                         ParseDecimal(row["gt_bb"],0).ToString("0").Trim(),
                         ParseDecimal(row["gt_khac"],0).ToString("0").Trim(),
                         ParseDecimal(row["tien_tt"],0).ToString("0").Trim(),
                         ParseDecimal(row["thue_kt"],0).ToString("0").Trim(),
                         ParseDecimal(row["thue_tt_qt"],0).ToString("0").Trim(),
                         ParseDecimal(row["ctieu_23"],0).ToString("0").Trim(),
                         ParseDecimal(row["ctieu_24"],0).ToString("0").Trim(),
                         ParseDecimal(row["tien_hdlt"],0).ToString("0").Trim(),
                         ParseDecimal(row["tien_hddklt"],0).ToString("0").Trim()
                            });
                        }
                        // Exactly one of the two variants is added for each written row.
                        LineXML.Add(start1);
                    }
                    if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        LineXML.Add("</Cells>");
                    }
                }
            }
            int NumOfRows = 0;
            // lay so nguoi 
            if (StartupBase.Menu_Id != "60.04.13")
            {
                // Counts trimmed ftag "1" rows for the footer addresses; under menu 60.04.13 it
                // stays 0.
                NumOfRows = data.AsEnumerable().Where(x => x["ftag"].ToString().Trim() == "1").Count();
            }
            // TNA01 versions "2" and "3" close the table section here and open a static totals
            // section.
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    LineXML.Add("</Section>");
                    LineXML.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    LineXML.Add("<Cells>");
                    // Each totals cell gets row 25 + NumOfRows in CellID and 34 + NumOfRows in
                    // CellID2. With 10 counted rows the first cell becomes M_35 and P_44, so the
                    // addresses sit just below the rows written above.
                    LineXML.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct28\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9212\"/>", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"R_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct29\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9213\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"T_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct30\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9214\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"S_{0}\" CellID2=\"V_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct31\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9215\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"X_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct32\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9216\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"W_{0}\" CellID2=\"Z_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct33\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9217\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"Y_{0}\" CellID2=\"AA_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct34\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9218\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AA_{0}\" CellID2=\"AB_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct35\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9219\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AC_{0}\" CellID2=\"AC_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct36\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9220\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AE_{0}\" CellID2=\"AD_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct37\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9221\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AG_{0}\" CellID2=\"AE_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct38\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9222\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AI_{0}\" CellID2=\"AF_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct39\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9223\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AK_{0}\" CellID2=\"AG_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct40\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9224\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AM_{0}\" CellID2=\"AH_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct41\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9225\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AO_{0}\" CellID2=\"AI_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct42\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9226\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AQ_{0}\" CellID2=\"AJ_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct43\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9227\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct31.1\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9227\"/>", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add("</Cells>");
                }
            }
            // Closes the last open Section: the dynamic one for versions other than "2" and "3",
            // or the totals section for TNA01 with version "2" or "3".
            LineXML.Add("</Section>");
            LineXML.Add("</Sections>");
            try
            {
                // Staging write followed by an overwriting copy to the target, then an existence
                // check.
                File.WriteAllLines(temp_file, LineXML.ToArray());
                File.Copy(temp_file, fileName, true);
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception from the file steps is logged and reported as false.
                ErrorLog.CatchMessage(e);
                return false;
            }
        }
        /// <summary>
        /// General exporter that picks a layout at run time. TNA01 or TNA02 is chosen from the
        /// first five characters of ListParameter[0], and the dependant layout applies when
        /// StartupBase.Menu_Id is 60.04.13. Within each layout, versions "2" and "3" produce
        /// ###-separated RowData lines and other versions produce Cell elements addressed by column
        /// letter and row number. Both template tables, TNA02_TT80 and TNA03_TT80, are read on
        /// every call, whichever layout is chosen.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            // Existing target files are only replaced after the user confirms; No returns false at
            // once.
            if (File.Exists(fileName) && ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }
            // Stages the output under the Temp directory with the target's file name, removing a
            // previous staging file first.
            string path = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo info = new FileInfo(fileName);
            string temp_file = path + "\\" + info.Name;
            if (File.Exists(temp_file))
            {
                File.Delete(temp_file);
            }
            List<string> LineXML = new List<string>();
            // Default header; some branches below replace it with template rows.
            LineXML.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            LineXML.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            LineXML.Add("<Sections Version=\"340\">");
            // Versions other than "2" and "3" get one dynamic Section here, and each of their rows
            // is later wrapped in Cells.
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
            {
                LineXML.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            }
            // row_id and row_id2 are the row numbers written into CellID and CellID2. They start
            // at 22 and 15 and both rise by one per written row, so the third row gets D_24 and
            // C_17.
            int row_id = 22;
            int row_id2 = 15;
            // Marks the first written row: its first cell gets FirstCell="0", and every later row
            // gets FirstCell="1".
            bool first = true;
            string tenns = string.Empty;
            // neu la bkcndat
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
            {
                // Writes the same static button section and table definition as Save_TNA01_558
                // with small differences in the literals. For example, ct09a_ten uses a different
                // control type, cell B has an empty value, and there are no nguoiVNSongNN_NguoiNN
                // or ct15.1 cells.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    LineXML.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    LineXML.Add("<Cells>");
                    LineXML.Add("<Cell CellID=\"D_3\" CellID2=\"\" Encode=\"1\" Value=\"TaiBangKeMẫu tải bảng kê\" Controltype=\"15\" DefaultValue=\"\" Path=\"btnTBK\" />");
                    LineXML.Add("</Cells>");
                    LineXML.Add("</Section>");
                    // MaxRows counts rows with trimmed ftag "1"; this requires an ftag column in
                    // data.
                    LineXML.Add(string.Format("<Section Dynamic=\"1\" MaxRows=\"{0}\" id=\"1\" TableName=\"PLuc_05_1_BK_QTT\" TablePath=\"PLuc_05_1_BK_QTT/BKeCTietCNhan\" iColumnSTT=\"2\" TableSTTValue=\"1\" iColumnSTTReport=\"2\">", data.AsEnumerable().Where(x => x["ftag"].ToString().Trim() == "1").Count()));
                    LineXML.Add("<Location>");
                    LineXML.Add("<TableTemplateRowStart>22</TableTemplateRowStart>");
                    LineXML.Add("<TableReportRowStart>31</TableReportRowStart>");
                    LineXML.Add("<DataLocationTemplateRowStart>24</DataLocationTemplateRowStart>");
                    LineXML.Add("<DataLocationReportRowStart>33</DataLocationReportRowStart>");
                    LineXML.Add("<DataLocationTaiBangKeRowStart>6</DataLocationTaiBangKeRowStart>");
                    LineXML.Add("</Location>");
                    LineXML.Add("<RowInfo>");
                    LineXML.Add("<Cell CellID=\"B\" CellID2=\"B\" CellID3=\"B\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"path_1\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9206\" />");
                    LineXML.Add("<Cell CellID=\"C\" CellID2=\"AQ\" CellID3=\"\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"coDieuChinhSoLieu\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B920\" />");
                    LineXML.Add("<Cell CellID=\"D\" CellID2=\"C\" CellID3=\"C\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"ct07\" MaxLen=\"100\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9207\" />");
                    LineXML.Add("<Cell CellID=\"E\" CellID2=\"F\" CellID3=\"D\" Encode=\"1\" Value=\"\" Controltype=\"26\" DefaultValue=\"\" Path=\"ct08\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9208\" />");
                    LineXML.Add("<Cell CellID=\"G\" CellID2=\"AO\" CellID3=\"E\" Encode=\"1\" Value=\"\" Controltype=\"DC_103\" DefaultValue=\"\" Path=\"ct09a_ten\" SelectedValue=\"BE\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9209a\" />");
                    LineXML.Add("<Cell CellID=\"H\" CellID2=\"I\" CellID3=\"F\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"ct09\" MaxLen=\"30\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9209\" />");
                    LineXML.Add("<Cell CellID=\"I\" CellID2=\"L\" CellID3=\"G\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"ct10\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9210\" />");
                    LineXML.Add("<Cell CellID=\"K\" CellID2=\"N\" CellID3=\"H\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"ct11\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9211\" />");
                    LineXML.Add("<Cell CellID=\"M\" CellID2=\"P\" CellID3=\"I\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct12\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9212\" />");
                    LineXML.Add("<Cell CellID=\"O\" CellID2=\"R\" CellID3=\"J\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct13\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9213\" />");
                    LineXML.Add("<Cell CellID=\"Q\" CellID2=\"T\" CellID3=\"K\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct14\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9214\" />");
                    LineXML.Add("<Cell CellID=\"S\" CellID2=\"V\" CellID3=\"L\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct15\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9215\" />");
                    LineXML.Add("<Cell CellID=\"U\" CellID2=\"X\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct16\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9216\" />");
                    LineXML.Add("<Cell CellID=\"W\" CellID2=\"Z\" CellID3=\"N\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct17\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9217\" />");
                    LineXML.Add("<Cell CellID=\"Y\" CellID2=\"AA\" CellID3=\"O\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct18\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9218\" />");
                    LineXML.Add("<Cell CellID=\"AA\" CellID2=\"AB\" CellID3=\"P\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct19\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9219\" />");
                    LineXML.Add("<Cell CellID=\"AC\" CellID2=\"AC\" CellID3=\"Q\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct20\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9220\" />");
                    LineXML.Add("<Cell CellID=\"AE\" CellID2=\"AD\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct21\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9221\" />");
                    LineXML.Add("<Cell CellID=\"AG\" CellID2=\"AE\" CellID3=\"S\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct22\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9222\" />");
                    LineXML.Add("<Cell CellID=\"AI\" CellID2=\"AF\" CellID3=\"T\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct23\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B9223\" />");
                    LineXML.Add("<Cell CellID=\"AK\" CellID2=\"AG\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct24\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B9224\" />");
                    LineXML.Add("<Cell CellID=\"AM\" CellID2=\"AH\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct25\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B9225\" />");
                    LineXML.Add("<Cell CellID=\"AO\" CellID2=\"AI\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct26\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999\" HelpContextID=\"B9226\" />");
                    LineXML.Add("<Cell CellID=\"AQ\" CellID2=\"AJ\" CellID3=\"\" Encode=\"1\" Value=\"\" Controltype=\"2\" DefaultValue=\"\" Path=\"ct27\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B9227\" />");
                    LineXML.Add("<Cell CellID=\"BE\" CellID2=\"AP\" CellID3=\"Y\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"ct09a_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B920\" />");
                    LineXML.Add("<Cell CellID=\"BF\" CellID2=\"AQ\" CellID3=\"\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"path_26\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"B920\" />");
                    LineXML.Add("</RowInfo>");
                }
            }
            // dataTable supplies TNA02 header rows 0 to 30 and footer rows 31 to 40. dataTable1,
            // read just below, supplies dependant header rows 0 to 32.
            string cmdText = "select * from TNA02_TT80 order by row_id";
            DataTable dataTable = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand(cmdText)).Tables[0];
            // neu la bkqt
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // Restarts the list, so TNA02 output for versions "2" and "3" opens with
                    // template rows 0 to 30 instead of the literal header.
                    LineXML = new List<string>();
                    for (int i = 0; i <= 30; i++)
                    {
                        if (i < 31)
                        {
                            LineXML.Add(dataTable.Rows[i][1].ToString().Trim());
                        }
                    }
                }
            }
            cmdText = "select * from TNA03_TT80 order by row_id";
            DataTable dataTable1 = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand(cmdText)).Tables[0];
            // neu la bao cao cuoi quy
            if (StartupBase.Menu_Id == "60.04.13")
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // Under menu 60.04.13 with version "2" or "3", the list is restarted with
                    // TNA03_TT80 rows 0 to 32. This runs after the TNA02 step, so it takes
                    // precedence when both apply.
                    LineXML = new List<string>();
                    for (int i = 0; i <= 32; i++)
                    {
                        LineXML.Add(dataTable1.Rows[i][1].ToString().Trim());
                    }
                }
            }
            // Running number for RowData lines; the Cell-style layouts number rows through row_id
            // instead.
            int count = 1;
            foreach (DataRow row in data.Rows)
            {
                // The settlement branch handles rows outside menu 60.04.13 whose ftag is not
                // exactly "0". Rows under that menu go to the dependant branch whatever their
                // ftag.
                if (StartupBase.Menu_Id != "60.04.13" && !row["ftag"].ToString().Equals("0"))
                {
                    tenns = row["ten_ns"].ToString().Trim();
                    // Inline escaping of the name. & is replaced first so the entities added
                    // afterwards are not escaped again, and unlike EscapeHtml the apostrophe is
                    // left as it is.
                    tenns = tenns.ToString().Replace("&", "&amp;");
                    tenns = tenns.Replace("\"", "&quot;");
                    tenns = tenns.Replace("<", "&lt;");
                    tenns = tenns.Replace(">", "&gt;");
                    if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        // Per-row Cells wrapper for versions other than "2" and "3", closed again
                        // after the layout-specific lines.
                        LineXML.Add("<Cells>");
                    }
                    if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        {
                            // Same uq_qt rule and field order as in Save_TNA01_558. This line has
                            // no False between the tax code and the CMND label, and it ends with
                            // an empty field, 01 and 0.
                            if (row["uq_qt"].ToString().Trim().ToUpper().Equals("X"))
                            {
                                LineXML.Add(string.Format("<RowData RowDisplay=\"1\">{0}###False###{1}###{2}###CMND###{3}###True###False###{4}###0###{15}###{16}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###{12}###{13}###{14}######01###0</RowData>",
                                new object[] { count++,
                             tenns,
                             row["ma_so_thue"].ToString().Trim(),
                             row["cmnd"].ToString().Trim(),
                             ParseDecimal(row["tien"],0).ToString("0").Trim(),
                             row["npt"].ToString().Trim(),
                             ParseDecimal(row["gt_gc"],0).ToString("0").Trim(),
                             ParseDecimal(row["gt_khac"],0).ToString("0").Trim(),
                             ParseDecimal(row["gt_bb"],0).ToString("0").Trim(),
                             ParseDecimal(row["gt_khac"],0).ToString("0").Trim(),
                             ParseDecimal(row["tien_tt"],0).ToString("0").Trim(),
                             ParseDecimal(row["thue_kt"],0).ToString("0").Trim(),
                             ParseDecimal(row["thue_tt_qt"],0).ToString("0").Trim(),
                             ParseDecimal(row["ctieu_23"],0).ToString("0").Trim(),
                             ParseDecimal(row["ctieu_24"],0).ToString("0").Trim(),
                             ParseDecimal(row["tien_hdlt"],0).ToString("0").Trim(),
                             ParseDecimal(row["tien_hddklt"],0).ToString("0").Trim()
                                }));
                            }
                            else
                            {
                                LineXML.Add(string.Format("<RowData RowDisplay=\"1\">{0}###False###{1}###{2}###CMND###{3}###False###False###{4}###0###{15}###{16}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###{12}###{13}###{14}######01###0</RowData>",
                                new object[] { count++,
                             tenns,
                             row["ma_so_thue"].ToString().Trim(),
                             row["cmnd"].ToString().Trim(),
                             ParseDecimal(row["tien"],0).ToString("0").Trim(),
                             row["npt"].ToString().Trim(),
                             ParseDecimal(row["gt_gc"],0).ToString("0").Trim(),
                             ParseDecimal(row["gt_khac"],0).ToString("0").Trim(),
                             ParseDecimal(row["gt_bb"],0).ToString("0").Trim(),
                             ParseDecimal(row["gt_khac"],0).ToString("0").Trim(),
                             ParseDecimal(row["tien_tt"],0).ToString("0").Trim(),
                             ParseDecimal(row["thue_kt"],0).ToString("0").Trim(),
                             ParseDecimal(row["thue_tt_qt"],0).ToString("0").Trim(),
                             ParseDecimal(row["ctieu_23"],0).ToString("0").Trim(),
                             ParseDecimal(row["ctieu_24"],0).ToString("0").Trim(),
                             ParseDecimal(row["tien_hdlt"],0).ToString("0").Trim(),
                             ParseDecimal(row["tien_hddklt"],0).ToString("0").Trim()
                                }));
                            }
                        }
                        else
                        {
                            // Cell-style TNA01 output writes one Cell per column, addressed as a
                            // column letter plus row_id in CellID and a letter plus row_id2 in
                            // CellID2, all with StatusID 0001. Columns I, J and R have no source
                            // value and are written as 0.
                            LineXML.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", row_id, row_id2, first ? "0" : "1", tenns));
                            LineXML.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["ma_so_thue"].ToString().Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"I_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["cmnd"].ToString().Trim()));
                            // uq_qt is written lower-cased here, so "X" appears as "x".
                            LineXML.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["uq_qt"].ToString().Trim().ToLower()));
                            LineXML.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"N_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["tien"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"Q_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            LineXML.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"T_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            LineXML.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["npt"].ToString().Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["gt_gc"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["gt_khac"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["gt_bb"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["gt_khac"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"P_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["tien_tt"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["thue_kt"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"R_{0}\" CellID2=\"AE_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            // Only rows whose uq_qt is X, in either case, carry thue, ctieu_23 and
                            // ctieu_24 in columns T, U and V; other rows get 0 there.
                            if (row["uq_qt"].ToString().Trim().ToUpper().Equals("X"))
                            {
                                LineXML.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["thue"],0).ToString("0").Trim()));
                                LineXML.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["ctieu_23"],0).ToString("0").Trim()));
                                LineXML.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["ctieu_24"],0).ToString("0").Trim()));
                            }
                            else
                            {
                                LineXML.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                                LineXML.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                                LineXML.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            }
                            // Column C is always written empty for this layout.
                            LineXML.Add(string.Format("<Cell CellID=\"C_{0}\" CellID2=\"AI_{1}\" Encode=\"1\" Value=\"\" StatusID=\"0001\"/>", row_id, row_id2));
                        }
                    }
                    // neu la bkqt
                    else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
                    {
                        // TNA02 rows use RowData for versions "2" and "3" and addressed Cells
                        // otherwise.
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        {
                            string j = string.Empty;
                            // Trimmed, case-sensitive "X" gives True; any other value gives False.
                            if (row["ctru_ck"].ToString().Trim().Equals("X"))
                            {
                                j = "True";
                            }
                            else
                            {
                                j = "False";
                            }
                            // After the name, tax code, CMND label and ID come the ctru_ck flag,
                            // tien, bh_kbb, tien_hd, tien_hddk, thue_not_uq, thue_bh_kbb and a
                            // closing 01. This layout has fewer fixed fields than the line written
                            // by Save_TNA02_558.
                            LineXML.Add(string.Format("<RowData RowDisplay=\"1\">{0}###False###{1}###{2}###CMND###{3}###{4}###{5}###{7}###{8}###{9}###{6}###{10}###01</RowData>",
                            new object[] { count++,
                             tenns,
                             row["ma_so_thue"].ToString().Trim(),
                             row["cmnd"].ToString().Trim(),
                             j,
                             ParseDecimal(row["tien"],0).ToString("0").Trim(),
                             ParseDecimal(row["thue_not_uq"],0).ToString("0").Trim(),
                            ParseDecimal(row["bh_kbb"],0).ToString("0").Trim(),
                            ParseDecimal(row["tien_hd"],0).ToString("0").Trim(),
                            ParseDecimal(row["tien_hddk"],0).ToString("0").Trim(),
                            ParseDecimal(row["thue_bh_kbb"],0).ToString("0").Trim()
                            }));
                        }
                        else
                        {
                            // Cell-style TNA02 output: ctru_ck is written lower-cased, thue goes
                            // to column K, and the remaining columns receive 0 or an empty value.
                            LineXML.Add(string.Format("<Cell CellID=\"C_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", row_id, row_id2, first ? "0" : "1", tenns));
                            LineXML.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["ma_so_thue"].ToString().Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["cmnd"].ToString().Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["ctru_ck"].ToString().Trim().ToLower()));
                            LineXML.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["tien"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            LineXML.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            LineXML.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"X_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            LineXML.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ParseDecimal(row["thue"],0).ToString("0").Trim()));
                            LineXML.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            LineXML.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, 0));
                            LineXML.Add(string.Format("<Cell CellID=\"AB_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ""));
                        }
                    }
                    // Closes the Cells wrapper opened for this row when the version is not "2" or
                    // "3".
                    if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        LineXML.Add("</Cells>");
                    }
                    // This bookkeeping runs for every row written in the settlement branch, in any
                    // layout. Numbering and FirstCell therefore follow the rows actually written,
                    // not their positions in data.
                    first = false;
                    row_id++;
                    row_id2++;
                }
                // neu la bao cao cuoi quy
                else if (StartupBase.Menu_Id == "60.04.13")
                {
                    // Uses the same relationship code and month clipping as Save_TNC02_558. The
                    // RowData line starts with a constant 1 instead of a running count, and it
                    // writes fixed 04, 0 and 0 around the relationship code. row_id and first are
                    // not advanced in this path.
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        String np_id = "04";
                        String np_qh = row["npt_qh"].ToString().Trim();
                        if (row["npt_qh"].ToString().Trim().ToLower() == "con")
                        {
                            np_id = "01";
                        }
                        else if (row["npt_qh"].ToString().Trim().ToLower() == "vợ/chồng")
                        {
                            np_id = "02";
                        }
                        else if (row["npt_qh"].ToString().Trim().ToLower() == "cha/mẹ")
                        {
                            np_id = "03";
                        }
                        // ngay_pt1 must parse in the current culture; an empty value throws before
                        // the try block and stops the export.
                        DateTime ngay_pt1 = DateTime.Parse(row["ngay_pt1"].ToString().Trim());
                        // An empty end date becomes 1 January 2078, which the clipping below cuts
                        // to denngay.
                        DateTime ngay_pt2 = string.IsNullOrEmpty(row["ngay_pt2"].ToString().Trim()) ? new DateTime(2078, 1, 1) : Convert.ToDateTime(row["ngay_pt2"].ToString().Trim());
                        DateTime NPT1 = new DateTime(2078, 1, 1);
                        if (ngay_pt1 <= StartUp.tungay)
                        {
                            NPT1 = StartUp.tungay;
                        }
                        else if (ngay_pt1 > StartUp.tungay && ngay_pt1 <= StartUp.denngay)
                        {
                            NPT1 = ngay_pt1;
                        }
                        else
                        {
                            NPT1 = new DateTime(2078, 1, 1);
                        }
                        DateTime NPT2 = new DateTime(2078, 01, 01);
                        if (string.IsNullOrEmpty(ngay_pt2.ToString().Trim()))
                        {
                            NPT2 = StartUp.denngay;
                        }
                        else
                        {
                            if (ngay_pt2 >= StartUp.denngay)
                            {
                                NPT2 = StartUp.denngay;
                            }
                            else
                            {
                                NPT2 = ngay_pt2;
                            }
                        }
                        // An end that falls before the start after clipping is moved to 1 January
                        // 2078, which changes the month count as in Save_TNC02_558.
                        if (NPT2 < NPT1)
                        {
                            NPT2 = new DateTime(2078, 1, 1);
                        }
                        // Example for a 2023 period: start 20 Apr 2023 and end 10 Sep 2023 are
                        // kept as they are, giving 9 + 24276 - 4 - 24276 + 1 = 6 months.
                        int mon = NPT2.Month + (NPT2.Year * 12) - NPT1.Month - (NPT1.Year * 12) + 1;
                        // Birth date and months are left empty when their source columns are
                        // empty; both names are escaped with EscapeHtml.
                        LineXML.Add(string.Format("<RowData RowDisplay=\"1\">1###{0}###{1}###{2}###{3}###{4}###CMND###{5}###{6}###{7}###{8}###04###{9}###0###0###{10}</RowData>",
                             new object[] {
                                    EscapeHtml(row["nnt_ht"].ToString().Trim()),
                                    row["nnt_mst"].ToString().Trim(),
                                    EscapeHtml(row["npt_hoten"].ToString().Trim()),
                                    row["npt_ngaysinh"].ToString().Trim() !=""? DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("ddMMyyyy") : "",
                                    row["npt_mst"].ToString().Trim(),
                                    row["npt_cmnd"].ToString().Trim(),
                                    np_qh,
                                    row["ngay_pt1"].ToString().Trim()!=""?NPT1.ToString("MMyyyy"):"",
                                    row["ngay_pt2"].ToString().Trim()!=""?NPT2.ToString("MMyyyy"):"",
                                    np_id,
                                    mon
                             }));
                    }
                    else
                    {
                        // type: 26 textbox data format "dd/MM/yyyy"
                        tenns = row["npt_hoten"].ToString().Trim();
                        // npt_hoten is escaped inline like ten_ns above, while nnt_ht in the next
                        // cell goes through EscapeHtml, which also escapes apostrophes.
                        tenns = tenns.ToString().Replace("&", "&amp;");
                        tenns = tenns.Replace("\"", "&quot;");
                        tenns = tenns.Replace("<", "&lt;");
                        tenns = tenns.Replace(">", "&gt;");
                        // This path wraps every row in its own Cells element, independent of the
                        // version check used in the settlement branch.
                        LineXML.Add(string.Format("<Cells>"));
                        LineXML.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", row_id, row_id2, first ? "0" : "1", EscapeHtml(row["nnt_ht"].ToString().Trim())));
                        LineXML.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["nnt_mst"].ToString().Trim()));
                        LineXML.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"I_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, tenns));
                        // npt_ngaysinh must parse. Unlike the RowData layouts there is no empty
                        // check, so an empty birth date throws here. The value is parsed three
                        // times to build dd/MM/yyyy joined by literal slashes.
                        LineXML.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("dd") + "/" + DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("yyyy")));
                        LineXML.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"N_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["npt_mst"].ToString().Trim()));
                        // Nationality code: exact "Việt Nam" gives 01, exact "Khác" gives 02, and
                        // anything else an empty code. The original text still goes to column J.
                        string quoctich = "";
                        if (row["quoc_tich"].ToString().Trim().Equals("Việt Nam"))
                        {
                            quoctich = "01";
                        }
                        else if (row["quoc_tich"].ToString().Trim().Equals("Khác"))
                        {
                            quoctich = "02";
                        }
                        else
                        {
                            quoctich = "";
                        }
                        LineXML.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, quoctich));
                        LineXML.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["quoc_tich"].ToString().Trim()));
                        LineXML.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"S_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["npt_cmnd"].ToString().Trim()));
                        // The relationship code here is exact and case-sensitive: Con gives 01,
                        // Vợ/Chồng 02, Cha/Mẹ 03, Khác 04, and anything else an empty code. The
                        // RowData layouts instead match lower-cased text and default to 04.
                        string npt_qh = "";
                        if (row["npt_qh"].ToString().Trim().Equals("Con"))
                        {
                            npt_qh = "01";
                        }
                        else if (row["npt_qh"].ToString().Trim().Equals("Vợ/Chồng"))
                        {
                            npt_qh = "02";
                        }
                        else if (row["npt_qh"].ToString().Trim().Equals("Cha/Mẹ"))
                        {
                            npt_qh = "03";
                        }
                        else if (row["npt_qh"].ToString().Trim().Equals("Khác"))
                        {
                            npt_qh = "04";
                        }
                        else
                        {
                            npt_qh = "";
                        }
                        LineXML.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, npt_qh));
                        LineXML.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["npt_qh"].ToString().Trim()));
                        // so, quyen_so and the address columns are copied as trimmed text; the
                        // columns between them are written empty.
                        LineXML.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["so"].ToString().Trim()));
                        LineXML.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["quyen_so"].ToString().Trim()));
                        LineXML.Add(string.Format("<Cell CellID=\"P_{0}\" CellID2=\"AJ_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ""));
                        LineXML.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["quoc_gia"].ToString().Trim()));
                        LineXML.Add(string.Format("<Cell CellID=\"R_{0}\" CellID2=\"AK_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ""));
                        LineXML.Add(string.Format("<Cell CellID=\"S_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["thanh_pho"].ToString().Trim()));
                        LineXML.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AM_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ""));
                        LineXML.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["quan"].ToString().Trim()));
                        LineXML.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AN_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, ""));
                        LineXML.Add(string.Format("<Cell CellID=\"W_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["phuong"].ToString().Trim()));
                        // Start and end months are written as MM/yyyy straight from ngay_pt1 and
                        // ngay_pt2, without the clipping to the period used by the RowData
                        // layouts. An empty column gives an empty value.
                        LineXML.Add(string.Format("<Cell CellID=\"X_{0}\" CellID2=\"AE_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["ngay_pt1"].ToString().Trim() != "" ? DateTime.Parse(row["ngay_pt1"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["ngay_pt1"].ToString().Trim()).ToString("yyyy") : ""));
                        LineXML.Add(string.Format("<Cell CellID=\"Y_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", row_id, row_id2, row["ngay_pt2"].ToString().Trim() != "" ? DateTime.Parse(row["ngay_pt2"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["ngay_pt2"].ToString().Trim()).ToString("yyyy") : ""));
                        LineXML.Add(string.Format("</Cells>"));
                        // Advances the Cell addresses and clears the first-row marker only in this
                        // Cell-style dependant path.
                        first = false;
                        row_id++;
                        row_id2++;
                    }
                }
            }
            // NumOfRows is 0 under menu 60.04.13, otherwise the number of rows with trimmed ftag
            // "1". The footers below shift their addresses by this count.
            int NumOfRows = 0;
            if (StartupBase.Menu_Id != "60.04.13")
            {
                NumOfRows = data.AsEnumerable().Where(x => x["ftag"].ToString().Trim() == "1").Count();
            }
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // {0} in these footer rows becomes 25 + NumOfRows and {1} becomes
                    // 34 + NumOfRows.
                    for (int i = 31; i <= 40; i++)
                    {
                        // Copies template footer rows 31 to 40, so dataTable must hold at least 41
                        // rows.
                        LineXML.Add(string.Format(dataTable.Rows[i][1].ToString().Trim(), 25 + NumOfRows, 34 + NumOfRows));
                    }
                }
            }
            // TNA01 versions "2" and "3" close the table section and add a static totals section.
            // This list starts at ct29 and has no ct28 or ct31.1 cells, unlike the one in
            // Save_TNA01_558.
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    LineXML.Add("</Section>");
                    LineXML.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    LineXML.Add("<Cells>");
                    // With 5 counted rows this first totals cell becomes O_30 and R_39.
                    LineXML.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"R_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct29\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9213\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"T_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct30\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9214\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"S_{0}\" CellID2=\"V_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct31\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9215\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"X_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct32\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9216\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"W_{0}\" CellID2=\"Z_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct33\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9217\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"Y_{0}\" CellID2=\"AA_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct34\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9218\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AA_{0}\" CellID2=\"AB_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct35\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9219\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AC_{0}\" CellID2=\"AC_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct36\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9220\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AE_{0}\" CellID2=\"AD_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct37\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9221\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AG_{0}\" CellID2=\"AE_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct38\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9222\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AI_{0}\" CellID2=\"AF_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct39\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9223\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AK_{0}\" CellID2=\"AG_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct40\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9224\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AM_{0}\" CellID2=\"AH_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct41\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9225\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AO_{0}\" CellID2=\"AI_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct42\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9226\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add(string.Format("<Cell CellID=\"AQ_{0}\" CellID2=\"AJ_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct43\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9227\" />", 25 + NumOfRows, 34 + NumOfRows));
                    LineXML.Add("</Cells>");
                }
            }
            // Closes the last open Section and the Sections root; the branches above decide which
            // Section this closes.
            LineXML.Add("</Section>");
            LineXML.Add("</Sections>");
            try
            {
                // Writes the staging file, copies it over the target and confirms the target
                // exists.
                File.WriteAllLines(temp_file, LineXML.ToArray());
                File.Copy(temp_file, fileName, true);
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // File errors are logged and reported as false.
                ErrorLog.CatchMessage(e);
                return false;
            }
        }

        /// <summary>
        /// Converts a value for output under a flag. A flag that is null, DBNull or not "1" after
        /// trimming gives "". A missing or blank value gives "0", a decimal becomes whole-number
        /// text, and anything else is returned unchanged. Example: 12.6m with flag "1" gives "13",
        /// while the same value with flag "0" gives "".
        /// </summary>
        private static object GetValue(object value, object type)
        {
            if ((type is DBNull) || (type == null) || (type.ToString().Trim() != "1"))
            {
                return "";
            }
            if ((value is DBNull) || (value == null) || (value.ToString().Trim() == ""))
            {
                return "0";
            }
            if (value is decimal)
            {
                // Rounds through ParseDecimal and ToString("0"), so 2.5m becomes "3".
                return ParseDecimal(value, 0M).ToString("0");
            }
            return value;
        }

        /// <summary>
        /// Parses the trimmed text of value with decimal.TryParse in the current culture. When
        /// parsing fails, TryParse stores 0 in temp, so the result is 0; every call in this file
        /// passes 0 as the default. DBNull has empty text and also gives 0, while a null value
        /// throws at ToString.
        /// </summary>
        private static Decimal ParseDecimal(object value, decimal defaultvalue)
        {
            decimal temp = defaultvalue;
            decimal.TryParse(value.ToString().Trim(), out temp);
            return temp;
        }

        /// <summary>
        /// Replaces &amp;, &lt;, &gt;, double quote and apostrophe with entities so text can sit in
        /// element content or in a double-quoted attribute. &amp; is replaced first so the entities
        /// added later are not escaped twice; for example, Tom &amp; "Co" becomes Tom &amp;amp;
        /// &amp;quot;Co&amp;quot;. Null or empty input is returned unchanged.
        /// </summary>
        public static string EscapeHtml(string input)
        {
            if (String.IsNullOrEmpty(input))
                return input;

            return input.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}

/*
 * Builds declaration files from a DataTable of income recipients or dependants, with one static
 * method per form layout, and each method returns true once the file exists at the chosen path.
 * Every save method follows the same path. It asks before overwriting, then collects output lines
 * in a list: fixed markup, template rows read from a database table, and one RowData line or Cell
 * group per data row. It writes that list to a same-named file in the Temp folder and copies it
 * over the target. Which blocks appear depends on shared static state in StartUp: M_VERSION_HTKK,
 * Menu_Id, ListParameter[0] and the period bounds tungay and denngay, which callers must set
 * first. ParseDecimal and EscapeHtml turn cell values into whole-number text and markup-safe text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using SmErrorLib;
using DalnoLio;

namespace TNCNTK1_TT80_2
{
    /// <summary>
    /// Holds no state of its own; every branch below reads StartUp statics, so two calls with the
    /// same DataTable can produce different files if the version, menu or parameter changed in
    /// between.
    /// </summary>
    static class HTKK
    {
        /// <summary>
        /// Writes one RowData line per dependant after 34 template rows from TNA03_TT80_HTKK558,
        /// and the loop writes every row in data without an ftag filter. Returns false when the
        /// user declines the overwrite or when writing or copying throws. The database read and the
        /// date parsing run before the try block, so their exceptions reach the caller. Each row
        /// must carry nnt_ht, nnt_mst, npt_hoten, npt_ngaysinh, npt_mst, npt_cmnd, npt_qh, ngay_pt1
        /// and ngay_pt2.
        /// </summary>
        public static bool Save_TNC02_558(string fileName, DataTable data)
        {
            // The check comes before any other work, so a declined overwrite returns false without
            // reading the database or touching the Temp folder.
            if (File.Exists(fileName))
            {
                // The dialog's default button is No; answering No leaves the existing file as it
                // is and ends the save with false.
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return false;
            }

            // The file is first written under the Temp folder with the target's bare name, so
            // D:\out\bk.xml is staged as %Temp%\bk.xml. If writing the staged file throws, the
            // copy never runs and the target keeps its previous content.
            string folder = Environment.GetEnvironmentVariable("Temp");
            var fileData = new FileInfo(fileName);
            string xmlFile = folder + @"\" + fileData.Name;
            //
            if (File.Exists(xmlFile)) File.Delete(xmlFile);
            List<string> lstData = new List<string>();
            //
            lstData.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lstData.Add(@"<!DOCTYPE Sections SYSTEM ""..\..\InterfaceTemplates\Schema.dtd"">");
            lstData.Add("<Sections Version=\"340\">");
            // The version text is trimmed before comparing, so " 3 " counts as "3". This opening
            // Section is added only for versions other than "2" and "3".
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                lstData.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");

            int int_row = 22;
            int int_rowFormat = 15;
            Boolean fgFirstCell = true;
            String strValue = String.Empty;

            // Counts the rows the header reports. When data has no ftag column, every row counts;
            // otherwise only rows whose trimmed ftag is "1" count. With 5 rows of which 3 are
            // flagged, c_02 is 3, yet the loop below still writes all 5.
            int c_02 = ((from DataRow x in data.AsEnumerable() where !data.Columns.Contains("ftag") || x["ftag"].ToString().Trim() == "1" select x).Count());
            // Template rows come back in row_id order, and only the second column of each row is
            // used as text.
            string sql = "select * from TNA03_TT80_HTKK558 order by row_id";
            // The table must hold at least 34 rows, or the loop below throws an index error
            // outside the try block.
            DataTable dt_na3_format = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];

            // Replacing the list drops the three header lines and the Section line added above, so
            // the written file begins with the database template rows.
            lstData = new List<string>();
            for (int h = 0; h < 34; h++)
            {
                // Template row 7 is a format string whose {0} receives c_02, so the flagged-row
                // count is inserted into that line. Any literal brace in that row's text would
                // have to be doubled, or string.Format throws a FormatException.
                if (h == 7) lstData.Add(string.Format(dt_na3_format.Rows[h][1].ToString().Trim(), c_02));
                else lstData.Add(dt_na3_format.Rows[h][1].ToString().Trim());
            }
            // end

            // ghi data 
            int idxData = 1;
            // Each row becomes one RowData line whose fields are joined by ###. The running number
            // {11} comes first, and idxData++ hands out 1, 2, 3 in table order. Birth dates are
            // written as ddMMyyyy, for example 5 July 2010 as 05072010. The clipped start and end
            // months are written as MMyyyy, for example March 2024 as 032024, but only when the
            // raw ngay_pt1 or ngay_pt2 text is not blank.
            foreach (DataRow row in data.Rows)
            {
                // QH với người nộp thuế
                //nnt = 04
                //con = 01
                //vợ chồng = 02
                //cha mẹ = 03
                string p_qh = "04";
                // Relationship codes are matched on trimmed lower-case text. "Con" and "CON" both
                // give "01", "Vợ/Chồng" gives "02" and "Cha/Mẹ" gives "03". Anything else,
                // including blank text, keeps "04".
                if (row["npt_qh"].ToString().Trim().ToLower() == "con") p_qh = "01";
                else if (row["npt_qh"].ToString().Trim().ToLower() == "vợ/chồng") p_qh = "02";
                else if (row["npt_qh"].ToString().Trim().ToLower() == "cha/mẹ") p_qh = "03";
                // end

                //Tháng đăng ký phụ thuộc
                DateTime ngay_pt1 = DateTime.Parse(row["ngay_pt1"].ToString().Trim());
                // A blank end date becomes 1 Jan 2078, which lies after denngay for any period
                // before 2078 and is therefore clipped to denngay below. ngay_pt1 has no such
                // default, so a blank or unparsable start date throws FormatException for the
                // whole save.
                DateTime ngay_pt2 = string.IsNullOrEmpty(row["ngay_pt2"].ToString().Trim()) ? new DateTime(2078, 1, 1) : DateTime.Parse(row["ngay_pt2"].ToString().Trim());
                DateTime low_day;
                DateTime high_day = new DateTime(2078, 1, 1);
                // The start is ngay_pt1 clipped into the period. A date on or before tungay gives
                // tungay, a date inside the period keeps ngay_pt1, and a date after denngay gives
                // 1 Jan 2078.
                if (ngay_pt1 <= StartUp.tungay)
                    low_day = StartUp.tungay;
                else if (ngay_pt1 > StartUp.tungay && ngay_pt1 <= StartUp.denngay)
                    low_day = ngay_pt1;
                else
                    low_day = new DateTime(2078, 1, 1);

                if (string.IsNullOrEmpty(ngay_pt2.ToString().Trim()))
                    high_day = StartUp.denngay;
                else
                    high_day = ngay_pt2 >= StartUp.denngay ? StartUp.denngay : ngay_pt2;

                // An end before the start is replaced by 1 Jan 2078. Months are then counted
                // inclusively from year*12+month. With tungay 1 Jan 2024, denngay 31 Dec 2024,
                // ngay_pt1 15 Mar 2024 and a blank ngay_pt2, low_day is 15 Mar 2024, high_day is
                // 31 Dec 2024 and the count is 12 − 3 + 1 = 10. A start after denngay sets both
                // ends to 1 Jan 2078, giving 1.
                if (high_day < low_day)
                    high_day = new DateTime(2078, 1, 1);

                //Số tháng giảm trừ
                int n_so_thang = high_day.Month + high_day.Year * 12 - low_day.Month - low_day.Year * 12 + 1;
                // end

                lstData.Add(string.Format(@"<RowData RowDisplay=""1"">{11}###{0}###{1}###{2}###{3}###{4}###False###Thẻ CCCD/Số định danh cá nhân###{5}###{6}###{7}###{8}###03###{9}###1###1###{10}</RowData>",
                    EscapeHtml(row["nnt_ht"].ToString().Trim()),
                    row["nnt_mst"].ToString().Trim(),
                    EscapeHtml(row["npt_hoten"].ToString().Trim()),
                    row["npt_ngaysinh"].ToString().Trim() != "" ? DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("ddMMyyyy") : "",
                    row["npt_mst"].ToString().Trim(),
                    row["npt_cmnd"].ToString().Trim(),
                    row["npt_qh"].ToString().Trim(),
                    row["ngay_pt1"].ToString().Trim() != "" ? (low_day).ToString("MMyyyy") : "",
                    row["ngay_pt2"].ToString().Trim() != "" ? (high_day).ToString("MMyyyy") : "",
                    p_qh,
                    n_so_thang,
                    idxData++));
            }
            // end
            lstData.Add(string.Format("</Section>"));
            lstData.Add(string.Format("</Sections>"));
            // build XML
            try
            {
                // WriteAllLines without an encoding argument writes UTF-8 without a byte order
                // mark, so the Vietnamese text in the rows keeps its characters.
                File.WriteAllLines(xmlFile, lstData.ToArray());
                // The copy overwrites the target, which the user already agreed to. The staged
                // copy stays in Temp until the next save with the same file name deletes it.
                File.Copy(xmlFile, fileName, true);
                // Build XML File sang Bảng kê 05/QTT
                if (!File.Exists(fileName))
                {
                    // Reached when the copy returned but the target is still not found; the user
                    // sees a dialog and the caller gets false.
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                // end build XML File sang Bảng kê 05/QTT

                return true;

            }
            catch (Exception ex)
            {
                // Any exception from writing or copying, such as a locked target or an unwritable
                // Temp folder, is logged and turned into false, so the caller sees no exception
                // from this step.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes recipient rows after 33 template rows from TNA02_TT80_HTKK558, then 11 footer
        /// rows whose cell addresses shift with the number of flagged rows. Returns false on a
        /// declined overwrite or a failed write or copy. A failed database read, an ftag column
        /// missing from data, or a template table shorter than 44 rows throws to the caller
        /// instead.
        /// </summary>
        public static bool Save_TNA02_558(string fileName, DataTable data)
        {
            // The overwrite question comes first, as in the other save methods, so a No answer
            // skips all database and file work.
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return false;
            }

            // Staged in Temp under the target's file name, then copied over the target at the end.
            string folder = Environment.GetEnvironmentVariable("Temp");
            var fileData = new FileInfo(fileName);
            string xmlFile = folder + @"\" + fileData.Name;
            //
            if (File.Exists(xmlFile)) File.Delete(xmlFile);
            // Tạo biến tạm
            List<string> lstData = new List<string>();
            //
            lstData.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lstData.Add(@"<!DOCTYPE Sections SYSTEM ""..\..\InterfaceTemplates\Schema.dtd"">");
            lstData.Add("<Sections Version=\"340\">");
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                lstData.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            //end

            int int_row = 22;
            int int_rowFormat = 15;
            Boolean fgFirstCell = true;
            String strValue = String.Empty;

            // Lấy format TNA02/TT80
            string sql = "select * from TNA02_TT80_HTKK558 order by row_id";
            // Only column 1 of each template row is read; the row_id order decides which row is
            // the header, which is row 7 and which start the footer.
            DataTable dt_na2_format = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];
            // end

            // Lấy số lượng NPT
            int c_npt = 0;
            // Under menu 60.04.45 the count stays 0, which fixes the footer addresses at 25 and
            // 34. Otherwise it counts rows whose trimmed ftag is "1".
            if (StartUp.Menu_Id != "60.04.45")
                c_npt = ((from DataRow x in data.AsEnumerable() where x["ftag"].ToString().Trim() == "1" select x).Count()); // tong so chi tieu skip. 
            // end

            lstData = new List<string>();
            // The list is recreated first, which discards the header and Section lines added
            // above. It is then filled with template rows 0 to 32, and row 7 is a format string
            // whose {0} receives c_npt.
            for (int h = 0; h < 33; h++)
            {
                if (h == 7) lstData.Add(string.Format(dt_na2_format.Rows[h][1].ToString().Trim(), c_npt));
                else if (h < 33) lstData.Add(dt_na2_format.Rows[h][1].ToString().Trim());
            }
            // end

            // ghi data 
            int idxData = 1;
            // The loop ignores Menu_Id, so rows are written even under 60.04.45, where c_npt is 0.
            foreach (DataRow row in data.Rows)
            {
                // The ftag test is untrimmed and exact, so any text other than "0" is written,
                // blank included. c_npt counts only trimmed "1", so the two numbers can differ
                // when ftag holds blanks or other values.
                if (!row["ftag"].ToString().Equals("0"))
                {
                    // EscapeHtml turns &, <, >, double quotes and apostrophes into entities, so a
                    // recipient name cannot break the surrounding markup.
                    strValue = EscapeHtml(row["ten_ns"].ToString().Trim());
                    

                    // For versions other than "2" and "3", each RowData line gets its own Cells
                    // wrapper, closed after the line.
                    if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        lstData.Add("<Cells>");
                    string bool_str;
                    // ctru_ck is trimmed but compared case-sensitively, so only an upper-case X
                    // gives "True"; "x", blank or any other text gives "False".
                    if (row["ctru_ck"].ToString().Trim().Equals("X")) bool_str = "True";
                    else bool_str = "False";
                    // Placeholders are not in argument order: {6} (thue_not_uq) sits after {9}.
                    // After bool_str the fields therefore run tien, bh_kbb, tien_hd, tien_hddk,
                    // thue_not_uq, thue_bh_kbb. Changing an argument means editing its index as
                    // well as its position. Amounts pass through ParseDecimal and format "0", so
                    // 1234.56 becomes "1235" and blank text becomes "0".
                    lstData.Add(string.Format(@"<RowData RowDisplay=""1"">{0}###False###{1}###{2}###False###CMND###{3}###{4}###{5}###{7}###{8}###{9}###{6}###{10}######0</RowData>",
                                             idxData++,                                                 //01 - stt
                                             strValue,                                                  //02 - tên người nhận
                                             row["ma_so_thue"].ToString().Trim(),                       //03 - mã số thuế
                                             row["cmnd"].ToString().Trim(),                             //04 - số CMND/CCCD
                                             bool_str,               //05 - ctru_ck
                                             ParseDecimal(row["tien"], 0).ToString("0").Trim(),         //06 - tổng thu nhập chịu thuế từ tiền lương tiền công
                                             ParseDecimal(row["thue_not_uq"], 0).ToString("0").Trim(),  //09 - Tổng thuế thu nhập cá nhân đã khấu trừ, row[" "], "thue_not_uq" = "thue_ct_not_uq" - "giam_thue"
                                             ParseDecimal(row["bh_kbb"], 0).ToString("0").Trim(),       //10 - Bảo hiểm bắt buộc của bên trả thu nhập khác nộp các tổ chức VN, "bh_kbb"
                                             ParseDecimal(row["tien_hd"], 0).ToString("0").Trim(),      //11 - Tổng thu nhập chịu thuế, "tien_hd"
                                             ParseDecimal(row["tien_hddk"], 0).ToString("0").Trim(),    //12 - Thu nhập tính thuế từ trả thu nhập không có hợp đồng lao động, "tien_hddk"
                                             ParseDecimal(row["thue_bh_kbb"], 0).ToString("0").Trim()   //13 - Thuế thu nhập cá nhân khấu trừ từ bảo hiểm bắt buộc, "thue_bh_kbb"
                        ));
                    if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        lstData.Add("</Cells>");

                    fgFirstCell = false;
                    int_row += 1;
                    int_rowFormat += 1;
                }
            }
            // Footer template rows 33 to 43 are format strings taking {0} = 25 + c_npt and {1} =
            // 34 + c_npt. With 3 flagged rows they receive 28 and 37, so the footer addresses move
            // down by one per flagged row.
            for (int h = 33; h < 44; h++)
            {
                lstData.Add(string.Format(dt_na2_format.Rows[h][1].ToString().Trim(), 25 + c_npt, 34 + c_npt));
            }
            // end
            lstData.Add(string.Format("</Section>"));
            lstData.Add(string.Format("</Sections>"));

            // build XML
            try
            {
                // Same staged write as the other savers, again UTF-8 without a byte order mark
                // because no encoding is passed.
                File.WriteAllLines(xmlFile, lstData.ToArray());
                File.Copy(xmlFile, fileName, true);
                // Build XML File sang Bảng kê 05/QTT
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                // end build XML File sang Bảng kê 05/QTT

                return true;
            }
            catch (Exception ex)
            {
                // Only exceptions from writing and copying land here; they are logged and the
                // method returns false.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the TNA01 layout under an XML declaration. For versions "3" and "4" it adds a
        /// fixed Section with a single D_3 cell, then a dynamic Section whose MaxRows is the
        /// flagged-row count and whose RowInfo lists the columns. After the rows it adds a fixed
        /// Section of totals cells. Rows are written only when Menu_Id is not 60.04.45, ftag is not
        /// "0" and ListParameter[0] starts with TNA01. Returns false on a declined overwrite or a
        /// failed write or copy.
        /// </summary>
        public static bool Save_TNA01_558(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return false;
            }

            // Staged in Temp with the target's file name, as in the other savers.
            string folder = Environment.GetEnvironmentVariable("Temp");
            var fileData = new FileInfo(fileName);
            string xmlFile = folder + @"\" + fileData.Name;
            //
            if (File.Exists(xmlFile)) File.Delete(xmlFile);
            List<string> lstData = new List<string>();
            //
            lstData.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            // Unlike the other savers, this method never replaces the list, so the XML declaration
            // and this Sections line stay at the top of the written file.
            lstData.Add("<Sections Version=\"5.6.0\">");
            // Version "4" gets both this opening Section and the block below, while version "3"
            // gets only the block. Any version other than "2", "3" and "4" gets only this Section.
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                lstData.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            //end

            int int_row = 22;
            int int_rowFormat = 15;
            String strValue = String.Empty;

            // ListParameter[0] must hold at least five characters after trimming, or Substring
            // throws before any row is written. The block runs only for a TNA01 parameter with
            // version "3" or "4".
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                if (StartUp.M_VERSION_HTKK.Trim().Equals("3") || StartUp.M_VERSION_HTKK.Trim().Equals("4"))
                {
                    lstData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    lstData.Add("<Cells>");
                    lstData.Add("<Cell CellID=\"D_3\" CellID2=\"\" Encode=\"1\" Value=\"TaiBangKeMẫu tải bảng kê\" Controltype=\"15\" DefaultValue=\"\" Path=\"btnTBK\" />");
                    lstData.Add("</Cells>");
                    lstData.Add("</Section>");
                    // MaxRows is computed on the spot as the number of rows whose trimmed ftag is
                    // "1", for example MaxRows="12" for 12 flagged rows.
                    lstData.Add("<Section Dynamic=\"1\" MaxRows=\"" + (from DataRow x in data.AsEnumerable() where x["ftag"].ToString().Trim() == "1" select x).Count() + "\" id=\"1\" TableName=\"PLuc_05_1_BK_QTT\" TablePath=\"PLuc_05_1_BK_QTT/BKeCTietCNhan\" iColumnSTT=\"2\" TableSTTValue=\"1\" iColumnSTTReport=\"2\">"); // initial
                    // The start rows in Location are fixed numbers and do not depend on data.
                    lstData.Add("<Location>");
                    lstData.Add("<TableTemplateRowStart>22</TableTemplateRowStart>");
                    lstData.Add("<TableReportRowStart>31</TableReportRowStart>");
                    lstData.Add("<DataLocationTemplateRowStart>24</DataLocationTemplateRowStart>");
                    lstData.Add("<DataLocationReportRowStart>33</DataLocationReportRowStart>");
                    lstData.Add("<DataLocationTaiBangKeRowStart>6</DataLocationTaiBangKeRowStart>");
                    lstData.Add("</Location>");
                    // RowInfo lists one Cell per column with its three letter columns, control
                    // type, Path and, for numbers, a 0 to 9999999999999999 range. Cells from ct23
                    // on use a shorter upper bound.
                    lstData.Add("<RowInfo>");
                    lstData.Add(@"<Cell CellID=""B"" CellID2=""B"" CellID3=""B"" Encode=""1"" Value=""1"" Controltype=""0"" DefaultValue=""1"" Path=""path_1"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9206"" />");
                    lstData.Add(@"<Cell CellID=""C"" CellID2=""AQ"" CellID3="""" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""coDieuChinhSoLieu"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B920"" />");
                    lstData.Add(@"<Cell CellID=""D"" CellID2=""C"" CellID3=""C"" Encode=""1"" Value="""" Controltype=""0"" DefaultValue="""" Path=""ct07"" MaxLen=""100"" MinValue="""" MaxValue="""" HelpContextID=""B9207"" />");
                    lstData.Add(@"<Cell CellID=""E"" CellID2=""F"" CellID3=""D"" Encode=""1"" Value="""" Controltype=""26"" DefaultValue="""" Path=""ct08"" MaxLen=""12"" MinValue="""" MaxValue="""" HelpContextID=""B9208"" />");
                    lstData.Add(@"<Cell CellID=""F"" CellID2=""AJ"" CellID3=""Z"" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""nguoiVNSongNN_NguoiNN"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""""/>");
                    lstData.Add(@"<Cell CellID=""G"" CellID2=""AO"" CellID3=""E"" Encode=""1"" Value="""" Controltype=""DC_128"" DefaultValue="""" Path=""ct09a_ten"" SelectedValue=""BE"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9209a"" />");
                    lstData.Add(@"<Cell CellID=""H"" CellID2=""I"" CellID3=""F"" Encode=""1"" Value="""" Controltype=""0"" DefaultValue="""" Path=""ct09"" MaxLen=""30"" MinValue="""" MaxValue="""" HelpContextID=""B9209"" />");
                    lstData.Add(@"<Cell CellID=""I"" CellID2=""L"" CellID3=""G"" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""ct10"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9210"" />");
                    lstData.Add(@"<Cell CellID=""K"" CellID2=""N"" CellID3=""H"" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""ct11"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9211"" />");
                    lstData.Add(@"<Cell CellID=""M"" CellID2=""P"" CellID3=""I"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct12"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9212"" />");
                    lstData.Add(@"<Cell CellID=""O"" CellID2=""R"" CellID3=""J"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct13"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9213"" />");
                    lstData.Add(@"<Cell CellID=""Q"" CellID2=""T"" CellID3=""K"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct14"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9214"" />");
                    lstData.Add(@"<Cell CellID=""S"" CellID2=""V"" CellID3=""L"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct15"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9215"" />");
                    lstData.Add(@"<Cell CellID=""U"" CellID2=""X"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct16"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9216"" />");
                    lstData.Add(@"<Cell CellID=""W"" CellID2=""Z"" CellID3=""O"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct17"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9217"" />");
                    lstData.Add(@"<Cell CellID=""Y"" CellID2=""AA"" CellID3=""P"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct18"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9218"" />");
                    lstData.Add(@"<Cell CellID=""AA"" CellID2=""AB"" CellID3=""Q"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct19"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9219"" />");
                    lstData.Add(@"<Cell CellID=""AC"" CellID2=""AC"" CellID3=""R"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct20"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9220"" />");
                    lstData.Add(@"<Cell CellID=""AE"" CellID2=""AD"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct21"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9221"" />");
                    lstData.Add(@"<Cell CellID=""AG"" CellID2=""AE"" CellID3=""S"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct22"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9222"" />");
                    lstData.Add(@"<Cell CellID=""AI"" CellID2=""AF"" CellID3=""U"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct23"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B9223"" />");
                    lstData.Add(@"<Cell CellID=""AK"" CellID2=""AG"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct24"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B9224"" />");
                    lstData.Add(@"<Cell CellID=""AM"" CellID2=""AH"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct25"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B9225"" />");
                    lstData.Add(@"<Cell CellID=""AO"" CellID2=""AI"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct26"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B9226"" />");
                    lstData.Add(@"<Cell CellID=""AQ"" CellID2=""AJ"" CellID3=""Y"" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""ct27"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9227"" />");
                    lstData.Add(@"<Cell CellID=""BE"" CellID2=""AP"" CellID3=""Z"" Encode=""1"" Value="""" Controltype=""0"" DefaultValue="""" Path=""ct09a_ma"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B920"" />");
                    lstData.Add(@"<Cell CellID=""BF"" CellID2=""AQ"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""path_26"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B920"" />");
                    lstData.Add(@"<Cell CellID=""T"" CellID2=""W"" CellID3=""M"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct15.1"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B920""/>");
                    lstData.Add("</RowInfo>");
                }


            // ghi data 
            int idxData = 1;
            foreach (DataRow row in data.Rows)
            {
                // Menu 60.04.45 writes no rows at all. For other menus, only rows whose untrimmed
                // ftag is not "0" are written.
                if (StartUp.Menu_Id != "60.04.45")
                    if (!row["ftag"].ToString().Equals("0"))
                    {
                        strValue = row["ten_ns"].ToString().Trim();  // HTKK cần thêm dấu mở, đối với dạng xml.
                        // Fix lỗi quote ký tự 
                        strValue = strValue.ToString().Replace("&", "&amp;");
                        strValue = strValue.Replace("\"", "&quot;");
                        strValue = strValue.Replace("<", "&lt;");
                        strValue = strValue.Replace(">", "&gt;");
                        //

                        if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                            lstData.Add("<Cells>");
                        // Row lines are built only for a TNA01 parameter. For any other prefix the
                        // loop adds just the Cells wrapper, when the version calls for one.
                        if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                        {
                            {
                                string bool_str;
                                if (row["uq_qt"].ToString().Trim().Equals("X")) bool_str = "True";
                                else bool_str = "False";
                                String strData;
                                // The two format strings differ only in the field after the CMND
                                // value: "True" when the trimmed uq_qt is x or X, "False"
                                // otherwise.
                                if (row["uq_qt"].ToString().Trim().ToUpper().Equals("X")) // số liệu từ trường ủy quyền
                                {
                                      // Placeholder order differs from argument order. {15}
                                      // tien_hdlt and {16} tien_hddklt come right after the fixed
                                      // 0, followed by {5} npt through {11} thue_kt, then 0, then
                                      // {12} thue_tt_qt, {13} ctieu_23 and {14} ctieu_24. gt_khac
                                      // is passed twice, as {7} and {9}, so it fills two fields.
                                      // Amounts are whole-number text from ParseDecimal, and blank
                                      // values give "0".
                                      strData = string.Format(@"<RowData RowDisplay=""1"">{0}###False###{1}###{2}###False###CMND###{3}###True###False###{4}###0###{15}###{16}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###{12}###{13}###{14}###False######0###0</RowData>",

                                              //0 STT
                                              idxData++,
                                             //1 TEN_NS
                                             EscapeHtml(row["ten_ns"].ToString().Trim()),
                                             //2 MA_SO_THUE            
                                             row["ma_so_thue"].ToString().Trim(),
                                             //3 CMND
                                             row["cmnd"].ToString().Trim(),
                                             //6  Số tiền tạm khấu trừ trong kỳ tính thuế TNCN đối với cán bộ, công chức, viên chức của Cơ quan, đơn vị thực hiện trả lương qua các đơn vị uỷ quyền quyết toán thuế
                                            ParseDecimal(row["tien"], 0).ToString("0").Trim(),
                                            //6A Người phụ thuộc
                                            row["npt"].ToString().Trim(),
                                            //17 Số tiền giảm trừ gia cảnh của người nộp thuế
                                        ParseDecimal(row["gt_gc"], 0).ToString("0").Trim(),
                                        //15 GT_KHAC Giảm trừ từ thiện, nhân đạo, khuyết tật (đ)
                                        ParseDecimal(row["gt_khac"], 0).ToString("0").Trim(),
                                        //16 GT_BB Giảm trừ bảo hiểm bắt buộc của người nộp thuế
                                         ParseDecimal(row["gt_bb"], 0).ToString("0").Trim(),
                                        //15 GT_KHAC Giảm trừ từ thiện, nhân đạo, khuyết tật (đ)
                                        ParseDecimal(row["gt_khac"], 0).ToString("0").Trim(),
                                        //20 Số tiền thu nhập trừ giảm trừ
                                        ParseDecimal(row["tien_tt"], 0).ToString("0").Trim(),
                                        //21 Số tiền thuế TNCN đã khấu trừ
                                        ParseDecimal(row["thue_kt"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["thue_tt_qt"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["ctieu_23"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["ctieu_24"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["tien_hdlt"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["tien_hddklt"], 0).ToString("0").Trim()
                                      );
                                }
                                else
                                {
                                    // Same field layout and placeholder order as the line above,
                                    // with "False" in the field after the CMND value.
                                    strData = string.Format(@"<RowData RowDisplay=""1"">{0}###False###{1}###{2}###False###CMND###{3}###False###False###{4}###0###{15}###{16}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###{12}###{13}###{14}###False######0###0</RowData>",

                                              //0 STT
                                              idxData++,
                                             //1 TEN_NS
                                             EscapeHtml(row["ten_ns"].ToString().Trim()),
                                             //2 MA_SO_THUE            
                                             row["ma_so_thue"].ToString().Trim(),
                                             //3 CMND
                                             row["cmnd"].ToString().Trim(),
                                             //6  Số tiền tạm khấu trừ trong kỳ tính thuế TNCN đối với cán bộ, công chức, viên chức của Cơ quan, đơn vị thực hiện trả lương qua các đơn vị uỷ quyền quyết toán thuế
                                            ParseDecimal(row["tien"], 0).ToString("0").Trim(),
                                            //6A Người phụ thuộc
                                            row["npt"].ToString().Trim(),
                                            //17 Số tiền giảm trừ gia cảnh của người nộp thuế
                                        ParseDecimal(row["gt_gc"], 0).ToString("0").Trim(),
                                        //15 GT_KHAC Giảm trừ từ thiện, nhân đạo, khuyết tật (đ)
                                       ParseDecimal(row["gt_khac"], 0).ToString("0").Trim(),
                                       //16 GT_BB Giảm trừ bảo hiểm bắt buộc của người nộp thuế
                                       ParseDecimal(row["gt_bb"], 0).ToString("0").Trim(),
                                       //15 GT_KHAC Giảm trừ từ thiện, nhân đạo, khuyết tật (đ)
                                       ParseDecimal(row["gt_khac"], 0).ToString("0").Trim(),
                                        //20 Số tiền thu nhập trừ giảm trừ
                                        ParseDecimal(row["tien_tt"], 0).ToString("0").Trim(),
                                        //21 Số tiền thuế TNCN đã khấu trừ
                                        ParseDecimal(row["thue_kt"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["thue_tt_qt"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["ctieu_23"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["ctieu_24"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["tien_hdlt"], 0).ToString("0").Trim(),
                                        ParseDecimal(row["tien_hddklt"], 0).ToString("0").Trim()
                                      );
                                }

                                lstData.Add(strData);
                            }
                        }
                        if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                            lstData.Add("</Cells>");
                        int_row += 1;
                        int_rowFormat += 1;
                    }
            }
        // end
            int c_npt = 0;
            // Counted after the rows with the same rule as MaxRows; under 60.04.45 it stays 0.
            if (StartUp.Menu_Id != "60.04.45")
                c_npt = ((from DataRow x in data.AsEnumerable() where x["ftag"].ToString().Trim() == "1" select x).Count()); // tong so chi tieu. 
            // end
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                if (StartUp.M_VERSION_HTKK.Trim().Equals("3") || StartUp.M_VERSION_HTKK.Trim().Equals("4"))
                {
                    // Runs under the same TNA01 and version "3" or "4" condition as the opening
                    // block. It closes the Section that holds the rows and opens a fixed Section
                    // for the totals cells.
                    lstData.Add("</Section>");
                    lstData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    lstData.Add("<Cells>");
                    // Totals cells are addressed by row: CellID uses 25 + c_npt and CellID2 uses
                    // 34 + c_npt. For example, 10 flagged rows give M_35 and P_44. Each cell
                    // starts at 0 and points to a ct Path under PLuc_05_1_BK_QTT.
                    lstData.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct28\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9212\"/>", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"R_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct29\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9213\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"T_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct30\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9214\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"S_{0}\" CellID2=\"V_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct31\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9215\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"X_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct32\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9216\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"W_{0}\" CellID2=\"Z_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct33\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9217\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"Y_{0}\" CellID2=\"AA_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct34\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9218\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AA_{0}\" CellID2=\"AB_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct35\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9219\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AC_{0}\" CellID2=\"AC_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct36\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9220\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AE_{0}\" CellID2=\"AD_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct37\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9221\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AG_{0}\" CellID2=\"AE_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct38\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9222\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AI_{0}\" CellID2=\"AF_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct39\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9223\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AK_{0}\" CellID2=\"AG_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct40\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9224\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AM_{0}\" CellID2=\"AH_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct41\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9225\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AO_{0}\" CellID2=\"AI_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct42\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9226\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AQ_{0}\" CellID2=\"AJ_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct43\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9227\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct31.1\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9227\"/>", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("</Cells>"));
                }
            lstData.Add(string.Format("</Section>"));
            lstData.Add(string.Format("</Sections>"));
            

            // build XML 
            try
            {
                // No encoding argument, so the file is UTF-8 without a byte order mark, which
                // matches the utf-8 declaration written at the top.
                File.WriteAllLines(xmlFile, lstData.ToArray());
                File.Copy(xmlFile, fileName, true);
                // Build XML File sang Bảng kê 05/QTT

                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }

                // end build XML File sang Bảng kê 05/QTT

                return true;

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        /// <summary>
        /// The general saver. ListParameter[0]'s prefix (TNA01 or TNA02), Menu_Id (60.04.13 selects
        /// the dependant layout) and the version choose the output. Versions "2" and "3" produce
        /// ###-joined RowData lines, partly after template rows from TNA02_TT80 or TNA03_TT80.
        /// Other versions produce one Cell element per column, addressed by running row numbers.
        /// Returns false on a declined overwrite or a failed write or copy; database and parse
        /// errors propagate to the caller.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return false;
            }

            // Staged in Temp under the target's file name, written with a byte order mark further
            // down, then copied over the target.
            string folder = Environment.GetEnvironmentVariable("Temp");
            var fileData = new FileInfo(fileName);
            string xmlFile = folder + @"\" + fileData.Name;
            //
            if (File.Exists(xmlFile)) File.Delete(xmlFile);
            List<string> lstData = new List<string>();
            //
            lstData.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lstData.Add(@"<!DOCTYPE Sections SYSTEM ""..\..\InterfaceTemplates\Schema.dtd"">");
            lstData.Add("<Sections Version=\"340\">");
            // Here the opening dynamic Section is added for versions other than "2" and "3". The
            // TNA01 block below runs only for "2" and "3", so exactly one of the two applies to a
            // TNA01 parameter.
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                lstData.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            //end

            int int_row = 22;
            int int_rowFormat = 15;
            Boolean fgFirstCell = true;
            String strValue = String.Empty;

            // Builds the same kind of fixed Section and RowInfo as Save_TNA01_558, but only for
            // version "2" or "3". Several cells differ, such as ct09a_ten's control type and the
            // CellID3 letters from ct17 on. The nguoiVNSongNN_NguoiNN and ct15.1 cells are absent.
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    lstData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    lstData.Add("<Cells>");
                    lstData.Add("<Cell CellID=\"D_3\" CellID2=\"\" Encode=\"1\" Value=\"TaiBangKeMẫu tải bảng kê\" Controltype=\"15\" DefaultValue=\"\" Path=\"btnTBK\" />");
                    lstData.Add("</Cells>");
                    lstData.Add("</Section>");
                    lstData.Add("<Section Dynamic=\"1\" MaxRows=\"" + (from DataRow x in data.AsEnumerable() where x["ftag"].ToString().Trim() == "1" select x).Count() + "\" id=\"1\" TableName=\"PLuc_05_1_BK_QTT\" TablePath=\"PLuc_05_1_BK_QTT/BKeCTietCNhan\" iColumnSTT=\"2\" TableSTTValue=\"1\" iColumnSTTReport=\"2\">"); // initial
                    lstData.Add("<Location>");
                    lstData.Add("<TableTemplateRowStart>22</TableTemplateRowStart>");
                    lstData.Add("<TableReportRowStart>31</TableReportRowStart>");
                    lstData.Add("<DataLocationTemplateRowStart>24</DataLocationTemplateRowStart>");
                    lstData.Add("<DataLocationReportRowStart>33</DataLocationReportRowStart>");
                    lstData.Add("<DataLocationTaiBangKeRowStart>6</DataLocationTaiBangKeRowStart>");
                    lstData.Add("</Location>");
                    lstData.Add("<RowInfo>");
                    lstData.Add(@"<Cell CellID=""B"" CellID2=""B"" CellID3=""B"" Encode=""1"" Value="""" Controltype=""0"" DefaultValue="""" Path=""path_1"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9206"" />");
                    lstData.Add(@"<Cell CellID=""C"" CellID2=""AQ"" CellID3="""" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""coDieuChinhSoLieu"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B920"" />");
                    lstData.Add(@"<Cell CellID=""D"" CellID2=""C"" CellID3=""C"" Encode=""1"" Value="""" Controltype=""0"" DefaultValue="""" Path=""ct07"" MaxLen=""100"" MinValue="""" MaxValue="""" HelpContextID=""B9207"" />");
                    lstData.Add(@"<Cell CellID=""E"" CellID2=""F"" CellID3=""D"" Encode=""1"" Value="""" Controltype=""26"" DefaultValue="""" Path=""ct08"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9208"" />");
                    lstData.Add(@"<Cell CellID=""G"" CellID2=""AO"" CellID3=""E"" Encode=""1"" Value="""" Controltype=""DC_103"" DefaultValue="""" Path=""ct09a_ten"" SelectedValue=""BE"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9209a"" />");
                    lstData.Add(@"<Cell CellID=""H"" CellID2=""I"" CellID3=""F"" Encode=""1"" Value="""" Controltype=""0"" DefaultValue="""" Path=""ct09"" MaxLen=""30"" MinValue="""" MaxValue="""" HelpContextID=""B9209"" />");
                    lstData.Add(@"<Cell CellID=""I"" CellID2=""L"" CellID3=""G"" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""ct10"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9210"" />");
                    lstData.Add(@"<Cell CellID=""K"" CellID2=""N"" CellID3=""H"" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""ct11"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9211"" />");
                    lstData.Add(@"<Cell CellID=""M"" CellID2=""P"" CellID3=""I"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct12"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9212"" />");
                    lstData.Add(@"<Cell CellID=""O"" CellID2=""R"" CellID3=""J"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct13"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9213"" />");
                    lstData.Add(@"<Cell CellID=""Q"" CellID2=""T"" CellID3=""K"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct14"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9214"" />");
                    lstData.Add(@"<Cell CellID=""S"" CellID2=""V"" CellID3=""L"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct15"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9215"" />");
                    lstData.Add(@"<Cell CellID=""U"" CellID2=""X"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct16"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9216"" />");
                    lstData.Add(@"<Cell CellID=""W"" CellID2=""Z"" CellID3=""N"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct17"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9217"" />");
                    lstData.Add(@"<Cell CellID=""Y"" CellID2=""AA"" CellID3=""O"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct18"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9218"" />");
                    lstData.Add(@"<Cell CellID=""AA"" CellID2=""AB"" CellID3=""P"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct19"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9219"" />");
                    lstData.Add(@"<Cell CellID=""AC"" CellID2=""AC"" CellID3=""Q"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct20"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9220"" />");
                    lstData.Add(@"<Cell CellID=""AE"" CellID2=""AD"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct21"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9221"" />");
                    lstData.Add(@"<Cell CellID=""AG"" CellID2=""AE"" CellID3=""S"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct22"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""B9222"" />");
                    lstData.Add(@"<Cell CellID=""AI"" CellID2=""AF"" CellID3=""T"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct23"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B9223"" />");
                    lstData.Add(@"<Cell CellID=""AK"" CellID2=""AG"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct24"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B9224"" />");
                    lstData.Add(@"<Cell CellID=""AM"" CellID2=""AH"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct25"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B9225"" />");
                    lstData.Add(@"<Cell CellID=""AO"" CellID2=""AI"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""ct26"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""B9226"" />");
                    lstData.Add(@"<Cell CellID=""AQ"" CellID2=""AJ"" CellID3="""" Encode=""1"" Value="""" Controltype=""2"" DefaultValue="""" Path=""ct27"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B9227"" />");
                    lstData.Add(@"<Cell CellID=""BE"" CellID2=""AP"" CellID3=""Y"" Encode=""1"" Value="""" Controltype=""0"" DefaultValue="""" Path=""ct09a_ma"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B920"" />");
                    lstData.Add(@"<Cell CellID=""BF"" CellID2=""AQ"" CellID3="""" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""path_26"" MaxLen="""" MinValue="""" MaxValue="""" HelpContextID=""B920"" />");
                    lstData.Add("</RowInfo>");
                }

            // Lấy formnat của TNA02_TT80
            string sql = "select * from TNA02_TT80 order by row_id";
            // Both template tables are read on every call, whichever branch later uses them, and a
            // failed read throws before any file is written.
            DataTable dt_tna02_format = Sql.ExcuteReader(new SqlCommand(sql)).Tables[0];
            // For TNA02 with version "2" or "3", the list is restarted, which drops the header
            // lines, and filled with template rows 0 to 30. Rows 31 to 40 are appended after the
            // data as the footer.
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    lstData = new List<string>();
                    for (int h = 0; h < 31; h++)
                    {
                        if (h < 31) lstData.Add(dt_tna02_format.Rows[h][1].ToString().Trim());
                    }
                }
            // end
            // Lấy formnat của TNA03_TT80
            sql = "select * from TNA03_TT80 order by row_id";
            DataTable dt_tna03_format = Sql.ExcuteReader(new SqlCommand(sql)).Tables[0];
            // Menu 60.04.13 with version "2" or "3" restarts the list with 33 rows of TNA03_TT80.
            // Because this runs after the TNA02 step, it replaces that output when both apply.
            if (StartUp.Menu_Id == "60.04.13")
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    lstData = new List<string>();
                    for (int h = 0; h < 33; h++)
                    {
                        lstData.Add(dt_tna03_format.Rows[h][1].ToString().Trim());
                    }
                }
            // end

            // ghi data 
            int idxData = 1;
            // Rows take one of two paths. For menus other than 60.04.13, rows whose ftag is not
            // exactly "0" are income recipients. Under 60.04.13 every row is a dependant and ftag
            // is not read. Recipient rows with ftag "0" are skipped silently.
            foreach (DataRow row in data.Rows)
            {

                if (StartUp.Menu_Id != "60.04.13" && !row["ftag"].ToString().Equals("0"))
                    {
                        // The & replacement has to run first; if it ran later it would turn the &
                        // of &quot;, &lt; and &gt; into &amp;. Example: Tom & "Jerry" becomes Tom
                        // &amp; &quot;Jerry&quot;. Single quotes are left as they are, which is
                        // enough inside the double-quoted Value attributes.
                        strValue = row["ten_ns"].ToString().Trim();  // HTKK cần thêm dấu mở, đối với dạng xml.
                        // Fix lỗi quote ký tự 
                        strValue = strValue.ToString().Replace("&", "&amp;");
                        strValue = strValue.Replace("\"", "&quot;");
                        strValue = strValue.Replace("<", "&lt;");
                        strValue = strValue.Replace(">", "&gt;");
                        //

                        if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                            lstData.Add("<Cells>");
                        // TNA01 rows become a RowData line for versions "2" and "3", and a group
                        // of Cell elements for other versions.
                        if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                        {
                            if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                            {
                                string bool_str;
                                // bool_str is set only by an upper-case X after trimming, while
                                // the branch below upper-cases uq_qt before comparing.
                                if (row["uq_qt"].ToString().Trim().Equals("X")) bool_str = "True";
                                else bool_str = "False";
                                // The two format strings differ only in the True or False after
                                // the CMND value, chosen by the trimmed uq_qt being x or X.
                                if (row["uq_qt"].ToString().Trim().ToUpper().Equals("X"))
                                {
                                    // Compared with Save_TNA01_558, there is no False field
                                    // between {2} and CMND, the name is the inline-escaped
                                    // strValue, and the line ends with ######01###0. {15} and {16}
                                    // (tien_hdlt, tien_hddklt) sit after the first fixed 0, and
                                    // gt_khac fills two fields as {7} and {9}.
                                    lstData.Add(string.Format(@"<RowData RowDisplay=""1"">{0}###False###{1}###{2}###CMND###{3}###True###False###{4}###0###{15}###{16}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###{12}###{13}###{14}######01###0</RowData>",

                                     //0 STT
                                     idxData++,
                                  //1 TEN_NS
                                  strValue,
                                  //2 MA_SO_THUE            
                                  row["ma_so_thue"].ToString().Trim(),
                                  //3 CMND
                                  row["cmnd"].ToString().Trim(),
                                  //6  Số tiền tạm khấu trừ trong kỳ tính thuế TNCN đối với cán bộ, công chức, viên chức của Cơ quan, đơn vị thực hiện trả lương qua các đơn vị uỷ quyền quyết toán thuế
                                 ParseDecimal(row["tien"], 0).ToString("0").Trim(),
                                  //6A Người phụ thuộc
                                  row["npt"].ToString().Trim(),
                                  //17 Số tiền giảm trừ gia cảnh của người nộp thuế
                                 ParseDecimal(row["gt_gc"], 0).ToString("0").Trim(),
                             //15 GT_KHAC Giảm trừ từ thiện, nhân đạo, khuyết tật (đ)
                             ParseDecimal(row["gt_khac"], 0).ToString("0").Trim(),
                             //16 GT_BB Giảm trừ bảo hiểm bắt buộc của người nộp thuế
                             ParseDecimal(row["gt_bb"], 0).ToString("0").Trim(),
                            //15 GT_KHAC Giảm trừ từ thiện, nhân đạo, khuyết tật (đ)
                            ParseDecimal(row["gt_khac"], 0).ToString("0").Trim(),
                            //20 Số tiền thu nhập trừ giảm trừ
                            ParseDecimal(row["tien_tt"], 0).ToString("0").Trim(),
                             //21 Số tiền thuế TNCN đã khấu trừ
                             ParseDecimal(row["thue_kt"], 0).ToString("0").Trim(),
                             ParseDecimal(row["thue_tt_qt"], 0).ToString("0").Trim(),
                             ParseDecimal(row["ctieu_23"], 0).ToString("0").Trim(),
                             ParseDecimal(row["ctieu_24"], 0).ToString("0").Trim(),
                             ParseDecimal(row["tien_hdlt"], 0).ToString("0").Trim(),
                             ParseDecimal(row["tien_hddklt"], 0).ToString("0").Trim()
                         ));
                                }
                                else
                                {
                                    lstData.Add(string.Format(@"<RowData RowDisplay=""1"">{0}###False###{1}###{2}###CMND###{3}###False###False###{4}###0###{15}###{16}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###{12}###{13}###{14}######01###0</RowData>",

                                     //0 STT
                                     idxData++,
                                  //1 TEN_NS
                                  strValue,
                                  //2 MA_SO_THUE            
                                  row["ma_so_thue"].ToString().Trim(),
                                  //3 CMND
                                  row["cmnd"].ToString().Trim(),
                                  //6  Số tiền tạm khấu trừ trong kỳ tính thuế TNCN đối với cán bộ, công chức, viên chức của Cơ quan, đơn vị thực hiện trả lương qua các đơn vị uỷ quyền quyết toán thuế
                                 ParseDecimal(row["tien"], 0).ToString("0").Trim(),
                                  //6A Người phụ thuộc
                                  row["npt"].ToString().Trim(),
                                  //17 Số tiền giảm trừ gia cảnh của người nộp thuế
                                 ParseDecimal(row["gt_gc"], 0).ToString("0").Trim(),
                             //15 GT_KHAC Giảm trừ từ thiện, nhân đạo, khuyết tật (đ)
                             ParseDecimal(row["gt_khac"], 0).ToString("0").Trim(),
                             //16 GT_BB Giảm trừ bảo hiểm bắt buộc của người nộp thuế
                             ParseDecimal(row["gt_bb"], 0).ToString("0").Trim(),
                            //15 GT_KHAC Giảm trừ từ thiện, nhân đạo, khuyết tật (đ)
                            ParseDecimal(row["gt_khac"], 0).ToString("0").Trim(),
                            //20 Số tiền thu nhập trừ giảm trừ
                            ParseDecimal(row["tien_tt"], 0).ToString("0").Trim(),
                             //21 Số tiền thuế TNCN đã khấu trừ
                             ParseDecimal(row["thue_kt"], 0).ToString("0").Trim(),
                             ParseDecimal(row["thue_tt_qt"], 0).ToString("0").Trim(),
                             ParseDecimal(row["ctieu_23"], 0).ToString("0").Trim(),
                             ParseDecimal(row["ctieu_24"], 0).ToString("0").Trim(),
                             ParseDecimal(row["tien_hdlt"], 0).ToString("0").Trim(),
                             ParseDecimal(row["tien_hddklt"], 0).ToString("0").Trim()
                         ));
                                }

                            }
                            else
                            {
                                // In the Cell layout, CellID uses int_row (22 for the first
                                // written row) and CellID2 uses int_rowFormat (15). Both advance
                                // by one per written row, so the third written row uses D_24 and
                                // C_17. FirstCell is "0" only on the first written row of the
                                // call.
                                lstData.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", int_row, int_rowFormat, fgFirstCell ? "0" : "1", strValue));
                                lstData.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["ma_so_thue"].ToString().Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"I_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["cmnd"].ToString().Trim()));
                                // uq_qt is written lower-cased, so "X" appears as "x".
                                lstData.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["uq_qt"].ToString().Trim().ToLower()));
                                lstData.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"N_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["tien"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"Q_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                lstData.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"T_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                lstData.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["npt"].ToString().Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["gt_gc"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["gt_khac"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["gt_bb"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["gt_khac"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"P_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["tien_tt"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["thue_kt"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"R_{0}\" CellID2=\"AE_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                // The tax and the two ctieu cells carry values only when the
                                // trimmed uq_qt is x or X. Otherwise all three are written as 0.
                                if (row["uq_qt"].ToString().Trim().ToUpper().Equals("X"))
                                {
                                    lstData.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["thue"], 0).ToString("0").Trim()));
                                    lstData.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["ctieu_23"], 0).ToString("0").Trim()));
                                    lstData.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["ctieu_24"], 0).ToString("0").Trim()));
                                }
                                else
                                {
                                    lstData.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                    lstData.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                    lstData.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                }
                                lstData.Add(string.Format("<Cell CellID=\"C_{0}\" CellID2=\"AI_{1}\" Encode=\"1\" Value=\"\" StatusID=\"0001\"/>", int_row, int_rowFormat));
                            }
                        }
                        else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
                        {
                            // TNA02 rows for versions "2" and "3": {6} (thue_not_uq) is placed
                            // after {9}, not at its argument position. Compared with
                            // Save_TNA02_558, there is no False field before CMND, and the line
                            // ends with ###01 instead of ######0.
                            if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3")) // cap nhat cho HTKK bản 3
                            {
                                string bool_str;
                                // Only an upper-case X after trimming gives "True".
                                if (row["ctru_ck"].ToString().Trim().Equals("X")) bool_str = "True";
                                else bool_str = "False";
                                lstData.Add(string.Format(@"<RowData RowDisplay=""1"">{0}###False###{1}###{2}###CMND###{3}###{4}###{5}###{7}###{8}###{9}###{6}###{10}###01</RowData>",
                                                         idxData++,                                               //01 - stt
                                                         strValue,                                                 //02 - tên người nhận
                                                         row["ma_so_thue"].ToString().Trim(),                      //03 - mã số thuế
                                                         row["cmnd"].ToString().Trim(),                              //04 - số CMND/CCCD
                                                         bool_str,               //05 - ctru_ck
                                                         ParseDecimal(row["tien"], 0).ToString("0").Trim(),         //06 - tổng thu nhập chịu thuế
                                                         ParseDecimal(row["thue_not_uq"], 0).ToString("0").Trim(),  //09 - Tổng thuế thu nhập cá nhân đã khấu trừ, row[" "], "thue_not_uq" = "thue_ct_not_uq" - "giam_thue"
                                                         ParseDecimal(row["bh_kbb"], 0).ToString("0").Trim(),//10 - Bảo hiểm bắt buộc của bên trả thu nhập khác nộp các tổ chức VN, "bh_kbb"
                                                          ParseDecimal(row["tien_hd"], 0).ToString("0").Trim(),          //11 - Thu nhập tính thuế có hợp đồng lao động từ 03 (ba)  tháng trở lên,"tien_hd"
                                                        ParseDecimal(row["tien_hddk"], 0).ToString("0").Trim(),          //12 - Thu nhập tính thuế không có hợp đồng lao động,"tien_hddk"
                                                         ParseDecimal(row["thue_bh_kbb"], 0).ToString("0").Trim() //13 - Thuế thu nhập cá nhân khấu trừ từ bảo hiểm bắt buộc, "thue_bh_kbb"
                                                         ));
                            }
                            else
                            {
                                // Other versions write TNA02 cells. Several columns are fixed at
                                // 0, the last one is empty, and column K takes the thue value.
                                lstData.Add(string.Format("<Cell CellID=\"C_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", int_row, int_rowFormat, fgFirstCell ? "0" : "1", strValue));
                                lstData.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["ma_so_thue"].ToString().Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["cmnd"].ToString().Trim()));
                                // ctru_ck is written lower-cased, so "X" appears as "x".
                                lstData.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["ctru_ck"].ToString().Trim().ToLower()));
                                lstData.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["tien"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                lstData.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                lstData.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"X_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                lstData.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ParseDecimal(row["thue"], 0).ToString("0").Trim()));
                                lstData.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                lstData.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, 0));
                                lstData.Add(string.Format("<Cell CellID=\"AB_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ""));
                            }
                        }
                        // The closing Cells tag and the counter advance run for every written
                        // recipient row, including rows whose ListParameter[0] prefix is neither
                        // TNA01 nor TNA02. For such rows, versions other than "2" and "3" get an
                        // empty Cells pair.
                        if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                            lstData.Add("</Cells>");
                        fgFirstCell = false;
                        int_row += 1;
                        int_rowFormat += 1;
                    }
                    else if (StartUp.Menu_Id == "60.04.13")
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        {
                            // Dependant rows for versions "2" and "3" use the same relationship
                            // code, clipping and month count as Save_TNC02_558. The RowData starts
                            // with a fixed 1 instead of a running number and has no False field
                            // before the CMND label. It writes 04 and 0###0 where that method
                            // writes 03 and 1###1. Both months are written even when ngay_pt2 is
                            // blank, for example December 2024 as 122024.
                            string p_qh = "04";
                            if (row["npt_qh"].ToString().Trim().ToLower() == "con") p_qh = "01";
                            else if (row["npt_qh"].ToString().Trim().ToLower() == "vợ/chồng") p_qh = "02";
                            else if (row["npt_qh"].ToString().Trim().ToLower() == "cha/mẹ") p_qh = "03";
                            // Tháng đăng ký phụ thuộc
                            DateTime ngay_pt1 = DateTime.Parse(row["ngay_pt1"].ToString().Trim());
                            DateTime ngay_pt2 = string.IsNullOrEmpty(row["ngay_pt2"].ToString().Trim()) ? new DateTime(2078, 1, 1) : DateTime.Parse(row["ngay_pt2"].ToString().Trim());
                            DateTime low_day;
                            DateTime high_day = new DateTime(2078, 1, 1);
                            // A start before the period is moved to tungay. For example, ngay_pt1
                            // in February 2023 with tungay 1 Jan 2024 starts the count in January
                            // 2024.
                            if (ngay_pt1 <= StartUp.tungay)
                                low_day = StartUp.tungay;
                            else if (ngay_pt1 > StartUp.tungay && ngay_pt1 <= StartUp.denngay)
                                low_day = ngay_pt1;
                            else
                                low_day = new DateTime(2078, 1, 1);

                            if (string.IsNullOrEmpty(ngay_pt2.ToString().Trim()))
                                high_day = StartUp.denngay;
                            else
                                high_day = ngay_pt2 >= StartUp.denngay ? StartUp.denngay : ngay_pt2;

                            // With ngay_pt1 15 Mar 2024 and ngay_pt2 10 Aug 2024 inside a 2024
                            // period, high_day stays 10 Aug 2024 and the count is 8 − 3 + 1 = 6
                            // months.
                            if (high_day < low_day)
                                high_day = new DateTime(2078, 1, 1);

                            // Số tháng giảm trừ
                            int n_so_thang = high_day.Month + high_day.Year * 12 - low_day.Month - low_day.Year * 12 + 1;

                            // end tính số tháng giảm trừ
                            lstData.Add(string.Format(@"<RowData RowDisplay=""1"">1###{0}###{1}###{2}###{3}###{4}###CMND###{5}###{6}###{7}###{8}###04###{9}###0###0###{10}</RowData>",
                                EscapeHtml(row["nnt_ht"].ToString().Trim()),
                                row["nnt_mst"].ToString().Trim(),
                                EscapeHtml(row["npt_hoten"].ToString().Trim()),
                                row["npt_ngaysinh"].ToString().Trim() != "" ? DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("ddMMyyyy") : "",
                                row["npt_mst"].ToString().Trim(),
                                row["npt_cmnd"].ToString().Trim(),
                                row["npt_qh"].ToString().Trim(),
                                    low_day.ToString("MMyyyy"),
                                high_day.ToString("MMyyyy"),
                                p_qh,
                                n_so_thang));
                        }
                        // Build file bảng kê
                        else
                        {
                            // Other versions under 60.04.13 write one Cells group per dependant.
                            // The groups are addressed with the same int_row and int_rowFormat
                            // counters that the recipient rows use.
                            string p_qh = "04";
                            if (row["npt_qh"].ToString().Trim().ToLower() == "con") p_qh = "01";
                            else if (row["npt_qh"].ToString().Trim().ToLower() == "vợ/chồng") p_qh = "02";
                            else if (row["npt_qh"].ToString().Trim().ToLower() == "cha/mẹ") p_qh = "03";

                            // Xây dựng bảng
                            strValue = row["npt_hoten"].ToString().Trim();  // HTKK cần thêm dấu mở, đối với dạng xml.
                            // Fix lỗi quote ký tự 
                            strValue = strValue.ToString().Replace("&", "&amp;"); // yeu cau ưu tiên phép toán trước
                            // The dependant's name is escaped inline, which leaves apostrophes
                            // unchanged. The taxpayer name in the D cell goes through EscapeHtml,
                            // which also turns ' into &apos;.
                            strValue = strValue.Replace("\"", "&quot;");
                            strValue = strValue.Replace("<", "&lt;");
                            strValue = strValue.Replace(">", "&gt;");
                            // end

                            lstData.Add("<Cells>");
                            lstData.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", int_row, int_rowFormat, fgFirstCell ? "0" : "1", EscapeHtml(row["nnt_ht"].ToString().Trim())));
                            lstData.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["nnt_mst"].ToString().Trim()));
                            lstData.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"I_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, strValue));
                            // npt_ngaysinh must parse, so a blank birth date throws here. The date
                            // is written as dd/MM/yyyy, for example 5 July 2010 as 05/07/2010.
                            lstData.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("dd") + "/" + DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("yyyy")));
                            lstData.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"N_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["npt_mst"].ToString().Trim()));
                            string String_tmp;
                            // The nationality code is 01 for exactly "Việt Nam", 02 for exactly
                            // "Khác", and empty for anything else. The J cell still carries the
                            // original text.
                            if (row["quoc_tich"].ToString().Trim().Equals("Việt Nam")) String_tmp = "01";
                            else if (row["quoc_tich"].ToString().Trim().Equals("Khác")) String_tmp = "02";
                            else String_tmp = "";
                            lstData.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, String_tmp));
                            lstData.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["quoc_tich"].ToString().Trim()));
                            lstData.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"S_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["npt_cmnd"].ToString().Trim()));
                            // This mapping is exact and case-sensitive, unlike p_qh: "Con" gives
                            // 01 but "con" gives an empty code. Here only "Khác" yields 04, while
                            // p_qh gives 04 to any unmatched text.
                            if (row["npt_qh"].ToString().Trim().Equals("Con")) String_tmp = "01";
                            else if (row["npt_qh"].ToString().Trim().Equals("Vợ/Chồng")) String_tmp = "02";
                            else if (row["npt_qh"].ToString().Trim().Equals("Cha/Mẹ")) String_tmp = "03";
                            else if (row["npt_qh"].ToString().Trim().Equals("Khác")) String_tmp = "04";
                            else String_tmp = "";
                            lstData.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, String_tmp));
                            lstData.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["npt_qh"].ToString().Trim()));
                            lstData.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["so"].ToString().Trim()));
                            lstData.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["quyen_so"].ToString().Trim()));
                            // P, R, T and V are written empty, in between the address cells Q, S,
                            // U and W, which hold quoc_gia, thanh_pho, quan and phuong.
                            lstData.Add(string.Format("<Cell CellID=\"P_{0}\" CellID2=\"AJ_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ""));
                            lstData.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["quoc_gia"].ToString().Trim()));
                            lstData.Add(string.Format("<Cell CellID=\"R_{0}\" CellID2=\"AK_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ""));
                            lstData.Add(string.Format("<Cell CellID=\"S_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["thanh_pho"].ToString().Trim()));
                            lstData.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AM_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ""));
                            lstData.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["quan"].ToString().Trim()));
                            lstData.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AN_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, ""));
                            lstData.Add(string.Format("<Cell CellID=\"W_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["phuong"].ToString().Trim()));
                            // Registration months come from the raw dates without clipping to the
                            // period and are written as MM/yyyy, for example 15 Mar 2024 as
                            // 03/2024. A blank date gives an empty cell.
                            lstData.Add(string.Format("<Cell CellID=\"X_{0}\" CellID2=\"AE_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["ngay_pt1"].ToString().Trim() != "" ? DateTime.Parse(row["ngay_pt1"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["ngay_pt1"].ToString().Trim()).ToString("yyyy") : ""));
                            lstData.Add(string.Format("<Cell CellID=\"Y_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", int_row, int_rowFormat, row["ngay_pt2"].ToString().Trim() != "" ? DateTime.Parse(row["ngay_pt2"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["ngay_pt2"].ToString().Trim()).ToString("yyyy") : ""));
                            lstData.Add(string.Format("</Cells>"));
                            // The counters advance here too, so dependant groups continue the
                            // numbering that started at 22 and 15 for this call.
                            fgFirstCell = false;
                            int_row += 1;
                            int_rowFormat += 1;
                        }
            }
            // end
            int c_npt = 0;
            // Under 60.04.13 the count stays 0. Elsewhere it counts rows whose trimmed ftag is
            // "1", the same rows MaxRows counted.
            if (StartUp.Menu_Id != "60.04.13")
                c_npt = ((from DataRow x in data.AsEnumerable() where x["ftag"].ToString().Trim() == "1" select x).Count()); // tong so chi tieu. 

            // end
            // ghi formart TNA02_TT80
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // In the TNA02 footer, template rows 31 to 40 are format strings filled with
                    // 25 + c_npt and 34 + c_npt; 4 flagged rows give 29 and 38. The table must
                    // hold at least 41 rows.
                    for (int h = 31; h < 41; h++)
                    {
                        lstData.Add(string.Format(dt_tna02_format.Rows[h][1].ToString().Trim(), 25 + c_npt, 34 + c_npt));
                    }
                }
            // end

            // ghi Format
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA01"))
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // For TNA01 with version "2" or "3", this closes the dynamic Section and
                    // writes a fixed Section of totals cells from O (ct29) to AQ (ct43), addressed
                    // with 25 + c_npt and 34 + c_npt. Unlike Save_TNA01_558, there are no M (ct28)
                    // or T (ct31.1) cells.
                    lstData.Add("</Section>");
                    lstData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    lstData.Add("<Cells>");
                    lstData.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"R_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct29\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9213\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"T_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct30\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9214\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"S_{0}\" CellID2=\"V_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct31\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9215\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"X_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct32\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9216\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"W_{0}\" CellID2=\"Z_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct33\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9217\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"Y_{0}\" CellID2=\"AA_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct34\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9218\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AA_{0}\" CellID2=\"AB_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct35\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9219\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AC_{0}\" CellID2=\"AC_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct36\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9220\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AE_{0}\" CellID2=\"AD_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct37\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9221\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AG_{0}\" CellID2=\"AE_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct38\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9222\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AI_{0}\" CellID2=\"AF_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct39\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9223\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AK_{0}\" CellID2=\"AG_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct40\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9224\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AM_{0}\" CellID2=\"AH_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct41\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9225\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AO_{0}\" CellID2=\"AI_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct42\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9226\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("<Cell CellID=\"AQ_{0}\" CellID2=\"AJ_{1}\" Encode=\"1\"  Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"PLuc_05_1_BK_QTT/ct43\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"9999999999999999\" HelpContextID=\"B9227\" />", 25 + c_npt, 34 + c_npt));
                    lstData.Add(string.Format("</Cells>"));
                }

            // end
            lstData.Add(string.Format("</Section>"));
            lstData.Add(string.Format("</Sections>"));
            // build XML
            try
            {
                // Passing Encoding.UTF8 makes WriteAllLines start the file with a UTF-8 byte order
                // mark, which the other savers do not write.
                File.WriteAllLines(xmlFile, lstData, Encoding.UTF8);
                File.Copy(xmlFile, fileName, true);
                // Build XML File sang Bảng kê 05/QTT
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                // end build XML File sang Bảng kê 05/QTT

                return true;
            }
            catch (Exception ex)
            {
                // Only exceptions from writing and copying are caught and logged here, so the
                // caller gets false for those.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        /// <summary>
        /// Turns a raw value into cell text, gated by a flag. A type that is null, DBNull or not
        /// "1" after trimming gives "". A null, DBNull or blank value gives "0". A decimal becomes
        /// whole-number text, so 1234.56 gives "1235". Anything else is returned as the same
        /// object, not as a string.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            // Debug.WriteLine is compiled only into builds with DEBUG defined, so release builds
            // skip this trace.
            Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            if ((type is DBNull || type == null) || type.ToString().Trim() != "1") return "";
            if ((value is DBNull || value == null) || value.ToString().Trim() == "") return "0";
            if (value is decimal) return ParseDecimal(value, 0).ToString("0");
            return value;
        }

        /// <summary>
        /// Reads the trimmed text of value with decimal.TryParse under the current culture.
        /// DBNull's text is empty, so database nulls, blank text and non-numeric text all come back
        /// as 0, the value every caller here passes. A null reference throws on ToString.
        /// </summary>
        private static decimal ParseDecimal(object value, decimal defaultvalue)
        {
            decimal d = defaultvalue;
            decimal.TryParse(value.ToString().Trim(), out d);
            return d;
        }

        /// <summary>
        /// Replaces &amp; first so that the entities added by the later steps keep their own
        /// ampersand, then replaces &lt;, &gt;, " and '. For example, A&lt;B's becomes
        /// A&amp;lt;B&amp;apos;s.
        /// </summary>
        public static string EscapeHtml(string input)
        {
            // Null or empty input is returned unchanged. A null name therefore stays null, and
            // string.Format writes it as empty text.
            if (string.IsNullOrEmpty(input)) return input;

            return input.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

    }
}

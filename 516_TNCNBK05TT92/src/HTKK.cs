/*
 * Builds a text file of Sections/Section markup from the rows of a DataTable and saves it under a
 * chosen name, after confirming any overwrite. Shared startup state picks the output shape:
 * StartUp.ListParameter[0] selects the TNA01 or TNA02 layout, and StartupBase.Menu_Id "60.04.37"
 * selects a dependant layout. StartUp.M_VERSION_HTKK "2" switches from per-cell Cell elements to
 * one RowData line per row, with fields separated by ###. For version "2", leading and trailing
 * lines can come from the first column of the TNA02 or TNA03 database tables, and these replace
 * the built-in header. Save collects every line in a list, writes it to the temp folder and then
 * copies it over the target; EscapeHtml escapes names, and the DEBUG symbol defined here keeps
 * GetValue's Debug.WriteLine call compiled in.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Windows;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using JalroTra;
using System.Linq;

namespace TNCNBK05_TT92
{
    /// <summary>
    /// Save takes its layout choice from shared state rather than parameters. It needs
    /// StartUp.ListParameter to have an element at index 0 and StartUp.M_VERSION_HTKK to be
    /// non-null, and it uses StartupBase.SysObj both for the database queries and for the dialogs.
    /// </summary>
    static class HTKK
    {
        /// <summary>
        /// Returns true only when a file exists at fileName after the copy. It returns false when
        /// the user declines to overwrite, when the copied file is missing, or when writing or
        /// copying throws. data must hold the columns the chosen layout reads, and its amount
        /// columns must hold decimal values because they are cast with (Decimal).
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                // The dialog defaults to No. Answering No returns false before anything is built,
                // which leaves the existing file untouched.
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName),
                    "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return false;
            }
            // Lines are first written to a file of the same name in the folder named by the Temp
            // environment variable. The target is deleted and replaced only after that write
            // succeeds, so a failing write leaves the old target in place.
            var temp = Environment.GetEnvironmentVariable("Temp");
            var fileNameInfo = new FileInfo(fileName);
            // Only the name part of the target is kept, so a target of "D:\out\bk.xml" is staged
            // as "<Temp>\bk.xml"; the backslash join assumes a Windows path.
            var fileNameTemp = temp + "\\" + fileNameInfo.Name;
            // Clears any staged copy left by an earlier call before the new one is written.
            if (File.Exists(fileNameTemp)) { File.Delete(fileNameTemp); }
            List<string> tempData = new List<string>();
            // These are three fixed header lines. With version "2", the TNA02 layout or menu
            // 60.04.37 discards them when the list is replaced by template rows below.
            tempData.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            tempData.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            tempData.Add("<Sections Version=\"340\">");

            // Versions other than "2" open one dynamic section here, which the final </Section>
            // closes. Each kept row is then written inside it as its own Cells group.
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                tempData.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            // The start values match the template and report starting rows (22 and 15) declared in
            // the TNA01 Location block. Each Cells group uses the current pair, and then both are
            // incremented, so the third group written gets IDs such as D_24 and C_17.
            int cellGroupId = 22;
            int cellDataRowId = 15;

            // The first Cells group written gets FirstCell="0" and every later one gets "1".
            var firstCell = true;
            // Holds the escaped name of the row currently being written.
            string TEN_NS = string.Empty;
            // This is an exact match on "TNA01". The TNA02 checks below compare only the first
            // five characters, so "TNA02" followed by any suffix also selects that layout.
            if (StartUp.ListParameter[0].Trim().Equals("TNA01"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    // A fixed, non-dynamic section holding a single D_3 control cell, written
                    // ahead of the row table.
                    tempData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    tempData.Add("<Cells>");
                    tempData.Add("<Cell CellID=\"D_3\" CellID2=\"\" Encode=\"0\" Controltype=\"15\" Value=\"\" DefaultValue=\"\" Path=\"btnTBK\" />");
                    tempData.Add("</Cells>");
                    tempData.Add("</Section>");
                    // MaxRows is the count of every row in data, including the rows later skipped
                    // because their ftag is "0".
                    tempData.Add(string.Format("<Section Dynamic=\"1\" MaxRows=\"{0}\" id=\"1\" TableName=\"PLuc_05_1_BK_QTT\" TablePath=\"PLuc_05_1_BK_QTT/BKeCTietCNhan\" iColumnSTT=\"2\" TableSTTValue=\"1\" iColumnSTTReport=\"2\">", data.Rows.Count));
                    tempData.Add("<Location>");
                    tempData.Add("<TableTemplateRowStart>20</TableTemplateRowStart>");
                    tempData.Add("<TableReportRowStart>13</TableReportRowStart>");
                    tempData.Add("<DataLocationTemplateRowStart>22</DataLocationTemplateRowStart>");
                    tempData.Add("<DataLocationReportRowStart>15</DataLocationReportRowStart>");
                    tempData.Add("<DataLocationTaiBangKeRowStart>6</DataLocationTaiBangKeRowStart>");
                    tempData.Add("</Location>");
                    tempData.Add("<RowInfo>");
                    // The twenty cells listed here match, by position, the twenty ###-separated
                    // fields of each TNA01 RowData written below. The leading False goes with
                    // coDieuChinhSoLieu, the name with ct07, the True/False authorisation text
                    // with ct10, and the ninth field, npt, with ct14, whose MaxValue is 99.
                    tempData.Add("<Cell CellID=\"C\" CellID2=\"AI\" CellID3=\"U\" Encode=\"1\" Controltype=\"2\" Value=\"\" DefaultValue=\"\" Path=\"coDieuChinhSoLieu\" StatusID=\"0001\" MaxLen=\"1\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"33225\" />");
                    tempData.Add("<Cell CellID=\"D\" CellID2=\"C\" CellID3=\"B\" Encode=\"1\" Controltype=\"0\" Value=\"\" DefaultValue=\"\" Path=\"ct07\" StatusID=\"0001\" MaxLen=\"100\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"33207\" />");
                    tempData.Add("<Cell CellID=\"E\" CellID2=\"H\" CellID3=\"C\" Encode=\"1\" Controltype=\"26\" Value=\"\" DefaultValue=\"\" Path=\"ct08\" StatusID=\"0001\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"33208\" />");
                    tempData.Add("<Cell CellID=\"F\" CellID2=\"I\" CellID3=\"D\" Encode=\"1\" Controltype=\"0\" Value=\"\" DefaultValue=\"\" Path=\"ct09\" StatusID=\"0001\" MaxLen=\"60\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"33209\" />");
                    tempData.Add("<Cell CellID=\"G\" CellID2=\"L\" CellID3=\"E\" Encode=\"1\" Controltype=\"2\" Value=\"\" DefaultValue=\"\" Path=\"ct10\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"33210\" />");
                    tempData.Add("<Cell CellID=\"H\" CellID2=\"N\" CellID3=\"F\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct11\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33211\" />");
                    tempData.Add("<Cell CellID=\"I\" CellID2=\"Q\" CellID3=\"G\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct12\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33212\" />");
                    tempData.Add("<Cell CellID=\"J\" CellID2=\"T\" CellID3=\"H\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct13\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33213\" />");
                    tempData.Add("<Cell CellID=\"K\" CellID2=\"W\" CellID3=\"I\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct14\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99\" HelpContextID=\"33214\" />");
                    tempData.Add("<Cell CellID=\"L\" CellID2=\"Y\" CellID3=\"J\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct15\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33215\" />");
                    tempData.Add("<Cell CellID=\"M\" CellID2=\"Z\" CellID3=\"K\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct16\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33216\" />");
                    tempData.Add("<Cell CellID=\"N\" CellID2=\"AA\" CellID3=\"L\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct17\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33217\" />");
                    tempData.Add("<Cell CellID=\"O\" CellID2=\"AB\" CellID3=\"M\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct18\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33218\" />");
                    tempData.Add("<Cell CellID=\"P\" CellID2=\"AC\" CellID3=\"N\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct19\" StatusID=\"0002\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33219\" />");
                    tempData.Add("<Cell CellID=\"Q\" CellID2=\"AD\" CellID3=\"O\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct20\" StatusID=\"0001\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33220\" />");
                    tempData.Add("<Cell CellID=\"R\" CellID2=\"AE\" CellID3=\"P\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct21\" StatusID=\"0002\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33221\" />");
                    tempData.Add("<Cell CellID=\"S\" CellID2=\"\" CellID3=\"Q\" Encode=\"0\" Controltype=\"2\" Value=\"\" DefaultValue=\"\" Path=\"caNhanNNUQQT\" MaxLen=\"\" />");
                    tempData.Add("<Cell CellID=\"T\" CellID2=\"AF\" CellID3=\"R\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct22\" StatusID=\"0002\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33222\" />");
                    tempData.Add("<Cell CellID=\"U\" CellID2=\"AG\" CellID3=\"S\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct23\" StatusID=\"0002\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33223\" />");
                    tempData.Add("<Cell CellID=\"V\" CellID2=\"AH\" CellID3=\"T\" Encode=\"1\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"ct24\" StatusID=\"0002\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"33224\" />");
                    tempData.Add("</RowInfo>");
                }
            }
            //File tờ khai
            var sql = "select * from TNA02";
            // This query runs on every call, but its rows are used only for the TNA02 layout with
            // version "2". The trimmed column 0 of each row is copied verbatim as one whole output
            // line.
            var dt_ttrg = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];
            // Substring(0, 5) needs ListParameter[0], after trimming, to be at least five
            // characters long. A shorter value throws ArgumentOutOfRangeException, and because
            // this runs outside the try below, the exception reaches the caller.
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    // Replacing the list drops the header lines added above. TNA02 rows 0 to 29
                    // become the opening of the file and rows 30 to 40 are appended after the data
                    // rows, so the table needs at least 41 rows or the row indexer throws.
                    tempData = new List<string>();
                    for (int i = 0; i < 30; i++)
                    {
                        if (i < 30)
                            tempData.Add(dt_ttrg.Rows[i][0].ToString().Trim());
                    }
                }
            }

            //File phụ lục
            sql = "select * from TNA03 order by stt";
            // Ordering by stt fixes the order of the template lines. Like TNA02, this table is
            // queried on every call.
            var dt_phu_luc_kkh = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];
            // This check runs after the TNA02 one, so when both apply the TNA03 rows replace the
            // TNA02 opening. The TNA02 tail rows near the end are still appended when the
            // parameter starts with TNA02.
            if (StartupBase.Menu_Id == "60.04.37")
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    // The first 39 TNA03 rows form the whole opening; a table with fewer rows
                    // makes the indexer throw.
                    tempData = new List<string>();
                    for (int i = 0; i < 39; i++)
                    {
                        tempData.Add(dt_phu_luc_kkh.Rows[i][0].ToString().Trim());
                    }
                }
            }
            // Each row yields either a RowData line (version "2") or a Cells group. Only the Cells
            // paths advance the cell IDs and clear firstCell.
            foreach (DataRow row in data.Rows)
            {
                // Outside menu 60.04.37, rows whose ftag is "0" produce nothing. Because of the
                // &&, ftag is never read on that menu, so its table does not need the column and
                // every one of its rows is written.
                if (StartupBase.Menu_Id != "60.04.37" && !row["ftag"].ToString().Equals("0"))
                {
                    // The ampersand is escaped first so that entities added by the later
                    // replacements are not escaped again. For example, "A<B" becomes "A&lt;B", not
                    // "A&amp;lt;B".
                    TEN_NS = row["ten_ns"].ToString().Trim();
                    TEN_NS = TEN_NS.ToString().Replace("&", "&amp;");
                    TEN_NS = TEN_NS.Replace("\"", "&quot;");
                    TEN_NS = TEN_NS.Replace("<", "&lt;");
                    TEN_NS = TEN_NS.Replace(">", "&gt;");
                    // For versions other than "2", each kept row gets its own Cells group. When
                    // ListParameter[0] matches neither TNA01 nor the TNA02 prefix, that group is
                    // written empty.
                    if (!StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                        tempData.Add("<Cells>");
                    if (StartUp.ListParameter[0].Trim().Equals("TNA01"))
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                        {
                            // uq_qt becomes the literal text True or False, which fills the fifth
                            // field of the RowData.
                            string uq_qt;
                            if (row["uq_qt"].ToString().Trim().Equals("X")) uq_qt = "True";
                            else uq_qt = "False";
                            // The two RowData forms differ only in their last three fields. For
                            // authorised rows these carry thue, ctieu_23 and ctieu_24, in that
                            // order (format slots 14, 13 and 12); for all other rows they are
                            // zeros.
                            if (row["uq_qt"].ToString().Trim().ToUpper().Equals("X"))
                            {
                                // Amounts are cast to decimal and formatted with "0", which drops
                                // the fraction by rounding, so 1234.6 becomes "1235". A DBNull or
                                // non-decimal value in these columns throws InvalidCastException.
                                tempData.Add(string.Format("<RowData RowDisplay=\"1\">False###{0}###{1}###{2}###{3}###{4}###0###0###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###False###{14}###{13}###{12}</RowData>",
                                    TEN_NS, row["ma_so_thue"].ToString().Trim(), row["cmnd"].ToString().Trim(), uq_qt, ((Decimal)row["tien"]).ToString("0").Trim(),//1,2,3,4,5
                                    row["npt"].ToString().Trim(), ((Decimal)row["gt_gc"]).ToString("0").Trim(), ((Decimal)row["gt_khac"]).ToString("0").Trim(),//6,7,8
                                    ((Decimal)row["gt_bb"]).ToString("0").Trim(), ((Decimal)row["gt_khac"]).ToString("0").Trim(), ((Decimal)row["tien_tt"]).ToString("0").Trim(), ((Decimal)row["thue_kt"]).ToString("0").Trim(), ((Decimal)row["ctieu_24"]).ToString("0").Trim(), ((Decimal)row["ctieu_23"]).ToString("0").Trim(), ((Decimal)row["thue"]).ToString("0").Trim()));//9,10,11,12,13,14,15
                            }
                            else
                            {
                                tempData.Add(string.Format("<RowData RowDisplay=\"1\">False###{0}###{1}###{2}###{3}###{4}###0###0###{5}###{6}###{7}###{8}###{9}###{10}###{11}###0###False###{14}###{13}###{12}</RowData>",
                                    TEN_NS, row["ma_so_thue"].ToString().Trim(), row["cmnd"].ToString().Trim(), uq_qt, ((Decimal)row["tien"]).ToString("0").Trim(),//1,2,3,4,5
                                    row["npt"].ToString().Trim(), ((Decimal)row["gt_gc"]).ToString("0").Trim(), ((Decimal)row["gt_khac"]).ToString("0").Trim(),//6,7,8
                                    ((Decimal)row["gt_bb"]).ToString("0").Trim(), ((Decimal)row["gt_khac"]).ToString("0").Trim(), ((Decimal)row["tien_tt"]).ToString("0").Trim(), ((Decimal)row["thue_kt"]).ToString("0").Trim(), 0, 0, 0));//9,10,11,12,13,14,15
                            }
                        }

                        else
                        {
                            // Each cell pairs a template column letter with cellGroupId and a
                            // report column letter with cellDataRowId. The first kept row, for
                            // example, gets D_22 and C_15.
                            tempData.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, firstCell ? "0" : "1", TEN_NS));
                            tempData.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["ma_so_thue"].ToString().Trim()));
                            tempData.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"I_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["cmnd"].ToString().Trim()));
                            // The flag text is written as-is in lower case, so "X" becomes "x".
                            tempData.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["uq_qt"].ToString().Trim().ToLower()));//Uy quyen quyet toan thue
                            tempData.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"N_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["tien"]).ToString("0").Trim()));//Thu nhap chiu thue
                            tempData.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"Q_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));//Phi dorsarel doan
                            tempData.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"T_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));//Bao hiem
                            tempData.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["npt"].ToString().Trim()));//Nguoi phu thuoc
                            tempData.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["gt_gc"]).ToString("0").Trim()));//Giam tru gia canh
                            tempData.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["gt_khac"]).ToString("0").Trim()));
                            tempData.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["gt_bb"]).ToString("0").Trim()));
                            tempData.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["gt_khac"]).ToString("0").Trim()));//Giam tru khac
                            tempData.Add(string.Format("<Cell CellID=\"P_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["tien_tt"]).ToString("0").Trim()));//Thu nhap tinh thue
                            tempData.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["thue_kt"]).ToString("0").Trim()));
                            tempData.Add(string.Format("<Cell CellID=\"R_{0}\" CellID2=\"AE_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                            // Only authorised rows (uq_qt "x" or "X") carry the three tax figures.
                            // Other rows write zeros, so every group has the same set of cells.
                            if (row["uq_qt"].ToString().Trim().ToUpper().Equals("X")) //Uy quyen quyet toan thue
                            {
                                tempData.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["thue"]).ToString("0").Trim()));
                                tempData.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["ctieu_23"]).ToString("0").Trim()));
                                tempData.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["ctieu_24"]).ToString("0").Trim()));
                            }
                            else
                            {
                                tempData.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                                tempData.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                                tempData.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                            }
                            // Each group ends with an empty C cell paired with report column AI.
                            tempData.Add(string.Format("<Cell CellID=\"C_{0}\" CellID2=\"AI_{1}\" Encode=\"1\" Value=\"\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId));
                        }

                    }
                    else if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                        {
                            string ctru_ck;
                            // The comparison is case-sensitive: only an upper-case "X" gives True.
                            if (row["ctru_ck"].ToString().Trim().Equals("X")) ctru_ck = "True";
                            else ctru_ck = "False";
                            // Format slot 5, the True/False flag, is placed fourth, ahead of tien.
                            // A row with tien 5000000, thue 250000 and ctru_ck "X" yields
                            // name###mst###cmnd###True###5000000###0###0###0###250000###0###0###False###0.
                            tempData.Add(string.Format("<RowData RowDisplay=\"1\">{0}###{1}###{2}###{5}###{3}###0###0###0###{4}###0###0###False###0</RowData>",
                                    TEN_NS, row["ma_so_thue"].ToString().Trim(), row["cmnd"].ToString().Trim(), ((Decimal)row["tien"]).ToString("0").Trim(), ((Decimal)row["thue"]).ToString("0").Trim(), ctru_ck));
                        }

                        else
                        {
                            // This uses the same ID scheme as TNA01, but the name starts in
                            // template column C and the report columns follow a different sequence
                            // (C, H, L, P, R, V and so on).
                            tempData.Add(string.Format("<Cell CellID=\"C_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, firstCell ? "0" : "1", TEN_NS));
                            tempData.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["ma_so_thue"].ToString().Trim()));
                            tempData.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["cmnd"].ToString().Trim()));
                            // ctru_ck is written lower-cased as-is here, unlike the True/False
                            // text used for version "2".
                            tempData.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["ctru_ck"].ToString().Trim().ToLower()));
                            tempData.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["tien"]).ToString("0").Trim()));//Thu nhap chiu thue
                            tempData.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                            tempData.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                            tempData.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"X_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                            tempData.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ((Decimal)row["thue"]).ToString("0").Trim()));
                            tempData.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                            tempData.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, 0));
                            // Closes the group with an empty AB cell paired with report column AC.
                            tempData.Add(string.Format("<Cell CellID=\"AB_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ""));
                        }
                    }
                    // Closes the per-row group opened above, then advances the shared state so the
                    // next kept row gets the next pair of IDs.
                    if (!StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                        tempData.Add("</Cells>");
                    firstCell = false;
                    cellGroupId++;
                    cellDataRowId++;
                }
                else if (StartupBase.Menu_Id == "60.04.37")
                {
                    // Dependant rows for version "2": text values are mapped to two-digit codes,
                    // and each code is written next to the original text.
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    {
                        string ID_QTQ_TCT = "";
                        // Only the exact texts shown map to 01 or 02. Any other nationality,
                        // including a different spelling or case, gives an empty code, while the
                        // text itself is still written.
                        if (row["quoc_tich"].ToString().Trim().Equals("Việt Nam")) ID_QTQ_TCT = "01";
                        else if (row["quoc_tich"].ToString().Trim().Equals("Khác")) ID_QTQ_TCT = "02";
                        else ID_QTQ_TCT = "";
                        string ID_LANH_THO;
                        // The country code follows the same two texts, taken from quoc_gia instead
                        // of quoc_tich.
                        if (row["quoc_gia"].ToString().Trim().Equals("Việt Nam")) ID_LANH_THO = "01";
                        else if (row["quoc_gia"].ToString().Trim().Equals("Khác")) ID_LANH_THO = "02";
                        else ID_LANH_THO = "";
                        string ID_QUAN_HE_SH;
                        // Relationship texts map to 01 to 04 in the order shown; anything else
                        // gives an empty code.
                        if (row["npt_qh"].ToString().Trim().Equals("Con")) ID_QUAN_HE_SH = "01";
                        else if (row["npt_qh"].ToString().Trim().Equals("Vợ/Chồng")) ID_QUAN_HE_SH = "02";
                        else if (row["npt_qh"].ToString().Trim().Equals("Cha/Mẹ")) ID_QUAN_HE_SH = "03";
                        else if (row["npt_qh"].ToString().Trim().Equals("Khác")) ID_QUAN_HE_SH = "04";
                        else ID_QUAN_HE_SH = "";
                        // Dates are parsed with the current culture and written back without
                        // separators: npt_ngaysinh as two-digit day, two-digit month and
                        // four-digit year, and ngay_pt1 and ngay_pt2 as month and year only. A
                        // blank date stays empty, and an unparsable one throws FormatException.
                        tempData.Add(string.Format("<RowData RowDisplay=\"1\">{0}###{1}###{2}###{3}###{4}###{5}###{6}###{7}###{8}###{9}###{10}###{11}###{12}###{13}#####################{14}###{15}</RowData>",
                                    EscapeHtml(row["nnt_ht"].ToString().Trim()), row["nnt_mst"].ToString().Trim(), EscapeHtml(row["npt_hoten"].ToString().Trim()),
                                    row["npt_ngaysinh"].ToString().Trim() != "" ? DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("ddMMyyyy") : "",
                                    row["npt_mst"].ToString().Trim(), ID_QTQ_TCT, row["quoc_tich"].ToString().Trim(), row["npt_cmnd"].ToString().Trim(), ID_QUAN_HE_SH,
                                    row["npt_qh"].ToString().Trim(), row["so"].ToString().Trim(), row["quyen_so"].ToString().Trim(), ID_LANH_THO, row["quoc_gia"].ToString().Trim(),
                                    row["ngay_pt1"].ToString().Trim() != "" ? DateTime.Parse(row["ngay_pt1"].ToString().Trim()).ToString("MMyyyy") : "",
                                    row["ngay_pt2"].ToString().Trim() != "" ? DateTime.Parse(row["ngay_pt2"].ToString().Trim()).ToString("MMyyyy") : ""
                                    ));
                    }
                    else
                    {
                        // The dependant's name gets the same escaping as ten_ns. The taxpayer name
                        // in the D cell below goes through EscapeHtml, which applies the same
                        // replacements.
                        TEN_NS = row["npt_hoten"].ToString().Trim();
                        TEN_NS = TEN_NS.ToString().Replace("&", "&amp;");
                        TEN_NS = TEN_NS.Replace("\"", "&quot;");
                        TEN_NS = TEN_NS.Replace("<", "&lt;");
                        TEN_NS = TEN_NS.Replace(">", "&gt;");
                        tempData.Add("<Cells>");
                        tempData.Add(string.Format("<Cell CellID=\"D_{0}\" CellID2=\"C_{1}\" FirstCell=\"{2}\" Encode=\"1\" Value=\"{3}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, firstCell ? "0" : "1", EscapeHtml(row["nnt_ht"].ToString().Trim())));
                        tempData.Add(string.Format("<Cell CellID=\"E_{0}\" CellID2=\"H_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["nnt_mst"].ToString().Trim()));
                        tempData.Add(string.Format("<Cell CellID=\"F_{0}\" CellID2=\"I_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, TEN_NS));
                        // Unlike the other date cells, the birth date is parsed without a blank
                        // check, so an empty or unparsable npt_ngaysinh throws FormatException
                        // here. The value is built as day/month/year, with a two-digit day and
                        // month.
                        tempData.Add(string.Format("<Cell CellID=\"G_{0}\" CellID2=\"L_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("dd") + "/" + DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["npt_ngaysinh"].ToString().Trim()).ToString("yyyy")));
                        tempData.Add(string.Format("<Cell CellID=\"H_{0}\" CellID2=\"N_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["npt_mst"].ToString().Trim()));
                        string quoc_tich;
                        if (row["quoc_tich"].ToString().Trim().Equals("Việt Nam")) quoc_tich = "01";
                        else if (row["quoc_tich"].ToString().Trim().Equals("Khác")) quoc_tich = "02";
                        else quoc_tich = "";
                        // The nationality code goes to report column AG while its text goes to P,
                        // so the report columns do not follow the template order. The relationship
                        // code (AH) and its text (V) are split the same way.
                        tempData.Add(string.Format("<Cell CellID=\"I_{0}\" CellID2=\"AG_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, quoc_tich)); //QUOC_TICH
                        tempData.Add(string.Format("<Cell CellID=\"J_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["quoc_tich"].ToString().Trim())); //QUOC_TICH_TEN    
                        tempData.Add(string.Format("<Cell CellID=\"K_{0}\" CellID2=\"S_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["npt_cmnd"].ToString().Trim()));
                        string kieu;
                        if (row["npt_qh"].ToString().Trim().Equals("Con")) kieu = "01";
                        else if (row["npt_qh"].ToString().Trim().Equals("Vợ/Chồng")) kieu = "02";
                        else if (row["npt_qh"].ToString().Trim().Equals("Cha/Mẹ")) kieu = "03";
                        else if (row["npt_qh"].ToString().Trim().Equals("Khác")) kieu = "04";
                        else kieu = "";
                        tempData.Add(string.Format("<Cell CellID=\"L_{0}\" CellID2=\"AH_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, kieu));
                        tempData.Add(string.Format("<Cell CellID=\"M_{0}\" CellID2=\"V_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["npt_qh"].ToString().Trim()));//QUAN_HE_SH_TEN
                        tempData.Add(string.Format("<Cell CellID=\"N_{0}\" CellID2=\"Y_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["so"].ToString().Trim()));
                        tempData.Add(string.Format("<Cell CellID=\"O_{0}\" CellID2=\"Z_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["quyen_so"].ToString().Trim()));
                        // The LANH_THO, MA_HUYEN, MA_XA and MA_PHO cells are always written empty.
                        // Only the names taken from quoc_gia, thanh_pho, quan and phuong carry
                        // values.
                        tempData.Add(string.Format("<Cell CellID=\"P_{0}\" CellID2=\"AJ_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ""));//LANH_THO
                        tempData.Add(string.Format("<Cell CellID=\"Q_{0}\" CellID2=\"AA_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["quoc_gia"].ToString().Trim()));
                        tempData.Add(string.Format("<Cell CellID=\"R_{0}\" CellID2=\"AK_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ""));//MA_HUYEN
                        tempData.Add(string.Format("<Cell CellID=\"S_{0}\" CellID2=\"AB_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["thanh_pho"].ToString().Trim()));
                        tempData.Add(string.Format("<Cell CellID=\"T_{0}\" CellID2=\"AM_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ""));//MA_XA
                        tempData.Add(string.Format("<Cell CellID=\"U_{0}\" CellID2=\"AC_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["quan"].ToString().Trim()));
                        tempData.Add(string.Format("<Cell CellID=\"V_{0}\" CellID2=\"AN_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, ""));//MA_PHO
                        tempData.Add(string.Format("<Cell CellID=\"W_{0}\" CellID2=\"AD_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["phuong"].ToString().Trim()));
                        // The start and end months are written as MM/yyyy, or left empty when the
                        // column is blank.
                        tempData.Add(string.Format("<Cell CellID=\"X_{0}\" CellID2=\"AE_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["ngay_pt1"].ToString().Trim() != "" ? DateTime.Parse(row["ngay_pt1"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["ngay_pt1"].ToString().Trim()).ToString("yyyy") : ""));
                        tempData.Add(string.Format("<Cell CellID=\"Y_{0}\" CellID2=\"AF_{1}\" Encode=\"1\" Value=\"{2}\" StatusID=\"0001\"/>", cellGroupId, cellDataRowId, row["ngay_pt2"].ToString().Trim() != "" ? DateTime.Parse(row["ngay_pt2"].ToString().Trim()).ToString("MM") + "/" + DateTime.Parse(row["ngay_pt2"].ToString().Trim()).ToString("yyyy") : ""));
                        tempData.Add("</Cells>");
                        // Only this dependant path for versions other than "2" advances the IDs.
                        // The version "2" path above leaves them untouched, since RowData lines
                        // carry no IDs.
                        firstCell = false;
                        cellGroupId++;
                        cellDataRowId++;
                    }
                }
            }

            //Chi tiêu phụ lục _ kkh                       
            if (StartUp.ListParameter[0].Trim().Substring(0, 5).Equals("TNA02"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    for (int i = 30; i < 41; i++)
                    {
                        // Each tail line is copied verbatim from column 0, trimmed, with no
                        // escaping.
                        tempData.Add(dt_ttrg.Rows[i][0].ToString().Trim());
                    }
                }
            }
            if (StartUp.ListParameter[0].Trim().Equals("TNA01"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    // Closes the TNA01 row table and adds a fixed totals section. Its cells always
                    // hold 0 and keep the fixed IDs H_24 to V_24, whatever the number of rows
                    // written.
                    tempData.Add("</Section>");
                    tempData.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    tempData.Add("<Cells>");
                    tempData.Add("<Cell CellID=\"H_24\" CellID2=\"N_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct25\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"I_24\" CellID2=\"Q_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct26\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"J_24\" CellID2=\"T_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct27\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"K_24\" CellID2=\"W_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct28\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"L_24\" CellID2=\"Y_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct29\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"M_24\" CellID2=\"Z_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct30\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"N_24\" CellID2=\"AA_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct31\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"O_24\" CellID2=\"AB_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct32\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"P_24\" CellID2=\"AC_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct33\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"Q_24\" CellID2=\"AD_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct34\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"R_24\" CellID2=\"AE_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct35\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    // There is no S_24. The totals run from H to R and then from T to V, matching
                    // RowInfo, where column S holds caNhanNNUQQT rather than an amount.
                    tempData.Add("<Cell CellID=\"T_24\" CellID2=\"AF_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct36\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"U_24\" CellID2=\"AG_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct37\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("<Cell CellID=\"V_24\" CellID2=\"AH_17\" Encode=\"0\" Controltype=\"16\" Value=\"0\" Path=\"PLuc_05_1_BK_QTT/ct38\" DefaultValue=\"0\" StatusID=\"0002\"/>");
                    tempData.Add("</Cells>");
                }
            }
            // Every path ends with these two closing lines. When template rows have replaced the
            // header, the file's balance depends on what those rows open.
            tempData.Add("</Section>");
            tempData.Add("</Sections>");
            // Only the file operations are guarded here. Exceptions raised while building the
            // lines above (missing columns, casts, date parsing, short template tables) are not
            // caught and reach the caller.
            try
            {
                // Encoding.UTF8 writes a byte-order mark before the text, and each list entry
                // becomes one line.
                File.WriteAllLines(fileNameTemp, tempData.ToArray(), System.Text.Encoding.UTF8);

                // The old target is removed only at this point, after the staged file has been
                // written; Copy then overwrites in any case.
                if (File.Exists(fileName)) File.Delete(fileName);
                File.Copy(fileNameTemp, fileName, true);
                // When the copy leaves no file at the target, a message is shown and false is
                // returned.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!",
                                     "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any error from writing, deleting or copying is logged and reported to the caller
                // as false.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }

        }
        /// <summary>
        /// Returns "" unless type trims to "1". When type is "1", a null, DBNull or blank value
        /// gives "0" and a decimal is formatted with no fraction (12.7 gives "13"). Anything else
        /// comes back as the same object, so an int 5 stays an int.
        /// </summary>
        static object GetValue(object value, object type)
        {
            // This line is compiled in because DEBUG is defined at the top of the file; it writes
            // both arguments to the attached debug listeners.
            System.Diagnostics.Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            // The type test comes first, so a type other than "1" yields "" even when value is
            // null. DBNull and null are checked before ToString is called, so a missing type does
            // not throw.
            if (type is System.DBNull || type == null || type.ToString().Trim() != "1")
            {
                return "";
            }
            else if (value is System.DBNull || value == null || value.ToString().Trim() == "")
            {
                return "0";
            }
            else if (value is decimal)
            {
                // The format rounds rather than truncates the fraction.
                return ((decimal)value).ToString("0");
            }
            else
            {
                return value;
            }
        }
        /// <summary>
        /// Escapes a name for element text and quoted attribute values, ampersand first, by the
        /// same rule as TEN_NS.
        /// </summary>
        static string EscapeHtml(string input)
        {
            // Example: "Tom & <Jerry>" becomes "Tom &amp; &lt;Jerry&gt;". A null input throws
            // NullReferenceException; the callers in this file pass ToString().Trim() results,
            // which are never null.
            return input.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}

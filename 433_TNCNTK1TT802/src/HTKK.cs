/*
 * Writes tax declaration data from a DataTable as an XML file of Sections and Cells, choosing the
 * header, fixed cells and layout from StartUp.sParam and StartUp.M_VERSION_HTKK. Save_558 maps
 * rows in table order onto a fixed 18-cell template that ParseXML turns into a dictionary keyed by
 * CellID and CellID2. Save instead fills per-row cell markup carried in the table's Cell01 to
 * Cell04 columns. Both pass every row value through GetValue, which decides whether a cell shows
 * the number, a zero or nothing. Both ask before overwriting an existing file, build all lines in
 * memory, write them to a file of the same name in the Temp folder and copy that over the target,
 * returning true only when the target exists afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JalroTra;
using SmErrorLib;
using SmReport;
using LorlaNor;
using System.Windows;
using System.Globalization;

namespace TNCNTK1_TT80_2
{
    /// <summary>
    /// Has no fields of its own; every method reads shared settings from StartUp and works only on
    /// its arguments.
    /// </summary>
    static class HTKK
    {
        #region Public methods

        /// <summary>
        /// Builds the file from a fixed template: rows are taken in table order and each consumes
        /// the next template cell, so row order must match template order. Needs the columns
        /// gia_tri, type02 and ma_so. Returns false when the user declines to overwrite or when
        /// writing fails.
        /// </summary>
        public static bool Save_558(string fileName, DataTable data)
        {
            // Only an existing target triggers the overwrite question; a new path goes straight to
            // building.
            if (File.Exists(fileName))
            {
                // No is passed as the default result; answering No leaves the existing file
                // untouched and returns false before anything is built.
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            // The Temp environment variable gives the staging folder; the file is written there
            // first and copied over the target only once the whole text is ready.
            string temp_path = Environment.GetEnvironmentVariable("Temp");
            FileInfo fInfo = new FileInfo(fileName);

            // Only the name part of the target is kept, e.g. a target D:\out\QT.xml is staged as
            // %Temp%\QT.xml.
            string temp_file = temp_path + @"\" + fInfo.Name;

            // A leftover staging file is removed first; this runs outside the try block, so an
            // error here reaches the caller instead of being logged.
            if (File.Exists(temp_file))
                File.Delete(temp_file);

            // Lines are collected in order and written one per line, so each Add must keep the
            // nesting balanced: every opened Section and Cells is closed before Sections ends.
            List<string> lst = new List<string>();
            // Only TNCN-05KK_TT80 gets an XML declaration and version 5.5.9; every other value of
            // sParam gets the DOCTYPE header with version 340.
            if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                lst.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                lst.Add("<Sections Version=\"5.5.9\">");
            }
            else
            {
                lst.Add("<!-- Edited by TAS_CMC-->");
                lst.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
                lst.Add("<Sections Version=\"340\">");
            }

            // First section: a single header cell chosen by form.
            lst.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lst.Add("<Cells>");

            // Characters 5 and 6 of sParam select the form; for TNCN-05KK_TT80 they are 05, so
            // neither of the first two branches matches and the exact-name test applies. A value
            // shorter than seven characters makes Substring throw ArgumentOutOfRangeException
            // before any file is written.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                lst.Add("<Cell CellID=\"I_8\" CellID2=\"H_37\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");

            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                lst.Add("<Cell CellID=\"H_19\" CellID2=\"H_25\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                lst.Add("<Cell CellID=\"V_34\" CellID2=\"V_31\" Encode=\"1\" Value=\"False\" Controltype=\"2\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct15\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L71\" />");
            }

            // An sParam matching none of the three branches leaves this first section with an
            // empty Cells element.
            lst.Add("</Cells>");
            lst.Add("</Section>");


            
            /// THONG TIN THUẾ
            lst.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            // Second section holds one cell per data row, built from the template below.
            lst.Add("<Cells>");

            // Template of 18 cells, U_38 to U_55, each paired with a CellID2 twelve rows lower
            // (U_50 to U_67); only its attributes are reused, the Value is replaced per row.
            String stxml = @"<Cells>
	                            <Cell CellID=""U_38"" CellID2=""U_50"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct16"" MaxLen="""" MinValue=""0"" MaxValue=""999999999"" HelpContextID=""L7116""/>
	                            <Cell CellID=""U_39"" CellID2=""U_51"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct17"" MaxLen="""" MinValue=""0"" MaxValue=""999999999"" HelpContextID=""L7117""/>
	                            <Cell CellID=""U_40"" CellID2=""U_52"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct18"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7118""/>
	                            <Cell CellID=""U_41"" CellID2=""U_53"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct19"" MaxLen="""" MinValue=""0"" MaxValue=""999999999"" HelpContextID=""L7119""/>
	                            <Cell CellID=""U_42"" CellID2=""U_54"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct20"" MaxLen="""" MinValue=""0"" MaxValue=""999999999"" HelpContextID=""L7120""/>
	                            <Cell CellID=""U_43"" CellID2=""U_55"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct21"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7121""/>
	                            <Cell CellID=""U_44"" CellID2=""U_56"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct22"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7122""/>
	                            <Cell CellID=""U_45"" CellID2=""U_57"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct23"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7123""/>
	                            <Cell CellID=""U_46"" CellID2=""U_58"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct24"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999"" HelpContextID=""L7124""/>
	                            <Cell CellID=""U_47"" CellID2=""U_59"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct25"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7125""/>
	                            <Cell CellID=""U_48"" CellID2=""U_60"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct25_1"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L71251""/>
	                            <Cell CellID=""U_49"" CellID2=""U_61"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct26"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7126""/>
	                            <Cell CellID=""U_50"" CellID2=""U_62"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct27"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7127""/>
	                            <Cell CellID=""U_51"" CellID2=""U_63"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct28"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7128""/>
	                            <Cell CellID=""U_52"" CellID2=""U_64"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct29"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7129""/>
	                            <Cell CellID=""U_53"" CellID2=""U_65"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct30"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7130""/>
	                            <Cell CellID=""U_54"" CellID2=""U_66"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct31"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7131""/>
	                            <Cell CellID=""U_55"" CellID2=""U_67"" Encode=""1"" Value=""0"" Controltype=""16"" DefaultValue=""0"" Path=""HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct32"" MaxLen="""" MinValue=""0"" MaxValue=""9999999999999999"" HelpContextID=""L7132""/>
                            </Cells>";

            // Keys take the form CellID_CellID2, e.g. U_38_U_50, which is exactly what key2
            // rebuilds from the counter below.
            Dictionary<string, CellData> dic = ParseXML(stxml);

            string line;
            // c counts template cells already written and is the only link between a row and its
            // template cell; it grows by one per written cell, not per row.
            int c = 0;
            // Placeholders: {0} column letter, {1} and {2} the two row numbers, {3} the value, {4}
            // to {10} template attributes, {11} the default value, so the argument order in
            // String.Format must follow this numbering.
            string tmp = @"<Cell CellID=""{0}_{1}"" CellID2=""{0}_{2}"" Encode=""{4}"" Value=""{3}"" Controltype=""{5}"" DefaultValue=""{11}"" Path=""{6}"" MaxLen=""{7}"" MinValue=""{8}"" MaxValue=""{9}"" HelpContextID=""{10}""/>";
            CellData cell;

            string key2;
            // Rows whose type02 is not 1 still consume a template cell, written with an empty
            // value.
            foreach (DataRow row in data.Rows)
            {
                // Example: on the third written cell c is 2, giving U_40_U_52. Once c reaches 18
                // the key U_56_U_68 is not in the template, so further rows produce no output.
                key2 = "U_" + (38 + c) + "_U_" + (50 + c);

                if (dic.ContainsKey(key2))
                {
                    cell = dic[key2];

                    // The value comes from gia_tri only when type02 is 1; otherwise GetValue makes
                    // it empty.
                    line = String.Format(tmp, "U", 38 + c, 50 + c, GetValue(row["gia_tri"], row["type02"]).ToString(), cell.Encode, cell.Controltype, cell.Path, cell.MaxLen, cell.MinValue, cell.MaxValue, cell.HelpContextID, cell.DefaultValue);
                    lst.Add(line);

                    c += 1;
                }

                // xử lý riêng dòng B30
                if (row["ma_so"].ToString().Trim().Equals("B3000"))
                {
                    // The B3000 row, after its own cell, also takes the next template cell, so
                    // every later row shifts one template cell down. Example: if B3000 is the
                    // fifth row it fills U_42, the extra cell fills U_43 with 0, and the sixth row
                    // lands on U_44.
                    key2 = "U_" + (38 + c) + "_U_" + (50 + c);

                    if (dic.ContainsKey(key2))
                    {
                        cell = dic[key2];

                        // Both Value and DefaultValue come from the template's DefaultValue, so
                        // this extra cell ignores the row's data.
                        line = String.Format(tmp, "U", 38 + c, 50 + c, cell.DefaultValue, cell.Encode, cell.Controltype, cell.Path, cell.MaxLen, cell.MinValue, cell.MaxValue, cell.HelpContextID, cell.DefaultValue);
                        lst.Add(line);

                        c += 1;
                    }

                }

            }

            lst.Add("</Cells>");
            lst.Add("</Section>");
            /// THONG TIN NGUOI KY
            lst.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            // Signer section with fixed cells; only the signing date cell carries data.
            lst.Add("<Cells>");
            lst.Add("<Cell CellID=\"H_59\" CellID2=\"D_76\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lst.Add("<Cell CellID=\"R_59\" CellID2=\"N_79\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lst.Add("<Cell CellID=\"H_61\" CellID2=\"G_77\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            // Today's date is formatted with the es-ES culture, whose date separator is a slash,
            // so dd/MM/yyyy gives the same text whatever culture the machine runs under; the
            // custom '/' would otherwise take the local separator.
            lst.Add("<Cell CellID=\"R_61\" CellID2=\"R_72\" Encode=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");

            lst.Add("</Cells>");
            lst.Add("</Section>");
            lst.Add("</Sections>");

            // Writing and copying sit in one try block; any I/O error is passed to
            // ErrorLog.CatchMessage and reported as false rather than thrown.
            try
            {
                // WriteAllLines writes UTF-8 without a byte order mark and replaces any existing
                // content, which agrees with the utf-8 declaration used for TNCN-05KK_TT80.
                File.WriteAllLines(temp_file, lst.ToArray());
                // Copy with overwrite true replaces the target the user agreed to overwrite; the
                // staging file stays in Temp until a later save with the same name deletes it
                // first.
                File.Copy(temp_file, fileName, true);

                // Checks the target after the copy; when it is missing the user sees a message and
                // false is returned.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }


        /// <summary>
        /// Turns a Cells fragment into a dictionary of CellData keyed CellID_CellID2; optional
        /// attributes that are absent become null. A cell lacking CellID or CellID2 throws inside
        /// the loop and is skipped by the empty catch. Malformed XML makes XDocument.Parse throw to
        /// the caller.
        /// </summary>
        public static Dictionary<string, CellData> ParseXML(string xmlCells)
        {
            var dic = new Dictionary<string, CellData>();

            var doc = XDocument.Parse(xmlCells);
            // Descendants finds Cell elements at any depth, so they are found whether or not Cells
            // is the root.
            var Cells = doc.Descendants("Cell");
            string CellID, CellID2, key;
            foreach (var item in Cells)
            {
                try
                {
                    CellID = item.Attribute("CellID").Value;
                    CellID2 = item.Attribute("CellID2").Value;
                    key = CellID + "_" + CellID2;
                    // Indexer assignment rather than Add, so a repeated key overwrites the earlier
                    // cell instead of throwing.
                    dic[key] = new CellData()
                    {
                        Encode = item.Attribute("Encode") != null ? item.Attribute("Encode").Value : null,
                        Value = item.Attribute("Value") != null ? item.Attribute("Value").Value : null,
                        Controltype = item.Attribute("Controltype") != null ? item.Attribute("Controltype").Value : null,
                        Path = item.Attribute("Path") != null ? item.Attribute("Path").Value : null,
                        MaxLen = item.Attribute("MaxLen") != null ? item.Attribute("MaxLen").Value : null,
                        MinValue = item.Attribute("MinValue") != null ? item.Attribute("MinValue").Value : null,
                        MaxValue = item.Attribute("MaxValue") != null ? item.Attribute("MaxValue").Value : null,
                        HelpContextID = item.Attribute("HelpContextID") != null ? item.Attribute("HelpContextID").Value : null,
                        DefaultValue = item.Attribute("DefaultValue") != null ? item.Attribute("DefaultValue").Value : null,
                    };
                }
                catch { }

            }
            return dic;
        }

        /// <summary>
        /// Lưu dữ liệu file QT01-HTKK (dùng cho công cụ HTKK)
        /// </summary>
        /// <param name="fileName">Tên file XML</param>
        /// <param name="data">Dữ liệu</param>
        public static bool Save(string fileName, DataTable data)
        {
            // Same overwrite question as Save_558: answering No returns false before anything is
            // built or written.
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            // Stages in the Temp folder under the target's file name, exactly as Save_558 does.
            string temp_path = Environment.GetEnvironmentVariable("Temp");
            FileInfo fInfo = new FileInfo(fileName);

            string temp_file = temp_path + @"\" + fInfo.Name;

            if (File.Exists(temp_file))
                File.Delete(temp_file);

            List<string> lst = new List<string>();

            // TNCN-05KK_TT80 gets the XML declaration with version 4.7.2 here; every other sParam
            // gets the DOCTYPE header with version 340.
            if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                lst.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                lst.Add("<Sections Version=\"4.7.2\">");
            }
            else
            {
                lst.Add("<!-- Edited by TAS_CMC-->");
                lst.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
                lst.Add("<Sections Version=\"340\">");
            }

            lst.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lst.Add("<Cells>");

            // Characters 5 and 6 of sParam pick the 02 and 03 forms, while the longer names are
            // matched exactly; e.g. TNCN-06KK_TT80 yields 06 and reaches its own branch below.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                lst.Add("<Cell CellID=\"I_8\" CellID2=\"H_37\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");

            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                lst.Add("<Cell CellID=\"H_19\" CellID2=\"H_25\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                lst.Add("<Cell CellID=\"V_34\" CellID2=\"V_31\" Encode=\"1\" Value=\"False\" Controltype=\"2\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct15\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L71\" />");

            }
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                // M_VERSION_HTKK values 2 and 3 select cells carrying Controltype, Path and help
                // attributes; any other value gets the short Receive form.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    lst.Add("<Cell CellID=\"F_7\" CellID2=\"AD_30\" Encode=\"1\" Value=\"False\" Controltype=\"2\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/khaiThay\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L810\" />");
                    lst.Add("<Cell CellID=\"J_27\" CellID2=\"J_45\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct12\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L8112\" />");
                    lst.Add("<Cell CellID=\"J_29\" CellID2=\"AD_46\" Encode=\"1\" Value=\"\" Controltype=\"26\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct13\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L8113\" />");
                    // F_51 and S_51 refer through SelectedValue, ChildCell and ParentCell to each
                    // other and to AB_51 and AC_51, which are written at the end of this block.
                    lst.Add("<Cell CellID=\"F_51\" CellID2=\"P_48\" Encode=\"1\" Value=\"\" Controltype=\"5\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct16_ten\" SelectedValue=\"AB_51\" ChildCell=\"S_51\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L8116\" />");
                    lst.Add("<Cell CellID=\"S_51\" CellID2=\"F_48\" Encode=\"1\" Value=\"\" Controltype=\"6\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct15_ten\" SelectedValue=\"AC_51\" ParentCell=\"AB_51\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L8115\" />");
                    lst.Add("<Cell CellID=\"F_53\" CellID2=\"F_47\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct14\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L8114\" />");
                    lst.Add("<Cell CellID=\"F_55\" CellID2=\"F_49\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct17\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L8117\" />");
                    lst.Add("<Cell CellID=\"K_55\" CellID2=\"M_49\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct18\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L8118\" />");
                    lst.Add("<Cell CellID=\"S_55\" CellID2=\"S_49\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct19\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L8119\" />");
                    lst.Add("<Cell CellID=\"AB_51\" CellID2=\"AD_48\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct16_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L810\" />");
                    lst.Add("<Cell CellID=\"AC_51\" CellID2=\"AE_48\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct15_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"L810\" />");
                }
                else
                {
                    lst.Add("<Cell CellID=\"H_19\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    lst.Add("<Cell CellID=\"D_10\" CellID2=\"\" Encode=\"1\" Value=\"0123456789\" Controltype=\"26\"/>");
                    lst.Add("<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"0\" Value=\"\" Controltype=\"26\"/>");

                }
                else
                {
                    lst.Add("<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"1\" Value=\"\"/>");
                }
            }

            lst.Add("</Cells>");
            lst.Add("</Section>");

            // Optional third section: TNCN-06KK_TT80 gets it only for versions other than 2 and 3,
            // TNCN-05QTT_TT80 always, with extra attributes for versions 2 and 3.
            if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {

                if (!StartUp.M_VERSION_HTKK.Trim().Equals("2") && !StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    /// QTT 02/BK-CNTT
                    lst.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    // Eight fixed cells with empty values; Receive is 1 on all of them except J_9
                    // and F_13.
                    lst.Add("<Cells>");
                    lst.Add("<Cell CellID=\"J_7\" CellID2=\"J_15\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"J_9\" CellID2=\"AB_14\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"F_11\" CellID2=\"F_17\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"F_13\" CellID2=\"F_18\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"S_13\" CellID2=\"P_18\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"F_15\" CellID2=\"F_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"K_15\" CellID2=\"M_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"S_15\" CellID2=\"S_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");

                    lst.Add("</Cells>");
                    lst.Add("</Section>");
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
            {
                /// CTieu QTT
                lst.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                lst.Add("<Cells>");
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // Versions 2 and 3 add Controltype, with D_4 starting as False.
                    lst.Add("<Cell CellID=\"D_4\" CellID2=\"L_24\" Encode=\"1\" Value=\"False\" Controltype=\"2\"/>");
                    lst.Add("<Cell CellID=\"D_6\" CellID2=\"M_24\" Encode=\"1\" Value=\"\" Controltype=\"0\"/>");
                }
                else
                {
                    lst.Add("<Cell CellID=\"D_4\" CellID2=\"L_24\" Encode=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"D_6\" CellID2=\"M_24\" Encode=\"1\" Value=\"\"/>");
                }
                lst.Add("</Cells>");
                lst.Add("</Section>");
            }

            /// THONG TIN THUẾ
            lst.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lst.Add("<Cells>");
            // Each row supplies its own cell markup in Cell01 to Cell04, with {0} marking where
            // the value goes. In the TNCN-06KK_TT80 passes the first-column templates take gia_tri
            // and the second-column templates take luy_ke; for other forms both take gia_tri.
            object Cell02, Cell01, Cell03, Cell04;
            string line;
            // The table must have the columns Cell01 to Cell04, gia_tri and type02, plus luy_ke
            // for TNCN-06KK_TT80; reading a missing column throws ArgumentException outside the
            // try block.
            foreach (DataRow row in data.Rows)
            {
                Cell02 = row["Cell02"];
                Cell01 = row["Cell01"];
                Cell03 = row["Cell03"];
                Cell04 = row["Cell04"];
                // TNCN-06KK_TT80 writes nothing in this loop; its cells come from the two passes
                // below.
                if (!StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
                {
                    // A template is used only when it is neither null, DBNull nor empty, so rows
                    // without markup add no line.
                    if (Cell01 != null && Cell01 != DBNull.Value && Cell01.ToString() != "")
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        {
                            Cell02 = Cell03.ToString().Replace("Encode=\"1\"", "Controltype=\"16\" Encode=\"1\"");
                        }
                        // Replace fills every {0} in the template; e.g. with type02 1 and gia_tri
                        // 1500.00 a template Value="{0}" becomes Value="1500".
                        line = Cell01.ToString().Replace("{0}", GetValue(row["gia_tri"], row["type02"]).ToString());
                        lst.Add(line);
                    }

                    // The second template is written right after the first for the same row, so
                    // each row's two cells stay adjacent; under versions 2 and 3 the Cell03 text
                    // is written in its place.
                    if (Cell02 != null && Cell02 != DBNull.Value && Cell02.ToString() != "")
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        {
                            Cell02 = Cell03.ToString();
                        }
                        line = Cell02.ToString().Replace("{0}", GetValue(row["gia_tri"], row["type02"]).ToString());
                        lst.Add(line);
                    }
                }
            }

            // Two separate passes write every row's first-column cell before any second-column
            // cell, so the output groups cells by column rather than by row.
            if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                foreach (DataRow row in data.Rows)
                {
                    Cell01 = row["Cell01"];
                    Cell03 = row["Cell03"];
                    if (Cell01 != null && Cell01 != DBNull.Value && Cell01.ToString() != "")
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        {
                            // Versions 2 and 3 swap in Cell03, but only for rows whose Cell01 has
                            // text.
                            Cell01 = Cell03.ToString();
                        }
                        line = Cell01.ToString().Replace("{0}", GetValue(row["gia_tri"], row["type02"]).ToString());
                        lst.Add(line);
                    }
                }

                foreach (DataRow row in data.Rows)
                {
                    Cell02 = row["Cell02"];
                    Cell04 = row["Cell04"];
                    if (Cell02 != null && Cell02 != DBNull.Value && Cell02.ToString() != "")
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                        {
                            // Versions 2 and 3 use Cell04, again only when Cell02 has text; the
                            // value written is luy_ke rather than gia_tri.
                            Cell02 = Cell04.ToString();
                        }
                        line = Cell02.ToString().Replace("{0}", GetValue(row["luy_ke"], row["type02"]).ToString());
                        lst.Add(line);
                    }
                }

            }

            lst.Add("</Cells>");
            lst.Add("</Section>");
            // Final signer section; its fixed cells depend on the same sParam tests as the first
            // section.
            lst.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lst.Add("<Cells>");
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                lst.Add("<Cell CellID=\"R_58\" CellID2=\"O_65\" Encode=\"1\" Value=\"\"/>");
                // The es-ES culture keeps the slash separator, so the text has the form dd/MM/yyyy
                // on any machine.
                lst.Add("<Cell CellID=\"R_60\" CellID2=\"R_58\" Encode=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                lst.Add("<Cell CellID=\"H_58\" CellID2=\"D_62\" Encode=\"1\" Value=\"\"/>");
                lst.Add("<Cell CellID=\"H_60\" CellID2=\"G_63\" Encode=\"1\" Value=\"\"/>");
                lst.Add("<Cell CellID=\"C_61\" CellID2=\"C_59\" Encode=\"1\" Value=\"1\"/>");
                lst.Add("<Cell CellID=\"F_61\" CellID2=\"F_59\" Encode=\"1\" Value=\"\"/>");
                lst.Add("<Cell CellID=\"I_61\" CellID2=\"I_59\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                lst.Add("<Cell CellID=\"R_58\" CellID2=\"O_67\" Encode=\"1\" Value=\"\"/>");
                lst.Add("<Cell CellID=\"R_60\" CellID2=\"R_60\" Encode=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                lst.Add("<Cell CellID=\"H_58\" CellID2=\"D_64\" Encode=\"1\" Value=\"\"/>");
                lst.Add("<Cell CellID=\"H_60\" CellID2=\"G_65\" Encode=\"1\" Value=\"\"/>");
                lst.Add("<Cell CellID=\"C_64\" CellID2=\"C_60\" Encode=\"1\" Value=\"1\"/>");
                lst.Add("<Cell CellID=\"F_64\" CellID2=\"F_60\" Encode=\"1\" Value=\"\"/>");
                lst.Add("<Cell CellID=\"I_64\" CellID2=\"I_60\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                // Same four signer cells as in Save_558, but with CellID and CellID2 one row
                // lower, e.g. H_58 and D_75 here against H_59 and D_76 there.
                lst.Add("<Cell CellID=\"H_58\" CellID2=\"D_75\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                lst.Add("<Cell CellID=\"R_58\" CellID2=\"N_78\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                lst.Add("<Cell CellID=\"H_60\" CellID2=\"G_76\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                lst.Add("<Cell CellID=\"R_60\" CellID2=\"R_71\" Encode=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
            {
                // Versions 2 and 3 use four signer cells with Path and Controltype at rows 139 to
                // 155; other versions use the short form with seven more cells.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    lst.Add("<Cell CellID=\"H_139\" CellID2=\"D_152\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    lst.Add("<Cell CellID=\"R_139\" CellID2=\"M_155\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    lst.Add("<Cell CellID=\"H_141\" CellID2=\"G_153\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    lst.Add("<Cell CellID=\"R_141\" CellID2=\"R_148\" Encode=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                }
                else
                {
                    lst.Add("<Cell CellID=\"D_68\" CellID2=\"D_80\" Encode=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"M_68\" CellID2=\"P_85\" Encode=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"D_70\" CellID2=\"F_81\" Encode=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"M_70\" CellID2=\"R_76\" Encode=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                    lst.Add("<Cell CellID=\"C_66\" CellID2=\"C_75\" Encode=\"1\" Value=\"1\"/>");
                    lst.Add("<Cell CellID=\"F_66\" CellID2=\"F_75\" Encode=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"I_66\" CellID2=\"I_75\" Encode=\"1\" Value=\"\"/>");
                    // Period cells as MM/yyyy: the start month comes from NgayTC.GetStartDate
                    // applied to StartUp.M_ngay_ct1, the end from StartUp.M_ngay_ct2.
                    lst.Add("<Cell CellID=\"M_66\" CellID2=\"M_75\" Encode=\"1\" Value=\"" + NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                    lst.Add("<Cell CellID=\"N_66\" CellID2=\"N_75\" Encode=\"1\" Value=\"" + StartUp.M_ngay_ct2.ToString("MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") || StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    lst.Add("<Cell CellID=\"H_58\" CellID2=\"D_66\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" Value=\"\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    lst.Add("<Cell CellID=\"R_58\" CellID2=\"O_69\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" Value=\"\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    lst.Add("<Cell CellID=\"H_60\" CellID2=\"G_67\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" Value=\"\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    lst.Add("<Cell CellID=\"R_60\" CellID2=\"R_62\" Encode=\"1\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    lst.Add("<Cell CellID=\"C_64\" CellID2=\"C_62\" Encode=\"1\" Path=\"PathC64\" Value=\"1\" />");
                    lst.Add("<Cell CellID=\"F_64\" CellID2=\"F_62\" Encode=\"1\" Path=\"PathF64\" Value=\"\" />");
                    lst.Add("<Cell CellID=\"I_64\" CellID2=\"I_62\" Encode=\"1\" Path=\"PathI64\" Value=\"\" />");
                    lst.Add("<Cell CellID=\"K_64\" CellID2=\"K_62\" Encode=\"1\" Path=\"PathK64\" Value=\"0\" />");
                }
                else
                {
                    // The short form keeps the same CellID and CellID2 pairs as the version 2 and
                    // 3 branch but drops Controltype and Path and adds Receive.
                    lst.Add("<Cell CellID=\"H_58\" CellID2=\"D_66\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"R_58\" CellID2=\"O_69\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"H_60\" CellID2=\"G_67\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"R_60\" CellID2=\"R_62\" Encode=\"1\" Receive=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                    lst.Add("<Cell CellID=\"C_64\" CellID2=\"C_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                    lst.Add("<Cell CellID=\"F_64\" CellID2=\"F_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"I_64\" CellID2=\"I_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    lst.Add("<Cell CellID=\"K_64\" CellID2=\"K_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                }
            }
            // Every branch ends with the same closing elements, so an sParam matching none of them
            // still closes all open elements, leaving an empty last section.
            lst.Add("</Cells>");
            lst.Add("</Section>");
            lst.Add("</Sections>");

            // Same staging and copy steps as Save_558, with errors logged and reported as false.
            try
            {
                File.WriteAllLines(temp_file, lst.ToArray());
                File.Copy(temp_file, fileName, true);

                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }

                // True only when the copy left a file at the target.
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Turns a row value into text for a cell. A type other than 1, including null or DBNull,
        /// gives an empty string so the cell is left blank.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            if (type == DBNull.Value || type == null || type.ToString().Trim() != "1")
                return "";

            // Once the row is marked to show a value, a missing, empty or whitespace value becomes
            // 0 rather than blank.
            if (value == DBNull.Value || value == null || value.ToString().Trim() == "")
                return "0";

            // Decimals are written with no decimal places and no group separators, e.g. 2500000.00
            // becomes 2500000.
            if (value is decimal)
                return ((decimal)value).ToString("0");

            // Other types are returned unchanged and turned into text by the caller's ToString,
            // which follows the current culture.
            return value;
        }
        
        #endregion
    }
}

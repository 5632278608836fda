/*
 * Writes a tax-form data file as XML-style text. Each file combines the prepared cell lines from a
 * DataTable with fixed header and footer cells. Those fixed cells are chosen by the form code in
 * StartUp.sParam and the version in StartUp.M_VERSION_HTKK. Save_558 and Save follow the same
 * path: ask before overwriting, build every line in a list, write it to a same-named file in the
 * Temp folder, then copy that file over the target. They differ only in the leading lines, the
 * Sections version and a few fixed cell values. Both use GetValue to turn each row's gia_tri into
 * the text that replaces "{0}" in the row's templates.
 */
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SysLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows;

namespace TNCNTK1_TT80
{
    /// <summary>
    /// Static holder for the two save routines and their value formatter; it keeps no fields and
    /// reads all its settings from StartUp.
    /// </summary>
    internal static class HTKK
    {
        #region Method

        /// <summary>
        /// Builds the file with an XML declaration and Sections version 5.6.0. It returns true only
        /// when the target exists after the copy, and false when the user declines to overwrite or
        /// when writing or copying throws. The table must have the columns Cell01, Cell02, Cell03,
        /// Cell04, gia_tri and type02, and StartUp.sParam must be at least seven characters long.
        /// Those reads run outside the try block, so their exceptions reach the caller instead of
        /// becoming a false result.
        /// </summary>
        public static bool Save_558(string fileName, DataTable data)
        {
            // The prompt only appears when the target already exists; MessageBoxResult.No is
            // passed as the last argument, and a No answer returns before anything is written,
            // leaving the existing file untouched.
            if (File.Exists(fileName) && JalroTra.ExMessageBox.Show(3105, StartupBase.SysObj,
                string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }

            // The content is first written to the Temp folder under the target's own file name, so
            // a target named x.xml in any folder is staged as x.xml in Temp, and only then copied
            // to the target.
            string str = Environment.GetEnvironmentVariable("Temp");
            FileInfo fileInfo = new FileInfo(fileName);
            string path = str + "\\" + fileInfo.Name;
            // A file left at the temp path by an earlier save is deleted first; this runs outside
            // the try, so a file that cannot be deleted throws to the caller.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // Each entry becomes one output line in Add order, so every Section and Cells element
            // opened below must be closed in the matching order.
            List<string> list = new List<string>();
            list.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            list.Add("<Sections Version=\"5.6.0\">");
            list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            list.Add("<Cells>");
            // The form is matched first by the 6th and 7th characters of sParam. For example,
            // "TNCN-05KK_TT80".Substring(5, 2) is "05", which is neither "02" nor "03", so that
            // code falls through to the exact trimmed names below. An sParam matching no branch
            // leaves this section with an empty Cells element.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                list.Add(
                    "<Cell CellID=\"I_8\" CellID2=\"H_37\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                list.Add(
                    "<Cell CellID=\"H_19\" CellID2=\"H_25\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                // Exact names are compared after Trim, while the Substring tests above use the
                // untrimmed string, so leading spaces in sParam would shift the two-character
                // check but not these comparisons.
                list.Add(
                    "<Cell CellID=\"I_8\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                list.Add(
                    "<Cell CellID=\"H_19\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
            {
                // For the 05QTT form, versions "2" and "3" (compared after trimming) get three
                // header cells carrying Path and HelpContextID attributes; any other version gets
                // the single plain cell in the else branch.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||
                    StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // In this method the name cell holds "QT định kỳ" and the code cell below
                    // holds "01"; Save writes a different name and "02" into the same two cells.
                    list.Add(
                        "<Cell CellID=\"H_5\" CellID2=\"AW_8\" Encode=\"1\" Value=\"QT định kỳ\" " +
                        "Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/C" +
                        "TieuTKhaiChinh/Header/ten_THQuyetToan\" MaxLen=\"\" MinValue=\"\" Max" +
                        "Value=\"\" HelpContextID=\"B910\" />");
                    list.Add(
                        "<Cell CellID=\"AG_5\" CellID2=\"AX_8\" Encode=\"1\" Value=\"01\" " +
                        "Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/" +
                        "CTieuTKhaiChinh/Header/ma_THQuyetToan\" MaxLen=\"\" MinValue=\"\" " +
                        "MaxValue=\"\" HelpContextID=\"B910\" />");
                    list.Add(
                        "<Cell CellID=\"Y_7\" CellID2=\"W_14\" Encode=\"1\" Value=\"False\" Control" +
                        "type=\"2\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiCh" +
                        "inh/Header/toChucCoQTTTheoUyQuyen\" MaxLen=\"\" MinValue=\"\" MaxValue=" +
                        "\"\" HelpContextID=\"B9104\" />");
                }
                else
                {
                    list.Add(
                        "<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"1\" Value=\"\"/>");
                }
            }
            // Closes the header section whichever branch ran, including the case where none did.
            list.Add("</Cells>");
            list.Add("</Section>");
            // Only the 06KK form gets this extra fixed section between the header and the data
            // rows, so its file has one more section than the other forms.
            if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                list.Add("<Cells>");
                list.Add(
                    "<Cell CellID=\"J_7\" CellID2=\"J_15\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"J_9\" CellID2=\"AB_14\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"F_11\" CellID2=\"F_17\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"F_13\" CellID2=\"F_18\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"S_13\" CellID2=\"P_18\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"F_15\" CellID2=\"F_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"K_15\" CellID2=\"M_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"S_15\" CellID2=\"S_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("</Cells>");
                list.Add("</Section>");
            }
            // Opens the data section; each row adds up to two lines, taken from its template
            // columns with "{0}" replaced by the row's formatted value.
            list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            list.Add("<Cells>");
            foreach (DataRow row in data.Rows)
            {
                // Cell02 is held in b rather than used directly because, in versions 2 and 3, b
                // may be switched to Cell03 before the second test.
                object b = row["Cell02"];
                object Cell01 = row["Cell01"];
                object Cell03 = row["Cell03"];
                object Cell04 = row["Cell04"];
                // A first line is written only when Cell01 is neither DBNull, null nor empty text.
                if (!(Cell01 is DBNull) && Cell01 != null
                                        && !(Cell01.ToString() == ""))
                {
                    // In versions 2 and 3 the second line comes from Cell03 instead of Cell02.
                    // When Cell01 is present, this swap happens before the test below, so that
                    // test then checks Cell03.
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||
                        StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        b = Cell03.ToString();
                    }
                    // String.Replace swaps every literal "{0}" and leaves any other braces alone.
                    // For example, a decimal gia_tri of 1500.4 with type02 "1" turns Value="{0}"
                    // into Value="1500"; when type02 is not "1" the placeholder becomes empty.
                    string str2 = Cell01.ToString().Replace("{0}",
                        GetValue(row["gia_tri"], row["type02"]).ToString());
                    list.Add(str2);
                }
                // When Cell01 was empty, this test checks the original Cell02, even in versions 2
                // and 3.
                if (!(b is DBNull) && b != null && !(b.ToString() == ""))
                {
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||
                        StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        // Reassigning b here covers the case where Cell01 was empty and b still
                        // held Cell02, so in versions 2 and 3 the line written is always taken
                        // from Cell03.
                        b = Cell03.ToString();
                        // A Cell03 text containing B9135 closes the current section and opens a
                        // new one just before this row's line. In versions 2 and 3, rows from that
                        // marker on therefore land in a separate section, and each further row
                        // with the marker starts another section.
                        if (b.ToString().Contains("B9135"))
                        {
                            list.Add("</Cells>");
                            list.Add("</Section>");
                            list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                            list.Add("<Cells>");
                        }
                    }
                    // The template text is copied as is apart from the placeholder, so each
                    // Cell01, Cell02 or Cell03 value must already be a complete Cell element line.
                    string str3 = b.ToString().Replace("{0}",
                        GetValue(row["gia_tri"], row["type02"]).ToString());
                    list.Add(str3);
                }
            }
            list.Add("</Cells>");
            list.Add("</Section>");
            
            // Opens the footer section of signer and date cells, chosen by the same sParam tests
            // and in the same order as the header section.
            list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            list.Add("<Cells>");
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                list.Add(
                    "<Cell CellID=\"R_58\" CellID2=\"O_65\" Encode=\"1\" Value=\"\"/>");
                // DateTime.Today is written as dd/MM/yyyy with the es-ES culture, whose date
                // separator is "/". Day and month therefore always have two digits: the 5th day of
                // the 3rd month gives 05/03 followed by the four-digit year.
                list.Add("<Cell CellID=\"R_60\" CellID2=\"R_58\" Encode=\"1\" Value=\"" +
                         DateTime.Today.ToString("dd/MM/yyyy",
                             new CultureInfo("es-ES", false)) + "\"/>");
                list.Add(
                    "<Cell CellID=\"H_58\" CellID2=\"D_62\" Encode=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"H_60\" CellID2=\"G_63\" Encode=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"C_61\" CellID2=\"C_59\" Encode=\"1\" Value=\"1\"/>");
                list.Add(
                    "<Cell CellID=\"F_61\" CellID2=\"F_59\" Encode=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"I_61\" CellID2=\"I_59\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                list.Add(
                    "<Cell CellID=\"R_58\" CellID2=\"O_67\" Encode=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"R_60\" CellID2=\"R_60\" Encode=\"1\" Value=\"" +
                         DateTime.Today.ToString("dd/MM/yyyy",
                             new CultureInfo("es-ES", false)) + "\"/>");
                list.Add(
                    "<Cell CellID=\"H_58\" CellID2=\"D_64\" Encode=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"H_60\" CellID2=\"G_65\" Encode=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"C_64\" CellID2=\"C_60\" Encode=\"1\" Value=\"1\"/>");
                list.Add(
                    "<Cell CellID=\"F_64\" CellID2=\"F_60\" Encode=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"I_64\" CellID2=\"I_60\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                list.Add("<Cell CellID=\"H_57\" CellID2=\"D_64\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"R_57\" CellID2=\"O_67\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"H_59\" CellID2=\"G_65\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"R_59\" CellID2=\"R_60\" Encode=\"1\" Receive=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                list.Add("<Cell CellID=\"C_63\" CellID2=\"C_61\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                list.Add("<Cell CellID=\"F_63\" CellID2=\"F_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"I_63\" CellID2=\"I_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"U_63\" CellID2=\"U_61\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
            {
                // Versions 2 and 3 of the 05QTT form write four cells with Path and StatusID
                // attributes, the last holding today's date. Other versions write the plainer set
                // in the else branch, which also fills a month range.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||
                    StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    list.Add(
                        "<Cell CellID=\"H_105\" CellID2=\"D_117\" Encode=\"1\" Value=\"\" Def" +
                        "aultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueD" +
                        "Tu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienD" +
                        "LyThue\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=" +
                        "\"\" />");
                    list.Add(
                        "<Cell CellID=\"R_105\" CellID2=\"N_121\" Encode=\"1\" Value=\"\" D" +
                        "efaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoTh" +
                        "ueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" Ma" +
                        "xLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    list.Add(
                        "<Cell CellID=\"H_107\" CellID2=\"G_118\" Encode=\"1\" Value=\"\" " +
                        "DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoT" +
                        "hueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchi" +
                        "HNghe\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"" +
                        "\" />");
                    list.Add(
                        "<Cell CellID=\"R_107\" CellID2=\"R_113\" Encode=\"1\" Value=\"" +
                        DateTime.Today.ToString("dd/MM/yyyy",
                            new CultureInfo("es-ES", false)) +
                        "\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"14\" Path" +
                        "=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" M" +
                        "axLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                }
                else
                {
                    list.Add(
                        "<Cell CellID=\"D_68\" CellID2=\"D_80\" Encode=\"1\" Value=\"\"/>");
                    list.Add(
                        "<Cell CellID=\"M_68\" CellID2=\"P_85\" Encode=\"1\" Value=\"\"/>");
                    list.Add(
                        "<Cell CellID=\"D_70\" CellID2=\"F_81\" Encode=\"1\" Value=\"\"/>");
                    list.Add("<Cell CellID=\"M_70\" CellID2=\"R_76\" Encode=\"1\" Value=\"" +
                             DateTime.Today.ToString("dd/MM/yyyy",
                                 new CultureInfo("es-ES", false)) + "\"/>");
                    list.Add("<Cell CellID=\"C_66\" CellID2=\"C_75\" Encode=\"1\" Value=\"1\"/>");
                    list.Add(
                        "<Cell CellID=\"F_66\" CellID2=\"F_75\" Encode=\"1\" Value=\"\"/>");
                    list.Add(
                        "<Cell CellID=\"I_66\" CellID2=\"I_75\" Encode=\"1\" Value=\"\"/>");
                    // The start month comes from NgayTC.GetStartDate applied to
                    // StartUp.M_ngay_ct1, and the end month from StartUp.M_ngay_ct2. Both are
                    // formatted as MM/yyyy, so only month and year reach the file.
                    list.Add(
                        "<Cell CellID=\"M_66\" CellID2=\"M_75\" Encode=\"1\" Value=\"" +
                        NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                    list.Add(
                        "<Cell CellID=\"N_66\" CellID2=\"N_75\" Encode=\"1\" Value=\"" +
                        StartUp.M_ngay_ct2.ToString("MM/yyyy", new CultureInfo("es-ES", false)) +
                        "\"/>");
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                list.Add(
                    "<Cell CellID=\"H_58\" CellID2=\"D_66\" Encode=\"1\" Receive=\"1\" Value" +
                    "=\"\"/>");
                list.Add(
                    "<Cell CellID=\"R_58\" CellID2=\"O_69\" Encode=\"1\" Receive=\"1\" Value" +
                    "=\"\"/>");
                list.Add(
                    "<Cell CellID=\"H_60\" CellID2=\"G_67\" Encode=\"1\" Receive=\"1\" Value" +
                    "=\"\"/>");
                list.Add("<Cell CellID=\"R_60\" CellID2=\"R_62\" Encode=\"1\" Receive=\"1\" Value=\"" +
                         DateTime.Today.ToString("dd/MM/yyyy",
                             new CultureInfo("es-ES", false)) + "\"/>");
                list.Add("<Cell CellID=\"C_64\" CellID2=\"C_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                list.Add("<Cell CellID=\"F_64\" CellID2=\"F_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"I_64\" CellID2=\"I_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"K_64\" CellID2=\"K_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            }
            // Closes the footer section and the root element; every branch above ends here, so the
            // Sections element is closed in all cases.
            list.Add("</Cells>");
            list.Add("</Section>");
            list.Add("</Sections>");
            // Only the write, copy and existence check sit in the try; any exception there is
            // passed to ErrorLog.CatchMessage and turned into a false result.
            try
            {
                // WriteAllLines without an encoding writes UTF-8 without a byte-order mark and
                // ends each entry with a line break. Copy with overwrite set to true then replaces
                // the target the user agreed to overwrite.
                File.WriteAllLines(path, list.ToArray());
                File.Copy(path, fileName, true);
                // Message 3110 is shown and false returned if the target is still missing after
                // the copy.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
                return false;
            }
        }

        /// <summary>
        /// Same steps as Save_558, but with different leading lines: a comment, a DOCTYPE pointing
        /// to Schema.dtd by a relative path, and Sections version 340 with no XML declaration. For
        /// 05QTT versions 2 and 3 it writes a different header name with code "02", and maps the
        /// R_105 footer cell to BL_177 instead of N_121. The same column and sParam-length
        /// preconditions apply, and failures outside the try reach the caller.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            if (File.Exists(fileName) && JalroTra.ExMessageBox.Show(3105, StartupBase.SysObj,
                string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }

            // Uses the same temp path scheme as Save_558, so both methods stage a given target
            // under the same temp file name.
            string str = Environment.GetEnvironmentVariable("Temp");
            FileInfo fileInfo = new FileInfo(fileName);
            string path = str + "\\" + fileInfo.Name;
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            List<string> list = new List<string>();
            // These two leading lines and version 340 take the place of the XML declaration and
            // version 5.6.0 that Save_558 writes.
            list.Add("<!-- Edited by TAS_CMC-->");
            list.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            list.Add("<Sections Version=\"340\">");
            list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            list.Add("<Cells>");
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                list.Add(
                    "<Cell CellID=\"I_8\" CellID2=\"H_37\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                list.Add(
                    "<Cell CellID=\"H_19\" CellID2=\"H_25\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                list.Add(
                    "<Cell CellID=\"I_8\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                list.Add(
                    "<Cell CellID=\"H_19\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||
                    StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    // The header name text here differs from Save_558, and the code cell below
                    // holds "02" rather than "01"; the third cell is the same in both.
                    list.Add(
                        "<Cell CellID=\"H_5\" CellID2=\"AW_8\" Encode=\"1\" Value=\"Tổ chức lại doa" +
                        "nh nghiệp\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiT" +
                        "hue/CTieuTKhaiChinh/Header/ten_THQuyetToan\" MaxLen=\"\" MinValue=\"\" Max" +
                        "Value=\"\" HelpContextID=\"B910\" />");
                    list.Add("<Cell CellID=\"AG_5\" CellID2=\"AX_8\" Encode=\"1\" Value=\"02\" Cont" +
                             "roltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTK" +
                             "haiChinh/Header/ma_THQuyetToan\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\"" +
                             " HelpContextID=\"B910\" />");
                    list.Add(
                        "<Cell CellID=\"Y_7\" CellID2=\"W_14\" Encode=\"1\" Value=\"False\" Controlt" +
                        "ype=\"2\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh" +
                        "/Header/toChucCoQTTTheoUyQuyen\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" H" +
                        "elpContextID=\"B9104\" />");
                }
                else
                {
                    list.Add(
                        "<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"1\" Value=\"\"/>");
                }
            }
            list.Add("</Cells>");
            list.Add("</Section>");
            // As in Save_558, only the 06KK form gets this extra fixed section before the data
            // rows.
            if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                list.Add("<Cells>");
                list.Add(
                    "<Cell CellID=\"J_7\" CellID2=\"J_15\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"J_9\" CellID2=\"AB_14\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"F_11\" CellID2=\"F_17\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"F_13\" CellID2=\"F_18\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"S_13\" CellID2=\"P_18\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"F_15\" CellID2=\"F_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"K_15\" CellID2=\"M_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"S_15\" CellID2=\"S_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("</Cells>");
                list.Add("</Section>");
            }
            list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            list.Add("<Cells>");
            // Row handling matches Save_558: the Cell01 line first, then the Cell02 line (Cell03
            // in versions 2 and 3), each with "{0}" replaced through GetValue, and a B9135 marker
            // in Cell03 starting a new section.
            foreach (DataRow row in data.Rows)
            {
                object b = row["Cell02"];
                object Cell01 = row["Cell01"];
                object Cell03 = row["Cell03"];
                object Cell04 = row["Cell04"];
                if (!(Cell01 is DBNull) && Cell01 != null && !(Cell01.ToString() == ""))
                {
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||
                        StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        b = Cell03.ToString();
                    }
                    string str2 = Cell01.ToString().Replace("{0}",
                        GetValue(row["gia_tri"], row["type02"]).ToString());
                    list.Add(str2);
                }
                // In versions 2 and 3 this test checks Cell03 when Cell01 was present and Cell02
                // otherwise, because the swap above only ran in the first case.
                if (!(b is DBNull) && b != null && !(b.ToString() == ""))
                {
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||
                        StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                    {
                        b = Cell03.ToString();
                        if (b.ToString().Contains("B9135"))
                        {
                            list.Add("</Cells>");
                            list.Add("</Section>");
                            list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                            list.Add("<Cells>");
                        }
                    }
                    string str3 = b.ToString().Replace("{0}",
                        GetValue(row["gia_tri"], row["type02"]).ToString());
                    list.Add(str3);
                }
            }
            list.Add("</Cells>");
            list.Add("</Section>");
            list.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            list.Add("<Cells>");
            // Footer choices follow the same order as the header: the "02" and "03" character
            // tests are checked before the exact form names.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                list.Add(
                    "<Cell CellID=\"R_58\" CellID2=\"O_65\" Encode=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"R_60\" CellID2=\"R_58\" Encode=\"1\" Value=\"" +
                         DateTime.Today.ToString("dd/MM/yyyy",
                             new CultureInfo("es-ES", false)) + "\"/>");
                list.Add(
                    "<Cell CellID=\"H_58\" CellID2=\"D_62\" Encode=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"H_60\" CellID2=\"G_63\" Encode=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"C_61\" CellID2=\"C_59\" Encode=\"1\" Value=\"1\"/>");
                list.Add(
                    "<Cell CellID=\"F_61\" CellID2=\"F_59\" Encode=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"I_61\" CellID2=\"I_59\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                list.Add(
                    "<Cell CellID=\"R_58\" CellID2=\"O_67\" Encode=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"R_60\" CellID2=\"R_60\" Encode=\"1\" Value=\"" +
                         DateTime.Today.ToString("dd/MM/yyyy",
                             new CultureInfo("es-ES", false)) + "\"/>");
                list.Add(
                    "<Cell CellID=\"H_58\" CellID2=\"D_64\" Encode=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"H_60\" CellID2=\"G_65\" Encode=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"C_64\" CellID2=\"C_60\" Encode=\"1\" Value=\"1\"/>");
                list.Add(
                    "<Cell CellID=\"F_64\" CellID2=\"F_60\" Encode=\"1\" Value=\"\"/>");
                list.Add(
                    "<Cell CellID=\"I_64\" CellID2=\"I_60\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT80"))
            {
                list.Add("<Cell CellID=\"H_57\" CellID2=\"D_64\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"R_57\" CellID2=\"O_67\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"H_59\" CellID2=\"G_65\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"R_59\" CellID2=\"R_60\" Encode=\"1\" Receive=\"1\" Value=\"" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                list.Add("<Cell CellID=\"C_63\" CellID2=\"C_61\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                list.Add("<Cell CellID=\"F_63\" CellID2=\"F_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"I_63\" CellID2=\"I_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"U_63\" CellID2=\"U_61\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT80"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2") ||
                    StartUp.M_VERSION_HTKK.Trim().Equals("3"))
                {
                    list.Add(
                        "<Cell CellID=\"H_105\" CellID2=\"D_117\" Encode=\"1\" Value=\"\" Def" +
                        "aultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueD" +
                        "Tu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienD" +
                        "LyThue\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=" +
                        "\"\" />");
                    // This signer cell maps to BL_177, where Save_558 uses N_121; the other three
                    // cells in this branch match Save_558.
                    list.Add(
                        "<Cell CellID=\"R_105\" CellID2=\"BL_177\" Encode=\"1\" Value=\"\" D" +
                        "efaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoTh" +
                        "ueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" Ma" +
                        "xLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    list.Add(
                        "<Cell CellID=\"H_107\" CellID2=\"G_118\" Encode=\"1\" Value=\"\" " +
                        "DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoT" +
                        "hueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchi" +
                        "HNghe\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"" +
                        "\" />");
                    list.Add(
                        "<Cell CellID=\"R_107\" CellID2=\"R_113\" Encode=\"1\" Value=\"" +
                        DateTime.Today.ToString("dd/MM/yyyy",
                            new CultureInfo("es-ES", false)) +
                        "\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"14\" Path" +
                        "=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" M" +
                        "axLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                }
                else
                {
                    list.Add(
                        "<Cell CellID=\"D_68\" CellID2=\"D_80\" Encode=\"1\" Value=\"\"/>");
                    list.Add(
                        "<Cell CellID=\"M_68\" CellID2=\"P_85\" Encode=\"1\" Value=\"\"/>");
                    list.Add(
                        "<Cell CellID=\"D_70\" CellID2=\"F_81\" Encode=\"1\" Value=\"\"/>");
                    list.Add("<Cell CellID=\"M_70\" CellID2=\"R_76\" Encode=\"1\" Value=\"" +
                             DateTime.Today.ToString("dd/MM/yyyy",
                                 new CultureInfo("es-ES", false)) + "\"/>");
                    list.Add("<Cell CellID=\"C_66\" CellID2=\"C_75\" Encode=\"1\" Value=\"1\"/>");
                    list.Add(
                        "<Cell CellID=\"F_66\" CellID2=\"F_75\" Encode=\"1\" Value=\"\"/>");
                    list.Add(
                        "<Cell CellID=\"I_66\" CellID2=\"I_75\" Encode=\"1\" Value=\"\"/>");
                    // Same month range as Save_558: start month from NgayTC.GetStartDate on
                    // M_ngay_ct1, end month from M_ngay_ct2, both as MM/yyyy.
                    list.Add(
                        "<Cell CellID=\"M_66\" CellID2=\"M_75\" Encode=\"1\" Value=\"" +
                        NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MM/yyyy", new CultureInfo("es-ES", false)) + "\"/>");
                    list.Add(
                        "<Cell CellID=\"N_66\" CellID2=\"N_75\" Encode=\"1\" Value=\"" +
                        StartUp.M_ngay_ct2.ToString("MM/yyyy", new CultureInfo("es-ES", false)) +
                        "\"/>");
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT80"))
            {
                list.Add(
                    "<Cell CellID=\"H_58\" CellID2=\"D_66\" Encode=\"1\" Receive=\"1\" Value" +
                    "=\"\"/>");
                list.Add(
                    "<Cell CellID=\"R_58\" CellID2=\"O_69\" Encode=\"1\" Receive=\"1\" Value" +
                    "=\"\"/>");
                list.Add(
                    "<Cell CellID=\"H_60\" CellID2=\"G_67\" Encode=\"1\" Receive=\"1\" Value" +
                    "=\"\"/>");
                list.Add("<Cell CellID=\"R_60\" CellID2=\"R_62\" Encode=\"1\" Receive=\"1\" Value=\"" +
                         DateTime.Today.ToString("dd/MM/yyyy",
                             new CultureInfo("es-ES", false)) + "\"/>");
                list.Add("<Cell CellID=\"C_64\" CellID2=\"C_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                list.Add("<Cell CellID=\"F_64\" CellID2=\"F_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"I_64\" CellID2=\"I_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                list.Add("<Cell CellID=\"K_64\" CellID2=\"K_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            }
            list.Add("</Cells>");
            list.Add("</Section>");
            list.Add("</Sections>");
            // Same write-then-copy step as Save_558, with the same true or false results and
            // exception logging.
            try
            {
                File.WriteAllLines(path, list.ToArray());
                File.Copy(path, fileName, true);
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
                return false;
            }
        }

        /// <summary>
        /// Turns a row's gia_tri into the text put in place of "{0}", using four rules in order. It
        /// returns empty text unless type02 trims to "1", and "0" when the value is DBNull, null or
        /// blank. A decimal is rounded to a whole number with format "0", so 1500.4 gives 1500. Any
        /// other value is returned unchanged, and the caller converts it with ToString.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            // type02 acts as a switch: any value other than "1", including DBNull, suppresses the
            // number entirely, so the template gets an empty value even when gia_tri holds a
            // number.
            if (type is DBNull || type == null || type.ToString().Trim() != "1")
            {
                return "";
            }
            // A blank value is written as "0", so when type02 is "1" the inserted value is never
            // empty.
            if (value is DBNull || value == null || value.ToString().Trim() == "")
            {
                return "0";
            }
            // Only decimal values are reformatted; integers, doubles and strings pass through, so
            // a double keeps its fractional digits and the current culture's ToString form.
            if (value is decimal)
            {
                return ((decimal)value).ToString("0");
            }
            return value;
        }

        #endregion
    }
}

/*
 * Writes the export as a hand-built XML document of Sections, Section, Cells and Cell elements.
 * Save first confirms overwriting an existing target, then builds the lines in order. First comes
 * a header section with form-specific fixed cells, then an extra section for the 06KK and 05QTT
 * forms only. Next is a data section with zero to two cells per table row, and last a closing
 * section with signer and date cells. Which cells appear depends on StartUp.sParam and
 * StartUp.M_VERSION_HTKK. The text is written to a same-named file in the temp folder and then
 * copied over the target; GetValue produces the text inserted into each row's cell templates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using JalroTra;
using SmErrorLib;

namespace TNCNTK1_TT92
{
    internal static class HTKK
    {
        /// <summary>
        /// Returns true only when the target exists after the copy. It returns false on a declined
        /// overwrite, on any exception, or when the file is missing after copying. data must have
        /// the columns Cell01 to Cell04, gia_tri and type02.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                // No is passed as the default result. A No answer returns false before any file is
                // touched.
                if (
                    ExMessageBox.Show(3105, StartupBase.SysObj,
                        string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return false;
            }

            // The temp folder comes from the Temp environment variable. The file is written there
            // first and only then copied to fileName.
            string tempDir = Environment.GetEnvironmentVariable("Temp");

            var tempPath = new FileInfo(fileName);

            string sourcePath = tempDir + @"\" + tempPath.Name;
            // Any same-named leftover in the temp folder is deleted first.
            if (File.Exists(sourcePath))
                File.Delete(sourcePath);

            var lines = new List<string>();
            lines.Add("<!-- Edited by TAS_CMC-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"340\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // The index 5-6 codes "02" and "03" are tested before the exact names, so those codes
            // win regardless of the rest of sParam. An sParam matching none of the tests gets an
            // empty Cells list here.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
                lines.Add("<Cell CellID=\"I_8\" CellID2=\"H_37\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
                lines.Add("<Cell CellID=\"H_19\" CellID2=\"H_25\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT92"))
                lines.Add("<Cell CellID=\"I_8\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT92"))
                lines.Add("<Cell CellID=\"H_19\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT92"))
            {
                // Version "2" cells carry Controltype, Path and StatusID attributes besides the
                // cell IDs. The other branch uses only CellID, CellID2, Encode and Value.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    lines.Add("<Cell CellID=\"D_10\" CellID2=\"\" Encode=\"1\" Controltype=\"26\" Value=\"0100727825\" Path=\"D10\" StatusID=\"0001\" />");
                    lines.Add("<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"0\" Controltype=\"26\" Value=\"\" Path=\"null_1\" StatusID=\"0001\" />");
                }
                else
                    lines.Add("<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"1\" Value=\"\"/>");
            }
            lines.Add("</Cells>");
            lines.Add("</Section>");
            // Only the 06KK and 05QTT forms get this middle section. For other forms the data
            // section follows the header directly.
            if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT92"))
            {
                lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                lines.Add("<Cells>");
                lines.Add("<Cell CellID=\"J_7\" CellID2=\"J_15\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"J_9\" CellID2=\"AB_14\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"F_11\" CellID2=\"F_17\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"F_13\" CellID2=\"F_18\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"S_13\" CellID2=\"P_18\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"F_15\" CellID2=\"F_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"K_15\" CellID2=\"M_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"S_15\" CellID2=\"S_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("</Cells>");
                lines.Add("</Section>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT92"))
            {
                lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                lines.Add("<Cells>");
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    lines.Add("<Cell CellID=\"D_4\" CellID2=\"L_24\" Encode=\"1\" Controltype=\"2\" Value=\"False\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/dnCDoiLHinhHoacHNhat\" StatusID=\"0001\" />");
                    lines.Add("<Cell CellID=\"D_6\" CellID2=\"M_24\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/lyDo\" StatusID=\"0001\" />");
                }
                else
                {
                lines.Add("<Cell CellID=\"D_4\" CellID2=\"L_24\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"D_6\" CellID2=\"M_24\" Encode=\"1\" Value=\"\"/>");
                }
                lines.Add("</Cells>");
                lines.Add("</Section>");
            }
            // The data section is always written. When data has no rows it holds an empty Cells
            // element.
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            object cellID01, cellID02, pathID01, pathID02;
            foreach (DataRow dr in data.Rows)
            {
                // The column names and variables are crossed: cellID01 holds Cell02 and cellID02
                // holds Cell01. As a result, the Cell01 template is emitted before the Cell02
                // template for each row.
                cellID01 = dr["Cell02"];
                cellID02 = dr["Cell01"];
                pathID01 = dr["Cell03"];
                pathID02 = dr["Cell04"];

                // Each template's "{0}" is replaced by GetValue's text. For example, Value=\"{0}\"
                // with type02 "1" and gia_tri 1234.6m gives Value=\"1235\". A type02 other than
                // "1" leaves Value empty.
                if (!(cellID02 is DBNull) && cellID02 != null && cellID02.ToString() != "")
                {
                    // Under version "2", cellID01 is swapped for the Cell03 text here, so the
                    // second cell below is built from Cell03 rather than Cell02.
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2")) cellID01 = pathID01.ToString();
                    string val = cellID02.ToString().Replace("{0}", GetValue(dr["gia_tri"], dr["type02"]).ToString());
                    lines.Add(val);
                }
                // When Cell01 was present under version "2", this test runs on the Cell03 text. A
                // DBNull Cell03 becomes an empty string, and no second cell is added.
                if (!(cellID01 is DBNull) && cellID01 != null && cellID01.ToString() != "")
                {
                    // This covers the case where Cell01 was empty: the test above ran on Cell02,
                    // but the line written is the Cell03 template, even when that text is empty.
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2")) cellID01 = pathID01.ToString();
                    string val = cellID01.ToString().Replace("{0}", GetValue(dr["gia_tri"], dr["type02"]).ToString());
                    lines.Add(val);
                }
            }
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // The closing section holds signer, agent and today's date cells, chosen by the same
            // form tests as the header. Dates use the dd/MM/yyyy pattern under es-ES, whose date
            // separator is "/". The written format therefore does not depend on the user's
            // regional settings.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                lines.Add("<Cell CellID=\"R_58\" CellID2=\"O_65\" Encode=\"1\" Value=\"\"/>");
                lines.Add(string.Format("<Cell CellID=\"R_60\" CellID2=\"R_58\" Encode=\"1\" Value=\"{0}\"/>",
                    DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                lines.Add("<Cell CellID=\"H_58\" CellID2=\"D_62\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"H_60\" CellID2=\"G_63\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"C_61\" CellID2=\"C_59\" Encode=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"F_61\" CellID2=\"F_59\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"I_61\" CellID2=\"I_59\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                lines.Add("<Cell CellID=\"R_58\" CellID2=\"O_67\" Encode=\"1\" Value=\"\"/>");
                lines.Add(string.Format("<Cell CellID=\"R_60\" CellID2=\"R_60\" Encode=\"1\" Value=\"{0}\"/>",
                    DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                lines.Add("<Cell CellID=\"H_58\" CellID2=\"D_64\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"H_60\" CellID2=\"G_65\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"C_64\" CellID2=\"C_60\" Encode=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"F_64\" CellID2=\"F_60\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"I_64\" CellID2=\"I_60\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT92"))
            {
                lines.Add("<Cell CellID=\"H_57\" CellID2=\"D_64\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"R_57\" CellID2=\"O_67\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"H_59\" CellID2=\"G_65\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add(string.Format("<Cell CellID=\"R_59\" CellID2=\"R_60\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>",
                    DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                lines.Add("<Cell CellID=\"C_63\" CellID2=\"C_61\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"F_63\" CellID2=\"F_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"I_63\" CellID2=\"I_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"U_63\" CellID2=\"U_61\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT92"))
            {
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    lines.Add("<Cell CellID=\"D_68\" CellID2=\"D_80\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" StatusID=\"0002\" />");
                    lines.Add("<Cell CellID=\"M_68\" CellID2=\"P_85\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" StatusID=\"0002\" />");
                    lines.Add("<Cell CellID=\"D_70\" CellID2=\"F_81\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" StatusID=\"0002\" />");
                    lines.Add(string.Format("<Cell CellID=\"M_70\" CellID2=\"R_76\" Encode=\"1\" Controltype=\"14\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" StatusID=\"0001\" />",
                    DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                    lines.Add("<Cell CellID=\"C_66\" CellID2=\"C_75\" Encode=\"1\" Controltype=\"0\" Value=\"1\" Path=\"C66\" />");
                lines.Add("<Cell CellID=\"F_66\" CellID2=\"F_75\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"F66\" />");
                lines.Add("<Cell CellID=\"I_66\" CellID2=\"I_75\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"I66\" />");
                    // The period cells hold the MM/yyyy of GetStartDate(M_ngay_ct1) and of
                    // M_ngay_ct2. These are the same two values the dialog uses in this form's
                    // file name.
                    lines.Add(string.Format("<Cell CellID=\"M_66\" CellID2=\"M_75\" Encode=\"1\" Controltype=\"0\" Value=\"{0}\" Path=\"M66\" />", LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MM/yyyy", new CultureInfo("es-ES", false))));
                    lines.Add(string.Format("<Cell CellID=\"N_66\" CellID2=\"N_75\" Encode=\"1\" Controltype=\"0\" Value=\"{0}\" Path=\"N66\" />", StartUp.M_ngay_ct2.ToString("MM/yyyy", new CultureInfo("es-ES", false))));
                }
                else
                {
                    lines.Add("<Cell CellID=\"D_68\" CellID2=\"D_80\" Encode=\"1\" Value=\"\"/>");
                    lines.Add("<Cell CellID=\"M_68\" CellID2=\"P_85\" Encode=\"1\" Value=\"\"/>");
                    lines.Add("<Cell CellID=\"D_70\" CellID2=\"F_81\" Encode=\"1\" Value=\"\"/>");
                    lines.Add(string.Format("<Cell CellID=\"M_70\" CellID2=\"R_76\" Encode=\"1\" Value=\"{0}\"/>",
                    DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                    lines.Add("<Cell CellID=\"C_66\" CellID2=\"C_75\" Encode=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"F_66\" CellID2=\"F_75\" Encode=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"I_66\" CellID2=\"I_75\" Encode=\"1\" Value=\"\"/>");
                    lines.Add(string.Format("<Cell CellID=\"M_66\" CellID2=\"M_75\" Encode=\"1\" Value=\"{0}\"/>", LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MM/yyyy", new CultureInfo("es-ES", false))));
                    lines.Add(string.Format("<Cell CellID=\"N_66\" CellID2=\"N_75\" Encode=\"1\" Value=\"{0}\"/>", StartUp.M_ngay_ct2.ToString("MM/yyyy", new CultureInfo("es-ES", false))));
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT92"))
            {
                lines.Add("<Cell CellID=\"H_58\" CellID2=\"D_66\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"R_58\" CellID2=\"O_69\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"H_60\" CellID2=\"G_67\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add(string.Format("<Cell CellID=\"R_60\" CellID2=\"R_62\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>",
                    DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                lines.Add("<Cell CellID=\"C_64\" CellID2=\"C_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                lines.Add("<Cell CellID=\"F_64\" CellID2=\"F_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"I_64\" CellID2=\"I_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lines.Add("<Cell CellID=\"K_64\" CellID2=\"K_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            }
            // Every branch ends with the data and closing sections. An unmatched sParam therefore
            // still produces a balanced element structure with empty Cells lists.
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");

            try
            {
                // WriteAllLines with Encoding.UTF8 writes a byte-order mark before the first line.
                // A failure while writing throws before the existing target is deleted.
                File.WriteAllLines(sourcePath, lines.ToArray(), Encoding.UTF8);

                // File.Copy without the overwrite flag throws if the target exists, so the old
                // file is removed first. The user has already agreed to this at the prompt above.
                if (File.Exists(fileName))
                    File.Delete(fileName);

                File.Copy(sourcePath, fileName);
                // A missing target after the copy shows message 3110 and yields false instead of
                // true.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception exc)
            {
                // Any exception from writing, deleting or copying is logged and turned into false,
                // which leaves the calling dialog open.
                ErrorLog.CatchMessage(exc);
                return false;
            }
        }

        /// <summary>
        /// Turns a row value into cell text according to the type flag. A type other than "1" gives
        /// "", whether it is null, DBNull or any other text. A blank value with type "1" gives "0".
        /// A decimal gives its rounded whole-number form, and anything else is returned as is for
        /// the caller's ToString.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            // Debug.WriteLine is compiled only into builds with DEBUG defined, so this trace is
            // absent from release builds.
            Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));

            if (type is DBNull || type == null || type.ToString().Trim() != "1") return "";
            if (value is DBNull || value == null || value.ToString().Trim() == "") return "0";
            // The "0" custom format drops the fraction with rounding, so 1234.6m gives "1235" and
            // 12.00m gives "12". Values of other types keep their own ToString form.
            if (value is decimal) return ((decimal) value).ToString("0");

            return value;
        }
    }
}

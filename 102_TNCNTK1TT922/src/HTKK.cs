/*
 * Writes a tax-form data file as XML-like text lines, all built as strings in one list. The
 * structure is a header Sections element and a first Section whose cell depends on the form code
 * in StartUp.sParam. An optional Section follows for the TNCN-06KK_TT92 and TNCN-05QTT_TT92 forms.
 * Next comes a Section built from the rows of the supplied DataTable, then a closing Section with
 * signer, date and period cells. Most cells come in two variants, chosen by whether
 * StartUp.M_VERSION_HTKK is "2". The lines go to a temp file that is then copied over the target
 * path, and GetValue turns each row's raw value into the text put into that row's templates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using JalroTra;

namespace TNCNTK1_TT92_2
{
    static class HTKK
    {
        /// <summary>
        /// Returns true only when the target file exists after the copy. It returns false if the
        /// user declines to overwrite, if the copy leaves no file, or if any exception is thrown
        /// while writing or copying.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            // The prompt defaults to No, so dismissing it without choosing Yes leaves the existing
            // file untouched and ends the save.
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;

            // The temp file keeps the target's file name, so saving "C:\out\a.xml" writes
            // "%Temp%\a.xml" first. Any older file with that name in Temp is deleted before the
            // write.
            var tempPath = Environment.GetEnvironmentVariable("Temp");
            var fi = new FileInfo(fileName);
            var tempFile = tempPath + @"\" + fi.Name;
            if (File.Exists(tempFile)) File.Delete(tempFile);

            // Each entry becomes one line of the output file, in the order it is added here.
            var data2 = new List<string>();
            data2.Add("<!-- Edited by OBLATRO-->");
            data2.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            data2.Add("<Sections Version=\"340\">");
            data2.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            data2.Add("<Cells>");
            // sParam needs at least 7 characters, or Substring(5, 2) throws before any form-name
            // test runs. The two-character code at position 5 is tested before the full-name
            // matches, so it takes priority. A form code that matches none of the branches leaves
            // this Cells element empty.
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
                data2.Add("<Cell CellID=\"I_8\" CellID2=\"H_37\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
                data2.Add("<Cell CellID=\"H_19\" CellID2=\"H_25\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT92"))
                data2.Add("<Cell CellID=\"I_8\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT92"))
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    data2.Add("<Cell CellID=\"H_19\" CellID2=\"H_26\" Encode=\"1\" Controltype=\"26\" Path=\"PathH19\" Value=\"\" MaxLen=\"14\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                else
                    data2.Add("<Cell CellID=\"H_19\" CellID2=\"H_26\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT92"))
            {
                // Version "2" of the 05QTT header adds a D_10 cell with a fixed Value and uses
                // Encode="0" on the D_20 cell. The other version writes only D_20 with Encode="1".
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    data2.Add("<Cell CellID=\"D_10\" CellID2=\"\" Encode=\"1\" Value=\"0100727825\" Controltype=\"26\"/>");
                    data2.Add("<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"0\" Value=\"\" Controltype=\"26\"/>");
                }
                else
                    data2.Add("<Cell CellID=\"D_20\" CellID2=\"U_22\" Encode=\"1\" Value=\"\"/>");
            }
            data2.Add("</Cells>");
            data2.Add("</Section>");

            // Only these two forms get a second Section. Every other form code goes straight to
            // the data Section, which shifts the position of every later Section.
            if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT92"))
            {
                // In the version "2" variant the cells carry Controltype, Path, MaxLen and
                // HelpContextID attributes in place of the Receive flag used by the other variant.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    data2.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    data2.Add("<Cells>");
                    data2.Add("<Cell CellID=\"J_7\" CellID2=\"J_15\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct12\" Value=\"\" MaxLen=\"100\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"34112\" />");
                    data2.Add("<Cell CellID=\"J_9\" CellID2=\"AB_14\" Encode=\"1\" Controltype=\"26\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct13\" Value=\"\" MaxLen=\"14\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"34113\" />");
                    data2.Add("<Cell CellID=\"F_11\" CellID2=\"F_17\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct14\" Value=\"\" MaxLen=\"75\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"34114\" />");
                    data2.Add("<Cell CellID=\"F_13\" CellID2=\"F_18\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct15_ten\" Value=\"\" MaxLen=\"60\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"34115\" />");
                    data2.Add("<Cell CellID=\"S_13\" CellID2=\"P_18\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct16_ten\" Value=\"\" MaxLen=\"60\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"34116\" />");
                    data2.Add("<Cell CellID=\"F_15\" CellID2=\"F_19\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct17\" Value=\"\" MaxLen=\"20\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"34117\" />");
                    data2.Add("<Cell CellID=\"K_15\" CellID2=\"M_19\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct18\" Value=\"\" MaxLen=\"20\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"34118\" />");
                    data2.Add("<Cell CellID=\"S_15\" CellID2=\"S_19\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct19\" Value=\"\" MaxLen=\"60\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"34119\" />");
                    data2.Add("</Cells>");
                    data2.Add("</Section>");
                }
                else
                {
                    data2.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                    data2.Add("<Cells>");
                    data2.Add("<Cell CellID=\"J_7\" CellID2=\"J_15\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"J_9\" CellID2=\"AB_14\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"F_11\" CellID2=\"F_17\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"F_13\" CellID2=\"F_18\" Encode=\"1\" Receive=\"0\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"S_13\" CellID2=\"P_18\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"F_15\" CellID2=\"F_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"K_15\" CellID2=\"M_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"S_15\" CellID2=\"S_19\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("</Cells>");
                    data2.Add("</Section>");
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT92"))
            {
                data2.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
                data2.Add("<Cells>");
                // In version "2", D_4 gets Value "False" with Controltype "2". In the other
                // variant both cells have empty values.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    data2.Add("<Cell CellID=\"D_4\" CellID2=\"L_24\" Encode=\"1\" Value=\"False\" Controltype=\"2\"/>");
                    data2.Add("<Cell CellID=\"D_6\" CellID2=\"M_24\" Encode=\"1\" Value=\"\" Controltype=\"0\"/>");
                }
                else
                {
                    data2.Add("<Cell CellID=\"D_4\" CellID2=\"L_24\" Encode=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"D_6\" CellID2=\"M_24\" Encode=\"1\" Value=\"\"/>");
                }
                data2.Add("</Cells>");
                data2.Add("</Section>");
            }

            // The cells of this Section come from the DataTable rows. Cell01 and Cell02 hold line
            // templates, Cell03 and Cell04 hold the version "2" replacements, and "{0}" in a
            // template is replaced by the formatted gia_tri value.
            data2.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            data2.Add("<Cells>");
            object tagetCell;
            object tagetCellVal;
            object tagetCellMultiple;
            object tagetCellColumn;
            string val;
            // Every row must have the columns Cell01 to Cell04, gia_tri and type02, or the DataRow
            // indexer throws and the exception leaves Save uncaught. A row can add zero, one or
            // two lines.
            foreach (DataRow dr in data.Rows)
            {
                tagetCell = dr["Cell02"];
                tagetCellVal = dr["Cell01"];
                tagetCellMultiple = dr["Cell03"];
                tagetCellColumn = dr["Cell04"];

                // For every form except TNCN-06KK_TT92, the version "2" templates both come from
                // Cell03, and Cell04 is not used.
                if (!StartUp.sParam.Trim().Equals("TNCN-06KK_TT92"))
                {
                    if (!(tagetCellVal is DBNull) && tagetCellVal != null && tagetCellVal.ToString() != "")
                    {
                        // In version "2" this reassigns tagetCell, not tagetCellVal. The line
                        // written just below still uses Cell01, and the emptiness test in the next
                        // block then sees this Cell03-based text instead of Cell02.
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                            tagetCell = tagetCellMultiple.ToString().Replace("Encode=\"1\"", "Controltype=\"16\" Encode=\"1\"");
                        // Example: a template with Value="{0}", gia_tri 1500.4m and type02 "1"
                        // becomes Value="1500". If type02 is not "1", the placeholder is replaced
                        // with an empty string.
                        val = tagetCellVal.ToString().Replace("{0}", GetValue(dr["gia_tri"], dr["type02"]).ToString());
                        data2.Add(val);
                    }
                    if (!(tagetCell is DBNull) && tagetCell != null && tagetCell.ToString() != "")
                    {
                        // In version "2" the second line written for the row is the unmodified
                        // Cell03 text, without the Controltype insertion.
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                            tagetCell = tagetCellMultiple.ToString();
                        val = tagetCell.ToString().Replace("{0}", GetValue(dr["gia_tri"], dr["type02"]).ToString());
                        data2.Add(val);
                    }

                }
                else
                {
                    // For TNCN-06KK_TT92, version "2" swaps Cell01 for Cell03 and Cell02 for
                    // Cell04. Each swap happens only when the original column is non-empty, so the
                    // emptiness tests still decide whether a line is written.
                    if (!(tagetCellVal is DBNull) && tagetCellVal != null && tagetCellVal.ToString() != "")
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                            tagetCellVal = tagetCellMultiple.ToString();
                        val = tagetCellVal.ToString().Replace("{0}", GetValue(dr["gia_tri"], dr["type02"]).ToString());
                        data2.Add(val);
                    }
                    if (!(tagetCell is DBNull) && tagetCell != null && tagetCell.ToString() != "")
                    {
                        if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                            tagetCell = tagetCellColumn.ToString();
                        val = tagetCell.ToString().Replace("{0}", GetValue(dr["gia_tri"], dr["type02"]).ToString());
                        data2.Add(val);
                    }

                }
            }
            data2.Add("</Cells>");
            data2.Add("</Section>");

            // The closing Section holds signer, agent, signing-date and flag cells, whose cell IDs
            // differ for each form code.
            data2.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            data2.Add("<Cells>");
            if (StartUp.sParam.Substring(5, 2).Equals("02"))
            {
                data2.Add("<Cell CellID=\"R_58\" CellID2=\"O_65\" Encode=\"1\" Value=\"\"/>");
                // The es-ES culture is fixed, so the "/" in the pattern prints as that culture's
                // date separator instead of the machine's. For 5 March 2024 the value is
                // "05/03/2024".
                data2.Add(string.Format("<Cell CellID=\"R_60\" CellID2=\"R_58\" Encode=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                data2.Add("<Cell CellID=\"H_58\" CellID2=\"D_62\" Encode=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"H_60\" CellID2=\"G_63\" Encode=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"C_61\" CellID2=\"C_59\" Encode=\"1\" Value=\"1\"/>");
                data2.Add("<Cell CellID=\"F_61\" CellID2=\"F_59\" Encode=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"I_61\" CellID2=\"I_59\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Substring(5, 2).Equals("03"))
            {
                data2.Add("<Cell CellID=\"R_58\" CellID2=\"O_67\" Encode=\"1\" Value=\"\"/>");
                data2.Add(string.Format("<Cell CellID=\"R_60\" CellID2=\"R_60\" Encode=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                data2.Add("<Cell CellID=\"H_58\" CellID2=\"D_64\" Encode=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"H_60\" CellID2=\"G_65\" Encode=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"C_64\" CellID2=\"C_60\" Encode=\"1\" Value=\"1\"/>");
                data2.Add("<Cell CellID=\"F_64\" CellID2=\"F_60\" Encode=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"I_64\" CellID2=\"I_60\" Encode=\"1\" Value=\"\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05KK_TT92"))
            {
                // The 05KK variant has an extra U_63 cell with Value "1" and uses Receive="1" on
                // every cell.
                data2.Add("<Cell CellID=\"H_57\" CellID2=\"D_64\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"R_57\" CellID2=\"O_67\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"H_59\" CellID2=\"G_65\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                data2.Add(string.Format("<Cell CellID=\"R_59\" CellID2=\"R_60\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                data2.Add("<Cell CellID=\"C_63\" CellID2=\"C_61\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                data2.Add("<Cell CellID=\"F_63\" CellID2=\"F_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"I_63\" CellID2=\"I_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                data2.Add("<Cell CellID=\"U_63\" CellID2=\"U_61\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-05QTT_TT92"))
            {
                // For 05QTT, M_66 and N_66 carry the period as "MM/yyyy". The start comes from
                // LorlaNor.NgayTC.GetStartDate applied to M_ngay_ct1, and the end comes from
                // M_ngay_ct2 directly.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    data2.Add("<Cell CellID=\"D_68\" CellID2=\"D_80\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" StatusID=\"0002\" />");
                    data2.Add("<Cell CellID=\"M_68\" CellID2=\"P_85\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" StatusID=\"0002\" />");
                    data2.Add("<Cell CellID=\"D_70\" CellID2=\"F_81\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" StatusID=\"0002\" />");
                    data2.Add(string.Format("<Cell CellID=\"M_70\" CellID2=\"R_76\" Encode=\"1\" Controltype=\"14\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" StatusID=\"0001\" />", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                    data2.Add("<Cell CellID=\"C_66\" CellID2=\"C_75\" Encode=\"1\" Controltype=\"0\" Value=\"1\" Path=\"C66\" />");
                    data2.Add("<Cell CellID=\"F_66\" CellID2=\"F_75\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"F66\" />");
                    data2.Add("<Cell CellID=\"I_66\" CellID2=\"I_75\" Encode=\"1\" Controltype=\"0\" Value=\"\" Path=\"I66\" />");
                    data2.Add(string.Format("<Cell CellID=\"M_66\" CellID2=\"M_75\" Encode=\"1\" Controltype=\"0\" Value=\"{0}\" Path=\"M66\" />", LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                    data2.Add(string.Format("<Cell CellID=\"N_66\" CellID2=\"N_75\" Encode=\"1\" Controltype=\"0\" Value=\"{0}\" Path=\"N66\" />", StartUp.M_ngay_ct2.ToString("MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                }
                else
                {
                    data2.Add("<Cell CellID=\"D_68\" CellID2=\"D_80\" Encode=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"M_68\" CellID2=\"P_85\" Encode=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"D_70\" CellID2=\"F_81\" Encode=\"1\" Value=\"\"/>");
                    data2.Add(string.Format("<Cell CellID=\"M_70\" CellID2=\"R_76\" Encode=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                    data2.Add("<Cell CellID=\"C_66\" CellID2=\"C_75\" Encode=\"1\" Value=\"1\"/>");
                    data2.Add("<Cell CellID=\"F_66\" CellID2=\"F_75\" Encode=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"I_66\" CellID2=\"I_75\" Encode=\"1\" Value=\"\"/>");
                    data2.Add(string.Format("<Cell CellID=\"M_66\" CellID2=\"M_75\" Encode=\"1\" Value=\"{0}\"/>", LorlaNor.NgayTC.GetStartDate(StartUp.M_ngay_ct1).ToString("MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                    data2.Add(string.Format("<Cell CellID=\"N_66\" CellID2=\"N_75\" Encode=\"1\" Value=\"{0}\"/>", StartUp.M_ngay_ct2.ToString("MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                }
            }
            else if (StartUp.sParam.Trim().Equals("TNCN-06KK_TT92"))
            {
                // For 06KK, the K_64 cell has Value "0" in version "2" and "1" in the other
                // variant.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                {
                    data2.Add("<Cell CellID=\"H_58\" CellID2=\"D_66\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" Value=\"\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    data2.Add("<Cell CellID=\"R_58\" CellID2=\"O_69\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" Value=\"\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    data2.Add("<Cell CellID=\"H_60\" CellID2=\"G_67\" Encode=\"1\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" Value=\"\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                    data2.Add(string.Format("<Cell CellID=\"R_60\" CellID2=\"R_62\" Encode=\"1\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" Value=\"{0}\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                    data2.Add("<Cell CellID=\"C_64\" CellID2=\"C_62\" Encode=\"1\" Path=\"PathC64\" Value=\"1\" />");
                    data2.Add("<Cell CellID=\"F_64\" CellID2=\"F_62\" Encode=\"1\" Path=\"PathF64\" Value=\"\" />");
                    data2.Add("<Cell CellID=\"I_64\" CellID2=\"I_62\" Encode=\"1\" Path=\"PathI64\" Value=\"\" />");
                    data2.Add("<Cell CellID=\"K_64\" CellID2=\"K_62\" Encode=\"1\" Path=\"PathK64\" Value=\"0\" />");
                }
                else
                {
                    data2.Add("<Cell CellID=\"H_58\" CellID2=\"D_66\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"R_58\" CellID2=\"O_69\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"H_60\" CellID2=\"G_67\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add(string.Format("<Cell CellID=\"R_60\" CellID2=\"R_62\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                    data2.Add("<Cell CellID=\"C_64\" CellID2=\"C_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                    data2.Add("<Cell CellID=\"F_64\" CellID2=\"F_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"I_64\" CellID2=\"I_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                    data2.Add("<Cell CellID=\"K_64\" CellID2=\"K_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                }
            }
            data2.Add("</Cells>");
            data2.Add("</Section>");
            data2.Add("</Sections>");
            // The steps from the write to the existence check share one try. A failure at any of
            // them is logged and returns false, and the target may already be deleted by then.
            try
            {
                // Encoding.UTF8 writes a byte-order mark at the start of the file, ahead of the
                // comment line.
                File.WriteAllLines(tempFile, data2.ToArray(), System.Text.Encoding.UTF8);

                // File.Copy without overwrite throws if the destination exists, so the old target
                // is deleted first. The user's consent was already given at the prompt.
                if (File.Exists(fileName))
                    File.Delete(fileName);

                File.Copy(tempFile, fileName);

                // This check reports a missing file after the copy. It shows an information box
                // and returns false.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                // The exception goes to the shared error log and no message box is shown, so
                // callers learn of the failure only from the false return.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Formats a row's value for substitution into a template. The type must be the text "1"
        /// after trimming, or the result is an empty string. With type "1", a null, DBNull or blank
        /// value gives "0", and a decimal is rounded to a whole number, so 12.6m gives "13". Any
        /// other value is returned as is and rendered by its own ToString in the caller.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            // Debug.WriteLine is compiled only when the DEBUG symbol is defined, so release builds
            // skip this trace.
            System.Diagnostics.Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            if (type is DBNull || type == null || type.ToString().Trim() != "1")
                return "";
            else if (value is DBNull || value == null || value.ToString().Trim() == "")
                return "0";
            else if (value is decimal)
                return ((decimal)value).ToString("0");
            else
                return value;
        }
    }
}

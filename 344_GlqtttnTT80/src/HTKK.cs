/*
 * Builds a tax declaration as XML text from a DataTable and saves it to a path the user chose.
 * Save asks before overwriting an existing file and then picks one of three builders by a numeric
 * type. Each builder adds fixed markup and system-variable flags, plus one cell per data row, to a
 * list of lines. Some builders also switch between two cell layouts, depending on whether
 * StartUp.M_VERSION_HTKK is "2". Each builder then writes the lines to a file in the Temp folder.
 * A generated batch file copies that file to the target, and the result is judged by the batch
 * exit code and whether the target exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using JalroTra;

namespace GlqtttnTT80
{
    /// <summary>
    /// Stateless helper: the only state read is static settings on StartUp and StartupBase, and the
    /// Temp folder shared by every save.
    /// </summary>
    internal static class HTKK
    {
        /// <summary>
        /// Returns true only when the chosen builder reports a completed copy, or when type matches
        /// no builder. It returns false when the user declines to overwrite or when building,
        /// writing or copying fails.
        /// </summary>
        public static bool Save(string fileName, DataTable data, int type)
        {
            if (File.Exists(fileName))
            {
                // Returns false as soon as the user answers No; the default button is No, so
                // accepting the prompt without choosing also keeps the existing file.
                if (
                    ExMessageBox.Show(1515, StartUp.SysObj,
                        string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }
            // Type 0 selects the main declaration, 1 selects the appendix built from rows only,
            // and 2 selects the third layout.
            switch (type)
            {
                case 0:
                    return QTTTN2XML(data, fileName);
                case 1:
                    return Phu_LucQTTTN2XML(data, fileName);
                case 2:
                    return QTTTN_TT2XML(data, fileName);

                // Any other type writes nothing and still reports success, so callers cannot tell
                // it apart from a saved file.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Produces the text that replaces "{0}" in a row's cell template, using type to decide
        /// whether the row carries an amount at all.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            // Only a type01 of "1", ignoring surrounding spaces, passes this check. For example, "
            // 1 " continues to the value, while "2", null or DBNull give "" and leave the cell
            // value blank.
            if (type is DBNull || type == null || type.ToString().Trim() != "1") return "";

            // A missing or blank amount becomes "0" rather than "", so amount cells are never
            // written empty.
            if (value is DBNull || value == null || value.ToString().Trim() == "") return "0";

            // Decimals are written with no decimal digits and no group separators, so 1500.00
            // becomes "1500".
            if (value is decimal) return ((decimal)value).ToString("0");

            // Any other type is returned unchanged; callers turn it into text with ToString, which
            // uses the current culture for numbers such as doubles.
            return value;
        }

        #region QTTTN

        /// <summary>
        /// Writes six sections in a fixed order: header cell, company flags, row-driven amounts,
        /// extension and late-payment data, attached documents, and signer details. Version "2"
        /// adds control type, path and limits to each cell, while the other layout writes only IDs
        /// and values.
        /// </summary>
        private static bool QTTTN2XML(DataTable data, string fileName)
        {
            var lineList = new List<string>();
            // These three header lines are fixed text and are written before any section.
            lineList.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) (FIS - PELBETIA) -->");
            lineList.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lineList.Add("<Sections Version=\"330\">");

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");
            // Each version check compares the trimmed setting with "2". Any other value, including
            // "1" or an empty string, selects the shorter layout.
            if(StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                lineList.Add("<Cell CellID=\"F_25\" CellID2=\"F_17\" Encode=\"1\" Value=\"\" Controltype=\"26\" Path=\"F25\"/>");
            else
                lineList.Add("<Cell CellID=\"F_17\" CellID2=\"I_22\" Encode=\"1\" Value=\"\"/>");
            lineList.Add("</Cells>");
            lineList.Add("</Section>");

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");
            if(StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // A system variable equal to "1" after trimming sets the box to "True"; any other
                // value sets it to "False". The next two lines apply the same rule to their own
                // variables.
                lineList.Add(string.Format("<Cell CellID=\"D_8\" CellID2=\"N_8\" Encode=\"1\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"03105\" Controltype=\"2\" Value=\"{0}\" DefaultValue=\"False\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/doanhNghiepCoQuyMoVuaVaNho\" StatusID=\"0001\" />", JalroTra.StartupBase.SysObj.GetSysVar("M_DN_NHO").ToString().Trim() == "1"?"True":"False"));
                lineList.Add(string.Format("<Cell CellID=\"D_10\" CellID2=\"L_10\" Encode=\"1\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"03105\" Controltype=\"2\" Value=\"{0}\" DefaultValue=\"False\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/doanhNghiepCoCSoHToanPThuoc\" StatusID=\"0001\" />", JalroTra.StartupBase.SysObj.GetSysVar("M_DN_SXPT").ToString().Trim() == "1"?"True":"False"));
                lineList.Add(string.Format("<Cell CellID=\"D_12\" CellID2=\"J_12\" Encode=\"1\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"03105\" Controltype=\"2\" Value=\"{0}\" DefaultValue=\"False\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/doanhNghiepKeKhaiTTinLienKet\" StatusID=\"0001\" />", JalroTra.StartupBase.SysObj.GetSysVar("M_DN_KHLK").ToString().Trim() == "1"?"True":"False"));
                lineList.Add("<Cell CellID=\"G_14\" CellID2=\"Q_18\" Encode=\"0\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" SelectedValue=\"P_14\" HelpContextID=\"03104\" Controltype=\"11\" Value=\"0\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct_04_ten\" StatusID=\"0001\" />");
                lineList.Add("<Cell CellID=\"P_14\" CellID2=\"AK_14\" Encode=\"1\" Controltype=\"0\" Value=\"0\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct_04_ma\" StatusID=\"0001\" />");
                lineList.Add("<Cell CellID=\"G_16\" CellID2=\"R_16\" Encode=\"1\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"100\" HelpContextID=\"03104\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0,00\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct_05\" StatusID=\"0001\" />");
            }
            else
            {
                // The short layout marks a set flag with "x" and leaves it empty otherwise,
                // instead of True/False.
                lineList.Add(string.Format("<Cell CellID=\"D_8\" CellID2=\"N_8\" Encode=\"1\" Value=\"{0}\"/>", StartUp.SysObj.GetSysVar("M_DN_NHO").ToString().Trim()=="1"?"x":""));
                lineList.Add(string.Format("<Cell CellID=\"D_10\" CellID2=\"L_10\" Encode=\"1\" Value=\"{0}\"/>", StartUp.SysObj.GetSysVar("M_DN_SXPT").ToString().Trim()=="1"?"x":""));
                lineList.Add(string.Format("<Cell CellID=\"D_12\" CellID2=\"J_12\" Encode=\"1\" Value=\"{0}\"/>", StartUp.SysObj.GetSysVar("M_DN_KHLK").ToString().Trim()=="1"?"x":""));
                lineList.Add("<Cell CellID=\"G_14\" CellID2=\"Q_18\" Encode=\"0\" Value=\"\"/>");
                lineList.Add("<Cell CellID=\"P_14\" CellID2=\"AK_14\" Encode=\"1\" Value=\"\"/>");
                // This default uses a dot as the decimal separator, whereas the version-2 cell
                // gives "0,00" as its DefaultValue.
                lineList.Add("<Cell CellID=\"G_16\" CellID2=\"R_16\" Encode=\"1\" Value=\"0.00\"/>");
            }
            lineList.Add("</Cells>");
            lineList.Add("</Section>");
           

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");
            // Rows are written in DataTable order, so the order of cells in this section follows
            // the row order of the data.
            foreach (DataRow dr in data.Rows)
            {
                // The template comes from cell01, or from cell03 under version "2", so each layout
                // keeps its own markup per row.
                var cell = dr["cell01"];
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    cell = dr["cell03"];
                // Rows without a template for the active version are skipped, so a row can belong
                // to only one of the layouts.
                if (!(cell is DBNull) && cell != null && cell.ToString() != "")
                {
                    // Every "{0}" in the template is replaced. For a template with Value="{0}",
                    // tien 2500 and type01 "1", the line gets Value="2500"; with type01 "0" it
                    // gets Value="".
                    var line = cell.ToString().Replace("{0}", GetValue(dr["tien"], dr["type01"]).ToString());
                    lineList.Add(line);
                }
            }
            lineList.Add("</Cells>");
            lineList.Add("</Section>");

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // A non-empty trimmed Gia_han ticks the extension box ("True"), fills the name
                // cell with that text and sets the code cell to "01". An empty value gives
                // "False", an empty name and "00".
                lineList.Add(string.Format("<Cell CellID=\"F_83\" CellID2=\"R_93\" Encode=\"1\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"03100091\" Controltype=\"2\" Value=\"{0}\" DefaultValue=\"False\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/GiaHanNopThue/ctL1\" StatusID=\"0001\" LockReference=\"I_85###I_87###I_89###I_91\" />", StartUp.Gia_han.Trim() != ""?"True":"False"));
                lineList.Add(string.Format("<Cell CellID=\"I_85\" CellID2=\"R_95\" Encode=\"0\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"03100092\" Controltype=\"29\" Value=\"{0}\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/GiaHanNopThue/ctL2_ten\" StatusID=\"0001\" SelectedValue=\"P_85\" />", StartUp.Gia_han.Trim()));
                lineList.Add(string.Format("<Cell CellID=\"P_85\" CellID2=\"AK_95\" Encode=\"1\" Controltype=\"0\" Value=\"{0}\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/GiaHanNopThue/ctL2_ma\" StatusID=\"0001\" />", StartUp.Gia_han.Trim()!=""?"01":"00"));
                lineList.Add("<Cell CellID=\"I_87\" CellID2=\"R_97\" Encode=\"1\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"03100093\" Controltype=\"14\" Value=\"\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/GiaHanNopThue/ctL3\" StatusID=\"0001\" />");
                lineList.Add("<Cell CellID=\"I_89\" CellID2=\"R_99\" Encode=\"1\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"03100094\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/GiaHanNopThue/ctL4\" StatusID=\"0001\" />");
                lineList.Add("<Cell CellID=\"I_91\" CellID2=\"R_101\" Encode=\"1\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"03100095\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/GiaHanNopThue/ctL5\" StatusID=\"0001\" />");
                lineList.Add("<Cell CellID=\"E_95\" CellID2=\"K_106\" Encode=\"1\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"031502\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TienChamNop/CTM1/soNgay\" StatusID=\"0001\" />");
                // The start date is always day 01, month 02 of the year after StartUp.Nam2,
                // written as text; the end date is left blank.
                lineList.Add("<Cell CellID=\"J_95\" CellID2=\"Q_106\" Encode=\"1\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"031000101\" Controltype=\"14\" Value=\"01/02/"+(StartUp.Nam2+1).ToString().Trim()+"\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TienChamNop/CTM1/tuNgay\" StatusID=\"0001\" />");
                lineList.Add("<Cell CellID=\"N_95\" CellID2=\"W_106\" Encode=\"1\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"031000101\" Controltype=\"14\" Value=\"\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TienChamNop/CTM1/denNgay\" StatusID=\"0001\" />");
                lineList.Add("<Cell CellID=\"E_97\" CellID2=\"K_108\" Encode=\"1\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"031000102\" Controltype=\"16\" Value=\"0\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TienChamNop/ctM2\" StatusID=\"0002\" />");
            }
            else
            {
                lineList.Add(string.Format("<Cell CellID=\"F_83\" CellID2=\"R_93\" Encode=\"1\" Value=\"{0}\"/>", StartUp.Gia_han.Trim() != "" ? "x" : ""));
                lineList.Add(string.Format("<Cell CellID=\"I_85\" CellID2=\"R_95\" Encode=\"0\" Value=\"{0}\"/>", StartUp.Gia_han.Trim()));
                lineList.Add(string.Format("<Cell CellID=\"P_85\" CellID2=\"AK_95\" Encode=\"1\" Value=\"{0}\"/>", StartUp.Gia_han.Trim() != "" ? "01" : "00"));
                lineList.Add("<Cell CellID=\"I_87\" CellID2=\"R_97\" Encode=\"1\" Value=\"\"/>");
                lineList.Add("<Cell CellID=\"I_89\" CellID2=\"R_99\" Encode=\"1\" Value=\"\"/>");
                lineList.Add("<Cell CellID=\"I_91\" CellID2=\"R_101\" Encode=\"1\" Value=\"0\"/>");
                lineList.Add("<Cell CellID=\"E_95\" CellID2=\"K_106\" Encode=\"1\" Value=\"0\"/>");
                lineList.Add("<Cell CellID=\"J_95\" CellID2=\"Q_106\" Encode=\"1\" Value=\"01/02/" + (StartUp.Nam2 + 1).ToString().Trim() + "\"/>");
                lineList.Add("<Cell CellID=\"N_95\" CellID2=\"W_106\" Encode=\"1\" Value=\"\"/>");
                lineList.Add("<Cell CellID=\"E_97\" CellID2=\"K_108\" Encode=\"1\" Value=\"0\"/>");
            }
            lineList.Add("</Cells>");
            lineList.Add("</Section>");

            // Version "2" describes the document list as a table with template and report row
            // positions; "###" is written as the row data as it stands.
            if(StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                lineList.Add("<Section Dynamic=\"1\" MaxRows=\"1\" TableName=\"03_TNDN_1\" id=\"1\" TablePath=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TaiLieu_Guikem/Tailieuguikem\" iColumnSTT=\"2\" TableSTTValue=\"1\" iColumnSTTReport=\"3\">");
                lineList.Add("<Location>");
                lineList.Add("<TableTemplateRowStart>101</TableTemplateRowStart>");
                lineList.Add("<TableReportRowStart>111</TableReportRowStart>");
                lineList.Add("<DataLocationTemplateRowStart>103</DataLocationTemplateRowStart>");
                lineList.Add("<DataLocationReportRowStart>113</DataLocationReportRowStart>");
                lineList.Add("<DataLocationTaiBangKeRowStart>-1</DataLocationTaiBangKeRowStart>");
                lineList.Add("</Location>");
                lineList.Add("<RowInfo RowDefaultDisplay=\"0\">");
                lineList.Add("<Cell CellID=\"C\" CellID2=\"E\" Encode=\"1\" CellID3=\"E\" MaxLen=\"1000\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"03100\" ParentValue=\"0\" ChildValue=\"0\" Controltype=\"0\" DefaultValue=\"\" StatusID=\"0001\" Path=\"tenTaiLieu\"/>");
                lineList.Add("</RowInfo>");
                lineList.Add("<RowData RowDisplay=\"1\">###</RowData>");
                lineList.Add("</Section>");
            }
            else
            {
                // The short layout uses a dynamic section with one empty cell instead of the table
                // description.
                lineList.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
                lineList.Add("<Cells>");
                lineList.Add("<Cell CellID=\"C_103\" CellID2=\"E_113\" FirstCell=\"0\" Encode=\"1\" Value=\"\" StatusID=\"0001\"/>");
                lineList.Add("</Cells>");
                lineList.Add("</Section>");               
            }
           
            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                lineList.Add("<Cell CellID=\"F_108\" CellID2=\"G_122\" Encode=\"1\" Controltype=\"0\" Value=\"\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" StatusID=\"0001\" MaxLen=\"20\" MinValue=\"\" MaxValue=\"\" />");
                lineList.Add("<Cell CellID=\"N_108\" CellID2=\"U_126\" Encode=\"1\" Controltype=\"0\" Value=\"\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" StatusID=\"0001\" MaxLen=\"20\" MinValue=\"\" MaxValue=\"\" />");
                lineList.Add("<Cell CellID=\"F_110\" CellID2=\"J_123\" Encode=\"1\" Controltype=\"0\" Value=\"\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" StatusID=\"0001\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" />");
                // The signing date is today's date as day/month/year. The fixed culture keeps
                // slashes as separators, whatever the user's regional settings are.
                lineList.Add(string.Format("<Cell CellID=\"N_110\" CellID2=\"C_119\" Encode=\"1\" Controltype=\"14\" Value=\"{0}\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" StatusID=\"0001\" MaxLen=\"10\" MinValue=\"\" MaxValue=\"\" />", DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
                lineList.Add("<Cell CellID=\"E_22\" CellID2=\"L_32\" Encode=\"1\" Controltype=\"0\" Value=\"1\" Path=\"E22\" />");
                lineList.Add("<Cell CellID=\"F_22\" CellID2=\"M_32\" Encode=\"1\" Controltype=\"0\" Value=\"0\" Path=\"F22\" />");
                lineList.Add("<Cell CellID=\"I_22\" CellID2=\"N_32\" Encode=\"1\" Controltype=\"0\" Value=\"0\" Path=\"I22\" />");
                // Both layouts write the same fixed value 1052 to J_22.
                lineList.Add("<Cell CellID=\"J_22\" CellID2=\"O_32\" Encode=\"1\" Controltype=\"0\" Value=\"1052\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tieuMucHachToan\" />");
                lineList.Add("<Cell CellID=\"M_22\" CellID2=\"_\" Encode=\"0\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/GiaHan/maLyDoGiaHan\" StatusID=\"0001\" />");
                lineList.Add("<Cell CellID=\"N_22\" CellID2=\"_\" Encode=\"0\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/GiaHan/lyDoGiaHan\" StatusID=\"0001\" />");
            }
            else
            {
                lineList.Add("<Cell CellID=\"F_108\" CellID2=\"G_122\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lineList.Add("<Cell CellID=\"N_108\" CellID2=\"U_126\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lineList.Add("<Cell CellID=\"F_110\" CellID2=\"J_123\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                lineList.Add(string.Format("<Cell CellID=\"N_110\" CellID2=\"C_119\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));            
                lineList.Add("<Cell CellID=\"E_22\" CellID2=\"L_32\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                // F_22 is "1" here but "0" in the version-2 layout; E_22 is "1" and I_22 is "0" in
                // both.
                lineList.Add("<Cell CellID=\"F_22\" CellID2=\"M_32\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                lineList.Add("<Cell CellID=\"I_22\" CellID2=\"N_32\" Encode=\"1\" Receive=\"1\" Value=\"0\"/>");
                lineList.Add("<Cell CellID=\"J_22\" CellID2=\"O_32\" Encode=\"1\" Receive=\"1\" Value=\"1052\"/>");
            }
            lineList.Add("</Cells>");
            lineList.Add("</Section>");
            lineList.Add("</Sections>");
            

            
            // Any exception from path parsing, the temp write, the batch file or process start
            // ends in the catch below and returns false.
            try
            {
                /*------------------
                 * Ghi file
                 * -----------------
                 * */
                var temp = Environment.GetEnvironmentVariable("Temp");
                var fileInfo = new FileInfo(fileName);
                var file = temp + "\\" + fileInfo.Name;
                // Encoding.UTF8 writes a byte order mark before the text.
                File.WriteAllLines(file, lineList.ToArray(), Encoding.UTF8);

                // All three builders use the same copy.bat name, so each save overwrites the
                // previous batch file.
                var filebat = temp + "\\copy.bat";
                // StreamWriter without an explicit encoding writes UTF-8 without a byte order
                // mark, so the first line of the batch file reaches cmd unchanged.
                var writer = new StreamWriter(filebat);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                writer.WriteLine("@chcp 65001 > nul");
                // Both paths are quoted so spaces survive. Each "%" is doubled so cmd does not
                // treat it as a variable: a folder named 50%off is written as 50%%off.
                writer.WriteLine("copy \"" + file.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                // The batch exits with copy's own error level, which becomes process.ExitCode
                // below.
                writer.WriteLine("Exit %errorlevel%");
                writer.Close();

                var process = new Process();
                process.StartInfo.FileName = filebat;
                // The copy is started with elevation only when the OS major version is 6 or
                // higher, which lets it write to folders that need administrator rights.
                if (IsWinVistaOrHigher())
                {
                    process.StartInfo.Verb = "runas";
                }
                // Hidden keeps the console window from flashing during the copy.
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                // The method blocks until the copy finishes, so the checks below see its result.
                process.WaitForExit();
                // After the batch process exits, the code waits another two seconds. Only then
                // does it check the batch exit code and that the target file exists.
                Thread.Sleep(2000);
                // Both checks are needed. When the user agreed to overwrite, the old target
                // already exists, so only a non-zero exit code shows that the copy failed.
                if (!File.Exists(fileName) || process.ExitCode != 0)
                {
                    ExMessageBox.Show(2720, StartUp.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // This message shows whenever an exception was raised, whatever its cause.
                ExMessageBox.Show(1520, StartUp.SysObj, "Đường dẫn tập tin không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
        }

        /// <summary>
        /// Treats any OS major version of 6 or above as supporting the elevation verb; versions 5
        /// and below start the batch file normally.
        /// </summary>
        private static bool IsWinVistaOrHigher()
        {
            var os = Environment.OSVersion;
            return os.Version.Major >= 6;
        }

        #endregion

        #region QTTTN PHU_LUC
        /// <summary>
        /// Writes one section of row-driven cells using the same template and value rules as the
        /// main declaration, without fixed cells or flags. Its header carries Version "130" instead
        /// of "330".
        /// </summary>
        private static bool Phu_LucQTTTN2XML(DataTable data, string fileName)
        {

            var lineList = new List<string>();
            lineList.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by editor (FIS - PELBETIA)-->");
            lineList.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lineList.Add("<Sections Version=\"130\">");

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");          
            // An empty DataTable still produces a valid file with an empty Cells element.
            foreach (DataRow dr in data.Rows)
            {
                // As in the main builder, version "2" reads templates from cell03 instead of
                // cell01.
                var  cell = dr["cell01"];
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    cell = dr["cell03"];
                if (!(cell is DBNull) && cell != null && cell.ToString() != "")
                {                    
                    var line = cell.ToString().Replace("{0}", GetValue(dr["tien"], dr["type01"]).ToString());   
                    lineList.Add(line);
                }
            }      
            lineList.Add("</Cells>");
            lineList.Add("</Section>");

            lineList.Add("</Sections>");

          

            try
            {
                /*------------------
                 * Ghi file
                 * -----------------
                 * */
                var temp = Environment.GetEnvironmentVariable("Temp");
                var fileInfo = new FileInfo(fileName);
                var file = temp + "\\" + fileInfo.Name;
                File.WriteAllLines(file, lineList.ToArray(),Encoding.UTF8);

                var filebat = temp + "\\copy.bat";
                var writer = new StreamWriter(filebat);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                writer.WriteLine("@chcp 65001 > nul");
                writer.WriteLine("copy \"" + file.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                writer.WriteLine("Exit %errorlevel%");
                writer.Close();

                var process = new Process();
                process.StartInfo.FileName = filebat;
                // Unlike the main builder, this one always requests elevation, with no OS version
                // check.
                process.StartInfo.Verb = "runas";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();
                Thread.Sleep(2000);
                if(!File.Exists(fileName) || process.ExitCode != 0)
                {
                    ExMessageBox.Show(2720, StartUp.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;

            }
            catch (Exception)
            {
                // This builder reads SysObj from StartupBase here, while the check above uses
                // StartUp.SysObj.
                ExMessageBox.Show(1520, JalroTra.StartupBase.SysObj, "Đường dẫn tập tin không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return false;
            }
        }

        #endregion 

        #region QTTTN_TT
        /// <summary>
        /// Writes the third layout: a header cell, row-driven amounts with fixed trailing cells,
        /// company-type flags, and signer and declaration-kind cells. Templates always come from
        /// cell01, whatever M_VERSION_HTKK holds.
        /// </summary>
        private static bool QTTTN_TT2XML(DataTable data, string fileName)
        {
            var lineList = new List<string>();
            lineList.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            lineList.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lineList.Add("<Sections Version=\"130\">");

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");
            lineList.Add("<Cell CellID=\"F_19\" CellID2=\"CD_55\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            lineList.Add("</Cells>");
            lineList.Add("</Section>");           

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");
            foreach (DataRow dr in data.Rows)
            {
                // No version check applies here, so rows with only a cell03 template are skipped.
                var cell = dr["cell01"];
                if (!(cell is DBNull) && cell != null && cell.ToString() != "")
                {                    
                    // Every row whose template contains "K_34" gets an empty F_34 cell directly
                    // before it. Two such rows therefore produce two F_34 cells.
                    if (cell.ToString().Contains("K_34"))
                    {
                        var line1 = "<Cell CellID=\"F_34\" CellID2=\"AG_35\" Encode=\"1\" Receive=\"1\" Value=\"\"/>";
                        lineList.Add(line1);
                    }
                    // Values are filled by GetValue as in the other builders.
                    var line = cell.ToString().Replace("{0}", GetValue(dr["tien"], dr["type01"]).ToString());
                    lineList.Add(line);

                }
            }
            // These six cells always close the amount section, after all row cells, with fixed
            // empty or zero values.
            lineList.Add("<Cell CellID=\"F_43\" CellID2=\"BE_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            lineList.Add("<Cell CellID=\"H_45\" CellID2=\"BE_63\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            lineList.Add("<Cell CellID=\"P_45\" CellID2=\"AC_63\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            lineList.Add("<Cell CellID=\"H_47\" CellID2=\"BE_65\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            lineList.Add("<Cell CellID=\"H_49\" CellID2=\"BE_67\" Encode=\"1\" Receive=\"1\" Value=\"0\"/>");
            lineList.Add("<Cell CellID=\"H_51\" CellID2=\"BE_69\" Encode=\"1\" Receive=\"1\" Value=\"0\"/>");
            lineList.Add("</Cells>");
            lineList.Add("</Section>");

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");
            // IsDoanh_nghiep and IsPhu_thuoc each give "x" when true and an empty value when
            // false, and they are set independently.
            lineList.Add("<Cell CellID=\"D_11\" CellID2=\"AB_10\" Encode=\"1\" Receive=\"1\" Value=\""+ (StartUp.IsDoanh_nghiep?"x":"")+"\"/>");
            lineList.Add("<Cell CellID=\"D_12\" CellID2=\"AB_11\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.IsPhu_thuoc ? "x" : "") + "\"/>");
            lineList.Add("</Cells>");
            lineList.Add("</Section>");

            lineList.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lineList.Add("<Cells>");            
            lineList.Add("<Cell CellID=\"E_54\" CellID2=\"M_76\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            lineList.Add("<Cell CellID=\"E_56\" CellID2=\"Z_77\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            lineList.Add("<Cell CellID=\"J_54\" CellID2=\"BD_83\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            // The date cell uses the same fixed culture as the main builder, so today's date keeps
            // slash separators.
            lineList.Add(string.Format("<Cell CellID=\"J_56\" CellID2=\"C_72\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
            // With a Bo_sung above zero, E_13 gets "0" and G_13 gets "1". Zero or a negative
            // number gives the reverse, so exactly one of the two cells holds "1".
            lineList.Add("<Cell CellID=\"E_13\" CellID2=\"AL_35\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.Bo_sung>0?"0":"1") + "\"/>");
            lineList.Add("<Cell CellID=\"G_13\" CellID2=\"BC_35\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.Bo_sung > 0 ? "1" : "0") + "\"/>");
            lineList.Add("<Cell CellID=\"E_57\" CellID2=\"BD_35\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            // This cell has an empty CellID2 and the same fixed value 1052 that the main builder
            // writes to J_22.
            lineList.Add("<Cell CellID=\"L_15\" CellID2=\"\" Encode=\"1\" Receive=\"1\" Value=\"1052\"/>");
            lineList.Add("</Cells>");
            lineList.Add("</Section>");
            lineList.Add("</Sections>");
            

            try
            {
                /*------------------
                 * Ghi file
                 * -----------------
                 * */
                var temp = Environment.GetEnvironmentVariable("Temp");
                var fileInfo = new FileInfo(fileName);
                var file = temp + "\\" + fileInfo.Name;
                // The temp copy is named after the target file alone, just as in the other
                // builders.
                File.WriteAllLines(file, lineList.ToArray(), Encoding.UTF8);

                var filebat = temp + "\\copy.bat";
                var writer = new StreamWriter(filebat);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                writer.WriteLine("@chcp 65001 > nul");
                writer.WriteLine("copy \"" + file.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                writer.WriteLine("Exit %errorlevel%");
                writer.Close();

                var process = new Process();
                process.StartInfo.FileName = filebat;
                // This builder also requests elevation on every OS version.
                process.StartInfo.Verb = "runas";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();
                Thread.Sleep(2000);
                if (!File.Exists(fileName) || process.ExitCode != 0)
                {
                    ExMessageBox.Show(2720, StartUp.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // As in the appendix builder, the error message takes SysObj from StartupBase.
                ExMessageBox.Show(1520, JalroTra.StartupBase.SysObj, "Đường dẫn tập tin không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return false;
            }
        }
        #endregion
    }
}

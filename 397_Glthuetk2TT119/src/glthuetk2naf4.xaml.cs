/*
 * Exports a tax declaration held in StartUp.dtGlthuetk2tt156 as an XML file for the HTKK
 * declaration tool. When the form loads it proposes a target path, built from the StartUp version
 * flags, the supplement count and the period code from GetQui. The user can pick another path, and
 * OK hands that path and the table to HTKK.Save. Save writes the XML to a temp file, then copies
 * it to the target through a generated batch file, elevated on newer Windows. The form closes only
 * after Save reports success.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using SmReport;

namespace Glthuetk2TT119
{
    public partial class Glthuetk2nAF4 : FormFilter
    {
        public Glthuetk2nAF4()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Save returns false if the user declines to overwrite, the copy fails or an error is
            // logged, so the form stays open and the user can change the path. The second flag is
            // true only when the text box holds exactly "1" after trimming.
            if(!HTKK.Save(txtPath.Text, StartUp.dtGlthuetk2tt156, txtPs.Text.Trim() == "1" ) ) return;
            ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        #region Make

        /// <summary>
        /// Lets the user pick the output file, starting in the folder and with the name now in
        /// txtPath. Overwrite is confirmed later by HTKK.Save, so the dialog's own overwrite prompt
        /// is turned off. Cancelling leaves txtPath unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var file = new SaveFileDialog();
            var curDir = Path.GetDirectoryName(txtPath.Text);
            // Changing the process's current directory makes the dialog open in the folder of the
            // current path. A folder that does not exist is skipped and the dialog opens in its
            // own default folder.
            if (Directory.Exists(curDir)) 
                Directory.SetCurrentDirectory(curDir);
            file.OverwritePrompt = false;
            file.AddExtension = true;
            file.DefaultExt = "xml";
            file.Filter = "File HTKK (*.Xml)|*.xml";
            file.FileName = Path.GetFileName(txtPath.Text);
            if (file.ShowDialog() == true) txtPath.Text = file.FileName;
        }
        #endregion
        #region Ham ho tro
        /// <summary>
        /// Puts the default "1" into txtPs and builds the default file name from StartUp settings.
        /// For example, if K_XML ends with "\", nLanbosung is 2, GetQui gives "Q01", Nam2 is 2023
        /// and the version is "2", the result is K_XML + "bs2_02_GTGT_Q012023_212.xml".
        /// </summary>
        private void FrmGlthuetk2nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            txtPs.Text = "1";
            txtPs.Focus();
            string tentbk = "";
            
            // Version "2" uses the "_212" suffix. Inside it, M_VER_HTKK_NEW "3" or "4" replaces
            // that with "_241". From Nam1 2021 on, the name also carries nMaHS followed by an
            // underscore. Any other version gets no suffix at all.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // K_XML must be non-empty, because its last character is read. If it already ends
                // in a backslash it is used as is, otherwise a separator is appended. A supplement
                // count of 0 adds no prefix, and any other count n adds "bsn_". The year is padded
                // to four digits.
                tentbk = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\")  ? StartUp.K_XML : StartUp.K_XML + "\\\\")
                    + (StartUp.nLanbosung.ToString() == "0" ? "" : string.Format("bs{0}_", StartUp.nLanbosung))
                    + string.Format("02_GTGT_{0}{1:0000}_212.xml", GetQui(), StartUp.Nam2);

                if (StartUp.M_VER_HTKK_NEW.Trim().Equals("3") || StartUp.M_VER_HTKK_NEW.Trim().Equals("4")) {
                    if (StartUp.Nam1 > 2020)
                        tentbk = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\")
                            + (StartUp.nLanbosung.ToString() == "0" ? "" : string.Format("bs{0}_", StartUp.nLanbosung))
                            + string.Format("02_GTGT_{0}_{1}{2:0000}_241.xml", StartUp.nMaHS, GetQui(), StartUp.Nam2);
                    else
                        tentbk = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\")
                            + (StartUp.nLanbosung.ToString() == "0" ? "" : string.Format("bs{0}_", StartUp.nLanbosung))
                            + string.Format("02_GTGT_{0}{1:0000}_241.xml", GetQui(), StartUp.Nam2);
                }
            }
            else
            {
                tentbk = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\")  ? StartUp.K_XML : StartUp.K_XML + "\\\\")
                    + (StartUp.nLanbosung.ToString() == "0" ? "" : string.Format("bs{0}_", StartUp.nLanbosung))
                    + string.Format("02_GTGT_{0}{1:0000}.xml", GetQui(), StartUp.Nam2);
            }
            txtPath.Text = tentbk;

        }

        /// <summary>
        /// Builds the period part of the file name from the start months of the first and last
        /// selected periods. If both start in the same month, it returns that month as two digits,
        /// for example "07". Otherwise the last start month picks the quarter.
        /// </summary>
        private String GetQui()
        {
            // Nam1/Ky1 is the first year and period of the range and Nam2/Ky2 is the last. Only
            // the month of the date that StartOfPeriod returns is used.
            var k1 = LorlaNor.NgayTC.StartOfPeriod(StartUp.Nam1, StartUp.Ky1).Month;
            var k2 = LorlaNor.NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Month;

            if (k1 == k2) return String.Format("{0:00}", k2);
            // Start months 3, 6 and 9 give Q01, Q02 and Q03. Every other month falls to Q04. For
            // example, k1 = 1 and k2 = 3 gives "Q01", and k1 = 1 and k2 = 12 gives "Q04".
            switch (k2)
            {
                case 3: return String.Format("Q{0:00}", 1);
                case 6: return String.Format("Q{0:00}", 2);
                case 9: return String.Format("Q{0:00}", 3);
                default: return String.Format("Q{0:00}", 4);
            }
        }

        #endregion 

    }

    /// <summary>
    /// Writes the declaration XML and copies it to its target. It reads StartUp.M_VERSION_HTKK
    /// directly, so that value must be set before Save is called.
    /// </summary>
    internal static class HTKK
    {
        /// <summary>
        /// Builds the document as a list of lines in three sections: a header cell, the data cells
        /// and the signer and footer cells. Each section is chosen by the version flag. The
        /// document goes to the temp folder first and then to fileName through a batch copy.
        /// Returns true only when the copy exits with 0 and fileName exists.
        /// </summary>
        public static bool Save(string fileName, DataTable data, bool ps_tk_ck)
        {
            if (File.Exists(fileName))
            {
                // No is the default button, so dismissing the prompt does not overwrite the file.
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.No) return false;
            }
            var tempDir = Environment.GetEnvironmentVariable("Temp");
            var fi = new FileInfo(fileName);
            // The temp file keeps the target's file name. A leftover temp file from an earlier run
            // is deleted first, so each run starts fresh.
            var path = tempDir + "\\" + fi.Name;
            if(File.Exists(path)) File.Delete(path);
            var s = new List<string>();
            s.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            s.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            s.Add("<Sections Version=\"320\">");
            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2")) s.Add("<Cell CellID=\"AH_24\" CellID2=\"AH_56\" Controltype=\"26\" Encode=\"1\" Value=\"\"/>");
            else s.Add("<Cell CellID=\"AH_24\" CellID2=\"AH_33\" Encode=\"1\" Value=\"\"/>");
            s.Add("</Cells>");
            s.Add("</Section>");
            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            // Version "2" uses a fixed cell layout. The values come from fixed row positions (0,
            // 1, 3, 5 to 9 and 11 to 14) and from the "ds" or "thue" columns, so the table needs
            // at least 15 rows in that order. These parses run before the try block, so text that
            // is not a number or a missing row throws to the caller and is not logged.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2")) {
                s.Add(string.Format("<Cell CellID=\"W_26\" Encode=\"1\" CellID2=\"N_26\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/maHoSoKhaiDuAnDauTu\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"DO_27\" Encode=\"1\" CellID2=\"AI_56\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/cqtQLyNoiCoDADT/maCQT\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"AD_27\" Encode=\"0\" CellID2=\"AL_27\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/cqtQLyNoiCoDADT/tenCoQuanthue\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"W_29\" Encode=\"1\" CellID2=\"N_29\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDuAnDauTu/tenDuAn\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"W_30\" Encode=\"1\" CellID2=\"U_30\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDuAnDauTu/diaChiThucHienDuAn\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"W_31\" Encode=\"1\" CellID2=\"U_31\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDuAnDauTu/chuDuAnDauTu\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"W_32\" Encode=\"1\" CellID2=\"U_32\" MaxLen=\"14\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"26\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TTDuAnDauTu/maSoThueDuAnDauTu\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"W_34\" Encode=\"1\" CellID2=\"N_34\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/VBPheDuyetDuAnDauTu/so\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"W_35\" Encode=\"1\" CellID2=\"N_35\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"14\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/VBPheDuyetDuAnDauTu/ngay\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"W_36\" Encode=\"1\" CellID2=\"N_36\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/ CTieuTKhaiChinh/VBPheDuyetDuAnDauTu/coQuanBanHanhPheDuyetDADT\" StatusID=\"0002\" />"));
                // "G29" drops trailing zeros and keeps the full decimal value. For example,
                // 1500.00 becomes "1500" and 12.50 becomes "12.5".
                s.Add(string.Format("<Cell CellID=\"CT_40\" Encode=\"1\" CellID2=\"CT_40\" MaxLen=\"\" MinValue=\"-99999999999999\" MaxValue=\"99999999999999\" HelpContextID=\"02121\" Controltype=\"16\" DefaultValue=\"0\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct21\" StatusID=\"0002\" />", decimal.Parse(data.Rows[0]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_41\" Encode=\"1\" CellID2=\"CT_41\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02191\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct21a\" StatusID=\"0001\" />", decimal.Parse(data.Rows[1]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"BW_43\" Encode=\"1\" CellID2=\"BW_43\" MaxLen=\"\" MinValue=\"-99999999999999\" MaxValue=\"99999999999999\" HelpContextID=\"02122\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVMuaVaoTrongKy/ct22\" StatusID=\"0001\" />", decimal.Parse(data.Rows[3]["ds"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_43\" Encode=\"1\" CellID2=\"CT_43\" MaxLen=\"\" MinValue=\"-99999999999999\" MaxValue=\"99999999999999\" HelpContextID=\"02123\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/HHDVMuaVaoTrongKy/ct23\" StatusID=\"0001\" />", decimal.Parse(data.Rows[3]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"BW_45\" Encode=\"1\" CellID2=\"BW_45\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02124\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DieuChinhTangGTGTCacKyTruoc/ct24\" StatusID=\"0001\" />", decimal.Parse(data.Rows[5]["ds"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_45\" Encode=\"1\" CellID2=\"CT_45\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02124\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DieuChinhTangGTGTCacKyTruoc/ct25\" StatusID=\"0001\" />", decimal.Parse(data.Rows[5]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"BW_46\" Encode=\"1\" CellID2=\"BW_46\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02124\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DieuChinhGiamGTGTCacKyTruoc/ct26\" StatusID=\"0001\" />", decimal.Parse(data.Rows[6]["ds"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_46\" Encode=\"1\" CellID2=\"CT_46\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02124\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DieuChinhGiamGTGTCacKyTruoc/ct27\" StatusID=\"0001\" />", decimal.Parse(data.Rows[6]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_47\" Encode=\"1\" CellID2=\"CT_47\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct28\" StatusID=\"0002\" />", decimal.Parse(data.Rows[7]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_48\" Encode=\"1\" CellID2=\"CT_48\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02198\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct28a\" StatusID=\"0001\" />", decimal.Parse(data.Rows[8]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_49\" Encode=\"1\" CellID2=\"CT_49\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct29\" StatusID=\"0002\" />", decimal.Parse(data.Rows[9]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_51\" Encode=\"1\" CellID2=\"CT_51\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02199\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct30a\" StatusID=\"0001\" />", decimal.Parse(data.Rows[11]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_52\" Encode=\"1\" CellID2=\"CT_52\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02130\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct30\" StatusID=\"0001\" />", decimal.Parse(data.Rows[12]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_53\" Encode=\"1\" CellID2=\"CT_53\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"02131\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct31\" StatusID=\"0001\" />", decimal.Parse(data.Rows[13]["thue"].ToString()).ToString("G29")));
                s.Add(string.Format("<Cell CellID=\"CT_54\" Encode=\"1\" CellID2=\"CT_54\" Controltype=\"16\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct32\" StatusID=\"0002\" />", decimal.Parse(data.Rows[14]["thue"].ToString()).ToString("G29")));
            }
            else
            {
                // In other versions each row carries its own cell templates. cell01 takes the "ds"
                // value and cell02 takes the "thue" value. A null, DBNull or empty template adds
                // no line. Only the literal text "{0}" is replaced, so any other braces in a
                // template stay as they are.
                foreach (DataRow dr in data.Rows)
                {
                    object opath = dr["cell01"];
                    if (!(opath is DBNull) && opath != null && opath.ToString() != "")
                    {
                        string cell = opath.ToString().Replace("{0}", GetValue(dr["ds"], dr["type01"]).ToString());
                        s.Add(cell);
                    }
                    opath = dr["cell02"];
                    if (!(opath is DBNull) && opath != null && opath.ToString() != "")
                    {
                        string cell = opath.ToString().Replace("{0}", GetValue(dr["thue"], dr["type02"]).ToString());
                        s.Add(cell);
                    }
                }
            }
            s.Add("</Cells>");
            s.Add("</Section>");
            s.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            s.Add("<Cells>");
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2")) {
                s.Add(string.Format("<Cell CellID=\"V_57\" CellID2=\"O_59\" Encode=\"1\" MaxLen=\"100\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"02100\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"CB_57\" CellID2=\"BM_64\" Encode=\"1\" MaxLen=\"100\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"02100\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" StatusID=\"0002\" />"));
                s.Add(string.Format("<Cell CellID=\"V_59\" CellID2=\"X_60\" Encode=\"1\" MaxLen=\"100\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"02100\" Controltype=\"0\" Value=\"\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" StatusID=\"0002\" />"));
                // The signing date is today, written as day/month/year with a slash separator. For
                // example, the 5th of March 2024 becomes "05/03/2024".
                s.Add(string.Format("<Cell CellID=\"CB_59\" CellID2=\"C_56\" Encode=\"1\" MaxLen=\"100\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"02100\" Controltype=\"14\" Value=\"{0}\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" StatusID=\"0001\" />", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                s.Add("<Cell CellID=\"C_61\" CellID2=\"C_62\" Encode=\"1\" Value=\"1\" Controltype=\"0\" Path=\"C61\" />");
                s.Add("<Cell CellID=\"F_61\" CellID2=\"F_62\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"F61\" />");
                s.Add("<Cell CellID=\"I_61\" CellID2=\"I_62\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"I61\" />");
                s.Add("<Cell CellID=\"K_61\" CellID2=\"O_62\" Encode=\"1\" Value=\"1\" Controltype=\"0\" Path=\"K61\" />");
            }
            else
            {
                s.Add("<Cell CellID=\"V_57\" CellID2=\"O_59\" Encode=\"1\" Value=\"\"/>");
                s.Add("<Cell CellID=\"CB_57\" CellID2=\"BM_64\" Encode=\"1\" Value=\"\"/>");
                s.Add("<Cell CellID=\"V_59\" CellID2=\"X_60\" Encode=\"1\" Value=\"\"/>");
                s.Add(string.Format("<Cell CellID=\"CB_59\" CellID2=\"C_56\" Encode=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("es-ES", false))));
                s.Add("<Cell CellID=\"C_61\" CellID2=\"C_62\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
                s.Add("<Cell CellID=\"F_61\" CellID2=\"F_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                s.Add("<Cell CellID=\"I_61\" CellID2=\"I_62\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
                s.Add("<Cell CellID=\"K_61\" CellID2=\"O_62\" Encode=\"1\" Receive=\"1\" Value=\"0\"/>");
            }
            s.Add("</Cells>");
            s.Add("</Section>");

            s.Add("</Sections>");
            try
            {
                // The XML lines are written as UTF-8, which matches the code page that the batch
                // file switches to.
                File.WriteAllLines(path, s.ToArray(), Encoding.UTF8);

                #region Copy
                // The copy runs through a batch file in the temp folder, which is overwritten on
                // each call.
                var bat = tempDir + "\\copy.bat";
                var sw = new StreamWriter(bat);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                sw.WriteLine("@chcp 65001 > nul");
                // Inside a batch file cmd reads %name% as a variable. Each % in the paths is
                // therefore doubled so it stays a literal character in the file name.
                sw.WriteLine("copy \"" + path.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                // Passes the copy command's error level out as the process exit code, which is
                // checked after WaitForExit.
                sw.WriteLine("Exit %errorlevel%");
                sw.Close();


                var proc=new Process();
                proc.StartInfo.FileName=bat;
                // On Windows version 6 and later, the "runas" verb starts the batch file elevated,
                // which shows a UAC prompt. If the user declines, Process.Start throws, and the
                // catch below logs the error and returns false.
                if (IsWinVistaOrHigher())
                {
                    proc.StartInfo.Verb = "runas";
                }
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                // Save blocks until the copy finishes, because the result check needs both the
                // exit code and the target file.
                proc.WaitForExit();
                // Success is judged by the batch exit code and the target file existing.
                if (!File.Exists(fileName) || proc.ExitCode != 0)
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
                #endregion
            }
            catch (Exception ex)
            {
                // Any I/O or process error is logged, and the caller sees false.
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Tells Windows Vista and later apart by their major version number of 6 or above.
        /// </summary>
        private static bool IsWinVistaOrHigher()
        {
            OperatingSystem OS = Environment.OSVersion;
            return (OS.Version.Major >= 6);   // Windows Vista or higher
        }
        /// <summary>
        /// Turns a table value into the text put into a cell template. If the type is not "1", the
        /// result is an empty string. If the type is "1" and the value is missing or blank, the
        /// result is "0". A decimal is rounded to a whole number, for example 1234.56 becomes
        /// "1235". Any other value is returned as it is and turned into text by the caller.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            if (type is DBNull || type == null || type.ToString().Trim() != "1" ) return "";
            if (value is DBNull || value == null || value.ToString().Trim() == "") return "0";
            if (value is decimal) return ((decimal)value).ToString("0");
            return value;
        }
    }
}

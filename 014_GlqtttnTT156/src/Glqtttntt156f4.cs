/*
 * Builds an XML declaration file from the rows of StartUp.dtGlthuetk1tt156 and places it at a
 * user-chosen path. When the window loads, it picks a default file name and a layout number from
 * StartUp.Mau_bc. Confirming calls HTKK.Save, which asks before overwriting and sends the layout
 * number to one of three writers. Each writer fills row templates with amounts and adds fixed and
 * flag cells. It writes the result to the Temp folder, then runs a generated batch file that
 * copies it to the target and reports the copy's exit code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmReport;
using SmWindows = System.Windows.Controls;
using Path = System.IO.Path;

namespace GlqtttnTT156
{
    /// <summary>
    /// Interaction logic for Glqtttntt28f4.xaml
    /// </summary>
    public partial class GlqtttnTT156F4
    {
        public GlqtttnTT156F4()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Save asks its own questions and shows its own errors, so a false result just leaves the
        /// window open for another try.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(txtPath.Text, StartUp.dtGlthuetk1tt156, type)) return;
            ExMessageBox.Show(1510, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // OverwritePrompt is turned off because HTKK.Save asks before overwriting, and a
            // second prompt here would be redundant.
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            var directory = Path.GetDirectoryName(txtPath.Text);
            // The process current directory is moved to the folder of the proposed path only when
            // that folder exists; otherwise it is left as it is.
            if (Directory.Exists(directory)) Directory.SetCurrentDirectory(directory);
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.AddExtension = true;
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = "File HTKK (*.Xml)|*.xml";

            saveFileDialog.FileName = Path.GetFileName(txtPath.Text);
            if (saveFileDialog.ShowDialog() == true) txtPath.Text = saveFileDialog.FileName;
        }

        /// <summary>
        /// Selects the writer in HTKK.Save: 0 is the default layout, and 1 and 2 are set in
        /// FrmGlqtttnTT156F4_Loaded from the Mau_bc prefix.
        /// </summary>
        private int type = 0;

        private void FrmGlqtttnTT156F4_Loaded(object sender, RoutedEventArgs e)
        {
            // Year uses four digits and both period dates use ddMMyyyy, which gives
            // 03_TNDN_yyyy_ddMMyyyy_ddMMyyyy.xml.
            string filename = string.Format("03_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
            if (StartUp.Mau_bc.StartsWith("GLQTTTN1"))
            {
                filename = string.Format("03_1A_TNDN_{0:0000}_{1:ddMMyyyy}_{2:ddMMyyyy}.xml", StartUp.ngay_ct2.Year, StartUp.ngay_ct1, StartUp.ngay_ct2);
                type = 1;
            }
            if (StartUp.Mau_bc.StartsWith("GLQTTTN2"))
            {
                // The first argument is the value of StartUp.GetQui, padded to two digits, so 3
                // becomes "03" and is followed by the four-digit year.
                filename = string.Format("01A_TNDN_{0:00}{1:0000}.xml", StartUp.GetQui(StartUp.ngay_ct2), StartUp.ngay_ct2.Year);
                type = 2;
            }
            // A positive Bo_sung puts a prefix before whichever name was chosen, so Bo_sung = 2
            // turns 01A_TNDN_... into bs2_01A_TNDN_....
            if (StartUp.Bo_sung > 0)
                filename = string.Format("bs{0}_", StartUp.Bo_sung) + filename;

            txtPath.Text = StartUp.K_XML + filename;
            LorlaNor.SysFunc.LoadIcon(this);
        }
    }

    /// <summary>
    /// Holds the three layout writers and their shared helpers; the writers differ in fixed cells
    /// and header but share the same temp-file and batch-copy steps.
    /// </summary>
    internal static class HTKK
    {
        /// <summary>
        /// Returns false when the user declines to overwrite an existing file or when the chosen
        /// writer fails. A type other than 0, 1 or 2 writes nothing and returns true.
        /// </summary>
        public static bool Save(string fileName, DataTable data, int type)
        {
            if (File.Exists(fileName))
                if (ExMessageBox.Show(1515, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;

            switch (type)
            {
                case 0:
                    return QTTTN2XML(data, fileName);
                case 1:
                    return Phu_LucQTTTN2XML(data, fileName);
                case 2:
                    return QTTTN_TT2XML(data, fileName);
            }
            return true;
        }

        /// <summary>
        /// Turns a row amount into the text that goes into a cell template. Only rows whose type01
        /// trims to "1" get a value; every other type, including null or DBNull, gives "". A blank
        /// amount gives "0". A decimal is rounded to a whole number with no separators, so 1234.6
        /// becomes "1235". Any other value is returned as is and then turned into text by ToString
        /// in the caller.
        /// </summary>
        private static object GetValue(object value, object type)
        {
            // Debug.WriteLine is conditional on DEBUG, so this trace appears only in debug builds.
            Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            if (type is DBNull || type == null || type.ToString().Trim() != "1")
                return "";

            if (value is DBNull || value == null || value.ToString().Trim() == "")
                return "0";

            if (value is decimal) return ((decimal)value).ToString("0");

            return value;
        }

        /// <summary>
        /// Prepares a path for a quoted argument in the generated batch file. Double quotes and
        /// control characters are refused with ArgumentException, which the caller's catch turns
        /// into the invalid-path message. Each % is doubled so cmd does not read it as a variable,
        /// so 50%\a.xml becomes 50%%\a.xml. Null is returned unchanged.
        /// </summary>
        private static string EscapeBatch(string value)
        {
            if (value == null) return value;
            foreach (var ch in value)
                if (ch == '"' || char.IsControl(ch))
                    throw new ArgumentException("Invalid character in path.", "value");
            return value.Replace("%", "%%");
        }

        /// <summary>
        /// Writes the default layout (type 0): a fixed header section, one cell per data row, then
        /// sections for flags, the date and the supplementary-declaration markers. It returns true
        /// only when the batch copy exits with 0 and the target exists.
        /// </summary>
        private static bool QTTTN2XML(DataTable data, string fileName)
        {
            var res = new List<string>();
            res.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) (FIS - CMCSOFT) -->");
            res.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            res.Add("<Sections Version=\"316\">");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");
            res.Add("<Cell CellID=\"F_17\" CellID2=\"I_22\" Encode=\"1\" Value=\"\"/>");
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");

            object cell01;
            // A row with an empty or null cell01 is skipped. Otherwise cell01 is a complete cell
            // line whose "{0}" is replaced by the GetValue result, so the table sets both the cell
            // ids and the order.
            foreach (DataRow row in data.Rows)
            {
                cell01 = row["cell01"];
                if (cell01 is DBNull || cell01 == null || cell01.ToString() == "") continue;

                string cell = cell01.ToString().Replace("{0}", GetValue(row["tien"], row["type01"]).ToString());
                res.Add(cell);
            }
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");
            // Holds "x" when StartUp.IsPhu_thuoc is set and an empty value otherwise.
            res.Add("<Cell CellID=\"D_8\" CellID2=\"K_8\" Encode=\"1\" Value=\"" + (StartUp.IsPhu_thuoc ? "x" : "") + "\"/>");
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            res.Add("<Cells>");
            res.Add("<Cell CellID=\"C_60\" CellID2=\"E_65\" FirstCell=\"0\" Encode=\"1\" Value=\"\" StatusID=\"0001\"/>");
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");
            // The B_62 mark, D_63 text and P_63 code all follow Gia_han. A blank value gives "",
            // an empty text and "00". Any other value gives "x", the trimmed text and "01".
            res.Add(string.Format("<Cell CellID=\"B_62\" CellID2=\"C_68\" Encode=\"1\" Value=\"{0}\"/>", StartUp.Gia_han.Trim().Equals("") ? "" : "x"));
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");
            res.Add("<Cell CellID=\"F_65\" CellID2=\"G_74\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"N_65\" CellID2=\"U_78\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"F_67\" CellID2=\"J_75\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            // The es-ES culture with "dd/MM/yyyy" always gives day/month/year with slashes, no
            // matter what the machine culture is.
            res.Add(string.Format("<Cell CellID=\"N_67\" CellID2=\"C_71\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
            // E_14 and I_14 are always opposite: a positive Bo_sung gives 0 and 1, and zero or
            // less gives 1 and 0.
            res.Add("<Cell CellID=\"E_14\" CellID2=\"L_22\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.Bo_sung > 0 ? "0" : "1") + "\"/>"); //BS
            res.Add("<Cell CellID=\"F_14\" CellID2=\"M_22\" Encode=\"1\" Receive=\"1\" Value=\"1\"/>");
            res.Add("<Cell CellID=\"I_14\" CellID2=\"N_22\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.Bo_sung > 0 ? "1" : "0") + "\"/>"); //BS c2
            res.Add("<Cell CellID=\"J_14\" CellID2=\"\" Encode=\"1\" Receive=\"1\" Value=\"1052\"/>");
            res.Add(string.Format("<Cell CellID=\"D_63\" CellID2=\"J_69\" Encode=\"0\" Receive=\"1\" Value=\"{0}\"/>", StartUp.Gia_han.Trim()));
            res.Add(string.Format("<Cell CellID=\"P_63\" CellID2=\"I_71\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>", StartUp.Gia_han.Trim().Equals("") ? "00" : "01"));
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("</Sections>");

            try
            {
                // The temp copy keeps only the target's file name, so a later save with the same
                // name replaces it.
                var temp = Environment.GetEnvironmentVariable("Temp");
                var info = new FileInfo(fileName);
                var tempFile = temp + "\\" + info.Name;
                // Encoding.UTF8 writes a byte-order mark at the start of the file.
                File.WriteAllLines(tempFile, res.ToArray(), Encoding.UTF8);

                var copyfile = temp + "\\copy.bat";
                // copy.bat has a fixed name in Temp, so each save rewrites the same batch file.
                var writer = new StreamWriter(copyfile);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                writer.WriteLine("@chcp 65001 > nul");
                writer.WriteLine("copy \"" + EscapeBatch(tempFile) + "\" \"" + EscapeBatch(fileName) + "\"");
                // Passes copy's errorlevel on as the process exit code, which is read through
                // ExitCode below.
                writer.WriteLine("Exit %errorlevel%");
                writer.Close();

                Process copyproc = new Process();
                copyproc.StartInfo.FileName = copyfile;
                // The runas verb is requested only when the OS major version is 6 or higher.
                if (IsWinVistaOrHigher())
                {
                    copyproc.StartInfo.Verb = "runas";
                }
                copyproc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                copyproc.Start();
                // WaitForExit blocks the calling thread, so the window does not respond until the
                // copy ends.
                copyproc.WaitForExit();
                // Success is judged by the batch exit code and the target existing after the pause.
                Thread.Sleep(2000);
                if (!File.Exists(fileName) || copyproc.ExitCode != 0)
                {
                    ExMessageBox.Show(2720, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                ExMessageBox.Show(1520, StartupBase.SysObj, "Đường dẫn tập tin không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
        }
        /// <summary>
        /// Major version 6 or above is treated as Vista or later; older systems return false.
        /// </summary>
        private static bool IsWinVistaOrHigher()
        {
            OperatingSystem os = Environment.OSVersion;
            return (os.Version.Major >= 6);
        }

        /// <summary>
        /// Writes layout type 1: one section made only of the row templates, filled as in
        /// QTTTN2XML. Here the runas verb is always requested, with no OS version check. The copy
        /// and its checks are the same.
        /// </summary>
        private static bool Phu_LucQTTTN2XML(DataTable data, string fileName)
        {
            var res = new List<string>();
            res.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by editor01 (FIS - CMCSOFT)-->");
            res.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            res.Add("<Sections Version=\"130\">");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");

            object cell01;
            foreach (DataRow row in data.Rows)
            {
                cell01 = row["cell01"];
                if (cell01 is DBNull || cell01 == null || cell01.ToString() == "") continue;

                string cell = cell01.ToString().Replace("{0}", GetValue(row["tien"], row["type01"]).ToString());
                res.Add(cell);
            }
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("</Sections>");
            try
            {
                var temp = Environment.GetEnvironmentVariable("Temp");
                var info = new FileInfo(fileName);
                var tempFile = temp + "\\" + info.Name;
                File.WriteAllLines(tempFile, res.ToArray(), Encoding.UTF8);

                var copyfile = temp + "\\copy.bat";
                var writer = new StreamWriter(copyfile);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                writer.WriteLine("@chcp 65001 > nul");
                writer.WriteLine("copy \"" + EscapeBatch(tempFile) + "\" \"" + EscapeBatch(fileName) + "\"");
                writer.WriteLine("Exit %errorlevel%");
                writer.Close();

                Process copyproc = new Process();
                copyproc.StartInfo.FileName = copyfile;
                copyproc.StartInfo.Verb = "runas";
                copyproc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                copyproc.Start();
                copyproc.WaitForExit();
                Thread.Sleep(2000);
                if (!File.Exists(fileName) || copyproc.ExitCode != 0)
                {
                    ExMessageBox.Show(2720, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                ExMessageBox.Show(1520, StartupBase.SysObj, "Đường dẫn tập tin không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
        }

        /// <summary>
        /// Writes layout type 2: a header cell, the row cells with an extra cell before K_34, fixed
        /// trailing cells, two entity flags, then date and supplementary markers. Its copy step
        /// always requests runas and checks the result as the other writers do.
        /// </summary>
        private static bool QTTTN_TT2XML(DataTable data, string fileName)
        {
            var res = new List<string>();
            res.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            res.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            res.Add("<Sections Version=\"130\">");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");
            res.Add("<Cell CellID=\"F_19\" CellID2=\"CD_55\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");

            object cell01;
            foreach (DataRow row in data.Rows)
            {
                cell01 = row["cell01"];
                if (cell01 is DBNull || cell01 == null || cell01.ToString() == "") continue;
                // Every row whose template mentions K_34 has the fixed F_34 cell added just before
                // its own filled cell.
                if (cell01.ToString().Contains("K_34"))
                {
                    string cell_bosung = "<Cell CellID=\"F_34\" CellID2=\"AG_35\" Encode=\"1\" Receive=\"1\" Value=\"\"/>";
                    res.Add(cell_bosung);
                }

                string cell = cell01.ToString().Replace("{0}", GetValue(row["tien"], row["type01"]).ToString());
                res.Add(cell);
            }
            // These trailing cells follow every row cell in the same section. H_49 and H_51 start
            // at "0", and the rest are empty.
            res.Add("<Cell CellID=\"F_43\" CellID2=\"BE_61\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"H_45\" CellID2=\"BE_63\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"P_45\" CellID2=\"AC_63\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"H_47\" CellID2=\"BE_65\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"H_49\" CellID2=\"BE_67\" Encode=\"1\" Receive=\"1\" Value=\"0\"/>");
            res.Add("<Cell CellID=\"H_51\" CellID2=\"BE_69\" Encode=\"1\" Receive=\"1\" Value=\"0\"/>");
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");
            // D_11 and D_12 each hold "x" or an empty value, taken on their own from
            // IsDoanh_nghiep and IsPhu_thuoc.
            res.Add("<Cell CellID=\"D_11\" CellID2=\"AB_10\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.IsDoanh_nghiep ? "x" : "") + "\"/>");
            res.Add("<Cell CellID=\"D_12\" CellID2=\"AB_11\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.IsPhu_thuoc ? "x" : "") + "\"/>");
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            res.Add("<Cells>");
            res.Add("<Cell CellID=\"E_54\" CellID2=\"M_76\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"E_56\" CellID2=\"Z_77\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"J_54\" CellID2=\"BD_83\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add(string.Format("<Cell CellID=\"J_56\" CellID2=\"C_72\" Encode=\"1\" Receive=\"1\" Value=\"{0}\"/>", DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
            // E_13 and G_13 match E_14 and I_14 in the default layout: a positive Bo_sung gives 0
            // and 1, and zero or less gives 1 and 0.
            res.Add("<Cell CellID=\"E_13\" CellID2=\"AL_35\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.Bo_sung > 0 ? "0" : "1") + "\"/>");
            res.Add("<Cell CellID=\"G_13\" CellID2=\"BC_35\" Encode=\"1\" Receive=\"1\" Value=\"" + (StartUp.Bo_sung > 0 ? "1" : "0") + "\"/>");
            res.Add("<Cell CellID=\"E_57\" CellID2=\"BD_35\" Encode=\"1\" Receive=\"1\" Value=\"\"/>");
            res.Add("<Cell CellID=\"L_15\" CellID2=\"\" Encode=\"1\" Receive=\"1\" Value=\"1052\"/>");
            res.Add("</Cells>");
            res.Add("</Section>");
            res.Add("</Sections>");

            // Uses the same temp file, copy.bat, exit-code check and two-second pause as the other
            // two writers.
            try
            {
                var temp = Environment.GetEnvironmentVariable("Temp");
                var info = new FileInfo(fileName);
                var tempFile = temp + "\\" + info.Name;
                File.WriteAllLines(tempFile, res.ToArray(), Encoding.UTF8);

                var copyfile = temp + "\\copy.bat";
                var writer = new StreamWriter(copyfile);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                writer.WriteLine("@chcp 65001 > nul");
                writer.WriteLine("copy \"" + EscapeBatch(tempFile) + "\" \"" + EscapeBatch(fileName) + "\"");
                writer.WriteLine("Exit %errorlevel%");
                writer.Close();

                Process copyproc = new Process();
                copyproc.StartInfo.FileName = copyfile;
                copyproc.StartInfo.Verb = "runas";
                copyproc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                copyproc.Start();
                copyproc.WaitForExit();
                Thread.Sleep(2000);
                if (!File.Exists(fileName) || copyproc.ExitCode != 0)
                {
                    ExMessageBox.Show(2720, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                ExMessageBox.Show(1520, StartupBase.SysObj, "Đường dẫn tập tin không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
        }
    }
}

/*
 * Turns a table of tax rows into an XML declaration file of Sections and Cells, then copies it to
 * the chosen path through a batch file. Save builds the XML lines in memory and writes them to a
 * file of the same name in the Temp folder. It then runs a hidden batch file that copies that file
 * to the target, asking for elevation on Windows Vista or later. GetValue turns each amount into a
 * cell's Value text. Save returns true on success, or false after a cancel, a message or a logged
 * error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using JalroTra;
using SmErrorLib;

namespace Glthuetk1TT119TT
{
    internal static class HTKK
    {
        #region Save

        /// <summary>
        /// Returns false without writing anything when the target exists and the user answers No,
        /// which is also the default button. fileName supplies both the name of the Temp copy and
        /// the copy destination.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, StartupBase.SysObj,
                        String.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;

            // The staging file goes to Temp under the target's file name, and any earlier file of
            // that name there is deleted first.
            var tempDir = Environment.GetEnvironmentVariable("Temp");
            var file = new FileInfo(fileName);
            var fullName = tempDir + "\\" + file.Name;

            if (File.Exists(fullName))
                File.Delete(fullName);

            var sb = new List<string>();
            sb.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            sb.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            sb.Add(@"<Sections Version=""320"">");
            sb.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            sb.Add(@"<Cells>");
            sb.Add(@"<Cell CellID=""H_14"" CellID2=""O_37"" Encode=""1"" Receive=""1"" Value=""""/>");
            sb.Add(@"</Cells>");
            sb.Add(@"</Section>");
            sb.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            sb.Add(@"<Cells>");

            // All amounts start at zero, so a row number missing from the table leaves its cells
            // at 0.
            decimal ds_5pc, ds_10pc, ds_vb, ds_ko, ds_khac, thue_5pc, thue_10pc, thue_ko, thue_khac, ds_5pc_nt,
                ds_10pc_nt, ds_vb_nt, ds_ko_nt, ds_khac_nt, thue_5pc_nt, thue_10pc_nt, thue_ko_nt, thue_khac_nt;
            ds_5pc = ds_10pc = thue_5pc = thue_10pc = ds_5pc_nt = ds_10pc_nt = thue_5pc_nt = thue_10pc_nt = 0;
            ds_vb = ds_ko = ds_vb_nt = ds_ko_nt = thue_ko = thue_ko_nt = 0;
            ds_khac = ds_khac_nt = thue_khac = thue_khac_nt = 0;

            // Rows are matched by trimmed stt text "1" to "5", and other rows are ignored. If one
            // number appears twice, the later row in the default view wins. Row 1 supplies only
            // revenue columns. Because this loop runs before the try block, a value
            // Convert.ToDecimal cannot handle makes Save throw to its caller.
            foreach (DataRowView r in data.DefaultView)
            {
                if (r["stt"].ToString().Trim().Equals("1"))
                {
                    ds_5pc = Convert.ToDecimal(r["ds"]);
                    ds_5pc_nt = Convert.ToDecimal(r["ds_nt"]);
                }
                else if (r["stt"].ToString().Trim().Equals("2"))
                {
                    ds_10pc = Convert.ToDecimal(r["ds"]);
                    ds_10pc_nt = Convert.ToDecimal(r["ds_nt"]);
                    thue_5pc = Convert.ToDecimal(r["thue"]);
                    thue_5pc_nt = Convert.ToDecimal(r["thue_nt"]);
                }
                else if (r["stt"].ToString().Trim().Equals("3"))
                {
                    ds_vb = Convert.ToDecimal(r["ds"]);
                    ds_vb_nt = Convert.ToDecimal(r["ds_nt"]);
                    thue_10pc = Convert.ToDecimal(r["thue"]);
                    thue_10pc_nt = Convert.ToDecimal(r["thue_nt"]);
                }
                else if (r["stt"].ToString().Trim().Equals("4"))
                {
                    ds_ko = Convert.ToDecimal(r["ds"]);
                    ds_ko_nt = Convert.ToDecimal(r["ds_nt"]);
                    thue_ko = Convert.ToDecimal(r["thue"]);
                    thue_ko_nt = Convert.ToDecimal(r["thue_nt"]);
                }
                else if (r["stt"].ToString().Trim().Equals("5"))
                {
                    ds_khac = Convert.ToDecimal(r["ds"]);
                    ds_khac_nt = Convert.ToDecimal(r["ds_nt"]);
                    thue_khac = Convert.ToDecimal(r["thue"]);
                    thue_khac_nt = Convert.ToDecimal(r["thue_nt"]);
                }
            }
            // Each cell's Value comes from GetValue with type "1", which prints a decimal with no
            // fraction digits; for example, 1234.56 becomes "1235".
            sb.Add(
                String.Format(
                    @"<Cell CellID=""K_43"" CellID2=""I_43"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(ds_5pc, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Q_43"" CellID2=""N_43"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(ds_10pc, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Z_43"" CellID2=""U_43"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(thue_5pc, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Q_44"" CellID2=""N_44"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(ds_vb, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Z_44"" CellID2=""U_44"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(thue_10pc, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Q_45"" CellID2=""N_45"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(ds_ko, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Z_45"" CellID2=""U_45"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(thue_ko, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Q_46"" CellID2=""N_46"" Encode=""1"" Receive=""1"" Value=""{0}""/>", GetValue(ds_khac, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Z_46"" CellID2=""U_46"" Encode=""1"" Receive=""1"" Value=""{0}""/>", GetValue(thue_khac, "1")));
            // This total leaves out ds_5pc, while the S_50 cell below adds all five revenues. For
            // example, revenues 100, 200, 300, 0 and 0 give 500 here and 600 there.
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Q_47"" CellID2=""N_47"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(ds_10pc + ds_vb + ds_ko + ds_khac, "1")));
            // Sums the four tax variables; the same sum is written again to O_52.
            sb.Add(
                String.Format(
                    @"<Cell CellID=""Z_47"" CellID2=""U_47"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(thue_5pc + thue_10pc + thue_ko + thue_khac, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""S_50"" CellID2=""Q_56"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(ds_5pc + ds_10pc + ds_vb + ds_ko + ds_khac, "1")));
            sb.Add(
                String.Format(
                    @"<Cell CellID=""O_52"" CellID2=""N_57"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    GetValue(thue_5pc + thue_10pc + thue_ko + thue_khac, "1")));
            sb.Add(@"</Cells>");
            sb.Add(@"</Section>");
            sb.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            sb.Add(@"<Cells>");
            sb.Add(@"<Cell CellID=""H_63"" CellID2=""D_69"" Encode=""1"" Receive=""1"" Value=""""/>");
            sb.Add(@"<Cell CellID=""T_63"" CellID2=""O_74"" Encode=""1"" Receive=""1"" Value=""""/>");
            sb.Add(@"<Cell CellID=""H_65"" CellID2=""G_70"" Encode=""1"" Receive=""1"" Value=""""/>");
            // Today's date as dd/MM/yyyy, using a fixed culture so the separator does not follow
            // the machine's settings.
            sb.Add(
                String.Format(
                    @"<Cell CellID=""T_65"" CellID2=""U_59"" Encode=""1"" Receive=""1"" Value=""{0}""/>",
                    DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
            sb.Add(@"<Cell CellID=""C_37"" CellID2=""C_37"" Encode=""1"" Receive=""1"" Value=""1""/>");
            sb.Add(@"<Cell CellID=""F_37"" CellID2=""F_37"" Encode=""1"" Receive=""1"" Value=""""/>");
            sb.Add(@"<Cell CellID=""I_37"" CellID2=""I_37"" Encode=""1"" Receive=""1"" Value=""""/>");
            sb.Add(@"<Cell CellID=""K_37"" CellID2=""K_37"" Encode=""1"" Receive=""1"" Value=""1""/>");
            sb.Add(@"<Cell CellID=""L_37"" CellID2=""L_37"" Encode=""1"" Receive=""1"" Value=""""/>");
            sb.Add(@"</Cells>");
            sb.Add(@"</Section>");
            sb.Add(@"</Sections>");

            try
            {
                // The Temp copy is written as UTF-8, and Encoding.UTF8 adds a byte order mark at
                // the start.
                File.WriteAllLines(fullName, sb.ToArray(), System.Text.Encoding.UTF8);
                // The batch file has a fixed name in Temp, so each Save overwrites the previous
                // one.
                var batfileName = tempDir + "\\copy.bat";

                var writer = new StreamWriter(batfileName);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                writer.WriteLine("@chcp 65001 > nul");
                // Percent signs are doubled so cmd does not read them as variable references, and
                // both paths are quoted so spaces survive.
                writer.WriteLine("copy \"" + fullName.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                // Passes the copy command's error level out as the process exit code that is
                // checked below.
                writer.WriteLine("Exit %errorlevel%");
                writer.Close();
                var p = new Process();
                p.StartInfo.FileName = batfileName;
                // On Vista or later the batch runs with the runas verb, which requests elevation.
                if (IsWinVistaOrHigher())
                {
                    p.StartInfo.Verb = "runas";
                }

                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
                // Blocks the calling thread until the batch file ends.
                p.WaitForExit();
                // Success needs a zero exit code from the batch file and the file being present at
                // the target.
                if (!File.Exists(fileName) || p.ExitCode != 0)
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while writing or running the batch, including a declined elevation
                // prompt, is logged and reported as false.
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        private static bool IsWinVistaOrHigher()
        {
            OperatingSystem os = Environment.OSVersion;
            // Major version 6 or higher counts as Vista or later.
            return (os.Version.Major >= 6);
        }

        /// <summary>
        /// Returns an empty string whenever type is null, DBNull or not "1" after trimming.
        /// Otherwise it returns "0" for a null, DBNull or blank value, a decimal formatted with no
        /// fraction digits, and any other value unchanged. Type and value are first written to the
        /// debug output.
        /// </summary>
        static object GetValue(object value, object type)
        {
            Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            if (type is DBNull || type == null || type.ToString().Trim() != "1")
                return "";
            if (value is DBNull || value == null || value.ToString().Trim() == "")
                return "0";
            if (value is decimal)
                return ((decimal) value).ToString("0");
            return value;
        }
        #endregion
    }
}

// Export of the cash-flow statement to the tax software's (HTKK) XML, as GltcdF4 calls it (HTKK.Save).
// The same class as 291_Gltcd200/src/HTKK.cs, but it stays a copy: it reads this part's StartUp.M_VERSION_HTKK
// and GltcdF4.Mau, which 291's reads from Gltcd200's own StartUp and GltcdF4.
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
namespace Gltcd133
{
    /// <summary>
    /// Builds each cash-flow template as a list of XML lines in memory, then writes the whole list
    /// to the chosen file in one step. Every Save method returns false when the user declines to
    /// overwrite or the file cannot be written.
    /// </summary>
    internal static class HTKK
    {
        public static bool Save(string fileName, DataTable data)
        {
            // The order of the tests matters because a form code can match more than one. Codes
            // ending in 48 or 138 go to Save48 before the "200" and "133" substring tests run, and
            // any code that matches none of them falls through to the 200 layout.
            if (GltcdF4.Mau.EndsWith("48") || GltcdF4.Mau.EndsWith("138"))
                return Save48(fileName, data);
            else if (GltcdF4.Mau.Contains("200"))
                return Save200(fileName, data);
            else if (GltcdF4.Mau.Contains("133"))
                return Save133(fileName, data);
            else return Save200(fileName, data);
        }
        public static bool Save133(string fileName, DataTable data)
        {
            // The overwrite prompt defaults to No, so dismissing it leaves the existing file
            // untouched and returns false.
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                    == MessageBoxResult.No)
                    return false;
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fs = new FileInfo(fileName);
            string tempFileName = tempPath + "\\" + fs.Name;
            if (File.Exists(tempFileName))
                File.Delete(tempFileName);
            List<string> lines = new List<string>();
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"382\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // Only a version setting of exactly "1" (after trimming) gets the plain cells. Every
            // other value gets cells that carry Controltype and Path attributes.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                lines.Add("<Cell CellID=\"D_34\" CellID2=\"D_34\" Encode=\"0\" Value=\"\"/>");
            else
            {
                lines.Add("<Cell CellID=\"D_34\" CellID2=\"D_34\" Encode=\"0\" Value=\"False\" Controltype=\"2\" Path=\"path_null_24\" />");
                lines.Add("<Cell CellID=\"D_35\" CellID2=\"\" Controltype=\"2\" Path=\"D35\" Encode=\"0\" Value=\"False\" />");
            }
            string s;
            // x1 and y1 always advance together. They give the template row for CellID and
            // CellID2, and the first printed row of this layout lands on 39.
            int x1 = 39;
            int y1 = 39;
            string patternValue = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";

            string patternChi10 = "<Cell CellID=\"P_{0}\" CellID2=\"O_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"PL_LCTTTT/ThuyetMinh/ct{2}\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />";
            string patternChi11 = "<Cell CellID=\"R_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTTT/NamNay/ct{3}\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"885301\" />";
            string patternChi12 = "<Cell CellID=\"W_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTTT/NamTruoc/ct{3}\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"885301\" />";

            foreach (DataRow row in data.Rows)
            {
                // Rows that are not marked for printing do not move the counters, so they take up
                // no template row.
                if (row["in_ck"].ToString() != "1") continue;
                // A printed row with a blank ma_so still takes up a template row. The counters
                // move on without writing any cells, so the rows after it keep their positions.
                // For example, if the third printed row in Save133 is blank, the next coded row is
                // written at 42 instead of 41.
                if (row["ma_so"].ToString().Trim() == "")
                {
                    x1++;
                    y1++;
                    continue;
                }
                // This trace line is compiled only into debug builds.
                Debug.WriteLine(row["ma_so"] + ":" + x1 + "=" + row["chi_tieu"]);
                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                {
                    // Under version 1 this layout writes the P, O and W columns alongside R. The
                    // explanation is written as trimmed text and does not go through NToS, so a
                    // missing value gives an empty cell.
                    s = string.Format(patternValue, "P", x1, "O", y1, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                    lines.Add(s);
                    s = string.Format(patternValue, "R", x1, "R", y1, NToS(row["ky_nay"]));
                    lines.Add(s);
                    s = string.Format(patternValue, "W", x1, "W", y1, NToS(row["ky_truoc"]));
                    lines.Add(s);
                }
                else
                {
                    // The explanation cell is always written empty. Its Path ends in the row's
                    // ma_so, so the same code must also be used in the NamNay and NamTruoc paths.
                    s = string.Format(patternChi10, x1, y1, row["ma_so"].ToString().Trim());
                    lines.Add(s);
                    s = string.Format(patternChi11, x1, y1, NToS(row["ky_nay"]), row["ma_so"].ToString().Trim());
                    lines.Add(s);
                    s = string.Format(patternChi12, x1, y1, NToS(row["ky_truoc"]), row["ma_so"].ToString().Trim());
                    lines.Add(s);
                }
                x1++;
                y1++;
            }
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");
            try
            {
                try
                {
                    // Encoding.UTF8 writes a byte-order mark at the start of the file. Any
                    // exception from the write is shown as a path error, and false is returned.
                    File.WriteAllLines(fileName, lines.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3102, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // A write that returned normally but left no file is reported with its own message
                // code.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures outside the write itself are logged, and the caller gets false.
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        public static bool Save200(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                    == MessageBoxResult.No)
                    return false;
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fs = new FileInfo(fileName);
            string tempFileName = tempPath + "\\" + fs.Name;
            if (File.Exists(tempFileName))
                File.Delete(tempFileName);
            List<string> lines = new List<string>();
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"335\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                lines.Add("<Cell CellID=\"C_39\" CellID2=\"C_39\" Encode=\"0\" Value=\"\"/>");
            else
                lines.Add("<Cell CellID=\"C_39\" CellID2=\"C_39\" Encode=\"0\" Value=\"0\" Controltype=\"2\"/>");
            string s;
            // The first printed row of the 200 layout lands on template row 43.
            int x1 = 43;
            int y1 = 43;
            string patternValue = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            string patternChi10 = "<Cell CellID=\"P_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"PL_LCTTTT/ThuyetMinh/ct{2}\" MaxLen=\"50\" HelpContextID=\"78001\" />";
            string patternChi11 = "<Cell CellID=\"R_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTTT/NamNay/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"78401\" />";
            string patternChi12 = "<Cell CellID=\"W_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTTT/NamTruoc/ct{3}\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"999999999999999\" HelpContextID=\"78401\" />";
            foreach (DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1") continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    x1++;
                    y1++;
                    continue;
                }
                Debug.WriteLine(row["ma_so"] + ":" + x1 + "=" + row["chi_tieu"]);
                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                {
                    // Version 1 of the 200 layout writes only the current and previous period
                    // amounts, with no explanation cell.
                    s = string.Format(patternValue, "R", x1, "R", y1, NToS(row["ky_nay"]));
                    lines.Add(s);
                    s = string.Format(patternValue, "W", x1, "W", y1, NToS(row["ky_truoc"]));
                    lines.Add(s);
                }
                else
                {
                    // An empty string is passed for the code here, so every explanation cell in
                    // this layout gets the Path ending "ct" with no code after it.
                    s = string.Format(patternChi10, x1, y1, "");
                    lines.Add(s);
                    s = string.Format(patternChi11, x1, y1, NToS(row["ky_nay"]), row["ma_so"].ToString().Trim());
                    lines.Add(s);
                    s = string.Format(patternChi12, x1, y1, NToS(row["ky_truoc"]), row["ma_so"].ToString().Trim());
                    lines.Add(s);
                }
                x1++;
                y1++;
            }
            // The signature cells use fixed IDs that do not depend on the row counters, and they
            // are written only for versions other than 1.
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("1"))
            {
                lines.Add("<Cell CellID=\"F_74\" CellID2=\"F_74\" Encode=\"0\" Value=\"0\" Controltype=\"0\" Path=\"PL_LCTTTT/PhanKy/nguoiLapBieu\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                lines.Add("<Cell CellID=\"F_76\" CellID2=\"F_76\" Encode=\"0\" Value=\"0\" Controltype=\"0\" Path=\"PL_LCTTTT/PhanKy/keToanTruong\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                // The preparation date is today's date, written with two-digit day and month and a
                // four-digit year.
                s = string.Format("<Cell CellID=\"T_76\" CellID2=\"T_76\" Encode=\"0\" Value=\"{0}\" Controltype=\"14\" Path=\"PL_LCTTTT/PhanKy/ngayLap\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("vi-VN")));
                lines.Add(s);
                lines.Add("<Cell CellID=\"T_74\" CellID2=\"T_74\" Encode=\"0\" Value=\"\" Controltype=\"0\" Path=\"PL_LCTTTT/PhanKy/giamDoc\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            }
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");
            try
            {
                try
                {
                    File.WriteAllLines(fileName, lines.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3102, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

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
        public static bool Save15(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                    == MessageBoxResult.No)
                    return false;
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fs = new FileInfo(fileName);
            string tempFileName = tempPath + "\\" + fs.Name;
            if (File.Exists(tempFileName))
                File.Delete(tempFileName);
            List<string> lines = new List<string>();
            lines.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"130\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");

            string s;
            int x1 = 39;
            int y1 = 39;
            // Unlike Save48, every cell in this layout carries Receive="1".
            string patternValue = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Receive=\"1\" Value=\"{4}\"/>";
            foreach (DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1") continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    x1++;
                    y1++;
                    continue;
                }
                Debug.WriteLine(row["ma_so"] + ":" + x1 + "=" + row["chi_tieu"]);
                s = string.Format(patternValue, "P", x1, "P", y1, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                lines.Add(s);
                s = string.Format(patternValue, "R", x1, "R", y1, NToS(row["ky_nay"]));
                lines.Add(s);
                s = string.Format(patternValue, "W", x1, "W", y1, NToS(row["ky_truoc"]));
                lines.Add(s);
                x1++;
                y1++;
            }
            // The trailing cells follow the same spacing as in Save48. One row is skipped, an
            // empty R cell is written, and the date goes two rows further down.
            x1++;
            y1++;
            s = string.Format(patternValue, "R", x1, "R", y1, "");
            lines.Add(s);

            x1 += 2;
            y1 += 2;
            s = string.Format(patternValue, "R", x1, "R", y1, DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("vi-VN")));
            lines.Add(s);
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");

            try
            {
                try
                {
                    File.WriteAllLines(fileName, lines.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3102, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }
                return true;
            }
            catch(Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
            

            
        }
        public static bool Save48(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                    == MessageBoxResult.No)
                    return false;
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            FileInfo fs = new FileInfo(fileName);
            string tempFileName = tempPath + "\\" + fs.Name;
            if (File.Exists(tempFileName))
                File.Delete(tempFileName);
            List<string> lines = new List<string>();
            lines.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"130\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");

            string s;
            int x1 = 39;
            int y1 = 39;
            string patternValue = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            foreach (DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1") continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    x1++;
                    y1++;
                    continue;
                }
                Debug.WriteLine(row["ma_so"] + ":" + x1 + "=" + row["chi_tieu"]);
                // The explanation is written as trimmed text and does not go through NToS, so a
                // missing value gives an empty cell instead of "0".
                s = string.Format(patternValue, "P", x1, "P", y1, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                lines.Add(s);
                s = string.Format(patternValue, "R", x1, "R", y1, NToS(row["ky_nay"]));
                lines.Add(s);
                s = string.Format(patternValue, "W", x1, "W", y1, NToS(row["ky_truoc"]));
                lines.Add(s);
                x1++;
                y1++;
            }
            // After the last row, one template row is skipped. An empty R cell goes on the next
            // row and the date goes two rows below that. If the loop ends with x1 at 60, the empty
            // cell is R_61 and the date is R_63.
            x1++;
            y1++;
            s = string.Format(patternValue, "R", x1, "R", y1, "");
            lines.Add(s);

            x1 += 2;
            y1 += 2;
            s = string.Format(patternValue, "R", x1, "R", y1, DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("vi-VN")));
            lines.Add(s);
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");

            try
            {
                try
                {
                    File.WriteAllLines(fileName, lines.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3107, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, "Đường dẫn file không tồn tại!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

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
        /// Null and DBNull become "0", while a blank string stays blank so the cell is left empty.
        /// Any other value must be a boxed decimal, because the cast throws for every other type.
        /// The "0" format drops the fraction and rounds halves away from zero, so 1234.5 becomes
        /// "1235" and -1234.5 becomes "-1235".
        /// </summary>
        private static object NToS(object value)
        {
            if (value == null || value == DBNull.Value)
                return "0";
            else if (value.ToString().Trim() == String.Empty)
                return String.Empty;
            else
                return ((decimal) value).ToString("0");
        }
    }


}

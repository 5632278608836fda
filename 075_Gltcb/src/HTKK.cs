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

namespace Gltcb
{
    /// <summary>
    /// Writes a balance-sheet DataTable as an XML cell list in one of two layouts, chosen by the
    /// form code in GltcbF4.Mau. Each writer asks before overwriting, then builds the file as plain
    /// strings: a fixed header, three cells (P, R, W) for each exported row on a line number
    /// counting up from 40, two closing cells, and end tags. The layouts differ in their header
    /// version, in which rows they skip or space out, and in where the closing cells go. A write
    /// failure is shown in a message box and the method returns false.
    /// </summary>
    static class HTKK
    {
        public static bool Save(string fileName,DataTable data)
        {
            // Forms ending in 48 or 138 use Save48; any other code uses Save15.
            if(Gltcb.GltcbF4.Mau.EndsWith("48")||Gltcb.GltcbF4.Mau.EndsWith("138"))
                return Save48(fileName, data);
            else
                return Save15(fileName, data);
        }

        public static bool Save15(string fileName, DataTable data)
        {
            // The default answer is No; declining returns false and nothing is written.
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, StartupBase.SysObj,
                                      string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                                      MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.No)
                    return false;

            var dir = System.Environment.GetEnvironmentVariable("Temp");
            var fileD = new FileInfo(fileName);
            var destinationFile = dir + @"\" + fileD.Name;
            if (File.Exists(destinationFile))
                File.Delete(destinationFile);

            var stal = new List<string>();
            stal.Add(@"<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            stal.Add(@"<!DOCTYPE Sections SYSTEM ""..\..\InterfaceTemplates\Schema.dtd"">");
            stal.Add(@"<Sections Version=""130"">");
            stal.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            stal.Add(@"<Cells>");
            // Each cell gets two ids with the same prefix, for example P_40 and P_40, because Row
            // and Col always advance together.
            string sType = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"1\" Value=\"{3}\"/>";
            string ts_nv = ""; string ma_so = "";
            // ts_nv starts with the first row's value, so the first row never counts as a change
            // of side.
            if (data.Rows.Count > 0) ts_nv = data.Rows[0]["ts_nv"].ToString().Trim();
            int Row = 40;
            int Col = 40;
            foreach (DataRow drv in data.Rows)
            {
                // Only rows with in_ck "1" are exported; skipped rows use no line number.
                if (drv["in_ck"].ToString() != "1")
                    continue;

                // A 000 row and the first side-2 row after side-1 rows each advance the line by
                // one; if the last side-1 row was written at 60, the first side-2 row goes to 62.
                // The 000 row itself is not written.
                if ((ma_so = drv["ma_so"].ToString().Trim()) == "000" || ts_nv == "1" && drv["ts_nv"].ToString().Trim() == "2")
                {
                    Row++; Col++;
                    if (ma_so == "000") continue;
                }

                Debug.WriteLine(string.Format("{0}:{1}={2}", drv["ma_so"], Row, drv["chi_tieu"]));

                // P carries the th_minh text, R the tien amount and W the tien0 amount, all on the
                // same line number.
                string s = string.Format(sType, "P", Row, Col, drv["th_minh"].ToString().Trim());
                stal.Add(s);
                s = string.Format(sType, "R", Row, Col, NToS(drv["tien"]));
                stal.Add(s);
                s = string.Format(sType, "W", Row, Col, NToS(drv["tien0"]));
                stal.Add(s);

                Row++; Col++;
                // Remembers the side of the last written row for the gap test above.
                ts_nv = drv["ts_nv"].ToString().Trim();
            }

            var sType2 = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            // Two fixed cells end this layout: an empty one with ids R_144 and C_153, and today's
            // date as dd/MM/yyyy at R_146.
            string s2 = string.Format(sType2, "R", 144, "C", 153, "");
            stal.Add(s2);
            s2 = string.Format(sType2, "R", 146, "R", 146, DateTime.Today.ToString("dd/MM/yyyy",
                                                                                   new CultureInfo("vi-VN")));
            stal.Add(s2);
            stal.Add(@"</Cells>");
            stal.Add(@"</Section>");
            stal.Add(@"</Sections>");

            try
            {
                try
                {
                    // Any exception while writing shows message 3107 and returns false; the outer
                    // catch logs other errors.
                    File.WriteAllLines(fileName, stal.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3107, StartupBase.SysObj,
                                          "Đường dẫn file không tồn tại!", "",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // A file that does not exist after writing also counts as failure.
                if (File.Exists(fileName) == false)
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj,
                                          "Đường dẫn file không tồn tại!", "",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        public static bool Save48(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
                if (ExMessageBox.Show(3105, StartupBase.SysObj,
                                      string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                                      MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.No)
                    return false;

            var dir = System.Environment.GetEnvironmentVariable("Temp");
            var fileD = new FileInfo(fileName);
            var destinationFile = dir + @"\" + fileD.Name;
            if (File.Exists(destinationFile))
                File.Delete(destinationFile);

            var stal = new List<string>();
            stal.Add(@"<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            stal.Add(@"<!DOCTYPE Sections SYSTEM ""..\..\InterfaceTemplates\Schema.dtd"">");
            stal.Add(@"<Sections Version=""320"">");
            stal.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            stal.Add(@"<Cells>");
            string sType = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"1\" Value=\"{3}\"/>";
            string ts_nv = ""; string ma_so = "";
            if (data.Rows.Count > 0) ts_nv = data.Rows[0]["ts_nv"].ToString().Trim();
            int Row = 40;
            int Col = 40;
            string s;
            foreach (DataRow drv in data.Rows)
            {
                // Besides rows without the in_ck flag, this layout also drops the row whose
                // chi_tieu is the NGUỒN VỐN caption.
                if (drv["in_ck"].ToString() != "1" || drv["chi_tieu"].ToString().Trim().Equals("NGUỒN VỐN"))
                    continue;

                // Code 440 also advances the line by one before it, but unlike 000 it is still
                // written.
                if ((ma_so = drv["ma_so"].ToString().Trim()) == "440" || ma_so == "000" || ts_nv == "1" && drv["ts_nv"].ToString().Trim() == "2")
                {
                    Row++; Col++;
                    if (ma_so == "000") continue;
                }

                Debug.WriteLine(string.Format("{0}:{1}={2}", drv["ma_so"], Row, drv["chi_tieu"]));

                s = string.Format(sType, "P", Row, Col, drv["th_minh"].ToString().Trim());
                stal.Add(s);
                s = string.Format(sType, "R", Row, Col, NToS(drv["tien"]));
                stal.Add(s);
                s = string.Format(sType, "W", Row, Col, NToS(drv["tien0"]));
                stal.Add(s);

                Row++; Col++;
                ts_nv = drv["ts_nv"].ToString().Trim();
            }
            // The closing cells follow the last row rather than using fixed ids: if the last row
            // was written at 80, Row is 81, so the empty cell goes to R_82 and the date to R_84.
            Row = Col = Row + 1;
            s = string.Format(sType, "R", Row, Col, "");
            stal.Add(s);
            Row = Col = Row + 2;
            s = string.Format(sType, "R", Row, Col, DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("vi-VN")));
            stal.Add(s);
            stal.Add(@"</Cells>");
            stal.Add(@"</Section>");
            stal.Add(@"</Sections>");

            try
            {

                try
                {
                    // Same checks as the other layout, except that a write exception shows message
                    // 3102.
                    File.WriteAllLines(fileName, stal.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3102, StartupBase.SysObj,
                                          "Đường dẫn file không tồn tại!", "",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (File.Exists(fileName) == false)
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj,
                                          "Đường dẫn file không tồn tại!", "",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        private static object NToS(object value)
        {
            // Null and DBNull become "0"; any other value must be a boxed decimal and is rounded
            // to a whole number with no separators, so 1234.6 gives "1235".
            if (value == null || value==System.DBNull.Value)
                return "0";
            return ((decimal)value).ToString("0");
        }
    }
}

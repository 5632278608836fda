/*
 * Builds an XML declaration as a list of text lines. Detail rows are grouped by stt_in into
 * dynamic sections, with one Cells block per non-bold row. A blank section and a totals section
 * follow. The running counter num gives every cell its ids, so cell numbering carries on across
 * sections. The lines are written to a UTF-8 file in %Temp%, then copied to the target by a
 * generated batch file run hidden, with elevation requested on Vista or later. Save returns true
 * only when that copy exits with 0 and the target file exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using JalroTra;
using Environment = System.Environment;

namespace glthuebk2ND119
{
    internal static class HTKK
    {
        /// <summary>
        /// Null, DBNull and empty text all read as 0. Any other value goes through Convert.ToInt32,
        /// which throws on non-numeric text.
        /// </summary>
        private static int ParseInt(object value)
        {
            return value == null || value is DBNull || value.ToString() == "" ? 0 : Convert.ToInt32(value);
        }

        public static bool Save(string fileName, DataTable data, string M_IP_TIEN)
        {
            var temDir = Environment.GetEnvironmentVariable("Temp");
            var fileTarget = new FileInfo(fileName);
            // The temporary copy keeps the target's file name, and a leftover copy is deleted
            // first.
            var fileCopy = temDir + @"\" + fileTarget.Name;
            if (File.Exists(fileCopy)) File.Delete(fileCopy);

            // The counter starts at 7, so the first detail row gets ids C_8 and AU_18.
            var num = 7;
            var text = new List<string>();
            text.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            text.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            text.Add("<Sections Version=\"321\">");

            // Takes the distinct stt_in values, as read by ParseInt, in first-appearance order, from
            // rows whose ma_thue is DBNull or non-blank. Each value produces one section.
            var rowStt_in = data.AsEnumerable().Where(ct => ct["ma_thue"] is DBNull || ct["ma_thue"].ToString().Trim() != "")
                                          .GroupBy(ct => ParseInt(ct["stt_in"])).Select(gbct => gbct.Key).ToList();

            var dataPass = "";
            for (var i = 0; i < rowStt_in.Count; i++)
            {
                if (i != 0)
                {
                    // Each new section skips four numbers. For example, a first section of two
                    // rows moves num from 7 to 9, so the next section's first row is C_14.
                    num = num + 4;
                }
                // Unlike the grouping above, this selects every row of the group except those
                // whose bold is "1", without the ma_thue filter.
                var densort = from tb in data.AsEnumerable()
                              where ParseInt(tb["stt_in"]) == ParseInt(rowStt_in[i]) && !tb["bold"].ToString().Trim().Equals("1")
                              select new {ma_so_hd = tb["loai_hd_thue"], kh_mau_hd = tb["kh_mau_hd"], 
                                  so_seri = tb["so_seri"], so_ct = tb["so_ct0"], ngay_lct = tb["ngay_ct0"], ten_kh = tb["ten_kh"],
                                  ma_so_thue = tb["ma_so_thue"], ten_vt = tb["ten_vt"], t_tien2 = tb["t_tien2"], thue_suat = tb["thue_suat"],
                                  t_thue = tb["t_thue"], ghi_chu = tb["ghi_chu"], ma_thue = tb["ma_thue"]
                              };

                var query = densort.ToList();

                if (query.Count == 0)
                {
                    // A group with no remaining rows still produces one blank row. num++ passes
                    // the current value and then advances it by one, matching the id the row path
                    // would have used.
                    WriteEmptySection(num++, text, M_IP_TIEN);
                }
                else
                {
                    var isFirstRow = true;
                    text.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
                    for (var j = 0; j < query.Count; j++)
                    {
                        text.Add("<Cells>");
                        num = num + 1;
                        dataPass = "<Cell CellID=\"C_" + num +
                                   "\" CellID2=\"AU_" + (num + 10) + "\"";
                        // Only a section's first row gets FirstCell 0, and every later row gets 1.
                        if (isFirstRow)
                        {
                            dataPass += " FirstCell=\"0\"";
                            isFirstRow = false;
                        }
                        else dataPass += " FirstCell=\"1\"";
                        dataPass = dataPass + " Encode=\"0\" Receive=\"1\" Value=\"" +
                                   query[j].ma_so_hd.ToString().Trim() + "\" StatusID=\"0001\"/>";
                        text.Add(dataPass);
                        text.Add(GetValue(num, query[j].kh_mau_hd, 0, "", "D", "C"));
                        text.Add(GetValue(num, query[j].so_seri, 0, "", "E", "E"));
                        text.Add(GetValue(num, query[j].so_ct, 0, "", "F", "G"));
                        text.Add(GetValue(num, query[j].ngay_lct, 3, "", "G", "M"));
                        text.Add(GetValue(num, query[j].ten_kh, 0, "", "H", "R"));
                        text.Add(GetValue(num, query[j].ma_so_thue, 0, "", "I", "X"));
                        text.Add(GetValue(num, query[j].ten_vt, 0, "", "J", "AB"));
                        text.Add(GetValue(num, query[j].t_tien2, 1, M_IP_TIEN, "K", "AF"));
                        text.Add(GetValue(num, query[j].t_thue, 1, M_IP_TIEN, "M", "AN"));
                        text.Add(GetValue(num, query[j].ghi_chu, 0, "", "N", "AR"));
                        text.Add("</Cells>");
                    }
                    text.Add("</Section>");
                }
            }

            // After the detail sections, four numbers are skipped and one more blank dynamic
            // section is written.
            num += 4;
            WriteEmptySection(num++, text, M_IP_TIEN);

            text.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            text.Add("<Cells>");
            num = num + 4;

            // t1 sums t_tien2 over the codes 00, 05, 10 and KT. t2 sums t_thue over 00, 05 and 10.
            // The "#" format that the form passes turns zero into an empty string, which is why t1
            // falls back to "0".
            var t1 = SumFunction(data, 1).ToString(M_IP_TIEN);
            var t2 = SumFunction(data, 3).ToString(M_IP_TIEN);
            if (t1 == "") t1 = "0";

            // The three totals cells take ids H_num to H_num+2, paired with V_num+10, V_num+12 and
            // V_num+14. For example, with num at 20 they are H_20/V_30, H_21/V_32 and H_22/V_34.
            // The first value is always "0".
            dataPass = "<Cell CellID=\"H_" + num + "\"";
            dataPass = dataPass + " CellID2=\"V_" + (num + 10) + "\"";
            dataPass = dataPass + " Encode=\"1\"";
            dataPass += " Value=\"0\"/>";
            text.Add(dataPass);

            dataPass = "<Cell CellID=\"H_" + (num + 1) + "\"";
            dataPass = dataPass + " CellID2=\"V_" + (num + 10 + 2) + "\"";
            dataPass = dataPass + " Encode=\"1\"";
            dataPass = dataPass + " Value=\"" + t1 + "\"/>";
            text.Add(dataPass);

            dataPass = "<Cell CellID=\"H_" + (num + 2) + "\"";
            dataPass = dataPass + " CellID2=\"V_" + (num + 10 + 4) + "\"";
            dataPass = dataPass + " Encode=\"1\"";
            dataPass = dataPass + " Value=\"" + t2 + "\"/>";
            text.Add(dataPass);

            text.Add("</Cells>");
            text.Add("</Section>");
            text.Add("</Sections>");

            try
            {
                File.WriteAllLines(fileCopy, text.ToArray(), Encoding.UTF8);
                var pathFileBat = temDir + @"\copy.bat";
                var sw = new StreamWriter(pathFileBat);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                sw.WriteLine("@chcp 65001 > nul");
                // Doubling % keeps cmd from expanding it inside the quoted paths.
                sw.WriteLine("copy \"" + fileCopy.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                // The copy command's result becomes the batch exit code that Save checks.
                sw.WriteLine("Exit %errorlevel%");
                sw.Close();

                var myprocess = new Process
                {
                    StartInfo = {FileName = pathFileBat}
                };
                // The runas verb requests elevation on OS major version 6 or above. If the user
                // declines, Start throws, and the catch below returns false.
                if (IsWinVistaOrHigher())
                {
                    myprocess.StartInfo.Verb = "runas";
                }
                myprocess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myprocess.Start();
                // Waiting for exit ensures the file check and ExitCode read happen after the copy
                // ends.
                myprocess.WaitForExit();
                // Success is judged by the batch exit code and the target file existing afterwards.
                if (!File.Exists(fileName) || myprocess.ExitCode != 0)
                {
                    ExMessageBox.Show(2625, StartupBase.SysObj,"Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                ExMessageBox.Show(2630, StartupBase.SysObj,"Đường dẫn tập tin không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return false;
            }
        }

        /// <summary>
        /// Writes a single row with empty text and date cells and 0 amounts. Its ids are num+1, and
        /// because isFirstRow is always true here, FirstCell is 0.
        /// </summary>
        private static void WriteEmptySection(int num, List<string> text, string M_IP_TIEN)
        {
            var isFirstRow = true;
            var dataPass = "";
            text.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            text.Add("<Cells>");
            num = num + 1;
            dataPass = "<Cell CellID=\"C_" + num +
                       "\" CellID2=\"AU_" + (num + 10) + "\"";
            if (isFirstRow)
            {
                dataPass += " FirstCell=\"0\"";
                isFirstRow = false;
            }
            else dataPass += " FirstCell=\"1\"";
            dataPass += " Encode=\"0\" Receive=\"1\" Value=\"\" StatusID=\"0001\"/>";
            text.Add(dataPass);

            text.Add(GetValue(num, "", 0, "", "D", "C"));
            text.Add(GetValue(num, "", 0, "", "E", "E"));
            text.Add(GetValue(num, "", 0, "", "F", "G"));
            text.Add(GetValue(num, "", 3, "", "G", "M"));
            text.Add(GetValue(num, "", 0, "", "H", "R"));
            text.Add(GetValue(num, "", 0, "", "I", "X"));
            text.Add(GetValue(num, "", 0, "", "J", "AB"));
            text.Add(GetValue(num, 0, 1, M_IP_TIEN, "K", "AF"));
            text.Add(GetValue(num, 0, 1, M_IP_TIEN, "M", "AN"));
            text.Add(GetValue(num, "", 0, "", "N", "AR"));

            text.Add("</Cells>");
            text.Add("</Section>");
        }

        private static bool IsWinVistaOrHigher()
        {
            var os = Environment.OSVersion;
            return os.Version.Major >= 6;
        }

        /// <summary>
        /// Returns one Cell element whose CellID is cell_stt and whose CellID2 is cell2_(stt+10).
        /// Type 0 trims the text and escapes &amp;, ", &lt; and &gt;, with &amp; first so the
        /// entities are not escaped twice. Type 1 writes an amount, showing "0" when the amount is
        /// empty or zero. Type 2 writes a percentage with "%". Type 3 writes a DateTime as
        /// dd/MM/yyyy. Empty input to type 2 or 3 leaves the value blank. For example, (8,
        /// "A&amp;B", 0, "", "D", "C") gives CellID="D_8" CellID2="C_18" Value="A&amp;amp;B".
        /// </summary>
        private static string GetValue(int stt, object value, int type, string M_IP_TIEN, string cell, string cell2)
        {
            var head = "<Cell CellID=\"" + cell + "_" + stt + "\" CellID2=\"" + cell2 + "_" + (stt + 10) +
                       "\" Encode=\"1\" Receive=\"1\" Value=\"";
            var foot = "\" StatusID=\"0001\"/>";
            string temp;
            switch (type)
            {
                case 0:
                    temp = value.ToString().Trim().Replace("&", "&amp;");
                    temp = temp.Replace("\"", "&quot;");
                    temp = temp.Replace("<", "&lt;");
                    temp = temp.Replace(">", "&gt;");
                    head += temp;
                    break;
                case 1:
                    if (value == null || value is DBNull || value.ToString() == "") head += "0";
                    else
                    {
                        var temp1 = Convert.ToDecimal(value);
                        if (temp1 == 0) head += "0";
                        else head += temp1.ToString(M_IP_TIEN);
                    }
                    break;
                case 2:
                    if (value == null || value is DBNull || value.ToString() == "") head = head ?? "";
                    else
                    {
                        var temp1 = Convert.ToDecimal(value);
                        if (temp1 == 0) head += "0";
                        else head += temp1.ToString(M_IP_TIEN);
                        head += "%";
                    }
                    break;
                case 3:
                    if (value == null || value is DBNull || value.ToString() == "") head = head ?? "";
                    else head += ((DateTime) value).ToString("dd/MM/yyyy", new CultureInfo("es-ES", false));
                    break;
            }
            return head + foot;
        }

        /// <summary>
        /// loai 1 sums t_tien2 over codes 00, 05, 10 and KT. loai 2 sums t_tien2 over 00, 05 and
        /// 10. loai 3 sums t_thue over 00, 05 and 10. Every table row counts, bold rows included,
        /// and rows with a blank amount are skipped. decimal.Parse throws on non-numeric text.
        /// </summary>
        private static decimal SumFunction(DataTable datatable, int loai)
        {
            decimal value = 0;
            foreach (DataRow row in datatable.Rows)
            {
                if (loai == 1 && (row["ma_thue"].ToString().Trim() == "00" || row["ma_thue"].ToString().Trim() == "05" ||
                        row["ma_thue"].ToString().Trim() == "10" ||
                        row["ma_thue"].ToString().Trim() == "KT") && !string.IsNullOrEmpty(row["t_tien2"].ToString().Trim()))
                    value = value + decimal.Parse(row["t_tien2"].ToString().Trim());
                if (loai == 2 && (row["ma_thue"].ToString().Trim() == "00" || row["ma_thue"].ToString().Trim() == "05" ||
                                  row["ma_thue"].ToString().Trim() == "10") && !string.IsNullOrEmpty(row["t_tien2"].ToString().Trim()))
                    value = value + decimal.Parse(row["t_tien2"].ToString().Trim());
                if (loai == 3 && (row["ma_thue"].ToString().Trim() == "00" || row["ma_thue"].ToString().Trim() == "05" ||
                                  row["ma_thue"].ToString().Trim() == "10") && !string.IsNullOrEmpty(row["t_thue"].ToString().Trim()))
                    value = value + decimal.Parse(row["t_thue"].ToString().Trim());
            }
            return value;
        }
    }
}

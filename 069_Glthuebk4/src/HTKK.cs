/*
 * Builds an XML declaration file from the report's detail table and places it at the chosen path.
 * Save assembles the document as a list of text lines. It writes one dynamic section for each code
 * in the order 1, 3, 2, 4, 5: codes 1 and 2 get that code's detail rows, and every other code gets
 * one blank row. A static section with the t_tien and t_thue totals follows. GetValue renders each
 * cell, and WriteEmptySection renders a blank row. The lines are written to a file in the Temp
 * folder, and a generated batch file then copies it to the target path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Threading;
using JalroTra;
using System.Windows;


namespace Glthuebk4
{
    static class HTKK
    {
        #region Save
        /// <summary>
        /// Returns true only when the target file exists after the copy; on any exception it shows
        /// the message and returns false. M_IP_TIEN is the .NET numeric format string used for
        /// amounts and rates.
        /// </summary>
        static public bool Save(string fileName, DataTable data, string M_IP_TIEN)
        {
            string temp = System.Environment.GetEnvironmentVariable("Temp");
            System.IO.FileInfo t = new System.IO.FileInfo(fileName);
            string fmm = temp + "\\" + t.Name;

            // Removes a leftover temp file of the same name from an earlier run.
            if (File.Exists(fmm)) File.Delete(fmm);

            // cnt is the running row number used in CellIDs and carries across sections, so the
            // row count of one section shifts the IDs of every later one; with every section blank
            // the rows are numbered 8, 13, 18, 23 and 28.
            int cnt = 7; //bat dau section 01
            var text = new List<string>();

            text.Add(@"<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            text.Add(@"<!DOCTYPE Sections SYSTEM ""..\..\InterfaceTemplates\Schema.dtd"">");
            text.Add(@"<Sections Version=""321"">");

            bool uniqueCell = true;
            string insertText = "";

            //1,2,3,4,5
            var v = new { rowMa_ms = "1;3;2;4;5".Split(';') };

            for (int i = 0; i < v.rowMa_ms.Length; i++)
            {
                //section 02,03,04,05,06
                if (i != 0)
                {
                    // Leaves a gap of four numbers between sections, e.g. a section 1 with two
                    // rows ends at 9, so the next section's first row is 14.
                    cnt += 4;
                }

                // This is a substring test on the string "1;2", so among the codes used here only
                // 1 and 2 pass, and 3, 4 and 5 always get a blank row.
                if (!"1;2".Contains(v.rowMa_ms[i].Trim()))
                {
                    // cnt is passed before the increment because WriteEmptySection adds one
                    // itself, so the blank row uses the number cnt holds afterwards.
                    WriteEmptySection(cnt++, text, M_IP_TIEN);
                    continue;
                }

                // Selects the rows of the current code whose bold column is "0", in their order in
                // the table.
                var rows = from tb in data.AsEnumerable()
                           where tb["ma_ms"].ToString().Trim() == v.rowMa_ms[i] && tb["bold"].ToString().Equals("0")
                           select new
                           {
                               loai_hd_thue = tb["loai_hd_thue"],
                               kh_mau_hd = tb["kh_mau_hd"],
                               so_seri0 = tb["so_seri0"],
                               so_ct0 = tb["so_ct0"],
                               ngay_ct0 = tb["ngay_ct0"],
                               ten_kh = tb["ten_kh"],
                               ma_so_thue = tb["ma_so_thue"],
                               ten_vt = tb["ten_vt"],
                               t_tien = tb["t_tien"],
                               thue_suat = tb["thue_suat"],
                               t_thue = tb["t_thue"],
                               ghi_chu = tb["ghi_chu"],
                           };

                uniqueCell = true;

                if (rows.Count() == 0)
                {
                    WriteEmptySection(cnt++, text, M_IP_TIEN);
                    continue;
                }

                text.Add(@"<Section Dynamic=""1"" MaxRows=""0"">");

                for (int j = 0; j < rows.Count(); j++)
                {
                    text.Add(@"<Cells>");

                    cnt++;
                    insertText = "<Cell CellID=\"C_" + cnt + "\" CellID2=\"AU_" + (cnt + 10) + "\"";
                    // Only the first row of a section gets FirstCell 0; every later row gets 1.
                    if (uniqueCell)
                    {
                        insertText += " FirstCell=\"0\"";
                        uniqueCell = false;
                    }
                    else insertText += " FirstCell=\"1\"";
                    // The C cell holds the trimmed loai_hd_thue with Encode 0, while the GetValue
                    // cells use Encode 1.
                    insertText += " Encode=\"0\" Receive=\"1\" Value=\"" + rows.ToArray()[j].loai_hd_thue.ToString().Trim() + "\" StatusID=\"0001\"/>";
                    text.Add(insertText);

                    // Each call pairs a CellID column letter with a CellID2 column; type 0 is
                    // text, 1 an amount, 2 the rate and 3 a date.
                    text.Add(GetValue(cnt, rows.ToArray()[j].kh_mau_hd, 0, "", "D", "C"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].so_seri0, 0, "", "E", "E"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].so_ct0, 0, "", "F", "G"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].ngay_ct0, 3, "", "G", "M"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].ten_kh, 0, "", "H", "R"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].ma_so_thue, 0, "", "I", "X"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].ten_vt, 0, "", "J", "AB"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].t_tien, 1, M_IP_TIEN, "K", "AF"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].thue_suat, 2, M_IP_TIEN, "L", "AJ"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].t_thue, 1, M_IP_TIEN, "M", "AN"));
                    text.Add(GetValue(cnt, rows.ToArray()[j].ghi_chu, 0, "", "N", "AR"));

                    text.Add(@"</Cells>");
                }

                text.Add(@"</Section>");
            }

            // The totals cover every row of the table, whatever its ma_ms or bold value.
            // Formatting zero with "#" gives an empty string, hence the fallback to "0".
            string value = SumFunction(data, "t_tien").ToString(M_IP_TIEN);
            if (value == "") value = "0";

            // Skips 13 numbers past the last row; with every section blank cnt is 28 here, so the
            // total cells become K_41/AF_47 and K_42/AF_49.
            cnt += 13;

            text.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            text.Add(@"<Cells>");

            insertText = "<Cell CellID=\"K_" + cnt + "\"";
            insertText += " CellID2=\"AF_" + (cnt + 6) + "\"";
            insertText += " Encode=\"1\"";
            insertText += " Value=\"" + value + "\"";
            insertText += "/>";

            text.Add(insertText);

            value = SumFunction(data, "t_thue").ToString(M_IP_TIEN);
            if (value == "") value = "0";

            insertText = "<Cell CellID=\"K_" + (cnt + 1) + "\"";
            insertText += " CellID2=\"AF_" + (cnt + 6 + 2) + "\"";
            insertText += " Encode=\"1\"";
            insertText += " Value=\"" + value + "\"";
            insertText += "/>";

            text.Add(insertText);



            text.Add(@"</Cells>");
            text.Add(@"</Section>");

            text.Add(@"</Sections>");

            bool iResult;
            try
            {

                // Encoding.UTF8 makes this write a byte order mark ahead of the text.
                File.WriteAllLines(fmm, text.ToArray(), Encoding.UTF8);

                // The copy to the target runs through a batch file in Temp, which is started with
                // the runas verb on Vista or later.
                string cmd_file = temp + "\\copy.bat";

                StreamWriter swcd = new StreamWriter(cmd_file);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                swcd.WriteLine("@chcp 65001 > nul");

                // Percent signs are doubled because cmd expands %name% in batch lines, and both
                // paths are quoted so that spaces survive.
                swcd.WriteLine(@"copy """ + fmm.Replace("%", "%%") + @""" """ + fileName.Replace("%", "%%") + @"""");
                swcd.WriteLine(@"Exit");
                swcd.Close();

                var Copy_Process = new Process();
                Copy_Process.StartInfo.FileName = cmd_file;


                if (IsWinVistaOrHigher())
                {
                    // runas asks Windows to start the batch file elevated, which may show a
                    // consent prompt.
                    Copy_Process.StartInfo.Verb = "runas";
                }


                

                Copy_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Copy_Process.Start();
                // After the batch exits, the code sleeps two seconds and then checks that the
                // target exists; the result rests only on that check and not on the copy's exit
                // code.
                Copy_Process.WaitForExit();

                Thread.Sleep(2000);
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(2720, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    iResult = false;
                }
                else
                {
                    iResult = true;
                }

                
            }
            catch (Exception ex)
            {

                // Shows the raw exception text first, then the generic invalid-path message.
                MessageBox.Show(ex.Message);

                ExMessageBox.Show(2725, StartupBase.SysObj, "Đường dẫn tập tin không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                iResult = false;
                return iResult;
            }

            return iResult;
        }

        

        /// <summary>
        /// Windows Vista is version 6.0, so any major version of 6 or more counts.
        /// </summary>
        private static bool IsWinVistaOrHigher()
        {
            System.OperatingSystem OSInfo = System.Environment.OSVersion;
            return (OSInfo.Version.Major >= 6);
        }

        /// <summary>
        /// Builds one Cell element whose CellID is cell_stt and whose CellID2 is cell2_(stt+10),
        /// e.g. stt 8 with K and AF gives K_8 and AF_18.
        /// </summary>
        private static string GetValue(int stt, object value, int type, string M_IP_TIEN, string cell, string cell2)
        {
            string t = @"<Cell CellID=""" + cell + "_" + stt + @""" CellID2=""" + cell2 + "_" + (stt + 10) + @""" Encode=""1"" Receive=""1"" Value=""";
            string x = @""" StatusID=""0001""/>";
            decimal v;
            switch (type)
            {
                case 0:
                    // The & is replaced first so that the ampersands added by the later
                    // replacements are not escaped a second time.
                    string m = value.ToString().Trim().Replace("&", "&amp;");
                    m = m.Replace("\"", "&quot;");
                    m = m.Replace("<", "&lt;");
                    m = m.Replace(">", "&gt;");
                    t += m;
                    break;
                case 1:
                    // Null, DBNull, empty and exact zero all give "0"; any other amount uses
                    // M_IP_TIEN, e.g. 1500000 with "#" gives 1500000, while zero with "#" would
                    // give an empty string.
                    if (value == null || value is DBNull || value.ToString() == "") t += "0";
                    else
                    {
                        v = Convert.ToDecimal(value);
                        if (v == 0) t += "0";
                        else t += v.ToString(M_IP_TIEN);
                    }
                    break;
                // The rate follows the same rules as amounts.
                case 2:
                    if (value == null || value is DBNull || value.ToString() == "") t += "0";
                    else
                    {
                        v = Convert.ToDecimal(value);
                        if (v == 0) t += "0";
                        else t += v.ToString(M_IP_TIEN);
                    }
                    break;
                case 3:
                    // An empty date leaves Value empty; otherwise the value must be a DateTime and
                    // is written as day/month/year with slashes, so day 5 of month 3 becomes
                    // 05/03/ followed by the four-digit year.
                    if (value == null || value is DBNull || value.ToString() == "") t = t ?? "";
                    else t += ((DateTime)value).ToString("dd/MM/yyyy", new CultureInfo("es-ES", false));
                    break;
            }

            return t + x;
        }

        private static decimal SumFunction(DataTable datatable, string columnname)
        {
            // Reads the column as decimal?, so null cells add nothing; a column of another type
            // makes Field throw InvalidCastException.
            decimal sum = 0;
            var var = from x in datatable.AsEnumerable()
                      select x.Field<decimal?>(columnname);

            // Sum over nullable decimals skips nulls and returns 0 for an empty table, so sum
            // stays 0 in that case.
            if (var.Sum() != null) sum = (decimal)var.Sum();
            return sum;
        }

        /// <summary>
        /// Writes a section holding a single blank row numbered num+1, with empty text and date
        /// cells and 0 for the amounts and rate; FirstCell is always 0 because that row is the
        /// section's only one.
        /// </summary>
        private static void WriteEmptySection(int num, List<string> text, string M_IP_TIEN)
        {
            bool unique = true;
            string insertText = "";

            text.Add(@"<Section Dynamic=""1"" MaxRows=""0"">");
            text.Add(@"<Cells>");

            num++;
            insertText = "<Cell CellID=\"C_" + num + "\" CellID2=\"AU_" + (num + 10) + "\"";
            if (unique)
            {
                insertText += " FirstCell=\"0\"";
                unique = false;
            }
            else insertText += " FirstCell=\"1\"";
            insertText += " Encode=\"0\" Receive=\"1\" Value=\"\" StatusID=\"0001\"/>";
            text.Add(insertText);

            text.Add(GetValue(num, "", 0, "", "D", "C"));
            text.Add(GetValue(num, "", 0, "", "E", "E"));
            text.Add(GetValue(num, "", 0, "", "F", "G"));
            text.Add(GetValue(num, "", 3, "", "G", "M"));
            text.Add(GetValue(num, "", 0, "", "H", "R"));
            text.Add(GetValue(num, "", 0, "", "I", "X"));
            text.Add(GetValue(num, "", 0, "", "J", "AB"));
            text.Add(GetValue(num, 0, 1, M_IP_TIEN, "K", "AF"));
            text.Add(GetValue(num, 0, 2, M_IP_TIEN, "L", "AJ"));
            text.Add(GetValue(num, 0, 1, M_IP_TIEN, "M", "AN"));
            text.Add(GetValue(num, "", 0, "", "N", "AR"));

            text.Add(@"</Cells>");
            text.Add(@"</Section>");
        }
        #endregion
    }
}

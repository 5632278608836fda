// The bk3 register's HTKK XML writer, copied from the family's first-commit 320_Glthuebk3TT80/src/TaxXmlExporter.cs.
// It stays a copy: its messages go through JalroTra.ExMessageBox (v3), which takes the language and the message
// file from this module's StartupBase; 320's DalnoLio.ExMessageBox reads DalnoLio's StartupBase, which a v3 module never sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows;
using LorlaNor;
using System.Globalization;
using System.Threading;

namespace Glthuebk3TT119
{
    /// <summary>
    /// Builds the export as a list of text lines. Cell IDs come from a running row counter, so the
    /// order in which sections and rows are written fixes every ID.
    /// </summary>
    static class TaxXmlExporter
    {
        public static bool Save(string fileName, DataTable data, string M_IP_TIEN)
        {
            string strTempFolder;
            strTempFolder = Environment.GetEnvironmentVariable("Temp");
            FileInfo info = new FileInfo(fileName);
            // The temp file has the same name as the target. Any old copy is deleted first so a
            // stale file is never the one copied.
            string strTempFile = strTempFolder + @"\" + info.Name;
            if (File.Exists(strTempFile))
                File.Delete(strTempFile);
            // num is the running row counter. Before each section after the first it jumps by 4,
            // and each row adds 1. Example: section "1" with 2 rows uses 8 and 9, then empty
            // section "3" uses 9+4+1 = 14.
            int num = 7;
            List<string> text = new List<string>();
            text.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            text.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            text.Add("<Sections Version=\"321\">");
            string line = "";
            bool first;

            // This order sets the order of sections in the file, so it is 1, 3, 2, 4, 5, not
            // numeric.
            string[] x_Ma_Ms = "1;3;2;4;5".Split(';');
            for (int i = 0; i < x_Ma_Ms.Length; i++)
            {
                if (i != 0)
                {
                    num = num + 4;
                }
                // Only codes 1 and 2 are filled from data. The others always get one blank
                // placeholder row.
                if (!"1;2".Contains(x_Ma_Ms[i].Trim()))
                {
                    WriteEmptySection(num++, text, M_IP_TIEN);
                    continue;
                }
                // Only rows whose bold column is "0" are exported as invoice lines.
                var xxx = from tb in data.AsEnumerable() where tb["ma_ms"].ToString().Trim() == x_Ma_Ms[i] && tb["bold"].ToString().Equals("0") select tb;
                var temp = xxx.Select(tb => new { ma_so_hd = tb["loai_hd_thue"], kh_mau_hd = tb["kh_mau_hd"], so_seri0 = tb["so_seri0"], so_ct0 = tb["so_ct0"], ngay_ct0 = tb["ngay_ct0"], ten_kh = tb["ten_kh"], ma_so_thue = tb["ma_so_thue"], ten_vt = tb["ten_vt"],t_tien= tb["t_tien"], thue_suat = tb["thue_suat"], t_thue = tb["t_thue"], ghi_chu = tb["ghi_chu"] });
                first = true;
                if (temp.ToList().Count == 0)
                {
                    WriteEmptySection(num++, text, M_IP_TIEN);
                }
                else
                {
                    text.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
                    for (int j = 0; j < temp.ToList().Count; j++)
                    {
                        text.Add("<Cells>");
                        num++;
                        line = "<Cell CellID=\"C_" + num.ToString() + "\" CellID2=\"AU_" + (num + 10).ToString() + "\"";
                        // Only the first row of a section gets FirstCell="0". Later rows get "1".
                        if (first)
                        {
                            line = line + " FirstCell=\"0\"";
                            first = false;
                        }
                        else
                            line = line + " FirstCell=\"1\"";
                        line = line + " Encode=\"0\" Receive=\"1\" Value=\"" + temp.ToList()[j].ma_so_hd.ToString().Trim() + "\" StatusID=\"0001\"/>";
                        text.Add(line);
                        text.Add(GetValue(num, temp.ToList()[j].kh_mau_hd, 0, "", "D", "C"));
                        text.Add(GetValue(num, temp.ToList()[j].so_seri0, 0, "", "E", "E"));
                        text.Add(GetValue(num, temp.ToList()[j].so_ct0, 0, "", "F", "G"));
                        text.Add(GetValue(num, temp.ToList()[j].ngay_ct0, 3, "", "G", "M"));
                        text.Add(GetValue(num, temp.ToList()[j].ten_kh, 0, "", "H", "R"));
                        text.Add(GetValue(num, temp.ToList()[j].ma_so_thue, 0, "", "I", "X"));
                        text.Add(GetValue(num, temp.ToList()[j].ten_vt, 0, "", "J", "AB"));
                        text.Add(GetValue(num, temp.ToList()[j].t_tien, 1, M_IP_TIEN, "K", "AF"));
                        text.Add(GetValue(num, temp.ToList()[j].thue_suat, 2, M_IP_TIEN, "L", "AJ"));
                        text.Add(GetValue(num, temp.ToList()[j].t_thue, 1, M_IP_TIEN, "M", "AN"));
                        text.Add(GetValue(num, temp.ToList()[j].ghi_chu, 0, "", "N", "AR"));
                        text.Add("</Cells>");
                    }
                    text.Add("</Section>");
                }
            }
            // The totals add up every row of data, whatever its ma_ms or bold value.
            string value = SumFunction(data, "t_tien").ToString(M_IP_TIEN);
            // A custom format such as "#,###" turns zero into "", so "0" is written instead.
            if (value == "")
                value = "0";
            // Totals use K_(num+13) and K_(num+14), paired with AF_(num+19) and AF_(num+21).
            // Example: if the last row used 30, the IDs are K_43/AF_49 and K_44/AF_51.
            num = num + 13;
            text.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            text.Add("<Cells>");
            line = "<Cell CellID=\"K_" + num.ToString() + "\"";
            line = line + " CellID2=\"AF_" + "" + (num + 6).ToString() + "\"";
            line = line + " Encode=\"1\"";
            line = line + " Value=\"" + value + "\"/>";
            text.Add(line);
            value = SumFunction(data, "t_thue").ToString(M_IP_TIEN);
            if (value == "")
                value = "0";
            line = "<Cell CellID=\"K_" + "" + (num + 1).ToString() + "\"";
            line = line + " CellID2=\"AF_" + "" + (num + 6 + 2).ToString() + "\"";
            line = line + " Encode=\"1\"";
            line = line + " Value=\"" + value + "\"/>";
            text.Add(line);
            text.Add("</Cells>");
            text.Add("</Section>");
            text.Add("</Sections>");
            try
            {
                // The file is written to temp first so the copy into the chosen path can run with
                // elevated rights.
                File.WriteAllLines(strTempFile, text.ToArray(), Encoding.UTF8);
                string strTempScriptFile = strTempFolder + @"\copy.bat";
                using (StreamWriter sw = new StreamWriter(strTempScriptFile))
                {
                    // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                    sw.WriteLine("@chcp 65001 > nul");
                    // % is doubled so cmd does not read parts of the paths as variables inside the
                    // batch file.
                    sw.WriteLine("copy \"" + strTempFile.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                    sw.WriteLine("Exit %errorlevel%");
                    sw.Close();
                }
                Process process = new Process();
                process.StartInfo.FileName = strTempScriptFile;
                if (IsWinVistaOrHigher())
                {
                    // On Vista and later this asks for elevation. If the user declines,
                    // Process.Start throws, and the catch below handles it.
                    process.StartInfo.Verb = "runas";        //cho run with admin
                }
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();
                Thread.Sleep(2000);
                // Success is judged by the batch exit code and whether the target file exists.
                if (!File.Exists(fileName) || process.ExitCode != 0)
                { JalroTra.ExMessageBox.Show(2720, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return false; }
                else return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                JalroTra.ExMessageBox.Show(2725, "Đường dẫn tập tin không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return false;
            }
        }

        private static bool IsWinVistaOrHigher()
        {
            OperatingSystem OS = Environment.OSVersion;
            return (OS.Version.Major >= 6);
        }



        /// <summary>
        /// Writes one cell. CellID is cell_stt and CellID2 is cell2_(stt+10). type 0 means text, 1
        /// an amount, 2 a rate, 3 a date.
        /// </summary>
        private static string GetValue(int stt, object value, int type, string M_IP_TIEN, string cell, string cell2)
        {
            string result = "<Cell CellID=\"" + cell + "_" + stt.ToString() + "\" CellID2=\"" + cell2 + "_" + (stt + 10).ToString() + "\" Encode=\"1\" Receive=\"1\" Value=\"";
            string result2 = "\" StatusID=\"0001\"/>";
            switch (type)
            {
                case 0:
                    string strTemp;
                    // & is escaped first so the entities added after it are not escaped a second
                    // time.
                    strTemp = value.ToString().Trim().Replace("&", "&amp;");
                    strTemp = strTemp.Replace("\"", "&quot;");
                    strTemp = strTemp.Replace("<", "&lt;");
                    strTemp = strTemp.Replace(">", "&gt;");
                    result = result + strTemp;
                    break;
                case 1:
                    // Null, DBNull or empty becomes "0". Zero is also written as "0", because the
                    // format may render it as empty.
                    if (value == null || value is System.DBNull || value.ToString() == "")
                        result = result + "0";
                    else
                    {
                        decimal d = Convert.ToDecimal(value);
                        if (d == 0)
                            result = result + "0";
                        else
                            result = result + d.ToString(M_IP_TIEN);
                    }
                    break;
                case 2:
                    if (value == null || value is System.DBNull || value.ToString() == "")
                        result = result + "0";
                    else
                    {
                        decimal d = Convert.ToDecimal(value);
                        if (d == 0)
                            result = result + "0";
                        else
                            result = result + d.ToString(M_IP_TIEN);
                    }
                    break;
                case 3:
                    // An empty date gives an empty value. Otherwise value must be a boxed
                    // DateTime, or the cast throws. The fixed culture keeps "/" as the separator
                    // whatever the user's culture.
                    if (value == null || value is System.DBNull || value.ToString() == "")
                        result = result + "";
                    else
                        result = result + ((DateTime)value).ToString("dd/MM/yyyy", new CultureInfo("es-ES", false));
                    break;
            }
            result = result + result2;
            return result;
        }

        /// <summary>
        /// The column must hold decimal values, or Field&lt;decimal?&gt; throws. Null cells are
        /// skipped by Sum.
        /// </summary>
        private static decimal SumFunction(DataTable datatable, string columnname)
        {
            decimal sumOfCol = 0;
            var temp = datatable.AsEnumerable().Sum(x => x.Field<decimal?>(columnname));
            if (temp != null)
                sumOfCol = (decimal)temp;
            return sumOfCol;
        }

        /// <summary>
        /// Writes a one-row section with blank text, an empty date and zero amounts. As with data
        /// rows, the row number is num+1.
        /// </summary>
        static private void WriteEmptySection(int num, List<string> text, string M_IP_TIEN)
        {
            bool first = true;
            string line = "";
            text.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            text.Add("<Cells>");

            num++;
            line = "<Cell CellID=\"C_" + num.ToString() + "\" CellID2=\"AU_" + (num + 10).ToString() + "\"";
            if (first)
            {
                line = line + " FirstCell=\"0\"";
                first = false;
            }
            else
                line = line + " FirstCell=\"1\"";
            line = line + " Encode=\"0\" Receive=\"1\" Value=\"\" StatusID=\"0001\"/>";
            text.Add(line);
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
            text.Add("</Cells>");
            text.Add("</Section>");
        }

    }
}

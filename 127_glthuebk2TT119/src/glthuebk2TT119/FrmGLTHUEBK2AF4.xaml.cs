/*
 * Exports the report's detail rows as an XML file for HTKK, built by hand as lines of text. The
 * form proposes a file name from the report period, lets the user pick a path, and asks before
 * overwriting an existing file. It then calls HTKK.Save, which writes one dynamic section per
 * stt_in group, a blank section, and a totals section. The file is written to the Temp folder
 * first and then copied to the chosen path by a hidden batch file. The isOk flag carries the
 * result of the save from the OK handler to the Closed handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows;
using System.Data.SqlClient;
using Microsoft.Win32;
using SmReport4;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using DalnoLio;
using System.Windows.Controls;


namespace glthuebk2TT119
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK2AF4.xaml
    /// </summary>
    public partial class FrmGLTHUEBK2AF4 : FormFilter
    {
        /// <summary>
        /// Set only by a save in the OK handler; the Closed handler reads it to decide whether to
        /// show the completion message.
        /// </summary>
        bool isOk = false;
        public FrmGLTHUEBK2AF4()
        {
            InitializeComponent();
            
        }

        private void _FrmGLTHUEBK2AF4_Loaded(object sender, RoutedEventArgs e)
        {
            // The default name is the XML folder, then "01_1_GTGT_", the period code from GetQui,
            // and the four-digit year of the end date.
            string name = StartUp.K_XML + string.Format("01_1_GTGT_{0}{1:0000}.xml", this.GetQui(), StartUp.ngay_ct2.Year);
            txtPath.Text = name;
            txtPath.Focus();
        }
        /// <summary>
        /// Returns the two-digit month, such as "05", when the start and end dates fall in the same
        /// month. Otherwise it returns a quarter code chosen by the end month: 3 gives "Q01", 6
        /// "Q02", 9 "Q03", and any other month "Q04".
        /// </summary>
        private string GetQui()
        {
            if (StartUp.ngay_ct1.Month == StartUp.ngay_ct2.Month)
                return string.Format("{0:00}", StartUp.ngay_ct2.Month);
            else
            {
                switch (StartUp.ngay_ct2.Month)
                {
                    case 3:
                        return string.Format("Q{0:00}",1);
                    case 6:
                        return string.Format("Q{0:00}", 2);
                    case 9:
                        return string.Format("Q{0:00}", 3);
                    default:
                        return string.Format("Q{0:00}", 4);
                }
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // No overwrite prompt here, because the OK handler asks about existing files itself.
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = txtPath.Text;

            if (dlg.ShowDialog() == true)
                txtPath.Text = dlg.FileName;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A blank path does nothing and leaves the form open.
            string file = txtPath.Text.Trim();
            if (!string.IsNullOrEmpty(file))
            {
                if (File.Exists(file))
                    if (ExMessageBox.Show(2615, "Tập tin [" + file + "] đã tồn tại, có ghi đè không?", MessageBoxButton.YesNo,
                            MessageBoxImage.Question, MessageBoxResult.No) ==
                        MessageBoxResult.No)
                        return;
                // Saves the rows of the detail table's default view, so its filter and sort order
                // apply. The "#" format writes amounts with no decimals.
                isOk = HTKK.Save(txtPath.Text, StartUp.dsReport.Tables["tbDetail"].DefaultView.ToTable(), "#");
                if (isOk)
                    Close();
                else
                {
                    // On failure the form stays open and the path is selected so it can be edited.
                    txtPath.Focus();
                    txtPath.SelectAll();
                }                    
            }                
        }

        private void _FrmGLTHUEBK2AF4_Closed(object sender, System.EventArgs e)
        {
            if (!isOk) return;
            ExMessageBox.Show(2620, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }
    }

    /// <summary>
    /// Builds the HTKK XML line by line. A counter named num gives each row its cell numbers, and
    /// the sections must be written in order for those numbers to line up.
    /// </summary>
    internal static class HTKK
    {
        /// <summary>
        /// Returns 0 for null, DBNull or an empty string, so rows with no stt_in fall into group 0.
        /// </summary>
        private static int ParseInt(object value)
        {
            if (value == null || value is DBNull || value.ToString() == "") return 0;
            return Convert.ToInt32(value);
        }

        public static bool Save(string fileName, DataTable data, string M_IP_TIEN)
        {
            // The XML is written under the same file name in the Temp folder, and any older copy
            // there is deleted first.
            string temp = Environment.GetEnvironmentVariable("Temp");
            FileInfo fileInfo = new FileInfo(fileName);
            string source = temp + @"\" + fileInfo.Name;
            if (File.Exists(source)) File.Delete(source);

            // The first data row gets number 8, because num is incremented before each row.
            int num = 7;
            List<string> text = new List<string>();
            text.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            text.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            text.Add("<Sections Version=\"321\">");
            // Group keys are the distinct stt_in values, as read by ParseInt, of rows whose ma_thue
            // is DBNull or non-blank, in order of first appearance.
            List<object> rowStt_in = data.AsEnumerable().Where(ct => ct["ma_thue"] is DBNull || ct["ma_thue"].ToString().Trim() != "")
                .GroupBy(gbct => ParseInt(gbct["stt_in"])).Select(gbct => (object)gbct.Key).ToList();
            for (int i = 0; i < rowStt_in.Count; i++)
            {
                if (i != 0)
                {
                    // Leaves a gap of four numbers between groups. For example, if group one's
                    // last row used 9, group two's first row uses 14.
                    num += 4;
                }

                // Takes every row of this group except those whose bold value is "1". Unlike the
                // key selection, this does not filter on ma_thue.
                var table = data.AsEnumerable().Where(tb => ParseInt(tb["stt_in"]) == ParseInt(rowStt_in[i])
                                                       && !tb["bold"].ToString().Trim().Equals("1"))
                        .Select(tb => new
                        {
                            ma_so_hd = tb["loai_hd_thue"],
                            kh_mau_hd = tb["kh_mau_hd"],
                            so_seri = tb["so_seri"],
                            so_ct = tb["so_ct0"],
                            ngay_lct = tb["ngay_ct0"],
                            ten_kh = tb["ten_kh"],
                            ma_so_thue = tb["ma_so_thue"],
                            ten_vt = tb["ten_vt"],
                            t_tien2 = tb["t_tien2"],
                            thue_suat = tb["thue_suat"],
                            t_thue = tb["t_thue"],
                            ghi_chu = tb["ghi_chu"],
                            ma_thue = tb["ma_thue"]
                        }).ToList();
                if (table.Count == 0)
                {
                    // When a group has only bold rows, a section with one blank row takes its
                    // place. num is passed and then incremented, so the blank row's number matches
                    // what the next group expects.
                    WriteEmptySection(num++, text, M_IP_TIEN);
                    continue;
                }

                bool flag1 = true;
                text.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
                for (int index = 0; index < table.Count; ++index)
                {
                    text.Add("<Cells>");
                    ++num;
                    // Each row's cells share num: CellID uses it as is, and CellID2 adds 10. For
                    // example, row 8 gives C_8 and AU_18.
                    var str = "<Cell CellID=\"C_" + num + "\" CellID2=\"AU_" + (num + 10) + "\"";
                    // Only the first row of a section is marked FirstCell="0"; the rows after it
                    // get "1".
                    if (flag1)
                    {
                        str += " FirstCell=\"0\"";
                        flag1 = false;
                    }
                    else
                        str += " FirstCell=\"1\"";
                    string text2 = str + " Encode=\"0\" Receive=\"1\" Value=\"" + table[index].ma_so_hd.ToString().Trim() + "\" StatusID=\"0001\"/>";
                    text.Add(text2);
                    text.Add(GetValue(num, table[index].kh_mau_hd, 0, "", "D", "C"));
                    text.Add(GetValue(num, table[index].so_seri, 0, "", "E", "E"));
                    text.Add(GetValue(num, table[index].so_ct, 0, "", "F", "G"));
                    // Type 3 writes the date as dd/MM/yyyy.
                    text.Add(GetValue(num, table[index].ngay_lct, 3, "", "G", "M"));
                    text.Add(GetValue(num, table[index].ten_kh, 0, "", "H", "R"));
                    text.Add(GetValue(num, table[index].ma_so_thue, 0, "", "I", "X"));
                    text.Add(GetValue(num, table[index].ten_vt, 0, "", "J", "AB"));
                    // Amounts are written with the caller's number format, and zero is written as
                    // "0".
                    text.Add(GetValue(num, table[index].t_tien2, 1, M_IP_TIEN, "K", "AF"));
                    text.Add(GetValue(num, table[index].t_thue, 1, M_IP_TIEN, "M", "AN"));
                    text.Add(GetValue(num, table[index].ghi_chu, 0, "", "N", "AR"));
                    text.Add("</Cells>");
                }
                text.Add("</Section>");
            }
            // After the groups, num jumps by four and one blank dynamic section follows.
            num += 4;
            WriteEmptySection(num++, text, M_IP_TIEN);
            text.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            text.Add("<Cells>");
            // A further gap of four comes before the totals, which use H_num, H_num+1 and H_num+2,
            // with CellID2 V_num+10, V_num+12 and V_num+14.
            num += 4;
            // text3 is the sum of t_tien2 for tax codes 00, 05, 10 and KT, and text4 is the sum of
            // t_thue for 00, 05 and 10. With the "#" format a total of 0 formats as an empty
            // string, and the next two lines turn that into "0".
            string text3 = SumFunction(data, 1).ToString(M_IP_TIEN);
            string text4 = SumFunction(data, 3).ToString(M_IP_TIEN);
            if (text3 == "") text3 = "0";
            if (text4 == "") text4 = "0";
            var str2 = "<Cell CellID=\"H_" + num + "\"";
            str2 += " CellID2=\"V_" + (num + 10) + "\"";
            str2 += " Encode=\"1\"";
            // The first total cell is always written as 0.
            str2 += " Value=\"0\"/>";
            text.Add(str2);
            var str3 = "<Cell CellID=\"H_" + (num + 1) + "\"";
                str3 += " CellID2=\"V_" + (num + 10 + 2) + "\"";
                str3 += " Encode=\"1\"";
                str3 += " Value=\"" + text3 + "\"/>";
            text.Add(str3);
            var str4 = "<Cell CellID=\"H_" + (num + 2) + "\"";
                str4 += " CellID2=\"V_" + (num + 10 + 4) + "\"";
                str4 += " Encode=\"1\"";
                str4 +=  " Value=\"" + text4 + "\"/>";
            text.Add(str4);
            text.Add("</Cells>");
            text.Add("</Section>");
            text.Add("</Sections>");
            try
            {
                File.WriteAllLines(source, text.ToArray(), Encoding.UTF8);
                string line1 = temp + "\\copy.bat";
                StreamWriter writer = new StreamWriter(line1);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                writer.WriteLine("@chcp 65001 > nul");
                // Percent signs are doubled because cmd would otherwise expand them as variables
                // inside the batch file.
                writer.WriteLine("copy \"" + source.Replace("%", "%%") + "\" \"" + fileName.Replace("%", "%%") + "\"");
                // Passes copy's exit code back as the process exit code checked below.
                writer.WriteLine("Exit %errorlevel%");
                writer.Close();
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = line1
                    }
                };
                // On Windows major version 6 or higher, the batch file is started with the "runas"
                // verb, which asks Windows for elevation.
                if (IsWinVistaOrHigher()) {
                    process.StartInfo.Verb = "runas";
                }
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                // Waits for the copy to finish so the checks below see its exit code and result.
                process.WaitForExit();
                // Both conditions must hold: the target must exist and copy must have exited with
                // 0.
                if (!File.Exists(fileName) || process.ExitCode != 0)
                {
                    ExMessageBox.Show(2625, "Đường dẫn file không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                ExMessageBox.Show(2630, "Đường dẫn tập tin không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
        }

        /// <summary>
        /// Writes a dynamic section with one row whose text and date cells are empty and whose
        /// amount cells are 0. It uses num+1, so the caller passes num and then increments it to
        /// keep the numbering aligned.
        /// </summary>
        private static void WriteEmptySection(int num, List<string> text, string M_IP_TIEN)
        {
            bool flag1 = true;
            string line1  = "";
            text.Add("<Section Dynamic=\"1\" MaxRows=\"0\">");
            text.Add("<Cells>");
            ++num;
            line1 = "<Cell CellID=\"C_" + num + "\" CellID2=\"AU_" + (num + 10) + "\"";
            if (flag1)
            {
                line1 += " FirstCell=\"0\"";
                flag1 = false;
            }
            else
                line1 += " FirstCell=\"1\"";
            line1 += " Encode=\"0\" Receive=\"1\" Value=\"\" StatusID=\"0001\"/>";
            text.Add(line1);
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
            // Compares only the major version number.
            OperatingSystem OS = Environment.OSVersion;
            return (OS.Version.Major >= 6);
        }
        
        /// <summary>
        /// Builds one cell element. The type picks the formatting: 0 for escaped text, 1 for a
        /// formatted number, 2 for a number followed by "%", and 3 for a date.
        /// </summary>
        private static string GetValue(
            int stt,
            object value,
            int type,
            string M_IP_TIEN,
            string cell,
            string cell2)
        {
            string text = "<Cell CellID=\"" + cell + "_" + stt + "\" CellID2=\"" + cell2 + "_" + (stt + 10) + "\" Encode=\"1\" Receive=\"1\" Value=\"";
            string str = "\" StatusID=\"0001\"/>";
            switch (type)
            {
                case 0:
                    // The ampersand is escaped first; otherwise the entities added on the next
                    // lines would be escaped a second time.
                    string temp = value.ToString().Trim().Replace("&", "&amp;");
                    temp = temp.Replace("\"", "&quot;");
                    temp = temp.Replace("<", "&lt;");
                    temp = temp.Replace(">", "&gt;");
                    text = text + temp;
                    break;
                case 1:
                    // Null, DBNull, an empty value and a zero value all produce "0". Any other
                    // value is converted to decimal and formatted; with "#", 1234.6 becomes
                    // "1235".
                    if (value == null || value is DBNull || value.ToString() == "") text += "0";
                    else
                    {
                        decimal num = Convert.ToDecimal(value);
                        if (num == 0M) text += "0";
                        else
                            text += num.ToString(M_IP_TIEN);
                    }
                    break;
                case 2:
                    if (value == null || value is DBNull || value.ToString() == "") text = text ?? "";
                    else
                    {
                        decimal num = Convert.ToDecimal(value);
                        if (num == 0M) text += "0";
                        else
                            text += num.ToString(M_IP_TIEN);
                        text += "%";
                    }
                    break;
                case 3:
                    if (value == null || value is DBNull || value.ToString() == "") text = text ?? "";
                    else
                        text += ((DateTime)value).ToString("dd/MM/yyyy", new CultureInfo("es-ES", false));
                    break;
            }
            return text + str;
        }

        /// <summary>
        /// Sums over every row of the table, bold rows included. Selector 1 adds t_tien2 for tax
        /// codes 00, 05, 10 and KT, selector 2 adds t_tien2 without KT, and selector 3 adds t_thue
        /// for 00, 05 and 10. Blank amounts are skipped, and other amounts are parsed with the
        /// current culture.
        /// </summary>
        private static decimal SumFunction(DataTable datatable, int loai)
        {
            decimal num = 0M;
            foreach (DataRow dataRow in datatable.Rows)
            {
                if (loai == 1 && (dataRow["ma_thue"].ToString().Trim() == "00"
                                  || dataRow["ma_thue"].ToString().Trim() == "05"
                                  || dataRow["ma_thue"].ToString().Trim() == "10"
                                  || dataRow["ma_thue"].ToString().Trim() == "KT") &&
                    !string.IsNullOrEmpty(dataRow["t_tien2"].ToString().Trim()))
                    num += decimal.Parse(dataRow["t_tien2"].ToString().Trim());
                if (loai == 2 && (dataRow["ma_thue"].ToString().Trim() == "00"
                                  || dataRow["ma_thue"].ToString().Trim() == "05"
                                  || dataRow["ma_thue"].ToString().Trim() == "10")
                     && !string.IsNullOrEmpty(dataRow["t_tien2"].ToString().Trim()))
                    num += decimal.Parse(dataRow["t_tien2"].ToString().Trim());
                if (loai == 3
                    && (dataRow["ma_thue"].ToString().Trim() == "00"
                        || dataRow["ma_thue"].ToString().Trim() == "05"
                        || dataRow["ma_thue"].ToString().Trim() == "10")
                    && !string.IsNullOrEmpty(dataRow["t_thue"].ToString().Trim()))
                    num += decimal.Parse(dataRow["t_thue"].ToString().Trim());
            }
            return num;
        }
    }
}

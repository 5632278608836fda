/*
 * Lets the user choose an XML file path and writes the rows of StartUp.dtZcgtspdv to it as cell
 * records. On load the form builds a default path from StartUp.K_XML, the code before the first
 * ':' in StartUp.M_TT_QD and the year of StartUp._ngay_ct1, and stores that code in the static
 * Mau. On OK, HTKK.Save reads Mau to choose between Save48 and Save15, so Mau must be set by the
 * load handler before Save runs. Both writers number cells from row 39 and add a blank cell and
 * today's date after the data rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using JalroTra;
using SmReport;
using LorlaNor;


namespace Zcgtspdv
{
    public partial class HtkkExportForm : FormFilter
    {
        /// <summary>
        /// Static, so it is shared by every instance and holds the value from whichever form loaded
        /// last; HTKK reads it through Mau.
        /// </summary>
        private static string mau;
        public HtkkExportForm()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// When saving fails, the form stays open with focus on the path so the user can correct
        /// it; only a successful save shows the completion message and closes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(txtPath.Text, StartUp.dtZcgtspdv))
            {
                txtPath.Focus();
                return;
            }
            ExMessageBox.Show(3100, 
                StartupBase.SysObj, 
                "Chương trình đã thực hiện xong!", "", 
                System.Windows.MessageBoxButton.OK, 
                System.Windows.MessageBoxImage.Asterisk);
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            string path = Path.GetDirectoryName(txtPath.Text);
            // Changes the process-wide current directory so the dialog opens in the folder of the
            // path already typed.
            if (Directory.Exists(path)) Directory.SetCurrentDirectory(path);
            // No overwrite prompt here because Save15 and Save48 ask about overwriting before they
            // write.
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.AddExtension = true;
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = "File HTKK (*.Xml)|*.xml";
            saveFileDialog.FileName = Path.GetFileName(txtPath.Text);
            // txtPath changes only when the user confirms the dialog.
            if ((bool)(saveFileDialog.ShowDialog() == true )) txtPath.Text = saveFileDialog.FileName;
        }

        public static string Mau
        {
            get { return mau; }
            set { mau = value; }
        }

        private void FrmZcgtspdvF4_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the text before the first ':' with spaces trimmed, so "48 : x" gives "48"; a
            // value with no ':' is used whole.
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
            // Adds a separator only when K_XML does not already end with a backslash.
            string path = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\")
                                 ? StartUp.K_XML : StartUp.K_XML + "\\\\";
            // Codes ending in "48" or "138" get a file name of the form 48_04_LCTTGT_{year}.XML,
            // and all others 15_04_LCTTGT10_{year}.XML, with the year taken from _ngay_ct1.
            if (Mau.EndsWith("48") || Mau.EndsWith("138"))
                path += string.Format("48_04_LCTTGT_{0}.XML", StartUp._ngay_ct1.Year);
            else
                path += string.Format("15_04_LCTTGT10_{0}.XML", StartUp._ngay_ct1.Year);
            txtPath.Text = path;
            SysFunc.LoadIcon(this);
        }
    
    }



    static class HTKK
    {
        /// <summary>
        /// Uses the same "48"/"138" test as the load handler, so the writer matches the default
        /// file name.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            if (HtkkExportForm.Mau.EndsWith("48") || HtkkExportForm.Mau.EndsWith("138")) return Save48(fileName, data);
            return Save15(fileName, data);
        }
        public static bool Save15(string fileName, DataTable data)
        {
            // The prompt defaults to No, and answering No returns false without writing anything.
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, StartupBase.SysObj,
                    string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.No) return false;
            }

            string tmp = Environment.GetEnvironmentVariable("Temp");
            FileInfo fileInfo = new FileInfo(fileName);
            string tmp1 = tmp + @"\" + fileInfo.Name;

            // Clears any file in the Temp folder that has the same name as the target.
            if (File.Exists(tmp1)) File.Delete(tmp1);

            List<string> text = new List<string>();
            text.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            text.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            text.Add("<Sections Version=\"130\">");
            text.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            text.Add("<Cells>");
            string s;
            // i and j always move together and give the row part of CellID and CellID2; the first
            // written row is 39.
            int i = 39;
            int j = 39;
            string cell = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Receive=\"1\" Value=\"{4}\"/>";
        
            // Rows whose in_ck is not "1" are skipped without using a row number, while printed
            // rows with a blank ma_so take up a number but write nothing. For example, rows (in_ck
            // 1, ma_so "01"), (1, ""), (0, "05"), (1, "02") produce cells at 39, none at 40,
            // nothing for the third, and cells at 41.
            foreach (DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1") continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    i++;
                    j++;
                    continue;
                }
                Debug.WriteLine(string.Format("{0}:{1}={2}", row["ma_so"], i, row["chi_tieu"]));
                // Each printed row writes three cells: P with th_minh escaped for XML, R with
                // ky_nay and W with ky_truoc.
                s = string.Format(cell, "P", i, "P", j, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                text.Add(s);
                s = string.Format(cell, "R", i, "R", j, NToS(row["ky_nay"]));
                text.Add(s);
                s = string.Format(cell, "W", i, "W", j, NToS(row["ky_truoc"]));
                text.Add(s);

                i++;
                j++;
            }
            // Leaves one row gap before an empty R cell and then two more before the date; if the
            // last data row was 45, i is 46 after the loop, the empty cell goes at R_47 and the
            // date at R_49.
            i++; j++;
            s = string.Format(cell, "R", i, "R", j, "");
            text.Add(s);
            i += 2; j += 2;
            s = string.Format(cell, "R", i, "R", j, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            text.Add(s);
            text.Add("</Cells>");
            text.Add("</Section>");
            text.Add("</Sections>");
            try
            {
                try
                {
                    // Any write error is reported as a path message and returns false, and any
                    // other exception is logged by the outer catch.
                    System.IO.File.WriteAllLines(fileName, text.ToArray(),Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // Checks again that the file exists after writing before reporting success.
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        public static bool Save48(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, StartupBase.SysObj,
                    string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.No) return false;
            }

            string tmp = Environment.GetEnvironmentVariable("Temp");
            FileInfo fileInfo = new FileInfo(fileName);
            string tmp1 = tmp + @"\" + fileInfo.Name;

            if (File.Exists(tmp1)) File.Delete(tmp1);

            List<string> text = new List<string>();
            text.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            text.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            text.Add("<Sections Version=\"130\">");
            text.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            text.Add("<Cells>");
            string s;
            int i = 39;
            int j = 39;
            // Differs from Save15 only in this template, which has no Receive attribute, and in
            // the message number used when the write fails.
            string cell = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>"; 
            foreach (DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1") continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    i++;
                    j++;
                    continue;
                }
                Debug.WriteLine(string.Format("{0}:{1}={2}", row["ma_so"], i, row["chi_tieu"]));
                s = string.Format(cell, "P", i, "P", j, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                text.Add(s);
                s = string.Format(cell, "R", i, "R", j, NToS(row["ky_nay"]));
                text.Add(s);
                s = string.Format(cell, "W", i, "W", j, NToS(row["ky_truoc"]));
                text.Add(s);

                i++;
                j++;
            }
            i += 1; j += 1;
            s = string.Format(cell, "R", i, "R", j, "");
            text.Add(s);
            i += 2; j += 2;
            s = string.Format(cell, "R", i, "R", j, DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            text.Add(s);
            text.Add("</Cells>");
            text.Add("</Section>");
            text.Add("</Sections>");
            try
            {
                try
                {
                    File.WriteAllLines(fileName, text.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3102, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (!File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        /// <summary>
        /// Turns null or DBNull into "0" and otherwise formats a boxed decimal with no decimal
        /// places, so 1234.4 becomes "1234". Values of any other type throw an
        /// InvalidCastException, and because these calls run before the try blocks, the exception
        /// leaves Save.
        /// </summary>
        private static Object NToS(Object value)
        {
            if (value == null || value == DBNull.Value) return "0";
            return ((decimal)value).ToString("0");
        }
    }
}

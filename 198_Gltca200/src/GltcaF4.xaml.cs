/*
 * Builds an XML cell file from the rows of StartUp.dtGltca and writes it to a path the user can
 * edit. When the form loads, it takes a layout key from the setting StartUp.M_TT_QD, stores it in
 * the static Mau and proposes a file name. The browse button can replace that path. OK calls
 * HTKK.Save, which checks Mau in the same order the loader used and hands off to one writer. Each
 * writer asks before overwriting, builds the lines in memory, writes them as UTF-8 and returns
 * true only when the file exists afterwards; the form closes only then.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using DalnoLio;
using SmErrorLib;
using SmReport4;
using System.Collections.Generic;
using System.IO;


namespace Gltca200
{
    /// <summary>
    /// Interaction logic for GltcaF4.xaml
    /// </summary>
    public partial class GltcaF4: FormFilter
    {
        /// <summary>
        /// Shared static state: it is set when the form loads and read by HTKK.Save, so the load
        /// handler must run before any save. Every instance of the form shares this one value.
        /// </summary>
        public static string Mau { get; set; }
        public GltcaF4()
        {
            InitializeComponent();
        }
        private void FrmGltcaF4_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the text before the first colon is kept, trimmed; for example "200: abc" gives
            // "200". A value with no colon is used whole, trimmed.
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
            // Appends a separator to K_XML unless it already ends with a backslash, so the file
            // name below does not run into the folder name.
            var path = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\";
            // These checks run in the same order as in HTKK.Save, so the proposed name matches the
            // layout that will be written. A key such as "138" takes this branch before the "200"
            // and "133" tests are reached.
            if (Mau.Contains("48") || Mau.Contains("138"))
            {
                // For a start date in year N this gives "48_04_LCTTGT_N.xml"; only the year of
                // _ngay_ct1 is used.
                path += $"48_04_LCTTGT_{StartUp._ngay_ct1.Year}.xml";
            }
            else if (Mau.Contains("200"))
            {
                // A version of "1" gives the name without a suffix; any other value adds "_226".
                // This follows the same version split that Save200 uses to pick its cell
                // templates.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                    path += $"200_04_LCTTGT_{StartUp._ngay_ct1.Year}_{StartUp._ngay_ct1:ddMMyyyy}_{StartUp._ngay_ct2:ddMMyyyy}_{StartUp.M_MA_NT0}.xml";
                else
                    path += $"200_04_LCTTGT_{StartUp._ngay_ct1.Year}_{StartUp._ngay_ct1:ddMMyyyy}_{StartUp._ngay_ct2:ddMMyyyy}_{StartUp.M_MA_NT0}_226.xml";
            }
            else if (Mau.Contains("133"))
            {
                // The second ';'-separated field of M_MAU_TT_QD, trimmed, picks "B01B" when it is
                // "1" and "B01A" otherwise.
                var sss = StartUp.M_MAU_TT_QD.Split(';');
                // The version test works as in the 200 branch: "1" leaves out the "_232" suffix
                // that other versions add.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                    path += $"133_{(sss[1].Trim().Equals("1")?"B01B":"B01A")}_04_LCTTGT_{StartUp._ngay_ct1.Year}_{StartUp._ngay_ct1:ddMMyyyy}_{StartUp._ngay_ct2:ddMMyyyy}.xml";
                else
                    path += $"133_{(sss[1].Trim().Equals("1") ? "B01B" : "B01A")}_04_LCTTGT_{StartUp._ngay_ct1.Year}_{StartUp._ngay_ct1:ddMMyyyy}_{StartUp._ngay_ct2:ddMMyyyy}_232.xml";
            }
            // If the key matches none of the branches, only the folder is shown, and HTKK.Save
            // would then use the 200 layout.
            txtPath.Text = path;
        }

        /// <summary>
        /// HTKK.Save returns false when the user declines to overwrite, when the write fails or
        /// when an exception is logged. In those cases focus goes back to the path box and the
        /// window stays open so the path can be corrected.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(txtPath.Text, StartUp.dtGltca))
            {
                txtPath.Focus();
                return;
            }
            // This is reached only after the writer has confirmed that the file exists. A
            // completion message is shown and then the form closes.
            ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.Close();
        }

        /// <summary>
        /// Opens a save dialog that starts in the folder of the current path and shows the current
        /// file name.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var saveFile = new Microsoft.Win32.SaveFileDialog();
            var path = Path.GetDirectoryName(txtPath.Text);
            // Directory.Exists returns false for a null or missing folder, so the working
            // directory changes only when the folder is real. The change applies to the whole
            // process, not only to this dialog.
            if (Directory.Exists(path)) Directory.SetCurrentDirectory(path);
            // The dialog does not ask about overwriting because every Save writer asks its own
            // question before writing.
            saveFile.OverwritePrompt = false;
            saveFile.AddExtension = true;
            saveFile.DefaultExt = "xml";
            saveFile.Filter = @"File HTKK (*.Xml)|*.xml";
            saveFile.FileName = Path.GetFileName(txtPath.Text);
            // ShowDialog returns a nullable bool, and only true replaces the text. If the dialog
            // is cancelled, the proposed path stays unchanged.
            if (saveFile.ShowDialog() == true) txtPath.Text = saveFile.FileName;
        }
    }

    /// <summary>
    /// Static writers for the XML cell file. Each Save method takes the target path and the table
    /// and returns true only when the file was written and found on disk afterwards.
    /// </summary>
    internal static class HTKK
    {
        /// <summary>
        /// 48 and 138, then 200, then 133 are matched as substrings, in that order. Any other
        /// key uses the 200 layout.
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            // Mau must already be set by the form's load handler, because every branch here reads
            // it.
            if (GltcaF4.Mau.Contains("48") || GltcaF4.Mau.Contains("138")) return Save48(fileName, data);
            if (GltcaF4.Mau.Contains("200")) return Save200(fileName, data);
            if (GltcaF4.Mau.Contains("133")) return Save133(fileName, data);
            return Save200(fileName, data);

        }
        /// <summary>
        /// Writes the 133 layout. Kept rows start at row 39. Version "1" writes three plain cells
        /// per row; other versions write three cells with paths built from ma_so.
        /// </summary>
        public static bool Save133(string fileName, DataTable data)
        {
            // The question defaults to No. A No answer returns false before anything is built or
            // written.
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, $"Tập tin [{fileName}] đã tồn tại, có ghi đè không?", MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.No) return false;
            }
            // A file with the same name in the folder from the Temp environment variable is
            // removed before the new file is built.
            string temp = Environment.GetEnvironmentVariable("Temp");
            var fi = new FileInfo(fileName);
            var tempFileName = temp + @"\" + fi.Name;
            if (File.Exists(tempFileName)) File.Delete(tempFileName);

            // Each list entry becomes one line of the file, and the closing tags are added after
            // the rows.
            var xmlSave = new List<string>();
            xmlSave.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            xmlSave.Add("<Sections Version=\"382\">");
            xmlSave.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            xmlSave.Add("<Cells>");
            // The header cell set depends on the version: "1" gets a single empty D_34 cell, and
            // other versions get D_34 and D_35 set to False with control attributes.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("1")) xmlSave.Add("<Cell CellID=\"D_34\" CellID2=\"D_34\" Encode=\"0\" Value=\"\"/>");
            else
            {
                xmlSave.Add("<Cell CellID=\"D_34\" CellID2=\"D_34\" Encode=\"0\" Value=\"False\" Controltype=\"2\" Path=\"path_null_24\" />");
                xmlSave.Add("<Cell CellID=\"D_35\" CellID2=\"\" Controltype=\"2\" Path=\"D35\" Encode=\"0\" Value=\"False\" />");
            }

            // colx and coly always advance together, so CellID and CellID2 always carry the same
            // row number.
            int colx = 39, coly = 39;

            // {0} and {2} are column letters, {1} and {3} are row numbers, and {4} is the value.
            var sTemp_my = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            // The explanation cell has an empty value, and its path ends with the row's ma_so. In
            // this layout CellID2 uses column O, not P.
            var sTemp_sds = "<Cell CellID=\"P_{0}\" CellID2=\"O_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"PL_LCTTGT/ThuyetMinh/ct{2}\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />";
            var sTemp_ks = "<Cell CellID=\"R_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTGT/NamNay/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"885401\" />";
            var sTemp_ktr = "<Cell CellID=\"W_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTGT/NamTruoc/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"885401\" />";

            // Row numbers come from the order of the rows in the table. Only rows whose in_ck is
            // "1" take a number.
            foreach (DataRow row in data.Rows)
            {
                // Filtered rows do not move the counters, so they take no row number.
                if (row["in_ck"].ToString() != "1") continue;
                // A kept row with a blank ma_so writes no cells but still uses up a row number.
                // For example, kept rows "01", blank, "02" land on rows 39, (40 unused), 41.
                if (row["ma_so"].ToString().Trim() == "")
                {
                    colx++; coly++;
                    continue;
                }
                // Debug.WriteLine is compiled only when DEBUG is defined, so release builds skip
                // this trace.
                System.Diagnostics.Debug.WriteLine($"{row["ma_so"]}:{colx}={row["chi_tieu"]}");
                string s;

                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                {
                    // Version "1" writes P as an empty value, R from ky_nay for this period and W
                    // from ky_truoc for the prior period, all on the same row number.
                    s = string.Format(sTemp_my, "P", colx, "O", coly, string.Empty);
                    xmlSave.Add(s);
                    s = string.Format(sTemp_my, "R", colx, "R", coly, NToS(row["ky_nay"]));
                    xmlSave.Add(s);
                    s = string.Format(sTemp_my, "W", colx, "W", coly, NToS(row["ky_truoc"]));
                    xmlSave.Add(s);
                }
                else
                {
                    // Other versions write the same three columns using templates that carry ma_so
                    // in their paths and bounds of ±999999999999999 on the amount cells.
                    s = string.Format(sTemp_sds, colx, coly, row["ma_so"].ToString().Trim());
                    xmlSave.Add(s);
                    s = string.Format(sTemp_ks, colx, coly, NToS(row["ky_nay"]), row["ma_so"].ToString().Trim());
                    xmlSave.Add(s);
                    s = string.Format(sTemp_ktr, colx, coly, NToS(row["ky_truoc"]), row["ma_so"].ToString().Trim());
                    xmlSave.Add(s);
                }
                colx++; coly++;
            }

            xmlSave.Add("</Cells>");
            xmlSave.Add("</Section>");
            xmlSave.Add("</Sections>");

            // The outer catch handles any exception that the inner catch does not, such as one
            // from File.Exists, and logs it through ErrorLog.CatchMessage.
            try
            {
                try
                {
                    // Creates or replaces the file and writes the lines in UTF-8 through
                    // Encoding.UTF8, which also writes a byte-order mark.
                    File.WriteAllLines(fileName, xmlSave.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    // Any failure while writing, not only a missing folder, shows this message and
                    // returns false. This catch does not log the exception.
                    DalnoLio.ExMessageBox.Show(3107,
                        "Đường dẫn file không tồn tại!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // The file is checked again after the write, so true is returned only when the
                // file is really there.
                if (!File.Exists(fileName))
                {
                    DalnoLio.ExMessageBox.Show(3110,
                        "Đường dẫn file không tồn tại!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Writes the 200 layout in the same steps as Save133, with kept rows starting at 47.
        /// Version "1" writes only the R and W cells. Other versions also write a P cell and then
        /// add fixed sign-off cells after the rows.
        /// </summary>
        public static bool Save200(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, $"Tập tin [{fileName}] đã tồn tại, có ghi đè không?", MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.No) return false;
            }
            string temp = Environment.GetEnvironmentVariable("Temp");
            var fi = new FileInfo(fileName);
            var tempFileName = temp + @"\" + fi.Name;
            if (File.Exists(tempFileName)) File.Delete(tempFileName);

            var xmlSave = new List<string>();
            xmlSave.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            xmlSave.Add("<Sections Version=\"335\">");
            xmlSave.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            xmlSave.Add("<Cells>");
            // The single header cell C_43 is empty for version "1" and "0" with a control type for
            // other versions.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("1")) xmlSave.Add("<Cell CellID=\"C_43\" CellID2=\"C_43\" Encode=\"0\" Value=\"\"/>");
            else xmlSave.Add("<Cell CellID=\"C_43\" CellID2=\"C_43\" Encode=\"0\" Value=\"0\" Controltype=\"2\"/>");

            // Starting at 47, the first kept row produces R_47 and W_47, the next R_48 and W_48,
            // and so on.
            int colx = 47, coly = 47;

            var sTemp_my = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            // Unlike the 133 layout, CellID2 of the explanation cell uses column P here.
            var sTemp_sds = "<Cell CellID=\"P_{0}\" CellID2=\"P_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"PL_LCTTGT/ThuyetMinh/ct{2}\" MaxLen=\"50\" HelpContextID=\"78001\" />";
            var sTemp_ks = "<Cell CellID=\"R_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTGT/NamNay/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"78501\" />";
            var sTemp_ktr = "<Cell CellID=\"W_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTGT/NamTruoc/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"78501\" />";

            foreach (DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1") continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    colx++; coly++;
                    continue;
                }
                System.Diagnostics.Debug.WriteLine($"{row["ma_so"]}:{colx}={row["chi_tieu"]}");
                string s;
                if (StartUp.M_VERSION_HTKK.Trim().Equals("1"))
                {
                    s = string.Format(sTemp_my, "R", colx, "R", coly, NToS(row["ky_nay"]));
                    xmlSave.Add(s);
                    s = string.Format(sTemp_my, "W", colx, "W", coly, NToS(row["ky_truoc"]));
                    xmlSave.Add(s);
                }
                else
                {
                    s = string.Format(sTemp_sds, colx, coly, row["ma_so"].ToString().Trim());
                    xmlSave.Add(s);
                    s = string.Format(sTemp_ks, colx, coly, NToS(row["ky_nay"]), row["ma_so"].ToString().Trim());
                    xmlSave.Add(s);
                    s = string.Format(sTemp_ktr, colx, coly, NToS(row["ky_truoc"]), row["ma_so"].ToString().Trim());
                    xmlSave.Add(s);
                }
                colx++; coly++;
            }
            // The sign-off cells use fixed IDs, so their position does not depend on how many rows
            // were written.
            if (!StartUp.M_VERSION_HTKK.Trim().Equals("1"))
            {
                xmlSave.Add("<Cell CellID=\"F_89\" CellID2=\"F_89\" Encode=\"0\" Value=\"0\" Controltype=\"0\" Path=\"PL_LCTTGT/PhanKy/nguoiLapBieu\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                xmlSave.Add("<Cell CellID=\"F_91\" CellID2=\"F_91\" Encode=\"0\" Value=\"0\" Controltype=\"0\" Path=\"PL_LCTTGT/PhanKy/keToanTruong\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
                // The date is formatted with a fixed vi-VN culture, so the day/month/year order
                // and separator do not depend on the machine's regional settings.
                var s = $"<Cell CellID=\"T_91\" CellID2=\"T_91\" Encode=\"0\" Value=\"{DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN"))}\" Controltype=\"14\" Path=\"PL_LCTTGT/PhanKy/ngayLap\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />";
                xmlSave.Add(s);
                xmlSave.Add("<Cell CellID=\"T_89\" CellID2=\"T_89\" Encode=\"0\" Value=\"LE VAN BINH\" Controltype=\"0\" Path=\"PL_LCTTGT/PhanKy/giamDoc\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");

            }
            xmlSave.Add("</Cells>");
            xmlSave.Add("</Section>");
            xmlSave.Add("</Sections>");

            try
            {
                try
                {
                    File.WriteAllLines(fileName, xmlSave.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    DalnoLio.ExMessageBox.Show(3107,
                        "Đường dẫn file không tồn tại!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (!File.Exists(fileName))
                {
                    DalnoLio.ExMessageBox.Show(3110,
                        "Đường dẫn file không tồn tại!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Builds the 130-version layout: one template with a Receive attribute, rows starting at
        /// 39 and the P column filled from th_minh. After the rows it writes two extra R cells. The
        /// overwrite, temp-file and write steps work as in Save133.
        /// </summary>
        public static bool Save15(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, $"Tập tin [{fileName}] đã tồn tại, có ghi đè không?", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return false;
            }
            string temp = Environment.GetEnvironmentVariable("Temp");
            var fi = new FileInfo(fileName);
            var tempFileName = temp + @"\" + fi.Name;
            if (File.Exists(tempFileName)) File.Delete(tempFileName);

            var xmlSave = new List<string>();
            xmlSave.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            xmlSave.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            xmlSave.Add("<Sections Version=\"130\">");
            xmlSave.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            xmlSave.Add("<Cells>");

            string s;
            int colx = 39, coly = 39;

            // The same placeholder order as sTemp_my in the other writers, with Receive="1" added.
            var sTemp = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Receive=\"1\" Value=\"{4}\"/>";

            foreach (DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1") continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    colx++; coly++;
                    continue;
                }
                System.Diagnostics.Debug.WriteLine($"{row["ma_so"]}:{colx}={row["chi_tieu"]}");
                // SecurityElement.Escape turns <, >, &, " and ' into entities, so explanation text
                // such as "A & B" becomes "A &amp; B" and cannot break the Value attribute.
                // Amounts from NToS contain only digits and a minus sign, so they need no
                // escaping.
                s = string.Format(sTemp, "P", colx, "P", coly, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                xmlSave.Add(s);
                s = string.Format(sTemp, "R", colx, "R", coly, NToS(row["ky_nay"]));
                xmlSave.Add(s);
                s = string.Format(sTemp, "W", colx, "W", coly, NToS(row["ky_truoc"]));
                xmlSave.Add(s);
                colx++; coly++;
            }
            // The trailing cells skip rows. If the last row number used in the loop was 50, colx
            // is 51 after the loop, so the empty cell lands on R_52 and the date on R_54.
            colx++; coly++;
            s = string.Format(sTemp, "R", colx, "R", coly, "");
            xmlSave.Add(s);
            colx += 2; coly += 2;
            s = string.Format(sTemp, "R", colx, "R", coly,
                DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            xmlSave.Add(s);

            xmlSave.Add("</Cells>");
            xmlSave.Add("</Section>");
            xmlSave.Add("</Sections>");

            try
            {
                try
                {
                    File.WriteAllLines(fileName, xmlSave.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    DalnoLio.ExMessageBox.Show(3107,
                        "Đường dẫn file không tồn tại!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (!File.Exists(fileName))
                {
                    DalnoLio.ExMessageBox.Show(3110,
                        "Đường dẫn file không tồn tại!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Writes the 48/138 layout. It matches Save15 line for line except that its template has
        /// no Receive attribute and a write failure shows message id 3102.
        /// </summary>
        public static bool Save48(string fileName, DataTable data)
        {
            if (File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, $"Tập tin [{fileName}] đã tồn tại, có ghi đè không?", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return false;
            }
            string temp = Environment.GetEnvironmentVariable("Temp");
            var fi = new FileInfo(fileName);
            var tempFileName = temp + @"\" + fi.Name;
            if (File.Exists(tempFileName)) File.Delete(tempFileName);

            var xmlSave = new List<string>();
            xmlSave.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            xmlSave.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            xmlSave.Add("<Sections Version=\"130\">");
            xmlSave.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            xmlSave.Add("<Cells>");

            string s;
            int colx = 39, coly = 39;

            var sTemp = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            foreach (DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1") continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    colx++; coly++;
                    continue;
                }
                System.Diagnostics.Debug.WriteLine($"{row["ma_so"]}:{colx}={row["chi_tieu"]}");
                // Escaped for the same reason as in Save15: the explanation text goes inside a
                // quoted attribute.
                s = string.Format(sTemp, "P", colx, "P", coly, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                xmlSave.Add(s);
                s = string.Format(sTemp, "R", colx, "R", coly, NToS(row["ky_nay"]));
                xmlSave.Add(s);
                s = string.Format(sTemp, "W", colx, "W", coly, NToS(row["ky_truoc"]));
                xmlSave.Add(s);
                colx++; coly++;
            }
            // Leaves the same row gaps as in Save15: one unused row, an empty R cell, one more
            // unused row, then today's date.
            colx++; coly++;
            s = string.Format(sTemp, "R", colx, "R", coly, "");
            xmlSave.Add(s);
            colx += 2; coly += 2;
            s = string.Format(sTemp, "R", colx, "R", coly,
                DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            xmlSave.Add(s);

            xmlSave.Add("</Cells>");
            xmlSave.Add("</Section>");
            xmlSave.Add("</Sections>");

            try
            {
                try
                {
                    File.WriteAllLines(fileName, xmlSave.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    DalnoLio.ExMessageBox.Show(3102,
                        "Đường dẫn file không tồn tại!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (!File.Exists(fileName))
                {
                    DalnoLio.ExMessageBox.Show(3110,
                        "Đường dẫn file không tồn tại!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Null or DBNull becomes "0". Any other value must be a boxed decimal for the unboxing
        /// cast to succeed, and is then formatted with no decimals, so 1234.6 gives "1235" and
        /// -12.4 gives "-12".
        /// </summary>
        private static object NToS(object value)
        {
            return value == null || value == DBNull.Value ? "0" : ((decimal) value).ToString("0");
        }
    }

}

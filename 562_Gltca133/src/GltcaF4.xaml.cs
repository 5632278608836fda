/*
 * A WPF dialog that exports the rows of StartUp.dtGltca to an HTKK cell XML file at a path the
 * user confirms. When the window loads, it reads the form code into the static Mau and proposes a
 * default file name under StartUp.K_XML. The browse button can replace that path. OK passes the
 * path to HTKK.Save, which uses Mau to pick Save48, Save133 or Save15. Each writer asks before
 * overwriting, builds every XML line in memory with cell row numbers counting up from 39, then
 * writes the file as UTF-8. Mau is shared between the two classes, so the Loaded handler must run
 * before any Save call.
 */
namespace Gltca133
{
    using System.Windows;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Controls;

    using JalroTra;

    /// <summary>
    /// Interaction logic for GltcaF4.xaml
    /// </summary>
    public partial class GltcaF4
    {
        public GltcaF4()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs the export. A false result from HTKK.Save covers a refused overwrite, a write
        /// failure or a missing file afterwards. In that case focus goes back to the path box and
        /// the window stays open so the user can correct the path. The window closes only after a
        /// successful write and the completion message.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(this.txtPath.Text, StartUp.dtGltca))
            {
                this.txtPath.Focus();
                return;
            }
            JalroTra.ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "",
                                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();

        }

        /// <summary>
        /// Opens a save dialog seeded from the current path text. The chosen file name replaces
        /// txtPath only when the user confirms.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var browDlg = new Microsoft.Win32.SaveFileDialog();

            string currentDir = System.IO.Path.GetDirectoryName(txtPath.Text);
            // Changes the working directory for the whole process, not just for the dialog, so the
            // dialog opens in the folder of the current path.
            if (System.IO.Directory.Exists(currentDir))
                System.IO.Directory.SetCurrentDirectory(currentDir);
            // Overwriting is confirmed later by each HTKK writer's own Yes/No prompt. Turning the
            // dialog's prompt off avoids asking twice.
            browDlg.OverwritePrompt = false;
            browDlg.AddExtension = true;
            browDlg.DefaultExt = "xml";
            browDlg.Filter = "File HTKK (*.Xml)|*.xml";

            browDlg.FileName = System.IO.Path.GetFileName(txtPath.Text);

            bool? rs = browDlg.ShowDialog();
            // ShowDialog returns a nullable bool. Cancel or null leaves the existing path
            // untouched.
            if (rs != null && (bool)rs)
            {
                this.txtPath.Text = browDlg.FileName;
            }
        }
        /// <summary>
        /// Static backing field for the form code. It is null until FrmGltcaF4_Loaded sets it, and
        /// HTKK.Save dereferences it.
        /// </summary>
        private static string mau;
        public static string Mau
        {
            get => mau;
            set => mau = value;
        }
        private void FrmGltcaF4_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the text before the first colon, trimmed. For example, "133:abc" gives "133".
            // A value with no colon is used whole.
            Mau = StartUp.M_TT_QD.Split(':')[0].Trim();
            // Makes sure the folder ends with a separator. When K_XML lacks a trailing backslash,
            // the literal appends two backslash characters.
            string s = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\")
                           ? StartUp.K_XML
                           : StartUp.K_XML + "\\\\";

            // The 48/138 test runs first, so a code that contains both "48" and "133" gets the
            // 48-style name, which holds only the year of _ngay_ct1.
            if (Mau.Contains("48") || Mau.Contains("138"))
                s += string.Format("48_04_LCTTGT_{0}.XML", StartUp._ngay_ct1.Year);
            else
            if (Mau.Contains("133"))
            {
                // The name is built as "133_<B01B when NH_DH is 1, else
                // B01A>_04_LCTTGT_<year>_<_ngay_ct1 as ddMMyyyy>_<_ngay_ct2 as ddMMyyyy>". HTKK
                // version "2" adds "_232" before the extension.
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    s += string.Format("133_{0}_04_LCTTGT_{1}_{2}_{3}_232.xml",
                                       StartUp.NH_DH.Equals(1) ? "B01B" : "B01A",
                                       StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"),
                                       StartUp._ngay_ct2.ToString("ddMMyyyy"));
                else
                    s += string.Format("133_{0}_04_LCTTGT_{1}_{2}_{3}.xml",
                                       StartUp.NH_DH.Equals(1) ? "B01B" : "B01A",
                                       StartUp._ngay_ct1.Year, StartUp._ngay_ct1.ToString("ddMMyyyy"),
                                       StartUp._ngay_ct2.ToString("ddMMyyyy"));


            }
            else
            {
                // Any other code gets a "200_" name. Its first date is
                // NgayTC.GetStartDate(_ngay_ct1) and its second is _ngay_ct1 itself, not
                // _ngay_ct2, followed by M_ma_nt0. Version "2" adds "_226".
                if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    s += string.Format("200_04_LCTTGT_{0}_{1}_{2}_{3}_226.XML", StartUp._ngay_ct1.Year,
                                       LorlaNor.NgayTC.GetStartDate(StartUp._ngay_ct1).ToString("ddMMyyyy"),
                                       StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp.M_ma_nt0);
                else
                    s += string.Format("200_04_LCTTGT_{0}_{1}_{2}_{3}.XML", StartUp._ngay_ct1.Year,
                                       LorlaNor.NgayTC.GetStartDate(StartUp._ngay_ct1).ToString("ddMMyyyy"),
                                       StartUp._ngay_ct1.ToString("ddMMyyyy"), StartUp.M_ma_nt0);
            }
            this.txtPath.Text = s;
            LorlaNor.SysFunc.LoadIcon(this);
        }
    }

    /// <summary>
    /// Writers that turn the report table into HTKK cell XML lines. Each one returns true only when
    /// the target file exists after writing.
    /// </summary>
    internal static class HTKK
    {

        /// <summary>
        /// Picks a writer from GltcaF4.Mau. A code ending in "48" or "138" goes to Save48, any
        /// other code containing "133" goes to Save133, and everything else goes to Save15. Mau
        /// must already be set, or EndsWith throws.
        /// </summary>
        public static bool Save(string fileName, System.Data.DataTable data)
        {
            if (GltcaF4.Mau.EndsWith("48") || GltcaF4.Mau.EndsWith("138"))
                return Save48(fileName, data);
            if (GltcaF4.Mau.Contains("133"))
                return Save133(fileName, data);
            
            return Save15(fileName, data);
        }

        /// <summary>
        /// Writes the 133-style layout. It has cell set version 382, header D cells that depend on
        /// the HTKK version, and three cells (P/O, R, W) for each printed row with a code.
        /// </summary>
        public static bool Save133(string fileName, System.Data.DataTable data)
        {
            // The prompt defaults to No, so only an explicit Yes lets an existing file be
            // replaced.
            if (System.IO.File.Exists(fileName))
            {
                if (JalroTra.ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                          MessageBoxResult.No) == MessageBoxResult.No)

                    return false;
            }

            string localData = System.Environment.GetEnvironmentVariable("Temp");
            System.IO.FileInfo info = new System.IO.FileInfo(fileName);
            string tempFileName = localData + @"\" + info.Name;

            if (System.IO.File.Exists(tempFileName))
                System.IO.File.Delete(tempFileName);


            // All lines are collected before anything touches the target file. An exception while
            // reading rows leaves the file unchanged and propagates to the caller, because the try
            // blocks below cover only the write.
            var lines = new List<string>();
            
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"382\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // Version "2" emits two header cells, D_34 and D_35, with control types and paths. Any
            // other version emits one D_34 cell with an empty value.
            if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                lines.Add("<Cell CellID=\"D_34\" CellID2=\"D_34\" Encode=\"0\" Value=\"False\" Controltype=\"2\" Path=\"path_null_24\" />");
                lines.Add("<Cell CellID=\"D_35\" CellID2=\"\" Controltype=\"2\" Path=\"D35\" Encode=\"0\" Value=\"False\" />");
            }
            else
                lines.Add("<Cell CellID=\"D_34\" CellID2=\"D_34\" Encode=\"0\" Value=\"\"/>");
            string str;
            // a and b are the row numbers in CellID and CellID2. They start at 39 and always
            // change together, so they stay equal.
            int a = 39;
            int b = 39;

            string cellFormat = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            // Version 2 explanation cell. It maps P_a to O_b, always has an empty value, and its
            // path ends in ct<ma_so>. Placeholders {0}, {1} and {2} are a, b and the trimmed
            // ma_so.
            string cellFormat_10 = "<Cell CellID=\"P_{0}\" CellID2=\"O_{1}\" Encode=\"1\" Value=\"\" Controltype=\"0\" Path=\"PL_LCTTGT/ThuyetMinh/ct{2}\" MaxLen=\"50\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />";
            string cellFormat_11 = "<Cell CellID=\"R_{0}\" CellID2=\"R_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTGT/NamNay/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"885401\" />";
            string cellFormat_12 = "<Cell CellID=\"W_{0}\" CellID2=\"W_{1}\" Encode=\"1\" Value=\"{2}\" Controltype=\"16\" Path=\"PL_LCTTGT/NamTruoc/ct{3}\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"885401\" />";
            foreach (System.Data.DataRow row in data.Rows)
            {
                // Rows not flagged for printing are skipped without advancing a or b, so they take
                // up no cell row.
                if (row["in_ck"].ToString() != "1")
                    continue;
                // A printed row with a blank code still uses up one cell row but emits nothing.
                // For example, codes "01", blank, "02" land on rows 39 and 41.
                if (row["ma_so"].ToString().Trim() == "")
                {
                    a++;
                    b++;
                }
                else
                {
                    // Diagnostic trace only. It shows which code landed on which row and has no
                    // effect on the output.
                    Debug.WriteLine(string.Format("{0}:{1}={2}", row["ma_so"], a, row["chi_tieu"]));
                    if (StartUp.M_VERSION_HTKK.Trim().Equals("2"))
                    {
                        str = string.Format(cellFormat_10, a, b, row["ma_so"].ToString().Trim());
                        lines.Add(str);

                        // The R cell holds the current-period amount (ky_nay) and the W cell below
                        // holds the prior-period amount (ky_truoc), both passed through NToS.
                        str = string.Format(cellFormat_11, a, b, NToS(row["ky_nay"]), row["ma_so"].ToString().Trim());
                        lines.Add(str);

                        str = string.Format(cellFormat_12, a, b, NToS(row["ky_truoc"]), row["ma_so"].ToString().Trim());
                        lines.Add(str);
                    }
                    else
                    {
                        // Older layout: the explanation cell is also empty here, mapped from P to
                        // O. Only R and W carry values.
                        str = string.Format(cellFormat, "P", a, "O", b, string.Empty);
                        lines.Add(str);

                        str = string.Format(cellFormat, "R", a, "R", b, NToS(row["ky_nay"]));
                        lines.Add(str);

                        str = string.Format(cellFormat, "W", a, "W", b, NToS(row["ky_truoc"]));
                        lines.Add(str);
                    }

                    a++;
                    b++;
                }
            }
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");


            try
            {
                try
                {
                    // WriteAllLines creates the file or replaces its contents completely.
                    System.IO.File.WriteAllLines(fileName, lines.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    // Any exception from the write, such as a missing folder, a denied access or
                    // an invalid name, is reported with the same path message and turns into
                    // false.
                    JalroTra.ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // A second check that the file is really there before reporting success.
                if (!System.IO.File.Exists(fileName))
                {
                    JalroTra.ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;

            }
            catch (System.Exception exc)
            {
                // Logs the exception through the shared error log instead of letting it reach the
                // window. Only the message-box and existence calls inside this block can reach it.
                SmErrorLib.ErrorLog.CatchMessage(exc);
                return false;
            }
        }

        /// <summary>
        /// Writes the default-layout file. It has cell set version 130, cells marked Receive="1",
        /// and P cells carrying the escaped th_minh text. Two extra cells follow the data rows.
        /// </summary>
        public static bool Save15(string fileName, System.Data.DataTable data)
        {
            if (System.IO.File.Exists(fileName))
            {
                if (JalroTra.ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                          MessageBoxResult.No) == MessageBoxResult.No)

                    return false;
            }

            string localData = System.Environment.GetEnvironmentVariable("Temp");
            System.IO.FileInfo info = new System.IO.FileInfo(fileName);
            string tempFileName = localData + @"\" + info.Name;

            if (System.IO.File.Exists(tempFileName))
                System.IO.File.Delete(tempFileName);


            var lines = new List<string>();

            lines.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"130\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            string str;
            int a = 39;
            int b = 39;
            
            string cellFormat = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Receive=\"1\" Value=\"{4}\"/>";
            foreach (System.Data.DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1")
                    continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    a++;
                    b++;
                }
                else
                {
                    Debug.WriteLine(string.Format("{0}:{1}={2}", row["ma_so"], a, row["chi_tieu"]));
                    {
                        // SecurityElement.Escape turns characters such as &, < and quotes into
                        // entities, so explanation text can sit inside the Value attribute.
                        str = string.Format(cellFormat, "P", a, "P", b, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                        lines.Add(str);

                        str = string.Format(cellFormat, "R", a, "R", b, NToS(row["ky_nay"]));
                        lines.Add(str);

                        str = string.Format(cellFormat, "W", a, "W", b, NToS(row["ky_truoc"]));
                        lines.Add(str);
                    }

                    a++;
                    b++;
                }
            }
            // Leaves one blank row after the data, writes an empty R cell, then skips two rows for
            // the date cell. For example, if the last data row used 60, the cells are R_62 (empty)
            // and R_64 (date).
            a++;
            b++;

            str = string.Format(cellFormat, "R", a, "R", b, "");
            lines.Add(str);

            a += 2;
            b += 2;
            // Today's date is formatted as dd/MM/yyyy using the vi-VN culture, independent of the
            // machine's culture.
            str = string.Format(cellFormat, "R", a, "R", b, System.DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            lines.Add(str);

            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");

            try
            {
                try
                {
                    System.IO.File.WriteAllLines(fileName, lines.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (!System.IO.File.Exists(fileName))
                {
                    JalroTra.ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;

            }
            catch (System.Exception exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(exc);
                return false;
            }
        }

        /// <summary>
        /// Writes the 48/138 layout. It follows Save15 exactly, including the escaped th_minh text
        /// and the two trailing cells, except that its cells have no Receive attribute.
        /// </summary>
        public static bool Save48(string fileName, System.Data.DataTable data)
        {
            if (System.IO.File.Exists(fileName))
            {
                if (JalroTra.ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                          MessageBoxResult.No) == MessageBoxResult.No)

                    return false;
            }

            string localData = System.Environment.GetEnvironmentVariable("Temp");
            System.IO.FileInfo info = new System.IO.FileInfo(fileName);
            string tempFileName = localData + @"\" + info.Name;

            if (System.IO.File.Exists(tempFileName))
                System.IO.File.Delete(tempFileName);


            var lines = new List<string>();

            lines.Add("<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by CMCSoft-->");
            lines.Add("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">");
            lines.Add("<Sections Version=\"130\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");

            string str;
            int a = 39;
            int b = 39;

            string cellFormat = "<Cell CellID=\"{0}_{1}\" CellID2=\"{2}_{3}\" Encode=\"1\" Value=\"{4}\"/>";
            foreach (System.Data.DataRow row in data.Rows)
            {
                if (row["in_ck"].ToString() != "1")
                    continue;
                if (row["ma_so"].ToString().Trim() == "")
                {
                    a++;
                    b++;
                }
                else
                {
                    Debug.WriteLine(string.Format("{0}:{1}={2}", row["ma_so"], a, row["chi_tieu"]));

                    str = string.Format(cellFormat, "P", a, "P", b, System.Security.SecurityElement.Escape(row["th_minh"].ToString().Trim()));
                    lines.Add(str);

                    str = string.Format(cellFormat, "R", a, "R", b, NToS(row["ky_nay"]));
                    lines.Add(str);

                    str = string.Format(cellFormat, "W", a, "W", b, NToS(row["ky_truoc"]));
                    lines.Add(str);

                    a++;
                    b++;
                }
            }
            a++;
            b++;

            // Empty R cell one row after the data, placed the same way as in Save15.
            str = string.Format(cellFormat, "R", a, "R", b, "");
            lines.Add(str);
            a += 2;
            b += 2;
            // The date cell lands two rows after the empty cell.
            str = string.Format(cellFormat, "R", a, "R", b, System.DateTime.Today.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("vi-VN")));
            lines.Add(str);


            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("</Sections>");

            try
            {
                try
                {
                    System.IO.File.WriteAllLines(fileName, lines.ToArray(), System.Text.Encoding.UTF8);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(3102, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (!System.IO.File.Exists(fileName))
                {
                    JalroTra.ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;

            }
            catch (System.Exception exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(exc);
                return false;
            }
        }
        /// <summary>
        /// Turns a table amount into cell text. Null or DBNull becomes "0", and a value whose text
        /// is blank becomes an empty string. Anything else is formatted as a whole number, so
        /// 12345.67m gives "12346" and -500m gives "-500".
        /// </summary>
        private static object NToS(object value)
        {
            if (value == null || value == System.DBNull.Value)
                return "0";
            if (value.ToString().Trim().Equals(string.Empty))
                return string.Empty;
            // The unboxing cast needs a boxed decimal. A column holding double, int or string
            // values throws InvalidCastException here, and the exception is not caught inside the
            // writers.
            return ((decimal)value).ToString("0");
        }
    }
}

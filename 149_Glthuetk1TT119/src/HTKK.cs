/*
 * Builds a fixed-layout XML declaration file from a DataTable and copies it to a chosen path. The
 * file is first written to the Temp folder and then copied by a generated batch file, which is
 * started with elevation on newer Windows versions. Each row supplies up to two cell templates
 * whose "{0}" placeholder is replaced by the formatted ds or thue amount. The copy is reported as
 * successful only when the batch exits with code 0 and the target file exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using JalroTra;
using SmErrorLib;
using System.Windows;
using System.Globalization;


namespace Glthuetk1TT119
{
    static class HTKK
    {
        public static bool Save(string fileName, DataTable data, bool ps_tk_ck)
        {
            if (File.Exists(fileName))
            {
                // The prompt defaults to No; answering No returns false before anything is
                // written.
                if (ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }

            string tempFolder = System.Environment.GetEnvironmentVariable("Temp");
            FileInfo fileinfo = new FileInfo(fileName);
            // The temporary copy keeps the target's file name, and any leftover file of that name
            // in Temp is deleted first.
            string fName = tempFolder + @"\" + fileinfo.Name;

            if (File.Exists(fName))
                File.Delete(fName);

            List<string> txt = new List<string>();
            txt.Add(@"<!-- edited with XML Spy v4.1 U (http://www.xmlspy.com) by PelbeTia-->");
            txt.Add(@"<!DOCTYPE Sections SYSTEM ""..\..\InterfaceTemplates\Schema.dtd"">");
            txt.Add(@"<Sections Version=""320"">");
            txt.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            txt.Add(@"<Cells>");
            txt.Add(@"<Cell CellID=""D_7"" CellID2=""R_63"" Encode=""1"" Value="""" MCT=""""/>"); //dot
            txt.Add(@"</Cells>");
            txt.Add(@"</Section>");
            txt.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            txt.Add(@"<Cells>");
            // The cell gets "X" when ps_tk_ck is false and stays empty when it is true.
            txt.Add(@"<Cell CellID=""I_23"" CellID2=""BS_36"" Encode=""1"" Value=""" + (ps_tk_ck? "": "X") + @""" MCT=""""/>");

            // The cell01 and cell02 columns hold whole XML lines; an empty or null template emits
            // nothing for that side of the row.
            foreach (DataRow row in data.Rows)
            {
                object value = row["cell01"];
                if (!(value is DBNull) && value != null && value.ToString() != "")
                {
                    // For example, a cell01 of Value="{0}" with ds 1234.56m and type01 "1" becomes
                    // Value="1235".
                    string line = value.ToString().Replace("{0}", GetValue(row["ds"], row["type01"]).ToString());
                    txt.Add(line);
                }
                value = row["cell02"];
                if (!(value is DBNull) && value != null && value.ToString() != "")
                {
                    string line = value.ToString().Replace("{0}", GetValue(row["thue"], row["type02"]).ToString());
                    txt.Add(line);
                }
            }

            txt.Add(@"</Cells>");
            txt.Add(@"</Section>");
            txt.Add(@"<Section Dynamic=""0"" MaxRows=""0"">");
            txt.Add(@"<Cells>");
            txt.Add(@"<Cell CellID=""D_49"" CellID2=""U_65"" Encode=""1"" Value="""" MCT=""""/>"); //hoten ketoan
            txt.Add(@"<Cell CellID=""D_50"" CellID2=""U_66"" Encode=""1"" Receive=""0"" Value="""" MCT=""""/>"); //cachuc ketoan
            txt.Add(@"<Cell CellID=""K_49"" CellID2=""BV_67"" Encode=""1"" Value="""" MCT=""""/>"); //hoten giamdoc
            // The signing date is written as day/month/year with slashes, using a fixed culture so
            // the machine's regional settings cannot change it.
            txt.Add(@"<Cell CellID=""K_50"" CellID2=""C_63"" Encode=""1"" Value=""" + DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false)) + @""" MCT=""""/>"); //ngay ky
            txt.Add(@"<Cell CellID=""K_52"" CellID2=""Y_63"" Encode=""1"" Value=""1"" MCT=""""/>");
            txt.Add(@"<Cell CellID=""L_52"" CellID2=""AG_63"" Encode=""1"" Value="""" MCT=""""/>");//noi ky
            txt.Add(@"<Cell CellID=""O_52"" CellID2=""AH_63"" Encode=""1"" Receive=""1"" Value=""""/>");//dien thoai
            txt.Add(@"<Cell CellID=""L_14"" CellID2="""" Encode=""1"" Receive=""1"" Value=""1701""/>"); 
            txt.Add(@"<Cell CellID=""B_18"" CellID2=""C_33"" Encode=""1"" Receive=""1"" Value=""""/>");//dot
            txt.Add(@"<Cell CellID=""D_20"" CellID2=""O_34"" Encode=""0"" Receive=""1"" Value=""""/>");//noi
            txt.Add(@"<Cell CellID=""P_20"" CellID2=""W_63"" Encode=""1"" Receive=""1"" Value=""""/>");//ngay
            txt.Add(@"<Cell CellID=""N_52"" CellID2=""AM_63"" Encode=""1"" Receive=""1"" Value=""0""/>");
            txt.Add(@"</Cells>");
            txt.Add(@"</Section>");
            txt.Add(@"</Sections>");

            try
            {
                File.WriteAllLines(fName, txt.ToArray(), System.Text.Encoding.UTF8);

                string batch = tempFolder + @"\copy.bat";
                // The batch file is rewritten each time at a fixed Temp path, so concurrent saves
                // share it.
                StreamWriter sw = new StreamWriter(batch);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                sw.WriteLine("@chcp 65001 > nul");
                sw.WriteLine("copy \"" + EscapeBatch(fName) + "\" \"" + EscapeBatch(fileName) + "\"");
                sw.WriteLine("Exit %errorlevel%");
                sw.Close();

                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = batch;
                if (IsWinVistaOrHigher())
                {
                    // The "runas" verb requests elevation, allowing the copy into protected
                    // folders; the batch window stays hidden.
                    p.StartInfo.Verb = "runas";
                }
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.Start();
                p.WaitForExit();

                // The copy's outcome is judged by the batch exit code and whether the target exists.
                if (!File.Exists(fileName) || p.ExitCode != 0)
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Doubles % so the batch does not treat parts of a path as variables, for example 50%off
        /// becomes 50%%off. Null passes through unchanged.
        /// </summary>
        private static string EscapeBatch(string path)
        {
            return path == null ? path : path.Replace("%", "%%");
        }

        private static bool IsWinVistaOrHigher()
        {
            OperatingSystem OS = System.Environment.OSVersion;
            // Major version 6 or higher is treated as Vista or later.
            return (OS.Version.Major >= 6);
        }

        /// <summary>
        /// Type "1" selects the amount. Any other type gives "", a missing or blank amount gives
        /// "0", and decimals are rounded to whole numbers with no separators, for example 7.5m
        /// becomes "8".
        /// </summary>
        private static object GetValue(object value, object type)
        {
            // Debug.WriteLine runs only in debug builds.
            System.Diagnostics.Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            if (type is DBNull || type == null || type.ToString().Trim() != "1")
                return "";
            else if (value is DBNull || value == null || value.ToString().Trim() == "" )
                return "0";
            else if (value is decimal)
                return ((decimal)value).ToString("0");
            else
                return value;
        }
    }
}

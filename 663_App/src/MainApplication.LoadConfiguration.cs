/*
 * Loads startup settings into static fields of the application and of the shared startup object.
 * LoadConfiguration finds the executable's folder, then reads a record table and an XML settings
 * file from it. Each file element under the XML root is dispatched on its path text: one value
 * builds the connection strings from a filtered table row, and the others copy a value element
 * into one field each. ReadFileContent depends on DataFolder, so LoadConfiguration must run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace App
{
    public partial class MainApplication : System.Windows.Application
    {
        public static void LoadConfiguration()
        {
            DataFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Cuts the assembly path one character past the last match of the looked-up string, so
            // that character stays at the end and later paths can be joined by plain
            // concatenation. If there is no match, LastIndexOf gives -1, Substring(0, 0) runs, and
            // DataFolder becomes empty.
            DataFolder = DataFolder.Substring(0, DataFolder.LastIndexOf(StringTable.ReadString(11965)) + 1);

            JalroTra.StartupBase.SysObj.M_StartUp_Path = DataFolder;
            // An empty or missing value falls back to a fixed default string.
            JalroTra.StartupBase.M_LAN = GetConfigValue(StringTable.ReadString(7032));
            if (string.IsNullOrEmpty(JalroTra.StartupBase.M_LAN))
                JalroTra.StartupBase.M_LAN = StringTable.ReadString(992);
            try
            {
                // The record table is read before the XML. Any exception from here to the end of
                // the loop goes to the console, and loading stops with only the fields set so far.
                RecordTable.ReadXml(DataFolder + StringTable.ReadString(14036));
                XDocument pXml = XDocument.Load(DataFolder + StringTable.ReadString(3115), LoadOptions.PreserveWhitespace);
                XElement srcTree = pXml.Element(StringTable.ReadString(2842));
                IEnumerable<XElement> FileElements = srcTree.Elements(StringTable.ReadString(2869));
                foreach (var V in FileElements)
                {
                    // If a file element has no such child, this throws, and the outer catch skips
                    // all remaining elements.
                    string CPath = V.Element(StringTable.ReadString(3061)).Value;
                    if (CPath != null)
                    {
                        if (CPath == StringTable.ReadString(3070))
                        {
                            // Queries from the document root again. The predicate is created once
                            // and cached in a static field for later calls. First throws when no
                            // element matches.
                            IEnumerable<XElement> files = pXml.Elements(StringTable.ReadString(2842)).Elements(StringTable.ReadString(2869));
                            if (ElementPredicate == null)
                                ElementPredicate = new Func<XElement, bool>(IsSelectedFileElement);
                            XElement fileElement = files.Where(ElementPredicate).First();
                            ConfigTable = XmlTableStore.ConvertToDataTable(fileElement);
                            // Only the first row matching this filter is used, because the loop
                            // breaks after it.
                            DataRow[] rows = ConfigTable.Select(StringTable.ReadString(3403));
                            foreach (DataRow R in rows)
                            {
                                string CPath1 = "";
                                string pathValue = R[StringTable.ReadString(2987)].ToString();

                                if (pathValue.Split(';').Count() > 1)
                                {
                                    // A second ';' part is appended to the path and also supplies
                                    // the timeout. For "p;x=30", the part is "x=30", and the text
                                    // after '=' gives 30. With no '=', the index lookup throws.
                                    if (pathValue.Split(';')[1].ToUpper().Replace(StringTable.ReadString(5714), "") != StringTable.ReadString(14221))
                                    {
                                        CPath1 = StringTable.ReadString(14228) + pathValue.Split(';')[1];
                                        JalroTra.StartupBase.SysObj.nTimeOutExecute = TimeOutExecute = Convert.ToInt32(pathValue.Split(';')[1].Split('=')[1].Trim());
                                    }
                                }

                                // The decoded password keeps only the text before its first ';'.
                                string password = Codec.ShiftChars(R[StringTable.ReadString(3029)].ToString(), HelpUrl, 0).Split(';')[0];

                                // Five arguments are passed: the first column's head, Delimiter,
                                // the path with any suffix, the user column's head, and the
                                // password.
                                ConnectionString = string.Format(StringTable.ReadString(14231), new object[]
                                {
                                    R[StringTable.ReadString(2919)].ToString().Split(';')[0],
                                    Delimiter,
                                    pathValue.Split(';')[0] + CPath1,
                                    R[StringTable.ReadString(3016)].ToString().Split(';')[0],
                                    password
                                });

                                // Uses the same format, but takes an optional column as the first
                                // argument. If that column is missing or empty, DatabaseName is
                                // cleared rather than left at an earlier value.
                                if (R.Table.Columns.Contains(StringTable.ReadString(2940)) && !string.IsNullOrEmpty(R[StringTable.ReadString(2940)].ToString()))
                                {
                                    DatabaseName = string.Format(StringTable.ReadString(14231), new object[]
                                    {
                                        R[StringTable.ReadString(2940)].ToString().Split(';')[0],
                                        Delimiter,
                                        pathValue.Split(';')[0] + CPath1,
                                        R[StringTable.ReadString(3016)].ToString().Split(';')[0],
                                        Codec.ShiftChars(R[StringTable.ReadString(3029)].ToString(), HelpUrl, 0).Split(';')[0]
                                    });
                                }
                                else
                                    DatabaseName = "";

                                // A default string is used when the table has no token column.
                                AuthToken = R.Table.Columns.Contains(StringTable.ReadString(2963))
                                    ? R[StringTable.ReadString(2963)].ToString()
                                    : StringTable.ReadString(2984);
                                break;
                            }
                        }
                        else if (CPath == StringTable.ReadString(14059))
                        {
                            ChannelName = V.Element(StringTable.ReadString(8072)).Value;
                        }
                        else if (CPath == StringTable.ReadString(14068))
                        {
                            Region = V.Element(StringTable.ReadString(8072)).Value;
                        }
                        else if (CPath == StringTable.ReadString(14079))
                        {
                            ObjRefUri = V.Element(StringTable.ReadString(8072)).Value;
                        }
                        else if (CPath == StringTable.ReadString(14102))
                        {
                            Language = V.Element(StringTable.ReadString(8072)).Value;
                        }
                        else if (CPath == StringTable.ReadString(14121))
                        {
                            // TryParse leaves ErrorCode at 0 on unparsable text. The value is also
                            // copied to the startup object.
                            int.TryParse(V.Element(StringTable.ReadString(8072)).Value, out ErrorCode);
                            JalroTra.StartupBase.SysObj.M_Fast_Loader = ErrorCode;
                        }
                        else if (CPath == StringTable.ReadString(14142))
                        {
                            ConfigPath = V.Element(StringTable.ReadString(8072)).Value;
                        }
                        else if (CPath == StringTable.ReadString(14173))
                        {
                            int.TryParse(V.Element(StringTable.ReadString(8072)).Value, out SecondFlagValue);
                        }
                        else if (CPath == StringTable.ReadString(14198))
                        {
                            ProcessName = V.Element(StringTable.ReadString(8072)).Value;
                            JalroTra.StartupBase.SysObj.M_ProcessName = ProcessName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns the whole text of a file in DataFolder. It returns an empty string when the file
        /// is absent or the read fails.
        /// </summary>
        public static string ReadFileContent()
        {
            // Path.Combine runs outside the try, so it is not covered by the empty catch.
            string path = Path.Combine(DataFolder, StringTable.ReadString(14427));
            string name = "";
            try
            {
                if (File.Exists(path))
                {
                    name = File.ReadAllText(path);
                }
            }
            catch (Exception)
            {
            }
            return name;
        }
    }
}

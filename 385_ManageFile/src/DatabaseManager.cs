using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace ManageFile
{
    /// <summary>
    /// The data sources FrmBrowse offers. Written for this build from FrmBrowse, its only caller,
    /// because the class is in no part of the tree. LoadFast reads the SqlServerConnectString values
    /// of fastdb.xml beside the program, where the shell keeps its data sources (as 519_Downloads'
    /// LoadFastDb reads them): one row per value, with the columns DataSource, InitialCatalog, UserID
    /// and Password, the password decoded as LoadFastDb decodes it. A missing file or setting gives
    /// an empty table.
    /// </summary>
    public class DatabaseManager
    {
        private const string LoginCode = "1234567890";

        public DataTable LoadFast()
        {
            DataTable table = new DataTable();
            table.Columns.Add("DataSource", typeof(string));
            table.Columns.Add("InitialCatalog", typeof(string));
            table.Columns.Add("UserID", typeof(string));
            table.Columns.Add("Password", typeof(string));

            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "fastdb.xml");
            if (!File.Exists(path)) return table;

            XElement setting = XDocument.Load(path).Elements("configuration").Elements("Setting")
                .FirstOrDefault(p => (string)p.Attribute("name") == "SqlServerConnectString");
            if (setting == null) return table;

            foreach (XElement value in setting.Elements("Value"))
            {
                table.Rows.Add((string)value.Element("DataSource") ?? "",
                               (string)value.Element("InitialCatalog") ?? "",
                               (string)value.Element("UserID") ?? "",
                               XorStr((string)value.Element("Password") ?? "", LoginCode, 0));
            }
            return table;
        }

        private static string XorStr(string sCode0, string stStr, int sType)
        {
            string str = "";
            sType = sType == 0 ? +1 : -1;
            for (int i = 0; i < sCode0.Length; i++)
            {
                char cv = stStr[i % stStr.Length];
                str += (char)(((byte)sCode0[i] - 32 + sType * ((byte)cv - 32) + 224) % 224 + 32);
            }
            return str;
        }
    }
}

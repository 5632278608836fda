using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace JalroTra
{
    /// <summary>
    /// Tables kept as XML in the shell's settings files. The shell (530_Launcher) calls it; 663_App holds the
    /// same operation as XmlTableStore.ConvertToDataTable and 646_xStartup as DatabaseManager.DataTableFromXML.
    /// </summary>
    public static partial class XmlTrans
    {
        /// <summary>
        /// The first child element of source names the row elements, and its children name the columns
        /// (all string). Every child of source with that name is a row; its children fill the columns of
        /// the same names. Children of another name are not rows. No child element gives an empty table.
        /// </summary>
        public static DataTable DataTableDeserialize(XElement source)
        {
            DataTable table = new DataTable();
            XElement header = source.Elements().FirstOrDefault();
            if (header == null)
                return table;
            foreach (XElement column in header.Elements())
                table.Columns.Add(new DataColumn(column.Name.LocalName, typeof(string)));
            foreach (XElement element in source.Elements(header.Name))
            {
                DataRow row = table.NewRow();
                // A field the first row lacks has no column and throws, as in the other copies.
                foreach (XElement field in element.Elements())
                    row[field.Name.LocalName] = field.Value;
                table.Rows.Add(row);
            }
            return table;
        }
    }
}

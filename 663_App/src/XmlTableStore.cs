/*
 * Reads an XML file into a DataTable of string columns, lets callers change that table, and writes
 * its rows back into the same XML element. LoadTable must run first, because it sets Table and
 * keeps the loaded document and the chosen element in fields that SaveTable reuses. Both methods
 * log exceptions and swallow them.
 */
namespace App
{
    using CalbeVan.Project.COP;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Xml.Linq;

    public class XmlTableStore
    {
        public DataTable Table;
        private XDocument document;
        private XElement rootElement;
        /// <summary>
        /// A relative path, so it resolves against the process's current directory.
        /// </summary>
        private string filePath = @"INI\abc.ini";

        public void LoadTable()
        {
            try
            {
                this.document = XDocument.Load(this.filePath, LoadOptions.PreserveWhitespace);
                IEnumerable<XElement> xelements = this.document.Elements("Zendator").Elements(StringTable.ReadString(2869));
                // First throws when no element has a non-empty Version child; the catch then logs
                // it, and Table and rootElement keep their earlier values.
                this.rootElement = (from item in xelements
                    where item.Element("Version").Value != ""
                    select item).First<XElement>();
                this.Table = ConvertToDataTable(this.rootElement);
            }
            catch (Exception exception)
            {
                // The inner try stops a failure while logging from skipping TraceLogging.
                try
                {
                    clsMakeLog.WriteLog(clsSMDefine.LOGGER_ERROR() + "LoadAppVersionINI => ", this.filePath + ":" + exception.Message);
                }
                catch (Exception)
                {
                }
                clsLogging.TraceLogging(exception);
            }
        }

        public void SaveTable()
        {
            try
            {
                // All children are removed and rebuilt from the rows, so anything not held in
                // Table is dropped. If LoadTable never succeeded, rootElement is null, and the
                // exception is only logged.
                this.rootElement.RemoveNodes();
                for (int i = 0; i < this.Table.Rows.Count; i++)
                {
                    DataRow row = this.Table.Rows[i];
                    XElement node = new XElement(StringTable.ReadString(2908));
                    XElement content = node;
                    // Each row becomes one element with seven children in a fixed order. The
                    // second and third fall back to a default when the column is absent. A missing
                    // column among the other five throws mid-loop, leaving the in-memory element
                    // partly rebuilt and the file unsaved.
                    object[] objArray1 = new object[7];
                    objArray1[0] = new XElement(StringTable.ReadString(2919), row[StringTable.ReadString(2919)]);
                    objArray1[1] = new XElement(StringTable.ReadString(2940),
                        this.Table.Columns.Contains(StringTable.ReadString(2940)) ? row[StringTable.ReadString(2940)] : "");
                    objArray1[2] = new XElement(StringTable.ReadString(2963),
                        this.Table.Columns.Contains(StringTable.ReadString(2963)) ? row[StringTable.ReadString(2963)] : StringTable.ReadString(2984));
                    objArray1[3] = new XElement(StringTable.ReadString(2987), row[StringTable.ReadString(2987)]);
                    objArray1[4] = new XElement(StringTable.ReadString(3016), row[StringTable.ReadString(3016)]);
                    objArray1[5] = new XElement(StringTable.ReadString(3029), row[StringTable.ReadString(3029)]);
                    objArray1[6] = new XElement(StringTable.ReadString(3046), row[StringTable.ReadString(3046)]);
                    content.Add(objArray1);
                    this.rootElement.Add(node);
                }
                this.document.Save(this.filePath);
            }
            catch (Exception exception)
            {
                clsLogging.TraceLogging(exception);
            }
        }

        /// <summary>
        /// Example: children
        /// &lt;r&gt;&lt;a/&gt;&lt;b/&gt;&lt;/r&gt;&lt;r&gt;&lt;a&gt;1&lt;/a&gt;&lt;/r&gt; give
        /// string columns a and b and two rows, the first empty. Only siblings named like the first
        /// child become rows.
        /// </summary>
        public static DataTable ConvertToDataTable(XElement source)
        {
            DataTable table = new DataTable();
            // Whitespace text counts as a node here, so an element holding only whitespace passes
            // this check and First below throws.
            if (source.Nodes().Count<XNode>() > 0)
            {
                XElement header = (from item in source.Elements()
                    select item).First<XElement>();
                foreach (XElement column in header.Elements())
                {
                    table.Columns.Add(new DataColumn(column.Name.LocalName, typeof(string)));
                }
                IEnumerable<XElement> elements = from item in source.Elements(header.Name.LocalName)
                    select item;
                foreach (XElement element in elements)
                {
                    DataRow row = table.NewRow();
                    foreach (XElement field in element.Elements())
                    {
                        // A child name missing from the first element's children makes the column
                        // indexer throw.
                        row[field.Name.LocalName] = field.Value;
                    }
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }
}

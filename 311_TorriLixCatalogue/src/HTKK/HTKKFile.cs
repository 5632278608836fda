using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace TorriLix
{
    /// <summary>
    /// Writes a tax-declaration file for HTKK: HSoThueDTu/HSoKhaiThue with the general part
    /// (TTinChung: the form code and version read from the template name, e.g.
    /// "01_TBVMT_TT80_283.xml" gives 01_TBVMT_TT80 and 283, and each value the caller hands in
    /// args)
    /// and the declaration body: one element per row of the data, with one child per column,
    /// named after the column. Numbers are written in invariant form, dates as yyyy-MM-dd.
    /// Returns "OK", or the error message when the file could not be written.
    /// </summary>
    internal static class HTKKFile
    {
        internal static string Save(string path, string template, DataTable data, Dictionary<string, object> args, string bodyName, string rowName)
        {
            try
            {
                string form = Path.GetFileNameWithoutExtension(template);
                string version = string.Empty;
                int last = form.LastIndexOf('_');
                if (last > 0)
                {
                    version = form.Substring(last + 1);
                    form = form.Substring(0, last);
                }
                XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
                using (XmlWriter w = XmlWriter.Create(path, settings))
                {
                    w.WriteStartDocument();
                    w.WriteStartElement("HSoThueDTu");
                    w.WriteStartElement("HSoKhaiThue");
                    w.WriteStartElement("TTinChung");
                    w.WriteStartElement("TTinTKhaiThue");
                    w.WriteStartElement("TKhaiThue");
                    w.WriteElementString("maTKhai", form);
                    w.WriteElementString("pbanTKhaiXML", version);
                    w.WriteEndElement();
                    if (args != null)
                        foreach (KeyValuePair<string, object> arg in args)
                            w.WriteElementString(XmlConvert.EncodeLocalName(arg.Key), Format(arg.Value));
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteStartElement(bodyName);
                    foreach (DataRow row in data.Rows)
                    {
                        if (row.RowState == DataRowState.Deleted)
                            continue;
                        w.WriteStartElement(rowName);
                        foreach (DataColumn col in data.Columns)
                            w.WriteElementString(XmlConvert.EncodeLocalName(col.ColumnName), Format(row[col]));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndDocument();
                }
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static string Format(object value)
        {
            if (value == null || value == DBNull.Value)
                return string.Empty;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is IFormattable)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString().Trim();
        }
    }
}

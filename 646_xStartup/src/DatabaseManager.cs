/*
 * Loads the Element whose ID is "Records" from an XML file under the application path into a
 * DataTable of string columns, and writes that table back into the same element and file. LoadFast
 * must run before SaveFast, because SaveFast reuses the document and element that LoadFast stores.
 * Callers edit the public dt between the two calls. Exceptions from either call go to the error
 * log instead of propagating.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Web;
using System.Xml.Linq;

namespace xStartup
{
    public class DatabaseManager
    {
        public DataTable dt;    //速く取りたいときはこっち
        private string dbPath = Startup.AppPath + @"_Default\【Debug.xml";
        private XDocument xdoc;
        private XElement settings;

        public DatabaseManager()
        {
        }

        #region 速い方法

        public void LoadFast()
        {
            // First() throws when no Element has ID "Records". The error is logged, and dt and
            // settings keep their previous values, which are null on the first call.
            try
            {
                //XDocumentを使用してxmlを読み込む
                this.xdoc = XDocument.Load(this.dbPath, LoadOptions.PreserveWhitespace);

                //調べたい要素のNodeを取得する
                this.settings = (from setting in xdoc.Elements("Setting").Elements("Element")
                                 where (string)setting.Attribute("ID") == "Records"
                                 select setting).First();

                //DataTableに変換する
                this.dt = DataTableFromXML(this.settings);
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }

        public void SaveFast()
        {
            try
            {
                // The children are cleared first so the element holds exactly the current rows,
                // and rows deleted from dt disappear from the file.
                this.settings.RemoveNodes();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Category and Item are optional columns: if missing, they are written as ""
                    // and "--------". A missing ID, Start, End, Name or Remarks column throws
                    // before Save, which leaves the file unchanged but the in-memory element
                    // already cleared.
                    XElement e = new XElement("Data", new XElement("ID", dt.Rows[i]["ID"]),
                                                        new XElement("Category", dt.Columns.Contains("Category") ? dt.Rows[i]["Category"] : ""),
                                                        new XElement("Item", dt.Columns.Contains("Item") ? dt.Rows[i]["Item"] : "--------"),
                                                        new XElement("Start", dt.Rows[i]["Start"]),
                                                        new XElement("End", dt.Rows[i]["End"]),
                                                        new XElement("Name", dt.Rows[i]["Name"]),
                                                        new XElement("Remarks", dt.Rows[i]["Remarks"]));
                    this.settings.Add(e);
                }

                this.xdoc.Save(this.dbPath);
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }


        public static DataTable DataTableFromXML(XElement x)
        {
            DataTable d = new DataTable();

            //データが有る時のみ読み込む
            if (x.Nodes().Count() > 0)
            {
                // The first descendant is the template row. For example, a first <Data> with
                // children ID through Remarks yields seven string columns.
                XElement rowData = (from p in x.Descendants()
                                    select p).First();

                //Nodeが指定しているのカラム名で
                foreach (XElement y in rowData.Descendants())
                {
                    d.Columns.Add(new DataColumn(y.Name.ToString(), typeof(string)));
                }

                //ネストされたNodeと一致するまで
                foreach (XElement e in (from p in x.Descendants(rowData.Name.ToString())
                                        select p))
                {
                    DataRow row = d.NewRow();

                    foreach (XElement y in e.Descendants())
                    {
                        row[y.Name.ToString()] = y.Value;
                    }
                    d.Rows.Add(row);
                }
            }

            return d;
        }

        #endregion
    }
}

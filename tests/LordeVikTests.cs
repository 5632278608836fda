using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // LordeVik's field list: its SELECT runs only on SQL Server, so the columns it names are taken from
    // the source and handed to the helpers that read them when a list editor saves.
    public class LordeVikTests
    {
        static string[] FieldListColumns()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Enterprise.sln"))) dir = Path.GetDirectoryName(dir);
            string source = File.ReadAllText(Path.Combine(dir, "264_LordeVik", "src", "ListFunc.cs"));
            string select = Regex.Match(source, @"GetSqlTableFieldList\(SysObject[\s\S]*?@""SELECT([\s\S]*?)\sFROM\s").Groups[1].Value;
            // The last word of each item is its alias, or the column's own name.
            return select.Split(',').Select(item => Regex.Match(item.Trim(), @"\w+$").Value).ToArray();
        }

        [Fact]
        public void FieldListGivesTheColumnsItsReadersRead()
        {
            DataTable fields = new DataTable();
            foreach (string column in FieldListColumns()) fields.Columns.Add(column);
            // The list editors read name and datatype; the save helpers read name, stype, length and prec.
            DataRow field = fields.Rows.Add();
            field["name"] = "ten_kh";
            field["datatype"] = field["stype"] = "nvarchar";
            field["length"] = "200";
            field["prec"] = "100";
            Assert.Equal(200, LordeVik.ListFunc.GetLengthColumn(fields, "ten_kh"));
            Assert.Equal(SqlDbType.NVarChar, LordeVik.ListFunc.GetSqlDBType(field["datatype"].ToString()));

            DataTable edited = new DataTable();
            edited.Columns.Add("ten_kh");
            DataRow row = edited.Rows.Add("");
            LordeVik.ListFunc.SetNotNullValue(ref row, fields);
            Assert.Equal(DBNull.Value, row["ten_kh"]);
        }
    }
}

using System;
using System.Data;
using ZalsaNex;
using Xunit;

namespace Tests
{
    public class ZalsaNexTests
    {
        [Fact]
        public void InsertScriptWritesBytesAsABinaryLiteral()
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("ma", typeof(string));
            tbl.Columns.Add("anh", typeof(byte[]));
            tbl.Rows.Add("A", new byte[] { 0x01, 0xAB });
            Assert.Equal("INSERT INTO t(ma, anh) VALUES (N'A', 0x01AB);", SqlHelper.Scripts.GetInsertStringCommand(tbl, "t", "ma;anh"));
        }

        [Fact]
        public void DateTimeLiteralKeepsAfternoonHours()
        {
            Assert.Equal("'20240131 15:30:00'", SqlHelper.Scripts.ToStr(SqlDbType.DateTime, new DateTime(2024, 1, 31, 15, 30, 0)));
        }
    }
}

using System.Collections.Generic;
using System.Data;
using SeldaVia;
using Xunit;

namespace Tests
{
    public class SeldaViaTests
    {
        [Fact]
        public void ImportedInvoiceLinesAreSummedPerInvoiceAndRenamed()
        {
            var source = new DataTable();
            source.Columns.Add("hash_inv", typeof(string));
            source.Columns.Add("tien", typeof(decimal));
            source.Rows.Add("A ", 100m);
            source.Rows.Add("A", 50m);
            source.Rows.Add("B", 7m);

            var result = source.CopySelectedColumns(source.Select(), new Dictionary<string, string> { { "tien", "t_tien" } }, "hash_inv", "tien");

            Assert.Equal(2, result.Rows.Count);
            Assert.Equal(150m, result.Select("hash_inv = 'A'")[0]["t_tien"]);
        }

        [Fact]
        public void MappedColumnsReachOnlyTheRowWithTheSameKey()
        {
            var target = new DataTable();
            target.Columns.Add("so_ct", typeof(string));
            target.Rows.Add("O'1");
            target.Rows.Add("2");
            var source = new DataTable();
            source.Columns.Add("so_ct", typeof(string));
            source.Columns.Add("ten", typeof(string));
            source.Rows.Add("O'1", "first");
            source.Rows.Add("9", "none");

            target.UpdateColumnsByKey(source, "so_ct", new Dictionary<string, string> { { "ten", "ten_vt" } });

            Assert.Equal("first", target.Rows[0]["ten_vt"]);
            Assert.True(target.Rows[1].IsNull("ten_vt"));
        }

        [Fact]
        public void SubtotalAddsEachDiscountToItsOwnColumn()
        {
            var ds = new DataSet();
            var head = ds.Tables.Add();
            head.Columns.Add("t_tien0", typeof(decimal));
            head.Columns.Add("t_tien_nt0", typeof(decimal));
            head.Columns.Add("t_ck", typeof(decimal));
            head.Columns.Add("t_ck_nt", typeof(decimal));
            head.Rows.Add(1000m, 40m, 100m, 4m);

            Ult.CalculateSubtotal(ds, true, "t_tien0", "t_tien_nt0");

            Assert.Equal(1100m, head.Rows[0]["t_tien0"]);
            Assert.Equal(44m, head.Rows[0]["t_tien_nt0"]);
        }
    }
}

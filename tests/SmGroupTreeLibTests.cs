using System.Data;
using System.Linq;
using SmGroupTreeLib;
using Xunit;

namespace Tests
{
    // SmGroupTreeLib.GroupTree: the subtotal rows (ftag = 1) it adds to a report table.
    public class SmGroupTreeLibTests
    {
        private static DataTable Items()
        {
            DataTable table = new DataTable("items");
            table.Columns.Add("ma_vt");
            table.Columns.Add("ten_vt");
            table.Columns.Add("ten_vt2");
            table.Columns.Add("nh_vt1");
            table.Columns.Add("so_luong", typeof(decimal));
            table.Columns.Add("stt", typeof(int));
            table.Rows.Add("V1", "Vit", "Screw", "A", 2m, 0);
            table.Rows.Add("V3", "Dinh", "Nail", "B", 5m, 0);
            table.Rows.Add("V2", "Bu long", "Bolt", "A", 3m, 0);
            return table;
        }

        private static DataTable Groups()
        {
            DataTable table = new DataTable("dmnhvt");
            table.Columns.Add("loai_nh", typeof(int));
            table.Columns.Add("ma_nh");
            table.Columns.Add("ten_nh");
            table.Columns.Add("ten_nh2");
            table.Columns.Add("ma_nh_me");
            table.Columns.Add("bac_cay", typeof(int));
            table.Columns.Add("tree_sort");
            table.Rows.Add(1, "A", "Nhom A", "Group A", "", 0, "01");
            table.Rows.Add(1, "B", "Nhom B", "Group B", "", 0, "02");
            return table;
        }

        private static void Group(DataView view, string groupFields)
        {
            GroupTree.CreateGroup(view, Groups(), "ma_vt", groupFields, "ten_vt;ten_vt2", "ma_vt", "so_luong", "stt");
        }

        [Fact]
        public void EachGroupGetsOneSubtotalRowAboveItsItems()
        {
            DataView view = Items().DefaultView;
            Group(view, "nh_vt1");

            DataRow[] totals = view.Table.Select("ftag = '1'");
            Assert.Equal(2, totals.Length);
            DataRow a = totals.Single(r => r["ma_vt"].ToString() == "A");
            Assert.Equal(5m, (decimal)a["so_luong"]);
            Assert.Equal("<Nhom A>", a["ten_vt"].ToString().Trim());
            Assert.Equal("<Group A>", a["ten_vt2"].ToString().Trim());
            Assert.Equal(new[] { "A", "V1", "V2", "B", "V3" }, view.Cast<DataRowView>().Select(r => r["ma_vt"].ToString()).ToArray());
        }

        [Fact]
        public void GroupingAgainReplacesTheSubtotalsInsteadOfAddingMore()
        {
            DataView view = Items().DefaultView;
            Group(view, "nh_vt1");
            Group(view, "nh_vt1");

            Assert.Equal(2, view.Table.Select("ftag = '1'").Length);
            Assert.Equal(5m, (decimal)view.Table.Select("ftag = '1' AND ma_vt = 'B'")[0]["so_luong"]);
        }

        [Fact]
        public void WithoutGroupFieldsTheSubtotalsGoAndTheRowsAreNumberedAgain()
        {
            DataView view = Items().DefaultView;
            Group(view, "nh_vt1");
            Group(view, "");

            Assert.Empty(view.Table.Select("ftag = '1'"));
            Assert.Equal(new[] { 1, 2, 3 }, view.Cast<DataRowView>().Select(r => (int)r["stt"]).ToArray());
        }
    }
}

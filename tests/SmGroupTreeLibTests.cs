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

        [Fact]
        public void AnOuterCodeThatBeginsLikeAnotherKeepsItsItemsUnderItsOwnSubtotal()
        {
            DataTable items = Items();
            items.Columns.Add("nh_vt2");
            items.Rows.Clear();
            items.Rows.Add("V1", "Vit", "Screw", "A1", 2m, 0, "X");
            items.Rows.Add("V2", "Dinh", "Nail", "A12", 5m, 0, "X");
            items.Rows.Add("V3", "Bu long", "Bolt", "A1", 3m, 0, "Y");
            DataTable groups = Groups();
            groups.Rows.Clear();
            groups.Rows.Add(1, "A1", "Nhom A1", "Group A1", "", 0, "01");
            groups.Rows.Add(1, "A12", "Nhom A12", "Group A12", "", 0, "02");
            groups.Rows.Add(2, "X", "Loai X", "Kind X", "", 0, "01");
            groups.Rows.Add(2, "Y", "Loai Y", "Kind Y", "", 0, "02");
            DataView view = items.DefaultView;

            GroupTree.CreateGroup(view, groups, "ma_vt", "nh_vt1;nh_vt2", "ten_vt;ten_vt2", "ma_vt", "so_luong", "stt");

            Assert.Equal(new[] { "A1", "X", "V1", "Y", "V3", "A12", "X", "V2" }, view.Cast<DataRowView>().Select(r => r["ma_vt"].ToString()).ToArray());
        }

        [Fact]
        public void TreeSumsRollUpToTheParentOfTheirOwnGroupKind()
        {
            DataTable items = Items();
            items.Rows.Clear();
            items.Rows.Add("V1", "Vit", "Screw", "A", 10m, 0);
            DataTable groups = Groups();
            groups.Rows.Clear();
            groups.Rows.Add(2, "A", "Nhom A kieu 2", "Group A kind 2", "P2", 1, "02");
            groups.Rows.Add(2, "P2", "Cha 2", "Parent 2", "", 0, "02");
            groups.Rows.Add(1, "A", "Nhom A", "Group A", "P1", 1, "01");
            groups.Rows.Add(1, "P1", "Cha 1", "Parent 1", "", 0, "01");
            DataView view = items.DefaultView;

            GroupTree.CreateTree(view, groups, "ma_vt", "nh_vt1", "ten_vt;ten_vt2", "ma_vt", "so_luong", "stt");

            Assert.Equal(10m, (decimal)view.Table.Select("ma_vt = 'P1'").Single()["so_luong"]);
            Assert.Empty(view.Table.Select("ma_vt = 'P2'"));
        }
    }
}

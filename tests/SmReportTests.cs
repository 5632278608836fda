using System;
using System.Data;
using Xunit;
using Checker = SmReport.Report.Checker;

namespace Tests
{
    // SmReport.Report.Checker, the print-by-company licence check (it lives in LorlaNor.dll with Report).
    // The public members read StartupBase.SysObj, which Mono cannot load; these tests call the two
    // decisions they make from the licence state, the registration table and the data.
    public class SmReportTests
    {
        private static DataTable RegInfo(string flag)
        {
            DataTable table = new DataTable();
            table.Columns.Add("name");
            table.Columns.Add("content");
            for (int i = 0; i < 20; i++)
                table.Rows.Add("row" + i, i == 12 ? flag : "x");
            return table;
        }

        private static DataSet Vouchers(params string[] units)
        {
            DataTable table = new DataTable("table");
            table.Columns.Add("stt_rec");
            table.Columns.Add("ma_dvcs");
            for (int i = 0; i < units.Length; i++)
                table.Rows.Add("A" + i, units[i]);
            DataSet data = new DataSet();
            data.Tables.Add(table);
            return data;
        }

        [Fact]
        public void WithoutAVerifiedLicencePrintingStaysLimitedToTheCurrentUnit()
        {
            Assert.True(Checker.IsLicByUnit(0, null));
            Assert.True(Checker.IsLicByUnit(0, RegInfo("false")));
            Assert.True(Checker.IsLicByUnit(0, new DataTable()));
        }

        [Fact]
        public void OnlyAVerifiedLicenceThatIsNotPerUnitLiftsTheLimit()
        {
            Assert.False(Checker.IsLicByUnit(0, RegInfo("True")));
            Assert.True(Checker.IsLicByUnit(1, RegInfo("True")));
        }

        [Fact]
        public void UnderTheLimitAVoucherOfAnotherUnitIsNotPrinted()
        {
            Assert.True(Checker.IsValidUnit2Print(Vouchers("CTY1 ", "CTY1"), true, "CTY1"));
            Assert.False(Checker.IsValidUnit2Print(Vouchers("CTY1", "CTY2"), true, "CTY1"));
            Assert.True(Checker.IsValidUnit2Print(Vouchers("CTY1", "CTY2"), false, "CTY1"));
        }

        [Fact]
        public void UnderTheLimitDataWhoseUnitCannotBeReadIsNotPrinted()
        {
            DataSet noUnit = new DataSet();
            noUnit.Tables.Add(new DataTable("table"));
            noUnit.Tables[0].Columns.Add("stt_rec");
            noUnit.Tables[0].Rows.Add("A0");
            Assert.False(Checker.IsValidUnit2Print(noUnit, true, "CTY1"));
            Assert.False(Checker.IsValidUnit2Print(null, true, "CTY1"));
            Assert.False(Checker.IsValidUnit2Print(Vouchers("CTY1"), true, ""));
        }

        // SmReport.TableSort (SmReport.dll): a heading whose name cannot be looked up stops Group
        // with the error instead of returning a half-grouped table.
        [Fact]
        public void AGroupingThatFailsIsReportedToTheCaller()
        {
            DataTable data = new DataTable();
            data.Columns.Add("ma");
            data.Columns.Add("ten");
            data.Columns.Add("tag");
            data.Rows.Add("A", "x", "");
            SmReport.TableSort sort = new SmReport.TableSort(data) { TagColumn = "tag", DescriptColumn = "ten", GroupColumns = new[] { "ma" }, NameList = new FailingNameList() };
            Assert.Throws<InvalidOperationException>(() => sort.Group());
        }

        class FailingNameList : SmReport.ITableNameList
        {
            public string GetName(string code) { throw new InvalidOperationException("lookup failed"); }
        }
    }
}

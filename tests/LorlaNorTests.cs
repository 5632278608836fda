using System;
using System.Data;
using System.Linq;
using LorlaNor;
using Xunit;

namespace Tests
{
    // LorlaNor's rules that load no WPF type: SysFunc's numbers, text, codes and report tables,
    // and the readers that write an amount in words.
    public class LorlaNorTests
    {
        [Fact]
        public void RoundTakesHalvesAwayFromZero()
        {
            Assert.Equal(3m, SysFunc.Round(2.5m, 0));
            Assert.Equal(-3m, SysFunc.Round(-2.5m, 0));
            Assert.Equal(1.01m, SysFunc.Round(1.005m, 2));
            Assert.Equal(3.0, SysFunc.Round(2.5, 0));
        }

        [Fact]
        public void RoundWithNegativeDigitsRoundsToTensAndHundreds()
        {
            Assert.Equal(1300m, SysFunc.Round(1250m, -2));
            Assert.Equal(1200m, SysFunc.Round(1249m, -2));
            Assert.Equal(-200m, SysFunc.Round(-150m, -2));
        }

        [Fact]
        public void CatDauRemovesTheVietnameseAccents()
        {
            Assert.Equal("Xem lich su sua doi", SysFunc.Cat_Dau("Xem lịch sử sửa đổi"));
        }

        [Fact]
        public void NextCodeIncreasesTheNumberAtTheEndKeepingItsWidth()
        {
            Assert.Equal("KH010", SysFunc.NextCode("KH009"));
            Assert.Equal("A100", SysFunc.NextCode("A99"));
            Assert.Equal("AB1", SysFunc.NextCode("AB"));
        }

        [Fact]
        public void InvalidCharsListsEachForbiddenCharacterOnceInItsOrder()
        {
            Assert.Equal("#$", SysFunc.InvalidChars("A#B#C$", "%$#"));
            Assert.Equal("", SysFunc.InvalidChars("ABC01", "%$#"));
        }

        [Fact]
        public void TaxCodeNeedsItsCheckDigitAndAThreeDigitBranch()
        {
            Assert.True(SysFunc.CheckSumMaSoThue("0100109106"));
            Assert.True(SysFunc.CheckSumMaSoThue("0100109106-001"));
            Assert.True(SysFunc.CheckSumMaSoThue("0100109106001"));
            Assert.False(SysFunc.CheckSumMaSoThue("0100109107"));
            Assert.False(SysFunc.CheckSumMaSoThue("0100109106-01"));
            Assert.False(SysFunc.CheckSumMaSoThue("01001091"));
        }

        [Fact]
        public void IdentityNumberIsBlankOrNineOrTwelveDigits()
        {
            Assert.True(SysFunc.ValidateCmnd(""));
            Assert.True(SysFunc.ValidateCmnd("012345678"));
            Assert.True(SysFunc.ValidateCmnd("012345678901"));
            Assert.False(SysFunc.ValidateCmnd("01234567A"));
            Assert.False(SysFunc.ValidateCmnd("1234"));
        }

        [Fact]
        public void FileNameLosesTheCharactersWindowsRefusesAndTheAccents()
        {
            Assert.Equal("Bao cao 012024 x", SysFunc.DeleteSpecialCharacter("Báo cáo: 01/2024?  x"));
        }

        [Fact]
        public void BrowseStringGivesItsFieldNamesForASelect()
        {
            Assert.Equal("ma_vt,ten_vt,dvt", SysFunc.GetFieldFromStrBrowse("ma_vt:100:h=Mã;ten_vt:250:h=Tên:IV; ;dvt"));
        }

        [Fact]
        public void InsertListGroupPutsATotalledNamedRowBeforeEachGroup()
        {
            var data = new DataTable();
            data.Columns.Add("nh_vt1", typeof(string));
            data.Columns.Add("ma_vt", typeof(string));
            data.Columns.Add("ten_vt", typeof(string));
            data.Columns.Add("tien", typeof(decimal));
            data.Rows.Add("B", "V3", "Bolt", 5m);
            data.Rows.Add("A", "V2", "Nut", 2m);
            data.Rows.Add("A", "V1", "Screw", 1m);
            var groups = new DataTable();
            groups.Columns.Add("loai_nh"); groups.Columns.Add("ma_nh"); groups.Columns.Add("ten_nh"); groups.Columns.Add("ten_nh2");
            groups.Rows.Add("1", "A", "Group A", "A group");
            groups.Rows.Add("1", "B", "Group B", "B group");

            SysFunc.InsertListGroup(data, groups, "nh_vt", "1", "ten_vt", "ma_vt", "tien");
            SysFunc.InsertListGroup(data, groups, "nh_vt", "1", "ten_vt", "ma_vt", "tien");

            string[] names = data.Rows.Cast<DataRow>().Select(r => r["ten_vt"].ToString()).ToArray();
            Assert.Equal(new[] { "Group A", "Screw", "Nut", "Group B", "Bolt" }, names);
            Assert.Equal("1", data.Rows[0]["ftag"]);
            Assert.Equal(3m, data.Rows[0]["tien"]);
            Assert.Equal(5m, data.Rows[3]["tien"]);
        }

        [Fact]
        public void ReportTableTakesTheShownRowsUntilResetFilter()
        {
            var report = new DataSet();
            DataTable detail = report.Tables.Add("tbDetail");
            detail.Columns.Add("ma", typeof(string));
            detail.Rows.Add("1"); detail.Rows.Add("2"); detail.Rows.Add("3");
            DataTable shown = detail.Clone();
            shown.Rows.Add("2");

            SysFunc.ReplaceRows(detail, shown.Rows.Cast<DataRow>().ToList());
            Assert.Equal(new[] { "2" }, detail.Rows.Cast<DataRow>().Select(r => (string)r["ma"]));

            SysFunc.ResetFilter(ref report, "tbDetail");
            Assert.Equal(new[] { "1", "2", "3" }, detail.Rows.Cast<DataRow>().Select(r => (string)r["ma"]));
        }

        [Fact]
        public void VietnameseReaderSaysLinhMotLamAndKhongTram()
        {
            Assert.Equal("một trăm linh năm đồng", new VietnameseNumberReader("", "", " đồng", "", 1, true, "").Read(105));
            Assert.Equal("hai mươi mốt đồng", new VietnameseNumberReader("", "", " đồng", "", 1, true, "").Read(21));
            Assert.Equal("mười lăm đồng", new VietnameseNumberReader("", "", " đồng", "", 1, true, "").Read(15));
            Assert.Equal("hai nghìn, không trăm mười bốn đồng", new VietnameseNumberReader("", "", " đồng", "", 1, true, "").Read(2014));
        }

        [Fact]
        public void EnglishReadingNamesTheCentsOnlyWhenThereAreAny()
        {
            Assert.Equal("One Thousand Two Hundred Thirty Four dollars and Fifty cents", DocSo.ReadEng2(1234.5, "", " and ", " dollars", " cents", 1, true, ""));
            Assert.Equal("One Thousand Two Hundred Thirty Four dollars", DocSo.ReadEng2(1234, "", " and ", " dollars", " cents", 1, true, ""));
        }

        [Fact]
        public void AReaderStillEndsInOnlyAfterItReadADecimal()
        {
            var vietnamese = new VietnameseNumberReader("", " phẩy", " đồng", "", 0, true, " chẵn");
            Assert.DoesNotContain("chẵn", vietnamese.Read(1.5));
            Assert.EndsWith("chẵn", vietnamese.Read(2));
            var english = new EnglishNumberReader("", " point", " dollars", "", 0, true, " only");
            Assert.DoesNotContain("only", english.Read(1.5));
            Assert.EndsWith("only", english.Read(2));
        }
    }
}

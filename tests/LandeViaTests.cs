using System;
using System.Data;
using LandeVia;
using Xunit;

namespace Tests
{
    public class LandeViaTests
    {
        [Fact]
        public void APeriodBookFillsMonthAndYearAfterTheZeroPaddedNumber()
        {
            // Book "2" (numbers by period), counted monthly ("1"), suffix after the number (type "1").
            string format = Func.GetFormat("PC", "/[MM]/[YY]", "1", 4, "1");

            Assert.Equal("PC0012/03/24", Func.GetSo(format, "2", "1", 2024, 3, 12));
        }

        [Fact]
        public void OnlyPeriodBooksHaveAPeriodKey()
        {
            Assert.Equal((2024, 2), Func.GetPeriod("2", "2", new DateTime(2024, 5, 10)));
            Assert.Equal((2024, 5), Func.GetPeriod("2", "1", new DateTime(2024, 5, 10)));
            Assert.Equal((0, 0), Func.GetPeriod("1", "1", new DateTime(2024, 5, 10)));
        }

        [Fact]
        public void TrimGivesTheTrimmedTextOrEmptyForNullAndDbNull()
        {
            Assert.Equal("1", Func.Trim(" 1 "));
            Assert.Equal("", Func.Trim(DBNull.Value));
            Assert.Equal("", Func.Trim(null));
        }

        [Fact]
        public void GetUpdateWithAMissingBookAndAnEnteredNumberGivesEmpty()
        {
            Assert.Equal("", Soct.GetUpdate(2024, 3, (DataRow)null, "PC0012/03/24"));
        }
    }
}

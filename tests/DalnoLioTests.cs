using System;
using System.Data;
using DalnoLio;
using DalnoLio.ControlLib;
using ZalsaNex;
using Xunit;

namespace Tests
{
    public class DalnoLioTests
    {
        [Fact]
        public void ToLongReadsBigIntegersAndGivesTheDefaultForNull()
        {
            Assert.Equal(9000000000L, Sys.Data.ToLong("9000000000"));
            Assert.Equal(42L, Sys.Data.ToLong(42));
            Assert.Equal(0L, Sys.Data.ToLong(DBNull.Value));
            Assert.Equal(7L, Sys.Data.ToLong(null, 7));
        }

        [Fact]
        public void OutputInvoiceLicenceAnswersNotLicensed()
        {
            Assert.False(Sys.Env.UseHddr);
        }

        [Fact]
        public void SqlLiteralsAreQuotedAndEscapedByType()
        {
            Assert.Equal("N'O''Brien'", SqlHelper.Scripts.ToStr(SqlDbType.NVarChar, "O'Brien"));
            Assert.Equal("'a''b'", SqlHelper.Scripts.ToStr(SqlDbType.VarChar, "a'b"));
            Assert.Equal("'20240131'", SqlHelper.Scripts.ToStr(SqlDbType.SmallDateTime, new DateTime(2024, 1, 31, 15, 30, 0)));
            Assert.Equal("1", SqlHelper.Scripts.ToStr(SqlDbType.Bit, true));
            Assert.Equal("NULL", SqlHelper.Scripts.ToStr(SqlDbType.Int, DBNull.Value));
            Assert.Equal("N'x'", SqlHelper.Scripts.ToStr(typeof(string), "x"));
            Assert.Equal(SqlDbType.BigInt, SqlHelper.GetDbType(typeof(long)));
        }

        [Fact]
        public void CatDauStripsVietnameseMarks()
        {
            Assert.Equal("Duong so 1 Ha Noi", ControlFunction.Cat_Dau("Đường số 1 Hà Nội"));
            Assert.Equal("", ControlFunction.Cat_Dau(""));
        }

        [Fact]
        public void ExtensionRoundGoesHalfAwayFromZeroAndToDecTakesNullAsZero()
        {
            Assert.Equal(2.35m, 2.345m.Round(2));
            Assert.Equal(-3m, (-2.5m).Round(0));
            Assert.Equal(1300m, 1250m.Round(-2));
            Assert.Equal(0m, DBNull.Value.ToDec());
            Assert.Equal(12.5m, ((object)12.5m).ToDec());
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Sys.Data.GetMd5Hash("abc"));
        }

        [Fact]
        public void GetFormatDecimalCountsDecimalsWithoutAThousandsSeparator()
        {
            Assert.Equal(2, Sys.Func.GetFormatDecimal("0.00"));
        }
    }
}

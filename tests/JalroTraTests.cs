using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using JalroTra;
using JalroTra.ControlLib;
using Xunit;

namespace Tests
{
    public class JalroTraTests
    {
        private static string Calc(string expr)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try { return new ExpressionCalculator().CalculateExpression(expr); }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }

        [Fact]
        public void ExpressionCalculatorKeepsPrecedenceAndGroupsFromTheLeft()
        {
            Assert.Equal("14", Calc("2+3*4"));
            Assert.Equal("20", Calc("(2 + 3) * 4"));
            Assert.Equal("2", Calc("5-2-1"));
            Assert.Equal("64", Calc("2^3^2"));
            Assert.Equal("3.5", Calc("7/2"));
        }

        [Fact]
        public void ExpressionCalculatorReadsAPowerPrintedInExponentForm()
        {
            Assert.Equal("100000000000000000001", Calc("10^20+1"));
        }

        [Fact]
        public void ExpressionCalculatorReadsASignAtTheStartOrAfterAParenthesis()
        {
            Assert.Equal("-3", Calc("-5+2"));
            Assert.Equal("-6", Calc("2*(-3)"));
        }

        [Fact]
        public void ExpressionCalculatorReportsBadInputAndDivisionByZero()
        {
            Assert.Equal("#UNDEFINE", Calc("1/0+2"));
            Assert.Equal("Missing operand", Calc("2*-3"));
            Assert.Equal("Missing operand", Calc("(2+3"));
            Assert.Equal("Missing operand", Calc("2+"));
            Assert.Equal("Missing operand", Calc(")2+(3"));
            Assert.Equal("Missing operand", Calc("1..2+1"));
            Assert.Equal("", Calc("   "));
        }

        private static DataTable QtyTable(params object[] values)
        {
            DataTable t = new DataTable();
            t.Columns.Add("qty", typeof(int));
            t.Columns.Add("name", typeof(string));
            foreach (object v in values) t.Rows.Add(v, "x");
            return t;
        }

        [Fact]
        public void ConditionExpressionComparesFieldWithTheValueOfItsColumnType()
        {
            DataTable t = QtyTable(5, 6, DBNull.Value);
            ConditionExpression eq = new ConditionExpression(t, "qty = 5");
            Assert.True(eq.IsTrue(t.DefaultView[0]));
            Assert.False(eq.IsTrue(t.DefaultView[1]));
            Assert.False(eq.IsTrue(t.DefaultView[2]));

            ConditionExpression ne = new ConditionExpression(t, "qty <> 5");
            Assert.False(ne.IsTrue(t.DefaultView[0]));
            Assert.True(ne.IsTrue(t.DefaultView[1]));
            Assert.False(ne.IsTrue(t.DefaultView[2]));
        }

        [Fact]
        public void ConditionExpressionIsNullGivesTheDefaultToAMissingValue()
        {
            DataTable t = QtyTable(DBNull.Value, 3);
            ConditionExpression c = new ConditionExpression(t, "ISNULL(qty,0) = 0");
            Assert.True(c.IsTrue(t.DefaultView[0]));
            Assert.False(c.IsTrue(t.DefaultView[1]));
        }

        [Fact]
        public void ConditionExpressionWithoutOperatorPassesEveryRowAndAnUnknownFieldNone()
        {
            DataTable t = QtyTable(1);
            Assert.True(new ConditionExpression(t, "qty").IsTrue(t.DefaultView[0]));
            Assert.True(new ConditionExpression(t, "").IsTrue(t.DefaultView[0]));
            Assert.False(new ConditionExpression(t, "price = 1").IsTrue(t.DefaultView[0]));
        }

        [Fact]
        public void ValueSummaryCalculatorAdjustsItsValueBySignOption()
        {
            ValueSummaryCalculator c = new ValueSummaryCalculator { Value = -5m };
            c.ValueOption = NegativeSumType.ABS; Assert.Equal(5m, c.EndCalculation(null));
            c.ValueOption = NegativeSumType.Negative; Assert.Equal(-5m, c.EndCalculation(null));
            c.ValueOption = NegativeSumType.NegativeAndInverse; Assert.Equal(5m, c.EndCalculation(null));
            c.ValueOption = NegativeSumType.Positive; Assert.Equal(0m, c.EndCalculation(null));
            c.ValueOption = NegativeSumType.Inverse; Assert.Equal(5m, c.EndCalculation(null));

            c.Value = 3m;
            c.ValueOption = NegativeSumType.Negative; Assert.Equal(0m, c.EndCalculation(null));
            c.ValueOption = NegativeSumType.Inverse; Assert.Equal(-3m, c.EndCalculation(null));
        }

        [Fact]
        public void ValueSummaryCalculatorReturnsAnUnadjustedOrNonNumericValueAsItIs()
        {
            ValueSummaryCalculator c = new ValueSummaryCalculator { Value = "n/a", ValueOption = NegativeSumType.ABS };
            Assert.Equal("n/a", c.EndCalculation(null));
            Assert.Null(new ValueSummaryCalculator { ValueOption = NegativeSumType.ABS }.EndCalculation(null));
            c.Value = -7m;
            c.ValueOption = NegativeSumType.None;
            Assert.Equal(-7m, c.EndCalculation(null));
        }

        [Fact]
        public void ConditionSummaryCalculatorTakesOnlyDecimalFieldsAndStartsAtZero()
        {
            // Aggregate is left out here: it tests the record against Infragistics' DataRecord,
            // whose type needs WPF, which Mono lacks.
            ConditionSummaryCalculator c = new ConditionSummaryCalculator(null);
            Assert.True(c.CanProcessDataType(typeof(decimal)));
            Assert.False(c.CanProcessDataType(typeof(int)));
            c.BeginCalculation(null);
            Assert.Equal(0m, c.EndCalculation(null));
            Assert.Equal(0m, c.Value);
        }

        [Fact]
        public void DataConvertsNullAndDbNullToTheDefault()
        {
            Assert.Equal(0, Sys.Data.ToInt(null));
            Assert.Equal(7, Sys.Data.ToInt(DBNull.Value, 7));
            Assert.Equal(12, Sys.Data.ToInt("12"));
            Assert.Equal(0m, Sys.Data.ToDec(DBNull.Value));
            Assert.Equal(1.5m, Sys.Data.ToDec(1.5));
            Assert.False(Sys.Data.ToBool(DBNull.Value));
            Assert.True(Sys.Data.ToBool(1));
        }

        [Fact]
        public void DataTryConversionsFallBackOnText()
        {
            Assert.Equal(42, Sys.Data.TryToInt(" 42 "));
            Assert.Equal(3, Sys.Data.TryToInt("abc", 3));
            Assert.Equal(3, Sys.Data.TryToInt("  ", 3));
            Assert.Equal(0m, Sys.Data.TryToDec("x"));
            Assert.Equal(9m, Sys.Data.TryToDec(DBNull.Value, 9m));
        }

        [Fact]
        public void DataToLongHoldsValuesBeyondInt()
        {
            Assert.Equal(9000000000L, Sys.Data.ToLong("9000000000"));
            Assert.Equal(42L, Sys.Data.ToLong(42));
            Assert.Equal(0L, Sys.Data.ToLong(DBNull.Value));
            Assert.Equal(7L, Sys.Data.ToLong(null, 7));
        }

        [Fact]
        public void DataIsNullOrEmptyCountsZeroAndBlankAsEmpty()
        {
            Assert.True(Sys.Data.IsNullOrEmpty(null));
            Assert.True(Sys.Data.IsNullOrEmpty(DBNull.Value));
            Assert.True(Sys.Data.IsNullOrEmpty(0m));
            Assert.True(Sys.Data.IsNullOrEmpty("  "));
            Assert.False(Sys.Data.IsNullOrEmpty(1m));
            Assert.False(Sys.Data.IsNullOrEmpty("a"));
        }

        [Fact]
        public void DataHashesTextAndPasswords()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Sys.Data.GetMd5Hash("abc"));
            string weak = Sys.Data.GetPasswordMd5Hash("Secret");
            Assert.Equal(Sys.Data.GetPasswordMd5Hash("secret"), weak);
            Assert.NotEqual(weak, Sys.Data.GetPasswordMd5Hash("Secret", true));
            Assert.Matches("^([0-9A-F]{2}-){15}[0-9A-F]{2}$", weak);
        }

        [Fact]
        public void DataConvertDataToSqlQuotesByType()
        {
            Assert.Equal("N'O''Brien'", Sys.Data.ConvertDataToSql("O'Brien", typeof(string)));
            Assert.Equal("'20240131'", Sys.Data.ConvertDataToSql(new DateTime(2024, 1, 31), typeof(DateTime)));
            Assert.Equal("'5'", Sys.Data.ConvertDataToSql(5, typeof(int)));
        }

        [Fact]
        public void DmntGetRateInvertsTheRateUnlessKindOneOrTrivial()
        {
            Sys.Var.M_ROUND_TY_GIA = 4;
            Assert.Equal(25000m, Sys.Data.Dmnt.GetRate(25000m, 1));
            Assert.Equal(1m, Sys.Data.Dmnt.GetRate(1m, 2));
            Assert.Equal(0m, Sys.Data.Dmnt.GetRate(0m, 2));
            Assert.Equal(0.125m, Sys.Data.Dmnt.GetRate(8m, 2));
            Assert.Equal(0.3333m, Sys.Data.Dmnt.GetRate(3m, 2));
        }

        [Fact]
        public void LookupFilterBuildsLikeConditionsPerSearchType()
        {
            string[] fields = { "ma", "ten" };
            Assert.Equal("1=1", Sys.Func.GetLookupFilter("1", "", fields));
            Assert.Equal("(ma LIKE N'%o''k%' OR ten LIKE N'%o''k%')", Sys.Func.GetLookupFilter("2", "o'k", fields));
            Assert.Equal("(ma LIKE N'ab%')", Sys.Func.GetLookupFilter("0", "ab", new[] { "ma" }));
            Assert.Equal("(ma LIKE N'%a%' AND ma LIKE N'%b%')", Sys.Func.GetLookupFilter("4", "a b", new[] { "ma" }));
        }

        [Fact]
        public void CatDauStripsVietnameseMarks()
        {
            Assert.Equal("Tieng Viet Da Nang", ControlFunction.Cat_Dau("Tiếng Việt Đà Nẵng"));
            Assert.Equal("Duong abc", ControlFunction.Cat_Dau("Đường abc"));
        }

        [Fact]
        public void StrongPasswordNeedsCasesDigitsAndASpecialCharacter()
        {
            Assert.True(PaswordSetting.IsStrongPass("Abc@123"));
            Assert.False(PaswordSetting.IsStrongPass("abc@123"));
            Assert.False(PaswordSetting.IsStrongPass("ABC@123"));
            Assert.False(PaswordSetting.IsStrongPass("Abcd123"));
            Assert.False(PaswordSetting.IsStrongPass("Abc@def"));
        }

        [Fact]
        public void StartupBaseIsVieOnlyForVAndItsStringTableIsNotInTheSource()
        {
            string saved = StartupBase.M_LAN;
            try
            {
                StartupBase.M_LAN = "V"; Assert.True(StartupBase.IsVie);
                StartupBase.M_LAN = "E"; Assert.False(StartupBase.IsVie);
            }
            finally { StartupBase.M_LAN = saved; }
            Assert.Throws<NotSupportedException>(() => StartupBase.t("com_Yes"));
        }

        [Fact]
        public void SysvarExportSignIsEmptyWithoutASysObject()
        {
            Assert.Null(StartupBase.SysObj);
            Assert.Equal("", Sys.Var.M_EXPORT_SIGN);
        }

        [Fact]
        public void XmlTransTakesTheFirstChildAsTheRowShapeAndSkipsOtherChildren()
        {
            DataTable t = XmlTrans.DataTableDeserialize(System.Xml.Linq.XElement.Parse(
                "<AppCode><Data><Id>1</Id><Name>a</Name></Data><CertNo>AppCode</CertNo><Data><Id>2</Id></Data></AppCode>"));
            Assert.Equal(2, t.Columns.Count);
            Assert.Equal(typeof(string), t.Columns["Id"].DataType);
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal("a", t.Rows[0]["Name"]);
            Assert.Equal("2", t.Rows[1]["Id"]);
            Assert.Equal(DBNull.Value, t.Rows[1]["Name"]);
            Assert.Equal(0, XmlTrans.DataTableDeserialize(System.Xml.Linq.XElement.Parse("<AppCode/>")).Columns.Count);
        }

        [Fact]
        public void MaskedTextBoxItemsReadFromOneValueTextString()
        {
            // XAML hands Items="value;text;..." to the converter the collection names.
            var converter = TypeDescriptor.GetConverter(typeof(TextBoxItemCollection));
            Assert.True(converter.CanConvertFrom(typeof(string)));
            var items = (TextBoxItemCollection)converter.ConvertFrom("0;Không;1;Có;");
            Assert.Equal(new[] { "0=Không", "1=Có" }, items.Select(i => i.DataValue + "=" + i.DisplayText));
        }
    }
}

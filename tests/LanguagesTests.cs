using System.Data;
using Xunit;

namespace Tests
{
    public class LanguagesTests
    {
        private static DataTable Captions()
        {
            DataTable data = new DataTable();
            data.Columns.Add("caption");
            data.Columns.Add("vcaption");
            data.Columns.Add("ecaption");
            data.Rows.Add(" Số dư ", "Số dư đầu", "Opening balance ");
            return data;
        }

        [Fact]
        public void TalraLixFindsACaptionTrimmedAndInAnyCaseAndGivesNothingForAnUnknownOne()
        {
            TalraLix.AutoTranslate translate = new TalraLix.AutoTranslate(Captions());

            Assert.Equal("Opening balance", translate.ToEnglish("SỐ DƯ"));
            Assert.Equal("Số dư đầu", translate.ToVienamese("số dư"));
            Assert.Equal("", translate.ToEnglish("Tài khoản"));
        }

        [Fact]
        public void BritevexFindsACaptionTrimmedAndInAnyCaseAndGivesNothingForAnUnknownOne()
        {
            Britevex.Languages.AutoTranslate translate = new Britevex.Languages.AutoTranslate(Captions());

            Assert.Equal("Opening balance", translate.ToEnglish(" số dư"));
            Assert.Equal("", translate.ToEnglish("Tài khoản"));
        }
    }
}

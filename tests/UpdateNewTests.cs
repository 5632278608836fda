using System;
using System.IO;
using UpdateNew;
using Xunit;

namespace Tests
{
    public class UpdateNewTests
    {
        [Fact]
        public void ExecuteScriptRefusesUseInALaterBatch()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The refusal comes before any batch runs, so no database is needed.
                File.WriteAllText(path, "SELECT 1\r\nGO\r\nUSE master\r\nGO\r\n");
                Exception ex = Assert.ThrowsAny<Exception>(() => Ult.ExecuteScript(path));
                Assert.Contains("USE database", ex.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

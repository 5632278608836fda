using System;
using System.IO;
using SmErrorLib;
using Xunit;

namespace Tests
{
    public class SmErrorLibTests
    {
        [Fact]
        public void WriteLogsTheMessagesFromOutermostToInnermost()
        {
            Exception ex;
            try { throw new InvalidOperationException("outer", new ArgumentException("inner")); }
            catch (Exception e) { ex = e; }
            long start = File.Exists(ErrorLog.LogFile) ? new FileInfo(ErrorLog.LogFile).Length : 0;

            ErrorLog.Write(ex);

            string added = File.ReadAllText(ErrorLog.LogFile).Substring((int)start);
            Assert.Contains("[System.InvalidOperationException] outer --> inner", added);
            Assert.Contains("WriteLogsTheMessagesFromOutermostToInnermost", added);
        }
    }
}

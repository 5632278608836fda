using System.Collections.Generic;
using SysLib;
using Xunit;

namespace Tests
{
    // SysObject itself cannot be loaded here: its MainForm field is a WPF Window, which Mono lacks.
    public class SysLibTests
    {
        [Fact]
        public void ReportAdapterPostsToTheFirstHandlerRegisteredUnderTheId()
        {
            List<string> calls = new List<string>();
            ReportAdapter.Register("SysLibTests.A", delegate (ReportArgs a) { calls.Add("A1:" + a["ReportGroupName"]); });
            ReportAdapter.Register("SysLibTests.A", delegate (ReportArgs a) { calls.Add("A2"); });
            ReportAdapter.Register("SysLibTests.B", delegate (ReportArgs a) { calls.Add("B"); });
            try
            {
                ReportArgs args = new ReportArgs();
                args.SetValue("ReportGroupName", "GL");

                ReportAdapter.Post("SysLibTests.A", args);

                Assert.Equal(new[] { "A1:GL" }, calls);
            }
            finally
            {
                ReportAdapter.UnRegister("SysLibTests.A");
                ReportAdapter.UnRegister("SysLibTests.B");
            }
            ReportAdapter.Post("SysLibTests.A", new ReportArgs());
            Assert.Single(calls);
        }

        [Fact]
        public void ReportArgsOverwriteARepeatedNameAndReadAMissingOneAsEmpty()
        {
            ReportArgs args = new ReportArgs();

            args.SetValue("StyleReport", "1");
            args.Add("StyleReport", "2");
            args["NhomBC"] = "X";

            Assert.Equal("2", args.GetValue("StyleReport"));
            Assert.Equal("X", args["NhomBC"]);
            Assert.Equal("", args["NotSet"]);
        }

        [Fact]
        public void ConnectionPoolHandsOutTheFirstFreeSlotAndResizingFreesAll()
        {
            Sql pool = new Sql();
            pool.CurrentConnection = 3;
            pool._connectionsStatus[0] = 1;

            Assert.Equal(1, pool.AvailableConnectionNo());
            pool._connectionsStatus[1] = 1;
            Assert.Equal(2, pool.AvailableConnectionNo());

            pool.CurrentConnection = 2;
            Assert.Equal(0, pool.AvailableConnectionNo());
            Assert.Equal(2, pool._connections.Length);
        }

        [Fact]
        public void AppIniReadsSectionDotKeyFromTheProgramsIniFile()
        {
            // 074_Glgsktct's App formats its server-path log line with AppIni.GetStr("SRV.ServerPath").
            string path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "App.ini");
            System.IO.File.WriteAllText(path, "[DB]\r\nServerPath=no\r\n[srv]\r\n ServerPath = Server: {0}\r\n");
            try
            {
                Assert.Equal("Server: {0}", AppIni.GetStr("SRV.ServerPath"));
                Assert.Equal("", AppIni.GetStr("SRV.Missing"));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }
}

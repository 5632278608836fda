using System;
using JalroTra;
using Sm;
using Xunit;

namespace Tests
{
    /// <summary>The module launch and the closed licence.</summary>
    public class StartTests
    {
        private class MenuModule : StartupBase
        {
            public bool Ran;
            public override void Run() { Ran = true; }
        }

        [Fact]
        public void AModuleLaunchedFromAMenuRowGetsTheRowsMenuIdAndWaitsForTheShell()
        {
            // The ZalnoVel host calls StartUp.FastLoader with the launch's parameters, split at ';'; the
            // first is the menu row's id. Without the shell's SysObject the module does not run.
            MenuModule module = new MenuModule();

            module.FastLoader("05.01.76".Split(';'), null);

            Assert.Equal("05.01.76", StartupBase.Menu_Id);
            Assert.Equal(2016, module.RunState);
            Assert.False(module.Ran);
        }

        [Fact]
        public void TheLicenceCanBeNeitherMadeNorRead()
        {
            // The licence's cipher is the maker's and is not in the source: the path throws, so no
            // licence is accepted (VerifyLicense and the activation window stop there).
            Assert.Throws<NotSupportedException>(() => DataCipher.EncryptString("0|50730|hash", "key", 5));
            Assert.Throws<NotSupportedException>(() => DataCipher.Decrypt("0|50730|hash", "key", 5, 1));
            Assert.Throws<NotSupportedException>(() => DataCipher.Decrypt(new byte[] { 1, 2, 3 }, DataCipher.Bytes("key"), 5, 0));
        }

        [Fact]
        public void TheSettingsProcedureOfAStepGetsItsParameters()
        {
            // InitializeSession runs the step's settings procedure with two parameters: a bare name runs
            // as the stored procedure, any other text as written.
            Assert.Equal(System.Data.CommandType.StoredProcedure, StateTools.CommandSql("sys_version_select1").CommandType);
            Assert.Equal(System.Data.CommandType.Text, StateTools.CommandSql("Select DB_NAME();").CommandType);
        }
    }
}

using JalroTra;
using Sm;
using Xunit;

namespace Tests
{
    /// <summary>The module launch and the cipher of the connection password the start stores.</summary>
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
        public void StoredConnectionPasswordReadsBackWithTheSameKey()
        {
            string stored = DataCipher.Process("Password=Tr@d3 12", "key", 1);

            Assert.NotEqual("Password=Tr@d3 12", stored);
            Assert.Equal("Password=Tr@d3 12", DataCipher.Process(stored, "key", 0));
        }

        [Fact]
        public void AnEmptyStoredPasswordIsAnEmptyPassword()
        {
            Assert.Equal("", DataCipher.Decrypt("", "key", 0));
            Assert.Equal("", DataCipher.Encrypt("", "key", 1));
        }
    }
}

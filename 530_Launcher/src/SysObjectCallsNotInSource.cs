// Three SysObject calls of this copy of the shell whose work is in no copy of the source: SysLib's
// SysObject has no member that does it, 663_App (the other copy of this program) calls them under other
// names that are missing as well (ResetCurSystem, ReloadConfig, ReloadMenu), and 646_xStartup has no such
// step. Their behaviour is not known, so nothing is guessed: each stand-in takes the caller's arguments and
// throws NotSupportedException, and code that reaches one stops there (HiddenStandIns.cs does the same for
// the hidden strings and proxies).
using SysLib;

namespace Launcher
{
    internal static class SysObjectCallsNotInSource
    {
        /// <summary>Called before the second InitializeSession (MainWindow2.ResetMenuSelection); 663: ResetCurSystem.</summary>
        public static void ClearSysData(this SysObject sysObj)
        {
            throw HiddenCode.NotInSource("SysObject.ClearSysData");
        }

        /// <summary>Called after the start-up tools ran (MainView2.LaunchDatabaseEntries); 663: ReloadConfig.</summary>
        public static void ReloadDatabase(this SysObject sysObj)
        {
            throw HiddenCode.NotInSource("SysObject.ReloadDatabase");
        }

        /// <summary>Called right after ReloadDatabase; 663: ReloadMenu.</summary>
        public static void ReloadSettings(this SysObject sysObj)
        {
            throw HiddenCode.NotInSource("SysObject.ReloadSettings");
        }
    }
}

// Stand-in for the COM type library IWshRuntimeLibrary (Windows Script Host Object Model), written
// for this project because its interop assembly is generated only by a Windows COM reference. Only
// the members the callers use; CreateShortcut, the call that reaches Windows Script Host, throws.
using System;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string PathLink)
        {
            throw new PlatformNotSupportedException("IWshRuntimeLibrary (Windows Script Host COM) is not available here: shortcuts need Windows.");
        }
    }

    public class WshShell : WshShellClass
    {
    }
}

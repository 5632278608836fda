// Stand-in for the COM type library Shell32 (Microsoft Shell Controls And Automation), written for
// this project because its interop assembly is generated only by a Windows COM reference. Only the
// members the callers use; Shell.NameSpace, the call that reaches the Windows shell, throws.
using System;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object vDir)
        {
            throw new PlatformNotSupportedException("Shell32 (Windows shell COM) is not available here: it needs Windows.");
        }
    }

    public interface Folder
    {
        FolderItem ParseName(string bName);
    }

    public interface FolderItem
    {
        FolderItemVerbs Verbs();
    }

    public interface FolderItemVerbs
    {
        int Count { get; }
        FolderItemVerb Item(object index);
    }

    public interface FolderItemVerb
    {
        string Name { get; }
        void DoIt();
    }
}

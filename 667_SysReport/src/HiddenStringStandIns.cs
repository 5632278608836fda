// Stand-ins for hidden-string tables that 667's ClsReport pieces read and that are not part of the
// source: the text behind each number (or key) is not in the tree. Each member throws
// NotSupportedException, so code that reaches one stops there at run time.
using System;

namespace SysReport
{
    /// <summary>Hidden strings read by number in ClsReport.ShowReport.cs (Resources.Str(132), ...).</summary>
    internal static class Resources
    {
        internal static string Str(int id)
        {
            throw new NotSupportedException("The string table Resources.Str(" + id + ") is not part of the source.");
        }
    }

    /// <summary>Option keys read in ClsReport.DesignExportJobs.cs (SysOKeys.SafePage); the key text is not in the source.</summary>
    internal static class SysOKeys
    {
        internal static string SafePage
        {
            get { throw new NotSupportedException("The option key SysOKeys.SafePage is not part of the source."); }
        }
    }
}

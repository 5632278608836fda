// Stand-ins for SysLib's resource texts (Properties.Resources, generated from a .resx, and SqlResource).
// They hold the SQL of the common-code (licence) lookup and of the file download, and no .resx or
// resource file is in the source tree. Every text throws NotSupportedException when read.
using System;

namespace SysLib.Properties
{
    internal static class Resources
    {
        internal static string GetCommonInfo { get { throw new NotSupportedException("the resource texts are not part of the source"); } }
        internal static string GetCommonData { get { throw new NotSupportedException("the resource texts are not part of the source"); } }
        internal static string GetUpdate_File { get { throw new NotSupportedException("the resource texts are not part of the source"); } }
    }
}

namespace SysLib
{
    internal static class SqlResource
    {
        internal static string GetCommonInfo { get { throw new NotSupportedException("the resource texts are not part of the source"); } }
        internal static string GetUpdate_File { get { throw new NotSupportedException("the resource texts are not part of the source"); } }
    }
}

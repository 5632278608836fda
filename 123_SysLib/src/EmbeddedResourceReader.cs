/*
 * Returns the whole text of a named manifest resource from the assembly that called
 * ReadEmbeddedText, and disposes the resource stream once reading ends or fails.
 */
using System.IO;
using System.Reflection;


namespace SysLib
{
    /// <summary>
    /// 讀取內嵌資源的文字內容
    /// </summary>
    class EmbeddedResourceReader
    {
        internal static string ReadEmbeddedText(string sTxtcilp)
        {
            string str = "";
            // The resource is looked up in the caller's assembly, which need not be the assembly
            // holding this class.
            Assembly mAssembly = Assembly.GetCallingAssembly();
            Stream fileStrem = mAssembly.GetManifestResourceStream(sTxtcilp);
            try
            {
                using (StreamReader sr = new StreamReader(fileStrem))
                {
                    str = sr.ReadToEnd();
                }
            }
            finally
            {
                if (fileStrem != null) fileStrem.Dispose();
            }
            return str;
        }
    }

}

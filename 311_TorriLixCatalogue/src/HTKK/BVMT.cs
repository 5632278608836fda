using System.Collections.Generic;
using System.Data;

namespace TorriLix
{
    /// <summary>The environmental-protection tax declaration (01/TBVMT) for HTKK.</summary>
    public class BVMT
    {
        /// <summary>Writes the declaration at path: one ChiTiet per row of data. "OK" when written.</summary>
        public static string Save(string path, string template, DataTable data, Dictionary<string, object> args)
        {
            return HTKKFile.Save(path, template, data, args, "CTieuTKhaiChinh", "ChiTiet");
        }
    }
}

using System.Collections.Generic;
using System.Data;

namespace TorriLix
{
    /// <summary>The VAT declarations (01/GTGT, 02/GTGT) for HTKK, with their appendices.</summary>
    public class GTGT
    {
        /// <summary>Writes the declaration at path: one ChiTiet per row of data. "OK" when written.</summary>
        public static string Save(string path, string template, DataTable data, Dictionary<string, object> args)
        {
            return HTKKFile.Save(path, template, data, args, "CTieuTKhaiChinh", "ChiTiet");
        }

        public class PL
        {
            /// <summary>The appendix of the VAT reduction (01-8/MGT-GTGT, Resolution 43/2022).</summary>
            public class NQ43
            {
                /// <summary>Writes the appendix at path: one HHDV (goods or service) per row of data. "OK" when written.</summary>
                public static string Save(string path, string template, DataTable data, Dictionary<string, object> args)
                {
                    return HTKKFile.Save(path, template, data, args, "PLuc", "HHDV");
                }
            }
        }
    }
}

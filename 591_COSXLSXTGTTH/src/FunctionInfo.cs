/*
 * Loads the full catalogue of calculation functions from the cosxlsx-dmtinhgia table, ordered by
 * stt. Each row becomes a FunctionInfo holding its names in two languages and its file, class,
 * method, property value and parameter settings.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace COSXLSX.TGTTH
{
    public class FunctionInfo
    {
        public int stt { get; set; }
        public string ma_tinh_gia { get; set; }
        public string ten_tinh_gia { get; set; }
        public string ten_tinh_gia2 { get; set; }
        public string file_name { get; set; }
        public string class_name { get; set; }
        public string method { get; set; }
        public string property_values { get; set; }
        public string parameter { get; set; }

        public static List<FunctionInfo> GetList()
        {
            var sql = "select * from [cosxlsx-dmtinhgia] ORDER BY stt";
            var cmd = new SqlCommand(sql);
            var dt = StartUp.GetTable(cmd, 0);
            // An empty or missing result gives null rather than an empty list, so callers must
            // check for null.
            if (dt != null && dt.Rows.Count > 0)
            {
                // stt must hold an integer; int.Parse throws on an empty or non-numeric value.
                var list = dt.AsEnumerable().Select(row => new FunctionInfo
                {
                    stt = int.Parse(row["stt"].ToString()),
                    ma_tinh_gia = row["ma_tinh_gia"].ToString(),
                    ten_tinh_gia = row["ten_tinh_gia"].ToString(),
                    ten_tinh_gia2 = row["ten_tinh_gia2"].ToString(),
                    file_name = row["file_name"].ToString(),
                    class_name = row["class_name"].ToString(),
                    method = row["method"].ToString(),
                    property_values = row["property_values"].ToString(),
                    parameter = row["parameter"].ToString()
                }).ToList();
                return list;
            }
            return null;
        }

    }
}

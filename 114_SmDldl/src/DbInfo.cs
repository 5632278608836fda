/*
 * Runs the embedded Bsl.sql script and turns its three result tables into five display strings:
 * database name, size, current time, a row count and a sorted name list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalroTra;
using SmDldl.Scripts;

namespace SmDldl
{
    public class DbInfo
    {
        internal static string[] GetDbInfo()
        {
            List<string> value = new List<string>();
            try
            {
                var sql = Scripts.ScriptLoader.LoadScript("Bsl.sql"); 
                var dt = Sql.ExcuteReader(new SqlCommand(sql),true); 
                var db = dt.Tables[0].Rows[0]["bsl"].ToString();
                // The size column is read as gigabytes.
                var size = Sys.Data.ToDec(dt.Tables[0].Rows[0]["size"]);
                value.Add(string.Format("{0}", db)); 
                // Values above 1 show as GB with two decimals; otherwise they are converted to MB,
                // so exactly 1 becomes "1024 MB" and 0.5 becomes "512 MB".
                if (size>1) value.Add(string.Format("{0:0.00} GB", size));
                else value.Add(string.Format("{0:0} MB", size*1024)); 
                value.Add(string.Format("{0:dd/MM/yyyy HH:mm:ss}",DateTime.Now)); 
                // An empty second table still reports 1.
                var arise = (dt.Tables[1].Rows.Count >0 ? dt.Tables[1].Rows.Count : 1);
                value.Add(string.Format("{0}",arise));
                // Takes the nam column from the third table, sorts it and joins it with commas.
                var user = string.Join(", ", (from System.Data.DataRow row in dt.Tables[2].Rows select row["nam"].ToString()).OrderBy(b => b).ToArray());
                value.Add(string.Format("{0}", user)); 
            }
            catch (System.Exception)
            {
                
            }
            // After an exception the partly filled list is returned, so callers must check its
            // length.
            return value.ToArray();
        }
    }
}

/*
 * Reads the sl0 column of the first CS2013 row that matches ma_kho and ma_vt, returning it as an
 * integer or 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SmErrorLib;
using SysLib;

namespace LordeVik 
{
    public class InVtLib
    {
        public InVtLib()
        {
        }

        /// <summary>
        /// Returns 0 when no row matches, when sl0 is not integer text (for example "12.5" makes
        /// TryParse fail and set sl to 0), or when a SqlException is thrown, which is logged rather
        /// than rethrown.
        /// </summary>
        public static int SoDuVt13(SysObject SysObj, string ma_kho, string ma_vt)
        {
            int sl = 0;

            SqlCommand cm = new SqlCommand("select * from CS2013 where ma_kho = @ma_kho and ma_vt = @ma_vt");
            cm.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = ma_kho;
            cm.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;

            DataTable dt = new DataTable();
            try
            {
                dt = SysObj.ExcuteReader(cm).Tables[0];
                // If several rows match, only the first is read.
                if (dt.Rows.Count > 0)
                    Int32.TryParse(dt.Rows[0]["sl0"].ToString(), out sl);
            }
            catch (SqlException ie)
            {
                ErrorLog.CatchMessage(ie);
            }
            return sl;
        }
    }
}

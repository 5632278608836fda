/*
 * Helpers on a startup class that work on ADO.NET tables. One merges two DataTables into a union
 * of their columns and rows, one asks stored procedures whether a voucher may be edited, and two
 * remove the rows with a given stt_rec from the first two tables of a DataSet. The edit check
 * reads its voucher code from the static M_MA_CT, and the one-argument row removal works on the
 * static DsTrans, so both fields must be set before those calls. The merge and removal helpers
 * swallow or log failures instead of throwing.
 */
using System;
using LorlaNor;

namespace CALMEVIA
{
    public class CALMEVIA:JalroTra.StartupBase
    {
        /// <summary>
        /// Shared DataSet that the one-argument dropRow edits, reading Tables[0] and Tables[1].
        /// </summary>
        public static System.Data.DataSet DsTrans;
        /// <summary>
        /// Voucher code that CheckPhanBo looks up in its code lists; a null here makes
        /// string.Contains throw ArgumentNullException.
        /// </summary>
        public static string M_MA_CT;
        
        /// <summary>
        /// Result gets one column per distinct name/type pair, in da1's then da2's column order,
        /// and da1.Rows.Count + da2.Rows.Count rows. Example: da1 with A(Int32), B(String) and 2
        /// rows, and da2 with B(String), C(DateTime) and 3 rows, give columns A, B, C and 5 rows.
        /// Rows 0–1 hold A and B with C as DBNull, and rows 2–4 hold B and C with A as DBNull.
        /// </summary>
        public static System.Data.DataTable MergeDataTable(System.Data.DataTable da1, System.Data.DataTable da2)
        {
            System.Data.DataTable Result = new System.Data.DataTable();
            System.Data.DataTable dtClm = new System.Data.DataTable();
            dtClm.Clear();
            dtClm.Columns.Add("name");
            dtClm.Columns.Add("type");
            foreach (System.Data.DataColumn cxx in da1.Columns)
            {
                string name1 = cxx.ColumnName;
                string type1 = cxx.DataType.ToString();
                System.Data.DataRow dtRow = dtClm.NewRow();
                dtRow["name"] = name1;
                dtRow["type"] = type1;
                dtClm.Rows.Add(dtRow);
            }
            foreach(System.Data.DataColumn cxx in da2.Columns)
            {
                string name1 = cxx.ColumnName;
                string type1 = cxx.DataType.ToString();
                System.Data.DataRow dtRow = dtClm.NewRow();
                dtRow["name"] = name1;
                dtRow["type"] = type1;
                dtClm.Rows.Add(dtRow);
            }
            System.Data.DataView dt = new System.Data.DataView(dtClm);
            // Distinct runs over both name and type, so a shared name with the same type yields
            // one column. A name with two types yields two rows here; the second Columns.Add below
            // then throws a duplicate-name error that is caught, so only one type survives.
            System.Data.DataTable dtMainClm = dt.ToTable(true, new string[] { "name", "type" });
            for (int i = 0; i < dtMainClm.Rows.Count; i++)
            {
                try
                {
                    // The type is rebuilt from its full name. A column whose Add throws is left
                    // out of Result, and its values are never copied.
                    Result.Columns.Add(dtMainClm.Rows[i]["name"].ToString(), Type.GetType(dtMainClm.Rows[i]["type"].ToString()));
                }
                catch(Exception) { }
            }
            // All rows are created up front so the copy loops can index Result.Rows by position;
            // da2's row i lands at i + da1.Rows.Count.
            for (int i = 0; i < da1.Rows.Count + da2.Rows.Count; i++)
            {
                System.Data.DataRow dr = Result.NewRow();
                Result.Rows.Add(dr);
            }
            // One failed assignment aborts the rest of the first input's copy, leaving later cells
            // empty. In the second input's copy a failed cell alone is left empty.
            try {
                for (int i = 0; i < da1.Rows.Count; i++)
                {
                    foreach(System.Data.DataColumn cxx in da1.Columns)
                    {
                        // Values are copied only for names found in Result, so columns dropped
                        // above are skipped without error.
                        foreach (System.Data.DataColumn cx in Result.Columns)
                        {
                            if (cxx.ColumnName.Equals(cx.ColumnName))
                                Result.Rows[i][cxx.ColumnName] = da1.Rows[i][cxx.ColumnName];
                        }
                    }
                }
            }
            catch (Exception) { }
            try {
                for (int i = 0; i < da2.Rows.Count; i++)
                {
                   
                        foreach (System.Data.DataColumn cxx in da2.Columns)
                        {
                            foreach (System.Data.DataColumn cx in Result.Columns)
                            {
                                if (cxx.ColumnName.Equals(cx.ColumnName))
                                    try { Result.Rows[i + da1.Rows.Count][cxx.ColumnName] = da2.Rows[i][cxx.ColumnName]; } catch (Exception) { }
                            }
                        }
                 
                }

            }catch(Exception){}
            return Result;
        }
        /// <summary>
        /// Returns 0 unless a stored procedure runs. Codes in the first list run CheckEditVoucher.
        /// Codes in the second list run CheckEditVouchertt only when the first check gave 0 or did
        /// not run. Codes in both lists, such as PC1, can run both checks; HD3 and HD4 run only the
        /// second.
        /// </summary>
        public static int CheckPhanBo(string stt_rec)
        {

            int jj=0;
            string maCTflowSoudTable = M_MA_CT;

            // Membership is a substring search over the whole semicolon-joined text, not a split
            // on ';'.
            string chkPhanBo = "PN1;PN9;HD9;PN2;PN6;HD1;HD2;PC1;BN1;PT1;BC1;PNG;PNA;PNB;PNC;HDM;HDA;HDB;HDX;PXF;PNF;HD5";
            string chkPhanBo2 = "HD3;HD4;PN9;HD9;PC1;BN1;PT1;BC1;PXF";
            
            if (chkPhanBo.Contains(maCTflowSoudTable))
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("exec [dbo].[CheckEditVoucher] @stt_rec");
                cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = stt_rec;
                // The scalar is unboxed straight to int, so the procedure must return an int; a
                // null or any other type throws here.
                jj = (int)SysObj.ExcuteScalar(cmd);
            }
            if (chkPhanBo2.Contains(maCTflowSoudTable) && jj==0)
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec");
                cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = stt_rec;
                jj = (int)SysObj.ExcuteScalar(cmd);
            }
            return jj;
        }

      

        /// <summary>
        /// Select returns a separate array, so removing its rows inside the loop does not disturb
        /// the enumeration. Rows.Remove acts as Delete plus AcceptChanges, so removed rows leave no
        /// Deleted state for a later adapter update.
        /// </summary>
        private static void dropRow(System.Data.DataSet ds,string stt_rec)
        {
            try
            {
                // DefaultView.Count honours the view's RowFilter while Select searches all rows,
                // so if the filter hides every row, nothing is removed.
                if (ds.Tables[0].DefaultView.Count > 0)
                {
                    System.Data.DataRow[] drIdx = ds.Tables[0].Select("stt_rec='" + stt_rec + "'");
                    foreach (System.Data.DataRow ix in drIdx)
                        ds.Tables[0].Rows.Remove(ix);
                }
                if (ds.Tables[1].DefaultView.Count > 0)
                {
                    System.Data.DataRow[] drIdx = ds.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (System.Data.DataRow ix in drIdx)
                        ds.Tables[1].Rows.Remove(ix);
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as a DataSet with fewer than two tables, is logged and not
                // rethrown. A failure on Tables[0] also skips Tables[1].
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Same removal as the overload above but on the static DsTrans; a null DsTrans raises an
        /// exception that is logged below.
        /// </summary>
        private static void dropRow(string stt_rec)
        {
            try
            {
                if (DsTrans.Tables[0].DefaultView.Count > 0)
                {
                    System.Data.DataRow[] drIdx = DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                    foreach (System.Data.DataRow ix in drIdx)
                        DsTrans.Tables[0].Rows.Remove(ix);
                }
                if (DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    System.Data.DataRow[] drIdx = DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (System.Data.DataRow ix in drIdx)
                        DsTrans.Tables[1].Rows.Remove(ix);
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }

   
}

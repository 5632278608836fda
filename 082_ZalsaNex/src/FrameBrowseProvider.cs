/*
 * Builds and runs paged queries for a browse view. One SqlCommand, created in the constructor,
 * holds the table, field list, order column, filter and paging values. Each filtered GetFrame
 * overload rewrites the command text and filter parameters, then calls the two-argument GetFrame,
 * which sets the start row and count and runs the command. Because the command is shared, a
 * one-filter or two-filter call decides which stored procedure later calls run, and GetRowCount
 * picks its count query from the command's parameter count. GetFrame, GetSQLValue and GetRowCount
 * log errors and fall back to an empty table, null or zero.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DalnoLio;
using SmErrorLib;

namespace ZalsaNex
{
    public class FrameBrowseProvider
    {
        public SqlCommand SqlCmd;
        /// <summary>
        /// FrameBrowseProvider
        /// </summary>
        public FrameBrowseProvider(String CurSqlTable, String CurStrSqlFields, String CurSqlColumnOrder)
        : this(CurSqlTable, CurStrSqlFields, CurSqlColumnOrder, "1=1")
        {
        }
        int nRow = 30;
        /// <summary>
        /// FrameBrowseProvider
        /// </summary>
        public FrameBrowseProvider(String CurSqlTable, String CurStrSqlFields, String CurSqlColumnOrder,String filter)
        {
            SqlCmd = new SqlCommand();
            // The parameters are positional, so the order in this text must match the procedure's
            // argument order.
            SqlCmd.CommandText = "Exec GetFrame @SqlTable, @SqlFields, @OrderCol, @Filter, @top, @Count";
            SqlCmd.Parameters.Add("@SqlTable", SqlDbType.VarChar).Value = CurSqlTable;
            SqlCmd.Parameters.Add("@SqlFields", SqlDbType.NVarChar).Value = CurStrSqlFields;
            SqlCmd.Parameters.Add("@OrderCol",SqlDbType.VarChar).Value = CurSqlColumnOrder;
            SqlCmd.Parameters.Add("@Filter", SqlDbType.NVarChar).Value = filter;
            // @top starts at 1 and is replaced, along with @Count, on every GetFrame call.
            SqlCmd.Parameters.Add("@top",SqlDbType.Int).Value = 1;
            SqlCmd.Parameters.Add("@Count", SqlDbType.Int).Value = nRow;
        }
        public DataTable GetFrame(double nBeginRecord, double nRecordCount)
        {
            DataTable tblBrowse = new DataTable();
            // A zero or negative count returns an empty table without calling the database.
            if (nRecordCount <= 0) return tblBrowse;
            try
            {
                // The double arguments go into Int parameters and are converted when the command
                // runs.
                SqlCmd.Parameters["@top"].Value = nBeginRecord;
                SqlCmd.Parameters["@Count"].Value = nRecordCount;
                tblBrowse = Sql.ExcuteReader(SqlCmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            return tblBrowse;
        }

        public DataRow GetSQLValue(string filter)
        {
            SqlCommand cmd1 = new SqlCommand();
            // The table and order column come from the stored parameters, and the filter is joined
            // into the text as given. For example, the filter "Id = 5" yields the first row of
            // that table matching Id = 5 in order-column order.
            cmd1.CommandText = "Select * from " + SqlCmd.Parameters["@SqlTable"].Value?.ToString() + " where  " 
                + filter + " Order by " + SqlCmd.Parameters["@OrderCol"].Value?.ToString();
            DataTable tblBrowse = new DataTable();

            try
            {
                tblBrowse = Sql.ExcuteReader(cmd1).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            if(tblBrowse.Rows.Count>0)
                return tblBrowse.Rows[0];
            return null;
        }

        public DataTable GetFrame(String CurFilter, double nBeginRecord, double nRecordCount)
        {
            SqlCmd.CommandText = "Exec GetFrame @SqlTable, @SqlFields, @OrderCol, @Filter, @top, @Count";
            // Removing @Filter2 brings the command back to six parameters, which GetRowCount reads
            // as single-filter mode.
            if (SqlCmd.Parameters.Contains("@Filter2"))
                SqlCmd.Parameters.RemoveAt("@Filter2");
            SqlCmd.Parameters["@Filter"].SqlDbType = SqlDbType.NVarChar;
            // A blank or whitespace-only filter becomes "1=1", which matches every row.
            SqlCmd.Parameters["@Filter"].SqlValue = CurFilter.Trim() == "" ? "1=1" : CurFilter;
            return GetFrame(nBeginRecord, nRecordCount);
        }
        public DataTable GetFrame(String CurFilter1, String CurFilter2, double nBeginRecord, double nRecordCount)
        {
            SqlCmd.CommandText = "Exec GetFrameWithTwoFilter @SqlTable, @SqlFields, @OrderCol, @Filter, @Filter2, @top, @Count";
            SqlCmd.Parameters["@Filter"].SqlDbType = SqlDbType.NVarChar;
            SqlCmd.Parameters["@Filter"].SqlValue = CurFilter1.Trim() == "" ? "1=1" : CurFilter1;
            // The parameter is added only once, and repeated two-filter calls just overwrite its
            // value.
            if(!SqlCmd.Parameters.Contains("@Filter2"))
                SqlCmd.Parameters.Add("@Filter2", SqlDbType.NVarChar);
            SqlCmd.Parameters["@Filter2"].SqlValue = CurFilter2.Trim() == "" ? "1=1" : CurFilter2;
            return GetFrame(nBeginRecord, nRecordCount);
        }
        public double GetRowCount()
        {
            DataTable tblBrowse = new DataTable();
            SqlCommand cmd = new SqlCommand();
            // Six parameters means @Filter2 is absent, so only one filter applies.
            if (SqlCmd.Parameters.Count == 6)
            {
                cmd.CommandText = "SELECT Count(*) as rows FROM " + SqlCmd.Parameters["@SqlTable"].Value?.ToString() 
                    + " where " + SqlCmd.Parameters["@Filter"].Value?.ToString() ;
            }
            else
            {
                // Counts each filter separately and sums them with union all. If 10 rows match the
                // first filter and 4 match the second, the result is 14, and a row matching both
                // filters is counted twice.
                cmd.CommandText = "	Select sum(RecordCount) as rows From ("
		            +"(select count(*) RecordCount from " 
                                + SqlCmd.Parameters["@SqlTable"].Value?.ToString() 
                          + " where " + SqlCmd.Parameters["@Filter"].Value?.ToString() 
                          + ")"

                + "            union all       (select count(*) from " + SqlCmd.Parameters["@SqlTable"].Value?.ToString() 
                          + " where " + SqlCmd.Parameters["@Filter2"].Value?.ToString() 
                          + ")) as t1";
            }
            double nRows = 0;
            try
            {
                tblBrowse = Sql.ExcuteReader(cmd).Tables[0];
                // The count arrives as an integer column and is converted to double to match the
                // paging arguments.
                nRows = Convert.ToDouble(tblBrowse.Rows[0]["rows"]);
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return nRows;
        }

        public DataTable SearchFrame(string sFilter, string sSearch, double nRecordCount)
        {
            SqlCommand cmd = new SqlCommand();
            // Runs on its own command, so the shared command's text and filter stay unchanged.
            cmd.CommandText = "Exec SearchFrame @SqlTable, @SqlFields, @OrderCol, @Filter, @Search, @Count";

            cmd.Parameters.Add("@SqlTable", SqlCmd.Parameters["@SqlTable"].DbType).Value = SqlCmd.Parameters["@SqlTable"].Value;
            cmd.Parameters.Add("@SqlFields", SqlCmd.Parameters["@SqlFields"].DbType).Value = SqlCmd.Parameters["@SqlFields"].Value;
            cmd.Parameters.Add("@OrderCol", SqlCmd.Parameters["@OrderCol"].DbType).Value = SqlCmd.Parameters["@OrderCol"].Value;
            cmd.Parameters.Add("@Filter", SqlCmd.Parameters["@Filter"].DbType).Value = sFilter.Trim() == "" ? "1=1" : sFilter;
            cmd.Parameters.Add("@Search", SqlDbType.NVarChar).Value = sSearch;
            // The page size is whatever @Count holds now, which is the count from the last
            // GetFrame call or the initial 30.
            cmd.Parameters.Add("@Count", SqlCmd.Parameters["@Count"].DbType).Value = SqlCmd.Parameters["@Count"].Value;
            return Sql.ExcuteReader(cmd).Tables[0];
        }
    }
}

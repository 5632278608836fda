/*
 * Fetches pages of rows from one table for a field browser, counts matching rows and looks up
 * single records, with every query run through SysObj.SelectDelegate. The constructor fills the
 * shared SqlCmd with table, field list, sort order, filter and paging parameters. The GetFrame
 * overloads change the filter and page values on SqlCmd in place, so later calls and GetRowCount
 * see whatever filter was set last. GetSQLValue and GetRowCount build their own SQL text from the
 * stored table, sort order and filter values, while SearchFrame copies the stored parameters into
 * a separate command.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SysLib;

//================================================================================
//		필드브라우저 데이터의 표시 리스트 취득
//================================================================================
namespace LordeVik
{
	public class FrameBrowseProvider
	{
		/// <summary>
		/// Every query goes through SelectDelegate on this object; the class itself never opens a
		/// connection.
		/// </summary>
		SysObject SysObj;
		/// <summary>
		/// Shared, mutable state: the filter and paging values set by one GetFrame call stay here
		/// for later GetFrame, GetRowCount and GetSQLValue calls.
		/// </summary>
		public SqlCommand SqlCmd;
		public FrameBrowseProvider(SysObject CurSysObj , string CurSqlTable , string CurStrSqlFields , string CurSqlColumnOrder)
			: this(CurSysObj, CurSqlTable, CurStrSqlFields, CurSqlColumnOrder, "")
		{
		}

		public FrameBrowseProvider(SysObject CurSysObj , string CurSqlTable , string CurStrSqlFields , string CurSqlColumnOrder , string filter)
		//============================================================================
		{
			SysObj = CurSysObj;
			SqlCmd = new SqlCommand();
			SqlCmd.CommandText	= "";
			// The constructor adds exactly six parameters. GetRowCount relies on that count to
			// tell whether a second filter has been added.
			SqlCmd.Parameters.Add("@Table"		,System.Data.SqlDbType.VarChar	).Value = CurSqlTable;
			SqlCmd.Parameters.Add("@FieldList"	,System.Data.SqlDbType.NVarChar	).Value = CurStrSqlFields;
			SqlCmd.Parameters.Add("@ColumnOrder",System.Data.SqlDbType.VarChar	).Value = CurSqlColumnOrder;
			SqlCmd.Parameters.Add("@Filter"		,System.Data.SqlDbType.NVarChar	).Value = filter;
			SqlCmd.Parameters.Add("@PageNo"		,System.Data.SqlDbType.Int			).Value = 1;
			// Field initializers run before the constructor body, so this is 30 until GetFrame
			// overwrites it.
			SqlCmd.Parameters.Add("@RecordsPerPage"	,System.Data.SqlDbType.Int			).Value = RecordsPerPage;
		}

	//==============================================================================
	private int RecordsPerPage		= 30;
		/// <summary>
		/// The page number and page size are both set from the caller's doubles before the command
		/// runs. The other GetFrame overloads end up here.
		/// </summary>
		public DataTable GetFrame(double nBeginRecord , double nRecordCount)
		//--------------------------------------------------------------------------
		{
			((IDbDataParameter)(SqlCmd.Parameters["@PageNo"]			)).Value = nBeginRecord;
			((IDbDataParameter)(SqlCmd.Parameters["@RecordsPerPage"])).Value = nRecordCount;

			DataTable dt = new DataTable();
			// If an error is logged, dt stays the empty table created above, so callers get zero
			// rows rather than an exception.
			try{ dt = SysObj.SelectDelegate(SqlCmd).Tables[0]; }
			catch	(SqlException ex)	{			SmErrorLib.ErrorLog.CatchMessage(ex); }
			catch	(Exception			ex)	{			SmErrorLib.ErrorLog.CatchMessage(ex); }

			return dt;
		}

		//========================================================
		public DataRow GetSQLValue(string filter)
		//--------------------------------------------------------
		{
			SqlCommand CurCmd = new SqlCommand();

			// The table, the caller's filter and the stored sort order are joined straight into
			// the text, so filter must be a complete SQL condition.
			CurCmd.CommandText =
				"select  * from " + 
				SqlCmd.Parameters["@Table"].Value + 
				" WHERE " + filter +
				" order by " + SqlCmd.Parameters["@ColumnOrder"].Value;
			
			DataTable dt = new DataTable();
			try{ dt = SysObj.SelectDelegate(CurCmd).Tables[0]; }
			catch	(SqlException ex)	{			SmErrorLib.ErrorLog.CatchMessage(ex); }
			catch	(Exception			ex)	{			SmErrorLib.ErrorLog.CatchMessage(ex); }

			// Only the first matching row is returned. Null means no match or a logged error.
			if (dt.Rows.Count > 0) return dt.Rows[0];
			return null;
		}

		//========================================================
		public DataTable GetFrame(string CurFilter , double nBeginRecord , double nRecordCount)
		//--------------------------------------------------------
		{
			// A filter that is only whitespace, such as "  ", is stored as "". A non-blank filter
			// is stored untrimmed.
			SqlCmd.Parameters["@Filter"].SqlDbType = System.Data.SqlDbType.NVarChar;
			((IDbDataParameter)(SqlCmd.Parameters["@Filter"])).Value = (CurFilter.Trim() != "")?CurFilter:"";
			return	GetFrame(nBeginRecord , nRecordCount) ;
		}

		//========================================================
		public DataTable GetFrame(string CurFilter1 , string CurFilter2 , double nBeginRecord , double nRecordCount)
		//--------------------------------------------------------
		{
			SqlCmd.CommandText	= "";
			SqlCmd.Parameters["@Filter"].SqlDbType = System.Data.SqlDbType.NVarChar;
			((IDbDataParameter)(SqlCmd.Parameters["@Filter"])).Value = (CurFilter1.Trim() != "")?CurFilter1:"";
			// @Filter2 is added only once, which raises the parameter count to seven for the rest
			// of this object's life.
			if (!SqlCmd.Parameters.Contains("@Filter2"))
			{
				SqlCmd.Parameters.Add("@Filter2"		,System.Data.SqlDbType.NVarChar	);
			}
			((IDbDataParameter)(SqlCmd.Parameters["@Filter2"])).Value =  (CurFilter2.Trim() != "")?CurFilter2:"";
			
			return	GetFrame(nBeginRecord , nRecordCount) ;
		}

		//========================================================
		public double	GetRowCount()
		//--------------------------------------------------------
		{
			DataTable dt;
			SqlCommand CurCmd = new SqlCommand();
			string f1 = Convert.ToString(SqlCmd.Parameters["@Filter"].Value).Trim();
			// Six parameters means only @Filter exists, so the count uses that filter alone.
			if (SqlCmd.Parameters.Count == 6)
			{
				CurCmd.CommandText = "select count(*)from " + SqlCmd.Parameters["@Table"].Value + (f1 != "" ? " where " + f1 : "");
			}
			else
			{
				string f2 = Convert.ToString(SqlCmd.Parameters["@Filter2"].Value).Trim();
				// For example, f1 "a=1" and f2 "b=2" give "(a=1) and (b=2)", while f1 "a=1" and an
				// empty f2 give "a=1".
				string where = (f1 != "" && f2 != "") ? "(" + f1 + ") and (" + f2 + ")" : f1 + f2;
				CurCmd.CommandText = "select count(*)from " + SqlCmd.Parameters["@Table"].Value + (where != "" ? " where " + where : "");
			}

			double RowCount = 0;
			// Only SqlException is caught here, and RowCount then stays 0. Other exceptions reach
			// the caller.
			try
			{
				dt = SysObj.SelectDelegate(CurCmd).Tables[0];
				RowCount = Convert.ToDouble(dt.Rows[0][0].ToString());
			}
			catch	(SqlException ex)	{SmErrorLib.ErrorLog.CatchMessage(ex);}

			return RowCount;
		}

		//=====================================================================
		public DataTable SearchFrame(string sFilter , string sSearch , double nRecordCount)
		//---------------------------------------------------------------------
		{
			SqlCommand CurCmd = new SqlCommand();
			CurCmd.CommandText	= "";
			// Copies the stored values into a new command, so this search leaves SqlCmd unchanged.
			// @RecordsPerPage takes the value from the most recent GetFrame call.
			CurCmd.Parameters.Add("@Table"		,(object)SqlCmd.Parameters["@Table"].SqlDbType	).Value = SqlCmd.Parameters["@Table"].Value;
			CurCmd.Parameters.Add("@FieldList"	,(object)SqlCmd.Parameters["@FieldList"].SqlDbType	).Value = SqlCmd.Parameters["@FieldList"].Value;
			CurCmd.Parameters.Add("@ColumnOrder",(object)SqlCmd.Parameters["@ColumnOrder"].SqlDbType	).Value = SqlCmd.Parameters["@ColumnOrder"].Value;
			CurCmd.Parameters.Add("@Filter"		,(object)SqlCmd.Parameters["@Filter"].SqlDbType	).Value = (sFilter.Trim() != "")?sFilter:"";
			CurCmd.Parameters.Add("@Search"		,System.Data.SqlDbType.NVarChar	).Value = sSearch;
			CurCmd.Parameters.Add("@RecordsPerPage"		,(object)SqlCmd.Parameters["@RecordsPerPage"].SqlDbType	).Value = SqlCmd.Parameters["@RecordsPerPage"].Value;
			// There is no catch here, so database errors reach the caller.
			return	SysObj.SelectDelegate(CurCmd).Tables[0];
		}
	}
}

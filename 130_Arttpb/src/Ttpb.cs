/*
 * Reads one column of the row picked by stt_rec from a table named by the caller, checking the
 * names before they are put into the SQL.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using DalnoLio;


namespace Arttpb
{
	public class Ttpb
	{
		/// <summary>
		/// Lets through only letters, digits, _, #, dot and brackets, so dbo.[ct] passes but spaces
		/// and quotes fail.
		/// </summary>
		private static readonly Regex IdentifierPattern = new Regex(@"^[A-Za-z0-9_#\.\[\]]+$");

		public static string GetSo_ct_pb(string stt_rec, string tblname)
		{
			return GetSo_ct_pb(stt_rec, tblname, "so_ct_pb");
		}

		public static string GetSo_ct_pb(string stt_rec, string tblname, string colname)
		{
			if (!IsIdentifier(colname) || !IsIdentifier(tblname))
				return string.Empty;

			var sql = string.Format("SELECT {0} FROM {1} WHERE stt_rec = @Stt_rec", colname, tblname);
			var cmd = new SqlCommand(sql);
			cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

			var r = Sql.ExcuteScalar(cmd, true);
			// Interpolation turns null or DBNull into an empty string.
			return $"{r}";
		}

		private static bool IsIdentifier(string name)
		{
			return !string.IsNullOrEmpty(name) && IdentifierPattern.IsMatch(name);
		}
	}
}

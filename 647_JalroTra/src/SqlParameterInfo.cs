/*
 * Describes one stored-procedure parameter: a Name used for lookup and DataTable columns, the
 * ParameterName added to the SqlCommand, its value, and its .NET and SQL types. The shorter
 * constructors fill in what is missing with an empty-string value of type string sent as VarChar.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace JalroTra
{
	public sealed class SqlParameterInfo
	{
		public string Name { get; set; }
		public string ParameterName { get; set; }
		public object Value { get; set; }
		public Type ValueType { get; set; }
		public SqlDbType SqlType { get; set; }

		public SqlParameterInfo(string name)
		{
			// With only a name, the SQL parameter name is "@" + name, so "City" becomes "@City".
			SetInfo(name, "@" + name, "", typeof(string), SqlDbType.VarChar);
		}

		public SqlParameterInfo(string name, string parameterName)
		{
			SetInfo(name, parameterName, "", typeof(string), SqlDbType.VarChar);
		}

		public SqlParameterInfo(string name, string parameterName, object value)
		{
			SetInfo(name, parameterName, value, typeof(string), SqlDbType.VarChar);
		}

		public SqlParameterInfo(string name, string parameterName, object value, Type valueType, SqlDbType sqlType)
		{
			SetInfo(name, parameterName, value, valueType, sqlType);
		}

		private void SetInfo(string name, string parameterName, object value, Type valueType, SqlDbType sqlType)
		{
			this.Name = name;
			this.ParameterName = parameterName;
			this.Value = value;
			this.ValueType = valueType;
			this.SqlType = sqlType;
		}
	}
}

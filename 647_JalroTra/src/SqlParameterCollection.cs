/*
 * Keeps an ordered list of SqlParameterInfo entries that can be reached by position or by Name.
 * The list can be turned into a one-row DataTable or a stored-procedure SqlCommand. The collection
 * is its own IEnumerator with a single cursor shared by all callers, so Reset is needed before
 * walking it again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Linq; 

namespace JalroTra
{
	public class SqlParameterCollection : IEnumerator
	{
		private List<SqlParameterInfo> _para = new List<SqlParameterInfo>();
		private int position = -1;

		public void Add(SqlParameterInfo para)
		{
			_para.Add(para);
		}

		public void Add(string name)
		{
			this.Add(new SqlParameterInfo(name));
		}

		public void Add(string name, string parameterName)
		{
			this.Add(new SqlParameterInfo(name, parameterName));
		}

		public void Add(string name, string parameterName, object value)
		{
			this.Add(new SqlParameterInfo(name, parameterName, value));
		}

		public void Add(string name, string parameterName, object value, Type valueType, SqlDbType sqlType)
		{
			this.Add(new SqlParameterInfo(name, parameterName, value, valueType, sqlType));
		}

		public void Add(string[] parameterNames)
		{
			for (int i = 0; i < parameterNames.Length; i++)
			{
				this.Add(parameterNames[i]);
			}
		}

		public SqlParameterInfo this[int index]
		{
			get { return _para[index]; }
			set { _para[index] = value; }
		}

		public SqlParameterInfo this[string paraName]
		{
			get
			{
				for (int i = 0; i < _para.Count; i++)
				{
					// The first entry whose Name equals paraName in a case-sensitive comparison
					// wins; ParameterName is not searched.
					if (_para[i].Name == paraName) return _para[i];
				}
				throw new Exception(string.Format("Parameter {0} is not exist.", paraName));
			}
			set
			{
				for (int i = 0; i < _para.Count; i++)
				{
					if (_para[i].Name == paraName)
					{
						// Only Value is replaced; the entry itself stays the same object.
						_para[i].Value = value;
						return;
					}
				}
				throw new Exception(string.Format("Parameter {0} is not exist.", paraName));
			}
		}

		public SqlParameterCollection Copy()
		{
			SqlParameterCollection newCol = new SqlParameterCollection();
			for (int i = 0; i < _para.Count; i++)
			{
				// Each SqlParameterInfo is copied, so a value set through the copy leaves this
				// collection unchanged.
				newCol.Add(_para[i].Name, _para[i].ParameterName, _para[i].Value, _para[i].ValueType, _para[i].SqlType);
			}
			return newCol;
		}

		public SqlParameterInfo[] ToArray()
		{
			return _para.ToArray();
		}

		public List<SqlParameterInfo> ToList()
		{
			// Returns the internal list itself, so adding to or removing from it changes this
			// collection.
			return _para;
		}

		public DataTable ToDataTable()
		{
			DataTable dataTable = new DataTable();
			if (_para.Count == 0) return dataTable;
			// Builds one row with a column per entry, named by Name and typed by ValueType.
			// Example: entries City and Year give columns City and Year holding their values in
			// row 0. A repeated Name makes Columns.Add throw.
			dataTable.Columns.Add(_para[0].Name, _para[0].ValueType);
			dataTable.Rows.Add(new object[] { _para[0].Value });
			for (int i = 1; i < _para.Count; i++)
			{
				dataTable.Columns.Add(_para[i].Name, _para[i].ValueType);
				dataTable.Rows[0][i] = _para[i].Value;
			}
			return dataTable;
		}

		public void SetValue(object[] values)
		{
			// Stops at the shorter of the two, so extra values are ignored and missing ones leave
			// old values.
			for (int i = 0; i < _para.Count && i < values.Length; i++)
			{
				_para[i].Value = values[i];
			}
		}

		public SqlCommand GetSqlCommand(string storeProcedureName)
		{
			SqlCommand command = new SqlCommand(storeProcedureName);
			command.CommandType = CommandType.StoredProcedure;
			for (int i = 0; i < _para.Count; i++)
			{
				// Values typed as string get "%" appended, e.g. "Smi" becomes "Smi%", and a null
				// string value becomes "%".
				command.Parameters.Add(_para[i].ParameterName, _para[i].SqlType).Value = (_para[i].ValueType == typeof(string)) ? _para[i].Value + "%" : _para[i].Value;
			}
			return command;
		}

		public int Count
		{
			get { return _para.Count; }
		}

		public object Current
		{
			// Reading Current before the first MoveNext, or after Reset, throws because position
			// is -1.
			get { return _para[position]; }
		}

		public bool MoveNext()
		{
			// After the last entry MoveNext keeps returning false and leaves position on that
			// entry.
			if (position < _para.Count - 1)
			{
				position++;
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Reset()
		{
			position = -1;
		}
	}

}

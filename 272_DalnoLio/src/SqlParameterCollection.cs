/*
 * Ordered list of SqlParameterInfo entries, used to build stored-procedure commands, copy
 * parameter sets and produce a one-row DataTable. Entries are found by index or by Name. The
 * collection is also its own IEnumerator, with a single shared cursor.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DalnoLio {
    public class SqlParameterCollection:IEnumerator{
        #region Variables

        List<SqlParameterInfo> _para = new List<SqlParameterInfo>();
        /// <summary>
        /// Cursor for the IEnumerator members; -1 means before the first entry.
        /// </summary>
        int position = -1;

        #endregion
        #region Public methods

        public void Add(SqlParameterInfo para) {
            _para.Add(para);
        }
        public void Add(string name) {
            Add(new SqlParameterInfo(name));
        }
        public void Add(string name, string parameterName) {
            Add(new SqlParameterInfo(name, parameterName));
        }
        public void Add(string name, string parameterName, object value) {
            Add(new SqlParameterInfo(name, parameterName, value));
        }
        public void Add(string name, string parameterName, object value, Type valueType, SqlDbType sqlType) {
            Add(new SqlParameterInfo(name, parameterName, value, valueType, sqlType));
        }
        /// <summary>
        /// Adds one entry per name, in array order.
        /// </summary>
        public void Add(string[] parameterNames) {
            for (int i = 0; i < parameterNames.Length; i++)
                Add(parameterNames[i]);
        }

        public SqlParameterInfo this[int index] {
            get { return _para[index]; }
            set { _para[index] = value; }
        }
        /// <summary>
        /// Linear search by Name that returns the first match; an unknown name throws. The setter
        /// copies only the given entry's Value into the match and ignores its other fields.
        /// </summary>
        public SqlParameterInfo this[string paraName] {
            get { 
                for (int i=0;i<_para.Count;i++)if (_para[i].Name == paraName) return _para[i];
                throw new Exception(string.Format("Parameter {0} is not exist.", paraName));
            }
            set {
                for (int i = 0; i < _para.Count; i++)
                    if (_para[i].Name == paraName) { _para[i].Value = value; return; }
                throw new Exception(string.Format("Parameter {0} is not exist.", paraName));

            }
        }

        /// <summary>
        /// Builds a new SqlParameterInfo from each entry's fields, so editing an entry of the copy
        /// leaves this collection's entries unchanged.
        /// </summary>
        public SqlParameterCollection Copy() {
            SqlParameterCollection ret = new SqlParameterCollection();
            for (int i = 0; i < _para.Count; i++) ret.Add(_para[i].Name, _para[i].ParameterName, _para[i].Value, _para[i].ValueType, _para[i].SqlType);
            return ret;

        }
        public SqlParameterInfo[] ToArray() {
            return _para.ToArray();
        }
        /// <summary>
        /// Returns the inner list itself, so adding to it changes this collection; ToArray gives a
        /// separate array.
        /// </summary>
        public List<SqlParameterInfo> ToList() {
            return _para;
        }
        /// <summary>
        /// One column per entry, named by Name and typed by ValueType, holding a single row of
        /// values. No entries gives an empty table, and two entries with the same Name make
        /// Columns.Add throw.
        /// </summary>
        public DataTable ToDataTable() {
            DataTable ret = new DataTable();
            if (_para.Count == 0) return ret;
            ret.Columns.Add(_para[0].Name, _para[0].ValueType);
            ret.Rows.Add(new object[] { _para[0].Value });
            for (int i = 1; i < _para.Count; i++) {
                ret.Columns.Add(_para[i].Name, _para[i].ValueType);
                ret.Rows[0][i] = _para[i].Value;
            }
            return ret;
        }
        public void SetValue(object[] values) {
            // Assigns by position up to the shorter of the two lengths; any extra values or
            // entries are left alone.
            for (int i = 0; i < _para.Count && i < values.Length; i++) _para[i].Value = values[i];
        }

        public SqlCommand GetSqlCommand(string storeProcedureName) {
            // The command gets no connection here.
            SqlCommand cmd = new SqlCommand(storeProcedureName);
            cmd.CommandType = CommandType.StoredProcedure;
            for (int i = 0; i < _para.Count; i++) {
                // String-typed values get "%" appended, so "abc" becomes "abc%" and null becomes
                // "%"; values of other types pass through unchanged.
                cmd.Parameters.Add(_para[i].ParameterName, _para[i].SqlType).Value =  _para[i].ValueType == typeof(string) ? _para[i].Value?.ToString() +"%" : _para[i].Value;
            }
            return cmd;
        }
        #endregion

        public int Count { get {return _para.Count;} }

        public object Current {
            // Valid only after MoveNext has returned true; at position -1 the list indexer throws.
            get { return _para[position]; }
        }
        public bool MoveNext() {
            if (position < (_para.Count - 1)) {
                position++;
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Needed before enumerating again, since every enumeration shares this one cursor.
        /// </summary>
        public void Reset() {
            position = -1;
        }
    }
}

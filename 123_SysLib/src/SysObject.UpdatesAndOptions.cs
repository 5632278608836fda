/*
 * Rewrites rows of a SQL Server table from a DataTable by deleting the matching rows and
 * bulk-copying new ones in one transaction. It also keeps an option store with per-template
 * overrides and reloads cached lookup tables from stored procedures or an XML file. The two write
 * methods take a pooled connection by index and mark it busy in QConnectStatus while they work. On
 * an error they roll back, put a freshly opened connection in that slot, show a message box and
 * return -1. Option lookups try TemplateOptions first, then optionValues, and return an empty
 * string when neither has the name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace SysLib
{
    public partial class SysObject : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Replaces the rows of sqlTable whose Stt_rec equals the given value with the rows of
        /// tbCopy, and returns 0 on success or -1 after an error.
        /// </summary>
        public int UpdateCtTable(string sqlTable, DataTable tbCopy, string strFieldMapping, string Stt_rec)
        {
            int r = 0;
            int _index = GetConnectIndex();
            // Marks this pooled connection slot as busy; every exit path shown resets it to 0.
            QConnectStatus[_index] = 1;
            SqlConnection cnn = QConnection[_index];
            SqlTransaction transaction = null;
            SqlBulkCopy bulkCopy = null;
            SqlCommand _cm = null;
            try
            {
                if (cnn == null)
                    QConnection[_index] = cnn = new SqlConnection(GetConnectString());
                if (cnn.State == ConnectionState.Closed) cnn.Open();
                // The delete and the bulk copy share this transaction, so old rows are removed
                // only if the new rows are written too.
                transaction = cnn.BeginTransaction("UpdateTable2SQL");
                bulkCopy = new SqlBulkCopy(cnn, SqlBulkCopyOptions.Default, transaction);
                // Stt_rec is sent as a parameter, but the table name is joined into the command
                // text as given.
                _cm = new SqlCommand("delete " + sqlTable + " where Stt_rec=@Stt_rec", cnn, transaction);
                _cm.Parameters.Add("Stt_rec", SqlDbType.Char).Value = Stt_rec;
                // The mapping has the form "dest=source;dest=source". For example, "Ma_kh = KH;
                // Ten=TEN" gives destination Ma_kh from source KH and destination Ten from source
                // TEN. An entry without '=' makes columns[1] throw IndexOutOfRangeException.
                string[] sourceToDestinationMapping = strFieldMapping.Split(new Char[] { ';' });
                // Rows go to the server 500 at a time, but all batches stay inside the outer
                // transaction until Commit.
                bulkCopy.BatchSize = 500;
                bulkCopy.DestinationTableName = sqlTable;
                bulkCopy.BulkCopyTimeout = nTimeOutExecute;
                foreach (string mapColumn in sourceToDestinationMapping)
                {

                    string[] columns = mapColumn.Split(new Char[] { '=' });
                    // ColumnMappings.Add takes the source column first and the destination second,
                    // so the text after '=' names the tbCopy column.
                    SqlBulkCopyColumnMapping mapID = bulkCopy.ColumnMappings.Add(columns[1].Trim(), columns[0].Trim());
                }
                if (IsSQL)
                {
                    // The log is built before the copy runs, so the attempted copy is recorded
                    // even when execution later fails.
                    SqlLog += (SqlLog == "" ? "" : GApp.CrLf) + GetSqlBulkCopyLog(tbCopy, bulkCopy);
                }
                // The delete must run before WriteToServer so the copied rows replace the old ones
                // instead of sitting beside them.
                _cm.ExecuteNonQuery();
                bulkCopy.WriteToServer(tbCopy);
                transaction.Commit();
                cnn.Close();
                QConnectStatus[_index] = 0;
            }
            catch (SqlException e)
            {
                transaction.Rollback();
                cnn.Close();
                if (cnn != null) cnn.Dispose();
                // The failed connection is disposed and its pool slot gets a new open connection,
                // so later calls with this index get a usable one.
                QConnection[_index] = cnn = new SqlConnection(GetConnectString());
                cnn.Open();
                QConnectStatus[_index] = 0;
                r = -1;
                MessageBoxResult dialogResult = MessageBox.Show(e.Message, SysEnv.ServiceName, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
            catch (Exception ex)
            {
                MessageBoxResult dialogResult = MessageBox.Show(ex.Message + GApp.CrLf + strFieldMapping);
                transaction.Rollback();
                cnn.Close();
                if (cnn != null) cnn.Dispose();
                QConnection[_index] = cnn = new SqlConnection(GetConnectString());
                cnn.Open();
                QConnectStatus[_index] = 0;
                r = -1;
                dialogResult = MessageBox.Show(ex.Message);

            }
            return r;
        }

        /// <summary>
        /// Works like UpdateCtTable, but the delete uses a caller-supplied WHERE text instead of an
        /// Stt_rec match.
        /// </summary>
        public int UpdateTable2SQL(string sqlTable, DataTable tbCopy, string strFieldMapping, string strWhere)
        {
            int r = 0;
            int _index = GetConnectIndex();
            QConnectStatus[_index] = 1;
            // An empty filter becomes "1=2", which matches no row, so the call only appends tbCopy
            // without deleting anything.
            if (GApp.IsNull(strWhere)) strWhere = "1=2";
            SqlConnection cnn = QConnection[_index];
            if (cnn == null) QConnection[_index] = cnn = new SqlConnection(GetConnectString());
            if (cnn.State == ConnectionState.Closed) cnn.Open();
            SqlTransaction transaction = cnn.BeginTransaction("UpdateTable2SQL");
            SqlBulkCopy bulkCopy = new SqlBulkCopy(cnn, SqlBulkCopyOptions.Default, transaction);
            // strWhere is joined into the SQL text as written, so it must be a valid SQL
            // condition.
            SqlCommand _cm = new SqlCommand("delete " + sqlTable + " where " + strWhere, cnn, transaction);
            try
            {
                string[] sourceToDestinationMapping = strFieldMapping.Split(new Char[] { ';' });
                bulkCopy.BatchSize = 500;
                bulkCopy.DestinationTableName = sqlTable;
                bulkCopy.BulkCopyTimeout = nTimeOutExecute;
                foreach (string mapColumn in sourceToDestinationMapping)
                {

                    string[] columns = mapColumn.Split(new Char[] { '=' });
                    SqlBulkCopyColumnMapping mapID = bulkCopy.ColumnMappings.Add(columns[1].Trim(), columns[0].Trim());
                }
                _cm.ExecuteNonQuery();
                bulkCopy.WriteToServer(tbCopy);
                transaction.Commit();
                cnn.Close();
                QConnectStatus[_index] = 0;

            }
            catch (SqlException e)
            {
                transaction.Rollback();
                cnn.Close();
                if (cnn != null) cnn.Dispose();
                QConnection[_index] = cnn = new SqlConnection(GetConnectString());
                cnn.Open();
                QConnectStatus[_index] = 0;
                r = -1;
                MessageBoxResult dialogResult = MessageBox.Show(e.Message, SysEnv.ServiceName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                cnn.Close();
                if (cnn != null) cnn.Dispose();
                QConnection[_index] = cnn = new SqlConnection(GetConnectString());
                cnn.Open();
                QConnectStatus[_index] = 0;
                r = -1;
                MessageBoxResult dialogResult = MessageBox.Show(ex.Message);

            }
            return r;
        }

        //==============================Tùy chọn====================
        public object GetOption(string OptionName)
        {
            // Option names are stored in lower case by SetOption and AddOption, so lookups lower
            // the name the same way.
            OptionName = OptionName.ToLower();
            if (optionValues.Any(kvp => kvp.Key == OptionName) == false)
                return "";
            else
                return optionValues[OptionName];
        }
        public object GetOption(string Template, string OptionName)
        {
            OptionName = OptionName.ToLower();
            // DataView.Find matches the key values against the view's sort columns in order.
            // TemplateOptions.DefaultView must therefore be sorted on template and then option
            // name. Find returns -1 when no row matches.
            Int32 k = TemplateOptions.DefaultView.Find(new object[] { Template, OptionName });
            if (k >= 0)
                return TemplateOptions.DefaultView[k]["value"];
            else if (optionValues.Any(kvp => kvp.Key == OptionName) == false)
                return "";
            else
                return optionValues[OptionName];
        }
        public void SetOption(string OptionName, object value)
        {
            string OptionName2 = OptionName.ToLower();
            // The option is stored before any side effect runs. If the lowered name is already a
            // key, Add throws and the method stops here.
            optionValues.Add(OptionName2, value);
            try
            {
                // Only "language" has a side effect. It passes the trimmed value to SysEnv.SetEnv,
                // and any exception from that is swallowed while the stored value stays.
                switch (OptionName2)
                {
                    case "language":
                        SysEnv.SetEnv(value.Str().Trim());
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        public void AddOption(string OptionName, object value)
        {
            // Stores the option under its lower-case name without the side effects that SetOption
            // runs.
            optionValues.Add(OptionName.ToLower(), value);
        }
        public void RemoveOption(string name)
        {
            // The name is not lowered here, so it must be passed in the lower-case form used when
            // it was stored.
            if (optionValues.Any(kvp => kvp.Key == name))
            {
                bool removed = optionValues.Remove(name);
            }
        }
        public void RemoveOption(string[] names)
        {
            foreach (string name in names)
            {
                if (optionValues.Any(kvp => kvp.Key == name))
                {
                    bool removed = optionValues.Remove(name);
                }
            }
        }
        //==============================End Options==================


        public void UpdateDmdm()
        {
            SqlCommand _cm = CreateSqlCommand("exec stp_dmdm");

            // Only the first result set of the procedure is kept. It replaces the previous
            // DmdmInfo table.
            DmdmInfo = (DataTable)ExecuteDataset(_cm).Tables[0];
            // The view sort lets callers look up rows by the DMDM_SORT column through
            // DefaultView.Find.
            DmdmInfo.DefaultView.Sort = "DMDM_SORT";
        }
        public void UpdatePostInfo()
        {
            SqlCommand _cm = CreateSqlCommand("exec stp_getpostinfo");

            DmPostInfo = (DataTable)ExecuteDataset(_cm).Tables[0];
            DmPostInfo.DefaultView.Sort = "POSTINFO_SORT";
        }
        public void UpdateCommand(string Language)
        {
            // Mode 0 is the default UpdateMode passed to the stored procedure.
            UpdateCommand(Language, 0);
        }
        public void UpdateCommand(string Language, int UpdateMode)
        {
            SqlCommand _cm = CreateSqlCommand("exec stp_UpdateCommandInfo");
            // UserInfo must already hold at least one row; its dvcs column gives the unit code
            // sent to the procedure.
            _cm.Parameters.Add("Ma_dvcs", SqlDbType.VarChar).Value = UserInfo.Rows[0]["dvcs"].Str();
            _cm.Parameters.Add("Language", SqlDbType.VarChar).Value = Language;
            _cm.Parameters.Add("UpdateMode", SqlDbType.Int).Value = UpdateMode;
            CommandInfo = (DataTable)ExecuteDataset(_cm).Tables[0];
        }
        public void UpdateUserPro()
        {
            SqlCommand _cm = CreateSqlCommand("exec stp_getuserpro");
            _cm.Parameters.Add("Ma_dvcs", SqlDbType.VarChar).Value = UserInfo.Rows[0]["dvcs"].Str();
            UserPro = (DataTable)ExecuteDataset(_cm).Tables[0];
        }

        public void UpdateDmct()
        {
            SqlCommand _cm = CreateSqlCommand("exec stp_getdmct");
            DmctInfo = (DataTable)ExecuteDataset(_cm).Tables[0];
        }

        public void UpdateDatabaseFieldLength()
        {
            if (DatabaseFieldLength == null)
                DatabaseFieldLength = new DataTable();
            else DatabaseFieldLength.Rows.Clear();
            var dataset = new DataSet();
            // The field lengths come from Data\DatabaseFields.xml under the startup path. The
            // first table read from the file replaces DatabaseFieldLength.
            dataset.ReadXml(M_StartUp_Path + "\\Data\\DatabaseFields.xml");
            DatabaseFieldLength = dataset.Tables[0];
            // Sorting on FIELDLENGTH_SORT lets callers find a field's length through
            // DefaultView.Find.
            DatabaseFieldLength.DefaultView.Sort = "FIELDLENGTH_SORT";
        }
    }
}

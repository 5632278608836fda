/*
 * Runs SQL work for this SysObject on a per-object connection slot, the index returned by
 * MGetIndexConnect(this) into QConnection and QConnectStatus. The command methods copy the
 * caller's text and parameters into a fresh SqlCommand, bind it to the slot's SqlConnection
 * (creating it on M_ConnectString when the slot is empty) and open it only if it is closed. The
 * slot's QConnectStatus is set to 1 before the work and back to 0 on the synchronous success paths
 * and in the SqlException handlers. Depending on the method, errors come back as a returned
 * message string or as a MessageBox.
 */
using System;
using System.Windows;

using System.Net.NetworkInformation;

using System.Collections.Concurrent;
using System.Xml; using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp; using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web; using System.ComponentModel;
using System.Xml.XPath;
using System.Net.Sockets;
using System.Net; using System.Security.Cryptography;
namespace SysLib
{
     public partial class SysObject : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Returns a string rather than a count: "001" followed by the affected-row count on
        /// success, so 3 rows gives "0013". On failure it returns a fixed message plus xGetSqlError
        /// or exception text, which never begins with "001".
        /// </summary>
        private string ExecuteNonQueryCore(SqlCommand QQc)
        {
            Int32 result = 0;

            Int32 n = MGetIndexConnect(this);
            QConnectStatus[n] = 1;

            SqlCommand theC = new SqlCommand();

            try
            {
                theC.Connection = QQc.Connection;
                theC.CommandText = QQc.CommandText;
                theC.CommandTimeout = nTimeOutExecute;

                // Only the name, SqlDbType and value are copied. Size, direction and precision are
                // not, so output or return-value parameters on the caller's command receive
                // nothing back.
                foreach (SqlParameter p in QQc.Parameters)
                    theC.Parameters.Add(p.ParameterName, p.SqlDbType).Value = p.Value;

                // When bSqlLog(this) is true, the text from getSqlDebugMessage is appended to
                // SqlLog after a "C#_" marker, with an extra line break once the log already holds
                // text.
                if (bSqlLog(this))
                    SqlLog += "\r\nC#_"
                                + (SqlLog != "" ? "\r\n" : "")
                                + getSqlDebugMessage(this, theC);

                SqlConnection theCo = QConnection[n];
                // An empty slot is filled with a new connection on M_ConnectString and kept for later calls.
                if (theCo == null) QConnection[n] = theCo = new SqlConnection(M_ConnectString);

                // This replaces the connection copied from QQc above, so the command runs on the
                // slot's connection whatever QQc.Connection held.
                theC.Connection = theCo;
                // An open connection is reused as is and a closed one is opened. It is closed
                // after execution, so the slot keeps the object but doesn't leave it open.
                if (theCo.State == ConnectionState.Closed) theCo.Open();
                result = theC.ExecuteNonQuery();
                theCo.Close();
                QConnectStatus[n] = 0;
                return "001" + result;
            }
            catch (SqlException er)
            {
                QConnection[n].Close();
                QConnectStatus[n] = 0;
                return " 으악 !! 오류가 났습니다.." + "\r\n" + "담당자를 호출해 주세요.." + "\r\n" + xGetSqlError(er);
            }
            catch (Exception er)
            {
                return " 으악 !! 오류가 났습니다.." + "\r\n" + "담당자를 호출해 주세요.." + "\r\n" + er.ToString();
            }
        }
        /// <summary>
        /// Public wrapper that returns ExecuteNonQueryCore's string unchanged.
        /// </summary>
        public string ExcuteNonQueryErr(SqlCommand sqlcmd)
        {
            string Results;
            Results = ExecuteNonQueryCore(sqlcmd);
            return Results;
        } 

        /// <summary>
        /// Same flow as ExecuteScalarCore, but a failure is shown in a MessageBox and the method
        /// returns null, the same value ExecuteScalar gives for an empty result set.
        /// </summary>
        public object ExcuteScalarA(SqlCommand sqlcmd)
        {
            object result = null;

            Int32 n = MGetIndexConnect(this);
            QConnectStatus[n] = 1;

            SqlCommand theC = new SqlCommand();

            try
            {
                theC.Connection = sqlcmd.Connection;
                theC.CommandText = sqlcmd.CommandText;
                theC.CommandTimeout = nTimeOutExecute;

                foreach (SqlParameter p in sqlcmd.Parameters)
                    theC.Parameters.Add(p.ParameterName, p.SqlDbType).Value = p.Value;

                SqlConnection theCo = QConnection[n];
                if (theCo == null) QConnection[n] = theCo = new SqlConnection(M_ConnectString);

                theC.Connection = theCo;

                if (bSqlLog(this))
                {
                    SqlLog += "\r\nC#_"
                             + (SqlLog != "" ? "\r\n" : "")
                             + getSqlDebugMessage(this, theC);
                }

                if (theCo.State == ConnectionState.Closed) theCo.Open();

                result = theC.ExecuteScalar();

                theCo.Close();

                QConnectStatus[n] = 0;
            }
            catch (SqlException er)
            {
                QConnection[n].Close();
                QConnectStatus[n] = 0;
                MessageBox.Show(xGetSqlError(er), SysEnv.ServiceName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString());
            }

            return result;
        }

        /// <summary>
        /// Delegates to ExcuteScalarA, so errors surface as a MessageBox and a null result.
        /// </summary>
        public object ExcuteScalar(SqlCommand sqlcmd)
        {
            object result;
            result=ExcuteScalarA(sqlcmd);
            return result;
        }

        /// <summary>
        /// Scalar counterpart of ExecuteNonQueryCore: on success it returns the first column of the
        /// first row, on failure the message string. A string result can therefore be either data
        /// or an error.
        /// </summary>
        private object ExecuteScalarCore(SqlCommand QQc)
        {
            object result = null;

            Int32 n = MGetIndexConnect(this);
            QConnectStatus[n] = 1;

            SqlCommand theC = new SqlCommand();

            try
            {
                theC.Connection = QQc.Connection;
                theC.CommandText = QQc.CommandText;
                theC.CommandTimeout = nTimeOutExecute;

                foreach (SqlParameter p in QQc.Parameters)
                    theC.Parameters.Add(p.ParameterName, p.SqlDbType).Value = p.Value;

                SqlConnection theCo = QConnection[n];
                if (theCo == null) QConnection[n] = theCo = new SqlConnection(M_ConnectString);

                theC.Connection = theCo;

                if (bSqlLog(this))
                {
                    SqlLog += "\r\nC#_"
                             + (SqlLog != "" ? "\r\n" : "")
                             + getSqlDebugMessage(this, theC);
                }

                if (theCo.State == ConnectionState.Closed) theCo.Open();

                result = theC.ExecuteScalar();

                theCo.Close();

                QConnectStatus[n] = 0; 
            }
            catch (SqlException er)
            {
                QConnection[n].Close();
                QConnectStatus[n] = 0; 
                return " 으악 !! 오류가 났습니다.." + "\r\n" + "담당자를 호출해 주세요.." + "\r\n" + xGetSqlError(er);
            }
            catch (Exception er)
            {
                return " 으악 !! 오류가 났습니다.." + "\r\n" + "담당자를 호출해 주세요.." + "\r\n" + er.ToString();
            }

            return result;
        }

        /// <summary>
        /// Public wrapper that returns ExecuteScalarCore's result, error strings included.
        /// </summary>
        public object ExcuteScalarErr(SqlCommand sqlcmd)
        {
            object results;
            results = ExecuteScalarCore(sqlcmd);
            return results;
        }

        //sqlTable = 테이블명, tbCopy = 복사할 소스
        public int ExcuteBulkCopy(String sqlTable, DataTable tbCopy, string strFieldMapping)
        {
            int result = 0;

            Int32 n = MGetIndexConnect(this);
            QConnectStatus[n] = 1;

            SqlConnection theCo = (SqlConnection)QConnection[n];
            if (theCo == null) QConnection[n] = theCo = new SqlConnection(M_ConnectString);

            // The bulk copier is bound to the slot's connection before that connection is opened;
            // it is opened just before WriteToServer.
            SqlBulkCopy bulkCopy = new SqlBulkCopy(theCo);

            try
            {
                // Rows go to the server in batches of 500, so a 1,200-row table is sent as 500,
                // 500 and 200.
                bulkCopy.BatchSize = 500;

                // Each ';'-separated entry reads destination=source. For
                // "Code=ItemCode;Qty=Amount", the mappings are ItemCode→Code and Amount→Qty,
                // because Add takes the source column first.
                string[] strFieldSets = strFieldMapping.Split(';');
                bulkCopy.DestinationTableName = sqlTable;
                foreach (string strFieldSet in strFieldSets)
                {
                    // An entry without '=' makes strFieldSae[1] throw. This includes an empty
                    // string and the empty entry after a trailing ';'. The throw is caught by the
                    // general handler and the method returns -1.
                    String[] strFieldSae = strFieldSet.Split('=');
                    (bulkCopy.ColumnMappings).Add(strFieldSae[1], strFieldSae[0]);
                }

                if (theCo.State == ConnectionState.Closed) theCo.Open();

                //tbCopy = 복사할 소스 \Data ====\ bulkCopy = 복사될 목적지
                bulkCopy.WriteToServer(tbCopy);

                theCo.Close();

                QConnectStatus[n] = 0;
            }
            catch (SqlException er)
            {
                theCo.Close();
                if (theCo != null) theCo.Dispose();
                // After any failure the slot gets a newly opened connection on M_ConnectString, so the next call finds
                // a usable connection. The return value is -1 for failure and 0 for success.
                QConnection[n] = theCo = new SqlConnection(M_ConnectString);
                theCo.Open();
                QConnectStatus[n] = 0;
                result = -1;
                MessageBox.Show(xGetSqlError(er), SysEnv.ServiceName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception er)
            {
                theCo.Close();
                if (theCo != null) theCo.Dispose();
                QConnection[n] = theCo = new SqlConnection(M_ConnectString);
                theCo.Open();
                QConnectStatus[n] = 0;
                result = -1;
                MessageBox.Show("bulk 오류 : " + er.ToString());
            }

            return result;
        }

        /// <summary>
        /// Starts the non-query with BeginExecuteNonQuery and returns without waiting, so no row
        /// count reaches the caller. The AsyncCallContext carries this object, the slot index and
        /// the IAsyncResult, and the AsyncWorkItem holding it has CloseConnectionWork run on a
        /// BackgroundWorker.
        /// </summary>
        public void ASyncExcuteNonQuery(SqlCommand sqlcmd)
        {
            AsyncCallContext context = new AsyncCallContext();
            context.Owner = this;
            context.AsyncResult = null;
            context.Index = MGetIndexConnect(this);
            // On the success path the slot's status is still 1 when this method returns, because
            // nothing here resets it.
            QConnectStatus[context.Index] = 1;

            try
            {
                AsyncWorkItem work = new AsyncWorkItem();
                work.Context = context;
                work.Command = new SqlCommand();
                // The connection may still be null at this point; it is created below, after the
                // parameters are copied.
                work.Connection = QConnection[work.Context.Index];

                try
                {
                    work.Command.Connection = sqlcmd.Connection;
                    work.Command.CommandText = sqlcmd.CommandText;
                    work.Command.CommandTimeout = nTimeOutExecute;

                    foreach (SqlParameter p in sqlcmd.Parameters)
                        work.Command.Parameters.Add(p.ParameterName, p.SqlDbType).Value = p.Value;

                    if (work.Connection == null) QConnection[work.Context.Index] = work.Connection = new SqlConnection(M_ConnectString);

                    work.Command.Connection = work.Connection;
                    if (work.Connection.State == ConnectionState.Closed) work.Connection.Open();

                    work.Context.AsyncResult = work.Command.BeginExecuteNonQuery();

                    // The worker starts only after BeginExecuteNonQuery has stored its
                    // IAsyncResult in the context, so the context handed to CloseConnectionWork
                    // already holds it.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(work.CloseConnectionWork);
                    worker.RunWorkerAsync();
                }
                catch (SqlException er)
                {
                    work.Connection.Close();
                    QConnectStatus[work.Context.Index] = 0;
                    MessageBox.Show(xGetSqlError(er), SysEnv.ServiceName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception er)
            {
                // Non-SQL exceptions from the inner block end here with only a MessageBox. So do
                // any raised while building the work item. The slot's status is left at 1 on this
                // path.
                MessageBox.Show(er.ToString());
            }
        }
    }
}

/*
 * Runs a SQL query page by page on a worker thread, adding each page to a caller's DataSet and
 * reporting progress through a callback. It also keeps a fixed-size table of connection slots,
 * each with a usage flag. The public ExcuteAndQuery loops over the private overload, which fills
 * one page with SqlDataAdapter and logs the SQL to SysObj. A single NotifyArgs is reused for every
 * callback, so the handler can set Cancel to stop the loop. CurrentConnection must be set before
 * AvailableConnectionNo, because the setter allocates the slot arrays.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Windows;

namespace SysLib
{
    public sealed class Sql
    {
        public SqlConnection[] _connections; // 使用中のコネクション
        public int[] _connectionsStatus; // 使用状態 0:待機, 1:使用中

        uint _connection;

        /// <summary>
        /// The query is re-run for each page at an increasing offset until a page comes back with
        /// zero rows. For example, with maxcount 100 and 250 rows, pages start at 0, 100, 200 and
        /// 250, and notify receives Count values of 100, 200, 250 and 250.
        /// </summary>
        public static void ExcuteAndQuery(SysObject SysObj, SqlCommand sqlcmd, DataSet ds, int maxcount, NotifyHandler notify)
        {
            System.Threading.ParameterizedThreadStart starter = delegate(object level) {
                NotifyArgs e = new NotifyArgs();
                int count = 1;
                int start = 0;
                // A missing connection is built from SysObj, so SysObj must not be null in this
                // case.
                if (sqlcmd.Connection == null) sqlcmd.Connection = new SqlConnection(SysObj.M_ConnectString);
                while (count > 0)
                {
                    // Cancel can only change through the notify handler, so it is checked before
                    // the next page is fetched.
                    if (e.Cancel == true) break;
                    DataSet ds2 = ExcuteAndQuery(SysObj, sqlcmd, start, maxcount);
                    if (ds2.Tables.Count > 0)
                    {
                        DataTable dtbl = ds2.Tables[0];
                        // Clearing detaches the table from ds2, because a DataTable cannot be
                        // added to a second DataSet while it still belongs to the first.
                        ds2.Tables.Clear();
                        if (ds.Tables.Count == 0)
                        {
                            ds.Tables.Add(dtbl);
                            e.State = "実行完了";
                        }
                        else
                        {
                            ds.Tables[0].Merge(dtbl, false);
                            if (dtbl.Rows.Count > 0 && dtbl.Rows.Count <= maxcount) e.State = "実行完了";
                            else e.State = "実行中";
                        }
                        count = dtbl.Rows.Count;
                        start += count;
                        if (notify != null)
                        {
                            e.Count = start;
                            // This runs on the worker thread, not the caller's thread.
                            notify(e);
                        }
                    }
                }
            };
            var thread = new System.Threading.Thread(starter);
            thread.Start();
        }

        public uint CurrentConnection
        {
            set
            {
                _connection = value;
                // Each assignment discards the previous slots and starts every status at 0,
                // meaning idle.
                _connections = new SqlConnection[_connection];
                _connectionsStatus = new int[_connection];
                for (int i = 0; i < _connection; i++) _connectionsStatus[i] = 0;
            }
            get
            {
                return _connection;
            }
        }

        public int AvailableConnectionNo()
        {
            int no = 0;
            lock (this)
            {
                // This scans circularly while holding the lock and returns the first idle index.
                // It does not mark that index as used.
                while (_connectionsStatus[no] != 0)
                {
                    if (no < CurrentConnection - 1)
                    {
                        no++;
                    }
                    else
                    {
                        no = 0;
                    }
                }
            }
            return no;
        }

        private static DataSet ExcuteAndQuery(SysObject SysObj, SqlCommand sqlcmd, int start, int maxcount)
        {
            DataSet ds = new DataSet();
            // Adding the table first means the result always holds one table, even when Fill
            // fails. An empty table ends the paging loop.
            ds.Tables.Add("テーブル名");
            try
            {
                try
                {
                    // Each logged statement is prefixed with "Sql", with a newline before it when
                    // the log is not empty.
                    if (SysObj != null) SysObj.SqlLog = SysObj.SqlLog + ("Sql" + (SysObj.SqlLog != "" ? System.Environment.NewLine : "") + SysObj.ReplaceSqlCommand(sqlcmd));
                    SqlDataAdapter sda = new SqlDataAdapter(sqlcmd);
                    if (sqlcmd.Connection.State != System.Data.ConnectionState.Open) sqlcmd.Connection.Open();
                    int rc = sda.Fill(ds, start, maxcount, "テーブル名");
                }
                catch (SqlException sqlx)
                {
                    // SQL errors are shown in a message box, and any other exception is swallowed.
                    // In both cases the partly filled or empty DataSet is returned.
                    MessageBoxResult result = System.Windows.MessageBox.Show(sqlx.Message);
                }

            }
            catch (Exception)
            {
            }
            return ds;
        }
    }

    /// <summary>
    /// Count holds the total number of rows fetched so far, not the size of the last page.
    /// </summary>
    public class NotifyArgs
    {
        string _state;
        bool _cancel;
        int _count;

        public NotifyArgs()
        {
            _cancel = false;
        }
        public string State
        {
            set
            {
                _state = value;
            }
            get
            {
                return _state;
            }
        }
        public bool Cancel
        {
            set
            {
                _cancel = value;
            }
            get
            {
                return _cancel;
            }
        }
        public int Count
        {
            set
            {
                _count = value;
            }
            get
            {
                return _count;
            }

        }
    }
    public delegate void NotifyHandler(NotifyArgs e);
}

/*
 * Bundles in one value what an update of a single column needs: the new and old value, the table
 * and column names, the SqlConnection to use and a WPF StackPanel for the task list.
 */
using System.Windows.Controls;
using System.Data.SqlClient;

namespace Database
{
    public struct InfoUpdate
    {
        public string NewValue { get; set; }
        public string OldValue { get; set; }
        public string Table { get; set; }
        public string Column { get; set; }
        public SqlConnection Connection { get; set; }
        public StackPanel TaskList { get; set; }

        /// <summary>
        /// Chaining to this() sets each auto-property to its default first, which a struct
        /// constructor needs before it can assign them through their setters.
        /// </summary>
        public InfoUpdate (
            string newValue,
            string oldVaue, 
            string table, 
            string column, 
            SqlConnection conn, 
            StackPanel taskList)
        : this()
        {
            NewValue = newValue;
            OldValue = oldVaue;
            Table = table;
            Column = column;
            Connection = conn;
            TaskList = taskList;
        }
    }
}

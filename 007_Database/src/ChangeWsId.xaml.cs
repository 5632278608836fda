/*
 * Changes a database's workstation id. Choosing a database loads its current M_WS_ID value from
 * Options into txtWsId0. The run button checks and confirms the new id, then calls UpdateWs_id,
 * which updates the Options row and lists the columns whose names start with stt_rec in the user
 * tables. A rewrite of each column's leading character is queued on the window's dispatcher, and
 * each one moves the progress bar forward through Value. A last queued message reports whether the
 * Options row changed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Database
{
    /// <summary>
    /// Interaction logic for ChangeWsId.xaml
    /// </summary>
    public partial class ChangeWsId : Window
    {
        /// <summary>
        /// Set to true after btRunScript_Click passes its checks and calls UpdateWs_id.
        /// </summary>
        public static bool flag = false;
        public static string[] list_path;
        public ChangeWsId()
        {
            InitializeComponent();
        }

        #region public members
        /// <summary>
        /// Text of lblDes, used as the status line while tables are rewritten.
        /// </summary>
        public string Desciption
        {
            get { return lblDes.Text; }
            set { lblDes.Text = value; }
        }
        /// <summary>
        /// Progress bar position; ChangeStt_rec_id adds one per table-column pair, so it ends at
        /// the Maximum that UpdateWs_id sets.
        /// </summary>
        public double Value
        {
            get { return bar.Value; }
            set { bar.Value = value; }
        }
        public double Maximum
        {
            get { return bar.Maximum; }
            set { bar.Maximum = value; }
        }
        #endregion

        /// <summary>
        /// Fills the database picker with the Ten value of each C_Data in FrmMain.List_database;
        /// the chosen text is later passed to C_Data.openConnection.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.cbbListData.Items.Clear();
            foreach (C_Data c_Data in FrmMain.List_database)
            {
                this.cbbListData.Items.Add(c_Data.Ten);
            }
        }

        private void btRunScript_Click(object sender, RoutedEventArgs e)
        {
            // A blank id is refused, and so is an id equal to the current one, because the rewrite
            // only swaps the old leading character for the new one.
            if (txtWsId1.Text.Trim() == "" || txtWsId1.Text.Trim() == txtWsId0.Text.Trim())
            {
                MessageBox.Show("Chưa khai báo Ws id mới");
                return;
            }
            // No is the default button, so pressing Enter cancels the change.
            if (MessageBox.Show("Bạn có chắc chắn muốn thực hiện đổi Ws_id?", "Thong bao", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            this.UpdateWs_id(txtWsId1.Text.Trim(), txtWsId0.Text.Trim(), list);
            flag = true;

        }

        public void UpdateWs_id(string idNew, string idOld, StackPanel listTask)
        {
            // If the selected database cannot be opened, the method does nothing; otherwise
            // C_Data.sqlConnection is the connection used below.
            if (!C_Data.openConnection(cbbListData.Text)) 
                return;
            var connection = C_Data.sqlConnection;
            // SELECT @@RowCount returns how many Options rows were updated, so result becomes "0"
            // when no M_WS_ID row exists.
            SqlCommand command = new SqlCommand("UPDATE Options SET value = @value WHERE name = 'M_WS_ID'; SELECT @@RowCount", connection);
            command.Parameters.AddWithValue("@value", idNew);
            string result = null;
            try
            {
                result = command.ExecuteScalar().ToString().Trim();
                txtWsId0.Text = txtWsId1.Text = idNew;
            }
            catch (Exception ex)
            {
                listTask.Children.Add(new TextBlock() { Text = string.Format("Xảy ra lỗi khi cập nhật Ws_id:"), Foreground = Brushes.Red });
                listTask.Children.Add(new TextBlock() { Text = ex.Message, FontStyle = FontStyles.Italic });
                return;
            }
            // Picks user tables not prefixed x_ with a column named stt_rec-something and
            // max_length 11 bytes; Fill opens and closes this separate connection itself.
            command = new SqlCommand("SELECT o.name tbl, c.name col FROM sys.Columns  c JOIN sys.objects o ON c.object_id = o.object_id WHERE c.max_length = 11 AND c.name LIKE 'stt_rec%' AND o.type = 'u' AND LEFT(o.name, 2) != 'x_'  ORDER BY o.name",
                new SqlConnection(C_Data.ConnectionString(cbbListData.Text)));
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            command.CommandTimeout = 90000;
            var table = new DataSet();
            Desciption = "Đang thực hiện ...";
            Value = 0;
            try
            {
                adapter.Fill(table);
                if (table != null || table.Tables.Count > 0)
                {
                    // One row per table-column pair, matching one progress step per queued
                    // rewrite.
                    Maximum = table.Tables[0].Rows.Count;
                    // Background priority queues each rewrite on the UI thread to run after this
                    // method returns, so the window can redraw between tables; all rewrites share
                    // the connection captured above.
                    foreach (DataRow dr in table.Tables[0].Rows)
                        this.Dispatcher.BeginInvoke((Action<InfoUpdate>)ChangeStt_rec_id, System.Windows.Threading.DispatcherPriority.Background, new object[] { new InfoUpdate(idNew, idOld, dr["tbl"].ToString(), dr["col"].ToString(), connection, listTask) });
                }
                else listTask.Children.Add(new TextBlock() { Text = "\r\nKhông có table có cột stt_rec" });
            }
            catch (Exception ex)
            {
                listTask.Children.Add(new TextBlock() { Text = string.Format("Xảy ra lỗi khi cập nhật Ws_id:"), Foreground = Brushes.Red });
                listTask.Children.Add(new TextBlock() { Text = ex.Message, FontStyle = FontStyles.Italic });
                return;
            }
            // Closed before the queued rewrites run; ChangeStt_rec_id reopens it when needed.
            if (connection.State == ConnectionState.Open) connection.Close();
            // Queued at the same priority after the rewrites, so it runs once they have run in
            // queue order, then clears the status line.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                if (result == "0")
                    listTask.Children.Add(new TextBlock() { Text = "Cập nhật Ws_id không thành công", FontWeight = FontWeights.Bold });
                else
                    listTask.Children.Add(new TextBlock() { Text = "Cập nhật Ws_id thành công", FontWeight = FontWeights.Bold });
                Desciption = "";
            }, System.Windows.Threading.DispatcherPriority.Background, new object[0]);
        }
        /// <summary>
        /// Rewrites one column of one table, then reports progress, even when the command failed.
        /// </summary>
        private void ChangeStt_rec_id(InfoUpdate info)
        {
            var connection = info.Connection;
            // Table and column names are put into the text because SQL parameters cannot name
            // objects. Example with old "A" and new "B": "A0000001234" becomes "B" +
            // SUBSTRING(chars 2–11) = "B0000001234". NULL values and values with any other leading
            // character are left unchanged.
            String command = string.Format("UPDATE [{0}] SET {1} = @newValue + SUBSTRING({1}, 2, 10) WHERE {1} IS NOT NULL AND LEFT({1}, 1) = @oldValue",
                info.Table, info.Column);
            SqlCommand cmd = new SqlCommand(command, connection);
            cmd.Parameters.AddWithValue("@newValue", info.NewValue);
            cmd.Parameters.AddWithValue("@oldValue", info.OldValue);
            cmd.CommandTimeout = 90000;
            try
            {
                // Needed because UpdateWs_id closes the shared connection before the queued calls
                // run.
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                // An error only logs the failing command and its message, so the remaining tables
                // are still processed.
                info.TaskList.Children.Add(new TextBlock() { Text = string.Format("\r\nError Command: {0}", cmd.CommandText), Foreground = Brushes.Red });
                info.TaskList.Children.Add(new TextBlock() { Text = ex.Message, FontStyle = FontStyles.Italic });
            }
            Desciption = info.Table + " đã được cập nhật ...";
            Value = Value + 1;
        }

        /// <summary>
        /// Ignores empty or blank selections; otherwise reads the selected database's current
        /// M_WS_ID into txtWsId0.
        /// </summary>
        private void cbbListData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            string _Name_Connection = e.AddedItems[0].ToString().Trim();
            if (_Name_Connection == "") return;

            if (C_Data.openConnection(_Name_Connection))
            {
                // Checks that a user table named options exists first; if it does not, txtWsId0
                // keeps its previous text.
                SqlCommand command = new SqlCommand("SELECT name FROM sys.objects WHERE name = 'options' AND type = 'U'",
                    C_Data.sqlConnection);
                command.CommandTimeout = 6000;
                Object _check = command.ExecuteScalar();
                if (_check == null || _check == DBNull.Value) return;
                command = new SqlCommand(string.Format("SELECT Value FROM Options WHERE name = 'M_WS_ID'"),
                    C_Data.sqlConnection);
                command.CommandTimeout = 6000;
                // Read errors are ignored and txtWsId0 keeps its previous text.
                try
                {
                    _check = command.ExecuteScalar();
                    if (_check != null) txtWsId0.Text = _check.ToString();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Bundles the inputs of one queued rewrite, because the dispatcher delegate takes a single
    /// argument.
    /// </summary>
    public class InfoUpdate
    {
        public string Table { get; set; }
        public string Column { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
        public SqlConnection Connection { get; set; }
        public StackPanel TaskList { get; set; }
        public InfoUpdate(string newValue, string oldValue, string table, string column, SqlConnection connection, StackPanel listTask)
        {
            Table = table;
            NewValue = newValue;
            OldValue = oldValue;
            Column = column;
            Connection = connection;
            TaskList = listTask;
        }
    }
}

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Database
{
    /// <summary>
    /// Interaction logic for ChangeWsId.xaml
    /// </summary>
    public partial class ChangeWsId : Window
    {
        #region property
        public static bool flag = false;

        public static string[] list_path;
        public string Desciption
        {
            get { return lblDes.Text; }
            set { lblDes.Text = value; }
        }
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
        public ChangeWsId()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbbListData.Items.Clear();
            foreach (C_Data data in FrmMain.List_database)
            {
                cbbListData.Items.Add(data.Ten);
            }
        }

        private void btRunScript_Click(object sender, RoutedEventArgs e)
        {
            // The new id must be non-empty and differ from the current one; otherwise nothing is
            // touched.
            if (txtWsId1.Text.Trim() == "" || txtWsId1.Text.Trim() == txtWsId0.Text.Trim())
            {
                MessageBox.Show("Chưa khai báo Ws id mới");
            }
            else
            {
                if (MessageBox.Show("Bạn có chắc chắn muốn thực hiện đổi Ws_id?", "Thong bao", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
                UpdateWs_id(txtWsId1.Text.Trim(), txtWsId0.Text.Trim(), list);
                flag = true;
            }
        }
        public void UpdateWs_id(string idNew, string idOld, StackPanel listTask)
        {
            // Changes the M_WS_ID option, then rewrites the leading character of every 11-length
            // stt_rec* column in user tables not prefixed "x_". Per-table updates are queued on
            // the dispatcher, so they run after this method returns.
            if(!C_Data.openConnection(cbbListData.Text)) return;
            SqlConnection conn = C_Data.sqlConnection;
            
            // The trailing SELECT @@RowCount gives the number of Options rows changed; "0" later
            // reports failure.
            SqlCommand cmd = new SqlCommand("UPDATE Options SET value = @value WHERE name = 'M_WS_ID'; SELECT @@RowCount", conn);
            cmd.Parameters.AddWithValue("@value", idNew);
            String result = "";
            try
            {
                result = cmd.ExecuteScalar().ToString().Trim();
                txtWsId1.Text = txtWsId0.Text = idNew;
            }
            catch (Exception err)
            {
                listTask.Children.Add(new TextBlock() { Text = string.Format("Xảy ra lỗi khi cập nhật Ws_id:"), Foreground = Brushes.Red });
                listTask.Children.Add(new TextBlock() { Text = err.Message, FontStyle = FontStyles.Italic });
                return;
            }
            // This query uses its own connection, so the shared connection is left free for the
            // queued updates.
            cmd = new SqlCommand("SELECT o.name tbl, c.name col FROM sys.Columns  c JOIN sys.objects o ON c.object_id = o.object_id WHERE c.max_length = 11 AND c.name LIKE 'stt_rec%' AND o.type = 'u' AND LEFT(o.name, 2) != 'x_'  ORDER BY o.name", new SqlConnection(C_Data.ConnectionString(cbbListData.Text)));
            SqlDataAdapter sql = new SqlDataAdapter(cmd);
            cmd.CommandTimeout = 90000;
            DataSet TableInfo = new DataSet();
            Desciption = "Đang thực hiện ...";
            Value = 0;
            try
            {
                sql.Fill(TableInfo);
                if (TableInfo != null || TableInfo.Tables.Count > 0)
                {
                    Maximum = TableInfo.Tables[0].Rows.Count;
                    foreach (DataRow dr in TableInfo.Tables[0].Rows)
                    {
                        // Each table is queued at Background priority, and Maximum was set first,
                        // so the progress bar fills one step per table.
                        this.Dispatcher.BeginInvoke(new Action<InfoUpdate>(ChangeStt_rec_id), System.Windows.Threading.DispatcherPriority.Background, new InfoUpdate(idNew, idOld, dr["tbl"].ToString(), dr["col"].ToString(), conn, listTask));
                    }
                }
                else
                    listTask.Children.Add(new TextBlock() { Text = "\r\nKhông có table có cột stt_rec" });
            }
            catch (Exception err)
            {
                listTask.Children.Add(new TextBlock() { Text = string.Format("Xảy ra lỗi khi cập nhật Ws_id:"), Foreground = Brushes.Red });
                listTask.Children.Add(new TextBlock() { Text = err.Message, FontStyle = FontStyles.Italic });
                return;
            }
            // The queued updates have not run yet at this point; ChangeStt_rec_id reopens the
            // connection when it finds it closed.
            if (conn.State == System.Data.ConnectionState.Open)
                conn.Close();
            // Queued at the same priority after the per-table updates, so the summary line appears
            // after they have run.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (result == "0")
                    listTask.Children.Add(new TextBlock() { Text = "Cập nhật Ws_id không thành công", FontWeight = FontWeights.Bold });
                else 
                    listTask.Children.Add(new TextBlock() { Text = "Cập nhật Ws_id thành công", FontWeight = FontWeights.Bold });
                Desciption = "";
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }
        /// <summary>
        /// Replaces only the first character and keeps characters 2 to 11. Example: old "A", new
        /// "B" turns "A0000000001" into "B0000000001". Rows whose first character differs are left
        /// as they are. A failure is logged and the progress still advances.
        /// </summary>
        private void ChangeStt_rec_id(InfoUpdate info)
        {
            SqlConnection conn = info.Connection;
            SqlCommand cmd = new SqlCommand(string.Format("UPDATE [{0}] SET {1} = @newValue + SUBSTRING({1}, 2, 10) WHERE {1} IS NOT NULL AND LEFT({1}, 1) = @oldValue", info.Table, info.Column), conn);
            cmd.Parameters.AddWithValue("@newValue", info.NewValue);
            cmd.Parameters.AddWithValue("@oldValue", info.OldValue);
            cmd.CommandTimeout = 90000;
            try
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                cmd.ExecuteScalar();
               
            }
            catch (Exception err)
            {
                info.TaskList.Children.Add(new TextBlock() { Text = string.Format("\r\nError Command: {0}", cmd.CommandText), Foreground = Brushes.Red });
                info.TaskList.Children.Add(new TextBlock() { Text = err.Message, FontStyle = FontStyles.Italic });
            }
            Desciption = info.Table + " đã được cập nhật ...";
            Value += 1;
        }

        private void cbbListData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the new item from the event arguments; the combo box text has not changed yet
            // when this event fires.
            if (e.AddedItems.Count == 0) return;
            string db = e.AddedItems[0].ToString().Trim();
            if (db == "") return;
            if (C_Data.openConnection(db))
            { 
                SqlCommand sql = new SqlCommand("SELECT name FROM sys.objects WHERE name = 'options' AND type = 'U'", C_Data.sqlConnection);
                sql.CommandTimeout = 6000;
                object obj = sql.ExecuteScalar();
                // Databases without an Options table leave the current id box unchanged.
                if (obj == null || obj == DBNull.Value) return;
                sql = new SqlCommand("SELECT Value FROM Options WHERE name = 'M_WS_ID'", C_Data.sqlConnection);
                sql.CommandTimeout = 6000;
                try
                {
                    obj = sql.ExecuteScalar();
                    if (obj!=null) txtWsId0.Text = obj.ToString();
                }
                catch (Exception) { }
            }
            
        }

    }
}

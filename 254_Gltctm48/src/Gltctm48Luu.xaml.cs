using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;

namespace Gltctm48
{
    /// <summary>
    /// Saves, renames and deletes the report's figures as a named template in QD48GltctmBak,
    /// QD48gltctmMau and QD48GLTCTMMau2 (names assumed after the TT200*/TT133* tables; no first-commit
    /// file names them), written after 314_Gltctm200's Gltctm15Luu (as
    /// 486_Gltctm133 keeps its own on the TT133 tables); each row goes in as one INSERT whose values
    /// are parameters.
    /// </summary>
    public partial class Gltctm48Luu
    {
        private DataSet ds = null;
        private string tableName = "QD48gltctmMau";
        public Gltctm48Luu()
        {
            InitializeComponent();
            LoadReportTemplate();
            btn3Cmd.btnXoa.Visibility = Visibility.Hidden;
            btn3Cmd.btnSua.Visibility = Visibility.Hidden;
            // FormType is read at background priority. A value the caller assigns right after
            // construction is therefore already in place when focus is chosen.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (FormType != "Xoa")
                    txtMau.Focus();
                else
                    lstMau.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private DataSet bv;

        public DataSet DataSource
        {
            get { return bv; }
            set { bv = value; }
        }

        private string _formtype = "Luu";
        public string FormType
        {
            get { return _formtype; }
            set
            {
                _formtype = value;

                switch (_formtype)
                {
                    case "Xoa":
                        btn3Cmd.btnXoa.Visibility = Visibility.Visible;
                        btn3Cmd.btnSua.Visibility = Visibility.Hidden;
                        btn3Cmd.btnNhan.Visibility = Visibility.Hidden;
                        txtMau.IsReadOnly = true;
                        // Selecting the first row fills txtMau and its DataContext, which OnXoa
                        // needs.
                        if (lstMau.Items.Count > 0)
                            lstMau.SelectedIndex = 0;
                        break;
                    case "Sua":
                        btn3Cmd.btnSua.Visibility = Visibility.Visible;
                        btn3Cmd.btnXoa.Visibility = Visibility.Hidden;
                        btn3Cmd.btnNhan.Visibility = Visibility.Hidden;
                        if (lstMau.Items.Count > 0)
                            lstMau.SelectedIndex = 0;
                        break;
                }
            }
        }

        private void LoadReportTemplate()
        {
            // Rows with an empty stt are left out, since Save and OnXoa cannot address them.
            string sqlCmd = "SELECT * FROM QD48GltctmBak WHERE stt != ''";
            ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(sqlCmd));
            if (ds.Tables.Count == 0)
                return;
            lstMau.ItemsSource = ds.Tables[0].DefaultView;
            // V shows the dien_giai names; any other language shows dien_giai2.
            lstMau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
        }

        private void GlstMau_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox).SelectedItem == null)
                return;
            var item = (sender as ListBox).SelectedItem as DataRowView;
            txtMau.DataContext = item;
            txtMau.Text = item[StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2"].ToString();
        }

        private void OnNhan(object sender, RoutedEventArgs e)
        {
            if (txtMau.Text.Trim() == "")
            {
                ExMessageBox.Show(12, StartupBase.SysObj, "Chưa nhập tên tệp!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            var colName = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2"; 
            var name = txtMau.Text.Trim();
            DataRow r = null;
            // Deleted rows are skipped because reading them throws. A row whose name column cannot
            // be read counts as not matching.
            if (ds.Tables[0].AsEnumerable().Any(x => {
                try {
                    if (x.RowState != DataRowState.Deleted && x[colName].ToString() == name)
                    {
                        r = x;
                        return true;
                    }
                } catch(System.Exception ex){
                }
                return false;
            }))
            {
                // No is the default answer, so pressing Enter keeps the old figures.
                if (ExMessageBox.Show(23, StartupBase.SysObj, "Có số liệu cũ. Có muốn ghi đè lên không?", "", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }
            

            // On overwrite, the matched row keeps its stt, so Save replaces that template's
            // figures.
            var item = r;
            if (item == null)
            {
                item = ds.Tables[0].DefaultView.AddNew().Row;
                var stt = ds.Tables[0].Compute("MAX(stt)", "");
                if (stt == null || stt == DBNull.Value)
                    stt = "1";
                var mstt = 1;
                // TryParse sets mstt to 0 on failure, so an unparsable maximum gives 0000000001.
                // An empty table falls back to "1", giving 0000000002. A maximum of 0000000007
                // gives 0000000008.
                int.TryParse(stt.ToString(), out mstt);
                mstt++;
                item["stt"] = mstt.ToString("0000000000"); ;
                item["dien_giai"] = txtMau.Text;
                item["dien_giai2"] = txtMau.Text;

                Dispatcher.BeginInvoke(new Action(() => {
                    lstMau.SelectedItem = item;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }

            
            Save(item);
            
            this.Close();
        }

        
        private void OnHuy(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void OnXoa(object sender, RoutedEventArgs e)
        {
            DataRowView item = null;
            // DataContext is set only by a selection change, so nothing is deleted until a row has
            // been selected.
            if(txtMau.DataContext != null)
                item = txtMau.DataContext as DataRowView;
            
            if (item == null)
                return;

            if (ExMessageBox.Show(13, StartupBase.SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            var stt = item["stt"].ToString().Trim();
            if (stt == "")
                return;

            // stt is both the key of the name row and the mau of the figure rows, so both are
            // removed by the same value.
            SqlCommand cmd = new SqlCommand("DELETE QD48GltctmBak WHERE stt = @stt");
            cmd.Parameters.AddWithValue("@stt", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            cmd = new SqlCommand(string.Format("DELETE {0} WHERE mau = @mau", tableName));
            cmd.Parameters.AddWithValue("@mau", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            var sel = lstMau.SelectedIndex;
            item.Delete();
            Close();
        }

        private void Save(DataRow item)
        {
            var stt = item["stt"].ToString().Trim();
            if (stt == "")
                return;

            // Overwriting is delete-then-insert under the same stt. The name row, the per-cell
            // rows and the main rows are all removed first and then rewritten, so an existing
            // template is replaced, never merged.
            SqlCommand cmd = new SqlCommand("DELETE QD48GltctmBak WHERE stt = @stt");
            cmd.Parameters.AddWithValue("@stt", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);
            SqlCommand sqlCommand = new SqlCommand("delete QD48GLTCTMMau2 where mau = @mau");
            sqlCommand.Parameters.AddWithValue("@mau", stt);
            StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
            string sql = "INSERT INTO QD48GltctmBak(stt, dien_giai, dien_giai2) VALUES(@stt, @dien_giai, @dien_giai2)";
            cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@stt", stt);
            cmd.Parameters.AddWithValue("@dien_giai", item["dien_giai"]);
            cmd.Parameters.AddWithValue("@dien_giai2", item["dien_giai2"]);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            cmd = new SqlCommand(string.Format("DELETE {0} WHERE mau = @mau", tableName));
            cmd.Parameters.AddWithValue("@mau", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            // DataSource must be set before saving. Only tables with a kind column are stored.
            foreach (DataTable table in DataSource.Tables)
            {
                if (!table.Columns.Contains("kind"))
                {
                    continue;
                }

                DataRow[] rows = null;
                // Every branch takes all rows of the table.
                switch (table.TableName)
                {
                    case "KQHDKD":
                    case "PTNB":
                    case "DTTC":
                    case "DTCP":
                        rows = table.Select("1=1");
                        break;
                    default:
                        rows = table.Select("1=1");
                        break;
                }
                // CopyToDataTable throws on an empty sequence, so empty tables are skipped first.
                if (rows == null || !rows.Any())
                { 
                    continue;
                }

                UploadData(stt, rows.CopyToDataTable());
            }
        }
        private void UploadData(string stt, DataTable data)
        {
            if (data == null || !data.Columns.Contains("page"))
                return;
            if (data.Rows.Count == 0)
                return;

            // The page of the first row decides the trimming for every row in the table.
            var page = data.Rows[0]["page"].ToString().Trim();

            DataRow row; var bac_ct = 0;
            for (int i = 0; i < data.Rows.Count; i++)
            {
                row = data.Rows[i];
                // The row belongs to the copy made by CopyToDataTable, so DataSource keeps its own
                // mau values. The table must have a mau column.
                row["mau"] = stt;

                if (page == "CHUNG" || page == "DGTC")
                {
                    // bac_ct must hold a boxed decimal, since unboxing any other type throws. Each
                    // level above 1 strips three leading characters: bac_ct 3 removes the first 6,
                    // and a shorter text throws.
                    bac_ct = (int)(decimal)row["bac_ct"];
                    if (bac_ct > 1)
                    {
                        row["chi_tieu"] = row["chi_tieu"].ToString().Substring((bac_ct - 1) * 3);
                        row["chi_tieu2"] = row["chi_tieu2"].ToString().Substring((bac_ct - 1) * 3);
                    }
                }
                var ma_so = row["ma_so"].ToString();
                string mau = row["mau"].ToString();

                StartupBase.SysObj.ExcuteNonQuery(GetInsertCommand(tableName, data.Columns, row, mau, ma_so));
            }
        }

        /// <summary>
        /// The INSERT of one row into tableName, its values as parameters. Identity columns, No and
        /// the html twins are skipped. Columns starting with A, B or T are kept out of it: each one
        /// is written at once as its own QD48GLTCTMMau2 row keyed by mau, ma_so and column name.
        /// </summary>
        private static SqlCommand GetInsertCommand(string tableName, DataColumnCollection columns, DataRow row, string mau, string ma_so)
        {
            string fieldName, fieldValue;
            fieldName = fieldValue = "";

            SqlCommand cmd = new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = @tableName");
            cmd.Parameters.AddWithValue("@tableName", tableName);
            var tables = StartupBase.SysObj.ExcuteReader(cmd);
            if (tables != null && tables.Tables.Count > 0 && tables.Tables[0].Rows.Count > 0)
                tables.Tables[0].PrimaryKey = new DataColumn[] { tables.Tables[0].Columns[0] };

            SqlCommand insert = new SqlCommand();
            // At least one column must survive the filters, or Substring(1) below throws.
            foreach (DataColumn col in columns)
            {
                if (tables != null && tables.Tables.Count > 0 && tables.Tables[0].Rows.Count > 0 && tables.Tables[0].Rows.Find(col.ColumnName) != null)
                    continue;

                if (col.ColumnName == "No")
                    continue;
                if (col.ColumnName.EndsWith("html"))
                    continue;
                if (col.ColumnName.StartsWith("A") || col.ColumnName.StartsWith("B") || col.ColumnName.StartsWith("T"))
                {
                    // column_value holds the SQL literal text, not the raw value, as the family
                    // stores it: a string abc as N'abc', a null as the four letters NULL.
                    StartupBase.SysObj.ExcuteNonQuery(CreateColumnValueCommand(mau, ma_so, col.ColumnName, GetSqlValue(col.DataType, row[col.ColumnName])));
                    continue;
                }
                string name = "@p" + insert.Parameters.Count;
                fieldName += "," + col.ColumnName;
                fieldValue += "," + name;
                insert.Parameters.AddWithValue(name, row[col.ColumnName]);
            }

            insert.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, fieldName.Substring(1), fieldValue.Substring(1));
            return insert;
        }

        private static SqlCommand CreateColumnValueCommand(string mau, string ma_so, string columnName, string columnValue)
        {
            SqlCommand cmd = new SqlCommand("Insert into QD48GLTCTMMau2(mau,ma_so,column_name,column_value) values(@mau,@ma_so,@column_name,@column_value)");
            cmd.Parameters.AddWithValue("@mau", (object)mau ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ma_so", (object)ma_so ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@column_name", (object)columnName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@column_value", (object)columnValue ?? DBNull.Value);
            return cmd;
        }

        private static string GetSqlValue(Type colType, object value)
        {
            if (value == null || value is DBNull)
                return "NULL";

            // Dates are written in the month-name form with en-US culture, so the user's locale
            // does not change the text.
            if (colType == typeof(DateTime))
                return "'" + ((DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";

            if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
            {
                decimal val;
                // An int column must hold a boxed int, or this cast throws.
                if (colType == typeof(int))
                    val = (decimal)((int)(value));
                else
                    val = Convert.ToDecimal(value);
                // en-US formatting always uses '.' as the decimal separator with no grouping:
                // 1234.5 gives 1234.5.
                var str = val.ToString(StartUp.enusCulture).Trim();
                if (str == "")
                    str = "0";
                return str;
            }

            // Other types, including bool, fall through to a Unicode string literal. Quotes are
            // doubled, so it's becomes N'it''s'.
            return "N'" + value.ToString().Replace("'", "''") + "'";
        }

        private void OnSua(object sender, RoutedEventArgs e)
        {
            if (txtMau.Text.Trim() == "")
            {
                ExMessageBox.Show(12, StartupBase.SysObj, "Chưa nhập tên tệp!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            var colName = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
            var name = txtMau.Text.Trim();
            
            DataRowView item = lstMau.SelectedItem as DataRowView;
            if (item == null)
                return;

            // A rename keeps the row's stt. Save then rewrites the name and all current figures
            // under that same key.
            item["dien_giai"] = txtMau.Text;
            item["dien_giai2"] = txtMau.Text;

            Dispatcher.BeginInvoke(new Action(() => {
                lstMau.SelectedItem = item;
            }), System.Windows.Threading.DispatcherPriority.Background);
            Save(item.Row);
            Close();
        }
    }

}

/*
 * A dialog that saves, renames or deletes named report templates. Template headers come from
 * TT99GltctmBak and are listed in lstMau by a description column that depends on the language.
 * FormType chooses which action button is visible. OnNhan (new or overwrite) and OnSua (rename)
 * both call Save. Save rewrites the header row, clears the template's detail rows, then copies
 * every DataSource table that has a "kind" column through UploadData. Columns whose names begin
 * with A, B or T go row by row into TT99GLTCTMMau2 as name/value pairs, and the remaining columns
 * go into TT99gltctmMau as batched INSERT text. DataSource must be set before saving.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Data;
using JalroTra;
using Sm;
using System.Diagnostics;

namespace Gltctm99
{
    /// <summary>
    /// Interaction logic for gltctm99luu.xaml
    /// </summary>
    public partial class Gltctm15Luu : Form
    {
        /// <summary>
        /// The report data to be stored under a template. Save reads every table in it.
        /// </summary>
        private DataSet bo;

        public DataSet DataSource
        {
            get { return this.bo; }
            set { this.bo = value; }
        }
        /// <summary>
        /// Holds the header rows loaded by LoadReportTemplate. lstMau is bound to the default view
        /// of its first table, so rows added or deleted here show up in the list.
        /// </summary>
        DataSet ds = null;

        /// <summary>
        /// The detail table, whose mau column holds the template's stt.
        /// </summary>
        string tableName = "TT99gltctmMau";
        string _formtype = "Luu";

        /// <summary>
        /// Only "Xoa" and "Sua" change the buttons, and any other value keeps the constructor's
        /// layout. Selecting the first item raises GlstMau_SelectionChanged, which fills txtMau and
        /// its DataContext.
        /// </summary>
        public string FormType
        {
            get { return _formtype; }
            set
            {
                _formtype = value;
                switch (_formtype)
                {
                    case "Xoa":
                        this.btn3Cmd.btnXoa.Visibility = Visibility.Visible;
                        this.btn3Cmd.btnSua.Visibility = Visibility.Collapsed;
                        this.btn3Cmd.btnNhan.Visibility = Visibility.Collapsed;
                        txtMau.IsReadOnly = true;
                        if (this.lstMau.Items.Count > 0)
                            this.lstMau.SelectedIndex = 0;
                        break;
                    case "Sua":
                        this.btn3Cmd.btnSua.Visibility = Visibility.Visible;
                        this.btn3Cmd.btnXoa.Visibility = Visibility.Collapsed;
                        this.btn3Cmd.btnNhan.Visibility = Visibility.Collapsed;
                        if (this.lstMau.Items.Count > 0)
                            this.lstMau.SelectedIndex = 0;
                        break;
                }
            }
        }

        public Gltctm15Luu()
        {
            InitializeComponent();

            LoadReportTemplate();
            btn3Cmd.btnXoa.Visibility = Visibility.Collapsed;
            btn3Cmd.btnSua.Visibility = Visibility.Collapsed;
            // The focus call is queued at Background priority, so a FormType assigned right after
            // construction has already taken effect when the call runs.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (FormType != "Xoa")
                    txtMau.Focus();
                else
                    lstMau.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        void LoadReportTemplate()
        {
            // Rows with an empty stt are left out of the list.
            string query = "SELECT * FROM TT99GltctmBak WHERE stt != ''";
            var sqlCommand = new SqlCommand(query);
            ds = Sql.ExcuteReader(sqlCommand);

            // With no result table the list stays unbound.
            if (ds.Tables.Count == 0)
                return;

            this.lstMau.ItemsSource = ds.Tables[0].DefaultView;
            // M_LAN "V" shows dien_giai, and any other value shows dien_giai2.
            this.lstMau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
        }

        private void GlstMau_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox).SelectedItem == null)
                return;

            var item = (sender as ListBox).SelectedItem as System.Data.DataRowView;
            // OnXoa reads this DataContext to find the row to delete.
            txtMau.DataContext = item;
            txtMau.Text = item[StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2"].ToString();
        }

        private void OnNhan(object sender, RoutedEventArgs e)
        {
            if (txtMau.Text.Trim() == "")
            {
                ExMessageBox.Show(12, "Chưa nhập tên tệp!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }

            var colName = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
            var name = txtMau.Text.Trim();

            System.Data.DataRow r = null;
            System.Data.DataRow item = null; ;
            // Deleted rows are skipped because reading a field of a deleted DataRow throws. The
            // typed name is trimmed but the stored value is not, so the match is exact. The first
            // match is kept in r.
            if (ds.Tables[0].AsEnumerable().Any(x =>
            {
                if (x.RowState == DataRowState.Deleted)
                    return false;
                try
                {
                    if (x[colName].ToString() == name)
                    {
                        r = x;
                        return true;
                    }
                }
                catch (Exception)
                {
                    //k làm gì
                }
                return false;
            }))
            {
                // Reusing the matched row means the save overwrites that template under its
                // existing stt.
                item = r;
                if (ExMessageBox.Show(23, "Có số liệu cũ. Có muốn ghi đè lên không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }

            if (item == null)
            {
                item = ds.Tables[0].DefaultView.AddNew().Row;
                // MAX over the stt text is parsed and incremented, then padded to 10 digits. For
                // example, "0000000007" becomes 8, which is stored as "0000000008". With no rows,
                // a is set to "1", so the first stt is "0000000002". If parsing fails, n becomes 0
                // and the stt is "0000000001".
                var a = ds.Tables[0].Compute("MAX(stt)", "");
                if (a == null || a == DBNull.Value)
                    a = "1";

                int n = 1;
                int.TryParse(a.ToString(), out n);
                n++;
                item["stt"] = n.ToString("0000000000");
                item["dien_giai"] = txtMau.Text;
                item["dien_giai2"] = txtMau.Text;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.lstMau.SelectedItem = item;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            // Save writes to the database right away, and the dialog then closes.
            Save(item);
            Close();
        }
        private void OnHuy(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void OnXoa(object sender, RoutedEventArgs e)
        {
            System.Data.DataRowView item = null;
            if (txtMau.DataContext != null)
                item = txtMau.DataContext as System.Data.DataRowView;
            if (item == null)
                return;

            MessageBoxResult mr = ExMessageBox.Show(13, "Có chắc chắn xóa không?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);
            if (mr == MessageBoxResult.No)
                return;

            // The delete stops after the confirmation if the row has no stt.
            string stt = item["stt"].ToString().Trim();
            if (stt == "")
                return;

            var sqlCommand = new SqlCommand("DELETE TT99GltctmBak WHERE stt = @stt");
            sqlCommand.Parameters.AddWithValue("@stt", stt);
            Sql.ExcuteNonQuery(sqlCommand);
            sqlCommand = new SqlCommand(string.Format("DELETE {0} WHERE mau = @mau", tableName));
            sqlCommand.Parameters.AddWithValue("@mau", stt);
            Sql.ExcuteNonQuery(sqlCommand);
            int si = this.lstMau.SelectedIndex;
            // Marking the row deleted in ds removes it from the list and makes OnNhan's name
            // search skip it.
            item.Delete();
            Close();
        }
        private void Save(DataRow item)
        {
            // The header is replaced rather than updated: it is deleted by stt and inserted again,
            // so a rename and an overwrite take the same path.
            string stt = item["stt"].ToString().Trim();
            if (stt == "")
                return;

            var sqlCommand = new SqlCommand("DELETE TT99GltctmBak WHERE stt = @stt");
            sqlCommand.Parameters.AddWithValue("@stt", stt);
            Sql.ExcuteNonQuery(sqlCommand);

            // Clears the name/value pairs written by InsertColumnValue before the new ones are
            // added.
            sqlCommand = new SqlCommand("delete TT99GLTCTMMau2 where mau = @mau");
            sqlCommand.Parameters.AddWithValue("@mau", stt);
            Sql.ExcuteNonQuery(sqlCommand);

            string cmd = "INSERT INTO TT99GltctmBak(stt, dien_giai, dien_giai2) VALUES(@stt, @dien_giai, @dien_giai2)";
            sqlCommand = new SqlCommand(cmd);
            sqlCommand.Parameters.AddWithValue("@stt", stt);
            sqlCommand.Parameters.AddWithValue("@dien_giai", item["dien_giai"].ToString());
            sqlCommand.Parameters.AddWithValue("@dien_giai2", item["dien_giai2"].ToString());
            Sql.ExcuteNonQuery(sqlCommand);

            sqlCommand = new SqlCommand(string.Format("DELETE {0} WHERE mau = @mau", tableName));
            sqlCommand.Parameters.AddWithValue("@mau", stt);
            Sql.ExcuteNonQuery(sqlCommand);
            // Only tables with a "kind" column are stored, and both branches take every row.
            // CopyToDataTable hands UploadData a separate copy, so its changes to mau and chi_tieu
            // leave DataSource untouched. The Any check is needed because CopyToDataTable throws
            // on an empty sequence.
            foreach (DataTable table in this.DataSource.Tables)
            {
                if (table.Columns.Contains("kind") == false)
                    continue;
                DataRow[] rows = null;
                if (table.TableName == "KQHDKD" || table.TableName == "PTNB" || table.TableName == "DTTC" || table.TableName == "DTCP")
                    rows = table.Select("1=1");
                else
                    rows = table.Select("1=1");
                if (rows == null || rows.Any() == false)
                    continue;
                this.UploadData(stt, rows.CopyToDataTable());
            }
        }
        /// <summary>
        /// Stamps each row with the template's stt and writes it through GetInsertCommandString.
        /// Tables without a "page" column or without rows are skipped.
        /// </summary>
        void UploadData(string stt, DataTable data)
        {
            if (data == null || !data.Columns.Contains("page"))
                return;
            if (data.Rows.Count == 0)
                return;

            // The page of the first row decides the indentation handling for every row in the
            // table.
            var newRowPage = data.Rows[0]["page"].ToString().Trim();
            var sqlCmd = "";

            for (var i = 0; i < data.Rows.Count; i++)
            {
                var row = data.Rows[i];
                row["mau"] = stt;

                if (newRowPage == "CHUNG" || newRowPage == "DGTC")
                {
                    // bac_ct must hold a boxed decimal for this cast. Each level above 1 strips
                    // three leading characters: bac_ct 3 drops the first 6 characters of chi_tieu
                    // and chi_tieu2.
                    var bac_ct = (int)(decimal)row["bac_ct"];
                    if (bac_ct > 1)
                    {
                        row["chi_tieu"] = row["chi_tieu"].ToString().Substring((bac_ct - 1) * 3);
                        row["chi_tieu2"] = row["chi_tieu2"].ToString().Substring((bac_ct - 1) * 3);
                    }
                }

                var col1 = row["ma_so"].ToString();
                var col2 = row["mau"].ToString();

                // Besides returning the INSERT text, this call already writes the row's A/B/T
                // columns to TT99GLTCTMMau2.
                sqlCmd += GetInsertCommandString(this.tableName, data.Columns, row, col2, col1);

                // A batch is sent whenever i is a multiple of 9, so the first batch holds one
                // statement and later ones hold nine. With 20 rows the sends come after rows 0, 9
                // and 18, and row 19 goes in the final send below.
                if (i % 9 == 0)
                {
                    Sql.ExcuteNonQuery(new SqlCommand(sqlCmd));
                    sqlCmd = "";
                }
            }

            if (sqlCmd != "")
            {
                System.Diagnostics.Debug.WriteLine(sqlCmd);
                Sql.ExcuteNonQuery(new SqlCommand(sqlCmd));
            }
        }

        /// <summary>
        /// Builds an UPDATE with a SET list only; the returned text has no WHERE clause. Identity
        /// columns, "No" and columns ending in "html" are left out.
        /// </summary>
        static string GetUpdateCommandString(string tableName, DataColumnCollection columns, DataRow row)
        {
            string c1, c2;
            c1 = c2 = "";
            SqlCommand sqlCommand = new SqlCommand();

            // Lists the identity columns of tableName. Making the name the primary key lets
            // Rows.Find test each column by name.
            DataSet dr = Sql.ExcuteReader(new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (dr != null && dr.Tables.Count > 0 && dr.Tables[0].Rows.Count > 0)
                dr.Tables[0].PrimaryKey = new DataColumn[] { dr.Tables[0].Columns[0] };

            foreach (DataColumn col in columns)
            {
                if (dr != null && dr.Tables.Count > 0 && dr.Tables[0].Rows.Count > 0 && dr.Tables[0].Rows.Find(col.ColumnName) != null)
                    continue;

                if (col.ColumnName == "No")
                    continue;

                if (col.ColumnName.EndsWith("html"))
                    continue;

                c1 += "," + col.ColumnName;
                c2 += "," + col.ColumnName + "=" + GetSqlValue(col.DataType, row[col.ColumnName]);
            }
            return string.Format("\nUPDATE {0} SET {1}",
                tableName, c2.Substring(1));
        }

        /// <summary>
        /// Returns one INSERT statement as text for a row and writes the row's A/B/T columns at
        /// once through InsertColumnValue. The schema and identity lookups run on every call, which
        /// means once per row. At least one column must pass the filters, because Substring(1) on
        /// an empty list throws.
        /// </summary>
        static string GetInsertCommandString(string tableName, DataColumnCollection columns, DataRow row, string mau, string ma_so)
        {
            string c1, c2;
            c1 = c2 = "";
            SqlCommand sqlCommand = new SqlCommand();

            // Columns that are not in the target table's field list are left out of the INSERT.
            var tableColumnName = Sql.Schema.GetFieldList(tableName);

            DataSet dr = Sql.ExcuteReader(new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = '" + tableName + "'"));
            if (dr != null && dr.Tables.Count > 0 && dr.Tables[0].Rows.Count > 0)
                dr.Tables[0].PrimaryKey = new DataColumn[] { dr.Tables[0].Columns[0] };

            foreach (DataColumn col in columns)
            {
                if (dr != null && dr.Tables.Count > 0 && dr.Tables[0].Rows.Count > 0 && dr.Tables[0].Rows.Find(col.ColumnName) != null)
                    continue;

                if (col.ColumnName == "No")
                    continue;

                if (col.ColumnName.EndsWith("html"))
                    continue;

                // Columns beginning with A, B or T bypass the field-list check and are stored as
                // separate name/value rows instead.
                if (col.ColumnName.StartsWith("A"))
                    InsertColumnValue(mau, ma_so, col, row);
                else if (col.ColumnName.StartsWith("B"))
                    InsertColumnValue(mau, ma_so, col, row);
                else if (col.ColumnName.StartsWith("T"))
                    InsertColumnValue(mau, ma_so, col, row);
                else
                {
                    if (tableColumnName.Any(x => x == col.ColumnName) == false)
                        continue;
                    c1 += "," + col.ColumnName;
                    c2 += "," + GetSqlValue(col.DataType, row[col.ColumnName]);
                }
            }
            return string.Format("\nINSERT INTO {0} ({1}) VALUES ({2})",
                tableName, c1.Substring(1), c2.Substring(1));
        }

        /// <summary>
        /// Runs one parameterised insert per column right away. column_value gets GetSqlValue's
        /// literal text, such as N'abc' with the quotes, or the word NULL.
        /// </summary>
        static void InsertColumnValue(string mau, string ma_so, DataColumn col, DataRow row)
        {
            var sqlCommand = new SqlCommand("Insert into TT99GLTCTMMau2(mau,ma_so,column_name,column_value) values(@mau,@ma_so,@column_name,@column_value)");
            sqlCommand.Parameters.AddWithValue("@mau", mau);
            sqlCommand.Parameters.AddWithValue("@ma_so", ma_so);
            sqlCommand.Parameters.AddWithValue("@column_name", col.ColumnName);
            sqlCommand.Parameters.AddWithValue("@column_value", GetSqlValue(col.DataType, row[col.ColumnName]));
            Sql.ExcuteNonQuery(sqlCommand);
        }

        /// <summary>
        /// Formats a value as a SQL literal. Null or DBNull gives NULL. A date gives the month
        /// abbreviation, day and year in quotes, using en-US culture. Strings are wrapped as N'...'
        /// with single quotes doubled, so it's becomes N'it''s'.
        /// </summary>
        static string GetSqlValue(Type colType, object value)
        {
            if (value == null || value is DBNull)
                return "NULL";
            else if (colType == typeof(DateTime))
                return "'" + ((DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";
            else if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
            {
                // A boxed int or double must be unboxed as its own type before converting to
                // decimal, because unboxing it straight to decimal throws.
                var a = colType == typeof(int) ? (decimal)(int)value : colType == typeof(double) ? (decimal)(double)value : (decimal)value;
                // Formatting with en-US culture keeps "." as the decimal separator whatever the
                // machine culture is, so 1234.5 is written as 1234.5.
                var b = a.ToString(StartUp.enusCulture).Trim();
                if (b == "")
                    b = "0";
                return b;
            }
            else
                return "N'" + value.ToString().Replace("'", "''") + "'";
        }
        /// <summary>
        /// Renames the selected template by writing the text into both description columns. Save
        /// then rewrites the header and details under the same stt.
        /// </summary>
        void OnSua(object sender, RoutedEventArgs e)
        {
            if (txtMau.Text.Trim() == "")
            {
                ExMessageBox.Show(12, "Chưa nhập tên tệp!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }

            var colName = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
            var name = txtMau.Text.Trim();

            // Nothing is saved unless an item is selected in the list.
            var item = this.lstMau.SelectedItem as DataRowView;
            if (item == null)
                return;

            item["dien_giai"] = txtMau.Text;
            item["dien_giai2"] = txtMau.Text;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.lstMau.SelectedItem = item;
            }), System.Windows.Threading.DispatcherPriority.Background);
            Save(item.Row);
            Close();
        }
    }
}

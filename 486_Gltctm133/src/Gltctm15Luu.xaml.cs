/*
 * Lists, saves, renames and deletes report templates. The list is read from TT133GltctmBak. Saving
 * writes the template's header row there and copies the rows of each DataSource table that has a
 * kind column into the table named by tableName and into TT133GLTCTMMau2, all keyed by the
 * template's stt. FormType decides whether btnNhan, btnSua or btnXoa is shown. The chosen handler
 * calls Save, which deletes the old rows for that stt before inserting new ones, or deletes them
 * outright, and then closes the window. DataSource must be set before a save runs.
 */
using JalroTra;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;

namespace Gltctm133
{
    public partial class Gltctm15Luu : Form
    {
        /// <summary>
        /// Holds the template list loaded from TT133GltctmBak. Its first table backs lstMau, so
        /// rows added or deleted here show up in the list at once.
        /// </summary>
        DataSet ds = null;
        /// <summary>
        /// Target of the generated INSERT text. It is also matched by name against
        /// sys.identity_columns, so it must be the bare table name.
        /// </summary>
        string tableName = "TT133gltctmMau";

        public Gltctm15Luu()
        {
            InitializeComponent();

            // Runs before the button setup so lstMau already has items when FormType is assigned
            // later and selects the first one.
            LoadReportTemplate();

            btn3Cmd.btnXoa.Visibility = System.Windows.Visibility.Collapsed;
            btn3Cmd.btnSua.Visibility = System.Windows.Visibility.Collapsed;

            // Deferred to Background priority so it runs after the caller has set FormType, which
            // is normally assigned after construction. The focus then matches the final mode.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (FormType != "Xoa")
                        txtMau.Focus();
                    else
                        lstMau.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The tables Save copies from. Only tables with a kind column are used, and UploadData
        /// also needs page, mau and ma_so columns in them.
        /// </summary>
        public DataSet DataSource { get; set; }

        private void LoadReportTemplate()
        {
            // Rows with an empty stt are left out, which matches Save and OnXoa, since both skip
            // any row whose stt is blank.
            string cmd1 = "SELECT * FROM TT133GltctmBak WHERE stt != ''";
            ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(cmd1));

            // If the reader returns no table, lstMau stays unbound. OnNhan still reads
            // ds.Tables[0], so that case is not handled there.
            if (ds.Tables.Count == 0) return;
            lstMau.ItemsSource = ds.Tables[0].DefaultView;
            // M_LAN "V" selects dien_giai and any other value selects dien_giai2. The same choice
            // is repeated in GlstMau_SelectionChanged and OnNhan, so the three must stay in step.
            lstMau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
        }

        private string _formtype = "Luu";
        /// <summary>
        /// The default "Luu" leaves btnNhan as the only visible action, because the constructor
        /// hides btnXoa and btnSua. Any value other than "Xoa" or "Sua" changes no buttons.
        /// </summary>
        public string FormType
        {
            get
            {
                return _formtype;
            }
            set
            {
                _formtype = value;

                switch (_formtype)
                {
                    // txtMau is made read-only here because in this mode it only mirrors the
                    // selected row, which OnXoa then reads through its DataContext.
                    case "Xoa":
                        btn3Cmd.btnXoa.Visibility = System.Windows.Visibility.Visible;
                        btn3Cmd.btnSua.Visibility = System.Windows.Visibility.Collapsed;
                        btn3Cmd.btnNhan.Visibility = System.Windows.Visibility.Collapsed;
                        txtMau.IsReadOnly = true;

                        // Selecting index 0 raises GlstMau_SelectionChanged, which fills txtMau
                        // and sets its DataContext to that row.
                        if (lstMau.Items.Count > 0)
                            lstMau.SelectedIndex = 0;
                        break;
                    case "Sua":
                        btn3Cmd.btnSua.Visibility = System.Windows.Visibility.Visible;
                        btn3Cmd.btnXoa.Visibility = System.Windows.Visibility.Collapsed;
                        btn3Cmd.btnNhan.Visibility = System.Windows.Visibility.Collapsed;

                        if (lstMau.Items.Count > 0)
                            lstMau.SelectedIndex = 0;
                        break;
                }
            }
        }

        private void GlstMau_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox).SelectedItem == null) return;

            DataRowView ir = (sender as ListBox).SelectedItem as DataRowView;
            txtMau.DataContext = ir;
            // Setting DataContext to the row is what lets OnXoa find the row to delete later.
            txtMau.Text = ir[StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2"].ToString();
        }

        /// <summary>
        /// If the typed name matches an existing row, that row is overwritten after confirmation
        /// and keeps its stt. Otherwise a new row with the next stt is created. Either way Save
        /// writes it and the window closes.
        /// </summary>
        private void OnNhan(object sender, RoutedEventArgs e)
        {
            if (txtMau.Text.Trim() == "")
            {
                ExMessageBox.Show(12, StartupBase.SysObj, "Chưa nhập tên tệp!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }

            string colName = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
            string name = txtMau.Text.Trim();
            DataRow r = null, item = null;
            // Compares against the current language column only and skips deleted rows. Any stops
            // at the first match, and r captures that row. A row whose lookup throws counts as no
            // match.
            if (ds.Tables[0].AsEnumerable().Any(x =>
                {
                    if (x.RowState != DataRowState.Deleted)
                        try
                        {
                            if (x[colName].ToString() == name)
                            {
                                r = x;
                                return true;
                            }
                        }
                        catch (Exception)
                        { }

                    return false;
                }))
            {
                item = r;
                if (ExMessageBox.Show(23, StartupBase.SysObj, "Có số liệu cũ. Có muốn ghi đè lên không?", "",
                     MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            }
            if (item == null)
            {
                // A new row always gets the typed text in both dien_giai and dien_giai2, whatever
                // the language.
                item = ds.Tables[0].DefaultView.AddNew().Row;
                // MAX over stt. If the result is null or DBNull, "1" is used instead. If TryParse
                // fails, stt is 0, so the code below yields 1.
                object obj = ds.Tables[0].Compute("MAX(stt)", "");
                if (obj == null || obj == DBNull.Value) obj = "1";
                int stt = 1;
                int.TryParse(obj.ToString(), out stt);
                stt++;
                // Next number, zero-padded to ten digits. Example: a MAX of "0000000004" parses to
                // 4, is incremented to 5 and is stored as "0000000005".
                item["stt"] = stt.ToString("0000000000");
                item["dien_giai"] = txtMau.Text;
                item["dien_giai2"] = txtMau.Text;

                Dispatcher.BeginInvoke(new Action(()=> lstMau.SelectedItem = item), System.Windows.Threading.DispatcherPriority.Background);
            }

            Save(item);
            this.Close();
        }

        private void OnSua(object sender, RoutedEventArgs e)
        {
            if (txtMau.Text.Trim() == "")
            {
                ExMessageBox.Show(12, StartupBase.SysObj, "Chưa nhập tên tệp!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }

            // Renames the selected row in place, so it keeps its stt. Save then replaces its data
            // under that same key.
            DataRowView item = lstMau.SelectedItem as DataRowView;
            if (item == null) return;
            item["dien_giai"] = txtMau.Text;
            item["dien_giai2"] = txtMau.Text;

            Dispatcher.BeginInvoke(new Action(() => lstMau.SelectedItem = item), System.Windows.Threading.DispatcherPriority.Background);

            Save(item.Row);
            this.Close();
            
        }

        private void OnHuy(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The row is taken from txtMau.DataContext, which only GlstMau_SelectionChanged sets. With
        /// nothing selected, the method does nothing.
        /// </summary>
        private void OnXoa(object sender, RoutedEventArgs e)
        {
            DataRowView ir = null;
            if (txtMau.DataContext != null)
                ir = txtMau.DataContext as DataRowView;
            if (ir == null) return;
            if (ExMessageBox.Show(13, StartupBase.SysObj, "Có chắc chắn xóa không?", "",
                 MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            string stt = ir["stt"].ToString().Trim();
            if (stt == "") return;

            // Removes the header row and the rows in tableName for this stt. Rows in
            // TT133GLTCTMMau2 are not touched here.
            SqlCommand cmd = new SqlCommand("DELETE TT133GltctmBak WHERE stt = @stt");
            cmd.Parameters.AddWithValue("@stt", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);
            cmd = new SqlCommand(string.Format("DELETE {0} WHERE mau = @mau", tableName));
            cmd.Parameters.AddWithValue("@mau", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            // The index is saved before Delete so the selection can move to the neighbouring row.
            // If the last row was removed, it steps back by one.
            int index = lstMau.SelectedIndex;
            ir.Delete();
            if (lstMau.Items.Count > 0)
            {
                if (index >= lstMau.Items.Count) index--;
                if (index >= 0)
                    Dispatcher.BeginInvoke(new Action(() => lstMau.SelectedIndex = index), System.Windows.Threading.DispatcherPriority.Background);
            }        
            this.Close();
        }

        /// <summary>
        /// Rewrites one template under the row's stt. The old header and its TT133GLTCTMMau2 and
        /// tableName rows are deleted first, then the header is inserted again and the DataSource
        /// rows are copied. A blank stt writes nothing.
        /// </summary>
        private void Save(DataRow item)
        {
            string stt = item["stt"].ToString().Trim();
            if (stt == "") return;

            SqlCommand cmd = new SqlCommand("DELETE TT133GltctmBak WHERE stt = @stt");
            cmd.Parameters.AddWithValue("@stt", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            cmd = new SqlCommand("delete TT133GLTCTMMau2 where mau = @mau");
            cmd.Parameters.AddWithValue("@mau", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            // The header is written from the in-memory row, so a rename done in OnSua reaches the
            // database here.
            string col = "INSERT INTO TT133GltctmBak(stt, dien_giai, dien_giai2) VALUES(@stt, @dien_giai, @dien_giai2)";
            cmd = new SqlCommand(col);
            cmd.Parameters.AddWithValue("@stt", stt);
            cmd.Parameters.AddWithValue("@dien_giai", item["dien_giai"].ToString());
            cmd.Parameters.AddWithValue("@dien_giai2", item["dien_giai2"].ToString());
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            cmd = new SqlCommand(string.Format("DELETE {0} WHERE mau = @mau", tableName));
            cmd.Parameters.AddWithValue("@mau", stt);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            // Each qualifying table is sent separately as a copy, so UploadData's changes to mau
            // and chi_tieu never reach DataSource.
            foreach (DataTable t in DataSource.Tables)
            {
                if (!t.Columns.Contains("kind")) continue;
                DataRow[] arr = null;
                // For these table names only rows with hien_chi_tiet = 0 are kept. All other
                // tables keep every row. A table with no matching rows is skipped.
                if (t.TableName == "KQHDKD" || t.TableName == "PTNB" || t.TableName == "DTTC" || t.TableName == "DTCP"
                    || t.TableName == "KQHDKD_3" || t.TableName == "NOTTT")
                    arr = t.Select("hien_chi_tiet = 0");
                else arr = t.Select("1=1");
                if (arr == null || !arr.Any())
                    continue;
                UploadData(stt, arr.CopyToDataTable());
            }
        }

        /// <summary>
        /// The page value is read from the first row only and applies to the whole table. An empty
        /// table or one without a page column is ignored.
        /// </summary>
        private void UploadData(string stt, DataTable data)
        {
            if (data == null || !data.Columns.Contains("page")) return;
            if (data.Rows.Count == 0) return;
            string page = data.Rows[0]["page"].ToString().Trim();
            string str = "";
            DataRow row;
            int bacct = 0;
            // Only for these page values is the prefix stripped from chi_tieu and chi_tieu2.
            string[] pages = new string[] { "CHUNG", "QUY_2", "TIENCK", "DGTC", "VONCSH" };
            for (int i = 0; i < data.Rows.Count; i++)
            {
                row = data.Rows[i];
                row["mau"] = stt;
                if (pages.Contains(page))
                {
                    bacct = 1;
                    // A null bac_ct counts as level 1. A non-null value must be boxed as decimal,
                    // or the cast throws.
                    if (!(row["bac_ct"] == DBNull.Value))
                        bacct = (int)(decimal)row["bac_ct"];
                    if (bacct > 1)
                    {
                        // Removes three leading characters per level above 1. Example: bac_ct 3
                        // removes the first 6 characters.
                        row["chi_tieu"] = row["chi_tieu"].ToString().Substring((bacct - 1) * 3);
                        row["chi_tieu2"] = row["chi_tieu2"].ToString().Substring((bacct - 1) * 3);
                    }
                }

                string ma_so = row["ma_so"].ToString();
                string my_mau = row["mau"].ToString();
                str += GetInsertCommandString(tableName, data.Columns, row, my_mau, ma_so);

                // The first batch is sent after row 0 alone, and after that every 9 rows (i = 9,
                // 18 and so on). Whatever is left over is sent after the loop.
                if (i % 9 == 0)
                {
                    StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(str));
                    str = "";
                }
            }

            if (str != "")
            {
                System.Diagnostics.Debug.WriteLine(str);
                StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(str));
            }
        }

        /// <summary>
        /// Writes one name/value pair per call, outside the batched text. A null mau or ma_so
        /// becomes DBNull.
        /// </summary>
        private static void InsertColumnValue(string mau, string ma_so, string columnName, string columnValue)
        {
            SqlCommand cmd = new SqlCommand("Insert into TT133GLTCTMMau2(mau,ma_so,column_name,column_value) values(@mau,@ma_so,@column_name,@column_value)");
            cmd.Parameters.AddWithValue("@mau", (object)mau ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ma_so", (object)ma_so ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@column_name", columnName);
            cmd.Parameters.AddWithValue("@column_value", columnValue);
            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Builds one INSERT for tableName. Columns are routed in this order: identity columns,
        /// "No" and columns ending in "html" are skipped; columns starting with A, B or T are
        /// written at once into TT133GLTCTMMau2; all others go into the returned statement.
        /// </summary>
        private static string GetInsertCommandString(string tableName, DataColumnCollection columns, DataRow row, string mau, string ma_so)
        {
            string colNameStr = "", colValueStr = "";
            colNameStr = colValueStr = "";

            // This lookup runs once for every row passed in. A primary key on the result lets
            // Rows.Find test each column name.
            SqlCommand idCmd = new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = @name");
            idCmd.Parameters.AddWithValue("@name", tableName);
            var dsID = StartupBase.SysObj.ExcuteReader(idCmd);
            if (dsID != null && dsID.Tables.Count > 0 && dsID.Tables[0].Rows.Count > 0)
                dsID.Tables[0].PrimaryKey = new DataColumn[] { dsID.Tables[0].Columns[0] };

            foreach (DataColumn column in columns)
            {
                if (dsID != null && dsID.Tables.Count > 0 && dsID.Tables[0].Rows.Count > 0)
                    if (dsID.Tables[0].Rows.Find(column.ColumnName) != null)
                        continue;

                if (column.ColumnName == "No")
                    continue;

                if (column.ColumnName.EndsWith("html"))
                    continue; // Bỏ qua các cột HTML

                if (column.ColumnName.StartsWith("A"))
                    InsertColumnValue(mau, ma_so, column.ColumnName, GetSqlValue(column.DataType, row[column.ColumnName]));
                else if (column.ColumnName.StartsWith("B"))
                    InsertColumnValue(mau, ma_so, column.ColumnName, GetSqlValue(column.DataType, row[column.ColumnName]));
                else if (column.ColumnName.StartsWith("T"))
                    InsertColumnValue(mau, ma_so, column.ColumnName, GetSqlValue(column.DataType, row[column.ColumnName]));
                else
                {
                    // Every part starts with a comma, and Substring(1) below removes the first
                    // one.
                    colNameStr += "," + column.ColumnName;
                    colValueStr += "," + GetSqlValue(column.DataType, row[column.ColumnName]);
                }
            }

            return string.Format("\nINSERT INTO {0} ({1}) VALUES ({2})", tableName, colNameStr.Substring(1), colValueStr.Substring(1));
        }

        private static string GetSqlValue(Type colType, object value)
        {
            // Returns SQL literal text. Null and DBNull become NULL, DateTime becomes a quoted
            // date in "MMM dd yyyy" form, and numbers become invariant-style decimals.
            if (value == null || value is System.DBNull) return "NULL";

            else if (colType == typeof(DateTime))
                return "'" + ((DateTime)value).ToString("MMM dd yyyy", StartUp.enusCulture) + "'";

            else if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
            {
                decimal val;
                // int is unboxed directly and double goes through Convert.ToDecimal. The en-US
                // culture keeps '.' as the decimal separator. Example: 1234.5 becomes "1234.5".
                if (colType == typeof(int)) val = (int)value; else val = Convert.ToDecimal(value);
                string str = val.ToString(StartUp.enusCulture).Trim();
                if (str == "") str = "0";
                // Any other type becomes an N'' literal with each single quote doubled. Example:
                // O'Hara becomes N'O''Hara'.
                return str;
            }
            else return "N'" + value.ToString().Replace("'", "''") + "'";   // String
        }
    }
}

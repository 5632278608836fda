/*
 * Translates browse definition strings and titles into English captions using the
 * languagedictionary table, either for one string in this window or in bulk across several
 * database tables. On Loaded the window opens the shared SqlConnection and caches the whole
 * dictionary, which GetECaption and GetTitleECaption then query in memory, so every translation
 * method depends on that load having run. A browse string is split into segments by '|', fields by
 * ';' and properties by ':', and the 'h=' and 's=' properties are replaced with their dictionary
 * matches. The bulk sync methods read rows, translate each value, write it back keyed by the first
 * column and collect untranslated entries for FrmTransStrBrowseResult.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ToolEditCommand
{
    /// <summary>
    /// Interaction logic for FrmTransStrBrowse.xaml
    /// </summary>
    public partial class FrmTransStrBrowse : Window
    {
        /// <summary>
        /// Cached copy of the languagedictionary table, filled on Loaded; its first table must hold
        /// vcaption and ecaption columns for the caption lookups.
        /// </summary>
        private DataSet dsLanguageDictionary;

        /// <summary>
        /// One connection shared by every query and update; it is opened on Loaded and reopened by
        /// ExecuteDataSet or ExecuteNonQuery whenever it is found closed.
        /// </summary>
        private SqlConnection sqlConnection = new SqlConnection();
        private SqlCommand cmd = new SqlCommand();
        public string strConnectionString = "";
        /// <summary>
        /// When true, Loaded translates every segment at once instead of letting the user pick a
        /// single segment from the combo.
        /// </summary>
        private bool g_IsQuickTrans = false;

        public FrmTransStrBrowse()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the connection string, the source browse text shown in txtEbrowse and the
        /// quick-translate flag; the database is not touched until Loaded.
        /// </summary>
        public FrmTransStrBrowse(string M_Connection_String, string EBrowse, bool IsQuickTrans)
        {
            InitializeComponent();
            strConnectionString = M_Connection_String;
            txtEbrowse.Text = EBrowse;
            g_IsQuickTrans = IsQuickTrans;
        }

        private void frmTransStrBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            GetConnectInfo();
            // The whole dictionary is loaded once here, so later lookups run against this
            // in-memory copy and do not see dictionary changes made after the window opened.
            dsLanguageDictionary = ExecuteDataSet("Select * From languagedictionary");
            if(g_IsQuickTrans)
            {
                // Each '|' segment is translated on its own and rejoined with the same separator,
                // so the segment count and order are unchanged.
                string[] strBrowses = txtEbrowse.Text.Split('|');
                for (int i = 0; i < strBrowses.Length; i++)
                {
                    strBrowses[i] = TransStringBrowse(strBrowses[i]);
                }
                txtTranEbrowse.Text = string.Join("|", strBrowses);
            }
            else
            {
                txtTranEbrowse.Text = txtEbrowse.Text;
                // In manual mode the translated box starts as a copy of the source, and selecting
                // item 0 raises SelectionChanged, which fills the field grid for the first
                // segment.
                LoadItemCombo(txtEbrowse.Text);
                cboStringItem.SelectedValue = 0;
            }
        }

        /// <summary>
        /// Assigns the stored connection string and opens the connection, so it expects the
        /// connection to be closed when called.
        /// </summary>
        public void GetConnectInfo()
        {
            //khoi tao bien ket noi csdl
            sqlConnection.ConnectionString = strConnectionString;
            sqlConnection.Open();
        }

        /// <summary>
        /// Shows the fields of the whole source text in the source grid without first splitting it
        /// into '|' segments.
        /// </summary>
        public void LoadStringBrowse()
        {
            DataTable dt = SplitStringBrowse(txtEbrowse.Text);
            grdBrowse.DataSource = dt.DefaultView;
        }

        /// <summary>
        /// Fills the combo with the segment indexes 0..n-1; for example "a|b|c" gives items 0, 1
        /// and 2, and an empty string still gives the single item 0.
        /// </summary>
        public void LoadItemCombo(string s)
        {
            string[] strBrowse = s.Split('|');
            cboStringItem.Items.Clear();
            for(int i = 0; i < strBrowse.Length; i++)
            {
                cboStringItem.Items.Add(i);
            }
        }

        /// <summary>
        /// Runs one or more SELECT statements on the shared connection, and the adapter adds one
        /// DataTable per result set in order. Errors are shown in a message box and the DataSet is
        /// returned as far as it was filled, possibly with no tables.
        /// </summary>
        public DataSet ExecuteDataSet(string strCommand)
        {
            DataSet dataSet = new DataSet();
            try
            {
                if (sqlConnection == null)//neu chua khoi tao ket noi
                {
                    sqlConnection = new SqlConnection();
                    GetConnectInfo();
                }
                else if (sqlConnection.State == ConnectionState.Closed)
                {
                    //mo ket noi neu trang thai ket noi la dong
                    sqlConnection.Open();
                }
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(strCommand, sqlConnection);
                sqlDataAdapter.Fill(dataSet);

            }
            catch (Exception ex)
            {
                MessageBox.Show("ExecuteDataSet(): " + ex.ToString());
            }
            return dataSet;
        }

        /// <summary>
        /// Binds the given command to the shared connection and runs it. Unlike ExecuteDataSet it
        /// catches nothing, so failures reach the caller's handler.
        /// </summary>
        public void ExecuteNonQuery(SqlCommand cmd)
        {
            if (sqlConnection == null)//neu chua khoi tao ket noi
            {
                sqlConnection = new SqlConnection();
                GetConnectInfo();

            }
            else if (sqlConnection.State == ConnectionState.Closed)
            {
                //mo ket noi neu trang thai ket noi la dong
                sqlConnection.Open();
            }

            cmd.Connection = sqlConnection;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Turns one segment into a Field/Header table with one row per ';' field. Example:
        /// "code:w=80:h=Code;name:h=Name" gives ("code:h=Code", "Code") and ("name:h=Name",
        /// "Name"); a field without a header gives a row of two empty strings, so row positions
        /// still match field positions.
        /// </summary>
        public DataTable SplitStringBrowse(string strBrowse)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Field", typeof(string));
            dt.Columns.Add("Header", typeof(string));

            string[] fields = strBrowse.Split(';');
            string[] properties;
            string strHeader = "";
            string strNewField = "";
            foreach (string s in fields)
            {
                strHeader = "";
                strNewField = "";
                properties = s.Split(':');
                // Takes the first property whose lowercase text contains "h="; the Substring below
                // assumes that property begins with those two characters.
                strHeader = properties.Where(x => x.ToLower().Contains("h=")).FirstOrDefault();
                if (strHeader != null && strHeader.Trim().Length > 0)
                {
                    strHeader = strHeader.Substring(2, strHeader.Length - 2).Trim();
                    // The rebuilt field keeps only the first property, the field name, plus the
                    // header; any other properties are left out of this display value.
                    strNewField = properties[0] + ":h=" + strHeader;
                }
                else
                {
                    strHeader = "";
                    strNewField = "";
                }
                dt.Rows.Add(new string[] { strNewField, strHeader });
            }
            // Returns a standalone copy of the table made through its default view.
            dt = dt.DefaultView.ToTable(false);
            return dt;
        }

        /// <summary>
        /// Translates the 'h=' and 's=' properties of each ';' field through GetECaption and
        /// rejoins the fields. Example: with a dictionary row vcaption "X", ecaption "Name", the
        /// field "ten:h=X" becomes "ten:h=Name"; fields with no match stay as they were.
        /// </summary>
        public string TransStringBrowse(string strBrowse)
        {
            string[] fields = strBrowse.Split(';');
            int i = 0;
            string[] properties;
            string strHeader = "";
            string strNewHeader = "";
            foreach (string s in fields)
            {
                properties = s.Split(':');
                strHeader = properties.Where(x => x.ToLower().Contains("h=")).FirstOrDefault();
                if (!string.IsNullOrEmpty(strHeader) && strHeader.Trim().Length > 0)
                {
                    strNewHeader = GetECaption(strHeader);
                    // Replace works on the whole field text, so every occurrence of the original
                    // property text in that field is substituted, not only the property itself.
                    fields[i] = fields[i].Replace(strHeader, strNewHeader);
                }

                // The 's=' property is then handled the same way, on the field as already updated
                // by the header step.
                strHeader = properties.Where(x => x.ToLower().Contains("s=")).FirstOrDefault();
                if (!string.IsNullOrEmpty(strHeader) && strHeader.Trim().Length > 0)
                {
                    strNewHeader = GetECaption(strHeader);
                    fields[i] = fields[i].Replace(strHeader, strNewHeader);
                }

                i++;
            }

            strBrowse = string.Join(";", fields);
            return strBrowse;
        }

        /// <summary>
        /// Same translation as the one-argument overload, used by the bulk sync: blank input is
        /// returned unchanged, and each field without an 'h=' property is logged in dt as
        /// (tablename, key, field). A header with no dictionary match is kept as it is and is not
        /// logged.
        /// </summary>
        public string TransStringBrowse(string strBrowse, string tablename, string key, ref DataTable dt)
        {
            if (!string.IsNullOrEmpty(strBrowse.Trim()))
            {
                string[] fields = strBrowse.Split(';');
                int i = 0;
                string[] properties;
                string strHeader = "";
                string strNewHeader = "";
                foreach (string s in fields)
                {
                    properties = s.Split(':');
                    strHeader = properties.Where(x => x.ToLower().Contains("h=")).FirstOrDefault();
                    if (!string.IsNullOrEmpty(strHeader) && strHeader.Trim().Length > 0)
                    {
                        strNewHeader = GetECaption(strHeader);
                        fields[i] = fields[i].Replace(strHeader, strNewHeader);
                    }
                    else
                    {
                        //ghi nhan truong loi (ko translate)
                        dt.Rows.Add(new string[] { tablename, key, s });
                    }

                    strHeader = properties.Where(x => x.ToLower().Contains("s=")).FirstOrDefault();
                    if (!string.IsNullOrEmpty(strHeader) && strHeader.Trim().Length > 0)
                    {
                        strNewHeader = GetECaption(strHeader);
                        fields[i] = fields[i].Replace(strHeader, strNewHeader);
                    }

                    i++;
                }

                strBrowse = string.Join(";", fields);
            }
            return strBrowse;
        }

        /// <summary>
        /// Translates a whole title in one lookup; when GetTitleECaption returns empty, because
        /// nothing matched or the match is blank, the original text is kept and logged in dt.
        /// </summary>
        public string TransTitleStringBrowse(string strBrowse, string tablename, string key, ref DataTable dt)
        {
            if (!string.IsNullOrEmpty(strBrowse.Trim()))
            {
                string strResult = GetTitleECaption(strBrowse);
                if (!string.IsNullOrEmpty(strResult))
                {
                    strBrowse = strResult;
                }
                else
                {
                    //ghi nhan truong loi (ko translate)
                    dt.Rows.Add(new string[] { tablename, key, strBrowse });
                }
            }
            return strBrowse;
        }

        /// <summary>
        /// Bulk pass over five tables: for every row and every column after the first, each '|'
        /// segment is translated and the joined result is written back using the first column as
        /// key. Every row is written even when its text did not change, and with no transaction an
        /// exception stops the pass with earlier rows already updated.
        /// </summary>
        public void SyncAllStringBrowse()
        {
            DataSet dsCommand = ExecuteDataSet("Select menu_id, Ebrowse1, Ebrowse2 From Command;" +
                                                    " Select ma_dm, field2, full_field2 From dmdm;" +
                                                    "Select ma_bao_cao, ebrowse1 From dmbusinesscenter where user_id is null;" +
                                                    "Select ma_imex, ebrowse1 from dmimex;" +
                                                    "Select ma_imex, ebrowse2 from dmimexct");
            // These names follow the order of the SELECT statements and become both the UPDATE
            // targets and the tablename column of the error log.
            dsCommand.Tables[0].TableName = "command";
            dsCommand.Tables[1].TableName = "dmdm";
            dsCommand.Tables[2].TableName = "dmbusinesscenter";
            dsCommand.Tables[3].TableName = "dmimex";
            dsCommand.Tables[4].TableName = "dmimexct";

            DataTable dtFieldError = new DataTable();
            dtFieldError.TableName = "FieldError";
            dtFieldError.Columns.Add("tablename", typeof(string));
            dtFieldError.Columns.Add("key", typeof(string));
            dtFieldError.Columns.Add("field", typeof(string));
            try
            {
                for (int indexTable = 0; indexTable < dsCommand.Tables.Count; indexTable++)
                {
                    // Column 0 of each table is its key, so translation starts at column 1.
                    for (int indexColumn = 1; indexColumn < dsCommand.Tables[indexTable].Columns.Count; indexColumn++)
                    {
                        for (int indexRow = 0; indexRow < dsCommand.Tables[indexTable].Rows.Count; indexRow++)
                        {
                            string tablename = dsCommand.Tables[indexTable].TableName;
                            string col_name = dsCommand.Tables[indexTable].Columns[indexColumn].ColumnName;
                            string key_name = dsCommand.Tables[indexTable].Columns[0].ColumnName;

                            string oCaption = dsCommand.Tables[indexTable].Rows[indexRow][indexColumn].ToString();
                            // DBNull values become empty strings here, giving one empty segment
                            // that the overload returns unchanged.
                            string[] strBrowses = oCaption.Split('|');

                            for (int i = 0; i < strBrowses.Length; i++)
                            {
                                strBrowses[i] = TransStringBrowse(strBrowses[i], tablename, dsCommand.Tables[indexTable].Rows[indexRow][0].ToString(), ref dtFieldError);
                            }
                            string strBrowse = string.Join("|", strBrowses);

                            SqlCommand cmd = new SqlCommand();
                            cmd.CommandType = CommandType.Text;
                            // Table and column names come from this method's own queries and are
                            // concatenated; only the values go in as parameters. Rows are matched
                            // on the first column alone, so all rows sharing that value receive
                            // the same text.
                            cmd.CommandText = "Update " + tablename + " Set " + col_name + "=@fieldvalue Where " + key_name + "=@keyvalue";
                            cmd.Parameters.Add("@fieldvalue", SqlDbType.NVarChar).Value = strBrowse;
                            cmd.Parameters.Add("@keyvalue", SqlDbType.VarChar).Value = dsCommand.Tables[indexTable].Rows[indexRow][0].ToString();
                            ExecuteNonQuery(cmd);
                        }
                    }
                }

                // Type 0 makes the result window export to the field file name.
                FrmTransStrBrowseResult frmResult = new FrmTransStrBrowseResult(0, dtFieldError);
                frmResult.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("SyncAllStringBrowse() =" + ex.ToString());
            }
        }

        /// <summary>
        /// Resets the English title columns from their source columns, then translates them. The
        /// copy must come first, because the second pass reads caption2 and ten2, and titles with
        /// no match keep the copied source text.
        /// </summary>
        public void SyncAllTitleStringBrowse()
        {
            try
            {
                string sql = "";
                // NULL source titles become empty strings, so the translation pass sees '' rather
                // than NULL.
                sql = @"Update dmdm Set caption2 = IsNull(caption, '');";
                sql = sql + @"Update dmbusinesscenter Set ten2 = IsNull(ten, '');";
                sql = sql + @"Update dmimex Set ten2 = IsNull(ten, '');";
                sql = sql + @"Update dmimexct Set ten2 = IsNull(ten, '');";
                sql = sql + @"Update advfilter3 Set caption2 = IsNull(caption, '') Where available = 1 and showable = 1;";
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                ExecuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Update ten2 = ten error:" + ex.ToString());
            }


            // advfilter3 has no single key column, so the key is a concatenation aliased with its
            // own expression text; that alias becomes key_name, which makes the UPDATE's WHERE
            // compare the same concatenation.
            DataSet dsCommand = ExecuteDataSet("Select ma_dm, caption2 From dmdm;" +
                                                    "Select ma_bao_cao, ten2 From dmbusinesscenter where user_id is null;" +
                                                    "Select ma_imex, ten2 From dmimex;" +
                                                    "Select ma_imex, ten2 From dmimexct;" +
                                                    "select (rtrim(filter_id) + rtrim(table_name) + rtrim(column_id)) as 'rtrim(filter_id) + rtrim(table_name) + rtrim(column_id)', caption2 from advfilter3 where available = 1 and showable = 1");
            dsCommand.Tables[0].TableName = "dmdm";
            dsCommand.Tables[1].TableName = "dmbusinesscenter";
            dsCommand.Tables[2].TableName = "dmimex";
            dsCommand.Tables[3].TableName = "dmimexct";
            dsCommand.Tables[4].TableName = "advfilter3";

            DataTable dtFieldError = new DataTable();
            dtFieldError.TableName = "FieldError";
            dtFieldError.Columns.Add("tablename", typeof(string));
            dtFieldError.Columns.Add("key", typeof(string));
            dtFieldError.Columns.Add("field", typeof(string));
            try
            {
                for (int indexTable = 0; indexTable < dsCommand.Tables.Count; indexTable++)
                {
                    for (int indexColumn = 1; indexColumn < dsCommand.Tables[indexTable].Columns.Count; indexColumn++)
                    {
                        for (int indexRow = 0; indexRow < dsCommand.Tables[indexTable].Rows.Count; indexRow++)
                        {
                            string tablename = dsCommand.Tables[indexTable].TableName;
                            string col_name = dsCommand.Tables[indexTable].Columns[indexColumn].ColumnName;
                            string key_name = dsCommand.Tables[indexTable].Columns[0].ColumnName;

                            string oCaption = dsCommand.Tables[indexTable].Rows[indexRow][indexColumn].ToString();
                            // Each title is translated as one value, without the '|' splitting
                            // used for browse strings.
                            string strCaption = TransTitleStringBrowse(oCaption, tablename, dsCommand.Tables[indexTable].Rows[indexRow][0].ToString(), ref dtFieldError);
                            string strBrowse = strCaption;

                            SqlCommand cmd = new SqlCommand();
                            cmd.CommandType = CommandType.Text;
                            // For advfilter3 the WHERE names the concatenation expression, and the
                            // available/showable filter from the SELECT is not repeated there.
                            cmd.CommandText = "Update " + tablename + " Set " + col_name + "=@fieldvalue Where " + key_name + "=@keyvalue";
                            cmd.Parameters.Add("@fieldvalue", SqlDbType.NVarChar).Value = strBrowse;
                            cmd.Parameters.Add("@keyvalue", SqlDbType.VarChar).Value = dsCommand.Tables[indexTable].Rows[indexRow][0].ToString();
                            ExecuteNonQuery(cmd);
                        }
                    }
                }

                // Type 1 selects the title export file in the result window.
                FrmTransStrBrowseResult frmResult = new FrmTransStrBrowseResult(1, dtFieldError);
                frmResult.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("SyncAllStringBrowse() =" + ex.ToString());
            }
        }

        /// <summary>
        /// Translates one "key=value" property: the text after the first '=' is trimmed and looked
        /// up in vcaption, and the first matching row supplies the English caption. Example: "h=X"
        /// with ecaption "h=Price [M_MA_NT]" becomes "h=Price"; with no match the input comes back
        /// unchanged.
        /// </summary>
        public string GetECaption(string vCaption)
        {
            //english translation
            string strTrans = string.Empty;
            string[] arrbrowse = vCaption.Split('=');
            // Single quotes are doubled so the DataTable.Select expression stays valid; the
            // comparison follows the table's CaseSensitive setting.
            DataRow[] rows = dsLanguageDictionary.Tables[0].Select("vcaption = '" + arrbrowse[1].Trim().Replace("'", "''") + "'");
            if (rows.Length > 0)
            {
                strTrans = rows[0]["ecaption"].ToString().Trim();
                // An ecaption that itself holds '=' contributes only the part between its first
                // and second '=', after which the [M_MA_NT] and [M_MA_NT0] markers are removed.
                if (strTrans.Contains("="))
                {
                    strTrans = strTrans.Split('=')[1];
                    if (strTrans.Trim().Contains("[M_MA_NT]"))
                    {
                        strTrans = strTrans.Replace("[M_MA_NT]", "");
                    }
                    if (strTrans.Trim().Contains("[M_MA_NT0]"))
                    {
                        strTrans = strTrans.Replace("[M_MA_NT0]", "");
                    }
                }
                // The prefix before '=' is kept, so an 's=' property stays an 's=' property.
                return arrbrowse[0] + "=" + strTrans.Trim();
            }
            else
            {
                return vCaption;
            }
        }

        /// <summary>
        /// Like GetECaption but looks up the whole trimmed title and returns only the English text,
        /// or an empty string when no row matches, which TransTitleStringBrowse treats as
        /// untranslated.
        /// </summary>
        public string GetTitleECaption(string vCaption)
        {
            //english translation
            string strTrans = string.Empty;
            DataRow[] rows = dsLanguageDictionary.Tables[0].Select("vcaption = '" + vCaption.Trim().Replace("'", "''") + "'");
            if (rows.Length > 0)
            {
                strTrans = rows[0]["ecaption"].ToString().Trim();
                if (strTrans.Contains("="))
                {
                    strTrans = strTrans.Split('=')[1];
                    if (strTrans.Trim().Contains("[M_MA_NT]"))
                    {
                        strTrans = strTrans.Replace("[M_MA_NT]", "");
                    }
                    if (strTrans.Trim().Contains("[M_MA_NT0]"))
                    {
                        strTrans = strTrans.Replace("[M_MA_NT0]", "");
                    }
                }
                return strTrans.Trim();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Rebuilds the segment combo after the source text is edited, so the index list matches
        /// the new segment count.
        /// </summary>
        private void txtEbrowse_LostFocus(object sender, RoutedEventArgs e)
        {
            LoadItemCombo(txtEbrowse.Text.Trim());
        }

        private void cboStringItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = 0;
            // The count check skips the event raised while the combo is empty after clearing. The
            // translated grid is cleared so it does not keep a result from another segment.
            if (cboStringItem.Items.Count > 0)
            {
                index = Convert.ToInt32(cboStringItem.SelectedValue);
                string strBrowse = txtEbrowse.Text.Split('|')[index];
                DataTable dt = SplitStringBrowse(strBrowse);
                grdBrowse.DataSource = dt.DefaultView;
                grdTransBrowse.DataSource = null;
            }
        }

        /// <summary>
        /// Translates only the selected segment, shows its fields and writes it into the same
        /// position of the translated text.
        /// </summary>
        private void btnTransBrowse_Click(object sender, RoutedEventArgs e)
        {
            int index = 0;
            if (cboStringItem.Items.Count > 0)
            {
                index = Convert.ToInt32(cboStringItem.SelectedValue);
                string strTransBrowse = txtEbrowse.Text.Split('|')[index];
                strTransBrowse = TransStringBrowse(strTransBrowse);
                DataTable dt = SplitStringBrowse(strTransBrowse);
                grdTransBrowse.DataSource = dt.DefaultView;

                string[] oBrowse = txtTranEbrowse.Text.Split('|');
                // Missing positions are filled from the source segments. Example: source "a|b|c",
                // translated "A" and index 2 give ["A","b","c"] before position 2 is replaced.
                if (index >= oBrowse.Length) oBrowse = oBrowse.Concat(txtEbrowse.Text.Split('|').Skip(oBrowse.Length)).ToArray();
                oBrowse[index] = strTransBrowse;
                txtTranEbrowse.Text = string.Join("|", oBrowse);
            }
        }

        private void btnSyncBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Both sync actions write straight to the database, so they run only after the user
            // answers Yes, and No is the default button.
            if (MessageBox.Show("Please backup data. Are you sure?", "Sync string browse (command and dmdm)", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                SyncAllStringBrowse();
                MessageBox.Show("Sync field finish!", "Sync string browse", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void btnSyncTitleBrowse_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Please backup data. Are you sure?", "Sync string browse (command and dmdm)", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                SyncAllTitleStringBrowse();
                MessageBox.Show("Sync title finish!", "Sync string browse", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}

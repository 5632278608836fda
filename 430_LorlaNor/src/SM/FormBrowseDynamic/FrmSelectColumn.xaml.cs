/*
 * Lets the user pick and order the columns of a dynamic browse grid, then turns that choice into
 * SQL fragments and a browse format string. Form_Loaded parses lstColumnUsed into tbUsed. It then
 * reads the procedure's dynamicreportDetail rows to build tbLstCol from the main table's vbrowse
 * or ebrowse list, and binds both grids. The add, delete, move and sub-column handlers change
 * position values in tbUsed and flip isused in tbLstCol, so the two tables have to stay in step.
 * On OK, GenerateString walks tbUsed in position order to fill _select, _join and _vbrowse. F3
 * opens an editor over the detail rows themselves.
 */
using JalroTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using System.Text.RegularExpressions;
using Infragistics.Windows.DataPresenter;
using SmDefine;

namespace LorlaNor.SM.FormBrowseDynamic
{
    /// <summary>
    /// Interaction logic for FrmSelectColumn.xaml
    /// </summary>
    public partial class FrmSelectColumn : Form
    {
        /// <summary>
        /// Columns currently shown, one row per entry: field, header name, full format entry, sort
        /// position, the optional join columns, hasdetail and col_pair. Both grids' handlers and
        /// GenerateString read and write it.
        /// </summary>
        DataTable tbUsed;
        /// <summary>
        /// Columns the main table offers. isused 1 means the field is already in tbUsed, and the
        /// RowFilter set in Form_Loaded hides those rows from the list grid.
        /// </summary>
        DataTable tbLstCol;

        /// <summary>
        /// Input set before the form loads. Entries are separated by ';' and each is
        /// "field:part:part". A part "h=..." gives the header, and a part "j=col|table|key" marks a
        /// joined column. The h and j letters are matched ignoring case.
        /// </summary>
        public string lstColumnUsed = "";
        /// <summary>
        /// Output fields filled by GenerateString when OK succeeds: the select list, the LEFT JOIN
        /// clauses and the rebuilt format string.
        /// </summary>
        public string _select;
        public string _join;
        public string _vbrowse;
        /// <summary>
        /// Becomes true only after OK runs with at least one used column. It stays false on cancel
        /// or on any other close.
        /// </summary>
        public bool isOk = false;

        /// <summary>
        /// Detail rows loaded by the F3 editor. F4 appends rows to it, and the browse grid shows
        /// its DefaultView.
        /// </summary>
        private DataTable _tbdynamicreportDetail = new DataTable();

        public FrmSelectColumn()
        {
            InitializeComponent();

            this.Gridokcancel.Margin = new Thickness(0, 0, 0, -7);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Column order matters, because later code writes by index: dr[2] is format, dr[3]
            // position, dr[4..6] col_join, tab_join and key_join, dr[7] hasdetail.
            tbUsed = new DataTable();
            tbUsed.Columns.Add("field", typeof(string));
            tbUsed.Columns.Add("name", typeof(string));
            tbUsed.Columns.Add("format", typeof(string));
            tbUsed.Columns.Add("position", typeof(int));
            tbUsed.Columns.Add("col_join", typeof(string));
            tbUsed.Columns.Add("tab_join", typeof(string));
            tbUsed.Columns.Add("key_join", typeof(string));
            tbUsed.Columns.Add("hasdetail", typeof(int));
            tbUsed.Columns.Add("col_pair", typeof(string));

            // Same pattern as tbUsed, but here index 4 is isused and index 6 is hasdetail, so
            // dr[4] means different things in the two tables.
            tbLstCol = new DataTable();
            tbLstCol.Columns.Add("field", typeof(string));
            tbLstCol.Columns.Add("name", typeof(string));
            tbLstCol.Columns.Add("format", typeof(string));
            tbLstCol.Columns.Add("position", typeof(int));
            tbLstCol.Columns.Add("isused", typeof(int));
            tbLstCol.Columns.Add("key_join", typeof(string));
            tbLstCol.Columns.Add("hasdetail", typeof(int));
            tbLstCol.Columns.Add("col_pair", typeof(string));

            // Empty entries from doubled or trailing ';' are dropped, so positions follow the kept
            // entries: "a;;b" gives positions 0 and 1.
            String[] strsl = this.lstColumnUsed.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strsl.Length; i++)
            {
                string s = strsl[i];
                String[] strs1 = s.Split(':');
                DataRow dr = tbUsed.NewRow();
                // The whole entry is kept as format so GenerateString can rebuild it later with
                // the edited header.
                dr[2] = s;
                dr[3] = i;

                for (int j = 0; j < strs1.Length; j++)
                {
                    if (j == 0)
                    {
                        dr[0] = strs1[j];
                    }
                    else
                    {
                        String[] strs2 = strs1[j].Split('=');
                        if (strs2.Length == 2)
                        {
                            if (strs2[0].ToLower().Equals("h"))
                            {
                                dr[1] = strs2[1];
                            }
                            else if (strs2[0].ToLower().Equals("j"))
                            {
                                // The J value must have three '|'-separated parts, read as the
                                // column in the main table, the joined table and the key column in
                                // that table.
                                String[] strs3 = strs2[1].Split('|');
                                dr[4] = strs3[0]; //col_join
                                dr[5] = strs3[1]; //tab_join
                                dr[6] = strs3[2]; //key_join

                                // Joined fields arrive prefixed with the join column, and the
                                // first occurrence of "col_" is removed. For example, "cust_name"
                                // with J=cust|customers|id becomes field "name", which
                                // GenerateString prefixes again.
                                Regex reg = new Regex(Regex.Escape(strs3[0].ToString() + "_"));
                                dr[0] = reg.Replace(dr[0].ToString(), "", 1);
                            }
                        }
                    }
                }

                // hasdetail starts at 0 and becomes 1 only when both lookups below agree.
                dr[7] = 0;
                // doi_ma holds ';'-separated names. The four patterns match the field as a middle,
                // first, last or only item, so field "b" matches "a;b;c", "b;c", "a;b" and "b".
                DataRow[] drs2 = SysObj.DmdmInfo.Select("doi_ma LIKE '%;" + dr[0].ToString() + ";%' OR doi_ma LIKE '" + dr[0].ToString() + ";%' OR doi_ma LIKE '%;" + dr[0].ToString() + "' OR doi_ma LIKE '" + dr[0].ToString() + "'");
                if (drs2.Length > 0)
                {
                    // Loads the procedure's detail rows for tables other than the main one. The
                    // column gets hasdetail 1 when one of those tables equals, ignoring case and
                    // outer spaces, the ma_dm of a DmdmInfo row that lists the field. This query
                    // runs once per matching column.
                    SqlCommand cmd2 = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure AND ten_bang NOT LIKE @ten_bang");
                    cmd2.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
                    cmd2.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = FormBrowseDynamic.ten_bang ?? "";
                    DataTable tb2 = Sql.ExcuteReader(cmd2).Tables[0];
                    if (tb2.Rows.Count > 0)
                    {
                        foreach (DataRow drow in tb2.Rows)
                        {
                            foreach (DataRow _dr in drs2)
                            {
                                if (drow["ten_bang"].ToString().Trim().ToUpper().Equals(_dr["ma_dm"].ToString().Trim().ToUpper()))
                                    dr[7] = 1;
                            }
                        }
                    }
                }
                tbUsed.Rows.Add(dr);
            }

            // All detail rows of the procedure, main table included. They are used both for the
            // col_pair lookup and for the list of offered columns.
            SqlCommand cmd = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure");
            cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
            DataTable tb = Sql.ExcuteReader(cmd).Tables[0];
            foreach (DataRow _dr in tbUsed.Rows)
            {
                IEnumerable<DataRow> firstQuery = tb.Rows.Cast<DataRow>(); 
                // A used column takes col_pair from the first detail row with the same key_join
                // and a ten_bang equal to its tab_join, ignoring case. Rows without a join read
                // DBNull there, which ToString turns into "", so they match only a detail row
                // whose key_join and ten_bang are both empty.
                DataRow[] drows = firstQuery.Where(x => x["key_join"].ToString().Trim() == _dr["key_join"].ToString().Trim() && x["ten_bang"].ToString().Trim().ToUpper() == _dr["tab_join"].ToString().Trim().ToUpper()).ToArray();
                if (drows.Count() != 0)
                    _dr["col_pair"] = drows[0]["col_pair"];
            }
            //vbrowse
            DataTable dttable = null;

            // The main table's detail row decides which columns can be offered. If none is found,
            // an empty clone is used and the block below is skipped, which leaves both grids
            // unbound.
            DataRow[] rows = tb.Rows.Cast<DataRow>().Where(x => x["ten_bang"].ToString().Trim().ToUpper() == FormBrowseDynamic.ten_bang.ToUpper()).ToArray();
            if (rows.Count() == 0)
                dttable = tb.Clone();
            else
                dttable = rows.CopyToDataTable();

            if (dttable.Rows.Count > 0)
            {
                string[] array = null;
                // M_LAN "V" selects the vbrowse list and any other value selects ebrowse. Only the
                // first matching row is read.
                if (StartupBase.M_LAN == "V")
                    array = dttable.Rows[0]["vbrowse"].ToString().Split(';');
                else
                    array = dttable.Rows[0]["ebrowse"].ToString().Split(';');

                // index gives each offered column its list order, independent of the positions in
                // tbUsed.
                int index = 0;
                for (int i = 0; i < array.Length; i++)
                {
                    string s = array[i];
                    String[] strs1 = s.Split(':');
                    DataRow dr = tbLstCol.NewRow();
                    dr[2] = s;
                    dr[3] = index;
                    index++;

                    for (int j = 0; j < strs1.Length; j++)
                    {
                        if (j == 0)
                        {
                            dr[0] = strs1[j];
                            dr[6] = 0;
                            // Same hasdetail test as for used columns, stored at index 6 in this
                            // table.
                            DataRow[] drs2 = SysObj.DmdmInfo.Select("doi_ma LIKE '%;" + dr[0].ToString() + ";%' OR doi_ma LIKE '" + dr[0].ToString() + ";%' OR doi_ma LIKE '%;" + dr[0].ToString() + "' OR doi_ma LIKE '" + dr[0].ToString() + "'");
                            if (drs2.Length > 0)
                            {
                                SqlCommand cmd2 = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure AND ten_bang NOT LIKE @ten_bang");
                                cmd2.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
                                cmd2.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = FormBrowseDynamic.ten_bang ?? "";
                                DataTable tb2 = Sql.ExcuteReader(cmd2).Tables[0];
                                if (tb2.Rows.Count > 0)
                                {
                                    foreach (DataRow drow in tb2.Rows)
                                    {
                                        foreach (DataRow _dr in drs2)
                                        {
                                            if (drow["ten_bang"].ToString().Trim().ToUpper().Equals(_dr["ma_dm"].ToString().Trim().ToUpper()))
                                            {
                                                dr[6] = 1;
                                            }
                                        }
                                    }
                                }
                            }
                            // LIKE without wildcards matches the trimmed name as a whole. A hit
                            // marks the column as used, so the filter hides it from the list.
                            if (tbUsed.Select("field LIKE '" + strs1[j].Trim() + "'").Count() == 0)
                                dr[4] = 0;
                            else
                                dr[4] = 1;
                        }
                        else if (dr != null)
                        {
                            // Only h= parts are read from the offered list; any other part
                            // survives only inside format.
                            string[] strs2 = strs1[j].Split('=');
                            if (strs2.Length == 2)
                            {
                                if (strs2[0].ToLower().Equals("h"))
                                {
                                    dr[1] = strs2[1];
                                }
                            }
                        }
                    }
                    if (dr != null)
                        tbLstCol.Rows.Add(dr);
                }

                // Both grids bind to DefaultView objects, so later edits to the tables and to
                // isused show up without rebinding.
                GrdColUsed.DataSource = tbUsed.DefaultView;

                // Rows set to isused 1 by btnAdd drop out of the list grid, and the reset to 0 in
                // btnDelete brings them back.
                tbLstCol.DefaultView.RowFilter = ("isused = 0");
                GrdListCol.DataSource = tbLstCol.DefaultView;
            }
        }

        /// <summary>
        /// Builds the three strings from tbUsed in position order. tbUsed must have at least one
        /// row, because the trailing ";" and ", " are cut with Substring. ConfirmGridView_OnOk
        /// checks this before calling.
        /// </summary>
        public void GenerateString(out string _select, out string _join, out string _vbrowse)
        {
            string s_select = "";
            string s_join = "";
            string s_vbrowse = "";
            DataView dv = tbUsed.DefaultView;
            // Setting Sort on DefaultView also changes the view the used-columns grid is bound to.
            // ToTable then copies the rows in that order.
            dv.Sort = "position asc";
            DataTable dt = dv.ToTable();
            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (DataRow dr in dt.Rows)
            {
                // dict is rebuilt for each row and maps a shown field name to the real column name
                // taken from col_pair.
                dict.Clear();
                #region col_pair
                if (!string.IsNullOrEmpty(dr["col_pair"].ToString().Trim()))
                {
                    // col_pair is a list of "shown:real" pairs separated by ','. Each pair needs a
                    // colon, and keys must be unique because Dictionary.Add is used. For example,
                    // "name:full_name" makes a select of name read full_name.
                    string[] tv = dr["col_pair"].ToString().Trim().Split(',');
                    foreach (string str in tv)
                    {
                        string[] ele = str.Split(':');
                        dict.Add(ele[0], ele[1]);
                    }
                }   
                #endregion
                // Main-table column. Format segments are kept in order with empty ones dropped,
                // and any h= segment is replaced by the current name, so a header edited in the
                // grid wins. Example: format "qty:80:H=Old" with name "Quantity" gives
                // "qty:80:h=Quantity;".
                if (string.IsNullOrEmpty(dr["col_join"].ToString()))
                {
                    String _str = dr["format"].ToString();
                    string[] strs = _str.Split(':');
                    _str = "";
                    foreach (string s in strs)
                    {
                        string s1 = s;
                        if (!string.IsNullOrEmpty(s1))
                            if (!s1.ToLower().StartsWith("h="))
                            {
                                _str = _str + ":" + s1;
                            }
                            else
                            {
                                _str = _str + ":h=" + dr["name"].ToString();
                            }
                    }
                    // Substring(1) removes the leading ':' that the loop puts before the first
                    // segment.
                    s_vbrowse = s_vbrowse + _str.Substring(1) + ";";

                    // The main table is aliased "a". A col_pair entry for the field swaps in the
                    // real column name.
                    if (dict.ContainsKey(dr["field"].ToString()))
                        s_select = s_select + "a." + dict[dr["field"].ToString()] + ", ";
                    else
                        s_select = s_select + "a." + dr["field"].ToString() + ", ";
                }
                else
                {
                    // Joined column. The text before the first ':' (the prefixed field) is
                    // dropped, J= parts are removed and h= is rewritten. A fresh J= part and the
                    // prefixed field are then put back in front.
                    String _str = dr["format"].ToString();
                    _str = _str.Substring(_str.IndexOf(':'));
                    string[] strs = _str.Split(':');
                    _str = "";
                    foreach (string s in strs)
                    {
                        string s1 = s;
                        if (!string.IsNullOrEmpty(s1))
                            if (!s1.ToLower().StartsWith("j=") && !s1.ToLower().StartsWith("h="))
                            {
                                _str = _str + ":" + s1;
                            }
                            else if (s1.ToLower().StartsWith("h="))
                            {
                                _str = _str + ":h=" + dr["name"].ToString();
                            }
                    }
                    _str = ":J=" + dr["col_join"].ToString() + "|" + dr["tab_join"].ToString() + "|" + dr["key_join"].ToString() + _str;
                    // Example: field "name", col_join "cust", tab_join "customers", key_join "id",
                    // format "cust_name:150:H=Name:J=cust|customers|id" and name "Customer" give
                    // "cust_name:J=cust|customers|id:150:h=Customer;".
                    s_vbrowse = s_vbrowse + dr["col_join"].ToString() + "_" + dr["field"].ToString() + _str + ";";

                    // The joined table is aliased "table_col", so two joins to one table through
                    // different columns get distinct aliases. The output is named "col_field" to
                    // match the vbrowse entry, for example "customers_cust.name as cust_name".
                    if (dict.ContainsKey(dr["field"].ToString()))
                        s_select = s_select + dr["tab_join"].ToString() + "_" + dr["col_join"].ToString() + "." + dict[dr["field"].ToString()] + " as " + dr["col_join"].ToString() + "_" + dr["field"].ToString() + ", ";
                    else
                        s_select = s_select + dr["tab_join"].ToString() + "_" + dr["col_join"].ToString() + "." + dr["field"].ToString() + " as " + dr["col_join"].ToString() + "_" + dr["field"].ToString() + ", ";

                    // Example: " LEFT JOIN customers customers_cust ON customers_cust.id =
                    // a.cust". If col_pair maps the key, the mapped column is used on the joined
                    // side instead.
                    string s_join1 = " LEFT JOIN " + dr["tab_join"].ToString() + " " + dr["tab_join"].ToString() + "_" + dr["col_join"].ToString() + " ON "
                                    + dr["tab_join"].ToString() + "_" + dr["col_join"].ToString() + "." + dr["key_join"].ToString().Trim()
                                    + " = a." + dr["col_join"].ToString().Trim();
                    if (dict.ContainsKey(dr["key_join"].ToString().Trim()))
                    {
                        s_join1 = " LEFT JOIN " + dr["tab_join"].ToString() + " " + dr["tab_join"].ToString() + "_" + dr["col_join"].ToString() + " ON "
                                    + dr["tab_join"].ToString() + "_" + dr["col_join"].ToString() + "." + dict[dr["key_join"].ToString().Trim()]
                                    + " = a." + dr["col_join"].ToString().Trim();
                    }
                    // Several columns from the same join produce the same clause, and it is
                    // appended only once.
                    if (!s_join.Contains(s_join1))
                        s_join = s_join + s_join1;
                }
            }
            _vbrowse = s_vbrowse.Substring(0, s_vbrowse.Length - 1);
            _select = s_select.Substring(0, s_select.Length - 2);
            _join = s_join;
        }

        /// <summary>
        /// Swaps the active row with the nearest row above: rows below its position are sorted
        /// descending, so the first one is the neighbour. Example: with positions 0 and 2 and the
        /// active row at 2, the active row gets 1 and the neighbour gets 2, so they trade places
        /// despite the gap. If no row is above, nothing changes.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null)
            {
                if (GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    DataRowView drv = ((GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView);

                    int _position = Convert.ToInt16(drv["position"]);

                    List<DataRow> lstRow = tbUsed.Select("position <= " + (_position - 1).ToString()).OrderByDescending(t => t.Field<int>("position")).ToList();

                    if (lstRow.Count > 0)
                    {
                        drv["position"] = (_position - 1);
                        lstRow[0]["position"] = _position;
                    }

                    // Re-sorts the grid records after the position change.
                    GrdColUsed.Records.RefreshSort();

                    // Deferred at Background priority so the grid has finished re-sorting. If the
                    // record above the moved row is out of view, the active record is scrolled
                    // into view.
                    GrdColUsed.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(
                    delegate
                    {
                        int index = GrdColUsed.ActiveRecord.Index;
                        if (index - 1 >= 0)
                            index--;
                        if (!(GrdColUsed.GetRecordsInView(false).Contains(GrdColUsed.Records[index])))
                        {
                            GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Mirror of btnUp_Click: the nearest row below is found by ascending sort. Example: with
        /// positions 0, 1, 2 and the active row at 1, the active row gets 2 and the neighbour gets
        /// 1.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null)
            {
                if (GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    DataRowView drv = ((GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView);

                    int _position = Convert.ToInt16(drv["position"]);

                    List<DataRow> lstRow = tbUsed.Select("position >= " + (_position + 1).ToString()).OrderBy(t => t.Field<int>("position")).ToList();

                    if (lstRow.Count > 0)
                    {
                        drv["position"] = (_position + 1);
                        lstRow[0]["position"] = _position;
                    }

                    GrdColUsed.Records.RefreshSort();

                    GrdColUsed.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(
                    delegate
                    {
                        int index = GrdColUsed.ActiveRecord.Index;
                        if (index + 1 <= GrdColUsed.Records.Count - 1)
                            index++;
                        if (!(GrdColUsed.GetRecordsInView(false).Contains(GrdColUsed.Records[index])))
                        {
                            GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Copies the field, name and format of the selected offered column into tbUsed. The join
        /// and col_pair columns stay empty, so GenerateString treats the copy as a main-table
        /// column.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (GrdListCol.ActiveRecord != null && GrdListCol.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    DataRowView drvUsed = ((GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView);
                    DataRowView drv = ((GrdListCol.ActiveRecord as DataRecord).DataItem as DataRowView);

                    // With a used row selected, the new row takes that row's position, and that
                    // row and all later ones move down by one. Example: with positions 0, 1, 2 and
                    // row 1 selected, rows 1 and 2 become 2 and 3, and the new row gets 1.
                    int _position = Convert.ToInt16(drvUsed["position"]);

                    DataRow[] rows = tbUsed.Select("position >= " + _position);

                    foreach (DataRow dr in rows)
                    {
                        dr["position"] = Convert.ToInt32(dr["position"]) + 1;
                    }

                    DataRow row = tbUsed.NewRow();
                    row[0] = drv[0];
                    row[1] = drv[1];
                    row[2] = drv[2];
                    row[3] = _position;

                    tbUsed.Rows.Add(row);

                    GrdColUsed.Records.RefreshSort();

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(
                    delegate
                    {
                        // After sorting, the previously active row sits one below the new row, so
                        // index - 1 selects the new row.
                        this.GrdColUsed.ActiveRecord = GrdColUsed.Records[this.GrdColUsed.ActiveRecord.Index - 1];
                    }));
                    // Setting isused to 1 hides the column from the list grid through its
                    // RowFilter.
                    drv.Row["isused"] = 1;
                }
                else
                {
                    DataRowView drv = ((GrdListCol.ActiveRecord as DataRecord).DataItem as DataRowView);

                    // Without a selection the column goes last. max starts at 0, so positions 0,
                    // 1, 2 give 3, and an empty tbUsed gives 1.
                    int max = 0;
                    foreach (DataRow dr in tbUsed.Rows)
                    {
                        int p = (dr.Field<int>("position"));
                        max = Math.Max(max, p);
                    }

                    DataRow row = tbUsed.NewRow();
                    row[0] = drv[0];
                    row[1] = drv[1];
                    row[2] = drv[2];
                    row[3] = max + 1;

                    tbUsed.Rows.Add(row);

                    GrdColUsed.Records.RefreshSort();

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(
                    delegate
                    {
                        // After the sort the new row is last, so this activates it.
                        this.GrdColUsed.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
                    }));
                    drv.Row["isused"] = 1;
                }
            }
        }

        /// <summary>
        /// Returns the column to the list by clearing isused on the first list row with the same
        /// field (exact, case-sensitive compare), then removes the row. Positions are not
        /// renumbered; the move and add handlers compare positions rather than count them, so gaps
        /// do not break ordering.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                DataRowView drv = ((GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView);

                foreach (DataRow dr in tbLstCol.Rows)
                {
                    if (dr["field"].ToString().Equals(drv["field"].ToString()))
                    {
                        dr[4] = 0;
                        break;
                    }
                }

                tbUsed.Rows.Remove(drv.Row);

                GrdColUsed.Records.RefreshSort();
            }
        }

        /// <summary>
        /// Opens the sub-column dialog for the row held in the button's Tag and hands it the same
        /// tbLstCol and tbUsed objects, so its changes land directly in this form's tables.
        /// Afterwards the grid is re-sorted, and at Background priority the record whose field
        /// equals fieldResult is activated and scrolled into view. If no record matches, the
        /// selection is left as is.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            FrmSelectSubColumn _frm = new FrmSelectSubColumn();
            _frm.field = ((sender as Button).Tag as DataRowView)["field"].ToString();
            _frm.parentRow = (sender as Button).Tag as DataRowView;
            _frm.tbLstCol = tbLstCol;
            _frm.tbUsed = tbUsed;
            _frm.Owner = this;
            _frm.ShowDialog();
            GrdColUsed.Records.RefreshSort();
            GrdColUsed.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
            {
                for (int i = 0; i < GrdColUsed.Records.Count; i++)
                {
                    if (GrdColUsed.Records[i].RecordType == RecordType.DataRecord)
                    {
                        DataRowView drv = ((GrdColUsed.Records[i] as DataRecord).DataItem as DataRowView);
                        if (drv["field"].ToString() == _frm.fieldResult)
                        {
                            GrdColUsed.ActiveRecord = GrdColUsed.Records[i];
                            GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                            return;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// isOk is set before the check and cleared again when no column is used, and the form then
        /// stays open. Passing the public fields as out arguments stores the results on the form so
        /// they can be read after it closes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            DataView dv = tbUsed.DefaultView;
            if (dv.Count <= 0)
            {
                ExMessageBox.Show(1352, SysObj, "Chưa khai báo chọn trường ở danh sách hiển thị!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isOk = false;
            }
            else
            {
                this.GenerateString(out _select, out _join, out _vbrowse);
                this.Close();
            }
        }

        /// <summary>
        /// Closing here leaves isOk false and the output fields unset.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// F3 reloads the procedure's detail rows into _tbdynamicreportDetail and opens a browse
        /// over them. In the browse, rows can be edited (F3), added (F4 or Insert) and deleted (F8
        /// or Delete).
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                SqlCommand cmd = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure");
                cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
                _tbdynamicreportDetail = Sql.ExcuteReader(cmd).Tables[0];
                String _format = "";
                // The browse formats use the same "field:...:H=header" grammar as the column
                // lists; only the header language differs.
                if (StartupBase.M_LAN.Equals("V"))
                {
                    _format = "ten_bang:250:H=Tên bảng;vbrowse:250;ebrowse:250;key_join:100:h=Trường khóa";
                }
                else
                {
                    _format = "ten_bang:250:H=Table name;vbrowse:250;ebrowse:250;key_join:100:h=Key column";
                }
                LorlaNor.SM.FormBrowse.FormBrowse _browse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, _tbdynamicreportDetail.DefaultView, _format);

                _browse.F3 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F3(_browse_F3);
                _browse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(_browse_F4);
                _browse.F8 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F8(_browse_F8);

                ToolBarButton btnInsert = new ToolBarButton();
                btnInsert.Text = StartupBase.M_LAN.Equals("V") ? "Thêm" : "Insert";
                btnInsert.Name = "btnInsert";
                btnInsert.ImagePath = "Images\\AddNew.png";
                btnInsert.BorderBrush = null;
                btnInsert.Click += new RoutedEventHandler(btnF4_Click);
                // The Insert and Delete buttons go at fixed indexes 2 and 3, and only when the
                // browse toolbar has an element named tbReport.
                ToolBar tbReport = _browse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                if (tbReport != null)
                {
                    tbReport.Items.Insert(2, btnInsert);
                }

                ToolBarButton btnDelete = new ToolBarButton();
                btnDelete.Text = StartupBase.M_LAN.Equals("V") ? "Xóa" : "Delete";
                btnDelete.Name = "btnDelete";
                btnDelete.ImagePath = "Images\\Delete.png";
                btnDelete.BorderBrush = null;
                // Same delete as _browse_F8: the database row for this procedure and table is
                // removed first, then the row in the local table.
                btnDelete.Click += (s, a) =>
                {
                    if (_browse.ActiveRecord != null)
                    {
                        DataRowView dr = (_browse.ActiveRecord.DataItem as DataRowView);
                        SqlCommand _cmd = new SqlCommand("DELETE dynamicreportDetail WHERE [procedure] = @procedureUpdate and ten_bang = @ten_bang");
                        _cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                        _cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = dr["ten_bang"].ToString();
                        Sql.ExcuteNonQuery(_cmd);
                        dr.Delete();
                    }
                };

                if (tbReport != null)
                {
                    tbReport.Items.Insert(3, btnDelete);
                }
                _browse.ShowDialog();
            }
        }

        /// <summary>
        /// sender must be the FormBrowse that raised the event. The delete matches procedure and
        /// ten_bang exactly, unlike the LIKE used when loading.
        /// </summary>
        void _browse_F8(object sender, EventArgs e)
        {
            LorlaNor.SM.FormBrowse.FormBrowse _browse = sender as LorlaNor.SM.FormBrowse.FormBrowse;
            if (_browse.ActiveRecord != null)
            {
                DataRowView dr = (_browse.ActiveRecord.DataItem as DataRowView);
                SqlCommand _cmd = new SqlCommand("DELETE dynamicreportDetail WHERE [procedure] = @procedureUpdate and ten_bang = @ten_bang");
                _cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                _cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = dr["ten_bang"].ToString();
                Sql.ExcuteNonQuery(_cmd);
                dr.Delete();
            }
        }

        /// <summary>
        /// Routes the Insert button to the F4 handler. The sender is then the button, which
        /// _browse_F4 does not use.
        /// </summary>
        void btnF4_Click(object sender, RoutedEventArgs e)
        {
            _browse_F4(sender, e);
        }

        /// <summary>
        /// Appends to the local detail table only when the dialog returns true and gives a table
        /// name. This method itself changes nothing in the database.
        /// </summary>
        void _browse_F4(object sender, EventArgs e)
        {
            FrmDetailDynamicReport _frm = new FrmDetailDynamicReport(null);
            _frm._action = ActionTask.Add;
            if (_frm.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(_frm.table_name))
                {
                    DataRow dr = _tbdynamicreportDetail.NewRow();
                    dr["ten_bang"] = _frm.table_name;
                    dr["vbrowse"] = _frm.vbrowse;
                    dr["ebrowse"] = _frm.ebrowse;
                    dr["key_join"] = _frm.key_join;
                    _tbdynamicreportDetail.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Copies vbrowse, ebrowse and key_join back from the dialog after it closes, whatever its
        /// result, so even a cancelled dialog writes its current values into the row.
        /// </summary>
        void _browse_F3(object sender, EventArgs e)
        {
            LorlaNor.SM.FormBrowse.FormBrowse _browse = sender as LorlaNor.SM.FormBrowse.FormBrowse;
            if (_browse.ActiveRecord != null)
            {
                DataRowView dr = (_browse.ActiveRecord.DataItem as DataRowView);
                FrmDetailDynamicReport _frm = new FrmDetailDynamicReport(dr);
                _frm._action = ActionTask.Edit;
                _frm.ShowDialog();
                dr["vbrowse"] = _frm.vbrowse;
                dr["ebrowse"] = _frm.ebrowse;
                dr["key_join"] = _frm.key_join;
            }
        }

        /// <summary>
        /// Edits the row's format string in FrmStrBrowse2. On OK both format and name are replaced,
        /// and GenerateString later rewrites the h= part from name.
        /// </summary>
        private void GrdColUsed_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null)
            {
                DataRecord rec = (GrdColUsed.ActiveRecord as DataRecord);
                DataRowView driv = (rec.DataItem as DataRowView);
                String strBrowse = driv["format"].ToString();
                FrmStrBrowse2 _frm = new FrmStrBrowse2(strBrowse);
                _frm.ShowDialog();
                if (_frm.isOk)
                {
                    driv["format"] = _frm.txtStrBrowse.Text;
                    driv["name"] = _frm.name;
                }
            }
        }

        /// <summary>
        /// Moves the active row to the front: every row above shifts down by one, and the active
        /// row takes one less than the smallest shifted position. Example: with positions 0, 1, 2,
        /// 3 and row 2 active, rows 0 and 1 become 1 and 2, and the active row gets 0. The Index !=
        /// 0 check relies on grid order following position, so lstRow is not empty when Min runs.
        /// </summary>
        private void btnTop_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null)
            {
                if (GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord && GrdColUsed.ActiveRecord.Index != 0)
                {
                    DataRowView drv = ((GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView);
                    int _position = Convert.ToInt16(drv["position"]);
                    List<DataRow> lstRow = tbUsed.Select("position <= " + (_position - 1).ToString()).OrderByDescending(t => t.Field<int>("position")).ToList();
                    foreach (DataRow dr in lstRow)
                    {
                        dr["position"] = (Convert.ToInt16(dr["position"]) + 1);
                    }
                    int min = lstRow.Min(x => Convert.ToInt16(x["position"])) - 1;
                    drv["position"] = min;

                    GrdColUsed.Records.RefreshSort();

                    GrdColUsed.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(
                    delegate
                    {
                        int index = GrdColUsed.ActiveRecord.Index;
                        if (index - 1 >= 0)
                            index--;
                        if (!(GrdColUsed.GetRecordsInView(false).Contains(GrdColUsed.Records[index])))
                        {
                            GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Moves the active row to the end: every row after it shifts up by one, and the active row
        /// takes one more than the largest shifted position. Example: with positions 0, 1, 2, 3 and
        /// row 1 active, rows 2 and 3 become 1 and 2, and the active row gets 3. The last-index
        /// check keeps lstRow non-empty for Max.
        /// </summary>
        private void btnBottom_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null)
            {
                if (GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord && GrdColUsed.ActiveRecord.Index != GrdColUsed.Records.Count - 1)
                {
                    DataRowView drv = ((GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView);

                    int _position = Convert.ToInt16(drv["position"]);

                    List<DataRow> lstRow = tbUsed.Select("position > " + (_position).ToString()).OrderByDescending(t => t.Field<int>("position")).ToList();
                    foreach (DataRow dr in lstRow)
                    {
                        dr["position"] = (Convert.ToInt16(dr["position"]) - 1);
                    }
                    int max = lstRow.Max(x => Convert.ToInt16(x["position"])) + 1;
                    drv["position"] = max;

                    GrdColUsed.Records.RefreshSort();

                    GrdColUsed.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(
                    delegate
                    {
                        int index = GrdColUsed.ActiveRecord.Index;
                        if (index + 1 <= GrdColUsed.Records.Count - 1)
                            index++;
                        if (!(GrdColUsed.GetRecordsInView(false).Contains(GrdColUsed.Records[index])))
                        {
                            GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                        }
                    }));
                }
            }
        }
    }
}

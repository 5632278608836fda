/*
 * Lets the user choose and order the columns of a report browse, then turns that choice into SQL
 * select and join fragments plus a browse layout string. The caller sets lstColumnUsed before the
 * window loads. Form_Loaded parses it into tbUsed, and parses the language-specific column list
 * stored in dynamicreportDetail into tbLstCol, hiding list rows that are already used. The add,
 * delete and move buttons edit these two tables and renumber the position column that orders the
 * used grid; the sub-column dialog receives the same tables. On OK, GenerateString reads tbUsed in
 * position order and stores the results in _select, _join and _browse with isOk set, while F3
 * opens an editor over the dynamicreportDetail rows.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using LorlaNor;
using Key = System.Windows.Input.Key;

namespace GLBK1_2
{
    /// <summary>
    /// Interaction logic for FrmSelectColumn.xaml
    /// </summary>
    public partial class FrmSelectColumn
    {
        /// <summary>
        /// Input parsed in Form_Loaded, so it must be set before the window loads: ';'-separated
        /// specs, each starting with the field and followed by ':'-separated options, of which only
        /// h=header and j=column|table|key are read.
        /// </summary>
        public string lstColumnUsed = "";
        /// <summary>
        /// Set only by OK; the output strings are meaningful only when this is true.
        /// </summary>
        public bool isOk = false;

        /// <summary>
        /// Filled by GenerateString when OK is pressed; Cancel leaves them as they were.
        /// </summary>
        public string _select;
        public string _join;
        public string _browse;

        /// <summary>
        /// tbUsed holds the chosen columns ordered by position; tbLstCol holds every available
        /// column with isused = 1 for those already in tbUsed. Both are handed to
        /// FrmSelectSubColumn, which gets the same instances.
        /// </summary>
        DataTable tbUsed; DataTable tbLstCol;

        #region Contructor
        public FrmSelectColumn()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = JalroTra.StartupBase.SysObj;
        }
        #endregion

        #region Form Event
        /// <summary>
        /// Both tables are built here rather than in the constructor, so a lstColumnUsed assigned
        /// after construction is still seen.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Load Dữ liệu từ Database, bao gồm Table danh sách các Column và Danh sách Column được sử dụng

            tbUsed = new DataTable();
            // Column order matters because later code reads and writes by index: 0 field, 1 name,
            // 2 format, 3 position, 4 col_join, 5 tab_join, 6 key_join, 7 hasdetail.
            tbUsed.Columns.Add("field", typeof (string));
            tbUsed.Columns.Add("name", typeof (string));
            tbUsed.Columns.Add("format", typeof (string));
            tbUsed.Columns.Add("position", typeof (int));
            tbUsed.Columns.Add("col_join", typeof (string));
            tbUsed.Columns.Add("tab_join", typeof (string));
            tbUsed.Columns.Add("key_join", typeof (string));
            tbUsed.Columns.Add("hasdetail", typeof(int));

            tbLstCol = new DataTable();
            // Indexes differ from tbUsed here: 4 is isused and 6 is hasdetail; only indexes 0 to 2
            // are copied across when a column is added.
            tbLstCol.Columns.Add("field", typeof (string));
            tbLstCol.Columns.Add("name", typeof (string));
            tbLstCol.Columns.Add("format", typeof (string));
            tbLstCol.Columns.Add("position", typeof (int));
            tbLstCol.Columns.Add("isused", typeof(int));
            tbLstCol.Columns.Add("key_join", typeof (string));
            tbLstCol.Columns.Add("hasdetail", typeof(int));

            var col = lstColumnUsed;
            // An empty lstColumnUsed still splits into one empty item, which is not added as a
            // row.
            var listItems = col.Split(';');
            for (var i = 0; i < listItems.Length; i++)
            {
                var item = listItems[i];
                var subItems = item.Split(':');

                // The whole raw spec is kept in format so GenerateString can rebuild it later with
                // the current header.
                DataRow newRow = tbUsed.NewRow();
                newRow[2] = item; // set format cho cột used
                // Position is the item's index in the split, so empty items still use up a number:
                // "a;;b" gives positions 0 and 2.
                newRow[3] = i;
                for (int t = 0; t < subItems.Length ; t++)
                {
                    if (t == 0)
                    {
                        newRow[0] = subItems[t];
                    }
                    else
                    {
                        var subInfos = subItems[t].Split('=');
                        // Options without exactly one '=', such as a bare "200", are skipped here
                        // but remain in format.
                        if (subInfos.Length != 2)
                            continue;
                        if (subInfos[0].ToLower().Equals("h"))
                            newRow[1] = subInfos[1];
                        else if (subInfos[0].ToLower().Equals("j"))
                        {
                            // The j value needs at least three '|' parts (join column, table,
                            // key); fewer would throw here.
                            var infos = subInfos[1].Split('|');

                            newRow[4] = infos[0];
                            newRow[5] = infos[1];
                            newRow[6] = infos[2];
                            // Only the first "column_" prefix is removed from the field:
                            // "cust_id_name:J=cust_id|cust|id" gives field "name", col_join
                            // "cust_id", tab_join "cust", key_join "id".
                            Regex regEx = new Regex(Regex.Escape(infos[0].ToString() + "_"));
                            newRow[0] = regEx.Replace(newRow[0].ToString(), "", 1);
                        }
                    }
                }
                // hasdetail defaults to 0 and becomes 1 only through the lookup below.
                newRow[7] = 0;

                // Matches DmdmInfo rows whose ';'-separated doi_ma list holds the field as a whole
                // element, alone or first, middle or last: for field "x", "a;x;b", "x;b", "a;x"
                // and "x" match, but "xy;b" does not.
                DataRow[] rowsDMDM = JalroTra.StartupBase.SysObj.DmdmInfo.Select("doi_ma LIKE '%;" + newRow[0].ToString() + ";%' OR " +
                                                                       "doi_ma LIKE '" + newRow[0].ToString() + ";%' OR " +
                                                                       "doi_ma LIKE '%;" + newRow[0].ToString() + "' OR " +
                                                                       "doi_ma LIKE '" + newRow[0].ToString() + "'");
                if (rowsDMDM.Length > 0)
                {
                    // Compares every dynamicreportDetail row of this program other than the base
                    // view with the matched ma_dm codes; any equal ten_bang sets hasdetail to 1.
                    // The query is run again for each item that has a match.
                    SqlCommand _cmdGetDMDMReport = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE 'GLBK1_2.exe' AND ten_bang NOT LIKE 'v_GLBK1_2'");
                    DataTable _tbdynamicreportDetailReport = JalroTra.StartupBase.SysObj.ExcuteReader(_cmdGetDMDMReport).Tables[0];
                    if (_tbdynamicreportDetailReport.Rows.Count > 0)
                    {
                        foreach (DataRow row in _tbdynamicreportDetailReport.Rows)
                        {
                            DataRow drReport = row;
                            foreach (var dmdmrow in rowsDMDM)
                            {
                                DataRow drDMDM = dmdmrow;
                                if (drReport["ten_bang"].ToString().Trim().Equals(drDMDM["ma_dm"].ToString().Trim()))
                                {
                                    newRow[7] = 1;
                                }
                            }
                        }
                    }
                }
                
                if (!string.IsNullOrEmpty(item))
                    tbUsed.Rows.Add(newRow);

                // Looks up the OK/Cancel group in the visual tree and sets its margin; this
                // repeats on every pass of the loop, which runs at least once because Split always
                // returns one item.
                object group = GetButtonGroup(mainGrid);
                if (group != null)
                    (group as JalroTra.OkCancelButton).Margin = new Thickness(37, 12, 12, 12);
            }

            // The available columns come from the base view row with ten_bang "v_GLBK1_2"; if it
            // is missing, neither grid gets a data source. This local table is separate from the
            // field of the same name used by the F3 browse.
            SqlCommand _cmdGetDynamicReport = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE 'GLBK1_2.exe' AND ten_bang LIKE 'v_GLBK1_2'");
            DataTable _tbdynamicreportDetail = JalroTra.StartupBase.SysObj.ExcuteReader(_cmdGetDynamicReport).Tables[0];
            if (_tbdynamicreportDetail.Rows.Count > 0)
            {
                // Only the first matching row is read: vbrowse when M_LAN is "V", ebrowse
                // otherwise. This local shadows the _browse field, which stays untouched.
                var _browse = _tbdynamicreportDetail.Rows[0][StartUp.M_LAN == "V" ? "vbrowse" : "ebrowse"].ToString();
                var sChildStr = _browse.Split(';');
                int k = 0;
                foreach(var v in sChildStr)
                {
                    var col2 = v;
                    var listItems2 = col2.Split(':');

                    DataRow newRow = tbLstCol.NewRow();
                    newRow[2] = v;
                    // List positions follow the stored list order and have no link to the
                    // positions in tbUsed.
                    newRow[3] = k++;
                    for (var i = 0; i < listItems2.Length; i++)
                    {
                        if (i == 0)
                        {
                            newRow[0] = listItems2[i];
                            newRow[6] = 0;

                            // Same whole-element doi_ma match and detail lookup as for the used
                            // columns, reusing the local command and table variables.
                            DataRow[] rowsDMDM = JalroTra.StartupBase.SysObj.DmdmInfo.Select("doi_ma LIKE '%;" + newRow[0].ToString() + ";%' OR " +
                                                                       "doi_ma LIKE '" + newRow[0].ToString() + ";%' OR " +
                                                                       "doi_ma LIKE '%;" + newRow[0].ToString() + "' OR " +
                                                                       "doi_ma LIKE '" + newRow[0].ToString() + "'");
                            if (rowsDMDM.Length > 0)
                            {
                                _cmdGetDynamicReport = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE 'GLBK1_2.exe' AND ten_bang NOT LIKE 'v_GLBK1_2'");
                                _tbdynamicreportDetail = JalroTra.StartupBase.SysObj.ExcuteReader(_cmdGetDynamicReport).Tables[0];
                                if (_tbdynamicreportDetail.Rows.Count > 0)
                                {
                                    foreach (DataRow row in _tbdynamicreportDetail.Rows)
                                    {
                                        DataRow drReport = row;
                                        foreach (var dmdmrow in rowsDMDM)
                                        {
                                            DataRow drDMDM = dmdmrow;
                                            if (drReport["ten_bang"].ToString().Trim().Equals(drDMDM["ma_dm"].ToString().Trim()))
                                            {
                                                newRow[6] = 1;
                                            }
                                        }
                                    }
                                }
                            }
                            // isused is 1 when tbUsed has a row whose field equals the trimmed
                            // name; for a joined used row that is its prefix-stripped field.
                            if (tbUsed.Select("field LIKE '" + listItems2[i].Trim() + "'").Count() == 0)
                                newRow[4] = 0;
                            else
                                newRow[4] = 1;
                        }
                        else
                        {
                            if (newRow == null)
                                continue;
                            var subInfos = listItems2[i].Split('=');
                            if (subInfos.Length != 2)
                                continue;
                            if (subInfos[0].ToLower().Equals("h"))
                                {
                                    newRow[1] = subInfos[1];
                                }
                        }
                    }
                    if (newRow != null)
                        tbLstCol.Rows.Add(newRow);
                }
                GrdColUsed.DataSource = tbUsed.DefaultView;
                // The filter hides used columns, so setting isused back to 0 in btnDelete_Click
                // makes a row reappear without rebinding.
                tbLstCol.DefaultView.RowFilter = "isused = 0";
                GrdListCol.DataSource = tbLstCol.DefaultView;
            }
        }
        #endregion

        #region Event
        /// <summary>
        /// Kiểm tra từng dòng trên GridView, cở đó Generate ra 3 string cần thiết
        /// </summary>
        public void GenerateString(out string _select, out string _join, out string _browse)
        {
            var sColumnString_Select = "";
            var sJoinTable = "";
            var sBrowseString = "";

            // Setting Sort on the default view also affects GrdColUsed, which is bound to it; the
            // loop walks the sorted copy made by ToTable.
            DataView viewCurrent = tbUsed.DefaultView;
            viewCurrent.Sort = "position asc";
            var sortedTable = viewCurrent.ToTable();

            foreach (DataRow dr in sortedTable.Rows)
            {                
                // An empty col_join, including DBNull on rows added by btnAdd_Click, marks a
                // column of the main table, which is aliased a.
                if (string.IsNullOrEmpty(dr["col_join"].ToString()))
                {
                    var format = dr["format"].ToString();
                    string[] formatSubs = format.Split(':');;
                    format = "";
                    // Empty segments are dropped and each h= segment is replaced by the current
                    // name, so "qty:80:h=Old" with name "Qty" becomes "qty:80:h=Qty".
                    foreach (var f in formatSubs)
                    {
                        var item = f;
                        if (string.IsNullOrEmpty(item))
                            continue;
                        if (!item.ToLower().StartsWith("h="))
                            format += ":" + item;
                        else
                        {
                            format += ":h=" + dr["name"].ToString();
                        }
                    }
                    // Substring(1) drops the ':' put before the first kept segment.
                    sBrowseString += format.Substring(1) + ";";
                    sColumnString_Select += "a." + dr["field"] + ", ";
                }
                else
                {
                    var format = dr["format"].ToString();
                    // Cutting at the first ':' drops the stored prefixed field name, which is
                    // rebuilt below; the spec must contain a ':'.
                    format = format.Substring(format.IndexOf(':'));
                    string[] formatSubs = format.Split(':');
                    format = "";
                    foreach (var f in formatSubs)
                    {
                        var item = f;
                        if (string.IsNullOrEmpty(item))
                            continue;
                        // Old j= segments are dropped because a fresh J= built from the row's join
                        // columns is placed in front.
                        if (!item.ToLower().StartsWith("j=") && !item.ToLower().StartsWith("h="))
                            format += ":" + item;
                        else if (item.ToLower().StartsWith("h="))
                        {
                            format += ":h=" + dr["name"].ToString();
                        }
                    }
                    // With field "name", col_join "cust_id", tab_join "cust", key_join "id", name
                    // "Customer" and spec "cust_id_name:200:h=Old:J=cust_id|cust|id", format
                    // becomes ":J=cust_id|cust|id:200:h=Customer".
                    format = ":J=" + dr["col_join"] + "|" + dr["tab_join"] + "|" + dr["key_join"] + format;

                    sBrowseString += dr["col_join"] + "_" + dr["field"] + format + ";";
                    // For that example the browse entry starts "cust_id_name:J=", and the select
                    // item is "cust_cust_id.name as cust_id_name", so the browse refers to the
                    // output alias.
                    sColumnString_Select += dr["tab_join"] + "_" + dr["col_join"] + "." + dr["field"] + " as " + dr["col_join"] + "_" + dr["field"] + ", ";

                    // The join alias is table_column, so columns taken through the same join
                    // column share one join, while the same table joined on different columns gets
                    // separate aliases; the Contains check adds each join text only once.
                    var jointStr = " INNER JOIN " + dr["tab_join"] + " " + dr["tab_join"] + "_" + dr["col_join"] + " ON " +
                    dr["tab_join"] + "_" + dr["col_join"] + "." + dr["key_join"].ToString().Trim() + " = a." + dr["col_join"].ToString().Trim();
                    if (!sJoinTable.Contains(jointStr))
                        sJoinTable += jointStr;
                }
            }

            // Cuts off the trailing ";" and ", " separators. With no used rows both strings stay
            // empty.
            _browse = sBrowseString.Length > 0 ? sBrowseString.Substring(0, sBrowseString.Length - 1) : "";
            _select = sColumnString_Select.Length > 1 ? sColumnString_Select.Substring(0, sColumnString_Select.Length - 2) : "";
            _join = sJoinTable;
        }

        // Button_Move_Top
        private void btnTop_Click(object sender, RoutedEventArgs e)
        {
            // Move to top: every earlier row shifts down one and the active row takes the freed
            // slot. With positions 0..3 and the active row at 2, rows 1 and 0 become 2 and 1, the
            // minimum is 1, and the active row gets 0.
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var activeRow = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                // Positions go through Convert.ToInt16, so values above 32767 would throw.
                int currenPos = Convert.ToInt16(activeRow["position"]);

                var lstItemUsed = tbUsed.Select("position <= " + (currenPos - 1)).OrderByDescending(t => t.Field<int>("position")).ToList();
                if (lstItemUsed.Count > 0)
                {
                    foreach (var item in lstItemUsed)
                    {
                        item["position"] = (Convert.ToInt16(item["position"]) + 1);
                    }
                    var minNumber = lstItemUsed.Min(x => Convert.ToInt16(x["position"])) - 1;
                    activeRow["position"] = minNumber;
                }
                // Re-sorts the grid records so the changed positions show.
                GrdColUsed.Records.RefreshSort();
            }
        }

        // Button_Move_Up
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var activeRow = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                int currenPos = Convert.ToInt16(activeRow["position"]);

                // Swaps with the nearest earlier row: the active row takes currenPos - 1 and that
                // row takes currenPos, so rows at 2 and 3 trade places when the active one is at
                // 3. Nothing changes for the top row.
                var lstItemUsed = tbUsed.Select("position <= " + (currenPos - 1)).OrderByDescending(t => t.Field<int>("position")).ToList();
                if (lstItemUsed.Count > 0)
                {
                    activeRow["position"] = currenPos - 1;
                    lstItemUsed[0]["position"] = currenPos;
                }
                GrdColUsed.Records.RefreshSort();
            }
        }

        // Button_Move_Down
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var activeRow = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                int currenPos = Convert.ToInt16(activeRow["position"]);

                // Mirror of move up: the nearest later row takes currenPos and the active row
                // takes currenPos + 1; nothing changes for the last row.
                var lstItemUsed = tbUsed.Select("position >= " + (currenPos + 1)).OrderBy(t => t.Field<int>("position")).ToList();
                if (lstItemUsed.Count > 0)
                {
                    activeRow["position"] = currenPos + 1;
                    lstItemUsed[0]["position"] = currenPos;
                }
                GrdColUsed.Records.RefreshSort();
            }
        }

        // Button_Move_Bottom
        private void btnBottom_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var activeRow = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                int currenPos = Convert.ToInt16(activeRow["position"]);

                // Move to bottom: each later row moves up one and the active row goes after the
                // highest. With 0..3 and the active row at 1, rows 2 and 3 become 1 and 2, the
                // maximum is 2, and the active row gets 3.
                var lstItemUsed = tbUsed.Select("position > " + (currenPos)).OrderByDescending(t => t.Field<int>("position")).ToList();
                if (lstItemUsed.Count > 0)
                {
                    foreach (var item in lstItemUsed)
                    {
                        item["position"] = (Convert.ToInt16(item["position"]) - 1);
                    } 
                    var maxNumber = lstItemUsed.Max(x => Convert.ToInt16(x["position"])) + 1;
                    activeRow["position"] = maxNumber;
                }
                GrdColUsed.Records.RefreshSort();
            }
        }

        // Move Item From ListColums To UsedColum
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Trường hợp các Column đã được sử dụng
            if (GrdListCol.ActiveRecord != null && GrdListCol.ActiveRecord.RecordType == RecordType.DataRecord)
                if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    // The else below belongs to the inner if, so nothing happens unless a list row
                    // is active; when a used row is also active, the new column takes that row's
                    // place.
                    var activeRowColUsed = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                    var activeRowLstCol = (GrdListCol.ActiveRecord as DataRecord).DataItem as DataRowView;

                    int currenPos = Convert.ToInt16(activeRowColUsed["position"]);
                    // Every used row at or after the active one shifts down by one: with used rows
                    // 0, 1, 2 and the active one at 1, they become 0, 2, 3 and the new row gets 1.
                    var lstItems = tbUsed.Select("position >= " + (currenPos));
                    foreach (var item in lstItems)
                    {
                        item["position"] = (Convert.ToInt32(item["position"]) + 1);
                    }

                    var newRow = tbUsed.NewRow();
                    // Only field, name and format are copied; the join columns and hasdetail stay
                    // empty, so GenerateString treats the column as one of the main table.
                    newRow[0] = activeRowLstCol[0];
                    newRow[1] = activeRowLstCol[1];
                    newRow[2] = activeRowLstCol[2];
                    newRow[3] = currenPos;
                    tbUsed.Rows.Add(newRow);
                    GrdColUsed.Records.RefreshSort();

                    // Queued at background priority so it runs after the re-sort; it activates the
                    // record one index above the currently active one.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            GrdColUsed.ActiveRecord = GrdColUsed.Records[GrdColUsed.ActiveRecord.Index - 1];
                        }));

                    // Setting isused hides the row from the list grid through its row filter.
                    activeRowLstCol.Row[4] = 1;
                }
                else // Trường hợp các Column Chưa được sử dụng thì Add vào đầu tiên
                {
                    var activeRowLstCol = (GrdListCol.ActiveRecord as DataRecord).DataItem as DataRowView;
                    // maxpos starts at 0, so the first column added to an empty used list gets
                    // position 1, and the new row always goes after the highest position.
                    var maxpos = 0;
                    foreach (DataRow item in tbUsed.Rows)
                    {
                        var position = item.Field<int>("position");
                        maxpos = Math.Max(maxpos, position);
                    }

                    var newRow = tbUsed.NewRow();
                    newRow[0] = activeRowLstCol[0];
                    newRow[1] = activeRowLstCol[1];
                    newRow[2] = activeRowLstCol[2];
                    newRow[3] = maxpos + 1;
                    tbUsed.Rows.Add(newRow);
                    GrdColUsed.Records.RefreshSort();

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            // Activates the grid's last record once the queued work runs after the
                            // add.
                            GrdColUsed.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
                        }));

                    activeRowLstCol.Row[4] = 1;
                }
        }

        // Move Item From UsedColumns To ListColum
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only the first list row with the same field is marked unused, and the remaining used
            // positions are not renumbered, so gaps can appear.
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var activeRow = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                foreach (DataRow dr in tbLstCol.Rows)
                {
                    if(dr["field"].ToString().Equals(activeRow["field"].ToString()))
                    {
                        dr[4] = 0;
                        break;
                    }
                }
                tbUsed.Rows.Remove(activeRow.Row);

                GrdColUsed.Records.RefreshSort();
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag holds the used row it belongs to. The dialog gets the same
            // tables and may change them; afterwards the grid is re-sorted, and the row whose
            // field equals fieldResult, if any, is selected and scrolled into view.
            FrmSelectSubColumn frm = new FrmSelectSubColumn();
            frm.field = ((sender as Button).Tag as DataRowView)["field"].ToString();
            frm.parentRow = (sender as Button).Tag as DataRowView;
            frm.tbLstCol = tbLstCol;
            frm.tbUsed = tbUsed;
            frm.Owner = this;
            frm.ShowDialog();

            GrdColUsed.Records.RefreshSort();
            for (int i = 0; i < GrdColUsed.Records.Count; i++)
            {
                if (GrdColUsed.Records[i].RecordType == RecordType.DataRecord)
                {
                    var activeRow = (GrdColUsed.Records[i] as DataRecord).DataItem as DataRowView;
                    if (activeRow["field"].ToString() == frm.fieldResult)
                    {
                        GrdColUsed.ActiveRecord = GrdColUsed.Records[i];
                        GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The strings are built before closing so the caller can read them as soon as ShowDialog
        /// returns.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            GenerateString(out _select, out _join, out _browse);
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Rows shown in the F3 browse; the edit, add and delete handlers and the extra toolbar
        /// buttons all change this same table.
        /// </summary>
        DataTable _tbdynamicreportDetail = new DataTable();
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 opens a browse over every dynamicreportDetail row of this program, the base view
            // row included, with F3 editing, F4 adding and F8 deleting entries.
            if (e.Key == Key.F3)
            {
                // Tạo SqlCommand
                SqlCommand _cmd = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE 'GLBK1_2.exe'");
                _tbdynamicreportDetail = JalroTra.StartupBase.SysObj.ExcuteReader(_cmd).Tables[0];

                // Số lượng các cột muốn hiển thị trong Browse
                var userDesigner = "";
                // Layout for the browse columns, written in the same field:...:h=header form as
                // the column specs.
                if (StartUp.M_LAN.Equals("V"))
                    userDesigner = "ten_bang:250:H=Tên bảng;browse:250;key_join:100:h=Trường khóa";
                else
                    userDesigner = "ten_bang:250:H=Table name;browse:250;key_join:100:h=Key column";

                // Tạo Form Browse
                var _browse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, _tbdynamicreportDetail.DefaultView, userDesigner);
                _browse.F3 += _browse_F3;
                _browse.F4 += _browse_F4;
                _browse.F8 += _browse_F8;

                JalroTra.ToolBarButton btn_insert = new JalroTra.ToolBarButton();
                btn_insert.Text = StartUp.M_LAN.Equals("V") ? "Thêm" : "Insert";
                btn_insert.Name = "btnInsert";
                btn_insert.ImagePath = "Images\\AddNew.png";
                btn_insert.BorderBrush = null;
                btn_insert.Click += btnF4_Click;

                // The extra buttons are inserted at positions 2 and 3 of the toolbar named
                // tbReport; if no such toolbar is found they are not shown.
                ToolBar toolbar = (_browse.frmBrw.ToolBar as FrameworkElement).FindName("tbReport") as ToolBar;
                if(toolbar != null)
                {
                    toolbar.Items.Insert(2, btn_insert);
                }

                JalroTra.ToolBarButton btn_del = new JalroTra.ToolBarButton();
                btn_del.Text = StartUp.M_LAN.Equals("V") ? "Xóa" : "Delete";
                btn_del.Name = "btnDelete";
                btn_del.ImagePath = "Images\\Delete.png";
                btn_del.BorderBrush = null;
                btn_del.Click += (s, a) =>
                {
                    if (_browse.ActiveRecord != null)
                    {
                        DataRowView activeRow = (_browse.ActiveRecord.DataItem as DataRowView);
                        // Deletes in the database by DynamicProcedure and ten_bang, then removes
                        // the row from the browse view, just as the F8 handler does.
                        _cmd = new SqlCommand("DELETE dynamicreportDetail WHERE [procedure] = @procedureUpdate and ten_bang = @ten_bang");
                        _cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                        _cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = activeRow["ten_bang"].ToString();
                        JalroTra.StartupBase.SysObj.ExcuteNonQuery(_cmd);

                        activeRow.Delete();
                    }
                };

                if (toolbar != null)
                {
                    toolbar.Items.Insert(3, btn_del);
                }
                _browse.ShowDialog();

                
            }
        }

        private void _browse_F8(object sender, EventArgs e)
        {
            LorlaNor.SM.FormBrowse.FormBrowse _formbrowse = (sender as LorlaNor.SM.FormBrowse.FormBrowse);
            if (_formbrowse.ActiveRecord != null)
            {
                DataRowView activeRow = (_formbrowse.ActiveRecord.DataItem as DataRowView);
                // The WHERE clause removes every database row with this procedure and table name,
                // not just one record.
                SqlCommand _cmd = new SqlCommand("DELETE dynamicreportDetail WHERE [procedure] = @procedureUpdate and ten_bang = @ten_bang");
                _cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                _cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = activeRow["ten_bang"].ToString();
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(_cmd);

                activeRow.Delete();
            }
        }

        private void btnF4_Click(object sender, RoutedEventArgs e)
        {
            // Here the sender is the toolbar button rather than the browse, which _browse_F4 does
            // not use.
            _browse_F4(sender, e);
        }
        private void _browse_F4(object sender, EventArgs e)
        {
            // Only the in-memory table shown by the browse gets the new entry here; an empty
            // table_name adds nothing.
            var frmDetail = new FrmDetailDynamicReport(null);
            frmDetail._action = ActionTask.Add;
            frmDetail.ShowDialog();

            if (!string.IsNullOrEmpty(frmDetail.table_name))
            {
                var newRow = _tbdynamicreportDetail.NewRow();
                newRow["ten_bang"] = frmDetail.table_name;
                newRow["browse"] = frmDetail.browse;
                newRow["key_join"] = frmDetail.key_join;
                _tbdynamicreportDetail.Rows.Add(newRow);
            }
        }


        private void _browse_F3(object sender, EventArgs e)
        {
            LorlaNor.SM.FormBrowse.FormBrowse _browse = (sender as LorlaNor.SM.FormBrowse.FormBrowse);
            if (_browse.ActiveRecord != null)
            {
                DataRowView activeRow = (_browse.ActiveRecord.DataItem as DataRowView);
                var frmDetail = new FrmDetailDynamicReport(activeRow);
                frmDetail._action = ActionTask.Edit;
                frmDetail.ShowDialog();
                // The dialog's browse and key_join are copied back however the dialog was closed.
                activeRow["browse"] = frmDetail.browse;
                activeRow["key_join"] = frmDetail.key_join;
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first OkCancelButton found, or
        /// null if there is none.
        /// </summary>
        public DependencyObject GetButtonGroup(DependencyObject parent)
        {
            if (parent == null) return null;
            if (parent is JalroTra.OkCancelButton)
                return (parent);

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject mybutton = GetButtonGroup(VisualTreeHelper.GetChild(parent, i));
                if (mybutton != null)
                    return mybutton;
            }

            return null;
        }
    }
}

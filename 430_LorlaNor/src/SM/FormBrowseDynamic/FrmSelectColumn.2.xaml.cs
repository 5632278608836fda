/*
 * Lets the user pick and order the columns of a dynamic browse grid, then turns that choice into a
 * browse-format string, a SELECT column list and LEFT JOIN clauses. On load, lstColumnUsed is
 * parsed into tbUsed, the chosen columns. The vbrowse or ebrowse string of the dynamicreportDetail
 * row for the current procedure and ten_bang is parsed into tbLstCol, the available columns. The
 * add, delete and move buttons shift rows between the two tables and renumber the "position"
 * column, which is the only order key. On OK, GenerateString walks tbUsed by position and stores
 * the results in _select, _join and _vbrowse. F3 opens a browse over the procedure's
 * dynamicreportDetail rows, where rows can be added, edited and deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmDefine;
using LorlaNor.SM.FormBrowse;
using MessageBox = System.Windows.MessageBox;
using ToolBar = System.Windows.Controls.ToolBar;
using UserControl = System.Windows.Controls.UserControl;

namespace LorlaNor.SM.FormBrowseDynamic
{
    /// <summary>
    /// Interaction logic for FrmSelectColumn.xaml
    /// </summary>
    public partial class FrmSelectColumn
    {
        /// <summary>
        /// Chosen columns, shown in GrdColUsed in "position" order. Joined columns also carry
        /// col_join, tab_join and key_join, taken from their j= part.
        /// </summary>
        private DataTable tbUsed;
        /// <summary>
        /// Every column listed in the stored browse string. Its default view is filtered to isused
        /// = 0, so GrdListCol shows only the columns not yet chosen.
        /// </summary>
        private DataTable tbLstCol;
        /// <summary>
        /// Set true only when OK passes the empty-list check; the caller should read _select, _join
        /// and _vbrowse only in that case.
        /// </summary>
        public bool isOk;
        /// <summary>
        /// Filled when F3 is pressed, and shared with the F3, F4 and F8 handlers of the browse
        /// opened there.
        /// </summary>
        private DataTable _tbdynamicreportDetail = new DataTable();
        /// <summary>
        /// Must be set before the form loads, because Form_Loaded parses it into tbUsed; the format
        /// is the same ';'-separated one that GenerateString writes back.
        /// </summary>
        public string lstColumnUsed = "";
        /// <summary>
        /// The three public result fields are written only by the OK handler, through
        /// GenerateString.
        /// </summary>
        public string _select;
        public string _join;
        public string _vbrowse;
        public FrmSelectColumn()
        {
            InitializeComponent();
			Gridokcancel.Margin = new Thickness(0, 0, 0, -7);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Both schemas are built on Loaded, so the tables exist only after the form has been
            // shown; every button handler and GenerateString rely on that.
            tbUsed = new DataTable();
            tbUsed.Columns.Add("field", typeof (string));
            tbUsed.Columns.Add("name", typeof(string));
            tbUsed.Columns.Add("format", typeof(string));
            // Relative order key for the chosen columns; gaps are allowed because every move and
            // the final sort compare values instead of counting rows.
            tbUsed.Columns.Add("position", typeof(int));
            tbUsed.Columns.Add("col_join", typeof(string));
            tbUsed.Columns.Add("tab_join", typeof(string));
            tbUsed.Columns.Add("key_join", typeof(string));
            // Set to 1 when the field matches a DmdmInfo entry whose ma_dm has its own
            // dynamicreportDetail row under another ten_bang.
            tbUsed.Columns.Add("hasdetail", typeof(int));

            tbLstCol = new DataTable();
            tbLstCol.Columns.Add("field", typeof(string));
            tbLstCol.Columns.Add("name", typeof(string));
            tbLstCol.Columns.Add("format", typeof(string));
            tbLstCol.Columns.Add("position", typeof(int));
            // 1 when the field already appears in tbUsed; the grid filter hides such rows from the
            // available list.
            tbLstCol.Columns.Add("isused", typeof(int));
            tbLstCol.Columns.Add("key_join", typeof(string));
            tbLstCol.Columns.Add("hasdetail", typeof(int));
            // Each ';'-separated entry is "field:part:part…", where h= sets the caption and j=
            // marks a joined column; empty entries are skipped.
            var arr = lstColumnUsed.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < arr.Length; i++)
            {
                var item = arr[i];
                var arr1 = item.Split(':');
                var r = tbUsed.NewRow();
                // The whole raw entry is kept so GenerateString can rebuild it later, changing
                // only the caption and join parts.
                r["format"] = item;
                // Initial order follows the order of entries in lstColumnUsed.
                r["position"] = i;
                for (var l = 0; l < arr1.Length; l++)
                {
                    if (l == 0)
                        r["field"] = arr1[l];
                    else
                    {
                        // Parts that do not split into exactly two pieces on '=', such as a width,
                        // are ignored here but still survive in "format".
                        var arr2 = arr1[l].Split('=');
                        if (arr2.Length == 2)
                        {
                            if (arr2[0].ToLower().Equals("h"))
                                r["name"] = arr2[1];
                            else if (arr2[0].ToLower().Equals("j"))
                            {
                                // The j= value needs three '|'-separated pieces: join column,
                                // table and key. The stored field is prefixed with "<join
                                // column>_". For "c_name:j=c|t|k" this gives col_join c, tab_join
                                // t, key_join k and field "name". Escape makes the prefix literal,
                                // and the count of 1 removes only its first occurrence. This
                                // relies on the field part coming first in the entry.
                                var arr3 = arr2[1].Split('|');
                                r["col_join"] = arr3[0];
                                r["tab_join"] = arr3[1];
                                r["key_join"] = arr3[2];
                                var regex1 = "".ToString() + arr3[0] + "_";
                                var regex = new Regex(Regex.Escape(regex1));
                                r["field"] = regex.Replace(r["field"].ToString(), "", 1);
                            }
                        }
                    }
                }
                // Default to 0; it is raised only by the lookup below.
                r["hasdetail"] = 0;
                // Matches DmdmInfo rows whose doi_ma is a ';'-separated list containing the field
                // as the only value, the first, a middle or the last value. For field x, it
                // matches "x", "x;y", "y;x" and "y;x;z".
                var dmdms = StartupBase.SysObj.DmdmInfo.Select("doi_ma LIKE '%;" + r["field"] + ";%' OR doi_ma LIKE '" + r["field"] + ";%' OR doi_ma LIKE '%;" + r["field"] + "' OR doi_ma LIKE '" + r["field"] + "'");
                if (dmdms.Length > 0)
                {
                    // Rows for the same procedure under other ten_bang values. This query runs
                    // once for each entry that has a DmdmInfo match.
                    SqlCommand _cmd = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure AND ten_bang NOT LIKE @ten_bang");
                    _cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
                    _cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = FormBrowseDynamic.ten_bang ?? "";
                    var dr = Sql.ExcuteReader(_cmd).Tables[0];
                    if (dr.Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in dr.Rows)
                        {
                            foreach (var dmdm in dmdms)
                            {
                                if (dataRow["ten_bang"].ToString().Trim().Equals(dmdm["ma_dm"].ToString().Trim()))
                                    r["hasdetail"] = 1;
                            }
                        }
                    }
                }
                tbUsed.Rows.Add(r);
            }
            // The row for exactly this procedure and ten_bang holds the full list of available
            // columns.
            SqlCommand cmd = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure AND ten_bang LIKE @ten_bang");
            cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
            cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = FormBrowseDynamic.ten_bang ?? "";
            var dt = Sql.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0)
            {
                string[] arrBrowse;
                // M_LAN "V" reads the vbrowse string; any other value reads ebrowse.
                if (StartupBase.M_LAN == "V")
                {
                    // Unlike lstColumnUsed, empty entries are not removed here, so an empty entry
                    // becomes a row with an empty field.
                    arrBrowse = dt.Rows[0]["vbrowse"].ToString().Split(';');
                }
                else
                {
                    arrBrowse = dt.Rows[0]["ebrowse"].ToString().Split(';');
                }

                // k advances once per entry, so it always equals i.
                var k = 0;
                for (int i = 0; i < arrBrowse.Length; i++)
                {
                    var item = arrBrowse[i];
                    var arr1 = item.Split(':');
                    var r = tbLstCol.NewRow();
                    r["format"] = item;
                    r["position"] = k;
                    k++;
                    for (int l = 0; l < arr1.Length; l++)
                    {
                        if (l == 0)
                        {
                            r["field"] = arr1[l];
                            // Here key_join holds a 0/1 flag, computed by the same DmdmInfo and
                            // dynamicreportDetail lookup that sets hasdetail in tbUsed, not a key
                            // column name.
                            r["key_join"] = 0;
                            var dmdms = StartupBase.SysObj.DmdmInfo.Select("doi_ma LIKE '%;" + r["field"] + ";%' OR doi_ma LIKE '" + r["field"] + ";%' OR doi_ma LIKE '%;" + r["field"] + "' OR doi_ma LIKE '" + r["field"] + "'");
                            if (dmdms.Length > 0)
                            {
                                cmd = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure AND ten_bang NOT LIKE @ten_bang");
                                cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
                                cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = FormBrowseDynamic.ten_bang ?? "";
                                var dt1 = Sql.ExcuteReader(cmd).Tables[0];
                                if (dt1.Rows.Count > 0)
                                {
                                    foreach (DataRow dataRow in dt1.Rows)
                                    {
                                        foreach (DataRow dmdm in dmdms)
                                        {
                                            if (dataRow["ten_bang"].ToString().Trim().Equals(dmdm["ma_dm"].ToString().Trim()))
                                                r["key_join"] = 1;
                                        }
                                    }
                                }
                            }
                            // Compares the trimmed field with tbUsed.field; a match marks the
                            // column as used, which hides it from GrdListCol.
                            if (tbUsed.Select("field LIKE '" + arr1[l].Trim() + "'").Count() == 0)
                                r["isused"] = 0;
                            else
                                r["isused"] = 1;
                        }
                        else if (r != null)
                        {
                            // Only the h= caption is read for available columns; their other parts
                            // stay in "format" and are copied as-is when the column is added.
                            var arr2 = arr1[l].Split('=');
                            if (arr2.Length == 2)
                            {
                                if (arr2[0].ToLower().Equals("h"))
                                    r["name"] = arr2[1];
                            }
                        }
                    }
                    if (r != null)
                        tbLstCol.Rows.Add(r);
                }
                GrdColUsed.DataSource = tbUsed.DefaultView;
                // The filter is set once. Later changes to isused, from add, delete or the
                // sub-column dialog, show or hide rows without touching the filter.
                tbLstCol.DefaultView.RowFilter = "isused = 0";
                GrdListCol.DataSource = tbLstCol.DefaultView;

            }
        }

        /// <summary>
        /// Rebuilds the three strings from tbUsed in position order. The out parameters share names
        /// with the fields, and the OK handler passes the fields themselves. That handler calls
        /// this only when tbUsed has rows, so both the vbrowse and select strings end with a
        /// separator to trim.
        /// </summary>
        public void GenerateString(out string _select, out string _join,out string _vbrowse)
        {

            string _tselect = "";
            string _tjoin = "";
            string _tvbrowse = "";
            var dv = tbUsed.DefaultView;
            // tbUsed.DefaultView is also the source bound to GrdColUsed, so this sort applies to
            // the grid as well.
            dv.Sort = "position asc";
            var dt = dv.ToTable();
            foreach (DataRow dataRow in dt.Rows)
            {

                // A row with no col_join is a plain column of the main table, which is aliased
                // "a".
                if (string.IsNullOrEmpty(dataRow["col_join"].ToString()))
                {
                    var tmp = dataRow["format"].ToString();
                    var split = tmp.Split(':');
                    tmp = "";
                    foreach (var s in split)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            // Empty parts are dropped and any h= part is replaced by the current
                            // "name". For format "qty:100:h=Old" with name "New", this yields
                            // "qty:100:h=New" and "a.qty, ". A format without an h= part gets no
                            // caption.
                            if (!s.ToLower().StartsWith("h="))
                                tmp = tmp + ":" + s;
                            else
                                tmp = tmp + ":h=" + dataRow["name"];
                        }
                    }
                    // Substring(1) removes the ':' that was put before the first kept part.
                    _tvbrowse += tmp.Substring(1) + ";";
                    _tselect += "a." + dataRow["field"] + ", ";
                }
                else
                {
                    var tmp = dataRow["format"].ToString();
                    // The text is cut from the first ':', dropping the stored field part, because
                    // the vbrowse field is rebuilt below as col_join_field.
                    tmp = tmp.Substring(tmp.IndexOf(':'));
                    var split = tmp.Split(':');
                    tmp = "";
                    foreach (var s in split)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            // The old j= part is dropped and rebuilt from the row's columns, so
                            // the join data in tbUsed is what gets written.
                            if (!s.ToLower().StartsWith("j=") && !s.ToLower().StartsWith("h="))
                                tmp = tmp + ":" + s;
                            else if (s.ToLower().StartsWith("h="))
                                tmp = tmp + ":h=" + dataRow["name"];
                        }
                    }
                    // Example: col c, tab t, key k, field name, format "c_name:150:j=c|t|k:h=N".
                    // The tail becomes ":150:h=N", then ":J=c|t|k:150:h=N", giving vbrowse
                    // "c_name:J=c|t|k:150:h=N;".
                    tmp = ":J=" + dataRow["col_join"] + "|" + dataRow["tab_join"] + "|" + dataRow["key_join"] + tmp;
                    _tvbrowse += dataRow["col_join"] + "_" + dataRow["field"] + tmp + ";";
                    // The same example gives "t_c.name as c_name, ". The table alias is
                    // tab_join_col_join, so two joins to one table through different columns get
                    // different aliases.
                    _tselect += dataRow["tab_join"] + "_" + dataRow["col_join"] + "." + dataRow["field"] + " as " + dataRow["col_join"] + "_" + dataRow["field"] + ", ";
                    var _tjoin_tmp = " LEFT JOIN " + dataRow["tab_join"] + " " + dataRow["tab_join"] + "_" + dataRow["col_join"] +
                        " ON " + dataRow["tab_join"] + "_" + dataRow["col_join"] + "." + dataRow["key_join"].ToString().Trim() +
                        " = a." + dataRow["col_join"].ToString().Trim();
                    // The same example gives " LEFT JOIN t t_c ON t_c.k = a.c". Several columns
                    // taken through the same join produce this text only once.
                    if (!_tjoin.Contains(_tjoin_tmp))
                        _tjoin += _tjoin_tmp;
                }
            }
            // Strips the last ';' from vbrowse and the last ", " from the select list.
            _vbrowse = _tvbrowse.Substring(0, _tvbrowse.Length - 1);
            _select = _tselect.Substring(0, _tselect.Length - 2);
            _join = _tjoin;
        }
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the active row with the row that has the nearest smaller position. With
            // positions 0,1,2 and the row at 2 active, the row at 1 becomes 2 and the active row
            // becomes 1. The top row finds nothing, and no position changes.
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var drv = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                var pos = Convert.ToInt16(drv["position"]);
                var rowsx = tbUsed.Select("position <= " + (pos - 1)).OrderByDescending(t => t.Field<int>("position")).ToList();
                if (rowsx.Count > 0)
                {
                    drv["position"] = pos - 1;
                    rowsx[0]["position"] = pos;
                }
                GrdColUsed.Records.RefreshSort();
                // Runs at Background priority so the active record's index is read after the
                // re-sort. If the record above is out of view, the active one is scrolled into
                // view.
                GrdColUsed.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                   {
                       int idx = GrdColUsed.ActiveRecord.Index;
                       if (idx - 1 >= 0) idx--;
                       if (!GrdColUsed.GetRecordsInView(false).Contains(GrdColUsed.Records[idx]))
                           GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                   }
                   ));
            }

        }

        /// <summary>
        /// Mirror of btnUp_Click: swaps with the nearest larger position. The bottom row finds
        /// nothing, and no position changes.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var drv = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                var pos = Convert.ToInt16(drv["position"]);
                var rowsx = tbUsed.Select("position >= " + (pos + 1)).OrderBy(t => t.Field<int>("position")).ToList();
                if (rowsx.Count > 0)
                {
                    drv["position"] = pos + 1;
                    rowsx[0]["position"] = pos;
                }
                GrdColUsed.Records.RefreshSort();
                GrdColUsed.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    int idx = GrdColUsed.ActiveRecord.Index;
                    if (idx + 1 <= GrdColUsed.Records.Count - 1) idx++;
                    if (!GrdColUsed.GetRecordsInView(false).Contains(GrdColUsed.Records[idx]))
                        GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                }
                    ));
            }
        }

        /// <summary>
        /// With a chosen column active, the new column is inserted before it; otherwise it is
        /// appended after the largest position. Only field, name and format are copied, so col_join
        /// stays empty and GenerateString treats the column as a plain one.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (GrdListCol.ActiveRecord != null && GrdListCol.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    var drvused = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                    var drvlst = (GrdListCol.ActiveRecord as DataRecord).DataItem as DataRowView;
                    var pos = Convert.ToInt16(drvused["position"]);
                    // Every row at or after the active position moves down by one. With positions
                    // 0,1,2 and the row at 1 active, the old 1 and 2 become 2 and 3, and the new
                    // row takes 1.
                    var rowsused = tbUsed.Select("position >= " + pos);
                    foreach (DataRow r in rowsused)
                    {
                        r["position"] = Convert.ToInt32(r["position"]) + 1;
                    }
                    var rfolder = tbUsed.NewRow();
                    rfolder["field"] = drvlst["field"];
                    rfolder["name"] = drvlst["name"];
                    rfolder["format"] = drvlst["format"];
                    rfolder["position"] = pos;
                    tbUsed.Rows.Add(rfolder);
                    GrdColUsed.Records.RefreshSort();
                    // After the re-sort the previously active row sits one index lower, so the
                    // record before it is the inserted one.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        (Action)(() => GrdColUsed.ActiveRecord = GrdColUsed.Records[GrdColUsed.ActiveRecord.Index - 1]));
                    // Column 4 of tbLstCol is isused; setting it to 1 drops the row from the
                    // filtered available list.
                    drvlst.Row[4] = 1;
                }
                else
                {

                    var drvlst = (GrdListCol.ActiveRecord as DataRecord).DataItem as DataRowView;
                    // With tbUsed empty, maxpos stays 0 and the first column gets position 1; only
                    // relative order matters.
                    int maxpos = 0;
                    foreach (DataRow r in tbUsed.Rows)
                    {
                        var pos = r.Field<int>("position");
                        maxpos = Math.Max(maxpos, pos);
                    }
                    var rfolder = tbUsed.NewRow();
                    rfolder["field"] = drvlst["field"];
                    rfolder["name"] = drvlst["name"];
                    rfolder["format"] = drvlst["format"];
                    rfolder["position"] = maxpos + 1;
                    tbUsed.Rows.Add(rfolder);
                    GrdColUsed.Records.RefreshSort();
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => GrdColUsed.ExecuteCommand(DataPresenterCommands.RecordLastOverall)));
                    drvlst.Row[4] = 1;
                }
            }
        }

        /// <summary>
        /// Makes the first tbLstCol row with the same field available again, then removes the
        /// chosen row. Positions are not renumbered; the gap this leaves is harmless because moves
        /// look for the nearest position.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                var drv = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                foreach (DataRow r in tbLstCol.Rows)
                {
                    if (r["field"].ToString().Equals(drv["field"].ToString()))
                    {
                        r["isused"] = 0;
                        break;
                    }
                }
                tbUsed.Rows.Remove(drv.Row);
                GrdColUsed.Records.RefreshSort();
            }
        }

        /// <summary>
        /// Opens FrmSelectSubColumn on the row carried in the button's Tag, handing it the same
        /// tbLstCol and tbUsed instances, so rows it changes appear here directly. Afterwards it
        /// finds the row whose field equals fieldResult and activates it.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var _frm = new FrmSelectSubColumn();
            _frm.field = ((sender as Button).Tag as DataRowView)["field"].ToString();
            _frm.parentRow = (sender as Button).Tag as DataRowView;
            _frm.tbLstCol = tbLstCol;
            _frm.tbUsed = tbUsed;
            _frm.Owner = this;
            _frm.ShowDialog();
            GrdColUsed.Records.RefreshSort();
            GrdColUsed.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                (Action)(() =>
                {
                    for (int i = 0; i < GrdColUsed.Records.Count; i++)
                    {
                        if (GrdColUsed.Records[i].RecordType == RecordType.DataRecord)
                        {
                            var drvused = (GrdColUsed.Records[i] as DataRecord).DataItem as DataRowView;
                            if (drvused["field"].ToString() == _frm.fieldResult)
                            {
                                GrdColUsed.ActiveRecord = GrdColUsed.Records[i];
                                GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                                return;
                            }
                        }
                    }
                }
                ));

        }

        /// <summary>
        /// An empty tbUsed shows message 1352 and keeps the form open with isOk false.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            var dv = tbUsed.DefaultView;
            if (dv.Count <= 0)
            {
                ExMessageBox.Show(1352, StartupBase.SysObj, "Chưa khai báo chọn trường ở danh sách hiển thị!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isOk = false;
                return;
            }
            GenerateString(out _select, out _join,out _vbrowse);
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// F3 loads every dynamicreportDetail row for the procedure, under any ten_bang, into a
        /// FormBrowse. There F3 edits a row, F4 or Insert adds one, and F8 or Delete removes one.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                SqlCommand _cmd = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure");
                _cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
                _tbdynamicreportDetail = Sql.ExcuteReader(_cmd).Tables[0];
                string _lstHide = "";
              
                // The column spec uses the same field:width:h=caption format that this form
                // parses.
                if (StartupBase.M_LAN.Equals("V"))
                    _lstHide = "ten_bang:250:H=Tên bảng;vbrowse:250;ebrowse:250;key_join:100:h=Trường khóa";
                else
                    _lstHide = "ten_bang:250:H=Table name;vbrowse:250;ebrowse:250;key_join:100:h=Key column";
                FormBrowse.FormBrowse _browse = new FormBrowse.FormBrowse(StartupBase.SysObj, _tbdynamicreportDetail.DefaultView, _lstHide);
                _browse.F3 += new FormBrowse.FormBrowse.GridKeyUp_F3(_browse_F3);
                _browse.F4 += new FormBrowse.FormBrowse.GridKeyUp_F4(_browse_F4);
                _browse.F8 += new FormBrowse.FormBrowse.GridKeyUp_F8(_browse_F8);
                var btnInsert = new ToolBarButton()
                {
                    Text = StartupBase.M_LAN.Equals("V") ? "Thêm" : "Insert",
                    Name = "btnInsert",
                    ImagePath = "Images\\AddNew.png",
                    BorderBrush = null

                };
                btnInsert.Click += new RoutedEventHandler(btnF4_Click);
                var tbreport = _browse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                // The buttons go into the browse's "tbReport" toolbar at indexes 2 and 3, but only
                // if that toolbar is found.
                tbreport?.Items.Insert(2, btnInsert);
                var btnDelete = new ToolBarButton()
                {
                    Text = StartupBase.M_LAN.Equals("V") ? "Xóa" : "Delete",
                    Name = "btnDelete",
                    ImagePath = "Images\\Delete.png",
                    BorderBrush = null

                };
                // Does the same as _browse_F8: deletes the database row for this procedure and
                // ten_bang, then deletes the row from the local table so the browse drops it.
                btnDelete.Click += new RoutedEventHandler((s, a) =>
                {

                    if (_browse.ActiveRecord != null)
                    {
                        var drv = _browse.ActiveRecord.DataItem as DataRowView;
                        _cmd = new SqlCommand("DELETE dynamicreportDetail WHERE [procedure] = @procedureUpdate and ten_bang = @ten_bang");
                        _cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                        _cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = (drv as DataRowView)["ten_bang"].ToString();
                        Sql.ExcuteNonQuery(_cmd);
                        drv.Delete();
                    }

                });
                tbreport?.Items.Insert(3, btnDelete);
                _browse.ShowDialog();
            }
        }

        private void _browse_F8(object sender, EventArgs e)
        {
            var _lst = sender as FormBrowse.FormBrowse;
            if (_lst.ActiveRecord != null)
            {
                var drv = _lst.ActiveRecord.DataItem as DataRowView;
                SqlCommand _cmd = new SqlCommand("DELETE dynamicreportDetail WHERE [procedure] = @procedureUpdate and ten_bang = @ten_bang");
                _cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                _cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = (drv as DataRowView)["ten_bang"].ToString();
                Sql.ExcuteNonQuery(_cmd);
                drv.Delete();
            }
        }
        void btnF4_Click(object sender, RoutedEventArgs e)
        {
            _browse_F4(sender, e);
        }

        /// <summary>
        /// No SQL runs in this handler. When the dialog returns true and gives a table name, the
        /// row is added to _tbdynamicreportDetail so the browse shows it.
        /// </summary>
        private void _browse_F4(object sender, EventArgs e)
        {
            FrmDetailDynamicReport frm = new FrmDetailDynamicReport(null);
            frm._action = ActionTask.Add;
            if (frm.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(frm.table_name))
                {
                    DataRow _dr = _tbdynamicreportDetail.NewRow();
                    _dr["ten_bang"] = frm.table_name;
                    _dr["vbrowse"] = frm.vbrowse;
                    _dr["ebrowse"] = frm.ebrowse;
                    _dr["key_join"] = frm.key_join;
                    _tbdynamicreportDetail.Rows.Add(_dr);
                }
            }
        }

        /// <summary>
        /// Opens FrmDetailDynamicReport on the active row in Edit mode. Its vbrowse, ebrowse and
        /// key_join are copied back into the row whatever the dialog result.
        /// </summary>
        private void _browse_F3(object sender, EventArgs e)
        {
            var _lst = sender as FormBrowse.FormBrowse;
            if (_lst.ActiveRecord != null)
            {
                var drv = _lst.ActiveRecord.DataItem as DataRowView;
                FrmDetailDynamicReport frm = new FrmDetailDynamicReport(drv);
                frm._action = ActionTask.Edit;
                frm.ShowDialog();
                drv["vbrowse"] = frm.vbrowse;
                drv["ebrowse"] = frm.ebrowse;
                drv["key_join"] = frm.key_join;
            }
        }
        
        /// <summary>
        /// Edits the active column's raw format string in FrmStrBrowse2; format and name are
        /// replaced only when that dialog reports isOk.
        /// </summary>
        private void GrdColUsed_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null)
            {
                DataRecord record;
                record = GrdColUsed.ActiveRecord as DataRecord;
                var drv = record.DataItem as DataRowView;
                var format = drv["format"].ToString();
                var frm = new FrmStrBrowse2(format);
                frm.ShowDialog();
                if (frm.isOk)
                {
                    drv["format"] = frm.txtStrBrowse.Text;
                    drv["name"] = frm.name;
                }
            }
        }

        /// <summary>
        /// Every row above the active one moves down by one, and the active row takes one less than
        /// the smallest of their new positions. With positions 0,1,2,3 and the row at 3 active,
        /// rows 0,1,2 become 1,2,3, and the active row becomes 0.
        /// </summary>
        private void btnTop_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord && GrdColUsed.ActiveRecord.Index != 0)
            {
                var drv = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                var pos = Convert.ToInt16(drv["position"]);
                var rowsx = tbUsed.Select("position <= " + (pos - 1)).OrderByDescending(t => t.Field<int>("position")).ToList();
                foreach (var dataRow in rowsx)
                {
                    dataRow["position"] = Convert.ToInt16(dataRow["position"]) + 1;
                }
                var mintemppos = rowsx.Min(x => Convert.ToInt16(x["position"])) - 1;
                drv["position"] = mintemppos;
                
                GrdColUsed.Records.RefreshSort();
                GrdColUsed.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action) (() =>
                   {
                       int idx = GrdColUsed.ActiveRecord.Index;
                       if (idx - 1 >= 0) idx--;
                       if (!GrdColUsed.GetRecordsInView(false).Contains(GrdColUsed.Records[idx]))
                           GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                   }
                   ));
            }
        }

        /// <summary>
        /// Every row below the active one moves up by one, and the active row takes one more than
        /// the largest of their new positions. With positions 0,1,2,3 and the row at 0 active, rows
        /// 1,2,3 become 0,1,2, and the active row becomes 3.
        /// </summary>
        private void btnBottom_Click(object sender, RoutedEventArgs e)
        {
            if (GrdColUsed.ActiveRecord != null && GrdColUsed.ActiveRecord.RecordType == RecordType.DataRecord && GrdColUsed.ActiveRecord.Index != GrdColUsed.Records.Count - 1)
            {
                var drv = (GrdColUsed.ActiveRecord as DataRecord).DataItem as DataRowView;
                var pos = Convert.ToInt16(drv["position"]);
                var rowsx = tbUsed.Select("position > " + pos).OrderByDescending(t => t.Field<int>("position")).ToList();
                foreach (var dataRow in rowsx)
                {
                    dataRow["position"] = Convert.ToInt16(dataRow["position"]) - 1;
                }
                var maxosfx = rowsx.Max(x => Convert.ToInt16(x["position"])) + 1;
                drv["position"] = maxosfx;
                GrdColUsed.Records.RefreshSort();
                GrdColUsed.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    int idx = GrdColUsed.ActiveRecord.Index;
                    if (idx + 1 <= GrdColUsed.Records.Count - 1) idx++;
                    if (!GrdColUsed.GetRecordsInView(false).Contains(GrdColUsed.Records[idx]))
                        GrdColUsed.BringRecordIntoView(GrdColUsed.ActiveRecord);
                }
                    ));
            }
        }
    }
}

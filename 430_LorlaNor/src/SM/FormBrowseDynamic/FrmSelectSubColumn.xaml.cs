/*
 * Dialog for choosing columns from a related catalogue table to show beside a field in a dynamic
 * report. Before showing it, the caller sets tbLstCol as the column layout, tbUsed as the
 * currently shown columns, field, and parentRow. On load it finds a catalogue whose doi_ma list
 * contains field and matches it to a dynamicreportDetail row for the same procedure on another
 * table. It then parses that row's browse specification into candidate rows and ticks those
 * already in tbUsed. OK adds ticked columns to tbUsed with new positions, removes unticked ones,
 * and records the first added column in fieldResult.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Windows;
using LordeVik;
using JalroTra;
using SysLib;
using Sql = JalroTra.Sql;


namespace LorlaNor.SM.FormBrowseDynamic
{
    /// <summary>
    /// Interaction logic for FrmSelectSubColumn.xaml
    /// </summary>
    public partial class FrmSelectSubColumn 
    {
        /// <summary>
        /// tbLstCol only supplies the schema that gets cloned; tbUsed must have field, col_join and
        /// position columns plus at least nine columns in total, since index 8 is written.
        /// </summary>
        public DataTable tbLstCol, tbUsed;
        public DataRowView parentRow;
        /// <summary>
        /// Field being expanded; it is matched inside doi_ma lists and stored as col_join on added
        /// rows.
        /// </summary>
        public string field = "";

        /// <summary>
        /// Set to the name of the first column added by OK, and only while it is still empty.
        /// </summary>
        public string fieldResult = "";

        private string tableJoin;
        
        public FrmSelectSubColumn()
        {
            InitializeComponent();

            GridMain.Margin = new Thickness(0, 0, 0, -7);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            //lay danh muc co truong lien quan
            var columns = StartupBase.SysObj.DmdmInfo;

            // doi_ma holds a semicolon-separated list, and the four patterns catch field in the
            // middle, at the start, at the end, or alone; for "a;b;c", field "b" matches only the
            // first pattern.
            var aRow = columns.Select("doi_ma LIKE '%;"+field+";%' OR doi_ma LIKE '"+field+";%' OR doi_ma LIKE '%;"+field+"' OR doi_ma LIKE '"+field+"'");

            if (aRow.Length > 0)
            {
                // Takes detail rows of the same report procedure but excludes the current table,
                // so only joinable tables remain.
                var cmd =new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure AND ten_bang NOT LIKE @ten_bang");
                cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure ?? "";
                cmd.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = FormBrowseDynamic.ten_bang ?? "";
                var tb = Sql.ExcuteReader(cmd).Tables[0];

                if (tb.Rows.Count > 0)
                {
                    DataRow item = null;
                    // Picks the first detail row, in result order, whose ten_bang equals a matched
                    // catalogue code; the inner break only leaves the inner loop, hence the second
                    // check.
                    foreach (DataRow row in tb.Rows)
                    {
                        foreach (DataRow row1 in aRow)
                        {
                            if (row["ten_bang"].ToString().Trim().Equals(row1["ma_dm"].ToString().Trim()))
                            {
                                item = row;
                                break;
                            }
                        }
                        if (item != null)
                        {
                            break;
                        }
                    }
                    if (item != null)
                    {
                        //lay ten bang join
                        tableJoin = item["ten_bang"].ToString();

                        DataTable tbTemp = tbLstCol.Clone();

                        string[] arr1;
                        if (StartupBase.M_LAN == "V")
                            arr1 = item["vbrowse"].ToString().Split(';');
                        else arr1 = item["ebrowse"].ToString().Split(';');

                        // Each semicolon-separated entry is "name:key=value:..." and only "h=" is
                        // read: "col1:h=Title:w=80" gives row[0]="col1", row[1]="Title", row[2]
                        // the whole entry and row[4]=0.
                        for (var i = 0; i < arr1.Length; i++)
                        {
                            var v = arr1[i];

                            var arr = v.Split(':');
                            var row = tbTemp.NewRow();

                            for (var j = 0; j < arr.Length; j++)
                            {
                                if (j == 0)
                                {
                                    row[0] = arr[j];
                                    row[4] = 0;
                                }
                                else if (row != null)
                                {
                                    var vValue = arr[j];

                                    var arr2 = vValue.Split('=');

                                    if (arr2.Length == 2 && arr2[0].ToLower().Equals("h"))
                                    {
                                        row[1] = Convert.ToString(arr2[1]);
                                    }
                                }
                            } // end _for j

                            row[2] = v;

                            row[5] = item["key_join"];
                            row[7] = item["col_pair"];

                            // A candidate is ticked when tbUsed already has it under this field as
                            // col_join; with no wildcard in the value, LIKE acts as an exact
                            // match.
                            var rIsUsed = tbUsed.Select("field LIKE '" + row[0] + "' and col_join LIKE '" + field + "'");
                            if (rIsUsed.Length != 0)
                                row["isused"] = 1;
                            tbTemp.Rows.Add(row);

                        } // end _for i

                        GrdListSubCol.DataSource = tbTemp.DefaultView;
                    }
                }
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var tbRecordUsed = GrdListSubCol.DataSource as DataView;
            // With no grid data, meaning no related table was found on load, OK just closes.
            if (tbRecordUsed == null)
            {
                Close();
                return;
            }
            // When parentRow belongs to tbUsed, new columns go right after the parent and later
            // columns are shifted; otherwise they are appended after the highest position.
            if (ReferenceEquals(tbUsed, parentRow.Row.Table))
            {
                var posParent = Convert.ToInt16(parentRow["position"]);

                // Captured before any adds or deletes, so only columns that were already after the
                // parent get shifted.
                var tmpRow = tbUsed.Select("position > " + posParent);
                // With the parent at 3 and two columns added, they take 4 and 5, startPos ends at
                // 3, and a column formerly at 4 moves to 7; with none added, later columns still
                // move by 1.
                var startPos = 1;

                // tang so luong truong hien thi len
                foreach (var o in tbRecordUsed)
                {
                    var r = (DataRowView) o;

                    if (Convert.ToInt16(r["isused"]) == 1)
                    {
                        var rsUsed = tbUsed.Select("field LIKE '" + r[0] + "' and col_join LIKE '" + field + "'");

                        if (rsUsed.Length == 0)
                        {
                            var newRow = tbUsed.NewRow();

                            if (string.IsNullOrEmpty(fieldResult))
                                // lấy ra cột đầu tiên để teim key mặc định cho control ta vẽ
                                fieldResult = r[0].ToString();

                            newRow[0] = r[0];
                            newRow[1] = r[1];
                            newRow[2] = r[2];
                            // Index 3 is position, 4 col_join, 5 the joined table, 6 key_join and
                            // 8 col_pair, as copied from the candidate row.
                            newRow[3] = posParent + startPos;
                            newRow[4] = field;
                            newRow[5] = tableJoin;
                            newRow[6] = r[5];
                            newRow[8] = r[7];

                            tbUsed.Rows.Add(newRow);
                            startPos++;
                        }
                    }
                    else
                    {
                        var rsUsed = tbUsed.Select("field LIKE '" + r[0] + "' and col_join LIKE '" + field + "'");

                        if (rsUsed.Length != 0)
                        {
                            foreach (var row in rsUsed)
                            {
                                var r1 = row;
                                r1.Delete();
                            }
                            // AcceptChanges removes the deleted rows from the table, which leaves
                            // them detached.
                            tbUsed.AcceptChanges();
                        }
                    }
                }

                // cập lại acc cho cột bên ngoài
                foreach (var row in tmpRow)
                {
                    // Rows deleted above are detached by now and are skipped instead of
                    // renumbered.
                    if (row.RowState == DataRowState.Detached) continue;
                    row["position"] = Convert.ToInt32(row["position"]) + startPos;
                }

            }
            else
            {
                var maxPos = 0;

                // xac dinh cot lon nhat de tang len
                foreach (var o in tbUsed.Rows)
                {
                    var row = (DataRow) o;
                    // Field<int> requires position to hold a non-null int in every row.
                    var pos = row.Field<int>("position");
                    maxPos = Math.Max(maxPos, pos);
                }

                // tang so luong truong hien thi len
                foreach (var o in tbRecordUsed)
                {
                    var r = (DataRowView) o;
                    if (Convert.ToInt16(r["isused"]) == 1)
                    {
                        var rsUsed = tbUsed.Select("field LIKE '" + r[0] + "' and col_join LIKE '" + field + "'");

                        if (rsUsed.Length == 0)
                        {
                            var newRow = tbUsed.NewRow();

                            if (string.IsNullOrEmpty(fieldResult))
                                // lấy ra cột đầu tiên để teim key mặc định cho control ta vẽ
                                fieldResult = r[0].ToString();

                            newRow[0] = r[0];
                            newRow[1] = r[1];
                            newRow[2] = r[2];
                            newRow[3] = maxPos + 1;
                            newRow[4] = field;
                            newRow[5] = tableJoin;
                            newRow[6] = r[5];
                            newRow[8] = r[7];

                            tbUsed.Rows.Add(newRow);
                            maxPos++;
                        }
                    }
                    else
                    {
                        var rsUsed = tbUsed.Select("field LIKE '" + r[0] + "' and col_join LIKE '" + field + "'");

                        if (rsUsed.Length != 0)
                        {
                            foreach (var row in rsUsed)
                            {
                                var r1 = row;
                                r1.Delete();
                            }
                            tbUsed.AcceptChanges();
                        }
                    }
                }
            }
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

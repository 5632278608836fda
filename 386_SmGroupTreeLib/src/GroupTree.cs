/*
 * Turns a flat data view into a report with subtotal rows. Generated rows (ftag 1) from an earlier
 * run are dropped first. New summary rows are then built, holding summed amounts and indented,
 * bracketed group names, and merged into the same table. The view is sorted on a computed fsort
 * key so each summary row comes before the rows it totals. CreateGroup nests by the code columns
 * listed in GroupFields, while CreateTree follows one code column up the ma_nh_me parent chain of
 * the catalogue passed as dtGroupInfo; both use the helper columns from AddColumnForGroup and
 * finish by renumbering through ResetStt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalnoLio;
using SmErrorLib;

namespace SmGroupTreeLib
{
    public sealed class GroupTree
    {
        const int MAX_BAC = 9;
        public static object Data { get; set; }
        #region Create group info
        /// <summary>
        /// Builds one summary row per distinct value combination at each level of GroupFields,
        /// deepest level first. Example with GroupFields "nh_vt1;nh_vt2" and widest values of 3 and
        /// 2 characters: detail (A01, B1) gets fsort "A01B19", its level-2 total "A01B18", its
        /// level-1 total "A01" plus two spaces plus "7". A space sorts before letters and 8 before
        /// 9, so the order is level-1 header, level-2 header, details.
        /// </summary>
        public static void CreateGroup(DataView dvData, DataTable dtGroupInfo, string CodeField, string GroupFields, string DescriptionFields,
                            string SortFields, string SumFields,string colresetStt)
        {
            // Summary rows go into the view's own table, so the caller's view shows them once this
            // returns.
            DataTable dtData = dvData.Table;
            
            string[] fields = GroupFields.Split(';');
            // Last character of each non-empty field name, e.g. "2" for "nh_vt2"; GetGroupName
            // parses it as the loai_nh under which names are looked up.
            string[] space = fields.Where(x => x != "").Select(s => s.Substring(s.Length - 1)).ToArray();
            string[] arrSort = SortFields.Split(';');
            // Sum columns the table lacks are dropped, so the Sum calls only index existing
            // columns.
            string[] arrSum = SumFields.Split(';').Where(x => dtData.Columns.Contains(x)).ToArray();
            AddColumnForGroup(dtData);
            
            // Rows with ftag 1 are summary rows from an earlier call; removing them lets the
            // method run again on the same table without those rows being grouped as details.
            DataRow[] rowsDelete = dtData.Select("ftag = 1");
            foreach (var row in rowsDelete)
                dtData.Rows.Remove(row);

            if (dtData.Rows.Count == 0) return;

            // No grouping: the view is unsorted, the sequence column renumbered and description
            // columns trimmed of earlier indentation.
            if (GroupFields.Trim() == "")
            {
                Reset(dvData, SortFields,colresetStt,DescriptionFields);
            }
            else
            {
                try
                {
                    // Details are indented two spaces per grouping field so they sit deeper than
                    // every header, and fsort is emptied for the appends below.
                    AddGroupSpace(dtData, new string(' ', fields.Length * 2), DescriptionFields);

                    // One table of summary rows per level; its count also sets the fsort suffix
                    // digit.
                    List<DataTable> listTable = new List<DataTable>();

                    // Groups details on all grouping fields at once; each group's key row receives
                    // the summed amounts and becomes a deepest-level summary row, ordered by the
                    // tab-joined key string.
                    var arrayGroup =
                        dtData.Rows.Cast<DataRow>().GroupBy(x => new TableGroupItem(x, fields)).OrderBy(y => y.Key).Select(
                            z => z.Key.Sum(z, arrSum)).ToArray();
                    Dictionary<string, int> maxLength= new Dictionary<string, int>();
                    foreach (string s in fields)
                    {
                        // Widest value of each field; padding every segment to it keeps fsort
                        // segments aligned, so rows compare field by field.
                        maxLength.Add(s, arrayGroup.Max(x => x[s].ToString().Length));
                    }


                    foreach (DataRow dr in dtData.Rows)
                    {
                        for (int j = 0;j<fields.Length;j++)
                        {
                            // dr["fsort"] is an object, so += concatenates its string form with
                            // the padded value.
                            dr["fsort"] += dr[fields[j]].ToString().PadRight(maxLength[fields[j]]); 
                        }
                        // listTable is still empty here, so details end in 9, the highest suffix,
                        // placing them after the headers of their own group.
                        dr["fsort"] += (9- listTable.Count).ToString();
                    }

                   // Copies the detached key rows into a table with dtData's schema so they can be
                   // merged later.
                   var  fDataTable = arrayGroup.CopyToDataTable();
                    int i = fields.Length - 1;
                    string fieldName = fields[i];
                    listTable.Add(fDataTable);
                    foreach (DataRow dr in fDataTable.Rows)
                    {
                        
                        string drField = dr[fieldName].ToString();

                        // Writes the indented, bracketed group name for depth i into every
                        // description column.
                        GetGroupName(dtGroupInfo, dr, space[i], i, drField, DescriptionFields);
                        for (int j = 0; j < fields.Length; j++)
                        {
                            dr["fsort"] += dr[fields[j]].ToString().PadRight(maxLength[fields[j]]);
                        }
                        dr["fsort"] += (9 - listTable.Count).ToString();
                        // The header's code column gets the deepest field's value.
                        dr[CodeField] = drField;
                    }

                    // Coarser levels are built from the deepest summary rows rather than the
                    // details; those rows already hold sums, so summing them again gives the same
                    // totals over fewer rows.
                    for (int i2 = fields.Length - 2; i2 >= 0; i2--)
                    {
                        // The first i2 + 1 field names, the prefix of the grouping this level
                        // keeps.
                        var names = fields.Where((a, b) => b <= i2).ToArray();
                        var arrayGroup2 =
                            arrayGroup.GroupBy(x => new TableGroupItem(x, names)).OrderBy(
                                y => y.Key).Select(z => z.Key.Sum(z, arrSum)).ToArray();
                        fDataTable = arrayGroup2.CopyToDataTable();
                        listTable.Add(fDataTable);
                        fieldName = fields[i2];
                        foreach (DataRow dr in fDataTable.Rows)
                        {
                            string newCode = dr[fieldName].ToString();
                            GetGroupName(dtGroupInfo, dr, space[i2], i2, dr[fieldName].ToString(),
                                         DescriptionFields);

                            for (int j = 0; j < fields.Length; j++)
                            {
                                // Fields deeper than this level become spaces of the same width,
                                // so this header sorts before every row sharing its prefix.
                                if (i2 < j)
                                    dr["fsort"] += new string(' ', maxLength[fields[j]]);
                                else
                                    dr["fsort"] += dr[fields[j]].ToString().PadRight(maxLength[fields[j]]);
                            }

                            // After this level's table is added the count is fields.Length - i2,
                            // so the suffix drops by one per level upward (8, 7, ...).
                            dr["fsort"] += (9 - listTable.Count).ToString();
                            dr[CodeField] = newCode;
                        }
                    }
                    
                    // fsort leads; rows with equal fsort, the details of one group, are then
                    // ordered by SortFields with its ';' separators turned into the ','
                    // DataView.Sort expects.
                    dvData.Sort = "fsort" + (string.IsNullOrEmpty(SortFields) ? "" : ",") + SortFields.Replace(';', ',');
                    foreach (DataTable table in listTable)
                    {
                        // The summary tables share dtData's schema, so Merge brings their rows
                        // into the table the view reads.
                        dtData.Merge(table, true);
                    }

                    // Passing no description fields keeps the indentation just written; only the
                    // numbering changes.
                    ResetStt(dvData, colresetStt, ""); 
                }
                catch (Exception ex)
                {
                    // A failure is logged and the table keeps whatever changes were made before
                    // it.
                    ErrorLog.CatchMessage(ex);
                }
            }
            
        }
        #endregion

        #region Create tree info
        /// <summary>
        /// Builds a tree of totals for one code column: a summary row per distinct code, then, pass
        /// by pass, a row for each parent found through ma_nh_me, until a pass finds no parent.
        /// Rows take fsort from the group's tree_sort, and a summary row sorts before the details
        /// sharing its fsort.
        /// </summary>
        public static void CreateTree(DataView dvData, DataTable dtGroupInfo, string CodeField, string TreeField, string DescriptionFields,
              string SortFields, string SumFields, string colresetStt)
        {
            DataTable dtData = dvData.Table;

            string[] arrSort = SortFields.Split(';');
            string[] arrSum = SumFields.Split(';').Where(x => dtData.Columns.Contains(x)).ToArray();
            AddColumnForGroup(dtData);

            DataRow[] rowsDelete = dtData.Select("ftag = 1");
            foreach (var row in rowsDelete)
                dtData.Rows.Remove(row);
            
            if (dtData.Rows.Count == 0) return;

            // An empty tree column gets the same reset as an ungrouped call.
            if (TreeField == "")
            {
                Reset(dvData, SortFields, colresetStt, DescriptionFields);
            }
            else
            {
                try
                {
                    // One summary row per distinct tree code, ordered by code and holding the
                    // summed amounts of its detail rows.
                    var arrayGroup =
                                dtData.Rows.Cast<DataRow>().GroupBy(x => new TableTreeItem(x, TreeField)).OrderBy(y => y.Key).Select(
                                    z => z.Key.Sum(z, arrSum)).ToArray();

                    Dictionary<string, int> maxLength = new Dictionary<string, int>();
                    maxLength.Add(TreeField, arrayGroup.Max(x => x[TreeField].ToString().Length));
                    
                    //LeafTree
                    AddLeafTreeSpace(dtGroupInfo, dtData, TreeField, DescriptionFields);

                    var fDataTable = arrayGroup.CopyToDataTable();

                    int bac = 1;
                    //bac1Tree
                    foreach (DataRow dr in fDataTable.Rows)
                    {
                        string drField = dr[TreeField].ToString();
                        // Sets the row's fsort, indentation and name from the catalogue entry for
                        // this code.
                        GetTreeName(dtGroupInfo, dr, TreeField, drField, DescriptionFields);
                        dr[CodeField] = drField;
                    }
                    // Leaf totals enter dtData before the parent passes, because AppendOrSum looks
                    // parents up there.
                    dtData.Merge(fDataTable, true);

                    int count = fDataTable.Rows.Count;
                    // Each pass climbs one level: the parents found in a pass are the next pass's
                    // input, and the loop ends when no row has a catalogued parent.
                    while (count > 0)
                    {
                        bac++;
                        fDataTable = ListParents(fDataTable, dtGroupInfo, CodeField, TreeField, DescriptionFields, arrSum,bac);
                        count = fDataTable.Rows.Count;
                        if (count == 0) break;
                        // A parent already in dtData, reached in an earlier pass through another
                        // child, gets this pass's amounts added instead of a second row.
                        AppendOrSum(fDataTable, dtData, TreeField, arrSum);
                    }

                    // ftag is a string column, so DESC puts "1" before "0": within one fsort the
                    // summary row precedes the details.
                    dvData.Sort = "fsort, ftag DESC" + (string.IsNullOrEmpty(SortFields) ? "" : ",") + SortFields.Replace(';', ',');
                    ResetStt(dvData, colresetStt, ""); 
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
        }

        /// <summary>
        /// Adds each t1 row to t2 keyed by TreeField: an unmatched code is appended as a copy of
        /// its values, while a matched one has its arrSum amounts added to the first t2 row with
        /// that code in TreeField order.
        /// </summary>
        private static void AppendOrSum(DataTable t1,DataTable t2,string TreeField, string [] arrSum)
        {
            if (t1.Rows.Count == 0) return;
            DataRow dataRow = null;
            var view = new DataView(t2);
            view.Sort = TreeField;
            foreach (DataRow row in t1.Rows)
            {
                    var value = (row[TreeField]).ToString();
                    var rows = view.FindRows(value);
                if (rows.Length == 0)
                    t2.Rows.Add(row.ItemArray);
                else
                {
                    dataRow = rows[0].Row;
                    foreach (string field in arrSum)
                        dataRow[field] = Sys.Data.ToDec(dataRow[field]) + Sys.Data.ToDec(row[field]);
                        
                }
            }
        }
        /// <summary>
        /// Returns one new row per distinct parent of data's rows; each child's ma_nh_me names the
        /// parent, and the child's amounts are added into that parent row.
        /// </summary>
        private static DataTable ListParents(DataTable data, DataTable dtGroup, string CodeField, string TreeField, string DescriptionFields,
            string[] arrSum,  int count)
        {
            // Same schema as the input so AppendOrSum can move it into dtData; its default view,
            // sorted by the tree column, finds parents already created in this pass.
            DataTable dtParent = data.Clone();
            dtParent.DefaultView.Sort = TreeField;
            var dataGroup = new DataView(dtGroup);
            // Codes are looked up by ma_nh within the loai_nh named by TreeField's last digit.
            dataGroup.Sort = "ma_nh";
            int GroupOrder = Sys.Data.TryToInt(TreeField.Substring(TreeField.Length - 1));
            // The digit is compared in quotes, e.g. loai_nh = '2' for nh_vt2.
            dataGroup.RowFilter = string.Format("loai_nh = '{0}'", GroupOrder);
            var arrCode = data.Rows.Cast<DataRow>().Select(x => x[TreeField].ToString().Trim()).Distinct().ToArray();
            var arrParent = dataGroup.Cast<DataRowView>()
                .Where(a => arrCode.Any(b => b.Equals(a["ma_nh"].ToString().Trim(),StringComparison.OrdinalIgnoreCase)))
                .Select(c => c["ma_nh_me"].ToString().Trim()).Distinct().ToArray();

            foreach (DataRow row in data.Rows)
            {
                var value = (row[TreeField]).ToString();
                DataRowView[] rows = dataGroup.FindRows(value);
                // A child with no catalogue entry is skipped and passes nothing upward.
                if (rows.Length == 0) continue;

                var parentValue = (rows[0]["ma_nh_me"]).ToString();
                DataRow row2 = null;
                DataRowView[] rows2 = dtParent.DefaultView.FindRows(parentValue);
                if (rows2.Length == 0)
                {
                    DataRowView[] parentRow = dataGroup.FindRows(parentValue);
                    // A parent code not in the catalogue ends this branch, which is how roots stop
                    // the climb.
                    if (parentRow.Length == 0)
                    {
                        continue;
                    }

                    var dataRow = parentRow[0];
                    row2 = dtParent.NewRow();
                    // The parent code fills both the tree column, used by the next pass's lookups,
                    // and the code column.
                    row2[TreeField] = row2[CodeField] = dataRow["ma_nh"];

                    AddTreeSpace(dataRow, row2, TreeField,dataRow["ma_nh"].ToString(), DescriptionFields);
                    // Marked as generated so the next CreateGroup or CreateTree call removes it.
                    row2["ftag"] = 1;
                    dtParent.Rows.Add(row2);
                }
                else row2 = rows2[0].Row;

                // Every child adds its amounts, whether or not it created the parent; children
                // with 5 and 7 leave the parent at 12.
                foreach (string field in arrSum)
                    row2[field] = Sys.Data.ToDec(row2[field]) + Sys.Data.ToDec(row[field]);
            }
            return dtParent;
        }



        #endregion

        #region support functions

        /// <summary>
        /// Walks the view in sort order numbering col from 1; a row whose col is blank restarts the
        /// count and stays blank, so only rows already holding a value get numbered, counting
        /// afresh after each blank row. Given description fields it also trims them, removing
        /// indentation.
        /// </summary>
        private static void ResetStt(DataView dv, string col,string DescriptionFields)
        {
            if (string.IsNullOrEmpty(col) || !dv.Table.Columns.Contains(col)) return;
            string[] arrDes = DescriptionFields.Split(';');
            // Splitting "" yields one empty name, so an empty list is used to skip trimming.
            if (DescriptionFields == "") arrDes = new string[0];
            int count = 1;
            foreach (DataRowView drv in dv)
            {
                foreach (string s in arrDes)
                    drv[s] = drv[s].ToString().Trim();
                if (drv[col].ToString().Trim() == "")
                {
                    count = 1;
                    continue;
                }
                drv[col] = count++;
            }

        }

        /// <summary>
        /// Fills each description column of dr with the group name indented GroupOrder*2 spaces:
        /// the first column gets ten_nh or the Vietnamese label, later columns ten_nh2 or the
        /// English one. A blank code gives the no-group label; a code missing under loai_nh GroupNo
        /// gives the deleted-group label.
        /// </summary>
        private static void GetGroupName(DataTable dtGroupInfo, DataRow dr, string GroupNo, int GroupOrder,
            string GroupValue, string DescriptionFields)
        {
            try
            {
                string space = GroupOrder > 0 ? new string(' ', GroupOrder * 2) : "";
                GroupValue = string.IsNullOrEmpty(GroupValue) ? "" : GroupValue;
                // FindRows matches the key array against the view's sort columns, so the sort must
                // be loai_nh then ma_nh.
                dtGroupInfo.DefaultView.Sort = "loai_nh,ma_nh";
                DataRowView[] foundRows =
                    dtGroupInfo.DefaultView.FindRows(new object[] {Int32.Parse(GroupNo), GroupValue});
                var arrDes = DescriptionFields.Split(';');
                for (int i = 0; i < arrDes.Count(); i++)
                {
                    var des = arrDes[i];
                    if (GroupValue.Trim() == "")
                        dr[des] = space + (i == 0 ? "<Không phân nhóm>" : "<No group define>");
                    else
                        if (foundRows.Count() > 0)
                            dr[des] = space + string.Format("<{0}>", i == 0 ? foundRows[0]["ten_nh"] : foundRows[0]["ten_nh2"]);
                        else
                            dr[des] = space + (i == 0 ? "<Nhóm đã bị xóa>" : "<Deleted group define>");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Looks TreeValue up under the loai_nh given by TreeField's last digit and passes the
        /// match, or null, to AddTreeSpace.
        /// </summary>
        private static void GetTreeName(DataTable dtGroupInfo, DataRow dr, string TreeField,
            string TreeValue, string DescriptionFields)
        {
            try
            {
                //LeafTree
                int GroupOrder = Sys.Data.TryToInt(TreeField.Substring(TreeField.Length - 1));
                
                TreeValue = string.IsNullOrEmpty(TreeValue) ? "" : TreeValue;
                dtGroupInfo.DefaultView.Sort = "loai_nh,ma_nh";

                DataRowView[] foundRows =
                    dtGroupInfo.DefaultView.FindRows(new object[] { GroupOrder, TreeValue });
                if (foundRows.Length > 0)
                    AddTreeSpace(foundRows[0], dr, TreeField, TreeValue, DescriptionFields);
                else AddTreeSpace(null, dr, TreeField, TreeValue, DescriptionFields);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// With a catalogue entry g, indents by bac_cay*2 spaces and copies tree_sort into fsort;
        /// without one fsort is "ZZZZZZ", one Z shorter than the "ZZZZZZZ" AddLeafTreeSpace gives
        /// blank-code details, so that summary sorts just before them. Blank codes get unindented
        /// no-group labels.
        /// </summary>
        private static void AddTreeSpace(DataRowView g, DataRow dr, string TreeField, string TreeValue, string DescriptionFields)
        {
            //LeafTree
            string space = "";
            if (g != null)
            {
                int k = Sys.Data.ToInt(g["bac_cay"]);
                space = k > 0 ? new string(' ', k * 2) : "";
                dr["fsort"] = g["tree_sort"];
            }
            else dr["fsort"] = "ZZZZZZ";

            var arrDes = DescriptionFields.Split(';');

            for (int i = 0; i < arrDes.Count(); i++)
            {
                var des = arrDes[i];

                if (TreeValue.Trim() == "")
                {
                    dr[des] = (i == 0 ? "<Không phân nhóm>" : "<No group define>");
                    continue;
                }

                if (g == null)
                    dr[des] = (i == 0 ? "<Nhóm đã bị xóa>" : "<Deleted group define>");
                else
                    dr[des] = space + string.Format("<{0}>", (i == 0 ? g["ten_nh"] : g["ten_nh2"]));
            }

        }

        /// <summary>
        /// Prefixes every description with space after trimming, so repeated calls do not stack
        /// indentation, and empties fsort for CreateGroup's appends.
        /// </summary>
        private static void AddGroupSpace(DataTable dtData, string space, string DescriptionFields)
        {
            try
            {
                string[] arrDes = DescriptionFields.Split(';');
                foreach (DataRow dr in dtData.Rows)
                {
                    dr["fsort"] = "";
                    foreach (var des in arrDes)
                        dr[des] = space + dr[des].ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Prepares detail rows for the tree: fsort becomes the row's code, or "ZZZZZZZ" when
        /// blank, and descriptions are trimmed. Each detail whose code is catalogued under this
        /// loai_nh then takes the group's tree_sort as fsort and is indented (bac_cay + 1)*2
        /// spaces, one step deeper than its summary row; bac_cay 2 gives a 4-space header and
        /// 6-space details.
        /// </summary>
        private static void AddLeafTreeSpace(DataTable dtGroupInfo, DataTable dtData, string TreeField, string DescriptionFields)
        {
            //LeafTree
            try
            {
                int GroupOrder = Sys.Data.TryToInt(TreeField.Substring(TreeField.Length - 1));
                DataView dataView = new DataView(dtData);
                dataView.Sort = TreeField;
                string[] arrDes = DescriptionFields.Split(';');
                foreach (DataRowView drv in dataView)
                {
                    if (drv[TreeField].ToString().Trim() == "") drv["fsort"] = "ZZZZZZZ";
                    else drv["fsort"] = drv[TreeField];
                    foreach (var s in arrDes)
                        drv[s] = drv[s].ToString().Trim();
                }

                var columnView = new DataView(dtGroupInfo);
                columnView.Sort = "loai_nh,ma_nh";
                columnView.RowFilter = string.Format("loai_nh = '{0}'", GroupOrder);
                foreach (DataRowView drv in columnView)
                {
                    // dataView is sorted on TreeField, so this returns every detail with the
                    // group's code.
                    DataRowView[] data = dataView.FindRows(drv["ma_nh"]);
                    if (data.Length == 0) continue;

                    int num = Sys.Data.ToInt(drv["bac_cay"]) + 1;
                    string aString = num > 0 ? new string(' ', num * 2) : "";
                    foreach (DataRowView drv2 in data)
                    {
                        drv2["fsort"] = drv["tree_sort"];
                        foreach (string s in arrDes)
                            drv2[s] = aString + drv2[s].ToString().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Adds only missing helper columns, keeping existing ones and their values. ftag is a
        /// string column defaulting to "0", so details read "0" while generated rows are set to 1,
        /// which the "ftag = 1" filter and the ftag DESC sort rely on.
        /// </summary>
        private static void AddColumnForGroup(DataTable table)
        {
            if (!table.Columns.Contains("fsort")) table.Columns.Add("fsort", typeof(string));
            if (!table.Columns.Contains("ftag"))
            {
                DataColumn dc = new DataColumn("ftag");
                dc.DefaultValue = "0";
                table.Columns.Add(dc);
            }
            if (!table.Columns.Contains("stt")) table.Columns.Add("stt", typeof(int));
            if (!table.Columns.Contains("bac_cay")) table.Columns.Add("bac_cay", typeof(int));

        }

        /// <summary>
        /// Clearing Sort returns the view to table order before renumbering, and descriptions lose
        /// indentation from an earlier grouping.
        /// </summary>
        private static void Reset(DataView dvData,string SortFields, string colresetStt,string DescriptionFields)
        {
            dvData.Sort = "";
            ResetStt(dvData, colresetStt, DescriptionFields);
        }
        #endregion
        
    }
}

/*
 * A column-picking dialog lets the user add columns from a related table for one field of a
 * dynamic report. The caller sets tbLstCol, tbUsed, parentRow and field before showing it. On
 * load, it finds catalog rows in DmdmInfo whose doi_ma list contains the field, then looks up
 * detail rows of the same procedure for other tables. The first detail row whose ten_bang matches
 * a catalog ma_dm supplies tableJoin and a column spec, from which the candidate grid is built in
 * tbLstCol's schema. On OK, checked candidates are copied into tbUsed and unchecked ones are
 * removed; fieldResult ends up holding the first column name added.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System;

namespace LorlaNor.SM.FormBrowseDynamic
{
    /// <summary>
    /// Interaction logic for FrmSelectSubColumn.xaml
    /// </summary>
    public partial class FrmSelectSubColumn : Form
    {
        public FrmSelectSubColumn()
        {
            InitializeComponent();
            this.GridMain.Margin = new Thickness(0,0,0,-7);
            
        }

        /// <summary>
        /// Supplies only the schema for candidate rows: column 0 holds the field name, 1 the
        /// header, 2 the raw spec, 4 the isused flag and 5 the key_join.
        /// </summary>
        public DataTable tbLstCol; // bang chua cac cot co the lua chon
        /// <summary>
        /// Holds the columns already chosen, matched by "field" and "col_join" and ordered by
        /// "position"; OK edits this table in place.
        /// </summary>
        public System.Data.DataTable tbUsed; // bang cac cot da duoc chon
        /// <summary>
        /// When this row belongs to tbUsed, new columns are inserted right after its position;
        /// otherwise they are appended.
        /// </summary>
        public DataRowView parentRow;
        public string field="";
        public string fieldResult="";
        private string tableJoin;

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            
         
            // The four patterns match field as a whole item of the semicolon list in doi_ma: in
            // the middle, first, last or alone. For example, field "ma_kh" matches "ma_kh;ma_ncc"
            // through the second pattern.
            DataRow[] rows = StartupBase.SysObj.DmdmInfo.Select("doi_ma LIKE '%;" + field + ";%' OR doi_ma LIKE '" + field + ";%' OR doi_ma LIKE '%;" + field + "' OR doi_ma LIKE '" + field + "'");
            // If nothing matches, the grid gets no data source, and OK then only closes the
            // dialog.
            if (rows.Length > 0) // truong hop la ma
            {
                SqlCommand sqlGetSubTable = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE @procedure AND ten_bang NOT LIKE @ten_bang");
                sqlGetSubTable.Parameters.AddWithValue("@procedure", "" + FormBrowseDynamic.procedure);
                sqlGetSubTable.Parameters.AddWithValue("@ten_bang", "" + FormBrowseDynamic.ten_bang);
                DataTable dtSubTable = Sql.ExcuteReader(sqlGetSubTable).Tables[0];
                if (dtSubTable.Rows.Count > 0)
                {
                    DataRow row = null;
                    // Detail rows are scanned in query order, and the first one whose trimmed
                    // ten_bang equals any matched ma_dm is taken.
                    foreach (DataRow sRow in dtSubTable.Rows)
                    {
                        foreach (DataRow dmRow in rows)
                        {
                            if (sRow["ten_bang"].ToString().Trim().Equals(dmRow["ma_dm"].ToString().Trim()))
                            {
                                row = sRow;
                                break;
                            }
                        }
                        if (row != null) break;
                    }

                    if (row != null)
                    {
                        tableJoin = row["ten_bang"].ToString();
                        DataTable tb1 = tbLstCol.Clone();
                        string[] _fields;
                        // M_LAN "V" picks the vbrowse spec, and any other value picks ebrowse.
                        if (StartupBase.M_LAN == "V")
                        {
                            _fields = row["vbrowse"].ToString().Split(';');
                        }
                        else
                        {
                            _fields = row["ebrowse"].ToString().Split(';');
                        }
                        
                        // The spec has items separated by ';', and each item has parts separated
                        // by ':'. For "ten_kh:h=Name", column 0 gets "ten_kh", column 1 gets
                        // "Name" and column 2 gets the whole item. An empty spec still yields one
                        // row with an empty name.
                        for (int i = 0; i < _fields.Length; i++)
                        {
                            string v = _fields[i];
                            string[] item = v.Split(':');
                            DataRow dr = tb1.NewRow();
                            for (int j = 0; j < item.Length; j++)
                            {
                                if (j == 0)
                                {
                                    dr[0] = item[j];
                                    dr[4] = 0;
                                }
                                else if (dr != null)
                                {
                                    // jump lan1 lan2
                                    string[] p = item[j].Split('=');
                                    // Only a part of the form "h=value" (the key in any case) sets
                                    // the header; any other part, or one with more than one '=',
                                    // is skipped.
                                    if (p.Length == 2 && p[0].ToLower().Equals("h")) dr[1] = p[1];
                                }


                            }
                            dr[2] = v;
                            dr[5] = row["key_join"];

                            // The candidate starts ticked when tbUsed already holds this field
                            // joined on the same col_join.
                            DataRow[] rowIsUsed = tbUsed.Select("field LIKE '" + dr[0].ToString() + "' and col_join LIKE '" + field + "'");
                            if (rowIsUsed.Length != 0)
                            {
                                dr["isused"] = 1;
                            }

                            tb1.Rows.Add(dr);
                            
                        }
                        GrdListSubCol.DataSource = tb1.DefaultView;
                        return;
                    }
                }
            }
           
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            
            DataView v = this.GrdListSubCol.DataSource as DataView;
            if (v == null)
            {
                this.Close();
                return;
            }
            // The branch depends on whether parentRow is a row of tbUsed itself.
            if (ReferenceEquals(tbUsed, parentRow.Row.Table))
            {

                
                int position = Convert.ToInt16(parentRow["position"]);
                // Rows after the parent are collected before any additions, so the new rows are
                // not shifted by the loop below.
                DataRow[] rowsAfter = tbUsed.Select("position > " + position.ToString());
                int pos = 1;
                foreach (DataRowView dv in v)
                {
                    if (Convert.ToInt16(dv["isused"]) == 1)
                    {
                        DataRow[] rowIsUsed = tbUsed.Select("field LIKE '" + dv[0].ToString() + "' and col_join LIKE '" + field + "'");
                        if (rowIsUsed.Length == 0)
                        {
                            DataRow dr = tbUsed.NewRow();
                            
                            if (string.IsNullOrEmpty(fieldResult))
                            {
                                fieldResult = dv[0].ToString();
                            }
                            
                            dr[0] = dv[0];
                            dr[1] = dv[1];
                            dr[2] = dv[2];
                          
                            // New rows are numbered position+1, position+2, and so on. With a
                            // parent at 3 and two additions, they get 4 and 5, and pos ends at 3.
                            dr[3] = position + pos;
                            dr[4] = field;
                            dr[5] = tableJoin;
                            // tbUsed columns are filled as 3 for position, 4 for col_join (set to
                            // field), 5 for the joined table and 6 for the candidate's key_join.
                            dr[6] = dv[5];
                            tbUsed.Rows.Add(dr);
                            pos++;
                        }
                    }
                    else
                    {
                        // When a candidate is unticked, its existing rows are deleted, and
                        // AcceptChanges removes them from the table.
                        DataRow[] rowUnUsed = tbUsed.Select("field LIKE '" + dv[0].ToString() + "' and col_join LIKE '" + field + "'");
                        if (rowUnUsed.Length != 0)
                        {
                            foreach (DataRow row in rowUnUsed)
                            {
                                row.Delete();
                            }
                            tbUsed.AcceptChanges();
                        }
                    }
                }
                // Rows removed above are now Detached and are skipped. The rest move up by the
                // final pos; in the example above, a row at 4 moves to 7.
                foreach (DataRow row in rowsAfter)
                {
                    if (row.RowState != DataRowState.Detached)
                    {
                        row["position"] = Convert.ToInt32(row["position"]) + pos;
                    }
                }
            }
            else // moi them lan dau
            {
               
                // Field<int> requires every position to be a non-null int. With an empty table
                // maxPos stays 0, so the first added column gets position 1.
                int maxPos = 0;
                foreach (DataRow dr in tbUsed.Rows)
                {
                    int pos = dr.Field<int>("position");
                    maxPos = Math.Max(maxPos, pos);
                }
           
                foreach (DataRowView dv in v)
                {
                    if (Convert.ToInt16(dv["isused"]) == 1)
                    {

                        DataRow[] rowIsUsed = tbUsed.Select("field LIKE '" + dv[0].ToString() + "' and col_join LIKE '" + field + "'");
                        if (rowIsUsed.Length == 0)
                        {
                            DataRow dr = tbUsed.NewRow();

                            if (string.IsNullOrEmpty(fieldResult))
                            {
                                fieldResult = dv[0].ToString();
                            }

                            dr[0] = dv[0];
                            dr[1] = dv[1];
                            dr[2] = dv[2];

                            dr[3] = maxPos + 1;
                            dr[4] = field;
                            dr[5] = tableJoin;
                            dr[6] = dv[5];
                            // Only on this path, candidate column 7 is also copied into tbUsed
                            // column 8.
                            dr[8] = dv[7];
                            tbUsed.Rows.Add(dr);
                            maxPos++;
                        }

                    }
                    else
                    {
                        DataRow[] rowUnUsed = tbUsed.Select("field LIKE '" + dv[0].ToString() + "' and col_join LIKE '" + field + "'");
                        if (rowUnUsed.Length != 0)
                        {
                            foreach (DataRow row in rowUnUsed)
                            {
                                row.Delete();
                            }
                            tbUsed.AcceptChanges();
                        }
                    }
                }
       
               
            }
            this.Close();
            
        }
        
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel closes the dialog without touching tbUsed.
            this.Close();
        }
        
    }
}

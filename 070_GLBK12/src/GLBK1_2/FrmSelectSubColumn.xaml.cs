/*
 * Lets the user pick extra columns from a lookup table joined to one parent field and appends the
 * chosen ones to the caller's tbUsed table. On load, the DmdmInfo entries whose doi_ma list
 * contains field are used to choose the first matching dynamicreportDetail row. Its browse spec is
 * parsed into candidate rows shaped like tbLstCol, skipping columns already added for this field.
 * On OK, the checked candidates are copied into tbUsed. They are placed right after parentRow,
 * with later positions shifted, or else after the current highest position. The caller sets field,
 * tbLstCol, tbUsed and parentRow before the form loads.
 */
using JalroTra;
using SysLib;
using System;
using System.Windows;
using System.Windows.Data;
using System.Data;
using System.Data.SqlClient;

namespace GLBK1_2
{
    /// <summary>
    /// Returns false for null, UnsetValue, empty or whitespace text and true for any other text;
    /// ConvertBack returns null, so target changes are not converted back.
    /// </summary>
    [ValueConversion(typeof(string), typeof(bool))]
    class BindingCheckBox : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.Equals(DependencyProperty.UnsetValue)) return false;
            if (!String.IsNullOrEmpty(value.ToString().Trim())) return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
    /// <summary>
    /// Interaction logic for FrmSelectSubColumn.xaml
    /// </summary>
    public partial class FrmSelectSubColumn : JalroTra.Form
    {
        /// <summary>
        /// Parent column name; it is matched against the doi_ma entries and stored in the col_join
        /// column of every added row.
        /// </summary>
        public string @field = "";
        /// <summary>
        /// Only the schema of tbLstCol is used: it is cloned into the candidate table and filled by
        /// column index.
        /// </summary>
        public DataTable tbLstCol;
        /// <summary>
        /// The caller's table of chosen columns; OK adds rows to it in place and may renumber its
        /// position values.
        /// </summary>
        public DataTable tbUsed;
        public DataRowView parentRow;
        /// <summary>
        /// Receives the field name of the first row added, unless the caller already set it to a
        /// non-empty value.
        /// </summary>
        public string fieldResult = "";
        /// <summary>
        /// Set in Form_Loaded from the matched ten_bang and written into column 5 of every row
        /// added on OK.
        /// </summary>
        private string tableJoin;

        public FrmSelectSubColumn()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
        }

        #region Event

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The four patterns match field only as a whole entry of a semicolon list, e.g. for
            // field ma_kh the values "a;ma_kh;b", "ma_kh;b", "a;ma_kh" and "ma_kh" match but
            // "ma_kh2;b" does not.
            DataRow[] lst = StartupBase.SysObj.DmdmInfo.Select("doi_ma LIKE '%;" + @field + ";%' OR doi_ma LIKE '" + @field + ";%' OR doi_ma LIKE '%;" + @field + "' OR doi_ma LIKE '" + @field + "'");
            if (lst.Length > 0)
            {
                // If this returns no rows or none match, the grid gets no DataSource and OK just
                // closes.
                SqlCommand cmd = new SqlCommand("select * from dynamicreportDetail where [procedure] LIKE 'GLBK1_2.exe' AND ten_bang NOT LIKE 'v_GLBK1_2'");
                DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow drNew = null;
                    // The first detail row, in query order, whose ten_bang equals any matched
                    // ma_dm wins; the inner break leaves drNew set, so the outer loop stops too.
                    foreach (DataRow row in dt.Rows)
                    {
                        foreach (DataRow drDmdm in lst)
                        {
                            if (row["ten_bang"].ToString().Trim().Equals(drDmdm["ma_dm"].ToString().Trim()))
                            {
                                drNew = row;
                                break;
                            }
                        }

                        if (drNew != null)
                        {
                            break;
                        }
                    }

                    if (drNew != null)
                    {
                        tableJoin = drNew["ten_bang"].ToString();
                        DataTable dtSource = tbLstCol.Clone();
                        // Entries are separated by ';' and parts by ':'. The first part is the
                        // column name, and a part "h=..." (key in any case) supplies the header.
                        // Other parts are ignored, e.g. "ten_kh:h=Name" gives name ten_kh and
                        // header Name.
                        string[] arrBrowse = drNew["browse"].ToString().Split(new char[] { ';' });
                        foreach (string b in arrBrowse)
                        {
                            string[] arrColumn = b.Split(new char[] { ':' });
                            DataRow drCol = dtSource.NewRow();
                            for (int i = 0; i < arrColumn.Length; i++)
                            {
                                if (i == 0)
                                {
                                    drCol[0] = arrColumn[i];
                                    drCol[4] = 0;
                                }
                                else if (drCol != null)
                                {
                                    string[] arr = arrColumn[i].Split(new char[] { '=' });
                                    if (arr.Length == 2 && arr[0].ToLower().Equals("h"))
                                    {
                                        drCol[1] = arr[1];
                                    }
                                }
                            }

                            // Column 2 keeps the whole raw entry and column 5 the join key, which
                            // OK later copies into column 6 of tbUsed.
                            drCol[2] = b;
                            drCol[5] = drNew["key_join"];
                            // Drops candidates already added to tbUsed under this same parent
                            // field.
                            DataRow[] rows = tbUsed.Select("field LIKE '" + drCol[0].ToString() + "' and col_join LIKE '" + field + "'");
                            if (rows.Length == 0)
                                dtSource.Rows.Add(drCol);
                        }
                        this.GrdListSubCol.DataSource = dtSource.DefaultView;
                    }
                }
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The view is null when Form_Loaded found no match, so there is nothing to add.
            DataView dv = this.GrdListSubCol.DataSource as DataView;
            if (dv == null)
            {
                this.Close();
                return;
            }
                // Reference comparison: if parentRow belongs to tbUsed, the new rows go right
                // after it; otherwise they are appended after the highest position.
                if (tbUsed == parentRow.Row.Table)
                {
                    // Counts the checked rows so later rows can make room. For example, with
                    // parent position 3 and 2 checked rows, positions 4 and 5 become 6 and 7 and
                    // the new rows take 4 and 5.
                    int nSelect = dv.Table.Select("isused = 1").Length;
                    if (nSelect > 0)
                    {
                        int parentPosition = Convert.ToInt16(parentRow["position"]);
                        DataRow[] existYet = tbUsed.Select("position > " + parentPosition);
                        foreach (DataRow row in existYet)
                        {
                            row["position"] = Convert.ToInt32(row["position"]) + nSelect;
                        }

                        int count = 1;
                        foreach (var item in dv)
                        {
                            DataRowView row = (DataRowView)item;
                            if (Convert.ToInt16(row["isused"]) == 1)
                            {
                                DataRow dr = tbUsed.NewRow();
                                if (String.IsNullOrEmpty(fieldResult)) fieldResult = row[0].ToString();
                                dr[0] = row[0];
                                dr[1] = row[1];
                                dr[2] = row[2];
                                dr[3] = parentPosition + count;
                                dr[4] = @field;
                                dr[5] = tableJoin;
                                dr[6] = row[5];
                                tbUsed.Rows.Add(dr);
                                count++;
                            }
                        }
                    }
                }
                else
                {
                    // max starts at 0, so with an empty tbUsed the first added row gets position
                    // 1; Field<int> throws if a position value is null or not an int.
                    int max = 0;
                    foreach(DataRow row in tbUsed.Rows)
                    {
                        int nNewValue = row.Field<int>("position");
                        max = Math.Max(max ,nNewValue);
                    }

                    // Each checked row takes max+1 and max then advances, e.g. after a current
                    // maximum of 7 the new rows get 8, 9 and so on.
                    foreach (var item in dv)
                    {
                        DataRowView row = (DataRowView)item;
                        if (Convert.ToInt16(row["isused"]) == 1)
                        {
                            DataRow dr = tbUsed.NewRow();
                            if (String.IsNullOrEmpty(fieldResult)) fieldResult = row[0].ToString();
                            dr[0] = row[0];
                            dr[1] = row[1];
                            dr[2] = row[2];
                            dr[3] = max + 1;
                            dr[4] = @field;
                            dr[5] = tableJoin;
                            dr[6] = row[5];
                            tbUsed.Rows.Add(dr);
                            max++;
                        }
                    }
                }

            this.Close();
        }

        /// <summary>
        /// Cancel closes without changing tbUsed or fieldResult.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}

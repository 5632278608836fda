/*
 * Edits a browse format string made of pipe-separated segments, where each segment is a list of
 * column specs separated by semicolons and each spec is a name followed by colon-separated codes.
 * The text in txtStrBrowse1 is split into segments listed in cbChuoi. Choosing one parses its
 * specs into ColumnInfo objects, which are turned by reflection into a DataTable bound to
 * GrdListStrBrowse. Grid edits, check box clicks, deletions and new rows rebuild the segment from
 * the grid rows and rejoin all segments into txtStrBrowse. The Dmbrowse table, read once in the
 * constructor, serves F9, which fills the selected rows with stored formats, and F4, which writes
 * their formats back to the database. The button copies the result to the clipboard, sets isOk and
 * closes.
 */
using JalroTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Gltctm200
{
    /// <summary>
    /// Interaction logic for FrmStrBrowse2.xaml
    /// </summary>
    public partial class FrmStrBrowse2 : Form
    {
        /// <summary>
        /// One entry per pipe segment of the input, in order. The index matches the cbChuoi item
        /// index, and RefreshStringBrowse writes each rebuilt segment back at that index.
        /// </summary>
        List<string> ListStrField = new List<string>();
        /// <summary>
        /// Parsed columns of the selected segment only; cleared and refilled on every selection.
        /// </summary>
        List<ColumnInfo> ListField = new List<ColumnInfo>();
        /// <summary>
        /// Holds the last non-negative index chosen in cbChuoi.
        /// </summary>
        int icbChuoi = -1;
        /// <summary>
        /// In-memory copy of dmbrowse with columns id, id0 and stringbrowse in that order. F4 adds
        /// rows to its clone by position, so it depends on this order.
        /// </summary>
        DataTable Dmbrowse = new DataTable();
        /// <summary>
        /// Set to true only by Button_Click, so after the window closes it tells the caller whether
        /// the result was accepted.
        /// </summary>
        public bool isOk = false;
        string M_LAN = string.Empty, M_Connect_String = string.Empty;
        /// <summary>
        /// Loaded on the first F9 when M_LAN is not "V"; it stays null when M_LAN is "V".
        /// </summary>
        DataTable LanguageDictionary;

        /// <summary>
        /// strBrowse is the initial format text. The connection string is used here and kept for
        /// the database work done by F9 and F4.
        /// </summary>
        public FrmStrBrowse2(string strBrowse, string M_Connect_String, string M_LAN)
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(FrmStrBrowse2_Loaded);

            cbChuoi.SelectionChanged += new SelectionChangedEventHandler(cbChuoi_SelectionChanged);

            // Setting the text does not parse it; parsing starts from the Loaded handler.
            txtStrBrowse1.Text = strBrowse;

            GrdListStrBrowse.Focus();

            // The whole dmbrowse table is read once here, and every later lookup by id uses this
            // copy.
            SqlConnection cn1 = new SqlConnection(M_Connect_String);
            cn1.Open();
            SqlCommand cm1 = new SqlCommand();
            // Each row keeps both id and id0, so GetStringBrowse can follow id0 links in memory
            // without another query.
            cm1.CommandText = "SELECT id,id0,(CASE WHEN dbo.TRIM(ISNULL(id0,'')) LIKE '' THEN stringbrowse ELSE (SELECT stringbrowse FROM dmbrowse WHERE id = a.id) END) AS stringbrowse ";
            cm1.CommandText += "FROM dmbrowse a";
            cm1.Connection = cn1;
            SqlDataAdapter da1 = new SqlDataAdapter(cm1);
            da1.Fill(Dmbrowse);
            // The constructor itself uses the parameter; the fields are set for the handlers that
            // run later.
            this.M_Connect_String = M_Connect_String;
            this.M_LAN = M_LAN;
        }

        void FrmStrBrowse2_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
            // The handler ignores its arguments, so nulls are passed. This parses the input and
            // selects the first segment, which raises cbChuoi_SelectionChanged and fills the grid.
            txtStrBrowse1_LostFocus(null, null);

            // Queued at Background priority, so it runs only after the loading work queued at
            // higher priorities has finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                GrdListStrBrowse.FieldLayoutSettings.AllowDelete = true;
            }
            ));
        }

        void cbChuoi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items in InitCbChuoi can drop SelectedIndex to -1 and raise this event;
            // the guard skips that case.
            if (cbChuoi.SelectedIndex >= 0)
            {
                icbChuoi = cbChuoi.SelectedIndex;
                InitGrdListStrBrowse(cbChuoi.SelectedIndex);
            }
        }

        /// <summary>
        /// Splits the trimmed input on '|' into one combo item per segment, labelled with its
        /// index. For example, "A:100;B|C" gives items "0" and "1" and ListStrField ["A:100;B",
        /// "C"]. Empty or whitespace-only text leaves the previous items and list as they were.
        /// </summary>
        private void InitCbChuoi()
        {
            string strBrowse = txtStrBrowse1.Text.Trim();
            if (!String.IsNullOrEmpty(strBrowse))
            {
                ListStrField.Clear();
                cbChuoi.Items.Clear();
                for (int i = 0; i < strBrowse.Split('|').Length; i++)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = i.ToString();
                    cbChuoi.Items.Add(cbi);
                    ListStrField.Add(strBrowse.Split('|')[i]);
                }
            }
        }

        /// <summary>
        /// Returns the trimmed stringbrowse of the first row whose id matches name. When that row
        /// has a non-empty id0, it returns the result for id0 instead. For example, if row X has
        /// id0 "Y" and row Y holds "Ma:80:h=Code", then GetStringBrowse("X") returns
        /// "Ma:80:h=Code". It returns "" when no row matches or when an exception is shown.
        /// </summary>
        public string GetStringBrowse(string name)
        {
            string strBrowse = "";
            try
            {
                // The LIKE filter has quotes doubled, but % and _ in the name still act as
                // wildcards in DataTable.Select. Only the in-memory table is searched, which holds
                // the rows loaded in the constructor and the rows inserted with F4 in this window.
                DataRow[] drs = Dmbrowse.Select("id like '" + name.Replace("'", "''") + "'");
                if (drs.Length > 0)
                {
                    DataRow dr = drs[0];
                    if (dr["id0"] != DBNull.Value && !String.IsNullOrEmpty(dr["id0"].ToString()))
                    {
                        // The row's own stringbrowse is ignored whenever id0 is set; only the
                        // linked row counts.
                        return GetStringBrowse(dr["id0"].ToString());
                    }
                    strBrowse = dr["stringbrowse"].ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strBrowse;
        }

        /// <summary>
        /// Parses segment i. Each ';' part is "name:code:code...": codes without '=' are flags or a
        /// width, and codes with '=' are key/value pairs. For example, "Ma:80:h=Code:E" gives a
        /// column at Index 1 with Width 80, ColumnLabel "Code" and E set. Any exception, such as an
        /// index out of range, is shown, and the grid keeps its previous data.
        /// </summary>
        private void InitGrdListStrBrowse(int i)
        {
            try
            {
                // The part before the first ':' is the name; the rest are codes.
                string[] leftStrArray = ListStrField[i].Split(';');
                ListField.Clear();
                for (int j = 0; j < leftStrArray.Length; j++)
                {
                    string[] element = leftStrArray[j].Trim().Split(':');


                    ColumnInfo column = new ColumnInfo(element[0]);
                    // A 1-based position. RefreshStringBrowse sorts on it, so the column order
                    // survives grid sorting.
                    column.Index = j + 1;

                    for (int k = 1; k <= element.Length - 1; k++)
                    {
                        // Codes without '=' are matched as flags. Any code not listed falls to
                        // default and is read as a width, so a non-numeric unknown code throws and
                        // the whole segment is abandoned.
                        if (element[k].IndexOf('=') < 0)
                        {
                            // Codes are trimmed and upper-cased, so "e" and " E " both set E.
                            switch (element[k].Trim().ToUpper())
                            {
                                case "E":
                                    column.E = true;
                                    break;
                                case "N":
                                    column.N = true;
                                    break;
                                case "N0":
                                    column.N0 = true;
                                    break;
                                case "N1":
                                    column.N1 = true;
                                    break;
                                case "P0":
                                    column.P0 = true;
                                    break;
                                case "P1":
                                    column.P1 = true;
                                    break;
                                case "Q":
                                    column.Q = true;
                                    break;
                                case "R":
                                    column.R = true;
                                    break;
                                case "AS":
                                    column.AS = true;
                                    break;
                                case "NE":
                                    column.NE = true;
                                    break;
                                case "FL":
                                    column.FL = true;
                                    break;
                                case "S":
                                    column.S = true;
                                    break;
                                case "D":
                                    column.D = true;
                                    break;
                                case "NF":
                                    column.NF = true;
                                    break;
                                case "IV":
                                    column.IV = true;
                                    break;
                                case "HL":
                                    column.HL = true;
                                    break;
                                case "HC":
                                    column.HC = true;
                                    break;
                                case "HR":
                                    column.HR = true;
                                    break;
                                case "I0":
                                    column.I0 = true;
                                    break;
                                default:
                                    column.Width = Convert.ToDouble(element[k]);
                                    break;
                            }
                        }
                        else
                        {
                            // Only the first two '=' parts are used, so "h=a=b" gives the label
                            // "a". Keys other than H, S, SF and F are ignored. Note that "S" alone
                            // is a flag, while "S=..." sets S2.
                            string[] titleElement = element[k].Split('=');
                            switch (titleElement[0].Trim().ToUpper())
                            {
                                case "H":
                                    column.ColumnLabel = titleElement[1].Trim();
                                    break;
                                case "S":
                                    column.S2 = titleElement[1].Trim();
                                    break;
                                case "SF":
                                    column.SF = titleElement[1].Trim();
                                    break;
                                case "F":
                                    int f = -1;
                                    // TryParse sets f to 0 on failure, so "F=x" stores 0, which
                                    // RefreshStringBrowse then writes back as ":F=0".
                                    int.TryParse(titleElement[1].Trim(), out f);
                                    column.F = f;
                                    break;
                            }
                        }
                    }
                    ListField.Add(column);
                }
                // The grid lets go of the previous view before the new one is bound.
                GrdListStrBrowse.DataSource = null;
                // One column per public property of ColumnInfo, so the grid field names equal the
                // property names that Grd_KeyDown addresses through record.Cells.
                GrdListStrBrowse.DataSource = ToDataTable(ListField).DefaultView;
                // Rebuilds the segment at once, which rewrites its text in the fixed code order
                // that RefreshStringBrowse uses.
                RefreshStringBrowse();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a DataTable with one column per public instance property of T, typed by
        /// GetCoreType, and one row per item, with values read in the same property order.
        /// </summary>
        private DataTable ToDataTable<T>(List<T> items)
        {
            var tb = new DataTable(typeof(T).Name);

            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in props)
            {
                Type t = GetCoreType(prop.PropertyType);
                tb.Columns.Add(prop.Name, t);
            }

            foreach (T item in items)
            {
                var values = new object[props.Length];
                for (var i = 0; i < props.Length; i++)
                {
                    values[i] = props[i].GetValue(item, null);
                }

                tb.Rows.Add(values);
            }

            return tb;
        }

        /// <summary>
        /// True for reference types and for Nullable&lt;T&gt;; false for plain value types.
        /// </summary>
        public static bool IsNullable(Type t)
        {
            return !t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        /// <summary>
        /// Unwraps Nullable&lt;T&gt; to T, because DataTable columns cannot be typed as
        /// Nullable&lt;T&gt;. For example, int? gives int, while string and int come back
        /// unchanged.
        /// </summary>
        public static Type GetCoreType(Type t)
        {
            if (t != null && IsNullable(t))
            {
                if (!t.IsValueType)
                {
                    return t;
                }
                else
                {
                    return Nullable.GetUnderlyingType(t);
                }
            }
            else
            {
                return t;
            }
        }

        /// <summary>
        /// Turns each row into a T through getObject, passing the column names once. If ConvertAll
        /// throws, the catch returns the empty list it started with, never a partial one.
        /// </summary>
        private List<T> ConvertTo<T>(DataTable datatable) where T : new()
        {
            List<T> Temp = new List<T>();
            try
            {
                List<string> columnsNames = new List<string>();
                foreach (DataColumn DataColumn in datatable.Columns)
                    columnsNames.Add(DataColumn.ColumnName);
                // The column names are collected once here so that getObject does not read them
                // again for every row.
                Temp = datatable.AsEnumerable().ToList().ConvertAll<T>(row => getObject<T>(row, columnsNames));
                return Temp;
            }
            catch
            {
                return Temp;
            }

        }

        /// <summary>
        /// Fills each property whose name matches a column, ignoring case, with the row value
        /// converted by Convert.ChangeType. Empty values, including DBNull, whose text is empty,
        /// leave the default from new T(). For nullable properties "$" and "," are stripped first,
        /// so "1,250" becomes 1250. On any failure it returns the object filled so far.
        /// </summary>
        T getObject<T>(DataRow row, List<string> columnsName) where T : new()
        {
            T obj = new T();
            try
            {
                string columnname = "";
                string value = "";
                PropertyInfo[] Properties = typeof(T).GetProperties();

                foreach (PropertyInfo objProperty in Properties)
                {
                    columnname = columnsName.Find(name => name.ToLower() == objProperty.Name.ToLower());
                    if (!string.IsNullOrEmpty(columnname))
                    {
                        value = row[columnname].ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (Nullable.GetUnderlyingType(objProperty.PropertyType) != null)
                            {
                                value = row[columnname].ToString().Replace("$", "").Replace(",", "");
                                objProperty.SetValue(obj, Convert.ChangeType(value, Type.GetType(Nullable.GetUnderlyingType(objProperty.PropertyType).ToString())), null);
                            }
                            else
                            {
                                objProperty.SetValue(obj, Convert.ChangeType(value, Type.GetType(objProperty.PropertyType.ToString())), null);
                            }
                        }
                    }
                }
                return obj;
            }
            catch
            {
                return obj;
            }
        }

        /// <summary>
        /// Handles only changed cells of existing records. New rows are handled by the RecordAdded
        /// and RecordUpdated pair.
        /// </summary>
        private void GrdListStrBrowse_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (e.Cell.IsDataChanged)
            {
                if (!e.Cell.Record.IsAddRecord)
                {
                    // The sort is refreshed before the segment is rebuilt from the edited data.
                    GrdListStrBrowse.Records.RefreshSort();
                    RefreshStringBrowse();
                }
            }
        }

        private void checkbox_Click_GrdListStrBrowse(object sender, RoutedEventArgs e)
        {
            // Rebuilds the segment each time this handler fires.
            RefreshStringBrowse();
        }

        /// <summary>
        /// Serializes the grid rows, ordered by Index, as "name:width:h=label:S=..:SF=..:F=n:flags"
        /// joined by ';'. For example, a row Ma with Width 80, label Code and E set gives
        /// "Ma:80:h=Code:E". The result replaces the selected segment, and all segments are
        /// rejoined into txtStrBrowse. txtStrBrowse1 is left as it is.
        /// </summary>
        private void RefreshStringBrowse()
        {
            string StrBrowse = string.Empty;
            if (GrdListStrBrowse.DataSource != null)
            {
                // InitGrdListStrBrowse binds a DataView, so this cast matches what was bound.
                DataView dv = GrdListStrBrowse.DataSource as System.Data.DataView;
                // Ordering by Index makes the output independent of the grid's display sort. LINQ
                // orderby is stable, so rows sharing an Index keep their table order.
                var query = from element in ConvertTo<ColumnInfo>(dv.ToTable())
                            orderby element.Index
                            select element;
                foreach (ColumnInfo element in query.ToList())
                {
                    StrBrowse += element.ColumnName;
                    // Width is written whenever its text is non-empty.
                    if (!String.IsNullOrEmpty(element.Width.ToString()))
                    {
                        StrBrowse += ":";
                        StrBrowse += element.Width.ToString();
                    }
                    if (!String.IsNullOrEmpty(element.ColumnLabel))
                    {
                        StrBrowse += ":h=";
                        StrBrowse += element.ColumnLabel;
                    }
                    if (!String.IsNullOrEmpty(element.S2))
                    {
                        StrBrowse += ":S=";
                        StrBrowse += element.S2;
                    }
                    if (!String.IsNullOrEmpty(element.SF))
                    {
                        StrBrowse += ":SF=";
                        StrBrowse += element.SF;
                    }
                    // A negative F is left out, so -1 marks F as unset.
                    if (element.F >= 0)
                    {
                        StrBrowse += ":F=";
                        StrBrowse += element.F.ToString();
                    }
                    // Flags are appended in this fixed order, whatever their order in the input.
                    // The S flag and an S= value can both appear.
                    StrBrowse += element.E ? ":E" : "";
                    StrBrowse += element.N ? ":N" : "";
                    StrBrowse += element.N0 ? ":N0" : "";
                    StrBrowse += element.N1 ? ":N1" : "";
                    StrBrowse += element.P0 ? ":P0" : "";
                    StrBrowse += element.P1 ? ":P1" : "";
                    StrBrowse += element.Q ? ":Q" : "";
                    StrBrowse += element.R ? ":R" : "";
                    StrBrowse += element.AS ? ":AS" : "";
                    StrBrowse += element.S ? ":S" : "";
                    StrBrowse += element.NE ? ":NE" : "";
                    StrBrowse += element.FL ? ":FL" : "";
                    StrBrowse += element.D ? ":D" : "";
                    StrBrowse += element.IV ? ":IV" : "";
                    StrBrowse += element.NF ? ":NF" : "";
                    StrBrowse += element.HL ? ":HL" : "";
                    StrBrowse += element.HC ? ":HC" : "";
                    StrBrowse += element.HR ? ":HR" : "";
                    StrBrowse += element.I0 ? ":I0" : "";
                    StrBrowse += ";";

                }

                // Removes the trailing ';'. An empty grid gives an empty segment.
                if (!string.IsNullOrEmpty(StrBrowse))
                    StrBrowse = StrBrowse.Substring(0, StrBrowse.Length - 1);

                // With no selection the list is unchanged but still rejoined below.
                if (cbChuoi.SelectedIndex >= 0)
                    ListStrField[cbChuoi.SelectedIndex] = StrBrowse;

                // The other segments are written back exactly as they were split from the input.
                txtStrBrowse.Text = string.Join("|", ListStrField.ToArray());
            }
        }

        /// <summary>
        /// Rebuilds ListStrField from txtStrBrowse1 each time it loses focus, so segments changed
        /// in the grid are replaced by the input text. Setting index 0 after the items were cleared
        /// raises SelectionChanged and reloads the grid.
        /// </summary>
        private void txtStrBrowse1_LostFocus(object sender, RoutedEventArgs e)
        {
            InitCbChuoi();
            if (cbChuoi.Items.Count > 0)
                cbChuoi.SelectedIndex = 0;
        }

        /// <summary>
        /// TextBox.Copy puts the selected result on the clipboard before the window closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            txtStrBrowse.SelectAll();
            txtStrBrowse.Copy();
            isOk = true;
            this.Close();
        }

        private void GrdListStrBrowse_RecordsDeleted(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // Deleted rows are dropped from the segment text.
            RefreshStringBrowse();
        }

        /// <summary>
        /// Tags the new row. RecordUpdated then rebuilds once when that row is first updated and
        /// clears the tag, so later edits go through EditModeEnded.
        /// </summary>
        private void GrdListStrBrowse_RecordAdded(object sender, Infragistics.Windows.DataPresenter.Events.RecordAddedEventArgs e)
        {
            if (e.Record.IsAddRecord)
                e.Record.Tag = "IsAddRecord";
        }

        private void GrdListStrBrowse_RecordUpdated(object sender, Infragistics.Windows.DataPresenter.Events.RecordUpdatedEventArgs e)
        {
            if (e.Record.Tag is string && (string)e.Record.Tag == "IsAddRecord")
            {
                RefreshStringBrowse();
                e.Record.Tag = null;
            }
        }

        /// <summary>
        /// F9 fills the selected rows from the formats stored in Dmbrowse. F4 saves the selected
        /// rows' formats to dmbrowse, updating existing ids and bulk-inserting new ones.
        /// </summary>
        private void Grd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F9)
            {
                Infragistics.Windows.DataPresenter.SelectedRecordCollection src = GrdListStrBrowse.SelectedItems.Records;
                if (src.Count > 0)
                {

                    // The dictionary is read at most once per window, and only for a language
                    // other than "V".
                    if (LanguageDictionary == null && !M_LAN.Equals("V"))
                    {
                        SqlConnection cn = new SqlConnection(M_Connect_String);
                        try
                        {
                            cn.Open();
                            SqlCommand cm = new SqlCommand();
                            cm.CommandText = "SELECT * ";
                            cm.CommandText += "FROM LanguageDictionary";
                            cm.Connection = cn;
                            SqlDataAdapter da = new SqlDataAdapter(cm);
                            LanguageDictionary = new DataTable();
                            da.Fill(LanguageDictionary);

                            cn.Close();

                        }
                        catch (Exception ex)
                        {
                            // A failed load is tried again on the next F9.
                            LanguageDictionary = null;
                            MessageBox.Show(ex.Message);
                        }
                    }

                    // Each selected row's ColumnName is looked up through GetStringBrowse, which
                    // follows id0 links.
                    for (int i = 0; i < src.Count; i++)
                    {
                        Infragistics.Windows.DataPresenter.DataRecord record = src[i] as Infragistics.Windows.DataPresenter.DataRecord;
                        string StrBrowse = GetStringBrowse(record.Cells["ColumnName"].Value.ToString());
                        if (!string.IsNullOrEmpty(StrBrowse))
                        {
                            // Part 0 is skipped, as in parsing. Strings saved by F4 begin with
                            // ':', so their part 0 is empty.
                            string[] codeArr = StrBrowse.Split(':');
                            for (int j = 1; j <= codeArr.Length - 1; j++)
                            {
                                // Flags are only ever set to true here, never cleared, so checks
                                // already on a row stay on. A numeric code overwrites Width.
                                if (codeArr[j].IndexOf('=') < 0)
                                {
                                    switch (codeArr[j].Trim().ToUpper())
                                    {
                                        case "E":
                                            record.Cells["E"].Value = true;
                                            break;
                                        case "N":
                                            record.Cells["N"].Value = true;
                                            break;
                                        case "N0":
                                            record.Cells["N0"].Value = true;
                                            break;
                                        case "N1":
                                            record.Cells["N1"].Value = true;
                                            break;
                                        case "P0":
                                            record.Cells["P0"].Value = true;
                                            break;
                                        case "P1":
                                            record.Cells["P1"].Value = true;
                                            break;
                                        case "Q":
                                            record.Cells["Q"].Value = true;
                                            break;
                                        case "R":
                                            record.Cells["R"].Value = true;
                                            break;
                                        case "AS":
                                            record.Cells["AS"].Value = true;
                                            break;
                                        case "NE":
                                            record.Cells["NE"].Value = true;
                                            break;
                                        case "FL":
                                            record.Cells["FL"].Value = true;
                                            break;
                                        case "S":
                                            record.Cells["S"].Value = true;
                                            break;
                                        case "D":
                                            record.Cells["D"].Value = true;
                                            break;
                                        case "NF":
                                            record.Cells["NF"].Value = true;
                                            break;
                                        case "IV":
                                            record.Cells["IV"].Value = true;
                                            break;
                                        case "HL":
                                            record.Cells["HL"].Value = true;
                                            break;
                                        case "HC":
                                            record.Cells["HC"].Value = true;
                                            break;
                                        case "HR":
                                            record.Cells["HR"].Value = true;
                                            break;
                                        case "I0":
                                            record.Cells["I0"].Value = true;
                                            break;
                                        default:
                                            // Any other flag text is read as a width, using the
                                            // current culture.
                                            record.Cells["Width"].Value = Convert.ToDouble(codeArr[j]);
                                            break;
                                    }
                                }
                                else
                                {
                                    // Same key/value handling as in InitGrdListStrBrowse, except
                                    // that H captions may be translated.
                                    string[] titleElement = codeArr[j].Split('=');
                                    switch (titleElement[0].Trim().ToUpper())
                                    {
                                        case "H":
                                            string caption = titleElement[1].Trim();
                                            // When M_LAN is not "V" and the dictionary is loaded, the
                                            // stored caption is looked up by caption and replaced
                                            // by its ecaption. With no
                                            // match, the caption is cleared.
                                            if (!M_LAN.Equals("V") && LanguageDictionary != null)
                                            {
                                                DataRow[] foundRows = LanguageDictionary.Select("caption LIKE '" + caption.Replace("'", "''") + "'");
                                                if (foundRows.Length > 0)
                                                {
                                                    caption = foundRows[0]["ecaption"].ToString();
                                                }
                                                else caption = "";
                                            }
                                            record.Cells["ColumnLabel"].Value = caption;
                                            break;
                                        case "S":
                                            record.Cells["S2"].Value = titleElement[1].Trim();
                                            break;
                                        case "SF":
                                            record.Cells["SF"].Value = titleElement[1].Trim();
                                            break;
                                        case "F":
                                            int f = -1;
                                            // A failed parse stores 0, just as in
                                            // InitGrdListStrBrowse.
                                            int.TryParse(titleElement[1].Trim(), out f);
                                            record.Cells["F"].Value = f;
                                            break;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            else if (e.Key == Key.F4)
            {
                // Only the selected rows are saved.
                Infragistics.Windows.DataPresenter.SelectedRecordCollection src = GrdListStrBrowse.SelectedItems.Records;

                if (src.Count > 0)
                {

                    // A single confirmation covers the whole save; existing ids are asked about
                    // one by one below.
                    if (MessageBox.Show("Do you want to upload format on dmbrowse?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                    {
                        // Same schema as Dmbrowse but no rows; it collects the ids not yet present
                        // so they can be bulk-inserted together.
                        DataTable clone = Dmbrowse.Clone();

                        for (int i = 0; i < src.Count; i++)
                        {
                            Infragistics.Windows.DataPresenter.DataRecord record = src[i] as Infragistics.Windows.DataPresenter.DataRecord;
                            // The values are read from the record's cells, not from ListField.
                            ColumnInfo Column = new ColumnInfo(record);
                            string StrBrowse = "";

                            // The saved text omits the column name and so starts with ':'.
                            // GetStringBrowse and F9 skip part 0, so this works with them.
                            if (!String.IsNullOrEmpty(Column.Width.ToString()))
                            {
                                StrBrowse += ":";
                                StrBrowse += Column.Width.ToString();
                            }
                            if (!String.IsNullOrEmpty(Column.ColumnLabel))
                            {
                                StrBrowse += ":h=";
                                StrBrowse += Column.ColumnLabel;
                            }
                            if (!String.IsNullOrEmpty(Column.S2))
                            {
                                StrBrowse += ":S=";
                                StrBrowse += Column.S2;
                            }
                            if (!String.IsNullOrEmpty(Column.SF))
                            {
                                StrBrowse += ":SF=";
                                StrBrowse += Column.SF;
                            }
                            if (Column.F >= 0)
                            {
                                StrBrowse += ":F=";
                                StrBrowse += Column.F.ToString();
                            }
                            StrBrowse += Column.E ? ":E" : "";
                            StrBrowse += Column.N ? ":N" : "";
                            StrBrowse += Column.N0 ? ":N0" : "";
                            StrBrowse += Column.N1 ? ":N1" : "";
                            StrBrowse += Column.P0 ? ":P0" : "";
                            StrBrowse += Column.P1 ? ":P1" : "";
                            StrBrowse += Column.Q ? ":Q" : "";
                            StrBrowse += Column.R ? ":R" : "";
                            StrBrowse += Column.AS ? ":AS" : "";
                            StrBrowse += Column.S ? ":S" : "";
                            StrBrowse += Column.NE ? ":NE" : "";
                            StrBrowse += Column.FL ? ":FL" : "";
                            StrBrowse += Column.D ? ":D" : "";
                            StrBrowse += Column.IV ? ":IV" : "";
                            StrBrowse += Column.NF ? ":NF" : "";
                            StrBrowse += Column.HL ? ":HL" : "";
                            StrBrowse += Column.HC ? ":HC" : "";
                            StrBrowse += Column.HR ? ":HR" : "";
                            StrBrowse += Column.I0 ? ":I0" : "";

                            // The trimmed name, with quotes doubled, is matched against the
                            // in-memory ids.
                            DataRow[] drs = Dmbrowse.Select("id LIKE '" + record.Cells["ColumnName"].Value.ToString().Trim().Replace("'", "''") + "'");

                            if (drs.Length > 0)
                            {
                                // Each existing id asks for its own confirmation; answering No
                                // skips only that id.
                                if (MessageBox.Show("Format is exists.Do you want to upload format of " + record.Cells["ColumnName"].Value.ToString().Trim() + " on dmbrowse?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                {
                                    SqlConnection cn = new SqlConnection(M_Connect_String);

                                    try
                                    {
                                        cn.Open();
                                        SqlCommand cm = new SqlCommand();
                                        cm.CommandText = "UPDATE Dmbrowse ";
                                        cm.CommandText += "SET stringbrowse = @stringbrowse ";
                                        // The id parameter is used as a LIKE pattern.
                                        cm.CommandText += "where id LIKE @id";
                                        cm.Parameters.AddWithValue("@stringbrowse", StrBrowse);
                                        cm.Parameters.AddWithValue("@id", Column.ColumnName ?? "");
                                        cm.Connection = cn;
                                        cm.ExecuteNonQuery();

                                        cn.Close();
                                        // The in-memory rows are updated only after the database
                                        // update succeeds, so a later F9 sees the new format.
                                        foreach (DataRow r in drs) r["stringbrowse"] = StrBrowse;

                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                // Values are placed by position: id, an empty id0, then
                                // stringbrowse.
                                clone.Rows.Add(Column.ColumnName, "", StrBrowse);
                            }
                        }

                        if (clone.Rows.Count > 0)
                        {
                            SqlConnection cn = new SqlConnection(M_Connect_String);
                            cn.Open();
                            // The bulk insert runs inside a transaction, so the new rows are
                            // committed together or not at all.
                            SqlTransaction Tlk = cn.BeginTransaction();

                            SqlBulkCopy copy = new SqlBulkCopy(cn, SqlBulkCopyOptions.Default, Tlk);
                            SqlCommand cm = new SqlCommand();
                            cm.Transaction = Tlk;
                            cm.Connection = cn;
                            try
                            {
                                // Rows are sent to the server in batches of 500.
                                copy.BatchSize = 500;
                                copy.DestinationTableName = "Dmbrowse";
                                cm.CommandText = "";

                                foreach (DataColumn dc in clone.Columns)
                                {
                                    // Columns are mapped by name, so the target table needs
                                    // columns named id, id0 and stringbrowse.
                                    copy.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                                }


                                copy.WriteToServer(clone);
                                Tlk.Commit();
                                // Merged only after the commit, so the in-memory table matches the
                                // database.
                                Dmbrowse.Merge(clone);
                                cn.Close();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                                // Nothing from the bulk insert is kept, and Dmbrowse is left
                                // unchanged.
                                Tlk.Rollback();
                                cn.Close();
                            }

                        }
                    }


                }
            }
        }
    }
}

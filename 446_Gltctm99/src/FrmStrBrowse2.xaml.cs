/*
 * Edits a browse-format string made of '|'-separated segments, each a ';'-separated list of
 * columns written as a name followed by ':'-separated tokens (bare flags, a numeric width, or
 * key=value pairs such as h=, S=, SF= and F=). The input text is split into segments listed by
 * index in cbChuoi; choosing one parses it into ColumnInfo objects, turns them into a DataTable by
 * reflection and binds the grid. Grid edits, checkbox clicks, deletions and committed new rows
 * each turn the grid rows back into ColumnInfo objects, write the chosen segment again in Index
 * order and rejoin all segments into txtStrBrowse. F9 copies stored per-column formats from the
 * cached dmbrowse table into the selected rows, F4 writes the selected rows' formats back to
 * dmbrowse, and the button copies the result to the clipboard and closes the form.
 */
using Sm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.OleDb;
namespace Gltctm99
{
    public partial class FrmStrBrowse2 : JalroTra.Form 
    {
        /// <summary>
        /// One raw entry per '|' segment of txtStrBrowse1, in input order; RefreshStringBrowse
        /// overwrites the selected entry and joins the whole list back with '|'.
        /// </summary>
        List<string> ListStrField = new List<string>();
        /// <summary>
        /// Columns parsed from the selected segment, rebuilt on every selection. The grid is bound
        /// to a DataTable made from this list, so grid edits land in that table's rows and are read
        /// back from the DataView, not from here.
        /// </summary>
        List<ColumnInfo> ListField= new List<ColumnInfo>();
        /// <summary>
        /// Last non-negative index picked in cbChuoi.
        /// </summary>
        int icbChuoi = -1;
        /// <summary>
        /// Starts false and is set only by the confirm button just before the form closes, so code
        /// that opened the form can tell that button from any other way of closing.
        /// </summary>
        public bool isOk = false;
        /// <summary>
        /// Cached dmbrowse rows with columns id, id0 and stringbrowse, loaded in the constructor
        /// and kept in step with formats saved by F4.
        /// </summary>
        DataTable Dmbrowse = new DataTable();
        /// <summary>
        /// Language code; the value "V" turns off the LanguageDictionary lookup done on F9.
        /// </summary>
        string M_LAN = string.Empty;
        string M_Connect_String = string.Empty;
        /// <summary>
        /// Null until the first F9 press that loads it; stays null for language "V" or after a
        /// failed load.
        /// </summary>
        DataTable LanguageDictionary;
        /// <summary>
        /// The parameters M_Connect_String and M_LAN shadow the fields of the same names, so the
        /// query below uses the parameter, and the fields are filled only at the end for later use
        /// by the F9 and F4 handlers.
        /// </summary>
        public FrmStrBrowse2(string strBrowse,string M_Connect_String,string M_LAN)
        {
            this.InitializeComponent();
            this.Loaded +=new RoutedEventHandler(FrmStrBrowse2_Loaded);
            this.cbChuoi.SelectionChanged += new SelectionChangedEventHandler(cbChuoi_SelectionChanged);
            // Only the text is set here; it is parsed into segments once the Loaded handler runs.
            this.txtStrBrowse1.Text = strBrowse;
            this.GrdListStrBrowse.Focus();
            SqlConnection SqlCon = new SqlConnection(M_Connect_String);
            SqlCon.Open();
            SqlCommand Cmd = new SqlCommand();
            // Chains through id0 are not followed in this query; GetStringBrowse follows them in
            // memory against this cached table.
            Cmd.CommandText = "SELECT id,id0,(CASE WHEN dbo.TRIM(ISNULL(id0,'')) LIKE '' THEN stringbrowse ELSE (SELECT stringbrowse FROM dmbrowse WHERE id = a.id) END) AS stringbrowse ";
            Cmd.CommandText += "FROM dmbrowse a"; 
            Cmd.Connection = SqlCon;
            SqlDataAdapter SqlDa = new SqlDataAdapter(Cmd);
            // The cache is filled before the form is shown, and there is no try here, so a query
            // failure throws out of the constructor.
            SqlDa.Fill(this.Dmbrowse);

            this.M_Connect_String = M_Connect_String;
            this.M_LAN = M_LAN;
        }
        
        private void FrmStrBrowse2_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
            // Calling the LostFocus handler directly parses the initial text: it fills cbChuoi and
            // selects index 0, whose SelectionChanged event builds the grid.
            this.txtStrBrowse1_LostFocus(null, null);

            // Queued at Background priority, so it runs only after the dispatcher finishes
            // higher-priority work such as loading, layout and rendering.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                this.GrdListStrBrowse.FieldLayoutSettings.AllowDelete = true;
            }));
        }

        void cbChuoi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing cbChuoi's items in InitCbChuoi drops the selection to -1 and raises this
            // event; the guard skips that case so ListStrField is never indexed with -1.
            if (this.cbChuoi.SelectedIndex >= 0)
            {
                this.icbChuoi = this.cbChuoi.SelectedIndex;
                this.InitGrdListStrBrowse(cbChuoi.SelectedIndex);
            }
        }

        private void InitCbChuoi()
        {
            // Example: "a:100;b|c" gives items "0" and "1" and ListStrField entries "a:100;b" and
            // "c". Only the whole text is trimmed, not each segment.
            string strstr = this.txtStrBrowse1.Text.Trim();
            // On empty or blank text nothing is cleared, so cbChuoi, ListStrField and the grid
            // keep their previous contents.
            if (!String.IsNullOrEmpty(strstr))
            {
                this.ListStrField.Clear();
                this.cbChuoi.Items.Clear();
                for (int i = 0; i <= strstr.Split('|').Length - 1; i++)
                {
                    ComboBoxItem tem = new ComboBoxItem();
                    tem.Content = i.ToString();
                    this.cbChuoi.Items.Add(tem);
                    this.ListStrField.Add(strstr.Split('|')[i]);
                }
            }
        }
        /// <summary>
        /// Returns the trimmed stored format for a column id from the cached Dmbrowse table, using
        /// only the first matching row. When that row has a non-empty id0, the lookup restarts with
        /// that id0, so one row can point to another row's format. No match gives "", and an
        /// exception from the filter is shown in a message box and also gives "".
        /// </summary>
        public string GetStringBrowse(string name)
        {
            string stringbrowse = "";
            try
            {
                DataRow[] dr = Dmbrowse.Select("id like '"+name+"'");
                if (dr.Length > 0)
                {
                    DataRow Newdr = dr[0];
                    if ((Newdr["id0"] != DBNull.Value)
                        && !String.IsNullOrEmpty(Newdr["id0"].ToString()))
                    {
                        return GetStringBrowse(Newdr["id0"].ToString());
                    }
                    else
                    {
                        stringbrowse = Newdr["stringbrowse"].ToString().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return stringbrowse;
        }
        
        /// <summary>
        /// Parses segment i into ListField and rebinds the grid. Example: "ma:120:h=Code:E;
        /// ten:200" gives ma with Index 1, Width 120, ColumnLabel "Code" and E set, then ten with
        /// Index 2 and Width 200.
        /// </summary>
        private void InitGrdListStrBrowse(int i)
        {
            try
            {
                // i comes from cbChuoi's selected index, which lines up with ListStrField because
                // both are filled in the same loop.
                string onecell = this.ListStrField[i];
                this.ListField.Clear();

                for (int j = 0; j <= onecell.Split(';').Length - 1; j++)
                {
                    string[] cell = null;
                    string s = onecell.Split(';')[j];
                    string ss = s.Trim();
                    cell = ss.Split(':');
                    
                    // The name is the part before the first ':' after the whole part is trimmed,
                    // so " ma:120" gives "ma"; Index is its 1-based position in the segment.
                    ColumnInfo tem = new ColumnInfo(cell[0]);
                    tem.Index = j + 1;

                    // Tokens without '=' are matched case-insensitively against the flag names,
                    // each setting the property of the same name; any other such token is read as
                    // the width.
                    for (int k = 1; k <= cell.Length - 1; k++)
                    {
                        if (cell[k].IndexOf('=') < 0)
                        {
                            string attr = cell[k].Trim().ToUpper();
                            switch (attr)
                            {
                                case "E":
                                    tem.E = true;
                                    break;
                                case "N":
                                    tem.N = true;
                                    break;
                                case "N0":
                                    tem.N0 = true;
                                    break;
                                case "N1":
                                    tem.N1 = true;
                                    break;
                                case "P0":
                                    tem.P0 = true;
                                    break;
                                case "P1":
                                    tem.P1 = true;
                                    break;
                                case "Q":
                                    tem.Q = true;
                                    break;
                                case "R":
                                    tem.R = true;
                                    break;
                                case "AS":
                                    tem.AS = true;
                                    break;
                                case "NE":
                                    tem.NE = true;
                                    break;
                                case "FL":
                                    tem.FL = true;
                                    break;
                                case "S":
                                    tem.S = true;
                                    break;
                                case "D":
                                    tem.D = true;
                                    break;
                                case "NF":
                                    tem.NF = true;
                                    break;
                                case "IV":
                                    tem.IV = true;
                                    break;
                                case "HL":
                                    tem.HL = true;
                                    break;
                                case "HC":
                                    tem.HC = true;
                                    break;
                                case "HR":
                                    tem.HR = true;
                                    break;
                                case "I0":
                                    tem.I0 = true;
                                    break;
                                default:
                                    // A token that is not a number throws here; the catch below
                                    // shows the message, and since the grid is rebound only after
                                    // the loop, the grid keeps its earlier source.
                                    tem.Width = Convert.ToDouble(cell[k]);
                                    break;
                            }
                        }
                        else
                        {
                            // Only the text between the first and second '=' is kept, and keys
                            // other than H, S, SF and F are ignored. S= sets S2, while a bare S
                            // sets the S flag.
                            string[] d = cell[k].Split('=');
                            switch (d[0].Trim().ToUpper())
                            {
                                case "H":
                                    tem.ColumnLabel = d[1].Trim();
                                    break;
                                case "S":
                                    tem.S2 = d[1].Trim();
                                    break;
                                case "SF":
                                    tem.SF = d[1].Trim();
                                    break;
                                case "F":
                                    int f = -1;
                                    // TryParse sets f to 0 when the text is not a number, so "F=x"
                                    // stores 0 rather than -1.
                                    int.TryParse(d[1].Trim(), out f);
                                    tem.F = f;
                                    break;
                            }
                        }
                    }

                    this.ListField.Add(tem);
                }

                this.GrdListStrBrowse.DataSource = null;
                this.GrdListStrBrowse.DataSource = this.ToDataTable(this.ListField).DefaultView;

                // Rebuilding right away rewrites the segment in the serializer's token order and
                // puts it into txtStrBrowse.
                this.RefreshStringBrowse();
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
           
        }
        /// <summary>
        /// Builds a table with one column per public instance property of T and one row per item,
        /// reading values by reflection in the same property order. Nullable property types are
        /// unwrapped by GetCoreType, because DataColumn does not accept Nullable&lt;T&gt; as its
        /// type.
        /// </summary>
        DataTable ToDataTable<T>(List<T> items)
        {
            var tb = new DataTable(typeof(T).Name);
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in props)
            {
                Type t = GetCoreType(prop.PropertyType);
                tb.Columns.Add(prop.Name, t);
            }
            foreach (var item in items)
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
        public static bool IsNullable(Type t)
        {
            // True for reference types and for Nullable<T>; false for every other value type.
            return !t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        /// <summary>
        /// Gives the underlying type for Nullable&lt;T&gt;, for example int for int?; reference
        /// types, plain value types and null come back unchanged.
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
        /// Turns each row into a new T through getObject, matching columns to properties by name.
        /// If the conversion throws, the empty list made at the start is returned, not a partial
        /// one.
        /// </summary>
        private List<T> ConvertTo<T>(DataTable datatable) where T : new()
        {
            List<T> Temp = new List<T>();
            try
            {
                List<string> columnsNames = new List<string>();
                foreach (DataColumn DataColumn in datatable.Columns)
                    columnsNames.Add(DataColumn.ColumnName);
                Temp = datatable.AsEnumerable().ToList().ConvertAll<T>(row => getObject<T>(row, columnsNames));
                return Temp;
            }
            catch
            {
                return Temp;
            }

        }
        /// <summary>
        /// Copies every column whose name matches a property name case-insensitively. Empty or
        /// DBNull cells are skipped, leaving that property at the value new T() gave it. Values are
        /// converted from their string form with Convert.ChangeType; for Nullable properties "$"
        /// and "," are removed first, so "1,200" becomes 1200. On any exception the object is
        /// returned with only the properties set before the failure.
        /// </summary>
        private T getObject<T>(DataRow row, List<string> columnsName) where T : new()
        {
            // For a class T, default(T) is null, so a new instance is made; for a struct T the
            // zeroed default is used as it is.
            T obj = default(T);
            if (obj == null) obj = new T();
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
        /// Runs only for committed changes in existing rows; the add-record row is handled through
        /// RecordAdded and RecordUpdated. RefreshSort puts the row back in sort order after its
        /// value changed, then the segment is rebuilt.
        /// </summary>
        private void GrdListStrBrowse_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Cell.IsDataChanged && !e.Cell.Record.IsAddRecord)
            {
                this.GrdListStrBrowse.Records.RefreshSort();
                this.RefreshStringBrowse();
            }
        }

        /// <summary>
        /// Rebuilds the segment when a grid checkbox is clicked, in addition to the EditModeEnded
        /// path.
        /// </summary>
        private void checkbox_Click_GrdListStrBrowse(object sender, System.Windows.RoutedEventArgs e)
        {
            this.RefreshStringBrowse();
        }

        /// <summary>
        /// Reads the grid rows back as ColumnInfo, orders them by Index and writes each as its
        /// name, then ':'-prefixed width, h=, S=, SF=, F= (only when F &gt;= 0) and the set flags,
        /// ending with ';'. Example: name ma, Width 120, ColumnLabel "Code", F -1 and only E set
        /// gives "ma:120:h=Code:E". Nothing happens before the grid has a source.
        /// </summary>
        private void RefreshStringBrowse()
        {
            string one = string.Empty;
            if (this.GrdListStrBrowse.DataSource != null)
            {
                DataView dv = this.GrdListStrBrowse.DataSource as DataView;
                // Rows deleted from the view are not in ToTable's result, so deletions drop out of
                // the segment; ordering by Index keeps the segment's column order apart from how
                // the grid is sorted.
                var Listarr = this.ConvertTo<ColumnInfo>(dv.ToTable()).OrderBy(element => element.Index);
                foreach (ColumnInfo element in Listarr.ToList())
                {
                    one += element.ColumnName;

                    // The check is on the width's text form, so the width is written whenever that
                    // text is not empty.
                    if (!string.IsNullOrEmpty(element.Width.ToString()))
                    {
                        one += ":";
                        one += element.Width.ToString();
                    }
                    if (!string.IsNullOrEmpty(element.ColumnLabel))
                    {
                        one += ":h=";
                        one += element.ColumnLabel;
                    }
                    if (!string.IsNullOrEmpty(element.S2))
                    {
                        one += ":S=";
                        one += element.S2;
                    }
                    if (!string.IsNullOrEmpty(element.SF))
                    {
                        one += ":SF=";
                        one += element.SF;
                    }
                    if (element.F >= 0)
                    {
                        one += ":F=";
                        one += element.F.ToString();
                    }
                    one += element.E ? ":E" : "";
                    one += element.N ? ":N" : "";
                    one += element.N0 ? ":N0" : "";
                    one += element.N1 ? ":N1" : "";
                    one += element.P0 ? ":P0" : "";
                    one += element.P1 ? ":P1" : "";
                    one += element.Q ? ":Q" : "";
                    one += element.R ? ":R" : "";
                    one += element.AS ? ":AS" : "";
                    one += element.S ? ":S" : "";
                    one += element.NE ? ":NE" : "";
                    one += element.FL ? ":FL" : "";
                    one += element.D ? ":D" : "";
                    one += element.IV ? ":IV" : "";
                    one += element.NF ? ":NF" : "";
                    one += element.HL ? ":HL" : "";
                    one += element.HC ? ":HC" : "";
                    one += element.HR ? ":HR" : "";
                    one += element.I0 ? ":I0" : "";
                    one += ";";

                }
                // Drops the trailing ';'; with no rows the segment becomes the empty string.
                if (!string.IsNullOrEmpty(one)) one = one.Substring(0, one.Length - 1);
                // The segment is written at the combo's current index; with no selection the other
                // segments are rejoined unchanged.
                if (cbChuoi.SelectedIndex >= 0) this.ListStrField[cbChuoi.SelectedIndex] = one;
                this.txtStrBrowse.Text = string.Join("|", this.ListStrField.ToArray());

            }
        }

        /// <summary>
        /// Re-parsing rebuilds ListStrField from txtStrBrowse1, so segment edits held only in
        /// ListStrField and txtStrBrowse are replaced by the input text whenever this runs on
        /// non-empty text.
        /// </summary>
        private void txtStrBrowse1_LostFocus(object sender, RoutedEventArgs e)
        {
            this.InitCbChuoi();
            // After a re-parse, Items.Clear has left the selection at -1, so setting 0 raises
            // SelectionChanged and loads the first segment.
            if(this.cbChuoi.Items.Count>0) this.cbChuoi.SelectedIndex = 0;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Copies the finished string to the clipboard before closing.
            this.txtStrBrowse.SelectAll();
            this.txtStrBrowse.Copy();
            this.isOk = true;
            this.Close(); 
        }

        private void GrdListStrBrowse_RecordsDeleted(object sender, RecordsDeletedEventArgs e)
        {
            this.RefreshStringBrowse();
        }

        private void GrdListStrBrowse_RecordAdded(object sender, RecordAddedEventArgs e)
        {
            // Tags a row created through the grid's add-record row so the next RecordUpdated can
            // tell it apart.
            if (e.Record.IsAddRecord) e.Record.Tag = "IsAddRecord";
        }

        private void GrdListStrBrowse_RecordUpdated(object sender, RecordUpdatedEventArgs e)
        {
            // The tag is cleared after the first update so this rebuild runs once per new row;
            // later edits of that row go through EditModeEnded.
            if (e.Record.Tag is string && (string)e.Record.Tag == "IsAddRecord")
            {
                this.RefreshStringBrowse();
                e.Record.Tag = null;
            }
        }
        /// <summary>
        /// F9 fills the selected rows from stored formats, F4 saves their formats to dmbrowse, and
        /// other keys are ignored.
        /// </summary>
        private void Grd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F9)
            {
                SelectedRecordCollection Target = this.GrdListStrBrowse.SelectedItems.Records;
                if (Target.Count > 0)
                {
                    // The dictionary is loaded at most once per form, and only for languages other
                    // than "V". A failed load is tried again on the next F9. The "H=" handling
                    // below reads it only when it was loaded.
                    if (this.LanguageDictionary == null && !this.M_LAN.Equals("V"))
                    {
                        SqlConnection SqlCon = new SqlConnection(M_Connect_String);
                        try
                        {
                            SqlCon.Open();
                            SqlCommand Cmd = new SqlCommand();
                            Cmd.CommandText = "SELECT * ";
                            Cmd.CommandText += "FROM LanguageDictionary";
                            Cmd.Connection = SqlCon;
                            SqlDataAdapter SqlDa = new SqlDataAdapter(Cmd);
                            this.LanguageDictionary = new DataTable();
                            SqlDa.Fill(this.LanguageDictionary);
                            SqlCon.Close();
                        }
                        catch (Exception ex)
                        {
                            this.LanguageDictionary = null;
                            MessageBox.Show(ex.Message);
                        }
                    }
                    for (int i = 0; i < Target.Count; i++)
                    {
                        var dr = Target[i] as DataRecord;
                        // The stored format has no leading name, so splitting it on ':' gives an
                        // empty first piece and parsing starts at index 1; ":120:h=Code:E" sets
                        // Width 120, ColumnLabel Code and E. Cells are only set, never cleared, so
                        // flags missing from the stored format keep their current values, and an
                        // empty result leaves the row unchanged.
                        string Str = GetStringBrowse(dr.Cells["ColumnName"].Value.ToString());
                        if (!String.IsNullOrEmpty(Str))
                        {
                            string[] Str1 = Str.Split(':');
                            for (int j = 1; j <= Str1.Length - 1; j++)
                            {
                                if (Str1[j].IndexOf('=') < 0)
                                {
                                    string attr = Str1[j].Trim().ToUpper();
                                    switch (attr)
                                    {
                                        case "E":
                                            dr.Cells["E"].Value = true;
                                            break;
                                        case "N":
                                            dr.Cells["N"].Value = true;
                                            break;
                                        case "N0":
                                            dr.Cells["N0"].Value = true;
                                            break;
                                        case "N1":
                                            dr.Cells["N1"].Value = true;
                                            break;
                                        case "P0":
                                            dr.Cells["P0"].Value = true;
                                            break;
                                        case "P1":
                                            dr.Cells["P1"].Value = true;
                                            break;
                                        case "Q":
                                            dr.Cells["Q"].Value = true;
                                            break;
                                        case "R":
                                            dr.Cells["R"].Value = true;
                                            break;
                                        case "AS":
                                            dr.Cells["AS"].Value = true;
                                            break;
                                        case "NE":
                                            dr.Cells["NE"].Value = true;
                                            break;
                                        case "FL":
                                            dr.Cells["FL"].Value = true;
                                            break;
                                        case "S":
                                            dr.Cells["S"].Value = true;
                                            break;
                                        case "D":
                                            dr.Cells["D"].Value = true;
                                            break;
                                        case "NF":
                                            dr.Cells["NF"].Value = true;
                                            break;
                                        case "IV":
                                            dr.Cells["IV"].Value = true;
                                            break;
                                        case "HL":
                                            dr.Cells["HL"].Value = true;
                                            break;
                                        case "HC":
                                            dr.Cells["HC"].Value = true;
                                            break;
                                        case "HR":
                                            dr.Cells["HR"].Value = true;
                                            break;
                                        case "I0":
                                            dr.Cells["I0"].Value = true;
                                            break;
                                        default:
                                            // As in InitGrdListStrBrowse, any unknown bare token
                                            // is read as the width.
                                            dr.Cells["Width"].Value = Convert.ToDouble(Str1[j]);
                                            break;
                                    }
                                }
                                else
                                {
                                    string[] d = Str1[j].Split('=');
                                    switch (d[0].Trim().ToUpper())
                                    {
                                        case "H":
                                            {
                                                string ss = d[1].Trim();
                                                // For any language other than "V", when the
                                                // dictionary was loaded, the label is
                                                // swapped for the "ecaption" of the first dictionary
                                                // row whose "caption" matches. If no row matches,
                                                // the label is cleared.
                                                if (!this.M_LAN.Equals("V") && this.LanguageDictionary != null)
                                                {
                                                    // Single quotes in the label are doubled so it can
                                                    // sit inside the quoted filter literal.
                                                    DataRow[] Arr = this.LanguageDictionary.Select("caption LIKE '" + ss.Replace("'", "''") + "'");
                                                    if (Arr.Length > 0)
                                                    {
                                                        ss = Arr[0]["ecaption"].ToString();
                                                    }
                                                    else
                                                    {
                                                        ss = "";
                                                    }
                                                }
                                                dr.Cells["ColumnLabel"].Value = ss;
                                                break;
                                            }
                                        case "S":
                                            dr.Cells["S2"].Value = d[1].Trim();
                                            break;
                                        case "SF":
                                            dr.Cells["SF"].Value = d[1].Trim();
                                            break;
                                        case "F":
                                            {
                                                int f = -1;
                                                int.TryParse(d[1].Trim(), out f);
                                                dr.Cells["F"].Value = f;
                                                break;
                                            }
                                    }
                                }
                            }
                        }
                       
                    }
                }
            }
            else if (e.Key == Key.F4)
            {
                SelectedRecordCollection Target = this.GrdListStrBrowse.SelectedItems.Records;
                if (Target.Count > 0)
                {
                    // This first prompt covers the whole selection; rows that already exist get a
                    // second prompt each.
                    if (MessageBox.Show("Do you want to upload format on dmbrowse?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                    {
                        // Same columns as the cache (id, id0, stringbrowse), so queued rows can be
                        // bulk-copied and later merged into the cache.
                        DataTable Dt_temp = this.Dmbrowse.Clone();
                        for (int i = 0; i < Target.Count; i++)
                        {
                            var dr = Target[i] as DataRecord;
                            ColumnInfo Cifo = new ColumnInfo(dr);
                            // Same token order as RefreshStringBrowse but without the column name,
                            // so a row with Width 120, label Code and only E set saves
                            // ":120:h=Code:E", which F9 reads back from index 1.
                            string Str = "";
                            if (!string.IsNullOrEmpty(Cifo.Width.ToString()))
                            {
                                Str += ":";
                                Str += Cifo.Width.ToString();
                            }
                            if (!string.IsNullOrEmpty(Cifo.ColumnLabel))
                            {
                                Str += ":h=";
                                Str += Cifo.ColumnLabel;
                            }
                            if (!string.IsNullOrEmpty(Cifo.S2))
                            {
                                Str += ":S=";
                                Str += Cifo.S2;
                            }
                            if (!string.IsNullOrEmpty(Cifo.SF))
                            {
                                Str += ":SF=";
                                Str += Cifo.SF;
                            }
                            if (Cifo.F >= 0)
                            {
                                Str += ":F=";
                                Str += Cifo.F.ToString();
                            }
                            Str += Cifo.E ? ":E" : "";
                            Str += Cifo.N ? ":N" : "";
                            Str += Cifo.N0 ? ":N0" : "";
                            Str += Cifo.N1 ? ":N1" : "";
                            Str += Cifo.P0 ? ":P0" : "";
                            Str += Cifo.P1 ? ":P1" : "";
                            Str += Cifo.Q ? ":Q" : "";
                            Str += Cifo.R ? ":R" : "";
                            Str += Cifo.AS ? ":AS" : "";
                            Str += Cifo.S ? ":S" : "";
                            Str += Cifo.NE ? ":NE" : "";
                            Str += Cifo.FL ? ":FL" : "";
                            Str += Cifo.D ? ":D" : "";
                            Str += Cifo.IV ? ":IV" : "";
                            Str += Cifo.NF ? ":NF" : "";
                            Str += Cifo.HL ? ":HL" : "";
                            Str += Cifo.HC ? ":HC" : "";
                            Str += Cifo.HR ? ":HR" : "";
                            Str += Cifo.I0 ? ":I0" : "";
                            // Existence is checked against the cached table, not the database, so
                            // the cache has to be updated after each save.
                            DataRow[] dr2 = Dmbrowse.Select("id LIKE '" + dr.Cells["ColumnName"].Value.ToString().Trim() + "'");
                            if (dr2.Length > 0)
                            {
                                // Declining this prompt skips the row entirely; it is neither
                                // updated nor inserted.
                                if (MessageBox.Show("Format is exists.Do you want to upload format of " + dr.Cells["ColumnName"].Value.ToString().Trim() + " on dmbrowse?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                {
                                    SqlConnection Sqlconn = new SqlConnection(M_Connect_String);
                                    try
                                    {
                                        Sqlconn.Open();
                                        SqlCommand Sqlcm = new SqlCommand();
                                        Sqlcm.CommandText = "UPDATE Dmbrowse ";
                                        Sqlcm.CommandText += "SET stringbrowse = @stringbrowse ";
                                        Sqlcm.CommandText += "where id LIKE @id";
                                        // Values are passed as parameters, so the format and id
                                        // text need no quoting.
                                        Sqlcm.Parameters.AddWithValue("@stringbrowse", Str);
                                        Sqlcm.Parameters.AddWithValue("@id", Cifo.ColumnName ?? "");
                                        Sqlcm.Connection = Sqlconn;
                                        Sqlcm.ExecuteNonQuery();
                                        Sqlconn.Close();
                                        // The cache is changed only after ExecuteNonQuery
                                        // succeeds, keeping it in step with the table for later F9
                                        // and F4 lookups.
                                        foreach (DataRow r in dr2) r["stringbrowse"] = Str;
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.Message);
                                    }
                                }
                             }
                            else
                            {
                                // Rows with no cached match are queued with an empty id0 and
                                // inserted together below.
                                Dt_temp.Rows.Add(Cifo.ColumnName, "", Str);
                            }
                           
                        }
                        // All queued rows go to the server in one transaction, so either all are
                        // written or, on error, the transaction is rolled back.
                        if (Dt_temp.Rows.Count > 0)
                        {
                            SqlConnection SqlCon = new SqlConnection(M_Connect_String);
                            SqlCon.Open();
                            SqlTransaction trans = SqlCon.BeginTransaction();
                            SqlBulkCopy sqlBulkCopy =
                            new SqlBulkCopy(SqlCon, SqlBulkCopyOptions.Default, trans);
                            SqlCommand Cmd = new SqlCommand();
                            Cmd.Transaction = trans;
                            Cmd.Connection = SqlCon;
                            try
                            {
                                sqlBulkCopy.BatchSize = 500;
                                sqlBulkCopy.DestinationTableName = "Dmbrowse";
                                Cmd.CommandText = "";
                                foreach (DataColumn dtc in Dt_temp.Columns)
                                {
                                    // Columns are mapped by name, so the order of columns in the
                                    // server table does not matter.
                                    sqlBulkCopy.ColumnMappings.Add(dtc.ColumnName, dtc.ColumnName);
                                }
                                sqlBulkCopy.WriteToServer(Dt_temp);
                                trans.Commit();
                                // Merging only after Commit adds the inserted rows to the cache so
                                // later lookups find them; on failure the cache stays as it was.
                                this.Dmbrowse.Merge(Dt_temp);
                                SqlCon.Close();

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                                trans.Rollback();
                                SqlCon.Close();
                            }
                        }
                    }
                }
            }
        }
    }
}

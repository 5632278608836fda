/*
 * Lets a user edit a column-definition string in a grid and get the rewritten string back. The
 * constructor parses the string into one ColumnInfo per ';'-separated segment. It turns that list
 * into a DataTable by reflection and binds the table's DefaultView to GrdListStrBrowse. After a
 * committed cell edit, a checkbox click, a deletion or a newly committed record, the view is read
 * back into ColumnInfo objects, ordered by Index and serialized into txtStrBrowse and
 * ListStrField[0]. The confirm button copies that text to the clipboard, sets isOk and closes the
 * form.
 */
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LorlaNor.SM.FormBrowseDynamic
{
    /// <summary>
    /// Interaction logic for FrmStrBrowse2.xaml
    /// </summary>
    public partial class FrmStrBrowse2 : JalroTra.Form
    {
        /// <summary>
        /// Set to true only by the confirm button just before closing, so a caller can tell
        /// confirmation apart from any other way the form was closed.
        /// </summary>
        public bool isOk = false;
        /// <summary>
        /// Holds the string being edited; only index 0 is ever read or rewritten.
        /// </summary>
        List<string> ListStrField = new List<string>();
        /// <summary>
        /// Columns from the most recent parse; cleared at the start of each parse.
        /// </summary>
        List<ColumnInfo> ListField = new List<ColumnInfo>();
        int icbChuoi = -1;
        /// <summary>
        /// Label of the last column carrying an h= entry, updated both while parsing and while
        /// rebuilding the string.
        /// </summary>
        public string name = "";
        /// <summary>
        /// Parses strBrowse before the form is shown, so the grid is already bound; a malformed
        /// string only raises a message box and leaves the grid unbound.
        /// </summary>
        public FrmStrBrowse2(string strBrowse)
        {
            InitializeComponent();
            this.Loaded += FrmStrBrowse2_Loaded;
            ListStrField.Add(strBrowse);
            GrdListStrBrowse.Focus();
            InitGrdListStrBrowse(0);
        }


        private void FrmStrBrowse2_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority so AllowDelete is applied after the dispatcher has
            // handled higher-priority work pending when the form loads.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                GrdListStrBrowse.FieldLayoutSettings.AllowDelete = true;
            }));

        }

        /// <summary>
        /// Segments are separated by ';' and each reads name:part:part. A part without '=' is a
        /// flag matched case-insensitively, and any other bare part is the width. A part with '='
        /// is a key=value pair. For example "Ma:80:h=Code:E;Ten:200" gives Ma (Index 1, Width 80,
        /// label Code, E set) and Ten (Index 2, Width 200).
        /// </summary>
        private void InitGrdListStrBrowse(int i)
        {
            try
            {
                string stringBrowse = ListStrField[i];
                ListField.Clear();
                // A trailing ';' leaves an empty last segment and therefore an extra column with
                // an empty name.
                for (int j = 0; j < stringBrowse.Split(';').Length; j++)
                {
                    string[] a = null;
                    string s1 = stringBrowse.Split(';')[j];
                    a = s1.Trim().Split(':');
                    ColumnInfo c = new ColumnInfo(a[0]);
                    // Index is 1-based and records the segment's position; RefreshStringBrowse
                    // sorts on it to write columns back in the same order.
                    c.Index = j + 1;
                    for (int i1 = 1; i1 <= a.Length - 1; i1++)
                    {
                        if (a[i1].IndexOf('=') < 0)
                        {
                            switch (a[i1].Trim().ToUpper())
                            {
                                case "E":
                                    c.E = true;
                                    break;
                                case "N":
                                    c.N = true;
                                    break;
                                case "N0":
                                    c.N0 = true;
                                    break;
                                case "N1":
                                    c.N1 = true;
                                    break;
                                case "P0":
                                    c.P0 = true;
                                    break;
                                case "P1":
                                    c.P1 = true;
                                    break;
                                case "Q":
                                    c.Q = true;
                                    break;
                                case "R":
                                    c.R = true;
                                    break;
                                case "AS":
                                    c.AS = true;
                                    break;
                                case "NE":
                                    c.NE = true;
                                    break;
                                case "FL":
                                    c.FL = true;
                                    break;
                                case "S":
                                    c.S = true;
                                    break;
                                case "D":
                                    c.D = true;
                                    break;
                                case "NF":
                                    c.NF = true;
                                    break;
                                case "IV":
                                    c.IV = true;
                                    break;
                                case "HL":
                                    c.HL = true;
                                    break;
                                case "HC":
                                    c.HC = true;
                                    break;
                                case "HR":
                                    c.HR = true;
                                    break;
                                case "I0":
                                    c.I0 = true;
                                    break;
                                default:
                                    c.Width = Convert.ToDouble(a[i1]);
                                    break;
                            }
                        }
                        else
                        {
                            // Only the text between the first and second '=' is used as the value.
                            string[] ax = a[i1].Split('=');
                            switch (ax[0].Trim().ToUpper())
                            {
                                case "H":
                                    c.ColumnLabel = ax[1].Trim();
                                    name = ax[1].Trim();
                                    break;
                                case "S":
                                    // A keyed S= value goes to S2, separate from the bare S flag.
                                    c.S2 = ax[1].Trim();
                                    break;
                                case "SF":
                                    c.SF = ax[1].Trim();
                                    break;
                                case "F":
                                    int res = -1;
                                    // TryParse writes 0 when it fails, so an unparsable F= value
                                    // ends up as 0 rather than the -1 that means no F entry.
                                    int.TryParse(ax[1].Trim(), out res);
                                    c.F = res;
                                    break;
                                case "J":
                                    c.J = ax[1].Trim();
                                    break;
                            }
                        }
                    }
                    ListField.Add(c);
                }

                GrdListStrBrowse.DataSource = null;
                GrdListStrBrowse.DataSource = ToDataTable(ListField).DefaultView;
                // Rebuilding right after binding normalizes the shown text; for example a bare
                // "Ten" comes back as "Ten:0" because the width is always written.
                RefreshStringBrowse();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one column per public instance property, typed by GetCoreType, and one row per
        /// item, with values read by reflection in property order.
        /// </summary>
        DataTable ToDataTable<T>(List<T> items)
        {
            var tb = new DataTable(typeof(T).Name);

            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in props)
            {
                // Nullable<T> properties are unwrapped to T because DataColumn does not accept
                // Nullable types.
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

        public static bool IsNullable(Type t)
        {
            // True for reference types and for Nullable<T>, false for plain value types.
            return !t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        /// <summary>
        /// Returns T for Nullable&lt;T&gt;, and returns reference types and plain value types
        /// unchanged; null comes back as null.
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
        /// Reverses ToDataTable by building one T per row. If any row throws out of the conversion,
        /// the catch returns the list before it was assigned, which is still empty.
        /// </summary>
        private List<T> ConvertTo<T>(DataTable datatable) where T : new()
        {
            List<T> ListData = new List<T>();
            try
            {
                List<string> columnsNames = new List<string>();
                foreach (DataColumn Column in datatable.Columns)
                    columnsNames.Add(Column.ColumnName);
                ListData = datatable.AsEnumerable().ToList().ConvertAll<T>(row => getObject<T>(row, columnsNames));
                return ListData;
            }
            catch
            {
                return ListData;
            }
        }
        /// <summary>
        /// Matches each property to a column by case-insensitive name and converts the cell's text
        /// with Convert.ChangeType. Empty cells, including DBNull, are skipped, so the property
        /// keeps what T's parameterless constructor set; for example F stays -1. A failing
        /// conversion stops the filling and returns the object partly filled.
        /// </summary>
        private T getObject<T>(DataRow row, List<string> columnsName) where T : new()
        {
            T obj = new T();
            try
            {
                string columnname = "";
                string value = "";
                PropertyInfo[] Properties;
                Properties = typeof(T).GetProperties();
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
                                // For Nullable targets, "$" and "," are stripped first, so "1,200"
                                // converts to 1200.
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
        /// Only changed cells of existing records trigger a rebuild here; records entered through
        /// the add row are picked up by RecordUpdated once committed.
        /// </summary>
        private void GrdListStrBrowse_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Cell.IsDataChanged && !e.Cell.Record.IsAddRecord)
            {
                GrdListStrBrowse.Records.RefreshSort();
                RefreshStringBrowse();
            }
        }

        private void checkbox_Click_GrdListStrBrowse(object sender, RoutedEventArgs e)
        {
            RefreshStringBrowse();
        }
        /// <summary>
        /// Serializes the grid back into the browse string. The width is always written, since
        /// double.ToString never returns empty. F is written only when it is at least 0. Flags
        /// follow a fixed order whatever order they were parsed in, and S3 is not written.
        /// </summary>
        private void RefreshStringBrowse()
        {
            string tempStringBrowse = string.Empty;
            if (GrdListStrBrowse.DataSource != null)
            {
                DataView dv = GrdListStrBrowse.DataSource as DataView;
                // ToTable copies the view's rows with their current edits, and ordering by Index
                // restores the parsed column order. A row added in the grid with an empty Index
                // keeps 0 and sorts ahead of the parsed columns, which start at 1.
                var drs = ConvertTo<ColumnInfo>(dv.ToTable()).OrderBy(element => element.Index);
                foreach (ColumnInfo c in drs.ToList())
                {
                    tempStringBrowse += c.ColumnName;
                    // Always true, so a zero width still produces ":0".
                    if (!string.IsNullOrEmpty(c.Width.ToString()))
                    {
                        tempStringBrowse += ":";
                        tempStringBrowse += c.Width.ToString();
                    }
                    if (!string.IsNullOrEmpty(c.ColumnLabel))
                    {
                        tempStringBrowse += ":h=";
                        tempStringBrowse += c.ColumnLabel;
                        // name ends up holding the label of the last labelled column in Index
                        // order.
                        name = c.ColumnLabel;
                    }
                    if (!string.IsNullOrEmpty(c.S2))
                    {
                        tempStringBrowse += ":S=";
                        tempStringBrowse += c.S2;
                    }
                    if (!string.IsNullOrEmpty(c.SF))
                    {
                        tempStringBrowse += ":SF=";
                        tempStringBrowse += c.SF;
                    }
                    if (c.F >= 0)
                    {
                        tempStringBrowse += ":F=";
                        tempStringBrowse += c.F.ToString();
                    }
                    if (!string.IsNullOrEmpty(c.J))
                    {
                        tempStringBrowse += ":J=";
                        tempStringBrowse += c.J;
                    }
                    tempStringBrowse += c.E ? ":E" : "";
                    tempStringBrowse += c.N ? ":N" : "";
                    tempStringBrowse += c.N0 ? ":N0" : "";
                    tempStringBrowse += c.N1 ? ":N1" : "";
                    tempStringBrowse += c.P0 ? ":P0" : "";
                    tempStringBrowse += c.P1 ? ":P1" : "";
                    tempStringBrowse += c.Q ? ":Q" : "";
                    tempStringBrowse += c.R ? ":R" : "";
                    tempStringBrowse += c.AS ? ":AS" : "";
                    tempStringBrowse += c.S ? ":S" : "";
                    tempStringBrowse += c.NE ? ":NE" : ""; ;
                    tempStringBrowse += c.FL ? ":FL" : ""; ;
                    tempStringBrowse += c.D ? ":D" : ""; ;
                    tempStringBrowse += c.IV ? ":IV" : "";
                    tempStringBrowse += c.NF ? ":NF" : "";
                    tempStringBrowse += c.HL ? ":HL" : "";
                    tempStringBrowse += c.HC ? ":HC" : "";
                    tempStringBrowse += c.HR ? ":HR" : "";
                    tempStringBrowse += c.I0 ? ":I0" : "";
                    // Every column ends with ';'; the last one is trimmed below, so "A:80;B:0;"
                    // becomes "A:80;B:0".
                    tempStringBrowse += ";";
                }
                if (!string.IsNullOrEmpty(tempStringBrowse))
                {
                    tempStringBrowse = tempStringBrowse.Substring(0, tempStringBrowse.Length - 1);
                }
                // Keeps ListStrField in step with the text, so a later InitGrdListStrBrowse(0)
                // would re-parse the edited string.
                ListStrField[0] = tempStringBrowse;
                txtStrBrowse.Text = ListStrField[0];
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Selecting all first makes Copy put the whole string on the clipboard.
            txtStrBrowse.SelectAll();
            txtStrBrowse.Copy();
            isOk = true;
            this.Close();
        }

        private void GrdListStrBrowse_RecordsDeleted(object sender, RecordsDeletedEventArgs e)
        {
            RefreshStringBrowse();
        }

        private void GrdListStrBrowse_RecordAdded(object sender, RecordAddedEventArgs e)
        {
            // Tags a record that starts in the add row so RecordUpdated can tell its first commit
            // apart from later updates.
            if (e.Record.IsAddRecord)
                e.Record.Tag = "IsAddRecord";
        }

        private void GrdListStrBrowse_RecordUpdated(object sender, RecordUpdatedEventArgs e)
        {
            // Rebuilds once, when a tagged new record is committed. The tag is then cleared, so
            // later edits to that record go through EditModeEnded instead.
            if (e.Record.Tag is string && (string)e.Record.Tag == "IsAddRecord")
            {
                RefreshStringBrowse();
                e.Record.Tag = null;
            }
        }
    }

    /// <summary>
    /// One column definition. Its public properties become the DataTable columns built by
    /// ToDataTable and are read back by getObject through reflection.
    /// </summary>
    public class ColumnInfo
    {
        public string ColumnName { get; private set; }
        public double Width { get; set; }
        public string ColumnLabel { get; set; }
        public int Index { get; set; }
        public bool E { get; set; }
        public bool N { get; set; }
        public bool N0 { get; set; }
        public bool N1 { get; set; }
        public bool P0 { get; set; }
        public bool P1 { get; set; }
        public bool Q { get; set; }
        public bool R { get; set; }
        public bool AS { get; set; }
        public bool S { get; set; }
        public string S2 { get; set; }
        public string S3 { get; set; }
        public string SF { get; set; }
        public bool NE { get; set; }
        public string J { get; set; }
        public bool FL { get; set; }
        public bool D { get; set; }
        /// <summary>
        /// -1 means no F= entry, and RefreshStringBrowse writes F only when it is at least 0.
        /// </summary>
        public int F { get; set; }
        public bool IV { get; set; }
        public bool NF { get; set; }
        public bool HL { get; set; }
        public bool HC { get; set; }
        public bool HR { get; set; } = false;
        public bool I0 { get; set; }
        /// <summary>
        /// Used by getObject through new T(). Setting F to -1 keeps an empty F cell from being
        /// written out.
        /// </summary>
        public ColumnInfo()
        {
            F = -1;
            HR = false;
            HC = false;
            HL = false;
            NF = false;
            IV = false;
            D = false;
            FL = false;
            NE = false;
            S = false;
            E = false;
            N = false;
            N0 = false;
            N1 = false;
            P0 = false;
            P1 = false;
            Q = false;
            R = false;
            AS = false;
            I0 = false;
        }
        /// <summary>
        /// Used by the parser; the flags start false by default and F starts at -1 until an F= part
        /// sets it.
        /// </summary>
        public ColumnInfo(string name)
        {
            ColumnName = name;
            F = -1;
        }

        /// <summary>
        /// Reads every field from the grid record's cells by name. The string cells need non-null
        /// values for ToString, and F goes through Convert.ToInt16, so it must fit in a short.
        /// </summary>
        public ColumnInfo(Infragistics.Windows.DataPresenter.DataRecord dr)
        {
            ColumnName = dr.Cells["ColumnName"].Value.ToString();
            Width = Convert.ToDouble(dr.Cells["Width"].Value);
            ColumnLabel = dr.Cells["ColumnLabel"].Value.ToString();
            E = Convert.ToBoolean(dr.Cells["E"].Value);
            N = Convert.ToBoolean(dr.Cells["N"].Value);
            N0 = Convert.ToBoolean(dr.Cells["N0"].Value);
            N1 = Convert.ToBoolean(dr.Cells["N1"].Value);
            P0 = Convert.ToBoolean(dr.Cells["P0"].Value);
            P1 = Convert.ToBoolean(dr.Cells["P1"].Value);
            Q = Convert.ToBoolean(dr.Cells["Q"].Value);
            R = Convert.ToBoolean(dr.Cells["R"].Value);
            AS = Convert.ToBoolean(dr.Cells["AS"].Value);
            S = Convert.ToBoolean(dr.Cells["S"].Value);
            S2 = dr.Cells["S2"].Value.ToString();
            S3 = dr.Cells["S3"].Value.ToString();
            SF = dr.Cells["SF"].Value.ToString();
            NE = Convert.ToBoolean(dr.Cells["NE"].Value);
            FL = Convert.ToBoolean(dr.Cells["FL"].Value);
            D = Convert.ToBoolean(dr.Cells["D"].Value);
            F = Convert.ToInt16(dr.Cells["F"].Value);
            IV = Convert.ToBoolean(dr.Cells["IV"].Value);
            NF = Convert.ToBoolean(dr.Cells["NF"].Value);
            HR = Convert.ToBoolean(dr.Cells["HR"].Value);
            HC = Convert.ToBoolean(dr.Cells["HC"].Value);
            HL = Convert.ToBoolean(dr.Cells["HL"].Value);
            I0 = Convert.ToBoolean(dr.Cells["I0"].Value);
        }
    }
}

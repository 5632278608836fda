using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using SmErrorLib;

namespace JalroTra
{
    /// <summary>
    /// A box with no ListID that names its own lookup: a table or view (SearchTable) and the code
    /// field in it (TextName, "table.field" or "field"), or a whole query (CmdSource, whose first
    /// column is the code). SearchInit, RowResult and CheckLostFocus then find the typed code by
    /// that SQL, under the box's Filter, instead of through the catalogue row of a ListID.
    /// </summary>
    public partial class AutoCompleteTextBox
    {
        public static readonly DependencyProperty CmdSourceProperty = DependencyProperty.Register("CmdSource",
            typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty, OnOwnLookupChanged));

        /// <summary>The query that lists the codes; its first column is the code.</summary>
        public string CmdSource
        {
            get { return (string)GetValue(CmdSourceProperty); }
            set { SetValue(CmdSourceProperty, value); }
        }

        public static readonly DependencyProperty SearchTableProperty = DependencyProperty.Register("SearchTable",
            typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty, OnOwnLookupChanged));

        /// <summary>The table or view the code is looked up in ("dmdvcs", "[v_dmqs]").</summary>
        public string SearchTable
        {
            get { return (string)GetValue(SearchTableProperty); }
            set { SetValue(SearchTableProperty, value); }
        }

        public static readonly DependencyProperty TextNameProperty = DependencyProperty.Register("TextName",
            typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty, OnOwnLookupChanged));

        /// <summary>The code field the box holds, "table.field" or "field" ("dmdvcs.ma_dvcs").</summary>
        public string TextName
        {
            get { return (string)GetValue(TextNameProperty); }
            set { SetValue(TextNameProperty, value); }
        }

        public static readonly DependencyProperty SearchWhenGotFocusProperty = DependencyProperty.Register("SearchWhenGotFocus",
            typeof(bool), typeof(AutoCompleteTextBox), new UIPropertyMetadata(false));

        /// <summary>
        /// For a box with its own lookup: true looks the typed code up again each time the box
        /// gets focus; false looks it up only on SearchInit, RowResult and CheckLostFocus.
        /// </summary>
        public bool SearchWhenGotFocus
        {
            get { return (bool)GetValue(SearchWhenGotFocusProperty); }
            set { SetValue(SearchWhenGotFocusProperty, value); }
        }

        public static readonly DependencyProperty InitCodeProperty = DependencyProperty.Register("InitCode",
            typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty, OnInitCodeChanged));

        /// <summary>
        /// The code the box starts with, put into its Text when set. "ConnectDB" is the unit the session is
        /// connected to (SysObj.M_ma_dvcs, as a unit box is filled at load for a user tied to a unit); any
        /// other value is the code itself. An empty code leaves the Text as it is.
        /// </summary>
        public string InitCode
        {
            get { return (string)GetValue(InitCodeProperty); }
            set { SetValue(InitCodeProperty, value); }
        }

        private static void OnInitCodeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox owner = (AutoCompleteTextBox)sender;
            string code = ((string)e.NewValue ?? "").Trim();
            if (code == "ConnectDB")
                code = owner.SysObj == null ? "" : (owner.SysObj.M_ma_dvcs ?? "").Trim();
            if (code != "")
                owner.Text = code;
        }

        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength",
            typeof(int), typeof(AutoCompleteTextBox), new UIPropertyMetadata(0, OnMaxLengthChanged));

        /// <summary>The most characters the box takes (0: no limit), handed to its text box.</summary>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        private static void OnMaxLengthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox owner = (AutoCompleteTextBox)sender;
            if (owner.TextInOutput != null)
                owner.TextInOutput.MaxLength = (int)e.NewValue;
        }

        private static void OnOwnLookupChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((AutoCompleteTextBox)sender).rowResult = null;
        }

        /// <summary>True when the box has no ListID and names its own lookup.</summary>
        private bool IsOwnLookup
        {
            get
            {
                return string.IsNullOrEmpty(ListID)
                    && (!string.IsNullOrEmpty(CmdSource) || !string.IsNullOrEmpty(SearchTable));
            }
        }

        /// <summary>The code field of the own lookup: TextName's part after the last '.'.</summary>
        private string OwnCodeField
        {
            get
            {
                string name = (TextName ?? "").Trim();
                return name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']', ' ');
            }
        }

        /// <summary>
        /// Looks the typed code up by the box's own SQL and keeps the row found (or null) as its
        /// result. SearchTable: SELECT * FROM table WHERE (Filter) AND field = @code. CmdSource:
        /// the query is run and its row whose first column (or TextName's field) equals the code
        /// is taken.
        /// </summary>
        private void OwnLookup()
        {
            rowResult = null;
            string code = TextInOutput.Text.Trim();
            if (code == "" || StartupBase.SysObj == null)
                return;
            try
            {
                DataTable table;
                string field = OwnCodeField;
                if (!string.IsNullOrEmpty(SearchTable) && field != "")
                {
                    string filter = GetFilter();
                    SqlCommand cmd = new SqlCommand("SELECT * FROM " + SearchTable.Trim()
                        + " WHERE " + (string.IsNullOrEmpty(filter) ? "" : "(" + filter + ") AND ")
                        + "[" + field + "] = @code");
                    cmd.Parameters.Add("@code", SqlDbType.NVarChar).Value = code;
                    table = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                }
                else
                {
                    table = StartupBase.SysObj.ExcuteReader(new SqlCommand(CmdSource)).Tables[0];
                    if (table.Columns.Count == 0)
                        return;
                    string key = table.Columns.Contains(field) ? field : table.Columns[0].ColumnName;
                    DataRow[] found = Array.FindAll(table.Select(), r => r[key].ToString().Trim() == code);
                    table = found.Length > 0 ? found.CopyToDataTable() : table.Clone();
                }
                if (table.Rows.Count > 0)
                    rowResult = table.Rows[0];
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// CheckLostFocus for the own lookup: an empty box passes only with AllowEmty, a code passes
        /// when the lookup finds it or AllowWrong is set.
        /// </summary>
        private bool OwnCheckLostFocus()
        {
            if (IsReadOnly)
                return true;
            if (TextInOutput.Text.Trim() == "")
                return AllowEmty;
            OwnLookup();
            return rowResult != null || AllowWrong;
        }
    }
}

/*
 * Two modal grid windows for report data. ReportDetail wraps a FormBrowse as ReportBase does, but
 * without a stored procedure. The caller hands it a table, the browse field list and a title. Show
 * initialises the browser, maximises it, applies AddTotal and opens it, while the Loaded handler
 * binds the table and Escape closes the window. Browser is a maximised form holding a filterable
 * JalroTra grid, with static Browse helpers that bind a DataView and show it modally.
 */
using System;
using System.Windows.Input;
using System.Data;

using LorlaNor.SM.FormBrowse;

namespace SmReport
{
    public class ReportDetail
    {
        public DataTable Data { get; set; }
        /// <summary>
        /// Public field; the constructor handlers, Show and the summary methods all act on this one
        /// instance.
        /// </summary>
        public FormBrowse _browser = new FormBrowse();

        public ReportDetail(DataTable data, string fields, string title)
        {
            // Fields and title are set at construction, before Show calls InitFormBrowse.
            _browser.BrowseFields = fields;
            _browser.frmBrw.Title = title;
            Data = data;

            _browser.FormBrowse_Loaded += new FormBrowse.Form_Loaded(_browser_FormBrowse_Loaded);
            _browser.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through Close, so an override of Close also changes what Escape does.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        void _browser_FormBrowse_Loaded(object sender, EventArgs e)
        {
            // Binding waits until the form has loaded; a null Data leaves the grid with no source.
            _browser.DataGrid.DataSource = Data == null ? null : Data.DefaultView;
        }

        public void Show()
        {
            // InitFormBrowse comes first, then the window state, summaries and language, and
            // ShowDialog last.
            _browser.InitFormBrowse();
            _browser.frmBrw.WindowState = System.Windows.WindowState.Maximized;
            AddTotal();
            _browser.frmBrw.LanguageID = "SmReport_6";
            _browser.ShowDialog();
        }

        public virtual void AddTotal()
        {
            // Overrides that add summary definitions keep the fixed bottom display by calling this
            // base method first.
            _browser.DataGrid.FieldSettings.AllowSummaries = true;
            _browser.DataGrid.FieldSettings.SummaryDisplayArea = Infragistics.Windows.DataPresenter.SummaryDisplayAreas.BottomFixed;
        }

        public void AddTotalSummary(string fieldName, string key)
        {
            // A field layout is created when none exists, because definitions are always added to
            // the first layout.
            if (_browser.DataGrid.FieldLayouts.Count == 0)
            {
                _browser.DataGrid.FieldLayouts.Add(new Infragistics.Windows.DataPresenter.FieldLayout());
            }
            _browser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Key = key,
                SourceFieldName = fieldName,
                StringFormat = "{0}",
                Calculator = new Infragistics.Windows.DataPresenter.SumSummaryCalculator()
            });
        }

        public void AddTotalSummary(string[] fieldNames, string prefix)
        {
            for (int i=0; i<fieldNames.Length; i++)
            {
                // Each key is the trimmed prefix followed by the field name, e.g. prefix "Sum"
                // with field Qty gives SumQty.
                AddTotalSummary(fieldNames[i], prefix.Trim()+fieldNames[i]);
            }
        }

        public void AddValueSummary(string fieldName, string key, object value)
        {
            if (_browser.DataGrid.FieldLayouts.Count == 0)
            {
                _browser.DataGrid.FieldLayouts.Add(new Infragistics.Windows.DataPresenter.FieldLayout());
            }
            // Uses JalroTra's ValueSummaryCalculator with the supplied value instead of the sum
            // calculator.
            _browser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Key = key,
                SourceFieldName = fieldName,
                StringFormat = "{0}",
                Calculator = new JalroTra.ValueSummaryCalculator() { Value = value }
            });
        }

        public void AddValueSummary(string[] fieldNames, string prefix, object value)
        {
            for (int i = 0; i < fieldNames.Length; i++)
            {
                AddValueSummary(fieldNames[i], prefix.Trim() + fieldNames[i], value);
            }
        }

        public virtual void Close()
        {
            _browser.frmBrw.Close();
        }
    }

    public class Browser : JalroTra.Form
    {
        private JalroTra.DataGridView _dataView = new JalroTra.DataGridView();

        public Browser()
            :base()
        {

            // The grid allows per-column record filtering, places any new-record row at the bottom
            // and shades alternate rows. Whether new rows are allowed at all is set through
            // AllowAddNew.
            _dataView.FieldSettings.AllowRecordFiltering = true;
            _dataView.FieldLayoutSettings.AddNewRecordLocation = Infragistics.Windows.DataPresenter.AddNewRecordLocation.OnBottom;
            _dataView.FieldLayoutSettings.HighlightAlternateRecords = true;

            Content = _dataView;
            WindowState = System.Windows.WindowState.Maximized;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            // Escape is handled by the JalroTra form's own setting rather than by a key handler.
            EscToClose = true;

        }

        public JalroTra.DataGridView DataView
        {
            get
            {
                return _dataView;
            }
        }

        /// <summary>
        /// Passes straight through to the grid's field layout settings, null included.
        /// </summary>
        public bool? AllowAddNew
        {
            get
            {
                return _dataView.FieldLayoutSettings.AllowAddNew;
            }
            set 
            {
                _dataView.FieldLayoutSettings.AllowAddNew = value;
            }
        }

        public static void Browse(System.Data.DataView data)
        {
            // Uses "Browser" as the window title.
            Browse(data, "Browser");
        }

        public static void Browse(System.Data.DataView data, string title)
        {
            // Each call creates a new window, binds the given view and shows the window modally.
            Browser browser = new Browser();
            browser.DataView.DataSource = data;
            browser.Title = title;
            browser.ShowDialog();
        }
    }

}

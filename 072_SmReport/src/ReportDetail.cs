using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;

namespace SmReport
{
    /// <summary>
    /// Report Detail with Infragistic Browser
    /// </summary>
    public class ReportDetail
    {
        #region Constructor

        /// <summary>
        /// Construct ReportDetail class
        /// </summary>
        /// <param name="data">Data source</param>
        /// <param name="fields">Selected field list</param>
        public ReportDetail(DataTable data, string fields, string title)
        {
            // The grid is bound only when the browser raises FormBrowse_Loaded. Data must be set
            // before then for it to show.
            _browser.BrowseFields = fields;
            _browser.frmBrw.Title = title;
            this.Data = data;
            _browser.FormBrowse_Loaded += new FormBrowse.Form_Loaded(_browser_FormBrowse_Loaded);
            // Preview events tunnel, so Escape closes the window before the focused grid sees the
            // key.
            _browser.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
        }
        #endregion


        /// <summary>
        /// Gets or sets data
        /// </summary>
        public DataTable Data
        {
            get;
            set;
        }

        #region Protected members
        /// <summary>
        /// Form Browse
        /// </summary>
        public FormBrowse _browser = new FormBrowse();
        #endregion

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        #region Event Handler
        /// <summary>
        /// Handles Form_Loaded event of browser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _browser_FormBrowse_Loaded(object sender, EventArgs e)
        {
            // Binding DefaultView makes grid filtering and sorting work through the table's
            // default view. Null Data leaves the grid empty.
            this._browser.DataGrid.DataSource = (this.Data == null) ? null : this.Data.DefaultView;
        }
        #endregion
        #region Method
        /// <summary>
        /// Display the report.
        /// </summary>
        public void Show()
        {
            this._browser.InitFormBrowse();
            this._browser.frmBrw.WindowState = System.Windows.WindowState.Maximized;
            // Summaries are set up before ShowDialog, which blocks until the window closes.
            this.AddTotal();
            this._browser.frmBrw.LanguageID = "SmReport_6";
            this._browser.ShowDialog();
        }
        /// <summary>
        /// Add summary functionality in browsing grid.
        /// </summary>
        public virtual void AddTotal()
        {
            // BottomFixed pins the totals row below the records. The individual totals come from
            // AddTotalSummary and AddValueSummary.
            this._browser.DataGrid.FieldSettings.AllowSummaries = true;
            this._browser.DataGrid.FieldSettings.SummaryDisplayArea = SummaryDisplayAreas.BottomFixed;
        }
        /// <summary>
        /// Add total summary for given field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="key">The key.</param>
        public void AddTotalSummary(string fieldName, string key)
        {
            // Summaries go on the first field layout. One is created when the grid has none yet.
            if (this._browser.DataGrid.FieldLayouts.Count == 0)
                this._browser.DataGrid.FieldLayouts.Add(new FieldLayout());
            this._browser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(
                new SummaryDefinition()
                {
                    Key = key,
                    SourceFieldName = fieldName,
                    StringFormat = "{0}",
                    Calculator = new SumSummaryCalculator()
                });
        }

       
        /// <summary>
        /// Add total summary for given fields.
        /// </summary>
        /// <param name="fieldNames">The array of field names.</param>
        /// <param name="prefix">The Prefix of the field name for generating summary key.</param>
        public void AddTotalSummary(string[] fieldNames, string prefix)
        {
            // The key is the trimmed prefix plus the field name: prefix " Tot " and field Amount
            // give TotAmount.
            for (int i = 0; i < fieldNames.Length; i++)
                this.AddTotalSummary(fieldNames[i], prefix.Trim() + fieldNames[i]);
        }
        /// <summary>
        /// Add value summary for given field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void AddValueSummary(string fieldName, string key, object value)
        {
            // Same layout rule as AddTotalSummary. The calculator is given the supplied value
            // instead of summing.
            if (this._browser.DataGrid.FieldLayouts.Count == 0)
                this._browser.DataGrid.FieldLayouts.Add(new FieldLayout());
            this._browser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(
                new SummaryDefinition()
                {
                    Key = key,
                    SourceFieldName = fieldName,
                    StringFormat = "{0}",
                    Calculator = new JalroTra.ValueSummaryCalculator() { Value = value }
                });
        }
        /// <summary>
        /// Add value summary for given fields.
        /// </summary>
        /// <param name="fieldNames">The array of field names.</param>
        /// <param name="prefix">The Prefix of the field name for generating summary key.</param>
        /// <param name="value">The value.</param>
        public void AddValueSummary(string[] fieldNames, string prefix, object value)
        {
            for (int i = 0; i < fieldNames.Length; i++)
                this.AddValueSummary(fieldNames[i], prefix.Trim() + fieldNames[i], value);
        }
        /// <summary>
        /// Close the report.
        /// </summary>
        public virtual void Close()
        {
            this._browser.frmBrw.Close();
        }
        #endregion
    }
}

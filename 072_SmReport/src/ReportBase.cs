using System;
using System.Data;
using System.Windows;
using System.Linq;
using System.Reflection;
using JalroTra;
using SmReport;
using Infragistics.Windows.DataPresenter;
using System.Windows.Input;
using LorlaNor.SM.FormBrowse;

namespace SmReport
{
    /// <summary>
    /// Report Base
    /// </summary>
    public class ReportBase : BrowserBase
    {
        #region Constructor

        /// <summary>
        /// Construct ReportBase class
        /// </summary>
        public ReportBase()
        {
            this.Title = "";
            // SysObject goes to the browser before the handlers are attached. F5 runs OnDetail and
            // F7 runs OnPrint.
            this._browser.SysObject = this.SysObject;
            this._browser.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(_browser_F5);
            this._browser.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
            this._browser.FormBrowse_Loaded += new FormBrowse.Form_Loaded(_browser_FormBrowse_Loaded);
            _browser.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            ApplicationBase app = System.Windows.Application.Current as ApplicationBase;
            // The display language is copied only when the running application is an
            // ApplicationBase.
            if (app != null)
                _browser.frmBrw.DisplayLanguage = app.DisplayLanguage;
            _browser.frmBrw.BindingSysObj = this.SysObject;
        }
        #endregion

        /// <summary>
        /// Gets or sets a title of the report
        /// </summary>
        public string Title { get; set; }
        #region Protected members
        /// <summary>
        /// Form Browse
        /// </summary>
        protected FormBrowse _browser = new FormBrowse();
        /// <summary>
        /// Filter Data
        /// </summary>
        protected DataTable _dataFilter;
        /// <summary>
        /// Info Data
        /// </summary>
        protected DataTable _dataInfo;
        #endregion

        #region Event Handler
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live key state instead of e.Key, because WPF reports F10 as Key.System.
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.F10))
            {
                this.OnOption();
            }
            else if (e.Key == Key.Escape)
                this.Close();
        }
        /// <summary>
        /// Handles F5(Detail) event of the Browser
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        void _browser_F5(object sender, EventArgs e)
        {
            this.OnDetail();
        }
        /// <summary>
        /// Handles F7(Print) event of the Browser
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        void _browser_F7(object sender, EventArgs e)
        {
            this.OnPrint();
        }
        #endregion

        #region Method
        protected void Print(DataTable[] dataPrint, string reportFile)
        {
            // An empty path means there is no report, so it returns without previewing.
            if (reportFile == "") return;
            ReportManager rm = new ReportManager(this.SysObject, reportFile);
            DataSet ds = new DataSet();
            for (int i = 0; i < dataPrint.Length; i++)
                ds.Tables.Add(dataPrint[i].Copy());
            rm.Preview(ds);
        }
        /// <summary>
        /// Displays Print Preview dialog
        /// </summary>
        protected void Print(DataTable[] dataPrint)
        {
            this.Print(dataPrint, this.CommandInfo.ReportFile);
        }
        /// <summary>
        /// Prints report
        /// </summary>
        public override void OnPrint()
        {
            // The order sets the DataSet table order: data first, then info.
            this.Print(new DataTable[] { _data, _dataInfo });
        }


        /// <summary>
        /// Displays option dialog.
        /// </summary>
        public virtual void OnOption()
        {
        }

        /// <summary>
        /// Load data
        /// </summary>
        public virtual void LoadData()
        {
            // When Condition fails, the report closes and Data keeps its previous value.
            if (!this.Condition())
            {
                this.Close();
            }
            else
                this.Data = this.GetData(this.Parameters.GetSqlCommand(this.CommandInfo.StoreProcedureName));
        }
        /// <summary>
        /// Displays the report.
        /// </summary>
        public override void Show()
        {
            // If no data is loaded, the window is never shown.
            this.LoadData();
            if (this.Data == null)
            {
                this.Close();
            }
            else
            {
                this._browser.InitFormBrowse();
                this._browser.frmBrw.Title = this.Title;
                this.AddTotal();
                // Totals are configured before ShowDialog, which blocks until the window closes.
                this._browser.frmBrw.LanguageID = "SmReport_5";
                this._browser.ShowDialog();
            }
        }

        protected override DataRecord CurrentRecord
        {
            get
            {
                return this._browser.ActiveRecord;
            }
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Handles Form_Loaded event of browser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _browser_FormBrowse_Loaded(object sender, EventArgs e)
        {
            // Binds DefaultView so grid filtering and sorting act on the table's default view.
            // Null Data leaves the grid empty.
            this._browser.DataGrid.DataSource = (this.Data == null) ? null : this.Data.DefaultView;
        }
        #endregion

        #region Method
        /// <summary>
        /// Add summary functionality in browsing grid.
        /// </summary>
        public virtual void AddTotal()
        {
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
            if (this._browser.DataGrid.FieldLayouts.Count == 0)
                this._browser.DataGrid.FieldLayouts.Add(new FieldLayout());
            this._browser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(
                new SummaryDefinition()
                {
                    Key = key,
                    SourceFieldName = fieldName,
                    StringFormat = "{0}",
                    Calculator = new ValueSummaryCalculator() { Value = value }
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
        public override void Close()
        {
            this._browser.frmBrw.Close();
        }

        /// <summary>
        /// Sets mode
        /// </summary>
        /// <returns>logic value</returns>
        public static bool GetMode()
        {
            MethodInfo[] methodInfos = typeof(FormList).GetMethods();
            if (methodInfos.Any(x => x.Name == "SetNormalMode"))
                return true;
            TableSort.Clear();
            return false;
        }

        /// <summary>
        /// Gets filter data
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="filter">Filter expression</param>
        protected DataTable GetFilterData(DataTable data, string filter)
        { 
            // CopyToDataTable throws on an empty sequence. For no matches, the result is instead
            // an empty table with the same column names, all string-typed.
            DataTable dataFilter = null;
            var query = data.Select(filter);
            if (query.Any())
                dataFilter = query.CopyToDataTable<DataRow>();
            else
            { 
                dataFilter = new DataTable();
                for (int i = 0; i < data.Columns.Count;i++)
                    dataFilter.Columns.Add(data.Columns[i].ColumnName);
                dataFilter.NewRow();
            }
            return dataFilter;
        }

        #endregion
    }
}

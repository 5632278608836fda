/*
 * Runs a stored procedure, shows its result in a modal browse grid and previews it through a
 * report file. The constructor wires one shared FormBrowse: its Loaded event binds Data to the
 * grid, F5 opens OnDetail, F7 prints, F10 calls OnOption and Escape closes. Show calls LoadData
 * and stops if no Data came back; otherwise it initialises the browser, applies AddTotal and opens
 * the dialog. Subclasses override AddTotal and call AddTotalSummary or AddValueSummary to put
 * bottom summaries on the first field layout.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;

using LorlaNor.SM.FormBrowse;
using System.Linq;

using JalroTra;


namespace SmReport
{
    public class ReportBase : BrowserBase
    {
        protected DataTable _dataFilter;
        protected DataTable _dataInfo;

        public string Title { get; set; }

        /// <summary>
        /// One browser per report instance; every key handler and summary method in this class acts
        /// on it.
        /// </summary>
        protected FormBrowse _browser = new FormBrowse();

        public ReportBase()
            : base()
        {
            Title = "";

            _browser.SysObject = SysObject;

            _browser.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            _browser.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);

            _browser.FormBrowse_Loaded += new FormBrowse.Form_Loaded(_browser_FormBrowse_Loaded);
            _browser.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);

            //set language
            ApplicationBase app = Application.Current as ApplicationBase;
            // If the running application is not an ApplicationBase, the form keeps its default
            // display language.
            if (app != null)
            {
                _browser.frmBrw.DisplayLanguage = app.DisplayLanguage;
            }

            _browser.frmBrw.BindingSysObj = SysObject;
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F10 is read from the keyboard state rather than from e.Key, because WPF reports F10
            // as Key.System; while F10 is held, the Escape check is skipped.
            if (Keyboard.IsKeyDown(Key.F10))
            {
                OnOption();
                return;
            }
            switch (e.Key)
            {
                case Key.Escape:
                    Close();
                    break;
            }
        }

        void _browser_F5(object sender, EventArgs e)
        {
            OnDetail();
        }

        void _browser_F7(object sender, EventArgs e)
        {
            OnPrint();
        }

        protected void Print(DataTable[] dataPrint, string reportFile)
        {
            // An empty report file name means no report is configured, so nothing is previewed.
            if (reportFile == "")
            {
                return;
            }

            ReportManager report = new ReportManager(SysObject, reportFile);
            DataSet dataSet = new DataSet();
            for (int i = 0; i < dataPrint.Length; i++)
            {
                // Each table is copied because a DataTable can belong to only one DataSet, and the
                // preview cannot change the grid's tables.
                dataSet.Tables.Add(dataPrint[i].Copy());
            }
            report.Preview(dataSet);
        }

        protected void Print(DataTable[] dataPrint)
        {
            Print(dataPrint, CommandInfo.ReportFile);
        }

        public override void OnPrint()
        {
            // The grid data goes into the DataSet first and _dataInfo second, so the report file
            // sees them in that order.
            Print(new DataTable[] { _data, _dataInfo });
        }

        public virtual void OnOption()
        {
        }

        public virtual void LoadData()
        {
            // When Condition fails, the window closes and Data is not reassigned, so Show checks
            // it for null afterwards.
            if (!Condition())
            {
                Close();
                return;
            }

            // The command built for the stored procedure named in CommandInfo is passed to
            // GetData, and the result becomes Data, which the Loaded handler later binds.
            Data = GetData(Parameters.GetSqlCommand(CommandInfo.StoreProcedureName));
        }

        public override void Show()
        {
            LoadData();

            // With no Data, the browser is never initialised or shown.
            if (Data == null)
            {
                Close();
                return;
            }

            // InitFormBrowse runs before the title, summaries and language are set, and ShowDialog
            // comes last.
            _browser.InitFormBrowse();
            _browser.frmBrw.Title = Title;
            AddTotal();
            _browser.frmBrw.LanguageID = "SmReport_5";
            _browser.ShowDialog();
        }

        protected override Infragistics.Windows.DataPresenter.DataRecord CurrentRecord
        {
            get
            {
                return _browser.ActiveRecord;
            }
        }

        void _browser_FormBrowse_Loaded(object sender, EventArgs e)
        {
            // Binding waits for the form's Loaded event; a null Data leaves the grid with no
            // source.
            _browser.DataGrid.DataSource = Data == null ? null : Data.DefaultView;
        }

        public virtual void AddTotal()
        {
            // Overrides that add summary definitions keep these display settings by calling this
            // base method first.
            _browser.DataGrid.FieldSettings.AllowSummaries = true;
            _browser.DataGrid.FieldSettings.SummaryDisplayArea = Infragistics.Windows.DataPresenter.SummaryDisplayAreas.BottomFixed;
        }

        public void AddTotalSummary(string fieldName, string key)
        {
            // Summary definitions attach to a field layout, so an empty one is created when the
            // grid has none; definitions always go on the first layout.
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

        /// <summary>
        /// Each key is the trimmed prefix plus the field name, e.g. prefix " T " and field Amount
        /// give key TAmount.
        /// </summary>
        public void AddTotalSummary(string[] fieldNames, string prefix)
        {
            for (int i = 0; i < fieldNames.Length; i++)
            {
                AddTotalSummary(fieldNames[i], prefix.Trim() + fieldNames[i]);
            }
        }

        /// <summary>
        /// Same as the sum version, except that the calculator is a ValueSummaryCalculator given
        /// the supplied value.
        /// </summary>
        public void AddValueSummary(string fieldName, string key, object value)
        {
            if (_browser.DataGrid.FieldLayouts.Count == 0)
            {
                _browser.DataGrid.FieldLayouts.Add(new Infragistics.Windows.DataPresenter.FieldLayout());
            }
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

        public override void Close()
        {
            _browser.frmBrw.Close();
        }

        /// <summary>
        /// Filters data with DataTable.Select syntax. If nothing matches, it returns an empty
        /// table with the same column names, all typed as string, so callers always get a table.
        /// </summary>
        protected DataTable GetFilterData(DataTable data, string filter)
        {
            DataTable filterData = null;

            // An empty filter selects every row.
            var rows = data.Select(filter);
            // CopyToDataTable throws on an empty sequence, hence the Any check.
            if (rows.Any())
            {
                filterData = rows.CopyToDataTable();
            }
            else
            {
                filterData = new DataTable();
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    filterData.Columns.Add(data.Columns[i].ColumnName);
                }
                filterData.NewRow();
            }
            return filterData;
        }
    }
}

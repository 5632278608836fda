/*
 * Base grid layout that frames build on to style and filter their data grids and to push edits
 * back into shared data. Once a grid has loaded, it bolds each data record whose row has bold
 * equal to "1", and does so again whenever the records in view change. It also gives each data
 * grid in the same panel a filter on the chapter column, numbered by position. Derived frames call
 * the protected helpers to bind an editor to the active row and to copy a finished cell edit into
 * the matching row of a table in StartUp.dsGltctm15.
 */
using System;
using System.Data;

using LorlaNor;
using JalroTra;

using System.Windows;
using System.Collections.Generic;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
namespace Gltctm99.Frames
{
    public class Frame : GridLayout
    {
        public Frame()
            : base()
        {
            Loaded += new RoutedEventHandler(Frame_Loaded);
        }

        void Frame_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself, so it runs only for the first Loaded event.
            Loaded -= new RoutedEventHandler(Frame_Loaded);

        }
        protected void OnDataGridLoaded(XamDataGrid grid)
        {
            // Each change of the records in view walks all top-level records again; records that
            // have no presenter at that moment are skipped.
            grid.RecordsInViewChanged += delegate(object s, RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord rec = grid.Records[i] as DataRecord;


                    if (rec != null)
                    {
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(rec);
                        if (recordPresenter != null)
                        {
                            // Only data records are styled; the bold column is compared as text,
                            // so "1" gives bold and any other value gives normal weight.
                            if (rec.RecordType == RecordType.DataRecord)
                                if ((rec.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                    recordPresenter.FontWeight = FontWeights.Bold;
                                else
                                    recordPresenter.FontWeight = FontWeights.Normal;
                        }
                    }
                }
            };

            // A grid with no parent gets no chapter filters.
            Panel p = (Panel)grid.Parent;
            if (p == null) return;

            List<XamDataGrid> lstGrid = new List<XamDataGrid>();
            foreach (Object obj in p.Children)
            {
                if (!(obj is XamDataGrid))
                    continue;

                lstGrid.Add(obj as XamDataGrid);
            }
            // Grids are numbered in the order they appear among the panel's children, so the first
            // shows chapter 1 and the second chapter 2; each call adds one more filter to every
            // sibling grid's first field layout.
            for (int i = 0; i < lstGrid.Count; i++)
            {
                RecordFilter recordFilter = new RecordFilter();
                recordFilter.FieldName = "chapter";
                recordFilter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, i + 1));
                lstGrid[i].FieldLayouts[0].RecordFilters.Add(recordFilter);
            }
        }

        protected void OnDgvRecordActivated(XamDataGrid grid, TextBox editor)
        {
            if (grid.ActiveRecord == null)
                return;

            // The editor is bound to the underlying row object, so its bindings read and write
            // that row directly.
            editor.DataContext = (grid.ActiveRecord as DataRecord).DataItem;
        }
        protected void OnDgvEditModeEnded(XamDataGrid grid, Cell cell)
        {
            DataRecord record = cell.Record;
            // The grid's Tag must hold the name of a table in StartUp.dsGltctm15.
            string tableName = grid.Tag.ToString();

            // The row is found by using the trimmed ma_so text as a LIKE pattern, and the value is
            // copied only when exactly one row matches; zero or several matches leave the table
            // unchanged.
            DataRow[] dataR = StartUp.dsGltctm15.Tables[tableName].Select("ma_so LIKE '" + (record.DataItem as DataRowView)["ma_so"].ToString().Trim() + "'");


            if (dataR.Length == 1)
                dataR[0][cell.Field.Name] = cell.Value;
        }
    }
}

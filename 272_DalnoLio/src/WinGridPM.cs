/*
 * Keeps grid record filters alive when a XamDataGrid's field layouts are rebuilt. On any
 * collection change other than Add, the filters that have conditions are saved. On the next Add,
 * they are copied onto the first layout. A condition type matching blank cells is also provided,
 * for filter use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using System.Collections.Specialized;
using SmDefine;
using System.Windows;
using System.Data;
using Infragistics.Windows.Controls;
using SmWinMessage;

namespace DalnoLio
{
    class FilterMemvar
    {
        List<RecordFilter> RecordFilters = new List<RecordFilter>();
        FieldLayout currentLayout = null;
        /// <summary>
        /// On the first Add, with nothing saved yet, only the first layout is recorded as the one
        /// to read filters from later.
        /// </summary>
        public void OnCollectionChanged(FieldLayoutCollection fieldlayouts, NotifyCollectionChangedEventArgs e)
        {
            if (fieldlayouts == null)
                return;

            var _xamGrid = fieldlayouts.DataPresenter as XamDataGrid;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (!RecordFilters.Any())
                {
                    currentLayout = _xamGrid.FieldLayouts[0];
                }
                else
                {
                    foreach (var rf in RecordFilters)
                    {
                        if (rf.Field == null)
                            continue;

                        RecordFilter rfclone = new RecordFilter(rf.Field);
                        // An existing filter for the same field name is reused, and a new one is
                        // added only when none exists.
                        if (_xamGrid.FieldLayouts[0].RecordFilters.Any(x => x.Field.Name == rf.Field.Name))
                            rfclone = _xamGrid.FieldLayouts[0].RecordFilters[rf.Field.Name];
                        else
                            _xamGrid.FieldLayouts[0].RecordFilters.Add(rfclone);

                        // The saved filter may already belong to the new layout, and clearing it
                        // would then wipe its own conditions.
                        if (ReferenceEquals(rfclone, rf))
                            continue;
                        // Cleared first so that repeated rebuilds do not stack duplicate
                        // conditions.
                        rfclone.Conditions.Clear();
                        rfclone.Conditions.LogicalOperator = rf.Conditions.LogicalOperator;
                        foreach (var condition in rf.Conditions)
                        {
                            if (condition is ComparisonCondition)
                                rfclone.Conditions.Add(new ComparisonCondition((condition as ComparisonCondition).Operator, (condition as ComparisonCondition).Value));
                            else
                                rfclone.Conditions.Add(condition);
                        }
                    }
                    currentLayout = _xamGrid.FieldLayouts[0];
                }
            }
            else
            {
                if (currentLayout == null)
                    return;

                // Filters with no conditions are dropped, so only active filters are restored.
                var recs = currentLayout.RecordFilters.Where(x => x.Conditions.Any()).ToArray();
                RecordFilters.Clear();
                RecordFilters.AddRange(recs);
            }
        }
    }
    class EmptyFilterComparisonCondition : ICondition
    {
        public object Clone()
        {
            return new EmptyFilterComparisonCondition();
        }

        public bool IsMatch(object value, ConditionEvaluationContext context)
        {
            // Whitespace-only text counts as blank, because the value is trimmed before the check.
            return value == null || value == DBNull.Value || string.IsNullOrEmpty(value.ToString().Trim());
        }
        public override string ToString()
        {
            // A non-breaking space gives this condition a display text that looks blank.
            return "\u00A0";
        }
    }
}

/*
 * A check box shown inside a XamComboEditor drop-down that keeps three things in step: the combo's
 * pipe-separated Text, each combo item's Tag, and the filter conditions of the grid's filter row.
 * On Loaded it sets its item's Tag from whether its text appears in the combo's Text. Checking or
 * unchecking finds the enclosing BasicGridView and takes the first record in view as the filter
 * record. It then rewrites the OR conditions of the filter cell whose field matches the grid's
 * active cell, rebuilds the combo text and description string, and calls CallRecordFilterChanged.
 * The special "all" item adds or clears every value at once, and the static IsInternalCheck flag,
 * shared by all instances, suppresses nested handling while Tags change.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace DalnoLio
{
    /// <summary>
    /// Combobox filter ability
    /// </summary>
    public class CheckBoxInCombo : CheckBox
    {
        /// <summary>
        /// DependencyProperty to store combobox parent
        /// </summary>
        public static readonly DependencyProperty ParentComboProperty = DependencyProperty.Register("ParentCombo", typeof(XamComboEditor), typeof(CheckBoxInCombo), new PropertyMetadata());
        /// <summary>
        /// Combobox parent
        /// </summary>
        public XamComboEditor ParentCombo
        {
            get { return (XamComboEditor)GetValue(ParentComboProperty); }
            set { SetValue(ParentComboProperty, value); }
        }

        /// <summary>
        /// ctor
        /// </summary>
        public CheckBoxInCombo()
        {
            this.Loaded += new RoutedEventHandler(CheckBoxInCombo_Loaded);
        }

        /// <summary>
        /// Filter combobox loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CheckBoxInCombo_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a data item there is nothing to mark. The shared flag is raised around the
            // Tag write so that OnChecked and OnUnchecked, which return early while it is set,
            // skip their filter work during this refresh.
            if (this.DataContext == null) return;
            if (IsInternalCheck) return;
           IsInternalCheck = true;
            ComboBoxDataItem item = this.DataContext as ComboBoxDataItem;
            item.Tag = false;
            var DisplayContent = item.ToString();
            // The "all" item keeps Tag false here. Any other item gets true only on an exact match
            // with one pipe-separated segment: with Text "A|B", item "B" becomes true but item
            // "AB" stays false.
            if (ParentCombo != null && !DisplayContent.Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
            {
                var arr = ParentCombo.Text.Split('|');
                item.Tag = arr.Any(x => x.Equals(DisplayContent));
            }
            IsInternalCheck = false;
        }

        /// <summary>
        /// Status helper checked/unchecked filter item
        /// </summary>
        private static bool IsInternalCheck { get; set; } 
      
        /// <summary>
        /// Checked filter item
        /// </summary> 
        protected override void OnChecked(RoutedEventArgs e)
        {
            // The base call runs first, so the check state change still completes when the filter
            // work below is skipped.
            base.OnChecked(e);
            if (IsInternalCheck) return;
            if (ParentCombo == null || this.DataContext == null) return;
            // The grid is reached by walking up the visual ancestors of the parent combo, not of
            // this check box.
            var ctrl = Infragistics.Windows.Utilities.GetAncestorFromType((DependencyObject)ParentCombo, typeof(BasicGridView), false) as BasicGridView;
            if (ctrl == null) return;
            // Element 0 of the records in view is taken as the filter row. Anything that is not a
            // FilterRecord ends the handler before the flag is raised.
            var filterrecord = ctrl.GetRecordsInView(true)[0] as FilterRecord;
            if (filterrecord == null) return;
            IsInternalCheck = true;
            var DisplayContent = this.DataContext.ToString();
            // Checking "all" replaces the cell's conditions with one condition per real item.
            if (DisplayContent.Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
            {
                RecordFilter recordFilter = null;
                FilterCellValuePresenter cellValuePresenter = null;
                var ActiveCell = ctrl.ActiveCell;
                // The filter cell is chosen by matching its field name to the active cell's field
                // name.
                var cell1 = filterrecord.Cells.FirstOrDefault(x => ((FieldItem)x.Field).Name == ((FieldItem)ActiveCell.Field).Name);
                recordFilter = (cell1 as FilterCell).RecordFilter;
                // OR makes a record pass when it equals any selected value.
                recordFilter.Conditions.LogicalOperator = LogicalOperator.Or;
                cellValuePresenter = CellValuePresenter.FromCell(cell1) as FilterCellValuePresenter;
                // The conditions are cleared before the loop so that re-checking "all" does not
                // stack duplicates.
                recordFilter.Conditions.Clear();
                var description_Add_Select = "";
                foreach (ComboBoxDataItem obj in ParentCombo.ItemsSource)
                {
                    if (obj.DisplayText.Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
                    { continue; }
                    obj.Tag = true;
                    var value = obj.Value.ToString();
                    // An empty value becomes a single space so it still produces a condition and a
                    // visible segment. Values "A", "" and "C" give conditions A, " " and C and the
                    // text "A| |C".
                    if (String.IsNullOrEmpty(value)) value = " ";
                    description_Add_Select += value + "|";
                    // Every condition reuses the operator currently set on the filter cell's
                    // presenter.
                    recordFilter.Conditions.Add(new ComparisonCondition(cellValuePresenter.Operator.Value, value));
                }
                // This drops the trailing pipe. The string is empty only when no real items exist,
                // in which case nothing is cut.
                if (!description_Add_Select.Trim().Equals("")) description_Add_Select = description_Add_Select.Substring(0, description_Add_Select.Length - 1);
                // The same text is stored as the customized "ConditionGroup_Description" string
                // and shown as the combo Text. The Loaded handler later reads that Text back to
                // restore the Tags.
                Customizer.SetCustomizedString("ConditionGroup_Description", description_Add_Select);
                ParentCombo.Text = description_Add_Select;
                if (ctrl != null)
                    ctrl.CallRecordFilterChanged();
            }
            else
            {
                // Only the filter cell whose field matches the active cell is changed. All other
                // cells are skipped.
                var ActiveCell = ctrl.ActiveCell;
                for (int i = 0; i < filterrecord.Cells.Count; i++)
                {
                    if (((FieldItem)filterrecord.Cells[i].Field).Name != ((FieldItem)ActiveCell.Field).Name)
                        continue;
                    RecordFilter recordFilter = filterrecord.Cells[i].RecordFilter;
                    recordFilter.Conditions.LogicalOperator = LogicalOperator.Or;
                    FilterCellValuePresenter cellValuePresenter = CellValuePresenter.FromCell(filterrecord.Cells[i]) as FilterCellValuePresenter;
                    // Without a presenter or a chosen operator, no condition can be built, so that
                    // cell is left alone.
                    if (cellValuePresenter != null && cellValuePresenter.Operator.HasValue)
                    {
                        // The value comes from the check box's displayed content, while the "all"
                        // branch uses each item's Value.
                        var value = (this.Content as ContentPresenter).Content.ToString();
                        if (String.IsNullOrEmpty(value)) value = " ";
                        // Conditions are compared by their string value, so an already present
                        // value is not added a second time.
                        var exists = false;
                        foreach(ComparisonCondition condition in recordFilter.Conditions)
                        {
                            if (condition.Value.ToString().Equals(value)) exists = true;
                        }
                        if (!exists)
                            recordFilter.Conditions.Add(new ComparisonCondition(cellValuePresenter.Operator.Value, value));

                        // The description lists every condition now on the cell, in collection
                        // order, so the combo text mirrors the whole filter and not just this
                        // item.
                        var description_Check_Select = "";
                        foreach(ComparisonCondition condition in recordFilter.Conditions)
                            description_Check_Select += condition.Value.ToString()+ "|";
                        if (!description_Check_Select.Trim().Equals("")) description_Check_Select = description_Check_Select.Substring(0, description_Check_Select.Length - 1);
                        Customizer.SetCustomizedString("ConditionGroup_Description", description_Check_Select);
                        ParentCombo.Text = description_Check_Select;
                    }
                }
                // The "all" item counts as checked only when every other item's Tag is true: two
                // of three checked gives false. If "all" is the only item, All on the empty set
                // gives true. The cast needs each Tag to already hold a bool.
                var filterAll = ParentCombo.ItemsSource.Cast<ComboBoxDataItem>().FirstOrDefault(x => x.DisplayText.Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent));
                if (filterAll != null)
                    filterAll.Tag = ParentCombo.ItemsSource.Cast<ComboBoxDataItem>().Where(x => !x.DisplayText.Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent)).All(b => (bool)b.Tag);
                // The grid is told to re-apply its filter after the conditions change.
                ctrl.CallRecordFilterChanged();
            }
            // The flag is cleared here, but the early returns above leave it untouched because
            // they happen before it is raised.
            IsInternalCheck = false;
        }

        /// <summary>
        /// Unchecked filter item
        /// </summary> 
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            if (IsInternalCheck) return;
            if (ParentCombo == null || this.DataContext == null) return;
            var ctrl = Infragistics.Windows.Utilities.GetAncestorFromType((DependencyObject)ParentCombo, typeof(BasicGridView), false) as BasicGridView;
            if (ctrl == null) return;
            var filterrecord = ctrl.GetRecordsInView(true)[0] as FilterRecord;
            if (filterrecord == null) return;
            var DisplayContent = this.DataContext.ToString();
            IsInternalCheck = true;
            // Unchecking "all" clears every condition and Tag and empties both the combo text and
            // the description.
            if (DisplayContent.Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
            {
                Cell cell = null;
                RecordFilter recordFilter = null;
                var ActiveCell = ctrl.ActiveCell;
                cell = filterrecord.Cells.FirstOrDefault(x => ((FieldItem)x.Field).Name == ((FieldItem)ActiveCell.Field).Name);
                recordFilter = (cell as FilterCell).RecordFilter;
                recordFilter.Conditions.LogicalOperator = LogicalOperator.Or;
                var description_Delete_Click = "";
                recordFilter.Conditions.Clear();
                foreach (ComboBoxDataItem obj in ParentCombo.ItemsSource) obj.Tag = false;
                Customizer.SetCustomizedString("ConditionGroup_Description", description_Delete_Click);
                ParentCombo.Text = description_Delete_Click;
                if (ctrl != null)
                    ctrl.CallRecordFilterChanged();
            }
            else
            {
                var ActiveCell = ctrl.ActiveCell;
                for (int i = 0; i < filterrecord.Cells.Count; i++)
                {
                    if (((FieldItem)filterrecord.Cells[i].Field).Name != ((FieldItem)ActiveCell.Field).Name)
                        continue;
                    RecordFilter recordFilter = filterrecord.Cells[i].RecordFilter;
                    recordFilter.Conditions.LogicalOperator = LogicalOperator.Or;
                    FilterCellValuePresenter cellValuePresenter = CellValuePresenter.FromCell(filterrecord.Cells[i]) as FilterCellValuePresenter;
                    if (cellValuePresenter != null && cellValuePresenter.Operator.HasValue)
                    {
                        // The value is read the same way as in OnChecked, so removal matches what
                        // checking added, including the single-space form for empty text.
                        var value = (this.Content as ContentPresenter).Content.ToString();
                        if (String.IsNullOrEmpty(value)) value = " ";
                        // Only the first condition with a matching string is removed. The loop
                        // breaks right after removing it, so enumeration does not go on over the
                        // changed collection.
                        foreach(ComparisonCondition condition in recordFilter.Conditions)
                            if(condition.Value.ToString().Equals(value))
                            { recordFilter.Conditions.Remove(condition); break; }

                        // The description is rebuilt from the remaining conditions and skips any
                        // leftover copies of the removed value.
                        var description_Uncheck_Combo = "";
                        foreach(ComparisonCondition condition in recordFilter.Conditions)
                            if(condition.Value.ToString().Equals(value)) {} 
                            else description_Uncheck_Combo += condition.Value.ToString() + "|";

                        if (!description_Uncheck_Combo.Trim().Equals("")) description_Uncheck_Combo = description_Uncheck_Combo.Substring(0, description_Uncheck_Combo.Length - 1);
                        Customizer.SetCustomizedString("ConditionGroup_Description", description_Uncheck_Combo);
                        ParentCombo.Text = description_Uncheck_Combo;
                    }
                }
                // The "all" item is recomputed exactly as after checking, so unchecking any real
                // item makes it false.
                var filterAll = ParentCombo.ItemsSource.Cast<ComboBoxDataItem>().FirstOrDefault(x => x.DisplayText.Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent));
                if (filterAll != null)
                    filterAll.Tag = ParentCombo.ItemsSource.Cast<ComboBoxDataItem>().Where(x => !x.DisplayText.Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent)).All(b => (bool)b.Tag);
                ctrl.CallRecordFilterChanged();
            }
            IsInternalCheck = false;
        }
    }
}

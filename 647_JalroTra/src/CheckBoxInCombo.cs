/*
 * Checkbox inside a combo editor that edits the record filter of a grid's filter-row cell. On load
 * each checkbox joins a list kept in the combo's Tag and sets each item's Tag, its checked flag,
 * to false or to whether it matches an existing condition. Checking or unchecking adds or removes
 * an Or-combined ComparisonCondition on the filter cell for the active cell's field, writes the
 * pipe-joined values to the combo text and a customized string, and notifies the grid. The "all"
 * item selects or clears every item, and a static flag shared by all instances mutes the handlers
 * while the code changes state itself.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Resources;
using System.Collections.Generic;

namespace JalroTra
{    
    public class CheckBoxInCombo : CheckBox
    {
        /// <summary>
        /// Combo editor this checkbox belongs to; without it, loading and the "all" item skip all
        /// filter work.
        /// </summary>
        public XamComboEditor ParentCombo
        {
            get { return (XamComboEditor)this.GetValue(ParentComboProperty); }
            set { this.SetValue(ParentComboProperty, value); }
        }
        public static readonly DependencyProperty ParentComboProperty =                                                
          DependencyProperty.Register("ParentCombo", typeof(XamComboEditor),
          typeof(CheckBoxInCombo),
          new PropertyMetadata(null));

        /// <summary>
        /// Static, so one instance setting it mutes OnChecked and OnUnchecked in every
        /// CheckBoxInCombo until it is reset to false.
        /// </summary>
        private static bool IsInternalCheck { get; set; }

        public CheckBoxInCombo()
        {
            this.Loaded += new RoutedEventHandler(CheckBoxInCombo_Loaded);
            this.Unloaded += new RoutedEventHandler(CheckBoxInCombo_Unloaded);
        }

        private void CheckBoxInCombo_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching both handlers on unload means a checkbox that is loaded again later does
            // not repeat its setup.
            this.Loaded -= new RoutedEventHandler(CheckBoxInCombo_Loaded);
            this.Unloaded -= new RoutedEventHandler(CheckBoxInCombo_Unloaded);
        }

        private void CheckBoxInCombo_Loaded(object sender, RoutedEventArgs e)
        {            
            // Raised so any OnChecked or OnUnchecked raised during this setup returns without
            // editing the filter.
            IsInternalCheck = true;
            
            #region Save instance of sampleCheckBox as tag in ParentCombo
            if (this.ParentCombo != null)
            {
                bool isAddNew = false;
                // The first checkbox to load for a combo creates the shared list and marks the
                // combo as fresh; if the list's first entry has lost its ParentCombo, the list
                // holds checkboxes from an earlier load and is cleared before this one is added.
                if (this.ParentCombo.Tag == null)
                {
                    isAddNew = true;
                    this.ParentCombo.Tag = new List<CheckBoxInCombo>();
                }
                else if ((this.ParentCombo.Tag as List<CheckBoxInCombo>)[0].ParentCombo == null)
                {
                    (this.ParentCombo.Tag as List<CheckBoxInCombo>).Clear();
                }
                (this.ParentCombo.Tag as List<CheckBoxInCombo>).Add(this);
                #endregion

                /*Check All Default*/
                #region Check All Default
                if (isAddNew == true)
                {
                    (this.Content as ContentPresenter).Content.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent);

                    // On a fresh combo no filter is read: any item without a flag starts
                    // unchecked.
                    foreach (ComboBoxDataItem cbItem in this.ParentCombo.ItemsSource)
                    {
                        if (cbItem.Tag == null)
                            cbItem.Tag = false;
                    }
                }
                #endregion
                /*Check Other Default*/
                else
                {
                    // On later loads the flags are rebuilt from the filter already set on the
                    // grid.
                    FilterRecord fRecord = null;
                    RecordFilter rF = null;
                    // Finds the enclosing BasicGridView by walking up from the combo.
                    BasicGridView basicGrid = (BasicGridView)Utilities.GetAncestorFromType(this.ParentCombo, typeof(BasicGridView), false);
                    if (basicGrid != null)
                    {
                        // The first record in view is expected to be the filter row; otherwise the
                        // flag is reset and setup ends before the final default pass.
                        fRecord = basicGrid.GetRecordsInView(true)[0] as FilterRecord;
                        if (fRecord == null)
                        {
                            IsInternalCheck = false;
                            return;
                        }
                        Infragistics.Windows.DataPresenter.Cell activeCell = basicGrid.ActiveCell;
                        // Only the filter cell whose field matches the active cell is read.
                        for (int count = 0; count < fRecord.Cells.Count; count++)
                        {
                            if (fRecord.Cells[count].Field.Name == activeCell.Field.Name)
                            {
                                // An empty filter cell leaves flags as they are, to be defaulted
                                // below.
                                if (fRecord.Cells[count].Value != null && !string.IsNullOrEmpty(fRecord.Cells[count].Value.ToString()))
                                {
                                    // Flags must be booleans before the OR below casts them.
                                    foreach (ComboBoxDataItem cbItem in this.ParentCombo.ItemsSource)
                                    {
                                        if (cbItem.Tag == null)
                                            cbItem.Tag = false;
                                    }

                                    rF = fRecord.Cells[count].RecordFilter;
                                    // Each condition's value turns on the items with the same
                                    // string value; e.g. conditions "A" and "B" with items A, B
                                    // and C leave A and B true and C false, and a flag already
                                    // true stays true.
                                    for (int i = 0; i < rF.Conditions.Count; i++)
                                    {
                                        ComparisonCondition conditionItem = rF.Conditions[i] as ComparisonCondition;
                                        foreach (ComboBoxDataItem cbItem in this.ParentCombo.ItemsSource)
                                        {
                                            cbItem.Tag = (bool)cbItem.Tag || conditionItem.Value.ToString().Equals(cbItem.Value.ToString());
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
           
            /*Default Conditions*/
            if (this.ParentCombo != null)
            {
                // Final pass covers the paths that set no flag, such as no grid ancestor or an
                // empty filter cell, so every item leaves setup with a boolean Tag.
                foreach (ComboBoxDataItem cbItem in this.ParentCombo.ItemsSource)
                {
                    if (cbItem.Tag == null)
                        cbItem.Tag = false;
                }
            }

            IsInternalCheck = false;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            // The base call comes first so the Checked event still fires when the filter work
            // below is skipped.
            base.OnChecked(e);

            // Changes made by this class's own code are not treated as user input.
            if (IsInternalCheck)
                return;
            if (this.Content == null)
                return;
            // The "all" item fills the filter with every item value; any other item adds only its
            // own.
            if ((this.Content as ContentPresenter).Content.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
            {
                if (this.ParentCombo != null)
                {
                    // Muted so setting every item's flag does not run the single-item path for
                    // each one.
                    IsInternalCheck = true;
                    FilterRecord fRecord = null;
                    Cell c = null;
                    RecordFilter rF = null;
                    FilterCellValuePresenter fCellValuePresenter = null;
                    BasicGridView basicGrid = (BasicGridView)Utilities.GetAncestorFromType(this.ParentCombo, typeof(BasicGridView), false);
                    if (basicGrid != null)
                    {
                        // Looks up the filter cell for the active field and forces Or, so a record
                        // matches when any selected value does.
                        fRecord = basicGrid.GetRecordsInView(true)[0] as FilterRecord;
                        if (fRecord != null)
                        {                            
                            Cell activeCell = basicGrid.ActiveCell;
                            c = fRecord.Cells.FirstOrDefault(x => x.Field.Name == activeCell.Field.Name);
                            rF = (c as FilterCell).RecordFilter;
                            rF.Conditions.LogicalOperator = LogicalOperator.Or;
                            fCellValuePresenter = CellValuePresenter.FromCell(c) as FilterCellValuePresenter;
                        }
                    }
                    // No filter row or grid means nothing to edit; the flag is reset before
                    // leaving.
                    if (rF == null)
                    {
                        IsInternalCheck = false;
                        return;
                    }
                    string Conditions = "";
                    foreach (ComboBoxDataItem cbItem in this.ParentCombo.ItemsSource)
                    {
                        // The "all" item's own flag is left as is.
                        if (!cbItem.Value.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
                            cbItem.Tag = true;
                        // Conditions are added only when the filter cell's presenter has an
                        // operator, and they use that operator.
                        if (fCellValuePresenter != null)
                        {
                            if (fCellValuePresenter.Operator.HasValue)
                            {
                                string filterText = cbItem.Value.ToString();

                                // An empty item value is stored as a single space.
                                if (string.IsNullOrEmpty(filterText))
                                    filterText = " ";

                                
                                bool isExists = false;
                                // Duplicates are found by comparing string forms, so checking
                                // "all" again does not add a value twice.
                                foreach (ComparisonCondition conditionItem in rF.Conditions)
                                {
                                    if (conditionItem.Value.ToString().Equals(filterText))
                                            isExists = true;
                                }

                                if (!isExists)
                                    rF.Conditions.Add(new ComparisonCondition(fCellValuePresenter.Operator.Value, filterText));
                            }
                        }
                    }
                    // Joins every condition value with "|"; values A and B give "A|B|", which the
                    // next step cuts to "A|B".
                    foreach (ComparisonCondition condition in rF.Conditions)
                    {
                        Conditions += condition.Value.ToString() + "|";
                    }
                    // The last character is dropped unless the text is blank; a lone space
                    // condition gives " |", which becomes " ", and an empty filter keeps "".
                    Conditions = Conditions.Trim().Equals("") ? Conditions : Conditions.Substring(0, Conditions.Length - 1);
                    // The joined text is stored under "ConditionGroup_Description" and shown in
                    // the combo.
                    Customizer.SetCustomizedString("ConditionGroup_Description", Conditions);
                    this.ParentCombo.Text = Conditions;
                    // Reset before notifying the grid, so a check change reached from that
                    // notification is not muted.
                    IsInternalCheck = false;

                    if(basicGrid != null)
                        basicGrid.CallRecordFilterChanged();
                }
            }
            else
            {
                // A single item edits the condition for its own displayed content.
                BasicGridView basicGrid = (BasicGridView)Utilities.GetAncestorFromType(this.ParentCombo, typeof(BasicGridView), false);
                if (basicGrid != null)
                {
                    FilterRecord fRecord = basicGrid.GetRecordsInView(true)[0] as FilterRecord;
                    // If the first record in view is not the filter row, nothing changes and the
                    // grid is not notified.
                    if (fRecord == null)
                        return;
                    Infragistics.Windows.DataPresenter.Cell activeCell = basicGrid.ActiveCell;
                    // Every cell of the filter record whose field name equals the active cell's is
                    // handled.
                    for (int count = 0; count < fRecord.Cells.Count; count++)
                    {
                        if (fRecord.Cells[count].Field.Name == activeCell.Field.Name)
                        {
                            RecordFilter rF = fRecord.Cells[count].RecordFilter;
                            rF.Conditions.LogicalOperator = LogicalOperator.Or;
                            FilterCellValuePresenter fCellValuePresenter = CellValuePresenter.FromCell(fRecord.Cells[count]) as FilterCellValuePresenter;
                            if (fCellValuePresenter != null)
                            {
                                if (fCellValuePresenter.Operator.HasValue)
                                {
                                    string filterText;
                                    // Uses the checkbox's displayed content, not the combo item
                                    // value used by the "all" path.
                                    filterText = (this.Content as ContentPresenter).Content.ToString();

                                    if (string.IsNullOrEmpty(filterText))
                                        filterText = " ";

                                    // Adds the value only if no condition already has the same
                                    // string form.
                                    bool isExists = false;
                                    foreach (ComparisonCondition conditionItem in rF.Conditions)
                                    {
                                        if (conditionItem.Value.ToString().Equals(filterText))
                                                isExists = true;
                                    }
                                    if (!isExists)
                                        rF.Conditions.Add(new ComparisonCondition(fCellValuePresenter.Operator.Value, filterText));

                                    // Same joining as in the "all" path; e.g. checking "A" and
                                    // then "C" gives "A|C".
                                    string Conditions = "";
                                    foreach (ComparisonCondition condition in rF.Conditions)
                                    {
                                        Conditions += condition.Value.ToString() + "|";
                                    }
                                    Conditions = Conditions.Trim().Equals("") ? Conditions : Conditions.Substring(0, Conditions.Length - 1);
                                    Customizer.SetCustomizedString("ConditionGroup_Description", Conditions);
                                    this.ParentCombo.Text = Conditions;
                                }
                            }
                        }
                    }
                    // The grid is notified whenever a filter record was found, even if no
                    // condition was added.
                    basicGrid.CallRecordFilterChanged();
                }
            }
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);

            // Changes made by this class's own code are ignored here as in OnChecked.
            if (IsInternalCheck)
                return;
            // With no content there is nothing to match and the call ends.
            if (this.Content != null)
            {
                // Unchecking the "all" item empties the filter and clears every other item.
                if ((this.Content as ContentPresenter).Content.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
                {
                    if (this.ParentCombo != null)
                    {
                        IsInternalCheck = true;
                        FilterRecord fRecord = null;
                        Cell c = null;
                        RecordFilter rF = null;
                        BasicGridView basicGrid = (BasicGridView)Utilities.GetAncestorFromType(this.ParentCombo, typeof(BasicGridView), false);
                        if (basicGrid != null)
                        {
                            // Same lookup as when checking; the filter is forced to Or before it
                            // is cleared.
                            fRecord = basicGrid.GetRecordsInView(true)[0] as FilterRecord;
                            if (fRecord != null)
                            {                                
                                Cell activeCell = basicGrid.ActiveCell;
                                c = fRecord.Cells.FirstOrDefault(x => x.Field.Name == activeCell.Field.Name);
                                rF = (c as FilterCell).RecordFilter;
                                rF.Conditions.LogicalOperator = LogicalOperator.Or;
                                FilterCellValuePresenter fCellValuePresenter = CellValuePresenter.FromCell(c) as FilterCellValuePresenter;
                            }
                        }
                        if (rF == null)
                        {
                            IsInternalCheck = false;
                            return;
                        }
                        string Conditions = "";
                        // Every condition is removed, whatever value it held.
                        rF.Conditions.Clear();
                        foreach (ComboBoxDataItem cbItem in this.ParentCombo.ItemsSource)
                        {
                            // Clears every flag except the "all" item's own.
                            if (!cbItem.Value.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
                                cbItem.Tag = false;
                        }
                        // An empty description and an empty combo text reflect the empty filter.
                        Customizer.SetCustomizedString("ConditionGroup_Description", Conditions);
                        this.ParentCombo.Text = Conditions;
                        IsInternalCheck = false;

                        if (basicGrid != null)
                            basicGrid.CallRecordFilterChanged();
                    }
                }
                else
                {
                    if (IsInternalCheck)
                        return;
                    // A single item removes only its own value's condition.
                    BasicGridView basicGrid = (BasicGridView)Utilities.GetAncestorFromType(this.ParentCombo, typeof(BasicGridView), false);
                    if (basicGrid != null)
                    {
                        FilterRecord fRecord = basicGrid.GetRecordsInView(true)[0] as FilterRecord;
                        if (fRecord == null)
                            return;
                        Infragistics.Windows.DataPresenter.Cell activeCell = basicGrid.ActiveCell;
                        for (int count = 0; count < fRecord.Cells.Count; count++)
                        {
                            if (fRecord.Cells[count].Field.Name == activeCell.Field.Name)
                            {
                                RecordFilter rF = fRecord.Cells[count].RecordFilter;
                                rF.Conditions.LogicalOperator = LogicalOperator.Or;
                                FilterCellValuePresenter fCellValuePresenter = CellValuePresenter.FromCell(fRecord.Cells[count]) as FilterCellValuePresenter;
                                if (fCellValuePresenter != null)
                                {
                                    if (fCellValuePresenter.Operator.HasValue)
                                    {
                                        string filterText;
                                        // Matches by the displayed content, with empty text taken
                                        // as a single space, just as when it was added.
                                        filterText = (this.Content as ContentPresenter).Content.ToString();

                                        if (string.IsNullOrEmpty(filterText))
                                            filterText = " ";


                                        // Only the first matching condition is removed; the break
                                        // leaves the loop at once, because changing the collection
                                        // while enumerating it would break the foreach.
                                        foreach (ComparisonCondition conditionItem in rF.Conditions)
                                        {
                                            if (conditionItem.Value.ToString().Equals(filterText))
                                            {
                                                rF.Conditions.Remove(conditionItem);
                                                break;
                                            }
                                        }

                                        // The remaining values are joined again; e.g. removing "B"
                                        // from A, B, C gives "A|C", and removing the last one
                                        // leaves "".
                                        string Conditions = "";
                                        foreach (ComparisonCondition condition in rF.Conditions)
                                        {
                                            Conditions += condition.Value.ToString() + "|";
                                        }
                                        Conditions = Conditions.Trim().Equals("") ? Conditions : Conditions.Substring(0, Conditions.Length - 1);
                                        Customizer.SetCustomizedString("ConditionGroup_Description", Conditions);
                                        this.ParentCombo.Text = Conditions;
                                    }
                                }
                            }
                        }
                        // Notifies the grid after the cells are handled, even when no condition
                        // was removed.
                        basicGrid.CallRecordFilterChanged();
                    }
                }
            }
        }
    }
}

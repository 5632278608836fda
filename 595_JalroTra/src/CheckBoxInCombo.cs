/*
 * A check box placed inside a XamComboEditor (ParentCombo) that sits in a BasicGridView filter
 * row, so several combo items can be chosen as one Or-joined filter. When it loads, the box adds
 * itself to a list kept in the combo's Tag and sets each combo item's Tag to a bool that reflects
 * the filter cell's current conditions. Checking or unchecking a box adds or removes a
 * ComparisonCondition for its text. For the "all" entry, checking adds conditions for every item
 * and unchecking clears them. Each change then writes the condition values, joined by "|", to the
 * combo text and a customized string, and tells the grid its record filter changed.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Resources;
using System.Linq;
using System.Collections.Generic;
namespace JalroTra
{
    public class CheckBoxInCombo : CheckBox
    {
        /// <summary>
        /// The combo this box belongs to. Loaded does nothing until it is set, and the handlers use
        /// it to reach the item list and to find the enclosing BasicGridView.
        /// </summary>
        public static readonly DependencyProperty ParentComboProperty = DependencyProperty.Register("ParentCombo", typeof(XamComboEditor), typeof(CheckBoxInCombo), new PropertyMetadata(null));
        public XamComboEditor ParentCombo
        {
            get { return (XamComboEditor)GetValue(ParentComboProperty); }
            set { SetValue(ParentComboProperty, value); }
        }

        /// <summary>
        /// Static, so a single flag is shared by every CheckBoxInCombo. While it is true, OnChecked
        /// and OnUnchecked return right after the base call. This lets Loaded and the "all"
        /// handlers change item tags without re-entering the filter update.
        /// </summary>
        static bool internalCheck = false;

        private static bool IsInternalCheck
        {
            get { return internalCheck; }
            set { internalCheck = value; }
        }

        public CheckBoxInCombo()
        {
            Loaded += CheckBoxInCombo_Loaded;
            Unloaded += CheckBoxInCombo_Unloaded;
        }

        /// <summary>
        /// Both handlers are removed, so a box that is unloaded and later loaded again does not
        /// repeat the tag setup.
        /// </summary>
        void CheckBoxInCombo_Unloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= CheckBoxInCombo_Loaded;
            Unloaded -= CheckBoxInCombo_Unloaded;
        }

        /// <summary>
        /// Registers this box with its combo and sets every item's Tag to a bool. The values are
        /// read from the grid's filter row when this is not the first box registered for the combo.
        /// </summary>
        void CheckBoxInCombo_Loaded(object sender, RoutedEventArgs e)
        {
            // Set before any tag is written, so check changes raised while the tags are filled in
            // do not rewrite the filter. Each exit path below must clear it again.
            IsInternalCheck = true;
            if (ParentCombo != null)
            {
                bool bfirst = false;
                // A combo whose Tag is still null has no boxes registered yet. This box is marked
                // as the first, and the Tag becomes the shared list.
                if (ParentCombo.Tag == null)
                {
                    bfirst = true;
                    ParentCombo.Tag = new List<CheckBoxInCombo>();
                }
                else
                {
                    // If the first registered box no longer has a ParentCombo, the list is treated
                    // as stale and emptied before this box is added.
                    if ((ParentCombo.Tag as List<CheckBoxInCombo>)[0].ParentCombo == null)
                        (ParentCombo.Tag as List<CheckBoxInCombo>).Clear();
                }
                (ParentCombo.Tag as List<CheckBoxInCombo>).Add(this);

                // The first box only turns null item tags into false. Later boxes also copy the
                // state of the existing filter into the tags.
                if (bfirst)
                {
                    foreach (ComboBoxDataItem value in ParentCombo.ItemsSource)
                    {
                        if (value.Tag == null)
                            value.Tag = false;
                    }
                }
                else
                {
                    BasicGridView oGrdList = (BasicGridView)Utilities.GetAncestorFromType(ParentCombo, typeof(BasicGridView), false);
                    if (oGrdList != null)
                    {
                        // The first record in view is taken as the filter row. If it is not a
                        // FilterRecord, the flag is cleared and the method returns, skipping the
                        // final pass below.
                        var grd_Record = oGrdList.GetRecordsInView(true)[0] as FilterRecord;
                        if (grd_Record == null)
                        {
                            IsInternalCheck = false;
                            return;
                        }
                        var active = oGrdList.ActiveCell;
                        for (int i = 0; i < grd_Record.Cells.Count; i++)
                        {
                            // The filter cell is found by matching its field name against the
                            // grid's active cell.
                            if (grd_Record.Cells[i].Field.Name == active.Field.Name)
                            {
                                // Tags are read from the conditions only when the filter cell
                                // shows a non-empty value, that is, when a filter is already set.
                                if (grd_Record.Cells[i].Value != null && !string.IsNullOrEmpty(grd_Record.Cells[i].Value.ToString()))
                                {
                                    foreach (ComboBoxDataItem value in ParentCombo.ItemsSource)
                                    {
                                        if (value.Tag == null)
                                            value.Tag = false;
                                    }
                                    var sCondition = grd_Record.Cells[i].RecordFilter;
                                    for (int j = 0; j < sCondition.Conditions.Count; j++)
                                    {
                                        ComparisonCondition comp = sCondition.Conditions[j] as ComparisonCondition;
                                        foreach (ComboBoxDataItem datasetup in ParentCombo.ItemsSource)
                                        {
                                            // Each condition can only switch a tag on, never off.
                                            // With conditions "A" and "C" and items A, B, C, the
                                            // tags end as true, false, true.
                                            datasetup.Tag = (bool)datasetup.Tag || comp.Value.ToString().Equals(datasetup.Value.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Leaves every item Tag as a bool on each path that reaches this point, including the
            // first-box path and the case where no filter cell matched.
            if (ParentCombo != null)
            {
                foreach (ComboBoxDataItem datasetup in ParentCombo.ItemsSource)
                {
                    if (datasetup.Tag == null)
                        datasetup.Tag = false;
                }
            }
            IsInternalCheck = false;
        }

        /// <summary>
        /// Runs the base behavior first, then updates the filter unless the change was made
        /// internally or the box has no content.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (IsInternalCheck)
                return;

            if (Content == null)
                return;

            // The box's text is its ContentPresenter's content. Comparing it with the grid's "all"
            // display text picks between filling every condition and adding only this one.
            if ((Content as ContentPresenter).Content.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
            {
                if (ParentCombo != null)
                {
                    IsInternalCheck = true;
                    FilterRecord grd_Record = null;
                    Cell active = null;
                    RecordFilter sCondition = null;
                    FilterCellValuePresenter filtercellvaluepresenter = null;
                    BasicGridView oGrdList = (BasicGridView)Utilities.GetAncestorFromType(ParentCombo, typeof(BasicGridView), false);

                    if (oGrdList != null)
                    {
                        grd_Record = oGrdList.GetRecordsInView(true)[0] as FilterRecord;

                        if (grd_Record != null)
                        {
                            active = oGrdList.ActiveCell;
                            // Turns the grid's active cell into the cell of the filter record that
                            // has the same field. That cell must be a FilterCell for its
                            // RecordFilter to be read.
                            active = grd_Record.Cells.FirstOrDefault((x) => x.Field.Name == active.Field.Name);
                            sCondition = (active as FilterCell).RecordFilter;
                            // Or joining lets a row pass when it matches any one of the checked
                            // values.
                            sCondition.Conditions.LogicalOperator = LogicalOperator.Or;
                            filtercellvaluepresenter = CellValuePresenter.FromCell(active) as FilterCellValuePresenter;
                        }
                    }

                    // With no filter cell found, the flag is cleared and nothing is changed.
                    if (sCondition == null)
                    {
                        IsInternalCheck = false;
                        return;
                    }
                    string stemp = "";
                    foreach (ComboBoxDataItem datasetup in ParentCombo.ItemsSource)
                    {
                        // Every item except the "all" entry is tagged as checked. The condition
                        // step below still runs for each item, including the "all" entry itself.
                        if (!datasetup.Value.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
                            datasetup.Tag = true;

                        // A condition is added only when the filter cell has an operator selected.
                        // That operator is reused for each new condition.
                        if (filtercellvaluepresenter != null && filtercellvaluepresenter.Operator.HasValue)
                        {
                            var svalue = datasetup.Value.ToString();
                            // An empty item value is stored as a single space, so blank entries
                            // can still be matched against condition values later.
                            if (string.IsNullOrEmpty(svalue))
                                svalue = " ";
                            bool bFound = false;
                            foreach (ComparisonCondition comp in sCondition.Conditions)
                            {
                                if (comp.Value.ToString().Equals(svalue))
                                    bFound = true;
                            }

                            // Values already present are not added again, so checking "all" twice
                            // does not duplicate conditions.
                            if (!bFound)
                                sCondition.Conditions.Add(new ComparisonCondition(filtercellvaluepresenter.Operator.Value, svalue));

                        }
                    }

                    foreach (ComparisonCondition comp in sCondition.Conditions)
                    {
                        stemp = stemp + comp.Value.ToString() + "|";
                    }
                    // Removes the trailing separator. Conditions "A" and "B" build "A|B|", which
                    // becomes "A|B". With no conditions the empty string is kept unchanged.
                    stemp = stemp.Trim().Equals("") ? stemp : stemp.Substring(0, stemp.Length - 1);

                    Customizer.SetCustomizedString("ConditionGroup_Description", stemp);
                    ParentCombo.Text = stemp;

                    // The flag is cleared before the grid is notified, so check changes raised
                    // after this point are handled normally.
                    IsInternalCheck = false;

                    if (oGrdList != null) oGrdList.CallRecordFilterChanged();
                }
            }
            else
            {
                // A single item was checked: only its own value is added to the Or group of the
                // matching filter cell.
                BasicGridView oGrdList = (BasicGridView)Utilities.GetAncestorFromType(ParentCombo, typeof(BasicGridView), false);
                if (oGrdList != null)
                {
                    var grd_Record = oGrdList.GetRecordsInView(true)[0] as FilterRecord;
                    if (grd_Record == null)
                        return;
                    var active = oGrdList.ActiveCell;
                    for (int i = 0; i < grd_Record.Cells.Count; i++)
                    {
                        if (grd_Record.Cells[i].Field.Name == active.Field.Name)
                        {
                            var sCondition = grd_Record.Cells[i].RecordFilter;
                            sCondition.Conditions.LogicalOperator = LogicalOperator.Or;
                            FilterCellValuePresenter filtercellvaluepresenter = CellValuePresenter.FromCell(grd_Record.Cells[i]) as FilterCellValuePresenter;

                            if (filtercellvaluepresenter != null && filtercellvaluepresenter.Operator.HasValue)
                            {

                                // This box's text is the condition value. Empty text becomes a
                                // single space, matching how the "all" path stores blank values.
                                var svalue = (Content as ContentPresenter).Content.ToString();
                                if (string.IsNullOrEmpty(svalue))
                                    svalue = " ";
                                bool bFound = false;
                                foreach (ComparisonCondition comp in sCondition.Conditions)
                                {
                                    if(comp.Value.ToString().Equals(svalue))
                                        bFound = true;
                                }

                                // The value is added only if no condition already carries it.
                                if(!bFound)
                                    sCondition.Conditions.Add(new ComparisonCondition(filtercellvaluepresenter.Operator.Value, svalue));

                                string stemp = "";
                                foreach (ComparisonCondition comp in sCondition.Conditions)
                                {
                                    stemp = stemp + comp.Value.ToString() + "|";
                                }

                                stemp = stemp.Trim().Equals("") ? stemp : stemp.Substring(0, stemp.Length - 1);

                                Customizer.SetCustomizedString("ConditionGroup_Description", stemp);

                                ParentCombo.Text = stemp;
                            }
                        }
                    }

                    // The grid is notified once the cells have been scanned, even when no cell
                    // matched the active field.
                    oGrdList.CallRecordFilterChanged();
                }
            }
        }
        /// <summary>
        /// Mirrors OnChecked: unchecking the "all" entry clears the whole filter, while any other
        /// entry removes only its own condition.
        /// </summary>
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            if (IsInternalCheck)
                return;

            if (Content != null)
            {
                if ((Content as ContentPresenter).Content.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent))
                {
                    if (ParentCombo != null)
                    {
                        IsInternalCheck = true;
                        FilterRecord grd_Record = null;
                        Cell active = null;
                        RecordFilter sCondition = null;
                        FilterCellValuePresenter filtercellvaluepresenter = null;
                        BasicGridView oGrdList = (BasicGridView)Utilities.GetAncestorFromType(ParentCombo, typeof(BasicGridView), false);

                        if (oGrdList != null)
                        {
                            grd_Record = oGrdList.GetRecordsInView(true)[0] as FilterRecord;

                            if (grd_Record != null)
                            {
                                active = oGrdList.ActiveCell;
                                active = grd_Record.Cells.FirstOrDefault((x) => x.Field.Name == active.Field.Name);
                                sCondition = (active as FilterCell).RecordFilter;
                                sCondition.Conditions.LogicalOperator = LogicalOperator.Or;
                                filtercellvaluepresenter = CellValuePresenter.FromCell(active) as FilterCellValuePresenter;
                            }
                        }
                        if (sCondition == null)
                        {
                            IsInternalCheck = false;
                            return;
                        }
                        string stemp = "";
                        // Every condition is removed and every item except "all" is untagged, so
                        // the combo text and the stored description both become empty.
                        sCondition.Conditions.Clear();

                        foreach (ComboBoxDataItem value in ParentCombo.ItemsSource)
                        {
                            if(!(value.Value.ToString().Equals(BasicGridView.SpecialFilterOperand_All_DisplayContent)))
                                value.Tag = false;
                        }

                        Customizer.SetCustomizedString("ConditionGroup_Description", stemp);
                        ParentCombo.Text = stemp;

                        IsInternalCheck = false;

                        // As in OnChecked, the grid is notified only after the flag has been
                        // cleared.
                        if (oGrdList != null) oGrdList.CallRecordFilterChanged();
                    }
                }
                else
                {
                    if (IsInternalCheck)
                        return;

                    // A single item was unchecked: its matching condition is removed and the text
                    // is rebuilt from the conditions that remain.
                    BasicGridView oGrdList = (BasicGridView)Utilities.GetAncestorFromType(ParentCombo, typeof(BasicGridView), false);
                    if (oGrdList != null)
                    {
                        var grd_Record = oGrdList.GetRecordsInView(true)[0] as FilterRecord;
                        if (grd_Record == null)
                            return;
                        var active = oGrdList.ActiveCell;
                        for (int i = 0; i < grd_Record.Cells.Count; i++)
                        {
                            if (grd_Record.Cells[i].Field.Name == active.Field.Name)
                            {
                                var sCondition = grd_Record.Cells[i].RecordFilter;
                                sCondition.Conditions.LogicalOperator = LogicalOperator.Or;
                                FilterCellValuePresenter filtercellvaluepresenter = CellValuePresenter.FromCell(grd_Record.Cells[i]) as FilterCellValuePresenter;

                                if (filtercellvaluepresenter != null && filtercellvaluepresenter.Operator.HasValue)
                                {
                                    var svalue = (Content as ContentPresenter).Content.ToString();
                                    if (string.IsNullOrEmpty(svalue))
                                        svalue = " ";
                                    // Only the first condition whose value equals this box's text
                                    // is removed. The loop stops right after the removal, so the
                                    // changed collection is not enumerated any further.
                                    foreach (ComparisonCondition comp in sCondition.Conditions)
                                    {
                                        if (comp.Value.ToString().Equals(svalue))
                                        {
                                            sCondition.Conditions.Remove(comp);
                                            break;
                                        }
                                    }

                                    string stemp = "";
                                    foreach (ComparisonCondition comp in sCondition.Conditions)
                                    {
                                        stemp = stemp + comp.Value.ToString() + "|";
                                    }
                                    // Same join as in OnChecked. If no conditions remain, the
                                    // combo text and description become empty.
                                    stemp = stemp.Trim().Equals("") ? stemp : stemp.Substring(0, stemp.Length - 1);
                                    Customizer.SetCustomizedString("ConditionGroup_Description", stemp);

                                    ParentCombo.Text = stemp;
                                }
                            }
                        }

                        // Called once the cells have been scanned, whether or not a condition was
                        // actually removed.
                        oGrdList.CallRecordFilterChanged();
                    }
                }
            }
        }
    }
}

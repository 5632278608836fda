/*
 * Implements a find dialog over a BasicGridView. Each First, Previous or Next click first rebuilds
 * a list of matching cell positions from the grid's visible fields, using the current search text
 * and case option. It then moves the grid's active cell to the chosen match and scrolls it into
 * view. Focus goes to the grid, and the dialog is reactivated once the application is idle. Escape
 * hides the dialog rather than closing it, so the same instance keeps its text and grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using System.Windows.Threading;
using System.Collections;

namespace JalroTra
{
    public partial class FrmFind : Form
    {
        /// <summary>
        /// Registers the IsClosing dependency property, which defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsClosingProperty = DependencyProperty.Register("IsClosing",typeof(Boolean),typeof(FrmFind), new UIPropertyMetadata(false));
        /// <summary>
        /// Match list rebuilt on every button click by CreateResultFinding. Each entry is a string
        /// "record,field", such as "3,1" for record 3, field 1. These are positions in
        /// GridParent.Records and in FieldLayouts[0].Fields, which are also used to index the
        /// record's Cells.
        /// </summary>
        public ArrayList index;
        /// <summary>
        /// Grid being searched. It defaults to null until the constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty GridParentProperty = DependencyProperty.Register("GridParent", typeof(BasicGridView), typeof(FrmFind), new UIPropertyMetadata(null));
        public Boolean IsClosing
        {
            get { return (Boolean)GetValue(IsClosingProperty); }
            set { this.SetValue(IsClosingProperty, value); }
        }

        public BasicGridView GridParent
        {
            get { return (BasicGridView)GetValue(GridParentProperty); }
            set { SetValue(GridParentProperty, value); }
        }
        /// <summary>
        /// Set by every text change and cleared at the end of each rebuild of the match list.
        /// </summary>
        public Boolean isChanged=true;
        /// <summary>
        /// Binds the dialog to the grid it searches and puts the caret in the search box so the
        /// user can type at once.
        /// </summary>
        public FrmFind(BasicGridView grid)
        {
            this.InitializeComponent();
            this.GridParent = grid;
            this.Title = "Tim kiem";
            txtFind.Focus();
        }
        /// <summary>
        /// Gives callers direct access to the search box, for example to prefill or clear it.
        /// </summary>
        public TextBox _txtFind
        {
            get { return txtFind; }
        }
        /// <summary>
        /// Activates index[0]. The rebuild walks fields in its outer loop, so this is the topmost
        /// match in the lowest-numbered visible field, not the first by record. With matches at
        /// (5,0) and (1,2), record 5, field 0 is chosen. If nothing matches, the grid is left
        /// unchanged.
        /// </summary>
        private void BtnFirst_Click(object sender, RoutedEventArgs e)
        {
                CreateResultFinding();
                if (index.Count > 0)
                {
                    string[] _result = (index[0].ToString()).Split(',');
                    int row = 0;
                    int col = 0;
                    int.TryParse(_result[0], out row);
                    int.TryParse(_result[1], out col);
                    GridParent.ActiveCell = (((GridParent.Records[row]) as DataRecord).Cells[col]);
                    GridParent.BringCellIntoView(GridParent.ActiveCell);
                    // Issues StartEditMode again when the newly active cell's presenter reports
                    // that it is in edit mode.
                    if (CellValuePresenter.FromCell(GridParent.ActiveCell).IsInEditMode)
                    {
                        GridParent.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    }
                    GridParent.Focus();

                }
            // Focusing the grid takes activation from this window, so Activate is queued at idle
            // priority to bring the dialog back after the grid has taken focus.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                      new Action(() => Activate()));
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
                CreateResultFinding();
                bool check = false;
                int rowindex = 0;
                int cellindex = 0;
                // With no active record or cell, the current position counts as 0.
                if (GridParent.ActiveRecord != null)
                {
                    int.TryParse(GridParent.ActiveRecord.Index.ToString(), out rowindex);

                }
                if (GridParent.ActiveCell != null)
                {
                    int.TryParse(GridParent.ActiveCell.Field.Index.ToString(), out cellindex);

                }
                int resultrow = rowindex;
                int resultcell = cellindex;
                // Every entry is scanned in record-then-field order, and each qualifying one
                // overwrites the target, so the last one, nearest before the current position,
                // wins.
                List<string> sorted = index.Cast<string>().OrderBy(s => int.Parse(s.Split(',')[0])).ThenBy(s => int.Parse(s.Split(',')[1])).ToList();
                // Example: at (2,3) with "0,0","2,1","2,3","5,0", the entry "0,0" qualifies, then
                // "2,1" qualifies because 3 > 1. "2,3" and "5,0" do not qualify, so record 2,
                // field 1 becomes active.
                for (int ap = 0; ap < sorted.Count; ap++)
                {
                    string[] _result = (sorted[ap].ToString()).Split(',');
                    int row = 0;
                    int cell = 0;
                    int.TryParse(_result[0], out row);
                    int.TryParse(_result[1], out cell);
                    if (rowindex == row)
                    {
                        if (cellindex > cell)
                        {
                            resultrow = row;
                            resultcell = cell;
                            check = true;
                        }
                    }
                    else if (rowindex > row)
                    {
                        resultrow = row;
                        resultcell = cell;
                        check = true;
                    }

                }
                // When no match lies before the current position, the active cell stays where it
                // is; the search does not wrap to the last match.
                if (check)
                {
                    GridParent.ActiveCell = (((GridParent.Records[resultrow]) as DataRecord).Cells[resultcell]);
                    GridParent.BringCellIntoView(GridParent.ActiveCell);
                    if (CellValuePresenter.FromCell(GridParent.ActiveCell).IsInEditMode)
                    {
                        GridParent.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    }
                    GridParent.Focus();
                }

                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(() => Activate()));
            
        }

        /// <summary>
        /// Rebuilds the match list and activates the nearest match after the active cell. If the
        /// active cell is already past the last match, nothing moves; the search does not wrap.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
                CreateResultFinding();
                int rowindex = 0;
                int cellindex = 0;
                if (GridParent.ActiveRecord != null)
                {

                    int.TryParse(GridParent.ActiveRecord.Index.ToString(), out rowindex);

                }
                if (GridParent.ActiveCell != null)
                {

                    int.TryParse(GridParent.ActiveCell.Field.Index.ToString(), out cellindex);

                }
                // Takes the first entry in list order that lies after the current position. For
                // example, at (2,1) with "0,0","2,1","2,3","5,0", the first two are passed over
                // and record 2, field 3 is activated. Entries are taken in record-then-field order.
                List<string> sorted = index.Cast<string>().OrderBy(s => int.Parse(s.Split(',')[0])).ThenBy(s => int.Parse(s.Split(',')[1])).ToList();
                for (int ap = 0; ap < sorted.Count; ap++)
                {
                    string[] _result = (sorted[ap].ToString()).Split(',');
                    int row = 0;
                    int cell = 0;
                    int.TryParse(_result[0], out row);
                    int.TryParse(_result[1], out cell);
                    if (rowindex == row)
                    {
                        // Within the same record only a strictly later field counts, so the
                        // current cell is skipped and repeated clicks advance.
                        if (cellindex >= cell)
                        {
                            continue;
                        }

                        GridParent.ActiveCell = (((GridParent.Records[row]) as DataRecord).Cells[cell]);
                        GridParent.BringCellIntoView(GridParent.ActiveCell);
                        if (CellValuePresenter.FromCell(GridParent.ActiveCell).IsInEditMode)
                        {
                            GridParent.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        }
                        GridParent.Focus();
                        break;
                    }
                    else if (rowindex < row)
                    {
                        GridParent.ActiveCell = (((GridParent.Records[row]) as DataRecord).Cells[cell]);
                        GridParent.BringCellIntoView(GridParent.ActiveCell);
                        if (CellValuePresenter.FromCell(GridParent.ActiveCell).IsInEditMode)
                        {
                            GridParent.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        }
                        GridParent.Focus();
                        break;

                    }
                }
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                   new Action(() => Activate()));
        }

        /// <summary>
        /// Rebuilds the list on each call so that the current search text, case option and grid
        /// contents are all used. Only visible fields of FieldLayouts[0] are scanned. Each cell
        /// value is converted to text, and a null value becomes an empty string. An empty search
        /// text is contained in every string, so then every visible cell matches.
        /// </summary>
        private void CreateResultFinding()
        {
            index = new ArrayList();
            System.Collections.IEnumerable source = GridParent.DataSource;
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            for (int indexField = 0; indexField < GridParent.FieldLayouts[0].Fields.Count; indexField++)
            {
                int z = indexField;
                if (GridParent.FieldLayouts[0].Fields[z].Visibility == System.Windows.Visibility.Visible)
                {
                    for (int indexItems = 0; indexItems < GridParent.Records.Count; indexItems++)
                    {
                        DataRecord _item = (GridParent.Records[indexItems] as DataRecord);
                        // Without the case option, both the cell text and the search text are
                        // lowered before the substring test, so "Abc" finds "xaBCy".
                        if (!this.chkCase.IsChecked.Value)
                        {
                            if (Convert.ToString(_item.Cells[z].Value).ToLower().Contains(txtFind.Text.ToLower()))
                            {
                                index.Add(indexItems.ToString() + "," + z.ToString());
                            }
                        }
                        else
                        {
                            if (Convert.ToString(_item.Cells[z].Value).Contains(txtFind.Text))
                            {
                                index.Add(indexItems.ToString() + "," + z.ToString());
                            }

                        }

                    }
                }
            }
            isChanged = false;

        }

        /// <summary>
        /// Only flags the change; the match list is rebuilt on the next button click, not on each
        /// keystroke.
        /// </summary>
        private void txtFind_TextChanged(object sender, TextChangedEventArgs e)
        {
                isChanged = true;

        }

        /// <summary>
        /// Escape hides the window instead of closing it, so the instance can be shown again with
        /// its text and grid intact.
        /// </summary>
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
        }
     }
}

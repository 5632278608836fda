using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace JalroTra
{
    public partial class FrmFind : Form
    {
        /// <summary>
        /// Holds the matches of the latest search as strings "record,field", for example "3,1" for
        /// record 3, field 1. Each navigation button rebuilds it first, so it always reflects the
        /// current search text and case option.
        /// </summary>
        public ArrayList index;
        /// <summary>
        /// Dependency property registered with a default of false, so XAML bindings and styles can
        /// set or read the closing state.
        /// </summary>
        public static readonly DependencyProperty IsClosingProperty = DependencyProperty.Register("IsClosing", typeof(bool), typeof(FrmFind), new UIPropertyMetadata(false));
        public bool IsClosing { get { return (bool)GetValue(IsClosingProperty); } set { SetValue(IsClosingProperty, value); } }

        /// <summary>
        /// The grid that is searched and whose active cell is moved. The constructor sets it, and
        /// every button handler reads it.
        /// </summary>
        public static readonly DependencyProperty GridParentProperty =
           DependencyProperty.Register("GridParent", typeof(BasicGridView), typeof(FrmFind), new UIPropertyMetadata(null));
        public BasicGridView GridParent { get { return (BasicGridView)GetValue(GridParentProperty); } set { SetValue(GridParentProperty, value); } }

        /// <summary>
        /// Exposes the generated search box to code outside this class.
        /// </summary>
        public TextBox _txtFind { get { return this.txtFind; } }
        /// <summary>
        /// Set to true on every text edit and back to false after each rebuild of index.
        /// </summary>
        public Boolean isChanged=true;

        public FrmFind( BasicGridView grid)
        {
            InitializeComponent();
            GridParent = grid;
            Title = "Tim kiem";
            // Focus is requested so typing goes straight into the search box.
            this.txtFind.Focus();
        }

        /// <summary>
        /// Jumps to index[0] without sorting. Fields are scanned in the outer loop and records in
        /// the inner loop, so with matches at "1,2" and "5,0" this goes to record 5, field 0: the
        /// first match in the leftmost matching visible field, not the topmost row.
        /// </summary>
        private void BtnFirst_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CreateResultFinding();
            if (index.Count > 0)
            {
                string[] indexX = index[0].ToString().Split(',');
                int iCue = 0;
                int jCue = 0;
                // TryParse leaves 0 on failure, but entries are always built from two integers, so
                // both parts parse.
                Int32.TryParse(indexX[0], out iCue);
                Int32.TryParse(indexX[1], out jCue);
                // The field number is the position in the layout's full Fields collection, hidden
                // fields included, so it lines up with the cell position in the record.
                GridParent.ActiveCell = (GridParent.Records[iCue] as DataRecord).Cells[jCue];
                GridParent.BringCellIntoView(GridParent.ActiveCell);
                // When the presenter of the newly active cell reports edit mode, StartEditMode is
                // issued for the grid.
                if (CellValuePresenter.FromCell(GridParent.ActiveCell).IsInEditMode)
                    GridParent.ExecuteCommand(DataPresenterCommands.StartEditMode);
                GridParent.Focus();
            }
            // Activation is queued at ApplicationIdle so it runs after the grid has taken focus,
            // which hands focus back to this dialog for the next search.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate()
            {
                this.Activate();
            }));
        }

        private void BtnPrev_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CreateResultFinding();
            bool isHave = false;
            int valRow = 0;
            int valCell = 0;
            // With no active record or cell, the position stays at 0,0, so Prev finds nothing and
            // Next skips a match sitting exactly at record 0, field 0.
            if (GridParent.ActiveRecord != null)
                Int32.TryParse(GridParent.ActiveRecord.Index.ToString(), out valRow);
            if (GridParent.ActiveCell != null)
                Int32.TryParse(GridParent.ActiveCell.Field.Index.ToString(), out valCell);

            // Defaults to the current position, which is used when no earlier match exists.
            int iNext = valRow;
            int jNext = valCell;
            // Keeps the last entry, in record-then-field order, that lies before the active cell;
            // if none does, the active cell stays where it is.
            List<string> sorted = index.Cast<string>().OrderBy(s => int.Parse(s.Split(',')[0])).ThenBy(s => int.Parse(s.Split(',')[1])).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                string[] indexY = sorted[i].Split(',');
                int iCue = 0;
                int jCue = 0;
                Int32.TryParse(indexY[0], out iCue);
                Int32.TryParse(indexY[1], out jCue);

                // Example: active cell 4,2 with sorted entries 1,0, 4,1 and 4,3. Entry 1,0 is
                // taken, then 4,1 replaces it, and 4,3 is ignored, so the cell moves to 4,1.
                if (valRow == iCue)
                {
                    if (valCell > jCue)
                    {
                        iNext = iCue;
                        jNext = jCue;
                        isHave = true;
                    }
                }
                else if (valRow > iCue)
                {
                    iNext = iCue;
                    jNext = jCue;
                    isHave = true;
                }
            }
            if (isHave)
            {
                GridParent.ActiveCell = (GridParent.Records[iNext] as DataRecord).Cells[jNext];
                GridParent.BringCellIntoView(GridParent.ActiveCell);
                if (CellValuePresenter.FromCell(GridParent.ActiveCell).IsInEditMode)
                    GridParent.ExecuteCommand(DataPresenterCommands.StartEditMode);
                GridParent.Focus();
            }
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate()
            {
                this.Activate();
            }));
        }

        /// <summary>
        /// Example: active cell 2,1 with entries 2,1, 2,0 and 3,0, sorted as 2,0, 2,1, 3,0. Neither
        /// 2,0 nor 2,1 has a greater field, so 3,0 becomes active.
        /// </summary>
        private void BtnNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CreateResultFinding();
            int valRow = 0;
            int valCell = 0;

            if (GridParent.ActiveRecord != null)
                Int32.TryParse(GridParent.ActiveRecord.Index.ToString(), out valRow);
            if (GridParent.ActiveCell != null)
                Int32.TryParse(GridParent.ActiveCell.Field.Index.ToString(), out valCell);
            // Takes the first entry, in record-then-field order, that lies after the active cell
            // and stops; with no such entry nothing moves.
            List<string> sorted = index.Cast<string>().OrderBy(s => int.Parse(s.Split(',')[0])).ThenBy(s => int.Parse(s.Split(',')[1])).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                string[] indexX = sorted[i].Split(',');
                int iCue = 0;
                int jCue = 0;
                Int32.TryParse(indexX[0], out iCue);
                Int32.TryParse(indexX[1], out jCue);

                if (valRow == iCue)
                {
                    if (valCell < jCue)
                    {
                        GridParent.ActiveCell = (GridParent.Records[iCue] as DataRecord).Cells[jCue];
                        GridParent.BringCellIntoView(GridParent.ActiveCell);
                        if (CellValuePresenter.FromCell(GridParent.ActiveCell).IsInEditMode)
                            GridParent.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        GridParent.Focus();
                        break;
                    }
                }
                else if (valRow < iCue)
                {
                    GridParent.ActiveCell = (GridParent.Records[iCue] as DataRecord).Cells[jCue];
                    GridParent.BringCellIntoView(GridParent.ActiveCell);
                    if (CellValuePresenter.FromCell(GridParent.ActiveCell).IsInEditMode)
                        GridParent.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    GridParent.Focus();
                    break;
                }
            }
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate()
            {
                this.Activate();
            }));
        }

        /// <summary>
        /// Rebuilds index from the visible fields of the first field layout. Each cell value is
        /// converted with Convert.ToString, so null becomes an empty string, and matched as a
        /// substring. An empty search text matches every visible cell.
        /// </summary>
        private void CreateResultFinding()
        {
            index = new ArrayList();
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            // Only FieldLayouts[0] is searched, so records belonging to other layouts are never
            // matched by field position.
            for (int j = 0; j < GridParent.FieldLayouts[0].Fields.Count; j++)
            {
                int jj = j;
                if(GridParent.FieldLayouts[0].Fields[jj].Visibility==Visibility.Visible){
                    for (int i = 0; i < GridParent.Records.Count; i++)
                    {
                        DataRecord dr = GridParent.Records[i] as DataRecord;
                        // When the case box is unchecked, both sides are lowered, so "ABC" finds
                        // "xabcx". When it is checked, the match is exact-case.
                        if (!chkCase.IsChecked.Value)
                        {
                            if (Convert.ToString(dr.Cells[jj].Value).ToLower().Contains( txtFind.Text.ToLower()))
                            {
                                index.Add(i.ToString() + ',' + jj.ToString());
                            }
                        }
                        else
                        {
                            if (Convert.ToString(dr.Cells[jj].Value).Contains(txtFind.Text))
                            {
                                index.Add(i.ToString() + ',' + jj.ToString());
                            }
                        }
                    }
                }
            }
            isChanged = false;
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape only collapses the window instead of closing it, so the instance, its
                // search text and GridParent stay available for reuse.
                Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void txtFind_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Marks that the search text differs from the text used for the last rebuild.
            isChanged = true;
        }

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

    }
}

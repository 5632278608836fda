using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    /// <summary>
    /// Copy and paste of blocks of grid cells (Ctrl+C / Ctrl+V in a BasicGridView that is not
    /// editing a cell), as DalnoLio.Form does: Ctrl+C copies the selected cells; Ctrl+V reads the
    /// clipboard into a CellMatrix anchored at the active cell, lets the window reject codes
    /// (OnPrepairPasteValuesIn), pastes each line (OnPastingLine) and ends with
    /// OnCompletedPasteValuesIn. Hooked as a class handler of PreviewKeyDown, so the window's own
    /// key handlers see the keys only when no grid copy or paste took them.
    /// </summary>
    public partial class Form
    {
        static Form()
        {
            EventManager.RegisterClassHandler(typeof(Form), Keyboard.PreviewKeyDownEvent, new KeyEventHandler(OnGridCopyPasteKey));
        }

        private static void OnGridCopyPasteKey(object sender, KeyEventArgs e)
        {
            Form form = sender as Form;
            if (form == null || e.Handled || Keyboard.Modifiers != ModifierKeys.Control) return;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.C || key == Key.V)
                form.CopyPasteGrid(e, key == Key.V);
        }

        /// <summary>
        /// The grid that holds the keyboard focus (or is focused itself), or null.
        /// </summary>
        private static BasicGridView GetFocusedGrid()
        {
            DependencyObject d = Keyboard.FocusedElement as DependencyObject;
            while (d != null)
            {
                BasicGridView grid = d as BasicGridView;
                if (grid != null) return grid;
                d = d is Visual || d is Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return null;
        }

        private void CopyPasteGrid(KeyEventArgs e, bool paste)
        {
            BasicGridView grid = GetFocusedGrid();
            if (grid == null || (grid.ActiveCell != null && grid.ActiveCell.IsInEditMode)) return;
            if (!paste)
            {
                if (grid.SelectedItems.Cells.Count == 0) return;
                CellMatrix.Create(grid).CopyOut();
                e.Handled = true;
                return;
            }
            if (grid.ActiveCell == null) return;
            int firstRecord = grid.ActiveCell.Record.Index;
            CellMatrix cells = CellMatrix.PasteIn(grid);
            if (cells == null) return;
            e.Handled = true;
            try
            {
                PasteValuesIn(cells, firstRecord);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void PasteValuesIn(CellMatrix cells, int firstRecord)
        {
            OnPrepairPasteValuesIn(cells);
            if (cells.HasError) return;
            for (int line = 0; line < cells.RecordCount; line++)
            {
                int current = line;
                DataPastedValue[] values = cells.Columns.SelectMany(c => c.Where(v => v.Line == current)).ToArray();
                if (values.Length == 0) continue;
                PasteLineArgs args = new PasteLineArgs(cells.DataGrid, firstRecord + line, values);
                OnPastingLine(args);
                if (args.ErrCodelist.HasError) cells.Errlist.Merge(args.ErrCodelist);
            }
            if (cells.HasError) ShowPasteErrors(cells);
            OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Runs before any line is pasted. Windows add the codes they reject with
        /// cells.AddErrorCode and then call base, which shows them; when there are any, nothing is
        /// pasted.
        /// </summary>
        protected virtual void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (cells.HasError) ShowPasteErrors(cells);
        }

        /// <summary>
        /// Pastes one clipboard line into the existing record at e.RecordIndex, field by field,
        /// leaving the fields that cannot be edited. A window that handles the line itself sets
        /// e.Handled.
        /// </summary>
        protected virtual void OnPastingLine(PasteLineArgs e)
        {
            if (e.Handled || e.DataGrid == null) return;
            if (e.RecordIndex < 0 || e.RecordIndex >= e.DataGrid.Records.Count) return;
            DataRecord record = e.DataGrid.Records[e.RecordIndex] as DataRecord;
            if (record == null) return;
            foreach (DataPastedValue value in e.Values)
            {
                if (value.Field == null || value.Field.Settings.AllowEdit == false) continue;
                record.Cells[value.Field].Value = value.Value;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Runs after the last line; windows clear what they loaded for the paste.
        /// </summary>
        protected virtual void OnCompletedPasteValuesIn(CellMatrix cells)
        {
        }

        private static void ShowPasteErrors(CellMatrix cells)
        {
            string text = string.Join(Environment.NewLine, cells.Errlist.GetErrorCode());
            ExMessageBox.Show(StartupBase.SysObj, text, Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}

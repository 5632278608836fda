/*
 * Provides a grid editor over a DataTable, where the keyboard adds rows (Ctrl+N, F4) and deletes
 * the active row (F8) only while KbtsEditMode's value is true. Every row goes straight into the
 * table behind the grid's DataView with "ts0" preset to "1", and the last record is then made
 * active. F4 first refuses to add a row when the current autocomplete box or required cell is
 * still unfilled. DoAction handles no actions.
 */
using JalroTra;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Collections.Generic;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using LorlaNor;

namespace FATSCD.Componentes
{
    /// <summary>
    /// Interaction logic for PhuTung.xaml
    /// </summary>
    public partial class PhuTung : GridLayout, IComAction
    {
        /// <summary>
        /// Looked up from the control's resources in the constructor; when its Value is false, both
        /// key handlers return at once and the keys do nothing.
        /// </summary>
        public CodeValueBindingObject KbtsEditMode;
        public PhuTung()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which loads the XAML resources this lookup needs.
            KbtsEditMode = (CodeValueBindingObject)FindResource("KbtsEditMode");
        }

        /// <summary>
        /// Re-read on every access from the grid's DataSource; if that is not a DataView, the "as"
        /// cast yields null and reading Table throws.
        /// </summary>
        private DataTable Data
        {
            get
            {
                return (GrdCtgt.DataSource as DataView).Table;
            }
        }

        /// <summary>
        /// Appends one row with "ts0" set to "1" and returns true; any exception is logged through
        /// ErrorLog.CatchMessage and reported as false instead of being thrown.
        /// </summary>
        private bool NewRowCtctts()
        {
            try
            {
                DataRow drv = Data.NewRow();
                drv["ts0"] = "1";
                Data.Rows.Add(drv);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
        /// <summary>
        /// F8 calls this with null arguments, so neither argument is read.
        /// </summary>
        private bool GrdCtgt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            return NewRowCtctts();
        }

        private void GrdCtgt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!KbtsEditMode.Value)
                return;
            // Reads the live key state instead of e.Key, so N with either Ctrl key counts; the new
            // row is assumed to show up as the grid's last record, which is then activated.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCtctts();
                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
            }
        }
        private void GrdCtgt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!KbtsEditMode.Value)
                return;
            switch (e.Key)
            {
                // F4 puts the grid in edit mode, then adds a row only if the focused autocomplete
                // box passes CheckLostFocus, or the active NotEmptyField cell holds a value, and
                // finally moves to the "ten_ptkt" cell of the last record.
                case Key.F4:
                    GrdCtgt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        AutoCompleteTextBox autoComplete = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                        if (!autoComplete.CheckLostFocus())
                            return;
                    }
                    else if (GrdCtgt.ActiveCell != null && GrdCtgt.ActiveCell.Field.GetType().Equals(typeof(NotEmptyField)))
                    {
                        // A value of "   " trims to empty, so no row is added.
                        if ((GrdCtgt.ActiveCell.Value == DBNull.Value) || string.IsNullOrEmpty(GrdCtgt.ActiveCell.Value.ToString().Trim()))
                            return;
                    }
                    NewRowCtctts();
                    GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                    GrdCtgt.ActiveCell = (GrdCtgt.ActiveRecord as DataRecord).Cells["ten_ptkt"];
                    break;
                // The dialog's default answer is No, so only an explicit Yes goes on to delete.
                case Key.F8:
                    if (ExMessageBox.Show(1280, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                    DataRecord activeRecord = GrdCtgt.ActiveRecord as DataRecord;
                    if (activeRecord != null)
                    {
                        int deRowIndex = 0;
                        int deCellIndex = 0;
                        if (activeRecord.Index == 0)
                        {
                            // Deleting the only record first adds a blank row, so the grid still
                            // has one record afterwards.
                            if (GrdCtgt.Records.Count == 1)
                                GrdCtgt_AddNewRecord(null, null);
                            deRowIndex = activeRecord.Index;
                        }
                        else if (activeRecord.Index > 0)
                        {
                            deRowIndex = (activeRecord.Index - 1);
                        }
                        deCellIndex = GrdCtgt.ActiveCell == null ? 0 : GrdCtgt.ActiveCell.Field.Index;
                        // Any pending cell edit is dropped before its row is removed from the
                        // table.
                        GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (deCellIndex < 0)
                            return;
                        // The row is taken from the record's own data item, whatever the view's
                        // order.
                        Data.Rows.Remove((activeRecord.DataItem as DataRowView).Row);
                        // Commits every pending change in the table, so rows added earlier are
                        // also marked Unchanged.
                        Data.AcceptChanges();
                        if (GrdCtgt.Records.Count > 0)
                            GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                    }
                    break;
                default:
                    break;
            }


        }
        #region IComAction Members

        /// <summary>
        /// No action string is handled; calls are ignored.
        /// </summary>
        public void DoAction(string action)
        {
        }
        #endregion IComAction Members
    }
}

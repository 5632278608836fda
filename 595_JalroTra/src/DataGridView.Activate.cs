using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public partial class DataGridView
    {
        /// <summary>
        /// Makes the record the grid's active one and scrolls it into view (a check that found a
        /// missing value sends the user back to its line).
        /// </summary>
        public void ActivateRecord(Record record)
        {
            if (record == null) return;
            ActiveRecord = record;
            BringRecordIntoView(record);
        }

        /// <summary>
        /// Makes the cell active and opens it for editing.
        /// </summary>
        public void EnterEditMode(Cell cell)
        {
            if (cell == null) return;
            ActiveCell = cell;
            ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Opens the active cell for editing (after a message about the value it needs).
        /// </summary>
        public void SwitchToEditMode()
        {
            ExecuteCommand(DataPresenterCommands.StartEditMode);
        }
    }
}

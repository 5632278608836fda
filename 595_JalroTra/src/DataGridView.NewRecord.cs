using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public partial class DataGridView
    {
        /// <summary>
        /// Asks the owner for one more line through AddNewRecord, as an empty grid does when it
        /// gets focus, and returns the record it added; null when no handler added one.
        /// </summary>
        public DataRecord NewRecord()
        {
            if (AddNewRecord == null) return null;
            int count = Records.Count;
            if (!AddNewRecord(this, null) || Records.Count <= count) return null;
            return Records[Records.Count - 1] as DataRecord;
        }
    }
}

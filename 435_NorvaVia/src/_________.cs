/*
 * Carries one DataRowView from a data grid to listeners: RowEventArgs wraps the row, and
 * RowEventHandler delegates receive that wrapper.
 */
namespace NorvaVia
{
    /// <summary>
    /// データグリッド用イベントデータクラス
    /// </summary>
    public class RowEventArgs
    {
        private System.Data.DataRowView _row;
        public System.Data.DataRowView Row
        {
            get { return _row; }
            set { _row = value; }
        }
        /// <summary>
        /// Null is accepted and stored as is, since nothing checks the row.
        /// </summary>
        public RowEventArgs(System.Data.DataRowView row)
        {
            _row = row;
        }
    }

    /// <summary>
    /// データグリッド行イベントハンドラ
    /// </summary>
    public delegate void RowEventHandler(RowEventArgs e);
}

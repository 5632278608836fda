using System;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace DalnoLio
{
    /// <summary>
    /// Arguments for pasting one cell. Handled starts false, and a handler sets it to true once it
    /// has done the paste.
    /// </summary>
    public sealed class PasteCellValueArgs : EventArgs
    {
        /// <summary>
        /// 事件處裡完成後，請設為true
        /// </summary>
        public bool Handled { get; set; }
        /// <summary>
        /// 取得事件來源XamDataGrid
        /// </summary>
        public  BasicGridView DataGrid { get; private set; }
        /// <summary>
        /// 取得貼上目標欄位(Field)
        /// </summary>
        public Field Field { get; private set; }
        /// <summary>
        /// 取得正在貼上儲存格
        /// </summary>
        public Cell Cell { get; private set; }
        /// <summary>
        /// 取得將貼上值
        /// </summary>
        public object Value { get; private set; }
        /// <summary>
        /// 欄位貼上事件
        /// </summary>
        /// <param name="grd">事件來源XamDataGrid</param>
        /// <param name="field">貼上目標Field</param>
        /// <param name="cell">正在貼上儲存格</param>
        /// <param name="value">將貼上的內容</param>
        public PasteCellValueArgs(BasicGridView grd, Field field, Cell cell, object value)
        {
            this.Handled = false;
            this.DataGrid = grd;
            this.Field = field;
            this.Cell = cell;
            this.Value = value;
        }
    }
    /// <summary>
    /// Arguments for pasting one line. Values may cover only some fields.
    /// </summary>
    public sealed class PasteLineArgs : EventArgs
    {
        /// <summary>
        /// 事件處裡完成後，請設為true
        /// </summary>
        public bool Handled { get; set; }
        /// <summary>
        /// 取得事件來源XamDataGrid
        /// </summary>
        public  BasicGridView DataGrid { get; private set; }
        /// <summary>
        /// 取得正在貼上的值
        /// </summary>
        public DataPastedValue[] Values { get; private set; }
        /// <summary>
        /// 取得正在貼上的Record Index
        /// </summary>
        public int RecordIndex { get; private set; }

        internal CodeErrorList ErrCodelist = null;
        /// <summary>
        /// 貼上一行事件
        /// </summary>
        /// <param name="grd">來源XamDataGrid</param>
        /// <param name="recno">正在貼上的行編號</param>
        /// <param name="values">正在貼上的值，可能只包含某些Field、以及Field值是否允許貼上將由MCtrl4 Framework決定</param>
        public PasteLineArgs(BasicGridView grd, int recno, DataPastedValue[] values)
        {
            this.Handled = false;
            this.DataGrid = grd;
            this.RecordIndex = recno;
            this.Values = values;
            // Each instance gets its own error-code list tied to the grid, so AddErrorCode has a
            // list from the start.
            ErrCodelist = new CodeErrorList(grd);
        }

        /// <summary>
        /// 轉換欄位代碼
        /// </summary>
        /// <param name="columnname">欄位名稱</param>
        /// <param name="value">原代碼</param>
        public void AddErrorCode(string columnname, string value)
        {
            ErrCodelist.AddErrorCode(columnname, value);
        }
        /// <summary>
        /// 轉換欄位代碼
        /// </summary>
        /// <param name="columnname">欄位名稱</param>
        /// <param name="values">原代碼</param>
        public void AddErrorCode(string columnname, string[] values)
        {
            ErrCodelist.AddErrorCode(columnname, values);
        }
        /// <summary>
        /// 取得某欄位準備要貼上的值
        /// </summary>
        /// <param name="fieldname"></param>
        /// <returns>返回該欄位的貼上資料，如果未貼上的話，返回null</returns>
        public object GetValue(string fieldname)
        {
            // Matches Field.Name exactly and case-sensitively, and the first match wins. Null
            // means either that the field is not pasted or that its pasted value is null.
            DataPastedValue r = Values.FirstOrDefault(x => x.Field.Name == fieldname);
            if (r == null) return null;
            return r.Value;
        }
    }
    /// <summary>
    /// Arguments for pasting into a field. Items holds only fields whose AllowEdit is true.
    /// </summary>
    public sealed class PasteValuesArgs : EventArgs
    {
        /// <summary>
        /// 事件處裡完成後，請設為true
        /// </summary>
        public bool Handled { get; set; }
        /// <summary>
        /// 取得事件來源XamDataGrid
        /// </summary>
        public  BasicGridView DataGrid { get; private set; }
        /// <summary>
        /// 取得貼上目標欄位(Field)
        /// </summary>
        public Field Field { get; private set; }
        /// <summary>
        /// 取得將貼上值, 只包含 Field.AllowEdit = true屬性中的Field值
        /// </summary>
        public DataPastedValue[] Items { get; private set; }
        /// <summary>
        /// 欄位貼上事件
        /// </summary>
        /// <param name="grd">事件來源XamDataGrid</param>
        /// <param name="field">貼上目標Field</param>
        /// <param name="items">將貼上的內容，貼上Field值，只包含 Field.AllowEdit = true屬性中的Field值。
        /// 例如：貼上內容中已經包含A,B,C三欄位，其中C欄位設定Field.AllowEdit=false，則貼上值不包含C。</param>
        public PasteValuesArgs(BasicGridView grd, Field field, DataPastedValue[] items)
        {
            this.Handled = false;
            this.DataGrid = grd;
            this.Field = field;
            this.Items = items;
        }
    }
    public sealed class DataPastedValue
    {
        /// <summary>
        /// 取得貼上目標欄位(Field)
        /// </summary>
        public Field Field { get; set; }
        /// <summary>
        /// 取得貼上行號，行號為0則表示列頭
        /// </summary>
        public int Line { get; set; }
        /// <summary>
        /// 取得將貼上值
        /// </summary>
        public object Value { get; set; }
        /// <param name="field">貼上目標欄位(Field)</param>
        /// <param name="line">目標欄位行號</param>
        /// <param name="value">將貼上值</param>
        public DataPastedValue(Field field, int line, object value)
        {
            this.Field = field;
            this.Line = line;
            this.Value = value;
        }
    }
}

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using SysLib;


namespace JalroTra
{
    /// <summary>
    /// Base for list screens: holds the loaded table, its DataSet and the query parameters, and
    /// raises an event when either the table or the DataSet is replaced.
    /// </summary>
    public class BrowserBase
    {
        public delegate void DataChangeHandler(Object sender, RoutedEventArgs e);
        public delegate void DataSetChangeHandler(Object sender, RoutedEventArgs e);

        public event DataChangeHandler OnDataChange;
        public event DataSetChangeHandler OnDataSetChange;

        #region Member Variables
        /// <summary>
        /// Read at construction: Application.Current must be an ApplicationBase, otherwise this
        /// initializer throws.
        /// </summary>
        protected SysObject _sysObj = (Application.Current as ApplicationBase).SysObject;

        /// <summary>
        /// Holds the application's own CommandInfo instance, so its property changes show here; a
        /// later replacement on the application does not.
        /// </summary>
        protected CommandInfo _cmdInfo = (Application.Current as ApplicationBase).CommandInfo;

        protected DataTable _data = null;

        protected DataSet _ds = null;

        protected SqlParameterCollection _para = new SqlParameterCollection();
        #endregion

        #region Properties
        public SysObject SysObject
        {
            get { return _sysObj; }
            set { _sysObj = value; }
        }

        public CommandInfo CommandInfo
        {
            get { return _cmdInfo; }
            set { _cmdInfo = value; }
        }

        public DataTable Data
        {
            get { return _data; }
            // Fires OnDataChange on every assignment, including null or the same table.
            set
            {
                _data = value;
                if (OnDataChange != null)
                    OnDataChange(this, new RoutedEventArgs());
            }
        }

        public DataSet DataSet
        {
            get { return _ds; }
            // Fires OnDataSetChange on every assignment; GetData assigns through here too.
            set
            {
                _ds = value;
                if (OnDataSetChange != null)
                    OnDataSetChange(this, new RoutedEventArgs());

            }
        }

        public SqlParameterCollection Parameters
        {
            get { return _para; }
            set { _para = value; }
        }


        #endregion

        #region Virtual function
        /// <summary>
        /// Xem
        /// </summary>
        public virtual void OnView()
        {
        }

        /// <summary>
        /// Sửa
        /// </summary>
        public virtual void OnEdit()
        {
        }

        /// <summary>
        /// Thêm
        /// </summary>
        public virtual void OnNew()
        {
        }
        
        public virtual void OnChange()
        {
        }

        /// <summary>
        /// Sao chép
        /// </summary>
        public virtual void OnCopy()
        {
        }

        /// <summary>
        /// Xóa
        /// </summary>
        public virtual void OnDelete()
        {
        }

        /// <summary>
        /// Chi tiết
        /// </summary>
        public virtual void OnDetail()
        {
        }

        /// <summary>
        /// In
        /// </summary>
        public virtual void OnPrint()
        {
        }

        /// <summary>
        /// Hàm kiểm tra điều kiện khi bấm nút. True thì thực hiện, false thì quay về
        /// </summary>
        /// <returns>Trả lại giá trị dạng bool. True là thực hiện, false là không thực hiện</returns>
        public virtual bool Condition()
        {
            // The default lets every button action proceed; overrides return false to cancel it.
            return true;
        }

        /// <summary>
        /// Hiển thị
        /// </summary>
        public virtual void Show()
        {
        }

        /// <summary>
        /// Tắt
        /// </summary>
        public virtual void Close()
        {
        }

        #endregion

        #region General function

        /// <summary>
        /// Lấy dữ liệu bằng 1 câu SqlCommand
        /// </summary>
        /// <param name="cmd">SqlCommmand</param>
        /// <returns>Datatable</returns>
        public DataTable GetData(SqlCommand cmd)
        {
            // Assigning through the property raises OnDataSetChange before the table is returned.
            DataSet = Sql.ExcuteReader(cmd);

            // No DataSet or no result tables yields null; only the first table is ever returned.
            if (DataSet == null || DataSet.Tables.Count == 0)
                return null;
            return DataSet.Tables[0];
        }

        /// <summary>
        /// Lấy dữ liệu bằng 1 câu sql
        /// </summary>
        public DataTable GetData(String selectStatement)
        {
            return GetData(new SqlCommand(selectStatement));
        }
        #endregion

        /// <summary>
        /// Always null here, so CurrentRow is null unless a subclass overrides this.
        /// </summary>
        protected virtual DataRecord CurrentRecord
        {
            get
            {
                return null;
            }
        }

        public DataRow CurrentRow
        {
            get
            {
                if (CurrentRecord == null)
                    return null;
                // Uses the record's Index as a position in Data.Rows, so Data must hold the rows
                // the grid shows, in the same order.
                return Data.Rows[CurrentRecord.Index];
            }
        }
    }
}

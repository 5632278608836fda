using System;
using SysLib;
using System.Windows;
using System.Data;

namespace JalroTra
{
    /// <summary>
    /// Cơ sở cho tất cả những form hiển thị dữ liệu
    /// </summary>
    /// <remarks>
    /// Do form này thường xuyên sử dụng bởi các form khác nên cần tránh việc gọi đến các thành
    /// phần bên ngoài, mà chỉ nên giới hạn trong các thành phần liên quan đến hiển thị đưnh dạng
    /// </remarks>
    public class FormData : Form
    {
        protected DataTable _data = null;
        /// <summary>
        /// Null when the application is not an ApplicationBase; here that case does not throw,
        /// unlike BrowserBase.
        /// </summary>
        protected SysObject _sysObj = (Application.Current is ApplicationBase) ? (Application.Current as ApplicationBase).SysObject : null;

        public FormData()
        {
            // The language is copied once at construction; later changes on the application do not
            // reach forms already created.
            ApplicationBase app = Application.Current as ApplicationBase;
            if (app != null)
                DisplayLanguage = app.DisplayLanguage;
        }

        #region Delcarations & Definitions
        /// <summary>
        /// Defaults to Cancel, so a form closed without setting Result reports Cancel.
        /// </summary>
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result",
            typeof(FormDataResult), typeof(FormData), new UIPropertyMetadata(FormDataResult.Cancel));
        #endregion

        public delegate void DataChangeHandler(Object sender, RoutedEventArgs e);

        public event DataChangeHandler OnDataChange;

        public FormDataResult Result
        {
            get
            {
                return (FormDataResult)this.GetValue(ResultProperty);
            }
            set
            {
                this.SetValue(ResultProperty, value);
            }
        }

        public SysObject SysObject
        {
            get { return _sysObj; }
            set { _sysObj = value; }
        }

        public DataTable Data
        {
            get { return _data; }
            // Raises OnDataChange on every assignment, including null.
            set {
                _data = value;
                if (OnDataChange != null)
                    OnDataChange(this, new RoutedEventArgs());
            }
        }

    }

}

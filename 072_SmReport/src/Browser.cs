/*
 * Shows a DataView in a modal, maximized window whose only content is a grid with record
 * filtering, alternating-row highlight and a new-record row at the bottom; Escape closes it. Each
 * static Browse call creates a fresh Browser, binds the data, sets the title and blocks in
 * ShowDialog until the window closes.
 */
using System.Data;
using System.Windows;
using System.Linq;
using System.Reflection;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace SmReport
{
    /// <summary>
    /// Browser
    /// </summary>
    public class Browser : JalroTra.Form
    {
        private DataGridView _dataView = new DataGridView();

        #region Constructor
        /// <summary>
        /// Construct Browser class
        /// </summary>
        public Browser()
        {
            this.DataView.FieldSettings.AllowRecordFiltering = true;
            this.DataView.FieldLayoutSettings.AddNewRecordLocation = AddNewRecordLocation.OnBottom;
            this.DataView.FieldLayoutSettings.HighlightAlternateRecords = true;
            // The grid is the window's whole content, so it fills the maximized form.
            this.Content = this.DataView;
            this.WindowState = WindowState.Maximized;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.EscToClose = true;
        }
        #endregion
        /// <summary>
        /// Get DataGridView
        /// </summary>
        public DataGridView DataView
        {
            get
            {
                return this._dataView;
            }
        }

        public bool? AllowAddNew
        {
            get
            {
                // Passes straight through to the grid's field layout settings; null is stored as
                // given.
                return this._dataView.FieldLayoutSettings.AllowAddNew;
            }
            set
            {
                this._dataView.FieldLayoutSettings.AllowAddNew = value;
            }
        }
        /// <summary>
        /// Sets mode
        /// </summary>
        /// <returns>logic value</returns>
        public static bool GetMode()
        {
            // Always returns true; the reflection check on FormData only decides whether
            // TableSort.Clear sets the shared StartupBase.SysObj to null.
            MethodInfo[] methodInfos = typeof(FormData).GetMethods();
            if (methodInfos.Any(x => x.Name == "OptionSetting"))
                TableSort.Clear();

            return true;
        }


        /// <summary>
        /// Display the browser.
        /// </summary>
        /// <param name="data">The data source.</param>
        public static void Browse(DataView data)
        {
            Browse(data, "Browser");
        }

        /// <summary>
        /// Display the browser with specific title.
        /// </summary>
        /// <param name="data">The data source.</param>
        /// <param name="title">The browser title.</param>
        public static void Browse(DataView data, string title)
        {
            Browser browser = new Browser();
            // The data is bound before ShowDialog, which returns only after the user closes the
            // window.
            browser.DataView.DataSource = data;
            browser.Title = title;
            browser.ShowDialog();
        }
    }
}

/*
 * A filter dialog that titles itself from the first row of its DataContext table. Its ShowDialog
 * tells whether the dialog was closed through the OK handler, and returns false for any other
 * close.
 */
using System;
using System.Data;
using System.Windows;
using SmReport;
using JalroTra;
using CustomTextBox = Gltctm200.CustomTextBox;

namespace Gltctm133
{
    public partial class Gltctm15Title : FormFilter
    {
        #region Field
        private bool bResult = false;
        private DataTable dtReport;
        #endregion

        #region Constructor

        public Gltctm15Title()
        {
            InitializeComponent();
        }

        #endregion

        #region Event

        private void Gltctm15Title_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must be a DataTable with at least one row, otherwise this line throws.
            DataRow dr = (this.DataContext as DataTable).Rows[0];
            this.Title = string.Format("{0} - {1}", dr["page_order"].ToString().Trim(), dr["page"]);
        }

        #endregion

        #region Property

        public DataTable ReportDataTemplate
        {
            get { return dtReport; }
            set { dtReport = value; }
        }
        #endregion

        #region Method

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Set before Close so ShowDialog returns true; any other way of closing leaves it
            // false.
            bResult = true;
            Close();
        }

        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        override protected bool IsEnterToPassObject(object sender)
        {
            // Custom text boxes always pass Enter on; other controls defer to the base rule.
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }

        #endregion
    }
}

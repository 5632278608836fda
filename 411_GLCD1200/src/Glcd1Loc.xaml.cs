/*
 * Date-range filter dialog for Glcd1200. OK checks that both dates are present, valid and in
 * order, then hides the window instead of closing it, so the caller can still read the fields.
 * ShowDialog reports whether OK passed. On load, GridSearch is given the system object, filter id
 * and table, which AdvanceFilter needs to build its SQL.
 */
using System;
using System.Windows;
using Infragistics.Windows.Editors;
using LorlaNor;
using JalroTra;
using SmReport;
using System.Data.SqlClient;

namespace Glcd1200
{
    public partial class Glcd1Loc : SmReport.FormFilter
    {
        #region Global Variable
        private bool bResult = false;
        /// <summary>
        /// Each read regenerates the SQL from GridSearch's current criteria and returns the first
        /// generated filter string.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        #endregion

        #region Initialization and Loading
        public Glcd1Loc()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
        }
        #endregion

        #region Get Data

        #endregion

        #region Loaded, Okeyed, Closing
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The null, DBNull, validity and empty checks on both dates run first, so the DateTime
            // casts in the range check only see filled values.
            if (txtNgay_ct1.Value is DBNull || txtNgay_ct1.Value == null || !txtNgay_ct1.IsValueValid || txtNgay_ct1.Value.ToString() == "")
            {
                // warning
                ExMessageBox.Show(165, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (txtNgay_ct2.Value is DBNull || txtNgay_ct2.Value == null || !txtNgay_ct2.IsValueValid || txtNgay_ct2.Value.ToString() == "")
            {
                // warning
                ExMessageBox.Show(170, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }

            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(180, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            bResult = true;
            // Hiding ends the modal ShowDialog but keeps the form alive, so its dates and
            // AdvanceFilter stay readable afterwards.
            this.Hide();
            return;
        }

        /// <summary>
        /// Hides the base ShowDialog and returns true only if OK passed validation. Closing the
        /// window any other way leaves the result false.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        #endregion

        private void FrmGlcd1Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch must have these set before AdvanceFilter calls _GenerateSQLString.
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "Glcd1200";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
        }

    }
}

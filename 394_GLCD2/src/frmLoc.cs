/*
 * Runs a modal filter dialog that collects a date range, an account and grid search conditions,
 * and hands them back through its properties. The OK handler checks the input; when it passes, it
 * copies the account names, sets bResult and hides the form, and ShowDialog then returns that
 * flag. The Loaded handler configures GridSearch and fills in the account name, choosing the name
 * column by StartupBase.M_LAN. AdvanceFilter and No_co read the current control state each time
 * they are called.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using AutoCompleteTextBox = JalroTra.AutoCompleteTextBox;

namespace GLCD2
{
    public partial class frmLoc : FormFilter, IFilter
    {
        /// <summary>
        /// Filled on OK from txtTen_tk, so it holds whichever name column the language setting
        /// chose.
        /// </summary>
        private string _Ten_tk;
        public string Ten_tk
        {
            get { return _Ten_tk; }
            set { _Ten_tk = value; }
        }

        /// <summary>
        /// Always the ten_tk2 column of the resolved account row, whatever the language.
        /// </summary>
        private string _Ten_tk2;
        public string Ten_tk2
        {
            get { return _Ten_tk2; }
            set { _Ten_tk2 = value; }
        }

        /// <summary>
        /// Starts false and becomes true only after every OK check passes.
        /// </summary>
        public bool bResult = false;
        public frmLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the grid's SQL filter strings on every read and returns the first one.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        public string No_co
        {
            get
            {
                return txtghi_no_co.Text.Trim();
            }
        }

        #region events

        /// <summary>
        /// Checks run in this order: start date, end date, date order, account. The first failure
        /// shows a message, focuses the offending control and returns with bResult unchanged. Each
        /// date check short-circuits through DBNull, null, validity and empty text, so the DateTime
        /// casts below run only on values that passed.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.Value is System.DBNull
                   || txtNgay_ct1.Value == null
                   || txtNgay_ct1.IsValueValid == false
                   || txtNgay_ct1.Value.ToString() == "")
            {
                JalroTra.ExMessageBox.Show(185, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                                                        StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }

            if (txtNgay_ct2.Value is System.DBNull
                   || txtNgay_ct2.Value == null
                   || txtNgay_ct2.IsValueValid == false
                   || txtNgay_ct2.Value.ToString() == "")
            {
                JalroTra.ExMessageBox.Show(190, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                                                        StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }

            // Only a strictly later start date is rejected, so a one-day range where both dates
            // are equal passes.
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                JalroTra.ExMessageBox.Show(200, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                                                        StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }


            if (txtTk.CheckLostFocus() == false)
            {
                JalroTra.ExMessageBox.Show(205, StartupBase.SysObj, "Chưa nhập tài khoản!",
                                                             StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return;
            }

            // Called directly with null event arguments so txtTen_tk matches the current RowResult
            // before it is copied.
            txtTk_PreviewLostFocus(txtTk, null);
            this.Ten_tk = txtTen_tk.Text;
            this.Ten_tk2 = txtTk.RowResult["ten_tk2"].ToString();
            // Set before Hide so that ShowDialog reports success when the modal window is hidden
            // and the call returns.
            bResult = true;
            this.Hide();
        }
        #endregion

        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }


        #region events

        /// <summary>
        /// When the account box already holds non-blank text, SearchInit resolves it. "V" in M_LAN
        /// selects ten_tk and any other value selects ten_tk2.
        /// </summary>
        private void FrmGlcd3Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "GLCD2";
            GridSearch.tableList = "ct00";

            if (!String.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                txtTk.SearchInit();
                if (txtTk.RowResult != null)
                {
                    txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
                }
            }
        }
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;

            return base.IsEnterToPassObject(sender);
        }
        #endregion

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// With no resolved row the name is cleared. A failing column lookup is written to debug
        /// output and the previous name is kept.
        /// </summary>
        private void txtTk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox sdr = sender as AutoCompleteTextBox;
            if (sdr.RowResult == null)
            {
                txtTen_tk.Text = "";
                return;
            }
            try
            {
                txtTen_tk.Text = sdr.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            }
            catch (Exception exs)
            {
                System.Diagnostics.Debug.WriteLine(exs.Message);
            }
        }

    }
}

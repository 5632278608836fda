/*
 * Runs a modal filter dialog for a date range, an account and grid search conditions. Its flow is
 * the same as the sibling dialog: the OK handler validates the input, copies the account names,
 * sets bResult and hides the form, and ShowDialog returns that flag. Here No_co is fixed at "1".
 * On OK, the account name is always taken from the ten_tk column, but on load the column is chosen
 * by StartupBase.M_LAN.
 */
using System;

using System.Windows;

using System.Windows.Markup;

using JalroTra;
using SmReport;


namespace GLCD2
{
    public partial class frmLocNo : FormFilter, IFilter
    {
        /// <summary>
        /// Set on OK from txtTen_tk, which txtTk_LostFocus always fills from ten_tk.
        /// </summary>
        private string _Ten_tk;
        public string Ten_tk
        {
            get { return _Ten_tk; }
            set { _Ten_tk = value; }
        }

        /// <summary>
        /// Always the ten_tk2 column of the resolved account row.
        /// </summary>
        private string _Ten_tk2;
        public string Ten_tk2
        {
            get { return _Ten_tk2; }
            set { _Ten_tk2 = value; }
        }

        /// <summary>
        /// Private here, so callers see the result only through ShowDialog's return value.
        /// </summary>
        private bool bResult = false;
        public frmLocNo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read regenerates the grid's SQL strings and returns the first one.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>
        /// Constant, so it ignores any control input.
        /// </summary>
        public string No_co
        {
            get
            {
                return "1";
            }
        }

        #region events

        /// <summary>
        /// Validation order is start date, end date, date order, account. The first failure shows a
        /// message, focuses that control and returns with bResult unchanged. The null, DBNull,
        /// validity and empty checks short-circuit, so the DateTime casts only see values that
        /// passed them.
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

            // Equal dates pass; only a start date after the end date is refused.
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

            // Invoked with null event arguments to refresh txtTen_tk from the current RowResult
            // before it is copied.
            txtTk_LostFocus(txtTk, null);
            this.Ten_tk = txtTen_tk.Text;
            this.Ten_tk2 = txtTk.RowResult["ten_tk2"].ToString();
            bResult = true;
            this.Hide();
        }
        #endregion

        /// <summary>
        /// Returns bResult after the modal call ends, which happens when OK hides the form.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }


        #region events

        /// <summary>
        /// Sets the GridSearch context. A non-blank account is resolved by SearchInit and named
        /// according to M_LAN.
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
        /// <summary>
        /// Combo editors always count as pass-on-Enter controls; other senders use the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;

            return base.IsEnterToPassObject(sender);
        }
        #endregion
        
        /// <summary>
        /// Clears the name when nothing is resolved, and otherwise reads ten_tk whatever the
        /// language. A failing lookup is logged to debug output and leaves the old text in place.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox sdr = sender as AutoCompleteTextBox;

            if (sdr.RowResult == null)
            {
                txtTen_tk.Text = "";
                return;
            }

            try
            {
                txtTen_tk.Text = sdr.RowResult["ten_tk"].ToString();
            }
            catch (Exception exs)
            {
                System.Diagnostics.Debug.WriteLine(exs.Message);
            }
        }
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}

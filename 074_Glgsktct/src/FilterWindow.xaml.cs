/*
 * Filter dialog for a date-bounded voucher report. ShowDialog blocks until the user confirms and
 * returns true once OnOk has passed CheckValid and copied both dates into Report.Properties.
 * Callers then read GetCondition, which builds a SQL condition suffix from the txtPS choice, the
 * voucher code list, account and contra-account prefixes, two further code prefixes and the
 * GridSearch advanced filter. Lookup boxes fill their name labels on focus loss, choosing the
 * primary or secondary name column by StartupBase.M_LAN. The window is hidden, not closed, on OK,
 * and bResult is only ever set to true, so a reused instance keeps returning true.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using JalroTra;
using Infragistics.Windows.Editors;
using System.Windows.Input;

namespace Glgsktct
{
    /// <summary>
    /// Interaction logic for FilterWindow.xaml
    /// </summary>
    public partial class FilterWindow : FormFilter
    {
        #region "Variables"
        /// <summary>
        /// Value returned by ShowDialog; set only by a confirm that passed validation.
        /// </summary>
        private Boolean bResult = false;
		/// <summary>
		/// Public switch: while false, a successful OK also calls StartUp.Reload with false.
		/// </summary>
		public Boolean isFirstLoad = true;
        #endregion
        #region "Constructor"
        public FilterWindow()
        {
            InitializeComponent();
        }
        #endregion
        #region "Properties"
        /// <summary>
        /// Regenerates the GridSearch SQL and returns element 0 as it stands, possibly empty and
        /// without the " and " prefix that GetCondition adds.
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
        #region "Events"
        /// <summary>
        /// Dates are stored only after validation succeeds; hiding ends the modal ShowDialog while
        /// keeping the instance and its field values readable by the caller.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                bResult = true;
                Report.Properties["M_NGAY_CT1"] = txtNgay_ct1.Value;
                Report.Properties["M_NGAY_CT2"] = txtNgay_ct2.Value;
                // Skipped while isFirstLoad is true, so that confirm only stores the dates and
                // hides the window.
                if (!isFirstLoad) StartUp.Reload(isFirstLoad);
                this.Hide();
            }
        }
        #endregion

        #region "Helps"
        /// <summary>
        /// Runs five checks in order and stops at the first failure, showing a message with that
        /// check's own number, focusing the offending box and returning false: start present, start
        /// valid, end present, end valid, start not after end. Example: start on the 10th and end
        /// on the 5th of the same month passes the first four and fails the last.
        /// </summary>
        private Boolean CheckValid()
        {
            Boolean bResult = true;
            //Kiem tra dữ liệu nhập vào.
            if (bResult)
            {
                // Treats both a null value and a value whose text is empty as missing.
                if (txtNgay_ct1.Value == null || (txtNgay_ct1.Value != null && txtNgay_ct1.Value.ToString() == ""))
                {
                    JalroTra.ExMessageBox.Show(965, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                    bResult = false;
                    txtNgay_ct1.Focus();
                }
            }
            if (bResult)
            {
                if (!txtNgay_ct1.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(970, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                    bResult = false;
                    txtNgay_ct1.Focus();
                }
            }
            // dd keeps the DateTime default unless both start checks passed; the comparison below
            // is reached only when every earlier check passed.
            DateTime dd = new DateTime();
            if (bResult)
            {
                dd = Convert.ToDateTime(txtNgay_ct1.Value);
            }
            //Kiểm tra dữ liệu nhập vào.
            if (bResult)
            {
                if (txtNgay_ct2.Value == null || (txtNgay_ct2.Value != null && txtNgay_ct2.Value.ToString() == ""))
                {
                    JalroTra.ExMessageBox.Show(980, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                    bResult = false;
                    txtNgay_ct2.Focus();
                }
            }
            if (bResult)
            {
                if (!txtNgay_ct2.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(985, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                    bResult = false;
                    txtNgay_ct2.Focus();
                }
            }
            DateTime cc = new DateTime();
            if (bResult)
            {
                cc = Convert.ToDateTime(txtNgay_ct2.Value);
            }
            if (bResult)
            {
                // Equal dates pass; only a start strictly later than the end fails.
                if (dd > cc)
                {
                    JalroTra.ExMessageBox.Show(995, BindingSysObj, "Ngày lọc chứng từ không hợp lệ!");
                    bResult = false;
                    txtNgay_ct1.Focus();
                }
            }
            return bResult;
        }

        /// <summary>
        /// Wraps the base modal call and returns bResult instead of the base result, so closing a
        /// fresh window without a valid OK yields false.
        /// </summary>
        public Boolean ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Binds GridSearch to the system object, filter id and table list ct00. The unit lookup
        /// and its name label are queued at Background priority so they run after loading finishes.
        /// </summary>
        private void FrmGlgsdkctLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Glgsktct";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
            {
                txtMa_dvcs.SearchInit();
                if (txtMa_dvcs.RowResult != null)
                {
                    // Exact "V" picks ten_dvcs and any other value ten_dvcs2; the account handlers
                    // below trim and upper-case M_LAN before comparing.
                    if (StartupBase.M_LAN == "V")
                        txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                    else txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
                }
            });
        }
        /// <summary>
        /// Starts with " and 1=1", so every clause is appended with a leading AND and the result
        /// always begins with " and". Quotes in typed text are doubled before embedding. Example:
        /// txtPS "1", vouchers "PC1,PT1", account "111" give " and 1=1 and (a.Ps_no &lt;&gt; 0)
        /// AND EXISTS (SELECT 1 FROM dmct z WHERE (z.ma_ct = 'PC1' OR z.ma_ct = 'PT1') AND a.ma_ct
        /// = z.ma_ct)  AND a.tk LIKE '111%'".
        /// </summary>
        public String GetCondition()
        {
            String retStr = " and 1=1";

            if (!string.IsNullOrEmpty(txtPS.Text))
            {
                // Any txtPS value other than "1" or "2" adds no clause.
                if (txtPS.Text.Equals("1"))// ps no
                {
                    retStr += " and (a.Ps_no <> 0)";
                }
                else if (txtPS.Text.Equals("2"))//ps co
                {
                    retStr += " and (a.Ps_co <> 0)";
                }
            }
            if (!string.IsNullOrEmpty(txtMa_ct_gs.Text))
            {
                // Only the whole text is trimmed, not each piece, so "A, B" compares against " B"
                // with its leading space; FrmVoucherList writes its list without spaces.
                String[] arrVoucher = txtMa_ct_gs.Text.Trim().Split(',');
                String temp = "";
                foreach (string voucher in arrVoucher)
                {
                    temp = temp + string.Format(" OR z.ma_ct = '{0}'", voucher.Replace("'", "''"));
                }
                // Removes the leading " OR " (four characters); temp is never empty here because
                // Split returns at least one element.
                temp = temp.Substring(4);
                retStr += string.Format("  AND EXISTS (SELECT 1 FROM dmct z WHERE ({0}) AND a.ma_ct = z.ma_ct)", temp);
            }
            if (!string.IsNullOrEmpty(txtTK.Text))
            {
                // Prefix match: "111" also selects 1111, 1112 and any longer code starting with
                // 111.
                retStr += "  AND a.tk LIKE '" + txtTK.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtTK_du.Text))
            {
                retStr += "  AND a.tk_du LIKE '" + txtTK_du.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtma_bpht.Text))
            {
                retStr += "  AND a.ma_bpht LIKE '" + txtma_bpht.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtma_vv.Text))
            {
                retStr += "  AND a.ma_vv LIKE '" + txtma_vv.Text.Trim().Replace("'", "''") + "%'";
            }
            // Regenerated on every call so the grid's current rows are used; a null array or an
            // empty first entry adds nothing.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    retStr += " and " + GridSearch.arrStrFilter[0];
                }
            }

            return retStr;
        }

        /// <summary>
        /// Clears the unit name when the lookup found no row; an exception while reading the name
        /// column is caught and only written to debug output.
        /// </summary>
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            JalroTra.AutoCompleteTextBox obj = sender as JalroTra.AutoCompleteTextBox;
            if (obj.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    if (StartupBase.M_LAN == "V")
                        txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                    else txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Passes the current list so FrmVoucherList can pre-tick matching codes, then takes back
        /// the list it rebuilds on closing; an Escape close also writes back the rebuilt list.
        /// </summary>
        private void btnSelectVoucherID_Click(object sender, RoutedEventArgs e)
        {
            FrmVoucherList frm = new FrmVoucherList();
            frm.strVouchers = txtMa_ct_gs.Text.Trim();
            if (StartupBase.M_LAN != "V")
                frm.Title = "Select vouchers";
            frm.ShowDialog();
            txtMa_ct_gs.Text = frm.strVouchers;
            txtTK.IsFocus = true;
        }

        /// <summary>
        /// Shows the account name only when a code is typed and the lookup found a row, otherwise
        /// clears it; because M_LAN is trimmed and upper-cased, "v" also selects ten_tk.
        /// </summary>
        private void txtTK_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTK.Text.Trim()) && txtTK.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTk.Text = txtTK.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTk.Text = txtTK.RowResult["ten_tk2"].ToString();
                }
            }
            else lblTenTk.Text = "";
        }

        /// <summary>
        /// Refreshes the account label from txtTK, the same way txtTK's own handler does, when the
        /// txtPS box loses focus.
        /// </summary>
        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTK.Text.Trim()) && txtTK.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTk.Text = txtTK.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTk.Text = txtTK.RowResult["ten_tk2"].ToString();
                }
            }
            else lblTenTk.Text = "";
        }

        /// <summary>
        /// Same pattern for the contra account: name from the found row, or an empty label.
        /// </summary>
        private void txtTK_du_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTK_du.Text.Trim()) && txtTK_du.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTk_du.Text = txtTK_du.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTk_du.Text = txtTK_du.RowResult["ten_tk2"].ToString();
                }
            }
            else lblTenTk_du.Text = "";
        }

        /// <summary>
        /// Same pattern for ma_bpht, reading ten_bpht or ten_bpht2.
        /// </summary>
        private void txtma_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtma_bpht.Text.Trim()) && txtma_bpht.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblten_bpht.Text = txtma_bpht.RowResult["ten_bpht"].ToString();
                }
                else
                {
                    lblten_bpht.Text = txtma_bpht.RowResult["ten_bpht2"].ToString();
                }
            }
            else lblten_bpht.Text = "";
        }

        /// <summary>
        /// Same pattern for ma_vv, reading ten_vv or ten_vv2.
        /// </summary>
        private void txtma_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtma_vv.Text.Trim()) && txtma_vv.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTen_vv.Text = txtma_vv.RowResult["ten_vv"].ToString();
                }
                else
                {
                    lblTen_vv.Text = txtma_vv.RowResult["ten_vv2"].ToString();
                }
            }
            else lblTen_vv.Text = "";
        }
        #endregion
    }
}

/*
 * Collects the report filter on a search form: account, customer code, unit code, grid conditions,
 * start date, period kind, period count and report kind. On OK it validates the fields in order,
 * builds a SQL condition string and hides itself before passing everything to
 * StartUp.CallGridVouchers. The form is hidden, not closed, so the browse window can show it
 * again, and isFirstLoad tells CallGridVouchers whether to open a new browse or refresh the
 * existing one.
 */
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.SMFormBrowse;
using SmReport;
using System;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;

namespace SOTH5_3
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Starts true so the first OK opens the browse; StartUp.oBrowse_CTRL_L sets it false so
        /// later OKs reload the open browse.
        /// </summary>
        public bool isFirstLoad=true;
        public FrmLoc()
        {
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();
                InitializeComponent();
                SysFunc.LoadIcon(this);
                
                BindingSysObj = StartupBase.SysObj;
                txtSokyBc.Mask = "{double:2.0}";



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid search must point at v_CT70 before GetStringCondition asks it for its
            // generated filter.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT70";

            txtTk.IsFocus = true;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Hidden so CTRL+L in the browse can show this same form again.
                this.Hide();
                string condition = GetStringCondition();
                StartUp.CallGridVouchers(isFirstLoad,
                TxtStartDateTime.Value, txtKieuBc.Value.ToString().Trim(), txtSokyBc.Text.Trim(), condition, Convert.ToInt16(cbMauBaoCao2.Value));
            }
        }

        public string GetStringCondition()
        {
            int so_ctLength = BindingSysObj.GetDatabaseFieldLength("so_ct");
            // Starting from 1=1 lets each optional clause be appended with a leading and; with
            // account 111 and unit A only, the result is 1=1 and tk like '111%' and ma_dvcs like
            // 'A%'.
            string condition = "1=1";
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                // Single quotes are doubled so the typed text stays inside the SQL literal; the
                // trailing % makes this a prefix match.
                condition = condition + " and tk like '" + txtTk.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
            {
                // No % is appended here, so the customer code must match the whole text unless it
                // holds its own wildcards.
                condition = condition + " and ma_kh like '" + txtMa_kh.Text.Trim().Replace("'", "''") + "'";
            }           
             
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
            {
                condition = condition + " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }

            

            // Must run before arrStrFilter[0] is read; an empty first entry adds nothing to the
            // condition.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                condition = condition + " and " + GridSearch.arrStrFilter[0];
            }
            return condition;
        }

        private bool CheckValid()
        {
                // Each test is guarded by result, so only the first failing field is reported and
                // given focus.
                bool result = true;
                if (result && (string.IsNullOrEmpty(txtTk.Text.Trim()) || txtTk.RowResult == null))
                {
                    ExMessageBox.Show(80, StartupBase.SysObj, "Chưa vào tk!");
                    result = false;
                    txtTk.IsFocus = true;
                }
                if (result && (string.IsNullOrEmpty(txtMa_kh.Text.Trim()) || txtMa_kh.RowResult == null))
                {
                    ExMessageBox.Show(81, StartupBase.SysObj, "Chưa vào mã khách!");
                    result = false;
                    txtMa_kh.IsFocus = true;
                }

                if (result && (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == ""))
                {
                    ExMessageBox.Show(85, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!");
                    result = false;
                    TxtStartDateTime.Focus();
                }
                else if (result && (DateTime)TxtStartDateTime.Value < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
                {
                    ExMessageBox.Show(95, StartupBase.SysObj, "Ngày bắt đầu phải lớn hơn hoặc bằng ngày của kỳ mở sổ!");
                    result = false;
                    TxtStartDateTime.Focus();
                }

                return result;
        }

        private void txtKieuBc_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty kind defaults to 1, and the count is then re-clamped against the new kind.
            if (txtKieuBc.Text == "")
                txtKieuBc.Value = 1;
            txtSokyBc_ValueChanged(null, null);
        }

        private void txtSokyBc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Clamps the count by kind: kind 3 with 15 becomes 12, kinds 2 and 4 cap at 4, kind 5
            // at 2, and kind 1 above 31 reverts to the old value.
            if (txtKieuBc.Text.Equals("1") && txtSokyBc.nValue > 31)      //ngay
                txtSokyBc.Value = txtSokyBc.OldValue;
            else if (txtKieuBc.Text.Equals("2") && txtSokyBc.nValue > 4)  //tuan
                txtSokyBc.Value = "4";
            else if (txtKieuBc.Text.Equals("3") && txtSokyBc.nValue > 12) //thang
                txtSokyBc.Value = "12";
            else if (txtKieuBc.Text.Equals("4") && txtSokyBc.nValue > 4)  //quy
                txtSokyBc.Value = "4";
            else if (txtKieuBc.Text.Equals("5") && txtSokyBc.nValue > 2)  //nam
                txtSokyBc.Value = "2";
        }

        private void txtSokyBc_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSokyBc.SelectAll();
        }

        private void txtTk_PreviewLostFocus(object sender,System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // With no RowResult the name label is cleared; otherwise ten_tk is shown, or ten_tk2
            // when StartUp.M_LAN is not V, and the customer handler below follows the same
            // pattern.
            if (txtTk.RowResult != null)
            {
                lbTentk.Text = txtTk.RowResult["ten_tk"].ToString().Trim();
                if (StartUp.M_LAN != "V")
                    lbTentk.Text = txtTk.RowResult["ten_tk2"].ToString().Trim();
            }
            else
                lbTentk.Text = "";
        }

        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kh.RowResult != null)
            {
                lbten_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
                if (StartUp.M_LAN != "V")
                    lbten_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
            }
            else
                lbten_kh.Text = "";
        }
    }
}

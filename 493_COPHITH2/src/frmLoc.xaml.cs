/*
 * Collects the criteria for a cost report and hands them to StartUp.QueryData. The criteria are a
 * date range, up to three cost accounts, an optional corresponding or excluded account, a
 * debit/credit count, a report variant, a unit-code prefix and an advanced grid filter. Account
 * boxes fill their name labels in the session language when they lose focus. The corresponding and
 * excluded account boxes clear each other. OK validates the inputs in a fixed order, builds the
 * SQL filter text, hides the form and runs the query.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SysLib;
using LorlaNor;
using JalroTra;
using Infragistics.Windows.Editors;
using SmReport;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;

namespace COPHITH2
{
    public partial class FrmLoc : FormFilter
    {
        #region Khai báo

        /// <summary>
        /// Language option read when the form loads.
        /// </summary>
        string M_LAN;

        #endregion Khai báo

        #region Event
        /// <summary>
        /// Any failure while building the form is shown in a message box, so the form can still
        /// open half-initialised.
        /// </summary>
        public FrmLoc()
        {
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();
                InitializeComponent();
                SysFunc.LoadIcon(this);
                this.BindingSysObj = StartupBase.SysObj;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The advanced filter grid needs SysObj and its source view set before the user opens it.
        /// GetAdvFilter relies on this having run.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";
            TxtStartDateTime.Focus();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each focusing the bad field. The
        /// order is: both dates valid, both non-empty, start not after end, first cost account
        /// given.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1200, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1205, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(1210, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(1215, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(1225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(txtTk1.Text))
                {
                    ExMessageBox.Show(1226, StartupBase.SysObj, "Chưa vào tài khoản chi phí!!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTk1.IsFocus = true;
                    return;
                }
                // Report variant "1" passes isPsNo as false. Every other value passes true.
                bool isPsNo=true;
                if(cbMauBaoCao2.Value.ToString().Equals("1"))
                    isPsNo=false;
                // int.TryParse writes 0 into n_co when the text is not a number, so the initial 1
                // does not survive. For example, "abc" gives 0. txtNoCo_LostFocus is what restores
                // "1" for an empty box.
                int n_co = 1;
                int.TryParse(txtNoCo.Text.Trim().ToString(),out n_co);
                string t1 = txtTk1.Text.Trim();
                string t2 = txtTk2.Text.Trim();
                string t3 = txtTk3.Text.Trim();
                string tdu = txtTkDu.Text.Trim();
                string tkogt = txtTkKoGT.Text.Trim();
                string adf = GetAdvFilter();
                
                // A neutral " 1=1 " condition keeps the appended " AND ..." clause valid when the
                // grid produced no filter.
                if(adf==null)
                {
                    adf=" 1=1 ";
                }
                // The unit code is matched as a prefix. Single quotes are doubled so a value like
                // O'K stays inside the SQL literal.
                if(!string.IsNullOrEmpty(txtMaDVCS.Text))
                    adf+=" AND ma_dvcs like '"+txtMaDVCS.Text.Replace("'", "''")+"%'";
                // The form is hidden before the query runs, not closed, so StartUp can show it
                // again later.
                this.Hide();
                StartUp.QueryData(true, TxtStartDateTime.Value, TxtEndDateTime.Value, t1, t2, t3, tdu, tkogt, n_co, adf, isPsNo);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Rebuilds the grid's SQL text, then returns only the first generated filter string, which
        /// may be null.
        /// </summary>
        public string GetAdvFilter()
        {
            GridSearch._GenerateSQLString();
            string strFilter = GridSearch.arrStrFilter[0];
            return strFilter;
        }
        #endregion

        #region KeyPress
        /// <summary>
        /// Picking a corresponding account clears the excluded account and its label, so at most
        /// one of the two is filled. An empty box or an unmatched entry just blanks the label.
        /// </summary>
        private void txtTkDu_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTkDu.Text.Trim()) && txtTkDu.RowResult != null)
            {
                // "V" (trimmed, any case) selects the ten_tk name column. Any other language
                // selects ten_tk2.
                if(StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                lblTenTkDu.Text=txtTkDu.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTkDu.Text = txtTkDu.RowResult["ten_tk2"].ToString();
                }

                txtTkKoGT.Text = "";
                lblTenTkKoGT.Text = "";
            }
            else lblTenTkDu.Text = "";
        }
        /// <summary>
        /// Mirror of txtTkDu_PreviewLostFocus: a matched excluded account clears the corresponding
        /// account.
        /// </summary>
        private void txtTkKoGT_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTkKoGT.Text.Trim()) && txtTkKoGT.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTkKoGT.Text = txtTkKoGT.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTkKoGT.Text = txtTkKoGT.RowResult["ten_tk2"].ToString();
                }
                txtTkDu.Text = "";
                lblTenTkDu.Text = "";
            }
            else lblTenTkKoGT.Text = "";
        }

        /// <summary>
        /// Keeps the count box from being left empty by putting back the value 1.
        /// </summary>
        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(txtNoCo.Text.Trim().ToString()))
            {
                txtNoCo.Text="1"; 
            }
        }

        /// <summary>
        /// The label is blanked when the lookup found no row. The language code is compared exactly
        /// here, with no trimming or case change.
        /// </summary>
        private void txtTk1_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
           
            lblTen_tk1.Text = txtTk1.RowResult == null ? "" : txtTk1.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtTk2_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            
                lblTen_tk2.Text = txtTk2.RowResult == null ? "" : txtTk2.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtTk3_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            
            lblTen_tk3.Text = txtTk3.RowResult == null ? "" : txtTk3.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }
        #endregion
    }
}

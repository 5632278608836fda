/*
 * Filter dialog that collects dates, a day count, account, customer, unit and report style, checks
 * them, and starts or refreshes the browse through StartUp.CallGridVouchers. On OK it puts a
 * tbInfo row of the entered values into StartUp.DataSourceReport and builds a condition string
 * from the text boxes, the currency rule and the GridSearch filter. The form stays alive after the
 * first OK: isFirstLoad is true at first and is cleared by StartUp when the user comes back
 * through CTRL_L, and the condition field keeps the last string for CTRL_R. Lookup boxes fill
 * their name labels in Vietnamese or English when they lose focus.
 */
using System;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Data;
using LorlaNor;
using System.Data.SqlClient;
using System.Diagnostics;
using Infragistics.Windows.Editors;
using System.Windows;
using System.Windows.Input;
using LorlaNor.SM.FormBrowse;
using System.Windows.Markup;
using System.Windows.Controls;
using SmErrorLib;
using SmReport;

namespace Apttbk3
{
    public partial class FrmLoc : FormFilter, IComponentConnector
    {
        /// <summary>
        /// Starts as "1=1" so each filter can be appended as " and ...".
        /// </summary>
        public string condition = "1=1";

        public bool isFirstLoad = true;
        string M_LAN = "";

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
        }
        #region =============== event ===================
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // A customer code already in the box is looked up so its name label shows on open:
            // ten_kh for "V", ten_kh2 otherwise.
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();
                if (txtCustomer.RowResult != null)
                { 
                    if(JalroTra.StartupBase.M_LAN.ToUpper().Equals("V"))
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                    }
                    else
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                    }
                }
            }
            GridSearch.SysObj = StartupBase.SysObj;
            // GridSearch builds an extra filter over this source, which OK appends to the
            // condition.
            GridSearch.tableList = "v_Apttbk3";

            // Defaults to 30, giving column captions 30, 31 - 60, 61 - 90 and > 90.
            TxtSo_ngay.Value = 30;

            TxtNgay_ptt.Value = base.M_NGAY_CT2;

            TxtNgay_ptt.Focus();
        }

        /// <summary>
        /// Clears the label when the box is empty or the code matched no row.
        /// </summary>
        private void txtCustomer_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                }
                else
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                }
            }
            else
                lblNameCustomer.Text = "";
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            //Check xem focus có ở txtma_kh/txtma_vt không, nếu ở đây thì kiểm tra dữ liệu có chính xác không?
            try
            {
                TextBoxAutoComplete auto;
                // If an autocomplete box has focus, its parent control checks the code first, and
                // a failed check cancels OK.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    auto = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if(auto!=null && auto.ParentControl!=null)
                        if (!auto.ParentControl.CheckLostFocus())
                            return;
                }

                // Only the end date and the report date are required; TxtNgay_ct1 is passed as
                // entered.
                if (TxtNgay_ct2.Value == System.DBNull.Value || TxtNgay_ct2.Value == null)
                {
                    ExMessageBox.Show(1165, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgay_ct2.Focus();
                    return;
                }

                if (TxtNgay_ptt.Value == System.DBNull.Value || TxtNgay_ptt.Value == null)
                {
                    ExMessageBox.Show(1166, StartupBase.SysObj, "Ngày báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgay_ptt.Focus();
                    return;
                }
                int so_ngay;
                // The day count must parse as an int; when it does not, focus returns to the box
                // without a message, and zero or negative values pass.
                if (TxtSo_ngay.Value == null || TxtSo_ngay.Value == System.DBNull.Value || !int.TryParse(TxtSo_ngay.Value.ToString(), out so_ngay))
                {
                    TxtSo_ngay.Focus();
                    return;
                }
                //reset dsource
                StartUp.DataSourceReport.Tables.Clear();
                // DataSourceReport was cleared just above, so it now holds this single-row tbInfo
                // and later the tbDetail from CallGridVouchers.
                DataTable dtInfo = new DataTable("tbInfo");
                dtInfo.Columns.Add("ngay_ct1", typeof(DateTime));
                dtInfo.Columns.Add("ngay_ct2", typeof(DateTime));
                dtInfo.Columns.Add("ngay_ptt", typeof(DateTime));

                // These columns are given no type, so DataTable stores them as strings.
                dtInfo.Columns.Add("so_ngay");
                dtInfo.Columns.Add("Ma_nt0");

                dtInfo.Rows.Add(TxtNgay_ct1.Value, TxtNgay_ct2.Value,TxtNgay_ptt.Value
                    , TxtSo_ngay.Value ,
                    StartupBase.SysObj.GetOption("M_MA_NT0").ToString());

                StartUp.DataSourceReport.Tables.Add(dtInfo);

                bool KindReport = true;
                // A value of "1" selects the second style, which filters out the home currency
                // below.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    KindReport = false;
               
                // The form is hidden rather than closed so CTRL_L can show it again with the same
                // values.
                this.Hide();

                // Reset on every OK so filters from earlier runs do not pile up.
                condition = "1=1";

                if (!string.IsNullOrEmpty(txtTk.Text))
                    condition = condition + " AND tk LIKE '" + txtTk.Text.Trim().Replace("'", "''") + "%'";

                if (!string.IsNullOrEmpty(txtCustomer.Text))
                    condition += string.Format(" and ma_kh = '{0}'", txtCustomer.Text.Trim().Replace("'", "''"));

                if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
                    condition += string.Format(" and ma_dvcs Like '{0}%'", txtMa_dvcs.Text.Trim().Replace("'", "''"));

                // Style 1 keeps rows in the home currency M_ma_nt0, and style 2 keeps every other
                // currency.
                if (KindReport)
                    condition += string.Format(" and ma_nt = '{0}'", StartUp.M_ma_nt0);
                else
                    condition += string.Format(" and ma_nt != '{0}'",StartUp.M_ma_nt0);

                // _GenerateSQLString fills arrStrFilter, and its first entry is added only when it
                // is non-empty.
                GridSearch._GenerateSQLString();
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    condition += " and " + GridSearch.arrStrFilter[0];

                // int.Parse cannot fail here because TryParse accepted the same value above.
                StartUp.CallGridVouchers(isFirstLoad, TxtNgay_ct1.Value, TxtNgay_ct2.Value, TxtNgay_ptt.Value,
                    int.Parse(TxtSo_ngay.Value.ToString()), condition, KindReport);
                
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void TxtSo_ngay_GotFocus(object sender, RoutedEventArgs e)
        {
            TxtSo_ngay.SelectAll();
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
           
        }

        private void txtTk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            var id = sender as JalroTra.AutoCompleteTextBox;
            // No matched row clears the account name; an error while reading the name columns is
            // only written to debug output.
            if (id.RowResult == null)
            {
                txtTen_tk.Text = "";
                return;
            }
            else
            {
                try
                {
                    txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ? id.RowResult["ten_tk"].ToString() : id.RowResult["ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
               
            }
        }
        #endregion
    }
}

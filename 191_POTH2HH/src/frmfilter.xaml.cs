/*
 * Filter dialog for the report. On load it points the search grid at StartUp.TableList and fills
 * the name labels for any account, contra account or customer code already present. OK validates
 * the fields, hides the form and passes the date range, account, customer, contra account, unit
 * condition and grid filter to StartUp.CallReport. isFirstLoad starts true, and StartUp sets it
 * false when the browse reopens the form. The LostFocus handlers keep the name labels in step with
 * each lookup's RowResult.
 */
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmReport;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace POTH2HH
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public static int loaibc = 0;

        public FrmFilter()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.Loaded += FrmFilter_Loaded;
        }
        /// <summary>
        /// Names are filled only for codes that are non-blank after trimming. SearchInit runs
        /// before RowResult is read, and a null RowResult leaves the label unchanged.
        /// </summary>
        void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txtngay_ct1.Focus();
            this.GridSearch.SysObj = StartupBase.SysObj;
            this.GridSearch.tableList = StartUp.TableList;

            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    // Here the language check trims and upper-cases M_LAN, so "v" or "V " also
                    // pick the ten_tk column; any other value picks ten_tk2.
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
                    }
                }
            }
            if (!string.IsNullOrEmpty(txttk_du.Text.Trim()))
            {
                txttk_du.SearchInit();
                if (txttk_du.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        tblten_tk_du.Text = txttk_du.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        tblten_tk_du.Text = txttk_du.RowResult["ten_tk2"].ToString();
                    }
                }
            }

            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();
                if (txtCustomer.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                    }
                    else
                    {
                        lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                    }
                }
            }
        }
        /// <summary>
        /// True until StartUp's CTRL_L handler sets it false; it decides whether OK opens a new
        /// browse or refreshes the existing one.
        /// </summary>
        public bool isFirstLoad = true;
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The form is hidden before the report runs. On a first load CallReport does not
                // return until the browse window is closed.
                Hide();

                string strCondition = GetStringCondition();

                string strFilter = GetFilter();

                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txttk.Text,
                strCondition, txtCustomer.Text, txttk_du.Text, strFilter);
            }
        }

        /// <summary>
        /// Tạo điều kiện lọc
        /// </summary>
        /// <returns></returns>
        public string GetStringCondition()
        {
            int lenSocai = BindingSysObj.GetDatabaseFieldLength("so_ct");
            String condition = "";

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                condition = condition + " ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }
            else
            {
                condition += " 1=1";
            }

            return condition;
        }
        /// <summary>
        /// Tạo điều kiện lọc theo điều kiện tùy chọn
        /// </summary>
        /// <returns></returns>
        public string GetFilter()
        {
            int lenSocai = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string strFilter = " and 1 = 1";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) strFilter = strFilter + " and " + GridSearch.arrStrFilter[0];
            }
            return strFilter;
        }

        /// <summary>
        /// Checks the two date boxes in order and stops at the first invalid or unset date. Only
        /// when both dates pass does it compare them, then validate the account. Each later check
        /// requires ok, so at most one message appears. It returns false on any failure.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;

            if (!txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2505, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtngay_ct1.Focus();
                ok = false;
            }

            else if (!txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2510, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtngay_ct2.Focus();
                ok = false;
            }

            else if ((txtngay_ct1.dValue == DateTime.MinValue || txtngay_ct2.dValue == DateTime.MinValue) && ok == true)
            {
                ExMessageBox.Show(2515, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                ok = false;
            }

            if ((txtngay_ct1.dValue != DateTime.MinValue && txtngay_ct2.dValue != DateTime.MinValue) && ok == true)
            {
                if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
                {
                    ExMessageBox.Show(2525, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    ok = false;
                    txtngay_ct1.Focus();
                }
            }

            if (!txttk.CheckLostFocus() && ok)
            {
                ExMessageBox.Show(6530, StartupBase.SysObj, "Tài khoản không hợp lệ!");
                ok = false;
                txttk.IsFocus = true;
            }

            return ok;
        }

        /// <summary>
        /// The label is cleared first, then refilled only when the code is non-blank and the lookup
        /// found a row. Unlike the Loaded handler, this language check does not trim M_LAN.
        /// </summary>
        private void txttk_LostFocus(object sender, RoutedEventArgs e)
        {
            tblten_tk.Text = "";
            if (!string.IsNullOrEmpty(txttk.Text.Trim()) && txttk.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
                }
                else
                {
                    tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
                }
            }
            else
                tblten_tk.Text = "";

           
        }

        private void txttk_du_LostFocus(object sender, RoutedEventArgs e)
        {
            tblten_tk_du.Text = "";
            if (!string.IsNullOrEmpty(txttk_du.Text.Trim()) && txttk_du.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    tblten_tk_du.Text = txttk_du.RowResult["ten_tk"].ToString();
                }
                else
                {
                    tblten_tk_du.Text = txttk_du.RowResult["ten_tk2"].ToString();
                }
            }
            else
                tblten_tk_du.Text = "";
        }

        private void txtCustomer_LostFocus(object sender, RoutedEventArgs e)
        {
            lblNameCustomer.Text = "";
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
    }
}

/*
 * Dialog that collects the date range, accounts and code filters for the report and starts it
 * through StartUp.CallReport. The constructor fills the account boxes from StartUp's parsed
 * parameters. On load, the names for any prefilled account codes are shown. OK validates the
 * input, hides the form and calls CallReport, using isFirstLoad to choose between a new browse and
 * a refresh. GetStringCondition builds the SQL condition used both by OK and by the browse's
 * Ctrl+R. The lost-focus handlers keep the name labels in line with the chosen codes and the
 * interface language.
 */
using System;
using System.Windows;
using SmReport;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.Editors;

namespace ZCCOTH2VV
{
    /// <summary>
    /// Interaction logic for frmFilter.xaml
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter
    {
        public static int loaibc;
        /// <summary>
        /// Stays true until Ctrl+L in StartUp sets it to false; after that, OK refreshes the open
        /// browse.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            this.Loaded += new RoutedEventHandler(FrmFilter_Loaded);
            txttk.Text = StartUp.Tk;
            txttk_thue.Text = StartUp.Tk_thue;
        }

        void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {

            // GridSearch is set up here, when the form loads, with the shared system object and
            // the StartUp table list.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                // Only after SearchInit does a non-null RowResult give the name: ten_tk for
                // language "V", ten_tk2 otherwise.
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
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
            if (!string.IsNullOrEmpty(txttk_thue.Text.Trim()))
            {
                txttk_thue.SearchInit();
                if (txttk_thue.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        tblten_tk_thue.Text = txttk_thue.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        tblten_tk_thue.Text = txttk_thue.RowResult["ten_tk2"].ToString();
                    }
                }
            }
            txtngay_ct1.Focus();
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                int mau_bc = Convert.ToInt16(cbmau_bc.Value);

                // Hidden before CallReport, because on a first load the call blocks inside the
                // browse dialog while this form's own dialog stays open.
                this.Hide();
                string condition = GetStringCondition();
                // CheckValid has already made sure RowResult is not null, so both name columns can
                // be read.
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txttk.Text.Trim(), txttk.RowResult["ten_tk"].ToString(), txttk.RowResult["ten_tk2"].ToString(), txttk_thue.Text.Trim(), condition, mau_bc);
            }
        }

        /// <summary>
        /// Starts from "1=1" so that each clause can be appended with " and ". For example, unit
        /// "A1" and code "VV'X" give "1=1 and ma_dvcs LIKE 'A1%' and ma_vv LIKE 'VV''X%'", with
        /// single quotes doubled.
        /// </summary>
        public string GetStringCondition()
        {

            int so_ct = BindingSysObj.GetDatabaseFieldLength("so_ct");

            string condition = "1=1";

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                condition = condition + " and ma_dvcs LIKE '" + (txtMaDVCS.Text.Trim().Replace("'", "''") + "%") + "'";
            }


            if (!string.IsNullOrEmpty(txtMa_vv.Text))
            {
                condition = condition + " and ma_vv LIKE '" + (txtMa_vv.Text.Trim().Replace("'", "''") + "%") + "'";
            }



            // Generates the grid search filter first; arrStrFilter[0] is appended only when it is
            // not empty.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                condition = condition + " and " + GridSearch.arrStrFilter[0];
            }

            return condition;
        }

        /// <summary>
        /// Shows only the first failure, because each later check runs only while t is still true.
        /// A date equal to the default DateTime counts as empty, and equal start and end dates
        /// pass.
        /// </summary>
        private bool CheckValid()
        {
            bool t = true;
            if (!txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2505, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                t = false;
            }
            else if (!txtngay_ct2.IsValueValid)
            {

                ExMessageBox.Show(2510, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                t = false;

            }
            else if (txtngay_ct1.dValue == new DateTime() || txtngay_ct2.dValue == new DateTime())
            {
                ExMessageBox.Show(2515, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                t = false;
            }
            if (txtngay_ct1.dValue != new DateTime() && txtngay_ct2.dValue != new DateTime() && t == true)
            {
                if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
                {
                    ExMessageBox.Show(2525, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    t = false;
                    txtngay_ct1.Focus();
                }
            }

            if (string.IsNullOrEmpty(txttk.Text.Trim()) && t == true)
            {
                ExMessageBox.Show(6529, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                t = false;
                txttk.IsFocus = true;
            }

            if (!txttk.CheckLostFocus() && t == true)
            {
                ExMessageBox.Show(6530, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                t = false;
                txttk.IsFocus = true;
            }

            // Runs whatever the earlier results were and fails without a message, so OK never
            // reaches the RowResult reads with null.
            if (txttk.RowResult == null)
            {
                t = false;
                txttk.IsFocus = true;
            }

            return t;
        }

        /// <summary>
        /// Leaves the label unchanged when there is no match, whereas the tax account handler
        /// clears its label.
        /// </summary>
        private void txttk_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txttk.RowResult == null) return;
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
            {
                tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
            }
            else
            {
                tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
            }
        }

        private void txttk_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txttk_thue.RowResult == null)
            {
                tblten_tk_thue.Text = "";
            }
            else if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
            {
                if (txttk_thue.RowResult != null)
                    tblten_tk_thue.Text = txttk_thue.RowResult["ten_tk"].ToString();
            }
            else
            {
                if (txttk_thue.RowResult != null)
                    tblten_tk_thue.Text = txttk_thue.RowResult["ten_tk2"].ToString();
            }

        }
        /// <summary>
        /// Any error while reading the name columns is swallowed, which leaves the previous name
        /// text in place.
        /// </summary>
        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_vv.Text = "";
            }
            else
            {
                try
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        txtTen_vv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
                    }
                    else
                    {
                        txtTen_vv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();
                    }
                }
                catch (Exception)
                {

                }
            }
        }
    }
}

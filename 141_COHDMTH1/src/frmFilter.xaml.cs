/*
 * Collects the filter for a report on the v_COHDMTH1 view: an account, a date range, voucher and
 * contract number ranges, and unit, customer and other codes. On OK it validates the input, builds
 * a WHERE condition string, and passes everything to StartUp.CallReport together with a one-row
 * tbInfo table in StartUp.dsReport. Lost-focus handlers keep the name labels beside the lookup
 * boxes in step with each lookup's RowResult. They pick the ten_* or ten_*2 column depending on
 * the language setting.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;
using LorlaNor;
using SysLib;

namespace COHDMTH1
{
    /// <summary>
    /// Interaction logic for frmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Forwarded unchanged as the first argument of StartUp.CallReport.
        /// </summary>
        public bool isFirstLoad = true;
     
        public FrmFilter()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmFilter_Loaded);
        }

        void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // "*" is the default debit/credit selector, and txtghi_no_co_LostFocus puts it back
            // whenever the box is left blank.
            txtghi_no_co.Text = "*";
            // Must be set before GetStringCondition calls GridSearch._GenerateSQLString, so the
            // extra grid filter targets this view.
            this.GridSearch.tableList = "v_COHDMTH1";
            // The account name is resolved here only when an account is already filled in at load.
            // SearchInit fills RowResult for that value.
            if (!String.IsNullOrEmpty(txttk.Text.Trim()))
            {
                this.txttk.SearchInit();
                if (this.txttk.RowResult != null)
                {
                    if (IsVie) tblten_tk.Text = this.txttk.RowResult["ten_tk"].ToString();
                    else tblten_tk.Text = this.txttk.RowResult["ten_tk2"].ToString();
                }
            }   
            this.txttk.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                this.Hide();
                // Clearing first lets OK be pressed again without adding a second table named
                // tbInfo, because DataSet.Tables.Add rejects a duplicate name.
                StartUp.dsReport.Tables.Clear();
                DataTable dt = new DataTable("tbInfo");
                dt.Columns.Add("StartDate"); dt.Columns.Add("EndDate"); dt.Columns.Add("Ma_nt0"); 
                dt.Rows.Add(txtngay_ct1.Text, txtngay_ct2.Text, StartupBase.SysObj.GetOption("M_MA_NT0").ToString());
                StartUp.dsReport.Tables.Add(dt);   
                // A report form value of "True" selects template 0, and any other value selects
                // template 1.
                StartUp.CallReport(this.isFirstLoad, (object)txtngay_ct1.Value, (object)txtngay_ct2.Value, txttk.Text, tblten_tk.Text, this.GetStringCondition(), cbmau_bc.Value.Equals("True") ? 0 : 1, txtghi_no_co.Text.Trim());              
            }
        }

        /// <summary>
        /// Starts from "1=1" so every optional clause can simply append " and ...". Single quotes
        /// in user text are doubled. ma_dvcs is matched without a trailing %, while tk_du, ma_qs
        /// and ma_kh are prefix matches.
        /// </summary>
        public string GetStringCondition()
        {
            // Voucher numbers are compared as right-aligned strings padded to this width. With a
            // width of 12, "99" becomes ten spaces plus "99", which sorts below "123" (nine spaces
            // plus "123") because a space sorts before '1'.
            int soctLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct"); 
            string condition = "1=1";
            if (!String.IsNullOrEmpty(this.txtma_dvcs.Text.Trim().ToString()))
                condition += " and ma_dvcs like '" + this.txtma_dvcs.Text.ToString().Replace("'", "''") + "'";                           
            if (!string.IsNullOrEmpty(this.txttk_du.Text.Trim().ToString()))
                condition += " and tk_du like '" + this.txttk_du.Text.ToString().Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(txtso_ct1.Text))
                condition += " and so_ct >= '" + txtso_ct1.Text.Trim().PadLeft(soctLength, ' ').Replace("'", "''") + "'";
            if (!String.IsNullOrEmpty(txtso_ct2.Text))
                condition += " and so_ct <= '" + txtso_ct2.Text.Trim().PadLeft(soctLength, ' ').Replace("'", "''") + "'";
            if (!String.IsNullOrEmpty(this.txtMa_qs.Text.Trim()))
                condition += " and ma_qs LIKE '" + this.txtMa_qs.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(this.txtMaKhach.Text.Trim()))
                condition += " and ma_kh LIKE '" + this.txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            // ma_hdm is trimmed and padded to the same width on the server side, so both sides of
            // the comparison line up.
            if (!String.IsNullOrEmpty(this.txtSo_hd1.Text))
                condition += " and dbo.PadL(RTRIM(ma_hdm), " + soctLength.ToString() + ", ' ') >= '" + this.txtSo_hd1.Text.Trim().PadLeft(soctLength, ' ').Replace("'", "''") + "'";
            if (!String.IsNullOrEmpty(this.txtSo_hd2.Text))
                condition += " and dbo.PadL(RTRIM(ma_hdm), " + soctLength.ToString() + ", ' ') <= '" + this.txtSo_hd2.Text.Trim().PadLeft(soctLength, ' ').Replace("'", "''") + "'";

            // Must run before arrStrFilter is read. Its first entry is appended only when
            // non-empty.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
                condition += " and " + this.GridSearch.arrStrFilter[0];
            return condition;
        }

        /// <summary>
        /// The account check returns at once. Each later date check runs only while ok is still
        /// true, so at most one date message appears. The checks run in this order: input validity,
        /// then a missing date, then start after end.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;          
            if (!this.txttk.CheckLostFocus())
            {
                ExMessageBox.Show(11, "Chưa vào tài khoản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txttk.IsFocus = true;
                return false;
            }
            if (!this.txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(665, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                ok = false;
            }
            else if (!this.txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(670, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                ok = false;
            }
            // default(DateTime) means the date was left empty.
            if ((txtngay_ct1.dValue == default(DateTime) || txtngay_ct2.dValue == default(DateTime)) && ok)
            {
                ExMessageBox.Show(675, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (txtngay_ct1.dValue == default(DateTime)) txtngay_ct1.Focus();
                else txtngay_ct2.Focus();
                ok = false;
            }
            if (txtngay_ct1.dValue != default(DateTime) && txtngay_ct2.dValue != default(DateTime) && ok)
            {
                // A start date later than the end date is rejected, and focus goes back to the
                // start date.
                if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
                {                  
                    ExMessageBox.Show(685, "Ngày lọc chứng từ không hợp lệ!",MessageBoxButton.OK, MessageBoxImage.Asterisk);                    
                    ok = false;
                    txtngay_ct1.Focus();
                }
            }
            return ok; ;
        }
        
        private void txtghi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtghi_no_co.Text.Trim() == "") txtghi_no_co.Text = "*";
        }

        /// <summary>
        /// Clears the name label when the lookup found no row for the typed account.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txttk.RowResult == null)
            {
                tblten_tk.Text = "";
                return;
            }
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                tblten_tk.Text = this.txttk.RowResult["ten_tk"].ToString();
            else
                tblten_tk.Text = this.txttk.RowResult["ten_tk2"].ToString();           
        }

        private void txttk_du_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txttk_du.RowResult == null)
            {
                tblten_tk_du.Text = "";
                return;
            }
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                tblten_tk_du.Text = this.txttk_du.RowResult["ten_tk"].ToString();
            else
                tblten_tk_du.Text = this.txttk_du.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// A handler shared by the masked boxes: a blank value becomes "1".
        /// </summary>
        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox txt = sender as MaskedTextBox;
            if (String.IsNullOrEmpty(txt.Text.Trim())) txt.Text = "1";
        }

        /// <summary>
        /// Unlike the account handlers, M_LAN is compared here without trimming or upper-casing. A
        /// blank code clears the label, but a non-empty code with no RowResult leaves the previous
        /// name showing.
        /// </summary>
        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtMaKhach.Text))
            {
                if (this.txtMaKhach.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lblTenKhach.Text = this.txtMaKhach.RowResult["ten_kh"].ToString();
                    else
                        lblTenKhach.Text = this.txtMaKhach.RowResult["ten_kh2"].ToString();
                }
            }
            else
                lblTenKhach.Text = "";
        }          
    }
}

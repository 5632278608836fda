/*
 * A filter dialog for a report. On load it sets defaults and fills in the account name. On OK it
 * checks the account and the date range, hides itself, and puts a fresh "tbInfo" table (dates and
 * base currency) into StartUp.dsReport. It then builds a SQL condition from the filled fields and
 * the grid search and passes it to StartUp.CallReport. The lost-focus handlers keep each name
 * label beside a lookup field in step with it, reading the ten_* column when M_LAN is "V" and
 * ten_*2 otherwise.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using DalnoLio;
using SmReport4;
using SysLib;

namespace COHDTH1
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// When false, OK removes the existing "tbInfo" table before adding a new one, because
        /// DataSet.Tables.Add throws on a duplicate name. The flag is also passed on to CallReport.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();
            Loaded += FrmFilter_Loaded;
        }

        void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // "*" is the default value for this field; txtghi_no_co_LostFocus puts it back
            // whenever the field is cleared.
            txtghi_no_co.Text = "*";
            // GridSearch needs its table list before GetStringCondition asks it to build its
            // filter.
            GridSearch.tableList = StartUp.TableList;
            // The account name is looked up here only when an account is already filled in.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
                    else
                        tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
                }
            }
            txttk.IsFocus = true;
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                Hide();

                // On a later run the table from the previous run is still in the data set and must
                // be removed first.
                if (!isFirstLoad)
                    StartUp.dsReport.Tables.Remove("tbInfo");

                
                var tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("StartDate");
                tbInfo.Columns.Add("EndDate");
                tbInfo.Columns.Add("Ma_nt0");
                // The single row holds the two date texts as typed and the base currency option
                // M_MA_NT0.
                tbInfo.Rows.Add(new object[] { txtngay_ct1.Text, txtngay_ct2.Text, StartupBase.SysObj.GetOption("M_MA_NT0").ToString() });
                StartUp.dsReport.Tables.Add(tbInfo);

                // The second-to-last argument is 1 when cbmau_bc.Value is anything other than
                // "True", and 0 otherwise.
                StartUp.CallReport(isFirstLoad,  txtngay_ct1.Value,txtngay_ct2.Value,
                                        txttk.Text, tblten_tk.Text,
                                        GetStringCondition(),
                                       !cbmau_bc.Value.Equals("True")? 1 : 0, txtghi_no_co.Text.Trim());
            }
        }

        /// <summary>
        /// Doubling single quotes keeps a value inside its SQL string literal, so O'Neil becomes
        /// O''Neil. Null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        public string GetStringCondition()
        {
            // The database width of so_ct is the pad width for both the document-number bounds and
            // the contract-number bounds.
            var field = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string condition = "1=1";
            
            // Unit codes use untrimmed text and no wildcard. The code fields below add "%" for a
            // prefix match.
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                condition = condition + " and ma_dvcs like '" + EscapeSql(txtma_dvcs.Text) + "'";

            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
                condition = condition + " and ma_qs LIKE '" + EscapeSql(txtMa_qs.Text.Trim()) + "%'";

            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                condition = condition + " and ma_kh LIKE '" + EscapeSql(txtMaKhach.Text.Trim()) + "%'";

            if (!string.IsNullOrEmpty(txtMa_bp.Text.Trim()))
                condition = condition + " and ma_bp LIKE '" + EscapeSql(txtMa_bp.Text.Trim()) + "%'";

            if (!string.IsNullOrEmpty(txttk_du.Text.Trim()))
                condition = condition + " and tk_du like '" + EscapeSql(txttk_du.Text) + "%'";


            // Bounds are padded on the left with spaces so that string comparison follows numeric
            // length. With a width of 5, "9" becomes "    9", which sorts below "   10", although
            // "9" > "10" unpadded.
            if (!string.IsNullOrEmpty(txtso_ct1.Text))
                condition = condition + " and so_ct >= '" + EscapeSql(txtso_ct1.Text.Trim().PadLeft(field, ' ')) + "'";
            
            if (!string.IsNullOrEmpty(txtso_ct2.Text))
                condition = condition + " and so_ct <= '" + EscapeSql(txtso_ct2.Text.Trim().PadLeft(field, ' ')) + "'";

            // ma_hd is trimmed and padded on the server to the same width, so both sides of the
            // comparison line up.
            if (!string.IsNullOrEmpty(txtSo_hd1.Text))
                condition = condition + " and dbo.PadL(RTRIM(ma_hd), " + field + ", ' ') >= '" + EscapeSql(txtSo_hd1.Text.Trim().PadLeft(field, ' ')) + "'";

            if (!string.IsNullOrEmpty(txtSo_hd2.Text))
                condition = condition + " and dbo.PadL(RTRIM(ma_hd), " + field + ", ' ') <= '" + EscapeSql(txtSo_hd2.Text.Trim().PadLeft(field, ' ')) + "'";
            
            // _GenerateSQLString has to run before arrStrFilter is read; only its first element is
            // added, and only when it is non-empty.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                condition = condition + " and " + GridSearch.arrStrFilter[0];

            return condition;
        }

        /// <summary>
        /// The account is checked first and returns at once. The date checks run in this order: the
        /// start date is valid, the end date is valid, neither is MinValue, and the start is not
        /// after the end. The else chain shows only the first date failure, with its numbered
        /// message, and focuses that field.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;
            if (!txttk.CheckLostFocus())
            {
                ExMessageBox.Show(11, "Chưa vào tài khoản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk.IsFocus = true;
                return false;
            }
            if (!txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(665, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                isValid = false;
            }
            else
            {
                if (!txtngay_ct2.IsValueValid)
                {
                    ExMessageBox.Show(670, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_ct2.Focus();
                    isValid = false;
                }
                else
                    if ((txtngay_ct1.dValue == DateTime.MinValue || txtngay_ct2.dValue == DateTime.MinValue) && isValid)
                    {
                        ExMessageBox.Show(675, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        if (txtngay_ct1.dValue == DateTime.MinValue)
                            txtngay_ct1.Focus();
                        else
                            txtngay_ct2.Focus();
                        isValid = false;
                    }
            }

                // The order check runs only when no earlier date check failed. For example, a
                // start on the 10th and an end on the 5th of the same month fails here.
                if (txtngay_ct1.dValue != DateTime.MinValue && txtngay_ct2.dValue != DateTime.MinValue)
                    if (isValid && txtngay_ct1.dValue > txtngay_ct2.dValue)
                    {
                        ExMessageBox.Show(685, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        isValid = false;
                        txtngay_ct1.Focus();
                    }
            return isValid;
        }

        private void txtghi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtghi_no_co.Text.Trim() == "")
            {
                txtghi_no_co.Text = "*";
            }
        }

        /// <summary>
        /// When the lookup found no row, the name label is cleared instead of keeping a stale name.
        /// </summary>
        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null)
            {
                tblten_tk.Text = "";
                return;
            }
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
            else
                tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();

        }

        private void txttk_du_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk_du.RowResult == null)
            {
                tblten_tk_du.Text = "";
                return;
            }
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                tblten_tk_du.Text = txttk_du.RowResult["ten_tk"].ToString();
            else
                tblten_tk_du.Text = txttk_du.RowResult["ten_tk2"].ToString();
        }


        /// <summary>
        /// Unlike the account handlers, M_LAN is compared exactly, without trimming or
        /// upper-casing. When a code is typed but no row was found, the label keeps its old text.
        /// </summary>
        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                if (txtMaKhach.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                    else
                        lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
                }
            }
            else
            {
                lblTenKhach.Text = "";
            }
        }

        /// <summary>
        /// Shared by several masked boxes: any box left blank becomes "1".
        /// </summary>
        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtmasked = sender as MaskedTextBox;
            if (string.IsNullOrEmpty(txtmasked.Text.Trim()))
                txtmasked.Text = "1";
        }

        /// <summary>
        /// The label is cleared when the code is blank or when the lookup found no row.
        /// </summary>
        private void txtMa_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_bp.Text.Trim()) && txtMa_bp.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTen_bp.Text = txtMa_bp.RowResult["ten_bp"].ToString();
                else
                    lblTen_bp.Text = txtMa_bp.RowResult["ten_bp2"].ToString();
            }
            else
            {
                lblTen_bp.Text = "";
            }
        }
    }
}

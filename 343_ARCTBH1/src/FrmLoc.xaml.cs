/*
 * Filter dialog for a report. It collects a date range, an opening date, an item, a warehouse and
 * revenue, deduction and tax accounts, checks them, and builds SQL condition text from them. On OK
 * it hides itself and passes everything to StartUp.CallGridReport. State is shared through static
 * fields on StartUp and on this class: isgop_ct and Parameters are read on load, and g_tk_thue_gt,
 * ma_vt_loc, ten_vt_loc, ngayMoSo, vatTu and vatTu2 are written on OK. getFilter must run before
 * the account boxes are read, because it can overwrite those boxes from rows in the search grid.
 */
using System.Windows.Controls;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmReport4;
using SmErrorLib;
using System.Linq;

namespace ARCTBH1
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        /// <summary>
        /// Fallback value for the debit/credit box; txtNoCo_TextChanged restores it whenever the
        /// text is not "*", "1" or "2".
        /// </summary>
        public string no_co = "*";
        /// <summary>
        /// Passed to StartUp.CallGridReport as its first argument.
        /// </summary>
        public bool isFirstLoad= true;
        /// <summary>
        /// Rebuilt on each OK, either as a dd/MM/yyyy string or as empty when the opening-date box
        /// is blank.
        /// </summary>
        public static string ngayMoSo = "";
        /// <summary>
        /// Set on OK only when the item lookup found a row: the item code, " - ", then the name
        /// from ten_vt; vatTu2 uses ten_vt2 instead.
        /// </summary>
        public static string vatTu = "";
        public static string vatTu2 = "";
        public FrmLoc()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Sets default values and calls SearchInit on each lookup box. It then fills the name
        /// labels by calling the focus handlers directly with null event args, which works because
        /// those handlers never read e.
        /// </summary>
        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.tableList = StartUp.tableList;
            txtTaiKhoanDThu.Text = "511";
            txtTaiKhoanDThu.SearchInit();
            this.txtTaiKhoanDThu_PreviewLostFocus(this.txtTaiKhoanDThu, null);
            // The deduction accounts default to StartUp.Parameters, not to a fixed value.
            txtTaiKhoanGiamTru.Text = StartUp.Parameters;
            txtTaiKhoanGiamTru.SearchInit();
            this.txtTaiKhoanGiamTru_PreviewLostKeyboardFocus(this.txtTaiKhoanGiamTru, null);
            this.txtVatTu.SearchInit();
            if (this.txtVatTu.RowResult == null)
                this.tblTenVatTu.Text = "";
            else
                this.tblTenVatTu.Text = StartupBase.M_LAN.Equals("V") ? this.txtVatTu.RowResult["ten_vt"].ToString().Trim() : this.txtVatTu.RowResult["ten_vt2"].ToString().Trim();

            this.txtMaKho.SearchInit();
            if (this.txtMaKho.RowResult == null)
                this.lblTenKho.Text = "";
            else
                this.lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaKho.RowResult["ten_kho"].ToString() : this.txtMaKho.RowResult["ten_kho2"].ToString();

            // The opening date starts equal to the from-date, so the later clamps have nothing to
            // change at first.
            txtNgayMoSo.dValue = txtTuNgay.dValue;

            if (StartUp.isgop_ct)
                chkgop_ct.IsChecked = true;
            else
                chkgop_ct.IsChecked = false;

            this.txtVatTu.SetFocus();
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure: it shows a message, focuses the
        /// bad field and returns false. It returns true only if every check passes. For example, a
        /// from-date later than the to-date passes the first two checks and fails the third.
        /// </summary>
        public bool validateInput()
        {
            if (!txtTuNgay.IsValueValid || txtTuNgay.dValue == DateTime.MinValue)
            {
                ExMessageBox.Show(200, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtTuNgay.Focus();
                this.txtTuNgay.SelectAll();
                return false;
            }

            if (!txtDenNgay.IsValueValid || txtDenNgay.dValue == DateTime.MinValue)
            {
                ExMessageBox.Show(200, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtDenNgay.Focus();
                this.txtDenNgay.SelectAll();
                return false;
            }

            if (txtTuNgay.dValue > txtDenNgay.dValue)
            {
                ExMessageBox.Show(200, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtTuNgay.Focus();
                this.txtTuNgay.SelectAll();
                return false;
            }

            if ((this.txtVatTu.Text.Trim() == ""))
            {
                ExMessageBox.Show(205, StartupBase.SysObj, "Chưa vào mã vật tư!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtVatTu.IsFocus = true;
                return false;
            }

            // The 1900–2078 year bound is applied only to the from-date. The to-date is limited
            // only by having to be on or after it.
            if ((this.txtTuNgay.dValue.Year < 1900 || this.txtTuNgay.dValue.Year > 2078))
            {
                ExMessageBox.Show(210, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtTuNgay.Focus();
                return false;
            }

            // The opening date is optional, so it is checked only when its box has text.
            if (!string.IsNullOrEmpty(this.txtNgayMoSo.Text.Trim()))
            {
                if (!this.txtNgayMoSo.IsValueValid)
                {
                    ExMessageBox.Show(222, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtNgayMoSo.Focus();
                    this.txtNgayMoSo.SelectAll();
                    return false;
                }

                if ((this.txtNgayMoSo.dValue.Year < 1900 || this.txtNgayMoSo.dValue.Year > 2078))
                {
                    ExMessageBox.Show(220, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtNgayMoSo.Focus();
                    return false;
                }
            }
            return true;
        }
        public string getCondition()
        {
            const string condition = " 1=1 ";
            return condition;
        }
        /// <summary>
        /// Four grid rows keyed by column_id (tk_thue_gt, ma_kho, tk_dt, tk_lt) are special: each
        /// one found is copied into a field or static and then deleted. AcceptChanges commits the
        /// deletions, so _GenerateSQLString never sees those rows. Because of this, a second call
        /// finds none of them. The rest is appended to " 1=1 " as AND clauses.
        /// </summary>
        public string getFilter()
        {
            var dv = (((DataPresenterBase)GridSearch.GrdSearch)).DataSource as DataView;

            // Only the first row with a matching id is used; any duplicates stay in the grid
            // filter.
            var gt = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_thue_gt");
            if (gt != null)
            {
                StartUp.g_tk_thue_gt = gt["giatri1"].ToString();
                gt.Delete();
            }

            var makho = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "ma_kho");
            if (makho != null)
            {
                txtMaKho.Text = makho["giatri1"].ToString();
                makho.Delete();
            }

            var dthu = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_dt");
            if (dthu != null)
            {
                txtTaiKhoanDThu.Text = dthu["giatri1"].ToString();
                dthu.Delete();
            }

            var giamtru = dv.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_lt");
            if (giamtru != null)
            {
                txtTaiKhoanGiamTru.Text = giamtru["giatri1"].ToString();
                giamtru.Delete();
            }

            dv.Table.AcceptChanges();
            string condition = " 1=1 ";
            GridSearch._GenerateSQLString();
            // When the grid produces no filter array, the item, warehouse and unit clauses are
            // skipped as well, and only " 1=1 " is returned.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    condition +=
                        " and " + GridSearch.arrStrFilter[0];
                }
                if (!string.IsNullOrEmpty(txtVatTu.Text.Trim()))
                {
                    // Prefix match with single quotes doubled; for example, item AB gives " and
                    // ma_vt like 'AB%'".
                    condition +=
                        " and ma_vt like '" + txtVatTu.Text.Trim().Replace("'", "''") + "%'";
                }
                if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                {
                    // Besides the prefix match, the warehouse must belong to a unit whose ma_dvcs
                    // starts with the untrimmed txtMDVCS text.
                    condition +=
                         " and ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%' AND ma_kho IN (select ma_kho from dmkho where ma_dvcs LIKE '" + txtMDVCS.Text.Replace("'", "''") + "%')";
                }

                if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim()))
                    condition += " and ma_dvcs Like '" + txtMDVCS.Text.Trim().Replace("'", "''") + "%'";
            }
            return condition;
        }
        /// <summary>
        /// Turns a comma-separated account list into OR'ed equalities after removing spaces. For
        /// example, revenue "511,512" gives " 1=1 and ((tk_dt = '511' OR tk_dt = '512' ) and ma_ct
        /// = 'HDA' ) ". Deduction accounts add an OR branch on tk_ck limited to ma_ct PNF or HD4.
        /// </summary>
        public string getKeyDoanhThu()
        {
            string condition = " 1=1 and ((tk_dt = '";
            if (!string.IsNullOrEmpty(txtTaiKhoanDThu.Text.Trim()))
            {
                condition +=
                       txtTaiKhoanDThu.Text.Replace(" ", "").Replace("'", "''").Replace(",", "' OR tk_dt = '") + "' ) and ma_ct = 'HDA' ) ";
            }
            if (!string.IsNullOrEmpty(txtTaiKhoanGiamTru.Text.Trim()))
                condition += " OR ((tk_ck = '" + txtTaiKhoanGiamTru.Text.Replace(" ", "").Replace("'", "''").Replace(",", "' OR tk_ck = '") + "' ) AND ma_ct in ('PNF','HD4')) ";
            return condition;
        }

        /// <summary>
        /// Builds the same kind of OR list on tk_tl from the deduction-account text. For example,
        /// "521" gives " 1=1 and (tk_tl = '521' ) and ma_ct in ('PNF','HD4') and ma_ct &lt;&gt;
        /// 'HDA' ".
        /// </summary>
        public string getKeyGiamTru()
        {
            string condition = " 1=1 and (tk_tl = '";
            if (!string.IsNullOrEmpty(txtTaiKhoanDThu.Text.Trim()))
            {
                condition +=
                         txtTaiKhoanGiamTru.Text.Replace(" ", "").Replace("'", "''").Replace(",", "' OR tk_tl = '") + "' ) and ma_ct in ('PNF','HD4') and ma_ct <> 'HDA' ";
            }

            return condition;
        }

        /// <summary>
        /// Picks quoting by the runtime type name. Strings are quoted with inner quotes doubled, so
        /// a'b becomes 'a''b'. DateTime becomes 'yyyyMMdd'. Any other value is formatted and
        /// wrapped in quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            var sqlStr = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    sqlStr = string.Format("'{0}'", ((string)value).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    sqlStr = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    sqlStr = string.Format("'{0}'", value);
                    break;
            }
            return sqlStr;
        }

        /// <summary>
        /// If focus is in an autocomplete box whose parent fails CheckLostFocus, OK stops there so
        /// the pending lookup is settled first. Any exception in this handler is passed to
        /// ErrorLog.CatchMessage.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    var textBox = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (textBox != null)
                        if (textBox.ParentControl != null)
                        {
                            if (!textBox.ParentControl.CheckLostFocus())
                            {
                                return;
                            }
                        }
                }
                if (!validateInput())
                {
                    return;
                }
                // Keeps the opening date on or before the from-date.
                if (txtNgayMoSo.dValue > txtTuNgay.dValue)
                    txtNgayMoSo.dValue = txtTuNgay.dValue;
                // Must come before the two account reads below, since getFilter may rewrite those
                // boxes from grid rows.
                string filter = getFilter();
                string key_gg = txtTaiKhoanGiamTru.Text.Trim();
                string key_dt = txtTaiKhoanDThu.Text.Trim();

                // Cleared first so the += below never appends to a value from an earlier OK.
                FrmLoc.ngayMoSo = "";
                if (!string.IsNullOrEmpty(txtNgayMoSo.Text.Trim()))
                    ngayMoSo += string.Format("{0:dd/MM/yyyy}", txtNgayMoSo.Value);

                if (this.txtVatTu.RowResult != null)
                {
                    vatTu = txtVatTu.Text.Trim() + " - " + this.txtVatTu.RowResult["ten_vt"].ToString();
                    vatTu2 = txtVatTu.Text.Trim() + " - " + this.txtVatTu.RowResult["ten_vt2"].ToString();
                    StartUp.ten_vt_loc = StartupBase.M_LAN == "V" ? vatTu : vatTu2;
                }

                // Hide keeps this window instance, while Cancel uses Close.
                Hide();
                StartUp.ma_vt_loc = txtVatTu.Text.Trim();
                // cbMau_bc.Value must convert to text that bool.Parse accepts ("True" or "False");
                // anything else throws and lands in the catch.
                StartUp.CallGridReport(isFirstLoad, txtTuNgay.Value, txtDenNgay.Value,
                   key_dt, key_gg, txtTk_thue.Text.Trim(), StartUp.g_tk_thue_gt, txtQuyenSo.Text.Trim(), filter, bool.Parse(cbMau_bc.Value.ToString()));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {

        }
        private void txtTinhChiPhi_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Accepts only "*", "1" or "2". Otherwise it removes the text added by the first change
        /// and then sets the text to no_co. That assignment raises this handler again, and it
        /// passes when no_co is "*".
        /// </summary>
        private void txtNoCo_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            textBox.SelectAll();
            if (!(textBox.Text == "*" | textBox.Text == "1" | textBox.Text == "2"))
            {
                var change = e.Changes.ElementAt(0);
                var addedLength = change.AddedLength;
                var offset = change.Offset;
                textBox.Text = textBox.Text.Remove(offset, addedLength);
                textBox.Text = no_co;
            }
        }
        /// <summary>
        /// Shows ten_vt when the language is "V", otherwise ten_vt2; the label is cleared when the
        /// lookup has no row.
        /// </summary>
        private void txtVatTu_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtVatTu.RowResult == null)
                this.tblTenVatTu.Text = "";
            else
                this.tblTenVatTu.Text = StartupBase.M_LAN.Equals("V") ? this.txtVatTu.RowResult["ten_vt"].ToString().Trim() : this.txtVatTu.RowResult["ten_vt2"].ToString().Trim();
        }

        /// <summary>
        /// Same language choice as the item label, using ten_kho or ten_kho2.
        /// </summary>
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtMaKho.RowResult == null)
                this.lblTenKho.Text = "";
            else
                this.lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaKho.RowResult["ten_kho"].ToString() : this.txtMaKho.RowResult["ten_kho2"].ToString();
        }

        /// <summary>
        /// Also called from Loaded with a null event argument to show the name of the default
        /// account 511.
        /// </summary>
        private void txtTaiKhoanDThu_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTaiKhoanDThu.RowResult == null)
                lbltentkdt.Text = "";
            else
                lbltentkdt.Text = StartupBase.M_LAN.Equals("V") ? txtTaiKhoanDThu.RowResult["ten_tk"].ToString() : txtTaiKhoanDThu.RowResult["ten_tk2"].ToString();
        }

        private void txtTaiKhoanGiamTru_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTaiKhoanGiamTru.RowResult == null)
                lbltentkgt.Text = "";
            else
                lbltentkgt.Text = StartupBase.M_LAN.Equals("V") ? txtTaiKhoanGiamTru.RowResult["ten_tk"].ToString() : txtTaiKhoanGiamTru.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// Uses the same language choice, ten_tk or ten_tk2, for the tax account.
        /// </summary>
        private void txtTk_thue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_thue.RowResult == null)
                lbltentkthue.Text = "";
            else
                lbltentkthue.Text = StartupBase.M_LAN.Equals("V") ? txtTk_thue.RowResult["ten_tk"].ToString() : txtTk_thue.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// Moving the from-date earlier pulls the opening date back with it.
        /// </summary>
        private void txtTuNgay_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgayMoSo.dValue > txtTuNgay.dValue)
                txtNgayMoSo.dValue = txtTuNgay.dValue;
        }

        private void txtNgayMoSo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgayMoSo.dValue > txtTuNgay.dValue)
                txtNgayMoSo.dValue = txtTuNgay.dValue;
        }

        /// <summary>
        /// Saves the checkbox to StartUp.isgop_ct when it loses focus; Loaded reads that flag back
        /// into the checkbox.
        /// </summary>
        private void chkgop_ct_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (chkgop_ct.IsChecked == true)
                StartUp.isgop_ct = true;
            else
                StartUp.isgop_ct = false;
        }
    }
}

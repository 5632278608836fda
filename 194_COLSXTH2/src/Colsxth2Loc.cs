/*
 * Filter dialog that collects a date range, a report template and optional code prefixes,
 * validates them and passes a SQL-style filter string to StartUp.CallGridVoucher. On OK, the
 * focused autocomplete box is checked first, then CheckValid runs, then getFilter builds the
 * condition from the text boxes and from GridSearch. GridSearch gets its SysObj and tableList when
 * the form loads. The dates and order number are also stored in StartUp.dtInfo before the window
 * closes. Lost-focus handlers fill name labels from the selected lookup row, choosing the column
 * by StartupBase.M_LAN.
 */
using System.Windows;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Editors;
using System;
using System.Data;
namespace COLSXTH2
{
    /// <summary>
    /// Interaction logic for Colsxth2Loc.xaml
    /// </summary>
    public partial class Colsxth2Loc 
    {

        #region Init

        public Colsxth2Loc()
        {
            this.InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        /// <summary>
        /// Starts from "1=1" so every condition can be appended with " AND " without tracking which
        /// is first. Each non-blank, trimmed box adds a prefix match with single quotes doubled;
        /// for example, only ma_kho set to K1 gives "1=1 AND ma_kho like 'K1%'".
        /// </summary>
        public string getFilter()
        {
            string strfilter = "1=1";

            // dieu kien catalogy
            if (this.txtMa_nx.Text.Trim().Length > 0)
                strfilter = strfilter + " AND ma_nx LIKE '" + this.txtMa_nx.Text.Trim().Replace("'", "''") + "%'";
            if (this.txtMa_sp.Text.Trim().Length > 0)
                strfilter = strfilter + " AND ma_sp like '" + this.txtMa_sp.Text.Trim().Replace("'", "''") + "%'";
            if (this.txtMa_kho.Text.Trim().Length > 0)
                strfilter = strfilter + " AND ma_kho like '" + this.txtMa_kho.Text.Trim().Replace("'", "''") + "%'";
            if (this.txtMa_px.Text.Trim().Length > 0)
                strfilter = strfilter + " AND ma_px like '" + this.txtMa_px.Text.Trim().Replace("'", "''") + "%'";
            if (this.txtma_dvcs.Text.Trim().Length > 0)
                strfilter = strfilter + " AND ma_dvcs like '" + this.txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";


            //other conds
            GridSearch._GenerateSQLString();
            // _GenerateSQLString runs just before this check so arrStrFilter reflects the grid's
            // current conditions. Only element 0 is used, and only when it is non-empty.
            if (GridSearch.arrStrFilter != null)
            {
                if (GridSearch.arrStrFilter[0] != null && GridSearch.arrStrFilter[0].Length > 0)
                    strfilter = strfilter + " AND " + GridSearch.arrStrFilter[0];
            }
            return strfilter;
        }
        #endregion

        #region EVENTS - VALIDATE CONTROLS AND EXECUTE
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // When focus sits in an autocomplete box, its parent's lost-focus check runs first,
            // and a failed check cancels OK so the pending entry is resolved before filtering.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                
                TextBoxAutoComplete tb = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (tb.ParentControl != null)
                {
                    if (!tb.ParentControl.CheckLostFocus())
                    {
                        return;
                    }
                }
            }
            if (CheckValid())
            {
                string filter = this.getFilter();
                // The order-number prefix is added here rather than in getFilter, so getFilter on
                // its own leaves it out.
                if (!string.IsNullOrEmpty(txtSo_Lsx.Text.ToString().Trim()))
                {
                    filter += " and so_lsx like '" + txtSo_Lsx.Text.ToString().Trim().Replace("'", "''") + "%'";
                }
                
                // dtInfo is rebuilt on every successful OK and holds one row: both dates and the
                // order number, all as strings.
                StartUp.dtInfo = new DataTable("tblInfo");
                StartUp.dtInfo.TableName = "tbInfo";
                StartUp.dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(string)));
                StartUp.dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(string)));
                StartUp.dtInfo.Columns.Add(new DataColumn("so_lsx", typeof(string)));
                // Substring(0, 10) keeps the first ten characters of each date's culture-formatted
                // text, which is meant to drop the time part.
                StartUp.dtInfo.Rows.Add(new object[]{txtNgay_ct1.dValue.Date.ToString().Substring(0,10), txtNgay_ct2.dValue.Date.ToString().Substring(0, 10), txtSo_Lsx.Text.ToString().Trim()});

                // The window closes before the voucher grid is called. cbMau_bc.Value must parse
                // as an int, or int.Parse throws.
                this.Close();
                StartUp.CallGridVoucher(true, txtNgay_ct1.Value, txtNgay_ct2.Value, int.Parse(cbMau_bc.Value.ToString()), filter);
            }
        }
        /// <summary>
        /// Enter on a XamComboEditor is treated as moving to the next control; every other sender
        /// is left to the base class.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// Each check is guarded by valid, so only the first failure shows its message and takes
        /// focus. The checks run in order: start date missing or invalid, end date missing or
        /// invalid, then the range.
        /// </summary>
        private bool CheckValid()
        {

            bool valid = true;
            if (valid && ((txtNgay_ct1.Value == null || txtNgay_ct1.Value.ToString() == "")))
            {
                ExMessageBox.Show(990, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false; txtNgay_ct1.Focus();
            }
            if (valid && ((!txtNgay_ct1.IsValueValid)))
            {
                ExMessageBox.Show(995, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false; txtNgay_ct1.Focus(); txtNgay_ct1.SelectAll();
            }
            if (valid && ((txtNgay_ct2.Value == null || txtNgay_ct2.Value.ToString() == "")))
            {
                ExMessageBox.Show(1005, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false; txtNgay_ct2.Focus();
            }
            if (valid && ((!txtNgay_ct2.IsValueValid)))
            {
                ExMessageBox.Show(1010, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false; txtNgay_ct2.Focus(); txtNgay_ct2.SelectAll();
            }
            // The casts rely on both earlier checks having passed. A start later than the end
            // fails, while equal dates pass.
            if (valid && ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value))
            {
                ExMessageBox.Show(1015, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false; txtNgay_ct1.Focus(); txtNgay_ct1.SelectAll();
            }

            return valid;
        }
        #endregion

        #region Form load
        /// <summary>
        /// A prefilled ma_nx is resolved with SearchInit so its name shows on opening.
        /// </summary>
        private void FrmColsxth2Loc_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
            {
                this.txtMa_nx.SearchInit();
                if (this.txtMa_nx.RowResult != null)
                {
                    this.txtTen_nx.Text = (StartupBase.M_LAN == "V" ? this.txtMa_nx.RowResult["ten_tk"].ToString().Trim() : this.txtMa_nx.RowResult["ten_tk2"].ToString().Trim());
                }
            }
            // getFilter depends on these GridSearch settings, so they must be set before OK is
            // pressed.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_Colsxth2";
            txtNgay_ct1.Focus();
        }
        #endregion

        #region Change search master
        /// <summary>
        /// Each lookup handler clears its label when no row is selected, so a stale name never
        /// stays next to an edited code.
        /// </summary>
        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox _one = sender as AutoCompleteTextBox;
            if (_one.RowResult == null)
            {
                this.txtTen_nx.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN == "V") this.txtTen_nx.Text = _one.RowResult["ten_tk"].ToString(); else this.txtTen_nx.Text = _one.RowResult["ten_tk2"].ToString();
            }
        }
        private void txtMa_sp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox _one = sender as AutoCompleteTextBox;
            if (_one.RowResult == null)
            {
                this.txtTen_sp.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN == "V") this.txtTen_sp.Text = _one.RowResult["ten_vt"].ToString(); else this.txtTen_sp.Text = _one.RowResult["ten_vt2"].ToString();
            }
        }
        private void txtMa_kho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_kho.RowResult == null)
            {
                this.txtTen_kho.Text = "";
            }
            else
            {
                if (StartupBase.M_LAN == "V") this.txtTen_kho.Text = this.txtMa_kho.RowResult["ten_kho"].ToString(); else this.txtTen_kho.Text = this.txtMa_kho.RowResult["ten_kho2"].ToString();
            }
        }
        private void txtSo_Lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtSo_Lsx.RowResult == null)
            {
                this.lblTen_lsx.Text = "";
            }
            else
            {
                // Both branches read dien_giai, so the language setting does not change this
                // label.
                if (StartupBase.M_LAN == "V") this.lblTen_lsx.Text = this.txtSo_Lsx.RowResult["dien_giai"].ToString(); else this.lblTen_lsx.Text = this.txtSo_Lsx.RowResult["dien_giai"].ToString();
            }
        }
        private void txtMa_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_px.RowResult == null)
            {
                this.lblTen_px.Text = "";
            }
            else
            {
                // Vietnamese mode shows ten_px, and any other M_LAN value shows ten_px2.
                if (StartupBase.M_LAN == "V") this.lblTen_px.Text = this.txtMa_px.RowResult["ten_px"].ToString(); else this.lblTen_px.Text = this.txtMa_px.RowResult["ten_px2"].ToString();
            }
        }
        #endregion

    }
}

/*
 * Collects and checks the settings for a period price calculation in a modal filter dialog. On
 * load it fills the names beside the code fields, applies system options that lock or disable
 * fields, and collapses grid rows that the language or lot setting does not use. A lost-focus
 * handler recomputes the period range and defaults the immediate-issue pricing date to the day
 * after the period ends. OK may move the stored M_NGAY_GIA_PX option forward, then checks the
 * period and account; only when every check passes does it set the flag that ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using SmReport;
using Infragistics.Windows.Editors;

namespace Pelmetrodd
{
    public partial class PelmetroddLoc : FormFilter
    {
        #region Constructor
        public PelmetroddLoc()
        {
            InitializeComponent();
           
            this.ActiveMainForm = false;
            
            // Both boxes start from the StartUp defaults, which the user may then change.
            this.txtGiavt.Text = StartUp.M_GIA_VT;
            this.txtAppx.Text =StartUp.M_AP_PX;
        }
        #endregion
        public string Procedure { get; set; }
        /// <summary>
        /// _ngay_ct1 is written by both DateChanged and the OK handler; OK recomputes it, so it
        /// does not depend on a lost-focus event having fired.
        /// </summary>
        DateTime _ngay_ct1;
        DateTime _ngay_ct2;
        /// <summary>
        /// Stays false unless every OK check passes, so closing the dialog any other way makes
        /// ShowDialog return false.
        /// </summary>
        bool bResult = false;
        #region Button Events
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An invalid pricing date stops OK at once, before any option is written or any period
            // check runs.
            if (!this.txtNgay_gia_px.IsValueValid)
            {
                ExMessageBox.Show(1545,"Ngày bắt đầu áp giá phiếu xuất tức thời không hợp lệ!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                this.txtNgay_gia_px.Focus();
            }
            else
            {
                //Cập nhật tham số M_NGAY_GIA_PX
                if (txtNgay_gia_px.Value != null && txtNgay_gia_px.Value != DBNull.Value)
                {
                    // Reads the stored date so that the option is only ever moved later, never
                    // earlier.
                    SqlCommand cmd = new SqlCommand("SELECT value FROM options WHERE name = 'M_NGAY_GIA_PX'");
                    DataSet ds = Sql.ExcuteReader(cmd);
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        object value = ds.Tables[0].Rows[0][0];
                        // When parsing fails, TryParse leaves result at DateTime.MinValue, so any
                        // entered date counts as later and overwrites the stored value.
                        if (DateTime.TryParse(value.ToString(), out DateTime result))
                            value = result;
                        else
                            value = null;
                        // This update runs before the period checks below, so it stays in the
                        // database even if OK then fails validation.
                        if (this.txtNgay_gia_px.dValue > result)
                        {
                            string q = "UPDATE options SET value = @Ngay_px WHERE name = 'M_NGAY_GIA_PX'";
                            cmd = new SqlCommand(q);
                            // The "d" format writes the date as a short-date string in the current
                            // culture.
                            cmd.Parameters.Add("@Ngay_px", SqlDbType.VarChar).Value = this.txtNgay_gia_px.dValue.ToString("d");
                            Sql.ExcuteNonQuery(cmd);
                        }
                    }
                }

                // Expects the DataContext to be a DataTable with at least one row; a null context
                // or an empty table throws here.
                DataTable myds = base.DataContext as DataTable;
                int thang1 = Convert.ToInt32(this.txtPeriod1.Value);
                int nam1 = Convert.ToInt32(this.txtYear1.Value);

                int dk_cl = (int)myds.Rows[0]["dk_cl"];
                int tinh_giatb = (int)myds.Rows[0]["tinh_giatb"];

                string ma_kho = myds.Rows[0]["ma_kho"].ToString().Trim() + "%";
                string ma_vt = myds.Rows[0]["ma_vt"].ToString().Trim() + "%";

                if (thang1 < 1 || thang1 > 12)
                {
                    ExMessageBox.Show(1550,"Kỳ từ 1 đến 12!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                    this.txtPeriod1.Focus();
                }
                else
                {
                    // StartOfPeriod may throw for an unusable year or period; the handler reports
                    // it, focuses the period box and returns without setting bResult.
                    try { _ngay_ct1 = NgayTC.StartOfPeriod(nam1, thang1); }
                    catch (Exception)
                    {
                        ExMessageBox.Show(1565,"Kỳ tính giá không hợp lệ!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                        txtPeriod1.Focus();
                        return;
                    }
                    // A period starting before the date derived from M_ngay_ct0 is refused.
                    if (_ngay_ct1 < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
                    {
                        ExMessageBox.Show(1570, string.Format("Kỳ tính giá không hợp lệ!", NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)),MessageBoxButton.OK,                            MessageBoxImage.Asterisk);
                        this.txtYear1.Focus();
                    }
                    else if (_ngay_ct1 < StartUp.M_NGAY_DONG_SO)
                    {
                        ExMessageBox.Show(1575,"Số liệu đã khóa sổ không thể tính giá!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                        this.txtYear1.Focus();
                    }
                    else if (!this.txtTk_cl_vt.CheckLostFocus())
                    {
                        ExMessageBox.Show(5075, "Tài khoản ngầm định hạch toán chênh lệch giá tồn kho không hợp lệ!",MessageBoxButton.OK,                            MessageBoxImage.Asterisk);
                        this.txtTk_cl_vt.IsFocus = true;
                    }
                    else
                    {
                        // The flag is set before Hide so that the overriding ShowDialog reports
                        // success.
                        this.bResult = true;
                        Hide();
                    }
                }
            }
        }
        #endregion

        #region Method
        public void Success()
        {
            ExMessageBox.Show(1580,"Chương trình đã thực hiện xong!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Hides the base ShowDialog with new, so the success flag is returned only when the call
        /// is made through a PelmetroddLoc reference.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        #endregion
        #region Event 
        private void FrmPelmetroddLoc_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtMa_dvcs.SearchInit();
            // Called directly with a null event so the unit name is filled from the initial code
            // before the user touches the field.
            this.txtMa_dvcs_LostFocus(this.txtMa_dvcs, null);
            this.txtYear1.Focus();
            // Fills the period label and the default pricing date from the starting period and
            // year.
            DateChanged();
            //Nếu áp giá xuất theo đơn giá bình quân kho thì không thể sửa mã kho
            if (StartupBase.SysObj.GetOption("M_GIA_VT").ToString().Equals("1"))
            {
                this.txtMa_kho.IsReadOnly = true;
                this.txtMa_kho.IsTabStop = false;
            }
            //Nếu không cho phép áp giá phiếu xuất tức thời thì hủy edit.
            if (StartupBase.SysObj.GetOption("M_AP_GIA_CK").ToString().Equals("0"))
                this.txtNgay_gia_px.IsEnabled = false;
            //Tính toán kích thước form khi bỏ các trường thông tin không hổ trợ bởi ngôn ngữ
            List<int> lstRows = new List<int>();
            // Sum of the heights of the rows collapsed below; the window is shrunk by this amount
            // at the end.
            int rowlan = 0;
            double dHeight = 0;
            if (StartupBase.M_LAN == "V")
            {
                // In Vietnamese mode the row just below lblGiavt2 is collapsed.
                rowlan = Grid.GetRow(this.lblGiavt2) + 1;
                // lstRows keeps a row from being counted twice when its height is added to
                // dHeight.
                if (!lstRows.Any(x => x == rowlan))
                {
                    lstRows.Add(rowlan);
                    dHeight += grid01.RowDefinitions[rowlan].Height.Value;
                }
                this.grid01.RowDefinitions[rowlan].Height = new GridLength(0);
            }
            else
                this.lblGiavt2.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            //Ẩn Lot khi không dùng
            if (StartUp.M_QL_LOT_CK != "1")
            {
                // Without lot management the lot box is locked, disabled and taken out of the tab
                // order, and its row is collapsed.
                this.txtMa_lot.IsReadOnly = true;
                this.txtMa_lot.IsEnabled = false;
                this.txtMa_lot.IsTabStop = false;
                rowlan = Grid.GetRow(this.txtMa_lot);
                dHeight += grid01.RowDefinitions[rowlan].Height.Value;
                this.grid01.RowDefinitions[rowlan].Height = new GridLength(0);
            }
            // The window shrinks by the collapsed heights so that no blank space is left where the
            // rows were.
            this.Height -= dHeight;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Combo editors get Enter-to-next-field behaviour; every other control falls back to
            // the base rule.
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        /// <summary>
        /// Derives the period start and end from the period and year boxes and shows them in
        /// lblNgay_ct1.
        /// </summary>
        private void DateChanged()
        {
            DataTable myds = base.DataContext as DataTable;
            int thang1 = Convert.ToInt32(this.txtPeriod1.Value);
            int nam1 = Convert.ToInt32(this.txtYear1.Value);
            string ma_kho = myds.Rows[0]["ma_kho"].ToString().Trim() + "%";
            string ma_vt = myds.Rows[0]["ma_vt"].ToString().Trim() + "%";
            // Incomplete input, such as a period of 0 or a year below 1900, leaves the label and
            // the pricing date unchanged.
            if (thang1 > 0 && thang1 <= 12 && nam1 >= 1900)
            {
                try
                {
                    _ngay_ct1 = NgayTC.StartOfPeriod(nam1, thang1);
                    _ngay_ct2 = NgayTC.EndOfPeriod(nam1, thang1);
                    // The default pricing date is the day after the period ends, so with period 3
                    // it falls on the first day after the last day of period 3.
                    this.txtNgay_gia_px.Value = this._ngay_ct2.AddDays(1);
                }
                catch (Exception)
                {
                    // If the period cannot be resolved, the label keeps its previous text.
                    return;
                }
                // Shows the first ten characters of each culture-formatted date, joined with " ->
                // ".
                this.lblNgay_ct1.Text = string.Concat(this._ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10), " -> ", this._ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10));
            }
        }

        /// <summary>
        /// Selecting the whole number on focus lets typing replace it.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtDk_cl_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank entry is replaced by the first character of the input mask, so the field is
            // never left empty.
            MaskedTextBox textBox = sender as MaskedTextBox;
            if (textBox.Text.Trim() == "")
                textBox.Text = textBox.InputMask.Substring(0, 1);
        }

        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox textBox = sender as MaskedTextBox;
            if (textBox.Text.Trim() == "")
                textBox.Text = textBox.InputMask.Substring(0, 1);
        }

        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // When nothing is matched (RowResult is null) the name is cleared; otherwise the
            // Vietnamese column ten_vv or the alternate ten_vv2 is shown, depending on M_LAN. A
            // missing column is only written to debug output. The handlers below for lot, unit,
            // warehouse, item and the two accounts follow the same pattern.
            AutoCompleteTextBox txtChangeName = (AutoCompleteTextBox)sender;
            if (txtChangeName.RowResult == null)
            {
                this.txtTen_vv.Text = "";
            }
            else
            {
                try
                {
                    this.txtTen_vv.Text = StartupBase.M_LAN.Equals("V") ? txtChangeName.RowResult["ten_vv"].ToString() : txtChangeName.RowResult["ten_vv2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void txtMa_lot_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtChangeName = (AutoCompleteTextBox)sender;
            if (txtChangeName.RowResult == null)
            {
                this.txtTen_lot.Text = "";
            }
            else
            {
                try
                {
                    this.txtTen_lot.Text = StartupBase.M_LAN.Equals("V") ? txtChangeName.RowResult["ten_lot"].ToString() : txtChangeName.RowResult["ten_lot2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtChangeName = (AutoCompleteTextBox)sender;
            if (txtChangeName.RowResult == null)
            {
                this.txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    this.txtTen_dvcs.Text = StartupBase.M_LAN.Equals("V") ? txtChangeName.RowResult["ten_dvcs"].ToString() : txtChangeName.RowResult["ten_dvcs2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void txtMa_kho_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtChangeName = (AutoCompleteTextBox)sender;
            if (txtChangeName.RowResult == null)
            {
                this.txtTen_kho.Text = "";
            }
            else
            {
                try
                {
                    this.txtTen_kho.Text = StartupBase.M_LAN.Equals("V") ? txtChangeName.RowResult["ten_kho"].ToString() : txtChangeName.RowResult["ten_kho2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs on the preview of losing keyboard focus, so the name is refreshed before focus
        /// actually leaves the field.
        /// </summary>
        private void txtTk_vt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox txtChangeName = (AutoCompleteTextBox)sender;
            if (txtChangeName.RowResult == null)
            {
                this.txtTen_tk.Text = "";
            }
            else
            {
                try
                {
                    this.txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ? txtChangeName.RowResult["ten_tk"].ToString() : txtChangeName.RowResult["ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtChangeName = (AutoCompleteTextBox)sender;
            if (txtChangeName.RowResult == null)
            {
                this.txtTen_vt.Text = "";
            }
            else
            {

                try
                {
                    this.txtTen_vt.Text = StartupBase.M_LAN.Equals("V") ? txtChangeName.RowResult["ten_vt"].ToString() : txtChangeName.RowResult["ten_vt2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void txtTk_cl_vt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox txtChangeName = (AutoCompleteTextBox)sender;
            if (txtChangeName.RowResult == null)
            {
                this.txtTen_tk_cl.Text = "";
            }
            else
            {
                try
                {
                    // The difference account uses the same ten_tk and ten_tk2 columns as the stock
                    // account, but fills txtTen_tk_cl.
                    this.txtTen_tk_cl.Text = StartupBase.M_LAN.Equals("V") ? txtChangeName.RowResult["ten_tk"].ToString() : txtChangeName.RowResult["ten_tk2"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        private void txtTinh_giatb_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The difference account is enabled only when tinh_giatb is "2" and dk_cl is not "0".
            // For example, "2" with "1" enables it, while "1" with any dk_cl disables it.
            this.txtTk_cl_vt.IsEnabled = this.txtTinh_giatb.Text.Trim() == "2" && this.txtDk_cl.Text.Trim() != "0";
            // txtNh_sc is enabled and disabled together with the difference account.
            this.txtNh_sc.IsEnabled = this.txtTk_cl_vt.IsEnabled;
            if (this.txtTk_cl_vt.IsEnabled)
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Queued at Background priority, so the default M_TK_CL_VT is filled in
                        // after pending higher-priority work, and only if the box is still empty.
                        // When the account is disabled, its text is cleared instead.
                        if (this.txtTk_cl_vt.Text.Trim() == "") this.txtTk_cl_vt.Text = StartUp.M_TK_CL_VT;
                    })
                    , System.Windows.Threading.DispatcherPriority.Background);
            else this.txtTk_cl_vt.Text = "";
        }
        #endregion
    }
}

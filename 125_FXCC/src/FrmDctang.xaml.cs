/*
 * Runs a modal WPF dialog that edits one adjustment record in one of two layouts, chosen by the
 * Tang_giam string. The value "TANG" shows the increase fields, and any other value shows the
 * decrease fields. Form_Loaded reads Tang_giam and Mode to hide the other layout's controls,
 * filter the code lookup and pick the title, so the caller must set both before the dialog loads.
 * Leaving an amount box recomputes dependent values through Tinh_gt_kh_ky, which reads and writes
 * the txtnguyen_gia, txtgt_da_kh, txtgt_cl, txtso_ky and txtgt_kh_ky boxes. On OK, the active
 * layout's date fields are checked before the dialog returns true with IsCancel cleared.
 */
using System;
using System.Windows;
using JalroTra;

namespace FXCC
{
    /// <summary>
    /// Interaction logic for FrmDctang.xaml
    /// </summary>
    public partial class FrmDctang : Form
    {
        #region Members
        /// <summary>
        /// Static, so it holds the resource object of whichever dialog ran Form_Loaded last, and it
        /// stays null until one has loaded.
        /// </summary>
        public static CodeValueBindingObject M_IP_TIEN;        
        /// <summary>
        /// Looked up once in the constructor and flagged in Form_Loaded, so the "IsInEditMode"
        /// resource must exist in the XAML.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;

        #endregion

        #region Constructors
        public FrmDctang()
        {
            this.InitializeComponent();
            // FindResource throws when the key is missing, and the cast throws if the resource has
            // another type.
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
        }

        /// <summary>
        /// Executes when user clicks OK button.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Validation follows the layout choice in Form_Loaded, so only the fields visible in
            // the active layout are required. Each failure shows a message, moves focus and
            // returns without closing.
            switch (Tang_giam)
            {
                case "TANG":
                    // Both null and DBNull.Value count as empty, so a date bound to a database
                    // null is also rejected.
                    if (txtngay_tg.Value == null || txtngay_tg.Value == System.DBNull.Value)
                    {
                        ExMessageBox.Show(40211, StartupBase.SysObj, "Chưa vào ngày tăng!");
                        txtngay_tg.Focus();
                        return;
                    }
                    if (txtngay_kh.Value == null || txtngay_kh.Value == System.DBNull.Value)
                    {
                        ExMessageBox.Show(40221, StartupBase.SysObj, "Chưa vào ngày bắt đầu tính phân bổ!");
                        txtngay_tg.Focus();
                        return;
                    }
                    // Both dates are present, so control falls through to accept the dialog.
                    break;                           
                // Any value other than "TANG", including null, is validated as the decrease
                // layout.
                default:
                    if (txtngay_tg.Value == null || txtngay_tg.Value == System.DBNull.Value)
                    {
                        ExMessageBox.Show(40212, StartupBase.SysObj, "Chưa vào ngày giảm!");
                        txtngay_tg.Focus();
                        return;
                    }
                    // them ngay thoi phan bo
                    if (txtngay_thoi_kh.Value == null || txtngay_thoi_kh.Value == System.DBNull.Value)
                    {
                        ExMessageBox.Show(1254, StartupBase.SysObj, "Chưa vào ngày thôi phân bổ!");
                        txtngay_thoi_kh.Focus();
                        return;
                    }
                    break;
            }

            // IsCancel is cleared before DialogResult is set, because setting DialogResult on a
            // dialog opened with ShowDialog closes it, and the flag must already be false by then.
            this.IsCancel = false;
            this.DialogResult = true;
        }

        /// <summary>
        /// Executes when user clicks No button.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // DialogResult false marks the dialog as refused before the explicit Close.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Gets or sets data edit mode.
        /// </summary>
        public SmDefine.ActionTask Mode { get; set; }

        /// <summary>
        /// Compared only against "TANG", in Form_Loaded and ConfirmGridView_OnOk, so it must be set
        /// before the form loads.
        /// </summary>
        public string Tang_giam { get; set; }

        #endregion

        #region Form OnLoad and OnClosing Events

        /// <summary>
        /// Executes when the form is loaded.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Fetched here rather than in the constructor, and its Text is set from the system
            // option of the same name each time a dialog loads.
            M_IP_TIEN = (CodeValueBindingObject)this.FindResource("M_IP_TIEN");
            M_IP_TIEN.Text = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();


            // Hides the other layout's labels and date controls so only one set of fields shows.
            // The same txtma_giam_cc lookup serves both layouts and is narrowed by its Filter.
            switch (Tang_giam)
            {
                case "TANG":
                    tblMa_giam_cc.Visibility = Visibility.Collapsed;
                    tblngay_giam.Visibility = Visibility.Collapsed;
                    tblghi_chu_giam_nguyen_gia.Visibility = Visibility.Collapsed;
                    tblghi_chu_giam_gt_kh_ky.Visibility = Visibility.Collapsed;
                    tblNgay_thoi_kh.Visibility = Visibility.Collapsed;
                    txtngay_thoi_kh.Visibility = Visibility.Collapsed;
                    // Restricts the lookup to rows with loai_tg_cc equal to 1, while the decrease
                    // branch uses 2.
                    this.txtma_giam_cc.Filter = "loai_tg_cc=1";
                    switch (this.Mode)
                    {
                        case SmDefine.ActionTask.View: this.Title = LorlaNor.SysFunc.Cat_Dau("Xem điều chỉnh tăng");
                            // The title is first set from the text passed through Cat_Dau, then
                            // overwritten with a fixed English title for any M_LAN other than "V".
                            // A Mode outside View, Edit and Add leaves the title untouched.
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") this.Title = "View adjust increasing";
                            break;
                        case SmDefine.ActionTask.Edit: this.Title = LorlaNor.SysFunc.Cat_Dau("Sửa điều chỉnh tăng");
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") this.Title = "Edit adjust increasing";
                            break;
                        case SmDefine.ActionTask.Add: this.Title = LorlaNor.SysFunc.Cat_Dau("Thêm điều chỉnh tăng");
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") this.Title = "Add adjust increasing";
                            break;
                    }

                    break;
                default:
                    tblMa_tang_cc.Visibility = Visibility.Collapsed;
                    tblngay_tang.Visibility = Visibility.Collapsed;
                    tblghi_chu_tang_nguyen_gia.Visibility = Visibility.Collapsed;
                    tblghi_chu_tang_gt_kh_ky.Visibility = Visibility.Collapsed;
                    tblNgay_kh.Visibility = Visibility.Collapsed;
                    txtngay_kh.Visibility = Visibility.Collapsed;
                    this.txtma_giam_cc.Filter = "loai_tg_cc=2";
                    switch (this.Mode)
                    {
                        case SmDefine.ActionTask.View: this.Title = LorlaNor.SysFunc.Cat_Dau("Xem điều chỉnh giảm");
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") this.Title = "View adjust reduce";
                            break;
                        case SmDefine.ActionTask.Edit: this.Title = LorlaNor.SysFunc.Cat_Dau("Sửa điều chỉnh giảm");
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") this.Title = "Edit adjust reduce";
                            break;
                        case SmDefine.ActionTask.Add: this.Title = LorlaNor.SysFunc.Cat_Dau("Thêm điều chỉnh giảm");
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") this.Title = "Add adjust reduce";
                            break;
                    }
                    break;
            }

            // Only View mode makes the form read-only and leaves IsCancel false. Edit and Add both
            // enable editing and start with IsCancel true, which ConfirmGridView_OnOk clears.
            this.FormInEditMode.IsEditMode = !(this.Mode == SmDefine.ActionTask.View);
            this.IsCancel = !(this.Mode == SmDefine.ActionTask.View);

             //Set focus to button OK
            if (this.Mode == SmDefine.ActionTask.View)
            {
                // Keeps the lookup from taking the initial focus in read-only mode.
                txtma_giam_cc.IsFocus = false;
                // Queued at Background priority so the button change and focus run after
                // higher-priority dispatcher work, such as loading and layout, has finished.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.grdOk.ButtonType = JalroTra.ConfirmButtonType.Ok;
                    this.grdOk.pnlButton.btnOk.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        #endregion


        // Autucomplete
        private void txtma_giam_cc_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Fills the name label when the code box loses focus. The label is empty when no
            // lookup row is chosen; otherwise it shows ten_tg_cc when the M_LAN option is "V" and
            // ten_tg_cc2 for any other value.
            tblten_giam_cc.Text = txtma_giam_cc.RowResult == null
                                                                    ? ""
                                                                    : StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V")
                                                                        ? txtma_giam_cc.RowResult["ten_tg_cc"].ToString()
                                                                        : txtma_giam_cc.RowResult["ten_tg_cc2"].ToString();
        }

        //Autocomplete
        private void txtma_nv_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Same pattern as the code lookup, reading ten_nv or ten_nv2 from the chosen row.
            tblten_nv.Text = txtma_nv.RowResult == null
                                                       ? ""
                                                       : StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V")
                                                           ? txtma_nv.RowResult["ten_nv"].ToString()
                                                           : txtma_nv.RowResult["ten_nv2"].ToString();
        }

        /// <summary>
        /// Goi su kien focus cho cac tien
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tien_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void Tien_LostFocus(object sender, RoutedEventArgs e)
        {
            // Recalculates only when the box's value differs from OldValue, so tabbing through
            // without edits leaves the computed fields alone.
            if ((sender as NumericTextBox).OldValue != (sender as NumericTextBox).nValue)
            {
                decimal nguyen_gia = txtnguyen_gia.nValue;
                decimal gt_da_kh = txtgt_da_kh.nValue;
                decimal gt_cl = txtgt_cl.nValue;                
                // A zero txtnguyen_gia keeps whatever txtgt_cl already holds; otherwise txtgt_cl
                // is replaced, for example 1,200 minus 300 gives 900.
                if (nguyen_gia != 0)
                {
                    gt_cl = nguyen_gia - gt_da_kh;
                }
                txtgt_cl.Value = gt_cl;              
                // Runs after txtgt_cl is written, so the per-period value uses the new remainder.
                Tinh_gt_kh_ky();
            }
        }

        /// <summary>
        /// For boxes that do not feed txtgt_cl, only the per-period value is recomputed, under the
        /// same changed-value check.
        /// </summary>
        private void Tien2_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as NumericTextBox).OldValue != (sender as NumericTextBox).nValue)
            {               
                Tinh_gt_kh_ky();
            }
        }
    
        /// <summary>
        /// Divides by the count in txtso_ky, taking the dividend from the M_PP_KH option: "2" uses
        /// txtgt_cl, and any other value uses txtnguyen_gia. With txtnguyen_gia 1,200, txtgt_cl 900
        /// and txtso_ky 12, option "2" gives Round of 900/12 = 75, and any other option gives Round
        /// of 1,200/12 = 100.
        /// </summary>
        private void Tinh_gt_kh_ky()//có thể áp dụng chung cho Tang_cc và Giam_cc             
        {
            decimal nguyen_gia = txtnguyen_gia.nValue;
            decimal gt_cl = txtgt_cl.nValue;
            decimal so_ky = txtso_ky.nValue;
            decimal gt_kh_ky = txtgt_kh_ky.nValue;                        
            // A zero period count skips the division and writes the box's current value back
            // unchanged.
            if (so_ky != 0)
            {
               if (StartupBase.SysObj.GetOption("M_PP_KH").ToString().Equals("2"))

                    gt_kh_ky = LorlaNor.SysFunc.Round(gt_cl / so_ky);                    
                else
                    gt_kh_ky = LorlaNor.SysFunc.Round(nguyen_gia / so_ky);                    
            }
			txtgt_kh_ky.Value = gt_kh_ky;                        
        }

        /// <summary>
        /// Replaces the typed number with the result of StartUp.PadLeftSo_ct each time the box
        /// loses focus. The cast assumes the sender is a TextBox.
        /// </summary>
        private void txtso_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            var temp = sender as System.Windows.Controls.TextBox;
            temp.Text = StartUp.PadLeftSo_ct(temp.Text);
        }
    }
}

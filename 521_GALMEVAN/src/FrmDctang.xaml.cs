/*
 * Dialog for entering one adjustment whose layout and checks depend on whether Tang_giam is
 * exactly "TANG" or any other value. Form_Loaded hides the controls of the branch not in use,
 * filters the txtma_giam_ts lookup and picks a title from Mode and the language code. It then
 * either locks the form for viewing or focuses the first field. Money boxes recompute dependent
 * amounts when they lose focus with a changed value. ConfirmGridView_OnOk checks the required
 * dates for the branch before setting DialogResult true, and the caller must set Mode and
 * Tang_giam before the form loads because Form_Loaded reads both.
 */
using System;
using Infragistics.Windows.Editors;
using LorlaNor;
using SmVoucherLib;
using System.Windows;
using JalroTra;
using SmDefine;
using JalroTra.ControlLib;
using Infragistics.Windows.DataPresenter;

namespace GALMEVAN
{
    /// <summary>
    /// Interaction logic for FrmDctang.xaml
    /// </summary>
    public partial class FrmDctang : Form
    {
        /// <summary>
        /// Static, so each Form_Loaded overwrites it with the latest form's resource, whose Text
        /// then holds the M_IP_TIEN option.
        /// </summary>
        public static CodeValueBindingObject M_IP_TIEN;
        /// <summary>
        /// Fetched in the constructor after InitializeComponent, which must run first so the XAML
        /// resource exists; Form_Loaded sets its IsEditMode so bound controls follow Mode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        public FrmDctang()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
        }
        
        /// <summary>
        /// Checks the required dates for the branch chosen by Tang_giam. At the first missing date
        /// it shows a message, moves focus to that box and returns, so the dialog stays open.
        /// IsCancel is cleared and DialogResult set to true only when every check passes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            switch (Tang_giam)
            {
                case "TANG":
                    // The true branch is empty, so a value that is neither null nor DBNull just
                    // falls through to the next check.
                    if ((txtngay_tg.Value != null) && (txtngay_tg.Value != DBNull.Value))
                    {}
                    else
                    {
                        ExMessageBox.Show(40211, StartupBase.SysObj, "Chưa vào ngày tăng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtngay_tg.Focus();
                        return;
                    }
                    if (txtngay_kh.Value == null || txtngay_kh.Value == DBNull.Value)
                    {
                        ExMessageBox.Show(40221, StartupBase.SysObj, "Chưa vào ngày bắt đầu tính khấu hao!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtngay_kh.Focus();
                        return;
                    }
                    break;
                // Any value other than "TANG", including null, lands here and checks txtngay_tg
                // and txtngay_thoi_kh, the boxes Form_Loaded leaves visible for this branch.
                default:
                    if (txtngay_tg.Value == null || txtngay_tg.Value == DBNull.Value)
                    {
                        ExMessageBox.Show(40212, StartupBase.SysObj, "Chưa vào ngày giảm!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtngay_tg.Focus();
                        return;
                    }
                    if (txtngay_thoi_kh.Value == null || txtngay_thoi_kh.Value == DBNull.Value)
                    {
                        ExMessageBox.Show(1254, StartupBase.SysObj, "Chưa vào ngày thôi khấu hao!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtngay_thoi_kh.Focus();
                        return;
                    }
                    break;
            }
            // This is the only place IsCancel is cleared. Form_Loaded set it true for Add and
            // Edit, so closing by any other path leaves it true.
            IsCancel = false;
            DialogResult = true;
        }

        /// <summary>
        /// Leaves IsCancel as Form_Loaded set it and closes with DialogResult false.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public ActionTask Mode { get; set; }
        /// <summary>
        /// Compared with the exact string "TANG"; every other value selects the second layout and
        /// second set of checks.
        /// </summary>
        public string Tang_giam { get; set; }
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The resource lookup and the option text are refreshed on every load.
            M_IP_TIEN=(CodeValueBindingObject) this.FindResource("M_IP_TIEN");
            M_IP_TIEN.Text = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            // View mode starts with IsCancel false, while Add and Edit start true until OK passes
            // its checks.
            IsCancel = (Mode != ActionTask.View);
            switch (Tang_giam)
            {
                case "TANG":
                    tblMa_giam_ts.Visibility = Visibility.Hidden;
                    tblngay_giam.Visibility = Visibility.Hidden;
                    tblghi_chu_giam_nguyen_gia.Visibility = Visibility.Hidden;
                    tblghi_chu_giam_gt_kh_ky.Visibility = Visibility.Hidden;
                    tblNgay_thoi_kh.Visibility = Visibility.Hidden;
                    txtngay_thoi_kh.Visibility = Visibility.Hidden;
                    // Limits the txtma_giam_ts lookup to rows with loai_tg_ts=1; the other branch
                    // uses 2, so one box serves both kinds.
                    txtma_giam_ts.Filter = "loai_tg_ts=1";
                    switch (Mode)
                    {
                        case ActionTask.View:
                            Title = @"Xem điều chỉnh tăng".Cat_Dau();
                            // The Vietnamese title is kept only when StartUpTrans.M_LAN is "V";
                            // any other code replaces it with the English text.
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") Title = "View adjust increasing";
                            break;
                        case ActionTask.Edit:
                            Title = @"Sửa điều chỉnh tăng".Cat_Dau();
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V")Title = "Edit adjust increasing"; 
                            break;
                        case ActionTask.Add:
                            Title = @"Thêm điều chỉnh tăng".Cat_Dau();
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") Title = "Add adjust increasing"; 
                            break;
                    }
                    break;
                default:
                    tblMa_tang_ts.Visibility = Visibility.Hidden;
                    tblngay_tang.Visibility = Visibility.Hidden;
                    tblghi_chu_tang_nguyen_gia.Visibility = Visibility.Hidden;
                    tblghi_chu_tang_gt_kh_ky.Visibility = Visibility.Hidden;
                    tblNgay_kh.Visibility = Visibility.Hidden;
                    txtngay_kh.Visibility = Visibility.Hidden;
                    txtma_giam_ts.Filter = "loai_tg_ts=2";
                    switch (Mode)
                    {
                        case ActionTask.View:
                            Title = @"Xem điều chỉnh giảm".Cat_Dau();
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") Title = "View adjust reduce";
                            break;
                        case ActionTask.Edit:
                            Title = @"Sửa điều chỉnh giảm".Cat_Dau();
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") Title = "Edit adjust reduce";
                            break;
                        case ActionTask.Add:
                            Title = @"Thêm điều chỉnh giảm".Cat_Dau();
                            if (SmVoucherLib.StartUpTrans.M_LAN != "V") Title = "Add adjust reduce";
                            break;
                    }
                    break;
            }
            // Bound controls become editable for every Mode except View.
            FormInEditMode.IsEditMode = (Mode != ActionTask.View);
            if (Mode == ActionTask.View)
            {
                // Queued at Background priority so the button change and focus run after
                // higher-priority work queued during loading.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = 0;
                    grdOk.pnlButton.btnOk.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background, new object[0]);
            }
            else txtma_giam_ts.IsFocus = true;
            
        }

        private void txtma_giam_ts_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Shows the name from the chosen lookup row: ten_tg_ts when the M_LAN option is "V",
            // otherwise ten_tg_ts2. If no row is chosen, the label is cleared.
            tblten_giam_ts.Text = txtma_giam_ts.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V")? txtma_giam_ts.RowResult["ten_tg_ts"].ToString() : txtma_giam_ts.RowResult["ten_tg_ts2"].ToString());
        }

        private void txtma_nv_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Same pattern for the txtma_nv lookup: ten_nv when M_LAN is "V", otherwise ten_nv2,
            // and an empty label when no row is chosen.
            tblten_nv.Text = txtma_nv.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V")? txtma_nv.RowResult["ten_nv"].ToString() : txtma_nv.RowResult["ten_nv2"].ToString());
        }

        private void Tien_GotFocus(object sender, RoutedEventArgs e)
        {
            // The sender is cast through NumericTextBox, so SelectAll highlights the whole amount
            // for overwriting; any other sender type leaves the variable null.
            XamMaskedEditor Tien_GotFocus = (sender as NumericTextBox);
            Tien_GotFocus.SelectAll();
        }

        private void Tien_LostFocus(object sender, RoutedEventArgs e)
        {
            // Recalculates only when nValue differs from OldValue, so tabbing through without
            // editing leaves the amounts as they are.
            if ((sender as NumericTextBox).OldValue != (sender as NumericTextBox).nValue)
            {
                decimal nguyen_gia = txtnguyen_gia.nValue;
                decimal gt_da_kh = txtgt_da_kh.nValue;
                decimal gt_cl = txtgt_cl.nValue;
                // When nguyen_gia is 0, the current txtgt_cl value is kept. Otherwise it becomes
                // nguyen_gia minus gt_da_kh, e.g. 1000 and 300 give 700, with no check against a
                // negative result.
                if (nguyen_gia != 0)
                {
                    gt_cl = nguyen_gia - gt_da_kh;
                }
                txtgt_cl.Value = gt_cl; 

                // Runs after txtgt_cl is written, so Tinh_gt_kh_ky reads the new remaining value.
                Tinh_gt_kh_ky();
            }
        }

        /// <summary>
        /// Unlike Tien_LostFocus, this leaves txtgt_cl alone and only recomputes the per-period
        /// amount.
        /// </summary>
        private void Tien2_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as NumericTextBox).OldValue != (sender as NumericTextBox).nValue)
            {
                Tinh_gt_kh_ky();
            }
        }

        /// <summary>
        /// Divides by txtso_ky and rounds to 0 decimals with DalnoLio.DataExtensions.Round. If
        /// M_PP_KH is "2" it divides txtgt_cl, otherwise txtnguyen_gia, e.g. 700 and so_ky 3 give
        /// 233.33 before rounding. When so_ky is 0, no division happens and the box keeps its
        /// current value.
        /// </summary>
        private void Tinh_gt_kh_ky()
        {
            decimal nguyen_gia = txtnguyen_gia.nValue;
                decimal gt_cl = txtgt_cl.nValue;
                decimal so_ky = txtso_ky.nValue;
                decimal gt_kh_ky = txtgt_kh_ky.nValue;
                if (so_ky != 0)
                {
                    if (BindingSysObj.GetOption("M_PP_KH").ToString().Equals("2")) gt_kh_ky = DalnoLio.DataExtensions.Round(gt_cl / so_ky, 0);
                    else gt_kh_ky = DalnoLio.DataExtensions.Round(nguyen_gia / so_ky, 0);
                }
                // Written back even when nothing was computed, so a zero so_ky just rewrites the
                // existing value.
                txtgt_kh_ky.Value=gt_kh_ky;
        }

        private void txtso_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox textbox = sender as System.Windows.Controls.TextBox;
            // When the box loses focus, the typed text is replaced with the result of
            // StartUp.PadLeftSo_ct.
            textbox.Text = StartUp.PadLeftSo_ct(textbox.Text);
        }
    }
}

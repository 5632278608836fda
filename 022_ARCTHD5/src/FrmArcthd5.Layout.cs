using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using ArapLib;

namespace ARCTHD5
{
    /// <summary>
    /// The form's own fields, constructor, Loaded and field handlers that no part held, written
    /// from their callers after the same voucher's e-invoice version (093_ARCTHD5HDDT
    /// FrmArcthd5Hddt.xaml.cs / .2.xaml.cs), without its e-invoice parts.
    /// </summary>
    public partial class FrmArcthd5 : FormTrans
    {
        public static int iRow = 0;
        private int iRow_old = 0;
        public DataSet DsVitual;
        private DataSet dsCheckData;
        private DataTable tbltt = null;
        private readonly CodeChecker dsdm = new CodeChecker();

        public static CodeValueBindingObject IsInEditMode;
        CodeValueBindingObject Voucher_Ma_nt0, Voucher_Lan0, IsCheckedSua_tien, IsCheckedSua_HT_Thue, Ty_Gia_ValueChange;

        public FrmArcthd5()
        {
            InitializeComponent();
            ConnectLayoutEvents(mstUpdateLink);
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtMa_nt;
        }

        private void FrmSocthda_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When several vouchers are loaded, the form opens on the last one.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedSua_HT_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_HT_Thue");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");

                // The form's edit flag and the shared resource stay in step both ways.
                Binding binding = new Binding("Value");
                binding.Source = IsInEditMode;
                binding.Mode = BindingMode.TwoWay;
                SetBinding(IsEditModeProperty, binding);

                if (StartupBase.SysObj.GetOption("M_CDKH13").ToString().Trim() != "1")
                    txtSoDuKH.Visibility = tblSoDuKH.Visibility = Visibility.Hidden;

                GrdCt.Lan = StartUpTrans.M_LAN;
                M_LAN = StartUpTrans.M_LAN;
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadData();
                    LoadDataDu13();
                    StartUpTrans.DsTrans.Tables[0].DefaultView.ListChanged += new System.ComponentModel.ListChangedEventHandler(DefaultView_ListChanged);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = false;
                    Voucher_Lan0.Value = M_LAN.Trim().Equals("V");
                }
                TabInfo.SelectedIndex = 0;

                if (BrowseHelper.DrillDownType == "1")
                    lblSo_ct_tt.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void LoadData()
        {
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            if (StartUpTrans.tbStatus.DefaultView.Count == 1)
                txtStatus.IsEnabled = false;
        }

        void DefaultView_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        /// <summary>
        /// The base-currency columns (tien2, gia, thue) show only for a foreign-currency voucher.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            Visibility v = ma_nt == StartUpTrans.M_ma_nt0 ? Visibility.Hidden : Visibility.Visible;
            foreach (string f in new[] { "tien2", "gia", "thue" })
                if (GrdCt.FieldLayouts.Count > 0 && GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == f))
                    GrdCt.FieldLayouts[0].Fields[f].Visibility = v;
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt.Equals(StartUpTrans.M_ma_nt0);
            IsVisibilityFieldsXamDataGridBySua_Tien();
        }

        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }

        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal outdecimal = defaultvalue;
            if (!decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out outdecimal))
                outdecimal = defaultvalue;
            return outdecimal;
        }

        /// <summary>The customer's balance, read in the background after the customer changes.</summary>
        private void LoadDataDu13()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                txtSoDuKH.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, txtMa_kh.Text.Trim(), "1111");
            }));
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow dr_ma_kh = txtMa_kh.RowResult;
            if (dr_ma_kh == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;
            if (sender != null && !txtMa_kh.IsDataChanged) return;

            if (sender != null)
            {
                dr["sua_kh_thue"] = 0;
                dr["is_show_vat"] = 0;
            }
            if (StartUpTrans.M_ong_ba == "0" || string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                txtOng_ba.Text = dr_ma_kh["doi_tac"].ToString();
            // The customer's account becomes the voucher's, when it has one.
            if (!string.IsNullOrEmpty(dr_ma_kh["tk"].ToString().Trim()))
                txtMa_nx.Text = dr_ma_kh["tk"].ToString();
            UpdateVATInfo(dr_ma_kh, sender);
            LoadDataDu13();
            if (dr["sua_kh_thue"].ToString().Trim() == "1")
                txtsua_kh_thue_Checked(null, null);
            else
                txtsua_kh_thue_Unchecked(null, null);
        }

        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            if (!string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
            {
                if (txtMa_nx.RowResult != null)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx"] = txtMa_nx.RowResult["ten_nx"].ToString();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
                }
                // The tax counter-account follows the voucher's account unless it is edited by hand.
                if (!Chksua_tk_thue.IsChecked.Value)
                    txtTk_du_voi_Tk_thue.Text = txtMa_nx.Text;
            }
            LoadDataDu13();
        }

        /// <summary>Takes the series, numbering and form of the chosen book into the header.</summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow qs = txtMa_qs.RowResult;
            if (qs == null) return;
            if (!string.IsNullOrEmpty(qs["so_seri"].ToString())) ph["so_seri"] = qs["so_seri"].ToString().Trim();
            if (!string.IsNullOrEmpty(qs["so_ct1"].ToString())) ph["so_ct1"] = qs["so_ct1"].ToString();
            if (!string.IsNullOrEmpty(qs["so_ct2"].ToString())) ph["so_ct2"] = qs["so_ct2"].ToString();
            if (!string.IsNullOrEmpty(qs["transform"].ToString())) ph["transform"] = qs["transform"].ToString();
        }

        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;
            if (!txtMa_nt.IsDataChanged) return;
            IsVisibilityFieldsXamDataGrid(txtMa_nt.Text.Trim());
            if (txtMa_nt.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    txtTy_gia.Value = 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                }
                else
                    txtTy_gia.Value = StartUp.GetRates(txtMa_nt.Text.Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
            }
            CalculateTyGia();
        }

        /// <summary>
        /// An empty date becomes today; the invoice date follows it when option M_Ngay_lct is "0"
        /// or no invoice date is set yet.
        /// </summary>
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct.Value == DBNull.Value)
                txtNgay_ct.Value = DateTime.Now;
            if (txtNgay_ct.IsFocusWithin) return;
            if (currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Edit || currActionTask == SmDefine.ActionTask.Copy)
                if ((StartUp.M_Ngay_lct.Equals("0") || txtNgay_lhd.dValue == new DateTime()) && txtNgay_ct.dValue != new DateTime())
                    txtNgay_lhd.Value = txtNgay_ct.dValue.Date;
        }

        private void txtNgay_lhd_LostFocus(object sender, RoutedEventArgs e)
        {
            txtNgay_lhd.IsReadOnly = txtNgay_ct.IsReadOnly;
            if (!txtNgay_lhd.IsFocusWithin && IsInEditMode.Value && txtNgay_lhd.Value != null)
                if (txtNgay_ct.Value.ToString() != txtNgay_lhd.Value.ToString())
                    ExMessageBox.Show(990, StartupBase.SysObj, "Ngày lập chứng từ khác với ngày hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}

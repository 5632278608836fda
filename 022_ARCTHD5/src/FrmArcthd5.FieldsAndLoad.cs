using System;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ArapLib;
using JalroTra;
using SmErrorLib;
using SmVoucherLib;

namespace ARCTHD5
{
    // The form's own fields, constructor and field handlers, after the same voucher's HDDT version
    // (093_ARCTHD5HDDT FrmArcthd5Hddt.xaml.cs / .2.xaml.cs) without its e-invoice parts.
    public partial class FrmArcthd5 : FormTrans
    {
        public static int iRow = 0;
        private int iRow_old = 0;
        public DataSet DsVitual;
        private DataSet dsCheckData;
        private CodeChecker dsdm = new CodeChecker();
        private DataTable tbltt = null;
        public static CodeValueBindingObject IsInEditMode;
        CodeValueBindingObject Voucher_Ma_nt0, IsCheckedSua_tien, IsCheckedSua_HT_Thue, Ty_Gia_ValueChange;

        public FrmArcthd5()
        {
            InitializeComponent();
            ConnectLayoutEvents(tblMst_update);
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtMa_nt;
        }

        private void FrmSocthda_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartUp.M_AR_CK = Convert.ToInt16(StartupBase.SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_CK"));
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsCheckedSua_HT_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_HT_Thue");
                Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");

                Binding binding = new Binding("Value");
                binding.Source = IsInEditMode;
                binding.Mode = BindingMode.TwoWay;
                SetBinding(IsEditModeProperty, binding);

                if (StartupBase.SysObj.GetOption("M_CDKH13").ToString().Trim() != "1")
                    txtSoDuKH.Visibility = tblSoDuKH.Visibility = Visibility.Hidden;

                GrdCt.Lan = StartUpTrans.M_LAN;
                M_LAN = StartUpTrans.M_LAN;
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadDataDu13();
                    StartUpTrans.DsTrans.Tables[0].DefaultView.ListChanged += (s, a) =>
                        IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = false;
                }
                TabInfo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            Visibility v = ma_nt == StartUpTrans.M_ma_nt0 ? Visibility.Hidden : Visibility.Visible;
            foreach (string f in new[] { "tien2", "gia", "thue" })
                GrdCt.FieldLayouts[0].Fields[f].Visibility = v;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            this.ChangeLanguage();
            this.UpdateTabHeaderIndex(TabInfo);
        }

        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }

        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal outdecimal = defaultvalue;
            Decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out outdecimal);
            return outdecimal;
        }

        private void LoadDataDu13()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                txtSoDuKH.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, txtMa_kh.Text.ToString().Trim(), "1111");
            }));
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!txtMa_kh.IsDataChanged || !IsInEditMode.Value) return;
            DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow dr_ma_kh = txtMa_kh.RowResult;
            if (dr_ma_kh == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;
            if (sender != null)
            {
                dr["sua_kh_thue"] = 0;
                dr["is_show_vat"] = 0;
            }
            if (!string.IsNullOrEmpty(dr_ma_kh["tk"].ToString().Trim()))
                txtMa_nx.Text = dr_ma_kh["tk"].ToString();
            this.UpdateVATInfo(dr_ma_kh, sender);
            if (sender != null && (string.IsNullOrEmpty(dr_ma_kh["ma_so_thue"].ToString().Trim()) || string.IsNullOrEmpty(dr_ma_kh["dia_chi"].ToString().Trim()) || string.IsNullOrEmpty(dr_ma_kh["ten_kh"].ToString().Trim())))
                ShowFrmKHInfo();
            LoadDataDu13();
            if (dr["sua_kh_thue"].ToString().Trim() == "1")
                this.txtsua_kh_thue_Checked(null, null);
            else
                this.txtsua_kh_thue_Unchecked(null, null);
        }

        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            if (!string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
            {
                if (M_LAN.ToUpper().Equals("V") && txtMa_nx.RowResult != null)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx"] = txtMa_nx.RowResult["ten_nx"].ToString();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
                }
                if (!Chksua_tk_thue.IsChecked.Value)
                    txtTk_du_voi_Tk_thue.Text = txtMa_nx.Text;
            }
            LoadDataDu13();
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode == null || !IsInEditMode.Value) return;
            DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow qs = txtMa_qs.RowResult;
            if (qs == null) return;
            if (!string.IsNullOrEmpty(qs["so_seri"].ToString())) ph["so_seri"] = qs["so_seri"].ToString().Trim();
            if (!string.IsNullOrEmpty(qs["so_ct1"].ToString())) ph["so_ct1"] = qs["so_ct1"].ToString();
            if (!string.IsNullOrEmpty(qs["so_ct2"].ToString())) ph["so_ct2"] = qs["so_ct2"].ToString();
            if (!string.IsNullOrEmpty(qs["transform"].ToString())) ph["transform"] = qs["transform"].ToString();
        }

        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct.Value == DBNull.Value)
                txtNgay_ct.Value = DateTime.Now;
            if (!txtNgay_ct.IsFocusWithin)
                if (currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Edit || currActionTask == SmDefine.ActionTask.Copy)
                {
                    if ((StartUp.M_Ngay_lct.Equals("0") || (txtNgay_lhd.dValue == new DateTime())) && (txtNgay_ct.dValue != new DateTime()))
                        txtNgay_lhd.Value = txtNgay_ct.dValue.Date;
                }
        }

        private void txtNgay_lhd_LostFocus(object sender, RoutedEventArgs e)
        {
            txtNgay_lhd.IsReadOnly = txtNgay_ct.IsReadOnly;
            if (!txtNgay_lhd.IsFocusWithin && IsInEditMode.Value && txtNgay_lhd.Value != null)
            {
                if ((txtNgay_ct.Value).ToString() != (txtNgay_lhd.Value).ToString())
                    ExMessageBox.Show(990, StartupBase.SysObj, "Ngày lập chứng từ khác với ngày hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;
            if (txtMa_nt.IsDataChanged)
            {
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
        }
    }
}

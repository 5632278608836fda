#undef XAML
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
#if !XAML
using System.Windows.Markup;
#endif

// using Britevex.Windows.Core; (names nothing used; no such namespace)
using SmVoucherLib;
using SmErrorLib;
using Britevex.Windows;
using JalroTra;
using LorlaNor;
using LordeVik;
using SmDefine;
using SmWeb;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;

namespace ARCTHD4 {
    public partial class FrmArcthd1 {
        void V_Nhan() {
            txtMa_qs.SearchInit();
            if (txtMa_qs.RowResult == null || !txtMa_qs.CheckLostFocus()) {
                JalroTra.ExMessageBox.Show(4745, "Quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        } else {
            if (GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1) {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"]        = txtMa_qs.RowResult["mau_hd"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"]    = txtMa_qs.RowResult["so_seri"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"]      = txtSo_ct.Text;
            } else {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"]           = string.Empty;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"]       = string.Empty;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"]         = string.Empty;
            }

            if (txtxuly.Text.Trim().Equals("2") && txtghi_chu_hddt.Text.Trim().Length > 126) {
                JalroTra.ExMessageBox.Show(09042020, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabInfo.SelectedItem = tabHDDT;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                    txtghi_chu_hddt.SelectAll();
                    txtghi_chu_hddt.Focus();
                }));
                return;

            }

            decimal t_tt_nt = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out t_tt_nt);
            if (t_tt_nt == 0 &&
                    ExMessageBox.Show(4444, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            /*Hóa đơn tức thời*/
            string[] lstTT = { "0", "1", "8", "9" };
            if (lstTT.Any(x => x == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString())) {
                if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString())) {
                    int row_count = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                    if (row_count > StartUp.M_LIMIT_HDDT_CT) {
                        JalroTra.ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                }
            }

            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

            try {

                DataRowView curView     = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                bool cancel             = false;
                if (!IsSequenceSave){
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete))) {
                        TextBoxAutoComplete txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (txt.ParentControl != null && !txt.ParentControl.CheckLostFocus()) return;
                    }
                    if (GrdCt.Records.Count == 0) {
                        JalroTra.ExMessageBox.Show(820, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                        return;
                    }
                    if (txtMa_qs.RowResult == null)txtMa_qs.SearchInit();
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim())) {
                        JalroTra.ExMessageBox.Show(825, "Chưa có mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_kh.IsFocus = true;
                        cancel = true;
                    } else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim())) {
                        JalroTra.ExMessageBox.Show(830, "Chưa vào tài khoản có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_nx.IsFocus = true;
                        cancel = true;
                    } else if (txtNgay_ct.dValue == default(DateTime)) {
                        JalroTra.ExMessageBox.Show(835, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        cancel = true;
                    } else if (StartUp.M_NGAY_BAT_DAU != null
                                    && (!txtNgay_ct.IsValueValid
                                        || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU
                                        || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)) {
                        JalroTra.ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        cancel = true;
                        txtNgay_ct.Focus();
                    }else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_dt"].ToString().Trim())) {
                        JalroTra.ExMessageBox.Show(840, "Chưa vào tài khoản doanh thu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                        GrdCt.Focus();
                        cancel = true;
                    } else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString())) {
                        JalroTra.ExMessageBox.Show(1240, "Chưa vào quyển c.từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        cancel = true;
                        txtMa_qs.IsFocus = true;
                    } else if (!IsNd51) {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim())) {
                            JalroTra.ExMessageBox.Show(845, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_ct.Focus();
                            txtSo_ct.Text = txtSo_ct.Text.Trim();
                            cancel = true;
                        }
                    } else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim())) {
                        JalroTra.ExMessageBox.Show(845, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtSo_ct.Focus();
                        txtSo_ct.Text = txtSo_ct.Text.Trim();
                        txtMa_qs.SearchInit();
                        if (GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1) {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtMa_qs.RowResult["so_ct"].ToString().Trim().PadLeft(SysO.GetDatabaseFieldLength("so_ct"), ' ');

                        } else {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                        }
                        cancel = true;
                    } else if (StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct_hddt0"].ToString().Trim() == string.Empty
                                    && StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_seri_hddt0"].ToString().Trim() == string.Empty
                                    && StartUpTrans.DsTrans.Tables[0].Rows[iRow]["mau_hddt0"].ToString().Trim() == string.Empty)
                        if (!cancel && !CheckSo_ct(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["transform"].ToString(),
                                                ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct1"], 0),
                                                ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct2"], 0),
                                                txtSo_ct.Text.Trim())) {  // Check số hóa đơn = từ số hóa đơn -> đến số hóa đơn
                            JalroTra.ExMessageBox.Show(775, "Số hóa đơn không thuộc ký hiệu hiện hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            txtMa_qs.SearchInit();
                            if (GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1) {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtMa_qs.RowResult["so_ct"].ToString().Trim().PadLeft(SysO.GetDatabaseFieldLength("so_ct"), ' ');


                            } else {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                            }
                            cancel = true;
                        }
                    if ((StartupBase.SysObj.GetOption("M_SD_HDDT")).ToString() == "1" &&
                          StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString() == "1" &&
                          StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString() != string.Empty &&
                          !cancel) {

                        if (StartUp.NCC_DV_HDDT != "4" && StartUp.NCC_DV_HDDT != "3" && StartUp.NCC_DV_HDDT != "5" && StartUp.NCC_DV_HDDT != "1") {

                            if (!cancel) {

                                DataSet ds = CheckKhHddt(curView["ma_kh"].ToString().Trim());

                                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) {
                                    JalroTra.ExMessageBox.Show(999, "Khách hàng chưa cập nhật khách hàng hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    cancel = true;
                                    txtMa_kh.IsFocus = true;
                                }
                            }
                        }

                        string stt_rec_hdbf = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString();
                        if(!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString()))
                        {


                            string dmuc_m = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString().Substring(1, 3);
                            if (stt_rec_hdbf.ToString().Trim() != string.Empty && !cancel) {

                                if (!cancel && !SysFunc.CheckCusCodeF5(dmuc_m, stt_rec_hdbf, txtMa_kh.Text.Trim()) ) {
                                    JalroTra.ExMessageBox.Show(998, "Chứng từ sử dụng hóa đơn điện tử. Mã khách hàng của hóa đơn phải trùng với chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    cancel = true;
                                    Button_Click(null, null);
                                }
                            }

                        }

                    }
                }

                if (!cancel && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !IsEInvoice && string.IsNullOrEmpty(txtHt_tt.Text.Trim())) {
                    JalroTra.ExMessageBox.Show(2538, "Chưa nhập hình thức thanh toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabInfo.SelectedIndex = 0;
                    txtHt_tt.Text = txtHt_tt.Text.Trim();
                    txtHt_tt.Focus();
                    cancel = true;
                }
                if (!cancel) {
                    if (!GrdCt.Records.Cast<Record>().Any(x => {
                        if (x is DataRecord) {
                            DataRowView dta = (x as DataRecord).DataItem as DataRowView;
                            if (dta != null) {
                                if (!string.IsNullOrEmpty(dta["so_hdb"].ToString().Trim())) return true;
                            }
                        }
                        return false;
                    })) {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_bk"].ToString().Trim()) && !IsEInvoice) {
                            JalroTra.ExMessageBox.Show(6524, "Chưa vào số bảng kê!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedItem = tabItemTTgc;
                            Dispatcher.BeginInvoke(new Action(() => {
                                txtso_bk.Text = txtso_bk.Text.Trim();
                                txtso_bk.Focus();
                            }), DispatcherPriority.Background);
                            cancel = true;
                        } else {
                            if ((txtngay_bk.Value == null || txtngay_bk.Value == DBNull.Value) && !IsEInvoice && (txtngay_bk.Text == null || txtngay_bk.Text == "")) {
                                JalroTra.ExMessageBox.Show(8564, "Chưa vào ngày bảng kê!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedItem = tabItemTTgc;
                                Dispatcher.BeginInvoke(new Action(() => {
                                    txtngay_bk.Focus();
                                }), DispatcherPriority.Background);
                                cancel = true;
                            }
                        }
                    }
                    if ((txtngay_bk.dValue > txtngay_bk.ComputedMaxDate || txtngay_bk.dValue < txtngay_bk.ComputedMinDate || txtngay_bk.dValue == default(DateTime)) &&
                     !cancel && txtngay_bk.Text != null && txtngay_bk.Text != "") {
                        JalroTra.ExMessageBox.Show(8888, "Ngày bảng kê không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedItem = tabItemTTgc;
                        Dispatcher.BeginInvoke(new Action(() => {
                            txtngay_bk.Focus();
                        }), DispatcherPriority.Background);
                        cancel = true;
                    }
                }

                if (!cancel) {
                    if (!LorlaNor.SysFunc.ValidateCmnd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cmnd"].ToString().Trim())) {
                        JalroTra.ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedItem = tabItemTTgc;
                        txtso_cmnd.Text = txtso_cmnd.Text.Trim();
                        txtso_cmnd.Focus();
                        cancel = true;
                    }
                }

                /*Kiểm tra thông tin hàng hóa đặc biệt*/
                if (!checkSpecialGoodsInfo()) return;

                if (!cancel) {
                    UpdateTotalHT();
                    if (!IsSequenceSave) {                       

                        if (txtMa_kh.RowResult == null) txtMa_kh.SearchInit();
                        if (txtMa_kh.RowResult != null
                            && (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim()) // Cập nhật thông tin hóa đơn
                                 || string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim())
                                 || string.IsNullOrEmpty(txtMa_kh.RowResult["ten_kh"].ToString().Trim())
                                 || (curView["sd_hddt_yn"].ToString().Trim() == "1" && string.IsNullOrEmpty(txtMa_kh.RowResult["e_mail_hddt"].ToString().Trim())))) { // Cập nhật thông tin của khách hàng vào chứng từ
                
                            bool bb = false;
                            if (string.IsNullOrEmpty(curView["ma_so_thue"].ToString().Trim())
                                 || string.IsNullOrEmpty(curView["dia_chi"].ToString().Trim())
                                 || string.IsNullOrEmpty(curView["ten_kh_thue"].ToString().Trim())) bb = true;
                
                            if (curView["sd_hddt_yn"].ToString().Trim() == "1" && curView["ma_so_thue_dmkh"].ToString().Trim() != "") {
                                if (curView["e_mail_hddt_dmkh"].ToString().Trim() == "" && curView["e_mail_hddt"].ToString().Trim() == "") {

                                    if (curView["isrecieve_mail"].ToString().Trim() != "1") {

                                        DataSet ds = CheckKhHddt(curView["ma_kh"].ToString().Trim());

                                        if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) {
                                            bb = true;
                                            JalroTra.ExMessageBox.Show(7210, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }



                                    }
                                    else bb = false; //Nếu hộ kinh doanh không cần thông báo mail.
                                }


                            }


                            if (!sua_ma_kh || curView["sua_kh_thue"].ToString().Trim() == "1") bb = false; // Không sửa mã khách hàng nên không vào form bổ sung thông tin khách hàng
                            if (bb) {
                                if (!ShowFrmKHInfo()) return;
                            }
                        }
                        UpdateVAT2Post();

                        if (!LorlaNor.SysFunc.CheckSumMaSoThue(curView["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(curView["ma_so_thue"].ToString().Trim())) {
                            switch (SmVoucherLib.StartUpTrans.M_MST_CHECK.Trim()) {
                                case "0":
                                    break;
                                case "1":
                                    ExMessageBox.Show(855, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
                                case "2":
                                    ExMessageBox.Show(860, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    cancel = true;
                                    break;
                                default:
                                    break;
                            }

                        }
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0) {
                            int iCount = 0;
                            foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView) //Cập nhật lại giá2
                                {
                                if (string.IsNullOrEmpty(dr.Row["tk_dt"].ToString().Trim())) {
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr.Row);
                                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                                } else {
                                    if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) {
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[iCount]["gia2"] = StartUpTrans.DsTrans.Tables[1].DefaultView[iCount]["gia_nt2"];
                                    }
                                    string ma_loai = dr["ma_loai"].ToString().Trim();
                                    if (string.IsNullOrEmpty(dr["ma_thue_i"].ToString().Trim()) && ma_loai != "90") {
                                        JalroTra.ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        cancel = true;
                                        GrdCt.ActiveCell = ((GrdCt.Records[iCount] as DataRecord).Cells["ma_thue_i"]);
                                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                                            GrdCt.Focus();
                                        }));
                                        return;
                                    } else if (!cancel && string.IsNullOrEmpty(dr["tk_thue_i"].ToString().Trim()) && ma_loai != "90") {
                                        JalroTra.ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        cancel = true;
                                        GrdCt.ActiveCell = ((GrdCt.Records[iCount] as DataRecord).Cells["tk_thue_i"]);
                                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                                            GrdCt.Focus();
                                        }));
                                        return;
                                    }
                                    iCount++;
                                }
                            }
                        }

                        object thue_nt = StartUpTrans.DsTrans.Tables[1].Compute("sum(thue_nt)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        object tien2_nt = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        object thue = StartUpTrans.DsTrans.Tables[1].Compute("sum(thue)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        object tien2 = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");

                        decimal thuen2 = Convert.ToDecimal(thue_nt.Equals(DBNull.Value) ? 0 : thue_nt);
                        decimal ttien2_nt = Convert.ToDecimal(tien2_nt.Equals(DBNull.Value) ? 0 : tien2_nt);
                        decimal tthue = Convert.ToDecimal(thue.Equals(DBNull.Value) ? 0 : thue);
                        decimal ttien2 = Convert.ToDecimal(tien2.Equals(DBNull.Value) ? 0 : tien2);

                        if (!cancel) {
                            //Tính lại số tiền quy đổi 2
                            decimal ty_gia = txtTy_gia.nValue;
                            if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()) && GrdCt.Records.Count > 0 && ty_gia != 0 && !Chksua_tien.IsChecked.Value) //So sánh tỷ giá nhập ban đầu so với tỷ giá hiện tại
                                {
                                decimal sumCT = 0;
                                int iD1 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() && b.Field<decimal?>("tien_nt2") == 0 && b.Field<decimal?>("tien2") != 0).ToList().Count;
                                decimal.TryParse(iD1.ToString(), out sumCT);
                                if (sumCT == 0) {
                                    decimal tongThanhTien2 = LorlaNor.SysFunc.Round(ty_gia * ttien2_nt, (int)Convert.ToInt16(StartUpTrans.M_ROUND));
                                    txtt_tien.Value = tongThanhTien2;
                                    decimal dSummTien2 = 0;
                                    decimal? Sumtien2 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien2"));
                                    if (Sumtien2.HasValue) decimal.TryParse(Sumtien2.ToString(), out dSummTien2);
                                    (GrdCt.Records[0] as DataRecord).Cells["tien2"].Value = Convert.ToDecimal((GrdCt.Records[0] as DataRecord).Cells["tien2"].Value) + (tongThanhTien2 - dSummTien2);
                                    UpdateTotalHT();
                                } else if (sumCT < GrdCt.Records.Count) {
                                    decimal tongThanhTien2 = LorlaNor.SysFunc.Round(ty_gia * ttien2_nt, (int)Convert.ToInt16(StartUpTrans.M_ROUND));
                                    txtt_tien.Value = tongThanhTien2;
                                    decimal dSummTien2 = 0;
                                    decimal? Sumtien2 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien2"));
                                    if (Sumtien2.HasValue) decimal.TryParse(Sumtien2.ToString(), out dSummTien2);
                                    for (int iCount = 0; iCount < GrdCt.Records.Count; iCount++) {
                                        DataRecord ctRecordCollapsed = GrdCt.Records[iCount] as DataRecord;
                                        decimal tien2_ct1 = 0;
                                        decimal tien2_ct2 = 0;
                                        decimal.TryParse(ctRecordCollapsed.Cells["tien_nt2"].Value.ToString(), out tien2_ct1);
                                        decimal.TryParse(ctRecordCollapsed.Cells["tien2"].Value.ToString(), out tien2_ct2);
                                        if (tien2_ct1 == 0 && tien2_ct2 != 0) continue;
                                        ctRecordCollapsed.Cells["tien2"].Value = tien2_ct2 + (tongThanhTien2 - dSummTien2);
                                        break;
                                    }
                                    UpdateTotalHT();
                                }
                            }

                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString().Trim()))
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = (StartupBase.SysObj.GetOption("M_MA_DVCS")).ToString();

                        }
                    }

                    DataRowView curPh = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                    if (curPh["ma_so_thue_dmkh"].ToString().Trim() == "")curPh["isrecieve_mail"] = 0;

                    if (txtMa_qs.RowResult == null) {
                        txtMa_qs.SearchInit();
                        DataRow dr = txtMa_qs.RowResult;
                        if (dr != null) {
                            curPh["sd_hddt_yn"] = GetSd_hddt_yn(dr["is_hddt"]);
                        }
                    }

                    if (!cancel) {
                        DataTable dtHd;

                        dtHd = StartUpTrans.DsTrans.Tables[0].Clone();
                        dtHd.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        if (!IsSequenceSave) {
                            dtHd.Rows[0]["status"] = 0;
                        }
                        dtHd.Rows[0]["ten_kh_ph"] = dtHd.Rows[0]["ten_kh"];
                        if (dtHd.Rows[0]["ten_kh_thue"].ToString().Trim() !="")dtHd.Rows[0]["ten_kh"] = dtHd.Rows[0]["ten_kh_thue"];
                        
                        if (!SmVoucherLib.DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtHd, "stt_rec;row_id"))
                        {
                            JalroTra.ExMessageBox.Show(875, "Lưu không thành công, kiểm tra lại dữ liệu!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        DataTable dtCt;
                        dtCt = StartUpTrans.DsTrans.Tables[1].Clone();
                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView) {
                            if (!IsSequenceSave) {
                                dr["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                dr["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                dr["ma_ct"] = StartUpTrans.Ma_ct;
                                if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) {
                                    dr["tien2"] = dr["tien_nt2"];
                                    dr["thue"] = dr["thue_nt"];
                                }
                            }
                            dtCt.Rows.Add(dr.Row.ItemArray);
                        }

                        if (!SmVoucherLib.DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtCt, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())) {
                            JalroTra.ExMessageBox.Show(875, "Lưu không thành công, kiểm tra lại dữ liệu!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        if (!IsSequenceSave) {
                            #region Kiểm tra tỷ giá không hợp lệ

                            if ((!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals("VND")) || (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1")) {
                                decimal ty_gia_hd = 0;
                                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"].ToString(), out ty_gia_hd);
                                if (ty_gia_hd <= 0) {
                                    JalroTra.ExMessageBox.Show(191104, StartupBase.SysObj, "Chưa vào tỷ giá hóa đơn!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                                    TabInfo.SelectedItem = tabHDDT;
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                                        txtTy_gia_hd.SelectAll();
                                        txtTy_gia_hd.Focus();
                                    }));
                                    cancel = true;
                                }
                            }

                            #endregion

                            #region Kiểm tra sự hợp lệ của chứng từ
                            if (!cancel) {
                                dsCheckData = StartUp.CheckData();
                                dsCheckData.Tables[0].AcceptChanges();
                                if (dsCheckData.Tables.Count > 0) {
                                    foreach (DataRowView dr in dsCheckData.Tables[0].DefaultView) {
                                        if (cancel)
                                            break;
                                        string maloi = dr[0].ToString();
                                        switch (maloi) {
                                            case "PH01": //Kiểm tra trung số hóa đơn
                                                if (StartUpTrans.M_trung_so.Equals("1")) {
                                                    if (ExMessageBox.Show(880,
                                                        "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                                                        txtSo_ct.SelectAll();
                                                        txtSo_ct.Focus();
                                                        cancel = true;
                                                    }
                                                } else if (StartUpTrans.M_trung_so.Equals("2")) {
                                                    var so_ct_hd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim();
                                                    ExMessageBox.Show(1102,
                                                        "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + so_ct_hd + "] đã có!",
                                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    cancel = true;
                                                }
                                                break;
                                            case "PH02":
                                                ExMessageBox.Show(890, "Mã nx là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                cancel = true;
                                                txtMa_nx.IsFocus = true;
                                                break;
                                            case "PH03":
                                                ExMessageBox.Show(895, "Tk đ.ứng với tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                cancel = true;
                                                txtTk_du_voi_Tk_thue.IsFocus = true;
                                                break;
                                            case "CT01": // Tk doanh thu là tk tổng hợp
                                                int iIndex = Convert.ToInt16(dr[1]);
                                                ExMessageBox.Show(900, "Tk doanh thu là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                cancel = true;
                                                GrdCt.ActiveCell = (((GrdCt.Records[iIndex]) as DataRecord).Cells["tk_dt"]);
                                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                                                    GrdCt.Focus();
                                                }));
                                                break;
                                            case "CT02":
                                                iIndex = Convert.ToInt16(dr[1]);
                                                ExMessageBox.Show(905, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                cancel = true;
                                                GrdCt.ActiveCell = (((GrdCt.Records[iIndex]) as DataRecord).Cells["tk_thue_i"]);
                                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                                                    GrdCt.Focus();
                                                }));
                                                break;
                                            default:
                                                break;
                                        }
                                        dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                    }
                                }
                            }
                            #endregion

                            if (!cancel && IsNd51) {
                                if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();
                                UpdateNewSoCt(SysO, txtMa_qs.Text);

                                if (currActionTask == ActionTask.Add && txtMa_qs.RowResult != null) {
                                    UpdateNewNgayCt(SysO, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
                                }
                            }
                        }
                    }

                    if (!cancel) {
                        #region Update in background
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        new Thread(new ThreadStart(delegate() {
                            try {
                                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Action(() => {
                                    StartUpTrans.DsUd.Tables[0].AcceptChanges();
                                    StartUpTrans.DsUd.Tables[0].DefaultView.RowFilter = "stt_rec= '" + _stt_rec1 + "'";
                                    if (StartUpTrans.DsUd.Tables[0].DefaultView.Count > 0) {
                                        string _sttrec = StartUpTrans.DsUd.Tables[0].DefaultView[0]["stt_rec"].ToString();
                                        string _tenbang = StartUpTrans.DsUd.Tables[0].DefaultView[0]["ten_bang"].ToString();
                                        SysO.UpdateUserDefined(_tenbang, _sttrec, StartUpTrans.DsUd.Tables[0]);
                                        StartUpTrans.DsUd.Tables[0].DefaultView.RowFilter = string.Empty;
                                    }
                                }));
                            } catch (Exception ex) {
                                ErrorLog.CatchMessage(ex);
                            }
                        })).Start();
                        #endregion
                        
                        #region Sau khi thêm xong
                        if (!IsSequenceSave) {
                            int iRowWanted = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            if (iRow != iRowWanted) {
                                DataRow dri = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                DataRow drj = StartUpTrans.DsTrans.Tables[0].NewRow();
                                drj.ItemArray = dri.ItemArray;
                                if (iRow > iRowWanted)
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drj, iRowWanted);
                                else
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drj, iRowWanted + 1);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(dri);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                iRow = iRowWanted;
                            }
                            IsInEditMode.Value = false;
                            currActionTask = ActionTask.View;
                        }

                        InsertCustInvFromVchr();



                        #endregion
                    }
                }
            } catch (Exception ex) { 
                ErrorLog.CatchMessage(ex);
            }

            LoadButtonPhatHanh(); // Cập nhật tồn hóa đơn.
        }    
        }
    }
}

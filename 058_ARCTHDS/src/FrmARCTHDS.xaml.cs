/*
 * Handles field focus events and the navigation, new, edit and copy actions of a voucher form. The
 * header rows are in DsTrans.Tables[0], the detail lines in Tables[1] and a third table in
 * Tables[2], and all three are linked by stt_rec. Navigation moves the shared row index iRow and
 * calls StartUp.DataFilter. New and copy add rows under a fresh stt_rec from DataProvider.NewTrans
 * and filter all three default views on it. Most handlers then read DefaultView[0] as the current
 * header, so they depend on that filter leaving exactly the intended header visible. Currency and
 * rate handlers end in CalculateTyGia, which recomputes base-currency detail amounts from foreign
 * ones.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmReport;
using SmDefine;
using Microsoft.Win32;
using LorlaNor;
using ArapLib;
using SmErrorLib;
using SmVoucherLib;
using CALMEVIA;
using System.Data.SqlTypes;
using System.Net.NetworkInformation;
using System.Windows.Markup;
using Infragistics.Windows.Controls;
using FrmARCTHDSCopy = ARCTHD4.FrmARCTHD1Copy;

namespace ARCTHDS
{
    public partial class FrmARCTHDS : FormTrans
    {
        #region Event

        /// <summary>
        /// Sự kiện LostFocus của Text ngay_ct
        /// </summary>
        void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty posting date falls back to the current date and time before any other
            // check, so the copy below always has a value to read.
            if (txtNgay_ct.Value == DBNull.Value) txtNgay_ct.Value = DateTime.Now;
            // Acts only once focus has really left the date control, not when it moves to one of
            // its own inner parts.
            if (!txtNgay_ct.IsFocusWithin)
            {
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit || currActionTask == ActionTask.Copy)
                {
                    // The invoice date follows the posting date only while adding, editing or
                    // copying. It does so when M_Ngay_lct is "0" or the invoice date is still
                    // empty. An empty posting date never overwrites it.
                    if ((StartUp.M_Ngay_lct.Equals("0") || txtNgay_lhd.dValue == new DateTime()) && txtNgay_ct.dValue != new DateTime())
                    {                        
                        // Only the date part is copied, so the invoice date carries no time of
                        // day.
                        txtNgay_lhd.Value = txtNgay_ct.dValue.Date;
                    }
                }
            }            
        }

        /// <summary>
        /// Sự kiện LostFocus của Text ngay_lhd
        /// </summary>
        void txtNgay_lhd_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty invoice date takes the posting date's value.
            if (txtNgay_lhd.Value == DBNull.Value) txtNgay_lhd.Value = txtNgay_ct.Value;
            if (!txtNgay_lhd.IsFocusWithin && IsInEditMode.Value)
            {
                // The two values are compared as text, so any difference in their string form
                // triggers the warning. It is only a notice and neither date is changed.
                if (txtNgay_ct.Value.ToString() != txtNgay_lhd.Value.ToString())
                {
                    ExMessageBox.Show(225, StartupBase.SysObj, "Ngày lập chứng từ khác với ngày hạch toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Sự kiện PreviewLostFocus của Text ma_qs
        /// </summary>
        void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            // A series pick is ignored outside edit mode and on e-invoice vouchers, so the header
            // fields below stay as they are.
            if (!IsInEditMode.Value || IsEInvoice) return;

            // Copies series data from the looked-up row into the visible header. so_seri, mau_hddt
            // and so_seri_hddt are always replaced, but so_ct1, so_ct2 and transform are
            // overwritten only when the lookup has a non-empty value.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"] = txtMa_qs.RowResult["so_seri"].ToString().Trim();
            if (!String.IsNullOrEmpty(txtMa_qs.RowResult["so_ct1"].ToString()))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct1"] = txtMa_qs.RowResult["so_ct1"].ToString();
            if (!String.IsNullOrEmpty(txtMa_qs.RowResult["so_ct2"].ToString()))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct2"] = txtMa_qs.RowResult["so_ct2"].ToString();
            if (!String.IsNullOrEmpty(txtMa_qs.RowResult["transform"].ToString()))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["transform"] = txtMa_qs.RowResult["transform"].ToString();
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]);
            // When the series is not an e-invoice series, the e-invoice processing flag and note
            // are cleared.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim().Equals("0"))
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["xu_ly_hddt"] = 0;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["gc_dc_hddt"] = string.Empty;
            }

            // Deferred at Background priority so it runs after the focus change finishes. The
            // invoice rate is cleared, its label refreshed and the detail amounts recomputed.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                IsVisibilityFieldsXamDataGridByMa_NT(txtMa_nt.Text.Trim());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                SetLabelTyGiaHD();
                CalculateTyGia();
            }));

        }

        /// <summary>
        /// Maps the series' is_hddt value to a boxed int: only "1" after trimming gives 1. Null,
        /// DBNull (empty text) or any other value gives 0, so the (int) cast used in the copy
        /// handler always succeeds.
        /// </summary>
        object GetSd_hddt_yn(object is_hddt)
        {
            if (is_hddt == null)
                return 0;
            else if (is_hddt.ToString().Trim() == "1")
                return 1;
            else
                return 0;

        }

        /// <summary>
        /// Su kien PreviewLostFocus cua txtMa_nt
        /// </summary>
        void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Nothing happens until Voucher_Ma_nt0 exists.
            if (Voucher_Ma_nt0 == null) return;
            if (txtMa_nt.IsDataChanged)
            {
                // The rate type is taken from the currency lookup row when there is one.
                if (txtMa_nt.RowResult != null) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                IsVisibilityFieldsXamDataGridByMa_NT(txtMa_nt.Text.Trim());
                if (txtMa_nt.RowResult != null)
                {
                    // The base currency gets a rate of 1. Any other currency gets StartUp.GetRates
                    // for that code and the posting date, without the time.
                    if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        txtTy_gia.Value = 1;
                    }
                    else
                    {
                        txtTy_gia.Value = StartUp.GetRates(txtMa_nt.Text.Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                    }
                }
                // After the rate is set, the header currency is rebound, the invoice rate is
                // cleared and the totals are recomputed with the new rate.
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                SetLabelTyGiaHD();
                CalculateTyGia();
            }
        }

        /// <summary>
        /// Same sequence as the currency PreviewLostFocus handler, but with no rate lookup or label
        /// refresh. It reads RowResult["loai_tg"] directly, so it needs a lookup row to be present.
        /// </summary>
        public void ChangeMaNT()
        {
            if (Voucher_Ma_nt0 == null) return;
            if (txtMa_nt.IsDataChanged)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                IsVisibilityFieldsXamDataGridByMa_NT(txtMa_nt.Text.Trim());
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                CalculateTyGia();
            }
        }

        /// <summary>
        /// Su kien LostFocus cua txtTy_gia
        /// </summary>
        void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            // setTy_gia_hd runs first, even while a voucher is loading. The rest is skipped in
            // Load mode.
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            if (currActionTask == ActionTask.Load) return;
            if (txtTy_gia.Value == DBNull.Value)
            {
                // An emptied rate becomes 0, so the comparison and CalculateTyGia see a number.
                // With a rate of 0, CalculateTyGia leaves the amounts untouched.
                txtTy_gia.Value = 0;
            }

            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                CalculateTyGia();
                // Flipping the flag guarantees a value change on every edited rate, whatever its
                // direction, so anything bound to Ty_Gia_ValueChange is notified.
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
        }

        /// <summary>
        /// Tính Tỷ giá
        /// </summary>
        void CalculateTyGia()
        {
            // The rate is read from the visible header's ty_gia column. ParseDecimal falls back to
            // 0 for unusable values.
            decimal decTyGia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            int intSua_Tien = 0;
            int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out intSua_Tien);

            // A zero rate skips all recalculation, so existing base amounts are kept rather than
            // zeroed.
            if (decTyGia != 0)
            {
                // Recomputes each base column from its foreign-currency column for every visible
                // detail line: amount, price, tax and discount.
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien2", "tien_nt2");
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "gia2", "gia_nt2");
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "thue", "thue_nt");
                UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "ck", "ck_nt");
                // The discount and amount totals go to Tables[0].Rows[iRow], by table index rather
                // than through the view, so iRow must point at the visible header.
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
            }
        }

        /// <summary>
        /// Sets columnname to Round(columnname_nt × header rate, M_ROUND) on each row of the view.
        /// For example, tien_nt2 = 12.345 at a rate of 23000 gives 283935 before rounding. A
        /// foreign value that fails to parse counts as 0. dec_total is a per-row result, not a
        /// running sum.
        /// </summary>
        void UpdateTotal(DataView dtview, string columnname, string columnname_nt)
        {
            decimal dec_total = 0;
            decimal dec_columnname_nt = 0;
            decimal decTyGia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            if (dtview.Count > 0)
            {
                foreach (DataRowView dr in dtview)
                {
                    decimal.TryParse(dr.Row[columnname_nt].ToString(), out dec_columnname_nt);
                    dec_total = SysFunc.Round(dec_columnname_nt * decTyGia, StartUpTrans.M_ROUND);
                    dr.Row[columnname] = dec_total;
                }
            }
        }

        void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // In a base-currency voucher the rate box is skipped. Tab navigation in GrNT is set to
            // Continue and a Return keystroke is sent so focus moves on.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
            }
        }

        #endregion

        #region Event control button
        private void V_Truoc() //mui ten tro ve truoc
        {
            // Stepping back stops at index 1, so this method never moves to row 0.
            if (FrmARCTHDS.iRow > 1)
            {
                FrmARCTHDS.iRow--;
                // DataFilter narrows the views to the chosen header's stt_rec. Only then does
                // DefaultView[0] give that voucher's currency, which sets Voucher_Ma_nt0's text
                // and whether it is the base currency.
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["stt_rec"].ToString());
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }

            // The issue button state is refreshed even when no move happened.
            LoadButtonPhatHanh();
        }

        private void V_Sau() //mui ten di den sau
        {
            // Stops at the last row index.
            if (FrmARCTHDS.iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                FrmARCTHDS.iRow++;
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["stt_rec"].ToString());
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
            LoadButtonPhatHanh();
        }
        private void V_Dau() //mui ten di den dau
        {
            // The first position is index 1 when there are at least two header rows, otherwise
            // index 0.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {
                FrmARCTHDS.iRow = 1;
            }
            else
                FrmARCTHDS.iRow = 0;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["stt_rec"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);

            LoadButtonPhatHanh();
        }

        private void V_Cuoi() // mui ten di den cuoi
        {
            // Jumps to the last header row and then refreshes the views, the currency flag and the
            // buttons in the same order as the other moves.
            FrmARCTHDS.iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["stt_rec"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            LoadButtonPhatHanh();
        }

        private void V_Moi() // button moi
        {
            try
            {
                // The new key comes from DataProvider.NewTrans. The task is set to Add before the
                // key is checked, so it stays Add even when no key is returned and no rows are
                // added.
                string newGuid = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                FormTrans.currActionTask = ActionTask.Add;
                if (!String.IsNullOrEmpty(newGuid))
                {
                    // Snapshots the whole dataset, including all vouchers, before any new row is
                    // added.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow dr = StartUpTrans.DsTrans.Tables[0].NewRow();
                    dr["stt_rec"] = newGuid;
                    dr["ma_ct"] = StartUpTrans.Ma_ct;
                    // The default posting date is the date in the box when CheckValidNgayKs
                    // accepts it, otherwise today.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        dr["ngay_ct"] = txtNgay_ct.dValue.Date; //xac dinh ngay mac dinh theo ky ke toan
                    }
                    else
                    {
                        dr["ngay_ct"] = DateTime.Now.Date;
                    }
                    // With only one header row, the currency and series come from the voucher-type
                    // defaults. Otherwise they come from the row at iRow, whose ma_qs is passed on
                    // to GetDMQS.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1) //Truong hop dau tien

                    {
                        dr["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        dr["ma_qs"] = base.GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        dr["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        dr["ma_qs"] = base.GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    // The currency picked above is overwritten here. With more than one header row
                    // it is taken from the header still visible in the view, and otherwise from
                    // DmctInfo.
                    dr["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() : StartUpTrans.DmctInfo["ma_nt"].ToString();

                    // The rate is 1 for the base currency. Otherwise it is looked up for the new
                    // posting date.
                    if (dr["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                        dr["ty_giaf"] = 1;
                    else
                        dr["ty_giaf"] = StartUp.GetRates(dr["ma_nt"].ToString().Trim(), Convert.ToDateTime(dr["ngay_ct"]).Date);

                    dr["status"] = StartUpTrans.DmctInfo["ma_post"];
                    dr["sl_in"] = 0;
                    dr["xu_ly_hddt"] = 0;
                    dr["isrecieve_mail"] = 0;
                    dr["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                    // so_seri is read from the currently visible header, which works because the
                    // view filter has not yet moved to the new key.
                    dr["so_seri"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                    dr["so_dh"] = string.Empty;
                    dr["so_lo"] = string.Empty;
                    dr["ten_kh"] = "";
                    dr["dia_chi"] = string.Empty;
                    dr["ma_vv"] = string.Empty;
                    dr["tk_ck"] = string.Empty;
                    dr["t_ck_nt"] = 0;
                    dr["t_ck"] = 0;
                    dr["han_tt"] = 0;
                    dr["dien_giai"] = string.Empty;
                    dr["sua_thue"] = 0;
                    dr["sua_tkthue"] = 0;
                    dr["sua_tien"] = 0;
                    dr["sd_hddt_yn"] = 0;
                    dr["tinh_trang_hddt"] = 0;
                    dr["mau_hddt"] = System.DBNull.Value;
                    dr["so_seri_hddt"] = System.DBNull.Value;
                    dr["so_ct_hddt"] = System.DBNull.Value;
                    dr["loai_thue"] = 9;
                    dr["kieu"] = 1;
                    dr["t_tien"] = 0;
                    dr["t_tien_nt"] = 0;
                    dr["t_tien2"] = 0;
                    dr["t_tien_nt2"] = 0;
                    dr["t_tien_sau_ck"] = 0;
                    dr["t_tien_sau_ck_nt"] = 0;
                    dr["t_thue"] = 0;
                    dr["t_thue_nt"] = 0;
                    dr["t_ck"] = 0;
                    dr["t_ck_nt"] = 0;
                    dr["t_tt"] = 0;
                    dr["t_tt_nt"] = 0;
                    txtSoDuKH.Value = 0;

                    // A missing or blank tax code becomes an empty string.
                    if (dr["ma_thue"] == null || dr["ma_thue"] == System.DBNull.Value || dr["ma_thue"].ToString().Trim() == "")
                        dr["ma_thue"] = "";

                    DataRow dr1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    dr1["stt_rec"] = newGuid;
                    // The first detail line is numbered 1 through the system format
                    // M_FORMAT_stt_rec0.
                    dr1["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), 1);
                    dr1["ma_ct"] = StartUpTrans.Ma_ct;
                    dr1["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
                    dr1["tien_nt2"] = 0;
                    dr1["tien2"] = 0;
                    dr1["km_ck"] = 0;
                    dr1["gia_nt2"] = 0;
                    dr1["gia2"] = 0;
                    dr1["so_luong"] = 0;
                    dr1["tl_ck"] = 0;
                    dr1["ck_nt"] = 0;
                    dr1["thue_suati"] = 0;
                    dr1["thue_nt"] = 0;
                    dr1["ck"] = 0;
                    dr1["thue"] = 0;

                    // The third table gets an empty row that carries only the key.
                    DataRow dr2 = StartUpTrans.DsTrans.Tables[2].NewRow();
                    dr2["stt_rec"] = newGuid;
                    // Rows are added first and the three view filters are set afterwards, so
                    // DefaultView[0] now refers to the new header. The filter is built by
                    // inserting the key into the expression text.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(dr1);
                    StartUpTrans.DsTrans.Tables[2].Rows.Add(dr2);
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    // iRow_old keeps the previous position, and iRow points at the new last row.
                    iRow_old = FrmARCTHDS.iRow;
                    FrmARCTHDS.iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;
                    txtSoDuKH.Text = "";
                    TabInfo.SelectedIndex = 0;
                    // Focus moves to the customer code after layout, at Background priority.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
                }
                // Runs whether or not a key was created.
                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                // Exceptions are logged through ErrorLog.CatchMessage and not rethrown, so the
                // form stays open in whatever state it reached.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Sua() // Button Sua
        {
            // IsEdit_ck is true only when the visible header's ma_ct_dc is HDA or HD1. It is
            // computed before the empty-table check.
            IsEdit_ck.Value = (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0 && (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_dc"].ToString().Trim().Equals("HDA") ||
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_dc"].ToString().Trim().Equals("HD1"))) ? true : false;
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(230, StartupBase.SysObj, "Không có dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                FormTrans.currActionTask = ActionTask.Edit;
                // Unlike the new and copy paths, the snapshot here holds only the rows currently
                // visible in each view, copied with ToTable.
                DsVitual = new DataSet();
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable());
                IsInEditMode.Value = true;
                // IsInEInvoice mirrors IsEInvoice.
                IsInEInvoice.Value = IsEInvoice;
                IsVisibilityFieldsXamDataGridBySua_Tien();
                TabInfo.SelectedIndex = 0;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
                LoadButtonPhatHanh();
            }
        }

        private void V_Copy()
        {
            // Copy needs a visible header with a non-empty key.
            if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            FormTrans.currActionTask = ActionTask.Copy;
            // ShowDialog blocks until the copy dialog closes. Its Closed handler builds the copy
            // during closing, so the focus and button updates below run on the new voucher. The
            // task stays Copy even when the dialog was cancelled.
            FrmARCTHDSCopy f0 = new FrmARCTHDSCopy();
            f0.Closed += new EventHandler(_formcopy_Closed);
            f0.ShowDialog();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
            LoadButtonPhatHanh();
        }

        #endregion

        #region Event form copy

        private void _formcopy_Closed(object sender, EventArgs e)
        {
            // Only acts when the dialog reports isCopy.
            if ((sender as FrmARCTHDSCopy).isCopy)
            {
                string newGuid = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!String.IsNullOrEmpty(newGuid))
                {
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
                    DataRow dr = StartUpTrans.DsTrans.Tables[0].NewRow();
                    //Dua thong tin vao dong dau tien sao chep
                    dr.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow].ItemArray;

                    // sd_hddt_yn is cleared only when M_SD_HDDT is "0". Otherwise it keeps the
                    // source voucher's value.
                    if (StartUp.M_SD_HDDT.Equals("0")) dr["sd_hddt_yn"] = 0;
                    dr["tinh_trang_hddt"] = 0;
                    dr["convert_hddt"] = 0;
                    dr["mau_hddt"] = System.DBNull.Value;
                    dr["so_seri_hddt"] = System.DBNull.Value;
                    dr["so_ct_hddt"] = System.DBNull.Value;
                    dr["ma_hddt"] = System.DBNull.Value;
                    dr["ma_tt"] = System.DBNull.Value;
                    dr["ty_gia_hd"] = DBNull.Value;
                    dr["stt_rec"] = newGuid;
                    dr["stt_rec_pt"] = "";
                    dr["so_ct_pt"] = "";
                    dr["ma_ct_pt"] = "";
                    dr["sl_in"] = 0;
                    dr["xu_ly_hddt"] = 0;
                    dr["gc_dc_hddt"] = string.Empty;
                    dr["isrecieve_mail"] = 0;
                    dr["stt_rec_dc"] = System.DBNull.Value;
                    dr["ma_qs_dc"] = System.DBNull.Value;
                    dr["ma_ct_dc"] = System.DBNull.Value;
                    dr["so_ct_dc"] = System.DBNull.Value;
                    dr["ngay_ct_dc"] = System.DBNull.Value;
                    dr["so_seri_dc"] = System.DBNull.Value;
                    // The posting date comes from the copy dialog's ngay_ct.
                    dr["ngay_ct"] = FrmARCTHDSCopy.ngay_ct;
                    dr["status"] = StartUpTrans.DmctInfo["ma_post"];
                    // Status is reset to the voucher-type default, and its name is looked up in
                    // tbStatus. A row with that ma_post must exist, or indexing [0] throws.
                    dr["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"].ToString())[0]["ten_post"];

                    //Set gia tri ngay_ct tu so_ctct
                    if (StartUp.M_Ngay_lct.Trim().Equals("0"))
                    {
                        dr["ngay_lct"] = FrmARCTHDSCopy.ngay_ct;
                    }
                    // The invoice date follows the new posting date only when M_Ngay_lct is "0".
                    // The series is then resolved for that date, with the source series passed on.
                    // When a series is found, a new number comes from GetNewSoct; otherwise the
                    // number is blank.
                    dr["ma_qs"] = base.GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), StartUpTrans.M_User_Id, dr["ma_qs"].ToString().Trim());
                    if (dr["ma_qs"].ToString().Trim() != "")
                        dr["so_ct"] = base.GetNewSoct(StartupBase.SysObj, dr["ma_qs"].ToString());
                    else
                        dr["so_ct"] = "";
                    dr["so_cttmp"] = dr["so_ct"];
                    dr["sl_in"] = 0;
                    // SearchInit refreshes the series lookup before its RowResult is read.
                    txtMa_qs.SearchInit();
                    DataRow drqs = txtMa_qs.RowResult;
                    if ((int)GetSd_hddt_yn(drqs["is_hddt"]) == 1)
                    {
                        dr["mau_hddt"] = drqs["mau_hd"].ToString();
                        dr["so_seri_hddt"] = drqs["so_seri"].ToString();
                        // For an e-invoice series, the invoice number is the voucher number
                        // trimmed and left-padded with spaces to the database length of so_ct.
                        // With a length of 12, "123" becomes nine spaces followed by 123.
                        dr["so_ct_hddt"] = dr["so_ct"].ToString().Trim().PadLeft(FormTrans.SysO.GetDatabaseFieldLength("so_ct"));
                    }
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                    //copy data vao table dtl
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // The view filter still points at the source voucher at this point, so
                        // DefaultView[0] gives the source key. The new header has a different key
                        // and is not in the view. Each matching detail line is cloned under the
                        // new key.
                        DataRow[] row = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        foreach (DataRow item in row)
                        {
                            DataRow drdtl = StartUpTrans.DsTrans.Tables[1].NewRow();
                            drdtl.ItemArray = item.ItemArray;
                            drdtl["stt_rec"] = newGuid;
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(drdtl);
                        }

                    }
                    // code syvario dieu kien filter cho datasource
                    iRow_old = FrmARCTHDS.iRow;

                    // iRow_old keeps the source position, and iRow moves to the new last header
                    // row.
                    FrmARCTHDS.iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    // The filters switch to the new key only after the details are cloned. Setting
                    // them earlier would make the detail query use the new, empty key.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    // Rows in the third table are not copied. The new voucher gets one row there
                    // that carries only the key.
                    DataRow drSerials = StartUpTrans.DsTrans.Tables[2].NewRow();
                    drSerials["stt_rec"] = newGuid;
                    StartUpTrans.DsTrans.Tables[2].Rows.Add(drSerials);
                    IsInEditMode.Value = true;
                    // Grid column visibility follows the copied header's currency.
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
                }
            }
        }

        #endregion
    }
}

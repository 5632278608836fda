/*
 * Works on the voucher held in StartUpTrans.DsTrans, where Tables[0] holds the master rows and
 * Tables[1] the detail rows, and the static iRow selects the current master row. Button_Click,
 * which F5 also triggers, copies a source invoice picked in FrmARCTHDSHd into the current
 * voucher's detail rows and stamps the link fields on the master. Other handlers recompute line
 * tax, totals, the payment-term fields and the receive-mail flag. Issuing goes through
 * btnPhatHanh_Click: it loads dsPhatHanh, configures FA11Einvoice.EInfo, calls PreData (which
 * reads dsPhatHanh) and then hands off to CALMEVIA.ProcessEI.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SmErrorLib;
using SmVoucherLib;
using LorlaNor;
using FA11Einvoice;
using Infragistics.Windows.Editors;
using SmReport;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using CALMEVIA;
using JalroTra;

namespace ARCTHDS
{
    public partial class FrmARCTHDS : SmVoucherLib.FormTrans
    {
        #region Other

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is copied outside edit mode. The dialog is seeded with the customer code
            // typed on the form.
            if (IsInEditMode.Value)
            {
                try
                {
                    FrmARCTHDSHd frm = new FrmARCTHDSHd(this.txtMa_kh.Text.Trim());
                    frm.ShowDialog();
                    // The header values below come from the first row of the dialog's master view.
                    // If that view is empty, the indexing throws and the exception is caught at
                    // the end of this method.
                    if (frm.isOk)
                    {
                        object ngay_ct, so_ct, so_seri, ma_qs, srr;
                        ngay_ct = frm.dsHdm.Tables[0].DefaultView[0]["ngay_ct"];
                        so_ct = frm.dsHdm.Tables[0].DefaultView[0]["so_ct"];
                        so_seri = frm.dsHdm.Tables[0].DefaultView[0]["so_seri"];
                        ma_qs = frm.dsHdm.Tables[0].DefaultView[0]["ma_qs"];
                        srr = frm.dsHdm.Tables[0].DefaultView[0]["stt_rec"];
                        frm.dsHdm.Tables[1].DefaultView.RowFilter = "";
                        // The seed "1 =1 " is never empty, so " and " is always appended. For
                        // example, srr "A1" gives the filter "1 =1  and stt_rec = 'A1'", which
                        // limits the dialog's detail view to the chosen invoice's lines.
                        string fApDungMaTaiKhoan = "1 =1 ";
                        fApDungMaTaiKhoan += string.Format("{0} {1} = '{2}'", (fApDungMaTaiKhoan == "" ? "" : " and "), "stt_rec", srr);
                        frm.dsHdm.Tables[1].DefaultView.RowFilter += fApDungMaTaiKhoan;

                        //Cập nhập lại dataset của form chính
                        (from r in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                         where r["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].Rows[ARCTHDS.FrmARCTHDS.iRow]["stt_rec"].ToString().Trim()
                         select r).ToList().ForEach(r => r.Delete());
                        //Thêm chi tiết
                        foreach (DataRowView r2 in frm.dsHdm.Tables[1].DefaultView)
                        {
                            // The current master's existing detail rows were deleted just above,
                            // so every line of the picked invoice becomes a fresh row here.
                            // Optional columns are copied only when the source table has them;
                            // otherwise the new row keeps its defaults.
                            DataRowView rApTatCa = StartUpTrans.DsTrans.Tables[1].DefaultView.AddNew();
                            rApTatCa["ten_vt"] = r2["ten_vt"];
                            rApTatCa["dvt"] = r2["dvt"];
                            if (frm.dsHdm.Tables[1].Columns.Contains("so_luong")) rApTatCa["so_luong"] = r2["so_luong"];
                            if (frm.dsHdm.Tables[1].Columns.Contains("gia_nt2")) rApTatCa["gia_nt2"] = r2["gia_nt2"];
                            if (frm.dsHdm.Tables[1].Columns.Contains("gia2")) rApTatCa["gia2"] = r2["gia2"];
                            if (frm.dsHdm.Tables[1].Columns.Contains("tien_nt2")) rApTatCa["tien_nt2"] = r2["tien_nt2"];
                            if (frm.dsHdm.Tables[1].Columns.Contains("tien2")) rApTatCa["tien2"] = r2["tien2"];
                            if (frm.dsHdm.Tables[1].Columns.Contains("ck_nt")) rApTatCa["ck_nt"] = r2["ck_nt"];
                            if (frm.dsHdm.Tables[1].Columns.Contains("ck")) rApTatCa["ck"] = r2["ck"];
                            if (frm.dsHdm.Tables[1].Columns.Contains("km_ck")) rApTatCa["km_ck"] = r2["km_ck"];

                            // The flags depend only on the source ma_ct. IsKm_ck is true only for
                            // HDA, and IsEdit_ck is true for HDA or HD1.
                            IsKm_ck.Value = (frm.dsHdm.Tables[0].DefaultView[0]["ma_ct"].ToString().Equals("HDA") ? true : false);
                            IsEdit_ck.Value = (frm.dsHdm.Tables[0].DefaultView[0]["ma_ct"].ToString().Equals("HDA") || frm.dsHdm.Tables[0].DefaultView[0]["ma_ct"].ToString().Equals("HD1")) ? true : false;
                            // The currency and rate fields are written to the voucher header
                            // before ChangeMaNT runs. These fields are rewritten with the same
                            // values for each copied line.
                            if (frm.dsHdm.Tables[0].Columns.Contains("ma_nt")) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"] = frm.dsHdm.Tables[0].DefaultView[0]["ma_nt"];
                            if (frm.dsHdm.Tables[0].Columns.Contains("ty_gia")) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = frm.dsHdm.Tables[0].DefaultView[0]["ty_gia"];
                            if (frm.dsHdm.Tables[0].Columns.Contains("ty_giaf")) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"] = frm.dsHdm.Tables[0].DefaultView[0]["ty_giaf"];
                            if (frm.dsHdm.Tables[0].Columns.Contains("loai_tg")) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = frm.dsHdm.Tables[0].DefaultView[0]["loai_tg"];
                            ChangeMaNT();

                            // For HDA, HD3, HD7, HD8 and PXF, tax is read per line from CT70 by
                            // stt_rec and stt_rec0, and the tax code and rate come from the source
                            // header. For any other code, they come from the source line itself.
                            switch (frm.dsHdm.Tables[0].DefaultView[0]["ma_ct"].ToString())
                            {
                                case "HDA":
                                case "HD3":
                                case "HD7":
                                case "HD8":
                                case "PXF":
                                    bool is_nt = false;
                                    // is_nt is true when the form's currency differs from the base
                                    // currency M_ma_nt0. In that case thue_nt takes CT70's thue_nt
                                    // column. In both branches, thue takes CT70's thue column,
                                    // because false is passed either way.
                                    if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0)) is_nt = true;
                                    rApTatCa["thue_nt"] = GetThueDetail(srr.ToString(), r2["stt_rec0"].ToString(), is_nt);
                                    if (is_nt)
                                        rApTatCa["thue"] = GetThueDetail(srr.ToString(), r2["stt_rec0"].ToString(), false);
                                    else rApTatCa["thue"] = GetThueDetail(srr.ToString(), r2["stt_rec0"].ToString(), is_nt);
                                    if (frm.dsHdm.Tables[0].Columns.Contains("ma_thue")) rApTatCa["ma_thue_i"] = frm.dsHdm.Tables[0].DefaultView[0]["ma_thue"];
                                    if (frm.dsHdm.Tables[0].Columns.Contains("thue_suat")) rApTatCa["thue_suati"] = frm.dsHdm.Tables[0].DefaultView[0]["thue_suat"];

                                    // Lines whose km_ck is "1" or "2" carry no tax: both tax
                                    // amounts become 0 and the tax code and rate are cleared.
                                    if (r2["km_ck"].ToString().Equals("1") || r2["km_ck"].ToString().Equals("2"))
                                    {
                                        rApTatCa["thue_nt"] = 0;
                                        rApTatCa["thue"] = 0;
                                        rApTatCa["ma_thue_i"] = DBNull.Value;
                                        rApTatCa["thue_suati"] = DBNull.Value;
                                    }
                                    break;
                                default:
                                    if (frm.dsHdm.Tables[1].Columns.Contains("thue_nt")) rApTatCa["thue_nt"] = r2["thue_nt"];
                                    if (frm.dsHdm.Tables[1].Columns.Contains("thue")) rApTatCa["thue"] = r2["thue"];
                                    if (frm.dsHdm.Tables[1].Columns.Contains("ma_thue_i")) rApTatCa["ma_thue_i"] = r2["ma_thue_i"];
                                    if (frm.dsHdm.Tables[1].Columns.Contains("thue_suati")) rApTatCa["thue_suati"] = r2["thue_suati"];
                                    break;
                            }
                            // Each new line is keyed to the current master's stt_rec, so the
                            // delete-by-stt_rec step will replace these lines if another invoice
                            // is picked later.
                            rApTatCa["stt_rec"] = StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["stt_rec"].ToString();
                            rApTatCa.EndEdit();
                        }
                        //cập nhập giá trị liên kết của form chính
                        foreach (DataRowView r in StartUpTrans.DsTrans.Tables[0].DefaultView)
                        {
                            // The link date, serial, number and book are set on every master row
                            // in the view, not only on iRow.
                            r["ngay_ct_dc"] = ngay_ct;
                            r["so_seri_dc"] = so_seri;
                            r["so_ct_dc"] = so_ct.ToString().Trim();
                            r["ma_qs_dc"] = ma_qs;
                        }
                        StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["stt_rec_dc"] = srr;
                        StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["ma_ct_dc"] = frm.txtMaCt.Text.Trim();
                        // AcceptChanges drops the deleted detail rows for good and marks the added
                        // rows as unchanged. Any later edits are therefore measured from this
                        // copied state.
                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        // This runs after AcceptChanges, so the loai_thue change stays pending.
                        // HDA, HD3 and HD1 map to 1, PXF maps to 2, and any other ma_ct_dc leaves
                        // loai_thue as it was.
                        switch (StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["ma_ct_dc"].ToString().Trim())
                        {
                            case "HDA":
                            case "HD3":
                            case "HD1":
                                StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["loai_thue"] = 1;
                                break;
                            case "PXF":
                                StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHDS.iRow]["loai_thue"] = 2;
                                break;
                        }
                        Sum_all();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed. Rows already changed before the
                    // failure stay changed in DsTrans.
                    ErrorLog.CatchMessage(ex);
                }
            }
            bool einvoice = this.IsEInvoice;
        }

        /// <summary>
        /// Reads the CT70 line matching stt_rec and stt_rec0 and returns its thue_nt when is_nt is
        /// true, otherwise its thue. When no row matches, it returns 0.
        /// </summary>
        private decimal GetThueDetail(string stt_rec, string stt_rec0, bool is_nt)
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM CT70 WHERE stt_rec = @stt_rec AND stt_rec0 = @stt_rec0");
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = stt_rec;
            cmd.Parameters.Add("@stt_rec0", SqlDbType.Char).Value = stt_rec0;
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count > 0)
                if (is_nt)
                    return (decimal)ds.Tables[0].Rows[0]["thue_nt"];
                else
                    return (decimal)ds.Tables[0].Rows[0]["thue"];
            else
                return 0;
        }

        /// <summary>
        /// Sums columnname over rows that are not deleted. A row counts when its ma_km is blank, or
        /// when its matkhachhang equals the header's ma_kh. For example, the rows ("",100),
        /// ("K",same customer,50) and ("K",other customer,30) give 150. An empty set sums to 0.
        /// </summary>
        private decimal SumFunction(System.Data.DataTable datatable, string columnname, int km = 0)
        {
            decimal sum = 0;
            DataRowView rPh = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var variableSum = (from x in datatable.AsEnumerable()
                               where x.RowState != System.Data.DataRowState.Deleted
                               where (x["ma_km"].ToString().Trim() == "" || x["ma_km"].ToString().Trim() == null) || ((x["ma_km"].ToString().Trim() != "" && x["ma_km"].ToString().Trim() != null) && x["matkhachhang"].ToString().Trim() == rPh["ma_kh"].ToString().Trim())
                               select (decimal?)x[columnname]).Sum();
            if (variableSum != null)
                sum = ParseDecimal(variableSum, 0);
            return sum;
        }

        #endregion

        #region Event ValypText
        private void txtHan_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtHan_tt.IsFocusWithin)
            {
            }
        }
        #endregion
        #region PreviewLostFocus
        private void txtma_thck_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Only acts in edit mode and when the lookup resolved a row.
            if (!IsEditMode) return;
            if (this.txtma_thck.RowResult != null)
            {
                // The due term is taken from the lookup only when the field is empty or zero, so a
                // term the user already typed is kept.
                if (txtHan_tt.Value == DBNull.Value || txtHan_tt.nValue == 0)
                {
                    this.txtHan_tt.Value = txtma_thck.RowResult["han_tt"];
                }
                // ma_tt is derived from the typed payment code through GetMaHTTT, and ht_tt is
                // copied from the lookup row.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_tt"] = LorlaNor.SysFunc.GetMaHTTT(txtma_thck.Text.Trim());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ht_tt"] = this.txtma_thck.RowResult["ht_tt"];
            }

        }
        #endregion
        #region UpdateTongTT
        /// <summary>
        /// Sets t_tt to t_thue plus t_tien_sau_ck, with blank values parsed as 0. For example, 10
        /// and 100 give 110. The inputs are read from the first row of the master view, and the
        /// result is written to Rows[iRow].
        /// </summary>
        private void UpdateTongTT()
        {

            decimal t_thue = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"], 0);
            decimal t_tien_sau_ck = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"], 0);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = t_thue + t_tien_sau_ck;

        }

        /// <summary>
        /// Does the same in foreign currency for t_tt_nt. When manual tax editing is checked,
        /// t_thue is also re-derived from t_thue_nt times the rate and rounded to M_ROUND. For
        /// example, 5 at a rate of 23000 gives 115000.
        /// </summary>
        private void UpdateTongTT_NT()
        {

            decimal t_thue_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"], 0);
            decimal t_tien_sau_ck_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"], 0);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = t_thue_nt + t_tien_sau_ck_nt;
           
            if (Chksua_thue.IsChecked == true)
            {
                decimal ty_gia_gd = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ty_gia"], 0);
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = LorlaNor.SysFunc.Round(t_thue_nt * ty_gia_gd, StartUpTrans.M_ROUND);
            }
        }

        #endregion



        private bool GrdHd_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // Always reports success.
            return true;
        }

        private void Chkthue_ck0_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Chksua_tk_thue_Click(object sender, RoutedEventArgs e)
        {
        }


        private void txtLoaiThue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void txtLoaiThue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void GrdCt_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {
        }

        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            this.txtHt_tt.SelectionStart = 0;
            this.txtHan_tt.SelectionLength = 0;
        }

        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only when the base currency code does not contain "VND" and the voucher's currency
            // equals the base currency does this switch to the e-invoice tab.
            if (!SmVoucherLib.StartUpTrans.M_ma_nt0.Contains("VND") && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == SmVoucherLib.StartUpTrans.M_ma_nt0)
            {
                TabInfo.SelectedItem = tabHDDT;
                // Focus is queued at Background priority, so it runs after the dispatcher has
                // processed the tab switch.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                              new Action(delegate()
                                  {
                                      txtTy_gia_hd.SelectAll();
                                      txtTy_gia_hd.Focus();
                                  }));
            }
        }


        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F5))
            {
                // Button_Click ignores its arguments, so passing nulls is fine here.
                Button_Click(null, null);
            }
            //Xoá chứng từ
            else if (Keyboard.IsKeyDown(Key.F3) &&
                     (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                )
            {
                // Ctrl+F3 calls UpdateQlHD(3) and ignores its result.
                UpdateQlHD(3);
            }
            //F8	: Hủy HDDT
            else if (Keyboard.IsKeyDown(Key.F8) &&
             (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            )
            {
                // The key is captured before the master row is removed, because it is needed
                // afterwards to find that row's detail lines.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());

                    // Rows.RemoveAt and Rows.Remove drop the rows without marking them Deleted, so
                    // no pending deletion is left in DsTrans.
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        DataRow[] foundRow1 = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");

                        foreach (var oRecord in foundRow1)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(oRecord);
                        }
                    }

                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        this.txtNgay_ct.Text = "";
                        // iRow is stepped back when it now points past the end. For example, with
                        // 3 rows and iRow 2, removing that row leaves 2 rows, so iRow becomes 1.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }                    
                }
            }
            // Runs after every key press, whichever branch was taken.
            LoadButtonPhatHanh();
        }

        private void ChkIsRecieve_Mail_Click(object sender, RoutedEventArgs e)
        {
            bool status = bool.Parse(ChkIsRecieve_Mail.IsChecked.ToString());

            // When isReleased reports a nonzero value for this HDS voucher, the click is undone:
            // the checkbox is reset from ph68's stored flag and a warning is shown.
            if (SmVoucherLib.FormTrans.isReleased("HDS", SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                SqlCommand cmd = new SqlCommand("SELECT isrecieve_mail FROM ph68 WHERE stt_rec = @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                ChkIsRecieve_Mail.IsChecked = int.Parse(SmVoucherLib.StartUpTrans.SysObj.ExcuteScalar(cmd).ToString()).Equals(1) ? true : false;

                ExMessageBox.Show(-1579, SmVoucherLib.FormTrans.SysO, "Hóa đơn đang được phát hành không thể sửa!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // After refreshData, a nonzero txtstatus marks the form as an e-invoice and
                // reloads the stored flag instead of saving the click.
                this.refreshData();
                if (int.Parse(this.txtstatus.Text) != 0)
                {
                    this.IsEInvoice = true;
                    SqlCommand cmd = new SqlCommand("SELECT isrecieve_mail FROM ph68 WHERE stt_rec = @stt_rec");
                    cmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    ChkIsRecieve_Mail.IsChecked = int.Parse(SmVoucherLib.StartUpTrans.SysObj.ExcuteScalar(cmd).ToString()).Equals(1) ? true : false;
                }
                else
                {
                    // Otherwise the clicked state is kept and saved through Update_RecieveMail,
                    // with flag 1 for checked and 0 for unchecked.
                    this.ChkIsRecieve_Mail.IsChecked = status;
                    int flag = 0;
                    if (ChkIsRecieve_Mail.IsChecked.Value == true) flag = 1;
                    string query = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @flag";
                    SqlCommand cm = new SqlCommand(query);
                    cm.Parameters.Add("@ma_ct", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim();
                    cm.Parameters.Add("@stt_rec", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    cm.Parameters.Add("@flag", SqlDbType.Int).Value = flag;
                    SmVoucherLib.StartUpTrans.SysObj.ExcuteNonQuery(cm);
                }
            }
        }

        private void txtMa_qs_hd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        #region Thue
        private void ChkSua_thue_Click(object sender, RoutedEventArgs e)
        {
            if (Chksua_thue.IsChecked == true)
            {
                // Checking manual tax moves the cursor to the foreign-currency tax total.
                this.txtT_thue_nt.Focus();
            }
        }

        private void Chksua_thue_Checked_1(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_Thue.Value = true;
        }

        /// <summary>
        /// Unchecking manual tax recomputes each visible detail line's tax from amounts. Lines are
        /// skipped when tien_nt2 is empty or the rate is null. Totals are recalculated once at the
        /// end.
        /// </summary>
        private void Chksua_thue_Unchecked_1(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_Thue.Value = false;
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                System.Data.DataRowView rApTatCa = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                if (this.txtTy_gia.Value != null && !string.IsNullOrEmpty(rApTatCa["tien_nt2"].ToString()) )
                {
                    decimal ty_gia_gd, tien_nt0;

                    decimal tien = 0;
                    decimal tien_nt = 0;
                    decimal ck = 0;
                    decimal ck_nt = 0;
                    decimal thue = 0;

                    decimal thue_nt = 0;
                    decimal thue_suat = 0;

                    tien_nt0 = ParseDecimal(rApTatCa["tien_nt2"].ToString(), 0);
                    ty_gia_gd = this.txtTy_gia.nValue;
                    thue_suat = ParseDecimal(rApTatCa["thue_suati"].ToString(), 0);
                    // tien is tien_nt2 times the rate, rounded to M_ROUND. For example, 100 at
                    // 23000 gives 2300000.
                    tien = LorlaNor.SysFunc.Round(ty_gia_gd * tien_nt0, (int)Convert.ToInt16(StartUpTrans.M_ROUND));
                    ck = ParseDecimal(rApTatCa["ck"].ToString(), 0);
                    // tien2 and ck are written back only when manual amount editing is off or the
                    // currency is the base currency, and only when they are positive. The tax
                    // below always uses the recomputed tien, even when tien2 is left unchanged.
                    if(this.Chksua_tien.IsChecked.Value == false || this.txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        if (tien > 0)
                        {
                            rApTatCa["tien2"] = LorlaNor.SysFunc.Round(tien, StartUpTrans.M_ROUND);
                        }
                        if (ck > 0)
                        {
                            rApTatCa["ck"] = LorlaNor.SysFunc.Round(ck, StartUpTrans.M_ROUND);
                        }
                    }

                    decimal km_ck = ParseDecimal(rApTatCa["km_ck"].ToString(), 0);
                    // The home-currency tax uses tien and ck and is rounded to M_ROUND. The
                    // foreign tax below uses tien_nt2 and ck_nt and is rounded to M_ROUND_NT. Both
                    // use the same rate, the Chkthue_ck0 state and km_ck.
                    thue = TinhThue(tien, ck, thue_suat, Chkthue_ck0.IsChecked.Value, km_ck);
                    rApTatCa["thue"] = LorlaNor.SysFunc.Round(thue, StartUpTrans.M_ROUND);

                    ck_nt = ParseDecimal(rApTatCa["ck_nt"].ToString(), 0);
                    if (ck_nt > 0)
                    {
                        rApTatCa["ck_nt"] = ck_nt;
                    }
                    thue_nt = TinhThue(tien_nt0, ck_nt, thue_suat, Chkthue_ck0.IsChecked.Value, km_ck);
                    rApTatCa["thue_nt"] = LorlaNor.SysFunc.Round(thue_nt, StartUpTrans.M_ROUND_NT);

                }
            }

            this.Sum_all();
        }
        #endregion

        #region Phát hành
        /// <summary>
        /// Needs dsPhatHanh already loaded, because ma_qs comes from its first row. For example,
        /// pattern "A" and serial "B" give qshdddt "A|B". When ma_qs has no dmqs row, the previous
        /// pattern, serial and description are still passed to CALMEVIA.
        /// </summary>
        public void PreData()
        {
            SqlCommand prmCmd = new SqlCommand("SELECT mau_hd, so_seri FROM dmqs where ma_qs=@ma_qs");
            prmCmd.Parameters.Add("@ma_qs", SqlDbType.Char).Value = dsPhatHanh.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim();
            DataTable dataqs = StartupBase.SysObj.ExcuteReader(prmCmd).Tables[0];
            if (dataqs.Rows.Count > 0)
            {
                pattern = dataqs.Rows[0]["mau_hd"].ToString().Trim();
                serial = dataqs.Rows[0]["so_seri"].ToString().Trim();
                qshdddt = string.Format("{0}|{1}", pattern, serial);
                // The description text is built in Vietnamese when M_LAN is "V", otherwise in
                // English.
                despattern = base.M_LAN.Equals("V") ? string.Format(" theo mẫu số {0}, ký hiệu {1}", pattern, serial) : string.Format(" according to pattern {0}, serial {1}", pattern, serial);
            }
            // The values are handed over through CALMEVIA's static fields, which ProcessEI is
            // called after.
            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;   
        }

        private void btnPhatHanh_Click(object sender, RoutedEventArgs e)
        {
            CALMEVIA.CALMEVIA.Run();
            // Issuing stops when CALMEVIA lists this voucher among those under edit.
            if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDS", SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(), SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 2))
            {
                CALMEVIA.CALMEVIA.showListVoucherEdit(2);
                return;
            }
            ///Phát hành thay thế
            if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_dc"].ToString().Trim()))
            {
                ExMessageBox.Show(4854, StartupBase.SysObj, "Quy trình thay thế hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // This one-row table records the command text and the filters used. It is appended to
            // dsPhatHanh after the procedure's result tables.
            DataTable dataSource = new DataTable();
            dataSource.Columns.Add("text", typeof(string));
            dataSource.Columns.Add("ma_ct", typeof(string));
            dataSource.Columns.Add("PhFilter", typeof(string));
            dataSource.Columns.Add("isRep", typeof(string));
            dataSource.Columns.Add("CtFilter", typeof(string));
            dataSource.Columns.Add("GtFilter", typeof(string));
            dataSource.Columns.Add("lst_stt_rec", typeof(string));

            // Only the first name in M_STORE_PH_HDDT is used. For example, "p1;p2" runs p1.
            SqlCommand sqlCmd = new SqlCommand("exec " + StartUp.M_STORE_PH_HDDT.Split(new char[] { ';' })[0] + " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter");
            sqlCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "HDS";
            // The filter is built as text. For example, stt_rec "A1" gives " stt_rec = 'A1'".
            sqlCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = " stt_rec = '" + string.Format("{0}", SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) + "'";
            int isRep = 1;
            SqlCommand repCmd = new SqlCommand("SELECT COUNT(*) FROM dmhdtt WHERE stt_rec1 = @stt_rec");
            repCmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            // isRep becomes the number of dmhdtt rows whose stt_rec1 matches this voucher.
            // int.TryParse sets it to 0 when the scalar text cannot be parsed.
            int.TryParse(StartupBase.SysObj.ExcuteScalar(repCmd).ToString().Trim(), out isRep);
            sqlCmd.Parameters.Add("@isRep", SqlDbType.Int).Value = isRep;
            sqlCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            sqlCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            dataSource.Rows.Add(sqlCmd.CommandText, "HDS", " stt_rec = '" + string.Format("{0}", SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) + "'", isRep, "1=1", "1=1", "");
            dsPhatHanh = SmVoucherLib.StartUpTrans.SysObj.ExcuteReader(sqlCmd);
            dsPhatHanh.Tables.Add(dataSource);

            // With at least one row returned, the first row is tagged 1 and the change is
            // accepted. With none, issuing stops, showing the list of vouchers under edit first if
            // this one is among them.
            if (dsPhatHanh.Tables[0].Rows.Count > 0)
            {
                dsPhatHanh.Tables[0].Rows[0]["tag"] = 1;
                dsPhatHanh.AcceptChanges();
            }
            else
            {
                if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDS", SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(), SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 2))
                {
                    CALMEVIA.CALMEVIA.showListVoucherEdit(2);
                    return;
                }
                return;
            }
            // A copy is added because a DataTable can belong to only one DataSet. The currency
            // table then sits after the filter table.
            dsPhatHanh.Tables.Add(StartUp.GetDmnt().Copy());
            dsPhatHanh.AcceptChanges();

            sqlCmd = new SqlCommand();
            sqlCmd.CommandText = "EXEC inforConnectService @ma_dvcs";
            sqlCmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
            DataSet ds = SmVoucherLib.StartUpTrans.SysObj.ExcuteReader(sqlCmd);
            // With no service account returned for the unit, issuing stops with a message.
            // Otherwise EInfo gets the service link, proxy and unit before loading the account
            // data.
            if (ds.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, SmVoucherLib.StartUpTrans.SysObj, "Đơn vị [" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                FA11Einvoice.EInfo.urlFastService = SmVoucherLib.StartUpTrans.SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
                FA11Einvoice.EInfo.proxyServer = SmVoucherLib.StartUpTrans.SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
                FA11Einvoice.EInfo.Unit = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
                FA11Einvoice.EInfo.Load(ds);
            }
            // PreData must run after dsPhatHanh is filled, since it reads ma_qs from the first
            // result table.
            this.PreData();
            CALMEVIA.CALMEVIA.ProcessEI(4, dsPhatHanh, StartUp.Type_HD);
            // After processing, the current voucher is refreshed by its stt_rec and the issue
            // buttons are reloaded.
            StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }
        #endregion

        #region Huỷ
        private void btnHuyHDDT_Click(object sender, RoutedEventArgs e)
        {
            HuyHDDT(true);
        }

        /// <summary>
        /// The two cancel buttons differ only in the flag passed to HuyHDDT.
        /// </summary>
        private void btnHuyHDDT1_Click(object sender, RoutedEventArgs e)
        {
            HuyHDDT(false);
        }
        #endregion
    }
}

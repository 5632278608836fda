/*
 * Handles the header-field events of the invoice form. A button copies detail lines from an
 * invoice picked in FrmARCTHD7Hd. Focus and value-change handlers trim, default and link the tax,
 * payment and invoice-group fields, and the recalculating handlers refresh totals. All handlers
 * share the StartUpTrans.DsTrans dataset: Tables[0] holds master rows, with the current one at
 * Rows[iRow] and the shown one at DefaultView[0]; Tables[1] holds detail lines; Tables[2] holds
 * copied lines bound to GrdHd. UpdateMoney and UpdateMoney_NT sum discounts through SumFunction
 * and write the discount, after-discount amount, tax and grand total back into the master row.
 * Ctrl+F3 and Ctrl+F8 call UpdateQlHD, and the receive-mail checkbox reads or writes ph27 through
 * Sql.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using JalroTra;

#endregion

namespace ARCTHD7
{
    public partial class FrmARCTHD7
    {
        #region Nút sửa chép HD

        /// <summary>
        /// Opens FrmARCTHD7Hd for the customer code in txtMa_kh and lets the user pick a source
        /// invoice. When the dialog returns with isOk set, the current master's lines in Tables[2]
        /// are replaced with that invoice's lines. The master is then stamped with the source
        /// invoice's date, serial, number, stt_rec and voucher code. The method does nothing
        /// outside edit mode, and any exception goes to ErrorLog.CatchMessage.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            try
            {
                var frmARCTHD7Hd = new FrmARCTHD7Hd(txtMa_kh.Text.Trim());
                // The dialog gets the current txtMa_qs value before it is shown.
                frmARCTHD7Hd.txtMa_qs.Text = txtMa_qs.Text;
                frmARCTHD7Hd.ShowDialog();
                // ShowDialog blocks until the dialog closes; when isOk is false the method returns
                // before touching the dataset.
                if (!frmARCTHD7Hd.isOk) return;
                #region Thông tin chứng từ

                // The first row of the dialog's Tables[0] view is taken as the chosen source
                // invoice, and its stt_rec also keys the detail filter below.
                object ngayCT = frmARCTHD7Hd.dsHdm.Tables[0].DefaultView[0]["ngay_ct"];
                object soCT = frmARCTHD7Hd.dsHdm.Tables[0].DefaultView[0]["so_ct"];
                object soSei = frmARCTHD7Hd.dsHdm.Tables[0].DefaultView[0]["so_seri"];

                object strSTT = frmARCTHD7Hd.dsHdm.Tables[0].DefaultView[0]["stt_rec"];

                // The filter is cleared first so the += below starts from empty. The result is "1
                // =1  and  stt_rec = 'X'", where X is strSTT, which leaves only the source
                // invoice's lines in the view.
                frmARCTHD7Hd.dsHdm.Tables[1].DefaultView.RowFilter = "";
                string filter = "1 =1 ";
                filter += string.Format("{0} {1} = '{2}'", filter == "" ? "" : " and ", "stt_rec", strSTT);
                // After filtering, any Tables[2] rows whose trimmed stt_rec matches the current
                // master row are deleted, so a repeated copy replaces the earlier lines instead of
                // appending to them.
                frmARCTHD7Hd.dsHdm.Tables[1].DefaultView.RowFilter += filter;

                //Xoa hàng chi tiết của master record

                StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().Where(r => (r["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString().Trim())).ToList().ForEach(r => r.Delete());

                //Dua vào lưới chi tiết

                foreach (DataRowView dataRowView in frmARCTHD7Hd.dsHdm.Tables[1].DefaultView)
                {
                    DataRowView r = dataRowView;
                    // AddNew creates a pending row in Tables[2], which only joins the table when
                    // EndEdit runs at the end of this iteration.
                    DataRowView row = StartUpTrans.DsTrans.Tables[2].DefaultView.AddNew();

                    // Source columns map to the *_dc columns: ten_vt, dvt and so_luong copy
                    // straight across, while the price and amount come from gia2 and tien2.
                    row["ten_vt_dc"] = r["ten_vt"];
                    row["dvt_dc"] = r["dvt"];
                    row["gia_dc"] = r["gia2"];
                    row["so_luong_dc"] = r["so_luong"];

                    row["tien_dc"] = r["tien2"];

                    // stt_rec_dc keeps the source invoice key, while stt_rec ties each new line to
                    // the current master row iRow.
                    row["stt_rec_dc"] = strSTT;

                    row["stt_rec"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();

                    // The tax code, rate and tax amount of each source line are carried over as
                    // well.
                    row["ma_thue_i_dc"] = r["ma_thue_i"];
                    row["thue_suati_dc"] = r["thue_suati"];
                    row["thue_dc"] = r["thue"];
                    row.EndEdit();
                }

                // Writes the source invoice's date, serial and number into every row of the master
                // DefaultView.
                foreach (DataRowView r in StartUpTrans.DsTrans.Tables[0].DefaultView)
                {
                    r["ngay_ct_dc"] = ngayCT;
                    r["so_seri_dc"] = soSei;
                    r["so_ct_dc"] = soCT;
                }

                //Gan stt_rec và ma_dt để tra cứu giá trị cũ

                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec_dc"] = strSTT;
                // ma_ct_dc comes from the dialog's txtMaCt and is the value the loai_thue switch
                // below reads.
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_ct_dc"] = frmARCTHD7Hd.txtMaCt.Text.Trim();
                // AcceptChanges removes the deleted rows and marks all remaining rows Unchanged,
                // so the copied state is no longer tracked as pending edits.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();

                // Rebinding GrdHd to the Tables[2] view shows the new lines, and focus then moves
                // to the grid.
                GrdHd.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;
                GrdHd.Focus(); 

                #endregion

                // Maps the source voucher code to loai_thue: HDA, HD3 and HD1 set 1, PXF sets 2,
                // and any other code leaves loai_thue unchanged.
                switch (StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_ct_dc"].ToString().Trim())
                {
                    case "HDA":
                    case "HD3":
                    case "HD1":
                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["loai_thue"] = 1; //Thue dau ra
                        break;
                    case "PXF":
                        StartUpTrans.DsTrans.Tables[0].Rows[iRow]["loai_thue"] = 2; //Thue dau vao
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Ties txtNhomHd to the tax type. Any value other than 2 clears txtNhomHd, and 2 fills
        /// txtNhomHd with 1 when it is empty. Because of the Trim, " 2 " counts as 2, and an empty
        /// txtLoaiThue changes nothing.
        /// </summary>
        private void txtLoaiThue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtLoaiThue.Text))
            {
                if (!txtLoaiThue.Text.Trim().Equals("2"))
                {
                    txtNhomHd.Text = string.Empty;
                }
                else
                {
                    if (string.IsNullOrEmpty(txtNhomHd.Text)) txtNhomHd.Text = "1";
                }
            }
        }

        /// <summary>
        /// Trimming is posted at Background priority so it runs after the focus change finishes. A
        /// loai_thue of 1 trims txtMa_thue, and any other value trims txtMa_thue30.
        /// </summary>
        private void txtMa_thue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(
               new Action(
                   () =>
                   {
                       if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_thue"].ToString().Equals("1"))
                       {
                           txtMa_thue.Text = txtMa_thue.Text.Trim();
                       }
                       else
                           txtMa_thue30.Text = txtMa_thue30.Text.Trim();
                   }
               ), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Does nothing at all when M_MUTI_TAX_HDDT is "1"; otherwise it trims the sender's text if
        /// it is a TextBox.
        /// </summary>
        private void txtMa_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (StartUp.M_MUTI_TAX_HDDT == "1")
                return;

            var txt = sender as TextBox;
            if (txt != null)
            {
                if (!string.IsNullOrEmpty(txt.Text))
                {
                    txt.Text = txt.Text.Trim();
                }
            }

            //Neu textbox khac null, thi set ket qua cho textbox thue nhap tai ben
            var matsControl = sender as AutoCompleteTextBox;
            // For loai_thue 1, 2 or 9, a found tax-code row copies its thue_suat into
            // txtThue_suat. Its tk_thue_co goes into txtTk_thue_co and into the master column
            // tk_thue_co_dmthue, and SearchInit then re-runs the account lookup.
            if (matsControl != null)
            {
                switch (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_thue"].ToString().Trim())
                {
                    case "1":
                    case "2":
                    case "9":
                        if (matsControl.RowResult != null)
                        {
                            txtThue_suat.Value = (ParseDecimal(matsControl.RowResult["thue_suat"]));
                            txtTk_thue_co.Text = matsControl.RowResult["tk_thue_co"].ToString().Trim();

                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_co_dmthue"] = matsControl.RowResult["tk_thue_co"].ToString().Trim();

                            txtTk_thue_co.SearchInit();

                            // If the account lookup finds no row or the account text is empty, the
                            // method returns here, which skips both the refocus and the thue_suat
                            // clearing at the end.
                            if (txtTk_thue_co.RowResult == null || string.IsNullOrEmpty(txtTk_thue_co.Text.Trim()))
                                return;
                        }

                        // Reached when no tax row was found or the account resolved. Focus is
                        // posted back to the tax-code control at Background priority, after the
                        // pending focus change.
                        Dispatcher.BeginInvoke(new Action(() => matsControl.Focus()), System.Windows.Threading.DispatcherPriority.Background);

                        break;
                    default:
                        {
                        }
                        break;
                }
            }

            // An empty master ma_thue clears thue_suat to DBNull, whatever branch ran above.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"].ToString().Trim()))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"] = DBNull.Value;
        }

       

        /// <summary>
        /// Skips when IsInEditMode is null and only recalculates while editing; UpdateTongThue runs
        /// before UpdateMoney.
        /// </summary>
        private void txtThue_suat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode==null) return;
            if (IsInEditMode.Value)
            {
                UpdateTongThue();
                UpdateMoney();
            }
        }

        #endregion

        #region Method

         /// <summary>
         /// Sums columnname over the rows of datatable that are not Deleted and whose stt_rec
         /// equals the master view's first row. Deleted rows are filtered out before Field is read.
         /// Field&lt;decimal&gt; makes a DBNull value in that column throw. Example: lines with ck
         /// 10 and 20 plus a deleted line with ck 5 give 30.
         /// </summary>
         decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            decimal k = 0;
             k = datatable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted)
                 .Where(b => b.Field<string>("stt_rec") ==
                             StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(
                     r => r.Field<decimal>(columnname));
            return k;
        }

        #endregion


        #region Thay đổi thuế

        private void txtTk_thue_no_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTk_thue_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Outside edit mode nothing happens. A read-only account field sends a Tab keystroke
        /// through WinAPISenkey so focus moves on, and the text is trimmed after the focus change
        /// at Background priority.
        /// </summary>
        private void txtTk_thue_co_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            if (txtTk_thue_co.IsReadOnly) WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            Dispatcher.BeginInvoke(new Action(
                 () =>
                 {
                     txtTk_thue_co.Text = txtTk_thue_co.Text.Trim();
                 }
             ), System.Windows.Threading.DispatcherPriority.Background);
        }


        #endregion

        #region Hạn thanh toán

        private void txtHan_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtHan_tt.IsFocusWithin)
            {
            }
        }
        #endregion

        #region Thông tin thanh toán

        /// <summary>
        /// Mã thanh toán
        /// </summary>
        private void txtma_thck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode)
            {
                return;
            }
            // Runs only in edit mode and only when the payment-code lookup found a row. han_tt is
            // copied from the lookup only when the current due-days value is DBNull or 0, so a
            // nonzero value already on the master is kept. ma_tt comes from SysFunc.GetMaHTTT on
            // the code text, and ht_tt comes from the lookup row.
            if (txtma_thck.RowResult != null)
            {
                //Neu so ngay han thanh toan tu master khac 0 thi else master
                if (txtHan_tt.Value == DBNull.Value || txtHan_tt.nValue == 0)
                {
                    txtHan_tt.Value = txtma_thck.RowResult["han_tt"];
                }
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_tt"] = SysFunc.GetMaHTTT(txtma_thck.Text.Trim());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ht_tt"] = txtma_thck.RowResult["ht_tt"];
            } 
                
            
        }

        #endregion


        #region Functions

        /// <summary>
        /// Txt tong thue value changed
        /// </summary>
        private void txtT_thue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Recomputes t_tt only while editing.
            if (IsInEditMode.Value) UpdateTongTT();
        }

        void UpdateTongTT()
        {
            // Example: t_thue 100000 plus t_tien_sau_ck 1000000 gives t_tt 1100000.
            decimal tThue = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"]);
            decimal tTien2 = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"]);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = tThue + tTien2;
        }


        /// <summary>
        ///Cộng tiền nguyên tệ
        /// </summary>
        void UpdateTongTT_NT()
        {
            // Foreign-currency total: t_tt_nt = t_thue_nt + t_tien_sau_ck_nt. When Chksua_thue is
            // checked, t_thue becomes the foreign tax times ty_gia rounded to M_ROUND; for
            // example, 50 at rate 24000 gives 1200000.
            decimal tThue = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"]);
            decimal tTien2 = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"]);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = tThue + tTien2;
            if (Chksua_thue.IsChecked == true)
            {
                decimal tyGia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ty_gia"]);
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = SysFunc.Round(tThue * tyGia, StartUpTrans.M_ROUND);
            }
        }

        /// <summary>
        /// Cộng tiền nguyên tệ
        /// </summary>
        void UpdateMoney_NT()
        {
            // Works from the shown master row. t_ck_nt is the sum of ck_nt over the Tables[1]
            // lines with this stt_rec, and t_tien_sau_ck_nt = t_tien_nt2 − t_ck_nt; for example,
            // 1000 − 100 = 900.
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal tyGia = ParseDecimal(r["ty_gia"]);
            decimal thuesuat = ParseDecimal(r["thue_suat"]);
            int suatien = ParseInt(r["sua_tien"]);
            int tinhck = ParseInt(r["tinh_ck"]);
            int thuemacdinh = ParseInt(r["sua_thue"]);
            decimal tTien06Nt = ParseDecimal(r["t_tien_nt2"]);
            decimal tCk = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt", 0 );
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = tCk;
            decimal tTienSauCk = tTien06Nt - tCk;
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_sau_ck_nt"] = tTienSauCk;
            decimal tThueNt = ParseDecimal(r["t_thue_nt"]);

            // Tax is recalculated only when sua_thue is 0; otherwise the stored t_thue_nt stays.
            // With tinh_ck 1 the rate applies to the amount before discount, otherwise to the
            // amount after discount: rate 10 on 900 gives 90, rounded to M_ROUND_NT. When
            // M_MUTI_TAX_HDDT is "1", the stored tax is simply written back.
            if (thuemacdinh == 0)
            {
                if (tinhck == 1)
                {
                    if (StartUp.M_MUTI_TAX_HDDT != "1")
                            tThueNt = SysFunc.Round(tTien06Nt * thuesuat / 100, StartUpTrans.M_ROUND_NT);

                }
                else
                {
                    if (StartUp.M_MUTI_TAX_HDDT != "1")
                            tThueNt = SysFunc.Round(tTienSauCk * thuesuat / 100, StartUpTrans.M_ROUND_NT);
                }

                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = tThueNt;
                // When ma_nt equals the base currency M_ma_nt0, the base-currency t_thue receives
                // the same figure.
                if (r["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = tThueNt;
            }

            // t_tt_nt is written in every case, using whichever tax value the branch above left.
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = tThueNt + tTienSauCk;

            decimal x = SysFunc.Round(tTien06Nt * tyGia, StartUpTrans.M_ROUND);
        }

        /// <summary>
        /// Cộng tiền VND
        /// </summary>
        void UpdateMoney()
        {
            // Base-currency counterpart of UpdateMoney_NT. t_ck sums ck from Tables[1],
            // t_tien_sau_ck = t_tien2 − t_ck, and tax is rounded to M_ROUND. Example: t_tien2
            // 2000000, ck 200000 and rate 10 with tinh_ck 0 give tax 180000 and t_tt 1980000; with
            // tinh_ck 1 the tax is 200000 and t_tt is 2000000.
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal thuesuat = ParseDecimal(r["thue_suat"]);
            int suatien = ParseInt(r["sua_tien"]);
            int tinhck = ParseInt(r["tinh_ck"]);
            int thuemacdinh = ParseInt(r["sua_thue"]);
            decimal tTien06 = ParseDecimal(r["t_tien2"]);
            decimal tCk = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = tCk;
            decimal tTienSauCk = tTien06 - tCk;
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_sau_ck"] = tTienSauCk;

            // The starting tax is read from Rows[iRow] and is kept when sua_thue is nonzero or
            // when multi-tax mode skips the rate calculation.
            decimal tThue = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"]);
            if (thuemacdinh == 0)
            {
                if (tinhck == 1)
                {
                    if (StartUp.M_MUTI_TAX_HDDT != "1")
                            tThue = SysFunc.Round(tTien06 * thuesuat / 100, StartUpTrans.M_ROUND);
                }
                else
                {
                    if (StartUp.M_MUTI_TAX_HDDT != "1")
                           tThue = SysFunc.Round(tTienSauCk * thuesuat / 100, StartUpTrans.M_ROUND);
                }

                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = tThue;
            }

            // t_tt = tax + after-discount amount, written whichever branch ran.
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = tThue + tTienSauCk;
        }


        /// <summary>
        /// Changes to the total amount or the discount both rerun UpdateMoney while editing.
        /// </summary>
        private void txtt_tien_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value) UpdateMoney();
        }

        private void txtt_ck_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value) UpdateMoney();
        }



        #endregion

        #region Thay đổi lưới

        /// <summary>
        /// Always reports true.
        /// </summary>
        private bool GrdHd_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            return true;
        }

        #endregion

        #region Tính thuế
        /// <summary>
        /// Skipped when IsInEInvoice is true. In multi-tax mode every GrdCt record has its line tax
        /// recomputed through UpdateTienThue first; the header tax and totals are then refreshed by
        /// UpdateTongThue and UpdateTotalHT.
        /// </summary>
        private void Chkthue_ck0_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEInvoice.Value) return;
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                foreach (DataRecord record in GrdCt.Records)
                   UpdateTienThue(record);
            }
            UpdateTongThue();
            UpdateTotalHT();

        }


        private void Chksua_thue_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox state is mirrored to IsCheckedSua_Thue before the edit-mode check, so
            // it updates even outside edit mode.
            IsCheckedSua_Thue.Value = Chksua_thue.IsChecked == true;
            if (!IsEditMode) return;
            // Checking moves focus to where tax is typed: the first GrdCt record's thue_nt cell in
            // the multi-tax layout, with grid focus posted at Background priority, or txtT_thue_nt
            // otherwise. Unchecking reruns Chkthue_ck0_Click so the tax is recomputed.
            if (Chksua_thue.IsChecked != null && Chksua_thue.IsChecked == true)
            {
                if (IsInMauNhieuThue)
                {
                    if (GrdCt.Records.Count != 0)
                    {

                        GrdCt.ActiveCell = (GrdCt.Records.First() as DataRecord).Cells["thue_nt"];
                    }
                    Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                GrdCt.Focus();

                            }), System.Windows.Threading.DispatcherPriority.Background);

                }
                else
                    txtT_thue_nt.Focus();
            }
            else
                Chkthue_ck0_Click(null, null);
        }

        #endregion

        #region check box

        private void Chksua_tk_thue_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the state into IsCheckedSua_tkthue and, when checked, moves focus to
            // txtTk_thue_no.
            IsCheckedSua_tkthue.Value = Chksua_tk_thue.IsChecked == true;
            if (Chksua_tk_thue.IsChecked != null && (bool) Chksua_tk_thue.IsChecked)
                txtTk_thue_no.IsFocus = true;
        }

        #endregion

        #region Tính tiền nguyên tệ

        /// <summary>
        /// Foreign-currency amount and discount changes rerun UpdateMoney_NT, and tax changes rerun
        /// UpdateTongTT_NT, only while editing.
        /// </summary>
        private void txtt_tien_nt2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value) UpdateMoney_NT();
        }

        private void txtt_ck_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value) UpdateMoney_NT();
        }

        private void txtT_thue_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value) UpdateTongTT_NT();
        }

        private void txtT_thue_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Acts once focus has fully left txtT_thue_nt during editing. An empty value becomes
            // 0, and when txtMa_nt equals the base currency, t_thue is copied from t_thue_nt.
            if (!txtT_thue_nt.IsFocusWithin && IsInEditMode.Value)
            {
                if (txtT_thue_nt.Value == null || txtT_thue_nt.Value.ToString()=="")
                    txtT_thue_nt.Value = 0;
                if (StartUpTrans.M_ma_nt0 == txtMa_nt.Text.Trim())
                {
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"];
                }
            }
        }


        #endregion

        #region Thay đổi tổng tiền thanh toán nguyên tệ

        private void txtT_tt_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        #endregion

        private void txtLoaiThue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void txtLoaiThue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!string.IsNullOrEmpty(txtLoaiThue.Text))
            {
                // IsLoaiThue9 follows whether the trimmed tax type is 9; an empty text leaves it
                // unchanged.
                IsLoaiThue9.Value = txtLoaiThue.Text.Trim().Equals("9");
            }
        }

        private void GrdCt_EditModeStarted(object sender, Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs e)
        {
        }



        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtHt_tt.SelectionStart = 0;
            txtHan_tt.SelectionLength = 0;
        }

        

        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Acts when sd_hddt_yn is "1", the base currency M_ma_nt0 does not contain VND, and
            // the upper-cased ma_nt equals M_ma_nt0. Then the HDDT tab is selected and
            // txtTy_gia_hd is focused with its text selected, once the tab switch has been
            // processed.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"
                 && !StartUpTrans.M_ma_nt0.Contains("VND") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == StartUpTrans.M_ma_nt0)
            {
                TabInfo.SelectedItem = tabHDDT;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtTy_gia_hd.SelectAll();
                    txtTy_gia_hd.Focus();

                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }


        #region Tiem lai lblTenLoaiHD
        private void txtNhomHd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label is blanked first. It then shows ten_mau when M_LAN is "V" and ten_mau2
            // otherwise, and stays blank when the field is empty or the lookup found no row.
            lblHd_ck.Text = "";
            if (!string.IsNullOrEmpty(txtNhomHd.Text))
            {
                if (txtNhomHd.RowResult != null)
                    lblHd_ck.Text =
                        StartUpTrans.M_LAN.Equals("V")
                            ? txtNhomHd.RowResult["ten_mau"].ToString()
                            : txtNhomHd.RowResult["ten_mau2"].ToString();
                else
                    lblHd_ck.Text = string.Empty;
            }
            else
            {
                lblHd_ck.Text = string.Empty;
            }
        }

        private void txtNhomHd_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A read-only txtNhomHd passes focus on to txtKieu after the current focus change.
            if (!txtNhomHd.IsReadOnly) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtKieu.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion

        private void txtT_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty total tax becomes 0 once focus fully leaves it during editing.
            if (!txtT_thue.IsFocusWithin && IsInEditMode.Value)
            {
                if (txtT_thue.Value == null || txtT_thue.Value.ToString() == "")
                    txtT_thue.Value = 0;
            }
        }
        

        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.IsKeyDown checks the live key state, so the shortcuts fire while the
            // function key and either Ctrl key are held.
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                UpdateQlHD(3); //Cap ma hoa don
            }
            else if (Keyboard.IsKeyDown(Key.F8) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // The current stt_rec is saved before UpdateQlHD(8). After a true return, master
                // row iRow is removed along with the Tables[1] lines that carry that key.
                string tmpStr = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                if (UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());

                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        DataRow[] dr = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + tmpStr + "'");
                        foreach (DataRow row in dr)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                        }
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        txtNgay_ct.Text = "";
                        // If master rows remain, iRow steps back one when it now points past the
                        // end. For example, removing row 2 of 3 leaves 2 rows, so iRow becomes 1
                        // and that row is loaded through DataFilter.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                }
            }
            // SetLabelTyGiaHD runs after every key press, whether or not a shortcut matched.
            SetLabelTyGiaHD();
        }

        private void Chk_dcTang_Checked(object sender, RoutedEventArgs e)
        {
            // The Tang and Giam checkboxes exclude each other: checking one unchecks the other.
            if (((CheckBox)sender).IsChecked == true)
            {
                Chk_dcGiam.IsChecked = false;
            }
        }

        private void Chk_dcGiam_Checked(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked == true)
            {
                Chk_dcTang.IsChecked = false;
            }
        }

        private void ChkIsRecieve_Mail_Click(object sender, RoutedEventArgs e)
        {
            bool bstatus;
            // bstatus keeps the state the user just clicked, read through the "True"/"False" text
            // of the nullable IsChecked.
            bstatus = bool.Parse(ChkIsRecieve_Mail.IsChecked.ToString());
            // A nonzero result from FormTrans.isReleased for HD7 and this stt_rec blocks the
            // change. The checkbox is reset to the isrecieve_mail value stored in ph27, where 1
            // means checked, and a message is shown instead of saving.
            if (FormTrans.isReleased("HD7", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                SqlCommand sqlCom = new SqlCommand("SELECT isrecieve_mail FROM ph27 WHERE stt_rec = @stt_rec");
                sqlCom.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
                ChkIsRecieve_Mail.IsChecked = int.Parse((Sql.ExcuteScalar(sqlCom)).ToString()).Equals(1);

                ExMessageBox.Show(-1579, "Hóa đơn đang được phát hành không thể sửa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Otherwise the data is refreshed first and txtstatus is read again. A nonzero
                // status sets IsEInvoice and restores the stored value, just as above.
                refreshData();
                if (int.Parse(txtstatus.Text) != 0)
                {
                    IsEInvoice = true;
                    SqlCommand sqlCom = new SqlCommand("SELECT isrecieve_mail FROM ph27 WHERE stt_rec = @stt_rec");
                    sqlCom.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
                    ChkIsRecieve_Mail.IsChecked = int.Parse((Sql.ExcuteScalar(sqlCom)).ToString()).Equals(1); 
                }
                else
                {

                    // Status 0 keeps the clicked state and saves it through Update_RecieveMail,
                    // with num_rec 1 for checked and 0 for unchecked.
                    ChkIsRecieve_Mail.IsChecked = bstatus;
                    int numRec = 0;
                    if (ChkIsRecieve_Mail.IsChecked == true) numRec = 1;

                    string sqlStr = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @num_rec";
                    SqlCommand sqlCom = new SqlCommand(sqlStr);
                    sqlCom.Parameters.AddWithValue("@ma_ct", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim());
                    sqlCom.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
                    sqlCom.Parameters.AddWithValue("@num_rec", numRec);
                    Sql.ExcuteNonQuery(sqlCom);
                }
            }
        }
    }
}

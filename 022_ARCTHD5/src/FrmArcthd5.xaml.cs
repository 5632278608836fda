/*
 * Handles the exchange rate and the navigation and lifecycle of vouchers held in a two-table
 * DataSet. Tables[0] has one header row per voucher, keyed by stt_rec, and Tables[1] holds the
 * detail lines that carry the same stt_rec. Navigation moves the shared iRow index and sets
 * RowFilter on both default views, so DefaultView[0] of Tables[0] is the current header and
 * Tables[1] shows only its lines. Add and copy get a new key from DataProvider.NewTrans, keep a
 * snapshot in DsVitual, append rows and enter edit mode. Cancel restores an edit from DsVitual, or
 * deletes an unsaved voucher through Xoa_vc.
 */
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using SmVoucherLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Win32 = JalroTra.Win32;

namespace ARCTHD5
{
    /// <summary>
    /// Interaction logic for FrmArcthd5.xaml
    /// </summary>
    public partial class FrmArcthd5 : FormTrans
    {
        /// <summary>
        /// Does nothing while a delete or save is running. An empty rate becomes 0. Totals are
        /// recalculated only when the value differs from OldValue.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((currActionTask == SmDefine.ActionTask.Delete) || (currActionTask == SmDefine.ActionTask.Save)) return;
            if (txtTy_gia.Value == System.DBNull.Value)
                txtTy_gia.Value = 0;
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                CalculateTyGia();
                // The flag is flipped rather than set, so each rate change produces a new value
                // for whatever observes it.
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
            else
                return;
        }

        /// <summary>
        /// Reads ty_gia from the current header. A rate of 0 leaves every line untouched. Otherwise
        /// it rebuilds base-currency amounts and prices from the foreign-currency columns, then
        /// works out tax, then refreshes header totals through UpdateTotalHT.
        /// </summary>
        private void CalculateTyGia()
        {
            decimal nvalue = 0;
            int sua_tien = 0;
            nvalue = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out sua_tien);
            if (nvalue != 0)
            {
                // tien2 must be rebuilt first, because the tax loop below reads it.
                this.UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien2", "tien_nt2");
                this.UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "gia", "gia_nt");
                decimal tien2 = 0, tien_hd = 0, thue_suati = 0;
                foreach (DataRowView rv in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    // A null or non-numeric cell parses as 0, because TryParse sets its out value
                    // to 0 on failure.
                    decimal.TryParse(rv.Row["tien2"].ToString(), out tien2);
                    decimal.TryParse(rv.Row["thue_suati"].ToString(), out thue_suati);

                    // When tax is not flagged for manual entry, thue = round(tien2 * thue_suati /
                    // 100). For example, tien2 1,000,000 at 10 gives 100,000 before rounding to
                    // M_ROUND.
                    if (!IsCheckedSua_HT_Thue.Value)
                    {
                        tien_hd = LorlaNor.SysFunc.Round(tien2 * thue_suati / 100, StartUpTrans.M_ROUND);
                        rv.Row["thue"] = tien_hd;
                    }

                }
                // With manual tax, each line's entered thue_nt is converted at the rate instead,
                // so its thue no longer comes from the percentage.
                if (IsCheckedSua_HT_Thue.Value)
                    this.UpdateTotal(StartUpTrans.DsTrans.Tables[1].DefaultView, "thue", "thue_nt");
                UpdateTotalHT();

            }
        }

        /// <summary>
        /// For each row in the view, sets columnname to round(columnname_nt * ty_gia, M_ROUND),
        /// with ty_gia read fresh from the current header. For example, gia_nt 12.5 at rate 24000
        /// gives gia 300000. A null foreign value yields 0.
        /// </summary>
        private void UpdateTotal(DataView dtview, string columnname, string columnname_nt)
        {
            decimal value = 0;
            decimal value_nt = 0;
            decimal tygia = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);

            if (dtview.Count > 0)
            {
                foreach (DataRowView view in dtview)
                {
                    decimal.TryParse(view.Row[columnname_nt].ToString(), out value_nt);
                    value = LorlaNor.SysFunc.Round(value_nt * tygia, StartUpTrans.M_ROUND);
                    view.Row[columnname] = value;
                }
            }
        }

        /// <summary>
        /// When Voucher_Ma_nt0 is true, the voucher's currency equals the base currency M_ma_nt0.
        /// The rate field is then passed over by letting tab navigation continue past GrNT and
        /// sending a Return key press.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value == true)
            {
                KeyboardNavigation.SetTabNavigation(this.GrNT, KeyboardNavigationMode.Continue);
                Win32.SendKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Return);
                return;
            }
        }


        /// <summary>
        /// Moves one voucher back. It never goes below index 1, matching V_Dau, which treats index
        /// 1 as the first voucher when there are at least two rows.
        /// </summary>
        private void V_Truoc()
        {
            if (iRow > 1)
            {
                iRow--;
                // Both views are filtered by the target row's stt_rec, so the header view shows
                // that voucher and the detail view shows only its lines.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                //Thông tin ma_nt
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // True when the voucher's currency is the base currency. txtTy_gia_GotFocus reads
                // it to pass over the rate.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
        }

        private void V_Sau()
        {
            // Stops at the last index, Rows.Count - 1.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                // Thông tin ma_nt
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
        }

        /// <summary>
        /// Goes to the first voucher: index 1 when the table has two or more rows, otherwise index
        /// 0. With 5 rows iRow becomes 1, and with 1 row it becomes 0.
        /// </summary>
        private void V_Dau()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {
                iRow = 1;
            }
            else
                iRow = 0;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

            // Thông tin ma_nt
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
        }

        /// <summary>
        /// Goes to the last row of Tables[0] and refreshes the filters and the currency flag the
        /// same way as the other moves.
        /// </summary>
        private void V_Cuoi()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

            // Thông tin ma_nt
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
        }

        /// <summary>
        /// Starts a new voucher. currActionTask becomes Add before the key is checked, but an empty
        /// key from NewTrans adds no rows. Any exception is passed to ErrorLog.CatchMessage.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                var stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                currActionTask = SmDefine.ActionTask.Add; // them moi
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // Tạo 1 DS ảo, để chứa param của DS chính temp, trường hợp view --> nhấn nút thêm mới --> nhấn nút dbay click vào dgrd1 --> out
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    // The header row is filled field by field. Everything not set here keeps the
                    // column defaults.
                    DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
                    row["stt_rec"] = stt_rec;
                    row["ma_ct"] = StartUpTrans.Ma_ct;
                    // The date typed on the form is used only when CheckValidNgayKs accepts it;
                    // otherwise today's date is used.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        row["ngay_ct"] = txtNgay_ct.dValue.Date;
                    }
                    else
                    {
                        row["ngay_ct"] = System.DateTime.Now.Date;
                    }
                    // With a single row in Tables[0], currency and book come from the voucher-type
                    // defaults in DmctInfo. Otherwise the new voucher inherits ma_nt from row iRow
                    // and passes that row's ma_qs to GetDMQS.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        row["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        row["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        row["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        row["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    // A base-currency voucher gets both rates set to 1. A foreign one gets only
                    // ty_giaf, from StartUp.GetRates for its currency and date.
                    if (row["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        row["ty_gia"] = 1;
                        row["ty_giaf"] = 1;
                    }
                    else
                    {
                        row["ty_giaf"] = StartUp.GetRates(row["ma_nt"].ToString().Trim(), Convert.ToDateTime(row["ngay_ct"]).Date);
                    }
                    row["status"] = StartUpTrans.DmctInfo["ma_post"];
                    row["sl_in"] = 0;

                    // The input-tax flag is 1 only when the M_DEFAULT_TAX option is "2".
                    if (StartupBase.SysObj.GetOption("M_DEFAULT_TAX").ToString().Trim().Equals("2"))
                        row["thue_dau_vao"] = 1;
                    else
                        row["thue_dau_vao"] = 0;
                    row["t_tien2"] = 0;
                    row["t_tien_nt2"] = 0;
                    row["t_thue_nt"] = 0;
                    row["t_thue"] = 0;
                    row["t_tt_nt"] = 0;
                    row["t_tt"] = 0;

                    row["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                    // so_seri is read from the header view before its filter switches to the new
                    // key, so it comes from the voucher shown until now.
                    row["so_seri"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                    row["so_dh"] = "";
                    row["so_lo"] = "";
                    row["dia_chi"] = "";
                    row["ma_vv"] = "";
                    row["han_tt"] = 0;
                    row["dien_giai"] = "";
                    row["sua_thue"] = 0;
                    row["sua_tkthue"] = 0;
                    row["sua_tien"] = 0;

                    // Exactly one blank detail line is created. Its stt_rec0 is built by
                    // formatting the number 1 with the M_FORMAT_stt_rec0 pattern.
                    DataRow newrow = StartUpTrans.DsTrans.Tables[1].NewRow();
                    newrow["stt_rec"] = stt_rec;
                    newrow["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), 1);
                    newrow["ma_ct"] = StartUpTrans.Ma_ct;
                    newrow["ngay_ct"] = txtNgay_ct.Value == null ? System.DateTime.Now.Date : txtNgay_ct.dValue.Date;
                    newrow["so_luong"] = 0;
                    newrow["gia"] = 0;
                    newrow["gia_nt"] = 0;
                    newrow["tien_nt2"] = 0;
                    newrow["tien2"] = 0;
                    newrow["thue_suati"] = 0;
                    newrow["thue_nt"] = 0;
                    newrow["thue"] = 0;
                    row["is_show_vat"] = 0;
                    // Add the row to the datatable
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(row);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(newrow);

                    // Update the current view
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                    // iRow_old keeps the previous position so V_Huy can return to it if the new
                    // voucher is cancelled. iRow then points at the appended header.
                    iRow_old = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;
                    // clean neu co
                    txtSoDuKH.Text = "";
                    txtTen_kh.Text = "";
                    TabInfo.SelectedIndex = 0;
                    // Focus is queued at Background priority, so it is applied after the
                    // dispatcher has handled the higher-priority work caused by the row and filter
                    // changes.
                    base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Switches the current voucher to edit mode. It refuses with a message when Tables[0] has
        /// no rows.
        /// </summary>
        private void V_Sua() // Sửa
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(995, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            currActionTask = SmDefine.ActionTask.Edit; // sửa
            // Tạo 1 DS ảo, để chứa param của DS chính temp, trường hợp view --> nhấn nút Sửa --> nhấn nút dbay click vào dgrd1 --> out
            DsVitual = new DataSet();
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());

            IsInEditMode.Value = true;
            // Adjusts which grid fields are visible, as IsVisibilityFieldsXamDataGridBySua_Tien
            // decides.
            IsVisibilityFieldsXamDataGridBySua_Tien();

            TabInfo.SelectedIndex = 0;
            base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
        }

        /// <summary>
        /// Does nothing when the current header has a blank stt_rec. A dialog result of false or
        /// null cancels the copy.
        /// </summary>
        private void V_Copy()
        {
            if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            var frmCopy = new FrmArcthd5Copy();
            var r = frmCopy.ShowDialog();
            if (!(r ?? false)) return;
            OnCopy();
            base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
        }

        /// <summary>
        /// Duplicates the voucher at iRow under a new key. The date comes from the static
        /// FrmArcthd5Copy.ngay_ct set by the dialog. An empty key returns after currActionTask has
        /// already become Copy.
        /// </summary>
        private void OnCopy()
        {
            currActionTask = SmDefine.ActionTask.Copy; // copy
            var stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
            if (string.IsNullOrEmpty(stt_rec)) return;
            DsVitual = StartUpTrans.DsTrans.Copy();
            var row = StartUpTrans.DsTrans.Tables[0].NewRow();
            // Copying ItemArray takes every header value, and the lines below then override the
            // fields that must differ for the new voucher.
            row.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
            row["stt_rec"] = stt_rec;
            row["ngay_ct"] = FrmArcthd5Copy.ngay_ct;
            row["status"] = StartUpTrans.DmctInfo["ma_post"];
            // The filter compares ma_post without quotes and takes the first match, so the status
            // code must exist in tbStatus.
            row["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"].ToString())[0]["ten_post"];

            // ngay_lct follows the new date only when the M_Ngay_lct setting is "0"; otherwise it
            // keeps the copied value.
            if (StartUp.M_Ngay_lct.Trim().Equals("0"))
                row["ngay_lct"] = FrmArcthd5Copy.ngay_ct;
            // The book is chosen again for the new date, with the old ma_qs passed in. With no
            // book, so_ct is left blank instead of taking a new number.
            row["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id, row["ma_qs"].ToString().Trim());
            if (row["ma_qs"].ToString().Trim() != "")
                row["so_ct"] = GetNewSoct(StartupBase.SysObj, row["ma_qs"].ToString());
            else
                row["so_ct"] = "";

            //Xóa cột ten kh thuế
            row["ten_kh_thue"] = "";

            row["is_show_vat"] = 0;

            row["so_cttmp"] = row["so_ct"];
            row["sl_in"] = 0;
            row["doc_ids"] = "";
            row["doc_files"] = "";

            //Tạo thông tin chung trên Master
            StartUpTrans.DsTrans.Tables[0].Rows.Add(row);

            // At this point the detail view is still filtered on the source voucher, so these are
            // its lines. This block must run before the filter changes below.
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                DataTable tables = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();//Get all rows to add another table

                // Thay stt_rec trong table[1] cũ thành stt_rec của lô chứng từ mới
                foreach (DataRow tablesRow in tables.Rows)
                    tablesRow["stt_rec"] = stt_rec;
                // ToTable yields separate rows, so the source lines keep their key. The merged
                // rows carry the new stt_rec and become the new voucher's lines.
                StartUpTrans.DsTrans.Tables[1].Merge(tables, true, MissingSchemaAction.Ignore);
            }

            iRow_old = iRow;
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

            // Update the current view
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            IsInEditMode.Value = true;
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            lblSo_ct_tt.Text = "";

            // The customer lookup is re-run with IsDataChanged false, then VAT settings are copied
            // and focus is set.
            base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                txtMa_kh.SearchInit();
                txtMa_kh.IsDataChanged = false;
                txtMa_kh_PreviewLostFocus(txtMa_kh, null);
                //Copy cấu hình xuất VAT
                CopyVATInfoInPh();
                txtMa_kh.IsFocus = true;
                // IsDataChanged goes back to true only in a second Background callback, queued
                // from inside the first, so it runs after that one has finished.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {  txtMa_kh.IsDataChanged = true; }));
            }));
        }

        /// <summary>
        /// Deletes the current voucher, returning early when its stt_rec is blank. The argument 1
        /// is forwarded to StartUp.DeleteVoucher.
        /// </summary>
        private void V_Xoa()
        {
            if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            Xoa_vc(1);
        }

        /// <summary>
        /// Logs first, then deletes the current voucher in the database and in memory. luu_tbl_xoa
        /// is 1 from V_Xoa and 0 from V_Huy's cancel path. The task becomes Delete only from View
        /// or Save, so a cancelled Add or Copy reaches DeleteVoucher with that task instead.
        /// Whatever happens, it ends in View.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            WritePhLog(SmDefine.ActionTask.Delete, "V_Xoa");
            if (currActionTask == SmDefine.ActionTask.View ||
                currActionTask == SmDefine.ActionTask.Save)
                currActionTask = SmDefine.ActionTask.Delete;
            try
            {
                // Xoa trong SQL table ct, and Xóa trong DataSet

                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                //Xử lý du 13
                StartUpTrans.UpdateTkSd13(1, 0);

                // stt_rec was read from the header view before this call, while the view still
                // showed the voucher being deleted.
                StartUp.DeleteVoucher(stt_rec, txtMa_qs.Text, currActionTask, IsNd51, luu_tbl_xoa);

                // Both views are pointed at row 0's voucher before any row is removed, so they no
                // longer show the rows about to go.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                // Removes by position, which assumes iRow is still the index of the voucher being
                // deleted.
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    // Matching lines are gathered into an array first, so removing them does not
                    // change the collection being enumerated.
                    DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in rows)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                    }
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // If the removed row was the last one, the index steps back. For example,
                    // deleting iRow 3 of 4 rows leaves 3 rows, so iRow becomes 2.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Reached after both success and a caught exception.
            currActionTask = SmDefine.ActionTask.View;
        }
        /// <summary>
        /// Cancels the pending change and closes edit mode. An edit is rolled back from DsVitual.
        /// An unsaved add or copy is deleted, and the voucher shown before it is restored. Any
        /// other task only resets the tab, reloads LoadDataDu13 and returns to View.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            switch (currActionTask)
            {
                case SmDefine.ActionTask.Edit:  //-- Lưu sửa nguyên C.từ
                    string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                    // The current lines are removed before the snapshot is merged back, so the
                    // merge does not pile onto the edited lines.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] rows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow row in rows)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                        }
                    }

                    // The header is overwritten in place from row 0 of the snapshot taken by
                    // V_Sua.
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);

                    var doc_ids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();

                    // Called with the stt_rec and the doc_ids of the restored header.
                    Smdmdoc.Dmdoc.Clean(stt_rec, doc_ids);


                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;
                case SmDefine.ActionTask.Add: // Lưu ADD
                case SmDefine.ActionTask.Copy: // Lưu ADD
                    // Xoa_vc(0) moves iRow while deleting, so the saved iRow_old is put back
                    // afterwards.
                    if (!String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                        Xoa_vc(0);
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iRow_old;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
            }
            TabInfo.SelectedIndex = 0;
            LoadDataDu13();
            currActionTask = SmDefine.ActionTask.View;
        }

        /// <summary>
        /// When C_QS and C_NgayHT both exist, the book is checked first: a result of 1 or 2 shows a
        /// message and stops. Otherwise the voucher gets status 3, the header is written, then the
        /// lines are written, and posting starts on a separate thread. A failed write shows a
        /// message and returns before posting.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                bool bCheckQS = false;
                if (C_QS != null && C_NgayHT != null)
                {
                    // The date is passed as yyyyMMdd, and the user id comes from the first row of
                    // UserInfo.
                    int kiemTra = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                    if (kiemTra == 1)
                    {
                        ExMessageBox.Show(1000, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        bCheckQS = true;
                    }
                    else if (kiemTra == 2)
                    {
                        ExMessageBox.Show(1005, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        bCheckQS = true;
                    }
                }
                if (!bCheckQS) // Neu KO truc trac
                {
                    // Status is set on the in-memory header before the write, so it remains 3 in
                    // the DataSet even if the write fails.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3; // save DB  status =3
                    // Clone copies only the schema, so exactly one header row, the current one, is
                    // sent.
                    DataTable dtPH = StartUpTrans.DsTrans.Tables[0].Clone();
                    dtPH.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                    if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtPH, "stt_rec;row_id"))
                    {
                        ExMessageBox.Show(1010, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    DataTable dtCT = StartUpTrans.DsTrans.Tables[1].Clone();
                    // Each line is stamped with the header's date, number and voucher type. This
                    // changes the in-memory lines too, not just the copies sent.
                    foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView) // Thay đổi ma_ct , ngay_ct theo view hien tai
                    {
                        row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                        row["ma_ct"] = StartUpTrans.Ma_ct;
                        dtCT.Rows.Add(row.Row.ItemArray);
                    }

                    if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtCT, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1010, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // The key is read on the UI thread. The worker stores it in postStt_rec and
                    // then calls Post.
                    string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    new Thread(() => { postStt_rec = _stt_rec1; Post(); }).Start();
                    // The log is written as soon as the thread starts, without waiting for Post to
                    // finish.
                    WritePhLog(SmDefine.ActionTask.Edit, "V_HuyHD");
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}

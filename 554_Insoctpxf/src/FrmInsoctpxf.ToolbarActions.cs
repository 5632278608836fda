/*
 * Runs the voucher form's toolbar commands and the field handlers behind them. Post and Xoa_vc run
 * stored procedures for the current voucher; V_Tim, V_Xem and V_Huy choose or restore which
 * voucher is shown. The lost-focus handlers copy lookup rows into the master record and recompute
 * detail amounts. All of them share StartUpTrans.DsTrans: Tables[0] holds masters and Tables[1]
 * details, both DefaultViews filtered to one stt_rec so DefaultView[0] is the current voucher.
 * iRow indexes that voucher in Tables[0].Rows, and currActionTask decides whether the amount
 * handlers run.
 */
using JalroTra;
using Smdmdoc;
using SmVoucherLib;
using Infragistics.Windows.DataPresenter;
using System;
using System.Windows;
using System.Windows.Input;
using static JalroTra.Sys;
using LordeVik;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Infragistics.Windows.Editors;
using SmDefine;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Linq;
using ArapLib;

namespace Insoctpxf
{
    public partial class FrmInsoctpxf : FormTrans
    {
        #region Command Function
        /// <summary>
        /// Each thread keeps its own copy of this field; on a thread that never set it, it stays
        /// null and Post falls back to the master view's current row.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        private void Post()
        {
            // Posting and Posted bracket the procedure call; with no try block, Posted runs only
            // if ExcuteNonQuery returns without throwing.
            VoucherAction.Posting();
            // The procedure name is formatted into the command text, not passed as a parameter.
            // Post_store[2] replaces the default name only when the array has at least three
            // entries.
            string str_Post = "exec [dbo].{0} @stt_rec";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                str_Post = string.Format(str_Post, StartUpTrans.Post_store[2]);
            else
                str_Post = string.Format(str_Post, "[Poctpxf-Post]");
            SqlCommand scommand = new SqlCommand(str_Post);
            // stt_rec is sent as char(11): the key captured before a posting thread started, else
            // the first row of the master view.
            scommand.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = postStt_rec ?? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            Sql.ExcuteNonQuery(scommand);
            VoucherAction.Posted();
        }
        /// <summary>
        /// Refreshes stock figures for one detail record against the current master row.
        /// </summary>
        private void UpdateTonKho(DataRecord rec)
        {
            InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }
        private void UpdateTonKho()
        {
            UpdateTonKho("1");
        }

        /// <summary>
        /// Static so it can run without a form instance. It runs when M_TON_KHO13 is "2" or equals
        /// the argument. With option "1", only the parameterless overload (argument "1") runs it,
        /// while the "2" calls after search and delete do nothing. With option "2", every call
        /// runs.
        /// </summary>
        public static void UpdateTonKho(string is_updateall)
        {
            if (Option.M_TON_KHO13 == "2" || Option.M_TON_KHO13 == is_updateall)
                InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }
        /// <summary>
        /// Shows the filter dialog modally. The stock refresh is queued at Background priority, so
        /// it runs after the dialog's own changes are dispatched.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.Search;
                FrmTim frm = new FrmTim(StartUpTrans.filterId, StartUpTrans.filterView);
                // Any language other than "V" gets an English title.
                if (M_LAN != "V")
                    frm.Title = "Search";
                frm.ShowDialog();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateTonKho("2");

                }), DispatcherPriority.Background);
            }
            catch (Exception exp)
            {
                SmErrorLib.ErrorLog.CatchMessage(exp);
            }
            // Sits outside the try, so the buttons are reloaded even when the search failed and
            // the error was logged.
            LoadButtonPhatHanh();
        }
        private void V_Xem()
        {
            currActionTask = ActionTask.Search;
            // Works on a copy with row 0 removed, so that row stays out of the browse list and the
            // live table is untouched.
            DataTable DtTrans = StartUpTrans.DsTrans.Tables[0].Copy();
            DtTrans.Rows.RemoveAt(0);
            FormView frmView = new FormView(JalroTra.StartupBase.SysObj, DtTrans.DefaultView,
                    StartUpTrans.DsTrans.Tables[1].DefaultView,
                    StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
            frmView.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString());
            if (M_LAN != "V") frmView.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString());
            frmView.ListFieldSum = "t_tt_nt;t_tt";
            FreeCodeFieldLib.InitFreeCodeField(JalroTra.StartupBase.SysObj, frmView.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            frmView.frmBrw.LanguageID = "InsoctpxfXemView";
            frmView.ShowDialog();

            if (frmView.DataGrid.ActiveRecord != null)
            {
                int iIndex = (frmView.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Index;
                if (iIndex >= 0)
                {
                    // The browse index is shifted by one to address the original Rows, which still
                    // hold the row the copy dropped. For example, browse index 0 gives iRow 1.
                    FrmInsoctpxf.iRow = iIndex + 1;
                    string value = (frmView.DataGrid.DataSource as System.Data.DataView)[iIndex]["stt_rec"].ToString();
                    // Filtering both views to the chosen stt_rec makes it DefaultView[0] of master
                    // and detail. The key is concatenated inside quotes.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + value + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + value + "'";
                }
            }
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Leaves edit mode and undoes the pending action. It always ends in View with the buttons
        /// and balances reloaded.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            switch (currActionTask)
            {
                case SmDefine.ActionTask.Edit:
                    // Edit is undone from the DsVitual snapshot. The detail rows for this stt_rec
                    // are removed first, so the merge below does not put the saved rows next to
                    // the edited ones.
                    string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] selectedRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow row in selectedRows)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                        }
                    }
                    // Overwrites the whole master row at iRow with the saved values, so iRow must
                    // still point at the edited voucher.
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                    string doc_ids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                    Dmdoc.Clean(stt_rec, doc_ids);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;
                case SmDefine.ActionTask.Add:
                case SmDefine.ActionTask.Copy:
                    StartUp.currActionTask = SmDefine.ActionTask.View;
                    // An unsaved new or copied voucher is deleted through the normal delete path
                    // with Luu_tbl_xoa 0. The view then returns to the row that was current before
                    // the add, iOldRow.
                    Xoa_vc(0);
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iOldRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
            }
            currActionTask = SmDefine.ActionTask.View;
            LoadButtonPhatHanh();
            LoadDataDu13();
        }
        private void V_Xoa()
        {
            // A blank key means there is no voucher to delete, so nothing is logged.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            base.WritePhLog(SmDefine.ActionTask.Delete, "V_Xoa");
            Xoa_vc(1);
        }
        
        /// <summary>
        /// Deletes the current voucher on the server and then locally, and moves the view to a
        /// neighbouring row. luu_tbl_xoa is 1 from the delete button and 0 when an unsaved voucher
        /// is cancelled.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            // Only View and Search switch to Delete, and only in Delete does the numbering
            // rollback below run. A call made during Add or Copy keeps its task. The task is reset
            // to View at the end, even after an exception.
            if (currActionTask == SmDefine.ActionTask.View || currActionTask == SmDefine.ActionTask.Search)
                currActionTask = SmDefine.ActionTask.Delete;
            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUpTrans.UpdateTkSd13(1, 0);
                string str_Delete = "DeleteVoucher";
                // Process_Store[12] replaces the default procedure when the array has at least 13
                // entries. Only a name containing deletevoucher_ex, in any letter case, gets the
                // @Luu_tbl_xoa argument in its text.
                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 12)
                    str_Delete = StartUpTrans.Process_Store[12];
                if (str_Delete.ToLower().Contains("deletevoucher_ex"))
                    str_Delete = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa;", str_Delete);
                else
                    str_Delete = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec;", str_Delete);
                SqlCommand scommand = new SqlCommand(str_Delete);
                scommand.Parameters.Add("@cMa_ct", System.Data.SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
                scommand.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = stt_rec;
                scommand.Parameters.Add("@Luu_tbl_xoa", System.Data.SqlDbType.Int).Value = luu_tbl_xoa;
                Sql.ExcuteNonQuery(scommand);

                // This second step runs Post_store[3], or the default procedure, for the same
                // stt_rec.
                if (IsNd51)
                {
                    str_Delete = "exec [dbo].{0} @stt_rec;";
                    if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 3)
                        str_Delete = string.Format(str_Delete, StartUpTrans.Post_store[3]);
                    else
                        str_Delete = string.Format(str_Delete, "[POCTPXF-PostCTHHD]");
                    scommand = new SqlCommand(str_Delete);
                    // The statements appended here run in the same batch after the procedure. For
                    // series txtMa_qs they read both counters from dmqs and decrement them. If the
                    // decremented values match, the date becomes ngay_qs1. Otherwise it becomes
                    // the latest ngay_ct in cthhd for that series with a non-null so_ct. Example:
                    // so_ct 101 and so_ct1 100 become 100 and 99, which differ, so the cthhd date
                    // is used and so_ct is stored as 100. so_ct1 is read but never written back.
                    if (currActionTask == SmDefine.ActionTask.Delete)
                    {
                        scommand.CommandText += " DECLARE @ngay_ct smalldatetime;";
                        scommand.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                        scommand.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                        scommand.CommandText += " IF @so_ct = @so_ct1";
                        scommand.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                        scommand.CommandText += " ELSE";
                        scommand.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                        scommand.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                        scommand.Parameters.Add("@ma_qs", System.Data.SqlDbType.NVarChar).Value = txtMa_qs.Text.Trim();
                    }
                    scommand.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = stt_rec;
                    Sql.ExcuteNonQuery(scommand);
                }

                // Both views are moved to row 0's key before Rows[iRow] is removed, so
                // DefaultView[0] never refers to the row being dropped.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    // Detail rows are matched by the key captured at the start, because the master
                    // row holding it is already gone.
                    DataRow[] selectedRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in selectedRows)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                    }
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Keeps iRow in range after the removal. For example, with five rows and iRow
                    // 4, four rows remain, 4 > 3, so iRow becomes 3; a middle index stays and
                    // lands on the next voucher.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                // Queued at Background priority so the stock refresh runs after the new row is
                // shown.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateTonKho("2");

                }), DispatcherPriority.Background);
            }
            catch (Exception exp)
            {
                SmErrorLib.ErrorLog.CatchMessage(exp);
            }
            currActionTask = SmDefine.ActionTask.View;
        }

        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            // Sua_tkthue always mirrors Sua_Thue, which is taken from the check box.
            IsCheckedSua_Thue.Value = ChkSuaThue.IsChecked.Value;
            IsCheckedSua_tkthue.Value = IsCheckedSua_Thue.Value;
        }

        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {

            // The three per-line tax columns stay visible only when M_MUTI_TAX_HDDT is "1". The
            // language is reapplied afterwards.
            if (StartUp.M_MUTI_TAX_HDDT != "1")
            {
                GrdCt.FieldLayouts[0].Fields["ma_thue_i"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["thue_suati"].Visibility = Visibility.Collapsed;
                GrdCt.FieldLayouts[0].Fields["tk_thue_i"].Visibility = Visibility.Collapsed;
            }
            ChangeLanguage();
        }

        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            // Only a trimmed "1" counts as true; blank or any other value gives false.
            IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() == "1" ? true : false;
        }

        #endregion
        /// <summary>
        /// Runs only in edit mode with a resolved customer. It also runs when the same field is
        /// left again unchanged, but then only the discount-term part at the end runs.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            if (this.txtMa_kh.RowResult == null || string.IsNullOrEmpty(this.txtMa_kh.Text.Trim()))
                return;
            if (this.txtMa_kh.IsDataChanged)
            {
                DataRow row = this.txtMa_kh.RowResult;
                // A null sender marks a call made from code. Resetting the tax-edit flags, setting
                // sua_ma_kh and showing the info form happen only when the user actually left the
                // field.
                if (sender != null)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_kh_thue"] = 0;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_show_vat"] = 0;
                    sua_ma_kh = true;
                }                
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_show_vat"] = 0;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_kh"] = this.txtMa_kh.RowResult["loai_kh"].ToString().Trim();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh"] = this.txtMa_kh.RowResult["ten_kh"];
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh2"] = this.txtMa_kh.RowResult["ten_kh2"];
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"] = this.txtMa_kh.RowResult["han_tt"];
                // When M_ong_ba is "0", the contact is always replaced by the customer's doi_tac;
                // otherwise it is filled only while blank.
                if (StartUpTrans.M_ong_ba == "0")
                    txtOng_ba.Text = this.txtMa_kh.RowResult["doi_tac"].ToString();
                else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                    txtOng_ba.Text = this.txtMa_kh.RowResult["doi_tac"].ToString();
                // A customer with an account sets ma_nx. The ma_nx handler is then called directly
                // with nulls so its name fields are filled at once.
                if (this.txtMa_kh.RowResult["tk"].ToString().Trim() != "")
                {

                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"] = this.txtMa_kh.RowResult["tk"];
                    this.txtMa_nx_PreviewLostFocus(null, null);
                }
                                
                UpdateVATInfo(row, sender);                
                if (sender != null)
                {
                    bool showKHInfoFrm = true;
                    // The info form opens when the customer's tax code, address or name is blank.
                    if (!string.IsNullOrEmpty(row["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(row["dia_chi"].ToString().Trim()) && !string.IsNullOrEmpty(row["ten_kh"].ToString().Trim()))
                    {
                        showKHInfoFrm = false;
                    }
                    if (showKHInfoFrm)
                        ShowFrmKHInfo();
                }
                // Focus is moved at Background priority so it runs after the current focus change
                // has finished.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate { this.txtDia_chi.Focus(); }));
                LoadDataDu13();
            }

            DataRowView dv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            // Reloads the discount term from the customer's ma_thck on every pass. ht_tt is filled
            // from it only when blank, so a value the user entered is kept.
            this.txtHan_ck.Text = this.txtMa_kh.RowResult["ma_thck"].ToString().Trim();
            this.txtHan_ck.SearchInit();
            if (this.txtHan_ck.RowResult != null && string.IsNullOrEmpty(dv["ht_tt"].ToString().Trim()))
                dv["ht_tt"] = this.txtHan_ck.RowResult["ht_tt"].ToString().Trim();
        }

        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            // When the address field may not take focus, a synthetic Tab or Shift+Tab is sent so
            // focus moves on in the direction the user was going.
            if (!this.txtDiaChiFocusable)
            {
                if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Shift)
                    Win32.SendKey(ModifierKeys.Shift, Key.Tab);
                else
                    Win32.SendKey(ModifierKeys.None, Key.Tab);
            }
        }
        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A blank account leaves the names as they are, but the balances are still reloaded.
            if (!string.IsNullOrEmpty(this.txtMa_nx.Text.Trim()))
            {
                this.txtMa_nx.SearchInit();
                if (this.txtMa_nx.RowResult != null)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx"] = this.txtMa_nx.RowResult["ten_nx"].ToString();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_nx2"] = this.txtMa_nx.RowResult["ten_nx2"].ToString();
                }
            }
            LoadDataDu13();
        }
        /// <summary>
        /// Sets Voucher_Ma_nt1 to true only when M_RELEASED_FC is "1" and either the base currency
        /// is VND or the voucher currency is VND. Example: with base USD and released "1", voucher
        /// VND gives true and EUR gives false. An empty currency can only match the first case.
        /// </summary>
        private void binding_ma_nt1(string ma_nt_ph)
        {
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (Option.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else
                    Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (Option.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else if (!Option.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND"))
                    Voucher_Ma_nt1.Value = true;
                else
                    Voucher_Ma_nt1.Value = false;
            }
        }
        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Nothing runs until Voucher_Ma_nt0 exists, and after that only for a changed code
            // that resolved to a row.
            if (Voucher_Ma_nt0 == null)
                return;            
            if (this.txtma_nt.IsDataChanged && this.txtma_nt.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = this.txtma_nt.RowResult["loai_tg"];                
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(Option.M_MA_NT0);
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                IsVisibilityFieldsXamDataGridByMa_NT(this.txtma_nt.Text.Trim());
                // The base currency has rate 1 in both the field and the row. Any other currency
                // takes its rate for the document date, written to the field only.
                if (this.txtma_nt.Text == Option.M_MA_NT0)
                {
                    this.txtTy_gia.Value = 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                }
                else
                    this.txtTy_gia.Value = StartUp.GetRates(this.txtma_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(this.txtNgay_ct.Value).Date);
                
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                // The invoice rate is cleared so it is derived again for the new currency before
                // the amounts are recalculated.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                SetLabelTyGiaHD();
                CalculateTyGia();
            }
        }
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            // setTy_gia_hd runs before the Delete/Search guard, so it still runs in those modes.
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.Search)
                return;
            if (this.txtTy_gia.Value == DBNull.Value)
                this.txtTy_gia.Value = 0;
            // Amounts are recalculated only when the numeric value differs from the old one.
            // Flipping Ty_Gia_ValueChange signals the change, since only its toggling carries
            // meaning.
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                CalculateTyGia();
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }

        }
        /// <summary>
        /// A zero rate leaves every amount unchanged. For each detail line, quantity comes from the
        /// grid cell and price from the row. Example: quantity 3, gia_nt 12.5, rate 2 gives tien_nt
        /// 37.5, tien 75 and gia 25, each rounded to its own precision.
        /// </summary>
        private void CalculateTyGia()
        {
            decimal ty_gia = 0;
            ty_gia = txtTy_gia.nValue;
            if (ty_gia != 0)
            {                
                for (int j = 0; j < this.GrdCt.Records.Count; j++)
                {
                    DataRecord rec = this.GrdCt.Records[j] as DataRecord;
                    DataRowView drDetail = rec.DataItem as DataRowView;
                    decimal gia;
                    gia = 0;
                    decimal tien_nt2 = 0;
                    decimal so_luong;
                    so_luong = 0;
                    // A value that fails to parse leaves 0, so that line's stored amounts are not
                    // overwritten.
                    decimal.TryParse(rec.Cells["so_luong"].Value.ToString(), out so_luong);
                    decimal.TryParse(drDetail["gia_nt"].ToString(), out gia);
                    if (so_luong * gia != 0)
                    {
                        tien_nt2 = LorlaNor.SysFunc.Round(so_luong * gia, StartUpTrans.M_ROUND_NT);
                        drDetail["tien_nt"] = tien_nt2;
                    }

                    // tien_nt2 is still 0 when quantity or price is zero, so tien keeps its old
                    // value in that case.
                    if (tien_nt2 * ty_gia != 0)
                        drDetail["tien"] = LorlaNor.SysFunc.Round(tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                        
                    if (gia * ty_gia != 0)
                        drDetail["gia"] = LorlaNor.SysFunc.Round(gia * ty_gia, StartUpTrans.M_ROUND_GIA);
                }
                // With per-line tax enabled, each line's tax is recomputed from the new amounts
                // before the totals are rebuilt.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    foreach (DataRecord rec in this.GrdCt.Records)
                        UpdateTienThue(rec);
                }
                UpdateTotal();
            }
        }
        private void txtT_thue_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.Search)
                return;
            // In the base currency the tax is copied unchanged; otherwise it is converted at the
            // field rate. For example, 10 at rate 2.5 gives 25, rounded with M_ROUND.
            if (this.txtma_nt.Text.Trim().Equals(Option.M_MA_NT0))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"];
            else
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = LorlaNor.SysFunc.Round(JalroTra.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"]) * this.txtTy_gia.nValue, StartUpTrans.M_ROUND);
            decimal t_tien_nt = 0;
            decimal t_thue_nt = 0;

            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"].ToString(), out t_tien_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);
            // The total is written through Rows[iRow], which is the same row as DefaultView[0]
            // only while iRow points at the shown voucher.
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = t_tien_nt + t_thue_nt;

        }
        private void txtT_thue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.Search)
                return;
            decimal t_tien = 0;
            decimal t_thue = 0;
            // An unparseable amount counts as 0 in the total.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"].ToString(), out t_tien);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out t_thue);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = t_tien + t_thue;
        }

        private void txtThue_suat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.Search)
                return;
            // A changed tax rate rebuilds the totals through UpdateTotal with its flag set.
            UpdateTotal(true);
        }
    }
}

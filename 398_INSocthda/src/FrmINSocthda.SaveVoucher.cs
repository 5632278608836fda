/*
 * Validates and saves the sales invoice currently open in the form, with V_Nhan as the whole save
 * path. It first checks the invoice book, the note length, the detail-row limit and the tax
 * fields, and writes those results back into the header row (table 0) and the detail rows (table
 * 1) of StartUpTrans.DsTrans. After CheckValid passes it copies base-currency amounts, renumbers
 * the details and writes the header, detail and optional "Ex" tables. Unless IsSequenceSave is
 * set, it then reads the server's check codes from StartUp.CheckData and stops at the first
 * blocking one. Only when nothing blocks does it advance the number sequences, post on a worker
 * thread and leave edit mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using JalroTra;

using static JalroTra.Sys;


using SmDefine;
using SmVoucherLib;
using SmErrorLib;

using LorlaNor;
using LordeVik;
using CALMEVIA;
using SmReport;


using System.Data;
using System.Windows.Threading;


using ArapLib;
using InvtLib;

using System.Data.SqlClient;
using System.Threading;

using FA11Einvoice;

namespace INSocthda
{
    public partial class FrmINSocthda : FormTrans
    {
        #region V_Nhan
        /// <summary>
        /// Runs the save for the open voucher. Early checks that fail show a message and return
        /// before anything is written to the database. IsSequenceSave skips the UI steps: the grid
        /// commit, the focus check, the status reset, the server-side checks and the row
        /// reordering. Any exception inside the main try block is only passed to
        /// ErrorLog.CatchMessage, and then LoadButtonPhatHanh is skipped.
        /// </summary>
        private void V_Nhan()
        {
            // ph is the live header row, so every assignment to ph below changes table 0 directly,
            // even when the save is later abandoned.
            DataRowView ph= StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            
            //check Quyen so HD
            gbInv.txtMa_qs.SearchInit();
            // SearchInit refreshes RowResult from the book code typed in the field. A null result
            // or a failed lost-focus check shows message 4745, and the else branch holding the
            // whole save is skipped.
            if (gbInv.txtMa_qs.RowResult == null || !gbInv.txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(4745, "Quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                //update mau, ky hieu cua hddt            
                if (GetSd_hddt_yn(gbInv.txtMa_qs.RowResult["is_hddt"]) == 1)
                {
                    // When the book's is_hddt flag gives GetSd_hddt_yn a value of 1, the header
                    // takes the template and series from the book row and copies the invoice
                    // number from the number field. Otherwise all three fields are set to empty
                    // strings.
                    ph["mau_hddt"] = gbInv.txtMa_qs.RowResult["mau_hd"].ToString();
                    ph["so_seri_hddt"] = gbInv.txtMa_qs.RowResult["so_seri"].ToString();
                    ph["so_ct_hddt"] = gbInv.txtSo_ct.Text;
                }
                else
                {
                    ph["mau_hddt"] = string.Empty;
                    ph["so_seri_hddt"] = string.Empty;
                    ph["so_ct_hddt"] = string.Empty;
                }
                //check noi dung ghi chu nhieu hon 126
                if (txtxuly.Text.Trim().Equals("2") && txtghi_chu_hddt.Text.Trim().Length > 126)
                {
                    // With xuly set to "2" the note must fit in 126 characters after trimming, so
                    // 127 characters stops the save here.
                    ExMessageBox.Show(9042020, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Switches to the e-invoice tab first, so that the focus request below has a
                    // visible control to land on.
                    TabInfo.SelectedItem = tabHDDT;
                    // Selecting and focusing is deferred to Background priority, so it runs after
                    // the dispatcher has done the pending tab switch and the message box has
                    // closed.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(() =>
                        {
                            txtghi_chu_hddt.SelectAll();
                            txtghi_chu_hddt.Focus();
                        }));
                    return;
                }

                // Called with the trimmed ma_nt before any tax or total work. The totals computed
                // later may depend on the invoice rate it sets.
                setTy_gia_hd(ph["ma_nt"].ToString().Trim());

                #region Gioi han so dong chi tiet cua hoa Don
                // The detail-row limit applies only when tinh_trang_hddt is exactly one of these
                // four strings. Any other value, or an untrimmed one such as "1 ", skips the
                // limit.
                string[] Es_einvoice = new string[] { "0", "1", "8", "9" };
                if (Es_einvoice.Any(x => x == ph["tinh_trang_hddt"].ToString()))
                {
                    // The limit also needs IsFastEinvoice to be true for the header's ma_dvcs. For
                    // example, with M_LIMIT_HDDT_CT at 20, a view of 21 rows shows message 8015
                    // and returns, while 20 rows pass.
                    if (IsFastEinvoice(ph["ma_dvcs"].ToString()))
                    {
                        // Counts the visible rows of the detail DefaultView, which is the same
                        // view the tax loops below walk through.
                        int soDong_hd = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                        if (soDong_hd > StartUp.M_LIMIT_HDDT_CT)
                        {
                            ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }

                }
                #endregion

                // When M_MUTI_TAX_HDDT is "1", each detail row keeps its own tax code and the
                // header copies its tax from the first row. Otherwise the header's tax fields are
                // pushed down onto every row.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    // With no detail rows the header tax fields are left as they are, because
                    // there is no first row to read from.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // The header takes the tax code, rate and account of the first row in the
                        // view's current order, before any row is cleared in the loop below.
                        ph["ma_thue"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
                        ph["thue_suat"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
                        ph["tk_thue_co"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"];
                        foreach (DataRowView vt in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            string ck = vt["km_ck"].ToString().Trim();
                            string loai_vt = vt["loai_vt"].ToString().Trim();
                            // Rows whose loai_vt is "81" or whose km_ck is "1" or "2" lose their
                            // tax code and account, and their rate and both tax amounts are set to
                            // zero.
                            if (loai_vt == "81" || ck == "1" || ck == "2")
                            {
                                vt["ma_thue_i"] = "";
                                vt["thue_suati"] = 0;
                                vt["thue"] = 0;
                                vt["thue_nt"] = 0;
                                vt["tk_thue_i"] = "";
                            }
                        }
                    }
                }
                else
                {
                    // Every detail row takes the tax account, tax code and rate from the header
                    // controls, which overwrites any value the row had before.
                    foreach (DataRowView vt in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        vt["tk_thue_i"] = txtTk_thue_co.Text;
                        vt["ma_thue_i"] = txtMa_thue.Text;
                        vt["thue_suati"] = txtThue_suat.nValue;
                        string ck = vt["km_ck"].ToString().Trim();
                        string loai_vt = vt["loai_vt"].ToString().Trim();
                        string ma_loai = vt["ma_loai"].ToString().Trim();
                        // Here ma_loai "90" is a fourth exclusion. Only the code and the account
                        // are cleared, so the rate set just above stays on the row, unlike the
                        // multi-tax branch, which also zeroes the rate and the amounts.
                        if (ma_loai == "90" || loai_vt == "81" || ck == "1" || ck == "2")
                        {
                            vt["ma_thue_i"] = "";
                            vt["tk_thue_i"] = "";
                        }
                    }
                }
                // When ma_gd_hd is "2", the issue slip reuses the invoice's book and number, so
                // the slip fields are filled from ma_qs and so_ct.
                string ma_gd_hd = ph["ma_gd_hd"].ToString().Trim();
                if (ma_gd_hd == "2")
                {
                    ph["ma_qs_px"] = ph["ma_qs"];
                    ph["so_ct_px"] = ph["so_ct"];
                }
                // The slip number is always padded to So_ct_length through StartUp.PadLeft,
                // whether it was copied above or typed in.
                ph["so_ct_px"] = StartUp.PadLeft(ph["so_ct_px"], StartUp.So_ct_length);
                #region try
                try
                {
                    // Skipped during a sequence save, which has no user editing in the grid to
                    // commit.
                    if (!IsSequenceSave)
                    {
                        // Commits the grid cell being edited, so its value reaches the detail
                        // DataView before validation and the totals read it.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                        //Lost focus lại textbox
                        if (Keyboard.FocusedElement != null && Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                        {
                            // If the keyboard focus is in an autocomplete box whose parent lookup
                            // control rejects the value on lost focus, the save stops quietly, and
                            // the header fields set above stay changed.
                            TextBoxAutoComplete temp = Keyboard.FocusedElement as TextBoxAutoComplete;
                            if (temp.ParentControl != null)
                            {
                                if (!temp.ParentControl.CheckLostFocus())
                                    return;
                            }
                        }
                    }
                    // ma_gd is set to "1" before CheckValid, so the validation already sees it.
                    ph["ma_gd"] = "1";
                    #region Check Valid
                    // If CheckValid fails, the rest of the save is skipped and only
                    // LoadButtonPhatHanh runs. CheckValid is expected to show its own message.
                    if (CheckValid())
                    {
                        // An empty unit code is filled from the M_MA_DVCS option. The status name
                        // is looked up in tbStatus by matching ma_post to the header's status, and
                        // the first match is taken.
                        if (!IsSequenceSave)
                        {
                            if (string.IsNullOrEmpty(ph["ma_dvcs"].ToString()))
                                ph["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
                            ph["ten_act"] = StartUpTrans.tbStatus.Select("ma_post =" + ph["status"].ToString())[0]["ten_act"];
                        }

                        DateTime ngay_ct = (DateTime)ph["ngay_ct"];

                        #region Update data to dataSource
                        //Update when save fc to fc

                        string ma_nt = ph["ma_nt"].ToString();

                        // When the voucher's currency equals the base currency option M_MA_NT0,
                        // the base-currency columns are overwritten from their _nt twins, so both
                        // sets of figures are the same. For example, tien_nt2 = 500000 gives tien2
                        // = 500000.
                        if (JalroTra.Sys.Option.M_MA_NT0 == ma_nt)
                        {
                            // Copies the unit price, amount and discount of every visible detail
                            // row.
                            foreach (DataRowView vt in StartUpTrans.DsTrans.Tables[1].DefaultView)
                            {
                                vt["gia2"] = vt["gia_nt2"];
                                vt["tien2"] = vt["tien_nt2"];
                                vt["ck"] = vt["ck_nt"];
                            }

                            // dr1 is the same header row as ph, so these header totals take their
                            // _nt values in place.
                            DataRowView dr1 = ph;
                            dr1["t_tien2"] = dr1["t_tien_nt2"];
                            dr1["t_ck"] = dr1["t_ck_nt"];
                            dr1["t_tien_sau_ck"] = dr1["t_tien_sau_ck_nt"];
                            dr1["t_thue"] = dr1["t_thue_nt"];
                            dr1["t_tt"] = dr1["t_tt_nt"];
                        }
                        #endregion

                        #region Update data
                        // ph_data is again the first row of the header view, which is the same row
                        // as ph.
                        DataRowView ph_data = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                        // A blank ma_so_thue_dmkh forces isrecieve_mail to 0 for this voucher.
                        if (ph_data["ma_so_thue_dmkh"].ToString().Trim() == "") ph_data["isrecieve_mail"] = 0;

                        // If the book lookup has no RowResult at this point, it is run again, and
                        // sd_hddt_yn is filled from the book's is_hddt only when a row is found.
                        if (gbInv.txtMa_qs.RowResult == null)
                        {
                            gbInv.txtMa_qs.SearchInit();
                            var grdPh = gbInv.txtMa_qs.RowResult;
                            if (grdPh != null)
                                ph_data["sd_hddt_yn"] = GetSd_hddt_yn(grdPh["is_hddt"]);
                        }
                        #endregion

                        // Tax is spread over the detail rows only for an interactive save of a
                        // voucher not flagged IsInEInvoice. Sum_all then recalculates the totals
                        // in every case.
                        if (!IsSequenceSave && !IsInEInvoice.Value)
                        {
                            PhanBoThueInCT_CBTien();
                        }
                        Sum_all();

                        // Reads from a new unfiltered DataView, so the result ignores the form's
                        // DefaultView filter. It keeps only live rows whose trimmed stt_rec
                        // matches the header, sorted by stt_rec0 compared as strings.
                        DataRowView[] arrCtTrans = (from x in new DataView(StartUpTrans.DsTrans.Tables[1]).Cast<DataRowView>()
                                                    where (x.Row.RowState != DataRowState.Detached && x.Row.RowState != DataRowState.Deleted) && x["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()
                                                    orderby x["stt_rec0"].ToString()
                                                    select x).ToArray();
                        // Renumbers the rows in that order with the counters 1, 2, 3 and so on,
                        // formatted by M_FORMAT_STT_REC0, and copies dvt into dvt1 on each row.
                        for (int i = 0; i < arrCtTrans.Length; i++)
                        {
                            arrCtTrans[i]["dvt1"] = arrCtTrans[i]["dvt"];
                            arrCtTrans[i]["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, (i + 1));
                        }

                        // Applies the defaults for the trimmed ma_gd_hd after renumbering and
                        // before the snapshots below are taken, so the saved tables carry its
                        // changes.
                        Ma_gd_hd_UpdateDef(ph["ma_gd_hd"].ToString().Trim());

                        #region Save data to Temp tables
                        // Clone keeps the schema, so an empty detail view still gives
                        // UpdateCtTable a table with the right columns. Otherwise the visible rows
                        // are copied into a separate table.
                        DataTable ct = StartUpTrans.DsTrans.Tables[1].Clone();
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                            ct = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable().Copy();
                        #endregion

                        #region Save data to Ph file
                        // Builds a one-row copy of the header. The changes below go only into the
                        // saved row, not into the row on screen.
                        DataTable daTable = StartUpTrans.DsTrans.Tables[0].Clone();
                        daTable.Rows.Add(ph.Row.ItemArray);
                        // An interactive save stores status 0. A sequence save keeps the status
                        // the header already has.
                        if (!IsSequenceSave)
                            daTable.Rows[0]["status"] = 0;
                        // The original customer name is kept in ten_kh_ph before ten_kh is
                        // replaced by the tax customer name when that name is not blank.
                        daTable.Rows[0]["ten_kh_ph"] = daTable.Rows[0]["ten_kh"];
                        if (daTable.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
                            daTable.Rows[0]["ten_kh"] = daTable.Rows[0]["ten_kh_thue"];
                        // Unless stt_mau_temlate equals 123, ma_tt is derived from the payment
                        // field. If the result is blank, it falls back to the M_HTTT option.
                        if (!stt_mau_temlate.Equals(123))
                            daTable.Rows[0]["ma_tt"] = LorlaNor.SysFunc.GetMaHTTT(txtma_thck.Text.Trim());
                        if (daTable.Rows[0]["ma_tt"].ToString().Trim() == "")
                            daTable.Rows[0]["ma_tt"] = LorlaNor.SysFunc.GetMaHTTT(StartupBase.SysObj.GetOption("M_HTTT").ToString().Trim());
                        #endregion

                        #region Save TempTable
                        // The header is written to the table named by m_phdbf and matched on
                        // stt_rec. On failure, message 475 is shown and the method returns.
                        if (!SmVoucherLib.DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", daTable, "stt_rec;row_id"))
                        {
                            ExMessageBox.Show(475, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        // The details are written to the table named by m_ctdbf for this stt_rec.
                        // If this step fails, the header written just before stays in the
                        // database.
                        if (!SmVoucherLib.DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), ct, ph["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(475, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        // The extension table name is the header table name plus "Ex". It is
                        // written only when Schema.IsExist finds it, and it receives the same
                        // one-row header copy.
                        string table_name = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
                        if (JalroTra.Sql.Schema.IsExist(table_name))
                        {
                            if (!SmVoucherLib.DataProvider.UpdateCtTable(table_name, daTable, daTable.DefaultView[0]["stt_rec"].ToString()))
                            {
                                ExMessageBox.Show(475, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                                return;
                            }
                        }

                        #endregion

                        // break_flag collects every reason to stop from here on. Once it is set,
                        // the check loop ends and the numbering, posting and mode change are
                        // skipped.
                        bool break_flag = false;
                        #region Check Save 
                        // All server-side checks and the number updates run only on an interactive
                        // save. A sequence save goes straight to posting.
                        if (!IsSequenceSave)
                        {
                            // An invoice rate is required when the base currency is not "VND" and
                            // sd_hddt_yn is "1", and either M_RELEASED_FC is "0", or M_RELEASED_FC
                            // is "1" and the voucher's own currency is also not "VND".
                            if ((!JalroTra.Sys.Option.M_MA_NT0.Equals("VND")
                                  && StartUp.M_RELEASED_FC.Equals("1") && ph["sd_hddt_yn"].ToString().Trim() == "1"
                                  && !ph["ma_nt"].ToString().Trim().Equals("VND"))
                                || (!JalroTra.Sys.Option.M_MA_NT0.Equals("VND")
                                    && StartUp.M_RELEASED_FC.Equals("0") && ph["sd_hddt_yn"].ToString().Trim() == "1"))
                            {
                                decimal ty_gia_hd_temp = 0;

                                // Text that does not parse leaves the rate at 0, so an empty or
                                // invalid rate fails the same way as a zero or negative one.
                                decimal.TryParse(ph["ty_gia_hd"].ToString(), out ty_gia_hd_temp);
                                if (ty_gia_hd_temp <= 0)
                                {
                                    ExMessageBox.Show(191104, "Chưa vào tỷ giá hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                    TabInfo.SelectedItem = tabHDDT;
                                    // Focus on the rate field is deferred, as with the note, and
                                    // break_flag stops the save instead of returning at once.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                       new Action(() =>
                                       {
                                           txtTy_gia_hd.SelectAll();
                                           txtTy_gia_hd.Focus();
                                       }));
                                    break_flag = true;
                                }
                            }
                            if (!break_flag)
                            {
                                // CheckData gets 0 when editing and 1 otherwise. Table 0 of its
                                // result holds one row per problem: a code in column 0 and, for
                                // the CT codes, a detail-row index in column 1.
                                dsCheckData = StartUp.CheckData(currActionTask == ActionTask.Edit ? 0 : 1);

                                if (dsCheckData.Tables.Count > 0)
                                {
                                    // These four strings collect item codes as "A, B, " for the
                                    // stock messages after the loop. The Contains test stops an
                                    // item from being added twice.
                                    string dslct_large115 = "";
                                    string dslct_ton13 = "";
                                    string dslct_ton_kho = "";
                                    string dslct_luy_ke = "";
                                    // Each code row is handled in turn and then removed from table
                                    // 0. The loop stops at the next row once break_flag is set.
                                    foreach (DataRowView check_row in dsCheckData.Tables[0].DefaultView)
                                    {
                                        if (break_flag)
                                        {
                                            break;
                                        }
                                        string check_data = check_row[0].ToString();
                                        switch (check_data)
                                        {
                                            // PH01 handling depends on M_trung_so. With "1" the
                                            // user is asked, with No as the default, and saves
                                            // only by answering Yes. With "2" the save is blocked,
                                            // with wording that depends on IsQsHDDT.
                                            case "PH01":
                                                {
                                                    if (StartUpTrans.M_trung_so.Equals("1"))
                                                    {
                                                        // The prompt shows the last number used in the book,
                                                        // from GetLastSoct.
                                                        if (ExMessageBox.Show(480,
                                                                "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, gbInv.txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                        {
                                                            gbInv.txtSo_ct.SelectAll();
                                                            gbInv.txtSo_ct.Focus();
                                                            break_flag = true;
                                                        }
                                                    }
                                                    else if (StartUpTrans.M_trung_so.Equals("2"))
                                                    {
                                                        if (IsQsHDDT == true)
                                                            ExMessageBox.Show(886, "Số hóa đơn [" + gbInv.txtSo_ct.Text.ToString().Trim() + "] của ký hiệu [" + ph["ma_qs"].ToString().Trim() + "] đã có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        else ExMessageBox.Show(485, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        gbInv.txtSo_ct.SelectAll();
                                                        gbInv.txtSo_ct.Focus();
                                                        break_flag = true;
                                                    }
                                                }
                                                break;
                                            // PH02 is checked only when not editing, and only when
                                            // CheckData returned more than one table. Tables 1 to
                                            // 3 each give one value in cell [0][0].
                                            case "PH02":
                                                {
                                                    if (currActionTask != ActionTask.Edit)
                                                    {
                                                        if (dsCheckData.Tables.Count > 1)
                                                        {
                                                            // Tables 1 and 3 must convert to int. A missing
                                                            // table or row here throws, and the outer catch only
                                                            // logs the exception.
                                                            int nCheckSoct = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                                                            string strLastSodu = dsCheckData.Tables[2].Rows[0][0].ToString().Trim();
                                                            int ntiltle_stt_tthdon = Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);
                                                            // The result in nCheckSoct decides the action. 1
                                                            // blocks with focus on the date. 2 blocks with focus
                                                            // on the book. 3 blocks only when IsCtrlF3 is false.
                                                            // Any other value lets the save continue.
                                                            if (nCheckSoct == 1)
                                                            {
                                                                ExMessageBox.Show(490, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                gbInv.txtNgay_ct.Focus();
                                                                break_flag = true;
                                                            }
                                                            else if (nCheckSoct == 2)
                                                            {
                                                                ExMessageBox.Show(495, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                gbInv.txtMa_qs.IsFocus = true;
                                                                break_flag = true;
                                                            }
                                                            else if (nCheckSoct == 3)
                                                            {
                                                                if (IsCtrlF3 == false)
                                                                {
                                                                    // The lowered ten_tthd from table 4 is shown in the
                                                                    // message. The number field then gets a new number
                                                                    // from GetNewSoct, and this save still stops.
                                                                    string lasted_hd_tt_bo = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                                                    ExMessageBox.Show(500, "Số hóa đơn [" + gbInv.txtSo_ct.Text.Trim() + "] của ký hiệu [" + gbInv.txtMa_qs.Text.Trim() + "] đã [" + lasted_hd_tt_bo + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                    gbInv.txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, gbInv.txtMa_qs.Text);
                                                                    break_flag = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                            case "PH03":
                                                {
                                                    // PH03 blocks and replaces the number only when
                                                    // IsCtrlF3 is false. With IsCtrlF3 true the code is
                                                    // ignored and the save goes on.
                                                    if (IsCtrlF3 == false)
                                                    {
                                                        ExMessageBox.Show(505, "Số hóa đơn không liên tục!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        break_flag = true;
                                                        gbInv.txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, gbInv.txtMa_qs.Text);
                                                    }
                                                }
                                                break;
                                            // PH04, PH05, PH06 and PH08 always block, each with
                                            // its own message and a field to focus.
                                            case "PH04":
                                                ExMessageBox.Show(510, "Mã nx là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                break_flag = true;
                                                txtTk_thue_no.IsFocus = true;
                                                break;
                                            case "PH05":
                                                ExMessageBox.Show(621, "Tài khoản thuế đối ứng là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                break_flag = true;
                                                txtTk_thue_co.IsFocus = true;
                                                break;
                                            case "PH06":
                                                ExMessageBox.Show(622, "Tài khoản thuế là tk tổng hợp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                break_flag = true;
                                                GrdLayoutInv.txtMa_nx.IsFocus = true;
                                                break;
                                            case "PH07":
                                                {
                                                    // PH07 concerns the issue slip book. It is checked
                                                    // only when the main tab control has more than one
                                                    // tab and the slip group is visible, and then the
                                                    // second tab is selected.
                                                    if (tabctrlMain.Items.Count > 1 && gbPx.Visibility == Visibility.Visible)
                                                    {
                                                        tabctrlMain.SelectedIndex = 1;
                                                        if (gbPx.txtMa_qs_px.RowResult == null)
                                                            gbPx.txtMa_qs_px.SearchInit();
                                                        // chkso_ct from the slip book row gives the same
                                                        // choice as M_trung_so for the invoice. "1" asks the
                                                        // user and "2" blocks. "0", or no book row at all,
                                                        // skips the check.
                                                        string chkCheckst_ct = "0";
                                                        if (gbPx.txtMa_qs_px.RowResult != null)
                                                            chkCheckst_ct = gbPx.txtMa_qs_px.RowResult["chkso_ct"].ToString().Trim();
                                                        if (chkCheckst_ct.Equals("1"))
                                                        {
                                                            if (ExMessageBox.Show(480, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, gbPx.txtMa_qs_px.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                            {
                                                                gbPx.txtSo_ct_px.SelectAll();
                                                                gbPx.txtSo_ct_px.Focus();
                                                                break_flag = true;
                                                            }
                                                        }
                                                        else if (chkCheckst_ct.Equals("2"))
                                                        {
                                                            ExMessageBox.Show(485, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                            gbPx.txtSo_ct_px.SelectAll();
                                                            gbPx.txtSo_ct_px.Focus();
                                                            break_flag = true;
                                                        }
                                                    }
                                                }
                                                break;
                                            case "PH08":
                                                ExMessageBox.Show(1622, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                break_flag = true;
                                                GrdLayoutInv.txtMa_nx.IsFocus = true;
                                                break;
                                            // For the CT codes, column 1 is the index into
                                            // GrdCt.Records used to place the active cell on the
                                            // column at fault. For example, 2 selects the third
                                            // record.
                                            case "CT01":
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(515, "Tk dt là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_dt"];
                                                    // Focus goes back to the grid after the message,
                                                    // deferred so that the active-cell change is applied
                                                    // first.
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                      new Action(() =>
                                                      {
                                                          GrdCt.Focus();
                                                      }));
                                                }
                                                break;
                                            case "CT11":
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(1515, "Tk dt là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_dt"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                      new Action(() =>
                                                      {
                                                          GrdCt.Focus();
                                                      }));
                                                }
                                                break;
                                            case "CT02":
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(520, "Tk kho là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_vt"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        new Action(() =>
                                                        {
                                                            GrdCt.Focus();
                                                        }));
                                                    // CT02 returns straight away, unlike most blocking
                                                    // codes. The stock messages below and
                                                    // LoadButtonPhatHanh do not run.
                                                    return;
                                                }
                                            case "CT12":
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(1520, "Tk kho không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_vt"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.Focus(); }));
                                                    // CT12 also returns at once, like CT02.
                                                    return;
                                                }
                                            // CT03 does not block by itself. It refreshes the
                                            // row's ton13 figures from stock data and, when the
                                            // row's vt_ton_kho is 1, adds the item to
                                            // dslct_large115.
                                            case "CT03":
                                                {
                                                    // The two-unit path runs when M_TON_KHO13 is not "0"
                                                    // and M_2DVT_CK is "1". Otherwise ton13 comes from
                                                    // GetTon13 using the row's dvt.
                                                    if (!JalroTra.Sys.Option.M_TON_KHO13.Equals("0") && JalroTra.Sys.Option.M_2DVT_CK.Equals("1"))
                                                    {
                                                        string xMa_dvt_chinh = string.Empty,
                                                               xMa_dvt_phu = string.Empty;

                                                        // Element 0 and element 1 of getDVT_dmvt's result
                                                        // are the two unit codes that the row's dvt is
                                                        // compared against below.
                                                        xMa_dvt_chinh = getDVT_dmvt((StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])])["ma_vt"].ToString())[0].Trim();
                                                        xMa_dvt_phu = getDVT_dmvt((StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])])["ma_vt"].ToString())[1].Trim();
                                                        DataTable dataton13_2DVT;
                                                        dataton13_2DVT = (DataTable)InFuncLib.GetTon13_2DVT(StartupBase.SysObj,
                                                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_kho_i"].ToString(),
                                                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString(),
                                                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vv_i"].ToString(),
                                                                                                    xMa_dvt_chinh,
                                                                                                    xMa_dvt_phu);
                                                        // M_TON_KHO13_2DVT picks how the two-unit balance is
                                                        // stored. "1" picks ton00 or ton00_dvt_hai according
                                                        // to the row's unit. "2" calls GetTon13 with the
                                                        // row's dvt. "3" stores both columns.
                                                        switch (JalroTra.Sys.Option.M_TON_KHO13_2DVT)
                                                        {
                                                            case "1":
                                                                if (dataton13_2DVT.Rows.Count > 0)
                                                                {
                                                                    string DVT_CT_SERECT = StartUpTrans.DsTrans.Tables[1].DefaultView[(Convert.ToInt32(check_row[1]))]["dvt"].ToString().Trim();
                                                                    // If the row's trimmed dvt matches neither unit
                                                                    // code, ton13 is left unchanged.
                                                                    if (DVT_CT_SERECT.Equals(xMa_dvt_chinh))
                                                                    {
                                                                        (StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])])["ton13"] = dataton13_2DVT.Rows[0]["ton00"];
                                                                    }
                                                                    else if (DVT_CT_SERECT.Equals(xMa_dvt_phu))
                                                                    {
                                                                        (StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])])["ton13"] = dataton13_2DVT.Rows[0]["ton00_dvt_hai"];
                                                                    }
                                                                }
                                                                break;
                                                            case "2":
                                                                (StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])])["ton13"] =
                                                                    InFuncLib.GetTon13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_kho_i"].ToString(),
                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString(),
                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vv_i"].ToString(),
                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["dvt"].ToString());
                                                                break;
                                                            // In modes "1" and "3", an empty result from
                                                            // GetTon13_2DVT leaves ton13 unchanged. Any other
                                                            // mode value writes nothing.
                                                            case "3":
                                                                if (dataton13_2DVT.Rows.Count > 0)
                                                                {
                                                                    (StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])])["ton13"] = dataton13_2DVT.Rows[0]["ton00"];
                                                                    (StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])])["ton13_dvt_hai"] = dataton13_2DVT.Rows[0]["ton00_dvt_hai"];
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    else
                                                        (StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])])["ton13"] =
                                                                    InFuncLib.GetTon13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_kho_i"].ToString(),
                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString(),
                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vv_i"].ToString(),
                                                                    StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["dvt"].ToString());

                                                    // Only items with vt_ton_kho equal to 1 are listed.
                                                    // ParseInt falls back to 0, so an empty value keeps
                                                    // the item out of the list.
                                                    if (ParseInt(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["vt_ton_kho"], 0) == 1)
                                                    {
                                                        if (!dslct_large115.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim()))
                                                            dslct_large115 = dslct_large115 + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim() + ", ";
                                                    }
                                                }
                                                break;
                                            case "CT04":
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(535, "Tk gv là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_gv"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        new Action(() =>
                                                        {
                                                            GrdCt.Focus();
                                                        }));
                                                }
                                                break;
                                            case "CT14":
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(1535, "Tk gv không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_gv"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.Focus(); }));
                                                }
                                                break;
                                            case "CT05":
                                                // CT05 and CT15 block only when M_AR_CK is 1. With
                                                // any other value these codes are ignored.
                                                if (StartUp.M_AR_CK == 1)
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(540, "Tk c.khấu là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_ck"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        new Action(() =>
                                                        {
                                                            GrdCt.Focus();
                                                        }));
                                                }
                                                break;
                                            case "CT15":
                                                if (StartUp.M_AR_CK == 1)
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(540, "Tk c.khấu không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_ck"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        new Action(() =>
                                                        {
                                                            GrdCt.Focus();
                                                        }));
                                                }
                                                break;
                                            case "CT06":
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(1545, "Tk cp km là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_km_i"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        new Action(() =>
                                                        {
                                                            GrdCt.Focus();
                                                        }));
                                                }
                                                break;
                                            case "CT16":
                                                {
                                                    int i2 = Convert.ToInt32(check_row[1]);
                                                    ExMessageBox.Show(545, "Tk cp km không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    break_flag = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[i2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_km_i"];
                                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdCt.Focus(); }));
                                                }
                                                break;
                                            // CT07 to CT10 only collect item codes, for
                                            // over-stock, below-minimum, lot over-stock and lot
                                            // below-minimum in that order. Their messages come
                                            // after the loop.
                                            case "CT07":
                                                if (ParseInt(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["vt_ton_kho"], 0) == 1)
                                                {
                                                    if (!dslct_large115.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim()))
                                                        dslct_large115 = dslct_large115 + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim() + ", ";
                                                }
                                                break;
                                            case "CT08":
                                                if (ParseInt(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["vt_ton_kho"], 0) == 1)
                                                {
                                                    if (!dslct_ton13.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim()))
                                                        dslct_ton13 = dslct_ton13 + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim() + ", ";
                                                }
                                                break;
                                            case "CT09":
                                                if (ParseInt(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["vt_ton_kho"], 0) == 1)
                                                {
                                                    if (!dslct_ton_kho.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim()))
                                                        dslct_ton_kho = dslct_ton_kho + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim() + ", ";
                                                }
                                                break;
                                            case "CT10":
                                                if (ParseInt(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["vt_ton_kho"], 0) == 1)
                                                {
                                                    if (!dslct_luy_ke.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim()))
                                                        dslct_luy_ke = dslct_luy_ke + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(check_row[1])]["ma_vt"].ToString().Trim() + ", ";
                                                }
                                                break;
                                        }
                                        // Removing the handled row from the check table means
                                        // dsCheckData no longer holds codes that were already
                                        // handled.
                                        dsCheckData.Tables[0].Rows.Remove(check_row.Row);
                                    }

                                    #region check ton
                                    bool is_break = false;
                                    // When ma_gd_hd is "3", all stock messages are skipped.
                                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"].ToString() != "3")
                                    {
                                        if (!dslct_large115.Equals(""))
                                        {
                                            // M_CHK_TON_VT "2" blocks the save and "1" only warns.
                                            // Substring drops the trailing ", ", so "VT1, VT2, "
                                            // is shown as "VT1, VT2".
                                            if (JalroTra.Sys.Option.M_CHK_TON_VT.Equals("2"))
                                            {
                                                ExMessageBox.Show(554, "Có vật tư [" + dslct_large115.Substring(0, dslct_large115.Length - 2) + "] xuất quá số tồn kho, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                break_flag = true;
                                                is_break = true;
                                            }
                                            else if (JalroTra.Sys.Option.M_CHK_TON_VT.Equals("1"))
                                                ExMessageBox.Show(551, "Có vật tư [" + dslct_large115.Substring(0, dslct_large115.Length - 2) + "] xuất quá số tồn kho!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                        if (!dslct_ton13.Equals(""))
                                        {
                                            if (JalroTra.Sys.Option.M_CHK_TON_MIN.Equals("1"))
                                                ExMessageBox.Show(539, "Có vật tư [" + dslct_ton13.Substring(0, dslct_ton13.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiểu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                        // The lot-based lists are reported only when M_QL_LOT_CK
                                        // is "1". is_break stops a second blocking message when
                                        // the plain over-stock check has already blocked.
                                        if (!dslct_ton_kho.Equals("") && StartUpTrans.M_QL_LOT_CK == "1")
                                        {
                                            if (JalroTra.Sys.Option.M_CHK_TON_VT.Equals("2") && !is_break)
                                            {
                                                ExMessageBox.Show(2554, "Có vật tư [" + dslct_ton_kho.Substring(0, dslct_ton_kho.Length - 2) + "] xuất quá số tồn kho theo lô, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                break_flag = true;
                                            }
                                            else if (JalroTra.Sys.Option.M_CHK_TON_VT.Equals("1"))
                                                ExMessageBox.Show(2551, "Có vật tư [" + dslct_ton_kho.Substring(0, dslct_ton_kho.Length - 2) + "] xuất quá số tồn kho theo lô!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                        // Below-minimum findings, plain or by lot, only ever warn,
                                        // and only when M_CHK_TON_MIN is "1".
                                        if (!dslct_luy_ke.Equals("") && StartUpTrans.M_QL_LOT_CK == "1")
                                        {
                                            if (JalroTra.Sys.Option.M_CHK_TON_MIN.Equals("1"))
                                                ExMessageBox.Show(2539, "Có vật tư [" + dslct_luy_ke.Substring(0, dslct_luy_ke.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiểu theo lô!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                    }

                                    #endregion
                                }
                            }
                            // For IsNd51 books, with no check blocking, UpdateNewSoCt is called
                            // with the book code. When editing with a known book row,
                            // UpdateNewNgayCt also runs, using the number GetCurrentSo_ct derives
                            // from the book's transform value.
                            if (break_flag == false && IsNd51)
                            {
                                if (gbInv.txtMa_qs.RowResult == null) gbInv.txtMa_qs.SearchInit();
                                this.UpdateNewSoCt(SysO, gbInv.txtMa_qs.Text);
                                if (currActionTask == ActionTask.Edit && gbInv.txtMa_qs.RowResult != null)
                                    this.UpdateNewNgayCt(SysO, gbInv.txtMa_qs.Text, GetCurrentSo_ct(gbInv.txtMa_qs.RowResult["transform"].ToString(), gbInv.txtSo_ct.Text.Trim()));
                            }
                        }
                        #endregion
                        // Reached by both interactive and sequence saves when nothing blocked.
                        // From here the saved voucher is treated as final.
                        if (break_flag == false)
                        {
                            // Only new or copied vouchers advance the number sequences. An edit
                            // keeps its number.
                            if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Copy)
                            {
                                var stored_proc1 = "EXEC  {0} @ma_qs, @so_ct";

                                // The procedure name is the third entry of Process_Store when that
                                // array has more than two entries, otherwise SetSoct. The book and
                                // number go in as SQL parameters, not as text in the command.
                                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2) stored_proc1 = string.Format(stored_proc1, StartUpTrans.Process_Store[2]);
                                else stored_proc1 = string.Format(stored_proc1, "SetSoct");
                                SqlCommand cmd1 = new SqlCommand(stored_proc1);
                                cmd1.Parameters.AddWithValue("@ma_qs", gbInv.txtMa_qs.Text.Trim());
                                cmd1.Parameters.AddWithValue("@so_ct", gbInv.txtSo_ct.Text.Trim());
                                Sql.ExcuteNonQuery(cmd1);

                                var stored_proc2 = "EXEC  {0} @ma_qs, @so_ct";

                                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2) stored_proc2 = string.Format(stored_proc2, StartUpTrans.Process_Store[2]);
                                else stored_proc2 = string.Format(stored_proc2, "SetSoct");
                                // The same procedure runs a second time with the slip book and
                                // slip number, so both sequences advance.
                                SqlCommand cmd2 = new SqlCommand(stored_proc2);
                                cmd2.Parameters.AddWithValue("@ma_qs", gbPx.txtMa_qs_px.Text.Trim());
                                cmd2.Parameters.AddWithValue("@so_ct", gbPx.txtSo_ct_px.Text.Trim());
                                Sql.ExcuteNonQuery(cmd2);
                            }

                            // The voucher id is taken here so that the UI callback after posting
                            // can tell whether the form still shows this voucher.
                            string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                            // Post(0) runs on a new thread, so the form stays usable while
                            // posting. The method carries on straight away without waiting for
                            // posting to finish.
                            ThreadStart work = new ThreadStart(delegate
                           {
                               Post(0);
                               if (IsSequenceSave == false)
                               {
                                   this.Dispatcher.BeginInvoke
                                   (System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                   {
                                       // The UI work is sent back through the Dispatcher. The
                                       // stock reload runs only if the first detail row still has
                                       // the saved stt_rec, so a voucher opened in the meantime is
                                       // not overwritten.
                                       if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
                                       {
                                           LoadDataDu13();
                                           UpdateTonKho("2");
                                       }
                                   }));
                               }
                           });
                            new Thread(work).Start();

                            // The log is written right after the thread starts, so it can come
                            // before posting has finished.
                            WritePhLog(currActionTask, "V_Nhan");

                            if (!IsSequenceSave)
                            {

                                // iRow_old is found by looking up the saved stt_rec in table 0.
                                int iRow_old = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                                if (iRow != iRow_old)
                                {
                                    DataRow r = ph.Row;
                                    DataRow r2 = StartUpTrans.DsTrans.Tables[0].NewRow();
                                    r2.ItemArray = r.ItemArray;

                                    // The row is moved by inserting a copy and removing the
                                    // original, assuming iRow is the row's current index. For
                                    // example, with the original at 5 and iRow_old at 2, the copy
                                    // goes in at 2, the original shifts to 6 and is removed, so
                                    // the copy ends at 2. With the original before the target, the
                                    // copy goes in at iRow_old + 1 and shifts back down once the
                                    // original is removed.
                                    if (iRow > iRow_old)
                                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(r2, iRow_old);
                                    else
                                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(r2, iRow_old + 1);
                                    // AcceptChanges before and after the removal leaves table 0
                                    // without pending row states from the move. The removal itself
                                    // is accepted, not kept as a deletion.
                                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    StartUpTrans.DsTrans.Tables[0].Rows.Remove(r);
                                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    iRow = iRow_old;
                                }
                                // Only an interactive save switches the form to Save and leaves
                                // edit mode.
                                currActionTask = ActionTask.Save;
                                IsInEditMode.Value = false;
                            }
                            // Runs after every save that reaches this point, sequence saves
                            // included.
                            InsertCustInvFromVchr(); LorlaNor.SysFunc.PhatSinhHTTT(txtma_thck.Text.Trim());
                        }
                    }
                    #endregion

                    // Runs after a rejected CheckValid or a blocked check as well as after a save.
                    // It does not run after the early returns inside the try block or after an
                    // exception.
                    LoadButtonPhatHanh();
                }
                catch (Exception ex)
                {
                    // Any exception thrown in the try block ends here: it is passed to
                    // ErrorLog.CatchMessage and the method ends.
                    ErrorLog.CatchMessage(ex);
                }
                #endregion
            }
        }
        #endregion
    }
}

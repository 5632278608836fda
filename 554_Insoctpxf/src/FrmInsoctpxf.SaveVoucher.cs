/*
 * Validates and saves the voucher being edited on this form, then starts its posting. V_Nhan first
 * checks the header fields, the tax setup and each detail row. It then copies the header row
 * (Tables[0]) and the detail rows (Tables[1]) of StartUpTrans.DsTrans into cloned tables and
 * writes them through DataProvider. After that it runs the server checks from StartUp.CheckData,
 * records the number against its book, and calls Post on a worker thread. When IsSequenceSave is
 * true, the interactive checks, the focus changes and the grid reordering are skipped, but the
 * database writes and Post still run.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmVoucherLib;

namespace Insoctpxf
{
    /// <summary>
    /// Interaction logic for FrmInsoctpxf.xaml
    /// </summary>
    public partial class FrmInsoctpxf
    {
        /// <summary>
        /// Any failed check either returns at once or clears flagOk, and focuses the control to
        /// fix. A cleared flagOk stops the later stages. LoadButtonPhatHanh still runs at the end
        /// unless an earlier return skips it. Any exception is handled by
        /// SmErrorLib.ErrorLog.CatchMessage.
        /// </summary>
        private void V_Nhan()
        {
            // Refreshes the lookup so RowResult matches the current txtMa_qs text. When the lookup
            // gives no row, the book is fetched again by its code through GetDmqsInfo.
            txtMa_qs.SearchInit();

            StartUp.qsResult = txtMa_qs.RowResult;

            if (StartUp.qsResult == null)
                StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text);

            // rowmaster is the first row of the header view. Every read and write below goes to
            // this live bound row, not to a copy.
            DataRowView rowmaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            // When the book's is_hddt maps to 1, the header gets mau_hd and so_seri from the book
            // and takes so_ct_hddt from the typed so_ct. Otherwise all three are cleared, so
            // values left over from an earlier book are not saved.
            if (StartUp.qsResult != null && (int)GetSd_hddt_yn(StartUp.qsResult?["is_hddt"]) == 1)
            {
                rowmaster["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                rowmaster["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                rowmaster["so_ct_hddt"] = txtSo_ct.Text;
            }
            else
            {
                rowmaster["mau_hddt"] = string.Empty;
                rowmaster["so_seri_hddt"] = string.Empty;
                rowmaster["so_ct_hddt"] = string.Empty;
            }

            // Blocks the save when txtxuly is "2" and the trimmed note is longer than 126
            // characters.
            if (txtxuly.Text.Trim().Equals("2") && txtghi_chu_hddt.Text.Trim().Length > 126)
            {
                ExMessageBox.Show(09042020, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                TabInfo.SelectedItem = tabHDDT;

                // Focus is queued at Background priority, so the text is selected only after the
                // tab switch has been processed.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        txtghi_chu_hddt.SelectAll();
                        txtghi_chu_hddt.Focus();
                    }
                ));

                return;
            }

            decimal tien;
            // If TryParse fails, tien stays 0. An unreadable t_tt_nt therefore brings up the same
            // confirmation as a zero total. The dialog defaults to No.
            decimal.TryParse(rowmaster["t_tt_nt"].ToString(), out tien);

            if (tien == 0)
            {
                if (ExMessageBox.Show(4454, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // The detail row limit M_LIMIT_HDDT_CT applies only when tinh_trang_hddt is 0, 1, 8 or
            // 9 and IsFastEinvoice accepts the unit. For example, a limit of 20 rejects a voucher
            // with 21 visible detail rows.
            if (new[] { "0", "1", "8", "9" }.Any((x) => x == rowmaster["tinh_trang_hddt"].ToString()))
            { 
                if (IsFastEinvoice(rowmaster["ma_dvcs"].ToString()))
                {
                    int rowCount = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                    if (rowCount > StartUp.M_LIMIT_HDDT_CT)
                    {
                        ExMessageBox.Show(08015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        return;
                    }
                }
            }
            
            setTy_gia_hd(rowmaster["ma_nt"].ToString().Trim());

            // With M_MUTI_TAX_HDDT set to "1", the header tax code, rate and account are taken
            // from the first detail row. Every row whose loai_vt is "81" then gets tax code "00",
            // zero tax amounts and an empty tax account. Without that setting, the header tax code
            // and tax account are required instead.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    rowmaster["ma_thue"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
                    rowmaster["thue_suat"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
                    rowmaster["tk_thue_co"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"];

                    foreach(DataRowView view in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (view["loai_vt"].ToString().Trim() == "81")
                        {
                            view["ma_thue_i"] = "00";
                            view["thue_suati"] = 0;
                            view["thue"] = 0;
                            view["thue_nt"] = 0;
                            view["tk_thue_i"] = "";
                        }
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(txtMa_thue.Text))
                {
                    ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    txtMa_thue.IsFocus = true;

                    return;
                }

                if (string.IsNullOrEmpty(txtTk_thue_co.Text))
                {
                    ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    txtTk_thue_co.IsFocus = true;

                    return;
                }
            }

            try
            {
                bool flagOk = true;

                // A sequence save skips this whole block of interactive checks.
                if (!IsSequenceSave)
                {
                    // Commits the cell being edited, so its value reaches the table before the
                    // checks read it.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    var currentControl = Keyboard.FocusedElement.GetType();

                    // When focus sits in an autocomplete box, its parent control validates the
                    // pending entry first. If the parent rejects it, the save stops with no
                    // further message.
                    if (currentControl.Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete temp = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (temp.ParentControl != null)
                            if (!temp.ParentControl.CheckLostFocus())
                                return;
                    }

                    // The checks in this if/else chain stop at the first failure, so only one
                    // header message is shown per attempt.
                    if (string.IsNullOrEmpty(rowmaster["ma_kh"].ToString()))
                    {
                        ExMessageBox.Show(1020, "Chưa có mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flagOk = false;

                        txtMa_kh.IsFocus = true;
                    }
                    else if (string.IsNullOrEmpty(rowmaster["ma_nx"].ToString()))
                    {
                        ExMessageBox.Show(1025, "Chưa vào tài khoản có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flagOk = false;

                        txtMa_nx.IsFocus = true;
                    }
                    else if (txtNgay_ct.dValue == default(DateTime))
                    {
                        ExMessageBox.Show(1030, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        flagOk = false;
                    }
                    else if (flagOk && StartUp.M_NGAY_BAT_DAU != null && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flagOk = false;
                        txtNgay_ct.Focus();
                    }
                    else if (string.IsNullOrEmpty(rowmaster["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(1542, "Chưa vào quyển c.từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flagOk = false;

                        txtMa_qs.IsFocus = true;
                    }
                    else if (!IsNd51)
                    {
                        if (string.IsNullOrEmpty(rowmaster["so_ct"].ToString().Trim()))
                        {
                            ExMessageBox.Show(275, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_ct.Text = txtSo_ct.Text.Trim();
                            txtSo_ct.Focus();
                            flagOk = false;
                        }
                    }
                    else if (string.IsNullOrEmpty(rowmaster["so_ct"].ToString().Trim()))
                    {
                        ExMessageBox.Show(275, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtSo_ct.Text = txtSo_ct.Text.Trim();
                        txtSo_ct.Focus();

                        txtMa_qs.SearchInit();
                        if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                        {
                            rowmaster["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                            rowmaster["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                            rowmaster["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                        }
                        else
                        {
                            rowmaster["mau_hddt"] = string.Empty;
                            rowmaster["so_seri_hddt"] = string.Empty;
                            rowmaster["so_ct_hddt"] = string.Empty;
                        }

                        flagOk = false;
                    }
                    else if (rowmaster["so_ct_hddt0"].ToString().Trim() == string.Empty &&
                        rowmaster["so_seri_hddt0"].ToString().Trim() == string.Empty &&
                        rowmaster["mau_hddt0"].ToString().Trim() == string.Empty)
                        if (flagOk && !CheckSo_ct(rowmaster["transform"].ToString(), JalroTra.Sys.Data.ToDec(rowmaster["so_ct1"]), JalroTra.Sys.Data.ToDec(rowmaster["so_ct2"]), txtSo_ct.Text.Trim()))
                        {
                            ExMessageBox.Show(775, "Số hóa đơn không thuộc ký hiệu hiện hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);

                            txtMa_qs.SearchInit();
                            if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                            {
                                rowmaster["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                rowmaster["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                rowmaster["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            }
                            else
                            {
                                rowmaster["mau_hddt"] = string.Empty;
                                rowmaster["so_seri_hddt"] = string.Empty;
                                rowmaster["so_ct_hddt"] = string.Empty;
                            }
                            flagOk = false;
                        }
                        else if (StartUp.M_SD_HDDT.Equals("1") && rowmaster["sd_hddt_yn"].ToString() == "1" && rowmaster["ma_kh"].ToString() != string.Empty)
                        {
                            if (StartUp.NCC_DV_HDDT != "4" && StartUp.NCC_DV_HDDT != "3" && StartUp.NCC_DV_HDDT != "5" && StartUp.NCC_DV_HDDT != "1")
                            {
                                // CheckKhHddt is tried first. The khhddt query with status 1 or 2
                                // is the fallback, and the save is blocked only when both find
                                // nothing.
                                DataSet dsKhHddt = CheckKhHddt(rowmaster["ma_kh"].ToString().Trim());
                                if (dsKhHddt.Tables.Count == 0 || dsKhHddt.Tables[0].Rows.Count == 0)
                                {
                                    SqlCommand cmdKhHddt = new SqlCommand();
                                    cmdKhHddt.CommandText = "SELECT * FROM khhddt WHERE ma_kh=@Ma_kh AND status in (1,2)";
                                    cmdKhHddt.Parameters.AddWithValue("@Ma_kh", rowmaster["ma_kh"].ToString());
                                    if (Sql.ExcuteReader(cmdKhHddt).Tables[0].Rows.Count == 0)
                                    {
                                        // The customer name comes from ten_kh when M_LAN is "V"
                                        // and from ten_kh2 otherwise.
                                        ExMessageBox.Show(999, "Khách hàng [" + (StartUp.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString().Trim() : txtMa_kh.RowResult["ten_kh2"].ToString().Trim()) + "] chưa cập nhật khách hàng hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flagOk = false;
                                        TabInfo.SelectedIndex = 0;
                                        txtMa_kh.IsFocus = true;
                                    }
                                }
                            }
                        }

                    // The && parts bind tighter than ||. An invoice rate is required when the base
                    // currency is not VND and sd_hddt_yn is "1", in either of two cases:
                    // M_RELEASED_FC is "1" and the voucher currency is not VND, or M_RELEASED_FC
                    // is "0".
                    if (!Sys.Option.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && (rowmaster["sd_hddt_yn"].ToString().Trim() == "1") && !rowmaster["ma_nt"].ToString().Trim().Equals("VND")
                        || (!Sys.Option.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && (rowmaster["sd_hddt_yn"].ToString().Trim() == "1")))
                    {
                        decimal ty_gia_hd;

                        // As with the total, a value TryParse cannot read counts as 0 and so fails
                        // the ty_gia_hd <= 0 test.
                        decimal.TryParse(rowmaster["ty_gia_hd"].ToString(), out ty_gia_hd);

                        if (ty_gia_hd <= 0)
                        {
                            ExMessageBox.Show(191104, "Chưa vào tỷ giá hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            TabInfo.SelectedItem = tabHDDT;

                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                {
                                    txtTy_gia_hd.SelectAll();
                                    txtTy_gia_hd.Focus();
                                }
                            ));

                            flagOk = false;
                        }
                    }

                    // An empty detail view blocks the save, adds a new row and puts the cursor on
                    // its ma_vt cell. CheckVoucherOutofDate runs only when details exist.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    {
                        ExMessageBox.Show(1050, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flagOk = false;
                        NewRowCt();
                        GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_vt"];
                        GrdCt.Focus();
                    }
                    else if (!CheckVoucherOutofDate()) flagOk = false;

                    int firstRow = 0;
                    string strLstPn = string.Empty;

                    // Gathers the live detail rows of the current voucher, dropping Detached and
                    // Deleted rows and rows of other stt_rec values. They are sorted by stt_rec0.
                    // Index i into this array is also used as the grid record index below.
                    var drCt1Temp = new DataView(StartUpTrans.DsTrans.Tables[1]).Cast<DataRowView>().Where(
                        x =>
                        {
                            if (x.Row.RowState == DataRowState.Detached || x.Row.RowState == DataRowState.Deleted)
                                return false;

                            return x["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                        }).OrderBy(x => x["stt_rec0"].ToString()).ToArray();

                    if (drCt1Temp.Length > 0)
                    {
                        var i = 0;
                        foreach (DataRowView vi in drCt1Temp)
                        {
                            var redIDr = drCt1Temp[i];
                            var loai_vt_temp = redIDr["loai_vt"].ToString().Trim();

                            // Renumbers stt_rec0 from 1 in the sorted order, using
                            // Sys.Var.M_FORMAT_STT_REC0.
                            redIDr["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, (i + 1)); 

                            // A blank ma_vt, tk_vt or ma_kho_i opens the cell with F2 and returns
                            // with no message. A blank tk_vt or ma_kho_i is accepted when
                            // IsReadOnlyByType marks that column read-only for the row's loai_vt.
                            if (string.IsNullOrEmpty(vi.Row["ma_vt"].ToString().Trim()))
                            {
                                GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_vt"];
                                GrdCt.Focus();
                                Win32.SendKey(ModifierKeys.None, Key.F2);
                                return;
                            }

                            if (string.IsNullOrEmpty(vi.Row["tk_vt"].ToString().Trim()))
                            {

                                if (!StartUp.IsReadOnlyByType("tk_vt", loai_vt_temp))
                                {
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_vt"];
                                    GrdCt.Focus();
                                    Win32.SendKey(ModifierKeys.None, Key.F2);
                                    return;
                                }
                            }
                            else if (string.IsNullOrEmpty(vi.Row["ma_kho_i"].ToString().Trim()))
                            {
                                if (!StartUp.IsReadOnlyByType("ma_kho_i", loai_vt_temp))
                                {
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_kho_i"];
                                    GrdCt.Focus();
                                    Win32.SendKey(ModifierKeys.None, Key.F2);
                                    return;
                                }
                            }
                            else if (int.Parse(drCt1Temp[i]["gia_ton"].ToString()) == 3)
                            {
                                var slTemp = decimal.Parse(drCt1Temp[i]["so_luong"].ToString());
                                if (slTemp == 0)
                                {
                                    ExMessageBox.Show(1130, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    flagOk = false;

                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["so_luong"];
                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                    {
                                        GrdCt.Focus();
                                    }
                                    ));
                                }

                                if (string.IsNullOrEmpty(drCt1Temp[i]["so_ct_pn"].ToString().Trim()))
                                {
                                    if (firstRow == 0) firstRow = i;
                                    strLstPn = strLstPn + string.Format("{0};", drCt1Temp[i]["ma_vt"].ToString().Trim());
                                }
                            }

                            // In multi-tax mode, each row must have ma_thue_i and then tk_thue_i,
                            // unless IsReadOnlyByType marks ma_thue_i read-only for its loai_vt.
                            // Once flagOk is false, later rows skip these tax checks.
                            if (flagOk && StartUp.M_MUTI_TAX_HDDT == "1")
                            {
                                if (!StartUp.IsReadOnlyByType("ma_thue_i", loai_vt_temp))
                                {
                                    if (string.IsNullOrEmpty(drCt1Temp[i]["ma_thue_i"].ToString().Trim()))
                                    {
                                        ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flagOk = false;
                                        GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_thue_i"];
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                        {
                                            GrdCt.Focus();
                                        }
                                        ));
                                    }

                                    if (flagOk && string.IsNullOrEmpty(drCt1Temp[i]["tk_thue_i"].ToString().Trim()))
                                    {
                                        ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flagOk = false;
                                        GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_thue_i"];
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                        {
                                            GrdCt.Focus();
                                        }
                                        ));
                                    }
                                }
                            }

                            i++;
                        }
                        // Reached only when no row returned early. It marks the renumbered rows as
                        // unchanged.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    }

                    if (!string.IsNullOrEmpty(strLstPn))
                    {
                        // Substring drops the trailing ";". For example, "A;B;" is shown as "A;B".
                        ExMessageBox.Show(1939, string.Format("Vật tư [{0}] tính giá tồn kho theo pp ntxt, chưa chọn phiếu nhập!", strLstPn.Substring(0, strLstPn.Length - 1)), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flagOk = false;

                        GrdCt.ActiveCell = (GrdCt.Records[firstRow] as DataRecord).Cells["ma_vt"];
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            GrdCt.Focus();
                        }));
                    }
                }

                // checkValidMakh runs in both modes and can only keep or clear the flag it is
                // given.
                flagOk = checkValidMakh(flagOk);

                if (flagOk)
                {
                    if (!IsSequenceSave)
                    {
                        // Totals are recalculated before the header row is copied for saving.
                        UpdateTotal();

                        var chkThueDRIsChecked = ChkThueDauRa.IsChecked;
                        if (chkThueDRIsChecked == true)
                            rowmaster["ma_ms"] = "1";

                        // A blank payment term is filled from the M_HTTT option through GetMaHTTT.
                        if (rowmaster["ma_tt"].ToString() == string.Empty)
                            rowmaster["ma_tt"] = LorlaNor.SysFunc.GetMaHTTT(StartupBase.SysObj.GetOption("M_HTTT").ToString());

                        decimal tien_nt0_hd = txtTy_gia.nValue;

                        int tien_nt0 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == rowmaster["stt_rec"].ToString() && b.Field<decimal?>("tien_nt") == 0 && b.Field<decimal?>("tien") != 0).Count();

                        PhanBoThueInCT_CBTien();
                    }

                    var rowTemp = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                    // When the book lookup has no row, the search is run again, and the header's
                    // sd_hddt_yn is rebuilt from the book's is_hddt.
                    if (txtMa_qs.RowResult == null)
                    {
                        txtMa_qs.SearchInit();
                        var row = txtMa_qs.RowResult; if (row != null) rowTemp["sd_hddt_yn"] = GetSd_hddt_yn(row["is_hddt"]);
                    }

                    // The cloned table receives copies of the detail rows' values. The writes
                    // below work on these copies, not on the bound table.
                    DataTable ctTable = StartUpTrans.DsTrans.Tables[1].Clone();

                    foreach (DataRowView ctRow in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (!IsSequenceSave)
                        {
                            // Outside sequence saves, each detail row is stamped with the voucher
                            // type and the header's number and date before it is copied.
                            ctRow.Row["ma_ct"] = StartUp.Ma_ct;
                            ctRow.Row["so_ct"] = rowmaster["so_ct"];
                            ctRow.Row["ngay_ct"] = rowmaster["ngay_ct"];
                        }

                        // When the voucher currency equals the base currency, gia is set to
                        // gia_nt.
                        if (txtma_nt.Text == Sys.Option.M_MA_NT0)
                            ctRow["gia"] = ctRow["gia_nt"];

                        ctTable.Rows.Add(ctRow.Row.ItemArray);
                    }

                    DataTable mTable = StartUpTrans.DsTrans.Tables[0].Clone();

                    mTable.Rows.Add(rowmaster.Row.ItemArray);

                    // Outside sequence saves, the saved header gets status 0. The bound row keeps
                    // its own status.
                    if (!IsSequenceSave)
                        mTable.Rows[0]["status"] = 0;

                    // ten_kh_ph keeps the original ten_kh. ten_kh is then overwritten by
                    // ten_kh_thue whenever that field is not blank, in the saved copy only.
                    mTable.Rows[0]["ten_kh_ph"] = mTable.Rows[0]["ten_kh"];

                    if (mTable.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
                        mTable.Rows[0]["ten_kh"] = mTable.Rows[0]["ten_kh_thue"];

                    // Writes run in order: the header table named by m_phdbf, then the detail
                    // table named by m_ctdbf, then the table named m_phdbf plus "Ex" if it exists.
                    // Any failure stops the method at that step.
                    if (!DataProvider.UpdateDataTable(StartUp.DmctInfo["m_phdbf"].ToString(), "stt_rec", mTable, "stt_rec;row_id"))
                    {
                        ExMessageBox.Show(1090, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    if (!DataProvider.UpdateCtTable(StartUp.DmctInfo["m_ctdbf"].ToString(), ctTable, rowmaster["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1090, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    string tableNameExtend = StartUp.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";

                    if (Sql.Schema.IsExist(tableNameExtend))
                    {
                        if (!DataProvider.UpdateCtTable(tableNameExtend, mTable, mTable.DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1090, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }

                    string sttRec = rowmaster["stt_rec"].ToString();
                    string maKyHieu = rowmaster["ma_qs"].ToString();
                    string soCt = rowmaster["so_ct"].ToString();

                    // After the writes, AddDmqssoct records the voucher key, book code and number,
                    // passed as fixed-length char parameters of 11, 50 and 16.
                    var sqlText2 = new SqlCommand("EXEC AddDmqssoct @Stt_rec, @Ma_qs, @So_ct");
                    sqlText2.Parameters.Add("@Stt_rec", SqlDbType.Char, 11).Value = sttRec;
                    sqlText2.Parameters.Add("@Ma_qs", SqlDbType.Char, 50).Value = maKyHieu;
                    sqlText2.Parameters.Add("@So_ct", SqlDbType.Char, 16).Value = soCt;
                    Sql.ExcuteNonQuery(sqlText2);
                }

                if (!IsSequenceSave)
                {
                    if (flagOk)
                    {
                        // The server checks run after the writes above. A failure here clears
                        // flagOk, which stops the numbering, posting and reordering steps below.
                        dsCheckData = StartUp.CheckData();

                        int fRow = -1;
                        if (dsCheckData.Tables.Count > 0)
                        {
                            string strLstInv = "", strLstInv2 = "", strLstInv3 = "", strLstInv4 = "", strLstInv5 = "";
                            // Each result row carries a check code in column 0. Most codes carry a
                            // detail view index in column 1. Each row is removed from the result
                            // once it is handled, and the loop stops at the first check that
                            // clears flagOk.
                            foreach (DataRowView dr in dsCheckData.Tables[0].DefaultView)
                            {
                                if (!flagOk)
                                {
                                    break;
                                }

                                string checkCaption = dr[0].ToString();

                                switch (checkCaption)
                                {
                                    case "PH01":
                                        // With M_trung_so "1", a duplicate number asks for
                                        // confirmation and shows the last number used. With "2",
                                        // it blocks the save. With any other value, it is ignored.
                                        if (StartUp.M_trung_so.Equals("1"))
                                        { 
                                            if (ExMessageBox.Show(1095, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                            {
                                                txtSo_ct.SelectAll();
                                                txtSo_ct.Focus();
                                                flagOk = false;
                                            }
                                        }
                                        else if (StartUp.M_trung_so.Equals("2"))
                                        {
                                            if (IsQsHDDT)
                                                ExMessageBox.Show(886, "Số hóa đơn [" + txtSo_ct.Text.ToString().Trim() + "] của ký hiệu [" + rowmaster["ma_qs"].ToString().Trim() + "] đã có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            else
                                                ExMessageBox.Show(1100, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            txtSo_ct.SelectAll();
                                            txtSo_ct.Focus();
                                            flagOk = false;
                                        }

                                        break;
                                    case "PH02":
                                        ExMessageBox.Show(1105, "Tk nợ là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flagOk = false;

                                        txtMa_nx.IsFocus = true;
                                        break;
                                    case "PH03":
                                        // A summary tax account blocks the save only outside
                                        // multi-tax mode.
                                        if (StartUp.M_MUTI_TAX_HDDT != "1")
                                        {
                                            ExMessageBox.Show(1110, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            flagOk = false;
                                            txtTk_thue_co.IsFocus = true;
                                        }

                                        break;
                                    case "PH04":
                                        ExMessageBox.Show(1205, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flagOk = false;

                                        txtMa_nx.IsFocus = true;

                                        break;
                                    case "CT01":
                                        int row1 = Convert.ToInt16(dr[1]);
                                        ExMessageBox.Show(1115, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flagOk = false;
                                        GrdCt.ActiveCell = (GrdCt.Records[row1] as DataRecord).Cells["tk_vt"];
                                        GrdCt.Focus();
                                        break;
                                    case "CT02":
                                        // For CT02, ton13 of the flagged row is recalculated from
                                        // its warehouse, item, ma_vv_i and unit, and the item is
                                        // added to the negative stock list. CT03 only adds the
                                        // item.
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ton13"] = InvtLib.InFuncLib.GetTon13(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_kho_i"].ToString(), StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString(), StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vv_i"].ToString(), StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["dvt"].ToString());

                                        // Each list is built as "code, " entries and skips a code
                                        // already present in it. The final messages strip the
                                        // trailing ", " with Substring(0, Length - 2).
                                        if (!strLstInv.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim()))
                                            strLstInv = strLstInv + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim() + ", ";

                                        break;
                                    case "CT03":
                                        if (!strLstInv.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim()))
                                            strLstInv = strLstInv + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim() + ", ";

                                        break;
                                    case "CT04":
                                        if (!strLstInv2.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim()))
                                            strLstInv2 = strLstInv2 + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim() + ", ";
                                        break;
                                    case "CT05":
                                        if (!strLstInv3.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim()))
                                            strLstInv3 = strLstInv3 + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim() + ", ";
                                        break;
                                    case "CT06":
                                        if (!strLstInv4.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim()))
                                            strLstInv4 = strLstInv4 + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim() + ", ";
                                        break;
                                    case "CT07":
                                        int rowTempCheckTonMin = Convert.ToInt16(dr[1]);
                                        // fRow keeps the smallest row index reported by CT07. For
                                        // example, rows 4 and then 2 leave fRow at 2, where the
                                        // cursor is placed afterwards.
                                        if (rowTempCheckTonMin < fRow || fRow < 0)
                                            fRow = rowTempCheckTonMin;

                                        if (!strLstInv5.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim()))
                                            strLstInv5 = strLstInv5 + StartUpTrans.DsTrans.Tables[1].DefaultView[Convert.ToInt32(dr[1])]["ma_vt"].ToString().Trim() + ", ";
                                        break;
                                    case "CT08":
                                        int row2 = Convert.ToInt16(dr[1]);
                                        ExMessageBox.Show(1215, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flagOk = false;
                                        GrdCt.ActiveCell = (GrdCt.Records[row2] as DataRecord).Cells["tk_vt"];
                                        GrdCt.Focus();
                                        break;
                                }

                                dsCheckData.Tables[0].Rows.Remove(dr.Row);
                            }

                            if (!string.IsNullOrEmpty(strLstInv5))
                            {
                                ExMessageBox.Show(1535, "Có vật tư [" + strLstInv5.Substring(0, strLstInv5.Length - 2) + "] xuất lớn hơn số lượng của phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                flagOk = false;

                                GrdCt.ActiveCell = (GrdCt.Records[fRow] as DataRecord).Cells["so_luong"];
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                        {
                                            GrdCt.Focus();
                                        }
                                ));
                            }

                            if (!string.IsNullOrEmpty(strLstInv))
                            {
                                // For negative stock, M_CHK_TON_VT "2" blocks the save and "1"
                                // only warns. The below-minimum lists only warn, when
                                // M_CHK_TON_MIN is "1". The lot-based lists are reported only when
                                // M_QL_LOT_CK is "1".
                                if (StartUp.M_CHK_TON_VT.Equals("2"))
                                {
                                    ExMessageBox.Show(1422, "Có vật tư [" + strLstInv.Substring(0, strLstInv.Length - 2) + "] xuất âm, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    flagOk = false;
                                }
                                else if (StartUp.M_CHK_TON_VT.Equals("1"))
                                    ExMessageBox.Show(1420, "Có vật tư [" + strLstInv.Substring(0, strLstInv.Length - 2) + "] xuất âm!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            if (!string.IsNullOrEmpty(strLstInv2))
                            {
                                if (StartUp.M_CHK_TON_MIN.Equals("1"))
                                    ExMessageBox.Show(1425, "Có vật tư [" + strLstInv2.Substring(0, strLstInv2.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiếu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            if (!string.IsNullOrEmpty(strLstInv3) && StartUp.M_QL_LOT_CK == "1")
                            {
                                if (StartUp.M_CHK_TON_VT.Equals("2"))
                                {
                                    ExMessageBox.Show(1432, "Có vật tư [" + strLstInv3.Substring(0, strLstInv3.Length - 2) + "] xuất âm theo lô, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    flagOk = false;
                                }
                                else if (StartUp.M_CHK_TON_VT.Equals("1"))
                                    ExMessageBox.Show(1430, "Có vật tư [" + strLstInv3.Substring(0, strLstInv3.Length - 2) + "] xuất âm theo lô!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            if (!string.IsNullOrEmpty(strLstInv4) && StartUp.M_QL_LOT_CK == "1")
                            {
                                if (StartUp.M_CHK_TON_MIN.Equals("1"))
                                    ExMessageBox.Show(1435, "Có vật tư [" + strLstInv4.Substring(0, strLstInv4.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiếu theo lô!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                    }

                    // When IsNd51 is true, the book's next number is advanced. For a new voucher,
                    // the book's date is also updated for the current number.
                    if (flagOk && IsNd51)
                    {
                        if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();
                        UpdateNewSoCt(StartupBase.SysObj, txtMa_qs.Text);

                        if (currActionTask == SmDefine.ActionTask.Add && txtMa_qs.RowResult != null)
                            UpdateNewNgayCt(StartupBase.SysObj, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
                    }
                }

                if (flagOk)
                {
                    // The voucher key is read before the thread starts, so the worker posts this
                    // voucher even if the form moves to another one.
                    var stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();

                    ThreadStart threadStart = delegate
                    { 
                        postStt_rec = stt_rec1;
                        Post();

                        if (!IsSequenceSave)
                        {
                            // The stock update and reload are sent back to the UI thread. They run
                            // only if the form still shows the same voucher when the post
                            // finishes.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(stt_rec1))
                                {
                                    UpdateTonKho("2");
                                    LoadDataDu13();
                                }
                            }
                            ));
                        }
                    };

                    var thread = new Thread(threadStart);
                    thread.Start();

                    // WritePhLog runs on the UI thread while the posting thread may still be
                    // working.
                    WritePhLog(currActionTask, "V_Nhan");

                    if (!IsSequenceSave)
                    {
                        // GetiRow finds where this voucher belongs in the header table. If that
                        // differs from iRow, the current row is copied to the new position and the
                        // old row is removed.
                        int row = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());

                        if (iRow != row)
                        {
                            DataRow tempRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                            DataRow nRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                            nRow.ItemArray = tempRow.ItemArray;

                            // Inserting at row + 1 when moving down allows for the shift caused by
                            // removing the old row. For example, with iRow 2 and row 5, the copy
                            // goes in at 6, and after the removal it sits at 5.
                            if (iRow > row)
                                StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(nRow, row);
                            else
                                StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(nRow, row + 1);

                            StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                            StartUpTrans.DsTrans.Tables[0].Rows.Remove(tempRow);

                            StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                            iRow = row;
                        }

                        // After a successful save, the form leaves edit mode and treats the
                        // voucher as existing, so the next save runs as an Edit.
                        IsInEditMode.Value = false;
                        currActionTask = SmDefine.ActionTask.Edit;
                    }
                    InsertCustInvFromVchr();
                }

                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}

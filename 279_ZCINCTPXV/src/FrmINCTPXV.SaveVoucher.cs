/*
 * Saves the inventory voucher held in StartUpTrans.DsTrans, where view row 0 of table 0 is the
 * header and table 1 holds its detail lines. V_Nhan first refreshes the qs lookup and the hddt
 * header fields and enforces a detail-line limit. It then reprices lines through the Talbemex_px
 * stored procedure, recomputes totals and writes the header, the details and an optional "Ex"
 * header table through DataProvider. After that it runs the StartUp.CheckData codes and the phiếu
 * nhập number check, where the lStatus flag stops later stages. When nothing blocks, posting runs
 * on a background thread, the header row is moved to its sorted position and the form leaves edit
 * mode.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using JalroTra;
using Infragistics.Windows.Editors;
using SmVoucherLib;
using SmDefine;
using InvtLib;
using Infragistics.Windows.DataPresenter;

namespace ZCINCTPXV
{
    public partial class FrmINCTPXV : FormTrans
    {
        /// <summary>
        /// Runs as one straight pass with no return value. Each blocking case shows a message,
        /// often moves focus to the offending field, and then either returns or sets lStatus. The
        /// database writes happen before CheckData runs, so a blocking check stops posting and the
        /// edit-mode reset but does not undo the writes.
        /// </summary>
        private void V_Nhan()
        {
            // SearchInit can leave RowResult null, for example when the typed code was not
            // resolved, so the next lines fall back to StartUp.GetDmqsInfo with the raw text to
            // keep qsResult usable.
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;
            if (StartUp.qsResult == null) StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text);
            // When is_hddt maps to 1, the header takes mau_hd and so_seri from the qs row and
            // so_ct_hddt from the typed voucher number. Otherwise all three fields are blanked, so
            // values from an earlier qs code are not kept.
            if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = (StartUp.qsResult["mau_hd"].ToString());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = (StartUp.qsResult["so_seri"].ToString());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = (txtSo_ct.Text);
            }
            else
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = (string.Empty);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = (string.Empty);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = (string.Empty);
            }
            // The line limit applies only when tinh_trang_hddt is one of these four codes. A
            // DBNull status turns into an empty string and skips the check. For example, with
            // M_LIMIT_HDDT_CT = 20 and 21 visible detail rows for a unit that IsFastEinvoice
            // accepts, message 8015 shows and the method returns before anything is saved.
            string[] chkstring = { "0", "1", "8", "9" };
            if (chkstring.Any(x => x == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString()))
            {
                if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                {
                    int slgRecordCT = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                    if (slgRecordCT > StartUp.M_LIMIT_HDDT_CT)
                    {
                        JalroTra.ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!",
                                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
            }
            // This call and the lookups above run outside the try block, so an exception thrown
            // here reaches the caller instead of ErrorLog.
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            try
            {
                // When CheckValue returns false, nothing is written, and no message is shown from
                // this method.
                if (CheckValue())
                {
                    // A sequence save skips repricing, the total recalculation, the stamping of
                    // detail keys, the status reset and every check below, and only rewrites the
                    // tables and posts.
                    if (!IsSequenceSave)
                    {
                        // The cast assumes ngay_ct holds a DateTime. A DBNull value throws
                        // InvalidCastException, which the catch at the end logs, and nothing is
                        // saved.
                        DateTime mNgay_ct = (DateTime)StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        object pxGiaDd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"];
                        string mMaNt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                        string mMaKho = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString();
                        // Prices come from Talbemex_px only for vouchers dated on or after
                        // ngay_gia_px, and only when px_gia_dd is not "1".
                        if (mNgay_ct >= StartUp.ngay_gia_px && !pxGiaDd.ToString().Equals("1"))
                        {
                            String ma_vt;
                            Decimal so_luong;
                            System.Data.DataSet ds;
                            // One command object is reused for every line. The empty and zero
                            // values are placeholders that the loop overwrites, and only the
                            // parameter values change between calls.
                            SqlCommand lCommand = new SqlCommand("Talbemex_px");
                            lCommand.CommandType = CommandType.StoredProcedure;
                            lCommand.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = mNgay_ct;
                            lCommand.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = "";
                            lCommand.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = "";
                            lCommand.Parameters.Add("@So_luong", SqlDbType.Decimal).Value = 0;
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                // Only lines whose gia_ton is 1, 3 or 4 after trimming are
                                // repriced. Any other value, including an empty one, keeps the
                                // price the user entered.
                                String m_gia_ton = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_ton"].ToString().Trim();
                                if (!m_gia_ton.Equals("1") && !m_gia_ton.Equals("3") && !m_gia_ton.Equals("4"))
                                    continue;
                                ma_vt = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString();
                                // A DBNull quantity is sent to the procedure as 0 rather than
                                // skipping the line.
                                so_luong = 0;
                                if (StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"] != DBNull.Value)
                                    so_luong = (Decimal)StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"];
                                lCommand.Parameters["@Ma_kho"].Value = mMaKho;
                                lCommand.Parameters["@Ma_vt"].Value = ma_vt;
                                lCommand.Parameters["@So_luong"].Value = so_luong;
                                ds = Sql.ExcuteReader(lCommand, true);
                                // When the procedure returns no table or no row, the line keeps
                                // its current gia and tien. Otherwise the first result row
                                // supplies the values.
                                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia"] = ds.Tables[0].Rows[0]["gia"];
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien"] = ds.Tables[0].Rows[0]["tien"];
                                    // When the voucher currency equals the base currency M_ma_nt0,
                                    // the foreign-currency columns copy the base gia and tien.
                                    // Otherwise they take gia_nt and tien_nt from the procedure,
                                    // so both column pairs always come from the same result row.
                                    if (StartUpTrans.M_ma_nt0 == mMaNt)
                                    {
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"] = ds.Tables[0].Rows[0]["gia"];
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"] = ds.Tables[0].Rows[0]["tien"];
                                    }
                                    else
                                    {
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"] = ds.Tables[0].Rows[0]["gia_nt"];
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt"] = ds.Tables[0].Rows[0]["tien_nt"];
                                    }
                                }
                            }
                        }

                        // Runs after the repricing loop so the totals include the new tien values.
                        // It also runs when no line was repriced.
                        UpdateTotal();
                    }
                    DataRowView mDrphed;

                    mDrphed = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                    // A second lookup covers the case where the first SearchInit still left
                    // RowResult null. sd_hddt_yn is rewritten only if this retry resolves a row;
                    // otherwise the header keeps its current value.
                    if (txtMa_qs.RowResult == null)
                    {
                        txtMa_qs.SearchInit();
                        if (txtMa_qs.RowResult != null)
                            mDrphed["sd_hddt_yn"] = GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]);
                    }
                    DataTable mTbBufct;
                    // Clone copies only the schema. Each row is then added from its ItemArray, so
                    // the buffer holds copies of the values. Only rows visible in DefaultView are
                    // included, and filtered-out detail rows are not written.
                    mTbBufct = StartUpTrans.DsTrans.Tables[1].Clone();
                    foreach (DataRowView iDrBufCt in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        // ma_ct, so_ct and ngay_ct are stamped on the in-memory detail row before
                        // it is copied. This keeps the buffer and the form's dataset in agreement
                        // with the header.
                        if (!IsSequenceSave)
                        {
                            iDrBufCt.Row["ma_ct"] = StartUpTrans.Ma_ct;
                            iDrBufCt.Row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            iDrBufCt.Row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        }
                        mTbBufct.Rows.Add(iDrBufCt.Row.ItemArray);
                    }

                    DataTable mTbBufmst;
                    mTbBufmst = StartUpTrans.DsTrans.Tables[0].Clone();
                    // The header buffer gets exactly one row, taken from view row 0.
                    mTbBufmst.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    if (!IsSequenceSave)
                        mTbBufmst.Rows[0]["status"] = 0;
                    // The header is written first. If it fails, message 1170 shows and the method
                    // returns before the details or the Ex table are touched.
                    if (!DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", mTbBufmst, "stt_rec;row_id"))
                    {
                        JalroTra.ExMessageBox.Show(1170, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // The details are written as a set keyed by the header's stt_rec. A failure
                    // here returns after the header has already been written.
                    if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), mTbBufct, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        JalroTra.ExMessageBox.Show(1170, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // The extension table name is the trimmed m_phdbf plus "Ex"; for example,
                    // "abc" becomes "abcEx". It is written only if Sql.Schema reports that the
                    // table exists, and it receives the same single header buffer row.
                    String m_phDbfEx = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
                    if (Sql.Schema.IsExist(m_phDbfEx))
                    {
                        if (!DataProvider.UpdateCtTable(m_phDbfEx, mTbBufmst, mTbBufmst.DefaultView[0]["stt_rec"].ToString()))
                        {
                            JalroTra.ExMessageBox.Show(1170, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }

                    // lStatus becomes true as soon as a blocking check fails. Every later stage
                    // tests it, and posting runs only while it is still false.
                    bool lStatus = false;
                    if (!IsSequenceSave)
                    {
                        // && binds tighter than ||. The rate is therefore required when the base
                        // currency is not VND and sd_hddt_yn is "1", and either M_RELEASED_FC is
                        // "1" and the voucher currency is not VND, or M_RELEASED_FC is "0"
                        // whatever the voucher currency is. For example, with a base currency
                        // other than VND, M_RELEASED_FC "0" and a VND voucher, the rate is still
                        // required.
                        if (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") &&
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" &&
                            !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals("VND")
                            || (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"))
                        {
                            decimal m_ty_gia_hd;
                            m_ty_gia_hd = 0;
                            // A failed parse leaves the value at 0, so an empty or non-numeric
                            // ty_gia_hd counts as missing, the same as a zero or negative rate.
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"].ToString(), out m_ty_gia_hd);
                            if (m_ty_gia_hd <= 0)
                            {
                                JalroTra.ExMessageBox.Show(191104, "Chưa vào tỷ giá hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedItem = tabHDDT;
                                // The focus change is queued at Background priority so it runs
                                // after the dispatcher has handled the tab switch. Focusing
                                // immediately could target a field that is not yet shown.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                                {
                                    txtTy_gia_hd.SelectAll();
                                    txtTy_gia_hd.Focus();
                                }));
                                lStatus = true;
                            }
                        }

                        if (!lStatus)
                        {
                            //Begin kiem tra du lieu
                            dsCheckData = StartUp.CheckData(currActionTask == ActionTask.Edit ? 0 : 1);
                            if (dsCheckData.Tables.Count > 0)
                            {
                                // These strings collect item codes as "code, " entries for the
                                // summary messages after the loop, each code at most once. mstr
                                // collects CT03 and CT04 shortages, lstr collects CT05, fstr
                                // collects CT06 and mstrpn collects CT07.
                                string mstr = "";
                                string lstr = "";
                                string fstr = "";
                                string mstrpn = "";
                                foreach (DataRowView iROW in dsCheckData.Tables[0].DefaultView)
                                {
                                    // The break stops processing after the first blocking code, so
                                    // only one blocking message is shown per save.
                                    if (lStatus)
                                    {
                                        break;
                                    }
                                    string mErrCode = iROW[0].ToString();
                                    switch (mErrCode)
                                    {
                                        // With M_trung_so "1", the duplicate number is a Yes/No
                                        // question that defaults to No: No blocks and focuses
                                        // so_ct, and Yes lets the save continue. With "2", it
                                        // always blocks, and the message depends on sd_hddt_yn.
                                        // Any other value ignores PH01.
                                        case "PH01":
                                            if (StartUpTrans.M_trung_so.Equals("1"))
                                            {
                                                if (JalroTra.ExMessageBox.Show(1175, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                {
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    lStatus = true;
                                                }
                                            }
                                            else if (StartUpTrans.M_trung_so.Equals("2"))
                                            {
                                                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("1"))
                                                {
                                                    string mMsgHddt = "có";
                                                    JalroTra.ExMessageBox.Show(5069, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + mMsgHddt + "]!",
                                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    lStatus = true;
                                                }
                                                else
                                                {
                                                    JalroTra.ExMessageBox.Show(11802, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    lStatus = true;
                                                }
                                            }
                                            break;
                                        // PH02 is evaluated only for new vouchers, and only when
                                        // CheckData returned extra tables. Tables 1 to 3 each hold
                                        // a single value, and the value in table 1 selects the
                                        // case below.
                                        case "PH02":
                                            if (!lStatus)
                                            {
                                                if (currActionTask != ActionTask.Edit)
                                                {
                                                    if (dsCheckData.Tables.Count > 1)
                                                    {
                                                        int m_checkNgayBatDau = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                                                        string m_lastMaHd = dsCheckData.Tables[2].Rows[0][0].ToString().Trim();
                                                        int m_lastIndex = Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);
                                                        // A value of 1 blocks and focuses ngay_ct. A value
                                                        // of 2 blocks and focuses the qs field. A value of 3
                                                        // blocks unless IsCtrlF3 is set: it shows the status
                                                        // name from table 4 and replaces so_ct with
                                                        // GetNewSoct. Any other value lets the save
                                                        // continue.
                                                        if (m_checkNgayBatDau == 1)
                                                        {
                                                            JalroTra.ExMessageBox.Show(1185, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                            txtNgay_ct.Focus();
                                                            lStatus = true;
                                                        }
                                                        else if (m_checkNgayBatDau == 2)
                                                        {
                                                            JalroTra.ExMessageBox.Show(1190, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                            txtMa_qs.IsFocus = true;
                                                            lStatus = true;
                                                        }
                                                        else if (m_checkNgayBatDau == 3)
                                                        {
                                                            if (!IsCtrlF3)
                                                            {
                                                                string m_tenHd = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                                                JalroTra.ExMessageBox.Show(1195, "Số hóa đơn của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + m_tenHd + "]!",
                                                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                                lStatus = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // These four header codes each block the save and focus
                                        // the matching warehouse or project field.
                                        case "PH0SD001":
                                            int m_recordXK_mk = Convert.ToInt16(iROW[1]);
                                            JalroTra.ExMessageBox.Show(31001, "Mã kho xuất không có trong dmkho hoặc mã kho xuất không còn sử dụng!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            lStatus = true;
                                            txtMa_kho_x.IsFocus = true;
                                            break;
                                        case "PH0SD002":
                                            int m_recordXK_vv = Convert.ToInt16(iROW[1]);
                                            JalroTra.ExMessageBox.Show(31002, "Mã dự án xuất không có trong danh mục dự án hoặc mã dự án xuất không còn sử dụng!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            lStatus = true;
                                            txtMa_vv_x.IsFocus = true;
                                            break;
                                        case "PH0SD003":
                                            int m_recordNK_mk = Convert.ToInt16(iROW[1]);
                                            JalroTra.ExMessageBox.Show(31003, "Mã kho nhập không có trong dmkho hoặc mã kho nhập không còn sử dụng!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            lStatus = true;
                                            txtMa_kho_n.IsFocus = true;
                                            break;
                                        case "PH0SD004":
                                            int m_recordNK_vv = Convert.ToInt16(iROW[1]);
                                            JalroTra.ExMessageBox.Show(31004, "Mã dự án nhập không có trong danh mục dự án hoặc mã dự án nhập không còn sử dụng!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            lStatus = true;
                                            txtMa_vv_n.IsFocus = true;
                                            break;
                                        // For line-level account codes, column 1 is used as the
                                        // grid record index to place the active cell. CT01 and
                                        // CT10 focus tk_vt, while CT02 and CT11 focus ma_nx_i.
                                        case "CT01":
                                            int m_record1 = Convert.ToInt16(iROW[1]);
                                            JalroTra.ExMessageBox.Show(1205, "Tk nợ là tk tổng hợp, không lưu được!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            lStatus = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[m_record1] as DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();                                            
                                            break;
                                        case "CT02":
                                            int m_record2 = Convert.ToInt16(iROW[1]);
                                            JalroTra.ExMessageBox.Show(1210, "Tk có là tk tổng hợp, không lưu được!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            lStatus = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[m_record2] as DataRecord).Cells["ma_nx_i"];                                            
                                            GrdCt.Focus();
                                            break;
                                        // CT03 first refreshes ton13 for the flagged line. The
                                        // two-unit path is used only when the M_TON_KHO13 option
                                        // and M_2DVT_CK are both "1"; otherwise GetTon13 is called
                                        // with the line's own unit.
                                        case "CT03":
                                            if (StartupBase.SysObj.GetOption("M_TON_KHO13").ToString().Equals("1") &&
                                                StartUp.M_2DVT_CK.Equals("1"))
                                            {

                                                string m_dvt1 = string.Empty;
                                                string m_dvt2 = string.Empty;
                                                // Element 0 of the returned array is taken as the
                                                // first unit and element 1 as the second unit. Both
                                                // are passed on to GetTon13_2DVT.
                                                m_dvt1 = getDVT_dmvt(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString())[0].Trim();
                                                m_dvt2 = getDVT_dmvt(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString())[1].Trim();
                                                DataTable m_Ton = (DataTable)InFuncLib.GetTon13_2DVT(StartupBase.SysObj, txtMa_kho_x.Text, StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString(), txtMa_vv_x.Text, m_dvt1, m_dvt2);

                                                // In mode "1", ton13 takes ton00 or ton00_dvt_hai
                                                // depending on which unit matches the line's dvt,
                                                // and stays unchanged if neither matches. In mode
                                                // "2", it uses the single-unit lookup. In mode "3",
                                                // it fills both ton13 and ton13_dvt_hai. Any other
                                                // mode leaves the stored values unchanged.
                                                switch (StartUp.M_TON_KHO13_2DVT)
                                                {
                                                    case "1":
                                                        if (m_Ton.Rows.Count > 0)
                                                        {
                                                            string m_dvt_ct = StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["dvt"].ToString().Trim();
                                                            if (m_dvt_ct.Equals(m_dvt1))
                                                            {
                                                                StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ton13"] = m_Ton.Rows[0]["ton00"];
                                                            }
                                                            else if (m_dvt_ct.Equals(m_dvt2)) StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ton13"] = m_Ton.Rows[0]["ton00_dvt_hai"];
                                                        }
                                                        break;
                                                    case "2":
                                                        StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ton13"] = InFuncLib.GetTon13(StartupBase.SysObj, txtMa_kho_x.Text, StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString(), txtMa_vv_x.Text, StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["dvt"].ToString());
                                                        break;
                                                    case "3":
                                                        if (m_Ton.Rows.Count > 0)
                                                        {
                                                            StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ton13"] = m_Ton.Rows[0]["ton00"];
                                                            StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ton13_dvt_hai"] = m_Ton.Rows[0]["ton00_dvt_hai"];
                                                        }
                                                        break;
                                                }

                                            }      
                                            else
                                                StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ton13"] = InFuncLib.GetTon13(StartupBase.SysObj, txtMa_kho_x.Text, StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString(), txtMa_vv_x.Text, StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["dvt"].ToString());

                                            // Both values are parsed from their string forms, so
                                            // an empty so_luong or ton13 throws and ends the save
                                            // in the catch. For example, with ton13 5 and so_luong
                                            // 8, the item code is added to mstr; with equal
                                            // values, it is not.
                                            if (decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ton13"].ToString().Trim()) < decimal.Parse(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["so_luong"].ToString().Trim()))
                                                if (!mstr.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim()))
                                                    mstr = mstr + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        // CT04 adds the item code to mstr directly, without
                                        // comparing against stock again.
                                        case "CT04":
                                            if (!mstr.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim()))
                                                mstr = mstr + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT05":
                                            if (!lstr.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim()))
                                                lstr = lstr + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT06":
                                            if (!fstr.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim()))
                                                fstr = fstr + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT07":
                                            if (!mstrpn.Contains(StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim()))
                                                mstrpn = mstrpn + StartUpTrans.DsTrans.Tables[1].DefaultView[(int)Convert.ToInt16(iROW[1])]["ma_vt"].ToString().Trim() + ", ";
                                            break;
                                        case "CT10":
                                            int m_record7 = Convert.ToInt16(iROW[1]);
                                            JalroTra.ExMessageBox.Show(1515, "Tk có không có trong dmtk hoặc tk không còn sử dụng!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            lStatus = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[m_record7] as DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();                                            
                                            break;
                                        case "CT11":
                                            int m_record8 = Convert.ToInt16(iROW[1]);
                                            JalroTra.ExMessageBox.Show(1510, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!",
                                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            lStatus = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[m_record8] as DataRecord).Cells["ma_nx_i"];
                                            GrdCt.Focus();
                                            break;
                                    }
                                    // Each handled row is removed from the check result table
                                    // after its code is processed.
                                    dsCheckData.Tables[0].Rows.Remove(iROW.Row);
                                }
                                // Substring drops the trailing ", ", so "A, B, " displays as "A,
                                // B". M_CHK_TON_VT "2" makes a stock shortfall block the save, "1"
                                // only warns, and any other value ignores it.
                                if (!string.IsNullOrEmpty(mstr))
                                {
                                    if (StartUp.M_CHK_TON_VT.Equals("2"))
                                    {
                                        JalroTra.ExMessageBox.Show(7520201, "Có vật tư [" + mstr.Substring(0, mstr.Length - 2) + "] xuất quá số tồn kho, không lưu được!",
                                                 MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        lStatus = true;
                                    }
                                    else if (StartUp.M_CHK_TON_VT.Equals("1"))
                                    {
                                        JalroTra.ExMessageBox.Show(7520202, "Có vật tư [" + mstr.Substring(0, mstr.Length - 2) + "] xuất quá số tồn kho!",
                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                }
                                // Items below minimum stock only trigger a warning, and only when
                                // M_CHK_TON_MIN is "1". They never set lStatus.
                                if (!string.IsNullOrEmpty(lstr))
                                {
                                    if (StartUp.M_CHK_TON_MIN.Equals("1"))
                                    {
                                        JalroTra.ExMessageBox.Show(1520, "Có vật tư [" + lstr.Substring(0, lstr.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiếu!",
                                               MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                }
                                // The lot-based lists are reported only when M_QL_LOT_CK is "1",
                                // using the same block-or-warn rule as mstr.
                                if (!string.IsNullOrEmpty(fstr) && StartUpTrans.M_QL_LOT_CK == "1")
                                {
                                    if (StartUp.M_CHK_TON_VT.Equals("2"))
                                    {
                                        JalroTra.ExMessageBox.Show(7520203, "Có vật tư [" + fstr.Substring(0, fstr.Length - 2) + "] xuất quá số tồn kho theo lô, không lưu được!",
                                                 MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        lStatus = true;
                                    }
                                    else if (StartUp.M_CHK_TON_VT.Equals("1"))
                                        JalroTra.ExMessageBox.Show(7520204, "Có vật tư [" + fstr.Substring(0, fstr.Length - 2) + "] xuất quá số tồn kho theo lô!",
                                                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                                if (!string.IsNullOrEmpty(mstrpn) && StartUpTrans.M_QL_LOT_CK == "1")
                                {
                                    if (StartUp.M_CHK_TON_MIN.Equals("1"))
                                        JalroTra.ExMessageBox.Show(2520, "Có vật tư [" + mstrpn.Substring(0, mstrpn.Length - 2) + "] xuất tồn kho nhỏ hơn tồn tối thiếu theo lô!",
                                               MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                            // This check runs even when a CheckData code already set lStatus, so
                            // the user can still see the phiếu nhập prompts after an earlier
                            // blocking error.
                            if (StartUp.CheckQsPN(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()))
                            {
                                // A clash is reported only when so_ct_pn differs from so_ct_pntmp.
                                // When the number equals that held value, the match found by
                                // CheckQsPN is ignored.
                                if (!(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pntmp"].ToString().Trim())))
                                {
                                    // The outcome follows the M_trung_so rule used for PH01: "1"
                                    // asks Yes/No with No as the default, and "2" always blocks
                                    // and focuses so_ct_pn.
                                    if (StartUpTrans.M_trung_so.Equals("1"))
                                    {
                                        if (JalroTra.ExMessageBox.Show(2020111271, "Có phiếu nhập trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs_pn.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                        {
                                            txtSo_ct_pn.SelectAll();
                                            txtSo_ct_pn.Focus();
                                            lStatus = true;
                                        }
                                    }
                                    else if (StartUpTrans.M_trung_so.Equals("2"))
                                    {
                                        JalroTra.ExMessageBox.Show(2020111272, "Số phiếu nhập đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        txtSo_ct_pn.SelectAll();
                                        txtSo_ct_pn.Focus();
                                        lStatus = true;
                                    }
                                }
                            }
                        }

                        // On the IsNd51 path, the stored number for the qs code is updated after a
                        // successful check. For edits whose qs row resolves, the date is also
                        // updated, using the number that GetCurrentSo_ct derives from the qs
                        // transform and the typed so_ct.
                        if (!lStatus && IsNd51)
                        {
                            if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();
                            UpdateNewSoCt(SysO, txtMa_qs.Text);
                            if (currActionTask == ActionTask.Edit && txtMa_qs.RowResult != null)
                                UpdateNewNgayCt(SysO, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
                        }
                    }
                    if (!lStatus)
                    {
                        // The stt_rec is read from the first visible detail row, so at least one
                        // detail line must exist. With none, the indexer throws and the catch logs
                        // it before posting.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        // The action is passed through Start, so the thread posts with the task
                        // that was current at that moment, even though currActionTask is changed
                        // to Save a few lines below on the UI thread.
                        System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(obj =>
                        {
                            ActionTask action = (ActionTask)obj;
                            postStt_rec = _stt_rec1;
                            Post(action);
                            if (!IsSequenceSave)
                            {
                                // After Post finishes, the stock refresh is sent back to the UI
                                // thread. It runs only if the first detail row still carries the
                                // posted stt_rec, so nothing is refreshed if the form has moved to
                                // another voucher in the meantime.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                                    {
                                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString().Equals(_stt_rec1))
                                        {
                                            if (!StartUp.IsUsingDefault2DVT) UpdateTonKho();
                                            else UpdateTonKho_Old();
                                        }
                                    }));
                            }
                        }));
                        thread.Start(currActionTask);

                        if (!IsSequenceSave)
                        {
                            // GetiRow gives the position the saved header should occupy in table
                            // 0. When this differs from iRow, a copy is inserted there and the
                            // original is removed. For example, with the original at 5 and a
                            // target of 2, the copy goes in at 2. With the original at 1 and a
                            // target of 4, it goes in at 5, and it ends up at 4 after the removal
                            // shifts the rows.
                            int m_currow = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            if (iRow != m_currow)
                            {
                                DataRow drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                DataRow dr = StartUpTrans.DsTrans.Tables[0].NewRow();
                                dr.ItemArray = drv.ItemArray;
                                if (iRow > m_currow)
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr, m_currow);
                                else
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr, m_currow + 1);
                                // AcceptChanges after the insert and again after the removal
                                // leaves no pending row states from this move in table 0.
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(drv);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                iRow = m_currow;
                            }
                            // These resets happen only for a normal save. A sequence save leaves
                            // so_ct_loc_pn, the edit mode and currActionTask unchanged.
                            so_ct_loc_pn = string.Empty;
                            IsInEditMode.Value = false;
                            currActionTask = ActionTask.Save;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception in the try block ends the save with only a log entry. Writes that
                // already succeeded are kept, and posting does not start.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}

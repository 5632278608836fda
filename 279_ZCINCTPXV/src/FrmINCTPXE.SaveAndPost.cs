/*
 * Saves the voucher shown in the form and then posts it. V_Nhan checks the detail-line limit for
 * electronic invoices and may recalculate issue prices for detail rows through a stored procedure.
 * It then writes copies of the current header row (table 0) and the visible detail rows (table 1)
 * to the tables named in DmctInfo. In a normal save it then runs server-side checks and may
 * renumber. After that it calls Post, queues invoice creation on the dispatcher, moves the header
 * row to its sorted position and returns the form to view mode. When IsSequenceSave is set,
 * pricing, stamping, checks, invoice creation and reordering are skipped, so only the writes and
 * Post run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Controls;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;


namespace ZCINCTPXV
{
    public partial class FrmINCTPXE
    {        
        /// <summary>
        /// Returns early without writing anything when the line limit or the detail write fails.
        /// Exceptions raised inside the try block are passed to ErrorLog.CatchMessage instead of
        /// propagating, but the checks before the try are not covered.
        /// </summary>
        void V_Nhan()
        {
            // The line limit applies only when the header's tinh_trang_hddt is "0", "1", "8" or
            // "9" and IsFastEinvoice accepts the header's ma_dvcs. For example, with
            // M_LIMIT_HDDT_CT = 20 and 21 visible detail rows, message 8015 is shown and the save
            // stops.
            if (new string[] { "0", "1", "8", "9" }.Any(x => x == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString()))
            {
                if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                {
                    int c = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                    if (c > StartUp.M_LIMIT_HDDT_CT)
                    {
                        ExMessageBox.Show(8015, StartupBase.SysObj,
                            "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", "",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
            }

            // Receives the trimmed header currency code before any validation runs.
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            try
            {
                // When CheckValue returns false nothing is saved, but LoadButtonPhatHanh below
                // still runs.
                if (CheckValue())
                {
                    if (!IsSequenceSave)
                    {
                        // The date is cast directly, so a DBNull ngay_ct throws and is logged by
                        // the catch block.
                        var ngay_ct = (DateTime)StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        var px_gia_dd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"];
                        var ma_nt_phieu = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                        var ma_kho = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString();
                        // Prices are recalculated only for vouchers dated on or after
                        // StartUp.ngay_gia_px whose px_gia_dd is not "1". With px_gia_dd = "1",
                        // the prices already on the rows are kept.
                        if ((ngay_ct >= StartUp.ngay_gia_px) && (px_gia_dd.ToString() != "1"))
                        {
                            //Tinh gia xuat ket
                            SqlCommand cmd = new SqlCommand("Talbemex_px");
                            // One command is built once and reused for every row; only the
                            // parameter values change inside the loop.
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = ngay_ct;
                            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = "";
                            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = "";
                            cmd.Parameters.Add("@So_luong", SqlDbType.Decimal).Value = 0;
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                string gia_ton = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_ton"].ToString().Trim();
                                // Only rows whose gia_ton is "1" or "4" are repriced; every other
                                // row keeps its values.
                                if (gia_ton.Equals("1") || gia_ton.Equals("4"))
                                {
                                    var ma_vt = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString();
                                    // so_luong is cast directly to decimal, so a DBNull quantity
                                    // throws.
                                    var so_luong = (decimal)StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"];
                                    cmd.Parameters["@Ma_kho"].Value = ma_kho;
                                    cmd.Parameters["@Ma_vt"].Value = ma_vt;
                                    cmd.Parameters["@So_luong"].Value = so_luong;
                                    DataSet ds = Sql.ExcuteReader(cmd);
                                    // When the procedure returns no table or no rows, the row
                                    // keeps its current price and amount and the loop moves on.
                                    if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) continue;
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia"] = ds.Tables[0].Rows[0]["gia"];
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien"] = ds.Tables[0].Rows[0]["tien"];

                                    // If the voucher currency equals the base currency M_ma_nt0,
                                    // the foreign-currency columns copy the base gia/tien.
                                    // Otherwise they take gia_nt/tien_nt from the result row.
                                    if (StartUpTrans.M_ma_nt0 == ma_nt_phieu)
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
                        // Recomputes totals after any repricing; it also runs when repricing was
                        // skipped.
                        UpdateTotal();
                    }

                    // Clone copies only the schema. Rows are added by ItemArray, so the table that
                    // is written holds only rows visible in DefaultView, in view order.
                    DataTable dtCt = StartUpTrans.DsTrans.Tables[1].Clone();
                    foreach (DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (!IsSequenceSave)
                        {
                            // Writes onto the original rows before they are copied, so both the
                            // form's data and the saved copy carry the header's ma_ct, so_ct and
                            // ngay_ct.
                            drv.Row["ma_ct"] = StartUpTrans.Ma_ct;
                            drv.Row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            drv.Row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        }
                        dtCt.Rows.Add(drv.Row.ItemArray);
                    }
                    DataTable dtMaster = StartUpTrans.DsTrans.Tables[0].Clone();
                    dtMaster.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                    // The flags are set on the copy only; the header row shown in the form is
                    // unchanged.
                    dtMaster.Rows[0]["sysflag"] = "T";
                    if (!IsSequenceSave)
                    {
                        dtMaster.Rows[0]["status"] = 0;
                    }


                    // Writes the header copy to the table named by m_phdbf, keyed on stt_rec. Its
                    // result is not checked here.
                    DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtMaster, "stt_rec;row_id");

                    // dvt1 is filled from dvt on the copy being saved, not on the form's rows.
                    for (int i = 0; i < dtCt.Rows.Count; i++) dtCt.Rows[i]["dvt1"] = dtCt.Rows[i]["dvt"];
                    // A false result shows message 1170 and returns. That skips validation, Post
                    // and LoadButtonPhatHanh; the header write above has already run.
                    if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtCt,
                          StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(1170, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }


                    // Collects any blocking condition. Once it is true, Post, invoice creation and
                    // reordering are skipped.
                    bool IsFalse = false;

                    if (!IsSequenceSave)
                    {
                        // && binds tighter than ||, so this holds in two cases, both needing a
                        // base currency other than "VND" and sd_hddt_yn "1". The first also needs
                        // M_RELEASED_FC "1" and a voucher currency other than "VND"; the second
                        // needs M_RELEASED_FC "0".
                        if (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"
                        && !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals("VND")
                        || !StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1")
                        {
                            decimal ty_gia_hd = 0;
                            // When TryParse fails it leaves 0, so an empty or non-numeric rate is
                            // treated as missing.
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"].ToString(), out ty_gia_hd);

                            if (ty_gia_hd <= 0)
                            {
                                ExMessageBox.Show(191104, StartupBase.SysObj, "Chưa vào tỷ giá hóa đơn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TabInfo.SelectedItem = tabHDDT;
                                // Queued at Background priority so the focus change runs after the
                                // tab switch has been handled by the dispatcher.
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)(() =>
                                {
                                    txtTy_gia_hd.SelectAll();
                                    txtTy_gia_hd.Focus();
                                }));

                                IsFalse = true;
                            }
                        }

                        if (!IsFalse)
                        {
                            // CheckData receives 0 when adding and 1 otherwise. In each result row
                            // the first column holds a code; for CT01/CT02 the second column is an
                            // index into GrdCt.Records.
                            dsCheckData = StartUp.CheckData((currActionTask == ActionTask.Add) ? 0 : 1);
                            dsCheckData.Tables[0].AcceptChanges();
                            if (dsCheckData.Tables.Count > 0)
                            {
                                bool IsntOk = false;

                                // The loop stops at the first blocking result, and every row it
                                // handles is removed from the result table.
                                foreach (DataRowView drv in dsCheckData.Tables[0].DefaultView)
                                {
                                    if (IsFalse)
                                        break;
                                    string strType = drv[0].ToString();
                                    switch (strType)
                                    {
                                        case "PH01":
                                            // M_trung_so "1" asks whether to save despite a
                                            // duplicate number, defaulting to No. "2" always
                                            // blocks, with a different message for electronic
                                            // invoices. Any other value ignores PH01.
                                            if (StartUpTrans.M_trung_so.Equals("1"))
                                            {
                                                if (ExMessageBox.Show(1175, StartupBase.SysObj, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                {
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    IsFalse = true;
                                                }
                                            }
                                            else if (StartUpTrans.M_trung_so.Equals("2"))
                                            {
                                                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("1"))
                                                {
                                                    ExMessageBox.Show(5069, SysO, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [có]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtSo_ct.Focus();
                                                    IsFalse = true;
                                                }
                                                else
                                                {
                                                    ExMessageBox.Show(11802, StartupBase.SysObj, "Số chứng từ đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    IsFalse = true;
                                                }
                                            }
                                            break;
                                        case "CT01":
                                            // drv[1] is converted to Int16 and used to pick the
                                            // grid record whose tk_vt cell gets focus.
                                            var iC1 = Convert.ToInt16(drv[1]);
                                            ExMessageBox.Show(1205, StartupBase.SysObj, "Tk nợ là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            IsFalse = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[iC1] as Infragistics.Windows.DataPresenter.DataRecord).Cells["tk_vt"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT02":
                                            var iC2 = Convert.ToInt16(drv[1]);
                                            ExMessageBox.Show(1210, StartupBase.SysObj, "Tk có là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            IsFalse = true;
                                            GrdCt.ActiveCell = (GrdCt.Records[iC2] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_nx_i"];
                                            GrdCt.Focus();
                                            break;
                                        case "CT03":
                                            // IsntOk makes CT03 report only once per save.
                                            // M_CHK_TON_VT "0" blocks the save, "1" only warns,
                                            // and any other value stays silent.
                                            if (!IsntOk)
                                            {
                                                if (StartUp.M_CHK_TON_VT.Equals("0"))
                                                {
                                                    ExMessageBox.Show(1215, StartupBase.SysObj, "Có vật tư xuất âm hoặc tồn kho nhỏ hơn tồn tối thiếu, không lưu được!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    IsFalse = true;
                                                }
                                                else if (StartUp.M_CHK_TON_VT.Equals("1"))
                                                {
                                                    ExMessageBox.Show(1220, StartupBase.SysObj, "Có vật tư xuất âm hoặc tồn kho nhỏ hơn tồn tối thiếu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                }
                                                IsntOk = true;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                    dsCheckData.Tables[0].Rows.Remove(drv.Row);
                                }
                            }
                        }
                        // Loads the txtMa_qs lookup row if it is missing, then updates the number
                        // for the series. When adding, it also updates the date, using the number
                        // derived from the series' transform pattern and the typed so_ct.
                        if (!IsFalse && IsNd51)
                        {
                            if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();
                            UpdateNewSoCt(SysO, txtMa_qs.Text);
                            if (currActionTask == ActionTask.Add && txtMa_qs.RowResult != null)
                            {
                                UpdateNewNgayCt(SysO, txtMa_qs.Text,
                                    GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(),
                                        txtSo_ct.Text.Trim()));
                            }
                        }
                    }

                    if (!IsFalse)
                    {
                        //Tao hoa don
                        Reaction_f act = null;
                        // Read before Post from the first visible detail row. It is passed to
                        // createHD alongside the value read again inside the queued action.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                        // Runs in both normal and sequence saves.
                        Post();

                        if (!IsSequenceSave)
                        {
                            // Queued at Normal priority, so invoice creation runs after V_Nhan
                            // returns. The same four handlers fill all three groups of Reaction_f
                            // slots.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                            {
                                if (act == null)
                                    act = new Reaction_f(
                                        ReaAddnew_ALL,
                                        ReaEdit_ALL,
                                        ReaView_ALL,
                                        ReaDelete_ALL,
                                        ReaAddnew_ALL,
                                        ReaEdit_ALL,
                                        ReaView_ALL,
                                        ReaDelete_ALL,
                                        ReaAddnew_ALL,
                                        ReaEdit_ALL,
                                        ReaView_ALL,
                                        ReaDelete_ALL);

                                CreatePhatHanhForm11.createHD(SysO, StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString(), _stt_rec1, "1", "H", "", act);
                            }));
                        }

                        //Sx dong len dau
                        if (!IsSequenceSave)
                        {
                            // GetiRow gives the sorted position of the saved stt_rec, and iRow is
                            // the form's current position. A copy is inserted and then the
                            // original is removed, and removal shifts later indexes. With iRow = 2
                            // and iRow1 = 5, the copy goes in at 6 and lands at 5 after index 2 is
                            // removed. With iRow = 5 and iRow1 = 2, the copy goes in at 2, the
                            // original moves to 6 and is removed.
                            var iRow1 = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                            if (iRow != iRow1)
                            {
                                DataRow r = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                                newRow.ItemArray = r.ItemArray;

                                if (iRow > iRow1)
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow, iRow1);
                                else
                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow, iRow1 + 1);

                                // Committing around the removal leaves the header table with no
                                // pending changes after the move.
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                StartUpTrans.DsTrans.Tables[0].Rows.Remove(r);
                                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                iRow = iRow1;
                            }


                            // Clears the kept number, leaves edit mode and switches the form to
                            // view.
                            so_ct_loc_pn = string.Empty;
                            IsInEditMode.Value = false;
                            currActionTask = ActionTask.View;
                        }
                    }
                }


                // Runs after every save attempt that reaches this point, including one blocked by
                // CheckValue or by the server checks.
                LoadButtonPhatHanh();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// ThreadStatic gives each thread its own value. While it is null, Post falls back to the
        /// current header's stt_rec.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        void Post()
        {
            // Runs the posting procedure for one voucher, sending stt_rec as Char(11). The
            // execution result is not inspected.
            SqlCommand cmd = new SqlCommand("exec [dbo].[ZCINCTPXV-Post] @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = postStt_rec ?? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            Sql.ExcuteNonQuery(cmd);
        }        
    }
}

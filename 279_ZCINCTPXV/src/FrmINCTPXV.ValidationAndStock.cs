/*
 * Validates a stock-transfer voucher before it is saved, posts it through stored procedures,
 * refreshes the on-hand stock shown on its detail lines, and opens the search dialog. All of it
 * reads and writes the shared StartUpTrans.DsTrans set: table 0's first view row is the voucher
 * header and table 1 holds the item lines, which the grid GrdCt displays in the same order.
 * CheckValue is the gate that returns false to stop a save. It checks header fields first, then
 * each line, then the voucher and receipt numbering rules. Post sends the header key to the
 * posting procedure. UpdateTonKho fills ton13 and ton13_dvt_hai on each line from inventory
 * queries.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;
using System.Windows.Threading;
using Microsoft.Win32;
using LorlaNor;
using System.Data.SqlClient;
using InvtLib;
using Smdmdoc;

namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXV.xaml
    /// </summary>
    public partial class FrmINCTPXV : FormTrans
    {
        #region Event

        /// <summary>
        /// Because the field is ThreadStatic, each thread sees its own copy. On any thread that
        /// never set it the value is null, so Post falls back to the header row's stt_rec.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        /// <summary>
        /// Posts the current voucher through a stored procedure. When M_CT_PN_DC is "1" and both
        /// ma_qs_pn and so_ct_pn are non-blank, it also calls SetSoct, but only for Add and
        /// Copy.
        /// </summary>
        void Post(ActionTask mode)
        {
            // Posting and Posted bracket both database calls, so anything hooked to them runs
            // before the posting procedure and after the optional SetSoct call.
            VoucherAction.Posting();
            // The procedure name is put into {0}. It is the third entry of Post_store when that
            // array has more than two entries; otherwise it is the fixed default name.
            string sql = "exec [dbo].{0} @stt_rec";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2) sql = string.Format(sql, StartUpTrans.Post_store[2]);
            else sql = string.Format(sql, "[ZCINCTPXV-Post]");
            SqlCommand cmd = new SqlCommand(sql);
            // stt_rec is the key captured before a posting thread started, else the first
            // row of the master view, and is sent as char(11).
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = postStt_rec ?? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            // Runs the posting procedure before the SetSoct call, so SetSoct is reached only when
            // the post itself did not throw.
            Sql.ExcuteNonQuery(cmd);

            if (StartUp.M_CT_PN_DC.Equals("1") && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()) && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()))
            {
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    // SetSoct receives the receipt book code and the receipt number, both sent as
                    // varchar(128) taken from the header row.
                    string sqlSetSoctCTPN = "EXEC [SetSoct] @Ma_qs, @so_ct";

                    cmd = new SqlCommand(sqlSetSoctCTPN);
                    cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar, 128).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"];
                    cmd.Parameters.Add("@so_ct", SqlDbType.VarChar, 128).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"];

                    Sql.ExcuteNonQuery(cmd);
                }
            }
            VoucherAction.Posted();
        }        

        /// <summary>
        /// Returns true without checking anything when IsSequenceSave is set or the form is not in
        /// edit mode; otherwise it returns false at the first rule the voucher breaks. Each header
        /// rule shows a message and moves focus to the control to fix. Line rules return at once,
        /// and most of them show no message.
        /// </summary>
        bool CheckValue()
        {
            bool cont = true;

            if (!IsSequenceSave)
            {
                if (IsInEditMode.Value)
                {
                    // Commits any cell still being edited in the grid so its value is in the
                    // DataTable before the rows are checked.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    // If the focused box is an auto-complete box whose parent control rejects its
                    // current text on lost focus, validation stops here with false and no further
                    // message.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                        if ((Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl != null)
                            if ((Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl.CheckLostFocus() == false) return false;


                    // The header checks are nested else-branches, so only the first missing item
                    // is reported. The order is export project (only when ton_kho_vv_x is "1"),
                    // export warehouse, import project (only when ton_kho_vv_n is "1"), import
                    // warehouse, posting date, date range, book code, and at least one line.
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ton_kho_vv_x"].ToString() == "1" && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_vv"].ToString()))
                    {
                        ExMessageBox.Show(1221, "Chưa có mã dự án xuất!", MessageBoxButton.OK, MessageBoxImage.Information);
                        cont = false;
                        txtMa_vv_x.IsFocus = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString()))
                        {
                            ExMessageBox.Show(1225, "Chưa có mã kho xuất!", MessageBoxButton.OK, MessageBoxImage.Information);
                            cont = false;
                            txtMa_kho_x.IsFocus = true;
                        }
                        else
                        {
                            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ton_kho_vv_n"].ToString() == "1" && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_vv_n"].ToString()))
                            {
                                ExMessageBox.Show(1222, "Chưa có mã dự án nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                cont = false;
                                txtMa_vv_n.IsFocus = true;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_khon"].ToString()))
                                {
                                    ExMessageBox.Show(1230, "Chưa có mã kho nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    cont = false;
                                    txtMa_kho_n.IsFocus = true;
                                }
                                else
                                {
                                    if (txtNgay_ct.dValue == default(DateTime))
                                    {
                                        ExMessageBox.Show(1235, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        txtNgay_ct.Focus();
                                        cont = false;
                                    }
                                    else
                                    {
                                        // The range check runs only when M_NGAY_BAT_DAU is set. A
                                        // date that fails the editor's own validation, or that
                                        // falls before M_NGAY_BAT_DAU or after M_NGAY_KET_THUC, is
                                        // rejected.
                                        if (cont && StartUp.M_NGAY_BAT_DAU != null && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                                        {
                                            ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                            cont = false;
                                            txtNgay_ct.Focus();
                                        }
                                        else
                                        {
                                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                                            {
                                                ExMessageBox.Show(12490, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                cont = false;
                                                txtMa_qs.IsFocus = true;
                                            }
                                            else
                                            {
                                                // With no lines, a blank line is added and the caret
                                                // is put on its ma_vt cell so the user can start
                                                // entering items.
                                                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                                                {
                                                    ExMessageBox.Show(1245, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                    cont = false;
                                                    NewRowCt();
                                                    GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_vt"];
                                                    GrdCt.Focus();
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // This line loop runs even when a header check has already set cont to false.
                    // Any line error returns false straight away and takes the user to the faulty
                    // cell.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // dr indexes GrdCt.Records in step with the DefaultView enumeration. This
                        // relies on the grid showing the rows in the view's order.
                        int dr = 0;
                        foreach (DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {

                            // A blank item code returns false with no message. The ma_vt cell is
                            // activated and F2 is sent so the cell opens in edit mode.
                            if (string.IsNullOrEmpty(drv.Row["ma_vt"].ToString().Trim()))
                            {
                                GrdCt.ActiveCell = (GrdCt.Records[dr] as DataRecord).Cells["ma_vt"];
                                GrdCt.Focus();
                                Win32.SendKey(ModifierKeys.None, Key.F2);
                                return false;
                            }
                            else
                            {
                                // gia_ton and so_luong are parsed with int.Parse and
                                // decimal.Parse, which throw when the text is empty or not
                                // numeric. A line with gia_ton 3 must have a nonzero quantity.
                                // Lines with any other gia_ton must instead have tk_vt and ma_nx_i
                                // filled.
                                if (int.Parse(drv["gia_ton"].ToString()) == 3)
                                {
                                    if (decimal.Parse(drv["so_luong"].ToString()) == 0)
                                    {
                                        ExMessageBox.Show(1250, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        GrdCt.ActiveCell = (GrdCt.Records[dr] as DataRecord).Cells["so_luong"];
                                        // Focus is given back to the grid through the dispatcher
                                        // at Background priority, so it happens after the message
                                        // box has closed and the current input has been processed.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                        {
                                            GrdCt.Focus();
                                        }));
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(drv.Row["tk_vt"].ToString().Trim()))
                                    {
                                        GrdCt.ActiveCell = (GrdCt.Records[dr] as DataRecord).Cells["tk_vt"];
                                        GrdCt.Focus();
                                        Win32.SendKey(ModifierKeys.None, Key.F2);
                                        return false;
                                    }
                                    if (string.IsNullOrEmpty(drv.Row["ma_nx_i"].ToString().Trim()))
                                    {
                                        GrdCt.ActiveCell = (GrdCt.Records[dr] as DataRecord).Cells["ma_nx_i"];
                                        GrdCt.Focus();
                                        Win32.SendKey(ModifierKeys.None, Key.F2);
                                        return false;
                                    }
                                }
                            }
                            dr++;
                        }
                    }


                    // The IsNd51 flag picks between two numbering rule sets. Without it, a blank
                    // voucher number is only reported. With it, a number is also generated and the
                    // range is checked.
                    if (!IsNd51)
                    {
                        // A blank voucher number is trimmed and reported. The book lookup is
                        // refreshed, and the e-invoice template, series and number are copied from
                        // qsResult when its is_hddt is 1, and cleared when it is not.
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) && cont)
                        {
                            ExMessageBox.Show(1275, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                            cont = false;
                            txtSo_ct.Text = txtSo_ct.Text.Trim();
                            txtMa_qs.SearchInit();
                            if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                // The e-invoice number is left-padded with spaces to the database
                                // length of so_ct, so it lines up with stored voucher numbers.
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                            }
                            else
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                            }
                            txtSo_ct.Focus();
                        }
                        else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()) && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()) && cont)
                        {
                            ExMessageBox.Show(2020111201, "Chưa vào số phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                            cont = false;
                            txtSo_ct_pn.Focus();
                        }
                        else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()) == false && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()) && cont)
                        {
                            ExMessageBox.Show(2020111204, "Vào số phiếu nhập nhưng chưa vào mã quyển phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                            cont = false;
                            txtMa_qs_pn.IsFocus = true;
                        }

                        // When M_CT_PN_DC is "1", a receipt book code is required even if no
                        // receipt number was entered. This matches Post, which calls SetSoct only
                        // when both are present.
                        if (cont)
                        {
                            if (StartUp.M_CT_PN_DC.Equals("1"))
                            {
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(2020111201, "Chưa vào mã quyển phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    cont = false;
                                    txtMa_qs_pn.IsFocus = true;
                                }
                            }
                        }

                    }
                    else
                    {
                        // The book lookup is refreshed first so that qsResult holds the current
                        // book's settings for the checks that follow.
                        if (cont) txtMa_qs.SearchInit();


                        // A blank invoice number gets a new one from GetNewSoct for the current
                        // book, and the e-invoice fields are refreshed. cont is still set to
                        // false, so the user sees the new number and has to save again.
                        if (cont && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                        {
                            ExMessageBox.Show(1295, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            txtMa_qs.SearchInit();
                            if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                            }
                            else
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                            }
                            cont = false;
                        }
                        else if (cont && !CheckSo_ct(StartUp.qsResult["transform"].ToString(), Convert.ToDecimal(StartUp.qsResult["so_ct1"].ToString()), Convert.ToDecimal(StartUp.qsResult["so_ct2"].ToString()), txtSo_ct.Text.Trim()))
                        {
                            ExMessageBox.Show(1300, "Hóa đơn không thuộc ký hiệu hóa đơn hiện hành!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            txtMa_qs.SearchInit();
                            if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                            }
                            else
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                            }
                            isDanhSoCtbyFail = true;
                            cont = false;
                        }
                        // In this branch, a receipt book with a blank receipt number has a receipt
                        // number generated from that book, and the save is still stopped so the
                        // user can review it.
                        if (cont)
                        {
                            if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()))
                            {
                                txtMa_qs_pn.SearchInit();
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(2020111202, "Chưa vào số phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    txtSo_ct_pn.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs_pn.Text);
                                    cont = false;
                                }
                            }
                            else
                            {
                                // With no receipt book code, a typed receipt number is rejected.
                                // When M_CT_PN_DC is "1", the missing book code is reported on its
                                // own even if no number was typed.
                                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(2020111204, "Vào số phiếu nhập nhưng chưa vào mã quyển phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    cont = false;
                                    txtMa_qs_pn.IsFocus = true;
                                }
                                if (cont)
                                {
                                    if (StartUp.M_CT_PN_DC.Equals("1"))
                                    {
                                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()))
                                        {
                                            ExMessageBox.Show(2020111201, "Chưa vào mã quyển phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                            cont = false;
                                            txtMa_qs_pn.IsFocus = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return cont;
        }

        /// <summary>
        /// When obj is null, the default's own text is parsed, so the default comes back.
        /// decimal.TryParse sets value to zero whenever the text does not parse, so in that case
        /// zero is returned and not defaultvalue.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal value = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }

        /// <summary>
        /// Works like ParseDecimal with int.TryParse: null gives the default, and text that does
        /// not parse gives zero.
        /// </summary>
        public int ParseInt(object obj, int defaultvalue)
        {
            int value = defaultvalue;
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }

        /// <summary>
        /// Fills the on-hand stock of each line after FuncTon13.Ton.UpdateTon13 has been applied to
        /// the lines and the header. When M_QL_LOT_CK is "1" the method stops after that call and
        /// leaves the lines as UpdateTon13 set them, without AcceptChanges.
        /// </summary>
        void UpdateTonKho()
        {
            InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);

            if (InvtLib.FuncTon13.Ton.M_QL_LOT_CK == "1") return;

            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                // Only lines whose vt_ton_kho is 1 are looked up. The other lines get DBNull in
                // both stock columns.
                if (ParseInt(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["vt_ton_kho"], 0) == 1)
                {
                    string ma_vt = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString().Trim();
                    string ma_kho = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim();
                    // The warehouse comes from the header row, but the project comes from the
                    // export project text box, not from the line.
                    string ma_vv = txtMa_vv_x.Text.Trim();
                    string dvt = string.Empty;
                    string dvt_hai = string.Empty;
                    // Both units are read from the item master row: index 0 is the base unit and
                    // index 1 is the second unit.
                    dvt = getDVT_dmvt(ma_vt)[0].ToString().Trim();
                    dvt_hai = getDVT_dmvt(ma_vt)[1].ToString().Trim();

                    DataTable dtTon = (DataTable)InFuncLib.GetTon13_2DVT(StartupBase.SysObj, ma_kho, ma_vt, ma_vv, dvt, dvt_hai);

                    // M_TON_KHO13_2DVT picks how the result is used. With "1", ton13 gets the
                    // quantity in whichever unit the line uses; for example, base unit A, second
                    // unit B and a line in B give ton00_dvt_hai. A line unit that matches neither
                    // leaves ton13 unchanged. With "2", ton13 is looked up again in the base unit
                    // only. With "3", both columns are filled. Any other value changes nothing.
                    switch (StartUp.M_TON_KHO13_2DVT)
                    {
                        case "1":
                            if (dtTon.Rows.Count > 0)
                            {
                                string dvt_ct = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["dvt"].ToString().Trim();
                                if (dvt_ct.Equals(dvt))
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = dtTon.Rows[0]["ton00"];
                                else if (dvt_ct.Equals(dvt_hai))
                                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = dtTon.Rows[0]["ton00_dvt_hai"];
                            }
                            break;
                        case "2":
                            if (!string.IsNullOrEmpty(ma_vt))
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = InFuncLib.GetTon13(StartupBase.SysObj, ma_kho, ma_vt, ma_vv, dvt);
                            break;
                        case "3":
                            if (dtTon.Rows.Count > 0)
                            {
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = dtTon.Rows[0]["ton00"];
                                StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13_dvt_hai"] = dtTon.Rows[0]["ton00_dvt_hai"];
                            }
                            break;
                    }
                }
                else
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = System.DBNull.Value;
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13_dvt_hai"] = System.DBNull.Value;
                }
            }

            // Accepting the changes keeps the stock columns just written from counting as user
            // edits on the detail rows.
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
        }
        /// <summary>
        /// Returns two entries, dvt and dvt_hai, from the first item master row with this code.
        /// When no row matches, both entries stay null.
        /// </summary>
        public string[] getDVT_dmvt(string ma_vt)
        {
            string[] dvt_dmvt = new string[2];
            string sql = "SELECT * FROM dmvt WHERE ma_vt = @ma_vt";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = (object)ma_vt ?? string.Empty;
            DataTable dttmp = Sql.ExcuteReader(cmd).Tables[0];
            if (dttmp.Rows.Count > 0)
            {
                dvt_dmvt[0] = dttmp.Rows[0]["dvt"].ToString();
                dvt_dmvt[1] = dttmp.Rows[0]["dvt_hai"].ToString();
            }
            return dvt_dmvt;
        }

        /// <summary>
        /// Does the same job as UpdateTonKho with a single batched stock query keyed by the line's
        /// own project ma_vv_i. After that query, each line then makes one CheckTonvv call.
        /// </summary>
        void UpdateTonKho_Old()
        {
            InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);

            if (InvtLib.FuncTon13.Ton.M_QL_LOT_CK == "1") return;

            string lstkho = "";
            string lstvt = "";
            string lstma_vv = "";
            string ma_dvt = "";

            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (ParseInt(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["vt_ton_kho"], 0) == 1)
                {
                    // Each tracked line appends ';' and a value to four parallel lists, so
                    // position n in every list describes the same line. For two lines in warehouse
                    // K the list becomes ";K;K", and the leading separator is removed below to
                    // give "K;K".
                    lstkho = lstkho + ";" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim();
                    lstvt = lstvt + ";" + StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vt"].ToString().Trim();
                    lstma_vv = lstma_vv + ";" + StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_vv_i"].ToString().Trim();
                    ma_dvt = ma_dvt + ";" + StartUpTrans.DsTrans.Tables[1].DefaultView[i]["dvt"].ToString().Trim();
                }
                else
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ton13"] = System.DBNull.Value;
            }

            if (!string.IsNullOrEmpty(lstkho) && !string.IsNullOrEmpty(lstvt))
            {
                lstkho = lstkho.Substring(1);
                lstvt = lstvt.Substring(1);
                lstma_vv = lstma_vv.Substring(1);
                ma_dvt = ma_dvt.Substring(1);

                DataTable dtTon = InFuncLib.GetListTon13(StartupBase.SysObj, lstkho, lstvt, lstma_vv, ma_dvt);
       
                if (dtTon != null)
                    if (dtTon.Rows.Count > 0)
                    {
                        // The key columns of the result are trimmed, and ma_kho is overwritten
                        // with the export warehouse text. This lets the Select below match the
                        // trimmed values taken from the lines.
                        for (int j = 0; j < dtTon.Rows.Count; j++)
                        {
                            string _ma_kho = txtMa_kho_x.Text.Trim();
                            dtTon.Rows[j]["ma_kho"] = _ma_kho;
                            string _ma_vt = dtTon.Rows[j]["ma_vt"].ToString().Trim();
                            dtTon.Rows[j]["ma_vt"] = _ma_vt;
                            string _ma_vv = dtTon.Rows[j]["ma_vv"].ToString().Trim();
                            dtTon.Rows[j]["ma_vv"] = _ma_vv;
                            string _dvt = dtTon.Rows[j]["dvt"].ToString().Trim();
                            dtTon.Rows[j]["dvt"] = _dvt;
                        }
                        dtTon.AcceptChanges();    
                    }
           
                if (dtTon != null)
                    {
                        // This pass covers every line, including the untracked ones cleared to
                        // DBNull above. A line with no matching stock row gets 0.
                        for (int k = 0; k < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; k++)
                        {
                            string _tmp_kho = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim();
                            string _tmp_vt = StartUpTrans.DsTrans.Tables[1].DefaultView[k]["ma_vt"].ToString().Trim();
                            string _tmp_vv = StartUpTrans.DsTrans.Tables[1].DefaultView[k]["ma_vv_i"].ToString().Trim();
                            string _tmp_dvt = StartUpTrans.DsTrans.Tables[1].DefaultView[k]["dvt"].ToString().Trim();

                            // CheckTonvv is called for each line with the header warehouse. If the
                            // first cell of its first row is 0, the project is blanked from the
                            // lookup key, so stock is matched without a project.
                            SqlCommand sqlCmd = new SqlCommand("exec [CheckTonvv] @Ma_kho");
                            sqlCmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = _tmp_kho;
                            DataTable dtCheckTonvv = Sql.ExcuteReader(sqlCmd).Tables[0];


                            if (ParseInt(dtCheckTonvv.Rows[0][0], 0) == 0)
                                _tmp_vv = "";

                            // Only the first matching result row is used for ton13.
                            DataRow[] rows = dtTon.Select("ma_kho = '" + _tmp_kho + "' AND ma_vt = '" + _tmp_vt + "' AND ma_vv = '" + _tmp_vv + "' AND dvt = '" + _tmp_dvt + "'");
                            if (rows.Length != 0)
                            {
                                StartUpTrans.DsTrans.Tables[1].DefaultView[k]["ton13"] = rows[0]["ton13"];
                            }
                            else
                                StartUpTrans.DsTrans.Tables[1].DefaultView[k]["ton13"] = 0;
                        }
                    }
            }

            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
        }

        /// <summary>
        /// The search mode is set before the dialog opens. The Closed handler is attached before
        /// ShowDialog so it runs when the modal dialog closes. Any exception from creating or
        /// showing the dialog is passed to ErrorLog.CatchMessage and is not rethrown.
        /// </summary>
        void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.Search;
                FrmTim f2Tim = new FrmTim(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                f2Tim.Closed += _FrmTim3_Closed;
                f2Tim.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// After a search, the grid's currency-dependent columns are shown or hidden according to
        /// the ma_nt of the header row now loaded.
        /// </summary>
        void _FrmTim3_Closed(object sender, EventArgs e)
        {
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        } 

        #endregion
    }
}

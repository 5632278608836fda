/*
 * Fills and maintains the detail rows of a voucher form and handles its header actions. It
 * refreshes the ton13 stock cells of detail rows, rebuilds the detail table (DsTrans.Tables[1])
 * from a contract chosen in FrmPoctpn3GetHDM, and posts through a stored procedure. It also opens
 * the Apttpb allocation dialog and shows so_ct_pb as underlined blue text blocks. Many methods
 * read and write the shared SmVoucherLib.StartUpTrans.DsTrans, where Tables[0] holds the header
 * (its row iRow or DefaultView[0] is the current voucher), Tables[1] the detail rows and Tables[2]
 * the rows indexed through GrdCtgt. Edits are gated on IsInEditMode, and rebuilding the detail
 * rows ends with the static UpdateTonKho and Sum_ALL so stock and totals follow the new rows.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;

namespace Poctpn3
{
    public partial class FrmPoctpn3 : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Refreshes ton13, and in mode 3 also ton13_dvt_hai, for one detail grid record. Only rows
        /// whose vt_ton_kho converts to 1 get a value; every other row gets DBNull. UpdateTon13
        /// runs first for each such row, and with M_QL_LOT_CK equal to "1" the method stops right
        /// after it, leaving ton13 as that call left it.
        /// </summary>
        void UpdateTonKho(DataRecord rec)
        {
            CellCollection cells = rec.Cells;
            var rowCurrent = rec.DataItem as DataRowView;
            if (JalroTra.Sys.Data.ToInt(rowCurrent["vt_ton_kho"]) == 1)
            {
                InvtLib.FuncTon13.Ton.UpdateTon13(SmVoucherLib.StartUpTrans.Ma_ct, rec, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                // Returning here skips both the two-unit lookups and the plain GetTon13 fallback
                // below.
                if (InvtLib.FuncTon13.Ton.M_QL_LOT_CK == "1") return; // Quan trọng không được sửa
                                                                     //=========================BEGIN Kiểm tra NGHIỆP VỤ 2DVT===============================
                if (JalroTra.Sys.Option.M_TON_KHO13.Equals("1") && JalroTra.Sys.Option.M_2DVT_CK.Equals("1"))
                {
                    // With both options at "1", the two unit codes dvt and dvt_hai come from the
                    // lookup control hosted in the ma_vt cell, read only after SearchInit. Either
                    // code stays empty when the control, its RowResult or the column value is
                    // missing or blank.
                    CellValuePresenter cvp = CellValuePresenter.FromCell(cells["ma_vt"]);
                    var txtMa_vt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(cvp.Editor as JalroTra.ControlHostEditor);
                    string dvt = string.Empty;
                    string dvt_hai = string.Empty;
                    if (txtMa_vt != null)
                    {
                        txtMa_vt.SearchInit();
                        if (txtMa_vt.RowResult != null)
                        {
                            if (txtMa_vt.RowResult["dvt"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_vt.RowResult["dvt"].ToString().Trim()))
                                dvt = txtMa_vt.RowResult["dvt"].ToString().Trim();
                            if (txtMa_vt.RowResult["dvt_hai"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_vt.RowResult["dvt_hai"].ToString().Trim()))
                                dvt_hai = txtMa_vt.RowResult["dvt_hai"].ToString().Trim();
                        }
                    }
                    // Stock for store ma_kho_i, item ma_vt and the row's own ma_vv_i, queried with
                    // both unit codes; modes 1 and 3 read only its first row.
                    DataTable tblTon = (DataTable)InvtLib.InFuncLib.GetTon13_2DVT(JalroTra.StartupBase.SysObj, cells["ma_kho_i"].Value.ToString(), cells["ma_vt"].Value.ToString(), rowCurrent["ma_vv_i"].ToString(), dvt, dvt_hai);

                    // Xác định cách hoạt động 2DVT từ OPTION
                    switch (JalroTra.Sys.Option.M_TON_KHO13_2DVT)
                    {
                        // Mode 1 picks the column matching the row's own dvt. For example, dvt_ct
                        // equal to dvt gives ton00, and dvt_ct equal to dvt_hai gives
                        // ton00_dvt_hai. A unit matching neither, no rows, or an option value with
                        // no case leaves the cells untouched.
                        case "1":
                            if (tblTon.Rows.Count > 0)
                            {
                                string dvt_ct = cells["dvt"].Value.ToString().Trim();
                                if (dvt_ct.Equals(dvt))
                                    cells["ton13"].Value = tblTon.Rows[0]["ton00"];
                                else if (dvt_ct.Equals(dvt_hai))
                                    cells["ton13"].Value = tblTon.Rows[0]["ton00_dvt_hai"];
                            }
                            break;
                        // Mode 2 asks GetTon13 in the row's own unit, and only when both ma_vt and
                        // ma_kho_i are non-empty; otherwise ton13 keeps its previous value.
                        case "2":
                            if (!string.IsNullOrEmpty(cells["ma_vt"].Value.ToString()) && !string.IsNullOrEmpty(cells["ma_kho_i"].Value.ToString()))
                                cells["ton13"].Value = InvtLib.InFuncLib.GetTon13(JalroTra.StartupBase.SysObj, cells["ma_kho_i"].Value.ToString(), cells["ma_vt"].Value.ToString(), rowCurrent["ma_vv_i"].ToString(), cells["dvt"].Value.ToString());
                            break;
                        // Mode 3 fills both columns at once, so both units are shown whatever unit
                        // the row uses.
                        case "3":
                            if (tblTon.Rows.Count > 0)
                            {
                                cells["ton13"].Value = tblTon.Rows[0]["ton00"];
                                cells["ton13_dvt_hai"].Value = tblTon.Rows[0]["ton00_dvt_hai"];
                            }
                            break;
                    }
                }
                else
                {
                    // Without the two-unit options, the single-unit GetTon13 lookup is used under
                    // the same non-empty ma_vt and ma_kho_i rule as mode 2.
                    if (!string.IsNullOrEmpty(cells["ma_vt"].Value.ToString()) && !string.IsNullOrEmpty(cells["ma_kho_i"].Value.ToString()))
                        cells["ton13"].Value = InvtLib.InFuncLib.GetTon13(JalroTra.StartupBase.SysObj, cells["ma_kho_i"].Value.ToString(), cells["ma_vt"].Value.ToString(), rowCurrent["ma_vv_i"].ToString(), cells["dvt"].Value.ToString());
                }
            }
            else cells["ton13"].Value = DBNull.Value;
            // Cập nhật hoặc Cho giá trị rỗng RẤT quan trọng
        }

        /// <summary>
        /// Whole-voucher variant: hands the entire detail table and header table to UpdateTon13 in
        /// one call; btnChonHDM_Click uses it after rebuilding the detail rows.
        /// </summary>
        public static void UpdateTonKho()
        {
            InvtLib.FuncTon13.Ton.UpdateTon13(SmVoucherLib.StartUpTrans.Ma_ct, SmVoucherLib.StartUpTrans.DsTrans.Tables[1], SmVoucherLib.StartUpTrans.DsTrans.Tables[0]);
        }
    
    
        /// <summary>
        /// Looks up ma_vt in dmvt, sending null as DBNull, and returns {dvt, dvt_hai} from the
        /// first matching row. When nothing matches, both elements stay null rather than empty
        /// strings.
        /// </summary>
        public string[] getDVT_dmvt(string ma_vt)
        {
            string[] a = new string[2];
            string sql = "SELECT * FROM dmvt WHERE ma_vt = @ma_vt";
            SqlCommand cmdDmvt = new SqlCommand(sql);
            cmdDmvt.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = (object)ma_vt ?? DBNull.Value;
            var dt = JalroTra.Sql.ExcuteReader(cmdDmvt).Tables[0];
            if (dt.Rows.Count > 0)
            {
                a[0] = dt.Rows[0]["dvt"].ToString();
                a[1] = dt.Rows[0]["dvt_hai"].ToString();
            }
            return a;
        }

        /// <summary>
        /// Selects the whole text on focus so typing replaces the amount instead of appending to
        /// it.
        /// </summary>
        private void txttong_cp_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            txttong_cp_nt.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for the other cost box.
        /// </summary>
        private void txttong_cp_GotFocus(object sender, RoutedEventArgs e)
        {
            txttong_cp.SelectAll();
        }

        /// <summary>
        /// Replaces every detail row with the lines of the contract picked in FrmPoctpn3GetHDM.
        /// Nothing happens outside edit mode or when the dialog closes without isOk. Any exception
        /// goes to ErrorLog.CatchMessage instead of propagating.
        /// </summary>
        private void btnChonHDM_Click(object sender, RoutedEventArgs e)
        {

            if (IsInEditMode.Value)
            {
                try
                {
                    //Tra so hop dong mua hang                     
                    FrmPoctpn3GetHDM frmGetHDM = new FrmPoctpn3GetHDM();
                    if (M_LAN != "V") frmGetHDM.Title = "Select contract";
                    frmGetHDM.ShowDialog();
                    if (frmGetHDM.isOk)
                    {
                        // The count is taken first and row 0 of the view is deleted n times,
                        // because each delete shifts the remaining rows down. AcceptChanges then
                        // removes the deleted rows from the table.
                        int n = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                        //Xoa het
                        for (int i = 0; i < n; i++)
                        {
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Delete(0);
                        }
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        //Them moi
                        string ma_nt_nhap = cbMa_nt.Text.ToUpper();
                        // The contract currency is read from the first row of the contract header
                        // view; dsHdm.Tables[1] holds the lines copied below.
                        string ma_nt_hdm = frmGetHDM.dsHdm.Tables[0].DefaultView[0]["ma_nt"].ToString().ToUpper();
                        for (int i = 0; i < frmGetHDM.dsHdm.Tables[1].DefaultView.Count; i++)
                        {
                            System.Data.DataRow rowHdm = frmGetHDM.dsHdm.Tables[1].DefaultView[i].Row;

                            // Each contract line is copied by column name: it goes into a one-row
                            // clone of the contract table, then is merged into an empty clone of
                            // the detail table with MissingSchemaAction.Ignore, so columns only
                            // the contract has are dropped; the merged values become the new row.
                            System.Data.DataRow rowNhapkho = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();
                            System.Data.DataTable dt1Row = frmGetHDM.dsHdm.Tables[1].Clone();
                            dt1Row.Rows.Add(rowHdm.ItemArray);
                            System.Data.DataTable dt1RowNhapkho = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Clone();
                            dt1RowNhapkho.Merge(dt1Row, true, MissingSchemaAction.Ignore);
                            if (dt1RowNhapkho.Rows.Count > 0)
                            {
                                rowNhapkho.ItemArray = dt1RowNhapkho.Rows[0].ItemArray;
                            }
                            // ton13 is cleared here and refilled for all rows by UpdateTonKho
                            // after the loop.
                            rowNhapkho["ton13"] = DBNull.Value;
                            //Xử lý giá và tiền
                            decimal so_luong = 0;
                            // A so_luong that fails to parse leaves quantity 0, so any amount
                            // computed from it is 0.
                            decimal.TryParse(rowHdm["so_luong"].ToString(), out so_luong);
                            // Prices depend on the voucher currency cbMa_nt versus the contract's.
                            // When the voucher is in the base currency M_ma_nt0, both the foreign
                            // and the base fields take the contract's gia0 and tien0, whichever
                            // currency the contract used.
                            if (ma_nt_nhap.Equals(ma_nt_hdm))
                            {
                                if (ma_nt_nhap.Equals(SmVoucherLib.StartUpTrans.M_ma_nt0))
                                {
                                    rowNhapkho["gia_nt0"] = rowHdm["gia0"];
                                    rowNhapkho["gia0"] = rowHdm["gia0"];
                                    rowNhapkho["tien_nt0"] = rowHdm["tien0"];
                                    rowNhapkho["tien0"] = rowHdm["tien0"];
                                }
                                else
                                {
                                    // Same foreign currency: the foreign price and amount are
                                    // copied, gia0 is gia_nt0 times txtTy_gia rounded to
                                    // M_ROUND_GIA, and tien0 is that rounded gia0 times so_luong.
                                    // For example, 2.5 at rate 23000 with quantity 4 gives gia0
                                    // 57500 and tien0 230000.
                                    rowNhapkho["gia_nt0"] = rowHdm["gia_nt0"];
                                    rowNhapkho["gia0"] = LorlaNor.SysFunc.Round(Convert.ToDecimal(rowHdm["gia_nt0"].ToString()) * txtTy_gia.nValue, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                    rowNhapkho["tien_nt0"] = rowHdm["tien_nt0"];
                                    rowNhapkho["tien0"] = LorlaNor.SysFunc.Round(Convert.ToDecimal(rowNhapkho["gia0"].ToString()) * so_luong, SmVoucherLib.StartUpTrans.M_ROUND_GIA);
                                }
                            }
                            else
                            {
                                if (ma_nt_nhap.Equals(SmVoucherLib.StartUpTrans.M_ma_nt0))
                                {
                                    rowNhapkho["gia_nt0"] = rowHdm["gia0"];
                                    rowNhapkho["gia0"] = rowHdm["gia0"];
                                    rowNhapkho["tien_nt0"] = rowHdm["tien0"];
                                    rowNhapkho["tien0"] = rowHdm["tien0"];
                                }
                                else
                                {
                                    // Different currencies, voucher not in base: the base price is
                                    // kept, gia_nt0 is gia0 divided by the rate and rounded to
                                    // M_ROUND_GIA_NT, and tien_nt0 is gia_nt0 times so_luong
                                    // rounded to M_ROUND_NT. For example, 46000 at rate 23000 with
                                    // quantity 3 gives 2 and 6. A zero rate makes the decimal
                                    // division throw.
                                    rowNhapkho["gia_nt0"] = LorlaNor.SysFunc.Round(Convert.ToDecimal(rowHdm["gia0"]) / txtTy_gia.nValue, SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT);
                                    rowNhapkho["gia0"] = rowHdm["gia0"];
                                    rowNhapkho["tien_nt0"] = LorlaNor.SysFunc.Round(Convert.ToDecimal(rowNhapkho["gia_nt0"]) * so_luong, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                                    rowNhapkho["tien0"] = rowHdm["tien0"];
                                }
                            }
                            //Do hop dong mua hang ko chua he stt_rec nen ta lay tu nhap kho
                            rowNhapkho["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                            //Lam phat sinh STT_REC0
                            int iMaxStt_rec0 = 0;
                            int iMaxStt_rec0_ps = 0;
                            int iMaxStt_rec0_pb = 0;
                            if (GrdCt.Records.Count > 0)
                            {
                                var max = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                            .Where(b => b.Field<string>("stt_rec") == SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
                                            .Max(x => x.Field<string>("stt_rec0"));
                                if (max != null) int.TryParse(max.ToString(), out iMaxStt_rec0_ps);
                            }
                            if (GrdCtgt.Records.Count > 0)
                            {
                                var max = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                                            .Where(b => b.Field<string>("stt_rec") == SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
                                            .Max(x => x.Field<string>("stt_rec0"));
                                if (max != null) int.TryParse(max.ToString(), out iMaxStt_rec0_pb);
                                
                            }
                            iMaxStt_rec0 = iMaxStt_rec0_ps >= iMaxStt_rec0_pb ? iMaxStt_rec0_ps : iMaxStt_rec0_pb;
                            iMaxStt_rec0++;
                            // stt_rec0 is the line's 1-based position in the contract, formatted
                            // with the system variable M_FORMAT_stt_rec0, so the first contract
                            // line gets that format applied to 1.
                            rowNhapkho["stt_rec0"] = string.Format(JalroTra.StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), i + 1);
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(rowNhapkho);
                        }
                        // Stock and totals are refreshed once after all rows are added, then focus
                        // returns to the detail grid.
                        UpdateTonKho();
                        Sum_ALL();
                        GrdCt.Focus();
                    }
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                }

            }

        }

        /// <summary>
        /// [ThreadStatic] gives each thread its own copy, so Post sends the value assigned on the
        /// thread it runs on; on any thread where it was never assigned, the value is null.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        void Post()
        {
           SmVoucherLib.VoucherAction.Posting();
            string storeName = "exec [dbo].{0} @stt_rec";
            if (SmVoucherLib.StartUpTrans.Post_store != null && SmVoucherLib.StartUpTrans.Post_store.Length > 2)
                storeName = string.Format(storeName, SmVoucherLib.StartUpTrans.Post_store[2]);
            else
                storeName = string.Format(storeName, "[Poctpn3-Post]");
            SqlCommand cmd = new SqlCommand(storeName);
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = postStt_rec;
           JalroTra.Sql.ExcuteNonQuery(cmd);
           SmVoucherLib.VoucherAction.Posted();
        }

        /// <summary>
        /// Toggles GrdInfoCP: Collapsed becomes Visible, while both Visible and Hidden become
        /// Collapsed.
        /// </summary>
        private void btnDetailInfo_Click(object sender, RoutedEventArgs e)
        {
            switch (GrdInfoCP.Visibility)
            {
                case Visibility.Collapsed: { GrdInfoCP.Visibility = Visibility.Visible; break; }
                default: { GrdInfoCP.Visibility = Visibility.Collapsed; break; }
            }
        }

        /// <summary>
        /// When focus leaves the code box, the header's ten_kh_cp and ten_kh_cp2 get the found
        /// row's ten_kh and ten_kh2, or are blanked when the lookup found nothing, so the names
        /// never outlive a cleared or unknown code.
        /// </summary>
        private void txtMa_kh_i_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            if (txtMa_kh_i.RowResult == null)
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = "";
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = "";
            }
            else
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = txtMa_kh_i.RowResult["ten_kh"].ToString().Trim();
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = txtMa_kh_i.RowResult["ten_kh2"].ToString().Trim();
            }
        }

        /// <summary>
        /// When the tab at index 1 is chosen, the first GrdCp record is activated at Background
        /// priority, so this runs after the selection change has been processed. An empty grid is
        /// left alone.
        /// </summary>
        private void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabInfo.SelectedIndex == 1)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (GrdCp.Records != null && GrdCp.Records.Count != 0)
                        GrdCp.Records[0].IsActive = true;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Outside edit mode, keys pass through untouched. Ctrl+Up and Ctrl+Down with Ctrl as the
        /// only modifier move the active detail record. e.Handled is not set, so the grid still
        /// receives the key.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.Up:
                    {
                        if (Keyboard.Modifiers == (ModifierKeys.Control))
                            MoveUp((DataRecord)GrdCt.ActiveRecord);
                        break;
                    }
                case Key.Down:
                    {
                        if (Keyboard.Modifiers == (ModifierKeys.Control))
                            MoveDown((DataRecord)GrdCt.ActiveRecord);
                        break;
                    }
            }

        }

        private void GrdCt_PreviewEditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
        }

        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var tb = sender as TextBlock;

            // The setting holds the Vietnamese and English tooltips separated by ';'. Without
            // a second part, the Vietnamese one is shown.
            var tooltips = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            // English mode takes the second part. For example, "A;B" gives B when M_LAN is not
            // "V", while a setting without ';' gives the whole string in either language.
            tb.ToolTip = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") || tooltips.Length < 2 ? tooltips[0] : tooltips[1];
        }

        /// <summary>
        /// Shows what getInfoMST returns for the tax code in txtMaSoThue. The mouse position is
        /// captured before anything else and passed to FrmMstInfo. A blank code does nothing, and a
        /// null result shows message 1835 instead.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pos = LorlaNor.SysFunc.GetMousePosition();
            if (string.IsNullOrEmpty(txtMaSoThue.Text.Trim())) return;

            var dt = LorlaNor.SysFunc.getInfoMST(txtMaSoThue.Text.Trim());
            if (dt != null)
            {
                var frmMST = new LorlaNor.SM.SMFormMstInfo.FrmMstInfo(pos, txtMaSoThue.Text.Trim(), dt);
                frmMST.ShowDialog();
            }
            else
                JalroTra.ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + txtMaSoThue.Text.Trim() + "]", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// For loai_vt "81", sets the quantity and every price and amount pair of the record's
        /// DataRowView to zero. "71", any value IsLoai7181 rejects, and a null record or data item
        /// change nothing.
        /// </summary>
        void SetEmptyByLoaivt(string loai_vt, DataRecord rec)
        {
            if (!StartUp.IsLoai7181(loai_vt)) return;
            if (rec is null || rec.DataItem is null) return;
            var cells = rec.Cells;
            var rowCurrent = rec.DataItem as DataRowView;
            switch (loai_vt)
            {
                case "71":
                    break;

                case "81":
                    rowCurrent["so_luong"] = decimal.Zero;
                    // The chained assignment writes the same 0 to both columns of each foreign and
                    // base pair.
                    rowCurrent["gia_nt"] = rowCurrent["gia"] = 0;
                    rowCurrent["tien_nt0"] = rowCurrent["tien0"] = 0;
                    rowCurrent["tien_nt"] = rowCurrent["tien"] = 0;
                    rowCurrent["cp_nt"] = rowCurrent["cp"] = 0;
                    break;
            }
        }

        /// <summary>
        /// Trims input and re-pads it with as many leading and trailing spaces as the sample
        /// chuandata has, so a typed value takes the layout of a value read from the database. For
        /// example, "12" with sample "  45 " gives "  12 ". An empty or all-space sample leaves
        /// input just trimmed.
        /// </summary>
        private string format_Data(string input, string chuandata)
        {
            char[] charsToTrim = { ' ' };
            input = input.Trim();
            if (chuandata.Trim().Length != 0)
            {
                int n_start = chuandata.Length - chuandata.TrimStart(charsToTrim).Length;//số khoảng trắng trước
                int n_end = chuandata.Length - chuandata.TrimEnd(charsToTrim).Length;//số khoảng trắng sau
                input = input.PadLeft(n_start + input.Length);
                input = input.PadRight(n_end + input.Length);
            }

            return input;
        }
        /// <summary>
        /// Opens the Apttpb allocation dialog for the active GrdCtgt row, but only on a voucher
        /// that is not in edit mode and only with a row selected; otherwise it shows message 810 or
        /// 815.
        /// </summary>
        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
            {
                JalroTra.ExMessageBox.Show(810, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // chọn dòng trong lưới để biết mã hóa đơn
                if ((GrdCtgt.ActiveRecord as DataRecord) == null)
                {
                    JalroTra.ExMessageBox.Show(815, "Phải chọn hóa đơn trước khi phân bổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                else
                {
                    // lấy loại tiền để phân bổ
                    SqlCommand sqlCommand;
                    // All six procedure names are handed to Apttpb.StartUp before its view is
                    // created; only Procedure[0] is run here.
                    string[] Procedure = "Apttpb;ApttpbModify;ApttpbF3;ApttpbF8;ApttpbAuto;ApttpbDel".Split(';');                    
                    Apttpb.StartUp.Procedure = Procedure;
                    // The dates are the limits of SQL Server smalldatetime and are sent as
                    // yyyyMMdd strings; Ma_kh, Tk and Ma_dvcs get fixed "%" values, and only
                    // @Ma_nt comes from the voucher.
                    DateTime ngaydau = new DateTime(1900, 01, 01);
                    DateTime ngaycuoi = new DateTime(2079, 06, 06);

                    // Header values come from row iRow of Tables[0], the same row that GetPhValue
                    // reads.
                    string M_MA_DVCS = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_dvcs"].ToString();
                    string M_MA_NT_PHIEU = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"].ToString();
                    string M_MA_CT = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_ct"].ToString();
                    string p_stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString().Trim();
      

                    string sSoctPb = lblSo_ct_pb.Text;
      

                    sqlCommand = new SqlCommand(Procedure[0]);
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlCommand.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.VarChar).Value = ngaydau.ToString("yyyyMMdd");
                    sqlCommand.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.VarChar).Value = ngaycuoi.ToString("yyyyMMdd");
                    sqlCommand.Parameters.Add("@Ma_kh", System.Data.SqlDbType.VarChar).Value = "%";
                    sqlCommand.Parameters.Add("@Tk", System.Data.SqlDbType.VarChar).Value = "%";
                    sqlCommand.Parameters.Add("@Tk_tt", System.Data.SqlDbType.VarChar).Value = "";
                    sqlCommand.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = "%";
                    sqlCommand.Parameters.Add("@Stt_rec", System.Data.SqlDbType.VarChar).Value = "";
                    sqlCommand.Parameters.Add("@Ma_nt", System.Data.SqlDbType.VarChar).Value = M_MA_NT_PHIEU.Trim();


                    DataSet ds = JalroTra.Sql.ExcuteReader(sqlCommand);

                    // The label's comma-separated numbers are re-padded to the layout of the first
                    // so_ct the query returned. With no rows, they stay as split and untrimmed. An
                    // empty label yields one empty entry.
                    List<string> so_ct_pb = sSoctPb.Split(',').ToList();
                    int count_so_ct_pb = so_ct_pb.Count;

                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < count_so_ct_pb; i++)
                            so_ct_pb[i] = format_Data(so_ct_pb[i], ds.Tables[0].Rows[0]["so_ct"].ToString());
                    }
                       

                    Apttpb.ApttpbView ApttpbF8 = new Apttpb.ApttpbView();
                    Apttpb.StartUp.CmdQuery = sqlCommand;

                    ApttpbF8.Ma_ct_hd = M_MA_CT.Replace(" ", "");
                    ApttpbF8.Arr_so_ct_hd = so_ct_pb; 
                    ApttpbF8.Ma_dvcs_hd = M_MA_DVCS;
                    ApttpbF8.Stt_rec_hd = p_stt_rec;


                    string sStt_rec0 = "";
                    if (GrdCtgt.ActiveRecord == null)//Them moi bang cac luc
                    {
                        sStt_rec0 = ApttpbF8.Stt_rec0 = "notRecordActive";
                    }
                    else
                    {


                        // The key is padded like the first stt_rec0 of ds.Tables[1]. With
                        // ChkGopCTTT30 checked, it comes from the first Tables[2] row sharing the
                        // active row's stt_rec and so_ct0. Otherwise it comes from the Tables[2]
                        // view row at the active record's index. No rows in ds.Tables[1] gives an
                        // empty key.
                        if (((DataView)GrdCtgt.DataSource).Count >= 1)
                        {
                            if (ds.Tables[1].Rows.Count == 0)
                                sStt_rec0 = "";
                            else
                            {
                                if (ChkGopCTTT30.IsChecked == true)
                                {
                                    DataRowView activeRow = (DataRowView)(GrdCtgt.ActiveRecord as DataRecord).DataItem;
                                    string filter = "stt_rec = '" + activeRow.Row["stt_rec"].ToString() + "' AND so_ct0 = '" + activeRow.Row["so_ct0"].ToString() + "'";
                                    DataRow[] results = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].Select(filter);

                                    sStt_rec0 = format_Data(results.ToList()[0]["stt_rec0"].ToString(), ds.Tables[1].Rows[0]["stt_rec0"].ToString());
                                }
                                else
                                {
                                    sStt_rec0 = format_Data(SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView[GrdCtgt.ActiveRecord.Index]["stt_rec0"].ToString(), ds.Tables[1].Rows[0]["stt_rec0"].ToString());
                                }
                            }

                                    
                            // A key made only of spaces counts as empty and is sent to Apttpb as
                            // "".
                            if (sStt_rec0.Replace(" ", "") == "")
                                sStt_rec0 = ApttpbF8.Stt_rec0 = "";
                            else
                            {
                                ApttpbF8.Stt_rec0 = sStt_rec0;
                            }
                                    
                        }
                        else
                        {
                            // When the GrdCtgt view has no rows, the key is the third field of the
                            // active row's ItemArray, and Apttpb gets an empty Stt_rec0.
                            sStt_rec0 = ((DataRowView)(GrdCtgt.ActiveRecord as DataRecord).DataItem).Row.ItemArray[2].ToString();
                            ApttpbF8.Stt_rec0 = "";

                        }
                    }
                    ApttpbF8.ShowInTaskbar = false;
                    ApttpbF8.Title = M_LAN.Equals("V") ? "Phan bo tien da tra cho cac hoa don" : "Allocation of payment for bills";
                    ApttpbF8.SetSource(ds.Tables[0], ds.Tables[1]);
                    ApttpbF8.ShowDialog();

                    // After the dialog closes, so_ct_pb is re-read at Background priority from the
                    // table named by DmctInfo m_ctgtdbf. The query matches stt_rec and the key
                    // with its spaces removed against the trimmed stt_rec0. No row gives an empty
                    // label.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SqlCommand cmd = new SqlCommand("SELECT so_ct_pb FROM " + SmVoucherLib.StartUpTrans.DmctInfo["m_ctgtdbf"].ToString() + " WHERE stt_rec = @Stt_rec AND RTRIM(LTRIM(stt_rec0)) = @stt_rec0");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = p_stt_rec;
                        cmd.Parameters.Add("@stt_rec0", SqlDbType.VarChar, 50).Value = sStt_rec0.Replace(" ", "");
                        DataSet dsPb = JalroTra.Sql.ExcuteReader(cmd);
                        if (dsPb != null && dsPb.Tables.Count > 0 && dsPb.Tables[0].Rows.Count > 0)
                            lblSo_ct_pb.Text = dsPb.Tables[0].Rows[0][0].ToString();
                        else
                            lblSo_ct_pb.Text = "";

                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Rebuilds pnlSo_ct_pb from the comma-separated numbers in the text box and resets tblpb
        /// so TablePB queries again on next use. The clearing happens on every change. The text
        /// blocks are built, and the text box hidden, only when DrillDownType is "1".
        /// </summary>
        private void lblSo_ct_pb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Drill down số phiếu chi
            if (pnlSo_ct_pb == null) return; // Chương trình chưa tải xong
            pnlSo_ct_pb.Children.Clear();
            tblpb = null;

            if (LorlaNor.BrowseHelper.DrillDownType != "1") return;

            var txt = sender as TextBox;
            lblSo_ct_pb.Visibility = Visibility.Hidden;

            if (txt.Text.Trim() == "") return;
            var arr = txt.Text.Trim().Split(',');
            for (int i = 0; i < arr.Length; i++)
            {
                var ct = arr[i].Trim();

                if (ct == "")
                {

                    continue;

                }
                else
                {
                    // Every piece except the last gets a trailing comma. For example, "A, ,B"
                    // shows "A," and "B", and "A,B," shows "A," and "B,", since blank pieces are
                    // skipped but still count for position.
                    if (i < arr.Length - 1) ct += ",";
                    var colabel = new TextBlock();
                    colabel.Text = ct;
                    colabel.Foreground = System.Windows.Media.Brushes.Blue;
                    colabel.Margin = new Thickness(0, 0, 5, 0);
                    colabel.Cursor = Cursors.Hand;
                    colabel.TextDecorations = TextDecorations.Underline;
                    pnlSo_ct_pb.Children.Add(colabel);
                }
            }

        }

        /// <summary>
        /// Header table of the shared voucher dataset, fetched again on each access.
        /// </summary>
        private DataTable PhData
        {
            get { return SmVoucherLib.StartUpTrans.DsTrans.Tables[0]; }
        }

        public SysLib.SysObject SysObj
        {
            get { return JalroTra.StartupBase.SysObj; }
        }

        /// <summary>
        /// Reads and writes stt_rec of header row iRow through the fallback accessors below.
        /// </summary>
        public string Stt_rec
        {
            get { return GetPhValue("stt_rec").ToString(); }
            set { SetPhValue("stt_rec", value); }
        }

        /// <summary>
        /// Returns column columnName of header row iRow. If that throws, for example when iRow is
        /// out of range, it returns "" for string columns, today's date for DateTime columns and
        /// null for others. A column name absent from the table throws again inside the catch
        /// block.
        /// </summary>
        public object GetPhValue(string columnName)
        {
            try
            {
                return PhData.Rows[iRow][columnName];
            }
            catch (Exception)
            {
                Type dataType = PhData.Columns[columnName].DataType;
                if (dataType.Equals(typeof(string))) return "";
                if (dataType.Equals(typeof(DateTime))) return DateTime.Now.Date;
                return null;
            }
        }

        /// <summary>
        /// Writes value into header row iRow. Any exception, such as a bad row index, a missing
        /// column or a value the column rejects, is discarded, and the table stays unchanged.
        /// </summary>
        public void SetPhValue(string columnName, object value)
        {
            try
            {
                PhData.Rows[iRow][columnName] = value;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Caches the cttt30 rows whose stt_rec_tt points at a cttt30 row with stt_rec_pn equal to
        /// this voucher's Stt_rec. The result stays in tblpb until lblSo_ct_pb_TextChanged sets it
        /// back to null.
        /// </summary>
        private DataTable TablePB
        {
            get
            {
                if (tblpb != null) return tblpb;
                else
                {
                    string sql = "SELECT a.stt_rec, a.ma_ct, a.so_ct, a.so_ct0 FROM cttt30 a JOIN cttt30 b ON a.stt_rec_tt = b.stt_rec WHERE b.stt_rec_pn = @stt_rec_pn";
                    SqlCommand cmdPb = new SqlCommand(sql);
                    cmdPb.Parameters.Add("@stt_rec_pn", SqlDbType.VarChar).Value = (object)Stt_rec ?? DBNull.Value;
                    tblpb = JalroTra.Sql.ExcuteReader(cmdPb).Tables[0];
                    return tblpb;
                }
            }
        }

    }

}

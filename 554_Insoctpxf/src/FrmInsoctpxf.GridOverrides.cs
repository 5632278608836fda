/*
 * Handles the invoice-side actions of the voucher form. These include refreshing header customer
 * data from the database, entering a separate tax-invoice customer, looking up a tax code, and
 * managing attachments. It also covers bulk delete and copy of grid lines, filling a line when its
 * item code changes, and pasting lines from the clipboard. Almost every method reads and writes
 * the single header row at StartUpTrans.DsTrans.Tables[0].DefaultView[0]. Pasting runs in order:
 * OnPrepairPasteValuesIn validates the codes and preloads catalog rows into dsdm. OnPastingLine
 * then reads those cached rows for each line, and OnCompletedPasteValuesIn clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using JalroTra;
using static JalroTra.Sys;
using Smdmdoc;
using LorlaNor;
using LorlaNor.SM.SMFormMstInfo;
using SmVoucherLib;
using FA11Einvoice;
using JalroTra.ControlLib;
using System.Windows.Input;
using System.Windows.Threading;

namespace Insoctpxf
{
    public partial class FrmInsoctpxf : FormTrans
    {
        #region ButtonToggle
        /// <summary>
        /// Works only outside edit mode. It reloads the customer name, address, tax code and
        /// e-invoice e-mail from v_ph86 for the current stt_rec, reapplies the sua_kh_thue state
        /// and redisplays VAT info. It then runs PostVATFromCust; that procedure still runs when
        /// v_ph86 returns no row, and the header fields then keep their old values.
        /// </summary>
        private void btnCap_nhat_Click(object sender, RoutedEventArgs e)
        {
            if(IsInEditMode.Value) return;
            DataRowView M_ROW = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string sql = "SELECT * FROM v_ph86 WHERE stt_rec = @stt_rec";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = M_ROW["stt_rec"].ToString().Trim();
            DataSet ds_ma_tt = Sql.ExcuteReader(cmd);
            
            // update moi nhat
            if (ds_ma_tt.Tables[0].Rows.Count > 0)
            {
                DataRowView row = ds_ma_tt.Tables[0].DefaultView[0];
                // Each chained assignment writes the catalog value into two header columns at once
                // (ten_kh and ten_kh_dmkh here); ten_kh2 is the only field copied to a single
                // column.
                M_ROW["ten_kh_dmkh"] = M_ROW["ten_kh"] = row["ten_kh_dmkh"];
                M_ROW["ten_kh2"] = row["ten_kh2_dmkh"];
                M_ROW["dia_chi_ph"] = M_ROW["dia_chi_dmkh"] = row["dia_chi_dmkh"];
                M_ROW["ma_so_thue_ph"] = M_ROW["ma_so_thue_dmkh"] = row["ma_so_thue_dmkh"];
                M_ROW["e_mail_hddt_ph"] = M_ROW["e_mail_hddt_dmkh"] = row["e_mail_hddt_dmkh"];
            }
            // end
            if(M_ROW["sua_kh_thue"].ToString().Trim() == "1")
                txtsua_kh_thue_Checked(null,null);
            else
                txtsua_kh_thue_Unchecked(null, null);
            
            DisplayVATInfoInPh(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
            // The procedure receives only the voucher code and stt_rec, so the values just changed
            // in M_ROW are not passed to it; they exist only in memory at this point.
            sql = "EXEC PostVATFromCust @Ma_ct, @Stt_rec";            
            cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = M_ROW["stt_rec"];
            Sql.ExcuteNonQuery(cmd);
        }        

        

        #endregion
        /// <summary>
        /// Runs InsertCustInvFromVchr for the current voucher code and header stt_rec and reads no
        /// result.
        /// </summary>
        private void InsertCustInvFromVchr()
        {
            DataRowView M_ROW = StartUpTrans.DsTrans.Tables[0].DefaultView[0];            
            string sql = "EXEC [dbo].[InsertCustInvFromVchr] @Ma_ct, @Stt_rec";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = M_ROW["stt_rec"];
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Returns true when the ph86 row for the current stt_rec has a nonzero tinh_trang_hddt;
        /// NULL counts as 0 through isnull, and a missing row also gives false.
        /// </summary>
        private static bool DaPhHddt()
        {
            DataRowView M_ROW = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            SqlCommand cmd = new SqlCommand("SELECT 1 FROM ph86 WHERE stt_rec = @stt_rec AND isnull(tinh_trang_hddt,0) != 0");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = M_ROW["stt_rec"].ToString();
            int row = Sql.ExcuteReader(cmd).Tables[0].Rows.Count;
            return row > 0;
        }
        #region BUTTON_KH_THUE,TON_KHO,SEARCHING,...
        /// <summary>
        /// Works only in edit mode and while DaPhHddt is false. After the FrmKHInfo dialog returns
        /// true, it sets the sua_kh_thue flag to 1 and shows the header row's tax-customer fields
        /// in the four text boxes, whatever the row holds at that moment.
        /// </summary>
        private void btnKH_Thue_Click(object sender, RoutedEventArgs e)
        {
            if(!IsInEditMode.Value || DaPhHddt()) return;
            DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            FrmKHInfo frm = new FrmKHInfo { ShowMode = 1};
            if (frm.ShowDialog() == true)
            {
                row["sua_kh_thue"] = 1;
                txtTen_kh_gc.Text = row["ten_kh_thue"].ToString().Trim();
                txtDia_chi_gc.Text = row["dia_chi"].ToString().Trim();
                txtMa_so_thue_gc.Text = row["ma_so_thue"].ToString().Trim();
                txtemail_hddt_gc.Text = row["e_mail_hddt"].ToString().Trim();                
            }
        }
        

        /// <summary>
        /// Syncs the four tax-customer text boxes with the header row: they show the row's values
        /// when sua_kh_thue is "1" (the integer 1 set by btnKH_Thue_Click also prints as "1") and
        /// are emptied otherwise.
        /// </summary>
        private void reload_infoKhThue()
        {
            DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // neu cho sửa k thue 1:true thi reload khoi load
            if(row["sua_kh_thue"].ToString().Trim().Equals("1"))
            {
                txtTen_kh_gc.Text = row["ten_kh_thue"].ToString().Trim();
                txtDia_chi_gc.Text = row["dia_chi"].ToString().Trim();
                txtMa_so_thue_gc.Text = row["ma_so_thue"].ToString().Trim();
                txtemail_hddt_gc.Text = row["e_mail_hddt"].ToString().Trim();
            }else{
                txtTen_kh_gc.Text = string.Empty;
                txtDia_chi_gc.Text = string.Empty;
                txtMa_so_thue_gc.Text = string.Empty;
                txtemail_hddt_gc.Text = string.Empty;
            }
        }

        /// <summary>
        /// M_TOOLTIP_CHECK_MST holds ';'-separated texts. The first part is used when M_LAN is "V"
        /// or there is no second part, otherwise the second part; for example "A;B" with M_LAN "E"
        /// gives "B", and "A" alone always gives "A".
        /// </summary>
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var tb = sender as TextBlock;
            string[] resx = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            tb.ToolTip = StartUpTrans.M_LAN.Equals("V") || resx.Length < 2 ? resx[0] : resx[1];
        }

        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {            
            // The mouse position is taken before any other step so FrmMstInfo can be placed at the
            // click point.
            Point loc = SysFunc.GetMousePosition();            
            if(string.IsNullOrEmpty(txtma_so_thue.Text.Trim())) return;
            // A null table means the tax code was not found, which shows message 1835 with the
            // code; an empty code does nothing at all.
            DataTable dtMST = SysFunc.getInfoMST(txtma_so_thue.Text.Trim());
            if (dtMST != null)
            {
                FrmMstInfo frm = new FrmMstInfo(loc, txtma_so_thue.Text.Trim(), dtMST);
                ((Form)frm).ShowDialog();
            }
            else
            {
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + txtma_so_thue.Text.Trim() + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion
        #region //trim dl vao banh cell ct
        /// <summary>
        /// Acts only for item types that StartUp.IsLoai7181 accepts. Type "71" leaves the line
        /// unchanged; type "81" zeroes quantity, prices, amounts and tax and clears the line tax
        /// code, account and rate. Any other accepted type falls through the switch unchanged.
        /// </summary>
        private void SetEmptyByLoaivt(string loai_vt, DataRecord rec)
        {
            if (!StartUp.IsLoai7181(loai_vt)) return;
            if (rec == null || rec.DataItem == null) return;
            CellCollection cells = rec.Cells;
            DataRowView row = rec.DataItem as DataRowView;
            switch (loai_vt)
            {
                case "71":
                    break;
                case "81": //thue notax part
                    row["so_luong"] = 0;
                    // Foreign-currency and base-currency columns are zeroed in pairs so the two
                    // never disagree on this line.
                    row["gia_nt"] = row["gia"] = 0;
                    row["tien_nt"] = row["tien"] = 0;
                    row["thue_nt"] = row["thue"] = 0;
                    row["ma_thue_i"] = "";
                    row["tk_thue_i"] = "";
                    row["thue_suati"] = 0;
                    break;
            }
        }
        #endregion
        #region // POPUP DOC_ID
        private void txtghi_chu_hddt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Background priority defers the focus move until the current focus change has been
            // processed, so focus ends on the Save button rather than on the control the user
            // moved to.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }
        #endregion
        /// <summary>
        /// Doc.GetFiles returning null leaves the header untouched. Otherwise the new ids and file
        /// names are appended to doc_ids and doc_files through Doc.Concat, so the two lists grow
        /// side by side.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            var m_row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string tkname = m_row["stt_rec"].ToString();
            Doc res = Doc.GetFiles(tkname, StartUpTrans.Ma_ct);
            if (res == null) return;
            string dids = m_row["doc_ids"].ToString().Trim();
            string names = m_row["doc_files"].ToString().Trim();
            dids = Doc.Concat(dids, res.Doc_Ids);
            names = Doc.Concat(names, res.Doc_FileNames);
            m_row["doc_ids"] = dids;
            m_row["doc_files"] = names;
        }
        #region //-------------- Multi-Column Action -------------------
        /// <summary>
        /// Works only in edit mode and for non-e-invoice vouchers with at least one selected
        /// record. The active column is ma_vt, or ma_ms for GrdCtgt; only "DEL" and "COPY" do
        /// anything, and any other action is ignored.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null) return;
            if (!IsInEditMode.Value || IsEInvoice) return;
            DataRecord[] reccords = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (reccords.Length == 0) return;
            string activecolumn = "ma_vt";
            if (grd.Name == "GrdCtgt") activecolumn = "ma_ms";
            switch (action)
            {
                case "DEL":
                    DelMultiRecord(reccords, grd as DataGridView, activecolumn);
                    break;
                case "COPY":
                    CopyMultiRecord(reccords, grd as DataGridView, activecolumn);
                    break;
            }
        }

        /// <summary>
        /// Asks for confirmation with No as the default, then discards any pending cell edit and
        /// removes each selected row from the grid's underlying table. It recalculates totals and
        /// reactivates the line at the previous index, clamped to the end; for example, deleting
        /// two of five rows with index 4 active leaves three rows and activates index 2.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0) return;
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            DataRecord current = grd.ActiveRecord as DataRecord;
            if (current == null) current = reccords[0];
            int pos = current.Index;

            DataView view = grd.DataSource as DataView;
            DataTable table = view.Table;
            foreach (DataRecord rec in reccords)            
            table.Rows.Remove((rec.DataItem as DataRowView).Row);
            // AcceptChanges commits every pending change in the whole table, not just the
            // removals, so other edited rows also lose their Modified state.
            table.AcceptChanges();
            UpdateTotal();
            if (grd.Records.Count == 0) return;
            if (pos >= grd.Records.Count) pos = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[pos];
        }

        /// <summary>
        /// Copies through CopyRecord, then recalculates totals because the new lines change the
        /// sums.
        /// </summary>
        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            UpdateTotal();
        }
        #endregion

        #region Event Handler of DataGrid

        /// <summary>
        /// Does nothing unless the autocomplete resolved a catalog row.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            if (txt.RowResult == null) return;
            OnMa_vt_Changed(cell, txt.RowResult);
        }


        /// <summary>
        /// Copies item catalog data into the line. It strips line breaks from sua_ten_vt, sets the
        /// default warehouse (cleared for list7181 types) and applies the tax code per line or on
        /// the header. It then lets the warehouse account override tk_vt, fills ma_td4_i when
        /// available and finally refreshes stock.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            CellCollection cells = cell.Record.Cells;
            string loai_vt = vt["loai_vt"].ToString().Trim();
            string iLane = vt["sua_ten_vt"].ToString().Trim();
            // One pass of both Replace calls removes every CR and LF, so the loop ends on its
            // second check; for example "1\r\n" becomes "1".
            while (true)
            {
                int pos1 = iLane.IndexOf("\n");
                int pos2 = iLane.IndexOf("\r");
                if (pos1 == -1 && pos2 == -1) break;
                iLane = iLane.Replace( "\n", "");
                iLane = iLane.Replace("\r", "");
            }
            
            cells["sua_ten_vt"].Value = iLane;                        
            cells["loai_vt"].Value =loai_vt;
            cells["ten_vt"].Value = vt["ten_vt"];
            cells["ten_vt2"].Value = vt["ten_vt2"];
            cells["dvt"].Value = vt["dvt"];
            cells["tk_vt"].Value = vt["tk_vt"];
            (cell.Record.DataItem as DataRowView)["vt_ton_kho"] = vt["vt_ton_kho"];
            cells["gia_ton"].Value = vt["gia_ton"];
            DataRowView r1 = cell.Record.DataItem as DataRowView;
            r1["sua_tk_vt"] = vt["sua_tk_vt"];
            r1["vt_ton_kho"] = vt["vt_ton_kho"];

            // The previous line tax code is kept so the tax lookup below runs only when the item
            // brings a different code.
            string oldTaxItem = cells["ma_thue_i"].Value.ToString().Trim();
            

            if (vt["ma_kho_def"].ToString().Trim() != "")
                cells["ma_kho_i"].Value = vt["ma_kho_def"];
            // For item types in list7181 the warehouse is cleared even if the catalog just
            // supplied a default.
            if (StartUp.list7181.Any(x => x == loai_vt))
                cell.Record.Cells["ma_kho_i"].Value = "";
            SetEmptyByLoaivt(loai_vt, cell.Record);
            
            if (vt["ma_thue"].ToString().Trim() != "")
            {
                // When M_MUTI_TAX_HDDT is "1", tax is kept per line: the cell's autocomplete is
                // re-searched to fetch tax account, rate and account type, and line tax is
                // recalculated. If the cell has no presenter, that lookup is skipped. Otherwise
                // the item's code goes to the header tax box and its lost-focus handler applies
                // it.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    cells["ma_thue_i"].Value = vt["ma_thue"];
                    if (oldTaxItem != cells["ma_thue_i"].Value.ToString().Trim())
                    {
                        CellValuePresenter cell1 = CellValuePresenter.FromCell(cells["ma_thue_i"]);
                        var txt = cell1 == null ? null : ControlFunction.GetAutoCompleteControl((cell1.Editor as ControlHostEditor));
                        if (txt != null)
                        {
                            txt.SearchInit();
                            if (txt.RowResult != null)
                            {
                                cells["tk_thue_i"].Value = txt.RowResult["tk_thue_co"].ToString().Trim();
                                cells["thue_suati"].Value = txt.RowResult["thue_suat"];
                                cells["loai_tk_thue"].Value = txt.RowResult["loai_tk_co"];
                                UpdateTienThue(cell.Record);
                            }
                        }
                    }
                }else{
                    txtMa_thue.Text = vt["ma_thue"].ToString();
                    txtMa_thue.SearchInit();                    
                    txtMa_thue_PreviewLostFocus(null, null);
                }
            }
            cells["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];
            cells["chi_co_ts_nay"].Value = vt["chi_co_ts_nay"];

            
            // These hold the item's two catalog units; CanPaste accepts a pasted dvt only if it
            // equals one of them.
            cells["dmvt_dvt"].Value = vt["dvt"];
            cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];

            CellValuePresenter cell2 = CellValuePresenter.FromCell(cells["ma_kho_i"]);
            if (cell2 != null)
            {
                var txt2 = ControlFunction.GetAutoCompleteControl((cell2.Editor as ControlHostEditor));
                if (txt2 != null)
                {                
                    txt2.SearchInit();
                    if (txt2.RowResult != null)
                    {
                        // A warehouse with a non-empty tk_dl overrides the tk_vt just copied from
                        // the item catalog.
                        if (txt2.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txt2.RowResult["tk_dl"].ToString().Trim()))
                        {
                            cells["tk_vt"].Value = txt2.RowResult["tk_dl"];
                        }
                    }
                    CheckDmfixDmkho(txt2);
                }
            }


            // The IsReadOnly binding of tk_vt is refreshed because sua_tk_vt, which the binding
            // may depend on, was just changed.
            CellValuePresenter cell1ori = CellValuePresenter.FromCell(cells["tk_vt"]);
            ControlFunction.RefreshSingleBinding(cell1ori, AutoCompleteTextBox.IsReadOnlyProperty);


            var Flds = cell.DataPresenter.FieldLayouts[0].Fields;
            // Only update when the matching fields exist
            if (Flds.Any(x => x.Name == "ma_vv_i") && Flds.Any(x => x.Name == "ma_td4_i"))
            {
                string s = SmVoucherLib.StartUpTrans.get_matd4(SmVoucherLib.StartUpTrans.Ma_ct, cells["ma_vt"].Value.ToString().Trim(), cells["ma_vv_i"].Value.ToString().Trim());
                // get_matd4 returns the text "FALSE" when there is no value, and ma_td4_i is then
                // left as it is.
                if (!s.Equals("FALSE")) cells["ma_td4_i"].Value = s;
            }

            // Stock is refreshed last so it sees the final item and warehouse of the line.
            UpdateTonKho(cell.Record);
        }       
        

        #endregion
        #region //-------------- Pasting -------------------
        /// <summary>
        /// Marks pasted codes that are missing from their catalogs, with status and account-type
        /// filters, then calls the base step. If any errors remain it stops with dsdm empty;
        /// otherwise it preloads the matching item, customer and tax rows into dsdm for
        /// OnPastingLine. Tax codes are checked against dmthue30 but loaded from v_dmthue30.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode) return;
            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1"));
            cells.AddErrorCode("ma_kh", CodeChecker.CheckNotExist("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1"));
            cells.AddErrorCode("ma_thue_i", CodeChecker.CheckNotExist("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue_i")));
            cells.AddErrorCode("ma_kho_i", CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));
            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_thue_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));

            base.OnPrepairPasteValuesIn(cells);
            dsdm.Clear();
            if (cells.HasError) return;
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1");
            dsdm.Load("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1");
            dsdm.Load("v_dmthue30", "ma_thue", cells.GetCodeValues("ma_thue_i"));
        }

        /// <summary>
        /// Clears the cache once pasting ends so later pastes never see stale catalog rows.
        /// </summary>
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null) return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Outside edit mode the line is marked handled with nothing pasted. Otherwise values go
        /// into the record at RecordIndex, or into a new record past the end, in the order they
        /// arrive. Non-editable fields and values refused by CanPaste are skipped, and item and tax
        /// codes pull their related fields from dsdm.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;
            int pos = e.RecordIndex;
            DataRecord rec = null;
            if (pos < grd.Records.Count) rec = grd.Records[pos] as DataRecord;
            else
            {
                rec = grd.NewRecord();
                if (rec == null) return;
            }
            foreach (DataPastedValue v in e.Values)
            {
                if (v.Field.Settings.AllowEdit == false) continue;
                Cell cell = rec.Cells[v.Field];
                if (cell == null) continue;
                if (!CanPaste(rec, v.Field.Name, v.Value)) continue;
                if (!AllowPaste(cell)) continue;
                cell.Value = v.Value;
                DataRowView[] src = null;
                switch (v.Field.Name)
                {
                    case "ma_vt":
                        src = dsdm.FindRows("dmvt", "ma_vt", v.Value.ToString());
                        // This continue moves on to the next pasted value; the code is already
                        // written to the cell but no related fields are filled.
                        if (src.Length == 0) continue;
                        OnMa_vt_Changed(cell, src[0].Row);
                        break;
                    case "ma_thue_i":
                        src = dsdm.FindRows("v_dmthue30", "ma_thue", v.Value.ToString());
                        if (src.Length == 0) continue;

                        DataRowView dr = src[0];
                        rec.Cells["tk_thue_i"].Value = dr["tk_thue_co"];
                        rec.Cells["thue_suati"].Value = dr["thue_suat"];
                        rec.Cells["loai_tk_thue"].Value = dr["loai_tk_co"];
                        break;
                }
            }
            e.Handled = true;
            base.OnPastingLine(e);
            CalculateRecocordOnPasted(e, rec);
        }
        /// <summary>
        /// Pasted dvt must match one of the item's two units, and ten_vt is accepted only when
        /// sua_ten_vt is "1". Computed columns are refused and every other column is allowed.
        /// Because values are applied in order, dvt sees the units from a ma_vt pasted earlier on
        /// the same line.
        /// </summary>
        bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                case "dvt":
                    string s = value.ToString().Trim();
                    string dvt = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string dvtHai = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (dvt == s) return true;
                    return dvtHai == s;
                case "ten_vt":
                    DataRowView r = rec.DataItem as DataRowView;
                    string iLane = r["sua_ten_vt"].ToString().Trim();
                    return iLane == "1";
                case "gia":
                    return false;
                case "tien":
                    return false;
                case "so_luong":
                    return false;
                case "thue":
                    return false;
                case "thue_nt":
                    return false;
                case "ton13":
                    return false;
                case "ton13_dvt_hai":
                    return false;
                case "thue_suati":
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true for every cell, so only AllowEdit and CanPaste filter pasted values.
        /// </summary>
        bool AllowPaste(Cell cell)
        {

            return true;
        }
        /// <summary>
        /// A nonzero pasted tien_nt sets the header sua_tien flag. If tien_nt is zero and so_luong
        /// was among the pasted values, tien_nt becomes the rounded cell quantity times gia_nt,
        /// using M_ROUND for the base currency and M_ROUND_NT otherwise. Tax is then recalculated.
        /// </summary>
        void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;
            bool isTaxChanged = false;
            DataRowView row = rec.DataItem as DataRowView;

            decimal sl = JalroTra.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
            decimal gia = JalroTra.Sys.Data.ToDec(row["gia_nt"]);
            decimal tienNt = sl * gia;
            decimal tien = JalroTra.Sys.Data.ToDec(row["tien"]);
            decimal tyGia = txtTy_gia.nValue;
            decimal newTienNt = JalroTra.Sys.Data.ToDec(e.GetValue("tien_nt"));
            if (newTienNt != 0) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;
            if (newTienNt == 0 && e.Values.Any(x => x.Field.Name == "so_luong"))
            {
                if (txtma_nt.Text.Equals(StartupBase.M_MA_NT0))
                    tienNt = SysFunc.Round(gia * sl, StartUpTrans.M_ROUND);
                else
                    tienNt = SysFunc.Round(gia * sl, StartUpTrans.M_ROUND_NT);
                row["tien_nt"] = tienNt;
                // When tienNt times the rate is 0, tien takes tienNt unchanged. For example, 3 ×
                // 12.5 gives tien_nt 37.5; a rate of 23000 gives tien 862500, and a zero rate
                // gives tien 37.5.
                tien = tienNt * tyGia == 0 ? tienNt : SysFunc.Round(tienNt * tyGia, StartUpTrans.M_ROUND);
                row["tien"] = tien;
                isTaxChanged = true;
            }
            // Line tax is recomputed when the amounts were rebuilt above or when a tax code or
            // rate was among the pasted values.
            if (isTaxChanged || e.Values.Any(x => x.Field.Name == "ma_thue_i" || x.Field.Name == "thue_suati"))
                UpdateTienThue(rec);
        }
        #endregion
    }
}

/*
 * Event handlers for an accounts voucher form, working on the shared dataset StartUpTrans.DsTrans:
 * Tables[0] holds the header row at iRow, and Tables[2] receives the tax rows. Leaving the first
 * tab rebuilds the tax rows from the qualifying line records, and returning to it recomputes
 * totals. Other handlers refresh the currency and customer balance, renumber the document, manage
 * focus and keys, and turn the comma-separated allocation document list into clickable links
 * backed by the cached pbTable. Excel paste runs in a fixed order: OnPrepairPasteValuesIn
 * validates and loads codeChecker, OnPastingLine reads it for each line, and
 * OnCompletedPasteValuesIn clears it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Arttpb;
using ArapLib;
using SmVcLib4;
using System.Data.SqlClient;
using DalnoLio;
using LorlaNor;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using SeldaVia;
using Smdmdoc;
using SmReport4;
using System.Runtime.Remoting.Messaging;
using LandeVia;
// using SmReport4.Views; (names nothing used; no such namespace)
using Infragistics.Windows.DataPresenter.Events;
using SmWeb.Tracuu;
using SmWeb;
using TaxInfo = SmWeb.Tracuu.TaxInfo;
using System.Security.Cryptography;

namespace AccountsPayableVoucher
{
    public partial class CollectionVoucherForm
    {
        #region Change Tab
        /// <summary>
        /// Rebuilds the tax rows whenever the user leaves the first tab in edit mode. Switching
        /// back to tab 0 only recomputes the line totals.
        /// </summary>
        void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Outside edit mode no tab switch recalculates anything, so the stored tax rows stay
            // as loaded.
            if (!IsEditMode) return;
            if (sender == null) return;
            if (TabInfo.SelectedIndex == 0)
                UpdateTotalHT();

            else
            {
                // Rows are regenerated only while IsInEditMode is set. Otherwise the branch falls
                // through to the refresh and total calls below.
                if (IsInEditMode != null && IsInEditMode.Value)
                {
                    // Starts as true and is set to false only when at least one line produces a
                    // tax row below. It stays true if no line qualifies.
                    IsInEditModeThue.Value = true;
                    // Removes this voucher's tax rows flagged thue_ct = '1', the kind generated
                    // from lines below. Without this, each tab switch would add the same rows
                    // again. The filter is built by concatenating stt_rec into the Select
                    // expression.
                    DataRow[] drtmp = StartUpTrans.DsTrans.Tables[2].Select("stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "' AND thue_ct = '1'");
                    foreach (DataRow dritem in drtmp)
                    {
                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(dritem);
                    }

                    // A line qualifies when ngay_ct0 is non-null and non-empty, loai_hd is not
                    // "0", and is_tlphi is false. The query is lazy, so it is evaluated again at
                    // each Any and foreach below.
                    var records = GoodsGrid.Records.Where
                    (x =>
                    {
                        DataRowView drv = (x as DataRecord).DataItem as DataRowView;

                        return (!drv["ngay_ct0"].Equals(DBNull.Value) && !string.IsNullOrEmpty(drv["ngay_ct0"].ToString())) && (!drv["loai_hd"].ToString().Trim().Equals("0")) && (!Sys.Data.ToBool(drv["is_tlphi"]));

                    });
                    // When any line qualifies, every tax row of the voucher is removed, including
                    // rows without thue_ct = '1'. Manually entered tax rows therefore survive only
                    // when no line carries invoice data.
                    if (records.Any())
                    {
                        drtmp = StartUpTrans.DsTrans.Tables[2].Select("stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'");
                        foreach (DataRow dritem in drtmp)
                        {
                            StartUpTrans.DsTrans.Tables[2].Rows.Remove(dritem);
                        }
                    }
                    foreach (Record record in records)
                    {
                        DataRowView drv = (record as DataRecord).DataItem as DataRowView;
                        // Lines with loai_hd "5" or null pass the filter above but get no tax row
                        // here. For example, a voucher whose only qualifying line has loai_hd "5"
                        // ends with all its tax rows removed and none regenerated.
                        if ((!drv["loai_hd"].Equals(DBNull.Value) && !drv["loai_hd"].ToString().Trim().Equals("5")) && !drv["loai_hd"].ToString().Trim().Equals("0"))
                            if ((!drv["ngay_ct0"].Equals(DBNull.Value) && !string.IsNullOrEmpty(drv["ngay_ct0"].ToString()))
                                && (!drv["loai_hd"].ToString().Trim().Equals("0")))
                            {
                                IsInEditModeThue.Value = false;
                                DataRow dr = StartUpTrans.DsTrans.Tables[2].NewRow();
                                // The voucher key comes from the first row of the header's
                                // DefaultView, not from Rows[iRow].
                                dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                                dr["thue_ct"] = "1";
                                dr["stt_rec0"] = drv["stt_rec0"];
                                dr["ma_ct"] = StartupBase.Ma_ct;
                                dr["ngay_ct"] = txtNgay_ct.Value;
                                dr["ten_vt"] = txtDien_giai.Text;
                                dr["ma_ms"] = drv["ma_ms"];
                                dr["so_ct0"] = drv["so_ct0"];
                                dr["so_seri0"] = drv["so_seri0"];
                                dr["kh_mau_hd"] = drv["kh_mau_hd"];
                                dr["ngay_ct0"] = drv["ngay_ct0"];
                                // Customer, tax code and address for the tax row come from the
                                // line's _t columns, not from the header customer.
                                dr["ma_kh"] = drv["ma_kh_t"];
                                dr["ten_kh"] = drv["ten_kh_t"];
                                dr["ma_so_thue"] = drv["mst_t"];
                                dr["dia_chi"] = drv["dia_chi_t"];
                                dr["ten_vt"] = drv["ten_vt_t"];
                                // Each amount is copied as a pair: the _nt column holds the
                                // foreign-currency value and the plain column the base-currency
                                // value.
                                dr["t_tien_nt"] = drv["tien_nt"];
                                dr["t_tien"] = drv["tien"];
                                dr["ma_thue"] = drv["ma_thue_i"];
                                dr["thue_suat"] = drv["thue_suat"];
                                dr["t_thue_nt"] = drv["thue_nt"];
                                dr["t_thue"] = drv["thue"];
                                dr["t_tt_nt"] = drv["tt_nt"];
                                dr["t_tt"] = drv["tt"];
                                dr["tk_thue_no"] = drv["tk_thue_i"];
                                dr["tk_thue_cn"] = drv["tk_thue_cn"];
                                dr["ma_kh2"] = drv["ma_kh2_t"];
                                dr["ghi_chu"] = drv["ghi_chu_t"];
                                dr["ma_vv"] = drv["ma_vv_i"];
                                dr["ma_phi"] = drv["ma_phi_i"];
                                dr["so_lsx"] = drv["so_lsx_i"];
                                dr["ma_td"] = drv["ma_td_i"];
                                dr["ma_bpht"] = drv["ma_bpht_i"];
                                dr["ma_td2"] = drv["ma_td2_i"];
                                dr["ma_td3"] = drv["ma_td3_i"];
                                dr["link_tracuu"] = drv["link_tracuu"];
                                dr["ma_tracuu"] = drv["ma_tracuu"];
                                // ma_td4 is copied only when the VatGrid layout defines that
                                // field. This keeps the assignment from targeting a column the tax
                                // layout lacks.
                                if (VatGrid.DefaultFieldLayout.Fields.Any(x => x.Name == "ma_td4")) dr["ma_td4"] = drv["ma_td4_i"];
                                dr["dvt"] = drv["dvt"];
                                dr["so_luong"] = drv["so_luong"];
                                dr["gia_nt"] = drv["gia_nt"];
                                dr["gia"] = drv["gia"];
                                dr["hash_inv"] = drv["hash_inv"];
                                StartUpTrans.DsTrans.Tables[2].Rows.Add(dr);
                            }
                    }
                    // Guarantees the tax grid shows at least one editable row, by adding a blank
                    // record when regeneration left none.
                    if (VatGrid.Records.Count == 0) GrdCtgt_AddNewRecord(null, null);
                }
                // These refreshes run on every switch away from tab 0 in edit mode, even when the
                // rows were not regenerated.
                NotifyCollectionChanged(null, null);
                UpdateTotalThue();
            }
        }
        #endregion
        #region Form Event

        /// <summary>
        /// Runs after an edit session ends. It reapplies the ChkSuaTien state and resyncs the
        /// currency box from the header's ma_nt. Value is true when ma_nt equals the base currency
        /// M_MA_NT0. The customer balance is reloaded unless the session ended through btnSave.
        /// </summary>
        void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            ChkSuaTien_Click(sender, e);
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
            if (!menuItemName.Equals("btnSave")) LoadDataDu13();
        }
        void LoadDataDu13()
        {
            // The balance comes from ArFuncLib.GetSdkh13, keyed by the header's ma_kh and ma_nx
            // and the voucher code.
            txtSoDuKH.Value = (ArFuncLib.GetSdkh13(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString(), StartupBase.Ma_ct));
        }
        #endregion
        #region Form Control Event
        /// <summary>
        /// When the voucher is in the base currency the exchange-rate box is skipped. Continue
        /// navigation lets the simulated Tab leave the GrNT group, so focus moves on instead of
        /// cycling inside it.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                Win32.SendKey(ModifierKeys.None, Key.Tab);
            }
        }
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Nothing is renumbered outside edit mode, or when focus is moving to a toolbar
            // button. Clicking a toolbar button therefore does not rewrite so_ct.
            if (!IsInEditMode.Value || (e != null && e.NewFocus != null && e.NewFocus.GetType().Equals(typeof(ToolBarButton)))) return;
            if (txtMa_qs.Text.Trim() == "") return;
            // A fresh number is drawn when so_ct is empty or the series was changed. Otherwise
            // GetUpdate revalidates the existing number against the date and series row.
            if (txtSo_ct.Text.Trim() == "" || txtMa_qs.IsDataChanged)
                txtSo_ct.Text = Soct.GetNext(txtNgay_ct.dValue, txtMa_qs.RowResult);
            else
                txtSo_ct.Text = Soct.GetUpdate(txtNgay_ct.dValue, txtMa_qs.RowResult, txtSo_ct.Text);
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key state is read from Keyboard rather than e.Key. Alt+Enter inserts a line
            // break and plain Enter jumps to the save button.
            if (Keyboard.IsKeyDown(Key.Return) && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
            {
                TextBox txt = sender as TextBox;
                // Assigning SelectedText replaces the selection but leaves the inserted text
                // selected. The next two lines move the caret past the line break and collapse the
                // selection.
                txt.SelectedText = Environment.NewLine;
                txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                txt.SelectionLength = 0;
                e.Handled = true;

            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                ((Toolbar.FindName("btnSave") as ToolBarButton)).Focus();
                e.Handled = true;
            }
        }

        void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocusWithin keeps focus moves inside the composite date control from triggering
            // the check. The warning appears only in Add, Edit or Copy, and compares the date
            // parts alone.
            if (!txtngay_lct.IsFocusWithin)
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit || currActionTask == ActionTask.Copy)
                {
                    if (txtNgay_ct.dValue.Date != txtngay_lct.dValue.Date)
                        ExMessageBox.Show(450, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Information);
                }
        }
        #endregion
        #region Grid Event

        private void GrdCt_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (currActionTask == ActionTask.Add)
            {
                // On a new voucher, when the grid first gains focus with one line whose dien_giaii
                // is empty, that line inherits the header's dien_giai. Once filled, later focus
                // events leave it alone.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 1 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"].ToString() == string.Empty)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
                }
            }
        }

        /// <summary>
        /// Payment allocation requires a saved voucher, so it is refused in edit mode. It also
        /// requires header status "2". When both hold, the header values are passed to the
        /// allocation dialog.
        /// </summary>
        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
            {
                ExMessageBox.Show(455, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!");
            }
            else
                if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
            {
                ExMessageBox.Show(990, "Phải ghi vào sổ cái rồi mới phân bổ cho hóa đơn!");
            }
            else
            {
                DataRow dr = StartUpTrans.DsTrans.Tables[0].Rows[iRow];
                DateTime dt = Convert.ToDateTime(dr["ngay_ct"]);
                string ma_dvcs = dr["ma_dvcs"].ToString();
                string ma_nt = dr["ma_nt"].ToString();
                string ma_kh = dr["ma_kh"].ToString();
                string ma_nx = dr["ma_nx"].ToString();
                string stt_rec = dr["stt_rec"].ToString();
                Arttpb.StartUp.Pb_tt(LocPhanbo.Create(stt_rec, ma_dvcs, ma_kh, ma_nx, ma_nt, dt));
                // Runs at Background priority after Pb_tt returns, reloading the list of
                // allocation document numbers. Setting lblSo_ct_tt.Text fires
                // lblSo_ct_tt_TextChanged, which rebuilds the clickable links.
                Dispatcher.BeginInvoke(new Action(() => { lblSo_ct_tt.Text = Ttpb.GetSo_ct_pb(stt_rec, StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim(), "so_ct_tt"); }), System.Windows.Threading.DispatcherPriority.Background);
            }

        }
        private void GrdCtgt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            if (!IsEditMode) return;
            // Focus moves to the save button at Background priority, so it happens after the grid
            // finishes its own deletion handling.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { (Toolbar.FindName("btnSave") as ToolBarButton).Focus(); }));
        }

        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Only Ctrl alone with Up or Down reorders the active line. Any other modifier
            // combination or key is left to the grid.
            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp(GoodsGrid.ActiveRecord as DataRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown(GoodsGrid.ActiveRecord as DataRecord);
                    break;
            }
        }
        #endregion

        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock txt = sender as TextBlock;
            // The tooltip text is chosen at opening time from IsVie, so it follows the current
            // interface language.
            txt.ToolTip = IsVie ? "Kiểm tra tình trạng DN" : " Customer status checking";
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An empty tax code does nothing. Otherwise the TaxInfo lookup either opens a dialog
            // at the mouse position or reports that nothing was found.
            string ma_so_thue = txtMaSoThue.Text.Trim();
            if (ma_so_thue == "")
                return;
            TaxInfo taxInfo = new TaxInfo(ma_so_thue);
            if (!taxInfo.IsEmpty)
            {
                var frmMst = (new FrmMstInfo(taxInfo, false));
                frmMst.SetLocation(SysFunc.GetMousePosition());
                frmMst.ShowDialog();
            }
            else
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + ma_so_thue + "]", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// Lazily caches the cttt20 rows referenced through stt_rec_tt by this voucher's rows.
        /// lblSo_ct_tt_TextChanged sets pbTable to null, so the next access queries again for the
        /// current iRow. The key is passed as a SQL parameter.
        /// </summary>
        DataTable TablePB
        {
            get
            {
                if (pbTable != null) return pbTable;

                string sql = "SELECT a.stt_rec, a.ma_ct, a.so_ct, a.so_ct0 FROM cttt20 a JOIN cttt20 b ON a.stt_rec = b.stt_rec_tt WHERE b.stt_rec = @stt_rec";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                pbTable = Sql.ExcuteReader(cmd).Tables[0];
                return pbTable;
            }
        }

        private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var tbl = e.Source as TextBlock;
            // Trim with ',' strips commas from both ends of the link text. For example, "PC001,"
            // becomes "PC001" and matches the so_ct column. When several rows share a so_ct, the
            // first one is used.
            string so_ct = tbl.Text.Trim(new char[] { ',' });
            var row = TablePB.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == so_ct);
            if (row == null) return;
            string ma_ct = row["ma_ct"].ToString();
            string stt_rec = row["stt_rec"].ToString();
            // A "CMO" document opens by drill-down on the field "so_ct_cmo". Every other code
            // opens in the voucher editor.
            if (ma_ct != "CMO")
                SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
            else
            {
                string field_postable = "so_ct_" + ma_ct.Trim().ToLower();
                BrowseHelper.DrillDownCodeBy(field_postable, stt_rec);
            }
        }

        private void lblSo_ct_tt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The panel can be null when the text changes before the layout is built.
            if (pnlSo_ct_tt == null) return;
            pnlSo_ct_tt.Children.Clear();
            // Clearing the cache ensures link clicks look up documents for the new list.
            pbTable = null;

            var txt = sender as TextBox;
            // Empty text leaves the panel empty and the label's visibility unchanged.
            if (txt.Text.Trim() == "") return;

            lblSo_ct_tt.Visibility = Visibility.Collapsed;

            // Each non-empty entry becomes a blue underlined link, with a comma appended to all
            // but the last array element. For example, "A, ,B" gives "A," and "B", while "A,B,"
            // gives "A," and "B," because the trailing empty element counts as last.
            var arr = txt.Text.Trim().Split(new char[] { ',' });
            for (int i = 0; i < arr.Length; i++)
            {
                string so_ct_tt = arr[i].Trim();
                if (so_ct_tt == "") continue;
                if (i < arr.Length - 1) so_ct_tt += ",";
                TextBlock t = new TextBlock();
                t.Text = so_ct_tt;
                t.Foreground = Brushes.Blue;
                t.Margin = new Thickness(0, 0, 5, 0);
                t.Cursor = Cursors.Hand;
                t.TextDecorations = TextDecorations.Underline;
                pnlSo_ct_tt.Children.Add(t);
            }
        }


        #region [Đính kèm]
        /// <summary>
        /// Doc.GetFiles returning null ends the handler with the header unchanged. Otherwise the
        /// chosen ids and file names are appended to the header's existing lists through
        /// Doc.Concat.
        /// </summary>
        void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = drv["stt_rec"].ToString();
            Doc doc = Doc.GetFiles(stt_rec, StartupBase.Ma_ct);
            if (doc == null) return;

            string doc_ids = drv["doc_ids"].ToString().Trim();
            string doc_files = drv["doc_files"].ToString().Trim();

            doc_ids = Doc.Concat(doc_ids, doc.Doc_Ids);
            doc_files = Doc.Concat(doc_files, doc.Doc_FileNames);
            drv["doc_ids"] = doc_ids;
            drv["doc_files"] = doc_files;
        }
        #endregion


        #region Grid Record CRUD
        /// <summary>
        /// Only "DEL" and "COPY" act, and only on a non-null grid with at least one selected
        /// record. Any other action is ignored.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null) return;
            DataRecord[] records = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (records.Length == 0) return;
            switch (action)
            {
                case "DEL":
                    DelMultiRecord(records, grd as DataGridView, "tk_vt");
                    break;
                case "COPY":
                    CopyMultiRecord(records, grd as DataGridView, "tk_vt");
                    break;
            }
        }
        void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0) return;
            // The confirmation defaults to No. Declining leaves every row in place.
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            // Pending cell edits are discarded before removal, so an open editor cannot write back
            // into a removed row.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            // The index of the active record is remembered, or of the first selected record when
            // none is active, so a nearby record can be reactivated afterwards.
            DataRecord dataRecord = grd.ActiveRecord as DataRecord; if (dataRecord == null) dataRecord = reccords[0];
            int rowIndex = dataRecord.Index;
            var dv = grd.DataSource as DataView;
            DataTable tb = dv.Table;
            foreach (DataRow row in reccords.Select(x => (x.DataItem as DataRowView).Row).ToList()) tb.Rows.Remove(row);
            // AcceptChanges commits every pending change in the table, not just the removals.
            tb.AcceptChanges();
            UpdateTotalHT();
            if (grd.Records.Count == 0) return;
            // The remembered index is clamped to the last record. For example, with 5 records,
            // active index 4 and 2 deleted, 3 remain and index 4 becomes 2.
            if (rowIndex >= grd.Records.Count) rowIndex = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[rowIndex];
        }
        void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            UpdateTotalHT();
        }
        #endregion
        #region Paste Value form Excel
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode) return;
            // Each code column is checked against its catalog. Codes missing from the catalog, or
            // failing its filter, are recorded as errors on that column.
            cells.AddErrorCode("ma_kh", CodeChecker.CheckNotExist("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1"));
            cells.AddErrorCode("ma_kh_i", CodeChecker.CheckNotExist("dmkh", "ma_kh", cells.GetCodeValues("ma_kh_i"), "status = 1"));
            cells.AddErrorCode("ma_kh_t", CodeChecker.CheckNotExist("dmkh", "ma_kh", cells.GetCodeValues("ma_kh_t"), "status = 1"));

            // Accounts must have loai_tk = 1 and a trang_thai_sd of 1, with a null trang_thai_sd
            // counted as 1.
            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_thue_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_thue_no", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_no"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));

            cells.AddErrorCode("ma_thue_i", CodeChecker.CheckNotExist("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue_i")));
            cells.AddErrorCode("ma_thue", CodeChecker.CheckNotExist("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue")));

            cells.AddErrorCode("ma_ms", CodeChecker.CheckNotExist("dmms", "ma_ms", cells.GetCodeValues("ma_ms")));
            cells.AddErrorCode("loai_hd", CodeChecker.CheckNotExist("dmlhd", "loai_hd", cells.GetCodeValues("loai_hd")));
            cells.AddErrorCode("kh_mau_hd", CodeChecker.CheckNotExist("dmmauhd30", "kh_mau_hd", cells.GetCodeValues("kh_mau_hd")));

            base.OnPrepairPasteValuesIn(cells);
            // If any column carries an error after the base checks, the paste stops before the
            // lookup cache is loaded.
            if (cells.HasError) return;


            // The cache is cleared before loading, so rows from a previous paste cannot answer
            // lookups in OnPastingLine.
            codeChecker.Clear();
            codeChecker.Load("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1");
            codeChecker.Load("dmkh", "ma_kh", cells.GetCodeValues("ma_kh_i"), "status = 1");
            codeChecker.Load("dmkh", "ma_kh", cells.GetCodeValues("ma_kh_t"), "status = 1");
            codeChecker.Load("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1");
            codeChecker.Load("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue"));
            codeChecker.Load("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue_i"));
        }
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            // A null codeChecker skips both the base completion and the total updates.
            if (codeChecker == null) return;
            codeChecker.Clear();
            base.OnCompletedPasteValuesIn(cells);
            UpdateTotalHT();
            UpdateTotalThue();
        }
        protected override void OnPastingLine(PasteLineArgs e)
        {
            // Outside edit mode the line is marked handled, so nothing from it is pasted.
            if (!IsEditMode) { e.Handled = true; return; }
            var grd = e.DataGrid as DataGridView; if (grd == null) return;
            int i = e.RecordIndex;
            DataRecord record = null;
            // A record index past the end of the grid appends a new record. If none can be
            // created, the line is dropped without being marked handled.
            if (i < grd.Records.Count) record = grd.Records[i] as DataRecord;
            else
            {
                record = grd.NewRecord(); if (record == null) return;
            }
            foreach (DataPastedValue item in e.Values)
            {
                // A value is skipped when its field is not editable, has no cell, or is refused by
                // CanPaste or AllowPaste.
                if (item.Field.Settings.AllowEdit == false) continue;
                Cell cell = record.Cells[item.Field]; if (cell == null) continue;
                if (!CanPaste(record, item.Field.Name, item.Value)) continue;
                if (!AllowPaste(cell)) continue;
                cell.Value = item.Value;
                DataRowView[] drs = null; DataRowView drv = null;
                // After a code cell is set, its name and related columns are filled from the rows
                // preloaded in codeChecker. A code not found leaves those columns as they were.
                // The continue statements move on to the next pasted value.
                switch (item.Field.Name)
                {
                    case "tk_vt":
                        drs = codeChecker.FindRows("dmtk", "tk", item.Value.ToString()); if (drs.Length == 0) continue;
                        drv = drs[0]; record.Cells["ten_tk"].Value = drv["ten_tk"];
                        record.Cells["ten_tk2"].Value = drv["ten_tk2"];
                        continue;
                    case "ma_kh":
                        drs = codeChecker.FindRows("dmkh", "ma_kh", item.Value.ToString()); if (drs.Length == 0) continue;
                        drv = drs[0]; record.Cells["ten_kh"].Value = drv["ten_kh"];
                        record.Cells["dia_chi"].Value = drv["dia_chi"];
                        record.Cells["ma_so_thue"].Value = drv["ma_so_thue"];
                        continue;
                    case "ma_kh_i":
                        drs = codeChecker.FindRows("dmkh", "ma_kh", item.Value.ToString()); if (drs.Length == 0) continue;
                        drv = drs[0]; record.Cells["ten_kh_i"].Value = drv["ten_kh"];
                        record.Cells["ten_kh2_i"].Value = drv["ten_kh2"];
                        continue;
                    case "ma_kh_t":
                        drs = codeChecker.FindRows("dmkh", "ma_kh", item.Value.ToString()); if (drs.Length == 0) continue;
                        drv = drs[0]; record.Cells["ten_kh_t"].Value = drv["ten_kh"];
                        record.Cells["dia_chi_t"].Value = drv["dia_chi"];
                        record.Cells["mst_t"].Value = drv["ma_so_thue"];
                        continue;
                    case "ma_thue":
                        drs = codeChecker.FindRows("dmthue30", "ma_thue", item.Value.ToString()); if (drs.Length == 0) continue;
                        drv = drs[0]; record.Cells["thue_suat"].Value = drv["thue_suat"];
                        record.Cells["tk_thue_no"].Value = drv["tk_thue_no"];
                        continue;
                    case "ma_thue_i":
                        drs = codeChecker.FindRows("dmthue30", "ma_thue", item.Value.ToString()); if (drs.Length == 0) continue;
                        drv = drs[0]; record.Cells["thue_suat"].Value = drv["thue_suat"];
                        // The line tax account tk_thue_i takes the catalog's tk_thue_no.
                        record.Cells["tk_thue_i"].Value = drv["tk_thue_no"];
                        break;
                }
            }
            // The line is marked handled before the base call, then recalculated from the pasted
            // values.
            e.Handled = true;
            base.OnPastingLine(e);
            CalculateRecocordOnPasted(e, record);
        }
        #endregion
    }
}

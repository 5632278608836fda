/*
 * Lets the user pick sales-invoice headers and lines to pull into the current transaction, then
 * copies the picked lines into its detail table. The constructor loads invoice headers (table 0)
 * and lines (table 1) into dsHdm, pre-ticks lines the transaction already references, and binds
 * both grids. Ticking a header ticks all its lines (SelectPH, SelectCtFromPH). Ticking a line
 * recomputes its header's tick (SelectCtFromCT); the IsMyChecked flag keeps that from flowing back
 * down to the lines. On OK, the transaction's blank and invoice-sourced lines are replaced by the
 * ticked lines, every line is renumbered, header flags are set and isOk becomes true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using System.Data;
using SmReport4;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using static DalnoLio.Sql;
using DalnoLio;
using SmVcLib4;

namespace INSOCTPN4
{
    public partial class FrmView : DalnoLio.Form
    {
        public FrmView(string filter,string ma_ct)
        {
            InitializeComponent();
            // Table 0 holds one row per invoice keyed by stt_rec; table 1 holds its lines keyed by
            // stt_rec plus stt_rec0, each with a bool tag column.
            dsHdm = StartUp.GetHdb(filter, ma_ct);
            // A transaction line that points to an invoice line through stt_rec_hdb and
            // stt_rec0_hdb marks that invoice line as already picked; both sides are trimmed
            // before comparing.
            foreach (DataRowView rec in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                foreach (DataRow dr in dsHdm.Tables[1].Rows)
                {
                    if (dr["stt_rec"].ToString().Trim().Equals(rec["stt_rec_hdb"].ToString().Trim()) &&
                        dr["stt_rec0"].ToString().Trim().Equals(rec["stt_rec0_hdb"].ToString().Trim()))
                    {
                        dr["tag"] = true;
                    }
                }
            }

            // Accepting changes leaves the pre-ticks as unmodified rows, so later edits start from
            // a clean row state.
            dsHdm.Tables[1].AcceptChanges();

            //Tick T梳
            foreach (DataRow dr in dsHdm.Tables[0].Rows)
            {
                // A header counts as ticked when at least one of its lines is ticked; a header
                // with no lines keeps its loaded tag.
                bool tagAny = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == dr["stt_rec"].ToString()).Any(x => (bool)x["tag"]); 
                //Tick T梳 s蘯ｽ Tick luﾃｴn phi蘯ｿu
                if (tagAny) dr["tag"] = true;
            }
            dsHdm.Tables[0].AcceptChanges();

            var strBrowse = StartUp.stringBrowse3;
            var strBrowseCT = StartUp.stringBrowse4;

            List<string> listStr = new List<string>();
            // Currency columns are hidden only when the header table has ma_nt and no header
            // carries a non-empty currency other than the base currency M_MA_NT0; otherwise
            // listStr stays empty and nothing is hidden.
            if (dsHdm.Tables[0].DefaultView.Table.Columns.Contains("ma_nt"))
            {
                bool checkNT = dsHdm.Tables[0].DefaultView.Cast<DataRowView>().Any(x => {
                    var ma_nt = x["ma_nt"].ToString().Trim();
                    // A blank currency is treated as the base currency, so it never keeps the
                    // currency columns visible.
                    if (ma_nt == "") return false;
                    return ma_nt != DalnoLio.StartupBase.M_MA_NT0;
                });

                if (!checkNT)
                {
                    listStr = DalnoLio.Sql.Schema.GetListColumnForeignCurrency().ToList();
                    listStr.AddRange(new string[] { "ma_nt", "ty_gia", "ty_giaf"});
                }
            }

            // The configured browse lists are filtered against the columns actually present and
            // the hidden list before the grid layouts are built from them.
            strBrowse = GetStrBrowse(StartUp.stringBrowse3, dsHdm.Tables[0],listStr);
            strBrowseCT = GetStrBrowse(StartUp.stringBrowse4, dsHdm.Tables[1],listStr);

            GrdBrowse.DataSource = dsHdm.Tables[0].DefaultView;
            GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;

            // Each grid gets a field layout from its filtered browse string, and sum fields are
            // created from the same string.
            FieldLayout fl = SysFunc.CreateFieldLayout(GrdBrowse, strBrowse, dsHdm.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);
            SysFunc.CreateSumFieldList(GrdBrowse, strBrowse);

            FieldLayout fl2 = SysFunc.CreateFieldLayout(GrdBrowseCt, strBrowseCT, dsHdm.Tables[1]);
            GrdBrowseCt.FieldLayouts.Add(fl2);
            SysFunc.CreateSumFieldList(GrdBrowseCt, strBrowseCT);
        }

        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The pending edit is committed first, so the tag read below already holds the new
            // checkbox state.
            GrdBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            // The clicked checkbox can be the original source or the routed source, depending on
            // where the click started inside the cell.
            CheckBox chkTag = e.OriginalSource as CheckBox;
            if(chkTag == null) chkTag = e.Source as CheckBox;

            if (chkTag == null) return;
            DataRecord cell = chkTag.DataContext as DataRecord;

            DataRowView rec = (DataRowView)cell.DataItem;

            if (rec == null) return;

            // The DataRowView overload only cascades the header's current tag to its lines; the
            // checkbox binding has already set the header value.
            SelectPH((bool)rec["tag"], rec);
        }

        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and unchecked share one path because the handler reads the tag value itself
            // rather than relying on which event fired.
            checkbox_Unchecked(sender, e);
        }

        private void checkboxCt_Unchecked(object sender, RoutedEventArgs e)
        {
            // Commits the detail grid edit so rec["tag"] below holds the toggled value.
            GrdBrowseCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            // sender is tried first here, then the original and routed sources.
            var chkTag = sender as CheckBox;

            if(chkTag==null) chkTag = e.OriginalSource as CheckBox;
            if(chkTag==null) chkTag = e.Source as CheckBox;

            if (chkTag == null) return;
            DataRecord cell = chkTag.DataContext as DataRecord;
            DataRowView rec = cell.DataItem as DataRowView;

            // Recomputes the owning header's tick from all of that invoice's lines.
            SelectCtFromCT((bool)rec["tag"], rec);
        }

        private void checkboxCt_Checked(object sender, RoutedEventArgs e)
        {
            checkboxCt_Unchecked(sender, e);
        }

        //Chi蘯ｿu thu T vﾃ C={stt_rec,stt_rec0}

        public DataSet dsHdm;

        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                BasicGridView grdBrowse = sender as BasicGridView;
                if (grdBrowse.ActiveRecord != null)
                {
                    // Only real data records at a valid index change the filter; group or summary
                    // rows leave the detail grid as it was.
                    if (grdBrowse.ActiveRecord.Index >= 0 && grdBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
                        dsHdm.Tables[1].DefaultView.RowFilter = "";
                        // Because strFilter is not empty, " and " is always inserted. Example:
                        // stt_rec A1 gives "1 =1  and stt_rec = 'A1'".
                        string strFilter = String.Format("1 =1 ");
                        strFilter += String.Format("{0} {1} = '{2}'", strFilter == ""?"":" and ", "stt_rec", ((grdBrowse.ActiveRecord as DataRecord).DataItem as DataRowView)["stt_rec"].ToString());

                        dsHdm.Tables[1].DefaultView.RowFilter += strFilter;
                        // The detail grid is rebound to the refiltered view so it shows only the
                        // active invoice's lines.
                        GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Stays false when the window closes by Escape or any route other than OK; only
        /// ConfirmGridView_OnOk sets it true.
        /// </summary>
        public bool isOk = false;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isOk = false;
            // Deferred to background priority so the grids have built their records before the
            // first record is activated and handlers are attached.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Action(() =>
                {
                    // Activating the first header fires GrdBrowse_RecordActivated, which filters
                    // the detail grid to that invoice.
                    if(GrdBrowse.Records.Count>0) GrdBrowse.ActiveRecord = GrdBrowse.Records[0];
                    // CheckBox derives from ButtonBase, so clicks on tag checkboxes anywhere in
                    // each grid bubble up to these handlers.
                    GrdBrowse.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(checkbox_Checked));
                    GrdBrowseCt.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(checkboxCt_Checked));
                                
                }));
            
        }

        string key = string.Empty;
        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
            // Escape closes without applying anything, leaving isOk false.
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            //Copy bosung header
            DataTable tbPH = dsHdm.Tables[0].Clone();
            tbPH.TableName = "tbPH";

            // Only ticked header rows are copied; PreserveChanges keeps the row values as they are
            // in the source.
            dsHdm.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(tbPH, LoadOption.PreserveChanges);
            //Copy bosung detail
            DataTable tbCT = dsHdm.Tables[1].Clone();
            tbCT.TableName = "tbCT";
            // Ticked lines are copied independently of their headers, so a line picked under an
            // unticked header would still be imported.
            dsHdm.Tables[1].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(tbCT, LoadOption.PreserveChanges);

            //X真 lﾃｽ lﾃ｡c
            #region Xoa tr蘯･ng c盻ｧa l蘯ｧn bﾃ｡n trﾆｰ盻嫮 (msc)
            DataRowView[] recs = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
            // The view is copied to an array first, so deleting rows does not alter the sequence
            // being iterated.
            foreach (DataRowView rec in recs)
            {
                // Removes blank lines (no ma_vt) and every line that came from an earlier invoice
                // pick (so_hdb set), so re-importing starts from the manual lines only.
                if (String.IsNullOrEmpty(rec["ma_vt"].ToString().Trim()) || !String.IsNullOrEmpty(rec["so_hdb"].ToString().Trim()))
                {
                    try
                    {
                        // A failed delete is ignored and that line stays in the transaction.
                        rec.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            #endregion
            //Dﾃ夢 d盻ｯ li盻㎡ dﾃｲng v盻嬖 ﾄ妥｣ ch盻肱
            string stt_rec_hdb = string.Empty;
            foreach (DataRow rec in tbPH.Rows)
            {
                // Builds a ';'-prefixed list, and the Substring below drops the leading separator.
                // Example: headers A1 and B2 give ";A1;B2", stored as "A1;B2".
                stt_rec_hdb += String.Format(";{0}",rec["stt_rec"].ToString());
            }
            // When nothing was ticked, the header's stt_rec_hdb is left unchanged.
            if(!String.IsNullOrEmpty(stt_rec_hdb)) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_hdb"] = stt_rec_hdb.Substring(1, stt_rec_hdb.Length-1);

            //T蘯｡o stt_rec0 cho m盻訴 record
            int i = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Select(x => { int n; return int.TryParse(x["stt_rec0"].ToString().Trim(), out n) ? n + 1 : 1; }).DefaultIfEmpty(1).Max();
            foreach (DataRowView rec in tbCT.DefaultView)
            {
                // The new row takes its transaction keys, number and date from the current
                // transaction header, and its item, price and amount values from the invoice line.
                DataRow newRec = StartUpTrans.DsTrans.Tables[1].NewRow();
           
                newRec["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                // Provisional number past the kept lines' highest; lines are renumbered after sorting.
                newRec["stt_rec0"] = String.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), i++);
                newRec["stt_rec_hdb"] = rec["stt_rec"];
                newRec["stt_rec0_hdb"] = rec["stt_rec0"];
                newRec["ma_ct"] = StartupBase.Ma_ct;
                newRec["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                newRec["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                newRec["so_luong"] = rec["so_luong"];
                newRec["gia_nt2"] = rec["gia_nt2"];
                newRec["tien_nt2"] = rec["tien_nt2"];
                newRec["gia2"] = rec["gia2"];
                newRec["tien2"] = rec["tien2"];
                newRec["gia_nt"] = rec["gia_nt"];
                newRec["tien_nt"] = rec["tien_nt"];
                newRec["gia"] = rec["gia"];
                newRec["tien"] = rec["tien"];
                newRec["ton13"] = DBNull.Value;
                newRec["ma_vt"] = rec["ma_vt"];
                newRec["ten_vt"] = rec["ten_vt"];
                newRec["ten_vt2"] = rec["ten_vt2"];
                newRec["ma_kho_i"] = rec["ma_kho_i"];
                newRec["dvt"] = rec["dvt"];
                newRec["gia_ton"] = rec["gia_ton"];
                newRec["vt_ton_kho"] = rec["vt_ton_kho"];
                newRec["sua_tk_vt"] = rec["sua_tk_vt"];
               
                // tk_vt_dmvt is seeded from the invoice line's tk_vt.
                newRec["tk_vt_dmvt"] = rec["tk_vt"];

                newRec["tk_gv"] = rec["tk_gv"];
                newRec["tk_vt"] = rec["tk_vt"];


                newRec["loai_vt"] = rec["loai_vt"];
                newRec["sl_min"] = rec["sl_min"];
                // Optional columns are copied only when both tables have them; otherwise they get
                // an empty or zero default.
                if(tbCT.Columns.Contains("km_ck") && StartUpTrans.DsTrans.Tables[1].Columns.Contains("km_ck"))
                    newRec["km_ck"] = rec["km_ck"];
                else newRec["km_ck"] = 0;

                newRec["dmvt_dvt"] = rec["dmvt_dvt"];
                newRec["dmvt_dvt_hai"] = rec["dmvt_dvt_hai"];

                // The invoice's own date and number become ngay_hdb and so_hdb, which later drive
                // sorting and the deletion rule on the next pick.
                newRec["ngay_hdb"] = rec["ngay_ct"];
                newRec["so_hdb"] = rec["so_ct"];

                if (tbCT.Columns.Contains("tk_gv_dmvt") && StartUpTrans.DsTrans.Tables[1].Columns.Contains("tk_gv_dmvt"))
                    newRec["tk_gv_dmvt"] = rec["tk_gv_dmvt"];
                else newRec["tk_gv_dmvt"] = "";

                if (tbCT.Columns.Contains("tk_km_dmvt") && StartUpTrans.DsTrans.Tables[1].Columns.Contains("tk_km_dmvt"))
                    newRec["tk_km_dmvt"] = rec["tk_km_dmvt"];
                else newRec["tk_km_dmvt"] = "";

                if (tbCT.Columns.Contains("chi_co_ts_nay") && StartUpTrans.DsTrans.Tables[1].Columns.Contains("chi_co_ts_nay"))
                    newRec["chi_co_ts_nay"] = rec["chi_co_ts_nay"];
                else newRec["chi_co_ts_nay"] = 0;

                if (tbCT.Columns.Contains("loai_vt") && StartUpTrans.DsTrans.Tables[1].Columns.Contains("loai_vt"))
                    newRec["loai_vt"] = rec["loai_vt"];

                if (tbCT.Columns.Contains("ma_loai") && StartUpTrans.DsTrans.Tables[1].Columns.Contains("ma_loai"))
                    newRec["ma_loai"] = rec["ma_loai"];
                else newRec["ma_loai"] = "";

                newRec["tk_tl_dmvt"] = "";

                //Th蘯ｻ xe
                if(tbCT.Columns.Contains("ma_loai"))
                    newRec["ma_loai"] = rec["ma_loai"].ToString().Trim();

                if (tbCT.Columns.Contains("so_khung"))
                    newRec["so_khung"] = rec["so_khung"].ToString().Trim();

                if (tbCT.Columns.Contains("so_may"))
                    newRec["so_may"] = rec["so_may"].ToString().Trim();

                if (tbCT.Columns.Contains("bien_kiem_soat_ptvc"))
                    newRec["bien_kiem_soat_ptvc"] = rec["bien_kiem_soat_ptvc"].ToString().Trim();

                if (tbCT.Columns.Contains("ten_nguoi_gui_hang"))
                    newRec["ten_nguoi_gui_hang"] = rec["ten_nguoi_gui_hang"].ToString().Trim();

                if (tbCT.Columns.Contains("dc_nguoi_gui_hang"))
                    newRec["dc_nguoi_gui_hang"] = rec["dc_nguoi_gui_hang"].ToString().Trim();

                if (tbCT.Columns.Contains("mst_nguoi_gui_hang"))
                    newRec["mst_nguoi_gui_hang"] = rec["mst_nguoi_gui_hang"].ToString().Trim();

                if (tbCT.Columns.Contains("sodd_nguoi_gui_hang"))
                    newRec["sodd_nguoi_gui_hang"] = rec["sodd_nguoi_gui_hang"].ToString().Trim();

                // A line already linked to the same invoice line (same stt_rec and stt_rec0) is
                // not added again, and the built row is simply dropped.
                bool isStore = false;
                foreach (DataRowView recTr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    
                    var vstt_rec = rec["stt_rec"].ToString();
                    var vstt_rec0 = rec["stt_rec0"].ToString();

                    if (recTr["stt_rec_hdb"].ToString().Equals(vstt_rec))
                    {
                        if (recTr["stt_rec0_hdb"].ToString().Equals(vstt_rec0))
                        {
                            isStore = true;
                            break;
                        }
                    }
                }
                if (!isStore)
                {
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(newRec);
                }
            }

            //Sﾄ慕g stt_rec0
            i = 1;
            // The same system format used for the provisional numbers is reused for the final
            // renumbering.
            var FORMAT = StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();
            foreach (DataRowView rec in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                // Blank or null so_hdb and stt_rec_hdb become empty strings, so the sort key and
                // later checks see strings rather than DBNull.
                if (String.IsNullOrEmpty(rec["so_hdb"].ToString().Trim()))
                    rec["so_hdb"] = String.Empty;

                if (String.IsNullOrEmpty(rec["stt_rec_hdb"].ToString().Trim()))
                    rec["stt_rec_hdb"] = String.Empty;
            }
        

            // Renumbering runs only when lines were picked; otherwise the kept lines keep their
            // existing numbers.
            if (tbCT.Rows.Count > 0)
            {
                try
                {
                    // Sort key is invoice number right-aligned to 30 characters, then invoice date
                    // as yyyyMMdd, then invoice id. Right-aligning makes "9" sort before "12".
                    // OrderBy is stable, so lines of one invoice keep their view order. A line
                    // with no ngay_hdb sorts as date 00000000.
                    var recTrs2s = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().OrderBy(x => x["so_hdb"].ToString().Trim().PadLeft(30) +
                                                                                                (x["ngay_hdb"] is DateTime ? ((DateTime)x["ngay_hdb"]).ToString("yyyyMMdd") : "00000000") +
                                                                                                x["stt_rec_hdb"].ToString()).ToArray();

                    // Every line in the view, manual or imported, is renumbered from 1 in sort
                    // order. Manual lines have a blank so_hdb, sort as 30 spaces and come first.
                    foreach (var recTrs2 in recTrs2s)
                        recTrs2["stt_rec0"] = String.Format(FORMAT, i++);
                }
                    
                catch (Exception)
                {
                }
            }
            // Commits the deletions, additions and renumbering in one step.
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            // is_f5 is set only when at least one header was picked. The check after it sets co_km
            // true when any line's km_ck is 1 to 4 and never sets it back to false.
            if(!String.IsNullOrEmpty(stt_rec_hdb.ToString())) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_f5"] = "1";

            //Check tag j suy ra co_km
            if(StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Any(x => x["km_ck"].ToString().Trim() == "1" || x["km_ck"].ToString().Trim() == "2" || x["km_ck"].ToString().Trim() == "3" || x["km_ck"].ToString().Trim()== "4"))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_km"] = true;

            isOk = true;
            // isOk is set before closing, so the result can be read once the window is gone.
            this.Close();
        }
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void SelectAll(bool tag)
        {
            // Each header record is ticked or unticked, and SelectPH cascades the value to its
            // lines.
            for (int i = 0; i < GrdBrowse.Records.Count; i++)
            {
                DataRecord row = GrdBrowse.Records[i] as DataRecord;

                SelectPH(tag, row);
            }
        }

        private void SelectCtAll(bool tag)
        {
            for (int i = 0; i < GrdBrowseCt.Records.Count; i++)
            {
                DataRecord row = GrdBrowseCt.Records[i] as DataRecord;

                // The grid cell is set before recomputing, because SelectCtFromCT reads the tag
                // from the underlying row.
                row.Cells["tag"].Value = tag;
                SelectCtFromCT(tag, row);
            }
        }

        private void GrdBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();

            // Ctrl+A ticks and Ctrl+U unticks every header; an exact Control match means
            // Ctrl+Shift does nothing here.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    DataRecord row = GrdBrowse.ActiveRecord as DataRecord;
                    if (row == null) return;

                    // Space flips the active header's tick and cascades the new value to its
                    // lines.
                    if ((bool)row.Cells["tag"].Value)
                    {
                        SelectPH(false, row);
                    }
                    else
                    {
                        SelectPH(true, row);
                    }
                }

        }

        private void GrdBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A and Ctrl+U tick or untick every line in the detail grid and update the
            // headers.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectCtAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectCtAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    DataRecord row = GrdBrowseCt.ActiveRecord as DataRecord;
                    if (row == null) return;

                    // Space flips the active line, then its header is recomputed.
                    row.Cells["tag"].Value = !(bool) row.Cells["tag"].Value;
                    SelectCtFromCT((bool)row.Cells["tag"].Value, row);

                    // Focus is restored to the detail grid after the current input has been
                    // processed, so further keys keep acting on the lines.
                    GrdBrowse.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        GrdBrowseCt.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
        }

        /// <summary>
        /// Set only while SelectCtFromCT updates a header, so SelectPH does not push that header
        /// change back onto all of its lines.
        /// </summary>
        bool IsMyChecked = false;

        private void SelectPH(bool tag,DataRecord rec)
        {
            if (rec == null) return;
            if (rec.RecordType != RecordType.DataRecord) return;

            // The header cell is written before the IsMyChecked check, so the header value updates
            // even when the cascade is skipped.
            Cell cell = rec.Cells["tag"];

            cell.Value = tag;

            string stt_rec = rec.Cells["stt_rec"].Value.ToString();

            if (IsMyChecked) return;

            SelectCtFromPH(tag, stt_rec);
        }
        private void SelectPH(bool tag, DataRowView rec)
        {
            if (IsMyChecked) return;
            

            string stt_rec = rec["stt_rec"].ToString();

            SelectCtFromPH(tag, stt_rec);
        }

        private void SelectCtFromPH(bool tag, string stt_rec)
        {
            // Walks all line rows, not just the filtered view, so lines of headers not currently
            // shown are updated too; the line key is trimmed before comparing.
            foreach (DataRow rec in dsHdm.Tables[1].Rows)
            {
                if (rec["stt_rec"].ToString().Trim().Equals(stt_rec))
                    rec["tag"] = tag;
            }
            // Accepting changes on the whole dataset keeps the tag edits from showing as modified
            // rows.
            dsHdm.AcceptChanges();
        }

        //Ko g盻絞 v盻嬖 SelectPH vﾃ SelectAll
        //N蘯ｿu t蘯ｯt ﾄ妥｣ tick th as đ溽・ｼ
        private void SelectCtFromCT(bool tag, DataRecord rec)
        {
            SelectCtFromCT(tag, rec.DataItem as DataRowView);
        }

        /// <summary>
        /// Sets the owning header's tag to whether any of its lines is ticked. Example: lines
        /// true,false give true; false,false give false.
        /// </summary>
        private void SelectCtFromCT(bool tag, DataRowView rec)
        {
            // Clearing the header grid's active cell keeps a header cell from being left in edit
            // mode while the header row is changed underneath it.
            GrdBrowse.ActiveCell = null;
            
            IsMyChecked = true;

            string stt_rec = rec["stt_rec"].ToString();

            //Tick off Header
            var recPHs = dsHdm.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(x => x["stt_rec"].ToString() == stt_rec);
            //Ch盻ｩng tﾃｺ cﾃｳ HDB
            var allNotTag = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == stt_rec).All(x => (bool)x["tag"]==false);
            var anyTags = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == stt_rec).Any(x => (bool)x["tag"]==true);
            // The two conditions exclude each other when lines exist; with no lines, allNotTag is
            // true and the header is cleared.
            if (allNotTag) recPHs["tag"] = false;
            if (anyTags) recPHs["tag"] = true;
                
            // The flag is cleared only after the header change is accepted, which ends the window
            // in which SelectPH skips cascading.
            dsHdm.Tables[0].AcceptChanges();
            IsMyChecked = false;

        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
        }

        /// <summary>
        /// Keeps the ';'-separated entries whose name (the text before the first ':') is a column
        /// of tbl and is not in hidenfields. Example: "ma_nt:80;so_ct:100" with ma_nt hidden gives
        /// "so_ct:100".
        /// </summary>
        private string GetStrBrowse(string fields, DataTable tbl, List<string> hidenfields)
        {
            string strBrowse = string.Join(";",
               fields.Split(';')
                   .Where(x =>
                   {
                       // Empty entries, such as the one after a trailing ';', are dropped.
                       if (String.IsNullOrEmpty(x)) return false;
                       string name = x.Split(':')[0];
                       if (!tbl.Columns.Contains(name)) return false;
                       if (hidenfields.Any(c => c == name)) return false;
                       return true;
                   }).Where(a => !string.IsNullOrEmpty(a)).ToArray());

            return strBrowse;
        }
    }
}

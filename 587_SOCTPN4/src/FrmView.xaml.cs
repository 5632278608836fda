/*
 * Lets the user pick lines from source documents to pull into the voucher currently open in
 * SmVoucherLib.StartUpTrans.DsTrans. The constructor loads headers (table 0) and their detail
 * lines (table 1) into dsHdm and ticks the lines already linked to the voucher. It then shows both
 * tables in two grids, whose columns come from the browse strings minus any hidden
 * foreign-currency fields. Ticking a header ticks all of its details, and ticking a detail
 * re-derives its header's tick, with IsMyChecked keeping the two directions from feeding back into
 * each other. On OK, the ticked details replace the voucher's earlier pulled or blank-item lines
 * and all lines are renumbered; isOk tells the caller whether that happened.
 */
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Threading;

namespace SOCTPN4
{
    public partial class FrmView : Form
    {
        /// <summary>
        /// Set true only at the end of the OK handler and reset to false when the window loads, so
        /// after closing it is true only if the selection was written into the voucher.
        /// </summary>
        public bool isOk = false;

        /// <summary>
        /// Table 0 holds source headers and table 1 their detail lines; rows of both are joined on
        /// "stt_rec", and each carries a boolean "tag" column that every tick cast below requires
        /// to be non-null.
        /// </summary>
        public DataSet dsHdm;

        /// <summary>
        /// Holds the name of the most recent key seen by the form and grid key handlers.
        /// </summary>
        private string key = string.Empty;

        /// <summary>
        /// True only while SelectCtFromCT is updating a header tick; SelectPH returns early while
        /// it is set, so a header change made from a detail does not cascade back to all of that
        /// header's details.
        /// </summary>
        private bool IsMyChecked = false;

        public FrmView(string filter, string ma_ct)
        {
            InitializeComponent();
            // The filter and ma_ct passed to the constructor select which source documents
            // StartUp.GetHdb returns.
            dsHdm = StartUp.GetHdb(filter, ma_ct);

            // Pre-ticks source details that the voucher already uses: a voucher line with
            // stt_rec_hdb "A" and stt_rec0_hdb "002" ticks the source detail with stt_rec "A" and
            // stt_rec0 "002", both compared after trimming.
            foreach (DataRowView Dr in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                foreach (DataRow Dh in dsHdm.Tables[1].Rows)
                {
                    if (Dh["stt_rec"].ToString().Trim().Equals(Dr["stt_rec_hdb"].ToString().Trim()) &&
                        Dh["stt_rec0"].ToString().Trim().Equals(Dr["stt_rec0_hdb"].ToString().Trim())
                        )
                    {
                        Dh["tag"] = true;
                    }
                }
            }
            // Commits the pre-ticks so they are the rows' original values instead of pending
            // edits.
            dsHdm.Tables[1].AcceptChanges();
            foreach (DataRow dr in dsHdm.Tables[0].Rows)
            {
                // A header is ticked when any of its details is ticked; a header with no ticked
                // detail keeps its loaded tag value.
                bool check = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == dr["stt_rec"].ToString()).Any(x => (bool)x["tag"]);
                if (check)
                {
                    dr["tag"] = true;
                }
            }
            dsHdm.Tables[0].AcceptChanges();

            string stringBrowse1, stringBrowse2;
            stringBrowse1 = StartUp.stringBrowse3;
            stringBrowse2 = StartUp.stringBrowse4;
            List<string> hidefield = new List<string>();
            // Foreign-currency columns are hidden only when the header table has ma_nt and no
            // header row holds a non-blank ma_nt that differs from the base currency M_MA_NT0.
            if (dsHdm.Tables[0].DefaultView.Table.Columns.Contains("ma_nt"))
            {
                bool isForeignCurrency = dsHdm.Tables[0].DefaultView.Cast<DataRowView>().Any(x =>
                {
                    string ma_nt = x["ma_nt"].ToString().Trim();
                    if (ma_nt == "") return false;
                    return ma_nt != StartupBase.M_MA_NT0;
                }
                );

                if (!isForeignCurrency)
                {
                    hidefield = JalroTra.Sql.Schema.GetListColumnForeignCurrency().ToList();
                    hidefield.AddRange(new string[] { "ma_nt", "ty_gia", "ty_giaf" });
                }
            }

            // The browse strings actually used are the configured ones filtered by GetStrBrowse,
            // dropping fields missing from the table or hidden above.
            stringBrowse1 = GetStrBrowse(StartUp.stringBrowse3, dsHdm.Tables[0], hidefield);
            stringBrowse2 = GetStrBrowse(StartUp.stringBrowse4, dsHdm.Tables[1], hidefield);

            GrdBrowse.DataSource = dsHdm.Tables[0].DefaultView;
            GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;

            FieldLayout fl;
            // Each grid gets a field layout and summary fields built from its filtered browse
            // string and its table.
            fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, stringBrowse1, dsHdm.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, stringBrowse1);

            FieldLayout fl2 = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowseCt, stringBrowse2, dsHdm.Tables[1]);
            GrdBrowseCt.FieldLayouts.Add(fl2);
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowseCt, stringBrowse2);
        }

        /// <summary>
        /// Handles both ticking and unticking: the pending edit is committed first so drv["tag"]
        /// already holds the new value, and that value decides whether the header's details are
        /// ticked or cleared. It is attached to every button click in the grid, so clicks whose
        /// source is not a CheckBox return early.
        /// </summary>
        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            GrdBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var chk = e.OriginalSource as CheckBox;
            if (chk == null)
            {
                chk = e.Source as CheckBox;
            }
            if (chk == null) return;
            DataRecord rec = chk.DataContext as DataRecord;
            DataRowView drv = (DataRowView)rec.DataItem;
            if (drv == null) return;
            bool bat = (bool)drv["tag"];
            SelectPH(bat, drv);
        }

        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            checkbox_Unchecked(sender, e);
        }

        /// <summary>
        /// Detail-grid counterpart: after committing the edit it re-derives the owning header's
        /// tick from its details. Here the sender is tried as the CheckBox before the event
        /// sources.
        /// </summary>
        private void checkboxCt_Unchecked(object sender, RoutedEventArgs e)
        {
            GrdBrowseCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var chk = sender as CheckBox;
            if (chk == null)
            {
                chk = e.OriginalSource as CheckBox;
            }
            if (chk == null)
            {
                chk = e.Source as CheckBox;
            }
            if (chk == null) return;
            DataRecord rec = chk.DataContext as DataRecord;
            DataRowView drv = (DataRowView)rec.DataItem;
            bool bat = (bool)drv["tag"];
            SelectCtFromCT(bat, drv);
        }

        private void checkboxCt_Checked(object sender, RoutedEventArgs e)
        {
            checkboxCt_Unchecked(sender, e);
        }

        /// <summary>
        /// Limits the detail grid to the active header's lines. For stt_rec "A" the filter becomes
        /// "1 =1  and stt_rec = 'A'"; the " and " branch is always taken because the filter text
        /// already starts with "1 =1 ". Errors are passed to the error log.
        /// </summary>
        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                BasicGridView grid = sender as BasicGridView;
                if (grid.ActiveRecord == null) return;
                if (grid.ActiveRecord.Index < 0) return;
                if (grid.ActiveRecord.RecordType != RecordType.DataRecord) return;

                // Clearing the filter first keeps the += below from appending to the previous
                // header's filter.
                dsHdm.Tables[1].DefaultView.RowFilter = "";
                string filterAutoRefresh = "1 =1 ";
                filterAutoRefresh += string.Format("{0} {1} = '{2}'", filterAutoRefresh == "" ? "" : " and ", "stt_rec",
                   (((DataRecord)grid.ActiveRecord).DataItem as DataRowView)["stt_rec"].ToString());

                dsHdm.Tables[1].DefaultView.RowFilter += filterAutoRefresh;
                GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The deferred action runs at Background priority, after the window has loaded. Activating
        /// the first header raises RecordActivated, which filters the detail grid, and the click
        /// handlers that keep the ticks in step are attached only at this point.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isOk = false;

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {

                if (GrdBrowse.Records.Count > 0)
                {
                    GrdBrowse.ActiveRecord = GrdBrowse.Records[0];
                }
                GrdBrowse.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(checkbox_Checked)); // Bắt sự kiện thay đổi checkbox
                GrdBrowseCt.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(checkboxCt_Checked)); // Bắt sự kiện thay đổi checkbox
                return;
            })
            );
        }

        /// <summary>
        /// Escape closes the window without running the OK handler, so isOk stays false.
        /// </summary>
        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Clone copies only the schema; the ticked headers and details are then copied into
            // new tables named tbPH and tbCT, and Field<bool> requires every tag to be non-null.
            DataTable newPh = dsHdm.Tables[0].Clone();
            newPh.TableName = "tbPH";     
            dsHdm.Tables[0].AsEnumerable().Where(x=>x.Field<bool>("tag")).CopyToDataTable(newPh, LoadOption.PreserveChanges);

            DataTable newCt = dsHdm.Tables[1].Clone();
            newCt.TableName = "tbCT";
            dsHdm.Tables[1].AsEnumerable().Where(x=>x.Field<bool>("tag")).CopyToDataTable(newCt, LoadOption.PreserveChanges);


            // The view is copied to an array first because deleting rows while enumerating a
            // DataView would change it mid-loop. Lines with no ma_vt, or with a so_hdb from an
            // earlier pull, are deleted so this selection replaces them.
            DataRowView[] ctToRemove = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray<DataRowView>();
            foreach (DataRowView r in ctToRemove)
            {
                if (String.IsNullOrEmpty(r["ma_vt"].ToString().Trim()) || !String.IsNullOrEmpty(r["so_hdb"].ToString().Trim()))
                {
                    try
                    {
                        r.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Builds ";A;B" from the selected header keys; Substring(1, ...) drops the leading
            // separator, so the voucher's first header row gets stt_rec_hdb "A;B". With nothing
            // selected, the old value is left as is.
            string line_stt_rec = string.Empty;
            for (int i=0;i<newPh.Rows.Count;i++)
            {
                line_stt_rec += string.Format(";{0}", newPh.Rows[i]["stt_rec"].ToString());
            }
            if (!string.IsNullOrEmpty(line_stt_rec))
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_hdb"] = line_stt_rec.Substring(1, line_stt_rec.Length - 1);
            }
            // Starts numbering after the highest numeric stt_rec0 among the lines still present; a
            // non-numeric value counts as 1 and an empty view gives 1. For example, kept lines
            // "001" and "003" give 4.
            int ct = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Select(x => { int n; return int.TryParse(x["stt_rec0"].ToString().Trim(), out n) ? n + 1 : 1; }).DefaultIfEmpty(1).Max();
            foreach (DataRowView dr in newCt.DefaultView)
            {
                // New rows use the voucher detail table's schema, and their voucher number, date
                // and stt_rec come from the voucher's first header row.
                DataRow dt = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();
                dt["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                // This number is temporary and follows the kept lines' highest. Lines are
                // renumbered below once all copies are in.
                dt["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), ct++);
                dt["stt_rec0_hdb"] = dr["stt_rec0"];
                dt["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                dt["so_ct"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                dt["ngay_ct"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                dt["so_luong"] = dr["so_luong"];
                dt["gia_nt2"] = dr["gia_nt2"];
                dt["tien_nt2"] = dr["tien_nt2"];
                dt["gia2"] = dr["gia2"];
                dt["tien2"] = dr["tien2"];
                dt["gia_nt"] = dr["gia_nt"];
                dt["tien_nt"] = dr["tien_nt"];
                dt["gia"] = dr["gia"];
                dt["tien"] = dr["tien"];
                dt["ton13"] = DBNull.Value;
                dt["ma_vt"] = dr["ma_vt"];
                dt["ten_vt"] = dr["ten_vt"];
                dt["ten_vt2"] = dr["ten_vt2"];
                dt["ma_kho_i"] = dr["ma_kho_i"];
                dt["dvt"] = dr["dvt"];
                dt["gia_ton"] = dr["gia_ton"];
                dt["vt_ton_kho"] = dr["vt_ton_kho"];
                dt["sua_tk_vt"] = dr["sua_tk_vt"];
                // The source line's tk_vt fills both tk_vt_dmvt and tk_vt.
                dt["tk_vt_dmvt"] = dr["tk_vt"];
                dt["tk_gv"] = dr["tk_gv"];
                dt["tk_vt"] = dr["tk_vt"];
                dt["loai_vt"] = dr["loai_vt"];
                dt["sl_min"] = dr["sl_min"];
                // Optional columns are copied only when both tables have them; otherwise km_ck,
                // tk_gv_dmvt and tk_km_dmvt fall back to 0 or an empty string, while the later
                // optional columns are simply left unset.
                if (newCt.Columns.Contains("km_ck") && SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Columns.Contains("km_ck"))
                {
                    dt["km_ck"] = dr["km_ck"];
                }
                else
                {
                    dt["km_ck"] = 0;
                }
                dt["dmvt_dvt"] = dr["dmvt_dvt"];
                dt["dmvt_dvt_hai"] = dr["dmvt_dvt_hai"];
                // The back-references ngay_hdb, so_hdb and stt_rec_hdb (with stt_rec0_hdb above)
                // tie the new line to its source, and the constructor uses the same links to
                // pre-tick on the next open.
                dt["ngay_hdb"] = dr["ngay_ct"];
                dt["so_hdb"] = dr["so_ct"];
                dt["stt_rec_hdb"] = dr["stt_rec"];

                if (newCt.Columns.Contains("tk_gv_dmvt") && SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Columns.Contains("tk_gv_dmvt"))
                {
                    dt["tk_gv_dmvt"] = dr["tk_gv_dmvt"];
                }
                else
                {
                    dt["tk_gv_dmvt"] = "";
                }

                if (newCt.Columns.Contains("tk_km_dmvt") && SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Columns.Contains("tk_km_dmvt"))
                {
                    dt["tk_km_dmvt"] = dr["tk_km_dmvt"];
                }
                else
                {
                    dt["tk_km_dmvt"] = "";
                }
                if (newCt.Columns.Contains("chi_co_ts_nay") && SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Columns.Contains("chi_co_ts_nay"))
                {
                    dt["chi_co_ts_nay"] = dr["chi_co_ts_nay"];
                }
                if (newCt.Columns.Contains("loai_vt") && SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Columns.Contains("loai_vt"))
                {
                    dt["loai_vt"] = dr["loai_vt"];
                }
                if (newCt.Columns.Contains("ma_loai") && SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Columns.Contains("ma_loai"))
                {
                    dt["ma_loai"] = dr["ma_loai"];
                }
                // These columns are checked only in the source copy, so they must also exist in
                // the voucher detail table; their values are trimmed.
                if (newCt.Columns.Contains("so_khung"))
                {
                    dt["so_khung"] = dr["so_khung"].ToString().Trim();
                }
                if (newCt.Columns.Contains("so_may"))
                {
                    dt["so_may"] = dr["so_may"].ToString().Trim();
                }
                if (newCt.Columns.Contains("bien_kiem_soat_ptvc"))
                {
                    dt["bien_kiem_soat_ptvc"] = dr["bien_kiem_soat_ptvc"].ToString().Trim();
                }
                if (newCt.Columns.Contains("ten_nguoi_gui_hang"))
                {
                    dt["ten_nguoi_gui_hang"] = dr["ten_nguoi_gui_hang"].ToString().Trim();
                }
                if (newCt.Columns.Contains("dc_nguoi_gui_hang"))
                {
                    dt["dc_nguoi_gui_hang"] = dr["dc_nguoi_gui_hang"].ToString().Trim();
                }
                if (newCt.Columns.Contains("mst_nguoi_gui_hang"))
                {
                    dt["mst_nguoi_gui_hang"] = dr["mst_nguoi_gui_hang"].ToString().Trim();
                }
                if (newCt.Columns.Contains("sodd_nguoi_gui_hang"))
                {
                    dt["sodd_nguoi_gui_hang"] = dr["sodd_nguoi_gui_hang"].ToString().Trim();
                }
                if (newCt.Columns.Contains("ma_vv_i") && SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Columns.Contains("ma_vv_i"))
                {
                    dt["ma_vv_i"] = dr["ma_vv_i"];
                }

                // A source line that a remaining voucher line already references by stt_rec and
                // stt_rec0 is not added again, so one source line is never pulled twice.
                bool exitsdt = false;
                foreach (DataRowView check in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    string so_hdb1 = dr["stt_rec"].ToString();
                    string stt_rec0 = dr["stt_rec0"].ToString();

                    if (check["stt_rec_hdb"].ToString().Equals(so_hdb1) &&
                        check["stt_rec0_hdb"].ToString().Equals(stt_rec0))
                    {
                        exitsdt = true;
                        break;
                    }
                }
                if (!exitsdt)
                {
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dt);
                }
            }


            int recCt = 1;
            // recCt and this format string drive the final renumbering below.
            string format = StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();
            // Turns null or whitespace-only so_hdb and stt_rec_hdb values into empty strings, so
            // lines with no source compare alike.
            foreach (DataRowView dr in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                if (string.IsNullOrEmpty(dr["so_hdb"].ToString().Trim()))
                {
                    dr["so_hdb"] = string.Empty;
                }
                if (string.IsNullOrEmpty(dr["stt_rec_hdb"].ToString().Trim()))
                {
                    dr["stt_rec_hdb"] = string.Empty;
                }
            }

            // Renumbering runs only when some detail was selected. The sort key is so_hdb
            // right-aligned to 30 characters, then the source date as yyyyMMdd (or "00000000" when
            // it is not a date), then stt_rec_hdb. Padding puts "5" ahead of "12", because its key
            // has more leading spaces. Lines with no source have a key of all spaces plus zeros,
            // and so come first.
            if (newCt.Rows.Count > 0)
            {
                try
                {
                    DataRowView[] OderPhieu = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().OrderBy(x => x["so_hdb"].ToString().Trim().PadLeft(30) + (x["ngay_hdb"] is DateTime ? ((DateTime)x["ngay_hdb"]).ToString("yyyyMMdd") : "00000000") + x["stt_rec_hdb"].ToString()).ToArray();
                    foreach (DataRowView dr in OderPhieu)
                    {
                        dr["stt_rec0"] = string.Format(format, recCt++);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Commits the voucher detail table: rows deleted above are removed for good, and added
            // or renumbered rows become unchanged.
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();

            // When any header was selected, the voucher's first header row gets is_f5 set to "1".
            if (!string.IsNullOrEmpty(line_stt_rec.ToString()))
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_f5"] = "1";

            }
            // co_km is set true when any voucher line has km_ck "1" to "4" after trimming;
            // otherwise the existing value is left unchanged.
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Any(x => x["km_ck"].ToString().Trim() == "1" || x["km_ck"].ToString().Trim() == "2" ||
                                                                                                                x["km_ck"].ToString().Trim() == "3" || x["km_ck"].ToString().Trim() == "4"))
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["co_km"] = true;
            }

            // isOk is set just before closing, so the caller sees true only when every step above
            // has run.
            isOk = true;
            this.Close();
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Ticks or clears every header record, each cascading to its details; records that are not
        /// data records are skipped by SelectPH.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < GrdBrowse.Records.Count; i++)
            {
                DataRecord tmpRec = GrdBrowse.Records[i] as DataRecord;
                SelectPH(tag, tmpRec);
            }
        }

        /// <summary>
        /// Sets each detail record's tick, then re-derives its header's tick from the header's
        /// details.
        /// </summary>
        private void SelectCtAll(bool tag)
        {
            for (int i = 0; i < GrdBrowseCt.Records.Count; i++)
            {
                DataRecord tmpRec = GrdBrowseCt.Records[i] as DataRecord;
                tmpRec.Cells["tag"].Value = tag;
                SelectCtFromCT(tag, tmpRec);
            }
        }

        /// <summary>
        /// Exactly Ctrl+A ticks all headers, Ctrl+U clears them, and Space with no modifier toggles
        /// the active header together with its details.
        /// </summary>
        private void GrdBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                {
                    SelectAll(true);
                }
                if (Keyboard.IsKeyDown(Key.U))
                {
                    SelectAll(false);
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    DataRecord Rec = GrdBrowse.ActiveRecord as DataRecord;
                    if (Rec == null) return;
                    if ((bool)Rec.Cells["tag"].Value)
                    {
                        SelectPH(false, Rec);
                    }
                    else
                    {
                        SelectPH(true, Rec);
                    }
                }
            }
        }

        /// <summary>
        /// Same keys for the detail grid. Space flips the active line and updates its header, then
        /// gives focus back to the detail grid at Background priority, after the pending updates.
        /// </summary>
        private void GrdBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                {
                    SelectCtAll(true);
                }
                if (Keyboard.IsKeyDown(Key.U))
                {
                    SelectCtAll(false);
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    DataRecord Rec = GrdBrowseCt.ActiveRecord as DataRecord;
                    if (Rec == null) return;
                    Rec.Cells["tag"].Value = !(bool)Rec.Cells["tag"].Value;
                    SelectCtFromCT((bool)Rec.Cells["tag"].Value, Rec);
                    GrdBrowse.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            GrdBrowseCt.Focus();
                        }), DispatcherPriority.Background);

                }
            }
        }

        /// <summary>
        /// Writes the tick into the grid cell, then cascades it to the header's details unless a
        /// detail-driven update is under way.
        /// </summary>
        private void SelectPH(bool tag, DataRecord rec)
        {
            if (rec == null)
            {
                return;
            }
            if (rec.RecordType != RecordType.DataRecord)
            {
                return;
            }

            Cell checkCell = rec.Cells["tag"];
            checkCell.Value = tag;
            string stt_rec = rec.Cells["stt_rec"].Value.ToString();

            if (IsMyChecked) return;
            SelectCtFromPH(tag, stt_rec);
        }

        /// <summary>
        /// Used after a grid edit has been committed, so the row already holds the tick and only
        /// the cascade to the details is needed.
        /// </summary>
        private void SelectPH(bool tag, DataRowView rec)
        {
            if (IsMyChecked) return;
            string stt_rec = rec["stt_rec"].ToString();
            SelectCtFromPH(tag, stt_rec);

        }

        /// <summary>
        /// Sets the tag of every detail whose trimmed stt_rec equals stt_rec, which is compared
        /// untrimmed, then commits the whole dataset so these ticks are not left as pending edits.
        /// </summary>
        private void SelectCtFromPH(bool tag, string stt_rec)
        {

            foreach (DataRow rec in dsHdm.Tables[1].Rows)
            {
                if (rec["stt_rec"].ToString().Trim().Equals(stt_rec))
                {
                    rec["tag"] = tag;
                }
            }
            dsHdm.AcceptChanges();

        }

        private void SelectCtFromCT(bool tag, DataRecord rec)
        {
            SelectCtFromCT(tag, rec.DataItem as DataRowView);
        }

        /// <summary>
        /// A header is ticked when any of its details is ticked and cleared when none is. The
        /// clicked line itself belongs to the group, so exactly one of tagAllFalse and tagAny
        /// holds. IsMyChecked is raised around the change so that SelectPH does not cascade it back
        /// to the details.
        /// </summary>
        private void SelectCtFromCT(bool tag, DataRowView rec)
        {
            GrdBrowse.ActiveCell = null;
            IsMyChecked = true;
            string stt_rec = rec["stt_rec"].ToString();
            DataRow drDest = dsHdm.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(x => x["stt_rec"].ToString() == stt_rec);
            bool tagAllFalse = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == stt_rec).All(x => (bool)x["tag"] == false);
            bool tagAny = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == stt_rec).Any(x => (bool)x["tag"] == true);
            if (tagAllFalse)
            {
                drDest["tag"] = false;
            }
            if (tagAny)
            {
                drDest["tag"] = true;
            }
            dsHdm.Tables[0].AcceptChanges();
            IsMyChecked = false;
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            key = e.Key.ToString();
        }

        /// <summary>
        /// Keeps the ';'-separated entries whose name before ':' is a column of tbl and not in
        /// hidenfields. For example, "ma_kh:100;ma_nt:80;xyz:50", with ma_nt hidden and no xyz
        /// column, becomes "ma_kh:100"; empty entries from doubled separators are dropped.
        /// </summary>
        private string GetStrBrowse(string fields, DataTable tbl, List<string> hidenfields)
        {
            string s = ";";
            var _strBrowse = fields;
            string gridFields = string.Join(s, (from x in _strBrowse.Split(';')
                                                where (!string.IsNullOrEmpty(x))
                                                         && tbl.Columns.Contains(x.Split(':')[0])
                                                &&
                                                (hidenfields.Any(c => c == x.Split(':')[0]) == false)
                                                select x).Where(a => !string.IsNullOrEmpty(a)).ToArray<string>());
            return gridFields;
        }

    }
}

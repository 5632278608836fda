/*
 * Lets the user pick sales invoices and their lines from two linked grids, then writes the picked
 * lines into the current voucher's detail table. StartUp.GetHdb loads a DataSet whose first table
 * holds invoice headers and whose second holds invoice lines; each table has a boolean "tag"
 * column that records the selection, and the two tables are linked by stt_rec. The constructor
 * pre-ticks lines already linked from the voucher and binds both grids. Checkbox clicks and key
 * presses then keep header ticks and line ticks consistent through the SelectPH and SelectCt*
 * methods. OnOk replaces the voucher's invoice-linked lines with the ticked lines and closes the
 * window.
 */
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;

namespace ARCTHD5_HDDT
{
    public partial class FrmView
    {
        #region Construct
        /// <summary>
        /// Reset to false when the window loads; nothing shown here sets it to true.
        /// </summary>
        public bool isOk = false;
        /// <summary>
        /// Table 0 holds invoice headers and table 1 holds invoice lines, both with a boolean "tag"
        /// selection column; the grids are bound to their default views.
        /// </summary>
        public DataSet dsHdm;
        /// <summary>
        /// Set to true while SelectCtFromCT recomputes a header tick from its lines; while it is
        /// true, SelectPH returns without pushing the tick down to lines.
        /// </summary>
        private bool IsMyChecked = false;
        /// <summary>
        /// filter and ma_ct are passed straight to StartUp.GetHdb and are not used anywhere else.
        /// </summary>
        public FrmView(string filter, string ma_ct)
        {
            InitializeComponent();

            // Loads the candidate invoices; every later step depends on table 0 being headers and
            // table 1 being lines.
            dsHdm = StartUp.GetHdb(filter, ma_ct);

            // Pre-ticks each invoice line that a current voucher line already points to through
            // stt_rec_hdb and stt_rec0_hdb; values are trimmed before comparing, so trailing
            // padding does not prevent a match.
            foreach (DataRowView drTrans in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                foreach (DataRow drHdm in dsHdm.Tables[1].Rows)
                {
                    if (drHdm["stt_rec"].ToString().Trim().Equals(drTrans["stt_rec_hdb"].ToString().Trim())
                        && drHdm["stt_rec0"].ToString().Trim().Equals(drTrans["stt_rec0_hdb"].ToString().Trim()))
                        drHdm["tag"] = true;
                }
            }
            // Commits the pre-ticks so the loaded state is the baseline rather than a pending
            // change.
            dsHdm.Tables[1].AcceptChanges();

            // A header starts ticked when at least one of its lines is ticked; a header with no
            // lines keeps its loaded tag value.
            foreach (DataRow dr in dsHdm.Tables[0].Rows)
            {
                var res = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == dr["stt_rec"].ToString()).Any(x => (bool)x["tag"]);
                if (res)
                    dr["tag"] = true;
            }
            dsHdm.Tables[0].AcceptChanges();

            // Table 0 feeds the header grid and table 1 the line grid; RecordActivated later
            // narrows the line view to the active header.
            GrdBrowse.DataSource = dsHdm.Tables[0].DefaultView;
            GrdBrowseCt.DataSource = dsHdm.Tables[1].DefaultView;

            string p = StartUp.stringBrowse3,
                r = StartUp.stringBrowse4;
            // Stays empty, so no columns are hidden, unless the header table has a ma_nt column
            // whose non-empty values all equal the base currency.
            var hidenfields = new List<string>();

            if (dsHdm.Tables[0].DefaultView.Table.Columns.Contains("ma_nt"))
            {
                // Rows with a blank ma_nt do not count as foreign; if no row has a foreign
                // currency, the foreign-currency columns plus ma_nt, ty_gia and ty_giaf are hidden
                // from both grids.
                if (dsHdm.Tables[0].DefaultView.Cast<DataRowView>().Any(x => { var a = x["ma_nt"].ToString().Trim(); if (a != "") return a != StartupBase.M_MA_NT0; else return false; }) == false)
                { hidenfields = JalroTra.Sql.Schema.GetListColumnForeignCurrency().ToList(); hidenfields.AddRange(new[] { "ma_nt", "ty_gia", "ty_giaf" }); }
            }

            // The browse strings are trimmed to columns that exist and are not hidden before the
            // layouts are built from them.
            p = GetStrBrowse(StartUp.stringBrowse3, dsHdm.Tables[0], hidenfields);
            r = GetStrBrowse(StartUp.stringBrowse4, dsHdm.Tables[1], hidenfields);

            // Create Browse.
            var f1 = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, p, dsHdm.Tables[0]);
            // The layout is added before the sum rows are created from the same browse string.
            GrdBrowse.FieldLayouts.Add(f1);
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, p);

            var f2 = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowseCt, r, dsHdm.Tables[1]);
            GrdBrowseCt.FieldLayouts.Add(f2);
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowseCt, r);

        }

        /// <summary>
        /// Shared handler for clicks on header checkboxes; edit mode is ended first so the tag
        /// value read below is the value after the click.
        /// </summary>
        private void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            GrdBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

            // Prefers OriginalSource because the handler is attached to the grid and receives
            // bubbled Click events; clicks that did not come from a CheckBox are ignored.
            var chk = e.OriginalSource as CheckBox;
            if (chk == null)
                chk = e.Source as CheckBox;
            if (chk == null)
                return;
            var rec = chk.DataContext as DataRecord;
            var dr = ((DataRowView)rec.DataItem);

            if (dr == null)
                return;

            // Uses the DataRowView overload, which does not write the tag again but only pushes
            // the committed value to that invoice's lines.
            SelectPH((bool)dr["tag"], dr);
        }
        /// <summary>
        /// Checked and Unchecked share one routine because the outcome depends only on the
        /// committed tag value.
        /// </summary>
        private void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            checkbox_Unchecked(sender, e);
        }
        /// <summary>
        /// Line-grid counterpart: commits the edit, finds the clicked checkbox, and recomputes the
        /// parent header's tick from its lines.
        /// </summary>
        private void checkboxCt_Unchecked(object sender, RoutedEventArgs e)
        {
            GrdBrowseCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

            // Tries sender first, then the original source, then the event source, and returns if
            // none of them is a CheckBox.
            var chk = sender as CheckBox;
            if (chk == null)
                chk = e.OriginalSource as CheckBox;
            if (chk == null)
                chk = e.Source as CheckBox;
            if (chk == null)
                return;
            var rec = chk.DataContext as DataRecord;
            var dr = ((DataRowView)rec.DataItem);
            SelectCtFromCT((bool)dr["tag"], dr);
        }
        private void checkboxCt_Checked(object sender, RoutedEventArgs e)
        {
            checkboxCt_Unchecked(sender, e);
        }

        /// <summary>
        /// Restricts the line grid to the lines of the activated header; errors are logged rather
        /// than thrown.
        /// </summary>
        private void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                var grdBrowse = sender as BasicGridView;
                if (grdBrowse.ActiveRecord != null)
                {
                    if (grdBrowse.ActiveRecord.Index >= 0 && grdBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                    {
                        // The filter is cleared and then appended to, which makes the append act
                        // as a plain assignment.
                        dsHdm.Tables[1].DefaultView.RowFilter = "";
                        string filterString1 = "1 =1 ";

                        // Because filterString1 is never empty, " and " is always added; for
                        // stt_rec A1 the filter becomes "1 =1  and stt_rec = 'A1'".
                        filterString1 += string.Format("{0} {1} = '{2}'", (filterString1 == "" ? "" : " and "), "stt_rec", ((grdBrowse.ActiveRecord as DataRecord).DataItem as DataRowView)["stt_rec"].ToString());
                        dsHdm.Tables[1].DefaultView.RowFilter += filterString1;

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
        /// Work is deferred to Background priority so that the grids have built their records
        /// before the first record is activated and the Click handlers are attached.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
            {
                // Chọn dòng đầu tiên khi load form.
                if (GrdBrowse.Records.Count > 0)
                    GrdBrowse.ActiveRecord = GrdBrowse.Records[0];

                // Gắn sự kiện cho checkbox.
                GrdBrowse.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(checkbox_Checked));
                GrdBrowseCt.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(checkboxCt_Checked));
            }));
        }

        /// <summary>
        /// Rewrites the voucher lines: it drops unaccounted lines and old invoice links, adds one
        /// voucher line for each ticked invoice line, and flags the voucher header.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Clone copies only the schema; the ticked header rows are then copied into it under
            // the name tbPH.
            var d_hdb = dsHdm.Tables[0].Clone();
            d_hdb.TableName = "tbPH";
            dsHdm.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(d_hdb, LoadOption.PreserveChanges);

            var d_hdb_ct = dsHdm.Tables[1].Clone();
            d_hdb_ct.TableName = "tbCT";
            // The ticked lines go into tbCT and are the source of the voucher lines added below.
            dsHdm.Tables[1].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(d_hdb_ct, LoadOption.PreserveChanges);

            var ds_hdb_ct = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();

            var ds_hdb_ct_del = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();


            // Deletes voucher lines that have no tk_no or that already carry an invoice number;
            // delete errors are ignored, and AcceptChanges then removes the deleted rows.
            foreach (var rc in ds_hdb_ct_del)
            {

                if (string.IsNullOrEmpty(rc["tk_no"].ToString().Trim()) || !string.IsNullOrEmpty(rc["so_hdb"].ToString().Trim()))
                {
                    try { rc.Delete(); }
                    catch (Exception) { }
                }

            }
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();

            // Collects ";stt_rec" for each ticked header; it is used only to check whether any
            // header was ticked.
            string so_hdb = string.Empty;
            for (int i = 0; i < d_hdb.Rows.Count; i++)
                so_hdb += string.Format(";{0}", d_hdb.Rows[i]["stt_rec"].ToString());


            //XOA HET NGAY XUONG XOA DDT CO SO HDB
            int i_row = Math.Max(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count, SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Select(x => { int n; return int.TryParse(x["stt_rec0"].ToString().Trim(), out n) ? n + 1 : 0; }).DefaultIfEmpty(0).Max());
            foreach (DataRowView drv in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                if (!string.IsNullOrEmpty(drv["stt_rec_hdb"].ToString()))
                    drv.Delete();
            }

            // Each ticked invoice line becomes a voucher line, numbered with consecutive i_row
            // values formatted by M_FORMAT_stt_rec0.
            foreach (DataRowView drv in d_hdb_ct.DefaultView)
            {
                DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();

                // The voucher identity, number and date come from the first row of the voucher
                // header view.
                dr["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                var row_new = i_row++;
                dr["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), row_new);
                dr["stt_rec0_hdb"] = drv["stt_rec0"];
                dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                dr["so_ct"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                dr["ngay_ct"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];

                dr["so_luong"] = drv["so_luong"];
                // The price and amount columns ending in 2 on the invoice line are mapped onto
                // this voucher line's gia, gia_nt, tien2 and tien_nt2 columns, and gia2 and
                // gia_nt2 are set to zero.
                dr["gia"] = drv["gia2"];
                dr["gia_nt"] = drv["gia_nt2"];
                dr["gia_nt2"] = 0;
                dr["tien_nt2"] = drv["tien_nt2"];
                dr["gia2"] = 0;

                dr["tien2"] = drv["tien2"];
                dr["dien_giaii"] = drv["dien_giaii"];

                // Tax fields are set to zero on the new line.
                dr["thue_suati"] = 0;
                dr["thue"] = 0;
                dr["thue_nt"] = 0;
                dr["dvt"] = drv["dvt"];

                // The invoice's date, number and stt_rec are stored as the back-link that the
                // constructor uses to pre-tick lines.
                dr["ngay_hdb"] = drv["ngay_ct"];
                dr["so_hdb"] = drv["so_ct"];
                var _so_hdb = drv["so_ct"].ToString();
                dr["stt_rec_hdb"] = drv["stt_rec"];
                // Optional columns are copied and trimmed only when the invoice line table
                // contains them.
                if (d_hdb_ct.Columns.Contains("ma_loai"))
                    dr["ma_loai"] = drv["ma_loai"].ToString().Trim();

                if (d_hdb_ct.Columns.Contains("so_khung"))
                    dr["so_khung"] = drv["so_khung"].ToString().Trim();

                if (d_hdb_ct.Columns.Contains("so_may"))
                    dr["so_may"] = drv["so_may"].ToString().Trim();

                if (d_hdb_ct.Columns.Contains("bien_kiem_soat_ptvc"))
                    dr["bien_kiem_soat_ptvc"] = drv["bien_kiem_soat_ptvc"].ToString().Trim();

                if (d_hdb_ct.Columns.Contains("ten_nguoi_gui_hang"))
                    dr["ten_nguoi_gui_hang"] = drv["ten_nguoi_gui_hang"].ToString().Trim();

                if (d_hdb_ct.Columns.Contains("dc_nguoi_gui_hang"))
                    dr["dc_nguoi_gui_hang"] = drv["dc_nguoi_gui_hang"].ToString().Trim();

                if (d_hdb_ct.Columns.Contains("mst_nguoi_gui_hang"))
                    dr["mst_nguoi_gui_hang"] = drv["mst_nguoi_gui_hang"].ToString().Trim();

                if (d_hdb_ct.Columns.Contains("sodd_nguoi_gui_hang"))
                    dr["sodd_nguoi_gui_hang"] = drv["sodd_nguoi_gui_hang"].ToString().Trim();


                // Skips a line that the view already links to the same invoice line, which
                // prevents duplicates within this batch; i_row has already advanced, so numbering
                // can leave gaps.
                bool zz = false;
                foreach (var rc in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    var rcv = (DataRowView)rc;
                    var _stt0_r = drv["stt_rec"].ToString() + drv["stt_rec0"].ToString();
                    var _stt2_r = rcv["stt_rec"].ToString() + rcv["stt_rec0"].ToString();

                    if (rcv["stt_rec_hdb"].ToString().Equals(drv["stt_rec"].ToString()))
                    {
                        if (rcv["stt_rec0_hdb"].ToString().Equals(drv["stt_rec0"].ToString()))
                        {
                            zz = true;
                            break;
                        }
                    }
                }

                // The row is added only when no matching link was found.
                if (!zz)
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);
            }

            var _format_stt_rec0 = StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();
            // Makes so_hdb and stt_rec_hdb empty strings, not DBNull, on every remaining line.
            foreach (var rc in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                var rcv = (DataRowView)rc;
                if (string.IsNullOrEmpty(rcv["so_hdb"].ToString().Trim()))
                    rcv["so_hdb"] = string.Empty;
                if (string.IsNullOrEmpty(rcv["stt_rec_hdb"].ToString().Trim()))
                    rcv["stt_rec_hdb"] = string.Empty;
            }
            // Commits the rebuilt lines so that they form the voucher's new baseline.
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            // Marks the voucher header when at least one invoice header was ticked.
            if (!string.IsNullOrEmpty(so_hdb.ToString()))
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_f5"] = "1";


            Close();
        }

        /// <summary>
        /// Ctrl+A and Ctrl+U on the header grid tick or untick every header, and each header passes
        /// the value down to its lines.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < GrdBrowse.Records.Count; i++)
            {
                var rec = GrdBrowse.Records[i] as DataRecord;
                SelectPH(tag, rec);
            }
        }
        /// <summary>
        /// Sets line tags and recomputes the header ticks from them.
        /// </summary>
        private void SelectCtAll(bool tag)
        {
            // Each line's cell is written and its header recomputed; with several lines per
            // header, the last recomputation wins, which matches tag.
            for (int i = 0; i < GrdBrowseCt.Records.Count; i++)
            {
                var rec = GrdBrowseCt.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
                SelectCtFromCT(tag, rec);
            }
        }

        /// <summary>
        /// Ctrl+A selects all, Ctrl+U clears all, and Space with no modifier toggles the active
        /// header.
        /// </summary>
        private void GrdBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    var rec = (GrdBrowse.ActiveRecord as DataRecord);
                    if (rec == null)
                        return;
                    if ((bool)rec.Cells["tag"].Value)
                        SelectPH(false, rec);
                    else
                        SelectPH(true, rec);
                }
            }
        }

        /// <summary>
        /// The same keys act on the line grid, where each change also updates the parent header.
        /// </summary>
        private void GrdBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectCtAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectCtAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    var rec = (GrdBrowseCt.ActiveRecord as DataRecord);
                    if (rec == null)
                        return;
                    // The cell is toggled first, and its new value is then used to recompute the
                    // parent header.
                    rec.Cells["tag"].Value = !(bool)rec.Cells["tag"].Value;
                    SelectCtFromCT((bool)rec.Cells["tag"].Value, rec);
                    // Focus is returned to the line grid afterwards at Background priority,
                    // because SelectCtFromCT clears the header grid's active cell.
                    GrdBrowse.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        GrdBrowseCt.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }

        }
        #endregion
        #region Select
        /// <summary>
        /// Writes the header cell, then ticks or unticks all of that invoice's lines unless a
        /// line-driven recomputation is in progress.
        /// </summary>
        private void SelectPH(bool tag, DataRecord rec)
        {
            if (rec == null)
                return;
            if (rec.RecordType != RecordType.DataRecord)
                return;

            var tagcell = rec.Cells["tag"];
            tagcell.Value = tag;

            var stt_rec = rec.Cells["stt_rec"].Value.ToString();

            if (IsMyChecked)
                return;

            SelectCtFromPH(tag, stt_rec);
        }
        /// <summary>
        /// For a click where the grid has already stored the tag, this overload only propagates the
        /// value to the lines.
        /// </summary>
        private void SelectPH(bool tag, DataRowView rec)
        {
            if (IsMyChecked)
                return;

            var stt_rec = rec["stt_rec"].ToString();

            SelectCtFromPH(tag, stt_rec);
        }
        /// <summary>
        /// Sets tag on every line whose trimmed stt_rec equals stt_rec; the argument is compared as
        /// given, without trimming.
        /// </summary>
        private void SelectCtFromPH(bool tag, string stt_rec)
        {
            foreach (var rc in dsHdm.Tables[1].Rows)
            {
                var rcv = (DataRow)rc;
                if (rcv["stt_rec"].ToString().Trim().Equals(stt_rec))
                    rcv["tag"] = tag;
            }
            // Commits the changes to the whole DataSet, so tick changes never remain pending.
            dsHdm.AcceptChanges();
        }
        private void SelectCtFromCT(bool tag, DataRecord rec)
        {
            SelectCtFromCT(tag, rec.DataItem as DataRowView);
        }
        /// <summary>
        /// Derives a header tick from its lines: it is ticked if any line is ticked and unticked if
        /// all are unticked.
        /// </summary>
        private void SelectCtFromCT(bool tag, DataRowView rec)
        {
            // Clears the header grid's active cell so no open cell edit holds on to the old tag
            // value.
            GrdBrowse.ActiveCell = null;

            IsMyChecked = true;
            var stt_rec = rec["stt_rec"].ToString();

            var dr = dsHdm.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(x => x["stt_rec"].ToString() == stt_rec);

            // res1 and res2 are opposites when the header has lines; with no lines, All returns
            // true and the header is unticked.
            var res1 = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == stt_rec).All(x => (bool)x["tag"] == false);
            var res2 = dsHdm.Tables[1].Rows.Cast<DataRow>().Where(a => a["stt_rec"].ToString() == stt_rec).Any(x => (bool)x["tag"]);

            if (res1) dr["tag"] = false;
            if (res2) dr["tag"] = true;
            dsHdm.Tables[0].AcceptChanges();

            // Reset after the header is committed, so later header clicks push their value to the
            // lines again.
            IsMyChecked = false;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Filters a ';'-separated list of "name:..." entries; for "ma_nt:100;so_ct:80;;xx:50" with
        /// ma_nt hidden and no xx column, it returns "so_ct:80".
        /// </summary>
        private string GetStrBrowse(string fields, DataTable tbl, List<string> hidenfields)
        {
            string results = string.Join(";", fields.Split(';').Where(x =>
            {
                if (string.IsNullOrEmpty(x))
                    return false;
                // Only the part before the first ':' is compared with the table's columns and the
                // hidden list.
                var name = x.Split(':')[0];
                if (!tbl.Columns.Contains(name))
                    return false;

                if (hidenfields.Any(c => c == name))
                    return false;

                return true;
            }).ToArray().Where(a => string.IsNullOrEmpty(a) == false));
            return results;
        }
        #endregion

    }
}

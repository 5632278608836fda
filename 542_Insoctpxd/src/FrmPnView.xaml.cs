/*
 * Shows a list of header documents in one grid and their detail lines in a second grid, and lets
 * the user tag headers to pull their lines into the current transaction. The constructor binds
 * both tables, pre-tags headers already referenced by detail rows of
 * StartUpTrans.DsTrans.Tables[1] and builds the grid layouts. Activating a header filters the
 * detail grid to its lines, and the keyboard handlers toggle the tag column. On OK, the detail
 * rows of Tables[1] are rebuilt to match the tagged headers and renumbered, then the form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using static JalroTra.Sys;
using static JalroTra.Sys;

namespace Insoctpxd
{
    public partial class FrmPnView : Form
    {
        /// <summary>
        /// Header rows; each row needs a boolean "tag" column, which the OK handler reads as the
        /// selection.
        /// </summary>
        private readonly DataTable tbPH;
        /// <summary>
        /// Detail rows linked to their header by stt_rec; its DefaultView filter is changed by
        /// record activation and by OK.
        /// </summary>
        private readonly DataTable tbCT;

        public FrmPnView(DataTable _tbPH, DataTable _tbCT)
        {
            InitializeComponent();

            tbPH = _tbPH;
            tbCT = _tbCT;

            // The command string is split on '|', and segments 2 and 3 hold the header and detail
            // layouts, so it must have at least four segments; the "E" language setting switches
            // to the EBrowse1 entry.
            var v = StartUpTrans.CommandInfo["VBrowse1"].ToString().Trim().Split('|');
            if (StartUpTrans.M_LAN == "E")
                v = StartUpTrans.CommandInfo["EBrowse1"].ToString().Trim().Split('|');
            var vPh = v[2];
            var vCt = v[3];

            GrdBrowse.DataSource = tbPH.DefaultView;
            GrdBrowseCt.DataSource = tbCT.DefaultView;

            // A header counts as already imported when some transaction detail row carries its
            // stt_rec in stt_rec_pn, so it starts out tagged.
            var dtA = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>();
            foreach (DataRowView gv in tbPH.DefaultView)
            {
                var stt_rec_pn = gv["stt_rec"].ToString();
                if (dtA.Any(x => x["stt_rec_pn"].ToString() == stt_rec_pn))
                    gv["tag"] = true;
            }

            // Each grid gets its field layout and sum fields from its own layout string, after the
            // data source is set.
            var fldPh = SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, vPh, tbPH);
            GrdBrowse.FieldLayouts.Add(fldPh);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, vPh);

            var fldCt = SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowseCt, vCt, tbCT);
            GrdBrowseCt.FieldLayouts.Add(fldCt);
            SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowseCt, vCt);
        }

        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                var g = sender as BasicGridView;
                if (g.ActiveRecord != null)
                    if (g.ActiveRecord.Index >= 0)
                    {
                        if (g.ActiveRecord.RecordType == RecordType.DataRecord)
                        {
                            // The filter is cleared and rebuilt so only the active header's lines
                            // show; for stt_rec "A001" the filter becomes " stt_rec  = 'A001'".
                            tbCT.DefaultView.RowFilter = "";
                            var filter = "";
                            var stt_rec = ((g.ActiveRecord as DataRecord).DataItem as DataRowView)["stt_rec"].ToString();
                            filter += string.Format(@"{0} = '{1}'", " stt_rec ", stt_rec);
                            tbCT.DefaultView.RowFilter += filter;
                            GrdBrowseCt.DataSource = tbCT.DefaultView;
                        }
                    }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs at Background priority so the grid has produced its records before the first
            // one is activated.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (GrdBrowse.Records.Count > 0)
                    GrdBrowse.ActiveRecord = GrdBrowse.Records[0];

                // When every header's ma_nt equals M_ma_nt0, the foreign-currency columns carry
                // nothing extra and are collapsed; each is checked first because a layout may not
                // define it.
                if (!tbPH.Rows.Cast<DataRow>().Any(x => x["ma_nt"].ToString() != StartUpTrans.M_ma_nt0))
                {
                    if (GrdBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "ma_nt"))
                        GrdBrowse.FieldLayouts[0].Fields["ma_nt"].Visibility = Visibility.Collapsed;
                    if (GrdBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "t_tien_nt0"))
                        GrdBrowse.FieldLayouts[0].Fields["t_tien_nt0"].Visibility = Visibility.Collapsed;
                    if (GrdBrowseCt.FieldLayouts[0].Fields.Any(x => x.Name == "tien_nt0"))
                        GrdBrowseCt.FieldLayouts[0].Fields["tien_nt0"].Visibility = Visibility.Collapsed;
                    if (GrdBrowseCt.FieldLayouts[0].Fields.Any(x => x.Name == "gia_nt0"))
                        GrdBrowseCt.FieldLayouts[0].Fields["gia_nt0"].Visibility = Visibility.Collapsed;
                }
               
            }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var filter = "";
            var dtb = GrdBrowse.DataSource as DataView;
            // Every tagged header becomes one OR term, e.g. two tagged rows give "stt_rec = 'A' OR
            // stt_rec = 'B'".
            var drvs = dtb.Cast<DataRowView>().Where(x => (bool)x["tag"]).ToArray();
            if (drvs.Length > 0)
                filter =
                    string.Join(" OR ", drvs.Select(x => string.Format("stt_rec = '{0}'", x["stt_rec"])).ToArray());

            if (filter == "")
            {
                ExMessageBox.Show(8125, "Chưa chọn phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // stt_rec_pn values already present in the transaction details, used to skip
                // headers whose lines were imported before.
                var check1 = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                    .Select(x => x["stt_rec_pn"].ToString())
                    .Distinct().ToArray();

                // Only tagged headers not yet imported have their lines appended, so reopening the
                // form and confirming again does not duplicate lines.
                var drvPns = dtb.Cast<DataRowView>().Where(x => (bool)x["tag"] &&
                                                                !check1.Any(y => x["stt_rec"].ToString() == y))
                    .ToArray();
                // With no new headers a fixed literal is used instead of an empty filter, because
                // an empty RowFilter would show every detail row and import them all.
                if (drvPns.Length == 0)
                    filter = "stt_rec = 'ABCDEFG'";
                else
                    filter =
                        string.Join(" OR ", drvPns.Select(x => string.Format("stt_rec = '{0}'", x["stt_rec"])).ToArray());

                tbPH.DefaultView.RowFilter = filter;
                tbCT.DefaultView.RowFilter = filter;
                // The id, stt_rec0 sort sets the order in which the new lines are appended below.
                tbCT.DefaultView.Sort = "id, stt_rec0";

                try
                {
                    //xóa vật tư
                    var dtbs = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
                    for (var i = 0; i < dtbs.Length; i++)
                    {
                        // Rows with a blank stt_rec_pn or whose source header is no longer tagged
                        // are removed; rows from headers still tagged stay.
                        var stt_rec_pn = dtbs[i]["stt_rec_pn"].ToString().Trim();
                        if (stt_rec_pn == "" || !drvs.Any(x => x["stt_rec"].ToString() == stt_rec_pn))
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(dtbs[i].Row);
                    }
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                    // The stt_rec0 given here is provisional; all rows are renumbered after the
                    // append.
                    var i1 = 1;
                    foreach (DataRowView dr1 in tbCT.DefaultView)
                    {
                        var dtbRow = StartUpTrans.DsTrans.Tables[1].NewRow();
                        // Document-level fields come from the first visible row of the transaction
                        // header table.
                        dtbRow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                        dtbRow["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, i1++);
                        dtbRow["ma_ct"] = StartUpTrans.Ma_ct;
                        dtbRow["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                        dtbRow["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        // The source's base-currency price and amount fill both the
                        // foreign-currency and local fields of the new line.
                        dtbRow["so_luong"] = dr1["so_luong"];
                        dtbRow["gia_nt"] = dr1["gia_nt0"];
                        dtbRow["tien_nt"] = dr1["tien_nt0"];
                        dtbRow["gia"] = dr1["gia0"];
                        dtbRow["tien"] = dr1["tien0"];
                        dtbRow["ton13"] = DBNull.Value;
                        dtbRow["ma_nx_i"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"];
                        dtbRow["ma_vt"] = dr1["ma_vt"];
                        dtbRow["ten_vt"] = dr1["ten_vt"];
                        dtbRow["ten_vt2"] = dr1["ten_vt2"];
                        dtbRow["ma_kho_i"] = dr1["ma_kho_i"];
                        dtbRow["dvt"] = dr1["dvt"];
                        dtbRow["gia_ton"] = dr1["gia_ton"];
                        dtbRow["vt_ton_kho"] = dr1["vt_ton_kho"];
                        dtbRow["sua_tk_vt"] = dr1["sua_tk_vt"];
                        dtbRow["tk_vt_dmvt"] = dr1["tk_vt"];
                        dtbRow["tk_vt"] = dr1["tk_vt"];
                        dtbRow["sl_min"] = dr1["sl_min"];
                        dtbRow["sl_dm"] = 0;
                        dtbRow["stt_rec_pn"] = dr1["stt_rec"];
                        dtbRow["stt_rec0_pn"] = dr1["stt_rec0"];
                        dtbRow["so_pn"] = dr1["so_ct"];
                        dtbRow["ngay_pn"] = dr1["ngay_ct"];
                        dtbRow["ma_kh_pn"] = dr1["ma_kh"];
                        dtbRow["dmvt_dvt"] = dr1["dmvt_dvt"];
                        dtbRow["dmvt_dvt_hai"] = dr1["dmvt_dvt_hai"];
                        dtbRow["lot_nbr"] = dr1["lot_nbr"];
                        dtbRow["han_sd_lot"] = dr1["han_sd_lot"];
                        StartUpTrans.DsTrans.Tables[1].Rows.Add(dtbRow);
                    }

                    var i2 = 1;
                    // Rows are ordered by source number right-aligned to 30 characters, then date
                    // as yyyyMMdd, then source keys, so "9" sorts before "10" when the numbers are
                    // of equal kind.
                    var sortedRows =
                        StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                            .OrderBy(x =>
                                x["so_pn"].ToString().Trim().PadLeft(30) +
                                ((DateTime)x["ngay_pn"]).ToString("yyyyMMdd") + x["stt_rec_pn"].ToString() +
                                x["stt_rec0_pn"].ToString())
                            .ToArray();
                    // stt_rec0 is reassigned from 1 upward in that order, so kept rows and new
                    // rows share one sequence.
                    foreach (var dr1 in sortedRows)
                        dr1["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, i2++);

                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
                // The form closes even when the rebuild threw, after the error has been logged.
                Close();
            }
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The comparison needs Control alone, so Ctrl+Shift+A does not tag all rows.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            // A bare Space toggles the tag on the active header row.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space))
                    SelectEntry();
            }
        }

        private void SelectEntry()
        {
            var dr = GrdBrowse.ActiveRecord as DataRecord;
            if (dr == null) return;
            if (dr.RecordType != RecordType.DataRecord) return;
            var cell = dr.Cells["tag"];
            // An empty tag is set to false; otherwise true and false swap.
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !((bool)cell.Value) ? true : false;
        }

        private void SelectAll(bool tag)
        {
            // Covers every record in the header grid, including any hidden by a filter.
            for (var i = 0; i < GrdBrowse.Records.Count; i++)
            {
                var dr = GrdBrowse.Records[i] as DataRecord;
                dr.Cells["tag"].Value = tag;
                // Ending edit mode and updating the record push the value into the underlying
                // DataRow, where the OK handler reads it through the DataView.
                dr.Cells["tag"].EndEditMode();
                dr.Update();
            }
        }
    }
}

/*
 * Keeps the first record of the GrdCtgt grid in step with text boxes on the form, and brings rows
 * chosen in the FrmTimPN and FrmView_pn dialogs into the detail data or takes them back out. All
 * of it works on StartUpTrans.DsTrans, using row 0 of the Tables[0] view, the Tables[1] detail
 * rows and the Tables[2] rows that are cleared before GrdCtgt gets a fresh record. Most handlers
 * act only while IsInEditMode.Value is true and the grid has a record, and they copy the box text
 * into one named cell of record 0. btnChonpn_Click clears database links for the current detail
 * rows, replaces them with the dialog's rows, renumbers them and writes summary strings into
 * Tables[0]. btnChonHuypn_Click removes the detail rows that belong to the chosen sources and
 * rebuilds that summary from what is left.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using static JalroTra.Sys;
using SmErrorLib;
using SmReport;
using SmVoucherLib;
using System.Data.SqlClient;

namespace Poctpn3
{
    /// <summary>
    /// Interaction logic for FrmPoctpn3.xaml
    /// </summary>
    public partial class FrmPoctpn3 : FormTrans
    {
        /// <summary>
        /// When the box is checked, txtT_thue_nt becomes a tab stop and takes focus so its amount
        /// can be typed; otherwise focus returns to txtMa_kh. Both flags are then read from the two
        /// checkboxes themselves, not from sender, so one click keeps IsCheckedSua_tkthue and
        /// IsCheckedSua_Thue matched to ChkSuaHtThue and ChkSuaTienThue.
        /// </summary>
        private void ChkSuaTienThue_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.CheckBox).IsChecked == true) { txtT_thue_nt.IsTabStop = true; txtT_thue_nt.Focus(); }
            else  txtMa_kh.IsFocus = true;

            IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;

        }

        /// <summary>
        /// Unchecking in edit mode runs Update_thue_rc on every grid record and then Sum_ALL, so
        /// each record is recalculated from its own data again; outside edit mode nothing is
        /// touched.
        /// </summary>
        private void ChkSuaTienThue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            foreach (DataRecord  row in GrdCtgt.Records)
            {
                Update_thue_rc(row);
            }
            Sum_ALL();
        }

        /// <summary>
        /// Only record 0 receives the trimmed tk_thue_no value; other records keep their own. The
        /// count check keeps Records[0] from being read on an empty grid.
        /// </summary>
        private void txtTk_thue_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && GrdCtgt.Records.Count > 0)
            { 
            DataRecord selectedRecord = GrdCtgt.Records[0] as DataRecord;
            selectedRecord.Cells["tk_thue_no"].Value = txtTk_thue_no.Text.Trim();
            }
        }

        /// <summary>
        /// The same first-record pattern as above, except that the text is written untrimmed.
        /// </summary>
        private void txtma_thck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && GrdCtgt.Records.Count > 0)
            {
                var firstRecord = GrdCtgt.Records[0] as DataRecord;
                firstRecord.Cells["ma_thck"].Value = txtma_thck.Text;
            }
        }

        /// <summary>
        /// Uses the routed LostFocus event rather than a preview event, and writes han_tt
        /// untrimmed.
        /// </summary>
        private void txtHan_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value && GrdCtgt.Records.Count > 0)
            {
                var firstRecord = GrdCtgt.Records[0] as DataRecord;
                firstRecord.Cells["han_tt"].Value = txtHan_tt.Text;
            }
        }

        /// <summary>
        /// The value from txtTk_thue_co goes into the tk_du cell; no cell is named after the box.
        /// </summary>
        private void txtTk_thue_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && GrdCtgt.Records.Count > 0)
            {
                DataRecord selectedRecord = GrdCtgt.Records[0] as DataRecord;
                selectedRecord.Cells["tk_du"].Value = txtTk_thue_co.Text.ToString();
            }
        }

        /// <summary>
        /// Static property-changed callback: sender is the form itself, so its controls are reached
        /// through the cast. The new value, trimmed, is written both to txtGc_thue and to ghi_chu
        /// of record 0, so the box and the cell show the same text.
        /// </summary>
        private static void Update_Gc_thue(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            FrmPoctpn3 thue = sender as FrmPoctpn3;
            if (IsInEditMode.Value && thue.GrdCtgt.Records.Count > 0)
            {
                    thue.txtGc_thue.Text = args.NewValue.ToString().Trim();
                    var firstRecord = thue.GrdCtgt.Records[0] as DataRecord;
                    firstRecord.Cells["ghi_chu"].Value = args.NewValue.ToString().Trim();
            }
        }

        /// <summary>
        /// Same two-way write as Update_Gc_thue, for txtma_thck and the ma_thck cell of record 0.
        /// </summary>
        private static void Update_ma_thck(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            FrmPoctpn3 thue = sender as FrmPoctpn3;
            if (IsInEditMode.Value && thue.GrdCtgt.Records.Count > 0)
            {
                    thue.txtma_thck.Text = args.NewValue.ToString().Trim();
                    var firstRecord = thue.GrdCtgt.Records[0] as DataRecord;
                    firstRecord.Cells["ma_thck"].Value = args.NewValue.ToString().Trim();
            }
        }

        /// <summary>
        /// PreviewKeyDown runs before the pressed key changes the box, so the text copied into
        /// ghi_chu is the text as it stood before this key.
        /// </summary>
        private void txtGc_thue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value && GrdCtgt.Records.Count > 0)
            {
                var firstRecord = GrdCtgt.Records[0] as DataRecord;
                firstRecord.Cells["ghi_chu"].Value = txtGc_thue.Text;
            }
        }

        /// <summary>
        /// The work is queued at Background priority, so it runs after the focus change and the
        /// box's own pending updates. It writes ma_ms to record 0, calls Sum_ALL, and recomputes
        /// the t_thue and t_tt values of the Tables[0] row unless so_ct0 is filled in. Example:
        /// t_tien0 = 1000000 and thue_suat = 10 give t_thue = 100000 (rounded to M_ROUND) and t_tt
        /// = 1100000.
        /// </summary>
        private void txtMa_Tc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (IsInEditMode.Value)
                {
                    // An empty grid gets one record from GrdCtgt_AddNewRecord, hidden, followed by
                    // change_Property, so Records[0] exists for the write below.
                    if (GrdCtgt.Records.Count == 0)
                    {
                        GrdCtgt_AddNewRecord(null, null);
                        GrdCtgt.Records[0].Visibility = Visibility.Hidden;
                        change_Property();
                    }


                    var firstRecord = GrdCtgt.Records[0] as DataRecord;
                    firstRecord.Cells["ma_ms"].Value = txtMa_Tc.Text.Trim();
                    Sum_ALL();
                    // A non-empty so_ct0 stops here, after ma_ms and Sum_ALL have run, and leaves
                    // the existing t_thue values in place.
                    var selectedRecord = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    if (!string.IsNullOrEmpty(selectedRecord["so_ct0"].ToString().Trim()))
                        return;
                    // The rate comes from the txtMa_thue lookup only when that lookup found a row;
                    // otherwise the thue_suat already in the row is used.
                    if (txtMa_thue.RowResult != null)
                        selectedRecord["thue_suat"] = txtMa_thue.RowResult["thue_suat"];
                    decimal t_tien_nt0, t_tien0, t_thue_nt, t_thue, t_tt_nt, t_tt, thue_suat;
                    t_tien_nt0 = t_tien0 = t_thue_nt = t_thue = t_tt_nt = t_tt = thue_suat = 0;

                    // On a failed parse TryParse sets its out value to 0, so DBNull or empty cells
                    // (ToString gives "") count as 0.
                    decimal.TryParse(selectedRecord["t_tien_nt0"].ToString(), out t_tien_nt0);
                    decimal.TryParse(selectedRecord["t_tien0"].ToString(), out t_tien0);
                    decimal.TryParse(selectedRecord["thue_suat"].ToString(), out thue_suat);

                    // The _nt and plain amounts are rounded with their own precisions, M_ROUND_NT
                    // and M_ROUND. Example: t_tien_nt0 = 250 and thue_suat = 8 give t_thue_nt = 20
                    // and t_tt_nt = 270.
                    t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt0 * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                    t_thue = LorlaNor.SysFunc.Round(t_tien0 * thue_suat / 100, StartUpTrans.M_ROUND);
                    t_tt_nt = t_tien_nt0 + t_thue_nt;
                    t_tt = t_tien0 + t_thue;

                    selectedRecord["t_thue_nt"] = t_thue_nt;
                    selectedRecord["t_thue"] = t_thue;
                    selectedRecord["t_thue"] = t_thue;
                    selectedRecord["t_tt_nt"] = t_tt_nt;
                    selectedRecord["t_tt"] = t_tt;
                }

            }));
        }

        /// <summary>
        /// ngay_ct0 is taken from the Tables[0] row, not from the text box, so the cell gets
        /// whatever value the row holds at this moment.
        /// </summary>
        private void txtNgay_ct0_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) 
                return;
            
            if (GrdCtgt.Records.Count == 0) 
                return;

            var selectedRecord = GrdCtgt.Records[0] as DataRecord;
            selectedRecord.Cells["ngay_ct0"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"];
        }

        private void txtSo_ct0_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) 
                return;
            if (GrdCtgt.Records.Count == 0)
                return;
            
            var selectedRecord = GrdCtgt.Records[0] as DataRecord;
            selectedRecord.Cells["so_ct0"].Value = txtSo_ct0.Text.Trim();
        }

        /// <summary>
        /// txtky_hieu writes to so_seri0, and only when the first field layout has a field with
        /// that name, so the write is skipped on layouts that lack the column.
        /// </summary>
        private void txtky_hieu_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value || GrdCtgt.Records.Count == 0) 
                return;
            if (!GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == ("so_seri0"))) 
                return;
            var selectedRecord = GrdCtgt.Records[0] as DataRecord;
            selectedRecord.Cells["so_seri0"].Value = txtky_hieu.Text.Trim();
        }

        /// <summary>
        /// Same guard as for so_seri0: mau_hd is written only when the first field layout defines
        /// that field.
        /// </summary>
        private void txtmau_hd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value || GrdCtgt.Records.Count == 0) return;
            if (!GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == ("mau_hd"))) return;
            DataRecord selectedRecord = GrdCtgt.Records[0] as DataRecord;
            selectedRecord.Cells["mau_hd"].Value = txtmau_hd.Text.Trim();
        }

        /// <summary>
        /// Opens FrmTimPN for the current customer code. On OK it unlinks and removes the current
        /// detail rows, copies totals and reference fields from the dialog into the Tables[0] row,
        /// adds one detail row for each dialog detail, and rebuilds the numbering and summary
        /// fields. The Tables[2] reset after that block runs whether or not the dialog returned OK.
        /// </summary>
        private void btnChonpn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value) 
                return;
            try
            {
                var makh = txtMa_kh.Text.Trim();
                FrmTimPN frm = new FrmTimPN(makh);
                frm.ButtonValue = 0;
                frm.ShowDialog();
                if (frm.isOk)
                {
                    // ToTable(true, …) yields distinct stt_rec/so_ct/stt_rec_pn combinations, so
                    // each combination is unlinked in the database once rather than once per
                    // detail row.
                    string[] fieldstring = { "stt_rec", "so_ct", "stt_rec_pn" };
                    var dv = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable(true, fieldstring).DefaultView;
                    foreach (DataRowView item in dv)
                    {
                        // The table to update is picked by characters 1 to 3 of stt_rec_pn: "PNA"
                        // picks PH71, anything else PH77. Substring(1, 3) needs a key of at least
                        // four characters.
                        var loai = "PH77";
                        var querry = "";
                        var gg = item["stt_rec_pn"].ToString().Substring(1, 3);
                        if (gg.Equals("PNA")) 
                        {
                            loai = "PH71";
                        }
                        querry = "UPDATE " + loai + " SET stt_rec_vc33 = '', so_ct_vc33 = '' WHERE stt_rec = @stt_rec";
                        var sq = new SqlCommand(querry);
                        sq.Parameters.AddWithValue("@stt_rec", item["stt_rec_pn"].ToString());
                        Sql.ExcuteNonQuery(sq);
                    }
                    // The count is read once and row 0 is deleted that many times, because each
                    // delete shifts the view. AcceptChanges then drops rows left in the Deleted
                    // state, so Tables[1] ends up empty.
                    var countdu = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                    for (int ii = 0; ii < countdu; ii++) StartUpTrans.DsTrans.Tables[1].DefaultView.Delete(0);
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    var madt = ""; var ma_nt_pn = "";
                    // The sums use the dialog view's RowFilter as the Compute filter, so only rows
                    // visible in the dialog count. A sum over no rows yields DBNull, which
                    // TryParse turns into 0.
                    if (frm.dsPn.Tables[0].DefaultView.Count != 0)
                    {
                        madt = cbMa_nt.Text.ToUpper();
                        ma_nt_pn = frm.dsPn.Tables[0].DefaultView[0]["ma_nt"].ToString().ToUpper();
                        decimal t_tien_nt0, t_tien0, t_cp_nt, t_cp;
                        t_tien_nt0 = t_tien0 = t_cp_nt = t_cp = 0;
                        decimal.TryParse(frm.dsPn.Tables[0].Compute("sum(t_tien_nt0)", frm.dsPn.Tables[0].DefaultView.RowFilter).ToString(), out t_tien_nt0);
                        decimal.TryParse(frm.dsPn.Tables[0].Compute("sum(t_tien0)", frm.dsPn.Tables[0].DefaultView.RowFilter).ToString(), out t_tien0);
                        decimal.TryParse(frm.dsPn.Tables[0].Compute("sum(t_cp_nt)", frm.dsPn.Tables[0].DefaultView.RowFilter).ToString(), out t_cp_nt);
                        decimal.TryParse(frm.dsPn.Tables[0].Compute("sum(t_cp)", frm.dsPn.Tables[0].DefaultView.RowFilter).ToString(), out t_cp);
                        // When the upper-cased cbMa_nt text equals StartUpTrans.M_ma_nt0, the _nt
                        // totals are replaced by their plain counterparts. Example: t_tien0 =
                        // 5000000 and t_tien_nt0 = 200 both become 5000000.
                        if (madt.Equals(StartUpTrans.M_ma_nt0))
                        {
                            t_tien_nt0 = t_tien0;
                            t_cp_nt = t_cp;
                        }
                        // The reference fields come from the first dialog row only, while the
                        // amounts above are sums over every filtered row.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_pn"] = frm.dsPn.Tables[0].DefaultView[0]["ngay_ct"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_pn"] = frm.dsPn.Tables[0].DefaultView[0]["so_ct"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pn"] = frm.dsPn.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_pn"] = frm.dsPn.Tables[0].DefaultView[0]["ma_kh"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_pn"] = frm.dsPn.Tables[0].DefaultView[0]["ten_kh"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_pn2"] = frm.dsPn.Tables[0].DefaultView[0]["ten_kh2"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] = t_tien_nt0;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] = t_tien0;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"] = t_cp_nt;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"] = t_cp;
                    }
                    else
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_pn"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pn"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_pn"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_pn"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_pn2"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] = 0;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] = 0;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"] = 0;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"] = 0;
                    }
                    // Each dialog row is put into a clone of its own table and merged into an
                    // empty clone of Tables[1] with MissingSchemaAction.Ignore. Only columns that
                    // both tables share carry over, and the merged row's values fill newrow. If
                    // the merge gives no row, newrow keeps its defaults.
                    for (int i = 0; i < frm.dsPn.Tables[1].DefaultView.Count; i++)
                    {
                        var rowpn = frm.dsPn.Tables[1].DefaultView[i].Row;
                        var newrow = StartUpTrans.DsTrans.Tables[1].NewRow();
                        var dtnew = frm.dsPn.Tables[1].Clone();
                        dtnew.Rows.Add(rowpn.ItemArray);
                        var dtupdate = StartUpTrans.DsTrans.Tables[1].Clone();
                        dtupdate.Merge(dtnew, true, MissingSchemaAction.Ignore);
                        if (dtupdate.Rows.Count > 0)
                            newrow.ItemArray = dtupdate.Rows[0].ItemArray;
                        // These assignments must stay in this order: stt_rec_pn and stt_rec0_pn
                        // copy the dialog's own keys before stt_rec is replaced with the Tables[0]
                        // row's stt_rec.
                        newrow["cp_ck"] = 1;
                        newrow["stt_rec_pn"] = newrow["stt_rec"];
                        newrow["stt_rec0_pn"] = newrow["stt_rec0"];
                        newrow["so_pn"] = newrow["so_ct"];
                        newrow["ngay_pn"] = newrow["ngay_ct"];
                        newrow["ma_kh_pn"] = rowpn["ma_kh"].ToString();
                        newrow["loai_vt"] = rowpn["loai_vt"];
                        newrow["ma_kh_i"] = rowpn["ma_kh_i"];
                        newrow["tk_i"] = rowpn["tk_i"];
                        newrow["loai_pb_i"] = rowpn["loai_pb"];
                        newrow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                        // Amount columns pass through ParseDecimal with 0 as its second argument;
                        // the gia_nt0 and gia0 prices are copied as they are.
                        newrow["tien_nt0"] = ParseDecimal(rowpn["tien_nt0"], 0);
                        newrow["cp_nt"] = ParseDecimal(rowpn["cp_nt"], 0);
                        newrow["tien0"] = ParseDecimal(rowpn["tien0"], 0);
                        newrow["cp"] = ParseDecimal(rowpn["cp"], 0);
                        newrow["gia_nt0"] = rowpn["gia_nt0"];
                        newrow["gia0"] = rowpn["gia0"];
                        newrow["gia"] = newrow["gia"] ;
                        newrow["gia_nt"] = newrow["gia_nt"];
                        // The same M_ma_nt0 rule as for the totals, applied per row: each _nt
                        // amount and price takes its plain counterpart.
                        if (madt.Equals(StartUpTrans.M_ma_nt0))
                        {
                            newrow["tien_nt0"] = newrow["tien0"];
                            newrow["cp_nt"] = newrow["cp"];
                            newrow["gia_nt0"] = newrow["gia0"];
                            newrow["gia_nt"] = newrow["gia"];

                        }

                        // A separate AutoCompleteTextBox on list "dmkho2" looks up ma_kho_i.
                        // dia_chi_kho is set only when the lookup finds a row that has a dia_chi
                        // column.
                        var amaktdc = new AutoCompleteTextBox();
                        amaktdc.ListID = "dmkho2";
                        amaktdc.Text = rowpn["ma_kho_i"].ToString().Trim();
                        amaktdc.SearchInit();
                        if (amaktdc.RowResult != null && amaktdc.RowResult.Table.Columns.Contains("dia_chi"))
                            newrow["dia_chi_kho"] = amaktdc.RowResult["dia_chi"];
                        StartUpTrans.DsTrans.Tables[1].Rows.Add(newrow);
                    }
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0) TabInfo.SelectedIndex = 0;
                    // The view is sorted by ma_vt, so_pn and taken as an array before renumbering,
                    // so stt_rec0 runs 1, 2, 3… through M_FORMAT_STT_REC0 in that sorted order.
                    StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "ma_vt,so_pn";
                    int m = 1;
                    var detailRows = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
                    foreach (var dr in detailRows) dr["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, m++);
                    // Each row gives a key of so_pn, stt_rec_pn and characters 1 to 3 of
                    // stt_rec_pn joined by underscores. Distinct leaves one key per source, so two
                    // detail rows from one source count once.
                    var rows = from stepnbr in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>() 
                               select string.Format("{0}_{1}_{2}", stepnbr["so_pn"].ToString().Trim(), stepnbr["stt_rec_pn"].ToString().Trim(), stepnbr["stt_rec_pn"].ToString().Trim().Substring(1, 3)) into idDist 
                               select idDist;
                    var trows = rows.Distinct().ToArray();
                    // The list shown to the user keeps only the text before the first underscore
                    // of each key, that is so_pn.
                    var rowss = from stepnbr in trows select string.Format("{0}", stepnbr.Substring(0, stepnbr.IndexOf("_")));
                    var listPn = string.Join(", ", rowss.ToArray());
                    var flPn = string.Join(", ", trows.ToArray());
                    // nhieu_pn is the number of distinct keys, pn_info the so_pn list joined by ",
                    // ", and pn_info_bs the full keys.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["nhieu_pn"] = rowss.Count();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_info"] = listPn;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_info_bs"] = flPn;
                }
                // The Tables[2] view is emptied one row at a time, and the deletions are committed
                // before GrdCtgt_AddNewRecord, UpdateRowone_ctgt and Sum_ALL rebuild a single
                // record; use_thue is then set to "1".
                while (StartUpTrans.DsTrans.Tables[2].DefaultView.Count != 0)
                {
                    StartUpTrans.DsTrans.Tables[2].Rows.Remove(StartUpTrans.DsTrans.Tables[2].DefaultView[0].Row);
                }
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                GrdCtgt_AddNewRecord(null, null);
                UpdateRowone_ctgt();
                Sum_ALL();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["use_thue"] = "1";
                change_Property();
                // Only an empty txtMa_kh is filled from the dialog. If the lookup finds nothing
                // the method returns, which also skips the Check_CtrowNum update below.
                if (string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
                {
                    txtMa_kh.Text = frm.txtMa_kh.Text;
                    txtMa_kh.SearchInit();
                    if (txtMa_kh.RowResult == null)
                        return;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh"] =
                        txtMa_kh.RowResult["ten_kh"].ToString().Trim();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh2"] =
                        txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"] =
                        txtMa_kh.RowResult["ma_so_thue"].ToString().Trim();

                    // ong_ba is filled only when empty, ma_nx keeps a typed txtMa_nx value over
                    // the lookup's tk, and dia_chi is replaced only by a non-empty lookup value.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString().Trim()))
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"] =
                            txtMa_kh.RowResult["doi_tac"].ToString().Trim();
                    }
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"] = string.IsNullOrEmpty(txtMa_nx.Text.Trim())
                        ? txtMa_kh.RowResult["tk"].ToString().Trim()
                        : txtMa_nx.Text.Trim();

                    if (!string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi"] =
                            txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                    }

                    loaddataDu13();
                }

                // Check_CtrowNum is true exactly when the Tables[1] view has rows.
                Check_CtrowNum.Value = (StartUpTrans.DsTrans.Tables[1].DefaultView.Count != 0);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Runs only when StartUp.M_CP_NHIEU_PN_CK is "1" and the form is in edit mode. It builds
        /// an OR filter from the distinct stt_rec_pn values in the details; with no details the
        /// filter is "1 = 0", which matches no rows.
        /// </summary>
        private void btnChonHuypn_Click(object sender, RoutedEventArgs e)
        {
            if (StartUp.M_CP_NHIEU_PN_CK != "1") return;
            if (!IsInEditMode.Value)
                return;
            try
            {
                IEnumerable<string> conditions =
                    (from stepnbr in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                    select string.Format("stt_rec = '{0}'", stepnbr["stt_rec_pn"].ToString().Trim()) into idDist
                    select idDist).Distinct();
                string wherepn = string.Join(" OR ", conditions.ToArray());
                if (wherepn == "") wherepn = "1 = 0";
                FrmView_pn frm = new FrmView_pn(wherepn, 1);
                if (StartUpTrans.M_LAN != "V") frm.Title = "Voucher list";
                frm.ShowDialog();
                if (frm.isOk)
                {
                    // A chosen row matches a detail row when the detail's stt_rec equals the
                    // current stt_rec and its stt_rec_pn equals the chosen stt_rec. Matches are
                    // collected into an array before removal so the row collection is not changed
                    // while it is being enumerated.
                    IEnumerable<DataRowView> huybo = frm.dsPn.Tables[0].DefaultView.Cast<DataRowView>();
                    if (huybo.Count() == 0) return;
                    var stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    var items = StartUpTrans.DsTrans.Tables[1].Rows.Cast<DataRow>()
                                .Where(
                                    x =>
                                        huybo.Any(a => x["stt_rec"].ToString() == stt_rec && x["stt_rec_pn"].ToString() == a["stt_rec"].ToString()))
                                .ToArray();
                    foreach (var item in items)
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(item);
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    var dr = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
                    // With no detail rows left, the summary and reference fields are cleared and
                    // ngay_pn is set to DBNull. Otherwise pn_info lists distinct "(so_pn,
                    // dd-MM-yyyy date, ma_kh_pn)" entries, and the single-value fields come from
                    // the first remaining row.
                    if (dr.Length == 0)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["nhieu_pn"] = 0;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_info"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_pn"] = DBNull.Value;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_pn"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pn"] = "";
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_pn"] = "";
                    }
                    else
                    {
                        var rlQuery = from stepnbr in dr
                                      select
                                          string.Format("({0}, {1:dd-MM-yyyy}, {2})", stepnbr["so_pn"].ToString().Trim(),
                                              stepnbr["ngay_pn"], stepnbr["ma_kh_pn"].ToString().Trim());

                        // Rows that share so_pn, ngay_pn and ma_kh_pn produce one entry, so
                        // nhieu_pn counts entries, not rows.
                        var rowsQv = rlQuery.Distinct();
                        var flPn = string.Join(", ", rowsQv.ToArray());
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["nhieu_pn"] = rowsQv.Count();
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_info"] = flPn;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_pn"] = dr[0]["ngay_pn"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_pn"] = dr[0]["so_pn"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pn"] = dr[0]["stt_rec_pn"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_pn"] = dr[0]["ma_kh_pn"].ToString();
                    }
                    // Tables[2] rows are removed one at a time while GrdCtgt still shows records.
                    // Unlike btnChonpn_Click, no new grid record is added before Sum_ALL runs and
                    // the first tab is selected.
                    while (GrdCtgt.Records.Count != 0)
                    {
                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(StartUpTrans.DsTrans.Tables[2].DefaultView[0].Row);
                    }
                    Sum_ALL();
                    TabInfo.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}

/*
 * Handles editing of the GrdCt detail grid and keeps the header row in step with it. When a cell
 * leaves edit mode, GrdCt_EditModeEnded fills dependent cells from the lookup row of the edited
 * field and recalculates tien_nt and tien for the line. For some fields it posts UpdateTonKho at
 * background priority, so that call runs after the edit work finishes. Amount changes flow into
 * UpdateTotal, which sums the table "D" rows sharing the stt_rec of the first row in table "M"'s
 * default view and writes the totals back to that row. NewRowCt builds the next detail row,
 * numbered after the highest existing stt_rec0, and is reached from the grid's add-new handler and
 * from Ctrl+N.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Themes;
using JalroTra;
using JalroTra.ControlLib;
using static JalroTra.Sys;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;
using LorlaNor;
using System.Windows.Threading;
using System.Data.SqlClient;

namespace Insoctpxf
{
    public partial class FrmInsoctpxf : FormTrans
    {
        #region New Initialize

        /// <summary>
        /// Dispatches on the lower-cased, trimmed name of the edited field. Nothing runs unless the
        /// form is in edit mode, a cell is active and the row is not deleted. Any exception is
        /// logged through ErrorLog.CatchMessage rather than thrown to the grid.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e) {
            try {

                if (!IsInEditMode.Value) return;
                DataRowView drM = StartUpTrans.DsTrans.Tables["M"].DefaultView [0];
                decimal decTyGia = 0;
                decimal.TryParse(StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["ty_gia"].ToString(), out decTyGia);
                DataRecord record = e.Cell.Record;
                DataRowView dr = record.DataItem as DataRowView;
                if (IsEditMode && GrdCt.ActiveCell != null && !(dr.Row.RowState == DataRowState.Deleted)) {
                    var Cells = e.Cell.Record.Cells;
                    switch (e.Cell.Field.Name.ToLower().Trim()) {
                        case "ma_vt":
                            // A null editor value returns from the whole handler, not just this
                            // case.
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox txtma_vt_i = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            // A changed ma_vt goes to OnMa_vt_Changed. An unchanged one only
                            // re-runs the ma_kho_i lookup of the same row and checks it with
                            // CheckDmfixDmkho.
                            if (txtma_vt_i.IsDataChanged) OnMa_vt_Changed(e.Cell, txtma_vt_i);
                            else {
								if (IsEditMode) {
									var ma_kho_i = CellValuePresenter.FromCell(Cells["ma_kho_i"]);
									var txt_ma_kho_i = ControlFunction.GetAutoCompleteControl(ma_kho_i.Editor as ControlHostEditor);
									if (txt_ma_kho_i != null) {
										txt_ma_kho_i.SearchInit();
										CheckDmfixDmkho(txt_ma_kho_i);
									}
                                }
                            }
                            break;
                        case "dvt":
                            if (e.Editor.Value == null) return;
                            // Background priority defers UpdateTonKho until the dispatcher has
                            // finished the current edit work.
                            Dispatcher.BeginInvoke(new Action(() => { UpdateTonKho(e.Cell.Record); }), DispatcherPriority.Background);
                            break;
                        case "ma_kho_i":
                            if (e.Editor.Value == null) return;
                            var txt_ma_vt = CellValuePresenter.FromCell(Cells["ma_vt"]).Editor as ControlHostEditor;
                            AutoCompleteTextBox txtma_vt1 = ControlFunction.GetAutoCompleteControl(txt_ma_vt);
                            // SearchInit is called only when the ma_vt lookup has no row yet, so
                            // that RowResult can be filled before it is read below.
                            if (txtma_vt1.RowResult == null) txtma_vt1.SearchInit();
                            if (txtma_vt1.RowResult != null) {
                                // tk_vt is taken from the ma_vt row only when its sua_tk_vt is 0.
                                // A DBNull sua_tk_vt leaves tk_vt as it is.
                                if (txtma_vt1.RowResult["sua_tk_vt"]!=DBNull.Value) {
                                    if (Convert.ToDecimal(txtma_vt1.RowResult["sua_tk_vt"]) == 0)
                                        Cells["tk_vt"].Value = txtma_vt1.RowResult["tk_vt"];
                                }
                            }
                            AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            if (txt != null) {
                                txt.SearchInit();            
                                if (txt.RowResult != null) {
                                    // A non-blank tk_dl on the ma_kho_i row then overwrites tk_vt,
                                    // so it takes precedence over the value set from ma_vt above.
                                    // dia_chi_kho is copied only if the lookup table has a dia_chi
                                    // column.
                                    if (txt.RowResult["tk_dl"] != DBNull.Value  && !string.IsNullOrEmpty(txt.RowResult["tk_dl"].ToString().Trim())) {
                                        Cells["tk_vt"].Value = txt.RowResult["tk_dl"];
                                        if (txt.RowResult.Table.Columns.Contains("dia_chi")) Cells["dia_chi_kho"].Value = txt.RowResult["dia_chi"];
                                    }   
                                }
                            }
                            Dispatcher.BeginInvoke(new Action(() => { UpdateTonKho(e.Cell.Record); }), DispatcherPriority.Background);
                            break;
                        case "so_luong":
                            if (e.Editor.Value == null) return;
                            // An unchanged so_luong skips recalculation, so leaving the cell again
                            // does not rewrite the amounts.
                            if (!e.Cell.IsDataChanged) break;
                            decimal so_luong1 = 0, gia_nt1 = 0, tien_nt1 = 0, gia1 = 0, tien1 = 0;
                            #region Sửa: Thêm check nếu vật tư chọn là NTXT thì bắt buộc nhập số lượng > 0
                            decimal.TryParse(Cells["so_luong"].Value.ToString(), out so_luong1);
                            AutoCompleteTextBox txtma_vtSL = ControlFunction.GetAutoCompleteControl(CellValuePresenter.FromCell(Cells["ma_vt"]).Editor as ControlHostEditor);
                            // When the ma_vt row's gia_ton is 3 and so_luong is 0, a message is
                            // shown and focus is posted back to the so_luong cell. The return
                            // skips every amount update. int.Parse throws on a non-integer
                            // gia_ton, and the outer catch logs it.
                            if (txtma_vtSL.RowResult!=null && txtma_vtSL.RowResult["gia_ton"] != DBNull.Value)
                                if (int.Parse(txtma_vtSL.RowResult["gia_ton"].ToString()) == 3 && so_luong1 == 0)
                                {
                                    ExMessageBox.Show(1130, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                                    {
                                        GrdCt.ActiveCell = Cells["so_luong"];
                                        GrdCt.Focus();
                                    }));
                                    return;
                                }

                            #endregion
                            // Amounts below are rewritten only when the product is non-zero, so a
                            // zero so_luong or price leaves the stored tien_nt and tien in place.
                            if (so_luong1 == 0) { dr["gia_nt"] = 0; dr["gia"] = 0; }
                            decimal.TryParse(dr["gia_nt"].ToString(), out gia_nt1);
                            // Precision is M_ROUND_NT when txtma_nt differs from Option.M_MA_NT0
                            // and M_ROUND when it matches. Example: so_luong 4 and gia_nt 2.5
                            // store SysFunc.Round(10, precision) in tien_nt.
                            if (so_luong1 * gia_nt1 != 0)
                                if (!txtma_nt.Text.Trim().Equals(Option.M_MA_NT0)) dr["tien_nt"] = SysFunc.Round(so_luong1 * gia_nt1, StartUpTrans.M_ROUND_NT);
                                else dr["tien_nt"] = SysFunc.Round(so_luong1 * gia_nt1, StartUpTrans.M_ROUND);
                            decimal.TryParse(dr["gia"].ToString(), out gia1);
                            if (so_luong1 * gia1 != 0) dr["tien"] = SysFunc.Round(so_luong1 * gia1, StartUpTrans.M_ROUND);
                            decimal.TryParse(dr["tien_nt"].ToString(), out tien_nt1);
                            // When txtma_nt equals M_MA_NT0, tien is reset from tien_nt and
                            // replaces the so_luong * gia value from the line before.
                            if (this.txtma_nt.Text.Trim().Equals(Option.M_MA_NT0)) dr["tien"] = SysFunc.Round(tien_nt1, StartUpTrans.M_ROUND);
                            // UpdateTienThue works on the recalculated amounts, and UpdateTotal
                            // then refreshes the header.
                            UpdateTienThue(e.Cell.Record);
                            UpdateTotal();
                            break;
                        case "ma_vv_i":
                            if (!e.Cell.IsDataChanged) break;
                            Dispatcher.BeginInvoke(new Action(() => { UpdateTonKho(e.Cell.Record); }), DispatcherPriority.Background);
                            // ma_td4_i is looked up only when the first field layout has both
                            // ma_vv_i and ma_td4_i. A get_matd4 result of "FALSE" leaves the cell
                            // unchanged.
                            var fiel = e.Cell.DataPresenter.FieldLayouts[0].Fields;
                            if (fiel.Any(x => x.Name == "ma_vv_i") && fiel.Any(x => x.Name == "ma_td4_i"))
                            {
                                var ma_td4 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, Cells["ma_vt"].Value.ToString().Trim(), Cells["ma_vv_i"].Value.ToString().Trim());
                                if (!ma_td4.Equals("FALSE")) Cells["ma_td4_i"].Value = ma_td4;
                            } break;
                        case "ma_thue_i":
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox txtTk = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            DataRow rowTk = txtTk.RowResult as DataRow;
                            // The tax cells are copied only when the ma_thue_i value actually
                            // changed and its lookup row exists.
                            if (!txtTk.IsDataChanged) break;
                            if (rowTk != null) {
                                Cells["tk_thue_i"].Value = rowTk["tk_thue_co"].ToString().Trim();
                                Cells["thue_suati"].Value = rowTk["thue_suat"];
                                Cells["loai_tk_thue"].Value = rowTk["loai_tk_co"];
                                UpdateTienThue(e.Cell.Record);
                            } break;
                    }
                }
            } catch (Exception ex) { 
                ErrorLog.CatchMessage(ex); 
            }
        }

        /// <summary>
        /// Same as UpdateTotal(false). With false, the header tax is recomputed only when
        /// txtThue_suat has text and ChkSuaThue is unchecked.
        /// </summary>
        private void UpdateTotal() {
            UpdateTotal(false);
        }

        /// <summary>
        /// Does nothing in View mode or in e-invoice mode. Errors are logged, not thrown.
        /// </summary>
        private void UpdateTotal(bool isdatachanged) {
            try {
                if (currActionTask == ActionTask.View) return;
                if (IsInEInvoice.Value) return;
                // AcceptChanges removes rows marked deleted, so the sums below never read a
                // deleted row. Afterwards no row of "D" reports Added or Modified state.
                StartUpTrans.DsTrans.Tables["D"].AcceptChanges();
                decimal tong_so_luong = 0, ty_gia = 0;
                decimal.TryParse(StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                // Compute returns DBNull when no row matches. Its empty text then fails TryParse,
                // which leaves tong_so_luong at 0.
                Object sum_sl = StartUpTrans.DsTrans.Tables["D"].Compute("sum(so_luong)", "stt_rec= '" + StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["stt_rec"].ToString() + "'");
                decimal.TryParse(sum_sl.ToString(), out tong_so_luong);
                StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_so_luong"] = tong_so_luong;
                decimal t_tien_nt = 0, t_tien = 0;
                // Sum over decimal? skips null tien_nt values. The boxed result is parsed back
                // into t_tien_nt.
                Object sum_tien_nt = StartUpTrans.DsTrans.Tables["D"].AsEnumerable()
                .Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["stt_rec"].ToString())
                .Sum(x => x.Field<decimal?>("tien_nt"));

                if (sum_tien_nt != null) decimal.TryParse(sum_tien_nt.ToString(), out t_tien_nt);
                if (!txtma_nt.Text.Trim().Equals(Option.M_MA_NT0)) t_tien_nt = SysFunc.Round(t_tien_nt, StartUpTrans.M_ROUND_NT);
                else t_tien_nt = SysFunc.Round(t_tien_nt, StartUpTrans.M_ROUND);
                StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_tien_nt"] = t_tien_nt;
                Object sum_tien = StartUpTrans.DsTrans.Tables["D"].AsEnumerable()
                .Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["stt_rec"].ToString())
                .Sum(x => x.Field<decimal?>("tien"));
                if (sum_tien != null) decimal.TryParse(sum_tien.ToString(), out t_tien);
                StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_tien"] = SysFunc.Round(t_tien, StartUpTrans.M_ROUND);
                decimal t_thue_nt = 0, t_thue = 0;
                decimal.TryParse(StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);
                decimal.TryParse(StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_thue"].ToString(), out t_thue);
				// When M_MUTI_TAX_HDDT is "1", the header tax is kept as stored. Otherwise it is
				// recomputed from thue_suat when isdatachanged forces it or the text box condition
				// holds. Example: t_tien 1,000,000 and thue_suat 10 give t_thue = Round(100,000,
				// M_ROUND).
				if(StartUp.M_MUTI_TAX_HDDT != "1")
				{
					if (isdatachanged || (!string.IsNullOrEmpty(this.txtThue_suat.Text) && !ChkSuaThue.IsChecked.Value))
					{
						decimal thue_suat = 0;
						decimal.TryParse(StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["thue_suat"].ToString(), out thue_suat);
						if (!this.txtma_nt.Text.Trim().Equals(Option.M_MA_NT0)) t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
						else t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND);
						t_thue = SysFunc.Round(t_tien * thue_suat / 100, StartUpTrans.M_ROUND);
						StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_thue_nt"] = t_thue_nt;
						StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_thue"] = t_thue;
					}
				}
				// t_tt_nt and t_tt add the tax whether it was recomputed above or read back from
				// the header.
				StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_tt_nt"] = t_thue_nt + t_tien_nt;
                StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["t_tt"] = t_thue + t_tien;
            } catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// On leaving txtMa_thue, copies thue_suat and tk_thue_co from its lookup row into the
        /// header text boxes and skips DBNull columns. A hidden box or e-invoice mode does nothing.
        /// </summary>
        private void txtMa_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if (this.txtMa_thue.Visibility != Visibility.Visible) return;
            if (IsInEInvoice.Value) return;
            if (txtMa_thue.RowResult != null && !string.IsNullOrEmpty(txtMa_thue.Text)) {
                if (txtMa_thue.RowResult["thue_suat"] != DBNull.Value)
                    this.txtThue_suat.Text = txtMa_thue.RowResult["thue_suat"].ToString();
                if (txtMa_thue.RowResult["tk_thue_co"] != DBNull.Value)
                    this.txtTk_thue_co.Text = txtMa_thue.RowResult["tk_thue_co"].ToString();
            }
        }

        #endregion


        #region New Method
        /// <summary>
        /// Adds a row through NewRowCt unless IsEInvoice is set; in that case it returns false
        /// without adding.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
			if (!IsEInvoice) return NewRowCt();
			return false;
		}

		/// <summary>
		/// Returns true only when M_SD_HDDT is "1", the first tkhddt row reached through tkhddtdv
		/// for ma_dvcs has dich_vu_hddt "4", StartUp.qsResult is set, and GetSd_hddt_yn maps the
		/// txtMa_qs row's is_hddt to 1. A null ma_dvcs is sent as an empty string.
		/// </summary>
		private bool IsFastEinvoice(string ma_dvcs)
		{
			txtMa_qs.SearchInit();
			if (StartUp.M_SD_HDDT.Trim().Equals("1"))
			{
				string sql_cmd = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
				SqlCommand cmd = new SqlCommand(sql_cmd);
				cmd.Parameters.AddWithValue("@ma_dvcs", (object)ma_dvcs ?? string.Empty);
				DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
				if (dt.Rows.Count == 0) return false;
				if (dt.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
					if (StartUp.qsResult != null && (int)GetSd_hddt_yn(this.txtMa_qs.RowResult["is_hddt"]) == 1) return true;
					else return false;
				return false;
			}
			return false;
		}

        /// <summary>
        /// Returns false after a message when the IsFastEinvoice case applies and one more row
        /// would pass M_LIMIT_HDDT_CT. It also returns false, after logging, on any exception.
        /// </summary>
        private bool NewRowCt()
        {
			try
            {
				if (IsFastEinvoice(StartUpTrans.DsTrans.Tables["M"].DefaultView[0]["ma_dvcs"].ToString()))
				{
					// Count + 1 is the row total after this add. With a limit of 10 and 10 rows,
					// 11 > 10 blocks the add.
					int row_count_HDDT = StartUpTrans.DsTrans.Tables["D"].DefaultView.Count + 1;
					if (row_count_HDDT > StartUp.M_LIMIT_HDDT_CT)
					{
						ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Information);
						return false;
					}
                }

                DataRowView dr = StartUpTrans.DsTrans.Tables["M"].DefaultView[0];
                string stt_rec = dr["stt_rec"].ToString().Trim();
                DataRow drct = StartUpTrans.DsTrans.Tables["D"].NewRow();
                drct["stt_rec"] = stt_rec;
                int int_stt = 1;
                // The new stt_rec0 is one more than the largest non-deleted stt_rec0 for this
                // stt_rec, or 1 when there is none. A largest of "005" gives 6, formatted by
                // Var.M_FORMAT_STT_REC0. An unparsable value makes TryParse yield 0, so the new
                // number is 1.
                string max_stt_rec0 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec).Max(x => x.Field<string>("stt_rec0"));
                if (max_stt_rec0 != null) { int.TryParse(max_stt_rec0.ToString(), out int_stt); int_stt++; }
                drct["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, int_stt);
                drct["ma_ct"] = StartUpTrans.Ma_ct;
                // ngay_ct falls back to today's date when txtNgay_ct is empty.
                drct["ngay_ct"] = this.txtNgay_ct.Value == null ? (object)DateTime.Now.Date : this.txtNgay_ct.Value;
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0) {
                    // ma_kho_i is copied from the last row in the view's order, so new lines keep
                    // the previous ma_kho_i until it is edited.
                    drct["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[StartUpTrans.DsTrans.Tables[1].DefaultView.Count - 1]["ma_kho_i"];
                }
                // The amount and ton13 columns start at 0 rather than DBNull, so later parses and
                // sums read the new line as zero.
                drct["gia_nt"] = 0;
                drct["gia"] = 0;
                drct["tien_nt"] = 0;
                drct["tien"] = 0;
                drct["ton13"] = 0;
                drct["ton13_dvt_hai"] = 0;
                LoadDmfixDmkho(drct, "ma_kho_i");

                // Free-code fields are carried from the existing rows of the view into the new row
                // while it is still detached.
                FreeCodeFieldLib.CarryFreeCodeFields(StartUp.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables["D"].DefaultView, drct, 1);

                // The row joins "D" only after every column is set, so views bound to the table
                // see it complete.
                StartUpTrans.DsTrans.Tables["D"].Rows.Add(drct);
                return true;
            } catch (Exception ex) { ErrorLog.CatchMessage(ex); return false; }
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // Posted to the dispatcher, so focus moves to txtMa_tc only after the grid finishes
            // its delete handling.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtMa_tc.IsFocus = true;
            }));
        }
		private void GrdCt_KeyDown(object sender, KeyEventArgs e)
		{
			if (!this.IsInEditMode.Value) return;
			// Ctrl+N adds a row, takes the last grid record as the new one, and activates its
			// ma_vt cell.
			if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				NewRowCt();
				GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
				GrdCt.ActiveCell = ((this.GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"]);
			}
		}
		#endregion
	}
}

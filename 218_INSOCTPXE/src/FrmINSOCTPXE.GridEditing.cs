/*
 * Recalculates the line amounts of the detail grid GrdCt and the header totals, all held in
 * StartUpTrans.DsTrans: Tables[0] is the header, read through DefaultView[0], and Tables[1] holds
 * the detail rows. GrdCt_EditModeEnded picks a case by the name of the edited field. It writes
 * derived prices and amounts back into the same record. It then refreshes header totals, either
 * through SumFunction or through UpdateTotal. GrdCt_AddNewRecord creates rows through NewRowCt,
 * which asks IsFastEinvoice whether a line-count limit applies before it numbers and seeds the new
 * row. Each method catches exceptions and passes them to ErrorLog.CatchMessage instead of
 * rethrowing.
 */
namespace INSOCTPXE
{
	#region Using
	using System;
	using System.Data;
	using System.Linq;
	using System.Windows;
	using System.Data.SqlClient;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using LorlaNor;
	using SmDefine;
	using SmErrorLib;
	using SmReport;
	using SmVoucherLib;
	using Infragistics.Windows.DataPresenter;
	using Infragistics.Windows.DataPresenter.Events;
	using Infragistics.Windows.Editors;
	using Infragistics.Windows.Controls;
	using Infragistics.Windows.Ribbon;
	using Infragistics;
	using JalroTra;
	using ControlLib = JalroTra.ControlLib;
    #endregion
	partial class FrmINSOCTPXE
	{
		#region Grid

		private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
		{
			try
			{

				// Leaving a cell outside edit mode changes nothing, so values are never recomputed
				// while only viewing.
				if (!IsInEditMode.Value) return;
				decimal ty_gia = 0;
				Int32 sua_tien = 0;

				// sua_tien and ty_gia come from the header row. If a parse fails the value stays
				// 0, so every amount converted with ty_gia becomes 0, and the "!= 0" guards below
				// then skip writing it.
				Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out sua_tien);
				decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);

				DataRecord record = e.Cell.Record;
				DataRowView dr = record.DataItem as DataRowView;
				// Deleted rows are skipped because reading the current values of a deleted DataRow
				// throws.
				if ((GrdCt.ActiveCell != null) && (dr.Row.RowState != DataRowState.Deleted))
				{
					switch (e.Cell.Field.Name)
					{
						case "ma_vt":
							if (e.Editor.Value == null)
								return;
							// OnMa_vt_Changed runs only when the autocomplete reports a changed
							// value, so leaving the cell without changing it reloads nothing.
							AutoCompleteTextBox theEditor = ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
							if (theEditor.IsDataChanged)
							{
								OnMa_vt_Changed(e.Cell, theEditor);
							}
							break;
						case "tien2":

							if (e.Cell.IsDataChanged)
							{
								// A blank entry is stored as 0 before summing. The header row iRow
								// then gets t_tien2 as the sum of tien2 over Tables[1].
								if (e.Editor.Value == null || e.Editor.Value == null || e.Editor.Value.ToString().Trim() == "")
									e.Cell.Record.Cells["tien2"].Value = 0;

								StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
							}
							break;
						case "ma_vv_i":
							if (e.Cell.IsDataChanged)
							{
								this.UpdateTonKho(e.Cell.Record);
								// ma_td4_i is filled only when both columns exist in the first
								// field layout. A "FALSE" reply from get_matd4 leaves the current
								// value as it is.
								FieldCollection f = e.Cell.DataPresenter.FieldLayouts[0].Fields;
								if (f.Any(x => x.Name == "ma_vv_i") && f.Any(x => x.Name == "ma_td4_i"))
								{
									string tdVT = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim(),
										e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
									if (!tdVT.Equals("FALSE"))
										e.Cell.Record.Cells["ma_td4_i"].Value = tdVT;
								}
							}
							break;
						case "so_luong":

							if (e.Editor.Value == null) return;
							decimal so_luong = 0, gia_nt = 0, gia = 0, tien_nt = 0;

							decimal.TryParse(e.Cell.Record.Cells["so_luong"].Value.ToString(), out so_luong);
							AutoCompleteTextBox theEditor0 = ControlLib.ControlFunction.GetAutoCompleteControl(
								Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"])
									.Editor as ControlHostEditor);
							// For an item whose gia_ton is 3, a quantity of 0 is refused with a
							// message, and the handler returns before any amount is recalculated.
							if (theEditor0.RowResult != null && theEditor0.RowResult["gia_ton"] != DBNull.Value)
								if (int.Parse(theEditor0.RowResult["gia_ton"].ToString()) == 3)
									if (so_luong == 0)
									{
										ExMessageBox.Show(1335,
											"Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!",
											MessageBoxButton.OK, MessageBoxImage.Asterisk);
										return;
									}					

							decimal gia_nt2 = 0, gia2 = 0;
							if (e.Cell.IsDataChanged)
							{

								// A zero quantity clears every price first. All the products below
								// are then 0, so the amount columns are not overwritten and keep
								// their old values.
								if (so_luong == 0)
								{
									e.Cell.Record.Cells["gia_nt2"].Value = 0;
									e.Cell.Record.Cells["gia2"].Value = 0;
									dr["gia_nt"] = 0;
									dr["gia"] = 0;
								}
								decimal.TryParse(dr["gia_nt"].ToString(), out gia_nt);
								// The amount is quantity times price, rounded to M_ROUND_NT when
								// txtma_nt differs from M_MA_NT0 and to M_ROUND otherwise.
								// Example: so_luong 4 and gia_nt 2.5 give tien_nt 10.
								if (so_luong * gia_nt != 0)
									if (!txtma_nt.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
										dr["tien_nt"] = SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND_NT);
									else
										dr["tien_nt"] = SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND);
								gia_nt2 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["gia_nt2"].Value);
								if (so_luong * gia_nt2 != 0)
									if (!txtma_nt.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
										e.Cell.Record.Cells["tien_nt2"].Value = SysFunc.Round((so_luong * gia_nt2), StartUpTrans.M_ROUND_NT);
									else
										e.Cell.Record.Cells["tien_nt2"].Value = SysFunc.Round(so_luong * gia_nt2, StartUpTrans.M_ROUND);

								decimal.TryParse(dr["gia"].ToString(), out gia);
								if (so_luong * gia != 0)
									dr["tien"] = SysFunc.Round(so_luong * gia, StartUpTrans.M_ROUND);

								// gia2 is rebuilt from gia_nt2 and ty_gia but only used for tien2;
								// the gia2 cell is not written here. Example: gia_nt2 2, ty_gia
								// 25000 and so_luong 3 give gia2 50000 and tien2 150000.
								gia2 = SysFunc.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
								if (so_luong * gia2 != 0)
									e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(so_luong * gia2, StartUpTrans.M_ROUND);

								decimal.TryParse(dr["tien_nt"].ToString(), out tien_nt);
								// When txtma_nt equals M_MA_NT0, tien and tien2 are replaced by
								// the _nt amounts, so ty_gia has no effect on them.
								if (txtma_nt.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
									dr["tien"] = SysFunc.Round(tien_nt, StartUpTrans.M_ROUND);							
								decimal tiennt2;
								decimal.TryParse(e.Cell.Record.Cells["tien_nt2"].Value.ToString(), out tiennt2);
								if (txtma_nt.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
									e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(tiennt2, StartUpTrans.M_ROUND);
								// UpdateTotal rebuilds every header total after the row writes
								// above.
								UpdateTotal();
							}
							break;
						case "gia_nt2":

							// Unlike the other cases, this one runs even if the cell value did not
							// change.
							if (e.Editor.Value == null || e.Editor.Value == null || e.Editor.Value.ToString().Trim() == "")
								e.Cell.Record.Cells["gia_nt2"].Value = 0;
							decimal gt = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
							decimal gn_nt2 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["gia_nt2"].Value);
							decimal gia2tmp = SysFunc.Round(gn_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
							// gia2 is written only when both the quantity and the converted price
							// are non-zero.
							if (gt != 0 && gia2tmp != 0)
								e.Cell.Record.Cells["gia2"].Value = gia2tmp;
							decimal tien_nt2 = 0;

							tien_nt2 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["tien_nt2"].Value);

							// Unless sua_tien is "1", tien_nt2 is recomputed as quantity times
							// gia_nt2. When it is "1", the amount already in the cell is kept and
							// only converted with ty_gia.
							if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
							{
								tien_nt2 = SysFunc.Round(gt * gn_nt2, StartUpTrans.M_ROUND_NT);
								if (tien_nt2 != 0)
								{
									e.Cell.Record.Cells["tien_nt2"].Value = tien_nt2;
									StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
								}
							}
							decimal tien2 = SysFunc.Round(tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
							if (tien2 != 0)
							{
								e.Cell.Record.Cells["tien2"].Value = tien2;
								StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
							}
							// These copies replace the converted values just written, so the
							// second pair equals the _nt2 pair and t_tien2 equals t_tien_nt2.
							if (txtma_nt.Text == StartupBase.M_MA_NT0)
							{
								e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
								e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
								StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
							}
							gt = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
							// After a real change, gia2 and dr["gia"] are converted again from
							// their _nt prices with M_ROUND_GIA. They are written only when the
							// quantity and the result are non-zero.
							if (e.Cell.IsDataChanged)
							{
								gn_nt2 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["gia_nt2"].Value);
								decimal gn = JalroTra.Sys.Data.ToDec(dr["gia_nt"]);

								gia2 = SysFunc.Round(gn_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
								gia = SysFunc.Round(gn * ty_gia, StartUpTrans.M_ROUND_GIA);
								if (gt != 0)
								{
									if (gia2 != 0)
										e.Cell.Record.Cells["gia2"].Value = gia2;
									if (gia != 0)
										dr["gia"] = gia;
								}
							}
							break;
						case "tien_nt2":
							if (e.Cell.IsDataChanged)
							{
								if (e.Editor.Value == null || e.Editor.Value == null || e.Editor.Value.ToString().Trim() == "")
									e.Cell.Record.Cells["tien_nt2"].Value = 0;
								decimal tun = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["tien_nt2"].Value);
								decimal sln = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["so_luong"].Value);
								decimal gin_nt2 = JalroTra.Sys.Data.ToDec(e.Cell.Record.Cells["gia_nt2"].Value);
								// A price is derived only when gia_nt2 is still 0. Example:
								// tien_nt2 100 with so_luong 8 gives gia_nt2 12.5. With a zero
								// quantity the price stays 0, which avoids dividing by zero.
								if (gin_nt2 == 0)
								{
									if (sln != 0)
										gin_nt2 = SysFunc.Round(tun / sln, StartUpTrans.M_ROUND_GIA);
									e.Cell.Record.Cells["gia_nt2"].Value = gin_nt2;
									// Here gia2 is rounded with M_ROUND, not M_ROUND_GIA as in the
									// gia_nt2 case.
									e.Cell.Record.Cells["gia2"].Value = (txtma_nt.Text == StartupBase.M_MA_NT0) ? gin_nt2 : SysFunc.Round(gin_nt2 * ty_gia, StartUpTrans.M_ROUND);
								}
								StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
								decimal tun2 = SysFunc.Round(tun * ty_gia, StartUpTrans.M_ROUND);
								if (tun2 != 0)
								{
									e.Cell.Record.Cells["tien2"].Value = tun2;
									StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
								}
								if (txtma_nt.Text == StartupBase.M_MA_NT0)
								{
									e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
									StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt2"];
								}
							}
							break;
						case "dvt":
							if (e.Editor.Value == null)
								return;
							// After a unit change, UpdateTonKho refreshes the row's stock values.
							UpdateTonKho(e.Cell.Record);
							break;
						default:
							break;
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		/// <summary>
		/// Totals cover only detail rows whose stt_rec matches the header's, so rows belonging to
		/// other vouchers in Tables[1] are left out. In View mode the method returns without
		/// writing anything.
		/// </summary>
		private void UpdateTotal()
		{
			try
			{
				if (FormTrans.currActionTask == ActionTask.View)
					return;
				// AcceptChanges removes rows marked Deleted and marks the rest Unchanged. The sums
				// below therefore never read a deleted row, which would throw.
				StartUpTrans.DsTrans.Tables[1].AcceptChanges();
				decimal d2 = 0;
				// Compute returns DBNull when no row matches. Its text is empty, TryParse fails
				// and d2 stays 0.
				decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'").ToString(), out d2);
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = d2;

				decimal dt_nt = 0, dt2_nt = 0, dt = 0, dt2 = 0;
				// Sum over decimal? ignores null cells. The result is turned into text and parsed
				// back into dt_nt.
				if (StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien_nt")) != null)
					decimal.TryParse(StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien_nt")).ToString(), out dt_nt);
				if (StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien_nt2")) != null)
					decimal.TryParse( StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien_nt2")).ToString(), out dt2_nt);
					// Foreign-currency totals are rounded to M_ROUND_NT. When txtma_nt equals
					// M_MA_NT0 they are rounded to M_ROUND instead.
					if (!txtma_nt.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
					{
						dt_nt = SysFunc.Round(dt_nt, StartUpTrans.M_ROUND_NT);
						dt2_nt = SysFunc.Round(dt2_nt, StartUpTrans.M_ROUND_NT);
					}
					else
					{
						dt_nt = SysFunc.Round(dt_nt, StartUpTrans.M_ROUND);
						dt2_nt = SysFunc.Round(dt2_nt, StartUpTrans.M_ROUND);
					}
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = dt_nt;
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] = dt2_nt;

				if (StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien")) != null)
					decimal.TryParse(StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien")).ToString(), out dt);
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = SysFunc.Round(dt, StartUpTrans.M_ROUND);
				if (StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien2")) != null)
					decimal.TryParse(StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien2")).ToString(), out dt2);
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = SysFunc.Round(dt2, StartUpTrans.M_ROUND);
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}



		/// <summary>
		/// When IsEInvoice is set, false is returned and no row is added from the grid.
		/// </summary>
		private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
		{
			if (!IsEInvoice)
				return NewRowCt();
			return false;
		}
		#endregion
		#region business
		/// <summary>
		/// Refreshes the txtMa_qs lookup into StartUp.qsResult, falling back to GetDmqsInfo. The
		/// database is queried only when M_SD_HDDT is "1". The result is true only when
		/// dich_vu_hddt is "4" and GetSd_hddt_yn of is_hddt gives 1. No matching row yields false.
		/// </summary>
		bool IsFastEinvoice(string ma_dvcs)
		{
			txtMa_qs.SearchInit();
			StartUp.qsResult = txtMa_qs.RowResult;
			if (StartUp.qsResult == null)
				StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
			if (StartUp.M_SD_HDDT.Trim().Equals(("1")))
			{
				string sql_dv = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
				SqlCommand cmd_dv = new SqlCommand(sql_dv);
				// A null ma_dvcs is sent as an empty string, so the parameter is always bound.
				cmd_dv.Parameters.AddWithValue("@ma_dvcs", ma_dvcs ?? string.Empty);
				DataTable dt = JalroTra.Sql.ExcuteReader(cmd_dv).Tables[0];
				if (dt.Rows.Count == 0)
					return false;
				if (dt.Rows[0]["dich_vu_hddt"].ToString().Equals("4") && (int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
					return true;
			}
			return false;
		}
		#endregion
		#region Common function
		private bool NewRowCt()
		{
			try
			{
				DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
				string stt_rec = dr["stt_rec"].ToString().Trim();
				//check so dong toi da cua hddt
				if (IsFastEinvoice(dr["ma_dvcs"].ToString()))
				{
					// Count + 1 includes the row about to be added. Example: with a limit of 10
					// and 10 rows already in the view, 11 > 10 is refused.
					int rowCount = StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1;
					if (rowCount > StartUp.M_LIMIT_HDDT_CT)
					{
						ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return false;
					}
				}
				DataRow dr2 = StartUpTrans.DsTrans.Tables[1].NewRow();
				dr2["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
				Int32 stt;

				stt = 1;

				// The next stt_rec0 is the largest existing value for this voucher plus one,
				// ignoring deleted rows. Example: "003" gives 4. With no rows stt stays 1. The
				// values are compared as strings, so the largest string is the largest number only
				// while all values share one width.
				var temp1 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec).Max(x => x.Field<string>("stt_rec0"));
				if (temp1 != null)
				{
					Int32.TryParse(temp1.ToString(), out stt);
					stt++;
				}
				dr2["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, stt);
				dr2["ma_ct"] = StartUpTrans.Ma_ct;
				// An empty voucher date falls back to today's date.
				dr2["ngay_ct"] = txtNgay_ct.Value == null ? System.DateTime.Now.Date : this.txtNgay_ct.Value;
				// Numeric columns start at 0 so the arithmetic in GrdCt_EditModeEnded reads
				// numbers, not DBNull.
				dr2["gia_nt"] = 0;
				dr2["gia"] = 0;
				dr2["tien_nt"] = 0;
				dr2["tien"] = 0;
				dr2["gia_nt2"] = 0;
				dr2["tien_nt2"] = 0;
				dr2["gia2"] = 0;
				dr2["tien2"] = 0;
				dr2["ton13"] = 0;
				dr2["ton13_dvt_hai"] = 0;
				// Free-code fields are carried into the new row before it is added to Tables[1].
				FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, dr2, 1);
				StartUpTrans.DsTrans.Tables[1].Rows.Add(dr2);
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
				return false;
			}
		}
		#endregion
	}
}

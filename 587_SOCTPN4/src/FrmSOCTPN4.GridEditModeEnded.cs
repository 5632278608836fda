/*
 * Reacts to the end of a cell edit in the detail grid GrdCt by switching on the edited field's
 * name and refilling dependent cells of the same record. An item-code edit copies columns from the
 * item lookup row into the line, then resets the warehouse, tax, discount-account and invoice-link
 * fields. Quantity, price, amount and discount edits recompute related amounts using the rate in
 * txtTy_gia and the rounding settings in StartUpTrans. Most branches end by calling UpdateTienThue
 * on the record and then Sum_ALL, so the line tax is refreshed before totals are summed. Stock
 * refresh through UpdateTonKho is queued on the dispatcher at background priority, and exceptions
 * are passed to ErrorLog.CatchMessage instead of propagating.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;

namespace SOCTPN4
{
	public partial class FrmSOCTPN4 : FormTrans
	{

		/// <summary>
		/// Every write goes to e.Cell.Record, the record whose cell just left edit mode, or to its
		/// DataRowView. A field name not listed in the switch leaves the record unchanged.
		/// </summary>
		private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
		{
			// drView3 is the first row of the header table, Tables[0]. Only the thue_nt branch
			// reads it, to compare the voucher currency.
			DataRowView drView3;
			DataRecord dataRecord;
			try
			{
				// The form-level IsInEditMode flag is checked before anything else. When it is
				// off, the handler returns before the data set or the record is touched.
				if (!IsInEditMode.Value)
				{
					return;
				}
				drView3 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
				dataRecord = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record;
				// dataRowView is used for the deleted-row guard and for clearing the invoice-link
				// columns after an item change.
				DataRowView dataRowView = dataRecord.DataItem as DataRowView;
				// Three more conditions must hold: the base form is in edit mode, the grid still
				// has an active cell, and the row is not marked Deleted. Reading column values
				// from a deleted DataRow's current version throws, so such rows are skipped.
				if (base.IsEditMode && ((Infragistics.Windows.DataPresenter.DataPresenterBase)(object)GrdCt).ActiveCell != null && dataRowView.Row.RowState != DataRowState.Deleted)
				{
					switch (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Field.Name)
					{
						case "ma_vt":
							{
								string ma_vt;
								// A cleared item code (null editor value) leaves every dependent
								// cell as it was.
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == null)
								{
									break;
								}
								DataRowView drView4 = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.DataItem as DataRowView;
								// drVt is the auto-complete control hosted in this cell's editor.
								// Its RowResult is the lookup row for the item that was chosen.
								JalroTra.AutoCompleteTextBox drVt = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((object)((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.ControlHostEditor);
								// Both the grid cell and the auto-complete must report a change.
								// Leaving the cell with the same code takes the else-if branch
								// below, which only re-runs the warehouse check.
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged && drVt.IsDataChanged)
								{
									DataRow rowResult4 = drVt.RowResult;
									if (drVt.RowResult != null)
									{
										// From here on, ma_vt holds the lookup row's loai_vt
										// value, not the item code. The list7181 test and
										// SetEmptyByLoaivt both receive this value.
										ma_vt = drVt.RowResult["loai_vt"].ToString().Trim();
										string sua_ten_vt = drVt.RowResult["sua_ten_vt"].ToString().Trim();
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["sua_ten_vt"].Value = sua_ten_vt;
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["loai_vt"].Value = ma_vt;
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ten_vt"].Value = drVt.RowResult["ten_vt"];
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ten_vt2"].Value = drVt.RowResult["ten_vt2"];
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["vt_ton_kho"].Value = drVt.RowResult["vt_ton_kho"];
										(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.DataItem as DataRowView)["vt_ton_kho"] = drVt.RowResult["vt_ton_kho"];
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_vt"].Value = drVt.RowResult["tk_vt"];
										// sua_tk_vt is written straight to the DataRowView rather
										// than through a grid cell. The ma_kho_i branch later
										// reads sua_tk_vt from the item lookup row to decide
										// whether tk_vt is reset.
										drView4["sua_tk_vt"] = drVt.RowResult["sua_tk_vt"];
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["dmvt_dvt"].Value = drVt.RowResult["dvt"];
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["dmvt_dvt_hai"].Value = drVt.RowResult["dvt_hai"];
										if (drVt.IsDataChanged)
										{
											drView4["dvt"] = drVt.RowResult["dvt"];
										}
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_ton"].Value = drVt.RowResult["gia_ton"];
										// The account codes from the item lookup are stored in the
										// *_dmvt columns. The tl_ck, ck_nt and ck branches later
										// copy tk_ck_dmvt into tk_ck when a discount is entered.
										drView4["tk_tl_dmvt"] = rowResult4["tk_tl"].ToString();
										drView4["tk_ck_dmvt"] = rowResult4["tk_ck"].ToString();
										drView4["tk_gv_dmvt"] = rowResult4["tk_gv"].ToString();
										drView4["tk_km_dmvt"] = rowResult4["tk_km"].ToString();
										// The current tax code is saved before it can be
										// overwritten. The per-line tax lookup below then runs
										// only when the item's tax code actually differs from it.
										string oldVal11 = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_thue_i"].Value.ToString().Trim();
										// The item's default warehouse replaces ma_kho_i only when
										// it is non-blank. Otherwise the warehouse already on the
										// line is kept.
										if (rowResult4["ma_kho_def"].ToString().Trim() != "")
										{
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_kho_i"].Value = rowResult4["ma_kho_def"];
										}
										// An item type that appears in StartUp.list7181 forces a
										// blank warehouse. This runs after the default-warehouse
										// step, so it overrides that value.
										if (StartUp.list7181.Any((string x) => x == ma_vt))
										{
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_kho_i"].Value = "";
										}
										// SetEmptyByLoaivt receives the item type and the record.
										// It runs after the warehouse has been settled and before
										// the tax code is applied.
										SetEmptyByLoaivt(ma_vt, ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
										if (rowResult4["ma_thue"].ToString().Trim() != "")
										{
											// When M_MUTI_TAX_HDDT is "1", the tax code is kept
											// per line in ma_thue_i. Otherwise the item's tax code
											// goes to the header box txtMa_thue, and that box's
											// lost-focus handler is called directly with null
											// arguments.
											if (StartUp.M_MUTI_TAX_HDDT == "1")
											{
												((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_thue_i"].Value = rowResult4["ma_thue"];
												if (oldVal11 != ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_thue_i"].Value.ToString().Trim())
												{
													// The tax cell's own auto-complete is reached
													// through its CellValuePresenter. SearchInit is
													// called on it before RowResult is read, the same
													// order used for the warehouse and item cells.
													Infragistics.Windows.DataPresenter.CellValuePresenter cmMa_td4Presenter11 = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_thue_i"]);
													JalroTra.AutoCompleteTextBox drTd4 = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((object)((Infragistics.Windows.Editors.ValuePresenter)(object)cmMa_td4Presenter11).Editor as JalroTra.ControlHostEditor);
													if (drTd4 != null)
													{
														drTd4.SearchInit();
														if (drTd4.RowResult != null)
														{
															((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_thue_i"].Value = drTd4.RowResult["tk_thue_co"].ToString().Trim();
															((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["thue_suati"].Value = drTd4.RowResult["thue_suat"];
															((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["loai_tk_thue"].Value = drTd4.RowResult["loai_tk_co"];
															// The tax account, rate and account type are written
															// first, so UpdateTienThue works from the new rate
															// before Sum_ALL totals the voucher.
															UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
															Sum_ALL();
														}
													}
												}
											}
											else
											{
												// This header path fills only txtMa_thue. Unlike the
												// per-line path, no tax cells on the record are
												// written here.
												txtMa_thue.Text = rowResult4["ma_thue"].ToString();
												txtMa_thue.SearchInit();
												txtMa_thue_PreviewLostFocus(null, null);
											}
										}
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["chi_co_kho_nay"].Value = rowResult4["chi_co_kho_nay"];
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["chi_co_ts_nay"].Value = rowResult4["chi_co_ts_nay"];
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["dmvt_dvt"].Value = drVt.RowResult["dvt"];
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["dmvt_dvt_hai"].Value = drVt.RowResult["dvt_hai"];
										// The warehouse cell is re-checked after every item
										// change, because the item may have replaced or cleared
										// ma_kho_i above.
										Infragistics.Windows.DataPresenter.CellValuePresenter makhoPresenter = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_kho_i"]);
										JalroTra.AutoCompleteTextBox drKho = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((object)((Infragistics.Windows.Editors.ValuePresenter)(object)makhoPresenter).Editor as JalroTra.ControlHostEditor);
										if (drKho != null)
										{
											drKho.SearchInit();
											CheckDmfixDmkho(drKho);
										}
										// With IsCheckedCo_ck set, tk_ck is filled from the item
										// only if the item has a discount account and the line
										// already carries a discount in tl_ck, ck or ck_nt. For
										// example, tl_ck 0, ck 0 and ck_nt 5 still fills it. With
										// IsCheckedCo_ck off, tk_ck is always blanked.
										if (IsCheckedCo_ck.Value)
										{
											decimal tl_ck = ParseDecimal(drView4["tl_ck"], 0m);
											decimal ck_nt = ParseDecimal(drView4["ck_nt"], 0m);
											decimal ck = ParseDecimal(drView4["ck"], 0m);
											if (rowResult4["tk_ck"].ToString().Trim() != "" && (tl_ck != 0m || ck != 0m || ck_nt != 0m))
											{
												((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = rowResult4["tk_ck"].ToString();
											}
										}
										else
										{
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = "";
										}
										// The promotion data is refreshed for the row view after
										// the account columns above have been set.
										UpdatePromotionInfo(drView4);
										// The item's vt_ton_kho is compared as the text "0". When
										// it matches, the quantity and all four price cells are
										// zeroed, and the header total t_so_luong is recomputed.
										if (drVt.RowResult["vt_ton_kho"].ToString().Equals("0"))
										{
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"].Value = 0;
											// The header t_so_luong is the sum of so_luong over
											// Tables[1], limited by the detail view's current
											// RowFilter. DataTable.Compute returns DBNull when no
											// rows match, and ParseDecimal is given 0 as its
											// fallback.
											StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = ParseDecimal(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter), 0m);
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt2"].Value = 0;
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt"].Value = 0;
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value = 0;
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia"].Value = 0;
										}
										// ma_td4_i is derived only when both ma_vv_i and ma_td4_i
										// are fields of the grid's first field layout. Indexing a
										// missing cell would otherwise fail.
										FieldCollection fieldsCollection = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.DataPresenter.FieldLayouts[0].Fields;
										if (fieldsCollection.Any((Field x) => x.Name == "ma_vv_i") && fieldsCollection.Any((Field x) => x.Name == "ma_td4_i"))
										{
											string ma_td4_I = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_vt"].Value.ToString().Trim(), ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
											// get_matd4 returns the text "FALSE" when it has no
											// value. In that case the existing ma_td4_i is kept.
											if (!ma_td4_I.Equals("FALSE"))
											{
												((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_td4_i"].Value = ma_td4_I;
											}
										}
										// These invoice-link columns are cleared after an item
										// change. The Contains check skips columns missing from
										// the table, since the DataRowView indexer throws for an
										// unknown column. A column is written only when it is
										// non-blank.
										string[] hxFields = new string[5] { "ma_hd_i", "stt_rec_hdb", "stt_rec0_hdb", "so_hdb", "key_hdb" };
										foreach (string hxField in hxFields)
										{
											if (dataRowView.DataView.Table.Columns.Contains(hxField) && dataRowView[hxField].ToString().Trim() != "")
											{
												dataRowView[hxField] = "";
											}
										}
										// UpdateTonKho is queued at Background priority, so it
										// runs after this handler and any higher-priority
										// dispatcher work. The lambda captures e, so it reads
										// e.Cell.Record at the time it runs.
										base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
										{
											UpdateTonKho(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
										});
									}
								}
								else if (base.IsEditMode)
								{
									// The same item was confirmed again, so only the warehouse
									// lookup and the CheckDmfixDmkho validation are repeated.
									Infragistics.Windows.DataPresenter.CellValuePresenter makhoPresenter2 = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_kho_i"]);
									JalroTra.AutoCompleteTextBox drKho2 = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((object)((Infragistics.Windows.Editors.ValuePresenter)(object)makhoPresenter2).Editor as JalroTra.ControlHostEditor);
									if (drKho2 != null)
									{
										drKho2.SearchInit();
										CheckDmfixDmkho(drKho2);
									}
								}
							}
							break;
						// Changing the unit only queues a stock refresh. Prices and amounts are
						// not recomputed here.
						case "dvt":
							if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == null)
							{
								break;
							}
							base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
							{
								UpdateTonKho(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							});
							break;
						case "ma_kho_i":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == null)
								{
									break;
								}
								// The item cell's auto-complete is searched again to get the item
								// row. If that row's sua_tk_vt is "0", tk_vt is reset to the
								// item's tk_vt. If the row has a dia_chi column, that value is
								// copied to dia_chi_kho.
								Infragistics.Windows.DataPresenter.CellValuePresenter mavtPresenter = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_vt"]);
								JalroTra.AutoCompleteTextBox drVt3 = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((object)((Infragistics.Windows.Editors.ValuePresenter)(object)mavtPresenter).Editor as JalroTra.ControlHostEditor);
								if (drVt3 != null)
								{
									drVt3.SearchInit();
									if (drVt3.RowResult != null)
									{
										if (drVt3.RowResult["sua_tk_vt"].ToString().Equals("0"))
										{
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_vt"].Value = drVt3.RowResult["tk_vt"];
										}
										if (drVt3.RowResult.Table.Columns.Contains("dia_chi"))
										{
											((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["dia_chi_kho"].Value = drVt3.RowResult["dia_chi"];
										}
									}
								}
								// The warehouse's own tk_dl runs after the item step, so a
								// non-null, non-blank warehouse account overrides the item account
								// in tk_vt.
								JalroTra.AutoCompleteTextBox drKho3 = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((object)((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.ControlHostEditor);
								if (drKho3 != null)
								{
									drKho3.SearchInit();
									if (drKho3.RowResult != null && drKho3.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(drKho3.RowResult["tk_dl"].ToString().Trim()))
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_vt"].Value = drKho3.RowResult["tk_dl"];
									}
								}
								// The stock refresh is queued after the accounts are set, so it
								// sees the new warehouse.
								base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
								{
									UpdateTonKho(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
								});
							}
							break;
						case "so_luong":
							try
							{
								// A DBNull quantity cell is set to 0 first, so the amount columns
								// never have to multiply a DBNull.
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"].Value = 0;
								}
								// The quantity is read from the numeric editor's nValue rather
								// than from the cell.
								decimal so_luong = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
								// A gia_ton that is blank or not an integer is treated as not 3,
								// so the amounts and totals below are still recalculated.
								if (int.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_ton"].Value.ToString(), out var giaTon) && giaTon == 3 && so_luong == 0m)
								{
									// The message is shown and refocusing on so_luong is queued at
									// background priority. The return then leaves the whole
									// handler, so no amount, tax or total is recomputed.
									JalroTra.ExMessageBox.Show(1530, JalroTra.StartupBase.SysObj, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
									base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
									{
										((Infragistics.Windows.DataPresenter.DataPresenterBase)GrdCt).ActiveCell = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"];
									});
									return;
								}
								// Amounts are recomputed only when the cell value changed.
								// UpdateTienThue and Sum_ALL below still run on an unchanged exit.
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// TryParse leaves 0 in the output when the text is blank or
									// not a number, so an empty price behaves as zero.
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt"].Value.ToString(), out var gia_nt);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt2"].Value.ToString(), out var gia_nt2);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia"].Value.ToString(), out var gia);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value.ToString(), out var gia2);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt"].Value.ToString(), out var tien_nt);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt2"].Value.ToString(), out var tien_nt2);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value.ToString(), out var tien2);
									decimal tyGia = txtTy_gia.nValue;
									// A zero quantity zeroes the four price cells. The locals keep
									// their parsed values, but every product below is zero.
									if (so_luong == 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt"].Value = 0;
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt2"].Value = 0;
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia"].Value = 0;
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value = 0;
									}
									// Each foreign and secondary amount is written only when its
									// product is nonzero, so a zero product leaves the old amount
									// in place. For example, quantity 3 and gia_nt2 12.5 give
									// tien_nt2 = Round(37.5, M_ROUND_NT).
									if (so_luong * gia_nt2 != 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt2"].Value = SysFunc.Round(so_luong * gia_nt2, StartUpTrans.M_ROUND_NT);
									}
									if (so_luong * gia2 != 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value = SysFunc.Round(so_luong * gia2, StartUpTrans.M_ROUND);
									}
									if (so_luong * gia_nt != 0m)
									{
										// tien_nt is kept in the local as well, in case a later
										// step needs the new value.
										tien_nt = SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND_NT);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt"].Value = tien_nt;
									}
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value = SysFunc.Round(so_luong * gia, StartUpTrans.M_ROUND);
									// When the currency combo shows the base currency M_ma_nt0,
									// the base amounts are copied from the foreign ones. This
									// replaces the tien and tien2 values just computed.
									if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt2"].Value;
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt"].Value;
									}
								}
								// The tax is refreshed before Sum_ALL so the voucher totals
								// include the new line tax.
								UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
								Sum_ALL();
							}
							catch (Exception ex50)
							{
								ErrorLog.CatchMessage(ex50);
							}
							break;
						case "gia_nt":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt"].Value = 0;
								}
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// The new foreign price comes from the editor. The quantity
									// and the other cells are parsed from the record, with 0 on
									// failure.
									decimal gia_nt4 = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"].Value.ToString(), out var so_luong4);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia"].Value.ToString(), out var gia4);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value.ToString(), out var tien4);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt"].Value.ToString(), out var tien_nt4);
									decimal tyGia2 = txtTy_gia.nValue;
									if (so_luong4 * gia_nt4 != 0m)
									{
										// Example at rate 25000: quantity 2 and gia_nt 10 give
										// tien_nt 20 and gia 250000. tien is then quantity times
										// the new gia, 500000, not the rate times tien_nt.
										tien_nt4 = SysFunc.Round(so_luong4 * gia_nt4, StartUpTrans.M_ROUND_NT);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt"].Value = tien_nt4;
									}
									// gia is derived from the rate with M_ROUND_GIA rounding. A
									// zero rate leaves the existing gia unchanged.
									if (tyGia2 * gia_nt4 != 0m)
									{
										gia4 = SysFunc.Round(tyGia2 * gia_nt4, StartUpTrans.M_ROUND_GIA);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia"].Value = gia4;
									}
									if (so_luong4 * gia4 != 0m)
									{
										tien4 = SysFunc.Round(so_luong4 * gia4, StartUpTrans.M_ROUND);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value = tien4;
									}
									// In the base currency, gia and tien mirror the foreign
									// values. If the quantity is zero, tien_nt4 still holds the
									// value parsed from the cell.
									if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia"].Value = SysFunc.Round(gia_nt4, StartUpTrans.M_ROUND_GIA);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value = SysFunc.Round(tien_nt4, StartUpTrans.M_ROUND_NT);
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "tien_nt":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt"].Value = 0;
								}
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// Editing the foreign amount converts it to the base amount,
									// tien = rate × tien_nt, rounded with M_ROUND. The unit prices
									// are left as they are.
									decimal tien_nt3 = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value.ToString(), out var tien3);
									decimal tyGia3 = txtTy_gia.nValue;
									if (tyGia3 * tien_nt3 != 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value = SysFunc.Round(tyGia3 * tien_nt3, StartUpTrans.M_ROUND);
									}
									// In the base currency, tien copies tien_nt with foreign
									// rounding, overriding the converted value.
									if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value = SysFunc.Round(tien_nt3, StartUpTrans.M_ROUND_NT);
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "gia":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia"].Value = 0;
								}
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// Editing the base price updates only tien, as quantity × gia.
									// The foreign columns are not touched.
									decimal gia5 = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"].Value.ToString(), out var so_luong5);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value.ToString(), out var tien5);
									if (gia5 * so_luong5 != 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value = SysFunc.Round(gia5 * so_luong5, StartUpTrans.M_ROUND);
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "tien":
							{
								// Editing tien only replaces DBNull with 0 and re-sums the
								// voucher. Unlike the other amount branches, UpdateTienThue is not
								// called here.
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien"].Value = 0;
								}
							}
							Sum_ALL();
							break;
						case "gia_nt2":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt2"].Value = 0;
								}
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// Same sequence as gia_nt, but for the secondary price columns
									// gia_nt2, gia2, tien_nt2 and tien2.
									decimal gia_nt3 = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"].Value.ToString(), out var so_luong3);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value.ToString(), out var gia3);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt2"].Value.ToString(), out var tien_nt22);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value.ToString(), out var tien22);
									decimal tyGia4 = txtTy_gia.nValue;
									// When ChkSuaTien is checked, the foreign amount tien_nt2 is
									// kept as typed and not recalculated from the price. tien2 is
									// still recalculated from quantity × gia2.
									if (so_luong3 * gia_nt3 != 0m && ChkSuaTien.IsChecked != true)
									{
										tien_nt22 = SysFunc.Round(so_luong3 * gia_nt3, StartUpTrans.M_ROUND_NT);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt2"].Value = tien_nt22;
									}
									// Example at rate 23000: quantity 4 and gia_nt2 5 give
									// tien_nt2 20, gia2 115000 and tien2 460000.
									if (tyGia4 * gia_nt3 != 0m)
									{
										gia3 = SysFunc.Round(tyGia4 * gia_nt3, StartUpTrans.M_ROUND_GIA);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value = gia3;
									}
									if (so_luong3 * gia3 != 0m)
									{
										tien22 = SysFunc.Round(so_luong3 * gia3, StartUpTrans.M_ROUND);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value = tien22;
									}
									if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value = SysFunc.Round(gia_nt3, StartUpTrans.M_ROUND_GIA);
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value = SysFunc.Round(tien_nt22, StartUpTrans.M_ROUND);
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "tien_nt2":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt2"].Value = 0;
								}
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// The new foreign amount comes from the editor, while the
									// quantity and gia_nt2 come from the record.
									decimal tien_nt22 = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value.ToString(), out var tien22);
									decimal tyGia5 = txtTy_gia.nValue;
									decimal so_luong22 = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"].Value, 0m);
									decimal gia_nt22 = ParseDecimal(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt2"].Value, 0m);
									// A unit price is back-derived only when gia_nt2 is still
									// zero. For example, tien_nt2 100 and quantity 4 give gia_nt2
									// 25. A zero quantity skips the division and stores 0.
									if (gia_nt22 == 0m)
									{
										if (so_luong22 != 0m)
										{
											gia_nt22 = SysFunc.Round(tien_nt22 / so_luong22, StartUpTrans.M_ROUND_GIA);
										}
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt2"].Value = gia_nt22;
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value = ((cbMa_nt.Text == StartUpTrans.M_ma_nt0) ? gia_nt22 : SysFunc.Round(gia_nt22 * tyGia5, StartUpTrans.M_ROUND));
									}
									// tien2 = tien_nt2 × rate. In the base currency it is replaced
									// by tien_nt2 rounded with M_ROUND.
									if (tien_nt22 * tyGia5 != 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value = SysFunc.Round(tien_nt22 * tyGia5, StartUpTrans.M_ROUND);
									}
									if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value = SysFunc.Round(tien_nt22, StartUpTrans.M_ROUND);
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "gia2":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value = 0;
								}
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// Editing gia2 updates only tien2, as quantity × gia2.
									decimal gia25 = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"].Value.ToString(), out var so_luong6);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value.ToString(), out var tien25);
									if (gia25 * so_luong6 != 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value = SysFunc.Round(gia25 * so_luong6, StartUpTrans.M_ROUND);
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "tien2":
							{
								// Editing tien2 replaces DBNull with 0 and refreshes the tax,
								// without back-deriving any price.
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value = 0;
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "tl_ck":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tl_ck"].Value = 0;
								}
								decimal tl_ck = 0m;
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// tl_ck is a percentage of the secondary amounts: ck_nt =
									// tien_nt2 × tl_ck / 100 and ck = tien2 × tl_ck / 100. For
									// example, tien_nt2 1000 and tl_ck 5 give ck_nt 50.
									tl_ck = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck_nt"].Value.ToString(), out var ck_nt2);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien_nt2"].Value.ToString(), out var tien_nt23);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value.ToString(), out var ck2);
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tien2"].Value.ToString(), out var tien23);
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck_nt"].Value = SysFunc.Round(tien_nt23 * tl_ck / 100m, StartUpTrans.M_ROUND_NT);
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value = SysFunc.Round(tien23 * tl_ck / 100m, StartUpTrans.M_ROUND);
									// In the base currency, ck is set to the ck_nt just computed.
									if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck_nt"].Value;
									}
									// After both checks, tk_ck holds tk_ck_dmvt only when tl_ck is
									// nonzero and IsCheckedCo_ck is set. Otherwise it is blank. If
									// the cell value did not change, tk_ck is left as it was.
									if (tl_ck == 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = "";
									}
									if (tl_ck != 0m && IsCheckedCo_ck.Value)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.DataItem as DataRowView)["tk_ck_dmvt"];
									}
									else
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = "";
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "ck_nt":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck_nt"].Value = 0;
								}
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// The foreign discount converts to ck = ck_nt × rate, or to a
									// plain copy in the base currency. The discount account
									// follows the same nonzero-and-IsCheckedCo_ck rule as tl_ck.
									decimal ck_nt = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.NumericTextBox).nValue;
									decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value.ToString(), out var ck);
									decimal tyGia6 = txtTy_gia.nValue;
									if (ck_nt * tyGia6 != 0m)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value = SysFunc.Round(ck_nt * tyGia6, StartUpTrans.M_ROUND);
									}
									if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck_nt"].Value;
									}
									if (ck_nt != 0m && IsCheckedCo_ck.Value)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.DataItem as DataRowView)["tk_ck_dmvt"];
									}
									else
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = "";
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "ck":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value = 0;
								}
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
								{
									// The discount value is read back from the cell through ToDec,
									// after any DBNull has been replaced by 0 above.
									if (JalroTra.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value) != 0m && IsCheckedCo_ck.Value)
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.DataItem as DataRowView)["tk_ck_dmvt"];
									}
									else
									{
										((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_ck"].Value = "";
									}
								}
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "km_ck":
							{
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == DBNull.Value)
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["km_ck"].Value = 0;
								}
								// The promotion cell's auto-complete decides the next step. If it
								// reports no change, the break skips UpdatePromotionInfo,
								// UpdateTienThue and Sum_ALL.
								JalroTra.AutoCompleteTextBox drKm = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((object)((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.ControlHostEditor);
								if (!drKm.IsDataChanged)
								{
									break;
								}
								UpdatePromotionInfo(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.DataItem as DataRowView);
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "tk_km_i":
							// km_ck is parsed as a number. Only the value 1 makes tk_gv copy the
							// account just entered in tk_km_i.
							decimal.TryParse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["km_ck"].Value.ToString(), out var kmType);
							if (kmType == 1m)
							{
								((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_gv"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_km_i"].Value;
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "ma_vv_i":
							// Nothing happens unless the value actually changed.
							if (!((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.IsDataChanged)
							{
								break;
							}
							// The stock refresh is queued first but runs at background priority,
							// after ma_td4_i has been set below.
							base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
							{
								UpdateTonKho(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							});
							string ma_td4 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_vt"].Value.ToString().Trim(), ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
							// As in the item branch, the "FALSE" result from get_matd4 leaves
							// ma_td4_i unchanged.
							if (!ma_td4.Equals("FALSE"))
							{
								((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_td4_i"].Value = ma_td4;
							}
							break;
						case "ma_thue_i":
							if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == null)
							{
								break;
							}
							// drThue is the tax cell's auto-complete, and row is its lookup
							// result, which may be null.
							JalroTra.AutoCompleteTextBox drThue = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((object)((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor as JalroTra.ControlHostEditor);
							CellCollection computedValuesCells = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells;
							DataRow row = drThue.RowResult;
							// An unchanged, non-blank tax code returns from the whole handler with
							// no recomputation. An unchanged but blank code still falls through,
							// so the tax fields are cleared.
							if (!drThue.IsDataChanged && !string.IsNullOrEmpty(drThue.Text.Trim()))
							{
								return;
							}
							if (row != null)
							{
								computedValuesCells["tk_thue_i"].Value = row["tk_thue_co"].ToString().Trim();
								computedValuesCells["thue_suati"].Value = row["thue_suat"];
								computedValuesCells["loai_tk_thue"].Value = row["loai_tk_co"];
							}
							else
							{
								// With no lookup row, the tax account is blanked and the rate and
								// account type are set to DBNull, so UpdateTienThue sees no tax
								// rate.
								computedValuesCells["tk_thue_i"].Value = "";
								computedValuesCells["thue_suati"].Value = DBNull.Value;
								computedValuesCells["loai_tk_thue"].Value = DBNull.Value;
							}
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "thue_nt":
							{
								// The currency here is read from the header row's ma_nt, whereas
								// the other branches read cbMa_nt.Text. In the base currency, thue
								// copies thue_nt.
								if (drView3["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["thue"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["thue_nt"].Value;
								}
								UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
								Sum_ALL();
								break;
							}
						case "thue":
							// A manual edit of the base tax only triggers the tax update and the
							// totals.
							UpdateTienThue(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record);
							Sum_ALL();
							break;
						case "ma_loai":
							{
								string ma_pomapomh;
								if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value == null)
								{
									break;
								}
								// The chosen type code is trimmed. Both the "90" reset and the
								// switch below test this string.
								ma_pomapomh = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Editor.Value.ToString().Trim();
								// Code "90" clears the unit, quantity, secondary prices, discount
								// and tax fields of the line. This branch calls only Sum_ALL, not
								// UpdateTienThue.
								if (ma_pomapomh == "90")
								{
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["dvt"].Value = "";
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["so_luong"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia_nt2"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["gia2"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tl_ck"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck_nt"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ck"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["thue_suati"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["thue_nt"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["thue"].Value = 0;
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["ma_thue_i"].Value = "";
									((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(object)e).Cell.Record.Cells["tk_thue_i"].Value = "";
								}
								// handleFieldsByGoodsTypeTT70 is called with no arguments, after
								// the "90" reset and before the per-code fields are cleared.
								handleFieldsByGoodsTypeTT70();
								DataRowView drView = dataRecord.DataItem as DataRowView;
								// Each code keeps only its own extra fields. "51" keeps so_khung
								// and so_may, "52" keeps bien_kiem_soat_ptvc, and "53" keeps the
								// four sender fields. Any other code clears all seven.
								switch (ma_pomapomh)
								{
									case "51":
										drView["bien_kiem_soat_ptvc"] = "";
										drView["ten_nguoi_gui_hang"] = "";
										drView["dc_nguoi_gui_hang"] = "";
										drView["mst_nguoi_gui_hang"] = "";
										drView["sodd_nguoi_gui_hang"] = "";
										break;
									case "52":
										drView["so_khung"] = "";
										drView["so_may"] = "";
										drView["ten_nguoi_gui_hang"] = "";
										drView["dc_nguoi_gui_hang"] = "";
										drView["mst_nguoi_gui_hang"] = "";
										drView["sodd_nguoi_gui_hang"] = "";
										break;
									case "53":
										drView["so_khung"] = "";
										drView["so_may"] = "";
										drView["bien_kiem_soat_ptvc"] = "";
										break;
									default:
										drView["so_khung"] = "";
										drView["so_may"] = "";
										drView["bien_kiem_soat_ptvc"] = "";
										drView["ten_nguoi_gui_hang"] = "";
										drView["dc_nguoi_gui_hang"] = "";
										drView["mst_nguoi_gui_hang"] = "";
										drView["sodd_nguoi_gui_hang"] = "";
										break;
								}
								// The totals are re-summed once, after the per-type fields are
								// cleared.
								Sum_ALL();
								break;
							}
					}
				}
			}
			catch (Exception ex60)
			{
				// An exception in any branch ends that branch early, so its later steps, often
				// UpdateTienThue and Sum_ALL, do not run. The so_luong branch has its own catch,
				// so errors there are logged before this one is reached.
				ErrorLog.CatchMessage(ex60);
			}
		}
	}
}

/*
 * Reacts to a detail-grid cell leaving edit mode by branching on the edited field's name. It
 * copies lookup results from the cell's autocomplete control into sibling cells and the row's
 * DataRowView, and recomputes line amounts from quantity, price and the header exchange rate in
 * txtTy_gia. It also applies header settings such as txtMa_nt and Chksua_tien. Price and quantity
 * branches call the handler again with a synthetic EditModeEndedEventArgs for the tien_nt2 or
 * tien2 cell, so the amount branch runs as if the user had edited it. Most branches end in
 * UpdateTienThue, some in UpdateTotalHT, and every exception is handed to ErrorLog.CatchMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using LorlaNor;
using SmVoucherLib;
using System.Data.SqlClient;
using System.Data.OleDb;
using JalroTra;
using JalroTra.ControlLib;
using SmLib.Modal;
using SmVoucherLib.Fields;
using System.Windows.Markup;
using ArapLib;
using SmReport;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
namespace ARCTHD8
{
    /// <summary>
    /// Interaction logic for FrmArcthd1.xaml
    /// </summary>
    public partial class FrmArcthd1 : FormTrans, IComponentConnector
    {

		/// <summary>
		/// Does nothing unless the form is in edit mode, the grid has an active cell and the edited
		/// row is not deleted; otherwise it dispatches on e.Cell.Field.Name.
		/// </summary>
		private void GrdCt_PreviewEditModeEnded(object sender, EditModeEndedEventArgs e)
		{

			try
			{
				// First row of the header table's default view; only the thue_nt branch reads it,
				// for the header ma_nt.
				DataRowView viewCt = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
				DataRecord record = e.Cell.Record;
				DataRowView record1 = record.DataItem as DataRowView;

				if (base.IsEditMode)
				{
					// Deleted rows are skipped because reading column values of a deleted DataRow
					// throws.
					if (GrdCt.ActiveCell != null && record1.Row.RowState != DataRowState.Deleted)
					{
						switch (e.Cell.Field.Name)
						{
							// Item code: a changed lookup with a row copies item data; a changed
							// lookup without a row only refreshes ma_td4_i; an unchanged lookup
							// only re-checks the warehouse.
							case "ma_vt":
								{
									if (e.Editor.Value == null)
									{
										return;
									}
									AutoCompleteTextBox autoCompleteControl = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
									if (autoCompleteControl.IsDataChanged)
									{
										if (autoCompleteControl.RowResult != null)
										{
											// The holder keeps loai_vt so its IsMatch can serve as
											// the predicate for list7181.Any; any match clears
											// ma_kho_i before SetEmptyByLoaivt runs.
											ARCTHD8.FrmArcthd1.VTValueClass class2 = new ARCTHD8.FrmArcthd1.VTValueClass();
											class2.loai_vt = autoCompleteControl.RowResult["loai_vt"].ToString().Trim();
											string str = autoCompleteControl.RowResult["sua_ten_vt"].ToString().Trim();
											e.Cell.Record.Cells["sua_ten_vt"].Value = str;
											e.Cell.Record.Cells["loai_vt"].Value = class2.loai_vt;
											e.Cell.Record.Cells["ten_vt"].Value = autoCompleteControl.RowResult["ten_vt"];
											e.Cell.Record.Cells["ten_vt2"].Value = autoCompleteControl.RowResult["ten_vt2"];
											e.Cell.Record.Cells["dvt"].Value = autoCompleteControl.RowResult["dvt"];
											if (StartUp.list7181.Any<string>(new Func<string, bool>(class2.IsMatch)))
											{
												e.Cell.Record.Cells["ma_kho_i"].Value = "";
											}
											SetEmptyByLoaivt(class2.loai_vt, e.Cell.Record);
											e.Cell.Record.Cells["tk_dt"].Value = autoCompleteControl.RowResult["tk_dt"].ToString();
											e.Cell.Record.Cells["gia_ton"].Value = autoCompleteControl.RowResult["gia_ton"];
											e.Cell.Record.Cells["vt_ton_kho"].Value = autoCompleteControl.RowResult["vt_ton_kho"];
											// When vt_ton_kho parses to 0 (0 is also the fallback
											// passed in), quantity and both prices are reset to 0.
											if (ParseInt(autoCompleteControl.RowResult["vt_ton_kho"], 0) == 0)
											{
												e.Cell.Record.Cells["so_luong"].Value = 0;
												e.Cell.Record.Cells["gia_nt2"].Value = 0;
												e.Cell.Record.Cells["gia2"].Value = 0;
											}
											// These values go straight into the DataRowView rather
											// than grid cells; tk_vt_dmvt keeps the item's own
											// tk_vt for the ma_kho_i branch to fall back on.
											DataRowView dataItem = e.Cell.Record.DataItem as DataRowView;
											dataItem["sua_tk_vt"] = autoCompleteControl.RowResult["sua_tk_vt"];
											dataItem["sl_min"] = autoCompleteControl.RowResult["sl_min"];
											dataItem["tk_vt_dmvt"] = autoCompleteControl.RowResult["tk_vt"].ToString();
											// Captures the current ma_thue_i before it may be
											// overwritten, so the tax lookup below runs only when
											// the code really changes.
											string str2 = e.Cell.Record.Cells["ma_thue_i"].Value.ToString().Trim();
											if (autoCompleteControl.RowResult["ma_kho_def"].ToString().Trim() != "")
											{
												e.Cell.Record.Cells["ma_kho_i"].Value = autoCompleteControl.RowResult["ma_kho_def"];
											}
											if (autoCompleteControl.RowResult["ma_thue"].ToString().Trim() != "")
											{
												// With M_MUTI_TAX_HDDT set to "1" the tax code is
												// per line: the ma_thue_i cell's autocomplete is
												// re-searched so its RowResult matches the new code.
												// Otherwise the code goes to the header txtMa_thue
												// and its lost-focus handler is called directly with
												// null arguments.
												if (StartUp.M_MUTI_TAX_HDDT == "1")
												{
													e.Cell.Record.Cells["ma_thue_i"].Value = autoCompleteControl.RowResult["ma_thue"];
													if (str2 != e.Cell.Record.Cells["ma_thue_i"].Value.ToString().Trim())
													{
														CellValuePresenter presenter = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_thue_i"]);
														AutoCompleteTextBox textBox = ControlFunction.GetAutoCompleteControl((presenter as ValuePresenter).Editor as ControlHostEditor);
														if (textBox != null)
														{
															textBox.SearchInit();
															if (textBox.RowResult != null)
															{
																e.Cell.Record.Cells["tk_thue_i"].Value = textBox.RowResult["tk_thue_co"].ToString().Trim();
																e.Cell.Record.Cells["thue_suati"].Value = textBox.RowResult["thue_suat"];
																e.Cell.Record.Cells["loai_tk_thue"].Value = textBox.RowResult["loai_tk_co"];
																UpdateTienThue(e.Cell.Record);
															}
														}
													}
												}
												else
												{
													this.txtMa_thue.Text = autoCompleteControl.RowResult["ma_thue"].ToString();
													this.txtMa_thue.SearchInit();
													txtMa_thue_PreviewLostFocus(null, null);
												}
											}
											e.Cell.Record.Cells["chi_co_kho_nay"].Value = autoCompleteControl.RowResult["chi_co_kho_nay"];
											e.Cell.Record.Cells["chi_co_ts_nay"].Value = autoCompleteControl.RowResult["chi_co_ts_nay"];
											e.Cell.Record.Cells["dmvt_dvt"].Value = autoCompleteControl.RowResult["dvt"];
											e.Cell.Record.Cells["dmvt_dvt_hai"].Value = autoCompleteControl.RowResult["dvt_hai"];
											// The item's tk_vt replaces the cell only when it is
											// non-empty, so an earlier account is kept otherwise.
											if (autoCompleteControl.RowResult["tk_vt"].ToString() != "") e.Cell.Record.Cells["tk_vt"].Value = autoCompleteControl.RowResult["tk_vt"].ToString();
											// Re-searches the warehouse lookup after ma_kho_i may
											// have been cleared or defaulted; a non-empty tk_dl on
											// the warehouse overrides both tk_vt and tk_vt_dmvt,
											// so the warehouse account wins over the item account.
											CellValuePresenter presenter4 = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
											AutoCompleteTextBox textBox4 = ControlFunction.GetAutoCompleteControl((presenter4 as ValuePresenter).Editor as ControlHostEditor);
											if (textBox4 != null)
											{
												textBox4.SearchInit();
												if (textBox4.RowResult != null)
												{
													if ((textBox4.RowResult["tk_dl"] != DBNull.Value) && (!string.IsNullOrEmpty(textBox4.RowResult["tk_dl"].ToString().Trim())))
													{
														e.Cell.Record.Cells["tk_vt"].Value = textBox4.RowResult["tk_dl"].ToString();
														dataItem["tk_vt_dmvt"] = textBox4.RowResult["tk_dl"].ToString();
													}
												}
											}
											this.CheckDmfixDmkho(textBox4);
										}
										// Runs only when the layout has both ma_vv_i and ma_td4_i;
										// a get_matd4 result of "FALSE" leaves ma_td4_i as it was.
										FieldCollection fields = e.Cell.DataPresenter.FieldLayouts[0].Fields;
										if (Enumerable.Any<Field>(fields, (Field x) => (x.Name == "ma_vv_i")) && Enumerable.Any<Field>(fields, (Field x) => (x.Name == "ma_td4_i")))
										{
											string str3 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim(), e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
											if (!str3.Equals("FALSE"))
											{
												e.Cell.Record.Cells["ma_td4_i"].Value = str3;
											}
										}
										return;
									}
									// Item unchanged: refreshes the warehouse lookup so
									// CheckDmfixDmkho sees its current row.
									if (base.IsEditMode)
									{
										CellValuePresenter presenter3 = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
										AutoCompleteTextBox textBox3 = ControlFunction.GetAutoCompleteControl((presenter3 as ValuePresenter).Editor as ControlHostEditor);
										if (textBox3 != null)
										{
											textBox3.SearchInit();
											CheckDmfixDmkho(textBox3);
										}
									}
									return;
								}
							// Quantity: skipped when the exchange rate is empty or the editor text
							// is blank. A zero quantity zeroes both prices, and a zero price with
							// non-zero quantity changes nothing. Otherwise tien_nt2 = gia_nt2 ×
							// so_luong, rounded with M_ROUND for the M_MA_NT0 currency and
							// M_ROUND_NT for others; e.g. 12.5 × 3 = 37.5.
							case "so_luong":
								if (e.Cell.IsDataChanged)
								{
									bool flag = txtTy_gia.Value == null || string.IsNullOrEmpty(e.Editor.Text.Trim());
									if (!flag)
									{
										decimal num3 = 0M;
										decimal num4 = 0M;
										decimal num = 0M;
										decimal num2 = 0M;
										bool flag5;
										num4 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0M);
										num = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0M);
										num3 = txtTy_gia.nValue;
										if (num == 0M)
										{
											e.Cell.Record.Cells["gia_nt2"].Value = 0;
											e.Cell.Record.Cells["gia2"].Value = 0;
										}
										else if ((num4 * num) != 0M)
										{
											if (txtMa_nt.Text.Equals(StartupBase.M_MA_NT0))
											{
												num2 = SysFunc.Round(num4 * num, StartUpTrans.M_ROUND);
											}
											else
											{
												num2 = SysFunc.Round(num4 * num, StartUpTrans.M_ROUND_NT);
											}
											e.Cell.Record.Cells["tien_nt2"].Value = num2;
											// A checked Chksua_tien leaves tien2 for manual entry.
											flag5 = this.Chksua_tien.IsChecked.Value;
											if (!flag5)
											{
												// If the rate makes the product zero, tien2 takes
												// tien_nt2 unchanged instead of 0; e.g. 37.5 at rate
												// 20 gives 750, rounded with M_ROUND.
												e.Cell.Record.Cells["tien2"].Value = (num2 * num3) == new decimal() ? num2 : SysFunc.Round(num2 * num3, StartUpTrans.M_ROUND);
											}
											// Re-enters this handler for the tien_nt2 cell, so
											// that branch runs subject to that cell's own
											// IsDataChanged.
											this.GrdCt_PreviewEditModeEnded(this.GrdCt, new EditModeEndedEventArgs(e.Cell.Record.Cells["tien_nt2"], (CellValuePresenter.FromCell(e.Cell.Record.Cells["tien_nt2"]) as ValuePresenter).Editor, true));
											UpdateTienThue(e.Cell.Record);
										}
									}
								}
								break;
							// Warehouse: copies dia_chi only when the lookup table has that
							// column, then sets tk_vt from the warehouse tk_dl when it is
							// non-empty, else from the item lookup.
							case "ma_kho_i":
								{
									DataRowView rowView = (e.Cell.Record.DataItem as DataRowView);
									AutoCompleteTextBox textBox2 = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
									if (textBox2.RowResult != null)
									{
										if (textBox2.RowResult.Table.Columns.Contains("dia_chi")) e.Cell.Record.Cells["dia_chi_kho"].Value = textBox2.RowResult["dia_chi"];
										if ((textBox2.RowResult["tk_dl"] != DBNull.Value) && (!string.IsNullOrEmpty(textBox2.RowResult["tk_dl"].ToString().Trim()))) e.Cell.Record.Cells["tk_vt"].Value = textBox2.RowResult["tk_dl"].ToString(); else {
											CellValuePresenter presenter2 = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]);
											if (presenter2 != null) {
												AutoCompleteTextBox textBox5 = ControlFunction.GetAutoCompleteControl(((ValuePresenter)presenter2).Editor as ControlHostEditor);
												// The else belongs to the inner if: tk_vt_dmvt is
												// used only when the item lookup has a row whose
												// tk_vt is blank; with no item row tk_vt is left
												// untouched.
												if (textBox5.RowResult != null) if (!String.IsNullOrEmpty(textBox5.RowResult["tk_vt"].ToString().Trim())) e.Cell.Record.Cells["tk_vt"].Value = textBox5.RowResult["tk_vt"];
													else
														e.Cell.Record.Cells["tk_vt"].Value = rowView["tk_vt_dmvt"];
											}
										}
									}
									break;
								}
							// Foreign price: same guard as so_luong. tien_nt2 is recomputed only
							// when Chksua_tien is unchecked or unset. gia2 is rounded with
							// M_ROUND_GIA and tien2 with M_ROUND; e.g. price 10, quantity 4, rate
							// 25 gives tien_nt2 40, gia2 250, tien2 1000.
							case "gia_nt2":
								if (e.Cell.IsDataChanged)
								{
									bool flag2 = txtTy_gia.Value == null || string.IsNullOrEmpty(e.Editor.Text.Trim());
									if (!flag2)
									{
										decimal num5 = 0M;
										decimal num6 = 0M;
										decimal num7 = 0M;
										decimal num8 = 0M;
										bool flag6;
										num6 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0M);
										num7 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0M);
										num5 = txtTy_gia.nValue;
										if ((num6 * num7) != 0M)
										{
											flag6 = this.Chksua_tien.IsChecked.GetValueOrDefault();
											if (!flag6 || !(this.Chksua_tien.IsChecked.HasValue))
											{
												if (txtMa_nt.Text.Equals(StartupBase.M_MA_NT0))
												{
													num8 = SysFunc.Round(num6 * num7, StartUpTrans.M_ROUND);
												}
												else
												{
													num8 = SysFunc.Round(num6 * num7, StartUpTrans.M_ROUND_NT);
												}
												e.Cell.Record.Cells["tien_nt2"].Value = num8;
											}
											flag6 = this.Chksua_tien.IsChecked.Value;
											if (!flag6)
											{
												e.Cell.Record.Cells["gia2"].Value = (num6 * num5) == new decimal() ? num6 : SysFunc.Round(num6 * num5, StartUpTrans.M_ROUND_GIA);
												e.Cell.Record.Cells["tien2"].Value = (num8 * num5) == new decimal() ? num8 : SysFunc.Round(num8 * num5, StartUpTrans.M_ROUND);
											}
										}
										// In the M_ma_nt0 currency, gia2 mirrors gia_nt2 even when
										// the quantity product was zero.
										if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
										{
											e.Cell.Record.Cells["gia2"].Value = e.Cell.Record.Cells["gia_nt2"].Value;
										}
										// Re-enters for tien_nt2 to propagate the amount, then
										// recomputes tax for the row.
										this.GrdCt_PreviewEditModeEnded(this.GrdCt, new EditModeEndedEventArgs(e.Cell.Record.Cells["tien_nt2"], (CellValuePresenter.FromCell(e.Cell.Record.Cells["tien_nt2"]) as ValuePresenter).Editor, true));
										UpdateTienThue(e.Cell.Record);
									}
								}
								break;
							// Base price: tien2 = so_luong × gia2 rounded with M_ROUND when
							// non-zero. The handler then re-enters for tien2, whose branch calls
							// UpdateTienThue; tax is recomputed here once more.
							case "gia2":
								if (e.Cell.IsDataChanged)
								{
									bool flag3 = txtTy_gia.Value == null || string.IsNullOrEmpty(e.Editor.Text.Trim());
									if (!flag3)
									{
										decimal num9 = 0M;
										decimal num10 = 0M;
										num9 = ParseDecimal(e.Cell.Record.Cells["gia2"].Value, 0M);
										num10 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0M);
										if ((num10 * num9) != 0M)
										{
											e.Cell.Record.Cells["tien2"].Value = SysFunc.Round(num10 * num9, StartUpTrans.M_ROUND);
										}
										this.GrdCt_PreviewEditModeEnded(this.GrdCt, new EditModeEndedEventArgs(e.Cell.Record.Cells["tien2"], (CellValuePresenter.FromCell(e.Cell.Record.Cells["tien2"]) as ValuePresenter).Editor, true));
										UpdateTienThue(e.Cell.Record);
									}
								}
								break;
							// Foreign amount: num15 starts from the cell value and is replaced by
							// the editor's nValue only when the rate and text are present.
							case "tien_nt2":
								if (e.Cell.IsDataChanged)
								{
									decimal num11 = 0M;
									decimal num13 = 0M;
									decimal num14 = 0M;
									decimal num15 = ParseDecimal(e.Cell.Record.Cells["tien_nt2"].Value, 0M);
									bool flag8 = txtTy_gia.Value == null || string.IsNullOrEmpty(e.Editor.Text.Trim());
									if (!flag8)
									{
										num15 = (e.Editor as NumericTextBox).nValue;
										num11 = txtTy_gia.nValue;
										num13 = SysFunc.Round(num11 * num15, Convert.ToInt16(StartUpTrans.M_ROUND));
										// tien2 is overwritten only by a positive converted
										// amount, so zero or negative results leave it unchanged.
										if (num13 > 0M)
										{
											e.Cell.Record.Cells["tien2"].Value = num13;
										}
									}
									num14 = 0M;
									decimal num17 = 0M;
									num14 = ParseDecimal(e.Cell.Record.Cells["gia_nt2"].Value, 0M);
									num17 = ParseDecimal(e.Cell.Record.Cells["so_luong"].Value, 0M);
									// With no price entered, the price is derived from the amount;
									// e.g. 100 / 8 = 12.5 rounded with M_ROUND_GIA. It stays 0
									// when the quantity is 0, and gia2 follows via the rate unless
									// the currency is M_ma_nt0.
									if (num14 == 0M)
									{
										if (num17 != 0M)
										{
											num14 = SysFunc.Round(num15 / num17, StartUpTrans.M_ROUND_GIA);
										}
										e.Cell.Record.Cells["gia_nt2"].Value = num14;
										if (txtTy_gia.Value != null) e.Cell.Record.Cells["gia2"].Value = (txtMa_nt.Text == StartUpTrans.M_ma_nt0 ? num14 : SysFunc.Round(txtTy_gia.nValue * num14, Convert.ToInt16(StartUpTrans.M_ROUND)));
									}
									// In the M_ma_nt0 currency tien2 copies tien_nt2, overriding
									// any rate-based value above.
									if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
									{
										e.Cell.Record.Cells["tien2"].Value = e.Cell.Record.Cells["tien_nt2"].Value;
									}
									UpdateTienThue(e.Cell.Record);
									UpdateTotalHT();
								}
								break;
							case "tien2":
								if (e.Cell.IsDataChanged)
								{
									UpdateTienThue(e.Cell.Record);
								}
								break;
							// Tax code: stops when the editor value is null or the lookup is
							// unchanged. It copies tk_thue_co, thue_suat and loai_tk_co with the
							// same mapping as the per-line tax path of the ma_vt branch.
							case "ma_thue_i":
								{
									if (e.Editor.Value != null)
									{
										AutoCompleteTextBox textBox = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
										var cells = e.Cell.Record.Cells;
										DataRow rowResult = textBox.RowResult;
										if (!textBox.IsDataChanged)
										{
											break;
										}
										if (rowResult != null)
										{
											cells["tk_thue_i"].Value = rowResult["tk_thue_co"].ToString().Trim();
											cells["thue_suati"].Value = rowResult["thue_suat"];
											cells["loai_tk_thue"].Value = rowResult["loai_tk_co"];
											UpdateTienThue(e.Cell.Record);
										}
									}
									break;
								}
							// Runs without an IsDataChanged check; when the header ma_nt equals
							// M_ma_nt0 (both trimmed), thue takes thue_nt before tax is
							// recomputed.
							case "thue_nt":
								if (viewCt["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) e.Cell.Record.Cells["thue"].Value = e.Cell.Record.Cells["thue_nt"].Value;
								UpdateTienThue(e.Cell.Record);
								break;
							case "thue":
								UpdateTienThue(e.Cell.Record);
								break;
							// Same ma_td4_i refresh as the ma_vt branch, but without first
							// checking that the layout contains these fields.
							case "ma_vv_i":
								if (e.Cell.IsDataChanged)
								{
									string str3 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, e.Cell.Record.Cells["ma_vt"].Value.ToString().Trim(), e.Cell.Record.Cells["ma_vv_i"].Value.ToString().Trim());
									if (!str3.Equals("FALSE"))
									{
										e.Cell.Record.Cells["ma_td4_i"].Value = str3;
									}
								}
								break;
							// Used only when M_SD_HDDT is "1": looks up ph81 rows whose
							// tinh_trang_hddt is not 9. The entered number is left-padded with
							// spaces to the length GetDatabaseFieldLength reports for so_ct.
							case "so_hdb":
								if(StartUp.M_SD_HDDT.Equals("1"))
								{
									SqlCommand command2 = new SqlCommand("SELECT stt_rec,so_ct,ngay_ct FROM ph81 where tinh_trang_hddt != 9 and so_ct=@so_ct");
									command2.Parameters.AddWithValue("@so_ct", e.Cell.Record.Cells["so_hdb"].Value.ToString().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' '));
									DataTable dataTable = Sql.ExcuteReader(command2).Tables[0];
									// Only the first matching row fills so_hdb, stt_rec_hdb and
									// ngay_hdb; with no match the typed value stays and the other
									// two are untouched. The date is parsed from its string form
									// with the current culture.
									if(dataTable.Rows.Count > 0)
                                    {
                                        e.Cell.Record.Cells["so_hdb"].Value = dataTable.Rows[0]["so_ct"].ToString();
                                        e.Cell.Record.Cells["stt_rec_hdb"].Value = dataTable.Rows[0]["stt_rec"].ToString();
                                        e.Cell.Record.Cells["ngay_hdb"].Value = DateTime.Parse(dataTable.Rows[0]["ngay_ct"].ToString());
                                    }
								}
								break;
							// Goods type: a value of "90" clears unit, quantity, prices, tax rate,
							// tax amounts, tax code and tax account before
							// handleFieldsByGoodsTypeTT70 runs.
							case "ma_loai":
								{
									if (e.Editor.Value == null)
									{
										return;
									}
									string str = e.Editor.Value.ToString().Trim();
									if (str == "90")
									{
										e.Cell.Record.Cells["dvt"].Value = "";
										e.Cell.Record.Cells["so_luong"].Value = 0;
										e.Cell.Record.Cells["gia_nt2"].Value = 0;
										e.Cell.Record.Cells["gia2"].Value = 0;
										e.Cell.Record.Cells["thue_suati"].Value = 0;
										e.Cell.Record.Cells["thue_nt"].Value = 0;
										e.Cell.Record.Cells["thue"].Value = 0;
										e.Cell.Record.Cells["ma_thue_i"].Value = "";
										e.Cell.Record.Cells["tk_thue_i"].Value = "";
									}
									this.handleFieldsByGoodsTypeTT70();
									DataRowView dataItem = record.DataItem as DataRowView;
									// Clears the row's extra fields by code: "51" keeps so_khung
									// and so_may, "52" keeps bien_kiem_soat_ptvc, "53" keeps the
									// four nguoi_gui_hang fields, and any other code clears all
									// seven; totals are then refreshed.
									switch (str)
									{
										case "51":
											dataItem["bien_kiem_soat_ptvc"] = "";
											dataItem["ten_nguoi_gui_hang"] = "";
											dataItem["dc_nguoi_gui_hang"] = "";
											dataItem["mst_nguoi_gui_hang"] = "";
											dataItem["sodd_nguoi_gui_hang"] = "";
											break;
										case "52":
											dataItem["so_khung"] = "";
											dataItem["so_may"] = "";
											dataItem["ten_nguoi_gui_hang"] = "";
											dataItem["dc_nguoi_gui_hang"] = "";
											dataItem["mst_nguoi_gui_hang"] = "";
											dataItem["sodd_nguoi_gui_hang"] = "";
											break;
										case "53":
											dataItem["so_khung"] = "";
											dataItem["so_may"] = "";
											dataItem["bien_kiem_soat_ptvc"] = "";
											break;
										default:
											dataItem["so_khung"] = "";
											dataItem["so_may"] = "";
											dataItem["bien_kiem_soat_ptvc"] = "";
											dataItem["ten_nguoi_gui_hang"] = "";
											dataItem["dc_nguoi_gui_hang"] = "";
											dataItem["mst_nguoi_gui_hang"] = "";
											dataItem["sodd_nguoi_gui_hang"] = "";
											break;
									}
									UpdateTotalHT();
								}
								break;
						}
					}
				}
			}
			catch (Exception exception)
			{
				// Any failure in lookups, parsing or the nested calls is logged and not rethrown;
				// cell values set before the failure remain.
				ErrorLog.CatchMessage(exception);
			}

		}
	}
}

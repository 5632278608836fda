/*
 * Keeps a voucher form's totals, line tax amounts and buyer VAT details in step with the shared
 * dataset StartUpTrans.DsTrans. Tables[0] holds the header and Tables[1] the detail lines.
 * Checkbox handlers recompute line amounts and then call UpdateTotalHT, which sums the lines of
 * the current header's stt_rec into the total boxes. Buyer data moves through three column
 * families on the header row: *_dmkh (catalogue values), the VAT fields, and *_ph (what is
 * displayed), chosen by the sua_kh_thue flag. An allocation button and a panel of clickable
 * document numbers, resolved through the cached TableTT query, let the user reach linked vouchers.
 */
using ARCTHD5_HDDT;
using Arttpb;
using PbInfo = ARCTHD4.PbInfo;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
namespace ARCTHD5_HDDT
{
	public partial class FrmArcthd5Hddt : FormTrans, IComponentConnector
	{
		/// <summary>
		/// Recomputes the header total boxes from the detail rows whose stt_rec equals the first
		/// header view row's. It does nothing while the current action is Delete. Any exception is
		/// passed to ErrorLog.CatchMessage, so a failure part-way leaves some boxes updated and
		/// others not.
		/// </summary>
		private void UpdateTotalHT()
		{
			try
			{
				bool flag = FormTrans.currActionTask == ActionTask.Delete;
				if (!flag)
				{
					// AcceptChanges removes rows marked Deleted from the table. Reading a field of
					// a deleted row throws, so without this step the scans below would fail after
					// a line is removed. It also resets every row's state to Unchanged.
					StartUpTrans.DsTrans.Tables[1].AcceptChanges();
					decimal d = default(decimal);
					decimal d2 = default(decimal);
					// Foreign-currency amount total: a line whose trimmed ma_loai is "90" is
					// subtracted instead of added. Example: tien_nt2 values 100 and 30, with the
					// 30 on a "90" line, give d = 70.
					d = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(delegate(DataRow b)
					{
						int result;
						if (b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
						{
							result = 1;
						}
						else
						{
							result = 0;
						}
						return result != 0;
					}).Sum((DataRow x) =>
					{
						decimal num = ParseDecimal(x.Field<decimal?>("tien_nt2"), default(decimal));
						string text = x["ma_loai"].ToString().Trim();
						bool flag3 = text == "90";
						decimal result;
						if (flag3)
						{
							result = -num;
						}
						else
						{
							result = num;
						}
						return result;
					});
					// Both amount boxes first get the foreign sum; the base-currency box is
					// overwritten below when the voucher currency is not the base currency.
					this.txtt_tien.Value = d;
					this.txtt_tien_nt.Value = d;
					// Tax is summed without the "90" sign rule. Sum over decimal? skips null
					// values and yields 0 when no rows match, so num2 has a value here.
					decimal? num2 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(delegate(DataRow b)
					{
						int result;
						if (b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
						{
							result = 1;
						}
						else
						{
							result = 0;
						}
						return result != 0;
					}).Sum((DataRow x) => x.Field<decimal?>("thue_nt"));
					bool flag4 = num2.HasValue;
					if (flag4)
					{
						decimal.TryParse(num2.ToString(), out d2);
					}
					this.txtT_thue_nt.Value = (this.txtT_thue.Value = d2);
					// Grand total is amount plus tax. Example: d = 70 and d2 = 7 give 77 in both
					// total boxes.
					this.txtT_tt.Value = d + d2;
					this.txtT_tt_nt.Value = d + d2;
					// A voucher in a currency other than M_ma_nt0 also needs base-currency totals,
					// which come from the thue and tien2 columns instead of their _nt
					// counterparts.
					bool flag6 = !this.txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim());
					if (flag6)
					{
						decimal d3 = default(decimal);
						decimal? num3 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(delegate(DataRow b)
						{
							int result;
							if (b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
							{
								result = 1;
							}
							else
							{
								result = 0;
							}
							return result != 0;
						}).Sum((DataRow x) => x.Field<decimal?>("thue"));
						bool flag7 = num3.HasValue;
						if (flag7)
						{
							decimal.TryParse(num3.ToString(), out d3);
						}
						this.txtT_thue.Value = d3;
						decimal d4 = default(decimal);
						d4 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(delegate(DataRow b)
						{
							int result;
							if (b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
							{
								result = 1;
							}
							else
							{
								result = 0;
							}
							return result != 0;
						}).Sum((DataRow x) =>
						{
							decimal num5 = ParseDecimal(x.Field<decimal?>("tien2"), default(decimal));
							string text2 = x["ma_loai"].ToString().Trim();
							bool flag10 = text2 == "90";
							decimal result2;
							if (flag10)
							{
								result2 = -num5;
							}
							else
							{
								result2 = num5;
							}
							return result2;
						});
						// d3 is read back from the box it was just written to; a DBNull value
						// counts as 0.
						d3 = ((this.txtT_thue.Value == System.DBNull.Value) ? 0 : Convert.ToDecimal(this.txtT_thue.nValue));
						this.txtt_tien.Value = d4;
						// Base grand total is the signed tien2 sum plus the base tax; the foreign
						// boxes keep the values set above.
						this.txtT_tt.Value = d4 + d3;
					}
					else
					{
						// Same currency: the foreign boxes receive the same values already
						// assigned above.
						this.txtt_tien_nt.Value = d;
						this.txtT_tt_nt.Value = d + d2;
					}
				}
			}
			catch (Exception e)
			{
				ErrorLog.CatchMessage(e);
			}
		}

		/// <summary>
		/// Computes header tax as a percentage of the header amounts, rounded separately for
		/// foreign (M_ROUND_NT) and base (M_ROUND) currency. It writes the results only when
		/// sua_thue parses to 0, so a tax that was edited by hand is kept. Example: t_tien2
		/// 1,000,000 at thue_suat 10 gives t_thue 100,000.
		/// </summary>
		private void UpdateTongThue()
		{
			decimal d = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0m);
			int num = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"], 0);
			decimal d2 = default(decimal);
			decimal d3 = default(decimal);
			decimal d4 = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"], 0m);
			decimal d5 = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"], 0m);
			d2 = SysFunc.Round(d4 * d / 100m, StartUpTrans.M_ROUND_NT);
			d3 = SysFunc.Round(d5 * d / 100m, StartUpTrans.M_ROUND);
			bool flag = num == 0;
			if (flag)
			{
				StartUpTrans.DsTrans.Tables[0].Rows[FrmArcthd5Hddt.iRow]["t_thue_nt"] = d2;
				StartUpTrans.DsTrans.Tables[0].Rows[FrmArcthd5Hddt.iRow]["t_thue"] = d3;
			}
		}

		/// <summary>
		/// A null obj parses defaultvalue's own text and returns it. Non-numeric text makes
		/// TryParse set the result to 0, whatever the default: for example, "abc" with default 5
		/// returns 0.
		/// </summary>
		public int ParseInt(object obj, int defaultvalue)
		{
			int result = defaultvalue;
			int.TryParse((obj != null) ? obj.ToString() : defaultvalue.ToString(), out result);
			return result;
		}

		/// <summary>
		/// Setting the flag before moving focus matters: txtTk_du_voi_Tk_thue_PreviewGotFocus sends
		/// Return, and so skips the box, whenever this flag is false.
		/// </summary>
		private void Chksua_tk_thue_Checked(object sender, RoutedEventArgs e)
		{
			this.IsCheckedSua_HT_Thue.Value = true;
			this.txtTk_du_voi_Tk_thue.IsFocus = true;
		}

		/// <summary>
		/// In edit mode only, recomputes every line's tax from its own thue_suati rate and the
		/// exchange rate, then refreshes the totals. Lines without a rate or tien_nt2 are left as
		/// they are.
		/// </summary>
		private void Chksua_tk_thue_Unchecked(object sender, RoutedEventArgs e)
		{
			bool flag = !base.IsEditMode;
			if (!flag)
			{
				this.IsCheckedSua_HT_Thue.Value = false;
				for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
				{
					DataRowView dataRowView = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
					// A DBNull tien_nt2 renders as an empty string, so lines with no foreign
					// amount are skipped.
					bool flag2 = this.txtTy_gia.Value != null && !string.IsNullOrEmpty(dataRowView["tien_nt2"].ToString());
					if (flag2)
					{
						decimal d = default(decimal);
						decimal d2 = ParseDecimal(dataRowView["tien_nt2"].ToString(), 0m);
						d = this.txtTy_gia.nValue;
						decimal d3 = default(decimal);
						decimal d4 = default(decimal);
						decimal d5 = default(decimal);
						decimal d6 = default(decimal);
						d6 = ParseDecimal(dataRowView["thue_suati"].ToString(), 0m);
						// Base amounts and base tax are derived from the exchange rate only when
						// amounts are not being edited by hand, or when the voucher is in base
						// currency.
						bool flag3 = !this.Chksua_tien.IsChecked.Value || this.txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim());
						if (flag3)
						{
							// Example: ty_gia 23,000 × tien_nt2 10 gives tien2 230,000 after
							// rounding to M_ROUND. A result of 0 or less does not overwrite tien2,
							// but the tax below is still computed from it.
							d3 = SysFunc.Round(d * d2, StartUpTrans.M_ROUND);
							bool flag4 = d3 > 0m;
							if (flag4)
							{
								dataRowView["tien2"] = d3;
							}
							d5 = this.TinhThue(d3, d6);
							dataRowView["thue"] = SysFunc.Round(d5, StartUpTrans.M_ROUND);
						}
						d4 = this.TinhThue(d2, d6);
						// Foreign tax rounds with M_ROUND when the currency box text equals the
						// base currency exactly (untrimmed), and with M_ROUND_NT otherwise.
						bool flag5 = this.txtMa_nt.Text == StartUpTrans.M_ma_nt0;
						if (flag5)
						{
							d4 = SysFunc.Round(d4, StartUpTrans.M_ROUND);
						}
						else
						{
							d4 = SysFunc.Round(d4, StartUpTrans.M_ROUND_NT);
						}
						dataRowView["thue_nt"] = d4;
					}
				}
				this.UpdateTotalHT();
			}
		}

		private void Chksua_tien_Checked(object sender, RoutedEventArgs e)
		{
			this.IsCheckedSua_tien.Value = true;
		}

		/// <summary>
		/// Recalculation runs only when the checkbox is definitely unchecked (not null) and the
		/// sender's runtime type is named "CheckBox". UpdateTotalChkSua_tien must run before
		/// CalculateTyGia so that the rate step sees the rebuilt tien_nt2 values.
		/// </summary>
		private void Chksua_tien_Unchecked(object sender, RoutedEventArgs e)
		{
			bool flag = !base.IsEditMode;
			if (!flag)
			{
				this.IsCheckedSua_tien.Value = false;
				bool? isChecked = this.Chksua_tien.IsChecked;
				bool value = false;
				bool flag2 = isChecked.GetValueOrDefault() == value & isChecked != null && sender.GetType().Name.Equals("CheckBox");
				if (flag2)
				{
					this.UpdateTotalChkSua_tien();
					this.CalculateTyGia();
				}
			}
		}

		/// <summary>
		/// Rebuilds each line's tien_nt2 as so_luong × gia_nt, rounded to M_ROUND_NT, then
		/// refreshes totals. Example: 3 × 12.5 gives 37.5. A line with zero quantity or zero price
		/// keeps its current tien_nt2, and with no lines nothing is refreshed.
		/// </summary>
		private void UpdateTotalChkSua_tien()
		{
			int count = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
			bool flag = count > 0;
			if (flag)
			{
				decimal d = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0m);
				for (int i = 0; i < count; i++)
				{
					decimal d2 = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["so_luong"], 0m);
					decimal d3 = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["gia_nt"], 0m);
					bool flag2 = d2 != 0m;
					if (flag2)
					{
						bool flag3 = d3 != 0m;
						if (flag3)
						{
							decimal d4 = SysFunc.Round(d2 * d3, StartUpTrans.M_ROUND_NT);
							StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt2"] = d4;
						}
					}
				}
				this.UpdateTotalHT();
			}
		}

		public override string GetLanguageString(string code, string language)
		{
			return StartUp.GetLanguageString(code, language);
		}

		/// <summary>
		/// When a header row exists, any menu action other than btnSave reloads through
		/// LoadDataDu13. The currency marker's Value then becomes true only when ma_nt equals
		/// M_ma_nt0 exactly.
		/// </summary>
		private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
		{
			bool flag = StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0;
			if (flag)
			{
				bool flag2 = !menuItemName.Equals("btnSave");
				if (flag2)
				{
					this.LoadDataDu13();
				}
				this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
				this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
			}
		}

		/// <summary>
		/// Sending Return moves focus on, so the tax counter-account box can only be entered while
		/// IsCheckedSua_HT_Thue is set.
		/// </summary>
		private void txtTk_du_voi_Tk_thue_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			bool value = this.IsCheckedSua_HT_Thue.Value;
			if (!value)
			{
				WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
			}
		}

		/// <summary>
		/// When adding a voucher, the first time the grid gains focus with exactly one line whose
		/// dien_giaii is empty, that line inherits the header's dien_giai.
		/// </summary>
		private void GrdCt_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			bool flag = FormTrans.currActionTask == ActionTask.Add;
			if (flag)
			{
				bool flag2 = StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 1 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"].ToString() == string.Empty;
				if (flag2)
				{
					StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
				}
			}
		}

		/// <summary>
		/// Allocation is allowed only for a saved voucher (not in edit mode) whose status is "2";
		/// otherwise message 1140 or 1145 is shown.
		/// </summary>
		private void btnPhanbo_Click(object sender, RoutedEventArgs e)
		{
			bool isInEditMode = base.IsEditMode;
			if (isInEditMode)
			{
				ExMessageBox.Show(1140, StartupBase.SysObj, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				bool flag = !StartUpTrans.DsTrans.Tables[0].Rows[FrmArcthd5Hddt.iRow]["status"].ToString().Equals("2");
				if (flag)
				{
					ExMessageBox.Show(1145, StartupBase.SysObj, "Phải ghi vào sổ cái rồi mới phân bổ cho hóa đơn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else
				{
					string stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[FrmArcthd5Hddt.iRow]["stt_rec"].ToString();
					object obj = StartUpTrans.DsTrans.Tables[0].Rows[FrmArcthd5Hddt.iRow]["ngay_ct_ndvf"];
					// The voucher's ngay_ct_ndvf value is passed for both of the first two PbInfo
					// arguments.
					PbInfo pbInfo = new PbInfo(obj, obj, "", "", StartupBase.SysObj.M_ma_dvcs);
					pbInfo.TitleView = "Phan bo";
					// The semicolon-separated parameter list is stored in the static
					// Arttpb.StartUp.Procedure before Pb_tt is called, so that call sees it.
					string[] procedure = StartUpTrans.CommandInfo["parameter"].ToString().Split(new char[]
					{
						';'
					});
					Arttpb.StartUp.Procedure = procedure;
					new Arttpb.StartUp().Pb_tt(stt_rec, pbInfo);
					// Background priority makes the refresh run only after this handler and
					// higher-priority dispatcher work have finished: the invoice's so_ct_tt is
					// shown again from the saved voucher.
					base.Dispatcher.BeginInvoke(new Action(() =>
					{
						// The header table name comes from DmctInfo["m_phdbf"], while stt_rec is
						// passed as a parameter. If the query returns no row, the label is set to
						// an empty string.
						SqlCommand cmd = new SqlCommand("SELECT so_ct_tt FROM " + StartUpTrans.DmctInfo["m_phdbf"] + " WHERE stt_rec = @stt_rec");
						cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
						DataSet ds = Sql.ExcuteReader(cmd);
						// Setting lblSo_ct_tt.Text fires lblSo_ct_tt_TextChanged, which rebuilds
						// the clickable panel from the new value.
						lblSo_ct_tt.Text = (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) ? ds.Tables[0].Rows[0][0].ToString() : "";
					}), DispatcherPriority.Background, new object[0]);
				}
			}
		}

		/// <summary>
		/// When M_BP_BH is "0", leaving the box just sends Return. Otherwise the department names
		/// are copied from the lookup's RowResult, or cleared when the lookup found nothing.
		/// </summary>
		private void txtma_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			bool flag = StartUp.M_BP_BH.Equals("0");
			if (flag)
			{
				WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
			}
			else
			{
				bool flag2 = this.txtma_bp.RowResult != null;
				if (flag2)
				{
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = this.txtma_bp.RowResult["ten_bp"].ToString();
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = this.txtma_bp.RowResult["ten_bp2"].ToString();
				}
				else
				{
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = "";
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = "";
				}
			}
		}

		/// <summary>
		/// In edit mode, Ctrl+Up and Ctrl+Down move the active grid record. The modifier test is an
		/// exact match, so Ctrl+Shift+Up does nothing here.
		/// </summary>
		private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			bool flag = !IsInEditMode.Value;
			if (!flag)
			{
				switch (e.Key)
				{
				case Key.Up:
				{
					bool flag2 = Keyboard.Modifiers == ModifierKeys.Control;
					if (flag2)
					{
						this.MoveUp((DataRecord)this.GrdCt.ActiveRecord);
					}
					break;
				}
				case Key.Down:
				{
					bool flag3 = Keyboard.Modifiers == ModifierKeys.Control;
					if (flag3)
					{
						this.MoveDown((DataRecord)this.GrdCt.ActiveRecord);
					}
					break;
				}
				}
			}
		}

		/// <summary>
		/// Runs only when pnlSo_ct_tt exists and DrillDownType is "1". It replaces the panel's
		/// children with one underlined blue block per comma-separated number. Example: "A1, B2"
		/// gives blocks "A1," and "B2"; empty pieces are skipped.
		/// </summary>
		private void lblSo_ct_tt_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool flag = this.pnlSo_ct_tt == null;
			if (!flag)
			{
				bool flag2 = BrowseHelper.DrillDownType != "1";
				if (!flag2)
				{
					this.pnlSo_ct_tt.Children.Clear();
					// Clearing the cache makes TableTT query again for the new value the next time
					// a block is clicked.
					this.tbltt = null;
					TextBox textBox = sender as TextBox;
					bool flag3 = textBox.Text.Trim() == "";
					if (!flag3)
					{
						string[] array = textBox.Text.Trim().Split(new char[]
						{
							','
						});
						for (int i = 0; i < array.Length; i++)
						{
							string text = array[i].Trim();
							bool flag4 = text == "";
							if (!flag4)
							{
								bool flag5 = i < array.Length - 1;
								if (flag5)
								{
									text += ",";
								}
								TextBlock textBlock = new TextBlock();
								textBlock.Text = text;
								textBlock.Foreground = Brushes.Blue;
								textBlock.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
								textBlock.Cursor = Cursors.Hand;
								textBlock.TextDecorations = TextDecorations.Underline;
								this.pnlSo_ct_tt.Children.Add(textBlock);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads lazily and caches the vouchers linked to the current row through cttt20, by
		/// joining rows whose stt_rec matches the current row's stt_rec_tt. The cache stays until
		/// lblSo_ct_tt_TextChanged resets tbltt.
		/// </summary>
		private DataTable TableTT
		{
			get
			{
				bool flag = this.tbltt != null;
				DataTable result;
				if (flag)
				{
					result = this.tbltt;
				}
				else
				{
					string cmdText = "SELECT b.stt_rec, b.ma_ct, b.so_ct FROM cttt20 a JOIN cttt20 b ON a.stt_rec_tt = b.stt_rec WHERE a.stt_rec = @stt_rec";
					SqlCommand sqlCommand = new SqlCommand(cmdText);
					sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].Rows[FrmArcthd5Hddt.iRow]["stt_rec"].ToString();
					this.tbltt = Sql.ExcuteReader(sqlCommand).Tables[0];
					result = this.tbltt;
				}
				return result;
			}
		}

		/// <summary>
		/// The trailing comma added for display is trimmed before the number is looked up. The
		/// first TableTT row whose trimmed so_ct matches opens in its own voucher editor; with no
		/// match, nothing happens.
		/// </summary>
		private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			TextBlock textBlock = e.Source as TextBlock;
			string text = textBlock.Text.Trim(new char[]
			{
				','
			});
			DataRow dataRow = this.TableTT.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == text);
			bool flag = dataRow == null;
			if (!flag)
			{
				string ma_ct = dataRow["ma_ct"].ToString();
				string stt_rec = dataRow["stt_rec"].ToString();
				SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
			}
		}

		/// <summary>
		/// In edit mode, a modal FrmKHInfo dialog (ShowMode 1) confirmed with true marks the buyer
		/// override (sua_kh_thue = 1). The buyer boxes are then refilled from the header row's VAT
		/// fields, and isrecieve_mail follows the dialog's txtnhan_hddt checkbox as 1 or 0.
		/// </summary>
		private void btnKH_Thue_Click(object sender, RoutedEventArgs e)
		{
			bool value = IsInEditMode.Value;
			if (value)
			{
				DataRowView dataRowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
				FrmKHInfo frmKHInfo = new FrmKHInfo();
				frmKHInfo.ShowMode = 1;
				bool? flag = frmKHInfo.ShowDialog();
				bool flag2 = flag.GetValueOrDefault() && flag != null;
				if (flag2)
				{
					dataRowView["sua_kh_thue"] = 1;
					this.txtTen_kh_gc.Text = dataRowView["ten_kh_thue"].ToString().Trim();
					this.txtDia_chi_gc.Text = dataRowView["dia_chi"].ToString().Trim();
					this.txtMa_so_thue_gc.Text = dataRowView["ma_so_thue"].ToString().Trim();
					this.txtso_cmnd.Text = dataRowView["so_cmnd"].ToString().Trim();
					this.txtso_hc.Text = dataRowView["so_hc"].ToString().Trim();
					this.txtma_dv_mua.Text = dataRowView["ma_dv_mua"].ToString().Trim();
					this.txtemail_hddt_gc.Text = dataRowView["e_mail_hddt"].ToString().Trim();
					flag = frmKHInfo.txtnhan_hddt.IsChecked;
					bool flag3 = flag.Value;
					if (flag3)
					{
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 1;
					}
					else
					{
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Fills the buyer boxes from the header row's VAT fields. sender and e are not used, so
		/// btnCap_nhat_Click calls this with nulls.
		/// </summary>
		private void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
		{
			DataRowView dataRowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			this.txtTen_kh_gc.Text = dataRowView["ten_kh_thue"].ToString().Trim();
			this.txtDia_chi_gc.Text = dataRowView["dia_chi"].ToString().Trim();
			this.txtMa_so_thue_gc.Text = dataRowView["ma_so_thue"].ToString().Trim();
			this.txtso_cmnd.Text = dataRowView["so_cmnd"].ToString().Trim();
			this.txtso_hc.Text = dataRowView["so_hc"].ToString().Trim();
			this.txtma_dv_mua.Text = dataRowView["ma_dv_mua"].ToString().Trim();
			this.txtemail_hddt_gc.Text = dataRowView["e_mail_hddt"].ToString().Trim();
		}

		/// <summary>
		/// Clears four boxes; the so_cmnd, so_hc and ma_dv_mua boxes keep their text.
		/// </summary>
		private void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
		{
			this.txtTen_kh_gc.Text = "";
			this.txtDia_chi_gc.Text = "";
			this.txtMa_so_thue_gc.Text = "";
			this.txtemail_hddt_gc.Text = "";
		}

		/// <summary>
		/// Only outside edit mode: re-reads the saved voucher from v_ph25 and refreshes the
		/// catalogue (_dmkh) and display (_ph) buyer columns. VAT fields are reset to catalogue
		/// values unless sua_kh_thue is "1". The boxes are then updated, the display columns
		/// recomputed, and PostVATFromCust is run for this ma_ct and stt_rec.
		/// </summary>
		private void btnCap_nhat_Click(object sender, RoutedEventArgs e)
		{
			bool value = IsInEditMode.Value;
			if (!value)
			{
				DataRowView dataRowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
				string cmdText = "SELECT * FROM v_ph25 WHERE stt_rec = @stt_rec";
				SqlCommand sqlCommand = new SqlCommand(cmdText);
				sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = dataRowView["stt_rec"].ToString().Trim();
				DataSet dataSet = Sql.ExcuteReader(sqlCommand);
				bool flag = dataSet.Tables[0].Rows.Count > 0;
				if (flag)
				{
					DataRowView dataRowView2 = dataSet.Tables[0].DefaultView[0];
					DataRowView dataRowView3 = dataRowView;
					string propertyName = "ten_kh";
					object value2;
					// Each chained assignment stores the v_ph25 value in the _dmkh column and then
					// in the matching display column; for the name, that display column is ten_kh.
					dataRowView["ten_kh_dmkh"] = (value2 = dataRowView2["ten_kh_dmkh"]);
					dataRowView3[propertyName] = value2;
					dataRowView["ten_kh2"] = dataRowView2["ten_kh2_dmkh"];
					DataRowView dataRowView4 = dataRowView;
					string propertyName2 = "dia_chi_ph";
					dataRowView["dia_chi_dmkh"] = (value2 = dataRowView2["dia_chi_dmkh"]);
					dataRowView4[propertyName2] = value2;
					DataRowView dataRowView5 = dataRowView;
					string propertyName3 = "ma_so_thue_ph";
					dataRowView["ma_so_thue_dmkh"] = (value2 = dataRowView2["ma_so_thue_dmkh"]);
					dataRowView5[propertyName3] = value2;
					DataRowView dataRowView6 = dataRowView;
					string propertyName4 = "ma_so_thue_ph";
					dataRowView["ma_so_thue_dmkh"] = (value2 = dataRowView2["ma_so_thue_dmkh"]);
					dataRowView6[propertyName4] = value2;
					DataRowView dataRowView7 = dataRowView;
					string propertyName5 = "so_cmnd_ph";
					dataRowView["so_cmnd_dmkh"] = (value2 = dataRowView2["so_cmnd_dmkh"]);
					dataRowView7[propertyName5] = value2;
					DataRowView dataRowView8 = dataRowView;
					string propertyName6 = "so_hc_ph";
					dataRowView["so_hc_dmkh"] = (value2 = dataRowView2["so_hc_dmkh"]);
					dataRowView8[propertyName6] = value2;
					DataRowView dataRowView9 = dataRowView;
					string propertyName7 = "ma_dv_mua_ph";
					dataRowView["ma_dv_mua_dmkh"] = (value2 = dataRowView2["ma_dv_mua_dmkh"]);
					dataRowView9[propertyName7] = value2;
					DataRowView dataRowView10 = dataRowView;
					string propertyName8 = "e_mail_hddt_ph";
					dataRowView["e_mail_hddt_dmkh"] = (value2 = dataRowView2["e_mail_hddt_dmkh"]);
					dataRowView10[propertyName8] = value2;
					bool flag2 = dataRowView["sua_kh_thue"].ToString().Trim() != "1";
					if (flag2)
					{
						dataRowView["ten_kh_thue"] = dataRowView["ten_kh_dmkh"];
						dataRowView["dia_chi"] = dataRowView["dia_chi_dmkh"];
						dataRowView["ma_so_thue"] = dataRowView["ma_so_thue_dmkh"];
						dataRowView["so_cmnd"] = dataRowView["so_cmnd_dmkh"];
						dataRowView["so_hc"] = dataRowView["so_hc_dmkh"];
						dataRowView["ma_dv_mua"] = dataRowView["ma_dv_mua_dmkh"];
						dataRowView["e_mail_hddt"] = dataRowView["e_mail_hddt_dmkh"];
					}
				}
				// Shows or clears the buyer boxes to match the current override flag, whether or
				// not a v_ph25 row was found.
				bool flag3 = dataRowView["sua_kh_thue"].ToString().Trim() == "1";
				if (flag3)
				{
					this.txtsua_kh_thue_Checked(null, null);
				}
				else
				{
					this.txtsua_kh_thue_Unchecked(null, null);
				}
				FrmArcthd5Hddt.DisplayVATInfoInPh(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
				cmdText = "EXEC PostVATFromCust @Ma_ct, @Stt_rec";
				sqlCommand = new SqlCommand(cmdText);
				sqlCommand.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
				sqlCommand.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = dataRowView["stt_rec"];
				Sql.ExcuteNonQuery(sqlCommand);
			}
		}

		/// <summary>
		/// When sua_kh_thue is not "1", copies the VAT fields into the *_ph display columns, and
		/// each blank VAT field falls back to its catalogue (_dmkh) value. Example: ten_kh_thue ""
		/// gives ten_kh = ten_kh_dmkh and ten_kh2 = ten_kh2_dmkh. Otherwise ten_kh2 also receives
		/// ten_kh_thue. With the flag "1", the row is not touched.
		/// </summary>
		public static void DisplayVATInfoInPh(DataRowView r)
		{
			bool flag = r["sua_kh_thue"].ToString().Trim() != "1";
			if (flag)
			{
				r["ten_kh"] = r["ten_kh_thue"];
				r["ten_kh2"] = r["ten_kh_thue"];
				r["dia_chi_ph"] = r["dia_chi"];
				r["ma_so_thue_ph"] = r["ma_so_thue"];
				r["so_cmnd_ph"] = r["so_cmnd"];
				r["so_hc_ph"] = r["so_hc"];
				r["ma_dv_mua_ph"] = r["ma_dv_mua"];
				r["e_mail_hddt_ph"] = r["e_mail_hddt"];
				bool flag2 = r["ten_kh_thue"].ToString().Trim() == "";
				if (flag2)
				{
					r["ten_kh"] = r["ten_kh_dmkh"];
					r["ten_kh2"] = r["ten_kh2_dmkh"];
				}
				bool flag3 = r["dia_chi"].ToString().Trim() == "";
				if (flag3)
				{
					r["dia_chi_ph"] = r["dia_chi_dmkh"];
				}
				bool flag4 = r["ma_so_thue"].ToString().Trim() == "";
				if (flag4)
				{
					r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
				}
				bool flag5 = r["so_cmnd"].ToString().Trim() == "";
				if (flag5)
				{
					r["so_cmnd_ph"] = r["so_cmnd_dmkh"];
				}
				bool flag6 = r["so_hc"].ToString().Trim() == "";
				if (flag6)
				{
					r["so_hc_ph"] = r["so_hc_dmkh"];
				}
				bool flag7 = r["ma_dv_mua"].ToString().Trim() == "";
				if (flag7)
				{
					r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"];
				}
				bool flag8 = r["e_mail_hddt"].ToString().Trim() == "";
				if (flag8)
				{
					r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
				}
			}
		}

		/// <summary>
		/// Drops the buyer override: both flags become 0 and name, address and tax code are
		/// blanked, while so_cmnd, so_hc, ma_dv_mua and e_mail_hddt keep their values. Every
		/// display column then shows the catalogue value.
		/// </summary>
		private void CopyVATInfoInPh()
		{
			DataRowView dataRowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			dataRowView["sua_kh_thue"] = 0;
			dataRowView["khong_post_thue"] = 0;
			dataRowView["ten_kh_thue"] = "";
			dataRowView["dia_chi"] = "";
			dataRowView["ma_so_thue"] = "";
			dataRowView["ten_kh"] = dataRowView["ten_kh_dmkh"];
			dataRowView["ten_kh2"] = dataRowView["ten_kh2_dmkh"];
			dataRowView["dia_chi_ph"] = dataRowView["dia_chi_dmkh"];
			dataRowView["ma_so_thue_ph"] = dataRowView["ma_so_thue_dmkh"];
			dataRowView["so_cmnd_ph"] = dataRowView["so_cmnd_dmkh"];
			dataRowView["so_hc_ph"] = dataRowView["so_hc_dmkh"];
			dataRowView["ma_dv_mua_ph"] = dataRowView["ma_dv_mua_dmkh"];
			dataRowView["e_mail_hddt_ph"] = dataRowView["e_mail_hddt_dmkh"];
		}

		/// <summary>
		/// Stores the chosen customer's data in the _dmkh columns. e_mail_hddt_dmkh is updated only
		/// when kh's table has that column, and otherwise keeps its old value. A non-null sender
		/// also resets the override through CopyVATInfoInPh; a null sender refreshes only the
		/// catalogue columns.
		/// </summary>
		private void UpdateVATInfo(DataRow kh, object sender)
		{
			DataRowView dataRowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			dataRowView["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
			dataRowView["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
			dataRowView["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();
			dataRowView["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();
			dataRowView["so_cmnd_dmkh"] = kh["so_cmnd"].ToString().Trim();
			dataRowView["so_hc_dmkh"] = kh["so_hc"].ToString().Trim();
			dataRowView["ma_dv_mua_dmkh"] = kh["ma_dv_mua"].ToString().Trim();
			bool flag = kh.Table.Columns.Contains("e_mail_hddt");
			if (flag)
			{
				dataRowView["e_mail_hddt_dmkh"] = kh["e_mail_hddt"].ToString().Trim();
			}
			bool flag2 = sender != null;
			if (flag2)
			{
				this.CopyVATInfoInPh();
			}
		}

		/// <summary>
		/// Fills the blank VAT name, address, tax code and e-mail from the catalogue columns;
		/// non-blank values are kept. so_cmnd, so_hc and ma_dv_mua are not filled here.
		/// </summary>
		private void UpdateVAT2Post()
		{
			DataRowView dataRowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
			bool flag = dataRowView["ten_kh_thue"].ToString().Trim() == "";
			if (flag)
			{
				dataRowView["ten_kh_thue"] = dataRowView["ten_kh_dmkh"].ToString();
			}
			bool flag2 = dataRowView["dia_chi"].ToString().Trim() == "";
			if (flag2)
			{
				dataRowView["dia_chi"] = dataRowView["dia_chi_dmkh"].ToString();
			}
			bool flag3 = dataRowView["ma_so_thue"].ToString().Trim() == "";
			if (flag3)
			{
				dataRowView["ma_so_thue"] = dataRowView["ma_so_thue_dmkh"].ToString();
			}
			bool flag4 = dataRowView["e_mail_hddt"].ToString().Trim() == "";
			if (flag4)
			{
				dataRowView["e_mail_hddt"] = dataRowView["e_mail_hddt_dmkh"].ToString();
			}
		}
	}
}

/*
 * Shows two linked grids: grdPh lists rows from the ph table and grdCt lists rows from the ct
 * table, with ct's DataView filtered to the rows that match the header row the user activates.
 * SetSource binds both tables, and on its first call it also narrows ph's view. Activating a grdPh
 * row reads grouped tien_dt sums from cttt30, rewrites computed columns in every ct row, and
 * writes totals back into the activated row. The buttons pass either the active grdPh record or
 * every checked ("chon") record, one at a time through the dispatcher, to pb after
 * stored-procedure checks. Callers must assign ph and ct before the window loads, because
 * Form_Loaded passes them straight to SetSource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using System.Data.SqlClient;
using System.Windows.Threading;
using System.Diagnostics;

namespace Apttpb
{
	/// <summary>
	/// Interaction logic for ApPb.xaml
	/// </summary>
	public partial class ApttpbView : JalroTra.Form
	{
		/// <summary>
		/// Every button handler below hands grid records to this instance; the window creates one
		/// and keeps it for its whole life.
		/// </summary>
		private PhanBo pb = new PhanBo();

		/// <summary>
		/// Bound to grdPh; grdPh_RecordActivated writes da_pb and tien_chua_pb back into its rows
		/// through the grid cells.
		/// </summary>
		public DataTable ph;
		/// <summary>
		/// Bound to grdCt; grdPh_RecordActivated rewrites its computed columns in place and
		/// replaces its view's RowFilter each time.
		/// </summary>
		public DataTable ct;

		/// <summary>
		/// Compared against Str_ma_ct_pb with String.Contains, which is a substring test over the
		/// whole list, not a lookup of one comma-separated item; "" would always match, which is
		/// why each test also checks Ma_ct_hd == "" on its own.
		/// </summary>
		public string Ma_ct_hd = "PC1";
		private string Str_ma_ct_pb = "PC1,BN1,DMO,PN6,PXF,PK1,PN9";

		/// <summary>
		/// Fetched from the window resources in Form_Loaded; its Value becomes true only when
		/// StartUp.M_LAN is "V".
		/// </summary>
		private CodeValueBindingObject Voucher_Lan0;
		/// <summary>
		/// Built by get_Chuois on the first SetSource call from ct rows whose stt_rec_pn matches
		/// Stt_rec_hd; it is empty when no rows match.
		/// </summary>
		private string Str_so_ct_hd;
		/// <summary>
		/// Turned into OR'd so_ct LIKE terms by get_arr_so_ct; SetSource reads its Count, so it
		/// must be assigned before the first SetSource call whenever Ma_ct_hd is not in
		/// Str_ma_ct_pb.
		/// </summary>
		public List<string> Arr_so_ct_hd;

		/// <summary>
		/// Appended as ma_dvcs IN ('...') to the ph filter only when it is non-empty and the
		/// M_PB_DVCS_CK option is "1".
		/// </summary>
		public string Ma_dvcs_hd = "";

		private string Str_filter_ph = "";

		public string Stt_rec_hd = "";
		/// <summary>
		/// "" adds no stt_rec0 condition; the value "notRecordActive" adds "1 = 0" so the ct view
		/// comes out empty; any other value is matched with LIKE.
		/// </summary>
		public string Stt_rec0 = "";
		/// <summary>
		/// Starts at 1 so that only the first SetSource call narrows ph; it is incremented
		/// afterwards, so Refresh keeps the ph filter built at load.
		/// </summary>
		private int Ss_num = 1;
		/// <summary>
		/// Set to false when the narrowed ph view is empty. SetSource sets the ct filter before it
		/// computes this, so the " 1=0" override only affects later calls.
		/// </summary>
		private bool chk_Ph = true;

		private Style defaultDataRecordCellAreaStyle;

		/// <summary>
		/// Default "#,0" is a .NET numeric format with group separators and no decimals, so 1234567
		/// displays as 1,234,567 under an invariant-style culture.
		/// </summary>
		public static readonly DependencyProperty M_IP_TIENProperty = 
			DependencyProperty.Register("M_IP_TIEN", typeof(string), typeof(ApttpbView), new UIPropertyMetadata("#,0"));

		#region Constructor

		/// <summary>
		/// SetRowColorByTag must run after InitializeComponent because it reads grdCt; it tints ct
		/// rows whose tag is "*", which grdPh_RecordActivated sets. Record filtering on grdCt stays
		/// on only when the system variable M_PBHD_SHOW_FILTER_CT is "1".
		/// </summary>
		public ApttpbView()
		{
			this.InitializeComponent();
			this.Width = 960;
			this.Height = 680;
			SetRowColorByTag("tag", "*", Color.FromRgb(248, 241, 192));
			
			if (StartUp.SysObj.GetSysVar("M_PBHD_SHOW_FILTER_CT").ToString().Trim() != "1")
			{ 
				grdCt.FieldSettings.AllowRecordFiltering = false;
			}
		}
		#endregion Constructor

		#region Grid Event

		/// <summary>
		/// Marks Escape handled so the key does not also reach Form_PreviewKeyDown, which would
		/// call Close again.
		/// </summary>
		private void grdCt_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				Close();
			}
		}

		/// <summary>
		/// Radio buttons can raise Checked during InitializeComponent, before grdCt is assigned,
		/// hence the null guard. Clearing first keeps sorts from piling up: pbHd sorts by ngay_ct0
		/// then so_ct0, and any other button sorts by ngay_dh. grdCt_FieldLayoutInitialized also
		/// calls this with null event arguments.
		/// </summary>
		private void loaiPb_Checked(object sender, RoutedEventArgs e)
		{
			if (grdCt == null) return;
			RadioButton rd = sender as RadioButton;
			grdCt.FieldLayouts[0].SortedFields.Clear();
			if (rd.Name == "pbHd")
			{
				grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_ct0", ListSortDirection.Ascending, false));
				grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("so_ct0", ListSortDirection.Ascending, false));
			}
			else grdCt.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("ngay_dh", ListSortDirection.Ascending, false));
		}

		/// <summary>
		/// Builds one style for the record cell area, based on the current style or the theme
		/// default, with one DataTrigger per ';'-separated value. All triggers share the same
		/// binding and background setter, so "*;x" colors rows whose ColumnTag is "*" or "x". The
		/// binding starts at the cell area itself and follows Record.DataItem to the row column. If
		/// the grid rejects the style, the error is logged and the old style stays.
		/// </summary>
		public void SetRowColorByTag(string ColumnTag, string ArrValue, System.Windows.Media.Color color)
		{

			defaultDataRecordCellAreaStyle = grdCt.FieldLayoutSettings.DataRecordCellAreaStyle;
			Style styleColor = new Style(typeof(DataRecordCellArea));
			if (defaultDataRecordCellAreaStyle == null)
			{
				styleColor.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
			}
			else
			{
				styleColor.BasedOn = defaultDataRecordCellAreaStyle;
			}
			Binding binding = new Binding("Record.DataItem." + ColumnTag);
			binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);

			Setter classic = new Setter();
			classic.Property = Control.BackgroundProperty;
			classic.Value = new SolidColorBrush(color);
			string[] Aa = ArrValue.Split(';');
			DataTrigger[] dataTriggerClassic = new DataTrigger[Aa.Length];
			for (int i = 0; i < Aa.Length; i++)
			{
				dataTriggerClassic[i] = new DataTrigger();
				dataTriggerClassic[i].Binding = binding;
				dataTriggerClassic[i].Value = Aa[i];
				dataTriggerClassic[i].Setters.Add(classic);
				styleColor.Triggers.Add(dataTriggerClassic[i]);
			}
			try
			{
				this.grdCt.FieldLayoutSettings.DataRecordCellAreaStyle = styleColor;
			}
			catch (Exception err)
			{
				ErrorLog.CatchMessage(err);
			}
		}

		#endregion

		#region Form

		/// <summary>
		/// Without modifiers, F5 reloads and Escape closes. Ctrl+Tab moves focus from grdPh to
		/// grdCt, activating grdCt's first record if none is active, and from grdCt to Btn_pb.
		/// </summary>
		private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.Modifiers == ModifierKeys.None)
			{
				switch (e.Key)
				{
					case Key.F3:
						break;
					case Key.F5:
						Refresh();
						break;
					case Key.F8:
						break;
					case Key.Escape:
						e.Handled = true;
						Close();
						break;
					case Key.F4:
						break;
				}
			}
			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				switch (e.Key)
				{
					case Key.Tab:
						{
							if (grdPh.IsFocused)
							{
								if (grdCt.ActiveRecord == null && grdCt.Records.Count > 0) grdCt.ActiveRecord = grdCt.Records[0];
								grdCt.Focus();
							}
							else if (grdCt.IsFocused)
							{
								Btn_pb.Focus();
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Reloads only when StartUp.CmdQuery returns at least two tables: the first becomes ph and
		/// the second ct; otherwise the current data stays.
		/// </summary>
		private void Refresh()
		{
			DataSet dSrc = StartUp.SysObj.ExcuteReader(StartUp.CmdQuery);
			if (dSrc == null || dSrc.Tables.Count < 2) return;
			SetSource(dSrc.Tables[0], dSrc.Tables[1]);
		}

		/// <summary>
		/// A non-empty StartUp.Stt_rec hides the chon column and zeroes its width. pb_Click and
		/// xoa_Click test that visibility to choose single-record mode. ChangeLanguage is queued at
		/// Background priority so it runs after the initial binding and layout.
		/// </summary>
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			if (StartUp.Stt_rec != "")
			{
				grdPh.FieldLayouts[0].Fields["chon"].Visibility = System.Windows.Visibility.Hidden;
				grdPh.FieldLayouts[0].Fields["chon"].Width = new FieldLength(0);
			}

			Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
			Voucher_Lan0.Value = StartUp.M_LAN.Equals("V");

			SetSource(ph, ct);
			grdPh.Focus();
			Dispatcher.BeginInvoke(new Action(() =>
			{
				ChangeLanguage(StartUp.M_LAN, this);
			}), DispatcherPriority.Background);
		}
		#endregion

		/// <summary>
		/// Activating a real header row recomputes all ct rows from cttt30 in three queries, writes
		/// totals into the header row, then re-filters ct and flags rows that already have a cttt30
		/// entry.
		/// </summary>
		private void grdPh_RecordActivated(object sender, RecordActivatedEventArgs e)
		{
			BasicGridView grd = sender as BasicGridView;
			if (grd.ActiveRecord == null) return;
			DataRecord dr = (grd.ActiveRecord as DataRecord);
			if (dr is FilterRecord) return;
			string stt_rec = dr.Cells["stt_rec"].Value.ToString();
			string ma_dvcs = dr.Cells["ma_dvcs"].Value.ToString();
			string ma_kh = dr.Cells["ma_kh"].Value.ToString();
			string tk = dr.Cells["tk_i"].Value.ToString();
			string ma_nt = dr.Cells["ma_nt"].Value.ToString();
			// This first filter has no tag condition, so the view holds every matching ct row; arr
			// below is taken from this view.
			ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, false);

			// Sums of tien_dt for this header, grouped by stt_rec_tt; making the first column the
			// primary key lets Rows.Find look up a ct row by its stt_rec.
			String sSql = "SELECT stt_rec_tt, SUM(ISNULL(tien_dt, 0)) tien_dt FROM cttt30  WHERE stt_rec = @stt_rec AND tk = @tk AND ma_kh = @ma_kh GROUP BY stt_rec_tt ";
			System.Diagnostics.Debug.WriteLine(sSql);
			SqlCommand cmd = new SqlCommand(sSql);
			cmd.Parameters.AddWithValue("@stt_rec", stt_rec);
			cmd.Parameters.AddWithValue("@tk", tk);
			cmd.Parameters.AddWithValue("@ma_kh", ma_kh);
			DataSet ds = StartUp.SysObj.ExcuteReader(cmd);
			DataRowCollection drc = null;
			if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };
				drc = ds.Tables[0].Rows;
			}
			string[] arr = ct.DefaultView.Cast<DataRowView>().Select(x => x["stt_rec"].ToString()).ToArray();
			// Same sums, but for every other header (stt_rec != @stt_rec), limited to the stt_rec
			// values in arr, passed as one comma-joined string to dbo.InList.
			sSql = "SELECT stt_rec_tt, SUM(ISNULL(tien_dt, 0)) tien_dt FROM cttt30  WHERE stt_rec != @stt_rec AND dbo.InList(stt_rec_tt, @list, ',') = 1 AND tk = @tk AND ma_kh = @ma_kh GROUP BY stt_rec_tt ";
			cmd = new SqlCommand(sSql);
			cmd.Parameters.AddWithValue("@stt_rec", stt_rec);
			cmd.Parameters.AddWithValue("@list", string.Join(",", arr));
			cmd.Parameters.AddWithValue("@tk", tk);
			cmd.Parameters.AddWithValue("@ma_kh", ma_kh);
			ds = StartUp.SysObj.ExcuteReader(cmd);
			DataRowCollection drc0 = null;
			if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };
				drc0 = ds.Tables[0].Rows;
			}

			decimal tongDt = 0;
			decimal tienDt = 0;

			// Walks all ct rows, not just the filtered ones. Example: tien_hd 1000, other headers
			// 300, this header 200 gives tien_con_pt0 = 700 and tien_con_pt = 500, and adds 200 to
			// tongDt. Rows missing from a result get 0 for that sum.
			foreach (DataRow r in ct.Rows){
				if (drc0 != null)
				{
					DataRow rx = drc0.Find(r["stt_rec"]);
					if (rx != null)
					{
						r["t_tien_dt"] = rx["tien_dt"];
					}
					else
					{
						r["tien_con_pt"] = r["tien_hd"];
						r["t_tien_dt"] = 0;
					}
				}
				else
				{
					r["tien_con_pt"] = r["tien_hd"];
					r["t_tien_dt"] = 0;
				}
				if (drc != null)
				{
					DataRow rx = drc.Find(r["stt_rec"]);
					if (rx != null)
						r["tien_dt"] = rx["tien_dt"];
					else
						r["tien_dt"] = 0;
				}
				else
				{
					r["tien_dt"] = 0;
				}

				r["tien_con_pt0"] = PhanBo.ToDec(r["tien_hd"]) - PhanBo.ToDec(r["t_tien_dt"]);
				r["tien_con_pt"] = PhanBo.ToDec(r["tien_con_pt0"]) - (tienDt = PhanBo.ToDec(r["tien_dt"]));
				tongDt += tienDt;
			}
			// Example: t_tien_nt 1500 and tongDt 200 give da_pb 200 and tien_chua_pb 1300.
			dr.Cells["da_pb"].Value = tongDt;
			dr.Cells["tien_chua_pb"].Value = PhanBo.ToDec(dr.Cells["t_tien_nt"].Value) - tongDt;
			// Marks the recomputed ct rows unchanged so the edits above are not left pending as
			// row changes.
			ct.AcceptChanges();

			// Codes outside Str_ma_ct_pb filter by stt_rec_pn and stt_rec0; listed codes use
			// GetFilter with the tag condition, which keeps only rows tagged "*" or with a
			// non-zero amount.
			if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "" )
			{
				ct.DefaultView.RowFilter = "stt_rec_pn like '" + Stt_rec_hd + "'" +
										   (Stt_rec0 != "" ? Stt_rec0 == "notRecordActive" ? " and 1 = 0" : " and stt_rec0 like '" + Stt_rec0 + "'" : " and 1=1");
			}
			else
			{
				ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, true);
			}
			try
			{
				// Audit columns per stt_rec_tt for this header. Matching ct rows get tag "*",
				// which gives them the row color, and the others are cleared to DBNull. If
				// stt_rec_tt repeats, setting the key throws, and the catch only writes to debug
				// output.
				sSql = "SELECT a.stt_rec_tt, a.date_pb, a.time_pb, a.user_id_pb, b.user_name as user_name_pb FROM cttt30 a LEFT JOIN userinfo b ON a.user_id_pb = b.user_id WHERE a.stt_rec = @stt_rec"; 
				cmd = new SqlCommand(sSql);
				cmd.Parameters.AddWithValue("@stt_rec", stt_rec);
				ds = StartUp.SysObj.ExcuteReader(cmd);
				drc = null;
				if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				{
					ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns[0] };
					drc = ds.Tables[0].Rows;
				}
				DataRow rd = null;
				foreach (DataRow r in ct.Rows)
				{
					if (drc != null && (rd = drc.Find(r["stt_rec"])) != null)
					{
						r["tag"] = "*";
						r["date_pb"] = rd["date_pb"];
						r["time_pb"] = rd["time_pb"];
						r["user_id_pb"] = rd["user_id_pb"];
						r["user_name_pb"] = rd["user_name_pb"];
					}
					else
					{
						r["tag"] = "";
						r["date_pb"] = DBNull.Value;
						r["time_pb"] = DBNull.Value;
						r["user_id_pb"] = DBNull.Value;
						r["user_name_pb"] = DBNull.Value;
					}
				}
				if (grdCt.Records.Count > 0) grdCt.ActiveRecord = grdCt.Records[0];
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Returns a DataView RowFilter. ma_dvcs is included only when StartUp.M_PB_DVCS_CK is "1".
		/// LIKE without wildcards compares for equality, e.g. "ma_kh like 'K1' AND tk like 'T1' AND
		/// ma_nt LIKE 'VND'". With tag set, rows with all-zero amounts and no "*" tag are dropped.
		/// </summary>
		private string GetFilter(string ma_dvcs, string ma_kh, string tk, string ma_nt, bool tag)
		{
			string str = "";
			if (StartUp.M_PB_DVCS_CK == "1")
				str = string.Format("ma_dvcs like '{0}' AND ma_kh like '{1}' AND tk like '{2}' AND ma_nt LIKE '{3}'", ma_dvcs, ma_kh, tk, ma_nt);
			else 
				str = string.Format("ma_kh like '{0}' AND tk like '{1}' AND ma_nt LIKE '{2}'", ma_kh, tk, ma_nt);
			if (tag) str += " AND (tag = '*' OR tien_con_pt0 <> 0 OR tien_dt <> 0 OR tien_con_pt <> 0)";
			return str;
		}

		#region Button Event

		/// <summary>
		/// With chon hidden, only the active header goes to pb.Auto, as HoaDon when pbHd is checked
		/// and ThanhToan otherwise. In checked mode, each record must pass PhanBo.CanModify,
		/// CheckchonDapb must not return true, and Checkhdpb must return true before Phanbodachon
		/// walks the records.
		/// </summary>
		private void pb_Click(object sender, RoutedEventArgs e)
		{
			grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
			if (grdPh.FieldLayouts[0].Fields["chon"].Visibility == Visibility.Hidden)
			{
				if (grdPh.Records.Count == 0 || grdCt.Records.Count == 0)
				{
					ExMessageBox.Show(-1245, StartUp.SysObj, "Không có chứng từ để phân bổ!");
					return;
				}
				if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
				pb.Auto((grdPh.ActiveRecord as DataRecord), grdCt, pbHd.IsChecked.GetValueOrDefault() == true ? LoaiPb.HoaDon : LoaiPb.ThanhToan);
				return;
			}
			// Only cells holding true count as checked; null or DBNull chon values are skipped.
			DataRecord[] records = grdPh.Records.Select(a => a as DataRecord).Where(b => ((b.DataItem as DataRowView)["chon"] as bool?) == true)
				.ToArray();
			if (records.Length == 0)
			{
				ExMessageBox.Show(11, StartUp.SysObj, "Chưa chọn chứng từ!");
				return;
			}
			if (records.Any(x => !PhanBo.CanModify(x.Cells["stt_rec"].Value.ToString(), x.Cells["ma_ct"].Value.ToString(), "F3"))) return;
			string rec = string.Join(",", records.Select(b => (b.DataItem as DataRowView)["stt_rec"].ToString()).ToArray());
			if (CheckchonDapb(rec))
			{
				ExMessageBox.Show(-1270, StartUp.SysObj, "Phải xóa phân bổ của các hóa đơn trước!");
				return;
			}
			else
			{

				if (!Checkhdpb(records))
				{
					ExMessageBox.Show(-1245, StartUp.SysObj, "Không có chứng từ để phân bổ!");
					return;
				}
				StartUp.IsPhanboCheckChon = true;
				Phanbodachon(records,0);
			}
		}

		/// <summary>
		/// Sends one SQL batch: SELECT INTO with WHERE 1 = 0 creates an empty #list with cttt30's
		/// column types. It then inserts one row per distinct item, with quotes doubled, runs
		/// Apttpb-Checkhd and drops #list. The check passes only when the first cell of the first
		/// result is "1".
		/// </summary>
		private bool Checkhdpb(DataRecord[] records)
		{
			PhItem[] items =
				records.Select(x =>
				{
					DataRowView r = x.DataItem as DataRowView;
					return new PhItem(r["stt_rec"].ToString().Trim(), r["ma_dvcs"].ToString().Trim(),
						r["ma_kh"].ToString().Trim(), r["tk_i"].ToString().Trim());
				}).Distinct(new PhItemComparer()).ToArray();
			string sqlu = "SELECT stt_rec, ma_dvcs, ma_kh, tk INTO #list FROM cttt30 WHERE 1 = 0\n";
			sqlu += string.Join("\n", items.Select(x =>
					 string.Format("INSERT INTO #list VALUES('{0}', '{1}', '{2}', '{3}')", x.Stt_rec.Replace("'", "''"), x.Ma_dvcs.Replace("'", "''"),
						 x.Ma_kh.Replace("'", "''"), x.Tk.Replace("'", "''")
						 )).ToArray());
			sqlu += "\nEXEC [dbo].[Apttpb-Checkhd]";
			sqlu += "\nDROP TABLE #list";
			SqlCommand cmd = new SqlCommand(sqlu);
			DataSet ds = StartUp.SysObj.ExcuteReader(cmd);
			if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return false;
			return ds.Tables[0].Rows[0][0].ToString().Trim() == "1";
		}

		/// <summary>
		/// Passes the comma-joined stt_rec list as a single varchar to Apttpb-CheckAuto and returns
		/// true when the first cell is "1". pb_Click stops on true; xoa_Click stops on false.
		/// </summary>
		private bool CheckchonDapb(string stt_rec)
		{
			SqlCommand cmd = new SqlCommand("EXEC [dbo].[Apttpb-CheckAuto] @Stt_rec");
			cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
			DataSet ds = StartUp.SysObj.ExcuteReader(cmd);
			if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return false;
			return ds.Tables[0].Rows[0][0].ToString().Trim() == "1";
		}

		/// <summary>
		/// Handles one record per dispatcher call at Send priority, then queues the next. Setting
		/// ActiveRecord first lets grdPh_RecordActivated re-filter and recompute grdCt for that
		/// record before pb.Auto receives it. After the last one, the checks are cleared and the
		/// completion message is queued at Background priority. An empty array returns at once,
		/// with no message.
		/// </summary>
		private void Phanbodachon(DataRecord[] records, int index)
		{
			if (records.Length == 0) return;
			if (index >= records.Length)
			{
				SelectAll(false);
				Dispatcher.BeginInvoke(new Action(() =>
				{
					ExMessageBox.Show(-2655, StartUp.SysObj, "Đã phân bổ xong!");
				}), DispatcherPriority.Background);
				return;
			}
			Dispatcher.BeginInvoke(new Action<DataRecord[], int>((a, i) =>
			{
				DataRecord dr = a[i];
				grdPh.ActiveRecord = dr;
				pb.Auto((grdPh.ActiveRecord as DataRecord), grdCt, pbHd.IsChecked.GetValueOrDefault() == true ? LoaiPb.HoaDon : LoaiPb.ThanhToan);
				Phanbodachon(a, i + 1);
			}), DispatcherPriority.Send, records, index);
		}

		/// <summary>
		/// Mirrors pb_Click: single mode deletes for the active header, and checked mode requires
		/// CheckchonDapb to be true and a Yes answer. It also resets StartUp.IsPhanboCheckChon to
		/// false in single mode.
		/// </summary>
		private void xoa_Click(object sender, RoutedEventArgs e)
		{
			grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
			if (grdPh.FieldLayouts[0].Fields["chon"].Visibility == Visibility.Hidden)
			{
				StartUp.IsPhanboCheckChon = false;
				if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
				pb.Delete((grdPh.ActiveRecord as DataRecord), grdCt);
			}
			else
			{
				DataRecord[] records = grdPh.Records.Select(a => a as DataRecord).Where(b => ((b.DataItem as DataRowView)["chon"] as bool?) == true)
					.ToArray();
				if (records.Length == 0)
				{
					ExMessageBox.Show(12, StartUp.SysObj, "Chưa chọn chứng từ!");
					return;
				}

				string rec = string.Join(",", records.Select(b => (b.DataItem as DataRowView)["stt_rec"].ToString()).ToArray());
				if (!CheckchonDapb(rec))
				{
					ExMessageBox.Show(-1280, StartUp.SysObj, "Phiếu này chưa được phân bổ!");
					return;
				}

				if (ExMessageBox.Show(-2665, StartUp.SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo,
						MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
				StartUp.IsPhanboCheckChon = true;
				Xoadachon(records, 0);
			}
		}

		/// <summary>
		/// Same one-record-per-dispatch walk as Phanbodachon, ending with the checks cleared and no
		/// message.
		/// </summary>
		private void Xoadachon(DataRecord[] records, int index)
		{
			if (records.Length == 0) return;
			if (index >= records.Length) {
				SelectAll(false);
				return;
			}
			Dispatcher.BeginInvoke(new Action<DataRecord[],int>((a,i) =>
			{
				DataRecord dr = a[i];
				grdPh.ActiveRecord = dr;
				pb.Delete((grdPh.ActiveRecord as DataRecord), grdCt);
				Xoadachon(a, i + 1);
			}),DispatcherPriority.Send, records, index);
		}

		/// <summary>
		/// Needs real, non-filter active records in both grids; pending grdPh edits are discarded
		/// before both records go to pb.F3.
		/// </summary>
		private void pb_f3_Click(object sender, RoutedEventArgs e)
		{
			if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
			if (grdCt.ActiveRecord == null || grdCt.ActiveRecord is FilterRecord) return;
			grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
			if (grdPh.ActiveRecord != null && grdCt.ActiveRecord != null)
				pb.F3(grdPh.ActiveRecord as DataRecord, grdCt.ActiveRecord as DataRecord);
		}

		/// <summary>
		/// Same guards as pb_f3_Click, but the records go to pb.F8.
		/// </summary>
		private void xoa_f8_Click(object sender, RoutedEventArgs e)
		{
			if (grdPh.ActiveRecord == null || grdPh.ActiveRecord is FilterRecord) return;
			if (grdCt.ActiveRecord == null || grdCt.ActiveRecord is FilterRecord) return;
			grdPh.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
			if (grdPh.ActiveRecord != null && grdCt.ActiveRecord != null)
				pb.F8(grdPh.ActiveRecord as DataRecord, grdCt.ActiveRecord as DataRecord);
		}

		private void huy_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		#endregion

		#region Hàm tách chuổi
		
		/// <summary>
		/// ORs one "(tk_i like ... AND ma_kh like ...)" term per row, reading the table's tk
		/// column. Two rows give "(...) OR (...)", and an empty table gives "", which SetSource
		/// handles separately.
		/// </summary>
		public string get_Chuois(DataTable tb_1)
		{
			string tam1 = "";

			int d1 = tb_1.Rows.Count;
			int e1 = 0;
			while (e1 < d1)
			{
				if (e1 == d1 - 1)
				{
					tam1 = tam1 + "(tk_i like '" + tb_1.Rows[e1]["tk"] + "' AND ma_kh like '" + tb_1.Rows[e1]["ma_kh"] + "')";
				}
				else
				{
					tam1 = tam1 + "(tk_i like '" + tb_1.Rows[e1]["tk"] + "' AND ma_kh like '" + tb_1.Rows[e1]["ma_kh"] + "') OR ";
				}
				e1++;
			}
			return tam1;
		}

		/// <summary>
		/// Like get_Chuois, but the terms also include so_ct and read tk_i. An empty table yields
		/// "1 = 0", so the filter matches nothing.
		/// </summary>
		public string get_Chuois_ph(DataTable tb_1)
		{
			string tam1 = "";

			int d1 = tb_1.Rows.Count;
			int e1 = 0;
			while (e1 < d1)
			{
				if (e1 == d1 - 1)
				{
					tam1 = tam1 + "(tk_i like '" + tb_1.Rows[e1]["tk_i"] + "' AND ma_kh like '" + tb_1.Rows[e1]["ma_kh"] + 
						"' AND so_ct like '" + tb_1.Rows[e1]["so_ct"] + "')";
				}
				else
				{
					tam1 = tam1 + "(tk_i like '" + tb_1.Rows[e1]["tk_i"] + "' AND ma_kh like '" + tb_1.Rows[e1]["ma_kh"] + 
						"'  AND so_ct like '" + tb_1.Rows[e1]["so_ct"] + "') OR ";
				}
				e1++;
			}
			if (tam1 == "") return "1 = 0";
			return tam1;
		}

		/// <summary>
		/// ORs one so_ct LIKE term per list item; an empty list yields "so_ct like ''".
		/// </summary>
		public string get_arr_so_ct(List<string> arr_str)
		{
			string tam1 = "";
			int d1 = arr_str.Count;
			int e1 = 0;
			while (e1 < d1)
			{
				if (e1 == d1 - 1)
				{
					tam1 = tam1 + "(so_ct like '" + arr_str[e1] + "')";
				}
				else
				{
					tam1 = tam1 + "(so_ct like '" + arr_str[e1] + "') OR ";
				}
				e1++;
			}
			if (tam1 != "") return tam1;
			return "so_ct like ''";
		}
		#endregion 

		/// <summary>
		/// Remembers the active positions, blanks ty_gia and ty_giaf on rows in the base currency,
		/// filters ct by the first ph row's keys, and on the first call narrows ph. It then rebinds
		/// the grids and restores the positions after the dispatcher has handled the new data.
		/// </summary>
		public void SetSource(DataTable ph, DataTable ct)
		{
			int indexPh = 0;
			int indexCt = 0;
			if (grdPh.ActiveRecord != null) indexPh = grdPh.ActiveRecord.Index;
			if (grdCt.ActiveRecord != null) indexCt = grdCt.ActiveRecord.Index;
			if (ph != null && ct != null)
			{
				if (ph.Rows.Count > 0)
				{
					string ma_nt0 = StartUp.M_Ma_nt0;
					foreach (DataRow r in ph.Rows)
					{
						// Equals on the boxed cell compares exactly, so trailing spaces in ma_nt
						// prevent a match, unlike the trimmed ma_nt read below.
						if (r["ma_nt"].Equals(ma_nt0)) {
							r["ty_gia"] = DBNull.Value;
							r["ty_giaf"] = DBNull.Value;
						}
					}
					string ma_dvcs = ph.Rows[0]["ma_dvcs"].ToString();
					string ma_kh = ph.Rows[0]["ma_kh"].ToString();
					string tk = ph.Rows[0]["tk_i"].ToString();
					string ma_nt = ph.Rows[0]["ma_nt"].ToString().Trim();
					if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "" )
					{
						ct.DefaultView.RowFilter = "stt_rec_pn like '" + Stt_rec_hd + "'" +
												   (Stt_rec0 != "" ? Stt_rec0 == "notRecordActive" ? " and 1 = 0" : " and stt_rec0 like '" + Stt_rec0 + "'" : " and 1=1");
						if (!chk_Ph) ct.DefaultView.RowFilter = " 1=0";
					}
					else
					{
						ct.DefaultView.RowFilter = GetFilter(ma_dvcs, ma_kh, tk, ma_nt, true);
					}
				}
				else ct.DefaultView.RowFilter = "1=0";
			}
			// Two passes on the first call. Pass one keeps ph rows matching a ct (tk, ma_kh) pair
			// whose ((so_ct in Arr_so_ct_hd AND tien_chua_pb = 0) OR tien_chua_pb > 0), since AND
			// binds tighter than OR. Pass two rebuilds the filter from those rows' tk_i, ma_kh and
			// so_ct, so it no longer depends on tien_chua_pb.
			if ( Ss_num == 1 ){
				//tach chuoi so_ct_hd dua vao filter
				if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "" )
				{
					DataRow[] dr = ct.Select("stt_rec_pn like '" + Stt_rec_hd + "'" +
											 (Stt_rec0 != "" ? Stt_rec0 == "notRecordActive" ? " and 1 = 0" : " and stt_rec0 like '" + Stt_rec0 + "'" : " and 1=1"));
					
					DataTable tb_1 = null;
					if (dr.Count() == 0)
						tb_1 = ct.Clone();
					else
						tb_1 = dr.CopyToDataTable();
					Str_so_ct_hd = get_Chuois(tb_1);
				}
				//end tach chuoi so_ct_hd 

				bool chk_dvcs = StartUp.SysObj.GetOption("M_PB_DVCS_CK").ToString().Trim() != "1" ? true : false;

				if (!Str_ma_ct_pb.Contains(Ma_ct_hd) || Ma_ct_hd == "" )
				{
					//tach chuoi ben phieu kt
					if (Str_so_ct_hd != "")
					{
						Str_filter_ph = "(" + Str_so_ct_hd + ") AND ((" + get_arr_so_ct(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND ma_gd IN ('2','3','9')";
						if (!chk_dvcs && Ma_dvcs_hd != "")
						{
							Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
						}
					}
					else
					{
						Str_filter_ph = "(tk_i like '' AND ma_kh like '') AND ((" + get_arr_so_ct(Arr_so_ct_hd) + ") AND tien_chua_pb = 0 OR tien_chua_pb > 0) AND ma_gd IN ('2','3','9')";
						if (!chk_dvcs && Ma_dvcs_hd != "")
						{
							Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
						}
					}
					DataRow[] dr3 = ph.Select(Str_filter_ph);
					
					DataTable tb_2 = null;
					// Zero matches leaves tb_2 with no rows, so get_Chuois_ph returns "1 = 0" and
					// the ph view ends up empty.
					if (dr3.Count() == 0)
						tb_2 = ct.Clone();
					else
						tb_2 = dr3.CopyToDataTable();
					Str_filter_ph = "(" + get_Chuois_ph(tb_2) + ") AND ma_gd IN ('2','3','9')";
					if (!chk_dvcs && Ma_dvcs_hd != "")
					{
						Str_filter_ph += " AND ma_dvcs IN ('" + Ma_dvcs_hd + "')";
					}
					ph.DefaultView.RowFilter = Str_filter_ph;
					if (ph.DefaultView.ToTable().Rows.Count == 0)
					{
						chk_Ph = false;
					}
					//end tach chuoi ben phieu kt
				}
				Ss_num++;
			}//Ss_num

			// A grid is rebound only when a different table instance arrives, as from Refresh;
			// both rebinds are queued at Background priority.
			if (this.ph != ph) Dispatcher.BeginInvoke(new Action(() => { grdPh.DataSource = ph.DefaultView; }), DispatcherPriority.Background);
			if (this.ct != ct) Dispatcher.BeginInvoke(new Action(() => { grdCt.DataSource = ct.DefaultView; }), DispatcherPriority.Background);
			
			ct.DefaultView.Sort = "ngay_ct, so_ct, ma_kh";

			this.ph = ph;
			this.ct = ct;
			// Clamps the saved positions to the new counts: index 7 with 5 records becomes 4, and
			// 0 records gives -1, which is skipped. Exceptions here are swallowed.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				try
				{
					if (indexPh >= grdPh.Records.Count) indexPh = grdPh.Records.Count - 1;
					if (indexCt >= grdCt.Records.Count) indexCt = grdCt.Records.Count - 1;
					if (grdPh.Records.Count > 0 && indexPh >= 0) grdPh.ActiveRecord = grdPh.Records[indexPh];
					if (grdCt.Records.Count > 0 && indexCt >= 0) grdCt.ActiveRecord = grdCt.Records[indexCt];
				}
				catch (Exception e) { }
			}), DispatcherPriority.Background);
		}

		/// <summary>
		/// Reapplies the sort for whichever radio button is checked whenever grdCt builds its field
		/// layout.
		/// </summary>
		private void grdCt_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
		{
			if (pbHd.IsChecked.GetValueOrDefault()) loaiPb_Checked(pbHd, null);
			else loaiPb_Checked(pbTt, null);
		}

		/// <summary>
		/// Drills down only on single clicks, when DrillDownType is "1" and the clicked element's
		/// type qualifies; errors are logged.
		/// </summary>
		private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (e.ClickCount > 1) return;
				if (BrowseHelper.DrillDownType != "1") return;
				if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
				BrowseHelper.DrillDown(sender as XamDataGrid);
			}
			catch (Exception err)
			{
				SmErrorLib.ErrorLog.CatchMessage(err);
			}
		}

		/// <summary>
		/// Ctrl+A checks every header, Ctrl+U clears them all, and Space toggles the active one.
		/// </summary>
		private void grdPh_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				if (e.Key == Key.A)
					SelectAll(true);
				if (e.Key == Key.U)
					SelectAll(false);
			}
			if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
				SelectEntry();
		}

		/// <summary>
		/// A null or DBNull chon cell becomes false, not true, so the first Space on such a cell
		/// does not check it.
		/// </summary>
		private void SelectEntry()
		{
			DataRecord record = grdPh.ActiveRecord as DataRecord;
			if (record == null || record.RecordType != RecordType.DataRecord) return;
			var cell = record.Cells["chon"];
			if (cell.Value == null || cell.Value is DBNull)
				cell.Value = false;
			else cell.Value = (cell.Value as bool?).GetValueOrDefault() ? false : true;
		}

		/// <summary>
		/// EndEditMode and Update push each value into the underlying row, so pb_Click and
		/// xoa_Click see the change in DataItem.
		/// </summary>
		private void SelectAll(bool tag)
		{
			for (int i = 0; i < grdPh.Records.Count; i++)
			{
				DataRecord record = grdPh.Records[i] as DataRecord;
				record.Cells["chon"].Value = tag;
				record.Cells["chon"].EndEditMode();
				record.Update();
			}
		}
	}
}

/*
 * Runs a print dialog for one transaction voucher and for the whole filtered set. The constructor
 * copies StartUpTrans.DsTrans into dsSource, with header table 0 and detail table 1, adds
 * print-only columns, folds difference amounts into the totals and binds the copy to GridSearch.
 * Form_Loaded loads or seeds a settings row from GetPhIn and uses it as DataContext. Each print,
 * preview or PDF action first stores that row with SetPhIn. It then renames the tables to suit the
 * active template's nd51 flag, pads the detail lines and sets the copy number and "BẢN SAO" mark.
 * UpdateEmptyVonToDataPrint runs just before GridSearch produces the output. Batch actions repeat
 * this per header row, starting at row 1.
 */
using System;
using FrmLogin = INCTPXE.FrmLogin;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using static SmReport.Report;
using JalroTra;
using SmVoucherLib;
using Infragistics.Windows.DataPresenter;

namespace Insoctpxd
{
	/// <summary>
	/// Interaction logic for FrmPrintInsoctpxd.xaml
	/// </summary>
	public partial class FrmPrintInsoctpxd : JalroTra.Form
	{
		/// <summary>
		/// Working copy that the report templates bind to. It is built once in the constructor, and
		/// each action renames, filters and pads it in place, so those changes carry over from one
		/// button click to the next while the form stays open.
		/// </summary>
		DataSet dsSource = new DataSet();
		/// <summary>
		/// Set from the constructor argument. Form_Loaded uses it to decide whether the copy count
		/// so02 comes from the header's so_lien_hd or from DmctInfo["so_lien"].
		/// </summary>
		private bool IsND51;
		/// <summary>
		/// Minimum number of detail lines per printed voucher. InsertRowCT pads up to this count.
		/// It starts from DmctInfo, and every output action overwrites it from txtso_dong.
		/// </summary>
		private int so_dong_in = 1;
		public FrmPrintInsoctpxd(bool isND51)
		{
			this.InitializeComponent();

			// Convert.ToInt16 throws on text that is not a whole number within Int16 range, so
			// this setting must be numeric for the form to open.
			so_dong_in = Convert.ToInt16(StartUpTrans.DmctInfo["so_dong_in"]);

            IsND51 = isND51;

			//
			var cmdPh84 = new System.Data.SqlClient.SqlCommand("SELECT * FROM v_ph84 WHERE stt_rec = @stt_rec");
			// Looks up the first visible header row's stt_rec in v_ph84 to supply defaults for
			// ma_file and mau_hd.
			cmdPh84.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
			// The two assignments below read dsp.Rows[0], so the view must return a row for this
			// stt_rec whenever either field is blank on the voucher.
			DataTable dsp = Sql.ExcuteReader(cmdPh84).Tables[0];
			// Only blank values are filled, so a value already on the voucher wins. The write goes
			// into DsTrans itself, before the copy is taken, so dsSource sees the filled value.
			if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString().Trim()))
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"] = dsp.Rows[0]["ma_file"];

			if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"].ToString().Trim()))
				StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"] = dsp.Rows[0]["mau_hd"];
			//

			if (isND51)
				GridSearch.ReportGroupName = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
			else
				GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();

			// Each newly activated template row resets BtnXemLT and the copy count editor txtlien.
			GridSearch.XGReport.RecordActivated += new EventHandler<RecordActivatedEventArgs>(XGReport_RecordActivated);
			// The preview double-click takes the same path as the view button. btnxem_Click never
			// reads the null sender and args.
			GridSearch.ReportPreviewMouseDoubleClick+= (o, e) => {
				btnxem_Click(null, null);
			};//Add 09/01/15
			// Raised by the grid when a template is designed. The handler makes both table-name
			// sets present.
			GridSearch.PrepairDesignDsSource += GridSearch_PrepairDesignDsSource;

            // For "1", "2" and "3", Form_Loaded writes the signing date itself. Any value other
            // than "0" locks the date editor.
            if (StartUpTrans.Loai_ngay_ky != "0") txtNgay_ky.IsEnabled = false;

			//6/7/2014
			string m_view_lt = JalroTra.Sys.Option["M_VIEW_LT"].ToString().Trim();
			// With M_VIEW_LT "0", the continuous-view button is removed from the layout. The
			// window shrinks by the button width plus 12, and the button's grid column gets zero
			// width. For example, an 80-wide button makes the window 92 narrower.
			if (m_view_lt.Equals("0"))
			{
				this.Width = this.Width - this.BtnXemLT.Width - 12;
				// The button's parent must be a Grid; otherwise the as-cast gives null.
				Grid parentGrid = this.BtnXemLT.Parent as Grid;
				int colorDefinition = Grid.GetColumn(this.BtnXemLT);
				parentGrid.ColumnDefinitions[colorDefinition].Width = new GridLength(0);

				this.BtnXemLT.IsTabStop = false;
			}

			if (StartUpTrans.Loai_ngay_ky != "0") txtNgay_ky.IsEnabled = false;

			// Taking a copy keeps the added columns, the renames and the padding rows out of
			// DsTrans.
			dsSource = StartUpTrans.DsTrans.Copy();
			const string PH = "TablePH";
			const string CT = "TableCT";
			//Add 11/9/14
			dsSource.Tables[0].TableName = PH;
			dsSource.Tables[1].TableName = CT;

			//Add
			DataColumn col;
			// Holds the copy number being printed. btnin_Click writes 1 to n, and the batch paths
			// write the total number of runs.
			col = new DataColumn("so_lien", Type.GetType("System.Int32")); col.DefaultValue = 1;
			dsSource.Tables[0].Columns.Add(col);
			//
			col = new DataColumn("so_ct_goc", Type.GetType("System.Int32")); col.DefaultValue = 0;
			dsSource.Tables[0].Columns.Add(col);
			//
			col = new DataColumn("ban_sao", Type.GetType("System.String")); col.DefaultValue = "";
			dsSource.Tables[0].Columns.Add(col);
			    //Add 09/01/15
			col = new DataColumn("tag", Type.GetType("System.Int32")); col.DefaultValue = 0;
			dsSource.Tables[1].Columns.Add(col);
			//
			col = new DataColumn("stt", Type.GetType("System.String")); col.DefaultValue = "";
			dsSource.Tables[1].Columns.Add(col);
			if (!dsSource.Tables[0].Columns.Contains("nguoi_nhan_hang"))
			{
				// Its default is the first visible voucher's ong_ba, so new header rows carry the
				// receiver's name.
				col = new DataColumn("nguoi_nhan_hang"); col.DefaultValue = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"];
				dsSource.Tables[0].Columns.Add(col);
			}
			//
			if (!dsSource.Tables[0].Columns.Contains("ngay_ky_phieu")) dsSource.Tables[0].Columns.Add("ngay_ky_phieu", Type.GetType("System.DateTime"));
			if (!dsSource.Tables[0].Columns.Contains("nguoi_lap_phieu")) dsSource.Tables[0].Columns.Add("nguoi_lap_phieu");
			if (!dsSource.Tables[0].Columns.Contains("ho_ten_thukho")) dsSource.Tables[0].Columns.Add("ho_ten_thukho");

			// Both views are limited to the current voucher, so DefaultView[0] means that voucher
			// throughout the rest of the class.
			dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
			dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
			// Sorting by stt_rec0 keeps lines in key order. It also puts the padding rows, keyed
			// "999", after any line whose key sorts lower.
			dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

			// The copy gets tien + tien_cl and t_tien + t_tien_cl. This runs once, so the amounts
			// are added a single time.
			AddTien_Cl(dsSource);
			// Adds a one-row table that carries the company name for the templates.
			dsSource.Tables.Add(CreateTableInfo());
			StartUp.GetDmnt(dsSource);
			// GridSearch binds to the same object. Later reassignments hand back this set after it
			// changes.
			GridSearch.DSource = dsSource;

			// The caption comes from the system variable. Language "V" reads it with GetSysVar,
			// and any other language uses GetSysVar2.
			if (StartUpTrans.M_LAN.Equals("V"))
				btnExport.Content = ((string)JalroTra.StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN")).ToString();
			else
				btnExport.Content = ((string)JalroTra.StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN")).ToString();
		}

		//6/7/2014
		void UpdateDataXemLT(DataSet ds)
		{
			// Works on the continuous-print set's "table1" and adds the difference amounts into
			// each row. For example, tien 1,000,000 with tien_cl 2,500 becomes 1,002,500.
			var dt = ds.Tables["table1"];
			foreach (DataRow dr in dt.Rows)
			{
				dr["tien"] = Sys.Data.ToDec(dr["tien"]) + Sys.Data.ToDec(dr["tien_cl"]);
				dr["t_tien"] = Sys.Data.ToDec(dr["t_tien"]) + Sys.Data.ToDec(dr["t_tien_cl"]);

				//Add 27/5/2014
				DataRow[] row = StartUpTrans.DsTrans.Tables[1].Select("stt_rec = '" + dr["stt_rec"].ToString().Trim() + "' and stt_rec0 = '" + dr["stt_rec0"].ToString().Trim() + "'");
				if (row != null && row.Length > 0)
				{
					dr["ton13"] = row[0]["ton13"];
					dr["ton13_dvt_hai"] = row[0]["ton13_dvt_hai"];
				}
				//		
			}
			// Clears the row states, so the edited rows count as unchanged.
			dt.AcceptChanges();
		}

		/// <summary>
		/// Cộng thêm tiền chênh
		/// </summary>
		/// <param name="ds"></param>
		void AddTien_Cl(DataSet ds)
		{
			// Needs both a header table and a detail table; otherwise nothing changes.
			if (ds.Tables.Count < 2) return;

			var ct = ds.Tables[1];
			// A detail table without tien_cl ends the method before the header is checked. Header
			// totals are therefore adjusted only when both difference columns exist.
			if (!ct.Columns.Contains("tien_cl")) return;

			foreach (DataRow dr in ct.Rows)
			{
				decimal tien_cl = Sys.Data.ToDec(dr["tien_cl"]);
				decimal tien = Sys.Data.ToDec(dr["tien"]);
				dr["tien"] = tien + tien_cl;
			}

			var ph = ds.Tables[0];
			if (!ph.Columns.Contains("t_tien_cl")) return;

			foreach (DataRow dr in ph.Rows)
			{
				// Example: t_tien 5,000,000 with t_tien_cl 120,000 gives 5,120,000.
				decimal tien_cl = Sys.Data.ToDec(dr["t_tien_cl"]);
				decimal tien = Sys.Data.ToDec(dr["t_tien"]);
				dr["t_tien"] = tien + tien_cl;
			}
		}

		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			// The window title is passed through Cat_Dau.
			this.Title = LorlaNor.SysFunc.Cat_Dau(this.Title);

			#region Phinin
			// If no settings row exists yet, one is seeded: so01 is 0, so02 is the header's
			// so_lien_hd, so03 is the line count, gc02 is ong_ba, and gc03 is the storekeeper for
			// the first detail line's warehouse.
			DataTable dt = StartUpTrans.GetPhIn();
			DataRow dr = null;

			if (dt.Rows.Count == 0)
			{
				dr = dt.NewRow();
				StartUpTrans.UpdateDefaultPhIn(dr);

				dr["ma_ct"] = StartUpTrans.Ma_ct;
				dr["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
				
				dr["so01"] = 0;
				decimal so_lien_hd;
				// TryParse leaves 0 when so_lien_hd is blank or not a number.
				decimal.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim(), out so_lien_hd);

				dr["so02"] = so_lien_hd.ToString().Trim();
				
				dr["so03"] = so_dong_in;
				
				dr["gc02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString();
				string ma_kho = "";
				// With no detail lines, an empty warehouse code goes to GetThu_kho.
				if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
					ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString().Trim();
				dr["gc03"] = StartUpTrans.GetThu_kho(ma_kho);
				//
				dt.Rows.Add(dr);
			}

			// From here on, the first row is used whether it was just seeded or loaded.
			dr = dt.Rows[0];
			// "1" takes ngay_lct, "2" takes ngay_ct and "3" takes today. Any other value keeps the
			// stored date.
			switch (StartUpTrans.Loai_ngay_ky)
			{
				case "1":
					dr["ngay_ky_phieu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"];
					break;
				case "2":
					dr["ngay_ky_phieu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
					break;
				case "3":
					dr["ngay_ky_phieu"] = DateTime.Now.Date;
					break;
			}

			// so02 is overwritten in both branches, replacing any seeded or stored value. An ND51
			// form not opened from dmqs takes the header's so_lien_hd; every other case takes
			// DmctInfo["so_lien"].
			if (this.IsND51 && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
			{
				decimal so_lien_hd1 = 0; decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim(), out so_lien_hd1);
				dr["so02"] = so_lien_hd1;
			}
			else
			{
				decimal so_lien = 0; decimal.TryParse(StartUpTrans.DmctInfo["so_lien"].ToString().Trim(), out so_lien);
				dr["so02"] = so_lien;
			}

			// The editors bind to this table. Output actions read it back through DataContext and
			// pass it to SetPhIn.
			DataContext = dt;
			txtctu0.Focus();
			#endregion

			// When no template is active, the first one becomes active, and its first cell gets
			// the focus.
			if (GridSearch.XGReport.ActiveRecord == null)
			{
				if (GridSearch.XGReport.Records.Count > 0) GridSearch.XGReport.Records.DataPresenter.ActiveRecord = GridSearch.XGReport.Records[0] as DataRecord;
			}
			//FOCUS THAT VAO PHIEU
			if (GridSearch.XGReport.Records.DataPresenter.ActiveRecord != null)
				GridSearch.XGReport.Records.DataPresenter.ActiveCell = (GridSearch.XGReport.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
			//
			#region Lanctu
			if (GridSearch.XGReport.ActiveRecord != null || GridSearch.XGReport.ActiveRecord != null
				&& GridSearch.XGReport.ActiveRecord.RecordType == RecordType.DataRecord)
			{
				// Uses the same copy-count rule as XGReport_RecordActivated. An nd51 template
				// outside dmqs locks txtlien to so_lien_hd; otherwise the count comes editable
				// from DmctInfo.
				DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
				string nd51 = drv["nd51"].ToString();

				if (nd51 == "1" && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
				{
					txtlien.IsReadOnly = true;
					//
					txtlien.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
				}
				else
				{
					txtlien.IsReadOnly = false;
					//
					txtlien.Text = StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
				}
			}
			#endregion

			//
			UpdateToPhin_Inlt();
		}

		/// <summary>
		/// Adds a PhinInfo settings row for each header row that has a non-blank stt_rec and no row
		/// yet. This lets batch actions find settings for every filtered voucher. Values follow the
		/// defaults Form_Loaded seeds for the current voucher.
		/// </summary>
		void UpdateToPhin_Inlt()
		{
			var columns = new string[] { "stt_rec", "ma_ct", "so01", "so02", "so03", "gc02", "gc03", "nguoi_lap_phieu", "ngay_ky_phieu" };

			// The query is lazy. Count() and CopyToDataTable each run it and build fresh rows.
			// Both runs read PhinInfo before the merge, so they yield the same set.
			var rows = StartUpTrans.DsTrans.Tables[0].AsEnumerable()
				.Where(x => x["stt_rec"].ToString().Trim() != "" &&
					!StartUpTrans.PhinInfo.Rows.Cast<DataRow>().Any(y => x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim()))
				.Select(x =>
				{
					var dr = StartUpTrans.PhinInfo.NewRow();
					foreach (var column in columns)
					{
						switch (column)
						{
							case "stt_rec":
								dr[column] = x[column];
								break;
							case "ma_ct":
								dr[column] = StartUpTrans.Ma_ct;
								break;
							case "so01":
								dr[column] = 0;
								break;
							case "so02":
								decimal so02;
								decimal.TryParse(x["so_lien_hd"].ToString().Trim(), out so02);
								dr[column] = so02;
								break;
							case "so03":
								dr[column] = so_dong_in;
								break;
							case "gc02":
								dr[column] = x["ong_ba"].ToString();
								break;
							case "gc03":
								// gc03 is set only when the detail table has ma_kho_i. It uses the
								// first detail line with the same stt_rec; with none, an empty
								// code is looked up.
								if (StartUpTrans.DsTrans.Tables[1].Columns.Contains("ma_kho_i"))
								{
									string ma_kho = "";
									var coll = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(z => x["stt_rec"].ToString().Trim() == z["stt_rec"].ToString().Trim());
									if (coll.Count() > 0)
										ma_kho = coll.FirstOrDefault()["ma_kho_i"].ToString().Trim();
									dr[column] = StartUpTrans.GetThu_kho(ma_kho);
								}
								break;
							case "ngay_ky_phieu":
								switch (StartUpTrans.Loai_ngay_ky)
								{
									case "1":
										dr["ngay_ky_phieu"] = x["ngay_lct"];
										break;
									case "2":
										dr["ngay_ky_phieu"] = x["ngay_ct"];
										break;
									case "3":
										dr["ngay_ky_phieu"] = DateTime.Now.Date;
										break;
								}
								break;
							case "nguoi_lap_phieu":
								// The preparer's name is filled only for users flagged as
								// preparers.
								if (Sys.User.La_nguoi_lap_phieu)
									dr["nguoi_lap_phieu"] = Sys.User.Comment;
								break;
							default:
								break;
						}
					}
					return dr;
				});

			// CopyToDataTable throws on an empty sequence, hence the count check.
			// MissingSchemaAction.Ignore drops any column that PhinInfo lacks.
			if (rows.Count() > 0)
				StartUpTrans.PhinInfo.Merge(rows.CopyToDataTable(), false, MissingSchemaAction.Ignore);
		}

		void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
		{
			//Add 27/6/14
			if (GridSearch.XGReport.ActiveRecord == null || GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord) return;
			var drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
			// The continuous-view button is enabled only when the template's is_rptlt is 1.
			BtnXemLT.IsEnabled = Sys.Data.ToInt(drv["is_rptlt"]) == 1;
			//

			#region Lanctu
			if (GridSearch.XGReport.ActiveRecord == null)
				return;

			if (GridSearch.XGReport.ActiveRecord.RecordType == RecordType.DataRecord)
			{
				DataRowView drv1 = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
				string nd51 = drv1["nd51"].ToString();

				if (nd51 == "1" && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
				{
					txtlien.IsReadOnly = true;
					//
					txtlien.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
				}
				else
				{
					txtlien.IsReadOnly = false;
					//
					txtlien.Text = StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
				}
			}
			#endregion
		}

		DataTable CreateTableInfo()
		{
			var dt = new DataTable();
			dt.TableName = "TableInfo";

			DataColumn col;
			// The company name enters through DefaultValue, so the row created below gets it.
			col = new DataColumn("M_Ten_CTY", Type.GetType("System.String")); col.DefaultValue = JalroTra.StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString();
			dt.Columns.Add(col);
			DataRow row;
			row = dt.NewRow();
			dt.Rows.Add(row);
			return dt;
		}

		/// <summary>
		/// Numbers the visible detail lines in stt and pads them with blank rows up to so_dong_in.
		/// Padding rows get tag 1 and stt_rec0 "999". Example: 3 lines with so_dong_in 10 add 7
		/// blank rows. The parameter is not read.
		/// </summary>
		void InsertRowCT(string nd51)
		{
			#region Them dong rong cho hoa don-phieu hang tang
			// ToTable works on the current filtered view, so padding that belongs to another
			// voucher does not block this one.
			DataRow[] drs = dsSource.Tables[1].DefaultView.ToTable().Select("tag = 1");
			if (drs.Count() > 0) return;

			string stt_rec = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString();
			int stt = 1;
			// The view is sorted by stt_rec0, so numbering follows line order.
			foreach (DataRowView drv in dsSource.Tables[1].DefaultView)
			{
				drv["stt"] = stt; stt += 1;
			}
			int countrow = dsSource.Tables[1].DefaultView.Count;
			if (countrow < so_dong_in)
			{
				for (int i = countrow; i < so_dong_in; i++)
				{
					DataRow drCT = dsSource.Tables[1].NewRow();
					drCT["stt_rec"] = stt_rec;
					drCT["stt_rec0"] = "999";
					drCT["tag"] = 1;

					dsSource.Tables[1].Rows.Add(drCT);
				}
			}
			// Setting the filter and sort again makes the new padding rows show in the view, after
			// the real lines.
			dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
			dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

			GridSearch.DSource = dsSource;
			#endregion
		}

		/// <summary>
		/// Prints the current voucher once per needed run and then closes. Invalid input, a missing
		/// template, a foreign unit or a cancelled login return early and leave the form open.
		/// </summary>
		private void btnin_Click(object sender, RoutedEventArgs e)
		{
			if (!CheckValid()) return;
			if (GridSearch.XGReport.ActiveRecord == null) return;

			//
			if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
			{
				ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

            // The line count in the editor replaces the seeded value before any padding.
            so_dong_in = (int)txtso_dong.nValue;

            // Stores the edited settings row first, so the steps below see the user's values.
            StartUpTrans.SetPhIn(DataContext as System.Data.DataTable);

			// For a continuous template, the combined set is built for this voucher, printed once,
			// and the form closes.
			if (GridSearch.IsSelectedInlt)
			{
				LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
				UpdateEmptyVonToDataPrint();
				GridSearch.V_In();
				this.Close();
				return;
			}

            string table_PH = "TablePH";
            string table_CT = "TableCT";

            DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            string nd51 = drv["nd51"].ToString();

            // An nd51 template binds to "Table" and "Table1"; others bind to "TablePH" and
            // "TableCT". DataSet table names must be unique, so any clone with the target name is
            // removed before renaming.
            if (nd51.Equals("1"))
            {
                table_PH = "Table";
                table_CT = "Table1";
            }

            if (dsSource.Tables[0].TableName == "TablePH" && table_PH == "Table" && dsSource.Tables.Contains("Table"))
                dsSource.Tables.Remove("Table");

            if (dsSource.Tables[1].TableName == "TableCT" && table_CT == "Table1" && dsSource.Tables.Contains("Table1"))
                dsSource.Tables.Remove("Table1");

            dsSource.Tables[0].TableName = table_PH;
            dsSource.Tables[1].TableName = table_CT;

			// With txtlien empty, nothing prints and the form just closes.
			if (txtlien.Value != null)
			{
				//Chi khi nhap so lien hd moi cap nhap
				StartUpTrans.UpdateFromPhIn(DataContext as System.Data.DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho=gc03");

                //des 03/8/2015 popup login khi in hd ban_tien va in_lien_tuc=0
                string mau_tu_in = drv["mau_tu_in"].ToString(); 
                // sl_in is the voucher's print count so far.
                int sl_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
                // A self-printed nd51 invoice that has already been printed needs a fresh login.
                // Cancelling returns without printing.
                if (mau_tu_in == "1" && nd51 == "1" && sl_in >0 )
                {
                    var f1 = new FrmLogin();
                    f1.ShowDialog();

                    if (!f1.IsLogined)
                        return;
                }
                //end 03/8/2015 popup login khi in hd ban_tien
				//

				int i = 1; int so_lien = 0; int banSao = 0;
				// so_lien_hd comes from GetSo_lien for the template and voucher, so_lien from the
				// header, and banSao from so_lien_xac_minh.
				int so_lien_hd = Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
				int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien);
				int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out banSao);
				// When GetSo_lien exceeds so_lien, every run keeps "BẢN SAO", because the loop
				// rewrites the mark only when so_lien_hd <= so_lien.
				if (so_lien_hd > so_lien) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
				// Runs are the copies asked for divided by the template's copies per run, rounded
				// up. For example, 5 copies with 2 per run gives 3 runs.
				int so_lien_ct = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
				while (i <= so_lien_ct)
				{
					dsSource.Tables[0].DefaultView[0]["so_lien"] = i;
					// Example with so_lien_hd 1 and so_lien 3: run 1 is marked as a copy, runs 2
					// and 3 print blank, and a run 4 would be marked.
					if (so_lien_hd <= so_lien)
					{
						if (i <= so_lien_hd || i > so_lien)
							dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
						else
							dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
					}

					InsertRowCT(nd51);

					//Add 09/01/15
					UpdateEmptyVonToDataPrint();
                    // The flag passed is true when the run number is within so_lien_xac_minh and
                    // the run is not marked as a copy.
                    GridSearch.V_In(1, banSao >= i && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));

					i += 1;
				}

				// The print count is updated only for nd51 templates when the last output
				// succeeded. The new sl_in is then reloaded into DsTrans.
				if (nd51 == "1" && GridSearch.PrintSuccess)
				{
					string sttrec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
					StartUpTrans.UpdateSl_in(sttrec, drv["id"].ToString(), txtlien.Text);
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = StartUpTrans.GetSl_in(sttrec);
				}
			}

			this.Close();
		}

		/// <summary>
		/// Prints every filtered voucher from header row 1 onward, grouped by run. Units, status
		/// and invoice rights are checked per voucher.
		/// </summary>
		private void btnin_lt_Click(object sender, RoutedEventArgs e)
		{
			if (!CheckValid()) return;
			if (GridSearch.XGReport.ActiveRecord == null) return;

			//
            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
			{
				ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			//

            so_dong_in = (int)txtso_dong.nValue;

            StartUpTrans.SetPhIn(DataContext as System.Data.DataTable);
			
			if (GridSearch.IsSelectedInlt)
			{
				LoadDsSourceLT(StartUp.GetSttList(GridSearch.DSource));
				UpdateEmptyVonToDataPrint();
				GridSearch.V_In();
				this.Close();
				return;
			}

			string table_PH = "TablePH";
			string table_CT = "TableCT";

			DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
			string nd51 = drv["nd51"].ToString();

			if (nd51.Equals("1"))
			{
				table_PH = "Table";
				table_CT = "Table1";
			}

			if (dsSource.Tables[0].TableName == "TablePH" && table_PH == "Table" && dsSource.Tables.Contains("Table"))
				dsSource.Tables.Remove("Table");

			if (dsSource.Tables[1].TableName == "TableCT" && table_CT == "Table1" && dsSource.Tables.Contains("Table1"))
				dsSource.Tables.Remove("Table1");

			dsSource.Tables[0].TableName = table_PH;
			dsSource.Tables[1].TableName = table_CT;

			string mau_tu_in = drv["mau_tu_in"].ToString();

			bool isswap = false;
			// The scan starts at row 1, like the print loop below, so row 0 never counts.
			for (int i1 = 1; i1 < dsSource.Tables[0].Rows.Count; i1++)
			{
				if (!dsSource.Tables[0].Rows[i1]["tinh_trang_hddt"].ToString().Equals("0")) //chung tu swap hddt
				{
					isswap = true;
					break;
				}
			}
			// If any scanned voucher has tinh_trang_hddt other than "0", a self-printed nd51
			// template needs a login before the batch.
			if (isswap)
			{
				nd51 = drv["nd51"].ToString();

				if (mau_tu_in == "1" && nd51 == "1")
				{
					FrmLogin f1 = new FrmLogin();
					f1.ShowDialog();

					if (!f1.IsLogined)
						return;
				}
			}

			// When QLHD applies, self-printed invoice templates cannot run in a batch.
			if (StartUp.IsQLHD && mau_tu_in == "1") //phieu xuat thuoc mau hoa don tu in khong tu dong in
			{
				ExMessageBox.Show(1145, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			// With M_IN_HOI_CK "1" batch printing runs only when the user answers Yes. Every
			// other path falls through to Close.
			{
				// The default answer on the question is No.
				if (JalroTra.Sys.Option.M_IN_HOI_CK != "1" || ExMessageBox.Show(1150, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)==System.Windows.MessageBoxResult.Yes)
				{
					#region Print
					if (txtlien.Value != null)
					{
						//Chi khi nhap so lien hd moi cap nhap
						//
						int old_irow = FrmInsoctpxd.iRow;
						// i1 is the run number. xyz collects GetSo_lien per printed voucher in the
						// first run. Later runs read it back in the same order through k, and the
						// skip rules are the same in every run, so the indexes line up.
						int i1 = 1;
						List<int> xyz = new List<int>();
						// Same rounding as single printing. For example, 4 copies with 3 per run
						// gives 2 runs.
						int so_lien_ct = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
						bool mess_nhaplien = false;
						//

						//Check hien thi ban in lien tuc neu so_lien < so_lien_xac_minh
						int banSao = 0;
						int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out banSao);
						//

						StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, dsSource.Tables[0], "nguoi_nhan_hang=gc02;ho_ten_thukho=gc03");
						// Runs form the outer loop and vouchers the inner one, so every voucher's
						// first copy prints before any second copy.
						while (i1 <= so_lien_ct)
						{
							int j = 1;
							int k = 0;
							while (j < dsSource.Tables[0].Rows.Count)
							{
								string sttrec1 = dsSource.Tables[0].Rows[j]["stt_rec"].ToString();
								// Narrowing both views to one voucher makes DefaultView[0] and
								// InsertRowCT act on it.
								dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + sttrec1 + "'";
								dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + sttrec1 + "'";
								dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

								//Check quan ly su dung HD dien tu
								string ma_dvcs = JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim();
								string dv_ct = dsSource.Tables[0].Rows[j]["Ma_dvcs"].ToString().Trim();
								//nguoi dang nhap khac don vi quan ly & chung tu KO duoc phat hanh
								if (dsSource.Tables[0].Rows[j]["status"].ToString() == "3" || ma_dvcs != dv_ct && !dsSource.Tables[0].Rows[j]["sd_hddt_yn"].ToString().Equals("0"))
								{ j += 1; continue; }
								//nguoi dang nhap la CN don vi quan ly & CK KO duoc phat hanh  ==> chi duoc nhap (KO duoc phat hanh)
								if (KiemTraQSHDDT(dsSource.Tables[0].Rows[j]["ma_qs"].ToString().Trim()) == 2 && dsSource.Tables[0].Rows[j]["sd_hddt_yn"].ToString().Equals("0") && ma_dvcs != dv_ct)
								{ j += 1; continue; }

								if (i1 == 1)
								{
									xyz.Add(Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, sttrec1)));
								}
								
								if (dsSource.Tables[0].Rows[j]["status"].ToString() != "3")
								{
									int so_lien_hd = xyz[k++];
									int so_lien = 0;
									int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien);
									if (so_lien_hd > so_lien) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
									else
									{
										if (i1 <= so_lien_hd || i1 > so_lien)
											dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
										else
											dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
									}
									// Unlike single printing, so_lien receives the total number of
									// runs, not the current one.
									dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_ct;

									//des 03/8/2015: popup login khi in hd ban_tien, in hd loai nd51 va khong phai in lien
									int sl_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].Rows[j]["sl_in"]);
									// For nd51 templates, the login is asked at most once per
									// batch, at the first voucher with sl_in above 0.
									if (nd51 == "1" && sl_in > 0 && !mess_nhaplien)
									{
										var f1 = new FrmLogin();
										f1.ShowDialog();

										if (!f1.IsLogined)
											return;

										mess_nhaplien = true;
									}
									//end 03/8/2015 popup login khi in hd ban_tien

									InsertRowCT(nd51);
									UpdateEmptyVonToDataPrint();
                                    GridSearch.V_In(1, banSao >= i1 && string.IsNullOrEmpty(dsSource.Tables[0].DefaultView[0]["ban_sao"].ToString()));

									// Self-printed templates update the print count after the
									// first run only.
									if (mau_tu_in == "1" && i1 == 1 && GridSearch.PrintSuccess)
									{
										StartUpTrans.UpdateSl_in(sttrec1, drv["id"].ToString(), txtlien.Text);
										StartUpTrans.DsTrans.Tables[0].Rows[j]["sl_in"] = StartUpTrans.GetSl_in(sttrec1);
									}
								}
								j++;
							}
							i1++;
						}
						// After all runs, an nd51 template with mau_tu_in "2" updates the count
						// for each row whose sd_hddt_yn is "1", provided the last output
						// succeeded.
						for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
						{
							if (nd51 == "1" && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Trim().Equals("1"))
							{
								string sttrec1 = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
								if (mau_tu_in == "2" && GridSearch.PrintSuccess)
								{
									StartUpTrans.UpdateSl_in(sttrec1, drv["id"].ToString(), txtlien.Text);
									StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = StartUpTrans.GetSl_in(sttrec1);
								}
							}
						}

						//Phuc hoi phieu hien thoi
						dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[old_irow]["stt_rec"].ToString() + "'";
						// Together with the header filter above, this points both views back at
						// the voucher in row FrmInsoctpxd.iRow.
						dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[old_irow]["stt_rec"].ToString() + "'";
						dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
					}
					#endregion
				}
			}

			this.Close();
		}

		/// <summary>
		/// Shows a preview of the current voucher and leaves the form open.
		/// </summary>
		private void btnxem_Click(object sender, RoutedEventArgs e)
		{
			if (!CheckValid()) return;
			if (this.GridSearch.XGReport.ActiveRecord == null) return;
			
			//
			if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
			{
				ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			//

            so_dong_in = (int)txtso_dong.nValue;

            StartUpTrans.SetPhIn(DataContext as System.Data.DataTable);

			#region 6/7/2014
			if (GridSearch.IsSelectedInlt)
			{
				LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
				UpdateEmptyVonToDataPrint();
				GridSearch.V_Xem();
				return;
			}
			#endregion

			// Copies settings fields into header columns by the mapping given: gc02 to
			// nguoi_nhan_hang and gc03 to ho_ten_thukho.
			StartUpTrans.UpdateFromPhIn(DataContext as System.Data.DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho=gc03");
			View();
		}


		/// <summary>
		/// Renames the tables for the template, marks a copy, sets so_ct_goc, pads the lines and
		/// opens the preview.
		/// </summary>
		private void View()
		{
			string table_PH = "TablePH";
			string table_CT = "TableCT";

			DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
			string nd51 = drv["nd51"].ToString();

			if (nd51.Equals("1"))
			{
				table_PH = "Table";
				table_CT = "Table1";
			}

			if (dsSource.Tables[0].TableName == "TablePH" && table_PH == "Table" && dsSource.Tables.Contains("Table"))
				dsSource.Tables.Remove("Table");

			if (dsSource.Tables[1].TableName == "TableCT" && table_CT == "Table1" && dsSource.Tables.Contains("Table1"))
				dsSource.Tables.Remove("Table1");

			dsSource.Tables[0].TableName = table_PH;
			dsSource.Tables[1].TableName = table_CT;

			//Add 27/5/2014
			int banSao = Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
			if (banSao > 0) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";

			// The typed value goes to the header before padding and preview.
			dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;

			InsertRowCT(nd51);

			//Add 09/01/15
			UpdateEmptyVonToDataPrint();
			//
			GridSearch.V_Xem();
		}

		private void btnthoat_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void txtlien_LostFocus(object sender, RoutedEventArgs e)
		{
			// Acts only when focus has left the whole editor. A blank value becomes 0.
			if (!txtlien.IsFocusWithin)
			{
				if (Convert.ToString(txtlien.Value) == "") txtlien.Value = 0;
			}
		}
		
		private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!txtctu0.IsFocusWithin)
			{
				if (Convert.ToString(txtctu0.Value) == "") txtctu0.Value = 0;
				// Also writes the value into the header table found under the name "TablePH".
				dsSource.Tables["TablePH"].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
			}
		}


		/// <summary>
		/// Exports a signed PDF only when exactly one header row is visible; otherwise nothing
		/// happens.
		/// </summary>
		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			if (!CheckValid()) return;

			//
			if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
			{
				ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			//

            so_dong_in = (int)txtso_dong.nValue;

            StartUpTrans.SetPhIn(DataContext as System.Data.DataTable);

			string table_PH = "TablePH";
			string table_CT = "TableCT";

			DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
			string nd51 = drv["nd51"].ToString();

			if (nd51.Equals("1"))
			{
				table_PH = "Table";
				table_CT = "Table1";
			}

			if (dsSource.Tables[0].TableName == "TablePH" && table_PH == "Table" && dsSource.Tables.Contains("Table"))
				dsSource.Tables.Remove("Table");

			if (dsSource.Tables[1].TableName == "TableCT" && table_CT == "Table1" && dsSource.Tables.Contains("Table1"))
				dsSource.Tables.Remove("Table1");

			dsSource.Tables[0].TableName = table_PH;
			dsSource.Tables[1].TableName = table_CT;

			if (dsSource.Tables[0].DefaultView.Count == 1)
			{
				// The file name ending comes from the visible header row.
				string duoi = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);

                var h = new System.Windows.Interop.WindowInteropHelper(this).Handle;

				#region 6/7/2014
				if (GridSearch.IsSelectedInlt)
				{
					LoadDsSourceLT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
					UpdateEmptyVonToDataPrint();
                    GridSearch.V_XuatPdf(duoi, h);
                    return;
				}
				#endregion

				StartUpTrans.UpdateFromPhIn(DataContext as System.Data.DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho=gc03");

				// Pads the detail lines just as printing does, so the PDF shows the same layout.
				InsertRowCT("0");

				//Add 09/01/15
				UpdateEmptyVonToDataPrint();
				//

                GridSearch.V_XuatPdf(duoi, h);
			}
		}

		/// <summary>
		/// Stores the settings, then runs the batch PDF export.
		/// </summary>
		private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
		{
			if (!CheckValid()) return;

            so_dong_in = (int)txtso_dong.nValue;

            StartUpTrans.SetPhIn(DataContext as System.Data.DataTable);

			ExportPDT_LT();
		}
		

		/// <summary>
		/// Builds yyyyMMdd_ma_qs_so_ct from the voucher date, series and number, then strips
		/// special characters.
		/// </summary>
		public string GetFilePDFName(DataRow dr)
		{
			string x = "";
			x = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());
			return LorlaNor.SysFunc.DeleteSpecialCharacter(JalroTra.StartupBase.SysObj, x);
		}

		/// <summary>
		/// Returns the mau_tu_in value of the invoice template that CT89's kh_hd and mau_hd point
		/// to for this series. It gives 0 when no row is found or the value is not a number.
		/// </summary>
		public int KiemTraQSHDDT(string ma_qs)
		{
			//Kiem tra quyen su dung hddt
			int sd_hddt = 0;

			string str = "SELECT * FROM CT89 WHERE ma_qs = @ma_qs";
			var cmdCt89 = new System.Data.SqlClient.SqlCommand(str);
			// A null series code is sent as an empty string.
			cmdCt89.Parameters.AddWithValue("@ma_qs", ma_qs ?? "");

			DataTable dt_ct89 = Sql.ExcuteReader(cmdCt89).Tables[0];
			if (dt_ct89.Rows.Count > 0)
			{
				string pKyHieuMauHD = dt_ct89.Rows[0]["kh_hd"].ToString().Trim();
				string pMauHD = dt_ct89.Rows[0]["mau_hd"].ToString().Trim();
				str = "SELECT * FROM v_dmmauhd WHERE ky_hieu_mau_hd = @ky_hieu_mau_hd AND mau_hd = @mau_hd";
				var cmdMauHd = new System.Data.SqlClient.SqlCommand(str);
				cmdMauHd.Parameters.AddWithValue("@ky_hieu_mau_hd", pKyHieuMauHD);
				cmdMauHd.Parameters.AddWithValue("@mau_hd", pMauHD);
				DataSet ds = Sql.ExcuteReader(cmdMauHd);
				if (ds.Tables.Count > 0)
					if (ds.Tables[0].Rows.Count > 0)
					{
						int.TryParse(ds.Tables[0].Rows[0]["mau_tu_in"].ToString().Trim(), out sd_hddt);
					}
			}
			return sd_hddt;
		}

		/// <summary>
		/// Routes a preview double-click to the view action.
		/// </summary>
		private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			btnxem_Click(null, null);
		}
		

        /// <summary>
        /// Writes one PDF per allowed voucher from header row 1 onward into a folder the user
        /// picks. It then offers to open the folder, and the form closes on every path that passes
        /// the unit check.
        /// </summary>
        public void ExportPDT_LT()
        {
            //Check quyen don vi
            if (!Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            //

            bool isPopupExportSavePath = false;
            string sFilePath = "";

            string table_PH = "TablePH";
            string table_CT = "TableCT";

            DataRowView drv = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            string nd51 = drv["nd51"].ToString();

            if (nd51.Equals("1"))
            {
                table_PH = "Table";
                table_CT = "Table1";
            }

            if (dsSource.Tables[0].TableName == "TablePH" && table_PH == "Table" && dsSource.Tables.Contains("Table"))
                dsSource.Tables.Remove("Table");

            if (dsSource.Tables[1].TableName == "TableCT" && table_CT == "Table1" && dsSource.Tables.Contains("Table1"))
                dsSource.Tables.Remove("Table1");

            dsSource.Tables[0].TableName = table_PH;
            dsSource.Tables[1].TableName = table_CT;

            // so_lien_hd 0 becomes 1 on the copy, and a blank stays blank. int.Parse needs a
            // number in this column.
            foreach (DataRow dr in dsSource.Tables[0].Rows)
            {
                if (dr["so_lien_hd"].ToString() != "")
                    if (int.Parse(dr["so_lien_hd"].ToString()) == 0) dr["so_lien_hd"] = 1;
            }

			string mau_tu_in = drv["mau_tu_in"].ToString();
			bool isswap = false;
			for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
			{
				if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0")) //chung tu swap hddt
				{
					isswap = true;
					break;
				}
			}
			if (isswap)
			{
				nd51 = drv["nd51"].ToString();

				if (mau_tu_in == "1" && nd51 == "1")
				{
					FrmLogin f1 = new FrmLogin();
					f1.ShowDialog();

					if (!f1.IsLogined)
						return;
				}
			}

			if (StartUp.IsQLHD && mau_tu_in == "1") //phieu xuat thuoc mau hoa don tu in khong tu dong in
			{
				ExMessageBox.Show(1145, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			var h = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			#region 6/7/2014
			{
				if (JalroTra.Sys.Option.M_IN_HOI_CK != "1" || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
				{
					// Cancelling the folder dialog skips the export, and the form still closes.
					using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
					{
						dialog.RootFolder = Environment.SpecialFolder.MyComputer;
						System.Windows.Forms.DialogResult result = dialog.ShowDialog();
						if (result == System.Windows.Forms.DialogResult.OK)
						{
							//
							StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, dsSource.Tables[0], "nguoi_nhan_hang=gc02;ho_ten_thukho=gc03");

							sFilePath = dialog.SelectedPath;

							//Add 28/01/2014
							List<int> xyz = new List<int>();
							int count = 0;
							//

							//Check quan ly su dung HD dien tu
							for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
							{
								string ma_dvcs = JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim();
								string dv_ct = dsSource.Tables[0].Rows[i]["Ma_dvcs"].ToString().Trim();
								//nguoi dang nhap khac don vi quan ly & chung tu KO duoc phat hanh
								if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3" || ma_dvcs != dv_ct && !dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0"))
								{ continue; }
								//nguoi dang nhap la CN don vi quan ly & CK KO duoc phat hanh  ==> chi duoc nhap (KO duoc phat hanh)
								if (KiemTraQSHDDT(dsSource.Tables[0].Rows[i]["ma_qs"].ToString().Trim()) == 2 && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0") && ma_dvcs != dv_ct)
								{ continue; } 
								//
								string stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
								string filename = GetFilePDFName(dsSource.Tables[0].Rows[i]);
								// A continuous template builds a set for each voucher in turn.
								if (GridSearch.IsSelectedInlt)
								{
									LoadDsSourceLT(stt_rec);

									//Add 09/01/15
									UpdateEmptyVonToDataPrint();
									//

									GridSearch.V_XuatPdf_LT(sFilePath, filename, h);
								}
								else if (txtlien.Value != null)
								{
									int irow = FrmInsoctpxd.iRow; //Add 06/6/2014
									// i1 is always 1 here, so xyz gains one entry per voucher and
									// count points at the last one.
									int i1 = 1;
									bool mess_nhaplien = false;
									//Add 28/01/2014
									int so_lien_ct = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
									//

									//Add 27/5/2014
									int banSao = 0;
									int.TryParse(StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out banSao);
									//

									dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
									dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
									dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

									if (i1 == 1)
									{
										xyz.Add(Convert.ToInt32(StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, stt_rec)));
										count++;
									}

									// Only vouchers of the logged-in unit get the copy mark, the
									// login check and padding.
									if (dsSource.Tables[0].Rows[i]["status"].ToString() != "3" && ma_dvcs == dv_ct)
									{ 
										int so_lien_hd = xyz[count - 1];
										int so_lien = 0;
										int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out so_lien);
										if (so_lien_hd > so_lien) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
										else
										{
											if (i1 <= so_lien_hd || i1 > so_lien)
												dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
											else
												dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
										}

										//Edit 27/5/2014
										dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_ct;
										//

										//des 03/8/2015: popup login khi in hd ban_tien
										int sl_in = Convert.ToInt16(StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"]);
										if (mau_tu_in == "1" && sl_in > 0 && !mess_nhaplien)
										{
											var f1 = new FrmLogin();
											f1.ShowDialog();

											if (!f1.IsLogined)
												return;

											mess_nhaplien = true;
										}
										//end 03/8/2015 popup login khi in hd ban_tien
										//

										InsertRowCT(mau_tu_in);
										if (mau_tu_in == "1" && i1 == 1 && GridSearch.PrintSuccess)
										{

											StartUpTrans.UpdateSl_in(stt_rec, drv["id"].ToString(), txtlien.Text);
											StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = StartUpTrans.GetSl_in(stt_rec);
										}
									}
									// Hands the padded set back to the grid before the file is
									// written.
									GridSearch.DSource = dsSource;

									//Add 09/01/15
									UpdateEmptyVonToDataPrint();
									//
									GridSearch.V_XuatPdf_LT(sFilePath, filename, h);
								}
							}

							// Set only when a folder was chosen, so the open-folder question
							// follows a completed export.
							isPopupExportSavePath = true;
						}
					}
				}
			}
			if (isPopupExportSavePath)
			{
				// Opens the chosen folder through the shell.
				if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)== System.Windows.MessageBoxResult.Yes)
					System.Diagnostics.Process.Start(sFilePath);
			}

			this.Close();
			#endregion
		}


		/// <summary>
		/// Shows a continuous preview for every voucher stt_rec that GetSttList takes from the
		/// grid's set.
		/// </summary>
		private void BtnXemLT_Click(object sender, RoutedEventArgs e)
		{
            if (!CheckValid()) return;
            if (this.GridSearch.XGReport.ActiveRecord == null) return;
			//
			if (!Checker.IsValidUnit2Print(GridSearch.DSource))
			{
				ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			//

            so_dong_in = (int)txtso_dong.nValue;

            StartUpTrans.SetPhIn(DataContext as System.Data.DataTable);
			
			LoadDsSourceLT(StartUp.GetSttList(GridSearch.DSource));
			UpdateEmptyVonToDataPrint();
			GridSearch.V_XemLT(StartUpTrans.Ma_ct);
		}

		//6/7/2014
		private bool IsPhieuht()
		{
			// A template group "VcIn" selects the other continuous source builder.
			DataRecord rec = (DataRecord)(GridSearch.XGReport.ActiveRecord);
			DataRowView drv = rec.DataItem as DataRowView;
			string nhom_bc = drv["nhom_bc"].ToString().Trim();
			return nhom_bc == "VcIn";
		}

		/// <summary>
		/// sttlist is either one stt_rec or the list from GetSttList.
		/// </summary>
		void LoadDsSourceLT(string sttlist)
		{
			if (IsPhieuht())
			{
				// VcIn templates build from DsTrans and only copy the settings fields in.
				GridSearch.DSource = StartUp.GetDsSourceHTLT(StartUpTrans.DsTrans, sttlist);
				StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_nhan_hang=gc02;ho_ten_thukho=gc03", true);
			}
			else
			{
				// Other templates build from dsSource. The amounts are adjusted, so_ct_goc is set
				// and the lines are padded.
				GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, sttlist);

				UpdateDataXemLT(GridSearch.DSource);

				string tbl = "";
				// Uses whichever header name the set currently holds.
				if (GridSearch.DSource.Tables.Contains("Table"))
					tbl = "Table";
				else
					tbl = "TablePH";

				// The header's filter expression is reused on table1 to pick the current voucher's
				// rows.
				DataRow[] drs = GridSearch.DSource.Tables["table1"].Select(dsSource.Tables[tbl].DefaultView.RowFilter);
				foreach (var dr in drs)
					dr["so_ct_goc"] = txtctu0.Value;

				GridSearch.DSource.Tables[tbl].DefaultView.RowFilter = dsSource.Tables[tbl].DefaultView.RowFilter;
				GridSearch.DSource.Tables[tbl].DefaultView[0]["so_ct_goc"] = txtctu0.Value;

				// The last table in the set holds the rows that get padded.
				GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1, so_dong_in);

				//Add 09/01/15
				StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "nguoi_nhan_hang=gc02;ho_ten_thukho=gc03", true);
				//
			}
		}

		#region Ghep phieu phat sinh
		/// <summary>
		/// Makes both naming sets present, so a template designed against either set finds its
		/// tables. Empty clones keep the source's columns and row filter.
		/// </summary>
		void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
		{
			DataTable Ph_clone = null;
			DataTable Ct_clone = null;

			#region Tu ND51 qua Default
			if (GridSearch.DSource.Tables.Contains("Table") && !GridSearch.DSource.Tables.Contains("TablePH"))
			{
				#region Ghep hoa don
				//Clone cac datatable add vao DS
				Ph_clone = GridSearch.DSource.Tables["Table"].Clone();
				Ph_clone.TableName = "TablePH";
				Ph_clone.DefaultView.RowFilter = GridSearch.DSource.Tables["Table"].DefaultView.RowFilter;
				GridSearch.DSource.Tables.Add(Ph_clone);
				Ct_clone = GridSearch.DSource.Tables["Table1"].Clone();
				Ct_clone.TableName = "TableCT";
				Ct_clone.DefaultView.RowFilter = GridSearch.DSource.Tables["Table1"].DefaultView.RowFilter;
				GridSearch.DSource.Tables.Add(Ct_clone);

				if (!Ph_clone.Columns.Contains("ngay_ky_phieu")) Ph_clone.Columns.Add("ngay_ky_phieu", Type.GetType("System.DateTime"));
				if (!Ph_clone.Columns.Contains("nguoi_lap_phieu")) Ph_clone.Columns.Add("nguoi_lap_phieu");
				if (!Ph_clone.Columns.Contains("nguoi_nhan_hang")) Ph_clone.Columns.Add("nguoi_nhan_hang");
				if (!Ph_clone.Columns.Contains("ho_ten_thukho")) Ph_clone.Columns.Add("ho_ten_thukho"); //Add 09/01/15
				//
				#endregion
			}
			#endregion

			#region TuDefault ve ND51
			if (GridSearch.DSource.Tables.Contains("TablePH") && !GridSearch.DSource.Tables.Contains("Table"))
			{
				//Clone cac datatable add vao DS
				Ph_clone = GridSearch.DSource.Tables["TablePH"].Clone();
				Ph_clone.TableName = "Table";
				Ph_clone.DefaultView.RowFilter = GridSearch.DSource.Tables["TablePH"].DefaultView.RowFilter;
				GridSearch.DSource.Tables.Add(Ph_clone);
				Ct_clone = GridSearch.DSource.Tables["TableCT"].Clone();
				Ct_clone.TableName = "Table1";
				Ct_clone.DefaultView.RowFilter = GridSearch.DSource.Tables["TableCT"].DefaultView.RowFilter;
				GridSearch.DSource.Tables.Add(Ct_clone);
			}
			#endregion

			/////////////////////////////////////////////////////////
			var ds = StartUp.GetDsSourceLT(StartUpTrans.DsTrans.Clone(), "NONE"); //lay cau truc table theo dsinfo
			if (!GridSearch.DSource.Tables.Contains("table1"))
				dsSource.Tables.Add(ds.Tables["table1"].Clone());
			else
			{
				foreach (DataColumn col in ds.Tables["table1"].Columns)
				{
					if (!dsSource.Tables["table1"].Columns.Contains(col.ColumnName))
						dsSource.Tables["table1"].Columns.Add(col.ColumnName, col.DataType);
				}
			}

			#region Add cac truong vao TH gop
			//thêm trường vào Table dto
			if (!dsSource.Tables["Table"].Columns.Contains("ngay_ky_phieu")) dsSource.Tables["Table"].Columns.Add("ngay_ky_phieu", Type.GetType("System.DateTime"));
			// Adds the four signing columns to "Table" and "table1" when they are missing,
			// matching what the constructor added to the header.
			if (!dsSource.Tables["Table"].Columns.Contains("nguoi_lap_phieu")) dsSource.Tables["Table"].Columns.Add("nguoi_lap_phieu");
			if (!dsSource.Tables["Table"].Columns.Contains("nguoi_nhan_hang")) dsSource.Tables["Table"].Columns.Add("nguoi_nhan_hang");
			if (!dsSource.Tables["Table"].Columns.Contains("ho_ten_thukho")) dsSource.Tables["Table"].Columns.Add("ho_ten_thukho");//Add 09/01/15
			if (!dsSource.Tables["table1"].Columns.Contains("ngay_ky_phieu")) dsSource.Tables["table1"].Columns.Add("ngay_ky_phieu", Type.GetType("System.DateTime"));
			if (!dsSource.Tables["table1"].Columns.Contains("nguoi_lap_phieu")) dsSource.Tables["table1"].Columns.Add("nguoi_lap_phieu");
			if (!dsSource.Tables["table1"].Columns.Contains("nguoi_nhan_hang")) dsSource.Tables["table1"].Columns.Add("nguoi_nhan_hang");
			if (!dsSource.Tables["table1"].Columns.Contains("ho_ten_thukho")) dsSource.Tables["table1"].Columns.Add("ho_ten_thukho");//Add 09/01/15
			#endregion
		}
		#endregion


		#region Update FromPhin
		/// <summary>
		/// The only check is that the signing-date editor holds a valid value.
		/// </summary>
		bool CheckValid()
		{
			#region
			if (!txtNgay_ky.IsValueValid)
			{
				ExMessageBox.Show(2024, "Ngày ký không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return false;
			}
			#endregion

			return true;
		}
		#endregion

		#region Cac ham phu tro
		/// <summary>
		/// Zeroes the price and amount columns in every table of the grid's set. This leaves only
		/// quantities on the printout.
		/// </summary>
		void UpdateEmptyVonToDataPrint()
		{
			//Add 17/02/15
			DataSet ds = GridSearch.DSource;
			string[] columns = { "gia", "gia_nt", "tien", "tien_nt", "t_tien", "t_tien_nt", };
			foreach (DataTable tbl in ds.Tables)
			{
				// Takes a snapshot of the rows before any values are changed.
				DataRow[] rows = tbl.Rows.Cast<DataRow>().ToArray();
				foreach (string col in columns)
				{
					if (tbl.Columns.Contains(col))
					{
						foreach (var row in rows)
						{
							// Tables without stt_rec0 have every row zeroed. Padding rows keyed
							// "999" keep gia and tien but get their t_ totals set to 0.
							if ((!tbl.Columns.Contains("stt_rec0") || row["stt_rec0"].ToString().Trim() != "999") || col.StartsWith("t_"))
								row[col] = 0;
						}
					}
				}
			}
		}
		#endregion
	}
}

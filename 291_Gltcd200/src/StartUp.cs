/*
 * Shows a filtered report in a browse grid. Show reads the command row and options, opens a filter
 * dialog bound to a one-row filter table, builds a stored-procedure command from it, runs it, and
 * shows the first result table with a template picked by language, report form and the selected
 * template group. The static fields hold the state the handlers share: the command row, the result
 * set, the filter table and the command. Show must therefore get past the filter step before any
 * key handler runs. Ctrl+R reruns the command and rebuilds the layout, Ctrl+L reopens the filter,
 * F5 opens a detail browse of ct00 rows for the active line's accounts, F4 opens an export dialog
 * and F7 prints rows with in_ck = 1.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using ToolBarButton = JalroTra.ToolBarButton;

namespace Gltcd200
{
	/// <summary>
	/// Entry object the host starts through Run. Each run keeps one filter dialog and one
	/// FormBrowse in instance fields. Most data lives in static fields, and the public ones can be
	/// read from other classes.
	/// </summary>
	public class StartUp : StartupBase
	{
		
		/// <summary>
		/// Created in Show and reused afterwards: GenSql, Ctrl+R and Ctrl+L all read its controls.
		/// They depend on Show having reached the dialog.
		/// </summary>
		private GltcdLoc loc = null;
		
		/// <summary>
		/// Row 0 holds the filter values the dialog edits. Show replaces it with a new table and
		/// then attaches it to dsGltcd after the first result table, so it travels with the result
		/// set.
		/// </summary>
		private static DataTable dtFilter = new DataTable("Filter");

		private static DataSet dsGltcd; // DataSource của oBrowse.frmBrw
		/// <summary>
		/// Command settings row. Its columns bar, bar2, Vbrowse1/2, Ebrowse1/2, parameter,
		/// store_proc and rep_file are read here, so each must exist in the row.
		/// </summary>
		private static DataRow drCommandInfo;

		/// <summary>
		/// Replaced in Show by the M_MA_NT0 option and shown in ReportTypeCaption.
		/// </summary>
		public static string M_MA_NT0 = "VND";
		private static string sMau_report = "";
		private static string _ma_dvcs = "";

		/// <summary>
		/// TemplateFields is set from part 3 of the first browse string. NH_BC stays empty here and
		/// is passed as-is to ReportManager in F7.
		/// </summary>
		public static string TemplateFields = "";
		public static string K_XML = "";
		public static string M_TT_QD = "";
		public static string M_VERSION_HTKK = "";
		public static string NH_BC = "";
		public static string M_MAU_TT_QD = "";
		public static string tk60 = "";

		public static DataTable dtInfo;
		public static DataTable dtGltcd;
		private static SqlCommand cmdQuery;
		/// <summary>
		/// Pipe-separated parts of a browse string. Part 0 is the default grid template, 1 the F5
		/// detail template, 2 the GND/TT244 template, 3 TemplateFields and 4 the NOIBO template, so
		/// the string needs five parts for every path.
		/// </summary>
		private static string[] sFieldArrays;

		/// <summary>
		/// Dates 1 and 2 come from the dialog in GenSql. Dates 3 and 4 fall back to twelve months
		/// before dates 1 and 2 when their filter cells are empty.
		/// </summary>
		public static DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4;
		/// <summary>
		/// Seeds the luy_ke cell with 0 on first show; after the dialog closes it is read back from
		/// the filter row.
		/// </summary>
		public static int _Luy_ke = 0;

		private FormBrowse oBrowse;


		#region Overrided Members

		/// <summary>
		/// Namespace is set before Show because Show writes it into the chon_mau cell and builds
		/// the grid's LanguageID from it.
		/// </summary>
		public override void Run()
		{
			Namespace = this.GetType().Namespace;
			Show(Menu_Id);
		}

		#endregion

		#region Functions

		/// <summary>
		/// Order matters: options, command check, filter tables, dialog, GenSql, query, template
		/// choice, then the grid. Every early return leaves the grid unshown.
		/// </summary>
		private void Show(string id)
		{

			drCommandInfo = SysFunc.GetCommandInfo(id);

			// Appending "" turns a missing option into an empty string, while the direct string
			// casts on the other options keep null.
			M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD") + "";
			M_VERSION_HTKK = (string)SysObj.GetOption("M_VER_HTKK_NEW");


			K_XML = SysObj.GetOption("K_XML") + "";
			M_MA_NT0 = (string)SysObj.GetOption("M_MA_NT0");
			string p_ten_gd = SysObj.GetOption("M_TEN_GD") + "";
			string p_ten_ktt = SysObj.GetOption("M_TEN_KTT") + "";

			// Kiểm tra Command (drCommandInfo có thể Null)
			if ((drCommandInfo == null) || (drCommandInfo.ItemArray.Length == 0))
				return;

			dtInfo = new DataTable("tblInfo");
			dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
			dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
			dtInfo.Columns.Add("ten_gd");
			dtInfo.Columns.Add("ten_ktt");

			
			dtFilter = new DataTable("Filter");
			dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
			dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)), new DataColumn("ngay_ct5", typeof(DateTime)) });
			dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("luy_ke", typeof(int)) });
			dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
			dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });

			// Values follow the column order above: ngay_ct1, ngay_ct2, ngay_ct3, ngay_ct4,
			// ngay_ct5, luy_ke, mau_bc, chon_mau.
			dtFilter.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, null, null, Sys.Var.M_NGAY_KY1, _Luy_ke, 1, Namespace });


			// Available Templates
			if (M_LAN == "V")
				sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
			else
				sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

			// Uses the first browse string before the dialog, so it must already have at least
			// four parts here.
			TemplateFields = sFieldArrays[3];

			#region Filter

			// The dialog is bound to dtFilter, so its edits land in row 0, which GenSql and the
			// later steps read. Xuly gives the dialog a reference back to this object.
			loc = new GltcdLoc();
			loc.DataContext = dtFilter;
			loc.Xuly = this;
			loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString());
			if (M_LAN != "V")
				loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());

			// When running standalone, cancelling the filter closes the application. Under
			// ZalnoVel it only returns, so the host stays open.
			if (!(bool)loc.ShowDialog())
			{
				// If the Program is running individually, close application on otherwise
				if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
				// Under the host process only this screen ends; the application keeps running.
				return;
			}            

			// Read only after the dialog is accepted, just before GenSql puts it in @Tk60.
			tk60 = drCommandInfo["parameter"].ToString().Trim();

			// Must follow the dialog, since GenSql parses the dialog's dates and unit code and
			// stores the command that Ctrl+R reruns.
			GenSql();

			// A null result or a result with no tables takes the same exit as a cancelled filter.
			dsGltcd = Sql.ExcuteReader(cmdQuery);

			if (dsGltcd == null || dsGltcd.Tables.Count == 0)
			{
				if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
				return;
			}

			// The first table feeds the grid. Appending dtFilter makes it Tables[1], which Ctrl+R
			// carries over into each refreshed result set.
			dtGltcd = dsGltcd.Tables[0];
			dsGltcd.Tables.Add(dtFilter);

			// Added after GenSql so the row carries the parsed dates; F7 prints a copy of this
			// table as its first table.
			dtInfo.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, p_ten_gd, p_ten_ktt });

			// Available Templates
			if (M_LAN == "V")
				if (int.Parse(loc.cbmau_bc.Value.ToString()) == 0)
					sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
				else
					sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
			else
				if (int.Parse(loc.cbmau_bc.Value.ToString()) == 0)
				sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
			else
				sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

			// Luy_ke
			_Luy_ke = (int)dtFilter.Rows[0]["luy_ke"];

			// Chọn cấu trúc từ bảng nhbcdkt
			string p_template_record;
			// The browse string is picked again from cbmau_bc (0 gives browse1, otherwise
			// browse2). The nh_bc of the selected template then picks the part after upper-casing
			// and trimming: " tt244a " gives part 2, "noibo1" gives part 4, anything else part 0.
			// cbmau_bc must hold an integer and SelectedItem must be a DataRowView.
			if(((System.Data.DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("GND") || 
				((System.Data.DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("TT244"))
				p_template_record = sFieldArrays[2];
			else if (((System.Data.DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("NOIBO"))
				p_template_record = sFieldArrays[4];
			else
				p_template_record = sFieldArrays[0];

			#endregion

			#region Browse

			// The grid shows the table's default view, so filters set on that view also apply in
			// the grid.
			oBrowse = new FormBrowse(dtGltcd.DefaultView, p_template_record);
			oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
			oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
			oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
			oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
			oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
			oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
			oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);

			// Each time a layout is initialized, the amount-column styles and the account link
			// style are applied again.
			oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(this.DataGrid_FieldLayoutInitialized);

			// The export button is added only when a toolbar named tbReport exists. Inserting at
			// index 5 needs that toolbar to already hold at least five items.
			object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
			if (tbReport != null)
			{
				System.Windows.Controls.ToolBar tb = tbReport as System.Windows.Controls.ToolBar;

				ToolBarButton exportXml = new ToolBarButton();
				exportXml.BorderBrush = System.Windows.Media.Brushes.Transparent;
				exportXml.Name = "btnF4";
				exportXml.Text = "Xuất XML";
				exportXml.ToolTip = "F4";
				exportXml.ImagePath = @"Images\AddNew.png";
				exportXml.Click += new RoutedEventHandler(this.exportXml_Click);

				tb.Items.Insert(5, exportXml);
			}

			// Same language rule as the filter title: bar for "V", bar2 otherwise.
			oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString().Trim());
			if(M_LAN != "V")
				oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString().Trim());

			// The grid shows only records whose in_ck equals 1; F7 applies the same rule when
			// printing. The layout must contain an in_ck field.
			RecordFilter rf = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
			rf.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(Infragistics.Windows.Controls.ComparisonOperator.Equals, 1));

			oBrowse.frmBrw.LanguageID = Namespace + "Browse";
			// Modal, so Show returns only after the browse window closes.
			oBrowse.ShowDialog();

			#endregion

		}

		// Them style cho cac cot ngoai te
		private void AddStyleNT(Infragistics.Windows.DataPresenter.XamDataGrid grid)
		{
			// If GetFormatDecimal gives 2, the mask is {double:-16.2}. The text after ';' in
			// format is the .NET section for negative values, which prints digits through '#' with
			// no minus sign.
			string mask = "{" + String.Format("double:-16.{0}", SysFunc.GetFormatDecimal(Sys.Option.M_IP_TIEN_NT)) + "}";
			string format = Sys.Option.M_IP_TIEN_NT + ";#";

			Style sty = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
			Setter s = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.MaskProperty, mask);
			Setter s2 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProperty, format);
			Setter s3 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
			Setter s4 = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.PromptCharProperty, ' ');
			Setter s5 = new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true);
			sty.Setters.Add(s);
			sty.Setters.Add(s2);
			sty.Setters.Add(s3);
			sty.Setters.Add(s4);
			sty.Setters.Add(s5);
			// Every styled editor is read-only except in records whose kind cell equals "4". The
			// binding finds the cell's CellValuePresenter and reads kind from its record.
			DataTrigger d1 = new DataTrigger();
			d1.Binding = new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Infragistics.Windows.DataPresenter.CellValuePresenter), 1), Path = new PropertyPath("Record.Cells[kind].Value") };

			Setter s6 = new Setter();
			s6.Property = XamNumericEditor.IsReadOnlyProperty;
			s6.Value = false;
			d1.Value = "4";
			d1.Setters.Add(s6);
			sty.Triggers.Add(d1);

			// Only the first field layout is searched, and names not present in it are skipped.
			string[] columns = "ky_nay_nt;ky_truocnt;luy_ke_nt;lk_kt_nt".Split(';');

			var cols = from f in grid.FieldLayouts[0].Fields
					   where columns.Any(x => x == f.Name)
					   select f;
			Infragistics.Windows.DataPresenter.Field[] fields = cols.ToArray();

			foreach (Infragistics.Windows.DataPresenter.Field field in fields)
				field.Settings.EditorStyle = sty;
		}


		// Them style cho cac cot VND
		private void AddStyleVND(Infragistics.Windows.DataPresenter.XamDataGrid grid)
		{
			// Same style as AddStyleNT, but it uses the local-currency option M_IP_TIEN and the
			// local-currency columns.
			string mask = "{" + String.Format("double:-16.{0}", SysFunc.GetFormatDecimal(Sys.Option.M_IP_TIEN)) + "}";
			string format = Sys.Option.M_IP_TIEN + ";#";

			Style sty = new Style(typeof(Infragistics.Windows.Editors.XamNumericEditor));
			Setter s = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.MaskProperty, mask);
			Setter s2 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProperty, format);
			Setter s3 = new Setter(Infragistics.Windows.Editors.ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
			Setter s4 = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.PromptCharProperty, ' ');
			Setter s5 = new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true);
			sty.Setters.Add(s);
			sty.Setters.Add(s2);
			sty.Setters.Add(s3);
			sty.Setters.Add(s4);
			sty.Setters.Add(s5);
			DataTrigger d1 = new DataTrigger();
			d1.Binding = new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Infragistics.Windows.DataPresenter.CellValuePresenter), 1), Path = new PropertyPath("Record.Cells[kind].Value") };

			Setter s6 = new Setter();
			s6.Property = XamNumericEditor.IsReadOnlyProperty;
			s6.Value = false;
			d1.Value = "4";
			d1.Setters.Add(s6);
			sty.Triggers.Add(d1);

			string[] columns = "ky_nay;ky_truoc;luy_ke;lk_kt".Split(';');

			var cols = from f in grid.FieldLayouts[0].Fields
					   where columns.Any(x => x == f.Name)
					   select f;
			Infragistics.Windows.DataPresenter.Field[] fields = cols.ToArray();

			foreach (Infragistics.Windows.DataPresenter.Field field in fields)
				field.Settings.EditorStyle = sty;
		}

		/// <summary>
		/// Assumes the grid's first layout has tk_no and tk_co fields. They get the link style and
		/// stay non-editable, so only kind 4 amount cells can be edited.
		/// </summary>
		private void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
		{
			Infragistics.Windows.DataPresenter.XamDataGrid grid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;

			AddStyleNT(grid);
			AddStyleVND(grid);

			// tk_no, tk_co
			grid.FieldLayouts[0].Fields["tk_no"].Settings.EditorStyle = LorlaNor.LinkEditor.LinkCellStyle;
			grid.FieldLayouts[0].Fields["tk_no"].Settings.AllowEdit = false;
			grid.FieldLayouts[0].Fields["tk_co"].Settings.EditorStyle = LorlaNor.LinkEditor.LinkCellStyle;
			grid.FieldLayouts[0].Fields["tk_co"].Settings.AllowEdit = false;

		}

		/// <summary>
		/// Typing a digit or letter on an active cell puts that cell into edit mode, so the key
		/// goes into the cell. Whether the edit sticks depends on the read-only trigger above.
		/// </summary>
		private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (oBrowse.DataGrid.ActiveCell == null)
				return;

			if ((e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9) ||
				(e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9) ||
				(e.Key >= System.Windows.Input.Key.A && e.Key <= System.Windows.Input.Key.Z))
			{
				Infragistics.Windows.DataPresenter.CellValuePresenter cvp = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(oBrowse.DataGrid.ActiveCell);

				if (cvp != null)
					cvp.StartEditMode();
			}

			// F5 without modifiers opens the detail browse directly from the window's key preview.
			if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5))
				if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
				{
					_browser_F5(null, null);
				}
		}

		/// <summary>
		/// The toolbar button and the F4 key share one handler.
		/// </summary>
		private void exportXml_Click(object sender, RoutedEventArgs e)
		{
			oBrowse_F4(null, null);
		}

		/// <summary>
		/// Column lookup by "Bar"/"Bar2" finds the bar and bar2 columns, because DataRow column
		/// names fall back to a case-insensitive match.
		/// </summary>
		private void oBrowse_F4(object sender, EventArgs e)
		{
			GltcdF4 frm = new GltcdF4();
			if (M_LAN == "V")
				frm.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
			else
				frm.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());

			frm.ShowDialog();
		}

		/// <summary>
		/// Adds the bolding handler only once, because it unsubscribes from Loaded at the end. On
		/// each view change every record with a live presenter is re-weighted, bold when its row's
		/// bold column reads "1". Records scrolled out of view have no presenter and are skipped.
		/// </summary>
		private void DataGrid_Loaded(object sender, RoutedEventArgs e)
		{
			BasicGridView grid = (BasicGridView)sender;
			grid.RecordsInViewChanged += delegate(object s, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args)
			{
				for (int i = 0; i < grid.Records.Count; i++)
				{
					Infragistics.Windows.DataPresenter.DataRecord dr = grid.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
					if (dr != null)
					{
						Infragistics.Windows.DataPresenter.RecordPresenter rp = Infragistics.Windows.DataPresenter.RecordPresenter.FromRecord(dr);
						if (rp != null && dr.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
						{
							if ((dr.DataItem as System.Data.DataRowView)["bold"].ToString().Equals("1"))
							{
								rp.FontWeight = FontWeights.Bold;
							}
							else
							{
								rp.FontWeight = FontWeights.Normal;
							}
						}
					}
				}
			};

			grid.Loaded -= DataGrid_Loaded;
		}

		/// <summary>
		/// Empty ngay_ct3/ngay_ct4 cells fall back to one year earlier; for example, a ngay_ct1 on
		/// the 1st of March gives the 1st of March a year before. The stored procedure still gets
		/// the raw cells, which may be DBNull, while the fallbacks are kept only in the static
		/// fields.
		/// </summary>
		public void GenSql()
		{
			_ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1 + "");
			_ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2 + "");

			object temp = dtFilter.Rows[0]["ngay_ct3"];
			if (temp == null || temp is DBNull)
				_ngay_ct3 = _ngay_ct1.AddMonths(-12);
			else
				_ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

			temp = dtFilter.Rows[0]["ngay_ct4"];
			if (temp == null || temp is DBNull)
				_ngay_ct4 = _ngay_ct2.AddMonths(-12);
			else
				_ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];

			sMau_report = dtFilter.Rows[0]["chon_mau"].ToString().Trim();

			_ma_dvcs = loc.txtMaDVCS.Text.Trim();

			cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
			cmdQuery.CommandType = CommandType.StoredProcedure;
			cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
			cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
			cmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
			cmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
			cmdQuery.Parameters.Add("@Ngay_ct5", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct5"];
			// The trailing % turns the unit code into a prefix match; an empty code matches every
			// unit.
			cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
			cmdQuery.Parameters.Add("@Tk60", SqlDbType.VarChar).Value = tk60;
			// The int luy_ke cell is sent as a Bit parameter.
			cmdQuery.Parameters.Add("@Luyke", SqlDbType.Bit).Value = dtFilter.Rows[0]["luy_ke"];
			cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
			// @Advance is added only when the dialog's advanced filter is non-empty and has no
			// "1=1" in it.
			if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
				cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
		}

		/// <summary>
		/// Reruns the command GenSql last built without reading the dialog again. If either result
		/// set is null the old grid stays as it is.
		/// </summary>
		public void oBrowse_CTRL_R(object sender, EventArgs e) // sự kiện Ctrl+R
		{
			DataSet ds = Sql.ExcuteReader(cmdQuery);

			if (dsGltcd == null || ds == null) return;
			DataTable dt;
			string rf = dtGltcd.DefaultView.RowFilter;
			Infragistics.Windows.DataPresenter.DataRecord dtr = oBrowse.ActiveRecord;
			int row_idx = 0;
			if (dtr != null) // Bảo lưu dòng hiện hành
				row_idx = dtr.Index;

			// Đưa các report templates vào table chính
			for (int i = ds.Tables.Count; i < dsGltcd.Tables.Count; )
			{
				// Tables past the new set's count, such as the attached filter table, move into
				// the new set. RemoveAt must come first because a DataTable can belong to only one
				// DataSet. The loop condition is rechecked as the old set shrinks: with one new
				// table and two old ones, Tables[1] moves and the loop ends.
				dt = dsGltcd.Tables[i];
				dsGltcd.Tables.RemoveAt(i);
				ds.Tables.Add(dt);
			}

			dsGltcd = ds;
			dtGltcd = dsGltcd.Tables[0];

			// Available Templates
			if (M_LAN == "V")
				if (int.Parse(loc.cbmau_bc.Value.ToString()) == 0)
					sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
				else
					sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
			else
				if (int.Parse(loc.cbmau_bc.Value.ToString()) == 0)
					sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
				else
					sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

			// Luy_ke
			_Luy_ke = (int)dtFilter.Rows[0]["luy_ke"];

			// Chọn cấu trúc từ bảng nhbcdkt
			string p_template_record;
			if(((System.Data.DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("GND") || 
				((System.Data.DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("TT244"))
				p_template_record = sFieldArrays[2];
			else if (((System.Data.DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("NOIBO"))
				p_template_record = sFieldArrays[4];
			else
				p_template_record = sFieldArrays[0];

			// The layout is rebuilt from the newly chosen template over the new table, with its
			// sum fields, before the data source is swapped.
			oBrowse.DataGrid.FieldLayouts.Clear();
			Infragistics.Windows.DataPresenter.FieldLayout templateLayout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, p_template_record, dtGltcd);
			oBrowse.DataGrid.FieldLayouts.Add(templateLayout);
			SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, p_template_record);
			oBrowse.frmBrw.oBrowse.DataSource = dtGltcd.DefaultView;

			oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(this.DataGrid_FieldLayoutInitialized);

			// The in_ck = 1 record filter lives on the layout, so it is added again after the
			// layout is replaced.
			RecordFilter rf2 = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
			rf2.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(Infragistics.Windows.Controls.ComparisonOperator.Equals, 1));

			// Clear form summary & recalculate
			this.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
			oBrowse.UpdateSumaryFields();

			oBrowse.SetActiveRecord();

		}

		/// <summary>
		/// Shows the same dialog instance again instead of building a new one, keeping its last
		/// values.
		/// </summary>
		private void oBrowse_CTRL_L(object sender, EventArgs e) // sự kiện Ctrl+L
		{
			loc.isFirstLoad = false;
			loc.Visibility = System.Windows.Visibility.Visible;

			// Focus is queued at Background priority so it runs after the dialog has become
			// visible and laid out.
			loc.Dispatcher.BeginInvoke((Action)(() =>
			{
				loc.txtNgay_ct1.Focus();
			}), System.Windows.Threading.DispatcherPriority.Background);
		}

		// Mở browser chi tiết cho từng tài khoản
		private void _browser_F5(object sender, EventArgs e)
		{
			// Only kind "2" rows with at least one account open a detail. Spaces are removed so
			// that "111, 112" becomes "111,112".
			if (oBrowse.ActiveRecord == null)
				return;

			Infragistics.Windows.DataPresenter.CellCollection cells = oBrowse.ActiveRecord.Cells;
			string kind = (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["kind"].ToString().Trim();

			if (!kind.Equals("2")) return;

			string tk_no = cells["tk_no"].Value.ToString().Trim().Replace(" ", "");
			string tk_co = cells["tk_co"].Value.ToString().Trim().Replace(" ", "");

			if (tk_co == "" && tk_no == "") return;

			SqlCommand cmd = new SqlCommand();
			string filter = "";

			// A real debit account (not empty or "#") selects rows of ct00 with a non-zero debit
			// whose tk matches it. A real credit account then restricts tk_du. A "#" credit
			// instead excludes the counter-accounts found by OtherAccounts. For example, tk_no
			// "111,112" with tk_co "511" adds tk LIKE @tk0 OR tk LIKE @tk1 and tk_du LIKE @tk_du0,
			// with values 111%, 112% and 511%.
			if (tk_no.Length > 0 && tk_no != "#")
			{
				filter = " AND (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt)) != 0";

				filter += " AND (" + LikeFilter(cmd, "ct00.tk", tk_no, "tk") + ")";

				if (tk_co.Length > 0 && tk_co != "#")
					filter += " AND (" + LikeFilter(cmd, "ct00.tk_du", tk_co, "tk_du") + ")";
				else
				{
					if (tk_co.Length > 0)
					{
						string noitk = OtherAccounts(tk_no, "CO");

						if (noitk.Length > 0)
							filter += " AND NOT (" + LikeFilter(cmd, "ct00.tk_du", noitk, "tk_du") + ")";
					}
				}
			}
			else
			{
				// Used when tk_no is empty or "#": credit-side rows matching tk_co. The exclusion
				// list is used only when tk_no is "#".
				filter = " AND (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt)) != 0";

				filter += " AND (" + LikeFilter(cmd, "ct00.tk", tk_co, "tk") + ")";

				if (tk_no == "#")
				{
					string noitk = OtherAccounts(tk_co, "NO");

					if (noitk.Length > 0)
						filter += " AND NOT (" + LikeFilter(cmd, "ct00.tk_du", noitk, "tk_du") + ")";
				}
			}

			// Matching rows are numbered through IDENTITY while being copied into a temp table
			// ordered by date and number, then returned. The yyyyMMdd form is read by SQL Server
			// the same way whatever its language setting.
			cmd.CommandText = "SELECT IDENTITY(INT,1,1) as stt, ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp "
				+ " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct "
				+ " LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh "
				+ " WHERE ngay_ct BETWEEN '" + _ngay_ct1.ToString("yyyyMMdd") + "' AND '" + _ngay_ct2.ToString("yyyyMMdd") + "'"
				+ filter
				+ " AND ct00.ma_dvcs LIKE @ma_dvcs ORDER BY ngay_ct, so_ct;"
				+ " SELECT * FROM #tmp";
			cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";

			Debug.WriteLine(cmd.CommandText);

			DataSet D = Sql.ExcuteReader(cmd);

			// The detail grid uses part 1 of the current browse string.
			string fields = sFieldArrays[1];
			var frmBrowse = new FormBrowse(D.Tables[0].DefaultView, fields);     // Hiển thị D
			if (M_LAN == "V")
				frmBrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các Tk: " + tk_no + "," + tk_co);
			else
				frmBrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + tk_no + "," + tk_co);

			DataTable header = dsGltcd.Tables[1];

			// Summary
			frmBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(
			  new Infragistics.Windows.DataPresenter.SummaryDefinition() // add tổng số tại đây
			  {
				  Calculator = new ValueSummaryCalculator
				  {
					  Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:"
				  },
				  Key = "tcPstk",
				  StringFormat = "{0}",
				  SourceFieldName = "dien_giai",
			  });

			// The summary added above shows a fixed caption under dien_giai instead of a computed
			// value.
			frmBrowse.frmBrw.LanguageID = Namespace + "Detail";
			frmBrowse.ShowDialog();
		}

		private static string LikeFilter(SqlCommand cmd, string column, string accounts, string prefix)
		{
			string[] items = accounts.Split(',');
			string clause = "";

			for (int i = 0; i < items.Length; i++)
			{
				string name = "@" + prefix + i;
				if (i > 0)
					clause += " OR ";
				clause += column + " LIKE " + name;
				cmd.Parameters.Add(name, SqlDbType.VarChar).Value = items[i] + "%";
			}

			return clause;
		}

		/// <summary>
		/// With "CO" it scans kind 2 rows that have a real tk_co and compares each row's tk_no with
		/// tk; "NO" swaps the two columns. A row counts when the number of prefix matches between
		/// the items of tk and the row's items equals exactly the number of items in tk. For
		/// example, tk "111" against row "111" gives 1 match and the row's other account is
		/// collected, while row "1111,1112" gives 2 and is skipped.
		/// </summary>
		string OtherAccounts(string tk, string type)
		{
			DataRow[] dr;

			if (type == "CO")
				dr = dtGltcd.Select("tk_co <> '#' AND TRIM(tk_co) <> '' AND kind = '2'");
			else
				dr = dtGltcd.Select("tk_no <> '#' AND TRIM(tk_no) <> '' AND kind = '2'");

			object tk_no, tk_co;
			string sTk_no, sTk_co, sbTk_no;
			int temp = 0;
			sbTk_no = "";

			foreach (DataRow r in dr)
			{
				tk_no = r["tk_no"];
				tk_co = r["tk_co"];

				if (tk_no == null || tk_no is DBNull)
					tk_no = "";

				if (tk_co == null || tk_co is DBNull)
					tk_co = "";

				temp = 0;

				if (type == "CO")
				{
					sTk_no = tk_no.ToString();
					sTk_co = tk_co.ToString();
				}
				else
				{
					sTk_no = tk_co.ToString();
					sTk_co = tk_no.ToString();
				}

				string[] arrTk0 = tk.Split(",".ToCharArray());
				foreach (string tk0 in arrTk0)
				{
					string[] arrTk1 = sTk_no.Split(",".ToCharArray());
					foreach (string tk1 in arrTk1)
						if (tk1.StartsWith(tk0))
							temp++;
				}

				if (temp == arrTk0.Length)
				{
					sbTk_no = sbTk_no + "," + sTk_co.Trim();
				}
			}
			// Returns nothing when no row qualified, so the caller adds no NOT clause. Otherwise
			// tk60 and tk come first: tk "111" with collected ",511,515" gives "111,511,515".
			if (sbTk_no.Length == 0)
				return "";

			return (tk60.Length > 0 ? tk60 + "," : "") + tk + sbTk_no;
		}

		// Report F7
		private void _browser_F7(object sender, EventArgs e)
		{            
			// The report receives two tables: a copy of dtInfo, then the printable rows renamed
			// "Table".
			ReportManager R = new ReportManager((string)drCommandInfo["rep_file"].ToString(), 0, NH_BC);

			DataSet DS = new DataSet();
			DS.Tables.Add(dtInfo.Copy());
			SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcd, "Table");
			// With no row at in_ck = 1 an empty table of the same columns is printed.
			DataRow[] printRows = dsGltcd.Tables[0].Select("in_ck = 1");
			DS.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dsGltcd.Tables[0].Clone());
			DS.Tables[1].TableName = "Table";

			R.Preview(DS);
		}
		#endregion

		#region Lookups

		/// <summary>
		/// The caption properties return Vietnamese text when M_LAN is "V" and English text
		/// otherwise.
		/// </summary>
		public static string FcCaption
		{
			get
			{
				if (M_LAN == "V") return "Ngoại tệ";
				else return "FC";
			}
		}

		public static string ReportTypeCaption
		{
			get
			{
				if (M_LAN == "V") return "Mẫu " + M_MA_NT0 + "/Ngoại tệ";
				else return "Report form " + M_MA_NT0 + "/Fc";
			}
		}

		public static string Bu_tru0
		{
			get
			{
				if (M_LAN == "V") return "Không";
				else return "No";
			}
		}

		public static string Bu_tru1
		{
			get
			{
				if (M_LAN == "V") return "Có";
				else return "Yes";
			}
		}

		/// <summary>
		/// Null, DBNull and unparsable values print as 0. Negatives print in parentheses without a
		/// sign, so -1234 with format "#,##0" becomes "(1,234)" where the current culture groups
		/// with commas.
		/// </summary>
		public static string NumToString(object value)
		{
			if (value is DBNull || value == null) value = 0;

			decimal val;
			if (!decimal.TryParse(value.ToString(), out val)) val = 0;
			if (val < 0)
				return string.Format("({0})", (-val).ToString(Sys.Option.M_IP_TIEN));
			else
				return string.Format("{0}", val.ToString(Sys.Option.M_IP_TIEN));
		}

		/// <summary>
		/// Same rules as NumToString, but it uses the foreign-currency format M_IP_TIEN_NT.
		/// </summary>
		public static string NumToStringFC(object value)
		{
			if (value is DBNull || value == null) value = 0;

			decimal val;
			if (!decimal.TryParse(value.ToString(), out val)) val = 0;
			if (val < 0)
				return string.Format("({0})", (-val).ToString(Sys.Option.M_IP_TIEN_NT));
			else
				return string.Format("{0}", val.ToString(Sys.Option.M_IP_TIEN_NT));
		}
		#endregion


	}
}

/*
 * Turns a browse window holding a data grid into a reusable list screen that callers drive through
 * events. A constructor builds the grid's field layout from a field-spec string and, when a
 * DataView is given, copies the view's Sort into grid sort descriptions. On Loaded the view is
 * bound to the grid, toolbar buttons are enabled only for events that have subscribers, the first
 * record is activated, and the key and mouse handlers are attached; Unloaded detaches them.
 * PreviewKeyDown handles Ctrl shortcuts, export and copy, and sets the IsCtrlKey and KeyDownMe
 * flags that the KeyUp dispatcher reads to allow or suppress plain function-key events. Helpers
 * restyle rows by column value and add summary rows.
 */
namespace LorlaNor.SM.FormBrowse
{
	using LorlaNor.SM.SMFormBrowse;
	using Infragistics.Windows.DataPresenter;
	using Infragistics.Windows.DataPresenter.Events;
	using Infragistics.Windows.Editors;
	using Microsoft.Win32;
	using JalroTra;
	using SmErrorLib;
	using static SmReport.Report;
	using SysLib;
	using Sql = JalroTra.Sql;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Data.SqlClient;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Windows.Threading;

	/// <summary>
	/// Callers should subscribe to the key events before the window loads, because frmBrw_Loaded
	/// enables or disables toolbar buttons from which events have handlers at that moment.
	/// </summary>
	public class FormBrowse
	{
		public delegate void GetData();

		public delegate void Form_Loaded(object sender, EventArgs e);

		public delegate void GridKeyUp_All(object sender, EventArgs e);

		public delegate void GridKeyUp_CTRL_R(object sender, EventArgs e);

		public delegate void GridKeyUp_Esc(object sender, EventArgs e);

		public delegate void GridKeyUp_F1(object sender, EventArgs e);

		public delegate void GridKeyUp_F10(object sender, EventArgs e);

		public delegate void GridKeyUp_F11(object sender, EventArgs e);

		public delegate void GridKeyUp_F12(object sender, EventArgs e);

		public delegate void GridKeyUp_F2(object sender, EventArgs e);

		public delegate void GridKeyUp_F3(object sender, EventArgs e);

		public delegate void GridKeyUp_F4(object sender, EventArgs e);

		public delegate void GridKeyUp_F5(object sender, EventArgs e);

		public delegate void GridKeyUp_F6(object sender, EventArgs e);

		public delegate void GridKeyUp_F7(object sender, EventArgs e);

		public delegate void GridKeyUp_F8(object sender, EventArgs e);

		public delegate void GridKeyUp_F9(object sender, EventArgs e);

		/// <summary>
		/// Every instance starts with a fresh window here; all constructors, properties and
		/// handlers work on this one object until Unloaded clears it.
		/// </summary>
		public LorlaNor.SM.SMFormBrowse.FrmBrowse frmBrw = new LorlaNor.SM.SMFormBrowse.FrmBrowse();

		/// <summary>
		/// Bound to the grid in frmBrw_Loaded, not in a constructor; only the DataView constructor
		/// sets it, so with the other constructors the caller assigns it before the window loads.
		/// </summary>
		public DataView ObrowseView;

		/// <summary>
		/// When false, Loaded does not attach the F3 voucher drill-down and single-click drill-down
		/// returns at once.
		/// </summary>
		public bool AllowModifyVoucher = true;

		/// <summary>
		/// Set on every PreviewKeyDown of the window and cleared at the end of every KeyUp
		/// dispatch; F3 fires only while it is true, so an F3 release whose press this window never
		/// saw is ignored.
		/// </summary>
		public bool KeyDownMe = false;

		/// <summary>
		/// Yields null both when nothing is active and when the active record is any other record
		/// type, such as a filter or group row, so callers only ever get a real data row.
		/// </summary>
		public DataRecord ActiveRecord
		{
			get
			{
				if (frmBrw.GrdBrowse.ActiveRecord == null)
				{
					return null;
				}
				if (!(frmBrw.GrdBrowse.ActiveRecord.RecordType == RecordType.DataRecord))
				{
					return null;
				}
				return (DataRecord)frmBrw.GrdBrowse.ActiveRecord;
			}
		}

		public Infragistics.Windows.DataPresenter.XamDataGrid DataGrid
		{
			get { return frmBrw.GrdBrowse; }
		}

		/// <summary>
		/// Backing accessor for the field-spec string that CreateFieldLayout, CreateSumFieldList
		/// and GenerateStringBrowse all read.
		/// </summary>
		protected string _fields
		{
			get
			{
				return this.fields;
			}
			set
			{
				this.fields = value;
			}
		}

		/// <summary>
		/// Changing this after construction does not rebuild the grid layout by itself; the public
		/// InitFormBrowse() reads it when the layout is built later.
		/// </summary>
		public string BrowseFields
		{
			get
			{
				return _fields;
			}
			set
			{
				_fields = value;
			}
		}

		/// <summary>
		/// False from every constructor; while false, BrowseHelper.UpdateVisibleMaNt0 is applied to
		/// the bound view on load, on each data-source change and after Ctrl+R.
		/// </summary>
		public bool VisibleMaNt0 { get => visibleMaNt0; set => visibleMaNt0 = value; }

		/// <summary>
		/// The SysObject a report hands to its browse list.
		/// </summary>
		public SysLib.SysObject SysObject { get; set; }

		public event Form_Loaded FormBrowse_Loaded;

		public event GridKeyUp_Esc Esc;

		public event GridKeyUp_F1 F1;

		public event GridKeyUp_F2 F2;

		public event GridKeyUp_F3 F3;

		public event GridKeyUp_F4 F4;

		public event GridKeyUp_F5 F5;

		public event GridKeyUp_F6 F6;

		public event GridKeyUp_F7 F7;

		public event GridKeyUp_F8 F8;

		public event GridKeyUp_F9 F9;

		public event GridKeyUp_F10 F10;

		public event GridKeyUp_F11 F11;

		public event GridKeyUp_F12 F12;

		public event GridKeyUp_CTRL_R CTRL_R;

		public event GridKeyUp_CTRL_R CTRL_F5;

		public event GridKeyUp_CTRL_R CTRL_F6;

		public event GridKeyUp_CTRL_R CTRL_F10;

		public event GridKeyUp_CTRL_R CTRL_F12;

		public event GridKeyUp_CTRL_R CTRL_L;

		public event GridKeyUp_All KeyUp_All;

		public event GetData getdata;

		/// <summary>
		/// Set in PreviewKeyDown for Ctrl with P, F5, F6, F10, F12 or R; KeyUp then skips the plain
		/// F5, F6, F10 and F12 events so one press does not raise both the Ctrl event and the plain
		/// one. frmBrw_PreviewKeyUp leaves it set for those four keys so the KeyUp of the same key
		/// still sees it.
		/// </summary>
		private bool IsCtrlKey;

		/// <summary>
		/// Captured at each SetRowColorByTag or SetRowColorByTag2 call as the style in force just
		/// before that call; RemoveSetRowColor puts it back.
		/// </summary>
		public Style defaultDataRecordCellAreaStyle;

		private string fields;

		private bool visibleMaNt0;

		/// <summary>
		/// Toolbar buttons found by name on first use and cached for the repeated enable checks.
		/// </summary>
		private Button _btnEdit = null;
		private Button _btnDetail = null;

		/// <summary>
		/// Builds no field layout and binds no view; the caller sets BrowseFields and ObrowseView
		/// and calls InitFormBrowse() before showing the window.
		/// </summary>
		public FormBrowse()
		{
			this.VisibleMaNt0 = false;
			this.frmBrw.Loaded += new RoutedEventHandler(this.frmBrw_Loaded);
			this.frmBrw.GrdBrowse.DataSourceChanged += GrdBrowse_DataSourceChanged;
		}

		/// <summary>
		/// Runs on every new DataSource, so Edit and Detail follow the new row count: a refresh
		/// that returns zero rows disables both even when F3 and F5 have subscribers.
		/// </summary>
		private void GrdBrowse_DataSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.btnEdit.IsEnabled = (this.F3 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;

			this.btnDetail.IsEnabled = (this.F5 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;

			// tao cot hidden ma_nt0
			if (!this.VisibleMaNt0) BrowseHelper.UpdateVisibleMaNt0(this.frmBrw.GrdBrowse.DataSource as DataView);
		}

		private Button btnEdit
		{
			get
			{
				if (this._btnEdit != null) return this._btnEdit;
				this._btnEdit = (this.frmBrw.ToolBar.FindName("btnEdit") as Button);
				return this._btnEdit;
			}
		}

		private Button btnDetail
		{
			get
			{
				if (this._btnDetail != null) return this._btnDetail;
				this._btnDetail = (this.frmBrw.ToolBar.FindName("btnDetail") as Button);
				return this._btnDetail;
			}
		}

		/// <summary>
		/// Main constructor: builds the layout from strBrowse and the view's table, then mirrors
		/// the view's Sort into the grid so its initial order matches the data.
		/// </summary>
		public FormBrowse(SysLib.SysObject SysObj, DataView dv, string strBrowse)
		{
			this.VisibleMaNt0 = false;
			this.ObrowseView = dv;
			this.BrowseFields = strBrowse;
			this.InitFormBrowse(ref this.frmBrw, strBrowse, dv.Table);

			#region Sort
			// FieldLayouts[0] is the layout InitFormBrowse just added. For a Sort of "a DESC, b",
			// the first part splits into a name and a direction and becomes descending; " b" has
			// no direction and becomes ascending.
			var fieldlayout = this.DataGrid.FieldLayouts[0];
			// Co sap xep
			if (!string.IsNullOrEmpty(this.ObrowseView.Sort))
			{
				// A sort column missing from the layout is added collapsed, so the grid can sort
				// on it without showing it.
				string[] sortFields = this.ObrowseView.Sort.Split(',');
				foreach (string _field in sortFields)
				{
					string[] _infoSort = _field.Trim().Split(' ');
					if (_infoSort.Length > 1)
					{
						// Neu trong field chua co thi add it vao field
						if (fieldlayout.Fields.Where(p => p.Name == _infoSort[0].Trim()).Count() == 0)
						{
							var hiddenField = new Field(_infoSort[0]);
							hiddenField.Visibility = Visibility.Collapsed;
							fieldlayout.Fields.Add(hiddenField);
						}
						// Only "desc" or "descending", in any case, gives a descending sort; any
						// other second word gives ascending.
						if (_infoSort[1].Trim().ToLower().Equals("desc") || _infoSort[1].Trim().ToLower().Equals("descending"))
							fieldlayout.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Descending, false));
						else
							fieldlayout.SortedFields.Add(new FieldSortDescription(_infoSort[0].Trim(), ListSortDirection.Ascending, false));
					}
					else
					{
						// Neu trong field chua co thi add it vao field
						if (fieldlayout.Fields.Where(p => p.Name == _field.Trim()).Count() == 0)
						{
							var hiddenField = new Field(_field.Trim());
							hiddenField.Visibility = Visibility.Collapsed;
							fieldlayout.Fields.Add(hiddenField);
						}
						fieldlayout.SortedFields.Add(new FieldSortDescription(_field.Trim(), ListSortDirection.Ascending, false));
					}
				}

				// Snapshot taken in Sorting and rebuilt in Sorted: the earlier sort keys are kept
				// in order minus the clicked field, and the user's new sort is appended last.
				// Starting from [a desc, b asc], clicking b gives [a desc, b new], so the view's
				// primary key stays first.
				FieldSortDescription[] tempSort = null;
				this.DataGrid.Sorting += (s, e) =>
				{
					tempSort = new FieldSortDescription[fieldlayout.SortedFields.Count];
					fieldlayout.SortedFields.CopyTo(tempSort, 0);
				};
				this.DataGrid.Sorted += (s, e) =>
				{
					if (tempSort != null)
					{
						// remove cac dong co hang dang sort
						fieldlayout.SortedFields.Clear();

						// tra lai cac dong sort
						for (int i = 0; i < tempSort.Length; i++)
						{
							if (tempSort[i].FieldName != e.Field.Name) fieldlayout.SortedFields.Add(tempSort[i]);
						}
						// them dong nguoi dung sort vao
						if (e.SortDescription != null) fieldlayout.SortedFields.Add(e.SortDescription);
					}
				};
			}
			#endregion

			// Handlers are attached only after the layout and sort setup, so they see the finished
			// grid.
			this.frmBrw.Loaded += new RoutedEventHandler(this.frmBrw_Loaded);
			this.frmBrw.GrdBrowse.DataSourceChanged += GrdBrowse_DataSourceChanged;
		}

		/// <summary>
		/// Uses the application-wide StartupBase.SysObj.
		/// </summary>
		public FormBrowse(DataView dv, string strBrowse) : this(StartupBase.SysObj, dv, strBrowse) { }

		/// <summary>
		/// Builds the layout from the spec alone, with no table; ObrowseView stays null until the
		/// caller sets it.
		/// </summary>
		public FormBrowse(SysLib.SysObject SysObj, string strBrowse)
		{
			this.VisibleMaNt0 = false;
			this.BrowseFields = strBrowse;
			this.InitFormBrowse(ref this.frmBrw, strBrowse);
			this.frmBrw.Loaded += new RoutedEventHandler(this.frmBrw_Loaded);
			this.frmBrw.GrdBrowse.DataSourceChanged += GrdBrowse_DataSourceChanged;
		}

		/// <summary>
		/// DataSource is taken from ObrowseView; without a view no F3 drill-down is attached.
		/// </summary>
		private void frmBrw_Loaded(object sender, RoutedEventArgs e)
		{
			// load browse ctm
			BrowseHelper.LoadedBrowse(this.frmBrw.oBrowse);

			// The view is bound here, so whatever is in ObrowseView when the window loads is what
			// the grid shows.
			this.frmBrw.GrdBrowse.DataSource = this.ObrowseView;

			this.frmBrw.Unloaded += new RoutedEventHandler(this.frmBrw_Unloaded);

			// tao cot hidden ma_nt0
			if (!this.VisibleMaNt0) BrowseHelper.UpdateVisibleMaNt0(this.frmBrw.GrdBrowse.DataSource as DataView);

			#region An hien phim tat den so cg
			// F3 drill-down is added only when the table passes BrowseHelper.CanDrillDown and
			// vouchers may be modified; afterwards F3 is non-null, so the Edit button check below
			// counts it.
			if (this.frmBrw.GrdBrowse.DataSource is DataView && BrowseHelper.CanDrillDown((this.frmBrw.GrdBrowse.DataSource as DataView).Table))
			{
				if (this.AllowModifyVoucher) this.F3 += (s, a) => BrowseHelper.DrillDownVoucher(frmBrw.oBrowse);
			}
			#endregion

			// First enabling pass; it is repeated after FormBrowse_Loaded and getdata because
			// those callbacks may subscribe to F3 or F5 or load rows.
			this.btnEdit.IsEnabled = (this.F3 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;

			this.btnDetail.IsEnabled = (this.F5 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;

			#region Menu tren table
			// Print, Option, Refresh and Filter are disabled when F7, F9, CTRL_R or CTRL_L have no
			// subscriber, and nothing here re-enables them later.
			if (this.F7 == null)
			{
				var btn = this.frmBrw.ToolBar.FindName("btnPrint") as Button;
				btn.IsEnabled = false;
			}
			if (this.F9 == null)
			{
				var btn = this.frmBrw.ToolBar.FindName("btnOption") as Button;
				btn.IsEnabled = false;
			}
			if (this.CTRL_R == null)
			{
				var btn = this.frmBrw.ToolBar.FindName("btnRefresh") as Button;
				btn.IsEnabled = false;
			}
			if (this.CTRL_L == null)
			{
				var btn = this.frmBrw.ToolBar.FindName("btnFilter") as Button;
				btn.IsEnabled = false;
			}
			#endregion

			// Active dòng đầu tiên trong lưới
			if (this.frmBrw.GrdBrowse.Records.Count > 0)
			{
				// Queued at Background priority so activation and focus happen after the grid has
				// finished building its records.
				this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
				{
					this.frmBrw.GrdBrowse.ActiveRecord = this.frmBrw.GrdBrowse.Records[0] as DataRecord;
					this.frmBrw.GrdBrowse.Focus();
				}));
			}
			this.frmBrw.PreviewKeyDown += new KeyEventHandler(this.frmBrw_PreviewKeyDown);
			this.frmBrw.PreviewKeyUp += new KeyEventHandler(this.frmBrw_PreviewKeyUp);
			this.frmBrw.GrdBrowse.MouseDoubleClick += this.GrdBrowse_MouseDoubleClick;
			this.frmBrw.GrdBrowse.PreviewMouseLeftButtonDown += this.GrdBrowse_PreviewMouseLeftButtonDown;

			// Forces a layout pass before the caller's loaded handler runs.
			this.frmBrw.UpdateLayout();
			if (this.FormBrowse_Loaded != null)
			{
				RoutedEventArgs re = new RoutedEventArgs();
				this.FormBrowse_Loaded(sender, re);
			}
			// Runs after FormBrowse_Loaded; if it replaces the data source,
			// GrdBrowse_DataSourceChanged re-syncs the buttons.
			if (this.getdata != null)
			{
				this.getdata();
			}

			this.btnEdit.IsEnabled = (this.F3 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;

			this.btnDetail.IsEnabled = (this.F5 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;
			// Neu co field cần fix thì đặt lại
			this.DataGrid.FieldLayoutSettings.AllowFieldMoving = Infragistics.Windows.DataPresenter.AllowFieldMoving.WithinLogicalRow;
			// Fixing starts off and becomes Near only if some field in the layout shows its fixed
			// button.
			this.DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.No;
			for (int i = 0; i < this.frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
			{
				if (this.frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == Visibility.Visible)
				{
					this.DataGrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
					break;
				}
			}

			// Hien thong ke o nguoi dung
			SysFunc.CreateSumFieldList(StartupBase.SysObj, this.frmBrw.GrdBrowse, this.BrowseFields);

			// Xử lý part2 cho multilanguage
			this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				// Deferred to Background so the language switch runs after the rest of loading has
				// finished.
				this.frmBrw.ChangeLanguage();
			}));
		}

		/// <summary>
		/// Single-click drill-down, used only when BrowseHelper.DrillDownType is "1"; double
		/// clicks, clicks outside drill-down controls, unmatched cells and filter rows are ignored.
		/// Fields that are not voucher-number fields drill into the clicked code; voucher-number
		/// fields drill into the whole browse.
		/// </summary>
		private void GrdBrowse_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (e.ClickCount > 1) return;
				// Bỏ nếu on bút toán
				if (!this.AllowModifyVoucher) return;
				if (BrowseHelper.DrillDownType != "1") return;
				// Lọc những trường hợp userclick nằm ngoài cái HyperlinkButton
				if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
				var ctmCel = (CellValuePresenter)BrowseHelper.FindAncestor(e.OriginalSource as DependencyObject);
				if (null == ctmCel) return;
				if (ctmCel.Record is FilterRecord) return;
				var itemData = ctmCel.Record.DataItem as DataRowView;

				// Lay ten truog va type control trung fields
				string fieldname = ctmCel.Field.Name;
				string typecol = e.OriginalSource.GetType().ToString();

				// Kiem tra coi field có là tên truong vouchercode ko
				if (!BrowseHelper.IsVcNo(fieldname) && BrowseHelper.FieldVcnoEx.Any(x => x == fieldname) == false)
				{
					// Example: a cell value " A01, " becomes "A01" after trimming spaces and then
					// commas; a clicked TextBlock's own text replaces it.
					string dataCel = ctmCel.Value.ToString().Trim().Trim(',');
					// Lay type la Hyperlink
					if (typecol == "System.Windows.Controls.TextBlock")
					{
						var linkClicked = e.OriginalSource as TextBlock;
						dataCel = linkClicked.Text.Trim().Trim(',');
					}

					// For the mau_hd field the code becomes "template;series", with so_seri
					// preferred over kh_hd, e.g. "X;Y".
					if (fieldname == "mau_hd")
					{
						dataCel += ";";
						// tra lai so seri neu moi them
						if (itemData != null)
							if (itemData.DataView.Table.Columns.Contains("so_seri"))
								dataCel += itemData["so_seri"].ToString().Trim();
							else if (itemData.DataView.Table.Columns.Contains("kh_hd"))
								dataCel += itemData["kh_hd"].ToString().Trim();

						// kiem tra co nhap dung."ky hieu mau hd"
						if (itemData.DataView.Table.Columns.Contains("kh_hd"))
						{
							// Parameterized lookup of the template and series pair; with no
							// matching row a message is shown and the drill-down stops.
							var cmd = new SqlCommand("SELECT 1 FROM dmmauhd WHERE mau_hd = @mau_hd AND ky_hieu_mau_hd = @kh_hd");
							cmd.Parameters.AddWithValue("@mau_hd", itemData["mau_hd"].ToString().Trim());
							cmd.Parameters.AddWithValue("@kh_hd", itemData["kh_hd"].ToString().Trim());
							var ds = Sql.ExcuteReader(cmd);
							if (ds.Tables[0].Rows.Count == 0)
							{
								ExMessageBox.Show(-4562, "Ký hiệu [" + itemData["kh_hd"].ToString().Trim() + "] của mẫu [" + itemData["mau_hd"].ToString().Trim() + "] không có trong danh mục mẫu hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								return;
							}
						}
					}

					// e.Source is the grid the handler is attached to, passed along with the
					// cleaned code and the clicked cell.
					BrowseHelper.DrillDownCode(e.Source as Infragistics.Windows.DataPresenter.XamDataGrid, dataCel, ctmCel);

					return;
				}

				// Drilldown
				BrowseHelper.DrillDown(this.frmBrw.oBrowse);
			}
			catch (Exception ex) { ErrorLog.CatchMessage(ex); }
		}

		/// <summary>
		/// Any key other than F5, F6, F10 or F12, including Ctrl itself, clears the Ctrl flag on
		/// release.
		/// </summary>
		private void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.F5 && e.Key != Key.F6 && e.Key != Key.F10 && e.Key != Key.F12)
				this.IsCtrlKey = false;
		}

		/// <summary>
		/// Re-syncs Edit and Detail, focuses the grid and makes sure a data record and its first
		/// cell are active. When Records[0] is a group row, the "as DataRecord" cast gives null, so
		/// the loop walks each first viewable child downward: with two group levels it goes group,
		/// then child group, then the data record at depth two.
		/// </summary>
		public void SetActiveRecord()
		{
			try
			{
				this.btnEdit.IsEnabled = (this.F3 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;

				this.btnDetail.IsEnabled = (this.F5 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;

				if (this.frmBrw.GrdBrowse.Records.Count > 0)
				{
					this.frmBrw.GrdBrowse.Focus();
					if (this.frmBrw.GrdBrowse.ActiveRecord == null)
						this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = this.frmBrw.GrdBrowse.Records[0] as DataRecord;

					if (this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord == null)
					{
						DataRecord _dr = null;
						Record _rootRecord = this.frmBrw.GrdBrowse.Records[0];
						List<Record> listRecord = new List<Record>();
						int i = 0;
						if (_rootRecord != null)
						{
							listRecord.Add(_rootRecord);
							while (_dr == null)
							{
								_dr = listRecord[i].ViewableChildRecords[0] as DataRecord;
								if (_dr == null)
								{
									Record newRecord = listRecord[i].ViewableChildRecords[0];
									listRecord.Add(newRecord);
									i++;
								}
							}
						}
						this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = _dr;
					}
						if (this.frmBrw.GrdBrowse.ActiveRecord == null)
						this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = this.frmBrw.GrdBrowse.Records[0] as DataRecord;

					DataRecord _dr1 = this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as DataRecord;
					if (_dr1 != null)
					{
						// The first cell becomes active so keyboard navigation starts inside the
						// row.
						if (_dr1.Cells.Count > 0)
							this.frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = _dr1.Cells[0];
					}


				}
			}
			catch (Exception ex) { ErrorLog.CatchMessage(ex); }
		}

		/// <summary>
		/// Detaches the handlers that Loaded attached. frmBrw is cleared on a later Background
		/// dispatcher pass rather than at once, and members that touch frmBrw are not meant to be
		/// used after that.
		/// </summary>
		private void frmBrw_Unloaded(object sender, RoutedEventArgs e)
		{
			this.frmBrw.Loaded -= new RoutedEventHandler(this.frmBrw_Loaded);
			this.frmBrw.PreviewKeyDown -= new KeyEventHandler(this.frmBrw_PreviewKeyDown);
			this.frmBrw.PreviewKeyUp -= new KeyEventHandler(this.frmBrw_PreviewKeyUp);
			this.frmBrw.GrdBrowse.MouseDoubleClick -= this.GrdBrowse_MouseDoubleClick;
			this.frmBrw.GrdBrowse.PreviewMouseLeftButtonDown -= this.GrdBrowse_PreviewMouseLeftButtonDown;
			this.frmBrw.Loaded -= new RoutedEventHandler(this.frmBrw_Loaded);
			this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				this.frmBrw = null;
			}));
		}

		/// <summary>
		/// Double-click drill-down, used when DrillDownType is not "1"; clicks outside drill-down
		/// controls are ignored.
		/// </summary>
		private void GrdBrowse_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Bỏ trường hợp nếu drilldown được bắt ở kiểu 1
				if (BrowseHelper.DrillDownType == "1") return;

				// Lọc những trường hợp userclick nằm ngoài cái HyperlinkButton
				if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;

				// Drilldown
				BrowseHelper.DrillDown(this.frmBrw.oBrowse);
			}
			catch (Exception ex) { ErrorLog.CatchMessage(ex); }
		}

		/// <summary>
		/// Default text colour is RGB 0,128,64.
		/// </summary>
		public void SetRowColorByTag(string ColumnTag, string ArrValue)
		{
			SetRowColorByTag(ColumnTag, ArrValue, Color.FromRgb(0, 128, 64));
		}

		/// <summary>
		/// Colours the text, without bold.
		/// </summary>
		public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color)
		{
			SetRowColorByTag(ColumnTag, ArrValue, color, false);
		}

		/// <summary>
		/// ArrValue is a ';' list. A row whose ColumnTag value equals any entry gets the colour,
		/// and bold text if IsBold;
		/// bIsBackColor colours the row background instead of its text. The new style is based on the current one, so repeated calls
		/// stack. RemoveSetRowColor restores only the style that was in place before the last call.
		/// </summary>
		public void SetRowColorByTag(string ColumnTag, string ArrValue, Color color, bool IsBold = false, bool bIsBackColor = false)
		{
			// Saved so RemoveSetRowColor can restore it, and reused as the base so earlier row
			// colours stay in effect.
			defaultDataRecordCellAreaStyle = frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
			Style style = new Style(typeof(DataRecordCellArea));


			if (defaultDataRecordCellAreaStyle == null)
				style.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
			else
				style.BasedOn = defaultDataRecordCellAreaStyle;

			// Bind to the underlying dataitem
			Binding binding = new Binding("Record.DataItem." + ColumnTag);
			binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);

			Setter setter = new Setter(bIsBackColor ? Control.BackgroundProperty : Control.ForegroundProperty, new SolidColorBrush(color));
			Setter setterBold = new Setter(Control.FontWeightProperty, FontWeights.Bold);
			// "A;B" gives two triggers, one comparing the bound value with "A" and one with "B";
			// each shares the same binding and setters.
			string[] arrFilterValue = ArrValue.Split(';');
			DataTrigger[] arrTrigger = new DataTrigger[arrFilterValue.Length];
			for (int i = 0; i < arrFilterValue.Length; i++)
			{
				arrTrigger[i] = new DataTrigger();
				arrTrigger[i].Binding = binding;
				arrTrigger[i].Value = arrFilterValue[i];
				arrTrigger[i].Setters.Add(setter);
				if (IsBold) arrTrigger[i].Setters.Add(setterBold);

				style.Triggers.Add(arrTrigger[i]);
			}
			try
			{
				// If assigning the style fails, the error is logged and the previous style stays.
				frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = style;
			}
			catch (Exception ex) { ErrorLog.CatchMessage(ex); }
		}

		/// <summary>
		/// Default background is RGB 224,242,224.
		/// </summary>
		public void SetRowColorByTag2(string ColumnTag, string ArrValue)
		{
			SetRowColorByTag2(ColumnTag, ArrValue, Color.FromRgb(224, 242, 224));
		}

		/// <summary>
		/// Unlike SetRowColorByTag, every condition must hold at once: ColumnTag "a;b" with
		/// ArrValue "1;X" colours only rows where a is "1" and b is "X". It always sets the
		/// background, never the text or weight.
		/// </summary>
		public void SetRowColorByTag2(string ColumnTag, string ArrValue, Color color)
		{
			defaultDataRecordCellAreaStyle = frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
			Style style = new Style(typeof(DataRecordCellArea));

			if (defaultDataRecordCellAreaStyle == null)
				style.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
			else
				style.BasedOn = defaultDataRecordCellAreaStyle;

			string[] ColumnTags = ColumnTag.Split(';');
			string[] ColValues = ArrValue.Split(';');
			//Trigger
			MultiDataTrigger mtrigger = new MultiDataTrigger();
			// The loop runs over the values, pairing each one with the column in the same
			// position.
			for (int i = 0; i < ColValues.Length; i++)
			{
				// Bind to the underlying dataitem
				Binding binding = new Binding("Record.DataItem." + ColumnTags[i]);
				binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
				// Create a condition for the trigger
				Condition condition = new Condition(binding, ColValues[i]);
				mtrigger.Conditions.Add(condition);
			}

			Setter setter = new Setter(Control.BackgroundProperty, new SolidColorBrush(color));
			mtrigger.Setters.Add(setter);


			style.Triggers.Add(mtrigger);
			try
			{
				frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = style;
			}
			catch (Exception ex) { ErrorLog.CatchMessage(ex); }
		}

		/// <summary>
		/// Before any colouring call the field holds whatever was last assigned, null by default,
		/// and that value is what gets restored.
		/// </summary>
		public void RemoveSetRowColor()
		{
			frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = defaultDataRecordCellAreaStyle;
		}

		/// <summary>
		/// Tunnelling handler, so Ctrl shortcuts are seen before the focused grid or editor.
		/// Ctrl+P, F5, F6, F10 and F12 are marked handled only when they have a subscriber; Ctrl+P
		/// raises F7.
		/// </summary>
		private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			this.KeyDownMe = true;
			#region Phan phim tat
			if (e.Key == Key.P && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this.F7 != null)
				{
					EventArgs re = new EventArgs();
					this.F7(this, re);
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}

			if (e.Key == Key.F5 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this.CTRL_F5 != null)
				{
					EventArgs re = new EventArgs();
					this.CTRL_F5(this, re);
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}

			if (e.Key == Key.F6 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this.CTRL_F6 != null)
				{
					EventArgs re = new EventArgs();
					this.CTRL_F6(this, re);
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}

			if (e.Key == Key.F10 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this.CTRL_F10 != null)
				{
					EventArgs re = new EventArgs();
					this.CTRL_F10(this, re);
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}

			if (e.Key == Key.F12 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				if (this.CTRL_F12 != null)
				{
					EventArgs re = new EventArgs();
					this.CTRL_F12(this, re);
					e.Handled = true;
				}
				this.IsCtrlKey = true;
			}

			// Ctrl+R and Ctrl+L return early when they have no subscriber, which also skips the
			// export and copy checks below for that key.
			if (e.Key == Key.R && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				EventArgs re = new EventArgs();
				if (this.CTRL_R == null)
					return;
				// After the caller's refresh: the hidden column is re-applied, user sorting is
				// cleared, the first record is activated and report properties are updated, the
				// last two on later dispatcher passes.
				this.CTRL_R(this, re);

				// tao cot hidden ma_nt0
				if (!this.VisibleMaNt0) BrowseHelper.UpdateVisibleMaNt0(this.frmBrw.GrdBrowse.DataSource as DataView);

				//remove sort when reload report
				this.DataGrid.FieldLayouts[0].SortedFields.Clear();

				this.IsCtrlKey = true;
				if (frmBrw.oBrowse.Records.Count > 0)
				{
					this.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
					{
						this.frmBrw.oBrowse.ActiveRecord = this.frmBrw.oBrowse.Records[0];
					}));
				}

				Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
				{
					SmReport.Report.Properties.Update();
				}), DispatcherPriority.Background);
			}

			if (e.Key == Key.L && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				EventArgs re = new EventArgs();
				if (this.CTRL_L == null)
					return;
				this.CTRL_L(this, re);
			}

			#endregion

			#region Ctrl + S or Ctrl + E -> Export excel
			// Ctrl+S and Ctrl+E do the same export; neither marks the key handled.
			if (e.Key == Key.S && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				ExportToExcel();
			}
			if (e.Key == Key.E && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				ExportToExcel();
			}
			#endregion

			// Tests the live key state, not e.Key, so any key-down while Ctrl and C are held
			// copies; Shift turns the copy off. The clipboard receives text built from the grid
			// and BrowseFields.
			if (Keyboard.IsKeyDown(Key.C)
				&& (Keyboard.IsKeyDown(Key.LeftCtrl)
				|| Keyboard.IsKeyDown(Key.RightCtrl))
				&& !(Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift)))
			{
				// handle copy browse
				Clipboard.SetDataObject(SysFunc.GenerateStringBrowse(this.DataGrid, this.BrowseFields));
			}
		}

		/// <summary>
		/// BrowseHelper.ShowBrowse prepares the window first; this call blocks until the window
		/// closes.
		/// </summary>
		public void ShowDialog()
		{
			BrowseHelper.ShowBrowse(frmBrw);

			this.frmBrw.ShowDialog();
		}

		/// <summary>
		/// Same preparation as ShowDialog, but the window opens without blocking the caller.
		/// </summary>
		public void Show()
		{
			BrowseHelper.ShowBrowse(frmBrw);
			this.frmBrw.Show();
		}

		/// <summary>
		/// For the parameterless constructor path; does nothing while ObrowseView is null.
		/// </summary>
		public void InitFormBrowse()
		{
			if (this.ObrowseView != null)
				this.InitFormBrowse(ref this.frmBrw, this.BrowseFields, this.ObrowseView.Table);
		}

		/// <summary>
		/// Sets the window language from the current culture so bound values format in that
		/// culture, builds the layout from the spec and the optional table, and routes the window's
		/// KeyUp to GrdBrowse_KeyUp.
		/// </summary>
		private void InitFormBrowse(ref FrmBrowse oForm, string strBrowse, DataTable dt = null)
		{
			oForm.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
			// Tao DataGrid
			FieldLayout flayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt);

			oForm.GrdBrowse.FieldLayouts.Add(flayout);

			oForm.KeyUp += new KeyEventHandler(this.GrdBrowse_KeyUp);
		}

		/// <summary>
		/// Called after the data changes, to rebuild the sum list and re-sync Edit and Detail with
		/// the new row count.
		/// </summary>
		public void UpdateSumaryFields()
		{
			SysFunc.CreateSumFieldList(StartupBase.SysObj, this.frmBrw.GrdBrowse, this.BrowseFields);
			this.btnEdit.IsEnabled = (this.F3 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;

			this.btnDetail.IsEnabled = (this.F5 != null && this.frmBrw.GrdBrowse.Records.Count > 0) ? true : false;
		}

		/// <summary>
		/// When KeyUp_All has a subscriber it gets every key and the per-key events below are
		/// skipped; on that path only KeyDownMe is cleared. Otherwise the released key raises its
		/// event, with F3 needing KeyDownMe and F5, F6, F10 and F12 needing no Ctrl press.
		/// </summary>
		private void GrdBrowse_KeyUp(object sender, KeyEventArgs e)
		{
			if (this.KeyUp_All != null)
			{
				this.KeyUp_All(this, e);
				this.KeyDownMe = false;
				return;
			}
			switch (e.Key)
			{
				case Key.Escape:
					if (this.Esc != null)
					{
						EventArgs re = new EventArgs();
						this.Esc(this, re);
					}
					break;
				case Key.F1:
					if (this.F1 != null)
					{
						EventArgs re = new EventArgs();
						this.F1(this, re);
					}
					break;
				case Key.F2:
					if (this.F2 != null)
					{
						EventArgs re = new EventArgs();
						this.F2(this, re);
					}
					break;
				case Key.F3:
					// Marked handled so the release does not also reach other handlers after the
					// edit opens.
					if (this.F3 != null && this.KeyDownMe)
					{
						e.Handled = true;
						EventArgs re = new EventArgs();
						this.F3(this, re);
					}
					break;
				case Key.F4:
					if (this.F4 != null)
					{
						EventArgs re = new EventArgs();
						this.F4(this, re);
					}
					break;
				case Key.F5:
					if (this.F5 != null && !this.IsCtrlKey)
					{
						EventArgs re = new EventArgs();
						this.F5(this, re);
					}
					break;
				case Key.F6:
					if (this.F6 != null && !this.IsCtrlKey)
					{
						EventArgs re = new EventArgs();
						this.F6(this, re);
					}
					break;
				case Key.F7:
					if (this.F7 != null)
					{
						e.Handled = true;
						EventArgs re = new EventArgs();
						this.F7(this, re);
					}
					break;
				case Key.F8:
					if (this.F8 != null)
					{
						EventArgs re = new EventArgs();
						this.F8(this, re);
					}
					break;
				case Key.F9:
					if (this.F9 != null)
					{
						EventArgs re = new EventArgs();
						this.F9(this, re);
					}
					break;
				case Key.F10:
					if (this.F10 != null && !this.IsCtrlKey)
					{
						EventArgs re = new EventArgs();
						this.F10(this, re);
					}
					break;
				case Key.F11:
					if (this.F11 != null)
					{
						EventArgs re = new EventArgs();
						this.F11(this, re);
					}
					break;
				case Key.F12:
					if (this.F12 != null && !this.IsCtrlKey)
					{
						EventArgs re = new EventArgs();
						this.F12(this, re);
					}
					break;
			}
			// Both flags are reset after every dispatch so the next key starts clean.
			this.IsCtrlKey = false;
			this.KeyDownMe = false;
		}

		/// <summary>
		/// Asks Call.Method for ExportPermission on the current menu; any non-null answer cancels
		/// the export before any dialog appears.
		/// </summary>
		private void ExportToExcel()
		{
			object objCheck = Call.Method("WELTALOR.WELTALOR", "ExportPermission", null, new object[] { StartupBase.Menu_Id });
			if (objCheck != null)
			{
				return;
			}
			var saveFileDialog = new SaveFileDialog();
			// Remove dấu trong tiêu đề form
			saveFileDialog.FileName = SysFunc.Cat_Dau(this.frmBrw.Title.Trim()).Replace(':', '_').Replace('/', '_');
			saveFileDialog.FileName = saveFileDialog.FileName.Replace('"', '_').Replace(".", "_");
			saveFileDialog.FileName = saveFileDialog.FileName + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
			// xuất .xlsx nếu số record lớn hơn 65536 hoặc số cột trong table vượt quá 256

			if ((this.frmBrw.oBrowse.DataSource as DataView) != null && ((this.frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (this.frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256))
			{
				saveFileDialog.Filter = "Excel 2007|*.xlsx";
			}
			else
			{
				saveFileDialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
			}

			saveFileDialog.Title = "Save a file";

			if (!saveFileDialog.ValidateNames)
				saveFileDialog.FileName = "";

			bool? showDialog = saveFileDialog.ShowDialog();
			// Continues only when the user confirmed the dialog with a name.
			if (showDialog.GetValueOrDefault() && showDialog.HasValue)
			{
				if (!string.IsNullOrEmpty(saveFileDialog.FileName))
				{
					var ex = new GridViewExporter();
					ex.Export(this.frmBrw.oBrowse, saveFileDialog.FileName, /*judmentdate*/false, StartupBase.SysObj);
				}
			}

			// Resets the working directory, which the file dialog can change, then restores the
			// grid's focus and active cell.
			Directory.SetCurrentDirectory(SysFunc.AppPath);
			this.SetActiveRecord();
		}

		/// <summary>
		/// Adds one live summary per field using the given calculator and format.
		/// </summary>
		public void AddTotalSummary(string[] fieldNames, string stringFormat, SummaryCalculator kindSum)
		{
			for (int i = 0; i < fieldNames.Length; i++)
				this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition { SourceFieldName = fieldNames[i], StringFormat = stringFormat, Calculator = kindSum });
		}

		/// <summary>
		/// Computes each value itself over the rows the bound view exposes and adds it as fixed
		/// text through ValueSummaryCalculator. filter has one entry per field or a single entry
		/// shared by all; any other length adds nothing.
		/// </summary>
		public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
		{
			// nếu source là null
			if (this.DataGrid.DataSource == null && this.ObrowseView == null) return;

			// để bằng filter để trường hợp nếu là 1 filter thì tính cho tất cả fields
			if (fieldNames.Length != filter.Length && filter.Length != 1) return;

			var dv = this.DataGrid.DataSource as DataView;
			if (dv == null) dv = this.ObrowseView;

			// ToTable copies only the rows visible through the view, so the view's own row filter
			// applies on top of each summary filter.
			var table = dv.ToTable();
			var fieldName = string.Empty;

			for (int i = 0; i < fieldNames.Length; i++)
			{
				fieldName = fieldNames[i];
				var tempFil = string.Empty;
				// trường hợp filter.Length = 1 thì tính cho tất cả fields đó
				if (filter.Length == 1)
					tempFil = filter[0];
				else
					tempFil = filter[i];

				var newStringFormat = string.Empty;
				// Trường hợp đặt hàm tính kiểu summary từ bên ngoài
				switch (kindSum.Name)
				{
					case "Sum":
						var sum = table.Compute("Sum(" + fieldName + ")", tempFil);
						// With no matching rows the aggregates return DBNull, which is shown as 0.
						if (sum == System.DBNull.Value) sum = 0;
						newStringFormat = Convert.ToDouble(sum).ToString(stringFormat);
						break;
					case "Average":
						var avg = table.Compute("Avg(" + fieldName + ")", tempFil);
						if (avg == System.DBNull.Value) avg = 0;
						newStringFormat = Convert.ToDouble(avg).ToString(stringFormat);
						break;
					case "Count":
						var compuCount = table.Compute("Count(" + fieldName + ")", tempFil);
						if (compuCount == System.DBNull.Value) compuCount = 0;
						newStringFormat = Convert.ToDouble(compuCount).ToString(stringFormat);
						break;
					case "Maximum":
						var compuMax = table.Compute("Max(" + fieldName + ")", tempFil);
						if (compuMax == System.DBNull.Value) compuMax = 0;
						newStringFormat = Convert.ToDouble(compuMax).ToString(stringFormat);
						break;
					case "Minimum":
						var compuMin = table.Compute("Min(" + fieldName + ")", tempFil);
						if (compuMin == System.DBNull.Value) compuMin = 0;
						newStringFormat = Convert.ToDouble(compuMin).ToString(stringFormat);
						break;
				}

				this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition { SourceFieldName = fieldName, StringFormat = newStringFormat, Calculator = new ValueSummaryCalculator() });
			}
		}

		/// <summary>
		/// Shows given literal values as summaries. value has one entry per field or a single
		/// shared entry; any other length adds nothing.
		/// </summary>
		public void AddValueSummary(string[] fieldNames, string[] value)
		{
			if (fieldNames.Length == value.Length || value.Length == 1)
			{
				for (int i = 0; i < fieldNames.Length; i++)
				{
					var val = string.Empty;
					if (value.Length == 1)
						val = value[0];
					else
						val = value[i];

					var bindExpr = string.Empty;
					var listValObj = this.frmBrw.oBrowse.FieldLayouts[0].Fields.Where(p => p.Name == fieldNames[i]).Select(p => p.Tag).ToList();
					decimal result = 0;
					// A non-null Tag on the field is used as a composite format for the value
					// parsed as a decimal: Tag "{0:N0}" and "1234" give "1,234" under an English
					// culture. With no Tag, or a value that does not parse, the raw string is
					// shown.
					this.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new ExSummaryDefinition { SourceFieldName = fieldNames[i], StringFormat = listValObj.Count == 0 ? val : listValObj[0] == null ? val : (decimal.TryParse(val, out result) ? string.Format(listValObj[0].ToString(), result) : val), Calculator = new ValueSummaryCalculator() });
				}
			}
		}
	}
}

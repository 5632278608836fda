/*
 * Wraps a browse window that shows a DataView in a data grid, and exposes keyboard shortcuts and
 * toolbar actions as custom events. The constructor builds the first field layout through
 * InitFormBrowse and then turns the view's Sort string into grid sort descriptions. The data is
 * bound only when the window's Loaded event fires. That handler also disables or hides toolbar
 * buttons whose events have no subscriber, attaches the input handlers and raises
 * FormBrowse_Loaded. Events therefore need subscribers before the window loads for their buttons
 * to stay enabled. The summary methods add summary definitions to the first field layout, either
 * left to the grid to calculate or filled with values computed beforehand through
 * DataTable.Compute.
 */
using System; 
using System.Collections.Generic; 
using System.ComponentModel; 
using System.Data; 
using System.Data.SqlClient; 
using System.Drawing; 
using System.Linq; 
using System.Runtime.Remoting.Contexts; 
using System.Runtime.Remoting.Messaging; 
using System.Threading; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Documents; 
using System.Windows.Input; 
using System.Windows.Interop; 
using System.Windows.Media.Animation; 
using Infragistics.Documents.Excel; 
using Infragistics.Windows.Controls; 
using Infragistics.Windows.DataPresenter; 
using Infragistics.Windows.DataPresenter.Events; 
using Infragistics.Windows.Editors; 
using JalroTra; 
using LordeVik; 
using SmDefine; 

using SmErrorLib; 
using static SmReport.Report; 
using LorlaNor.SM.SMFormBrowseHDDT; 

namespace LorlaNor.SM.FormBrowseHDDT
{     
		public class FormBrowseHDDT
		{
		/// <summary>
		/// Main view; it is bound to the grid in frmBrw_Loaded, and its Sort string sets the grid's
		/// initial sort in the constructor.
		/// </summary>
		public DataView ObrowseView;
		public DataView ObrowseViewCt;
		/// <summary>
		/// Semicolon-separated list of column names that RecordActivated reads from the active row.
		/// </summary>
		public string sRelationKey;

		/// <summary>
		/// Returns null when there is no active record or when the active record is not a
		/// DataRecord, such as a group or summary row, because of the "as" cast.
		/// </summary>
		public DataRecord ActiveRecord
		{ 
			get
			{ 
				return  frmBrw.GrdBrowse.ActiveRecord as DataRecord;
			} 
		}
		public XamDataGrid DataGrid
		{ 
			get
			{ 
				return  frmBrw.GrdBrowse;
			} 
		}
		 /// <summary>
		 /// Backing delegates for the custom events. Each one is null while it has no subscriber,
		 /// and frmBrw_Loaded and frmBrw_PreviewKeyDown test that to decide whether to enable a
		 /// button or dispatch a key.
		 /// </summary>
		 private Form_Loaded  formLoadedHandler;
		 private GridKeyUp_Esc  escHandler;
		 private GridKeyUp_SHIFT_A  shiftAHandler;
		 private GridKeyUp_SHIFT_R  shiftRHandler;
		 private GridKeyUp_SHIFT_C  shiftCHandler;
		 private GridKeyUp_SHIFT_V  shiftVHandler;
		 private GridKeyUp_CTRL_R  ctrlRHandler;
		 private GridKeyUp_F5  f5Handler;
		 private GridKeyUp_All  keyUpAllHandler;
		public delegate void Form_Loaded(object sender, System.EventArgs e);
		
		/// <summary>
		/// The Synchronized accessors make adding and removing handlers lock on this instance, as
		/// with every event below.
		/// </summary>
		public event Form_Loaded FormBrowse_Loaded{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				formLoadedHandler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					formLoadedHandler -= value;
			}
		}
		public delegate void GridKeyUp_Esc(object sender, System.EventArgs e);
		
		public event GridKeyUp_Esc Esc{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				escHandler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					escHandler -= value;
			}
		}
		public delegate void GridKeyUp_SHIFT_A(object sender, System.EventArgs e);
		
		public event GridKeyUp_SHIFT_A SHIFT_A{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				shiftAHandler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					shiftAHandler -= value;
			}
		}
		public delegate void GridKeyUp_SHIFT_R(object sender, System.EventArgs e);
		
		public event GridKeyUp_SHIFT_R SHIFT_R{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				shiftRHandler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					shiftRHandler -= value;
			}
		}
		public delegate void GridKeyUp_SHIFT_C(object sender, System.EventArgs e);
		
		public event GridKeyUp_SHIFT_C SHIFT_C{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				shiftCHandler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					shiftCHandler -= value;
			}
		}
		public delegate void GridKeyUp_SHIFT_V(object sender, System.EventArgs e);
		
		public event GridKeyUp_SHIFT_V SHIFT_V{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				shiftVHandler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					shiftVHandler -= value;
			}
		}
		public delegate void GridKeyUp_CTRL_R(object sender, System.EventArgs e);
		
		public event GridKeyUp_CTRL_R CTRL_R{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				ctrlRHandler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					ctrlRHandler -= value;
			}
		}
		public delegate void GridKeyUp_F5(object sender, System.EventArgs e);
		
		public event GridKeyUp_F5 F5{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				f5Handler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					f5Handler -= value;
			}
		}

		 public delegate void GridKeyUp_All(object sender, System.EventArgs e);
		
		public event GridKeyUp_All KeyUp_All{ 
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				keyUpAllHandler += value; 
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
					keyUpAllHandler -= value;
			}
		}



		/// <summary>
		/// Created when the field is initialized, so it already exists when the constructor passes
		/// it to InitFormBrowse.
		/// </summary>
		public LorlaNor.SM.SMFormBrowseHDDT.FrmBrowseHDDT frmBrw = new  LorlaNor.SM.SMFormBrowseHDDT.FrmBrowseHDDT();
		 private bool visibleMaNt0;
		 private string fields;
		 private string fieldsCt;
		public bool VisibleMaNt0 {
			get=>visibleMaNt0; 
			set=> visibleMaNt0=value;
		}
		/// <summary>
		/// _fields and BrowseFields read and write the same backing field; the value serves as the
		/// column list for both the layout and the summary fields.
		/// </summary>
		public string _fields
		   {
				 get=>fields; 
				 set=> fields=value;
		   }
		public string BrowseFields{ 
		 get{ 
		   return _fields; 
		}
			set{ 
			  _fields = value; 
		   }
		}
		public string _fieldsCt
		{
			 get=>fieldsCt; 
			 set=> fieldsCt=value;
		}
		public string BrowseFieldsCt{ 
		 get{ 
		   return _fieldsCt; 
		}
			set{ 
			  _fieldsCt = value; 
		   }
		}

		/// <summary>
		/// When non-empty, appended with "and" to the key filter built in
		/// GrdBrowse_RecordActivated.
		/// </summary>
		public string constCtFilter = "";
		public FormBrowseHDDT(SysLib.SysObject SysObj,DataView dv, DataView dvCt , string strBrowse, string strBrowseCt, string sFieldKey)
		{
		  VisibleMaNt0 = false;
		  ObrowseView = dv;
		  ObrowseViewCt = dvCt;
		  sRelationKey = sFieldKey;
		  BrowseFields = strBrowse;
		  BrowseFieldsCt = strBrowseCt;

		  // Must run before the next line, because FieldLayouts[0] only exists once InitFormBrowse
		  // has added the layout.
		  InitFormBrowse(ref frmBrw, dv , dvCt, strBrowse, strBrowseCt, sFieldKey);

			FieldLayout fieldlayout = DataGrid.FieldLayouts[0];

		  // Each comma-separated entry is "Name" or "Name Direction". For example, "A DESC, B"
		  // gives A descending, then B ascending. A sort column that the layout does not contain
		  // is added as a hidden field, so the grid can still sort by it.
		  if(!string.IsNullOrEmpty(ObrowseView.Sort))
		  {
			var temp = ObrowseView.Sort;
			var args = temp.Split(',');
			foreach(var _field in args)
			{
					var infoSort = _field.Trim().Split(' ');
					if  (infoSort.Length > 1)
					{
							if(fieldlayout.Fields.Where(p => p.Name == infoSort[0].Trim()).Count() == 0)
								{
								   Field f = new Field(infoSort[0]);
								   f.Visibility = System.Windows.Visibility.Hidden;
								   fieldlayout.Fields.Add(f);
								}

							// Only "desc" or "descending", in any case, means descending; every
							// other second token, such as "ASC", means ascending.
							if(infoSort[1].Trim().ToLower().Equals("desc")||infoSort[1].Trim().ToLower().Equals("descending"))
							{
								fieldlayout.SortedFields.Add(new FieldSortDescription(infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Descending,false));
							}
							else
								fieldlayout.SortedFields.Add(new FieldSortDescription(infoSort[0].Trim(), System.ComponentModel.ListSortDirection.Ascending,false ));				

					}
					else
					{
						if(fieldlayout.Fields.Where(p => p.Name == _field.Trim()).Count() == 0)
							{
							   Field f = new Field(_field.Trim());
							   f.Visibility = System.Windows.Visibility.Hidden;
							   fieldlayout.Fields.Add(f);
							}
						fieldlayout.SortedFields.Add(new FieldSortDescription(_field.Trim(), System.ComponentModel.ListSortDirection.Ascending,false ));				
					}
			}

			// These handlers are attached only when the view has a Sort string. Together they keep
			// a multi-column sort when a header is clicked: Sorting takes a snapshot of the
			// current sort fields, and Sorted rebuilds the list from that snapshot minus the
			// clicked field, then appends the new description. Sorted by A,B, a click on A gives B
			// then A (new direction), and a click on C gives A,B,C.
			FieldSortDescription[] tempSort = null;
			DataGrid.Sorting += (s, e) =>
			{
				tempSort = new FieldSortDescription[fieldlayout.SortedFields.Count];
				fieldlayout.SortedFields.CopyTo(tempSort, 0);
			};
		DataGrid.Sorted += (s, e) =>
		{
			if(tempSort != null)
			{
			fieldlayout.SortedFields.Clear();
				for(int i = 0; i < tempSort.Length; i++)
				{
					if(tempSort[i].FieldName != e.Field.Name)
			         fieldlayout.SortedFields.Add(tempSort[i]);
				}
				if(e.SortDescription != null)
				fieldlayout.SortedFields.Add(e.SortDescription);
			}
		};
		  }
		// Attached whether or not a sort was parsed.
		frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
		frmBrw.GrdBrowse.RecordActivated += GrdBrowse_RecordActivated;
		}
		private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
		{
		try
		{
		    BasicGridView gridBasic = sender as BasicGridView;

			if(gridBasic.ActiveRecord != null)
			{
				if(gridBasic.ActiveRecord.Index >= 0 && gridBasic.ActiveRecord.RecordType == RecordType.DataRecord)
				{
				   string strFilter = " 1=1 ";
				   foreach(string ss in this.sRelationKey.Split(';'))
				   {
					  if((gridBasic.ActiveRecord as DataRecord).DataItem == null)
					  {
						  continue;
					  }
					  strFilter+=string.Format(" AND {0} = '{1}'",ss,((gridBasic.ActiveRecord as DataRecord).DataItem as DataRowView)[ss].ToString());
				   }
				   if(constCtFilter.Length> 0 ) strFilter = strFilter + " and " + constCtFilter;
				}
			}
		}
		catch(Exception ex)
		{
			ErrorLog.CatchMessage(ex);
		}

	}
		/// <summary>
		/// Each toolbar button is found by name and disabled when its event has no subscriber;
		/// btnView is also collapsed. The check runs only here, so a subscription added later does
		/// not re-enable a button.
		/// </summary>
		private void frmBrw_Loaded(object sender, RoutedEventArgs e)
		{
			Button btnReleased = frmBrw.ToolBar.FindName("btnReleased") as Button;
			if(btnReleased != null ) if (shiftRHandler == null) btnReleased.IsEnabled = false;
			Button btnAdjusted = frmBrw.ToolBar.FindName("btnAdjusted") as Button;
			if(btnAdjusted != null) if(shiftAHandler == null) btnAdjusted.IsEnabled= false ;
			Button btnCancelling = frmBrw.ToolBar.FindName("btnCancelling") as Button;
			if(btnCancelling != null) if(shiftCHandler == null) btnCancelling.IsEnabled = false ;
			if(ctrlRHandler == null)
			{
			Button btnRefresh = frmBrw.ToolBar.FindName("btnRefresh") as Button;
			btnRefresh.IsEnabled = false;
			}
			Button btnView = frmBrw.ToolBar.FindName("btnView") as Button;
			if(btnView != null ) if (shiftVHandler == null) { btnView.IsEnabled = false; btnView.Visibility = System.Windows.Visibility.Collapsed;}
			// Binding happens here rather than in the constructor, so the record count below
			// reflects the view.
			this.DataGrid.DataSource = this.ObrowseView;
			if(DataGrid.Records.Count>0)
			{
			// Queued at Background priority so that SetActiveRecord runs after the grid has
			// produced its records. An empty grid only receives focus.
			System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(SetActiveRecord));
			}else DataGrid.Focus();
			frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
			frmBrw.GrdBrowse.MouseDoubleClick += GrdBrowse_MouseDoubleClick;
			frmBrw.oBrowse.PreviewMouseLeftButtonUp += oBrowse_PreviewMouseLeftButtonUp;
			frmBrw.UpdateLayout();
			// Raised after binding and the layout update, so subscribers see a populated grid.
			// They receive the original sender but a new RoutedEventArgs.
			if(formLoadedHandler!=null)
			{
			
				System.Windows.RoutedEventArgs  eParam = new System.Windows.RoutedEventArgs();
				formLoadedHandler(sender, eParam);
			}

			// Fixing defaults to the near side, and switches to the far side as soon as one field
			// in the first layout already shows its fixed button.
			frmBrw.GrdBrowse.FieldLayoutSettings.AllowFieldMoving = Infragistics.Windows.DataPresenter.AllowFieldMoving.WithinLogicalRow;
			frmBrw.GrdBrowse.FieldSettings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Near;
			for(int i=0; i<frmBrw.GrdBrowse.FieldLayouts[0].Fields.Count; i++)
			{
				if(frmBrw.GrdBrowse.FieldLayouts[0].Fields[i].FixedButtonVisibility == System.Windows.Visibility.Visible)
				{
					frmBrw.GrdBrowse.FieldSettings.AllowFixing = Infragistics.Windows.DataPresenter.AllowFieldFixing.Far;
					break;					
				}
			}
			// The summary field list is built from BrowseFields once the grid is bound;
			// UpdateSumaryFields repeats this call.
			SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse , this.BrowseFields);

			// ChangeLanguage is deferred to Background priority, after the load work above.
			frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
			{
				frmBrw.ChangeLanguage();
			}));
		}

		/// <summary>
		/// A single click drills down only when DrillDownType is "1"; GrdBrowse_MouseDoubleClick
		/// covers every other type, so only one of the two handlers acts for a given setting.
		/// Repeat clicks are ignored here. Errors are logged.
		/// </summary>
		private void oBrowse_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (e.ClickCount >1) return;
				if (BrowseHelper.DrillDownType != "1") return;
				if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
				BrowseHelper.DrillDown(frmBrw.oBrowse);
			
			}
			catch(Exception ex)
            {
				ErrorLog.CatchMessage(ex);
            }
        }
		/// <summary>
		/// Rebuilds the summary list from the current BrowseFields, for use after that value or the
		/// grid has changed.
		/// </summary>
		public void UpdateSumaryFields()
		{
		SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, frmBrw.GrdBrowse , this.BrowseFields);
		}
		private void GrdBrowse_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (BrowseHelper.DrillDownType == "1") return;
			if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
			BrowseHelper.DrillDown(frmBrw.oBrowse);
		
		}
		/// <summary>
		/// Focuses the grid, activates the first record if none is active, then puts the active
		/// cell on that record's first cell. If the first record is not a DataRecord, the cast
		/// yields null and the exception is logged through ErrorLog.
		/// </summary>
		public void SetActiveRecord()
		 {
		 try
		 {
			frmBrw.GrdBrowse.Focus();
			if(frmBrw.GrdBrowse.ActiveRecord == null)
			frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord = frmBrw.GrdBrowse.Records[0] as DataRecord;
			frmBrw.GrdBrowse.Records.DataPresenter.ActiveCell = ((frmBrw.GrdBrowse.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0]); 
		 }
		 catch(Exception ex)
		 {
			ErrorLog.CatchMessage(ex);
		 }
		}

		/// <summary>
		/// Has an empty body, so calling it does nothing.
		/// </summary>
		public void SetActiveRecordCt()
		{

		}

		/// <summary>
		/// Each shortcut is tested on its own. For Shift+A, Shift+R, F5, Shift+C and Shift+V, the
		/// matching event is raised with this wrapper as sender, and the key is marked handled only
		/// when a subscriber exists; otherwise it goes on to the grid. Either Shift key counts.
		/// </summary>
		private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			EventArgs ef;
			if(e.Key == System.Windows.Input.Key.A && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
			{
				if(shiftAHandler != null)
				{
					 ef = new EventArgs();
					shiftAHandler(this, ef);
					e.Handled = true;
				}
			}			
			if(e.Key == System.Windows.Input.Key.R && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
			{
				if(shiftRHandler != null)
				{
					 ef = new EventArgs();
					shiftRHandler(this, ef);
					e.Handled = true;
				}
			}

			if(e.Key == System.Windows.Input.Key.F5)
			{
				if(f5Handler != null)
				{
					 ef = new EventArgs();
					f5Handler(this, ef);
					e.Handled = true;
				}
			}

			if(e.Key == System.Windows.Input.Key.C && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
			{
				if(shiftCHandler != null)
				{ 
					 ef = new EventArgs();
					shiftCHandler(this, ef);
					e.Handled = true;
				} 
			}
			if(e.Key == System.Windows.Input.Key.V && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
			{
				if(shiftVHandler != null)
				{
					ef = new EventArgs();
					shiftVHandler(this, ef);
					e.Handled = true;
				}
			}

			// Ctrl+S starts the export without marking the key as handled.
			if(e.Key== System.Windows.Input.Key.S && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				ExportToExcel();
			}

			// Ctrl+R does nothing when it has no subscriber. Otherwise the handler runs first,
			// then the grid's sort descriptions are cleared, the first record is reactivated once
			// layout work is done, and a report properties update is queued.
			if(e.Key == System.Windows.Input.Key.R && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				EventArgs ee = new EventArgs();
				if(ctrlRHandler == null) return;
				ctrlRHandler(this,ee);
				DataGrid.FieldLayouts[0].SortedFields.Clear();
				if(DataGrid.Records.Count>0)
				{
				System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(SetActiveRecord));
				}
				System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
					(Action)(() =>	SmReport.Report.Properties.Update()),
					System.Windows.Threading.DispatcherPriority.Background);
			}
		}


		/// <summary>
		/// BrowseHelper.ShowBrowse is called before the window is shown, in both the modal and the
		/// modeless form.
		/// </summary>
		public void ShowDialog()
		{
			BrowseHelper.ShowBrowse(frmBrw);
			frmBrw.ShowDialog();
		}
		public void Show()
		{
			BrowseHelper.ShowBrowse(frmBrw);
			frmBrw.Show();
		}
		/// <summary>
		/// Sets the window language from the current thread culture and builds the grid layout from
		/// strBrowse against the view's underlying table. The window is placed at the top-left of
		/// the screen.
		/// </summary>
		private void InitFormBrowse(ref FrmBrowseHDDT oForm , DataView dt , DataView dtCt, string strBrowse, string strBrowseCt, string sFieldsKey)
		{
		oForm.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
		FieldLayout fieldlayout = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oForm.GrdBrowse, strBrowse, dt.Table);		
		oForm.GrdBrowse.FieldLayouts.Add(fieldlayout);
		oForm.Left = 0;
		oForm.Top = 0;
		}
		private void ExportToExcel()
		{
			// Any non-null result from the permission call ends the export before the dialog
			// opens.
			object objExpOk = Call.Method("WELTALOR.WELTALOR","ExportPermission", null, new object[] { JalroTra.StartupBase.Menu_Id });
			if (objExpOk != null) return;

			Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
			// The default file name is the window title after Cat_Dau, with ':', '/', '"' and '.'
			// turned into '_', plus today's date in the culture's short date pattern, with '/'
			// turned into '-'.
			var fn = SysFunc.Cat_Dau(this.frmBrw.Title.Trim()).Replace(':','_').Replace('/', '_');
			fn = fn.Replace('"','_').Replace(".", "_");
			fn += " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")";
			dialog.FileName = fn;
			// The .xls format holds at most 65536 rows and 256 columns, so larger views are
			// offered only .xlsx.
			if((frmBrw.oBrowse.DataSource as DataView).Count > 65536 || (frmBrw.oBrowse.DataSource as DataView).Table.Columns.Count > 256)
				dialog.Filter = "Excel 2007|*.xlsx";
			else 	dialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
			dialog.Title = "Save a file";
			if(!dialog.ValidateNames)
			{
				dialog.FileName = "";
			}
			// The export runs only when the user confirms and a file name is set; it works from
			// the grid, not from the view.
			if (dialog.ShowDialog()==true)
			{
				if (!string.IsNullOrEmpty(dialog.FileName))
				{
					GridViewExporter Exporter = new GridViewExporter();
					Exporter.Export(frmBrw.oBrowse, dialog.FileName, false ,JalroTra.StartupBase.SysObj );
				}
			}
		}
		/// <summary>
		/// The grid calculates each summary with the given calculator, using the same format string
		/// for every field.
		/// </summary>
		public void AddTotalSummary(string[] fieldNames, string stringFormat,SummaryCalculator kindSum)
		{	
				for(int i=0; i<fieldNames.Length; i++)
					frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition { SourceFieldName = fieldNames[i], StringFormat = stringFormat, Calculator = kindSum });								
		}
		/// <summary>
		/// Adds summaries whose text is computed here. The filter array must give one filter per
		/// field or a single filter shared by all fields; otherwise, or when nothing is bound,
		/// nothing is added. For example, fields {X,Y} with filter {"Z &gt; 0"} both use "Z &gt;
		/// 0". Each Compute call runs on a DataTable copy of the bound view, so it sees only the
		/// rows that pass the view's own filter.
		/// </summary>
		public void AddTotalSummary(string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum)
		{	
			if(DataGrid.DataSource != null && (fieldNames.Length == filter.Length || filter.Length == 1))
			{
				DataView dt = DataGrid.DataSource as DataView;

				for(int i=0; i<fieldNames.Length; i++)
				{
					string strFilter = string.Empty;
					if(filter.Length == 1) strFilter = filter[0];
					else strFilter = filter[i];
					string stringSum = string.Empty;
					// A calculator name not listed below leaves stringSum empty, and the summary
					// is still added.
					switch(kindSum.Name)
					{
						case "Sum":
								stringSum = FormatComputed(dt.ToTable().Compute("Sum(" + fieldNames[i] + ")", strFilter), stringFormat);
								break; 
						case "Average":
								stringSum = FormatComputed(dt.ToTable().Compute("Avg(" + fieldNames[i] + ")", strFilter), stringFormat);
								break;
						case "Count":
								// Count never yields DBNull, so it is converted directly, without
								// FormatComputed.
								stringSum = Convert.ToDouble(dt.ToTable().Compute("Count(" + fieldNames[i] + ")", strFilter)).ToString(stringFormat);
								break;
						case "Maximum":
								stringSum = FormatComputed(dt.ToTable().Compute("Max(" + fieldNames[i] + ")", strFilter), stringFormat);
								break;
						case "Minimum":
								 stringSum = FormatComputed(dt.ToTable().Compute("Min(" + fieldNames[i] + ")", strFilter), stringFormat);
								break;
					}

					// The computed text goes into StringFormat with a ValueSummaryCalculator, so
					// the grid displays the precomputed value.
					frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition{SourceFieldName = fieldNames[i], StringFormat = stringSum, Calculator = new ValueSummaryCalculator() });
				}	
			}
		}

		/// <summary>
		/// Treats null and DBNull as 0. Sum over no matching rows returns DBNull, so with the
		/// format "N2" it shows 0 formatted, for example "0.00" under a culture that uses a dot.
		/// </summary>
		private static string FormatComputed(object value, string stringFormat)
		{
			return (value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value)).ToString(stringFormat);
		}

		/// <summary>
		/// Same pairing rule as the filters above: one value per field or one value for all.
		/// Mismatched lengths add nothing. Each value is placed as the summary's StringFormat text.
		/// </summary>
		public void AddValueSummary(string[] fieldNames, string[] value)
		{
			if(fieldNames.Length == value.Length || value.Length == 1)
			{
				for(int i=0; i<fieldNames.Length; i++)
				{		
					string strValue = string.Empty;
					if(value.Length == 1) strValue = value[0];		
					else strValue = value[i];
					frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition{SourceFieldName = fieldNames[i], StringFormat = strValue, Calculator = new ValueSummaryCalculator() });
				}
			}
		}
}
}

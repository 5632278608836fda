/*
 * Runs a report browse. Run loads the menu's command row and shows the filter dialog, whose OK
 * calls QueryData. QueryData runs two stored procedures, adds one header row per distinct loai and
 * sort pair, and on the first call opens the browse window. Later calls rebind the same grid. A
 * row acts only when its tag is "1": a single click on its nhac_viec cell or the View button opens
 * either a voucher drilldown or another module.
 */
using System;
using System.Windows;
using DalnoLio;
using LorlaNor.SM.FormBrowse;
using System.Data;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using SmReport4;
using SmErrorLib;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using SmcbnvLib;
using ToolBarButton = JalroTra.ToolBarButton;
using System.Data.SqlClient;

namespace Smbknv
{
	internal class StartUp : StartupBase
	{
		/// <summary>
		/// Shared static state set by Run and QueryData; every handler below assumes these are
		/// already assigned.
		/// </summary>
		static FormBrowse oBrowse;
		static DataRow CommandInfo;
	
		static FrmLoc _frmLoc;


		public override void Run()
		{
			Namespace = "Smbknv";
			
			try
			{
				// If the menu id has no command row, Run returns without calling Environment.Exit.
				CommandInfo = LorlaNor.SysFunc.GetCommandInfo(Menu_Id);
				if (CommandInfo == null)
					return;

				_frmLoc = new FrmLoc();
				_frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
				// Blocks until the dialog closes. On the first OK, QueryData exits the process
				// itself, so the Exit below runs only when the dialog closes without that path or
				// when an error was caught.
				_frmLoc.ShowDialog();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}

			System.Environment.Exit(0);
		}

		/// <summary>
		/// Handles clicks that bubble up from the browse toolbar; only btnEdit is acted on, and it
		/// is marked handled.
		/// </summary>
		static void ToolBarButton_Click(object sender, RoutedEventArgs e)
		{
			Button curObj = e.OriginalSource as Button;
			try
			{
				switch (curObj.Name)
				{
					case "btnEdit":
						e.Handled = true;
						OnShowMenu(false);
						break;

				}
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}

		/// <summary>
		/// Stops quietly when there is no active row, no DataRowView, or tag is not "1", so header
		/// rows added with tag 0 never act. A loai of "CT" drills into the voucher; any other value
		/// opens the row's menu.
		/// </summary>
		static void OnShowMenu(bool isdrilldown)
		{
			var activeRec = oBrowse.ActiveRecord;
			if (activeRec == null) 
				return;

			var row = activeRec.DataItem as DataRowView;
			if (row == null) 
				return;

			if (row["tag"].ToString().Trim() != "1")
				return;

			if (row["loai"].ToString().Trim() != "CT")
				CallMenu(row);
			else
				Chungtu.Drilldown(row.Row);
			
		}

		/// <summary>
		/// Each missing step stops silently: empty menu_id, no view permission, no command row, or
		/// empty procedure. The module receives the menu id and the row's stt_rec.
		/// </summary>
		internal static void CallMenu(DataRowView row)
		{
			string menuid = row["menu_id"].ToString().Trim();
			if (menuid == "")
				return;

			if (!LorlaNor.SysFunc.CheckPermission(ActionTask.View, menuid))
				return;

			DataRow commandInfo = LorlaNor.SysFunc.GetCommandInfo(menuid);
			if (commandInfo == null)
				return;

			string procedure = commandInfo["procedure"].ToString().Trim();
			if (procedure == "")
				return;

			string[] parameters = new string[] { menuid, row["stt_rec"].ToString() };
			CallMenu(procedure, parameters, Sys.Data.ToBool(commandInfo["x86"]));
		}

		internal static void CallMenu(string procedure, string[] parameters, bool x86)
		{
			if (procedure == "")
				return;

			// The x86 flag on the command row picks which assembly name is passed to CallModule.
			string assemblyName = "ZalnoVel";
			if (x86)
				assemblyName = "ZalnoVel86";

			LorlaNor.SysFunc.CallModule(procedure, parameters, Sys.Env.AppPath, assemblyName);
		}
		
		public static void QueryData(bool isFirstLoad)
		{
			try
			{
				SqlCommand cmd = new SqlCommand();
				// Two batched statements; the code reads only the first table of the resulting
				// DataSet.
				cmd.CommandText = "EXEC Smtlcbnv_PrepareNotify @Ma_dvcs, @User_name;Exec Smbknv @Ngay_bc, @Ma_dvcs, @User_name";
				cmd.Parameters.Add("@Ngay_bc", SqlDbType.DateTime).Value = _frmLoc.txtNgay_bc.Value;
				cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _frmLoc.txtMa_dvcs.Text.Trim();
				cmd.Parameters.Add("@User_name", SqlDbType.VarChar).Value = Sys.User.M_User_Name;

				DataSet ds = Sql.ExcuteReader(cmd);
				DataTable dt = ds.Tables[0];
				// Header rows carry tag 0, so they sort ahead of tag 1 rows that share the same
				// sort value.
				dt.DefaultView.Sort = "sort,tag,stt";
				// The anonymous type compares by value, so rows (A,1), (A,1), (B,2) yield two
				// header rows.
				var reslt = dt.Rows.Cast<DataRow>().Select(x => new { Loai = x["loai"].ToString(), Sort = x["sort"].ToString() })
					.Distinct().ToArray();

				foreach (var item in reslt)
				{
					var newrow = dt.NewRow();
					newrow["loai"] = item.Loai;
					newrow["sort"] = item.Sort;
					newrow["tag"] = 0;
					newrow["nhac_viec"] = Notify.GetGroupHeader(item.Loai);

					dt.Rows.Add(newrow);
				}

				// First load builds the browse window, blocks in ShowDialog, then ends the process
				// when it closes; later loads only swap the grid's data source.
				if (isFirstLoad)
				{
					// The layout column depends on the language: VBrowse1 for Vietnamese, EBrowse1
					// otherwise.
					string layout = CommandInfo[StartupBase.IsVie ? "VBrowse1" : "EBrowse1"].ToString(); ;
					oBrowse = new FormBrowse(dt.DefaultView, layout);
					oBrowse.AllowModifyVoucher = false;
					oBrowse.CTRL_R += oBrowse_CTRL_R;
					oBrowse.CTRL_L += oBrowse_CTRL_L;
					oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
					oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

					oBrowse.frmBrw.ToolBar.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
					oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);

					oBrowse.DataGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonDown);

					InitToolbar();
					oBrowse.frmBrw.LanguageID = "SmbknvBrw";
					oBrowse.ShowDialog();
					System.Environment.Exit(0);
				}
				else
				{
					oBrowse.DataGrid.DataSource = dt.DefaultView;
				}
				
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// Collapses three stock report buttons and inserts a View button at index 2. That button
		/// is enabled only if the view had rows when it was built.
		/// </summary>
		static void InitToolbar()
		{
			var tbReport = (ToolBar)oBrowse.frmBrw.ToolBar.FindName("tbReport");
			if (tbReport == null) return;

			foreach (Button button in tbReport.Items)
			{
				switch (button.Name)
				{
					case "btnDetail":
					case "btnOption":
					case "btnEdit":
						button.Visibility = Visibility.Collapsed;
						break;
					default:
						break;
				}
			}

			// thêm nút
			ToolBarButton btnSua = new ToolBarButton()
			{
				Text = "Xem",
				Text2 = "View",
				Name = "btnSua1",
				ToolTip = "F3",
				ImagePath = @"Images\Edit.png",
				BorderBrush = null,
				IsEnabled = oBrowse.ObrowseView.Count > 0
			};

			btnSua.Click += new RoutedEventHandler(btnSua_Click);
			tbReport.Items.Insert(2, btnSua);
		}

		static void btnSua_Click(object sender, RoutedEventArgs e)
		{
			OnShowMenu(false);
		}

		#region DataGrid LinkEvent

		/// <summary>
		/// Double clicks are ignored, and any error during drilldown is swallowed.
		/// </summary>
		static void GrdBrowse_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				if (e.ClickCount > 1)
					return;

				DrillDown(sender as XamDataGrid);

			}
			catch (Exception)
			{
				// Do nothing
			}
		}

		/// <summary>
		/// Expects the first field layout to contain a nhac_viec field.
		/// </summary>
		static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
		{
			var grid = sender as XamDataGrid;
			grid.FieldLayouts[0].Fields["nhac_viec"].Settings.EditorStyle = LinkCellStyle;
		}

		/// <summary>
		/// Builds a new style on each read: read-only text in a fixed colour. Rows whose tag is "1"
		/// get blue underlined text and a hand cursor, matching the rows OnShowMenu acts on.
		/// </summary>
		public static Style LinkCellStyle
		{
			get
			{
				ControlTemplate template = new ControlTemplate(typeof(XamTextEditor));

				FrameworkElementFactory textblock = new FrameworkElementFactory(typeof(TextBlock));
				textblock.SetBinding(TextBlock.TextProperty, new DalnoLio.BindingEx("Value") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
				template.VisualTree = textblock;

				Style returnStyle = new Style(typeof(XamTextEditor));
				returnStyle.Setters.Add(new Setter(XamTextEditor.IsReadOnlyProperty, true));
				returnStyle.Setters.Add(new Setter(XamTextEditor.TemplateProperty, template));
				returnStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0x00, 0x80, 0x40))));


				DataTrigger tg = new DataTrigger();
				tg.Binding = new System.Windows.Data.Binding
				{
					RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1),
					Path = new PropertyPath("Record.DataItem.tag")
				};

				tg.Value = "1";
				tg.Setters.Add(new Setter { Property = TextBlock.TextDecorationsProperty, Value = TextDecorations.Underline });
				tg.Setters.Add(new Setter { Property = TextBlock.ForegroundProperty, Value = Brushes.Blue });
				tg.Setters.Add(new Setter { Property = FrameworkElement.CursorProperty, Value = Cursors.Hand });

				returnStyle.Triggers.Add(tg);
				return returnStyle;
			}
		}
		
		public static void DrillDown(XamDataGrid browse)
		{
			// Deferred at Background priority so it reads the active cell after the click has been
			// processed. Filter records and cells outside nhac_viec are ignored.
			browse.Dispatcher.BeginInvoke(new Action(() =>
			{

				Cell cell = browse.ActiveCell;
				if (cell == null)
					return;

				DataRecord record = cell.Record;

				if (record is FilterRecord)
					return;

				DataRowView drv = record.DataItem as DataRowView;
				string fieldName = cell.Field.Name;
				if (fieldName != "nhac_viec")
					return;

				OnShowMenu(true);

			}), System.Windows.Threading.DispatcherPriority.Background);
		}
		#endregion DataGrid LinkEvent

		static void oBrowse_F7(object sender, EventArgs e)
		{
			// Previews the report file named in the command row, using the grid's whole DataSet,
			// including the added header rows.
			ReportManager Report = new ReportManager(CommandInfo["rep_file"].ToString());
			DataView dataView = (oBrowse.DataGrid.DataSource as DataView);
			DataSet ds = dataView.Table.DataSet;
			Report.Preview(ds);
		}

		static void oBrowse_CTRL_R(object sender, EventArgs e)
		{
			// Reruns the query with the filter window's current values and rebinds the existing
			// grid.
			QueryData(false);
		}
		
		static void oBrowse_CTRL_L(object sender, EventArgs e)
		{
			// Reshows the filter window without blocking, with isFirstLoad false so its OK
			// refreshes the grid. The Closing handler cancels the close and only hides the window.
			_frmLoc.isFirstLoad = false;
			_frmLoc.Visibility = Visibility.Visible;
			_frmLoc.txtNgay_bc.Focus();
			
			_frmLoc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
			{
				ee.Cancel = true;
				_frmLoc.Visibility = Visibility.Hidden;
			};
		}

		static SmcbnvLib.NotifyList lstnv;
	}
}

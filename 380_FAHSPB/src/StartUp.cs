/*
 * Entry point that reads the menu's command row and opening dates, shows FrmLoc, and then builds
 * the browse window for the chosen year and period. CallGridVouchers runs the command row's stored
 * procedure into a master table and a detail table, linked on so_the_ts. The first call builds the
 * window and blocks inside it. Later calls from the delete and Ctrl+R handlers reload both tables
 * into the same window. The g_ fields keep the last arguments so those reloads can reuse them, and
 * the shared cmd keeps the command text set by the first load.
 */
using System;
using System.Linq;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using System.Data;
using System.Windows;
using SmReport;
using System.Diagnostics;

namespace FAHSPB
{
	internal class StartUp:StartUpTrans
	{
		public static FrmLoc _frmLoc;
		/// <summary>
		/// Holds tbMain, tbDetail and the relation between them. A first load replaces the whole
		/// DataSet, while a reload swaps its tables.
		/// </summary>
		public static DataSet DataSourceReport = new DataSet();
		/// <summary>
		/// Set to true by F4 and to false by F3 before FrmCapNhat opens.
		/// </summary>
		public static bool isNew = true;
		/// <summary>
		/// Arguments of the last CallGridVouchers call, read back by the F8 and Ctrl+R handlers to
		/// reload the same data. F8 also deletes by g_nam and g_ky.
		/// </summary>
		public static int g_nam = 0;
		public static int g_ky = 0;
		public static int g_isCopy = 0;
		public static int g_namCopy =0;
		public static int g_kyCopy = 0;

		public static DateTime M_NGAY_KY1;
		/// <summary>
		/// Cleared by F4. After a reload, setFocusNew selects the grid row whose so_the_ts matches
		/// this value, or the first row if none does.
		/// </summary>
		public static string so_the_ts_new;
		public static DateTime M_NGAY_CT1;
		private static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
		private static System.Data.DataRow CommandInfo;
		public StartUp()
		{
		}
		public override void Run()
		{

			StartupBase.Namespace = "FAHSPB";
		
			try
			{
				CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
				M_NGAY_KY1 = (DateTime)(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
				M_NGAY_CT1 = (DateTime)(StartupBase.SysObj.GetSysVar("M_NGAY_CT1"));

				// If the menu has no command row, the dialog is not shown and Run simply returns.
				if (CommandInfo != null)
				{
					_frmLoc = new FrmLoc();
					_frmLoc.ShowDialog();

					return;
				}
			}
			catch(System.Exception exc)
			{
				ErrorLog.CatchMessage(exc);
			}
		}

		/// <summary>
		/// Shared by every load. CommandText is set only on a first load, so a reload relies on a
		/// first load having already run.
		/// </summary>
		private static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
		public static void CallGridVouchers(bool isFirstLoad, int nam, int ky, int isCopy, int namCopy, int kyCopy)
		{

			try
			{
				g_nam = nam;
				g_ky = ky;
				g_isCopy = isCopy;
				g_namCopy = namCopy;
				g_kyCopy = kyCopy;
				
				if (isFirstLoad)
				{
					string strCaption = "";
					string strRightsExpression = "";

					// store_proc may hold several '|'-separated names, and only the first is run.
					// A second run in the same session (hosted in ZalnoVel) finds the first run's
					// parameters and tables still here, so both start empty.
					cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam , @ky, @isCopy, @namCopy , @kyCopy";
					cmd.Parameters.Clear();
					DataSourceReport = new DataSet();
					cmd.Parameters.Add("@nam", System.Data.SqlDbType.Int).Value = nam;
					cmd.Parameters.Add("@ky", System.Data.SqlDbType.Int).Value = ky;
					cmd.Parameters.Add("@isCopy", System.Data.SqlDbType.Int).Value = isCopy;
					cmd.Parameters.Add("@namCopy", System.Data.SqlDbType.Int).Value = namCopy;
					cmd.Parameters.Add("@kyCopy", System.Data.SqlDbType.Int).Value = kyCopy;

					// The procedure must return at least two result sets, master first and detail
					// second. Both are copied because a table that already belongs to another
					// DataSet can't be added to DataSourceReport.
					var dsFirst = StartupBase.SysObj.ExcuteReader(cmd);
					System.Data.DataTable dtbtbMain = dsFirst.Tables[0].Copy();
					System.Data.DataTable dtbtbDetail = dsFirst.Tables[1].Copy();

					dtbtbMain.TableName = "tbMain";
					dtbtbDetail.TableName = "tbDetail";

					DataSourceReport.Tables.Add(dtbtbMain);
					DataSourceReport.Tables.Add(dtbtbDetail);

					System.Data.DataColumn pc = dtbtbMain.Columns["so_the_ts"];
					System.Data.DataColumn cc = dtbtbDetail.Columns["so_the_ts"];

					string relName = "so_the_ts_Relation";
					// createConstraints is false, so detail rows whose so_the_ts has no master row
					// are kept instead of breaking a foreign key.
					System.Data.DataRelation dr = new System.Data.DataRelation(relName, pc, cc, false);
					DataSourceReport.Relations.Add(dr);

					// The caption column must hold the caption and the rights expression separated
					// by '|', as in "Caption|Expr". Without a '|', index 1 throws and the outer
					// catch handles it.
					strCaption = CommandInfo[M_LAN.Equals("V") ? "VBrowse1":"EBrowse1"].ToString().Trim();
					strRightsExpression = strCaption.Split('|')[1];
					strCaption = strCaption.Split('|')[0];

					oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(StartupBase.SysObj, dtbtbMain.DefaultView, dtbtbDetail.DefaultView,
						strCaption, strRightsExpression, "so_the_ts");

					oBrowse.Esc += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_Esc(oBrowse_Esc);
					oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
					oBrowse.F3 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F3(oBrowse_F3);
					oBrowse.F4 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F4(oBrowse_F4);
					oBrowse.F8 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F8(oBrowse_F8);

					// The New, Edit and Delete toolbar buttons reuse the F4, F3 and F8 handlers,
					// so a click and its key take the same path.
					JalroTra.ToolBarButton btnNew = new JalroTra.ToolBarButton();
					btnNew.Name = "tbNew";
					btnNew.Text = M_LAN.Equals("V") ? "Mới" : "New";
					btnNew.ToolTip = "F4, Ctrl+N";
					btnNew.ImagePath = "Images\\AddNew.png";
					btnNew.Click += new RoutedEventHandler(oBrowse_F4);
					btnNew.BorderBrush = null;

					JalroTra.ToolBarButton btnDelete= new JalroTra.ToolBarButton();
					btnDelete.Name = "btnDelete";
					btnDelete.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
					btnDelete.ToolTip = "F8";
					btnDelete.ImagePath = "Images\\Delete.png";
					btnDelete.Click += new RoutedEventHandler(oBrowse_F8);
					btnDelete.BorderBrush = null;

					JalroTra.ToolBarButton btEdit= new JalroTra.ToolBarButton();
					btEdit.Name = "btEdit";
					btEdit.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
					btEdit.ToolTip = "F3";
					btEdit.ImagePath = "Images\\View.png";
					btEdit.Click += new RoutedEventHandler(oBrowse_F3);
					btEdit.BorderBrush = null;

					// The buttons are added only if the browse toolbar contains a tbReport bar.
					System.Windows.Controls.ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbReport") as System.Windows.Controls.ToolBar;
					if (tb != null)
					{
						tb.Items.Add(btnNew);
						tb.Items.Add(btEdit);
						tb.Items.Add(btnDelete);
					}

					oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

					oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar":"bar2"].ToString()); 
					
					(oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).Visibility = Visibility.Hidden;
					(oBrowse.frmBrw.ToolBar.FindName("btnPrint") as System.Windows.Controls.Button).Visibility = Visibility.Hidden;
					(oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Hidden;
					(oBrowse.frmBrw.ToolBar.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Hidden;
					(oBrowse.frmBrw.ToolBar.FindName("btnExport") as System.Windows.Controls.Button).Visibility = Visibility.Hidden;
					(oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as System.Windows.Controls.Button).Visibility = Visibility.Hidden;

					// With no records there is no row to select, so the grid itself gets focus.
					if (oBrowse.frmBrw.oBrowse.Records.Count() == 0)
						oBrowse.frmBrw.oBrowse.Focus();
				}
				else
				{
					int _vitri;

					cmd.Parameters.Clear();

					cmd.Parameters.Add("@nam", System.Data.SqlDbType.Int).Value = nam;
					cmd.Parameters.Add("@ky", System.Data.SqlDbType.Int).Value = ky;
					// A reload always sends @isCopy 0, so the copy requested on the first load is
					// not repeated.
					cmd.Parameters.Add("@isCopy", System.Data.SqlDbType.Int).Value = 0;
					cmd.Parameters.Add("@namCopy", System.Data.SqlDbType.Int).Value = namCopy;
					cmd.Parameters.Add("@kyCopy", System.Data.SqlDbType.Int).Value = kyCopy;
					

					// The relation is removed before the tables because a table that is still in a
					// relation can't be removed. The names must be free before the new tables are
					// added under them.
					if (DataSourceReport.Relations.Contains("so_the_ts_Relation"))
						DataSourceReport.Relations.Remove("so_the_ts_Relation");
					if (DataSourceReport.Tables.Contains("tbMain"))
						DataSourceReport.Tables.Remove("tbMain");
					if (DataSourceReport.Tables.Contains("tbDetail"))
						DataSourceReport.Tables.Remove("tbDetail");
					// Master and detail each come from a separate run of the same command. Their
					// new DefaultViews are bound both to the grids and to the browse object's
					// views.
					DataTable dtbtbMain = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
					dtbtbMain.TableName = "tbMain";
					oBrowse.frmBrw.oBrowse.DataSource = dtbtbMain.DefaultView;
					oBrowse.ObrowseView = dtbtbMain.DefaultView;
					DataSourceReport.Tables.Add(dtbtbMain);
				
					DataTable dtbtbDetail = StartupBase.SysObj.ExcuteReader(cmd).Tables[1].Copy();
					dtbtbDetail.TableName = "tbDetail";
					oBrowse.frmBrw.oBrowseCt.DataSource = dtbtbDetail.DefaultView;
					oBrowse.ObrowseViewCt = dtbtbDetail.DefaultView;
					DataSourceReport.Tables.Add(dtbtbDetail);

					System.Data.DataColumn pc = dtbtbMain.Columns["so_the_ts"];
					System.Data.DataColumn cc = dtbtbDetail.Columns["so_the_ts"];

					string relName = "so_the_ts_Relation";
					System.Data.DataRelation dr = new System.Data.DataRelation(relName, pc, cc, false);
					DataSourceReport.Relations.Add(dr);
					
					// The index is found now, against the records of the new data source.
					_vitri =setFocusNew();
					// Selection is queued at Background priority so the grid builds its records
					// from the new source first. With no records, the grid just gets focus.
					oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
	                      	if (oBrowse.frmBrw.oBrowse.Records.Count() > 0)
								oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[_vitri] as Infragistics.Windows.DataPresenter.DataRecord;
							else
							{
								oBrowse.frmBrw.oBrowse.Focus();
							}
               	 }));

				}
				if (isFirstLoad)
				{
					oBrowse.frmBrw.LanguageID = "FAHSPB_2";
					// This blocks until the browse window closes. When the process is not hosted
					// in ZalnoVel, closing it ends the application.
					oBrowse.ShowDialog();
					if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
						Application.Current.Shutdown();
				}
				
			}
			catch (System.Exception exc)
			{
				// A failure while building or reloading, such as a missing result set or toolbar
				// button, goes to ErrorLog.CatchMessage and is not rethrown.
				ErrorLog.CatchMessage(exc);
			}
		}
		 /// <summary>
		 /// Linear scan over the grid records. Returns 0 when no so_the_ts matches so_the_ts_new.
		 /// </summary>
		 private static int setFocusNew()
		 {
			 for (int i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count(); i++)
            {
                if (
 (oBrowse.frmBrw.oBrowse.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).Cells[
 	"so_the_ts"].Value.ToString().Trim() == so_the_ts_new)
                    return i;
			}
			return 0;
		 }
		private void btnNew_Click(object sender, RoutedEventArgs e)
		{
	
		}

		/// <summary>
		/// Deletes the active row's hspbts record for the loaded period after checking its unit and
		/// asking for confirmation, then reloads the grid.
		/// </summary>
		private static void oBrowse_F8(object sender, EventArgs e)
		{
			string so_the_ts = string.Empty;
			Infragistics.Windows.DataPresenter.DataRecord dr =
				oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
			if (dr == null)
				return;

			if (dr!=null)
			{
				// Rows whose ma_dvcs differs from the user's unit M_ma_dvcs can't be deleted. They
				// get message 575 instead.
				if ((dr.DataItem as DataRowView)["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
				{
					ExMessageBox.Show(575, StartupBase.SysObj, "Không thể xóa phân bổ khấu hao TSCĐ của đơn vị khác!",
						"", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
			}
			
			if (dr != null)
			{
				// No is passed as the default result of the question.
				MessageBoxResult result = ExMessageBox.Show(580, StartupBase.SysObj, "Có chắc chắn xóa không?", "Fast Book 11 .NET",
				MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (result == MessageBoxResult.Yes)
				{
					so_the_ts = dr.Cells["so_the_ts"].Value.ToString();
					System.Data.SqlClient.SqlCommand p = new System.Data.SqlClient.SqlCommand();
					// The period comes from g_nam and g_ky, the values the grid was loaded with,
					// not from the row itself.
					p.CommandText = "Delete hspbts Where nam = @nam and ky = @ky and so_the_ts = @so_the_ts";

					p.Parameters.Add("@nam", System.Data.SqlDbType.Int).Value = g_nam;
					p.Parameters.Add("@ky", System.Data.SqlDbType.Int).Value = g_ky;
					p.Parameters.Add("@so_the_ts", System.Data.SqlDbType.Char, 8).Value = so_the_ts;

					StartupBase.SysObj.ExcuteNonQuery(p);
					

					// Reload so that the deleted row leaves the grid.
					CallGridVouchers(false, g_nam, g_ky, g_isCopy, g_namCopy, g_kyCopy);
				}
			}
		}


		/// <summary>
		/// Opens FrmCapNhat for the active row's so_the_ts, refusing rows of another unit with
		/// message 590. No reload follows here.
		/// </summary>
		private static void oBrowse_F3(object sender, EventArgs e)
		{
			isNew = false;
			Infragistics.Windows.DataPresenter.DataRecord dr =
				 oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
			string so_the_ts = string.Empty;
			if (dr == null)
				return;

			if (dr != null)
			{
				if ((dr.DataItem as DataRowView)["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
				{
					ExMessageBox.Show(590, StartupBase.SysObj, "Không thể sửa phân bổ khấu hao TSCĐ của đơn vị khác!",
						"", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}
			}
			
			if (dr != null)
			{
				so_the_ts = dr.Cells["so_the_ts"].Value.ToString();
				FrmCapNhat frm = new FrmCapNhat(so_the_ts);
				frm.Title = (M_LAN.Equals("V") ? "Sua " : "View ") + LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar":"bar2"].ToString().ToLower());
				frm.ShowDialog();
			}
		}
		/// <summary>
		/// Opens FrmCapNhat with an empty key for a new record. so_the_ts_new is cleared first so
		/// that a later reload does not select a row left over from before.
		/// </summary>
		private static void oBrowse_F4(object sender, EventArgs e)
		{
			isNew = true;
			so_the_ts_new = "";
				FrmCapNhat frm = new FrmCapNhat("");
				frm.Title = (M_LAN.Equals("V") ? "Them " : "Edit ") + LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar":"bar2"].ToString().ToLower());
				frm.ShowDialog();
		}

		/// <summary>
		/// Ctrl+R reloads the grid with the last arguments.
		/// </summary>
		private static void oBrowse_CTRL_R(object sender, EventArgs e)
		{
			CallGridVouchers(false, g_nam, g_ky, g_isCopy, g_namCopy, g_kyCopy);
		}


		/// <summary>
		/// Esc triggers no action of its own here.
		/// </summary>
		public static void oBrowse_Esc(object sender, EventArgs e)
		{
		}
	}
}

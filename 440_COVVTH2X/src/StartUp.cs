/*
 * Runs a report that lists grouped voucher data for a date range and lets the user drill into a
 * row, reload, switch layouts and print. Run reads the command row into CommandInfo and shows the
 * filter window FrmLoc modally. CallGridVouchers, when called with isFirstLoad true, builds the
 * stored-procedure command and the browse window. Later calls with false reuse the stored cmd and
 * oBrowse, so the first-load call must come first. The static fields cmd, oBrowse, _frmSearch,
 * DataSourceReport and browseClosed are shared by every handler, and each handler reads its query
 * parameters back from cmd.
 */
using SmReport;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using LorlaNor.SM.FormBrowseDynamic;
using SmErrorLib;
using COVVTH2X.Properties;
namespace COVVTH2X

{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command configuration row. Its columns "store_proc", "VBrowse1", "EBrowse1" and
        /// "Vbrowse2"/"Ebrowse2" each hold '|'-separated parts, and the code chooses a part by
        /// index.
        /// </summary>
        public static DataRow CommandInfo;
        public static string M_ma_nt0;
        /// <summary>
        /// One filter window for the whole run. After the browse opens it is hidden and shown again
        /// instead of being rebuilt.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Stays false while the browse is open, so the Closing handlers cancel the close and only
        /// hide the window. It becomes true once the browse dialog returns.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Created on the first load and kept. Refresh, template reload and F5 drill-down all run
        /// it or read its parameter values.
        /// </summary>
        private static SqlCommand cmd;
        private static FormBrowseDynamic oBrowse;
        /// <summary>
        /// Holds "tbDetail" followed by "TableInfo". It is rebuilt on every load and passed to the
        /// report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        private static string[] sumFields;
        public static string LoaiBaoCao;


        public override void Run()
        {
            Namespace = "COVVTH2X";

            M_ma_nt0 = Sys.Option.M_MA_NT0;

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // A missing command row ends the run. The WPF application is shut down unless the
            // current process has the checked name.
            if (CommandInfo == null)
            {
                ExMessageBox.Show(255, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            _frmSearch = new FrmLoc();
            browseClosed = false;

            _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            // Any language code other than "V" uses the "bar2" caption instead of "bar".
            if (M_LAN != "V") _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            // Blocks until the filter window really closes. That happens only after the browse
            // dialog ends and sets browseClosed.
            _frmSearch.ShowDialog();
        }
        /// <summary>
        /// Runs the report procedure and shows its first result table. isFirstLoad true builds the
        /// command, the browse window, its handlers and toolbar, then shows the browse modally.
        /// false only updates the parameters and rebinds the grid. Errors are logged and not
        /// rethrown.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string outgroup, string ingroup, string filter)
        {
            try
            {
                DataTable view;
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowseDynamic(SysObj, "COVVTH2X.exe","v_ct70");
                    // The first '|' part of "store_proc" is the main procedure. F5 uses the second
                    // part for details.
                    cmd = new SqlCommand(CommandInfo["store_proc"].ToString().Split('|')[0]);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // StartDate must be non-null because ToString is called on it. An empty text
                    // becomes "", anything else is formatted as eight digits, year then month then
                    // day.
                    cmd.Parameters.Add("@ngay_ct1",
                        SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString())
                            ? ""
                            : string.Format("{0:yyyyMMdd}", StartDate);
                    cmd.Parameters.Add("@ngay_ct2",
                        SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString())
                            ? ""
                            : string.Format("{0:yyyyMMdd}", EndDate);
                    cmd.Parameters.Add("@OutGroup", System.Data.SqlDbType.VarChar).Value = outgroup;
                    cmd.Parameters.Add("@InGroup", System.Data.SqlDbType.VarChar).Value = ingroup;
                    cmd.Parameters.Add("@Advance", System.Data.SqlDbType.VarChar).Value = filter;
                    var dataSet = Sql.ExcuteReader(cmd);
                    view = dataSet.Tables[0];
                    // The table is detached from its DataSet. A copy goes into DataSourceReport,
                    // so the grid's table and the report's table are separate objects.
                    dataSet.Tables.Remove(view);
                    view.TableName = "tbDetail";
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(view.Copy());
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    // TableInfo is added after tbDetail, so index 0 stays the detail table.
                    DataSourceReport.Tables.Add(CreateTableInfo(StartDate, EndDate));


                    // The first '|' part of the language's browse column is used only when
                    // FormBrowseDynamic has no BrowseFields set yet.
                    if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                    {
                        if (M_LAN.Equals("V"))
                        {
                            oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Split('|')[0].Trim();
                        }
                        else
                        {
                            oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Split('|')[0].Trim();
                        }
                    }


                    oBrowse.ObrowseView = view.DefaultView;
                    // The sort setting is queued at Background priority, so it runs after the
                    // dispatcher's pending load work.
                    oBrowse.frmBrw.Loaded += delegate
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.SortByOneFieldOnly;
                        }));
                    };
                    // F5 is wired twice: through the browse's own event and through PreviewKeyDown
                    // below.
                    oBrowse.F5 += oBrowse_F5;

                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;

                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.LoadTemplate += oBrowse_LoadTemplate;

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    // The filter button is added only if the toolbar holds an element named
                    // "tbReport" of type ToolBar.
                    var dsTimeKeeping = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    if (dsTimeKeeping != null)
                    {
                        ToolBarButton btnSelect = new ToolBarButton();
                        btnSelect.Text = M_LAN.Equals("V") ? "Màn hình lọc" : "Filter Windows";
                        btnSelect.Name = "btnSelect";
                        btnSelect.ImagePath = "Images\\Search.png";
                        btnSelect.BorderBrush = null;
                        btnSelect.Click += delegate
                        {
                            _frmSearch.isFirstLoad = false;
                            _frmSearch.Visibility = Visibility.Visible;
                            _frmSearch.TxtStartDateTime.Focus();
                            // While browseClosed is false, closing the filter window only hides
                            // it. The window object stays alive for the next reload.
                            _frmSearch.Closing += (ss, ee) =>
                            {
                                if (browseClosed) return;
                                ee.Cancel = true;
                                _frmSearch.Visibility = Visibility.Hidden;
                            };
                        };
                    }
                }
                else
                {
                    // The refresh path needs cmd from a first load. Without one, the null access
                    // throws and the catch block logs it.
                    cmd.Parameters["@ngay_ct1"].Value = string.IsNullOrEmpty(StartDate.ToString())
                        ? ""
                        : string.Format("{0:yyyyMMdd}", StartDate);
                    cmd.Parameters["@ngay_ct2"].Value = string.IsNullOrEmpty(EndDate.ToString())
                        ? ""
                        : string.Format("{0:yyyyMMdd}", EndDate);
                    cmd.Parameters["@OutGroup"].Value = outgroup;
                    cmd.Parameters["@InGroup"].Value = ingroup;
                    cmd.Parameters["@Advance"].Value = filter;
                    var dataSet = Sql.ExcuteReader(cmd);
                    view = dataSet.Tables[0];
                    dataSet.Tables.Remove(view);
                    view.TableName = "tbDetail";
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(view.Copy());
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    DataSourceReport.Tables.Add(CreateTableInfo(StartDate, EndDate));
                    // Selecting the first record is queued at Background priority. It runs after
                    // DataSource is replaced below, so it points at the new rows.
                    if (oBrowse.DataGrid.Records.Count > 0 && view.Rows.Count > 0)
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                            
                        }), DispatcherPriority.Background);
                    }

                    oBrowse.frmBrw.oBrowse.DataSource = view.DefaultView;
                    // Summaries are cleared and then rebuilt for the new data source.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
				}
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COVVTH2Browse"; 
                    // Blocks until the user closes the browse. Setting browseClosed before Close
                    // lets the filter window close for real, which ends Run's ShowDialog.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the hidden filter window again in reload mode, with focus on the start date.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Runs cmd again with its current parameters. It replaces the field layout with one built
        /// from the vbrowse template, then rebinds and rebuilds the summaries.
        /// </summary>
        private static void oBrowse_LoadTemplate(string vbrowse,string select,string join)
        {		   	
			DataSet data = Sql.ExcuteReader(cmd);
            DataTable view = data.Tables[0];
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
			FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, view);            
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);            
			oBrowse.frmBrw.oBrowse.DataSource = view.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

		/// <summary>
		/// Finds the dynamicreport row for this program and language. A row linked to the user in
		/// dmbcuser sorts first because unmatched rows get -1, then the "default" flag decides. The
		/// method rereads that row by id and returns false when "mau" is 1, otherwise true. At
		/// least one matching row is required, or Rows[0] throws.
		/// </summary>
		public static bool Ktra_mau()
		{
			bool mkt= true;
			string mlan = M_LAN;
			string tenuser = SysObj.UserInfo.Rows[0]["user_name"].ToString();
			string sql4 = "select TOP 1 a.*\r\n" +
			       "from dynamicreport a\r\n" +
			       "\tLEFT JOIN dmbcuser b\r\n" +
			       "\t\tON a.[procedure] = b.ma_file\r\n" +
			       "\t\t\tAND a.id = b.id\r\n" +
			       "\t\t\tAND b.user_name LIKE @user_name where a.[procedure] LIKE 'COVVTH2X.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
			SqlCommand cmd4 = new SqlCommand(sql4);
			cmd4.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = tenuser;
			// A null language is sent as DBNull.
			cmd4.Parameters.Add("@lan", SqlDbType.VarChar).Value = (object)mlan ?? DBNull.Value;
			DataSet dataset4 = Sql.ExcuteReader(cmd4);
			DataTable view4 = dataset4.Tables[0];
			int id = int.Parse(view4.Rows[0]["id"].ToString());
			sql4 = "select * from dynamicreport where id=" + id;
			cmd4 = new SqlCommand(sql4);
			dataset4 = Sql.ExcuteReader(cmd4);
			view4 = dataset4.Tables[0];
			string ten_dstruong = view4.Rows[0]["ten_dstruong"].ToString();
			var mau = int.Parse(view4.Rows[0]["mau"].ToString());
			if (mau == 1) return false;
			else if (mau == 0) return true;
			else return mkt;


		}
        /// <summary>
        /// Passed to start_stringbr and ReportManager. No shown code changes it from -1.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string string_browse_F5_nt="";
		/// <summary>
		/// Stores the second '|' part of the chosen browse column in string_browse_F5_nt. With -1
		/// and M_LAN "V" the name is "Vbrowse2", and replacing "1" with "2" leaves it as
		/// "Vbrowse2". The column needs at least two parts, or indexing [1] throws.
		/// </summary>
		public static void start_stringbr(int KindReport)
		{
			string tenbrowse = "V".Equals(M_LAN) ? KindReport == 0 ? "Vbrowse1" : "Vbrowse2" : KindReport == 0 ? "Ebrowse1" : "Ebrowse2";
			string tenbrowse2 = tenbrowse;
			tenbrowse2 = tenbrowse2.Replace("1", "2");
			string[] mangbrowse2 = CommandInfo[tenbrowse2].ToString().Split('|');

			string_browse_F5_nt = mangbrowse2[1];

		}
		private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard state is checked, so the drill-down runs only for F5 with no modifier keys
            // held.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;

            try
            {
                // Example: Advance "1=1", InGroup "c1,c2", row values K1 and O'B give "1=1 AND c1
                // LIKE 'K1' AND c2 LIKE 'O''B'". Single quotes in a value are doubled.
                string filterText = cmd.Parameters["@Advance"].Value.ToString();
                string[] columns = cmd.Parameters["@InGroup"].Value.ToString().Split(',');

                DataRowView ownerRow = oBrowse.ActiveRecord.DataItem as DataRowView;
                foreach (string column in columns)
                {
                    filterText += " AND " + column + " LIKE '" + ownerRow[column.Trim()].ToString().Trim().Replace("'", "''") + "'"; 
                }
                
                                
                // The second '|' part of "store_proc" names the detail procedure. It is passed as
                // the @store parameter.
                var store = CommandInfo["store_proc"].ToString().Split('|');
                SqlCommand cmdPopup = new SqlCommand();
                cmdPopup.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";            
				cmdPopup.Parameters.Add("@store", SqlDbType.VarChar).Value = store[1];
                cmdPopup.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = cmd.Parameters["@ngay_ct1"].Value;
                cmdPopup.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = cmd.Parameters["@ngay_ct2"].Value;
                cmdPopup.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filterText;

                var ds = Sql.ExcuteReader(cmdPopup);
                string vbrowse = "";
                // The second '|' part of the language's browse column is the detail field list.
                if (M_LAN.Equals("V"))
                {
                    vbrowse = CommandInfo["VBrowse1"].ToString().Split('|')[1].Trim();
                }
                else
                {
                    vbrowse = CommandInfo["EBrowse1"].ToString().Split('|')[1].Trim();
                }
                FormBrowse viewAccountNumber = new FormBrowse();
				start_stringbr(KindStyleReport);

				// Ktra_mau returning false selects the string_browse_F5_nt layout. true selects
				// vbrowse.
				if (!Ktra_mau())
				{
					viewAccountNumber = new FormBrowse(SysObj, ds.Tables[0].DefaultView, string_browse_F5_nt);
				}
				else
				{
					viewAccountNumber = new FormBrowse(SysObj, ds.Tables[0].DefaultView, vbrowse);
				}
					viewAccountNumber.frmBrw.EscToClose = true;
                viewAccountNumber.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                viewAccountNumber.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Chi tiet p.sinh" : "Details arising");
                viewAccountNumber.frmBrw.LanguageID = "COVVTH2_2";
                viewAccountNumber.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }            
        }

        /// <summary>
        /// Turns the filter window's group selection into the in and out lists and reloads. If
        /// index 0 is selected, item 0's value alone becomes InGroup and OutGroup is empty.
        /// Otherwise items 1..n are split by selection. Example: values A, B, C at 1..3 with
        /// selection "1,3" give InGroup "A,C" and OutGroup "B".
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string listIndex = _frmSearch.txtNhom.GetListIndex();

            string[] items = listIndex.Split(',');

            string outGroup = "";
            string inGroup = "";
            if (items.Contains("0"))
            {
                inGroup = ((_frmSearch.txtNhom.Items[0] as ExComboBoxDataItem).Value).ToString();
            }
            else
            {
                for (int i = 1; i < _frmSearch.txtNhom.Items.Count; i++)
                {
                    if (items.Contains(i.ToString()))
                    {
                        inGroup += ((_frmSearch.txtNhom.Items[i] as ExComboBoxDataItem).Value) + ",";
                    }
                    else
                    {
                        outGroup += ((_frmSearch.txtNhom.Items[i] as ExComboBoxDataItem).Value) + ",";
                    }
                }
                if (!string.IsNullOrEmpty(inGroup))
                    inGroup = inGroup.Substring(0, inGroup.Length - 1);
                if (!string.IsNullOrEmpty(outGroup))
                    outGroup = outGroup.Substring(0, outGroup.Length - 1);
            }


            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, outGroup, inGroup, _frmSearch.GetStringAdvance());
        }

        /// <summary>
        /// Copies the grid's currently filtered rows into tbDetail, previews the report file from
        /// "rep_file", then resets tbDetail.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(),KindStyleReport);

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");

            report.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Builds a one-row table. Its values come from column default values, so the row is added
        /// only after all three columns exist.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";

            DataColumn dc = new DataColumn("M_MA_NT0", typeof(String));
            dc.DefaultValue = M_MA_NT0;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay;
            dt.Columns.Add(dc);

            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;

        }


    }
}

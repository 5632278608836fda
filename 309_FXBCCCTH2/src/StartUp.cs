/*
 * Runs a period report. Run loads the menu's command row and shows a modal filter form seeded with
 * the current year and a period system variable. CallReport runs the command's stored procedure
 * and shows the rows in a browse grid. Static fields hold the state shared by the filter form, the
 * grid's key handlers and printing: the command row, the last group and report style, the report
 * DataSet, and whether the browse has closed. A call with isFirstLoad false needs the browse built
 * by an earlier first load; in the grid, Ctrl+R reloads in place, Ctrl+L reopens the filter form
 * and F7 prints.
 */
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace FXBCCCTH2
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command row for the current menu; titles, stored procedure name, report file and column
        /// lists are all read from it.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Replaced on every CallReport with a fresh set holding tbInfo and tbDetail; Print
        /// previews this set.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataSet dsGlbk2 = new DataSet();
        /// <summary>
        /// Stays -1 until CallReport stores mau_bc here, so Ctrl+R and F7 reuse the style chosen at
        /// first load.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        public static string M_MA_NT0;
        /// <summary>
        /// Computed once when the class is initialised, not each time Run is called.
        /// </summary>
        private static int nYear = DateTime.Now.Year;
        private static int nKy = DateTime.Now.Month;
        private static FrmFilter _Form = null;
        /// <summary>
        /// False while the browse is open; the filter form's Closing handler then hides the form
        /// instead of closing it.
        /// </summary>
        private static bool browseClosed;

        public static String Title = "";
        public static String TableList = "v_dmcc0";
        private static FormBrowse oBrowse;

        private static SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
        private static string _inGroup;

        public override void Run()
        {
            Namespace = "FXBCCCTH2";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // A missing command row ends the run here, so every later method can index CommandInfo
            // without a null check.
            if (CommandInfo == null)
            {
                ExMessageBox.Show(270, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The application is shut down only when it is not hosted in ZalnoVel.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            else
            {
                M_ngay_ct0 = ((DateTime)(SysObj.GetSysVar("M_NGAY_KY1")));
                M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
                DataTable dt = new DataTable("Filter");
                dt.Columns.Add("nam", typeof(int));
                dt.Columns.Add("ky", typeof(int));
                DataRow dataRow = dt.NewRow();
                dataRow["nam"] = nYear;
                // Only the period comes from a system variable; the year is always the current
                // calendar year.
                dataRow["ky"] = SysObj.GetSysVar("M_THANG1");
                dt.Rows.Add(dataRow);
                if (CommandInfo != null)
                {
                    _Form = new FrmFilter();
                    browseClosed = false;
                    _Form.DataContext = dt;
                    // M_LAN "V" selects the title column, any other value selects title2.
                    _Form.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString()));
                    // Blocks until the filter form closes.
                    _Form.ShowDialog();
                }
            }
        }

        public static DataTable CreateTableInfo(object nam, object ky, object dau_cuoi)
        {
            DataTable dt = new DataTable();
            dt.TableName = "tbInfo";
            DataColumn col = new DataColumn("Nam", typeof(string));
            col.DefaultValue = nam;
            dt.Columns.Add(col);
            col = new DataColumn("Ky", typeof(string));
            // Pads one-character periods to two, e.g. 3 becomes "03" while 12 stays "12".
            col.DefaultValue = ((ky.ToString().Length >= 2) ? ky.ToString() : "0" + ky.ToString());
            dt.Columns.Add(col);

            col = new DataColumn("Dau_cuoi", typeof(string));
            // Values are set as column defaults, so the single row added below picks all three up
            // without explicit assignment.
            col.DefaultValue = dau_cuoi;
            dt.Columns.Add(col);

            DataRow newRow;
            newRow = dt.NewRow();
            dt.Rows.Add(newRow);

            return dt;
        }

        public static void CallReport(bool isFirstLoad, object Nam, object Ky, object Dau_Cuoi, string ma_bp, string group, string DkLoc, int mau_bc)
        {
            try
            {
                DataTable dt = new DataTable();
                // Kept so a Ctrl+R reload sends the same group as the first load.
                _inGroup = group;
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @nNam,@nKy,@nDau_Cuoi,@ma_bp,@sDkLoc,@inGroup";
                cmd.Parameters.Add("@nNam", SqlDbType.Int).Value = Nam;
                cmd.Parameters.Add("@nKy", SqlDbType.Int).Value = Ky;
                cmd.Parameters.Add("@nDau_Cuoi", SqlDbType.Int).Value = Dau_Cuoi;
                cmd.Parameters.Add("@ma_bp", SqlDbType.VarChar).Value = ma_bp;
                cmd.Parameters.Add("@sDkLoc", SqlDbType.NVarChar).Value = DkLoc;
                cmd.Parameters.Add("@inGroup", SqlDbType.NVarChar).Value = _inGroup;
                KindStyleReport = mau_bc;
                String ColumnsGridHiddenString = GetTableShow(KindStyleReport, @group);
                if (isFirstLoad)
                {
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    dt = ds.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is detached here before
                    // being added to DataSourceReport.
                    ds.Tables.Remove(dt);
                    dt.TableName = "tbDetail";

                    DataSourceReport = new DataSet();
                    // A copy is added, which leaves the table built by CreateTableInfo unattached.
                    DataSourceReport.Tables.Add(CreateTableInfo(Nam, Ky, Dau_Cuoi).Copy());
                    DataSourceReport.Tables.Add(dt);
                    // The grid is created only here; the key handlers are also wired only here, so
                    // they are attached once per browse.
                    oBrowse = new FormBrowse(SysObj, dt.DefaultView, ColumnsGridHiddenString);
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString()));
                }
                else
                {
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    dt = ds.Tables[0];
                    ds.Tables.Remove(dt);
                    dt.TableName = "tbDetail";

                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(CreateTableInfo(Nam, Ky, Dau_Cuoi).Copy());
                    DataSourceReport.Tables.Add(dt);
                    // A reload rebuilds layouts and summary fields from the new column list and
                    // table, since the stored procedure may return different columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, ColumnsGridHiddenString, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, ColumnsGridHiddenString);
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FXBCCCTH2_1";
                    // Blocks for as long as the browse is open; Ctrl+R and Ctrl+L run inside this
                    // call.
                    oBrowse.ShowDialog();
                    // Set before closing the filter form so its Closing handler lets the close
                    // through.
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the form as a reopen, so its next submit is not treated as a first load.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Background priority delays focusing until the form has finished being shown.
            _Form.Dispatcher.BeginInvoke(new Action(delegate
            {
                _Form.txtNam.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

            // While the browse is still open, closing the filter form is cancelled and the form is
            // only hidden, so it can be reopened with Ctrl+L.
            _Form.Closing += (object ss, CancelEventArgs ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the current filter values; group and report style are the ones saved by the
            // first load.
            CallReport(false, _Form.txtNam.Value, _Form.txtKy.Value, _Form.txtDaukyCuoiky.Value, _Form.txtBpTS.Text.Trim(), _inGroup, _Form.GetStringCondition(), KindStyleReport);
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            SmReport4.ReportManager rpManager = new SmReport4.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // The grid's filtered view is copied into tbDetail before preview, and ResetFilter
            // runs after Preview returns.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rpManager.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        public static string GetTableShow(int KindReport, string group)
        {
            string strTableList = string.Empty;
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            // Picks Vbrowse1 or Vbrowse2 for language "V", otherwise Ebrowse1 or Ebrowse2; any
            // KindReport other than 0 or 1 leaves the list empty.
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            strTableList = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            strTableList = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            strTableList = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            strTableList = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            // Entries are ';'-separated with the column name before the first ':'; the group is a
            // ','-separated list of column names.
            string[] arr1 = strTableList.Split(';');
            string[] arrgroup = group.Split(',');
            for (int j = 0; j < arr1.Length; j++)
            {
                bool found = false;
                for (int k = 0; k < arrgroup.Length; k++)
                {
                    string namecolIndex = arr1[j].Split(':')[0];
                    if (namecolIndex.Equals(arrgroup[k]))
                    {
                        found = true;
                    }
                }
                // Puts a total caption on the entry just before the first ngia1 column.
                if (arr1[j].StartsWith("ngia1"))
                {
                    switch (M_LAN)
                    {
                        case "V":
                            arr1[j - 1] += ":S=Tổng cộng&HC";
                            break;
                        default:
                            arr1[j - 1] += ":S=Total&HC";
                            break;
                    }
                }
                // Columns not named in the group are replaced by the marker "aaa", except ngia1,
                // gt_da_kh1, gt_cl1 and stt prefixes, which always stay. Example:
                // "stt:5;ma_tk:10;ten:20;ngia1:15" with group "ten" gives
                // "stt:5;ten:20:S=Total&HC;ngia1:15" when M_LAN is not "V".
                if (!found && !arr1[j].StartsWith("ngia1") && !arr1[j].StartsWith("gt_da_kh1") && !arr1[j].StartsWith("gt_cl1") && !arr1[j].StartsWith("stt"))
                {
                    arr1[j] = "aaa";
                }
            }
            // Each marker is removed together with the ';' before it, e.g. "a;aaa;ngia1" becomes
            // "a;ngia1". A leading ';' gives the first entry one too and is then dropped.
            string list = (";" + string.Join(";", arr1)).Replace(";aaa", "");
            return list.StartsWith(";") ? list.Substring(1) : list;
        }
    }
}

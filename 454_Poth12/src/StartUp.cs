/*
 * Runs a voucher-list report. Run reads the menu's command row and system options, then opens the
 * filter form. CallGridVouchers, which QueryData calls when isFirstLoad is true, runs the first
 * stored procedure named in store_proc and shows its first result table in a dynamic browse grid.
 * The remaining result tables, together with a one-row table of currency and dates, form the
 * report data that F7 previews. The static cmd keeps the last main query, which LoadTemplate
 * re-runs and F5 reads to run the second procedure for the selected row, while CTRL_L reopens the
 * hidden filter form and CTRL_R re-queries and rebinds the grid in place.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport4;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Key = System.Windows.Input.Key;

namespace Poth1_2
{
    /// <summary>
    /// All state lives in static fields, so the browse form, the filter form and every handler
    /// share one command, one data set and one info table for the whole process.
    /// </summary>
    class StartUp: StartupBase
    {
        #region Khai báo Vars
        /// <summary>
        /// Result set of the main query after its first table is detached for the grid; Print adds
        /// a TableInfo copy to it and hands it to the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// View name handed to FormBrowseDynamic when the grid is created.
        /// </summary>
        public static string sqlTableView = "v_ct70";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        public static DataTable dtInfo;
        private static FormBrowseDynamic oBrowse;
        private static SqlCommand cmd1 = new SqlCommand();
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Columns read from this row are bar, bar2, store_proc (procedure names split by '|'),
        /// VBrowse1 and EBrowse1 (layouts split by '|'), VBrowse2, EBrowse2 and rep_file.
        /// </summary>
        public static DataRow CommandInfo;// Luu lai thong tin command lại nhằm phục vụ cho giá trị lấy ra từ CommandLine == noi_dung2 hoặc | start-up
        public static DateTime M_ngay_ct0;
        public static string M_MA_NT0;
        public static string TableName = "ct70";
        /// <summary>
        /// One-row table of base currency and date range, rebuilt on each query and copied into the
        /// report data when printing.
        /// </summary>
        public static DataTable tbInfo = null;
        #endregion

        private static FormLoc _frmLoc; // Đưa về biến toàn cục để bắt sự kiện tham số thay đổi

        //Hàm StartUp
        public override void Run()
        {
            Namespace = "Poth1_2";
            try
            {
                M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();

                // Get CommandInfo
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // A value that is not a DateTime fails this cast, and the catch below shows the
                // message.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                //Tạo bảng lưu thông số

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");

                // Without a command row for this menu no form is shown and Run simply returns.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    // Any language other than "V" takes its title from bar2 instead of bar.
                    if (M_LAN != "V") _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Modal, so Run blocks here while the filter form is open.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Builds and shows the main grid for a date range and filter, then shuts the application
        /// down once the grid's dialog returns.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, string outgroup, string ingroup, string ma_vt)
        {
            try
            {
                oBrowse = new FormBrowseDynamic(SysObj, "Poth1_2.exe", sqlTableView);

                // store_proc holds procedure names separated by '|': part 0 is the list query used
                // here and part 1 the detail query used by F5.
                string[] broken = CommandInfo["store_proc"].ToString().Split('|');

                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + broken[0] + " @StartDate, @EndDate, @Condition,@OutGroup,@InGroup,@ma_vt";
                // Dates go out as yyyyMMdd strings, or "" when the value's text is empty; a
                // non-empty value that is not a DateTime fails the cast and lands in the catch.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@OutGroup", SqlDbType.NVarChar).Value = outgroup;
                cmd.Parameters.Add("@InGroup", SqlDbType.NVarChar).Value = ingroup;
                cmd.Parameters.Add("@ma_vt", SqlDbType.NVarChar).Value = ma_vt;



                DataSourceReport = SysObj.ExcuteReader(cmd);

                // The first table feeds the grid and is removed, so the rest of the set, later
                // passed to the report, no longer contains it.
                var oTable = DataSourceReport.Tables[0];
                DataSourceReport.Tables.Remove(oTable);

                // Only when the browse has no field list yet is the first '|' segment of VBrowse1
                // (language "V") or EBrowse1 used.
                if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                {
                    if (M_LAN.Equals("V"))
                        oBrowse.BrowseFields = (CommandInfo["VBrowse1"].ToString().Split('|'))[0].Trim();
                    else oBrowse.BrowseFields = (CommandInfo["EBrowse1"].ToString().Split('|'))[0].Trim();
                }

                oBrowse.ObrowseView = oTable.DefaultView;

                // Thêm xử lý khi loaded form
                oBrowse.frmBrw.Loaded += (s, e) =>
                {

                    // Queued at Background priority so it runs after the higher-priority loading
                    // and rendering work; a header click then sorts by that one field only.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;
                    }));
                };

                //// Sự kiện F5 Để lọc treo
                oBrowse.F5 += oBrowse_F5;

                //// Sự kiện F7 InPhieu
                oBrowse.F7 += oBrowse_F7;
                // F5 is also caught in the preview key stream, in addition to the F5 event above.
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

                //// CTRL R ReloadTemplate
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;

                //// Dữ liệu động nên add sự kiện load template
                oBrowse.LoadTemplate += oBrowse_LoadTemplate;

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());



                // The info table has to exist before F7 can be pressed, since Print copies it.
                tbInfo = CreateTableInfo(StartDate, EndDate);
                oBrowse.frmBrw.LanguageID = "Poth1_2_1";

                // Blocks until the grid closes; the application then shuts down.
                oBrowse.ShowDialog();
                Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                // The inner exception's message is preferred when there is one.
                MessageBox.Show(e.InnerException != null ? e.InnerException.Message : e.Message);
            }
        }
        /// <summary>
        /// Builds the TableInfo table: the three columns get their values through DefaultValue, so
        /// the single row added below carries them.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable oTbInfo = new DataTable();
            oTbInfo.TableName = "TableInfo";

            //Tạo cột info
            DataColumn odc = new DataColumn("M_MA_NT0", typeof(string));
            odc.DefaultValue = M_MA_NT0;
            oTbInfo.Columns.Add(odc);

            odc = new DataColumn("ngay_ct1", typeof(DateTime));
            odc.DefaultValue = tu_ngay;
            oTbInfo.Columns.Add(odc);

            odc = new DataColumn("ngay_ct2", typeof(DateTime));
            odc.DefaultValue = den_ngay;
            oTbInfo.Columns.Add(odc);

            //add datarow
            DataRow oRow = oTbInfo.NewRow();
            // NewRow fills each column from its DefaultValue, giving one row with M_MA_NT0,
            // ngay_ct1 and ngay_ct2.
            oTbInfo.Rows.Add(oRow);

            return oTbInfo;
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads live keyboard state rather than e.Key, and only acts for F5 with no modifier
            // keys held.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                oBrowse_F5(null, null);
        }

        /// <summary>
        /// Picks the detail layout mode used by F5: false when the chosen dynamicreport row has mau
        /// 1, true for 0 or any other integer.
        /// </summary>
        public static bool Ktra_mau()
        {
            bool kq = true;
            // Check xem có thoả điều kiện bật help ko
            var user = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            var lang = M_LAN;
            // The left join keeps every report row for Poth1_2.exe in the current language;
            // ordering by ISNULL(b.id, -1) DESC puts rows linked to this user in dmbcuser first,
            // then rows flagged default.
            var sq = @"select TOP 1 a.*
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name" + " where a.[procedure] LIKE 'Poth1_2.exe' AND a.lan = @lan" + " ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";

            var cmd = new System.Data.SqlClient.SqlCommand(sq);
            cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = user;
            cmd.Parameters.Add("@lan", SqlDbType.NVarChar).Value = (object)lang ?? DBNull.Value;
            var data = SysObj.ExcuteReader(cmd).Tables[0];

            // Rows[0] expects at least one row; with none, or a mau that is not an integer, the
            // exception reaches the caller's catch.
            string buoc_nhap = data.Rows[0]["ten_dstruong"].ToString();
            int mau = int.Parse(data.Rows[0]["mau"].ToString());

            // For example mau 1 gives false, 0 gives true and 2 falls through to kq, which is
            // true.
            if (mau == 1) return false;
            else
                if (mau == 0) return true; else return kq;
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        private static void Print()
        {
            // The info table is added once per data set; QueryData replaces DataSourceReport, so
            // after a refresh the next print adds a copy with the new dates.
            if (!DataSourceReport.Tables.Contains("TableInfo"))
                DataSourceReport.Tables.Add(tbInfo.Copy());

            ReportManager rpm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), 0);
            rpm.Preview(DataSourceReport);

        }
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            // Without a selected row F5 does nothing.
            if (oBrowse.ActiveRecord == null) return;
            try
            {
                // Where lọc treo load detail
                string where_0 = "(nxt=1 OR ma_ct='PXF') AND ma_ct<>'PNF'" + cmd.Parameters["@Condition"].Value.ToString();
                // @InGroup is a comma-separated list of column names; each adds a LIKE on the
                // selected row's value with quotes doubled, e.g. field ma_kho with value K'1 gives
                // " AND ma_kho LIKE 'K''1'".
                var fieldlist = cmd.Parameters["@InGroup"].Value.ToString().Split(',');
                DataRowView dtv = (oBrowse.ActiveRecord.DataItem as DataRowView);

                foreach (string fieldname in fieldlist)
                    where_0 += " AND " + fieldname + " LIKE '" + dtv[fieldname.Trim()].ToString().Trim().Replace("'", "''") + "'";


                // Chạy store đồng thời vs đẩy where vào giá trị advance - kiểu where advancde đỡ phải viết lại SP khi sửa Where - dùng biến @advance
                String[] broken = CommandInfo["store_proc"].ToString().Split('|');
                SqlCommand cmdDetail = new SqlCommand();

                // Uses part 1 of store_proc, so it needs at least two segments; the dates reuse
                // the strings already formatted for the main query.
                cmdDetail.CommandText = "EXEC " + broken[1] + " @ngay_ct1, @ngay_ct2, @advance";
                cmdDetail.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = cmd.Parameters["@StartDate"].Value;
                cmdDetail.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = cmd.Parameters["@EndDate"].Value;
                cmdDetail.Parameters.Add("@advance", SqlDbType.NVarChar).Value = where_0;


                DataSet dts = SysObj.ExcuteReader(cmdDetail);
                string vbrowse = "";
                // In both languages Ktra_mau false takes the whole Browse2 column and true takes
                // the second '|' segment of Browse1.
                if (M_LAN.Equals("V"))
                {
                    if (!Ktra_mau())
                        vbrowse = CommandInfo["VBrowse2"].ToString().Trim();
                    else vbrowse = (CommandInfo["VBrowse1"].ToString().Split('|'))[1].Trim();
                }
                else
                {
                    if (!Ktra_mau())
                        vbrowse = CommandInfo["EBrowse2"].ToString().Trim();
                    else vbrowse = (CommandInfo["EBrowse1"].ToString().Split('|'))[1].Trim();

                }
                FormBrowse frmMContract =
                    new FormBrowse(SysObj, dts.Tables[0].DefaultView, vbrowse);
                // The detail window closes on Esc and is read-only.
                frmMContract.frmBrw.EscToClose = true;
                frmMContract.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                frmMContract.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Chi tiet p.sinh" : "Details arising");
                frmMContract.frmBrw.LanguageID = "Poth1_2_2";
                frmMContract.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors are logged through ErrorLog rather than shown directly.
                ErrorLog.CatchMessage(ex);
            }

        }
        //Hàm load tempelate
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            DataSet ods = SysObj.ExcuteReader(cmd);
            DataTable tb = ods.Tables[0];
            // The table is detached from its data set before being bound.
            ods.Tables.Remove(tb);

            //Xoa template cu
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();

            FieldLayout oFieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, tb);

            //đưa data mới tạo vào template rồi add vào frm

            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(oFieldLayout);
            oBrowse.frmBrw.oBrowse.DataSource = tb.DefaultView;
            // Old summary definitions are dropped before UpdateSumaryFields and SetActiveRecord
            // run on the new view.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();

        }

        /// <summary>
        /// First load hands off to CallGridVouchers, which opens the grid; later calls rebind the
        /// existing grid in place.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, string outgroup, string ingroup, string ma_vt)
        {
            try
            {
                if (isFirstLoad)
                    CallGridVouchers(StartDate, EndDate, filter, outgroup, ingroup, ma_vt);
                else
                {
                    string[] broken = CommandInfo["store_proc"].ToString().Split('|');

                    // Replacing cmd makes F5 and LoadTemplate follow the new filter and dates.
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + broken[0] + " @StartDate, @EndDate, @Condition,@OutGroup,@InGroup,@ma_vt";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@OutGroup", SqlDbType.NVarChar).Value = outgroup;
                    cmd.Parameters.Add("@InGroup", SqlDbType.NVarChar).Value = ingroup;
                    cmd.Parameters.Add("@ma_vt", SqlDbType.NVarChar).Value = ma_vt;

                    DataSet ods = SysObj.ExcuteReader(cmd);
                    DataTable dtData = ods.Tables[0];
                    ods.Tables.Remove(dtData);
                    // The remaining tables become the report data; this new set has no TableInfo,
                    // so the next print adds the fresh tbInfo.
                    DataSourceReport = ods;
                    tbInfo = CreateTableInfo(StartDate, EndDate);

                    // The edit button is disabled after each refresh.
                    var ctrl = oBrowse.frmBrw.ToolBar.FindName("btnEdit");
                    (ctrl as System.Windows.Controls.Button).IsEnabled = false;


                    oBrowse.ObrowseView = dtData.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the filter form's current values and re-queries without reopening the grid.
            string filter = _frmLoc.GetFilter();

            //ListOfValues Ingroup, Outgroup
            string s = _frmLoc.txtNhom.GetListIndex();
            // GetListIndex returns the selected item indexes as comma-separated text.
            string[] group = s.Split(',');

            string outgroup = "";
            string ingroup = "";

            string ma_vt = "";

            if (!string.IsNullOrEmpty(_frmLoc.txtMaVT.Text)) ma_vt = _frmLoc.txtMaVT.Text.ToString();
            // When index 0 is selected, ingroup is item 0's value alone and outgroup stays empty.
            if (group.Contains("0")) ingroup = ((ComboBoxDataItem)(_frmLoc.txtNhom.Items[0] as ExComboBoxDataItem)).Value.ToString();
            else
            {
                // Otherwise items 1 onward are split by selection; with values A, B, C and
                // selection "1,3", ingroup becomes "A,C" and outgroup "B".
                for (int i = 1; i < _frmLoc.txtNhom.Items.Count; i++)
                {
                    if (group.Contains(i.ToString())) ingroup += ((ComboBoxDataItem)(_frmLoc.txtNhom.Items[i] as ExComboBoxDataItem)).Value.ToString() + ",";
                    else outgroup += ((ComboBoxDataItem)(_frmLoc.txtNhom.Items[i] as ExComboBoxDataItem)).Value.ToString() + ",";
                }

                // Drops the trailing comma left by the loop.
                if (!string.IsNullOrEmpty(ingroup))
                    ingroup = ingroup.Substring(0, ingroup.Length - 1);
                if (!string.IsNullOrEmpty(outgroup))
                    outgroup = outgroup.Substring(0, outgroup.Length - 1);
            }

            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, outgroup, ingroup, ma_vt);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the form as a reload, so its later actions are not treated as the first load.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus is set at Background priority, after the form has been made visible.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.TxtStartDateTime.Focus();
            }), DispatcherPriority.Background);

            // Closing is cancelled and the form hidden instead, so the same instance keeps its
            // values for CTRL_R and later CTRL_L.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };

        }

        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            string manage = Process.GetCurrentProcess().ProcessName;

            // Shuts the application down unless the process is named ZalnoVel.
            if (!manage.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
    }
}

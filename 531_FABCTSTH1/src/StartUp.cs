using System;
using System.Data;
using System.Windows;
using JalroTra;
using System.Data.SqlClient;
using SysLib;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using System.Diagnostics;
using SmReport;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

namespace FABCTSTH1
{
    public class StartUp : StartupBase
    {
        public override void Run()
        {
            Namespace = "FABCTSTH1";
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // Without a command row the report cannot be built, so it stops here.
            if (CommandInfo == null)
            {
                ExMessageBox.Show(270, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                                                                                       MessageBoxButton.OK,
                                                                                       MessageBoxImage.Information);
                // When hosted in ZalnoVel, the host keeps running and only this command ends.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            
            DataTable dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("nam", typeof(int));
            dtFilter.Columns.Add("ky", typeof(int));
            DataRow rFilter = dtFilter.NewRow();
            // The year defaults to the current clock year, but the period comes from the system
            // variable M_THANG1.
            rFilter["nam"] = nYear;
            rFilter["ky"] = SysObj.GetSysVar("M_THANG1");
            dtFilter.Rows.Add(rFilter);

            if (CommandInfo != null)
            {
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);

                _Form.DataContext = dtFilter;
                _Form.BindingSysObj = SysObj;
                _Form.Title = (SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString()));
                // ShowDialog blocks, so the report is loaded from the filter form's actions.
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Lấy DataTable thông tin của report
        /// </summary>
        /// <param name="nam">Năm</param>
        /// <param name="ky">Kỳ trong năm</param>
        /// <param name="dau_cuoi">Kiểu 0 :đầu kỳ, 1.cuối kỳ</param>
        /// <returns></returns>
        public static DataTable CreateTableInfo(object nam, object ky, object dau_cuoi)
        {
            DataTable dtInfo = new DataTable();
            dtInfo.TableName = "tbInfo";
            DataColumn dcNam = new DataColumn("Nam", typeof(string));
            dcNam.DefaultValue = nam;
            dtInfo.Columns.Add(dcNam);

            DataColumn dcKy = new DataColumn("Ky", typeof(string));
            // Pads a one-character period to two digits: 3 becomes "03", while 12 stays "12".
            dcKy.DefaultValue = (ky.ToString().Trim().Length > 1) ? ky : "0" + ky;
            dtInfo.Columns.Add(dcKy);

            DataColumn dcDauCuoi = new DataColumn("Dau_cuoi", typeof(string));
            dcDauCuoi.DefaultValue = dau_cuoi;
            dtInfo.Columns.Add(dcDauCuoi);
            
            dtInfo.Columns.Add("t_nguyen_gia", typeof(decimal));
            dtInfo.Columns.Add("t_gt_da_kh", typeof(decimal));
            dtInfo.Columns.Add("t_gt_cl", typeof(decimal));

            // Totals count only rows with ftag = 0. Compute returns DBNull when no row matches, so
            // an empty result gives 0 instead of failing the decimal conversion.
            decimal nguyen_gia = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(ngia1)", "ftag = 0") == DBNull.Value ? 0 : DataSourceReport.Tables["tbDetail"].Compute("Sum(ngia1)", "ftag = 0")),
                 gt_da_kh = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh1)", "ftag = 0") == DBNull.Value ? 0 : DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh1)", "ftag = 0")),
                 gt_cl = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl1)", "ftag = 0") == DBNull.Value ? 0 : DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl1)", "ftag = 0"));

            DataRow dtRow = dtInfo.NewRow();
            dtRow["t_nguyen_gia"] = nguyen_gia;
            dtRow["t_gt_da_kh"] = gt_da_kh;
            dtRow["t_gt_cl"] = gt_cl;
            dtInfo.Rows.Add(dtRow);

            return dtInfo;
        }
        /// <summary>
        /// Hàm cập nhật dữ liệu và hiển thị; Gọi đến SQL StoreProc trả về dữ liệu
        /// </summary>
        /// <param name="isFirstLoad">Lần hiển thị báo cáo là lần đầu tiên? => true: lần đầu hiển thị ngược lại =>false: Tiếp tực tiến trình</param>
        /// <param name="Nam">Năm</param>
        /// <param name="Ky">Kỳ</param>
        /// <param name="Dau_Cuoi">Đầu kỳ, cuối kỳ</param>
        /// <param name="ma_bpts">Bộ phận, sản phẩm</param>
        /// <param name="group">Kiểu nhóm</param>
        /// <param name="detail">Kiểu chi tiết</param>
        /// <param name="DkLoc">Dieu kien loc</param>
        public static void CallReport(bool isFirstLoad, object Nam, object Ky, object Dau_Cuoi, string ma_bpts, string group, string detail, string DkLoc, int mau_bc)
        {
            try
            {
                DataTable dtDetail = new DataTable();
                cmd = new SqlCommand();
                // The parameter order must match the procedure's positional parameters, because
                // the call names the procedure and lists the parameters in sequence.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString()
                    + " @nNam,@nKy,@nDau_Cuoi,@ma_bpts,@sDkLoc,@group,@detail";
                cmd.Parameters.Add("@nNam", SqlDbType.Int).Value = Nam;
                cmd.Parameters.Add("@nKy", SqlDbType.Int).Value = Ky;
                cmd.Parameters.Add("@nDau_Cuoi", SqlDbType.Int).Value = Dau_Cuoi;
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                cmd.Parameters.Add("@sDkLoc", SqlDbType.NVarChar).Value = DkLoc;
                cmd.Parameters.Add("@group", SqlDbType.Char).Value = group;
                cmd.Parameters.Add("@detail", SqlDbType.Char).Value = detail;

                // There are many style for display report and we have to select one of them
                string table_show = GetTableShow(mau_bc);

                DataSet dsOutput;
                switch (detail)
                {
                    case "1":
                        // Only the "ma:100:h" column spec is rewritten, and the list name it gets
                        // depends on the detail kind. Other detail values leave the layout string
                        // unchanged.
                        table_show = table_show.Replace("ma:100:h" ,"ma:dm=dmplts:100:h");
                        break;
                    case "2":
                        table_show = table_show.Replace("ma:100:h", "ma:dm=dmbpts:100:h");
                        break;
                    case "3":
                        table_show = table_show.Replace("ma:100:h", "ma:dm=dmnhomts:100:h");
                        break;
                    case "4":
                        table_show = table_show.Replace("ma:100:h", "ma:dm=dmtk:100:h");
                        break;
                }

                // On the first load the browse window and its key handlers are created once. Later
                // loads rebuild the layout on the existing window, so the handlers are not
                // attached again.
                if (isFirstLoad)
                {
                    dsOutput = SysObj.ExcuteReader(cmd);
                    dtDetail = dsOutput.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is detached from the
                    // reader's set before being added to DataSourceReport.
                    dsOutput.Tables.Remove(dtDetail);
                    DataSourceReport = new DataSet();
                    dtDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dtDetail);
                    // CreateTableInfo reads DataSourceReport.Tables["tbDetail"], so the detail
                    // table must be added before this call.
                    DataSourceReport.Tables.Add(CreateTableInfo(Nam, Ky, Dau_Cuoi).Copy());
                    oBrowse = new FormBrowse(SysObj, dtDetail.DefaultView, table_show);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    // The grid is read-only. Its data changes only through a reload.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString());
                    // Rows with ftag "0" are colored, and these are the same rows that are summed
                    // in CreateTableInfo.
                    oBrowse.SetRowColorByTag("ftag", "0");
                }
                else
                {
                    dsOutput = SysObj.ExcuteReader(cmd);
                    dtDetail = dsOutput.Tables[0];
                    dsOutput.Tables.Remove(dtDetail);
                    
                    dtDetail.TableName = "tbDetail";
                    
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtDetail);
                    // The info table is built after tbDetail is in place, because its totals come
                    // from the newly loaded rows.
                    DataSourceReport.Tables.Add(CreateTableInfo(Nam, Ky, Dau_Cuoi).Copy());

                    #region // Vẽ lại lưới Browse
                    // The old layout is cleared because a different report style or detail kind
                    // can change the columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fl;
                    fl = SysFunc.CreateFieldLayout(
                                                          SysObj, oBrowse.DataGrid as BasicGridView, table_show, dtDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, table_show);
                    oBrowse.DataGrid.DataSource = dtDetail.DefaultView;
                    // The old summaries are cleared before they are rebuilt, so the totals reflect
                    // the new layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    #endregion
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FABCTSTH1_1"; // Dynamic Language for this application
                    // ShowDialog blocks until the browse window closes. Only then is the filter
                    // form closed.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers get no signal that the load
                // failed.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// &lt; Ctrl + L &gt;Sự kiện xảy ra khi &lt; Ctrl + L &gt;được nhấn trong trang báo cáo
        /// </summary>
        /// <remarks>Hiển thị form lọc dữ liệu</remarks>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Focus is deferred at Background priority so it runs after the form has been shown
            // and laid out.
            _Form.Dispatcher.BeginInvoke((Action)(() => { _Form.txtNam.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse window is open, closing is cancelled and the form is hidden instead,
            // so the same instance and its entries can be shown again.
            _Form.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _Form.Visibility = Visibility.Hidden; };
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads the report with the values currently in the filter form and reuses the open
            // grid.
            CallReport(false,
                      _Form.txtNam.Value,
                      _Form.txtKy.Value,
                      _Form.txtDaukyCuoiky.Value,
                      _Form.txtBpTS.Text.Trim(),
                      _Form.txtKieuBc.Value.ToString(),
                      _Form.txtKieuBc2.Value.ToString(),
                      _Form.GetStringCondition(),
                      Convert.ToInt16(_Form.cbmau_bc.Value)
                       );
        }

        /// <summary>
        /// F7 button in print report ( Define techical of print report
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        // Cau lenh in bao cao
        private static void Print()
        {
            // The user's grid filter is applied to tbDetail before the preview and reset
            // afterwards. The printout matches what is shown, and the grid keeps its full data.
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // Biến đổi dataset theo dữ liệu và câu điều kiện mà user đã dùng
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            // Xem báo cáo trước khi in
            rpt.Preview(DataSourceReport);
            // Sync to default view again
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Lấy tên bảng hiển thị trên báo cáo
        /// </summary>
        /// <param name="KindReport">Kiểu hiển thị báo cáo</param>
        /// <returns>Tên bảng</returns>
        public static string GetTableShow(int KindReport)
        {
            string type_Report = string.Empty;
            // Any language code other than "V" uses the English layouts.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    // A report style other than 0 or 1 returns an empty string.
                    switch (KindReport)
                    {
                        case 0: type_Report = CommandInfo["Vbrowse1"].ToString(); break;
                        case 1: type_Report = CommandInfo["Vbrowse2"].ToString(); break;
                    } break;

                default: // English find from CommandInfo DataRow
                    switch (KindReport)
                    {
                        case 0: type_Report = CommandInfo["Ebrowse1"].ToString(); break;
                        case 1: type_Report = CommandInfo["Ebrowse2"].ToString(); break;
                    } break;
            }
            return type_Report;
        }   

        #region // Utility

        /// <summary>
        /// &lt;Filter&gt; Ép kiểu an toàn cho dữ liệu
        /// </summary>
        /// <param name="value">Số cần ép kiểu khi giá trị null sẽ thành 0</param>
        /// <returns>kiểu decimal dvt_mat_hang mặc định là 0</returns>
        private static decimal DecimalTryParse(object value)
        {
            // Returns 0 for null or for text that does not parse as a decimal.
            decimal dResult = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out dResult);
            return dResult;
        }

        #endregion

        /// <summary>
        /// Object chứa Data source cho lưới browse
        /// </summary>
        public static DataSet DataSourceReport = new DataSet(); // object chứa dữ liệu lưới browse
        public static DataSet dsGlbk2 = new DataSet();
        /// <summary>
        /// Loại file xem Preview
        /// </summary>
        static int KindStyleReport = -1; // giá trị khởi tạo để xác định kiểu báo cáo cần hiển thị
        public static System.DateTime M_ngay_ct0;
        /// <summary>
        /// Năm thời điểm hiện tại của hệ thống
        /// </summary>
        /// <remarks>Dùng cho các trường hợp để hiển thị dữ liệu mặc định của năm</remarks>
        static int nYear = DateTime.Now.Year;
        /// <summary>
        /// Kỳ thời điểm hiện tại của hệ thống
        /// </summary>
        /// <remarks>Dùng cho các trường hợp để hiển thị dữ liệu mặc định của kỳ</remarks>
        static int nKy = DateTime.Now.Month;

        /// <summary>
        /// Tiêu đề của browse (Lấy giá trị của cột Title trong bảng sys_command tương ứng với câu command nhập từ Sysobj)
        /// </summary>
        public static string Title = "";
        /// <summary>
        /// Bảng cần lấy danh mục sản phẩm
        /// </summary>
        public static string TableList = "v_dmts";

        public static System.Data.DataRow CommandInfo;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        private static FrmFilter _Form;
        private static bool browseClosed;
        private static SqlCommand cmd = new SqlCommand();
        private static FormBrowse oBrowse;
    }
}

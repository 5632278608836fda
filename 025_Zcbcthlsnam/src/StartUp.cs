/*
 * Drives the report. Run loads the command row and opens FrmLoc, whose OK button calls
 * CallGridVouchers; that runs the first stored procedure named in store_proc and shows its detail
 * table in a FormBrowse grid. In that grid, F5 opens a second procedure's detail for the selected
 * project, Ctrl+R re-executes the saved command into the same grid, and F7 opens FrmIn on a copy
 * of the report data. These share static state (CommandInfo, cmd, dsReport, oBrowse, _frmSearch),
 * so CallGridVouchers with isFirstLoad true must run before any refresh or hotkey handler.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SysLib;

namespace Zcbcthlsnam
{
    class StartUp : StartupBase
    {
        //----------------------------------------------------
        #region Private member

        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Filled from the M_MA_NT0 option on each Run, just as M_ngay_ct0 comes from the
        /// M_NGAY_KY1 system variable.
        /// </summary>
        public static string M_ma_nt0;
        /// <summary>
        /// Kept so the grid's hotkey handlers can read the filter values and CallGridVouchers can
        /// close the form after the grid.
        /// </summary>
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Command row for Menu_Id: null until Run loads it, and also read by FrmIn for rep_file.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Built only on the first load; a refresh re-executes it with its original parameter
        /// values.
        /// </summary>
        private static SqlCommand cmd;
        public static string parameter = "";

        #endregion
        // --------------------------------------------------
        #region Startup Define

        public override void Run()
        {
            // Loads the command row for Menu_Id and opens the filter form; ShowDialog blocks until
            // that form closes. Outside a host process named ZalnoVel the application then shuts
            // down, also when the command row is missing.
            Namespace = "Zcbcthlsnam";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }
                parameter = CommandInfo["parameter"].ToString();
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                // The title uses bar for language V and bar2 otherwise, passed through Cat_Dau.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion


        //----------------------------------------------------
        #region Startup methods

        public static DataSet dsReport = new DataSet();

        /// <summary>
        /// Hàm đưa ra Grid_card lựa chọn chứng từ theo cứ liệu đầu vào là:
        /// isFirstLoad="true" và dateStart, dateEnd, ma_vv theo quyết định của business class
        /// còn isFirstLoad="false" thì duyệt cấu trúc bảng động của store_proc
        /// </summary>
        /// <param name="isFirstLoad">lần chọn đầu tiên là true hay sau đó là false</param>
        /// <param name="StartDate">ngày lọc chứng từ từ</param>
        /// <param name="EndDate">ngày lọc chứng từ đến</param>
        /// <param name="ma_vv">mã dự án</param>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string ma_vv, string ma_dvcs, bool KindReport)
        {
            try
            {
                DataTable drSource;
                string columns;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // store_proc holds procedure names separated by '|': part 0 is used here and
                    // part 1 in oBrowse_F5. Values are placed positionally in the Exec text, so
                    // the order Ma_vv, TuNgay, DenNgay, Ma_dvcs must match the procedure.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Ma_vv, @TuNgay, @DenNgay, @Ma_dvcs";
                    cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = ma_vv.Trim();
                    // Dates are sent as yyyyMMdd text, or as an empty string when the value prints
                    // as empty.
                    cmd.Parameters.Add("@TuNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = ma_dvcs;

                    dsReport = SysObj.ExcuteReader(cmd);
                    // The grid gets a copy of table 1, so the grid source and dsReport hold
                    // separate tables.
                    drSource = dsReport.Tables[1].Copy();
                    dsReport.Tables[0].TableName = "tbDien_giai";
                    dsReport.Tables[1].TableName = "tbDetail";
                    drSource.TableName = "tbDetail";
                    columns = "";
                    // KindReport true reads v_Browse or e_Browse and false reads the _nt variants;
                    // language V takes the v_ columns and any other language the e_ ones.
                    if (KindReport)
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            columns = dsReport.Tables["tbDien_giai"].Rows[0]["v_Browse"].ToString().Trim();
                        else
                            columns = dsReport.Tables["tbDien_giai"].Rows[0]["e_Browse"].ToString().Trim();
                    }
                    else
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            columns = dsReport.Tables["tbDien_giai"].Rows[0]["v_Browse_nt"].ToString().Trim();
                        else
                            columns = dsReport.Tables["tbDien_giai"].Rows[0]["e_Browse_nt"].ToString().Trim();
                    }
                    
                    oBrowse = new FormBrowse(SysObj, drSource.DefaultView, columns);

                    //Sự kiện alt+F7 cho phép in hoặc kết xuất dữ liệu
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;

                    // Cells in the result grid cannot be edited.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                }
                else
                {
                    // The refresh reuses cmd, so the date and project arguments of this call do
                    // not reach the query; only KindReport changes which columns are shown.
                    dsReport.Tables.Clear();
                    dsReport = SysObj.ExcuteReader(cmd);
                    drSource = dsReport.Tables[1].Copy();
                    dsReport.Tables[0].TableName = "tbDien_giai";
                    dsReport.Tables[1].TableName = "tbDetail";
                    drSource.TableName = "tbDetail";
                    columns = "";
                    if (KindReport)
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            columns = dsReport.Tables["tbDien_giai"].Rows[0]["v_Browse"].ToString().Trim();
                        else
                            columns = dsReport.Tables["tbDien_giai"].Rows[0]["e_Browse"].ToString().Trim();
                    }
                    else
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                            columns = dsReport.Tables["tbDien_giai"].Rows[0]["v_Browse_nt"].ToString().Trim();
                        else
                            columns = dsReport.Tables["tbDien_giai"].Rows[0]["e_Browse_nt"].ToString().Trim();
                    }
                    // The field layout is rebuilt from the fresh column specification before
                    // rebinding, since the specification can differ from the first load's.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, columns, drSource));
                    oBrowse.frmBrw.oBrowse.DataSource = drSource.DefaultView;
                }
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Zcbcthlsnam_1";
                    // Blocks until the grid closes; the hidden filter form is then closed, which
                    // returns control to Run.
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Sự kiện chi tiết dự án khi ngầm định kiểu nhóm tìm kiếm By Vouchers
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            // Ignores F5 when no record is active or the active record is not a data record.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
            SqlCommand cmd = new SqlCommand();
            // The second procedure takes its values in a different order: TuNgay, DenNgay, Ma_vv,
            // Ma_dvcs. The dates come from the filter form and the project code from the active
            // grid row.
            cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @TuNgay, @DenNgay, @Ma_vv, @Ma_dvcs";
            cmd.Parameters.Add("@TuNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(_frmSearch.TxtStartDateTime.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_frmSearch.TxtStartDateTime.Value);
            cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(_frmSearch.TxtEndDateTime.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_frmSearch.TxtEndDateTime.Value);
            cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim();
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = "";
            // The column specification is the detail part returned by GetTableShow.
            var currencyBrowse = new FormBrowse(SysObj, SysObj.ExcuteReader(cmd).Tables[0].DefaultView, GetTableShow(KindStyleReport, true));
            currencyBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            currencyBrowse.SetRowColorByTag("ftags", "1");
            // Esc closes this detail window through the sender's frmBrw.
            currencyBrowse.Esc += oBrowse_Esc;
            String title = SysFunc.Cat_Dau("Chi tiet phat sinh cua " + oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells["ten_vv"].Value.ToString().Trim());
            String toal = "Tổng cộng:";

            // English switches the title to use ten_vv2; any other language keeps the Vietnamese
            // title built above.
            if (StartupBase.M_LAN.Equals("E"))
            {
                title = SysFunc.Cat_Dau("Details arise of " + oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells["ten_vv2"].Value.ToString().Trim());
                toal = "Total:";
            }
            currencyBrowse.frmBrw.Title = title;
            currencyBrowse.frmBrw.LanguageID = "ZCCOTHDTOAN_2";
            currencyBrowse.ShowDialog();
        }
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((FormBrowse)sender).frmBrw.Close();
        }

        /// <summary>
        /// Thực hiện lọc chứng từ theo form grid
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            // Same template rule as FrmLoc: the value "1" means KindReport false.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) KindReport = false;
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.txtMaDuAn.Text.Trim(), "", KindReport);
        }

        //------ hien thi form in du lieu
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            FrmIn FrmIN = new FrmIn();
            // A copy is passed because FrmIn overwrites title fields in row 0 while printing,
            // which leaves dsReport intact for later F7 presses.
            FrmIN.dsPrint = dsReport.Copy();            
            FrmIN.ShowDialog();
        }

        #endregion
        // --------------------------------------------------
        #region Local Function
        private static string GetTableShow(int mau_bc, bool detail)
        {
            // Picks the browse column by language (Vbrowse for V, Ebrowse otherwise) and by
            // mau_bc, then splits it on '|'. It returns part 0 when detail is false and part 1
            // when true, e.g. "A|B" with detail true gives B. mau_bc must be 1 or 2; otherwise
            // Table stays null and indexing it throws.
            string tablename = string.Empty;
            string[] Table = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 1:
                            Table = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 2:
                            Table = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 1:
                            Table = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 2:
                            Table = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }
                    break;
            }
            if (!detail)
            {
                tablename = Table[0];
            }
            else
            {
                tablename = Table[1];
            }
            return tablename;
        }

        /// <summary>
        /// Template number that oBrowse_F5 passes to GetTableShow.
        /// </summary>
        private static int KindStyleReport = -1;

        #endregion
    }
}

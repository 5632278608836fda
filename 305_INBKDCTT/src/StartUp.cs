using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace INBKDCTT
{
    /// <summary>
    /// Entry of the invoice-status list: shows FormLoc, runs the command's procedure once per
    /// voucher code with the filter, the invoice type and the status as parameters, and shows the
    /// rows in a browse (Ctrl+R reload, Ctrl+L filter again, F7 print). Written in the pattern of
    /// the family's invoice lists (INBKSDHD, SOHDCDK), whose StartUp the FormLoc calls match.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// One row, StartDate and EndDate, filled by FormLoc for the printed header.
        /// </summary>
        public static DataTable dtInfo;
        public static string M_DVCS = string.Empty;
        /// <summary>
        /// The invoice voucher codes, PX7 too (FormLoc offers it for loai_hd 1); FormLoc accepts
        /// a ma_ct from the search grid only from this list.
        /// </summary>
        public static string DS_MA_CT_SDHD = "PXD,PXV,PXE,PX7";
        public static string strLan = string.Empty;

        static DataRow CommandInfo;
        static FormLoc _frmLoc;
        private static bool browseClosed;
        static FormBrowse oBrowse;
        static SqlCommand cmd;
        static int KindStyleReport = 0;

        public override void Run()
        {
            Namespace = "INBKDCTT";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

                dtInfo = new DataTable("TbInfo");
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);

                _frmLoc = new FormLoc();
                browseClosed = false;
                _frmLoc.BindingSysObj = SysObj;
                SysFunc.LoadIcon(_frmLoc);
                _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmLoc.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs the procedure once per code of ma_ct (all of DS_MA_CT_SDHD when empty) and merges
        /// the results into tbDetail, numbered in ngay_ct, so_ct order. The first load opens the
        /// browse and blocks in it; a reload rebuilds its layout.
        /// </summary>
        public static void LoadData(bool isFirstLoad, object StartDate, object EndDate, string filter, string ma_ct, int KindReport, int loai_hd, string trang_thai)
        {
            try
            {
                if (string.IsNullOrEmpty(ma_ct)) ma_ct = DS_MA_CT_SDHD;
                KindStyleReport = KindReport;

                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @ma_ct, @PhFilter, @Loai_hd, @Tinh_trang";
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
                cmd.Parameters.Add("@Loai_hd", SqlDbType.Int).Value = loai_hd;
                cmd.Parameters.Add("@Tinh_trang", SqlDbType.VarChar).Value = trang_thai.Trim();

                DataTable dtx = null;
                foreach (string ma in ma_ct.Split(','))
                {
                    if (ma.Trim() == "") continue;
                    cmd.Parameters["@ma_ct"].Value = ma.Trim();
                    DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                    if (dtx == null) dtx = dt.Copy();
                    else dtx.Merge(dt, false, MissingSchemaAction.Ignore);
                }
                if (dtx == null) return;

                dtx.DefaultView.Sort = "ngay_ct, so_ct";
                int i = 1;
                foreach (DataRowView x in dtx.DefaultView) x["stt"] = i++;
                dtx = dtx.DefaultView.ToTable();
                dtx.AcceptChanges();
                dtx.TableName = "tbDetail";

                if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
                if (DataSourceReport.Tables.Contains("TbInfo")) DataSourceReport.Tables.Remove("TbInfo");
                DataSourceReport.Tables.Add(dtx);
                DataSourceReport.Tables.Add(dtInfo.Copy());

                string tableShow = GetTableShow(KindReport);
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse(SysObj, dtx.DefaultView, tableShow);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "INBKDCTT_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmLoc.Close();
                }
                else
                {
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, dtx);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                    oBrowse.DataGrid.DataSource = dtx.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Vbrowse1/Ebrowse1 for form 0, Vbrowse2/Ebrowse2 for form 1, by the language option.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string prefix = strLan.Equals("V") ? "Vbrowse" : "Ebrowse";
            return CommandInfo[prefix + (KindReport == 1 ? "2" : "1")].ToString();
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, _frmLoc.ma_ct_filter,
                int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()), int.Parse(_frmLoc.txtloai_hd.Value.ToString()), _frmLoc.txtTrangThai.Text);
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            _frmLoc.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmLoc.Visibility = Visibility.Hidden; };
        }

        /// <summary>
        /// Prints tbDetail as filtered in the grid, with TbInfo for the header.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rm.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
    }
}

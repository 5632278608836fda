using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport4;
using Infragistics.Windows.DataPresenter;

namespace ZCCOBCTDTT3
{
    /// <summary>
    /// The payment-progress report by project (after its sibling ZCCOBCTDTT2): the filter FrmLoc
    /// asks the date, the project, the unit and the template; CallGridVouchers runs the command's
    /// procedure and shows the result in a FormBrowse, where Ctrl+R refreshes, Ctrl+L returns to
    /// the filter and F7 prints.
    /// </summary>
    class StartUp : StartupBase
    {
        public static DataSet dsReport = new DataSet();
        public static DataRow CommandInfo;
        public static DataTable tbinfo;
        static int KindStyleReport = -1;
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        private static SqlCommand cmd;

        public override void Run()
        {
            Namespace = "ZCCOBCTDTT3";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }
                FrmLoc.CommandInfo = CommandInfo;
                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The first load builds the command and the browse; later calls (Ctrl+R) rerun the same
        /// command with the new values and refresh the grid in place. The date goes as yyyyMMdd
        /// text ("" when empty), the project code and the filter text as they come.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, string ma_du_an, string filter, bool KindReport)
        {
            try
            {
                string denNgay = StartDate == null || string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @DenNgay, @Ma_du_an, @Filter";
                    cmd.Parameters.Add("@DenNgay", SqlDbType.VarChar).Value = denNgay;
                    cmd.Parameters.Add("@Ma_du_an", SqlDbType.NVarChar).Value = ma_du_an;
                    cmd.Parameters.Add("@Filter", SqlDbType.NVarChar).Value = filter;
                    KindStyleReport = KindReport ? 1 : 2;
                }
                else
                {
                    cmd.Parameters["@DenNgay"].Value = denNgay;
                    cmd.Parameters["@Ma_du_an"].Value = ma_du_an;
                    cmd.Parameters["@Filter"].Value = filter;
                    KindStyleReport = KindReport ? 1 : 2;
                }
                SetInfo(StartDate, ma_du_an);

                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                DataTable temp = dsReport.Tables["tbDetail"].Copy();
                dsReport.Tables.Add(tbinfo.Copy());
                string tableShow = GetTableShow();

                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse(SysObj, temp.DefaultView, tableShow);
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "ZCCOBCTDTT3_1";
                    oBrowse.ShowDialog();
                    // The browse is modal: the filter closes once it is closed.
                    _frmSearch.Close();
                }
                else
                {
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout layout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, temp);
                    oBrowse.DataGrid.FieldLayouts.Add(layout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                    oBrowse.DataGrid.DataSource = temp.DefaultView;
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The report's heading: the date and the project with its names from the filter.
        /// </summary>
        private static void SetInfo(object StartDate, string ma_du_an)
        {
            tbinfo = new DataTable("tbInfo");
            tbinfo.Columns.Add("ngay_ct");
            tbinfo.Columns.Add("ma_vv");
            tbinfo.Columns.Add("ten_vv");
            tbinfo.Columns.Add("ten_vv2");
            DataRow du_an = _frmSearch != null ? _frmSearch.txtMaDuAn.RowResult : null;
            tbinfo.Rows.Add(StartDate == null || string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate),
                ma_du_an,
                du_an != null ? du_an["ten_vv"].ToString().Trim() : "",
                du_an != null ? du_an["ten_vv2"].ToString().Trim() : "");
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                // The filter is hidden, not closed, so it keeps its values for the next refresh.
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool isReport = !_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1");
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.txtMaDuAn.Text.Trim(), _frmSearch.GetFilter(), isReport);
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpMng = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rpMng.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        public static string GetTableShow()
        {
            return M_LAN == "V" ? CommandInfo["vbrowse1"].ToString() : CommandInfo["ebrowse1"].ToString();
        }
    }
}

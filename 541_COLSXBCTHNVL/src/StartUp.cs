using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace COLSXBCTHNVL
{
    /// <summary>
    /// Module entry, in the shape of the CO family's report StartUps (151_COTDTH2, 319_COLSXBCPBNVL):
    /// reads the menu command, shows the filter COLSXBCTHNVLLoc (cost element and its accounts,
    /// period and year, cost type, department, production order, unit, report form, detail
    /// filter); on OK runs the command's store_proc with those values as parameters and shows the
    /// rows in a browse (browse 1 for form 1, else browse 2), with F7 print, Ctrl+R reload and
    /// Ctrl+L filter again (the filter's OK then calls GenSql and oBrowse_CTRL_R).
    /// </summary>
    public class StartUp : StartupBase
    {
        public static int _ky1, _nam1;
        private static DataRow drCommandInfo;
        private DataTable dtFilter;
        private COLSXBCTHNVLLoc loc;
        private FormBrowse oBrowse;
        private SqlCommand cmdQuery;
        private DataSet dsReport;

        public override void Run()
        {
            Namespace = "COLSXBCTHNVL";
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            // Row 0 is the filter's DataContext; its DateChanged writes ky1 and nam1 and reads so_the_ts.
            _ky1 = DateTime.Now.Month;
            _nam1 = DateTime.Now.Year;
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("so_the_ts", typeof(string));
            dtFilter.Rows.Add(_ky1, _nam1, "");

            loc = new COLSXBCTHNVLLoc();
            loc.DisplayLanguage = M_LAN;
            loc.BindingSysObj = SysObj;
            loc.DataContext = dtFilter;
            loc.XuLy = this;
            loc.txtPeriod1.Value = _ky1;
            loc.txtYear1.Value = _nam1;
            List<ComboBoxDataItem> mau = new List<ComboBoxDataItem>();
            mau.Add(new ComboBoxDataItem(1, M_LAN == "V" ? "Mẫu tiền hạch toán" : "Base currency"));
            mau.Add(new ComboBoxDataItem(2, M_LAN == "V" ? "Mẫu ngoại tệ" : "Foreign currency"));
            loc.cbMau_bc.ItemsSource = mau;
            loc.cbMau_bc.DisplayMemberPath = "DisplayText";
            loc.cbMau_bc.ValuePath = "Value";
            loc.cbMau_bc.Value = 1;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString());
            SysFunc.LoadIcon(loc);
            loc.ShowDialog();
            if (!loc.IsOK)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            GenSql();
            dsReport = SysObj.ExcuteReader(cmdQuery);
            if (dsReport == null || dsReport.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            oBrowse = new FormBrowse(SysObj, dsReport.Tables[0].DefaultView, BrowseFields());
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "COLSXBCTHNVL_1";
            oBrowse.ShowDialog();

            // Closing the browse window ends a standalone run.
            if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                Application.Current.Shutdown();
        }

        /// <summary>The first '|' part of browse 1 (form 1) or browse 2 in the user's language.</summary>
        private string BrowseFields()
        {
            string column = (M_LAN == "V" ? "Vbrowse" : "Ebrowse") + (Convert.ToInt32(loc.cbMau_bc.Value) == 1 ? "1" : "2");
            return drCommandInfo[column].ToString().Split('|')[0];
        }

        /// <summary>
        /// The call of the command's store_proc with the filter's values as parameters: cost
        /// element and accounts, period (_ky1) and year (_nam1), cost type, department, production
        /// order and unit as prefixes, and the detail filter when it holds a condition.
        /// </summary>
        public void GenSql()
        {
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Trim());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ma_ytcp", SqlDbType.VarChar).Value = loc.txtMa_ytcp.Text.Trim() + "%";
            cmdQuery.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = loc.txttk_no.Text.Trim();
            cmdQuery.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = loc.txttk_co.Text.Trim();
            cmdQuery.Parameters.Add("@Tk_dd", SqlDbType.VarChar).Value = loc.txttk_dd.Text.Trim();
            cmdQuery.Parameters.Add("@nam", SqlDbType.Int).Value = _nam1;
            cmdQuery.Parameters.Add("@thang", SqlDbType.Int).Value = _ky1;
            cmdQuery.Parameters.Add("@Loai_cp", SqlDbType.VarChar).Value = Convert.ToString(loc.txtloai_cp.Value).Trim();
            cmdQuery.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = loc.txtma_bpht.Text.Trim() + "%";
            cmdQuery.Parameters.Add("@So_lsx", SqlDbType.VarChar).Value = loc.txtSo_lsx.Text.Trim() + "%";
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMDVCS.Text.Trim() + "%";
            loc.GridSearch._GenerateSQLString();
            string advance = loc.GridSearch.arrStrFilter == null ? "" : loc.GridSearch.arrStrFilter[0];
            if (!string.IsNullOrEmpty(advance) && advance.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.NVarChar).Value = advance;
        }

        /// <summary>Reruns the query and rebinds the grid with the layout of the chosen form.</summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsReport == null || ds == null || ds.Tables.Count == 0)
                return;
            dsReport = ds;
            string fields = BrowseFields();
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fields, dsReport.Tables[0]);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fields);
            oBrowse.DataGrid.DataSource = dsReport.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() => { loc.txtMa_ytcp.IsFocus = true; }), System.Windows.Threading.DispatcherPriority.Background);
            loc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpt = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, 0);
            rpt.Preview(dsReport);
        }
    }
}

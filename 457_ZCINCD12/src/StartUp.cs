using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace ZCINCD12
{
    /// <summary>
    /// Stock in/out/balance report for projects: FrmLoc adds tbInfo to DataSourceReport and calls
    /// QueryData with the dates, the two filters (documents, opening balances), the kind, the
    /// report form and the layout; the command's store_proc fills tbDetail (and tbSum when it
    /// returns a second table), shown in the browse. F7 prints, Ctrl+R runs again, Ctrl+L
    /// reopens the filter. The shape of 197_Inlotcd1's StartUp, which takes the same QueryData.
    /// </summary>
    class StartUp : StartupBase
    {
        private static FrmLoc _frmSearch;
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        private static SqlCommand cmd;
        private static int KindStyleReport = 1;
        private static int KindPrint = 1;

        public static DataSet DataSourceReport = new DataSet();
        public static DataRow CommandInfo;
        public static string TableList = "v_INCD1";

        public override void Run()
        {
            Namespace = "ZCINCD12";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null) return;
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        public static void QueryData(bool isFirstLoad, object SDate, object EDate, string filter, string filterSD, string kind, bool KReport, int KPrint)
        {
            try
            {
                KindStyleReport = KReport ? 1 : 2;
                KindPrint = KPrint;
                string startDate = string.IsNullOrEmpty(SDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)SDate);
                string endDate = string.IsNullOrEmpty(EDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EDate);

                cmd = new SqlCommand("Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate, @EndDate, @Condition, @kind, @ConditionSD");
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = startDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = endDate;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@kind", SqlDbType.Char, 1).Value = kind;
                cmd.Parameters.Add("@ConditionSD", SqlDbType.NVarChar).Value = filterSD;
                LoadTables();

                string tableShow = GetTableShow();
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse(SysObj, DataSourceReport.Tables["tbDetail"].DefaultView, tableShow);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "ZCINCD12_br";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
                else
                {
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    oBrowse.DataGrid.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, DataSourceReport.Tables["tbDetail"]));
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                    oBrowse.DataGrid.DataSource = DataSourceReport.Tables["tbDetail"].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs cmd and puts its first table as tbDetail (and its second, if any, as tbSum) into
        /// DataSourceReport beside FrmLoc's tbInfo.
        /// </summary>
        private static void LoadTables()
        {
            DataSet ds = SysObj.ExcuteReader(cmd);
            if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
            if (DataSourceReport.Tables.Contains("tbSum")) DataSourceReport.Tables.Remove("tbSum");
            DataTable tbDetail = ds.Tables[0].Copy();
            tbDetail.TableName = "tbDetail";
            DataSourceReport.Tables.Add(tbDetail);
            if (ds.Tables.Count > 1)
            {
                DataTable tbSum = ds.Tables[1].Copy();
                tbSum.TableName = "tbSum";
                DataSourceReport.Tables.Add(tbSum);
            }
        }

        /// <summary>
        /// Browse 1 or 2 by the report form, and within it the layout KindPrint (1, 2, 3) names.
        /// </summary>
        private static string GetTableShow()
        {
            string column = (M_LAN.Equals("V") ? "Vbrowse" : "Ebrowse") + KindStyleReport;
            string[] layouts = CommandInfo[column].ToString().Split('|');
            int index = KindPrint - 1;
            return index >= 0 && index < layouts.Length ? layouts[index] : layouts[0];
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            LoadTables();
            oBrowse.DataGrid.DataSource = DataSourceReport.Tables["tbDetail"].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += delegate (object ss, CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rpm.Preview(DataSourceReport);
        }
    }
}

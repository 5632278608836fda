using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace COTDSO1
{
    /// <summary>
    /// The ledger of an account by free code (mã tự do), after its sibling Cotdsd1dk's StartUp:
    /// Run opens FrmLoc; its OK fills tbInfo and calls CallGridVouchers, which runs the menu
    /// command's store_proc with the criteria as parameters and shows the lines in a FormBrowse
    /// (F7 prints, Ctrl+L reopens the filter, Ctrl+R reads the data again).
    /// </summary>
    public class StartUp : StartupBase
    {
        public static FormBrowse oBrowse;
        public static FrmLoc _frmLoc;
        public static DataRow commandInfo;
        public static DataSet dsReport = new DataSet();
        public static int kindStyleReport = 1;
        static SqlCommand cmd;

        /// <summary>The one-row header of the print, filled by FrmLoc in this column order.</summary>
        public static DataTable tbInfo = CreateTableInfo();

        public override void Run()
        {
            StartupBase.Namespace = "COTDSO1";
            try
            {
                commandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (commandInfo == null) return;
                _frmLoc = new FrmLoc();
                _frmLoc.Title = SysFunc.Cat_Dau(commandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString());
                _frmLoc.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static DataTable CreateTableInfo()
        {
            DataTable table = new DataTable("tbInfo");
            foreach (string column in new[] { "ngay_ct1", "ngay_ct2", "tk", "ten_tk", "ten_tk2", "ma_nt0", "ma_td", "ten_td", "ten_td2" })
                table.Columns.Add(column, typeof(string));
            return table;
        }

        /// <summary>
        /// Runs store_proc for the account and free code over StartDate..EndDate. isPreload (report
        /// form 0) picks the first column set and print layout, else the second. The first call
        /// opens the browse and blocks until it closes; a later one refills it.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string tk, string ten_tk, string ma_td, string condition, string kieu_bc, bool isPreload)
        {
            kindStyleReport = isPreload ? 1 : 2;
            string fields = commandInfo[(M_LAN == "V" ? "Vbrowse" : "Ebrowse") + kindStyleReport].ToString().Split('|')[0];

            cmd = new SqlCommand("Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Tk, @Ma_td, @Kieu_bc, @Condition");
            cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
            cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk.Trim();
            cmd.Parameters.Add("@Ma_td", SqlDbType.VarChar).Value = ma_td.Trim();
            cmd.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = kieu_bc;
            cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = condition;
            ReadData();

            if (isFirstLoad)
            {
                oBrowse = new FormBrowse(SysObj, dsReport.Tables["tbDetail"].DefaultView, fields);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString() + ": " + tk.Trim() + " - " + ten_tk);
                oBrowse.frmBrw.LanguageID = "COTDSO1_0";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
            else
            {
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fields, dsReport.Tables["tbDetail"]);
                oBrowse.DataGrid.FieldLayouts.Add(fLayout);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fields);
                oBrowse.DataGrid.DataSource = dsReport.Tables["tbDetail"].DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
        }

        /// <summary>Runs cmd into dsReport: the first result as tbDetail, with a copy of tbInfo.</summary>
        private static void ReadData()
        {
            DataSet result = SysObj.ExcuteReader(cmd);
            dsReport = new DataSet();
            DataTable detail = result.Tables[0].Copy();
            detail.TableName = "tbDetail";
            dsReport.Tables.Add(detail);
            dsReport.Tables.Add(tbInfo.Copy());
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            ReadData();
            oBrowse.DataGrid.DataSource = dsReport.Tables["tbDetail"].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        /// <summary>Shows the filter window again; its OK then refreshes the open browse.</summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.condition = "1=1";
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            _frmLoc.Closing += delegate(object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            DataSet ds_F7 = dsReport.Copy();
            ReportManager oLocation = new ReportManager(SysObj, commandInfo["rep_file"].ToString().Trim(), kindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds_F7, "tbDetail");
            oLocation.Preview(ds_F7);
        }
    }
}

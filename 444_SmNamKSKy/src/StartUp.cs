using System;
using System.Linq;
using System.Data;
using SmErrorLib;
using LorlaNor;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using LordeVik;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
namespace SmNamKSKy
{
    public class App : System.Windows.Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
                #region Menu_Id
                StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "01.03.01";
                #endregion
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            StartUp dll = new StartUp();
            dll.Run();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
        }

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
namespace SmNamKSKy
{
    class StartUp : StartupBase
    {
        public static string sqlTableName = "dmstt";
        public static string SqlTableKey = "stt_rec";
        public static string SqlNonUpdate = "stt_rec,ngay_dn,ngay_ky1,ngay_ks_ky,ngay_dong_so";
        public static string currentSqlTableKeyValue = "2320";
        public static string SqlTableObjectName = "*";
        public static string TableName = "dmstt";
        public static DataRow CommandInfo = null;
        public static DataTable dt;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        static object[] arraySeletedCells = null;
        static System.Data.DataSet DsTrans = null;

        public override void Run()
        {
            StartupBase.Namespace = "SmNamKSKy";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(605, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                SqlCommand cmd = new SqlCommand(" Select " + SqlTableObjectName + " from " + sqlTableName);
                dt = Sql.ExcuteReader(cmd).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    FrmNamKSKy f = new FrmNamKSKy();
                    f.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() :
                    CommandInfo["bar2"].ToString());

                    f.DataContext = dt;
                    f.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        //Tính CDPS sổ
        public static void CalSd11(DateTime KDate)
        {
            if (!String.IsNullOrEmpty(CommandInfo["store_proc"].ToString().Trim()))
            {
                //Tính CDPS sổ
                string[] object_sp = CommandInfo["store_proc"].ToString().Split(new char[] { ';' });
                string sp = "";
                for (int i = 0; i < object_sp.Length; i++)
                    sp = sp + "Exec " + object_sp[i] + " '" + String.Format("{0:yyyyMMdd}", KDate) + "';";

                SqlCommand cmd = new SqlCommand(sp);
                Sql.ExcuteNonQuery(cmd);
            }
        }

        static public void Ks_theo_ct()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "WITH CTE AS ( SELECT a.stt, a.ma_ct, " +
                             " ISNULL(b.ma_phan_he, a.ma_phan_he) AS ma_phan_he, ISNULL(b.ten_ct, a.ten_ct) AS ten_ct, " +
                             " ISNULL(b.ten_ct2, a.ten_ct2) AS ten_ct2, ISNULL(b.ngay_ks, a.ngay_ks) AS ngay_ks, " +
                             " ISNULL(b.date1, a.date1) AS date1, ISNULL(b.time1, a.time1) AS time1, ISNULL(b.user_name1, a.user_name1) AS user_name1," +
                             "b.parameter " +
                             "FROM dbo.dmct a " +
                             "LEFT JOIN dbo.dmctks b ON a.ma_ct = b.ma_ct ) " +
                             "SELECT CASE WHEN ngay_ks = @ngay_ks THEN cast( 0 as bit) ELSE cast( 1 as bit) END AS tag," +
                             "ma_ct, ma_phan_he, ten_ct, ten_ct2, ngay_ks, date1, time1, user_name1,parameter " +
                             "  FROM CTE  WHERE ngay_ks IS NOT NULL order by case when ma_phan_he != 'INSO' then 0 else 1 end, stt, ma_phan_he ";
            
            cmd.Parameters.Add("@ngay_ks", System.Data.SqlDbType.SmallDateTime).Value = dt.Rows[0]["ngay_ks"];
            DsTrans = Sql.ExcuteReader(cmd);

            oBrowse = new FormBrowse(SysObj, DsTrans.Tables[0].DefaultView,
                                        GetTableShow());

            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);

            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() :
                    CommandInfo["bar2"].ToString());

            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb != null)
            {
                System.Windows.Controls.ToolBar toolBar2 = tb as System.Windows.Controls.ToolBar;
                ToolBarButton toolBarBtn2 = toolBar2.Items[2] as ToolBarButton;
                toolBarBtn2.Text = "Sửa";
            }
            oBrowse.frmBrw.LanguageID = "SmNamKSKy_2";
            oBrowse.ShowDialog();
            
        }
        private static void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            string[] objects = new string[] { "HD5", "HDA", "PNA", "PND", "PNF", "PNG", "PXD", "PXE", "PXF", "PXV" };
            DataRow[] rows = DsTrans.Tables[0].Select("tag = 1");
            if (rows.Count() == 0)
                ExMessageBox.Show(610, "Chưa chọn c.từ!", MessageBoxButton.OK, MessageBoxImage.Information);
            else
            {
                FrmNamKSKy_CT f = new FrmNamKSKy_CT();
                f.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() :
                CommandInfo["bar2"].ToString());
                if (oBrowse.ActiveRecord != null && !(oBrowse.ActiveRecord.DataItem as DataRowView)["ngay_ks"].Equals(DBNull.Value))
                    f.TxtDateTime.Value = (oBrowse.ActiveRecord.DataItem as DataRowView)["ngay_ks"];
                else
                    f.TxtDateTime.Value = dt.Rows[0]["ngay_ks"];
                f.ShowDialog();
                if (f.isOk)
                {
                    for (int i = 0; i < rows.Length; i++)
                    {
                        DataRow editRow = rows[i].Table.NewRow();
                        editRow.ItemArray = rows[i].ItemArray;
                        editRow["ngay_ks"] = f.TxtDateTime.dValue;
                        editRow["date1"] = DateTime.Today;
                        editRow["time1"] = DateTime.Now.ToString("HH:mm:ss");
                        editRow["user_name1"] = SysObj.UserInfo.Rows[0]["user_name"];
                        bool ok = false;
                        if (objects.Any(x => x == editRow["ma_ct"].ToString().Trim()))
                        {
                            if (ListFunc.updateRowInDatabaseByKey("dmctks", "ma_ct;ma_phan_he;parameter", rows[i], editRow, SysObj) > 0)
                                ok = true;
                        }
                        else
                        {
                            if (ListFunc.updateRowInDatabaseByKey("dmct", "ma_ct", rows[i], editRow, SysObj,
                                "ma_ct;ma_phan_he;ten_ct;ten_ct2;parameter") > 0)
                                ok = true;
                        }
                        if (ok)
                        {
                            rows[i]["ngay_ks"] = f.TxtDateTime.dValue;
                            rows[i]["date1"] = editRow["date1"];
                            rows[i]["time1"] = editRow["time1"];
                            rows[i]["user_name1"] = editRow["user_name1"];
                        }
                    }
                }
            }
            
        }
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (Keyboard.IsKeyDown(Key.Space))
                    SelectEntry();
        }
        private static void SelectAll(bool tag)
        {
            DataRecord record1;
            Record[] recordInView = oBrowse.DataGrid.GetRecordsInView(false);
            for (int i = 0; i < recordInView.Length; i++)
            {
                record1 = recordInView[i] as DataRecord;
                if (oBrowse.DataGrid.Records.Contains(recordInView[i]))
                    record1.Cells["tag"].Value = tag;
                record1.Cells["tag"].EndEditMode();
                record1.Update();
            }
        }
        private static void SelectEntry()
        {
            DataRecord record1 = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record1 == null) return;
            if (record1.RecordType != RecordType.DataRecord) return;
            Cell cell = record1.Cells["tag"];
            if ((cell.Value == null) || (cell.Value is DBNull))
                cell.Value = false;
            else
                cell.Value = ((bool)cell.Value) ? false : true;
        }
        private static void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            DataRecord record1 = e.Record as DataRecord;
            if (arraySeletedCells == null) arraySeletedCells = new object[record1.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++) arraySeletedCells[i] = record1.Cells[i].Value;
        }
        private static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field field = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            field.Settings.EditAsType = typeof(bool);
            field.Settings.EditorType = typeof(XamCheckEditor);
            field.Settings.AllowEdit = true;
        }
        public static string GetTableShow()
        {
            return CommandInfo[StartupBase.IsVie ? "Vbrowse1" : "Ebrowse1"].ToString();
        }
    }
}

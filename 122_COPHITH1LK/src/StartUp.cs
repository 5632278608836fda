using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace COPHITH1_LK
{
    /// <summary>
    /// Entry of the report, after its sibling COPHITH1_SS: Run opens the filter window FrmLoc;
    /// its OK calls QueryData, which runs the menu command's store_proc with the filter values
    /// as parameters and shows the result in a FormBrowse (F7 prints, Ctrl+L reopens the filter,
    /// Ctrl+R reads the data again).
    /// </summary>
    public class StartUp : StartupBase
    {
        private static FrmLoc _frmSearch;
        private static bool browseClosed;
        public static FormBrowse oBrowse;
        public static DataRow CommandInfo;
        public static DataSet DataSourceReport = new DataSet();
        private static int KindStyleReport = 1; // 1: mẫu ủy nhiệm chi; 2: mẫu có con dấu
        private static string Tk = string.Empty;
        private static string Group = string.Empty;
        private static SqlCommand cmd;

        public override void Run()
        {
            Namespace = "COPHITH1_LK";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3590, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Runs store_proc (the part before '|') for the period StartDate..EndDate, with
        /// BeginPeriod as the prior-period date. The first call opens the browse and blocks until
        /// it closes; a later call (isFirstLoad false) refills the open browse.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_bpht,
            object StartDate, object EndDate, string group, string AdvFilter, object BeginPeriod, bool KindReport)
        {
            try
            {
                if (string.IsNullOrEmpty(AdvFilter)) AdvFilter = " 1 = 1 ";
                Tk = tk;
                Group = group;
                KindStyleReport = KindReport ? 1 : 2;

                cmd = new SqlCommand("Exec " + CommandInfo["store_proc"].ToString().Split('|')[0]
                    + " @StartDate,@EndDate,@BeginPeriod,@Tk,@tinhgt,@TkKoGT,@Condition,@NoCo,@Ma_bpht,@Group");
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = ToSqlDate(StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = ToSqlDate(EndDate);
                cmd.Parameters.Add("@BeginPeriod", SqlDbType.VarChar).Value = ToSqlDate(BeginPeriod);
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@tinhgt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                cmd.Parameters.Add("@Group", SqlDbType.VarChar).Value = group;
                DataTable tbResource = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
                tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
                tbInfo.Columns.Add("tk");
                tbInfo.Columns.Add("ten_tk");
                tbInfo.Columns.Add("NOCO", typeof(Int32));
                tbInfo.Columns.Add("LabelPS");
                tbInfo.Columns.Add("LabelPSNT");
                tbInfo.Columns.Add("ma_bpht");
                tbInfo.Rows.Add(new object[] { StartDate, EndDate, tk, ten_tk, noCo,
                    noCo == 1 ? (M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED") : (M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING"),
                    noCo == 1 ? (M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED") : (M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING"),
                    ma_bpht });
                DataTable tbDetail = tbResource.Copy();
                tbDetail.TableName = "tbDetail";
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(tbInfo);
                DataSourceReport.Tables.Add(tbDetail);

                string table = GetTableShow(KindStyleReport, group);
                string title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() + ": TK " + tk : CommandInfo["bar2"].ToString() + ": Account " + tk);
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse(StartupBase.SysObj, tbResource.DefaultView, table);
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = title;
                    oBrowse.frmBrw.LanguageID = "COPHITH1_LKBrowse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
                else
                {
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, table, tbResource);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, table);
                    oBrowse.DataGrid.DataSource = tbResource.DefaultView;
                    oBrowse.frmBrw.Title = title;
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

        private static string ToSqlDate(object value)
        {
            return value == null || string.IsNullOrEmpty(value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)value);
        }

        /// <summary>Shows the filter window again; its OK then refreshes the open browse.</summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (s, args) =>
            {
                if (browseClosed) return;
                args.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>Reads the data again with the parameters of the last query.</summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            try
            {
                DataTable tbResource = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                DataTable tbDetail = tbResource.Copy();
                tbDetail.TableName = "tbDetail";
                DataSourceReport.Tables.Remove("tbDetail");
                DataSourceReport.Tables.Add(tbDetail);
                oBrowse.DataGrid.DataSource = tbResource.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager report = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            report.Preview(DataSourceReport);
        }

        /// <summary>
        /// The browse columns ([V|E]browse1 or 2 by language); the unit, department and account
        /// columns stay only when the chosen grouping names them.
        /// </summary>
        public static string GetTableShow(int KindReport, string group)
        {
            string rs = CommandInfo[(M_LAN.ToUpper() == "V" ? "Vbrowse" : "Ebrowse") + KindReport].ToString().Split('|')[0];
            string[] tableDraw = rs.Split(';');
            for (int i = 0; i < tableDraw.Length; i++)
            {
                string field = tableDraw[i].Split(':')[0];
                if ((field.StartsWith("ma_dvcs") || field.StartsWith("ten_bpht") || field.StartsWith("tk") || field.StartsWith("ma_bpht"))
                    && !group.Contains(field))
                    tableDraw[i] = "aaa";
            }
            return string.Join(";", Array.FindAll(tableDraw, delegate(string s) { return s != "aaa"; }));
        }
    }
}

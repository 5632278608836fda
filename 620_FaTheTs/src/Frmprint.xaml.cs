/*
 * Print dialog for the asset cards ticked in the browse grid. StartUp.Print fills DsPrint with the
 * tagged rows and txtSelected with their card numbers, then shows this form. On load, a template
 * data set is attached to the report picker. Preview, print or a double-click closes the form and
 * runs Xem, which reloads report data from stored procedures and sends it to the picker's viewer
 * or printer. Report data travels through the shared StartUp.dsReport.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using System.Data;
using Infragistics.Windows.DataPresenter;
using SmReport;
using LorlaNor;
namespace FaTheTs
{
    /// <summary>
    /// Interaction logic for frmPrint.xaml
    /// </summary>

    public partial class FrmPrint : Form
    {
        /// <summary>
        /// Holds the tagged rows as its first table; Xem loops over this table to print one card
        /// per asset number.
        /// </summary>
        public DataSet DsPrint = new DataSet();

        public FrmPrint()
        {
            InitializeComponent();

            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj; //tham chiếu hệ thống
            // The list of reports shown in the picker comes from the command's rep_file setting.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();
            // The export button caption comes from GetSysVar when the language option is V, and
            // from GetSysVar2 otherwise.
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            //  Hàm tạo sự kiện double click chuột vào file Preview
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            //Khóa text Selected ko cho edit
            txtSelected.IsReadOnly = true;
            //Tạo Table để load các bảng theo đúng vị trí.
            StartUp.dsReport = StartupBase.SysObj.ExcuteReader(new SqlCommand("Exec [dbo].[FaTheTs-Print1] 2000,''"));
            // The result tables are renamed by position so report definitions can find them by
            // name; Xem repeats the same renaming for each card.
            StartUp.dsReport.Tables[0].TableName = "tMtemp1";
            StartUp.dsReport.Tables[1].TableName = "qrcttmp";
            StartUp.dsReport.Tables[2].TableName = "tmpInfo";
            DataColumn colip = new DataColumn("M_IP_TIEN", typeof(System.String));
            colip.DefaultValue = StartUp.M_IP_TIEN;
            // The M_IP_TIEN column carries StartUp.M_IP_TIEN as its default value into tmpInfo, so
            // the report can read that option.
            StartUp.dsReport.Tables["tmpInfo"].Columns.Add(colip);
            StartUp.dsReport.Tables[3].TableName = "tempEmpty";
            DataSet dsTemp = StartupBase.SysObj.ExcuteReader(new SqlCommand("Exec [dbo].[FaTheTs-Print5] 2000,''"));
            // Copy is needed because a DataTable that already belongs to one DataSet cannot be
            // added to another.
            DataTable tBBGNTS = dsTemp.Tables[0].Copy();
            tBBGNTS.TableName = "tBbgnts";
            StartUp.dsReport.Tables.Add(tBBGNTS);
            ReportManager rmng = new ReportManager(StartupBase.SysObj, StartUp.CommandInfo["rep_file"].ToString(), StartUp.KindStyleReport);
            GridSearch.DSource = (DataSet)StartUp.dsReport;

        }
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            Xem(true);
        }
        //Form IN Các thẻ TS
        private void btnin_Click(object sender, RoutedEventArgs e)
        {//false
            this.Close();
            Xem(false);
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {//true
            this.Close();
            Xem(true);
        }
        /// <summary>
        /// Runs one report pass per request: isPreview true shows the report on screen through
        /// V_Xem, and false sends it to V_In. The active record in the report picker decides which
        /// report is wanted.
        /// </summary>
        private void Xem(bool isPreview)
        {
            DataRecord r = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (r != null)
            {
                //kiểm tra thử nếu là báo cáo biên bản giao nhận TS thì Send data từ thừ tục
                if (r.Cells["report"].Value.ToString().Trim().Equals("FATHETS5"))
                {

                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = "Exec [dbo].[FaTheTs-Print5] @nNam,@dsthets";
                    cmd.Parameters.Add("@nNam", SqlDbType.Int).Value = StartUp.nYear;
                    cmd.Parameters.Add("@dsthets", SqlDbType.VarChar).Value = txtSelected.Text.Trim();
                    StartUp.dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                    StartUp.dsReport.Tables[0].TableName = "tBbgnts";
                    ReportManager rmng = new ReportManager(StartupBase.SysObj, StartUp.CommandInfo["rep_file"].ToString(), StartUp.KindStyleReport);
                    GridSearch.DSource = (DataSet)StartUp.dsReport;
                    if (isPreview)
                        GridSearch.V_Xem();
                    else
                        GridSearch.V_In(1);
                    
                }
                else
                {
                    // Every other report runs Print1 once per tagged row, so each asset number
                    // gets its own data set and its own preview or print; with three tagged rows,
                    // the viewer opens three times.
                    for (int i = 0; i < DsPrint.Tables[0].Rows.Count; i++)
                    {
                        SqlCommand cmd = new SqlCommand();
                        string sothets = DsPrint.Tables[0].Rows[i]["so_the_ts"].ToString().Trim();
                        cmd.CommandText = "Exec [dbo].[FaTheTs-Print1] @nNam,@sothets";
                        cmd.Parameters.Add("@nNam", SqlDbType.Int).Value = StartUp.nYear;
                        cmd.Parameters.Add("@sothets", SqlDbType.VarChar).Value = sothets;
                        StartUp.dsReport = StartupBase.SysObj.ExcuteReader(cmd);                   
                        StartUp.dsReport.Tables[0].TableName = "tMtemp1";
                        StartUp.dsReport.Tables[1].TableName = "qrcttmp";
                        StartUp.dsReport.Tables[2].TableName = "tmpInfo";
                        DataColumn colip = new DataColumn("M_IP_TIEN", typeof(System.String));
                        colip.DefaultValue = StartUp.M_IP_TIEN;
                        StartUp.dsReport.Tables["tmpInfo"].Columns.Add(colip);
                        StartUp.dsReport.Tables[3].TableName = "tempEmpty";
                        ReportManager rmng = new ReportManager(StartupBase.SysObj, StartUp.CommandInfo["rep_file"].ToString(), StartUp.KindStyleReport);
                        GridSearch.DSource = (DataSet)StartUp.dsReport;
                        if (isPreview)
                            GridSearch.V_Xem();
                        else
                            GridSearch.V_In(1);
                    }
                }
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The export call receives this window's native handle, which is taken through
            // WindowInteropHelper.
            IntPtr curWindow = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            GridSearch.V_XuatPdf(string.Empty, curWindow);
        }

    }
}

/*
 * Print window for one allocation voucher. GetData fetches the detail for stt_rec of the first
 * selected row through COVVPBCPK_F7. It pairs that detail with a tbInfo header built from
 * StartUp.loc's unit, year and period. GridSearch shows this data set under the report group from
 * the command's rep_file, for preview, printing or PDF export.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using JalroTra;
using LorlaNor;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using System.Windows.Input;

namespace COVVPBCPK
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : JalroTra.Form
    {
        /// <summary>
        /// Must hold at least one row before the form loads, since only element 0 is read.
        /// </summary>
        DataRowView[] _selectedRows;
        DataTable dtInfo;
        public FrmIn()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);

            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString();
            // The export button caption comes from M_EXPORT_SIGN, read with GetSysVar for
            // Vietnamese and with GetSysVar2 otherwise.
            if (StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }
        public DataRowView[] Rows
        {
            get { return _selectedRows; }
            set { _selectedRows = value; }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = this.GetData(Rows[0]["stt_rec"]);
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            this.In(true);
            this.Close();
        }


        public DataTable Info
        {
            get { return dtInfo; }
            set { dtInfo = value; }
        }

        /// <summary>
        /// Reloads the data before each action; false previews with V_Xem and true prints with
        /// V_In(1), and the window closes either way.
        /// </summary>
        private void In(bool flag)
        {
            GridSearch.DSource = this.GetData(Rows[0]["stt_rec"]);
 
            if (!flag)
                GridSearch.V_Xem(true);
            else
                GridSearch.V_In(1);

            this.Close();
        }

        /// <summary>
        /// Double-clicking the report preview acts like the view button.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btXem_Click(null, null);
        }

        private void btXem_Click(object sender, RoutedEventArgs e)
        {
            In(false);
 
        }
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, windowHandle);
        }
        /// <summary>
        /// Null and DBNull become 0; any other value must be a boxed decimal, because the cast
        /// unboxes rather than converts.
        /// </summary>
        private decimal ToDec(object value)
        {
            if (value == null || value is DBNull)
                return new decimal(0);
            else
                return (decimal)value;
        }

        public DataTable CreateTableInfo()
        {
            // Uses the year and txtPeriod1, so ngay_ct2 is the end of the first period rather than
            // the second.
            DateTime ngay_ct2 = NgayTC.EndOfPeriod((int)Convert.ToInt16(StartUp.loc.txtYear1.Value), (int)Convert.ToInt16(StartUp.loc.txtPeriod1.Value));
            return new DataTable("tbInfo")
            {
                Columns = {
                            "ma_dvcs",
                            { "nam", typeof(int) },
                            { "ky", typeof(int) },
                            { "ngay_ct2", typeof(DateTime) }
                         },
                Rows = { { StartUp.loc.txtMa_dvcs.Text, StartUp.loc.txtYear1.Value, StartUp.loc.txtPeriod1.Value, ngay_ct2 } }
            };
        }

        /// <summary>
        /// Copy is needed because a DataTable can belong to only one DataSet at a time; the detail
        /// is renamed tbDetail next to tbInfo.
        /// </summary>
        public DataSet GetData(Object stt_rec)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC [COVVPBCPK_F7] @stt_rec";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

            DataSet ds0 = Sql.ExcuteReader(cmd);
            ds0.Tables[0].TableName = "tbDetail";
            return new DataSet()
            {
                Tables =
                {
                    CreateTableInfo(),
                    ds0.Tables[0].Copy()
                }
            };
        }
        

    }


}

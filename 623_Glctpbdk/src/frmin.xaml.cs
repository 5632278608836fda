/*
 * Builds, previews, prints or exports the report for each row in Rows. For each row, GetData runs
 * the Glctpbdk-Print procedure with the year and period from StartUp and the row's stt_rec_bt. It
 * returns a two-table DataSet: a one-row tbInfo header from CreateTableInfo, then the result as
 * tbDetail. That DataSet is assigned to GridSearch.DSource before V_In or V_Xem runs, so data and
 * output happen per row in Rows order. The caller must set Rows before the print or preview
 * buttons are used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Data;
using System.Data.SqlClient;

using JalroTra;

using System.Runtime.InteropServices;
using System.Windows.Interop;

using Infragistics.Windows.DataPresenter;

using LorlaNor;

namespace Glctpbdk
{
    /// <summary>
    /// Interaction logic for frmin.xaml
    /// </summary>
    // Form nay co the xuat nhieu chung tu (hoac bao cao)
    public partial class FrmIn : JalroTra.Form
    {
        private DataRowView[] _rows;

        public DataRowView[] Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        public FrmIn()
        {
            InitializeComponent();

            // The report group comes from the rep_file column of the current command row.
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString();
            // The export button caption depends on the language flag: GetSysVar when it is "V",
            // GetSysVar2 otherwise.
            if (StartupBase.M_LAN.Equals("V"))
            {
                BtnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }     
        
        #region Khoi dong - Ket thuc
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            
            // On load the grid gets data for the fixed key "ABC", so it has a data source before
            // any row is printed.
            GridSearch.DSource = GetData("ABC");
            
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
            // Close runs here even when In returned early on a quick report, so a direct print
            // always closes the form.
            In(true);
            this.Close();
        }

        DataTable _info;

        public DataTable Info
        {
            get { return _info; }
            set { _info = value; }
        }

        private void In(bool flag)
        {
            // Each pass replaces the grid's data source with that row's data before printing, so
            // rows are output one at a time in Rows order.
            for (int i = 0; i < Rows.Length; i++)
            {
                DataRowView oRow = Rows[i];
                GridSearch.DSource = GetData(oRow["stt_rec_bt"].ToString()); // Lay dl theo tung chung tu
                // Preview passes true for every row but the last, e.g. with 3 rows the calls are
                // V_Xem(true), V_Xem(true), V_Xem(false); direct print always calls V_In(1).
                if (!flag) GridSearch.V_Xem(i != Rows.Length - 1); else GridSearch.V_In(1); // false: In ra xem, true: In truc tiep

                DataRecord oRecord = GridSearch.XGReport.ActiveRecord as DataRecord;
                if (oRecord != null)
                {
                    DataRowView oDataRowView = oRecord.DataItem as DataRowView;
                    if (oDataRowView != null)
                    {
                        // A quick report ends the whole loop after the current row and skips the
                        // Close below, leaving the form open.
                        if (oDataRowView["report"].ToString().Trim() == "SmQuickReport") // Bao cao nhanh
                            return;
                    }
                }
            }
            // Reached only when every row was processed without hitting a quick report.
            this.Close();
        }
        #endregion

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btXem_Click(null, null);
        }

        private void btXem_Click(object sender, RoutedEventArgs e)
        {
            In(false); // In ra xem
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr h = new WindowInteropHelper(this).Handle;

            GridSearch.V_XuatPdf(string.Empty, h); // Xuat ra pdf

        }

        private decimal ToDec(object value)
        {
            // Null and DBNull give 0; any other value must be a boxed decimal, as the unboxing
            // cast throws InvalidCastException for other numeric types.
            if (value == null || value is DBNull) return 0;
            return (decimal)value;
        }

        public DataTable CreateTableInfo()
        {
            // The header row holds the unit code, year, period and the period's last date from
            // NgayTC.EndOfPeriod; ma_dvcs has no type given, so it is a string column.
            DateTime ngay_ct2 = NgayTC.EndOfPeriod(StartUp.nYear, StartUp.nMonth);
            DataTable tbInfo = new DataTable("tbInfo")
            {
                Columns = { "ma_dvcs", { "nam", typeof(int) }, { "ky", typeof(int) }, { "ngay_ct2", typeof(DateTime) } },
                Rows ={{ StartUp.ma_dvcs, StartUp.nYear , StartUp.nMonth, ngay_ct2 }}
            };
            return tbInfo;
        }

        public DataSet GetData(string stt_rec_bt)
        {
            SqlCommand oCmd = new SqlCommand();
            oCmd.CommandText = "EXEC [dbo].[Glctpbdk-Print] @Year, @Period, @stt_rec_bt";
            oCmd.Parameters.Add("@Year", SqlDbType.Int).Value = StartUp.nYear;
            oCmd.Parameters.Add("@Period", SqlDbType.Int).Value = StartUp.nMonth;
            oCmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
            DataSet ds = StartupBase.SysObj.ExcuteReader(oCmd);
            // Only the first result table is used; it is copied because a DataTable already owned
            // by one DataSet cannot be added to another.
            ds.Tables[0].TableName = "tbDetail";

            DataSet ds2 = new DataSet
            {
                Tables = { CreateTableInfo(), ds.Tables[0].Copy() },
            };
            return ds2;
        }
    }
}

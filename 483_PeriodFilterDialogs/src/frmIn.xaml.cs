/*
 * A print dialog that shows report data in GridSearch, either previewed or printed once for each
 * row handed in through Rows. Every load goes through GetData, which runs the Glctpbdk-Print
 * procedure for the current year and period and one stt_rec_bt key. GetData returns two tables: a
 * one-row tbInfo header from CreateTableInfo, then the tbDetail rows. Rows must be set before the
 * preview or print buttons are used, because In walks it by index.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using JalroTra;
using LorlaNor;
using SysLib;

namespace PeriodFilterDialogs
{
    /// <summary>
    /// Interaction logic for frmIn.xaml
    /// </summary>
    public partial class FrmIn : JalroTra.Form
    {
        #region PROPERTIES

        public DataRowView[] Rows { get; set; }

        public FrmIn()
        {
            this.InitializeComponent();
            // The grid's report group comes from the rep_file column of StartUp.drCommandInfo, so
            // that row must already be loaded when this form is built.
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString();
            if (StartupBase.M_LAN.Equals("V"))
                BtnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                BtnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }
        #endregion

        #region EVENTS

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load uses the fixed key "ABC" rather than a row from Rows.
            GridSearch.DSource = GetData("ABC");
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            // In(true) sends each row straight to V_In(1), and the dialog closes afterwards even
            // if In returned early.
            In(true);
            Close();
        }

        public DataTable Info { get; set; }
        /// <summary>
        /// Reloads the grid for each row's stt_rec_bt, then previews it (flag false) or prints it
        /// (flag true). Preview passes true to V_Xem for every row except the last. If the grid's
        /// active record then has report "SmQuickReport", the method returns at once, so later rows
        /// are skipped and the form stays open.
        /// </summary>
        private void In(bool flag)
        {
            for (int i = 0; i < Rows.Length; i++)
            {
                var row = Rows[i];
                GridSearch.DSource = GetData(row["stt_rec_bt"].ToString());

                if (!flag) {
                    GridSearch.V_Xem(i != (Rows.Length - 1));
                }
                else
                    GridSearch.V_In(1);

                Infragistics.Windows.DataPresenter.DataRecord fristRow = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (fristRow != null)
                {
                    DataRowView r = fristRow.DataItem as DataRowView;
                    if (r != null && r["report"].ToString().Trim() == "SmQuickReport")
                    {
                        return;
                    }
                }
            }
            Close();
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.btXem_Click(null, null);
        }

        #endregion

        private void btXem_Click(object sender, RoutedEventArgs e)
        {
            In(false);
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr _winHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, _winHandle);
        }

        /// <summary>
        /// Null and DBNull give 0. Any other value must already be a boxed decimal, because the
        /// unboxing cast throws otherwise.
        /// </summary>
        private decimal ToDec(object value)
        {
            if (value == null || value is DBNull) return 0;
            return (decimal) value;
        }

        public DataTable CreateTableInfo()
        {
            // The ngay_ct2 column holds the end date of the current StartUp period.
            DateTime date2 = NgayTC.EndOfPeriod(StartUp.nYear, StartUp.nMonth);
            DataTable tbInfo = new DataTable("tbInfo")
            {
                Columns = { "ma_dvcs", { "nam", typeof (int)}, { "ky", typeof (int)}, {"ngay_ct2", typeof (DateTime)} },
                Rows = { new object[]{ StartUp.ma_dvcs, StartUp.nYear, StartUp.nMonth, date2 } }
            };
            return tbInfo;
        }

        public DataSet GetData(string stt_rec_bt)
        {
            SqlCommand cmd;
            cmd = new SqlCommand();
            cmd.CommandText = "EXEC [dbo].[Glctpbdk-Print] @Year, @Period, @stt_rec_bt";
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = StartUp.nYear;
            cmd.Parameters.Add("@Period", SqlDbType.Int).Value = StartUp.nMonth;
            cmd.Parameters.Add("@stt_rec_bt", SqlDbType.VarChar).Value = stt_rec_bt;
            DataSet dtSource = StartupBase.SysObj.ExcuteReader(cmd);
            // Copy is needed because a DataTable that already belongs to dtSource cannot be added
            // to a second DataSet.
            dtSource.Tables[0].TableName = "tbDetail";

            DataSet data = new DataSet() {
                Tables ={
                    CreateTableInfo(),
                    dtSource.Tables[0].Copy()
                }
            };
            return data;
        }
    }
}

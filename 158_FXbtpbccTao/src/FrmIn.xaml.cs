/*
 * Shows a report for rows handed in by the caller and lets the user preview, print or export it.
 * The constructor points GridSearch at the report group from the startup command info, and loading
 * shows the first row's data. Preview and print fetch each row's data in turn by its stt_rec key.
 * Each fetch pairs a one-row table of unit, year and period with the detail table returned by a
 * stored procedure.
 */
namespace FXbtpbcc_Tao
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Input;
    using JalroTra;

    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn
    {
        DataRowView[] _rows;

        public FrmIn()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();
            // When M_LAN is "V", the export button label is read through GetSysVar; any other
            // value reads it through GetSysVar2.
            if (StartupBase.M_LAN.Equals("V"))
                BtnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                BtnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }

        public DataRowView[] Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows must be set to a non-empty array before the window loads, or this index fails.
            GridSearch.DSource = GetData(Rows[0]["stt_rec"]);
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                { Close(); }
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            In(true);
            Close();
        }

        public DataTable Info { get; set; }

        /// <summary>
        /// A false flag previews each row through V_Xem; a true flag prints it through V_In(1), and
        /// the window closes after the loop.
        /// </summary>
        private void In(bool flag)
        {
            foreach (DataRowView row in Rows)
            {
                GridSearch.DSource = GetData(row["stt_rec"]);

                if (flag == false)
                { GridSearch.V_Xem(true); }
                else
                { GridSearch.V_In(1); }
            }
            Close();
        }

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
            // The native handle of this window is passed on with the PDF export.
            System.IntPtr m_hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, m_hWnd);
        }


        private decimal ToDec(object value)
        {
            // Null or DBNull yields 0; any other value must be a boxed decimal, or the cast
            // throws.
            if (value == null || value is DBNull) return 0;
            return (decimal)value;
        }

        public DataTable CreateTableInfo()        // tao DataTable chứa thông tin chung
        {
            // ngay_ct2 is the period end for StartUp.nam and StartUp.ky.
            DateTime ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod((int)StartUp.nam, (int)StartUp.ky);
            return new DataTable("tbInfo")
            {
                Columns = {"ma_dvcs", { "nam", typeof(int) }, { "ky", typeof(int) }, { "ngay_ct2", typeof(DateTime) }
                    },
                Rows = {
                    new object[] { StartUp.Ma_dvcs, StartUp.nam, StartUp.ky, ngay_ct2 }
                    }
            };
        }

        public DataSet GetData(object stt_rec)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC [FXbtpbcc_Tao_F7] @stt_rec";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            // The table is renamed before copying so the copy carries the name tbDetail. It is
            // copied because a DataTable can belong to only one DataSet, and the result holds
            // tbInfo first, then tbDetail.
            ds.Tables[0].TableName = "tbDetail";

            return new DataSet()
            {
                Tables = {
                CreateTableInfo()
                , ds.Tables[0].Copy()
            }
            };
        }
    }
}

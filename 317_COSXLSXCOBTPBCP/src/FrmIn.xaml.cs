/*
 * Shows, prints or exports a report for each selected row in Rows. The constructor picks the
 * report group and sets the export button label from a system variable chosen by language. On load
 * the grid is filled with data for the first row only. Previewing or printing then walks every
 * row, reloading the grid data for each one before output. GetData builds that data from a stored
 * procedure result and a one-row header table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using DalnoLio;
using LorlaNor;
using SmReport4;

namespace COSXLSX.COBTPBCP
{

    public partial class FrmIn : DalnoLio.Form
    {
        public FrmIn()
        {
            InitializeComponent();
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();

            // Language "V" reads the label with GetSysVar, and any other language uses GetSysVar2.
            if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                BtnExport.Content = DalnoLio.StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                BtnExport.Content = DalnoLio.StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }

        /// <summary>
        /// Form_Loaded reads Rows[0], so Rows must hold at least one row before the form is shown.
        /// </summary>
        public DataRowView[] Rows { get; set; }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = GetData(Rows[0]["id"]);
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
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
        /// A true flag prints one copy per row with V_In(1), and false opens a preview with
        /// V_Xem(true). Rows are handled one at a time in array order, because each row's data
        /// replaces the grid source before its output.
        /// </summary>
        private void In(bool flag)
        {
            foreach (DataRowView r in Rows)
            {
                GridSearch.DSource = GetData(r["id"]);

                if (!flag)
                    GridSearch.V_Xem(true);
                else
                    GridSearch.V_In(1);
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
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            // The window handle of this form is passed to the PDF export, together with an empty
            // first argument.
            GridSearch.V_XuatPdf(string.Empty, hWnd);
        }

        private decimal ToDec(object value)
        {
            if (value == null || value is DBNull)
                return 0;

            return (decimal)value;
        }

        public DataTable CreateTableInfo()
        {
            // The header date is the end of the period given by StartUp.nam and StartUp.ky.
            var ngay = NgayTC.EndOfPeriod((int)StartUp.nam, (int)StartUp.ky);

            DataTable dt = new DataTable("tbInfo");
            dt.Columns.Add("ma_dvcs");
            dt.Columns.Add("nam", typeof(int));
            dt.Columns.Add("ky", typeof(int));
            dt.Columns.Add("ngay_ct2", typeof(DateTime));

            // The values are listed in the same order as the columns added above.
            dt.Rows.Add(StartUp.Ma_dvcs, StartUp.nam, StartUp.ky, ngay);

            return dt;
        }

        public System.Data.DataSet GetData(object id)
        {
            SqlCommand cmd = new SqlCommand();
            // Year and period go in as Decimal and the id as VarChar.
            cmd.CommandText = "Exec [dbo].[Cosxlsx-COBTPBCP_F7] @Nam, @ky, @Id";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = StartUp.nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = StartUp.ky;
            cmd.Parameters.Add("@Id", SqlDbType.VarChar).Value = id;

            var ds = DalnoLio.Sql.ExcuteReader(cmd);
            ds.Tables[0].TableName = "tbDetail";

            DataSet ds2 = new DataSet();
            ds2.Tables.Add(CreateTableInfo());
            // The detail table is copied because a DataTable can belong to only one DataSet. The
            // report sees tbInfo at index 0 and tbDetail at index 1.
            ds2.Tables.Add(ds.Tables[0].Copy());
            return ds2;
        }
    }

}

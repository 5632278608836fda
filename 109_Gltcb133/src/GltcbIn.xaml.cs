using System;
using System.Data;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmReport;

namespace Gltcb133
{
    /// <summary>
    /// Print-form list of the balance sheet (F7 of the browse): the report forms of the command's
    /// rep_file, printed from DsPrint in one run (kiểu in 1) or split into the assets and capital
    /// pages (2). After the family's GltcbIn (075_Gltcb), which reads that module's StartUp.
    /// </summary>
    public partial class GltcbIn : Form
    {
        public GltcbIn()
        {
            InitializeComponent();
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString();
            GridSearch.SubReportGroupName = StartUp.NH_BC;
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                BtnExport.Content =BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }

        /// <summary>
        /// Callers fill this before the form loads; it must hold a "tblInfo" table with at least
        /// one row and the detail lines at index 1.
        /// </summary>
        public DataSet DsPrint= new DataSet();
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
             GridSearch.DSource = DsPrint;
             txtKieuIn.Text = Kieu_In;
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
            this.Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            DsPrint.Tables["tblInfo"].Rows[0]["kieu_in"] = Kieu_In;
            if (Kieu_In=="1")
                GridSearch.V_Xem();
            else
            {
                DsPrint.Tables["tblInfo"].Rows[0]["pagenum"] = "1";
                // Page 1 takes only lines where both ts_nv and ngoai_bang are 1; page 2 takes
                // lines where either flag is 2. A line with ts_nv 1 and ngoai_bang 2 lands on page
                // 2 alone, and lines matching neither filter are never printed.
                DsPrint.Tables[1].DefaultView.RowFilter = "ts_nv = 1 AND ngoai_bang = 1";
                DataSet tam = new DataSet();
                // Copy is needed because a DataTable can belong to only one DataSet; tblInfo stays
                // owned by DsPrint.
                tam.Tables.Add(DsPrint.Tables["tblInfo"].Copy());
                tam.Tables.Add(DsPrint.Tables[1].DefaultView.ToTable());
                GridSearch.DSource = tam;
                if (!GridSearch.V_Xem2(true)) return;
                // Page 2 is shown only when V_Xem2 returns true for page 1; otherwise the method
                // returns and the form stays open.
                DsPrint.Tables["tblInfo"].Rows[0]["pagenum"] = "2";
                DsPrint.Tables[1].DefaultView.RowFilter = "ts_nv = 2 OR ngoai_bang = 2";
                // Clearing detaches the page 1 tables so the page 2 copies can be added under the
                // same names.
                tam.Tables.Clear();
                tam.Tables.Add(DsPrint.Tables["tblInfo"].Copy());
                tam.Tables.Add(DsPrint.Tables[1].DefaultView.ToTable());
                GridSearch.DSource = tam;
                GridSearch.V_Xem();
            }

            this.Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            DsPrint.Tables["tblInfo"].Rows[0]["kieu_in"] = Kieu_In;
            if (Kieu_In == "1")
                GridSearch.V_In(1);
            else
            {
                DsPrint.Tables["tblInfo"].Rows[0]["pagenum"] = "1";
                DsPrint.Tables[1].DefaultView.RowFilter = "ts_nv = 1 AND ngoai_bang = 1";
                DataSet tam = new DataSet();
                tam.Tables.Add(DsPrint.Tables["tblInfo"].Copy());
                tam.Tables.Add(DsPrint.Tables[1].DefaultView.ToTable());
                GridSearch.DSource = tam;
                GridSearch.V_In(1);
                DsPrint.Tables["tblInfo"].Rows[0]["pagenum"] = "2";
                DsPrint.Tables[1].DefaultView.RowFilter = "ts_nv = 2 OR ngoai_bang = 2";
                tam.Tables.Clear();
                tam.Tables.Add(DsPrint.Tables["tblInfo"].Copy());
                tam.Tables.Add(DsPrint.Tables[1].DefaultView.ToTable());
                GridSearch.DSource = tam;
                GridSearch.V_In(1);
            }
            this.Close();
        }

        private static string kieuIn;
        /// <summary>
        /// Kieu_In is static, so the last print type typed persists across instances of this form
        /// and starts as "1".
        /// </summary>
        static GltcbIn()
        {
            Kieu_In = "1";
        }
        
        public static string Kieu_In
        {
            get { return kieuIn; }
            set { kieuIn = value; }
        }

        private void txtKieuIn_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank entry falls back to "1", the single-report type.
            if (txtKieuIn.Text.Trim().Length == 0)
                txtKieuIn.Text = "1";
            Kieu_In = txtKieuIn.Text.ToString();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The window handle is passed so the export dialog can be owned by this window.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, handle);
        }
    }
}

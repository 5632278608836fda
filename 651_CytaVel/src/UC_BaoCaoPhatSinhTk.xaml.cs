/*
 * Shows an account-movement report from a stored procedure named in the business center info row.
 * A single account list is sent, chosen by the row's no_co1 value, together with a date range and
 * unit code. The first load covers the whole year of FrmMain.ngayBaoCao. After that, the period
 * combo or leaving the unit box computes new dates and calls Reload_Data. Reload_Data swaps in a
 * new dsReport, and ShowBaoCao rebuilds the grid layout, binding and totals from the browse spec
 * for the current language. isFirstLoad stops period-combo events from reloading during setup, and
 * Ma_dvcs reads and writes the unit box so the host window can set it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoPhatSinhTk.xaml
    /// </summary>
    public partial class UC_BaoCaoPhatSinhTk : UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        SqlCommand cmd;

        /// <summary>
        /// Reads and writes txtMDVCS directly. Reads are trimmed, and a value set by the host
        /// becomes the unit code for later reloads.
        /// </summary>
        public string Ma_dvcs
        {
            get
            {
                return (txtMDVCS.Text.Trim());
            }
            set
            {
                txtMDVCS.Text = value;
            }
        }

        public DataSet dsReport = new DataSet();
        private bool show_title = false;

        /// <summary>
        /// True until UserControl_Loaded has run its first reload. The period handler ignores
        /// changes while it is set.
        /// </summary>
        public bool isFirstLoad = true;

        public string No_co = "1";

        public string Id = "0";

        public UC_BaoCaoPhatSinhTk(string id, bool flag)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = flag;
            No_co = drInfo["no_co1"].ToString().Trim();

            // Comes after InitializeComponent because the setter writes to txtMDVCS.
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // The initial range is the full calendar year of the report date, not the period shown
            // in the combo.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text);

            isFirstLoad = false;

        }

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs)
        {
            string danh_sach_tk = "";

            // Only one of the two lists is sent. For example, a no_co1 of 1 sends danh_sach_tk_no,
            // and 2 sends danh_sach_tk_co.
            if (No_co == "1") danh_sach_tk = drInfo["danh_sach_tk_no"].ToString().Trim();
            else danh_sach_tk = drInfo["danh_sach_tk_co"].ToString().Trim();
            
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name is read from the info row, and the positional parameters here
            // must match the names added below. Both dates are typed SmallDateTime.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk, @No_co, @User_id";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = DenNgay_;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = danh_sach_tk;
            cmd.Parameters.Add("@No_co", SqlDbType.Int).Value = No_co;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
            // The returned DataSet replaces dsReport entirely. ShowBaoCao expects its first table
            // to hold the report rows.
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);

            ShowBaoCao();

            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Clearing first keeps a reload with a different column set from reusing the old
            // layout.
            GrdBrowse.FieldLayouts.Clear();

            // The browse spec is vbrowse1 for language V and ebrowse1 otherwise. It feeds both the
            // column layout and the totals.
            string browse = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString(); ;

            FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, browse, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);

            // The grid is bound to the table's DefaultView, which is the view FilterData filters.
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, browse);

        }

        private void txtMDVCS_ValueChanged()
        {

            // When Enter is held and the unit box is empty, focus passes to the period combo.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (String.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbNgayLoc.Focus();
                }
            }
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            txtMDVCS_ValueChanged();
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (String.IsNullOrEmpty(txtMDVCS.Text))
                {
                }
            }
        }

        private void FilterData(bool check)
        {
            if (GrdBrowse.DataSource == null) return;
            DataView dv = GrdBrowse.DataSource as DataView;
            // true removes any filter. false hides rows whose so_du is zero.
            if (check)
                dv.RowFilter = "";
            else dv.RowFilter = "so_du <> 0";
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isFirstLoad)
            {
                DateTime tuNgay = new DateTime();
                DateTime denNgay = new DateTime();
                DateTime ngayLap = new DateTime();

                ngayLap = FrmMain.ngayBaoCao;


                // Turns the period code into start and end dates relative to FrmMain.ngayBaoCao,
                // then reloads.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":
                        tuNgay = denNgay = ngayLap;
                        break;
                    case "1":
                        denNgay = tuNgay = ngayLap.AddDays(-1);
                        break;
                    case "2":
                        denNgay = ngayLap;
                        // Monday-to-Sunday week. Sunday has DayOfWeek 0, so it steps back six
                        // days. A Friday (5) steps back 1 - 5 = -4 days to Monday, and the end is
                        // six days after that Monday.
                        if (ngayLap.DayOfWeek == DayOfWeek.Sunday)
                        {
                            tuNgay = denNgay.AddDays(-6);
                        }
                        else
                        {
                            tuNgay = denNgay.AddDays(1 - ((int)ngayLap.DayOfWeek));
                        }
                        denNgay = tuNgay.AddDays(6);
                        break;
                    case "3":
                        denNgay = ngayLap;
                        // Week before: another seven days back. A Friday steps 1 - 5 - 7 = -11
                        // days and a Sunday 13, each reaching the earlier Monday.
                        if (ngayLap.DayOfWeek == DayOfWeek.Sunday)
                        {
                            tuNgay = denNgay.AddDays(-13);
                        }
                        else
                        {
                            tuNgay = denNgay.AddDays(1 - ((int)ngayLap.DayOfWeek) - 7);
                        }
                        denNgay = tuNgay.AddDays(6);
                        break;
                    case "4":
                        tuNgay = new DateTime(ngayLap.Year, ngayLap.Month, 1);
                        // Last day of the month is the next month's first day minus one, so a
                        // 31-day month gives days 1 to 31.
                        denNgay = tuNgay.AddMonths(1).AddDays(-1);
                        break;
                    case "5":
                        tuNgay = new DateTime(ngayLap.Year, ngayLap.Month, 1);
                        // Previous month starts from the first of the current month moved back one
                        // month.
                        tuNgay = tuNgay.AddMonths(-1);
                        denNgay = tuNgay.AddMonths(1).AddDays(-1);
                        break;
                    case "6":
                        // Codes 6 to 9 cover the first to fourth quarters of the report year.
                        tuNgay = new DateTime(ngayLap.Year, 1, 1);
                        denNgay = tuNgay.AddMonths(3).AddDays(-1);
                        break;
                    case "7":
                        tuNgay = new DateTime(ngayLap.Year, 4, 1);
                        denNgay = tuNgay.AddMonths(3).AddDays(-1);
                        break;
                    case "8":
                        tuNgay = new DateTime(ngayLap.Year, 7, 1);
                        denNgay = tuNgay.AddMonths(3).AddDays(-1);
                        break;
                    case "9":
                        tuNgay = new DateTime(ngayLap.Year, 10, 1);
                        denNgay = tuNgay.AddMonths(3).AddDays(-1);
                        break;
                    case "10":
                        // Code 10 is January to June, 11 is July to December, 12 is the whole year
                        // and 13 the whole prior year.
                        tuNgay = new DateTime(ngayLap.Year, 1, 1);
                        denNgay = tuNgay.AddMonths(6).AddDays(-1);
                        break;
                    case "11":
                        tuNgay = new DateTime(ngayLap.Year, 7, 1);
                        denNgay = new DateTime(ngayLap.Year, 12, 31);
                        break;
                    case "12":
                        tuNgay = new DateTime(ngayLap.Year, 1, 1);                        
                        denNgay = new DateTime(ngayLap.Year, 12, 31);
                        break;
                    case "13":
                        tuNgay = new DateTime(ngayLap.Year - 1, 1, 1);
                        denNgay = new DateTime(ngayLap.Year - 1, 12, 31);
                        break;
                    // Unknown codes leave both dates at their default DateTime value for the
                    // reload.
                    default:
                        break;
                }

                Reload_Data(tuNgay, denNgay, txtMDVCS.Text.Trim());

            }
        }

        private void txtMDVCS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving the unit box reruns the period handler so the report reloads with the new
            // unit code. The handler does not read its event args, so null is passed.
            cbbNgayLoc_SelectedItemChanged(cbbNgayLoc, null);
        }
    }
}

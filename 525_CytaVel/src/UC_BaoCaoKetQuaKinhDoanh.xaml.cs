/*
 * Shows a business-results report in a grid for a chosen period and unit code. On load it fills
 * the unit box from StartUp and fetches the whole year of FrmMain.ngayBaoCao. After that, changing
 * the period combo or the unit code computes a new date range and calls Reload_Data. Reload_Data
 * runs the stored procedure named in the report's info row, and ShowBaoCao rebuilds the grid from
 * the result. State is kept in static fields, so all instances share the info row, the data set
 * and the first-load flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoKetQuaKinhDoanh.xaml
    /// </summary>
    public partial class UC_BaoCaoKetQuaKinhDoanh : UserControl
    {
        /// <summary>
        /// Replaced as a whole by each Reload_Data call; ShowBaoCao binds the grid to its first
        /// table.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataRow drInfo;
        private static SqlCommand cmd;
        /// <summary>
        /// Blocks the period handler until UserControl_Loaded has made the first fetch; each new
        /// instance's constructor sets it back to true.
        /// </summary>
        public static bool isFirstLoad = true;
        private static bool show_title = false;
        #region Constructor
        public UC_BaoCaoKetQuaKinhDoanh(string ma_bao_cao, bool flag)
        {
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(ma_bao_cao);
            show_title = flag;
        }

        #endregion Constructor

        #region Shared Constructor
        #endregion Shared Constructor

        #region Events
        #endregion Events

        #region Event F1 key, ESC key, Load, Unload
        /// <summary>
        /// Event Load UserControl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtMDVCS.Text = StartUp.M_MA_DVCS_;
            // The first fetch covers the calendar year of the report date, whatever value the
            // period combo holds.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text);
            isFirstLoad = false;
        }
        #endregion Event F1 key, ESC key, Load, Unload

        #region Methods

        public void Reload_Data(Object TuNgay_, Object DenNgay_, string ma_dvcs)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            cmd = new SqlCommand(drInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = (DateTime)TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = (DateTime)DenNgay_;
            cmd.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = ((DateTime)TuNgay_).AddMonths(-12);
            cmd.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = ((DateTime)DenNgay_).AddMonths(-12);
            // The trimmed unit code is sent with a trailing % appended, so an empty box sends just
            // %.
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            dsReport = StartUp.SysObj.ExcuteReader(cmd);

            ShowBaoCao();

            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        /// <summary>
        /// Builds the column layout from vbrowse1 when M_LAN is V and from ebrowse1 otherwise; the
        /// same string drives the summary fields added after binding.
        /// </summary>
        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            string browse_string = StartUp.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout fl = SysFunc.CreateFieldLayout(StartUp.SysObj, GrdBrowse, browse_string, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            StartUp.To_mau(GrdBrowse);
            SysFunc.CreateSumFieldList(StartUp.SysObj, GrdBrowse, browse_string);
        }
        #endregion Methods

        #region Check validate data in controls
        #endregion Check validate data in controls

        #region Define GridView event
        #endregion Define GridView event

        #region Process Row in Grid view
        #endregion Process Row in Grid view

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Ignored until the first load completes, so selection changes raised while the
            // control is being set up start no second query.
            if (isFirstLoad == false)
            {
                DateTime tuNgay = new DateTime();
                DateTime denNgay = new DateTime();

                DateTime ngayBaoCao = FrmMain.ngayBaoCao;

                string v = "";
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":
                        tuNgay = denNgay = ngayBaoCao;
                        break;
                    case "1":
                        tuNgay = denNgay = ngayBaoCao.AddDays(-1);
                        break;
                    case "2":
                        denNgay = ngayBaoCao; 
                        // Weeks run Monday to Sunday. DayOfWeek counts Sunday as 0, so 1 - 0 would
                        // step forward a day, and a Sunday goes back six days instead. For a
                        // Wednesday (3), 1 - 3 = -2 lands on that week's Monday, and the end is
                        // that Monday plus six days.
                        if (ngayBaoCao.DayOfWeek == DayOfWeek.Sunday)
                        {
                            tuNgay = denNgay.AddDays(-6);
                        }
                        else
                        {
                            tuNgay = denNgay.AddDays(1 - (int)denNgay.DayOfWeek);
                        }
                        denNgay = tuNgay.AddDays(6);
                        break;
                    case "3":
                        denNgay = ngayBaoCao;
                        if (ngayBaoCao.DayOfWeek == DayOfWeek.Sunday)
                        {
                            tuNgay = denNgay.AddDays(-13);
                        }
                        else
                        {
                            // The same Monday calculation moved back seven more days gives the
                            // previous Monday-to-Sunday week; from a Sunday it goes back thirteen.
                            tuNgay = denNgay.AddDays(1 - (int)denNgay.DayOfWeek - 7);
                        }
                        denNgay = tuNgay.AddDays(6);
                        break;
                    case "4":
                        tuNgay = new DateTime(ngayBaoCao.Year, ngayBaoCao.Month, 1);
                        // The first of the next month minus one day gives the month's last day,
                        // whatever the month's length.
                        denNgay = tuNgay.AddMonths(1).AddDays(-1);
                        break;
                    case "5":
                        // Previous month: for a report date in January, AddMonths(-1) wraps to
                        // December of the year before.
                        tuNgay = new DateTime(ngayBaoCao.Year, ngayBaoCao.Month, 1).AddMonths(-1);
                        denNgay = tuNgay.AddMonths(1).AddDays(-1);
                        break;
                    // Codes 6 to 9 are the four quarters of the report year, each three months
                    // long and starting on the first of month 1, 4, 7 or 10.
                    case "6":
                        tuNgay = new DateTime(ngayBaoCao.Year, 1, 1);
                        denNgay = tuNgay.AddMonths(3).AddDays(-1);

                        break;
                    case "7":
                        tuNgay = new DateTime(ngayBaoCao.Year, 4, 1);
                        denNgay = tuNgay.AddMonths(3).AddDays(-1);
                        break;                        
                    case "8":
                        tuNgay = new DateTime(ngayBaoCao.Year, 7, 1);
                        denNgay = tuNgay.AddMonths(3).AddDays(-1);
                        break;
                    case "9":
                        tuNgay = new DateTime(ngayBaoCao.Year, 10, 1);
                        denNgay = tuNgay.AddMonths(3).AddDays(-1);
                        break;
                    // Codes 10 and 11 are the first and second half-years, 12 is the whole report
                    // year and 13 is the whole previous year.
                    case "10":
                        tuNgay = new DateTime(ngayBaoCao.Year, 1, 1);
                        denNgay = tuNgay.AddMonths(6).AddDays(-1);
                        break;
                    case "11":
                        tuNgay = new DateTime(ngayBaoCao.Year, 7, 1);
                        denNgay = new DateTime(ngayBaoCao.Year, 12, 31);
                        break;
                    case "12":
                        tuNgay = new DateTime(ngayBaoCao.Year, 1, 1);
                        denNgay = new DateTime(ngayBaoCao.Year, 12, 31);
                        break;
                    case "13":
                        tuNgay = new DateTime(ngayBaoCao.Year - 1, 1, 1);
                        denNgay = new DateTime(ngayBaoCao.Year - 1, 12, 31);
                        break;
                    default:
                        break;
                }
                Reload_Data(tuNgay, denNgay, this.txtMDVCS.Text.Trim());

            }
        }

        /// <summary>
        /// Passes a null sender and null args, which the period handler does not read, so a new
        /// unit code reloads with the period currently selected.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        /// <summary>
        /// Pressing Enter in an empty unit box moves focus to the period combo; if the box has
        /// text, focus stays where it is.
        /// </summary>
        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                    cbbNgayLoc.Focus();
            }
        }


    }//end UserControl
}//end namespace

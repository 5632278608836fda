/*
 * Loads a revenue and cost-of-goods report for a date range from a configured stored procedure and
 * shows it in a grid. The debit and credit account lists it passes come from the configuration
 * row. On load it queries the whole year of FrmMain.ngayBaoCao. After that, a date-range pick or
 * the unit code box losing focus runs cbbNgayLoc_SelectedItemChanged, which computes from/to dates
 * and calls Reload_Data. Reload_Data replaces dsReport, ShowBaoCao rebuilds the grid from its
 * first table, and FilterData can then hide zero-balance rows on the bound view. isFirstLoad holds
 * the range handler back until the first load is done.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace CytaVel
{
    public partial class UC_BaocaoDoanhthuGiavon : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Configuration row: store_proc, the vbrowse1/ebrowse1 layout specs, the unit label and
        /// the danh_sach_tk_no / danh_sach_tk_co account lists.
        /// </summary>
        public DataRow drInfo;
        private SqlCommand cmd;

        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public DataSet dsReport = new DataSet();
        bool show_title = false;
        /// <summary>
        /// Stays true until UserControl_Loaded has run the first query; the date-range handler does
        /// nothing while it is set.
        /// </summary>
        public bool isFirstLoad = true;
        public int No_co = 0;
        public string Id = "0";
        public UC_BaocaoDoanhthuGiavon(string id,bool flag)
        {
            Id = id;
            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = flag;
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first query covers 1 January to 31 December of the report date's year.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text);
            isFirstLoad = false;
        }

        
        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs)
        {
            string tk_no = "";
            string tk_co = "";
            // Both account lists are read from the configuration row on every reload and passed
            // trimmed as @Tk_no and @Tk_co.
            tk_no = drInfo["danh_sach_tk_no"].ToString().Trim();
            tk_co = drInfo["danh_sach_tk_co"].ToString().Trim();

            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name is joined into the command text while the values travel as
            // parameters; here the dates are passed as SmallDateTime values, not as formatted
            // strings.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk_no, @Tk_co, @User_id";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = DenNgay_;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk_no", SqlDbType.VarChar).Value = tk_no;
            cmd.Parameters.Add("@Tk_co", SqlDbType.VarChar).Value = tk_co;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
            // The result replaces dsReport, and ShowBaoCao reads only Tables[0].
            dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);

            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            // Layouts are cleared and rebuilt so an earlier result's columns do not remain.
            GrdBrowse.FieldLayouts.Clear();
            // M_LAN of "V" picks the vbrowse1 spec and any other language picks ebrowse1; the same
            // spec is used for the layout and the summary fields.
            var js = JalroTra.StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout fl1 = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, GrdBrowse, js, dsReport.Tables[0]);
            this.GrdBrowse.FieldLayouts.Add(fl1);

            // The grid is bound to the first table's default view, which FilterData filters in
            // place.
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;

            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, GrdBrowse, js);
        }

        /// <summary>
        /// Runs no query: with Enter down and the unit code empty it only moves focus to the
        /// date-range combo.
        /// </summary>
        private void txtMDVCS_ValueChanged()
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbNgayLoc.Focus();
                }
            }
        }

        /// <summary>
        /// A row-count change goes only through that focus check; Reload_Data here takes no row
        /// count.
        /// </summary>
        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            txtMDVCS_ValueChanged();
        }

        private void txtMDVCS_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                }
            }
        }

        //Lọc các dòng có số dư khác 0
        private void FilterData(bool check)
        {
            // If nothing has been bound yet, there is nothing to filter.
            if (this.GrdBrowse.DataSource == null) return;
            DataView dvCapLicense = this.GrdBrowse.DataSource as DataView;

            // true clears the filter and shows all rows, while false keeps only rows where so_du
            // is not zero. The filter sits on the current view, so the view bound by a later
            // reload starts unfiltered.
            if (check) dvCapLicense.RowFilter = "";
            else dvCapLicense.RowFilter = "so_du <> 0";
        }

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isFirstLoad)
            {
                System.DateTime fromDate_ = new DateTime();
                System.DateTime toDate_ = new DateTime();
                System.DateTime baocao_ = new DateTime();
             
                baocao_ = FrmMain.ngayBaoCao;
                // Same range table as the other date pickers; a value not listed leaves both dates
                // at DateTime's default.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0":// Trong ngày
                        fromDate_ = toDate_ = baocao_;
                        break;
                    case "1":// Hôm qua
                        toDate_=fromDate_ = baocao_.AddDays(-1);
                        break;
                    case "2"://Tuần nay
                        toDate_ = baocao_;
                        // Sunday is 0 in DayOfWeek, so it goes back 6 days to Monday. Any other
                        // day adds 1 minus its number, e.g. Wednesday (3) adds -2, and the range
                        // ends 6 days later on Sunday.
                        if (baocao_.DayOfWeek == DayOfWeek.Sunday)
                        {
                            fromDate_ = toDate_.AddDays(-6);
                        }
                        else
                        {
                            fromDate_ = toDate_.AddDays(1 - (int)baocao_.DayOfWeek);
                        }
                        toDate_ = fromDate_.AddDays(6);
                        break;

                    case "3":// Tuần trước
                        toDate_ = baocao_;
                        // The current Monday-to-Sunday week shifted back 7 days: a Wednesday goes
                        // back 9 days to the previous Monday, a Sunday back 13.
                        if (baocao_.DayOfWeek == DayOfWeek.Sunday)
                        {
                            fromDate_ = toDate_.AddDays(-13);
                        }
                        else
                        {
                            fromDate_ = toDate_.AddDays(1 - (int)baocao_.DayOfWeek - 7);
                        }
                        toDate_ = fromDate_.AddDays(6);
                        break;

                    case "4"://Tháng nay
                        fromDate_ = new DateTime(baocao_.Year, baocao_.Month, 1);
                        // The end is the first of the next month less one day, e.g. February 2024
                        // ends on the 29th.
                        toDate_ = fromDate_.AddMonths(1).AddDays(-1);
                        break;

                    case "5"://Tháng trước
                        // AddMonths(-1) crosses the year boundary, so a January report date gives
                        // December of the prior year.
                        fromDate_ = new DateTime(baocao_.Year, baocao_.Month, 1).AddMonths(-1);
                        toDate_ = fromDate_.AddMonths(1).AddDays(-1);
                        break;

                    case "6"://Quý I
                        fromDate_ = new DateTime(baocao_.Year, 1, 1);
                        toDate_ = fromDate_.AddMonths(3).AddDays(-1);
                        break;

                    case "7"://Quý II
                        fromDate_ = new DateTime(baocao_.Year, 4, 1);
                        toDate_ = fromDate_.AddMonths(3).AddDays(-1);
                        break;

                    case "8":// Quý III
                        fromDate_ = new DateTime(baocao_.Year, 7, 1);
                        toDate_ = fromDate_.AddMonths(3).AddDays(-1);
                        break;

                    case "9"://Quý IV
                        fromDate_ = new DateTime(baocao_.Year, 10, 1);
                        toDate_ = fromDate_.AddMonths(3).AddDays(-1);
                        break;

                    case "10"://6 tháng đầu năm
                        fromDate_ = new DateTime(baocao_.Year, 1, 1);
                        toDate_ = fromDate_.AddMonths(6).AddDays(-1);
                        break;

                    case "11"://6 tháng cuối năm
                        fromDate_ = new DateTime(baocao_.Year, 7, 1);
                        // The second half runs from 1 July to 31 December of the report year.
                        toDate_ = new DateTime(baocao_.Year, 12, 31);
                        break;

                    case "12"://Năm nay
                        fromDate_ = new DateTime(baocao_.Year, 1, 1);
                        toDate_ = new DateTime(baocao_.Year, 12, 31);
                        break;

                    case "13":// Năm trước
                        fromDate_ = new DateTime(baocao_.Year - 1, 1, 1);
                        toDate_ = new DateTime(baocao_.Year - 1, 12, 31);
                        break;
                }
                // Reloads with the computed range and the current trimmed unit code.
                Reload_Data(fromDate_, toDate_,
                    txtMDVCS.Text.Trim());
            }
        }

        private void txtMDVCS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Leaving the unit code box reruns the range query with the new code. The handler
            // ignores sender and e and does nothing before the first load.
            cbbNgayLoc_SelectedItemChanged(cbbNgayLoc, null);
        }
    }
}

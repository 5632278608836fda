/*
 * Shows a report grid filled by the stored procedure named in the business-center row for the
 * given id, filtered by a period, a unit code and a row-count choice. The Loaded handler loads the
 * whole calendar year of FrmMain.ngayBaoCao with an empty row count, then clears isFirstLoad.
 * After that, row-count and unit-code changes go through the period handler, which computes the
 * date range and calls Reload_Data with the current row count. Reload_Data builds an EXEC call
 * with the account list and No_co value read from drInfo, and ShowBaoCao rebinds the grid to the
 * result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Markup;
 
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Helpers;

namespace CytaVel
{
    public partial class UC_BaoCaoDoanhThuTheoKhachHang : UserControl, IBusinessCenter
    {
        public DataRow drInfo;
        public DataSet dsReport = new DataSet();
        SqlCommand cmd;
        bool show_title = false;
        public bool isFirstLoad = true;
        public string Id = "0";
        public string No_co = "1";

        public string Ma_dvcs
        {
            get { return txtMDVCS.Text.Trim(); }
            set { txtMDVCS.Text = value; }
        }
        public UC_BaoCaoDoanhThuTheoKhachHang(string id, bool flag)
        {
            Id = id;

            isFirstLoad = true;
            InitializeComponent();
            drInfo = StartUp.GetBusinessCenterInfo(id);
            show_title = flag;
            No_co = drInfo["no_co1"].ToString().Trim();
            Ma_dvcs = StartUp.M_MA_DVCS_;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load ignores the period and row-count filters: whole year, untrimmed unit
            // code and an empty @top.
            Reload_Data(new DateTime(FrmMain.ngayBaoCao.Year, 1, 1), new DateTime(FrmMain.ngayBaoCao.Year, 12, 31), txtMDVCS.Text, "");

            isFirstLoad = false;
        }

        public void Reload_Data(object TuNgay_, object DenNgay_, string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();

            // The account list comes from drInfo's danh_sach_tk_co column and is sent unchanged as
            // @Tk.
            string Tk = drInfo["danh_sach_tk_co"].ToString().Trim();

            dsReport.Tables.Clear();

            cmd = new SqlCommand();
            // The parameter names in this EXEC text must match the names added below; the
            // procedure name is taken from drInfo.
            cmd.CommandText = "Exec " + drInfo["store_proc"] + " @Ngay_ct1, @Ngay_ct2, @Ma_dvcs, @Tk, @No_co, @top, @User_id, @Id";

            cmd.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = TuNgay_;
            cmd.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = DenNgay_;
            // The unit code is sent as given, with no wildcard added; the period handler trims it,
            // the first load does not.
            cmd.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@Tk", System.Data.SqlDbType.VarChar).Value = Tk;
            cmd.Parameters.Add("@No_co", System.Data.SqlDbType.Int).Value = No_co;
            // @top is a two-character fixed-length value taken from the row-count filter.
            cmd.Parameters.Add("@top", System.Data.SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", System.Data.SqlDbType.Int).Value = StartUp.M_User_Id;
            cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = Id;
            dsReport = StartupBase.SysObj.ExcuteReader(cmd);

            ShowBaoCao();
            tblDonViTinh.Text = StartUp.Load_DonViTinh_2(drInfo);
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();

            string Text_Browse = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            Infragistics.Windows.DataPresenter.FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, GrdBrowse, Text_Browse, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);

            // The grid is bound to the result table itself, in the order the procedure returns it,
            // with no sort or copy.
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, GrdBrowse, Text_Browse);
        }

        #region TxtControl

        private void cbbNgayLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isFirstLoad)
            {
                DateTime TuNgay = new DateTime();
                DateTime DenNgay = new DateTime();
                #region //---Ngay_loc
                DateTime GetDate = new DateTime();
                GetDate = FrmMain.ngayBaoCao;

                // Codes: 0 today, 1 yesterday, 2 and 3 this and last week Monday to Sunday, 4 and
                // 5 this and last month, 6–9 quarters, 10 and 11 halves, 12 this year, 13 last
                // year; other values leave both dates at the DateTime default.
                switch (cbbNgayLoc.Value.ToString().Trim())
                {
                    case "0": { TuNgay = DenNgay = GetDate; break; }
                    case "1": { DenNgay = TuNgay = GetDate.AddDays(-1); break; }
                    // For example a Saturday (DayOfWeek 6) gives TuNgay = date − 5, the Monday,
                    // and DenNgay the next day; a Sunday counts as the last day of its week.
                    case "2":
                        {
                            DenNgay = GetDate;
                            if (GetDate.DayOfWeek == DayOfWeek.Sunday)
                                TuNgay = DenNgay.AddDays(-6);
                            else
                                TuNgay = DenNgay.AddDays(1 - (int)GetDate.DayOfWeek);
                            DenNgay = TuNgay.AddDays(6);
                            break;
                        }
                    case "3":
                        {
                            DenNgay = GetDate;
                            if (GetDate.DayOfWeek == DayOfWeek.Sunday)
                                TuNgay = DenNgay.AddDays(-13);
                            else
                                TuNgay = DenNgay.AddDays(1 - (int)GetDate.DayOfWeek - 7);
                            DenNgay = TuNgay.AddDays(6);
                            break;
                        }
                    case "4": { TuNgay = new DateTime(GetDate.Year, GetDate.Month, 1); DenNgay = TuNgay.AddMonths(1).AddDays(-1); break; }
                    case "5": { DateTime DayOfM = new DateTime(GetDate.Year, GetDate.Month, 1); TuNgay = DayOfM.AddMonths(-1); DenNgay = TuNgay.AddMonths(1).AddDays(-1); break; }
                    case "6": { TuNgay = new DateTime(GetDate.Year, 1, 1); DenNgay = TuNgay.AddMonths(3).AddDays(-1); break; }
                    case "7": { TuNgay = new DateTime(GetDate.Year, 4, 1); DenNgay = TuNgay.AddMonths(3).AddDays(-1); break; }
                    case "8": { TuNgay = new DateTime(GetDate.Year, 7, 1); DenNgay = TuNgay.AddMonths(3).AddDays(-1); break; }
                    case "9": { TuNgay = new DateTime(GetDate.Year, 10, 1); DenNgay = TuNgay.AddMonths(3).AddDays(-1); break; }
                    case "10": { TuNgay = new DateTime(GetDate.Year, 1, 1); DenNgay = TuNgay.AddMonths(6).AddDays(-1); break; }
                    case "11": { TuNgay = new DateTime(GetDate.Year, 7, 1); DenNgay = new DateTime(GetDate.Year, 12, 31); break; }
                    case "12": { TuNgay = new DateTime(GetDate.Year, 1, 1); DenNgay = new DateTime(GetDate.Year, 12, 31); break; }
                    case "13": { TuNgay = new DateTime(GetDate.Year - 1, 1, 1); DenNgay = new DateTime(GetDate.Year - 1, 12, 31); break; }
                }
                #endregion

                // Both filter Values must be non-null, since ToString is called on them; the row
                // count is trimmed before it is sent.
                Reload_Data(TuNgay, DenNgay, txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
            }
        }

        void txtMDVCS_ValueChanged()
        {
            // Null sender and args are fine because the period handler reads only the controls.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }
        #endregion

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A row-count change reloads through the period handler so the current period is kept;
            // before the first load ends nothing happens.
            cbbNgayLoc_SelectedItemChanged(null, null);
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with an empty unit code moves focus on to the row-count filter; the key event
            // is not marked handled.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                {
                    cbbSoDongLoc.Focus();
                }
            }
        }
    }
}

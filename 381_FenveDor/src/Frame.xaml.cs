/*
 * Code-behind for the dashboard tab, which shows one Board per Ma_phan_he inside grdmain and
 * rebuilds them when the report date or language changes. UpdateTabInfo records the code and
 * decides whether the tab is visible. ShowDashBoard then shows the matching board and collapses
 * the others. A date change writes DkLoc.Ngay_bc, then clears grdmain and BoardManager before
 * rebuilding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Helpers;
using DalnoLio;

namespace FenveDor
{
    public partial class Frame
    {
        private string Ma_phan_he = "";
        private BoardManager Broards = new BoardManager();

        public Frame()
        {
            InitializeComponent();
            txtNgay_bc.Value = DateTime.Today;
        }

        /// <summary>
        /// Invalid or unchanged dates are skipped, so boards are rebuilt only on a real change.
        /// </summary>
        private void txtNgay_bc_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!txtNgay_bc.IsValueValid)
                return;

            System.DateTime v_date = txtNgay_bc.dValue;
            if (v_date == DkLoc.Ngay_bc) return;

            DkLoc.Ngay_bc = v_date;
            grdmain.Children.Clear();
            BoardManager.Clear();
            ShowDashBoard(Ma_phan_he);
        }

        public void OnLanguageChanged()
        {
            var isvie = StartupBase.IsVie;
            lblTitle.Text = isvie ? "Thông tin nhanh" : "Dashboard";
            lblNgay_bc.Text = isvie ? "Ngày báo cáo" : "Report date";

            // Rebuilds only when a board is already shown and a code has been set, so an early
            // language change updates just the labels.
            if (grdmain.Children.Count > 0 && Ma_phan_he != "")
            {
                grdmain.Children.Clear();
                BoardManager.Clear();
                ShowDashBoard(Ma_phan_he);
            }
        }

        Visibility GetTabVisibility(string ma_phan_he)
        {
            if (Res.GetFrameCount(ma_phan_he) == 0)
                return Visibility.Collapsed;

            // Reads the Ma_phan_he field, not the parameter. UpdateTabInfo sets the field first,
            // so both hold the same code there.
            System.Data.DataTable dtBc = Func.GetDsBc(Ma_phan_he);
            if (dtBc.Rows.Count == 0)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public void UpdateTabInfo(string ma_phan_he)
        {
            Ma_phan_he = ma_phan_he;

            this.Visibility = GetTabVisibility(ma_phan_he);
        }
        public void ShowDashBoard(string ma_phan_he)
        {
            // Stored before the visibility check, so later date or language rebuilds use this code
            // even while the tab is hidden.
            Ma_phan_he = ma_phan_he;
            if (this.Visibility != Visibility.Visible) return;

            // Cast<Board> expects every child of grdmain to be a Board.
            var current = grdmain.Children.Cast<Board>().FirstOrDefault(x => x.Ma_phan_he == ma_phan_he);
            if (current==null)
            {
                current = BoardManager.GetBoard(ma_phan_he);
                grdmain.Children.Add(current);
            }
            current.Visibility = Visibility.Visible;
            foreach (Board child in grdmain.Children)
            {
                if (child == current) continue;

                child.Visibility = Visibility.Collapsed;
            }

        }

        private void Frame_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The date input formats its value with the current thread culture's date format.
            txtNgay_bc.FormatProvider = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;
        }
    }
}

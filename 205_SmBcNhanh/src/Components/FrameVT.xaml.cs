/*
 * A report frame loads the query result for the owner's selected row into the brwCt grid, with a
 * period picker and unit and site code boxes. Create sets the owner, the info row and the filter,
 * and the filter is also the DataContext, so bindings and GetCommand share one object. Refresh
 * builds the grid columns on the first load only and then just rebinds the table. Changing the
 * period or leaving a code box sets Owner.CurrentValue to null. The view-filter button opens a
 * report-specific condition dialog filled with the resolved dates and codes.
 */
namespace SmBcNhanh.Components
{
    using System;
    using System.Windows.Controls;
    using DalnoLio;
    using System.Data;
    using System.Windows;
    using Infragistics.Windows.DataPresenter;
    using System.Windows.Input;
    using Dkloc = SmBcNhanh.Dkloc;
    using LorlaNor;
    using SmErrorLib;

    public partial class FrameVT : GridLayout, IFrameComponent
    {   
        /// <summary>
        /// Set by Create; Refresh, Reset and the handlers use it without a null check, so the frame
        /// must be made through Create.
        /// </summary>
        public DataFilter Filter { get; set; }
        public FrmMain Owner;
        public DataRow Info { get; set; }
        public bool IsRefreshing { get; set; }

        public XamDataGrid DataGrid
        {
            get { return brwCt; }
        }
        public FrameVT()
        {
            InitializeComponent();
            // The combo items come from the shared cached table, whose values are the period
            // indexes 0 to 13 that GetDkNgay understands.
            cboTimes.ItemsSource = DataHelper.TimeSheet.DefaultView;

            // Runs after InitializeComponent because it writes to the named controls.
            ChangeLanguage();
        }
        internal static FrameVT Create(FrmMain owner, DataRow r, DataFilter filter)
        {
            var frame = new FrameVT
            {
                Owner = owner,
                Info = r
            };
            frame.DataContext = (frame.Filter = filter);
            return frame;
        }
        void ChangeLanguage()
        {
            // For a Vietnamese session the captions are left as they are; otherwise three of them
            // get English text.
            if (StartupBase.IsVie) return;
            btnXemDkloc.Content = "View Filter";
            lblDvcs.Text = "Unit code";
            lblKho.Text = "Site code";
        }
        public void Refresh(DataRowView ph)
        {
            // Info holds the browse definition the columns are built from, so nothing loads
            // without it.
            if (Info == null) return;
            var cm = Filter.GetCommand(ph);
            // A null command leaves the grid showing its previous data.
            if (cm == null) return;

            IsRefreshing = true;
            var ds = Sql.ExcuteReader(cm, true);
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable tbl = ds.Tables[0];
                // COHDTH43 shows the second result table, so that report must return at least two
                // tables.
                switch (Filter.Baocao)
                {
                    case "COHDTH43":
                        tbl = ds.Tables[1];
                        break;
                }
                // Columns are built once, from the first result and Info's "vbrowse" or "ebrowse"
                // text, by language. Later refreshes only swap DataSource and keep this first
                // layout.
                if (brwCt.FieldLayouts.Count == 0 || brwCt.FieldLayouts[0].Fields.Count == 0)
                {
                    var vBrowse = Info[StartupBase.IsVie ? "vbrowse" : "ebrowse"].ToString().Trim();
                    var fl = LorlaNor.SysFunc.CreateFieldLayout(brwCt, vBrowse, tbl);
                    brwCt.FieldLayouts.Add(fl);
                    LorlaNor.SysFunc.CreateSumFieldList(brwCt, vBrowse);
                }
                brwCt.DataSource = tbl.DefaultView;

            }
            IsRefreshing = false;
        }
        public void Reset()
        {
            Filter.Hash = "";
        }

        private void cboTimes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The text reads Filter.Ngay, not the event args. Period 0 gives one date,
            // "(dd-MM-yyyy)". Period 4 gives the first and last day of the month as "(dd-MM-yyyy
            // -> dd-MM-yyyy)".
            var r = DataHelper.GetDkNgay(Filter.Baocao, Filter.Ngay);
            if (r.Item1 == r.Item2)
                txtNgay.Text = string.Format("({0:dd-MM-yyyy})", r.Item1);
            else
                txtNgay.Text = string.Format("({0:dd-MM-yyyy} -> {1:dd-MM-yyyy})", r.tu, r.den);

            Owner.CurrentValue = null;
        }

        private void FrameVT_Loaded(object sender, RoutedEventArgs e)
        {
            // This is queued at Background priority, so it runs after the higher-priority work of
            // loading. A negative Ngay, such as -1 (the free range in GetDkNgay), becomes TimeDef
            // 12, this year.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Filter.Ngay < 0) Filter.Ngay = DataHelper.TimeDef;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void brwCt_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Only a single click can drill down. It also needs DrillDownType "1" and a click
                // source type that BrowseHelper accepts.
                if (e.ClickCount > 1) return;
                if (BrowseHelper.DrillDownType != "1") return;
                if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType())) return;
                BrowseHelper.DrillDown(sender as BasicGridView);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed drill-down does not leave the
                // mouse handler.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void btnXemDkloc_Click(object sender, RoutedEventArgs e)
        {
            // Both code boxes must pass their lost-focus check first; the first failure stops
            // here.
            if (!txtMa_dvcs.CheckLostFocus()) return;
            if (!txtMa_kho.CheckLostFocus()) return;

            // Only the DMVT object type has condition dialogs.
            if (StartUp.doi_tuong == "DMVT") ViewDkLocDmVt();
        }
        /// <summary>
        /// Mở trang điều kiện lọc theo loại báo cáo
        /// </summary>
        private void ViewDkLocDmVt()
        {
            // PhItem is the owner's current row; it must have a "ma_vt" column.
            var r = Owner.PhItem;
            if (r == null) return;
            // The period is resolved the same way as for the date label, so the dialog opens on
            // the range shown.
            var (tu, den) = DataHelper.GetDkNgay(Filter.Baocao, Filter.Ngay);
            var vt = r["ma_vt"].ToString().Trim();
            var ten = Info[StartupBase.IsVie ? "ten" : "ten2"].ToString().Trim();
            // Each listed report opens its own form and blocks in ShowDialog; any other code does
            // nothing. The first three also set TxtHan_gd to the end date. COHDMTH43 fills the
            // order-date fields instead. The two INBK reports set no TxtHan_gd. The unit code is
            // trimmed and the site code is copied as typed.
            switch (Filter.Baocao)
            {
                case "SOHD11":
                    var w11 = new SmBcNhanh.Dkloc.FrmSOHD11Loc();
                    w11.Title = SysFunc.Cat_Dau(ten);
                    w11.txtNgay_ct1.Value = tu;
                    w11.txtNgay_ct2.Value = den;
                    w11.TxtHan_gd.Value = den;
                    w11.txtMa_vt.Text = vt;
                    w11.txtMa_kho.Text = txtMa_kho.Text;
                    w11.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    w11.ShowDialog();
                    break;
                case "COHDTH43":
                    var wc43 = new SmBcNhanh.Dkloc.FrmCOHDTH43Loc();
                    wc43.Title = SysFunc.Cat_Dau(ten);
                    wc43.txtNgay_ct1.Value = tu;
                    wc43.txtNgay_ct2.Value = den;
                    wc43.TxtHan_gd.Value = den;
                    wc43.txtMa_vt.Text = vt;
                    wc43.txtMa_kho.Text = txtMa_kho.Text;
                    wc43.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    wc43.ShowDialog();
                    break;
                case "POBKHDM":
                    var wHDM = new SmBcNhanh.Dkloc.FrmPOBKHDMLoc();
                    wHDM.Title = SysFunc.Cat_Dau(ten);
                    wHDM.txtNgay_ct1.Value = tu;
                    wHDM.txtNgay_ct2.Value = den;
                    wHDM.TxtHan_gd.Value = den;
                    wHDM.txtMa_vt.Text = vt;
                    wHDM.txtMa_kho.Text = txtMa_kho.Text;
                    wHDM.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    wHDM.ShowDialog();
                    break;
                case "COHDMTH43":
                    var wMDM = new SmBcNhanh.Dkloc.FrmCOHDMTH43Loc();
                    wMDM.Title = SysFunc.Cat_Dau(ten);
                    wMDM.txtNgay_dh1.Value = tu;
                    wMDM.txtNgay_dh2.Value = den;
                    wMDM.TxtHan_gd.Value = den;
                    wMDM.txtMa_vt.Text = vt;
                    wMDM.txtMa_kho.Text = txtMa_kho.Text;
                    wMDM.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    wMDM.ShowDialog();
                    break;
                case "INBK1N_2":
                    var wink1 = new SmBcNhanh.Dkloc.FrmINBK1NLoc();
                    wink1.Title = SysFunc.Cat_Dau(ten);
                    wink1.txtNgay_ct1.Value = tu;
                    wink1.txtNgay_ct2.Value = den;
                    wink1.txtMa_vt.Text = vt;
                    wink1.txtMa_kho.Text = txtMa_kho.Text;
                    wink1.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    wink1.ShowDialog();
                    break;
                case "INBK1X_2":
                    var winx1 = new SmBcNhanh.Dkloc.FrmINBK1XLoc();
                    winx1.Title = SysFunc.Cat_Dau(ten);
                    winx1.txtNgay_ct1.Value = tu;
                    winx1.txtNgay_ct2.Value = den;
                    winx1.txtMa_vt.Text = vt;
                    winx1.txtMa_kho.Text = txtMa_kho.Text;
                    winx1.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    winx1.ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// Leaving the unit box clears CurrentValue, as a period change does.
        /// </summary>
        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Owner.CurrentValue = null;
        }

        private void txtMa_kho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Owner.CurrentValue = null;
        }

        private void txtMa_kho_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Deferred until after the focus change. Site lookups are limited to the typed unit,
            // with quotes doubled: A'B becomes "ma_dvcs = 'A''B'". An empty unit removes the
            // limit.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (txtMa_dvcs.Text.Trim() == "")
                    txtMa_kho.FilterAdd = "";
                else
                    txtMa_kho.FilterAdd = string.Format("ma_dvcs = '{0}'", txtMa_dvcs.Text.Trim().Replace("'", "''"));
            }), System.Windows.Threading.DispatcherPriority.Background);
            
        }
    }
}

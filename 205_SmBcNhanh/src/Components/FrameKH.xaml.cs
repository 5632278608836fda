/*
 * Shows one quick report in an Infragistics grid and lets the user open a matching filter dialog
 * for the selected row. Create sets the owning main form, the report's definition row and a filter
 * object (also the DataContext), then calls Init, which picks the period control from the report
 * code. Refresh asks the filter for a command for a header row, runs it, builds the grid columns
 * once from the definition row's browse string and binds the result. Changes to the period
 * selection or the unit code clear the owner's CurrentValue, and the filter button opens a dialog
 * chosen by StartUp.doi_tuong and the report code.
 */
#region using

using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using SmReport4;

#endregion

namespace SmBcNhanh.Components
{
    /// <summary>
    ///   Interaction logic for FrameKH.xaml
    /// </summary>
    public partial class FrameKH : IFrameComponent
    {
        /// <summary>
        /// Main form that supplies PhItem, the selected row used to prefill filter dialogs, and
        /// whose CurrentValue is cleared when the period or unit code changes.
        /// </summary>
        public FrmMain Owner;

        /// <summary>
        /// Holds the report code (Baocao), period (Ngay) and limit, builds the query command, and
        /// is bound as DataContext.
        /// </summary>
        public DataFilter Filter { get; set; }

        /// <summary>
        /// Report definition row; its vbrowse/ebrowse and ten/ten2 columns are read by current
        /// language.
        /// </summary>
        public DataRow Info { get; set; }

        /// <summary>
        /// True only while Refresh runs the query and binds the result.
        /// </summary>
        public bool IsRefreshing { get; set; }

        public FrameKH()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to controls created there.
            ChangeLanguage();
        }

        public  Infragistics.Windows.DataPresenter.XamDataGrid DataGrid => brwCt;
            

        /// <summary>
        /// The object initializer assigns Filter before Init runs, which Init needs because it
        /// reads Filter.Baocao.
        /// </summary>
        internal static FrameKH Create(FrmMain owner, DataRow r, DataFilter filter)
        {
            var frame = new FrameKH
            {
                Owner = owner,
                Info = r,
                Filter = filter,
                DataContext = filter
            };
            frame.Init();
            return frame;
        }

        private void Init()
        {
            // ARTTBK1 and APTTBK1 use the limit combo and hide the period combo; every other
            // report does the reverse. A negative value means unset: a limit of -1 becomes 0, and
            // a period of -1 becomes DataHelper.TimeDef.
            switch (Filter.Baocao)
            {
                case "ARTTBK1":
                case "APTTBK1":
                    cboTimes.Visibility = Visibility.Collapsed;
                    cboLimit.ItemsSource = DataHelper.DataLimit.DefaultView;
                    if (Filter.Limit < 0) Filter.Limit = 0;
                    break;
                default:
                    cboLimit.Visibility = Visibility.Collapsed;
                    cboTimes.ItemsSource = DataHelper.TimeSheet.DefaultView;
                    if (Filter.Ngay < 0) Filter.Ngay = DataHelper.TimeDef;
                    break;
            }
        }

        private void ChangeLanguage()
        {
            // In Vietnamese mode the XAML texts stay; otherwise two captions are replaced with
            // English.
            if (StartupBase.IsVie) return;
            btnXemDkloc.Content = "View Filter";
            lblDvcs.Text = "Unit code";
        }

        public void Refresh(DataRowView ph)
        {
            var cmd = Filter.GetCommand(ph);
            // A null command means there is nothing to run, so the grid keeps its current data.
            if (cmd == null) return;
            IsRefreshing = true;

            DataSet ds = Sql.ExcuteReader(cmd, true);
            // A null or empty DataSet leaves the grid untouched, though IsRefreshing is still
            // reset.
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];

                switch (Filter.Baocao)
                {

                    // This report shows its second result table, so its query has to return at
                    // least two tables.
                    case "COHDTH43":
                        dt = ds.Tables[1];
                        break;
                }

                // Columns are built only the first time, when the grid has no layout or no fields;
                // later refreshes keep that layout and only swap the data source.
                if (brwCt.FieldLayouts.Count == 0 || brwCt.FieldLayouts[0].Fields.Count == 0)
                {
                    // The browse string comes from vbrowse in Vietnamese mode or ebrowse
                    // otherwise, and drives both the field layout and the sum fields.
                    string browse = Info[StartupBase.IsVie ? "vbrowse" : "ebrowse"].ToString().Trim();

                    var fieldLayout = SysFunc.CreateFieldLayout(brwCt, browse, dt);
                    brwCt.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(brwCt, browse);
                }

                brwCt.DataSource = dt.DefaultView;
            }
            IsRefreshing = false;
        }

        public void Reset()
        {
            // Only the filter's Hash is cleared; its report code, period and limit keep their
            // values.
            Filter.Hash = "";
        }

        /// <summary>
        /// Recomputes the period from the report code and Ngay and shows it in dd-MM-yyyy form, as
        /// one date when start and end are equal or as "start -&gt; end" otherwise.
        /// </summary>
        private void cboTimes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            (DateTime beginDate, DateTime endDate) date = DataHelper.GetDkNgay(Filter.Baocao, Filter.Ngay);
            if (date.beginDate == date.endDate)
                txtNgay.Text = $"({date.beginDate:dd-MM-yyyy})";
            else
                txtNgay.Text = $"({date.beginDate:dd-MM-yyyy} -> {date.endDate:dd-MM-yyyy})";
            Owner.CurrentValue = null;
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Owner.CurrentValue = null;
        }

        private void FrameKH_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void brwCt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drill-down runs only on a single click, when DrillDownType is "1" and the clicked
            // element's type counts as a drill-down control; errors are logged, not rethrown.
            try {
                    if (e.ClickCount > 1) return;
                    if (BrowseHelper.DrillDownType != "1") return;
                    if (!BrowseHelper.IsDrilDownControl(e.OriginalSource.GetType()))
                        return;
                    BrowseHelper.DrillDown(sender as BasicGridView);
                }
                catch (Exception ex) {
                    ErrorLog.CatchMessage(ex);
                }
        }

        private void btnXemDkloc_Click(object sender, RoutedEventArgs e)
        {
            // The unit code must pass its lost-focus check before any dialog opens.
            if (!txtMa_dvcs.CheckLostFocus()) return;
            // The two checks are independent; any other doi_tuong value opens nothing.
            if (StartUp.doi_tuong == "DMKH") ViewDkLocDmkh();
            if (StartUp.doi_tuong == "DMNCC") ViewDkLocDmncc();
        }

        private void ViewDkLocDmkh()
        {
            DataRowView ph = Owner.PhItem;
            // With no selected header row there is nothing to prefill, so no dialog opens.
            if (ph == null) return;

            (DateTime beginDate, DateTime endDate) date = DataHelper.GetDkNgay(Filter.Baocao, Filter.Ngay);

            string ma_kh = ph["ma_kh"].ToString().Trim();
            string ten = Info[StartupBase.IsVie ? "ten" : "ten2"].ToString().Trim();

            // Each case opens its dialog modally with the period start and end, the selected row's
            // ma_kh and this frame's unit code; report codes without a case open nothing.
            switch (Filter.Baocao)
            {
                case "ELDELOR1_2":
                    var f1 = new Dkloc.FrmELDELOR1Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f1.txtNgay_ct1.Value = date.beginDate;
                    f1.txtNgay_ct2.Value = date.endDate;
                    f1.txtMa_kh.Text = ma_kh;
                    f1.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f1.ShowDialog();
                    break;

                case "SOHD11":
                    var f2 = new Dkloc.FrmSOHD11Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f2.txtNgay_ct1.Value = date.beginDate;
                    f2.txtNgay_ct2.Value = date.endDate;
                    // Besides the period, this dialog's TxtHan_gd gets the period end date.
                    f2.TxtHan_gd.Value = date.endDate;
                    f2.txtMa_kh.Text = ma_kh;
                    f2.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f2.ShowDialog();
                    break;

                case "COHDTH43":
                    var f2A = new Dkloc.FrmCOHDTH43Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f2A.txtNgay_ct1.Value = date.beginDate;
                    f2A.txtNgay_ct2.Value = date.endDate;
                    f2A.TxtHan_gd.Value = date.endDate;
                    f2A.txtMa_kh.Text = ma_kh;
                    f2A.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f2A.ShowDialog();
                    break;

                case "ARTTBK1":
                    var f3 = new Dkloc.FrmARTTBK1Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f3.txtNgay_ct1.Value = date.beginDate;
                    f3.txtNgay_ct2.Value = date.endDate;
                    // The ARTTBK dialogs also receive the period end date as txtNgay_bc.
                    f3.txtNgay_bc.Value = date.endDate;
                    f3.txtMa_kh.Text = ma_kh;
                    f3.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f3.ShowDialog();
                    break;

                case "ARTTBK2":
                    var f4 = new Dkloc.FrmARTTBK2Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f4.txtNgay_ct1.Value = date.beginDate;
                    f4.txtNgay_ct2.Value = date.endDate;
                    f4.txtNgay_bc.Value = date.endDate;
                    f4.txtMa_kh.Text = ma_kh;
                    f4.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f4.ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// Follows the same steps as ViewDkLocDmkh, with a different set of report codes and
        /// dialogs.
        /// </summary>
        private void ViewDkLocDmncc()
        {
            DataRowView ph = Owner.PhItem;
            if (ph == null) return;

            (DateTime beginDate, DateTime endDate) date = DataHelper.GetDkNgay(Filter.Baocao, Filter.Ngay);

            string ma_kh = ph["ma_kh"].ToString().Trim();
            string ten = Info[StartupBase.IsVie ? "ten" : "ten2"].ToString().Trim();

            switch (Filter.Baocao)
            {
                case "POBK1_2":
                    var f1 = new Dkloc.FrmPOBK1Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f1.txtNgay_ct1.Value = date.beginDate;
                    f1.txtNgay_ct2.Value = date.endDate;
                    f1.txtMa_kh.Text = ma_kh;
                    f1.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f1.ShowDialog();
                    break;

                case "POBKHDM":
                    var f2 = new Dkloc.FrmPOBKHDMLoc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f2.txtNgay_ct1.Value = date.beginDate;
                    f2.txtNgay_ct2.Value = date.endDate;
                    f2.TxtHan_gd.Value = date.endDate;
                    f2.txtMa_kh.Text = ma_kh;
                    f2.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f2.ShowDialog();
                    break;

                case "COHDMTH43":
                    var f2A = new Dkloc.FrmCOHDMTH43Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    // This dialog takes the period in its txtNgay_dh1/txtNgay_dh2 fields rather
                    // than txtNgay_ct1/txtNgay_ct2.
                    f2A.txtNgay_dh1.Value = date.beginDate;
                    f2A.txtNgay_dh2.Value = date.endDate;
                    f2A.TxtHan_gd.Value = date.endDate;
                    f2A.txtMa_kh.Text = ma_kh;
                    f2A.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f2A.ShowDialog();
                    break;

                case "APTTBK1":
                    var f3 = new Dkloc.FrmAPTTBK1Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f3.txtNgay_ct1.Value = date.beginDate;
                    f3.txtNgay_ct2.Value = date.endDate;
                    f3.txtMa_kh.Text = ma_kh;
                    f3.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f3.ShowDialog();
                    break;

                case "APTTBK2":
                    var f4 = new Dkloc.FrmAPTTBK2Loc { Title = LorlaNor.SysFunc.Cat_Dau(ten) };
                    f4.txtNgay_ct1.Value = date.beginDate;
                    f4.txtNgay_ct2.Value = date.endDate;
                    f4.txtMa_kh.Text = ma_kh;
                    f4.txtMa_dvcs.Text = txtMa_dvcs.Text.Trim();
                    f4.ShowDialog();
                    break;
            }
        }
    }
}

using JalroTra;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Glcd1133
{
    /// <summary>
    /// Filter dialog for the account balance report. It validates the date range, offers report
    /// templates and exposes the advanced filter string.
    /// </summary>
    public partial class Glcd1Loc : SmReport.FormFilter
    {
        bool bResult = false;
#if PASTED_GENERATED_CODE // the fields the markup compiler generates from glcd1loc.xaml
        internal Glcd1Loc FrmGlcd1Loc;
        internal JalroTra.ConfirmGridView grdMain;
        internal JalroTra.ExTabControl TabCtrl;
        internal JalroTra.ExTabItem PageGeneral;
        internal JalroTra.GridLayout conGrid;
        internal GroupBox gp2;
        internal JalroTra.GridLayout grd2;
        internal TextBlock lblNgay_ct1;
        internal JalroTra.DateTextBox txtNgay_ct1;
        internal TextBlock lblNgay_ct2;
        internal JalroTra.DateTextBox txtNgay_ct2;
        internal TextBlock lblluy_ke;
        internal CustomTextBox txtluy_ke;
        internal TextBlock lblluy_ke2;
        internal CheckBox lblgccdkt;
        internal Infragistics.Windows.Editors.XamComboEditor cboChon_mau;
        internal GroupBox gb_dvcs;
        internal TextBlock lbMADVCS;
        internal JalroTra.AutoCompleteTextBox txtMaDVCS;
        internal GroupBox gbmau_bc;
        internal TextBlock tblmau_bc;
        internal Infragistics.Windows.Editors.XamComboEditor cbmau_bc;
        internal SmReport.ControlDetailFilter3 GridSearch;
        internal TextBlock txtSearch;
        private bool _contentLoaded;
#endif


        public Glcd1Loc()
        {
            // This must run before LoadTemplate, because cboChon_mau is only assigned when the
            // XAML connects element 16.
            this.InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            this.LoadTemplate();
        }

        /// <summary>
        /// Regenerates the filter SQL on every read so it reflects the grid's current conditions.
        /// Only the first generated string is returned.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return this.GridSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Each date must be set, non-DBNull, valid and non-empty before the range is compared.
            // The DateTime casts below rely on this.
            if (this.txtNgay_ct1.Value is DBNull || this.txtNgay_ct1.Value == null || !this.txtNgay_ct1.IsValueValid || !(this.txtNgay_ct1.Value.ToString() != ""))
            {
                JalroTra.ExMessageBox.Show(165, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", JalroTra.StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct1.Focus();
            }
            else if (this.txtNgay_ct2.Value is DBNull || this.txtNgay_ct2.Value == null || !this.txtNgay_ct2.IsValueValid || !(this.txtNgay_ct2.Value.ToString() != ""))
            {
                JalroTra.ExMessageBox.Show(170, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", JalroTra.StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct2.Focus();
            }
            else if ((DateTime)this.txtNgay_ct1.Value > (DateTime)this.txtNgay_ct2.Value)
            {
                // Equal dates pass; only a reversed range is rejected, and focus goes to the
                // to-date.
                JalroTra.ExMessageBox.Show(180, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct2.Focus();
            }
            else
            {
                bResult = true;
                // Hide, not Close, ends the modal loop but keeps the window, so the caller can
                // still read the dates and AdvanceFilter afterwards.
                this.Hide();
            }
        }

        /// <summary>
        /// Returns bResult, which only ConfirmGridView_OnOk sets, rather than the base
        /// DialogResult. Cancelling leaves it false.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlcd1Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch is configured at load rather than in the constructor, and AdvanceFilter
            // depends on these values.
            this.GridSearch.SysObj = this.BindingSysObj;
            this.GridSearch.filterID = "Glcd1133";
            this.GridSearch.tableList = "ct00";
            // Setting IsChecked raises Checked or Unchecked, which enables or disables
            // cboChon_mau.
            this.lblgccdkt.IsChecked = new bool?(StartUp.Parameter == "1");
            this.txtNgay_ct1.Focus();
        }

        private void LoadTemplate()
        {
            // The table and template code are constants, so the query always reads the GLTCB133
            // templates in [order].
            string sql = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]", (object)"dmmaubc", (object)"GLTCB133");
            DataSet dataSet = JalroTra.StartupBase.SysObj.ExcuteReader(new SqlCommand(sql));
            if (dataSet.Tables.Count == 0)
                return;
            // The selection is cleared before ItemsSource is swapped so no stale index applies to
            // the new rows.
            this.cboChon_mau.SelectedIndex = -1;
            this.cboChon_mau.ItemsSource = (IEnumerable)dataSet.Tables[0].DefaultView;
            // M_LAN "V" shows ten_maubc; any other language shows ten_maubc2.
            this.cboChon_mau.DisplayMemberPath = JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_maubc" : "ten_maubc2";
            this.cboChon_mau.SelectedIndex = 0;
            // Selection starts at the first template, and the last row flagged default = "1" wins.
            // The view is unsorted and unfiltered, so view and row indexes match.
            for (int index = 0; index < dataSet.Tables[0].DefaultView.Count; ++index)
            {
                if (dataSet.Tables[0].Rows[index]["default"].ToString().Trim() == "1")
                    this.cboChon_mau.SelectedIndex = index;
            }
        }

        private void lblgccdkt_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading. Its handler is hooked at
            // connection 15, before cboChon_mau is assigned at 16.
            if (this.cboChon_mau == null)
                return;
            this.cboChon_mau.IsEnabled = true;
        }

        private void lblgccdkt_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.cboChon_mau == null)
                return;
            this.cboChon_mau.IsEnabled = false;
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }

#if PASTED_GENERATED_CODE // InitializeComponent and Connect, generated from glcd1loc.xaml
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/Glcd1133;component/glcd1loc.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        internal Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Connection IDs follow the element order in glcd1loc.xaml. Reordering the XAML
            // without these cases binds the wrong fields.
            switch (connectionId)
            {
                case 1:
                    this.FrmGlcd1Loc = (Glcd1Loc)target;
                    this.FrmGlcd1Loc.Loaded += new RoutedEventHandler(this.FrmGlcd1Loc_Loaded);
                    break;
                case 2:
                    this.grdMain = (JalroTra.ConfirmGridView)target;
                    this.grdMain.OnOk += new JalroTra.ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
                    break;
                case 3:
                    this.TabCtrl = (JalroTra.ExTabControl)target;
                    break;
                case 4:
                    this.PageGeneral = (JalroTra.ExTabItem)target;
                    break;
                case 5:
                    this.conGrid = (JalroTra.GridLayout)target;
                    break;
                case 6:
                    this.gp2 = (GroupBox)target;
                    break;
                case 7:
                    this.grd2 = (JalroTra.GridLayout)target;
                    break;
                case 8:
                    this.lblNgay_ct1 = (TextBlock)target;
                    break;
                case 9:
                    this.txtNgay_ct1 = (JalroTra.DateTextBox)target;
                    break;
                case 10:
                    this.lblNgay_ct2 = (TextBlock)target;
                    break;
                case 11:
                    this.txtNgay_ct2 = (JalroTra.DateTextBox)target;
                    break;
                case 12:
                    this.lblluy_ke = (TextBlock)target;
                    break;
                case 13:
                    this.txtluy_ke = (CustomTextBox)target;
                    break;
                case 14:
                    this.lblluy_ke2 = (TextBlock)target;
                    break;
                case 15:
                    this.lblgccdkt = (CheckBox)target;
                    this.lblgccdkt.Checked += new RoutedEventHandler(this.lblgccdkt_Checked);
                    this.lblgccdkt.Unchecked += new RoutedEventHandler(this.lblgccdkt_Unchecked);
                    break;
                case 16:
                    this.cboChon_mau = (Infragistics.Windows.Editors.XamComboEditor)target;
                    break;
                case 17:
                    this.gb_dvcs = (GroupBox)target;
                    break;
                case 18:
                    this.lbMADVCS = (TextBlock)target;
                    break;
                case 19:
                    this.txtMaDVCS = (JalroTra.AutoCompleteTextBox)target;
                    break;
                case 20:
                    this.gbmau_bc = (GroupBox)target;
                    break;
                case 21:
                    this.tblmau_bc = (TextBlock)target;
                    break;
                case 22:
                    this.cbmau_bc = (Infragistics.Windows.Editors.XamComboEditor)target;
                    break;
                case 23:
                    this.GridSearch = (SmReport.ControlDetailFilter3)target;
                    break;
                case 24:
                    this.txtSearch = (TextBlock)target;
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
#endif
    }
}

#pragma warning disable 1591

namespace GlqtttnTT80
{
    using JalroTra;
    using LorlaNor.SM.FormBrowse;
    using SmReport;
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// GlqtttnTT156PLLoc
    /// </summary>
    public partial class GlqtttnTT156PLLoc : FormFilter, ILoc, IComponentConnector
    {
        
        private FormBrowse oBrowse;
        
#if PASTED_GENERATED_CODE // pasted generated members of the XAML; the markup compiler now generates them
        internal GlqtttnTT156PLLoc FrmGlqtttnTT156Loc;
        
        internal ConfirmGridView grdMain;
        
        internal ExTabControl TabCtrl;
        
        internal ExTabItem PageGeneral;
        
        internal GridLayout conGrid;
        
        internal GroupBox gpCon;
        
        internal GridLayout grdCon;
        
        internal System.Windows.Controls.TextBlock lblPeriod1;
        
        internal JalroTra.NumericTextBox txtPeriod1;
        
        internal System.Windows.Controls.TextBlock lblYear1;
        
        internal JalroTra.NumericTextBox txtYear1;
        
        internal JalroTra.DateTextBox txtNgay_ct11;
        
        internal JalroTra.DateTextBox txtNgay_ct12;
        
        internal System.Windows.Controls.TextBlock lblPeriod2;
        
        internal JalroTra.NumericTextBox txtPeriod2;
        
        internal System.Windows.Controls.TextBlock lblYear2;
        
        internal JalroTra.NumericTextBox txtYear2;
        
        internal JalroTra.DateTextBox txtNgay_ct21;
        
        internal JalroTra.DateTextBox txtNgay_ct22;
        
        internal GroupBox gb_dvcs;
        
        internal TextBlock lbMADVCS;
        
        internal AutoCompleteTextBox txtMaDVCS;
        
        internal GroupBox gbmau_bc;
        
        internal TextBlock tblmau_bc;
        
        internal Infragistics.Windows.Editors.XamComboEditor cbmau_bc;
        
        internal ControlDetailFilter3 GridSearch;
        
        internal Canvas pnlSearch;
        
        internal TextBlock lblSearch;
        
        private bool _contentLoaded;
#endif
        
        /// <summary>
        /// Set to true by the constructor. While it stays true, OK only stores the filter and hides
        /// the window, leaving the report run to the caller.
        /// </summary>
        private bool _isFirstLoad;

        public bool isFirstLoad
        {
            get
            {
                return this._isFirstLoad;
            }
            set
            {
                this._isFirstLoad = value;
            }
        }
        
        public GlqtttnTT156PLLoc()
        {
            this.InitializeComponent();
            isFirstLoad = true;
        }

        public void SetFirstFocus()
        {
            this.txtPeriod1.Focus();
        }

        private StartUp _xuLy = null;

        public StartUp XuLy
        {
            get
            {
                return _xuLy;
            }
            set
            {
                _xuLy = value;
            }
        }

        /// <summary>
        /// The SQL string must be regenerated before it is read; otherwise arrStrFilter[0] holds
        /// the text from the last generation.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                this.GridSearch._GenerateSQLString();
                return this.GridSearch.arrStrFilter[0];
            }
        }

        private bool _isOk = false;

        public bool IsOk
        {
            get
            {
                return _isOk;
            }
            set
            {
                _isOk = value;
            }
        }
        
        /// <summary>
        /// The period values go into Report.Properties before the window is hidden. Hide rather
        /// than Close keeps the instance and its entries for reuse.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.CheckValid())
            {
                // Years are stored from Value, but months from nValue.
                SmReport.Report.Properties["M_NAM1"] = this.txtYear1.Value;
                SmReport.Report.Properties["M_NAM2"] = this.txtYear2.Value;
                SmReport.Report.Properties["M_THANG1"] = this.txtPeriod1.nValue;
                SmReport.Report.Properties["M_THANG2"] = this.txtPeriod2.nValue;


                this.IsOk = true;
                if (!isFirstLoad)
                {
                    this.XuLy.GenSql();
                    this.XuLy.oBrowse_CTRL_R(null, null);
                }
                this.Hide();
            }
        }
        
        /// <summary>
        /// Shows a message and moves focus to the offending field. After the first zero-value
        /// failure, the remaining zero checks stay silent.
        /// </summary>
        private bool CheckValid()
        {
            Boolean flag = true;
            int mn21 = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int thang21 = LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);

            int nam1, nam2;
            // Only zero is rejected here; out-of-range years are already replaced when a year box
            // loses focus.
            nam1 = Convert.ToInt16(txtYear1.Value);
            nam2 = Convert.ToInt16(txtYear2.Value);
            if ((nam1 == 0 && flag))
            {
                ExMessageBox.Show(3925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtYear1.Focus();
            }
            if ((nam2 == 0 && flag))
            {
                ExMessageBox.Show(3926, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtYear2.Focus();
            }


            int period1, period2;
            period1 = Convert.ToInt16(txtPeriod1.Value);
            if ((period1 == 0 && flag))
            {
                ExMessageBox.Show(1580, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtPeriod1.Focus();
            }
            period2 = Convert.ToInt16(txtPeriod2.Value);
            if ((period2 == 0 && flag))
            {
                ExMessageBox.Show(1595, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtPeriod2.Focus();
            }
            // Periods are compared as month counts. For example, 2021/12 gives 2021*12+12 = 24264
            // and 2022/1 gives 24265, so a start in December is still before an end in the next
            // January.
            if ((nam2 * 12 + period2 < nam1 * 12 + period1))
            {
                ExMessageBox.Show(1605, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                // Unlike the zero checks, this one runs even when an earlier check has already
                // failed.
                txtYear2.Focus();
            }


            return flag;
        }
        
        /// <summary>
        /// The filter control is configured first. Then both period handlers run once so that empty
        /// or invalid months get the current month and the date boxes are filled on open. Years are
        /// not normalised here.
        /// </summary>
        private void FrmGlqtttnTT156Loc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.GridSearch.filterID = "GlqtttnTT80";
            this.GridSearch.tableList = "ct00";
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }
        
        protected override bool IsEnterToPassObject(object sender)
        {
            // Always true for the combo editor, whatever the base rule says.
            if (sender is Infragistics.Windows.Editors.XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }
        
        private void txt_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Wired only to NumericTextBox controls in Connect, so the cast yields a control here.
            JalroTra.NumericTextBox txt = sender as JalroTra.NumericTextBox;
            txt.SelectAll();
        }
        
        private void FrmGlqtttnTT156Loc_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a bare F3 opens the template editor; with Ctrl, Shift or Alt held it is
            // ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F3) TemplateHelper.EditTemplate();
        }
        
        private void txtPeriod1_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // DBNull is tested first so the conversion never sees it. Empty, zero or out-of-range
            // months (outside 1 to 12) become the current month.
            if (txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12) txtPeriod1.Text = DateTime.Now.Month.ToString();
            PeriodChanged();
        }
        
        private void txtPeriod2_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12) txtPeriod2.Text = DateTime.Now.Month.ToString();
            PeriodChanged();
        }
        
        private void txtYear1_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Years outside 1900 to 2078, zero or empty are replaced by the current year.
            if (txtYear1.Value == DBNull.Value || txtYear1.Value.ToString() == "0" || Convert.ToInt32(txtYear1.Value) < 1900 || Convert.ToInt32(txtYear1.Value) > 2078)
            {
                txtYear1.Text = DateTime.Now.Year.ToString();
            }
            PeriodChanged();
        }
        
        private void txtYear2_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078) txtYear2.Text = DateTime.Now.Year.ToString();
            PeriodChanged();
        }
        
        /// <summary>
        /// Reads nam1, ky1, nam2 and ky2 from the bound DataTable row, not from the text boxes, so
        /// it relies on binding having pushed the typed values into the row.
        /// </summary>
        private void PeriodChanged()
        {
            try
            {
                System.Data.DataTable dt1 = this.DataContext as DataTable;
                // The casts need Int32 columns. Any exception here is swallowed, and the date
                // boxes then keep their old values.
                int nam = (int)dt1.Rows[0]["nam1"], ky = (int)dt1.Rows[0]["ky1"];

                // A zero in the first pair returns before the second pair is read, so the
                // end-period dates are left unchanged too.
                if (nam == 0 || ky == 0) return;

                txtNgay_ct11.Value = new DateTime(nam, ky, 1);
                // First of the next month minus one day gives the month end, e.g. year 2024 month
                // 2 gives 29 Feb 2024.
                txtNgay_ct12.Value = new DateTime(nam, ky, 1).AddMonths(1).AddDays(-1);

                nam = (int)dt1.Rows[0]["nam2"];
                ky = (int)dt1.Rows[0]["ky2"];
                if (nam == 0 || ky == 0) return;
                txtNgay_ct21.Value = new DateTime(nam, ky, 1);
                txtNgay_ct22.Value = new DateTime(nam, ky, 1).AddMonths(1).AddDays(-1);
            }
            catch (Exception)
            {
            }

        }

        public string Ma_dvcs
        {
            get
            {
                return txtMaDVCS.Text;
            }
            set
            {
                txtMaDVCS.Text = value;
            }
        }

        /// <summary>
        /// The start date comes from the first day of the starting period.
        /// </summary>
        public DateTime Tu_ngay
        {
            get
            {
                // Throws if the date box holds no DateTime.
                return (DateTime)txtNgay_ct11.Value;
            }
            set
            {
                txtNgay_ct11.Value = value;
            }
        }

        /// <summary>
        /// The end date comes from the last day of the ending period.
        /// </summary>
        public DateTime Den_ngay
        {
            get
            {
                return (DateTime)txtNgay_ct22.Value;
            }
            set
            {
                txtNgay_ct22.Value = value;
            }
        }

        /// <summary>
        /// This ILoc member has a fixed value here, and its setter discards whatever is assigned.
        /// The same holds for So_lan, Doanh_nghiep, Lien_ket and Gia_han.
        /// </summary>
        public bool Phu_thuoc
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public int So_lan
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public bool Doanh_nghiep
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public bool Lien_ket
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string Gia_han
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        
#if PASTED_GENERATED_CODE // pasted generated members of the XAML; the markup compiler now generates them
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/GlqtttnTT80;component/glqtttntt28plloc.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }



        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Each connection id matches an element in the window's markup, in document order.
            switch (connectionId)
            {
                case 1:
                    this.FrmGlqtttnTT156Loc = ((GlqtttnTT156PLLoc)(target));
                    this.FrmGlqtttnTT156Loc.Loaded += new System.Windows.RoutedEventHandler(this.FrmGlqtttnTT156Loc_Loaded);
                    this.FrmGlqtttnTT156Loc.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.FrmGlqtttnTT156Loc_PreviewKeyDown);
                    return;
                case 2:
                    this.grdMain = ((JalroTra.ConfirmGridView)(target));
                    this.grdMain.OnOk += new JalroTra.ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
                    return;
                case 3:
                    this.TabCtrl = ((JalroTra.ExTabControl)(target));
                    return;
                case 4:
                    this.PageGeneral = ((JalroTra.ExTabItem)(target));
                    return;
                case 5:
                    this.conGrid = ((JalroTra.GridLayout)(target));
                    return;
                case 6:
                    this.gpCon = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 7:
                    this.grdCon = ((JalroTra.GridLayout)(target));
                    return;
                case 8:
                    this.lblPeriod1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 9:
                    this.txtPeriod1 = ((JalroTra.NumericTextBox)(target));
                    this.txtPeriod1.GotFocus += new System.Windows.RoutedEventHandler(this.txt_GotFocus);
                    this.txtPeriod1.LostFocus += new System.Windows.RoutedEventHandler(this.txtPeriod1_LostFocus);
                    return;
                case 10:
                    this.lblYear1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 11:
                    this.txtYear1 = ((JalroTra.NumericTextBox)(target));
                    this.txtYear1.GotFocus += new System.Windows.RoutedEventHandler(this.txt_GotFocus);
                    this.txtYear1.LostFocus += new System.Windows.RoutedEventHandler(this.txtYear1_LostFocus);
                    return;
                case 12:
                    this.txtNgay_ct11 = ((JalroTra.DateTextBox)(target));
                    return;
                case 13:
                    this.txtNgay_ct12 = ((JalroTra.DateTextBox)(target));
                    return;
                case 14:
                    this.lblPeriod2 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 15:
                    this.txtPeriod2 = ((JalroTra.NumericTextBox)(target));
                    this.txtPeriod2.GotFocus += new System.Windows.RoutedEventHandler(this.txt_GotFocus);
                    this.txtPeriod2.LostFocus += new System.Windows.RoutedEventHandler(this.txtPeriod2_LostFocus);
                    return;
                case 16:
                    this.lblYear2 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 17:
                    this.txtYear2 = ((JalroTra.NumericTextBox)(target));
                    this.txtYear2.GotFocus += new System.Windows.RoutedEventHandler(this.txt_GotFocus);
                    this.txtYear2.LostFocus += new System.Windows.RoutedEventHandler(this.txtYear2_LostFocus);
                    return;
                case 18:
                    this.txtNgay_ct21 = ((JalroTra.DateTextBox)(target));
                    return;
                case 19:
                    this.txtNgay_ct22 = ((JalroTra.DateTextBox)(target));
                    return;
                case 20:
                    this.gb_dvcs = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 21:
                    this.lbMADVCS = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 22:
                    this.txtMaDVCS = ((JalroTra.AutoCompleteTextBox)(target));
                    return;
                case 23:
                    this.gbmau_bc = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 24:
                    this.tblmau_bc = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 25:
                    this.cbmau_bc = ((Infragistics.Windows.Editors.XamComboEditor)(target));
                    return;
                case 26:
                    this.GridSearch = ((SmReport.ControlDetailFilter3)(target));
                    return;
                case 27:
                    this.pnlSearch = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 28:
                    this.lblSearch = ((System.Windows.Controls.TextBlock)(target));
                    return;
            }
            this._contentLoaded = true;
        }
#endif
    }
}

/*
 * A WPF filter dialog for a report that runs from one year and period to another. It also collects
 * a supplement count, three company-type flags and a unit code. On load it sets the GridSearch
 * filter target, fills in default periods and reads the flags from JalroTra.Sys.Var. Leaving a
 * year or period box replaces an invalid value with the current year or month, then recomputes the
 * first-day and last-day boxes from the bound DataTable. OK validates the input, writes the flags
 * back to Sys.Var, and copies the count into StartUp and the years and months into
 * Report.Properties. On any load but the first, it also regenerates and reloads the browse through
 * XuLy before hiding.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using Infragistics.Windows.Editors;
using JalroTra;


namespace GlqtttnTT80
{
    public partial class GlqtttnTT156Loc:ILoc
    {
        public bool isFirstLoad { get; set; }
        /// <summary>
        /// Starting with isFirstLoad true means the first successful OK only stores the values and
        /// hides, without calling GenSql on XuLy.
        /// </summary>
        public GlqtttnTT156Loc(string mau_bc)
        {
            InitializeComponent();
            isFirstLoad = true;
        }
        public void SetFirstFocus()
        {
            txtPeriod1.Focus();
        }

        /// <summary>
        /// Only a bare F3 opens template editing; F3 with Ctrl, Shift or Alt passes through
        /// untouched.
        /// </summary>
        private void FrmGlqtttnTT156Loc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F3)
                TemplateHelper.EditTemplate();
        }
        private StartUp xuly;
        /// <summary>
        /// Must be assigned before OK is accepted with isFirstLoad false, because that path calls
        /// GenSql and oBrowse_CTRL_R on it.
        /// </summary>
        public StartUp XuLy { get { return xuly; } set { xuly = value; } }


       /// <summary>
       /// Every read rebuilds the SQL strings from the GridSearch control, then returns the first
       /// generated string.
       /// </summary>
       public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }


       private bool isOk;

        public bool IsOk
        {
           get { return isOk; }
            set { isOk = value; }
        }

       /// <summary>
       /// If validation fails, the dialog stays open and IsOk is left unchanged. Otherwise the
       /// flags and report properties are written before the optional requery, so the regenerated
       /// SQL can use them.
       /// </summary>
       private void ConfirmGridView_OnOk(object sender,RoutedEventArgs e)
        {

            if (CheckValid())
            {
                SetSysvar();
                StartUp.nLanbosung = (int)txtLanBosung.nValue;
                Report.Properties["M_NAM1"] = txtYear1.Value;
                Report.Properties["M_NAM2"] = txtYear2.Value;
                Report.Properties["M_THANG1"] = M_THANG1;
                Report.Properties["M_THANG2"] = M_THANG2;
                
                IsOk = true;
                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null,null);
                }
                this.Hide();
            }
        }

       /// <summary>
       /// Each checkbox is ticked only when the variable's text is exactly "1"; any other value
       /// leaves it unticked.
       /// </summary>
       private void GetSysvar()
       {
           chkDoanh_nghiep.IsChecked = JalroTra.Sys.Var["M_DN_NHO"].ToString().Equals("1");
           chkPhu_thuoc.IsChecked = JalroTra.Sys.Var["M_DN_SXPT"].ToString().Equals("1");
           chkLien_ket.IsChecked = JalroTra.Sys.Var["M_DN_KHLK"].ToString().Equals("1");
       }
       private void SetSysvar()
       {
           // A null IsChecked fails the == true test, so it is stored as 0.
           JalroTra.Sys.Var["M_DN_NHO"] = chkDoanh_nghiep.IsChecked == true ? 1 : 0;
           JalroTra.Sys.Var["M_DN_SXPT"] = chkPhu_thuoc.IsChecked == true ? 1 : 0;
           JalroTra.Sys.Var["M_DN_KHLK"] = chkLien_ket.IsChecked == true ? 1 : 0;
       }
       /// <summary>
       /// Each zero check runs only while isTrue is still true, so only the first empty field gets
       /// a message and focus. The ordering check at the end runs regardless.
       /// </summary>
       private bool CheckValid()
        {
            bool isTrue = true;
            int nYear = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int nMonth = LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);
            int nNam1 = Convert.ToInt16(txtYear1.Value);
            int nNam2 = Convert.ToInt16(txtYear2.Value);
            if (nNam1 == 0 && isTrue)
            {
                ExMessageBox.Show(3925,
                       "Năm không hợp lệ!",
                       MessageBoxButton.OK,
                       MessageBoxImage.Asterisk);
                isTrue = false;
                txtYear1.Focus();
            }
            if (nNam2 == 0 && isTrue)
            {
                ExMessageBox.Show(3926,
                       "Năm không hợp lệ!",
                       MessageBoxButton.OK,
                       MessageBoxImage.Asterisk);
                isTrue = false;
                txtYear2.Focus();
            }
            int nKy1 = Convert.ToInt16(txtPeriod1.Value);
            if (nKy1 == 0 && isTrue)
            {
                ExMessageBox.Show(1530,
                            "Kỳ từ 1 đến 12!",
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                isTrue = false;
                txtPeriod1.Focus();
            }
            int nKy2 = Convert.ToInt16(txtPeriod2.Value);
            if (nKy2 == 0 && isTrue)
            {
                ExMessageBox.Show(1545,
                              "Kỳ từ 1 đến 12!",
                              MessageBoxButton.OK,
                              MessageBoxImage.Asterisk);
                isTrue = false;
                txtPeriod2.Focus();
            }
            // Year and period are folded into one month count. For example, year 5 period 12 gives
            // 72 and year 6 period 1 gives 73, so that range passes, but swapping the two ends
            // fails.
            if (nNam2 * 12 + nKy2 < nNam1 * 12 + nKy1)
            {
                ExMessageBox.Show(1555,
                              "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!",
                              MessageBoxButton.OK,
                              MessageBoxImage.Asterisk);
                isTrue = false;
                txtYear2.Focus();
            }
            return isTrue;
        }


        /// <summary>
        /// The filter ID and table are set here, before any AdvanceFilter read. The period handlers
        /// are called with null senders to fill defaults and the date boxes before the user edits
        /// anything.
        /// </summary>
        private void FrmGlqtttnTT156Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "GlqtttnTT80";
            GridSearch.tableList = "ct00";
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null,null);
            GetSysvar();
        }

        /// <summary>
        /// Treating Enter on a XamComboEditor as passing focus lets the user move past combo boxes
        /// by keyboard; other senders follow the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// Selecting everything on focus makes typed digits replace the old number instead of being
        /// appended.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {

            // The DBNull and "0" tests come first, so the conversions only run when a value
            // exists. Anything outside 1 to 12 becomes the current month.
            if (txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            PeriodChanged();
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {

            if (txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            PeriodChanged();
        }

        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {

            // Any year outside 1900 to 2078, or a blank one, becomes the current year.
            if (txtYear1.Value == DBNull.Value || txtYear1.Value.ToString() == "0" || Convert.ToInt32(txtYear1.Value) < 1900 || Convert.ToInt32(txtYear1.Value) > 2078)
            {
                txtYear1.Text = DateTime.Now.Year.ToString();
            }
            PeriodChanged();
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {


            if (txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
                txtYear2.Text = DateTime.Now.Year.ToString();
            PeriodChanged();
        }

        /// <summary>
        /// The years and periods are read from the DataContext table's first row, not from the text
        /// boxes. A month's last day comes from adding one month to its first day and subtracting a
        /// day. For example, ky1 = 2 yields the 1st and then the 28th or 29th of February,
        /// depending on the year.
        /// </summary>
        private void PeriodChanged()
        {
            try
            {
                DataTable dtDateRange = DataContext as DataTable;
                int nam1 = (int)dtDateRange.Rows[0]["nam1"];
                int ky1 = (int)dtDateRange.Rows[0]["ky1"];
                // A zero in the first pair returns early, so the second pair's date boxes are not
                // refreshed either.
                if (nam1 == 0 || ky1 == 0) return;
                txtNgay_ct11.Value = new DateTime(nam1, ky1, 1);
                txtNgay_ct12.Value = new DateTime(nam1, ky1, 1).AddMonths(1).AddDays(-1);

                int nam2, ky2;
                nam2 = (int)dtDateRange.Rows[0]["nam2"];
                ky2 = (int)dtDateRange.Rows[0]["ky2"];
                if (nam2 == 0 || ky2 == 0) return;
                txtNgay_ct21.Value = new DateTime(nam2, ky2, 1);
                txtNgay_ct22.Value = new DateTime(nam2, ky2, 1).AddMonths(1).AddDays(-1);
            }
            catch (Exception)
            {
                
            }

        }

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // Putting back "0" keeps the supplement count from ever being left blank.
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
                txtLanBosung.Text = "0";
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        #region ILoc Members
        public string Ma_dvcs{
            get{return txtMaDVCS.Text;}
            set{txtMaDVCS.Text = value;}
        }
        /// <summary>
        /// Tu_ngay is the first day of the starting period and Den_ngay is the last day of the
        /// ending period, both as filled in by PeriodChanged.
        /// </summary>
        public DateTime Tu_ngay
        {
            get { return (DateTime)txtNgay_ct11.Value; }
            set { txtNgay_ct11.Value = value; }
        }
        public DateTime Den_ngay
        {
            get { return (DateTime)txtNgay_ct22.Value; }
            set { txtNgay_ct22.Value = value; }
        }
        public bool Doanh_nghiep { get { return (bool)chkDoanh_nghiep.IsChecked; } set { chkDoanh_nghiep.IsChecked = value; } }
        public bool Phu_thuoc { get { return (bool)chkPhu_thuoc.IsChecked; } set { chkPhu_thuoc.IsChecked = value; } }
        public bool Lien_ket { get { return (bool)chkLien_ket.IsChecked; } set { chkLien_ket.IsChecked = value; } }
        /// <summary>
        /// Reads the supplement count from the numeric box; any value assigned is discarded.
        /// </summary>
        public int So_lan {
            get{return (int)txtLanBosung.nValue;}
            set{}
        }
        public string Gia_han {
            get { return ""; }
            set{}
        }
        #endregion


    }
}

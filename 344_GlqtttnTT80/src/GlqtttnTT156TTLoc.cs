/*
 * Collects a report filter: a year and period range, two company-type flags and an amendment
 * count, which it checks and then writes into report properties and the shared Sys.Var settings.
 * On load, and whenever a year or period box loses focus, an empty or out-of-range entry is
 * replaced with the current month or year, and PeriodChanged then works out the first and last day
 * of each period from the DataContext table. OK runs CheckValid and then SetSysvar. If isFirstLoad
 * is false it also has XuLy regenerate its SQL and refresh before the form hides. The ILoc
 * properties read the chosen values back; some of them return fixed values.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using JalroTra;
using SmReport;
using Infragistics.Windows.Editors;
using LorlaNor;

namespace GlqtttnTT80
{
    /// <summary>
    /// Interaction logic for glqtttntt28ttloc.xaml
    /// </summary>
    public partial class GlqtttnTT156TTLoc : SmReport.FormFilter, ILoc
    {
        LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Set to true in the constructor. While it stays true, OK only stores the values and hides
        /// the form; once false, OK also regenerates the SQL and refreshes through XuLy.
        /// </summary>
        public bool isFirstLoad { get; set; }

        public GlqtttnTT156TTLoc(string mau_bc)
        {
            InitializeComponent();
            isFirstLoad = true;
        }

        static object[] arraySeletedCells;
        public void SetFirstFocus()
        {
            txtPeriod1.Focus();
        }

        StartUp _xuly;
        public StartUp XuLy { get { return _xuly; } set { _xuly = value; } }


        /// <summary>
        /// Each read rebuilds the grid search's filter strings and returns only the first one.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        #region THAO TAC VOI FORM

        private bool islock = false;
        public bool IsOk
        {
            get { return islock; }
            set { islock = value; }
        }

        /// <summary>
        /// When CheckValid fails, nothing is stored and the form stays open so the user can correct
        /// the field that received focus.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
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
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                Hide();
            }
        }

        private void GetSysvar()
        {
            // Flags are kept in Sys.Var as 1 or 0; a value whose string form is exactly "1" checks
            // the box, and any other value clears it.
            chkDoanh_nghiep.IsChecked = Sys.Var["M_DN_NHO"].ToString().Equals("1");
            chkPhu_thuoc.IsChecked = Sys.Var["M_DN_SXPT"].ToString().Equals("1");
        }

        private void SetSysvar()
        {
            // An unchecked box and an indeterminate (null) box are both stored as 0.
            Sys.Var["M_DN_NHO"] = chkDoanh_nghiep.IsChecked == true ? 1 : 0;
            Sys.Var["M_DN_SXPT"] = chkPhu_thuoc.IsChecked == true ? 1 : 0;
        }

        /// <summary>
        /// Each zero check also requires ok, so only the first failing year or period shows a
        /// message and takes focus. The range check has no such guard and can add a second message.
        /// It compares months counted as year*12+period: 2023/12 gives 24288 and 2024/1 gives
        /// 24289, so that range passes.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;

            int year_tax = NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int period_tax = NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);

            int y1 = Convert.ToInt16(txtYear1.Value);
            int y2 = Convert.ToInt16(txtYear2.Value);
            if (y1 == 0 && ok)
            {
                ExMessageBox.Show(3925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                ok = false;
                txtYear1.Focus();
            }
            if (y2 == 0 && ok)
            {
                ExMessageBox.Show(3926, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                ok = false;
                txtYear2.Focus();
            }
            

            int p1 = Convert.ToInt16(txtPeriod1.Value);
            if (p1 == 0 && ok)
            {
                ExMessageBox.Show(1530, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Information);
                ok = false;
                txtPeriod1.Focus();
            }

            int p2 = Convert.ToInt16(txtPeriod2.Value);
            if (p2 == 0 && ok)
            {
                ExMessageBox.Show(1545, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Information);
                ok = false;
                txtPeriod2.Focus();
            }

            if (y2 * 12 + p2 < y1 * 12 + p1)
            {
                ExMessageBox.Show(1555, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Information);
                ok = false;
                txtYear2.Focus();
            }

            return ok;
        }

        /// <summary>
        /// The two period handlers are called directly so that stored values get normalised and the
        /// date boxes filled before the user touches anything.
        /// </summary>
        private void FrmGlqtttnTT156Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "GlqtttnTT80";
            GridSearch.tableList = "ct00";
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
            GetSysvar();
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox tb = sender as NumericTextBox;
            tb.SelectAll();
        }

        private void FrmGlqtttnTT156Loc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F3 with no modifier key opens the template editor; F3 with a modifier is ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F3)
                TemplateHelper.EditTemplate();
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            // The DBNull check comes first, so Convert is never reached for an empty value. A
            // period outside 1 to 12 becomes the current month, and the date boxes are then
            // recomputed.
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
            // A year outside 1900 to 2078 becomes the current year.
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
        /// Reads from the first row of the DataContext table. Year 2024, period 2 gives 1 Feb 2024
        /// and then, one month on less one day, 29 Feb 2024. A zero in the first pair returns
        /// before the second pair is touched. Any exception, such as a missing table, a failed cast
        /// or a month above 12, is swallowed and leaves the date boxes as they were.
        /// </summary>
        private void PeriodChanged()
        {
            try
            {
                DataTable dt = DataContext as DataTable;
                int year1 = (int)dt.Rows[0]["nam1"];
                int period1 = (int)dt.Rows[0]["ky1"];

                if (year1 == 0 || period1 == 0) return;

                txtNgay_ct11.Value = new DateTime(year1, period1, 1);
                txtNgay_ct12.Value = new DateTime(year1, period1, 1).AddMonths(1).AddDays(-1);

                int year2 = (int)dt.Rows[0]["nam2"];
                int period2 = (int)dt.Rows[0]["ky2"];

                if (year2 == 0 || period2 == 0) return;

                txtNgay_ct21.Value = new DateTime(year2, period2, 1);
                txtNgay_ct22.Value = new DateTime(year2, period2, 1).AddMonths(1).AddDays(-1);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank amendment count becomes "0", so nValue has a number to read when OK is
            // pressed.
            if (String.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
                txtLanBosung.Text = "0";
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        #region Function

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        public string Ma_dvcs
        {
            get { return txtMaDVCS.Text; }
            set { txtMaDVCS.Text = value; }
        }

        /// <summary>
        /// The range runs from the start of the first period to the end of the second. The cast
        /// needs each box to hold a DateTime.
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

        public bool Doanh_nghiep
        {
            get { return (bool)chkDoanh_nghiep.IsChecked; }
            set { chkDoanh_nghiep.IsChecked = value; }
        }

        public bool Phu_thuoc
        {
            get { return (bool)chkPhu_thuoc.IsChecked; }
            set { chkPhu_thuoc.IsChecked = value; }
        }

        /// <summary>
        /// Lien_ket always reports false and Gia_han always an empty string. Their setters, like
        /// the setter of So_lan, discard the value.
        /// </summary>
        public bool Lien_ket
        {
            get { return false; }
            set { }
        }

        public int So_lan
        {
            get { return (int)txtLanBosung.nValue; }
            set { }
        }

        public string Gia_han
        {
            get { return ""; }
            set { }
        }

        #endregion
    }
}

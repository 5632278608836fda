/*
 * A filter dialog for year, period and unit. On load it fills the unit from the system object's
 * default unit, resolves its name, shows the period's date range and focuses the year. OK sets the
 * result flag and hides the form instead of closing it, so the form and its values stay alive
 * after ShowDialog returns.
 */
using System;
using SmReport;
using JalroTra;
using Infragistics.Windows.Editors;
using SmErrorLib;
namespace GLCTCLTG
{
    /// <summary>
    /// Interaction logic for GlctkcLoc.xaml
    /// </summary>
    public partial class GlctkcLoc : FormFilter
    {
        private bool bIsOK = false; //check if OK or Cancel was pressed
        public GlctkcLoc()
        {
            InitializeComponent();
            // The style is stored in the shared StartUp field each time a filter form is created.
            StartUp.Ma_qsStyle = (System.Windows.Style)this.FindResource("Ma_qsStyle");
        }
        // this method is used as showDialog with return result  bIsOK
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            bIsOK = true;
            this.Hide();
        }
        

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            txtMa_dvcs.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;
            txtMa_dvcs.SearchInit();
            // The textbox itself is passed as sender because the handler casts sender, and a null
            // sender would throw before its try block.
            txtMa_dvcs_LostFocus(txtMa_dvcs, null);
            txtKy_LostFocus(null, null);
            txtYear.Focus();
        }

        private void txtYear_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void txtKy_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void txtKy_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The same range check as the period dialog: years 1900 to 2079, periods 1 to 12;
                // bad text throws and is logged, leaving the label unchanged.
                if (!string.IsNullOrEmpty(txtYear.Text) && !string.IsNullOrEmpty(txtKy.Text) && Convert.ToInt32(txtYear.Text.Trim()) >= 1900 && Convert.ToInt32(txtYear.Text.Trim()) <= 2079 && Convert.ToInt32(txtKy.Text.Trim()) >= 1 && Convert.ToInt32(txtKy.Text.Trim()) <= 12)
                {
                    int nam = (int)txtYear.nValue;
                    int ky_bd = (int)txtKy.nValue;
                    int ky_kt = ky_bd;
                    DateTime dtStart = LorlaNor.NgayTC.StartOfPeriod(nam, ky_bd);
                    DateTime dtEnd = LorlaNor.NgayTC.EndOfPeriod(nam, ky_kt);
                    lblTuDen.Text = dtStart.Date.ToShortDateString() + " -> " + dtEnd.ToShortDateString();
                }
            }
            catch (Exception Ex)
            {

                ErrorLog.CatchMessage(Ex);
            }
      }

        private void txtMa_dvcs_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            // No selected row clears the name; a failure reading the name column is ignored and
            // leaves the old name shown.
            if (txt.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    if (txt.RowResult != null)
                    {
                        if (JalroTra.StartupBase.M_LAN == "V")
                            txtTen_dvcs.Text = txt.RowResult["ten_dvcs"].ToString();
                        else
                            txtTen_dvcs.Text = txt.RowResult["ten_dvcs2"].ToString();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

     }
}

/*
 * Collects a period filter for allocation definitions: a month, a year and a unit code, each
 * checked in turn before the dialog is accepted. On OK the inputs become a SQL WHERE fragment
 * stored in StartUp.preFilter. The window is then hidden, not closed, and isClose is cleared to
 * mark acceptance. Leaving the month or year editor fills txtBlockPeriod with the start date of
 * that period. Only a filled txtBlockPeriod adds the period-overlap clause to the filter. The unit
 * label shows the lookup's current row, in Vietnamese or by its second-language name.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmReport;
using JalroTra;
using static JalroTra.Sys;


namespace Glbkpbdk
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : FormFilter
    {
        /// <summary>
        /// Registered as ReadOnlyMaDVCS with Window as owner type and a default of true; MaDVCS
        /// below reads and writes it.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
             DependencyProperty.Register("ReadOnlyMaDVCS",
            typeof(bool), typeof(Window),
            new PropertyMetadata(true));
        /// <summary>
        /// Starts true and is cleared only by a successful OK, so any other way of leaving the
        /// window keeps it true.
        /// </summary>
        public bool isClose = true;
       
        //**********************************
        // Declare public properties
        //**********************************
        public StartFrm()
        {
            InitializeComponent();
        }
        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }

        //**********************************
        // Declare all the delegates here
        //**********************************

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
           
            txtMonth.Focus();
            // RowResult is read only after SearchInit, so a unit code already in the lookup gets
            // its name shown on load.
            this.txtma_dvcs.SearchInit();

            // set label ten den dien giai
            if (this.txtma_dvcs.RowResult != null)
                this.lbTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? this.txtma_dvcs.RowResult["ten_dvcs"].ToString() : this.txtma_dvcs.RowResult["ten_dvcs2"].ToString();
        }


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int ky = Data.ToInt(this.txtMonth.Value);
            int nam = Data.ToInt(this.TxtYear.Value);

            // Checks run year, then month, then unit. The first failure shows its message, focuses
            // the offending editor and returns without touching preFilter.
            if (nam < 1900 || nam > 2070)
            {
                
                ExMessageBox.Show(110, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.TxtYear.Focus();
                return;
            }

            if (ky < 1 || ky > 12)
            {
                
                ExMessageBox.Show(3001, "Hiệu lực từ kỳ không hợp lệ!",MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMonth.Focus();
                return;
            }

            if(!txtma_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(302, "Chưa vào mã đơn vị cơ sở!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtma_dvcs.SetFocus();
                return;
            }
            // GET CONDITION FROM FILTER FORM
            StartUp.preFilter = " 1=1 ";
            // The unit clause is a prefix match. Single quotes are doubled so the typed code stays
            // inside the literal, and an empty code leaves only 1=1.
            if (!string.IsNullOrEmpty(this.txtma_dvcs.Text.Trim()))
                StartUp.preFilter = StartUp.preFilter + " AND ma_dvcs like '" + this.txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";

            DateTime subPeriod = this.txtBlockPeriod.dValue;

            // Periods compare as year*12+month. For year Y and month 3 the target is Y*12+3, so a
            // definition from month 12 of Y-1 (Y*12) to month 6 of Y (Y*12+6) matches.
            if (this.txtBlockPeriod.Value != null && this.txtBlockPeriod.Value != DBNull.Value)
            {
                StartUp.preFilter = StartUp.preFilter + " and nam_bd * 12 + ky_bd <= " + 
                    string.Format("{0} * 12 + {1}", nam, ky);
                StartUp.preFilter = StartUp.preFilter + " and nam_kt * 12 + ky_kt >= " + 
                    string.Format("{0} * 12 + {1}", nam, ky);
            }

            this.isClose = false;
            Hide();
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            // set label ten den dien giai
            if (this.txtma_dvcs.RowResult != null)
                this.lbTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? this.txtma_dvcs.RowResult["ten_dvcs"].ToString() : this.txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            else
                this.lbTenDVCS.Text = "";

        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Select-all is queued at Background priority so it runs after the pending focus work
            // has been processed.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                           new Action(() =>
                           {
                               Infragistics.Windows.Editors.XamMaskedEditor xme = sender as Infragistics.Windows.Editors.XamMaskedEditor;
                               xme.SelectionStart = 0;
                               xme.SelectionLength = xme.Text.Length + 1;
                           }));
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty editor or the value 0 leaves txtBlockPeriod as it is; any other value
            // recomputes it.
            if ((sender as Infragistics.Windows.Editors.XamMaskedEditor).Value == null)
            { 
                return; 
            }
            if (!(sender as Infragistics.Windows.Editors.XamMaskedEditor).Value.ToString().Equals("0"))
                ShowDay();
        }
        private void ShowDay()
        {
            // Both editors need text. Any parse or StartOfPeriod exception is swallowed, leaving
            // txtBlockPeriod unchanged.
            if (this.TxtYear.Text.Trim() == "" || this.txtMonth.Text.Trim() == "") return;
            try
            {
                int year = Convert.ToInt32(this.TxtYear.Text);
                int month = Convert.ToInt32(this.txtMonth.Text);
                DateTime date = NgayTC.StartOfPeriod(year, month);
                this.txtBlockPeriod.Value = date;
            }
            catch (Exception) { }
        }
    }
}

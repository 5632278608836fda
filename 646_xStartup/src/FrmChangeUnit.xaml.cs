/*
 * Dialog for choosing a unit code. On load it shows the current unit from the first row of the
 * loader's DmdvcsInfo and applies the language option. It then moves focus to the unit combo.
 * Leaving the combo fills in the chosen unit's name, and OK succeeds only once a unit row is
 * selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using SysLib;

namespace xStartup
{
    public partial class FrmChangeUnit : Form
    {
        SqlConnection sqlcn;
        System.Windows.Threading.DispatcherTimer tm=new System.Windows.Threading.DispatcherTimer();
       	public System.Data.DataTable dtdmdvcs=new System.Data.DataTable();

        #region Construction
        public FrmChangeUnit()
        {
            InitializeComponent();
            // Binds the form to the shared Startup.loader.
            this.BindingSysObj = Startup.loader;
        }
        #endregion Construction

        #region Customer
        private void WindowCloseButton_Click(object sender, RoutedEventArgs e)
        {
			this.Close();
        }

        private void OnDragMoveWindow(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected row the dialog stays open; setting DialogResult to true closes
            // it.
            if (cbMa_dvcs.RowResult == null)
            {
                JalroTra.ExMessageBox.Show(152, Startup.loader, "Unit invalid ", "0003", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            } this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses Ten_dvcs when the language is "V" and Ten_dvcs2 otherwise; needs at least one
            // row in DmdvcsInfo.
            this.txtMa_dvcs0.Text = string.Format(Language.M_SRT13, Startup.loader.DmdvcsInfo.Rows[0]["Ma_dvcs"].ToString().Trim(), Startup.M_LAN =="V"? Startup.loader.DmdvcsInfo.Rows[0]["Ten_dvcs"] : Startup.loader.DmdvcsInfo.Rows[0]["Ten_dvcs2"]);
            ChangeLanguage(Startup.loader.GetOption(sysOption.none).ToString());

            // Background priority defers the focus change until loading and layout have finished.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                this.cbMa_dvcs.IsFocus = true;
            }));
        }

        #endregion Customer

        private void cbMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name is cleared first, so a combo without a selected row leaves it blank.
            txtTen_dvcs.Text = "";
            if (cbMa_dvcs.RowResult == null)
                return;
            txtTen_dvcs.Text = Startup.M_LAN.Equals("V") ? cbMa_dvcs.RowResult["Ten_dvcs"].ToString() : cbMa_dvcs.RowResult["Ten_dvcs2"].ToString();
        }
    }
}

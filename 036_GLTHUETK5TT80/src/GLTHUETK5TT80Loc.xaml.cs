/*
 * Collects the report's year, start and end period, supplement number and unit code, validates
 * them, and on OK copies them into StartUp's static fields and the report's properties, then hides
 * itself. ShowDialog reports whether OK passed validation, and StartUp uses that to decide whether
 * to run at all. When the dialog is reopened from the browse grid, isFirstLoad is false, so OK
 * also rebuilds the query and reloads the grid through the StartUp instance held in XuLy. XuLy
 * must therefore be set before the dialog is reopened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

using DalnoLio;
using SmReport4;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Windows.Threading;


namespace GLTHUETK5TT80
{
    public partial class GLTHUETK5TT80Loc : FormFilter
    {
        /// <summary>
        /// Stays false until OK passes CheckValid, so closing the window any other way makes
        /// ShowDialog return false.
        /// </summary>
        bool bResult = false;
        /// <summary>
        /// True for the first showing, where StartUp runs the query itself after ShowDialog
        /// returns; StartUp sets it to false before reopening the dialog.
        /// </summary>
        public bool isFirstLoad = true;
        public GLTHUETK5TT80Loc()
        {
            InitializeComponent();

        }
        public string AdvanceFilter
        {
            get
            {
                // The SQL filter string is regenerated on every read, so the value reflects the
                // grid search's current state.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {

                // StartUp.loc is the instance StartUp created, so these reads come from this same
                // dialog's boxes.
                StartUp.Ky1 = Convert.ToInt32(StartUp.loc.txtPeriod1.Text.Trim());
                StartUp.Ky2 = Convert.ToInt32(StartUp.loc.txtPeriod2.Text.Trim());
                StartUp.Nam = Convert.ToInt32(StartUp.loc.txtYear2.Text.Trim());
                StartUp.nLanbosung = (int)txtLanBosung.nValue;

                Report.Properties["M_NAM"] = txtYear2.Value;
                Report.Properties["M_THANG1"] = (Int32)txtPeriod1.nValue;
                Report.Properties["M_THANG2"] = (Int32)txtPeriod2.nValue;

                bResult = true;
                // On a reopened dialog no caller is waiting on ShowDialog, so the query and grid
                // must be refreshed here.
                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }

                // Hidden rather than closed so the same instance can be shown again later.
                this.Hide();
            }
        }
        public StartUp XuLy { set; get; }

        private Boolean CheckValid()
        {
            int tuNam = Convert.ToInt16(txtYear2.Value);
            // A zero value is treated as a missing year.
            if (tuNam == 0)
            {
                ExMessageBox.Show(3925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }
            else
            {
                int tuKy = Convert.ToInt16(txtPeriod1.Value);
                if (tuKy == 0)
                {
                    ExMessageBox.Show(3125, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPeriod1.Focus();
                    return false;
                }
                else
                {
                    // Both years come from txtYear2, so the ordering check below compares only the
                    // two periods within one year.
                    int denNam = Convert.ToInt16(txtYear2.Value);
                    int denKy = Convert.ToInt16(txtPeriod2.Value);
                    if (denKy == 0)
                    {
                        ExMessageBox.Show(3140, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtPeriod2.Focus();
                        return false;
                    }
                    else
                        if (denNam * 12 + denKy < tuNam * 12 + tuKy)
                        {
                            ExMessageBox.Show(3150, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtYear2.Focus();
                            return false;
                        }
                        else
                            if (txtMaDVCS.Text != "" && !txtMaDVCS.CheckLostFocus())
                            {
                                ExMessageBox.Show(5610, "Mã ĐVCS không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaDVCS.Focus();
                                return false;
                            }

                }
            }
            return true;

        }
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }


        private void FrmGLTHUETK5TT80Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "GLTHUETK5TT80";
            GridSearch.tableList = "ct00";
            // Deferred at Background priority so the focus is set after loading has finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                this.txtYear2.Focus();
            }));
        }

      

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            DalnoLio.NumericTextBox nud = sender as DalnoLio.NumericTextBox;
            // Selects the whole number on entry so typing replaces it.
            nud.SelectAll();
        }

        /// <summary>
        /// An emptied box is reset to "0" so later numeric reads get a number.
        /// </summary>
        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        { if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString())) txtLanBosung.Text = "0"; }
        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        { txtLanBosung.SelectAll(); }
    }
}

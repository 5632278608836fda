/*
 * Collects a project code and an optional unit code, then hands both, plus the displayed project
 * name, to StartUp.CallGridVouchers to open the voucher grid. The two lost-focus handlers fill the
 * name labels from each lookup's RowResult. They are also called directly at construction and
 * after loading, so a preset unit code shows its name without the user tabbing through. The
 * language setting decides which name column is read.
 */
using System;
using System.Windows;
using JalroTra;
using SmReport;
using SmDefine;
using LorlaNor;
using SmErrorLib;

namespace ZCCOTD
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);          
            BindingSysObj = StartupBase.SysObj;

            txtMa_dvcs.Text = BindingSysObj.M_ma_dvcs;
            txtMa_dvcs.SearchInit();

            // The handler ignores its arguments, so passing nulls just fills the unit name label
            // right after the code is preset from the system object.
            txtMa_dvcs_PreviewLostFocus(null, null);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_vv.IsFocus = true;

            // Queued at Background priority so it runs after loading has finished. It repeats the
            // lookup init and label fill once the controls are live.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            new Action(() =>
                            {
                                txtMa_dvcs.SearchInit();
                                txtMa_dvcs_PreviewLostFocus(txtMa_dvcs, null);
                            }));
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Combo editors always report true here, whatever the base class would return for
            // them.
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        public string GetFilter()
        {
            // Returns a fixed clause that starts with " and", so it can be appended to an existing
            // condition without narrowing it.
            string filter = " and 1=1";

            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // The project code is required; without it the form stays open and focus returns
                // to the field.
                if (string.IsNullOrEmpty(txtMa_vv.Text))
                {
                    ExMessageBox.Show(10, StartupBase.SysObj, "Chưa nhập mã dự án!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_vv.IsFocus = true;
                    return;
                }

                this.Visibility = System.Windows.Visibility.Hidden;
                // The form is hidden, not closed, before the grid opens. A blank unit code is
                // passed as "%".
                StartUp.CallGridVouchers(txtMa_vv.Text.Trim(), txtMa_dvcs.Text.Trim().Equals("") ? "%" : txtMa_dvcs.Text.Trim(), lblTenVv.Text);

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtMa_vv_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()) && txtMa_vv.RowResult != null)
            {
                // "V" selects ten_vv; any other language value selects ten_vv2. An empty code or a
                // missing lookup row clears the label.
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenVv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
                }
                else
                {
                    lblTenVv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();
                }

            }
            else lblTenVv.Text = "";
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()) && txtMa_dvcs.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTendvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                }
                else
                {
                    lblTendvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
                }

            }
            else lblTendvcs.Text = "";
        }
    }
}

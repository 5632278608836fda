/*
 * A filter dialog for a stock-count screen: it collects a count date, unit, job, warehouse, item
 * and, when lot tracking is enabled, a lot code. On load it defaults the date to the last day of
 * the previous month and limits the warehouse lookup to the current unit. Lost-focus handlers fill
 * each name label from the lookup's RowResult. OK stores the date and warehouse in StartUp
 * statics, builds StartUp.preFilter as a SQL condition string, sets isOk and hides the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Themes;
using System.Windows.Threading;
using Microsoft.Win32;
using JalroTra;

namespace Inctkk
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : JalroTra.Form
    {
        public StartFrm()
        {
            InitializeComponent();
            // When M_QL_LOT_CK is "1" the lot field stays visible; otherwise it is collapsed and
            // its grid row is removed.
            if (StartUp.M_QL_LOT_CK == "1")
                return;
            this.txtma_lot.Visibility = Visibility.Collapsed;
            // The row height is read before it is set to zero, so the window shrinks by exactly
            // that row's height.
            var aa = Grid.GetRow(this.txtma_lot);
            var bb = (Grid)this.txtma_lot.Parent;
            double hh = bb.RowDefinitions[aa].Height.Value;
            bb.RowDefinitions[aa].Height = new GridLength(0);
            this.Height -= hh;
           
        }

        public bool isOk = false;
        
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the first of the current month and steps back one day; run on the 15th of any
            // month, this gives the last day of the month before.
            DateTime ps_dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            ps_dt = ps_dt.AddDays(-1);
            txtNgay_ct2.Value = ps_dt;
            this.txtNgay_ct2.Focus();
            this.txtma_dvcs.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;
            this.txtMaKho.FilterAdd = string.Format("ma_dvcs = '{0}'", JalroTra.StartupBase.SysObj.M_ma_dvcs);
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Uses an exact type match, so subclasses of TextBoxAutoComplete are not checked. If
            // the focused lookup's parent fails CheckLostFocus, OK stops before anything is
            // written.
            if (System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                var txt = System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txt.ParentControl != null)
                {
                    if (!txt.ParentControl.CheckLostFocus())
                        return;
                }
            }
          
            JalroTra.StartupBase.SysObj.SetSysvar("M_NGAY_KK", txtNgay_ct2.Value);
            StartUp.M_NGAY_KY1 = txtNgay_ct2.dValue;
            StartUp.ma_kho = txtMaKho.Text.Trim();
            StartUp.preFilter = " 1=1 ";
            // The date is formatted as yyyyMMdd. If its string form is empty, the clause compares
            // ngay_kk with an empty string.
            StartUp.preFilter += " AND ngay_kk = '" + (string.IsNullOrEmpty(StartUp.M_NGAY_KY1.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartUp.M_NGAY_KY1)) + "'";
            // Each nonblank, trimmed field adds one AND clause, and single quotes are doubled, so
            // a'b becomes a''b. Blank fields add no condition.
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                StartUp.preFilter += " AND ma_dvcs = '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
                StartUp.preFilter += " AND ma_vv = '" + txtMa_vv.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                StartUp.preFilter += " AND ma_kho = '" + txtMaKho.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
                StartUp.preFilter += " AND ma_vt = '" + txtMaVT.Text.Trim().Replace("'", "''") + "'";
            // This clause is also added when the lot field is hidden, but only if the field holds
            // text.
            if (!string.IsNullOrEmpty(txtma_lot.Text.Trim()))
                StartUp.preFilter += " AND lot_nbr = '" + txtma_lot.Text.Trim().Replace("'", "''") + "'";
            // isOk is set before Hide, and Hide keeps the instance alive, so the flag and StartUp
            // values can still be read after the dialog goes away.
            isOk = true;
            this.Hide();
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When M_LAN is "V" the first name column is used; any other value uses the column
            // ending in 2. A null RowResult clears the label.
            if (this.txtma_dvcs.RowResult != null)
                this.lbTenDVCS.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtma_dvcs.RowResult["ten_dvcs"].ToString() : this.txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            else
                this.lbTenDVCS.Text = "";
        }

        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtMa_vv.RowResult != null)
                this.lbTen_vv.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtMa_vv.RowResult["ten_vv"].ToString() : this.txtMa_vv.RowResult["ten_vv2"].ToString();
            else
                this.lbTen_vv.Text = string.Empty;
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtMaKho.RowResult != null)
                this.lbTenKho.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtMaKho.RowResult["ten_kho"].ToString() : this.txtMaKho.RowResult["ten_kho2"].ToString();
            else
                this.lbTenKho.Text = string.Empty;
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtMaVT.RowResult != null)
                this.lbTenVT.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtMaVT.RowResult["ten_vt"].ToString() : this.txtMaVT.RowResult["ten_vt2"].ToString();
            else
                this.lbTenVT.Text = string.Empty;
        }

        private void txtma_lot_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Limits the lot lookup to lots of the item currently typed in the item field.
            this.txtma_lot.FilterAdd = string.Format("ma_vt = '{0}'", this.txtMaVT.Text.Trim().Replace("'", "''"));
        }

        private void txtma_lot_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // If text is present but no row matched, the previous lot name stays on screen. Only
            // an empty field clears it.
            if (!string.IsNullOrEmpty(this.txtma_lot.Text))
            {
                if (this.txtma_lot.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        this.lblTen_lot.Text = this.txtma_lot.RowResult["ten_lot"].ToString();
                    else
                        this.lblTen_lot.Text = this.txtma_lot.RowResult["ten_lot2"].ToString();
                }
            }
            else
            {
                this.lblTen_lot.Text = string.Empty;
            }
        }

        private void txtMaVT_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This returns early if TextChanged fires before txtma_lot is assigned. Otherwise the
            // lot filter is refreshed each time the item code changes.
            if (this.txtma_lot == null)
                return;
            txtma_lot_PreviewGotFocus(null, null);
        }
    }
}

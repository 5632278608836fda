/*
 * Filter dialog for the GLSNKBH report. It collects a date range, an opening date (txtngay_ms), a
 * report form (mau_bc), unit text and two comma-separated account lists, validates them, turns the
 * lists into SQL LIKE fragments and passes everything to StartUp.QueryData. The account lists are
 * picked through DsTk dialogs whose results are stored back in StartUp. The tk_du list is kept in
 * a browse window whose records are edited with FrmEditTk_du. The Loaded handler, both LostFocus
 * handlers and OK all keep the opening date no later than txtngay_ct1.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Microsoft.Win32;
using LorlaNor.SM.FrameBrowse;
using JalroTra;
using SmReport;
using System.Windows;
using System.Windows.Controls;

namespace GLSNKBH {
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter {
        public FrmFilter() {
            InitializeComponent();
            this.DisplayLanguage = StartupBase.M_LAN;
            this.Loaded += new RoutedEventHandler(this.FrmFilter_Loaded);
            this.BindingSysObj = StartupBase.SysObj;
        }
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e) {
            // Fields are prefilled from values held in StartUp, and the DsTk close handlers update
            // those values, so the last chosen lists are still there when the dialog reopens.
            this.txttk_no.Text = StartUp.M_TK_NO;
            this.txttk_co.Text = StartUp.M_TK_CO;
            this.GridSearch.SysObj = StartupBase.SysObj;
            this.GridSearch.tableList = StartUp.TableList;
            this.txttk_du.Text = StartUp.GetTk_du();
            this.txtngay_ms.dValue = this.txtngay_ct1.dValue;
            this.txtngay_ct1.Focus();
        }
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowseF3;
        public int mau_bc;
        public string condition;
        public string condition2;
        private LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            if (CheckValid()) {
                // The clamp runs only after validation, so both dates are known to be valid here.
                if (this.txtngay_ms.dValue > this.txtngay_ct1.dValue) this.txtngay_ms.dValue = this.txtngay_ct1.dValue;
                this.mau_bc = Convert.ToInt16(this.cbmau_bc.Value.ToString());
                this.Hide();
                // condition matches rows whose tk fits the first list and whose tk_du fits the
                // second. condition2 mirrors it with the lists swapped, so QueryData gets both
                // directions.
                this.condition = ConditionTk(this.txttk_no.Text, "tk");
                this.condition += ConditionTk(this.txttk_co.Text, "tk_du");
                this.condition2 = ConditionTk(this.txttk_co.Text, "tk");
                this.condition2 += ConditionTk(this.txttk_no.Text, "tk_du");

                StartUp.QueryData(this.isFirstLoad, this.txtngay_ct1.Value, this.txtngay_ct2.Value, this.condition, this.condition2, this.txtMaDVCS.Text
                         , this.mau_bc, this.txtngay_ms.Value);
            }
        }

        /// <summary>
        /// Builds an OR chain of prefix matches from a comma list. "111, 112" with typetk "tk"
        /// gives " and (tk like '111%' or tk like '112%')". Each entry is trimmed, and single
        /// quotes are doubled to stay inside the literal. Split always returns at least one
        /// element, so empty text gives " and (tk like '%')".
        /// </summary>
        private string ConditionTk(string strtk, string typetk) {
            string result = "";
            string[] LisTk = strtk.Split(',');
            if (LisTk.Count() > 0) {
                result = " and (";
                for (int i = 0; i < LisTk.Count(); i++) {
                    if (i == 0) {
                        result += typetk + " like '" + LisTk[i].Trim().Replace("'", "''") + "%'";
                    }
                    else {
                        result += " or " + typetk + " like '" + LisTk[i].Trim().Replace("'", "''") + "%'";
                    }
                }
                result += ")";
            }
            return result;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, because each check needs
        /// blnCheck to be still true. The failing field gets focus and a message keyed by its
        /// number, so one click shows at most one message.
        /// </summary>
        private bool CheckValid() {
            bool blnCheck = true;
            if (blnCheck && (this.txtngay_ct1.Value == null || this.txtngay_ct1.Value.ToString() == "")) {
                blnCheck = false;
                ExMessageBox.Show(1735, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "/GLSNKBH", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
            }

            if (blnCheck && !this.txtngay_ct1.IsValueValid) {
                blnCheck = false;
                ExMessageBox.Show(1740, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "/GLSNKBH", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            if (blnCheck && (this.txtngay_ct2.Value == null || this.txtngay_ct2.Value.ToString() == "")) {
                blnCheck = false;
                ExMessageBox.Show(1750, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "/GLSNKBH", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
            }

            if (blnCheck && !this.txtngay_ct2.IsValueValid) {
                blnCheck = false;
                ExMessageBox.Show(1755, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "/GLSNKBH", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }


            // The casts depend on both values being present and valid, which the earlier checks
            // ensure while blnCheck is still true.
            if (blnCheck && (DateTime)this.txtngay_ct1.Value > (DateTime)this.txtngay_ct2.Value) {
                blnCheck = false;
                ExMessageBox.Show(1760, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "/GLSNKBH", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }


            // The opening date is optional and is checked only when it holds a value.
            if (blnCheck && this.txtngay_ms.Value != null && this.txtngay_ms.Value.ToString() != "" && !this.txtngay_ms.IsValueValid) {
                blnCheck = false;
                ExMessageBox.Show(1765, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "/GLSNKBH", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtngay_ms.Focus();
                txtngay_ms.SelectAll();
            }

            return blnCheck;
        }



        public bool isFirstLoad = true;

        private void btndstk_du_Click(object sender, RoutedEventArgs e) {
            try {
                // Opens a browse window over StartUp.TableTk_du. Both F3 and the toolbar edit
                // command lead to Sua. The view button is hidden, and the window is sized and kept
                // out of the taskbar.
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(StartupBase.SysObj, StartUp.TableTk_du);
                ((System.Windows.Window)oBrowse.frmBrw).Title = StartUp.Title; LorlaNor.SysFunc.LoadIcon((System.Windows.Window)oBrowse.frmBrw);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                ((System.Windows.Window)oBrowse.frmBrw).ShowInTaskbar = false;
                ((JalroTra.Form)oBrowse.frmBrw).EscToClose = true;
                ((System.Windows.FrameworkElement)oBrowse.frmBrw).Width = 500;
                ((System.Windows.FrameworkElement)oBrowse.frmBrw).Height = 375;
                ToolBarButton toolBarSetting = (oBrowse.frmBrw.ToolBar.FindName("btnView") as ToolBarButton);
                toolBarSetting.Visibility = System.Windows.Visibility.Collapsed;
                ((JalroTra.Form)oBrowse.frmBrw).LanguageID = "GLSNKBHViewTkdu";
                oBrowse.ShowDialog();
                // Runs after the modal browse closes, so txttk_du picks up any edits made there.
                txttk_du.Text = StartUp.GetTk_du();

            } catch (Exception ex) {
                // Any failure while building or showing the browse is logged, and the filter stays
                // open.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        private void oBrowse_F3(object sender, EventArgs e) {
            Sua();
        }
        private void Sua() {
            // Edits the browse's active record. Its stt becomes the edit form's key, and its
            // record index becomes the row FrmEditTk_du updates in StartUp.DtTk_du, so that index
            // must match the table's row order.
            FrmEditTk_du frmed = new FrmEditTk_du();
            LorlaNor.SysFunc.LoadIcon(frmed);
            frmed.currSqlTableKey = Convert.ToInt16(oBrowse.ActiveRecord.Cells["stt"].Value);
            frmed.rowIndex = oBrowse.ActiveRecord.Index;
            frmed.ShowDialog();
            // Reloads after the modal edit closes, so the browse shows the saved values.
            oBrowse.frmBrw.ReloadData();
        }
        private void ToolBar_Cm_Sua() {
            Sua();
        }
        DsTk oDsTk_no = null;
        DsTk oDsTk_co = null;

        private void btndstk_no_Click(object sender, RoutedEventArgs e) {
            // The dialog starts with the current trimmed text. Its Closed handler copies
            // strAccounts back to the textbox and to StartUp.M_TK_NO, however the dialog was
            // closed.
            oDsTk_no = new DsTk();
            oDsTk_no.strAccounts = txttk_no.Text.Trim();
            oDsTk_no.Closed += new EventHandler(oDsTk_no_Closed);
            oDsTk_no.ShowDialog();
        }

        private void oDsTk_no_Closed(object sender, EventArgs e) {
            txttk_no.Text = oDsTk_no.strAccounts;
            StartUp.M_TK_NO = oDsTk_no.strAccounts;
        }

        private void btndstk_co_Click(object sender, RoutedEventArgs e) {
            // Follows the same flow as btndstk_no_Click but feeds txttk_co and StartUp.M_TK_CO.
            oDsTk_co = new DsTk();
            oDsTk_co.strAccounts = txttk_co.Text.Trim();
            oDsTk_co.Closed += new EventHandler(oDsTk_co_Closed);
            oDsTk_co.ShowDialog();
        }
        private void oDsTk_co_Closed(object sender, EventArgs e) {
            txttk_co.Text = oDsTk_co.strAccounts;
            StartUp.M_TK_CO = oDsTk_co.strAccounts;
        }

        private void GLSNKBHFrm_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.F3) {
                // The click handler ignores its arguments, so nulls are passed. F3 anywhere in the
                // form opens the tk_du browse.
                btndstk_du_Click(null, null);
            }
        }

        private void txtngay_ct1_LostFocus(object sender, RoutedEventArgs e) {
            // Leaving the start date resets the opening date to it, overwriting any earlier entry.
            this.txtngay_ms.dValue = this.txtngay_ct1.dValue;
        }

        private void txtngay_ms_LostFocus(object sender, RoutedEventArgs e) {
            // An earlier opening date is kept as entered; only a later one is pulled back to the
            // start date.
            if (this.txtngay_ms.dValue > this.txtngay_ct1.dValue) this.txtngay_ms.dValue = this.txtngay_ct1.dValue;
        }
    }
}

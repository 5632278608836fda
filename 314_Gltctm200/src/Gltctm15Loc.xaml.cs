/*
 * Runs a modal filter dialog for a report. It checks a required date range and an optional
 * comparison range, offers report templates loaded from a table, and supplies advanced filter SQL
 * built by a search grid. The constructor loads the templates and queues the search setup. The
 * Loaded handler configures the grid, and OK validates the dates, records the result, hides the
 * window and, after the first load, reloads the report itself. Leaving either main date box fills
 * the matching empty comparison box with the date twelve months earlier.
 */
using System;
using System.Data;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sm;
using JalroTra;
using System.Windows;
using Infragistics.Windows.Controls;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System.Diagnostics.CodeAnalysis;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Automation;
using Infragistics.Windows;
using NorvaVia;

namespace Gltctm200
{
    public partial class Gltctm15Loc : FormFilter
    {
        Manager manager;
        private String bt;
        bool bResult = false;                      //true: button OK; false: button Cancel
        /// <summary>
        /// While true, OK only hides the dialog; once false, OK also calls
        /// StartUp.LoadReport(false) directly.
        /// </summary>
        public Boolean IsFirstLoad = true;
        public Gltctm15Loc()
        {
            InitializeComponent();
            LoadReportTemplate();
            // Background priority queues this below pending layout and render work, so the search
            // box is initialised after the window has been built.
            Dispatcher.BeginInvoke(
                new Action(
                        () =>
                        {
                            txtMaDVCS.SearchInit();
                            txtMaDVCS_LostFocus(null, null);
                        }
                               ), System.Windows.Threading.DispatcherPriority.Background);

        }
        /// <summary>
        /// Each read rebuilds the SQL and returns only the first generated string, so the
        /// GridSearch settings made in the Loaded handler must already be in place.
        /// </summary>
        public String AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows its own message
        /// id, focuses the offending box and leaves bResult false. The first two dates are required
        /// and must be in order, for example rejecting a start one day after the end. The
        /// comparison dates may be empty but must be valid, and they are compared only when both
        /// hold values.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2355, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2360, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2370, StartupBase.SysObj, "Chứng từ từ ngày phải nhỏ hơn đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if (!txtNgay_ct3.IsValueValid)
            {
                ExMessageBox.Show(2375, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct3.Focus();
                return;
            }
            if (!txtNgay_ct4.IsValueValid)
            {
                ExMessageBox.Show(2380, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct4.Focus();
                return;
            }

            if (txtNgay_ct3.Value != null && !(txtNgay_ct3.Value is DBNull) && txtNgay_ct4.Value != null && !(txtNgay_ct4.Value is DBNull))
            {
                if ((DateTime)txtNgay_ct3.Value > (DateTime)txtNgay_ct4.Value)
                {
                    ExMessageBox.Show(2385, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct4.Focus();
                    return;
                }
            }

            // Set before Hide so that ShowDialog, which returns when the window hides, reports
            // true.
            bResult = true;
            Hide();

            if (!IsFirstLoad)
                StartUp.LoadReport(false);
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>true if confirmed with OK</returns>
        public bool ShowDialog()
        {
            // Blocks until the window is hidden and then returns whatever OK recorded, so closing
            // without OK gives false.
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Enter on a check editor moves focus to the next control and reports the key as handled;
        /// any other sender is left to the base class.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamCheckEditor)
            {
                (sender as XamCheckEditor).MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Next));
                return true;
            }
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Handles the Loaded event of the FrmGltctm15Loc control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void FrmGltctm15Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // These settings give AdvanceFilter its filter id and source table list.
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltctm200";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
        }
        /// <summary>
        /// Loads the report template.
        /// </summary>
        private void LoadReportTemplate()
        {
            // Templates are read in stt order; if the query returns no table, the combo is left
            // unbound.
            string sSql = "SELECT * FROM TT200GltctmBak ORDER BY stt";
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(sSql));
            if (ds.Tables.Count == 0) return;
            // Clearing the selection before swapping the source and then selecting index 0 makes
            // the first template the default.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            // The language flag "V" shows dien_giai; any other value shows dien_giai2.
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
            cboChon_mau.ValuePath = "stt";
            cboChon_mau.SelectedIndex = 0;
        }
        public String Mau_bc
        {
            get { return bt; }
            set { bt = value; }
        }
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            // The selected template's stt value is passed as a string to the template window.
            Gltctm15Mau frm = new Gltctm15Mau(cboChon_mau.Value.ToString());
            if (StartupBase.M_LAN != "V")
                frm.Title = "Report page list";
            try
            {
                frm.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        private void txtNgay_ct3_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtNgay_ct4_GotFocus(object sender, RoutedEventArgs e)
        {

        }




        private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocusWithin keeps focus moves between the editor's own parts from triggering the
            // default.
            if (!txtNgay_ct1.IsFocusWithin)
            {
                if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
                    return;
                if (txtNgay_ct3.Value is DBNull || txtNgay_ct3.Value == null || !txtNgay_ct3.IsValueValid)
                    txtNgay_ct3.Value = ((DateTime)txtNgay_ct1.Value).AddMonths(-12);
                // This runs even when the comparison date already had a value, placing its caret
                // at the start.
                txtNgay_ct3.SelectionStart = 0;
            }
        }

        private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct2.IsFocusWithin)
            {
                if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
                    return;
                // Mirrors the start-date rule: an empty or invalid end comparison date is set to
                // twelve months before the end date.
                if (txtNgay_ct4.Value is DBNull || txtNgay_ct4.Value == null || !txtNgay_ct4.IsValueValid)
                    txtNgay_ct4.Value = ((DateTime)txtNgay_ct2.Value).AddMonths(-12);
                txtNgay_ct4.SelectionStart = 0;
            }
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}

/*
 * Shows and edits the lock date (ngay_ks) and the book-closing date (ngay_dong_so) held in the
 * first row of the DataTable given as DataContext. On load the closing date is split into a year
 * and period, and ShowDay turns them back into the period's end date, raising the lock date to at
 * least that. Fields stay read-only until btnSua enters edit mode; OK then writes both dates back,
 * copies them into the system variables and, if the lock date changed, runs StartUp.CalSd11.
 */
using LorlaNor.SM.FormBrowse;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data.SqlClient;
using SmErrorLib;
using LorlaNor;
using LordeVik;


namespace SmNamKSKy
{
    /// <summary>
    /// Interaction logic for frmNamKSKy.xaml
    /// </summary>
    public partial class FrmNamKSKy : JalroTra.Form
    {
        /// <summary>
        /// Lock date as read on load; compared after a save to decide whether CalSd11 has to run.
        /// </summary>
        DateTime oldNgay_ks;
        Button btnNhan = null;
        Button btnHuy = null;
        public FrmNamKSKy()
        {
            InitializeComponent();
            txtMonth.Focus();
            btnNhan = grdMain.pnlButton.btnOk;
            btnHuy = grdMain.pnlButton.btnCancel;
            btnNhan.Visibility = System.Windows.Visibility.Hidden;
            btnHuy.Visibility = System.Windows.Visibility.Hidden;
            this.IsCancel = false;
        }
        /// <summary>
        /// Saves only when the editor holds a valid date other than DateTime.MinValue. It edits a
        /// copy of the first row, so the original row is still there to pass to the keyed update.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TxtDateTime.dValue!=DateTime.MinValue && TxtDateTime.IsValueValid)
                {
                    DataRow editRow = StartUp.dt.NewRow();
                    editRow.ItemArray = StartUp.dt.Rows[0].ItemArray;
                    // The lock date may not precede the closing date: an earlier entry is raised
                    // to the txtBlockPeriod value before it is stored.
                    if (TxtDateTime.dValue < txtBlockPeriod.dValue) TxtDateTime.Value = txtBlockPeriod.dValue;
                    editRow["ngay_ks"] = TxtDateTime.dValue;
                    editRow["ngay_dong_so"] = txtBlockPeriod.dValue;
                    // System variables are set and the form closes only when the update returns
                    // exactly 1; any other count leaves the form open without a message.
                    if (ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, StartUp.dt.Rows[0], editRow, StartupBase.SysObj, StartUp.SqlNonUpdate) == 1)
                    {
                        StartupBase.SysObj.SetSysvar("M_NGAY_KS", TxtDateTime.dValue);
                        StartupBase.SysObj.SetSysvar2("M_NGAY_KS", TxtDateTime.dValue);
                        StartupBase.SysObj.SetSysvar("M_NGAY_DONG_SO", txtBlockPeriod.dValue);
                        StartupBase.SysObj.SetSysvar2("M_NGAY_DONG_SO", txtBlockPeriod.dValue);
                        // Skips CalSd11 when the saved lock date equals the one read on load.
                        if (oldNgay_ks != TxtDateTime.dValue) StartUp.CalSd11(TxtDateTime.dValue);
                        this.IsCancel = false;
                        this.Close();
                    }
                }
                else
                {
                    JalroTra.ExMessageBox.Show(600, "Ngày khóa số liệu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Opens the per-document lock list built by StartUp.Ks_theo_ct.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            StartUp.Ks_theo_ct();
        }

        private void ShowDay()
        {
            // Both boxes must hold integers here; TextBox_LostFocus checks this, but Form_Loaded
            // calls ShowDay directly after filling them.
            int year = Convert.ToInt32(TxtYear.Text);
            int month = Convert.ToInt32(txtMonth.Text);
            DateTime kdate = NgayTC.EndOfPeriod(year, month);
            txtBlockPeriod.Value = kdate;
            if (TxtDateTime.dValue < txtBlockPeriod.dValue) TxtDateTime.Value = txtBlockPeriod.dValue;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Infragistics.Windows.Editors.XamMaskedEditor txt = sender as Infragistics.Windows.Editors.XamMaskedEditor;
            if (txt != null && txt.Value != null)
            {
                // A value of "0", or a year or period that is not a number, does not recompute the
                // dates.
                if (!txt.Value.ToString().Equals("0") && int.TryParse(TxtYear.Text, out _) && int.TryParse(txtMonth.Text, out _))
                    ShowDay();
            }
        }
        /// <summary>
        /// Select-all is queued at Background priority so it runs after the masked editor has
        /// handled the focus change.
        /// </summary>
        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // For Mask edit
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
            {
                {
                    Infragistics.Windows.Editors.XamMaskedEditor txt = sender as Infragistics.Windows.Editors.XamMaskedEditor;
                    txt.SelectionStart = 0;
                    txt.SelectionLength = (txt.Text.Length + 1); // SelectAll ra
                }
            })
            );
        }
        private bool isSetFocused = false;
        /// <summary>
        /// Sends one Tab keystroke on the first activation only; isSetFocused stops later
        /// activations from repeating it.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (isSetFocused)
                return;
            isSetFocused = true;

            //Press Tab to focus by virtual key
            Dispatcher.Invoke(new Action(() =>
            {
                    Win32.SendKey(ModifierKeys.None, Key.Tab);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
             // Both columns are cast straight to DateTime, so the first row must hold non-null
             // dates in them.
             oldNgay_ks = (DateTime)(this.DataContext as DataTable).Rows[0]["ngay_ks"];
            DateTime kdate = (DateTime)(this.DataContext as DataTable).Rows[0]["ngay_dong_so"];
            TxtYear.Value = NgayTC.GetYearOfDate(kdate);
            txtMonth.Value = NgayTC.GetPeriodOfDate(kdate);
            ShowDay();
        }
        #region "Sửa và Đóng"
        /// <summary>
        /// Edit mode shows OK and Cancel, hides Sửa and Đóng, unlocks the date fields and enables
        /// btnDetail. Focus is queued at Background so it runs after these changes. IsCancel stays
        /// true until a successful save sets it false.
        /// </summary>
        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (btnNhan != null) btnNhan.Visibility = System.Windows.Visibility.Visible;
            if (btnHuy != null) btnHuy.Visibility = System.Windows.Visibility.Visible;

            btnSua.Visibility = System.Windows.Visibility.Hidden;
            btnDong.Visibility = System.Windows.Visibility.Hidden;

            TxtYear.IsReadOnly = false;
            txtMonth.IsReadOnly = false;
            TxtDateTime.IsReadOnly = false;
            btnDetail.IsEnabled = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                {
                    TxtDateTime.Focus(); ;
                }
            })
            , System.Windows.Threading.DispatcherPriority.Background);
            this.IsCancel = true;
        }

        private void btnDong_Click(object sender, RoutedEventArgs e)
        {
            
            this.Close();
        }
        #endregion
    }
}

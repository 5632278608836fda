/*
 * Dialog that shows a year and month together with the period start date that NgayTC.StartOfPeriod
 * gives for them. It opens read-only; btnSua unlocks both fields and shows the OK and Cancel
 * buttons. On OK it writes the period start into ngay_ky1 of the first row of StartUp.dt and
 * updates the M_NGAY_KY1 system variables. It then calls StartUp.CalSd11 and closes. It relies on
 * StartUp.Run having filled StartUp.currTime and StartUp.dt before ShowDialog.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using ZalsaNex;
using ListFunc = LordeVik.ListFunc;
using SmErrorLib;
using System.Windows.Input;
using System.Windows.Threading;

namespace SmNamKy
{
    /// <summary>
    /// Interaction logic for FrmKyMoSo.xaml
    /// </summary>
    public partial class FrmKyMoSo : FormList
    {
        /// <summary>
        /// Taken from grdMain's button panel in the constructor; they stay collapsed until
        /// btnSua_Click shows them.
        /// </summary>
        readonly System.Windows.Controls.Button btnNhan = null;
        readonly System.Windows.Controls.Button btnHuy = null;
        /// <summary>
        /// Lets OnActivated send its Tab key only on the first activation, not each time the window
        /// regains focus.
        /// </summary>
        bool isSetFocused = false;

        public FrmKyMoSo()
        {
            InitializeComponent();
            btnNhan = grdMain.pnlButton.btnOk;
            btnHuy = grdMain.pnlButton.btnCancel;
            btnNhan.Visibility = Visibility.Collapsed;
            btnHuy.Visibility = Visibility.Collapsed;
            txtMonth.Focus();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // StartUp.currTime is the ngay_ky1 value read in StartUp.Run, so the fields start at
            // the currently stored period.
            this.TxtYear.Text = NgayTC.GetYearOfDate(StartUp.currTime).ToString();
            this.txtMonth.Text = NgayTC.GetPeriodOfDate(StartUp.currTime).ToString();
            this.TxtYear.SelectionStart = this.TxtYear.Text.Length;
            this.ShowDay();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (isSetFocused) return;
            isSetFocused = true;
            // Queued at Background priority so the Tab is processed after higher-priority
            // dispatcher work.
            Dispatcher.Invoke(() =>
            {
                DalnoLio.Win32.SendKey(System.Windows.Input.ModifierKeys.None, System.Windows.Input.Key.Tab);
            }, DispatcherPriority.Background);
        }

        private void ShowDay()
        {
            // Convert.ToInt32 throws on non-numeric text, so TextBox_LostFocus checks both fields
            // with TryParse before calling here.
            int Year = Convert.ToInt32(TxtYear.Text);
            int Month = Convert.ToInt32(txtMonth.Text);
            DateTime date_Day = NgayTC.StartOfPeriod(Year, Month);
            txtBlockPeriod.Value = date_Day;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty or "0" value keeps the last shown start date; ShowDay converts both fields
            // with Convert.ToInt32, so it runs only when both hold integers.
            if (!(sender is XamMaskedEditor txtDday) || txtDday.Value == null) return;
            if (!txtDday.Value.ToString().Equals("0") && int.TryParse(TxtYear.Text, out _) && int.TryParse(txtMonth.Text, out _))
                this.ShowDay();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                int year = Convert.ToInt32(TxtYear.Text);
                int thang = Convert.ToInt32(txtMonth.Text);
                // new DateTime throws for a month outside 1–12, for example 13. The catch below
                // then logs it and the dialog stays open.
                DateTime date_Day = new DateTime(year, thang, 1);
                DateTime date_Start = NgayTC.StartOfPeriod(year, thang);
                // The new row copies every value of row 0 and changes only ngay_ky1. Row 0 and
                // this row are both passed to updateRowInDatabaseByKey with the key column and
                // SqlNonUpdate.
                DataRow drow = StartUp.dt.NewRow();
                drow.ItemArray = StartUp.dt.Rows[0].ItemArray;
                drow["ngay_ky1"] = date_Start;
                // Only a result of 1 runs the steps below. Any other result leaves the dialog open
                // with no message. The system variables are set before CalSd11 runs its
                // procedures.
                if (ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, StartUp.dt.Rows[0], drow, StartupBase.SysObj, StartUp.SqlNonUpdate) == 1)
                {
                    StartupBase.SysObj.SetSysvar("M_NGAY_KY1", date_Start);
                    StartupBase.SysObj.SetSysvar2("M_NGAY_KY1", date_Start);
                    StartUp.CalSd11();
                    // btnSua_Click sets IsCancel to true; only a successful save clears it before
                    // closing.
                    IsCancel = false;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Deferred to Background priority so the selection is applied after the focus change
            // has been processed.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                XamMaskedEditor txt = sender as XamMaskedEditor;
                txt.SelectionStart = 0;
                txt.SelectionLength = txt.Text.Length + 1;
            }
            ));
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape without modifiers closes the dialog; IsCancel keeps whatever value it already
            // has.
            if (Keyboard.IsKeyDown(Key.Escape) && Keyboard.Modifiers == ModifierKeys.None)
                this.Close();
        }

        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            // Switches to edit mode by swapping the visible buttons, unlocking both fields and
            // marking the dialog as cancelled until OK succeeds.
            btnNhan.Visibility = Visibility.Visible;
            btnHuy.Visibility = Visibility.Visible;
            btnSua.Visibility = Visibility.Collapsed;
            btnDong.Visibility = Visibility.Collapsed;
            this.TxtYear.IsReadOnly = false;
            this.txtMonth.IsReadOnly = false;
            base.IsCancel = true;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                TxtYear.Focus();
            }), DispatcherPriority.Background);
        }
        private void btnDong_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Shows the start date of an accounting period and lets the user change the year and period,
 * saving the new start date into the first row of the table StartUp loaded. The year and period
 * are read from StartUp.currTime on load, and the start date is recomputed with
 * NgayTC.StartOfPeriod whenever either editor loses focus with a usable value. The edit button
 * unlocks the editors and swaps the Edit/Close buttons for OK/Cancel. On OK, a copy of row 0 with
 * the new ngay_ky1 is written back by key, and the system variables and StartUp.CalSd11 follow
 * only if that write reports one row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalroTra;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using System.Data;
using Sm;
using LorlaNor;
using LordeVik;
using SmErrorLib;

namespace SmNamKy
{
    public partial class FrmKyMoSo : FormList
    {
        #region Cac nut lenh
        /// <summary>
        /// OK and Cancel buttons found by name in grdMain's visual tree; either may stay null if
        /// not found, so every use checks for null first.
        /// </summary>
        Button btnNhan = null;
        Button btnHuy = null;
        #endregion

        /// <summary>
        /// Starts with OK and Cancel hidden and focus on the edit button, so the user must press
        /// edit before anything can be saved.
        /// </summary>
        public FrmKyMoSo()
        {
            InitializeComponent();
            btnNhan = (Button)GetButton(grdMain, "btnOk");
            btnHuy = (Button)GetButton(grdMain, "btnCancel");
            if (btnNhan != null) btnNhan.Visibility = Visibility.Hidden;
            if (btnHuy != null) btnHuy.Visibility = Visibility.Hidden;
            btnSua.Focus();
        }

        /// <summary>
        /// Depth-first search returning the first Button whose Name matches, or null; a Button with
        /// another name ends its branch, so buttons nested inside another Button are never reached.
        /// </summary>
        DependencyObject GetButton(DependencyObject parent, string name)
        {
            if (parent == null) return null;
            if (parent is System.Windows.Controls.Button)
            {
                if (((Button)(parent)).Name == name) return parent;
                return null;
            }
            else
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject item = GetButton(VisualTreeHelper.GetChild(parent, i), name);
                    if (item != null) return item;
                }
                return null;
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {

            // StartUp.Run sets currTime from ngay_ky1 of the first row before creating this form,
            // so the editors open on the stored period.
            TxtYear.Text = NgayTC.GetYearOfDate(StartUp.currTime).ToString();
            txtMonth.Text = NgayTC.GetPeriodOfDate(StartUp.currTime).ToString();
            // Puts the caret after the year text.
            TxtYear.SelectionStart = TxtYear.Text.Length;
            ShowDay();
        }

        /// <summary>
        /// Convert.ToInt32 throws on empty or non-numeric text, which is why the LostFocus handler
        /// checks both editors before calling this.
        /// </summary>
        private void ShowDay()
        {
            int year = Convert.ToInt32(TxtYear.Text);
            int period = Convert.ToInt32(txtMonth.Text);
            DateTime startofperiod = NgayTC.StartOfPeriod(year, period);
            txtBlockPeriod.Value = startofperiod;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // A value of "0" is skipped because there is no period 0 to show a start date for, and
            // so is an empty box or a year or period that is not a number.
            if(((XamMaskedEditor)(sender)).Value != null && !((XamMaskedEditor)(sender)).Value.ToString().Equals("0") && int.TryParse(TxtYear.Text, out _) && int.TryParse(txtMonth.Text, out _))
            {
                ShowDay();
            }
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                int Year = Convert.ToInt32(TxtYear.Text);
                int Month = Convert.ToInt32(txtMonth.Text);

                // new DateTime throws for a month outside 1 to 12, so such input reaches the catch
                // block and nothing is saved.
                DateTime dtNgay_ky1 = new DateTime(Year, Month, 1);
                DateTime ngay_ky1 = NgayTC.StartOfPeriod(Year, Month);
                // The new row takes all of row 0's values, so ngay_ky1 is the only column that
                // differs from the row passed as the current one.
                DataRow rEdit = StartUp.dt.NewRow();
                rEdit.ItemArray = StartUp.dt.Rows[0].ItemArray;
                rEdit["ngay_ky1"] = ngay_ky1;

                    // Only a result of exactly 1 counts as success; any other result leaves the
                    // dialog open and in edit mode.
                    if (ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName,
                                                            StartUp.SqlTableKey, StartUp.dt.Rows[0], rEdit, StartupBase.SysObj, StartUp.SqlNonUpdate) == 1)
                    {
                        // Both system variable stores get the same new start date.
                        StartupBase.SysObj.SetSysvar("M_NGAY_KY1", ngay_ky1);
                        StartupBase.SysObj.SetSysvar2("M_NGAY_KY1", ngay_ky1);
                        // Runs the stored procedures configured for the command, after the new
                        // date is saved.
                        StartUp.CalSd11();

                        // Marks the dialog as completed with a save; btnSua_Click set it to true
                        // when editing began.
                        IsCancel = false;
                        Close();
                    }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            object o = sender;

            // Selecting all is queued at Background priority so it runs after the other pending
            // work of the focus change.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                XamMaskedEditor editor = o as XamMaskedEditor;
                editor.SelectionStart = 0;
                editor.SelectionLength = editor.Text.Length + 1;
            }));
        }

        private void Form_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a bare Escape closes the form; Escape with Ctrl, Shift or Alt is ignored.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Escape) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                Close();
        }

        
        
        /// <summary>
        /// Switches into edit mode: OK and Cancel become visible, Edit and Close are hidden, and
        /// both editors become writable.
        /// </summary>
        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (btnNhan != null) btnNhan.Visibility = Visibility.Visible;
            if (btnHuy != null) btnHuy.Visibility = Visibility.Visible;
            btnSua.Visibility = Visibility.Hidden;
            btnDong.Visibility = Visibility.Hidden;

            TxtYear.IsReadOnly = false;
            txtMonth.IsReadOnly = false;

            // Stays true unless a save succeeds in ConfirmGridView_OnOk.
            IsCancel = true;

            // Focus is queued so it is applied after the button visibility changes.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TxtYear.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void btnDong_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Shows a start-up dialog that takes a warehouse code and a unit code and turns them into the
 * shared StartUp.preFilter text, which starts with an ma_vv condition and ends with a year
 * condition. OK only hides the window and leaves isClosed false. Cancel, Escape and Form_Closed
 * all set isClosed to true, so the two outcomes can be told apart afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Input;
using JalroTra;
using SmDefine;

namespace INSD0
{
    /// <summary>
    /// Interaction logic for startfrm.xaml
    /// </summary>
    public partial class StartFrm 
    {
        /// <summary>
        /// Stays false after OK, because Hide does not raise Closed. It becomes true on Cancel, on
        /// Escape, or on any other close.
        /// </summary>
        public bool isClosed = false;
        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the date box from StartUp.M_NGAY_KY1 in the current culture's short date form,
            // moves focus to the warehouse box and prefills the unit code from SysObj.M_ma_dvcs.
            LorlaNor.SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            txtNgay_Ky1.Text = StartUp.M_NGAY_KY1.ToShortDateString();
            txtMaKho.IsFocus = true;
            txtma_dvcs.Text = StartupBase.SysObj.M_ma_dvcs;
        }

        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            // A matched lookup row picks its name column by language: "V" uses ten_kho and any
            // other value uses ten_kho2. No match clears the label.
            if (txtMaKho.RowResult != null)
                  lbTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            else
                lbTenKho.Text = "";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            
            // The type test is exact, so only a TextBoxAutoComplete itself is checked here. If its
            // parent fails CheckLostFocus, OK returns before preFilter changes.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
            {
                JalroTra.TextBoxAutoComplete focusedElement = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                if (focusedElement.ParentControl != null)
                {
                    if (focusedElement.ParentControl.CheckLostFocus() == false) { return; };
                }
            }
            // Each OK rebuilds the filter from this base, which drops any earlier content.
            StartUp.preFilter = " ISNULL(ma_vv,'') LIKE '' ";
            if (!txtMaKho.Text.Equals(""))
            {
                // Single quotes are doubled, so O'K becomes 'O''K'. Because this is a LIKE test, a
                // % or _ typed by the user acts as a wildcard.
                StartUp.preFilter += " AND ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "'";
            }
            // This check trims first, so a unit code of only spaces adds no clause. The warehouse
            // check above does not trim.
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                StartUp.preFilter += " AND ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "'";
            }
            // Whatever GetYearOfDate returns for M_NGAY_KY1 is appended without quotes.
            StartUp.preFilter += " and nam =" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
            // Stored untrimmed, while the filter uses the trimmed text.
            StartUp.ma_kho = txtMaKho.Text;
           
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClosed = true;
            this.Close();

        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                // Escape appends to the current preFilter instead of resetting it. It adds a date0
                // comparison built from the culture's short date text, then closes the same way
                // Cancel does.
                StartUp.preFilter +=  " AND date0 > '" + StartUp.M_NGAY_KY1.ToShortDateString() +"' and nam =" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                isClosed = true;
                this.Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // Covers closes that do not come from Cancel or Escape, such as the window's own close
            // button.
            isClosed = true;
            // When the process is named ZalnoVel it is left running; otherwise closing this
            // dialog ends the application.
            if(!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_dvcs.RowResult != null)
            {
                // Uses the same language rule as the warehouse name, with the columns ten_dvcs and
                // ten_dvcs2.
                lbTenDVCS.Text = StartupBase.M_LAN.Equals("V") ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            else lbTenDVCS.Text = "";
        }


     

     
    }
}

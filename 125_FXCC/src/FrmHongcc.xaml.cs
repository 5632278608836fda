/*
 * Runs a modal dialog for one record with a code lookup, dates and amounts, and its OK button
 * accepts without checking any field. Form_Loaded sets the M_IP_SL resource from the options,
 * prepares the lookup and fills its name label before the user touches it, then sets edit mode
 * from Mode. Mode must therefore be set before the dialog loads.
 */
using System;
using System.Windows;
using JalroTra;
using System.Data;

namespace FXCC
{

    /// <summary>
    /// Interaction logic for FrmHongcc.xaml
    /// </summary>
    public partial class FrmHongcc : Form
    {
        #region Members
        /// <summary>
        /// Static, so it holds the resource of whichever dialog loaded last, and it stays null
        /// until one has.
        /// </summary>
        public static CodeValueBindingObject M_IP_SL;
        public System.Data.DataRowView ActiveRow { get; set; }
        private EditModeBindingObject FormInEditMode;
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;

        #endregion

        #region Constructors

        public FrmHongcc()
        {
            this.InitializeComponent();
            this.FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
        }

        /// <summary>
        /// Executes when user clicks OK button.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // No validation here, so any field values are accepted.
            this.IsCancel = false;
            this.DialogResult = true;
        }

        /// <summary>
        /// Executes when user clicks No button.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Gets or sets data edit mode.
        /// </summary>
        public SmDefine.ActionTask Mode { get; set; }

        #endregion

        #region Form OnLoad and OnClosing Events

        /// <summary>
        /// Executes when the form is loaded.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_IP_SL = (CodeValueBindingObject)this.FindResource("M_IP_SL");
            M_IP_SL.Text = StartupBase.SysObj.GetOption("M_IP_SL").ToString();

            // The handler is called directly after SearchInit so the name label matches the
            // starting code at load, not only after the first focus change. Passing null for the
            // event args works because the handler does not read them.
            this.txtma_hong_cc.SearchInit();
            this.txtma_hong_cc_PreviewLostFocus(txtma_hong_cc, null);

            // Only View makes the form read-only and starts IsCancel false.
            this.FormInEditMode.IsEditMode = !(this.Mode == SmDefine.ActionTask.View);
            this.IsCancel = !(this.Mode == SmDefine.ActionTask.View);

             //Set focus to button OK
            if (this.Mode == SmDefine.ActionTask.View)
            {
                txtma_hong_cc.IsFocus = false;
                // Background priority defers the button change and focus until higher-priority
                // dispatcher work, such as loading and layout, has run.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.grdOk.ButtonType = JalroTra.ConfirmButtonType.Ok;
                    this.grdOk.pnlButton.btnOk.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        #endregion

        // Autucomplete
        private void txtma_hong_cc_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The label is empty when no row is chosen; otherwise it shows ten_tg_cc when the
            // M_LAN option is "V" and ten_tg_cc2 for any other value.
            tblten_hong_cc.Text = txtma_hong_cc.RowResult == null
                                                                    ? ""
                                                                    : StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V")
                                                                        ? txtma_hong_cc.RowResult["ten_tg_cc"].ToString()
                                                                        : txtma_hong_cc.RowResult["ten_tg_cc2"].ToString();
        }

        private void txtngay_hong_LostFocus(object sender, RoutedEventArgs e)
        {
            // Copies the txtngay_hong date as a default only while txtngay_thoi_kh1 is null, so a
            // date already entered is not overwritten. A DBNull value is not treated as empty
            // here.
            if (txtngay_thoi_kh1.Value == null)
                txtngay_thoi_kh1.Value = txtngay_hong.Value;
        }
    
        private void txtso_ct_hong_LostFocus(object sender, RoutedEventArgs e)
        {
            var temp = sender as System.Windows.Controls.TextBox;
            temp.Text = StartUp.PadLeftSo_ct(temp.Text);
        }

        /// <summary>
        /// Returns the first table of the shared DsTrans data set on each read, so it reflects
        /// whatever that set holds at the time.
        /// </summary>
        private System.Data.DataTable dmccInfo
        {
            get { return SmVoucherLib.StartUpTrans.DsTrans.Tables[0]; }
        }
    
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}

/*
 * Code-entry dialog: the user enters a code in txtma_giam_cc, and the name found for it is shown
 * in tblten_giam_cc. The caller must set Mode before the window loads, because Form_Loaded reads
 * it to turn editing on or off. In View mode, focus moves to an Ok-only button bar. Ok reports
 * success through IsCancel and DialogResult, and Cancel sets DialogResult to false and closes.
 */
using System;
using System.Data;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using SmDefine;
using JalroTra;
using System.Windows.Controls;
using SmVoucherLib;
using LorlaNor.SM.FrameBrowse;
using Infragistics.Windows.Editors;

namespace FXCC
{
    /// <summary>
    /// Interaction logic for FrmGiamcc.xaml
    /// </summary>
    public partial class FrmGiamcc : JalroTra.Form
    {
        private SysLib.SysObject SysObj;
        
        #region Variables
        private DataRowView activeRow;
        private ActionTask mode;
        public DataRowView ActiveRow
        {
            get { return activeRow; }
            set { activeRow = value; }
        }

        /// <summary>
        /// Static, so every instance shares it; it is null until the first Form_Loaded, and each
        /// load overwrites its Text with option M_IP_SL.
        /// </summary>
        public static JalroTra.CodeValueBindingObject M_IP_SL;
        private EditModeBindingObject FormInEditMode;
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;


        #endregion

        #region Constructors

       

        public FrmGiamcc()
        {
            SysObj = JalroTra.StartupBase.SysObj;
            this.InitializeComponent();

            // The lookup comes after InitializeComponent because the window's resources exist only
            // from then on. Form_Loaded later sets IsEditMode on this object.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
        }

        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            IsCancel = false;
            // IsCancel is cleared only here, so any other way out leaves the value Form_Loaded
            // set.
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
                DialogResult = false;
                this.Close();
        }

        public ActionTask Mode
        {
            get { return mode; }
            set { mode = value; }
        }

         #region Event Handlers

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
          
            M_IP_SL = (JalroTra.CodeValueBindingObject)base.FindResource("M_IP_SL");
            M_IP_SL.Text = JalroTra.StartupBase.SysObj.GetOption("M_IP_SL").ToString();

            txtma_giam_cc.SearchInit();
            // Called directly with a null event so the name label is filled at once for the preset
            // code; the handler never reads its arguments.
            txtma_giam_cc_PreviewLostFocus(txtma_giam_cc, null);

            FormInEditMode.IsEditMode = Mode != ActionTask.View;
            // IsCancel starts true in every mode but View and stays that way unless Ok is pressed.
            IsCancel = Mode != ActionTask.View;
            if (Mode == ActionTask.View)
            {
                txtma_giam_cc.IsFocus = false;
                // Background priority runs this after the pending load and layout work, so the
                // Ok-only button type and the focus are set on a ready button bar.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = JalroTra.ConfirmButtonType.Ok;
                    grdOk.pnlButton.btnOk.Focus();
                }), DispatcherPriority.Background);
            }          
        }
        private void txtma_giam_cc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // No matched row gives an empty label. Option M_LAN equal to "V" picks column
            // ten_tg_cc, and any other value picks ten_tg_cc2.
            tblten_giam_cc.Text = txtma_giam_cc.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") 
                                ? txtma_giam_cc.RowResult["ten_tg_cc"].ToString() : txtma_giam_cc.RowResult["ten_tg_cc2"].ToString();
        }

        private void txtngay_giam_LostFocus(object sender, RoutedEventArgs e)
        {

            // Copies the date only into an empty field, so a value already entered is never
            // overwritten.
            if (txtngay_thoi_kh1.Value == null)
            {
             txtngay_thoi_kh1.Value =  txtngay_giam.Value;
            }
        }
        #endregion Event Handlers

        private DataTable dmccInfo
        {
            get
            {
                // Always the first table of the shared transaction data set.
                return StartUpTrans.DsTrans.Tables[0];
            }
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }

        private void txtso_ct_giam_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox thisTextBox = sender as TextBox;
            // On leaving the box, its text is replaced by StartUp.PadLeftSo_ct's result.
            thisTextBox.Text = StartUp.PadLeftSo_ct(thisTextBox.Text);
        }

    }
}

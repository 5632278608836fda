/*
 * A dialog that works in edit mode or View mode. Form_Loaded sets the shared M_IP_SL text, sets
 * the edit flag from Mode and focuses the first date field. In View mode, it then moves focus to
 * the OK button. OK accepts with DialogResult true in every mode and does no validation. Cancel
 * closes with DialogResult false.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmDefine;
using LorlaNor.SM.FrameBrowse;

namespace FXCC
{
	/// <summary>
	/// Interaction logic for FrmThoicc.xaml
	/// </summary>
	public partial class FrmThoicc : Form
    {
        /// <summary>
        /// This field is static and shared by name with other forms, and it is overwritten on every
        /// load.
        /// </summary>
        public static CodeValueBindingObject M_IP_SL;

        #region
        EditModeBindingObject FormInEditMode;
        public DataRowView ActiveRow { get; set; }
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;
        #endregion
        public FrmThoicc()
        {
            this.InitializeComponent();
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
        }

        protected void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // OK does no checks here, unlike the other dialog, so it returns true even in View
            // mode.
            IsCancel = false;
            DialogResult = true;
        }

        protected void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #region Properties
        public ActionTask Mode { get; set; }
        #endregion

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_IP_SL = (CodeValueBindingObject)this.FindResource("M_IP_SL");
            M_IP_SL.Text = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
          
            // Focus goes to the date field first. In View mode, the deferred call below then takes
            // focus away to OK.
            txtngay_thoi_kh1.Focus();

            FormInEditMode.IsEditMode = (Mode != ActionTask.View);
            IsCancel = Mode != ActionTask.View;
            if (Mode == ActionTask.View)
            {
                // The call runs at Background priority, after loading finishes, so the OK focus is
                // not overridden.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = JalroTra.ConfirmButtonType.Ok;
                    grdOk.pnlButton.btnOk.Focus();
                }),
                System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void txtloai_thoi_kh_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {

        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
	}
}

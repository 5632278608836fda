/*
 * Asks for the depreciation stop details. OK always closes with true, with no checks, and Cancel
 * closes with false. On load, focus goes to txtngay_kh1 and editing follows Mode. In View mode,
 * focus moves to the OK button once loading finishes.
 */
using System;
using System.Windows;
using JalroTra;
using LorlaNor.SM.FrameBrowse;
using SmDefine;
using System.Windows.Threading;

namespace FATSCD
{
    /// <summary>
    /// Interaction logic for FrmThoikh.xaml
    /// </summary>
    public partial class FrmThoikh : Form
    {

        private EditModeBindingObject FormInEditMode;

        public FrmThoikh()
        {

            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

        }

        public FrameBrowse oBrowse = null;

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Clearing IsCancel together with a true result marks the entry as accepted, without
            // validating the input.
            IsCancel = false;
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public ActionTask Mode { get; set; }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtngay_kh1.Focus();

            FormInEditMode.IsEditMode = (Mode != ActionTask.View);

            // Editable sessions start as cancelled until OK clears the flag. View sessions start
            // as not cancelled.
            IsCancel = (Mode != ActionTask.View);
            if(Mode == ActionTask.View)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = 1;
                    grdOk.pnlButton.btnOk.Focus();
                }), DispatcherPriority.Background);

        }


 
    }
}

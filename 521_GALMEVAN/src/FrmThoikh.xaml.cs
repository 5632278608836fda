using System;
using System.Windows;
using JalroTra;
using SmDefine;
using System.Windows.Threading;

namespace GALMEVAN
{
    /// <summary>
    /// End of depreciation (thoi khau hao) of the asset card: the caller hands a copy of the card
    /// (DataContext, ngay_kh1 and ly_do_thoi bound) and reads it back when OK closes the dialog.
    /// </summary>
    public partial class FrmThoikh : Form
    {

        private EditModeBindingObject FormInEditMode;

        public FrmThoikh()
        {

            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

        }

        /// <summary>
        /// There is no validation here: the date and reason are accepted as entered, including
        /// empty.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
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

            // In edit modes IsCancel stays true until OK.
            IsCancel = (Mode != ActionTask.View);
            // Deferred so that, in view mode, focus on OK wins over the earlier txtngay_kh1.Focus
            // call.
            if(Mode == ActionTask.View)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = 1;
                    grdOk.pnlButton.btnOk.Focus();
                }), DispatcherPriority.Background);

        }


 
    }
}

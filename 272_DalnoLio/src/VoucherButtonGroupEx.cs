/*
 * Extends the voucher button row with one event per button. The constructor subscribes to the base
 * OnClick event. Its handler switches on the clicked button's ID and calls a private method that
 * raises the matching event with the original sender and arguments. An event with no subscribers
 * is skipped, and an ID matching no constant raises nothing.
 */
using System.Windows;

namespace DalnoLio
{
    public class VoucherButtonGroupEx : VoucherButtonGroup
    {
        /// <summary>
        /// Nine delegate types with the same signature as ClickHandler, one behind each event
        /// below.
        /// </summary>
        public delegate void SaveHandler	    (object sender, RoutedEventArgs e);
        public delegate void NewHandler	        (object sender, RoutedEventArgs e);
        public delegate void CopyHandler	    (object sender, RoutedEventArgs e);
        public delegate void PrintHandler	    (object sender, RoutedEventArgs e);
        public delegate void EditHandler	    (object sender, RoutedEventArgs e);
        public delegate void DeleteHandler	    (object sender, RoutedEventArgs e);
        public delegate void ViewHandler	    (object sender, RoutedEventArgs e);
        public delegate void SearchHandler	    (object sender, RoutedEventArgs e);
        public delegate void ExitHandler	    (object sender, RoutedEventArgs e);

        /// <summary>
        /// Raised with the clicked button as sender, so handlers can still read its ID or content.
        /// </summary>
        public event SaveHandler			OnSaveVoucher;
        public event NewHandler				OnNewVoucher;
        public event CopyHandler			OnCopyVoucher;
        public event PrintHandler			OnPrintVoucher;
        public event EditHandler			OnEditVoucher;
        public event DeleteHandler			OnDeleteVoucher;
        public event ViewHandler			OnViewVoucher;
        public event SearchHandler			OnSearchVoucher;
        public event ExitHandler			OnExitVoucher;

        public VoucherButtonGroupEx(): base()
        {
            // Added in the constructor, so it runs before any OnClick handler attached later;
            // outside OnClick subscribers still receive every click as well.
            OnClick                             += new ClickHandler(VoucherButtonGroupEx_OnClick);
        }

        void VoucherButtonGroupEx_OnClick(object sender, RoutedEventArgs e)
        {
            // Senders come from the base row, whose buttons are all VoucherButtons; the ID picks
            // the event, so ID 3 (PRINT) raises OnPrintVoucher.
            switch (((VoucherButton)sender).ID)
            {
                case SAVE:
                    btnSave_Click(sender, e);
                    break;
                case NEW:
                    btnNew_Click(sender, e);
                    break;
                case COPY:
                    btnCopy_Click(sender, e);
                    break;
                case PRINT:
                    btnPrint_Click(sender, e);
                    break;
                case EDIT:
                    btnEdit_Click(sender, e);
                    break;
                case DELETE:
                    btnDelete_Click(sender, e);
                    break;
                case VIEW:
                    btnView_Click(sender, e);
                    break;
                case SEARCH:
                    btnSearch_Click(sender, e);
                    break;
                case EXIT:
                    btnExit_Click(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Each raiser checks for subscribers first, since invoking a null event would throw.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (OnSaveVoucher != null) OnSaveVoucher(sender, e);
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            if (OnNewVoucher != null) OnNewVoucher(sender, e);
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (OnCopyVoucher != null) OnCopyVoucher(sender, e);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (OnPrintVoucher != null) OnPrintVoucher(sender, e);
        }
        
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (OnEditVoucher != null) OnEditVoucher(sender, e);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (OnDeleteVoucher != null) OnDeleteVoucher(sender, e);
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            if (OnViewVoucher != null) OnViewVoucher(sender, e);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (OnSearchVoucher != null) OnSearchVoucher(sender, e);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (OnExitVoucher != null) OnExitVoucher(sender, e);
        }
    }
}

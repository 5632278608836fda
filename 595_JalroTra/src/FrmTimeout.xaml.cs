/*
 * Dialog shown when data processing runs out of time: it shows the elapsed time in Vietnamese or
 * English and lets the user choose an extra wait of 0, 3, 5 or 10 minutes. The constructor formats
 * the message, and the four check boxes act as one exclusive choice through chk_Checked. When OK
 * is pressed, the choice is copied into Minute and DialogResult is set to true, so callers read
 * Minute after the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace JalroTra
{
    public partial class FrmTimeout : Form
    {
        /// <summary>
        /// Extra minutes chosen by the user, set only when OK is pressed; it stays 0 if the dialog
        /// is closed any other way.
        /// </summary>
        private int minute = 0;
        /// <summary>
        /// The four choice boxes, used by chk_Checked to uncheck the boxes that were not clicked.
        /// </summary>
        private CheckBox[] lst = null;
        public FrmTimeout(int timeout)
        {
            InitializeComponent();

            // lst is assigned only after InitializeComponent, so Checked events raised while the
            // markup loads find it null and are ignored.
            lst = new CheckBox[] { chk0, chk3, chk5, chk10 };
            SetMessage(timeout);
        }
        private void SetMessage(int timeout)
        {
           
            // Zero or negative input is shown as 30 seconds.
            if (timeout <= 0)
                timeout = 30;

            // Splits the seconds into h:m:s, for example 3725 gives s = 5, m = 62 % 60 = 2, h =
            // (3725 - 125) / 3600 = 1; hours are not wrapped.
            int s = timeout % 60 ;
            int m = (timeout - s ) / 60 % 60;
            int h = (timeout - ((m * 60) + s)) / 60 / 60;
         
            // vie holds the message template and eng collects the duration text for whichever
            // language is active; parts equal to zero are left out.
            string vie = "Thời gian xử lý dữ liệu là {0}đã hết. Cần tăng thời gian chờ để tiếp tục xử lý dữ liệu.";
            string eng = "";

            if (StartupBase.IsVie)
            {
                if (h != 0)
                    eng += string.Format("{0} giờ ", h);
                if (m != 0)
                    eng += string.Format("{0} phút ", m);
                if (s != 0)
                    eng += string.Format("{0} giây ", s);
            }
            else
            {
                vie = "The data processing time has expired after {0}. The waiting time needs to be increased to continue processing the data.";
                if (h != 0)
                    eng += string.Format("{0} hours ", h);
                if (m != 0)
                    eng += string.Format("{0} minutes ", m);
                if (s != 0)
                    eng += string.Format("{0} seconds ", s);


            }
            // The duration text fills {0} and keeps its trailing space, e.g. "1 hours 2 minutes 5
            // seconds ".
            txtMsg.Text = string.Format(vie, eng);
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            minute = GetTimeout();
            this.DialogResult = true;
        }
        internal int Minute { get { return minute; } }
        /// <summary>
        /// Maps the checked box to minutes; chk0 or no checked box gives 0.
        /// </summary>
        private int GetTimeout()
        {
            if (chk3.IsChecked == true)
                return 3;
            else if (chk5.IsChecked == true)
                return 5;
            else if (chk10.IsChecked == true)
                return 10;
            else
                return 0;
        }

        /// <summary>
        /// Shared Checked handler that makes the boxes mutually exclusive by unchecking every box
        /// except the sender.
        /// </summary>
        private void chk_Checked(object sender, RoutedEventArgs e)
        {
            if (lst == null)
                return;
            foreach (CheckBox chk in lst)
            {
                if (chk != sender)
                    chk.IsChecked = false;
            }
        }

    }
}

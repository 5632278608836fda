/*
 * Result dialog: the caller fills its public fields before showing it. On load it writes the
 * answer status, the time span and the running totals. On close it records which button, if any,
 * ended it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using DalnoLio;
using LorlaNor;
using SmErrorLib;

namespace Smtrnghiem
{
    /// <summary>
    /// Interaction logic for frmKq.xaml
    /// </summary>
    public partial class frmKq : Form
    {
        public bool isketthuc = false;
        public bool isOnClosing = false;
        public bool isOkCancel = false;
        public int status;
        public DateTime time1, time2;
        public int socau, socaudung, socausai;
        public int dapan;
        public bool isstop;
        public frmKq()
        {
            InitializeComponent();
        }

        private void frmKq_Loaded(object sender, RoutedEventArgs e)
        {
            // dapan 0 shows Sai, 1 shows Đúng, and any other value shows Bỏ qua.
            tblkqstatus.Text = "Kết quả: " + (dapan == 0 ? "Sai" : dapan == 1 ? "Đúng" : "Bỏ qua");
            // Both dates print as MM/dd/yyyy only. The duration shows just the Minutes and Seconds
            // parts, so 1 h 2 min 5 s prints as 2 and 5.
            tblthoi_gian.Text = "Thời gian bắt đầu " + string.Format("{0:MM/dd/yyyy}", time1)
                + " thời gian kết thúc " + string.Format("{0:MM/dd/yyyy}", time2)
                + " thời gian thực hiện " + (time2 - time1).Minutes.ToString() + " phút " + (time2 - time1).Seconds.ToString() + " giây";
            // socau must be nonzero, since each share uses integer division by it. Skipped equals
            // socau - socaudung - socausai. When skipped is zero, the Sai share is 100 minus the
            // Đúng share, so the two add up to 100. Example: 3, 1, 1 gives 33, 33 and 34, while 3,
            // 1, 2 gives 33, 67 and 0.
            tblket_qua.Text = "Kết quả trả lời các câu hỏi từ đầu: Tổng số câu: " + socau.ToString() + ", " + "Đúng: " + socaudung.ToString() + " (" + (socaudung * 100 / socau).ToString() + ")%, " +
                "Sai: " + socausai.ToString() + " (" + (socau - socaudung - socausai == 0 ? 100 - socaudung * 100 / socau : socausai * 100 / socau).ToString() + "%), " +
                "Bỏ qua: " + (socau - socaudung - socausai).ToString() + " (" + (100 - socaudung * 100 / socau - (socau - socaudung - socausai == 0 ? 100 - socaudung * 100 / socau : socausai * 100 / socau)).ToString() + "%)";
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    // When isstop is set, OK is disabled, so only Cancel or the title bar can
                    // close the window.
                    bntOK.IsEnabled = !isstop;
                }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.isOkCancel = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel also sets isketthuc, while OK leaves it false.
            this.isOkCancel = this.isketthuc = true;
            Close();
        }

        /// <summary>
        /// Each button sets isOkCancel before Close, so isOnClosing is true only when neither
        /// button closed the window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.isOkCancel) isOnClosing = false;
            else isOnClosing = true;
        }
    }
}

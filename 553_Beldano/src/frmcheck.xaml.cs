/*
 * Runs a one-question-at-a-time check over the rows of StartUp.dsBeldano.Tables[0]. The view is
 * filtered to the row whose stt column equals the stt field, loadData lays out and fills the form
 * for that row's loai_dap_an, and a 200 ms timer shows the elapsed time. Submitting
 * (ConfirmGridView_OnOk) or skipping (bntBoqua_Click) locks the row through isKhoaChon, writes
 * ket_qua, timestamps and user into it, refreshes running totals and sends the row through
 * StartUp.UploadTable. ConfirmGridView_OnOk_1 then advances stt and reloads. The preview mouse and
 * key overrides keep button enablement and focus in step with that cycle, and the DanhSachTk
 * dialogs fill the two C2 answer boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xaml;
using System.Collections;
using System.Data.Common;
using LorlaNor;
using System.Windows.Markup;
using System.Data.SqlClient;

namespace Beldano
{
    public partial class frmCheck : DalnoLio.FormList
    {
        /// <summary>
        /// 1-based number of the current question, matched against the stt column by the view's
        /// RowFilter. ConfirmGridView_OnOk_1 pre-increments it, and it is compared with Rows.Count
        /// to decide whether a next question exists.
        /// </summary>
        public int stt = 1;
        /// <summary>
        /// Start of the current question. loadData resets it, and it is the base for the tick
        /// display, the stored ngay1/gio1 and the thoi_gian duration.
        /// </summary>
        public  DateTime  time;
        public bool isstop = false;
        /// <summary>
        /// Set by OnClosing when the window closes without a tracked button, and by
        /// OnPreviewMouseLeftButtonUp for bntBoqua_1 or bntQuayra. loadData clears it.
        /// </summary>
        public bool isketthuc = false;
        /// <summary>
        /// Whether the last left-button release was on bntQuayra, bntOK_1 or bntBoqua_1. OnClosing
        /// uses it to tell a button-driven close from any other.
        /// </summary>
        public bool isButton = false;
        /// <summary>
        /// Locks the current question once it is answered or skipped. Both grading handlers return
        /// early while it is set, and ConfirmGridView_OnOk_1 refuses to advance until it is set.
        /// </summary>
        public bool isKhoaChon = false;
        /// <summary>
        /// Set by ConfirmGV_OnCancel before closing, and by OnClosing for a close not started from
        /// a tracked button.
        /// </summary>
        public bool isquayra = false;
        /// <summary>
        /// True until the first Enter key-up, so that key-up moves focus to the answer box even
        /// though no advance happened.
        /// </summary>
        private bool IsBegin = true;
        /// <summary>
        /// Set when an Enter press reaches ConfirmGridView_OnOk_1 from OnPreviewKeyDown. The
        /// following key-up consumes it to refocus the answer box.
        /// </summary>
        private bool IsCheckOk = false;

        /// <summary>
        /// Set once on load. The "Tổng thời gian" line measures from here, across all questions.
        /// </summary>
        public DateTime BeginCheckTime;
        DispatcherTimer timer;
        /// <summary>
        /// The dialogs are kept in fields so the Closed handlers can read strAccounts back after
        /// the dialog closes.
        /// </summary>
        DanhSachTk oDsTkNo;
        DanhSachTk oDsTkCo;


        public  frmCheck()
                        
        {
            InitializeComponent();
        }
        /// <summary>
        /// Binds the form to the shared view, records the session start and loads the first
        /// question. Focus is queued with BeginInvoke at the default Normal priority. It therefore
        /// runs before loadData's Background-priority block, which fills and enables the controls.
        /// N and S types need no focus.
        /// </summary>
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = StartUp.dsBeldano.Tables[0].DefaultView;
            BeginCheckTime = DateTime.Now;
            bntOK_1.Click += ConfirmGridView_OnOk_1_1;
            loadData();
            if (StartUp.dsBeldano.Tables[0].DefaultView[0]["loai_dap_an"].ToString().Trim() == "N")
            {

            }
            else if (StartUp.dsBeldano.Tables[0].DefaultView[0]["loai_dap_an"].ToString().Trim() == "S")
            {

            }
            else if (StartUp.dsBeldano.Tables[0].DefaultView[0]["loai_dap_an"].ToString().Trim() == "C1")
            {
                
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.txtxda_chuoi1.IsFocus = true;
                }));
            }
            else if (StartUp.dsBeldano.Tables[0].DefaultView[0]["loai_dap_an"].ToString().Trim() == "C2")
            {

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.txtxda_chuoi1_1.Focus();
                }));

            }

        }
        /// <summary>
        /// Sizes the form for the row's answer type. N and S hide both answer grids and collapse
        /// row 1 of grdndung. C1 shows the single-box grid with a 25-pixel row, and C2 shows the
        /// two-box grid with a 50-pixel row. The form height grows by the same amount: 445 + 25 =
        /// 470 and 445 + 50 = 495. Any other type leaves the layout as it was.
        /// </summary>
        private void loadgrid(DataRowView data)
        {

            if (data["loai_dap_an"].ToString().Trim() == "N")
            {
                this.grdda_chuoi1.Visibility = Visibility.Collapsed;
                this.grdda_chuoi1_1.Visibility = Visibility.Collapsed;
                this.grdndung.RowDefinitions[1].Height = new GridLength(0);
                this.FormMain.Height = 445;
            }
            else if (data["loai_dap_an"].ToString().Trim() == "S")
            {
                this.grdda_chuoi1.Visibility = Visibility.Collapsed;
                this.grdda_chuoi1_1.Visibility = Visibility.Collapsed;
                this.grdndung.RowDefinitions[1].Height = new GridLength(0);
                this.FormMain.Height = 445;
            }
            else if (data["loai_dap_an"].ToString().Trim() == "C1")
            {
                this.grdda_chuoi1.Visibility = Visibility.Visible;
                this.grdda_chuoi1_1.Visibility = Visibility.Collapsed;
                this.grdndung.RowDefinitions[1].Height = new GridLength(25);
                this.FormMain.Height = 470;
            }
            else if(data["loai_dap_an"].ToString().Trim() == "C2")
            {
                this.grdda_chuoi1.Visibility = Visibility.Collapsed;
                this.grdda_chuoi1_1.Visibility = Visibility.Visible;
                this.grdndung.RowDefinitions[1].Height = new GridLength(50);
                this.FormMain.Height = 495;
            }
        }
            /// <summary>
            /// Prepares the question numbered stt. It resets the per-question flags and start time,
            /// takes the first row of the view, reapplies the stt filter and sizes the layout. The
            /// rest runs later on the dispatcher at Background priority. That block re-enables the
            /// OK, skip and back buttons, fills the header and question text, starts a new 200 ms
            /// timer and unlocks the answer inputs.
            /// </summary>
            private void loadData()

        {
            
            time = DateTime.Now;
            isKhoaChon = false;
            isButton = false;
            isketthuc = false;     
           
            // The row is read from the view as it stands on entry. ConfirmGridView_OnOk_1 sets the
            // filter to the new stt before calling here, so on an advance this is already the new
            // question.
            DataRowView data = StartUp.dsBeldano.Tables[0].DefaultView[0];
            StartUp.dsBeldano.Tables[0].DefaultView.RowFilter = "stt = " + stt;

            loadgrid(data);
            
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
             {

                 this.bntOK.IsEnabled = this.bntBoqua.IsEnabled = this.bntQuayra.IsEnabled = true;

                 tblma_hoc_phan.Text = data["ma_hoc_phan"].ToString().Trim() + " - " + data["ten_hoc_phan"].ToString().Trim();
                 tblma_chu_de.Text = data["ma_chu_de"].ToString().Trim() + " - " + data["ten_chu_de"].ToString().Trim();
                 // Shows "stt/total" with a zero time. Timer_Tick then overwrites it with the
                 // running elapsed time.
                 tblstt_cau_hoi.Text = stt.ToString() + "/" + StartUp.dsBeldano.Tables[0].Rows.Count + ", thời gian: 00:00:00";

                 tblkqstatus.Text = "Kết quả: ";
                 tblthoi_gian.Text = "Thời gian thực hiện: ";

                 // A new timer is created for each question. ConfirmGridView_OnOk and
                 // bntBoqua_Click stop the one currently held in this field.
                 timer = new DispatcherTimer();
                 timer.Interval = TimeSpan.FromMilliseconds(200);
                 timer.Tick += Timer_Tick;
                 timer.Start();

                 tblma_cau_hoi.Text = data["ma_cau_hoi"].ToString().Trim();
                 tblbac_cau_hoi.Text = data["ma_bac"].ToString().Trim() + " - " + data["ten_bac"].ToString().Trim();

                 if (data["loai_dap_an"].ToString().Trim() == "N")
                 {
                 }
                 else if (data["loai_dap_an"].ToString().Trim() == "S")
                 {
                 }
                 else if (data["loai_dap_an"].ToString().Trim() == "C1")
                 {
                     // For every course except DMT2, the prompt gives ten_cau_hoi as the name and
                     // asks for the number. For DMT2 the direction is reversed, so the input
                     // switches to list dmtkhptt200_2, keeps normal casing, and its column widens
                     // to 350.
                     if (data["ma_hoc_phan"].ToString().Trim() != "DMT2")
                     {

                         tblnd_cau_hoi.Text = "Tên của Tk: " + data["ten_cau_hoi"].ToString().Trim();
                         tblda_chuoi1.Text = "Số hiệu của Tk là?";
                     }
                     else
                     {
                         tblnd_cau_hoi.Text = "Số hiệu của Tk: " + data["ten_cau_hoi"].ToString().Trim();
                         tblda_chuoi1.Text = "Tên của Tk là? ";
                         txtxda_chuoi1.ListID = "dmtkhptt200_2";
                         txtxda_chuoi1.CharacterCasing = CharacterCasing.Normal;
                         grdda_chuoi1.ColumnDefinitions[2].Width = new GridLength(350);
                     }

                     // isKhoaChon was cleared at the start of loadData, so this enables the input.
                     txtxda_chuoi1.IsEnabled = !isKhoaChon;
                 }
                 else if (data["loai_dap_an"].ToString().Trim() == "C2")
                 {
                     // ghi_chu is appended in parentheses only when it is non-empty. For example,
                     // "X" with note "Y" shows "X (Y)".
                     tblnd_cau_hoi.Text = data["ten_cau_hoi"].ToString().Trim() + (string.IsNullOrEmpty(data["ghi_chu"].ToString().Trim()) ? "" : " (" + data["ghi_chu"].ToString().Trim() + ")");
                     this.btntkNo.IsEnabled = this.txtxda_chuoi1_1.IsEnabled = !isKhoaChon;
                     this.btntkCo.IsEnabled = this.txtxda_chuoi2_1.IsEnabled = !isKhoaChon;
                 }
                 else
                 {

                 }
                 this.grdndung.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                 // bntOK_1 stays disabled until the question is answered or skipped. The mouse and
                 // key previews enable it at that point.
                 this.bntOK_1.IsEnabled = false;
             }

             ));/// end Dispatcher

        }


        /// <summary>
        /// Runs every 200 ms and rewrites the counter line with the time since time. It uses only
        /// the Hours, Minutes and Seconds components, each zero-padded to two digits; for example,
        /// 65 seconds shows "00:01:05".
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            TimeSpan dt = DateTime.Now - time;
            tblstt_cau_hoi.Text = stt.ToString() + "/" + StartUp.dsBeldano.Tables[0].Rows.Count + ", thời gian: " + dt.Hours.ToString("00") + ":" + dt.Minutes.ToString("00") + ":" + dt.Seconds.ToString("00");
        }

        /// <summary>
        /// With Alt held, WPF reports the key as Key.System, so Enter is detected through
        /// Keyboard.IsKeyDown rather than e.Key. Alt+Enter replaces the selection with a newline,
        /// then moves the caret past it and clears the selection.
        /// </summary>
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox t = sender as TextBox;
                t.SelectedText = Environment.NewLine;
                t.SelectionStart = t.SelectionStart + Environment.NewLine.Length;
                t.SelectionLength = 0;

            }

        }

        private void FormList_Closed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Marks a back-out and closes the window. OnClosing still runs afterwards.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            isquayra = true;
            this.Close();
        }

        /// <summary>
        /// Grades the current row. It returns at once when the row is locked or its answer inputs
        /// are disabled; for C2 that means both inputs, since &amp;&amp; binds tighter than ||. C1
        /// and C2 need non-empty xda_chuoi fields; otherwise a message is shown, focus returns to
        /// the first box and nothing is recorded. N, S and other types reach the recording step
        /// with ketqua still false, so they are stored as 0.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            DataRowView Drv = (DataRowView)StartUp.dsBeldano.Tables[0].DefaultView[0];
            if (isKhoaChon == true || Drv["loai_dap_an"].ToString().Trim().Equals("C1") && !this.txtxda_chuoi1.IsEnabled || Drv["loai_dap_an"].ToString().Trim().Equals("C2") && !this.txtxda_chuoi1_1.IsEnabled && !this.txtxda_chuoi2_1.IsEnabled)
                return;

            bool ketqua = false;

            if (Drv["loai_dap_an"].ToString().Trim() == "N")
            {
            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "S")
            {
            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "C1")
            {

                // The check reads the row field xda_chuoi1, not the text box text.
                if (string.IsNullOrEmpty(Drv["xda_chuoi1"].ToString().Trim()))
                {
                    MessageBox.Show("Cần phải nhập đáp án!", "Ledgerly Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                       Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.txtxda_chuoi1.IsFocus = true;
                    }));
                    return;
                }
                else
                {
                    isKhoaChon = true;
                    this.txtxda_chuoi1.IsEnabled = false;
                    // The question is locked before comparing, so a wrong answer cannot be
                    // resubmitted.
                    if (CompareString(Drv["xda_chuoi1"].ToString().Trim(), Drv["da_chuoi1"].ToString().Trim())) ketqua = true;

                }
            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "C2")
            {
                if (string.IsNullOrEmpty(Drv["xda_chuoi1"].ToString().Trim()) || string.IsNullOrEmpty(Drv["xda_chuoi2"].ToString().Trim()))
                {
                    MessageBox.Show("Cần phải nhập đáp án!", "Ledgerly Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.txtxda_chuoi1_1.Focus();
                    }));
                    return;
                }
                else
                {
                    this.btntkNo.IsEnabled = this.txtxda_chuoi1_1.IsEnabled = false;
                    this.btntkCo.IsEnabled = this.txtxda_chuoi2_1.IsEnabled = false;
                    isKhoaChon = true;

                    if (CompareString(Drv["xda_chuoi1"].ToString().Trim(), Drv["da_chuoi1"].ToString().Trim()) && CompareString(Drv["xda_chuoi2"].ToString().Trim(), Drv["da_chuoi2"].ToString().Trim())) ketqua = true;
                }
            }
            else
            {

            }
            DateTime endtime = DateTime.Now;

            // 1 means correct and 0 means wrong. bntBoqua_Click writes 2 for skipped.
            Drv["ket_qua"] = ketqua == true ? 1 : 0;
            Drv["ngay1"] = time.ToShortDateString();
            Drv["gio1"] = string.Format("{0:HH:mm:ss}", time);
            Drv["ngay2"] = endtime.ToShortDateString();
            Drv["gio2"] = string.Format("{0:HH:mm:ss}", endtime);
            // Adding the span to a fixed date and formatting it as mm:ss keeps only minutes and
            // seconds. For example, 75 s gives "01:15", while 1 h 2 min 5 s gives "02:05".
            Drv["thoi_gian"] = String.Format("{0:mm:ss}", new DateTime(2020, 1, 1) + (endtime - time));
            Drv["ma_nsd"] = StartUp.M_User_name;

            // Every row's ket_qua must parse as an int, or int.Parse throws. tong counts rows
            // already marked 0, 1 or 2. The row just written is one of them, so tong is at least 1
            // and the divisions below cannot divide by zero.
            int tong = StartUp.dsBeldano.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 1 || int.Parse(x["ket_qua"].ToString()) == 0 || int.Parse(x["ket_qua"].ToString()) == 2).Count();
            int dung = StartUp.dsBeldano.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 1).Count();
            int sai = StartUp.dsBeldano.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 0).Count();

            tblkqstatus.Text = "Kết quả: " + (ketqua == false ? "Sai" : "Đúng");
            tblthoi_gian.Text = "Thời gian thực hiện từ " + string.Format("{0:HH:mm:ss}", time) + " đến " + string.Format("{0:HH:mm:ss}", endtime) + " = " + (endtime - time).Minutes.ToString() + " phút " + (endtime - time).Seconds.ToString() + " giây";
            // These integer percentages always sum to 100. When nothing is skipped, the wrong
            // share is 100 minus the correct share; otherwise the skipped share takes the
            // remainder. Example: tong 3, dung 1, sai 1 gives 33%, 33% and 34%; tong 3, dung 1,
            // sai 2 gives 33%, 67% and 0%.
            tbldgkq.Text = "- Tổng số câu: " + tong + ", Đúng: " + dung + " (" + (dung * 100 / tong) + "%), Sai: " + sai + " (" + ((tong - dung - sai) == 0 ? 100 - (dung * 100 / tong) : sai * 100 / tong) + "%), Bỏ qua: " + (tong - dung - sai) + " (" + (100 - (dung * 100 / tong) - ((tong - dung - sai) == 0 ? 100 - (dung * 100 / tong) : sai * 100 / tong) ) + "%)";
            tbldgtime.Text = "- Tổng thời gian: " + (endtime - BeginCheckTime).Hours.ToString() + " giờ " + (endtime - BeginCheckTime).Minutes.ToString() + " phút " + (endtime - BeginCheckTime).Seconds.ToString() + " giây";

            timer.Stop();

            // Sends the completed row to StartUp.UploadTable under the name ketqualt, after the
            // timer has stopped.
            StartUp.UploadTable("ketqualt", Drv);
        }

        /// <summary>
        /// Skips the current question, using the same guard as ConfirmGridView_OnOk. Unlike that
        /// handler, it locks at once without requiring an answer. The answer fields are cleared,
        /// ket_qua is set to 2, and the same timestamps, totals and upload follow.
        /// </summary>
        private void bntBoqua_Click(object sender, RoutedEventArgs e)
        {
            DataRowView Drv = (DataRowView)StartUp.dsBeldano.Tables[0].DefaultView[0];

            if (isKhoaChon == true || Drv["loai_dap_an"].ToString().Trim().Equals("C1") && !this.txtxda_chuoi1.IsEnabled || Drv["loai_dap_an"].ToString().Trim().Equals("C2") && !this.txtxda_chuoi1_1.IsEnabled && !this.txtxda_chuoi2_1.IsEnabled)
                return;
            isKhoaChon = true;

            if (Drv["loai_dap_an"].ToString().Trim() == "N")
            {
            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "S")
            {
            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "C1")
            {
                this.txtxda_chuoi1.IsEnabled = false;
                Drv["xda_chuoi1"] = "";

            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "C2")
            {
                this.btntkNo.IsEnabled = this.txtxda_chuoi1_1.IsEnabled = false;
                this.btntkCo.IsEnabled = this.txtxda_chuoi2_1.IsEnabled = false;
                Drv["xda_chuoi1"] = Drv["xda_chuoi2"] = "";
            }
            else
            {

            }

            DateTime endtime = DateTime.Now;

            Drv["ket_qua"] = 2;
            Drv["ngay1"] = time.ToShortDateString();
            Drv["gio1"] = string.Format("{0:HH:mm:ss}", time);
            Drv["ngay2"] = endtime.ToShortDateString();
            Drv["gio2"] = string.Format("{0:HH:mm:ss}", endtime);
            // Same mm:ss duration as in ConfirmGridView_OnOk, so hours are dropped here too.
            Drv["thoi_gian"] = String.Format("{0:mm:ss}", new DateTime(2020, 1, 1) + (endtime - time));
            Drv["ma_nsd"] = StartUp.M_User_name;

            int tong = StartUp.dsBeldano.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 1 || int.Parse(x["ket_qua"].ToString()) == 0 || int.Parse(x["ket_qua"].ToString()) == 2).Count();
            int dung = StartUp.dsBeldano.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 1).Count();
            int sai = StartUp.dsBeldano.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 0).Count();

            tblkqstatus.Text = "Kết quả: Bỏ qua"; 
            tblthoi_gian.Text = "Thời gian thực hiện từ " + string.Format("{0:HH:mm:ss}", time) + " đến " + string.Format("{0:HH:mm:ss}", endtime) + " = " + (endtime - time).Minutes.ToString() + " phút " + (endtime - time).Seconds.ToString() + " giây";
            tbldgkq.Text = "- Tổng số câu: " + tong + ", Đúng: " + dung + " (" + (dung*100/tong) + "%), Sai: " + sai + " (" + ((tong - dung - sai) == 0 ? 100 - (dung * 100 / tong) : sai * 100 / tong) + "%), Bỏ qua: " + (tong-dung-sai) + " (" + (100 - (dung * 100 / tong) - ((tong-dung-sai)==0? 100 - (dung * 100 / tong) : sai * 100 / tong) )  + "%)";
            tbldgtime.Text = "- Tổng thời gian: " + (endtime - BeginCheckTime).Hours.ToString() + " giờ " + (endtime - BeginCheckTime).Minutes.ToString() + " phút " + (endtime - BeginCheckTime).Seconds.ToString() + " giây";

            timer.Stop();

            StartUp.UploadTable("ketqualt", Drv);
        }
        /// <summary>
        /// Advances only after the current question is locked: it pre-increments stt, filters the
        /// view to it and reloads. It does not check for the last question itself; the previews
        /// disable bntOK_1 when stt equals Rows.Count.
        /// </summary>
        private void ConfirmGridView_OnOk_1(object sender, RoutedEventArgs e)
        {

            if (isKhoaChon == false) return;
            StartUp.dsBeldano.Tables[0].DefaultView.RowFilter = "stt = " + ++stt;
            loadData();
        }
        private void ConfirmGridView_OnOk_1_1(object sender, RoutedEventArgs e)
        {
        }
        private void ConfirmGridView_OnCancel_1(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// After the base handler runs, a close not marked by isButton sets both isketthuc and
        /// isquayra.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (isButton == false)
            {
                isketthuc = true;
                isquayra = true;
            }
                
        }
        /// <summary>
        /// This tunnelling preview runs before the button's own bubbling click handling. It first
        /// records whether the release was on a tracked button. For C1 and C2, a release on an
        /// enabled bntOK with the answers filled, or on an enabled bntBoqua, disables both and
        /// enables bntOK_1 unless this is the last question. A release on bntOK_1 queues focus to
        /// the answer box.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            DataRowView Drv = (DataRowView)StartUp.dsBeldano.Tables[0].DefaultView[0];
            if (e.Source == this.bntQuayra || e.Source == this.bntOK_1 || e.Source == this.bntBoqua_1)
            {
                isButton = true;
                if (e.Source == this.bntBoqua_1 || e.Source == this.bntQuayra)
                    isketthuc = true;
                else isketthuc = false;
            }
            else isButton = false;

            if (Drv["loai_dap_an"].ToString().Trim() == "N")
            {
                return;
            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "S")
            {

                return;
            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "C1")
            {

                // The cast to Button is evaluated only after the left side has matched bntOK or
                // bntBoqua, because && binds tighter than ||. A disabled button therefore never
                // toggles the state.
                if ( (e.Source == this.bntOK && !string.IsNullOrEmpty(Drv["xda_chuoi1"].ToString().Trim()) || e.Source == this.bntBoqua) && ((Button)e.Source).IsEnabled == true)
                {
                    bntOK.IsEnabled = bntBoqua.IsEnabled = false;
                    // When stt equals Rows.Count there is no next question, so bntOK_1 stays
                    // disabled.
                    bntOK_1.IsEnabled = stt == StartUp.dsBeldano.Tables[0].Rows.Count ?  false  : true;
                }   

                if (e.Source == this.bntOK_1)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.txtxda_chuoi1.IsFocus = true;
                    }));
                }
            }
            else if (Drv["loai_dap_an"].ToString().Trim() == "C2")
            {
                if ((e.Source == this.bntOK && !string.IsNullOrEmpty(Drv["xda_chuoi1"].ToString().Trim()) && !string.IsNullOrEmpty(Drv["xda_chuoi2"].ToString().Trim()) || e.Source == this.bntBoqua) && ((Button)e.Source).IsEnabled == true)
                {
                    bntOK.IsEnabled = bntBoqua.IsEnabled = false;
                    bntOK_1.IsEnabled = stt == StartUp.dsBeldano.Tables[0].Rows.Count ? false : true;
                }
                if (e.Source == this.bntOK_1)
                {

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.txtxda_chuoi1_1.Focus();
                    }));
                }
            }
            else
            {
                return;
            }
            
        }
        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
        /// <summary>
        /// Enter on an enabled bntOK or bntBoqua does what a click would: it toggles the buttons
        /// and calls the handler directly. For bntOK, xda_chuoi1 must be filled, and for C2
        /// xda_chuoi2 as well. A second check advances on Enter from bntOK_1 once the question is
        /// locked, and marks IsCheckOk so the key-up refocuses the answer box.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            DataRowView Drv = (DataRowView)StartUp.dsBeldano.Tables[0].DefaultView[0];
           
            if (e.Key == Key.Return)
            {
                if ((e.Source == this.bntOK && !string.IsNullOrEmpty(Drv["xda_chuoi1"].ToString().Trim()) && (Drv["loai_dap_an"].ToString().Trim() != "C2" || !string.IsNullOrEmpty(Drv["xda_chuoi2"].ToString().Trim())) || e.Source == this.bntBoqua) && ((Button)e.Source).IsEnabled == true)
                {
                    this.bntOK.IsEnabled = this.bntBoqua.IsEnabled = false;
                    this.bntOK_1.IsEnabled = stt == StartUp.dsBeldano.Tables[0].Rows.Count ? false : true;
                    if (e.Source == this.bntOK)
                        ConfirmGridView_OnOk(e.Source, null);
                    else if (e.Source == this.bntBoqua)
                        bntBoqua_Click(e.Source, null);
                }
                // This check runs after the first block. A valid Enter on bntOK has therefore
                // already set isKhoaChon and does not also advance. An Enter on an unlocked bntOK
                // reaches ConfirmGridView_OnOk_1, which returns at once, but IsCheckOk is still
                // set.
                if (isKhoaChon == true && e.Source == bntOK_1 || isKhoaChon == false && e.Source == this.bntOK)
                {
                    ConfirmGridView_OnOk_1(bntOK_1, null);
                    IsCheckOk = true;
                }
            }
        }
        /// <summary>
        /// On Enter release, a locked question moves focus to bntOK_1, or to bntQuayra when bntOK_1
        /// is disabled. After the first Enter, or one that set IsCheckOk, focus is queued to the
        /// answer box for C1 or C2 and both flags reset.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // Read at key-up time, so after an advance on key-down this is already the new
            // question's row.
            DataRowView data = StartUp.dsBeldano.Tables[0].DefaultView[0];
            
            if (e.Key == Key.Return)
            {
                if (isKhoaChon == true )
                {
                        if (bntOK_1.IsEnabled) this.bntOK_1.Focus();
                        else if (bntQuayra.IsEnabled) this.bntQuayra.Focus();               
                }
                if (IsCheckOk == true || IsBegin == true)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (data["loai_dap_an"].ToString().Trim() == "N")
                        {
                            return;
                        }
                        else if (data["loai_dap_an"].ToString().Trim() == "S")
                        {

                            return;
                        }
                        else if (data["loai_dap_an"].ToString().Trim() == "C1")
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.txtxda_chuoi1.IsFocus = true;
                            }));
                        }
                        else if (data["loai_dap_an"].ToString().Trim() == "C2")
                        {

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.txtxda_chuoi1_1.Focus();
                            }));

                        }
                        else
                        {
                            return;
                        }

                    }));
                    IsCheckOk = false;
                    IsBegin = false;
                }
            }
            
           
        }

        /// <summary>
        /// Compares two comma-separated lists as sets. Spaces are removed and duplicates dropped,
        /// and the result is true only when neither list has an item missing from the other. Order
        /// does not matter and matching is case-sensitive. For example, "111, 112" equals
        /// "112,111,111", but "111" differs from "111," because the trailing comma adds an empty
        /// item.
        /// </summary>
        private bool CompareString(string chuoi1, string chuoi2)
        {
            IEnumerable< string>  Arrchuoi1 = chuoi1.Replace(" ", "").Split(',').Distinct();
            IEnumerable<string> Arrchuoi2  = chuoi2.Replace(" ", "").Split(',').Distinct(); 
             int count = Arrchuoi1.Where(x => !Arrchuoi2.Any(y => x == y)).Union(Arrchuoi2.Where(x => !Arrchuoi1.Any(y => x == y))).Count();
            if (count == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Opens DanhSachTk modally, seeded with the first C2 box's text. The Closed handler copies
        /// strAccounts back into the box. A new dialog is created on each click.
        /// </summary>
        private void btntkNo_Click(object sender, RoutedEventArgs e)
        {
            oDsTkNo = new DanhSachTk();
           
            oDsTkNo.strAccounts = this.txtxda_chuoi1_1.Text.Trim();
            oDsTkNo.Closed += new EventHandler(oDsTk_No_Closed);
            oDsTkNo.ShowDialog();
        }
        /// <summary>
        /// Same as btntkNo_Click, but for the second C2 box and the oDsTkCo field.
        /// </summary>
        private void btntkCo_Click(object sender, RoutedEventArgs e)
        {
            oDsTkCo = new DanhSachTk();
            oDsTkCo.strAccounts = this.txtxda_chuoi2_1.Text.Trim();
            oDsTkCo.Closed += new EventHandler(oDsTk_Co_Closed);
            oDsTkCo.ShowDialog();
        }

        /// <summary>
        /// Runs however the dialog was closed, and overwrites the box with whatever strAccounts
        /// holds at that moment.
        /// </summary>
        void oDsTk_No_Closed(object sender, EventArgs e)
        {
            this.txtxda_chuoi1_1.Text = oDsTkNo.strAccounts;                
        }
        void oDsTk_Co_Closed(object sender, EventArgs e)
        {
            this.txtxda_chuoi2_1.Text = oDsTkCo.strAccounts;
        }
    }
}

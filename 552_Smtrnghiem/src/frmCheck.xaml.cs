/*
 * Runs one multiple-choice question at a time in a window that a caller reuses. The caller sets
 * the question's DataRowView as DataContext, which lays out the form and starts a clock. Answering
 * or skipping locks the checkboxes and marks the row as right, wrong or skipped. It then stamps
 * the row with times and the user, shows running totals for the whole table and uploads the row.
 * "Next" hides the window instead of closing it, and isketthuc tells the caller whether to stop.
 * Keyboard overrides let Return and the arrow keys drive the whole flow.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DalnoLio;
using LorlaNor;
using SysLib;

namespace Smtrnghiem
{
    /// <summary>
    /// Interaction logic for frmCheck.xaml
    /// </summary>
    public partial class frmCheck : FormList
    {
        /// <summary>
        /// Position of the current question, shown as stt/total and compared with the table's row
        /// count to detect the last question.
        /// </summary>
        public int stt;
        /// <summary>
        /// Start time of the current question: the clock, the row's start fields and the duration
        /// are all measured from it.
        /// </summary>
        public DateTime time = DateTime.Now;
        /// <summary>
        /// When true, the checkboxes are disabled on the next layout pass, so no question can be
        /// answered.
        /// </summary>
        public bool isstop = false;
        /// <summary>
        /// Read by the caller to stop the session: set by the last question, by Skip/Quit clicks,
        /// or by closing the window other than through the navigation buttons.
        /// </summary>
        public bool isketthuc = false;
        public bool isButton = false;
        /// <summary>
        /// True once the current question has been answered or skipped. The "next" action waits for
        /// it, and bntOK_1 is enabled from it on reload.
        /// </summary>
        public bool isKhoaChon = false;
        /// <summary>
        /// True until the first Return key-up, so that first Return sends focus to bntOK.
        /// </summary>
        private bool IsBegin = true;
        private bool IsCheckOk = false;
        /// <summary>
        /// Start of the whole session, used for the total-time line rather than the per-question
        /// time.
        /// </summary>
        public DateTime BeginCheckTime;
        DispatcherTimer timer;
        /// <summary>
        /// Holds the four result lines shown after answering: status, time, totals and total time.
        /// The caller must size it to at least four entries. Entries 2 and 3 are restored when the
        /// next question loads.
        /// </summary>
        public String[] Oldinfor;

        public frmCheck()
        {
            InitializeComponent();
        }

        #region ========Event

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is posted through the dispatcher so it is set after loading finishes.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                bntOK.Focus();
            }));
        }

        #region Timer

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Only the Hours, Minutes and Seconds parts are shown, so a span past a day shows just
            // its hour part.
            var span = DateTime.Now - time;
            tblstt_cau_hoi.Text = stt.ToString() + "/" + (int)StartUp.dsSmtrnghiem.Tables[0].Rows.Count
                   +", thời gian: " + span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00"); 
        }

        #endregion

        #region Keyboard

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Return inserts a line break in the note box. Modifiers must equal Alt exactly,
            // so Ctrl+Alt+Return does nothing.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox txt = sender as TextBox;
                // Replacing the selection with the newline and moving the caret past it leaves
                // nothing selected.
                txt.SelectedText = Environment.NewLine;
                txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                txt.SelectionLength = 0;
            }
        }

        #endregion

        private void FormList_Closed(object sender, EventArgs e)
        {
        }

        #endregion

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Marks the row with 3, a value the 0/1/2 totals elsewhere don't count, before closing
            // the window.
            isstop = true;
            DataRowView row = DataContext as DataRowView;
            row["ket_qua"] = 3;
            chkda1.IsChecked = false;
            chkda2.IsChecked = false;
            chkda3.IsChecked = false;
            chkda4.IsChecked = false;
            this.Close();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRowView row = DataContext as DataRowView;
            // If every checkbox is already disabled, the question was answered or the window is
            // stopped, so a repeat OK does nothing.
            if (!chkda1.IsEnabled && !chkda2.IsEnabled && !chkda3.IsEnabled && !chkda4.IsEnabled)
                return;
            // At least one non-empty option must be checked. Options with empty text are ignored
            // even if their checkbox is checked.
            if ((row["pa1"].ToString().Trim() == "" || (chkda1.IsChecked == false || chkda1.IsChecked == null))
                && (row["pa2"].ToString().Trim() == "" || (chkda2.IsChecked == false || chkda2.IsChecked == null))
                    && (row["pa3"].ToString().Trim() == "" || (chkda3.IsChecked == false || chkda3.IsChecked == null))
                        && (row["pa4"].ToString().Trim() == "" || (chkda4.IsChecked == false || chkda4.IsChecked == null)))
            {
                MessageBox.Show("Cần phải chọn đáp án!", @"Contoso Ledger", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            bool tf = true;
            // Locking the choices here allows the next-question action and prevents resubmission.
            isKhoaChon = true;
            chkda1.IsEnabled = false;
            chkda2.IsEnabled = false;
            chkda3.IsEnabled = false;
            chkda4.IsEnabled = false;
            
            // Correct only if, for every non-empty option, the row's da flag equals its tl flag;
            // the checks stop at the first mismatch. The checkboxes are not read here, and the
            // bool casts need both columns to be non-null for each non-empty option.
            if (row["pa1"].ToString().Trim() != "" && !(((bool)row["da1"])==((bool)row["tl1"])))
                tf = false;
            if (tf && row["pa2"].ToString().Trim() != "" && (!(((bool)row["da2"])==((bool)row["tl2"]))))
                tf = false;
            if (tf && row["pa3"].ToString().Trim() != "" && (!(((bool)row["da3"])==((bool)row["tl3"]))))
                tf = false;
            if (tf && row["pa4"].ToString().Trim() != "" && (!(((bool)row["da4"]) == ((bool)row["tl4"]))))
                tf = false;
            DateTime timenow = DateTime.Now;
            row["ket_qua"] = (tf == true ? 1 : 0);
            row["ngay1"] = time.ToShortDateString();
            row["gio1"] = String.Format("{0:HH:mm:ss}", time);
            row["ngay2"] = timenow.ToShortDateString();
            row["gio2"] = String.Format("{0:HH:mm:ss}", timenow);
            // Adds the duration to a fixed base date so it can be formatted; only minutes and
            // seconds are kept, so 1h05m30s is stored as "05:30".
            row["thoi_gian"] = String.Format("{0:mm:ss}", new DateTime(2020, 1, 1) + (timenow - time));
            row["ma_nsd"] = StartUp.M_User_name;
            // Totals count the rows coded 0, 1 or 2. Every row's ket_qua must parse as an integer,
            // and because the current row was just coded, ketqua is at least 1.
            int ketqua = StartUp.dsSmtrnghiem.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 0 || int.Parse(x["ket_qua"].ToString()) == 1 || int.Parse(x["ket_qua"].ToString()) == 2).Count();
            var dung2 = StartUp.dsSmtrnghiem.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 1);
            int dung = dung2.Count();
            var sai2 = StartUp.dsSmtrnghiem.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 0);
            int sai = sai2.Count();
            tblkqstatus.Text = "Kết quả: " + (tf == false ? "Sai" : "Đúng");
            tblthoi_gian.Text = "Thời gian thực hiện từ " +  String.Format("{0:HH:mm:ss}", time) + " đến " + String.Format("{0:HH:mm:ss}", timenow) +
                                      " = " + (timenow - time).Minutes.ToString() + " phút " + (timenow - time).Seconds.ToString()+" giây";
            // Integer percentages. With 7 answered, 3 right and 2 wrong: right 300/7=42, wrong
            // 200/7=28, skipped 100-42-28=30. With no skips, wrong takes the remainder, so 3 right
            // and 4 wrong gives 42 and 58, with 0 skipped.
            tbldgkq.Text = "- Tổng số câu: " + ketqua + ", Đúng: " + dung + " (" + (dung * 100 / ketqua) + ")%, Sai: " + sai + " (" + ((ketqua - dung - sai) == 0 ? 100 - dung * 100 / ketqua : sai * 100 / ketqua) + "%), Bỏ qua: " + (ketqua - dung - sai) + " (" + (100 - dung * 100 / ketqua - ((ketqua - dung - sai) == 0 ? 100 - dung * 100 / ketqua : sai * 100 / ketqua)) + "%)";
            tbldgtime.Text = "- Tổng thời gian: " + (timenow - BeginCheckTime).Hours + " giờ " + (timenow - BeginCheckTime).Minutes + " phút " + (timenow - BeginCheckTime).Seconds + " giây";
            // Saves the lines so the next question can show the running totals again.
            Oldinfor[0] = tblkqstatus.Text;
            Oldinfor[1] = tblthoi_gian.Text;
            Oldinfor[2] = tbldgkq.Text;
            Oldinfor[3] = tbldgtime.Text;
            // Freezes the clock at the answer time before the row is uploaded.
            timer.Stop();
            StartUp.UploadTable(@"ketqua", row);
        }

        /// <summary>
        /// Skip follows the same steps as OK but without validation. It clears every choice, codes
        /// the row 2 and fills in the same time, user and totals fields.
        /// </summary>
        private void bntBoqua_Click(object sender, RoutedEventArgs e)
        {
            if (!chkda1.IsEnabled && !chkda2.IsEnabled && !chkda3.IsEnabled && !chkda4.IsEnabled)
                return;
            DataRowView row = DataContext as DataRowView;
            isKhoaChon = true;
            chkda1.IsChecked = false;
            chkda2.IsChecked = false;
            chkda3.IsChecked = false;
            chkda3.IsChecked = false;
            chkda4.IsChecked = false;
            chkda1.IsEnabled = false;
            chkda2.IsEnabled = false;
            chkda3.IsEnabled = false;
            chkda4.IsEnabled = false;
            DateTime timenow = DateTime.Now;
            row["ket_qua"] = 2;
            row["ngay1"] = time.ToShortDateString();
            row["gio1"] = String.Format("{0:HH:mm:ss}", time);
            row["ngay2"] = timenow.ToShortDateString();
            row["gio2"] = String.Format("{0:HH:mm:ss}", timenow);
            row["thoi_gian"] = String.Format("{0:mm:ss}", new DateTime(2020, 1, 1) + (timenow - time));
            row["ma_nsd"] = StartUp.M_User_name;
            // Same totals as the OK path; the skipped row itself now counts in ketqua and in the
            // skipped share.
            int ketqua = StartUp.dsSmtrnghiem.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 0 || int.Parse(x["ket_qua"].ToString()) == 1|| int.Parse(x["ket_qua"].ToString()) == 2).Count();
            int dung = StartUp.dsSmtrnghiem.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 1).Count();
            int sai = StartUp.dsSmtrnghiem.Tables[0].AsEnumerable().Where(x => int.Parse(x["ket_qua"].ToString()) == 0).Count();
            tblkqstatus.Text = "Kết quả: Bỏ qua";
            tblthoi_gian.Text = "Thời gian thực hiện từ " + String.Format("{0:HH:mm:ss}", time) + " đến " + String.Format("{0:HH:mm:ss}", timenow) +
                        " = " + (timenow - time).Minutes.ToString() + " phút " + (timenow - time).Seconds.ToString() + " giây";
            // The same percentage formula as OK, so the two result screens stay consistent.
            tbldgkq.Text = "- Tổng số câu: " + ketqua + ", Đúng: " + dung + " (" + (dung * 100 / ketqua) + ")%, Sai: " + sai + " (" + ((ketqua - dung - sai) == 0 ? 100 - dung * 100 / ketqua : sai*100/ketqua) + "%), Bỏ qua: " + (ketqua - dung - sai) + " (" + (100 - dung*100/ketqua - ((ketqua - dung - sai)==0?100-dung*100/ketqua:sai*100/ketqua)) + "%)";
            tbldgtime.Text = "- Tổng thời gian: " + (timenow - BeginCheckTime).Hours + " giờ " + (timenow - BeginCheckTime).Minutes + " phút " + (timenow - BeginCheckTime).Seconds + " giây";
            Oldinfor[0] = tblkqstatus.Text;
            Oldinfor[1] = tblthoi_gian.Text;
            Oldinfor[2] = tbldgkq.Text;
            Oldinfor[3] = tbldgtime.Text;
            timer.Stop();
            StartUp.UploadTable(@"ketqua", row);
        }
        /// <summary>
        /// Moves to the next question by hiding the window, so the same instance can be reused with
        /// a new DataContext.
        /// </summary>
        private void ConfirmGridView_OnOk_1(object sender, RoutedEventArgs e)
        {
            //Nếu chưa lưu kết quả thì không chuyển đến câu hỏi tiếp  
            if (!isKhoaChon)
                return;
            // When the last row has been handled, it reports completion and sets the end flag
            // before hiding.
            if (stt == StartUp.dsSmtrnghiem.Tables[0].Rows.Count)
            {
                MessageBox.Show("Đã trả lời xong " + stt.ToString() + "/" + (int)StartUp.dsSmtrnghiem.Tables[0].Rows.Count + " câu hỏi", @"Contoso Ledger", MessageBoxButton.OK, MessageBoxImage.Information);
                isketthuc = true;
            }
            
            Hide();
        }

        private void ConfirmGridView_OnCancel_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Any close that didn't come through a navigation button (for example, the title-bar
        /// close) ends the session.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!isButton)
                isketthuc = true;
        }

        /// <summary>
        /// Records which button was released on, before click handlers run. Skip (bntBoqua_1) and
        /// Quit (bntQuayra) end the session, while Next (bntOK_1) continues it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if ((e.Source == bntQuayra || e.Source == bntOK_1) || e.Source == bntBoqua_1)
            {
                isButton = true;
                if (e.Source == bntBoqua_1 || e.Source == bntQuayra)
                    isketthuc = true;
                else
                    isketthuc = false;
            }
            else
                isButton = false;
            
            // An enabled OK with a checked box, or an enabled Skip, locks both buttons. Next is
            // enabled unless this is the last question.
            if ((e.Source == bntOK && (chkda1.IsChecked == true || chkda2.IsChecked == true || chkda3.IsChecked == true || chkda4.IsChecked == true)|| e.Source == bntBoqua) && (e.Source as Button).IsEnabled)
            {
                bntOK.IsEnabled = bntBoqua.IsEnabled = false;
                bntOK_1.IsEnabled = (stt == StartUp.dsSmtrnghiem.Tables[0].Rows.Count ? false : true);
            }
            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Resets the window and grid to their base sizes, because layout later grows rows by
        /// adding to their current heights. Without this reset, the heights would build up across
        /// questions.
        /// </summary>
        private void ReloadControl()
        {
            FormMain.Width = 800;
            FormMain.Height = 560;
            grdndung.RowDefinitions[0].Height = new GridLength(30);
            grdndung.RowDefinitions[1].Height = new GridLength(25);
            grdndung.RowDefinitions[2].Height = new GridLength(25);
            grdndung.RowDefinitions[3].Height = new GridLength(25);
            grdndung.RowDefinitions[4].Height = new GridLength(25);
            bntOK.IsEnabled = bntBoqua.IsEnabled = bntOK_1.IsEnabled = bntQuayra.IsEnabled = true;
        }

        /// <summary>
        /// Each new DataContext loads a question: it resets the layout, fills the header texts,
        /// starts a new 200 ms clock and queues the sizing pass.
        /// </summary>
        private void FormMain_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Thiết lập lại trước khi load
            ReloadControl();
            DataRowView rowcheck = DataContext as DataRowView;
            tblma_phan_he.Text = rowcheck["ma_phan_he"].ToString().Trim() + " - " + rowcheck["ten_phan_he"].ToString().Trim();
            tblma_menu.Text = rowcheck["ma_menu"].ToString().Trim() + " - " + rowcheck["ten_menu"].ToString().Trim();
            tblstt_cau_hoi.Text = stt.ToString() + "/" + (int)StartUp.dsSmtrnghiem.Tables[0].Rows.Count + ", thời gian: 00:00:00";
            // A fresh timer is created for each question; the previous one is stopped by the OK or
            // Skip paths.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(200);
            timer.Tick += Timer_Tick;
            timer.Start();
            tblma_cau_hoi.Text = rowcheck["ma_cau_hoi"].ToString().Trim();
            tblbac_cau_hoi.Text = rowcheck["ma_bac"].ToString().Trim() + " - " + rowcheck["ten_bac"].ToString().Trim();
            tblnd_cau_hoi.Text = rowcheck["ten_cau_hoi"].ToString().Trim();
            grdndung.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)240, (byte)240, (byte)240));
            // Runs at Background priority, after the new bindings have been applied, so the option
            // texts can be measured.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                double sum = 0;
                chkda1.IsEnabled = !isstop; chkda2.IsEnabled = !isstop; chkda3.IsEnabled = !isstop; chkda4.IsEnabled = !isstop;
                // The question is measured at 760 wide; any height above 20 is added to row 0 and
                // to the total growth.
                tblnd_cau_hoi.Measure(new System.Windows.Size(760, 510));
                if (tblnd_cau_hoi.DesiredSize.Height > 20)
                {
                    grdndung.RowDefinitions[0].Height = new GridLength(grdndung.RowDefinitions[0].Height.Value + tblnd_cau_hoi.DesiredSize.Height - 20);
                    sum += tblnd_cau_hoi.DesiredSize.Height - 20;
                }

                // Each option is measured at 590 wide, and any height above 15 grows its own row.
                // Row 1 is the first option and row 4 the last.
                txtpa1.Measure(new System.Windows.Size(590, 510));
                if (txtpa1.DesiredSize.Height > 15)
                {
                    grdndung.RowDefinitions[1].Height = new GridLength(grdndung.RowDefinitions[1].Height.Value + txtpa1.DesiredSize.Height - 15);
                    sum += txtpa1.DesiredSize.Height - 15;
                }
                txtpa2.Measure(new System.Windows.Size(590, 510));
                if (txtpa2.DesiredSize.Height > 15)
                {
                    grdndung.RowDefinitions[2].Height = new GridLength(grdndung.RowDefinitions[2].Height.Value + txtpa2.DesiredSize.Height - 15);
                    sum += txtpa2.DesiredSize.Height - 15;
                }
                txtpa3.Measure(new System.Windows.Size(590, 510));
                if (txtpa3.DesiredSize.Height > 15)
                {
                    grdndung.RowDefinitions[3].Height = new GridLength(grdndung.RowDefinitions[3].Height.Value + txtpa3.DesiredSize.Height - 15);
                    sum += txtpa3.DesiredSize.Height - 15;
                }
                txtpa4.Measure(new System.Windows.Size(590, 510));
                if (txtpa4.DesiredSize.Height > 15)
                {
                    grdndung.RowDefinitions[4].Height = new GridLength(grdndung.RowDefinitions[4].Height.Value + txtpa4.DesiredSize.Height - 15);
                    sum += txtpa4.DesiredSize.Height - 15;
                }
                // The window grows by the total extra height, so the base size set in
                // ReloadControl plus the growth fits the content.
                this.Height += sum;
                // A local counter that hides the field; it numbers only the visible options, so if
                // pa2 is empty, pa3 is labelled "Pa 2".
                int stt = 0;
                if (rowcheck["pa1"].ToString().Trim() == "")
                {
                    // An option with empty text is collapsed and its row set to zero height, which
                    // undoes any growth added above.
                    grdndung.RowDefinitions[1].Height = new GridLength(0);
                    grdpa1.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tblpa1.Text = "Pa " + ++stt;
                    grdpa1.Visibility = Visibility.Visible;
                }
                if (rowcheck["pa2"].ToString().Trim() == "")
                {
                    grdndung.RowDefinitions[2].Height = new GridLength(0);
                    grdpa2.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tblpa2.Text = "Pa " + ++stt;
                    grdpa2.Visibility = Visibility.Visible;
                }
                if (rowcheck["pa3"].ToString().Trim() == "")
                {
                    grdndung.RowDefinitions[3].Height = new GridLength(0);
                    grdpa3.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tblpa3.Text = "Pa " + ++stt;
                    grdpa3.Visibility = Visibility.Visible;
                }
                if (rowcheck["pa4"].ToString().Trim() == "")
                { 
                    grdndung.RowDefinitions[4].Height = new GridLength(0);
                    grdpa4.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tblpa4.Text = "Pa " + ++stt;
                    grdpa4.Visibility = Visibility.Visible;
                }
                // Next is enabled only if this question has already been locked. The status lines
                // are cleared, and the running totals come from the last result.
                bntOK_1.IsEnabled = isKhoaChon;
                tblkqstatus.Text = "Kết quả: ";
                tblthoi_gian.Text = "Thời gian thực hiện:  ";
                tbldgkq.Text = Oldinfor[2];
                tbldgtime.Text = Oldinfor[3];
            }));
        }

        /// <summary>
        /// Return acts as the key for whichever control has focus: OK, Skip, Next, or a checkbox it
        /// toggles. Arrow keys are marked handled here so the controls don't act on them; focus
        /// moves on key-up instead.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            DataRowView row = StartUp.dsSmtrnghiem.Tables[0].DefaultView[0];
            if (e.Key == Key.Return)
            {
                // Same locking rule as the mouse handler, then it calls the matching click method
                // directly.
                if ((e.Source == bntOK && (chkda1.IsChecked == true || chkda2.IsChecked == true || chkda3.IsChecked == true || chkda4.IsChecked == true) || e.Source == bntBoqua) && (e.Source as Button).IsEnabled)
                {
                bntOK.IsEnabled = bntBoqua.IsEnabled = false;
                bntOK_1.IsEnabled = (stt == StartUp.dsSmtrnghiem.Tables[0].Rows.Count ? false : true);
                    if (e.Source == bntOK)
                        ConfirmGridView_OnOk(e.Source, null);
                    else if (e.Source == bntBoqua)
                        bntBoqua_Click(e.Source, null);
                }
                // Return on Next works only after the question is locked. IsCheckOk then makes the
                // key-up send focus back to OK for the next question.
                if (isKhoaChon == true && e.Source == bntOK_1)
                {
                    ConfirmGridView_OnOk_1(bntOK_1, null);
                    IsCheckOk = true;
                }
                // Before locking, Return toggles the focused checkbox.
                if (isKhoaChon == false && (e.Source == chkda1 || e.Source == chkda2 || e.Source == chkda3 || e.Source == chkda4))
                {
                    (e.Source as CheckBox).IsChecked = !((e.Source as CheckBox).IsChecked);
                }
            }
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
            }
            
        }
        /// <summary>
        /// Arrow key-ups move focus to the control predicted in that direction, which works with
        /// the key-down suppression above.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            DataRowView row = StartUp.dsSmtrnghiem.Tables[0].DefaultView[0];

            switch (e.Key)
            {
                case Key.Up:
                    ((e.Source as UIElement)?.PredictFocus(FocusNavigationDirection.Up) as UIElement)?.Focus();
                    e.Handled = true;
                    break;
                case Key.Down:
                    ((e.Source as UIElement)?.PredictFocus(FocusNavigationDirection.Down) as UIElement)?.Focus();
                    break;
                case Key.Left:
                    ((e.Source as UIElement)?.PredictFocus(FocusNavigationDirection.Left) as UIElement)?.Focus();
                    break;
                case Key.Right:
                    ((e.Source as UIElement)?.PredictFocus(FocusNavigationDirection.Right) as UIElement)?.Focus();
                    break;
                default: break;
            }                
            if (e.Key == Key.Return)
            {
                // After locking, focus goes to Next, or to Quit if Next is disabled (last
                // question).
                if (isKhoaChon==true)
                {
                    if (bntOK_1.IsEnabled == true)
                        bntOK_1.Focus();
                    else if (bntQuayra.IsEnabled == true)
                        bntQuayra.Focus();
                }
                // After the first Return, or after Return on Next, focus returns to OK. The two
                // nested dispatcher posts delay this until work already queued has run.
                if (IsCheckOk == true || IsBegin == true)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            bntOK.Focus();

                        }));
                    }));
                    IsCheckOk = false;
                    IsBegin = false;
                }
            }
        }
    }
}

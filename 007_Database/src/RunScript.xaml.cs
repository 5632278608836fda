/*
 * A WPF window lets the user pick one or more .sql files and run them against a database chosen by
 * name in a combo box, which is filled from FrmMain.List_database. Picking files stores their
 * paths in the static list_path and clears the log panel. Running queues one background dispatcher
 * call per file, then a last call that writes a completion line. Each file is split into batches
 * at GO lines, and each batch is executed in turn. The static flag records that a run was queued,
 * so the next run asks for confirmation first.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Database {
    /// <summary>
    /// Interaction logic for RunScript.xaml
    /// </summary>
    public partial class RunScript : Window {
        public RunScript() {
            InitializeComponent();
        }
        /// <summary>
        /// Static, so the selection is shared by every instance of this window.
        /// </summary>
        public static string[] list_path;
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            cbbListData.Items.Clear();
            foreach (C_Data c in FrmMain.List_database) {
                cbbListData.Items.Add(c.Ten);
            }
        }
        public static bool flag = false;
        private void btchonfile_Click(object sender, RoutedEventArgs e) {
            // Resets state before the dialog opens, so cancelling leaves nothing to run and the
            // next run is not treated as a repeat.
            flag = false;
            txtFileScript.Text = "";
            list_path = null;
            list.Children.Clear();
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "File restore (.sql)|*.sql";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string temp = "";
                list_path = openFileDialog.FileNames;
                for (int i = 0; i < list_path.Length; i++)
                    temp += list_path[i] + "\n";
                txtFileScript.Text = temp;
            }
            else
                txtFileScript.Text = "";
        }
        private void btRunScript_Click(object sender, RoutedEventArgs e) {
            if (list_path == null || String.IsNullOrEmpty(txtFileScript.Text.Trim()))
                return;
            if (flag) {
                if (MessageBox.Show("Bạn muốn chạy lại script?\nChọn <<Yes>> chạy lại\nChọn <<No>> không chạy lại", "Thong bao", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }
            // The dispatcher handles calls of equal priority in the order they were queued. Files
            // therefore run one after another in the order selected, and the completion block
            // queued below appears after all of them.
            for (int i = 0; i < list_path.Length; i++) {
                Dispatcher.BeginInvoke(new Action<String>(RunFile), System.Windows.Threading.DispatcherPriority.Background, list_path[i]);
            }
            Dispatcher.BeginInvoke(new Action(() => {
                // The empty TextBlocks before and after the bold line act as spacer lines in the
                // log.
                TextBlock textBlock = new TextBlock();
                list.Children.Add(textBlock);
                textBlock = new TextBlock();
                textBlock.FontWeight = FontWeights.Bold;
                textBlock.Text = "Cập nhật hoàn tất";
                list.Children.Add(textBlock);
                textBlock = new TextBlock();
                list.Children.Add(textBlock);
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Set as soon as the work is queued, not when it finishes.
            flag = true;
        }
        void RunFile(String fileName) {
            TextBlock tbShow = new TextBlock();
            tbShow.TextWrapping = TextWrapping.Wrap;
            tbShow.Text = string.Format("Thực hiện {0} ... ", fileName);
            list.Children.Add(tbShow);
            try {
                String script = File.ReadAllText(fileName);
                // Splits where GO follows a CRLF or a bare LF line break.
                string[] arr = System.Text.RegularExpressions.Regex.Split(script, "\r?\nGO");
                // For example, "A\r\nGO\r\nB" splits into "A" and "\r\nB", and the GO text itself
                // is dropped. Blank pieces are skipped.
                foreach (var s in arr) {
                    if (String.IsNullOrWhiteSpace(s))
                        continue;
                    // The connection is opened for each batch using the selected database name. If
                    // it fails, the exception skips the file's remaining batches, but later files
                    // are still run.
                    if (C_Data.openConnection(cbbListData.Text)) {
                        // CommandTimeout is in seconds, so 6000 allows 100 minutes per batch.
                        var cmd = new System.Data.SqlClient.SqlCommand(s, C_Data.sqlConnection) { CommandTimeout = 6000 };
                        cmd.ExecuteNonQuery();
                    }
                    else
                        throw new InvalidOperationException("Không mở được kết nối tới " + cbbListData.Text);
                }
                tbShow.Text = string.Format("Thực hiện {0} ... thành công", fileName);
            }
            catch (Exception ex) {
                // The red marker is appended to the file's existing line, and the exception
                // message goes on its own italic line below it.
                tbShow.Inlines.Add(new TextBlock { Text = "xảy ra lỗi", Foreground = System.Windows.Media.Brushes.Red });
                TextBlock tb = new TextBlock();
                tb.FontStyle = System.Windows.FontStyles.Italic;
                tb.Text = ex.Message;
                list.Children.Add(tb);
            }
        }
    }
}

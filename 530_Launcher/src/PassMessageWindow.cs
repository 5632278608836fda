/*
 * Shows a closable message window that applies locale and theme when built, then switches from the
 * primary text to the fallback text depending on a startup lookup. A path given through
 * SetFilePath is passed, along with a location picked in a save dialog, when the file link is
 * clicked. The help link opens whatever address is attached to the clicked hyperlink.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JalroTra;

namespace Launcher {
    public partial class PassMessageWindow : Form {
        /// <summary>
        /// This stays the empty string until SetFilePath runs, so callers set it before the file
        /// link is used.
        /// </summary>
        private string filePath = "";

        public PassMessageWindow() {
            InitializeComponent();
            LocaleApplier.Invoke(this);
            ThemeApplier.Invoke(this, InstanceHolder122.Invoke(DefaultHolder013.Invoke()));
            // When this call returns true, the fallback message replaces the primary one and the
            // close button takes resource 1271's text.
            bool c = !InstanceHolder109.Invoke(JalroTra.StartupBase.M_LAN, "fn_Startup_Message");
            if (!c) {
                PrimaryTextBlock.Visibility = Visibility.Collapsed;
                FallbackTextBlock.Visibility = Visibility.Visible;
                SingletonHolder0162.Invoke(CloseButton, StringResources.Get(1271));
            }
            c = !SingletonHolder128.Invoke(this);
            if (c) new JalroTra.StandardFormTheme();
        }

        internal void SetFilePath(string path) {
            filePath = path;
        }

        private void btn_Click(object sender, RoutedEventArgs e) {
            var btn = sender as Button;
            Close();
        }

        private void lnkHDSD_Click(object sender, RoutedEventArgs e) {
            var l = sender as Hyperlink;
            string url = (string) SharedInstanceHolder50.Invoke(l);
            // A null or empty address makes the click do nothing rather than start a process.
            bool c = string.IsNullOrEmpty(url);
            if (!c) System.Diagnostics.Process.Start(url);
        }

        private void lnkFile_Click(object sender, RoutedEventArgs e) {
            DatabaseSetup.SaveProtectedValue(filePath, DatabaseSetup.BrowseSaveFile());
        }

        private void FrmPassMsg_Loaded(object sender, RoutedEventArgs e) {
            CloseButton.Focus();
        }
    }
}

/*
 * Message window shown either after a successful change or with a permission notice. It keeps the
 * text handed in by SetPassContent and, when the file link is clicked, writes that text encoded to
 * a .info file the user picks. A second link opens the path held in its Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using JalroTra;
using System.Diagnostics;
using Microsoft.Win32;

namespace SmChangeSqlPass
{
    public partial class FrmMsg : Form
    {
        /// <summary>
        /// Filled by Startup before the window opens; lnkFile_Click saves it.
        /// </summary>
        private string passcontent = "";
        public FrmMsg()
        {
            this.InitializeComponent();
            this.Title = Sys.Var.M_FAST_VER;
            // For languages other than "V", the Vietnamese text block is hidden, the English one
            // is shown and the button is relabelled.
            if (StartupBase.M_LAN != "V")
            {
                txtMsgVie.Visibility = Visibility.Collapsed;
                txtMsgEng.Visibility = Visibility.Visible;
                btnClose.Content = "Close";
            }
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            var frm = new StandardFormTheme();
        }

        internal void SetPassContent(string str)
        {
            passcontent = str;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void lnkHDSD_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            var path = (string)link.Tag;
            if (string.IsNullOrEmpty(path))
                return;

            Process.Start(path);
        }

        private void lnkFile_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new SaveFileDialog();
            ofd.DefaultExt = ".info";
            ofd.Filter = "Information file (*.info)|*.info|All(*.*)|*";
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if ((bool)ofd.ShowDialog())
            {
                // Save XOR-encodes the content and then Base64-encodes it. Its failures are
                // swallowed, so the user sees no error if the write fails.
                SysSql.Save(passcontent, ofd.FileName);
            }


        }



        private void FrmPassMsg_Loaded(object sender, RoutedEventArgs e)
        {
            btnClose.Focus();
        }



    }
}

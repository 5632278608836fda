/*
 * A dialog that collects one value, the txtGop_ht text, and hands it back through Items once the
 * user confirms. Focus goes to that box after load, and a blank masked box is refilled from its
 * mask.
 */
using System;
using System.Windows;
using DalnoLio;
using SmReport4;

namespace SOImexInv.Imex
{
    public partial class FrmHD1 : FormFilter
    {
        public FrmHD1()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority queues the focus call behind the pending load and render work,
            // so the box is on screen when it takes focus.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtGop_ht.Focus();
            }),
            System.Windows.Threading.DispatcherPriority.Background);

        }


        #region Xử lý sự kiện

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox obj = sender as MaskedTextBox;
            if (obj.Text.Trim() == "")
                obj.Text = obj.InputMask.Trim().Split(',')[0];
        }
        #endregion

        public System.Collections.Generic.Dictionary<string, string> Items
        {
            get
            {
                System.Collections.Generic.Dictionary<string, string> items =
                    new System.Collections.Generic.Dictionary<string, string>();
                items.Add("Gop_ht", txtGop_ht.Text);
                return items;
            }
        }



    }
}

/*
 * Collects two whole numbers, a source and a target, each from 1 to 12 and not equal, and
 * publishes them through the static fields tuKy and sangKy together with the static flag. The OK
 * handler runs Check_value and hides sumFrm only when every check passes. Each failed check shows
 * its own numbered message and moves focus back to the box at fault. The two TextChanged handlers
 * undo edits that leave non-numeric text and select text outside 1..12 so the user can type over
 * it.
 */
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace COSXLT.COHSQD
{
    /// <summary>
    /// Interaction logic for KetSyvario.xaml
    /// </summary>
    public partial class KetSyvario : JalroTra.Form
    {
        /// <summary>
        /// Static, so its value stays after the window is hidden: Check_value sets it true only
        /// when every check passes, and any key press in the form resets it to false.
        /// </summary>
        public static bool flag = false;
        /// <summary>
        /// Written only by the success branch of Check_value, so entering 3 and 7 leaves tuKy = 3
        /// and sangKy = 7; they are read from the class, not from an instance.
        /// </summary>
        public static int tuKy, sangKy;
        /// <summary>
        /// Registered as a dependency property so XAML bindings can reach the shared system object;
        /// the constructor fills it from StartupBase.SysObj.
        /// </summary>
        public static readonly DependencyProperty sysObjProperty = DependencyProperty.Register("sysObj", typeof(SysLib.SysObject), typeof(KetSyvario), new UIPropertyMetadata(null));
        public SysLib.SysObject sysObj { get { return (SysLib.SysObject)this.GetValue(sysObjProperty); } set { this.SetValue(sysObjProperty, value); } }
        public KetSyvario()
        {
            InitializeComponent();
            sysObj = JalroTra.StartupBase.SysObj;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Check_value())
            {
                this.sumFrm.Hide();
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: source empty, source outside
        /// 1..12, target empty, target outside 1..12, then source equal to target. Non-numeric text
        /// leaves TryParse at 0, which the range check rejects.
        /// </summary>
        private bool Check_value()
        {
            flag = true;
            // This local hides the static field of the same name, so the static fields change only
            // in the final branch, where they are named through the class.
            int tuKy = 0;
            if (string.IsNullOrEmpty(txtKy.Text.Trim()))
            {
                flag = false;
                JalroTra.ExMessageBox.Show(2905, JalroTra.StartupBase.SysObj, "Kỳ không hợp lệ!");
                txtKy.Focus();
                return flag;
            }
            else
            {
                int.TryParse(txtKy.Text.Trim(), out tuKy);
                if (tuKy > 12 || tuKy < 1)
                {
                    flag = false;
                    JalroTra.ExMessageBox.Show(2910, JalroTra.StartupBase.SysObj, "Kỳ không hợp lệ!");
                    txtKy.Focus();
                    return flag;
                }
                int sangKy = 0;
                if (string.IsNullOrEmpty(txtSangKy.Text.Trim()))
                {
                    flag = false;
                    JalroTra.ExMessageBox.Show(2915, JalroTra.StartupBase.SysObj, "Kỳ không hợp lệ!");
                    txtSangKy.Focus();
                    return flag;
                }
                else
                {
                    int.TryParse(txtSangKy.Text.Trim(), out sangKy);
                    if (sangKy > 12 || sangKy < 1)
                    {
                        flag = false;
                        JalroTra.ExMessageBox.Show(2920, JalroTra.StartupBase.SysObj, "Kỳ không hợp lệ!");
                        txtSangKy.Focus();
                        return flag;
                    }
                    else if (tuKy == sangKy)
                    {
                        flag = false;
                        JalroTra.ExMessageBox.Show(2925, JalroTra.StartupBase.SysObj, "Từ kỳ sang kỳ bằng nhau, không chuyển được!");
                        txtSangKy.Focus();
                        return flag;
                    }
                    else
                    {
                        // Reached only when both values are in range and differ, for example 12
                        // and 1.
                        KetSyvario.tuKy = tuKy;
                        KetSyvario.sangKy = sangKy;
                        return flag;
                    }
                }
            }

        }
        
        private void sumFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Clears the result on every key, not only on Escape.
            flag = false;
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        private void sumFrm_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            txtKy.Focus();
        }

        private void txtSangKy_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            var intValue = -1;
            if (!Int32.TryParse(textBox.Text, out intValue))
            {
                // Undoes the first change by cutting out what it added: typing 'a' after '5' gives
                // "5a" with offset 1 and length 1, which leaves "5". Assigning Text raises this
                // handler again for the restored text. A deletion adds nothing, so it removes
                // nothing and clearing the box stays possible.
                var change = e.Changes.ElementAt(0);
                var addedLength = change.AddedLength;
                var offset = change.Offset;
                textBox.Text = textBox.Text.Remove(offset, addedLength);
            }
            // A failed parse leaves intValue at 0, so empty or rejected text is selected as well.
            if (intValue > 12 || intValue < 1)
                textBox.SelectAll();
        }

        private void txtKy_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            var intValue = -1;
            if (!Int32.TryParse(textBox.Text, out intValue))
            {
                var change = e.Changes.ElementAt(0);
                var addedLength = change.AddedLength;
                var offset = change.Offset;
                textBox.Text = textBox.Text.Remove(offset, addedLength);
            }
            // Follows the same rule as txtSangKy_TextChanged, including selection of empty text.
            if (intValue > 12 || intValue < 1)
                textBox.SelectAll();
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrEmpty(txtKy.Text.Trim()))
             txtKy.SelectAll(); 
        }

        private void txtSangKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtSangKy.Text.Trim()))
             txtSangKy.SelectAll(); 
        }

        private void sumFrm_Closed(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

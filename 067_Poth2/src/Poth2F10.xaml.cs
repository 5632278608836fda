/*
 * Filter dialog whose group fields cascade: setting one group to 0 also zeroes the groups after
 * it. The two multi-value converters let bindings derive, from group values, which group numbers
 * are still free and whether a control stays enabled. The load handler copies the numeric format
 * from StartUp.sIp_tien onto both txtTien boxes and defers the initial focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System;
using LorlaNor;
using JalroTra;
using System.Windows.Data;
using SmReport;

namespace Poth2
{
    /// <summary>
    /// Interaction logic for Poth2F10.xaml
    /// </summary>
    public partial class Poth2F10 : FormFilter
    {
        public Poth2F10()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);

        }
        #region "Control event"
        private void Poth2F10_Loaded(object sender, RoutedEventArgs e)
        {
            txtTien1.Format = txtTien2.Format = StartUp.sIp_tien;
           // Queued at Background priority so the focus request runs after loading and layout have
           // finished, when the box can actually take focus.
           this.Dispatcher.BeginInvoke(DispatcherPriority.Background,new Action(() =>
            {
                txtGrp1.Focus();
            }));
        }
        /// <summary>
        /// Shared GotFocus handler; it assumes the sender is a NumericTextBox and selects its whole
        /// content so typing replaces it.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as NumericTextBox;
            txt.SelectAll();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// A 0 in group 2 forces group 3 to 0 too, so no later level stays set while an earlier one
        /// is cleared.
        /// </summary>
        private void txtGrp2_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtGrp2.Value.ToString() == "0")
            {
                txtGrp3.Value = "0";
            }
        }

        /// <summary>
        /// A 0 in group 1 clears both later levels in one step.
        /// </summary>
        private void txtGrp1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtGrp1.Value.ToString() == "0")
            {
                txtGrp2.Value = "0";
                txtGrp3.Value = "0";
            }
        }
        #endregion


    }

    #region "Data binding"

    /// <summary>
    /// Builds the choices for a group field from the two other group values: "0" followed by the
    /// numbers 1 to 3 that neither of them uses, e.g. "1" and "2" give "0,3", and "2" and "2" give
    /// "0,1,3".
    /// </summary>
    public class GroupValidConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string[] arrGroup;
            string value = "";
            arrGroup = new string[] { "1", "2", "3" };

            // When either input is unset or null, nothing is excluded and only "0" is returned.
            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[0] != null && values[1] != null)
            {

                IEnumerable<string> readOnlyGroup = arrGroup.Except(new[] { values[0].ToString(), values[1].ToString() });
                foreach (var text in readOnlyGroup)
                {
                    value = value + "," + text;
                }
            }
            value = "0" + value;
            return value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Yields false as soon as any bound value reads "0"; null or unset values are skipped, so
    /// all-null or empty input gives true.
    /// </summary>
    public class GroupEnableConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool bRes = true;

            foreach (object value in values)
            {
                if (value != null && value != DependencyProperty.UnsetValue)
                {
                    if (value.ToString() == "0")
                        bRes = false;
                }
            }
            return bRes;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion
}

/*
 * Collects two amounts, Tien and Tien_nt, in a filter dialog, storing each as an object-typed
 * dependency property that starts at decimal zero. On load it focuses the first amount box.
 * Numeric boxes select their text on focus while editing and are reset to zero when left empty. OK
 * ends the dialog with a true result.
 */
#region Directives
using System;
using System.Data;
using System.Windows;
using System.Windows.Markup;

using SmReport;
using JalroTra;
#endregion

namespace Glctpb
{
    /// <summary>
    /// Interaction logic for GlctpbF3.xaml
    /// </summary>
    public partial class GlctpbF3 : FormFilter 
    {
        public GlctpbF3()
        {
            InitializeComponent();
        }

        private void GlctpbF3_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable Data = StartupBase.SysObj.DmdvcsInfo;
            txtTien.Focus();
        }        
        
        #region Function
        /// <summary>
        /// Null and DBNull map to 0; any other value is unboxed straight to int, so a boxed decimal
        /// or double throws InvalidCastException.
        /// </summary>
        public static int ToInt(Object value)
        {
            if (value == null || value is DBNull)
                return 0;
            else
                return (int)value;
        }
        #endregion

        #region Event DataIndex
        
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            JalroTra.NumericTextBox txtTemp = sender as JalroTra.NumericTextBox;
            // Selecting only in edit mode lets typing replace the whole number.
            if (txtTemp.IsInEditMode)
                txtTemp.SelectAll();
        }

        private void txtLostFocus(object sender, RoutedEventArgs e)
        {
            JalroTra.NumericTextBox txtTemp = sender as JalroTra.NumericTextBox;
            // Leaving a box empty stores a double zero.
            if (txtTemp.Value == null || txtTemp.Value is DBNull)
                txtTemp.Value = 0d;
        }
        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A caller can test this true result to apply the entered amounts.
            this.DialogResult = true;
        }

        public object Tien
        {
            get { return (object)GetValue(TienProperty); }
            set { SetValue(TienProperty, value); }
        }
        /// <summary>
        /// The default is a boxed decimal zero (0m), so an untouched dialog reports 0 rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty TienProperty =
            DependencyProperty.Register("Tien", typeof(object), typeof(GlctpbF3), new UIPropertyMetadata(0m));

        public object Tien_nt
        {
            get { return (object)GetValue(Tien_ntProperty); }
            set { SetValue(Tien_ntProperty, value); }
        }
        public static readonly DependencyProperty Tien_ntProperty =
           DependencyProperty.Register("Tien_nt", typeof(object), typeof(GlctpbF3), new UIPropertyMetadata(0m));
    }
}

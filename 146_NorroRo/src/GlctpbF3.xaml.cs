/*
 * Dialog for entering a single amount. It exposes the Tien dependency property and focuses the
 * amount box on load. It keeps numeric boxes from being left empty and closes with a true
 * DialogResult when confirmed.
 */
using System;
using System.Windows;


using JalroTra;

using SmReport;


namespace NorroRo
{
    public partial class GlctpbF3 : FormFilter
    {
        public GlctpbF3()
            : base()
        {
            
            InitializeComponent();

        }
        public static readonly DependencyProperty TienProperty;
        public object Tien
        {
            get { return (object)GetValue(TienProperty); }
            set { SetValue(TienProperty, value); }
        }
        static GlctpbF3()
        {
            // The default is a boxed decimal zero, so an unset Tien reads as 0m rather than null.
            TienProperty = DependencyProperty.Register("Tien", typeof(object), typeof(GlctpbF3), new UIPropertyMetadata(new decimal(0)));
            
        }

        #region Events

        private void GlctpbF3_Loaded(object sender, RoutedEventArgs e)
        {
      
            var s = StartupBase.SysObj.DmdvcsInfo;

            txtTien.Focus();
        }
        #endregion Events

        #region Functions
        public static int ToInt(object value)
        {
            // Null and DBNull both map to 0. Any other value must be a boxed int, because the
            // unboxing cast throws for other types such as a boxed decimal.
            if ((value == null) || (value is DBNull))
                return 0;
            else
                return (int)value;
        }
        
        #endregion Functions

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // The text is selected only while the box is in edit mode, so focusing a box outside
            // edit mode leaves its selection alone.
            if (txt.IsInEditMode)
                txt.SelectAll();
           
        }

        private void txtLostFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            if (txt.Value == null || (txt.Value is System.DBNull))
                txt.Value = 0.0;
        }

      
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }


    }
}

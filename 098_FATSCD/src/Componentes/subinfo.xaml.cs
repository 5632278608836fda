/*
 * Backs a detail panel whose only code selects numeric text on focus and exposes the KbtsEditMode
 * resource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Sys = JalroTra.Sys;
using LorlaNor;

namespace FATSCD.Componentes
{
    /// <summary>
    /// Interaction logic for subinfo.xaml
    /// </summary>
    public partial class SubInfo : GridLayout, IComAction
    {
        /// <summary>
        /// Looked up in the constructor, after InitializeComponent has loaded the control's
        /// resources.
        /// </summary>
        public CodeValueBindingObject KbtsEditMode;
        public SubInfo()
        {
            InitializeComponent();
            KbtsEditMode = (CodeValueBindingObject)this.FindResource("KbtsEditMode");
        }

        #region IComAction Members

        public void DoAction(string action)
        {
        }

        private void num_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets typed input replace the whole value.
            JalroTra.NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        #endregion
    }
}

/*
 * Code-behind for a modal amount-entry dialog whose layout depends on the selection in
 * StartUp.loc.cbmau_bc. When index 1 is selected, two grid rows collapse and only the _nt boxes
 * can be edited. ShowDialog returns bResult, which only the OK handler sets, so any other way of
 * closing returns false.
 */
#region Using

using System.Windows;
using static JalroTra.Sys;
using Infragistics.Windows.Editors;
using JalroTra;

#endregion Using

namespace Glthuetk2TT80
{
    public partial class Glthuetk2nAF3
    {
        #region Fields

        internal bool bResult;

        #endregion Fields

        #region Constructors

        public Glthuetk2nAF3()
        {
        	InitializeComponent();
        	if (StartUp.loc.cbmau_bc.SelectedIndex != 1) return;
        	// Rows two and four get zero height, so they are hidden.
        	grdMain.RowHeights = "25,0,25,0,25";
        	txtThue.IsReadOnly = true;
        	txtThue.IsTabStop = false;
        	txtDs.IsReadOnly = true;
        	txtDs.IsTabStop = false;
        	txtThue_nt.IsReadOnly = false;
        	txtThue_nt.IsTabStop = true;
        	txtDs_nt.IsReadOnly = false;
        	txtDs_nt.IsTabStop = true;
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Hides the base ShowDialog so callers get bResult instead of a nullable result.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            Close();
        }

        #endregion Methods

        private void FrmGlthuetk2nAF3_Loaded(object sender, RoutedEventArgs e)
        {
			txtDs_nt.Format = txtThue_nt.Format = Option.M_IP_TIEN_NT;
			txtDs.Format = txtThue.Format = Option.M_IP_TIEN;
        	// Focus goes to the first editable box for the active layout.
        	if (StartUp.loc.cbmau_bc.SelectedIndex == 1) txtDs_nt.Focus();
        	else txtDs.Focus();
        }

        /// <summary>
        /// Selecting all the text on focus lets typing replace the whole value.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}

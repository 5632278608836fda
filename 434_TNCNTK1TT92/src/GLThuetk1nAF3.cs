/*
 * A modal filter dialog that reports whether the user confirmed it. The OK handler sets a flag and
 * closes the window, and ShowDialog returns that flag once the base modal loop ends. On load it
 * sets the icon, applies two numeric formats from StartUp to the four amount boxes, and focuses
 * txtDs.
 */
#region Namespace

using System.Data;
using System.Data.OleDb;

using DataTable = System.Data.DataTable;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
#endregion

namespace TNCNTK1_TT92
{
    public partial class Glthuetk1nAF3 : SmReport.FormFilter
    {
        #region Field
        /// <summary>
        /// Stays false unless OK is pressed, so closing the window any other way makes ShowDialog
        /// return false.
        /// </summary>
        bool bResult = false;
        #endregion

        #region Constructor, Destructor
        public Glthuetk1nAF3()
        {
            InitializeComponent();
        }
        #endregion

        #region Misc Methods
        public bool ShowDialog()
        {
            // Blocks until Close runs; the result of the base call is ignored in favour of the
            // flag.
            base.ShowDialog();
            return bResult;
        }
        #endregion

        #region Event

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            Close();
        }

        private void FrmGlthuetk1nAF3_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtDs_nt.Format = txtThue_nt.Format = StartUp.Ip_tien_nt;
            txtDs.Format = txtThue.Format = StartUp.Ip_tien;
            txtDs.Focus();
        }

        /// <summary>
        /// Selecting all text on focus means typing replaces the whole value instead of inserting
        /// into it.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
        #endregion


    }

}

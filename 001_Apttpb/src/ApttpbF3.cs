/*
 * Dialog for entering an amount to pay against a remaining balance. The Data setter keeps the
 * DataF3 object and fills two numeric boxes from it. When no amount was entered before, the amount
 * box defaults to the smaller of Tien and Tien_con_pt0. The setter also picks a display format by
 * comparing Ma_nt with StartUp.M_Ma_nt0. The Data getter copies the box values back into the same
 * object. OK closes the dialog only if the entered amount does not exceed Tien. Data must be set
 * before the getter or OK runs, because both read the stored object.
 */
#region Using

using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows.Threading;

using JalroTra;

#endregion

namespace Apttpb
{
    /// <summary>
    /// Interaction logic for ApttpbF3.xaml
    /// </summary>
    public partial class ApttpbF3 : Form
    {
        #region Constructor

        public ApttpbF3()
        {
            InitializeComponent();
            // The amount box gets focus when the dialog opens.
            txtTien_tt.Focus() ;
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Both currency properties are registered with an empty-string default.
        /// </summary>
        public static readonly DependencyProperty Ma_nt_hdProperty = DependencyProperty.Register("Ma_nt_hd",
            typeof(String),
            typeof(ApttpbF3),
            new UIPropertyMetadata(""));
        public string Ma_nt_hd
        {
            get { return (string)GetValue(Ma_nt_hdProperty); }
            set { SetValue(Ma_nt_hdProperty, value); }
        }
        public static readonly DependencyProperty Ma_nt_ptProperty = DependencyProperty.Register("Ma_nt_pt",
            typeof(String),
            typeof(ApttpbF3),
            new UIPropertyMetadata(""));
        public string Ma_nt_pt
        {
            get { return (string)GetValue(Ma_nt_ptProperty); }
            set { SetValue(Ma_nt_ptProperty, value); }
        }

        #endregion

        #region Implement Methods

        /// <summary>
        /// Holds the object passed to the Data setter; the getter returns this same instance after
        /// updating it.
        /// </summary>
        private DataF3 data;
        #endregion
      
        internal DataF3 Data
        {
            get
            {
                // Each read writes the current box values into the stored object before returning
                // it.
                data.Tien_con_pt = txtTien_con_pt.nValue;
                data.Tien_dt = txtTien_tt.nValue;
                return data;
            }
            set
            {
                data = value;
                // A null value is stored as is, and the boxes keep their previous values.
                if (value == null) return;
                txtTien_con_pt.Value = value.Tien_con_pt0;
                txtTien_tt.Value = value.Tien_dt;
                if (value.Tien_dt == 0)
                {
                    // Example: Tien 500 and Tien_con_pt0 800 give 500; Tien 900 gives 800.
                    if (value.Tien < value.Tien_con_pt0) txtTien_tt.Value = value.Tien;
                    else txtTien_tt.Value = value.Tien_con_pt0;
                }
                if (value.Ma_nt == StartUp.M_Ma_nt0)
                {
                    txtTien_con_pt.Format = StartUp.M_IP_TIEN;
                    txtTien_tt.Format = StartUp.M_IP_TIEN;
                }
                else
                {
                    txtTien_con_pt.Format = StartUp.M_IP_TIEN_NT;
                    txtTien_tt.Format = StartUp.M_IP_TIEN_NT;
                }
            }
        }

        private void txtNum_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // Selecting everything only in edit mode lets typing replace the old number.
            if (txt.IsInEditMode) txt.SelectAll();
        }

        private void txtLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // An emptied box is reset to 0 when focus leaves it, so it never stays blank.
            if (txt.Value == null || txt.Value is DBNull) txt.Value = 0d;
        }

        private void txtTien_tt_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // On failure the message shows data.Tien, and the dialog stays open.
            if (!Valid()) { ExMessageBox.Show(-1220, StartupBase.SysObj, "Tổng tiền còn lại là : [" + data.Tien.ToString() + "]", "", MessageBoxButton.OK, MessageBoxImage.Information); }
            else DialogResult = true;

        }

        private Boolean Valid()
        {

            // An amount equal to Tien passes. For example, with Tien 500, an entry of 600 fails.
            if (txtTien_tt.nValue > data.Tien) return false;

            return true;
        }
    }
}

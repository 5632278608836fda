/*
 * Dialog for editing how much of a payment voucher goes to one invoice. The Data setter loads a
 * DataF3 and shows the invoice's starting remaining amount and a proposed payment. It also picks
 * the number format from the currency. The OK handler accepts only when the entered payment does
 * not exceed the voucher's unallocated amount. The Data getter then copies both boxes back into
 * the same DataF3 object.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using JalroTra;

namespace Arttpb
{
	/// <summary>
	/// Interaction logic for ArttpbF3.xaml
	/// </summary>
	public partial class ArttpbF3 : Form
	{
		/// <summary>
		/// Holds the object given to the Data setter. The getter writes edits into it and returns
		/// that same instance, so the caller's object is changed in place.
		/// </summary>
		private DataF3 data;
		
		public ArttpbF3()
		{
			this.InitializeComponent();

			txtTien_tt.Focus();
		}

		internal DataF3 Data
		{
			// Read only after Data has been set, since this writes into data before returning it.
			get
			{
				data.Tien_con_pt = txtTien_con_pt.nValue;
				data.Tien_dt = txtTien_tt.nValue;
				return data;
			}
			set
			{
				data = value;
				if (value == null) return;

				txtTien_con_pt.Value = value.Tien_con_pt0;
				txtTien_tt.Value = value.Tien_dt;
				// A zero stored payment is replaced by the smaller of the voucher's unallocated
				// amount and the invoice's starting remaining amount, e.g. Tien 300 and
				// Tien_con_pt0 500 propose 300.
				if (value.Tien_dt == 0)
				{
					if (value.Tien < value.Tien_con_pt0) txtTien_tt.Value = value.Tien;
					else txtTien_tt.Value = value.Tien_con_pt0;
				}

				//Thay Đổi Format số thập phân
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

		private void txtNum_GotFocus(object sender, RoutedEventArgs e)
		{
			var obj = (NumericTextBox)sender;
			if (obj.IsInEditMode)
				obj.SelectAll();
		}
		
        private void txtLostFocus(object sender, RoutedEventArgs e)
        {
            var obj = (NumericTextBox)sender;
            // Empty boxes become 0 on leaving, so later nValue reads and the Data getter see a
            // number.
            if (obj.Value == null || obj.Value is DBNull)
				obj.Value = 0d;
		}

        private void txtTien_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
            if (!Valid())
            {
                string msg = "Tổng tiền còn lại là";
                string mo = StartUp.M_IP_TIEN;
                if (data.Ma_nt != StartUp.M_Ma_nt0)
                    mo = StartUp.M_IP_TIEN_NT;
                ExMessageBox.Show(-2600, StartupBase.SysObj, string.Format("{0} : [{1}]", msg, data.Tien.ToString(mo)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
			    this.DialogResult = true;
		}

        private bool Valid()
        {
            // The entered payment may equal the voucher's unallocated amount but not exceed it.
            if (txtTien_tt.nValue <= data.Tien)
                return true;
            return false;
        }
    }
}
